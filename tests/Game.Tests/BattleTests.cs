using System;
using System.Net;
using System.Net.Sockets;
using MisaFen;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class BattleTests
    {
        private readonly ITestOutputHelper mOut;

        public BattleTests(ITestOutputHelper output)
        {
            mOut = output;
        }

        private static bool RunWall(Func<bool> cond, double seconds)
        {
            System.Diagnostics.Stopwatch w = System.Diagnostics.Stopwatch.StartNew();
            while (!cond() && w.Elapsed.TotalSeconds < seconds)
            {
                UnityEngine.Internal.Player.RunFrame();
                System.Threading.Thread.Sleep(1);
            }
            return cond();
        }

        [Fact]
        public void ExploreBattle()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            GameServer.PlayerStore.StatePath = null;
            GameServer.ServerHandle server = GameServer.Server.Start(port);
            Environment.SetEnvironmentVariable("GAME_SERVER_PORT", port.ToString());
            try
            {
                GameHost.Reset();
                new UnityEngine.GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
                SessionManager.Instance.Login("battle-test", string.Empty, string.Empty, string.Empty);
                bool ready = RunWall(() => SessionManager.Instance.IsReady() || SessionManager.Instance.UserLoginFailed, 20);
                mOut.WriteLine("ready " + ready + " state " + SessionManager.Instance.State + " pi " + PlayerInfoScript.Instance.IsInitialized);
                DataManager<TutorialDataManager, TutorialState>.Instance.Deserialize(new object[] { "Backstage4" });
                bool answered = false;
                Multiplayer.Multiplayer.GetWrestlers(SessionManager.Instance.theSession, (success, dict) => answered = true).Execute();
                RunWall(() => answered, 10);
                mOut.WriteLine("wrestlers " + PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Count);
                mOut.WriteLine("ftue " + TutorialController.Instance.IsFTUEComplete());
                QuestData quest = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty("Q_Book_1_A_001", PlayerInfoScript.Instance.SaveData.PlayerData.GetGameDifficulty());
                PlayerInfoScript.Instance.StateData.SetActiveQuest(quest, quest.League);
                SceneManager.LoadScene("FrontEndScene");
                RunWall(() => false, 2);
                mOut.WriteLine("scene " + GameHost.ActiveScene);
                PVEPrepScreenController.sLoadBattleScene(quest);
                bool inBattle = RunWall(() => WPGame.HasInstance, 20);
                mOut.WriteLine("battle " + inBattle + " scene " + GameHost.ActiveScene);
                bool aivsai = false;
                GameState last = (GameState)(-1);
                System.Diagnostics.Stopwatch w = System.Diagnostics.Stopwatch.StartNew();
                int f = 0;
                while (w.Elapsed.TotalSeconds < 20)
                {
                    UnityEngine.Internal.Player.RunFrame();
                    f++;
                    if (WPGame.HasInstance)
                    {
                        if (!aivsai)
                        {
                            WPGame.Instance.SetAIvsAI(true);
                            aivsai = true;
                        }
                        GameState s = WPGame.Instance.GetCurrentGameState();
                        if (s != last)
                        {
                            mOut.WriteLine(f + " state " + s);
                            if (s == GameState.WrestlerEntrance)
                            {
                                foreach (PlayerState p in WPGame.Instance.AllPlayers)
                                {
                                    mOut.WriteLine("  player " + p.Type + " " + p.Wrestler.Form.ID + " prefab " + p.Wrestler.Prefab + " hp " + p.HP);
                                }
                                WrestlerFightController wfc = WrestlerFightController.Instance;
                                mOut.WriteLine("  wrestlers " + wfc.AllWrestlers.Count + " [0] " + (wfc.Wrestlers[0] == null ? "null" : wfc.Wrestlers[0].name) + " [1] " + (wfc.Wrestlers[1] == null ? "null" : wfc.Wrestlers[1].name));
                            }
                            last = s;
                        }
                    }
                }
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
