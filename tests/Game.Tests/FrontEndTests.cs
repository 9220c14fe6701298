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

        private static string TopName()
        {
            UIScreen top = UIManager.Instance.TopScreen();
            return top == null ? null : top.m_PrefabShortName;
        }

        /// <summary>
        /// A veteran player (tutorials done) logged in against the in-process server, then on to
        /// the front end as the game goes there (SceneFlowManager through the loading screen).
        /// </summary>
        private static GameServer.ServerHandle EnterFrontEnd()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            GameServer.ServerHandle server = GameServer.Server.Start(port);
            Environment.SetEnvironmentVariable(SessionManager.SERVER_PORT_ENV, port.ToString());
            GameHost.Reset();
            // ConnectScene holds the EventSystem that UIManager.Init (run by the data load) needs
            new UnityEngine.GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            SessionManager.Instance.Login("front-end-" + Guid.NewGuid().ToString("N"), string.Empty, string.Empty, string.Empty);
            Assert.True(RunUntil(() => SessionManager.Instance.IsReady() || SessionManager.Instance.UserLoginFailed), "session not ready");
            Assert.True(SessionManager.Instance.IsReady(), "login failed");
            DataManager<TutorialDataManager, TutorialState>.Instance.DebugCompleteAllTutorials(false);
            SceneFlowManager.Instance.LoadFrontEndScene();
            Assert.True(RunUntil(() => GameHost.ActiveScene == "FrontEndScene" && MainMenuController.IsMainInitDone && Settled()), "front end not reached, top " + (UIManager.HasInstance ? TopName() : "-"));
            return server;
        }

        [Fact]
        public void FrontEndShowsTheMainMenuAndABottomTabOpensItsScreen()
        {
            GameServer.ServerHandle server = EnterFrontEnd();
            try
            {
                Assert.IsType<MainMenuStackRoot>(UIManager.Instance.TopScreen());
                Assert.Equal(MenuType.Main, BottomMenuController.Instance.ActivatedMenu);

                Assert.True(BottomMenuController.Instance.OnClickButton(MenuType.More));
                Assert.True(RunUntil(() => TopName() == "frontEnd_more_menu" && Settled()), "top " + TopName());
                Assert.NotNull(UIManager.Instance.GetScreen<MoreMenuController>());
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
