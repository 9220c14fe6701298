using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using MisaFen;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class StoreTests
    {
        private readonly ITestOutputHelper mOut;

        public StoreTests(ITestOutputHelper output)
        {
            mOut = output;
        }

        /// <summary>
        /// Starts the server stand-in on a free port and logs a new player in through SessionManager.
        /// </summary>
        private static GameServer.ServerHandle LoginNewPlayer(string name)
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            GameServer.ServerHandle server = GameServer.Server.Start(port);
            Environment.SetEnvironmentVariable("GAME_SERVER_PORT", port.ToString());
            GameHost.Reset();
            SessionManager.Instance.Login(name, string.Empty, string.Empty, string.Empty);
            Assert.True(Wait(() => SessionManager.Instance.IsReady() || SessionManager.Instance.UserLoginFailed, 30));
            Assert.True(SessionManager.Instance.IsReady(), "state " + SessionManager.Instance.State);
            return server;
        }

        /// <summary>
        /// Runs frames until the condition holds or the seconds of real time (the server answers
        /// on its own threads) have passed.
        /// </summary>
        private static bool Wait(Func<bool> condition, double seconds)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                if (condition())
                {
                    return true;
                }
                UnityEngine.Internal.Player.RunFrame();
                System.Threading.Thread.Sleep(1);
            }
            return condition();
        }

        [Fact]
        public void Explore()
        {
            GameServer.ServerHandle server = LoginNewPlayer("store-" + Guid.NewGuid().ToString("N"));
            try
            {
                GachaEventData gacha = DataManager<GachaEventDataManager, GachaEventData>.Instance.GetData("GE_Basic", true);
                mOut.WriteLine("gacha " + (gacha == null ? "null" : gacha.ID));
                GachaEventStatus status = new GachaEventStatus();
                status.Event = gacha;
                status.Active = true;
                bool answered = false;
                bool ok = false;
                Singleton<GachaManager>.Instance.OpenGacha(status, true, 1, 0, (success, dict) => { answered = true; ok = success; });
                Wait(() => answered, 10);
                mOut.WriteLine("answered " + answered + " ok " + ok + " rewards " + (Singleton<GachaManager>.Instance.RewardEntries == null ? -1 : Singleton<GachaManager>.Instance.RewardEntries.Count));
                foreach (RewardEntry e in Singleton<GachaManager>.Instance.RewardEntries)
                {
                    mOut.WriteLine(" " + e.ItemRewarded.GetItemID() + " x" + e.Amount);
                }
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
