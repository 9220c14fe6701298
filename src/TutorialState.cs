using MisaFen;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The definition of a single tutorial state, which comprises the following:
/// 1. A bubble whose text content will be displayed when the tutorial state is on.
/// 2. A list of highlighted UI elements whose colour doesn't change (everything else being greyed out) while the tutorial state is on.
/// 3. A list of targeted UI elements towards whom the player should be strongly guided while the tutorial state is on.
/// </summary>
public class TutorialState : LoadableData
{
    // The following fields will be parsed from the data file.
    //////////////////////////////////////////////////////////
    // The position of this state in the tutorial database at load time.
    private int _Index;

    // A block is a collection of tutorial states that run one after the other.
    private string _Block;

    /// <summary>
    /// Ordinal of the block in load order, shared by every state of that block.
    /// </summary>
    private int _BlockIndex;

    public string[] PrerequisiteBlocks { get; private set; }

    public string QuestID { get; private set; }

    // The position of the popup relative to the screen centre.
    private Vector3 _PopupPos;

    // Whether the popup position has been explicitly set.
    private bool _PositionSet;
    public Vector3 PopupPos { get { return _PopupPos; } }
    public bool PositionSet { get { return _PositionSet; } }

    private bool _EndState;        // If true, this state means the tutorial is finished.
    public bool EndState { get { return _EndState; } }

    private bool _FTUE_EndState;
    public bool FTUE_EndState { get { return _FTUE_EndState; } }

    public enum PopupTypeEnum
    {
        None = 0,
        Dialog = 1,
        Finger = 2,
        PlayMove = 3,
        Stay = 4,
    }
    public enum PopupLocationEnum
    {
        High = 0,                 // high above the mid
        Mid = 1,                // right above the target
        Low = 2                     //right under the target
    }
    /// <summary>
    /// There is a flag for each tutorial state specifiying whether the system should immediately proceed to the next state after this state, or it should wait for the user input.
    /// </summary>
    public enum ContinueThroughType
    {
        Default = 0,
        False = 1,
        True = 2
    }
    private ContinueThroughType _ContinueThrough;  // true means that the problem immediately proceeds to the next state; false, otherwise (notice that this field replaces the notion of time and step).
    public ContinueThroughType ContinueThrough { get { return _ContinueThrough; } }

    private PopupTypeEnum _PopupType;            // designer decides to show a dialog window. If the bubble panel is not shown, then the field should be ignored.
    public PopupTypeEnum PopupType { get { return _PopupType; } }

    private PopupLocationEnum _PopupLocation;
    public PopupLocationEnum PopupLocation { get { return _PopupLocation; } }

    // A Boolean measuring whether the bubble panel is reversed horizontally relative to the default orientation.
    private bool _PanelReverse;
    public bool PanelReverse { get { return _PanelReverse; } }

    private bool _BigPanel;
    public bool BigPanel { get { return _BigPanel; } }

    public Vector2 TargetOffset { get; set; }

    // Text for the panel.
    private string _Text;
    public string Text { get { return _Text; } }

    // Each of the following is a list of method names of the specified type. These methods will be called by the tutorial manager.
    private List<string> _ShouldStartFunctionCalls = new List<string>();
    private List<string> _ShouldSkipFunctionCalls = new List<string>();
    private List<string> _EntryFunctionCalls = new List<string>();
    private List<string> _DisplayFunctionCalls = new List<string>();
    private List<string> _ExitFunctionCalls = new List<string>();
    public List<string> ShouldStartFunctionCalls { get { return _ShouldStartFunctionCalls; } }
    public List<string> ShouldSkipFunctionCalls { get { return _ShouldSkipFunctionCalls; } }
    public List<string> EntryFunctionCalls { get { return _EntryFunctionCalls; } }
    public List<string> DisplayFunctionCalls { get { return _DisplayFunctionCalls; } }
    public List<string> ExitFunctionCalls { get { return _ExitFunctionCalls; } }

    // Highlighted and targeted UI elements (separated by semi-colon).
    // Each string has this format: keyword:target, where the keyword is optional.
    private string[] _TargetObjects;
    private string[] _HighlightObjects;

    // Character texture for the dialog, if any.
    private string _ActorTexture;
    public string CharacterTexture { get { return _ActorTexture; } }

    // Character prefab for the dialog, if any.
    private string _ActorPrefab;
    public string ActorPrefab { get { return _ActorPrefab; } }

    // Character name for the dialog, if any.
    private string _TextHeader;
    /// <summary>
    /// An explicit header wins. Otherwise the header is the localized name of the wrestler resolved
    /// from ActorGroupID, or an empty string if there is none.
    /// </summary>
    public string TextHeader
    {
        get
        {
            if (!string.IsNullOrEmpty(_TextHeader))
                return _TextHeader;
            GetWrestlerData();
            return Wrestler != null ? LORNETIALocalization.Get(Wrestler.Name) : string.Empty;
        }
    }

    protected void GetWrestlerData()
    {
        // The result is kept in Wrestler, so the lookup runs once. While the group yields no ID,
        // Wrestler stays null and every access tries again.
        if (Wrestler == null)
        {
            string firstWrestlerID = WrestlerItem.GetLowestWrestlerIDOnSSGroup(ActorGroupID);
            if (!string.IsNullOrEmpty(firstWrestlerID))
                Wrestler = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(firstWrestlerID, true);
        }
    }

    public WrestlerData Wrestler;

    public bool bNeedInputLockWhenTutorialStarted;

    // Character animation (e.g., sad, mad, laugh)
    private string _AnimTrigger;
    public string AnimTrigger { get { return _AnimTrigger; } }

    // Character direction (if any).
    private float _ActorAngle;
    public float ActorAngle { get { return _ActorAngle; } }

    // Another way of indicating character: the lowest wrestler ID of the group is shown.
    private string _ActorGroupID;
    public string ActorGroupID { get { return _ActorGroupID; } }

    // The delay time between the previous state and this state.
    private float _StartDelay;
    public float StartDelay { get { return _StartDelay; } }

    // Conditions, the game can overrides or jumps this tutorial,
    private string[] _ConditionIds = new string[3];
    public string[] ConditionIds { get { return _ConditionIds; } }

    private int _MaxHeight;
    public int MaxHeight { get { return _MaxHeight; } }

    // These fields will be set at runtime.
    //////////////////////////////////////////////////////////
    public bool Completed { get; set; }

    // Phases are shown to the game developers in the tutorial debugger. They are a more fine-grained way (than the notion of EndState, Completed, ContinueThrough, etc) to denote a tutorial state's current situation in the tutorial lifecycle.
    public TutorialPhase State { get; set; }
    public bool Passed;

    // Some states might be waiting for confirmation that a certain UI element targeted by this state is ready. This corresponds to the tutorial state's TargetRequired being true now, and being false when the UI element becomes ready.
    public bool TargetRequired { get; set; }
    public bool TargetReady { get; set; }      // Redundant, but needed for our convenience.

    // Rows without a block name belong to the block of the last row that named one, so the loader keeps track of the current block.
    private static string mCurrentBlock = string.Empty,
        mCurrentPrerequisiteBlocks = string.Empty,
        mCurrentQuestID = string.Empty;
    private static int mCurrentBlockIndex = 0;

    const float POPUP_LOCATION_OFFSET_FROM_CENTER = 400f;
    /// <summary>
    /// Read only in Populate, so changing it afterwards does not move a PopupPos that has already
    /// been computed.
    /// </summary>
    public float PopupLocationOffsetFromCenter = POPUP_LOCATION_OFFSET_FROM_CENTER;

    /// <summary>
    /// Resets the block, prerequisite blocks and quest ID carried over between loaded rows, so that the next loaded tutorial data starts fresh.
    /// </summary>
    public static void ResetLoadingStates()
    {
        // Must run before loading another sheet. Otherwise its rows continue the previous block
        // index and inherit the last block, prerequisites and quest.
        mCurrentBlock = string.Empty;
        mCurrentBlockIndex = 0;
        mCurrentPrerequisiteBlocks = string.Empty;
        mCurrentQuestID = string.Empty;
    }

    /// <summary>
    /// The separator of the keyword and the target inside a target or highlighted object entry.
    /// </summary>
    private static char[] sep = new char[] { ':' };

    private static char[] lineSep = { ';' };

    /// <summary>
    /// Gets the index value of this tutorial state in a tutorial sheet.
    /// </summary>
    public int Index { get { return _Index; } }

    /// <summary>
    /// Gets the string specifying the block name which this tutorial state belongs to.
    /// </summary>
    public string Block { get { return _Block; } }       // Gets this tutorial state's block name to which this guy belongs.

    /// <summary>
    /// Gets the actual ordinal number assigned to this tutorial state's block.
    /// </summary>
    public int BlockIndex { get { return _BlockIndex; } }

    /// <summary>
    /// Gets the quantity of target, i.e. actionable, UI objects for the specified tutorial state. Returns 0 if there are none.
    /// </summary>
    public int TargetCount { get { return _TargetObjects == null ? 0 : _TargetObjects.Length; } }

    /// <summary>
    /// Gets the quantity of highlighted UI objects for the specified tutorial state. Returns 0 if there are none.
    /// </summary>
    public int HighlightCount { get { return _HighlightObjects == null ? 0 : _HighlightObjects.Length; } }

    /// <summary>
    /// Gets a keyword and a target name as two separate strings from the index-th targeted UI element of the tutorial state. Both are null if nothing is loaded.
    /// </summary>
    /// <param name="_index"></param>
    /// <param name="_keyword"></param>
    /// <param name="_target"></param>
    public void GetTargetStrings(int _index, out string _keyword, out string _target)
    {
        _keyword = null;
        _target = null;
        // An index at or past the count leaves both outputs null.
        if (_TargetObjects == null || _TargetObjects.Length <= _index)
            return;

        GetSplitedString(_TargetObjects[_index], out _keyword, out _target);
    }

    /// <summary>
    /// Gets a keyword and a target name as two separate strings from the index-th highlighted UI element of the tutorial state. Both are null if nothing is loaded.
    /// </summary>
    /// <param name="_index"></param>
    /// <param name="_keyword"></param>
    /// <param name="_target"></param>
    public void GetHighlightStrings(int _index, out string _keyword, out string _target)
    {
        _keyword = null;
        _target = null;
        if (_HighlightObjects == null || _HighlightObjects.Length <= _index)
            return;

        GetSplitedString(_HighlightObjects[_index], out _keyword, out _target);
    }

    /// <summary>
    /// Gets two strings, say, keyword and method name from a single concatenated string separated by a colon. Each string may be empty.
    /// </summary>
    /// <param name="_str"></param>
    /// <param name="_keyword"></param>
    /// <param name="_target"></param>
    public void GetSplitedString(string _str, out string _keyword, out string _target)
    {
        _keyword = null;
        _target = null;

        // "tap:Button" gives keyword "tap" and target "Button", while "Button" alone gives a null
        // keyword. Anything after a second colon is dropped, so "a:b:c" gives target "b".
        string[] parts = _str.Split(sep);

        if (parts.Length >= 2)
        {
            _keyword = parts[0].Trim();
            _target = parts[1].Trim();
        }
        else if (parts.Length > 0)
        {
            _target = parts[0].Trim();
        }
    }

    private void LoadFunctions(Dictionary<string, object> dict, string key, List<string> functionList, char[] lineSep)
    {
        string calls = TFUtils.LoadString(dict, key, string.Empty);
        if (calls != string.Empty)
        {
            // Empty pieces, such as those from "A;;B" or a trailing ';', are skipped. The rest are
            // trimmed and appended, so each list keeps sheet order.
            foreach (string call in calls.Split(lineSep))
            {
                if (call == string.Empty)
                    continue;
                functionList.Add(call.Trim());
            }
        }
    }

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "State", string.Empty);
        // Equals the number of states already in the tutorial database when this row is parsed, so
        // the first row loaded gets 0, the next 1, and so on.
        _Index = DataManager<TutorialDataManager, TutorialState>.Instance.GetDatabase().Count;
        _EndState = TFUtils.LoadBool(dict, "EndState", false);
        _FTUE_EndState = TFUtils.LoadBool(dict, "FTUE_EndState", false);

        string continueThrough = TFUtils.LoadString(dict, "ContinueThrough", ContinueThroughType.Default.ToString());
        // Parsing ignores case. A name that is not a member of the enum makes Enum.Parse throw,
        // which aborts loading this row.
        _ContinueThrough = (ContinueThroughType)Enum.Parse(typeof(ContinueThroughType), continueThrough, true);

        _Text = TFUtils.LoadLocalizedString(dict, "Text", string.Empty);
        _StartDelay = TFUtils.LoadFloat(dict, "StartDelay", 0f);
        _AnimTrigger = TFUtils.LoadString(dict, "AnimTrigger", string.Empty);
        _ActorAngle = TFUtils.LoadFloat(dict, "ActorAngle", 0f);
        _ActorGroupID = TFUtils.LoadString(dict, "ActorGroupID", string.Empty);
        _TextHeader = TFUtils.LoadLocalizedString(dict, "TextHeader", string.Empty);
        // -1 when the column is absent.
        _MaxHeight = TFUtils.LoadInt(dict, "MaxHeight", -1);
        _PanelReverse = TFUtils.LoadBool(dict, "PanelReverse", false);
        _BigPanel = TFUtils.LoadBool(dict, "BigPanel", false);

        // int.MinValue marks a missing column, so an explicit 0 still counts as a set coordinate.
        int popupX = TFUtils.LoadInt(dict, "PopupX", int.MinValue);
        int popupY = TFUtils.LoadInt(dict, "PopupY", int.MinValue);

        _ActorPrefab = TFUtils.LoadString(dict, "ActorPrefab", string.Empty);
        string texture = TFUtils.LoadString(dict, "Tex", string.Empty);
        // Only the file name comes from the sheet. An empty cell leaves no texture rather than the
        // bare folder path.
        _ActorTexture = !string.IsNullOrEmpty(texture) ? "UI/WrestlersPortraitBig/" + texture : string.Empty;

        string popupType = TFUtils.LoadLocalizedString(dict, "PopupType", "None");
        _PopupType = (PopupTypeEnum)Enum.Parse(typeof(PopupTypeEnum), popupType, true);

        // Outside FTUE_V2 the location is never read and stays High, the enum's zero value.
        if (Singleton<UIManager>.Instance.FTUE_V2)
        {
            string popupLocation = TFUtils.LoadLocalizedString(dict, "PopupLocation", "Low");
            _PopupLocation = (PopupLocationEnum)Enum.Parse(typeof(PopupLocationEnum), popupLocation, true);
        }

        LoadFunctions(dict, "ShouldStartFunctionCall", _ShouldStartFunctionCalls, lineSep);
        LoadFunctions(dict, "ShouldSkipFunctionCall", _ShouldSkipFunctionCalls, lineSep);
        LoadFunctions(dict, "EntryFunctionCall", _EntryFunctionCalls, lineSep);
        LoadFunctions(dict, "DisplayFunctionCall", _DisplayFunctionCalls, lineSep);
        LoadFunctions(dict, "ExitFunctionCall", _ExitFunctionCalls, lineSep);

        // Entries are split on ';' without dropping empty pieces. So "A;;B" gives three targets,
        // the middle one empty, and TargetCount counts it.
        string targets = TFUtils.LoadLocalizedString(dict, "TargetObjectName", string.Empty);
        if (!string.IsNullOrEmpty(targets))
            _TargetObjects = targets.Split(lineSep);

        if (Singleton<UIManager>.Instance.FTUE_V2)
        {
            string offset = TFUtils.LoadString(dict, "TargetOffset", string.Empty);
            if (!string.IsNullOrEmpty(offset))
            {
                // Expects "x,y". "12,-30" gives (12, -30) and a lone "12" gives (12, 0), while a
                // non-numeric coordinate makes float.Parse throw.
                string[] coords = offset.Split(',');
                float x = coords.Length >= 1 ? float.Parse(coords[0]) : 0f;
                float y = coords.Length >= 2 ? float.Parse(coords[1]) : 0f;
                TargetOffset = new Vector2(x, y);
            }

            // Highlights are only loaded under FTUE_V2; otherwise HighlightCount stays 0.
            string highlights = TFUtils.LoadString(dict, "HighlightObjectName", string.Empty);
            if (!string.IsNullOrEmpty(highlights))
                _HighlightObjects = highlights.Split(lineSep);
        }

        // Under FTUE_V2, PopupX and PopupY are ignored and the position comes from PopupLocation
        // alone. With the default offset, High gives y = +400, Low gives y = -400 and Mid stays at
        // the centre.
        if (Singleton<UIManager>.Instance.FTUE_V2)
        {
            _PositionSet = true;
            _PopupPos = Vector3.zero;
            if (PopupLocation == PopupLocationEnum.High)
                _PopupPos.y += PopupLocationOffsetFromCenter;
            else if (PopupLocation == PopupLocationEnum.Low)
                _PopupPos.y -= PopupLocationOffsetFromCenter;
        }
        else if (popupX != int.MinValue || popupY != int.MinValue)
        {
            // Only one coordinate needs to be given: PopupX = 120 alone yields (120, 0, 0).
            _PositionSet = true;
            _PopupPos = new Vector3(popupX != int.MinValue ? popupX : 0, popupY != int.MinValue ? popupY : 0, 0f);
        }
        else
        {
            // PopupPos then keeps its default zero vector.
            _PositionSet = false;
        }

        // Rows with an empty Block inherit the last named block. The block index only advances
        // when a named block differs from the previous named one, so Block cells "A", "", "B", "A"
        // give indexes 0, 0, 1, 2.
        _Block = TFUtils.LoadString(dict, "Block", string.Empty);
        if (_Block != string.Empty)
        {
            if (mCurrentBlock != string.Empty && mCurrentBlock != _Block)
                mCurrentBlockIndex++;
            mCurrentBlock = _Block;
            // When AddBlock returns true, the carried prerequisites and quest are cleared before
            // this row's own columns are read below, so a block does not inherit them from the
            // block before it. Clearing after those reads would leave the following rows of the
            // block without them.
            if (DataManager<TutorialDataManager, TutorialState>.Instance.AddBlock(this))
            {
                mCurrentPrerequisiteBlocks = string.Empty;
                mCurrentQuestID = string.Empty;
            }
        }
        else
        {
            _Block = mCurrentBlock;
        }
        _BlockIndex = mCurrentBlockIndex;

        // A non-empty cell becomes the value carried to later rows, while an empty cell takes the
        // carried one.
        string prerequisites = TFUtils.LoadString(dict, "PrerequisiteBlocks", string.Empty);
        if (!string.IsNullOrEmpty(prerequisites))
            mCurrentPrerequisiteBlocks = prerequisites;
        else
            prerequisites = mCurrentPrerequisiteBlocks;

        // The value is comma-separated and trimmed, so "A, B" gives "A" and "B". With nothing set
        // or carried, PrerequisiteBlocks stays null.
        if (!string.IsNullOrEmpty(prerequisites))
        {
            PrerequisiteBlocks = prerequisites.Split(',');
            for (int i = 0; i < PrerequisiteBlocks.Length; i++)
            {
                if (PrerequisiteBlocks[i] != null)
                    PrerequisiteBlocks[i] = PrerequisiteBlocks[i].Trim();
            }
        }

        // Carried over the same way as the prerequisites.
        QuestID = TFUtils.LoadString(dict, "QuestID", string.Empty);
        if (!string.IsNullOrEmpty(QuestID))
            mCurrentQuestID = QuestID;
        else
            QuestID = mCurrentQuestID;
    }

    /// <summary>
    /// Checks whether the target of this tutorial state is ready. Returns true if no target is required or the required target is ready; false, otherwise.
    /// </summary>
    /// <returns></returns>
    public bool IsTargetReady()
    {
        if (TargetRequired == false)
        {
            return true;
        }
        return TargetReady;
    }

    /// <summary>
    /// Clears out all the tutorial objects in the world that have been destroyed. Called when switching state to avoid missing objects.
    /// </summary>
    public void ClearOutDestroyedTutorialObjects()
    {
        // Unity's overloaded == makes destroyed components compare equal to null, so this removes
        // them as well as real nulls.
        ObjectList.RemoveAll(match => match == null);
        DragTargetList.RemoveAll(match => match == null);
    }


    /// <summary>
    /// Clears all state variables attributed to the tutorial state to nil.
    /// </summary>
    public void ClearState()
    {
        // Leaves State, the hook lists and the object lists untouched.
        Completed = TargetReady = TargetRequired = Passed = false;
    }




    public List<TutorialObject> ObjectList = new List<TutorialObject>();
    public List<TutorialDragObject> DragTargetList = new List<TutorialDragObject>();

    /// <summary>
    /// Something that means I should immediately Advance to the next state.
    /// </summary>
    /// <returns></returns>
    public bool ShouldAdvanceImmediately()
    {
        // Only a state with no popup advances without waiting.
        switch (PopupType)
        {
            case PopupTypeEnum.None:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Something that measures whether the full screen collider object should be shown during this tutorial state.
    /// </summary>
    /// <returns></returns>
    public bool UseFullScreenCollider()
    {
        return PopupType == PopupTypeEnum.Dialog;
    }

    /// <summary>
    /// Something that measures whether the tutorial panel arrow object should be shown during this tutorial state.
    /// </summary>
    /// <returns></returns>
    public bool NeedArrow()
    {
        // An arrow needs both a dialog and at least one target to point at.
        if (PopupType != PopupTypeEnum.Dialog)
            return false;

        return TargetCount > 0;
    }

    /// <summary>
    /// Depends only on the loaded target count, not on the runtime TargetRequired flag.
    /// </summary>
    public bool IsTargetRequired()
    {
        return TargetCount > 0;
    }
}
