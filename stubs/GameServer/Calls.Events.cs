// Stand-in for the game's server: mail, daily rewards, rules-based events and fight cards.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Calls
    {
        /// <summary>
        /// GET_MAIL: { "category", "mails": [ { id, subject, body, ts, read, claimed, has_reward,
        /// custom_data } ] } of the category.
        /// </summary>
        private static void GetMail(CallContext ctx)
        {
            string category = ctx.Str("category");
            JsonArray mails = new JsonArray();
            foreach (JsonObject mail in ctx.Player.Mail)
            {
                if (Blueprints.Str(mail, "category") == category)
                {
                    mails.Add(mail.DeepClone());
                }
            }
            ctx.Reply(new JsonObject { ["category"] = category, ["mails"] = mails });
        }

        private static List<JsonObject> Mails(CallContext ctx)
        {
            List<string> ids = ctx.List("mail_ids");
            return ctx.Player.Mail.FindAll(m => ids.Contains(Blueprints.Str(m, "id")));
        }

        /// <summary>
        /// ReadMail (no message type): marks the mails read.
        /// </summary>
        private static void ReadMail(CallContext ctx)
        {
            foreach (JsonObject mail in Mails(ctx))
            {
                mail["read"] = true;
            }
        }

        /// <summary>
        /// DeleteMail (no message type): removes the mails.
        /// </summary>
        private static void DeleteMail(CallContext ctx)
        {
            foreach (JsonObject mail in Mails(ctx))
            {
                ctx.Player.Mail.Remove(mail);
            }
        }

        /// <summary>
        /// CLAIM_MAIL_REWARDS: grants the "rewards" { item: amount } of the unclaimed mails; data is
        /// what was granted (nothing for a mail claimed before).
        /// </summary>
        private static void ClaimMailRewards(CallContext ctx)
        {
            JsonObject granted = new JsonObject();
            foreach (JsonObject mail in Mails(ctx))
            {
                JsonObject rewards = mail["rewards"] as JsonObject;
                if (Blueprints.Bool(mail, "claimed") || rewards == null)
                {
                    continue;
                }
                foreach (KeyValuePair<string, JsonNode> reward in rewards)
                {
                    int amount = Blueprints.ParseInt(Blueprints.ToText(reward.Value), 0);
                    Game.Grant(ctx, reward.Key, amount);
                    granted[reward.Key] = Blueprints.Int(granted, reward.Key) + amount;
                }
                mail["claimed"] = true;
                mail["read"] = true;
            }
            // No inventory update: the claiming screen credits the rewards itself (MailManager.AddRewards).
            ctx.Reply(granted);
        }

        /// <summary>
        /// GET_DAILY_REWARDS: on the first call of a UTC day the next db_DailyReward row's Reward1
        /// is granted: [ day, "item:amount" ] (day the 0-based row, the ID the client looks up);
        /// later that day [ day ] of the last row granted.
        /// </summary>
        private static void GetDailyRewards(CallContext ctx)
        {
            Player player = ctx.Player;
            List<JsonObject> rows = Blueprints.Table("DailyReward");
            long today = CallContext.Now / 86400;
            JsonArray data = new JsonArray();
            if (rows.Count > 0 && (player.DailyRewardDay == 0 || player.DailyRewardLastClaim / 86400 < today))
            {
                string reward = Blueprints.Str(rows[player.DailyRewardDay % rows.Count], "Reward1");
                data.Add(player.DailyRewardDay % rows.Count);
                player.DailyRewardDay++;
                player.DailyRewardLastClaim = CallContext.Now;
                foreach (KeyValuePair<string, int> item in Blueprints.ParseItems(reward))
                {
                    Game.Grant(ctx, item.Key, item.Value);
                    data.Add(item.Key + ":" + item.Value);
                }
            }
            else
            {
                data.Add(Math.Max(0, player.DailyRewardDay - 1) % Math.Max(1, rows.Count));
            }
            ctx.AddInventoryUpdate();
            ctx.Reply(data);
        }

        /// <summary>
        /// GET_RULES_BASED_EVENTS: the rows of db_RBEEvents.
        /// </summary>
        private static void GetRulesBasedEvents(CallContext ctx)
        {
            JsonArray events = new JsonArray();
            foreach (JsonObject row in Blueprints.Table("RBEEvents"))
            {
                events.Add(row.DeepClone());
            }
            ctx.Reply(events);
        }

        /// <summary>
        /// Counts count completions of condition (db_RBEPointMethods CompletionCondition, e.g.
        /// "win", "gacha") for each current db_RBEEvents event whose point method group has such a
        /// method.
        /// </summary>
        public static void CountRbePoints(Player player, string condition, int count = 1)
        {
            foreach (JsonObject row in Blueprints.Table("RBEEvents"))
            {
                if (!IsCurrent(row, "StartTime", "EndTime"))
                {
                    continue;
                }
                string eventId = Blueprints.Str(row, "EventID");
                foreach (JsonObject member in Blueprints.Table("RBEPointMethodGroupEvent"))
                {
                    if (Blueprints.Str(member, "PointMethodGroup") != Blueprints.Str(row, "PointMethodGroup"))
                    {
                        continue;
                    }
                    string pointType = Blueprints.Str(member, "PointType");
                    JsonObject method = Blueprints.Table("RBEPointMethods").Find(m => Blueprints.Str(m, "PointType") == pointType);
                    if (method == null || Blueprints.Str(method, "CompletionCondition") != condition)
                    {
                        continue;
                    }
                    Dictionary<string, int> points;
                    if (!player.RbePoints.TryGetValue(eventId, out points))
                    {
                        points = new Dictionary<string, int>();
                        player.RbePoints[eventId] = points;
                    }
                    points[pointType] = (points.TryGetValue(pointType, out int counted) ? counted : 0) + count;
                }
            }
        }

        /// <summary>
        /// The progress entry RBEUser reads: { eventID, segment, score, rank, event_points { type:
        /// completions }, claimable_milestones [ milestone ID ] }; score is the sum of completions
        /// times the method's Score, rank the player's place by score among the server's players
        /// with points in the event; a milestone of the segment is claimable once the score reaches
        /// its MilestonePoints until it is claimed.
        /// </summary>
        private static JsonObject RbeProgress(Player player, string eventId, Dictionary<string, int> points)
        {
            JsonObject eventPoints = new JsonObject();
            foreach (KeyValuePair<string, int> point in points)
            {
                eventPoints[point.Key] = point.Value;
            }
            int score = RbeScore(points);
            int rank = 1;
            foreach (Player other in PlayerStore.All)
            {
                Dictionary<string, int> otherPoints;
                if (other != player && other.RbePoints.TryGetValue(eventId, out otherPoints) && RbeScore(otherPoints) > score)
                {
                    rank++;
                }
            }
            JsonObject segment = RbeSegment(player, eventId);
            JsonArray claimable = new JsonArray();
            foreach (JsonObject milestone in RbeClaimable(player, eventId, segment, score))
            {
                claimable.Add(Blueprints.Int(milestone, "ID"));
            }
            return new JsonObject { ["eventID"] = eventId, ["segment"] = Blueprints.Str(segment, "SegmentsID"), ["score"] = score, ["rank"] = rank, ["event_points"] = eventPoints, ["claimable_milestones"] = claimable };
        }

        /// <summary>
        /// The sum of the completions times the method's Score (db_RBEPointMethods).
        /// </summary>
        private static int RbeScore(Dictionary<string, int> points)
        {
            int score = 0;
            foreach (KeyValuePair<string, int> point in points)
            {
                JsonObject method = Blueprints.Table("RBEPointMethods").Find(m => Blueprints.Str(m, "PointType") == point.Key);
                score += point.Value * (method == null ? 0 : Blueprints.Int(method, "Score"));
            }
            return score;
        }

        /// <summary>
        /// The db_RBESegments row of the event's segment group whose SegmentMin..SegmentMax holds
        /// the player's team talent, else the group's first; null when the group has none.
        /// </summary>
        private static JsonObject RbeSegment(Player player, string eventId)
        {
            string group = Blueprints.Str(Blueprints.Row("RBEEvents", "EventID", eventId), "RBESegmentGroup");
            List<JsonObject> segments = Blueprints.Table("RBESegments").FindAll(s => Blueprints.Str(s, "SegmentGroup") == group);
            JsonObject segment = segments.Find(s => player.PvpTotalTalent >= Blueprints.Int(s, "SegmentMin") && player.PvpTotalTalent <= Blueprints.Int(s, "SegmentMax"));
            return segment ?? (segments.Count > 0 ? segments[0] : null);
        }

        /// <summary>
        /// The segment's db_RBEMilestones rows the score reaches and the player has not claimed, by
        /// their points.
        /// </summary>
        private static List<JsonObject> RbeClaimable(Player player, string eventId, JsonObject segment, int score)
        {
            List<int> claimed;
            player.RbeClaimed.TryGetValue(eventId, out claimed);
            List<JsonObject> milestones = Blueprints.Table("RBEMilestones").FindAll(m => segment != null
                && Blueprints.Str(m, "RBEMilestoneID") == Blueprints.Str(segment, "Milestone")
                && Blueprints.Int(m, "MilestonePoints") <= score
                && (claimed == null || !claimed.Contains(Blueprints.Int(m, "ID"))));
            milestones.Sort((a, b) => Blueprints.Int(a, "MilestonePoints").CompareTo(Blueprints.Int(b, "MilestonePoints")));
            return milestones;
        }

        /// <summary>
        /// A progress entry for each current db_RBEEvents event (score 0 where the player has no
        /// points yet).
        /// </summary>
        private static JsonArray RbeProgressList(Player player)
        {
            JsonArray progress = new JsonArray();
            foreach (JsonObject row in Blueprints.Table("RBEEvents"))
            {
                if (IsCurrent(row, "StartTime", "EndTime"))
                {
                    string eventId = Blueprints.Str(row, "EventID");
                    Dictionary<string, int> points;
                    player.RbePoints.TryGetValue(eventId, out points);
                    progress.Add(RbeProgress(player, eventId, points ?? new Dictionary<string, int>()));
                }
            }
            return progress;
        }

        /// <summary>
        /// GET_RULES_BASED_EVENTS_PROGRESS: a progress entry for each current event.
        /// </summary>
        private static void GetRulesBasedEventsProgress(CallContext ctx)
        {
            ctx.Reply(RbeProgressList(ctx.Player));
        }

        /// <summary>
        /// GET_RULES_BASED_EVENT_PROGRESS: [ event, progress ] (just the event when it is not a
        /// current one), followed by the whole GET_RULES_BASED_EVENTS_PROGRESS list.
        /// </summary>
        private static void GetRulesBasedEventProgress(CallContext ctx)
        {
            string eventId = ctx.Str("event_id");
            JsonObject row = Blueprints.Row("RBEEvents", "EventID", eventId);
            Dictionary<string, int> points;
            if (row != null && IsCurrent(row, "StartTime", "EndTime"))
            {
                ctx.Player.RbePoints.TryGetValue(eventId, out points);
                ctx.Reply(eventId, RbeProgress(ctx.Player, eventId, points ?? new Dictionary<string, int>()));
            }
            else
            {
                ctx.Reply(eventId);
            }
            ctx.Add(MessageType.GET_RULES_BASED_EVENTS_PROGRESS, 0, RbeProgressList(ctx.Player));
        }

        /// <summary>
        /// CLAIM_RULES_BASED_EVENT_MILESTONE_REWARD: grants the MilestoneRewards of the event's
        /// lowest claimable milestone and keeps it claimed; data is its ID.
        /// </summary>
        private static void ClaimRulesBasedEventMilestoneReward(CallContext ctx)
        {
            string eventId = ctx.Str("event_id");
            Dictionary<string, int> points;
            ctx.Player.RbePoints.TryGetValue(eventId, out points);
            int score = Blueprints.Int(RbeProgress(ctx.Player, eventId, points ?? new Dictionary<string, int>()), "score");
            List<JsonObject> claimable = RbeClaimable(ctx.Player, eventId, RbeSegment(ctx.Player, eventId), score);
            if (claimable.Count == 0)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            foreach (KeyValuePair<string, int> item in Blueprints.ParseItems(Blueprints.Str(claimable[0], "MilestoneRewards")))
            {
                Game.Grant(ctx, item.Key, item.Value);
            }
            if (!ctx.Player.RbeClaimed.ContainsKey(eventId))
            {
                ctx.Player.RbeClaimed[eventId] = new List<int>();
            }
            ctx.Player.RbeClaimed[eventId].Add(Blueprints.Int(claimable[0], "ID"));
            ctx.AddInventoryUpdate();
            ctx.Reply(Blueprints.Int(claimable[0], "ID"));
        }

        /// <summary>
        /// JOIN_FIGHT_CARD: enters the listed wrestlers (their IDs) in the db_FightCards card (they
        /// are flagged InFightCard, their talent is the card's reward tier); the card's first
        /// FreePlays joins are free, later ones cost TicketCost of TicketID. Data is
        /// [ transaction id, [ the entered wrestlers ] ].
        /// </summary>
        private static void JoinFightCard(CallContext ctx)
        {
            string cardId = ctx.Str("fight_card_id");
            JsonObject card = Blueprints.Row("FightCards", "FightCardID", cardId);
            List<JsonObject> wrestlers = ctx.List("wrestler_ids").ConvertAll(id => Game.Wrestler(ctx.Player, id));
            if (card == null || wrestlers.Count == 0 || wrestlers.Contains(null))
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            int joins;
            ctx.Player.FightCardJoins.TryGetValue(cardId, out joins);
            if (joins >= Blueprints.Int(card, "FreePlays") && !Game.Spend(ctx, Blueprints.Str(card, "TicketID"), Blueprints.Int(card, "TicketCost")))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            ctx.Player.FightCardJoins[cardId] = joins + 1;
            ctx.Player.FightCardWins.Remove(cardId);
            ctx.Player.FightCardTalent[cardId] = 0;
            JsonArray entered = new JsonArray();
            foreach (JsonObject wrestler in wrestlers)
            {
                ctx.Player.FightCardTalent[cardId] += Talent(wrestler);
                wrestler["InFightCard"] = true;
                entered.Add(wrestler.DeepClone());
            }
            ctx.AddInventoryUpdate();
            ctx.Reply(new JsonArray { "fc_" + Guid.NewGuid().ToString("N"), entered });
        }

        /// <summary>
        /// The client's WrestlerItem.Talent: the power of the wrestler's level (the
        /// Power_RangeForCharacterLevel of its rarity, db_Wrestler a0, at its Level's share of
        /// Power_MaxLevelForCalc), of each move of its loadout (the first b15 it knows; the
        /// Power_RangeForMove of the rarity at the move's level's share of
        /// Power_MaxMoveLevelForCalc) and of its gear (db_JaegerGear of its group: a1 a fitted slot
        /// of its gear level, a2 + a1 each slot of each level below).
        /// </summary>
        private static int Talent(JsonObject wrestler)
        {
            JsonObject row = Blueprints.Row("Wrestler", "ID", Blueprints.Str(wrestler, "ID"));
            int rarity = Blueprints.Int(row, "a0", 1);
            int talent = RangePower("Power_RangeForCharacterLevel", rarity, Level(wrestler), Blueprints.MiscInt("Power_MaxLevelForCalc", 100));
            List<JsonNode> known = new List<JsonNode>();
            known.AddRange(wrestler["InnateCards"] as JsonArray ?? new JsonArray());
            known.AddRange(wrestler["LearnedCards"] as JsonArray ?? new JsonArray());
            int moves = 0;
            foreach (JsonNode id in wrestler["Loadout"] as JsonArray ?? new JsonArray())
            {
                JsonObject move = (JsonObject)known.Find(m => m is JsonObject && Blueprints.Str((JsonObject)m, "ID") == Blueprints.ToText(id));
                if (move != null && moves++ < Blueprints.Int(row, "b15", 3))
                {
                    talent += RangePower("Power_RangeForMove", rarity, Math.Max(1, Blueprints.Int(move, "Level", 1)), Blueprints.MiscInt("Power_MaxMoveLevelForCalc", 10));
                }
            }
            JsonObject gear = GearRow(wrestler);
            if (gear == null)
            {
                return talent;
            }
            foreach (JsonNode fitted in wrestler["GearSlots"] as JsonArray ?? new JsonArray())
            {
                talent += fitted != null && fitted.GetValue<bool>() ? Blueprints.Int(gear, "a1") : 0;
            }
            foreach (JsonObject below in Blueprints.Table("JaegerGear").FindAll(g => Blueprints.Str(g, "gid") == Blueprints.Str(gear, "gid") && Blueprints.Int(g, "a0") < Blueprints.Int(gear, "a0")))
            {
                talent += Blueprints.Int(below, "a2", 100) + Blueprints.Int(below, "a1") * Blueprints.MiscInt("JaegerGearSlotCount", 6);
            }
            return talent;
        }

        /// <summary>
        /// The [min, max] of the MiscParams range list at the rarity's row (clamped), at the
        /// level's share of maxLevel, rounded.
        /// </summary>
        private static int RangePower(string ranges, int rarity, int level, int maxLevel)
        {
            JsonArray rows = (JsonArray)Blueprints.MiscParam(ranges);
            JsonNode range = rows[Math.Clamp(rarity - 1, 0, rows.Count - 1)];
            float min = range[0].GetValue<int>();
            return (int)Math.Round(min + (range[1].GetValue<int>() - min) * ((level - 1) / (float)(maxLevel - 1)));
        }

        /// <summary>
        /// The one-time reward of a won quest of a current fight card's league (db_FightCards
        /// LeagueID) to a player who joined the card: of the card's RewardID tier
        /// (db_FightCardRewards) whose MinTalent..MaxTalent holds the talent the player joined
        /// with, the RewardTable_N of the quest's place N in the league; granted once a join.
        /// </summary>
        private static void GrantFightCardReward(CallContext ctx, string leagueId, string questId)
        {
            JsonObject card = Blueprints.Table("FightCards").Find(c => Blueprints.Str(c, "LeagueID") == leagueId && IsCurrent(c, "StartTime", "EndTime"));
            int talent;
            string cardId = Blueprints.Str(card, "FightCardID");
            if (card == null || !ctx.Player.FightCardTalent.TryGetValue(cardId, out talent))
            {
                return;
            }
            if (!ctx.Player.FightCardWins.ContainsKey(cardId))
            {
                ctx.Player.FightCardWins[cardId] = new List<string>();
            }
            if (ctx.Player.FightCardWins[cardId].Contains(questId))
            {
                return;
            }
            ctx.Player.FightCardWins[cardId].Add(questId);
            int place = Blueprints.Table("Quest").FindAll(q => Blueprints.Str(q, "a0") == leagueId).FindIndex(q => Blueprints.Str(q, "QuestID") == questId);
            JsonObject tier = Blueprints.Table("FightCardRewards").Find(r => Blueprints.Str(r, "RewardTierID") == Blueprints.Str(card, "RewardID")
                && talent >= Blueprints.Int(r, "MinTalent") && talent <= Blueprints.Int(r, "MaxTalent"));
            foreach (KeyValuePair<string, int> item in Blueprints.ParseItems(Blueprints.Str(tier, "RewardTable_" + (place + 1))))
            {
                Game.Grant(ctx, item.Key, item.Value);
            }
        }

        /// <summary>
        /// SIMULATE_FIGHT_CARD: count simulated wins of each quest of the card's league for one
        /// SimTicket a round: [ card, [ [[rewards, baseRewardCount], ...], { }, factionXP ] ].
        /// </summary>
        private static void SimulateFightCard(CallContext ctx)
        {
            string cardId = ctx.Str("fight_card_id");
            JsonObject card = Blueprints.Row("FightCards", "FightCardID", cardId);
            int count = Math.Max(1, ctx.Int("count", 1));
            if (card == null)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            if (!Game.Spend(ctx, "SimTicket", count))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            string leagueId = Blueprints.Str(card, "LeagueID");
            JsonArray battles = new JsonArray();
            for (int i = 0; i < count; i++)
            {
                foreach (JsonObject quest in Blueprints.Table("Quest").FindAll(q => Blueprints.Str(q, "a0") == leagueId))
                {
                    int baseCount;
                    JsonArray rewards = PveRewards(ctx, quest, 0, true, 3, int.MaxValue, out baseCount);
                    battles.Add(new JsonArray { rewards, baseCount });
                }
            }
            ctx.AddInventoryUpdate();
            ctx.Reply(cardId, new JsonArray { battles, new JsonObject(), 0L });
        }
    }
}
