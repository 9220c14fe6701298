/*
 * Shows another player's faction profile in a popup, along with the officer actions the viewer may
 * take on them. OpenPlayerProfile looks up the user, records the tween setting of the screen below
 * and may switch it off, then queues the screen. PushRoutine subscribes to removal, rank and
 * faction chat events, then fills the view at once or after fetching player alliance data from the
 * server. Populate builds the info and stat slots, and PopulateOfficerBar picks which kick,
 * demote, promote, accept and reject buttons show. PopRoutine removes the subscriptions and
 * restores the tween setting from a static field, so the two must stay paired.
 */
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Inspector-set references for one favorite preview: portrait, class icon, talent text, star
/// objects and tap controls.
/// </summary>
[Serializable]
public class SSFavoritePreview
{
    public Image character_texture;
    public Image class_icon_texture;
    public LORNETIATextMeshProUGUI ss_talent;
    public GameObject[] ss_stars;
    public UIButtonScale scaleButton;
    public Button TapButton;

    public void ClearAllStars()
    {
        for (int i = 0, q = ss_stars.Length; i < q; i++)
        {
            ss_stars[i].SetActive(false);
        }
    }

    /// <summary>
    /// Activates stars from _start up to count - 1 and swaps in star_image when one is given. With
    /// _start 0 and count 3, stars 0 to 2 appear. The default count of -1 shows nothing, and a
    /// count above the array length throws IndexOutOfRangeException.
    /// </summary>
    public void DisplayStars(int _start, int count = -1, Sprite star_image = null)
    {
        for (int i = _start; i < count; i++)
        {
            ss_stars[i].SetActive(true);

            if (star_image != null)
            {
                Image img = ss_stars[i].GetComponent<Image>();
                if (img != null)
                {
                    img.sprite = star_image;
                }
            }
        }
    }
}

public class FactionPlayerProfileController : PopupContentScreen
{
    [Header("Player Profile")]

    [SerializeField]
    private LORNETIATextMeshProUGUI val_Rank;
    [SerializeField]
    private GameObject statList;
    [SerializeField]
    protected GameObject playerInfoSlot;
    [SerializeField]
    protected GameObject statInfoSlot;
    [SerializeField]
    private GameObject officerBar;
    [SerializeField]
    private GameObject btnKickout;
    [SerializeField]
    private GameObject btnDemote;
    [SerializeField]
    private GameObject btnPromote;
    [SerializeField]
    private GameObject btnAccept;
    [SerializeField]
    private GameObject btnReject;

    private FactionPlayerProfileInfoSlotController playerInfoSlotController; 
    private FactionPlayerProfileStatSlotController statInfoSlotController; 

    AllianceUserData userData;
    AllianceData allianceData;
    string userId;

    /// <summary>
    /// The three info keys below name the user, the alliance and the join-request flag that
    /// OpenPlayerProfile stores for PushRoutine.
    /// </summary>
    public const string prefabName = "frontEnd_player_profile";
    public const string infoKey_UserData = "user_data";
    public const string infoKey_AllianceData = "alliance_data";
    public const string infoKey_RequestedUser = "join_requested";

    /// <summary>
    /// True when the profile was opened for a join request; it gates the accept and reject buttons.
    /// </summary>
    bool invited;

    /// <summary>
    /// Static, so it holds the tween setting of the screen below the most recently opened profile;
    /// PopRoutine writes it back.
    /// </summary>
    static bool screenBelowPreviousState;

    public static void OpenPlayerProfile(string _udid, AllianceData _alliance_data=null, bool _requested=false)
    {
        // we need to restore the state of the screen below when this
        // screen is popped
        UIScreen screenBelow = Singleton<UIManager>.Instance.TopScreen();
        // PopRoutine restores this saved value. A popup screen below keeps its tweens, while any
        // other screen has them stopped while the profile is up.
        screenBelowPreviousState = screenBelow.PreventTweens;
        if (!(screenBelow is PopupContentScreen))
        {
            screenBelow.PreventTweens = true;
        }

        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        AllianceUserData data = Singleton<AllianceManager>.Instance.GetAllianceUserData(_udid);
        // An unknown user restores the screen below and opens nothing.
        if (data == null) { screenBelow.PreventTweens = screenBelowPreviousState; return; }

        info.Add(infoKey_UserData,     data);
        info.Add(infoKey_AllianceData, _alliance_data);
        info.Add(infoKey_RequestedUser, _requested);

        Singleton<UIManager>.Instance.QueuePush(FactionPlayerProfileController.prefabName, info);
    }

    public override void Setup()
    {

        base.Setup();
    }

    public override System.Collections.IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        SetTitle("!!PLAYER_PROFILE");
        // Subscriptions are made on push and removed in PopRoutine, not in Setup or OnDestroy.
        Singleton<ICMultiplayer>.Instance.onProcessRemoveAllianceMember += OnProcessRemoveAllianceMember;
        Singleton<ICMultiplayer>.Instance.onProcessSetMemberRankV2 += onProcessSetMemberRankV2;
        Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION).OnMessageAdd += OnAllianceChatAdd;

        // udid & allianceData
        userData = info.TryGet<AllianceUserData>(infoKey_UserData);
        allianceData = info.TryGet<AllianceData>(infoKey_AllianceData);
        invited = info.TryGet<bool>(infoKey_RequestedUser);
  
        // A null favorites list triggers a request for player alliance data, and the view is
        // filled from the callback. userId is set first because the callback looks the user up by
        // it.
        if (userData.FavoriteSSList == null)
        {
           userId = userData.Id;   
           TFServerOp op = Multiplayer.Multiplayer.GetPlayerAlliance(
                Singleton<SessionManager>.Instance.theSession,
                GetPlayerAllianceCallback);
                // Waits on the GET_PLAYER_ALLIANCE message for this operation, and is registered
                // before Execute runs the operation.
                Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_PLAYER_ALLIANCE, null, op);
                op.Execute();
        }
        else
        {
            userId = userData.Id;
            Populate(userData, allianceData);
        }       

        return base.PushRoutine(info);
    }

    public override System.Collections.IEnumerator PopRoutine()
    {
        Singleton<ICMultiplayer>.Instance.onProcessRemoveAllianceMember -= OnProcessRemoveAllianceMember;
        Singleton<ICMultiplayer>.Instance.onProcessSetMemberRankV2 -= onProcessSetMemberRankV2;
        Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION).OnMessageAdd -= OnAllianceChatAdd;
        // reset PreventTweens on the screen below
        UIScreen screenBelow = MisaFen.Singleton<UIManager>.Instance.UnderTopScreen();
        if (screenBelow != null)
        {
            screenBelow.PreventTweens = screenBelowPreviousState;
        }

        return base.PopRoutine();
    }

    /// <summary>
    /// Intro tween of the screen hidden by OnUserSSClicked; it plays once when this screen regains
    /// focus.
    /// </summary>
    UITweenController tweenToPlayOnFocus;

    public override void OnFocus()
    {
        if (tweenToPlayOnFocus != null)
        {
            tweenToPlayOnFocus.Play();
        }
        // same tween should never be used to check 
        // for different events
        tweenToPlayOnFocus = null;

        base.OnFocus();
    }

    public override void OnLostFocus()
    {
        base.OnLostFocus();
    }

    public void Populate(AllianceUserData _data, AllianceData _alliance)
    {
        // player info slot
        GameObject go = null;
        // Each call instantiates new info and stat slots under statList.
        go = statList.InstantiateAsChild(playerInfoSlot);
        playerInfoSlotController = go.GetComponent<FactionPlayerProfileInfoSlotController>();
        if (playerInfoSlotController != null)
        {
            playerInfoSlotController.Populate(_data, _alliance);
        }

        SetTitle(_data.Name);
        // The role name shows only when an alliance was passed in.
        val_Rank.text = _alliance != null ? _data.GetRoleName() : String.Empty;

        // stat slot
        go = statList.InstantiateAsChild(statInfoSlot);
        statInfoSlotController = go.GetComponent<FactionPlayerProfileStatSlotController>();
        if (statInfoSlotController != null)
        {
            statInfoSlotController.Populate("!!BUTTON_STATS", _data, false);
        }

        PopulateOfficerBar(_data, _alliance);
    }

    void PopulateOfficerBar(AllianceUserData _data, AllianceData _alliance)
    {
        bool showOfficerBar = false;
        // The viewer's permission row, or null when viewing oneself or when the viewer isn't in
        // this alliance.
        FactionPermissionData factionPerm = FactionPermissionsDataManager.GetFactionPermission(_data, _alliance);
        AllianceUserData loggedInUserData = Singleton<AllianceManager>.Instance.GetAllianceUserData(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID);

        bool isCurrentLoginInSameFaction = false;

        if (loggedInUserData != null)
        {
            // Checks whether the shown user is in the viewer's own alliance, and only does so when
            // the viewer has alliance user data.
            isCurrentLoginInSameFaction = Singleton<AllianceManager>.Instance.PlayerAlliance.MemberIds.Contains(_data.Id);
        }


        if (isCurrentLoginInSameFaction == true)
        {
            btnAccept.SetActive(false);
            btnReject.SetActive(false);

            if (factionPerm != null)
            {
                // This result gates every member action button below, and the bar itself.
                bool highestRank = FactionHomeController.CanChangeRole(_data, loggedInUserData);

                // show only if they have one of the permissions AND if highest rank
                showOfficerBar = (factionPerm.MemberKick || factionPerm.MemberDemote || factionPerm.MemberPromote) && highestRank;

                bool kickPerm = factionPerm.MemberKick;
                bool demotePerm = factionPerm.MemberDemote;
                bool promotePerm = factionPerm.MemberPromote;

                string role = AllianceUserData.GetPromotedRole(userData);
                string highestRole = DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetHighestRole();

                // When promotion would make the shown user the top role, the promote button needs
                // the promote-to-leader permission instead.
                if (role == highestRole)
                {
                    promotePerm = factionPerm.MemberPromoteToLeader;
                }

                btnKickout.SetActive(kickPerm && highestRank);
                // Demote is also hidden when the shown user already holds the lowest role. For
                // example, an officer with kick and demote rights, allowed to change the role of a
                // member at the lowest role, sees kick but not demote, and the bar shows.
                btnDemote.SetActive(demotePerm && highestRank == true && _data.Role != DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetLowestRole());
                btnPromote.SetActive(promotePerm && highestRank);
            }
        }
        else
        {           
            btnKickout.SetActive(false);
            btnDemote.SetActive(false);
            btnPromote.SetActive(false);

            // For a user outside the viewer's alliance, such as a join applicant, only accept and
            // reject can show. They appear only if the viewer may accept members and the profile
            // was opened for a request.
            if (factionPerm != null)
            {
                showOfficerBar = factionPerm.MemberAccept & invited;
                btnAccept.SetActive(factionPerm.MemberAccept & invited);
                btnReject.SetActive(factionPerm.MemberAccept & invited);
            }
        }

        // Whatever was chosen above, the bar stays hidden unless the profile was opened with the
        // viewer's own alliance.
        if (_alliance == null || _alliance.ID != Singleton<AllianceManager>.Instance.PlayerAlliance.ID)
        {
            showOfficerBar = false;
        }

        officerBar.SetActive(showOfficerBar);
    }

    public void OnUserSSClicked(WrestlerItem _wi)
    {
        if (_wi != null)
        {
            // The pending top screen's prefab name picks which faction screen plays its outro.
            // That screen's intro is kept for OnFocus to replay when this profile is back on top,
            // and any other screen gets no tween.
            UIScreen prevScreen = Singleton<UIManager>.Instance.PendingTopScreen();

            switch (prevScreen.m_PrefabShortName)
            {
                case "frontEnd_allianceDetail":

                    FactionDetailsController factionDetailsController = Singleton<UIManager>.Instance.TryGetScreen<FactionDetailsController>();
                    if (factionDetailsController != null)
                    {
                        factionDetailsController.OutroTween.Play();
                        tweenToPlayOnFocus = factionDetailsController.IntroTween;
                    }
                    break;
                case "frontEnd_allianceMain":
                    FactionHomeController factionHomeController = Singleton<UIManager>.Instance.TryGetScreen<FactionHomeController>();
                    if (factionHomeController != null)
                    {
                        factionHomeController.OutroTween.Play();
                        tweenToPlayOnFocus = factionHomeController.IntroTween;
                    }
                    break;
            }

            UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
            info.Add("wrestler", _wi);
            // Queues the roster screen for the wrestler, then calls DarkenPanel on the shared
            // background with 0.5.
            Singleton<UIManager>.Instance.QueuePush("frontEnd_roster_ss", info);

            Singleton<GlobalBGScreenFadeController>.Instance.DarkenPanel(null, 0.5f);
        }
    }

    public void OnBackButtonClicked()
    {
        CloseScreen();
    }

    public void OnPromoteButtonClicked()
    {
        // Each officer action targets the shown user held in userData, not the viewer.
        Singleton<AllianceManager>.Instance.PromoteUser(userData.Id, userData.Name);
    }

    public void OnDemoteButtonClicked()
    {
        Singleton<AllianceManager>.Instance.DemoteUser(userData.Id);
    }

    public void OnKickButtonClicked()
    {
        Singleton<AllianceManager>.Instance.KickUser(userData.Id);
    }

    public void OnAcceptButtonClicked()
    {
        Singleton<AllianceManager>.Instance.AcceptJoinRequest(userData.Id);
    }

    public void OnRejectButtonClicked()
    {
        Singleton<AllianceManager>.Instance.RejectJoinRequest(userData.Id);
    }

    private void GetPlayerAllianceCallback(bool success, Dictionary<string, object> dict)
    {
        // The success flag and dictionary aren't read; instead, the user is fetched again from
        // AllianceManager by userId.
        userData = Singleton<AllianceManager>.Instance.GetAllianceUserData(userId);
        Populate(userData, allianceData);
    }

    void OnProcessRemoveAllianceMember(string factionId, string _userId, bool isKicked)
    {
        // Closes whether the member was kicked or left, since isKicked isn't read.
        if (userId == _userId)
        {
            CloseScreen();
        }
    }

    /// <summary>
    /// Any rank change rebuilds the officer buttons for the shown user.
    /// </summary>
    void onProcessSetMemberRankV2(AllianceUserData userDat, string prevRole)
    {
        // userData is replaced only for the shown user. The bar is rebuilt for any rank change,
        // because the viewer's own role decides which permissions apply.
        if (userDat != null && userDat.Id == userId)
        {
            userData = userDat;
        }
        PopulateOfficerBar(userData, allianceData);

        if (playerInfoSlotController != null)
        {
            playerInfoSlotController.UpdatePlayerName();
        }

    }

    void OnAllianceChatAdd(ChatEntryInfo chatInfo, int where)
    {
        // A RequestRevoked entry for the shown user closes the profile; the position argument
        // isn't used.
        if (chatInfo.Type == ChatEntryInfo.EType.RequestRevoked && chatInfo.UDID == userData.Id)
        {
            CloseScreen();
        }
    }

}
