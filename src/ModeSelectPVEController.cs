/*
 * Shows a vertical scroll list of pooled tiles in one of two modes. In PVE it lists one event tile
 * per book, using the first Main quest line league that has quests at the selected difficulty. In
 * LTE it lists active event leagues and current fight cards, sorted by priority. Pushing, focusing
 * or MenuShowFunc calls Populate. Populate fills the tiles and starts a coroutine that waits for
 * layout, records each active tile's Y inside the scroll rect, and then either runs a pending
 * unlock sequence or tweens the scroll to the focused tile. In PVE, scroll changes cull event
 * tiles that are outside the viewport.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Holds one focus target at a time and resolves it to a tile only when needed, so the focus stays
/// valid after tiles are reused from the pools.
/// </summary>
public class ModeSelectPVEController : UIScreen
{
    [Header("Mode Select")]
    public UnityEngine.UI.ToggleGroup difficultyToggle;
    public Transform scrollContent;
    public UnityEngine.UI.ScrollRect scrollRect;
    public GameObject eventTilePrefab;
    public GameObject FCTilePrefab;
    public GameObject warGamesTilePrefab;
    /// <summary>
    /// Difficulty toggle containers; shown whenever difficulty applies, and hidden in LTE when no
    /// event league is active.
    /// </summary>
    public GameObject[] difficultyGroupObj;
    public UnityEngine.UI.Toggle difficultyNormal;
    public UnityEngine.UI.Toggle difficultyHard;
    /// <summary>
    /// Badges that show "!" when any listed book still has an unseen difficulty (0 for normal, 1
    /// for hard).
    /// </summary>
    public StackBubbleSpawner stackSpawner_Normal;
    public StackBubbleSpawner stackSpawner_Hard;

    public enum Mode
    {
        PVE,
        LTE
    }

    public const string PREFAB_NAME = "frontEnd_battle_pve";
    public const string INFO_FOCUS_LEAGUE = "focusLeague";
    public const string INFO_MODE = "mode";

    /// <summary>
    /// Tile pools filled by index through GetTile; hidden tiles stay in these lists for reuse.
    /// </summary>
    private List<PVEEventTileScript> eventTiles = new List<PVEEventTileScript>();
    private List<FightCardSelectTile> fcTiles = new List<FightCardSelectTile>();
    /// <summary>
    /// Each active tile's local Y in the scroll rect, rebuilt after layout and used as the target
    /// of the focus tween.
    /// </summary>
    private Dictionary<ModeSelectPVETile, float> tileFocusPositions = new Dictionary<ModeSelectPVETile, float>();
    /// <summary>
    /// A single tile created on first use rather than pooled.
    /// </summary>
    private WarGamesTileScript warGamesTile;

    /// <summary>
    /// Used both as the tween time and as the real-time wait in FocusingOnTile.
    /// </summary>
    public float autoScrollDuration = 0.5f;
    public iTween.EaseType autoScrollType = iTween.EaseType.easeInSine;

    /// <summary>
    /// Read from the ScreenInfo on push; it picks the Populate branch and turns culling on in PVE
    /// only.
    /// </summary>
    public Mode mode { get; private set; }
    private LeagueData focusLeague;
    /// <summary>
    /// Setting any one of the three focus properties clears the other two, so at most one focus
    /// target is held; assigning null clears all three.
    /// </summary>
    public LeagueData FocusLeague
    {
        get
        {
            return focusLeague;
        }
        set
        {
            focusLeague = value;
            focusFightCard = null;
            focusFactionFeud = null;
        }
    }
    private FightCard focusFightCard;
    public FightCard FocusFightCard
    {
        get
        {
            return focusFightCard;
        }
        set
        {
            focusFightCard = value;
            focusLeague = null;
            focusFactionFeud = null;
        }
    }
    private FactionFeudData focusFactionFeud;
    public FactionFeudData FocusFactionFeud
    {
        get
        {
            return focusFactionFeud;
        }
        set
        {
            focusFactionFeud = value;
            focusLeague = null;
            focusFightCard = null;
        }
    }
    /// <summary>
    /// The getter checks league, then fight card, then feud, and returns null when no tile matches
    /// or the matching tile is inactive, so a hidden pooled tile is never focused. The setter maps
    /// the tile's type to the matching focus property; null or an unrecognised type leaves the
    /// focus unchanged.
    /// </summary>
    private ModeSelectPVETile FocusTile
    {
        get
        {
            ModeSelectPVETile tile = null;
            if (FocusLeague != null)
                tile = GetEventTile(FocusLeague);
            else if (FocusFightCard != null)
                tile = GetFightCardTile(FocusFightCard);
            else if (FocusFactionFeud != null)
                tile = GetWarGamesTile(FocusFactionFeud);
            else
                return null;

            if (tile == null)
                return null;

            return tile.gameObject.activeSelf ? tile : null;
        }
        set
        {
            ModeSelectPVETile tile = value;
            if (tile is PVEEventTileScript)
                FocusLeague = (tile as PVEEventTileScript).tileData.League;
            else if (tile is FightCardSelectTile)
                FocusFightCard = (tile as FightCardSelectTile).currentFightCard;
            else if (tile is WarGamesTileScript)
                FocusFactionFeud = (tile as WarGamesTileScript).factionFeudData;
        }
    }

    #region difficulty
    /// <summary>
    /// Toggles in a group fire for both the tile turned off and the tile turned on; only the "on"
    /// call acts, so a switch repopulates once.
    /// </summary>
    public void OnToggleDifficultyNormal(bool isOn)
    {
        if (isOn)
            OnToggleDifficulty(0);
    }
    public void OnToggleDifficultyHard(bool isOn)
    {
        if (isOn)
            OnToggleDifficulty(1);
    }

    /// <summary>
    /// Nothing happens unless the saved difficulty differs, so PopulateDifficultySelect setting
    /// isOn to the already saved value does not trigger another repopulate.
    /// </summary>
    private void OnToggleDifficulty(int difficulty)
    {
        if(MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty != difficulty)
        {
            MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty = difficulty;
            MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetGameDifficulty(difficulty);

            switch (mode)
            {
                case Mode.PVE:
                    // Moves the focus to the furthest league reached at the new difficulty before
                    // rebuilding, so the scroll lands there.
                    FocusLeague = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.FindFurthestLeague(difficulty);
                    PopulatePVE();
                    break;
                // LTE rebuilds only the event league tiles and re-sorts; fight card tiles are kept
                // as they are.
                case Mode.LTE:
                    PopulateLTEPVE();
                    SortLTE();
                    StartCoroutine(PopulateLTECoroutine());
                    break;
            }
        }
    }
    /// <summary>
    /// Syncs the toggles to the saved difficulty; an unknown value falls back to turning the normal
    /// toggle on without checking its state.
    /// </summary>
    private void PopulateDifficultySelect()
    {
        foreach(GameObject obj in difficultyGroupObj)
        {
            if(obj != null)
                obj.SetActive(true);
        }

        switch (MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty)
        {
            case 0:
                if (!difficultyNormal.isOn)
                    difficultyNormal.isOn = true;
                break;
            case 1:
                if(!difficultyHard.isOn)
                    difficultyHard.isOn = true;
                break;
            default:
                difficultyNormal.isOn = true;
                break;
        }
    }
    #endregion

    #region base

    /// <summary>
    /// Replaces the three prefab references with FixPrefab's results; this must run before GetTile
    /// or PopulateFactionFeud instantiates any of them.
    /// </summary>
    public override void Setup()
    {
        eventTilePrefab = MisaFen.LORNETIASingleton<MisaFen.LORNETIAPrefabManager>.Instance.FixPrefab(eventTilePrefab, false) as GameObject;
        FCTilePrefab = MisaFen.LORNETIASingleton<MisaFen.LORNETIAPrefabManager>.Instance.FixPrefab(FCTilePrefab, false) as GameObject;
        warGamesTilePrefab = MisaFen.LORNETIASingleton<MisaFen.LORNETIAPrefabManager>.Instance.FixPrefab(warGamesTilePrefab, false) as GameObject;
    }

    void Start()
    {
        // Every scroll movement runs culling.
        scrollRect.onValueChanged.AddListener(OnScrollRectValueChanged);
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        // The mode and focus are read before Populate, because both decide what gets built and
        // where the scroll goes.
        mode = info.TryGet<Mode>(INFO_MODE);
        FocusLeague = info.TryGet<LeagueData>(INFO_FOCUS_LEAGUE);
        Populate();

        return base.PushRoutine(info);
    }

    public void MenuShowFunc()
    {
        Populate();
    }
   
    private void Populate()
    {
        switch (mode)
        {
            case Mode.PVE:
                PopulatePVE();
                break;
            case Mode.LTE:
                PopulateLTE();
                break;
        }
    }
        
    /// <summary>
    /// Repopulates each time the screen regains focus, so progress made on other screens is shown.
    /// </summary>
    public override void OnFocus()
    {
        base.OnFocus();

        Populate();
    }

    private void Update()
    {
    }
    #endregion

    #region tile pool
    /// <summary>
    /// Indices must be asked for in order 0, 1, 2… within one pass. An index below the pool size
    /// reuses that tile. Otherwise a new tile is created under scrollContent and appended, so its
    /// index equals the one asked for. For example, with 3 pooled tiles, index 3 creates the
    /// fourth. The click handler is attached only at creation, so reused tiles never get it twice.
    /// The tile is always activated.
    /// </summary>
    private T GetTile<T> (int index, GameObject prefab, List<T> tiles) where T : ModeSelectPVETile
    {
        T tile = null;

        if(index < tiles.Count)
        {
            tile = tiles[index];
        }
        else
        {
            tile = scrollContent.InstantiateAsChild(prefab).GetComponent<T>();
            tile.OnClickEvent += OnClickTile;
            tiles.Add(tile);
        }

        tile.gameObject.SetActive(true);

        return tile;
    }

    /// <summary>
    /// Hides every tile from index to the end of the pool without removing it. Together with
    /// GetTile this keeps the active tiles a contiguous prefix of the list.
    /// </summary>
    private void DeactivateTiles<T>(int index, List<T> tiles) where T : MonoBehaviour
    {
        for (int i = index; i < tiles.Count; i++)
        {
            // Unity's bool conversion also skips entries whose object has been destroyed.
            if(tiles[i])
            {
                // Keeping an object reference locally prevents MissingReferenceException
                // because objects no longer need to be accessed from their native ptrs.
                T tile = tiles[i];
                tile.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Matches either the tile's book ID or a chapter with the league's ID; the first match in pool
    /// order wins.
    /// </summary>
    private PVEEventTileScript GetEventTile(LeagueData data)
    {
        return eventTiles.Find(tile => tile.tileData.League.BookID == data.BookID || tile.GetChapter(data.ID) != null);
    }

    /// <summary>
    /// The id may be a book ID or a league (chapter) ID, which lets the book and league unlock
    /// sequences share this lookup.
    /// </summary>
    private PVEEventTileScript GetEventTile(string id) 
    {
        foreach(PVEEventTileScript tile in eventTiles)
        {
            if (tile.tileData.League.BookID == id)
                return tile;
            var chapter = tile.GetChapter(id);
            if (chapter != null)
                return tile;
        }
        return null;
    }

    public GameObject GetEventTileGameObject(string _leagueId)
    {
        PVEEventTileScript eventTile = GetEventTile(_leagueId);

        if (eventTile != null)
        {
            return eventTile.gameObject;
        }

        return null;
    }

    private FightCardSelectTile GetFightCardTile(FightCard fightCard)
    {
        return fcTiles.Find(tile => tile.currentFightCard == fightCard);
    }

    private WarGamesTileScript GetWarGamesTile(FactionFeudData data)
    {
        if (warGamesTile != null && warGamesTile.factionFeudData == data)
            return warGamesTile;
        return null;
    }
    private void OnClickTile(ModeSelectPVETile tile)
    {
        StartCoroutine(FocusingOnTile(tile));
    }
    #endregion

    #region PVE

    /// <summary>
    /// Fills event tiles, refreshes the badges, hides unused event tiles and all fight card tiles,
    /// re-shows the lock overlays for pending unlocks, and then starts the layout coroutine.
    /// </summary>
    private void PopulatePVE()
    {
        bool showStack_N = false, showStack_H = false;

        PopulateDifficultySelect();
        int count = 0;
        foreach (LeagueData league in GetFirstLeagueInEachBook())
        {
            PVEEventTileScript tile = GetTile(count++, eventTilePrefab, eventTiles);
            if (tile != null)
            {
                // Star progress is filled in by MainMenuController; Complete means the league is
                // finished on all difficulties.
                CircuitTileCell his_cctc = new CircuitTileCell();
                his_cctc.League = league;
                MisaFen.Singleton<MainMenuController>.Instance.GetStarProgress(his_cctc);
                his_cctc.Complete = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.IsLeagueCompleteAllDifficulties(league);
                tile.Populate(his_cctc);
            }

            if (MisaFen.Singleton<PVEStackCountManager>.Instance.IsDifficultyUnseen(league.BookID, 0))
                showStack_N = true;
            if (MisaFen.Singleton<PVEStackCountManager>.Instance.IsDifficultyUnseen(league.BookID, 1))
                showStack_H = true;
        }
        
        if (showStack_N)
        {
            stackSpawner_Normal.gameObject.SetActive(true);
            stackSpawner_Normal.SetCountString("!");
        }
        else
        {
            stackSpawner_Normal.gameObject.SetActive(false);
        }
        if (showStack_H)
        {
            stackSpawner_Hard.gameObject.SetActive(true);
            stackSpawner_Hard.SetCountString("!");
        }
        else
        {
            stackSpawner_Hard.gameObject.SetActive(false);
        }

        DeactivateTiles(count, eventTiles);

        DeactivateTiles(0, fcTiles);

        // A pending book unlock keeps its tile looking locked until BookUnlockSequence plays the
        // unlock tween.
        if (unlockBookId != null)
        {
            PVEEventTileScript unlockTile = GetEventTile(unlockBookId);
            if (unlockTile != null)
            {
                unlockTile.lockedGroup.SetActive(true);
            }
        }

        // The same applies to a pending chapter unlock, found on the chapter inside the parent
        // event tile.
        if(unlockLeagueId != null)
        {
            PVEEventTileScript unlockTile = GetEventTile(unlockLeagueId);
            if (unlockTile != null)
            {
                PVEChapterTileScript unlockChapterTile = unlockTile.GetChapter(unlockLeagueId);
                if(unlockChapterTile != null)
                {
                    unlockChapterTile.lockedGroupObj.SetActive(true);
                }
            }
        }

        StartCoroutine(PopulatePVECoroutine());
    }

    private IEnumerator PopulatePVECoroutine()
    {
        // With no event tiles there is nothing to measure or focus.
        if (eventTiles.Count == 0)
            yield break;

        yield return StartCoroutine(WaitForUI());
        PopulateTileFocusPositions();
        // A pending unlock sequence takes precedence, because it scrolls to its own tile; a plain
        // focus scroll runs only when none is pending.
        if (!CheckUnlockSequence())
            StartCoroutine(FocusingOnTile(FocusTile));
    }

    /// <summary>
    /// Order is event tiles, then fight cards, then the war games tile, counting only tiles whose
    /// own active flag is set.
    /// </summary>
    private List<ModeSelectPVETile> GetActiveTiles()
    {
        List<ModeSelectPVETile> tiles = new List<ModeSelectPVETile>();

        foreach (PVEEventTileScript tile in eventTiles)
        {
            if (tile.gameObject.activeSelf)
                tiles.Add(tile);
        }

        foreach (FightCardSelectTile tile in fcTiles)
        {
            if (tile.gameObject.activeSelf)
                tiles.Add(tile);
        }

        if (warGamesTile != null)
        {
            if (warGamesTile.gameObject.activeSelf)
                tiles.Add(warGamesTile);
        }

        return tiles;
    }

    /// <summary>
    /// Must run after WaitForUI, because positions read before layout would be wrong. It also
    /// recomputes the badges from the active event tiles, which is the only badge update LTE gets.
    /// </summary>
    private void PopulateTileFocusPositions()
    {
        tileFocusPositions.Clear();
        bool showStack_N = false, showStack_H = false;

        foreach (ModeSelectPVETile tile in GetActiveTiles())
        {
            RectTransform rectTransform = tile.transform as RectTransform;
            float focusPosition;
            // The tile pivot is converted into scroll rect local space; FocusingOnTile compares
            // this value with DenormalizeY of the scroll position.
            focusPosition = scrollRect.transform.InverseTransformPoint(rectTransform.position).y;
            tileFocusPositions.Add(tile, focusPosition);

            // Unseen stack counts
            PVEEventTileScript eventTile = tile as PVEEventTileScript;
            if(eventTile != null)
            {
                if (MisaFen.Singleton<PVEStackCountManager>.Instance.IsDifficultyUnseen(eventTile.tileData.League.BookID, 0))
                    showStack_N = true;
                if (MisaFen.Singleton<PVEStackCountManager>.Instance.IsDifficultyUnseen(eventTile.tileData.League.BookID, 1))
                    showStack_H = true;
            }
        }

        if (showStack_N)
        {
            stackSpawner_Normal.gameObject.SetActive(true);
            stackSpawner_Normal.SetCountString("!");
        }
        else
        {
            stackSpawner_Normal.gameObject.SetActive(false);
        }
        if (showStack_H)
        {
            stackSpawner_Hard.gameObject.SetActive(true);
            stackSpawner_Hard.SetCountString("!");
        }
        else
        {
            stackSpawner_Hard.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Waits until the first event tile is active in the hierarchy (the screen is actually shown),
    /// then one more frame before positions are read. It returns at once when the pool is empty.
    /// </summary>
    private IEnumerator WaitForUI()
    {
        if (eventTiles.Count == 0)
            yield break;

        while (!eventTiles[0].gameObject.activeInHierarchy)
            yield return null;

        yield return null;
    }
       
    /// <summary>
    /// For each book, takes the first league whose quest list at the selected difficulty is
    /// non-empty, and keeps it only if that league is on the Main quest line. A book whose first
    /// playable league is not Main adds nothing; later leagues are not tried. For example, at
    /// difficulty 1 with [A: no hard quests, B: hard quests, Main], B is listed.
    /// </summary>
    private List<LeagueData> GetFirstLeagueInEachBook()
    {
        List<LeagueData> firstLocallyAccessibleLeagues = new List<LeagueData>();

        int difficulty = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty;

        foreach (KeyValuePair<string, List<LeagueData>> pair in LeagueDataManager.BookDict)
        {
            if (pair.Value == null || pair.Value.Count < 1)
                continue;

            LeagueData firstChapter = null;
            foreach (LeagueData data in pair.Value)
            {
                if (data.QuestsWithDifficulty[difficulty].Count > 0)
                {
                    firstChapter = data;
                    break;
                }
            }

            if(firstChapter != null)
            {
                if (firstChapter.QuestLine == QuestLineEnum.Main)
                {
                    firstLocallyAccessibleLeagues.Add(firstChapter);
                }
            }

        }

        // Once the FTUE or the named tutorial step is done, the FTUE league is dropped; Remove
        // does nothing if it is not in the list.
        if (MisaFen.Singleton<TutorialController>.Instance.IsFTUEComplete() || MisaFen.Singleton<TutorialController>.Instance.IsTutorialComplete("Backstage4_Statement2"))
        {
            firstLocallyAccessibleLeagues.Remove(DataManager<LeagueDataManager, LeagueData>.Instance.GetData("League_FTUE"));
        }

        return firstLocallyAccessibleLeagues;
    }
    #endregion
    #region LTE

    /// <summary>
    /// SortLTE has to follow both populate calls because it sorts whichever children are active at
    /// that moment.
    /// </summary>
    private void PopulateLTE()
    {
        PopulateLTEPVE();
        PopulateFightCards();
        SortLTE();

        StartCoroutine(PopulateLTECoroutine());

        WPAnalyticsManager.Instance.TriggerInterstitialForLeanPlum("trigger.interstitial_events", string.Empty, string.Empty);
    }

    /// <summary>
    /// Difficulty toggles appear only while at least one event league is active.
    /// </summary>
    private void PopulateLTEPVE()
    {
        List<LeagueData> tles = DataManager<LeagueDataManager, LeagueData>.Instance.GetActiveEvents(true, true, new QuestLineEnum[] { QuestLineEnum.Event });
        if (tles.Count > 0)
        {
            PopulateDifficultySelect();
        }
        else
        {
            foreach (GameObject obj in difficultyGroupObj)
            {
                if (obj != null)
                    obj.SetActive(false);
            }
        }

        int count = 0;
        foreach (LeagueData league in tles)
        {
            PVEEventTileScript tile = GetTile(count++, eventTilePrefab, eventTiles);
            if (tile != null)
            {
                CircuitTileCell his_cctc = new CircuitTileCell();
                his_cctc.League = league;
                MisaFen.Singleton<MainMenuController>.Instance.GetStarProgress(his_cctc);
                his_cctc.Complete = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.IsLeagueCompleteAllDifficulties(league);
                tile.Populate(his_cctc);
            }
        }

        DeactivateTiles(count, eventTiles);
    }

    /// <summary>
    /// Unlike PVE, no unlock sequence is checked here; it always focuses.
    /// </summary>
    private IEnumerator PopulateLTECoroutine()
    {
        yield return StartCoroutine(WaitForUI());
        PopulateTileFocusPositions();
        StartCoroutine(FocusingOnTile(FocusTile));
    }

    /// <summary>
    /// Does nothing unless the faction wars flag is set. It creates the single tile on first use,
    /// then shows the current feud, falls back to the previous one, and hides the tile when neither
    /// exists.
    /// </summary>
    private void PopulateFactionFeud()
    {
        if (!MisaFen.Singleton<UIManager>.Instance.FactionWars_r14_Active)
            return;

        if (warGamesTile == null)
        {
            warGamesTile = scrollContent.InstantiateAsChild(warGamesTilePrefab).GetComponent<WarGamesTileScript>();
            warGamesTile.OnClickEvent += OnClickTile;
        }

        if (FactionFeudManager.Instance.curFactionFeud != null)
        {
            warGamesTile.gameObject.SetActive(true);
            warGamesTile.Populate(FactionFeudManager.Instance.curFactionFeud);
        }
        else if (FactionFeudManager.Instance.prevFactionFeud != null)
        {
            warGamesTile.gameObject.SetActive(true);
            warGamesTile.Populate(FactionFeudManager.Instance.prevFactionFeud);
        }
        else
            warGamesTile.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Daily leagues are skipped without using a pool slot, so count equals the number of shown
    /// fight cards. Each card is initialised and refreshed before its tile is filled.
    /// </summary>
    public void PopulateFightCards()
    {
        int count = 0;
        foreach (FightCard fightCard in FightCardManager.Instance.GetCurrentFightCards())
        {
            if (fightCard.League.DailyLeague)
                continue;

            FightCardSelectTile tile = GetTile(count++, FCTilePrefab, fcTiles);
            if (tile)
            {
                fightCard.Init();
                fightCard.RefreshJoinState();
                fightCard.RefreshWrestlerList();

                tile.Populate(fightCard);
                // Removing before adding keeps exactly one subscription on tiles reused across
                // calls.
                tile.endCallback -= OnFightCardEnd;
                tile.endCallback += OnFightCardEnd;
            }
        }

        DeactivateTiles(count, fcTiles);
    }

    /// <summary>
    /// Hides the ended tile right away, then rebuilds the fight card list from the manager's
    /// current cards.
    /// </summary>
    private void OnFightCardEnd(FightCardSelectTile tile)
    {
        tile.gameObject.SetActive(false);
        PopulateFightCards();
    }

    /// <summary>
    /// Orders the active children by league priority, ascending. On equal priority an event tile
    /// (type 0) goes before a fight card (type 1). For example, event p2, fight card p2 and event
    /// p1 become event p1, event p2, fight card p2.
    /// </summary>
    private void SortLTE()
    {
        List<ModeSelectPVETile> tiles = new List<ModeSelectPVETile>();

        foreach (Transform tr in scrollContent)
        {
            if (!tr.gameObject.activeSelf)
                continue;
            tiles.Add(tr.GetComponent<ModeSelectPVETile>());
        }

        tiles.Sort((t1, t2) =>
        {
            if (t1 is WarGamesTileScript) return 0;
            else if (t2 is WarGamesTileScript) return 1;

            int p1 = 0, p2 = 0;
            int t1Type = 0, t2Type = 0;

            if (t1 is FightCardSelectTile)
            {
                p1 = (t1 as FightCardSelectTile).currentFightCard.League.Priority;
                t1Type = 1;
            }
            else if (t1 is PVEEventTileScript)
            {
                p1 = (t1 as PVEEventTileScript).tileData.League.Priority;
                t1Type = 0;
            }

            if (t2 is FightCardSelectTile)
            {
                p2 = (t2 as FightCardSelectTile).currentFightCard.League.Priority;
                t2Type = 1;
            }
            else if (t2 is PVEEventTileScript)
            {
                p2 = (t2 as PVEEventTileScript).tileData.League.Priority;
                t2Type = 0;
            }

            if (p1 != p2)
                return p1.CompareTo(p2);

            return t1Type.CompareTo(t2Type);
        });

        // Detaching first makes each re-add land as the last child, so reattaching in sorted order
        // leaves the siblings in sorted order for the layout.
        foreach (ModeSelectPVETile tile in tiles)
        {
            tile.transform.parent = null;
            tile.transform.parent = scrollContent;
        }
    }
    #endregion

    /// <summary>
    /// Waits while the dark panel is shown, moves the focus, collapses the previous event tile if
    /// it is expanded, and expands the new one. After one frame it tweens the scroll from the
    /// current position to the recorded position. A tile with no recorded position is not scrolled
    /// to.
    /// </summary>
    private IEnumerator FocusingOnTile(ModeSelectPVETile focusTile)
    {
        if (focusTile == null)
            yield break;

        while (MisaFen.Singleton<ICWaitIndicator>.Instance.ShownDarkPanel) yield return null;

        ModeSelectPVETile prevFocusTile = FocusTile;
        FocusTile = focusTile;

        // collapse prev tile
        // Populate function puts tiles back into pool so we check for null
        if (prevFocusTile != null && prevFocusTile != focusTile)
        {
            PVEEventTileScript prevEventTile = prevFocusTile as PVEEventTileScript;
            if (prevEventTile != null && prevEventTile.IsExpanded)
                prevEventTile.SetExpandCollapse(false);
        }

        // expand curr tile
        PVEEventTileScript focusEventTile = focusTile as PVEEventTileScript;
        if (focusEventTile != null && !focusEventTile.IsExpanded)
            focusEventTile.SetExpandCollapse(true);

        yield return null;

        // Converts the normalised scroll value into the same space as tileFocusPositions, so from
        // and to can be compared.
        float from = DenormalizeY(scrollRect.verticalNormalizedPosition);
        float to = 0;

        if (tileFocusPositions.TryGetValue(focusTile, out to))
        {
            if (from != to)
            {
                Hashtable htable = iTween.Hash("from", from, "to", to, "time", autoScrollDuration,
                                            "onupdate", "TweenScrollRectPosition", "easeType", autoScrollType);

                // iTween calls TweenScrollRectPosition by name each update; the wait uses real
                // time, so it matches the tween even when the time scale changes.
                iTween.ValueTo(base.gameObject, htable);
                yield return new WaitForSecondsRealtime(autoScrollDuration);
            }
        }

        // Returning only after the expand tween ends lets the unlock sequences start their own
        // tweens on a settled tile.
        while (focusEventTile != null && focusEventTile.IsTweening)
            yield return null;
    }

    /// <summary>
    /// Called by name through iTween's "onupdate", so renaming it stops the scroll tween.
    /// </summary>
    private void TweenScrollRectPosition(float value)
    {
        scrollRect.verticalNormalizedPosition = NormalizeY(value);
    }

    /// <summary>
    /// The scrollable distance: content height minus viewport height.
    /// </summary>
    private float GetYMax()
    {
        RectTransform contentRt = scrollContent as RectTransform;
        RectTransform viewportRt = scrollRect.viewport;

        return contentRt.GetSize().y - viewportRt.GetSize().y;
    }

    /// <summary>
    /// Maps y in [-yMax, 0] onto [0, 1], clamped. With yMax 1000, y -1000 gives 0, -250 gives 0.75,
    /// and 0 gives 1.
    /// </summary>
    private float NormalizeY(float y)
    {
        float yMax = GetYMax();
        return Mathf.Clamp((yMax + y) / yMax, 0, 1);
    }

    /// <summary>
    /// The inverse of NormalizeY, without clamping: with yMax 1000, 0.75 gives -250 and 0 gives
    /// -1000.
    /// </summary>
    private float DenormalizeY(float y)
    {
        float yMax = GetYMax();
        return y * yMax - yMax;
    }

    #region Unlock sequence

    /// <summary>
    /// Set through the public setters before the screen populates; each one is cleared when its
    /// sequence starts, so it plays once.
    /// </summary>
    private string unlockBookId, unlockLeagueId, unlockDifficultyLeagueId;
    private int unlockDifficulty;

    public void SetBookUnlockSequence(string bookId)
    {
        unlockBookId = bookId;
    }

    public void SetLeagueUnlockSequence(string leagueId)
    {
        unlockLeagueId = leagueId;
    }

    public void SetDifficultyUnlockSequence(string leagueId, int difficulty)
    {
        unlockDifficultyLeagueId = leagueId;
        unlockDifficulty = difficulty;
    }

    /// <summary>
    /// Checks difficulty, then book, then league, starts the first one pending and returns true.
    /// Only the difficulty sequence calls this again when it ends. So a pending difficulty and book
    /// both play now, but a league pending next to a book waits for the next PVE populate.
    /// </summary>
    private bool CheckUnlockSequence()
    {
        if (!string.IsNullOrEmpty(unlockDifficultyLeagueId))
        {
            StartCoroutine(LeagueDifficultyUnlockSequence(unlockDifficultyLeagueId, unlockDifficulty));
            unlockDifficultyLeagueId = null;
            unlockDifficulty = -1;
            return true;
        }
        else if (!string.IsNullOrEmpty(unlockBookId))
        {
            StartCoroutine(BookUnlockSequence(unlockBookId));
            unlockBookId = null;
            return true;
        }
        else if (!string.IsNullOrEmpty(unlockLeagueId))
        {
            StartCoroutine(LeagueUnlockSequence(unlockLeagueId));
            unlockLeagueId = null;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Scrolls to the tile, waits for intro tweens, polls the flag set by the tween callback, and
    /// then expands the tile. If no tile matches, nothing happens.
    /// </summary>
    IEnumerator BookUnlockSequence(string bookId)
    {
        PVEEventTileScript unlockTile = GetEventTile(bookId);
        if (unlockTile != null)
        {
            yield return StartCoroutine(FocusingOnTile(unlockTile));
            while (IntroTween.AnyTweenPlaying()) yield return null;

            bool isFinished = false;
            unlockTile.PlayUnlockTween(() => { isFinished = true; });

            while (!isFinished)
                yield return null;

            unlockTile.SetExpandCollapse(true);
        }
    }

    /// <summary>
    /// Same pattern as the book sequence, but it plays the chapter tween for the given league and
    /// leaves the expand state unchanged.
    /// </summary>
    IEnumerator LeagueUnlockSequence(string leagueId)
    {
        PVEEventTileScript unlockTile = GetEventTile(leagueId);
        if (unlockTile != null)
        {
            yield return StartCoroutine(FocusingOnTile(unlockTile));
            while (IntroTween.AnyTweenPlaying()) yield return null;

            bool isFinished = false;
            unlockTile.PlayChapterUnlockTween(leagueId, () => { isFinished = true; });

            while (!isFinished)
                yield return null;
        }

        yield return null;
    }

    /// <summary>
    /// Plays the hard chapter unlock and then chains any remaining pending sequence, whether or not
    /// a tile was found.
    /// </summary>
    IEnumerator LeagueDifficultyUnlockSequence(string leagueId, int difficulty)
    {
        PVEEventTileScript unlockTile = GetEventTile(leagueId);
        if (unlockTile != null)
        {
            yield return StartCoroutine(FocusingOnTile(unlockTile));
            while (IntroTween.AnyTweenPlaying()) yield return null;

            bool isFinished = false;
            unlockTile.PlayChapterUnlockHardTween(leagueId, () => { isFinished = true; });

            while (!isFinished)
                yield return null;
        }else
            yield return null;
        // Is there any unlock sequence left?
        CheckUnlockSequence();
        yield return null;
    }
    #endregion

    /// <summary>
    /// If this screen exists, its focus is set to the league, so coming back scrolls to it. The
    /// cylinder map screen is then queued with the menu type, league and difficulty.
    /// </summary>
    public static void ProceedToCylinderMap(LeagueData _league, MenuType mode, int _difficulty)
    {
        ModeSelectPVEController controller = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<ModeSelectPVEController>();
        if (controller != null)
        {
            // Focus on this chapter
            if (_league != null)
                controller.FocusLeague = _league;           
        }

        ScreenInfo info = new ScreenInfo();
        info.Add("MenuType", MenuType.PVECylinderMap);
        info.Add("League", _league);
        info.Add("Difficulty", _difficulty);
        MisaFen.Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_cylinder"), info);
    }

    /// <summary>
    /// Returns true as soon as a matching tile is found and the focus scroll has started; it does
    /// not wait for the scroll to finish.
    /// </summary>
    public bool CenteringPanel(string _id)
    {
        PVEEventTileScript eventTile = GetEventTile(_id);

        if (eventTile != null)
        {
            // make the parent tile focus first
            StartCoroutine(FocusingOnTile(eventTile));

            return true;
        }

        return false;
    }

    /// <summary>
    /// Triggers the click on the first pooled fight card tile whose league ID matches.
    /// </summary>
    public bool EnterFightCard(string leagueID)
    {
        foreach (FightCardSelectTile tile in fcTiles)
        {
            if (tile.currentFightCard.League.ID == leagueID)
            {
                tile.OnClick();
                return true;
            }
        }

        return false;
    }

    #region Culling
    /// <summary>
    /// posY is the distance scrolled down from the top (0 to yMax), and nextPosY is the viewport's
    /// bottom edge. Each tile spans from the previous tile's end to the next tile's negated local
    /// Y; the last tile's end is MaxValue. The loop stops at the first inactive tile, because
    /// active tiles form a prefix of the pool. For example, with posY 300 and viewport 500, a tile
    /// spanning 0–200 is culled, a tile spanning 200–600 is shown, and a tile starting at 900 is
    /// culled along with every tile after it.
    /// </summary>
    public void OnScrollRectValueChanged(Vector2 value)
    {
        if (mode != Mode.PVE)
            return;

        float posY = -1 * DenormalizeY(scrollRect.verticalNormalizedPosition);
        float nextPosY = posY + scrollRect.viewport.GetSize().y;
        float lastPosY = 0;
        float currPosY = 0;

        for (int i = 0; i < eventTiles.Count; i++)
        {
            PVEEventTileScript tile = eventTiles[i];

            //if any gameObject deactivated, it means its siblings don't have to be showed
            if (!tile.gameObject.activeSelf)
                break;

            lastPosY = currPosY;

            if (i + 1 >= eventTiles.Count)
            {
                currPosY = float.MaxValue;
            }
            else
            {
                currPosY = -scrollRect.transform.InverseTransformPoint(eventTiles[i + 1].transform.position).y;
            }

            if (nextPosY < lastPosY)
            {
                // all remaining tile cull
                for (int j = i; j < eventTiles.Count; j++)
                    eventTiles[j].Cull = true;
                break;
            }

            if (posY >= currPosY)
            {
                tile.Cull = true;
                continue;
            }

            tile.Cull = false;
        }
    }
    #endregion
}
