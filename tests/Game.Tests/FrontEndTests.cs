using System;
using System.Net;
using System.Net.Sockets;
using MisaFen;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class FrontEndTests
    {
        private readonly ITestOutputHelper mOut;

        public FrontEndTests(ITestOutputHelper output)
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
        public void Explore()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            GameServer.ServerHandle server = GameServer.Server.Start(port);
            Environment.SetEnvironmentVariable("GAME_SERVER_PORT", port.ToString());
            try
            {
                GameHost.Reset();
                new UnityEngine.GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
                SessionManager.Instance.Login("fe-test", string.Empty, string.Empty, string.Empty);
                bool ready = RunWall(() => SessionManager.Instance.IsReady() || SessionManager.Instance.UserLoginFailed, 20);
                mOut.WriteLine("ready " + ready + " state " + SessionManager.Instance.State);
                SceneManager.LoadScene("FrontEndScene");
                RunWall(() => false, 5);
                UIScreen top = UIManager.Instance.TopScreen();
                mOut.WriteLine("top " + (top == null ? "null" : top.m_PrefabShortName));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
