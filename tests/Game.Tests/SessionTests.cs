using System;
using System.Net;
using System.Net.Sockets;
using MisaFen;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class SessionTests
    {
        private readonly ITestOutputHelper mOut;

        public SessionTests(ITestOutputHelper output)
        {
            mOut = output;
        }

        [Fact]
        public void Probe()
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
                SceneManager.LoadScene("StartUpScene");
                System.Diagnostics.Stopwatch w = System.Diagnostics.Stopwatch.StartNew();
                int f = 0;
                while (w.Elapsed.TotalSeconds < 20)
                {
                    UnityEngine.Internal.Player.RunFrame();
                    System.Threading.Thread.Sleep(1);
                    if (++f % 100 == 0)
                    {
                        mOut.WriteLine(f + " scene " + GameHost.ActiveScene + " has " + SessionManager.HasInstance + " state " + (SessionManager.HasInstance ? SessionManager.Instance.State.ToString() : "") + " json " + (LoadingManager.HasInstance ? LoadingManager.Instance.CurrentLoadingJson : ""));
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
