using System;
using System.Collections.Generic;
using System.Reflection;
using MiniJSON;
using MisaFen;
using UnityEngine;

/// <summary>
/// Core of the multiplayer hub: takes server replies and pushed messages (format in
/// Multiplayer.cs), hands each message to the [CommMessageHandler] methods of its type, keeps the
/// last error code per type, and holds the UI while a call's reply is awaited.
/// Replies arrive on worker threads; they are queued and handled in Update on the main loop.
/// </summary>
public partial class ICMultiplayer : Singleton<ICMultiplayer>
{
    public const int ERROR_NONE = 0;

    /// <summary>
    /// Prefix of the player's PubNub channel for match making; the channel is prefix + player id.
    /// </summary>
    private const string matchChannelPrefix = "match_";

    /// <summary>
    /// Prefix of the player's PubNub channel on which the server pushes messages.
    /// </summary>
    private const string playerChannelPrefix = "player_";

    /// <summary>
    /// Text of the server error codes known by name.
    /// </summary>
    private static readonly Dictionary<int, string> ErrorCodes = BuildErrorCodes();

    public static PVPTournamentEntry lastActiveTournamentEntry;
    public static WPBattleReward lastPVPBattleReward;
    public static WPTournamentPlayerData lastTournamentPlayerData;

    private static readonly object currencyLock = new object();
    private static readonly object posterLock = new object();

    private delegate void MessageHandlerFn(ICMPMessageType message, List<object>.Enumerator dataEnumerator);

    private Dictionary<ICMPMessageType, List<MessageHandlerFn>> mMessageHandlers;
    private readonly Dictionary<ICMPMessageType, ICMPMessageResponse> mResponses = new Dictionary<ICMPMessageType, ICMPMessageResponse>();
    private readonly List<EndBlockInfo> mBlocks = new List<EndBlockInfo>();
    private readonly Dictionary<EndBlockInfo, OnShouldUnblockUI> mBlockCallbacks = new Dictionary<EndBlockInfo, OnShouldUnblockUI>();

    private List<WPNotification> _notifications = new List<WPNotification>();
    private Dictionary<string, NotificationCreateFn> _notificationCreateDict;
    private List<string> pendingAckNotifyIds = new List<string>();
    private bool processPendingAckNotifications;

    public ulong broadcastLastTimestamp;
    public bool RankToastDisabled;
    public DateTime PlayerFactionLastUpdatedTime;
    public MessageCallback pveProgressCallbackAfterReplayRefresh;

    /// <summary>
    /// True once the player's PubNub channel is subscribed (chat waits for it).
    /// </summary>
    public bool subscribedPlayerChannel { get; private set; }

    /// <summary>
    /// Transaction of the last partial inventory update; later handlers tag analytics with it.
    /// </summary>
    public WPAnalyticsTransaction OnGoingTransaction;

    #region events
    private Action<string, OffersData, string> bdh;
    private Action<LeaderboardType, WPLeaderboard> onLeaderboard;
    private Action<WrestlerItem> onWrestlerUnlocked;
    private Action<List<GrabBagOpenData>, WPAnalyticsTransaction> onProcessGrabbagOpen;
    private Action<List<GrabBagPurchasableData>> onProcessGrabbagPurchasable;

    /// <summary>
    /// Raised by inventory updates (true for partial); nothing listens to it.
    /// </summary>
    private Action<bool> onInventoryUpdate;

    public event Action onProcessGetPVP;
    public event Action onGetAllWrestlers;
    public event Action<List<RewardEntry>> onProcessSimBattleUpdate;
    public event Action<LeaderboardType, WPLeaderboard> onProcessLeaderboard { add { onLeaderboard += value; } remove { onLeaderboard -= value; } }
    public event Action<WrestlerItem> onEvoWrestler { add { onWrestlerUnlocked += value; } remove { onWrestlerUnlocked -= value; } }
    public event Action<List<GrabBagOpenData>, WPAnalyticsTransaction> onProcessGrabBagOpen { add { onProcessGrabbagOpen += value; } remove { onProcessGrabbagOpen -= value; } }
    public event Action<List<GrabBagPurchasableData>> onProcessGrabBagPurchasable { add { onProcessGrabbagPurchasable += value; } remove { onProcessGrabbagPurchasable -= value; } }
    public event Action<List<GrabBagOpenData>, WPAnalyticsTransaction> onProcessMissionRewardGrabBagOpen;

    #endregion

    #region replies and messages
    /// <summary>
    /// Queues the completion of a server op (from any thread) for the main loop.
    /// </summary>
    public static void AddResponseCallback(ResponseCallback callback)
    {
        lock (mResponseCallbacks)
        {
            mResponseCallbacks.Enqueue(callback);
        }
    }

    /// <summary>
    /// Handles the reply of one Multiplayer call: dispatches its messages, then runs the call's
    /// callback. A reply without messages (HTTP error) records error -1 for the call's type and
    /// releases the blocks of the op.
    /// </summary>
    public void ProcessReply(ICMPMessageType type, List<object> messages, TFServerOp op, MessageCallback callback)
    {
        List<object> primary = null;
        if (messages != null)
        {
            foreach (object item in messages)
            {
                List<object> message = item as List<object>;
                if (message == null || message.Count == 0)
                {
                    continue;
                }
                if (primary == null && (type == ICMPMessageType.NONE || MessageType(message) == type))
                {
                    primary = message;
                }
                DispatchMessage(message);
            }
        }
        else
        {
            mResponses[type] = new ICMPMessageResponse(-1);
            foreach (EndBlockInfo block in mBlocks.FindAll(b => b.op == op))
            {
                EndBlock(block, block.message);
            }
        }

        if (callback != null)
        {
            bool success = messages != null && (primary == null || MessageError(primary) == ERROR_NONE);
            Dictionary<string, object> dict = (primary != null && primary.Count > 2) ? primary[2] as Dictionary<string, object> : null;
            callback(success, dict);
        }
    }

    /// <summary>
    /// Hands one message [type, errorCode, data...] to the handlers of its type, with the
    /// enumerator on the first data value, then ends the blocks waiting for it.
    /// </summary>
    private void DispatchMessage(List<object> message)
    {
        ICMPMessageType type = MessageType(message);
        mResponses[type] = new ICMPMessageResponse(MessageError(message));

        List<MessageHandlerFn> handlers;
        if (MessageHandlers.TryGetValue(type, out handlers))
        {
            foreach (MessageHandlerFn handler in handlers)
            {
                List<object>.Enumerator dataEnumerator = message.GetEnumerator();
                dataEnumerator.MoveNext();
                dataEnumerator.MoveNext();
                dataEnumerator.MoveNext();
                try
                {
                    handler(type, dataEnumerator);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        foreach (EndBlockInfo block in mBlocks.FindAll(b => b.message == type))
        {
            EndBlock(block, type);
        }
    }

    private static ICMPMessageType MessageType(List<object> message)
    {
        return (ICMPMessageType)Convert.ToInt32(message[0]);
    }

    private static int MessageError(List<object> message)
    {
        return message.Count > 1 ? Convert.ToInt32(message[1]) : ERROR_NONE;
    }

    /// <summary>
    /// Every [CommMessageHandler] method of this class by message type, found once.
    /// </summary>
    private Dictionary<ICMPMessageType, List<MessageHandlerFn>> MessageHandlers
    {
        get
        {
            if (mMessageHandlers == null)
            {
                mMessageHandlers = new Dictionary<ICMPMessageType, List<MessageHandlerFn>>();
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                foreach (MethodInfo method in typeof(ICMultiplayer).GetMethods(flags))
                {
                    CommMessageHandler attribute = (CommMessageHandler)Attribute.GetCustomAttribute(method, typeof(CommMessageHandler));
                    if (attribute == null)
                    {
                        continue;
                    }
                    MessageHandlerFn handler = (MessageHandlerFn)Delegate.CreateDelegate(typeof(MessageHandlerFn), this, method);
                    foreach (ICMPMessageType type in attribute.messageTypes)
                    {
                        List<MessageHandlerFn> list;
                        if (!mMessageHandlers.TryGetValue(type, out list))
                        {
                            list = new List<MessageHandlerFn>();
                            mMessageHandlers[type] = list;
                        }
                        list.Add(handler);
                    }
                }
            }
            return mMessageHandlers;
        }
    }

    /// <summary>
    /// Error code of the last message of the type; 0 when none has come yet.
    /// </summary>
    public ICMPMessageResponse GetMessageResponse(ICMPMessageType type)
    {
        ICMPMessageResponse response;
        return mResponses.TryGetValue(type, out response) ? response : new ICMPMessageResponse(ERROR_NONE);
    }

    /// <summary>
    /// A message pushed on a PubNub channel (JSON text).
    /// </summary>
    public bool UpdateMessagesHandler(string message, DateTime dateTime)
    {
        UpdateMessagesHandler(Json.Deserialize(message), dateTime);
        return true;
    }

    /// <summary>
    /// A pushed message already parsed; only the message form [type, errorCode, data...] is
    /// taken, and handled on the main loop.
    /// </summary>
    public void UpdateMessagesHandler(object message, DateTime dateTime)
    {
        List<object> list = message as List<object>;
        if (list == null || list.Count == 0)
        {
            return;
        }
        MultiplayerCallback pushed = new MultiplayerCallback();
        pushed.mData = list;
        pushed.mSuccess = true;
        lock (mHandlers)
        {
            mHandlers.Enqueue(pushed);
        }
    }

    /// <summary>
    /// Subscribes the player's push channel, when the scene has a PubNub manager.
    /// </summary>
    public void SubscribePlayerChannel()
    {
        if (subscribedPlayerChannel || PubNubManager.Instance == null)
        {
            return;
        }
        PubNubManager.Instance.InitPubNub();
        PubNubManager.Instance.Subscribe(playerChannelPrefix + Singleton<SessionManager>.Instance.PlayerID, new PubNubManager.MessageHandler(UpdateMessagesHandler));
        subscribedPlayerChannel = true;
    }
    #endregion

    #region Mail
    [CommMessageHandler(ICMPMessageType.GET_MAIL)]
    protected void ProcessGetMail(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse response = GetMessageResponse(message);
        if (response.errorCode < 0)
        {
            LogErrorToConsole(response, message);
            return;
        }
        Dictionary<string, object> mailbox = dataEnumerator.Current as Dictionary<string, object>;
        if (mailbox != null)
        {
            Singleton<MailManager>.Instance.ProcessMailbox(mailbox);
        }
    }

    [CommMessageHandler(ICMPMessageType.NEW_MAIL)]
    protected void ProcessNewMail(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        if (GetMessageResponse(message).errorCode == ERROR_NONE && dataEnumerator.Current != null)
        {
            Singleton<MailManager>.Instance.NotifyNewMail(Convert.ToString(dataEnumerator.Current));
        }
    }

    /// <summary>
    /// The rewards of the claimed mails ({ itemId: amount }) go to MailManager.RewardsDict, which
    /// the claiming screens wait for.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.CLAIM_MAIL_REWARDS)]
    protected void ProcessClaimMailRewards(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse response = GetMessageResponse(message);
        if (response.errorCode < 0)
        {
            LogErrorToConsole(response, message);
            return;
        }
        Singleton<MailManager>.Instance.RewardsDict = (dataEnumerator.Current as Dictionary<string, object>) ?? new Dictionary<string, object>();
    }
    #endregion

    #region blocking
    /// <summary>
    /// Holds the UI (wait indicator and input lock) until a message of the type arrives and the
    /// callback, if any, returns true. A failed op is retried after a 503, else the retry prompt
    /// is shown. Register before executing the op.
    /// </summary>
    public void BlockTillMessage(ICMPMessageType message, OnShouldUnblockUI callback, TFServerOp op)
    {
        op.SetBlocking();
        EndBlockInfo block = new EndBlockInfo(message, op, callback == null);
        // The op runs from here on (callers execute it right after); its outcome is checked once.
        block.executing = true;
        mBlocks.Add(block);
        mBlockCallbacks[block] = callback;
        if (ICWaitIndicator.HasInstance)
        {
            ICWaitIndicator.Instance.Show();
        }
    }

    public bool IsBlocked()
    {
        return mBlocks.Count > 0;
    }

    private void EndBlock(EndBlockInfo block, ICMPMessageType message)
    {
        if (!mBlocks.Contains(block))
        {
            return;
        }
        OnShouldUnblockUI callback = mBlockCallbacks[block];
        if (!block.noWaitBlockCallback && !callback(message))
        {
            return;
        }
        mBlocks.Remove(block);
        mBlockCallbacks.Remove(block);
        if (ICWaitIndicator.HasInstance)
        {
            ICWaitIndicator.Instance.Hide();
        }
    }

    /// <summary>
    /// A blocked op that failed (no answer, 5xx) is retried automatically after a 503, otherwise
    /// the retry prompt runs it again; without a prompt the block ends with error -1.
    /// </summary>
    private void CheckBlockedOps()
    {
        foreach (EndBlockInfo block in mBlocks.ToArray())
        {
            TFServerOp op = block.op;
            if (!op.Completed() || !block.executing || op.Succeeded())
            {
                continue;
            }
            block.executing = false;
            if (op.ShouldAutoRetry())
            {
                op.Execute();
                block.executing = true;
            }
            else if (ICDisconnectIndicator.CanBeShown())
            {
                Singleton<ICDisconnectIndicator>.Instance.Show(op, () =>
                {
                    op.Execute();
                    block.executing = true;
                });
            }
            else
            {
                mResponses[block.message] = new ICMPMessageResponse(-1);
                EndBlock(block, block.message);
            }
        }
    }
    #endregion

    #region errors
    private static Dictionary<int, string> BuildErrorCodes()
    {
        Dictionary<int, string> codes = new Dictionary<int, string>();
        foreach (Multiplayer.Multiplayer.MPStatus status in Enum.GetValues(typeof(Multiplayer.Multiplayer.MPStatus)))
        {
            codes[(int)status] = status.ToString();
        }
        return codes;
    }

    /// <summary>
    /// The name of a known error code, else the number.
    /// </summary>
    public static string TranslateErrorCode(int errorCode)
    {
        string text;
        return ErrorCodes.TryGetValue(errorCode, out text) ? text : errorCode.ToString();
    }

    /// <summary>
    /// Shows the server error popup for the code; the callback runs when it is closed.
    /// </summary>
    private void ProcessServerError(int errorCode, SimplePopupController.PopupButtonCallback callback)
    {
        Singleton<SimplePopupController>.Instance.ShowServerErrorMessage(
            LORNETIALocalization.Get("!!SERVER_ERROR"),
            string.Format(LORNETIALocalization.Get("!!SERVER_RESPONSE"), TranslateErrorCode(errorCode)),
            errorCode.ToString(),
            callback);
    }

    /// <summary>
    /// Shows why a match could not start, as the PVP match start does; the callback runs when the
    /// popup is closed.
    /// </summary>
    private void ProcessPVPMatchStartError(int errorCode, SimplePopupController.PopupButtonCallback callback = null)
    {
        Singleton<SimplePopupController>.Instance.ShowServerErrorMessage(
            LORNETIALocalization.Get("!!ERROR_MATCH_START"),
            PVEPrepScreenController.MatchStartError(errorCode, string.Empty, -1, string.Empty, string.Empty),
            errorCode.ToString(),
            callback);
    }
    #endregion

    private void Update()
    {
        LORNETIAHttpHealthMonitor.Update();

        while (true)
        {
            ResponseCallback response;
            lock (mResponseCallbacks)
            {
                if (mResponseCallbacks.Count == 0)
                {
                    break;
                }
                response = mResponseCallbacks.Dequeue();
            }
            response();
        }

        while (true)
        {
            MultiplayerCallback pushed;
            lock (mHandlers)
            {
                if (mHandlers.Count == 0)
                {
                    break;
                }
                pushed = mHandlers.Dequeue();
            }
            DispatchMessage(pushed.mData);
            if (pushed.mCallback != null)
            {
                pushed.mCallback(pushed.mSuccess, null);
            }
        }

        CheckBlockedOps();
    }

    /// <summary>
    /// Drops everything of the ended session: queued replies and pushes, the token and the last
    /// PVP state (the reload scene calls it).
    /// </summary>
    public static void Reset()
    {
        lock (mResponseCallbacks)
        {
            mResponseCallbacks.Clear();
        }
        lock (mHandlers)
        {
            mHandlers.Clear();
        }
        sessionToken = string.Empty;
        sessionTokenTime = 0;
        lastActiveTournamentEntry = null;
        lastPVPBattleReward = null;
        lastTournamentPlayerData = null;
        if (HasInstance)
        {
            Instance.mBlocks.Clear();
            Instance.mBlockCallbacks.Clear();
            Instance.mResponses.Clear();
            Instance.subscribedPlayerChannel = false;
        }
    }
}
