/*
 * Runs a three-tab mail screen (events, messages and rewards). Each tab has its own scroller and
 * its own list of cells. The Type property selects the active tab and is shared by almost every
 * method. A tab click plays an optional out-tween, then Populate rebuilds the active tab's cell
 * list and pushes a snapshot of it into that tab's scroller. Message and reward lists come from
 * the "Inbox", "PVP" and "FACTIONFEUD" mailboxes, either directly when FetchMailboxNow returns
 * false or later through the MailManager event handlers. These handlers are attached on push and
 * on focus, and detached on pop and on lost focus. Claim-all sends one server claim per selected
 * mail, each after the previous one finishes, and then queues the reward-earned screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using Multiplayer;
using LORNETIA;
using MisaFen;
using static MisaFen.TFUtils;
using System;

/// <summary>
/// Almost every method branches on Type, so a tab's list and scroller are only refreshed while that
/// tab is the current one. Lists for other tabs may be filled in the background, but they are not
/// shown until the tab is populated again.
/// </summary>
public class MailMainController : UIScreen
{
    /// <summary>
    /// The integer values double as tab indices for tabManager and as the stored prevType.
    /// OnClickButton parses button strings against these names, so renaming or reordering members
    /// changes both the tabs and the accepted strings.
    /// </summary>
    public enum NoticeType
    {
        Events = 0,
        Messages,
        Rewards
    }

    // Animate In And Out Tweens
    public UITweenController AnimateMailItemsIn;
    public UITweenController AnimateMailItemsOut;

    // Selection Panel
    public GameObject checkObj;
    /// <summary>
    /// Created in Setup by FadeVisibility.InitFader and later driven only by ToggleSelectAll, so it
    /// always shows the current select-all state.
    /// </summary>
    private FadeVisibility checkObjFader;

    // Tab Manager
    public UITabManager tabManager;

    // Tiles
    public ScrollerController eventsScroller;
    public ScrollerController messagesScroller;
    public ScrollerController rewardsScroller;

    // Multiple Selection
    public GameObject ClaimBar;
    public TweenVisibility DeleteButton;
    public TweenVisibility ClaimAllButton;

    // CheckObj and ClaimBar
    public AudioClip clickSound;
    /// <summary>
    /// Mirrors whether the claim bar is shown, so UpdateClaimBarVisibility plays a tween only when
    /// the state actually changes.
    /// </summary>
    bool isClaimBarOn;
    public UITweenController ShowClaimBarTween;
    public UITweenController HideClaimBarTween;

    // Redirect
    public UITweenController HideForRedirectTween;
    public UITweenController ShowFromRedirectTween;
    /// <summary>
    /// Set by Redirect(false) when the screen hides for a redirect; OnFocus checks it and plays the
    /// return tween through Redirect(true), which clears it.
    /// </summary>
    bool isRedirected;

    // Private members
    private bool mScrollerHidden;
    private bool mSelectAllToggle;
    /// <summary>
    /// Index into the list returned by SelectedMailList of the mail whose claim request is in
    /// flight; ClaimNextCompleteCallback uses it to mark that mail as claimed.
    /// </summary>
    private int currentSelectionIndex;

    /// <summary>
    /// One cell list per tab, rebuilt by the Populate* methods. UpdateScroller hands the scroller a
    /// ToArray copy of the list, but the cell objects inside it are the same ones, so Selected
    /// flags set here are seen by the tiles.
    /// </summary>
    private List<MailEventTileCell> mEventCellList = new List<MailEventTileCell>();
    private List<MailRewardTileCell> mRewardCellList = new List<MailRewardTileCell>();
    private List<MailMessageTileCell> mMessageCellList = new List<MailMessageTileCell>();

    /// <summary>
    /// Starts as Events, the enum default. It is changed only by OnClickButton, so PushRoutine's
    /// default tab affects the tab highlight and not this value.
    /// </summary>
    public NoticeType Type
    {
        get; private set;
    }

    /// <summary>
    /// Starts at -1 so that the first OnClickButton always repopulates, even when the first tab
    /// clicked is Events and already equals Type.
    /// </summary>
    private int prevType = -1;
    public Dictionary<string, Sprite> TextureDict;

    /// <summary>
    /// Maps a tab to its scroller. Values outside the enum give null, which Populate checks before
    /// using the result.
    /// </summary>
    private ScrollerController GetScroller(NoticeType type)
    {
        switch (type)
        {
            case NoticeType.Events:
                return eventsScroller;
            case NoticeType.Messages:
                return messagesScroller;
            case NoticeType.Rewards:
                return rewardsScroller;
            default:
                return null;
        }
    }

    /// <summary>
    /// Hides the claim bar and both buttons immediately without tweens, and sets isClaimBarOn to
    /// match, so the first UpdateClaimBarVisibility(true) plays the show tween.
    /// </summary>
    public override void Setup()
    {
        ClaimBar.SetActive(false);
        isClaimBarOn = false;
        ClaimAllButton.SetTargetActive(false);
        DeleteButton.SetTargetActive(false);
        checkObjFader = FadeVisibility.InitFader(base.gameObject, checkObj, checkObjFader);
        checkObjFader.SetTargetActive(false);
    }

    /// <summary>
    /// This is an iterator, so none of the body runs until the screen manager enumerates it. The
    /// subscriptions are made before base.PushRoutine is yielded.
    /// </summary>
    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        // TryGet reads the requested tab from the push info and sets the default tab through its
        // integer index.
        tabManager.SetDefaultOnTab((int)info.TryGet<NoticeType>("NoticeType"));
        // Badges are zeroed first, then refilled from StackCountManager by UpdateStacks(true),
        // which skips the per-tile pass because the tiles are not built yet.
        ResetUnreadCount();

        if (MisaFen.Singleton<BottomMenuController>.Instance.CheckMenuStatus() == BottomMenuController.BottomMenuStatus.START)
        {
            MisaFen.Singleton<BottomMenuController>.Instance.HideBottomMenuButtons();
        }
        UpdateMultiSelectionButtons();
        UpdateStacks(true);
        MisaFen.Singleton<StackCountManager>.Instance.SubscribeToChanged(StackCountType.Stack_MailMessages, OnUnreadMailMessagesChanged);
        MisaFen.Singleton<StackCountManager>.Instance.SubscribeToChanged(StackCountType.Stack_MailRewards, OnUnreadMailRewardsChanged);
        MailManagerSubscribe();
        yield return base.PushRoutine(info);
    }

    /// <summary>
    /// This is not an iterator, so the unsubscribes run as soon as PopRoutine is called, before the
    /// returned base enumerator is stepped.
    /// </summary>
    public override IEnumerator PopRoutine()
    {
        MisaFen.Singleton<StackCountManager>.Instance.UnsubscribeFromChanged(StackCountType.Stack_MailMessages, OnUnreadMailMessagesChanged);
        MisaFen.Singleton<StackCountManager>.Instance.UnsubscribeFromChanged(StackCountType.Stack_MailRewards, OnUnreadMailRewardsChanged);
        MailManagerUnsubscribe();
        return base.PopRoutine();
    }

    public override void Back()
    {
        OnClickBack();
    }

    public void OnClickBack()
    {
        CloseScreen();
    }

    /// <summary>
    /// Hides the claim bar with its tween before the base close, which keeps isClaimBarOn correct
    /// if the screen is shown again.
    /// </summary>
    public override void CloseScreen()
    {
        UpdateClaimBarVisibility(false);
        base.CloseScreen();
    }

    /// <summary>
    /// Each time the screen regains focus it re-attaches the MailManager handlers, rebuilds the
    /// current tab and refreshes the message tiles' badges. If the screen was hidden for a
    /// redirect, it then plays the return tween.
    /// </summary>
    public override void OnFocus()
    {
        base.OnFocus();
        MailManagerSubscribe();
        Populate();
        UpdateStacks();

        if (isRedirected)
        {
            Redirect(true);
        }
    }

    public override void OnLostFocus()
    {
        MailManagerUnsubscribe();
        base.OnLostFocus();
    }

    private void MailManagerSubscribe()
    {
        // Once only: a cached screen pushed again runs both OnFocus and PushRoutine.
        MailManagerUnsubscribe();
        MisaFen.Singleton<MailManager>.Instance.OnFetchComplete += OnFetchComplete;
        MisaFen.Singleton<MailManager>.Instance.OnReceiveMail += OnMailReceived;
        MisaFen.Singleton<MailManager>.Instance.OnNotifyNewMail += OnNewMail;
    }

    private void MailManagerUnsubscribe()
    {
        MisaFen.Singleton<MailManager>.Instance.OnFetchComplete -= OnFetchComplete;
        MisaFen.Singleton<MailManager>.Instance.OnReceiveMail -= OnMailReceived;
        MisaFen.Singleton<MailManager>.Instance.OnNotifyNewMail -= OnNewMail;
    }

    /// <summary>
    /// Rebuilds the current tab. TextureDict is replaced with an empty dictionary on every call.
    /// Only the parent object of the current tab's scroller stays active, and a null scroller is
    /// skipped. The select-all check is cleared silently. Reward data arrives asynchronously, so
    /// the rewards scroller is updated later by the tournaments callback.
    /// </summary>
    public void Populate()
    {
        TextureDict = new Dictionary<string, Sprite>();
            foreach (NoticeType type in Enum.GetValues(typeof(NoticeType)))
            {
                ScrollerController s = GetScroller(type);
                if (s)
                {
                    s.transform.parent.gameObject.SetActive(type == Type);
                }
            } 
        

        SelectAllOff();
        // Keeps the tab strip's highlight in step with Type when Populate is reached from OnFocus
        // rather than from a tab click.
        tabManager.OnClickTab((int)Type);
        switch (Type)
        {
                case NoticeType.Events:
                    PopulateMailEventList();
                    break;
                case NoticeType.Rewards:
                    PopulateMailRewardList();
                    break;
                case NoticeType.Messages:
                    PopulateMailMessageList();
                    break;
        }
        UpdateMultiSelectionButtons();
        // The in-tween plays only after an out-tween hid the items. Example: a tab click with
        // AnimateMailItemsOut set sets mScrollerHidden to true, the tween callback then calls
        // Populate, and AnimateMailItemsIn plays.
        if (mScrollerHidden && AnimateMailItemsIn != null)
        {
            AnimateMailItemsIn.Play();
        }
        mScrollerHidden = false;
    }

    /// <summary>
    /// The string must be an exact NoticeType member name such as "Rewards", or Enum.Parse throws.
    /// Type is assigned before the comparison, so clicking the current tab leaves Type unchanged
    /// and returns without repopulating.
    /// </summary>
    public void OnClickButton(string _str_type)
    {
        Type = (NoticeType)Enum.Parse(typeof(NoticeType), _str_type);
        if ((int)Type == prevType)
        {
            return;
        }
        prevType = (int)Type;
        if (AnimateMailItemsOut != null)
        {
            AnimateMailItemsOut.PlayWithCallback(new EventDelegate.Callback(Populate));
        }
        else
        {
            Populate();
        }
        mScrollerHidden = true;
    }

    #region LIMITED MAIL_EVENT

    /// <summary>
    /// Builds event cells from the limited-time event list in the order SortLimitedTimeEvent
    /// returns. Items without an EventCarousel, or whose carousel is not active, are left out.
    /// </summary>
    private void PopulateMailEventList()
    {
        mEventCellList.Clear();
        List<LimitedTimeEventItem> items = LiveEventAdvertisementTileScript.GetLimitedTimeEventList();
        items = LiveEventAdvertisementTileScript.SortLimitedTimeEvent(items);

        foreach (LimitedTimeEventItem item in items)
        {
                if (item.EventCarousel == null || !item.EventCarousel.IsActive())
                {
                    continue;
                }
                MailEventTileCell cell =  new MailEventTileCell();
                cell.MailEvent = item;
            cell.DataPopulateCallback = PopulateMailEventTile;
            mEventCellList.Add(cell);
        }
        // The scroller is touched only if Events is still the current tab.
        if (Type == NoticeType.Events)
        {
            UpdateScroller();
        }
    }

    /// <summary>
    /// A scroller callback for each visible tile. It casts the data with "as" and does nothing when
    /// the game object is null or has no MailEventTileScript.
    /// </summary>
    public void PopulateMailEventTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
            MailEventTileCell cell = _data as MailEventTileCell;
            if (_go != null)
            {
                MailEventTileScript tile = _go.GetComponent<MailEventTileScript>();
                if (tile != null)
                {
                tile.Populate(cell.MailEvent);
                }
            }
    }

    /// <summary>
    /// Has no body, so event tile clicks routed here have no effect.
    /// </summary>
    public void OnLimitedTimeEventTileClick(LimitedTimeEventItem tile)
    {
    }
    #endregion

    #region MAIL_REWARD

    /// <summary>
    /// Rewards depend on the current tournament data, so the list is cleared and a GET_TOURNAMENTS
    /// request is sent first. BlockTillMessage is registered before Execute and holds input until
    /// that message type arrives. The mailboxes are read in the callback.
    /// </summary>
    private void PopulateMailRewardList()
    {
        mRewardCellList.Clear();
        TFServerOp serverOp = Multiplayer.Multiplayer.GetTournaments(MisaFen.Singleton<SessionManager>.Instance.theSession, PopulateMailRewardAfterGetTournaments);
        MisaFen.Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_TOURNAMENTS, null, serverOp);
        serverOp.Execute();
    }

    /// <summary>
    /// The success flag and dictionary are not read, so the mailboxes are read even if the
    /// tournaments request failed. Each box whose FetchMailboxNow returns false is added right
    /// away; the others are left to OnMailReceived. Cells are de-duplicated by mail Id, so both
    /// paths can add to the same list without doubling rows.
    /// </summary>
    private void PopulateMailRewardAfterGetTournaments(bool success, Dictionary<string, object> dict)
    {
        Mailbox box = MisaFen.Singleton<MailManager>.Instance.GetMailBox("PVP");
        if (!MisaFen.Singleton<MailManager>.Instance.FetchMailboxNow(box))
        {
            PopulateScrollerDataFromRewardsMailbox(box);
        }
        box = MisaFen.Singleton<MailManager>.Instance.GetMailBox("FACTIONFEUD");
        if (!MisaFen.Singleton<MailManager>.Instance.FetchMailboxNow(box))
        {
            PopulateScrollerDataFromRewardsMailbox(box);
        }

        if (Type == NoticeType.Rewards)
        {
            UpdateScroller();
        }
    }

    /// <summary>
    /// Sorts ascending by Date, then reverses to put the newest first. Example: dates 1, 3, 2 sort
    /// to 1, 2, 3 and then become 3, 2, 1.
    /// </summary>
    private void SortRewardsByDate()
    {
        mRewardCellList.Sort((MailRewardTileCell m1, MailRewardTileCell m2) => m1.MailData.Date.CompareTo(m2.MailData.Date));
        mRewardCellList.Reverse();
    }

    /// <summary>
    /// Builds the display body of a reward mail from its notification. It returns false to drop the
    /// mail: no mail, no custom data, no notification, or a notification of the wrong class. Types
    /// not handled below return true with Body unchanged.
    /// </summary>
    private bool SetRewardData(MailData _md)
    {
        if (_md == null || !_md.HasCustomData)
        {
            return false;
        }

        // The "ts" and "id" keys are added to CustomData, and so to the mail itself, before
        // CreateNotification reads that dictionary.
        if (!_md.CustomData.ContainsKey("ts"))
        {
            _md.CustomData.Add("ts", _md.Date);
        }

        if (!_md.CustomData.ContainsKey("id"))
        {
            _md.CustomData.Add("id", _md.Id);
        }

        WPNotification notification;
        string rewardBody = string.Empty;
        notification = MisaFen.Singleton<ICMultiplayer>.Instance.CreateNotification(_md.CustomData);
        if (notification == null)
        {
            return false;
        }

        // The localized template is applied only when the last active tournament has the
        // notification's tournament id. Otherwise the template is discarded and Body keeps its
        // existing text.
        if (notification.notifyType == WPNotification.NotifyType.MilestoneReward)
        {
            WPNotificationMilestoneReward noti = notification as WPNotificationMilestoneReward;
            if (noti == null)
            {
                return false;
            }
            rewardBody = MisaFen.LORNETIALocalization.Get("!!MAIL_REWARD_BODY_MILESTONE");
            PVPTournamentEntry entry = ICMultiplayer.lastActiveTournamentEntry;
            if (entry != null && entry.TournamentID == noti.tournamentId)
            {
                if (entry != null)
                {
                    string fameRequired = noti.fameRequired.ToString();
                    rewardBody = rewardBody.Replace("<Tournament>", MisaFen.LORNETIALocalization.Get(entry.TournamentName));
                    rewardBody = rewardBody.Replace("<Fame>", fameRequired);

                    _md.Body = rewardBody;
                }
            }
        }
        else if (notification.notifyType == WPNotification.NotifyType.LeaderboardReward)
        {
            WPNotificationLeaderboardReward noti = notification as WPNotificationLeaderboardReward;
            if (noti == null)
            {
                return false;
            }
            rewardBody = MisaFen.LORNETIALocalization.Get("!!MAIL_REWARD_BODY_RANK_R6");
            PVPTournamentEntry entry = ICMultiplayer.lastActiveTournamentEntry;
            if (entry != null && entry.TournamentID == noti.tournamentId)
            {
                PVPLeaderboardData leaderboardData = DataManager<PVPLeaderboardDataManager, PVPLeaderboardData>.Instance.GetData(noti.leagueId);
                if (entry != null && leaderboardData != null)
                {
                    rewardBody = rewardBody.Replace("<Tournament>", MisaFen.LORNETIALocalization.Get(entry.TournamentName));
                    rewardBody = rewardBody.Replace("<Season>", MisaFen.LORNETIALocalization.Get(entry.SeasonName));
                    rewardBody = rewardBody.Replace("<League>", MisaFen.LORNETIALocalization.Get(leaderboardData.LeagueName));
                    // A rank of zero or less replaces "<Rank>" with an empty string. Example:
                    // myRank 7 gives "7", and myRank 0 gives "".
                    rewardBody = rewardBody.Replace("<Rank>", noti.myRank <= 0 ? string.Empty : noti.myRank.ToString());
                    _md.Body = rewardBody;
                }
            }
        }
        else if (notification.notifyType == WPNotification.NotifyType.RBEMilestoneReward)
        {
            WPNotificationRBEMilestoneReward noti = notification as WPNotificationRBEMilestoneReward;
            if (noti == null)
            {
                return false;
            }
            // Unlike the tournament branches, the RBE branches always overwrite Body. A missing
            // event record only leaves "<Event>" unreplaced in the text.
            rewardBody = MisaFen.LORNETIALocalization.Get("!!MAIL_RBE_REWARD_MILESTONE_BODY");
            RBEEventData rbeEventData = DataManager<RBEEventDataManager, RBEEventData>.Instance.GetData(noti.eventId);
            if (rbeEventData != null)
            {
                rewardBody = rewardBody.Replace("<Event>", MisaFen.LORNETIALocalization.Get(rbeEventData.EventName));
            }
            rewardBody = rewardBody.Replace("<Points>", noti.pointsRequired <= 0 ? string.Empty : noti.pointsRequired.ToString());
            _md.Body = rewardBody;
        }
        else if (notification.notifyType == WPNotification.NotifyType.RBELeaderboardReward)
        {
            WPNotificationRBELeaderboardReward noti = notification as WPNotificationRBELeaderboardReward;
            if (noti == null)
            {
                return false;
            }
            rewardBody = MisaFen.LORNETIALocalization.Get("!!MAIL_RBE_REWARD_LEADERBOARD_BODY");
            RBEEventData rbeEventData = DataManager<RBEEventDataManager, RBEEventData>.Instance.GetData(noti.eventId);
            if (rbeEventData != null)
            {
                rewardBody = rewardBody.Replace("<Event>", MisaFen.LORNETIALocalization.Get(rbeEventData.EventName));
            }
            rewardBody = rewardBody.Replace("<Rank>", noti.myRank <= 0 ? string.Empty : noti.myRank.ToString());
            _md.Body = rewardBody;
        }
        else if (notification.notifyType == WPNotification.NotifyType.LeagueChange)
        {
            // League-change mail carries nothing to claim, so it is marked claimed first. This
            // means it is marked even if the cast below fails, and it counts as claimed for the
            // delete and claim-all buttons.
            _md.IsClaimed = true;
            WPNotificationLeagueChange noti = notification as WPNotificationLeagueChange;
            if (noti == null)
            {
                return false;
            }
            if (noti.isPromoted)
            {
                rewardBody = MisaFen.LORNETIALocalization.Get("!!MAIL_REWARD_BODY_LEAGUECHANGE_PROMOTE");
            }
            else
            {
                rewardBody = MisaFen.LORNETIALocalization.Get("!!MAIL_REWARD_BODY_LEAGUECHANGE_DEMOTE");
            }

            PVPTournamentEntry entry = ICMultiplayer.lastActiveTournamentEntry;
            if (entry != null && entry.TournamentID == noti.tournamentId)
            {
                PVPLeaderboardData leaderboardData = DataManager<PVPLeaderboardDataManager, PVPLeaderboardData>.Instance.GetData(noti.leagueId);
                // The previous league is optional: when it is not found, "<League_Pre>" stays in
                // the text, while the current league is still required.
                PVPLeaderboardData prevLeaderboardData = DataManager<PVPLeaderboardDataManager, PVPLeaderboardData>.Instance.GetData(noti.prevLeagueId);
                if (entry != null && leaderboardData != null)
                {
                    rewardBody = rewardBody.Replace("<Tournament>", MisaFen.LORNETIALocalization.Get(entry.TournamentName));
                    rewardBody = rewardBody.Replace("<League>", MisaFen.LORNETIALocalization.Get(leaderboardData.LeagueName));
                    if (prevLeaderboardData != null)
                    {
                        rewardBody = rewardBody.Replace("<League_Pre>", MisaFen.LORNETIALocalization.Get(prevLeaderboardData.LeagueName));
                    }
                    _md.Body = rewardBody;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Same pattern as PopulateMailEventTile. The whole cell is passed, so the tile can also reach
    /// the cell's Selected flag.
    /// </summary>
    public void PopulateMailRewardTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
            MailRewardTileCell data = _data as MailRewardTileCell;
            if (_go != null)
            {
                MailRewardTileScript tile = _go.GetComponent<MailRewardTileScript>();
                if (tile != null)
                {
                    tile.Populate(data);
                }
        }
    }
    #endregion

    #region MAIL_MESSAGE
    /// <summary>
    /// Messages come only from "Inbox". When FetchMailboxNow returns false the cached box is shown
    /// at once; otherwise the list stays empty until OnFetchComplete or OnMailReceived fills it.
    /// </summary>
    private void PopulateMailMessageList()
    {
        mMessageCellList.Clear();
        Mailbox box = MisaFen.Singleton<MailManager>.Instance.GetMailBox("Inbox");
        if (!MisaFen.Singleton<MailManager>.Instance.FetchMailboxNow(box))
        {
            PopulateScrollerDataFromMessageMailbox(box);
            if (Type == NoticeType.Messages)
            {
                UpdateScroller();
            }
        }
    }

    /// <summary>
    /// Only an "Inbox" fetch while the Messages tab is current rebuilds anything. Fetches of reward
    /// boxes, and fetches on other tabs, are ignored here.
    /// </summary>
    private void OnFetchComplete(Mailbox mailbox)
    {
        switch (Type)
        {
            case NoticeType.Messages:
                if (mailbox == MisaFen.Singleton<MailManager>.Instance.GetMailBox("Inbox"))
                {
                    mMessageCellList.Clear();
                    MessageFetchCallback(true, null);
                }
                break;
            default:
                break;
        }
    }

    private void MessageFetchCallback(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            Mailbox box = MisaFen.Singleton<MailManager>.Instance.GetMailBox("Inbox");
            PopulateScrollerDataFromMessageMailbox(box);
            if (Type == NoticeType.Messages)
            {
                UpdateScroller();
            }
        }
    }

    /// <summary>
    /// Appends rather than rebuilds, so callers clear mMessageCellList first. Mails with a null
    /// Subject or Body are skipped.
    /// </summary>
    private void PopulateScrollerDataFromMessageMailbox(Mailbox box)
    {
        if (box == null || box.List == null)
        {
            return;
        }
        for (int i = 0; i < box.List.Count; i++)
        {
            if (box.List[i].Subject == null || box.List[i].Body == null)
            {
                continue;
            }

            MailMessageTileCell cell = new MailMessageTileCell();
            cell.MailData = box.List[i];
            cell.DataPopulateCallback = PopulateMailMessageTile;
            mMessageCellList.Add(cell);
        }
    }

    /// <summary>
    /// Appends reward cells, skipping entries that are null, have no custom data, or whose Id is
    /// already in the list. The list is re-sorted newest first after every call.
    /// </summary>
    private void PopulateScrollerDataFromRewardsMailbox(Mailbox box)
    {
        if (box == null || box.List == null)
        {
            return;
        }
        // Transfer data to MailRewardTileCell
        for (int i = 0; i < box.List.Count; i++)
        {
            if (box.List[i] == null || !box.List[i].HasCustomData)
            {
                continue;
            }
            if (mRewardCellList.Exists(c => c.MailData.Id == box.List[i].Id))
            {
                continue;
            }
            MailRewardTileCell cell = new MailRewardTileCell();
            bool hasTourneyKey = box.List[i].CustomData.ContainsKey("tourney");
            bool isInCurrentTourney = false;
            // A "tourney" value that is not a string reads as null through "as" and never matches,
            // so that mail is shown.
            if(hasTourneyKey)
            {
                if (ICMultiplayer.lastActiveTournamentEntry == null)
                {
                    isInCurrentTourney = false;
                }
                else
                {
                    int endTourneyIn =  MisaFen.Singleton<PVPHubController>.Instance.SecondsUntilTournamentEnd(ICMultiplayer.lastActiveTournamentEntry);
                    isInCurrentTourney = ICMultiplayer.lastActiveTournamentEntry.TournamentID == box.List[i].CustomData["tourney"] as string && endTourneyIn > 0;
                }

            }
            // Because isInCurrentTourney stays false without the key, this reduces to
            // !isInCurrentTourney. Example: mail for tournament "A" while "A" has 100 seconds left
            // is hidden; once it has 0 seconds left, the mail is shown.
            if (!hasTourneyKey || hasTourneyKey && !isInCurrentTourney)
            {
                cell.MailData = box.List[i];
                cell.DataPopulateCallback = PopulateMailRewardTile;
                mRewardCellList.Add(cell);
            }
        }

        SortRewardsByDate();
    }

    /// <summary>
    /// Sets Selected on every cell of the current list, including cells scrolled out of view; on
    /// the Events tab nothing changes.
    /// </summary>
    public void SetTileSelectedStatus(bool _tf)
    {
        if (Type == NoticeType.Messages)
        {
            foreach (MailMessageTileCell cell in mMessageCellList)
            {
                cell.Selected = _tf;
            }
        }
        else if (Type == NoticeType.Rewards)
        {
            foreach (MailRewardTileCell cell in mRewardCellList)
            {
                cell.Selected = _tf;
            }
        }
    }

    public void PopulateMailMessageTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
            MailMessageTileCell data = _data as MailMessageTileCell;
            if (_go != null)
            {
                MailMessageTileScript tile = _go.GetComponent<MailMessageTileScript>();
                if (tile != null)
                {
                    tile.Populate(data);
                }
        }
    }
    #endregion

    /// <summary>
    /// A new-mail notice re-runs the full population for its category. For the rewards category
    /// this includes a new tournaments request, whichever tab is current.
    /// </summary>
    private void OnNewMail(Mailbox box)
    {
        if (box == null) return;
        string cat = box.Category;
        if (cat == "Inbox")
        {
            PopulateMailMessageList();
        }
        else if (cat == "PVP" || cat == "FACTIONFEUD")
        {
            PopulateMailRewardList();
        }
    }

    /// <summary>
    /// Handles delivered mailbox contents. Inbox mail replaces the message cells. For reward boxes,
    /// SetRewardData rewrites each body, and OverrideList then replaces the box's contents with
    /// only the accepted mails before they are added. Reward cells are not cleared here; duplicates
    /// are skipped by Id.
    /// </summary>
    private void OnMailReceived(Mailbox box)
    {
        string cat = box.Category;
        ScrollerController s = GetScroller(Type);
        if (cat == "Inbox")
        {
            mMessageCellList.Clear();
            PopulateScrollerDataFromMessageMailbox(box);
            if (Type == NoticeType.Messages)
            {
                UpdateScroller();
            }
        }
        else if (cat == "PVP" || cat == "FACTIONFEUD")
        {
            List<MailData> _filtedInfo = new List<MailData>();
            foreach (MailData _md in box.List)
            {
                if(SetRewardData(_md))
                {
                    _filtedInfo.Add(_md);
                }
            }
            box.OverrideList(_filtedInfo);

            PopulateScrollerDataFromRewardsMailbox(box);
            if (Type == NoticeType.Rewards)
            {
                UpdateScroller();
            }
        }
    }

    private void OnUnreadMailMessagesChanged(int count)
    {
        PopulateUnreadCount(NoticeType.Messages, count);
    }

    private void OnUnreadMailRewardsChanged(int count)
    {
        PopulateUnreadCount(NoticeType.Rewards, count);
    }

    /// <summary>
    /// Pushes a snapshot of the current tab's list into its scroller and then resets it. Changes to
    /// the list after this call are not shown until the next UpdateScroller.
    /// </summary>
    private void UpdateScroller()
    {
        ScrollerController scroller = GetScroller(Type);
        List<ScrollerDataBase> data = new List<ScrollerDataBase>();
        switch (Type)
        {
            case NoticeType.Events:
                scroller.SetData(mEventCellList.ToArray());
                break;
            case NoticeType.Messages:
                scroller.SetData(mMessageCellList.ToArray());
                break;
            case NoticeType.Rewards:
                scroller.SetData(mRewardCellList.ToArray());
                break;
        }
        scroller.Reset();
    }

    /// <summary>
    /// Recomputes the claim bar and its buttons from the current selection. On Events the bar is
    /// hidden and nothing else changes.
    /// </summary>
    public void UpdateMultiSelectionButtons()
    {
        UpdateClaimBarVisibility(Type != NoticeType.Events);
        if (Type == NoticeType.Events)
        {
            return;
        }
        else if (Type == NoticeType.Messages || Type == NoticeType.Rewards)
        {
            bool deleteButtonVisible = false;

            if (Type == NoticeType.Rewards)
            {
                // Rewards tab: Delete shows when any selected mail is already claimed, and Claim
                // All shows when any selected mail is unclaimed.
                List<MailData> mailDatas = SelectedMailList();

                foreach (MailData _md in mailDatas)
                {
                    if (_md.IsClaimed)
                    {
                        deleteButtonVisible = true;
                        break;
                    }
                }
                ClaimAllButton.SetVisible(SelectedAndUnClaimedCount() > 0);
            }
            else
            {
                bool claimAllAvailable = false;
                int claimableRewardCount = 0;
                List<MailData> mailDatas = SelectedMailList();

                foreach (MailData _md in mailDatas)
                {
                    if (_md.HasReward && !_md.IsClaimed)
                    {
                        claimAllAvailable = true;
                        claimableRewardCount++;
                    }
                }

                ClaimAllButton.SetVisible(claimAllAvailable);
                // Messages tab: Delete is hidden only when every selected mail still has an
                // unclaimed reward. Example: 3 selected with 1 claimable gives 1 >= 3, which is
                // false, so Delete shows. With nothing selected, 0 >= 0 holds and Delete is
                // hidden.
                deleteButtonVisible = !(claimableRewardCount >= SelectedCount());
            }
            DeleteButton.SetVisible(deleteButtonVisible);
        }
    }

    // Get Selected MailDatas
    private List<MailData> SelectedMailList()
    {
        // Keeps the order of the current cell list, so the indices in claimIndices and
        // currentSelectionIndex refer to positions in this list.
        List<MailData> mailData = new List<MailData>();
        if (Type == NoticeType.Messages)
        {
            foreach (MailMessageTileCell cell in mMessageCellList)
            {
                if (cell.Selected)
                {
                    mailData.Add(cell.MailData);
                }
            }
        }
        else if (Type == NoticeType.Rewards)
        {
            foreach (MailRewardTileCell cell in mRewardCellList)
            {
                if (cell.Selected)
                {
                    mailData.Add(cell.MailData);
                }
            }
        }
        return mailData;
    }

    /// <summary>
    /// Positions in SelectedMailList of the mails still to be claimed, in ascending order, taken
    /// from the front by ClaimNext.
    /// </summary>
    private List<int> claimIndices = new List<int>();

    /// <summary>
    /// Clears the MailManager reward accumulator, records which selected mails are unclaimed and
    /// starts the chain. Example: a selection of [claimed, unclaimed, unclaimed] gives indices 1
    /// and 2. With no unclaimed mail, ClaimNext returns false at once and no reward screen is
    /// queued.
    /// </summary>
    public void OnClaimAll()
    {
        MisaFen.Singleton<MailManager>.Instance.allRewardsDict.Clear();
        claimIndices.Clear();
        List<MailData> selectedMailList = SelectedMailList();
        for (int i = 0; i < selectedMailList.Count; i++)
        {
            if (!selectedMailList[i].IsClaimed)
            {
                claimIndices.Add(i);
            }
        }
        ClaimNext();
    }

    /// <summary>
    /// Sends the claim for the next queued index and returns true, or returns false when the queue
    /// is empty. It rebuilds SelectedMailList on each step, so the stored indices hold only while
    /// the selection and list order stay the same during the chain.
    /// </summary>
    private bool ClaimNext()
    {
        if (claimIndices.Count <= 0)
        {
            return false;
        }
        
        int clm_idx = claimIndices[0];
        claimIndices.RemoveAt(0);
        
        currentSelectionIndex = clm_idx;
        
        List<MailData> selectedMailList = SelectedMailList();
        List<string> selectedMailIds = new List<string>(1);
        selectedMailIds.Add(selectedMailList[clm_idx].Id);
        
        // The mail is marked read locally and on the server before the claim is sent. The server
        // read passes a null callback, so its result is not awaited.
        MisaFen.Singleton<MailManager>.Instance.ReadMail(selectedMailList[clm_idx]);
        Multiplayer.Multiplayer.ReadMail(MisaFen.Singleton<SessionManager>.Instance.theSession, selectedMailList[clm_idx].Id, null).Execute();
        
        TFServerOp serverOp = Multiplayer.Multiplayer.ClaimMailRewards(MisaFen.Singleton<SessionManager>.Instance.theSession,
                                                                       selectedMailIds.ToArray(), ClaimNextCompleteCallback);
        
        MisaFen.Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.CLAIM_MAIL_REWARDS, null, serverOp);
        serverOp.Execute();
        return true;
    }

    /// <summary>
    /// On success the in-flight mail is marked claimed when the index is still in range. The reward
    /// sequence is started either way, so a failed claim does not stop the remaining ones.
    /// </summary>
    private void ClaimNextCompleteCallback(bool success, Dictionary<string, object> dict)
    {
        List<MailData> selectedMailList = SelectedMailList();
        if (success)
        {
            if (currentSelectionIndex >= 0 && currentSelectionIndex < selectedMailList.Count)
            {
                selectedMailList[currentSelectionIndex].IsClaimed = true;
            }
        }

        StartCoroutine(RewardEarnedOpenSequence(success));
    }

    /// <summary>
    /// After a successful claim it waits one frame at a time until MailManager.RewardsDict is
    /// non-null. It adds that dictionary to allRewardsDict, applies it with AddRewards and clears
    /// it, so the next claim waits for its own dictionary. When no claim is left, the selection
    /// check is cleared and the reward-earned screen is queued.
    /// </summary>
    IEnumerator RewardEarnedOpenSequence(bool success)
    {
        if (success)
        {
            while (MisaFen.Singleton<MailManager>.Instance.RewardsDict == null)
            {
                yield return null;
            }
            MisaFen.Singleton<MailManager>.Instance.allRewardsDict.Add(MisaFen.Singleton<MailManager>.Instance.RewardsDict);
            MisaFen.Singleton<MailManager>.Instance.AddRewards();
            MisaFen.Singleton<MailManager>.Instance.RewardsDict = null;

            UpdateMultiSelectionButtons();
        }

        if (!ClaimNext())
        {
            // finished claiming all rewards
            SelectAllOff();
            string screen = UIPrefabs.GetPrefab<UIScreen>("frontEnd_mailRewardEarned");
            MisaFen.Singleton<UIManager>.Instance.QueuePush(screen, null);
        }
    }

    /// <summary>
    /// Set when a delete request included selected mail with an unclaimed reward that was left
    /// undeleted; it makes DeleteMailCompleteCallback show its popup once.
    /// </summary>
    private bool mNeedNotification;

    /// <summary>
    /// Deletes the selected mail except for mail that still has an unclaimed reward. One mail is
    /// deleted through the single-id request. For several, only the multi-mail branch applies the
    /// rule that "PVP" and "FACTIONFEUD" mail must be claimed. Example: inbox mail A, unclaimed PVP
    /// mail B without HasReward, and claimed PVP mail C delete A and C only.
    /// </summary>
    public void OnDelete()
    {
        List<MailData> mailData = SelectedMailList();
        mNeedNotification = false;
        List<MailData> temp = new List<MailData>();
        foreach (MailData _md in mailData)
        {
            if (_md.HasReward && !_md.IsClaimed)
            {
                temp.Add(_md);
                mNeedNotification = true;
            }
        }
        foreach (MailData _md in temp)
        {
            mailData.Remove(_md);
        }
        if (mailData.Count == 1)
        {
            Multiplayer.Multiplayer.DeleteMail(MisaFen.Singleton<SessionManager>.Instance.theSession, mailData[0].Id,
                                               DeleteMailCompleteCallback).Execute();

            MisaFen.Singleton<MailManager>.Instance.DeleteMail(mailData[0]);
        }
        else if (mailData.Count > 1)
        {
            List<string> mailIdListToDelete = new List<string>(mailData.Count);
            for (int i = 0; i < mailData.Count; i++)
            {
                bool deleteClaimedOrNotRwMail = mailData[i].Mailbox.Category == "PVP" || mailData[i].Mailbox.Category == "FACTIONFEUD";
                if (!deleteClaimedOrNotRwMail || mailData[i].IsClaimed)
                {
                    mailIdListToDelete.Add(mailData[i].Id);
                    MisaFen.Singleton<MailManager>.Instance.DeleteMail(mailData[i]);
                }
            }
            Multiplayer.Multiplayer.DeleteMail(MisaFen.Singleton<SessionManager>.Instance.theSession, mailIdListToDelete.ToArray(),
                                               DeleteMailCompleteCallback).Execute();
        }
        else if(mNeedNotification)
        {
            DeleteMailCompleteCallback(true, null);
        }

        // The list is rebuilt at once from local data, without waiting for the server to answer
        // the delete.
        Populate();
    }

    /// <summary>
    /// The flag is cleared before the popup, so the popup appears once per delete even if more than
    /// one callback reports success.
    /// </summary>
    private void DeleteMailCompleteCallback(bool success, Dictionary<string, object> dict)
    {
        if (success && mNeedNotification)
        {
            mNeedNotification = false;
            // show popup
            string title = MisaFen.LORNETIALocalization.Get("!!MAIL_DELETE_CONFIRM");
            string body = MisaFen.LORNETIALocalization.Get("!!MAIL_DELETE_CONFIRM_BODY");
            MisaFen.Singleton<SimplePopupController>.Instance.ShowMessage(title, body, null, MisaFen.LORNETIALocalization.Get("!!BUTTON_OK"),
                                                                           SimplePopupController.PopupPriority.Normal, false, false, null);
        }
    }

    /// <summary>
    /// Forces the toggle to its default isOn of false. This hides the check mark without the click
    /// sound but leaves each cell's Selected flag as it is.
    /// </summary>
    public void SelectAllOff()
    {
        ToggleSelectAll(true);
    }

    /// <summary>
    /// With force, it sets the given state silently. Without force, it flips the stored state,
    /// updates the fader to match and plays the click sound.
    /// </summary>
    public void ToggleSelectAll(bool force = false, bool isOn = false)
    {
        if (force)
        {
            checkObjFader.SetVisible(isOn);
            mSelectAllToggle = isOn;
        }
        else
        {

            mSelectAllToggle = !mSelectAllToggle;
            checkObjFader.SetVisible(mSelectAllToggle);
            MisaFen.Singleton<MisaFen.LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound, false);
        }
    }

    /// <summary>
    /// Flips select-all and applies it to every cell in the current list. It then re-syncs check
    /// marks only on the scroller's active tile objects, because cells out of view get their state
    /// from the cell data when they are drawn.
    /// </summary>
    public void OnSelectAll()
    {
        ToggleSelectAll();
        ScrollerController scroller = GetScroller(Type);
        SetTileSelectedStatus(mSelectAllToggle);
        GameObject[] cells = scroller.GetActiveCells();
        for (int i = 0; i < cells.Length; i++)
        {
            if (Type == NoticeType.Messages)
            {
                MailMessageTileScript tile = cells[i].GetComponent<MailMessageTileScript>();
                if (tile != null)
                {
                    tile.SetCheckMark(tile.cell.Selected);
                }
            }
            else if (Type == NoticeType.Rewards)
            {
                MailRewardTileScript tile = cells[i].GetComponent<MailRewardTileScript>();
                if (tile != null)
                {
                    tile.SetCheckMark(tile.cell.Selected);
                }
            }
        }
        UpdateMultiSelectionButtons();
    }

    /// <summary>
    /// Counts selected cells in the current list; returns 0 on the Events tab.
    /// </summary>
    private int SelectedCount()
    {
        int count = 0;
        if (Type == NoticeType.Messages)
        {
            foreach (MailMessageTileCell cell in mMessageCellList)
            {
                if (cell.Selected)
                {
                    count++;
                }
            }
        }
        else if (Type == NoticeType.Rewards)
        {
            foreach (MailRewardTileCell cell in mRewardCellList)
            {
                if (cell.Selected)
                {
                    count++;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Counts only on the Rewards tab; Messages and Events give 0.
    /// </summary>
    private int SelectedAndUnClaimedCount()
    {
        int count = 0;
        if (Type == NoticeType.Rewards)
        {
            foreach (MailRewardTileCell cell in mRewardCellList)
            {
                if (cell.Selected && !cell.MailData.IsClaimed)
                {
                    count++;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Counts of zero or less set the badge to 0. Example: -2 shows as 0, and 5 shows as 5. Nothing
    /// happens when tabManager is null.
    /// </summary>
    private void PopulateUnreadCount(NoticeType type, int count)
    {
        if (count > 0)
        {
            if (tabManager != null)
            {
                tabManager.SetStackCount((int)type, count);
            }
        }
        else
        {
            if (tabManager != null)
            {
                tabManager.SetStackCount((int)type, 0);
            }
        }
    }

    /// <summary>
    /// Zeroes all three tab badges, including Events, which UpdateStacks never sets again.
    /// </summary>
    public void ResetUnreadCount()
    {
        PopulateUnreadCount(NoticeType.Messages, 0);
        PopulateUnreadCount(NoticeType.Rewards, 0);
        PopulateUnreadCount(NoticeType.Events, 0);
    }

    /// <summary>
    /// With onlyTabs false, on the Messages tab it asks each MailMessageTileScript under the scroll
    /// content to refresh its own badge. The other tabs have no per-tile pass. The Messages and
    /// Rewards tab badges are always reloaded from StackCountManager.
    /// </summary>
    public void UpdateStacks(bool onlyTabs = false)
    {
        if (!onlyTabs)
        {
            ScrollerController scroller = GetScroller(Type);

            switch (Type)
            {
                case NoticeType.Events:
                    break;
                case NoticeType.Messages:
                    for (int i = 0; i < scroller.myScroller.scrollRect.content.childCount; i++)
                    {
                        GameObject item = scroller.myScroller.scrollRect.content.GetChild(i).gameObject;
                        if (item.GetComponent<MailMessageTileScript>() != null)
                        {
                            item.GetComponent<MailMessageTileScript>().UpdateStack();
                        }
                    }
                    break;
                case NoticeType.Rewards:
                    break;
                default:
                    break;
            }
        }
        tabManager.SetStackCount((int)NoticeType.Messages, MisaFen.Singleton<StackCountManager>.Instance.Get(StackCountType.Stack_MailMessages));
        tabManager.SetStackCount((int)NoticeType.Rewards, MisaFen.Singleton<StackCountManager>.Instance.Get(StackCountType.Stack_MailRewards));
    }

    /// <summary>
    /// Plays the show or hide tween only on a real change and then records the new state. Example:
    /// calling with true twice plays the show tween once.
    /// </summary>
    public void UpdateClaimBarVisibility(bool isOn)
    {
        if (isOn && !isClaimBarOn)
        {
            ShowClaimBarTween.Play();
        }
        else if (!isOn && isClaimBarOn)
        {
            HideClaimBarTween.Play();
        }
        isClaimBarOn = isOn;
    }

    /// <summary>
    /// Passing false hides the screen for a redirect and marks it. OnFocus later calls this with
    /// true, which plays the show tween and clears the mark.
    /// </summary>
    public void Redirect(bool isReturning = false)
    {
        if (isReturning)
        {
            isRedirected = false;
            ShowFromRedirectTween.Play();
        }
        else
        {
            isRedirected = true;
            HideForRedirectTween.Play();
        }
    }
}
