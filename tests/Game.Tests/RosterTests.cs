using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using MisaFen;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Roster rules (level up, promote, move upgrade costs) and the upgrade calls through the
    /// in-process server: a returning player (FTUE done) logs in through SessionManager.
    /// </summary>
    public class RosterTests : IDisposable
    {
        private const string WRESTLER = "W_Horizon_Brave_3";

        private readonly GameServer.ServerHandle mServer;

        public RosterTests()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            GameServer.PlayerStore.StatePath = null;
            mServer = GameServer.Server.Start(port);
            Environment.SetEnvironmentVariable("GAME_SERVER_PORT", port.ToString());
        }

        public void Dispose()
        {
            mServer.Stop();
        }

        private static bool RunWall(Func<bool> condition, double seconds = 10)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
            {
                UnityEngine.Internal.Player.RunFrame();
                System.Threading.Thread.Sleep(1);
            }
            return condition();
        }

        /// <summary>
        /// Logs in as an account the server already keeps (its state set by setup), past the
        /// FTUE, and reads the roster as the front end does.
        /// </summary>
        private static GameServer.Player LogIn(Action<GameServer.Player> setup)
        {
            GameServer.Player account = GameServer.Game.NewPlayer("roster-" + Guid.NewGuid().ToString("N"));
            setup(account);
            GameServer.PlayerStore.Add(account);

            GameHost.Reset();
            // The scene's event system, which UIManager.Init reads.
            new GameObject("EventSystem").AddComponent<EventSystem>();
            SessionManager.Instance.Login(account.Name, string.Empty, string.Empty, string.Empty);
            Assert.True(RunWall(() => SessionManager.Instance.IsReady() || SessionManager.Instance.UserLoginFailed), "login " + SessionManager.Instance.State);
            Assert.True(SessionManager.Instance.IsReady(), "state " + SessionManager.Instance.State);

            // A save past the FTUE: the roster of GET_ALL_WRESTLERS is taken only then.
            DataManager<TutorialDataManager, TutorialState>.Instance.Deserialize(new object[] { "Backstage4" });
            bool answered = false;
            Multiplayer.Multiplayer.GetWrestlers(SessionManager.Instance.theSession, (success, dict) => answered = true).Execute();
            Assert.True(RunWall(() => answered), "roster");
            return account;
        }

        private static WPResourceData Resources
        {
            get { return PlayerInfoScript.Instance.SaveData.ResourcesData; }
        }

        private static WrestlerItem Wrestler
        {
            get { return Resources.GetWrestler(WRESTLER); }
        }

        [Fact]
        public void LevelUpNeedsXPItemsWorthTheNextLevelUpToTheRankCap()
        {
            // Rank level 2 caps wrestlers at level 2; level 2 takes 100 XP, an XP_Jaeger_4 is 50.
            LogIn(p => p.RankXP = 100);
            Assert.Equal(1, Wrestler.Level);

            Resources.SetCurrencyToInventoryLocal("XP_Jaeger_4", 1, null);
            Assert.False(Wrestler.CanLevelup());
            Resources.SetCurrencyToInventoryLocal("XP_Jaeger_4", 2, null);
            Assert.True(Wrestler.CanLevelup());

            // At rank level 1 no amount of XP lifts the wrestler past level 1.
            LogIn(p => p.RankXP = 99);
            Resources.SetCurrencyToInventoryLocal("XP_Jaeger_4", 100, null);
            Assert.False(Wrestler.CanLevelup());
        }

        [Fact]
        public void PromoteNeedsThePromotionShardsBelowTheEvoMaxRarity()
        {
            LogIn(p => { });
            Assert.True(Wrestler.CanPromote());

            // db_Wrestler f4: 10 shards.
            Resources.SetCurrencyToInventoryLocal("Shard_Horizon_Brave", 9, null);
            Assert.False(Wrestler.CanPromoteNow());
            Resources.SetCurrencyToInventoryLocal("Shard_Horizon_Brave", 10, null);
            Assert.True(Wrestler.CanPromoteNow());
        }

        [Fact]
        public void MoveUpgradeNeedsBothTheCostAndTheTokens()
        {
            // db_AbilityUpgradeCosts Standard level 1: SoftCurrency:500 and AbilityToken_Black:1.
            LogIn(p => { });
            Resources.SetCurrencyToInventoryLocal("SoftCurrency", 500, null);
            Assert.Equal(-1, Wrestler.CanUpgradeAbilityNow());
            Resources.SetCurrencyToInventoryLocal("AbilityToken_Black", 1, null);
            Assert.Equal(0, Wrestler.CanUpgradeAbilityNow());
            Resources.SetCurrencyToInventoryLocal("SoftCurrency", 499, null);
            Assert.Equal(-1, Wrestler.CanUpgradeAbilityNow());
        }

        [Fact]
        public void GearEquipGoesThroughTheServerIntoTheWrestler()
        {
            // db_JaegerGear JG_Horizon_Brave_1: slot 0 takes Gear_Armor_1:1.
            GameServer.Player account = LogIn(p => p.Currencies["Gear_Armor_1"] = 1);
            Assert.Equal(1, Resources.GetCurrencyAmount("Gear_Armor_1"));
            Assert.False(Wrestler.GearSlotState[0]);

            bool? result = null;
            RosterSuperstarGearController.EquipGear(WRESTLER, 0, (success, dict) => result = success);
            Assert.True(RunWall(() => result.HasValue), "reply");

            Assert.True(result.Value);
            Assert.True(Wrestler.GearSlotState[0]);
            Assert.Equal(0, Resources.GetCurrencyAmount("Gear_Armor_1"));
            Assert.Equal(true, GameServer.Game.Wrestler(account, WRESTLER)["GearSlots"][0].GetValue<bool>());

            // With the item spent the server refuses, and nothing changes.
            result = null;
            RosterSuperstarGearController.EquipGear(WRESTLER, 0, (success, dict) => result = success);
            Assert.True(RunWall(() => result.HasValue), "second reply");
            Assert.False(result.Value);
        }
            [Fact]
        public void RosterTabOpensTheHubWhoseMovesTabUpgradesAMoveThroughTheServer()
        {
            // db_AbilityUpgradeCosts Standard level 1: SoftCurrency:500 and AbilityToken_Black:1.
            GameServer.Player account = LogIn(p =>
            {
                p.Currencies["SoftCurrency"] = 600;
                p.Currencies["AbilityToken_Black"] = 1;
            });
            UnityEngine.SceneManagement.SceneManager.LoadScene("FrontEndScene");
            bool clicked = false;
            Assert.True(RunWall(() => clicked = clicked || (BottomMenuController.HasInstance && UIManager.Instance.TopScreen() != null && BottomMenuController.Instance.OnClickButtonScreenInfo("Roster", null))), "roster tab");
            Assert.True(RunWall(() => UIManager.Instance.TopScreen() is RosterInventoryController), "roster screen");

            WrestlerTileScript tile = null;
            Assert.True(RunWall(() =>
            {
                tile = Array.Find(UnityEngine.Object.FindObjectsOfType<WrestlerTileScript>(), t => t.Wrestler != null && t.Wrestler.Form.ID == WRESTLER);
                return tile != null;
            }), "tile");
            tile.OnClickPortrait();
            RosterSuperstarHubController hub = null;
            Assert.True(RunWall(() => (hub = UIManager.Instance.TopScreen() as RosterSuperstarHubController) != null && hub.CURRENT_WRESTLER != null), "hub");
            Assert.Same(Wrestler, hub.CURRENT_WRESTLER);

            hub.tabManager.OpenTab("frontEnd_roster_ss_moves");
            Assert.True(RunWall(() => hub.tabManager.activeTabScreen is RosterSuperstarMovesController), "moves tab");
            RosterSuperstarMovesController moves = (RosterSuperstarMovesController)hub.tabManager.activeTabScreen;
            AbilityItem move = moves.SelectedAbilityItem;
            Assert.Equal(1, move.AbilityLevel);

            moves.UpgradeAbility(hub.CURRENT_WRESTLER, move);
            Assert.True(RunWall(() => move.AbilityLevel == 2), "upgrade");
            Assert.Equal(100, Resources.GetCurrencyAmount("SoftCurrency"));
            Assert.Equal(0, Resources.GetCurrencyAmount("AbilityToken_Black"));
            System.Text.Json.Nodes.JsonArray cards = (System.Text.Json.Nodes.JsonArray)GameServer.Game.Wrestler(account, WRESTLER)["InnateCards"];
            Assert.Contains(cards, c => (string)c["ID"] == move.Form.ID && (int)c["Level"] == 2);
        }

        [Fact]
        public void DetailsTabLevelsUpTheWrestlerWithXPItemsThroughTheServer()
        {
            // Rank level 2 allows level 2, which takes 100 XP: two XP_Jaeger_4 of 50 each.
            GameServer.Player account = LogIn(p =>
            {
                p.RankXP = 100;
                p.Currencies["XP_Jaeger_4"] = 3;
            });
            UnityEngine.SceneManagement.SceneManager.LoadScene("FrontEndScene");
            bool clicked = false;
            Assert.True(RunWall(() => clicked = clicked || (BottomMenuController.HasInstance && UIManager.Instance.TopScreen() != null && BottomMenuController.Instance.OnClickButtonScreenInfo("Roster", null))), "roster tab");
            WrestlerTileScript tile = null;
            Assert.True(RunWall(() => (tile = Array.Find(UnityEngine.Object.FindObjectsOfType<WrestlerTileScript>(), t => t.Wrestler != null && t.Wrestler.Form.ID == WRESTLER)) != null), "tile");
            tile.OnClickPortrait();
            RosterSuperstarHubController hub = null;
            Assert.True(RunWall(() => (hub = UIManager.Instance.TopScreen() as RosterSuperstarHubController) != null && hub.CURRENT_WRESTLER != null), "hub");
            hub.tabManager.OpenTab("frontEnd_roster_ss_details");
            Assert.True(RunWall(() => hub.tabManager.activeTabScreen is RosterSuperstarDetailsController), "details tab");
            RosterSuperstarDetailsController details = (RosterSuperstarDetailsController)hub.tabManager.activeTabScreen;
            Assert.Equal(1, Wrestler.Level);

            // One item is short of the next level: nothing is sent.
            details.LevelUpWrestler(Wrestler, new Dictionary<string, int> { { "XP_Jaeger_4", 1 } });
            details.LevelUpWrestler(Wrestler, new Dictionary<string, int> { { "XP_Jaeger_4", 2 } });
            Assert.True(RunWall(() => Wrestler.Level == 2), "level up");
            Assert.True(RunWall(() => Resources.GetCurrencyAmount("XP_Jaeger_4") == 1), "items taken");
            Assert.Equal(100, (int)GameServer.Game.Wrestler(account, WRESTLER)["Xp"]);
            Assert.Equal(1, account.Currencies["XP_Jaeger_4"]);
        }
    }
}
