/*
 * Builds one quest record from a dictionary of string values and then resolves its references:
 * loot weight tables through the gacha weight manager, opponent loadouts through GetQuestData at
 * the current loading difficulty, and its league through the league manager, which then records
 * the quest. A static last-seen league carries over between successive Populate calls, so a row
 * with an empty league key inherits the league of earlier rows until ResetLoadingStates clears it.
 * The parsed stable-group requirement feeds CanFightThisMatch, and the set loadouts drive the
 * opponent count, match type and recommended talent. Battle background bundles are loaded and
 * unloaded by coroutines that take turns through a shared loading flag.
 */
using System.Text.RegularExpressions;
using MisaFen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class QuestData : LoadableData { 

    /// <summary>
    /// Sizes both weight-table name arrays, so only keys c1 to c3 and e1 to e3 are read into them.
    /// </summary>
    public const int MAX_LOOT_DROP = 3;
    public const int MAX_LOOT_ITEMS_DISPLAYED = 10;

    /// <summary>
    /// Sizes the loadout name array, which keys b0 to b4 fill.
    /// </summary>
    public const int MAX_WRESTLER_PER_TEAM = 5;
    public const string FIRST_QUEST_ID = "Q_Book_1_A_001";
    public const string FIRST_FTUE_QUEST_ID = "Q_FTUE_001";

    /// <summary>
    /// A guaranteed-drop name that starts with this prefix is skipped when the quest's league is a
    /// fight card; see the end of Populate.
    /// </summary>
    public const string PREFIX_FC_REWARD = "RewardTable";

    [SerializeField]
    private string _LevelName;
    [SerializeField]
    private string _LevelPrefab;
    [SerializeField]
    private string _LevelNo;

    [SerializeField]
    private int _PlayerTeamSize = 1;

    [SerializeField]
    private QuestLoadoutData _SetLoadout;
    [SerializeField]
    private int _XPReward;

    [SerializeField]
    private string _GuaranteedDrop;

    [SerializeField]
    private string[] _SetLoadoutNames = new string[MAX_WRESTLER_PER_TEAM];
    [SerializeField]
    private List<QuestLoadoutData> _SetLoadouts = new List<QuestLoadoutData>();
    [SerializeField]
    private GachaWeightTable _WeightsTable;
    [SerializeField]
    private string[] _WeightsTableNames = new string[MAX_LOOT_DROP];
    [SerializeField]
    private List<GachaWeightTable> _WeightsTables = new List<GachaWeightTable>();
    [SerializeField]
    private GachaWeightTable _BaseRewardWeightsTable;
    [SerializeField]
    private string[] _BaseRewardWeightsTableNames = new string[MAX_LOOT_DROP];
    [SerializeField]
    private List<GachaWeightTable> _BaseRewardWeightsTables = new List<GachaWeightTable>();

    [SerializeField]
    private string _BGM;
    [SerializeField]
    private bool _IsBoss;
    /// <summary>
    /// Not serialized; set at the end of Populate, either from the carried-over league or from the
    /// PVP/DailyLeague lookup.
    /// </summary>
    private LeagueData _League;

    /// <summary>
    /// Set this to a non-empty value if we need only a given qualifying set of wrestlers to compete this quest
    /// </summary>
    [SerializeField]
    private string _StableGroupRequirement;

    // parsed _StableGroupRequirement
    [SerializeField]
    private string[] _QuestRequirements;

    [SerializeField]
    private string _UnlockLeagueID;

    [SerializeField]
    private int _ScreenLogoTextureType;

    [SerializeField]
    private int _FactionXP;

    [SerializeField]
    private int _ReplayLimit;
    [SerializeField]
    private int _LimitRefresh;
    [SerializeField]
    private int _RefreshCost;

    /// <summary>
    /// Shared by all instances while a quest file loads. Holds the last league named in key a0
    /// other than PVP and DailyLeague, and is applied to each later quest until a new name replaces
    /// it, a PVP or DailyLeague row clears it, or ResetLoadingStates runs.
    /// </summary>
    static LeagueData mLastLeague = null;

    /// <summary>
    /// True while one of this quest's coroutines is inside a bundle request; the load and unload
    /// coroutines poll it each frame before doing their own work.
    /// </summary>
    bool loading;

    public QuestData() { }

    public string LevelName { get { return _LevelName; } }
    public string LevelNo { get { return _LevelNo; } }
    public bool IsBoss { get { return _IsBoss; } }

    public QuestLoadoutData SetLoadout { get { return _SetLoadout; } }
    public int PlayerTeamSize { get { return _PlayerTeamSize; } }
    public List<QuestLoadoutData> SetLoadouts { get { return _SetLoadouts; } }
    public int XPReward { get { return _XPReward; } }
    public LeagueData League { get { return _League; } set { _League = value; } }
    public string StableGroupRequirement { get { return _StableGroupRequirement; } }
    public string[] QuestRequirements { get { return _QuestRequirements; }  }
    public string UnlockLeagueID { get { return _UnlockLeagueID; } }

    public int ScreenLogoTextureType { get { return _ScreenLogoTextureType; } }
    public RewardEntry GuaranteedDrop { get; private set; }
    public GachaWeightTable WeightsTable { get { return _WeightsTable; } }
    public List<GachaWeightTable> WeightsTables { get { return _WeightsTables; } }
    public GachaWeightTable BaseRewardWeightsTable { get { return _BaseRewardWeightsTable; } }
    public List<GachaWeightTable> BaseRewardWeightsTables { get { return _BaseRewardWeightsTables; } }
    public int FactionXP { get { return _FactionXP; } }
    public int ReplayLimit { get { return _ReplayLimit; } }
    public int LimitRefresh { get { return _LimitRefresh; } }
    public int RefreshCost { get { return _RefreshCost; } }

    /// <summary>
    /// Must run between loads so that the first quest of the next file does not inherit a league
    /// from the previous one; the manager's Unload calls it.
    /// </summary>
    public static void ResetLoadingStates()
    {
        mLastLeague = null;
    }

    public bool EasyPin { get; private set; }

    /// <summary>
    /// Builds a new list on each read, holding one PlayerRankXP entry worth XPReward; if the
    /// RewardEntry constructor throws ArgumentException, the list comes back empty.
    /// </summary>
    public List<RewardEntry> CurrencyRewards
    {
        get
        {
            List<RewardEntry> rewards = new List<RewardEntry>();
            try
            {
                RewardEntry xpReward = new RewardEntry("PlayerRankXP", XPReward, 0, -1, PosterUsageType.None, 0, false);
                rewards.Add(xpReward);
            }
            catch (ArgumentException)
            {
            }
            return rewards;
        }
    }

    /// <summary>
    /// Resets the requirement and unlock strings and empties the resolved table and loadout lists,
    /// so that Populate and PopulateTestData append to empty lists.
    /// </summary>
    void Init()
    {
        _StableGroupRequirement = string.Empty;
        _UnlockLeagueID = string.Empty;
        _SetLoadoutNames.Initialize();
        _SetLoadouts.Clear();
        _WeightsTableNames.Initialize();
        _WeightsTables.Clear();
        _BaseRewardWeightsTableNames.Initialize();
        _BaseRewardWeightsTables.Clear();
    }

    /// <summary>
    /// Reads every key into raw fields first and resolves tables, loadouts and league only after
    /// the loop, so the result does not depend on the dictionary's key order. Unknown keys are
    /// ignored. Each value is cast to string, so a non-string value throws InvalidCastException.
    /// </summary>
    public override void Populate(Dictionary<string, object> dict)
    {
        Init();

        foreach (var pair in dict)
        {
            switch (pair.Key)
            {
                case "QuestID": ID = (string)pair.Value; break;
                case "a1": _LevelName = (string)pair.Value; break;
                case "c8": _LevelNo = (string)pair.Value; break;
                // Non-numeric text yields 0 through GetIntValue.
                case "b5": _XPReward = GetIntValue((string)pair.Value); break;
                case "c5": _StableGroupRequirement = (string)pair.Value; break;
                case "c4": EasyPin = GetBoolValue((string)pair.Value); break;
                case "c7": _UnlockLeagueID = (string)pair.Value; break;
                case "c0": _GuaranteedDrop = (string)pair.Value; break;

                // Team size: "Single" gives 1 and "TagTeam" gives 3; any other text is parsed as a
                // number, so "2" gives 2 and unparseable text gives 0.
                case "a2":
                    if (pair.Value.Equals("Single"))
                        _PlayerTeamSize = 1;
                    else if (pair.Value.Equals("TagTeam"))
                        _PlayerTeamSize = 3;
                    else
                        _PlayerTeamSize = GetIntValue((string)pair.Value);
                    break;

                // Keys b0 to b4 fill name slots 0 to 4; a name in slot 0 also becomes the primary
                // loadout below.
                case "b0": _SetLoadoutNames[0] = (string)pair.Value; break;
                case "b1": _SetLoadoutNames[1] = (string)pair.Value; break;
                case "b2": _SetLoadoutNames[2] = (string)pair.Value; break;
                case "b3": _SetLoadoutNames[3] = (string)pair.Value; break;
                case "b4": _SetLoadoutNames[4] = (string)pair.Value; break;

                case "c1": _WeightsTableNames[0] = (string)pair.Value; break;
                case "c2": _WeightsTableNames[1] = (string)pair.Value; break;
                case "c3": _WeightsTableNames[2] = (string)pair.Value; break;
                case "e1": _BaseRewardWeightsTableNames[0] = (string)pair.Value; break;
                case "e2": _BaseRewardWeightsTableNames[1] = (string)pair.Value; break;
                case "e3": _BaseRewardWeightsTableNames[2] = (string)pair.Value; break;

                // Maps the three known names to 0, 1 and 2; any other value, including empty text,
                // falls back to 0.
                case "c6":
                    string tableName = (string)pair.Value;
                    switch (tableName)
                    {
                        case "DORTEDEX":
                            _ScreenLogoTextureType = 0;
                            break;
                        case "LORNETIA":
                            _ScreenLogoTextureType = 1;
                            break;
                        case "CYMETEC":
                            _ScreenLogoTextureType = 2;
                            break;
                        default:
                            _ScreenLogoTextureType = 0;
                            break;
                    }
                    break;

                // PVP and DailyLeague are looked up and stored directly, and they clear the
                // carried-over league so that later rows do not inherit it. Any other non-empty id
                // only updates the carried-over league, which is applied after the loop. An empty
                // value changes nothing, so the row keeps the league of earlier rows.
                case "a0":
                    if ("PVP" == (string)pair.Value)
                    {
                        _League = GetData<LeagueDataManager, LeagueData>((string)pair.Value, false);
                        mLastLeague = null;
                    }
                    else if ("DailyLeague" == (string)pair.Value)
                    {
                        _League = GetData<LeagueDataManager, LeagueData>((string)pair.Value, false);
                        mLastLeague = null;
                    }
                    else
                    {
                        if (string.Empty != (string)pair.Value)
                        {
                            mLastLeague = GetData<LeagueDataManager, LeagueData>((string)pair.Value, false);
                        }
                    }
                    break;
                case "c9":
                    _IsBoss = GetBoolValue((string)pair.Value);
                    break;

                case "d1":
                    _FactionXP = GetIntValue((string)pair.Value);
                    break;

                case "f1":
                    _ReplayLimit = GetIntValue((string)pair.Value);
                    break;
                case "f2":
                    _LimitRefresh = GetIntValue((string)pair.Value);
                    break;
                case "f3":
                    _RefreshCost = GetIntValue((string)pair.Value);
                    break;
            }
        }

        //----------------------------------------
        for (int i = 0; i < MAX_LOOT_DROP; i++)
        {
            // Slot 0 also sets the single-table field as well as starting the list; later slots
            // only append, and only when they hold a name.
            if (i == 0)
            {
                if (this._WeightsTableNames[0] != null) // WeightsTable
                {
                    this._WeightsTable = this.GetData<GachaWeightDataManager, GachaWeightTable>(this._WeightsTableNames[i], false);
                    this._WeightsTables.Add(this._WeightsTable);
                }
            }
            else if (string.IsNullOrEmpty(_WeightsTableNames[i]) == false)
            {
                this._WeightsTables.Add(this.GetData<GachaWeightDataManager, GachaWeightTable>(this._WeightsTableNames[i], false));
            }
        }

        // Same pattern for base-reward tables: slot 0 also sets _BaseRewardWeightsTable.
        for (int i = 0; i < MAX_LOOT_DROP; i++)
        {
            if (i == 0)
            {
                if (this._BaseRewardWeightsTableNames[0] != null) // WeightsTable
                {
                    this._BaseRewardWeightsTable = this.GetData<GachaWeightDataManager, GachaWeightTable>(this._BaseRewardWeightsTableNames[i], false);
                    this._BaseRewardWeightsTables.Add(this._BaseRewardWeightsTable);
                }
            }
            else if (string.IsNullOrEmpty(_BaseRewardWeightsTableNames[i]) == false)
            {
                this._BaseRewardWeightsTables.Add(this.GetData<GachaWeightDataManager, GachaWeightTable>(this._BaseRewardWeightsTableNames[i], false));
            }
        }
        //----------------------------------------

        for (int i = 0; i < MAX_WRESTLER_PER_TEAM; i++)
        {
            QuestLoadoutData setLoadout = null;
            if (string.IsNullOrEmpty(_SetLoadoutNames[i]) == false)
            {
                // Uses the static LoadingDifficultyType that the managers' PostLoad advances. For
                // example, after the difficulty-0 manager's PostLoad it is 1, and a quest
                // populated afterwards looks up its loadouts at 1.
                setLoadout = this.GetQuestData(_SetLoadoutNames[i], QuestDataManagerBase<QuestDataManager>.LoadingDifficultyType);

                // Only a name in slot b0 sets the primary loadout; if b0 is empty, _SetLoadout
                // keeps its earlier value.
                if (i == 0)
                {
                    _SetLoadout = setLoadout;
                }

                _SetLoadouts.Add(setLoadout);
            }
        }

        CheckForDuplicateEnemies();

        // The carried-over league wins whenever it is non-null; the PVP and DailyLeague branches
        // null it so that their own lookup is kept. The chosen league then records this quest
        // under the current loading difficulty.
        _League = mLastLeague ?? _League;
        if (_League != null)
        {
            _League.SetQuestData(QuestDataManagerBase<QuestDataManager>.LoadingDifficultyType, this);
        }

        _QuestRequirements = null;
        if (string.IsNullOrEmpty(_StableGroupRequirement) == false)
        {
            // One requirement slot per player. With team size 3, "A,B" gives [A, B, A], while
            // "SS_x,B" gives [SS_x, B, null] because SS_ and Trainer: groups pad with null. Groups
            // beyond the team size are dropped, and a team size of 0 gives an empty array.
            var requiredTeamSize = _PlayerTeamSize;
            var requireAllOpponents = false;
            _QuestRequirements = new string[requiredTeamSize];
            var igroups = _StableGroupRequirement.Split(',');

            // If Quest requirements targets Special Players
            if (Regex.IsMatch(igroups[0], "^SS_"))
            {
                requireAllOpponents = true;
            }

            // If Quest requirements targets coaches (trainers)
            if (Regex.IsMatch(igroups[0], "^Trainer:"))
            {
                requireAllOpponents = true;
            }

            int i = 0;
            for (i = 0; i < igroups.Length; i++)
            {
                if (this.QuestRequirements.Length > i)
                {
                    this._QuestRequirements[i] = igroups[i];
                }
            }
            for (; i < requiredTeamSize; i++)
            {
                if (requireAllOpponents == false)
                {
                    this._QuestRequirements[i] = igroups[0];
                }
                else
                {
                    this._QuestRequirements[i] = null;
                }
            }

            // Runs after padding, so copies of an "any" first group are nulled as well.
            for (int i2 = 0; i2 < _QuestRequirements.Length; i2++)
            {
                if (_QuestRequirements[i2] == "any")
                {
                    _QuestRequirements[i2] = null;
                } 
            }
        }

        // A name with the RewardTable prefix gets a reward entry only when the quest has no league
        // or its league is not a fight card; any other non-empty name always gets one. This step
        // reads League, so it must stay after the league step.
        if (string.IsNullOrEmpty(_GuaranteedDrop) == false)
        {
            if (_GuaranteedDrop.IndexOf(PREFIX_FC_REWARD) == 0)
            {
                if (League == null || !League.IsFightCard)
                {
                    GuaranteedDrop = this.CreateRewardEntry(_GuaranteedDrop);
                }
            }
            else
            {
                GuaranteedDrop = this.CreateRewardEntry(_GuaranteedDrop);
            }
        }
    }

    // Should only be used for runtime test/staging purposes, when we want more flexibility for setting team size
    public void PopulateTestData(XvYMatchType matchType)
    {
        Init();

        // The ID comes from the match type's text in upper case, so repeated calls for one match
        // type produce the same ID.
        this.ID = "RUNTIME_TEST_QUEST_DATA_" + matchType.ToString().ToUpper();
        _PlayerTeamSize = matchType.playerTeamSize;

        // Takes the first opponentTeamSize loadouts from the dictionary under key "0", in its
        // enumeration order; that dictionary needs at least that many entries.
        var enumerator = QuestLoadoutDataManager.DataDict["0"].GetEnumerator();
        for (int i = 0; i < matchType.opponentTeamSize; i++)
        {
            enumerator.MoveNext();
            var loadoutData = enumerator.Current.Value;

            if (i == 0)
            {
                _SetLoadout = loadoutData;
            }

            _SetLoadouts.Add(loadoutData);
        }
    }

    /// <summary>
    /// TryParse leaves 0 on failure, so null, empty or non-numeric text gives 0; the float version
    /// below gives 0 in the same cases.
    /// </summary>
    public int GetIntValue(string str)
    {
        int ret = 0;
        int.TryParse(str, out ret);
        return ret;
    }

    public float GetFloatValue(string str)
    {
        float ret = 0;
        float.TryParse(str, out ret);
        return ret;
    }

    /// <summary>
    /// Only "true" or "false" in any letter case parse; text such as "1" or "yes" gives false.
    /// </summary>
    public bool GetBoolValue(string str)
    {
        bool ret = false;
        bool.TryParse(str, out ret);
        return ret;
    }

    /// <summary>
    /// Returns -1 whenever ID is not a whole number in int range; for example, "Q_FTUE_001" gives
    /// -1.
    /// </summary>
    public int GetIntQuestId()
    {
        try
        {
            return Convert.ToInt32(ID);
        }
        catch
        {
            return -1;
        }
    }

    //------------------------------------------------

    /// <summary>
    /// For running battle, it's call with `isInBattle` = true
    /// For displaying Battle Settings pane, it's call with `isInBattle` = false
    /// </summary>
    /// <param name="isInBattle"></param>
    /// <returns></returns>
    public XvYMatchType GetXvYMatchType(bool isInBattle = false)
    {
        // In battle on a fight-card league, the player side is the number of non-null slots in the
        // player's current wrestler array rather than the configured size; for example, [w, null,
        // w] gives 2. The opponent side always comes from GetOpponentWrestlerCount.
        int playerTeamSize = _PlayerTeamSize;

        if (isInBattle && League != null && League.IsFightCard)
        {
            WrestlerItem[] wis = PlayerInfoScript.Instance.StateData.PlayerWrestlers;
            playerTeamSize = wis.Count(w => w != null);
        }
        return new XvYMatchType(playerTeamSize, GetOpponentWrestlerCount());
    }

    // This value is the team size of the opponent as defined in the Quest file
    public int GetOpponentWrestlerCount()
    {
        // Without set loadouts, the opponent side mirrors the configured player size, so a TagTeam
        // quest with no loadouts counts as 3 against 3.
        if (_SetLoadouts.Count == 0)
        {
            return _PlayerTeamSize;
        }
        else
        {
            return _SetLoadouts.Count;
        }
    }

    public bool ContainsDumbAI()
    {
        // A negative AILevel on any non-null loadout counts; null entries are skipped.
        foreach (var loadout in _SetLoadouts)
        {
            if (loadout != null && loadout.AILevel < 0)
            {
                return true;
            }
        }
        return false;
    }
    //------------------------------------------------

    public List<WrestlerItem> GetWrestlerListForEnterQuest()
    {
        // Starts with every owned wrestler, then adds one newly built item for each poster type
        // the player holds at least one of and that names a recruit; a stack of several copies
        // still adds only one item.
        List<WrestlerItem> result = new List<WrestlerItem>();
        result.AddRange(PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers);

        foreach (var pair in PlayerInfoScript.Instance.SaveData.ResourcesData.Posters)
        {
            if (pair.Value > 0 && pair.Key.WrestlerToRecruit != null)
            {
                WrestlerItem w = new WrestlerItem(pair.Key.WrestlerToRecruit.ID, 0);
                if (w != null)
                {
                    result.Add(w);
                }
            }
        }

        return result;
    }

    public bool CanFightThisMatch(WrestlerItem[] _w)
    {
        // No parsed requirements means any wrestlers may enter.
        if (QuestRequirements == null)
        {
            return true;
        }

        // Greedy matching: each requirement in turn claims the first unclaimed wrestler that fits
        // it, and a claimed wrestler is removed so it cannot fill two requirements. For [A, B, A]
        // with wrestlers fitting A, A and B, all three match and the check passes; with only one
        // A-fitting wrestler the count is 2 and it fails against a team size of 3.
        List<WrestlerItem> StableGroup = new List<WrestlerItem>();
        List<string> RequiredGroup = new List<string>();

        foreach (WrestlerItem wi in _w)
        {
            StableGroup.Add(wi);
        }
        foreach (string res in QuestRequirements)
        {
            RequiredGroup.Add(res);
        }

        //check if we have a match!
        int RequiredSize = _PlayerTeamSize;
        int matchCount = 0;
        foreach (string pick in RequiredGroup)
        {
            int Foundinthisgroup = -1;
            for (int i = 0; i < StableGroup.Count && Foundinthisgroup < 0; i++)
            {
                if (StableGroup[i].CanHeFightThisMatch(pick))
                {
                    matchCount++;
                    Foundinthisgroup = i;
                }
            }

            if (Foundinthisgroup >= 0)
            {
                StableGroup.RemoveAt(Foundinthisgroup);
            }
        }

        if (matchCount >= RequiredSize)
        {
            return true;
        }
        return false;
    }

    //-----------------

    int _RecommendedTalent = -1;
    /// <summary>
    /// Caches the first computed result, which later calls return directly. Each non-null loadout
    /// becomes an opponent wrestler and their Talent values are summed; with the flag set, the sum
    /// is divided by the opponent count in integer division, so talents 10, 11 and 12 give 33 or
    /// 11. With no loadouts, 0 is returned without caching.
    /// </summary>
    public int GetRecommendedTalentScore(bool returnAverageForMultipleOpponents = false)
    {
        if (_RecommendedTalent >= 0)
        {
            return _RecommendedTalent;
        }

        if (SetLoadouts == null || SetLoadouts.Count == 0)
        {
            return 0;
        }

        var opponentWrestlers = new List<WrestlerItem>();

        for (int i = 0; i < SetLoadouts.Count; i++)
        {
            if (SetLoadouts[i] != null)
            {
                WrestlerItem opponent = PVEPrepScreenController.BuildOpponentWrestler(SetLoadouts[i]);
                opponentWrestlers.Add(opponent);
            }
        }

        var avgTalent = 0;
        foreach (WrestlerItem opponent in opponentWrestlers)
        {
            avgTalent += opponent.Talent;
        }

        _RecommendedTalent = returnAverageForMultipleOpponents ? (avgTalent / opponentWrestlers.Count) : avgTalent;

        return _RecommendedTalent;
    }
    //-----------------

    public void CheckForDuplicateEnemies()
    {
        if (DataManager<WrestlerDataManager, WrestlerData>.Instance.GetDataCount() == 0)
        {
            return;
        }
        List<string> WrestlersHere = new List<string>();

        foreach (QuestLoadoutData qld in _SetLoadouts)
        {
            string wid = qld.WrestlerID;
            WrestlerData wd = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(wid);
            if (wd == null)
            {
                continue;
            }
            if (WrestlersHere.Contains(wd.GroupID))
            {
                return;
            }
            WrestlersHere.Add(wd.GroupID);
        }

        return;
    }

    /// <summary>
    /// Cached per quest; once set, later loads reuse them without a new request.
    /// </summary>
    public AssetBundle bgAssetBundle { get; set; }
    public AssetBundle bgTexAssetBundle { get; set; }

    public string GetBattleBGAssetBundleName()
    {
        // Defaults to the arena of the League_FTUE league and uses the quest's own league's arena
        // when there is one; the bundle name also depends on the low-end device setting.
        var leagueId = DataManager<LeagueDataManager, LeagueData>.Instance.GetData("League_FTUE").Arena;
        if (League != null)
        {
            leagueId = League.Arena;
        }
        return WPAssetBundleDownloader.GetBundleNameByPackageType(ODBPackageType.BATTLEBG, leagueId, KFFLODManager.IsLowEndDevice());
    }

    public Coroutine LoadBattleBGAssetBundleAsync(Action<AssetBundle, object> callback = null, object param = null)
    {
        // Runs the coroutine on the resource manager, which provides StartCoroutine for this plain
        // data object; the callback fires once both bundles are resolved.
        return LORNETIAResourceManager.Instance.StartCoroutine(LoadBattleBGAssetBundleCoroutine(callback, param));
    }

    private IEnumerator LoadBattleBGAssetBundleCoroutine(Action<AssetBundle, object> callback = null, object param = null)
    {
        // Resolves the texture variant first and then the main bundle. Each is taken from the
        // bundle manager's loaded set when found there, and otherwise requested and awaited.
        string assetBundleName = this.GetBattleBGAssetBundleName();

        string texBundleName = WPAssetBundleDownloader.GetHiLoVariantAssetBundleName(assetBundleName);

        if (bgTexAssetBundle == null)
        {
            var ab = LORNETIAAssetBundleManager.Instance.GetAssetBundleByName(texBundleName);
            if (ab != null)
            {
                bgTexAssetBundle = ab;
            }
            else
            {
                // Waits for any other load from this quest to finish, then claims the flag; no
                // yield sits between the wait and the claim, so two coroutines cannot both get
                // through.
                while (loading == true)
                {
                    yield return null;
                }

                loading = true;
                // The callback writes the loaded bundle into this holder, because the awaited
                // coroutine returns no value.
                LoadAssetBundleCallbackParam argument = new LoadAssetBundleCallbackParam();
                bool useODBPath = LORNETIAResourceManager.Instance.LoadSSFromODB();
                // LoadSSFromODB chooses between the ODB_LOCAL and EXTERNAL bundle types.
                AssetBundleType bundleType = useODBPath == false ? AssetBundleType.EXTERNAL : AssetBundleType.ODB_LOCAL;

                // Yielding the started coroutine suspends this one until the load finishes.
                yield return LORNETIAResourceManager.Instance.StartCoroutine(
                    LORNETIAResourceManager.Instance.LoadAssetBundleCoroutine(
                        false,
                        texBundleName,
                        LoadAssetBundleCallback,
                        argument,
                        true,
                        false,
                        bundleType));

                // Stays null unless LoadAssetBundleCallback ran with a bundle, in which case a
                // later call tries again.
                bgTexAssetBundle = argument.assetBundle;
                loading = false;
            }
        }

        // Waits for any running load first, then loads the main bundle only if it is still
        // missing.
        while (loading == true)
        {
            yield return null;
        }

        // Same lookup-or-load sequence as the texture bundle, for the main bundle name.
        if (bgAssetBundle == null)
        {
            var ab = LORNETIAAssetBundleManager.Instance.GetAssetBundleByName(assetBundleName);
            if (ab != null)
            {
                bgAssetBundle = ab;
            }
            else
            {
                while (loading == true)
                {
                    yield return null;
                }

                loading = true;
                LoadAssetBundleCallbackParam argument = new LoadAssetBundleCallbackParam();
                bool useODBPath = LORNETIAResourceManager.Instance.LoadSSFromODB();
                AssetBundleType bundleType = useODBPath == false ? AssetBundleType.EXTERNAL : AssetBundleType.ODB_LOCAL;

                yield return LORNETIAResourceManager.Instance.StartCoroutine(
                    LORNETIAResourceManager.Instance.LoadAssetBundleCoroutine(
                        false,
                        assetBundleName,
                        LoadAssetBundleCallback,
                        argument,
                        true,
                        false,
                        bundleType));

                bgAssetBundle = argument.assetBundle;
                loading = false;
            }
        }
        // Receives only the main bundle, which may be null.
        if (callback != null)
        {
            callback(bgAssetBundle, param);
        }
    }

    /// <summary>
    /// Ignores any param that is not a LoadAssetBundleCallbackParam.
    /// </summary>
    private void LoadAssetBundleCallback(AssetBundle assetBundle, object param)
    {
        LoadAssetBundleCallbackParam loadAssetBundleCallbackParam = param as LoadAssetBundleCallbackParam;
        if (loadAssetBundleCallbackParam != null)
        {
            loadAssetBundleCallbackParam.assetBundle = assetBundle;
        }
    }

    public void UnloadBattleBGAssetBundle()
    {
        // Returns at once; the unload itself waits for any in-flight load of this quest first.
        LORNETIAResourceManager.Instance.StartCoroutine(UnloadBattleBGAssetBundleCo());
    }
    private IEnumerator UnloadBattleBGAssetBundleCo()
    {
        while (loading == true)
        {
            yield return null;
        }

        // Unloads and forgets the main bundle, so the next load requests it again.
        if (bgAssetBundle != null)
        {
            LORNETIAAssetBundleManager.Instance.UnloadAssetBundle(bgAssetBundle);
            bgAssetBundle = null;
        }
    }


    /// <summary>
    /// Mutable holder that carries the loaded bundle out of the load callback.
    /// </summary>
    private class LoadAssetBundleCallbackParam
    {
        public AssetBundle assetBundle;
    }

}
