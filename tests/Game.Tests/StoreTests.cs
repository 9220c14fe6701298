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
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            SessionManager.Instance.Login(name, string.Empty, string.Empty, string.Empty);
            Wait(() => SessionManager.Instance.IsReady() || SessionManager.Instance.UserLoginFailed, 30);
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

        private static WPResourceData Resources
        {
            get { return Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData; }
        }

        [Fact]
        public void GachaOpenedWithTheDailyTokenPutsItsRewardsInThePlayersData()
        {
            string name = "gacha-" + Guid.NewGuid().ToString("N");
            GameServer.ServerHandle server = LoginNewPlayer(name);
            try
            {
                Assert.Equal(1, Resources.GetCurrencyAmount("GachaToken_Daily"));
                GachaEventStatus status = new GachaEventStatus();
                status.Event = DataManager<GachaEventDataManager, GachaEventData>.Instance.GetData("GE_Basic", true);
                status.Active = true;
                bool answered = false;
                bool succeeded = false;

                Singleton<GachaManager>.Instance.OpenGacha(status, true, 1, 0, (success, dict) => { answered = true; succeeded = success; });

                Assert.True(Wait(() => answered, 10));
                Assert.True(succeeded);
                Assert.Single(Singleton<GachaManager>.Instance.RewardEntries);
                RewardEntry reward = Singleton<GachaManager>.Instance.RewardEntries[0];
                GameServer.Player account = GameServer.PlayerStore.ByName(name);
                Assert.Equal(account.Currencies[reward.ItemRewarded.GetItemID()], Resources.GetCurrencyAmount(reward.ItemRewarded.GetItemID()));
                Assert.True(Resources.GetCurrencyAmount(reward.ItemRewarded.GetItemID()) >= reward.Amount);
                Assert.Equal(0, Resources.GetCurrencyAmount("GachaToken_Daily"));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void RealMoneyPurchaseIsRefusedByTheServerAndThePlayerIsToldSo()
        {
            GameServer.ServerHandle server = LoginNewPlayer("iap-" + Guid.NewGuid().ToString("N"));
            try
            {
                StoreData package = DataManager<StoreDataManager, StoreData>.Instance.GetData("HC_Pack_Small", true);
                int hardCurrency = Resources.GetCurrencyAmount("HardCurrency");
                KFFIAPManager.TransactionResultType? result = null;
                WPIAPManager.Init();
                WPIAPManager.Instance.onPurchaseRequestComplete += r => result = r;

                Assert.True(WPIAPManager.Instance.PurchaseProduct(package.ProductID, package.ID));

                Assert.True(Wait(() => result != null, 10));
                Assert.Equal(KFFIAPManager.TransactionResultType.InvalidReceipt, result);
                SimplePopupController.PopupData popup = Singleton<SimplePopupController>.Instance.CurrentPopup;
                Assert.NotNull(popup);
                Assert.Equal(LORNETIALocalization.Get("!!PURCHASE_FAILURE_TITLE"), popup.Title);
                Assert.Equal(LORNETIALocalization.Get("!!PURCHASE_FAILURE_TRY_AGAIN"), popup.Body);
                Assert.Equal(hardCurrency, Resources.GetCurrencyAmount("HardCurrency"));
                Assert.Equal(0, KFFIAPManager.Instance.IncompletePurchaseCount);
                Assert.DoesNotContain("m_ProductID", PlayerPrefs.GetString("pendingPurchases", string.Empty));
                Assert.False(WPIAPManager.Instance.isPurchasing);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void GrabBagIsBoughtWithHardCurrencyAndOpensIntoItsItems()
        {
            string name = "bag-" + Guid.NewGuid().ToString("N");
            GameServer.ServerHandle server = LoginNewPlayer(name);
            try
            {
                GameServer.PlayerStore.ByName(name).Currencies["HardCurrency"] = 80;
                bool? listed = null;
                Singleton<GrabBagManager>.Instance.RequestPurchasableBags(GrabBagManager.RequestBagsFilter.Currency, ok => listed = ok, true);
                Assert.True(Wait(() => listed != null, 10));
                Assert.True(listed.Value);
                Assert.True(Singleton<GrabBagManager>.Instance.purchaseableGrabBags.ContainsKey("Bag_Basic"));

                List<GrabBagOpenData> opened = null;
                ICMultiplayer.Instance.onProcessGrabBagOpen += (items, transaction) => opened = items;
                Singleton<GrabBagManager>.Instance.RequestGrabBagBuyOpen("Bag_Basic", 1, true, null);

                Assert.True(Wait(() => opened != null, 10));
                Assert.Equal(3, opened.Count);
                Assert.Equal(30, Resources.GetCurrencyAmount("HardCurrency"));
                Dictionary<string, int> balances = new Dictionary<string, int>();
                foreach (GrabBagOpenData item in opened)
                {
                    balances[item.itemID] = item.balance;
                }
                foreach (KeyValuePair<string, int> balance in balances)
                {
                    Assert.Equal(balance.Value, Resources.GetCurrencyAmount(balance.Key));
                }
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
