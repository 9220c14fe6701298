/*
 * Runs the PVP team screen in three modes: offensive matchmaking, editing the defensive team, and
 * faction feud battles. PushRoutine reads the screen info to choose the mode, then calls
 * DoPopulate or PopulateFactionFeud, which fill the player blades from saved or feud teams and
 * build the opponent tiles. The opponent tiles sit on a horizontal strip that can be
 * auto-scrolled, dragged or stepped with arrows. UpdateCurrentOpponentTile turns the strip
 * position into the current opponent and moves tiles from one end to the other so the strip loops.
 * The match buttons pass through tournament, injury and warning checks before a server match
 * start; in faction feud they send a claim request and then go to LoadBattleSceneFF. Much of the
 * state is shared through PlayerInfoScript's save and state data and through other singleton
 * managers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One screen controller serves all three modes. The mode is fixed when the screen is pushed,
/// through mIsDefensive and isFactionFeud, and most methods branch on those two flags rather than
/// using separate classes.
/// </summary>
public class PVPOffensiveSSController : UIScreen
{
    public const string prefabName = "frontEnd_pvp_offensive";

    /// <summary>
    /// These keys are read from the ScreenInfo in PushRoutine. A caller that supplies infoOpponent
    /// forces offensive mode, whatever infoIsDefensive holds.
    /// </summary>
    public const string infoIsDefensive = "isDefensive";
    public const string infoOpponent = "opponent";
    public const string infoRevenge = "revenge";
    public const string infoIsFactionFeud = "isFactionFeud";
    public const string infoFactionFeudOpponentTeamId = "feudOppTeamId";

    [Header("Offensive SS Controller")]
    public int SelectedSlot = 0;
    public LORNETIATextMeshProUGUI TotalTalentValue = null;
    public LORNETIATextMeshProUGUI Username;
    [SerializeField]
    GameObject PlayerCharacterBladeGrid = null;
    /// <summary>
    /// Holds three blades in PVP modes, built by CreateBlades. In faction feud it holds only the
    /// blades for the current team's non-null wrestlers, rebuilt by UpdateFactionFeudBlades, so it
    /// can hold fewer than five.
    /// </summary>
    public List<CharacterBladeScript> playerBlades;
    public GameObject BoostVFX = null;
    public LORNETIATextMeshProUGUI Val_BoostCounter;
    [SerializeField]
    GameObject PlayerSideBoostRoot = null;
    [SerializeField]
    GameObject PlayerSideInfoButton = null;
    /// <summary>
    /// DoPopulate and PopulateFactionFeud toggle these two arrays in opposite directions. Defensive
    /// mode hides HiddenInDefense and shows HiddenInOffensive; offensive and feud modes do the
    /// reverse.
    /// </summary>
    public GameObject[] HiddenInDefense;
    public GameObject[] HiddenInOffensive;

    [Header("Opponent Matchmaking Group")]
    public GameObject RevengeHeaderObject;
    public GameObject NewMatchesButton;
    public GameObject OpponentMatchPrefab;
    public ScrollRect OpponentMatchScroller;
    public GameObject OpponentMatchParent;
    public AnimationCurve ScrollSnapCurve;
    public RectTransform DotRoot;
    public GameObject DotGameObject;
    public LORNETIATextMeshProUGUI PlayerEloLabel;
    public LORNETIATextMeshProUGUI NewMatchesCostLabel;
    public LORNETIATextMeshProUGUI OpponentNumLabel;

    public ConsumableSelectionButtonScript consumableButton;

    public Button matchButton;
    public Button cooldownButton;
    public Image cooldownClearCostIcon;
    public LORNETIATextMeshProUGUI cooldownClearCost;
    public LORNETIATextMeshProUGUI cooldownTimeRemain;

    [Header("Set Defense Group")]
    public Button SetDefButton;
    public GameObject RPSAdvantagePrefab = null;
    public GameObject RPSAdvantagePrefab_lowres = null;
    public GameObject[] MultipleOppDisplays;

    [Header("SS Info")]
    [SerializeField]
    private GameObject SSInfo_Attach = null;
    [SerializeField]
    private GameObject SSInfoRoot = null;
    [SerializeField]
    private BattleSuperstarInfoPopupController SSInfoScript = null;
    [SerializeField]
    private GameObject PlayerEloGroup = null;

    [Header("Feud Team Select")]
    [SerializeField]
    GameObject FeudTeamSelectObj = null;
    [SerializeField]
    TMPro.LORNETIATextMeshProUGUI FeudCurrentTeamText = null;

    [Header("Arrows")]
    [SerializeField]
    private GameObject PrevArrowRoot;
    [SerializeField]
    private GameObject PrevArrowNewOppRoot;
    [SerializeField]
    private GameObject NextArrowRoot;
    [SerializeField]
    private GameObject NextArrowNewOppRoot;

    /// <summary>
    /// Tuning for the opponent strip. Drag snapping waits until the scroll velocity drops to the
    /// threshold, then slides at ScrollSnapSpeed units per second. Auto scroll and arrow steps
    /// slide at ScrollAutoSpeed. The two delays are in seconds.
    /// </summary>
    public float ScrollGridVelocityThreshold = 10f;
    public float ScrollSnapSpeed = 300f;
    public float ScrollAutoSpeed = 1000f;
    public float ScrollAutoStartDelay = 0.5f;
    public float ScrollAutoPauseDelay = 1.5f;

    /// <summary>
    /// Pool of opponent tiles. It grows but never shrinks, so its Length can exceed mOpponentCount.
    /// Entries beyond mOpponentCount are deactivated spares, and every index-based loop over
    /// opponents must use mOpponentCount rather than Length.
    /// </summary>
    PVPOpponentMatchTileScript[] mOpponents = null;
    /// <summary>
    /// Visible tiles in their current left-to-right order on the strip. UpdateCurrentOpponentTile
    /// moves the tile at one end to the other end to keep the strip looping.
    /// </summary>
    LinkedList<PVPOpponentMatchTileScript> mOpponentsCarousel = null;
    int mOpponentCount = 0;
    /// <summary>
    /// Wrapped index of the selected opponent, kept in the range 0 to mOpponentCount-1.
    /// mCurOpponentIndexCarousel holds the unwrapped strip column and can be negative or larger
    /// than the count after looping. For example, column 4 with 3 opponents gives index 1.
    /// </summary>
    int mCurOpponentIndex = 0;
    int mCurOpponentIndexCarousel = 0;
    
    List<Button> mDotList = null;
    
    Coroutine mScrollRout = null;
    Coroutine mScrollCarouselRout = null;
    
    /// <summary>
    /// Set when an opponent request is sent and cleared in OnReceivedOpponents.
    /// OpponentsReceiveSequence polls it to learn when the request has finished.
    /// </summary>
    bool mIsRequestMatches = false;
    /// <summary>
    /// Becomes true only through the IntroTween finish hook added in Setup. DoScrollAuto waits on
    /// this flag before sliding the tiles.
    /// </summary>
    bool mIsIntroFinish = false;
    /// <summary>
    /// True while DoScrollAuto runs. The drag snap start and stop methods return early while it is
    /// set, so a user drag cannot cut into the intro scroll.
    /// </summary>
    bool mIsAutoEnabled = false;
    bool mIsDefensive = false;
    /// <summary>
    /// Working copy of the defensive team while it is being edited. A null entry marks a slot
    /// cleared by SetSelectedDefensiveSS. The save is written only in OnClickSetDefense.
    /// </summary>
    List<WrestlerItem> mDefensiveWrestlers = null;

    /// <summary>
    /// Team id of the feud opponent just claimed, taken from the screen info.
    /// PopulateFactionFeudOpponents uses it to auto-scroll to that opponent's tile.
    /// </summary>
    string factionFeudOpponentTeamId;
    
    /// <summary>
    /// Set to 578 by 246 in Setup. The x value is the distance between tile centres, used for tile
    /// placement, strip positions and column rounding.
    /// </summary>
    Vector2 mScrollCellSize;
    /// <summary>
    /// A single opponent passed in through the screen info. When it is set, DoPopulate shows only
    /// this opponent through PopulateLockedOpponent and does not request matches.
    /// </summary>
    WPOpponentData opp = null;
    WPBattleLogEntry revengeEntry = null;

    Coroutine mOpponentRequest = null;

    /// <summary>
    /// The upsell store item remembered between the purchase prompt and
    /// StartConvertAfterHCPurchase. StartConvert sets it back to null once a conversion starts.
    /// </summary>
    StoreData storeData = null;
    private FactionFeudData currentFactionFeud;
    /// <summary>
    /// Starts at 1 so the first offensive-mode Update refreshes the cooldown button at once.
    /// UpdateCoolDownButton then keeps only the fractional part.
    /// </summary>
    private float elapsedTime = 1.0f;
    /// <summary>
    /// Index into the feud roster's wrestlerTeams for the team now shown. It is chosen by
    /// GetNextPlayerTeamIndex and skips defeated teams.
    /// </summary>
    private int currentPlayerTeamIndex;
    /// <summary>
    /// Set inside the feud claim response handler. Update reads it and calls OnClickStartBattle on
    /// the next frame.
    /// </summary>
    private bool startFFBattle;

    public WPOpponentData CurrentOpponentData
    {
        // Returns null only when no tile array exists or it is empty. Unlike selectedOpponent, it
        // does not check mOpponentCount, so after a failed request it can still return the tile at
        // the current index.
        get
        {
            if (mOpponents != null && mOpponents.Length > 0)
            {
                return mOpponents[mCurOpponentIndex].data;
            }
            return null;
        }
    }

    public bool IsDefensive
    {
        get
        {
            return mIsDefensive;
        }
    }

    public bool IsRevenge
    {
        get
        {
            return revengeEntry != null;
        }
    }

    public bool isFactionFeud { get; private set; } = false;

    /// <summary>
    /// Returns the team that the other methods treat as current. In faction feud this is the
    /// selected feud team array; otherwise it is the defensive working copy or the saved offensive
    /// team. The defensive branch needs mDefensiveWrestlers to have been built by
    /// GetWrestlers(WrestlerSlotMode).
    /// </summary>
    public WrestlerItem[] GetWrestlers()
    {
        if (isFactionFeud)
        {
            return FactionFeudManager.Instance.curPlayerRoster.wrestlerTeams[currentPlayerTeamIndex];
        }
        return mIsDefensive ? mDefensiveWrestlers.ToArray() : PlayerInfoScript.Instance.SaveData.MultiplayerData.OffensiveSS.ToArray();
    }

    public WrestlerItem[] GetPVPOpponentWrestlers()
    {
        if (mOpponents == null) { return null; }

        return mOpponents[mCurOpponentIndex].opponentItems.ToArray();
    }

    public WPOpponentData selectedOpponent
    {
        get
        {
            // Uses mOpponentCount so that it returns null after an empty or failed opponent fetch,
            // even when spare tiles remain in the pool.
            if (mOpponents == null || mOpponentCount <= 0) { return null; }
            return mOpponents[mCurOpponentIndex].data;
        }
    }

    void Awake()
    {
        // Replaces the two serialized prefab references with whatever FixPrefab returns, before
        // any other method on this screen uses them.
        RPSAdvantagePrefab = LORNETIAPrefabManager.Instance.FixPrefab(RPSAdvantagePrefab) as GameObject;
        RPSAdvantagePrefab_lowres = LORNETIAPrefabManager.Instance.FixPrefab(RPSAdvantagePrefab_lowres) as GameObject;
    }

    public override void Setup()
    {
        // Every tile position, strip target and column calculation relies on this cell width. It
        // must be set here, before any opponents are placed.
        mScrollCellSize = new Vector2(578, 246f);
        if (DotGameObject)
        {
            // DotGameObject is a template that GenerateDots clones, so the template itself stays
            // hidden.
            DotGameObject.SetActive(false);
        }

        if (IntroTween)
        {
            IntroTween.OnFinished.Add(new EventDelegate(_IntroFinish));
        }
        // Uses the fame currency icon path unless the currency data for the replay cost gives its
        // own texture.
        string iconPath = "UI/Currency/UI_Currency_Fame";
        CurrencyData ccd = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(MiscParams.PVP_ReplayCost.CurrencyID);
        if (!string.IsNullOrEmpty(ccd.IconTexture))
        {
            iconPath = ccd.IconTexture;
        }
        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(iconPath, cooldownClearCostIcon);
        cooldownClearCost.text = MiscParams.PVP_ReplayCost.CurrencyAmount.ToString();
    }

    void _IntroFinish()
    {
        mIsIntroFinish = true;
    }

    /// <summary>
    /// Mode rules: a supplied opponent forces offensive mode, and otherwise infoIsDefensive
    /// decides. The feud flag and the feud opponent team id are read only when their keys exist.
    /// The feud flag is reset first so an earlier push cannot leak into this one.
    /// </summary>
    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        UpdateMultipleOpponentDisplays();

        isFactionFeud = false;
        if (info != null)
        {
            MenuType deepLinkJump = info.TryGet<MenuType>("DeepLinkJump");
            if (deepLinkJump == MenuType.PVPVSScreen)
            {
                // When the screen is reached through a deep link to the PVP VS screen, this hides
                // the wait indicator's dark panel without changing the input lock.
                ICWaitIndicator.Instance.HideDarkPanelWithoutInputlock();
            }

            opp = info.TryGet<WPOpponentData>(infoOpponent);
            if (opp == null)
            {
                mIsDefensive = info.TryGet<bool>(infoIsDefensive);
            }
            else
            {
                mIsDefensive = false;
            }
            revengeEntry = info.TryGet<WPBattleLogEntry>(infoRevenge);
            if (info.KeyExists(infoIsFactionFeud))
            {
                isFactionFeud = info.TryGet<bool>(infoIsFactionFeud);
            }

            if (info.KeyExists(infoFactionFeudOpponentTeamId))
            {
                factionFeudOpponentTeamId = info.TryGet<string>(infoFactionFeudOpponentTeamId);
            }
        }

        PlayerInfoScript.Instance.StateData.IsFightCard = false;
        // These state flags tell later code which battle type is being prepared. PVP and faction
        // feud are mutually exclusive here, and fight card is always cleared.
        PlayerInfoScript.Instance.StateData.IsPVP = !isFactionFeud;
        PlayerInfoScript.Instance.StateData.IsFactionFeud = isFactionFeud;

        if (isFactionFeud)
        {
            PopulateFactionFeud(true);
            // The subscription pairs with the removals in PopRoutine and OnDestroy, which run
            // under the same isFactionFeud condition.
            FactionFeudManager.Instance.OnFactionFeudUnifiedUpdate += OnFactionFeudUnifiedUpdate;
        }
        else
        {
            DoPopulate(true);
        }
        
        yield return base.PushRoutine(info);
    }

    /// <summary>
    /// Fills the player side for PVP modes. Defensive mode shows the name and the defensive team
    /// only. Offensive mode also fills the opponent side, either with a locked opponent or with a
    /// fresh request when fetchOpponents is set. OnFocus passes false so that returning to the
    /// screen does not send another request.
    /// </summary>
    public void DoPopulate(bool fetchOpponents)
    {
        if (mIsDefensive)
        {
            foreach (GameObject go in HiddenInDefense)
            {
                go.SetActive(false);
            }
            foreach (GameObject go in HiddenInOffensive)
            {
                go.SetActive(true);
            }

            if (Username != null)
            {
                Username.text = PlayerInfoScript.Instance.SaveData.PlayerData.Name;
            }
            Populate(WrestlerSlotMode.DefensiveSS);
        }
        else
        {
            foreach (GameObject go in HiddenInDefense)
            {
                go.SetActive(true);
            }
            foreach (GameObject go in HiddenInOffensive)
            {
                go.SetActive(false);
            }

            if (Username != null)
            {
                Username.text = PlayerInfoScript.Instance.SaveData.PlayerData.Name;
            }
            Populate(WrestlerSlotMode.OffensiveSS);

            if (opp != null)
            {
                PopulateLockedOpponent(opp);
            }
            else if (fetchOpponents)
            {
                GetOpponents();
            }
            UpdateCoolDownButton();
        }

        UpdateTotalTalent();

        consumableButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sends a request only while no earlier one started here is still open. The coroutine clears
    /// mOpponentRequest once OnReceivedOpponents has reset mIsRequestMatches. PopulateMatches calls
    /// made directly are not blocked by this guard.
    /// </summary>
    public void GetOpponents()
    {
        if (mOpponentRequest == null)
        {
            PopulateMatches(false, true);
            mOpponentRequest = StartCoroutine(OpponentsReceiveSequence());
        }
    }

    IEnumerator OpponentsReceiveSequence()
    {
        while (mIsRequestMatches)
        {
            yield return null;
        }
        mOpponentRequest = null;
    }

    public override void OnFocus()
    {
        base.OnFocus();

        // Link bonuses are recomputed before the teams are repopulated, because changes made on
        // screens pushed over this one may have altered the wrestlers.
        UpdateLinkData();
        
        if (isFactionFeud)
        {
            PopulateFactionFeud(false);
        }
        else
        {
            DoPopulate(false);
        }

        UpdateBoostCount();
    }

    /// <summary>
    /// Starts the opponent request. When showBusy is set, input is blocked until the request
    /// message completes. OnReceivedOpponents runs as the callback. forceRefresh is passed to the
    /// server call unchanged.
    /// </summary>
    public void PopulateMatches(bool forceRefresh, bool showBusy)
    {
        mIsRequestMatches = true;

        TFServerOp tfOp = Multiplayer.Multiplayer.RequestOpponents(SessionManager.Instance.theSession, forceRefresh, OnReceivedOpponents);
        if (showBusy)
        {
            ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.REQUEST_OPPONENTS, null, tfOp);
        }
        tfOp.Execute();
    }

    /// <summary>
    /// Shows one fixed opponent. It makes a new single-tile array at the strip origin, destroys
    /// every page dot, stops both scroll coroutines, and disables the ScrollRect so that the tile
    /// cannot be dragged away.
    /// </summary>
    public void PopulateLockedOpponent(WPOpponentData opp)
    {
        mOpponents = new PVPOpponentMatchTileScript[1];
        mOpponentCount = 1;

        if (OpponentMatchPrefab == null)
        {
            OpponentMatchPrefab = UIPrefabs.GetPrefab("frontEnd_pvp_offensive_match_tile");
        }

        GameObject go = OpponentMatchParent.InstantiateAsChild(OpponentMatchPrefab);
        go.SetActive(true);
        mOpponents[0] = go.GetComponent<PVPOpponentMatchTileScript>();
        mOpponents[0].Populate(opp, false);
        mOpponents[0].transform.localPosition = Vector3.zero;
        mOpponents[0].gameObject.SetActive(true);
        mOpponents[0].onClickTalent = OnClickOpponentTalentButton;

        mCurOpponentIndexCarousel = 0;
        
        if (mDotList != null)
        {
            for (int i = 0; i < mDotList.Count; i++)
            {
                if (mDotList[i])
                {
                    Destroy(mDotList[i].gameObject);
                }
            }
            mDotList = null;
        }

        // Stop any scroll routine that is happening
        if (mScrollRout != null)
        {
            StopCoroutine(mScrollRout);
            mScrollRout = null;
        }
        ScrollGridSetCarouselActive(false);

        // Make sure the scroll grid not going anywhere
        if (OpponentMatchScroller)
        {
            // Disabling the ScrollRect alone could leave leftover momentum applied, so the
            // velocity is also set to zero.
            OpponentMatchScroller.enabled = false;
            OpponentMatchScroller.velocity = Vector2.zero;
        }

        UpdateActionButton();
        UpdateLinkData();
        UpdateMultipleOpponentDisplays();
    }

    /// <summary>
    /// Builds exactly three hero blades under the grid, clearing any earlier children and list
    /// entries. Slot indexes 0 to 2 then map straight to playerBlades entries.
    /// </summary>
    void CreateBlades()
    {
        if (playerBlades == null)
        {
            playerBlades = new List<CharacterBladeScript>();
        }
        playerBlades.Clear();

        PlayerCharacterBladeGrid.transform.DestroyAllChildren();

        for (int i = 0; i < 3; i++)
        {
            GameObject go = PlayerCharacterBladeGrid.InstantiateAsChild(UIPrefabs.GetPrefab("frontEnd_characterBlade_hero"));

            playerBlades.Add(go.GetComponent<CharacterBladeScript>());
        }

        return;
    }

    /// <summary>
    /// Creates the blades on first use, then repopulates a slot only when its wrestler changes or
    /// the slot is empty. Player cards are always active. An opponent card is active only when its
    /// form ID contains "Kaiju". The default click is enabled only for player blades outside
    /// faction feud.
    /// </summary>
    public void PopulateBlades(WrestlerItem wrestler, int slot, bool isOpponent = false, bool isHealActive = true)
    {
        if (playerBlades == null || playerBlades.Count < 1)
        {
            CreateBlades();
        }

        List<CharacterBladeScript> TargetBlades = playerBlades;

        bool activeCard = !isOpponent || wrestler.Form.ID.Contains("Kaiju");

        if (TargetBlades[slot].Wrestler != wrestler || TargetBlades[slot].Wrestler == null)
        {
            TargetBlades[slot].Populate(wrestler, isOpponent, slot, false, null, activeCard);
            TargetBlades[slot].onClickRPS = TargetBlades[slot].ShowRPSPopup;
            if (!isOpponent && !isFactionFeud)
            {
                TargetBlades[slot].isDefaultClickEnabled = true;
            }
        }
    }

    public void RefreshBlades()
    {
        if (playerBlades == null)
        {
            CreateBlades();
        }
    }

    // Receive Opponents Here
    void OnReceivedOpponents(bool success, Dictionary<string, object> dict)
    {
        // The flag is cleared before the success check, so a failed request still ends the wait in
        // OpponentsReceiveSequence.
        mIsRequestMatches = false;

        // Populate the Matches FIRST
        mOpponentCount = 0;
        // The opponent list is taken from PVPHubController.RequestedOpponents, not from the
        // response dictionary.
        List<WPOpponentData> opponents = PVPHubController.Instance.RequestedOpponents;

        if (
            success != true
            || opponents == null
            )
        {
            // On failure, mOpponentCount stays at 0 and existing tiles are left as they are, so
            // selectedOpponent returns null until a later request succeeds.
            return;
        }

        mOpponentCount = opponents.Count;

        // Existing tiles are reused and repopulated, and new ones are added only for counts beyond
        // the pool. For example, a pool of 3 and 5 results grows the pool to 5; a pool of 5 and 3
        // results keeps 5 and hides the last 2 in the loop below.
        if (mOpponents == null)
        {
            mOpponents = new PVPOpponentMatchTileScript[mOpponentCount];
        }
        else if (mOpponents.Length < mOpponentCount)
        {
            Array.Resize(ref mOpponents, mOpponentCount);
        }
        for (int j = 0; j < mOpponentCount; j++)
        {
            if (mOpponents[j])
            {
                mOpponents[j].Populate(opponents[j], false);
            }
            else
            {
                // If not, create it
                if (OpponentMatchPrefab == null)
                {
                    OpponentMatchPrefab = UIPrefabs.GetPrefab("frontEnd_pvp_offensive_match_tile");
                }

                GameObject go = OpponentMatchParent.InstantiateAsChild(OpponentMatchPrefab);
                go.SetActive(true);
                mOpponents[j] = go.GetComponent<PVPOpponentMatchTileScript>();
                mOpponents[j].Populate(opponents[j], false);

                mOpponents[j].onClickTalent = OnClickOpponentTalentButton;
            }

            // Places tile j at j times the cell width. With a cell width of 578, tile 2 sits at x
            // = 1156, and the strip position -1156 centres it.
            mOpponents[j].transform.localPosition = new Vector3(j * mScrollCellSize.x, 0, 0);
        }

        for (int j = mOpponentCount; j < mOpponents.Length; j++)
        {
            if (mOpponents[j])
            {
                mOpponents[j].gameObject.SetActive(false);
            }
        }

        // The carousel list is rebuilt from the shown tiles only, leaving out the hidden spare
        // tiles beyond mOpponentCount.
        mOpponentsCarousel = new LinkedList<PVPOpponentMatchTileScript>(mOpponents.Take(mOpponentCount));
        // The carousel column starts equal to the wrapped index, so the first recycle in
        // UpdateCurrentOpponentTile compares against a column that matches the tile layout.
        mCurOpponentIndexCarousel = mCurOpponentIndex;

        GenerateDots();
        
        // The new matches are announced by the auto scroll, which slides from past the last tile
        // back down to index 0.
        ScrollAuto();

        UpdateLinkData();
        UpdateMultipleOpponentDisplays();
    }

    public void ForceRefreshOpponents()
    {
        PopulateMatches(true, true);
    }

    /// <summary>
    /// Destroys every tile in the pool, spares included, and sets the array to null, so the next
    /// fetch rebuilds all the tiles.
    /// </summary>
    void ResetOpponentTiles()
    {
        for (int i = 0; i < mOpponents.Length; i++)
        {
            Destroy(mOpponents[i].gameObject);
            mOpponents[i] = null;
        }
        mOpponents = null;
    }

    /// <summary>
    /// Finds the save-owned wrestler with the same Form.ID so later checks read the live injury and
    /// assignment flags. If no match exists, the argument is returned unchanged.
    /// </summary>
    WrestlerItem GetActualWrestler(WrestlerItem wrestler)
    {
        List<WrestlerItem> act_wrestlers = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers;
        for (int i = 0; i < act_wrestlers.Count; i++)
        {
            if (act_wrestlers[i].Form.ID == wrestler.Form.ID)
            {
                return act_wrestlers[i];
            }
        }

        return wrestler;
    }

    /// <summary>
    /// Builds a list with no duplicates by Form.ID from the team. Null entries are dropped, so the
    /// result can be shorter than the input. Any wrestler that is a duplicate, injured (unless
    /// ignoreInjured), on a fight card, or in a faction feud is swapped for the first roster
    /// wrestler that passes those tests and is not already listed. If no such wrestler exists, that
    /// slot is dropped.
    /// </summary>
    List<WrestlerItem> ReplaceInvalidWrestlers(List<WrestlerItem> wrestlins, bool ignoreInjured) {
        List<WrestlerItem> valid_wrestlers = new List<WrestlerItem>();

        for (int i = 0; i < wrestlins.Count; i++)
        {
            if (wrestlins[i] == null)
            {
                continue;
            }

            WrestlerItem actual = GetActualWrestler(wrestlins[i]);
            if (actual == null)
            {
                valid_wrestlers.Add(null);
                continue;
            }
            
            bool isInjured = !ignoreInjured && actual.IsInjured();
            bool isDup = false;

            // Duplicate
            if (i > 0)
            {
                for (int j = 0; j < valid_wrestlers.Count; j++)
                {
                    if (valid_wrestlers[j].Form.ID == actual.Form.ID)
                    {
                        isDup = true;
                        break;
                    }
                }
            }

            // Replace heal active wrestler if  invalid
            if (isDup || isInjured || actual.InFightCard || actual.InFactionFeud)
            {
                // Example: the team [A, A, B] keeps A and replaces the second A with the first
                // eligible roster wrestler that is not A, possibly B. If that happens, the later B
                // is itself a duplicate and is replaced in the same way.
                List<WrestlerItem> allWrestlers = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers;
                for (int j = 0; j < allWrestlers.Count; j++)
                {
                    bool isInjured2 = !ignoreInjured && allWrestlers[j].IsInjured();
                    // Prioritize uninjured wrestler
                    if (!isInjured2 && !allWrestlers[j].InFightCard && !allWrestlers[j].InFactionFeud)
                    {
                        isDup = false;
                        for (int k = 0; k < valid_wrestlers.Count; k++)
                        {
                            if (valid_wrestlers[k].Form.ID == allWrestlers[j].Form.ID)
                            {
                                isDup = true;
                                break;
                            }
                        }

                        if (!isDup)
                        {
                            valid_wrestlers.Add(allWrestlers[j]);
                            break;
                        }
                    }
                }
            }
            else
            {
                valid_wrestlers.Add(actual);
            }
        }

        return valid_wrestlers;
    }

    // override for getting wrestlers
    List<WrestlerItem> GetWrestlers(WrestlerSlotMode slotMode)
    {
        PlayerInfoScript.Instance.UpdateMultiplayerData();

        switch (slotMode)
        {
            case WrestlerSlotMode.OffensiveSS:
                {
                    return ReplaceInvalidWrestlers(PlayerInfoScript.Instance.SaveData.MultiplayerData.OffensiveSS, true);
                }
            case WrestlerSlotMode.DefensiveSS:
                {
                    // A null entry means an edit is in progress after SetSelectedDefensiveSS. The
                    // cache is returned untouched so the cleared slot is not refilled from the
                    // save.
                    if (mDefensiveWrestlers != null)
                    {
                        foreach (var def in mDefensiveWrestlers)
                        {
                            if (def == null)
                            {
                                return mDefensiveWrestlers;
                            }
                        }
                    }

                    if (mDefensiveWrestlers == null || mDefensiveWrestlers.Exists(d => !PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Exists(w=>w.Form.ID == d.Form.ID)))
                    {
                        // With the V2 hub active, the saved defensive team is copied as it is.
                        // Otherwise it passes through ReplaceInvalidWrestlers with injured
                        // wrestlers treated as invalid.
                        if (UIManager.Instance.PVP_Hub_V2_Active)
                        {
                            mDefensiveWrestlers = new List<WrestlerItem>(PlayerInfoScript.Instance.SaveData.MultiplayerData.DefensiveSS);
                        }
                        else
                        {
                            mDefensiveWrestlers = ReplaceInvalidWrestlers(PlayerInfoScript.Instance.SaveData.MultiplayerData.DefensiveSS, false);
                        }
                    }

                    return mDefensiveWrestlers;
                }
        }

        return new List<WrestlerItem>();
    }

    /// <summary>
    /// Fills the three player slots from the mode's team, padding with empty blades when the list
    /// is shorter than three. It then refreshes the button states, link bonuses, talent total, Elo
    /// label and new-match cost label.
    /// </summary>
    public void Populate(WrestlerSlotMode slotMode)
    {
        List<WrestlerItem> wrestlers = GetWrestlers(slotMode);

        for (int i = 0; i < 3; i++)
        {
            if (i < wrestlers.Count)
            {
                WrestlerItem chosen = wrestlers[i];
                switch (slotMode)
                {
                    // Update the offensiveSS with the healActive if they are not injured AND are different. Needs to be done here before the blades are populated.

                    case WrestlerSlotMode.OffensiveSS:
                        {
                            // A feud-assigned wrestler is shown as an empty slot. The break leaves
                            // only the switch, so the save is not rewritten for this slot and the
                            // empty blade is still drawn below.
                            if (chosen.InFactionFeud)
                            {
                                chosen = null;
                                break;
                            }
                            // Writes the validated wrestler back into the saved offensive team at
                            // the same slot. Any replacements made by ReplaceInvalidWrestlers are
                            // therefore kept.
                            UpdateOffensiveSSWithoutSwapping(chosen, i);
                            break;
                        }
                    case WrestlerSlotMode.DefensiveSS: break;
                }

                if (chosen != null)
                {
                    PopulateBlades(chosen, i, false, true);
                }
                else
                {
                    PopulateBlades(null, i, false, true);
                }
            }
            else
            {
                PopulateBlades(null, i, false, true);
            }
        }

        UpdateActionButton();
        UpdateLinkData();

        UpdateTotalTalent();

        if (PlayerEloLabel)
        {
            // Shows 0 until tournament player data has been received.
            PlayerEloLabel.text = ICMultiplayer.lastTournamentPlayerData == null ? "0" : ICMultiplayer.lastTournamentPlayerData.rankpoint.ToString();
        }

        if (NewMatchesCostLabel)
        {
            NewMatchesCostLabel.text = MiscParams.PVPCostToFindNewMatch.ToString();
        }
    }

    // Update OffensiveSS but DO NOT swap the blades. 
    void UpdateOffensiveSSWithoutSwapping(WrestlerItem wrestler, int slot)
    {
        // Pads the saved list with nulls up to three entries so that writing to slot 0, 1 or 2
        // never goes past its end.
        while (PlayerInfoScript.Instance.SaveData.MultiplayerData.OffensiveSS.Count < 3)
        {
            PlayerInfoScript.Instance.SaveData.MultiplayerData.OffensiveSS.Add(null);
        }

        PlayerInfoScript.Instance.SaveData.MultiplayerData.OffensiveSS[slot] = wrestler;
    }

    /// <summary>
    /// The match, cooldown and set-defense buttons are enabled only when every blade holds a
    /// wrestler. Before any blades exist, the team counts as having an empty slot and the buttons
    /// stay disabled.
    /// </summary>
    void UpdateActionButton()
    {
        bool hasEmptySlot = true;

        if (playerBlades != null)
        {
            hasEmptySlot = false;
            foreach (CharacterBladeScript blade in playerBlades)
            {
                if (blade.Wrestler == null)
                {
                    hasEmptySlot = true;
                }
            }
        }

        matchButton.interactable = cooldownButton.interactable = !hasEmptySlot;
        SetDefButton.interactable = !hasEmptySlot;
    }


    /// <summary>
    /// Collects the player team for link and boost previews. In feud mode that is the current team
    /// minus empty or defeated wrestlers; otherwise it is the mode's validated list. The opponents
    /// are read from the current tile's blades. Without tiles, the link bonuses get an empty array
    /// and the boost preview gets null.
    /// </summary>
    void UpdateLinkData()
    {
        List<WrestlerItem> wrestlers = null;
        
        if (isFactionFeud)
        {
            wrestlers = new List<WrestlerItem>();
            WrestlerItem[] curTeams = FactionFeudManager.Instance.curPlayerRoster.wrestlerTeams[currentPlayerTeamIndex];

            foreach (WrestlerItem w in curTeams)
            {
                if (w != null && !w.isDefeatedFF())
                {
                    wrestlers.Add(w);
                }
            }
        }
        else
        {
            wrestlers = GetWrestlers(mIsDefensive ? WrestlerSlotMode.DefensiveSS : WrestlerSlotMode.OffensiveSS);
        }

        if (mOpponents != null)
        {
            WrestlerItem[] opponents = null;
            // An index past the pool leaves opponents null, so the link update receives an empty
            // array while the boost preview receives null.
            if (mCurOpponentIndex < mOpponents.Length)
            {
                List<CharacterBladeScript> oppBlades = mOpponents[mCurOpponentIndex].opponentBlades;
                opponents = new WrestlerItem[oppBlades.Count];
                for (int i = 0; i < oppBlades.Count; i++)
                {
                    opponents[i] = oppBlades[i].Wrestler;
                }
            }
            LinkBonusController.Instance.UpdateLinkBonuses(wrestlers.ToArray(), opponents ?? new WrestlerItem[0]);
            BoostController.Instance.UpdatePreviewBoosts(wrestlers.ToArray(), opponents);
        }
        else
        {
            LinkBonusController.Instance.UpdateLinkBonuses(wrestlers.ToArray(), new WrestlerItem[0]);
            BoostController.Instance.UpdatePreviewBoosts(wrestlers.ToArray(), null);
        }
    }

    /// <summary>
    /// Adds up Talent over the current team, skipping empty slots. For example, talents 120, empty
    /// and 95 give 215.
    /// </summary>
    void UpdateTotalTalent()
    {
        WrestlerItem[] wrestlers = GetWrestlers();

        int mTotalTalent = 0;
        for (int i = 0; i < wrestlers.Length; i++)
        {
            WrestlerItem wrestlerItem = wrestlers[i];
            if(wrestlerItem != null)
            {
                mTotalTalent += wrestlerItem.Talent;
            }
        }
        
        TotalTalentValue.text = mTotalTalent.ToString();
    }

    /// <summary>
    /// The slot is 1-based, so slot 2 reads index 1 for the "Current" entry. The roster mode
    /// depends on whether a defensive working copy exists, not on mIsDefensive. The player and
    /// opponent counts are fixed at three.
    /// </summary>
    public void OnBookButtonPressed(int slot)
    {
        WrestlerItem[] wrestlers = GetWrestlers();
        SelectedSlot = slot;

        ScreenInfo rosterInfo = new ScreenInfo();
        rosterInfo.Add("Mode", (mDefensiveWrestlers == null ? RosterInventoryController.MenuMode.OffensiveSS : RosterInventoryController.MenuMode.PVPDefensiveSS).ToString());
        rosterInfo.Add("AssignedSS", wrestlers.ToList());
        rosterInfo.Add("PlayerWrestlerCount", 3);
        rosterInfo.Add("OppWrestlerCount", 3);
        int index = slot - 1;
        if (wrestlers.Length > index && wrestlers[index] != null)
        {
            rosterInfo.Add("Current", wrestlers[index].Form.ID);
        }
        UIManager.Instance.QueuePush("frontEnd_roster_default", rosterInfo);
    }

    public List<WrestlerItem> GetCurrentExcludedSS()
    {
        return GetWrestlerGroupToExclude(GetWrestlers(), SelectedSlot);
    }

    public string[] GetCurrentRequirement()
    {
        return null;
    }

    public string GetCurrentSSID()
    {
        WrestlerItem[] wrestlers = GetWrestlers();
        int index = SelectedSlot - 1;
        if (wrestlers.Length > index && wrestlers[index] != null)
        {
            return wrestlers[index].Form.ID;
        }

        return null;
    }

    /// <summary>
    /// Returns every non-null team member except the one in the 1-based slot being edited. For
    /// example, slot 2 of [A, B, C] gives [A, C].
    /// </summary>
    public List<WrestlerItem> GetWrestlerGroupToExclude(WrestlerItem[] wrestlers, int _slot)
    {
        List<WrestlerItem> previous = new List<WrestlerItem>();

        // Add healactives to previous
        for (int i = 0; i < wrestlers.Length; i++)
        {
            if (i == _slot - 1)
            {
                continue;
            }

            WrestlerItem wrestler = wrestlers[i];

            if (wrestler != null)
            {
                previous.Add(wrestler);
            }
        }

        return previous;
    }

    void Update()
    {

        // Only offensive PVP has a cooldown display. elapsedTime builds up per frame, and
        // UpdateCoolDownButton reduces it modulo 1, so the refresh runs about once per second.
        if (!mIsDefensive && !isFactionFeud)
        {
            elapsedTime += Time.deltaTime;

            if (elapsedTime >= 1.0f)
            {
                UpdateCoolDownButton();
            }
        }

        // Starting the feud battle from here moves it out of the claim response handler and onto
        // the next frame's Update.
        if (startFFBattle)
        {
            startFFBattle = false;
            OnClickStartBattle();
        }
    }

    void UpdateCoolDownButton()
    {
        // Keeps only the fraction past the second boundary. For example, 1.03 becomes 0.03, so the
        // next refresh comes about one second later.
        elapsedTime %= 1;

        UInt32 currentTime = TFUtils.ServerTimeUtc.UnixTimestamp();
        int cooldownTime = ICMultiplayer.lastTournamentPlayerData == null ? 0 : ICMultiplayer.lastTournamentPlayerData.pvpCooldownTime;

        // The cooldown is an absolute server Unix timestamp. For example, a cooldown of 1000 with
        // a current time of 940 leaves 60 seconds, and the cooldown button shows instead of the
        // match button.
        int timeLeft = cooldownTime - (int)currentTime;

        if (cooldownTime > 0 && timeLeft > 0)
        {
            matchButton.gameObject.SetActive(false);
            cooldownButton.gameObject.SetActive(true);
            cooldownTimeRemain.text = PlayerInfoScript.BuildSeasonDaysString(timeLeft);
        }
        else
        {
            matchButton.gameObject.SetActive(true);
            cooldownButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unlike OnBookButtonPressed, this slot is used as a 0-based index. Which panel is reported as
    /// the origin depends on whether a defensive working copy exists.
    /// </summary>
    public void OnClickManage(int slot)
    {
        WrestlerItem[] wrestlers = GetWrestlers();

        if (wrestlers[slot] == null)
        {
            return;
        }

        ScreenInfo info = new ScreenInfo();
        info.Add("wrestler", wrestlers[slot]);
        if (mDefensiveWrestlers != null)
        {
            info.Add("panelFrom", PanelFromEnum.PVP_DefensiveSS);
        }
        else
        {
            info.Add("panelFrom", PanelFromEnum.PVP_OffensiveSS);
        }
        UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_roster_ss"), info);
    }

    void TournamentEndCallback()
    {
        SceneFlowManager.Instance.SetDeepLinkJumpLocation(SceneFlowManager.ReturnLocation.FightMenu);
        DeepLinkManager.Instance.StartDeepLinkJump();
    }

    /// <summary>
    /// Flow: if there are enough replay tokens, the cooldown is cleared straight away. Otherwise
    /// the upsell store item is looked up. If the player holds enough hard currency, a conversion
    /// confirmation is shown; if not, a hard-currency purchase prompt is shown first. Both paths
    /// end in StartConvert, and ConvertCompleteCallback re-enters this method to check the balance
    /// again.
    /// </summary>
    public void OnClickClearCooldown()
    {
        // if we don't have a valid tournament then bail out
        if (!CheckTournamentAvailability())
        {
            return;
        }

        ItemDataStrings replayCost = MiscParams.PVP_ReplayCost;
        int currentTokens = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(MiscParams.PVP_ReplayCost.CurrencyID);
        if (currentTokens < replayCost.CurrencyAmount)
        {
            storeData = DataManager<StoreDataManager, StoreData>.Instance.GetData(MiscParams.Upsell_PVPReplalyToken);
            if (storeData != null)
            {
                // This compares the store item's source currency count with the player's hard
                // currency to choose between the direct conversion and buying more first.
                int cashCost = storeData.CurrencyCountFrom;
                if (PlayerInfoScript.Instance.SaveData.ResourcesData.HardCurrency >= cashCost)
                {
                    StoreConfirmModals.ShowConversionItemConfirmModal(PVPReplayTokenConvertConfirmModalCallback, storeData, storeData);
                }
                else
                {
                    string title = LORNETIALocalization.Get("!!PVP_REPLAY_PURCHASE_TITLE");
                    string newBody = LORNETIALocalization.Get("!!SIM_GET_TICKETS_PURCHASE_DESC");
                    // Fills the four placeholders in the localized text with the source and target
                    // amounts and their localized currency names.
                    newBody = newBody.Replace("<cost>", storeData.CurrencyCountFrom.ToString());
                    newBody = newBody.Replace("<currency>", LORNETIALocalization.Get(storeData.CurrencyConvertFrom));
                    newBody = newBody.Replace("<cost2>", storeData.CurrencyCountTo.ToString());
                    newBody = newBody.Replace("<currency2>", LORNETIALocalization.Get(storeData.CurrencyConvertTo));
                    SimplePopupController.Instance.ShowHardCurrencyPurchasePrompt(newBody, LORNETIALocalization.Get("!!CURRENCY_CASH_SIM_TICKET_PURCHASE"), cashCost, StartConvertAfterHCPurchase, true, title, new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.roster, "revive"));
                }
            }
        }
        else
        {
            ClearCooldown();
        }
    }

    void PVPReplayTokenConvertConfirmModalCallback(bool confirmed, System.Object param)
    {
        if (confirmed)
        {
            StoreData storeData = param as StoreData;
            string productId = storeData.ID;

            if (storeData == null)
            {
                SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_TITLE"), LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_BODY"));

                return;
            }
            StartConvert(productId);
        }
    }

    /// <summary>
    /// Runs after the hard-currency purchase. It reads the remembered store item from the field,
    /// because this callback receives no parameters.
    /// </summary>
    void StartConvertAfterHCPurchase()
    {
        if (this.storeData != null)
        {
            StartConvert(this.storeData.ID);
        }
    }

    void StartConvert(string _id)
    {
        CurrencyManager.Instance.ConvertCurrency(_id, ConvertCompleteCallback);
        // Clears the remembered item so a later purchase prompt cannot start an old conversion.
        this.storeData = null;
    }

    void ConvertCompleteCallback(bool success, Dictionary<string, object> dict)
    {
        // This re-runs the whole check whatever the success flag says. If the conversion did not
        // add enough tokens, the player lands in the purchase flow again.
        OnClickClearCooldown();
    }

    void ClearCooldown()
    {
        TFServerOp op = Multiplayer.Multiplayer.ClearPVPCooldown(SessionManager.Instance.theSession, OnClearCooldownCallback);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.CLEAR_PVP_COOLDOWN, null, op);
        op.Execute();
    }

    /// <summary>
    /// A successful cooldown clear goes straight into matchmaking, so one tap clears the cooldown
    /// and starts the match.
    /// </summary>
    void OnClearCooldownCallback(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            OnClickMatchMake();
        }
    }

    /// <summary>
    /// Returns false when no tournament entry exists or its remaining time is zero or less. In that
    /// case a popup is shown whose dismissal deep-links back to the fight menu.
    /// </summary>
    bool CheckTournamentAvailability()
    {
        PVPTournamentEntry entry = ICMultiplayer.lastActiveTournamentEntry;
        double endTime = 0;

        if (entry != null)
        {
            endTime = entry.GetSecondsUntilTournamentEnd();
        }

        if (endTime <= 0)
        {
            string title = LORNETIALocalization.Get("!!TOURNAMENT_END");
            string newBody = LORNETIALocalization.Get("!!TOURNAMENT_END_BODY");
            SimplePopupController.Instance.ShowMessage(title, newBody, TournamentEndCallback);

            return false;
        }
        return true;
    }

    public void OnClickMatchMake()
    {
        if (isFactionFeud)
        {
            // In feud mode the opponent data's ID is the member ID and currentLeagueName carries
            // the team id, as built in PopulateFactionFeudOpponents.
            string opponentMatchupId = selectedOpponent.ID;
            string opponentTeamId = selectedOpponent.currentLeagueName;
            // The player's team id is found by looking up the player's roster ID in the alliance
            // matchup and taking the team at the currently selected team index.
            string playerTeamId = FactionFeudManager.Instance.curAllianceMatchup.GetMemberByID(FactionFeudManager.Instance.curPlayerRoster.ID).teamIds[currentPlayerTeamIndex];
            var curOppMember = FactionFeudManager.Instance.curOpponentMatchup.GetMemberByID(selectedOpponent.ID);

            if (!curOppMember.CanBeClaimed())
            {
                if (!SimplePopupController.Instance.IsActive)
                {
                    SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!FF_ERROR_OPP_CLAIMED"), LORNETIALocalization.Get("!!FF_ERROR_OPP_CLAIMED_DESC"));
                }

                return;
            }

            // Handle claiming an opponent here
            TFServerOp request = Multiplayer.Multiplayer.ClaimOpponent(SessionManager.Instance.theSession, opponentMatchupId, playerTeamId, opponentTeamId, null);
            // The response handler returns true on every path. A negative error code ends the
            // flow; only the two listed codes show the already-claimed popup. On success the
            // member is marked claimed locally and the battle is flagged to start on the next
            // frame.
            ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.FF_CLAIM_OPPONENT, (boundMessageType) =>
            {
                ICMessageResponse response = ICMultiplayer.Instance.GetMessageResponse(boundMessageType);
                if (response.errorCode < 0)
                {
                    if (response.errorCode == -6010
                        || response.errorCode == -6014
                    )
                    {
                        if (!SimplePopupController.Instance.IsActive)
                        {
                            SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!FF_ERROR_OPP_CLAIMED"), LORNETIALocalization.Get("!!FF_ERROR_OPP_CLAIMED_DESC"));
                        }
                    }

                    return true;
                }

                if (curOppMember != null)
                {
                    curOppMember.Claim(opponentTeamId, PlayerInfoScript.Instance.SaveData.PlayerData.ID, playerTeamId);
                }
                startFFBattle = true;

                return true;
            }, request);

            request.Execute();
        }
        else
        {
            // if we don't have a valid tournament then bail out
            if (!CheckTournamentAvailability())
            {
                return;
            }

            List<WrestlerItem> playerWrestlers = PlayerInfoScript.Instance.SaveData.MultiplayerData.OffensiveSS;
            QuestData playerTournamentQuest = ICMultiplayer.lastActiveTournamentEntry.Quest;
            // M is the tournament quest's opponent team size, or 1 when the quest is missing. The
            // saved offensive team must hold at least that many entries, or the request returns
            // without a message.
            int M = playerTournamentQuest == null ? 1 : playerTournamentQuest.GetOpponentWrestlerCount();

            if (playerWrestlers.Count < M)
            {
                return;
            }

            bool injuryFlag = false;

            foreach (var wrestler in playerWrestlers)
            {
                int currentHealth = wrestler.GetCurrentHP();

                // Zero current HP counts as injured here, in addition to IsInjured. A single such
                // wrestler blocks the match with a popup.
                bool ssInjured = wrestler.IsInjured() || currentHealth == 0;

                if (ssInjured)
                {
                    injuryFlag = true;
                    break;
                }
            }


            if (injuryFlag)
            {
                {
                    SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!PVP_INJURED_WRESTLER"), LORNETIALocalization.Get("!!PVP_INJURED_WRESTLER_DESC"));
                    return;
                }
            }

            if (selectedOpponent == null)
            {
                return;
            }

            // Shared on the hub so that later screens can read which opponent was chosen.
            PVPHubController.Instance.SelectedOpponent = selectedOpponent;

            List<WrestlerItem> oppSSList = new List<WrestlerItem>();
            foreach (var w in selectedOpponent.wrestlerData)
            {
                if (w != null)
                {
                    oppSSList.Add(new WrestlerItem(w));
                }
            }

            // PVPPrep fills the battle state before the warning check. The warning popup can then
            // call MatchStartWithFinalUpdates later without repeating the preparation.
            PVPPrep();

            if (PVEPrepScreenController.CheckForWarningMessage(playerWrestlers, oppSSList, MatchStartWithFinalUpdates))
            {
                // had to pull up a warning, so bail for now
                return;
            }

            // if we didn't get hyjacked by a popup, just start the match
            MatchStartWithFinalUpdates();
        }
    }

    /// <summary>
    /// When the defense changed, the match starts only after the save completes, so the server sees
    /// the updated defensive team.
    /// </summary>
    private void MatchStartWithFinalUpdates()
    {
        if (ReplaceInvalidDefense())
        {
            PlayerInfoScript.Instance.SaveWP(MatchStart);
        }
        else
        {
            MatchStart();
        }
    }

    /// <summary>
    /// Returns true when the saved defensive team was changed. An old save with fewer than M
    /// defenders receives the first M offensive wrestlers. Outside the V2 hub, each defender that
    /// is injured or on a fight card is replaced by the next uninjured offensive wrestler not yet
    /// used. When none are left, the first uninjured roster wrestler not on a fight card and not
    /// already in the defense is used.
    /// </summary>
    private bool ReplaceInvalidDefense()
    {
        List<WrestlerItem> playerWrestlers = PlayerInfoScript.Instance.SaveData.MultiplayerData.OffensiveSS;
        QuestData playerTournamentQuest = ICMultiplayer.lastActiveTournamentEntry.Quest;
        int M = playerTournamentQuest == null ? 1 : playerTournamentQuest.GetOpponentWrestlerCount();

        List<WrestlerItem> defSS = PlayerInfoScript.Instance.SaveData.MultiplayerData.DefensiveSS;

        // If the save is old
        if (defSS == null || defSS.Count < M)
        {
            for (int i = 0; i < M; i++)
            {
                PlayerInfoScript.Instance.SaveData.MultiplayerData.SetDefensiveSS(playerWrestlers[i], i);
            }

            return true;
        }

        if (!UIManager.Instance.PVP_Hub_V2_Active)
        {
            // Else, check invalid defense and replace if required
            int recentOff = 0;

            bool replaced = false;
            for (int i = 0; i < defSS.Count; i++)
            {
                bool valid = true;

                WrestlerItem def = GetActualWrestler(defSS[i]);
                if (def.IsInjured() || def.InFightCard)
                {
                    // recentOff persists across defenders, so each offensive wrestler fills at
                    // most one defensive slot. For example, with defense [X injured, Y injured]
                    // and offense [A, B], X gets A and Y gets B.
                    for (; recentOff < playerWrestlers.Count; recentOff++)
                    {
                        if (!playerWrestlers[recentOff].IsInjured())
                        {
                            PlayerInfoScript.Instance.SaveData.MultiplayerData.SetDefensiveSS(playerWrestlers[recentOff], i);
                            recentOff++;

                            valid = false;
                            break;
                        }
                    }

                    // The team is reported as changed even if no replacement was found, so the
                    // save still runs.
                    replaced = true;

                    if (valid == false)
                    {
                        continue;
                    }

                    // This roster fallback runs only when no offensive wrestler was free. The
                    // duplicate check compares against the current saved defensive list by
                    // Form.ID.
                    List<WrestlerItem> allWrestlers = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers;
                    for (int j = 0; j < allWrestlers.Count; j++)
                    {
                        if (!allWrestlers[j].IsInjured() && !allWrestlers[j].InFightCard)
                        {
                            bool isDup = false;
                            for (int k = 0; k < defSS.Count; k++)
                            {
                                if (defSS[k].Form.ID == allWrestlers[j].Form.ID)
                                {
                                    isDup = true;
                                    break;
                                }
                            }

                            if (!isDup)
                            {
                                PlayerInfoScript.Instance.SaveData.MultiplayerData.SetDefensiveSS(allWrestlers[j], i);
                                break;
                            }
                        }
                    }
                }
            }

            return replaced;
        }

        return false;
    }


    private void MatchStart()
    {
        // OnMatchStart loads the battle scene once the server accepts the match for the selected
        // opponent.
        TFServerOp request = Multiplayer.Multiplayer.MatchStart(SessionManager.Instance.theSession, selectedOpponent.ID, OnMatchStart);

        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.MATCH_START, null, request);

        request.Execute();
    }

    public void OnClickNewMatches()
    {
        // Obtain a set of new matches for a cost
        int findNewMatchCost = MiscParams.PVPCostToFindNewMatch;
        // Only soft currency is checked here. A successful confirmation requests new opponents
        // with a forced refresh and the busy indicator.
        if (PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency < findNewMatchCost)
        {
            string msgTitle = LORNETIALocalization.Get("!!WARNING_NOTENOUGH_SOFTCURRENCY");
            string msgBody = LORNETIALocalization.Get("!!PVP_WARNING_YOUNEED") + "\n" + findNewMatchCost + " " + LORNETIALocalization.Get("!!CURRENCY_SOFT");
            SimplePopupController.Instance.ShowMessage(msgTitle, msgBody);
            LORNETIASoundPlayer.Instance.PlayErrorSound();
        }
        else
        {
            string title = LORNETIALocalization.Get("!!PVP_FINDNEWMATCHES");
            string message = LORNETIALocalization.Get("!!PVP_FINDNEWMATCHES_DESC") + "\n" + findNewMatchCost + " " + LORNETIALocalization.Get("!!CURRENCY_SOFT");
            SimplePopupController.Instance.ShowPrompt(
                title, 
                message, 
                delegate() {
                    // Call new opponents
                    PopulateMatches(true, true);
                }
            );
        }
    }

    public void OnClickBack()
    {
        CloseScreen();
    }

    /// <summary>
    /// Refreshes the hub panel beneath, stops the carousel coroutine, and drops the feud event
    /// subscription before the base pop runs.
    /// </summary>
    public override IEnumerator PopRoutine()
    {
        PVPHubPanel hubPanel = UIManager.Instance.TryGetScreen<PVPHubPanel>();
        if (hubPanel != null)
        {
            hubPanel.PopulateHubPanel();
        }
        ScrollGridSetCarouselActive(false);

        if (isFactionFeud)
        {
            FactionFeudManager.Instance.OnFactionFeudUnifiedUpdate -= OnFactionFeudUnifiedUpdate;
        }

        return base.PopRoutine();
    }
    
    void OnDestroy()
    {
        // Removing a handler that was never added has no effect on a C# event, so this is harmless
        // even after PopRoutine has already unsubscribed.
        if (isFactionFeud)
        {
            FactionFeudManager.Instance.OnFactionFeudUnifiedUpdate -= OnFactionFeudUnifiedUpdate;
        }
    }

    /// <summary>
    /// Each press starts a separate coroutine. The input lock held inside ScrollNow stops a second
    /// press while one step is sliding.
    /// </summary>
    public void OnClickOpponentScrollArrow(bool forward)
    {
        StartCoroutine(ScrollNow(forward));
    }

    /// <summary>
    /// Starts the drag snap, which waits for the strip to slow down and then centres the nearest
    /// tile. It does nothing during auto scroll or when there are no opponents.
    /// </summary>
    public void ScrollGridCenterStart()
    {
        if (mIsAutoEnabled) { return; }

        if (mScrollRout != null)
        {
            StopCoroutine(mScrollRout);
        }

        if (OpponentMatchParent && mOpponents != null && mOpponentCount > 0)
        {
            mScrollRout = StartCoroutine(DoScrollGridCenter());
        }
    }

    public void ScrollGridCenterStop()
    {
        if (mIsAutoEnabled) { return; }

        if (mScrollRout != null)
        {
            StopCoroutine(mScrollRout);
            mScrollRout = null;
        }
    }

    /// <summary>
    /// The carousel coroutine recycles tiles every frame while the strip moves freely. It is
    /// started on drag begin and stopped when a snap, an auto scroll, a locked opponent or a pop
    /// takes over.
    /// </summary>
    void ScrollGridSetCarouselActive(bool bActive)
    {
        if (bActive)
        {
            if (mScrollCarouselRout == null)
            {
                mScrollCarouselRout = StartCoroutine(DoScrollCarousel());
            }
        }
        else if (mScrollCarouselRout != null)
        {
            StopCoroutine(mScrollCarouselRout);
            mScrollCarouselRout = null;
        }
    }

    /// <summary>
    /// stopAtIndex sets the tile where the auto scroll ends. 0 ends on the first opponent, and feud
    /// mode passes the index of the team just claimed.
    /// </summary>
    public void ScrollAuto(int stopAtIndex = 0)
    {
        if (mScrollRout != null)
        {
            StopCoroutine(mScrollRout);
        }

        ScrollGridSetCarouselActive(false);

        if (OpponentMatchParent && mOpponents != null && mOpponentCount > 0)
        {
            mScrollRout = StartCoroutine(DoScrollAuto(stopAtIndex));
        }
    }

    /// <summary>
    /// Restarts the scroll at index 0 on the next frame, after stopping any scroll coroutine that
    /// is running.
    /// </summary>
    public void ScrollReset()
    {
        if (mScrollRout != null)
        {
            StopCoroutine(mScrollRout);
        }
        mScrollRout = StartCoroutine(DoScrollReset());
    }

    // ------------------------ Event Functions ------------------------ //
    public void OnScrollBeginDrag(BaseEventData e)
    {
        // While the finger drags, tiles must be recycled every frame, and any snap in progress
        // would fight the drag, so it is stopped.
        ScrollGridSetCarouselActive(true);
        ScrollGridCenterStop();
    }

    public void OnScrollEndDrag(BaseEventData e)
    {
        ScrollGridCenterStart();
    }

    // ------------------------ Sub Routines ------------------------ //
    IEnumerator DoScrollCarousel()
    {
        while (true)
        {
            UpdateCurrentOpponentTile();
            yield return null;
        }
    }

    IEnumerator DoScrollReset()
    {
        // Waits one frame before resetting, so that changes made in the same frame have taken
        // effect.
        yield return null;

        OpponentMatchScroller.velocity = Vector2.zero;
        Vector3 lpos = OpponentMatchParent.transform.localPosition;
        lpos.x = GetGridPositionByIndex(0);
        OpponentMatchParent.transform.localPosition = lpos;

        // Update info
        if (mCurOpponentIndex != 0)
        {
            mCurOpponentIndex = 0;
            OnOpponentChanged();
        }

        // Update Dots
        GenerateDots();
        UpdateDots();

        // Update Texts
        UpdateOpponentText();
        UpdateLinkData();

        mScrollRout = null;
    }

    /// <summary>
    /// Waits until the scroll velocity drops to the threshold, or ends early when the strip crosses
    /// into another tile's column. It then slides to that column's centre over distance divided by
    /// ScrollSnapSpeed seconds, eased by ScrollSnapCurve. For example, 200 units at 300 per second
    /// takes about 0.67 seconds.
    /// </summary>
    IEnumerator DoScrollGridCenter()
    {
        ScrollGridSetCarouselActive(false);
        
        int lastOpponentInd = mCurOpponentIndex;

        while (OpponentMatchScroller.velocity.magnitude > ScrollGridVelocityThreshold)
        {
            yield return null;

            UpdateCurrentOpponentTile();
            if (lastOpponentInd != mCurOpponentIndex)
            {
                break;
            }
        }

        Transform gridTrans = OpponentMatchParent.transform;
        float start = gridTrans.localPosition.x;
        // The target uses the unwrapped carousel column rather than the wrapped index, because
        // recycled tiles can sit at columns beyond 0 to count-1.
        float end = -mCurOpponentIndexCarousel * mScrollCellSize.x;


        // Make sure ot stop
        OpponentMatchScroller.velocity = Vector2.zero;

        float dist = Mathf.Abs(end - start);
        float delay = dist > 0 ? dist / ScrollSnapSpeed : 0f;
        float t = 0;
        while (t < delay)
        {
            t += Time.deltaTime;
            float x = Mathf.Lerp(start, end, ScrollSnapCurve.Evaluate(t / delay));
            Vector3 p = gridTrans.localPosition;
            p.x = x;
            gridTrans.localPosition = p;

            yield return null;

        }
        Vector3 pos = gridTrans.localPosition;
        pos.x = end;
        gridTrans.localPosition = pos;

        // Make sure ot stop
        OpponentMatchScroller.velocity = Vector2.zero;

        // Update index
        UpdateCurrentOpponentTile();
        OnOpponentChanged();
        UpdateNextPrevOpponentArrows();

        mScrollRout = null;
    }

    /// <summary>
    /// Wraps the neighbouring indexes around the pool. When a neighbour tile shows the same ID as
    /// the current one, such as another team of the same feud member or the only opponent, the
    /// plain arrow is shown; otherwise the new-opponent variant is shown.
    /// </summary>
    void UpdateNextPrevOpponentArrows()
    {
        if (mOpponents == null)
        {
            return;
        }
        int prev = mCurOpponentIndex - 1;
        if (prev < 0)
        {
            prev = mOpponents.Length - 1;
        }
        int next = mCurOpponentIndex + 1;
        if (next > mOpponents.Length - 1)
        {
            next = 0;
        }
        
        bool prevSame = mOpponents[prev].data.ID == mOpponents[mCurOpponentIndex].data.ID;
        bool nextSame = mOpponents[next].data.ID == mOpponents[mCurOpponentIndex].data.ID;
        PrevArrowNewOppRoot.SetActive(!prevSame);
        PrevArrowRoot.SetActive(prevSame);
        NextArrowNewOppRoot.SetActive(!nextSame);
        NextArrowRoot.SetActive(nextSame);
    }

    /// <summary>
    /// Disables dragging and the match buttons, then places the strip one cell past the last tile
    /// and waits for the intro plus ScrollAutoStartDelay. It then slides one tile at a time from
    /// the last tile down to stopAtIndex, pausing ScrollAutoPauseDelay after each. For example,
    /// with 3 tiles the strip starts at -1734 and moves through -1156 and -578 to 0, each 578-unit
    /// step taking 0.578 seconds at 1000 per second.
    /// </summary>
    IEnumerator DoScrollAuto(int stopAtIndex)
    {
        mIsAutoEnabled = true;
        matchButton.interactable = cooldownButton.interactable = false;
        OpponentMatchScroller.enabled = false;
        OpponentMatchScroller.velocity = Vector2.zero;
        yield return null;

        // Pre-adjust to spawn at the very right side
        Vector3 lpos = OpponentMatchParent.transform.localPosition;
        // Index mOpponentCount is one cell past the last tile, so the first slide brings the last
        // opponent in from the right.
        lpos.x = GetGridPositionByIndex(mOpponentCount);
        OpponentMatchParent.transform.localPosition = lpos;

        while (!mIsIntroFinish)
        {
            yield return null;
        }
        yield return new WaitForSeconds(ScrollAutoStartDelay);

        WaitForSeconds wait = new WaitForSeconds(ScrollAutoPauseDelay);
        Transform gridTrans = OpponentMatchParent.transform;

        for (int i = mOpponentCount - 1; i >= stopAtIndex; i--)
        {
            float start = gridTrans.localPosition.x;
            float end = GetGridPositionByIndex(i);

            float dist = Mathf.Abs(end - start);
            float delay = dist > 0 ? dist / ScrollAutoSpeed : 0f;
            float t = 0;
            while (t < delay)
            {
                t += Time.deltaTime;
                float x = Mathf.Lerp(start, end, ScrollSnapCurve.Evaluate(t / delay));
                Vector3 p = gridTrans.localPosition;
                p.x = x;
                gridTrans.localPosition = p;

                yield return null;
            }
            Vector3 pos = gridTrans.localPosition;
            pos.x = end;
            gridTrans.localPosition = pos;

            // Update index
            UpdateCurrentOpponentTile();

            yield return wait;
        }

        OpponentMatchScroller.enabled = true;
        // UpdateActionButton restores the match buttons according to whether the team is complete,
        // not simply to enabled.
        UpdateActionButton();
        mIsAutoEnabled = false;
        mScrollRout = null;
        OnOpponentChanged();
    }

    IEnumerator ScrollNow(bool isForward)
    {
        InputLock.Lock();

        // Moving the strip left shows the next tile, so forward uses a negative direction. Each
        // step is exactly one cell width and slides at ScrollAutoSpeed with input locked.
        int direction = isForward ? -1 : 1;

        Transform gridTrans = OpponentMatchParent.transform;
        float start = gridTrans.localPosition.x;
        float end = start + (mScrollCellSize.x * direction);

        float dist = Mathf.Abs(end - start);

        float delay = dist > 0 ? dist / ScrollAutoSpeed : 0f;
        float t = 0;
        while (t < delay)
        {
            t += Time.deltaTime;
            float x = Mathf.Lerp(start, end, ScrollSnapCurve.Evaluate(t / delay));
            Vector3 p = gridTrans.localPosition;
            p.x = x;
            gridTrans.localPosition = p;

            UpdateCurrentOpponentTile();

            yield return null;
        }

        Vector3 pos = gridTrans.localPosition;
        pos.x = end;
        gridTrans.localPosition = pos;

        InputLock.Unlock();
        OnOpponentChanged();

        // The final snap corrects any offset left by a step that started between tile centres.
        ScrollGridCenterStart();
    }

    //updating which is currently the selected opponent based on position
    void UpdateCurrentOpponentTile()
    {
        if (mOpponentCount <= 0)
        {
            return;
        }

        Transform gridTrans = OpponentMatchParent.transform;
        float pos = -gridTrans.localPosition.x;

        int colPos = Mathf.RoundToInt(pos / mScrollCellSize.x);
        int curIndex = colPos % mOpponentCount;

        if (curIndex < 0)
        {
            curIndex += mOpponentCount;
        }

        if (mCurOpponentIndex != curIndex)
        {
            // Update elements
            if (colPos > mCurOpponentIndexCarousel)
            {
                PVPOpponentMatchTileScript first = mOpponentsCarousel.First.Value;
                Vector3 fPos = first.transform.localPosition;
                Vector3 lPos = mOpponentsCarousel.Last.Value.transform.localPosition;
                fPos.x = lPos.x + mScrollCellSize.x;
                first.transform.localPosition = fPos;

                mOpponentsCarousel.RemoveFirst();
                mOpponentsCarousel.AddLast(first);
            }
            else
            {
                PVPOpponentMatchTileScript last = mOpponentsCarousel.Last.Value;
                Vector3 lPos = last.transform.localPosition;
                Vector3 fPos = mOpponentsCarousel.First.Value.transform.localPosition;
                lPos.x = fPos.x - mScrollCellSize.x;
                last.transform.localPosition = lPos;

                mOpponentsCarousel.RemoveLast();
                mOpponentsCarousel.AddFirst(last);
            }

            // Update variables
            mCurOpponentIndex = curIndex;
            mCurOpponentIndexCarousel = colPos;

            // Update Text
            UpdateDots();
            UpdateOpponentText();
            UpdateLinkData();
            UpdateNextPrevOpponentArrows();
        }
    }

    /// <summary>
    /// Adds dot buttons until there is one per opponent, never destroying extras. Dots past
    /// mOpponentCount are hidden rather than removed.
    /// </summary>
    void GenerateDots()
    {
        if (mDotList == null)
        {
            mDotList = new List<Button>();
        }

        if (mOpponentCount > mDotList.Count)
        {
            for (int i = mDotList.Count; i < mOpponentCount; i++)
            {
                GameObject go = Instantiate(DotGameObject);
                go.SetActive(true);
                go.transform.SetParent(DotRoot, false);
                Button dot = go.GetComponent<Button>();
                mDotList.Add(dot);
            }
        }

        for (int i = 0; i < mDotList.Count; i++)
        {
            if (i >= mOpponentCount)
            {
                mDotList[i].gameObject.SetActive(false);
            }
            else
            {
                mDotList[i].gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// The dot for the current opponent is made non-interactable, which marks it as selected. Every
    /// other dot stays interactable.
    /// </summary>
    void UpdateDots()
    {
        for (int i = 0; i < mDotList.Count; i++)
        {
            if (i == mCurOpponentIndex)
            {
                mDotList[i].interactable = false;
            }
            else
            {
                mDotList[i].interactable = true;
            }
        }
    }

    /// <summary>
    /// Builds the localized label followed by a 1-based position and the total. For example, index
    /// 1 of 5 gives the label then "2/5".
    /// </summary>
    void UpdateOpponentText()
    {
        if (OpponentNumLabel != null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append( LORNETIALocalization.Get( "!!OPPOSITION" ) );
            sb.Append( " " );
            sb.Append((mCurOpponentIndex + 1).ToString());
            sb.Append( "/" );
            sb.Append(mOpponentCount.ToString());
            OpponentNumLabel.text = sb.ToString();
        }
    }

    void UpdateMultipleOpponentDisplays()
    {
        bool oppMulti = mOpponentCount > 1;
        foreach (GameObject go in MultipleOppDisplays)
        {
            go.SetActive(oppMulti);
        }
    }

    /// <summary>
    /// A column's centre is its index times the cell width, negated. Index 2 gives -1156. It
    /// returns 0 when the tile parent is missing.
    /// </summary>
    float GetGridPositionByIndex(int _index)
    {
        if (!OpponentMatchParent)
        {
            return 0;
        }

        float gridCenterHorizontal = -(_index * mScrollCellSize.x);
        
        return gridCenterHorizontal;
    }

    /// <summary>
    /// Fills the shared battle state for a PVP match: the active quest from the tournament entry,
    /// the mode flags, the player slots copied index by index from the offensive team, and the
    /// selected opponent. It then fills five opponent slots: the first opponentTeamSize from the
    /// opponent's data at the PVP AI level, and the rest null. For example, a team size of 3 fills
    /// slots 0 to 2.
    /// </summary>
    void PVPPrep()
    {
        PVPTournamentEntry entry = ICMultiplayer.lastActiveTournamentEntry;

        //set up quest data to set up boosts
        //this needs to be the player's league, but the world level of the target quest
        PlayerInfoScript.Instance.StateData.SetActiveQuest(entry.Quest, entry.Quest.League);

        PlayerInfoScript.Instance.StateData.IsPVP = true;
        PlayerInfoScript.Instance.StateData.IsFactionFeud = false;
        PlayerInfoScript.Instance.StateData.IsFightCard = false;

        List<WrestlerItem> PlayerSSTeam = PlayerInfoScript.Instance.SaveData.MultiplayerData.OffensiveSS;

        int i;
        for (i = 0; i < PlayerSSTeam.Count; i++)
        {
            PlayerInfoScript.Instance.StateData.PlayerWrestlers[i] = PlayerSSTeam[i];
        }

        FrontEndWrestlerController.Instance.UnloadWrestlerModel(1);

        PlayerInfoScript.Instance.StateData.PVPOpponent = selectedOpponent;

        PlayerInfoScript.Instance.StateData.OpponentWrestlers.Initialize();

            QuestData playerTournamentQuest = ICMultiplayer.lastActiveTournamentEntry.Quest;
            if (playerTournamentQuest != null)
            {
                int opponentTeamSize = playerTournamentQuest.GetOpponentWrestlerCount();
                for (i = 0; i < 5; i++)
                {
                    if (i < opponentTeamSize && selectedOpponent.wrestlerData.Length > i)
                    {
                        PlayerInfoScript.Instance.StateData.OpponentWrestlers[i] = new WrestlerItem(selectedOpponent.wrestlerData[i], MiscParams.PVPAILevel);
                    }
                    else
                    {
                        PlayerInfoScript.Instance.StateData.OpponentWrestlers[i] = null;
                    }
                }
            }

    }

    void OnMatchStart(bool success, Dictionary<string, object> dict)
    {
        // Nothing happens on failure. The busy indicator shown by BlockTillMessage is the only
        // feedback here.
        if (success != true)
        {
            return;
        }

        WPAnalyticsManager.Instance.TrackBattleStart();

        PVEPrepScreenController.sLoadBattleScene(ICMultiplayer.lastActiveTournamentEntry.Quest);
    }


    /// <summary>
    /// Places a wrestler into the 1-based SelectedSlot of the working copy. Any slot already
    /// holding the same instance is cleared first, so a wrestler cannot appear twice. For example,
    /// [A, B, C] with slot 3 and wrestler A becomes [null, B, A]. The null keeps GetWrestlers from
    /// rebuilding the copy on the repopulate that follows.
    /// </summary>
    public void SetSelectedDefensiveSS(WrestlerItem wrestler)
    {
        if (mDefensiveWrestlers == null)
        {
            mDefensiveWrestlers = new List<WrestlerItem>(PlayerInfoScript.Instance.SaveData.MultiplayerData.DefensiveSS);
        }

        //Somehow the wrestler is already added
        for (int i = 0; i < mDefensiveWrestlers.Count; i++)
        {
            if (mDefensiveWrestlers[i] == wrestler)
            {
                mDefensiveWrestlers[i] = null;
            }
        }

        int index = SelectedSlot - 1;
        if (index < mDefensiveWrestlers.Count)
        {
            mDefensiveWrestlers[index] = wrestler;
        }
        else
        {
            mDefensiveWrestlers.Add(wrestler);
        }

        Populate(WrestlerSlotMode.DefensiveSS);
        
    }

    /// <summary>
    /// Writes each working-copy defender into the save as its save-owned copy, then saves. It sends
    /// the defense to the server only when a multiplayer name is set, and closes the screen only
    /// when SetPVPData returns true.
    /// </summary>
    public void OnClickSetDefense()
    {
        if (mDefensiveWrestlers != null)
        {
            for (int i = 0; i < mDefensiveWrestlers.Count; i++)
            {
                PlayerInfoScript.Instance.SaveData.MultiplayerData.SetDefensiveSS(GetActualWrestler(mDefensiveWrestlers[i]), i);
            }

            PlayerInfoScript.Instance.SaveWP();

            //Send defense to server
            if (!string.IsNullOrEmpty(PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerPlayerName))
            {
                var available = PVPHubController.Instance.SetPVPData(PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerPlayerName);
                if(available)
                {
                    OnClickBack();
                }
            }
        }
    }

    public void OnClickUnsetDefense()
    {

    }

    public void OnClickBoost_Opponent()
    {
        ShowSSInfo(0, true);
    }

    public void OnClickBoost_Player()
    {
        ShowSSInfo(0, false);
    }

    /// <summary>
    /// Gathers the non-empty wrestlers and world positions from either the current opponent tile or
    /// the player blades. It returns without a popup when none are found. Otherwise each call
    /// creates a new info popup under SSInfo_Attach.
    /// </summary>
    public void ShowSSInfo(int startSlot, bool isOpponent)
    {
        List<WrestlerItem> wrestlers = new List<WrestlerItem>();
        List<Vector3> bladePositionList = new List<Vector3>();
        if (isOpponent)
        {
            for (int i = 0; i < mOpponents[mCurOpponentIndex].opponentBlades.Count; ++i)
            {
                if (mOpponents[mCurOpponentIndex].opponentBlades[i].Wrestler != null)
                {
                    wrestlers.Add(mOpponents[mCurOpponentIndex].opponentBlades[i].Wrestler);
                    bladePositionList.Add(mOpponents[mCurOpponentIndex].opponentBlades[i].transform.position);
                }
            }
        }
        else
        {
            for (int i = 0; i < playerBlades.Count; ++i)
            {
                if (playerBlades[i].Wrestler != null)
                {
                    wrestlers.Add(playerBlades[i].Wrestler);
                    bladePositionList.Add(playerBlades[i].transform.position);
                }
            }
        }
        if (wrestlers.Count < 1)
        {
            return;
        }

        SSInfoRoot = SSInfo_Attach.InstantiateAsChild(UIPrefabs.GetPrefab("frontEnd_ssinfopopup"));
        SSInfoScript = SSInfoRoot.GetComponent<BattleSuperstarInfoPopupController>();

        SSInfoScript.ShowList(wrestlers, bladePositionList, isOpponent, 0);
    }

    /// <summary>
    /// Rebuilds the selected opponent's wrestlers from their data, leaving empty entries null, and
    /// has each player blade show its RPS buffs and nerfs against them.
    /// </summary>
    public void UpdateRPSFX(float _wait = 0)
    {
        if (selectedOpponent == null)
        {
            return;
        }

        int oppWrestlerCount = selectedOpponent.wrestlerData.Length;

        WrestlerItem[] opponents = new WrestlerItem[oppWrestlerCount];
        for (int j = 0; j < oppWrestlerCount; j++)
        {
            if (selectedOpponent.wrestlerData[j] != null)
            {
                opponents[j] = new WrestlerItem(selectedOpponent.wrestlerData[j]);
            }
        }

        foreach (CharacterBladeScript blade in playerBlades)
        {
            blade.ShowRPSBuffAndNerf(opponents);
        }
    }

    /// <summary>
    /// Counts boosts over the battle state's player wrestlers, not over the blades on screen. The
    /// two can differ until PVPPrep or the feud start copies the team into the state.
    /// </summary>
    public void UpdateBoostCount()
    {
        int boostCount = 0;
        var activePlayerWrestlers = PlayerInfoScript.Instance.StateData.PlayerWrestlers;
        for (int i = 0; i < activePlayerWrestlers.Length; i++)
        {
            if (activePlayerWrestlers[i] != null)
            {
                boostCount += BoostController.Instance.GetBoostCountOfWreslter(activePlayerWrestlers[i]);
            }
        }
        SetBoostCount(activePlayerWrestlers, boostCount);
    }

    public void SetBoostCount(WrestlerItem[] wrestlers, int boostCount = 0)
    {
        Val_BoostCounter.text = boostCount.ToString();
        // With no boosts the counter area is swapped for the info button, so only one of the two
        // is ever active.
        if (boostCount < 1)
        {
            PlayerSideBoostRoot.SetActive(false);
            PlayerSideInfoButton.SetActive(true);
        }
        else
        {
            PlayerSideBoostRoot.SetActive(true);
            PlayerSideInfoButton.SetActive(false);
        }
    }

    /// <summary>
    /// Runs every refresh that depends on which opponent is selected. The feud match button part
    /// returns early outside feud mode.
    /// </summary>
    void OnOpponentChanged()
    {
        UpdateRPSFX();
        UpdateBoostCount();
        RefreshFactionFeudMatchButton();
        UpdateNextPrevOpponentArrows();
    }

    public void OnRPSInfoPressed()
    {
        UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("all_rps_popup"), null);
    }

    public void OnClickOpponentTalentButton()
    {
        OnClickBoost_Opponent();
    }

    public void CloseOpenHealthPopup()
    {
        foreach(CharacterBladeScript blade in playerBlades)
        {
            if(blade.healthInfoGroup != null && blade.healthInfoGroup.isHealthPopupOpen)
            {
                blade.healthInfoGroup.CloseHealthPopup();
            }
        }
    }

    //need to update the player blade objects so that the card expansion gets priority, 
    //and the dormant sss gets pushed out to one side
    public void ReOrderPlayerBlades(int slotToTop, bool isDeactivating)
    {
        var layoutGroup = PlayerCharacterBladeGrid.GetComponent<HorizontalLayoutGroup>();
        
        layoutGroup.enabled = !isDeactivating;

        if (isDeactivating)
        {
            for (int i = 0; i < playerBlades.Count; ++i)
            {
                if (playerBlades[i].Slot == slotToTop)
                {
                    playerBlades[i].transform.SetSiblingIndex(playerBlades.Count - 1);
                }
            }
        }
        else
        {
            for (int i = 0; i < playerBlades.Count; ++i)
            {
                playerBlades[i].transform.SetSiblingIndex(i);
            }
        }
    }

    /// <summary>
    /// Sets up feud mode: it shows the team selector, hides the Elo group, uses offensive-style
    /// visibility, and builds five blades once. The current team index starts at -1 so a forward
    /// search lands on the first team that is not defeated. The opponents and the equipped
    /// consumables are filled last.
    /// </summary>
    private void PopulateFactionFeud(bool scrollOpponents)
    {
        currentFactionFeud = FactionFeudManager.Instance.curFactionFeud;

        
        FeudTeamSelectObj.SetActive(true);
        PlayerEloGroup.SetActive(false);

        foreach (GameObject go in HiddenInDefense)
        {
            go.SetActive(true);
        }
        foreach (GameObject go in HiddenInOffensive)
        {
            go.SetActive(false);
        }

        if (Username != null)
        {
            Username.text = PlayerInfoScript.Instance.SaveData.PlayerData.Name;
        }

        CreateFactionFeudBlades();
        currentPlayerTeamIndex = -1;
        currentPlayerTeamIndex = GetNextPlayerTeamIndex(true);
        UpdateFactionFeudBlades();

        PopulateFactionFeudOpponents(scrollOpponents);

        DisplayEquippedConsumables();
    }
    
    private void CreateFactionFeudBlades()
    {
        //for factione feud, just check for a child blade object, and if there are any, just return
        if (PlayerCharacterBladeGrid.transform.childCount > 0)
        {
            return;
        }

        if (playerBlades == null)
        {
            playerBlades = new List<CharacterBladeScript>();
        }

        PlayerCharacterBladeGrid.transform.DestroyAllChildren();

        for (int i = 0; i < 5; i++)
        {
            GameObject go = PlayerCharacterBladeGrid.InstantiateAsChild(UIPrefabs.GetPrefab("frontEnd_characterBlade_hero"));
        }
    }

    /// <summary>
    /// Packs the team's non-null wrestlers into the leading blades, with no gaps, and hides the
    /// rest. For example, [A, null, B, null, null] shows A on blade 0 and B on blade 1, and hides
    /// blades 2 to 4. The team title and every opponent-dependent display are then refreshed.
    /// </summary>
    void UpdateFactionFeudBlades()
    {
        playerBlades.Clear();
        WrestlerItem[] curTeamItems = FactionFeudManager.Instance.curPlayerRoster.wrestlerTeams[currentPlayerTeamIndex];

        // This is to make sure we don't have a gap of empty slots between selects
        int j = 0;
        for (int i = 0; i < curTeamItems.Length; ++i)
        {
            if (curTeamItems[i] != null)
            {
                playerBlades.Add(PlayerCharacterBladeGrid.transform.GetChild(j).GetComponent<CharacterBladeScript>());
                playerBlades[j].gameObject.SetActive(true);
                PopulateBlades(curTeamItems[i], j, false);
                j++;
            }
        }

        for (; j < 5; ++j)
        {
            PlayerCharacterBladeGrid.transform.GetChild(j).gameObject.SetActive(false);
        }

        if (FeudCurrentTeamText != null)
        {
            // The title comes from the feud slot at the same index as the team, localized and
            // converted to upper case. It is empty when no feud data is loaded.
            FeudCurrentTeamText.text = currentFactionFeud == null ? string.Empty : LORNETIALocalization.Get(currentFactionFeud.slots[currentPlayerTeamIndex].Title).ToUpper();
        }
        UpdateLinkData();
        UpdateTotalTalent();

        OnOpponentChanged();
    }

    /// <summary>
    /// Turns each opponent member's teams into one opponent entry per team, in the order given by
    /// the brawl tile comparison. Claimed teams and teams with no uninjured wrestler are skipped.
    /// Each entry uses the member ID as its ID and the team id in currentLeagueName, with fixed
    /// rank deltas of 100 and talent summed over the team. Tiles are then reused or created as in
    /// OnReceivedOpponents.
    /// </summary>
    public void PopulateFactionFeudOpponents(bool scrollOpponents)
    {
        //Use data in curOpponentMatchup to populate
        List<WPOpponentData> opponentData = new List<WPOpponentData>();
        List<FactionFeudMember> FFMemberList = new List<FactionFeudMember>(FactionFeudManager.Instance.curOpponentMatchup.members);
        FFMemberList.Sort(FactionFeudBrawlTileScript.MemberComparison);
        foreach (FactionFeudMember member in FFMemberList)
        {
            for (int i = 0; i < member.wrestlerTeams.Length; ++i)
            {
                if (member.IsClaimed(i))
                {
                    continue;
                }

                if (member.GetUninjuredWrestlerCount(i) == 0)
                {
                    continue;
                }

                WPOpponentData oppData = new WPOpponentData();
                oppData.ID = member.ID;
                oppData.currentLeagueName = member.teamIds[i];
                oppData.playerName = member.name;
                oppData.rankpointLoseDelta = 100;
                oppData.rankpointWinDelta = 100;
                List<WPOpponentWrestlerData> wrestlerData = new List<WPOpponentWrestlerData>();

                for (int j = 0; j < member.wrestlerTeams[i].Length; ++j)
                {
                    WrestlerItem wrestler = member.wrestlerTeams[i][j];
                    if (wrestler == null)
                    {
                        continue;
                    }

                    oppData.talent += wrestler.Talent;

                    WPOpponentWrestlerData newWrestler = new WPOpponentWrestlerData();
                    newWrestler.wrestlerItem = wrestler;
                    newWrestler.ID = wrestler.Form.ID;
                    newWrestler.level = wrestler.Level;
                    // Copies the card and badge IDs and levels position by position. Empty ability
                    // or badge slots stay null, so array positions match the wrestler's own sets.
                    newWrestler.cards = new WPOpponentItemInfo[wrestler.AbilitySet.Length];
                    for (int k = 0; k < newWrestler.cards.Length; ++k)
                    {
                        if (wrestler.AbilitySet[k] != null)
                        {
                            newWrestler.cards[k] = new WPOpponentItemInfo();
                            newWrestler.cards[k].ID = wrestler.AbilitySet[k].Form.ID;
                            newWrestler.cards[k].level = wrestler.AbilitySet[k].AbilityLevel;
                        }
                    }
                    newWrestler.badges = new WPOpponentItemInfo[wrestler.BadgeSet.Length];
                    for (int k = 0; k < newWrestler.badges.Length; ++k)
                    {
                        if (wrestler.BadgeSet[k] != null)
                        {
                            newWrestler.badges[k] = new WPOpponentItemInfo();
                            newWrestler.badges[k].ID = wrestler.BadgeSet[k].Form.ID;
                            newWrestler.badges[k].level = wrestler.BadgeSet[k].BadgeLevel;
                        }
                    }
                    wrestlerData.Add(newWrestler);
                }

                oppData.numWrestlers = wrestlerData.Count;
                oppData.wrestlerData = wrestlerData.ToArray();
                opponentData.Add(oppData);
            }
        }

        mOpponentCount = opponentData.Count;
        if (mOpponents == null)
        {
            mOpponents = new PVPOpponentMatchTileScript[mOpponentCount];
        }
        else if (mOpponents.Length < mOpponentCount)
        {
            Array.Resize(ref mOpponents, mOpponentCount);
        }

        for (int i = 0; i < mOpponentCount; ++i)
        {
            if (mOpponents[i])
            {
                mOpponents[i].Populate(opponentData[i], false);
            }
            else
            {
                if (OpponentMatchPrefab == null)
                {
                    OpponentMatchPrefab = UIPrefabs.GetPrefab("frontEnd_pvp_offensive_match_tile");
                }

                GameObject go = OpponentMatchParent.InstantiateAsChild(OpponentMatchPrefab);
                go.SetActive(true);
                mOpponents[i] = go.GetComponent<PVPOpponentMatchTileScript>();
                mOpponents[i].Populate(opponentData[i], false);

                mOpponents[i].onClickTalent = OnClickOpponentTalentButton;
            }

            mOpponents[i].transform.localPosition = new Vector3(i * mScrollCellSize.x, 0, 0);
        }

        for (int i = mOpponentCount; i < mOpponents.Length; i++)
        {
            if (mOpponents[i])
            {
                mOpponents[i].gameObject.SetActive(false);
            }
        }

        mOpponentsCarousel = new LinkedList<PVPOpponentMatchTileScript>(mOpponents.Take(mOpponentCount));
        mCurOpponentIndexCarousel = mCurOpponentIndex;

        GenerateDots();

        // A refresh without scrolling leaves the strip where it is. After a claim it auto-scrolls
        // to the claimed team's index; otherwise it auto-scrolls to the first opponent.
        if (!scrollOpponents)
        {

        }else if (!string.IsNullOrEmpty(factionFeudOpponentTeamId)) // you're here right after claiming the opponent
        {
            var oppData = opponentData.Find(m => m.currentLeagueName == factionFeudOpponentTeamId);
            int index = opponentData.IndexOf(oppData);
            ScrollAuto(index);
        }
        else
        {
            ScrollAuto(0);
        }

        UpdateLinkData();
        UpdateMultipleOpponentDisplays();
    }

    /// <summary>
    /// Resets every tile's claimed flag, then sets it from the matchup member whose team id matches
    /// the tile's currentLeagueName. The match button is refreshed afterwards even when no matchup
    /// is loaded.
    /// </summary>
    public void OnFactionFeudUnifiedUpdate()
    {
        if (FactionFeudManager.Instance.curOpponentMatchup != null)
        {
            foreach (var opponent in mOpponents)
            {
                opponent.IsClaimed = false;

                var member = FactionFeudManager.Instance.curOpponentMatchup.members.Find(m => m.ID == opponent.data.ID);
                for (int i = 0; i < member.teamIds.Length; i++)
                {
                    if (member.teamIds[i] == opponent.data.currentLeagueName)
                    {
                        bool isClaimed = member.IsClaimed(i);
                        opponent.IsClaimed = isClaimed;
                        break;
                    }
                }
            }
        }
        RefreshFactionFeudMatchButton();
    }

    /// <summary>
    /// In feud mode the match button is enabled only when the current tile is unclaimed and its
    /// team is not defeated. Every other case, including a missing matchup or member, leaves it
    /// disabled.
    /// </summary>
    private void RefreshFactionFeudMatchButton()
    {
        if (!isFactionFeud)
        {
            return;
        }

        matchButton.interactable = false;

        if (mOpponents != null && FactionFeudManager.Instance.curOpponentMatchup != null)
        {
            FactionFeudMember oppMember = mCurOpponentIndex >= mOpponents.Length ? null : FactionFeudManager.Instance.curOpponentMatchup.members.Find(m=>m.ID == mOpponents[mCurOpponentIndex].data.ID);

            if (oppMember != null)
            {
                for (int i = 0; i < oppMember.teamIds.Length; i++)
                {
                    if (oppMember.teamIds[i] == mOpponents[mCurOpponentIndex].data.currentLeagueName)
                    {
                        matchButton.interactable = !mOpponents[mCurOpponentIndex].IsClaimed && !oppMember.IsDefeated(i);
                        break;
                    }
                }
            }
        }
    }

    public void OnClickSquadSelect(bool next)
    {
        currentPlayerTeamIndex = GetNextPlayerTeamIndex(next);
        UpdateFactionFeudBlades();
    }

    /// <summary>
    /// Steps forward or backward with wrap-around, trying at most one full cycle, and returns the
    /// first team that is not defeated. For example, with 3 teams, current 2, forward and team 0
    /// defeated, it checks 0 and then returns 1. If every team is defeated, the index stays as it
    /// was.
    /// </summary>
    private int GetNextPlayerTeamIndex(bool forward)
    {
        var numTeams = FactionFeudManager.Instance.curPlayerRoster.wrestlerTeams.Length;
        int newTeamIndex = currentPlayerTeamIndex;
        for (int i = 0; i < numTeams; ++i) //just loop till will return something
        {
            if (forward)
            {
                newTeamIndex = (newTeamIndex + 1) % FactionFeudManager.Instance.curPlayerRoster.wrestlerTeams.Length;
            }
            else
            {
                newTeamIndex--;
                if (newTeamIndex < 0)
                {
                    newTeamIndex += FactionFeudManager.Instance.curPlayerRoster.wrestlerTeams.Length;
                }
            }

            if (!FactionFeudManager.Instance.curPlayerRoster.IsDefeated(newTeamIndex))
            {
                return newTeamIndex;
            }
        }

        //If everything fails, just stay put
        return currentPlayerTeamIndex;
    }

    public void OnClickStartBattle()
    {
        GameStateData state = PlayerInfoScript.Instance.StateData;

        int playerWrestlerCount = GetWrestlers().Length;

        for (int i = 0; i < playerWrestlerCount; i++)
        {
            // The feud team's wrestlers become the current ones; the battle state is filled from
            // it only in LoadBattleSceneFF.
            WrestlerItem player = GetWrestlers()[i];
            if (player != null)
            {
                PlayerInfoScript.Instance.SaveData.ResourcesData.SetCurrentWrestler(player, i);
            }
        }

        // The warning check runs against the battle state's existing player and opponent arrays.
        // LoadBattleSceneFF rebuilds both arrays only after the check passes or the warning is
        // dismissed.
        if (PVEPrepScreenController.CheckForWarningMessage(state.PlayerWrestlers, state.OpponentWrestlers, WarningContinueCallback))
        {
            return;
        }

        // if we didn't get hyjacked by a popup, just start the match
        WPAnalyticsManager.Instance.TrackBattleStart();
        LoadBattleSceneFF();
    }

    void WarningContinueCallback()
    {
        WPAnalyticsManager.Instance.TrackBattleStart();
        LoadBattleSceneFF();
    }

    /// <summary>
    /// Rebuilds five-slot player and opponent arrays holding only wrestlers that are not defeated,
    /// packed to the front. It then picks a quest matching the X versus Y counts, so 2 players
    /// against 3 opponents looks up a 2v3 match type. The server start runs only after the
    /// first-time tutorial is complete.
    /// </summary>
    private void LoadBattleSceneFF()
    {
        int playerWrestlerCount = 0;
        PlayerInfoScript.Instance.StateData.PlayerWrestlers = new WrestlerItem[5];

        WrestlerItem[] playerTeam = GetWrestlers();

        for (int i = 0; i < PlayerInfoScript.Instance.StateData.PlayerWrestlers.Length; i++)
        {
            PlayerInfoScript.Instance.StateData.PlayerWrestlers[i] = null;

            if (i < playerTeam.Length)
            {
                WrestlerItem wrestler = playerTeam[i];
                if (wrestler != null && !wrestler.isDefeatedFF())
                {
                    PlayerInfoScript.Instance.StateData.PlayerWrestlers[playerWrestlerCount++] = wrestler;
                }
            }
        }

        PlayerInfoScript.Instance.StateData.OpponentWrestlers = new WrestlerItem[5];

        string opponentMatchupId = selectedOpponent.ID;
        string opponentTeamId = selectedOpponent.currentLeagueName;
        var chosenOpponent = FactionFeudManager.Instance.curOpponentMatchup.GetMemberByID(opponentMatchupId);

        WrestlerItem[] enemyTeam = chosenOpponent.GetWrestlerTeamById(opponentTeamId);

        int oppWrestlerCount = 0;
        for (int i = 0; i < PlayerInfoScript.Instance.StateData.OpponentWrestlers.Length; i++)
        {
            PlayerInfoScript.Instance.StateData.OpponentWrestlers[i] = null;

            if (i < enemyTeam.Length)
            {
                WrestlerItem enemy = enemyTeam[i];
                if (enemy != null && !enemy.isDefeatedFF())
                {
                    PlayerInfoScript.Instance.StateData.OpponentWrestlers[oppWrestlerCount++] = enemy;
                }
            }
        }

        // Current HP is read from the save-owned copy of each fighter before the server request
        // and save. The same values are written back onto the state wrestlers at the end. A
        // fighter with no save copy keeps 0 in its slot.
        int[] playerHP = new int[playerWrestlerCount];
        List<string> wrestlerIDs = new List<string>();
        for (int i = 0; i < playerWrestlerCount; ++i)
        {
            WrestlerItem currWrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestler(PlayerInfoScript.Instance.StateData.PlayerWrestlers[i].Form.ID);

            if (currWrestler != null)
            {
                playerHP[i] = currWrestler.GetCurrentHP();
                wrestlerIDs.Add(currWrestler.Form.ID);
            }
        }

        XvYMatchType type = new XvYMatchType(playerWrestlerCount, oppWrestlerCount);
        string questName = DataManager<QuestDataManager, QuestData>.Instance.FindQuestNameForSpecialMatchType(type);
        if (questName != null)
        {
            var activeQuest = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty(questName, 0);
            PlayerInfoScript.Instance.StateData.SetActiveQuest(activeQuest, activeQuest.League);
        }

        if (TutorialController.Instance.IsFTUEComplete())
        {
            List<string> consumableIDList = new List<string>();
            var fightType = "ff";
            var league = "Default";
            var modeType = "Default";
            var seasonChallengeIndex = 0;
            var quest = "Unknown";
            // The selected consumables are cleaned first, and the resulting selected IDs are sent
            // with the match start request.
            ConsumableSelectionManager.CleanSelectedConsumables();
            consumableIDList.AddRange(PlayerInfoScript.Instance.SaveData.PlayerData.SelectedConsumableIDs);

            TFServerOp request = Multiplayer.Multiplayer.StartMatch(SessionManager.Instance.theSession,
                                                        wrestlerIDs.ToArray(),
                                                        fightType,
                                                        modeType,
                                                        seasonChallengeIndex,
                                                        league,
                                                        quest,
                                                        consumableIDList.ToArray()
                                                        );
            ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.START_MATCH, (messageType) =>
            {
                ICMessageResponse response = ICMultiplayer.Instance.GetMessageResponse(messageType);
                // A missing response or a negative error shows the server error popup with the
                // shared match start error text and handler. Success fades to black, forces the
                // input lock off, and loads the battle scene.
                if (response == null || response.errorCode < 0)
                {
                    SimplePopupController.Instance.ShowServerErrorMessage(LORNETIALocalization.Get("!!ERROR_MATCH_START"), PVEPrepScreenController.MatchStartError(response == null ? 0 : response.errorCode, string.Empty, -1, string.Empty, string.Empty), (response == null ? 0 : response.errorCode).ToString(), PVEPrepScreenController.MatchStartErrorHandle);
                    return true;
                }

                ScreenFadeController.Instance.ShowBlackFade(delegate ()
                {
                    InputLock.ForceUnlock();
                    SceneFlowManager.Instance.LoadBattleScene(false);
                }, false);

                return true;
            }, request);

            request.Execute();
            // The save is written right after the request is sent, not inside the response
            // handler.
            PlayerInfoScript.Instance.SaveWP();
        }

        for (int i = 0; i < playerWrestlerCount; ++i)
        {
            if (PlayerInfoScript.Instance.StateData.PlayerWrestlers[i] != null)
            {
                PlayerInfoScript.Instance.StateData.PlayerWrestlers[i].SetCurrentHP(playerHP[i]);
            }
        }
    }

    /// <summary>
    /// Only feud mode uses consumables on this screen, and the button is told there are three
    /// player wrestlers.
    /// </summary>
    public void DisplayEquippedConsumables(bool updateSelections = true)
    {
        if (!isFactionFeud)
        {
            return;
        }
        consumableButton.gameObject.SetActive(true);
        consumableButton.playerWrestlerCount = 3;
        consumableButton.DisplayEquippedConsumables(updateSelections);
    }
}
