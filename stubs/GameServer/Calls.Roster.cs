// Stand-in for the game's server: the roster calls (unlock, recruit, promote, wrestler health, heal, heal requests and faction members' help with them, moves, trainers, gear, skins, currency craft and conversion).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Calls
    {
        /// <summary>Help pips a player holds at most, and the minutes one takes to come back.</summary>
        public const int PIP_MAX = 5;
        public const int PIP_RATE_MINUTES = 240;

        /// <summary>The client's WhiplashErrorCode.HELPJOBNOTFOUND and INSUFFICIENTFUNDS (no pip left).</summary>
        public const int ERROR_HELP_JOB_NOT_FOUND = -33;
        public const int ERROR_INSUFFICIENT_FUNDS = -2090;

        /// <summary>
        /// UNLOCK_WRESTLER: adds the wrestler for its unlock cost (db_Wrestler f6, else
        /// SoftCurrency:1000 as the client assumes); data is the new wrestler.
        /// </summary>
        private static void UnlockWrestler(CallContext ctx)
        {
            string wrestlerId = ctx.Str("wrestler_id");
            JsonObject row = Blueprints.Row("Wrestler", "ID", wrestlerId);
            if (row == null || Game.WrestlerOfGroup(ctx.Player, wrestlerId) != null)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            string cost = Blueprints.Str(row, "f6");
            if (!Game.Spend(ctx, Blueprints.ParseItems(cost.Length > 0 ? cost : "SoftCurrency:1000")))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            JsonObject wrestler = Game.NewWrestler(ctx.Player, wrestlerId);
            ctx.Player.Wrestlers.Add(wrestler);
            ctx.AddInventoryUpdate();
            ctx.Reply(wrestler);
        }

        /// <summary>
        /// RECRUIT_WRESTLER: one poster (db_Poster) becomes its WrestlerToUnlock; data is the new
        /// wrestler.
        /// </summary>
        private static void RecruitWrestler(CallContext ctx)
        {
            string posterId = ctx.Str("poster_id");
            string wrestlerId = Blueprints.Str(Blueprints.Row("Poster", "PosterID", posterId), "WrestlerToUnlock");
            if (Blueprints.Row("Wrestler", "ID", wrestlerId) == null || Game.WrestlerOfGroup(ctx.Player, wrestlerId) != null)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            if (!Game.Spend(ctx, posterId, 1))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            JsonObject wrestler = Game.NewWrestler(ctx.Player, wrestlerId);
            ctx.Player.Wrestlers.Add(wrestler);
            ctx.AddInventoryUpdate();
            ctx.Reply(wrestler);
        }

        /// <summary>
        /// EVO_WRESTLER: the wrestler becomes the next rarity of its SS group (db_Wrestler a0, e8)
        /// for its promote cost (f7), keeping its experience, moves and gear; data is the promoted
        /// wrestler.
        /// </summary>
        private static void EvoWrestler(CallContext ctx)
        {
            string wrestlerId = ctx.Str("wrestler_id");
            JsonObject wrestler = Game.Wrestler(ctx.Player, wrestlerId);
            JsonObject row = Blueprints.Row("Wrestler", "ID", wrestlerId);
            JsonObject next = null;
            foreach (JsonObject candidate in Blueprints.Table("Wrestler"))
            {
                if (Blueprints.Str(candidate, "e8") == Blueprints.Str(row, "e8") && Blueprints.Int(candidate, "a0") == Blueprints.Int(row, "a0") + 1)
                {
                    next = candidate;
                }
            }
            if (wrestler == null || next == null)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            if (!Game.Spend(ctx, Blueprints.ParseItems(Blueprints.Str(row, "f7"))))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            JsonObject promoted = Game.NewWrestler(ctx.Player, Blueprints.Str(next, "ID"));
            foreach (string key in new[] { "UniqueID", "Xp", "GearLevel", "GearSlots", "LearnedCards", "TrainerIDs", "SkinID", "SkinsOwned" })
            {
                if (wrestler[key] != null)
                {
                    promoted[key] = wrestler[key].DeepClone();
                }
            }
            promoted["StartedRarity"] = wrestler["StartedRarity"] == null ? null : wrestler["StartedRarity"].DeepClone();
            ctx.Player.Wrestlers[ctx.Player.Wrestlers.IndexOf(wrestler)] = promoted;
            ctx.AddInventoryUpdate();
            ctx.Reply(promoted);
        }

        /// <summary>
        /// HEAL_WRESTLER (HealWrestler): one HealthPack, as the client's heal popup shows (an
        /// injured wrestler takes its HealthPackRemoveInjuryCost), healed as HealPacks says; data
        /// is the wrestler's health (Health).
        /// </summary>
        private static void HealWrestler(CallContext ctx)
        {
            JsonObject wrestler = Game.Wrestler(ctx.Player, ctx.Str("wrestler_id"));
            if (wrestler == null)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            long now = CallContext.Now;
            int packs = CurrentHp(wrestler, now) == 0 ? Math.Max(1, HealthPackRemoveInjuryCost) : 1;
            if (!Game.Spend(ctx, "HealthPack", packs))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            JsonObject health = HealPacks(wrestler, packs, now);
            ctx.AddInventoryUpdate();
            ctx.Reply(health);
        }

        /// <summary>
        /// HEAL_WRESTLER (HealWrestlerMax): the packs to full HP by the client's rule
        /// (FullHealPacks), as many of them as the player holds (the heal popup's max heal is
        /// capped so); data is the wrestler's health.
        /// </summary>
        private static void HealWrestlerMax(CallContext ctx)
        {
            JsonObject wrestler = Game.Wrestler(ctx.Player, ctx.Str("wrestler_id"));
            if (wrestler == null)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            long now = CallContext.Now;
            int packs = Math.Min(FullHealPacks(wrestler, now), Game.Amount(ctx.Player, "HealthPack"));
            if (FullHealPacks(wrestler, now) > 0 && (packs == 0 || (CurrentHp(wrestler, now) == 0 && packs < HealthPackRemoveInjuryCost)))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            Game.Spend(ctx, "HealthPack", packs);
            JsonObject health = HealPacks(wrestler, packs, now);
            ctx.AddInventoryUpdate();
            ctx.Reply(health);
        }

        /// <summary>
        /// HEAL_WRESTLER_BATCH: every wrestler to full HP for the sum of their FullHealPacks; data
        /// is the list of their health.
        /// </summary>
        private static void HealWrestlerListMax(CallContext ctx)
        {
            long now = CallContext.Now;
            List<JsonObject> wrestlers = new List<JsonObject>();
            int packs = 0;
            foreach (string id in ctx.List("wrestler_ids"))
            {
                JsonObject wrestler = Game.Wrestler(ctx.Player, id);
                if (wrestler != null)
                {
                    wrestlers.Add(wrestler);
                    packs += FullHealPacks(wrestler, now);
                }
            }
            if (!Game.Spend(ctx, "HealthPack", packs))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            JsonArray healed = new JsonArray();
            foreach (JsonObject wrestler in wrestlers)
            {
                healed.Add(HealPacks(wrestler, FullHealPacks(wrestler, now), now));
            }
            ctx.AddInventoryUpdate();
            ctx.Reply(healed);
        }

        /// <summary>
        /// HEAL_REQUEST_SENT: the wrestler's heal request to the faction, kept on the wrestler
        /// (HealRequest) until it is healed and posted to the faction's chat (kept in its
        /// history); one open request a wrestler, HealRequestSlotCount (db_MiscParams) a player;
        /// no data.
        /// </summary>
        private static void SendHealRequest(CallContext ctx)
        {
            JsonObject wrestler = Game.Wrestler(ctx.Player, ctx.Str("wrestler_id"));
            if (wrestler == null)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            if (wrestler["HealRequest"] != null || ctx.Player.Wrestlers.FindAll(w => w["HealRequest"] != null).Count >= Blueprints.MiscInt("HealRequestSlotCount", 3))
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            wrestler["HealRequest"] = new JsonObject
            {
                ["uniqueId"] = ctx.Str("unique_id"),
                ["timeSubmission"] = long.TryParse(ctx.Str("time_submission"), out long submitted) ? submitted : CallContext.Now,
                ["timeOfRecovery"] = long.TryParse(ctx.Str("time_of_recovery"), out long recovery) ? recovery : 0,
                ["progressCurrent"] = 0,
                ["progressMax"] = Math.Max(1, HealthPackRemoveInjuryCost),
            };
            if (ctx.Player.AllianceId != null)
            {
                PubNubHub.Publish(ctx.Player.AllianceId, HealRequestEntry(ctx.Player, wrestler, "AllianceHelp"), true);
            }
            ctx.Reply();
        }

        /// <summary>
        /// The wrestler's heal request as the faction's chat reads it (AllianceHelpChat,
        /// AllianceHelpUpdate): { Type, UserId, playerName, wrestlerId, timeSubmission,
        /// progressCurrent, progressMax, timeExpire }; it expires when the injury ends.
        /// </summary>
        private static JsonObject HealRequestEntry(Player player, JsonObject wrestler, string type)
        {
            JsonObject request = (JsonObject)wrestler["HealRequest"];
            return new JsonObject
            {
                ["Type"] = type,
                ["UserId"] = player.Id,
                ["playerName"] = player.MultiplayerName,
                ["wrestlerId"] = Blueprints.Str(wrestler, "ID"),
                ["timeSubmission"] = request["timeSubmission"].DeepClone(),
                ["progressCurrent"] = request["progressCurrent"].DeepClone(),
                ["progressMax"] = request["progressMax"].DeepClone(),
                ["timeExpire"] = request["timeOfRecovery"].DeepClone(),
            };
        }

        /// <summary>
        /// ACCEPT_HEAL_SENT: a member helps another member of its faction with the heal request of
        /// the wrestler (player_id, wrestler_id) for one of its pips (INSUFFICIENTFUNDS when none
        /// is left, HELPJOBNOTFOUND when no such request is open or its wrestler is no longer
        /// injured). A help counts one toward the request's progressMax; the last one lifts the
        /// injury as HealthPackRemoveInjuryCost packs do, which ends the request. The faction's
        /// chat gets the progress (AllianceHelpUpdate, kept in its history), the requester
        /// GET_ACCEPT_HEAL with it and the wrestler's health (which the client applies to an
        /// injured wrestler), and the reply the helper's pips (GET_PIP_COUNT).
        /// </summary>
        private static void AcceptHealRequest(CallContext ctx)
        {
            long now = CallContext.Now;
            Player requester = PlayerStore.ById(ctx.Str("player_id"));
            JsonObject wrestler = requester == null ? null : Game.Wrestler(requester, ctx.Str("wrestler_id"));
            JsonObject request = wrestler == null ? null : wrestler["HealRequest"] as JsonObject;
            if (request == null || requester.AllianceId == null || requester.AllianceId != ctx.Player.AllianceId || CurrentHp(wrestler, now) > 0)
            {
                ctx.Fail(ERROR_HELP_JOB_NOT_FOUND);
                return;
            }
            if (!SpendPip(ctx.Player, now))
            {
                ctx.Fail(ERROR_INSUFFICIENT_FUNDS);
                return;
            }
            request["progressCurrent"] = Blueprints.Int(request, "progressCurrent") + 1;
            JsonObject update = HealRequestEntry(requester, wrestler, "AllianceHelpUpdate");
            update["helperPlayerId"] = ctx.Player.Id;
            JsonObject health = Blueprints.Int(request, "progressCurrent") >= Blueprints.Int(request, "progressMax", 1)
                ? HealPacks(wrestler, HealthPackRemoveInjuryCost, now)
                : new JsonObject();
            PubNubHub.Publish(requester.AllianceId, update, true);
            Push("player_" + requester.Id, MessageType.GET_ACCEPT_HEAL, update, health);
            ctx.Add(MessageType.GET_PIP_COUNT, 0, PipCount(ctx.Player, now));
            ctx.Reply();
        }

        /// <summary>
        /// GET_HEAL_REQUEST_DATA: the player's open heal requests, [ { wrestlerId, uniqueId,
        /// timeSubmission, timeOfRecovery } ].
        /// </summary>
        private static void GetHealRequestData(CallContext ctx)
        {
            JsonArray requests = new JsonArray();
            foreach (JsonObject wrestler in ctx.Player.Wrestlers)
            {
                JsonObject request = wrestler["HealRequest"] as JsonObject;
                if (request != null)
                {
                    JsonObject entry = (JsonObject)request.DeepClone();
                    entry["wrestlerId"] = Blueprints.Str(wrestler, "ID");
                    requests.Add(entry);
                }
            }
            ctx.Reply(requests);
        }

        /// <summary>
        /// GET_PIP_COUNT: [ count, max, rate ] of the player's help pips (PipCount).
        /// </summary>
        private static void GetPIPCount(CallContext ctx)
        {
            ctx.Reply(PipCount(ctx.Player, CallContext.Now));
        }

        /// <summary>
        /// [ count, max, rate ] of the player's help pips now: a help sent to a faction member's
        /// heal request takes one and one comes back every rate minutes, up to max. No value names
        /// them, so max and rate are those the client falls back to (5, 240).
        /// </summary>
        private static JsonArray PipCount(Player player, long now)
        {
            return new JsonArray { Pips(player, now), PIP_MAX, PIP_RATE_MINUTES };
        }

        private static int Pips(Player player, long now)
        {
            if (player.PipCount >= PIP_MAX)
            {
                return PIP_MAX;
            }
            return (int)Math.Min(PIP_MAX, player.PipCount + Math.Max(0, now - player.PipCountedFrom) / (PIP_RATE_MINUTES * 60));
        }

        /// <summary>
        /// Takes one of the player's pips; false when none is left. The next pip counts from the
        /// last one that came back, or from now when all were held.
        /// </summary>
        private static bool SpendPip(Player player, long now)
        {
            int pips = Pips(player, now);
            if (pips <= 0)
            {
                return false;
            }
            player.PipCountedFrom = pips >= PIP_MAX ? now : player.PipCountedFrom + (pips - player.PipCount) * PIP_RATE_MINUTES * 60L;
            player.PipCount = pips - 1;
            return true;
        }

        private static int HealthPackHealAmount
        {
            get { return Math.Max(1, Blueprints.MiscInt("HealthPackHealAmount", 100)); }
        }

        private static int HealthPackRemoveInjuryCost
        {
            get { return Blueprints.MiscInt("HealthPackRemoveInjuryCost", 1); }
        }

        /// <summary>
        /// The client's HealingManager.GetTotalNumHealthPacksRequiredForFullHP: none at full HP,
        /// else ceil(missing / HealthPackHealAmount), and at 0 HP HealthPackRemoveInjuryCost plus
        /// ceil((max + 1) / HealthPackHealAmount).
        /// </summary>
        private static int FullHealPacks(JsonObject wrestler, long now)
        {
            int max = HpBase(wrestler);
            int current = CurrentHp(wrestler, now);
            if (current >= max)
            {
                return 0;
            }
            int missing = max - current;
            int packs = 0;
            if (current == 0)
            {
                packs = HealthPackRemoveInjuryCost;
                missing++;
            }
            return packs + (missing + HealthPackHealAmount - 1) / HealthPackHealAmount;
        }

        /// <summary>
        /// Heals the wrestler with the packs by the rule FullHealPacks counts by: at 0 HP the
        /// first HealthPackRemoveInjuryCost packs lift the injury and each further pack heals
        /// HealthPackHealAmount from -1 (at least 1 HP, as the client's own injury recovery
        /// gives), otherwise each pack heals HealthPackHealAmount; the heal ends the wrestler's
        /// heal request. Returns its health.
        /// </summary>
        private static JsonObject HealPacks(JsonObject wrestler, int packs, long now)
        {
            int current = CurrentHp(wrestler, now);
            int hp = current == 0
                ? Math.Max(1, (packs - HealthPackRemoveInjuryCost) * HealthPackHealAmount - 1)
                : current + packs * HealthPackHealAmount;
            wrestler.Remove("HealRequest");
            return SetHp(wrestler, Math.Min(hp, HpBase(wrestler)), now);
        }

        /// <summary>
        /// The client's WrestlerItem.HP_BASE: db_Wrestler b0 + (b1 - b0) * growth at the level its
        /// Xp reaches in db_JaegerLevels, capped as JaegerLevelDataManager.GetLevelCap caps it (at a7,
        /// the table and its owner's rank level, not below JaegerLevelGraceProgressionCap),
        /// growth = e + (p - e) * b14 with p the level's share of a7 and e = 2^p - 1. Persistent
        /// boosts (gear, trainers) are not counted.
        /// </summary>
        private static int HpBase(JsonObject wrestler)
        {
            JsonObject row = Blueprints.Row("Wrestler", "ID", Blueprints.Str(wrestler, "ID"));
            int maxLevel = Blueprints.Int(row, "a7", 2);
            int level = Level(wrestler);
            float pct = (float)(level - 1) / (float)(maxLevel - 1);
            float exp = (float)(Math.Pow(2, pct) - 1);
            float growth = exp + (pct - exp) * Blueprints.Float(row, "b14");
            int minHp = Blueprints.Int(row, "b0");
            return minHp + (int)((Blueprints.Int(row, "b1") - minHp) * growth);
        }

        /// <summary>
        /// The level the wrestler's Xp reaches in db_JaegerLevels, capped at db_Wrestler a7, the
        /// table and the owner's rank (at least JaegerLevelGraceProgressionCap), as the client caps it.
        /// </summary>
        private static int Level(JsonObject wrestler)
        {
            List<JsonObject> levels = Blueprints.Table("JaegerLevels");
            int maxLevel = Blueprints.Int(Blueprints.Row("Wrestler", "ID", Blueprints.Str(wrestler, "ID")), "a7", 2);
            int cap = Math.Min(maxLevel, levels.Count);
            foreach (Player owner in PlayerStore.All)
            {
                if (owner.Wrestlers.Contains(wrestler))
                {
                    cap = Math.Max(Blueprints.MiscInt("JaegerLevelGraceProgressionCap", 1), Math.Min(cap, Rank(owner.RankXP)));
                }
            }
            int xp = Blueprints.Int(wrestler, "Xp");
            int level = 1;
            int total = 0;
            for (int i = 0; i < levels.Count && level < cap; i++)
            {
                total += Blueprints.Int(levels[i], "xp");
                if (xp < total)
                {
                    break;
                }
                level++;
            }
            return level;
        }

        /// <summary>
        /// The client's regeneration: db_Wrestler e4 HP a second (times HP_BASE / b1 with
        /// HPRecoveryScalingWithHP), none on a fight card or in a faction feud.
        /// </summary>
        private static float HpRegenRate(JsonObject wrestler)
        {
            if (Blueprints.Bool(wrestler, "InFightCard") || Blueprints.Bool(wrestler, "InFactionFeud"))
            {
                return 0f;
            }
            JsonObject row = Blueprints.Row("Wrestler", "ID", Blueprints.Str(wrestler, "ID"));
            float rate = Blueprints.Float(row, "e4");
            if (Blueprints.MiscString("HPRecoveryScalingWithHP", "false").ToLowerInvariant() == "true" && Blueprints.Int(row, "b1") != 0)
            {
                rate *= (float)HpBase(wrestler) / Blueprints.Int(row, "b1");
            }
            return rate;
        }

        /// <summary>
        /// The wrestler's HP now (HP_BASE scale), as the client's GetCurrentHP works it out from
        /// CurrentHP, HPUpdatedTime and HPInjuredTime: 0 while injured (InjuryMinutes of
        /// db_MiscParams by rarity), then at least 1 HP plus what regenerates after; full when
        /// HPUpdatedTime is 0; else CurrentHP plus regeneration since HPUpdatedTime.
        /// </summary>
        private static int CurrentHp(JsonObject wrestler, long now)
        {
            int max = HpBase(wrestler);
            long injured;
            long.TryParse(Blueprints.Str(wrestler, "HPInjuredTime"), out injured);
            if (injured != 0)
            {
                JsonArray minutes = Blueprints.MiscParam("InjuryMinutes") as JsonArray;
                int rarity = Blueprints.Int(Blueprints.Row("Wrestler", "ID", Blueprints.Str(wrestler, "ID")), "a0", 1);
                float injuryMinutes = minutes == null || minutes.Count == 0 ? 0f : float.Parse(Blueprints.ToText(minutes[Math.Clamp(rarity - 1, 0, minutes.Count - 1)]), System.Globalization.CultureInfo.InvariantCulture);
                long recovery = injured + (int)(injuryMinutes * 60);
                if (now < recovery)
                {
                    return 0;
                }
                return Math.Min(max, Math.Max(1, (int)((now - recovery) * HpRegenRate(wrestler))));
            }
            long updated;
            long.TryParse(Blueprints.Str(wrestler, "HPUpdatedTime"), out updated);
            if (updated == 0)
            {
                return max;
            }
            return Math.Min(max, Blueprints.Int(wrestler, "CurrentHP") + (int)(Math.Max(0, now - updated) * HpRegenRate(wrestler)));
        }

        /// <summary>
        /// Keeps the wrestler's HP as the client's SetCurrentHP does: 0 or less injures it now,
        /// full clears both times, anything between regenerates from now. Returns { ID, CurrentHP,
        /// HPUpdatedTime, HPInjuredTime }, the keys the client's UpdateWrestler reads.
        /// </summary>
        private static JsonObject SetHp(JsonObject wrestler, int hp, long now)
        {
            hp = Math.Max(0, hp);
            bool full = hp >= HpBase(wrestler);
            wrestler["CurrentHP"] = hp;
            wrestler["HPUpdatedTime"] = full ? 0 : now;
            wrestler["HPInjuredTime"] = hp == 0 ? now : 0;
            return new JsonObject
            {
                ["ID"] = Blueprints.Str(wrestler, "ID"),
                ["CurrentHP"] = hp,
                ["HPUpdatedTime"] = wrestler["HPUpdatedTime"].DeepClone(),
                ["HPInjuredTime"] = wrestler["HPInjuredTime"].DeepClone(),
            };
        }

        /// <summary>
        /// Takes the damage (HP_BASE scale, as the client's END_MATCH reports it) off the
        /// wrestler's HP now; none leaves it untouched.
        /// </summary>
        private static void Damage(JsonObject wrestler, int damage, long now)
        {
            if (damage > 0)
            {
                SetHp(wrestler, CurrentHp(wrestler, now) - damage, now);
            }
        }

        /// <summary>
        /// UPGRADE_MOVE: the move goes up one level for the db_AbilityUpgradeCosts row of its
        /// pattern and level (UpgradeCost and RequireTokens); data { character_id, ability_id }.
        /// </summary>
        private static void CharacterUpgradeAbility(CallContext ctx)
        {
            string wrestlerId = ctx.Str("wrestler_id");
            string abilityId = ctx.Str("ability_id");
            JsonObject wrestler = Game.Wrestler(ctx.Player, wrestlerId);
            JsonObject move = null;
            foreach (string list in new[] { "InnateCards", "LearnedCards" })
            {
                JsonArray cards = wrestler == null ? null : wrestler[list] as JsonArray;
                if (cards == null)
                {
                    continue;
                }
                foreach (JsonNode card in cards)
                {
                    if (card is JsonObject && Blueprints.Str((JsonObject)card, "ID") == abilityId)
                    {
                        move = (JsonObject)card;
                    }
                }
            }
            JsonObject ability = Blueprints.Row("Abilities", "AbilityID", abilityId);
            int level = Blueprints.Int(move, "Level", 1);
            if (move == null || level >= Blueprints.Int(ability, "MaxLevel", int.MaxValue))
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            JsonObject cost = null;
            foreach (JsonObject row in Blueprints.Table("AbilityUpgradeCosts"))
            {
                if (Blueprints.Str(row, "Pattern") == Blueprints.Str(ability, "Pattern") && Blueprints.Int(row, "Level") == level)
                {
                    cost = row;
                }
            }
            List<KeyValuePair<string, int>> costs = Blueprints.ParseItems(Blueprints.Str(cost, "UpgradeCost"));
            costs.AddRange(Blueprints.ParseItems(Blueprints.Str(cost, "RequireTokens")));
            if (!Game.Spend(ctx, costs))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            move["Level"] = level + 1;
            ctx.AddInventoryUpdate();
            ctx.Reply(new JsonObject { ["character_id"] = wrestlerId, ["ability_id"] = abilityId });
        }

        /// <summary>
        /// LEVEL_UP_WRESTLER: the XP currencies spent (db_JaegerXPCurrencyValues xp each) are added
        /// to the wrestler's Xp, whose level the client reads from db_JaegerLevels; data { ID, Xp }.
        /// </summary>
        private static void LevelUpWrestler(CallContext ctx)
        {
            JsonObject wrestler = Game.Wrestler(ctx.Player, ctx.Str("wrestler_id"));
            JsonObject items = ctx.Args["xp_items"] as JsonObject;
            if (wrestler == null || items == null)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            List<KeyValuePair<string, int>> costs = new List<KeyValuePair<string, int>>();
            int xp = 0;
            foreach (KeyValuePair<string, JsonNode> item in items)
            {
                JsonObject value = Blueprints.Row("JaegerXPCurrencyValues", "cid", item.Key);
                int amount = Blueprints.ParseInt(item.Value == null ? null : Blueprints.ToText(item.Value), 0);
                if (value == null || amount < 0)
                {
                    ctx.Fail(CallContext.ERROR_NOT_FOUND);
                    return;
                }
                costs.Add(new KeyValuePair<string, int>(item.Key, amount));
                xp += Blueprints.Int(value, "xp") * amount;
            }
            if (!Game.Spend(ctx, costs))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            int total = Blueprints.Int(wrestler, "Xp") + xp;
            wrestler["Xp"] = total;
            ctx.AddInventoryUpdate();
            ctx.Reply(new JsonObject { ["ID"] = Blueprints.Str(wrestler, "ID"), ["Xp"] = total });
        }

        /// <summary>
        /// ASSIGN_MOVES: the wrestler's loadout; data { ID, Loadout }.
        /// </summary>
        private static void WrestlerAssignActiveMoves(CallContext ctx)
        {
            JsonObject wrestler = Game.Wrestler(ctx.Player, ctx.Str("wrestler_id"));
            if (wrestler == null)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            JsonArray loadout = new JsonArray();
            foreach (string id in ctx.List("ability_ids"))
            {
                loadout.Add(id);
            }
            wrestler["Loadout"] = loadout;
            ctx.Reply(new JsonObject { ["ID"] = Blueprints.Str(wrestler, "ID"), ["Loadout"] = loadout.DeepClone() });
        }

        /// <summary>
        /// UPDATE_TRAINERS: each trainee's trainers (TrainerIDs, TrainerSlotsMax long, owned
        /// wrestlers). A trainer taken off a trainee breaks its contract for its db_Wrestler a9
        /// cost; each wrestler's TrainingID is the trainee it trains. Data is the list of wrestlers
        /// whose trainers or trainee changed, { ID, TrainerIDs, TrainingID }.
        /// </summary>
        private static void UpdateTrainers(CallContext ctx)
        {
            JsonObject trainers = ctx.Args["trainers"] as JsonObject;
            int slots = Blueprints.MiscInt("TrainerSlotsMax", 3);
            Dictionary<JsonObject, JsonArray> lists = new Dictionary<JsonObject, JsonArray>();
            List<KeyValuePair<string, int>> costs = new List<KeyValuePair<string, int>>();
            foreach (KeyValuePair<string, JsonNode> pair in trainers ?? new JsonObject())
            {
                JsonObject trainee = Game.Wrestler(ctx.Player, pair.Key);
                JsonArray given = pair.Value as JsonArray;
                if (trainee == null || given == null)
                {
                    ctx.Fail(CallContext.ERROR_NOT_FOUND);
                    return;
                }
                JsonArray ids = new JsonArray();
                for (int i = 0; i < slots; i++)
                {
                    string id = i < given.Count && given[i] != null ? Blueprints.ToText(given[i]) : string.Empty;
                    if (id.Length > 0 && (id == pair.Key || Game.Wrestler(ctx.Player, id) == null))
                    {
                        ctx.Fail(CallContext.ERROR_NOT_FOUND);
                        return;
                    }
                    ids.Add(id);
                }
                foreach (string old in Ids(trainee["TrainerIDs"] as JsonArray))
                {
                    if (old.Length > 0 && !Ids(ids).Contains(old))
                    {
                        costs.AddRange(Blueprints.ParseItems(Blueprints.Str(Blueprints.Row("Wrestler", "ID", old), "a9")));
                    }
                }
                lists[trainee] = ids;
            }
            if (!Game.Spend(ctx, costs))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            foreach (KeyValuePair<JsonObject, JsonArray> list in lists)
            {
                list.Key["TrainerIDs"] = list.Value;
            }
            JsonArray updated = new JsonArray();
            foreach (JsonObject wrestler in ctx.Player.Wrestlers)
            {
                string id = Blueprints.Str(wrestler, "ID");
                JsonObject trainee = ctx.Player.Wrestlers.Find(w => Ids(w["TrainerIDs"] as JsonArray).Contains(id));
                string training = trainee == null ? string.Empty : Blueprints.Str(trainee, "ID");
                if (lists.ContainsKey(wrestler) || training != Blueprints.Str(wrestler, "TrainingID"))
                {
                    wrestler["TrainingID"] = training;
                    JsonArray ids = wrestler["TrainerIDs"] as JsonArray;
                    updated.Add(new JsonObject { ["ID"] = id, ["TrainerIDs"] = ids == null ? new JsonArray() : ids.DeepClone(), ["TrainingID"] = training });
                }
            }
            ctx.AddInventoryUpdate();
            ctx.Reply(updated);
        }

        private static List<string> Ids(JsonArray ids)
        {
            List<string> list = new List<string>();
            foreach (JsonNode id in ids ?? new JsonArray())
            {
                list.Add(id == null ? string.Empty : Blueprints.ToText(id));
            }
            return list;
        }

        /// <summary>
        /// The db_JaegerGear row of the wrestler's SS group at its gear level.
        /// </summary>
        private static JsonObject GearRow(JsonObject wrestler)
        {
            string group = Blueprints.Str(Blueprints.Row("Wrestler", "ID", Blueprints.Str(wrestler, "ID")), "e8");
            int level = Blueprints.Int(wrestler, "GearLevel", 1);
            foreach (JsonObject row in Blueprints.Table("JaegerGear"))
            {
                if (Blueprints.Str(row, "gid") == group && Blueprints.Int(row, "a0") == level)
                {
                    return row;
                }
            }
            return null;
        }

        /// <summary>
        /// GEAR_EQUIP: the slot's gear item (db_JaegerGear b{slot}) goes into the slot; data
        /// { ID, Slot }.
        /// </summary>
        private static void EquipGear(CallContext ctx)
        {
            JsonObject wrestler = Game.Wrestler(ctx.Player, ctx.Str("wrestler_id"));
            int slot = ctx.Int("slot_index", -1);
            JsonObject gear = GearRow(wrestler);
            JsonArray slots = wrestler == null ? null : wrestler["GearSlots"] as JsonArray;
            if (gear == null || slots == null || slot < 0 || slot >= slots.Count || Blueprints.Str(gear, "b" + slot).Length == 0)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            if (!Game.Spend(ctx, Blueprints.ParseItems(Blueprints.Str(gear, "b" + slot))))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            slots[slot] = true;
            ctx.AddInventoryUpdate();
            ctx.Reply(new JsonObject { ["ID"] = Blueprints.Str(wrestler, "ID"), ["Slot"] = slot });
        }

        /// <summary>
        /// GEAR_LEVEL_UPGRADE: with every gear slot of the level filled, its cost raises the gear
        /// level and empties the slots; data { ID, GearLevel } (the client adds the empty slots).
        /// </summary>
        private static void GearLevelUpgrade(CallContext ctx)
        {
            JsonObject wrestler = Game.Wrestler(ctx.Player, ctx.Str("wrestler_id"));
            JsonObject gear = GearRow(wrestler);
            JsonArray slots = wrestler == null ? null : wrestler["GearSlots"] as JsonArray;
            if (gear == null || slots == null)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            for (int i = 0; i < slots.Count; i++)
            {
                if (Blueprints.Str(gear, "b" + i).Length > 0 && !(slots[i] != null && slots[i].GetValue<bool>()))
                {
                    ctx.Fail(CallContext.ERROR_FAILED);
                    return;
                }
            }
            if (!Game.Spend(ctx, Blueprints.ParseItems(Blueprints.Str(gear, "cost"))))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            int level = Blueprints.Int(wrestler, "GearLevel", 1) + 1;
            wrestler["GearLevel"] = level;
            for (int i = 0; i < slots.Count; i++)
            {
                slots[i] = false;
            }
            ctx.AddInventoryUpdate();
            ctx.Reply(new JsonObject { ["ID"] = Blueprints.Str(wrestler, "ID"), ["GearLevel"] = level });
        }

        /// <summary>
        /// SET_SKIN: the wrestler wears the skin, one of its SS group's (db_Skins) that it owns
        /// (SkinsOwned, or held as an item as a skin of a group not owned yet is granted); none is the default skin.
        /// No data.
        /// </summary>
        private static void SetSkin(CallContext ctx)
        {
            JsonObject wrestler = Game.Wrestler(ctx.Player, ctx.Str("wrestler_id"));
            string skinId = ctx.Str("skin_id");
            if (wrestler == null)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            if (skinId.Length > 0)
            {
                JsonObject skin = Blueprints.Row("Skins", "SkinID", skinId);
                string group = Blueprints.Str(Blueprints.Row("Wrestler", "ID", Blueprints.Str(wrestler, "ID")), "e8");
                if (skin == null || Blueprints.Str(skin, "SSGroupID") != group)
                {
                    ctx.Fail(CallContext.ERROR_NOT_FOUND);
                    return;
                }
                if (!Ids(wrestler["SkinsOwned"] as JsonArray).Contains(skinId) && Game.Amount(ctx.Player, skinId) <= 0)
                {
                    ctx.Fail(CallContext.ERROR_FAILED);
                    return;
                }
            }
            wrestler["SkinID"] = skinId;
            ctx.Reply();
        }

        /// <summary>
        /// CURRENCY_CRAFT: the db_Recipes recipe's "in" becomes its "out"; the reply carries the
        /// inventory update first.
        /// </summary>
        private static void CurrencyCraft(CallContext ctx)
        {
            JsonObject recipe = Blueprints.Row("Recipes", "ID", ctx.Str("recipe_id"));
            if (recipe == null)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            if (!Game.Spend(ctx, Blueprints.ParseItems(Blueprints.Str(recipe, "in"))))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            foreach (KeyValuePair<string, int> item in Blueprints.ParseItems(Blueprints.Str(recipe, "out")))
            {
                Game.Grant(ctx, item.Key, item.Value);
            }
            ctx.AddInventoryUpdate();
            ctx.Reply();
        }

        /// <summary>
        /// CONVERT_CURRENCY: a db_StoreData conversion package (CurrencyCountFrom of
        /// Convert_Currency_From to CurrencyCountTo of Convert_Currency_To); an override_to_amount
        /// of Convert_Currency_To costs it x CurrencyCountFrom / CurrencyCountTo, truncated, as the
        /// client counts it (HealingManager.GetHCAmountRequiredForFullHP); data [ [ ], package ].
        /// </summary>
        private static void ConvertCurrency(CallContext ctx)
        {
            string packageId = ctx.Str("package_id");
            JsonObject package = Blueprints.Row("StoreData", "PackageID", packageId);
            if (package == null || !Blueprints.Bool(package, "Conversion"))
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            int from = Blueprints.Int(package, "CurrencyCountFrom");
            int to = Blueprints.Int(package, "CurrencyCountTo");
            int amount = ctx.Int("override_to_amount");
            if (!Game.Spend(ctx, Blueprints.Str(package, "Convert_Currency_From"), amount > 0 ? (int)((float)amount * (float)from / (float)to) : from))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            Game.Grant(ctx, Blueprints.Str(package, "Convert_Currency_To"), amount > 0 ? amount : to);
            ctx.AddInventoryUpdate();
            ctx.Reply(new JsonArray(), packageId);
        }
    }
}
