/*
 * Moves the front-end title bar in and out as screens change, and sets its title from whichever
 * screen is on top of the UIManager. HideTitleBar and ShowTitleBar are called around a screen
 * transition. Each reads the top screen, returns early for popups and a fixed set of modal
 * screens, and starts tweens. The names HideScreenName and ShowScreenName mark a pending hide or
 * show. While one tween runs, the other request is held and then started from the tween's
 * completion callback. Going to or from the home screen also plays the outer ShowTween or
 * HideTween and animates the settings holder's width. Map screens get difficulty and fight-card
 * panels, and counters follow StackCountManager subscriptions.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Slides a nav bar out with information depending on the screen showing.
/// Most screens are hard coded and any new screens should be added below, for each of the hide or show functions.
/// The GetLastSelected functions are for certain screens that use tabs or multiple variations of the same screen.  They need hard coded as well.
/// </summary>
public class TopMenuTitleBarController : Singleton<TopMenuTitleBarController>
{
    /// <summary>
    /// Outer bar tweens, played only when leaving or returning to the home screen; their completion
    /// callbacks set bHomeButtonShowing and CurrentScreenName.
    /// </summary>
    public UITweenController    		ShowTween;
    public UITweenController    		HideTween;
    /// <summary>
    /// Title-only tweens, played on every non-popup transition and also when the fight-card panel
    /// appears or disappears.
    /// </summary>
    public UITweenController            ShowTitleTween;
    public UITweenController            HideTitleTween;
    public UITweenController            ShowDifficultyTween;
    public UITweenController            HideDifficultyTween;
    public UITweenController            ShowLockedCircuitTween;
    public UITweenController            HideLockedCircuitTween;
    /// <summary>
    /// Its minWidth is animated by TitleBarFlexSequence: it goes from 112 down to 50 when the home
    /// button shows, and back up to 112 when it hides.
    /// </summary>
    public LayoutElement                SettingsHolder;
    /// <summary>
    /// Made non-interactable while the home button is shown, and interactable again when the bar
    /// flexes back for the home screen.
    /// </summary>
    public Button                       SettingsButton;

    // Difficulty states.
    public GameObject                   DifficultySelectObj;
    /// <summary>
    /// ShowDifficulty sets at most one of DifficultySelectObj and DifficultyDisplayObj active, and
    /// Start turns both off.
    /// </summary>
    public GameObject                   DifficultyDisplayObj;
    public ToggleGroup                  DifficultySelectToggle;
    public Toggle                       DifficultySelectNormal;
    public Toggle                       DifficultySelectHard;
    public ToggleGroup                  DifficultyDisplayToggle;
    public Toggle                       DifficultyDisplayNormal;
    public Toggle                       DifficultyDisplayHard;
    public LORNETIATextMeshProUGUI           DifficultyLabel;
    /// <summary>
    /// ShowDifficulty colors the first N images white for the N stars earned on the active quest
    /// and the rest black.
    /// </summary>
    public Image[]                      MapStars;
    public LORNETIATextMeshProUGUI           StarTallyText;
    public GameObject                   StarTallyObject;
    public GameObject                   MatchStarsObject;
    public UITweenController            ShowFightCardInfoTween;
    public UITweenController            HideFightCardInfoTween;
    public GameObject                   FightCardDisplay;
    public Image                        FightCardBG;
    public Image                        FightCardBGGradient;
    public LORNETIATextMeshProUGUI           FightCardTimer;
    public LORNETIATextMeshProUGUI           FightCardMatchesWon;
    public GameObject                   BackButton;
    public LORNETIATextMeshProUGUI           TitleBar;

    [SerializeField] private GameObject    TitleBarRootNode;
    /// <summary>
    /// Badge counts are pushed into these by the StackCountManager change callbacks subscribed in
    /// Start.
    /// </summary>
    [SerializeField] private StackBubbleSpawner NoticeStackSpawner;
    [SerializeField] private StackBubbleSpawner MissionStackSpawner;
    /// <summary>
    /// Takes the description text on every SetQuestLockedTile call, whether or not the locked tween
    /// plays.
    /// </summary>
    [SerializeField] private ScrollTextObject ScrollText;
    
    /// <summary>
    /// Set from UIManager.TopScreen at the start of HideTitleBar and ShowTitleBar. mShowingScreen
    /// is also the target of the home and back button handlers.
    /// </summary>
    private UIScreen                    mHidingScreen;
    private UIScreen                    mShowingScreen;

    /// <summary>
    /// These flags make the hide tweens for the difficulty and fight-card panels play only when the
    /// panel was actually shown.
    /// </summary>
    private bool IsShowingDifficulty        = false;
    private bool IsShowingFightCard         = false;
    /// <summary>
    /// Last locked state passed to SetQuestLockedTile. QuestLockInitialized forces the first call
    /// to play a tween even if the state matches this default.
    /// </summary>
    private bool bShowingQuestLocked        = false;
    
    /// <summary>
    /// Refreshed from MapCylinderController by each CheckCylinderFightCard call; ShowFightCardInfo
    /// and DoTimeUpdate read it.
    /// </summary>
    public FightCard currentFightCard;
    
    public const string                 HomeScreenName          = "frontEnd_main_menu_root";
    /// <summary>
    /// Screen the bar currently represents. It is committed by the show callbacks, set to empty
    /// after a plain title hide, and set to HomeScreenName after a hide to home.
    /// </summary>
    private string						CurrentScreenName       = HomeScreenName;
    /// <summary>
    /// Non-null while a hide is pending. StartHideTween clears it, and ShowTitleBar defers its show
    /// tween while it is set.
    /// </summary>
    private string                      HideScreenName;
    /// <summary>
    /// Non-null while a show is pending or running. The show callbacks clear it, and HideTitleBar
    /// defers its hide while it is set unless the target is home.
    /// </summary>
    private string                      ShowScreenName;

    /// <summary>
    /// Start replaces both arrays, so any values set in the inspector are discarded at startup.
    /// </summary>
    public string[]                     popupScreens;
    /// <summary>
    /// Showing one of these screens keeps the difficulty and fight-card panels instead of hiding
    /// them first.
    /// </summary>
    public string[]                     difficultyScreens;

    /// <summary>
    /// Computed in ShowTitleBar and read again by HideTweenCallback, so a deferred show uses the
    /// value from the ShowTitleBar call that queued it.
    /// </summary>
    private bool                        mLeavingHomeMenu;

    /// <summary>
    /// The same mask must be passed to both SubscribeToChanged and UnsubscribeFromChanged so the
    /// callback is removed in OnDestroy.
    /// </summary>
    private const int                   NOTICE_FLAGS = 1023;

    /// <summary>
    /// Handle to the running width animation, kept so that starting a new one stops the old one
    /// first.
    /// </summary>
    Coroutine                           titleBarFlexCo;
    /// <summary>
    /// Set only when the outer ShowTween completes and cleared when the outer HideTween completes.
    /// While it is set, ShowTitleBarIfNecessary does nothing.
    /// </summary>
    private bool                        bHomeButtonShowing;
    /// <summary>
    /// Set as soon as the outer ShowTween starts, unlike bHomeButtonShowing. It keeps the outer
    /// tweens from replaying while already shown or hidden.
    /// </summary>
    private bool                        isShowTweenShown = false;
    private bool                        QuestLockInitialized = false;

    /// <summary>
    /// Returns true unconditionally; no state is consulted.
    /// </summary>
    public bool IsTitlebarEnabled()
    {
        return true;
    }

    private void SetCurrentScreenName(string _name)
    {
		CurrentScreenName = _name;
	}
    
    /// <summary>
    /// Subscribes to the badge counters, resets the difficulty widgets, fills the screen lists, and
    /// starts the tutorial observer when needed.
    /// </summary>
    private void Start()
    {
        StackCountManager.Instance.SubscribeToChanged(NOTICE_FLAGS, UpdateNoticeStack);
        StackCountManager.Instance.SubscribeToChanged(StackCountType.Stack_Missions, UpdateMissionsStack);

        DifficultySelectObj.SetActive(false);
        DifficultyDisplayObj.SetActive(false);

        popupScreens = new string[]{"all_rps_popup", "all_player_levelup", "frontEnd_activatePromote", "frontEnd_allianceChooseLogo", "frontEnd_bockedUser", "frontEnd_cash_contract_details", "frontEnd_credits", "frontEnd_daily_reward", "frontEnd_faction_perks", "frontEnd_faction_ss_heal_request", "frontEnd_factionfeud_brawl_help", "frontEnd_factionfeud_modals", "frontEnd_factionFeud_opponentSelection", "frontEnd_factionfeud_prizepopup", "frontEnd_factionFeud_warAnims", "frontEnd_fight_card_modals", "frontEnd_fight_card_rules", "frontEnd_fight_card_rewards", "frontEnd_fight_card_results", "frontEnd_find_item", "frontEnd_gacha_result", "frontEnd_gear_equip", "frontEnd_gear_level_up", "frontEnd_grabBag", "frontEnd_inventory_modal", "frontEnd_loot_info", "frontEnd_mailRewardEarned", "frontEnd_mailReveal", "frontEnd_mission_main", "frontEnd_more_menu", "frontEnd_player_profile", "frontEnd_poster_detail", "frontEnd_pvp_leaderboard_rewards", "frontEnd_pvp_milestone_rewards", "frontEnd_pvp_tournament_rules", "frontEnd_rbe_event_list", "frontEnd_rbe_event_details", "frontEnd_rbe_rewards", "frontEnd_store_pack_popup", "frontEnd_upgradeSequence"};

        difficultyScreens = new string[] {"frontEnd_cylinder", "frontEnd_event"};


        // The observer starts only if the tutorial is still incomplete at startup. A tutorial
        // completed earlier never starts it.
        if (MisaFen.Singleton<TutorialController>.HasInstance && !MisaFen.Singleton<TutorialController>.Instance.IsFTUEComplete())
        {
            StartCoroutine(TutorialObserver());
        }
    }

    /// <summary>
    /// Waits one frame, then calls ShowTitleBarIfNecessary every frame for as long as the tutorial
    /// controller exists and the tutorial is incomplete.
    /// </summary>
    private IEnumerator TutorialObserver()
    {
        yield return null;

        while (MisaFen.Singleton<TutorialController>.HasInstance && !MisaFen.Singleton<TutorialController>.Instance.IsFTUEComplete())
        {
            ShowTitleBarIfNecessary();
            yield return null;
        }
    }

    /// <summary>
    /// Fallback that brings the bar out when no transition did. It acts only when the home button
    /// is not showing, the UIManager is not busy, the top screen exists and is not home, and
    /// neither outer tween is playing. Passing true lets StartShowTween play the outer tween if it
    /// has not been shown.
    /// </summary>
    public void ShowTitleBarIfNecessary()
    {
        if (!bHomeButtonShowing && !MisaFen.Singleton<UIManager>.Instance.isScreenBusy)
        {
            UIScreen screen = MisaFen.Singleton<UIManager>.Instance.TopScreen();

            if (screen != null
                && screen.m_PrefabShortName != HomeScreenName
                && ShowTween != null && !ShowTween.AnyTweenPlaying()
                && HideTween != null && !HideTween.AnyTweenPlaying())
            {
                StartShowTween(true);
            }
        }
    }

    /// <summary>
    /// Removes both subscriptions with the same arguments used in Start, and only while
    /// StackCountManager still has an instance.
    /// </summary>
    protected override void OnDestroy()
    {
        if (MisaFen.Singleton<StackCountManager>.HasInstance)
        {
            MisaFen.Singleton<StackCountManager>.Instance.UnsubscribeFromChanged(NOTICE_FLAGS, UpdateNoticeStack);
            MisaFen.Singleton<StackCountManager>.Instance.UnsubscribeFromChanged(StackCountType.Stack_Missions, UpdateMissionsStack);
        }

        base.OnDestroy();
    }

    private void UpdateNoticeStack(int count)
    {
        NoticeStackSpawner.SetCount(count);
    }

    private void UpdateMissionsStack(int count)
    {
        MissionStackSpawner.SetCount(count);
    }

    /// <summary>
    /// Called with the screen about to appear, or with an empty name when going back. The early
    /// returns leave the bar as it is for popups, for same-screen moves, when hiding the home
    /// screen, and for each listed modal screen. Two modal names do hide the bar when
    /// TopMenuController is heading home. Otherwise the method records the pending hide, works out
    /// whether the destination is home, and starts or defers the hide tween.
    /// </summary>
    public void HideTitleBar(bool goBackward = true, string nextShowingShortName = "")
    {
        mHidingScreen = MisaFen.Singleton<UIManager>.Instance.TopScreen();

        // A popup target leaves everything untouched, including the fight-card refresh below.
        bool Match = (Array.IndexOf(popupScreens, nextShowingShortName) > -1);
        
        if (Match)
        {
            return;
        }
        
        if (mHidingScreen != null)
        {
            // Refreshes currentFightCard; when there is no card it also parks the fight-card
            // display.
            CheckCylinderFightCard();

            // Panels are cleared only for a named, different destination. Going back with an empty
            // name keeps them.
            if (mHidingScreen.m_PrefabShortName != nextShowingShortName && !Match && !String.IsNullOrEmpty(nextShowingShortName))
            {
                ShowDifficulty(false, false, false, false);
                ShowFightCardInfo(false);
            }

            // in here because faction_feud started being called from the cylinder and throwing it off
            if (!goBackward && mShowingScreen != null && mShowingScreen.m_PrefabShortName == "frontEnd_cylinder" && mHidingScreen.m_PrefabShortName == "frontEnd_cylinder" )
            {
                return;
            }

            if (mHidingScreen.m_PrefabShortName == nextShowingShortName )
            {
                return;
            }

            // Hiding the home screen itself never moves the bar.
            if (mHidingScreen.m_PrefabShortName == HomeScreenName)
            {
                return;
            }

            // Leaving the default roster move screen keeps the bar unless the destination is home.
            // Entering it always keeps the bar.
            if( (mHidingScreen.m_PrefabShortName == "frontEnd_roster_move_default" && nextShowingShortName != HomeScreenName) ||
                nextShowingShortName == "frontEnd_roster_move_default" )
            {
                return;
            }

            if ( mHidingScreen.m_PrefabShortName == "frontEnd_faction_perks" ||
                 nextShowingShortName == "frontEnd_faction_perks" )
            { // here because you can get here from the ranking screen
                return;
            }

            if ( mHidingScreen.m_PrefabShortName == "frontEnd_more_menu" ||
                 nextShowingShortName == "frontEnd_more_menu" )
            {
                return;
            }

            if ( mHidingScreen.m_PrefabShortName == "frontEnd_credits" ||
                 nextShowingShortName == "frontEnd_credits" )
            {
                return;
            }
            
            if ( mHidingScreen.m_PrefabShortName == "frontEnd_blocked_user" ||
                 nextShowingShortName == "frontEnd_blocked_user" )
            {
                return;
            }

            if ( mHidingScreen.m_PrefabShortName == "frontEnd_pvp_tournament_rules" ||
                nextShowingShortName == "frontEnd_pvp_tournament_rules" )
            {
                return;
            }

            if ( mHidingScreen.m_PrefabShortName == "frontEnd_pvp_milestone_rewards" ||
                nextShowingShortName == "frontEnd_pvp_milestone_rewards" )
            {
                return;
            }

            if ( mHidingScreen.m_PrefabShortName == "frontEnd_gacha_table" ||
                nextShowingShortName == "frontEnd_gacha_table" )
            {
                return;
            }

            if( mHidingScreen.m_PrefabShortName == "frontEnd_inventory_modal" ||
                nextShowingShortName == "frontEnd_inventory_modal" )
            {
                return;
            }

            if( mHidingScreen.m_PrefabShortName == "all_rps_popup" ||
                nextShowingShortName == "all_rps_popup" )
            {
                return;
            }

            if( mHidingScreen.m_PrefabShortName == "frontEnd_poster_detail" ||
                nextShowingShortName == "frontEnd_poster_detail" )
            {
                return;
            }
            if( mHidingScreen.m_PrefabShortName == "frontEnd_grabBag" ||
                nextShowingShortName == "frontEnd_grabBag" )
            {
                return;
            }

            if ( mHidingScreen.m_PrefabShortName == "frontEnd_daily_reward" ||
                 nextShowingShortName == "frontEnd_daily_reward" )
            {
                return;
            }

            if ( mHidingScreen.m_PrefabShortName == "frontEnd_store_pack_popup" ||
                nextShowingShortName == "frontEnd_store_pack_popup" )
            {
                return;
            }

            if ( mHidingScreen.m_PrefabShortName == "frontEnd_roster_move_equip" ||
                nextShowingShortName == "frontEnd_roster_move_equip" )
            {
                return;
            }

            // For these two modal screens the bar stays in place unless TopMenuController is
            // heading home, in which case the hide continues.
            if (mHidingScreen.m_PrefabShortName == "frontEnd_fight_card_modals" ||
                nextShowingShortName == "frontEnd_fight_card_modals")
            {
                if (!MisaFen.Singleton<TopMenuController>.Instance.isHeadingHome)
                    return;
            }

            if (mHidingScreen.m_PrefabShortName == "frontEnd_factionfeud_modals" ||
                nextShowingShortName == "frontEnd_factionfeud_modals" )
            {
                if (!MisaFen.Singleton<TopMenuController>.Instance.isHeadingHome)
                    return;
            }
            
            if (mHidingScreen.m_PrefabShortName == "frontEnd_fight_card_rules" ||
                nextShowingShortName == "frontEnd_fight_card_rules" )
            {
                return;
            }
            
            if (mHidingScreen.m_PrefabShortName == "frontEnd_fight_card_rewards" ||
                nextShowingShortName == "frontEnd_fight_card_rewards" )
            {
                return;
            }

            if (mHidingScreen.m_PrefabShortName == "frontEnd_fight_card_lose_match" ||
                nextShowingShortName == "frontEnd_fight_card_lose_match" )
            {
                return;
            }

            if (mHidingScreen.m_PrefabShortName == "frontEnd_fight_card_results" ||
                nextShowingShortName == "frontEnd_fight_card_results" )
            {
                return;
            }
            
            // Only hiding this screen is checked; going to it as the next screen does not stop the
            // hide.
            if (mHidingScreen.m_PrefabShortName == "frontEnd_find_item")
            {
                return;
            }

            // Do not hide the same screens.
            if (HideScreenName == mHidingScreen.m_PrefabShortName && !MisaFen.Singleton<TopMenuController>.Instance.isHeadingHome)
            {
                return;
            }


            // Marks the hide as pending. StartHideTween clears it again, so it stays set only when
            // the hide is deferred.
            HideScreenName				    = mHidingScreen.m_PrefabShortName;
            bool bShowMainMenu              = false;

            // Based on if this being transitioned to is the main menu or another menu, handle the proper animations.
            if (string.IsNullOrEmpty(nextShowingShortName))
            {
                // Going back: the destination is home when the screen under the top is the home
                // screen.
                UIScreen screen = MisaFen.Singleton<UIManager>.Instance.UnderTopScreen();
                bShowMainMenu = (screen.m_PrefabShortName == HomeScreenName);
                if (!bShowMainMenu)
                {
                    // Otherwise the stack is scanned from index ScreenCount-1 down to 1 for any
                    // screen that uses the title bar; index 0 is never checked. If none is found
                    // the move counts as going home. For example, with ScreenCount 1 the loop does
                    // not run, so bShowMainMenu becomes true.
                    bool foundValidInundation = false;

                    for (int i = MisaFen.Singleton<UIManager>.Instance.ScreenCount - 1; i >= 1; i--)
                    {
                        if (MisaFen.Singleton<UIManager>.Instance.ScreenList[i].usesTitleBar)
                        {
                            foundValidInundation = true;
                            break;
                        }
                    }

                    if (!foundValidInundation)
                    {
                        bShowMainMenu = true;
                    }
                }
            }

            else 
            {
                // A named destination counts as home only when it is the home screen itself.
                bShowMainMenu = (nextShowingShortName == HomeScreenName);
            }

            // With no show pending, the hide starts now. If a show is running, only a hide to home
            // starts at once. Any other hide is left in HideScreenName, and ShowTweenCallback or
            // ShowHomeButtonTweenCallback runs it when the show finishes.
            if (ShowScreenName == null )
            {
                StartHideTween(bShowMainMenu);
            }
            else
            {
                if ( bShowMainMenu )
                {
                    StartHideTween(bShowMainMenu);
                }

                // If the screen being hidden is the one whose show is pending, the deferred hide
                // is dropped so the show's callback does not undo it.
                if ( ShowScreenName == HideScreenName )
                {
                    HideScreenName = null;
                }
            }       
        }
    }

    /// <summary>
    /// Lets other code set the pending show name directly, which changes how HideTitleBar and the
    /// hide callbacks behave.
    /// </summary>
    public void SetShowScreenName(string _scr)
    {
        ShowScreenName = _scr;
    }

    /// <summary>
    /// Runs when a title-only hide finishes. The bar then represents no screen, and a show queued
    /// during the hide starts now.
    /// </summary>
    public void HideTweenCallback()
    {
        SetCurrentScreenName(string.Empty);

        if ( ShowScreenName != null )
        {
            StartShowTween(mLeavingHomeMenu);
        }
    }

    /// <summary>
    /// Runs when the outer HideTween finishes. The bar now represents home, and any pending show is
    /// cancelled.
    /// </summary>
    public void HideTweenToHomeCallback()
    {
        bHomeButtonShowing = false;
        SetCurrentScreenName(HomeScreenName);
        ShowScreenName = null;
    }

    /// <summary>
    /// Clears the pending hide first, so a show callback will not start it a second time.
    /// </summary>
    private void StartHideTween(bool enteringMain = true)
    {
        HideScreenName = null;

        if (enteringMain)
        {
            // The outer bar hides only if it was shown. The settings holder then widens back to
            // 112, and the title hides with no callback.
            if (isShowTweenShown)
            {          
                isShowTweenShown = false;
                HideTween.PlayWithCallback(HideTweenToHomeCallback, true);
                StartTitleBarFlex(false);
            }

            HideTitleTween.Play();
        }
        else
        {
            // Non-home hide: only the title tween plays, and its callback may start a queued show.
            HideTitleTween.PlayWithCallback(HideTweenCallback, true);
        }       
    }

    /// <summary>
    /// Stops the current width animation, if any, and forgets its handle.
    /// </summary>
    void StopTitleBarFlex()
    {
        if(titleBarFlexCo != null)
            StopCoroutine(titleBarFlexCo);
       
        titleBarFlexCo = null;
    }

    /// <summary>
    /// Stopping first keeps two coroutines from writing minWidth at once. The settings button is
    /// disabled while the home button is shown.
    /// </summary>
    void StartTitleBarFlex(bool showHomeButton)
    {
        StopTitleBarFlex();

        SettingsButton.interactable = !showHomeButton;
        titleBarFlexCo = StartCoroutine(TitleBarFlexSequence(showHomeButton));        
    }

    /// <summary>
    /// Interpolates minWidth over 0.2 seconds with pct = clamp(elapsed / 0.2). For example, when
    /// showing the home button, after 0.1 s pct is 0.5 and the width is Lerp(112, 50, 0.5) = 81.
    /// The final assignment sets the width exactly to the end value.
    /// </summary>
    IEnumerator TitleBarFlexSequence(bool showHomeButton)
    {
        float animLength = 0.2f;
        float timePassed = 0;
        float pct = 0;
        float startWidth = (showHomeButton) ? 112 : 50;
        float endWidth = (showHomeButton) ? 50 : 112;

        while(pct < 1.0f)
        {
            timePassed += Time.deltaTime;
            pct = Mathf.Clamp01(timePassed / animLength);

            SettingsHolder.minWidth = Mathf.Lerp(startWidth, endWidth , pct);
            yield return 0;
        }

        SettingsHolder.minWidth = endWidth;
    }

    /// <summary>
    /// Called when a screen appears. It picks the title from UIPrefabs or a per-screen override,
    /// then shows or hides the difficulty and fight-card panels. It starts the show tween only if
    /// the target differs from both the current and the pending screen. onTitleBarShown is invoked
    /// right after the tween starts, and only when the tween is not deferred behind a pending hide.
    /// </summary>
    public void ShowTitleBar(string ShowingShortName = "", Action onTitleBarShown = null)
    {
        // while heading home, only the home screen is handled here.
        if (MisaFen.Singleton<TopMenuController>.Instance.isHeadingHome && ShowingShortName != HomeScreenName)
        {
            return;
        }

        mShowingScreen				    = MisaFen.Singleton<UIManager>.Instance.TopScreen();

        // Matching the arrays against the name passed in, not the top screen's name, decides popup
        // skipping and whether the panels are kept.
        bool Match 	                    = (Array.IndexOf(popupScreens, ShowingShortName) > -1);
        bool MatchDiffScreens           = (Array.IndexOf(difficultyScreens, ShowingShortName) > -1);

        if (Match)
        {
            return;
        }

        // Panels are cleared unless the target is a difficulty screen or is already the pending
        // show.
        if (!Match && !MatchDiffScreens && ShowScreenName != mShowingScreen.m_PrefabShortName)
        {
            ShowDifficulty(false, false, false, false);
            ShowFightCardInfo(false);
        }

        if (mShowingScreen != null)
        {
            // Default title. At most one of the branches below replaces it, because each one tests
            // a different screen name.
            string title = UIPrefabs.GetTitle(mShowingScreen.m_PrefabShortName);
            CheckCylinderFightCard();
            
            // A show for this screen is already pending or running, so the rest is skipped.
            if (ShowScreenName == mShowingScreen.m_PrefabShortName)
            {
                return;
            }

            // Reaching the home screen ends the heading-home state that blocks other names at the
            // top of this method.
            if (mShowingScreen.m_PrefabShortName == HomeScreenName)
            {
                MisaFen.Singleton<TopMenuController>.Instance.isHeadingHome = false;
                return;
            }

            if (mShowingScreen.m_PrefabShortName == string.Empty)
            {
                return;
            }
            if ( mShowingScreen.m_PrefabShortName == "frontEnd_faction_perks" )
            { // here because you can get here from the ranking screen
                return;
            }
            if ( mShowingScreen.m_PrefabShortName == "frontEnd_more_menu" )
            {
                return;
            }
            if ( mShowingScreen.m_PrefabShortName == "frontEnd_blocked_user")
            {
                return;
            }

            if (mShowingScreen.m_PrefabShortName == "frontEnd_fight_card_hub")
            {
                ShowFightCardInfo(false);
                // The as-cast is used as a Unity object truth test, so a screen of another type
                // keeps the default title.
                if (mShowingScreen as FightClubController)
                {
                    FightClubController currentController = mShowingScreen as FightClubController;
                    title = LORNETIALocalization.Get(currentController.currentFightCard.League.Name);
                }
            }
            if (mShowingScreen.m_PrefabShortName == "frontEnd_inventory_grid")
            {
                title = GetInventoryPanelState();
            }
            if (mShowingScreen.m_PrefabShortName == "frontEnd_allianceMain")
            {
                title = GetAlliancePanelState();
            }
            if (mShowingScreen.m_PrefabShortName == "frontEnd_pvp_offensive")
            {
                title = GetLastSelectedPVPPrematch();
            }
            if (mShowingScreen.m_PrefabShortName == "frontEnd_roster_default")
            {
                // Keeps the default title unless the roster screen is in wrestler-select mode.
                title = (GetRosterInventoryPanel() == string.Empty ) ? title : GetRosterInventoryPanel();
            }

            if ( mShowingScreen.m_PrefabShortName == "frontEnd_battle_pve" )
            {
                title = GetLastSelectedBattleMode();
            }

            if (mShowingScreen.m_PrefabShortName == "frontEnd_gacha_details")
            {
                title = GetLastSelectedGacha();
            }
            // Cylinder screen: an active fight card shows the fight-card panel and the league
            // name. Otherwise the tour title is shown, with the difficulty panel showing the star
            // tally and a changeable difficulty.
            if (mShowingScreen.m_PrefabShortName == "frontEnd_cylinder")
            {
                if (CheckCylinderFightCard())
                {
                    ShowFightCardInfo(true);
                    title = currentFightCard.League.Name;
                }
                else
                {
                    title = GetLastSelectedTour();
                    ShowDifficulty(true, false, true, true);
                }
            }
            // Event screen: the quest title is the default. A fight card replaces it with the
            // selected quest, or with the league name. During the faction feud the difficulty
            // panel hides; otherwise it shows the active quest's stars with the difficulty fixed.
            if (mShowingScreen.m_PrefabShortName == "frontEnd_event")
            {
                bool FFActive = MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud;

                title = GetLastSelectedQuest();
                
                if (CheckCylinderFightCard())
                {
                    ShowFightCardInfo(true);

                    MapCylinderStackController stackController = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<MapCylinderStackController>();

                    PVEQuestInfoTileScript PVEQuestInfoTile = stackController != null ? stackController.eventInfoScreen : null;

                    if (PVEQuestInfoTile != null)
                    {
                        QuestData questData = PVEQuestInfoTile.GetLastSelectedQuest();
                        // With no quest selected yet, the league name is used instead.
                        title = questData != null ? questData.LevelNo + " - " + questData.LevelName.Get() : currentFightCard.League.Name; 
                    }
                    else
                    {
                        title = currentFightCard.League.Name;
                    }
                }
                else if (FFActive)
                {
                    ShowDifficulty(false);
                    title = "!!NAV_TITLE_FACTION_FEUD".Get();
                }
                else
                {
                    ShowDifficulty(true, true, false, false);
                }
            }

            if ( mShowingScreen.m_PrefabShortName == "frontEnd_pvp_hub" )
            {
                title = GetPVPSeasonTitle();
            }
            
            if (mShowingScreen.m_PrefabShortName == "frontEnd_allianceCreate" && MisaFen.Singleton<UIManager>.Instance.DevFactionV2_Active)
            {
                title = GetFactionEditTitle();
            }

            // The feud title needs the manager, its current feud and the feud name all non-null.
            // In the brawling state a fixed key is used instead of the feud name.
            if( mShowingScreen.m_PrefabShortName == "frontEnd_factionFeud"
                && MisaFen.Singleton<FactionFeudManager>.Instance != null
                && MisaFen.Singleton<FactionFeudManager>.Instance.curFactionFeud != null
                && MisaFen.Singleton<FactionFeudManager>.Instance.curFactionFeud.Name != null)
            {
                if (MisaFen.Singleton<FactionFeudManager>.Instance.curState == FactionFeudManager.State.Brawling)
                {
                    title = "!!FF_BRAWL2".Get();
                }
                else
                {
                    title = MisaFen.Singleton<FactionFeudManager>.Instance.curFactionFeud.Name;
                }
            }

            if ( mShowingScreen.m_PrefabShortName == "frontEnd_rbe_event_details" )
            {
                title = GetRBEEventTitle();
            }

            // An empty title leaves the bar's text and tweens untouched. For example,
            // frontEnd_battle_pve with no ModeSelectPVEController screen open gives an empty
            // title.
            if(string.IsNullOrEmpty(title))
                return;

            // Every title goes through the Get() extension here. Helpers such as
            // GetLastSelectedBattleMode return raw "!!" strings that are only passed through Get()
            // at this point.
            TitleBar.text = title.Get().ToUpper();

            if (CurrentScreenName != ShowingShortName && ShowScreenName != ShowingShortName)
            {


				ShowScreenName				= ShowingShortName;
				// True when the bar showed nothing or home. For example, coming from home gives
				// true, so the outer ShowTween plays if not yet shown. Coming from another titled
				// screen gives false, so only the title tween runs with ShowTweenCallback.
				mLeavingHomeMenu			= (string.IsNullOrEmpty(CurrentScreenName) || CurrentScreenName == HomeScreenName);

				// While a hide is pending the show waits. HideTweenCallback starts it once the
				// title-only hide finishes.
				if (HideScreenName == null )
				{
					StartShowTween(mLeavingHomeMenu);
                    if (onTitleBarShown != null)
                        onTitleBarShown();
				}
            }
        }
    }

    /// <summary>
    /// Commits the finished show as the current screen, clears the pending show, and runs a hide
    /// deferred by HideTitleBar.
    /// </summary>
    public void ShowTweenCallback()
    {
		SetCurrentScreenName(ShowScreenName);
		ShowScreenName = null;
        if (HideScreenName != null)
        {
			StartHideTween();
        }
    }

    /// <summary>
    /// Same as ShowTweenCallback, but runs when the outer ShowTween finishes, so it also marks the
    /// home button as showing.
    /// </summary>
    public void ShowHomeButtonTweenCallback()
    {
        bHomeButtonShowing = true;
        SetCurrentScreenName(ShowScreenName);       
        ShowScreenName = null;
        if (HideScreenName != null)
        {
            StartHideTween();
        }

    }

    /// <summary>
    /// Mirror of StartHideTween. The outer ShowTween and the narrowing of the settings holder
    /// happen only once until a hide to home, and the title tween plays each time.
    /// </summary>
    private void StartShowTween(bool leavingMain = true)
    {
        if (leavingMain)
        {
            if (!isShowTweenShown)
            {
                isShowTweenShown = true;
                ShowTween.PlayWithCallback(ShowHomeButtonTweenCallback, true);
                StartTitleBarFlex(true);
            }
            ShowTitleTween.Play();
        }
        else
        {
            ShowTitleTween.PlayWithCallback(ShowTweenCallback, true);
        }
    }

    /// <summary>
    /// Sends home through the screen captured by the last ShowTitleBar call, or through
    /// TopMenuController when none was captured.
    /// </summary>
    public void OnClickHome()
    {
        if (mShowingScreen != null)
        {
            mShowingScreen.Home();
        }
        else
        {
            MisaFen.Singleton<TopMenuController>.Instance.OnClickHome();
        }
    }

    public void OnClickBack()
    {
        // Goes back through the screen captured by the last ShowTitleBar call.
        mShowingScreen.Back();
    }

    /// <summary>
    /// Reads the card straight from MapCylinderController. The local variable shadows the field, so
    /// the field is not updated.
    /// </summary>
    public void OnClickFightCardRewards()
    {
        var 	  currentFightCard		= MisaFen.Singleton<MapCylinderController>.Instance.currentFightCard;
        
        MisaFen.Singleton<FightCardManager>.Instance.DisplayRewardsScreen(currentFightCard);
    }
    
    /// <summary>
    /// The text is always reset, but a tween plays only when the locked state changes or on the
    /// first call. For example, a first call with false plays the hide tween, and a second false
    /// call plays nothing.
    /// </summary>
    public void SetQuestLockedTile(bool _lock, string _desc)
    {
        ScrollText.ResetText(_desc);
        
        if ((bShowingQuestLocked != _lock) || !QuestLockInitialized)
        {
            
            QuestLockInitialized = true;
            if (_lock)
            {
                ShowLockedCircuitTween.Play();
                bShowingQuestLocked = true;
            }
            else
            {
                HideLockedCircuitTween.Play();
                bShowingQuestLocked = false;
            }
        }
        
    }

    /// <summary>
    /// When show is true, fills the difficulty label, optional star tally and match stars, and the
    /// toggles, then plays the show tween. When show is false, plays the hide tween only if the
    /// panel was shown.
    /// </summary>
    private void ShowDifficulty(bool show, bool showStars = false, bool showStarTally = false, bool canChangeDifficulty = false)
    {
        if (show)
        {
            MatchStarsObject.SetActive(showStars);
            StarTallyObject.SetActive(showStarTally);


            int difficulty          = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();
            
            string text = string.Empty;
            // Only difficulties 0, 1 and 2 have labels; any other value leaves the label empty.
            switch(difficulty)
            {
                case 0:
                    text = "!!MODE_NORMAL".Get();
                    break;

                case 1:
                    text = "!!MODE_HARD".Get();
                    break;

                case 2:
                    text = "!!MODE_HELL".Get();
                    break;

            }

            
            DifficultyLabel.text = text;

            LeagueData LeagueToPopulate = MisaFen.Singleton<MapCylinderController>.Instance.LeagueToPopulate;

            // Sums the stars earned on each quest of the league at the current difficulty.
            // Negative counts are clamped to 0, and each quest adds 3 possible stars. For example,
            // quests with 3, 2, -1 and 0 stars give "5/12", and in League_FTUE "5/9". With no
            // league the text is "0/0".
            if (showStarTally)
            {
                // setup the star values
                WPPVEProgressionData progression = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;

                int totalStarCount = 0;
                int totalPossibleStars = 0;

                if (LeagueToPopulate != null)
                {
                    foreach (QuestData data in LeagueToPopulate.QuestsWithDifficulty[difficulty])
                    {
                        int starCount = 0;
                        progression.GetQuestStarCount(difficulty, data, out starCount);

                        starCount = Mathf.Max(starCount, 0);

                        totalStarCount += starCount;
                        totalPossibleStars += 3;
                    }

                    if (LeagueToPopulate.ID == "League_FTUE")
                        totalPossibleStars -= 3;
                }

                StarTallyText.text = totalStarCount.ToString() + "/" + totalPossibleStars.ToString();
            }

            // With starCount 2 and three images, the result is white, white, black.
            if (showStars)
            {
                WPPVEProgressionData PVEProgressionData = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
                int starCount = 0;
                QuestData data = MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
                PVEProgressionData.GetQuestStarCount(difficulty, data, out starCount);

                int count = 0;

                for (; count < starCount; count++)
                    MapStars[count].color = Color.white;

                for (; count < MapStars.Length; count++)
                    MapStars[count].color = Color.black;
            }

            // Difficulty controls appear only when the league has at least one quest at difficulty
            // 1. A selectable or a read-only toggle pair is then chosen. Difficulty 2 falls to the
            // default case, which turns the Normal toggle on.
            if (LeagueToPopulate != null && LeagueToPopulate.QuestsWithDifficulty[1].Count > 0)
            {
                if (canChangeDifficulty)
                {
                    DifficultySelectObj.SetActive(true);
                    DifficultyDisplayObj.SetActive(false);

                    switch (difficulty)
                    {
                        case 1:
                            DifficultySelectHard.isOn = true;
                            DifficultySelectNormal.isOn = false;
                            break;
                        default:
                            DifficultySelectNormal.isOn = true;
                            DifficultySelectHard.isOn = false;
                            break;
                    }

                }
                else
                {
                    DifficultySelectObj.SetActive(false);
                    DifficultyDisplayObj.SetActive(true);

                    switch (difficulty)
                    {
                        case 1:
                            DifficultyDisplayHard.isOn = true;
                            DifficultyDisplayNormal.isOn = false;
                            break;
                        default:
                            DifficultyDisplayNormal.isOn = true;
                            DifficultyDisplayHard.isOn = false;
                            break;
                    }
                }
            }
            else
            {
                DifficultySelectObj.SetActive(false);
                DifficultyDisplayObj.SetActive(false);
            }

            // Plays on every show call, even when the panel is already shown.
            ShowDifficultyTween.Play();
            IsShowingDifficulty = true;
        }
        else if (IsShowingDifficulty)
        {
            HideDifficultyTween.Play();
            IsShowingDifficulty = false;
        }
    }

    /// <summary>
    /// Pulls the current fight card from MapCylinderController. When there is none, it parks the
    /// display at local position (0, 70, 0) with alpha 0. Returns whether a card exists.
    /// </summary>
    public bool CheckCylinderFightCard()
    {
        currentFightCard               = MisaFen.Singleton<MapCylinderController>.Instance.currentFightCard;

        if (currentFightCard == null)
        {
            FightCardDisplay.transform.localPosition = new Vector3(0, 70, 0);
            FightCardDisplay.GetComponent<CanvasGroup>().alpha = 0;
        }

        return currentFightCard != null;
    }

    /// <summary>
    /// A show request while heading home is treated as a hide. A show with no card recurses into
    /// the hide branch.
    /// </summary>
    public void ShowFightCardInfo(bool show)
    {
        if (show && !MisaFen.Singleton<TopMenuController>.Instance.isHeadingHome)
        {

            if (currentFightCard != null)
            {
                TitleBar.text = LORNETIALocalization.Get(currentFightCard.League.Name).ToUpper();
                // Starts a new timer coroutine on every show call with a card.
                StartCoroutine(DoTimeUpdate());
                string matchText = "!!FC_MATCHES_WON".Get();
                FightCardMatchesWon.text = matchText + ": " + currentFightCard.GetNextUnlockedQuestIndex();

                FightCardBG.color = currentFightCard.Data.SecondaryColor_1;

                // The panel and title tweens play only on a change from hidden to shown, or the
                // reverse below.
                if (!IsShowingFightCard)
                {
                    IsShowingFightCard = true;
                    ShowFightCardInfoTween.Play();
                    ShowTitleTween.Play();
                }
            }
            else
            {
                ShowFightCardInfo(false);
            }
        }
        else
        {
            if (IsShowingFightCard)
            {
                IsShowingFightCard = false;
                HideFightCardInfoTween.Play();
                HideTitleTween.Play();
            }

            StopCoroutine(DoTimeUpdate());
        }
    }

    /// <summary>
    /// Every second, sets the timer text from the card's remaining time. Because the loop condition
    /// is checked after the wait, the last text shown is for 0 remaining. It exits early if the
    /// card becomes null.
    /// </summary>
    private IEnumerator DoTimeUpdate()
    {
        WaitForSeconds wait = new WaitForSeconds(1f);

        uint time;

        do
        {
            if (currentFightCard == null)
            {
                StopCoroutine(DoTimeUpdate());
                yield break;
            }

            time = currentFightCard.GetTimeRemaining();
            FightCardTimer.text = PlayerInfoScript.BuildSeasonDaysString((int)time);

            yield return wait;

        } while (time > 0);
    }

    #region internal states
    /// <summary>
    /// Builds "LevelNo - LevelName" for the quest last selected on the map stack screen, or only
    /// the level name when LevelNo is empty. Returns empty when there is no stack screen, info tile
    /// or quest.
    /// </summary>
    private string GetLastSelectedQuest()
    {
        string text = string.Empty;

        MapCylinderStackController stackController = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<MapCylinderStackController>();

        PVEQuestInfoTileScript PVEQuestInfoTile = stackController != null ? stackController.eventInfoScreen : null;

        if (PVEQuestInfoTile != null)
        {
            QuestData questData = PVEQuestInfoTile.GetLastSelectedQuest();

            if (questData != null)
            {
                text = !String.IsNullOrEmpty(questData.LevelNo) ? questData.LevelNo + " - " + questData.LevelName.Get() : questData.LevelName.Get();
            }
        }

        return text;
    }

    /// <summary>
    /// Prefers the league the map cylinder will populate, with book leagues shown as "BookName -
    /// Name". Falls back to the focus league of an open ModeSelectPVEController, and returns empty
    /// when neither exists.
    /// </summary>
    private string GetLastSelectedTour()
    { 
        string text = string.Empty;

        if (MisaFen.Singleton<MapCylinderController>.Instance.LeagueToPopulate != null)
        {
            LeagueData data = MisaFen.Singleton<MapCylinderController>.Instance.LeagueToPopulate;

            if (data.IsBook)
            {
                text = data.BookName.Get() + " - " + data.Name.Get();
            }
            else
            {
                text = data.Name.Get();
            }

            return text;
        }
        
        ModeSelectPVEController PVE = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<ModeSelectPVEController>();

        if (PVE && PVE.FocusLeague != null)
        {
            text = PVE.FocusLeague.BookName.Get() + " - " + PVE.FocusLeague.Name.Get();
        }

        return text;
    }

    /// <summary>
    /// Returns raw keys for the LTE and PVE modes; any other mode, or no screen, yields empty.
    /// </summary>
    private string GetLastSelectedBattleMode()
    {
        string text = string.Empty;
        ModeSelectPVEController PVE = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<ModeSelectPVEController>();

        if (PVE != null)
        {
            ModeSelectPVEController.Mode mode = PVE.mode;

            if (mode == ModeSelectPVEController.Mode.LTE)
            {
                text = "!!NAV_TITLE_LTE";
            }

            if (mode == ModeSelectPVEController.Mode.PVE)
            {
                text = "!!MODE_PVE";
            }
        }

        return text;
    }

    /// <summary>
    /// Gives a title only in wrestler-select mode; otherwise the caller keeps its default.
    /// </summary>
    private string GetRosterInventoryPanel()
    {
        string text = String.Empty;

        RosterInventoryController roster = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<RosterInventoryController>();

        if (roster != null)
        {
            RosterInventoryController.MenuMode mode = roster.GetCurrentInventoryMode();

            if (mode == RosterInventoryController.MenuMode.WrestlerSelect)
            {
                text = "!!PVP_SELECT_SUPERSTAR";
            }
        }

        return text;
    }

    /// <summary>
    /// Revenge takes priority over defensive, and both over the default opponent-select key.
    /// </summary>
    private string GetLastSelectedPVPPrematch()
    {
        string text = string.Empty;

        PVPOffensiveSSController controller = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<PVPOffensiveSSController>();

        if (controller != null)
        {
            if (controller.IsRevenge)
                text = "!!BUTTON_GET_REVENGE";
            else if (controller.IsDefensive)
                text = "!!PVP_DEFENSESET";
            else
                text = "!!OPPONENT_SELECT_TITLE";
        }

        return text;
    }

    /// <summary>
    /// Picks between two raw keys by whether the player's alliance has a real name.
    /// </summary>
    private string GetAlliancePanelState()
    {
        string text = string.Empty;

        bool hasFaction = MisaFen.Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName();

        if (!hasFaction)
        {
            text = "!!ALLIANCE_JOINTHISFACTION";
        }
        else
        {
            text = "!!ALLIANCE_YOURFACTION";
        }

        return text;
    }

    /// <summary>
    /// Uses the inventory screen's own title text, or empty when that screen is not open.
    /// </summary>
    private string GetInventoryPanelState()
    {
        string text         = String.Empty;

        InventoryController inventory = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<InventoryController>();

        if (inventory != null)
        {
            text = inventory.InventoryTitle;
        }
        return text;
    }

    /// <summary>
    /// Returns the selected gacha event's name, or empty with no screen or no selection.
    /// </summary>
    private string GetLastSelectedGacha()
    {
        string text         = String.Empty;

        GachaDetailController gacha = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<GachaDetailController>();

        if (gacha != null)
        {
            GachaEventStatus current = gacha.GetSelectedGacha();

            if (current != null)
            {
                text = current.Event.Name;
            }
        }
        return text;
    }

    /// <summary>
    /// Falls back to a no-tournament key when there is no active tournament or its season name is
    /// empty or null.
    /// </summary>
    private string GetPVPSeasonTitle()
    {
        string text         = String.Empty;
        string titleName    = String.Empty;
        
        if (MisaFen.Singleton<PVPHubController>.Instance.ActiveTournament != null)
        {
            titleName = MisaFen.Singleton<PVPHubController>.Instance.ActiveTournament.SeasonName.Get();
        }

        if (titleName != String.Empty && titleName != null)
            text = titleName;
        else
            text = "!!NO_ACTIVE_TOURN_TITLE".Get();

        return text;
    }

    /// <summary>
    /// Edit or create title depending on whether the player's alliance has a real name.
    /// </summary>
    private string GetFactionEditTitle()
    {
        string text = String.Empty;

        bool hasFaction = MisaFen.Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName();

        if (hasFaction)
            text = "!!NAV_TITLE_ALLIANCE_EDIT".Get();
        else
            text = "!!NAV_TITLE_ALLIANCE_CREATE".Get();

        return text;
    }

    /// <summary>
    /// Returns the selected event's name from the event details screen, or empty when the screen is
    /// not open.
    /// </summary>
    private string GetRBEEventTitle()
    {
        string text = String.Empty;

        RBEEventDetailsController controller = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<RBEEventDetailsController>();

        if (controller != null)
        {
            text = controller.SelectedEvent.EventName;
        }

        return text;
    }
    #endregion

    #region button callbacks
    /// <summary>
    /// Toggle handler. It acts only when the toggle turns on and the difficulty actually changes,
    /// so the other toggle's off event and repeated clicks do nothing. It saves the selection, sets
    /// the game difficulty, repopulates the cylinder's current league, and resets the map stack.
    /// </summary>
    public void OnClickDifficultyNormal(bool isOn)
    {
        int diff = 0;

        if ( isOn && MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty != diff)
        {
            MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty = diff;

            MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetGameDifficulty(diff);

            MisaFen.Singleton<MapCylinderController>.Instance.Populate(MisaFen.Singleton<MapCylinderController>.Instance.LeagueToPopulate, diff, null);

            ResetMapDifficulty(diff);
        }
	}

    /// <summary>
    /// Same sequence as the Normal handler, with difficulty 1.
    /// </summary>
    public void OnClickDifficultyHard(bool isOn)
    {
        int diff = 1;
        
        if(isOn && MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty != diff)
        {
            MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty = diff;
            
            MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetGameDifficulty(diff);
            
            MisaFen.Singleton<MapCylinderController>.Instance.Populate(MisaFen.Singleton<MapCylinderController>.Instance.LeagueToPopulate, diff, null);
            
            ResetMapDifficulty(diff);
        }
	}
#endregion
	
	#region collection screen updating
	/// <summary>
	/// Passes the new difficulty to the map stack screen, only when that screen is open.
	/// </summary>
	private void ResetMapDifficulty(int _diff)
	{
        MapCylinderStackController container = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<MapCylinderStackController>();

        if (container != null)
        {
            container.ResetDifficulty(_diff);
        }

    }
	#endregion
}
