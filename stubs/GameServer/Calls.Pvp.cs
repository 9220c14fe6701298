// Stand-in for the game's server: PVP (tournaments, player data, opponents among the server's players, match results, battle log, revenge, leaderboards).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Calls
    {
        /// <summary>
        /// Elo points a PVP win adds (and a loss takes).
        /// </summary>
        private const int EloStep = 20;

        /// <summary>
        /// Seconds between two PVP matches.
        /// </summary>
        private const int MatchCooldownSeconds = 60;

        /// <summary>
        /// GET_TOURNAMENTS: the current rows of db_PVPSchedule.
        /// </summary>
        private static void GetTournaments(CallContext ctx)
        {
            JsonArray tournaments = new JsonArray();
            foreach (JsonObject row in Blueprints.Table("PVPSchedule"))
            {
                if (IsCurrent(row, "Start", "End"))
                {
                    tournaments.Add(row.DeepClone());
                }
            }
            ctx.Reply(tournaments);
        }

        private static void JoinTournament(CallContext ctx)
        {
            ctx.Player.PvpJoined = true;
            ctx.Reply();
        }

        /// <summary>
        /// GET_PVP: the player's standing (match_cooldown the cooldown's end, a Unix time in
        /// milliseconds); not found until the player has sent a defensive team (the client then
        /// sets up its PVP profile).
        /// </summary>
        private static void GetPVPData(CallContext ctx)
        {
            Player player = ctx.Player;
            if (string.IsNullOrEmpty(player.PvpDefensiveLoadout))
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            ctx.Reply(new JsonObject
            {
                ["player_name"] = player.MultiplayerName,
                ["league_id"] = League(player.PvpElo),
                ["battles"] = player.PvpBattles,
                ["atk_wins"] = player.PvpAttackWins,
                ["def_wins"] = 0,
                ["win_streak"] = player.PvpWinStreak,
                ["fame"] = player.PvpFame,
                ["last_milestone_fame"] = player.PvpLastMilestoneFame,
                ["elo"] = player.PvpElo,
                ["current_rank"] = Rank(player),
                ["match_cooldown"] = player.PvpCooldownUntil * 1000,
            });
        }

        /// <summary>
        /// The db_PVPLeaderboard league whose RankPointRangeStart..End holds the elo; empty when none does.
        /// </summary>
        private static string League(int elo)
        {
            foreach (JsonObject row in Blueprints.Table("PVPLeaderboard"))
            {
                if (elo >= Blueprints.Int(row, "RankPointRangeStart") && elo <= Blueprints.Int(row, "RankPointRangeEnd"))
                {
                    return Blueprints.Str(row, "ID");
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The player's place among the server's PVP players by elo (1 is first).
        /// </summary>
        private static int Rank(Player player)
        {
            int rank = 1;
            foreach (Player other in PlayerStore.All)
            {
                if (other != player && other.PvpJoined && other.PvpElo > player.PvpElo)
                {
                    rank++;
                }
            }
            return rank;
        }

        /// <summary>
        /// SET_PVP: the name, defensive team and talent others fight against.
        /// </summary>
        private static void SetPVPData(CallContext ctx)
        {
            ctx.Player.MultiplayerName = ctx.Str("player_name", ctx.Player.MultiplayerName);
            ctx.Player.PvpDefensiveLoadout = ctx.Str("defensive_loadout");
            ctx.Player.PvpTotalTalent = ctx.Int("total_talent");
            ctx.Player.PvpJoined = true;
            ctx.Reply();
        }

        /// <summary>
        /// An opponent as ParseOpponentData reads it: the player's defensive loadout (JSON text).
        /// </summary>
        private static JsonObject Opponent(Player me, Player other)
        {
            return new JsonObject
            {
                ["user_id"] = other.Id,
                ["player_name"] = other.MultiplayerName,
                ["talent"] = other.PvpTotalTalent,
                ["elo"] = other.PvpElo,
                ["league_id"] = League(other.PvpElo),
                ["elos_expected"] = new JsonObject { ["p1_win_delta"] = EloStep, ["p1_lose_delta"] = -EloStep },
                ["loadout"] = other.PvpDefensiveLoadout,
            };
        }

        /// <summary>
        /// REQUEST_OPPONENTS: { "opponents": [...] }, the server's other players with a defensive
        /// team (none when the player is alone).
        /// </summary>
        private static void RequestOpponents(CallContext ctx)
        {
            JsonArray opponents = new JsonArray();
            foreach (Player other in PlayerStore.All)
            {
                if (other != ctx.Player && !string.IsNullOrEmpty(other.PvpDefensiveLoadout))
                {
                    opponents.Add(Opponent(ctx.Player, other));
                }
            }
            ctx.Reply(new JsonObject { ["opponents"] = opponents });
        }

        /// <summary>
        /// MATCH_START: fights opponent_id when the cooldown is over; the match is remembered until
        /// EndMatch.
        /// </summary>
        private static void MatchStart(CallContext ctx)
        {
            Player opponent = PlayerStore.ById(ctx.Str("opponent_id"));
            if (opponent == null || opponent == ctx.Player)
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            if (ctx.Player.PvpCooldownUntil > CallContext.Now)
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            ctx.Player.OpenMatch = new JsonObject { ["match_type"] = "pvp", ["opponent_id"] = opponent.Id };
            ctx.Reply();
        }

        /// <summary>
        /// MATCH_REVENGE: the attacker of a battle log entry (revenge_id) as an opponent.
        /// </summary>
        private static void RequestRevenge(CallContext ctx)
        {
            string revengeId = ctx.Str("revenge_id");
            JsonObject entry = ctx.Player.BattleLog.Find(e => Blueprints.Str(e, "revenge_id") == revengeId && revengeId.Length > 0);
            Player opponent = entry == null ? null : PlayerStore.ById(Blueprints.Str(entry, "opponent_id"));
            if (opponent == null)
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            ctx.Player.OpenMatch = new JsonObject { ["match_type"] = "pvp", ["opponent_id"] = opponent.Id };
            ctx.Reply(Opponent(ctx.Player, opponent));
        }

        /// <summary>
        /// The result of the PVP match that EndMatch ends (ParseMatchResults): elo moves by EloStep,
        /// fame by the game's rules (PvpFame), a win grants db_PlayerRankEvents' PVPWin XP (as a PVE
        /// win its XP), a battle log entry goes to both sides, the cooldown starts; each fame
        /// milestone the fame passes is mailed (MailMilestones).
        /// </summary>
        private static JsonObject PvpResult(CallContext ctx, JsonObject openMatch, bool win)
        {
            Player player = ctx.Player;
            Player opponent = PlayerStore.ById(Blueprints.Str(openMatch, "opponent_id"));
            int delta = win ? EloStep : -EloStep;
            player.PvpBattles++;
            player.PvpAttackWins += win ? 1 : 0;
            player.PvpWinStreak = win ? player.PvpWinStreak + 1 : 0;
            player.PvpElo = Math.Max(0, player.PvpElo + delta);
            int fameDelta = PvpFame(ctx, win, player.PvpWinStreak);
            player.PvpFame += fameDelta;
            MailMilestones(player);
            int xp = win ? Blueprints.Int(Blueprints.Row("PlayerRankEvents", "Event", "PVPWin"), "PR_XP") : 0;
            GrantRankXP(ctx, xp);
            player.PvpCooldownUntil = CallContext.Now + MatchCooldownSeconds;
            int opponentElo = 0;
            if (opponent != null)
            {
                opponent.PvpElo = Math.Max(0, opponent.PvpElo - delta);
                opponentElo = opponent.PvpElo;
                string revengeId = Guid.NewGuid().ToString("N");
                player.BattleLog.Add(LogEntry(win, false, string.Empty, delta, opponent, player));
                opponent.BattleLog.Add(LogEntry(!win, true, revengeId, -delta, player, opponent));
            }
            return new JsonObject
            {
                ["win_streak"] = player.PvpWinStreak,
                ["fame"] = player.PvpFame,
                ["fame_delta"] = fameDelta,
                ["elo"] = player.PvpElo,
                ["elo_delta"] = delta,
                ["opponent_elo"] = opponentElo,
                ["opponent_elo_delta"] = -delta,
                ["xp"] = xp,
                ["win_streak_reset_time"] = 0,
            };
        }

        /// <summary>
        /// A PVP match's fame by db_MiscParams (the client's defaults where it holds none): a win
        /// PVPFameForVictory plus PVPFameBonusWinStreak for each win of the streak (up to
        /// db_PVPConfig's max_win_streak, as the results screen counts it), and its loot's
        /// PVPFamePoint (RewardManager.AddPVPBattleReward: PVPFameDropBonuses[i] for each loot
        /// drop the destroyed loot gems earned); a loss PVPFameForLostPerPin for each pin.
        /// </summary>
        private static int PvpFame(CallContext ctx, bool win, int winStreak)
        {
            if (!win)
            {
                return Blueprints.MiscInt("PVPFameForLostPerPin", 1) * ctx.Int("pins");
            }
            winStreak = Math.Min(winStreak, Blueprints.Int(Blueprints.Row("PVPConfig", "Key", "max_win_streak"), "Value", 5));
            int fame = Blueprints.MiscInt("PVPFameForVictory", 10) + Blueprints.MiscInt("PVPFameBonusWinStreak", 2) * winStreak;
            JsonArray bonuses = Blueprints.MiscParam("PVPFameDropBonuses") as JsonArray ?? new JsonArray();
            int drop = 0;
            foreach (string key in new[] { "OneLootDropReq", "TwoLootDropReq", "ThreeLootDropReq" })
            {
                int required = Blueprints.MiscInt(key, int.MaxValue);
                if (required > 0 && ctx.Int("destroyed_loot_gems") >= required && drop < bonuses.Count)
                {
                    fame += Blueprints.ParseInt(Blueprints.ToText(bonuses[drop++]), 0);
                }
            }
            return fame;
        }

        /// <summary>
        /// Mails the player the reward of each milestone of the current tournament's
        /// MilestoneRewardTable (db_PVPMilestoneReward: its row and the "^" rows after it) that the
        /// fame has reached since the last one: a "PVP" mail with its "rewards" { item: amount },
        /// and the MilestoneReward notification the milestone screens read in custom_data (tourney,
        /// fame_idx the milestone's place, fame_req, rewards "item:amount").
        /// </summary>
        private static void MailMilestones(Player player)
        {
            JsonObject tournament = Blueprints.Table("PVPSchedule").Find(t => IsCurrent(t, "Start", "End"));
            List<JsonObject> milestones = new List<JsonObject>();
            foreach (JsonObject row in Blueprints.Table("PVPMilestoneReward"))
            {
                string id = Blueprints.Str(row, "MilestoneID");
                if (tournament != null && (id == Blueprints.Str(tournament, "MilestoneRewardTable") || (id == "^" && milestones.Count > 0)))
                {
                    milestones.Add(row);
                }
                else if (milestones.Count > 0)
                {
                    break;
                }
            }
            for (int i = 0; i < milestones.Count; i++)
            {
                int required = Blueprints.Int(milestones[i], "FamePointRequired");
                if (required <= player.PvpLastMilestoneFame || required > player.PvpFame)
                {
                    continue;
                }
                player.PvpLastMilestoneFame = required;
                JsonObject rewards = new JsonObject();
                JsonArray listed = new JsonArray();
                for (int column = 1; column < 5; column++)
                {
                    foreach (KeyValuePair<string, int> item in Blueprints.ParseItems(Blueprints.Str(milestones[i], "MilestoneReward" + column)))
                    {
                        rewards[item.Key] = Blueprints.Int(rewards, item.Key) + item.Value;
                        listed.Add(item.Key + ":" + item.Value);
                    }
                }
                player.Mail.Add(new JsonObject
                {
                    ["id"] = Guid.NewGuid().ToString("N"),
                    ["category"] = "PVP",
                    ["subject"] = "!!PVP_REWARD_MILESTONE_V2",
                    ["ts"] = CallContext.Now,
                    ["read"] = false,
                    ["claimed"] = false,
                    ["has_reward"] = true,
                    ["rewards"] = rewards,
                    ["custom_data"] = new JsonObject
                    {
                        ["notify_id"] = "MilestoneReward",
                        ["tourney"] = Blueprints.Str(tournament, "TournamentID"),
                        ["fame_idx"] = i,
                        ["fame_req"] = required.ToString(),
                        ["rewards"] = listed,
                    },
                });
            }
        }

        private static JsonObject LogEntry(bool win, bool defender, string revengeId, int delta, Player opponent, Player owner)
        {
            return new JsonObject
            {
                ["win"] = win,
                ["timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                ["revenge_id"] = revengeId,
                ["elo_delta"] = delta,
                ["opponent_elo"] = opponent.PvpElo,
                ["defender"] = defender,
                ["current_elo"] = owner.PvpElo,
                ["my_league_id"] = League(owner.PvpElo),
                ["opponent_name"] = opponent.MultiplayerName,
                ["opponent_league_id"] = League(opponent.PvpElo),
                ["opponent_talent"] = opponent.PvpTotalTalent,
                ["opponent_id"] = opponent.Id,
                ["opponent_data"] = string.IsNullOrEmpty(opponent.PvpDefensiveLoadout) ? "[]" : opponent.PvpDefensiveLoadout,
            };
        }

        /// <summary>
        /// GET_BATTLE_LOG: the entries as JSON text, newest first.
        /// </summary>
        private static void GetBattleLog(CallContext ctx)
        {
            JsonArray log = new JsonArray();
            for (int i = ctx.Player.BattleLog.Count - 1; i >= 0; i--)
            {
                log.Add(ctx.Player.BattleLog[i].ToJsonString());
            }
            ctx.Reply(log);
        }

        /// <summary>
        /// CLEAR_PVP_COOLDOWN: ends the cooldown for PVP_ReplayCost of db_MiscParams (a bare amount
        /// is of SoftCurrency, as the client's ItemDataStrings reads it).
        /// </summary>
        private static void ClearPVPCooldown(CallContext ctx)
        {
            string cost = Blueprints.MiscString("PVP_ReplayCost", "1");
            if (!Game.Spend(ctx, Blueprints.ParseItems((int.TryParse(cost, out _) ? "SoftCurrency:" : string.Empty) + cost)))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            ctx.Player.PvpCooldownUntil = 0;
            ctx.AddInventoryUpdate();
            ctx.Reply();
        }

        /// <summary>
        /// USER_LEADERBOARD / GLOBAL_LEADERBOARD: { "lb": [ { name, rank, elo, league, user_id } ],
        /// "my_rank" } of the server's PVP players by elo.
        /// </summary>
        private static void GetPvpLeaderboard(CallContext ctx)
        {
            List<Player> players = new List<Player>();
            foreach (Player player in PlayerStore.All)
            {
                if (player.PvpJoined || player == ctx.Player)
                {
                    players.Add(player);
                }
            }
            players.Sort((a, b) => b.PvpElo.CompareTo(a.PvpElo));
            JsonArray board = new JsonArray();
            int myRank = 0;
            for (int i = 0; i < players.Count; i++)
            {
                if (players[i] == ctx.Player)
                {
                    myRank = i + 1;
                }
                board.Add(new JsonObject
                {
                    ["name"] = players[i].MultiplayerName,
                    ["rank"] = i + 1,
                    ["elo"] = players[i].PvpElo,
                    ["league"] = League(players[i].PvpElo),
                    ["user_id"] = players[i].Id,
                });
            }
            ctx.Reply(new JsonObject { ["lb"] = board, ["my_rank"] = myRank });
        }
    }
}
