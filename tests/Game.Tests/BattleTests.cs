using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using MisaFen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The battle: a returning player (FTUE done) starts quest Q_Book_1_A_001 from the front end
    /// as the PVE prep screen does (server StartMatch, LoadingScreen, BattleScene), then the
    /// board, the turns and the end of the match run on the stand-in.
    /// </summary>
    public class BattleTests : IDisposable
    {
        private const string QUEST = "Q_Book_1_A_001";

        private readonly GameServer.ServerHandle mServer;

        public BattleTests()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            GameServer.PlayerStore.StatePath = null;
            mServer = GameServer.Server.Start(port);
            Environment.SetEnvironmentVariable("GAME_SERVER_PORT", port.ToString());

            // The battle loads each wrestler through its skin visual (WPGame.LoadWrestlerCoroutine,
            // UnloadWrestlers), which only the skin gate sets up: the shipped settings with gate_skin on.
            string shipped = System.IO.File.ReadAllText(System.IO.Path.Combine(GameHost.Root, "src", "StreamingAssets", "leanplum_variables.json"));
            mVariablesFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests", "leanplum-battle-" + Guid.NewGuid().ToString("N") + ".json");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(mVariablesFile));
            System.IO.File.WriteAllText(mVariablesFile, shipped.Replace("\"gate_skin\": false", "\"gate_skin\": true"));
            Environment.SetEnvironmentVariable("LEANPLUM_VARIABLES_FILE", mVariablesFile);
        }

        private readonly string mVariablesFile;

        public void Dispose()
        {
            mServer.Stop();
            Environment.SetEnvironmentVariable("LEANPLUM_VARIABLES_FILE", null);
            System.IO.File.Delete(mVariablesFile);
        }

        private static bool RunWall(Func<bool> condition, double seconds = 10)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
            {
                UnityEngine.Internal.Player.RunFrame();
            }
            return condition();
        }

        private static GameState State
        {
            get { return WPGame.HasInstance ? WPGame.Instance.GetCurrentGameState() : GameState.LoadingData; }
        }

        /// <summary>
        /// Logs in past the FTUE with the server's starting roster, goes to the front end and
        /// starts the quest's battle through PVEPrepScreenController.sLoadBattleScene; returns
        /// once the battle has loaded (WPGame exists).
        /// </summary>
        private static GameServer.Player StartBattle()
        {
            GameServer.Player account = GameServer.Game.NewPlayer("battle-" + Guid.NewGuid().ToString("N"));
            GameServer.PlayerStore.Add(account);

            GameHost.Reset();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            SessionManager.Instance.Login(account.Name, string.Empty, string.Empty, string.Empty);
            Assert.True(RunWall(() => SessionManager.Instance.IsReady() || SessionManager.Instance.UserLoginFailed), "login " + SessionManager.Instance.State);
            Assert.True(SessionManager.Instance.IsReady(), "state " + SessionManager.Instance.State);

            // A save past every tutorial: the roster of GET_ALL_WRESTLERS is taken only then.
            DataManager<TutorialDataManager, TutorialState>.Instance.DebugCompleteAllTutorials(false);
            bool answered = false;
            Multiplayer.Multiplayer.GetWrestlers(SessionManager.Instance.theSession, (success, dict) => answered = true).Execute();
            Assert.True(RunWall(() => answered), "roster");

            // The sound player lives from ConnectScene on and sets up on the front end's load.
            Assert.NotNull(LORNETIASoundPlayer.Instance);
            UnityEngine.Internal.Player.RunFrame();
            SceneManager.LoadScene("FrontEndScene");
            RunWall(() => false, 1);

            // What the campaign map and the prep screen's start button do.
            QuestData quest = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty(QUEST, PlayerInfoScript.Instance.SaveData.PlayerData.GetGameDifficulty());
            PlayerInfoScript.Instance.StateData.SetActiveQuest(quest, quest.League);
            PVEPrepScreenController.sLoadBattleScene(quest);
            Assert.True(RunWall(() => WPGame.HasInstance, 20), "battle scene not loaded");
            return account;
        }

        [Fact]
        public void AIVersusAIBattleRunsFromStartMatchToAKnockoutAndEndsTheMatchOnTheServer()
        {
            GameServer.Player account = StartBattle();
            Assert.NotNull(account.OpenMatch);
            WPGame game = WPGame.Instance;
            // The game's own AI-vs-AI mode plays the user's side too.
            game.SetAIvsAI(true);

            HashSet<GameState> seen = new HashSet<GameState>();
            Assert.True(RunWall(() =>
            {
                seen.Add(State);
                return State == GameState.P1Victory || State == GameState.P2Victory;
            }, 60), "no winner, state " + State);

            Assert.Contains(GameState.P1PlayingMove, seen);
            Assert.Contains(GameState.P2PlayingMove, seen);
            Assert.Equal(QUEST, PlayerInfoScript.Instance.StateData.CurrentActiveQuest.ID);
            PlayerState loser = State == GameState.P1Victory ? game.Players[1] : game.Players[0];
            // The match ends on the knocked-out side's turn.
            Assert.Equal(0, (int)loser.HP);

            // EndMatch reaches the server (which closes the open match) and its answer opens the
            // post-match screen.
            Assert.True(RunWall(() => account.OpenMatch == null && UnityEngine.Object.FindObjectOfType<PostMatchController>() != null, 15), "no EndMatch / post-match screen");
        }

        [Fact]
        public void APlayersSwapOnTheBoardMatchesDestroysRefillsAndDamagesTheOpponent()
        {
            StartBattle();
            WPGame game = WPGame.Instance;
            Assert.True(RunWall(() => State == GameState.P1Turn, 20), "no user turn, state " + State);
            PZGameBoard board = PZGameBoard.Instance;
            int cells = board.GetGridCellCount();
            Assert.Equal(cells, board.GetBlockCount());
            int opponentHP = game.Players[1].HP;

            // The board's own search gives a move that matches; the player drags one gem onto the
            // other through the cell's pointer events.
            Assert.True(board.AreThereAnyPotentialMatches(true, true));
            GemMatch move = board.GetPossibleMatchList()[0][0];
            PZGameGridCell from = move.SwappedGridCells[0];
            PZGameGridCell to = move.SwappedGridCells[1];
            HashSet<PZGameBlock> before = new HashSet<PZGameBlock>();
            foreach (PZGameGridCell cell in board.GetGridCells())
            {
                before.Add(cell.block);
            }
            PointerEventData data = new PointerEventData(EventSystem.current);
            data.pointerId = 0;
            from.OnPointerDown(data);
            data.pointerCurrentRaycast = new RaycastResult { gameObject = to.block.gameObject };
            from.OnDrag(data);

            Assert.True(RunWall(() => State != GameState.P1Turn, 5), "the swap was not taken");
            // The move has resolved once the turn passes on (to the opponent, or to the match's end).
            Assert.True(RunWall(() => State.ToString().StartsWith("P2") || State == GameState.P1Victory || State == GameState.WaitForRetry, 20), "move not resolved, state " + State);
            Assert.True(game.MatchList.Count >= 1 || game.Players[1].HP < opponentHP);
            // The matched gems were destroyed and the board refilled from above with new ones.
            int spawned = 0;
            foreach (PZGameGridCell cell in board.GetGridCells())
            {
                if (cell.block != null && !before.Contains(cell.block))
                {
                    spawned++;
                }
            }
            Assert.True(spawned >= 3, "new gems " + spawned);
            Assert.Equal(cells, board.GetBlockCount());
            Assert.True(game.Players[1].HP < opponentHP, "no damage: " + game.Players[1].HP);
        }

        [Fact]
        public void DamageFloorsHPAtZeroOrAtOneForAPlayerWhoCannotLoseAndHealingStopsAtMaxHP()
        {
            StartBattle();
            WPGame game = WPGame.Instance;
            Assert.True(RunWall(() => State == GameState.P1Turn, 20), "no user turn, state " + State);
            PlayerState opponent = game.Players[1];

            game.ApplyDamage(opponent, 100);
            Assert.Equal((int)opponent.MaxHP - 100, (int)opponent.HP);
            game.ApplyDamage(opponent, -1000000);
            Assert.Equal((int)opponent.MaxHP, (int)opponent.HP);
            game.ApplyDamage(opponent, (int)opponent.MaxHP + 500);
            Assert.Equal(0, (int)opponent.HP);

            game.ApplyDamage(opponent, -1000000);
            opponent.cantLose = true;
            game.ApplyDamage(opponent, (int)opponent.MaxHP + 500);
            Assert.Equal(1, (int)opponent.HP);
        }

        [Fact]
        public void AFullStrikeAbilityRunsItsTriggerScriptAndSpendsTheMeter()
        {
            StartBattle();
            WPGame game = WPGame.Instance;
            Assert.True(RunWall(() => State == GameState.P1Turn, 20), "no user turn, state " + State);
            AbilityState strike = game.Players[0].AbilitySet[0];
            Assert.Equal("AB_Horizon_Brave_Strike", strike.Item.Form.ID);
            Assert.False(strike.CanBeUsed());
            // As matches of its colour do, until the meter is full.
            strike.FillAbilityMeter(strike.GetMaxFillAmount());
            Assert.True(strike.CanBeUsed());
            int opponentHP = game.Players[1].HP;

            // Where the ability tray's tap ends: the ability sequence, which calls the trigger
            // script named by the ability's TriggerScriptData.
            BattleHudController.Instance.TriggerAbilitySequence(strike);
            Assert.True(RunWall(() => State == GameState.P1Ability, 5), "no ability state, state " + State);
            Assert.True(RunWall(() => State == GameState.P2Turn || State == GameState.P2AI || State == GameState.P2PlayingMove || State == GameState.P1Turn, 20), "ability not resolved, state " + State);
            Assert.Equal(0, (int)strike.CostFilled);
            Assert.True(game.Players[1].HP < opponentHP, "no damage: " + game.Players[1].HP);
        }
    }
}
