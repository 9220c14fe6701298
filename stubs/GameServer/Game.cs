// Stand-in for the game's server: the rules it applies to a player's state (new account, wrestlers, grants, costs, loot rolls).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// Changes to a player's state, drawn from the blueprints.
    /// </summary>
    public static class Game
    {
        public static readonly Random Random = new Random();

        /// <summary>
        /// A new account named name: the three FTUE wrestlers of db_MiscParams, the regenerating
        /// currencies of db_Currency at their maximum, the campaign's first chapter (the league of
        /// the client's QuestData.FIRST_QUEST_ID) open in its progress, everything else empty.
        /// The tutorial's quests are not kept here: the client plays them without the server.
        /// </summary>
        public static Player NewPlayer(string name)
        {
            Player player = new Player();
            player.Id = Guid.NewGuid().ToString("N");
            player.Name = name;
            player.MultiplayerName = name;
            player.CreatedAt = CallContext.Now;
            foreach (JsonObject row in Blueprints.Table("Currency"))
            {
                int max = Blueprints.Int(row, "Max");
                if (Blueprints.Str(row, "RegenType").Length > 0 && max > 0)
                {
                    string id = Blueprints.Str(row, "CurrencyID");
                    player.Currencies[id] = max;
                    player.RegenTimers[id] = player.CreatedAt;
                }
            }
            foreach (string key in new[] { "FtueCharacter1", "FtueCharacter2", "FtueCharacter3" })
            {
                string wrestlerId = Blueprints.MiscString(key, string.Empty);
                if (Blueprints.Row("Wrestler", "ID", wrestlerId) != null)
                {
                    player.Wrestlers.Add(NewWrestler(player, wrestlerId));
                }
            }
            string leagueId = Blueprints.Str(Calls.Quest("Q_Book_1_A_001"), "a0");
            string bookId = Blueprints.Str(Blueprints.Row("Leagues", "LeagueID", leagueId), "BookID");
            player.PveProgress["books"] = new JsonObject
            {
                [bookId] = new JsonObject { ["difficulties"] = new JsonObject { ["normal"] = new JsonObject { ["leagues"] = new JsonObject { [leagueId] = new JsonObject() } } } },
            };
            return player;
        }

        /// <summary>
        /// A wrestler of db_Wrestler in the client's form: its innate moves (c0..c9) at level 1, the
        /// first AbilitySlot (b15) of those unlocked at level 1 (d0..d9) in its loadout, no gear.
        /// </summary>
        public static JsonObject NewWrestler(Player player, string wrestlerId)
        {
            JsonObject row = Blueprints.Row("Wrestler", "ID", wrestlerId);
            JsonArray innate = new JsonArray();
            JsonArray loadout = new JsonArray();
            int slots = Blueprints.Int(row, "b15", 3);
            for (int i = 0; i < 10; i++)
            {
                string abilityId = Blueprints.Str(row, "c" + i);
                if (abilityId.Length == 0)
                {
                    continue;
                }
                innate.Add(new JsonObject { ["ID"] = abilityId, ["Level"] = 1 });
                if (Blueprints.Int(row, "d" + i, 1) <= 1 && loadout.Count < slots)
                {
                    loadout.Add(abilityId);
                }
            }
            JsonArray gearSlots = new JsonArray();
            int gearSlotCount = Blueprints.MiscInt("JaegerGearSlotCount", 6);
            for (int i = 0; i < gearSlotCount; i++)
            {
                gearSlots.Add(false);
            }
            return new JsonObject
            {
                ["ID"] = wrestlerId,
                ["UniqueID"] = (player.NextUniqueId++).ToString(),
                ["Xp"] = 0,
                ["StartedRarity"] = Blueprints.Int(row, "a0", 1),
                ["GearLevel"] = 1,
                ["GearSlots"] = gearSlots,
                ["InnateCards"] = innate,
                ["LearnedCards"] = new JsonArray(),
                ["Loadout"] = loadout,
            };
        }

        public static JsonObject Wrestler(Player player, string wrestlerId)
        {
            return player.Wrestlers.Find(w => Blueprints.Str(w, "ID") == wrestlerId);
        }

        /// <summary>
        /// The owned wrestler of the same SS group (db_Wrestler e8) as wrestlerId; null when none.
        /// </summary>
        public static JsonObject WrestlerOfGroup(Player player, string wrestlerId)
        {
            string group = Blueprints.Str(Blueprints.Row("Wrestler", "ID", wrestlerId), "e8");
            return player.Wrestlers.Find(w => Blueprints.Str(w, "ID") == wrestlerId
                || (group.Length > 0 && Blueprints.Str(Blueprints.Row("Wrestler", "ID", Blueprints.Str(w, "ID")), "e8") == group));
        }

        public static int Amount(Player player, string itemId)
        {
            int amount;
            if (itemId == "PlayerRankXP")
            {
                return player.RankXP;
            }
            if (player.Posters.TryGetValue(itemId, out amount) || player.Currencies.TryGetValue(itemId, out amount))
            {
                return amount;
            }
            return 0;
        }

        /// <summary>
        /// Adds amount of an item (currency, poster of db_Poster, skin of db_Skins, or PlayerRankXP) and returns the
        /// new total; the change goes into the call's inventory update.
        /// </summary>
        public static int Grant(CallContext ctx, string itemId, int amount)
        {
            Player player = ctx.Player;
            if (itemId == "PlayerRankXP")
            {
                player.RankXP += amount;
                ctx.RankXPChanged = true;
                return player.RankXP;
            }
            if (Blueprints.Row("Poster", "PosterID", itemId) != null)
            {
                int posters = Amount(player, itemId) + amount;
                player.Posters[itemId] = posters;
                ctx.ChangedPosters[itemId] = posters;
                return posters;
            }
            JsonObject skin = Blueprints.Row("Skins", "SkinID", itemId);
            JsonObject wearer = skin == null ? null : player.Wrestlers.Find(w => Blueprints.Str(Blueprints.Row("Wrestler", "ID", Blueprints.Str(w, "ID")), "e8") == Blueprints.Str(skin, "SSGroupID"));
            if (wearer != null && amount > 0)
            {
                // a skin of db_Skins is owned by its SS group's wrestler, as GET_ALL_WRESTLERS gives it
                JsonArray owned = wearer["SkinsOwned"] as JsonArray ?? new JsonArray();
                wearer["SkinsOwned"] = owned;
                if (!owned.Any(id => (string)id == itemId))
                {
                    owned.Add(itemId);
                }
                ctx.ChangedSkins.Add(itemId);
                return 1;
            }
            int before = Amount(player, itemId);
            int total = Math.Max(0, before + amount);
            JsonObject currency = Blueprints.Row("Currency", "CurrencyID", itemId);
            if (amount < 0 && Blueprints.Str(currency, "RegenType").Length > 0 && before >= Blueprints.Int(currency, "Max") && total < Blueprints.Int(currency, "Max"))
            {
                // Regeneration counts from the moment the currency drops below its maximum.
                player.RegenTimers[itemId] = CallContext.Now;
            }
            player.Currencies[itemId] = total;
            ctx.ChangedCurrencies[itemId] = total;
            return total;
        }

        /// <summary>
        /// Takes every cost of the list when the player has all of them; false (and nothing taken)
        /// otherwise.
        /// </summary>
        public static bool Spend(CallContext ctx, List<KeyValuePair<string, int>> costs)
        {
            Dictionary<string, int> needed = new Dictionary<string, int>();
            foreach (KeyValuePair<string, int> cost in costs)
            {
                int sum;
                needed.TryGetValue(cost.Key, out sum);
                needed[cost.Key] = sum + cost.Value;
            }
            foreach (KeyValuePair<string, int> cost in needed)
            {
                if (Amount(ctx.Player, cost.Key) < cost.Value)
                {
                    return false;
                }
            }
            foreach (KeyValuePair<string, int> cost in needed)
            {
                Grant(ctx, cost.Key, -cost.Value);
            }
            return true;
        }

        public static bool Spend(CallContext ctx, string itemId, int amount)
        {
            return Spend(ctx, new List<KeyValuePair<string, int>> { new KeyValuePair<string, int>(itemId, amount) });
        }

        /// <summary>
        /// One drop in the form the client's GachaResultToRewardEntry reads (as JSON text):
        /// { item_id, amount, drop_level, balance, converted_to (none: empty), converted_to_amount },
        /// after granting it.
        /// </summary>
        public static string GrantDrop(CallContext ctx, string itemId, int amount, int dropLevel)
        {
            int balance = Grant(ctx, itemId, amount);
            JsonObject drop = new JsonObject
            {
                ["item_id"] = itemId,
                ["amount"] = amount,
                ["drop_level"] = dropLevel,
                ["balance"] = balance,
                ["converted_to"] = string.Empty,
                ["converted_to_amount"] = 0,
            };
            return drop.ToJsonString();
        }

        /// <summary>
        /// Rolls one row of db_GachaWeights by the weights column and grants it; null when the
        /// column has no weight.
        /// </summary>
        public static string RollDrop(CallContext ctx, string weightsTable)
        {
            JsonObject row = Blueprints.RollWeights(weightsTable, Random);
            if (row == null)
            {
                return null;
            }
            return GrantDrop(ctx, Blueprints.Str(row, "ItemID"), Blueprints.Int(row, "Amount", 1), Blueprints.Int(row, "DropLevel", -1));
        }
    }
}
