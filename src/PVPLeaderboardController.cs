/*
 * Drives a PVP leaderboard screen. On push it subscribes to the multiplayer leaderboard event, and
 * after the push it requests the global leaderboard, blocking until the reply arrives. Each reply
 * reaches OnProcessLeaderboard, which shows or hides the league title, bottom menu and buttons
 * according to the leaderboard type. It then stores the board, rebuilds the league tile and
 * scroller cells through Populate, and plays the board-show tween, scrolling to the player's row
 * afterwards for the User and FeudFaction types. Button handlers hide the board first and send the
 * next request from the hide callback, so the following reply redraws it.
 */
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using UnityEngine;
using EnhancedUI.EnhancedScroller;

public class PVPLeaderboardController : UIScreen
{
    /// <summary>
    /// Show and hide tweens for the top league title, the bottom menu and the board. Each one is
    /// optional and null-checked before use, and a missing hide tween changes when the matching
    /// objects get deactivated.
    /// </summary>
    public UITweenController topShowTween;
    public UITweenController topHideTween;
    public UITweenController bottomShowTween;
    public UITweenController bottomHideTween;
    public UITweenController boardShowTween;
    public UITweenController boardHideTween;

    public GameObject findMeButtonRoot;
    public GameObject topButtonRoot;

    public GameObject LeagueTitleObject;
    public GameObject BottomMenuObject;

    public GameObject LeagueTitlePrefab;

    public TMPro.LORNETIATextMeshProUGUI SeasonTimeLeft;
    public TMPro.LORNETIATextMeshProUGUI SeasonName;

    public GameObject UnrankedGroup;
    /// <summary>
    /// Easing curve for animated scrolling. When it is null, DoMoveScrollTo skips the animation and
    /// jumps straight to the target position.
    /// </summary>
    public AnimationCurve scrollMoveCurve = null;
    /// <summary>
    /// Scroll speed in scroller units per second, used to turn distance into animation time. Zero
    /// or a negative value makes the scroll jump instead of animating.
    /// </summary>
    public float scrollMoveSpeed = 650f;

    public AudioClip clickSound;

    private PVPTournamentEntry mActiveTournament;
    public ScrollerController Scrollers;
    /// <summary>
    /// One cell per leaderboard entry. The list is rebuilt on every Populate and passed to the
    /// scroller as an array.
    /// </summary>
    private List<PVPLeaderboardTileCell> mEntryCellList = new List<PVPLeaderboardTileCell>();
    const bool mLeaguePlayFromLeft = true;

    /// <summary>
    /// The last received leaderboard and its type. OnProcessLeaderboard writes them together, and
    /// Populate, MoveScrollToPlayer, the click handlers and tile population read them.
    /// </summary>
    WPLeaderboard mLeaderboard;
    ICMultiplayer.LeaderboardType mLeaderboardCurType;

    /// <summary>
    /// Handle of the running scroll animation. It is kept so a new scroll, a drag or a pop can stop
    /// the animation, and it is set back to null when the animation finishes.
    /// </summary>
    Coroutine mMoveScrollToRout = null;
    
    /// <summary>
    /// League title tile. It is instantiated once under LeagueTitleObject and only repopulated on
    /// later replies.
    /// </summary>
    PVPLeagueTileScript mLeagueTileInst = null;

    /// <summary>
    /// Guards that stop repeated show or hide calls from replaying the top and bottom tweens.
    /// </summary>
    bool mIsTopShown = false;
    bool mIsBottomShown = false;
    bool isFactionFeudLeaderboard;
    /// <summary>
    /// Loop condition for UpdateSeasonEndTimer. Populate sets it and OnDisable clears it.
    /// </summary>
    bool mSeasonTimerOn;
    public override void Setup()
    {
        // A user drag on the scroller cancels any running scroll animation, so the animation and
        // the drag don't both set the position.
        AuxBeginDrag aux = Scrollers.myScroller.GetComponent<AuxBeginDrag>();
        if (aux)
        {
            aux.onBeginDrag += OnBeginDrag;
        }
    }

    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        // Hides the title and bottom menu and rewinds the show tweens. This lets TopShow and
        // BottomShow play them from the start when the first reply arrives.
        if (LeagueTitleObject)
        {
            LeagueTitleObject.SetActive(false);
        }

        if (BottomMenuObject)
        {
            BottomMenuObject.SetActive(false);
        }

        if (topShowTween)
        {
            topShowTween.ResetToBeginning();
        }

        if (bottomShowTween)
        {
            bottomShowTween.ResetToBeginning();
        }

        if (boardShowTween)
        {
            boardShowTween.ResetToBeginning();
        }

        if (info != null)
        {
            // With the DeepLinkJump flag set, the wait indicator's dark panel is hidden through
            // HideDarkPanelWithoutInputlock.
            bool hasJump = info.TryGet<bool>("DeepLinkJump");
            if (hasJump)
            {
                Singleton<ICWaitIndicator>.Instance.HideDarkPanelWithoutInputlock();
            }

            this.isFactionFeudLeaderboard = info.TryGet<bool>("isFactionFeudLeaderboard");
        }

        // The handler is removed again in PopRoutine and OnDestroy, so replies reach this screen
        // only while it is pushed.
        Singleton<ICMultiplayer>.Instance.onProcessLeaderboard += OnProcessLeaderboard;

        yield return null;
    }

    public override void PostPush()
    {
        base.PostPush();

        // we don't have any leaderboard data, so fetch it ourselves
        TFServerOp op = Multiplayer.Multiplayer.GetGlobalLeaderboard(MisaFen.Singleton<SessionManager>.Instance.theSession);
        // The block on GLOBAL_LEADERBOARD is registered before the operation executes. The reply
        // is delivered through onProcessLeaderboard to OnProcessLeaderboard.
        MisaFen.Singleton<ICMultiplayer>.Instance.BlockTillMessage(
            ICMPMessageType.GLOBAL_LEADERBOARD,
            null,
            op);
        op.Execute();
    }

    public override IEnumerator PopRoutine()
    {
        // Unsubscribes first so no late reply repopulates a screen that is leaving, then stops any
        // scroll animation.
        Singleton<ICMultiplayer>.Instance.onProcessLeaderboard -= OnProcessLeaderboard;

        StopMoveScrollTo();
        yield return null;
    }

    public override void OnFocus()
    {
        base.OnFocus();
        switch (mLeaderboardCurType)
        {
            case ICMultiplayer.LeaderboardType.Global:
            case ICMultiplayer.LeaderboardType.User:
                break;
            case ICMultiplayer.LeaderboardType.Faction:
                break;
            case ICMultiplayer.LeaderboardType.FeudFaction:
                break;
            case ICMultiplayer.LeaderboardType.FeudMember:
                break;
            default:
                break;
        }
    }

    void OnDestroy()
    {
        // HasInstance is checked so teardown doesn't reach for the multiplayer singleton when
        // there is none.
        if (Singleton<ICMultiplayer>.HasInstance)
        {
            Singleton<ICMultiplayer>.Instance.onProcessLeaderboard -= OnProcessLeaderboard;
        }
    }

    public bool TryGetLeaderboard(System.Action callback = null)
    {
        // Returns false only when the last tournament player data puts the player in the
        // "Unranked" league.
        if (ICMultiplayer.lastTournamentPlayerData.leagueID == "Unranked")
        {
            return false;
        }
        return true;
    }

    public void TopShow()
    {
        // Only the title activation and tween are guarded by the flag. The league tile's Show runs
        // on every call.
        if (!mIsTopShown)
        {
            mIsTopShown = true;

            if (LeagueTitleObject)
            {
                LeagueTitleObject.SetActive(true);
            }

            if (topShowTween)
            {
                topShowTween.Play();
            }
        }

        if (mLeagueTileInst)
        {
            mLeagueTileInst.Show(true);
        }
    }

    public void TopHide()
    {
        if (mIsTopShown)
        {
            mIsTopShown = false;

            // The title is deactivated in the hide tween's completion callback, so it stays
            // visible while the tween plays. Without a hide tween, it stays active.
            if (topHideTween)
            {
                topHideTween.PlayWithCallback(
                    new EventDelegate.Callback(() =>
                                               {
                                                   if (LeagueTitleObject)
                                                   {
                                                       LeagueTitleObject.SetActive(false);
                                                   }
                                               }), true);
            }
        }

        // The league tile is hidden on every call, whatever the flag says.
        if (mLeagueTileInst)
        {
            mLeagueTileInst.Hide(true);
        }
    }

    public void BottomShow()
    {
        if (!mIsBottomShown)
        {
            mIsBottomShown = true;

            if (BottomMenuObject)
            {
                BottomMenuObject.SetActive(true);
            }

            if (bottomShowTween)
            {
                bottomShowTween.Play();
            }
        }
    }

    public void BottomHide()
    {
        if (mIsBottomShown)
        {
            mIsBottomShown = false;

            if (bottomHideTween)
            {
                // The bottom menu is deactivated only once the hide tween completes. Without that
                // tween, the menu stays active.
                bottomHideTween.PlayWithCallback(
                    new EventDelegate.Callback(() =>
                                               {
                                                   if (BottomMenuObject)
                                                   {
                                                       BottomMenuObject.SetActive(false);
                                                   }
                                               }), true);
            }
        }
    }

    public void BoardShow(bool moveToPlayerAfter)
    {
        if (boardShowTween)
        {
            // When the board has a show tween, the scroll to the player starts in its completion
            // callback, so scrolling begins once the board is in place.
            if (moveToPlayerAfter)
            {
                boardShowTween.PlayWithCallback(
                    new EventDelegate.Callback(MoveScrollToPlayer), true);
            }
            else
            {
                boardShowTween.Play();
            }
        }
        else
        {
            // With no show tween, the scroll to the player starts immediately.
            if (moveToPlayerAfter)
            {
                MoveScrollToPlayer();
            }
        }
    }

    public void BoardHide(EventDelegate.Callback callback)
    {
        // The callback runs when the hide tween completes. Without that tween it runs at once, but
        // only if it is non-null.
        if (boardHideTween)
        {
            boardHideTween.PlayWithCallback(callback, true);
        }
        else
        {
            if (callback != null)
            {
                callback();
            }
        }
    }

    void OnProcessLeaderboard(
        ICMultiplayer.LeaderboardType type,
        WPLeaderboard leaderboard)
    {
        switch (mLeaderboardCurType)
        {
            case ICMultiplayer.LeaderboardType.Global:
                break;
            case ICMultiplayer.LeaderboardType.Faction:
                break;
            case ICMultiplayer.LeaderboardType.FeudMember:
                break;
            default:
                break;
        }

        // Only the User and FeudFaction cases set this, and for them BoardShow scrolls to the
        // player's row once the board appears.
        bool usePlayerRank = false;
        switch (type)
        {
            // Global shows the find-me button and hides the top button. User and FeudFaction do
            // the reverse and also show the league title.
            case ICMultiplayer.LeaderboardType.Global:
                TopHide();

                BottomShow();

                if (findMeButtonRoot)
                {
                    findMeButtonRoot.SetActive(true);
                }

                if (topButtonRoot)
                {
                    topButtonRoot.SetActive(false);
                }
                break;
            case ICMultiplayer.LeaderboardType.User:
                TopShow();

                BottomShow();

                if (findMeButtonRoot)
                {
                    findMeButtonRoot.SetActive(false);
                }

                if (topButtonRoot)
                {
                    topButtonRoot.SetActive(true);
                }

                usePlayerRank = true;
                break;
            // Faction and FeudMember hide both the title and the bottom menu and leave the buttons
            // as they were.
            case ICMultiplayer.LeaderboardType.Faction:
                TopHide();
                BottomHide();
                break;
            case ICMultiplayer.LeaderboardType.FeudFaction:
                TopShow();
                BottomShow();

                if (findMeButtonRoot)
                {
                    findMeButtonRoot.SetActive(false);
                }

                if (topButtonRoot)
                {
                    topButtonRoot.SetActive(true);
                }
                usePlayerRank = true;
                break;
            case ICMultiplayer.LeaderboardType.FeudMember:
                TopHide();
                BottomHide();
                break;
            default:
                break;
        }

        // Both are stored before Populate, because Populate and the tile callback read them.
        mLeaderboard = leaderboard;
        mLeaderboardCurType = type;

        Populate();

        BoardShow(usePlayerRank);
    }

    private void Populate()
    {
        // For example, with myrank 12 the entry with rank 12 supplies its currentleague. If no
        // entry has that rank, the league stays "Unranked".
        string leagueID = "Unranked";
        if (mLeaderboard != null &&
            mLeaderboard.myrank > 0)
        {
            // myrank is 1-based and 0 or below means unranked, which keeps the "Unranked" league.
            // The player's row is the entry whose rank equals myrank.
            foreach (var fighter in mLeaderboard.leaderboard)
            {
                if (fighter.rank == mLeaderboard.myrank)
                {
                    leagueID = fighter.currentleague;
                    break;
                }
            }
        }

        PVPLeaderboardData leagueData =
            DataManager<PVPLeaderboardDataManager, PVPLeaderboardData>.Instance.GetData(
                leagueID,
                true);
        // The tile is instantiated only when both the prefab and the parent are set. Its
        // leaderboard button is hidden and its prizes button disabled, and later replies just
        // repopulate it.
        if (!mLeagueTileInst)
        {
            if (LeagueTitlePrefab && LeagueTitleObject)
            {
                GameObject inst =
                    UnityExtensions.InstantiateAsChild(
                        LeagueTitleObject,
                        LeagueTitlePrefab);
                mLeagueTileInst = inst.GetComponent<PVPLeagueTileScript>();
                mLeagueTileInst.Populate(leagueData);
                mLeagueTileInst.LeaderboardButtonSetVisible(false);
                mLeagueTileInst.PrizesButtonSetEnabled(false);
            }
        }
        else
        {
            mLeagueTileInst.Populate(leagueData);
        }

        if (SeasonTimeLeft)
        {
            // Starts the countdown coroutine by method name on every Populate. Its loop runs until
            // mSeasonTimerOn is cleared.
            mSeasonTimerOn = true;
            StartCoroutine("UpdateSeasonEndTimer");
        }

        // Cells are rebuilt before SetData, so the scroller receives the current board, then it is
        // reset.
        PopulateLeaderboardEntryList();

        Scrollers.SetData(mEntryCellList.ToArray());
        Scrollers.Reset();
    }

    private IEnumerator OpenPVPLeaderboardMenu()
    {
        // Polls every 0.05 seconds until the input lock is released, then opens the PVPLeaderboard
        // bottom menu.
        while (InputLock.IsLocked(false))
        {
            yield return new WaitForSeconds(0.05f);
        }
        Singleton<BottomMenuController>.Instance.ShowSingleMenu(MenuType.PVPLeaderboard, false);
    }

    private IEnumerator UpdateSeasonEndTimer()
    {
        while (mSeasonTimerOn)
        {
            // Refreshes once a second while a tournament is active. When the remaining seconds are
            // zero or below, the suffix is empty and only the localized label shows.
            if (Singleton<PVPHubController>.Instance.ActiveTournament != null)
            {
                int remainingSecond = Singleton<PVPHubController>.Instance.SecondsUntilTournamentEnd(Singleton<PVPHubController>.Instance.ActiveTournament);
                string remainingTimeString = remainingSecond <= 0 ? string.Empty : PlayerInfoScript.BuildSeasonDaysString(remainingSecond);
                SeasonTimeLeft.text = MisaFen.LORNETIALocalization.Get("!!PVP_SEASON_END_COUNTDOWN") + remainingTimeString;
            }
            yield return new WaitForSeconds(1f);
        }
        yield break;
    }

    private void StopMoveScrollTo()
    {
        if (mMoveScrollToRout != null)
        {
            StopCoroutine(mMoveScrollToRout);
            mMoveScrollToRout = null;
        }
    }

    private void MoveScrollToPlayer()
    {
        // The target is offset by 3.5 rows so the player's row lands a few rows below the top
        // edge. For example, with myrank 10 and a cell height of 100, destPos is (10 - 3.5) * 100
        // = 650. The height of the cell at index myrank is used for every row above it.
        float destPos = (mLeaderboard.myrank - 3.5f) * Scrollers.GetCellViewHeight(Scrollers.myScroller, mLeaderboard.myrank);
        MoveScrollTo(destPos);
    }

    private void MoveScrollTo( float destY )
    {
        // The previous animation is stopped first, so only one coroutine writes the scroll
        // position.
        if (mMoveScrollToRout != null)
        {
            StopCoroutine(mMoveScrollToRout);
        }

        mMoveScrollToRout = StartCoroutine(
            DoMoveScrollTo(destY));
    }

    private IEnumerator DoMoveScrollTo( float destY )
    {
        float startY = Scrollers.GetScrollerPos();

        if (scrollMoveCurve != null &&
            scrollMoveSpeed > 0f)
        {
            // Duration is distance over speed. For example, from 0 to 650 at 650 per second gives
            // 1 second, and t/delay feeds the curve a fraction that runs from 0 up to about 1. A
            // zero distance gives a zero delay and skips the loop.
            float dist = Mathf.Abs(destY - startY);
            float delay = dist / scrollMoveSpeed;
            float t = 0f;
            while (t < delay)
            {
                t += Time.deltaTime;

                Scrollers.SetScrollerPos(
                    Mathf.Lerp(startY, destY, scrollMoveCurve.Evaluate(t / delay)));

                yield return null;
            }
        }

        // The final set lands exactly on destY, even when the last frame's t/delay overshot 1 or
        // the loop never ran.
        Scrollers.SetScrollerPos(destY);

        // Clears the handle so StopMoveScrollTo doesn't stop a finished coroutine.
        mMoveScrollToRout = null;
    }

    void OnDisable()
    {
        // The countdown loop exits at its next one-second check.
        mSeasonTimerOn = false;
    }

    private void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        StopMoveScrollTo();
    }

    public void OnClickBack()
    {
        CloseScreen();
    }

    public void OnClickGlobal()
    {
        if (mLeaderboardCurType != ICMultiplayer.LeaderboardType.Global ||
            mLeaderboardCurType != ICMultiplayer.LeaderboardType.FeudFaction)
        {
            // Stops the scroll animation and plays the click, then hides the board. The global
            // leaderboard is requested in the hide callback, and its reply repopulates the board.
            StopMoveScrollTo();

            Singleton<LORNETIASoundPlayer>.Instance.Play(clickSound);

            BoardHide(
                delegate ()
                {
                    TFServerOp op =
                        Multiplayer.Multiplayer.GetGlobalLeaderboard(
                            MisaFen.Singleton<SessionManager>.Instance.theSession);
                    Singleton<ICMultiplayer>.Instance.BlockTillMessage(
                        ICMPMessageType.GLOBAL_LEADERBOARD,
                        null,
                        op);
                    op.Execute();
                });
        }
    }

    public void OnClickFaction()
    {
        if (mLeaderboardCurType != ICMultiplayer.LeaderboardType.Faction || mLeaderboardCurType != ICMultiplayer.LeaderboardType.FeudMember)
        {
            // Players whose alliance has no real name are sent to the alliance menu instead of
            // getting a faction leaderboard request.
            if (!MisaFen.Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName())
            {
                Singleton<BottomMenuController>.Instance.OnClickAllianceMenu();
            }
            else
            {
                Singleton<LORNETIASoundPlayer>.Instance.Play(clickSound);

                StopMoveScrollTo();

                // The faction leaderboard is requested, with a block on FACTION_LEADERBOARD, only
                // after the board has hidden.
                BoardHide(
                    delegate ()
                    {
                        TFServerOp op =
                            Multiplayer.Multiplayer.GetFactionLeaderboard(
                                MisaFen.Singleton<SessionManager>.Instance.theSession);
                        Singleton<ICMultiplayer>.Instance.BlockTillMessage(
                            ICMPMessageType.FACTION_LEADERBOARD,
                            null,
                            op);
                        op.Execute();
                    });
            }
        }
    }

    public void OnClickFindMe()
    {
        StopMoveScrollTo();

        // Requests the user leaderboard unless it is already showing. Its reply shows the league
        // title and scrolls to the player's row.
        if (mLeaderboardCurType != ICMultiplayer.LeaderboardType.User)
        {
            BoardHide(
                delegate ()
                {
                    TFServerOp op =
                        Multiplayer.Multiplayer.GetUserLeaderboard(
                            MisaFen.Singleton<SessionManager>.Instance.theSession);
                    Singleton<ICMultiplayer>.Instance.BlockTillMessage(
                        ICMPMessageType.USER_LEADERBOARD,
                        null,
                        op);
                    op.Execute();
                });
        }
    }

    public void OnClickTop()
    {
        StopMoveScrollTo();
        // Returns to the global leaderboard unless it is already showing. Its reply hides the
        // league title and shows the find-me button.
        if (mLeaderboardCurType != ICMultiplayer.LeaderboardType.Global)
        {
            BoardHide(
                delegate ()
                {
                    TFServerOp op =
                        Multiplayer.Multiplayer.GetGlobalLeaderboard(
                            MisaFen.Singleton<SessionManager>.Instance.theSession);
                    Singleton<ICMultiplayer>.Instance.BlockTillMessage(
                        ICMPMessageType.GLOBAL_LEADERBOARD,
                        null,
                        op);
                    op.Execute();
                });
        }
    }

    public void OnClickPrizes()
    {
        // Fetches PVP data in a blocking call and continues in OnGetPVPDataForLeaderboard.
        Multiplayer.Multiplayer.ExecuteBlockingGetPVPData(MisaFen.Singleton<SessionManager>.Instance.theSession,
            OnGetPVPDataForLeaderboard);
    }

    private void OnGetPVPDataForLeaderboard(bool success, Dictionary<string, object> dict)
    {
        // On failure, a popup shows the same localized key as both title and message, a critical
        // error is logged, and no screen is pushed.
        if (!success)
        {
            MisaFen.Singleton<SimplePopupController>.Instance.ShowMessage(
                MisaFen.LORNETIALocalization.Get("!!ERR_FAILED_GET_PVPDATA"),
                MisaFen.LORNETIALocalization.Get("!!ERR_FAILED_GET_PVPDATA"));
            LORNETIADebug.LogCriticalError(
                "GetPVP Fail - Get PVPdata failed");
            return;
        }

        // On success the rewards screen is queued with an empty ScreenInfo.
        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();

        MisaFen.Singleton<UIManager>.Instance.QueuePush("frontEnd_pvp_leaderboard_rewards", info);
    }

    private void PopulateLeaderboardEntryList()
    {
        // Cleared first so cells don't pile up across replies. Cells follow the board's entry
        // order, and each carries the callback the scroller uses to fill a view.
        mEntryCellList.Clear();
        foreach (var fighter in mLeaderboard.leaderboard)
        {
            var cell = new PVPLeaderboardTileCell();
            cell.Entry = fighter;
            cell.DataPopulateCallback = PopulateLeaderboardEntryTile;
            mEntryCellList.Add(cell);
        }
    }

    public void PopulateLeaderboardEntryTile(EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
        // The scroller calls this for each cell view. The entry whose rank equals myrank is
        // flagged for the tile, and the tile mode follows the current type: FeudFaction and
        // FeudMember get their own modes and every other type uses Leaderboard.
        PVPLeaderboardTileCell cell = _data as PVPLeaderboardTileCell;
        if (_go != null)
        {
            var leaderboardTileScript = _go.GetComponent<PVPLeaderboardTileScript>();
            if (leaderboardTileScript != null)
            {
                leaderboardTileScript.Populate(cell.Entry, cell.Entry.rank == mLeaderboard.myrank);
                if(mLeaderboardCurType == ICMultiplayer.LeaderboardType.FeudFaction)
                {
                    leaderboardTileScript.TileMode = LeaderboardTileMode.FeudFaction;
                }
                else if (mLeaderboardCurType == ICMultiplayer.LeaderboardType.FeudMember)
                {
                    leaderboardTileScript.TileMode = LeaderboardTileMode.FeudMember;
                }
                else
                {
                    leaderboardTileScript.TileMode = LeaderboardTileMode.Leaderboard;
                }
            }
        }
    }
}
