/*
 * Builds and drives the roster screen. PushRoutine reads the screen info into mode, requirement
 * and exclusion state, then Populate sets the requirement and tag-team flags and calls
 * RefreshRoster, which refreshes the pre-match header and then RefreshRoster_R15. That method
 * fills mWrestlerList and the new, loot, greyed-out and secret lists through PopulateWrestlerList,
 * sorts them with a WrestlerComparer chain, and turns them into section, boost and row entries in
 * mItemList for the multi-view scroller. Each row slot carries a populate delegate that styles its
 * tile and binds a click handler chosen by the menu mode. Click handlers clear mSelectActive so
 * only one action is accepted, and OnFocus sets it again, repopulating when bFullRefresh was
 * raised; sort and tab choices are static and the sort is saved on pop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using EnhancedUI.EnhancedScroller;
using MisaFen;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RosterInventoryController : UIScreen
{
    /// <summary>
    /// Compared with the top screen's m_PrefabShortName in ActivateSequence to tell when this
    /// screen is on top.
    /// </summary>
    public const string prefabName = "frontEnd_roster_default";
    /// <summary>
    /// The last three members are aliases that share the values of WrestlerSelect,
    /// PVP_OffenseSelect and PVP_DefenseSelect, so Enum.Parse in PushRoutine accepts either name
    /// and yields the same value, and a switch can list only one name of each pair.
    /// </summary>
    public enum MenuMode
    {
        Inventory,
        InventoryWithRequirements,
        WrestlerSelect,
        PVP_DefenseSelect,
        PVP_OffenseSelect,
        FightCard,
        FactionFeud,
        Boosted,
        PVE = WrestlerSelect,
        OffensiveSS = PVP_OffenseSelect,
        PVPDefensiveSS = PVP_DefenseSelect,
    }

    /// <summary>
    /// Signature of the callback passed under infoOnWrestlerSelectOverride; when one is set,
    /// OnWrestlerSelected hands the chosen wrestler to it instead of to the prep screen.
    /// </summary>
    public delegate void OnWrestlerSelect(WrestlerItem wrestler);

    /// <summary>
    /// Count is a sentinel rather than a sort: OnClickSortButton wraps to Stardom on reaching it
    /// and PopulateDropdownMenu loops up to it. Upgrades has no SortTypeEnum counterpart and is
    /// laid out by GetUpgradeReadySSList.
    /// </summary>
    public enum SortType
    {
        Stardom,
        Class,
        Talent,
        Level,
        CollectionID,
        Upgrades,
        Count,
    }

    /// <summary>
    /// Chosen by OnClickGroupButton indexes 0, 1 and 2 in this order; RefreshRoster_R15 lays the
    /// owned wrestlers out differently for each.
    /// </summary>
    public enum TabMode
    {
        Regular,
        LT_Boost,
        SS_Link,
    }

    /// <summary>
    /// Comparer chain rebuilt on every RefreshRoster_R15; GetPrimarySort reads its first usable
    /// entry.
    /// </summary>
    private List<SortEntry> mSorts = new List<SortEntry>();
    /// <summary>
    /// Working list of owned or exclusive wrestlers. RefreshRoster_R15 adds to it, removes from it,
    /// reassigns it and in some tab paths clears it while laying out sections, so what it holds
    /// after a refresh depends on the sort and tab used.
    /// </summary>
    private List<WrestlerItem> mWrestlerList = new List<WrestlerItem>();
    /// <summary>
    /// Unowned wrestlers that can be activated now, from owned posters or with enough shards;
    /// AddRowTileOwnedSS removes entries as it places them.
    /// </summary>
    private List<WrestlerItem> mNewWrestlerList = new List<WrestlerItem>();
    /// <summary>
    /// Unowned wrestlers offered by a current loot event; every entry's group is a key of
    /// WrestlerToLootDict.
    /// </summary>
    private List<WrestlerItem> mGetInLootWrestlerList = new List<WrestlerItem>();
    /// <summary>
    /// Unowned grey-state wrestlers offered by no loot event, plus injured exclusive wrestlers in
    /// FightCard mode.
    /// </summary>
    private List<WrestlerItem> mGreyedoutWrestlerList = new List<WrestlerItem>();
    /// <summary>
    /// Unknown-state wrestlers, flagged IsComingSoon and listed under the coming-soon section.
    /// </summary>
    private List<WrestlerItem> mSecretWrestlerList = new List<WrestlerItem>();
    /// <summary>
    /// Filled only in the requirement layout when a trainer count applies; wrestlers found here get
    /// the go-to-manage tile instead of the plain one.
    /// </summary>
    private List<WrestlerItem> mNeedTrainerWrestlerList = new List<WrestlerItem>();
    /// <summary>
    /// -1 means the screen info gave no count; PushRoutine resets it on every push.
    /// </summary>
    private int mOppWrestlerCount = -1;
    /// <summary>
    /// RefreshPlayersSSPortrait builds only this many hero blades, so at -1 it builds none.
    /// </summary>
    private int mPlayerWrestlerCount = -1;
    /// <summary>
    /// Team sizes of the active quest, read by Populate in selection modes and kept from earlier
    /// calls otherwise. A player count above 1 turns on the tag-team tab, and a count below 2
    /// blocks the link tab.
    /// </summary>
    private int mPlayerSSCount = 1;
    private int mOpponentSSCount = 1;

    /// <summary>
    /// RefreshRoster_R15 points both sort tweens at their R15 counterparts on every call; the hide
    /// tween's callback repopulates and then plays the show tween.
    /// </summary>
    [Header("Roster Inventory Controller")]
    [SerializeField]
    private UITweenController SortRefresh_Show;
    [SerializeField]
    private UITweenController SortRefresh_Hide;
    [SerializeField]
    private UITweenController mPanelTween;
    [SerializeField]
    private ScrollerController mScroller;
    /// <summary>
    /// Receives the mItemList array in RefreshRoster_R15; its container root is where every tile
    /// lookup in this class searches.
    /// </summary>
    [SerializeField]
    private MultiViewScrollerController mMultiScroller;
    [SerializeField]
    private ScrollRect mScrollRect;
    [SerializeField]
    private GameObject legacyScrollerGroup;
    [SerializeField]
    private GameObject multiviewScrollerGroup;
    [SerializeField]
    private GameObject gridSectionPrefab;
    [SerializeField]
    private GameObject gridRowPrefab;
    [SerializeField]
    private LORNETIATextMeshProUGUI mTextTitle;
    [SerializeField]
    private Transform mReverseButton;
    [SerializeField]
    private LORNETIATextMeshProUGUI mHealthpackAmountText;
    [SerializeField]
    private LORNETIATextMeshProUGUI mHealthpackCountdownText;
    [SerializeField]
    private Image mHealthpackCountdownProgbar;
    [SerializeField]
    private UITweenController mGainHealthpackTween;

    [Header("Prematch Header")]
    [SerializeField]
    private GameObject prematchHeaderObject;
    [SerializeField]
    private GameObject prematchHeaderEventObject;
    [SerializeField]
    private GameObject prematchHeaderEventOffset;
    [SerializeField]
    private GameObject prematchEventTilePrefab;


    /// <summary>
    /// Taken from the screen info; when either is present RefreshPreMatchTile hides the pre-match
    /// header.
    /// </summary>
    private FightCard fightCard = null;
    private FactionFeudData factionFeud = null;

    //Pre-Match Tile
    [Header("Prematch Header - Blades")]
    public GameObject bladeGridHero;
    public GameObject bladeGridOpp;
    public GameObject bladeTemplate;

    /// <summary>
    /// Tint applied to each hero blade's frame in RefreshPlayersSSPortrait.
    /// </summary>
    public Color heroFrameBaseColor;

    /// <summary>
    /// Tab button and label colors that UpdatePreMatchButtons swaps between the selected and
    /// unselected tab.
    /// </summary>
    [SerializeField]
    Color colorUnselected;
    [SerializeField]
    Color colorUnselectedText;

    [SerializeField]
    Color colorSelected;
    [SerializeField]
    Color colorSelectedText;

    [SerializeField]
    Color colorGrayedOut;
    [SerializeField]
    Color colorGrayedOutText;

    // R15-2 Support
    [Header("R15-2 Support")]
    [SerializeField]
    GameObject goScroller;
    [SerializeField]
    GameObject goScrollerV15_2;
    [SerializeField]
    UITweenController SortRefresh_Show_R15;
    [SerializeField]
    UITweenController SortRefresh_Hide_R15;
    [SerializeField]
    GameObject  goPreMatch;
    [SerializeField]
    GameObject  prefabPortrait;
    [SerializeField]
    GameObject  goSortFropdownRoot;
    [SerializeField]
    GameObject  prefabSortButton;
    [SerializeField]
    GameObject  rowSpacerPrefab;
    [SerializeField]
    AudioSource audioSortButton;

    [Header("DropDown")]
    [SerializeField]
    DropDownControllerScript sortDropDown;

    [SerializeField]
    Image availButton;
    [SerializeField]
    Image boostButton;
    [SerializeField]
    Image linksButton;

    [SerializeField]
    LORNETIATextMeshProUGUI availButtonText;
    [SerializeField]
    LORNETIATextMeshProUGUI boostButtonText;
    [SerializeField]
    LORNETIATextMeshProUGUI linksButtonText;

    [SerializeField]
    GameObject  goLinksButton;
    [SerializeField]
    GameObject  rpsButton;

    [SerializeField]
    UIToolTipController.Config  TotalTalentTipConfig;
    [SerializeField]
    LORNETIATextMeshProUGUI  mTotalTalentText;
    [SerializeField]
    GameObject mToolTipGameObject;

    private WrestlerTileScript[]    PlayerSSTiles;
    private WrestlerTileScript[]    EnemySSTiles;

    [Header("Roster Inventory Controller for Debug")]
    // Background UI
    [SerializeField]
    private LORNETIATextMeshProUGUI mSortTypeText;
    [SerializeField]
    private Material mMatSource;

    /// <summary>
    /// Fresh copies of mMatSource made on every RefreshRoster_R15, with _Saturation 1 and 0.3;
    /// PopulateWrestlerTile applies the regular one and greyed-out or loot populates overwrite it
    /// with the grayscale one afterwards.
    /// </summary>
    private Material mMatRegular;
    private Material mMatGrayscale;
    //----------------------------------------
    public const int PORTRAIT_COUNT_IN_ROW = 4;        //  One Row with 4 SS Portraits

    /// <summary>
    /// Screen info keys read by PushRoutine with TryGet, so a missing key leaves the matching field
    /// at its default.
    /// </summary>
    public const string infoOnWrestlerSelectOverride = "wrestlerSelector";

    // R15-2 Preservations
    public const string infoWrestlers = "wrestlers";
    public const string infoSelectedWrestlerIds = "currentList";
    public const string infoFightCard = "fightCard";
    public const string infoFactionFeud = "factionFeud";

    /// <summary>
    /// Set by Populate when the quest has more than one player SS; while true, tab reads and writes
    /// go to mTabModeInTagMatch.
    /// </summary>
    private bool bTagTeamMatch = false;

    private MenuMode mMode;

    /// <summary>
    /// Static, so the chosen tab outlives this screen instance; tag-team matches keep their own
    /// tab, so changing one leaves the other as it was.
    /// </summary>
    private static TabMode mTabMode;
    private static TabMode mTabModeInTagMatch;

    /// <summary>
    /// Loaded from player data in PushRoutine and saved back in PopRoutine.
    /// </summary>
    private static SortType mSortType;
    private static bool mReverseSort;

    /// <summary>
    /// Set only by UpdateSortTypeText; UpdateSortDirectionArrow reads it, with Count meaning no
    /// direction.
    /// </summary>
    private SortTypeEnum SortEntryType = SortTypeEnum.Rarity;
    /// <summary>
    /// Scroller entries in display order: sections, boost titles, spacers and rows of four slots.
    /// </summary>
    private List<MultiViewScrollerData> mItemList = null;
    /// <summary>
    /// Cells that AddWrestler fills by index, so it must hold more entries than the highest index
    /// passed.
    /// </summary>
    private WrestlerTileCell[]  mSSList = null;

    /// <summary>
    /// Wrestlers left out of the list by group ID; outside Inventory mode they also become
    /// mSSGroupToBlock, and in the SS_Link tab each one is the base of its link sections.
    /// </summary>
    private List<WrestlerItem>  mExcludeSS;

    /// <summary>
    /// Tiles for these wrestlers are populated with the assigned flag set.
    /// </summary>
    private List<WrestlerItem>  mAssignedSS;
    /// <summary>
    /// Required group IDs from RequiredSS or RequiredSSMulti. PushRoutine blanks the first entry
    /// when it carries a trainer requirement, and the same array becomes mSSStableRequirements.
    /// </summary>
    [HideInInspector]
    public string[] mRequiredSSGroupIDs = null;
    /// <summary>
    /// Form ID whose tile gets the selected tag; set from the Current info key.
    /// </summary>
    private string mCurrentID;
    /// <summary>
    /// Tile kept between OnNewSSPortraitClicked and the recruit callbacks, which read its wrestler
    /// and then clear it.
    /// </summary>
    private WrestlerTileScript  mRecruitedSSTile;
    /// <summary>
    /// Group IDs whose wrestlers always count as locked.
    /// </summary>
    private List<string>    mSSGroupToBlock;
    [HideInInspector]
    public string[] mSSStableRequirements = null;
    /// <summary>
    /// Trainers required for the match, looked up for the first required group; 0 means no trainer
    /// rule.
    /// </summary>
    private int mSSRequiredTrainerCount;

    /// <summary>
    /// Number of non-Kaiju, non-excluded SS groups counted by the last full PopulateWrestlerList;
    /// stays 0 when the list is locked to an exclusive set.
    /// </summary>
    private int mCollectionCount = 0;
    private bool bPreMatch = false;
    /// <summary>
    /// Set by Populate in requirement and selection modes from IsRequirementExist and kept as is in
    /// other modes; when true the regular tab splits into met and not-met sections.
    /// </summary>
    private bool mCheckRequirement = false;
    private bool mRecruitStarted = false;

    /// <summary>
    /// Caller-supplied wrestler set; when non-empty only these are listed, no unowned wrestlers are
    /// added and every row slot uses the plain populate.
    /// </summary>
    private List<WrestlerItem>  mWrestlerExclusiveList;
    /// <summary>
    /// Form IDs whose tiles get the selected tag.
    /// </summary>
    private List<string>    mWrestlersSelected;
    /// <summary>
    /// One-shot selection callback; OnWrestlerSelected clears it before invoking it.
    /// </summary>
    private OnWrestlerSelect    mWrestlerSelectOverride;

    public AudioClip clickSound;

    /// <summary>
    /// Group ID to the ID of the first loot event that offers its poster or character shards,
    /// rebuilt on each PopulateWrestlerList.
    /// </summary>
    private Dictionary<string, string> WrestlerToLootDict;
    /// <summary>
    /// Group of the wrestler opened from this screen; UpdateCurrentWrestlerportrait uses it once in
    /// place of the current wrestler and clears it.
    /// </summary>
    private string  mSelectedSSGroupID = "";
    /// <summary>
    /// Wrestler held while the trainer prompt is open; both prompt callbacks clear it.
    /// </summary>
    private WrestlerItem    WrestlerToManage = null;
    private GachaDetailInfo gacha_info = null;
    private string  jump_gacha_id = string.Empty;
    private string  lootJumpWrestlerId = null;
    private Coroutine   mHealthPack_Coroutine = null;
    /// <summary>
    /// Keeps HealthPackUpdateCoRoutine from starting a second regeneration refresh while one is
    /// pending.
    /// </summary>
    private bool RegenTimerUpdating = false;
    private PosterData  mRecruitedPoster = null;

    /// <summary>
    /// Raised by multiplayer evolution and wrestler events and by the manage flow; OnFocus or
    /// CheckForEvoAndRefresh then repopulate instead of refreshing one portrait.
    /// </summary>
    private bool bFullRefresh = false;

    /// <summary>
    /// Click gate: each handler that opens something clears it so repeated taps do nothing, and
    /// OnFocus or the cancel and recruit callbacks set it back.
    /// </summary>
    private bool mSelectActive = true;

    public MenuMode GetCurrentInventoryMode()
    {
        return mMode;
    }

    public List<WrestlerItem> GET_IN_LOOT_SS_LIST
    {
        get
        {
            return mGetInLootWrestlerList;
        }
    }

    public Dictionary<string, string> GET_LOOT_SS_DICT
    {
        get
        {
            return WrestlerToLootDict;
        }
    }

    public GameObject GetScrollerRoot()
    {
        return mMultiScroller.myScroller.GetContainerRoot;
    }

    public int COLLECTION_COUNT
    {
        get
        {
            return mCollectionCount;
        }
    }

    /// <summary>
    /// For CollectionID and Upgrades the list is rebuilt from the row entries, so it follows
    /// display order and holds only wrestlers placed in rows. Other sort types return the
    /// mWrestlerList field itself, holding whatever RefreshRoster_R15 left in it.
    /// </summary>
    public List<WrestlerItem> GetWrestlerList()
    {
        List<WrestlerItem> list = null;

        switch (mSortType)
        {
            case SortType.CollectionID:
            case SortType.Upgrades:
                list = new List<WrestlerItem>();
                foreach (var item in mItemList)
                {
                    if (item is RosterInventoryRow)
                    {
                        var row = (RosterInventoryRow)item;
                        for (int i = 0; i < row.Wrestlers.Length; i++)
                        {
                            if (row.Wrestlers[i] != null)
                                list.Add(row.Wrestlers[i]);
                        }
                    }
                }
                break;
            default:
                {
                    return mWrestlerList;
                }
        }
        return list;
    }

    /// <summary>
    /// True only for a non-null exclusive list with at least one entry; an empty list behaves like
    /// none.
    /// </summary>
    private bool mWrestlerListLocked
    {
        get
        {
            return (mWrestlerExclusiveList != null && mWrestlerExclusiveList.Count > 0);
        }
    }

    /// <summary>
    /// Replaces prefabPortrait with what the prefab manager's FixPrefab returns, before any other
    /// code of this class reads it.
    /// </summary>
    private void Awake()
    {
        prefabPortrait = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(prefabPortrait, false) as GameObject;
    }

    public void RefreshList()
    {
        Populate();
    }

    /// <summary>
    /// Repopulates only when bFullRefresh was raised, then clears the flag.
    /// </summary>
    public void CheckForEvoAndRefresh()
    {
        if (bFullRefresh)
        {
            Populate();
            bFullRefresh = false;
        }
    }

    /// <summary>
    /// Fills the cell at index _count with the wrestler, its populate callback and, when its group
    /// is in WrestlerToLootDict, the loot event to jump to; returns _count plus one as the next
    /// free index.
    /// </summary>
    private int AddWrestler(WrestlerItem _w, int _count, ScrollerDataBase.DataPopulateDelegate _populate_callback)
    {
        WrestlerTileCell cell = mSSList[_count];
        cell.wrester = _w;
        cell.DataPopulateCallback = _populate_callback;
        if (WrestlerToLootDict != null && WrestlerToLootDict.ContainsKey(_w.Form.GroupID))
        {
            cell.GachaIDToJump = WrestlerToLootDict[_w.Form.GroupID];
        }
        _count++;
        return _count;
    }

    /// <summary>
    /// Appends every wrestler of _wlist from index _count, then removes them from mWrestlerList and
    /// empties _wlist so each is placed once. With _count 5 and three entries, cells 5 to 7 are
    /// filled and 8 is returned.
    /// </summary>
    private int WrestlerSortIteration(List<WrestlerItem> _wlist, int _count, ScrollerDataBase.DataPopulateDelegate _populate_callback)
    {
        int add_count = _count;
        foreach (var item in _wlist)
        {
            add_count = AddWrestler(item, add_count, _populate_callback);
        }
        foreach (var item in _wlist)
        {
            mWrestlerList.Remove(item);
        }
        _wlist.Clear();
        return add_count;
    }

    /// <summary>
    /// Refreshes existing tiles in place instead of rebuilding the list. The tile whose group
    /// matches the chosen wrestler gets that fresh item; with no current wrestler every tile
    /// holding a wrestler is repopulated; otherwise only tiles in RosterInventory mode are.
    /// </summary>
    public void UpdateCurrentWrestlerportrait()
    {
        var cw = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();

        // The group ID is consumed here, so only the first refresh after opening a wrestler uses
        // it.
        if (!string.IsNullOrEmpty(mSelectedSSGroupID))
        {
            // Currently Managed activation
            cw = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestlerBySSGroupID(mSelectedSSGroupID);
            mSelectedSSGroupID = string.Empty;
        }

        GameObject goRoot = null;
        goRoot = mMultiScroller.GetContainerRoot;

        // Nothing to refresh before the scroller has built its container.
        if (goRoot == null)
            return;

        var Tiles = goRoot.GetComponentsInChildren<WrestlerTileScript>(true);

        foreach (var tile in Tiles)
        {
            if (tile.Wrestler != null)
            {
                bool refresh = false;

                if (cw == null)
                {
                    refresh = true;
                }
                else if (string.Equals(tile.Wrestler.Form.SSGroup.ID, cw.Form.SSGroup.ID))
                {
                    // The tile takes the fresh item from save data; the selected tag below is
                    // shown only while a PVE prep or PVP offensive screen is open.
                    tile.Wrestler = cw;
                    refresh = true;

                    // Show Current Tag
                    if (UIManager.Instance.GetScreen<PVEPrepScreenController>() != null 
                        || UIManager.Instance.GetScreen<PVPOffensiveSSController>() != null
                        )
                        tile.SetSelected(tile.Wrestler.Form.ID);
                }
                else if (tile.TileMode == WrestlerTileMode.RosterInventory)
                {
                    //Always updated RosterInventory wrestler.
                    refresh = true;
                }

                if (refresh)
                {
                    tile.Populate(tile.Wrestler, mAssignedSS != null && mAssignedSS.Contains(tile.Wrestler));
                    if (mTabMode == TabMode.LT_Boost)
                        tile.ShowLTBoostIcon(false);
                }
            }
        }

    }

    /// <summary>
    /// Returns the loot event ID for the group, or null when the dictionary is null or lacks the
    /// group.
    /// </summary>
    public static string GetLootIDForGetInLoot(string _ssgid, Dictionary<string, string> _dict)
    {
        Dictionary<string, string> tmp = _dict;
        if (tmp != null && tmp.ContainsKey(_ssgid))
        {
            return tmp[_ssgid];
        }
        else
            return null;
    }

    /// <summary>
    /// The effective tab is the tag-team one during a tag-team match. SS_Link has no case, so both
    /// buttons keep the colors they had.
    /// </summary>
    public void UpdatePreMatchButtons()
    {
        if (mCheckRequirement)
        {
            availButtonText.text = LORNETIALocalization.Get("!!ROSTER_SEC_REQUIRED_CAP");
        }
        else
        {
            availButtonText.text = LORNETIALocalization.Get("!!ROSTER_SEC_AVAILABLE_CAP");
        }

        TabMode tmp_mode = mTabMode;
        if (bTagTeamMatch)
        {
            tmp_mode = mTabModeInTagMatch;
        }
        switch (tmp_mode)
        {
            case TabMode.Regular:
                availButton.color = colorSelected;
                availButtonText.color = colorSelectedText;

                boostButton.color = colorUnselected;
                boostButtonText.color = colorUnselectedText;
                break;
            case TabMode.LT_Boost:
                availButton.color = colorUnselected;
                availButtonText.color = colorUnselectedText;

                boostButton.color = colorSelected;
                boostButtonText.color = colorSelectedText;
                break;
        }
    }

    /// <summary>
    /// Rebuilds mItemList from scratch. The order matters: lists are filled, excluded groups
    /// dropped, the comparer chain built, owned sections added per tab, then loot, greyed-out and
    /// secret sections, and last the scroller gets the array and resets.
    /// </summary>
    public void RefreshRoster_R15()
    {
        // With an exclusive list in force, PopulateWrestlerList is told to add no unowned
        // wrestlers.
        bool regenerate_list = mWrestlerListLocked;

        UpdatePreMatchButtons();
        UpdateTotalTalent();

        // SAVE_UI_SUPPORT :: No Need to make it flexible.
        SortRefresh_Show        = SortRefresh_Show_R15;
        SortRefresh_Hide        = SortRefresh_Hide_R15;

        if (goScroller != null)
            goScroller.SetActive    (false);
        if (goScrollerV15_2 != null)
            goScrollerV15_2.SetActive(true);

        // A new list on every call; entries from the previous build are dropped.
        mItemList = new List<MultiViewScrollerData>();
        mMatRegular = new Material(mMatSource);
        mMatRegular.SetFloat("_Saturation", 1);

        mMatGrayscale = new Material(mMatSource);
        mMatGrayscale.SetFloat("_Saturation", 0.3f);

        //SS_Normal_Sort
        PopulateWrestlerList(regenerate_list);

        // The chain is the primary sort, then Talent, then for Class the superstar-style compare,
        // each using mReverseSort. Upgrades adds no primary entry, so Talent alone orders it.
        this.mSorts.Clear();
        SortEntry sortEntry = null;
        switch (mSortType)
        {
            case SortType.Stardom:
                sortEntry = new SortEntry(SortTypeEnum.Rarity, false);
                break;
            case SortType.Class:
                sortEntry = new SortEntry(SortTypeEnum.GemFocus, false);
                break;
            case SortType.Level:
                sortEntry = new SortEntry(SortTypeEnum.Level, false);
                break;
            case SortType.CollectionID:
                sortEntry = new SortEntry(SortTypeEnum.CollectionID, false);
                break;
            case SortType.Talent:
                sortEntry = new SortEntry(SortTypeEnum.Talent, false);
                break;
            case SortType.Upgrades:
                break;  // This is Unstable Sort Mode.
        }
        if (sortEntry != null)
        {
            sortEntry.Reversed = mReverseSort;
            this.mSorts.Add(sortEntry);

            sortDropDown.UpdateButtonDisplay();
        }
        sortEntry = new SortEntry(SortTypeEnum.Talent, false);
        sortEntry.Reversed = mReverseSort;
        this.mSorts.Add(sortEntry);

        if (mSortType == SortType.Class)
        {
            sortEntry = new SortEntry(new WrestlerComparer.SortFunction.CompareFunction(CompareWrestlersBySuperstarStyle), false);
            sortEntry.Reversed = mReverseSort;
            this.mSorts.Add(sortEntry);
        }

        WrestlerComparer comparer = new WrestlerComparer(this.mSorts);
        // filter out exclude list ss regardless of owned or not
        if (mExcludeSS != null)
        {
            foreach (var item in mExcludeSS)
            {
                // Find returns the first match, so one entry is removed per excluded item.
                var tmp = mWrestlerList.Find(m => m.Form.GroupID == item.Form.GroupID);
                if (tmp != null)
                {
                    mWrestlerList.Remove(tmp);
                }
            }
        }

        int count = 0;

        var color  = RosterInventorySection.sectionType.Owned;
        var title  = LORNETIALocalization.Get("!!ROSTER_SEC_OWNED");

        // Upgrades adds its own section first; mNewWrestlerList is not merged into the main list
        // on this path, so new wrestlers appear only in that section.
        if (mSortType == SortType.Upgrades)
        {
            var upgrade_ready = GetUpgradeReadySSList(comparer);
            AddSectionTile("!!ROSTER_SEC_UPGRADE", upgrade_ready.Count, RosterInventorySection.sectionType.Owned);
            AddRowTileOwnedSS(upgrade_ready);
        }
        else if (mSortType == SortType.CollectionID)
        {
            //Add Unlockables.
            mSorts.Clear();

            // CollectionID replaces the chain with collection order alone and merges greyed-out,
            // loot and new wrestlers into the main list so the collection forms one section. Those
            // entries also stay in their own lists; AddRowTileOwnedSS removes new and greyed-out
            // ones as it places them.
            var S = new SortEntry(SortTypeEnum.CollectionID, false);
            S.Reversed = mReverseSort;
            this.mSorts.Add(S);
            comparer = new WrestlerComparer(this.mSorts);  
            
            mWrestlerList.AddRange(mGreyedoutWrestlerList);
            mWrestlerList.AddRange(mGetInLootWrestlerList);
            mWrestlerList.AddRange(mNewWrestlerList);
            mWrestlerList.Sort(comparer);

            title = LORNETIALocalization.Get("!!ROSTER_SEC_COLLECTION");
            color = RosterInventorySection.sectionType.Available;
        }
        else
        {
            mWrestlerList.AddRange(mNewWrestlerList);
        }
        mWrestlerList.Sort(comparer);
        this.mGetInLootWrestlerList.Sort(comparer);
        this.mGreyedoutWrestlerList.Sort(comparer);
        this.mSecretWrestlerList.Sort(comparer);

        // With no wrestler left in the main list no owned, boost or link section is built; only
        // the loot, greyed-out and secret sections below can appear.
        if (mWrestlerList.Count > 0)
        {
            var tmp_mode = mTabMode;
            if (bTagTeamMatch)
                tmp_mode = mTabModeInTagMatch;
            // Snapshot of the loot list taken before any tab path trims it; the SS_Link path
            // restores from it.
            var tmpTaggedList = new List<WrestlerItem>(mGetInLootWrestlerList);
            switch (tmp_mode)
            {
                case TabMode.Regular:
                    if (mCheckRequirement)
                    {
                        // Requirement met means unlocked wrestlers from the main list, then
                        // unlocked loot wrestlers not already added.
                        var req_met_list = new List<WrestlerItem>();
                        foreach (var item in mWrestlerList)
                        {
                            if (!GetWrestlerLockState(item))
                                req_met_list.Add(item);
                        }
                        foreach (var item in mGetInLootWrestlerList)
                        {
                            if (!GetWrestlerLockState(item) && !req_met_list.Contains(item))
                                req_met_list.Add(item);
                        }

                        // With required IDs A and B and no trainer count the header is the met
                        // label, a space and "A & B". A trainer count adds its text first and sets
                        // bAddPostFix, so every later name gets " & " before it; PushRoutine has
                        // blanked the first ID in that case, so ["", B] with 2 trainers gives the
                        // label, the trainer text, " & " and B's text.
                        var header_text = LORNETIALocalization.Get("!!ROSTER_SEC_REQUIREMENT_MET") + " ";
                        bool bAddPostFix = false;

                        if (mSSRequiredTrainerCount > 0)
                        {
                            string rtxt = LORNETIALocalization.Get("!!TRAINER_REQUIRED");
                            rtxt = rtxt.Replace("<count>", mSSRequiredTrainerCount.ToString());
                            header_text += rtxt;
                            bAddPostFix = true;
                        }
                        
                        if (mRequiredSSGroupIDs != null)
                        {
                            for (int i = 0; i < mRequiredSSGroupIDs.Length; i++)
                            {
                                if (string.IsNullOrEmpty(mRequiredSSGroupIDs[i]))
                                    continue;

                                if (i > 0)
                                    bAddPostFix = true;
                                // Add & between names
                                if (bAddPostFix)
                                    header_text += " & ";
                                header_text += PVEPrepScreenController.GetRequirementText(mRequiredSSGroupIDs[i]);
                            }
                        }

                        // The met section is added only when non-empty, but its members are
                        // removed from the main and loot lists either way so they are not shown
                        // twice.
                        if (req_met_list.Count > 0)
                        {
                            req_met_list = GetFinalList(req_met_list, comparer);
                            color = RosterInventorySection.sectionType.RequirementMet;
                            AddSectionTile(header_text, req_met_list.Count, color);
                            AddRowTileOwnedSS(req_met_list);
                        }
                        foreach (var item in req_met_list)
                        {
                            if (mWrestlerList.Contains(item))
                                mWrestlerList.Remove(item);
                            if (mGetInLootWrestlerList.Contains(item))
                                mGetInLootWrestlerList.Remove(item);
                        }

                        // The not-met section reuses the list: remaining main-list wrestlers, then
                        // the remaining loot ones.
                        req_met_list.Clear();
                        foreach (var item in mWrestlerList)
                        {
                            req_met_list.Add(item);
                        }
                        // Remaining wrestlers whose GetUnlockedTrainerSlotCount reaches the
                        // required count get the go-to-manage tile; the lock itself compares
                        // GetTrainerCount, a different method.
                        if (mSSRequiredTrainerCount > 0)
                        {
                            mNeedTrainerWrestlerList.Clear();
                            foreach (var item in req_met_list)
                            {
                                if (item.GetUnlockedTrainerSlotCount() >= mSSRequiredTrainerCount)
                                {
                                    mNeedTrainerWrestlerList.Add(item);
                                }
                            }
                        }

                        foreach (var item in mGetInLootWrestlerList)
                        {
                            req_met_list.Add(item);
                        }
                        req_met_list = GetFinalList(req_met_list, comparer);
                        // Added even when empty, with a count of 0 and no rows.
                        AddSectionTile("!!ROSTER_SEC_REQUIREMENT_NOT_MET", req_met_list.Count, RosterInventorySection.sectionType.RequirementNotMet);
                        AddRowTileOwnedSS(req_met_list);

                        // Cleared so the loot section below does not repeat these wrestlers.
                        mWrestlerList.Clear();
                        this.mGetInLootWrestlerList.Clear();   //Clear unnecessary things
                        mNeedTrainerWrestlerList.Clear();
                    }
                    else
                    {
                        // Without requirements there is one section, titled Owned, or Collection
                        // for the CollectionID sort.
                        mWrestlerList = GetFinalList(mWrestlerList, comparer);
                        AddSectionTile(title, mWrestlerList.Count, color);
                        AddRowTileOwnedSS(mWrestlerList);
                    }
                    break;
                case TabMode.LT_Boost:
                    {
                        // Buckets: trophy holds All-event boosts with TimeLimited or Trophy
                        // duration, freeuse holds PVE and Both boosts, pvp holds PVP and Both, ton
                        // holds FF.
                        var trophyList = new List<BoostData>();
                        var freeuseList = new List<BoostData>();
                        var pvpList = new List<BoostData>();
                        var tonList = new List<BoostData>();

                        var actives = DataManager<BoostDataManager, BoostData>.Instance.GetAllActiveBoosts();
                        foreach (var b in actives)
                        {
                            // A continue inside this switch moves on to the next boost and skips
                            // the duration switch; only the break of the All case reaches it. A
                            // Both boost lands in two buckets, and an All boost with Persistent or
                            // any other duration is dropped.
                            switch (b.EventAffectType)
                            {
                                case Boost_Event_Type.All:
                                    break;///// Skip.
                                case Boost_Event_Type.FF:
                                    tonList.Add(b);
                                    continue;///// Sort
                                case Boost_Event_Type.PVP:
                                    pvpList.Add(b);
                                    continue;///// Sort
                                case Boost_Event_Type.PVE:
                                    freeuseList.Add(b);
                                    continue;///// Sort
                                case Boost_Event_Type.Both:
                                    freeuseList.Add(b);
                                    pvpList.Add(b);
                                    continue;///// Sort
                            }

                            switch (b.DurationType)
                            {
                                case "TimeLimited":
                                    trophyList.Add(b);
                                    break;///// Sort
                                case "Trophy":
                                    trophyList.Add(b);
                                    break;///// Sort
                                case "Persistent": //Skip
                                    break;
                            }
                        }

                        // Wrestlers targeted by any bucket; shared across buckets so each is later
                        // removed once from the main and loot lists.
                        var uniqueSSList = new List<WrestlerItem>();


                        Dictionary<string, BoostGroup> groupUnique = null;
                        // Trophy Buff
                        // 1 Trophy Track
                        if (trophyList.Count > 0)
                        {
                            AddSectionTile(LORNETIALocalization.Get("!!ALL_GAME_BUFF"), 0, RosterInventorySection.sectionType.Section);

                            ProcesAllBoosts(trophyList);
                            groupUnique = ProcessBoostGroup(trophyList, uniqueSSList);
                            AddBoostTiles(groupUnique);
                        }

                        // Free Usage Buff
                        // 1 Event Time limited
                        // 2 Event Trophy
                        if (freeuseList.Count > 0)
                        {
                            // This spacer is added whenever the bucket has boosts, whether or not
                            // a trophy section came before it.
                            AddSpacer();
                            AddSectionTile(LORNETIALocalization.Get("!!EVENT_BUFF"), 0, RosterInventorySection.sectionType.Section);

                            ProcesAllBoosts(freeuseList);
                            groupUnique = ProcessBoostGroup(freeuseList, uniqueSSList);
                            AddBoostTiles(groupUnique);
                        }

                        // PVP Usage Buff
                        if (pvpList.Count > 0)
                        {
                            AddSpacer();
                            AddSectionTile(LORNETIALocalization.Get("!!BATTLE_BUFF"), 0, RosterInventorySection.sectionType.Section);

                            ProcesAllBoosts(pvpList);
                            groupUnique = ProcessBoostGroup(pvpList, uniqueSSList);
                            AddBoostTiles(groupUnique);
                        }

                        // TON PVP Usage Buff
                        if (tonList.Count > 0)
                        {
                            AddSpacer();
                            AddSectionTile(LORNETIALocalization.Get("!!WAR_GAMES_BUFF"), 0, RosterInventorySection.sectionType.Section);

                            ProcesAllBoosts(tonList);
                            groupUnique = ProcessBoostGroup(tonList, uniqueSSList);
                            AddBoostTiles(groupUnique);
                        }

                        // Loot wrestlers that no boost targeted stay in the loot list and appear
                        // in the loot section below.
                        foreach (var item in uniqueSSList)
                        {
                            if (mWrestlerList.Contains(item))
                                mWrestlerList.Remove(item);
                            if (mGetInLootWrestlerList.Contains(item))
                                mGetInLootWrestlerList.Remove(item);
                        }

                        mWrestlerList = GetFinalList(mWrestlerList, comparer);

                        BoostsStackCountManager.Instance.Log();
                    }
                    break;
                case TabMode.SS_Link:
                    {
                        //Legacy
                        mWrestlerList.AddRange(mGetInLootWrestlerList);

                        // The loot wrestlers were appended to the main list just above so link
                        // groups can include them; they keep the loot-jump tile because they are
                        // still in mGetInLootWrestlerList. Link sections are built only around
                        // excluded wrestlers, one Era category per excluded group.
                        var used_list = new List<WrestlerItem>();
                        if (mExcludeSS != null)
                        {
                            foreach (var item in mExcludeSS)
                            {
                                var gid = item.Form.GroupID;
                                mGetInLootWrestlerList.Clear();
                                mGetInLootWrestlerList.AddRange(tmpTaggedList);
                                AddLinkGroupCategory(gid, SSLinkCategory.Era, used_list, comparer);
                            }
                        }
                        // Wrestlers placed in a link section leave both lists; loot wrestlers then
                        // leave the main list, so the rest forms the no-link section and the loot
                        // ones keep their own section.
                        foreach (var item in used_list)
                        {
                            if (mWrestlerList.Contains(item))
                                mWrestlerList.Remove(item);
                            if (mGetInLootWrestlerList.Contains(item))
                                mGetInLootWrestlerList.Remove(item);
                        }

                        foreach (var item in mGetInLootWrestlerList)
                        {
                            if (mWrestlerList.Contains(item))
                                mWrestlerList.Remove(item);
                        }
                        if (mWrestlerList.Count > 0)
                        {
                            mWrestlerList = GetFinalList(mWrestlerList, comparer);
                            AddSectionTile("!!ROSTER_SEC_NO_LINK", mWrestlerList.Count, RosterInventorySection.sectionType.Owned);
                            AddRowTileOwnedSS(mWrestlerList);
                        }

                    }
                    break;
            }
        }

        // SAVE_UI_SUPPORT :: We don't add Loot When activating SS.
        {
            WrestlerItem cw = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
            if (mMode == MenuMode.PVP_DefenseSelect || mMode == MenuMode.PVP_OffenseSelect)
            {
                // Zero CW is Needed.
                cw = null;
            }
            {
                // These three sections follow every tab and sort. In FightCard mode the greyed-out
                // list holds injured wrestlers, hence the defeated title.
                if (mGetInLootWrestlerList.Count > 0)
                {
                    if (mTabMode == TabMode.LT_Boost)
                    {
                        AddSpacer();
                    }
                    AddSectionTile("!!ROSTER_SEC_GET_IN_LOOT", mGetInLootWrestlerList.Count, RosterInventorySection.sectionType.Loot);
                    AddRowTile(mGetInLootWrestlerList, PopulateLootJumpWrestlerTileR15);
                }
                if (mGreyedoutWrestlerList.Count > 0)
                {
                    var title_txt = LORNETIALocalization.Get("!!ROSTER_SEC_TO_BE_FOUND");
                    switch (this.mMode)
                    {
                        case MenuMode.FightCard:
                            title_txt = LORNETIALocalization.Get("!!ROSTER_SEC_DEFEATED");
                            break;
                    }

                    if (mTabMode == TabMode.LT_Boost)
                        AddSpacer();
                    AddSectionTile(title_txt, mGreyedoutWrestlerList.Count, RosterInventorySection.sectionType.Find);
                    AddRowTile(mGreyedoutWrestlerList, PopulateGreyedoutWrestlerTileR15);
                }
                if (mSecretWrestlerList.Count > 0)
                {
                    if (mTabMode == TabMode.LT_Boost)
                        AddSpacer();
                    AddSectionTile("!!ROSTER_SEC_COMING_SOON", mSecretWrestlerList.Count, RosterInventorySection.sectionType.Coming);
                    AddRowTile(mSecretWrestlerList, PopulateSecretWrestlerTileR15);
                }
            }

            // The scroller gets a copied array, so later changes to mItemList show only after the
            // next build.
            mMultiScroller.SetData(mItemList.ToArray());
            mMultiScroller.Reset();
        }
    }

    /// <summary>
    /// Pulls the game-wide boosts (All, All_Jaegers_Hybrids, All_Kaiju) out of _list, so the
    /// caller's following ProcessBoostGroup call no longer sees them, and adds their tiles first in
    /// that fixed order. Each group of a kind gets a title and an all-characters tile; a kind with
    /// no boosts adds nothing.
    /// </summary>
    private void ProcesAllBoosts(List<BoostData> _list)
    {
        List<BoostData> allCharacters = new List<BoostData>();
        List<BoostData> allJaegers = new List<BoostData>();
        List<BoostData> allKaiju = new List<BoostData>();
        List<BoostData> remove_lists = new List<BoostData>();

        foreach (var item in _list)
        {
            switch (item.CharacterType)
            {
                case Boost_Character_Type.All:
                    allCharacters.Add(item);
                    remove_lists.Add(item);
                    break;
                case Boost_Character_Type.All_Jaegers_Hybrids:
                    allJaegers.Add(item);
                    remove_lists.Add(item);
                    break;
                case Boost_Character_Type.All_Kaiju:
                    allKaiju.Add(item);
                    remove_lists.Add(item);
                    break;
            }
        }

        if (remove_lists.Count > 0)
        {
            foreach (var item in remove_lists)
            {
                _list.Remove(item);
            }
        }

        if (allCharacters.Count + allJaegers.Count + allKaiju.Count > 0)
        {
            Dictionary<string, BoostGroup> gdP = null;

            gdP = ProcessBoostGroup(allCharacters, null);
            AddGamewideBoostTile(LORNETIALocalization.Get("!!ALL_CHARACTER"), gdP);

            gdP = ProcessBoostGroup(allJaegers, null);
            AddGamewideBoostTile(LORNETIALocalization.Get("!!ALL_JAEGAR"), gdP);

            gdP = ProcessBoostGroup(allKaiju, null);
            AddGamewideBoostTile(LORNETIALocalization.Get("!!ALL_KAIJU"), gdP);
        }
    }

    /// <summary>
    /// Groups boosts into titled entries keyed by era ID when BoostType names an era, otherwise by
    /// the boost's localized description. For Group and Single boosts the targets are main-list and
    /// loot-list wrestlers in the era link group or with the same group ID. Boosts of these kinds
    /// with no target, and boosts of unlisted kinds, are skipped; game-wide kinds are kept without
    /// targets. Targets are also added to _listUsed when it is given.
    /// </summary>
    private Dictionary<string, BoostGroup> ProcessBoostGroup(List<BoostData> _list, List<WrestlerItem> _listUsed)
    {
        Dictionary<string, BoostGroup> uniqueSS = new Dictionary<string, BoostGroup>();
        if (_list.Count > 0)
        {
            foreach (var bd in _list)
            {
                List<WrestlerItem> targets = new List<WrestlerItem>();
                bool noTarget = false;
                switch (bd.CharacterType)
                {
                    case Boost_Character_Type.Group:
                        List<string> lsgroup = DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.mEraLinkGroup[bd.WrestlerGroupID];

                        foreach (var item in mWrestlerList)
                        {
                            if (lsgroup.Contains(item.Form.GroupID))
                            {
                                targets.Add(item);
                            }
                        }
                        foreach (var item in mGetInLootWrestlerList)
                        {
                            if (lsgroup.Contains(item.Form.GroupID))
                            {
                                targets.Add(item);
                            }
                        }
                        // Despite the name, the flag is set when targets exist, and a set flag is
                        // what keeps the boost.
                        if (targets.Count > 0)
                            noTarget = true;
                        break;
                    case Boost_Character_Type.Single:
                        foreach (var item in mWrestlerList)
                        {
                            if (item.Form.GroupID == bd.WrestlerGroupID)
                            {
                                targets.Add(item);
                            }
                        }
                        foreach (var item in mGetInLootWrestlerList)
                        {
                            if (item.Form.GroupID == bd.WrestlerGroupID)
                            {
                                targets.Add(item);
                            }
                        }
                        if (targets.Count > 0)
                            noTarget = true;
                        break;
                    case Boost_Character_Type.All:
                    case Boost_Character_Type.All_Jaegers_Hybrids:
                    case Boost_Character_Type.All_Kaiju:
                        noTarget = true;
                        break;
                }
                if (noTarget)
                {
                    var era = default(EraAndStableData);
                    if (!string.IsNullOrEmpty(bd.BoostType))
                        era = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(bd.BoostType);
                    string desc = string.Empty;

                    if (era != null)
                    {
                        desc = era.ID;
                        if (!uniqueSS.ContainsKey(desc))
                        {
                            uniqueSS.Add(desc, new BoostGroup());
                            uniqueSS[desc].Title = LORNETIALocalization.Get(era.Name);
                        }
                    }
                    else
                    {
                        desc = LORNETIALocalization.Get(bd.GetBoostDescriptionForceUpdate(true));
                        if (!uniqueSS.ContainsKey(desc))
                        {
                            uniqueSS.Add(desc, new BoostGroup());
                            uniqueSS[desc].Title = LORNETIALocalization.Get(bd.Name);
                        }
                    }

                    // A boost joins its group once, and not when another boost there has the same
                    // description text. Two era boosts with the same BoostType and different
                    // descriptions share one title tile listing both, plus the union of their
                    // targets.
                    bool addBoost = !uniqueSS[desc].Boosts.Contains(bd);
                    foreach (var boost in uniqueSS[desc].Boosts)
                    {
                        if (boost.GetBoostDescriptionForceUpdate(true) == bd.GetBoostDescriptionForceUpdate(true))
                            addBoost = false;
                    }
                    if (addBoost)
                        uniqueSS[desc].Boosts.Add(bd);

                    foreach (var tmp in targets)
                    {
                        //Add Targeted Wrestler
                        //Collect SS List for next card display
                        if (!uniqueSS[desc].Characters.Contains(tmp))
                            uniqueSS[desc].Characters.Add(tmp);
                    }

                    // Remove From List
                    // So we don't get duplicated tiles.
                    if (_listUsed != null)
                    {
                        foreach (var item in targets)
                        {
                            if (!_listUsed.Contains(item))
                                _listUsed.Add(item);
                        }
                    }
                }
            }
        }
        return uniqueSS;
    }

    /// <summary>
    /// Each group becomes a title tile with its boosts followed by rows of its targeted wrestlers.
    /// </summary>
    private void AddBoostTiles(Dictionary<string, BoostGroup> _list)
    {
        foreach (var g in _list)
        {
            AddBoostTitleTile(LORNETIALocalization.Get(g.Value.Title), g.Value.Boosts.ToArray());

            AddRowTileOwnedSS(g.Value.Characters);
        }
    }
    /// <summary>
    /// Game-wide groups have no wrestler rows; one all-characters tile with _title follows each
    /// title instead.
    /// </summary>
    private void AddGamewideBoostTile(string _title, Dictionary<string, BoostGroup> _list)
    {
        foreach (var g in _list)
        {
            AddBoostTitleTile(LORNETIALocalization.Get(g.Value.Title), g.Value.Boosts.ToArray());
            AddBoostAllTile(_title);
        }
    }

    /// <summary>
    /// Splits the category map, whose values are looked up as era data, into one section per
    /// distinct value. Each pass takes the value of the first remaining entry, gathers every key
    /// with that value and removes them after the loop, because changing a Dictionary while
    /// enumerating it throws. For {A:e1, B:e2, C:e1} the passes give A and C under e1, then B under
    /// e2; each pass removes at least one key, so the loop ends.
    /// </summary>
    public void AddLinkGroupCategory(string _ssgid, SSLinkCategory _cat, List<WrestlerItem> _usedList, WrestlerComparer _comparer)
    {
        var Category = DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.GetSSListForCategory(_ssgid, _cat);
        if (Category == null)
            return;
        var group = new Dictionary<string, string>(Category);
        while (group.Count > 0)
        {
            var baseString = default(string);
            var smallList = new List<WrestlerItem>();
            var toBeRemoved = new List<string>();
            foreach (var kvp in group)
            {
                if (baseString == null)
                    baseString = kvp.Value;
                if (baseString != kvp.Value)
                    continue;
                toBeRemoved.Add(kvp.Key);
                var item = mWrestlerList.Find(o => o.Form.GroupID == kvp.Key);
                if (item == null)
                    continue;
                // Wrestlers are marked used even when their era has no data and no section is
                // shown, so they also leave the no-link section.
                if(!_usedList.Contains(item))
                    _usedList.Add(item);
                smallList.Add(item);

            }
            var era = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(baseString);

            smallList = GetFinalList(smallList, _comparer);

            if (era != null && smallList.Count > 0)
            {
                AddSectionTile(era.Name, smallList.Count, RosterInventorySection.sectionType.Link, _ssgid, era);
                AddRowTileOwnedSS(smallList, era);
            }
            foreach (var item in toBeRemoved)
            {
                group.Remove(item);
            }
        }
    }

    /// <summary>
    /// Reorders _list into four runs, each sorted by the comparer: unowned wrestlers found in
    /// mNewWrestlerList, owned unlocked ones, owned locked ones, then everything else. Locked ones
    /// form their own run only outside Inventory mode. The first three runs are removed from _list
    /// as a side effect. In WrestlerSelect, [A owned unlocked, B new, C owned locked, D loot] gives
    /// [B, A, C, D].
    /// </summary>
    private List<WrestlerItem> GetFinalList(List<WrestlerItem> _list, WrestlerComparer _comparer)
    {
        var new_list = new List<WrestlerItem>();
        var zero_sl  = new List<WrestlerItem>();
        var locked   = new List<WrestlerItem>();

        bool bExcludeLocked = (mMode != MenuMode.Inventory);

        foreach (var item in _list)
        {
            // Get Wrestler from player's
            if (Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestlerBySSGroupID(item.Form.GroupID) != null)
            {
                // Sort this to last
                if (bExcludeLocked && GetWrestlerLockState(item))
                    locked.Add(item);
                else
                    zero_sl.Add(item);
            }
            else if (mNewWrestlerList.Contains(item))
                new_list.Add(item);
        }
        foreach (var item in zero_sl)
        {
            _list.Remove(item);
        }
        foreach (var item in new_list)
        {
            _list.Remove(item);
        }
        foreach (var item in locked)
        {
            _list.Remove(item);
        }
        new_list.Sort(_comparer);
        zero_sl.Sort(_comparer);
        locked.Sort(_comparer);
        new_list.AddRange(zero_sl);
        new_list.AddRange(locked);
        _list.Sort(_comparer);
        new_list.AddRange(_list);
        return new_list;
    }

    public void RefreshSSPortraitLayer()
    {
    }

    /// <summary>
    /// Rebuilds both blade rows from scratch. Hero blades come from the saved offensive SS in
    /// PVP_OffenseSelect, otherwise from the state's player wrestlers, padded with nulls and capped
    /// at mPlayerWrestlerCount, so -1 builds none. Opponent blades are built only in WrestlerSelect
    /// and PVP_OffenseSelect; other modes hide the header and return.
    /// </summary>
    public void RefreshPlayersSSPortrait()
    {
        UnityExtensions.DestroyAllChildren(bladeGridHero.transform);
        UnityExtensions.DestroyAllChildren(bladeGridOpp.transform);

        //-------------------------------------------

        List<WrestlerItem>  team = new List<WrestlerItem>();
        if (mMode == MenuMode.PVP_OffenseSelect)
        {
            for (int i = 0; i < Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS.Count; ++i)
            {
                team.Add(Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS[i]);
            }
        }
        else
        {
            for (int i = 0; i < Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers.Length; i++)
            {
                team.Add(Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i]);
            }
        }

        while (team.Count < mPlayerWrestlerCount)
        {
            team.Add(null);
        }

        int plrTag = 0;
        for (int i = 0; i < team.Count; i++)
        {
            if (i >= mPlayerWrestlerCount)
                continue;

            var item    = team[i];

            var bladeGo = UnityExtensions.InstantiateAsChild(bladeGridHero, UIPrefabs.GetPrefab("frontEnd_characterBlade_opponent"));
            var blade   = bladeGo.GetComponent<CharacterBladeScript>();
            blade.Populate(item, false, i, false);
			blade.RecolorFrame(heroFrameBaseColor);
            blade.onClickRPS     = blade.ShowRPSPopup;
            blade.onClickWrestler= null;

            plrTag++;
        }

        //-------------------------------------------

        int oppTag = 0;

        if (mMode == MenuMode.WrestlerSelect)
        {
            prematchHeaderObject.SetActive(true);
            for (int i = 0; i < Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers.Length; i++)
            {
                WrestlerItem item = Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[i];
                if (item == null)
                    continue;

                var bg = UnityExtensions.InstantiateAsChild(bladeGridOpp, UIPrefabs.GetPrefab("frontEnd_characterBlade_opponent"));
                var bs = bg.GetComponent<CharacterBladeScript>();
                bs.Populate(item, false, 0);
                bs.onClickRPS     = bs.ShowRPSPopup;
                bs.onClickWrestler= null;

                oppTag++;
            }
        }
        // SAVE_UI_SUPPORT :: This is PVP Prep Call !
        else if (mMode == MenuMode.PVP_OffenseSelect)
        {
            prematchHeaderObject.SetActive(true);

            WPOpponentData opp = null;
            // The opponent comes from the open PVP offensive screen; without that screen or its
            // opponent data the header is hidden.
            PVPOffensiveSSController prepScreen = Singleton<UIManager>.Instance.GetScreen<PVPOffensiveSSController>();
            if (prepScreen != null)
            {
                opp = prepScreen.CurrentOpponentData;
            }

            if (opp != null)
            {
                for (int i = 0; i < opp.wrestlerData.Length; ++i)
                {
                    WrestlerItem item = new WrestlerItem(opp.wrestlerData[i], 0, false);
                    if (item == null)
                        continue;

                    var bg = UnityExtensions.InstantiateAsChild(bladeGridOpp, UIPrefabs.GetPrefab("frontEnd_characterBlade_opponent"));
                    var bs = bg.GetComponent<CharacterBladeScript>();
                    bs.Populate(item, false, 0);
                    bs.onClickRPS    = bs.ShowRPSPopup;
                    bs.onClickWrestler= null;

                    oppTag++;
                }
            }
            else
            {
                prematchHeaderObject.SetActive(false);
            }
        }
        else
        {
            prematchHeaderObject.SetActive(false);
            return;
        }
    }
    /// <summary>
    /// Sets bPreMatch from the mode, false in WrestlerSelect while a FightClubController screen is
    /// open, and refreshes the blades only when it is true. RefreshPlayersSSPortrait activates the
    /// header again in WrestlerSelect, and in PVP_OffenseSelect when an opponent is found, so the
    /// hide for a fight card or feud holds only when bPreMatch is false.
    /// </summary>
    public void RefreshPreMatchTile()
    {
        switch (mMode)
        {
            case MenuMode.WrestlerSelect:
                prematchHeaderObject.SetActive(true);
                bPreMatch = true;

                FightClubController fcc = UIManager.Instance.TryGetScreen<FightClubController>();
                if (fcc != null)
                {
                    bPreMatch = false;
                }
                break;
            case MenuMode.PVP_DefenseSelect:
                prematchHeaderObject.SetActive(false);
                bPreMatch = false;
                break;
            case MenuMode.PVP_OffenseSelect:
                prematchHeaderObject.SetActive(true);
                bPreMatch = true;
                break;
            default:
                prematchHeaderObject.SetActive(false);
                bPreMatch = false;
                break;
        }

        if (fightCard != null || factionFeud != null)
        {
            prematchHeaderObject.SetActive(false);
        }

        if (goPreMatch != null)
            goPreMatch.SetActive(bPreMatch);

        if (!bPreMatch)
            return;

        RefreshPlayersSSPortrait();
        RefreshSSPortraitLayer();
    }

    /// <summary>
    /// Appends the upgrade-ready wrestlers to _list and takes out of mWrestlerList those found in
    /// _source.
    /// </summary>
    private void AddUpgradeReadyList(List<WrestlerItem> _upgrade_ready, List<WrestlerItem> _list, List<WrestlerItem> _source)
    {
        if (_upgrade_ready.Count > 0)
        {
            foreach (var item in _upgrade_ready)
            {
                if (_source.Contains(item))
                    mWrestlerList.Remove(item);
            }
            _list.AddRange(_upgrade_ready);
        }
    }

    /// <summary>
    /// Spacer entry placed between boost buckets and before later sections in the LT_Boost tab.
    /// </summary>
    private void AddSpacer()
    {
        mItemList.Add(new RosterInventorySpacer());
    }

    /// <summary>
    /// Adds a section header. _title goes through localization, so callers pass a key or text. A
    /// link base group adds that group's portrait texture; an era adds its ID as tooltip and its
    /// buff description, or the localized era description when the buff text is empty.
    /// </summary>
    private void AddSectionTile(string _title, int _count, RosterInventorySection.sectionType _type, string _link_base_ssgid = null, EraAndStableData _era = null)
    {
        var section = new RosterInventorySection();
        section.Title = LORNETIALocalization.Get(_title);
        section.Count = _count;
        section.Section = _type;

        if(_era != null)
        {
            section.tooltipID = _era.ID;
        }

        if (!string.IsNullOrEmpty(_link_base_ssgid))
        {
            var data = DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData(_link_base_ssgid);

            if (data != null)
            {
                section.LinkBaseSSID = data.PortraitTexture;
            }
        }

        if (_era != null)
        {
            string tmp = string.Empty;
            BuffData.GetBuffDescription(_era, out section.HeaderDescription, out tmp);
            if (string.IsNullOrEmpty(section.HeaderDescription))
            {
              section.HeaderDescription = LORNETIALocalization.Get(_era.Description);
            }
        }

        section.DataPopulateCallback = PopulateSectionTile;
        mItemList.Add(section);
    }

    /// <summary>
    /// Calls with two arguments bind to this overload rather than the one with an optional end
    /// time, because C# prefers a candidate that needs no default arguments. The tooltip joins
    /// boost descriptions with newlines, and the end time is the earliest EndTime above
    /// DateTime.MinValue: boosts ending in 2 and 5 hours give the 2-hour one. With no such time,
    /// endTime is left unset.
    /// </summary>
    private void AddBoostTitleTile(string _title, BoostData[] _boosts)
    {
        var section = new RosterInventoryBoostTitle();
        section.Title = _title;
        section.Count = 0;
        section.Section = RosterInventorySection.sectionType.Boost;
        section.showStackCount = BoostsStackCountManager.Instance.HasNew(_boosts);

        var endTime = DateTime.MaxValue;
        var boostingDes = string.Empty;
        for (int i = 0; i < _boosts.Length; i++)
        {
            if (i > 0)
                boostingDes += "\n";
            boostingDes += _boosts[i].GetBoostDescriptionForceUpdate(true);

            if (_boosts[i].EndTime > DateTime.MinValue && UnityExtensions.UnixTimestamp(endTime) > UnityExtensions.UnixTimestamp(_boosts[i].EndTime))
            {
                endTime = _boosts[i].EndTime;
            }
        }

        section.tooltipID   = boostingDes;

        if (endTime != DateTime.MaxValue)
            section.endTime = endTime;

        // Description
        section.DataPopulateCallback = PopulateBoostTitleTile;
        mItemList.Add(section);
    }
    /// <summary>
    /// Title-only boost entry populated through PopulateBoostIDTile.
    /// </summary>
    private void AddBoostIDTile(string _title)
    {
        var section = new RosterInventoryBoostID();
        section.Title = _title;
        section.Count = 0;
        section.Section = RosterInventorySection.sectionType.Boost;

        // Description
        section.DataPopulateCallback = PopulateBoostIDTile;
        mItemList.Add(section);
    }
    /// <summary>
    /// All-characters entry shown under a game-wide boost title.
    /// </summary>
    private void AddBoostAllTile(string _title)
    {
        var section = new RosterInventoryBoostAll();
        section.Title = _title;
        section.Count = 0;
        section.Section = RosterInventorySection.sectionType.Boost;

        // Description
        section.DataPopulateCallback = PopulateBoostAllTile;
        mItemList.Add(section);
    }
    /// <summary>
    /// Keeps the boosts on the entry and localizes _title; an end time is copied only when one is
    /// passed.
    /// </summary>
    private void AddBoostTitleTile(string _title, BoostData[] _boosts, DateTime? _endTime = null)
    {
        var section = new RosterInventoryBoostTitle();
        section.Title = LORNETIALocalization.Get(_title);
        section.Count = 0;
        section.Section = RosterInventorySection.sectionType.Boost;
        section.boosts = _boosts;
        section.tooltipID   = string.Empty;
        for (int i = 0; i < _boosts.Length; i++)
        {
            if (i > 0)
                section.tooltipID += "\n";
            section.tooltipID += _boosts[i].GetBoostDescriptionForceUpdate(true);
        }

        if (_endTime != null)
        {
            section.endTime = _endTime;
        }

        section.DataPopulateCallback = PopulateBoostTitleTile;
        mItemList.Add(section);
    }

    /// <summary>
    /// Packs _list into rows of four slots and picks each slot's populate delegate. An exclusive
    /// list forces the plain tile; otherwise new, loot, greyed-out, need-trainer and plain are
    /// tried in that order. New, greyed-out and need-trainer entries are removed from their lists
    /// as they are placed, so later sections skip them and placing the same wrestler again falls to
    /// a later choice.
    /// </summary>
    private void AddRowTileOwnedSS(List<WrestlerItem> _list, EraAndStableData _era = null, string _desc_overwrite = null)
    {
        bool bUsed = true;
        int count = 0;

        if (_era != null)
        {
            bUsed = false;
        }
        // Rows are made until every wrestler is placed. The inner loop can use fewer slots per
        // row when a header takes slot 0, so with an era the first row holds only three.
        // For example, 8 wrestlers give rows of 3, 4 and 1.
        for (int i = 0; count < _list.Count; i += PORTRAIT_COUNT_IN_ROW)
        {
            var row = new RosterInventoryRow();
            row.populate = new RosterInventoryRow.TilePopulateDelegate[PORTRAIT_COUNT_IN_ROW];
            row.Wrestlers = new WrestlerItem[PORTRAIT_COUNT_IN_ROW];
            int __line = 0;
            if (!bUsed)
            {
                string tmp = string.Empty;
                // The header icon takes slot 0 of the first row only; bUsed stops later rows from
                // repeating it.
                row.bHeaderIcon = true;
                row.tooltipID = _era.ID;
                BuffData.GetBuffDescription(_era, out row.HeaderDescription, out tmp);
                if (string.IsNullOrEmpty(row.HeaderDescription))
                {
                    // The fallback is the era description as stored, not localized, unless
                    // _desc_overwrite is given.
                    row.HeaderDescription = _era.Description;
                    if(!string.IsNullOrEmpty(_desc_overwrite))
                    {
                        row.HeaderDescription = _desc_overwrite;
                    }
                }
                row.strHeaderTexture = _era.LogoTexture;
                __line = 1;
                bUsed = true;
            }
            for (int j = __line; j < PORTRAIT_COUNT_IN_ROW && count < _list.Count; ++count, ++j)
            {
                row.Wrestlers[j] = _list[count];

                if(mWrestlerListLocked)
                    row.populate[j] = PopulateWrestlerTileR15;
                else if(mNewWrestlerList.Contains(_list[count]))
                {
                    mNewWrestlerList.Remove(_list[count]);

                    row.populate[j] = PopulateNewWrestlerTileR15;
                }
                else if (mGetInLootWrestlerList.Contains(_list[count]))
                    row.populate[j] = PopulateLootJumpWrestlerTileR15;
                else if (mGreyedoutWrestlerList.Contains(_list[count]))
                {
                    mGreyedoutWrestlerList.Remove(_list[count]);

                    row.populate[j] = PopulateGreyedoutWrestlerTileR15;
                }
                else if (mNeedTrainerWrestlerList.Contains(_list[count]))
                {
                    mNeedTrainerWrestlerList.Remove(_list[count]);

                    row.populate[j] = PopulateGoToManageWrestlerTileR15;
                }
                else
                    row.populate[j] = PopulateWrestlerTileR15;
            }
            row.DataPopulateCallback   = PopulateRowTile;
            mItemList.Add(row);
        }
    }

    /// <summary>
    /// Places _list four to a row with one delegate for every slot; nine wrestlers give rows of
    /// four, four and one.
    /// </summary>
    private void AddRowTile(List<WrestlerItem> _list, RosterInventoryRow.TilePopulateDelegate _delegate)
    {
        int count = 0;
        for (int i = 0; i < _list.Count; i += PORTRAIT_COUNT_IN_ROW)
        {
            var row = new RosterInventoryRow();
            // The arrays are sized with a literal 4, which must stay equal to
            // PORTRAIT_COUNT_IN_ROW because the inner loop indexes up to that constant.
            row.populate = new RosterInventoryRow.TilePopulateDelegate[4];
            row.Wrestlers = new WrestlerItem[4];
            for (int j = 0; j < PORTRAIT_COUNT_IN_ROW && count < _list.Count; ++count, ++j)
            {
                row.Wrestlers[j] = _list[count];
                row.populate[j] = _delegate;
            }
            row.DataPopulateCallback   = PopulateRowTile;
            mItemList.Add(row);
        }
    }

    /// <summary>
    /// Returns new wrestlers first, then owned wrestlers with a move upgrade available, each run
    /// sorted; the upgrade-ready ones are taken out of mWrestlerList so they are not listed twice.
    /// </summary>
    private List<WrestlerItem> GetUpgradeReadySSList(WrestlerComparer comparer)
    {
        var upgrade_list = new List<WrestlerItem>();
        var upgrade_ready_list = new List<WrestlerItem>();

        bool bRegenerated = mWrestlerListLocked;

        mNewWrestlerList.Sort(comparer);
        upgrade_list.AddRange(mNewWrestlerList);

        foreach (var item in mWrestlerList)
        {
            if (item.IsMoveUpgradeAvailable())
            {
                upgrade_ready_list.Add(item);
            }
        }
        upgrade_ready_list.Sort(comparer);
        AddUpgradeReadyList(upgrade_ready_list, upgrade_list, mWrestlerList);
        upgrade_ready_list.Clear();

        return upgrade_list;
    }

    /// <summary>
    /// Scroller callbacks: each casts the data entry and hands it to the cell's script, doing
    /// nothing when the cell has no such script.
    /// </summary>
    public void PopulateSectionTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
        RosterInventorySection section = _data as RosterInventorySection;

        var rcell = _go.GetComponent<RosterInventorySectionScript>();
        if (rcell != null)
            rcell.Populate(section);
    }

    public void PopulateBoostTitleTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
        RosterInventoryBoostTitle section = _data as RosterInventoryBoostTitle;

        var rcell = _go.GetComponent<RosterInventorySectionScript>();
        if (rcell != null)
            rcell.Populate(section);
    }
    public void PopulateBoostIDTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
        RosterInventoryBoostID section = _data as RosterInventoryBoostID;

        var rcell = _go.GetComponent<RosterInventorySectionScript>();
        if (rcell != null)
            rcell.Populate(section);
    }
    public void PopulateBoostAllTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
        RosterInventoryBoostAll section = _data as RosterInventoryBoostAll;

        var rcell = _go.GetComponent<RosterInventorySectionScript>();
        if (rcell != null)
            rcell.Populate(section);
    }

    public void PopulateRowTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
        RosterInventoryRow row = _data as RosterInventoryRow;

        var rcell = _go.GetComponent<RosterInventoryRowScript>();
        if (rcell != null)
            rcell.Populate(row);
    }

    public void SetWrestlerLockStateR15(WrestlerTileScript _tile, WrestlerItem _w)
    {
        bool locked = GetWrestlerLockState(_w);
        _tile.SetLockStatus(locked);
    }

    /// <summary>
    /// Plain tile, with its click action taken from the mode. Inventory mode skips lock and
    /// selection tags; other modes set the lock state, then the tag for mCurrentID, then tags for
    /// mWrestlersSelected.
    /// </summary>
    public void PopulateWrestlerTileR15(WrestlerTileScript _tile, WrestlerItem _w)
    {
        var tile = PopulateWrestlerTile(_tile, _w, WrestlerTileMode.RosterInventory);
        if (tile != null)
        {
            tile.OnClickCallback = GetOnClickCallBack();

            bool bContinue = true;
            switch (mMode)
            {
                case MenuMode.Inventory:
                    bContinue = false;
                    break;
                case MenuMode.PVP_DefenseSelect:
                    break;
            }
            if(bContinue)
            {
                SetWrestlerLockStateR15(tile, _w);

                // Set Tag 
                tile.SetSelected(mCurrentID);
                // Update Tag
                if (mWrestlersSelected != null)
                {
                    tile.SetSelected(mWrestlersSelected);
                }
            }
        }
    }

    /// <summary>
    /// Left unlocked so the tap reaches the trainer prompt even though the wrestler fails the
    /// trainer rule.
    /// </summary>
    public void PopulateGoToManageWrestlerTileR15(WrestlerTileScript _tile, WrestlerItem _w)
    {
        var tile = PopulateWrestlerTile(_tile, _w, WrestlerTileMode.RosterInventory);
        if(tile != null)
        {
            // Go to Manage Button
            _tile.SetLockStatus(false);

            tile.OnClickCallback = OnNeedMoreTrainerPortraitClicked;
        }
    }

    /// <summary>
    /// New-wrestler tile that opens activation; only WrestlerSelect applies the lock rules, other
    /// modes leave it unlocked.
    /// </summary>
    public void PopulateNewWrestlerTileR15(WrestlerTileScript _tile, WrestlerItem _w)
    {
        var tile = PopulateWrestlerTile(_tile, _w, WrestlerTileMode.RosterInventoryNewSS);
        if (tile != null)
        {
            tile.OnClickCallback = OnNewSSPortraitClicked;

            switch (mMode)
            {
                case MenuMode.WrestlerSelect:
                    SetWrestlerLockStateR15(tile, _w);
                    break;
                default:
                    _tile.SetLockStatus(false);     // NO LOCK
                    break;
            }
        }
    }

    /// <summary>
    /// Secret tiles are shown with Empty status and unlocked, and only play the error sound when
    /// tapped.
    /// </summary>
    public void PopulateSecretWrestlerTileR15(WrestlerTileScript _tile, WrestlerItem _w)
    {
        if (_tile != null)
        {
            _tile.mWrestlerStatus = WrestlerDisplayStatus.Empty;
            _tile.TileMode = WrestlerTileMode.RosterInventorySecret;
            _tile.Populate(_w, false);
            _tile.OnClickCallback = OnSecretWrestlerSelected;
            _tile.SetLockStatus(false);

            if (mTabMode == TabMode.LT_Boost)
                _tile.ShowLTBoostIcon(false);
        }
    }

    /// <summary>
    /// Greyed-out tiles are grayscale and locked; grayscale is applied after PopulateWrestlerTile,
    /// which sets the regular material.
    /// </summary>
    public void PopulateGreyedoutWrestlerTileR15(WrestlerTileScript _tile, WrestlerItem _w)
    {
        var tile = PopulateWrestlerTile(_tile, _w, WrestlerTileMode.RosterInventoryGreyedout);
        if (tile != null)
        {
            tile.OnClickCallback = OnGreyedOutPortraitClicked;
            tile.SetWrestlerPortraitSaturation(mMatGrayscale);
            tile.SetLockStatus(true);
        }
    }

    /// <summary>
    /// Grayscale but unlocked so the tap reaches OnLootJumpPortraitClicked; WrestlerToLootDict is
    /// non-null here because PopulateWrestlerList builds it before any row exists.
    /// </summary>
    public void PopulateLootJumpWrestlerTileR15(WrestlerTileScript _tile, WrestlerItem _w)
    {
        var tile = PopulateWrestlerTile(_tile, _w, WrestlerTileMode.GetInLoot);
        if (tile != null)
        {
            tile.OnClickCallback = OnLootJumpPortraitClicked;
            _tile.SetWrestlerPortraitSaturation(mMatGrayscale);
            _tile.SetLockStatus(false);
            if (WrestlerToLootDict.ContainsKey(_w.Form.GroupID))
            {
                _tile.GachaIDToJump = WrestlerToLootDict[_w.Form.GroupID];
            }
        }
    }

    /// <summary>
    /// Common first step of the tile populates: sets the mode, populates with the assigned flag,
    /// applies the regular material and hides the boost icon in the LT_Boost tab. Returns _tile, so
    /// a null passes through and callers skip their own steps.
    /// </summary>
    private WrestlerTileScript PopulateWrestlerTile(WrestlerTileScript _tile, WrestlerItem _item, WrestlerTileMode _mode)
    {
        if (_tile != null)
        {
            _tile.TileMode = _mode;
            _tile.Populate(_item, mAssignedSS != null && mAssignedSS.Contains(_item));
            _tile.SetWrestlerPortraitSaturation(mMatRegular);
            if (mTabMode == TabMode.LT_Boost)
                _tile.ShowLTBoostIcon(false);
        }
        return _tile;
    }

    /// <summary>
    /// _type 0, 1 and 2 select Regular, LT_Boost and SS_Link; tapping the current tab does nothing,
    /// and the link tab needs at least two player SS. Any other value keeps mTabMode, which in a
    /// tag-team match is then copied into the tag-team tab. The list rebuilds after the hide tween
    /// through PanelHideTweenCallback.
    /// </summary>
    public void OnClickGroupButton(int _type)
        {
        TabMode tmp_mode = mTabMode;
        if (bTagTeamMatch)
        {
            tmp_mode = mTabModeInTagMatch;
        }
        
        TabMode calculated_tab = mTabMode;

        switch (_type)
        {
            case 0:
                if (tmp_mode == TabMode.Regular)
                    return;
                calculated_tab = TabMode.Regular;
                break;
            case 1:
                if (tmp_mode == TabMode.LT_Boost)
                    return;
                calculated_tab = TabMode.LT_Boost;
                break;
            case 2:
                if (tmp_mode == TabMode.SS_Link)
                    return;
                if(mPlayerSSCount < 2)
                {
                    ShowMessageToast(LORNETIALocalization.Get("!!ROSTER_BTN_LINK_WARNING"));
                    return;
                }
                calculated_tab = TabMode.SS_Link;
                break;
        }
        if (bTagTeamMatch)
        {
            mTabModeInTagMatch = calculated_tab; 
        }
        else
        {
            mTabMode = calculated_tab;
        }
        SortRefresh_Hide.PlayWithCallback(PanelHideTweenCallback, true);
    }

    /// <summary>
    /// Repopulates in place the tile of the current ID and tiles whose group is excluded, so their
    /// tags and locks follow a team change.
    /// </summary>
    public void UpdateTeamMemberPortrait()
    {
        var Tiles = mMultiScroller.myScroller.GetContainerRoot.GetComponentsInChildren<WrestlerTileScript>();
        foreach (var item in Tiles)
        {
            if (item.Wrestler != null)
            {
                if (item.Wrestler.Form.ID == mCurrentID)
                {
                    PopulateWrestlerTileR15(item, item.Wrestler);
                }
                else if (mExcludeSS != null && mExcludeSS.Exists(w => w.Form.GroupID == item.Wrestler.Form.GroupID))
                {
                    PopulateWrestlerTileR15(item, item.Wrestler);
                }
            }
        }
    }

    public void OnRPSInfoPressed()
    {
        PreventTweens = true;
        UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("all_rps_popup"));
    }

    /// <summary>
    /// Marks the sort button whose ButtonIndex equals the SortType value.
    /// </summary>
    private void RefreshSortButtonsSelected()
    {
        var sortButtons = goSortFropdownRoot.transform.GetComponentsInChildren<SortTypeTileScript>();
        foreach (var item in sortButtons)
        {
            item.SetSelected(item.ButtonIndex == (int)mSortType);
        }
    }

    /// <summary>
    /// N0 adds group separators by the current culture, so 1234567 shows as 1,234,567 in an English
    /// culture.
    /// </summary>
    public void OnTapTotalTalent()
    {
        var msg = LORNETIALocalization.Get("!!ROSTER_TOTAL_TALENT");
        int total_talent = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTotalTalentOfAllWrestlers();
        msg = msg.Replace("<val>", total_talent.ToString("N0"));

        Singleton<UIToolTipController>.Instance.Show(mToolTipGameObject, TotalTalentTipConfig, msg);
    }

    /// <summary>
    /// The header shows the shortened form from FormatTruncateLargeNum; the tap tooltip gives the
    /// full number.
    /// </summary>
    private void UpdateTotalTalent()
    {
        int total_talent = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTotalTalentOfAllWrestlers();
        mTotalTalentText.text = UnityUtils.FormatTruncateLargeNum(total_talent);
    }

    /// <summary>
    /// Places the notice 50 units above the last active touch; with no touches, as with a mouse
    /// click, it appears at (0, 50).
    /// </summary>
    private void ShowMessageToast(string _mes)
    {
        
        var pos = Vector3.zero;
        var touches = Input.touches;
        
        foreach (var item in touches)
        {
            pos = item.position;     
        }
        pos.z = 0;
        pos.y += 50;
        Singleton<SimplePopupController>.Instance.ShowNotice(pos, _mes, 0.5f);
        Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
    }

    /// <summary>
    /// The pre-match header is refreshed before the list is rebuilt.
    /// </summary>
    public void RefreshRoster()
    {
		RefreshPreMatchTile();
		RefreshRoster_R15();	
	}

    /// <summary>
    /// Unlocked sorts before locked: scores 0 and 1 compared ascending.
    /// </summary>
    private int CompareWrestlersByAvailability(WrestlerItem w1, WrestlerItem w2)
    {
        int w1score = (GetWrestlerLockState(w1) ? 1 : 0);
        int w2score = (GetWrestlerLockState(w2) ? 1 : 0);
        return w1score > w2score ? 1 : ((w1score < w2score) ? -1 : 0);
    }

    /// <summary>
    /// Scores full health 0, damaged 1 and zero HP 2, so healthy wrestlers sort first; 40 of 100 HP
    /// scores 1.
    /// </summary>
    private int CompareWrestlersByHealthStatus(WrestlerItem w1, WrestlerItem w2)
    {
        int w1hp = w1.GetCurrentHP();
        int w1maxHp = w1.HP;
        int w2hp = w2.GetCurrentHP();
        int w2maxHp = w2.HP;

        int w1score = w1hp > 0 ? (w1hp < w1maxHp ? 1 : 0) : 2;
        int w2score = w2hp > 0 ? (w2hp < w2maxHp ? 1 : 0) : 2;

        return w1score > w2score ? 1 : ((w1score < w2score) ? -1 : 0);
    }

    /// <summary>
    /// Third link of the Class sort, comparing style values with CompareTo.
    /// </summary>
    private int CompareWrestlersBySuperstarStyle(WrestlerItem w1, WrestlerItem w2)
    {
        var style1 = w1.Form.SSGroup.SuperstarStyle;
        var style2 = w2.Form.SSGroup.SuperstarStyle;

        return style1.CompareTo(style2);
    }

    /// <summary>
    /// Unity stops a GameObject's coroutines when it is deactivated, so the health-pack loop starts
    /// again here; the old handle is stopped first so two loops never run.
    /// </summary>
    public void OnEnable()
    {
        if (mHealthPack_Coroutine != null)
            StopCoroutine(mHealthPack_Coroutine);
        mHealthPack_Coroutine = StartCoroutine(HealthPackUpdateCoRoutine());
    }

    /// <summary>
    /// Returns the first entry not typed Count, or Talent when the chain is empty.
    /// </summary>
    public SortTypeEnum GetPrimarySort()
    {
        foreach (var item in mSorts)
        {
            if (item.SortType == SortTypeEnum.Count)
                continue;
            return item.SortType;
        }
        return SortTypeEnum.Talent;
    }

    /// <summary>
    /// WrestlerSelect, FightCard and FactionFeud pick for the override or prep screen; the PVP
    /// modes fill slots; every other mode opens the wrestler screen.
    /// </summary>
    private WrestlerTileScript.CallbackDelegate GetOnClickCallBack()
    {
        switch (mMode)
        {
            case MenuMode.WrestlerSelect:
            case MenuMode.FightCard:
            case MenuMode.FactionFeud:
                return OnWrestlerSelected;
            case MenuMode.PVP_DefenseSelect:
                return OnDefenseWrestlerSelected;
            case MenuMode.PVP_OffenseSelect:
                return OnOffenseWrestlerSelected;
            default:
                return OnPortraitClicked;
        }
    }

    /// <summary>
    /// Refills the source lists. Owned wrestlers, or the exclusive list, go to mWrestlerList, with
    /// injured exclusive wrestlers moved to greyed-out in FightCard mode. When show_only_owned_ss
    /// is false, owned posters and every non-Kaiju, non-excluded SS group not yet listed are sorted
    /// into new, loot, greyed-out or secret.
    /// </summary>
    private void PopulateWrestlerList(bool show_only_owned_ss)
    {
        // mNeedTrainerWrestlerList is left alone here; only RefreshRoster_R15's requirement layout
        // clears it.
        mWrestlerList.Clear();
        mNewWrestlerList.Clear();
        mGetInLootWrestlerList.Clear();
        mGreyedoutWrestlerList.Clear();
        mSecretWrestlerList.Clear();
        mCollectionCount = 0;

        WrestlerToLootDict = GetAvailableWrestlerListInLoot();

        if (!mWrestlerListLocked)
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SortWrestlerInventory();
            mWrestlerList.AddRange(Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers);
        }
        else
        {
            switch (mMode)
            {
                case MenuMode.FightCard:
                {
                    foreach (var item in mWrestlerExclusiveList)
                    {
                        if(item != null)
                        {
                            if(item.IsInjured())
                            {
                                mGreyedoutWrestlerList.Add(item);
                            }
                            else
                                mWrestlerList.Add(item);
                        }
                    }
                } 
                break;
                default:
                    mWrestlerList.AddRange(mWrestlerExclusiveList);
                    break;
            }
        }

        if (!show_only_owned_ss)
        {
            // A poster adds an entry only when neither the main nor the new list already holds its
            // group, so two posters for one group add one entry.
            foreach (var item in Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Posters)
            {
                var wps = item.Key;
                var wd = wps.WrestlerToRecruit;
                if (wd != null)
                {
                    var wi = mWrestlerList.Find(m => m.Form.SSGroup.ID == wd.SSGroup.ID);
                    if (wi == null)
                    {
                        wi = mNewWrestlerList.Find(m => m.Form.SSGroup.ID == wd.SSGroup.ID);
                    }
                    if (wi == null)
                    {
                        // Owned Posters should be shown regardless of unlock status
                        mNewWrestlerList.Add(new WrestlerItem(wd, 0));
                    }
                }
            }
			var wSSList = DataManager<SSGroupDataManager, SSGroupData>.Instance.GetDatabase();
            foreach (var item in wSSList)
            {
                if(item.CharacterType == CharacterType.Kaiju)
                    continue;

                if (item.InventoryPortraitState == SSGroupData.PortraitState.Excluded)
                    continue;

                // Counted before the owned check, so owned groups count toward the collection
                // total too.
                mCollectionCount++;

                var wi = mWrestlerList.Find(m => m.Form.SSGroup.ID == item.ID);
                if (wi != null)
                {
                    continue;
                }
                wi = mNewWrestlerList.Find(m => m.Form.SSGroup.ID == item.ID);
                if (wi != null)
                {
                    continue;
                }

                // The unowned entry uses the group's base-rarity wrestler ID, or the group's
                // lowest ID when that is missing; a group with neither is skipped.
                var zero_star_id = WrestlerItem.GetWrestlerIDWithSSGroupRarity(item.ID, item.BaseRarity);
                if (string.IsNullOrEmpty(zero_star_id))
                {
                    zero_star_id = WrestlerItem.GetLowestWrestlerIDOnSSGroup(item.ID);
                }

                if (string.IsNullOrEmpty(zero_star_id))
                    continue;

                var wd = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(zero_star_id);
                // Enough shards for UnlockShardCost make the wrestler new instead of greyed-out:
                // 30 shards against a cost of 30 qualify, 29 do not.
                if (wd.ShardType != null)
                {
                    int count = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(wd.ShardType.ID);
                    int cost = wd.UnlockShardCost;
                    if (cost <= count)
                    {
                        mNewWrestlerList.Add(new WrestlerItem(wd, 0));
                        continue;
                    }
                }
                // Portrait states other than Grey and Unknown add nothing for an unowned wrestler.
                switch (item.InventoryPortraitState)
                {
                    case SSGroupData.PortraitState.Grey:
                        // Grey groups offered by a loot event go to the loot list, the rest to
                        // greyed-out.
                        if (WrestlerToLootDict.ContainsKey(item.ID))
                        {
                            mGetInLootWrestlerList.Add(new WrestlerItem(zero_star_id, 0));
                        }
                        else
                            mGreyedoutWrestlerList.Add(new WrestlerItem(zero_star_id, 0));
                        break;
                    case SSGroupData.PortraitState.Unknown:
                        {
                            var wslot = new WrestlerItem(zero_star_id, 0);
                            wslot.IsComingSoon = true;
                            mSecretWrestlerList.Add(wslot);
                        }
                        break;
                }
            }
        }

        if (mTextTitle != null)
            mTextTitle.gameObject.SetActive(false);

    }

    /// <summary>
    /// Requirement mode only checks requirements; selection modes also read the active quest's
    /// player and opponent SS counts. Other modes keep the counts from the last call, which start
    /// at 1.
    /// </summary>
    public void Populate()
    {
        switch (mMode)
        {
            case MenuMode.InventoryWithRequirements:
                mCheckRequirement = IsRequirementExist();
                break;
            case MenuMode.WrestlerSelect:
            case MenuMode.PVP_DefenseSelect:
            case MenuMode.PVP_OffenseSelect:
            case MenuMode.FightCard:
            case MenuMode.FactionFeud:
                mCheckRequirement = IsRequirementExist();
                PVEPrepScreenController.GetWrestlerCount(Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest, out mPlayerSSCount, out mOpponentSSCount);
                break;
            default:
                break;
        }

        bTagTeamMatch = false;
        if(mPlayerSSCount > 1)
            bTagTeamMatch = true;
        
        RefreshRoster();
    }

    /// <summary>
    /// True when PushRoutine set up stable requirements or a trainer count.
    /// </summary>
    public bool IsRequirementExist()
    {
        if (mSSStableRequirements != null)
        {
            return true;
        }
        if (mSSRequiredTrainerCount > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Locked when null or without a form, when its group is blocked, when it fails the stable
    /// requirements, or when it has fewer trainers than required; the trainer check runs last, so
    /// its result replaces the stable one when both apply. A fight card or feud also locks it
    /// outside those modes and PVP_DefenseSelect, but while a FactionFeudController screen is open
    /// a feud wrestler outside those modes ends unlocked whatever the earlier checks said.
    /// </summary>
    public bool GetWrestlerLockState(WrestlerItem wrestler)
    {
        bool ret = false;

        if (wrestler == null) return true;          
        if (wrestler.Form == null) return true;

        if (mSSGroupToBlock != null && mSSGroupToBlock.Contains(wrestler.Form.GroupID))
        {
            ret = true;
        }
        if(!ret)
        {
            if(mSSStableRequirements != null)
            {
                ret = (wrestler.CanHeFightThisMatch(mSSStableRequirements, true) == false);
            }
            if(mSSRequiredTrainerCount > 0)
            {
				ret = wrestler.GetTrainerCount() < mSSRequiredTrainerCount;
            }
        }

        bool factionFeudScreen = (UIManager.Instance.TryGetScreen<FactionFeudController>() != null);
        bool fightClubScreen = (UIManager.Instance.TryGetScreen<FightClubController>() != null);

        if (wrestler.InFightCard && mMode != MenuMode.FightCard && mMode != MenuMode.PVP_DefenseSelect)
        {
            ret = true;
        }
        else if(wrestler.InFactionFeud && mMode != MenuMode.FactionFeud && mMode != MenuMode.PVP_DefenseSelect)
        {
            ret = true;
        }
        if (wrestler.InFactionFeud && mMode != MenuMode.FactionFeud && mMode != MenuMode.PVP_DefenseSelect)
        {
            if (factionFeudScreen)
            {
                ret = false;
            }
        }
        return ret;
    }

    /// <summary>
    /// Same as SetWrestlerLockStateR15, for a cell entry instead of a wrestler.
    /// </summary>
    public void SetWrestlerLockState(WrestlerTileScript _tile, WrestlerTileCell _data)
    {
        bool locked = GetWrestlerLockState(_data.wrester);
        _tile.SetLockStatus(locked);
    }

    public void OnSecretWrestlerSelected(WrestlerTileScript _tile)
    {
        Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
    }

    /// <summary>
    /// Opens the wrestler screen for the tile and remembers its group for
    /// UpdateCurrentWrestlerportrait. The current wrestler changes only when no PVE prep screen is
    /// open, so a prep team stays as it is.
    /// </summary>
    public void OnPortraitClicked(WrestlerTileScript _tile)
    {
        if (!mSelectActive)
            return;

        mSelectActive = false;

        PVEPrepScreenController prepScreen = UIManager.Instance.TryGetScreen<PVEPrepScreenController>();
        if (prepScreen == null)
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SetCurrentWrestler(_tile.Wrestler, 0);
        }

        mSelectedSSGroupID = _tile.Wrestler.Form.SSGroup.ID;

        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add("wrestler", _tile.Wrestler);
        UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_roster_ss"), info);
        Singleton<GlobalBGScreenFadeController>.Instance.DarkenPanel(null, 0.5f);
    }

    /// <summary>
    /// With an override callback, an unlocked pick goes to it and the screen closes, while a locked
    /// pick plays an error, toasts the fight-card or feud reason and keeps the screen open.
    /// Otherwise the PVE prep screen takes the pick for its selected slot when the wrestler meets
    /// that slot's requirement, is unlocked and is not in a fight card outside FightCard mode.
    /// Without a prep screen the error plays and the screen still closes.
    /// </summary>
    public void OnWrestlerSelected(WrestlerTileScript _tile)
    {
        if (!mSelectActive)
            return;

        bool bBack = true;
        bool bLocked = _tile.IsLocked();
        WrestlerItem wrestler = _tile.Wrestler;

        //try to find what you're looking for
        if (mWrestlerSelectOverride != null)
        {
            if (!bLocked)
            {
                // Cleared before the call so a second tap cannot run the callback twice.
                OnWrestlerSelect delOWC = mWrestlerSelectOverride;
                mWrestlerSelectOverride = null;
                Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound);
                delOWC(wrestler);
            }
            else 
            {
                Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
                if(wrestler.InFightCard)
                {
                    ToastController.ShowRosterLockFC();
                }
                else if (wrestler.InFactionFeud)
                {
                    ToastController.ShowRosterLockFF();
                }
                return;
            }
        }
        else
        {
            PVEPrepScreenController prepScreen = UIManager.Instance.TryGetScreen<PVEPrepScreenController>();
            if (prepScreen != null)
            {
                // SelectedSlot is shifted down by one to index the slot, so slot 1 is index 0.
                var slot = prepScreen.SelectedSlot-1;
                bBack = true;
                // Feud matches check an empty requirement; other matches use the slot's quest
                // requirement when the quest has one at that index, else the pick passes.
                if (prepScreen.isFactionFeud == false)
                {
                    if (Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.QuestRequirements != null
                        && Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.QuestRequirements.Length > slot)
                    {
                        bBack = wrestler.CanHeFightThisMatch(Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.QuestRequirements[slot]);
                    }
                }
                else
                {
                    bBack = wrestler.CanHeFightThisMatch(string.Empty);
                }

                //Check if used
                bBack &= !(wrestler.InFightCard && (this.mMode != MenuMode.FightCard));

                if (bBack && !bLocked)
                {
                    prepScreen.ForgetPreviousWrestlers();
                    Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SetCurrentWrestler(wrestler, slot);
                    prepScreen.SetTalentScore(prepScreen.GetWrestlerListForPrep());
                    prepScreen.UpdateStartButtonStatus();

                    prepScreen.UpdateRPSFX();

                    WrestlerItem[] playerTeamToUse;
                    if (mPlayerWrestlerCount > 0)
                    {
                        playerTeamToUse = new WrestlerItem[mPlayerWrestlerCount];
                        for (int i = 0; i < mPlayerWrestlerCount; i++)
                        {
                            playerTeamToUse[i] = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i];
                        }
                    }
                    else
                        playerTeamToUse = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers;

                    WrestlerItem[] oppTeamToUse;
                    if (mOppWrestlerCount > 0)
                    {
                        oppTeamToUse = new WrestlerItem[mOppWrestlerCount];
                        for (int i = 0; i < mOppWrestlerCount; i++)
                        {
                            oppTeamToUse[i] = Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[i];
                        }
                    }
                    else
                        oppTeamToUse = Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers;

                    mSelectActive = false;
                }
                else
                {
                    if (wrestler.InFightCard)
                    {
                        ToastController.ShowRosterLockFC();
                    }
                    else if (wrestler.InFactionFeud)
                    {
                        ToastController.ShowRosterLockFF();
                    }
                    Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
                    return;
                }
            }
            else
            {
                Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
            }
        }
        CloseScreen();
    }

    /// <summary>
    /// Holds the wrestler and shows a prompt; manage opens its wrestler screen, cancel reopens the
    /// click gate.
    /// </summary>
    public void OnNeedMoreTrainerPortraitClicked(WrestlerTileScript _tile)
    {
        if (!mSelectActive)
            return;

        mSelectActive = false;

        WrestlerToManage = _tile.Wrestler;

        string msg = LORNETIALocalization.Get("!!TRAINER_NEEDED_MESSAGE_BODY");
        msg = msg.Replace("<trainer_count>", mSSRequiredTrainerCount.ToString());
        msg = msg.Replace("<ss_name>", WrestlerToManage.Form.Name);

        Singleton<SimplePopupController>.Instance.ShowPrompt(LORNETIALocalization.Get("!!TRAINER_NEEDED_MESSAGE"), msg,
            ManageForTrainer_Callback, ManageForTrainer_Close_Callback, LORNETIALocalization.Get("!!BUTTON_MANAGE"), LORNETIALocalization.Get("!!BUTTON_CANCEL"));
    }

    private void ManageForTrainer_Close_Callback()
    {
        mSelectActive = true;
        WrestlerToManage = null;
    }

    /// <summary>
    /// Raises bFullRefresh so OnFocus rebuilds the list when the wrestler screen closes; OnFocus
    /// also reopens the click gate.
    /// </summary>
    private void ManageForTrainer_Callback()
    {
        if (WrestlerToManage == null)
        {
            return;
        }
        mSelectedSSGroupID = WrestlerToManage.Form.SSGroup.ID;
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound);

        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add("wrestler", WrestlerToManage);
        UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_roster_ss"), info);
        Singleton<GlobalBGScreenFadeController>.Instance.DarkenPanel(null, 0.5f);

        WrestlerToManage = null;
        bFullRefresh = true;
    }

    /// <summary>
    /// Injured wrestlers are refused unless PVP_Hub_V2_Active. The pick goes to the PVP offensive
    /// screen as its defensive SS; a locked pick keeps this screen open, while a missing screen
    /// plays the error and still closes.
    /// </summary>
    public void OnDefenseWrestlerSelected(WrestlerTileScript _tile)
    {
        if (!mSelectActive)
            return;

        WrestlerItem wrestler = _tile.Wrestler;

        if (!Singleton<UIManager>.Instance.PVP_Hub_V2_Active && wrestler.IsInjured())
        {
            ToastController.ShowInjuredWrestler();
            Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
            return;
        }

        PVPOffensiveSSController defenseScreen = UIManager.Instance.TryGetScreen<PVPOffensiveSSController>();
        if (defenseScreen != null)
        {
            bool bLocked = _tile.IsLocked();
            if (!bLocked)
            {
                mSelectActive = false;
                defenseScreen.SetSelectedDefensiveSS(wrestler);
            }
            else
            {
                Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
                return;
            }
        }
        else 
        {
            Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
        }
        CloseScreen();

    }

    /// <summary>
    /// Clears the wrestler from every other offensive slot before placing it, so it holds one slot
    /// only, then saves and repopulates the prep screen. With [A, B, C] and A picked for slot 3,
    /// the list becomes [null, B, C] and then [null, B, A].
    /// </summary>
    public void OnOffenseWrestlerSelected(WrestlerTileScript _tile)
    {
        if (!mSelectActive)
            return;

        PVPOffensiveSSController prepScreen = UIManager.Instance.TryGetScreen<PVPOffensiveSSController>();
        if (prepScreen != null)
        {
            bool bLocked = _tile.IsLocked();
            WrestlerItem wrestler = _tile.Wrestler;

            if (!bLocked)
            {
                mSelectActive = false;

                int slot = prepScreen.SelectedSlot - 1;

                for(int i = 0; i < Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS.Count; ++i)
                {
                    if(Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS[i] == wrestler)
                    {
                        UpdateOffensiveSSWithoutSwapping(null, i);
                    }
                }

                UpdateOffensiveSSWithoutSwapping(wrestler, slot);
                Singleton<PlayerInfoScript>.Instance.SaveWP();
                prepScreen.Populate(WrestlerSlotMode.OffensiveSS);
                prepScreen.UpdateRPSFX();
            }
            else
            {
                Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
                return;
            }
        }
        else 
        {
            Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
        }
        CloseScreen();
    }

    /// <summary>
    /// Pads the offensive list to at least three entries so indexes 0 to 2 exist; a higher slot is
    /// out of range.
    /// </summary>
    private void UpdateOffensiveSSWithoutSwapping(WrestlerItem wrestler, int slot)
    {
        while (Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS.Count < 3)
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS.Add(null);
        }
        Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS[slot] = wrestler;
    }

    /// <summary>
    /// Owned posters open poster activation; otherwise the tile is kept in mRecruitedSSTile for the
    /// recruit callbacks and activation opens.
    /// </summary>
    public void OnNewSSPortraitClicked(WrestlerTileScript _tile)
    {
        if (_tile.IsLocked())
            return;

        if (!mSelectActive)
            return;

        if (mRecruitStarted)
            return;

        if (_tile.Wrestler != null)
        {
            PosterData pd = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetPosterDataByWresterId(_tile.Wrestler.Form.ID);

            if (pd != null)
            {
                ActivatePromoteController.Show(ActivatePromoteController.Mode.PosterActivate, _tile.Wrestler.Form.ID);
            }
            else
            {
                mRecruitedSSTile = _tile;
                ActivatePromoteController.Show(ActivatePromoteController.Mode.Activate, _tile.Wrestler.Form.ID);
            }
        }
    }

    /// <summary>
    /// Does nothing in FightCard mode, where greyed-out tiles are injured wrestlers. Otherwise a
    /// poster for the group opens its detail screen and holds the click gate; with no poster the
    /// gate stays open.
    /// </summary>
    public void OnGreyedOutPortraitClicked(WrestlerTileScript _tile)
    {
        if (!mSelectActive)
            return;

        if (mMode == MenuMode.FightCard)
            return;
        
        string popUpMessage = LORNETIALocalization.Get("!!EXPAND_YOUR_ROSTER");

        popUpMessage = string.Format(popUpMessage, _tile.Wrestler.Form.Name);
        PosterData poster = DataManager<PosterDataManager, PosterData>.Instance.GetPosterBySSGroupId(_tile.Wrestler.Form.SSGroup.ID);
        if (poster != null)
        {
            mSelectActive = false;
            UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
            info.Add("poster", poster);
            UIManager.Instance.QueuePush("frontEnd_poster_detail", info);
        }
        else
        {
            mSelectActive = true;
        }
    }

    /// <summary>
    /// Keeps the event and wrestler IDs for OnGetGachaDetails, fetching gacha details first when
    /// the event is not cached.
    /// </summary>
    public void OnLootJumpPortraitClicked(WrestlerTileScript _tile)
    {
        if (!mSelectActive)
            return;

        if (string.IsNullOrEmpty(_tile.GachaIDToJump))
        {
            return;
        }

        jump_gacha_id = _tile.GachaIDToJump;
        lootJumpWrestlerId = _tile.Wrestler.Form.ID;

        gacha_info = Singleton<GachaManager>.Instance.Exist(jump_gacha_id);
        if (gacha_info == null)
        {
            Singleton<GachaManager>.Instance.GetGachaDetails(new MessageCallback(OnGetGachaDetails));
        }
        else
        {
            OnGetGachaDetails(true, null);
        }
    }

    /// <summary>
    /// Opens the poster that recruits the wrestler together with the loot event ID; nothing opens
    /// when the fetch failed or no poster exists.
    /// </summary>
    private void OnGetGachaDetails(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            if (gacha_info == null)
            {
                gacha_info = Singleton<GachaManager>.Instance.Exist(jump_gacha_id);
            }

            if (!string.IsNullOrEmpty(lootJumpWrestlerId))
            {
                PosterData pd = DataManager<PosterDataManager, PosterData>.Instance.GetPosterThatRecruitWrestler(lootJumpWrestlerId);
                if (pd != null)
                {
                    UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
                    info.Add("poster", pd);
                    info.Add("loot_id", jump_gacha_id);
                    UIManager.Instance.QueuePush("frontEnd_poster_detail", info);
                }

                jump_gacha_id = string.Empty;
            }
        }
    }

    /// <summary>
    /// Needs a current wrestler with at least one innate card.
    /// </summary>
    public void OnMoveClicked()
    {
        WrestlerItem wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add("wrestler", wrestler);
        info.Add("ability", wrestler.InnateCards[0]);
        UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_roster_move_upgrade"), info);
    }

    /// <summary>
    /// While TutorialController reports IsFTUEComplete false the list is pinned to the top every
    /// frame.
    /// </summary>
    private void Update()
    {
        if (!Singleton<TutorialController>.Instance.IsFTUEComplete())
        {
            mMultiScroller.SetScrollerPos(0);
        }
    }

    /// <summary>
    /// Loops once a second for as long as the object stays active: shows MAX or the refill
    /// countdown and the pack count. When the countdown reaches zero it starts one regeneration
    /// refresh, and RegenTimerUpdating holds off more until that one finishes.
    /// </summary>
    private IEnumerator HealthPackUpdateCoRoutine()
    {
        var done = false;
        var max = false;
        while (!done)
        {
            max = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.IsHealthPackBankMax();
            if (mHealthpackCountdownText != null)
            {
                if (max)
                {
                    mHealthpackCountdownText.text = LORNETIALocalization.Get("!!MAX");
                }
                else
                {
                    var secs = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTimeToRefillHealthPack();
                    mHealthpackCountdownText.text = PlayerInfoScript.BuildSeasonDaysString(secs);
                    if (secs <= 0 && !RegenTimerUpdating && gameObject.activeInHierarchy)
                    {
                        StartCoroutine(UpdateRegenerationTimer());
                    }
                }
            }
            if (mHealthpackAmountText != null)
            {
                mHealthpackAmountText.text = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HealthPack.ToString();
            }
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Waits 1.1 seconds and then until multiplayer is not blocked before asking for fresh timers.
    /// If no RosterInventoryController screen is found the flag stays set, and no later refresh
    /// starts.
    /// </summary>
    private IEnumerator UpdateRegenerationTimer()
    {
        RegenTimerUpdating = true;
        yield return new WaitForSeconds(1.1f);
        while (Singleton<ICMultiplayer>.Instance.IsBlocked())
        {
            yield return null;
        }

        if (UIManager.Instance.DevFactionV2_Active)
        {
            Singleton<CurrencyManager>.Instance.RefreshAllCurrencyRegenerationTimer(CurrencyRegenerationTimerCallback);
        }
        else
        {
            UIScreen scr = UIManager.Instance.TryGetScreen<RosterInventoryController>();

            if (scr != null)
                RegenTimerUpdating = false;
        }
    }

    /// <summary>
    /// Clears the flag only while a roster screen exists.
    /// </summary>
    private void CurrencyRegenerationTimerCallback(bool success, Dictionary<string, object> dict)
    {
        UIScreen scr = UIManager.Instance.TryGetScreen<RosterInventoryController>();

        if (scr != null)
            RegenTimerUpdating = false;
    }

#region Override Methods
    public override void Back()
    {
        OnClickBack();
    }
#endregion Override Methods

#region ButtonActions
    /// <summary>
    /// Closes once; the gate stops a second back action during the close.
    /// </summary>
    public void OnClickBack()
    {
        if (!mSelectActive)
            return;

        CloseScreen();
        mSelectActive = false;
    }
#region Sort

    /// <summary>
    /// Steps to the next sort type and wraps: Upgrades plus one is Count, which becomes Stardom.
    /// The list rebuilds in the hide tween's callback.
    /// </summary>
    public void OnClickSortButton()
    {
        SortRefresh_Hide.PlayWithCallback(PanelHideTweenCallback, true);
        mSortType = (SortType)((int)mSortType + 1);
        if ((int)mSortType >= (int) SortType.Count)
        {
            mSortType = SortType.Stardom;
        }
        UpdateSortTypeText();
        UpdateSortDirectionArrow();
    }

    /// <summary>
    /// Called by the dropdown with the SortType value; repopulates at once, then plays the show
    /// tween.
    /// </summary>
    public void OnClickSortType(int _index)
    {
        mSortType = (SortType)_index;
        UpdateSortDirectionArrow();

        PanelHideTweenCallback();
    }

    public void OnAudioPlay()
    {
        audioSortButton.Play();
    }

    public void OnClickSortReverseButton()
    {
        SortRefresh_Hide.PlayWithCallback(PanelHideTweenCallback, true);
        mReverseSort = !mReverseSort;
        UpdateSortDirectionArrow();
    }

#endregion Sort

#region HealthPack
    /// <summary>
    /// An ArgumentException from building or showing the reward is swallowed, leaving no popup.
    /// </summary>
    public void OnClickHealthPack()
    {
        try
        {
            RewardEntry healthPackEntry = new RewardEntry("HealthPack", 0);
            InventoryModalsScript.ShowReward(healthPackEntry);
        }
        catch (ArgumentException)
        {
        }
    }
#endregion HealthPack

#region RPS

    public void OnClickRPS()
    {
        UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("all_rps_popup"));
    }

#endregion RPS

#endregion Button Actions

    /// <summary>
    /// Flips the arrow with a Y scale of -1 when SortEntry.GetDirection says up; Count, as for
    /// Upgrades, leaves it unflipped.
    /// </summary>
    private void UpdateSortDirectionArrow()
    {
        bool isUp = false;
        if (this.SortEntryType != SortTypeEnum.Count)
        {
            isUp = SortEntry.GetDirection(this.SortEntryType, mReverseSort);
        }

        if (isUp)
        {
            sortDropDown.dropDownDisplay.ArrowRoot.transform.SetLocalScaleY(-1);
        }
        else
        {
            sortDropDown.dropDownDisplay.ArrowRoot.transform.SetLocalScaleY(1);
        }
    }

    private void PanelHideTweenCallback()
    {
        Populate();
        SortRefresh_Show.Play();
    }

    /// <summary>
    /// Maps the sort type to SortEntryType for the arrow, with Count standing for Upgrades.
    /// </summary>
    public void UpdateSortTypeText()
    {
        this.SortEntryType = SortTypeEnum.Count;
        switch (mSortType)
        {
            case SortType.Stardom:
                this.SortEntryType = SortTypeEnum.Rarity;
                break;
            case SortType.Class:
                this.SortEntryType = SortTypeEnum.GemFocus;
                break;
            case SortType.Level:
                this.SortEntryType = SortTypeEnum.Level;
                break;
            case SortType.Talent:
                this.SortEntryType = SortTypeEnum.Talent;
                break;
            case SortType.CollectionID:
                this.SortEntryType = SortTypeEnum.CollectionID;
                break;
            case SortType.Upgrades:
                break;
        }
        if (this.SortEntryType != SortTypeEnum.Count)
        {
            SortEntry trueSortEntry = new SortEntry(this.SortEntryType, false);
        }
    }

    /// <summary>
    /// _id "Empty" finds the first tile with Empty status; any other value finds a tile whose form
    /// ID matches.
    /// </summary>
    public GameObject GetTutorialTargetObject(string _id)
    {
        GameObject goRoot = null;
        goRoot = mMultiScroller.myScroller.GetContainerRoot;

        var Tiles = goRoot.GetComponentsInChildren<WrestlerTileScript>(true);
        if (_id == "Empty")
        {
            foreach (var item in Tiles)
            {
                if (item.mWrestlerStatus == WrestlerDisplayStatus.Empty)
                    return item.gameObject;
            }
        }
        else 
        {
            foreach (var item in Tiles)
            {
                if (item.Wrestler != null)
                {
                    if (item.Wrestler.Form.ID == _id)
                        return item.gameObject;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Applies the lock state to the activated tile and saves; the list is rebuilt only once the
    /// tutorial is complete.
    /// </summary>
    private void WrestlerActivatedCallback(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            WrestlerItem ws = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestlerBySSGroupID(mRecruitedSSTile.Wrestler.Form.SSGroup.ID);

            if (ws != null)
            {
                mRecruitedSSTile.SetLockStatus(GetWrestlerLockState(ws));
            }

            mRecruitedSSTile = null;

            Singleton<PlayerInfoScript>.Instance.SaveWP();   
        }

        if(Singleton<TutorialController>.Instance.IsFTUEComplete())
            Populate();
    }

    /// <summary>
    /// Reopens the click gate, then on success opens the recruited wrestler through
    /// OnPortraitClicked and queues its activation presentation; mRecruitedSSTile must still be set
    /// at that point.
    /// </summary>
    private void WrestlerRecruitedCallBack(bool success, Dictionary<string, object> dict)
    {
        mSelectActive = true;
        
        if (success)
        {
            string recruitedGroupId = mRecruitedSSTile.Wrestler.Form.SSGroup.ID;
            WrestlerItem ws = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestlerBySSGroupID(recruitedGroupId);

            if (ws != null)
            {
                mRecruitedSSTile.SetLockStatus(GetWrestlerLockState(ws));
            }

            OnPortraitClicked(mRecruitedSSTile);

            Singleton<EvoSequenceController>.Instance.QueueActivatePresentation(recruitedGroupId);

            mRecruitedSSTile = null;

            Singleton<PlayerInfoScript>.Instance.SaveWP();
        }

        mRecruitStarted = false;
        if(Singleton<TutorialController>.Instance.IsFTUEComplete())
            Populate();
    }

    /// <summary>
    /// Needs an owned poster for the wrestler. After the tutorial the recruit goes through
    /// ResourcesData with the cost from the first unlock currency or UnlockSCCost; during the
    /// tutorial the wrestler is added and the poster removed locally, and the callback runs
    /// directly as a success.
    /// </summary>
    private void RecruitWrestler(WrestlerData _w)
    {
        if (_w != null)
        {
            mRecruitedPoster = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetPosterDataByWresterId(_w.ID);

            int shardcost = 0;
            if (UIManager.Instance.NewCharacterUnlock)
                shardcost = mRecruitedPoster.WrestlerToRecruit.UnlockCurrency[0].CurrencyAmount;
            else
                shardcost = mRecruitedPoster.WrestlerToRecruit.UnlockSCCost;

            if (Singleton<TutorialController>.Instance.IsFTUEComplete())
            {
                Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.RecruitWrestler(mRecruitedPoster.ID, shardcost, WrestlerRecruitedCallBack);
            }
            else
            {
                WrestlerItem item = new WrestlerItem(_w, 0);
                item.IsPlayerOwned = true;

                WPAnalyticsTransaction trans = new WPAnalyticsTransaction("progression", "Superstar Recruit");
                Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Add(item);
                Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.RemovePosterLocal(mRecruitedPoster, 1, trans);
                WrestlerRecruitedCallBack(true, null);
            }
        }
    }

    /// <summary>
    /// Plays the recruit start sound and reports the recruited wrestler's ID to analytics;
    /// mRecruitedPoster must be set by then.
    /// </summary>
    private void onWrestlerRecruitedCallBack(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(Singleton<WrestlerRecruitSceneLoader>.Instance.RecruitStartSound);

            string returnedResult = string.Empty;
            if (dict.ContainsKey(returnedResult))
            {
                returnedResult = (string)dict[returnedResult];
                if (!string.IsNullOrEmpty(returnedResult))
                {
                    mRecruitedPoster = DataManager<PosterDataManager, PosterData>.Instance.GetData(returnedResult, true);
                }
            }
            WPAnalyticsManager.Instance.SetUserAttributeForLeanplum("lp.character.activate", mRecruitedPoster.WrestlerToRecruit.ID, true);
        }
    }

    /// <summary>
    /// Holder that LoadAssetBundleCallback fills with the loaded bundle.
    /// </summary>
    private class LoadAssetBundleCallbackParam
    {
        public AssetBundle assetBundle;
    }

    private void LoadAssetBundleCallback(AssetBundle assetBundle, object param)
    {
        LoadAssetBundleCallbackParam cbParam = param as LoadAssetBundleCallbackParam;
        if (cbParam != null)
        {
            cbParam.assetBundle = assetBundle;
        }
    }

    /// <summary>
    /// Shows the wait indicator while the character and roster bundles load, populates the recruit
    /// scene with the poster, then fades to black and continues in ShowNewWrestlerPopup. The bundle
    /// is unloaded at the end only when one was stored in cbParam.
    /// </summary>
    private IEnumerator WrestlerRecruitSequenceWait(PosterData _p)
    {
        Singleton<ICWaitIndicator>.Instance.Show();

        LoadAssetBundleCallbackParam cbParam = new LoadAssetBundleCallbackParam();
        bool useODB = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadSSFromODB();
        AssetBundleType bundleType = useODB ? AssetBundleType.CHARACTER : AssetBundleType.UNKNOWN;

        WrestlerItem item = new WrestlerItem(_p.WrestlerToRecruit, 0);
        yield return item.EquipedSkinVisual.LoadCharacterAssetBundleAsync();
        yield return item.EquipedSkinVisual.LoadODBAssetBundleAsync(ODBPackageType.ROSTER);

        Singleton<WrestlerRecruitSceneLoader>.Instance.GetController().Populate(_p);

        Singleton<ICWaitIndicator>.Instance.Hide();

        Singleton<ScreenFadeController>.Instance.ShowBlackFade(ShowNewWrestlerPopup, false);

        if (cbParam.assetBundle != null)
        {
            LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.UnloadAssetBundle(cbParam.assetBundle, false, false);
        }
    }

    /// <summary>
    /// Finishes the recruit scene and rebuilds the roster so the new wrestler shows as owned.
    /// </summary>
    private void ShowNewWrestlerPopup()
    {
        Singleton<WrestlerRecruitSceneLoader>.Instance.GetController().FinishPopulate();
        RefreshRoster();
    }

    /// <summary>
    /// Searches only tiles that exist under the container root, inactive ones included, returning
    /// the first match or null.
    /// </summary>
    public GameObject GetWrestlerCellByWrestlerId(string wrestlerId)
    {
        GameObject goRoot = null;
        goRoot = mMultiScroller.GetContainerRoot;

        if (goRoot != null)
        {
            var Tiles = goRoot.GetComponentsInChildren<WrestlerTileScript>(true);
            foreach (var item in Tiles)
            {
                if (item.Wrestler != null)
                {
                    if (item.Wrestler.Form.ID == wrestlerId)
                        return item.gameObject;
                }
            }
        }
        return null;
    }

    private GameObject GetWrestlerCellByGroupId(string groupId)
    {
        GameObject goRoot = null;
        goRoot = mMultiScroller.GetContainerRoot;

        if (goRoot != null)
        {
            var Tiles = goRoot.GetComponentsInChildren<WrestlerTileScript>(true);
            foreach (var item in Tiles)
            {
                if (item.Wrestler != null)
                {
                    if (item.Wrestler.Form.GroupID == groupId)
                        return item.gameObject;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Polls each frame until this prefab is the top screen, then clicks the tile for _cid if one
    /// exists.
    /// </summary>
    private IEnumerator ActivateSequence(string _cid)
    {
        var scr  = Singleton<UIManager>.Instance.TopScreen();
        RosterInventoryController   roster = null;
        bool done   = false;
        while (!done)
        {
            if (scr != null)
            {
                if (scr.m_PrefabShortName == prefabName)
                    done = true;
            }
            yield return null;

            scr  = Singleton<UIManager>.Instance.TopScreen();
        }

        GameObject cell = GetWrestlerCellByWrestlerId(_cid);
        if (cell != null)
        {
            var tile = cell.GetComponent<WrestlerTileScript>();
            OnPortraitClicked(tile);
        }
    }

    public void ReserveActivateSequence(string _cid)
    {
        StartCoroutine(ActivateSequence(_cid));
    }

    /// <summary>
    /// Maps each group ID to the first available loot event offering its poster or its character
    /// shards; later events never override, so a group in events E1 and E2, in that order, maps to
    /// E1.
    /// </summary>
    public static Dictionary<string, string> GetAvailableWrestlerListInLoot()
    {
        var lootlist = GachaMainController.GetAvailableLootEvents(false);

        Dictionary<string, string> result = new Dictionary<string, string>();

        foreach (var item in lootlist)
        {
            var rewards = item.Event.WeightTable.AllPossibleRewards;

            if (rewards != null)
            {
                foreach (var sub in rewards)
                {
                    if (sub.ItemRewarded != null)
                    {
                        if (sub.ItemRewarded.Poster != null && sub.ItemRewarded.Poster.WrestlerToRecruit != null)
                        {
                            var wrestler = sub.ItemRewarded.Poster.WrestlerToRecruit;
                            if (!result.ContainsKey(wrestler.GroupID))
                                result.Add(wrestler.GroupID, item.Event.ID);
                        }
                        else if (sub.ItemRewarded.Currency != null && sub.ItemRewarded.Currency.CurrencyCategory == CurrencyCategoryEnum.CharacterShard)
                        {
                            var ss_groupid = sub.ItemRewarded.Currency.CharacterShardGroupId;
                            if ((!string.IsNullOrEmpty(ss_groupid)) && (!result.ContainsKey(ss_groupid)))
                                result.Add(ss_groupid, item.Event.ID);
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the mode of the first known screen name in the stack array's order; an offensive
    /// screen followed by the feud screen counts as FF. ALL when none match.
    /// </summary>
    public static MatchMode GetPreMatchMode()
    {
        var stacks = Singleton<UIManager>.Instance.frontEndScreenStack.ToArray();
        for (int i = 0; i < stacks.Length; ++i)
        {
            var item = stacks[i];
            if (item == null)
                continue;
            switch (item.screenShortName)
            {
                case "frontEnd_event":
                    return MatchMode.PVE;
                case "frontEnd_fight_card_hub":
                    return MatchMode.FC;
                case "frontEnd_factionfeud_fightcard":
                    return MatchMode.FF;
                case "frontEnd_pvp_offensive":
                    if(i+1 < stacks.Length && stacks[i+1].screenShortName == "frontEnd_factionFeud")
                    {
                        return MatchMode.FF;
                    }
                    return MatchMode.PVP;
            }
        }
        return MatchMode.ALL;
    }

    public void DeepLinkWrestlerOnClick(string wrestlerOrGroupId)
    {
        string groupId;
        WrestlerData wrestlerData;
        // A value that is not an SS group ID is read as a wrestler ID and resolved to its group.
        if (DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData(wrestlerOrGroupId, true) == null)
        {
            wrestlerData = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(wrestlerOrGroupId, true);
            groupId = wrestlerData == null ? null : wrestlerData.GroupID;
        }
        else
        {
            groupId = wrestlerOrGroupId;
        }

        if (string.IsNullOrEmpty(groupId))
            return;

        WrestlerTileScript tile = null;
        GameObject cell = GetWrestlerCellByGroupId(groupId);
        WrestlerItem wrestler;
        // Without a built tile, a tile object is created in code to carry the wrestler so the
        // click handlers can run.
        if (cell != null)
        {
            tile = cell.GetComponent<WrestlerTileScript>();
        }
        else
        {
            wrestler = new WrestlerItem(groupId + "_1Star", 0);
            tile = new WrestlerTileScript();
            tile.Wrestler = wrestler;
        }

        // Lists are checked in order: main, loot, greyed-out, secret. They hold what the last
        // RefreshRoster_R15 left, which some tab paths have cleared. A main-list wrestler the
        // player owns opens its screen, otherwise activation.
        if ((wrestler = mWrestlerList.Find(m => m.Form.GroupID == groupId)) != null)
        {
            // Wrestler was just replaced when any changes happened
            if(tile.Wrestler != wrestler)
                tile.Wrestler = wrestler;
                
            if(Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestlerBySSGroupID(groupId) != null)
            {
                OnPortraitClicked(tile);
            }
            else
            {
                OnNewSSPortraitClicked(tile);
            }
        }
        else if (mGetInLootWrestlerList.Find(m => m.Form.GroupID == groupId) != null)
        {
            // The dictionary holds the group, since loot entries are built only for its keys.
            if(string.IsNullOrEmpty(tile.GachaIDToJump))
                tile.GachaIDToJump = WrestlerToLootDict[tile.Wrestler.Form.GroupID];
                
            OnLootJumpPortraitClicked(tile);
        }
        else if (mGreyedoutWrestlerList.Find(m => m.Form.GroupID == groupId) != null)
        {
            OnGreyedOutPortraitClicked(tile);
        }
        else if (mSecretWrestlerList.Find(m => m.Form.GroupID == groupId) != null)
        {
            OnSecretWrestlerSelected(tile);
        }
    }
    
    public override void Setup()
    {
    }

    /// <summary>
    /// Has no yield, so every step runs when the method is called, before the base routine is
    /// returned. It resets per-push state, reads the screen info, fixes the tab for Boosted and
    /// requirement modes, derives requirement and block data outside Inventory mode, builds the
    /// dropdown, populates and subscribes to multiplayer events.
    /// </summary>
    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        mSortType = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.rosterSortType;
        mReverseSort = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.rosterReverseSort;
        mMode = MenuMode.Inventory;

        mExcludeSS = null;
        mAssignedSS = null;
        mRequiredSSGroupIDs = null;
        mSelectedSSGroupID = string.Empty;
        mPlayerWrestlerCount = -1;
        mOppWrestlerCount = -1;

        if (info != null)
        {
            if (info.KeyExists("Mode"))
            {
                string modeStr = info.Get<string>("Mode");
                if (!string.IsNullOrEmpty(modeStr))
                {
                    // Enum.Parse throws on an unknown name; alias names such as PVE are accepted.
                    mMode = (MenuMode)System.Enum.Parse(typeof(MenuMode), modeStr);
                }
            }
			
            if (info.KeyExists("ExcludeSS"))
            {
                mExcludeSS = info.Get<List<WrestlerItem>>("ExcludeSS");
            }
            if (info.KeyExists("AssignedSS"))
            {
                mAssignedSS = info.Get<List<WrestlerItem>>("AssignedSS");
            }
            // Without RequiredSS both requirement arrays are cleared; RequiredSSMulti then
            // replaces the IDs when present.
            if (info.KeyExists("RequiredSS"))
            {
                string ssGroupID = info.Get<string>("RequiredSS");
                if (!string.IsNullOrEmpty(ssGroupID))
                {
                    mRequiredSSGroupIDs = new string[] { ssGroupID };
                }
            }
            else
            {
                mSSStableRequirements = null;
                mRequiredSSGroupIDs = null;
            }

            if(info.KeyExists("RequiredSSMulti") )
            {
                mRequiredSSGroupIDs = info.TryGet<string[]>("RequiredSSMulti");
            }

            if (info.KeyExists("Current"))
            {
                string ssCurrentID = info.Get<string>("Current");
                if (!string.IsNullOrEmpty(ssCurrentID))
                {
                    mCurrentID = ssCurrentID;
                }
            }

            if (info.KeyExists("PlayerWrestlerCount"))
            {
                mPlayerWrestlerCount = info.Get<int>("PlayerWrestlerCount");
            }
            if (info.KeyExists("OppWrestlerCount"))
            {
                mOppWrestlerCount = info.Get<int>("OppWrestlerCount");
            }

            mWrestlersSelected = info.TryGet<List<string>>(infoSelectedWrestlerIds);
            mWrestlerSelectOverride = info.TryGet<OnWrestlerSelect>(infoOnWrestlerSelectOverride);
            mWrestlerExclusiveList = info.TryGet<List<WrestlerItem>>(infoWrestlers);

            fightCard = info.TryGet<FightCard>(infoFightCard);
            factionFeud = info.TryGet<FactionFeudData>(infoFactionFeud);
        }

        // Boosted forces the boost tab; requirement mode turns a boost tab left from earlier back
        // to Regular.
        if (mMode == MenuMode.Boosted)
        {
            mTabMode = TabMode.LT_Boost;
        }
        else if (mMode == MenuMode.InventoryWithRequirements)
        {
            if(mTabMode == TabMode.LT_Boost)
                mTabMode = TabMode.Regular;

        }

        if (mMode != MenuMode.Inventory)
        {
            if (mRequiredSSGroupIDs != null)
            {
                // A trainer requirement takes over the first ID, which is blanked so the header
                // text skips it.
                mSSRequiredTrainerCount = TrainerDataManager.GetRequiredTrainerCountForMatch(mRequiredSSGroupIDs[0]);
                if (mSSRequiredTrainerCount > 0)
                {
                    mRequiredSSGroupIDs[0] = string.Empty;
                }
            }
            // The same array is shared, so the blank entry shows in both fields.
            mSSStableRequirements = mRequiredSSGroupIDs;

            mSSGroupToBlock = mExcludeSS != null ? mExcludeSS.ConvertAll(w => w.Form.GroupID) : null;
        }

        PopulateDropdownMenu();
        Populate();

        WPAnalyticsManager.Instance.TriggerInterstitialForLeanPlum("trigger.interstitial_roster");

        if (Singleton<ICMultiplayer>.HasInstance)
        {
            // Each += binds the FlagForFullRefresh overload whose signature matches the event;
            // PopRoutine and OnDestroy remove them.
            Singleton<ICMultiplayer>.Instance.onEvoWrestler += FlagForFullRefresh;
            Singleton<ICMultiplayer>.Instance.onGetAllWrestlers += FlagForFullRefresh;
        }

        return base.PushRoutine(info);
    }

    /// <summary>
    /// The dropdown is initialized once. Outside Inventory the CollectionID item is left out and a
    /// CollectionID sort falls back to Stardom; items keep their SortType value as index, so
    /// OnClickSortType still casts correctly across the gap.
    /// </summary>
    private void PopulateDropdownMenu()
    {
        if (sortDropDown.dropDownDisplay == null)
        {
            sortDropDown.InitDropDown();
            sortDropDown.onClickReturnsIndex = true;
            sortDropDown.onSelectIndex = OnClickSortType;
        }
        sortDropDown.ResetDropDownData();
        
        for (int index = 0; index < (int) SortType.Count; index++)
        {
            switch (mMode)
            {
                case MenuMode.Inventory:
                    break;
                default:
                {
                    if (mSortType == SortType.CollectionID)
                    {
                        mSortType = SortType.Stardom;
                    }
                    
                    if (index == (int) SortType.CollectionID)
                        continue;
                }
                    break;
            }
            sortDropDown.DefineDropDownDataItem(index, string.Empty, this.GetSortTypeName((SortType) index), string.Empty, (int) mSortType == index);
        }
        
        sortDropDown.UpdateButtonDisplay();
    }

    /// <summary>
    /// Names come from SortEntry; Upgrades has its own localized key.
    /// </summary>
    private string GetSortTypeName(SortType _type)
    {
        SortEntry sortEntry = null;
        switch (_type)
        {
            case SortType.Stardom:
                sortEntry = new SortEntry(SortTypeEnum.Rarity, false);
                break;
            case SortType.Class:
                sortEntry = new SortEntry(SortTypeEnum.GemFocus, false);
                break;
            case SortType.Level:
                sortEntry = new SortEntry(SortTypeEnum.Level, false);
                break;
            case SortType.CollectionID:
                sortEntry = new SortEntry(SortTypeEnum.CollectionID, false);
                break;
            case SortType.Talent:
                sortEntry = new SortEntry(SortTypeEnum.Talent, false);
                break;
            case SortType.Upgrades:
                return LORNETIALocalization.Get("!!SORT_UPGRADE");
        }
        if (sortEntry != null)
        {
            return sortEntry.GetName();
        }
        return string.Empty;
    }

    public override void PostPush()
    {
        base.PostPush();
        Singleton<TopMenuController>.Instance.UpdateTopIconSprite(MenuType.Roster);
    }

    /// <summary>
    /// Saves the sort choice as soon as it is called, since the method has no yield, and removes
    /// the event handlers.
    /// </summary>
    public override IEnumerator PopRoutine()
    {
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.rosterSortType = mSortType;
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.rosterReverseSort = mReverseSort;
        Singleton<PlayerInfoScript>.Instance.SaveWP();

        if (Singleton<ICMultiplayer>.HasInstance)
        {
            Singleton<ICMultiplayer>.Instance.onEvoWrestler -= FlagForFullRefresh;
            Singleton<ICMultiplayer>.Instance.onGetAllWrestlers -= FlagForFullRefresh;
        }

        return base.PopRoutine();
    }

    private void OnDestroy()
    {
        if (Singleton<ICMultiplayer>.HasInstance)
        {
            Singleton<ICMultiplayer>.Instance.onEvoWrestler -= FlagForFullRefresh;
            Singleton<ICMultiplayer>.Instance.onGetAllWrestlers -= FlagForFullRefresh;
        }

    }

    public void FlagForFullRefresh()
    {
        bFullRefresh = true;
    }

    private void FlagForFullRefresh(WrestlerItem wrestler)
    {
        bFullRefresh = true;
    }

    /// <summary>
    /// Rebuilds fully when flagged, otherwise refreshes only the returning wrestler's portrait;
    /// then reopens the click gate.
    /// </summary>
    public override void OnFocus()
    {
        if (bFullRefresh)
        {
            Populate();
            bFullRefresh = false;
        }
        else
        {
            UpdateCurrentWrestlerportrait();
        }
        UpdateTotalTalent();
        mSelectActive = true;
        base.OnFocus();
    }
}
