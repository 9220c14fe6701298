/*
 * Keeps the local player's alliance state in a Unity singleton: the player's alliance, rank and
 * role, lists of other alliances, a cache of member data keyed by user id, and the set of alliance
 * ids the player has applied to. Update runs a 180-second timer. Once a session is ready, each
 * tick pings last-online, and the first tick after Reset also requests the player's alliance.
 * LoadPlayerDataFromDict fills rank, role and id lists from server data and requests the alliances
 * those lists name. Member actions build server operations, often behind a confirmation popup, and
 * most block on ICMultiplayer until a matching message arrives.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

using MisaFen;
using Multiplayer;

using UnityEngine;

/// <summary>
/// Methods reach this object through AllianceManager.Instance, even from inside its own members, so
/// the manager relies on being the single live instance.
/// </summary>
public class AllianceManager : Singleton<AllianceManager>
{
    /// <summary>
    /// Reset replaces this with a placeholder whose ID is empty, so after Start it is not null.
    /// FindAllianceData checks it first, and AllianceCommentHandler matches comment targets against
    /// its ID.
    /// </summary>
    public AllianceData PlayerAlliance;
    public List<AllianceData> OpenAlliances;
    public List<AllianceData> OtherAlliances;
    public List<AllianceData> LastSearchResult;
    public List<AllianceUserData> InviteeUserData;
    public List<AllianceColorData> ColorBlueprints;
    public int PlayerRank;
    public string PlayerRole;
    /// <summary>
    /// This list and PendingInviteAllianceIds stay null until LoadPlayerDataFromDict assigns them
    /// from server data.
    /// </summary>
    public List<string> BlockedAllianceIds;
    public List<string> PendingInviteAllianceIds;
    public AllianceData PreUpdateAllianceDataForAnalytics;
    public QuestData LastPVEQuest;
    
    /// <summary>
    /// SetPendingApplications and ClearPendingApplication always raise this. AddPendingApplication
    /// and RemovePendingApplication raise it only when the set really changed.
    /// </summary>
    public event Action OnPendingApplicationAllianceIdsChanged;

    /// <summary>
    /// A set, so the same alliance id is never held twice. Adding a duplicate leaves it unchanged
    /// and raises no event.
    /// </summary>
    private HashSet<string> PendingApplicationAllianceIds = new HashSet<string>();
    /// <summary>
    /// Maps user id to member data. It has no eviction beyond CleanupAllianceUserData, which
    /// empties it wholesale.
    /// </summary>
    private Dictionary<string, AllianceUserData> userDataCache = new Dictionary<string, AllianceUserData>();
    public bool GetAlliance = false;
    public bool PlayerAllianceLoaded = false; // simple check if the first data get is complete

    /// <summary>
    /// Maps an action name to a rank string. In the shown code only the keys matter, because
    /// GetMinimumRankForAction ignores the values.
    /// </summary>
    private Dictionary<string, object> rankPrivileges;

    public const string ROLE_LEADER = "Leader";
    public const string ROLE_OFFICER = "Officer";
    public const string ROLE_ENFORCER = "Enforcer";
    public const string ROLE_RECRUIT = "Recruit";
    public const string ROLE_REQUEST = "Request";

    /// <summary>
    /// Seconds between last-online pings in Update.
    /// </summary>
    private const float UPDATE_INTERVAL = 180f;
    /// <summary>
    /// Set by Reset and cleared after the first GetPlayerAlliance request, so that request goes out
    /// once per Reset.
    /// </summary>
    private bool initialFactionDataLoadRequired = true;
    /// <summary>
    /// Starts at zero, so the first frame with a ready session fires the update at once.
    /// </summary>
    private float timeUtilNextUpdate = 0;

    /// <summary>
    /// PromoteUser stores the target here before showing the transfer prompt. TransferLeadership
    /// reads it when the prompt is confirmed, so it always holds the last prompted member.
    /// </summary>
    private string transferNewOwner;

    public void AddPendingApplication(string allianceId)
    {
        // HashSet.Add returns false for an id already present, so listeners hear only real
        // changes.
        if (PendingApplicationAllianceIds != null && PendingApplicationAllianceIds.Add(allianceId))
        {
            if (OnPendingApplicationAllianceIdsChanged != null)
            {
                OnPendingApplicationAllianceIdsChanged.Invoke();
            }
        }
    }

    public void SetPendingApplications(List<string> allianceIds)
    {
        // Replaces the whole set rather than merging. Duplicate ids in the list collapse, and a
        // null list makes the HashSet constructor throw. The event fires even if the contents are
        // the same as before.
        PendingApplicationAllianceIds = new HashSet<string>(allianceIds);
        if (OnPendingApplicationAllianceIdsChanged != null)
        {
            OnPendingApplicationAllianceIdsChanged.Invoke();
        }
    }

    public void RemovePendingApplication(string allianceId)
    {
        if (PendingApplicationAllianceIds != null && PendingApplicationAllianceIds.Remove(allianceId))
        {
            if (OnPendingApplicationAllianceIdsChanged != null)
            {
                OnPendingApplicationAllianceIdsChanged.Invoke();
            }
        }
    }

    public bool IsPendingApplication(string allianceId)
    {
        // Treats a null set as holding nothing.
        return PendingApplicationAllianceIds != null ? PendingApplicationAllianceIds.Contains(allianceId) : false;
    }

    public void ClearPendingApplication()
    {
        if (PendingApplicationAllianceIds != null)
        {
            PendingApplicationAllianceIds.Clear();
        }

        // Fires even when the set was already empty.
        if (OnPendingApplicationAllianceIdsChanged != null)
        {
            OnPendingApplicationAllianceIdsChanged.Invoke();
        }
    }

    public IEnumerator<string> GetPendingApplicationEnumerator()
    {
        // Enumerates the live set. Changing it through Add, Remove or Clear while enumerating
        // makes the enumerator throw InvalidOperationException.
        return PendingApplicationAllianceIds.GetEnumerator();
    }
    
    /// <summary>
    /// Re-arms the one-time alliance request but leaves the timer as it is. The request therefore
    /// waits for the current countdown unless ForceNextUpdate is called.
    /// </summary>
    public void Reset()
    {
        PlayerRank = 1;
        PlayerRole = "No Faction";
        PlayerAlliance = new AllianceData(string.Empty, " ", 0);
        initialFactionDataLoadRequired = true;
    }

    private void Start()
    {
        // Reset runs first so PlayerAlliance exists before anything else is set up.
        Reset();
        InviteeUserData = new List<AllianceUserData>();
        OpenAlliances = new List<AllianceData>();
        OtherAlliances = new List<AllianceData>();
        LastSearchResult = new List<AllianceData>();
        ColorBlueprints = new List<AllianceColorData>();
        this.rankPrivileges = new Dictionary<string, object>();

        // Default privilege table, which SetRankPrivileges can replace later. Values are strings,
        // not ints.
        this.rankPrivileges.Add("send_invite", "4");
        this.rankPrivileges.Add("manage_invite_rules", "4");
        this.rankPrivileges.Add("promote_demote", "3");
        this.rankPrivileges.Add("kick", "4");
        this.rankPrivileges.Add("transfer_leadership", "5");
        this.rankPrivileges.Add("stock_store", "4");
        this.rankPrivileges.Add("identify_desired_store_items", "1");
        this.rankPrivileges.Add("change_recruitment_status", "5");
        this.rankPrivileges.Add("change_name", "5");
        this.rankPrivileges.Add("disband", "5");
        this.rankPrivileges.Add("change_description", "4");
        this.rankPrivileges.Add("change_headline", "4");
        this.rankPrivileges.Add("change_symbol", "5");
        this.rankPrivileges.Add("change_language", "5");
        this.rankPrivileges.Add("manage_bans", "4");
        this.rankPrivileges.Add("receive_gifts", "1");
        

        // Event subscription is deferred to a coroutine because ICMultiplayer may not exist yet at
        // Start.
        StartCoroutine(AttachProcessCoroutine());
    }

    private void OnDestroy()
    {
        // Skips unsubscribing when ICMultiplayer is already gone, for example if it was destroyed
        // first.
        if (Singleton<ICMultiplayer>.HasInstance)
        {
            Singleton<ICMultiplayer>.Instance.onProcessAddAllianceMember -= OnProcessAddAllianceMember;
            Singleton<ICMultiplayer>.Instance.onProcessRemoveAllianceMember -= OnProcessRemoveAllianceMember;
        }
    }

    private void Update()
    {
        // In debug mode the timer never runs, so no pings or alliance requests are sent.
        if (debug_mode)
        {
            return;
        }

        timeUtilNextUpdate -= Time.deltaTime;

        // If the session is not ready, the countdown keeps falling below zero and fires on the
        // first frame the session becomes ready. It then restarts at 180 seconds.
        if (timeUtilNextUpdate <= 0 && SessionManager.HasInstance && SessionManager.Instance.IsReady())
        {
            timeUtilNextUpdate = UPDATE_INTERVAL;
            Multiplayer.Multiplayer.UpdateLastOnline(SessionManager.Instance.theSession).Execute();

            if (initialFactionDataLoadRequired)
            {
                Multiplayer.Multiplayer.GetPlayerAlliance(SessionManager.Instance.theSession).Execute();
                initialFactionDataLoadRequired = false;
            }
        }
    }

    /// <summary>
    /// Zeroing the countdown makes the next Update with a ready session fire.
    /// </summary>
    public void ForceNextUpdate()
    {
        timeUtilNextUpdate = 0f;
    }

    public float PlayerFactionUpdateCycle()
    {
        // Converts minutes to seconds. For example, a DurationAsOnline of 5 gives 300.
        // IsPlayerFactionDataUpdateRequired uses the same threshold.
        return MiscParams.DurationAsOnline * 60f;
    }

    //This is because the ICMultiplayer HasInstance gets set late for some reason.
    private IEnumerator AttachProcessCoroutine()
    {
        // Polls once per frame until ICMultiplayer exists, then subscribes both handlers exactly
        // once.
        while (!ICMultiplayer.HasInstance)
        {
            yield return null;
        }
        ICMultiplayer.Instance.onProcessAddAllianceMember += OnProcessAddAllianceMember;
        ICMultiplayer.Instance.onProcessRemoveAllianceMember += OnProcessRemoveAllianceMember;
    }

    public bool debug_mode = false;
    private int debug_alliance_list_count = 20;



    /// <summary>
    /// Appends "player_0" through "player_19" to the player's member ids. Calling it again appends
    /// another 20 identical ids.
    /// </summary>
    public void PopulateAllianceDebugList()
    {
        for (int i = 0; i < debug_alliance_list_count; ++i)
        {
            this.PlayerAlliance.MemberIds.Add("player_" + i);
        }
    }

    public void LoadPlayerDataFromDict(Dictionary<string, object> syn_data)
    {
        // Rank and role are written straight into PlayerRank and PlayerRole through out
        // parameters, before analytics reads them.
        AllianceUserData.LoadRankAndRole(syn_data, out PlayerRank, out PlayerRole);

        WPAnalyticsManager.Instance.SetProperty("alliance_rank", PlayerRank);
        WPAnalyticsManager.Instance.SetProperty("alliance_role", PlayerRole);

        BlockedAllianceIds = TFUtils.LoadList<string>(syn_data, "blocked_syndicate_ids");
        PendingInviteAllianceIds = TFUtils.LoadList<string>(syn_data, "pending_invite_syndicate_ids");
        // Must run before the PendingApplicationAllianceIds read below, which depends on the set
        // it installs.
        SetPendingApplications(TFUtils.LoadList<string>(syn_data, "pending_apply_syndicate_ids"));
        // An id in more than one list appears more than once in the request. Nothing is sent when
        // all three lists are empty.
        List<string> other_syndicates = new List<string>();
        other_syndicates.AddRange(BlockedAllianceIds);
        other_syndicates.AddRange(PendingInviteAllianceIds);
        other_syndicates.AddRange(PendingApplicationAllianceIds);
        if (other_syndicates.Count > 0)
        {
            Multiplayer.Multiplayer.GetOtherAlliances(SessionManager.Instance.theSession, other_syndicates).Execute();
        }
    }

    /// <summary>
    /// Joins the items with commas inside brackets and adds no quotes. For example, {"a","b"} gives
    /// "[a,b]" and an empty array gives "[]".
    /// </summary>
    private string SerializeStringArray(string[] array)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("[");
        for (int i = 0; i < array.Length; ++i)
        {
            if (i > 0)
            {
                sb.Append(",");
            }
            sb.Append(array[i]);
        }
        sb.Append("]");
        return sb.ToString();
    }

    public FactionPermissionData GetPermissionData(string _id)
    {
        var data = AllianceManager.Instance.GetAllianceUserData(_id);
        // Returns null when the id has no cached member data.
        if (data != null)
        {
            return FactionPermissionsDataManager.GetMemberPermissions(data);
        }
        return null;
    }
    
    public void CleanupAllianceUserData()
    {
        // Not a least-recently-used trim: above 2000 entries every entry is dropped, and lookups
        // return null until the data is added again.
        if (userDataCache.Count > 2000)
        {
            userDataCache.Clear();
        }
    }

    public void AddAllianceUserData(AllianceUserData userData)
    {        
        // Overwrites any existing entry for the same id with the newer data.
        userDataCache[userData.Id] = userData;
    }

    public void AddAllianceUserDataIfNotExist(AllianceUserData userData)
    {
        // Keeps the first data stored for an id and ignores later copies.
        if (!userDataCache.ContainsKey(userData.Id))
        {
            userDataCache[userData.Id] = userData;
        }
    }

    public bool RemoveAllianceUserData(string user_id)
    {
        return userDataCache.Remove(user_id);
    }

    public AllianceUserData GetAllianceUserData(string id)
    {
        AllianceUserData user_data = null;
        // A null or empty id returns null without touching the cache.
        if (userDataCache != null && !string.IsNullOrEmpty(id))
        {
            userDataCache.TryGetValue(id, out user_data);
        }
        return user_data;
    }

    public AllianceUserData GetAllianceUserDataByName(string userName)
    {
        AllianceUserData user_data = null;
        if (userDataCache != null)
        {
            // Linear scan in dictionary order. If two cached users share a name, which one is
            // returned is not defined. Returns null when there is no match.
            foreach (KeyValuePair<string, AllianceUserData> entry in userDataCache)
            {
                if (entry.Value.Name == userName)
                {
                    user_data = entry.Value;
                    break;
                }
            }
        }
        return user_data;
    }

    public void SetRankPrivileges(Dictionary<string,object> privileges)
    {
        // Stores the given dictionary reference in place of the current table.
        this.rankPrivileges = privileges;
    }

    public int GetMinimumRankForAction(string action)
    {
        // Any known action returns 1 whatever rank is stored for it; an unknown action returns -1.
        if (this.rankPrivileges.ContainsKey(action))
        {
            // removing this functionality will affect the old faction system
            return 1;
        }
        return -1;
    }

    public List<string> GetPiviledgeActions()
    {
        List<string> results = new List<string>();
        // Keys come out in the dictionary's own order.
        results.AddRange(this.rankPrivileges.Keys);
        return results;
    }

    public bool AllianceCommentHandler(string message, DateTime dateTime)
    {
        ChatEntryInfo chatEntry = new ChatEntryInfo();
        // Deserialize's result replaces the fresh instance; a null result makes the method return
        // false.
        chatEntry = chatEntry.Deserialize(message);

        // Comments from blocked users are dropped before the alliance check.
        if (chatEntry != null && PlayerInfoScript.Instance.SaveData.PlayerData.IsUserBlocked(chatEntry.UDID))
        {
            return false;
        }

        // Returns true only when the comment is stored on the player's alliance. Comments aimed at
        // any other alliance are ignored.
        if (chatEntry != null && chatEntry.TargetAlliance == PlayerAlliance.ID)
        {
            PlayerAlliance.CommentEntries.Add(chatEntry);
            return true;
        }
        return false;
    }

    public AllianceData FindAllianceData(string syn_id)
    {
        // Search order is the player's alliance, then OtherAlliances, then OpenAlliances, and the
        // first match wins. An empty id matches the placeholder that Reset creates.
        if (syn_id == PlayerAlliance.ID)
        {
            return PlayerAlliance;
        }

        foreach (AllianceData syn in OtherAlliances)
        {
            if (syn.ID == syn_id)
            {
                return syn;
            }
        }


        foreach (AllianceData syn in OpenAlliances)
        {
            if (syn.ID == syn_id)
            {
                return syn;
            }
        }

        return null;
    }

    #region Alliance Member Actions ----------------------------------------------------------

    public void PromoteUser(string memberId, string memberName)
    {
        AllianceUserData memberData = AllianceManager.Instance.GetAllianceUserData(memberId);
        AllianceUserData playerData = AllianceManager.Instance.GetAllianceUserData(SessionManager.Instance.PlayerID);

        int newRank = -1;

        // Two rule sets. With faction V2 active, role order comes from RoleToRank and every action
        // needs confirmation. Otherwise, numeric Rank values are used and an ordinary promotion
        // goes out immediately. If either member's data is missing from the cache, nothing
        // happens.
        if(UIManager.Instance.DevFactionV2_Active)
        {
            // V2 acts only when the member's RoleToRank value is greater than the player's.
            if (memberData != null && playerData != null && AllianceUserData.RoleToRank(memberData.Role) > AllianceUserData.RoleToRank(playerData.Role))
            {
                // Promoting into the highest role is handled as a leadership transfer, not a
                // normal promotion.
                if (DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.IsNewRoleIsHighestRank(memberData))
                {
                    string leadTransferTitle = LORNETIALocalization.Get("!!ALLIANCE_CONFIRM_LEAD_TRANSFER");
                    string leadTransferText = LORNETIALocalization.Get("!!ALLIANCE_CONFIRM_LEAD_TRANSFER_DESC");
                    leadTransferText = string.Format(leadTransferText, memberName);
                    // Stored before the prompt so the TransferLeadership callback knows the
                    // target.
                    transferNewOwner = memberId;
                    SimplePopupController.Instance.ShowPrompt(leadTransferTitle, leadTransferText
                        , TransferLeadership, CancelTransfer, LORNETIALocalization.Get("!!ALLIANCE_TRANSFER"), LORNETIALocalization.Get("!!BUTTON_CANCEL"));
                }
                else
                {
                    string title = LORNETIALocalization.Get("!!FACTION_CONFIRM_PROMOTE_TITLE");
                    string descr = LORNETIALocalization.Get("!!FACTION_CONFIRM_PROMOTE_DESC");
                    string new_role = AllianceUserData.GetPromotedRole(memberData);
                    FactionPermissionData role = DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetData(new_role, true);
                    descr = descr.Replace("<target_user>", memberName);
                    // Uses the localized role name when the role is found, otherwise the raw role
                    // string.
                    descr = descr.Replace("<new_role>", role == null ? new_role : LORNETIALocalization.Get(role.Name));
                    SimplePopupController.Instance.ShowPrompt(title, descr,
                        () =>
                        {
                            TFServerOp op = null;
                            // The V2 request runs only on confirm and does not block on a reply.
                            // The profile screen closes right after sending.
                            op = Multiplayer.Multiplayer.PromoteAllianceMember_V2(SessionManager.Instance.theSession, AllianceManager.Instance.PlayerAlliance.ID, memberId, new_role);
                            newRank = AllianceUserData.RoleToRank(new_role);
                            op.Execute();
                            UIManager.Instance.TryGetScreen<FactionPlayerProfileController>().CloseScreen();
                        }, CancelRoleChange, LORNETIALocalization.Get("!!ALLIANCE_PROMOTE"), LORNETIALocalization.Get("!!BUTTON_CANCEL"));
                }

            }
        }
        else
        {
            if (memberData != null && playerData != null)
            {
                // A member at rank 5 or above goes to the transfer prompt whatever the player's
                // rank.
                if (memberData.Rank >= 5)
                {
                    string leadTransferTitle = LORNETIALocalization.Get("!!ALLIANCE_CONFIRM_LEAD_TRANSFER");
                    string leadTransferText = LORNETIALocalization.Get("!!ALLIANCE_CONFIRM_LEAD_TRANSFER_DESC");
                    leadTransferText = string.Format(leadTransferText, memberName);
                    transferNewOwner = memberId;
                    SimplePopupController.Instance.ShowPrompt(leadTransferTitle, leadTransferText
                        , TransferLeadership, CancelTransfer, LORNETIALocalization.Get("!!ALLIANCE_TRANSFER"), LORNETIALocalization.Get("!!BUTTON_CANCEL"));
                }
                else if (memberData.Rank < playerData.Rank)
                {
                    TFServerOp op = null;

                    newRank = memberData.Rank + 1;

                    op = Multiplayer.Multiplayer.PromoteAllianceMember(SessionManager.Instance.theSession
                        , AllianceManager.Instance.PlayerAlliance.ID, memberId, newRank);
                    // The block is registered before Execute so the reply cannot arrive before it
                    // is waiting.
                    ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.SET_MEMBER_RANK, null, op);
                    op.Execute();

                    WPAnalyticsManager.Instance.TrackAllianceData("Assign Rank", newRank);
                }
            }
        }	
    }

    public void TransferLeadership()
    {
        //Check to make sure the user they want to transfer to is still in the alliance
        bool memberIdInAllaince = false;
        List<string> aliaceMemberIds = AllianceManager.Instance.PlayerAlliance.MemberIds;
        // Re-checks membership at confirm time, because the member may have left while the prompt
        // was open.
        foreach (string memberId in aliaceMemberIds)
        {
            if (memberId == this.transferNewOwner)
            {
                memberIdInAllaince = true;
                break;
            }
        }

        if (memberIdInAllaince)
        {
            //If they are still in the alliance run the transfer
            TFServerOp op = Multiplayer.Multiplayer.TransferLeadership(SessionManager.Instance.theSession, AllianceManager.Instance.PlayerAlliance.ID, transferNewOwner);

            ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.TRANSFER_LEADERSHIP, null, op);
            op.Execute();

            // Always reports rank 4 for a transfer.
            WPAnalyticsManager.Instance.TrackAllianceData("Assign Rank", 4);
        }
        else
        {
            //Otherwise show them an error and do not update th server.
            StartCoroutine(ShowTransferErrorAfterDelay());
        }
    }

    /// <summary>
    /// Passed as the cancel action of the role-change and kick prompts, so dismissing them does
    /// nothing further.
    /// </summary>
    public void CancelRoleChange()
    {
    }

    IEnumerator ShowTransferErrorAfterDelay()
    {
        // Waits for the confirmation prompt's hide tween to finish before showing the error
        // message in the same popup controller.
        while (SimplePopupController.Instance.popupFrame.hidePopupTween.AnyTweenPlaying())
        {
            yield return null;
        }
        LORNETIASoundPlayer.Instance.PlayErrorSound();
        SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!ERROR_TRANSFER_TITLE"), LORNETIALocalization.Get("!!ERROR_TRANSFER_NOT_IN_ALLIANCE"));
        LORNETIADebug.LogCriticalError("Transfer Error - Member is no longer a part of the alliance.  Transfer Failed.");
    }

    /// <summary>
    /// Cancel action of the transfer prompt; declining leaves transferNewOwner set.
    /// </summary>
    public void CancelTransfer()
    {
    }

    public void DemoteUser(string memberId)
    {
        AllianceUserData memberData = AllianceManager.Instance.GetAllianceUserData(memberId);
        AllianceUserData playerData = AllianceManager.Instance.GetAllianceUserData(SessionManager.Instance.PlayerID);

        if (memberData != null && playerData != null)
        {
            // Both paths compare RoleToRank values, but the legacy new rank below is derived from
            // the member's numeric Rank.
            int memberRank = AllianceUserData.RoleToRank(memberData.Role);
            int playerRank = AllianceUserData.RoleToRank(playerData.Role);

            TFServerOp op = null;

            int newRank = -1;

            if (UIManager.Instance.DevFactionV2_Active)
            {
                FactionPermissionData lowest_role = DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetData(DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetLowestRole(), true);
                
                // V2 demotes only when the member ranks below the lowest role's FactionRank and
                // above the player's value.
                if (memberRank < lowest_role.FactionRank && memberRank > playerRank)
                {
                    string title = LORNETIALocalization.Get("!!FACTION_CONFIRM_DEMOTE_TITLE");
                    string descr = LORNETIALocalization.Get("!!FACTION_CONFIRM_DEMOTE_DESC");
                    string new_role = AllianceUserData.GetDemotedRole(memberData);
                    FactionPermissionData role = DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetData(new_role, true);
                    descr = descr.Replace("<target_user>", memberData.Name);
                    descr = descr.Replace("<new_role>", role == null ? new_role : LORNETIALocalization.Get(role.Name));
                    SimplePopupController.Instance.ShowPrompt(title, descr, 
                        () => {
                            // Assigns the captured local op inside the confirm callback.
                            op = Multiplayer.Multiplayer.DemoteAllianceMember_V2(SessionManager.Instance.theSession,
                                AllianceManager.Instance.PlayerAlliance.ID, memberId, new_role);
                            newRank = AllianceUserData.RoleToRank(new_role);
                            op.Execute();
                            UIManager.Instance.TryGetScreen<FactionPlayerProfileController>().CloseScreen();
                        }, CancelRoleChange, LORNETIALocalization.Get("!!ALLIANCE_DEMOTE"), LORNETIALocalization.Get("!!BUTTON_CANCEL"));
                }
            }
            else
            {
                // Legacy demotion needs the member above 1 and below the player. For example, a
                // member at 3 under a player at 4 gets Rank minus 1, which is 2.
                if (memberRank > 1 && memberRank < playerRank)
                {
                    newRank = memberData.Rank - 1;
                    op =
                        Multiplayer.Multiplayer.DemoteAllianceMember(SessionManager.Instance.theSession,
                            AllianceManager.Instance.PlayerAlliance.ID, memberId, newRank);
                    ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.SET_MEMBER_RANK, null, op);
                    op.Execute();

                    WPAnalyticsManager.Instance.TrackAllianceData("Assign Rank", newRank);
                }
            }
        }
    }

    public void KickUser(string memberId)
    {
        if(UIManager.Instance.DevFactionV2_Active)
        {
            // In V2, a member missing from the cache cannot be kicked, because the prompt needs
            // the name.
            var member = AllianceManager.Instance.GetAllianceUserData(memberId);
            if(member == null)
            {
                return;
            }
            string title = LORNETIALocalization.Get("!!FACTION_CONFIRM_KICK_TITLE");
            string descr = LORNETIALocalization.Get("!!FACTION_CONFIRM_KICK_DESC");
            descr = descr.Replace("<target_user>", member.Name);
            SimplePopupController.Instance.ShowPrompt(title, descr,
                () => {
                    TFServerOp op = Multiplayer.Multiplayer.KickAllianceMember(SessionManager.Instance.theSession,
                        AllianceManager.Instance.PlayerAlliance.ID, memberId);
                    ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.KICK_ALLIANCE_MEMBER, null, op);
                    op.Execute();
                    UIManager.Instance.TryGetScreen<FactionPlayerProfileController>().CloseScreen();
                }, CancelRoleChange, LORNETIALocalization.Get("!!ALLIANCE_KICK"), LORNETIALocalization.Get("!!BUTTON_CANCEL"));
        }
        else
        {
            // Rank is read for analytics before the kick is sent. The legacy kick has no
            // confirmation step.
            int rank = WPAnalyticsManager.Instance.GetRankInAlliance(memberId);
            TFServerOp op = Multiplayer.Multiplayer.KickAllianceMember(SessionManager.Instance.theSession,
                AllianceManager.Instance.PlayerAlliance.ID, memberId);
            ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.KICK_ALLIANCE_MEMBER, null, op);
            op.Execute();

            WPAnalyticsManager.Instance.TrackAllianceData("Kick Out", rank);
        }
        
    }

    public void AcceptJoinRequest(string memberId)
    {
        // Approves at once, without a confirmation prompt, and blocks until the approval message
        // arrives.
        TFServerOp op = Multiplayer.Multiplayer.ApproveAllianceApplication(SessionManager.Instance.theSession,
        AllianceManager.Instance.PlayerAlliance.ID, memberId);

        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.APPROVE_INVITE_TO_ALLIANCE_SENT, null, op);
        op.Execute();
        UIManager.Instance.TryGetScreen<FactionPlayerProfileController>().CloseScreen();
    }

    public void RejectJoinRequest(string memberId)
    {
        TFServerOp op = Multiplayer.Multiplayer.RejectAllianceApplication(SessionManager.Instance.theSession,
           AllianceManager.Instance.PlayerAlliance.ID, memberId);

        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.REJECT_INVITE_TO_ALLIANCE_SENT, null, op);
        op.Execute();
        UIManager.Instance.TryGetScreen<FactionPlayerProfileController>().CloseScreen();
    }
    #endregion End Alliance Member Actions --------------------------------------------------

    public void UpdateHealRequestData(MessageCallback _callback)
    {
        // The caller's callback is handed to the server operation, which blocks on the
        // heal-request reply.
        TFServerOp op = Multiplayer.Multiplayer.GetHealRequestData(SessionManager.Instance.theSession, _callback);

        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_HEAL_REQUEST_DATA, null, op);
        op.Execute();
    }
    
    public void OnProcessAddAllianceMember(AllianceUserData userData)
    {
        // Ignores additions of anyone but the local player.
        if (SessionManager.Instance.PlayerID != userData.Id)
        {
            return;
        }
    }

    public void OnProcessRemoveAllianceMember(string factionId, string userId, bool isKicked)
    {
        // Only the local player's own removal leads to a screen change.
        if (SessionManager.Instance.PlayerID != userId)
        {
            return;
        }

        ProcessKickedOutMenuTransition(isKicked);        
    }

    public void ProcessKickedOutMenuTransition(bool _isKicked)
    {
        // Acts only in the front end while the faction home screen exists.
        if (SceneFlowManager.Instance.InFrontEnd())
        {
            FactionHomeController faction = UIManager.Instance.TryGetScreen<FactionHomeController>();

            if (faction != null)
            {
                if (_isKicked)
                {
                    string title = LORNETIALocalization.Get("!!ALLIANCE_KICK_TITLE");
                    string message = LORNETIALocalization.Get("!!ALLIANCE_KICK_MESSAGE");

                    // If another popup is already showing, the kick message is skipped and no
                    // navigation happens. When the message is shown, any running tutorial is
                    // stopped.
                    if (!SimplePopupController.Instance.IsActive)
                    {
                        SimplePopupController.Instance.ShowMessage(title, message, GoBackToAllianceScreen);

                        if (TutorialController.Instance.IsAnyTutorialActive())
                        {
                            TutorialController.Instance.StopTutorial();
                        }
                    }
                }
                else
                {
                    // A removal that was not a kick navigates at once, without a message.
                    GoBackToAllianceScreen();
                }
            }
        }
    }
    private void GoBackToAllianceScreen()
    {
        StartCoroutine(GoBackToAllianceScreenCoroutine());
    }
    private IEnumerator GoBackToAllianceScreenCoroutine()
    {
        // Waits each frame until the loading panel is hidden and input is unlocked before opening
        // the alliance menu.
        while ((LoadingAnimPanelController.HasInstance && LoadingAnimPanelController.Instance.SHOWING) || InputLock.IsLocked())
        {
            yield return null;
        }
        BottomMenuController.Instance.OnClickAllianceMenu();
    }

    public TimeSpan GetPlayerFactionDataUpdateDelta()
    {
        DateTime utcnow = TFUtils.ServerTimeUtc;
        // Server UTC now minus the time ICMultiplayer last updated the player's faction.
        return utcnow - Singleton<ICMultiplayer>.Instance.PlayerFactionLastUpdatedTime;
    }

    public bool IsPlayerFactionDataUpdateRequired()
    {
        TimeSpan delta = this.GetPlayerFactionDataUpdateDelta();
        // For example, with a DurationAsOnline of 5 the threshold is 300 seconds: a delta of 299
        // seconds returns false and 300 returns true.
        return delta.TotalSeconds >= MiscParams.DurationAsOnline * 60;
    }
}
