using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using MisaFen;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Roster rules (level up, promote, move upgrade costs) and the roster jobs through the
    /// in-process server: a new player enters the front end (tutorial skipped by the game's own
    /// gate) and goes through the Roster tab to the superstar hub.
    /// </summary>
    public class RosterTests : IDisposable
    {
        private const string WRESTLER = "W_Horizon_Brave_3";

        private readonly GameServer.ServerHandle mServer;

        public RosterTests()
        {
            mServer = GameHost.StartServer();
        }

        public void Dispose()
        {
            mServer.Stop();
        }

        private static WPResourceData Resources
        {
            get { return PlayerInfoScript.Instance.SaveData.ResourcesData; }
        }

        private static WrestlerItem Wrestler
        {
            get { return Resources.GetWrestler(WRESTLER); }
        }

        /// <summary>The server's account of the logged-in player.</summary>
        private static GameServer.Player Account
        {
            get { return GameServer.PlayerStore.ById(SessionManager.Instance.PlayerID); }
        }

        /// <summary>
        /// The Roster tab of the bottom menu, then the wrestler's portrait: the superstar hub.
        /// </summary>
        private static RosterSuperstarHubController OpenHub(string wrestlerId = WRESTLER)
        {
            Assert.True(BottomMenuController.Instance.OnClickButtonScreenInfo("Roster", null), "roster tab");
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is RosterInventoryController), "roster screen");
            WrestlerTileScript tile = null;
            Assert.True(GameHost.RunWall(() => (tile = Array.Find(UnityEngine.Object.FindObjectsOfType<WrestlerTileScript>(), t => t.Wrestler != null && t.Wrestler.Form.ID == wrestlerId)) != null), "tile");
            tile.OnClickPortrait();
            RosterSuperstarHubController hub = null;
            Assert.True(GameHost.RunWall(() => (hub = UIManager.Instance.TopScreen() as RosterSuperstarHubController) != null && hub.CURRENT_WRESTLER != null && GameHost.Settled()), "hub");
            Assert.Same(Resources.GetWrestler(wrestlerId), hub.CURRENT_WRESTLER);
            return hub;
        }

        /// <summary>
        /// The player takes the day's reward that the front end shows on entry.
        /// </summary>
        private static void ClaimDailyReward()
        {
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is DailyRewardController && GameHost.Settled()), "daily reward");
            ((DailyRewardController)UIManager.Instance.TopScreen()).OnClickClaim();
            Assert.True(GameHost.RunWall(() => !(UIManager.Instance.TopScreen() is DailyRewardController) && GameHost.Settled()), "claimed");
        }

        /// <summary>
        /// The find-item popup for the item, once it has listed where the item is found.
        /// </summary>
        private static FindItemController FindItem(string itemId)
        {
            FindItemController find = null;
            Assert.True(GameHost.RunWall(() => (find = UIManager.Instance.TopScreen() as FindItemController) != null && GameHost.Settled() && !find.redirectList.IsPopulating), "find item");
            Assert.Equal(itemId, find.TargetItem.GetItemID());
            return find;
        }

        private static T OpenTab<T>(RosterSuperstarHubController hub, string tab) where T : UITabScreen
        {
            hub.tabManager.OpenTab(tab);
            Assert.True(GameHost.RunWall(() => hub.tabManager.activeTabScreen is T && GameHost.Settled()), tab);
            return (T)hub.tabManager.activeTabScreen;
        }

        [Fact]
        public void UpgradeRulesWeighTheItemsAgainstTheCostsAndTheRankCap()
        {
            GameHost.EnterFrontEnd();

            // Level up. Rank level 1 keeps wrestlers at level 1 whatever the XP items.
            Resources.SetCurrencyToInventoryLocal("XP_Jaeger_4", 100, null);
            Assert.False(Wrestler.CanLevelup());
            // Rank level 2 caps wrestlers at level 2; level 2 takes 100 XP, an XP_Jaeger_4 is 50.
            Account.RankXP = 100;
            GameHost.ReloadCurrencies(rankXP: true);
            Resources.SetCurrencyToInventoryLocal("XP_Jaeger_4", 1, null);
            Assert.False(Wrestler.CanLevelup());
            Resources.SetCurrencyToInventoryLocal("XP_Jaeger_4", 2, null);
            Assert.True(Wrestler.CanLevelup());

            // Promote: db_Wrestler f4, 10 shards, below the evo max rarity.
            Assert.True(Wrestler.CanPromote());
            Resources.SetCurrencyToInventoryLocal("Shard_Horizon_Brave", 9, null);
            Assert.False(Wrestler.CanPromoteNow());
            Resources.SetCurrencyToInventoryLocal("Shard_Horizon_Brave", 10, null);
            Assert.True(Wrestler.CanPromoteNow());

            // Move upgrade: db_AbilityUpgradeCosts Standard level 1, SoftCurrency:500 and
            // AbilityToken_Black:1.
            Resources.SetCurrencyToInventoryLocal("SoftCurrency", 500, null);
            Resources.SetCurrencyToInventoryLocal("AbilityToken_Black", 0, null);
            Assert.Equal(-1, Wrestler.CanUpgradeAbilityNow());
            Resources.SetCurrencyToInventoryLocal("AbilityToken_Black", 1, null);
            Assert.Equal(0, Wrestler.CanUpgradeAbilityNow());
            Resources.SetCurrencyToInventoryLocal("SoftCurrency", 499, null);
            Assert.Equal(-1, Wrestler.CanUpgradeAbilityNow());
        }

        [Fact]
        public void DetailsTabLevelsUpTheWrestlerWithTheXPItemsChosenInItsSpinners()
        {
            GameHost.EnterFrontEnd();
            // Rank level 2 allows level 2, which takes 100 XP: two XP_Jaeger_4 of 50 each.
            Account.RankXP = 100;
            Account.Currencies["XP_Jaeger_4"] = 3;
            GameHost.ReloadCurrencies(rankXP: true);
            RosterSuperstarDetailsController details = OpenTab<RosterSuperstarDetailsController>(OpenHub(), "frontEnd_roster_ss_details");
            RosterSuperstarXPSpinner spinner = details.GetComponentInChildren<RosterSuperstarXPSpinner>();
            Assert.Equal("XP_Jaeger_4", spinner.currency.ID);
            Assert.Equal(3, spinner.ownedAmount);
            Assert.Equal(1, Wrestler.Level);

            // One item is short of the next level: nothing is sent.
            spinner.OnClickPlus();
            details.OnClickLevelUp();
            GameHost.RunWall(() => false, 0.3);
            Assert.Equal(3, Account.Currencies["XP_Jaeger_4"]);

            spinner.OnClickPlus();
            details.OnClickLevelUp();
            Assert.True(GameHost.RunWall(() => Wrestler.Level == 2), "level up");
            Assert.True(GameHost.RunWall(() => Resources.GetCurrencyAmount("XP_Jaeger_4") == 1), "items taken");
            Assert.Equal(1, spinner.ownedAmount);
            Assert.Equal(100, (int)GameServer.Game.Wrestler(Account, WRESTLER)["Xp"]);
            Assert.Equal(1, Account.Currencies["XP_Jaeger_4"]);
        }

        [Fact]
        public void MovesTabUpgradesAMoveThroughTheServer()
        {
            GameHost.EnterFrontEnd();
            // db_AbilityUpgradeCosts Standard level 1: SoftCurrency:500 and AbilityToken_Black:1.
            Account.Currencies["SoftCurrency"] = 600;
            Account.Currencies["AbilityToken_Black"] = 1;
            GameHost.ReloadCurrencies(rankXP: true);
            RosterSuperstarHubController hub = OpenHub();
            RosterSuperstarMovesController moves = OpenTab<RosterSuperstarMovesController>(hub, "frontEnd_roster_ss_moves");
            AbilityItem move = moves.SelectedAbilityItem;
            Assert.Equal(1, move.AbilityLevel);

            moves.UpgradeAbility(hub.CURRENT_WRESTLER, move);
            Assert.True(GameHost.RunWall(() => move.AbilityLevel == 2), "upgrade");
            // The presentation ends with its level-up banner gone and the input lock released.
            Assert.True(GameHost.RunWall(() => GameHost.Settled() && UnityEngine.Object.FindObjectsOfType<BannerController>().Length == 0), "ui locked");
            Assert.Equal(100, Resources.GetCurrencyAmount("SoftCurrency"));
            Assert.Equal(0, Resources.GetCurrencyAmount("AbilityToken_Black"));
            JsonArray cards = (JsonArray)GameServer.Game.Wrestler(Account, WRESTLER)["InnateCards"];
            Assert.Contains(cards, c => (string)c["ID"] == move.Form.ID && (int)c["Level"] == 2);
        }

        [Fact]
        public void GearTabEquipsTheSlotsGearThroughTheServer()
        {
            GameHost.EnterFrontEnd();
            // db_JaegerGear JG_Horizon_Brave_1: slot 0 takes Gear_Armor_1:1.
            Account.Currencies["Gear_Armor_1"] = 1;
            GameHost.ReloadCurrencies(rankXP: true);
            RosterSuperstarGearController gear = OpenTab<RosterSuperstarGearController>(OpenHub(), "frontEnd_roster_ss_gear");
            RosterSuperstarGearSlotController slot = gear.GearSlotControllers[0];
            Assert.Equal(GearSlotState.GEAR_EQUIP, slot.State);

            slot.OnTap();
            GearEquipController popup = null;
            Assert.True(GameHost.RunWall(() => (popup = UIManager.Instance.TopScreen() as GearEquipController) != null && GameHost.Settled()), "gear popup");
            popup.OnTapEquip();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is RosterSuperstarHubController && GameHost.Settled()), "equipped");

            Assert.True(Wrestler.GearSlotState[0]);
            Assert.Equal(0, Resources.GetCurrencyAmount("Gear_Armor_1"));
            Assert.True(GameServer.Game.Wrestler(Account, WRESTLER)["GearSlots"][0].GetValue<bool>());
        }

        /// <summary>
        /// The hub's skins button, the tile of the Horizon Brave's alternative skin, and back to
        /// the hub.
        /// </summary>
        private static void SelectAltSkin(RosterSuperstarHubController hub)
        {
            hub.OnClickSkins();
            RosterSkinSelectController screen = null;
            Assert.True(GameHost.RunWall(() => (screen = UIManager.Instance.TopScreen() as RosterSkinSelectController) != null && GameHost.Settled()), "skin screen");
            RosterSkinSelectTileScript alt = Array.Find(screen.GetComponentsInChildren<RosterSkinSelectTileScript>(), t => t.gameObject.activeSelf && t.skinVisual.ID == "SV_Horizon_Brave_Alt");
            alt.OnClick();
            Assert.Equal("SV_Horizon_Brave_Alt", Wrestler.EquipedSkinVisual.ID);
            Assert.True(GameHost.RunWall(() => GameHost.Settled() && !ICMultiplayer.Instance.IsBlocked()), "set skin");
            screen.OnClickBack();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is RosterSuperstarHubController && GameHost.Settled()), "back");
        }

        [Fact]
        public void SkinSetOnTheSkinScreenIsKeptByTheServerAndAfterLeaving()
        {
            GameHost.EnterFrontEnd();
            RosterSuperstarHubController hub = OpenHub();
            Assert.Equal("SV_Horizon_Brave_Default", Wrestler.EquipedSkinVisual.ID);

            // A skin the wrestler doesn't own is refused: leaving the screen puts the default back.
            SelectAltSkin(hub);
            Assert.Equal("SV_Horizon_Brave_Default", Wrestler.EquipedSkinVisual.ID);
            Assert.Null(GameServer.Game.Wrestler(Account, WRESTLER)["SkinID"]);

            // Owned, it is kept.
            GameServer.Game.Wrestler(Account, WRESTLER)["SkinsOwned"] = new JsonArray { "Skin_Horizon_Brave_Alt" };
            SelectAltSkin(hub);
            Assert.Equal("SV_Horizon_Brave_Alt", Wrestler.EquipedSkinVisual.ID);
            Assert.Equal("Skin_Horizon_Brave_Alt", (string)GameServer.Game.Wrestler(Account, WRESTLER)["SkinID"]);
            // The next load of the roster gives the skin back from the server.
            GameHost.ReloadCurrencies(rankXP: true, roster: true);
            Assert.Equal("SV_Horizon_Brave_Alt", Wrestler.EquipedSkinVisual.ID);
        }

        private static void EndMatch(string wrestlerId, int damage)
        {
            Multiplayer.Multiplayer.EndMatch(SessionManager.Instance.theSession, "fc", "", "", "", false, 0, 0, 0, new[] { wrestlerId }, new[] { damage }, 0, 0, 0, 0, 0, 0, new float[0], new string[0], "").Execute();
        }

        /// <summary>
        /// A match's damage comes back from the server's END_MATCH on the wrestler and stays on
        /// the account; the fight prep screen's heal popup then heals it with health packs: one
        /// pack for HealthPackHealAmount (100) HP, bought with gems when none is held, then the
        /// max heal for the packs the client's HealingManager counts to full HP.
        /// </summary>
        [Fact]
        public void DamageFromAMatchIsKeptAndTheHealPopupHealsItWithTheHealthPacksTheClientCounts()
        {
            const string FIGHTER = "W_Saber_Athena_3";
            GameHost.EnterFrontEnd();
            WrestlerItem fighter = Resources.GetWrestler(FIGHTER);
            int max = fighter.HP;
            // The END_MATCH a match's end sends, with 350 damage for the fighter; its mode opens no
            // post-match screen, so the reply only updates the wrestlers.
            EndMatch(FIGHTER, 350);
            Assert.True(GameHost.RunWall(() => fighter.GetCurrentHP() < max), "damage");
            Assert.InRange(fighter.GetCurrentHP(), max - 350, max - 345);
            // The next load of the roster gives the damage back from the server.
            GameHost.ReloadCurrencies(rankXP: true, roster: true);
            fighter = Resources.GetWrestler(FIGHTER);
            Assert.InRange(fighter.GetCurrentHP(), max - 350, max - 345);
            Assert.Equal(4, HealingManager.Instance.GetTotalNumHealthPacksRequiredForFullHP(fighter));

            QuestData quest = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty("Q_Book_1_A_001", PlayerInfoScript.Instance.SaveData.PlayerData.GetGameDifficulty());
            UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
            info.Add("isPVE", true);
            info.Add("Quest", quest);
            UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_event"), info);
            PVEPrepScreenController prep = null;
            Assert.True(GameHost.RunWall(() => (prep = UIManager.Instance.GetScreen<PVEPrepScreenController>()) != null && GameHost.Settled()), "prep screen");
            // The quest is one against one; the prep screen fields the player's current wrestler.
            Assert.Same(fighter, prep.playerBlades[0].Wrestler);
            HealthInfoGroup health = prep.playerBlades[0].healthInfoGroup;
            health.OpenHealthPopup();
            Assert.True(health.isHealthPopupOpen && health.HealthPopupRoot.activeInHierarchy);

            // One pack: +100 HP. With none held the heal first offers Upsell_HealthPack's
            // conversion (db_StoreData HC_to_HealthPack, 10 gems for a pack) in the store's popup.
            GameHost.SetCurrency("HealthPack", 0);
            int hard = Account.Currencies["HardCurrency"];
            List<string> exceptions = GameHost.LoggedExceptions();
            health.OnClickHeal();
            GameHost.Top<StoreConfirmModals>().OnClickGoldBuy();
            Assert.True(GameHost.RunWall(() => fighter.GetCurrentHP() >= max - 250 && !health.IsAnimating() && !ICMultiplayer.Instance.IsBlocked() && GameHost.Settled()), "single heal");
            Assert.InRange(fighter.GetCurrentHP(), max - 250, max - 245);
            Assert.Equal((hard - 10, hard - 10, 0, 0), (Resources.HardCurrency, Account.Currencies["HardCurrency"], Resources.HealthPack, Account.Currencies["HealthPack"]));
            Assert.Equal(3, HealingManager.Instance.GetTotalNumHealthPacksRequiredForFullHP(fighter));

            // The toggle to the max heal: the three packs the client counts, to full HP.
            GameHost.SetCurrency("HealthPack", 3);
            health.OnClickToggleHealButton();
            Assert.True(GameHost.RunWall(() => !health.IsAnimating()), "toggle");
            health.OnClickHeal();
            Assert.True(GameHost.RunWall(() => Resources.HealthPack == 0 && !health.IsAnimating() && !ICMultiplayer.Instance.IsBlocked()), "max heal");
            Assert.Equal(max, fighter.GetCurrentHP());
            Assert.Equal(0, Account.Currencies["HealthPack"]);
            // The popup closes; a second wrestler, put in the blade from the roster (its Replace),
            // opens and closes its own, and it shows each time it opens.
            health.CloseHealthPopup();
            Assert.True(GameHost.RunWall(() => !health.HealthPopupRoot.activeSelf), "close");
            prep.playerBlades[0].OnClickReplace();
            WrestlerTileScript tile = null;
            Assert.True(GameHost.RunWall(() => (tile = Array.Find(UnityEngine.Object.FindObjectsOfType<WrestlerTileScript>(), t => t.Wrestler == Wrestler)) != null), "roster tile");
            tile.OnClickPortrait();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() == prep && prep.playerBlades[0].Wrestler == Wrestler && GameHost.Settled()), "second wrestler");
            health = prep.playerBlades[0].healthInfoGroup;
            health.OpenHealthPopup();
            Assert.True(health.HealthPopupRoot.activeInHierarchy, "second open");
            health.CloseHealthPopup();
            Assert.True(GameHost.RunWall(() => !health.HealthPopupRoot.activeSelf), "second close");
            health.OpenHealthPopup();
            Assert.True(health.HealthPopupRoot.activeInHierarchy, "reopen");
            Assert.Empty(exceptions);
            // The next load of the roster gives the full HP back from the server.
            GameHost.ReloadCurrencies(rankXP: true, roster: true);
            Assert.Equal(max, Resources.GetWrestler(FIGHTER).GetCurrentHP());
        }

        /// <summary>
        /// A wrestler knocked out in a match comes back injured; the HealingManager's full heal
        /// takes the injury cost and the packs for max + 1 HP (1 + ceil(3001 / 100) = 32), of them
        /// the 2 not held bought with 20 gems (HC_to_HealthPack, 10 a pack). One gem short, the
        /// prompt says so and its button offers the missing gem (db_StoreData's 100 pack): the
        /// billing refuses and nothing is charged; bought, the gems arrive and the heal goes on,
        /// charged the same on client and server.
        /// </summary>
        [Fact]
        public void AnInjuredWrestlersFullHealShortOfGemsOffersTheMissingGemsAndGoesOnOnceTheyAreBought()
        {
            GameHost.EnterFrontEnd();
            List<string> exceptions = GameHost.LoggedExceptions();
            Account.Currencies["HealthPack"] = 30;
            Account.Currencies["HardCurrency"] = 19;
            GameHost.ReloadCurrencies(rankXP: true);
            EndMatch(WRESTLER, 5000);
            Assert.True(GameHost.RunWall(() => Wrestler.IsInjured()), "injured");
            Assert.Equal(0, Wrestler.GetCurrentHP());
            Assert.Equal(32, HealingManager.Instance.GetTotalNumHealthPacksRequiredForFullHP(Wrestler));
            Assert.Equal(20, HealingManager.Instance.GetHCAmountRequiredForFullHP(Wrestler));

            bool? healed = null;
            HealingManager.Instance.HealWrestlerWithHealthPacksAndHardCurrency(Wrestler, (success, dict) => healed = success);
            Assert.Equal("You need 1 more Gems for this heal.", SimplePopupController.Instance.CurrentPopup.Body);
            SimplePopupController.Instance.OnClickOK();
            StorePackOfferPopup offer = GameHost.Top<StorePackOfferPopup>();
            Assert.Equal(("You need 1 more Gems to buy health packs.", "$0.99"), (offer.descLabel.text, offer.BuyPrice.text));
            KFFIAPManager.TransactionResultType? result = null;
            WPIAPManager.Instance.onPurchaseRequestComplete += r => result = r;
            offer.OnGetMoreClick();
            Assert.True(GameHost.RunWall(() => result != null && GameHost.Settled(), 10), "refused");
            Assert.Equal(LORNETIALocalization.Get("!!PURCHASE_FAILURE_TITLE"), SimplePopupController.Instance.CurrentPopup.Title);
            SimplePopupController.Instance.OnClickOK();
            Assert.Equal((19, 19, 30, 30), (Resources.HardCurrency, Account.Currencies["HardCurrency"], Resources.HealthPack, Account.Currencies["HealthPack"]));
            Assert.True(Wrestler.IsInjured());
            Assert.Same(offer, GameHost.Top<StorePackOfferPopup>());

            try
            {
                GameServer.Server.AcceptPurchases = true;
                // Tapped again past the billing's half-second guard against repeated taps.
                GameHost.RunWall(() => false, 0.6);
                offer.OnGetMoreClick();
                Assert.True(GameHost.RunWall(() => healed.HasValue && GameHost.Settled(), 10), "healed");
            }
            finally
            {
                GameServer.Server.AcceptPurchases = false;
            }
            Assert.True(healed.Value);
            Assert.False(Wrestler.IsInjured());
            Assert.Equal(Wrestler.HP, Wrestler.GetCurrentHP());
            Assert.Equal((0, 0), (Resources.HealthPack, Account.Currencies["HealthPack"]));
            Assert.Equal((99, 99), (Resources.HardCurrency, Account.Currencies["HardCurrency"]));
            Assert.Empty(exceptions);
        }

        [Fact]
        public void HealRequestIsKeptByTheServerAndListedForItsWrestler()
        {
            GameHost.EnterFrontEnd();
            bool? sent = null;
            Multiplayer.Multiplayer.SendHealRequest(Wrestler, (success, dict) => sent = success);
            Assert.True(GameHost.RunWall(() => sent.HasValue), "sent");
            Assert.True(sent.Value);

            bool? listed = null;
            AllianceManager.Instance.UpdateHealRequestData((success, dict) => listed = success);
            Assert.True(GameHost.RunWall(() => listed.HasValue), "listed");
            Assert.Equal(new List<string> { WRESTLER }, PlayerInfoScript.Instance.SaveData.PlayerData.HealRequestedSS);
        }
        [Fact]
        public void TrainersTabSetsATrainerThroughTheServer()
        {
            // db_Trainer: the Horizon Brave group trains (Health_Perc, for user and opponent). The
            // skip player has him coach Saber Athena, then moves him to Bracer Phoenix, who joined
            // through the skip in this session.
            RosterSuperstarTrainerTileController SetCoach(string traineeId)
            {
                RosterSuperstarTrainerTileController tileSlot = OpenTab<RosterSuperstarTrainersController>(OpenHub(traineeId), "frontEnd_roster_ss_trainers").GetComponentsInChildren<RosterSuperstarTrainerTileController>()[0];
                // The empty slot opens the select screen; the trainer's tile is chosen there (a
                // trainer who trains another is moved after a warning) and set after the confirmation.
                tileSlot.OnClick();
                RosterSuperstarTrainersSelectController select = null;
                Assert.True(GameHost.RunWall(() => (select = UIManager.Instance.TopScreen() as RosterSuperstarTrainersSelectController) != null && GameHost.Settled()), "select screen");
                Array.Find(select.GetComponentsInChildren<TrainerTileController>(), t => t.GetTrainerData != null && t.GetTrainerData.wrestler == Wrestler).OnClickTile();
                if (Wrestler.TraineeID != null)
                {
                    Assert.Equal("This trainer is already training Saber Athena. Move the trainer to Bracer Phoenix?", Singleton<SimplePopupController>.Instance.CurrentPopup.Body);
                    Singleton<SimplePopupController>.Instance.OnClickYes();
                }
                Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is RosterSuperstarHubController && GameHost.Settled()), "back on the hub");
                if (Wrestler.TraineeID != null)
                {
                    // Short of coins for the move, the prompt's button only closes it: it does not open again.
                    int held = Resources.GetCurrencyAmount("SoftCurrency");
                    GameHost.SetCurrency("SoftCurrency", 0);
                    tileSlot.OnClickSet();
                    Singleton<SimplePopupController>.Instance.OnClickYes();
                    Assert.Contains("Not Enough Coins", Singleton<SimplePopupController>.Instance.CurrentPopup.Body);
                    Singleton<SimplePopupController>.Instance.OnClickYes();
                    Assert.Null(Singleton<SimplePopupController>.Instance.CurrentPopup);
                    GameHost.SetCurrency("SoftCurrency", held);
                }
                tileSlot.OnClickSet();
                Assert.True(GameHost.RunWall(() => Singleton<SimplePopupController>.Instance.CurrentPopup != null), "confirmation");
                Singleton<SimplePopupController>.Instance.OnClickYes();
                Assert.True(GameHost.RunWall(() => Resources.GetWrestler(traineeId).GetTrainerWrestlerAt(0) != null && GameHost.Settled()), "trainer set");
                Assert.Same(Wrestler, Resources.GetWrestler(traineeId).GetTrainerWrestlerAt(0));
                return tileSlot;
            }
            GameHost.EnterFrontEnd();
            SetCoach("W_Saber_Athena_3");
            Assert.True(BottomMenuController.Instance.OnClickButtonScreenInfo("Main", null) && GameHost.RunWall(() => MainMenuStackRoot.isTop && GameHost.Settled()), "main menu");
            int coins = Resources.GetCurrencyAmount("SoftCurrency"), gems = Resources.GetCurrencyAmount("HardCurrency");
            // The move breaks his contract, db_Wrestler a9 SoftCurrency:50, on client and server.
            RosterSuperstarTrainerTileController slot = SetCoach(MiscParams.FtueCharacter3);
            WrestlerItem trainee = Resources.GetWrestler(MiscParams.FtueCharacter3);
            Assert.Equal(MiscParams.FtueCharacter3, Wrestler.TraineeID);
            Assert.Equal(WRESTLER, (string)GameServer.Game.Wrestler(Account, MiscParams.FtueCharacter3)["TrainerIDs"][0]);
            Assert.Equal(new[] { coins - 50, gems }, new[] { Resources.GetCurrencyAmount("SoftCurrency"), Resources.GetCurrencyAmount("HardCurrency") });
            Assert.Equal(new[] { coins - 50, gems }, new[] { Account.Currencies["SoftCurrency"], Account.Currencies["HardCurrency"] });
            // The trainee gets the trainer's one db_Trainer buff.
            Assert.Single(DataManager<TrainerDataManager, TrainerData>.Instance.GetActiveBuff(trainee));
            // db_Trainer Health_Perc 0.05: the trainee's health with the coach (as the roster tile and health info count it) is +5%.
            int hp, maxHP;
            BoostController.Instance.GetWrestlerHealthWithTrainerBuffR15(trainee, out hp, out maxHP);
            Assert.Equal(Mathf.CeilToInt(trainee.HP * 1.05f), maxHP);

            // Taking him off breaks it again: short of coins the prompt says so, and its button
            // (OK with the cost) only closes it: nothing is sent or charged.
            GameHost.SetCurrency("SoftCurrency", 0);
            slot.OnClickUnset();
            Assert.True(GameHost.RunWall(() => Singleton<SimplePopupController>.Instance.CurrentPopup != null), "unset prompt");
            Assert.Contains("Not Enough Coins", Singleton<SimplePopupController>.Instance.CurrentPopup.Body);
            Assert.Equal("OK (50)", Singleton<SimplePopupController>.Instance.CurrentPopup.Buttons[0].Label);
            Singleton<SimplePopupController>.Instance.OnClickYes();
            Assert.False(ICMultiplayer.Instance.IsBlocked());
            Assert.Same(Wrestler, trainee.GetTrainerWrestlerAt(0));
            Assert.Equal(RosterSuperstarTrainerTileController.State.Filled, slot.state);
            Assert.Equal(0, Account.Currencies["SoftCurrency"]);

            GameHost.SetCurrency("SoftCurrency", 60);
            slot.OnClickUnset();
            Assert.True(GameHost.RunWall(() => Singleton<SimplePopupController>.Instance.CurrentPopup != null), "second unset prompt");
            Assert.StartsWith("Remove Horizon Brave as trainer?", Singleton<SimplePopupController>.Instance.CurrentPopup.Body);
            Assert.DoesNotContain("Not Enough Coins", Singleton<SimplePopupController>.Instance.CurrentPopup.Body);
            Singleton<SimplePopupController>.Instance.OnClickYes();
            Assert.True(GameHost.RunWall(() => slot.state == RosterSuperstarTrainerTileController.State.Empty && GameHost.Settled()), "unset");
            Assert.Null(trainee.GetTrainerWrestlerAt(0));
            Assert.Equal(new[] { 10, gems }, new[] { Resources.GetCurrencyAmount("SoftCurrency"), Resources.GetCurrencyAmount("HardCurrency") });
            Assert.Equal(new[] { 10, gems }, new[] { Account.Currencies["SoftCurrency"], Account.Currencies["HardCurrency"] });
            Assert.Equal(string.Empty, (string)GameServer.Game.Wrestler(Account, WRESTLER)["TrainingID"]);
        }
        /// <summary>
        /// Before the player has claimed a daily reward, the find popup still lists the days ahead
        /// (health packs: day 1).
        /// </summary>
        [Fact]
        public void TheFindPopupListsTheDailyRewardBeforeTheFirstIsClaimed()
        {
            GameHost.EnterFrontEnd();
            FindItemController.OpenFindPopup("HealthPack", false, 1);
            Assert.True(FindItem("HealthPack").redirectList.LINK_COUNT > 0, "no place to find health packs");
        }

        [Fact]
        public void InventoryTabListsTheLootTheServerHoldsAndEachItemOpensItsPopup()
        {
            GameHost.EnterFrontEnd();
            ClaimDailyReward();
            Account.Currencies["SimTicket"] = 3;
            Account.Currencies["PVPCurrency"] = 0;
            GameHost.ReloadCurrencies(rankXP: true);
            Assert.True(BottomMenuController.Instance.OnClickButtonScreenInfo("Inventory", null), "inventory tab");
            InventoryController inventory = null;
            Assert.True(GameHost.RunWall(() => (inventory = UIManager.Instance.TopScreen() as InventoryController) != null && GameHost.Settled()), "inventory screen");
            ScrollerController scroller = inventory.GetComponentInChildren<ScrollerController>();
            Assert.True(GameHost.RunWall(() => scroller.GetData() != null && scroller.GetData().Length > 0), "loot");

            List<string> loot = new List<string>();
            foreach (ScrollerDataBase data in scroller.GetData())
            {
                loot.Add(((InventoryController.ScrollerDataLoot)data).inventoryData.ID);
            }
            // Health packs and skin shards always; other loot only while the player has some.
            Assert.Contains("HealthPack", loot);
            Assert.Contains("SkinShardToken", loot);
            Assert.Contains("SimTicket", loot);
            Assert.DoesNotContain("PVPCurrency", loot);

            // A tap on an item opens its modal (skin shards: the way to the roster) or, for items
            // found elsewhere such as health packs, the find-item popup at once; the modal's find
            // button opens that popup too. Health packs are listed at the daily reward (day 1).
            List<string> modals = new List<string>();
            foreach (InventoryTileScript tile in inventory.GetComponentsInChildren<InventoryTileScript>())
            {
                string id = ((InventoryController.ScrollerDataLoot)tile.GetComponent<ScrollerTileCellView>().data).inventoryData.ID;
                tile.OnClickItem();
                Assert.True(GameHost.RunWall(() => !(UIManager.Instance.TopScreen() is InventoryController) && GameHost.Settled()), id);
                InventoryModalsScript modal = UIManager.Instance.TopScreen() as InventoryModalsScript;
                if (modal != null)
                {
                    modals.Add(id);
                    modal.OnTapFind();
                }
                FindItemController find = FindItem(id);
                Assert.True(id != "HealthPack" || find.redirectList.LINK_COUNT > 0, "no place to find health packs");
                find.OnClickClose();
                if (modal != null)
                {
                    Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() == modal && GameHost.Settled()), "modal");
                    modal.OnClickClose();
                }
                Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() == inventory && GameHost.Settled()), "back to the inventory");
            }
            Assert.Contains("SkinShardToken", modals);
            Assert.DoesNotContain("HealthPack", modals);
        }
        [Fact]
        public void ANewSuperstarIsActivatedFromTheRosterWithItsShardsThroughTheServer()
        {
            const string RECRUIT = "W_Guardian_Bravo_3";
            GameHost.EnterFrontEnd();
            // db_Wrestler f6: Shard_Guardian_Bravo:20 and SoftCurrency:1000.
            Account.Currencies["Shard_Guardian_Bravo"] = 20;
            Account.Currencies["SoftCurrency"] = 1500;
            GameHost.ReloadCurrencies(rankXP: true);
            Assert.True(BottomMenuController.Instance.OnClickButtonScreenInfo("Roster", null), "roster tab");
            WrestlerTileScript tile = null;
            Assert.True(GameHost.RunWall(() => (tile = Array.Find(UnityEngine.Object.FindObjectsOfType<WrestlerTileScript>(), t => t.Wrestler != null && t.Wrestler.Form.ID == RECRUIT)) != null && GameHost.Settled()), "tile");
            Assert.Equal(WrestlerTileMode.RosterInventoryNewSS, tile.TileMode);

            tile.OnClickPortrait();
            ActivatePromoteController activate = null;
            Assert.True(GameHost.RunWall(() => (activate = UIManager.Instance.TopScreen() as ActivatePromoteController) != null && GameHost.Settled()), "activate popup");
            activate.OnClickActivatePromote();
            Assert.True(GameHost.RunWall(() => Resources.GetWrestler(RECRUIT) != null && GameHost.Settled()), "activated");

            Assert.Equal(0, Resources.GetCurrencyAmount("Shard_Guardian_Bravo"));
            Assert.Equal(500, Resources.GetCurrencyAmount("SoftCurrency"));
            Assert.NotNull(GameServer.Game.Wrestler(Account, RECRUIT));

            // A poster recruit (db_Poster P_Kaiju_Ravager) short only of the soft currency: once
            // the player has been to the store for it, the popup opens again as a poster recruit,
            // which takes the poster and leaves the shards.
            const string POSTER_RECRUIT = "W_Kaiju_Ravager_3";
            Account.Posters["P_Kaiju_Ravager"] = 1;
            Account.Currencies["Shard_Kaiju_Ravager"] = 20;
            bool posters = false;
            Multiplayer.Multiplayer.GetAllPosters(SessionManager.Instance.theSession, (success, dict) => posters = success).Execute();
            Assert.True(GameHost.RunWall(() => posters), "posters");
            GameHost.ReloadCurrencies();
            ActivatePromoteController.Show(ActivatePromoteController.Mode.PosterActivate, POSTER_RECRUIT);
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is ActivatePromoteController && GameHost.Settled()), "poster popup");
            ((ActivatePromoteController)UIManager.Instance.TopScreen()).OnClickActivatePromote();
            Assert.NotNull(SimplePopupController.Instance.CurrentPopup);
            SimplePopupController.Instance.OnClickOK();
            Account.Currencies["SoftCurrency"] = 1500;
            GameHost.ReloadCurrencies();
            Assert.True(BottomMenuController.Instance.OnClickButton(MenuType.Store));
            GameHost.Top<StoreMain>().Back();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is ActivatePromoteController && GameHost.Settled()), "reopened");
            ((ActivatePromoteController)UIManager.Instance.TopScreen()).OnClickActivatePromote();
            Assert.True(GameHost.RunWall(() => Resources.GetWrestler(POSTER_RECRUIT) != null && GameHost.Settled()), "recruited");
            Assert.Equal(0, Account.Posters["P_Kaiju_Ravager"]);
            Assert.Equal((20, 20), (Resources.GetCurrencyAmount("Shard_Kaiju_Ravager"), Account.Currencies["Shard_Kaiju_Ravager"]));
        }

        [Fact]
        public void TheRosterSortChosenInItsDropDownIsKeptWhenTheRosterOpensAgain()
        {
            GameHost.EnterFrontEnd();
            Assert.True(BottomMenuController.Instance.OnClickButtonScreenInfo("Roster", null), "roster tab");
            RosterInventoryController roster = null;
            Assert.True(GameHost.RunWall(() => (roster = UIManager.Instance.TopScreen() as RosterInventoryController) != null && GameHost.Settled()), "roster screen");
            DropDownControllerScript sort = roster.GetComponentInChildren<DropDownControllerScript>();
            roster.OnClickSortButton();
            Assert.True(GameHost.RunWall(GameHost.Settled), "next sort");
            // The drop-down lists every sort (the roster's own Inventory mode keeps the collection
            // sort); its Level row is chosen.
            sort.OnClickButton();
            DropDownItemScript[] rows = sort.GetComponentsInChildren<DropDownItemScript>();
            Assert.Equal((int)RosterInventoryController.SortType.Count, rows.Length);
            rows[(int)RosterInventoryController.SortType.Level].OnClickItemButton();
            Assert.True(GameHost.RunWall(() => GameHost.Settled() && sort.GetComponentsInChildren<DropDownItemScript>().Length == 0), "sorted");

            Assert.True(BottomMenuController.Instance.OnClickButtonScreenInfo("Inventory", null), "inventory tab");
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is InventoryController && GameHost.Settled()), "left");
            Assert.Equal(RosterInventoryController.SortType.Level, PlayerInfoScript.Instance.SaveData.PlayerData.rosterSortType);
            Assert.True(BottomMenuController.Instance.OnClickButtonScreenInfo("Roster", null), "roster again");
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is RosterInventoryController && GameHost.Settled()), "roster again");
            Assert.True(sort.DropDownDataList[(int)RosterInventoryController.SortType.Level].isSelected);
        }

        /// <summary>
        /// The Gem Focus row of the roster's sort drop-down puts the owned wrestlers in the order of
        /// their class (colour) names; the fourth, given by the server, moves in among the others.
        /// </summary>
        [Fact]
        public void GemFocusSortOrdersTheRosterByClass()
        {
            GameHost.EnterFrontEnd();
            Account.Wrestlers.Add(GameServer.Game.NewWrestler(Account, "W_Guardian_Bravo_3"));
            GameHost.ReloadCurrencies(roster: true);
            Assert.True(BottomMenuController.Instance.OnClickButtonScreenInfo("Roster", null), "roster tab");
            RosterInventoryController roster = null;
            Assert.True(GameHost.RunWall(() => (roster = UIManager.Instance.TopScreen() as RosterInventoryController) != null && GameHost.Settled()), "roster screen");
            DropDownControllerScript sort = roster.GetComponentInChildren<DropDownControllerScript>();
            sort.OnClickButton();
            sort.GetComponentsInChildren<DropDownItemScript>()[(int)RosterInventoryController.SortType.Class].OnClickItemButton();
            Assert.True(GameHost.RunWall(() => GameHost.Settled() && sort.GetComponentsInChildren<DropDownItemScript>().Length == 0), "sorted");
            WrestlerTileScript[] owned = Array.FindAll(roster.GetComponentsInChildren<WrestlerTileScript>(), t => t.Wrestler != null && Resources.Wrestlers.Contains(t.Wrestler));
            Assert.Equal(new[] { "Acrobat", "Powerhouse", "Showboat", "Technician" }, Array.ConvertAll(owned, t => t.Wrestler.GetClassData().Name));
        }

        /// <summary>
        /// The skin select tile of the fighter's alternative skin (db_Skins SkinShardToken:50):
        /// short of fragments it offers them (the upsell), with enough its modal buys it on the
        /// server, the unlock presentation plays and the skin is worn; a battle then loads the
        /// skin's model.
        /// </summary>
        [Fact]
        public void ASkinIsBoughtWithSkinFragmentsAndABattleWithItLoadsItsModel()
        {
            const string FIGHTER = "W_Saber_Athena_3";
            GameHost.EnterFrontEnd();
            ClaimDailyReward();
            WrestlerItem fighter = Resources.GetWrestler(FIGHTER);
            Assert.Same(fighter, Resources.GetCurrentWrestler());
            OpenHub(FIGHTER).OnClickSkins();
            RosterSkinSelectController screen = null;
            Assert.True(GameHost.RunWall(() => (screen = UIManager.Instance.TopScreen() as RosterSkinSelectController) != null && GameHost.Settled()), "skin screen");
            RosterSkinSelectTileScript alt = Array.Find(screen.GetComponentsInChildren<RosterSkinSelectTileScript>(), t => t.gameObject.activeSelf && t.skinVisual.ID == "SV_Saber_Athena_Alt");

            alt.OnClickUnlock();
            SkinUpsellController upsell = null;
            Assert.True(GameHost.RunWall(() => (upsell = UIManager.Instance.TopScreen() as SkinUpsellController) != null && GameHost.Settled()), "upsell");
            upsell.Back();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() == screen && GameHost.Settled()), "back");

            Account.Currencies["SkinShardToken"] = 60;
            GameHost.ReloadCurrencies(rankXP: true);
            alt.OnClickUnlock();
            SkinModalController modal = null;
            Assert.True(GameHost.RunWall(() => (modal = UIManager.Instance.TopScreen() as SkinModalController) != null && GameHost.Settled()), "skin modal");
            modal.GetComponentInChildren<PopupFrameController>().OnClickPurchase();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() == screen && fighter.EquipedSkinVisual.ID == "SV_Saber_Athena_Alt" && GameHost.Settled() && !ICMultiplayer.Instance.IsBlocked()), "bought");
            Assert.Equal(new[] { "Skin_Saber_Athena_Alt" }, fighter.acquiredSkinIDs);
            Assert.Equal(10, Resources.GetCurrencyAmount("SkinShardToken"));
            Assert.Equal(10, Account.Currencies["SkinShardToken"]);
            JsonObject kept = GameServer.Game.Wrestler(Account, FIGHTER);
            Assert.Equal("Skin_Saber_Athena_Alt", (string)kept["SkinID"]);
            Assert.Contains(kept["SkinsOwned"].AsArray(), id => (string)id == "Skin_Saber_Athena_Alt");

            // The fight prep screen of the first quest fields the fighter; its battle loads the
            // skin's model (db_SkinVisual Prefab).
            UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
            info.Add("isPVE", true);
            info.Add("Quest", DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty("Q_Book_1_A_001", PlayerInfoScript.Instance.SaveData.PlayerData.GetGameDifficulty()));
            UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_event"), info);
            PVEPrepScreenController prep = null;
            Assert.True(GameHost.RunWall(() => (prep = UIManager.Instance.GetScreen<PVEPrepScreenController>()) != null && GameHost.Settled()), "prep screen");
            prep.OnClickStartBattle();
            Assert.True(GameHost.RunWall(() => WPGame.HasInstance && WPGame.Instance.GetCurrentGameState() == GameState.P1Turn, 30), "battle");
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<WrestlerModel>(), m => m.gameObject.name.StartsWith("Saber_Athena_Alt(Clone)"));
        }

        /// <summary>
        /// The promote popup, as the promote notice opens it: short of the shards (db_Wrestler f7
        /// Shard_Horizon_Brave:10, SoftCurrency:500) it shows where to find them; with them the
        /// server makes the wrestler its group's next rarity (W_Horizon_Brave_4).
        /// </summary>
        [Fact]
        public void APromoteShortOfShardsShowsWhereToFindThemAndWithThemMakesTheNextRarity()
        {
            GameHost.EnterFrontEnd();
            ClaimDailyReward();
            ActivatePromoteController.Show(ActivatePromoteController.Mode.Promote, WRESTLER);
            ActivatePromoteController promote = null;
            Assert.True(GameHost.RunWall(() => (promote = UIManager.Instance.TopScreen() as ActivatePromoteController) != null && GameHost.Settled()), "promote popup");
            promote.OnClickActivatePromote();
            FindItem("Shard_Horizon_Brave").OnClickClose();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() == promote && GameHost.Settled()), "back");

            Account.Currencies["Shard_Horizon_Brave"] = 10;
            Account.Currencies["SoftCurrency"] = 600;
            GameHost.ReloadCurrencies(rankXP: true);
            promote.OnClickActivatePromote();
            Assert.True(GameHost.RunWall(() => Resources.GetWrestler("W_Horizon_Brave_4") != null && GameHost.Settled()), "promoted");
            Assert.Null(Resources.GetWrestler(WRESTLER));
            Assert.Equal(4, Resources.GetWrestler("W_Horizon_Brave_4").Form.Rarity);
            Assert.Equal(0, Resources.GetCurrencyAmount("Shard_Horizon_Brave"));
            Assert.Equal(100, Resources.GetCurrencyAmount("SoftCurrency"));
            Assert.NotNull(GameServer.Game.Wrestler(Account, "W_Horizon_Brave_4"));
            Assert.Null(GameServer.Game.Wrestler(Account, WRESTLER));
            Assert.Equal(100, Account.Currencies["SoftCurrency"]);

            // The promote's presentation stays pending through the game's reload (a new controller
            // reads it back from PlayerPrefs), with the wrestler as it was before.
            List<string> scenes = new List<string>();
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => scenes.Add(scene.name);
            SessionManager.Instance.theSession.ReloadGame();
            Assert.True(GameHost.RunWall(() => scenes.Contains("FrontEndScene") && MainMenuController.HasInstance && MainMenuController.IsMainInitDone && !LoadingScreenController.HasInstance && GameHost.Settled(), 40), "reloaded");
            // The skin screen's preview of the alternative skin asks the controller about the group.
            OpenHub("W_Horizon_Brave_4").OnClickSkins();
            Assert.True(GameHost.RunWall(() => UIManager.Instance.TopScreen() is RosterSkinSelectController && GameHost.Settled()), "skin screen");
            Array.Find(UIManager.Instance.TopScreen().GetComponentsInChildren<RosterSkinSelectTileScript>(), t => t.gameObject.activeSelf && t.skinVisual.ID == "SV_Horizon_Brave_Alt").OnClick();
            Assert.True(GameHost.RunWall(() => GameHost.Settled() && !ICMultiplayer.Instance.IsBlocked()), "preview");
            WrestlerItem before;
            Assert.True(EvoSequenceController.Instance.TryGetPrevWrestler(Resources.GetWrestler("W_Horizon_Brave_4").Form.GroupID, out before));
            Assert.Equal(WRESTLER, before.Form.ID);
        }
    }
}
