using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using MisaFen;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class FactionTests
    {
        private readonly ITestOutputHelper mOut;

        public FactionTests(ITestOutputHelper output)
        {
            mOut = output;
        }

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
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            GameServer.ServerHandle server = GameServer.Server.Start(port);
            Environment.SetEnvironmentVariable("GAME_SERVER_PORT", port.ToString());
            try
            {
                GameHost.Reset();
                GameObject pn = new GameObject("PubNubManagerManager");
                pn.AddComponent<PubNubManagerManager>();
                pn.AddComponent<PersistentObject>();
                new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
                string leader = "leader-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                SessionManager.Instance.Login(leader, string.Empty, string.Empty, string.Empty);
                bool ready = Wait(() => SessionManager.Instance.IsReady() || SessionManager.Instance.UserLoginFailed, 30);
                mOut.WriteLine("ready " + ready + " state " + SessionManager.Instance.State);
                Wait(() => false, 1);
                mOut.WriteLine("pubnub " + (PubNubManager.Instance != null) + " init " + (PubNubManager.Instance != null && PubNubManager.Instance.Initialized) + " sub " + ICMultiplayer.Instance.subscribedPlayerChannel);
                UIManager.Instance.QueuePush(FactionEditController.PREFAB_NAME);
                Wait(() => UIManager.Instance.TopScreen() is FactionEditController, 5);
                mOut.WriteLine("top " + (UIManager.Instance.TopScreen() == null ? "-" : UIManager.Instance.TopScreen().m_PrefabShortName));
                FactionEditController edit = (FactionEditController)UIManager.Instance.TopScreen();
                edit.transform.Find("Name").GetComponent<UnityEngine.UI.InputField>().text = "Test Faction " + leader;
                edit.transform.Find("Description").GetComponent<UnityEngine.UI.InputField>().text = "we are badword people";
                edit.OnClickConfirm();
                Wait(() => AllianceManager.Instance.PlayerAlliance.hasRealAllianceName(), 10);
                mOut.WriteLine("alliance " + AllianceManager.Instance.PlayerAlliance.Name + " / " + AllianceManager.Instance.PlayerAlliance.Description + " id " + AllianceManager.Instance.PlayerAlliance.ID);
                Wait(() => false, 1);
                mOut.WriteLine("top " + (UIManager.Instance.TopScreen() == null ? "-" : UIManager.Instance.TopScreen().m_PrefabShortName) + " subscribed faction " + ChatChannelManager.Instance.IsSubscribedToFaction());

                UIManager.Instance.QueuePush(FactionSearchController.PREFAB_NAME);
                Wait(() => UIManager.Instance.TopScreen() is FactionSearchController, 5);
                mOut.WriteLine("top " + (UIManager.Instance.TopScreen() == null ? "-" : UIManager.Instance.TopScreen().m_PrefabShortName));
                FactionSearchController search = (FactionSearchController)UIManager.Instance.TopScreen();
                Wait(() => !ICMultiplayer.Instance.IsBlocked(), 5);
                search.transform.Find("Search").GetComponent<UnityEngine.UI.InputField>().text = "test faction " + leader;
                search.OnClickSearch();
                Wait(() => AllianceManager.Instance.LastSearchResult.Count > 0, 5);
                mOut.WriteLine("found " + AllianceManager.Instance.LastSearchResult.Count + " blocked " + ICMultiplayer.Instance.IsBlocked());
            }
            catch (Exception e)
            {
                mOut.WriteLine(e.ToString());
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
