using System;
using System.IO;
using MisaFen;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Platform services: the feature gates and advert placements as the game reads them, from the
    /// Leanplum variables file through the segmentation managers to GameSegmentationManager,
    /// UIManager and the session's data load.
    /// </summary>
    public class PlatformTests
    {
        /// <summary>
        /// Rewrites the variables file the running game reads (the one StartGame wrote): the gate
        /// set as asked and the variable given its value, as the provider's content changes.
        /// </summary>
        private static void ChangeVariables(string gate, bool on, string variable, string value)
        {
            string path = Environment.GetEnvironmentVariable("LEANPLUM_VARIABLES_FILE");
            string text = File.ReadAllText(path);
            string was = "\"" + gate + "\": " + (on ? "false" : "true");
            Assert.Contains(was, text);
            text = text.Replace(was, "\"" + gate + "\": " + (on ? "true" : "false"));
            text = text.Replace("\"" + variable + "\": \"None\"", "\"" + variable + "\": \"" + value + "\"");
            File.WriteAllText(path, text);
        }

        [Fact]
        public void GatesInTheVariablesFileReachTheGameAndSwitchTheSkinDataLoad()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                // the shipped file has gate_skin on; gate_chat_access_manager is switched on for this run
                GameHost.StartGame("gate_chat_access_manager");

                GameSegmentationManager segmentation = DetachedSingleton<GameSegmentationManager>.Instance;
                Assert.True(segmentation.IsReady);
                Assert.True(segmentation.IsFeatureActive("gate_chat_access_manager"));
                Assert.True(segmentation.IsFeatureActive("gate_skin"));
                Assert.False(segmentation.IsFeatureActive("gate_faction_v2"));
                Assert.True(UIManager.Instance.Pubnub_Access_Manager_Active);
                Assert.True(UIManager.Instance.DevSkin_Active);
                Assert.False(UIManager.Instance.DevFactionV2_Active);

                // LoadingManager.InitDataManagers adds the skin tables only behind the gate (the
                // visuals also come in as a dependency of the groups, so the boosts tell the branch)
                Assert.Contains(SkinBoostsDataManager.Instance, LoadingManager.Instance.GetLoadableList());
                Assert.True(SkinBoostsDataManager.Instance.IsLoaded);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void AContentUpdateMidGameKeepsTheGatesButTakesTheAdvertPlacementsAndTheNextSessionStartTakesTheGates()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.StartGame();
                GameSegmentationManager segmentation = DetachedSingleton<GameSegmentationManager>.Instance;
                Assert.False(UIManager.Instance.DevFactionV2_Active);
                Assert.False(segmentation.IsAdvertPlacementActive(WPAdsPlacementType.Store));

                // the provider's variables change during the game: the gates keep their values,
                // the advert placements (store, at most two a day) apply at once
                ChangeVariables("gate_faction_v2", true, "AdvertPlacements", "Store:2");
                LORNETIASingleton<LORNETIASegmentationManager>.Instance.ForceContentUpdate(null);
                Assert.Contains("gate_faction_v2", segmentation.FeatureGatesRaw);
                Assert.False(UIManager.Instance.DevFactionV2_Active);
                Assert.False(segmentation.IsFeatureActive("gate_faction_v2"));
                Assert.True(segmentation.IsAdvertPlacementActive(WPAdsPlacementType.Store));
                Assert.False(segmentation.IsAdvertPlacementActive(WPAdsPlacementType.Home));
                WPPlayerData player = PlayerInfoScript.Instance.SaveData.PlayerData;
                player.AdvertCountToday = 2;
                player.AdvertCountTodayEnd = TFUtils.ServerTimeUtc.AddHours(1).UnixTimestamp();
                Assert.False(segmentation.IsAdvertPlacementActive(WPAdsPlacementType.Store));

                // the session's next start (SessionManager's data load starts the segmentation
                // again) takes the gates, also when the placements list the store twice
                string path = Environment.GetEnvironmentVariable("LEANPLUM_VARIABLES_FILE");
                File.WriteAllText(path, File.ReadAllText(path).Replace("\"Store:2\"", "\"Store:2,Store:1\""));
                segmentation.Initialize();
                Assert.True(GameHost.RunWall(() => segmentation.IsReady, 10), "segmentation not ready after the new start");
                Assert.True(UIManager.Instance.DevFactionV2_Active);
                Assert.True(segmentation.IsFeatureActive("gate_faction_v2"));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void LeavingTheGameSchedulesTheLocalNotificationsLeavingOutATypeSwitchedOff()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                // More -> Notifications: the free loot toggle is switched off
                GameHost.EnterFrontEnd();
                UIManager.Instance.QueuePush("frontEnd_more_menu");
                Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is MoreMenuController && GameHost.Settled(), 20), "more menu");
                UIManager.Instance.GetScreen<MoreMenuController>().OnClickNotifications();
                Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is NotificationsController && GameHost.Settled(), 20), "notifications screen");
                UIManager.Instance.GetScreen<NotificationsController>().OnToggleFreeLoot(false);

                // the host ends the run as a phone does when the player leaves: the game pauses
                UnityPlayer.Program.PauseApplication();
                System.Collections.Generic.List<string> messages = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(LORNETIA.NativeServices.Instance.ScheduledNotifications, n => n.Message));
                Assert.Contains(MisaFen.LORNETIALocalization.Get(WPLocalNotificationManager.INACTIVE_1.locId), messages);
                Assert.DoesNotContain(MisaFen.LORNETIALocalization.Get(WPLocalNotificationManager.FREE_LOOT.locId), messages);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
