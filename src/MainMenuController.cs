/*
 * Runs the home menu: Start waits for the UI manager, session and wait indicator, queues this
 * menu's prefab and subscribes to stack-count changes, and Update then drives everything else once
 * the session is ready and preloading is done. Update runs the return or deep-link jump once,
 * builds the event carousel after game notices arrive and purchasable grab bags have loaded,
 * rechecks tile expiry on a timer, and refreshes the sidebar buttons every frame. The carousel
 * keeps its live tiles in mAdTileScripts and its single auto-scroll coroutine in mAutoScroll;
 * auto-scroll, drag recovery and expiry cleanup all replace that coroutine. Cash-contract checks
 * chain server callbacks and end by firing a stored one-shot callback.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using ReturnLocation = MisaFen.SceneFlowManager.ReturnLocation;
using Multiplayer;
using CodeStage.AntiCheat.ObscuredTypes;
using LORNETIA;

/// <summary>
/// Instance comes from the Singleton base; OnDestroy overrides the base version and still calls it,
/// so the base cleanup keeps running.
/// </summary>
public class MainMenuController : Singleton<MainMenuController>
{

    public UITweenController HideTween;
    public UITweenController ShowTween;

    /// <summary>
    /// The same name is used to push the screen in Start and to test whether the top screen is this
    /// menu in CheckOnFocus, ProcessNoticesQueue and CanButtonClick, so all of these follow any
    /// change to it.
    /// </summary>
    public const string prefabName = "frontEnd_main_menu_root";

    /// <summary>
    /// Length in seconds of every animated slide, for both the timed auto-scroll and the snap back
    /// after a drag.
    /// </summary>
    public float mAdScrollSec = 1.0f;
    /// <summary>
    /// AdRecoverySequence waits until the scroll rect's velocity magnitude drops to this value
    /// before it snaps to a cell.
    /// </summary>
    public float mAdRecoveryMinVelocity = 10.0f;
    /// <summary>
    /// Seconds between automatic slides; AdRecoverySequence also subtracts the time already waited
    /// from it, so a drag does not restart the full wait.
    /// </summary>
    private float RegularAdCycleSec = 9.0f;
    /// <summary>
    /// Update adds frame time to checkEventElapsed and runs CheckEventAvailability once the total
    /// reaches this many seconds.
    /// </summary>
    private float checkEventInterval = 1.0f;
    /// <summary>
    /// RefreshEventCarouselPosition overwrites its CellSize, Spacing and object list from the
    /// serialized carousel values, and the scroll coroutines read its current index and call
    /// ResetPosition to wrap the loop.
    /// </summary>
    [SerializeField]
    private ScrollLoopController ScrollLoopHandler;

    /// <summary>
    /// Only the x component sets tile spacing and scroll distance; half of it is the x offset of
    /// the first tile.
    /// </summary>
    [SerializeField]
    private Vector2 CarouselCellSize;

    [SerializeField]
    private Vector2 CarouselSpacing;

    public GameObject mAdvertisementNodeRoot;
    public UnityEngine.UI.GridLayoutGroup mScrollGrid;
    public RectTransform mScrollRectTransform;
    public UnityEngine.UI.ScrollRect mScrollRect;

    public Transform DotRoot;
    public GameObject DotGameObject;
    private List<UnityEngine.UI.Button> mDotList = new List<UnityEngine.UI.Button>();

    // Member
    private bool mAdvertisementPopulated = false;
    /// <summary>
    /// Becomes true once, when PopulateIfReady runs, and is never reset by the code here.
    /// </summary>
    public bool isPopulated { get { return mPopulated; } }
    /// <summary>
    /// Set by RefreshEventCarouselPosition and cleared by ResetAdvertisementPopulated, which lets
    /// Update rebuild the carousel.
    /// </summary>
    public bool isAdvertisementPopulated { get { return mAdvertisementPopulated; } }

    /// <summary>
    /// Handle of the one coroutine allowed to move the carousel. Every starter stops the previous
    /// handle first, and AdScrollSequence stores its own successor here, so stopping this handle
    /// always ends the current chain.
    /// </summary>
    Coroutine mAutoScroll = null;

    public UnityEngine.UI.Button DailyRewardButton = null;
    public UnityEngine.UI.Button AllianceHelpButton = null;

    public UITweenController[] BGColorTweens;
    /// <summary>
    /// CheckOnFocus sets and clears the flag and keeps the enumerator so it can stop that exact
    /// coroutine; BGColorCycleCo also reads the flag at the top of each loop.
    /// </summary>
    bool BGColorIsAnimating = false;
    IEnumerator BGColorCoroutine;

    /// <summary>
    /// While true, PopulateIfReady defers the rank-up notice and ProcessNoticesQueue holds back all
    /// notices; GoToMapDirectlyAfterBattle sets it when no quickNav is given and ProcessMenuJump
    /// clears it first thing.
    /// </summary>
    public bool QuestMapDirectJumpInProcess = false;

    [Header("Sidebar Buttons")]
    public SidebarButton mailButton;
    public SidebarButton inventoryButton;
    public SidebarButton missionButton;
    public SidebarButton rewardsButton;
    public SidebarContractButton contractBagButton;
    public SidebarButton contractSaleButton;
    public SidebarRBEEventButton rbeButton;
    public SidebarBoostedButton boostedButton;

    public Transform sidebarLinkGrid;
    public GameObject sidebarButtonPrefab;
    public SidebarLinkButton sidebarLinkButton;
    /// <summary>
    /// Two separate lists fill the same grid: this one holds the Home non-offer links and the next
    /// one holds the Home2 targeted offers.
    /// </summary>
    private SidebarLinkButtonList linkButtonList = new SidebarLinkButtonList();
    private SidebarLinkButtonList targetedOfferButtonList = new SidebarLinkButtonList();

    public GameObject rewardsButtonBackGlow;
    public bool TestRevealContract = false;
    public bool TestFirstBonusFlow = false;
    public bool TestLastBonusFlow = false;

    /// <summary>
    /// Makes ProcessMenuJump run only once per component lifetime, on the first Update that passes
    /// the session and preload checks; ProcessNoticesQueue waits for it.
    /// </summary>
    bool mMenuJumpProcessed = false;
    bool mPopulated = false;

    /// <summary>
    /// Longest time, in real seconds, that GoToMapDirectlyAfterBattle waits for any top screen
    /// before it carries on without one.
    /// </summary>
    private const float GoToMapDirectlyAfterBattleForceEndDelay = 15f;
    /// <summary>
    /// Set by ProcessMenuJump for the Map_FTUE_Backstage2 return, then started and cleared by
    /// GoToMapDirectlyAfterBattle once its deep link has begun, so the block starts at most once.
    /// </summary>
    private string mFTUE_Block_To_Start_After_Deeplink = null;

    /// <summary>
    /// Inspector toggle; Update repopulates the carousel on the next frame and clears it again.
    /// </summary>
    public bool debugRefreshCarousel;

    /// <summary>
    /// Seconds waited so far in the current auto-scroll pause. With a 9 s cycle and a drag that
    /// ends after 4 s, AdRecoverySequence resumes with a 5 s wait.
    /// </summary>
    private float elapsedTime;
    /// <summary>
    /// Cached lazily from the advertisement root the first time a drag recovery runs.
    /// </summary>
    private UnityEngine.UI.GridLayoutGroup layout;

    #region Startup
    // -------------------------------------------------------------------------
    // Startup
    // -------------------------------------------------------------------------

    IEnumerator Start()
    {
        // Start is a coroutine; it checks once per frame until the UI manager exists, because the
        // push below needs it.
        while (!UIManager.HasInstance)
        {
            yield return null;
        }
        // Queues this menu's own prefab with no screen info.
        UIManager.Instance.QueuePush(prefabName, null);

        // Both singletons are needed below: the session for the ready check and the indicator to
        // cover the wait.
        while (SessionManager.Instance == null ||
            ICWaitIndicator.Instance == null)
        {
            yield return null;
        }

        SessionManager session_manager = SessionManager.Instance;
        // The wait indicator is shown only if the session is not ready yet, and hidden once it is.
        if (!session_manager.IsReady())
        {
            ICWaitIndicator.Instance.Show();
            while (!session_manager.IsReady())
            {
                yield return null;
            }
            ICWaitIndicator.Instance.Hide();
        }

        // The PvP tournament is fetched here only after FTUE is complete;
        // PopulateEventAdvertisement may fetch it again later.
        if (TutorialController.Instance.IsFTUEComplete())
            LiveEventAdvertisementTileScript.GetPvPTournamentEvent();

        // The mail handler listens to the combined mail-rewards and mail-messages flags cast to
        // int; OnDestroy has to pass the same value to unsubscribe.
        StackCountManager.Instance.SubscribeToChanged((int)(StackCountType.Stack_MailRewards | StackCountType.Stack_MailMessages), OnMailStackCountChanged);
        StackCountManager.Instance.SubscribeToChanged(StackCountType.Stack_Inventory, OnInventoryStackCountChanged);
        
        // The daily gacha handler only zeroes a timer, so UpdateDailyGacha rebuilds the rewards
        // button on the next frame.
        StackCountManager.Instance.SubscribeToChanged(StackCountType.Stack_DailyGacha, OnDailyGachaStackCountChanged);

        // Playlist 0 is started only when another playlist is current, so music that is already
        // playing is not restarted.
        if (LORNETIAMusicController.Instance.GetCurrentPlayListIndex() != 0)
        {
            LORNETIAMusicController.Instance.StartPlayListMusic(0, true);
        }

        WPAnalyticsManager.Instance.SetProperty("marketing", true);

        // Clears the carousel-populated state and rebuilds the sidebar link buttons before the
        // first populated Update.
        UpdateOffers(true);
        UpdateRBE();

        // With contracts off, both contract buttons are hidden; otherwise Start stays suspended
        // until the player's CashContract exists and only then sets the bag button state.
        if (!UIManager.Instance.HCContracts_Active)
        {
            if (contractBagButton.ButtonParent != null)
                contractBagButton.ButtonParent.SetActive(false);
            if (contractSaleButton.ButtonParent != null)
                contractSaleButton.ButtonParent.SetActive(false);
        }
        else
        {
            while (PlayerInfoScript.Instance.SaveData.PlayerData.CashContract == null)
                yield return null;

            contractBagButton.SwitchContractButtonState(false, true);
        }
    }

    /// <summary>
    /// Unsubscribing is skipped when the stack manager has no instance, for example when it was
    /// torn down first.
    /// </summary>
    protected override void OnDestroy()
    {
        if (StackCountManager.HasInstance)
        {
            StackCountManager.Instance.UnsubscribeFromChanged((int)(StackCountType.Stack_MailRewards | StackCountType.Stack_MailMessages), OnMailStackCountChanged);
            StackCountManager.Instance.UnsubscribeFromChanged(StackCountType.Stack_Inventory, OnInventoryStackCountChanged);
            StackCountManager.Instance.UnsubscribeFromChanged(StackCountType.Stack_DailyGacha, OnDailyGachaStackCountChanged);
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Each stack handler passes the new count to SetStackCount and does nothing when its button is
    /// not assigned.
    /// </summary>
    void OnMailStackCountChanged( int count )
    {
        if (mailButton != null)
        {
            SetStackCount(mailButton, count);
        }
    }

    void OnMissionStackCountChanged( int count )
    {
        if (missionButton != null)
        {
            SetStackCount(missionButton, count);
        }
    }

    void OnInventoryStackCountChanged( int count )
    {
        if (inventoryButton != null)
        {
            SetStackCount(inventoryButton, count);
        }
    }

    /// <summary>
    /// Zeroing the countdown makes UpdateDailyGacha refresh the rewards button on the next Update.
    /// </summary>
    void OnDailyGachaStackCountChanged( int count )
    {
        timeTillUpdateDailyGacha = 0.0f;
    }
    #endregion

    /// <summary>
    /// Saves before fading; the scene load runs from the fade callback, so it begins only after the
    /// screen is black.
    /// </summary>
    public void LoadBattleScene()
    {
        PlayerInfoScript.Instance.SaveWP();
        ScreenFadeController.Instance.ShowBlackFade(LoadAfterFade, false);
    }

    void LoadAfterFade()
    {
        SceneFlowManager.Instance.LoadBattleScene();
    }

    /// <summary>
    /// Clears the direct-jump flag and any pending FTUE block first. During an incomplete FTUE it
    /// starts the first unfinished tutorial block. It then routes the player by where the last
    /// scene said to return.
    /// </summary>
    void ProcessMenuJump()
    {
        QuestMapDirectJumpInProcess = false;
        mFTUE_Block_To_Start_After_Deeplink = null;

        if (!TutorialController.Instance.IsFTUEComplete())
        {
            // The v2 path checks Meta1_v2 to Meta4_v2 in order and starts only the first
            // incomplete one; afterwards it removes at most one roster entry whose form ID is
            // FtueCharacter1.
            if (UIManager.Instance.FTUE_V2)
            {
                if (!TutorialController.Instance.IsBlockComplete("Meta1_v2"))
                {
                    TutorialController.Instance.StartTutorialBlock("Meta1_v2");
                }
                else if (!TutorialController.Instance.IsBlockComplete("Meta2_v2"))
                {
                    TutorialController.Instance.StartTutorialBlock("Meta2_v2");
                }
                else if (!TutorialController.Instance.IsBlockComplete("Meta3_v2"))
                {
                    TutorialController.Instance.StartTutorialBlock("Meta3_v2");
                }
                else if (!TutorialController.Instance.IsBlockComplete("Meta4_v2"))
                {
                    TutorialController.Instance.StartTutorialBlock("Meta4_v2");
                }

                WrestlerItem wrestlerData = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Find(o => o.Form.ID == MiscParams.FtueCharacter1);
                if (wrestlerData != null)
                {
                    PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Remove(wrestlerData);
                }
            }
            else
            {
                // testSequence4 ends true only if Backstage1 is done, Backstage1_2 is not, and
                // none of Backstage4, Fight4, Fight3, Backstage2 or Fight2 is complete. If Fight2
                // is complete, for example, Backstage1_2 is not restarted.
                bool testSequence4 = false;
                if (!TutorialController.Instance.IsBlockComplete("Backstage1"))
                {
                    TutorialController.Instance.StartTutorialBlock("Backstage1");
                }
                else if (!TutorialController.Instance.IsBlockComplete("Backstage1_2"))
                {
                    testSequence4 = true;
                    if (TutorialController.Instance.IsBlockComplete("Backstage4"))
                    {
                        testSequence4 = false;
                    }
                    else if (TutorialController.Instance.IsBlockComplete("Fight4"))
                    {
                        testSequence4 = false;
                    }
                    else if (TutorialController.Instance.IsBlockComplete("Fight3"))
                    {
                        testSequence4 = false;
                    }
                    else if (TutorialController.Instance.IsBlockComplete("Backstage2"))
                    {
                        testSequence4 = false;
                    }
                    else if (TutorialController.Instance.IsBlockComplete("Fight2"))
                    {
                        testSequence4 = false;
                    }

                    if (testSequence4)
                    {
                        TutorialController.Instance.StartTutorialBlock("Backstage1_2");
                    }
                }
            }
        }

        // During an incomplete legacy FTUE, a Map return becomes Map_FTUE_Backstage3 if Fight4 is
        // complete, else Map_FTUE_Backstage2 if Fight2 is; Fight4 is checked first because it is
        // the later step.
        ReturnLocation return_location = SceneFlowManager.Instance.GetReturnLocation();
        if (!TutorialController.Instance.IsFTUEComplete())
        {
            // In FTUE v2 the menu always deep-links to the furthest quest's league (empty ID when
            // it has none) and returns, skipping the switch and the dev name check below.
            if (UIManager.Instance.FTUE_V2)
            {
                QuestData q = PlayerInfoScript.Instance.SaveData.PVEProgressionData.FindFurthestQuest();
                DeepLinkManager.Instance.JumpToPvELeague(q.League == null ? string.Empty : q.League.ID, q.ID);
                DeepLinkManager.Instance.StartDeepLinkJump(true);
                return;
            }

            if (return_location == ReturnLocation.Map)
            {
                if (TutorialController.Instance.IsBlockComplete("Fight4"))
                {
                    return_location = ReturnLocation.Map_FTUE_Backstage3;
                }
                else if (TutorialController.Instance.IsBlockComplete("Fight2"))
                {
                    return_location = ReturnLocation.Map_FTUE_Backstage2;
                }
            }
        }

        // MainMenu, FactionFeud and unknown locations run any pending deep link; Pvp, PVEPrep, Map
        // and PvpPreMatch rebuild the screen stack up to the named prefab (empty for the prep
        // screens); the FTUE map cases resume tutorial blocks.
        switch (return_location)
        {
            case ReturnLocation.MainMenu:
                DeepLinkManager.Instance.StartDeepLinkJump(true);
                break;
            case ReturnLocation.Pvp:
                UIManager.Instance.RecoverPreviousScreens("frontEnd_pvp_hub");
                break;
            case ReturnLocation.FactionFeud:
                DeepLinkManager.Instance.StartDeepLinkJump(true);
                break;
            case ReturnLocation.PVEPrep:
                UIManager.Instance.RecoverPreviousScreens(string.Empty);
                break;
            case ReturnLocation.Map:
                UIManager.Instance.RecoverPreviousScreens("frontEnd_cylinder");
                break;
            case ReturnLocation.Map_FTUE_Backstage2:
                {
                    mFTUE_Block_To_Start_After_Deeplink = "Backstage2";
                    StartCoroutine(GoToMapDirectlyAfterBattle());
                }
                break;
            // Backstage3_Gacha is started only when Backstage3_r6 is not already active.
            case ReturnLocation.Map_FTUE_Backstage3:
                if( !TutorialController.Instance.IsBlockActive("Backstage3_r6" ) )
                    TutorialController.Instance.StartTutorialIfPrevStateComplete("Backstage3_Gacha");
                break;
            case ReturnLocation.Map_FTUE_Backstage4:
                // Backstage4_StartWait is skipped when Backstage4 is already complete or running.
                if (!TutorialController.Instance.IsBlockComplete("Backstage4") && !TutorialController.Instance.IsBlockActive("Backstage4"))
                    TutorialController.Instance.StartTutorialIfPrevStateComplete("Backstage4_StartWait");
                break;
            case ReturnLocation.PvpPreMatch:
                UIManager.Instance.RecoverPreviousScreens(string.Empty);
                break;
            default:
                DeepLinkManager.Instance.StartDeepLinkJump(true);
                break;
        }

        // With dev auto-skip on and no popup showing, a player whose name still equals their ID is
        // asked for a name again.
        if (UIManager.Instance.Dev_TutorialAutoSkip)
        {
            if (!SimplePopupController.Instance.IsActive)
            {
                WPPlayerData playerData = PlayerInfoScript.Instance.SaveData.PlayerData;
                if (playerData.ID == playerData.Name)
                {
                    TutorialController.Instance.ShowNameEntryAgain();
                }
            }
        }
    }

    /// <summary>
    /// One-shot: Update calls it once game notices have arrived, and the flag set below keeps it
    /// from running twice.
    /// </summary>
    void PopulateIfReady()
    {
        if (mPopulated == true)
        {
            return;
        }

        mPopulated = true;

        //Refresh menu unlock status
        BottomMenuController.Instance.RefreshMenuUnlockStatus();
        
        // Progress of 0 or more enables the rewards button, the same test OnClickDailyReward uses.
        if (PlayerInfoScript.Instance.SaveData.PlayerData.DailyRewardNotificationProgress >= 0 && rewardsButton != null)
            rewardsButton.button.interactable = true;

        SessionManager.Instance.ReportTimeFromReadyToPopulate();

        WPAnalyticsManager.Instance.TriggerInterstitialForLeanPlum("trigger.interstitial_home");

        // While a direct jump to the map is running, the rank-up notice waits in a coroutine;
        // otherwise GameNoticeManager is asked straight away for a notice of
        // RankupRewardNoticeNode type.
        if (QuestMapDirectJumpInProcess)
        {
            StartCoroutine(RankupNotification_Process());
        }
        else
        {
            GameNoticeNode node = GameNoticeManager.ShowNoticeIfSameType(typeof(RankupRewardNoticeNode));
        }
    }

    /// <summary>
    /// Polls each frame until the direct map jump ends, then requests the same rank-up notice.
    /// </summary>
    IEnumerator RankupNotification_Process()
    {
        while (QuestMapDirectJumpInProcess)
        {
            yield return null;
        }

        GameNoticeNode node = GameNoticeManager.ShowNoticeIfSameType(typeof(RankupRewardNoticeNode));
    }

    /// <summary>
    /// Chooses one badge style per button: stackController first, then stackSpawner, and only when
    /// neither exists a plain stackObject with a text count plus effects. In that last style a
    /// count of 0 hides the badge, writes "0" and removes effects, while 3 shows the badge with "3"
    /// and creates effects.
    /// </summary>
    void SetStackCount( SidebarButton button, int _count )
    {
        if (button.stackSpawner != null || button.stackController != null)
        {
            if (button.stackController != null)
            {
                button.stackController.SetStackCount(_count);
            }
            else if (button.stackSpawner != null)
            {
                //SidebarSpawner's Fx is created multi per count and destroyed by itself. Don't call newly because coroutine count check.
                button.stackSpawner.SetCount(_count);
            }
        }
        else
        {
            if (button.stackObject != null)
            {
                if (_count < 1)
                {
                    button.stackObject.SetActive(false);

                    if (button.stackCount != null)
                        button.stackCount.text = _count.ToString();

                    button.DestroyFx();
                }
                else
                {
                    button.stackObject.SetActive(true);

                    if (button.stackCount != null)
                        button.stackCount.text = _count.ToString();
                }
            }

            // Runs whether or not stackObject exists, so effects follow the count even on buttons
            // without a badge object.
            if (_count > 0)
            {
                button.InstantiateFx();
            }
            else
            {
                button.DestroyFx();
            }
        }
    }

    #region Ads

    /// <summary>
    /// Shows a tips slideshow while it waits up to GoToMapDirectlyAfterBattleForceEndDelay real
    /// seconds for any top screen. It then deep-links to the quest's league and waits for the jump
    /// to finish. realtimeSinceStartup is used, so a changed time scale does not stretch the
    /// timeout.
    /// </summary>
    public IEnumerator GoToMapDirectlyAfterBattle(string quickNav = "", bool openPrepScreen = false)
    {
        float lastTime = Time.realtimeSinceStartup;
        WPAssetBundleDownloader.Instance.StartSlideShow(TipsType.Common);

        if (string.IsNullOrEmpty(quickNav))
        {
            QuestMapDirectJumpInProcess = true;
        }

        bool isTimedOut = false;
        lastTime = Time.realtimeSinceStartup;

        UIScreen screen = UIManager.Instance.TopScreen();

        // If no screen appears for 15 s the loop exits with isTimedOut set and the method
        // continues anyway.
        while (!isTimedOut &&
            screen == null)
        {
            isTimedOut = Time.realtimeSinceStartup - lastTime >= GoToMapDirectlyAfterBattleForceEndDelay;
            if (isTimedOut)
            {
                break;
            }

            yield return null;

            screen = UIManager.Instance.TopScreen();
        }

        string last_quest_id = PlayerInfoScript.Instance.SaveData.PVEProgressionData.LastActiveQuest;

        // A quickNav quest ID replaces the last active quest and resets difficulty to 0 before the
        // lookup, so the quest is resolved at difficulty 0.
        if (!string.IsNullOrEmpty(quickNav))
        {
            last_quest_id = quickNav;

            PlayerInfoScript.Instance.SaveData.PlayerData.SetGameDifficulty(0);
            PlayerInfoScript.Instance.SaveData.PlayerData.SelectedDifficulty = 0;
        }

        if (!string.IsNullOrEmpty(last_quest_id))
        {
            QuestData q = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty(last_quest_id, PlayerInfoScript.Instance.SaveData.PlayerData.GetGameDifficulty());
            if (q != null && q.League != null)
            {
                // Passes -1 and openPrepScreen through; the tutorial block below is started only
                // after StartDeepLinkJump, and the slideshow stays up until JumpActive turns
                // false.
                DeepLinkManager.Instance.JumpToPvELeague(q.League == null ? string.Empty : q.League.ID, last_quest_id, -1, openPrepScreen);
                DeepLinkManager.Instance.StartDeepLinkJump();


                if (!string.IsNullOrEmpty(mFTUE_Block_To_Start_After_Deeplink))
                {
                    TutorialController.Instance.StartTutorialBlock(mFTUE_Block_To_Start_After_Deeplink);
                    mFTUE_Block_To_Start_After_Deeplink = null;
                }

                while (DeepLinkManager.Instance.JumpActive)
                {
                    yield return null;
                }

                if (SlideShowController.HasInstance)
                {
                    SlideShowController.Instance.StopSlideShow();
                }

                yield break;
            }
        }
        
        // In case of fallback

        InputLock.ForceUnlock();
        // Reached when there is no quest ID, or the quest or its league cannot be found: input is
        // force-unlocked, the dark wait panel is hidden without touching the input lock, and the
        // slideshow is stopped.
        if (ICWaitIndicator.Instance.ShownDarkPanel)
        {
            ICWaitIndicator.Instance.HideDarkPanelWithoutInputlock();
        }

        if (SlideShowController.HasInstance)
        {
            SlideShowController.Instance.StopSlideShow();
        }
    }

    #endregion

    /// <summary>
    /// The coroutine runs on this menu, so it stops if this object is disabled or destroyed.
    /// </summary>
    public void StartUnlockSequenceFromMap(MenuType _menu)
    {
        StartCoroutine(GoBackToAboveScreenForUnlockSequence(_menu));
    }

    /// <summary>
    /// Waits until input is unlocked; only PVECircuitSelect is handled, by hiding the title bar and
    /// popping back to the PVE mode select screen.
    /// </summary>
    IEnumerator GoBackToAboveScreenForUnlockSequence(MenuType _menu)
    {
        while (InputLock.IsLocked(false))
            yield return null;

        if (_menu == MenuType.PVECircuitSelect)
        {
            TopMenuTitleBarController.Instance.HideTitleBar(true);
            UIManager.Instance.QueuePopToScreen<ModeSelectPVEController>();
        }
    }

    #region Ads

    /// <summary>
    /// Stops scripted scrolling so it does not fight the user's drag.
    /// </summary>
    public void OnBeginDrag()
    {
        if (null != mAutoScroll)
        {
            StopCoroutine(mAutoScroll);
        }
        mAutoScroll = null;
    }

    /// <summary>
    /// After a drag, the recovery coroutine snaps to the nearest cell and then resumes the
    /// remaining part of the interrupted pause.
    /// </summary>
    public void OnEndDrag()
    {
        if (null != mAutoScroll)
        {
            StopCoroutine(mAutoScroll);
        }

        mAutoScroll = StartCoroutine(AdRecoverySequence());
    }

    /// <summary>
    /// Same snap as OnEndDrag, but it then restarts a full RegularAdCycleSec pause.
    /// </summary>
    public void OnEndDragAndRefresh()
    {
        if (null != mAutoScroll)
        {
            StopCoroutine(mAutoScroll);
        }

        mAutoScroll = StartCoroutine(AdRecoverySequence(true));
    }

    /// <summary>
    /// Stops the carousel with no restart; only a later starter or a relayout with more than one
    /// tile resumes it.
    /// </summary>
    public void StopScrollCoroutine()
    {
        if (null != mAutoScroll)
        {
            StopCoroutine(mAutoScroll);
        }
        mAutoScroll = null;
    }

    public void RestartScrollCoroutine()
    {
        if (null != mAutoScroll)
        {
            StopCoroutine(mAutoScroll);
        }
        mAutoScroll = StartCoroutine(AdScrollSequence(RegularAdCycleSec));
    }

    /// <summary>
    /// Index of the visible tile; both scroll coroutines overwrite it with the value from
    /// ScrollLoopHandler.ResetPosition.
    /// </summary>
    private int mCurrentAd = 0;
    /// <summary>
    /// Stays null until PopulateEventAdvertisement runs; RefreshEventAdvertisement and
    /// RemoveEventAdvertisement do nothing while it is null.
    /// </summary>
    private List<LimitedTimeEventItem> mEventList = null;


    /// <summary>
    /// Does nothing until the session is ready and, when a loading screen exists, its preload is
    /// done. The one-time jump runs before anything else.
    /// </summary>
    void Update()
    {
        if (!SessionManager.Instance.IsReady())
        {
            return;
        }

        if (LoadingScreenController.HasInstance && !LoadingScreenController.Instance.IsPreloadDone())
        {
            return;
        }

        if (!mMenuJumpProcessed)
        {
            ProcessMenuJump();
            mMenuJumpProcessed = true;
        }

        // The grab-bag request starts on the first call to CheckEventCarouselLoadingStates, and
        // short-circuiting keeps that call from happening before notices are received.
        if (!mAdvertisementPopulated && GameNoticeManager.Instance.IsGameNoticeReceiveDone() && CheckEventCarouselLoadingStates() == true)
        {
            PopulateEventAdvertisement();
        }

        // The timer also counts while the carousel is unpopulated, so the first expiry check can
        // run right after population.
        checkEventElapsed += Time.deltaTime;

        if (mAdvertisementPopulated && checkEventElapsed >= checkEventInterval)
        {
            CheckEventAvailability();
            checkEventElapsed = 0.0f;
        }

        if (!mPopulated && GameNoticeManager.Instance.IsGameNoticeReceiveDone())
        {
            PopulateIfReady();
        }

        CheckOnFocus();

        UpdateDailyGacha();
        if (UIManager.Instance.HCContracts_Active)
        {
            UpdateCashContract();
        }
        UpdateSidebarLinks();

        if (debugRefreshCarousel)
        {
            PopulateEventAdvertisement();
            debugRefreshCarousel = false;
        }
    }
    //Avoid multiple queues.
    Coroutine CoNotices = null;
    /// <summary>
    /// Stops any earlier notice coroutine so only one queue ever runs at a time.
    /// </summary>
    public void StartNoticeSequence()
    {
        if (null != CoNotices)
            StopCoroutine(CoNotices);

        CoNotices = StartCoroutine(ProcessNoticesQueue());
    }
    /// <summary>
    /// True while the menu is the top screen and its focus work has run; OnDisable clears it so
    /// re-enabling triggers that work again.
    /// </summary>
    bool mFocused = false;
    /// <summary>
    /// Reacts to changes of focus. When this prefab becomes the top screen it starts the notice
    /// queue and the background color cycle, the second only if the object is active in the
    /// hierarchy. When another screen is on top, or the object is inactive, it stops the cycle and
    /// resets the tweens. A null top screen changes nothing.
    /// </summary>
    public void CheckOnFocus()
    {
        UIScreen top = UIManager.Instance.TopScreen();
        if (top != null)
        {
            if (!mFocused)
            {
                if (top.m_PrefabShortName == prefabName)
                {
                    if (this.gameObject.activeInHierarchy)
                    {
                        StartNoticeSequence();

                        if (!BGColorIsAnimating)
                        {
                            BGColorIsAnimating = true;
                            BGColorCoroutine = BGColorCycleCo();
                            StartCoroutine(BGColorCoroutine);
                        }
                    }

                    // post game, we will display an interstitial for any marketing campaigns
                    WPAnalyticsManager.Instance.TriggerInterstitialForLeanPlum("trigger.interstitial_home");
                    mFocused = true;
                }
            }
            else if (top.m_PrefabShortName != prefabName || !this.gameObject.activeInHierarchy)
            {
                if (BGColorIsAnimating)
                {
                    BGColorIsAnimating = false;
                    // The stored enumerator stops exactly the running cycle; StopBGColorCycle then
                    // resets each tween so colors do not stay mid-animation.
                    StopCoroutine(BGColorCoroutine);
                    StopBGColorCycle();
                }
                mFocused = false;
            }
        }
    }

    void OnDisable ()
    {
        mFocused = false;
    }

    // Daily Gacha
    float timeTillUpdateDailyGacha;
    /// <summary>
    /// Runs at most once per second of frame time. A zero time until the token is available shows
    /// the collect label, any other value shows the formatted time. Button, effects, glow and the
    /// published stack count (1 or 0) all follow token availability.
    /// </summary>
    void UpdateDailyGacha()
    {
        if (rewardsButton == null)
            return;

        timeTillUpdateDailyGacha -= Time.deltaTime;
        if (timeTillUpdateDailyGacha <= 0.0f)
        {
            timeTillUpdateDailyGacha = 1.0f;
            int fin_time = PlayerInfoScript.Instance.SaveData.PlayerData.GetDailyGachaTokenAvailableTime();
            if (fin_time == 0)
            {
                rewardsButton.label.text = LORNETIALocalization.Get("!!BUTTON_COLLECT") + "!";
            }
            else
            {
                rewardsButton.label.text = PlayerInfoScript.BuildSeasonDaysString(fin_time);
            }

            rewardsButton.button.interactable = PlayerInfoScript.Instance.SaveData.PlayerData.CheckDailyGachaTokenAvailability();

            if (rewardsButton.button.interactable)
            {
                rewardsButton.InstantiateFx();
                rewardsButtonBackGlow.SetActive( true );
            }
            else
            {
                rewardsButton.DestroyFx();
                rewardsButtonBackGlow.SetActive( false );
            }

            StackCountManager.Instance.Set(StackCountType.Stack_DailyGacha, rewardsButton.button.interactable ? 1 : 0 );
        }
    }

    /// <summary>
    /// Only acts when at least two tiles exist. It sets the end time of the tile at index 1 to
    /// current server UTC plus _sec; with 30 it ends 30 s from now.
    /// </summary>
    public void SetCountdownSec( double _sec )
    {
        if (null != mAdTileScripts && 1 < mAdTileScripts.Count)
        {
            // Event Sale Banner.
            LiveEventAdvertisementTileScript script = mAdTileScripts[1];
            if (null != script)
            {
                DateTime tmp = TFUtils.ServerTimeUtc;
                tmp = tmp.AddSeconds(_sec);
                script.DebugSetEndTime(tmp);
            }
        }
    }

    #endregion


    #region Advertisement Control

    /// <summary>
    /// Content x that centres cell _index: -(index*width) - width/2 - index*spacing. Width 600,
    /// spacing 20, index 2 gives -1200 - 300 - 40 = -1540; the value is negative because later
    /// cells sit to the right and the content moves left.
    /// </summary>
    private float GetAdPosition(int _index)
    {
        float length = ScrollLoopHandler.CellSize.x;
        float addSpacing = ScrollLoopHandler.Spacing.x;
        float x = -_index * length - length * 0.5f;
        // GridLayout Spacing 
        x -= _index * addSpacing;
        return x;
    }

    /// <summary>
    /// Waits _wait seconds while recording progress in elapsedTime. It then eases the content
    /// exactly one cell plus spacing to the left over mAdScrollSec, snaps to the end, lets
    /// ScrollLoopHandler wrap the position, and schedules the next slide with a full cycle.
    /// </summary>
    private IEnumerator AdScrollSequence(float _wait)
    {
        elapsedTime = 0;
        while (elapsedTime < _wait)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        // Clamped so the pause is counted as fully used; AdRecoverySequence then subtracts it from
        // the cycle and gets 0, never a negative wait.
        elapsedTime = _wait;    //Float precision issue.

        // Next Index.
        int next = mCurrentAd + 1;
        int ad_count = mAdTileScripts.Count;
        float scrollTime = mAdScrollSec;
        float start = GetAdPosition(mCurrentAd);
        float end = start - (ScrollLoopHandler.CellSize.x + ScrollLoopHandler.Spacing.x);
        float timer = 0;
        Vector3 pos = Vector3.zero;
        while (timer < scrollTime)
        {
            // rate is taken before the frame time is added, so the first frame uses 0 and the last
            // stays below 1, which is why the end position is written again after the loop.
            // sin(rate*π/2) eases out: with rate 0.5, r is about 0.707.
            float rate = timer / scrollTime;
            timer += Time.deltaTime;

            float r = Mathf.Sin(rate * Mathf.PI * 0.5f);
            pos = mScrollRectTransform.localPosition;
            pos.x = Mathf.Lerp(start, end, r);
            mScrollRectTransform.localPosition = pos;

            yield return null;

        }

        // GO Next Content.
        mCurrentAd = next;
        pos.x = end;
        mScrollRectTransform.localPosition = pos;
        // The index from ResetPosition replaces mCurrentAd + 1, so the value stays right after the
        // loop wraps.
        mCurrentAd = ScrollLoopHandler.ResetPosition();

        // Reassigning mAutoScroll here keeps the handle on the newest coroutine, so stopping it
        // ends the chain.
        mAutoScroll = StartCoroutine(AdScrollSequence(RegularAdCycleSec));
    }

    /// <summary>
    /// Waits for the fling to slow below mAdRecoveryMinVelocity, then kills the remaining velocity
    /// so the scroll rect stops drifting. It eases from the current x to the cell ScrollLoopHandler
    /// reports, with the same curve as the auto-scroll.
    /// </summary>
    private IEnumerator AdRecoverySequence(bool resfreshOnComplete = false)
    {
        while (mScrollRect.velocity.magnitude > mAdRecoveryMinVelocity)
        {
            yield return null;
        }
        mScrollRect.velocity = Vector2.zero;

        int ad_count = mAdTileScripts.Count;

        if( layout == null )
            layout = mAdvertisementNodeRoot.GetComponent<UnityEngine.UI.GridLayoutGroup>();

        int n = ScrollLoopHandler.GetCurrentIndex();
        float start = mScrollRectTransform.localPosition.x;
        // Fail recover position.
        float end = GetAdPosition(n);
        float len = start - end;
        float width = ScrollLoopHandler.CellSize.x;
        float r = Mathf.Abs(len) / width;
        float timer = 0;
        Vector3 pos = Vector3.zero;
        while (timer < mAdScrollSec)
        {
            float rate = timer / mAdScrollSec;
            timer += Time.deltaTime;

            r = Mathf.Sin(rate * Mathf.PI * 0.5f);
            pos = mScrollRectTransform.localPosition;
            pos.x = Mathf.Lerp(start, end, r);
            mScrollRectTransform.localPosition = pos;

            yield return null;
        }
        mCurrentAd = n;
        pos.x = end;
        mScrollRectTransform.localPosition = pos;

        mCurrentAd = ScrollLoopHandler.ResetPosition();

        // With a refresh the full cycle restarts; otherwise only the remaining pause is used, for
        // example 9 - 6.5 = 2.5 s.
        if (resfreshOnComplete)
        {
            RestartScrollCoroutine();
        }
        else
        {
            float nextAdCycleSec = RegularAdCycleSec - elapsedTime;

            mAutoScroll = StartCoroutine(AdScrollSequence(nextAdCycleSec));
        }
    }

    /// <summary>
    /// Rebuilds the list from the current limited-time events in sorted order. When the list has no
    /// PvP tournament and the PvP hub is unlocked, the tournament is fetched in a coroutine, and
    /// its callback appends one more tile.
    /// </summary>
    public void PopulateEventAdvertisement()
    {
        mEventList = LiveEventAdvertisementTileScript.GetLimitedTimeEventList();
        mEventList = LiveEventAdvertisementTileScript.SortLimitedTimeEvent(mEventList);
        RefreshEventAdvertisement();

        if (!LiveEventAdvertisementTileScript.IsPvPTournamentExist(mEventList) && BottomMenuController.Instance.IsMenuUnlocked(MenuType.PVPHub))
        {
            StartCoroutine(LiveEventGetTournamentEvent());
        }
    }

    /// <summary>
    /// Destroys every tile under the root and rebuilds; mEventList keeps only the items whose tile
    /// spawned. With exactly two events FinishPopulate runs a second time and appends tiles without
    /// clearing, so two events give four tiles while the list stays at two. A single event disables
    /// manual scrolling.
    /// </summary>
    public void RefreshEventAdvertisement()
    {
        if (null == mEventList)
        {
            return;
        }

        mAdvertisementNodeRoot.transform.DestroyAllChildren();
        mAdTileScripts.Clear();

        mEventList = FinishPopulate(mEventList);

        if( mEventList.Count == 2 )
        {
            mEventList = FinishPopulate(mEventList);
        }

        if (mEventList.Count == 1)
        {
            mScrollRect.enabled = false;
        }
        else
        {
            mScrollRect.enabled = true;
        }

        if (TutorialController.Instance.IsFTUEComplete())
        {
            Singleton<LORNETIAPlatform>.Instance.EnableLocalPushNotification();
        }
    }

    /// <summary>
    /// Removes only the first item with a matching carousel ID and rebuilds the tiles only when
    /// something was removed.
    /// </summary>
    public void RemoveEventAdvertisement(string eventID)
    {
        if (null == mEventList)
        {
            return;
        }

        bool removed = false;

        for (int i = 0; i < mEventList.Count; ++i)
        {
            if (mEventList[i].EventCarousel.ID == eventID)
            {
                mEventList.RemoveAt(i);
                removed = true;
                break;
            }
        }

        if (removed)
        {
            RefreshEventAdvertisement();
        }
    }

    #endregion

    /// <summary>
    /// Static, so it stays true for later instances once any notice queue has finished.
    /// </summary>
    public static bool IsMainInitDone = false;

    /// <summary>
    /// Main notice sequence
    /// </summary>
    /// <returns></returns>
    IEnumerator ProcessNoticesQueue()
    {
        // Prepare for notice
        
        // Mail, Inventory, MonthlyReward stack correction...
        PlayerInfoScript.Instance.SaveData.ResourcesData.UpdateHangerStackCount();

        // Allow DTE pre-loaded popup to come through if it is showing up.
        bool skip_lock_check = false;

        // During FTUE the input-lock wait is skipped so a preloaded tutorial popup can still
        // appear.
        if (!TutorialController.Instance.IsFTUEComplete())
        {
            // preloaded FTUE popup should show first.
            skip_lock_check = true;

        }
        if (!skip_lock_check)
        {
            while (InputLock.IsLocked(false))
            {
                yield return null;
            }
        }

        //All NoticeNode should be processed after this.
        while (!mMenuJumpProcessed ||
                !mPopulated || 
                UIManager.Instance.isScreenBusy ||
                QuestMapDirectJumpInProcess ||
                SimplePopupController.Instance.IsActive)
        {
            yield return null;
        }

        // Notices are processed only with no deep link running, an empty UI queue and this menu on
        // top; otherwise the coroutine ends without processing, and the next focus change starts a
        // new queue.
        if (!DeepLinkManager.Instance.JumpActive && UIManager.Instance.QueueCount == 0)
        {
            // Check main menu.
            UIScreen screen = UIManager.Instance.TopScreen();
            if (screen != null)
            {
                if (screen.m_PrefabShortName == prefabName)
                {
                    GameNoticeManager.Instance.ProcessNotices();
                }
            }
        }

        // Clearing the handle lets StartNoticeSequence know no queue is running.
        CoNotices = null;
        IsMainInitDone = true;
    }

    /// <summary>
    /// Waits for game notices to arrive and for multiplayer to stop blocking before it sends the
    /// tournament request.
    /// </summary>
    public IEnumerator LiveEventGetTournamentEvent()
    {
        while (!GameNoticeManager.Instance.IsGameNoticeReceiveDone())
        {
            yield return null;
        }

        while (ICMultiplayer.Instance.IsBlocked())
        {
            yield return null;
        }

        LiveEventAdvertisementTileScript.GetPvPTournamentEvent(GetPvPTournamentCallback);
    }

    /// <summary>
    /// Ignores success and the dictionary and reads the last active tournament entry. The new tile
    /// is appended to mAdTileScripts while mEventList is resorted, so tile order is append order.
    /// Relayout restarts auto-scroll when more than one tile exists.
    /// </summary>
    public void GetPvPTournamentCallback(bool success, Dictionary<string, object> dict)
    {
        if (ICMultiplayer.lastActiveTournamentEntry != null)
        {
            PVPTournamentEntry tournament = ICMultiplayer.lastActiveTournamentEntry;
            LimitedTimeEventItem tournamnetItem = LiveEventAdvertisementTileScript.CreatePVPTournamentItem(tournament);
            if (tournamnetItem != null)
            {
                GameObject spawnedEvent = tournamnetItem.SpawnAdvertisementTile(mAdvertisementNodeRoot, mScrollRect);
                if (null != spawnedEvent)
                {
                    mAdTileScripts.Add(spawnedEvent.GetComponent<LiveEventAdvertisementTileScript>());
                    mEventList.Add(tournamnetItem);
                    mEventList = LiveEventAdvertisementTileScript.SortLimitedTimeEvent(mEventList);

                    RefreshEventCarouselPosition(mAdTileScripts);

                    if (mEventList.Count == 1)
                    {
                        mScrollRect.enabled = false;
                    }
                    else
                    {
                        mScrollRect.enabled = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Advert items from the most recent FinishPopulate call. They are kept so their tiles can be
    /// spawned again after a rewarded video loads, and the list is cleared on each call.
    /// </summary>
    List<LimitedTimeEventItem> mAdvertEventList = new List<LimitedTimeEventItem>(); 

    /// <summary>
    /// Spawns a tile per event into the shared root and appends it to mAdTileScripts. It returns
    /// only the events that spawned a tile, and records advert events even when their tile did not
    /// spawn.
    /// </summary>
    List<LimitedTimeEventItem> FinishPopulate(List<LimitedTimeEventItem> _events)
    {
        List<LimitedTimeEventItem> list = new List<LimitedTimeEventItem>();

        mAdvertEventList.Clear();

        foreach (LimitedTimeEventItem e in _events)
        {
            GameObject spawnedEvent = e.SpawnAdvertisementTile(mAdvertisementNodeRoot, mScrollRect);
            if (null != spawnedEvent)
            {
                mAdTileScripts.Add(spawnedEvent.GetComponent<LiveEventAdvertisementTileScript>());
                list.Add(e);
            }

            // Load for later history.
            if ( e.isAdvert )
                mAdvertEventList.Add(e);
        }
        RefreshEventCarouselPosition(mAdTileScripts);
        return list;
    }

    /// <summary>
    /// Live carousel tiles in layout order; scrolling, SetCountdownSec and the expiry check all
    /// work on this list.
    /// </summary>
    List<LiveEventAdvertisementTileScript> mAdTileScripts = new List<LiveEventAdvertisementTileScript>();

    /// <summary>
    /// Places tiles left to right starting half a cell in, one cell plus spacing apart: cell 600
    /// and spacing 20 give x = 300, 920, 1540. It hands the same sizes and objects to
    /// ScrollLoopHandler before Init. The auto-scroll restarts only with more than one tile; with
    /// one or none it is neither started nor stopped.
    /// </summary>
    void RefreshEventCarouselPosition(List<LiveEventAdvertisementTileScript> _adTileScripts)
    {
        float length = CarouselCellSize.x * 0.5f;
        float addSpacing = CarouselCellSize.x + CarouselSpacing.x;
        float x = length;

        GameObject[] CellObjs = new GameObject[_adTileScripts.Count];
        int i = 0;
        foreach (LiveEventAdvertisementTileScript tile in _adTileScripts)
        {
            GameObject obj = tile.gameObject;
            CellObjs[i++] = obj;
            Vector3 v = obj.gameObject.transform.localPosition;
            v.x = x;
            tile.gameObject.transform.localPosition = v;
            x += addSpacing;
        }

        ScrollLoopHandler.CellSize = new Vector2(CarouselCellSize.x, CarouselCellSize.y);
        ScrollLoopHandler.Spacing = new Vector2(CarouselSpacing.x, CarouselSpacing.y);
        ScrollLoopHandler.Objs = CellObjs;
        ScrollLoopHandler.Init();

        if (_adTileScripts.Count > 1)
        {
            if (null != mAutoScroll)
            {
                StopCoroutine(mAutoScroll);
            }

            mAutoScroll = StartCoroutine(AdScrollSequence(RegularAdCycleSec));
        }

        mAdvertisementPopulated = true;
    }

    public void OnClickAdButton()
    {

    }

    #region MenuTransit

    // -------------------------------------------------------------------------
    // Transisions
    // -------------------------------------------------------------------------
    public void MenuShowFunc()
    {
        // Turns off the wrestler camera, enables the raycaster so the menu accepts clicks again,
        // and resets the sidebar link data.
        FrontEndWrestlerController.Instance.SwitchWrestlerCam(WrestlerCamMode.None);
        UnityEngine.UI.GraphicRaycaster gr = GetComponent<UnityEngine.UI.GraphicRaycaster>();
        if (null != gr)
        {
            gr.enabled = true;
        }

        if (sidebarLinkButton != null)
        {
            sidebarLinkButton.ForceDataReset();
        }

        if (mPopulated)
        {
            // non initial show.
        }
    }
    #endregion

    #region CashContract
    /// <summary>
    /// Stored by CashContractCheck and fired once through TriggerCashContractCheckFinishedCallback.
    /// </summary>
    System.Action CashContractCheckCallback = null;

    /// <summary>
    /// Returns the server op without executing it, so the caller must run it. The callback fires on
    /// failure, when a contract is already running, when no token is held, or after the consume
    /// response.
    /// </summary>
    public TFServerOp CashContractCheck(System.Action cashContractCheckCallback)
    {
        CashContractCheckCallback = cashContractCheckCallback;
        return Multiplayer.Multiplayer.GetPlayerCashContracts(
            SessionManager.Instance.theSession, CashContractCheckMessageCallback);
    }

    void CashContractCheckMessageCallback(bool success, Dictionary<string, object> dict)
    {
        if (!success)
        {
            TriggerCashContractCheckFinishedCallback();
            return;
        }

        CashContractTryAutoConsumeToken();
    }

    /// <summary>
    /// An unfinished running contract ends the check. Otherwise held tokens with a positive count
    /// are scanned: the first one with matching contract data is consumed at once, else the first
    /// token found is consumed after the loop. Tokens A (no data) and B (data) consume B; only A
    /// consumes A. When a token is consumed, the finish callback comes from the consume response.
    /// </summary>
    void CashContractTryAutoConsumeToken()
    {
        if (PlayerInfoScript.Instance.SaveData.PlayerData.CashContract != null &&
            !PlayerInfoScript.Instance.SaveData.PlayerData.CashContract.IsContractFinished())
        {
            TriggerCashContractCheckFinishedCallback();
            return;
        }

        bool hasCashContractToken = false;
        string contractCurrencyId = null;

        foreach (KeyValuePair<string, ObscuredInt> kvp in PlayerInfoScript.Instance.SaveData.ResourcesData.CurrencyInventory)
        {
            // Zero or negative counts mean the token is not held.
            if (kvp.Value <= 0)
            {
                continue;
            }

            CurrencyData currency = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(kvp.Key, true);
            if (currency != null && currency.CurrencyCategory == CurrencyCategoryEnum.CashContractToken)
            {
                hasCashContractToken = true;

                CashContractData d = DataManager<CashContractDataManager, CashContractData>.Instance.Find((CashContractData c) => { return c.Currency == currency; });
                if (d != null)
                {
                    ConsumeCashContractToken(currency.ID);
                    contractCurrencyId = null;
                    break;
                }
                else if (contractCurrencyId == null)
                {
                    contractCurrencyId = currency.ID;
                }
            }
        }

        if (contractCurrencyId != null)
        {
            ConsumeCashContractToken(contractCurrencyId);
        }

        if (!hasCashContractToken)
        {
            TriggerCashContractCheckFinishedCallback();
        }
    }
    #endregion

    #region RBE

    /// <summary>
    /// The button shows and starts cycling only when RBE is active and at least one event is
    /// loaded; otherwise it is hidden.
    /// </summary>
    public void UpdateRBE()
    {
        if (rbeButton != null)
        {
            if (UIManager.Instance.RBE_Active && RBEManager.Instance.lastRBEEvents != null && RBEManager.Instance.lastRBEEvents.Count > 0)
            {
                rbeButton.ButtonParent.SetActive(true);
                rbeButton.StartCycle(RBEManager.Instance.lastRBEEvents);
            }
            else
            {
                rbeButton.ButtonParent.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Visibility follows the return value of UpdateCycle.
    /// </summary>
    public void UpdateBoosted()
    {
        if (boostedButton != null)
        {
            boostedButton.ButtonParent.SetActive(boostedButton.UpdateCycle());
        }
    }

    /// <summary>
    /// The block is registered before Execute, so the UI is held until the START_CASH_CONTRACT
    /// reply arrives.
    /// </summary>
    void ConsumeCashContractToken( string contractCurrencyId )
    {
        TFServerOp op = Multiplayer.Multiplayer.StartCashContract(
                            SessionManager.Instance.theSession, contractCurrencyId, ConsumeCashContractTokenMessageCallback);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.START_CASH_CONTRACT, null, op);
        op.Execute();
    }

    /// <summary>
    /// The new-contract popup appears only on success with a contract now present, but the finish
    /// callback fires either way.
    /// </summary>
    void ConsumeCashContractTokenMessageCallback(bool success, Dictionary<string, object> dict)
    {
        WPPlayerData.WPCashContract cc = PlayerInfoScript.Instance.SaveData.PlayerData.CashContract;
        if (success && cc != null)
        {
            string title = LORNETIALocalization.Get("!!CASH_CONTRACT_NEW_TITLE");
            string body = LORNETIALocalization.Get("!!CASH_CONTRACT_NEW_BODY");
            body = body.Replace("<contract_name>", LORNETIALocalization.Get(cc.data.ContractName));
            SimplePopupController.Instance.ShowMessage(title, body);
        }

        TriggerCashContractCheckFinishedCallback();
    }

    /// <summary>
    /// The field is cleared before the call, so a second trigger does nothing, and a callback that
    /// starts a new check keeps its own callback.
    /// </summary>
    void TriggerCashContractCheckFinishedCallback()
    {
        var callback = CashContractCheckCallback;
        CashContractCheckCallback = null;

        if (callback != null)
        {
            callback();
        }
    }

    #endregion

    #region SidebarUI

    /// <summary>
    /// True only when this menu is the top screen, the bottom menu is not mid-transition and no
    /// outro tween is active.
    /// </summary>
    public bool CanButtonClick()
    {
        UIScreen screen = UIManager.Instance.TopScreen();

        if (screen.m_PrefabShortName == MainMenuController.prefabName)
        {
            if (BottomMenuController.Instance.IsAnimationActiveForCurrentFocusedMenu())
            {
                //shows that the Bottom Menu is currently transitioning to a new menu
                return false;
            }

            return !UIManager.Instance.isOutroTweenActive;
        }

        return false;
    }

    /// <summary>
    /// Opens one of three screens: the grab-bag reveal when a bag is ready, the contract details
    /// when a contract is running, or otherwise a buy screen for any valid offer. With no valid
    /// offer nothing opens.
    /// </summary>
    public void OnClickContractBag()
    {
        if (!UIManager.Instance.HCContracts_Active)
            return;

        WPPlayerData.WPCashContract contract = PlayerInfoScript.Instance.SaveData.PlayerData.CashContract;

        UIScreen.ScreenInfo newInfo = new UIScreen.ScreenInfo();

        // Have a grab bag to claim
        if (contract != null && contract.IsBagReadyToOpen())
        {
            List<CashContractData.CashContractReward> rewardsList = contract.data.RewardsSchedule;
            // BagCountAlreadyClaimed is the index of the next unclaimed reward in the schedule.
            CashContractData.CashContractReward reward = rewardsList[contract.BagCountAlreadyClaimed];

            if (reward != null)
            {
                GrabBag bag = new GrabBag(reward.BaseBagData);
                GrabBagInfo info = new GrabBagInfo();
                info.SetAvailableGrabBag(bag);
                info.GeneratePool();

                newInfo.Add("grabbag", info);
                newInfo.Add("isTest", TestRevealContract);
                newInfo.Add("grabbag_mode", GrabBagMode.CashContractBag);

                UIManager.Instance.QueuePush("frontEnd_grabBag", newInfo);
            }
        }
        // Have a contract running
        else if (contract != null && !contract.IsContractFinished())
        {
            newInfo.Add("panel_mode", ContractDetailPanelMode.ShowActiveContract);

            UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_cash_contract_details"), newInfo);
        }
        // Looking for contract
        else
        {
            // if no bag, show buy screen for the best offer
            WPCashContractOffers.ContractOffer contractOffer = PlayerInfoScript.Instance.SaveData.PlayerData.ValidCashContractOffers.FindAnyValidOffer();

            if (contractOffer != null)
            {
                WPCashContractOffers.ContractOffer contractOffer2 = contractOffer;
                OpenContractBuyScreen(contractOffer2, StoreMain.OfferConfirmModalCallback);
            }
        }
    }

    /// <summary>
    /// Opens CashContractBuy modal
    /// </summary>
    /// <param name="offer">The offer that is will be passed to the modal</param>
    public void OpenContractBuyScreen(OffersData offer, Action<bool, object> cb = null, object cbParam = null)
    {
        // Resolves a store offer to its contract offer; with no match nothing opens.
        WPCashContractOffers.ContractOffer contractOffer = PlayerInfoScript.Instance.SaveData.PlayerData.ValidCashContractOffers.GetOffer(offer);
        if (contractOffer == null)
            return;
        OpenContractBuyScreen(contractOffer, cb, cbParam);
    }

    /// <summary>
    /// Needs both the contract offer and its active offer data, and stops if either is missing.
    /// </summary>
    public void OpenContractBuyScreen(WPCashContractOffers.ContractOffer contractOffer, Action<bool, object> cb = null, object cbParam = null )
    {
        OffersData cashContractOffer = contractOffer == null ? null : contractOffer.findActiveOfferData();

        if (contractOffer == null || cashContractOffer == null)
            return;
        OpenContractBuyScreen(cashContractOffer, contractOffer.contractData, cb, cbParam);
    }

    /// <summary>
    /// When cbParam is null the offer data itself is passed back as the click parameter.
    /// </summary>
    public void OpenContractBuyScreen( OffersData offerData, CashContractData contractData, Action<bool,object> cb = null, object cbParam = null )
    {
        UIScreen.ScreenInfo newInfo = new UIScreen.ScreenInfo();
        newInfo.Add("panel_mode", ContractDetailPanelMode.Buy);
        newInfo.Add("contract_data", contractData);
        newInfo.Add("offer_data", offerData);
        newInfo.Add("onclick", cb);
        newInfo.Add("onclick_param", cbParam != null ? cbParam : (object)offerData);

        UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_cash_contract_details"), newInfo);
    }

    //ON_CLICK
    //MenuButton 
    public void OnClickMail()
    {
        // Ignored while a tutorial state is active or while CanButtonClick says the menu is busy.
        if (PlayerInfoScript.Instance.StateData.ActiveTutorialState != null)
            return;

        // To avoid multiple screens.
        if (!CanButtonClick())
        {
            return;
        }

        // Opens the Rewards tab when there are unread rewards, else Messages for unread mail, else
        // Events.
        MailMainController.NoticeType noticeType = MailMainController.NoticeType.Events;

        if (MailManager.Instance.GetUnreadRewardCount() > 0)
        {
            noticeType = MailMainController.NoticeType.Rewards;
        } else if (MailManager.Instance.GetUnreadMailCount() > 0)
        {
            noticeType = MailMainController.NoticeType.Messages;
        }

        BottomMenuController.Instance.OnClickButton(MenuType.Mailbox);

        UIScreen.ScreenInfo newInfo = new UIScreen.ScreenInfo();
        newInfo.Add("MenuType", MenuType.Mailbox);
        newInfo.Add("NoticeType", noticeType);        
        UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_mail_main"), newInfo);
    }

    public void OnClickReward()
    {
        if (PlayerInfoScript.Instance.StateData.ActiveTutorialState != null)
            return;

        PlayerInfoScript.Instance.SaveData.PlayerData.ClaimDailyGachaToken();
    }

    /// <summary>
    /// Opens the daily reward screen only when progress is 0 or more, the same test that enables
    /// the button.
    /// </summary>
    public void OnClickDailyReward()
    {
        if (PlayerInfoScript.Instance.StateData.ActiveTutorialState != null)
            return;

        int count = PlayerInfoScript.Instance.SaveData.PlayerData.DailyRewardNotificationProgress;
        if (count >= 0)
        {
            UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_daily_reward"), null);
        }
    }

    public void OnClickInventory()
    {
        if (PlayerInfoScript.Instance.StateData.ActiveTutorialState != null)
            return;

        BottomMenuController.Instance.OnClickButton(MenuType.Inventory);
    }

    /// <summary>
    /// Blocked only during an incomplete legacy FTUE; nothing is pushed when a mission screen
    /// already exists.
    /// </summary>
    public void OnClickMissions()
    {
        if (!UIManager.Instance.FTUE_V2 && !TutorialController.Instance.IsFTUEComplete())
            return;

        UIScreen missionMain = UIManager.Instance.TryGetScreen<MissionMainController>();
        if (missionMain != null)
            return;

        UIManager.Instance.QueuePush("frontEnd_mission_main", null);
    }

    public void OnClickSidebarLink()
    {
        sidebarLinkButton.OpenUriLink();
    }

    public void OnClickBoosted()
    {
        UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
        screenInfo.Add("Mode", RosterInventoryController.MenuMode.Boosted.ToString());
        UIManager.Instance.QueuePush("frontEnd_roster_default", screenInfo);
    }

	public void OnClickAlliance() 
	{
        if (PlayerInfoScript.Instance.StateData.ActiveTutorialState != null)
            return;

        BottomMenuController.Instance.OnClickAllianceMenu();
	}

	/// <summary>
	/// A locked alliance shows a short floating notice 50 units above the last touch (the origin
	/// when there are no touches) and plays an error sound. A player without a real alliance gets a
	/// join prompt; anyone else jumps to alliance chat.
	/// </summary>
	public void OnClickAllianceHelp()
	{
        if (PlayerInfoScript.Instance.StateData.ActiveTutorialState != null)
            return;

        if (!BottomMenuController.Instance.IsMenuUnlocked(MenuType.Alliance))
		{
	        string unlockLevel = BottomMenuController.Instance.GetMenuUnlockLevel(MenuType.Alliance);
	        string warning = LORNETIALocalization.Get("!!LOCKED");
	        warning = System.String.Format(LORNETIALocalization.Get("!!UNLOCK_AT"), unlockLevel);
	        Vector3 touchPos = UnityEngine.Vector3.zero;
            // The loop leaves touchPos at the last active touch.
            foreach (Touch to in Input.touches)
            {
                touchPos = to.position;
            }
	        touchPos.z = 0f;
	        touchPos.y += 50f;
	        SimplePopupController.Instance.ShowNotice(touchPos, warning, 0.5f);
	        LORNETIASoundPlayer.Instance.PlayErrorSound();
	        return;
		}

        if (!AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())
		{
			SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!ALLIANCE_JOIN_PROMPT_TITLE"),
            LORNETIALocalization.Get("!!ALLIANCE_JOIN_PROMPT_MESSAGE"));
			return;
		}

        DeepLinkManager.Instance.JumpToAllianceChat();
        DeepLinkManager.Instance.StartDeepLinkJump();
	}

    /// <summary>
    /// The UI stays blocked until the progress reply; the callback then opens the RBE list whatever
    /// the result.
    /// </summary>
    public void OnClickRBE()
    {
        TFServerOp op1 = Multiplayer.Multiplayer.GetRulesBasedEventsProgress(SessionManager.Instance.theSession, OnClickRBECallback);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_RULES_BASED_EVENTS_PROGRESS, null, op1);
        op1.Execute();
    }

    private void OnClickRBECallback(bool success, Dictionary<string, object> dict)
    {
        // From the top of the menu stack the bottom menu opens the list; elsewhere an existing
        // list screen is popped to, or a new one is pushed.
        if (MainMenuStackRoot.isTop)
        {
            BottomMenuController.Instance.OnClickButton(MenuType.RBEEvent);
        }
        else
        {
            if (UIManager.Instance.GetScreen<RBEEventListController>() != null)
            {
                UIManager.Instance.QueuePopToScreen<RBEEventListController>();
            }
            else
            {
                UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
                UIManager.Instance.QueuePush("frontEnd_rbe_event_list", screenInfo);
            }
        }
    }
    #endregion

    public void ResetStatusAfterSleepMode()
    {
        UpdateOffers(true);
    }

    public void StartOpenStoreOfferPanelSequence(OffersData _offer, bool autoClickBuyButton)
    {
        StartCoroutine(OpenStoreOfferPanelSequence(_offer, autoClickBuyButton));
    }

    /// <summary>
    /// Input is locked only while the bottom menu finishes animating, then unlocked before the
    /// purchase confirmation starts.
    /// </summary>
    public IEnumerator OpenStoreOfferPanelSequence(OffersData _offer, bool autoClickBuyButton)
    {
        InputLock.Lock();
        while (BottomMenuController.Instance.IsAnimationActiveForCurrentFocusedMenu())
        {
            yield return null;
        }
        InputLock.Unlock();

        yield return StartCoroutine(StoreMain.StartConfirmPurchaseOfferSequence(_offer));
    }

    public void StartOpenStoreHCPanelSequence(OffersData _offer, bool autoClickBuyButton)
    {
        StartCoroutine(OpenStoreHCPanelSequence(_offer, autoClickBuyButton));
    }

    IEnumerator OpenStoreHCPanelSequence(OffersData _offer, bool autoClickBuyButton)
    {
        InputLock.Lock();
        while (BottomMenuController.Instance.IsAnimationActiveForCurrentFocusedMenu())
        {
            yield return null;
        }
        InputLock.Unlock();

        yield return StartCoroutine(StoreMain.StartConfirmPurchaseOfferSequence(_offer));
    }

    public void StartOpenStoreOfferGrabBagPanelSequence(string grabbagID, bool autoClickBuyButton)
    {
        StartCoroutine(OpenStoreOfferGrabBagPanelSequence(grabbagID, autoClickBuyButton));
    }

    /// <summary>
    /// Same wait as the store panels, then redirects to the grab bag by ID.
    /// </summary>
    IEnumerator OpenStoreOfferGrabBagPanelSequence(string grabbagID, bool autoClickBuyButton)
    {
        InputLock.Lock();
        while (BottomMenuController.Instance.IsAnimationActiveForCurrentFocusedMenu())
        {
            yield return null;
        }
        InputLock.Unlock();

        var redirect = new RedirectToGrabBag(grabbagID, false);
        redirect.Go();
        yield break;
    }


    public void OnClickReviries()
    {
    }

    #region Carousel Lifetime Check

    private float checkEventElapsed = 0.0f;

    // Check All Events Availability - End time..
    public void CheckEventAvailability()
    {
        // Skipped while the store menu is open or the menu is not focused. Tiles to remove are
        // collected first and removed after the loop, because removing during the foreach would
        // break the enumeration.
        if (StoreMain.IsStoreMenuActive())
        {
            return;
        }

        if (!mFocused)
        {
            return;
        }
        
        List<LiveEventAdvertisementTileScript> deletes = null;
        bool loadNextEvent = false;

        foreach (LiveEventAdvertisementTileScript script in mAdTileScripts)
        {
            if (null != script)
            {
                // An expired tile refreshes offers, including cash-contract info when the tile is
                // a cash-contract offer, drops its offer from segmentation and stops its
                // coroutines before removal.
                if (!script.IsEventActive())
                {
                    // Event time over.
                    UpdateOffers(script.GetOfferType() == OfferTypeEnum.CashContract);
                    if (null == deletes) deletes = new List<LiveEventAdvertisementTileScript>();

                    string offerId = script.GetOfferID();
                    if (!string.IsNullOrEmpty(offerId))
                    {
                        GameSegmentationManager.Instance.RemoveOfferFromTheList(offerId);
                    }
                    script.StopAllCoroutines();
                    deletes.Add(script);

                }

                // An advert tile whose ad is no longer active is removed and triggers a
                // rewarded-video reload.
                if (script.IsAdvert() && ! script.IsAdvertActive())
                {
                    if (null == deletes) deletes = new List<LiveEventAdvertisementTileScript>();
                    script.StopAllCoroutines();
                    deletes.Add(script);
                    loadNextEvent = true;
                }
            }
        }

        if (null != deletes)
        {
            foreach (LiveEventAdvertisementTileScript e in deletes)
            {
                mAdTileScripts.Remove(e);
                Destroy(e.gameObject);
            }

            // The scroll is stopped, and restarted from index 0 only when more than one tile
            // remains; the relayout below then lines the remaining tiles up again.
            if (null != mAutoScroll) StopCoroutine(mAutoScroll);

            if( mAdTileScripts.Count > 1 )
            {
                mCurrentAd = 0;
                mAutoScroll = StartCoroutine(AdScrollSequence(RegularAdCycleSec));
            }

            RefreshEventCarouselPosition(mAdTileScripts);
        }


        if (loadNextEvent)
        {
            StartAdvertLoadRetryCoroutine(LoadIncentivizedVideoDoneForEventCarousel);
        }
    }

    /// <summary>
    /// Non-null while a retry is running, so only one retry loop exists at a time.
    /// </summary>
    Coroutine mAdvertRetry = null;

    /// <summary>
    /// Starts only when no retry is running, and always uses
    /// LoadIncentivizedVideoDoneForEventCarousel as the completion.
    /// </summary>
    public void StartAdvertLoadRetryCoroutine(System.Action _callback = null)
    {
        if (null == mAdvertRetry)
        {
            mAdvertRetry = StartCoroutine(AdvertRetryCoroutine(LoadIncentivizedVideoDoneForEventCarousel));
        }
    }

    /// <summary>
    /// Spawns tiles again for the remembered advert items, appends them after the current tiles,
    /// and lays the carousel out again.
    /// </summary>
    void LoadIncentivizedVideoDoneForEventCarousel()
    {
        foreach ( LimitedTimeEventItem e in mAdvertEventList )
        {
            GameObject spawnedEvent = e.SpawnAdvertisementTile(mAdvertisementNodeRoot, mScrollRect);
            if (null != spawnedEvent)
            {
                mAdTileScripts.Add(spawnedEvent.GetComponent<LiveEventAdvertisementTileScript>());
            }
        }
        RefreshEventCarouselPosition(mAdTileScripts);
    }

    /// <summary>
    /// Checks every 5 seconds and asks for a rewarded video only when none is loading. If one is
    /// already available, the callback runs at once and the handle is cleared.
    /// </summary>
    IEnumerator AdvertRetryCoroutine(System.Action _callback = null)
    {
        while (!WPAdsManager.Instance.IsRewardedVideoAvailable())
        {
            yield return new WaitForSeconds(5);

            if (!WPAdsManager.Instance.isVideoLoading())
            {
                WPAdsManager.Instance.LoadRewardedVideo();
            }
        }

        if (null != _callback) _callback();
        mAdvertRetry = null;
    }

    #endregion

    #region STORE_HANGER

    /// <summary>
    /// Refreshes AND Updates everything perfectly.
    /// </summary>
    public void RefreshCashContractInfo()
    {
        // Forces a cash-contract refresh only while in the front end with the menu stack on top.
        if (SceneFlowManager.Instance.InFrontEnd() && MainMenuStackRoot.isTop)
        {
            GameNoticeManager.Instance.ForceRefreshCashContract();
        }
    }

    /// <summary>
    /// Resets link data and marks the carousel unpopulated, so Update rebuilds it after a fresh
    /// grab-bag request, then rebuilds the sidebar links.
    /// </summary>
    public void UpdateOffers(bool refreshCashContractInfo = false)
    {
        if (sidebarLinkButton != null)
        {
            sidebarLinkButton.ForceDataReset();
        }

        ResetAdvertisementPopulated();
        LoadSidebarLinkButtons();
    }

    private void LoadSidebarLinkButtons()
    {
        linkButtonList.Populate(SidebarLinkLocation.Home, sidebarButtonPrefab, sidebarLinkGrid, -1, null, SidebarLinkType.NonOffer);
        targetedOfferButtonList.Populate(SidebarLinkLocation.Home2, sidebarButtonPrefab, sidebarLinkGrid, -1, null, SidebarLinkType.Offer);
        targetedOfferButtonList.ShowSparkle(0.5f);

        // Cash-contract links with an offer ID get their click handler replaced by one that opens
        // the buy screen; the offer is looked up once, at build time.
        foreach (SidebarLinkButton linkButton in linkButtonList.Buttons)
        {
            if (linkButton.data.Type == SidebarLinkType.CashContract &&
                !String.IsNullOrEmpty(linkButton.data.OfferId))
            {
                OffersData offer = DataManager<OffersDataManager, OffersData>.Instance.GetData(linkButton.data.OfferId, true);
                linkButton.button.onClick.RemoveAllListeners();
                linkButton.button.onClick.AddListener(() => { OpenContractBuyScreen(offer, StoreMain.OfferConfirmModalCallback); });
            }
        }
    }

    /// <summary>
    /// Turns the light object of every preview actor group under this menu on or off.
    /// </summary>
    public void SetSSPreviewLightObject(bool _tf)
    {
        SSPreviewActorGroupScript[] sspreviews = this.gameObject.GetComponentsInChildren<SSPreviewActorGroupScript>();
        foreach (SSPreviewActorGroupScript script in sspreviews)
        {
            if (script != null && script.light_object != null)
            {
                script.light_object.SetActive(_tf);
            }
        }
    }
    #endregion

    /// <summary>
    /// Fills the cell with star progress per difficulty, keyed by the difficulty index as a string.
    /// A book cell covers all leagues in its book; any other cell covers its own league and starts
    /// unlocked. Difficulties without a map template, not available for the first league's quest
    /// line, or with zero total stars are skipped. For example, leagues with 10/4 and 5/5 stars
    /// give 15 total and 9 current for that difficulty.
    /// </summary>
    public void GetStarProgress(CircuitTileCell _cell, bool _lifetime = false)
    {
        _cell.ProgressInfo = new Dictionary<string, CircuitProgressInfo>();
        _cell.Unlocked = false;
        List<LeagueData> Leagues = new List<LeagueData>();
        LeagueData League = null;

        if (_cell.Book)
        {
            Leagues = LeagueDataManager.GetLeagueListByBookID(_cell.League.BookID);
        }
        else
        {
            Leagues.Add(_cell.League);
            _cell.Unlocked = true;
        }

        if (Leagues.Count < 1)
            return;

        League = Leagues[0];

        _cell.Progress.TotalStars = 0;
        _cell.Progress.CurrentStars = 0;

        _cell.TotalNewQuestStackCount = 0;

        for (int i = 0; i < MiscParams.DifficultyTypeCount; ++i)
        {
            int LeagueCount = 0;

            // if we did not load a circuit template for this difficulty, 
            // then we don't have to load a tile for it.
            if (String.IsNullOrEmpty(LeagueManager.Instance.GetLeagueMapTemplateID(League.ID, i)))
            {
                continue;
            }

            CircuitProgressInfo CPInfo = new CircuitProgressInfo();
            CPInfo.Progress = new Dictionary<string, StarProgress>();
            CPInfo.BookTotalStars = 0;
            CPInfo.BookCurrentStars = 0;

			// Check whether this library is active for this difficulty
			bool isActive = true;
            // The first league's quest line picks which availability table applies: Daily, Main,
            // or the mission table for anything else.
            if (Leagues[0] != null)
            {
                switch (Leagues[0].QuestLine)
                {
                    case QuestLineEnum.Daily:
                    {
                        if (!MiscParams.DifficultyAvailabilityPVEDaily[i])
                        {
                            isActive = false;
                        }
                        break;
                    }

                    case QuestLineEnum.Main:
                    {
                        if (!MiscParams.DifficultyAvailabilityPVEMain[i])
                        {
                            isActive = false;
                        }
                        break;
                    }

                    default:
                    {
                        if (!MiscParams.DifficultyAvailabilityPVEMission[i])
                        {
                            isActive = false;
                        }
                        break;
                    }
                }
            }

			if (!isActive)
			{
				// this map entry is not active, so ignore it
				continue;
			}

            foreach (LeagueData League_ in Leagues)
            {
                // inactive sublibrary. ignore it.
                if (!League_.Active)
                {
                    continue;
                }

                StarProgress Progress = new StarProgress();
                PlayerInfoScript.Instance.SaveData.PVEProgressionData.LeagueQuestCompRate(i, League_, out Progress.TotalStars, out Progress.CurrentStars, _lifetime);

                // FTUE #5 # 6, front-end
                if( League_.ID == "League_FTUE" )
                    Progress.TotalStars -= 3;

                CPInfo.Progress.Add(League_.ID, Progress);
                if (isActive)
                {
                    CPInfo.BookTotalStars += Progress.TotalStars;
                    CPInfo.BookCurrentStars += Progress.CurrentStars;
                }
                // The first active league in the book becomes the entry's league.
                if (LeagueCount == 0)
                {
                    CPInfo.League = League_;
                }

                // Once one league unlocks the entry it stays unlocked, and that also unlocks the
                // cell.
                if (!CPInfo.Unlocked)
                {
                    CPInfo.Unlocked = PlayerInfoScript.Instance.SaveData.PVEProgressionData.LeagueUnlocked(i, League_);
                }

                if (CPInfo.Unlocked)
                {
                    _cell.Unlocked = true;
                }

                // The entry keeps the last league's new-quest count, while the cell total adds up
                // every league.
                CPInfo.NewQuestStackCount = PlayerInfoScript.Instance.SaveData.PVEProgressionData.CountNeverPlayedQuestInLeague(i, League_);
                _cell.TotalNewQuestStackCount += CPInfo.NewQuestStackCount;

                // The unlock names are looked up from the cell's own league, not the league in the
                // loop.
                if (!_cell.Unlocked)
                {
                    _cell.LeagueNameForUnlock = DataManager<QuestDataManager, QuestData>.Instance.GetLeagueNameDictForCircuitToUnlock(_cell.League.ID);
                }

                LeagueCount++;
            }

            if (0 == CPInfo.BookTotalStars)
                continue;

            _cell.ProgressInfo.Add(i.ToString(), CPInfo);
            _cell.Progress.TotalStars += CPInfo.BookTotalStars;
            _cell.Progress.CurrentStars += CPInfo.BookCurrentStars;
        }
    }

    #region Advertisements
    private enum EventCarouselLoadState
    {
        Uninitialized,
        Loading,
        Loaded
    }
    EventCarouselLoadState mEventCarouselGrabBagState = EventCarouselLoadState.Uninitialized;

    /// <summary>
    /// Resetting both makes the next Update request purchasable grab bags again before rebuilding
    /// the carousel.
    /// </summary>
    private void ResetAdvertisementPopulated()
    {
        mAdvertisementPopulated = false;
        mEventCarouselGrabBagState = EventCarouselLoadState.Uninitialized;
    }

    /// <summary>
    /// The first call sends the grab-bag request and returns false. Loaded is set in the callback
    /// whether or not it succeeded, and stays set until ResetAdvertisementPopulated.
    /// </summary>
    private bool CheckEventCarouselLoadingStates()
    {
        if (mEventCarouselGrabBagState == EventCarouselLoadState.Uninitialized)
        {
            mEventCarouselGrabBagState = EventCarouselLoadState.Loading;
            GrabBagManager.Instance.RequestPurchasableBags(GrabBagManager.RequestBagsFilter.Currency, (bool success) =>
            {
                mEventCarouselGrabBagState = EventCarouselLoadState.Loaded;
            });
        }

        return mEventCarouselGrabBagState == EventCarouselLoadState.Loaded;
    }

    /// <summary>
    /// On the first call this only starts the bag request; the carousel is populated by a later
    /// call or by Update.
    /// </summary>
    public void RefreshEventCarousel()
    {
        if (CheckEventCarouselLoadingStates() == true)
        {
            PopulateEventAdvertisement();
        }
    }
    #endregion

    /// <summary>
    /// Runs every frame from Update. With no contract, or a finished one, the bag button hides and
    /// the sale button shows whenever any valid offer exists; with a running contract the sale
    /// button hides and the bag button shows its countdown or collect state.
    /// </summary>
    void UpdateCashContract()
    {
        if (!UIManager.Instance.HCContracts_Active)
            return;

        WPPlayerData.WPCashContract cashContract = PlayerInfoScript.Instance.SaveData.PlayerData.CashContract;
        WPCashContractOffers cashContractOffers = PlayerInfoScript.Instance.SaveData.PlayerData.ValidCashContractOffers;

        // has no contract, or the running contract is finished already
        if (cashContract == null || cashContract.IsContractFinished())
        {
            contractBagButton.ButtonParent.SetActive(false);

            // look for an active offer
            var offer = cashContractOffers.FindAnyValidOffer();
            bool hasOffer = offer != null;
            contractSaleButton.ButtonParent.SetActive(hasOffer);

            if (hasOffer)
            {
                int offerTimeLeft = offer.GetTimeLeft();
                // A time left of int.MaxValue means the offer has no end time, so a plain buy-now
                // label is shown.
                if (offerTimeLeft < int.MaxValue)
                {
                    contractSaleButton.label.gameObject.SetActive(true);
                    // The nobr tags keep the buy word and the time from wrapping apart.
                    contractSaleButton.label.text = "<nobr>" + LORNETIALocalization.Get("!!BUTTON_BUY").ToUpper() + "</nobr> <nobr>" + PlayerInfoScript.BuildSeasonDaysString(offerTimeLeft) + "</nobr>";
                }
                else
                {
                    contractSaleButton.label.text = LORNETIALocalization.Get("!!BUTTON_BUYNOW").ToUpper();
                }
                contractSaleButton.LoadButtonImage(offer.contractData.SideBarAttractIcon);
            }
        }
        else
        {

            contractSaleButton.ButtonParent.SetActive(false);

            // The bag button is shown here only when a base bag is available and is never hidden
            // in this branch.
            if (cashContract.CheckBaseBagAvailability())
            {
                contractBagButton.ButtonParent.SetActive(true);
            }

            // A zero time to the next bag means one can be collected now, so the button switches
            // to the collect label with effects.
            int fin_time = cashContract.GetNextBagAvailableTime();
            if (fin_time == 0)
            {
                contractBagButton.label.text = LORNETIALocalization.Get("!!BUTTON_COLLECT") + "!";
                contractBagButton.InstantiateFx();
                contractBagButton.SwitchContractButtonState(true);
            }
            else
            {
                contractBagButton.label.text = PlayerInfoScript.BuildSeasonDaysString(fin_time);
                contractBagButton.DestroyFx();
                contractBagButton.SwitchContractButtonState(false);
            }
        }
    }

    /// <summary>
    /// Update the info for each of the various buttons in side bar link
    /// </summary>
    void UpdateSidebarLinks()
    {
        // The link list is told whether the contract bag button is visible; targeted offers always
        // get false.
        linkButtonList.Update(contractBagButton != null && contractBagButton.ButtonParent.activeSelf);
        targetedOfferButtonList.Update(false);  // targeted offers will not hide itself when bag is open
    }

    public TFServerOp GetRBEEvents(MessageCallback rbeUpdateCallback)
    {
        return Multiplayer.Multiplayer.GetRulesBasedEvents(SessionManager.Instance.theSession, rbeUpdateCallback);
    }

    MessageCallback RBEFinishCallback = null;

    /// <summary>
    /// The callback is kept until a successful reply, which reloads and fills RBE progression,
    /// shows end toasts, updates the button and then fires the callback once; a failed reply leaves
    /// the callback stored.
    /// </summary>
    public TFServerOp GetRBEEventProgress(MessageCallback callback)
    {
        this.RBEFinishCallback = callback;
        return Multiplayer.Multiplayer.GetRulesBasedEventsProgress(SessionManager.Instance.theSession, OnGetRBEEventProgress);
    }

    private void OnGetRBEEventProgress(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            RBEManager.Instance.LoadRBEProgressionFromPlayerPref();
            RBEManager.Instance.FillEmptyProgressionsToPlayerPref();
            RBEManager.Instance.EventEndToast();
            UpdateRBE();
            MessageCallback tmp = this.RBEFinishCallback;
            this.RBEFinishCallback = null;
            if (tmp != null)
            {
                tmp(success, dict);
            }
        }
    }

    /// <summary>
    /// Handles the color cycling throughout main menu
    /// </summary>
    /// <returns></returns>
    IEnumerator BGColorCycleCo()
    {
        // Plays each tween 3 s apart, then pauses 7 s; with 3 tweens one round takes 16 s. The
        // flag is read only at the top of each round, so the coroutine is also stopped directly.
        while (true)
        {
            if (!BGColorIsAnimating)
                break;

            for (int i = 0; i < BGColorTweens.Length; i++)
            {
                if (BGColorTweens[i] != null)
                    BGColorTweens[i].Play();

                yield return new WaitForSeconds(3.0f);
            }

            yield return new WaitForSeconds(7.0f);
        }
    }

    /// <summary>
    /// Resets every tween to its start so no color stays half-blended after focus is lost.
    /// </summary>
    void StopBGColorCycle()
    {
        foreach (UITweenController tween in BGColorTweens)
        {
            if (tween != null)
                tween.StopAndReset();
        }
    }
}
