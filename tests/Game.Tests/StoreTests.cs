using System;
using System.Collections.Generic;
using System.Linq;
using MisaFen;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The store's jobs against the in-process server (gacha, grab bag, bag token, cash contract, a
    /// refused and accepted real-money purchases, offers, the Store and Gacha tabs) and the offer
    /// schedule and limit rules.
    /// </summary>
    public class StoreTests
    {
        private static WPResourceData Resources
        {
            get { return Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData; }
        }

        private static GachaDetailController OpenGacha(int tile)
        {
            Assert.True(BottomMenuController.Instance.OnClickButton(MenuType.Gacha));
            GameHost.Top<GachaMainController>().tileRoot.GetChild(tile).GetComponent<GachaTileScript>().OnClick();
            return GameHost.Top<GachaDetailController>();
        }

        /// <summary>
        /// The claim button's pull of count boxes, then the reveal as the player goes through it: a
        /// tap on the box, the items one by one on the trays (shard counts shown go to
        /// shardCounts), then Next. Returns the items.
        /// </summary>
        private static List<RewardEntry> PullAndReveal(GachaDetailController details, int count, List<string> shardCounts = null)
        {
            GachaSequenceController reveal = GachaSequenceController.Instance;
            details.OnCurrencyGachaGetClicked(0);
            Assert.True(GameHost.RunWall(() => reveal.GachaSequenceActive && !InputLock.IsLocked()), "box shown");
            List<RewardEntry> rewards = Singleton<GachaManager>.Instance.RewardEntries;
            Assert.Equal(count, rewards.Count);
            reveal.OnTapBox();
            bool counted = false;
            GachaTrayBigContainerScript big = null;
            List<RewardEntry> shown = new List<RewardEntry>();
            Assert.True(GameHost.RunWall(() =>
            {
                // Each item comes up on the big tray in turn (the reveal groups a character's
                // items); a shard's counter fills up, then its background comes on under the count.
                GachaTrayBigContainerScript current = reveal.GachaBigAttachPoint.GetComponentInChildren<GachaTrayBigContainerScript>();
                if (current != big && (big = current) != null)
                {
                    shown.Add(big.Entry);
                }
                if (shardCounts != null && reveal.currentShardCountBG.activeSelf != counted && (counted = !counted))
                {
                    shardCounts.Add(reveal.val_CurrentShardCount.text);
                }
                return reveal.GachaCount.text == count + "/" + count && !InputLock.IsLocked();
            }, 30), "items revealed");
            Assert.Equal(rewards.ConvertAll(r => r.GetItemID()).OrderBy(id => id), shown.ConvertAll(r => r.GetItemID()).OrderBy(id => id));
            reveal.OnClickSkipTraySequence();
            return rewards;
        }

        private static int Drops(List<RewardEntry> rewards, string itemId)
        {
            return rewards.FindAll(r => r.GetItemID() == itemId).ConvertAll(r => r.Amount).Sum();
        }

        /// <summary>
        /// The amount of each db_BagPools item ("item:amount") of the pool column.
        /// </summary>
        private static Dictionary<string, int> PoolAmounts(string pool)
        {
            return DataManager<GrabBagPoolDataManager, GrabBagPoolData>.Instance.GetPoolDataListByWeightID(pool)
                .ToDictionary(w => w.data.ItemID.Split(':')[0], w => int.Parse(w.data.ItemID.Split(':')[1]));
        }

        /// <summary>
        /// The opened bag's reveal as the player taps through it; returns the count each item shows.
        /// </summary>
        private static List<string> RevealBag(GrabBagModalScript bag, int count)
        {
            ItemTileScript prize = bag.PrizeItemParent.GetComponentInChildren<ItemTileScript>(true);
            List<string> shown = new List<string>();
            Assert.True(GameHost.RunWall(() =>
            {
                if (prize.gameObject.activeSelf && bag.BagRevealCount.text == (count - 1 - shown.Count).ToString())
                {
                    shown.Add(prize.numAmountTextBelow.text);
                }
                bag.OnClickNextPrize();
                return shown.Count == count;
            }), "bag revealed");
            return shown;
        }

        [Fact]
        public void GachaPullsChargeWhatTheButtonShowsAndTheRevealShowsTheItemsThenFreesTheUI()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd();
                List<string> exceptions = GameHost.LoggedExceptions();
                // db_GachaEvents GE_Basic: 1000 SoftCurrency a box; the claim button pulls as many as the coins pay for.
                GameHost.SetCurrency("SoftCurrency", 1500);
                GachaDetailController details = OpenGacha(0);
                List<RewardEntry> rewards = PullAndReveal(details, 1);
                Assert.Equal("GE_Basic", Singleton<GachaManager>.Instance.GachaEvent.Event.ID);
                Assert.Same(details, GameHost.Top<GachaDetailController>());
                Assert.False(GachaSequenceController.Instance.GachaSequenceActive);
                Assert.Equal(500 + Drops(rewards, "SoftCurrency"), Resources.GetCurrencyAmount("SoftCurrency"));
                Assert.Equal(Account.Currencies["SoftCurrency"], Resources.GetCurrencyAmount("SoftCurrency"));

                GameHost.SetCurrency("SoftCurrency", 3500);
                details.Back();
                details = OpenGacha(0);
                rewards = PullAndReveal(details, 3);
                // Three boxes or more end on the results, one tile per five items.
                GachaResultController results = GameHost.Top<GachaResultController>();
                Assert.Equal(3, results.GetComponentsInChildren<ItemTileScript>().Length);
                results.Back();
                Assert.Same(details, GameHost.Top<GachaDetailController>());
                Assert.True(UIManager.Instance.TryGetScreen<GachaMainController>().GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled);
                Assert.Equal(500 + Drops(rewards, "SoftCurrency"), Resources.GetCurrencyAmount("SoftCurrency"));
                Assert.Equal(Account.Currencies["SoftCurrency"], Resources.GetCurrencyAmount("SoftCurrency"));

                // GE_Premium (100 HardCurrency a box) draws shards 60% of the time (db_GachaWeights
                // WT_Gacha_Premium): ten boxes, each shard revealed with its count.
                GameHost.SetCurrency("HardCurrency", 1050);
                details.Back();
                details = OpenGacha(1);
                List<string> shardCounts = new List<string>();
                rewards = PullAndReveal(details, 10, shardCounts);
                Assert.Equal("GE_Premium", Singleton<GachaManager>.Instance.GachaEvent.Event.ID);
                List<RewardEntry> shards = rewards.FindAll(r => r.GetItemID().StartsWith("Shard_"));
                Assert.NotEmpty(shards);
                Assert.Equal(shards.ConvertAll(r => "x" + r.Amount).OrderBy(count => count), shardCounts.OrderBy(count => count));
                GameHost.Top<GachaResultController>().Back();
                foreach (RewardEntry shard in shards)
                {
                    Assert.Equal(Account.Currencies[shard.GetItemID()], Resources.GetCurrencyAmount(shard.GetItemID()));
                }
                // A result tile of shards for a superstar held at its top rarity (db_Wrestler e5 6),
                // with the shards of a promotion held, offers no promotion.
                GameServer.Game.Wrestler(Account, "W_Horizon_Brave_3")["ID"] = "W_Horizon_Brave_6";
                GameHost.ReloadCurrencies(roster: true);
                GameHost.SetCurrency("Shard_Horizon_Brave", 10);
                GachaResultTileData maxed = new GachaResultTileData(new List<RewardEntry> { new RewardEntry("Shard_Horizon_Brave", 5) });
                Assert.Equal((6, 6, (ActivatePromoteController.Mode?)null), (maxed.Rarity, maxed.PromoteRarity, maxed.Mode));
                Assert.Empty(exceptions);
            }
            finally
            {
                server.Stop();
            }
        }

        private static StoreMain OpenStoreTab(string tab)
        {
            Assert.True(BottomMenuController.Instance.OnClickButton(MenuType.Store));
            StoreMain store = GameHost.Top<StoreMain>();
            store.OnClickTab(tab);
            Assert.True(GameHost.RunWall(() => store.currentTabType.ToString() == tab && GameHost.Settled()), "tab " + tab);
            return store;
        }

        [Fact]
        public void CashTabListsTheDataProductsWithAnAdTileAndAPurchaseIsRefusedWithNothingGranted()
        {
            // The server's default: receipts are refused.
            GameServer.Server.AcceptPurchases = false;
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd();
                List<string> exceptions = GameHost.LoggedExceptions();
                // The Store advert placement on, as the segmentation's own override sets it.
                DetachedSingleton<GameSegmentationManager>.Instance.SetAdvertPlacements(GameSegmentationManager.ParseAdvertPlacements("Store"), true);
                GameHost.SetCurrency("HardCurrency", 7);
                StoreMain store = OpenStoreTab("Cash");

                // db_StoreData's real-money packages shown in the currency store, priced from the data.
                StoreCashTile[] tiles = store.GetComponentsInChildren<StoreCashTile>();
                Assert.Equal(new[] { "HC_Pack_Large:$4.99", "HC_Pack_Small:$0.99" }, tiles.Select(t => t.packageID + ":" + t.CostLabel.text).OrderBy(t => t));
                Assert.Null(Singleton<SimplePopupController>.Instance.CurrentPopup);

                // The video tile asks the ads manager, which has no video: it stays off and asking says so.
                StoreVideoTile video = store.GetComponentInChildren<StoreVideoTile>();
                Assert.False(video.GetComponent<UnityEngine.UI.Button>().interactable);
                List<string> logs = new List<string>();
                Application.logMessageReceived += (message, stack, type) => logs.Add(message);
                video.TileClicked();
                Assert.Contains("WPAdsManager: no rewarded video shown for placement Store (no ad network in this build).", logs);

                KFFIAPManager.TransactionResultType? result = null;
                WPIAPManager.Instance.onPurchaseRequestComplete += r => result = r;
                store.OnStoreTileClicked(tiles.First(t => t.packageID == "HC_Pack_Small"));

                Assert.True(GameHost.RunWall(() => result != null, 10));
                Assert.Equal(KFFIAPManager.TransactionResultType.InvalidReceipt, result);
                SimplePopupController.PopupData popup = Singleton<SimplePopupController>.Instance.CurrentPopup;
                Assert.NotNull(popup);
                Assert.Equal(LORNETIALocalization.Get("!!PURCHASE_FAILURE_TITLE"), popup.Title);
                Assert.Equal(LORNETIALocalization.Get("!!PURCHASE_FAILURE_TRY_AGAIN"), popup.Body);
                Assert.Equal(7, Resources.GetCurrencyAmount("HardCurrency"));
                Assert.Equal(7, Account.Currencies["HardCurrency"]);
                Assert.Equal(0, KFFIAPManager.Instance.IncompletePurchaseCount);
                Assert.DoesNotContain("m_ProductID", PlayerPrefs.GetString("pendingPurchases", string.Empty));
                Assert.False(WPIAPManager.Instance.isPurchasing);
                Singleton<SimplePopupController>.Instance.OnClickOK();
                Assert.Same(store, GameHost.Top<StoreMain>());
                Assert.Empty(exceptions);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void GrabBagOnTheOffersTabIsBoughtAndTooLittleOffersTheSmallestCashPackThatCovers()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd();
                List<string> exceptions = GameHost.LoggedExceptions();
                GameHost.SetCurrency("HardCurrency", 20);
                Assert.True(BottomMenuController.Instance.OnClickButton(MenuType.Store));
                StoreMain store = GameHost.Top<StoreMain>();
                Assert.True(GameHost.RunWall(() => store.GetComponentsInChildren<StoreOfferTile>().Length == 2 && GameHost.Settled()), "offers");
                // The store stays on its Offers tab: db_Offers' listed offer and db_GrabBags' store bag.
                Assert.Equal(StoreMain.TabType.Offers, store.currentTabType);
                StoreOfferTile[] tiles = store.GetComponentsInChildren<StoreOfferTile>();
                Assert.Contains(tiles, t => t.offersData != null && t.offersData.ID == "Offer_Starter");
                tiles.First(t => t.grabBagID == "Bag_Basic").OnClick();
                GrabBagModalScript bag = GameHost.Top<GrabBagModalScript>();

                // Bag_Basic costs HardCurrency:50; 30 short, the popup offers db_StoreData's 100 pack
                // at its price (its purchase is the Cash tab's).
                bag.OnClickBuy();
                StorePackOfferPopup pack = GameHost.Top<StorePackOfferPopup>();
                Assert.Equal("$0.99", pack.BuyPrice.text);
                Assert.Equal(LORNETIALocalization.GetFormattedNumber(100), pack.CashAmount.text);
                pack.Back();
                Assert.Same(bag, GameHost.Top<GrabBagModalScript>());

                GameHost.SetCurrency("HardCurrency", 80);
                List<GrabBagOpenData> opened = null;
                ICMultiplayer.Instance.onProcessGrabBagOpen += (items, transaction) => opened = items;
                bag.OnClickBuy();

                Assert.True(GameHost.RunWall(() => opened != null, 10));
                Assert.Equal(3, opened.Count);
                Assert.Equal(30, Resources.GetCurrencyAmount("HardCurrency"));
                // Each item in its db_BagPools amount (Pool_Basic), as the reveal shows it.
                Dictionary<string, int> pool = PoolAmounts("Pool_Basic");
                Assert.Equal(opened.ConvertAll(item => pool[item.itemID].ToString()), opened.ConvertAll(item => item.amount.ToString()));
                Assert.Equal(opened.ConvertAll(item => item.amount.ToString()), RevealBag(bag, 3));
                foreach (GrabBagOpenData item in opened)
                {
                    Assert.Equal(Account.Currencies[item.itemID], Resources.GetCurrencyAmount(item.itemID));
                }
                Assert.Empty(exceptions);
            }
            finally
            {
                server.Stop();
            }
        }

        private static StoreOfferTile[] OfferTiles(StoreMain store, int count)
        {
            Assert.True(GameHost.RunWall(() => store.GetComponentsInChildren<StoreOfferTile>().Length == count && GameHost.Settled()), "offers");
            return store.GetComponentsInChildren<StoreOfferTile>();
        }

        [Fact]
        public void OfferTilesShowTheirTextsAndTheStarterConfirmScreenItsTextsAndContents()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd("gate_hc_contract");
                List<string> exceptions = GameHost.LoggedExceptions();
                Assert.True(BottomMenuController.Instance.OnClickButton(MenuType.Store));
                StoreOfferTile[] tiles = OfferTiles(GameHost.Top<StoreMain>(), 3);

                // Each offer's tile shows the title and description of its db_EventCarousel row,
                // the starter's modal db_Offers' name and description and what it holds:
                // HC_Pack_Large's 600 Gems and the bonus of 5,000 Coins.
                StoreOfferTile contract = tiles.Single(t => t.offersData != null && t.offersData.ID == "Offer_Contract_1");
                Assert.Equal("Monthly Contract", contract.OfferTitle.text);
                Assert.Equal("Your first bag comes right away.", contract.OfferDescription.text);
                StoreOfferTile starter = tiles.Single(t => t.offersData != null && t.offersData.ID == "Offer_Starter");
                Assert.Equal("Starter Pack", starter.OfferTitle.text);
                Assert.Equal("600 Gems plus 5,000 Coins to start strong.", starter.OfferDescription.text);
                starter.OnClick();
                StoreConfirmModals modal = GameHost.Top<StoreConfirmModals>();
                Assert.Equal("Starter Pack", modal.OfferTitleText.text);
                Assert.Equal("600 Gems plus 5,000 Coins to start strong.", modal.OfferDescriptionText.text);
                Assert.Equal(new[] { "Gems", "600", "Coins", "5,000" }, new[] { modal.offerFeatItem1.description.text, modal.offerFeatItem1.count.text, modal.offerFeatItem2.description.text, modal.offerFeatItem2.count.text });
                Assert.True(modal.offerFeatItem1.count.enabled && modal.offerFeatItem2.count.enabled);
                Assert.True(GameHost.RunWall(() => modal.offerFeatItem1.image.enabled && modal.offerFeatItem2.image.enabled, 5), "contents' images");
                Assert.Empty(exceptions);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void StarterOfferBoughtWithItsReceiptAcceptedGivesItsPackAndBonusAndIsNotListedAgain()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd();
                List<string> exceptions = GameHost.LoggedExceptions();
                GameHost.SetCurrency("HardCurrency", 20);
                Assert.True(BottomMenuController.Instance.OnClickButton(MenuType.Store));
                StoreMain store = GameHost.Top<StoreMain>();
                OfferTiles(store, 2).Single(t => t.offersData != null && t.offersData.ID == "Offer_Starter").OnClick();

                // Bought with its receipt accepted: HC_Pack_Large's 600 and the bonus of 5000 coins.
                int coins = Resources.GetCurrencyAmount("SoftCurrency");
                GameServer.Server.AcceptPurchases = true;
                KFFIAPManager.TransactionResultType? result = null;
                WPIAPManager.Instance.onPurchaseRequestComplete += r => result = r;
                GameHost.Top<StoreConfirmModals>().OnClickOffersBuy();
                Assert.True(GameHost.RunWall(() => result != null && GameHost.Settled(), 10), "offer bought");
                Assert.Equal(KFFIAPManager.TransactionResultType.Succeeded, result);
                Assert.Equal(620, Resources.GetCurrencyAmount("HardCurrency"));
                Assert.Equal(coins + 5000, Resources.GetCurrencyAmount("SoftCurrency"));
                Assert.Equal(620, Account.Currencies["HardCurrency"]);
                Assert.Equal(coins + 5000, Account.Currencies["SoftCurrency"]);

                // Its one unit sold, the offers asked for again as at login leave it off the tab.
                OffersData bought = DataManager<OffersDataManager, OffersData>.Instance.GetData("Offer_Starter");
                OffersManager.UpdateOffersAndDisplays();
                Assert.True(GameHost.RunWall(() => DataManager<OffersDataManager, OffersData>.Instance.GetData("Offer_Starter") != bought && GameHost.Settled(), 10), "offers again");
                Assert.DoesNotContain(OfferTiles(store, 1), t => t.offersData != null && t.offersData.ID == "Offer_Starter");
                Assert.Empty(exceptions);
            }
            finally
            {
                GameServer.Server.AcceptPurchases = false;
                server.Stop();
            }
        }

        [Fact]
        public void GoldTabConversionIsChargedAndRefusedWithTooLittle()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd();
                List<string> exceptions = GameHost.LoggedExceptions();
                GameHost.SetCurrency("HardCurrency", 15);
                GameHost.SetCurrency("SoftCurrency", 0);
                StoreMain store = OpenStoreTab("Gold");
                // db_StoreData SC_Conversion_1: 10 HardCurrency for 1000 SoftCurrency.
                StoreGoldTile tile = store.GetComponentsInChildren<StoreGoldTile>().Single(t => t.packageID == "SC_Conversion_1");
                store.OnCurrencyConvertTileClicked(tile);
                GameHost.Top<StoreConfirmModals>().OnClickGoldBuy();
                Assert.True(GameHost.RunWall(() => Resources.GetCurrencyAmount("SoftCurrency") == 1000 && GameHost.Settled(), 10), "converted");
                Assert.Equal(5, Resources.GetCurrencyAmount("HardCurrency"));
                Assert.Equal(5, Account.Currencies["HardCurrency"]);
                Assert.Equal(1000, Account.Currencies["SoftCurrency"]);

                store.OnCurrencyConvertTileClicked(tile);
                StoreConfirmModals modal = GameHost.Top<StoreConfirmModals>();
                modal.OnClickGoldBuy();
                Assert.Equal("Get More Gems", Singleton<SimplePopupController>.Instance.CurrentPopup.Title);
                Assert.Equal("Convert 10 Gems to 1000 Coins?", Singleton<SimplePopupController>.Instance.CurrentPopup.Body);
                Singleton<SimplePopupController>.Instance.OnClickNo();
                modal.OnClickGoldClose();
                Assert.Same(store, GameHost.Top<StoreMain>());
                Assert.Equal(5, Account.Currencies["HardCurrency"]);
                Assert.Equal(1000, Resources.GetCurrencyAmount("SoftCurrency"));

                // The prompt's button (OK with the cost) offers the missing gems (db_StoreData's 100
                // pack); bought, they convert once and the confirmation closes.
                store.OnCurrencyConvertTileClicked(tile);
                GameHost.Top<StoreConfirmModals>().OnClickGoldBuy();
                Assert.Equal("OK (10)", Singleton<SimplePopupController>.Instance.CurrentPopup.Buttons[0].Label);
                Singleton<SimplePopupController>.Instance.OnClickOK();
                StorePackOfferPopup offer = GameHost.Top<StorePackOfferPopup>();
                Assert.Equal("You need 5 more Gems to convert.", offer.descLabel.text);
                GameServer.Server.AcceptPurchases = true;
                offer.OnGetMoreClick();
                Assert.True(GameHost.RunWall(() => Resources.GetCurrencyAmount("SoftCurrency") > 1000 && GameHost.Settled(), 10), "bought and converted");
                Assert.Same(store, GameHost.Top<StoreMain>());
                Assert.Equal((95, 95, 2000, 2000), (Resources.GetCurrencyAmount("HardCurrency"), Account.Currencies["HardCurrency"], Resources.GetCurrencyAmount("SoftCurrency"), Account.Currencies["SoftCurrency"]));
                Assert.Empty(exceptions);
            }
            finally
            {
                GameServer.Server.AcceptPurchases = false;
                server.Stop();
            }
        }

        private static GameServer.Player Account
        {
            get { return GameServer.PlayerStore.ById(SessionManager.Instance.PlayerID); }
        }

        [Fact]
        public void BagTokenThePlayerHoldsIsListedInTheInventoryAsItsBagAndOpensIt()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd();
                Account.Currencies["BagToken_Basic"] = 2;
                GameHost.ReloadCurrencies();
                Assert.True(BottomMenuController.Instance.OnClickButtonScreenInfo("Inventory", null), "inventory tab");
                InventoryController inventory = null;
                Assert.True(GameHost.RunWall(() => (inventory = UIManager.Instance.TopScreen() as InventoryController) != null && GameHost.Settled()), "inventory screen");
                ScrollerController scroller = inventory.GetComponentInChildren<ScrollerController>();
                Assert.True(GameHost.RunWall(() => scroller.GetData() != null && scroller.GetData().Length > 0), "loot");

                // db_GrabBags Bag_Token_Basic costs BagToken_Basic:1: the token is listed as that bag.
                Assert.Contains(scroller.GetData(), d => ((InventoryController.ScrollerDataLoot)d).inventoryData.ID == "BagToken_Basic");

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
                Assert.Equal("Bag_Token_Basic", opened[0].bagID);
                Assert.Equal(1, Resources.GetCurrencyAmount("BagToken_Basic"));
                Assert.Equal(1, Account.Currencies["BagToken_Basic"]);

                // A second tap on Open while the bag is still being revealed opens no second bag;
                // once the reveal is tapped through, Open takes the other token.
                opened = null;
                bagScreen.OnClickOpen();
                GameHost.RunWall(() => false, 1);
                Assert.Null(opened);
                Assert.Equal(1, Account.Currencies["BagToken_Basic"]);
                RevealBag(bagScreen, 3);
                // (the player taps Open until the bag's reset has played and it opens)
                Assert.True(GameHost.RunWall(() =>
                {
                    if (opened == null)
                    {
                        bagScreen.OnClickOpen();
                    }
                    return opened != null;
                }, 10), "second bag");
                Assert.Equal(0, Account.Currencies["BagToken_Basic"]);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void CashContractBuyScreenOpensFirstThingAndAnAcceptedPurchaseStartsTheContractWhoseFirstDropOpensFromTheMainMenu()
        {
            GameServer.ServerHandle server = GameHost.StartServer();
            try
            {
                GameHost.EnterFrontEnd("gate_hc_contract");
                List<string> exceptions = GameHost.LoggedExceptions();
                WPPlayerData player = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
                // The login check found no contract: every db_CashContract row is offered.
                Assert.Null(player.CashContract);
                Assert.NotNull(player.ValidCashContractOffers.GetOffer("CC_1"));
                // A contract the server still holds whose row the data no longer has counts as
                // finished, here as on the server: the main menu's contract check keeps offering.
                Account.CashContract = new System.Text.Json.Nodes.JsonObject { ["contract_id"] = "CC_Retired", ["start_time"] = 1, ["last_claimed"] = 1, ["bags_claimed"] = 1 };
                bool checkDone = false;
                MainMenuController.Instance.CashContractCheck(() => checkDone = true).Execute();
                Assert.True(GameHost.RunWall(() => checkDone && player.CashContract != null), "contract check");
                UnityEngine.Internal.Player.RunFrames(2);

                // First thing, the main menu's contract button opens the buy screen of db_Offers'
                // contract offer, priced by the billing from its db_StoreData package, telling what
                // each bag holds (Bag_Contract_1's pools); bought with its receipt accepted, it
                // gives the package's token and goes back to the main menu.
                Assert.True(MainMenuController.Instance.contractSaleButton.ButtonParent.activeSelf);
                MainMenuController.Instance.OnClickContractBag();
                CashContractDetailsController buy = GameHost.Top<CashContractDetailsController>();
                Assert.True(GameHost.RunWall(() => buy.buyCostText.text == "$9.99"), buy.buyCostText.text);
                Assert.Equal("For $9.99, get 3 bags: 500 Coins and 20 Gems in every bag.", buy.mainDescriptionText1.text);
                // The last bag's prize is the last drop's bonus (db_CashContract Rewards: HealthPack:2).
                Assert.Equal("2", buy.lastBagFeatItemAmountText.text);
                GameServer.Server.AcceptPurchases = true;
                KFFIAPManager.TransactionResultType? result = null;
                WPIAPManager.Instance.onPurchaseRequestComplete += r => result = r;
                buy.OnClickBuy();
                Assert.True(GameHost.RunWall(() => result != null, 10), "purchase");
                Assert.Equal(KFFIAPManager.TransactionResultType.Succeeded, result);
                Assert.Equal(1, Resources.GetCurrencyAmount("CashContractToken_1"));
                Assert.Equal(1, Account.Currencies["CashContractToken_1"]);

                // Back on the main menu, its contract check starts the contract on the token; the
                // day's reward comes up too.
                Assert.True(GameHost.RunWall(() => player.CashContract != null && Singleton<SimplePopupController>.Instance.CurrentPopup != null, 10), "contract started");
                Assert.Equal("CC_1", player.CashContract.CashContractID);
                Assert.Equal(0, Resources.GetCurrencyAmount("CashContractToken_1"));
                Assert.Equal(0, Account.Currencies["CashContractToken_1"]);
                Assert.Equal(LORNETIALocalization.Get("!!CASH_CONTRACT_NEW_TITLE"), Singleton<SimplePopupController>.Instance.CurrentPopup.Title);
                Assert.True(player.CashContract.IsBagReadyToOpen());
                Singleton<SimplePopupController>.Instance.OnClickOK();
                GameHost.Top<DailyRewardController>().OnClickClaim();
                Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is MainMenuStackRoot && GameHost.Settled()), "main menu: " + UIManager.Instance.TopScreen());

                // The contract button opens the first drop at once: its bag (db_CashContract Rewards
                // "CashContractToken_1:1,SoftCurrency:1000": the bag of that cost, Bag_Contract_1,
                // what the buy screen told) and the bonus.
                MainMenuController.Instance.OnClickContractBag();
                GrabBagModalScript bagScreen = null;
                Assert.True(GameHost.RunWall(() => (bagScreen = UIManager.Instance.TopScreen() as GrabBagModalScript) != null && GameHost.Settled()), "bag screen");
                List<GrabBagOpenData> opened = null;
                ICMultiplayer.Instance.onProcessGrabBagOpen += (items, transaction) => opened = items;
                bagScreen.OnClickOpen();
                Assert.True(GameHost.RunWall(() => opened != null && player.CashContract.BagCountAlreadyClaimed == 1, 10));
                Assert.Equal("Bag_Contract_1", opened[0].bagID);
                Assert.Equal(new[] { "HardCurrency:20", "SoftCurrency:500" }, opened.Select(item => item.itemID + ":" + item.amount).OrderBy(item => item));
                Assert.True(Resources.GetCurrencyAmount("SoftCurrency") >= 1000);

                // The next drop waits DropIntervalInHours. Once the bag and its items are revealed
                // (a tap each), the screen closes onto the running contract's details.
                Assert.False(player.CashContract.IsBagReadyToOpen());
                Assert.True(GameHost.RunWall(() =>
                {
                    bagScreen.OnClickNextPrize();
                    return UIManager.Instance.TopScreen() is CashContractDetailsController && GameHost.Settled();
                }), "contract details");
                Assert.Empty(exceptions);
            }
            finally
            {
                GameServer.Server.AcceptPurchases = false;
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

                // Its info button lists all the event can give (db_GachaWeights WT_Gacha_Basic: coins,
                // cash, a health pack and the character XP).
                ((GachaDetailController)UIManager.Instance.TopScreen()).OnClickInfoButton();
                GachaLootTableController table = GameHost.Top<GachaLootTableController>();
                Assert.Equal(4, table.GetComponentInChildren<ScrollerController>().GetData().Length);
                table.OnClickBack();
                Assert.True(GameHost.RunWall(() => TopName() == GachaDetailController.PREFAB_NAME && GameHost.Settled(), 10), TopName());

                // With a bag token and a gacha token in place of its health pack and cash, the
                // details' reward list shows each under a header of its own.
                RewardEntry[] possible = DataManager<GachaEventDataManager, GachaEventData>.Instance.GetData(main.tileRoot.GetChild(0).GetComponent<GachaTileScript>().GetGachaID()).WeightTable.AllPossibleRewards;
                possible[Array.FindIndex(possible, r => r.GetItemID() == "HealthPack")] = new RewardEntry("BagToken_Basic:1");
                possible[Array.FindIndex(possible, r => r.GetItemID() == "HardCurrency")] = new RewardEntry("GachaToken_Daily:1");
                Assert.True(BottomMenuController.Instance.OnClickButton(MenuType.Gacha));
                GameHost.Top<GachaMainController>().tileRoot.GetChild(0).GetComponent<GachaTileScript>().OnClick();
                Transform grid = GameHost.Top<GachaDetailController>().GetComponentInChildren<GachaLootTableNestedScript>().RewardGrid.transform;
                List<string> rows = Enumerable.Range(0, grid.childCount).Select(i => grid.GetChild(i).GetComponent<GachaRewardTileScript>() != null ? "tile" : grid.GetChild(i).GetComponentInChildren<TMPro.TextMeshProUGUI>().text).ToList();
                Assert.Equal(new[] { "Possible XP Items", "tile", "Possible Loot", "tile", "Possible Coins", "tile", "Possible Loot", "tile" }, rows);
                // Its info button lists the gacha token too.
                GameHost.Top<GachaDetailController>().OnClickInfoButton();
                Assert.Contains(GameHost.Top<GachaLootTableController>().GetComponentInChildren<ScrollerController>().GetData(), d => ((GachaRewardTileData)d).type == GachaRewardType.GachaToken);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
