using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using MisaFen;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The session as the start chain runs it: login, the player's data and its save, against the
    /// server stand-in; the connect screen's error path; the version and ban rules it rests on.
    /// </summary>
    public class SessionTests
    {
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs frames until the condition holds, at most the given wall-clock seconds (the server
        /// answers on its own threads).
        /// </summary>
        public static bool RunWall(Func<bool> condition, double seconds)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
            {
                UnityEngine.Internal.Player.RunFrame();
                System.Threading.Thread.Sleep(1);
            }
            return condition();
        }

        [Fact]
        public void NewPlayerLogsInAndItsSaveComesBackAtTheNextLoginWhichGoesOnToTheFrontEnd()
        {
            int port = FreePort();
            GameServer.ServerHandle server = GameServer.Server.Start(port);
            Environment.SetEnvironmentVariable(SessionManager.SERVER_PORT_ENV, port.ToString());
            try
            {
                GameHost.Reset();
                SceneManager.LoadScene("StartUpScene");
                Assert.True(RunWall(() => SessionManager.HasInstance && (SessionManager.Instance.IsReady() || SessionManager.Instance.UserLoginFailed), 30));
                Assert.True(SessionManager.Instance.IsReady());

                string name = PlayerPrefs.GetString("lastUserName");
                Guid guid;
                Assert.True(Guid.TryParse(name, out guid));
                Assert.Equal(name, PlayerInfoScript.Instance.SaveData.PlayerData.PlayerName);
                Assert.True(PlayerInfoScript.Instance.SaveData.PlayerData.PlayerDataLoaded);
                string playerId = SessionManager.Instance.PlayerID;
                Assert.True(SessionManager.Instance.theSession.ThePlayer.isNew);

                // The player finishes the tutorial and the game saves it with SetClientData (from a
                // scene that holds the boost controller, as the front end and battle do).
                Singleton<BoostController>.Instance.ToString();
                UnityEngine.Internal.Player.RunFrame();
                DataManager<TutorialDataManager, TutorialState>.Instance.DebugCompleteAllBlocksExcept(new List<string>());
                PlayerInfoScript.Instance.SaveData.PlayerData.SetExperience("TutorialEndMessage");
                bool saved = false;
                PlayerInfoScript.Instance.SaveWPForTutorialBlockComplete(() => saved = true);
                Assert.True(RunWall(() => saved, 10));

                // Reload: the session is torn down and the game starts again from the asset loader
                // scene, which goes on to StartUpScene once its startup bundles are in (the bundle
                // step is the downloader's, so the test loads StartUpScene there). The same name
                // logs in, the save comes back, and the connect screen goes on to the front end.
                SessionManager.Instance.theSession.ReloadGame();
                Assert.True(RunWall(() => GameHost.ActiveScene == "AssetLoaderScene", 20), GameHost.ActiveScene);
                Assert.False(SessionManager.HasInstance);
                List<string> scenes = new List<string>();
                SceneManager.sceneLoaded += (scene, mode) => scenes.Add(scene.name);
                SceneManager.LoadScene("StartUpScene");
                Assert.True(RunWall(() => scenes.Contains("FrontEndScene"), 40), string.Join(",", scenes));
                Assert.DoesNotContain("BattleScene", scenes);
                Assert.Equal(playerId, SessionManager.Instance.PlayerID);
                Assert.False(SessionManager.Instance.theSession.ThePlayer.isNew);
                Assert.Equal(name, PlayerInfoScript.Instance.SaveData.PlayerData.PlayerName);
                Assert.True(PlayerInfoScript.Instance.SaveData.PlayerData.IsExperienced("TutorialEndMessage"));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void WhenTheServerDoesNotAnswerTheConnectScreenOffersRetryAndRetryReloadsTheGame()
        {
            Environment.SetEnvironmentVariable(SessionManager.SERVER_PORT_ENV, FreePort().ToString());
            GameHost.Reset();
            SceneManager.LoadScene("StartUpScene");
            Assert.True(RunWall(() => Singleton<SimplePopupController>.HasInstance && Singleton<SimplePopupController>.Instance.CurrentPopup != null, 20));

            SimplePopupController.PopupData popup = Singleton<SimplePopupController>.Instance.CurrentPopup;
            Assert.Equal("ConnectScene", GameHost.ActiveScene);
            Assert.True(SessionManager.Instance.UserLoginFailed);
            Assert.Equal(LORNETIALocalization.Get("!!WARNING_CONNECTIONERROR"), popup.Title);
            Assert.Single(popup.Buttons);
            Assert.Equal(LORNETIALocalization.Get("!!BUTTON_RETRY"), popup.Buttons[0].Label);

            List<string> scenes = new List<string>();
            SceneManager.sceneLoaded += (scene, mode) => scenes.Add(scene.name);
            Singleton<SimplePopupController>.Instance.PressButton(0);
            // through the loading screen to the reload scene, which ends the session and starts
            // again from the asset loader scene
            Assert.True(RunWall(() => scenes.Contains("AssetLoaderScene"), 20), string.Join(",", scenes));
            Assert.Equal(new[] { "LoadingScreen", "AppReloadScene", "AssetLoaderScene" }, scenes.ToArray());
            Assert.False(SessionManager.HasInstance);
        }

        [Fact]
        public void AnAppBanBlocksTheFrontEndWithAQuitPopupOnlyUntilItEnds()
        {
            Environment.SetEnvironmentVariable(SessionManager.SERVER_PORT_ENV, FreePort().ToString());
            GameHost.Reset();
            SceneManager.LoadScene("ConnectScene");
            UnityEngine.Internal.Player.RunFrame();
            WPPlayerData player = PlayerInfoScript.Instance.SaveData.PlayerData;
            player.PlayerDataLoaded = true;
            long hourAgo = TFUtils.UTCToEpochTimeMillis(TFUtils.ServerTimeUtc.AddHours(-1));
            long inAnHour = TFUtils.UTCToEpochTimeMillis(TFUtils.ServerTimeUtc.AddHours(1));

            player.LoadBanStatus(true, (int)WPPlayerData.BanType.EntireApp, hourAgo, string.Empty);
            Assert.True(UserSuspensionManager.Instance.BlockOnlyIfPermaBanned());
            player.LoadBanStatus(true, (int)WPPlayerData.BanType.ChatOnly, inAnHour, string.Empty);
            Assert.True(UserSuspensionManager.Instance.BlockOnlyIfPermaBanned());

            player.LoadBanStatus(true, (int)WPPlayerData.BanType.EntireApp, inAnHour, string.Empty);
            Assert.False(UserSuspensionManager.Instance.BlockOnlyIfPermaBanned());
            SimplePopupController.PopupData popup = Singleton<SimplePopupController>.Instance.CurrentPopup;
            Assert.Equal(SimplePopupController.PopupPriority.QuitButton, popup.Priority);
            Singleton<SimplePopupController>.Instance.PressButton(0);
            Assert.True(Application.QuitRequested);

            // a timestamp of 0 is a permanent ban
            player.LoadBanStatus(true, (int)WPPlayerData.BanType.EntireApp, 0, string.Empty);
            Assert.False(UserSuspensionManager.Instance.BlockOnlyIfPermaBanned());
        }

        [Fact]
        public void AnOlderClientMustUpdateUnlessTheLegacyServerOfItsVersionHasNotExpired()
        {
            Dictionary<string, object> json = new Dictionary<string, object>
            {
                { "android_version", "2.0" },
                { "android_url", "market://update" },
                { "legacy_versions", new List<object>
                    {
                        new Dictionary<string, object> { { "version", "1.0" }, { "url", "http://legacy-1-0/" }, { "expiry", "2020-01-01" } },
                        new Dictionary<string, object> { { "version", "1.5" }, { "url", "http://legacy-1-5/" }, { "expiry", "2030-01-01" } },
                    }
                },
            };
            ServerVersionInfo info = ServerVersionInfo.ReadJson(json);
            DateTime before = new DateTime(2029, 12, 31, 0, 0, 0, DateTimeKind.Utc);
            DateTime after = new DateTime(2030, 1, 2, 0, 0, 0, DateTimeKind.Utc);

            Assert.False(info.IsLegacyVersion(new Version(2, 0)));
            Assert.True(info.IsLegacyVersion(new Version(1, 6)));
            Assert.Equal("http://legacy-1-5/", info.getLegacyServerUrl(new Version(1, 6), before));
            // expired: forced update, and an older entry is not tried instead
            Assert.Equal(string.Empty, info.getLegacyServerUrl(new Version(1, 6), after));
            Assert.Equal(string.Empty, info.getLegacyServerUrl(new Version(1, 2), before));
            Assert.Equal("market://update", info.updateUrl);
        }
    }
}
