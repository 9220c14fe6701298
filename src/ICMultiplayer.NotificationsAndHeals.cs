/*
 * Handles server replies for notifications and for alliance heals, profiles, pip counts, session
 * checks, bans and grab bags, all inside the ICMultiplayer singleton. For notifications,
 * RetrieveNotifications sends the two stored timestamps, and ProcessGetNotifications moves them
 * forward, builds WPNotification objects through a lazily built factory table and merges them into
 * _notifications. Ids that need acknowledging are added to pendingAckNotifyIds, either when a
 * reply arrives or when the player dismisses a manual-ack item. A single coroutine, guarded by
 * processPendingAckNotifications, sends that list to the server and then clears it. Each handler
 * tagged with CommMessageHandler first reads the error code from GetMessageResponse, reports
 * failures through LogErrorToConsole, and on success parses the enumerator's current element into
 * save data, chat channels or events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Multiplayer;
using MisaFen;
using MiniJSON;

public partial class ICMultiplayer : Singleton<ICMultiplayer>{
    /// <summary>
    /// Passes the current session and both timestamp watermarks, so the server can limit its reply
    /// to newer items. The TFServerOp is only built and returned here; this method does not execute
    /// it.
    /// </summary>
    public TFServerOp RetrieveNotifications(MessageCallback callback = null)
    {
        return global::Multiplayer.Multiplayer.GetNotifications(
                Singleton<SessionManager>.Instance.theSession,
                notifyLastTimestamp,
                broadcastLastTimestamp,
                callback);
    }
    public void ExecuteAcknowledgeNotification(string notifyId)
    {
        // Finds the first notification with a matching id. An unknown id is ignored without any
        // request being sent.
        int notifyItemIdx = _notifications.FindIndex(item => { return item.id == notifyId; });
        if (notifyItemIdx < 0)
            return;

        ExecuteAcknowledgeNotification(notifyItemIdx);
    }
    /// <summary>
    /// An out-of-range index, including the -1 that the string overload never forwards, makes the
    /// call return without doing anything.
    /// </summary>
    public void ExecuteAcknowledgeNotification(int notifyItemIdx)
    {
        if (notifyItemIdx < 0 || notifyItemIdx >= _notifications.Count)
            return;

        WPNotification notifyItem = _notifications[notifyItemIdx];
        // The item leaves the local list whatever its category. Only manual-ack items also go to
        // the server, because auto-ack ids were already queued when the notification arrived in
        // AddNotifications.
        _notifications.RemoveAt(notifyItemIdx);

        if (notifyItem.notifyCategory != WPNotification.WPNotifyCategory.UserNotificationManualAck)
            return;

        pendingAckNotifyIds.Add(notifyItem.id);
        // Each call starts a new coroutine, but a coroutine that starts while a flush is running
        // exits at once. Its id is still sent if it was added before that flush reads the list.
        StartCoroutine(CoroutineProcessPendingNotifyAcks());
    }
    /// <summary>
    /// Waits one frame after setting the guard flag, so that ids queued during that frame go out in
    /// a single AcknowledgeNotifications request. After the wait, the count check, Execute, Clear
    /// and flag reset run with no yield between them, so no id can be added between sending and
    /// clearing.
    /// </summary>
    IEnumerator CoroutineProcessPendingNotifyAcks()
    {
        if (processPendingAckNotifications)
            yield break;

        processPendingAckNotifications = true;
        yield return null;

        if (pendingAckNotifyIds.Count > 0)
        {
            global::Multiplayer.Multiplayer.AcknowledgeNotifications(
                Singleton<SessionManager>.Instance.theSession,
                pendingAckNotifyIds).Execute();
            pendingAckNotifyIds.Clear();
        }
        processPendingAckNotifications = false;
    }

    #region Notifications
    [CommMessageHandler(ICMPMessageType.GET_NOTIFICATIONS)]
    protected void ProcessGetNotifications(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // A negative error code drops the whole reply, and neither timestamp moves, so the next
        // request asks for the same range again.
        int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode;
        if (errorCode < 0)
            return;

        Dictionary<string, object> resultRaw = (Dictionary<string, object>) dataEnumerator.Current;
        // Both watermarks take the reply's single "ts" and only move forward. For example, with
        // notify at 100, broadcast at 120 and a reply ts of 110, notify becomes 110 and broadcast
        // stays 120.
        ulong notifyResultTs = Convert.ToUInt64(resultRaw["ts"]);
        notifyLastTimestamp = Math.Max(notifyLastTimestamp, notifyResultTs);
        broadcastLastTimestamp = Math.Max(broadcastLastTimestamp, notifyResultTs);

        List<string> autoAckNotifyIds = new List<string>();
        List<WPNotification> notifyList = new List<WPNotification>();

        // User notifications and broadcasts go through the same builder into one list. The casts
        // assume both keys are present and hold lists.
        AddNotifications((List<object>)resultRaw["user_notifies"], ref notifyList, ref autoAckNotifyIds);
        AddNotifications((List<object>)resultRaw["broadcasts"], ref notifyList, ref autoAckNotifyIds);
        
        // With nothing to show, the ids gathered in this reply are queued before the method
        // returns.
        if (notifyList.Count <= 0)
        {
            if (autoAckNotifyIds.Count > 0) {
                pendingAckNotifyIds.AddRange(autoAckNotifyIds);
                StartCoroutine(CoroutineProcessPendingNotifyAcks());
            }
            return;
        }

        // Removes every league-change item while tracking the one with the largest ts, then adds
        // that one back. Items at ts 5, 9 and 7 leave only the one at 9. With equal ts, the strict
        // comparison keeps the first one seen.
        WPNotificationLeagueChange lastLeagueChangeNotify = null;
        notifyList.RemoveAll(elem => 
        {
            if (elem is WPNotificationLeagueChange)
            {
                if (lastLeagueChangeNotify == null || lastLeagueChangeNotify.ts < elem.ts)
                    lastLeagueChangeNotify = elem as WPNotificationLeagueChange;
            }
            return elem is WPNotificationLeagueChange;
        });
        if (lastLeagueChangeNotify != null)
            notifyList.Add(lastLeagueChangeNotify);

        // Orders this batch by ascending ts, using the difference of the two timestamps cast to
        // int as the comparison result.
        notifyList.Sort((elem1, elem2) => { return (int)(elem1.ts - elem2.ts); });
        // Any league-change item already held is dropped whenever a reply has something to show,
        // even when that reply carries no league change. The new batch is appended after existing
        // items, so only the batch itself is in ts order.
        _notifications.RemoveAll((elem) => { return elem is WPNotificationLeagueChange; });
        _notifications.AddRange(notifyList);

        // Acknowledgements are queued only after the visible list has been updated.
        if (autoAckNotifyIds.Count > 0) {
            pendingAckNotifyIds.AddRange(autoAckNotifyIds);
            StartCoroutine(CoroutineProcessPendingNotifyAcks());
        }
    }

    /// <summary>
    /// General-reward items are never added to the display list but can still be auto-acknowledged.
    /// Payload entries whose type has no factory come back null and are skipped completely, so they
    /// are neither shown nor acknowledged.
    /// </summary>
    void AddNotifications (List<object> notifyObjList, 
        ref List<WPNotification> notifyList, 
        ref List<string> autoAckNotifyIds)
    {
        foreach (var notifyObj in notifyObjList) {
            Dictionary<string, object> notifyData = (Dictionary<string, object>)notifyObj;
            WPNotification notifyItem = CreateNotification(notifyData);
            if (notifyItem == null)
                continue;

            if (!(notifyItem is WPNotificationGeneralReward))
                notifyList.Add(notifyItem);

            if (notifyItem.notifyCategory == WPNotification.WPNotifyCategory.UserNotificationAutoAck)
                autoAckNotifyIds.Add(notifyItem.id);
        }
    }

    /// <summary>
    /// Despite its name, "notify_id" is used here as the type key, matched against each class's
    /// NOTIFY_TYPE as text. An unrecognised key returns null instead of throwing.
    /// </summary>
    public WPNotification CreateNotification(Dictionary<string, object> notifyRaw)
    {
        string notifyId = Convert.ToString(notifyRaw["notify_id"]);
        NotificationCreateFn createFn;
        if (!notificationCreateDict.TryGetValue(notifyId, out createFn))
            return null;

        return createFn(notifyRaw);
    }

    /// <summary>
    /// Built on first use and then reused. Dictionary.Add throws on a repeated key, so the ten
    /// NOTIFY_TYPE strings must all differ.
    /// </summary>
    Dictionary<string, NotificationCreateFn> notificationCreateDict
    {
        get {
            if (_notificationCreateDict == null)
            {
                _notificationCreateDict = new Dictionary<string, NotificationCreateFn>();
                _notificationCreateDict.Add(WPAnnouncementNewTournament.NOTIFY_TYPE.ToString(), WPNotification.Create<WPAnnouncementNewTournament>);
                _notificationCreateDict.Add(WPNotificationLeaderboardReward.NOTIFY_TYPE.ToString(), WPNotification.Create<WPNotificationLeaderboardReward>);
                _notificationCreateDict.Add(WPNotificationMilestoneReward.NOTIFY_TYPE.ToString(), WPNotification.Create<WPNotificationMilestoneReward>);
                _notificationCreateDict.Add(WPNotificationRBELeaderboardReward.NOTIFY_TYPE.ToString(), WPNotification.Create<WPNotificationRBELeaderboardReward>);
                _notificationCreateDict.Add(WPNotificationRBEMilestoneReward.NOTIFY_TYPE.ToString(), WPNotification.Create<WPNotificationRBEMilestoneReward>);
                _notificationCreateDict.Add(WPNotificationLeagueChange.NOTIFY_TYPE.ToString(), WPNotification.Create<WPNotificationLeagueChange>);
                _notificationCreateDict.Add(WPNotificationGeneralReward.NOTIFY_TYPE.ToString(), WPNotification.Create<WPNotificationGeneralReward>);
                _notificationCreateDict.Add(WPNotificationCsAdminReward.NOTIFY_TYPE.ToString(), WPNotification.Create<WPNotificationCsAdminReward>);
                _notificationCreateDict.Add(WPNotificationFactionGift.NOTIFY_TYPE.ToString(), WPNotification.Create<WPNotificationFactionGift>);
                _notificationCreateDict.Add(WPNotificationFactionFeudReward.NOTIFY_TYPE.ToString(), WPNotification.Create<WPNotificationFactionFeudReward>);
            }
            return _notificationCreateDict;
        }
    }

    public List<WPNotification> notifications{
        // Returns a new list from GetRange, so callers can reorder or remove entries without
        // touching _notifications. The WPNotification objects in it are the same instances.
        get { return _notifications.GetRange(0, _notifications.Count); }
    }
    /// <summary>
    /// Only ProcessGetNotifications advances this, through Math.Max, so it never goes backward.
    /// </summary>
    public ulong notifyLastTimestamp { get; private set; }
    #endregion // Notifications

    #region Alliance
    public event Action onProcessGetPipCount;
    public event Action<bool> onProcessDoesAllianceExist;
    public event OnProcessAcceptHeal onProcessAcceptHeal;
    public event OnProcessRemoveHealRequest onProcessRemoveHealRequest;


    /// <summary>
    /// Unlike most handlers below, success here requires an error code of exactly 0, so a positive
    /// code is logged as an error.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.GET_HEAL_REQUEST)]
    public void ProcessHealRequest(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (response.errorCode == 0)
        {
            AllianceHelpChat allianceHelpData = new AllianceHelpChat();
            allianceHelpData.Deserialize(dataEnumerator.Current);
            Singleton<ChatChannelManager>.Instance.AddAllianceHelp(allianceHelpData);

        }
        else
        {
            LogErrorToConsole(response, message);
        }
    }
    [CommMessageHandler(ICMPMessageType.GET_ACCEPT_HEAL)]
    public void ProcessAcceptHeal(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (response.errorCode == 0)
        {
            // The first payload element is the heal body. An optional second dictionary carries
            // renewed wrestler data and is read only if the enumerator can advance to it.
            Dictionary<string, object> responseBody = (Dictionary<string, object>)dataEnumerator.Current;
            Dictionary<string, object> responseWrestlerRenew = null;
            if (dataEnumerator.MoveNext() && dataEnumerator.Current is Dictionary<string, object>)
            {
                responseWrestlerRenew = (Dictionary<string, object>)dataEnumerator.Current;
            }

            string userId = TFUtils.LoadString(responseBody, "UserId");
            string helperPlayerId = TFUtils.LoadString(responseBody, "helperPlayerId", string.Empty);

            long dateAsLong = TFUtils.LoadLong(responseBody, "timeSubmission");
            // The raw value is multiplied by 1000 before conversion to a DateTime. The unscaled
            // dateAsLong is kept for comparison with HPInjuredTime below.
            DateTime timeSubmission = TFUtils.ServerTimestamp(dateAsLong * 1000);

            int progressCurrent = TFUtils.LoadInt(responseBody, "progressCurrent");
            int progressMax = TFUtils.LoadInt(responseBody, "progressMax");
            string wrestlerId = TFUtils.LoadString(responseBody, "wrestlerId");

            // At version 2 or later, the update goes into the faction chat channel as an
            // AllianceHelpUpdate. Otherwise, listeners of onProcessAcceptHeal get the parsed
            // fields. The cast assumes the FACTION channel is a FactionChatChannel.
            if (PubNubManagerManager.PUBNUBMANAGER_VERSION >= 2)
            {
                AllianceHelpUpdate helpUpdate = new AllianceHelpUpdate();
                helpUpdate.Deserialize(responseBody);
                FactionChatChannel channel = (FactionChatChannel)ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION);
                channel.AddAllianceUpdate(helpUpdate);
            }
            else
            {
                //update timestamp to server response and make heal request clickable again
                if (onProcessAcceptHeal != null)
                    onProcessAcceptHeal(userId, wrestlerId, helperPlayerId, timeSubmission, progressCurrent, progressMax);
            }

            // This is done due to reviewers being able to request heals with several devices
            // and doing a fast switch between these
            if (userId == Singleton<SessionManager>.Instance.PlayerID)
            {
                if (responseWrestlerRenew != null && responseWrestlerRenew.Count > 0)
                {
                    // Validate: these are only processed of they are newer than the wrestler injury time
                    string wrestler_id = TFUtils.LoadString(responseWrestlerRenew, "ID", string.Empty);
                    WrestlerItem wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Find(w => w.Form.ID == wrestler_id);
                    // Applies the renewal only when the wrestler exists, is injured (HPInjuredTime
                    // is not 0) and the heal was submitted no earlier than the injury. For
                    // example, a submission at 990 against an injury at 1000 is ignored. PvP data
                    // refreshes only when ProcessUpdateWrestler reports a change.
                    if (wrestler != null && wrestler.HPInjuredTime != 0 && dateAsLong >= wrestler.HPInjuredTime)
                    {
                        if (Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ProcessUpdateWrestler(responseWrestlerRenew, wrestler))
                            Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.UpdatePvPData(false);
                    }
                }
            }
        }
        else
        {
            LogErrorToConsole(response, message);            
        }
    }
    /// <summary>
    /// Follows the same version split as accepting a heal, but carries no wrestler renewal and
    /// passes no helper id.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.REMOVE_HEAL_REQUEST)]
    public void ProcessRemoveHeal(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (response.errorCode == 0)
        {
            Dictionary<string, object> responseData = (Dictionary<string, object>)dataEnumerator.Current;
            string userId = TFUtils.LoadString(responseData, "UserId");
            long dateAsLong = TFUtils.LoadLong(responseData, "timeSubmission");
            DateTime timeSubmission = TFUtils.ServerTimestamp(dateAsLong * 1000);
            string wrestlerId = TFUtils.LoadString(responseData, "wrestlerId");

            if (PubNubManagerManager.PUBNUBMANAGER_VERSION >= 2)
            {
                AllianceHelpRemove helpRemove = new AllianceHelpRemove();
                helpRemove.Deserialize(responseData);
                FactionChatChannel channel = (FactionChatChannel)ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION);
                channel.AddAllianceHelpRemove(helpRemove);
            }
            else
            {
                //update timestamp to server response and make heal request clickable again
                if (onProcessRemoveHealRequest != null)
                    onProcessRemoveHealRequest(userId, wrestlerId, timeSubmission);
            }
        }
        else
        {
            LogErrorToConsole(response, message);
        }
    }
    [CommMessageHandler(ICMPMessageType.GET_PLAYER_PROFILE_BY_ID)]
    public void ProcessGetPlayerProfileById(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (response.errorCode == 0)
        {
            // The profile arrives as a JSON string holding an array. Only its first element is
            // read, and an empty array would throw on the index.
            string profile = Convert.ToString(dataEnumerator.Current);
            List<object> playerdataCollection = (List<object>)Json.Deserialize(profile);
            Dictionary<string, object> playerData = (Dictionary<string, object>)playerdataCollection[0];

            // Built with fixed constructor arguments, then overwritten from the profile by
            // LoadFromDict before being handed to AllianceManager.
            AllianceUserData userData = new AllianceUserData(string.Empty, string.Empty, 1, 0, 0, 0, 0);
            userData.LoadFromDict(playerData);
            Singleton<AllianceManager>.Instance.AddAllianceUserData(userData);

        }
        else if (response.errorCode != -1)//We dont log errors for faction that don't exist becasue they get deleted now.
        {
            LogErrorToConsole(response, message);
        }
    }
    [CommMessageHandler(ICMPMessageType.GET_PLAYER_PROFILE)]
    public void ProcessGetPlayerProfile(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Same parsing as the lookup by id, but the first profile entry goes straight into
        // AllianceManager's own player data.
        ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (response.errorCode == 0)
        {
            string profile = Convert.ToString(dataEnumerator.Current);
            List<object> playerdataCollection = (List<object>)Json.Deserialize(profile);
            Dictionary<string, object> playerData = (Dictionary<string, object>)playerdataCollection[0];
            Singleton<AllianceManager>.Instance.LoadPlayerDataFromDict(playerData); 
        }
        else if (response.errorCode != -1)//We dont log errors for faction that don't exist becasue they get deleted now.
        {
            LogErrorToConsole(response, message);
        }
    }
    [CommMessageHandler(ICMPMessageType.GET_PIP_COUNT)]
    public void ProcessGetPipCount(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        // Any negative code is logged, and listeners are not notified.
        if (response.errorCode < 0)
        {
            LogErrorToConsole(response, message);
            return;
        }

        // A list payload holds count, maximum and rate in that order, as in [3, 10, 120]. A plain
        // number gives only the count, and the maximum and rate fall back to 5 and 240.
        if (dataEnumerator.Current is IEnumerable)
        {
            List<object> collection = (List<object>)dataEnumerator.Current;
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PIPCount = Convert.ToInt32(collection[0]);
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PIPCountMax = Convert.ToInt32(collection[1]);
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PIPCountRate = Convert.ToInt32(collection[2]);
        }
        else
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PIPCount = Convert.ToInt32(dataEnumerator.Current);
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PIPCountMax = 5; // This has to be hardcoded as assuming it is retrureded in the old format (Clans)
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PIPCountRate = 240;
        }

        // Listeners are notified after either format has been stored.
        if (onProcessGetPipCount != null)
            onProcessGetPipCount();
    }
    [CommMessageHandler(ICMPMessageType.GET_HEAL_REQUEST_DATA)]
    public void ProcessGetHealRequestData(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (response.errorCode < 0)
        {
            LogErrorToConsole(response, message);
            return;
        }
        // The requested-heal list is replaced on every successful reply. A non-list payload
        // therefore leaves it empty, and entries without a "wrestlerId" string are skipped.
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.HealRequestedSS = new List<string>();
        if (dataEnumerator.Current is IEnumerable)
        {
            const string tagLabel = "wrestlerId";
            string tagText = string.Empty;
            List<object> collection = (List<object>)dataEnumerator.Current;
            for (int x = 0; x < collection.Count;x++)
            {
                Dictionary<string, object> healRequest = (Dictionary<string, object>)collection[x];
                if (TFUtils.TryLoadString(healRequest, tagLabel, out tagText))
                {
                    Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.HealRequestedSS.Add(tagText);
                }
            }
        }

        // Raises the pip-count event, so the same listeners refresh after heal request data
        // changes.
        if (onProcessGetPipCount!=null)
            onProcessGetPipCount();
    }
    [CommMessageHandler(ICMPMessageType.HEAL_REQUEST_SENT)]
    public void ProcessHealRequestSent(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (response.errorCode < 0)
        {
            LogErrorToConsole(response, message);
            return;
        }
        // Clears the channel's requesting flag before showing the confirmation popup. The cast
        // assumes the FACTION channel is a FactionChatChannel.
        FactionChatChannel channel = (FactionChatChannel)ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION);
        channel.requestingHelp = false;

        Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!ALLIANCE_HELP_REQUEST_SENT_TITLE"), LORNETIALocalization.Get("!!ALLIANCE_HELP_REQUEST_SENT_MESSAGE"));
    }
    [CommMessageHandler(ICMPMessageType.SYNDICATE_SEND_MESSAGE)]
    public void ProcessSyndicateMessageSent(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Only failures are acted on. A successful send needs no local change.
        ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (response.errorCode < 0)
        {
            LogErrorToConsole(response, message);
            return;
        }
        //success
    }
    [CommMessageHandler(ICMPMessageType.SYNDICATE_PURCHASE_LOGO)]
    public void ProcessSyndicatePurchaseLogo(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // As with sending a message, only a negative code is reported.
        ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (response.errorCode < 0)
        {
            LogErrorToConsole(response, message);
            return;
        }
        //success
    }
    [CommMessageHandler(ICMPMessageType.ACCEPT_HEAL_SENT)]
    public void ProcessAcceptHealSent(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (response.errorCode < 0)
        {
            // Code -2090 shows the pip warning unless DevFactionV2_Active is set, in which case
            // nothing happens. Code -33 is dropped without logging. Any other negative code is
            // reported.
            if (response.errorCode == -2090)
            {
                if(Singleton<UIManager>.Instance.DevFactionV2_Active)
                {
                }
                else
                {
                    WLUIChatEntryItem.showAllianceHelpPipWarning();
    
                }
            }else if (response.errorCode == -33)
            {
                // Failure to heal a wrestler because they are max healed and can't receive more heals
                return;
            }
            else
            {
                LogErrorToConsole(response, message);
            }
        }
        //success
    }

    /// <summary>
    ///  Validates the current session token server side and disconnects the player if invalid.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="dataEnumerator"></param>
    [CommMessageHandler(ICMPMessageType.CHECK_SESSION_TOKEN)]
    protected void ProcessSessionToken(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (response.errorCode == 0)
        {
            // Read the current session token returned.
            string serverSessionToken = dataEnumerator.Current.ToString();
            // Also the timestamp of that token - needed as ICMP requests return at different times.
            long serverSessionTokenTime = (dataEnumerator.MoveNext()) ? Convert.ToInt64(dataEnumerator.Current) : 0L; 

            // Disconnects only when a local token exists, the server's token differs, and the
            // server's token is at least as recent. If no time was sent, it counts as 0, so a
            // mismatch then disconnects only when the local token time is 0 or less. Error replies
            // are ignored without logging.
            if (!string.IsNullOrEmpty(sessionToken) && serverSessionToken != sessionToken && serverSessionTokenTime >= sessionTokenTime)
            {
                // Token returned by server is different to the token we have, the server has the later token - deconnect.
                LORNETIAHttpHealthMonitor.DisconnectFromMultipleDevice();
            }
        }
    }

    [CommMessageHandler(ICMPMessageType.DOES_ALLIANCE_EXIST)]
    protected void ProcessDoesAllianceExist(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        // On an error code, the existence event is not raised and nothing is logged, so listeners
        // get no answer at all.
        if (response.errorCode >= 0)
        {
            bool does_alliance_exist = Convert.ToBoolean(dataEnumerator.Current);
            if (onProcessDoesAllianceExist != null)
                onProcessDoesAllianceExist (does_alliance_exist);
        }
    }


    [CommMessageHandler(ICMPMessageType.GET_PLAYER_NAME)]
    protected void ProcessGetPlayerName(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (response.errorCode < 0)
        {
            LogErrorToConsole(response, message);
            return;
        }

        // The server's name overwrites both the display name and the multiplayer name in save
        // data.
        string playerName = dataEnumerator.Current.ToString();
        // Update the player name - potentially violates naming contract if different to what we have...
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Name = playerName;
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.MultiplayerPlayerName = playerName;

        // Ensure anlaytics have current player name.
        WPAnalyticsManager.Instance.SetProperty("player_name", playerName);
    }

    [CommMessageHandler(ICMPMessageType.GET_BAN_STATUS)]
    protected void ProcessGetBanStstus(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (response.errorCode < 0)
        {
            LogErrorToConsole(response, message);
            return;
        }

        List<object> responseData = (List<object>)dataEnumerator.Current;
        // Expects exactly four elements: banned flag, ban number, effective timestamp and reason.
        // Any other length is ignored without logging.
        if (responseData.Count != 4)
            return;

        bool isBanned = Convert.ToBoolean(responseData[0]);
        int banNum = Convert.ToInt32(responseData[1]);
        long effectiveTS = Convert.ToInt64(responseData[2]);
        string reason = responseData[3].ToString();

        // The parsed values go to save data in one call, so partial ban data is never applied.
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.LoadBanStatus(isBanned, banNum, effectiveTS, reason);
    }

    [CommMessageHandler(ICMPMessageType.GRABBAG_OPEN)]
    protected void ProcessGrabbagOpen(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (response.errorCode < 0)
        {
            LogErrorToConsole(response, message);
            return;
        }

        // Each row is a JSON string that is parsed on its own. A row that is not a JSON object
        // makes the cast throw.
        List<GrabBagOpenData> grabdata = new List<GrabBagOpenData>();
        List<object> collection = (List<object>) dataEnumerator.Current;
        foreach (object row in collection)
        {
            string rowStr = Convert.ToString(row);
            Dictionary<string, object> rowData = (Dictionary<string, object>)Json.Deserialize(rowStr);
            grabdata.Add(new GrabBagOpenData(rowData));
        }

        WPAnalyticsTransaction analyticsTransaction = null;
        // The analytics transaction is an optional second element. When it is absent, listeners
        // receive null.
        if (dataEnumerator.MoveNext())
            analyticsTransaction = new WPAnalyticsTransaction((Dictionary<string, object>) dataEnumerator.Current);

        if (onProcessGrabbagOpen != null) {
            onProcessGrabbagOpen(grabdata, analyticsTransaction);
        }
    }

    [CommMessageHandler(ICMPMessageType.GRABBAG_PURCHASABLE)]
    protected void ProcessGrabbagPurchasable(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (response.errorCode < 0)
        {
            LogErrorToConsole(response, message);
            return;
        }

        // Parses rows the same way as opening a grab bag, but no transaction element is read.
        List<GrabBagPurchasableData> grabdata = new List<GrabBagPurchasableData>();
        List<object> collection = (List<object>) dataEnumerator.Current;
        foreach (object row in collection) {
            string rowStr = Convert.ToString(row);
            Dictionary<string, object> rowData = (Dictionary<string, object>) Json.Deserialize(rowStr);
            grabdata.Add(new GrabBagPurchasableData(rowData));
        }

        if (onProcessGrabbagPurchasable != null)
            onProcessGrabbagPurchasable(grabdata);
    }

    #endregion // Alliance

    /// <summary>
    /// Failures go to analytics as an error notification, with the numeric code and the message
    /// type's name as text.
    /// </summary>
    static void LogErrorToConsole(ICMessageResponse response, ICMPMessageType messageType)
    {
        WPAnalyticsManager.Instance.TrackErrorNotification("server_response_with_errorcode",
                                                            response.errorCode.ToString(),
                                                            messageType.ToString(),
                                                            string.Empty);
    }
}
