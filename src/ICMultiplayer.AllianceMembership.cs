/*
 * Handles the server's alliance messages on the ICMultiplayer singleton. Each CommMessageHandler
 * attribute routes one or more ICMPMessageType values to a handler. A handler gets an enumerator
 * already positioned on the first payload field and reads the fields in a fixed order with Convert
 * calls and MoveNext. Reply handlers first look up GetMessageResponse(message).errorCode and read
 * the payload only when it is zero. The parsed values update AllianceManager.Instance
 * (PlayerAlliance, alliance lists, pending invites and applications) and then raise the matching
 * callback delegates. JoinAlliance and LeaveAlliance are shared by several handlers for chat
 * subscription, state reset and analytics.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;

using MiniJSON;
using MisaFen;
using Multiplayer;

using Facebook.Unity;

public partial class ICMultiplayer : Singleton<ICMultiplayer>
{
    /// <summary>
    /// Handles a list of alliances sent as one JSON array string. Each element becomes an
    /// AllianceData appended to OtherAlliances. Unlike the open-alliance handler, this one never
    /// clears the list first.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_OTHER_ALLIANCES })]
    protected void ProcessOtherAlliances(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // The whole alliance list arrives as a single text field, so only the current entry is
        // read.
        string result = Convert.ToString(dataEnumerator.Current);
        // List<object>.Enumerator is a struct passed by value, so this MoveNext advances only the
        // handler's own copy. The caller's position does not change.
        dataEnumerator.MoveNext();

        List<AllianceData> alliances = null;
        // A literal "[]" reply leaves alliances null, so onProcessOtherAlliances receives null rather than an empty
        // list. OtherAlliances is then left untouched. Any other text, including "[ ]" with a
        // space, is parsed as a list.
        if (result != "[]")
        {
            alliances = new List<AllianceData>();
            // Every element must be a JSON object. The cast inside the loop expects
            // Dictionary<string, object>.
            List<object> allianceJSONs = Json.Deserialize(result) as List<object>;
            foreach (object objAlliance in allianceJSONs)
            {
                Dictionary<string, object> allianceDict = (Dictionary<string, object>)objAlliance;

                // The object is built with an empty string, a single space and 0 as constructor
                // arguments, then filled from the parsed dictionary by LoadFromDict.
                AllianceData alliance = new AllianceData(string.Empty, " ", 0);
                alliance.LoadFromDict(allianceDict);
                alliances.Add(alliance);
            }
            // Appends without clearing or de-duplicating. Two replies that each carry the same
            // alliance leave two entries in OtherAlliances.
            AllianceManager.Instance.OtherAlliances.AddRange(alliances);
        }

        // onProcessOtherAlliances is invoked with null when the reply was "[]".
        if (onProcessOtherAlliances != null)
        {
            onProcessOtherAlliances(alliances);
        }
    }
    
    /// <summary>
    /// Handles the open-alliance list. OpenAlliances is cleared before parsing, so afterwards it
    /// holds exactly the alliances in this reply. An empty or unparsable reply leaves it empty.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_OPEN_ALLIANCES })]
    protected void ProcessOpenAlliances(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        string result = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        
        List<AllianceData> alliances = null;
        // Clearing comes before the parse and the count check, so even a reply of "[]" empties the
        // list.
        AllianceManager.Instance.OpenAlliances.Clear();
        // A non-array or unparsable reply gives null here. That is treated like an empty list: no
        // exception, and onProcessOpenAlliances receives null.
        var allianceJSONs = Json.Deserialize(result) as List<object>;
        // Both null (not a JSON array) and an empty array skip the loop. For example, a reply with
        // three objects gives three entries in OpenAlliances and a three-item list to the
        // callback.
        if (allianceJSONs != null && allianceJSONs.Count > 0)
        {
            alliances = new List<AllianceData>();
            foreach (object objAlliance in allianceJSONs)
            {
                // Each element must be a JSON object, or this cast throws.
                var allianceDict = (Dictionary<string, object>)objAlliance;

                AllianceData alliance = new AllianceData(string.Empty, " ", 0);
                alliance.LoadFromDict(allianceDict);
                alliances.Add(alliance);
            }
            // The same list instance passed to the callback is also copied into OpenAlliances by
            // AddRange.
            AllianceManager.Instance.OpenAlliances.AddRange(alliances);
        }

        // onProcessOpenAlliances receives null, not an empty list, whenever no alliances were parsed.
        if (onProcessOpenAlliances != null)
        {
            onProcessOpenAlliances(alliances);
        }
    }

    /// <summary>
    /// A name search shares the open-alliance handling, so its results replace OpenAlliances and
    /// are reported through onProcessOpenAlliances.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_OPEN_ALLIANCES_BY_NAME })]
    protected void ProcessOpenAlliancesByName(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Passes a copy of the enumerator at the same position, so the name-search payload must
        // have the same layout as the open-alliance reply.
        ProcessOpenAlliances(message, dataEnumerator);
    }

    /// <summary>
    /// Handles a search across all alliances by name. Results replace LastSearchResult, and no
    /// callback is raised, so listeners must read LastSearchResult themselves.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_ALL_ALLIANCES_BY_NAME })]
    protected void ProcessAllAlliancesByName(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        string result = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        List<AllianceData> alliances = null;
        // Cleared before parsing, so a search with no matches leaves LastSearchResult empty rather
        // than holding the previous search.
        AllianceManager.Instance.LastSearchResult.Clear();
        // A non-array reply gives null and is treated like an empty result.
        var allianceJSONs = Json.Deserialize(result) as List<object>;
        if (allianceJSONs != null && allianceJSONs.Count > 0)
        {
            alliances = new List<AllianceData>();
            foreach (object objAlliance in allianceJSONs)
            {
                var allianceDict = (Dictionary<string, object>)objAlliance;

                // Same construction as the other list handlers: initial constructor values, then
                // LoadFromDict fills the object.
                AllianceData alliance = new AllianceData(string.Empty, " ", 0);
                alliance.LoadFromDict(allianceDict);
                alliances.Add(alliance);
            }
            // Only reached when at least one alliance was parsed.
            AllianceManager.Instance.LastSearchResult.AddRange(alliances);
        }
    }

    #region Frontend -> Backend Requests

    /// <summary>
    /// Reply to a join request. Payload on success: alliance ID, alliance name, and an optional
    /// message threshold. onProcessPlayerAlliance is always called with either a success or a mapped error result.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.JOIN_ALLIANCE })]
    protected void ProcessJoinAlliance(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Both branches below overwrite this default.
        AllianceProcessResult joinAllianceResult = AllianceProcessResult.Error;

        // The response status for this message type decides whether the payload holds alliance
        // fields at all.
        MessageResponse messageResponse = ICMultiplayer.Instance.GetMessageResponse(message);
        int errorCode = messageResponse.errorCode;

        // A nonzero error code means the payload carries no alliance fields, so it is not read.
        // The looked-up message is not used. Only the mapped result reaches onProcessPlayerAlliance.
        if (errorCode != 0)
        {
            string errorMessage = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out errorMessage);

            // GetfactionErrorCode turns the numeric server code into an AllianceProcessResult for
            // the UI.
            joinAllianceResult = GetfactionErrorCode(errorCode);
        }
        else
        { 
            // Payload order is alliance ID, then alliance name.
            string allianceID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            string allianceName = Convert.ToString(dataEnumerator.Current);

            double messageThreshold = 0;
            // MoveNext returns false when the payload has only two entries. The threshold then
            // stays 0.
            if (dataEnumerator.MoveNext())
            {
                // The value goes through float before being stored as double, so it keeps only
                // float precision. For example, 0.1 is stored as about 0.10000000149.
                messageThreshold = (float)Convert.ToDouble(dataEnumerator.Current);
            }

            // JoinAlliance only sets up chat subscriptions. This handler does not write the new
            // alliance into AllianceManager.
            JoinAlliance(allianceID, allianceName, messageThreshold);

            joinAllianceResult = AllianceProcessResult.SuccessJoinAlliance;
        }

        if (onProcessPlayerAlliance != null)
        {
            onProcessPlayerAlliance(joinAllianceResult);
        }
    }

    /// <summary>
    /// Subscribes to the alliance's chat. It subscribes to the faction channels for the ID, and
    /// subscribes PubNubManager to a channel named by the alliance ID with UpdateMessagesHandler as
    /// the message handler. messageThreshold is passed through (0 by default). Nothing happens when
    /// no PubNubManager exists in the scene.
    /// </summary>
    private void JoinAlliance(string allianceId, string allianceName, double messageThreshold = 0)
    {
        // FindObjectOfType searches the loaded objects. The check guards the
        // PubNubManager.Instance use below.
        if (FindObjectOfType(typeof(PubNubManager)) != null)
        {
            Singleton<ChatChannelManager>.Instance.SubscribeToFactionChannels(allianceId);
            PubNubManager.Instance.Subscribe(allianceId, new PubNubManager.MessageHandler(UpdateMessagesHandler), null, messageThreshold, null);
        }
    }

    /// <summary>
    /// Tears down the player's membership. The order matters: steps that read PlayerAlliance.ID run
    /// before Reset, and the ID is set to a single space at the end so a second call returns early.
    /// </summary>
    private void LeaveAlliance(bool isKicked)
    {
        // Trim makes the " " value written at the end of this method count as empty. For example,
        // after one leave the ID is " ", Trim gives "", and the method returns without doing
        // anything.
        if (string.IsNullOrEmpty(AllianceManager.Instance.PlayerAlliance.ID.Trim()))
        {
            return;
        }

        if (isKicked)
        {
            // Stores the alliance ID in save data while PlayerAlliance still holds it, before
            // Reset runs.
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SaveJoinRequest(AllianceManager.Instance.PlayerAlliance.ID);
        }

        // Both unsubscribe calls read or depend on the current alliance ID, so they come before
        // AllianceManager.Reset.
        Singleton<ChatChannelManager>.Instance.UnsubscribeToFactionChannels();
        PubNubManager.Instance.Unsubscribe(AllianceManager.Instance.PlayerAlliance.ID);

        AllianceManager.Instance.Reset();

        // Clears every alliance-related analytics property so later events carry no stale alliance
        // data.
        WPAnalyticsManager.Instance.ClearProperty("alliance_members", typeof(int), null);
        WPAnalyticsManager.Instance.ClearProperty("alliance_rank", typeof(int), null);
        WPAnalyticsManager.Instance.ClearProperty("alliance_role", typeof(string), null);
        WPAnalyticsManager.Instance.ClearProperty("alliance_id", typeof(string), null);
        WPAnalyticsManager.Instance.ClearProperty("alliance_name", typeof(string), null);

        if (isKicked)
        {
            // Sets the save-data flag for a kick popup and tracks a "Kick Out" event with the
            // pre-update alliance snapshot. This happens only when isKicked is true.
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ShowKickPopup = true;
            WPAnalyticsManager.Instance.TrackAllianceDataV2("Kick Out", null, AllianceManager.Instance.PreUpdateAllianceDataForAnalytics);
        }

        if (onProcessRemoveAllianceMember != null)
        {
            // onProcessRemoveAllianceMember is given PlayerAlliance.ID after Reset but before it is set to " ". Whatever
            // Reset leaves in the ID is what listeners see.
            onProcessRemoveAllianceMember(AllianceManager.Instance.PlayerAlliance.ID, Singleton<SessionManager>.Instance.PlayerID, isKicked);
        }

        // A single space, not an empty string, marks "no alliance". The Trim check at the top
        // depends on this.
        AllianceManager.Instance.PlayerAlliance.ID = " ";

		// When FactionFeudManager exists, its matchups are cleared and a unified
		// update-and-refresh coroutine is started on this component.
		if (Singleton<FactionFeudManager>.Instance != null)
		{
			Singleton<FactionFeudManager>.Instance.ClearMatchups();
			StartCoroutine(Singleton<ICMultiplayer>.Instance.QueueUnifiedUpdateAndRefresh());
		}
    }

    /// <summary>
    /// Reply to disbanding an alliance. On success the player leaves only if the disbanded ID
    /// equals PlayerAlliance.ID. isKicked is false, so no kick popup is set. On an error code
    /// nothing changes and no callback fires.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.DISBAND_ALLIANCE })]
    protected void ProcessDisbandAlliance(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        MessageResponse messageResponse = ICMultiplayer.Instance.GetMessageResponse(message);
        int errorCode = messageResponse.errorCode;

        if (errorCode != 0)
        {
            string errorMessage = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out errorMessage);
        }
        else
        {
            // Payload is the disbanded alliance's ID.
            string allianceID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            if (AllianceManager.Instance.PlayerAlliance.ID == allianceID)
            {
                LeaveAlliance(false);
            }
        }
    }

    /// <summary>
    /// Reply to leaving an alliance. It follows the same rules as disbanding: leave only on a
    /// matching ID, without kick handling.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.LEAVE_ALLIANCE })]
    protected void ProcessLeaveAlliance(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        MessageResponse messageResponse = ICMultiplayer.Instance.GetMessageResponse(message);
        int errorCode = messageResponse.errorCode;

        if (errorCode != 0)
        {
            string errorMessage = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out errorMessage);
        }
        else
        {
            string allianceID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            if (AllianceManager.Instance.PlayerAlliance.ID == allianceID)
            {
                LeaveAlliance(false);
            }
        }
    }

    /// <summary>
    /// Reply to sending an invite. On success it only steps its copy of the enumerator past three
    /// fields. No AllianceManager state or callback is touched.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.INVITE_TO_ALLIANCE_SENT })]
    protected void ProcessAllianceInviteSent(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        MessageResponse messageResponse = ICMultiplayer.Instance.GetMessageResponse(message);
        int errorCode = messageResponse.errorCode;

        if (errorCode != 0)
        {
            string errorMessage = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out errorMessage);
        }
        else
        {
            dataEnumerator.MoveNext();
            dataEnumerator.MoveNext();
            dataEnumerator.MoveNext();
        }
    }

    /// <summary>
    /// Notice of a received invite. There is no error check, and it only advances past three fields
    /// without recording anything.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.INVITE_TO_ALLIANCE_RECEIVED })]
    protected void ProcessAllianceInviteReceived(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        dataEnumerator.MoveNext();
        dataEnumerator.MoveNext();
        dataEnumerator.MoveNext();
    }

    /// <summary>
    /// Reply to accepting an invite. On success the alliance leaves the pending-invite list and
    /// chat is joined. No callback or analytics is raised here.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.ACCEPT_INVITE_TO_ALLIANCE })]
    protected void ProcessAcceptAllianceInvite(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        MessageResponse messageResponse = ICMultiplayer.Instance.GetMessageResponse(message);
        int errorCode = messageResponse.errorCode;

        if (errorCode != 0)
        {
            string errorMessage = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out errorMessage);
        }
        else
        {
            // Payload is the new alliance ID, then its name.
            string newAllianceID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            string allianceName = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            // Removing an ID that is not pending leaves the list unchanged.
            AllianceManager.Instance.PendingInviteAllianceIds.Remove(newAllianceID);

            // No message threshold is passed, so JoinAlliance subscribes with its default of 0.
            JoinAlliance(newAllianceID, allianceName);
        }
    }

    /// <summary>
    /// Reply to declining an invite. Payload is the alliance ID followed by a field that is
    /// skipped. The ID is dropped from the pending invites.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.DECLINE_INVITE_TO_ALLIANCE_SENT })]
    protected void ProcessDeclineInviteSent(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        MessageResponse messageResponse = ICMultiplayer.Instance.GetMessageResponse(message);
        int errorCode = messageResponse.errorCode;

        if (errorCode != 0)
        {
            string errorMessage = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out errorMessage);
        }
        else
        {
            string allianceID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            dataEnumerator.MoveNext();

            AllianceManager.Instance.PendingInviteAllianceIds.Remove(allianceID);
        }
    }

    /// <summary>
    /// Notice that a player declined an invite. That player is removed from InvitedUserIds only
    /// when the alliance is the player's own.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.DECLINE_INVITE_TO_ALLIANCE_RECEIVED })]
    protected void ProcessDeclineInviteReceived(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        MessageResponse messageResponse = ICMultiplayer.Instance.GetMessageResponse(message);
        int errorCode = messageResponse.errorCode;

        if (errorCode != 0)
        {
            string errorMessage = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out errorMessage);
        }
        else
        {
            string allianceID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            string playerUserID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            if (AllianceManager.Instance.PlayerAlliance.ID == allianceID)
            {
                AllianceManager.Instance.PlayerAlliance.InvitedUserIds.Remove(playerUserID);
            }
        }
    }
    #endregion

    #region Backend -> Frontend Notifications
    /// <summary>
    /// Reply to sending an application. onProcessPlayerAlliance always fires, with SuccessRequestJoin or the mapped
    /// error.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.APPLY_TO_ALLIANCE_SENT })]
    protected void ProcessAllianceApplicationSent(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Both branches below overwrite this default before the callback.
        AllianceProcessResult applyResult = AllianceProcessResult.Error;

        MessageResponse messageResponse = ICMultiplayer.Instance.GetMessageResponse(message);
        int errorCode = messageResponse.errorCode;

        if (errorCode != 0)
        {
            string errorMessage = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out errorMessage);

            applyResult = GetfactionErrorCode(errorCode);
        }
        else
        {
            // Payload is the alliance ID followed by a skipped field.
            string allianceID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            dataEnumerator.MoveNext();

            // Records the application so it can later be revoked, for example when another
            // alliance accepts the player.
            AllianceManager.Instance.AddPendingApplication(allianceID);

            applyResult = AllianceProcessResult.SuccessRequestJoin;
        }

        if (onProcessPlayerAlliance != null)
        {
            onProcessPlayerAlliance(applyResult);
        }
    }

    /// <summary>
    /// Another player applied to an alliance. The applicant is recorded, and onProcessAllianceApplicationReceived raised, only if
    /// the alliance is the player's own. Add is called without a Contains check, so a repeated
    /// notice may add a duplicate.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.APPLY_TO_ALLIANCE_RECEIVED })]
    protected void ProcessAllianceApplicationReceived(ICMPMessageType message,
                                                      List<object>.Enumerator dataEnumerator)
    {
        // Payload is the alliance ID, then the applicant's user ID.
        string allianceID = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        
        string playerUserID = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        if (allianceID == AllianceManager.Instance.PlayerAlliance.ID)
        {
            AllianceManager.Instance.PlayerAlliance.PendingJoinUserIds.Add(playerUserID);

            if (onProcessAllianceApplicationReceived != null)
            {
                onProcessAllianceApplicationReceived(playerUserID);
            }
        }
    }

    /// <summary>
    /// Reply to revoking the player's own application. On success the alliance ID is removed from
    /// the pending applications.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.REVOKE_APPLICATION_TO_ALLIANCE_SENT })]
    protected void ProcessRevokeAllianceApplicationSent(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        MessageResponse messageResponse = ICMultiplayer.Instance.GetMessageResponse(message);
        int errorCode = messageResponse.errorCode;

        if (errorCode != 0)
        {
            string errorMessage = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out errorMessage);
        }
        else
        {
            // Payload is the alliance ID followed by a skipped field.
            string allianceID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            dataEnumerator.MoveNext();

            AllianceManager.Instance.RemovePendingApplication(allianceID);
        }
    }

    /// <summary>
    /// Notice that an applicant withdrew. The applicant is removed from PendingJoinUserIds only
    /// when the alliance is the player's own. No callback is raised.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.REVOKE_APPLICATION_TO_ALLIANCE_RECEIVED })]
    protected void ProcessRevokeAllianceApplicationReceived(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        string allianceID = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        string playerUserID = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        if (AllianceManager.Instance.PlayerAlliance.ID == allianceID)
        {
            AllianceManager.Instance.PlayerAlliance.PendingJoinUserIds.Remove(playerUserID);
        }
    }

    /// <summary>
    /// Notice that an alliance withdrew its invite to the player. There is no error check and no
    /// alliance match, so the first field is removed from PendingInviteAllianceIds.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.REVOKE_INVITE_TO_ALLIANCE_RECEIVED })]
    protected void ProcessRevokeAllianceInviteReceived(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        string allianceID = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        dataEnumerator.MoveNext();

        AllianceManager.Instance.PendingInviteAllianceIds.Remove(allianceID);
    }

    /// <summary>
    /// Reply to withdrawing an invite the player sent. The invited user is dropped from
    /// InvitedUserIds when the alliance is the player's own.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.REVOKE_INVITE_TO_ALLIANCE_SENT })]
    protected void ProcessRevokeAllianceInviteSent(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        MessageResponse messageResponse = ICMultiplayer.Instance.GetMessageResponse(message);
        int errorCode = messageResponse.errorCode;

        if (errorCode != 0)
        {
            string errorMessage = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out errorMessage);
        }
        else
        {
            string allianceID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            string playerUserID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            if (allianceID == AllianceManager.Instance.PlayerAlliance.ID)
            {
                AllianceManager.Instance.PlayerAlliance.InvitedUserIds.Remove(playerUserID);
            }
        }
    }

    /// <summary>
    /// Reply to approving an applicant. The applicant is removed from PlayerAlliance without
    /// comparing allianceID with the player's alliance. onProcessApproveAllianceInviteSent gets both IDs.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.APPROVE_INVITE_TO_ALLIANCE_SENT })]
    protected void ProcessApproveAllianceInviteSent(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        MessageResponse messageResponse = ICMultiplayer.Instance.GetMessageResponse(message);
        int errorCode = messageResponse.errorCode;

        if (errorCode != 0)
        {
            string errorMessage = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out errorMessage);
        }
        else
        {
            string allianceID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            string userID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            // A reference to PlayerAlliance, so the Remove acts on the stored alliance itself.
            AllianceData allianceData = AllianceManager.Instance.PlayerAlliance;
            allianceData.PendingJoinUserIds.Remove(userID);

            if (onProcessApproveAllianceInviteSent != null)
            {
                onProcessApproveAllianceInviteSent(allianceID, userID);
            }
        }
    }

    /// <summary>
    /// Notice that the player's application was accepted. On success every other pending
    /// application is revoked, a toast may be shown, chat is joined, a "Join" event is tracked, and
    /// onProcessAllianceJoinRequestAccepted receives the ID and name.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.APPROVE_INVITE_TO_ALLIANCE_RECEIVED })]
    protected void ProcessApproveAllianceInviteReceived(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        MessageResponse messageResponse = ICMultiplayer.Instance.GetMessageResponse(message);
        int errorCode = messageResponse.errorCode;

        if (errorCode != 0)
        {
            string errorMessage = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out errorMessage);
        }
        else
        {
            // Payload is the accepting alliance's ID, then its name.
            string allianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            string allianceName = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            // Revoke all pending alliance applications
            IEnumerator<string> pendingApplications = AllianceManager.Instance.GetPendingApplicationEnumerator();
            while (pendingApplications.MoveNext())
            {
                string targetAllianceId = pendingApplications.Current;
                // Each revoke request is built and executed with a null callback. This loop does
                // not change the local pending list.
                Multiplayer.Multiplayer.RevokeAllianceApplication(Singleton<SessionManager>.Instance.theSession, targetAllianceId, null).Execute();
            }

            // The toast appears only when DevFactionV2_Active is set. The localized text's
            // "<faction_name>" placeholder is replaced, so a template "Joined <faction_name>" with
            // the name "Wolves" reads "Joined Wolves".
            if (UIManager.Instance.DevFactionV2_Active)
            {
                string toastMessage = LORNETIALocalization.Get("!!FACTION_JOIN_REQUEST_ACCEPTED");
                toastMessage = toastMessage.Replace("<faction_name>", allianceName);
                ToastController.ShowSimpleText(toastMessage, "whiplash://dat.Action.alliance");
            }

            // No message threshold is passed, so the subscription uses 0.
            JoinAlliance(allianceId, allianceName);
            WPAnalyticsManager.Instance.TrackAllianceDataV2("Join", null, null);

            if (onProcessAllianceJoinRequestAccepted != null)
            {
                onProcessAllianceJoinRequestAccepted(allianceId, allianceName);
            }
        }
    }

    /// <summary>
    /// Reply to rejecting an applicant. Payload: alliance ID, a skipped field, then the user ID.
    /// onProcessRejectAllianceInviteSent fires only on an alliance match.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.REJECT_INVITE_TO_ALLIANCE_SENT })]
    protected void ProcessRejectAllianceInviteSent(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        MessageResponse messageResponse = ICMultiplayer.Instance.GetMessageResponse(message);
        int errorCode = messageResponse.errorCode;

        if (errorCode != 0)
        {
            string errorMessage = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out errorMessage);
        }
        else
        {
            // The skipped second field sits between the alliance ID and the user ID.
            string allianceID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            dataEnumerator.MoveNext();

            string playerUserID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            if (AllianceManager.Instance.PlayerAlliance.ID == allianceID)
            {
                AllianceData allianceData = AllianceManager.Instance.PlayerAlliance;
                // Remove is called only when the user is present.
                if (allianceData.PendingJoinUserIds.Contains(playerUserID))
                {
                    allianceData.PendingJoinUserIds.Remove(playerUserID);
                }

                if (onProcessRejectAllianceInviteSent != null)
                {
                    onProcessRejectAllianceInviteSent(playerUserID);
                }
            }
        }
    }

    /// <summary>
    /// Notice that an alliance rejected the player's application. It reads the alliance name from
    /// the third field and a JSON array of still-pending alliance IDs from the fifth, skipping the
    /// other fields. The pending list is then replaced, and the rejection toast is shown regardless
    /// of DevFactionV2_Active.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.REJECT_INVITE_TO_ALLIANCE_RECEIVED })]
    protected void ProcessRejectAllianceInviteReceived(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        dataEnumerator.MoveNext();
        dataEnumerator.MoveNext();

        string allianceName = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        dataEnumerator.MoveNext();

        // This field is a JSON array of alliance ID strings.
        string updatedAlliances = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        dataEnumerator.MoveNext();

        List<string> pendingAlliances = new List<string>();
        // Each element must be a string for the cast below.
        List<object> resultJSON = Json.Deserialize(updatedAlliances) as List<object>;
        if (resultJSON.Count > 0)
        {
            for (int i = 0; i < resultJSON.Count; i++)
            {
                pendingAlliances.Add((string)resultJSON[i]);
            }
        }
        // Replaces the whole pending set. For example, "[\"a1\",\"a2\"]" leaves exactly a1 and a2,
        // and "[]" leaves none.
        AllianceManager.Instance.SetPendingApplications(pendingAlliances);

        string toastMessage = LORNETIALocalization.Get("!!FACTION_JOIN_REQUEST_REJECTED");
        // The "<faction_name>" placeholder is replaced with the rejecting alliance's name.
        toastMessage = toastMessage.Replace("<faction_name>", allianceName);
        ToastController.ShowSimpleText(toastMessage, null);
    }

    /// <summary>
    /// Notice that a member joined. Fields in order: alliance ID, user ID, name, photo URL, power.
    /// State changes only when the alliance is the player's own.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.ADD_ALLIANCE_MEMBER })]
    protected void ProcessAddAllianceMember(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        string allianceID = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        string userID = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        string userName = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        string photoUrl = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        int power = -1;
        // The -1 initial value is always overwritten. A missing or non-numeric power field makes
        // Convert.ToInt32 throw.
        power = Convert.ToInt32(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        if (AllianceManager.Instance.PlayerAlliance.ID == allianceID)
        {
            // The Contains guard keeps repeated notices from inflating the count. For example,
            // MemberCount 10 becomes 11 for a new user and stays 11 when the same user is
            // announced again.
            if (!AllianceManager.Instance.PlayerAlliance.MemberIds.Contains(userID))
            {
                AllianceManager.Instance.PlayerAlliance.MemberCount += 1;
                AllianceManager.Instance.PlayerAlliance.MemberIds.Add(userID);
            }

            AllianceUserData userData = null;
            // The four numeric constructor arguments start at 0.
            userData = new AllianceUserData( userName, userID, photoUrl, 0, 0, 0, 0);
            userData.AllianceID = allianceID;

            // Power is taken from the notice only when PlayerAlliance has a real name, as judged
            // by hasRealAllianceName.
            if (AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())
            {
                AllianceManager.Instance.PlayerAlliance.Power = power;
            }

            // Sets PlayerFactionLastUpdatedTime to DateTime's default, which is its minimum value.
            ICMultiplayer.Instance.PlayerFactionLastUpdatedTime = new DateTime();
            // The member data is added only when an entry does not already exist.
            AllianceManager.Instance.AddAllianceUserDataIfNotExist(userData);

            if (onProcessAddAllianceMember != null)
            {
                onProcessAddAllianceMember(userData);
            }
        }
    }

    /// <summary>
    /// Notice that a member left or was removed. Fields in order: alliance ID, a skipped field,
    /// user ID, removeSelf flag, power. Other members and the player are handled in separate
    /// branches.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.REMOVE_ALLIANCE_MEMBER })]
    protected void ProcessRemoveAllianceMember(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        string allianceID = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        dataEnumerator.MoveNext();

        string userID = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        bool removeSelf = Convert.ToBoolean(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        int power = Convert.ToInt32(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        // Power is applied before any alliance-ID check. A notice for a different alliance still
        // overwrites Power whenever the player's alliance has a real name.
        if (AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())
        {
            AllianceManager.Instance.PlayerAlliance.Power = power;
        }
        // alliance Member
        if (AllianceManager.Instance.PlayerAlliance.ID == allianceID && Singleton<SessionManager>.Instance.PlayerID != userID)
        {
            // MemberCount is decremented without a Contains check, unlike the add handler.
            AllianceManager.Instance.PlayerAlliance.MemberCount -= 1;
            AllianceManager.Instance.PlayerAlliance.MemberIds.Remove(userID);
            AllianceManager.Instance.RemoveAllianceUserData(userID);

            if (onProcessRemoveAllianceMember != null)
            {
                onProcessRemoveAllianceMember(allianceID, userID, removeSelf);
            }
        }

        // remove self
        if (Singleton<SessionManager>.Instance.PlayerID == userID)
        {
            if (removeSelf)
            {
                LeaveAlliance(removeSelf);
            }
        }
    }

    /// <summary>
    /// Reply to kicking a member. On success it only advances past three fields. Membership changes
    /// reach the client through the remove-member notice instead.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.KICK_ALLIANCE_MEMBER })]
    protected void ProcessKickAllianceMember(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        MessageResponse messageResponse = ICMultiplayer.Instance.GetMessageResponse(message);
        int errorCode = messageResponse.errorCode;

        if (errorCode != 0)
        {
            string errorMessage = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out errorMessage);
        }
        else
        {
            string allianceID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            dataEnumerator.MoveNext();

            dataEnumerator.MoveNext();
        }
    }

    /// <summary>
    /// On success, adds the third field's user to BlockedUserIds when the alliance is the player's
    /// own. There is no duplicate check.
    /// </summary>
    protected void ProcessAllianceBlockUser(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        MessageResponse messageResponse = ICMultiplayer.Instance.GetMessageResponse(message);
        int errorCode = messageResponse.errorCode;

        if (errorCode != 0)
        {
            string errorMessage = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out errorMessage);
        }
        else
        {
            string allianceID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            dataEnumerator.MoveNext();

            string targetUserID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            if (AllianceManager.Instance.PlayerAlliance.ID == allianceID)
            {
                AllianceManager.Instance.PlayerAlliance.BlockedUserIds.Add(targetUserID);
            }
        }
    }

    /// <summary>
    /// Mirror of the block handler. On success the user is removed from BlockedUserIds of the
    /// player's own alliance.
    /// </summary>
    protected void ProcessAllianceUnblockUser(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        MessageResponse messageResponse = ICMultiplayer.Instance.GetMessageResponse(message);
        int errorCode = messageResponse.errorCode;

        if (errorCode != 0)
        {
            string errorMessage = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out errorMessage);
        }
        else
        {
            string allianceID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            dataEnumerator.MoveNext();

            string targetUserID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            if (AllianceManager.Instance.PlayerAlliance.ID == allianceID)
            {
                AllianceManager.Instance.PlayerAlliance.BlockedUserIds.Remove(targetUserID);
            }
        }
    }

    /// <summary>
    /// One handler serves both BLOCK_ALLIANCE_USER and BLOCK_ALLIANCE. The first field is added to
    /// BlockedAllianceIds with no error check or duplicate check.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.BLOCK_ALLIANCE_USER, ICMPMessageType.BLOCK_ALLIANCE })]
    protected void ProcessBlockAlliance(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        string targetAllianceID = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        AllianceManager.Instance.BlockedAllianceIds.Add(targetAllianceID);
    }

    /// <summary>
    /// Serves both unblock message types. The first field is removed from BlockedAllianceIds.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.UNBLOCK_ALLIANCE_USER, ICMPMessageType.UNBLOCK_ALLIANCE })]
    protected void ProcessUnblockAlliance(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        string targetAllianceID = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        AllianceManager.Instance.BlockedAllianceIds.Remove(targetAllianceID);
    }

    /// <summary>
    /// Reply carrying alliance progress. Fields in order: alliance ID, a skipped field, XP, new
    /// level, XP needed for the next level.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.UPDATE_FACTION_PARAMETER })]
    protected void ProcessUpdateFactionParameter(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        MessageResponse messageResponse = ICMultiplayer.Instance.GetMessageResponse(message);
        int errorCode = messageResponse.errorCode;

        if (errorCode != 0)
        {
            string errorMessage = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out errorMessage);
        }
        else
        {
            string allianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            dataEnumerator.MoveNext();

            int xp = Convert.ToInt32(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            int newLevel = Convert.ToInt32(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            int levelCap = Convert.ToInt32(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            // Checks HasInstance before any use of AllianceManager.Instance. No callback fires
            // when the manager does not exist.
            if (AllianceManager.HasInstance)
            {
                AllianceData allianceData = AllianceManager.Instance.PlayerAlliance;

                if (allianceData != null && allianceData.ID == allianceId)
                {
                    // The old level is captured before the overwrite so a rise can be detected.
                    // For example, 4 to 5 triggers the "level_up" event and the toast, while 5 to
                    // 5 or 5 to 4 does not.
                    int oldLevel = allianceData.Level;

                    // XP, Level and XPtoNext are written together from the same reply.
                    allianceData.XP = xp;
                    allianceData.Level = newLevel;
                    allianceData.XPtoNext = levelCap;

                    if (oldLevel < newLevel)
                    {
                        WPAnalyticsManager.Instance.TrackAllianceDataV2("level_up", null, null);
                        ToastController.ShowSimpleText("!!FACTION_LEVELED_UP", "whiplash://dat.Action.alliance");
                    }
                }

                // onProcessUpdateAllianceData fires even when the update was for another alliance, as long as the
                // AllianceManager exists.
                if (onProcessUpdateAllianceData != null)
                {
                    onProcessUpdateAllianceData();
                }
            }
        }
    }
    #endregion
}
