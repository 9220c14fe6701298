/*
 * Runs the PVE circuit selection screen. On push it reads the menu mode, builds one
 * CircuitTileCell per league for that mode and hands the cells to the scroller, which calls
 * PopulateCircuitTile to fill each visible tile. Each focus resets the selection state and
 * refreshes star and quest counts. It then either plays a book unlock or complete animation, armed
 * earlier through SetBookUnlockSequence or SetBookCompleteSequence, or centres the last selected
 * league. Selecting a tile sets mIsSelectedCircuit, which blocks further selection and back
 * navigation until the next OnFocus. A locked but active limited-time league triggers a progress
 * refresh whose callback repopulates the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MisaFen;

/// <summary>
/// Controller for PVE circuit select screen
/// </summary>
public class PVECircuitSelectController : UIScreen
{
    #region PVE Button Controller

    [Header("PVE Circuit Select Controller")]

    public ScrollerController Scroller;
    /// <summary>
    /// SelectActiated is reset to false on every focus and at the start of every Populate.
    /// </summary>
    public bool SelectActiated = false;

    #endregion

    #region Private Variables

    /// <summary>
    /// Armed by SetBookUnlockSequence or SetBookCompleteSequence and read on the next OnFocus;
    /// BookUnlockSequence clears both, so the animation plays once, and the unlock flag wins if
    /// both are set.
    /// </summary>
    bool mBookUnlockSequence = false;
    bool mBookCompleteSequence = false;
    /// <summary>
    /// Cell matched to mUnlockBookID by StartBookUnlockSequence; both coroutines use its league to
    /// find the tile view.
    /// </summary>
    private CircuitTileCell mBookToUnlock;
    /// <summary>
    /// BookID, or plain league ID for leagues without one, of the tile whose sequence should play.
    /// </summary>
    string mUnlockBookID = string.Empty;

    /// <summary>
    /// Read from the "mode" entry of the push info; Populate, SelectCircuitTile and SkipToMap all
    /// branch on it.
    /// </summary>
    private MenuType currentMode;

    /// <summary>
    /// Cleared and rebuilt by each Populate; its order is the order of the data given to the
    /// scroller.
    /// </summary>
    private List<CircuitTileCell> mCircuitCellList = new List<CircuitTileCell>();
    /// <summary>
    /// Set by SelectCircuitTile and OnClickBack and cleared only in OnFocus; while true, tile
    /// selection and back are ignored.
    /// </summary>
    private bool mIsSelectedCircuit = false;

    /// <summary>
    /// Inspector value of hideOnFocusLost captured in Setup so OnFocus can restore it on each
    /// visit.
    /// </summary>
    private bool mDefaultHideOnFocusLost;

    #endregion

    #region Public Variables

    /// <summary>
    /// Counts completed progress refreshes; once above zero CheckLimitedTimeEvent sends no more
    /// requests, so the callback's Populate cannot start another refresh. Nothing shown resets it.
    /// </summary>
    private int Refresh_Retry_Count = 0;
    #endregion

    #region Public Functions

    public MenuType GetCurrentBattleMode()
    {
        return currentMode;
    }

    #endregion

    #region UIScreen Functions

    public override void Setup()
    {
        mDefaultHideOnFocusLost = hideOnFocusLost;
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
		// The mode must be read before MenuShowFunc, because Populate chooses the league list from
		// it.
		currentMode = info.Get<MenuType>("mode");
        // Populates and centres on the league remembered from the last selection, consuming that
        // ID.
        MenuShowFunc();

        return base.PushRoutine(info);
    }

    /// <summary>
    /// First phase of focus, before the screen is tweened
    /// </summary>
    public override void OnFocus()
    {
        base.OnFocus();

        hideOnFocusLost = mDefaultHideOnFocusLost;

        if (Singleton<TopMenuController>.HasInstance)
        {
            Singleton<TopMenuController>.Instance.UpdateTopIconSprite(MenuType.FightModal);
        }

        // Clearing these lets a tile be selected and back be used again after an earlier
        // selection.
        SelectActiated = false;
        mIsSelectedCircuit = false;

        // Scrolling is re-enabled only outside tutorials; PostTween turns it off for three
        // specific tutorial steps.
        if (Singleton<PlayerInfoScript>.Instance.StateData.ActiveTutorialState == null)
        {
            UnityEngine.UI.ScrollRect sr = Scroller.myScroller.GetComponent<UnityEngine.UI.ScrollRect>();
            if (sr != null)
                sr.enabled = true;
        }

        // Recomputes stars for every cell, since progress may have changed while another screen
        // was on top.
        foreach (CircuitTileCell CTC in mCircuitCellList)
        {
            Singleton<MainMenuController>.Instance.GetStarProgress(CTC);
        }
        // Only tiles that currently have live views get their new-quest counts refreshed here.
        GameObject[] activeObjects = Scroller.GetActiveCells();
        foreach (GameObject active in activeObjects)
        {
            CircuitTileScript script = active.GetComponent<CircuitTileScript>();
            script.UpdateNewQuestStackCount();
        }

        // A pending unlock or complete animation takes precedence over centring on the last
        // selected league.
        if (mBookUnlockSequence || mBookCompleteSequence)
        {
            StartBookUnlockSequence();
        }
        else
        {
            if (FocusLeague != null)
            {
                // Book leagues are listed under their BookID, so that is the ID GetCircuitCell has
                // to match.
                string LeagueTileToFocus = FocusLeague.ID;
                if (FocusLeague.IsBook)
                {
                    LeagueTileToFocus = FocusLeague.BookID;
                }

                CenteringPanel(LeagueTileToFocus);
            }
        }

        CheckLimitedTimeEvent();
    }

    void CheckLimitedTimeEvent()
    {
        // Runs only before the first refresh completes; one RefreshPVEProgress request is sent per
        // matching cell, so two such leagues send two requests.
        if (Refresh_Retry_Count <= 0)
        {
            foreach (CircuitTileCell CCT in mCircuitCellList)
            {
                // A league qualifies when it is limited-time, currently active and not yet
                // unlocked for the player.
                if (CCT.League.LimitedTimeLeague && CCT.League.Active && !CCT.Unlocked)
                {
                    Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.RefreshPVEProgress(new MessageCallback(RefreshPVEProgressCallbackWithScreenRefresh));
                }
            }
        }
    }

    void RefreshPVEProgressCallbackWithScreenRefresh(bool success, Dictionary<string, object> dict)
    {
        // Incrementing before Populate matters: Populate ends in CheckLimitedTimeEvent, which now
        // returns without a new request. The success flag is not checked.
        Refresh_Retry_Count++;
        Populate();
    }

    /// <summary>
    /// OnFocus tween has completed
    /// </summary>
    public override void PostTween()
    {
        if (Singleton<PlayerInfoScript>.Instance.StateData.ActiveTutorialState != null)
        {
            string ftueSate = Singleton<PlayerInfoScript>.Instance.StateData.ActiveTutorialState.ID;
            // For these three tutorial steps, input is released only once the screen has finished
            // tweening in.
            if (ftueSate == "Backstage1_TapToTheCircuitSelect" ||
                ftueSate == "Backstage2_TapToTheCircuitSelect" ||
                ftueSate == "Backstage4_TapToTheCircuitSelect")
            {
                if (InputLock.IsLocked(false))
                {
                    InputLock.Unlock();
                }
            }

            if (ftueSate == "Backstage1_TapToTheCircuitSelect" ||
                ftueSate == "Backstage2_TapToTheCircuitSelect" ||
                ftueSate == "Backstage4_TapToTheCircuitSelect")
            {
                // Scrolling is turned off during these steps; OnFocus turns it back on only when
                // no tutorial is active.
                UnityEngine.UI.ScrollRect sr = Scroller.myScroller.GetComponent<UnityEngine.UI.ScrollRect>();
                if (sr != null)
                    sr.enabled = false;
            }
        }
    }

    public override void Back()
    {
        if (mIsSelectedCircuit == false)
        {
            // The flag is set before base.Back so the bottom menu sees it during the transition.
            Singleton<BottomMenuController>.Instance.OverrideCurrentFocusedMenuForTopIcon = true;
            base.Back();
        }
    }

    #endregion

    #region Button Functions

    /// <summary>
    /// Two passes, each stopping at the first match: the first matches Book cells by BookID and
    /// other cells by league ID; the second catches any cell whose league IsBook with that BookID.
    /// Returns null when nothing matches.
    /// </summary>
    public CircuitTileCell GetCircuitCell(string _id)
    {
        CircuitTileCell circuitTileCell = null;
        foreach (CircuitTileCell cell in mCircuitCellList)
        {
            if (cell.Book)
            {
                if (cell.League.BookID == _id)
                    circuitTileCell = cell;
            }
            else
            {
                if (cell.League.ID == _id)
                    circuitTileCell = cell;
            }

            if (circuitTileCell != null)
                break;
        }

        if (circuitTileCell == null)
        {
            foreach (CircuitTileCell cell in mCircuitCellList)
            {
                if ((cell.League.IsBook) && (cell.League.BookID == _id))
                    circuitTileCell = cell;

                if (circuitTileCell != null)
                    break;
            }
        }
        return circuitTileCell;
    }

    private CircuitTileScript GetCircuitTileObject(string _id)
    {
        // Null until the scroller has built its container, in which case no tile can be found.
        GameObject rootContainer = Scroller.GetContainerRoot;
        if (rootContainer == null)
        {
            return null;
        }

        // The true argument includes inactive tiles, so a hidden view can match;
        // BookUnlockSequence waits for activeInHierarchy separately.
        CircuitTileScript[] activeCircuitTile = rootContainer.GetComponentsInChildren<CircuitTileScript>(true);
        foreach (CircuitTileScript tileScript in activeCircuitTile)
        {
            // Each tile is matched through every difficulty entry of its progress info, by BookID
            // when the league has one and otherwise by league ID; the first matching tile in
            // hierarchy order is returned.
            if (tileScript.Cell.ProgressInfo != null)
            {
                foreach (var kvp in tileScript.Cell.ProgressInfo)
                {
                    if (!string.IsNullOrEmpty(kvp.Value.League.BookID))
                    {
                        if (kvp.Value.League.BookID == _id)
                        {
                            return tileScript;
                        }
                    }
                    else if (kvp.Value.League.ID == _id)
                    {
                        return tileScript;
                    }
                }
            }
        }

        return null;
    }

    public GameObject GetCircuitObject(string _leagueId)
    {
        CircuitTileScript circuitTileScript = GetCircuitTileObject(_leagueId);
        // Returns the tile's select button object, or null when either the tile or its button is
        // missing.
        if (circuitTileScript != null && circuitTileScript.SelectButton != null)
        {
            return circuitTileScript.SelectButton.gameObject;
        }

        return null;
    }

    public void SelectCircuitTile(CircuitTileCell cell)
    {
        // Ignores repeated taps; the flag stays set until the next OnFocus.
        if (mIsSelectedCircuit)
            return;

        mIsSelectedCircuit = true;

        if (cell.Book == false)
        {
            SkipToMap(cell);
        }
        else
        {
            // Book tiles only act in the two circuit modes; in any other mode nothing opens, yet
            // the league is still remembered below.
            switch (currentMode)
            {
                case MenuType.PVECircuitSelect:
                case MenuType.PVECircuitSelect_Missions:
                    {
                        List<LeagueData> leagueData = LeagueDataManager.GetLeagueListByBookID(cell.League.BookID);
                        int activeChapterCount = LeagueDataManager.GetActiveChapterCountInBook(leagueData);
                        // A book with zero or one active chapters skips the tour selection and
                        // goes straight to the map.
                        if (activeChapterCount < 2)
                        {
                            SkipToMap(cell);
                        }
                        else
                        {
                            ScreenInfo info = new ScreenInfo();
                            info.Add("Cell", cell);
                            info.Add("Book", leagueData);
                            info.Add("MenuType", MenuType.PVECylinderMap);
                            // The tour screen is queued rather than pushed at once and receives
                            // the cell, the book's league list and the map menu type.
                            Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_tour_select"), info);
                        }
                    }
                break;
            }
        }

        // Remembered so the next MenuShowFunc and OnFocus centre on this tile.
        SetLastSelectedLeague(cell.League);
    }

    private void SkipToMap(CircuitTileCell cell)
    {
        int currentDifficulty = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty;
        CircuitProgressInfo progressInfo = null;
        // ProgressInfo is keyed by the difficulty number as a string, for example "2".
        cell.ProgressInfo.TryGetValue(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty.ToString(), out progressInfo);

        // Falls back to difficulty 0 when the selected difficulty has no entry or is locked; e.g.
        // selected 2 with ProgressInfo["2"] locked gives 0.
        if (progressInfo == null || (progressInfo != null && progressInfo.Unlocked == false))
            currentDifficulty = 0;

        // The chosen difficulty is written to player data before ProceedToCylinderMap is called.
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetGameDifficulty(currentDifficulty);

        TourSelectController.ProceedToCylinderMap(cell.League, currentMode);
    }


    public bool CenteringPanel(string _id)
    {
        CircuitTileCell circuitTileCell = GetCircuitCell(_id);
        if (circuitTileCell != null)
        {
			Scroller.CenteringCell(circuitTileCell);
            return true;
        }
        return false;
    }

    #endregion

    #region Sequence Functions

    //Unlock Map
    private void StartBookUnlockSequence()
    {
        // Scans every cell without breaking, so if several match, the last one is kept; leagues
        // with a BookID match on it, others on league ID. With no match nothing plays and both
        // flags stay set.
        bool isFind = false;

        foreach (CircuitTileCell cell in mCircuitCellList)
        {
            if (string.IsNullOrEmpty(cell.League.BookID) == false)
            {
                if (cell.League.BookID == mUnlockBookID)
                {
                    isFind = true;
                    mBookToUnlock = cell;
                }
            }
            else
            {
                if (cell.League.ID == mUnlockBookID)
                {
                    isFind = true;
                    mBookToUnlock = cell;
                }
            }
        }

        if (isFind == true)
        {
            // Centring first moves the tile into view so the coroutine's per-frame lookup can find
            // its view.
            CenteringPanel(mUnlockBookID);
            StartCoroutine(BookUnlockSequence());
        }
    }

    IEnumerator BookUnlockSequence()
    {
        // Input stays locked from here until the tile reports UNLOCKING as false.
        InputLock.Lock();

        // The first lookup uses League.ID; the polls after it, one per frame, use BookID for Book
        // cells.
        CircuitTileScript circuitTileScript = GetCircuitTileObject(mBookToUnlock.League.ID);

        while (circuitTileScript == null)
        {
            yield return null;

            if (mBookToUnlock.Book)
                circuitTileScript = GetCircuitTileObject(mBookToUnlock.League.BookID);
            else
                circuitTileScript = GetCircuitTileObject(mBookToUnlock.League.ID);
        }

        //Wait until the tile is active in the hierarchy.
        while (circuitTileScript.gameObject.activeInHierarchy == false)
            yield return null;


        if (mBookUnlockSequence == true)
        {
            circuitTileScript.StartBookUnlockSequence();
        }
        else
        {
            circuitTileScript.StartBookCompleteSequence();
        }

        // Cleared before waiting so a focus during the animation does not start a second sequence.
        mBookUnlockSequence = mBookCompleteSequence = false;

        while (circuitTileScript.UNLOCKING == true)
            yield return null;

        InputLock.Unlock();
    }

    /// <summary>
    /// Same flow as BookUnlockSequence, but it always plays the unlock animation, skips the
    /// activeInHierarchy wait and leaves the sequence flags unchanged.
    /// </summary>
    IEnumerator LeagueCompleteSequence()
    {
        InputLock.Lock();

        CircuitTileScript circuitTileScript = GetCircuitTileObject(mBookToUnlock.League.ID);

        while (circuitTileScript == null)
        {
            yield return null;

            if (mBookToUnlock.Book)
                circuitTileScript = GetCircuitTileObject(mBookToUnlock.League.BookID);
            else
                circuitTileScript = GetCircuitTileObject(mBookToUnlock.League.ID);
        }

        circuitTileScript.StartBookUnlockSequence();

        while (circuitTileScript.UNLOCKING)
            yield return null;

        InputLock.Unlock();
    }

    #endregion

    #region MenuController Functions

    //Populate Circuit Tile Script.
    public void Populate(string _centering_league = null)
    {
        SelectActiated = false;
        mCircuitCellList.Clear();

        bool ftueComplete = Singleton<TutorialController>.Instance.IsFTUEComplete();

        List<LeagueData> settingList = new List<LeagueData>();
        switch(currentMode)
        {
            case MenuType.PVECircuitSelect:
            {
                // One tile per book: the first league of each book, and only when it belongs to
                // the main quest line; null or empty books are skipped.
                Dictionary<string, List<LeagueData>> bookDict = LeagueDataManager.BookDict;
                foreach (KeyValuePair<string, List<LeagueData>> kvp in bookDict)
                {
                    if (kvp.Value == null || kvp.Value.Count < 1)
                        continue;
                    if (kvp.Value[0].QuestLine == QuestLineEnum.Main)
                        settingList.Add(kvp.Value[0]);
                }

                // Once the FTUE or the Backstage4_Statement2 step is done, the FTUE league tile is
                // dropped and League_NXT is unlocked at difficulty 0 if it is not already.
                if (ftueComplete || Singleton<TutorialController>.Instance.IsTutorialComplete("Backstage4_Statement2"))
                {
                    settingList.Remove(LeagueDataManager.Instance.GetData("League_FTUE"));

                    if (!Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.IsLeagueUnlocked(0, "League_NXT"))
                    {
                        Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.AddUnlockedLeague(0, "League_NXT");
                    }
                }
            }
            break;

            case MenuType.PVECircuitSelect_Missions:
            {
                // Add daily leagues
                settingList = LeagueDataManager.GetActiveLTEEvents(false);

                foreach(LeagueData League in settingList)
                {
                    if (League.DailyLeague)
                    {
                        //reload league quests
                        League.QuestsWithDifficulty = null;

                        // For each difficulty, every battle node in the league's map template has
                        // its quest looked up; nodes with no quest get it, and the league records
                        // it for that difficulty. Difficulties without a map ID or map are
                        // skipped.
                        for (int i = 0; i < MiscParams.DifficultyTypeCount; i++)
                        {
                            string mapId = LeagueManager.Instance.GetLeagueMapTemplateID(League.ID, i);

                            if (!string.IsNullOrEmpty(mapId))
                            {
                                MapNodeTemplateData map = MapNodeTemplateDataManager.Instance.GetData(mapId);
                                if (map != null)
                                {
                                    foreach (KeyValuePair<string, MapNodeClass> Node in map.MapNodesAssignDict)
                                    {
                                        if (Node.Value.NodeType == MapNodeClass.MapNodeType.Battle)
                                        {
                                            QuestData quest = QuestDataManager.Instance.GetDataWithDifficulty(Node.Value.qid, i);
                                            if (quest != null)
                                            {
                                                if (Node.Value.Quest == null)
                                                {
                                                    Node.Value.Quest = quest;
                                                }

                                                League.SetQuestData(i, quest);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Add Season events
                settingList = LeagueDataManager.GetActiveLTEEvents();
            }
            break;
        }

        foreach (LeagueData _data in settingList)
        {
            // Each cell gets the scroller fill callback, its star progress, and a Complete flag
            // that is true only when every difficulty is cleared.
            CircuitTileCell NewCell = new CircuitTileCell();
            NewCell.League = _data;
            NewCell.DataPopulateCallback = PopulateCircuitTile;

            Singleton<MainMenuController>.Instance.GetStarProgress(NewCell);

            NewCell.Complete = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.IsLeagueCompleteAllDifficulties(NewCell.League);

            mCircuitCellList.Add(NewCell);
        }

        // The data is set and the scroller reset before centring, so CenteringCell works on the
        // new list.
        Scroller.SetData(mCircuitCellList.ToArray());
        Scroller.Reset();

        if (string.IsNullOrEmpty(_centering_league) == false)
        {
            CenteringPanel(_centering_league);
        }
        
        // May send a refresh whose callback runs Populate one more time.
        CheckLimitedTimeEvent();
    }

    public void StartLeagueNotActiveSequence()
    {
        // Shows a league-ended popup; closing it refreshes PVE progress and then deep-links back
        // to the fight menu.
        string Title = LORNETIALocalization.Get("!!LEAGUE_END");
        string Body = LORNETIALocalization.Get("!!LEAGUE_END_BODY");

        Singleton<SimplePopupController>.Instance.ShowMessage(Title, Body, LeagueNotActiveSequenceCallback, SimplePopupController.PopupPriority.Normal, false);
    }

    void LeagueNotActiveSequenceCallback()
    {
        Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.RefreshPVEProgress(new MessageCallback(RefreshPVEProgressCallback));
    }

    void RefreshPVEProgressCallback(bool success, Dictionary<string, object> dict)
    {
        // Runs whether or not the refresh succeeded.
        LORNETIASingleton<SceneFlowManager>.Instance.SetDeepLinkJumpLocation(SceneFlowManager.ReturnLocation.FightMenu);
        Singleton<DeepLinkManager>.Instance.StartDeepLinkJump(false);
    }

    public void PopulateCircuitTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
        // Called by the scroller for each view; if _go is null or has no CircuitTileScript,
        // nothing happens.
        CircuitTileCell CTC = _data as CircuitTileCell;

        if (_go != null)
        {
            CircuitTileScript cTS = _go.GetComponent<CircuitTileScript>();

            if (cTS != null)
            {
                cTS.Populate(this, CTC);
            }
        }
    }

    //Focusing adapting CircuitTileScript
    public LeagueData FocusLeague = null;
    /// <summary>
    /// ID to centre on at the next MenuShowFunc, BookID for book leagues and league ID otherwise;
    /// FocusLeague keeps the LeagueData that OnFocus centres on.
    /// </summary>
    string mFocusLeague = null;
    public void SetLastSelectedLeague(LeagueData _l)
    {
        if (_l.IsBook)
            mFocusLeague = _l.BookID;
        else
            mFocusLeague = _l.ID;

        FocusLeague = _l;
    }

    public void MenuShowFunc()
    {
        Populate(mFocusLeague);
        // Cleared so centring on push happens once per selection; later focuses use FocusLeague
        // instead.
        mFocusLeague = null;
    }

    public void CloseOpenedLeagueTile()
    {
    }

    public void MenuHideFunc()
    {
        PVEQuestInfoTileScript pvEQuestInfoTileScript = Singleton<UIManager>.Instance.TryGetScreen<PVEQuestInfoTileScript>();
        if (pvEQuestInfoTileScript != null)
        {
            pvEQuestInfoTileScript.CloseEventInfo();
        }
    }

    #endregion

    #region OnClick Events

    public void OnClickBack()
    {
        // Back is ignored while a circuit is being opened.
        if(mIsSelectedCircuit == false)
        {
            Singleton<BottomMenuController>.Instance.OverrideCurrentFocusedMenuForTopIcon = true;
            CloseScreen();
        }

        // Set even after closing, so a second tap or a tile tap is ignored until the next OnFocus.
        mIsSelectedCircuit = true;
    }

    #endregion

    #region Custom Functions

    public void SetBookUnlockSequence(string _id)
    {
        // Consumed by the next OnFocus, which starts the animation if a matching cell exists.
        mBookUnlockSequence = true;
        mUnlockBookID = _id;
    }

    public void SetBookCompleteSequence(string _id)
    {
        mBookCompleteSequence = true;
        mUnlockBookID = _id;
    }

    public void LoadTexture(string path, UnityEngine.UI.RawImage image)
    {
        LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureResourceToRawImage(path, image, null, null, false, true, null);
    }

    #endregion
}
