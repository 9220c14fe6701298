using System;
using System.Collections.Generic;
using MisaFen;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The store's jobs against the in-process server (gacha, grab bag, bag token, cash contract, a
    /// refused real-money purchase, the Store and Gacha tabs) and the offer schedule and limit rules.
    /// </summary>
    public class StoreTests
    {
        private static WPResourceData Resources
        {
            get { return Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData; }
        }

        [Fact]
        public void GachaOpenedWithTheDailyTokenPutsItsRewardsInThePlayersData()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd();
                Assert.Equal(1, Resources.GetCurrencyAmount("GachaToken_Daily"));
                GachaEventStatus status = new GachaEventStatus();
                status.Event = DataManager<GachaEventDataManager, GachaEventData>.Instance.GetData("GE_Basic", true);
                status.Active = true;
                bool answered = false;
                bool succeeded = false;

                Singleton<GachaManager>.Instance.OpenGacha(status, true, 1, 0, (success, dict) => { answered = true; succeeded = success; });

                Assert.True(GameHost.RunWall(() => answered, 10));
                Assert.True(succeeded);
                Assert.Single(Singleton<GachaManager>.Instance.RewardEntries);
                RewardEntry reward = Singleton<GachaManager>.Instance.RewardEntries[0];
                GameServer.Player account = GameServer.PlayerStore.ById(SessionManager.Instance.PlayerID);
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
            // The server's default: receipts are refused.
            GameServer.Server.AcceptPurchases = false;
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd();
                StoreData package = DataManager<StoreDataManager, StoreData>.Instance.GetData("HC_Pack_Small", true);
                int hardCurrency = Resources.GetCurrencyAmount("HardCurrency");
                KFFIAPManager.TransactionResultType? result = null;
                WPIAPManager.Init();
                WPIAPManager.Instance.onPurchaseRequestComplete += r => result = r;

                Assert.True(WPIAPManager.Instance.PurchaseProduct(package.ProductID, package.ID));

                Assert.True(GameHost.RunWall(() => result != null, 10));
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
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd();
                GameServer.PlayerStore.ById(SessionManager.Instance.PlayerID).Currencies["HardCurrency"] = 80;
                bool? listed = null;
                Singleton<GrabBagManager>.Instance.RequestPurchasableBags(GrabBagManager.RequestBagsFilter.Currency, ok => listed = ok, true);
                Assert.True(GameHost.RunWall(() => listed != null, 10));
                Assert.True(listed.Value);
                Assert.True(Singleton<GrabBagManager>.Instance.purchaseableGrabBags.ContainsKey("Bag_Basic"));

                List<GrabBagOpenData> opened = null;
                ICMultiplayer.Instance.onProcessGrabBagOpen += (items, transaction) => opened = items;
                Singleton<GrabBagManager>.Instance.RequestGrabBagBuyOpen("Bag_Basic", 1, true, null);

                Assert.True(GameHost.RunWall(() => opened != null, 10));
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

        private static GameServer.Player Account
        {
            get { return GameServer.PlayerStore.ById(SessionManager.Instance.PlayerID); }
        }

        /// <summary>
        /// After a change to the account on the server, the client reads its currencies again as
        /// its login load does.
        /// </summary>
        private static void ReloadCurrencies()
        {
            bool? loaded = null;
            Multiplayer.Multiplayer.GetAllCurrency(SessionManager.Instance.theSession, (success, dict) => loaded = success).Execute();
            Assert.True(GameHost.RunWall(() => loaded != null, 10));
            Assert.True(loaded.Value);
        }

        [Fact]
        public void BagTokenThePlayerHoldsIsListedInTheInventoryAsItsBagAndOpensIt()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd();
                Account.Currencies["BagToken_Basic"] = 2;
                ReloadCurrencies();
                Assert.True(BottomMenuController.Instance.OnClickButtonScreenInfo("Inventory", null), "inventory tab");
                InventoryController inventory = null;
                Assert.True(GameHost.RunWall(() => (inventory = UIManager.Instance.TopScreen() as InventoryController) != null && GameHost.Settled()), "inventory screen");
                ScrollerController scroller = inventory.GetComponentInChildren<ScrollerController>();
                Assert.True(GameHost.RunWall(() => scroller.GetData() != null && scroller.GetData().Length > 0), "loot");

                // db_GrabBags Bag_Token_Basic costs BagToken_Basic:1: the token is listed as that bag.
                Assert.Contains(scroller.GetData(), d => ((InventoryController.ScrollerDataLoot)d).inventoryData.ID == "BagToken_Basic");
                List<GrabBag> bags = Singleton<GrabBagManager>.Instance.tokenGrabBags["BagToken_Basic"];
                Assert.Equal("Bag_Token_Basic", bags[0].Data.ID);
                Assert.True(bags[0].useToken);

                // Its tile opens the bag's screen, whose Open takes one token and reveals the items.
                InventoryTileScript tile = null;
                Assert.True(GameHost.RunWall(() => (tile = Array.Find(UnityEngine.Object.FindObjectsOfType<InventoryTileScript>(), t => t.data is CurrencyData c && c.ID == "BagToken_Basic")) != null), "token tile");
                tile.OnClickItem();
                GrabBagModalScript bagScreen = null;
                Assert.True(GameHost.RunWall(() => (bagScreen = UIManager.Instance.TopScreen() as GrabBagModalScript) != null && GameHost.Settled()), "bag screen");
                List<GrabBagOpenData> opened = null;
                ICMultiplayer.Instance.onProcessGrabBagOpen += (items, transaction) => opened = items;
                bagScreen.OnClickOpen();
                Assert.True(GameHost.RunWall(() => opened != null, 10));
                Assert.Equal(3, opened.Count);
                Assert.Equal(1, Resources.GetCurrencyAmount("BagToken_Basic"));
                Assert.Equal(1, Account.Currencies["BagToken_Basic"]);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void CashContractTokenStartsItsContractAtTheMainMenuAndItsFirstDropOpensFromThere()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd("gate_hc_contract");
                WPPlayerData player = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
                // The login check found no contract: every db_CashContract row is offered.
                Assert.Null(player.CashContract);
                Assert.NotNull(player.ValidCashContractOffers.GetOffer("CC_1"));

                Account.Currencies["CashContractToken_1"] = 1;
                ReloadCurrencies();
                bool checkedContract = false;
                MainMenuController.Instance.CashContractCheck(() => checkedContract = true).Execute();

                Assert.True(GameHost.RunWall(() => checkedContract, 10));
                Assert.Equal("CC_1", player.CashContract.CashContractID);
                Assert.Equal(0, Resources.GetCurrencyAmount("CashContractToken_1"));
                Assert.Equal(LORNETIALocalization.Get("!!CASH_CONTRACT_NEW_TITLE"), Singleton<SimplePopupController>.Instance.CurrentPopup.Title);
                Assert.True(player.CashContract.IsBagReadyToOpen());

                // The contract button opens the first drop at once: its bag (db_CashContract Rewards
                // "CashContractToken_1:1,SoftCurrency:1000": the bag of that cost, Bag_Contract_1,
                // two pulls) and the bonus.
                Singleton<SimplePopupController>.Instance.OnClickOK();
                MainMenuController.Instance.OnClickContractBag();
                GrabBagModalScript bagScreen = null;
                Assert.True(GameHost.RunWall(() => (bagScreen = UIManager.Instance.TopScreen() as GrabBagModalScript) != null && GameHost.Settled()), "bag screen");
                List<GrabBagOpenData> opened = null;
                ICMultiplayer.Instance.onProcessGrabBagOpen += (items, transaction) => opened = items;
                bagScreen.OnClickOpen();
                Assert.True(GameHost.RunWall(() => opened != null && player.CashContract.BagCountAlreadyClaimed == 1, 10));
                Assert.Equal(2, opened.Count);
                Assert.Equal("Bag_Contract_1", opened[0].bagID);
                Assert.True(Resources.GetCurrencyAmount("SoftCurrency") >= 1000);

                // The next drop waits DropIntervalInHours. Once the bag and its items are revealed
                // (a tap each), the screen closes onto the running contract's details.
                Assert.False(player.CashContract.IsBagReadyToOpen());
                Assert.True(GameHost.RunWall(() =>
                {
                    bagScreen.OnClickNextPrize();
                    return UIManager.Instance.TopScreen() is CashContractDetailsController && GameHost.Settled();
                }), "contract details");
            }
            finally
            {
                server.Stop();
            }
        }

        private const string LISTED = "Offer_Listed";

        /// <summary>
        /// The engine reset, with the server's offer segmentation listing LISTED only (set as the
        /// game's own override does) and server time now.
        /// </summary>
        private static void OffersSetup()
        {
            GameHost.Reset();
            TFUtils.ServerTimeDiff = TimeSpan.Zero;
            GameSegmentationManager segmentation = DetachedSingleton<GameSegmentationManager>.Instance;
            segmentation.SetOffers(new Dictionary<string, string[]> { { "OfferGroup_Test", new[] { LISTED } } }, true);
            segmentation.Initialize();
            Assert.True(GameHost.RunWall(() => segmentation.IsReady, 10));
            segmentation.Reload();
            Assert.True(GameHost.RunWall(() => segmentation.IsReady && segmentation.allOfferIds.Contains(LISTED), 10));
        }

        private static string Date(TimeSpan fromNow)
        {
            return (DateTime.UtcNow + fromNow).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        private static long SecondsAgo(TimeSpan ago)
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds() - (long)ago.TotalSeconds;
        }

        /// <summary>
        /// An offer row as GET_OFFERS carries it: id, package, stock 1, and the given columns.
        /// </summary>
        private static OffersData Offer(string id, params object[] columns)
        {
            Dictionary<string, object> row = new Dictionary<string, object>
            {
                { "OffersID", id },
                { "HardCurrencyPackageID", "HC_Pack_Small" },
                { "StockQuantity", 1 },
            };
            for (int i = 0; i + 1 < columns.Length; i += 2)
            {
                row[(string)columns[i]] = columns[i + 1];
            }
            OffersData offer = new OffersData();
            offer.Populate(row);
            return offer;
        }

        [Fact]
        public void OfferIsActiveOnlyBetweenItsStartAndEndDates()
        {
            OffersSetup();
            TimeSpan day = TimeSpan.FromDays(1);

            Assert.True(Offer(LISTED, "StartDate", Date(-day), "EndDate", Date(day)).IsActive());
            Assert.False(Offer(LISTED, "StartDate", Date(day), "EndDate", Date(day + day)).IsActive());
            Assert.False(Offer(LISTED, "StartDate", Date(-day - day), "EndDate", Date(-day)).IsActive());
        }

        [Fact]
        public void OfferWithoutStockIsInactiveAndBuyingTheLastOneEndsIt()
        {
            OffersSetup();
            Assert.False(Offer(LISTED, "StockQuantity", 0).IsActive());

            OffersData offer = Offer(LISTED);
            Assert.True(offer.IsActive());
            offer.DecrementStock();
            Assert.False(offer.IsActive());
        }

        [Fact]
        public void OfferTheServerSegmentationDoesNotListIsInactive()
        {
            OffersSetup();
            Assert.True(Offer(LISTED).IsActive());
            Assert.False(Offer("Offer_Unlisted").IsActive());
        }

        [Fact]
        public void LimitedTimeOfferRunsOnItsOwnTimerOnceSeen()
        {
            OffersSetup();
            TimeSpan hour = TimeSpan.FromHours(1);

            // Not yet seen: it needs the segmentation list like any offer.
            Assert.False(Offer("Offer_Unlisted", "Duration", 120).IsActive());
            // Seen an hour ago with two hours to run: active though unlisted, ends at seen + duration.
            OffersData running = Offer("Offer_Unlisted", "Duration", 120, "SeenTime", SecondsAgo(hour));
            Assert.True(running.IsActive());
            Assert.Equal(running.OfferInteractedDate.Value.AddMinutes(120), running.GetExpirationTime());
            // Seen three hours ago: its two hours are over.
            Assert.False(Offer(LISTED, "Duration", 120, "SeenTime", SecondsAgo(hour + hour + hour)).IsActive());
        }

        [Fact]
        public void MagnetOfferOutsideItsDatesStaysActiveWhileItsTimerRuns()
        {
            OffersSetup();
            TimeSpan day = TimeSpan.FromDays(1);
            TimeSpan hour = TimeSpan.FromHours(1);

            Assert.True(Offer("Offer_Unlisted", "Magnet", true, "Duration", 120, "StartDate", Date(-day - day), "EndDate", Date(-day), "SeenTime", SecondsAgo(hour)).IsActive());
            Assert.False(Offer("Offer_Unlisted", "Magnet", true, "Duration", 120, "StartDate", Date(-day - day), "EndDate", Date(-day), "SeenTime", SecondsAgo(hour + hour + hour)).IsActive());
            Assert.False(Offer("Offer_Unlisted", "Magnet", true, "Duration", 120, "StartDate", Date(-day - day), "EndDate", Date(-day)).IsActive());
        }

        [Fact]
        public void OfferScheduleSetsTheDatesFromTheFirstValidWindowRunningNow()
        {
            OffersSetup();
            TimeSpan day = TimeSpan.FromDays(1);
            List<object> schedules = new List<object>
            {
                // End before start: dropped.
                new List<object> { Date(-day), Date(-day - day) },
                // Over: kept but not running.
                new List<object> { Date(-day - day - day), Date(-day - day) },
                new List<object> { Date(-day), Date(day) },
            };

            OffersData offer = Offer(LISTED, "schedules", schedules);

            Assert.True(offer.IsActive());
            Assert.Equal(DateTime.Parse(Date(day)), offer.EndDate);
            Assert.Equal(DateTime.Parse(Date(day)), offer.GetExpirationTime());
            Assert.False(Offer(LISTED, "schedules", new List<object> { new List<object> { Date(day), Date(day + day) } }, "StartDate", Date(day)).IsActive());
        }

        private static string TopName()
        {
            UIScreen top = UIManager.Instance.TopScreen();
            return top == null ? null : top.m_PrefabShortName;
        }

        [Fact]
        public void StoreAndGachaTabsOpenTheirScreensAndAGachaTileOpensItsDetails()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd();
                Assert.True(BottomMenuController.Instance.OnClickButton(MenuType.Store));
                Assert.True(GameHost.RunWall(() => TopName() == StoreMain.PREFAB_NAME && GameHost.Settled(), 10), TopName());

                Assert.True(BottomMenuController.Instance.OnClickButton(MenuType.Gacha));
                Assert.True(GameHost.RunWall(() => TopName() == GachaMainController.prefabName && GameHost.Settled(), 10), TopName());
                GachaMainController main = (GachaMainController)UIManager.Instance.TopScreen();
                Assert.Equal(GachaMainController.GetAvailableLootEvents(true).Count, main.tileRoot.childCount);
                Assert.True(main.tileRoot.childCount > 0);

                main.tileRoot.GetChild(0).GetComponent<GachaTileScript>().OnClick();
                Assert.True(GameHost.RunWall(() => TopName() == GachaDetailController.PREFAB_NAME && GameHost.Settled(), 10), TopName());
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
