// Stand-in for the game's server: the store (items for currency, receipts refused unless a test allows them, offers, gacha, daily token, grab bags, cash contracts).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Calls
    {
        /// <summary>
        /// PURCHASE_ITEM: item_id (one) for cost of currency_id.
        /// </summary>
        private static void PurchaseItem(CallContext ctx)
        {
            string itemId = ctx.Str("item_id");
            int cost = Blueprints.ParseInt(ctx.Str("cost"), -1);
            if (itemId.Length == 0 || cost < 0)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            if (!Game.Spend(ctx, ctx.Str("currency_id"), cost))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            Game.Grant(ctx, itemId, 1);
            ctx.AddInventoryUpdate();
            ctx.Reply();
        }

        /// <summary>
        /// VERIFY_AND_AWARD_PURCHASE: refused ({ "result": "rejected" }, error) unless
        /// Server.AcceptPurchases; then the db_StoreData package's CurrencyCountTo of its
        /// Convert_Currency_To (HardCurrency when none) is awarded, and the Bonus1, Bonus2, ...
        /// ("item:amount") of the db_Offers offer_id sold with that package, which is counted bought
        /// ({ "result": "okay" }).
        /// </summary>
        private static void VerifyAndAwardPurchase(CallContext ctx)
        {
            if (!Server.AcceptPurchases)
            {
                ctx.Add(ctx.Type, CallContext.ERROR_PURCHASE_REFUSED, new JsonObject { ["result"] = "rejected" });
                return;
            }
            string packageId = ctx.Str("package_id");
            JsonObject package = Blueprints.Row("StoreData", "PackageID", packageId);
            if (package != null && !Blueprints.Bool(package, "Conversion"))
            {
                string currency = Blueprints.Str(package, "Convert_Currency_To");
                Game.Grant(ctx, currency.Length > 0 ? currency : "HardCurrency", Blueprints.Int(package, "CurrencyCountTo"));
                JsonObject offer = Blueprints.Row("Offers", "OffersID", ctx.Str("offer_id"));
                if (Blueprints.Str(offer, "HardCurrencyPackageID") == packageId)
                {
                    ctx.Player.OffersBought.TryGetValue(ctx.Str("offer_id"), out int bought);
                    ctx.Player.OffersBought[ctx.Str("offer_id")] = bought + 1;
                }
                for (int i = 1; Blueprints.Str(offer, "HardCurrencyPackageID") == packageId && Blueprints.Str(offer, "Bonus" + i).Length > 0; i++)
                {
                    foreach (KeyValuePair<string, int> bonus in Blueprints.ParseItems(Blueprints.Str(offer, "Bonus" + i)))
                    {
                        Game.Grant(ctx, bonus.Key, bonus.Value);
                    }
                }
            }
            ctx.AddInventoryUpdate();
            ctx.Reply(new JsonObject { ["result"] = "okay" });
        }

        /// <summary>
        /// GET_OFFERS: the rows of db_Offers (empty when the blueprints have none), each with the
        /// player's state of it (SeenTime, IsClicked) and the stock the player's purchases left.
        /// </summary>
        private static void GetOffers(CallContext ctx)
        {
            JsonArray offers = new JsonArray();
            foreach (JsonObject row in Blueprints.Table("Offers"))
            {
                JsonObject offer = (JsonObject)row.DeepClone();
                JsonObject state;
                if (ctx.Player.OffersBought.TryGetValue(Blueprints.Str(row, "OffersID"), out int bought))
                {
                    offer["StockQuantity"] = Blueprints.Int(row, "StockQuantity") - bought;
                }
                if (ctx.Player.OfferStates.TryGetValue(Blueprints.Str(row, "OffersID"), out state))
                {
                    offer["SeenTime"] = state["SeenTime"].DeepClone();
                    offer["IsClicked"] = state["IsClicked"].DeepClone();
                }
                offers.Add(offer);
            }
            ctx.Reply(offers);
        }

        /// <summary>
        /// STORE_OFFER_STATE: offer_ids seen now (the first time counts) with their states (clicked).
        /// </summary>
        private static void StoreOffersState(CallContext ctx)
        {
            List<string> ids = ctx.List("offer_ids");
            List<string> states = ctx.List("states");
            for (int i = 0; i < ids.Count; i++)
            {
                JsonObject state;
                if (!ctx.Player.OfferStates.TryGetValue(ids[i], out state))
                {
                    state = ctx.Player.OfferStates[ids[i]] = new JsonObject { ["SeenTime"] = CallContext.Now };
                }
                state["IsClicked"] = i < states.Count && states[i].ToLowerInvariant() == "true";
            }
            ctx.Reply();
        }

        /// <summary>
        /// RESET_OFFER_STATE: offer_ids are unseen again.
        /// </summary>
        private static void ResetOffersState(CallContext ctx)
        {
            foreach (string id in ctx.List("offer_ids"))
            {
                ctx.Player.OfferStates.Remove(id);
            }
            ctx.Reply();
        }

        private static bool IsCurrent(JsonObject row, string startColumn, string endColumn)
        {
            DateTime now = DateTime.UtcNow;
            DateTime start;
            DateTime end;
            if (DateTime.TryParse(Blueprints.Str(row, startColumn), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out start) && now < start)
            {
                return false;
            }
            if (DateTime.TryParse(Blueprints.Str(row, endColumn), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out end) && now > end)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// GET_GACHA_DETAILS: one entry for each current db_GachaEvents event, with no spin
        /// milestone: { ID, New, Available, Value, Timestamp, Claimed, Rewards }.
        /// </summary>
        private static void GetGachaDetails(CallContext ctx)
        {
            JsonArray details = new JsonArray();
            foreach (JsonObject row in Blueprints.Table("GachaEvents"))
            {
                details.Add(new JsonObject
                {
                    ["ID"] = Blueprints.Str(row, "ID"),
                    ["New"] = 0,
                    ["Available"] = IsCurrent(row, "Start", "End") ? 1 : 0,
                    ["Value"] = 0,
                    ["Timestamp"] = 0,
                    ["Claimed"] = 0,
                    ["Rewards"] = new JsonArray(),
                });
            }
            ctx.Reply(details);
        }

        /// <summary>
        /// OPEN_GACHA: amount rolls of the event's WeightsTable (and amount_guaranteed of its
        /// GuaranteedDropWeightsTable), charged as the client's pull button shows: with use_token
        /// (the claim button) the event's Cost of its Currency a roll; else the AlternateCurrencyCost
        /// of that currency's AlternateCurrency (the event's Currency if it has none) times the
        /// Cost a roll, less the discount of the matching pull option, truncated; data is the list
        /// of drops as JSON text.
        /// </summary>
        private static void OpenGacha(CallContext ctx)
        {
            JsonObject gacha = Blueprints.Row("GachaEvents", "ID", ctx.Str("event_id"));
            int amount = Math.Max(1, ctx.Int("amount", 1));
            int guaranteed = Math.Max(0, ctx.Int("amount_guaranteed"));
            if (gacha == null || !IsCurrent(gacha, "Start", "End"))
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            string currency = Blueprints.Str(gacha, "Currency");
            int cost = Blueprints.Int(gacha, "Cost") * amount;
            if (!ctx.Bool("use_token"))
            {
                JsonObject currencyRow = Blueprints.Row("Currency", "CurrencyID", currency);
                if (Blueprints.Str(currencyRow, "AlternateCurrency").Length > 0)
                {
                    currency = Blueprints.Str(currencyRow, "AlternateCurrency");
                    cost *= Blueprints.Int(currencyRow, "AlternateCurrencyCost");
                }
                float discount = 0f;
                for (int i = 1; i <= 3; i++)
                {
                    if (Blueprints.Int(gacha, "GachaPullOption_" + i) == amount)
                    {
                        discount = Blueprints.Float(gacha, "GachaPullOption_" + i + "_Discount");
                    }
                }
                cost -= (int)(cost * discount);
            }
            if (!Game.Spend(ctx, currency, cost))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            JsonArray drops = new JsonArray();
            for (int i = 0; i < amount + guaranteed; i++)
            {
                string table = i < amount ? Blueprints.Str(gacha, "WeightsTable") : Blueprints.Str(gacha, "GuaranteedDropWeightsTable");
                string drop = Game.RollDrop(ctx, table);
                if (drop != null)
                {
                    drops.Add(drop);
                }
            }
            CountRbePoints(ctx.Player, "gacha", amount);
            ctx.AddInventoryUpdate();
            ctx.Reply(drops);
        }

        /// <summary>
        /// GET_DAILY_GACHA_TOKEN: the daily token regenerates as its db_Currency row says; data is
        /// [ the Unix time its regeneration counts from ].
        /// </summary>
        private static void GetDailyGachaToken(CallContext ctx)
        {
            Regenerate(ctx.Player);
            string token = Blueprints.MiscString("DailyGachaCurrencyName", "GachaToken_Daily");
            long since;
            ctx.Player.RegenTimers.TryGetValue(token, out since);
            ctx.ChangedCurrencies[token] = Game.Amount(ctx.Player, token);
            ctx.AddInventoryUpdate();
            ctx.Reply(new JsonArray { since });
        }

        /// <summary>
        /// The currency a grab bag is opened with: the first of its BagCost, as the client's
        /// GrabBagData.Curency reads it. A bag whose currency is a BagToken is a token bag.
        /// </summary>
        private static string BagCurrency(JsonObject bag)
        {
            List<KeyValuePair<string, int>> cost = Blueprints.ParseItems(Blueprints.Str(bag, "BagCost"));
            return cost.Count > 0 ? cost[0].Key : string.Empty;
        }

        private static bool IsTokenBag(JsonObject bag)
        {
            return Blueprints.Str(Blueprints.Row("Currency", "CurrencyID", BagCurrency(bag)), "CurrencyCategory") == "BagToken";
        }

        /// <summary>
        /// GRABBAG_PURCHASABLE: the current bags of db_GrabBags as JSON text { bag_id,
        /// remaining_stock, is_token, start, end }: with token, the token bags the player has
        /// tokens for; with store, those shown in the store.
        /// </summary>
        private static void GrabBagPurchasable(CallContext ctx)
        {
            bool tokens = ctx.Bool("token");
            JsonArray bags = new JsonArray();
            foreach (JsonObject row in Blueprints.Table("GrabBags"))
            {
                string bagId = Blueprints.Str(row, "BagID");
                if (!IsCurrent(row, "Start", "End"))
                {
                    continue;
                }
                if (tokens ? !IsTokenBag(row) || Game.Amount(ctx.Player, BagCurrency(row)) <= 0 : (ctx.Bool("store") && !Blueprints.Bool(row, "ShowInStore")))
                {
                    continue;
                }
                bags.Add(new JsonObject
                {
                    ["bag_id"] = bagId,
                    ["remaining_stock"] = Blueprints.Int(row, "BagStock"),
                    ["is_token"] = IsTokenBag(row),
                    ["start"] = Blueprints.Str(row, "Start"),
                    ["end"] = Blueprints.Str(row, "End"),
                }.ToJsonString());
            }
            ctx.Reply(bags);
        }

        /// <summary>
        /// GRABBAG_OPEN: count bags for BagCost each (a token bag's cost is its token); data is
        /// the list of items (PullBag) as JSON text.
        /// </summary>
        private static void GrabBagOpen(CallContext ctx)
        {
            string bagId = ctx.Str("bag_id");
            JsonObject bag = Blueprints.Row("GrabBags", "BagID", bagId);
            int count = Math.Max(1, ctx.Int("count", 1));
            bool useToken = ctx.Bool("use_token");
            if (bag == null || !IsCurrent(bag, "Start", "End"))
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            List<KeyValuePair<string, int>> costs = new List<KeyValuePair<string, int>>();
            foreach (KeyValuePair<string, int> cost in Blueprints.ParseItems(Blueprints.Str(bag, "BagCost")))
            {
                costs.Add(new KeyValuePair<string, int>(cost.Key, cost.Value * count));
            }
            if (!Game.Spend(ctx, costs))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            JsonArray items = new JsonArray();
            for (int n = 0; n < count; n++)
            {
                PullBag(ctx, bag, useToken, items);
            }
            ctx.AddInventoryUpdate();
            ctx.Reply(items);
        }

        /// <summary>
        /// Opens one bag: PullCount_n items (weighted by PullCountWeight_n), each from the next of
        /// its BagPool_1..8 columns of db_BagPools in turn (ItemID "item:amount"), granted and
        /// added to items as JSON text { bag_id, is_token, item_id, amount, balance, remaining_stock }.
        /// </summary>
        private static void PullBag(CallContext ctx, JsonObject bag, bool useToken, JsonArray items)
        {
            string bagId = Blueprints.Str(bag, "BagID");
            int total = 0;
            for (int i = 1; i <= 3; i++)
            {
                total += Math.Max(0, Blueprints.Int(bag, "PullCountWeight_" + i));
            }
            int pulls = Blueprints.Int(bag, "PullCount_1", 1);
            int pick = total > 0 ? Game.Random.Next(total) : 0;
            for (int i = 1; i <= 3 && total > 0; i++)
            {
                pick -= Math.Max(0, Blueprints.Int(bag, "PullCountWeight_" + i));
                if (pick < 0)
                {
                    pulls = Blueprints.Int(bag, "PullCount_" + i);
                    break;
                }
            }
            List<string> pools = new List<string>();
            for (int i = 1; i <= 8; i++)
            {
                if (Blueprints.Str(bag, "BagPool_" + i).Length > 0)
                {
                    pools.Add(Blueprints.Str(bag, "BagPool_" + i));
                }
            }
            for (int p = 0; p < pulls; p++)
            {
                JsonObject row = Blueprints.RollColumn(Blueprints.Table("BagPools"), pools[p % pools.Count], Game.Random);
                if (row == null)
                {
                    continue;
                }
                // The pool's ItemID is "item:amount", as the client reads it.
                KeyValuePair<string, int> item = Blueprints.ParseItems(Blueprints.Str(row, "ItemID"))[0];
                string itemId = item.Key;
                int amount = item.Value;
                items.Add(new JsonObject
                {
                    ["bag_id"] = bagId,
                    ["is_token"] = useToken,
                    ["item_id"] = itemId,
                    ["amount"] = amount,
                    ["balance"] = Game.Grant(ctx, itemId, amount),
                    ["remaining_stock"] = Blueprints.Int(bag, "BagStock"),
                }.ToJsonString());
            }
        }

        /// <summary>
        /// True when every drop of the contract's db_CashContract Rewards has been claimed.
        /// </summary>
        private static bool IsContractFinished(JsonObject contract)
        {
            JsonObject row = Blueprints.Row("CashContract", "ContractID", Blueprints.Str(contract, "contract_id"));
            JsonArray rewards = row == null ? null : row["Rewards"] as JsonArray;
            return rewards == null || Blueprints.Int(contract, "bags_claimed") >= rewards.Count;
        }

        /// <summary>
        /// GET_PLAYER_CASH_CONTRACT_INFO: data is the player's contract (null when none) and, unless
        /// it is running, the contracts open to the player { contract_id: { renewal, expires } }:
        /// every db_CashContract row, and the finished contract's NextContractID as a renewal until
        /// NextContractTimeoutInDays after its last drop.
        /// </summary>
        private static void GetPlayerCashContracts(CallContext ctx)
        {
            JsonObject contract = ctx.Player.CashContract;
            JsonObject offers = new JsonObject();
            if (contract == null || IsContractFinished(contract))
            {
                foreach (JsonObject row in Blueprints.Table("CashContract"))
                {
                    offers[Blueprints.Str(row, "ContractID")] = new JsonObject { ["renewal"] = false, ["expires"] = 0 };
                }
                JsonObject finished = contract == null ? null : Blueprints.Row("CashContract", "ContractID", Blueprints.Str(contract, "contract_id"));
                string next = Blueprints.Str(finished, "NextContractID");
                if (next.Length > 0)
                {
                    long expires = Blueprints.Int(contract, "last_claimed") + (long)(Blueprints.Float(finished, "NextContractTimeoutInDays") * 86400);
                    if (expires > CallContext.Now)
                    {
                        offers[next] = new JsonObject { ["renewal"] = true, ["expires"] = expires };
                    }
                }
            }
            ctx.Reply(contract, offers);
        }

        /// <summary>
        /// START_CASH_CONTRACT: one token of currency_id starts the db_CashContract row of that
        /// Currency, unless a contract is running; data is the new contract.
        /// </summary>
        private static void StartCashContract(CallContext ctx)
        {
            JsonObject row = Blueprints.Table("CashContract").Find(c => Blueprints.Str(c, "Currency") == ctx.Str("currency_id"));
            if (row == null)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            if ((ctx.Player.CashContract != null && !IsContractFinished(ctx.Player.CashContract)) || !Game.Spend(ctx, ctx.Str("currency_id"), 1))
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            ctx.Player.CashContract = new JsonObject
            {
                ["contract_id"] = Blueprints.Str(row, "ContractID"),
                ["start_time"] = CallContext.Now,
                ["last_claimed"] = 0,
                ["bags_claimed"] = 0,
            };
            ctx.AddInventoryUpdate();
            ctx.Reply(ctx.Player.CashContract);
        }

        /// <summary>
        /// CLAIM_CASH_CONTRACT_REWARDS: the next drop of the running contract contract_id, once
        /// DropIntervalInHours have passed since the last one (the first at once). The drop's first
        /// Rewards entry names the bag (the db_GrabBags row of that BagCost currency), opened free
        /// and sent as GRABBAG_OPEN; the other entries are granted as bonus items. Data is the
        /// contract.
        /// </summary>
        private static void ClaimCashContractRewards(CallContext ctx)
        {
            JsonObject contract = ctx.Player.CashContract;
            JsonObject row = contract == null ? null : Blueprints.Row("CashContract", "ContractID", ctx.Str("contract_id"));
            if (row == null || Blueprints.Str(contract, "contract_id") != ctx.Str("contract_id") || IsContractFinished(contract))
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            int claimed = Blueprints.Int(contract, "bags_claimed");
            if (claimed > 0 && CallContext.Now < Blueprints.Int(contract, "last_claimed") + (long)(Blueprints.Float(row, "DropIntervalInHours") * 3600))
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            List<KeyValuePair<string, int>> drop = Blueprints.ParseItems(Blueprints.ToText(((JsonArray)row["Rewards"])[claimed]));
            JsonObject bag = Blueprints.Table("GrabBags").Find(b => drop.Count > 0 && BagCurrency(b) == drop[0].Key);
            JsonArray items = new JsonArray();
            if (bag != null)
            {
                PullBag(ctx, bag, false, items);
            }
            for (int i = 1; i < drop.Count; i++)
            {
                Game.Grant(ctx, drop[i].Key, drop[i].Value);
            }
            contract["bags_claimed"] = claimed + 1;
            contract["last_claimed"] = CallContext.Now;
            ctx.Add(MessageType.GRABBAG_OPEN, 0, items);
            ctx.AddInventoryUpdate();
            ctx.Reply(contract);
        }
    }
}
