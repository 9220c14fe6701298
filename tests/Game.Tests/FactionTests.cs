using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using MisaFen;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Factions, their feud and chat as the Alliance tab reaches them, with a second player on the
    /// same server stand-in (its calls over HTTP, its PubNub client): create, search, details, join,
    /// request, approve, promote, kick, leave and edit with the result at both players, faction and
    /// global chat between them with the profanity filter, a feud found and a strike scored; and the
    /// permission rules these rest on.
    /// </summary>
    public class FactionTests
    {
        private static T Top<T>() where T : UIScreen
        {
            return UIManager.Instance.TopScreen() as T;
        }

        private static void SetInput(Component screen, string child, string text)
        {
            screen.transform.Find(child).GetComponent<InputField>().text = text;
        }

        /// <summary>
        /// In the front end: the Alliance tab (no faction yet: the search screen), Create, the new
        /// faction's name and description, Confirm; returns the search screen under the closed
        /// edit screen.
        /// </summary>
        private static FactionSearchController CreateFactionFromTheAllianceTab(string name, string description)
        {
            BottomMenuController.Instance.OnClickAllianceMenu();
            Assert.True(GameHost.RunWall(() => Top<FactionSearchController>() != null && !ICMultiplayer.Instance.IsBlocked(), 10));
            FactionSearchController search = Top<FactionSearchController>();
            Assert.Equal("frontEnd_allianceNoAlliance", search.m_PrefabShortName);

            search.OnClickCreate();
            Assert.True(GameHost.RunWall(() => Top<FactionEditController>() != null, 10));
            FactionEditController edit = Top<FactionEditController>();
            SetInput(edit, "Name", name);
            SetInput(edit, "Description", description);
            edit.OnClickConfirm();
            Assert.True(GameHost.RunWall(() => AllianceManager.Instance.PlayerAlliance.hasRealAllianceName() && Top<FactionSearchController>() == search, 10));
            return search;
        }

        /// <summary>
        /// A second account joins the faction through the server; the leader's game then updates
        /// its faction as the game does (GetPlayerAlliance).
        /// </summary>
        private static SecondClient JoinSecondAccount(GameServer.ServerHandle server, string factionId)
        {
            SecondClient member = new SecondClient(server, "member-" + Guid.NewGuid().ToString("N"));
            JsonArray joined = member.Call("JoinAlliance", ICMPMessageType.JOIN_ALLIANCE, new JsonObject { ["alliance_id"] = factionId });
            Assert.Equal(0, joined[0][1].GetValue<int>());
            bool updated = false;
            Multiplayer.Multiplayer.GetPlayerAlliance(SessionManager.Instance.theSession, (success, dict) => updated = success).Execute();
            Assert.True(GameHost.RunWall(() => updated, 10));
            return member;
        }

        [Fact]
        public void AFactionCreatedFromTheAllianceTabIsFoundBySearchAndAnotherAccountJoinsIt()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd();
                string name = "Iron Fist " + SessionManager.Instance.PlayerID.Substring(0, 6);
                FactionSearchController search = CreateFactionFromTheAllianceTab(name, "we badword win");
                AllianceData faction = AllianceManager.Instance.PlayerAlliance;
                Assert.Equal(name, faction.Name);
                Assert.Equal("we ******* win", faction.Description);
                Assert.Equal(SessionManager.Instance.PlayerID, faction.Owner);
                Assert.True(ChatChannelManager.Instance.IsSubscribedToFaction());

                SetInput(search, "Search", "  iron FIST " + SessionManager.Instance.PlayerID.Substring(0, 6));
                search.OnClickSearch();
                Assert.True(GameHost.RunWall(() => AllianceManager.Instance.LastSearchResult.Count > 0 && !ICMultiplayer.Instance.IsBlocked(), 10));
                Assert.Equal(faction.ID, Assert.Single(AllianceManager.Instance.LastSearchResult).ID);

                // A second account joins through the server; the leader's next faction update lists it.
                SecondClient member = JoinSecondAccount(server, faction.ID);
                Assert.Contains(member.PlayerId, AllianceManager.Instance.PlayerAlliance.MemberIds);
                Assert.Equal(2, AllianceManager.Instance.PlayerAlliance.MemberCount);
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// The server's push of the type among the messages, as [type, error, data...]; null if none.
        /// </summary>
        private static List<object> Pushed(List<object> received, ICMPMessageType type)
        {
            return received.Find(m => m is List<object> && Convert.ToInt32(((List<object>)m)[0]) == (int)type) as List<object>;
        }

        private static T Component<T>(Component root, Func<T, bool> match) where T : Component
        {
            return Array.Find(root.GetComponentsInChildren<T>(), c => match(c));
        }

        /// <summary>
        /// The text of the screen's child (a text the screen fills) of that name.
        /// </summary>
        private static string Shown(Component screen, string child)
        {
            return screen.transform.Find(child).GetComponent<TMPro.TMP_Text>().text;
        }

        /// <summary>
        /// The leader's faction home (created from the Alliance tab) with a second account that
        /// asks to join.
        /// </summary>
        private static SecondClient ApplyToTheLeadersFaction(GameServer.ServerHandle server)
        {
            CreateFactionFromTheAllianceTab("Approvers " + SessionManager.Instance.PlayerID.Substring(0, 6), string.Empty);
            BottomMenuController.Instance.OnClickAllianceMenu();
            Assert.True(GameHost.RunWall(() => Top<FactionHomeController>() != null && GameHost.Settled(), 10));
            SecondClient applicant = new SecondClient(server, "applicant-" + Guid.NewGuid().ToString("N"));
            applicant.Call("ApplyToAlliance", ICMPMessageType.APPLY_TO_ALLIANCE_SENT, new JsonObject { ["alliance_id"] = AllianceManager.Instance.PlayerAlliance.ID, ["message"] = "let me in" });
            return applicant;
        }

        /// <summary>
        /// The role of the user in the faction as its client reads it from the server, or null
        /// when the server gives it no faction.
        /// </summary>
        private static string RoleReadBy(SecondClient client)
        {
            JsonArray reply = client.Call("GetPlayerAlliance", ICMPMessageType.GET_PLAYER_ALLIANCE, new JsonObject());
            if (reply[0][1].GetValue<int>() != 0)
            {
                return null;
            }
            JsonObject faction = JsonNode.Parse(reply[0][2].GetValue<string>()).AsObject();
            JsonNode entry = faction["user_data"].AsArray().FirstOrDefault(u => u["id"].GetValue<string>() == client.PlayerId);
            if (entry == null)
            {
                return "no entry";
            }
            AllianceUserData.LoadRankAndRole((Dictionary<string, object>)MiniJSON.Json.Deserialize(entry.ToJsonString()), out int rank, out string role);
            return role;
        }

        /// <summary>
        /// The leader's game approves the applicant (the call its Accept sends) and the member's
        /// game, told of it, revokes its pending requests, the joined faction's among them
        /// (APPROVE_INVITE_TO_ALLIANCE_RECEIVED); then the leader opens the faction's details and
        /// the new member's profile from its tile.
        /// </summary>
        private static FactionPlayerProfileController ApproveAndOpenTheMembersProfile(SecondClient applicant)
        {
            string factionId = AllianceManager.Instance.PlayerAlliance.ID;
            Assert.True(GameHost.RunWall(() => AllianceManager.Instance.PlayerAlliance.PendingJoinUserIds.Contains(applicant.PlayerId), 10));
            Multiplayer.Multiplayer.ApproveAllianceApplication(SessionManager.Instance.theSession, factionId, applicant.PlayerId).Execute();
            Assert.True(GameHost.RunWall(() => AllianceManager.Instance.PlayerAlliance.MemberIds.Contains(applicant.PlayerId) && GameHost.Settled(), 10));
            applicant.Call("RevokeAllianceApplication", ICMPMessageType.REVOKE_APPLICATION_TO_ALLIANCE_SENT, new JsonObject { ["alliance_id"] = factionId });

            Top<FactionHomeController>().OpenFactionDetails();
            Assert.True(GameHost.RunWall(() => Top<FactionDetailsController>() != null && GameHost.Settled(), 10));
            FactionDetailsController details = Top<FactionDetailsController>();
            FactionMemberTileController tile = null;
            Assert.True(GameHost.RunWall(() => (tile = Component<FactionMemberTileController>(details, t => t.data != null && t.data.UserData.Id == applicant.PlayerId)) != null && GameHost.Settled(), 10));
            tile.OnClick();
            Assert.True(GameHost.RunWall(() => Top<FactionPlayerProfileController>() != null && GameHost.Settled(), 10));
            return Top<FactionPlayerProfileController>();
        }

        [Fact]
        public void AJoinRequestInTheLeadersFactionChatOpensTheApplicantsProfileWhoseAcceptMakesItAMember()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd();
                SecondClient applicant = ApplyToTheLeadersFaction(server);
                FactionHomeController home = Top<FactionHomeController>();

                // The leader is told by a toast, and the request's row in the faction chat: its
                // View opens the applicant's profile, with Accept.
                FactionMessageTileController request = null;
                Assert.True(GameHost.RunWall(() => (request = Component<FactionMessageTileController>(home, t => t.data != null && t.data.UDID == applicant.PlayerId)) != null && GameHost.Settled(), 10));
                Assert.True(GameHost.RunWall(() => ToastController.Instance.description.text == LORNETIALocalization.Get("!!FACTION_JOIN_REQUEST_RECEIVED"), 10), "no toast");
                request.OnClickChatMessage();
                Singleton<SimplePopupController>.Instance.PressButton(0);
                Assert.True(GameHost.RunWall(() => Top<FactionPlayerProfileController>() != null && GameHost.Settled(), 10), "View opened no profile");
                FactionPlayerProfileController profile = Top<FactionPlayerProfileController>();
                Assert.Equal(AllianceManager.Instance.GetAllianceUserData(applicant.PlayerId).Name, profile.GetComponentInChildren<PopupFrameController>().titleBarText.text);
                Assert.True(profile.transform.Find("btnAccept").gameObject.activeSelf);

                // Accept: the applicant is a member for the leader and the server.
                profile.OnAcceptButtonClicked();
                Assert.True(GameHost.RunWall(() => AllianceManager.Instance.PlayerAlliance.MemberIds.Contains(applicant.PlayerId) && Top<FactionHomeController>() == home && GameHost.Settled(), 10));
                Assert.Equal("Recruit", RoleReadBy(applicant));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void ANewMemberPromotedFromItsProfileKeepsItsNewRoleAtTheServerAndOnBothClients()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd("gate_faction_v2");
                SecondClient member = ApplyToTheLeadersFaction(server);
                FactionPlayerProfileController profile = ApproveAndOpenTheMembersProfile(member);
                Assert.True(profile.transform.Find("btnPromote").gameObject.activeSelf);

                // Promote, confirmed on the prompt: the profile closes to the details, whose next
                // read of the faction keeps the member an Enforcer, as the member's own read does.
                profile.OnPromoteButtonClicked();
                Singleton<SimplePopupController>.Instance.PressButton(0);
                Assert.True(GameHost.RunWall(() => Top<FactionDetailsController>() != null && !ICMultiplayer.Instance.IsBlocked() && GameHost.Settled(), 10));
                FactionDetailsController details = Top<FactionDetailsController>();
                bool read = false;
                Multiplayer.Multiplayer.GetPlayerAlliance(SessionManager.Instance.theSession, (success, dict) => read = success).Execute();
                Assert.True(GameHost.RunWall(() => read && GameHost.Settled(), 10));
                FactionMemberTileController tile = Component<FactionMemberTileController>(details, t => t.data != null && t.data.UserData.Id == member.PlayerId);
                Assert.Equal(LORNETIALocalization.Get("!!FACTION_ROLE_ENFORCER"), Shown(tile, "role"));
                Assert.Equal("Enforcer", RoleReadBy(member));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void AMemberPromotedByItsLeaderSeesItsNewRoleInItsFactionsDetails()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd("gate_faction_v2");
                List<string> exceptions = GameHost.LoggedExceptions();
                SecondClient leader = new SecondClient(server, "leader-" + Guid.NewGuid().ToString("N"));
                string name = "Risers " + leader.PlayerId.Substring(0, 6);
                string factionId = leader.CreateFaction(new JsonObject { ["name"] = name });
                OpenDetailsFromSearch(name).OnClickJoin();
                Assert.True(GameHost.RunWall(() => AllianceManager.Instance.PlayerAlliance.ID == factionId && ChatChannelManager.Instance.IsSubscribedToFaction() && GameHost.Settled(), 10));
                FactionDetailsController details = OpenTheDetailsFromTheFactionsHome();
                FactionMemberTileController mine = null;
                Assert.True(GameHost.RunWall(() => (mine = Component<FactionMemberTileController>(details, t => t.data != null && t.data.UserData.Id == SessionManager.Instance.PlayerID)) != null && GameHost.Settled(), 10));
                Assert.Equal(LORNETIALocalization.Get("!!FACTION_ROLE_RECRUIT"), Shown(mine, "role"));

                // The leader promotes the player, as the leader's game does: the player's own tile
                // in its open details shows the new role.
                leader.Call("PromoteAllianceMember_V2", ICMPMessageType.SET_MEMBER_RANK, new JsonObject { ["alliance_id"] = factionId, ["user_id"] = SessionManager.Instance.PlayerID, ["role"] = "Enforcer" });
                Assert.True(GameHost.RunWall(() => Shown(mine, "role") == LORNETIALocalization.Get("!!FACTION_ROLE_ENFORCER") && GameHost.Settled(), 10), "role shown: " + Shown(mine, "role"));
                Assert.Empty(exceptions);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void ANewMemberKickedFromItsProfileLeavesTheFactionAtTheServerAndOnBothClients()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd("gate_faction_v2");
                SecondClient member = ApplyToTheLeadersFaction(server);
                FactionPlayerProfileController profile = ApproveAndOpenTheMembersProfile(member);
                Assert.True(profile.transform.Find("btnKickout").gameObject.activeSelf);

                // Kick, confirmed on the prompt: the details no longer list the member, and the
                // member's client reads no faction.
                profile.OnKickButtonClicked();
                Singleton<SimplePopupController>.Instance.PressButton(0);
                Assert.True(GameHost.RunWall(() => Top<FactionDetailsController>() != null && !AllianceManager.Instance.PlayerAlliance.MemberIds.Contains(member.PlayerId) && GameHost.Settled(), 10));
                Assert.Null(Component<FactionMemberTileController>(Top<FactionDetailsController>(), t => t.data != null && t.data.UserData.Id == member.PlayerId));
                Assert.Null(RoleReadBy(member));
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// In the front end with a faction: the Alliance tab's home, whose details open.
        /// </summary>
        private static FactionDetailsController OpenTheDetailsFromTheFactionsHome()
        {
            BottomMenuController.Instance.OnClickAllianceMenu();
            Assert.True(GameHost.RunWall(() => Top<FactionHomeController>() != null && GameHost.Settled(), 10));
            Top<FactionHomeController>().OpenFactionDetails();
            Assert.True(GameHost.RunWall(() => Top<FactionDetailsController>() != null && GameHost.Settled(), 10));
            return Top<FactionDetailsController>();
        }

        [Fact]
        public void TheLeadersMassMessageFromTheDetailsReachesAMembersInbox()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            SecondClient member = null;
            try
            {
                GameHost.EnterFrontEnd();
                CreateFactionFromTheAllianceTab("Writers " + SessionManager.Instance.PlayerID.Substring(0, 6), string.Empty);
                member = JoinSecondAccount(server, AllianceManager.Instance.PlayerAlliance.ID);
                List<object> toMember = member.Listen("player_" + member.PlayerId);
                FactionDetailsController details = OpenTheDetailsFromTheFactionsHome();

                // The leader's message to all members: the member's client is told of new mail,
                // and its Inbox holds the popup's title and text.
                details.OnClickMassMessage();
                Singleton<SimplePopupController>.Instance.InputField.text = "Training";
                Singleton<SimplePopupController>.Instance.SecondaryInputField.text = "at dawn";
                Singleton<SimplePopupController>.Instance.PressButton(0);
                Assert.True(GameHost.RunWall(() => Pushed(toMember, ICMPMessageType.NEW_MAIL) != null && !ICMultiplayer.Instance.IsBlocked() && GameHost.Settled(), 10));
                JsonNode mail = member.Call("GetMail", ICMPMessageType.GET_MAIL, new JsonObject { ["category"] = "Inbox" })[0][2]["mails"][0];
                Assert.Equal("Training: at dawn", mail["subject"] + ": " + mail["body"]);
            }
            finally
            {
                if (member != null)
                {
                    member.EndPendingRequests();
                }
                server.Stop();
            }
        }

        [Fact]
        public void TheLeadersEditFromTheDetailsIsWhatOtherPlayersRead()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd();
                List<string> exceptions = GameHost.LoggedExceptions();
                CreateFactionFromTheAllianceTab("Editors " + SessionManager.Instance.PlayerID.Substring(0, 6), string.Empty);
                FactionDetailsController details = OpenTheDetailsFromTheFactionsHome();
                // The perks, opened from the details, close through their frame.
                details.OnClickPerks();
                GameHost.CloseThroughTheFrame(GameHost.Top<FactionPerksController>());
                Assert.Same(details, UIManager.Instance.TopScreen());

                // Edit from the details: the new description is the leader's, and what another
                // player's client reads of the faction.
                details.OnClickEdit();
                Assert.True(GameHost.RunWall(() => Top<FactionEditController>() != null && GameHost.Settled(), 10));
                SetInput(Top<FactionEditController>(), "Description", "we train at dawn");
                Top<FactionEditController>().OnClickConfirm();
                Assert.True(GameHost.RunWall(() => Top<FactionDetailsController>() == details && GameHost.Settled(), 10));
                Assert.Equal("we train at dawn", AllianceManager.Instance.PlayerAlliance.Description);
                SecondClient other = new SecondClient(server, "other-" + Guid.NewGuid().ToString("N"));
                JsonNode seenByOthers = JsonNode.Parse(other.Call("GetAlliance", ICMPMessageType.GET_ALLIANCE, new JsonObject { ["alliance_id"] = AllianceManager.Instance.PlayerAlliance.ID })[0][2].GetValue<string>());
                Assert.Equal("we train at dawn", seenByOthers["syndicate_description"].GetValue<string>());
                Assert.Empty(exceptions);
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// In the front end without faction: the Alliance tab's search finds the faction by name and
        /// its row opens the faction's details.
        /// </summary>
        private static FactionDetailsController OpenDetailsFromSearch(string name)
        {
            BottomMenuController.Instance.OnClickAllianceMenu();
            Assert.True(GameHost.RunWall(() => Top<FactionSearchController>() != null && GameHost.Settled(), 10));
            FactionSearchController search = Top<FactionSearchController>();
            SetInput(search, "Search", name);
            search.OnClickSearch();
            Assert.True(GameHost.RunWall(() => search.GetComponentInChildren<ScrollerController>().GetData().Length > 0 && GameHost.Settled(), 10));
            ((FactionTileData)search.GetComponentInChildren<ScrollerController>().GetData()[0]).OnClick();
            Assert.True(GameHost.RunWall(() => Top<FactionDetailsController>() != null && GameHost.Settled(), 10));
            return Top<FactionDetailsController>();
        }

        [Fact]
        public void AFactionFoundBySearchIsJoinedFromItsDetailsAndItsLeadersKickReachesThePlayer()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            SecondClient leader = null;
            try
            {
                leader = new SecondClient(server, "leader-" + Guid.NewGuid().ToString("N"));
                string name = "Open Doors " + leader.PlayerId.Substring(0, 6);
                string factionId = leader.CreateFaction(new JsonObject { ["name"] = name });
                // A line said in the faction's chat before the player's game starts.
                new PubNubMessaging.Core.Pubnub(string.Empty, string.Empty, string.Empty, string.Empty, false).Publish<string>(factionId, ChatFrom("leader-id", "welcome aboard"), true, null, null);
                GameHost.EnterFrontEnd();
                List<object> toFaction = leader.Listen(factionId);

                OpenDetailsFromSearch(name).OnClickJoin();
                Assert.True(GameHost.RunWall(() => AllianceManager.Instance.PlayerAlliance.ID == factionId && ChatChannelManager.Instance.IsSubscribedToFaction() && GameHost.Settled(), 10));
                Assert.True(GameHost.RunWall(() => Pushed(toFaction, ICMPMessageType.ADD_ALLIANCE_MEMBER) != null, 10));

                // The chat's faction tab loads the faction's earlier lines.
                BottomMenuController.Instance.ShowChatMenu();
                Assert.True(GameHost.RunWall(() => Top<ChatStackController>() != null && WLUIChatController.Instance != null && WLUIChatController.Instance.curTab == BottomMenuController.ChatTab.Global && GameHost.Settled(), 10));
                WLUIChatController.Instance.SwitchTabToAlliance();
                Assert.True(GameHost.RunWall(() => Component<WLUIChatEntryItem>(Top<ChatStackController>(), t => t.ChatEntry != null && t.ChatEntry.Message == "welcome aboard") != null, 10));

                // The leader kicks the player: the player's game leaves the faction and will say so.
                leader.Call("KickAllianceMember", ICMPMessageType.KICK_ALLIANCE_MEMBER, new JsonObject { ["alliance_id"] = factionId, ["user_id"] = SessionManager.Instance.PlayerID });
                Assert.True(GameHost.RunWall(() => !AllianceManager.Instance.PlayerAlliance.hasRealAllianceName(), 10));
                Assert.True(PlayerInfoScript.Instance.SaveData.PlayerData.ShowKickPopup);
                Assert.False(ChatChannelManager.Instance.IsSubscribedToFaction());
            }
            finally
            {
                if (leader != null)
                {
                    leader.EndPendingRequests();
                }
                server.Stop();
            }
        }

        [Fact]
        public void AJoinRequestSentFromTheDetailsIsApprovedByTheLeaderAndThePlayerLeavesFromTheDetails()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            SecondClient leader = null;
            try
            {
                GameHost.EnterFrontEnd();
                leader = new SecondClient(server, "leader-" + Guid.NewGuid().ToString("N"));
                string name = "By Request " + leader.PlayerId.Substring(0, 6);
                string factionId = leader.CreateFaction(new JsonObject { ["name"] = name, ["recruitment_status"] = "request_only" });
                List<object> toFaction = leader.Listen(factionId);

                // Request: the leader's client is told, and its faction chat reads the request with
                // the popup's text.
                FactionDetailsController details = OpenDetailsFromSearch(name);
                details.OnClickRequest();
                Singleton<SimplePopupController>.Instance.InputField.text = "strong and loyal";
                Singleton<SimplePopupController>.Instance.PressButton(0);
                Assert.True(GameHost.RunWall(() => AllianceManager.Instance.IsPendingApplication(factionId) && GameHost.Settled(), 10));
                Assert.True(GameHost.RunWall(() => Pushed(toFaction, ICMPMessageType.APPLY_TO_ALLIANCE_RECEIVED) != null && toFaction.Exists(m => m is Dictionary<string, object>), 10));
                Assert.Equal("strong and loyal", new ChatEntryInfo().Deserialize(toFaction.Find(m => m is Dictionary<string, object>)).Message);

                // The leader approves: the player's game is told, joins the faction and shows its home.
                leader.Call("ApproveAllianceApplication", ICMPMessageType.APPROVE_INVITE_TO_ALLIANCE_SENT, new JsonObject { ["alliance_id"] = factionId, ["user_id"] = SessionManager.Instance.PlayerID });
                Assert.True(GameHost.RunWall(() => Top<FactionHomeController>() != null && GameHost.Settled(), 10));
                Assert.Equal(factionId, AllianceManager.Instance.PlayerAlliance.ID);
                Assert.True(ChatChannelManager.Instance.IsSubscribedToFaction());

                // Leave from the faction's details: the leader's client is told.
                Top<FactionHomeController>().OpenFactionDetails();
                Assert.True(GameHost.RunWall(() => Top<FactionDetailsController>() != null && GameHost.Settled(), 10));
                Top<FactionDetailsController>().OnClickQuit();
                Singleton<SimplePopupController>.Instance.PressButton(0);
                Assert.True(GameHost.RunWall(() => !AllianceManager.Instance.PlayerAlliance.hasRealAllianceName() && GameHost.Settled(), 10));
                Assert.True(GameHost.RunWall(() => Pushed(toFaction, ICMPMessageType.REMOVE_ALLIANCE_MEMBER) != null, 10));
                Assert.False(PlayerInfoScript.Instance.SaveData.PlayerData.ShowKickPopup);
            }
            finally
            {
                if (leader != null)
                {
                    leader.EndPendingRequests();
                }
                server.Stop();
            }
        }

        [Fact]
        public void AFactionNameTakenInAnyCaseIsRefusedAndThePlayerStaysWithoutFaction()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd();
                string name = "Taken " + SessionManager.Instance.PlayerID.Substring(0, 6);
                SecondClient other = new SecondClient(server, "other-" + Guid.NewGuid().ToString("N"));
                other.CreateFaction(new JsonObject { ["name"] = name });

                BottomMenuController.Instance.OnClickAllianceMenu();
                Assert.True(GameHost.RunWall(() => Top<FactionSearchController>() != null && !ICMultiplayer.Instance.IsBlocked(), 10));
                Top<FactionSearchController>().OnClickCreate();
                Assert.True(GameHost.RunWall(() => Top<FactionEditController>() != null, 10));
                FactionEditController edit = Top<FactionEditController>();
                SetInput(edit, "Name", name.ToUpperInvariant());
                edit.OnClickConfirm();

                Assert.True(GameHost.RunWall(() => Singleton<SimplePopupController>.Instance.CurrentPopup != null && !ICMultiplayer.Instance.IsBlocked(), 10));
                Assert.Equal(LORNETIALocalization.Get("!!NAME_TAKEN_TITLE"), Singleton<SimplePopupController>.Instance.CurrentPopup.Title);
                Assert.Same(edit, Top<FactionEditController>());
                Assert.False(AllianceManager.Instance.PlayerAlliance.hasRealAllianceName());
                Assert.False(WLGlobals.CREATING_ALLIANCE);
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// In the front end with gate_faction_wars and a faction (whose running feud the feud
        /// manager loads): the Alliance tab's home (the one shown, or the tab's), whose feud tray
        /// opens the feud hub.
        /// </summary>
        private static FactionFeudController OpenTheFeudHub()
        {
            Assert.True(GameHost.RunWall(() => FactionFeudManager.Instance.curFactionFeud != null && !ICMultiplayer.Instance.IsBlocked() && GameHost.Settled(), 10));
            if (Top<FactionHomeController>() == null)
            {
                BottomMenuController.Instance.OnClickAllianceMenu();
            }
            Assert.True(GameHost.RunWall(() => Top<FactionHomeController>() != null && GameHost.Settled(), 10));
            Top<FactionHomeController>().FactionFeudTray.onClickTray();
            Assert.True(GameHost.RunWall(() => Top<FactionFeudController>() != null && GameHost.Settled(), 10));
            return Top<FactionFeudController>();
        }

        /// <summary>
        /// A second account founds a faction of the name and readies for the feud (its team is
        /// matched against a full team waiting).
        /// </summary>
        private static SecondClient ReadiedInANewFaction(GameServer.ServerHandle server, string name)
        {
            SecondClient client = new SecondClient(server, "feuder-" + Guid.NewGuid().ToString("N"));
            client.CreateFaction(new JsonObject { ["name"] = name });
            Assert.Equal(0, client.Call("JoinTeam", ICMPMessageType.JOIN_TEAM, new JsonObject())[0][1].GetValue<int>());
            return client;
        }

        /// <summary>
        /// The feud member's strike as its game sends it: it claims the opponent's first team and
        /// wins over its line-up (END_MATCH "ff"); returns its faction's score at the server.
        /// </summary>
        private static int StrikeAndWin(SecondClient striker, string opponentId)
        {
            JsonObject team = striker.Call("GetFeudState", ICMPMessageType.FF_GET_FEUD_STATE, new JsonObject())[0][2]["opponent_team"]["team_data"][opponentId][0].AsObject();
            JsonArray ids = new JsonArray(team["Characters"].AsArray().Select(c => (JsonNode)c["ID"].GetValue<string>()).ToArray());
            striker.Call("ClaimOpponent", ICMPMessageType.FF_CLAIM_OPPONENT, new JsonObject { ["opponent_id"] = opponentId, ["opponent_team_id"] = team["ID"].GetValue<string>(), ["player_team_id"] = striker.PlayerId + "_0" });
            striker.Call("EndMatch", ICMPMessageType.END_MATCH, new JsonObject { ["game_mode"] = "ff", ["win"] = true, ["stars"] = 3, ["opponent_wrestler_ids"] = ids, ["opponent_healths"] = new JsonArray(ids.Select(id => (JsonNode)0).ToArray()) });
            int scored = striker.Call("GetFeudState", ICMPMessageType.FF_GET_FEUD_STATE, new JsonObject())[0][2]["war_score"].GetValue<int>();
            Assert.True(scored > 0);
            return scored;
        }

        [Fact]
        public void AStrikeOfTheFactionMatchedAgainstThePlayersWaitingTeamShowsItsScoreOnThePlayersOpenFeudHubAndEachSidesTeamChatKeepsToItself()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                // The player readies first: its team waits on the open hub.
                GameHost.EnterFrontEnd("gate_faction_wars");
                List<string> exceptions = GameHost.LoggedExceptions();
                CreateFactionFromTheAllianceTab("Waiters " + SessionManager.Instance.PlayerID.Substring(0, 6), string.Empty);
                FactionFeudController hub = OpenTheFeudHub();
                hub.OnClickGo();
                Assert.True(GameHost.RunWall(() => FactionFeudManager.Instance.curState == FactionFeudManager.State.Searching && !ICMultiplayer.Instance.IsBlocked() && GameHost.Settled(), 10));

                // Another faction's member readies: a toast tells the player of the match. Its
                // strike on the player's team: the hub, still open, shows its name and the score
                // the server gives its faction.
                string strikers = "Strikers " + SessionManager.Instance.PlayerID.Substring(0, 6);
                SecondClient striker = ReadiedInANewFaction(server, strikers);
                Assert.True(GameHost.RunWall(() => ToastController.Instance.description.text == LORNETIALocalization.Get("!!FF_MSG_MATCH_FOUND") && GameHost.Settled(), 10), "no match found");
                hub = TeamChatAndFactionChatKeepApart(hub, striker, strikers);
                int scored = StrikeAndWin(striker, SessionManager.Instance.PlayerID);
                Assert.True(GameHost.RunWall(() => hub.brawlTile.oppFactionBrawlScore.text == scored.ToString() && GameHost.Settled(), 10), "score shown: " + hub.brawlTile.oppFactionBrawlScore.text);
                Assert.Equal(strikers, hub.brawlTile.oppFactionName.text);
                Assert.Same(hub, Top<FactionFeudController>());
                Assert.Empty(exceptions);

                // A player of another faction (another client) readies against a waiting team: it
                // found the match, and its team chat keeps to itself too.
                string waiting = "Waiting " + SessionManager.Instance.PlayerID.Substring(0, 6);
                SecondClient waiter = ReadiedInANewFaction(server, waiting);
                GameHost.EnterFrontEnd("gate_faction_wars");
                exceptions = GameHost.LoggedExceptions();
                CreateFactionFromTheAllianceTab("Finders " + SessionManager.Instance.PlayerID.Substring(0, 6), string.Empty);
                hub = OpenTheFeudHub();
                hub.OnClickGo();
                Assert.True(GameHost.RunWall(() => FactionFeudManager.Instance.curState == FactionFeudManager.State.Brawling && GameHost.Settled(), 10));
                TeamChatAndFactionChatKeepApart(hub, waiter, waiting);
                Assert.Empty(exceptions);
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// On the feud hub once the match is found: a member's message from the team chat's box
        /// shows in the team chat and not in the faction chat (nor in the rival's team chat); the
        /// faction chat still reads what a member sends there. The hub, left and opened three
        /// times more, lists the earlier messages in its team chat and takes a new one each time;
        /// returns the last hub.
        /// </summary>
        private static FactionFeudController TeamChatAndFactionChatKeepApart(FactionFeudController hub, SecondClient rival, string rivalName)
        {
            FactionChatChannel chat = (FactionChatChannel)ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION);
            List<object> atRival = rival.Listen(rivalName);
            new PubNubMessaging.Core.Pubnub(string.Empty, string.Empty, string.Empty, string.Empty, false).Publish<string>(AllianceManager.Instance.PlayerAlliance.ID, ChatFrom("other-id", "good luck"), true, null, null);
            Assert.True(GameHost.RunWall(() => chat.chatEntries.Any(e => e.Message == "good luck"), 10), "faction chat lost");
            for (int i = 0; i < 4; i++)
            {
                if (i > 0)
                {
                    hub.OnClickLeave();
                    hub = OpenTheFeudHub();
                }
                hub.OnClickShowTeamChat();
                Func<IEnumerable<string>> said = () => hub.teamChat.chatScrollerController.GetData().Select(d => ((ChatEntryData)d).chatInfo.Message);
                Assert.Equal(Enumerable.Range(0, i).Select(n => "said " + n), said());
                SetInput(hub, "TeamChat/Input", "said " + i);
                hub.teamChat.OnClickSend();
                Assert.True(GameHost.RunWall(() => said().Contains("said " + i), 10), "not in the team chat");
            }
            Assert.DoesNotContain(chat.chatEntries, e => e.Message.StartsWith("said"));
            Assert.DoesNotContain(atRival, m => m is Dictionary<string, object>);
            return hub;
        }

        [Fact]
        public void TheFeudLeaderboardsMembersTabShowsEachMembersLevel()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            JsonObject feudRow = GameServer.Blueprints.Table("FactionWars")[0];
            string prepTime = feudRow["PrepTime"].GetValue<string>();
            try
            {
                // The feud begins while the player's faction home is open (none ran before): the
                // home's feud tray, told by the feud's update, counts down to the feud's end.
                feudRow["PrepTime"] = DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss");
                GameHost.EnterFrontEnd("gate_faction_wars");
                CreateFactionFromTheAllianceTab("Climbers " + SessionManager.Instance.PlayerID.Substring(0, 6), string.Empty);
                Assert.True(GameHost.RunWall(() => !ICMultiplayer.Instance.IsBlocked() && GameHost.Settled(), 10));
                BottomMenuController.Instance.OnClickAllianceMenu();
                Assert.True(GameHost.RunWall(() => Top<FactionHomeController>() != null && !ICMultiplayer.Instance.IsBlocked() && GameHost.Settled(), 10));
                AllianceFactionFeudTrayScript tray = Top<FactionHomeController>().FactionFeudTray;
                feudRow["PrepTime"] = prepTime;
                FactionFeudManager.Instance.UnifiedUpdate(FactionFeudManager.UnifiedUpdateCallbackFlag.RefreshUI);
                Assert.True(GameHost.RunWall(() => tray.val_Timer.text.Length > 0 && GameHost.Settled(), 10), "tray: " + tray.val_Message.text);
                Assert.Equal(LORNETIALocalization.Get("!!ENDS"), tray.val_TimerInfo.text);

                // A member of the player's faction with 350 rank XP (level 3: 100 and 200 XP pass
                // levels 1 and 2) readies and wins a strike on another faction.
                SecondClient member = JoinSecondAccount(server, AllianceManager.Instance.PlayerAlliance.ID);
                GameServer.PlayerStore.ById(member.PlayerId).RankXP = 350;
                Assert.Equal(0, member.Call("JoinTeam", ICMPMessageType.JOIN_TEAM, new JsonObject())[0][1].GetValue<int>());
                SecondClient rival = ReadiedInANewFaction(server, "Fallers " + SessionManager.Instance.PlayerID.Substring(0, 6));
                StrikeAndWin(member, rival.PlayerId);

                // The hub's leaderboard (opened again after Back), its members tab: the member's row shows its level.
                FactionFeudController hub = OpenTheFeudHub();
                for (int i = 0; i < 2; i++)
                {
                    if (i > 0)
                    {
                        Top<FactionFeudLeaderboardController>().OnClickBack();
                        Assert.True(GameHost.RunWall(() => Top<FactionFeudLeaderboardController>() == null && GameHost.Settled(), 10));
                    }
                    hub.OnClickLeaderboard();
                    Assert.True(GameHost.RunWall(() => Top<FactionFeudLeaderboardController>() != null && GameHost.Settled(), 10), "the leaderboard does not open");
                }
                Top<FactionFeudLeaderboardController>().OnClickTabFactionMembers();
                FactionFeudMemberTileScript row = null;
                Assert.True(GameHost.RunWall(() => (row = Component<FactionFeudMemberTileScript>(Top<FactionFeudLeaderboardController>(), t => t.gameObject.activeInHierarchy && t.Val_MemberName.text.Length > 0)) != null && GameHost.Settled(), 10), "no member row");
                Assert.Equal(AllianceManager.Instance.GetAllianceUserData(member.PlayerId).Name, row.Val_MemberName.text);
                Assert.Equal("3", row.Val_MemberLevel.text);
            }
            finally
            {
                feudRow["PrepTime"] = prepTime;
                server.Stop();
            }
        }

        [Fact]
        public void AFeudFindsAnotherFactionsWaitingTeamWhenThePlayerReadiesAndThePlayersWonStrikeScoresAndEndsTheBrawlForBothToSee()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            SecondClient rival = null;
            try
            {
                // A rival faction's member readies first: its team waits for an opponent.
                rival = new SecondClient(server, "rival-" + Guid.NewGuid().ToString("N"));
                rival.CreateFaction(new JsonObject { ["name"] = "Rivals " + rival.PlayerId.Substring(0, 6) });
                Assert.Equal(0, rival.Call("JoinTeam", ICMPMessageType.JOIN_TEAM, new JsonObject())[0][1].GetValue<int>());

                GameHost.EnterFrontEnd("gate_faction_wars");
                List<string> exceptions = GameHost.LoggedExceptions();
                List<object> toRivals = rival.Listen("player_" + rival.PlayerId);
                // Go readies the player, whose team is matched.
                CreateFactionFromTheAllianceTab("Feuders " + SessionManager.Instance.PlayerID.Substring(0, 6), string.Empty);
                FactionFeudController feud = OpenTheFeudHub();
                feud.OnClickGo();
                Assert.True(GameHost.RunWall(() => FactionFeudManager.Instance.curState == FactionFeudManager.State.Brawling && GameHost.Settled(), 10));
                Assert.Equal("Rivals " + rival.PlayerId.Substring(0, 6), FactionFeudManager.Instance.curOpponentMatchup.factionName);
                Assert.True(GameHost.RunWall(() => Pushed(toRivals, ICMPMessageType.FEUD_MATCH_FOUND) != null, 10));

                // The player's strike: Battle, Match claims the rival's team (the one open) and
                // loads the feud battle, which the player wins over the rival's whole line-up.
                feud.OnClickBattle();
                Assert.True(GameHost.RunWall(() => Top<PVPOffensiveSSController>() != null && GameHost.Settled(), 10));
                WrestlerItem lead = Top<PVPOffensiveSSController>().GetWrestlers()[0];
                Top<PVPOffensiveSSController>().OnClickMatchMake();
                Assert.True(GameHost.RunWall(() => WPGame.HasInstance && WPGame.Instance.GetCurrentGameState() == GameState.P1Turn, 30), "no feud battle");
                // (the feud team's lead is now the player's current wrestler, as a battle's lead is)
                Assert.Equal(lead.Form.ID, PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrentWrestler().Form.ID);
                Assert.Equal(rival.PlayerId, FactionFeudManager.Instance.curOpponentMatchup.members.Single(m => m.IsClaimed(0)).ID);
                WPGame game = WPGame.Instance;
                // A team fight: the player taps the team's portrait and tags the second wrestler in
                // on the deploy popup; the one in the ring keeps animating (a frozen one stalls the
                // battle at its next move).
                BattleHudController.Instance.OnClickInactiveTeam(0);
                Assert.True(GameHost.RunWall(() => Top<DeployPopupController>() != null && GameHost.Settled(), 10), "no deploy popup");
                DeployPopupController deploy = Top<DeployPopupController>();
                deploy.charTiles[1].OnClickThis();
                deploy.OnClickDeploy();
                Assert.True(GameHost.RunWall(() => !(UIManager.Instance.TopScreen() is DeployPopupController) && game.currentPlayerIndex == 1 && game.GetCurrentGameState() == GameState.P1Turn && GameHost.Settled(), 10), "no tag-in, state " + game.GetCurrentGameState());
                Assert.Same(game.UserPlayers[1], game.Players[0]);
                Assert.False(GameHost.RunUntil(() => !WrestlerFightController.Instance.Wrestlers[0].animator.isActiveAndEnabled, 60), "the wrestler in the ring froze");
                GameHost.WearDownTheOpponentsAndPlayTheFinisher(game);
                PostMatchController results = null;
                Assert.True(GameHost.RunWall(() => (results = UnityEngine.Object.FindObjectOfType<PostMatchController>()) != null && results.PostMatchOpen, 30), "no results, state " + game.GetCurrentGameState());

                // EndMatch scored the strike by the feud's scoring rows: its damage and its defeat
                // of the rival's line-up (20 an opponent, 30 for 3 stars). The exit returns to the
                // feud hub, whose player ends the brawl (no rival fighter left) and shows the
                // score; its info shows the scoring rows.
                results.OnClickExitFactionFeud();
                Assert.True(GameHost.RunWall(() => Top<FactionFeudController>() != null && Pushed(toRivals, ICMPMessageType.FF_END_BRAWL_BROADCAST) != null && GameHost.Settled() && Top<FactionFeudController>().brawlTile.allyFactionBrawlScore.text != "0", 30), "no feud hub, brawl not ended");
                // (the hub redraws its score from the refreshed feud a few frames after the broadcast)
                int shown = int.Parse(Top<FactionFeudController>().brawlTile.allyFactionBrawlScore.text);
                Assert.True(shown > game.OpponentPlayers.Length * 20 + 30, "no damage scored: " + shown);
                Assert.Equal(shown, FactionFeudManager.Instance.curAllianceMatchup.GetMemberByID(SessionManager.Instance.PlayerID).warScore);
                FactionFeudController hub = Top<FactionFeudController>();
                hub.brawlTile.OnClickInfo();
                Assert.True(GameHost.RunWall(() => Top<FactionFeudBrawlHelpScript>() != null, 10));
                FactionFeudBrawlHelpScript help = Top<FactionFeudBrawlHelpScript>();
                IEnumerable<FactionFeudScoringData> rows = FactionFeudScoringDataManager.Instance.getDataForScoringId(FactionFeudManager.Instance.curFactionFeud.scoringID).Where(r => r.Parameter != "FW_DefeatOpponent");
                Assert.Equal(rows.Select(r => "+ " + r.OutValue), new[] { help.ScoreAmt1Text, help.ScoreAmt2Text, help.ScoreAmt3Text, help.ScoreAmt4Text, help.ScoreAmt5Text, help.ScoreAmt6Text }.Select(t => t.text));
                GameHost.CloseThroughTheFrame(help);
                Assert.Same(hub, UIManager.Instance.TopScreen());
                // The brawl, drawn again on the hub's return, keeps one row a pair of members.
                Assert.True(GameHost.RunWall(() => GameHost.Settled(), 10));
                Assert.Equal(Math.Min(FactionFeudManager.Instance.curAllianceMatchup.members.Length, FactionFeudManager.Instance.curOpponentMatchup.members.Length), hub.brawlTile.feudTileListParent.childCount);
                JsonNode seenByRival = rival.Call("GetFeudState", ICMPMessageType.FF_GET_FEUD_STATE, new JsonObject())[0][2];
                Assert.Equal(shown, seenByRival["opponent_team"]["faction_score"].GetValue<int>());
                Assert.False(seenByRival["current_team"]["is_active"].GetValue<bool>());
                Assert.Empty(exceptions);
            }
            finally
            {
                if (rival != null)
                {
                    rival.EndPendingRequests();
                }
                server.Stop();
            }
        }

        /// <summary>
        /// A chat message of another player, as its game publishes it.
        /// </summary>
        private static object ChatFrom(string playerId, string text)
        {
            ChatEntryInfo entry = new ChatEntryInfo();
            entry.UDID = playerId;
            entry.UserName = "other";
            entry.Message = text;
            return MiniJSON.Json.Deserialize(entry.Serialize());
        }

        [Fact]
        public void FactionAndGlobalChatMessagesPassBetweenTwoPlayersWithProfanityMasked()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            PubNubMessaging.Core.Pubnub otherClient = null;
            try
            {
                GameHost.EnterFrontEnd();
                CreateFactionFromTheAllianceTab("Chatters " + SessionManager.Instance.PlayerID.Substring(0, 6), string.Empty);
                string factionId = AllianceManager.Instance.PlayerAlliance.ID;
                ChatChannel global = ChatChannelManager.Instance.GetChannel(ChatChannelType.GLOBAL);
                Assert.True(GameHost.RunWall(() => !string.IsNullOrEmpty(global.channelName), 10));

                // Another member's client listens on the faction's and the global channel.
                otherClient = new PubNubMessaging.Core.Pubnub(string.Empty, string.Empty, string.Empty, string.Empty, false);
                List<object> inFaction = GameHost.Listen(otherClient, factionId);
                List<object> inGlobal = GameHost.Listen(otherClient, global.channelName);

                // The Alliance tab now opens the faction's home, whose chat box sends to the faction.
                BottomMenuController.Instance.OnClickAllianceMenu();
                Assert.True(GameHost.RunWall(() => Top<FactionHomeController>() != null, 10));
                FactionHomeController home = Top<FactionHomeController>();
                SetInput(home, "ChatInput", "  good fight, BADWORDS  ");
                home.OnClickSend();

                FactionChatChannel channel = (FactionChatChannel)ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION);
                Assert.True(GameHost.RunWall(() => inFaction.Count > 0 && channel.chatEntries.Count > 0, 10));
                ChatEntryInfo entry = new ChatEntryInfo().Deserialize(Assert.Single(inFaction));
                Assert.Equal("good fight, ********", entry.Message);
                Assert.Equal(SessionManager.Instance.PlayerID, entry.UDID);
                Assert.Equal(factionId, entry.AllianceId);
                Assert.Equal("good fight, ********", Assert.Single(channel.chatEntries).Message);

                // The other player's faction message shows in the player's faction chat.
                otherClient.Publish<string>(factionId, ChatFrom("other-id", "see you in the ring"), true, null, null);
                Assert.True(GameHost.RunWall(() => channel.chatEntries.Count == 2, 10));
                Assert.Equal("see you in the ring", channel.chatEntries.Last.Value.Message);
                // Two senders' lines tapped one after the other: the menu on top is the second's,
                // whose Block blocks its sender.
                otherClient.Publish<string>(factionId, ChatFrom("third-id", "me too"), true, null, null);
                FactionMessageTileController first = null, second = null;
                Assert.True(GameHost.RunWall(() => (first = Component<FactionMessageTileController>(home, t => t.data != null && t.data.UDID == "other-id")) != null
                    && (second = Component<FactionMessageTileController>(home, t => t.data != null && t.data.UDID == "third-id")) != null && GameHost.Settled(), 10));
                first.OnClickChatMessage();
                second.OnClickChatMessage();
                Singleton<SimplePopupController>.Instance.PressButton(0);
                Assert.True(PlayerInfoScript.Instance.SaveData.PlayerData.IsUserBlocked("third-id"));
                Assert.False(PlayerInfoScript.Instance.SaveData.PlayerData.IsUserBlocked("other-id"));
                Assert.True(GameHost.RunWall(() => Singleton<SimplePopupController>.Instance.CurrentPopup.Body == LORNETIALocalization.Get("!!USER_BLOCK_ONBLOCKED_MESSAGE"), 5), "blocked notice");
                Singleton<SimplePopupController>.Instance.PressButton(0);
                Singleton<SimplePopupController>.Instance.OnClickClose();
                Assert.False(Singleton<SimplePopupController>.Instance.IsActive);

                // Global chat: the chat screen's box sends to the global channel, and the other
                // player's global message shows on the screen.
                BottomMenuController.Instance.ShowChatMenu();
                Assert.True(GameHost.RunWall(() => Top<ChatStackController>() != null && WLUIChatController.Instance != null && WLUIChatController.Instance.curTab == BottomMenuController.ChatTab.Global, 10));
                WLUIChatController.Instance.ChatInput.text = "hello world";
                WLUIChatController.Instance.SubmitGlobalChatEntry();
                Assert.True(GameHost.RunWall(() => inGlobal.Count > 0, 10));
                Assert.Equal("hello world", new ChatEntryInfo().Deserialize(Assert.Single(inGlobal)).Message);
                otherClient.Publish<string>(global.channelName, ChatFrom("other-id", "anyone up for a match"), true, null, null);
                Assert.True(GameHost.RunWall(() => Component<WLUIChatEntryItem>(Top<ChatStackController>(), t => t.ChatEntry != null && t.ChatEntry.Message == "anyone up for a match") != null, 10));

                // An unblock while the chat's faction tab is shown keeps the faction's lines there.
                Func<string, bool> shown = text => Component<WLUIChatEntryItem>(Top<ChatStackController>(), t => t.ChatEntry != null && t.ChatEntry.Message == text) != null;
                WLUIChatController.Instance.SwitchTabToAlliance();
                Assert.True(GameHost.RunWall(() => WLUIChatController.Instance.curTab == BottomMenuController.ChatTab.Alliance && shown("me too") && !shown("anyone up for a match"), 10));
                PlayerInfoScript.Instance.SaveData.PlayerData.UnblockUser("third-id");
                GameHost.RunWall(() => false, 1);
                Assert.True(shown("me too") && !shown("anyone up for a match"));
            }
            finally
            {
                if (otherClient != null)
                {
                    otherClient.EndPendingRequests();
                }
                server.Stop();
            }
        }

        [Fact]
        public void AMembersHealRequestHelpedFromTheChatsFactionTabTakesAPipAndLiftsTheInjury()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            SecondClient member = null;
            try
            {
                GameHost.EnterFrontEnd();
                CreateFactionFromTheAllianceTab("Healers " + SessionManager.Instance.PlayerID.Substring(0, 6), string.Empty);
                member = JoinSecondAccount(server, AllianceManager.Instance.PlayerAlliance.ID);
                List<object> toMember = member.Listen("player_" + member.PlayerId);
                BottomMenuController.Instance.ShowChatMenu();
                Assert.True(GameHost.RunWall(() => Top<ChatStackController>() != null && WLUIChatController.Instance != null && WLUIChatController.Instance.curTab == BottomMenuController.ChatTab.Global && GameHost.Settled(), 10));

                // The member's wrestler is injured and the member asks its faction for help: the
                // request shows in the chat's faction tab (once the chat's setup has read the
                // player's help pips, Help spends one).
                JsonObject injured = GameServer.PlayerStore.ById(member.PlayerId).Wrestlers[0];
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                injured["CurrentHP"] = 0;
                injured["HPInjuredTime"] = now;
                member.Call("SendHealRequest", ICMPMessageType.HEAL_REQUEST_SENT, new JsonObject { ["wrestler_id"] = injured["ID"].DeepClone(), ["time_submission"] = now, ["time_of_recovery"] = now + 3600 });
                WLUIChatController.Instance.SwitchTabToAlliance();
                WLUIChatEntryItem help = null;
                Assert.True(GameHost.RunWall(() => (help = Component<WLUIChatEntryItem>(Top<ChatStackController>(), t => t.ChatEntry is AllianceHelpChat)) != null && PlayerInfoScript.Instance.SaveData.PlayerData.PIPCount > 0 && GameHost.Settled(), 10));

                // Help: the button turns off and the player holds one pip less; the member is
                // told, and its client reads its wrestler no longer injured.
                int pips = PlayerInfoScript.Instance.SaveData.PlayerData.PIPCount;
                help.AllianceHelpButton.onClick.Invoke();
                Assert.True(GameHost.RunWall(() => !help.AllianceHelpButton.enabled && !ICMultiplayer.Instance.IsBlocked() && GameHost.Settled(), 10));
                Assert.Equal(pips - 1, PlayerInfoScript.Instance.SaveData.PlayerData.PIPCount);
                List<object> told = null;
                Assert.True(GameHost.RunWall(() => (told = Pushed(toMember, ICMPMessageType.GET_ACCEPT_HEAL)) != null, 10));
                Assert.Equal(0L, ((Dictionary<string, object>)told[3])["HPInjuredTime"]);
            }
            finally
            {
                if (member != null)
                {
                    member.EndPendingRequests();
                }
                server.Stop();
            }
        }

        [Fact]
        public void PromotionAndDemotionMoveOneRoleAndStopAtTheTopAndBottomRoles()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd();
                CreateFactionFromTheAllianceTab("Ranks " + SessionManager.Instance.PlayerID.Substring(0, 6), string.Empty);
                SecondClient member = JoinSecondAccount(server, AllianceManager.Instance.PlayerAlliance.ID);
                AllianceUserData recruit = AllianceManager.Instance.GetAllianceUserData(member.PlayerId);
                Assert.Equal(AllianceUserData.RoleToRank("Recruit"), recruit.Rank);

                // Ranks without gate_faction_v2 (numbered up to the leader's 5): the leader promotes
                // the recruit one rank and demotes it back, as the member's profile screen does.
                Assert.False(UIManager.Instance.DevFactionV2_Active);
                AllianceManager.Instance.PromoteUser(member.PlayerId, recruit.Name);
                Assert.True(GameHost.RunWall(() => recruit.Rank != AllianceUserData.RoleToRank("Recruit") && !ICMultiplayer.Instance.IsBlocked(), 10));
                Assert.Equal(AllianceUserData.RoleToRank("Enforcer"), recruit.Rank);
                Assert.Equal("Enforcer", recruit.Role);
                AllianceManager.Instance.DemoteUser(member.PlayerId);
                Assert.True(GameHost.RunWall(() => recruit.Rank != AllianceUserData.RoleToRank("Enforcer") && !ICMultiplayer.Instance.IsBlocked(), 10));
                Assert.Equal(AllianceUserData.RoleToRank("Recruit"), recruit.Rank);
                Assert.Equal("Recruit", recruit.Role);

                // Roles of the permission table (gate_faction_v2; a promotion one role up is the
                // profile's Promote, tested with the screen).
                Assert.Equal("Leader", AllianceUserData.GetPromotedRole(new AllianceUserData("a", "1", "Leader")));
                Assert.Equal("Recruit", AllianceUserData.GetDemotedRole(new AllianceUserData("a", "1", "Enforcer")));
                Assert.Equal("Request", AllianceUserData.GetDemotedRole(new AllianceUserData("a", "1", "Request")));
                // A role the table doesn't know counts as the lowest one.
                Assert.Equal("Request", DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetTargetRole("Emperor", 1).ID);
                Assert.Equal("Leader", DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetHighestRole());
                Assert.Equal("Request", DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetLowestRole());
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void AViewerActsOnOtherMembersOfItsOwnFactionWithTheRightsOfItsOwnRole()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.StartGame();
                string me = PlayerInfoScript.Instance.SaveData.PlayerData.ID;
                AllianceUserData officer = new AllianceUserData("me", me, "Officer");
                AllianceUserData recruit = new AllianceUserData("other", "other-id", "Recruit");
                AllianceManager.Instance.AddAllianceUserData(officer);
                AllianceManager.Instance.AddAllianceUserData(recruit);
                AllianceData mine = new AllianceData("Mine");
                mine.MemberIds.Add(me);
                mine.MemberIds.Add(recruit.Id);
                AllianceData theirs = new AllianceData("Theirs");
                theirs.MemberIds.Add(recruit.Id);

                FactionPermissionData rights = FactionPermissionsDataManager.GetFactionPermission(recruit, mine);
                Assert.Equal("Officer", rights.ID);
                Assert.True(rights.MemberKick);
                Assert.False(rights.EditFactionDetails);
                // None over oneself, and none in a faction the viewer is not in.
                Assert.Null(FactionPermissionsDataManager.GetFactionPermission(officer, mine));
                Assert.Null(FactionPermissionsDataManager.GetFactionPermission(recruit, theirs));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void TheProfanityFilterMasksAListedPhraseInAnySpacingAndTellsWhetherTextHoldsAListedWord()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.StartGame();
                ProfanityFilterDataManager filter = ProfanityFilterDataManager.Instance;
                // (a listed word inside a word, in any case, is masked on the chat's way)
                Assert.Equal("are *********** here", filter.ReplaceProfanity("are worse  word here"));
                Assert.True(filter.ContainsProfanity("so BADWORD"));
                Assert.False(filter.ContainsProfanity("a bad word, but not listed"));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}


