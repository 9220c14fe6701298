using System;
using MisaFen;
using Xunit;

namespace Game.Tests
{
    public class EventsTests
    {
        [Fact]
        public void Scratch()
        {
            GameHost.Reset();
            System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            GameServer.PlayerStore.StatePath = null;
            GameServer.ServerHandle server = GameServer.Server.Start(port);
            Environment.SetEnvironmentVariable("GAME_SERVER_PORT", server.Port.ToString());
            try
            {
                new UnityEngine.GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
                SessionManager mgr = Singleton<SessionManager>.Instance;
                mgr.Login("pf_one", string.Empty, "pf-device", string.Empty);
                DateTime end = DateTime.UtcNow.AddSeconds(20);
                while (!(mgr.IsReady() || mgr.UserLoginFailed) && DateTime.UtcNow < end)
                {
                    UnityEngine.Internal.Player.RunFrame();
                    System.Threading.Thread.Sleep(2);
                }
                Assert.True(mgr.IsReady(), "state " + mgr.State);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
