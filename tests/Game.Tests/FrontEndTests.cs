using System;
using System.Collections.Generic;
using System.IO;
using MisaFen;
using UnityEngine.Internal;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The front end: UIManager's screen stack as FrontEndScene drives it (main menu root, bottom
    /// menu tabs, back), the menu routes, and the rules they rest on.
    /// </summary>
    public class FrontEndTests : IDisposable
    {
        private readonly GameServer.ServerHandle mServer = GameHost.StartServer();

        public void Dispose()
        {
            mServer.Stop();
        }

        private static string State()
        {
            return "top " + TopName() + ", queue " + UIManager.Instance.QueueCount + ", busy " + UIManager.Instance.isScreenBusy + ", lock " + InputLock.mLockInputCount
                + ", stack " + string.Join(",", UIManager.Instance.ScreenList.ConvertAll(x => x.m_PrefabShortName));
        }

        private static string TopName()
        {
            UIScreen top = UIManager.Instance.TopScreen();
            return top == null ? null : top.m_PrefabShortName;
        }

        [Fact]
        public void FrontEndShowsTheMainMenuAndABottomTabOpensItsScreen()
        {
            // the start command's run with the game's tutorial skip gate
            GameHost.EnterFrontEnd();

            // the main menu root is the bottom of the stack (notices such as the daily reward may sit on it)
            Assert.IsType<MainMenuStackRoot>(UIManager.Instance.ScreenList[UIManager.Instance.ScreenCount - 1]);
            Assert.Equal(MenuType.Main, BottomMenuController.Instance.ActivatedMenu);
            // the top menu shows the player's level, and the coins and gems the tutorial skip gives
            // (StartSkipAllTutorial sets 3000 and 200), the coins with the first day's reward (500)
            // that the front end's daily reward credits; the skip gives the second superstar the Xp
            // of level 7
            Assert.Equal(PlayerInfoScript.Instance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel.ToString(), TopMenuController.Instance.PlayerLevel.text);
            GameServer.Player me = GameServer.PlayerStore.ById(SessionManager.Instance.PlayerID);
            foreach ((string currency, int amount) in new[] { ("SoftCurrency", 3000 + 500), ("HardCurrency", 200) })
            {
                Assert.Equal(UnityUtils.FormatTruncateLargeNum(amount), TopMenuController.Instance.transform.Find(currency).GetComponent<TMPro.LORNETIATextMeshProUGUI>().text);
            }
            WrestlerItem second = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Find(w => w.Form.ID == MiscParams.FtueCharacter2);
            Assert.Equal(DataManager<JaegerLevelDataManager, JaegerLevelData>.Instance.GetXPToReachLevel(7), (int)second.Xp);
            // the Gacha tab's badge counts the player's gacha tokens
            int tokens = PlayerInfoScript.Instance.SaveData.ResourcesData.GetActiveGachaTokenCount();
            Assert.True(tokens > 0);
            Assert.Equal(tokens.ToString(), BottomMenuController.Instance.transform.Find("GachaStack").GetComponentInChildren<StackBubbleController>().stackCounter.text);

            // two unread mails: once the inbox is fetched the mail button shows 2, one read leaves 1
            foreach (string id in new[] { "m1", "m2" })
            {
                me.Mail.Add(new System.Text.Json.Nodes.JsonObject { ["id"] = id, ["category"] = "Inbox", ["subject"] = "Hi", ["read"] = false });
            }
            bool fetched = false;
            MailManager.Instance.FetchMailbox("Inbox", (ok, data) => fetched = ok).Execute();
            Assert.True(GameHost.RunWall(() => fetched), "inbox");
            SidebarButton mail = MainMenuController.Instance.mailButton;
            Assert.True(mail.stackObject.activeSelf);
            Assert.Equal("2", mail.stackCount.text);
            MailManager.Instance.ReadMail(MailManager.Instance.GetMailBox("Inbox").List[0]);
            Assert.Equal("1", mail.stackCount.text);

            Assert.True(BottomMenuController.Instance.OnClickButton(MenuType.More));
            Assert.True(GameHost.RunWall(() => TopName() == "frontEnd_more_menu" && GameHost.Settled(), 20), State());
            Assert.NotNull(UIManager.Instance.GetScreen<MoreMenuController>());

            // More -> Blocked users: its screen shows the main menu's Blocked_Users panel, which lists
            // the blocked players; a row's prompt unblocks its player and the row goes
            WPPlayerData player = PlayerInfoScript.Instance.SaveData.PlayerData;
            player.BlockUser("blocked-udid", "Rude Guy");
            UIManager.Instance.GetScreen<MoreMenuController>().OnBlockedUsersClicked();
            Assert.True(GameHost.RunWall(() => TopName() == "frontEnd_blocked_user" && GameHost.Settled(), 20), State());
            UnityEngine.Transform list = BottomMenuController.Instance.GetMenuBase(MenuType.Blocked_Users).GetComponent<BlockedUserListController>().ScrollView;
            WLUIBlockedUserItem row = Assert.Single(list.GetComponentsInChildren<WLUIBlockedUserItem>());
            Assert.Equal("Rude Guy", row.Name.text);
            row.OnClicked();
            Assert.True(GameHost.RunWall(() => Singleton<SimplePopupController>.Instance.CurrentPopup != null, 5), "unblock prompt");
            Singleton<SimplePopupController>.Instance.OnClickYes();
            Assert.True(GameHost.RunWall(() => list.GetComponentsInChildren<WLUIBlockedUserItem>().Length == 0, 5), "row stays");
            Assert.False(player.IsUserBlocked("blocked-udid"));

            // a toast stopped while it shows does not swallow the next toast of its kind
            string firstToast = LORNETIALocalization.Get("!!FACTION_JOIN_REQUEST_RECEIVED"), nextToast = LORNETIALocalization.Get("!!FF_MSG_MATCH_FOUND");
            ToastController.ShowSimpleText("!!FACTION_JOIN_REQUEST_RECEIVED");
            Assert.True(GameHost.RunWall(() => ToastController.Instance.description.text == firstToast, 10), "no toast");
            ToastController.Instance.Stop("SimpleText");
            ToastController.ShowSimpleText("!!FF_MSG_MATCH_FOUND");
            Assert.True(GameHost.RunWall(() => ToastController.Instance.description.text == nextToast, 10), "toast after a stop not shown");

            // every chapter map seen (as each map's screen marks it); clearing chapter A's last quest
            // unlocks chapter B, then the one unseen map: the Battle tab's campaign button shows "!"
            PVEStackCountManager unseen = Singleton<PVEStackCountManager>.Instance;
            foreach (string league in new[] { "League_Book_1_A", "League_Book_1_B", "League_Book_1_C" })
            {
                unseen.RemoveSeenMap("Book_1", league, 0);
                Assert.False(unseen.GetIsUnseen("Book_1", league, 0), league);
            }
            PlayerInfoScript.Instance.SaveData.PVEProgressionData.AddQuestToCompList(0, DataManager<QuestDataManager, QuestData>.Instance.GetData("Q_Book_1_A_005"), 3);
            Assert.True(BottomMenuController.Instance.OnClickButton(MenuType.FightModal), "battle tab");
            FightModeSelectController_R3 hub = GameHost.Top<FightModeSelectController_R3>();
            Assert.True(hub.StackSpawners[0].gameObject.activeSelf, "campaign badge hidden");
            Assert.Equal("!", hub.StackSpawners[0].GetComponentInChildren<StackBubbleController>().stackCounter.text);
        }

        [Fact]
        public void TheLanguageScreensOKWithTheCurrentLanguageClosesItWithoutAsking()
        {
            GameHost.EnterFrontEnd();
            UIManager.Instance.QueuePush("frontEnd_more_menu");
            Assert.True(GameHost.RunWall(() => TopName() == "frontEnd_more_menu" && GameHost.Settled(), 20), State());
            UIManager.Instance.GetScreen<MoreMenuController>().OnLanguageButtonClicked();
            Assert.True(GameHost.RunWall(() => TopName() == "frontEnd_switchLanguage" && GameHost.Settled(), 20), State());
            SwitchLanguageScreen screen = UIManager.Instance.GetScreen<SwitchLanguageScreen>();
            // its title in English from the shipped text table
            Assert.Equal("Change Language", screen.GetComponentInChildren<PopupFrameController>().titleBarText.text);
            screen.OnClickOK();
            Assert.Null(Singleton<SimplePopupController>.Instance.CurrentPopup);
            Assert.True(GameHost.RunWall(() => TopName() == "frontEnd_more_menu" && GameHost.Settled(), 20), State());
        }

        [Fact]
        public void ScreenStackPushesPopsAndPopsToAScreenType()
        {
            GameHost.EnterFrontEnd();
            UIManager ui = UIManager.Instance;
            // a type that is not on the stack pops nothing
            Assert.Null(ui.QueuePop(typeof(PowerOptionsScreen)));
            Assert.Equal(0, ui.QueueCount);
            // nor does a type that is cached (warmed up) but not shown
            ui.WarmupScreen("frontEnd_credits");
            Assert.Null(ui.QueuePop(typeof(CreditsScreen)));
            ui.QueuePopToScreen<CreditsScreen>();
            Assert.Equal(0, ui.QueueCount);

            ui.QueuePush("frontEnd_more_menu");
            Assert.True(GameHost.RunWall(() => TopName() == "frontEnd_more_menu" && GameHost.Settled(), 20), State());
            ui.QueuePush("frontEnd_powerOptions");
            Assert.True(GameHost.RunWall(() => TopName() == "frontEnd_powerOptions" && GameHost.Settled(), 20), State());
            Assert.Same(ui.TopScreen(), ui.GetScreen<PowerOptionsScreen>());
            Assert.Equal("frontEnd_more_menu", ui.UnderTopScreen().m_PrefabShortName);

            // the device back key closes the newest screen only
            BackButtonManager.Instance.OnBackPressed();
            Assert.True(GameHost.RunWall(() => TopName() == "frontEnd_more_menu" && GameHost.Settled(), 20), State());
            Assert.Null(ui.GetScreen<PowerOptionsScreen>());

            ui.QueuePush("frontEnd_powerOptions");
            Assert.True(GameHost.RunWall(() => TopName() == "frontEnd_powerOptions" && GameHost.Settled(), 20), State());
            ui.QueuePopToScreen<MainMenuStackRoot>();
            Assert.True(GameHost.RunWall(() => GameHost.Settled() && ui.TopScreen() is MainMenuStackRoot, 20), State());
            Assert.Equal(1, ui.ScreenCount);
            Assert.Empty(ui.frontEndScreenStack);
            Assert.Null(ui.GetScreen<MoreMenuController>());
        }

        [Fact]
        public void AMenuTransitionFollowsItsLinkIntoTheScreen()
        {
            GameHost.EnterFrontEnd();
            DeepLinkManager.Instance.StartMenuTransition(MenuType.Roster, true);
            Assert.True(GameHost.RunWall(() => UIManager.Instance.GetScreen("frontEnd_roster_default") != null && GameHost.Settled(), 20), State());
            Assert.Null(DeepLinkManager.CachedTargetURI);

            // the main menu's sidebar link (db_SidebarLinks) opens the gacha screen
            UIManager.Instance.QueuePopToScreen<MainMenuStackRoot>();
            Assert.True(GameHost.RunWall(GameHost.Settled), State());
            SidebarLinkButtonScript link = Assert.Single(MainMenuController.Instance.GetComponentsInChildren<SidebarLinkButtonScript>(), l => l.SidebarLinkBtn.data.ID == "Sidebar_Gacha");
            link.SidebarLinkBtn.button.onClick.Invoke();
            Assert.True(GameHost.RunWall(() => TopName() == "frontEnd_gacha_main" && GameHost.Settled(), 20), State());

            // links naming what is not loaded fall back (an unknown league to mode select, an
            // unknown missions tab to the missions screen), and a ranked event's toast link opens
            // its event
            List<string> exceptions = GameHost.LoggedExceptions();
            void Follow(string target)
            {
                UIManager.Instance.QueuePopToScreen<MainMenuStackRoot>();
                Assert.True(GameHost.RunWall(GameHost.Settled), State());
                DeepLinkManager.Instance.HandleOnDeepLinkRequested(new Uri("whiplash://dat.Action." + target), true);
            }
            Follow("quests/league=NoSuchLeague");
            GameHost.Top<ModeSelectPVEController>();
            Follow("missions/NoSuchTab");
            GameHost.Top<MissionMainController>();
            Follow("rbe/RBE_Event_1");
            Assert.Equal("RBE_Event_1", GameHost.Top<RBEEventDetailsController>().SelectedEvent.ID);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void FirstBackstageTutorialStartsInTheFrontEndAndATapAdvancesIt()
        {
            // a new player back from the first tutorial fight: the game goes from the battle to the
            // front end through SceneFlowManager
            GameHost.EnterFrontEnd();
            DataManager<TutorialDataManager, TutorialState>.Instance.ResetBlockCompletion();
            DataManager<TutorialDataManager, TutorialState>.Instance.ForceCompleteBlock("Fight1");
            bool loaded = false;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => loaded |= scene.name == "FrontEndScene";
            SceneFlowManager.Instance.LoadFrontEndScene();
            Assert.True(GameHost.RunWall(() => loaded && MainMenuController.HasInstance && !LoadingScreenController.HasInstance, 30), State());

            Assert.True(GameHost.RunWall(() => TutorialController.GetActiveState() != null, 10), "no tutorial: " + State());
            TutorialState state = TutorialController.GetActiveState();
            Assert.Equal("Backstage1", state.Block);
            string expected = LORNETIALocalization.Get(state.Text);
            TutorialPanel panel = TutorialController.Instance.TutPanel;
            Assert.True(GameHost.RunWall(() => panel.IsReady && Array.Exists(panel.GetComponentsInChildren<TMPro.LORNETIATextMeshProUGUI>(), t => t.text == expected), 5), "tutorial popup does not show " + expected);

            panel.OnClickFullScreenCollider();
            Assert.True(GameHost.RunWall(() => TutorialController.GetActiveState() != state, 5));
            Assert.Equal(state.Index + 1, TutorialController.GetActiveState().Index);
            Assert.True(state.Completed);
        }

        [Fact]
        public void GatedScreenPathsOverrideTheDefaultWhileTheirGateIsOn()
        {
            GameHost.Reset();
            // a screen list as prefabs_ui.json writes it: the last active gate wins; a gate written
            // before the screen's name is not taken
            string dir = Path.Combine(UnityEngine.Application.persistentDataPath, "Prefabs");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "gated_ui.json"), @"[
                { ""screen_a"": ""Prefabs/UI/frontEnd_more_menu"", ""gate"": [ { ""test_gate_1"": ""Prefabs/UI/frontEnd_powerOptions"" }, { ""test_gate_2"": ""Prefabs/UI/frontEnd_main_menu_root"" } ] },
                { ""gate"": [ { ""test_gate_1"": ""Prefabs/UI/frontEnd_powerOptions"" } ], ""screen_b"": ""Prefabs/UI/frontEnd_more_menu"" }
            ]");
            GameSegmentationManager gates = GameSegmentationManager.Instance;
            string[] before = gates.FeatureGates;
            try
            {
                UIPrefabs.Initialize(new[] { "Prefabs/gated_ui.json" });
                UIPrefabs.UpdatePathsByGates();
                Assert.IsType<MoreMenuController>(UIPrefabs.GetPrefabComponent<UIScreen>("screen_a"));

                gates.SetFeatureGates(new[] { "test_gate_1" }, true);
                UIPrefabs.Initialize(new[] { "Prefabs/gated_ui.json" });
                UIPrefabs.UpdatePathsByGates();
                Assert.IsType<PowerOptionsScreen>(UIPrefabs.GetPrefabComponent<UIScreen>("screen_a"));
                Assert.IsType<MoreMenuController>(UIPrefabs.GetPrefabComponent<UIScreen>("screen_b"));

                gates.SetFeatureGates(new[] { "test_gate_2", "test_gate_1" }, true);
                UIPrefabs.Initialize(new[] { "Prefabs/gated_ui.json" });
                UIPrefabs.UpdatePathsByGates();
                Assert.IsType<MainMenuStackRoot>(UIPrefabs.GetPrefabComponent<UIScreen>("screen_a"));
            }
            finally
            {
                gates.SetFeatureGates(before, false);
                UIPrefabs.Reset();
            }
        }

        [Fact]
        public void TheMainMenusCarouselShowsATileForEachRunningEventAndATapOpensIt()
        {
            GameHost.EnterFrontEnd();
            List<string> exceptions = GameHost.LoggedExceptions();
            LiveEventAdvertisementTileScript Tile(Func<LimitedTimeEventItem, bool> which)
            {
                return Array.Find(MainMenuController.Instance.mAdvertisementNodeRoot.GetComponentsInChildren<LiveEventAdvertisementTileScript>(), t => which(t.Event));
            }
            void ShowsNameAndTimeLeft(LiveEventAdvertisementTileScript tile, string name)
            {
                Assert.Equal(LORNETIALocalization.Get(name), tile.nameText.text);
                Assert.Matches(@"^\d+d \d+h$", tile.timerText.text);
            }
            // from the start: the event carousel's Book 1, the premium gacha (limited-time: its
            // timer shown) and the server's PVP tournament
            Assert.True(GameHost.RunWall(() => Tile(e => e.PvPTournament != null) != null, 20), "tournament tile");
            ShowsNameAndTimeLeft(Tile(e => e.EventCarousel != null && e.EventCarousel.ID == "Carousel_Book_1"), "!!BOOK_BOOK_1");
            ShowsNameAndTimeLeft(Tile(e => e.PvPTournament != null), "!!PVP_TOURNAMENT");
            ShowsNameAndTimeLeft(Tile(e => e.Gacha != null), "!!GACHA_PREMIUM");

            // a tap on the gacha event's tile opens its gacha screen, on Book 1's the campaign on
            // Book 1, on the tournament's the PVP hub
            Tile(e => e.Gacha != null).OnClickTile();
            Assert.Equal("GE_Premium", GameHost.Top<GachaDetailController>().GetSelectedGacha().Event.ID);
            UIManager.Instance.QueuePopToScreen<MainMenuStackRoot>();
            Assert.True(GameHost.RunWall(GameHost.Settled), State());
            Tile(e => e.EventCarousel != null && e.EventCarousel.ID == "Carousel_Book_1").OnClickTile();
            Assert.Equal("Book_1", GameHost.Top<ModeSelectPVEController>().FocusLeague.BookID);
            UIManager.Instance.QueuePopToScreen<MainMenuStackRoot>();
            Assert.True(GameHost.RunWall(GameHost.Settled), State());
            Tile(e => e.PvPTournament != null).OnClickTile();
            GameHost.Top<PVPHubPanel>();
            Assert.Empty(exceptions);
        }
    }
}
