using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using MisaFen;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// PVP, leaderboards, fight cards, missions and ranked events, mail and daily rewards, each
    /// entered as the program enters the game and through its own screens and calls against the
    /// in-process server stand-in.
    /// </summary>
    public class EventsTests : IDisposable
    {
        private readonly GameServer.ServerHandle mServer;

        public EventsTests()
        {
            mServer = GameHost.StartServer();
        }

        public void Dispose()
        {
            mServer.Stop();
            Environment.SetEnvironmentVariable(SessionManager.SERVER_PORT_ENV, null);
        }

        /// <summary>
        /// The server's record of the player the client is logged in as.
        /// </summary>
        private static GameServer.Player Me
        {
            get { return GameServer.PlayerStore.ById(SessionManager.Instance.PlayerID); }
        }

        /// <summary>
        /// Executes the op and runs frames until its callback has run; the callback's success.
        /// </summary>
        private static bool Run(Func<MessageCallback, TFServerOp> makeOp)
        {
            bool? result = null;
            makeOp((success, dict) => result = success).Execute();
            Assert.True(GameHost.RunWall(() => result.HasValue), "no reply");
            return result.Value;
        }

        private static Session TheSession
        {
            get { return Singleton<SessionManager>.Instance.theSession; }
        }

        /// <summary>
        /// Enters PVP as the Rivalries button does (tournament, PVP profile with the default
        /// defence, join, battle log) and waits for the hub.
        /// </summary>
        private static PVPHubPanel EnterPvpHub(string multiplayerName)
        {
            PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerPlayerName = multiplayerName;
            PVPHubController.Instance.OnClickRivalries(null);
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is PVPHubPanel && GameHost.Settled()), "PVP hub");
            return (PVPHubPanel)UIManager.Instance.TopScreen();
        }

        /// <summary>
        /// Two players enter PVP ("Rival", then "Me"); the player's hub lists the rival's defence,
        /// and the fight against it is won with the loot gems matched for the first loot drop. The
        /// results screen, and the exceptions the log shows from the match on. A rankXP of 0 or
        /// more is the player's rank XP (client and server) before the match.
        /// </summary>
        private static PostMatchController WinAPvpMatch(out List<string> exceptions, int rankXP = -1)
        {
            GameHost.EnterFrontEnd();
            GameServer.Player rival = Me;
            EnterPvpHub("Rival");

            GameHost.EnterFrontEnd();
            PVPHubPanel hub = EnterPvpHub("Me");
            hub.OnClickOffensiveSS();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is PVPOffensiveSSController && GameHost.Settled()), "offensive screen");
            PVPOffensiveSSController offensive = (PVPOffensiveSSController)UIManager.Instance.TopScreen();
            Assert.True(GameHost.RunWall(() => offensive.GetComponentsInChildren<PVPOpponentMatchTileScript>().Length > 0), "opponent tiles");
            PVPOpponentMatchTileScript tile = Assert.Single(offensive.GetComponentsInChildren<PVPOpponentMatchTileScript>());
            Assert.Equal(rival.Id, tile.data.ID);
            Assert.True(GameHost.RunWall(() => tile.OpponentName.text == "Rival"), "opponent name " + tile.OpponentName.text);

            // The player picks a team (as in the roster's offence select), then the fight button
            // starts the match against the opponent shown.
            List<WrestlerItem> roster = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers;
            Assert.NotEmpty(roster);
            PlayerInfoScript.Instance.SaveData.MultiplayerData.SetOffensiveSS(roster[0], 0);
            // The player has turned the class match-up warning off (its "don't show again").
            PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings[2] = true;
            if (rankXP >= 0)
            {
                Me.RankXP = rankXP;
                PlayerInfoScript.Instance.SaveData.PlayerData.RankXP = rankXP;
            }
            offensive.OnClickMatchMake();
            // The battle then loads (through the loading screen) against the opponent shown.
            Assert.True(GameHost.RunWall(() => WPGame.HasInstance, 20), "battle load: " + GameHost.ActiveScene);
            Assert.Equal(rival.Id, PVPHubController.Instance.SelectedOpponent.ID);

            exceptions = GameHost.LoggedExceptions();
            WPGame game = WPGame.Instance;
            Assert.True(GameHost.RunWall(() => game.GetCurrentGameState() == GameState.P1Turn, 20), "no user turn");
            game.Teams[0].lootGemCount = MiscParams.OneLootDropReq;
            GameHost.WearDownTheOpponentsAndPlayTheFinisher(game);
            PostMatchController post = null;
            Assert.True(GameHost.RunWall(() => (post = UnityEngine.Object.FindObjectOfType<PostMatchController>()) != null && post.PostMatchOpen, 40), "no results, state " + game.GetCurrentGameState());
            return post;
        }

        [Fact]
        public void AWonPvpMatchAgainstTheDefenceTheHubListsShowsTheFameTheServerCounts()
        {
            // The player holds 50 rank XP, 50 short of rank 2 (db_XPTables PlayerRank).
            PostMatchController post = WinAPvpMatch(out List<string> exceptions, 50);
            // The results show the win's fame by the game's rules (PVPFameForVictory 10, and
            // PVPFameBonusWinStreak 2 for its streak of one) with its loot's fame bonus (1, the
            // first of PVPFameDropBonuses), and nothing throws; the hub then shows the server's.
            Assert.True(GameHost.RunWall(() => RewardManager.mQuestRewards.CurrencyLooted.Count == 1), "no fame bonus");
            Assert.Equal("PVPFamePoint", RewardManager.mQuestRewards.CurrencyLooted[0].GetItemID());
            Assert.True(GameHost.RunWall(() => post.FamePointsTotal.text == "+13"), "fame shown " + post.FamePointsTotal.text);
            Assert.Equal("+2", post.WinStreakBonus.text);
            // and the win's rank XP (db_PlayerRankEvents PVPWin, 80), which the client holds as the server does
            Assert.Equal(("+80", Me.RankXP), (post.RankPointsGained.text, PlayerInfoScript.Instance.SaveData.PlayerData.RankXP));
            // which takes the player from rank 1 to rank 2: one rank-up notice, for rank 2
            Assert.Equal("2", Assert.Single(PlayerInfoScript.Instance.SaveData.PlayerData.Notices.OfType<RankupRewardNoticeNode>()).ID);
            post.OnClickExit();
            Assert.Equal("13", GameHost.Top<PVPHubPanel>().FameText.text);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void AWonPvpMatchsFameMilestoneIsClaimedFromTheHub()
        {
            WinAPvpMatch(out _).OnClickExit();
            // The win's fame (13) passes the first milestone (10 fame, SoftCurrency:500): the
            // hub's milestone rewards offer its claim, which grants it here and on the server.
            GameHost.Top<PVPHubPanel>().OnClickFameReward();
            PVPMilestoneRewardController milestones = GameHost.Top<PVPMilestoneRewardController>();
            PVPMilestoneRewardTileScript reached = null;
            Assert.True(GameHost.RunWall(() => (reached = Array.Find(milestones.GetComponentsInChildren<PVPMilestoneRewardTileScript>(), t => t.ClaimGroup.activeSelf)) != null), "no claim");
            Assert.Equal(10, reached.MilestoneEntry.FamePointRequired);
            int soft = Me.Currencies["SoftCurrency"];
            reached.OnClaimClick();
            Assert.True(GameHost.RunWall(() => PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency == soft + 500 && GameHost.Settled()), "not claimed");
            Assert.Equal(soft + 500, Me.Currencies["SoftCurrency"]);
            Assert.False(reached.ClaimGroup.activeSelf);
        }

        [Fact]
        public void AWonPvpMatchMovesTheWinMissionOnItsTile()
        {
            WinAPvpMatch(out _).OnClickExit();
            // Back on the main menu, the missions tab shows the win on its tile (10 points of 50).
            GameHost.Top<PVPHubPanel>().OnClickBack();
            Assert.True(GameHost.RunWall(() => MainMenuController.Instance.CanButtonClick() && GameHost.Settled()), "main menu");
            MainMenuController.Instance.OnClickMissions();
            MissionMainController missions = GameHost.Top<MissionMainController>();
            missions.OnClickTab_Missions();
            Assert.True(GameHost.RunWall(() => missions.GetComponentsInChildren<MissionTileController>().Length > 0), "mission tiles");
            Assert.Equal("10/50", Assert.Single(missions.GetComponentsInChildren<MissionTileController>()).transform.Find("Content/Progress").GetComponent<TMPro.LORNETIATextMeshProUGUI>().text);
        }

        [Fact]
        public void AfterAPvpMatchFightShowsTheCooldownWhoseClearPaysAndFights()
        {
            WinAPvpMatch(out _).OnClickExit();
            // The hub's Fight shows the match cooldown (60 s) in place of the match button, with
            // its time and clear cost (PVP_ReplayCost "1": 1 SoftCurrency).
            GameHost.Top<PVPHubPanel>().OnClickOffensiveSS();
            PVPOffensiveSSController offensive = GameHost.Top<PVPOffensiveSSController>();
            Assert.True(GameHost.RunWall(() => offensive.cooldownButton.gameObject.activeSelf && !offensive.matchButton.gameObject.activeSelf), "no cooldown");
            Assert.Contains(offensive.cooldownTimeRemain.text, Enumerable.Range(50, 11).Select(PlayerInfoScript.BuildSeasonDaysString));
            Assert.Equal("1", offensive.cooldownClearCost.text);
            // With no coins the clear first offers Upsell_PVPReplalyToken's conversion (db_StoreData
            // SC_Conversion_1, 10 gems for 1000 coins) in the store's popup; once confirmed the
            // clear pays here as on the server, and the fight starts.
            GameHost.SetCurrency("SoftCurrency", 0);
            int hard = Me.Currencies["HardCurrency"];
            List<string> exceptions = GameHost.LoggedExceptions();
            offensive.OnClickClearCooldown();
            GameHost.Top<StoreConfirmModals>().OnClickGoldBuy();
            Assert.True(GameHost.RunWall(() => WPGame.HasInstance, 20), "battle load: " + GameHost.ActiveScene);
            Assert.Equal((999, 999, hard - 10, hard - 10), (PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency, Me.Currencies["SoftCurrency"], PlayerInfoScript.Instance.SaveData.ResourcesData.HardCurrency, Me.Currencies["HardCurrency"]));
            Assert.True(GameHost.RunWall(() => WPGame.Instance.GetCurrentGameState() == GameState.P1Turn && !InputLock.IsLocked(), 20), "no user turn");
            Assert.Empty(exceptions);
        }

        [Fact]
        public void GoOnTheWinMissionOpensTheBattleTab()
        {
            GameHost.EnterFrontEnd();
            MainMenuController.Instance.OnClickMissions();
            MissionMainController missions = GameHost.Top<MissionMainController>();
            missions.OnClickTab_Missions();
            Assert.True(GameHost.RunWall(() => missions.GetComponentsInChildren<MissionTileController>().Length > 0), "mission tiles");
            Assert.Single(missions.GetComponentsInChildren<MissionTileController>()).OnClickGo();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is FightModeSelectController_R3 && GameHost.Settled()), "battle tab");
        }

        [Fact]
        public void TheHubsBattleLogShowsARivalsAttackAndItsPrizesMilestoneRewardsAndRulesOpen()
        {
            GameHost.EnterFrontEnd();
            GameServer.Player rival = Me;
            // The rival has taken the card off its first wrestler's first slot; the defence the
            // server keeps for others still reads as its whole team.
            PlayerInfoScript.Instance.SaveData.ResourcesData.UnequipCardOnSlot(0, PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers[0]);
            EnterPvpHub("Rival");
            Assert.Equal(2, ((List<object>)MiniJSON.Json.Deserialize(rival.PvpDefensiveLoadout)).Count);
            // Alone in PVP, the rival's Fight lists no opponent; its scroll arrow scrolls nowhere
            // and leaves the input free.
            GameHost.Top<PVPHubPanel>().OnClickOffensiveSS();
            PVPOffensiveSSController none = GameHost.Top<PVPOffensiveSSController>();
            Assert.True(GameHost.RunWall(() => none.selectedOpponent == null && GameHost.Settled()), "offensive screen");
            none.OnClickOpponentScrollArrow(true);
            Assert.True(GameHost.RunWall(() => !InputLock.IsLocked(), 5), "input locked after the arrow");
            GameHost.EnterFrontEnd();
            // The rival's won attack on the player as the server logs it for the defender.
            Me.BattleLog.Add(new JsonObject
            {
                ["win"] = false, ["timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"), ["revenge_id"] = "r1",
                ["elo_delta"] = -20, ["opponent_elo"] = rival.PvpElo, ["defender"] = true, ["current_elo"] = 980, ["my_league_id"] = "PVP_Bronze",
                ["opponent_name"] = "Rival", ["opponent_league_id"] = "PVP_Bronze", ["opponent_talent"] = rival.PvpTotalTalent,
                ["opponent_id"] = rival.Id, ["opponent_data"] = rival.PvpDefensiveLoadout,
            });
            PVPHubPanel hub = EnterPvpHub("Me");

            // The hub's battle log button: the defence tab lists the attack, with its revenge.
            hub.OnClickBattleLog();
            PVPBattleLogController log = GameHost.Top<PVPBattleLogController>();
            Assert.True(GameHost.RunWall(() => log.GetComponentsInChildren<PVPBattleLogTileScript>().Length == 1), "log tile");
            PVPBattleLogTileScript entry = log.GetComponentInChildren<PVPBattleLogTileScript>();
            Assert.Equal("Rival", entry.PlayerName.text);
            Assert.Equal("-20", entry.FamePointDelta.text);
            Assert.True(entry.RevengeButton.activeSelf);
            log.OnClickBack();

            // The league prizes (a tile a league of the season's table) and the fame milestones.
            GameHost.Top<PVPHubPanel>().OnClickLeaderboardReward();
            PVPLeaderboardRewardController prizes = GameHost.Top<PVPLeaderboardRewardController>();
            Assert.True(GameHost.RunWall(() => prizes.GetComponentsInChildren<PVPLeagueTileScript>().Length == 2), "prize tiles");
            // The player's league (elo 1000: PVP_Silver, HardCurrency:50 and SoftCurrency:2000) is marked.
            PVPLeagueTileScript mine = Assert.Single(prizes.GetComponentsInChildren<PVPLeagueTileScript>(), t => t.YouObject.activeSelf);
            Assert.Equal(2, mine.GetComponentsInChildren<ItemTileScript>().Length);
            prizes.OnClickBack();
            GameHost.Top<PVPHubPanel>().OnClickFameReward();
            PVPMilestoneRewardController milestones = GameHost.Top<PVPMilestoneRewardController>();
            Assert.True(GameHost.RunWall(() => milestones.GetComponentsInChildren<PVPMilestoneRewardTileScript>().Length == 2), "milestone tiles");
            milestones.OnClickBack();
            GameHost.Top<PVPHubPanel>().OnClickTournamentRules();
            GameHost.Top<PVPTournamentRulesScript>().CloseScreen();
            GameHost.Top<PVPHubPanel>();
        }

        /// <summary>
        /// Soft currency is the first fame milestone's prize and the player's league's
        /// (PVP_Silver): the find popup lists both, also when the player's PVP data comes after
        /// the other places are listed (the server held from the grab bags' reply on, as a slow
        /// network would).
        /// </summary>
        [Fact]
        public void TheFindPopupListsThePvpPrizesThatGiveTheItemWhenTheyComeLate()
        {
            GameHost.EnterFrontEnd();
            EnterPvpHub("Me");
            bool held = false;
            ICMultiplayer.Instance.onProcessGrabBagPurchasable += bags => held = held || System.Threading.Monitor.TryEnter(GameServer.PlayerStore.Lock);
            FindItemController.OpenFindPopup("SoftCurrency", false, 1);
            FindItemController find = null;
            bool listed = GameHost.RunWall(() => (find = UIManager.Instance.TopScreen() as FindItemController) != null && held && !find.redirectList.IsPopulating);
            if (held)
            {
                System.Threading.Monitor.Exit(GameServer.PlayerStore.Lock);
            }
            Assert.True(listed, "find item");
            Assert.True(GameHost.RunWall(() => find.GetComponentsInChildren<FindDialogueLinkTileScript>().Count(t => t.Data is FindDialoguePVPLinkData) == 2, 5), "PVP tiles");
        }

        [Fact]
        public void ARedSuperstarAgainstABlueDefenceGetsTheClassBonusAndItsTeamsLinkInBattle()
        {
            // The rival's default defence leads with its first superstar, Horizon Brave (Blue).
            GameHost.EnterFrontEnd();
            EnterPvpHub("Rival");
            GameHost.EnterFrontEnd();
            // The player's offence: Saber Athena (Red) with Horizon Brave, a db_WrestlerLinks pair.
            List<WrestlerItem> roster = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers;
            WrestlerItem red = roster.Find(w => w.Form.ID == "W_Saber_Athena_3");
            PlayerInfoScript.Instance.SaveData.MultiplayerData.SetOffensiveSS(red, 0);
            PlayerInfoScript.Instance.SaveData.MultiplayerData.SetOffensiveSS(roster.Find(w => w.Form.ID == "W_Horizon_Brave_3"), 1);
            List<string> exceptions = GameHost.LoggedExceptions();
            EnterPvpHub("Me").OnClickOffensiveSS();
            PVPOffensiveSSController offensive = GameHost.Top<PVPOffensiveSSController>();
            Assert.True(GameHost.RunWall(() => offensive.GetComponentsInChildren<PVPOpponentMatchTileScript>().Length > 0), "opponent tiles");
            // A blade's heal popup shows with its blade drawn over the others, closes, and shows
            // again when reopened.
            foreach (int slot in new[] { 1, 0, 1 })
            {
                CharacterBladeScript blade = offensive.playerBlades[slot];
                blade.healthInfoGroup.OpenHealthPopup();
                Assert.True(blade.healthInfoGroup.HealthPopupRoot.activeInHierarchy && blade.transform.GetSiblingIndex() == offensive.playerBlades.Count - 1, "heal popup " + slot);
                blade.healthInfoGroup.CloseHealthPopup();
                Assert.False(blade.healthInfoGroup.HealthPopupRoot.activeSelf);
            }
            // The offence screen's boost info shows their Pan Pacific link.
            offensive.OnClickBoost_Player();
            BattleSuperstarInfoBoostTileController link = Array.Find(offensive.GetComponentsInChildren<BattleSuperstarInfoBoostTileController>(), t => t.BoostText.text == "+5% Agility gem damage");
            Assert.NotNull(link);
            Assert.DoesNotContain(offensive.GetComponentsInChildren<BattleSuperstarInfoBoostTileController>(), t => string.IsNullOrEmpty(t.BoostText.text));
            BattleSuperstarInfoPopupController info = link.GetComponentInParent<BattleSuperstarInfoPopupController>();
            info.OnClickClose();
            Assert.True(GameHost.RunWall(() => info == null), "boost info stays");
            offensive.OnClickMatchMake();
            Assert.True(GameHost.RunWall(() => WPGame.HasInstance && WPGame.Instance.GetCurrentGameState() == GameState.P1Turn, 30), "no user turn");
            WPGame game = WPGame.Instance;
            Assert.Equal("Color_Blue", game.Players[1].Wrestler.GetClassData().ID);

            // db_RPS: Red beats Blue by 10% on the damage of its gems; Blue has no bonus on Red.
            // The link adds 5% to Agility (Blue) gems, the user's and the rival's (its default
            // defence is the same pair).
            Assert.Equal(110, (int)BoostController.Instance.ApplyDamage(game.Players[0], 100, false, GemType.Red));
            Assert.Equal(115, (int)BoostController.Instance.ApplyDamage(game.Players[0], 100, false, GemType.Blue));
            Assert.Equal(105, (int)BoostController.Instance.ApplyDamage(game.Players[1], 100, false, GemType.Blue));
            Assert.Empty(exceptions);
        }

        [Fact]
        public void ARankedEventsMilestoneRewardsOpenAtNoPointsWithNoneToClaim()
        {
            GameHost.EnterFrontEnd();
            // Another player's list of seen events, left on the device for an event not over yet,
            // is dropped at the first badge count; counting again neither throws nor brings it back.
            PlayerPrefs.SetString("RBEStack", "[{\"UserName\":\"Someone Else\",\"eventID\":\"RBE_Other\",\"eventEnd\":\"" + (TFUtils.ServerTimeUtc.UnixTimestamp() + 3600) + "\"}]");
            RBEManager.Instance.GetCurrentRBEStackCount();
            RBEManager.Instance.GetCurrentRBEStackCount();
            Assert.Empty(RBEManager.Instance.shownRBEStack);
            // With no points yet the event's milestone rewards open on its segment's two tiles,
            // none to claim.
            MainMenuController.Instance.OnClickRBE();
            Assert.Single(GameHost.Top<RBEEventListController>().GetComponentsInChildren<RBEEventListTileScript>()).OnClickEventTile();
            Assert.Equal("0", GameHost.Top<RBEEventDetailsController>().scoreText.text);
            GameHost.Top<RBEEventDetailsController>().OnClickRewards((int)RBEPanelMode.Milestone);
            Assert.True(GameHost.RunWall(() => GameHost.Top<RBERewardsController>().GetComponentsInChildren<PVPMilestoneRewardTileScript>().Length == 2), "milestone tiles at no points");
            Assert.DoesNotContain(GameHost.Top<RBERewardsController>().GetComponentsInChildren<PVPMilestoneRewardTileScript>(), t => t.ClaimGroup.activeSelf);
        }

        [Fact]
        public void RankedEventsCountEachMethodsCompletionsAndGrantAReachedMilestone()
        {
            GameHost.EnterFrontEnd();
            GameServer.Player me = Me;
            me.RbePoints["RBE_Event_1"] = new Dictionary<string, int> { { "PM_Win", 3 }, { "PM_Gacha", 3 } };
            // A gacha pull (the call of the gacha screen's pull button; its price on the server)
            // counts for the events with the "gacha" method.
            me.Currencies["SoftCurrency"] = 1000;
            GachaEventStatus gacha = new GachaEventStatus { Event = DataManager<GachaEventDataManager, GachaEventData>.Instance.GetData("GE_Basic", true), Active = true };
            bool? pulled = null;
            Singleton<GachaManager>.Instance.OpenGacha(gacha, true, 1, 0, (success, dict) => pulled = success);
            Assert.True(GameHost.RunWall(() => pulled.HasValue) && pulled.Value, "gacha pull");
            // The front end's refresh of the events' progress (as its notice queue runs it).
            Assert.True(Run(cb => MainMenuController.Instance.GetRBEEventProgress(cb)));

            // The sidebar's ranked events button lists the events running (not the missions);
            // the event's tile opens its details: 3 wins of PM_Win at 10 and 4 gacha pulls of
            // PM_Gacha at 5 reach the first milestone of its segment (RBEM_1: 50 points,
            // SoftCurrency:500).
            MainMenuController.Instance.OnClickRBE();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is RBEEventListController && GameHost.Settled()), "event list");
            RBEEventListTileScript listTile = Assert.Single(UIManager.Instance.TopScreen().GetComponentsInChildren<RBEEventListTileScript>());
            Assert.Equal("RBE_Event_1", listTile.EventID);
            listTile.OnClickEventTile();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is RBEEventDetailsController && GameHost.Settled()), "event details");
            RBEEventDetailsController details = (RBEEventDetailsController)UIManager.Instance.TopScreen();
            Assert.Equal("50", details.scoreText.text);
            // The only player with points ranks first: the leaderboard rewards mark that bracket.
            Assert.Equal("1", details.rankText.text);
            details.OnClickRewards((int)RBEPanelMode.Leaderboard);
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is RBERewardsController && GameHost.Settled()), "leaderboard rewards");
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen().GetComponentsInChildren<RBELeaderboardRewardsTileScript>().Length == 2), "leaderboard tiles");
            Assert.Single(UIManager.Instance.TopScreen().GetComponentsInChildren<RBELeaderboardRewardsTileScript>(), t => t.thisIsYouObj.activeSelf);
            UIManager.Instance.TopScreen().CloseScreen();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() == details && GameHost.Settled()), "leaderboard rewards closed");
            details.OnClickRewards((int)RBEPanelMode.Milestone);
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is RBERewardsController && GameHost.Settled()), "milestone rewards");
            RBERewardsController rewards = (RBERewardsController)UIManager.Instance.TopScreen();
            Assert.True(GameHost.RunWall(() => rewards.GetComponentsInChildren<PVPMilestoneRewardTileScript>().Length == 2), "milestone tiles");
            PVPMilestoneRewardTileScript reached = Array.Find(rewards.GetComponentsInChildren<PVPMilestoneRewardTileScript>(), t => t.rbeMilestoneEntry.MilestonePoint == 50);
            Assert.True(reached.ClaimGroup.activeSelf);
            // Its claim button: the milestone's reward is granted once, and nothing is left to claim.
            int soft = me.Currencies["SoftCurrency"];
            reached.OnClaimClick();
            Assert.True(GameHost.RunWall(() => PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency == soft + 500 && GameHost.Settled()), "claimed");
            Assert.Equal(soft + 500, me.Currencies["SoftCurrency"]);
            Assert.False(reached.ClaimGroup.activeSelf);
            rewards.Back();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() == details && GameHost.Settled()), "rewards closed");
        }

        /// <summary>
        /// Picks the wrestler from the roster that the blade's replace opens; back on the screen
        /// of type T.
        /// </summary>
        private static void PickFromRoster<T>(CharacterBladeScript blade, WrestlerItem wrestler) where T : UIScreen
        {
            T screen = GameHost.Top<T>();
            blade.OnClickReplace();
            GameHost.Top<RosterInventoryController>();
            WrestlerTileScript tile = null;
            Assert.True(GameHost.RunWall(() => (tile = Array.Find(UnityEngine.Object.FindObjectsOfType<WrestlerTileScript>(), t => t.Wrestler == wrestler)) != null), "roster tile");
            tile.OnClickPortrait();
            if (wrestler.GetCurrentHP() < wrestler.HP)
            {
                // A hurt wrestler's pick first asks to heal it; short of health packs, with the
                // gems the client counts for the rest.
                FightClubModalsScript heal = GameHost.Top<FightClubModalsScript>();
                Assert.True(heal.buttonHealAndBuyObject.activeSelf && !heal.buttonHealObject.activeSelf);
                Assert.Equal(HealingManager.Instance.GetHCAmountRequiredForFullHP(wrestler).ToString(), heal.healAndBuyCashCostText.text);
                heal.OnClickBuyAndHeal();
            }
            Assert.Same(screen, GameHost.Top<T>());
        }

        /// <summary>
        /// On the card's map: the quest's info and Go; the prep's first blade takes the wrestler
        /// and the card's match starts, up to the user's turn.
        /// </summary>
        private static WPGame FightTheCardsQuestWith(MapCylinderStackController map, WrestlerItem wrestler)
        {
            Assert.True(GameHost.RunWall(() => MapCylinderController.Instance.GetQuestNode("Q_NXT_001") != null && GameHost.Settled()), "quest node");
            MapCylinderController.Instance.GetQuestNode("Q_NXT_001").OnClickQuestNode();
            Assert.True(GameHost.RunWall(() => map.eventInfoScreen != null && map.eventInfoScreen.mInfoWindowActive && GameHost.Settled()), "quest info");
            map.eventInfoScreen.OnClickGo();
            PickFromRoster<PVEPrepScreenController>(GameHost.Top<PVEPrepScreenController>().playerBlades[0], wrestler);
            Assert.Same(wrestler, PlayerInfoScript.Instance.StateData.PlayerWrestlers[0]);
            GameHost.Top<PVEPrepScreenController>().OnClickStartBattle();
            Assert.True(GameHost.RunWall(() => WPGame.HasInstance, 20), "battle: " + GameHost.ActiveScene);
            WPGame game = WPGame.Instance;
            Assert.True(GameHost.RunWall(() => game.GetCurrentGameState() == GameState.P1Turn, 20), "no user turn");
            Assert.True(game.fightCardMode);
            return game;
        }

        /// <summary>
        /// In the front end (after the caller's own steps there), the Events tab lists the weekly
        /// card; its tile opens the card's hub. The player fills
        /// its three slots from the roster: their talent (3 x 390) is FCR_1's tier 2
        /// (RewardTable_1 HardCurrency:20), the tier the hub shows. The join through the
        /// confirmation modal (the first join is the card's free play) opens the card's map.
        /// </summary>
        private static FightCard JoinTheWeeklyCard(Action inTheFrontEnd = null)
        {
            GameHost.EnterFrontEnd();
            inTheFrontEnd?.Invoke();
            Assert.True(BottomMenuController.Instance.OnClickButton(MenuType.PVECircuitSelect_Missions), "events tab");
            Assert.Single(GameHost.Top<ModeSelectPVEController>().GetComponentsInChildren<FightCardSelectTile>()).OnClick();
            FightClubController hub = GameHost.Top<FightClubController>();
            FightCard card = hub.currentFightCard;
            Assert.Equal("FC_Weekly", card.Data.ID);
            Assert.True(card.FreePlaysAvailable);
            Assert.True(card.GetTimeRemaining() > 0);
            List<WrestlerItem> roster = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers;
            Assert.Equal(3, hub.blades.Length);
            for (int i = 0; i < 3; i++)
            {
                PickFromRoster<FightClubController>(hub.blades[i], roster[i]);
                Assert.Same(roster[i], hub.blades[i].Wrestler);
            }
            Assert.Equal(2, hub.CurrentRewardTier);
            Assert.Equal("HardCurrency", card.Rewards[hub.CurrentRewardTier - 1].Items[0].reward.GetItemID());
            hub.OnClickJoin();
            GameHost.Top<FightClubModalsScript>().OnClickJoin();
            Assert.True(GameHost.RunWall(() => card.Joined), "joined");
            Assert.StartsWith("fc_", card.TransactionID);
            return card;
        }

        /// <summary>
        /// On the joined card's map, its quest is won with one wrestler (390 talent, tier 1 on its
        /// own): the opponent is worn down and the user's finisher pins it. The results screen.
        /// </summary>
        private static PostMatchController WinTheCardsQuestWithOneWrestler()
        {
            WPGame game = FightTheCardsQuestWith(GameHost.Top<MapCylinderStackController>(), PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers[1]);
            GameHost.WearDownTheOpponentsAndPlayTheFinisher(game);
            bool won = false;
            Assert.True(GameHost.RunWall(() => (won |= game.GetCurrentGameState() == GameState.P1Victory) && Me.OpenMatch == null, 60), "no win: " + game.GetCurrentGameState());
            PostMatchController post = null;
            Assert.True(GameHost.RunWall(() => (post = UnityEngine.Object.FindObjectOfType<PostMatchController>()) != null && post.PostMatchOpen, 15), "post-match");
            return post;
        }

        [Fact]
        public void AFightCardsHubHealsAHurtWrestlerWithGemsAndAMatchGivenUpShowsTheLostMatchPopupAndPaysNothing()
        {
            // The first wrestler comes back 350 HP down from a match (its END_MATCH) and no health
            // packs are held: its pick in the card's hub heals it for 4 packs bought with 40 gems
            // (Upsell_HealthPack, db_StoreData HC_to_HealthPack: 10 a pack), here as on the server.
            WrestlerItem hurt = null;
            int gems = 0;
            List<string> exceptions = null;
            JoinTheWeeklyCard(() =>
            {
                exceptions = GameHost.LoggedExceptions();
                hurt = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers[0];
                Multiplayer.Multiplayer.EndMatch(TheSession, "fc", "", "", "", false, 0, 0, 0, new[] { hurt.Form.ID }, new[] { 350 }, 0, 0, 0, 0, 0, 0, new float[0], new string[0], "").Execute();
                GameHost.SetCurrency("HealthPack", 0);
                Assert.True(GameHost.RunWall(() => hurt.GetCurrentHP() < hurt.HP), "hurt");
                gems = Me.Currencies["HardCurrency"];
            });
            Assert.Equal((hurt.HP, gems - 40, gems - 40, 0), (hurt.GetCurrentHP(), PlayerInfoScript.Instance.SaveData.ResourcesData.HardCurrency, Me.Currencies["HardCurrency"], Me.Currencies["HealthPack"]));
            // The first match is given up from the pause menu: the lost match's popup shows the
            // card and its matches won, nothing is paid, and its close goes back to the front end.
            int hard = Me.Currencies.GetValueOrDefault("HardCurrency");
            FightTheCardsQuestWith(GameHost.Top<MapCylinderStackController>(), PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers[0]);
            BattleHudController.Instance.OnClickPause();
            BattlePauseController.Instance.OnClickQuitBattle();
            Assert.True(GameHost.RunWall(() => SimplePopupController.Instance.IsActive), "give-up prompt");
            SimplePopupController.Instance.OnClickNo();
            FightCardResultsController lost = GameHost.Top<FightCardResultsController>();
            Assert.Equal("frontEnd_fight_card_lose_match", lost.m_PrefabShortName);
            Assert.Equal("Matches Won: 0", lost.MatchesWon.text);
            Assert.Equal(hard, Me.Currencies.GetValueOrDefault("HardCurrency"));
            lost.Back();
            Assert.True(GameHost.RunWall(() => MainMenuController.HasInstance && MainMenuController.IsMainInitDone && GameHost.Settled(), 30), "front end: " + GameHost.ActiveScene);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void AFightCardsWonMatchPaysTheTierOfItsJoinedTeam()
        {
            FightCard card = JoinTheWeeklyCard();
            int hard = Me.Currencies.GetValueOrDefault("HardCurrency");
            WinTheCardsQuestWithOneWrestler();
            Assert.True(PlayerInfoScript.Instance.SaveData.ResourcesData.GetTotalTalentOfWrestlersOnTeam(true) < card.Rewards[0].MaxTalent);
            // EndMatch pays the tier the hub showed for the quest: the quest's own drops, as the
            // client read them, plus the tier's 20 and the 20 of rank 2, which the match's XP reaches.
            RewardManager.QuestRewards quest = RewardManager.mQuestRewards;
            List<RewardEntry> drops = new List<RewardEntry>(quest.ItemLooted) { quest.GuaranteedRewardEntry };
            Assert.Equal(hard + card.Rewards[1].Items[0].reward.Amount + 20 + drops.FindAll(r => r != null && r.GetItemID() == "HardCurrency").ConvertAll(r => r.Amount).Sum(), Me.Currencies.GetValueOrDefault("HardCurrency"));
            Assert.Equal(Me.Currencies.GetValueOrDefault("HardCurrency"), PlayerInfoScript.Instance.SaveData.ResourcesData.HardCurrency);
        }

        [Fact]
        public void AFightCardsWonMatchShowsTheRewardItUnlocked()
        {
            FightCardRewardsData.RewardItem tierReward = JoinTheWeeklyCard().Rewards[1].Items[0];
            // The post-match exit shows the reward the win unlocked; leaving it goes back to the
            // front end.
            WinTheCardsQuestWithOneWrestler().OnClickExit();
            FightCardRewardsController rewards = GameHost.Top<FightCardRewardsController>();
            ItemTileScript shown = Assert.Single(rewards.RewardRoot.GetComponentsInChildren<ItemTileScript>());
            Assert.Same(tierReward.reward, shown.rewardEntry);
            Assert.Equal(20, shown.rewardEntry.Amount);
            rewards.Back();
            Assert.True(GameHost.RunWall(() => MainMenuController.HasInstance && GameHost.Settled(), 30), "front end: " + GameHost.ActiveScene);
        }

        [Fact]
        public void AMailIsOpenedClaimedOnceAndDeleted()
        {
            GameHost.EnterFrontEnd();
            GameServer.Player player = Me;
            // A message and two general reward mails as the server sends them (the rewards'
            // notification in custom_data).
            player.Mail.Add(new JsonObject { ["id"] = "i1", ["category"] = "Inbox", ["subject"] = "!!FACTION_RECRUITING_MESSAGE", ["body"] = "Join us", ["read"] = false });
            foreach (string id in new[] { "m1", "m2" })
            {
                player.Mail.Add(new JsonObject
                {
                    ["id"] = id,
                    ["category"] = "PVP",
                    ["subject"] = "!!REWARD",
                    ["read"] = false,
                    ["claimed"] = false,
                    ["has_reward"] = true,
                    ["rewards"] = new JsonObject { ["SoftCurrency"] = 250 },
                    ["custom_data"] = new JsonObject { ["notify_id"] = "GeneralReward", ["rewards"] = new JsonArray { "SoftCurrency:250" } },
                });
            }
            MailManager mail = Singleton<MailManager>.Instance;
            Assert.True(Run(cb => mail.FetchMailbox("Inbox", cb)));
            Assert.True(Run(cb => mail.FetchMailbox("PVP", cb)));
            // A reply of notifications holding only a general reward (not shown) still acknowledges it.
            player.Notifications.Add(new JsonObject { ["id"] = "n1", ["notify_id"] = "GeneralReward", ["ts"] = GameServer.CallContext.Now + 1, ["rewards"] = new JsonArray { "SoftCurrency:250" } });
            Assert.True(Run(cb => ICMultiplayer.Instance.RetrieveNotifications(cb)));
            Assert.True(GameHost.RunWall(() => player.Notifications.Count == 0, 5), "general reward acknowledged");

            // The player takes the day's reward popup away, then opens the mail from the main
            // menu's mail button and its Messages tab (the tab button's event): the message's tile.
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is DailyRewardController && GameHost.Settled()), "daily reward popup");
            ((DailyRewardController)UIManager.Instance.TopScreen()).OnClickClaim();
            Assert.True(GameHost.RunWall(() => MainMenuController.Instance.CanButtonClick() && GameHost.Settled()), "main menu: " + UIManager.Instance.TopScreen().m_PrefabShortName);
            List<string> exceptions = GameHost.LoggedExceptions();
            MainMenuController.Instance.OnClickMail();
            MailMainController mailScreen = GameHost.Top<MailMainController>();
            mailScreen.OnClickButton("Messages");
            MailMessageTileScript message = null;
            Assert.True(GameHost.RunWall(() => (message = mailScreen.GetComponentInChildren<MailMessageTileScript>()) != null && GameHost.Settled()), "message tile");

            // Tapping the tile opens the mail under its title in English, which marks it read here
            // and on the server; closing it leaves the mail screen usable, and Home leaves it.
            message.OnClicked();
            MailRevealController reveal = GameHost.Top<MailRevealController>();
            Assert.Equal("Recruiting Message", reveal.GetComponentInChildren<PopupFrameController>().titleBarText.text);
            Assert.Equal(message.TitleText.text, reveal.GetComponentInChildren<PopupFrameController>().titleBarText.text);
            Assert.True(mail.GetMailBox("Inbox").List[0].IsRead);
            Assert.True(GameHost.RunWall(() => (bool)player.Mail[0]["read"]), "read on the server");
            reveal.CloseScreen();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() == mailScreen && GameHost.Settled()), "mail closed");
            TopMenuController.Instance.OnClickHome();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is MainMenuStackRoot && GameHost.Settled()), "home: " + UIManager.Instance.TopScreen());

            // Again to the mail, its Rewards tab: the reward mails' tiles.
            MainMenuController.Instance.OnClickMail();
            mailScreen = GameHost.Top<MailMainController>();
            mailScreen.OnClickButton("Rewards");
            Func<MailRewardTileScript[]> tiles = () => mailScreen.GetComponentsInChildren<MailRewardTileScript>();
            Assert.True(GameHost.RunWall(() => tiles().Length == 2 && GameHost.Settled()), "reward tiles");
            // the player looks at them a moment (the mail fetches of the opening come back)
            GameHost.RunWall(() => false, 1);

            // Both unclaimed mails checked, the claim bar's delete keeps them, here and on the
            // server, and tells why.
            foreach (MailRewardTileScript unclaimed in tiles())
            {
                unclaimed.OnCheckMarkClicked();
            }
            // (the list drawn again fetches the reward mailboxes; their replies are waited for)
            HashSet<string> refetched = new HashSet<string>();
            Action<Mailbox> onFetch = box => refetched.Add(box.Category);
            mail.OnFetchComplete += onFetch;
            mailScreen.OnDelete();
            Assert.True(GameHost.RunWall(() => Singleton<SimplePopupController>.Instance.CurrentPopup != null), "kept popup");
            Singleton<SimplePopupController>.Instance.OnClickOK();
            Assert.True(GameHost.RunWall(() => refetched.SetEquals(new[] { "PVP", "FACTIONFEUD" }) && tiles().Length == 2 && GameHost.Settled()), "kept");
            mail.OnFetchComplete -= onFetch;
            Assert.Equal(3, player.Mail.Count);

            // Each tile's claim reads its mail, which the main menu's mail badge (2 unread) counts off
            // at once; the reply's rewards are credited once; the list keeps its two mails.
            int before = PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency;
            int unread = 2;
            foreach (string id in new[] { "m1", "m2" })
            {
                Array.Find(tiles(), t => t.MailData.Id == id).OnClaimClicked();
                Assert.Equal((--unread).ToString(), MainMenuController.Instance.mailButton.stackCount.text);
                Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen().m_PrefabShortName == "frontEnd_mailRewardEarned" && GameHost.Settled()), "reward earned popup");
                UIManager.Instance.TopScreen().CloseScreen();
                Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() == mailScreen && GameHost.Settled() && tiles().Length > 0), "popup closed");
            }
            Assert.Equal(before + 500, PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency);
            Assert.Equal(player.Currencies["SoftCurrency"], PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency);
            UnityEngine.Internal.Player.RunFrames(30);
            Assert.Equal(2, mailScreen.GetComponentsInChildren<MailRewardTileScript>(true).Length);
            // A claimed mail's tile offers no claim again.
            Assert.All(tiles(), t => Assert.False(t.ClaimButtonGroup.activeSelf));

            // The claimed mail's check mark, then the claim bar's delete: it is gone here and on the server.
            MailRewardTileScript tile = Array.Find(tiles(), t => t.MailData.Id == "m1");
            tile.OnCheckMarkClicked();
            Assert.True(tile.CheckMark_fader.isVisible);
            mailScreen.OnDelete();
            Assert.True(GameHost.RunWall(() => player.Mail.Count == 2 && tiles().Length == 1), "deleted");
            Assert.Equal("m2", (string)player.Mail[1]["id"]);

            // The mail screen's back goes to the main menu.
            mailScreen.OnClickBack();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is MainMenuStackRoot && GameHost.Settled()), "back: " + UIManager.Instance.TopScreen());

            // A league change mail of the running tournament from no earlier league (its first
            // placement): the Rewards tab still lists the other reward mail.
            player.Mail.Add(new JsonObject
            {
                ["id"] = "l1",
                ["category"] = "PVP",
                ["subject"] = "!!REWARD",
                ["read"] = false,
                ["custom_data"] = new JsonObject { ["notify_id"] = "LeagueChange", ["tourney"] = "Tour_1", ["league"] = "PVP_Bronze", ["prev_league"] = "", ["promoted"] = 1 },
            });
            MainMenuController.Instance.OnClickMail();
            mailScreen = GameHost.Top<MailMainController>();
            mailScreen.OnClickButton("Rewards");
            Assert.True(GameHost.RunWall(() => tiles().Length == 1 && GameHost.Settled(), 10), "reward tiles after a league change");
            Assert.Equal("m2", tiles()[0].MailData.Id);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void TheDailyRewardIsOfferedOnceADayAndItsDayIsKeptWhenClaimed()
        {
            GameHost.EnterFrontEnd();
            List<GameNoticeNode> notices = PlayerInfoScript.Instance.SaveData.PlayerData.Notices;
            // The front end's notice queue fetched the first day's reward (db_DailyReward row "0",
            // SoftCurrency:500, credited with the reply) and shows its popup on that day's tiles;
            // its claim keeps the day.
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is DailyRewardController && !UIManager.Instance.isScreenBusy), "daily reward popup");
            int soft = PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency;
            Assert.Equal(Me.Currencies["SoftCurrency"], soft);
            DailyRewardController popup = (DailyRewardController)UIManager.Instance.TopScreen();
            Assert.Equal(8, popup.GetComponentsInChildren<DailyRewardTileScript>().Length);
            popup.OnClickClaim();
            Assert.True(GameHost.RunWall(() => !(UIManager.Instance.TopScreen() is DailyRewardController)));
            Assert.Equal(0, PlayerInfoScript.Instance.SaveData.PlayerData.DailyRewardNotificationProgress);
            Assert.DoesNotContain(notices, n => n is DailyRewardNoticeNode);

            // Later the same day: no new notice, nothing granted.
            Assert.True(Run(cb => CurrencyManager.Instance.GetDailyRewards(cb)));
            Assert.DoesNotContain(notices, n => n is DailyRewardNoticeNode);
            Assert.Equal(soft, PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency);
        }

        [Fact]
        public void TheLeaderboardRanksPlayersByEloAndShowsRankMovement()
        {
            GameHost.StartGame();
            GameServer.Player rival = Me;
            rival.PvpJoined = true;
            rival.PvpElo = 1200;
            GameHost.EnterFrontEnd();
            GameServer.Player me = Me;
            EnterPvpHub("Me");
            me.PvpElo = 1100;
            List<WPLeaderboard> boards = new List<WPLeaderboard>();
            ICMultiplayer.Instance.onProcessLeaderboard += (type, board) => boards.Add(board);

            // The hub's leaderboard button: the screen fetches the board and lists its players.
            PVPHubController.Instance.OnClickLeaderboard();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is PVPLeaderboardController && GameHost.Settled()), "leaderboard screen");
            PVPLeaderboardController screen = (PVPLeaderboardController)UIManager.Instance.TopScreen();
            Assert.True(GameHost.RunWall(() => screen.GetComponentsInChildren<PVPLeaderboardTileScript>().Length == 2), "leaderboard tiles");
            Assert.Equal(2, Assert.Single(boards).myrank);
            PVPLeaderboardTileScript[] tiles = screen.GetComponentsInChildren<PVPLeaderboardTileScript>();
            Assert.Equal(new[] { rival.MultiplayerName, "Me" }, Array.ConvertAll(tiles, t => t.Entry.playername));
            Assert.Equal(new[] { "1200", "1100" }, Array.ConvertAll(tiles, t => t.UserRankPoint.text));

            // The names seen before get their rank movement on the next fetch.
            me.PvpElo = 1300;
            Multiplayer.Multiplayer.GetUserLeaderboard(TheSession).Execute();
            Assert.True(GameHost.RunWall(() => boards.Count == 2));
            Assert.Equal(1, boards[1].myrank);
            WPLeaderboardEntry mine = boards[1].leaderboard.Find(e => e.playername == me.MultiplayerName);
            Assert.Equal(1, mine.rank);
            Assert.Equal(-1, mine.rankpointdelta);
        }

        [Fact]
        public void TheBattleTabsPvpTileAsksANewPlayerForANameThenOpensTheHub()
        {
            GameHost.EnterFrontEnd();
            List<string> exceptions = GameHost.LoggedExceptions();
            Assert.True(BottomMenuController.Instance.OnClickButton(MenuType.FightModal), "battle tab");
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is FightModeSelectController_R3 && GameHost.Settled()), "battle hub");
            // Cancel leaves the Battle tab usable: no wait indicator, and the tile opens the prompt again.
            ((FightModeSelectController_R3)UIManager.Instance.TopScreen()).OnClickPVP();
            Assert.True(GameHost.RunWall(() => SimplePopupController.Instance.CurrentPopup != null), "name prompt");
            SimplePopupController.Instance.PressButton(1);
            Assert.False(InputLock.IsLocked(), "input locked after cancel");
            ((FightModeSelectController_R3)UIManager.Instance.TopScreen()).OnClickPVP();
            Assert.True(GameHost.RunWall(() => SimplePopupController.Instance.CurrentPopup != null), "name prompt again");
            Assert.Equal(LORNETIALocalization.Get("!!TYPE_YOUR_NAME"), SimplePopupController.Instance.CurrentPopup.Title);
            SimplePopupController.Instance.SetInputValue("Newcomer");
            SimplePopupController.Instance.PressButton(0);
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is PVPHubPanel && GameHost.Settled()), "PVP hub");
            Assert.Equal("Newcomer", PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerPlayerName);
            Assert.Empty(exceptions);
        }
    }
}
