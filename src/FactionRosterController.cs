/*
 * Builds and refreshes the alliance member roster shown in a multi-view scroller.
 * refreshRosterList looks up each member id, sorts by PlayerPower and writes ranks. It then turns
 * each member into a FactionMemberTileData, which the scroller later hands back to
 * PopulateFactionMemberTile for drawing. Most ICMultiplayer alliance events, subscribed in Start
 * and removed in OnDestroy, trigger a full rebuild from AllianceManager's PlayerAlliance, while a
 * rank change only repopulates the visible tiles for that member. The alliance and mRosterList
 * fields carry state between rebuilds and tile clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using MisaFen;
using System.Collections.Generic;
using System;

public class FactionRosterController : MonoBehaviour
{
    [Header("Faction Roster Prefabs")]
    [SerializeField] GameObject memberPrefab;
    [SerializeField] GameObject memberHeaderPrefab;

    [SerializeField]GameObject adminPromoteDemotePrefab;

    [Header("Faction Roster References")]
    [SerializeField] public RectTransform memberListRootObject;
    [SerializeField] MultiViewScrollerController MScrollers;
    

    /// <summary>
    /// Alliance from the latest refresh; tile clicks pass it on to the profile screen.
    /// </summary>
    AllianceData alliance;
    /// <summary>
    /// Rebuilt on each refresh and copied to a new array for the scroller, so later changes to the
    /// list reach the scroller only at the next SetData.
    /// </summary>
    List<MultiViewScrollerData> mRosterList;

    // Use this for initialization
    void Start()
    {
        // Every handler added here is removed in OnDestroy; a new subscription needs a matching
        // removal there.
        ICMultiplayer.Instance.onProcessAllianceApplicationReceived += OnProcessAllianceApplicationReceived;
        ICMultiplayer.Instance.onProcessApproveAllianceInviteSent += OnProcessApproveAllianceInviteSent;
        ICMultiplayer.Instance.onProcessRejectAllianceInviteSent += OnProcessRejectAllianceInviteSent;
        ICMultiplayer.Instance.onProcessAddAllianceMember += OnProcessAddAllianceMember;
        ICMultiplayer.Instance.onProcessRemoveAllianceMember += OnProcessRemoveAllianceMember;
        ICMultiplayer.Instance.onProcessPlayerAlliance += OnProcessPlayerAlliance;
        ICMultiplayer.Instance.onProcessSetMemberRankV2 += onProcessSetMemberRankV2;
    }
    void OnDestroy()
    {
        // Skips unsubscribing when ICMultiplayer reports no instance.
        if (ICMultiplayer.HasInstance)
        {
            ICMultiplayer.Instance.onProcessAllianceApplicationReceived -= OnProcessAllianceApplicationReceived;
            ICMultiplayer.Instance.onProcessApproveAllianceInviteSent -= OnProcessApproveAllianceInviteSent;
            ICMultiplayer.Instance.onProcessRejectAllianceInviteSent -= OnProcessRejectAllianceInviteSent;
            ICMultiplayer.Instance.onProcessAddAllianceMember -= OnProcessAddAllianceMember;
            ICMultiplayer.Instance.onProcessRemoveAllianceMember -= OnProcessRemoveAllianceMember;
            ICMultiplayer.Instance.onProcessPlayerAlliance -= OnProcessPlayerAlliance;
            ICMultiplayer.Instance.onProcessSetMemberRankV2 -= onProcessSetMemberRankV2;
        }
    }

    #region Faction Roster Scroller Callbacks

    /// <summary>
    /// Scroller callback attached to each member entry: casts the data back to
    /// FactionMemberTileData and lets the cell's FactionMemberTileController draw it; cells without
    /// that controller are left unchanged.
    /// </summary>
    public void PopulateFactionMemberTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
        FactionMemberTileData data = _data as FactionMemberTileData;

        FactionMemberTileController controller = _go.GetComponent<FactionMemberTileController>();
        if (controller != null)
        {
            controller.Populate(data);
        }
    }

    public void PopulateInviteMemberTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {

    }

    public void PopulateFactionHeaderTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {

    }
    #endregion

    /// <summary>
    /// Wraps one member in tile data and appends it to mRosterList; myEntry marks the local
    /// player's row by comparing the member Id with the saved player ID, and clicks route to
    /// OnClickMemberTile.
    /// </summary>
    private void PrepareMemberCell(string name, string lasOnline, AllianceUserData userData, bool _invited = false)
    {
        FactionMemberTileData tileData = new FactionMemberTileData();
        tileData.UserData = userData;
        tileData.rosterController = this;
        tileData.myEntry = tileData.UserData.Id == PlayerInfoScript.Instance.SaveData.PlayerData.ID;
        tileData.onClick = OnClickMemberTile;
        tileData.Invited = _invited;

        tileData.DataPopulateCallback = PopulateFactionMemberTile;
        mRosterList.Add(tileData);

    }

    /// <summary>
    /// Opens the member's profile with the current alliance and whether the row was an invite.
    /// </summary>
    private void OnClickMemberTile(FactionMemberTileData _cell)
    {
        FactionPlayerProfileController.OpenPlayerProfile(_cell.UserData.Id, alliance, _cell.Invited);
    }

    /// <summary>
    /// Orders members by PlayerPower, highest first; equal power compares as equal, and because
    /// List.Sort is not stable, tied members can come out in either order. Example: powers 300,
    /// 500, 400 sort to 500, 400, 300.
    /// </summary>
    static Comparison<AllianceUserData> CompareRankInFaction = (a, b) =>
    {
        int a_power = a.PlayerPower;
        int b_power = b.PlayerPower;
        if (a_power > b_power)
            return -1;
        else if (a_power == b_power)
            return 0;
        return 1;
    };

    /// <summary>
    /// Full rebuild: clears the list, resolves each member id, sorts, numbers ranks from 1, creates
    /// one tile per member and resets the scroller.
    /// </summary>
    public void refreshRosterList(AllianceData allianceData)
    {
        alliance = allianceData;

        // The list is created lazily on the first refresh and reused afterwards.
        if (mRosterList == null)
            mRosterList = new List<MultiViewScrollerData>();
        mRosterList.Clear();

        var memberIds = allianceData.MemberIds;

        var memberServerList = new List<AllianceUserData>(); 
        foreach (var data in memberIds)
        {
            AllianceUserData usr = null;
            // In debug mode a placeholder user carrying only the id and alliance ID stands in for
            // the lookup; otherwise ids that AllianceManager can't resolve are dropped.
            if (AllianceManager.Instance.debug_mode)
            {
                usr = new AllianceUserData(data, string.Empty, 1, 0, 0, 0, 0);
                usr.AllianceID = allianceData.ID;
            }
            else
                usr = AllianceManager.Instance.GetAllianceUserData(data);

            if (usr != null)
            {
                memberServerList.Add(usr);
            }
        }
        memberServerList.Sort(CompareRankInFaction);
        // Ranks follow the sorted order: powers 500, 400, 300 get ranks 1, 2, 3, written into
        // PlayerRankInFaction.
        for (int i = 0; i < memberServerList.Count; i++)
        {
            memberServerList[i].PlayerRankInFaction = i + 1;
        }

        float listHeight = 0f;
        float allianceMemberListingOffset = 100f;

        // Each member is passed by Id and AddMemberListing looks the user up again, so a member
        // gets a tile only when AllianceManager returns data for it.
        foreach (var member in memberServerList)
        {
            AddMemberListing(member.Id, listHeight, false);
            listHeight -= allianceMemberListingOffset;
        }

        // SetData followed by Reset makes the scroller show the new array.
        MScrollers.SetData(mRosterList.ToArray());
        MScrollers.Reset();
    }

    private void AddMemberHeadingListingRecycle(string title, float offset)
    {
    }

    private void AddMemberHeadingListing(string title, float offset)
    {
       AddMemberHeadingListingRecycle(title, offset);
    }

    /// <summary>
    /// Resolves a display name and online text, then adds a tile; members AllianceManager can't
    /// find are skipped.
    /// </summary>
    private void AddMemberListingRecycle(string member, float offset, bool invited, bool ignore_debug = false)
    {
        AllianceUserData user_data = null;

        {
            user_data = AllianceManager.Instance.GetAllianceUserData(member);

            if (user_data != null)
            {
                var resolvedName = user_data.Name;

                // Users without a name show the first six characters of their Id.
                if (string.IsNullOrEmpty(resolvedName))
                {
                    resolvedName = user_data.Id.Substring(0, 6);
                }

                // The local player is always shown as online.
                if (user_data.Id == SessionManager.Instance.PlayerID)
                {
                    PrepareMemberCell(resolvedName, LORNETIALocalization.Get("!!ONLINE"), user_data, invited);
                }
                else if (invited)
                {
                    // Invited entries get int.MaxValue as their rank and no online text.
                    user_data.PlayerRankInFaction = int.MaxValue;
                    PrepareMemberCell(resolvedName, string.Empty, user_data, invited);
                }
                else
                {
                    string displayIfOnline = LORNETIALocalization.Get("!!OFFLINE"); ;
                    // LastOnline of 0 means online, a positive value is milliseconds since the
                    // Unix epoch, and a negative value keeps the offline text.
                    if (user_data.LastOnline == 0)
                    {
                        displayIfOnline = LORNETIALocalization.Get("!!ONLINE"); ;
                    }
                    else if (user_data.LastOnline > -1)
                    {
                        // calculate the user's last online time
                        System.DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                        // The value is added as milliseconds, so 60000 lands one minute past the
                        // epoch.
                        System.DateTime dt2 = dt.AddMilliseconds(user_data.LastOnline);
                        displayIfOnline = LORNETIALocalization.Get("!!LAST_ONLINE") + ": " + GetTimeAgo(dt2);
                    }

                    PrepareMemberCell(resolvedName, displayIfOnline, user_data, invited);
                }
            }
        }
    }

    private void AddMemberListing(string member, float offset, bool invited, bool ignore_debug = false)
    {
        AddMemberListingRecycle(member, offset, invited, ignore_debug);
    }

    /// <summary>
    /// Server time minus the given time; positive for times in the past.
    /// </summary>
    public static TimeSpan GetDeltaTime(DateTime dateTime)
    {
        DateTime curTime = TFUtils.ServerTimeUtc;
        return curTime - dateTime;
    }

    /// <summary>
    /// Reports the gap to server time in its largest whole unit. Example: 1 day 5 hours gives "1 "
    /// plus the DAY_AGO text; 3 hours 20 minutes gives "3 " plus the HRS_AGO text.
    /// </summary>
    public static string GetTimeAgo(DateTime dateTime)
    {
        DateTime curTime = TFUtils.ServerTimeUtc;

        // DateTime.MinValue skips the calculation and gets the fixed text at the end; a gap of a
        // full second or more into the future also ends there, since all its parts are negative.
        if (dateTime != DateTime.MinValue)
        {
            TimeSpan ts = curTime - dateTime;
            int Days = ts.Days;
            int Hours = ts.Hours;
            int Minutes = ts.Minutes;
            int Seconds = ts.Seconds;

            if (Days >= 1)
            {
                if (Days > 1)
                    return "" + Days + " " + LORNETIALocalization.Get("!!DAYS_AGO");
                return "" + Days + " " + LORNETIALocalization.Get("!!DAY_AGO");
            }
            if (Hours >= 1)
            {
                if (Hours > 1)
                    return "" + Hours + " " + LORNETIALocalization.Get("!!HRS_AGO");
                return "" + Hours + " " + LORNETIALocalization.Get("!!HR_AGO");
            }
            if (Minutes >= 1)
            {
                // Minutes and seconds use the same localization key for one and for many.
                if (Minutes != 1)
                    return "" + Minutes + " " + LORNETIALocalization.Get("!!MIN_AGO");
                return "" + Minutes + " " + LORNETIALocalization.Get("!!MIN_AGO");
            }
            if (Seconds >= 0)
            {
                if (Seconds != 1)
                    return "" + Seconds + " " + LORNETIALocalization.Get("!!SEC_AGO");
                return "" + Seconds + " " + LORNETIALocalization.Get("!!SEC_AGO");
            }
        }
        return "X Seconds Ago";
    }

    /// <summary>
    /// These handlers ignore their arguments and rebuild from the player's current alliance.
    /// </summary>
    void OnProcessAllianceApplicationReceived(string userId)
    {
        refreshRosterList(AllianceManager.Instance.PlayerAlliance);
    }
    void OnProcessApproveAllianceInviteSent(string synId,string aName)
    {
        refreshRosterList(AllianceManager.Instance.PlayerAlliance);
    }
    void OnProcessRejectAllianceInviteSent(string userId)
    {
        refreshRosterList(AllianceManager.Instance.PlayerAlliance);
    }

    void OnProcessAddAllianceMember(AllianceUserData userDat)
    {
        refreshRosterList(AllianceManager.Instance.PlayerAlliance);
    }

    void OnSetMemberRank(AllianceUserData userDat,int prevRank)
    {
        refreshRosterList(AllianceManager.Instance.PlayerAlliance);
    }

    void OnProcessPlayerAlliance(ICMultiplayer.AllianceProcessResult result)
    {
        // Error results leave the roster as it is.
        if (result == ICMultiplayer.AllianceProcessResult.Error
            || result == ICMultiplayer.AllianceProcessResult.ErrorCreateAlreadyExists 
            || result == ICMultiplayer.AllianceProcessResult.ErrorRequestJoin)
            return;

        refreshRosterList(AllianceManager.Instance.PlayerAlliance);
    }

    void OnProcessRemoveAllianceMember(string synId, string userId, bool kicked)
    {
        // Rebuilds only for removals from the player's own alliance, and only when someone other
        // than the local player was removed.
        if (AllianceManager.Instance.PlayerAlliance.ID == synId &&
            SessionManager.Instance.PlayerID != userId)
        {
            refreshRosterList(AllianceManager.Instance.PlayerAlliance);
        }
    }


    /// <summary>
    /// Rank change: instead of rebuilding, finds the tile controllers currently under the scroller
    /// container and repopulates those showing this user; the null checks skip the search when the
    /// scroller or its container is absent.
    /// </summary>
    void onProcessSetMemberRankV2(AllianceUserData userDat,string prevRole)
    {
        FactionMemberTileController[] matchingScrollerTiles = null;

        if (MScrollers.myScroller != null)
        {
            GameObject container = MScrollers.myScroller.GetContainerRoot;

            if (container != null)
                matchingScrollerTiles = container.GetComponentsInChildren<FactionMemberTileController>();
        }

        if(matchingScrollerTiles != null)
        {
            foreach (FactionMemberTileController tile in matchingScrollerTiles)
            {
                if ((tile.data != null) && (tile.data.UserData.Id == userDat.Id))
                {
                    tile.Populate(tile.data);
                }
            }
        }
    }

    /// <summary>
    /// Repopulates instantiated tiles whose user Id is in userlist; unlike the rank handler, it
    /// requires myScroller and its container to exist.
    /// </summary>
    public void UpdateMemberTileInfo(List<string> userlist)
    {
        FactionMemberTileController[] ctrls = MScrollers.myScroller.GetContainerRoot.GetComponentsInChildren<FactionMemberTileController>();
        foreach(FactionMemberTileController fsmc in ctrls)
        {
            if(fsmc.data != null && userlist.Contains( fsmc.data.UserData.Id ))
            {
                fsmc.Populate(fsmc.data);
            }
        }
    }
}
