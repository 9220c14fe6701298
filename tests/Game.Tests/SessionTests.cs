using System;
using System.Collections.Generic;
using System.Linq;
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
        [Fact]
        public void NewPlayerLogsInAndItsSaveComesBackAfterAReloadWhichGoesOnToTheFrontEnd()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.StartGame();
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
                Assert.True(GameHost.RunWall(() => saved, 10));

                // Reload: the session is torn down and the game starts again from the asset loader
                // scene, whose startup bundle step goes on to StartUpScene. The same name logs in,
                // the save comes back, and the connect screen goes on to the front end.
                List<string> scenes = new List<string>();
                SceneManager.sceneLoaded += (scene, mode) => scenes.Add(scene.name);
                SessionManager.Instance.theSession.ReloadGame();
                Assert.True(GameHost.RunWall(() => scenes.Contains("FrontEndScene"), 40), string.Join(",", scenes));
                Assert.Equal(new[] { "AppReloadScene", "AssetLoaderScene", "StartUpScene", "ConnectScene" }, scenes.GetRange(scenes.IndexOf("AppReloadScene"), 4).ToArray());
                Assert.DoesNotContain("BattleScene", scenes);
                Assert.Equal(playerId, SessionManager.Instance.PlayerID);
                Assert.False(SessionManager.Instance.theSession.ThePlayer.isNew);
                Assert.Equal(name, PlayerInfoScript.Instance.SaveData.PlayerData.PlayerName);
                Assert.True(PlayerInfoScript.Instance.SaveData.PlayerData.IsExperienced("TutorialEndMessage"));

                // Twice more, from the front end once its main menu is up (as Settings' power
                // options reload): each reload comes back to the front end and none logs an exception.
                List<string> exceptions = GameHost.LoggedExceptions();
                for (int reload = 0; reload < 2; reload++)
                {
                    Assert.True(GameHost.RunWall(() => MainMenuController.HasInstance && MainMenuController.IsMainInitDone && !LoadingScreenController.HasInstance && GameHost.Settled(), 30), "main menu");
                    scenes.Clear();
                    SessionManager.Instance.theSession.ReloadGame();
                    Assert.True(GameHost.RunWall(() => scenes.Contains("FrontEndScene"), 40), string.Join(",", scenes));
                }
                Assert.Empty(exceptions);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void WhenTheServerDoesNotAnswerRetryReloadsTheGameAndLogsInOnceTheServerIsUp()
        {
            // the start command's run while nothing listens on the server's port
            int port = GameHost.FreePort();
            Environment.SetEnvironmentVariable(SessionManager.SERVER_PORT_ENV, port.ToString());
            Environment.SetEnvironmentVariable("LEANPLUM_VARIABLES_FILE", null);
            GameHost.Reset();
            SceneManager.LoadScene("StartUpScene");
            Assert.True(GameHost.RunWall(() => Singleton<SimplePopupController>.HasInstance && Singleton<SimplePopupController>.Instance.CurrentPopup != null, 20));

            SimplePopupController.PopupData popup = Singleton<SimplePopupController>.Instance.CurrentPopup;
            Assert.Equal("ConnectScene", GameHost.ActiveScene);
            Assert.True(SessionManager.Instance.UserLoginFailed);
            // the shipped text table, read before the data load
            Assert.Equal("Connection error", popup.Title);
            Assert.Single(popup.Buttons);
            Assert.Equal("Retry", popup.Buttons[0].Label);

            // The server comes up; Retry goes through the loading screen to the reload scene, which
            // ends the session and starts again from the asset loader scene, and the new session
            // logs in.
            GameServer.PlayerStore.StatePath = null;
            GameServer.ServerHandle server = GameServer.Server.Start(port);
            try
            {
                List<string> scenes = new List<string>();
                SceneManager.sceneLoaded += (scene, mode) => scenes.Add(scene.name);
                Singleton<SimplePopupController>.Instance.PressButton(0);
                Assert.True(GameHost.RunWall(() => SessionManager.HasInstance && SessionManager.Instance.IsReady(), 30), string.Join(",", scenes) + (SessionManager.HasInstance ? " " + SessionManager.Instance.State : string.Empty));
                Assert.Equal(new[] { "LoadingScreen", "AppReloadScene", "AssetLoaderScene", "StartUpScene", "ConnectScene" }, scenes.ToArray());
                Assert.True(SessionManager.Instance.theSession.ThePlayer.isNew);

                // the reload kept the provider's variables: the shipped gates are on again, and
                // the new player's tutorial fight (which reads the skin visuals) comes to its turn
                Assert.Equal(new[] { "gate_rbe", "gate_skin", "r2" }, DetachedSingleton<GameSegmentationManager>.Instance.FeatureGates);
                Assert.True(GameHost.RunWall(() => WPGame.HasInstance && WPGame.Instance.GetCurrentGameState() == GameState.P1Turn, 30), "no battle after the reload");
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void AFailedCallInTheFrontEndIsSentAgainFromItsRetryPromptAndALostSessionIsReloadedFromItsPrompt()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd();
                List<string> exceptions = GameHost.LoggedExceptions();
                GameHost.SetCurrency("HardCurrency", 20);
                GameHost.SetCurrency("SoftCurrency", 0);
                WPResourceData resources = PlayerInfoScript.Instance.SaveData.ResourcesData;
                SimplePopupController popups = Singleton<SimplePopupController>.Instance;
                Assert.True(BottomMenuController.Instance.OnClickButton(MenuType.Store));
                StoreMain store = GameHost.Top<StoreMain>();
                store.OnClickTab("Gold");
                Assert.True(GameHost.RunWall(() => store.currentTabType.ToString() == "Gold" && GameHost.Settled()), "gold tab");
                // db_StoreData SC_Conversion_1: 10 gems for 1000 coins; the server fails the call once
                StoreGoldTile tile = store.GetComponentsInChildren<StoreGoldTile>().Single(t => t.packageID == "SC_Conversion_1");
                GameServer.Server.FailCall = "ConvertCurrency";
                store.OnCurrencyConvertTileClicked(tile);
                GameHost.Top<StoreConfirmModals>().OnClickGoldBuy();
                Assert.True(GameHost.RunWall(() => popups.CurrentPopup != null), "retry prompt");
                Assert.Equal("Server Error", popups.CurrentPopup.Title);
                Assert.Contains("InternalServerError", popups.CurrentPopup.Body);
                Assert.Equal("Retry", popups.CurrentPopup.Buttons.Single().Label);
                Assert.Equal(0, resources.GetCurrencyAmount("SoftCurrency"));
                popups.PressButton(0);
                Assert.True(GameHost.RunWall(() => resources.GetCurrencyAmount("SoftCurrency") == 1000 && GameHost.Settled()), "sent again");
                Assert.Equal(10, resources.GetCurrencyAmount("HardCurrency"));

                // the server no longer knows the session: the next call is answered 401 and the
                // session prompt offers reload and quit; reload logs in again to the front end
                GameServer.PlayerStore.ById(SessionManager.Instance.PlayerID).Session = "lost";
                store.OnCurrencyConvertTileClicked(tile);
                GameHost.Top<StoreConfirmModals>().OnClickGoldBuy();
                Assert.True(GameHost.RunWall(() => popups.CurrentPopup != null), "session prompt");
                Assert.Equal("Your session has expired. Please reload.", popups.CurrentPopup.Body);
                Assert.Equal(new[] { "OK", "Quit" }, popups.CurrentPopup.Buttons.Select(b => b.Label));
                popups.PressButton(0);
                Assert.True(GameHost.RunWall(() => MainMenuController.HasInstance && MainMenuController.IsMainInitDone && !LoadingScreenController.HasInstance && GameHost.Settled(), 40), "front end after reload: " + GameHost.ActiveScene);
                Assert.Equal(GameServer.PlayerStore.ById(SessionManager.Instance.PlayerID).Session, ICMultiplayer.sessionToken);
                Assert.Null(popups.CurrentPopup);
                Assert.Empty(exceptions);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void AnAppBanBlocksTheFrontEndWithAQuitPopupOnlyUntilItEnds()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd();
                // the server holds a ban of the whole game, for good, on this player past the
                // tutorial: the next login brings it and the connect screen shows the ban notice,
                // whose button quits
                GameServer.Player account = GameServer.PlayerStore.ById(SessionManager.Instance.PlayerID);
                account.BanType = (int)WPPlayerData.BanType.EntireApp;
                account.BanReason = "cheating";
                SessionManager.Instance.theSession.ReloadGame();
                Assert.True(GameHost.RunWall(() => Singleton<SimplePopupController>.HasInstance && Singleton<SimplePopupController>.Instance.CurrentPopup != null, 40), GameHost.ActiveScene);
                SimplePopupController.PopupData banned = Singleton<SimplePopupController>.Instance.CurrentPopup;
                Assert.Equal(SimplePopupController.PopupPriority.QuitButton, banned.Priority);
                Assert.Contains("cheating", banned.Body);
                Assert.Equal("ConnectScene", GameHost.ActiveScene);
                // the connect screen checks the ban each frame; the notice is one popup
                UnityEngine.Internal.Player.RunFrames(30);
                Singleton<SimplePopupController>.Instance.PressButton(0);
                Assert.True(Application.QuitRequested);
                Assert.False(Singleton<SimplePopupController>.Instance.IsActive);

                // the rules: an ended ban or one of the chat only lets the player in, a suspension
                // of the whole game until its end does not
                WPPlayerData player = PlayerInfoScript.Instance.SaveData.PlayerData;
                long hourAgo = TFUtils.UTCToEpochTimeMillis(TFUtils.ServerTimeUtc.AddHours(-1));
                long inAnHour = TFUtils.UTCToEpochTimeMillis(TFUtils.ServerTimeUtc.AddHours(1));

                player.LoadBanStatus(true, (int)WPPlayerData.BanType.EntireApp, hourAgo, string.Empty);
                Assert.True(UserSuspensionManager.Instance.BlockOnlyIfPermaBanned());
                player.LoadBanStatus(true, (int)WPPlayerData.BanType.ChatOnly, inAnHour, string.Empty);
                Assert.True(UserSuspensionManager.Instance.BlockOnlyIfPermaBanned());

                player.LoadBanStatus(true, (int)WPPlayerData.BanType.EntireApp, inAnHour, string.Empty);
                Assert.False(UserSuspensionManager.Instance.BlockOnlyIfPermaBanned());
            }
            finally
            {
                server.Stop();
            }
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
