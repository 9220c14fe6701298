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

        private static string Top()
        {
            UIScreen top = UIManager.Instance.TopScreen();
            return top == null ? "-" : top.m_PrefabShortName;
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
                new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
                GameObject pn = new GameObject("PubNubManagerManager");
                pn.AddComponent<PubNubManagerManager>();
                pn.AddComponent<PersistentObject>();
                SessionManager.Instance.Login("leader-" + Guid.NewGuid().ToString("N"), string.Empty, string.Empty, string.Empty);
                bool ready = Wait(() => SessionManager.Instance.IsReady() || SessionManager.Instance.UserLoginFailed, 30);
                string leader = SessionManager.Instance.PlayerID.Substring(0, 8);
                mOut.WriteLine("ready " + ready + " state " + SessionManager.Instance.State);
                SceneManager.LoadScene("FrontEndScene");
                Wait(() => false, 3);
                mOut.WriteLine("pubnub " + (PubNubManager.Instance != null) + " init " + (PubNubManager.Instance != null && PubNubManager.Instance.Initialized) + " sub " + ICMultiplayer.Instance.subscribedPlayerChannel + " top " + Top());
                BottomMenuController.Instance.OnClickAllianceMenu();
                Wait(() => UIManager.Instance.TopScreen() is FactionSearchController, 5);
                mOut.WriteLine("top " + Top());
                FactionSearchController search = (FactionSearchController)UIManager.Instance.TopScreen();
                Wait(() => !ICMultiplayer.Instance.IsBlocked(), 5);
                search.OnClickCreate();
                Wait(() => UIManager.Instance.TopScreen() is FactionEditController, 5);
                mOut.WriteLine("top " + Top());
                FactionEditController edit = (FactionEditController)UIManager.Instance.TopScreen();
                edit.transform.Find("Name").GetComponent<UnityEngine.UI.InputField>().text = "Test Faction " + leader;
                edit.transform.Find("Description").GetComponent<UnityEngine.UI.InputField>().text = "we are badword people";
                edit.OnClickConfirm();
                Wait(() => AllianceManager.Instance.PlayerAlliance.hasRealAllianceName(), 10);
                mOut.WriteLine("alliance " + AllianceManager.Instance.PlayerAlliance.Name + " / " + AllianceManager.Instance.PlayerAlliance.Description + " id " + AllianceManager.Instance.PlayerAlliance.ID);
                Wait(() => false, 1);
                mOut.WriteLine("top " + Top() + " subscribed faction " + ChatChannelManager.Instance.IsSubscribedToFaction());

                search.transform.Find("Search").GetComponent<UnityEngine.UI.InputField>().text = "test faction " + leader;
                search.OnClickSearch();
                Wait(() => AllianceManager.Instance.LastSearchResult.Count > 0, 5);
                mOut.WriteLine("found " + AllianceManager.Instance.LastSearchResult.Count + " blocked " + ICMultiplayer.Instance.IsBlocked());

                BottomMenuController.Instance.OnClickAllianceMenu();
                Wait(() => UIManager.Instance.TopScreen() is FactionHomeController, 5);
                mOut.WriteLine("top " + Top());
                FactionHomeController home = (FactionHomeController)UIManager.Instance.TopScreen();
                home.transform.Find("ChatInput").GetComponent<UnityEngine.UI.InputField>().text = "hello badword";
                home.OnClickSend();
                FactionChatChannel channel = (FactionChatChannel)ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION);
                Wait(() => channel.chatEntries.Count > 0, 5);
                foreach (ChatEntryInfo e in channel.chatEntries) mOut.WriteLine("chat " + e.UserName + ": " + e.Message);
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
