// Stand-in for the game's server: faction feuds (the running feud of db_FactionWars, faction teams, matchmaking against another faction the server holds, claims, strikes scored from db_FactionWarsScoring, leaderboards).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// A faction's team of the running feud is kept in its faction as "feud_team", in the form the
    /// client's FactionFeudMatchup reads (team_id, feud_id, syndicate_*, members, member_names,
    /// member_roster_ids, user_scores, faction_score, matchmaker_ts, opponent_id (a team id),
    /// is_active, brawl_start_ts, team_data { member: [ { ID: team id, Characters: [wrestlers] } ] })
    /// plus its claims { member: { team: { claimed, claimed_by, claimed_with } } } and the health
    /// left of its wrestlers { member: { wrestler: { health_pct } } }. A member readying joins its
    /// faction's team; a full team (MaxMemberPerWar) is matched against another full team waiting.
    /// </summary>
    public static partial class Calls
    {
        /// <summary>The client's error for an opponent team claimed by someone else.</summary>
        public const int ERROR_FEUD_OPPONENT_CLAIMED = -6010;

        private const string FEUD_TEAM = "feud_team";

        private static DateTime FeudTime(JsonObject feud, string column)
        {
            DateTime time;
            return DateTime.TryParse(Blueprints.Str(feud, column), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time) ? time : DateTime.MinValue;
        }

        /// <summary>
        /// The db_FactionWars row running now (from its PrepTime to its EndTime); null when none.
        /// </summary>
        private static JsonObject CurrentFeud()
        {
            DateTime now = DateTime.UtcNow;
            foreach (JsonObject feud in Blueprints.Table("FactionWars"))
            {
                if (FeudTime(feud, "PrepTime") <= now && now < FeudTime(feud, "EndTime"))
                {
                    return feud;
                }
            }
            return null;
        }

        /// <summary>
        /// The feud's team sizes: the Slots of its FightCardSlot_1..3 (db_FightCardSlot).
        /// </summary>
        private static List<int> FeudSlots(JsonObject feud)
        {
            List<int> slots = new List<int>();
            for (int i = 1; i <= 3; i++)
            {
                JsonObject slot = Blueprints.Row("FightCardSlot", "SlotID", Blueprints.Str(feud, "FightCardSlot_" + i));
                if (slot != null)
                {
                    slots.Add(Blueprints.Int(slot, "Slots"));
                }
            }
            return slots;
        }

        /// <summary>
        /// The player's line-up for the feud: its wrestlers in order, one team per slot.
        /// </summary>
        private static List<List<JsonObject>> Lineup(Player player, JsonObject feud)
        {
            List<List<JsonObject>> teams = new List<List<JsonObject>>();
            int next = 0;
            foreach (int size in FeudSlots(feud))
            {
                List<JsonObject> team = new List<JsonObject>();
                for (int i = 0; i < size && next < player.Wrestlers.Count; i++)
                {
                    team.Add(player.Wrestlers[next++]);
                }
                teams.Add(team);
            }
            return teams;
        }

        /// <summary>
        /// FF roster: { RosterUID, Talent, Wrestlers: [ [ wrestler id per slot ] ] }.
        /// </summary>
        private static JsonObject Roster(Player player, JsonObject feud)
        {
            JsonArray wrestlers = new JsonArray();
            foreach (List<JsonObject> team in Lineup(player, feud))
            {
                JsonArray ids = new JsonArray();
                foreach (JsonObject wrestler in team)
                {
                    ids.Add(Blueprints.Str(wrestler, "ID"));
                }
                wrestlers.Add(ids);
            }
            return new JsonObject { ["RosterUID"] = player.Id + "_" + Blueprints.Str(feud, "FactionWarID"), ["Talent"] = player.PvpTotalTalent, ["Wrestlers"] = wrestlers };
        }

        /// <summary>
        /// The faction's team of the running feud; null when it has none.
        /// </summary>
        private static JsonObject FeudTeam(JsonObject alliance, JsonObject feud)
        {
            JsonObject team = alliance == null || feud == null ? null : alliance[FEUD_TEAM] as JsonObject;
            return team != null && Blueprints.Str(team, "feud_id") == Blueprints.Str(feud, "FactionWarID") ? team : null;
        }

        private static JsonObject TeamById(string teamId)
        {
            JsonObject feud = CurrentFeud();
            foreach (JsonObject alliance in PlayerStore.Alliances.Values)
            {
                JsonObject team = FeudTeam(alliance, feud);
                if (team != null && Blueprints.Str(team, "team_id") == teamId)
                {
                    return team;
                }
            }
            return null;
        }

        private static JsonObject OpponentTeam(JsonObject team)
        {
            string opponent = team == null ? string.Empty : Blueprints.Str(team, "opponent_id");
            return opponent.Length == 0 ? null : TeamById(opponent);
        }

        /// <summary>
        /// The team in the client's form (without its claims and health).
        /// </summary>
        private static JsonObject TeamForClient(JsonObject team)
        {
            JsonObject copy = team == null ? new JsonObject() : team.DeepClone().AsObject();
            copy.Remove("claims");
            copy.Remove("health");
            return copy;
        }

        /// <summary>
        /// The player joins its faction's team (made when the faction has none) with its line-up.
        /// </summary>
        private static JsonObject AddToTeam(JsonObject alliance, JsonObject feud, Player player)
        {
            JsonObject team = FeudTeam(alliance, feud);
            if (team == null)
            {
                team = new JsonObject
                {
                    ["team_id"] = Guid.NewGuid().ToString("N"),
                    ["feud_id"] = Blueprints.Str(feud, "FactionWarID"),
                    ["syndicate_id"] = Blueprints.Str(alliance, "syndicate_id"),
                    ["syndicate_name"] = Blueprints.Str(alliance, "syndicate_display_name"),
                    ["syndicate_symbol"] = Blueprints.Str(alliance, "syndicate_symbol"),
                    ["syndicate_level"] = Blueprints.Int(alliance, "syndicate_level", 1),
                    ["syndicate_member_count"] = Blueprints.Int(alliance, "member_count"),
                    ["members"] = new JsonArray(),
                    ["member_names"] = new JsonArray(),
                    ["member_roster_ids"] = new JsonArray(),
                    ["user_scores"] = new JsonArray(),
                    ["faction_score"] = 0,
                    ["matchmaker_ts"] = CallContext.Now,
                    ["opponent_id"] = string.Empty,
                    ["is_active"] = true,
                    ["team_data"] = new JsonObject(),
                    ["claims"] = new JsonObject(),
                    ["health"] = new JsonObject(),
                };
                alliance[FEUD_TEAM] = team;
            }
            JsonArray teams = new JsonArray();
            int index = 0;
            foreach (List<JsonObject> lineup in Lineup(player, feud))
            {
                JsonArray characters = new JsonArray();
                foreach (JsonObject wrestler in lineup)
                {
                    // the feud copy carries its HP as the client reads a feud fighter's (CurrentHP)
                    JsonObject fighter = wrestler.DeepClone().AsObject();
                    fighter["CurrentHP"] = CurrentHp(wrestler, CallContext.Now);
                    characters.Add(fighter);
                }
                teams.Add(new JsonObject { ["ID"] = player.Id + "_" + index++, ["Characters"] = characters });
            }
            ((JsonArray)team["members"]).Add(player.Id);
            ((JsonArray)team["member_names"]).Add(player.MultiplayerName);
            ((JsonArray)team["member_roster_ids"]).Add(player.Id + "_" + Blueprints.Str(feud, "FactionWarID"));
            ((JsonArray)team["user_scores"]).Add(0);
            team["team_data"][player.Id] = teams;
            return team;
        }

        /// <summary>
        /// Pushes a feud message to each member of the faction on its own channel ("player_{id}").
        /// </summary>
        private static void PushToMembers(string factionId, int type, params JsonNode[] data)
        {
            JsonObject alliance;
            if (!PlayerStore.Alliances.TryGetValue(factionId, out alliance))
            {
                return;
            }
            foreach (JsonNode id in alliance["member_ids"] as JsonArray ?? new JsonArray())
            {
                Push("player_" + Blueprints.ToText(id), type, Array.ConvertAll(data, value => value == null ? null : value.DeepClone()));
            }
        }

        private static bool IsFull(JsonObject team, JsonObject feud)
        {
            return ((JsonArray)team["members"]).Count >= Blueprints.Int(feud, "MaxMemberPerWar", 1);
        }

        /// <summary>
        /// JOIN_TEAM: the player readies for the feud and joins its faction's team; a team that is
        /// full is matched against another faction's full team that waits (both are told:
        /// FEUD_MATCH_FOUND [attempts, queue time, team] to the waiting one, UPDATE_TEAM to the
        /// player's faction). Error -1 without a running feud or faction, or when the team is full.
        /// </summary>
        private static void JoinTeam(CallContext ctx)
        {
            JsonObject feud = CurrentFeud();
            JsonObject alliance = PlayerAlliance(ctx.Player);
            JsonObject team = FeudTeam(alliance, feud);
            if (feud == null || alliance == null || (team != null && (IsFull(team, feud) || team["team_data"][ctx.Player.Id] != null)))
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            team = AddToTeam(alliance, feud, ctx.Player);
            string factionId = Blueprints.Str(alliance, "syndicate_id");
            if (IsFull(team, feud))
            {
                foreach (JsonObject other in PlayerStore.Alliances.Values)
                {
                    JsonObject waiting = FeudTeam(other, feud);
                    if (other != alliance && waiting != null && IsFull(waiting, feud) && Blueprints.Str(waiting, "opponent_id").Length == 0)
                    {
                        team["opponent_id"] = Blueprints.Str(waiting, "team_id");
                        waiting["opponent_id"] = Blueprints.Str(team, "team_id");
                        team["brawl_start_ts"] = CallContext.Now;
                        waiting["brawl_start_ts"] = CallContext.Now;
                        PushToMembers(Blueprints.Str(other, "syndicate_id"), MessageType.FEUD_MATCH_FOUND, Blueprints.Str(waiting, "team_id"), 1, CallContext.Now - Blueprints.Int(waiting, "matchmaker_ts"), Blueprints.Str(waiting, "team_id"));
                        break;
                    }
                }
            }
            PushToMembers(factionId, MessageType.UPDATE_TEAM, Blueprints.Str(team, "team_id"));
            ctx.Reply(Blueprints.Str(team, "team_id"));
        }

        /// <summary>
        /// brawl_progress for the player: { start_ts, claim_data: { member: { team: claim } } of
        /// both teams, member: { wrestler: { health_pct } } of the opponent's members }.
        /// </summary>
        private static JsonObject BrawlProgress(JsonObject team)
        {
            JsonObject opponent = OpponentTeam(team);
            if (opponent == null)
            {
                return new JsonObject();
            }
            JsonObject claims = new JsonObject();
            foreach (JsonObject side in new[] { team, opponent })
            {
                foreach (KeyValuePair<string, JsonNode> member in (JsonObject)side["claims"])
                {
                    claims[member.Key] = member.Value.DeepClone();
                }
            }
            JsonObject progress = new JsonObject { ["start_ts"] = Blueprints.Int(team, "brawl_start_ts", -1), ["claim_data"] = claims };
            foreach (KeyValuePair<string, JsonNode> member in (JsonObject)opponent["health"])
            {
                progress[member.Key] = member.Value.DeepClone();
            }
            return progress;
        }

        /// <summary>
        /// FF_GET_FEUD_STATE: { feud_data, roster, current_team, opponent_team, brawl_progress,
        /// war_score, personal_war_score, feud_lb, user_lb }; { } without a running feud.
        /// </summary>
        private static void GetFeudState(CallContext ctx)
        {
            JsonObject feud = CurrentFeud();
            JsonObject alliance = PlayerAlliance(ctx.Player);
            if (feud == null || alliance == null)
            {
                ctx.Reply(new JsonObject());
                return;
            }
            JsonObject team = FeudTeam(alliance, feud);
            JsonObject state = new JsonObject
            {
                ["feud_data"] = feud.DeepClone(),
                ["roster"] = Roster(ctx.Player, feud),
                ["current_team"] = TeamForClient(team),
                ["opponent_team"] = TeamForClient(OpponentTeam(team)),
                ["brawl_progress"] = team == null ? new JsonObject() : BrawlProgress(team),
                ["war_score"] = team == null ? 0 : Blueprints.Int(team, "faction_score"),
                ["personal_war_score"] = MemberScore(team, ctx.Player.Id),
                ["feud_lb"] = FeudLeaderboard(feud),
                ["user_lb"] = FeudUserLeaderboard(alliance, feud),
            };
            ctx.Reply(state);
        }

        private static int MemberScore(JsonObject team, string playerId)
        {
            if (team == null)
            {
                return 0;
            }
            JsonArray members = (JsonArray)team["members"];
            for (int i = 0; i < members.Count; i++)
            {
                if (Blueprints.ToText(members[i]) == playerId)
                {
                    return Blueprints.ParseInt(Blueprints.ToText(team["user_scores"][i]), 0);
                }
            }
            return 0;
        }

        /// <summary>
        /// The factions with a team in the feud by score: [ { rank, name, syndicate_symbol,
        /// syndicate_level, member_count, score } ].
        /// </summary>
        private static JsonArray FeudLeaderboard(JsonObject feud)
        {
            List<JsonObject> teams = new List<JsonObject>();
            foreach (JsonObject alliance in PlayerStore.Alliances.Values)
            {
                JsonObject team = FeudTeam(alliance, feud);
                if (team != null)
                {
                    teams.Add(team);
                }
            }
            teams.Sort((a, b) => Blueprints.Int(b, "faction_score").CompareTo(Blueprints.Int(a, "faction_score")));
            JsonArray board = new JsonArray();
            for (int i = 0; i < teams.Count; i++)
            {
                board.Add(new JsonObject
                {
                    ["rank"] = i + 1,
                    ["name"] = Blueprints.Str(teams[i], "syndicate_name"),
                    ["syndicate_symbol"] = Blueprints.Str(teams[i], "syndicate_symbol"),
                    ["syndicate_level"] = Blueprints.Int(teams[i], "syndicate_level"),
                    ["member_count"] = Blueprints.Int(teams[i], "syndicate_member_count"),
                    ["score"] = Blueprints.Int(teams[i], "faction_score"),
                });
            }
            return board;
        }

        /// <summary>
        /// The faction's members in the feud by score: [ { rank, name, level, role, score } ].
        /// </summary>
        private static JsonArray FeudUserLeaderboard(JsonObject alliance, JsonObject feud)
        {
            JsonObject team = FeudTeam(alliance, feud);
            List<KeyValuePair<string, int>> scores = new List<KeyValuePair<string, int>>();
            if (team != null)
            {
                foreach (JsonNode id in (JsonArray)team["members"])
                {
                    scores.Add(new KeyValuePair<string, int>(Blueprints.ToText(id), MemberScore(team, Blueprints.ToText(id))));
                }
            }
            scores.Sort((a, b) => b.Value.CompareTo(a.Value));
            JsonArray board = new JsonArray();
            for (int i = 0; i < scores.Count; i++)
            {
                JsonObject member = Member(alliance, scores[i].Key);
                board.Add(new JsonObject
                {
                    ["rank"] = i + 1,
                    ["name"] = Blueprints.Str(member, "name"),
                    ["level"] = Rank(PlayerStore.ById(scores[i].Key)?.RankXP ?? 0),
                    ["role"] = Blueprints.Str(member, "role"),
                    ["score"] = scores[i].Value,
                });
            }
            return board;
        }

        /// <summary>
        /// GET_FACTION_FEUD: [ [ the running feud ] ] ([ [ ] ] when none).
        /// </summary>
        private static void GetFactionFeud(CallContext ctx)
        {
            JsonObject feud = CurrentFeud();
            ctx.Reply(feud == null ? new JsonArray() : new JsonArray { feud.DeepClone() });
        }

        /// <summary>
        /// GET_FEUD_LEADERBOARD (the running feud's; none kept from earlier feuds).
        /// </summary>
        private static void GetFactionFeudLeaderboard(CallContext ctx)
        {
            JsonObject feud = CurrentFeud();
            ctx.Reply(ctx.Bool("previous") || feud == null ? new JsonArray() : FeudLeaderboard(feud));
        }

        /// <summary>
        /// FF_GET_USER_LEADERBOARD (the player's faction in the running feud).
        /// </summary>
        private static void GetFactionFeudUserLeaderboard(CallContext ctx)
        {
            JsonObject feud = CurrentFeud();
            ctx.Reply(ctx.Bool("previous") || feud == null ? new JsonArray() : FeudUserLeaderboard(PlayerAlliance(ctx.Player), feud));
        }

        /// <summary>
        /// FF_GET_INDIVIDUAL_ROSTER: the player's roster; error -1 without a running feud.
        /// </summary>
        private static void GetIndividualFeudRosters(CallContext ctx)
        {
            JsonObject feud = CurrentFeud();
            if (feud == null)
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            ctx.Reply(Roster(ctx.Player, feud));
        }

        /// <summary>
        /// FF_GET_TEAM_DATA: the team of team_id, or the player's own ({ } when none).
        /// </summary>
        private static void GetTeamData(CallContext ctx)
        {
            JsonObject team = ctx.Args["team_id"] != null ? TeamById(ctx.Str("team_id")) : FeudTeam(PlayerAlliance(ctx.Player), CurrentFeud());
            ctx.Reply(TeamForClient(team));
        }

        /// <summary>
        /// FF_GET_PENDING_TEAM_DATA: { } (a readied member joins its faction's team at once).
        /// </summary>
        private static void GetPendingTeamData(CallContext ctx)
        {
            ctx.Reply(new JsonObject());
        }

        /// <summary>
        /// GET_BRAWL_PROGRESS of the player's team.
        /// </summary>
        private static void GetBrawlProgress(CallContext ctx)
        {
            JsonObject team = FeudTeam(PlayerAlliance(ctx.Player), CurrentFeud());
            ctx.Reply(team == null ? new JsonObject() : BrawlProgress(team));
        }

        /// <summary>
        /// FF_CLAIM_OPPONENT: the player (with its team player_team_id) claims the opponent
        /// member's team opponent_team_id for its next strike; both factions are told
        /// (FF_CLAIM_OPPONENT_BROADCAST [member]).
        /// </summary>
        private static void ClaimOpponent(CallContext ctx)
        {
            JsonObject team = FeudTeam(PlayerAlliance(ctx.Player), CurrentFeud());
            JsonObject opponent = OpponentTeam(team);
            string member = ctx.Str("opponent_id");
            string target = ctx.Str("opponent_team_id");
            if (opponent == null || !(opponent["team_data"][member] is JsonArray))
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            JsonObject claims = (JsonObject)opponent["claims"];
            JsonObject memberClaims = claims[member] as JsonObject ?? new JsonObject();
            JsonObject claim = memberClaims[target] as JsonObject;
            if (claim != null && Blueprints.Str(claim, "claimed_by") != ctx.Player.Id)
            {
                ctx.Fail(ERROR_FEUD_OPPONENT_CLAIMED);
                return;
            }
            memberClaims[target] = new JsonObject { ["claimed"] = true, ["claimed_by"] = ctx.Player.Id, ["claimed_with"] = ctx.Str("player_team_id") };
            claims[member] = memberClaims;
            PushToMembers(Blueprints.Str(team, "syndicate_id"), MessageType.FF_CLAIM_OPPONENT_BROADCAST, member);
            PushToMembers(Blueprints.Str(opponent, "syndicate_id"), MessageType.FF_CLAIM_OPPONENT_BROADCAST, member);
            ctx.Reply(member, target);
        }

        /// <summary>
        /// Drops the player's claim on the opponent team; the claimed member, or null.
        /// </summary>
        private static string ReleaseClaim(JsonObject opponent, string playerId)
        {
            foreach (KeyValuePair<string, JsonNode> member in (JsonObject)opponent["claims"])
            {
                foreach (KeyValuePair<string, JsonNode> claim in (JsonObject)member.Value)
                {
                    if (Blueprints.Str((JsonObject)claim.Value, "claimed_by") == playerId)
                    {
                        ((JsonObject)member.Value).Remove(claim.Key);
                        return member.Key;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// FF_RELEASE_OPPONENT: the player's claim goes; both factions are told.
        /// </summary>
        private static void ReleaseOpponent(CallContext ctx)
        {
            JsonObject team = FeudTeam(PlayerAlliance(ctx.Player), CurrentFeud());
            JsonObject opponent = OpponentTeam(team);
            string member = opponent == null ? null : ReleaseClaim(opponent, ctx.Player.Id);
            if (member == null)
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            PushToMembers(Blueprints.Str(team, "syndicate_id"), MessageType.FF_RELEASE_OPPONENT_BROADCAST, member);
            PushToMembers(Blueprints.Str(opponent, "syndicate_id"), MessageType.FF_RELEASE_OPPONENT_BROADCAST, member);
            ctx.Reply(member);
        }

        /// <summary>
        /// The feud's db_FactionWarsScoring row of the parameter and InValue (the first row of the
        /// parameter when inValue is null); null when there is none.
        /// </summary>
        private static JsonObject ScoringRow(JsonObject feud, string parameter, int? inValue = null)
        {
            foreach (JsonObject row in Blueprints.Table("FactionWarsScoring"))
            {
                if (Blueprints.Str(row, "ScoringID") == Blueprints.Str(feud, "FactionFeudScoringID") && Blueprints.Str(row, "Parameter") == parameter && (inValue == null || inValue == Blueprints.Int(row, "InValue")))
                {
                    return row;
                }
            }
            return null;
        }

        /// <summary>
        /// A feud match ended (END_MATCH "ff"): the claimed opponent's wrestlers keep the health
        /// left (opponent_wrestler_ids, opponent_healths), the claim goes, and the strike scores by
        /// the feud's db_FactionWarsScoring rows: FW_Damage OutValue for each InValue of damage
        /// dealt (the health each opponent lost since its last strike, of its base HP),
        /// FW_DefeatOpponent OutValue for each InValue of opponents left at no health and, on a
        /// win, the FW_DefeatOpponent_StarRating row of the stars (ss_defeat_score),
        /// FW_GemMatchBonus 4 and 5 for each match of 4 and 5 gems (four_matches, five_matches);
        /// their sum times the db_FactionWarsMultipliers row of the opponent's talent goes to the
        /// player and its faction; both factions are told (FF_END_MATCH_BROADCAST [team]).
        /// Returns the breakdown { damage_score, ss_defeat_score, match_4_score, match_5_score,
        /// score_multiplier } with the points scored.
        /// </summary>
        private static JsonObject FeudStrike(CallContext ctx, bool win, out int points)
        {
            points = 0;
            JsonObject feud = CurrentFeud();
            JsonObject team = FeudTeam(PlayerAlliance(ctx.Player), feud);
            JsonObject opponent = OpponentTeam(team);
            string member = opponent == null ? null : ReleaseClaim(opponent, ctx.Player.Id);
            if (member == null)
            {
                return new JsonObject();
            }
            JsonObject health = opponent["health"][member] as JsonObject ?? new JsonObject();
            List<string> ids = ctx.List("opponent_wrestler_ids");
            List<string> healths = ctx.List("opponent_healths");
            int damage = 0;
            int defeated = 0;
            for (int i = 0; i < ids.Count && i < healths.Count; i++)
            {
                float left = float.Parse(healths[i], CultureInfo.InvariantCulture);
                foreach (JsonObject lineup in (JsonArray)opponent["team_data"][member])
                {
                    foreach (JsonObject fighter in (JsonArray)lineup["Characters"])
                    {
                        if (Blueprints.Str(fighter, "ID") == ids[i])
                        {
                            int hpBase = HpBase(fighter);
                            float before = health[ids[i]] is JsonObject last ? Blueprints.Float(last, "health_pct") : Blueprints.Int(fighter, "CurrentHP") / (float)Math.Max(1, hpBase);
                            damage += (int)Math.Round(Math.Max(0f, before - left) * hpBase);
                        }
                    }
                }
                defeated += left <= 0f ? 1 : 0;
                health[ids[i]] = new JsonObject { ["health_pct"] = left };
            }
            opponent["health"][member] = health;

            float multiplier = 1f;
            int bestTalent = int.MinValue;
            foreach (JsonObject row in Blueprints.Table("FactionWarsMultipliers"))
            {
                int minTalent = Blueprints.Int(row, "MinTalent");
                if (minTalent <= ctx.Int("opponent_talent") && minTalent > bestTalent)
                {
                    bestTalent = minTalent;
                    multiplier = Blueprints.Float(row, "Multiplier", 1f);
                }
            }
            JsonObject damageRow = ScoringRow(feud, "FW_Damage");
            JsonObject defeatRow = ScoringRow(feud, "FW_DefeatOpponent");
            JsonObject breakdown = new JsonObject
            {
                ["damage_score"] = damage / Blueprints.Int(damageRow, "InValue", 1) * Blueprints.Int(damageRow, "OutValue"),
                ["ss_defeat_score"] = defeated / Blueprints.Int(defeatRow, "InValue", 1) * Blueprints.Int(defeatRow, "OutValue") + (win ? Blueprints.Int(ScoringRow(feud, "FW_DefeatOpponent_StarRating", ctx.Int("stars")), "OutValue") : 0),
                ["match_4_score"] = ctx.Int("four_matches") * Blueprints.Int(ScoringRow(feud, "FW_GemMatchBonus", 4), "OutValue"),
                ["match_5_score"] = ctx.Int("five_matches") * Blueprints.Int(ScoringRow(feud, "FW_GemMatchBonus", 5), "OutValue"),
                ["score_multiplier"] = (int)multiplier,
            };
            foreach (string key in new[] { "damage_score", "ss_defeat_score", "match_4_score", "match_5_score" })
            {
                points += Blueprints.Int(breakdown, key);
            }
            points = (int)(points * multiplier);
            JsonArray members = (JsonArray)team["members"];
            JsonArray scores = (JsonArray)team["user_scores"];
            for (int i = 0; i < members.Count; i++)
            {
                if (Blueprints.ToText(members[i]) == ctx.Player.Id)
                {
                    scores[i] = Blueprints.ParseInt(Blueprints.ToText(scores[i]), 0) + points;
                }
            }
            team["faction_score"] = Blueprints.Int(team, "faction_score") + points;
            PushToMembers(Blueprints.Str(team, "syndicate_id"), MessageType.FF_END_MATCH_BROADCAST, Blueprints.Str(team, "team_id"));
            PushToMembers(Blueprints.Str(opponent, "syndicate_id"), MessageType.FF_END_MATCH_BROADCAST, Blueprints.Str(opponent, "team_id"));
            return breakdown;
        }

        /// <summary>
        /// FF_END_BRAWL: the player's team's brawl is over (is_active false); both factions are
        /// told (FF_END_BRAWL_BROADCAST [team]).
        /// </summary>
        private static void EndBrawl(CallContext ctx)
        {
            JsonObject team = FeudTeam(PlayerAlliance(ctx.Player), CurrentFeud());
            if (team == null)
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            team["is_active"] = false;
            JsonObject opponent = OpponentTeam(team);
            if (opponent != null)
            {
                opponent["is_active"] = false;
                PushToMembers(Blueprints.Str(opponent, "syndicate_id"), MessageType.FF_END_BRAWL_BROADCAST, Blueprints.Str(opponent, "team_id"));
            }
            PushToMembers(Blueprints.Str(team, "syndicate_id"), MessageType.FF_END_BRAWL_BROADCAST, Blueprints.Str(team, "team_id"));
            ctx.Reply(Blueprints.Str(team, "team_id"));
        }
    }
}
