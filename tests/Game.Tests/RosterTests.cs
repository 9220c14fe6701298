using System;
using System.Net;
using System.Net.Sockets;
using MisaFen;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class RosterTests
    {
        private readonly ITestOutputHelper mOut;

        public RosterTests(ITestOutputHelper output)
        {
            mOut = output;
        }

        [Fact]
        public void Scratch()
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
                SessionManager.Instance.Login("roster-test", string.Empty, string.Empty, string.Empty);
                System.Diagnostics.Stopwatch w = System.Diagnostics.Stopwatch.StartNew();
                while (!(SessionManager.Instance.IsReady() || SessionManager.Instance.UserLoginFailed) && w.Elapsed.TotalSeconds < 20)
                {
                    UnityEngine.Internal.Player.RunFrame();
                    System.Threading.Thread.Sleep(1);
                }
                mOut.WriteLine("state " + SessionManager.Instance.State + " in " + w.Elapsed.TotalSeconds);
                foreach (WrestlerItem wr in PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers)
                {
                    mOut.WriteLine(wr.Form.ID + " lvl " + wr.Level + " xp " + wr.Xp + " gear " + wr.GearLevel + " canPromote " + wr.CanPromote() + " canLevel " + wr.CanLevelup());
                }
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
