// Stand-in for the game's server: the player's own calls and the reads of the login load.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Calls
    {
        /// <summary>
        /// Error code of CheckAndSetUniquePlayerName when another player has the name.
        /// </summary>
        public const int ERROR_NAME_TAKEN = -36;

        /// <summary>
        /// SERVER_MESSAGE: keeps the client's own save, which the next login returns.
        /// </summary>
        private static void SetClientData(CallContext ctx)
        {
            ctx.Player.ClientData = ctx.Str("client_data", null);
            ctx.Reply();
        }

        /// <summary>
        /// UNIQUE_PLAYERNAME_CHECK: data is the name (the alternate name on failure).
        /// </summary>
        private static void CheckAndSetUniquePlayerName(CallContext ctx)
        {
            string name = ctx.Str("name");
            foreach (Player other in PlayerStore.All)
            {
                if (other != ctx.Player && string.Equals(other.MultiplayerName, name, StringComparison.OrdinalIgnoreCase))
                {
                    ctx.Add(ctx.Type, ERROR_NAME_TAKEN, name);
                    return;
                }
            }
            ctx.Player.MultiplayerName = name;
            ctx.Reply(name);
        }

        /// <summary>
        /// RESET_USER, sent at the tutorial's end and by the tutorial skip: the account keeps its
        /// save, wrestlers, progress and match, and takes the balances and level the client sets
        /// for the tutorial's end (ConnectScreenController.StartSkipAllTutorial): SoftCurrency 3000,
        /// HardCurrency 200, and FtueCharacter2 at the Xp of level 7 (db_JaegerLevels) with full HP.
        /// </summary>
        private static void ResetUserFromTutorial(CallContext ctx)
        {
            Player player = ctx.Player;
            player.Currencies["SoftCurrency"] = 3000;
            player.Currencies["HardCurrency"] = 200;
            JsonObject wrestler = Game.Wrestler(player, Blueprints.MiscString("FtueCharacter2", string.Empty));
            if (wrestler != null)
            {
                List<JsonObject> levels = Blueprints.Table("JaegerLevels");
                int xp = 0;
                for (int i = 0; i < 6 && i < levels.Count; i++)
                {
                    xp += Blueprints.Int(levels[i], "xp");
                }
                wrestler["Xp"] = xp;
                SetHp(wrestler, HpBase(wrestler), CallContext.Now);
            }
            ctx.Reply();
        }

        private static void GetXP(CallContext ctx)
        {
            ctx.Reply(ctx.Player.RankXP);
        }

        /// <summary>
        /// GET_NOTIFICATIONS: { ts, user_notifies, broadcasts }, those newer than notify_ts and
        /// those of its second not sent yet (made after the fetch that returned that ts).
        /// </summary>
        private static void GetNotifications(CallContext ctx)
        {
            long since = ctx.Int("notify_ts");
            JsonArray userNotifies = new JsonArray();
            foreach (JsonObject notify in ctx.Player.Notifications)
            {
                if (Blueprints.Int(notify, "ts") > since || (Blueprints.Int(notify, "ts") == since && !Blueprints.Bool(notify, "sent")))
                {
                    notify["sent"] = true;
                    userNotifies.Add(notify.DeepClone());
                }
            }
            ctx.Reply(new JsonObject
            {
                ["ts"] = CallContext.Now,
                ["user_notifies"] = userNotifies,
                ["broadcasts"] = new JsonArray(),
            });
        }

        private static void AcknowledgeNotifications(CallContext ctx)
        {
            List<string> ids = ctx.List("notify_ids");
            ctx.Player.Notifications.RemoveAll(n => ids.Contains(Blueprints.Str(n, "id")));
            ctx.Reply();
        }

        private static void UpdateLastOnline(CallContext ctx)
        {
            ctx.Reply();
        }

        /// <summary>
        /// Counts the regeneration of the timed currencies of db_Currency (RegenValue minutes a
        /// unit, up to Max) up to now.
        /// </summary>
        private static void Regenerate(Player player)
        {
            long now = CallContext.Now;
            foreach (JsonObject row in Blueprints.Table("Currency"))
            {
                string id = Blueprints.Str(row, "CurrencyID");
                int minutes = Blueprints.Int(row, "RegenValue");
                int max = Blueprints.Int(row, "Max");
                if (Blueprints.Str(row, "RegenType") != "Timed" || minutes <= 0 || max <= 0)
                {
                    continue;
                }
                long since;
                if (!player.RegenTimers.TryGetValue(id, out since))
                {
                    since = now;
                }
                int amount = Game.Amount(player, id);
                if (amount >= max)
                {
                    player.RegenTimers[id] = now;
                    continue;
                }
                long units = (now - since) / (minutes * 60L);
                if (units > 0)
                {
                    player.Currencies[id] = (int)Math.Min(max, amount + units);
                    since = player.Currencies[id] >= max ? now : since + units * minutes * 60L;
                }
                player.RegenTimers[id] = since;
            }
        }

        /// <summary>
        /// GET_ALL_CURRENCY: the JSON text of { currency: amount }.
        /// </summary>
        private static void GetAllCurrency(CallContext ctx)
        {
            Regenerate(ctx.Player);
            JsonObject currencies = new JsonObject();
            foreach (KeyValuePair<string, int> pair in ctx.Player.Currencies)
            {
                currencies[pair.Key] = pair.Value;
            }
            ctx.Reply(currencies.ToJsonString());
        }

        /// <summary>
        /// GET_CURRENCY: [name, amount, name, amount, ...] of currency_names.
        /// </summary>
        private static void GetCurrency(CallContext ctx)
        {
            Regenerate(ctx.Player);
            JsonArray pairs = new JsonArray();
            foreach (string name in ctx.List("currency_names"))
            {
                pairs.Add(name);
                pairs.Add(Game.Amount(ctx.Player, name));
            }
            ctx.Reply(pairs);
        }

        /// <summary>
        /// GET_ALL_CURRENCY_REGEN_TIMERS: { currency: Unix time its regeneration counts from }.
        /// </summary>
        private static void GetAllCurrencyRegenerationTimers(CallContext ctx)
        {
            Regenerate(ctx.Player);
            JsonObject timers = new JsonObject();
            foreach (KeyValuePair<string, long> pair in ctx.Player.RegenTimers)
            {
                timers[pair.Key] = pair.Value;
            }
            ctx.Reply(timers);
        }

        private static void GetCurrencyRegenerationTimers(CallContext ctx)
        {
            Regenerate(ctx.Player);
            JsonArray pairs = new JsonArray();
            foreach (string name in ctx.List("currency_names"))
            {
                long since;
                pairs.Add(name);
                pairs.Add(ctx.Player.RegenTimers.TryGetValue(name, out since) ? since : 0);
            }
            ctx.Reply(pairs);
        }

        /// <summary>
        /// GET_ALL_POSTERS: the JSON text of { poster: count }.
        /// </summary>
        private static void GetAllPosters(CallContext ctx)
        {
            JsonObject posters = new JsonObject();
            foreach (KeyValuePair<string, int> pair in ctx.Player.Posters)
            {
                posters[pair.Key] = pair.Value;
            }
            ctx.Reply(posters.ToJsonString());
        }

        /// <summary>
        /// GET_ALL_TOKENS: the tokens are currencies here, so the message carries nothing.
        /// </summary>
        private static void GetAllTokens(CallContext ctx)
        {
            ctx.Reply();
        }

        /// <summary>
        /// GET_ALL_COLOR_TP: { } (the client reads the keys and keeps nothing).
        /// </summary>
        private static void GetAllColorTP(CallContext ctx)
        {
            ctx.Reply(new JsonObject());
        }

        /// <summary>
        /// GET_ALL_WRESTLERS: { "wrestler_data": JSON text of the wrestler list }.
        /// </summary>
        private static void GetWrestlers(CallContext ctx)
        {
            ctx.Reply(WrestlerData(ctx.Player));
        }

        private static JsonObject WrestlerData(Player player)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject wrestler in player.Wrestlers)
            {
                list.Add(wrestler.DeepClone());
            }
            return new JsonObject { ["wrestler_data"] = list.ToJsonString() };
        }

        /// <summary>
        /// GET_PVE_PROGRESS: { "books": ..., "last_active_quest": [quest] }.
        /// </summary>
        private static void GetPVEProgress(CallContext ctx)
        {
            ctx.Reply(PveProgress(ctx.Player));
        }

        private static JsonObject PveProgress(Player player)
        {
            JsonObject progress = (JsonObject)player.PveProgress.DeepClone();
            if (!string.IsNullOrEmpty(player.LastActiveQuest))
            {
                progress["last_active_quest"] = new JsonArray { player.LastActiveQuest };
            }
            return progress;
        }

        /// <summary>
        /// GET_PLAYER_PROFILE_BY_ID: JSON text of [ { id, name, elo, fame, talent, league_id,
        /// last_online } ]; error -1 for an unknown player.
        /// </summary>
        private static void GetPlayerProfileById(CallContext ctx)
        {
            Player player = PlayerStore.ById(ctx.Str("user_id"));
            if (player == null)
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            JsonObject profile = new JsonObject
            {
                ["id"] = player.Id,
                ["name"] = player.MultiplayerName,
                ["elo"] = player.PvpElo,
                ["fame"] = player.PvpFame,
                ["talent"] = player.PvpTotalTalent,
                ["league_id"] = string.Empty,
                ["last_online"] = player.SessionTime / 1000,
            };
            ctx.Reply(new JsonArray { profile }.ToJsonString());
        }
    }
}
