using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MisaFen;
using UnityEngine.Internal;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The front end: UIManager's screen stack as FrontEndScene drives it (main menu root, bottom
    /// menu tabs, back), the menu routes, and the rules they rest on.
    /// </summary>
    public class FrontEndTests
    {
        /// <summary>Runs frames until the condition holds or the wall-clock time is up (the server answers in real time).</summary>
        private static bool RunUntil(Func<bool> condition, double seconds = 20)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
            {
                Player.RunFrame();
                Thread.Sleep(1);
            }
            return condition();
        }

        private static bool Settled()
        {
            return UIManager.Instance.QueueCount == 0 && !UIManager.Instance.isScreenBusy && !InputLock.IsLocked();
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

        /// <summary>
        /// A veteran player (tutorials done) logged in against the in-process server (in place of
        /// ConnectScene's sign-in), then on to the front end as the game goes there (SceneFlowManager
        /// through the loading screen).
        /// </summary>
        private static GameServer.ServerHandle EnterFrontEnd(Action beforeFrontEnd = null, bool veteran = true)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            GameServer.ServerHandle server = GameServer.Server.Start(port);
            Environment.SetEnvironmentVariable(SessionManager.SERVER_PORT_ENV, port.ToString());
            GameHost.Reset();
            // statics a fresh process starts with
            MainMenuController.IsMainInitDone = false;
            InputLock.mLockInputCount = 0;
            // ConnectScene holds the EventSystem that UIManager.Init (run by the data load) needs
            new UnityEngine.GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            SessionManager.Instance.Login("front-end-" + Guid.NewGuid().ToString("N"), string.Empty, string.Empty, string.Empty);
            Assert.True(RunUntil(() => SessionManager.Instance.IsReady() || SessionManager.Instance.UserLoginFailed), "session not ready");
            Assert.True(SessionManager.Instance.IsReady(), "login failed");
            if (veteran)
            {
                DataManager<TutorialDataManager, TutorialState>.Instance.DebugCompleteAllTutorials(false);
            }
            if (beforeFrontEnd != null)
            {
                beforeFrontEnd();
            }
            SceneFlowManager.Instance.LoadFrontEndScene();
            // the notices (e.g. the daily reward) are queued once the loading screen has gone
            Assert.True(RunUntil(() => MainMenuController.HasInstance && MainMenuController.IsMainInitDone && !LoadingScreenController.HasInstance), "main menu not set up: init " + MainMenuController.IsMainInitDone + ", loading " + LoadingScreenController.HasInstance + ", jump " + DeepLinkManager.Instance.JumpActive + ", " + State());
            Player.RunFrames(2);
            Assert.True(RunUntil(Settled), State());
            return server;
        }

        [Fact]
        public void FrontEndShowsTheMainMenuAndABottomTabOpensItsScreen()
        {
            GameServer.ServerHandle server = EnterFrontEnd();
            try
            {
                // the main menu root is the bottom of the stack (notices such as the daily reward may sit on it)
                Assert.IsType<MainMenuStackRoot>(UIManager.Instance.ScreenList[UIManager.Instance.ScreenCount - 1]);
                Assert.Equal(MenuType.Main, BottomMenuController.Instance.ActivatedMenu);

                Assert.True(BottomMenuController.Instance.OnClickButton(MenuType.More));
                Assert.True(RunUntil(() => TopName() == "frontEnd_more_menu" && Settled()), State());
                Assert.NotNull(UIManager.Instance.GetScreen<MoreMenuController>());
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void ScreenStackPushesPopsAndPopsToAScreenType()
        {
            GameServer.ServerHandle server = EnterFrontEnd();
            try
            {
                UIManager ui = UIManager.Instance;
                // a type that is not on the stack pops nothing
                Assert.Null(ui.QueuePop(typeof(PowerOptionsScreen)));
                Assert.Equal(0, ui.QueueCount);

                ui.QueuePush("frontEnd_more_menu");
                Assert.True(RunUntil(() => TopName() == "frontEnd_more_menu" && Settled()), State());
                ui.QueuePush("frontEnd_powerOptions");
                Assert.True(RunUntil(() => TopName() == "frontEnd_powerOptions" && Settled()), State());
                Assert.Same(ui.TopScreen(), ui.GetScreen<PowerOptionsScreen>());
                Assert.Equal("frontEnd_more_menu", ui.UnderTopScreen().m_PrefabShortName);

                // the device back key closes the newest screen only
                BackButtonManager.Instance.OnBackPressed();
                Assert.True(RunUntil(() => TopName() == "frontEnd_more_menu" && Settled()), State());
                Assert.Null(ui.GetScreen<PowerOptionsScreen>());

                ui.QueuePush("frontEnd_powerOptions");
                Assert.True(RunUntil(() => TopName() == "frontEnd_powerOptions" && Settled()), State());
                ui.QueuePopToScreen<MainMenuStackRoot>();
                Assert.True(RunUntil(() => Settled() && ui.TopScreen() is MainMenuStackRoot), State());
                Assert.Equal(1, ui.ScreenCount);
                Assert.Empty(ui.frontEndScreenStack);
                Assert.Null(ui.GetScreen<MoreMenuController>());
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void MenuJumpFollowsThePendingDeepLinkIntoItsScreen()
        {
            GameServer.ServerHandle server = EnterFrontEnd(() => DeepLinkManager.Instance.StartMenuTransition(MenuType.Roster, false));
            try
            {
                Assert.True(RunUntil(() => UIManager.Instance.GetScreen("frontEnd_roster_default") != null && Settled()), State());
                Assert.Null(DeepLinkManager.CachedTargetURI);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void FirstBackstageTutorialStartsInTheFrontEndAndATapAdvancesIt()
        {
            // a new player back from the first tutorial fight
            GameServer.ServerHandle server = EnterFrontEnd(() =>
            {
                DataManager<TutorialDataManager, TutorialState>.Instance.ResetBlockCompletion();
                DataManager<TutorialDataManager, TutorialState>.Instance.ForceCompleteBlock("Fight1");
            }, false);
            try
            {
                TutorialState state = TutorialController.GetActiveState();
                Assert.NotNull(state);
                Assert.Equal("Backstage1", state.Block);
                string expected = LORNETIALocalization.Get(state.Text);
                TutorialPanel panel = TutorialController.Instance.TutPanel;
                Assert.True(RunUntil(() => panel.IsReady && Array.Exists(panel.GetComponentsInChildren<TMPro.LORNETIATextMeshProUGUI>(), t => t.text == expected), 5), "tutorial popup does not show " + expected);

                panel.OnClickFullScreenCollider();
                Assert.True(RunUntil(() => TutorialController.GetActiveState() != state, 5));
                Assert.Equal(state.Index + 1, TutorialController.GetActiveState().Index);
                Assert.True(state.Completed);
            }
            finally
            {
                server.Stop();
            }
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
    }
}
