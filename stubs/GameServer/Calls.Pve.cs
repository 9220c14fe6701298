// Stand-in for the game's server: PVE matches (start, end, simulate, resurrect, consumables) with rewards from the quest and weights tables.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Calls
    {
        /// <summary>
        /// The client's difficulty names by index (WPPVEProgressionData.difficulty_map).
        /// </summary>
        private static readonly string[] DifficultyNames = { "normal", "hard", "hell" };

        private static readonly string[] QuestTables = { "Quest", "Quest_1", "Quest_2" };

        public static JsonObject Quest(string questId)
        {
            foreach (string table in QuestTables)
            {
                JsonObject row = Blueprints.Row(table, "QuestID", questId);
                if (row != null)
                {
                    return row;
                }
            }
            return null;
        }

        /// <summary>
        /// The quest's column for the difficulty (c1/c2/c3, e1/e2/e3), else the first one.
        /// </summary>
        private static string DifficultyColumn(JsonObject quest, string prefix, int first, int difficulty)
        {
            string value = Blueprints.Str(quest, prefix + (first + Math.Clamp(difficulty, 0, 2)));
            return value.Length > 0 ? value : Blueprints.Str(quest, prefix + first);
        }

        /// <summary>
        /// START_MATCH: the wrestlers of the match as they are now; the match is remembered until
        /// EndMatch (with the PVP opponent MatchStart recorded).
        /// </summary>
        private static void StartMatch(CallContext ctx)
        {
            JsonArray wrestlers = new JsonArray();
            foreach (string id in ctx.List("wrestler_ids"))
            {
                JsonObject wrestler = Game.Wrestler(ctx.Player, id);
                if (wrestler != null)
                {
                    wrestlers.Add(wrestler.DeepClone());
                }
            }
            JsonNode opponent = ctx.Player.OpenMatch == null ? null : ctx.Player.OpenMatch["opponent_id"];
            ctx.Player.OpenMatch = (JsonObject)ctx.Args.DeepClone();
            // a PVP match keeps the opponent that MatchStart (or MATCH_REVENGE) recorded
            if (opponent != null)
            {
                ctx.Player.OpenMatch["opponent_id"] = opponent.DeepClone();
            }
            ctx.Reply(wrestlers);
        }

        /// <summary>
        /// END_MATCH for "pve": [ "pve", win, [wrestlers], rewards, { }, factionXP, baseRewardCount ],
        /// the wrestlers with the match's damage taken off their HP;
        /// rewards are [drop..., xp, guaranteed] (ParsePVERewards). A win records the quest's stars
        /// in the PVE progress (and grants a fight card quest's tier reward). Other modes answer [mode, win, [wrestlers]] and their own data.
        /// </summary>
        private static void EndMatch(CallContext ctx)
        {
            string mode = ctx.Str("game_mode", "pve");
            bool win = ctx.Bool("win");
            if (win)
            {
                CountRbePoints(ctx.Player, "win");
                // the ranked events' and missions' progress the win moved, as the client takes it at once
                ctx.Add(MessageType.ATTAIN_RULES_BASED_EVENTS_PROGRESS, 0, RbeProgressList(ctx.Player));
            }
            // Each wrestler keeps the damage the client reports for it (wrestler_damage, by index).
            JsonArray wrestlers = new JsonArray();
            List<string> ids = ctx.List("wrestler_ids");
            List<string> damage = ctx.List("wrestler_damage");
            for (int i = 0; i < ids.Count; i++)
            {
                JsonObject wrestler = Game.Wrestler(ctx.Player, ids[i]);
                if (wrestler != null)
                {
                    Damage(wrestler, i < damage.Count ? Blueprints.ParseInt(damage[i], 0) : 0, CallContext.Now);
                    wrestlers.Add(wrestler.DeepClone());
                }
            }
            JsonObject openMatch = ctx.Player.OpenMatch;
            ctx.Player.OpenMatch = null;

            if (mode == "pvp")
            {
                JsonObject result = PvpResult(ctx, openMatch, win);
                ctx.AddInventoryUpdate();
                ctx.Reply(mode, win, wrestlers, result);
                return;
            }
            // a feud match answers the war score it scored and its breakdown
            int warScore = 0;
            JsonObject breakdown = mode == "ff" ? FeudStrike(ctx, win, out warScore) : new JsonObject();
            if (mode != "pve")
            {
                ctx.Reply(mode, win, wrestlers, warScore, breakdown);
                return;
            }

            string questId = ctx.Str("quest_id");
            int difficulty = ctx.Int("difficulty");
            JsonObject quest = Quest(questId);
            int stars = Math.Clamp(ctx.Int("stars"), win ? 1 : 0, 3);
            int baseCount;
            JsonArray rewards = PveRewards(ctx, quest, difficulty, win, stars, ctx.Int("destroyed_loot_gems"), out baseCount);
            RecordQuest(ctx.Player, ctx.Str("book_id"), difficulty, ctx.Str("league_id"), questId, win ? stars : 0);
            if (win)
            {
                GrantFightCardReward(ctx, ctx.Str("league_id"), questId);
            }
            ctx.AddInventoryUpdate();
            ctx.Reply(mode, win, wrestlers, rewards, new JsonObject(), 0L, baseCount);
        }

        /// <summary>
        /// The rewards of one PVE match: on a win one base drop a star (e1..e3 weights), one loot
        /// drop for each of OneLootDropReq/TwoLootDropReq/ThreeLootDropReq the destroyed loot gems
        /// reach (c1..c3 weights), the quest's XP (b5) as PlayerRankXP (with the rewards of each
        /// rank it reaches) and its guaranteed drop (c0, unless grantGuaranteed is false); all
        /// granted. A loss gets [0, ""].
        /// </summary>
        private static JsonArray PveRewards(CallContext ctx, JsonObject quest, int difficulty, bool win, int stars, int lootGems, out int baseCount, bool grantGuaranteed = true)
        {
            JsonArray rewards = new JsonArray();
            baseCount = 0;
            if (!win || quest == null)
            {
                rewards.Add(0);
                rewards.Add(string.Empty);
                return rewards;
            }
            string baseTable = DifficultyColumn(quest, "e", 1, difficulty);
            for (int i = 0; i < stars; i++)
            {
                string drop = Game.RollDrop(ctx, baseTable);
                if (drop != null)
                {
                    rewards.Add(drop);
                    baseCount++;
                }
            }
            string lootTable = DifficultyColumn(quest, "c", 1, difficulty);
            foreach (string key in new[] { "OneLootDropReq", "TwoLootDropReq", "ThreeLootDropReq" })
            {
                if (lootGems >= Blueprints.MiscInt(key, int.MaxValue))
                {
                    string drop = Game.RollDrop(ctx, lootTable);
                    if (drop != null)
                    {
                        rewards.Add(drop);
                    }
                }
            }
            int xp = Blueprints.Int(quest, "b5");
            GrantRankXP(ctx, xp);
            rewards.Add(xp);
            string guaranteed = string.Empty;
            List<KeyValuePair<string, int>> items = Blueprints.ParseItems(Blueprints.Str(quest, "c0"));
            if (items.Count > 0 && grantGuaranteed)
            {
                guaranteed = Game.GrantDrop(ctx, items[0].Key, items[0].Value, -1);
            }
            rewards.Add(guaranteed);
            return rewards;
        }

        /// <summary>
        /// Grants xp as PlayerRankXP, with the rewards of each rank it reaches.
        /// </summary>
        private static void GrantRankXP(CallContext ctx, int xp)
        {
            if (xp > 0)
            {
                int rank = Rank(ctx.Player.RankXP);
                Game.Grant(ctx, "PlayerRankXP", xp);
                // each rank the XP reaches grants its db_PlayerRankRewards row, as the client's
                // rank-up popup lists it (Reward1..4 and Token1..4)
                while (rank < Rank(ctx.Player.RankXP))
                {
                    JsonObject row = Blueprints.Row("PlayerRankRewards", "Level", (++rank).ToString());
                    for (int i = 1; i < 5; i++)
                    {
                        foreach (KeyValuePair<string, int> item in Blueprints.ParseItems(Blueprints.Str(row, "Reward" + i) + "," + Blueprints.Str(row, "Token" + i)))
                        {
                            Game.Grant(ctx, item.Key, item.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The player's rank at this RankXP, as the client's XPTableData reads db_XPTables
        /// "PlayerRank": 1, plus one for each XPToNextLevel cost the XP has passed.
        /// </summary>
        private static int Rank(int rankXp)
        {
            int rank = 1;
            int total = 0;
            foreach (string cost in Blueprints.Str(Blueprints.Row("XPTables", "TableID", "PlayerRank"), "XPToNextLevel").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                total += Blueprints.ParseInt(cost.Trim(), 0);
                if (rankXp < total)
                {
                    break;
                }
                rank++;
            }
            return rank;
        }

        /// <summary>
        /// Counts a play of the quest in books[book].difficulties[name].leagues[league].quests[quest]
        /// and keeps its best stars.
        /// </summary>
        private static void RecordQuest(Player player, string bookId, int difficulty, string leagueId, string questId, int stars)
        {
            if (string.IsNullOrEmpty(questId) || string.IsNullOrEmpty(leagueId))
            {
                return;
            }
            JsonObject node = player.PveProgress;
            string[] path = { "books", string.IsNullOrEmpty(bookId) ? "Default" : bookId, "difficulties", DifficultyNames[Math.Clamp(difficulty, 0, 2)], "leagues", leagueId, "quests", questId };
            foreach (string key in path)
            {
                if (!(node[key] is JsonObject))
                {
                    node[key] = new JsonObject();
                }
                node = (JsonObject)node[key];
            }
            node["played"] = Blueprints.Int(node, "played") + 1;
            if (stars > Blueprints.Int(node, "stars"))
            {
                node["stars"] = stars;
            }
            player.LastActiveQuest = questId;
        }

        /// <summary>
        /// SIMULATE_MATCH: count wins of a cleared quest for one SimTicket each (each scores the
        /// ranked events' "win" point methods, as a fought win does):
        /// [ quest, [[rewards, baseRewardCount], ...], { }, factionXP, 0 ]. The client keeps the
        /// guaranteed drop of the last win only (ICMultiplayer.ProcessSimulateMatch), so only that
        /// win carries and grants one.
        /// </summary>
        private static void SimulateMatch(CallContext ctx)
        {
            string questId = ctx.Str("quest_id");
            int difficulty = ctx.Int("difficulty");
            int count = Math.Max(1, ctx.Int("count", 1));
            JsonObject quest = Quest(questId);
            if (quest == null)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            if (!Game.Spend(ctx, "SimTicket", count))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            CountRbePoints(ctx.Player, "win", count);
            JsonArray battles = new JsonArray();
            for (int i = 0; i < count; i++)
            {
                int baseCount;
                JsonArray rewards = PveRewards(ctx, quest, difficulty, true, 3, int.MaxValue, out baseCount, i == count - 1);
                battles.Add(new JsonArray { rewards, baseCount });
                RecordQuest(ctx.Player, ctx.Str("book_id"), difficulty, ctx.Str("league_id"), questId, 0);
            }
            ctx.AddInventoryUpdate();
            ctx.Reply(questId, battles, new JsonObject(), 0L, 0);
        }

        /// <summary>
        /// RESURRECT: revives the wrestler in the match for the ResurrectionCost of db_MiscParams
        /// (by the wrestler's rarity and the revive count) in HardCurrency.
        /// </summary>
        private static void Resurrect(CallContext ctx)
        {
            string wrestlerId = ctx.Str("wrestler_id");
            int rarity = Blueprints.Int(Blueprints.Row("Wrestler", "ID", wrestlerId), "a0", 1);
            JsonArray costs = Blueprints.MiscParam("ResurrectionCost") as JsonArray;
            int cost = 0;
            if (costs != null && costs.Count > 0)
            {
                JsonArray byCount = costs[Math.Clamp(rarity - 1, 0, costs.Count - 1)] as JsonArray;
                if (byCount != null && byCount.Count > 0)
                {
                    cost = Blueprints.ParseInt(Blueprints.ToText(byCount[Math.Clamp(ctx.Int("count"), 0, byCount.Count - 1)]), 0);
                }
            }
            if (!Game.Spend(ctx, "HardCurrency", cost))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            ctx.AddInventoryUpdate();
            ctx.Reply();
        }

        /// <summary>
        /// USE_CONSUMABLE: takes one of the consumable (a currency); data { consumable: left }.
        /// </summary>
        private static void UseConsumable(CallContext ctx)
        {
            string consumableId = ctx.Str("consumable_id");
            if (!Game.Spend(ctx, consumableId, 1))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            ctx.AddInventoryUpdate();
            ctx.Reply(new JsonObject { [consumableId] = Game.Amount(ctx.Player, consumableId) });
        }

        /// <summary>
        /// REFRESH_PVE_LIMIT_BY_HC: the quest's plays count from 0 again for its RefreshCost (f3)
        /// of HardCurrency.
        /// </summary>
        private static void RefreshPVELimitByHC(CallContext ctx)
        {
            JsonObject quest = Quest(ctx.Str("quest_id"));
            if (quest == null)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            if (!Game.Spend(ctx, "HardCurrency", Blueprints.Int(quest, "f3")))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            string bookId = ctx.Str("book_id");
            JsonNode node = ctx.Player.PveProgress["books"]?[string.IsNullOrEmpty(bookId) ? "Default" : bookId]?["difficulties"]?[DifficultyNames[Math.Clamp(ctx.Int("difficulty"), 0, 2)]]?["leagues"]?[ctx.Str("league_id")]?["quests"]?[ctx.Str("quest_id")];
            if (node is JsonObject)
            {
                ((JsonObject)node)["played"] = 0;
            }
            ctx.AddInventoryUpdate();
            ctx.Reply();
        }
    }
}
