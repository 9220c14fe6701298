using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using MisaFen;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// PVP, leaderboards, mail, daily rewards and ranked events, each through the game's own calls and
    /// handlers against the in-process server stand-in.
    /// </summary>
    public class EventsTests : IDisposable
    {
        private readonly GameServer.ServerHandle mServer;

        public EventsTests()
        {
            int port = SessionTests.FreePort();
            GameServer.PlayerStore.StatePath = null;
            mServer = GameServer.Server.Start(port);
            Environment.SetEnvironmentVariable("GAME_SERVER_PORT", port.ToString());
        }

        public void Dispose()
        {
            mServer.Stop();
            Environment.SetEnvironmentVariable("GAME_SERVER_PORT", null);
        }

        /// <summary>
        /// A fresh client logged in as name (the account is made at its first login); the scene's
        /// EventSystem is there as ConnectScene has it.
        /// </summary>
        private static GameServer.Player Login(string name, bool frontEnd = false)
        {
            GameHost.Reset();
            MainMenuController.IsMainInitDone = false;
            InputLock.mLockInputCount = 0;
            new GameObject("EventSystem").AddComponent<EventSystem>();
            SessionManager session = Singleton<SessionManager>.Instance;
            session.Login(name, string.Empty, name + "-device", string.Empty);
            Assert.True(Pump(() => session.IsReady() || session.UserLoginFailed, 25), "login of " + name + ": " + session.State + " " + (LoadingManager.HasInstance ? LoadingManager.Instance.CurrentLoadingJson : "-") + " ui " + UIManager.Instance.InitDone);
            Assert.True(session.IsReady(), "login of " + name + ": " + session.State);
            if (frontEnd)
            {
                // A returning player: past the tutorial, into the main menu as FrontEndTests enter it.
                DataManager<TutorialDataManager, TutorialState>.Instance.DebugCompleteAllTutorials(false);
                SceneFlowManager.Instance.LoadFrontEndScene();
                Assert.True(Pump(() => MainMenuController.HasInstance && MainMenuController.IsMainInitDone && !LoadingScreenController.HasInstance, 20), "main menu");
                Assert.True(Pump(Settled), "main menu settled");
            }
            return GameServer.PlayerStore.ById(session.PlayerID);
        }

        private static bool Settled()
        {
            return UIManager.Instance.QueueCount == 0 && !UIManager.Instance.isScreenBusy && !InputLock.IsLocked();
        }

        /// <summary>
        /// Runs frames until the condition holds (server replies arrive on worker threads).
        /// </summary>
        private static bool Pump(Func<bool> condition, double seconds = 10)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
                UnityEngine.Internal.Player.RunFrame();
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>
        /// Executes the op and runs frames until its callback has run; the callback's success.
        /// </summary>
        private static bool Run(Func<MessageCallback, TFServerOp> makeOp)
        {
            bool? result = null;
            makeOp((success, dict) => result = success).Execute();
            Assert.True(Pump(() => result.HasValue), "no reply");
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
            Assert.True(Pump(() => UIManager.Instance.TopScreen() is PVPHubPanel && Settled()), "PVP hub");
            return (PVPHubPanel)UIManager.Instance.TopScreen();
        }

        [Fact]
        public void ThePvpHubListsAnotherPlayersDefenceAndStartsAMatchAgainstIt()
        {
            GameServer.Player rival = Login("pf_pvp_rival", true);
            EnterPvpHub("Rival");
            Assert.NotEmpty(rival.PvpDefensiveLoadout);

            GameServer.Player me = Login("pf_pvp_me", true);
            PVPHubPanel hub = EnterPvpHub("Me");
            hub.OnClickOffensiveSS();
            Assert.True(Pump(() => UIManager.Instance.TopScreen() is PVPOffensiveSSController && Settled()), "offensive screen");
            PVPOffensiveSSController offensive = (PVPOffensiveSSController)UIManager.Instance.TopScreen();
            Assert.True(Pump(() => offensive.GetComponentsInChildren<PVPOpponentMatchTileScript>().Length > 0), "opponent tiles");
            PVPOpponentMatchTileScript tile = Assert.Single(offensive.GetComponentsInChildren<PVPOpponentMatchTileScript>());
            Assert.Equal(rival.Id, tile.data.ID);
            Assert.True(Pump(() => tile.OpponentName.text == "Rival"), "opponent name " + tile.OpponentName.text);

            // The player picks a team (as in the roster's offence select), then the fight button
            // starts the match against the opponent shown.
            List<WrestlerItem> roster = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers;
            Assert.NotEmpty(roster);
            PlayerInfoScript.Instance.SaveData.MultiplayerData.SetOffensiveSS(roster[0], 0);
            // The player has turned the class match-up warning off (its "don't show again").
            PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings[2] = true;
            offensive.OnClickMatchMake();
            Assert.True(Pump(() => me.OpenMatch != null), "match start");
            Assert.Equal(rival.Id, (string)me.OpenMatch["opponent_id"]);
            // The battle then loads (through the loading screen).
            Assert.True(Pump(() => GameHost.ActiveScene == "LoadingScreen" || GameHost.ActiveScene == "BattleScene"), "battle load: " + GameHost.ActiveScene);
        }

        [Fact]
        public void RankedEventProgressCountsEachMethodsCompletionsAndSortsMissionsApart()
        {
            GameServer.Player me = Login("pf_rbe");
            me.RbePoints["RBE_Event_1"] = new Dictionary<string, int> { { "PM_Win", 3 }, { "PM_Gacha", 2 } };
            me.RbePoints["RBE_Mission_Win"] = new Dictionary<string, int> { { "PM_Win", 1 } };

            Assert.True(Run(cb => Multiplayer.Multiplayer.GetRulesBasedEvents(TheSession, cb)));
            Assert.True(Run(cb => Multiplayer.Multiplayer.GetRulesBasedEventsProgress(TheSession, cb)));

            RBEManager rbe = RBEManager.Instance;
            Assert.Contains(rbe.lastMissions, e => e.ID == "RBE_Mission_Win");
            Assert.DoesNotContain(rbe.lastRBEEvents, e => e.ID == "RBE_Mission_Win");
            RBEUser ranked = rbe.GetRBEUser("RBE_Event_1");
            // PM_Win scores 10 a completion, PM_Gacha 5.
            Assert.Equal(40, ranked.Score);
            RBEPointMethodEntry win = new RBEPointMethodEntry("PM_Win", RBEPointMethodType.Primary, false);
            Assert.Equal(3, ranked.GetEventCompletedCount(win));
        }

        [Fact]
        public void ClaimingAMailRewardCreditsItOnce()
        {
            GameServer.Player player = Login("pf_mail");
            player.Mail.Add(new JsonObject
            {
                ["id"] = "m1",
                ["category"] = "PVP",
                ["subject"] = "!!REWARD",
                ["read"] = false,
                ["claimed"] = false,
                ["has_reward"] = true,
                ["rewards"] = new JsonObject { ["SoftCurrency"] = 250 },
            });
            MailManager mail = Singleton<MailManager>.Instance;
            Assert.True(Run(cb => mail.FetchMailbox("PVP", cb)));
            MailData claimed = Assert.Single(mail.GetMailBox("PVP").List);
            Assert.True(claimed.HasReward);
            Assert.False(claimed.IsClaimed);
            int before = PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency;

            // As the reward tile claims: the claim's reply fills RewardsDict, which is credited.
            mail.RewardsDict = null;
            Assert.True(Run(cb => Multiplayer.Multiplayer.ClaimMailRewards(TheSession, new string[] { claimed.Id }, cb)));
            Assert.NotNull(mail.RewardsDict);
            mail.AddRewards();
            Assert.Equal(before + 250, PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency);

            // A second claim of the same mail brings nothing more.
            mail.RewardsDict = null;
            Assert.True(Run(cb => Multiplayer.Multiplayer.ClaimMailRewards(TheSession, new string[] { claimed.Id }, cb)));
            Assert.Empty(mail.RewardsDict);
            Assert.True(Run(cb => mail.FetchMailbox("PVP", cb)));
            Assert.True(Assert.Single(mail.GetMailBox("PVP").List).IsClaimed);
        }

        [Fact]
        public void TheDailyRewardIsOfferedOnceADayAndItsDayIsKeptWhenClaimed()
        {
            Login("pf_daily");
            List<GameNoticeNode> notices = PlayerInfoScript.Instance.SaveData.PlayerData.Notices;
            int soft = PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency;

            Assert.True(Run(cb => CurrencyManager.Instance.GetDailyRewards(cb)));
            DailyRewardNoticeNode notice = (DailyRewardNoticeNode)Assert.Single(notices, n => n is DailyRewardNoticeNode);
            // The first day's reward (db_DailyReward row "0", SoftCurrency:500) came with the reply.
            Assert.Equal(soft + 500, PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency);
            // As GameNoticeManager shows it: the daily reward popup opens on that day's tiles and
            // its claim keeps the day.
            notice.PopulateAndStart();
            Assert.True(notice.IsActive());
            Assert.True(Pump(() => UIManager.Instance.TopScreen() is DailyRewardController && !UIManager.Instance.isScreenBusy));
            DailyRewardController popup = (DailyRewardController)UIManager.Instance.TopScreen();
            Assert.Equal(8, popup.GetComponentsInChildren<DailyRewardTileScript>().Length);
            popup.OnClickClaim();
            Assert.True(Pump(() => !(UIManager.Instance.TopScreen() is DailyRewardController)));
            Assert.Equal(0, PlayerInfoScript.Instance.SaveData.PlayerData.DailyRewardNotificationProgress);
            Assert.DoesNotContain(notices, n => n is DailyRewardNoticeNode);

            // Later the same day: no new notice, nothing granted.
            Assert.True(Run(cb => CurrencyManager.Instance.GetDailyRewards(cb)));
            Assert.DoesNotContain(notices, n => n is DailyRewardNoticeNode);
            Assert.Equal(soft + 500, PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency);
        }

        [Fact]
        public void TheLeaderboardRanksPlayersByEloAndShowsRankMovement()
        {
            GameServer.Player rival = Login("pf_rival");
            GameServer.Player me = Login("pf_me");
            rival.PvpJoined = true;
            rival.PvpElo = 1200;
            me.PvpElo = 1100;
            List<WPLeaderboard> boards = new List<WPLeaderboard>();
            ICMultiplayer.Instance.onProcessLeaderboard += (type, board) => boards.Add(board);

            Multiplayer.Multiplayer.GetUserLeaderboard(TheSession).Execute();
            Assert.True(Pump(() => boards.Count == 1));
            Assert.Equal(2, boards[0].myrank);
            Assert.Equal(new[] { "pf_rival", "pf_me" }, boards[0].leaderboard.ConvertAll(e => e.playername));
            Assert.Equal(new[] { 1200, 1100 }, boards[0].leaderboard.ConvertAll(e => e.rankpoint));

            // The names seen before get their rank movement on the next fetch.
            me.PvpElo = 1300;
            Multiplayer.Multiplayer.GetUserLeaderboard(TheSession).Execute();
            Assert.True(Pump(() => boards.Count == 2));
            Assert.Equal(1, boards[1].myrank);
            WPLeaderboardEntry mine = boards[1].leaderboard.Find(e => e.playername == "pf_me");
            Assert.Equal(1, mine.rank);
            Assert.Equal(-1, mine.rankpointdelta);
        }
    }
}
