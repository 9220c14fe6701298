// Stand-in for the game's server: factions (player's faction, create, search, join, leave, kick, ranks, headline, description, logo, members' mass message, chat reports, leaderboard); pushes to the faction's and the player's PubNub channel.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Calls
    {
        /// <summary>
        /// The client's MPStatus.ERROR_DATABASE_QUERY_FACTION_IS_FULL.
        /// </summary>
        public const int ERROR_FACTION_IS_FULL = -1201;

        /// <summary>
        /// The client's error for a faction name that is taken (ALLIANCE_CREATED).
        /// </summary>
        public const int ERROR_FACTION_NAME_TAKEN = -16;

        /// <summary>
        /// Members a new faction has room for.
        /// </summary>
        public const int FACTION_MAX_MEMBERS = 30;

        /// <summary>
        /// The player's faction; null when none.
        /// </summary>
        private static JsonObject PlayerAlliance(Player player)
        {
            JsonObject alliance;
            return (player.AllianceId != null && PlayerStore.Alliances.TryGetValue(player.AllianceId, out alliance)) ? alliance : null;
        }

        private static JsonObject Alliance(CallContext ctx)
        {
            JsonObject alliance;
            return PlayerStore.Alliances.TryGetValue(ctx.Str("alliance_id"), out alliance) ? alliance : null;
        }

        /// <summary>
        /// The member entry of user_data for the user; null when not a member.
        /// </summary>
        private static JsonObject Member(JsonObject alliance, string userId)
        {
            JsonArray users = alliance["user_data"] as JsonArray;
            if (users != null)
            {
                foreach (JsonNode user in users)
                {
                    if (user is JsonObject && Blueprints.Str((JsonObject)user, "id") == userId)
                    {
                        return (JsonObject)user;
                    }
                }
            }
            return null;
        }

        private static void RemoveMember(JsonObject alliance, string userId, bool fromMembers = true)
        {
            JsonObject member = Member(alliance, userId);
            if (member != null)
            {
                ((JsonArray)alliance["user_data"]).Remove(member);
            }
            if (!fromMembers)
            {
                return;
            }
            JsonArray ids = alliance["member_ids"] as JsonArray;
            if (ids != null)
            {
                for (int i = ids.Count - 1; i >= 0; i--)
                {
                    if (ids[i] != null && Blueprints.ToText(ids[i]) == userId)
                    {
                        ids.RemoveAt(i);
                    }
                }
                alliance["member_count"] = ids.Count;
            }
            Player player = PlayerStore.ById(userId);
            if (player != null && player.AllianceId == Blueprints.Str(alliance, "syndicate_id"))
            {
                player.AllianceId = null;
            }
        }

        /// <summary>
        /// The player joins the faction as a Recruit; false when it is full.
        /// </summary>
        private static bool AddMember(JsonObject alliance, Player player)
        {
            JsonArray ids = alliance["member_ids"] as JsonArray ?? new JsonArray();
            if (ids.Count >= Blueprints.Int(alliance, "max_count", int.MaxValue))
            {
                return false;
            }
            ids.Add(player.Id);
            alliance["member_ids"] = ids;
            alliance["member_count"] = ids.Count;
            RemoveMember(alliance, player.Id, false);
            JsonArray users = alliance["user_data"] as JsonArray ?? new JsonArray();
            users.Add(new JsonObject
            {
                ["id"] = player.Id,
                ["name"] = player.MultiplayerName,
                ["rank"] = 0,
                ["role"] = "Recruit",
                ["elo"] = player.PvpElo,
                ["fame"] = player.PvpFame,
                ["talent"] = player.PvpTotalTalent,
                ["last_online"] = CallContext.Now,
                ["joined"] = CallContext.Now,
            });
            alliance["user_data"] = users;
            player.AllianceId = Blueprints.Str(alliance, "syndicate_id");
            RemoveFrom(alliance, "pending_join_user_ids", player.Id);
            Push(player.AllianceId, MessageType.ADD_ALLIANCE_MEMBER, player.AllianceId, player.Id, player.MultiplayerName, string.Empty, Blueprints.Int(alliance, "syndicate_power"));
            return true;
        }

        /// <summary>
        /// Pushes the message [type, 0, data...] to a PubNub channel: the faction's id (its members)
        /// or "player_{id}" (one player).
        /// </summary>
        private static void Push(string channel, int type, params JsonNode[] data)
        {
            JsonArray message = new JsonArray { type, 0 };
            foreach (JsonNode value in data)
            {
                message.Add(value);
            }
            PubNubHub.Publish(channel, message, false);
        }

        /// <summary>
        /// Removes value from the faction's list key.
        /// </summary>
        private static void RemoveFrom(JsonObject alliance, string key, string value)
        {
            JsonArray list = alliance[key] as JsonArray;
            if (list == null)
            {
                return;
            }
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i] != null && Blueprints.ToText(list[i]) == value)
                {
                    list.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// ALLIANCE_CREATED: the player (in no faction) founds a faction of a name not taken (any
        /// case) and leads it; data [ faction as JSON text, join time ], as GET_PLAYER_ALLIANCE.
        /// </summary>
        private static void CreateAlliance(CallContext ctx)
        {
            string name = ctx.Str("name").Trim();
            if (ctx.Player.AllianceId != null || name.Length == 0)
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            foreach (JsonObject other in PlayerStore.Alliances.Values)
            {
                if (string.Equals(Blueprints.Str(other, "syndicate_name"), name, StringComparison.OrdinalIgnoreCase))
                {
                    ctx.Fail(ERROR_FACTION_NAME_TAKEN);
                    return;
                }
            }
            string id = Guid.NewGuid().ToString("N");
            JsonObject alliance = new JsonObject
            {
                ["syndicate_id"] = id,
                ["syndicate_name"] = name,
                ["syndicate_display_name"] = name,
                ["syndicate_description"] = ctx.Str("description"),
                ["syndicate_headline"] = string.Empty,
                ["syndicate_symbol"] = ctx.Str("logo_id"),
                ["recruitment_status"] = ctx.Str("recruitment_status", "open"),
                ["owner_id"] = ctx.Player.Id,
                ["member_count"] = 0,
                ["max_count"] = FACTION_MAX_MEMBERS,
                ["member_ids"] = new JsonArray(),
                ["user_data"] = new JsonArray(),
                ["pending_join_user_ids"] = new JsonArray(),
                ["purchased_colors"] = new JsonArray(),
            };
            PlayerStore.Alliances[id] = alliance;
            AddMember(alliance, ctx.Player);
            Member(alliance, ctx.Player.Id)["role"] = "Leader";
            ctx.Reply(alliance.ToJsonString(), CallContext.Now);
        }

        /// <summary>
        /// APPLY_TO_ALLIANCE_SENT: the player asks to join (pending_join_user_ids); data [ faction,
        /// message ].
        /// </summary>
        private static void ApplyToAlliance(CallContext ctx)
        {
            JsonObject alliance = Alliance(ctx);
            if (alliance == null || ctx.Player.AllianceId != null)
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            RemoveFrom(alliance, "pending_join_user_ids", ctx.Player.Id);
            JsonArray pending = alliance["pending_join_user_ids"] as JsonArray ?? new JsonArray();
            pending.Add(ctx.Player.Id);
            alliance["pending_join_user_ids"] = pending;
            // the applicant is listed with the role Request until answered
            RemoveMember(alliance, ctx.Player.Id, false);
            JsonObject applicant = new JsonObject
            {
                ["id"] = ctx.Player.Id,
                ["name"] = ctx.Player.MultiplayerName,
                ["role"] = "Request",
                ["elo"] = ctx.Player.PvpElo,
                ["fame"] = ctx.Player.PvpFame,
                ["talent"] = ctx.Player.PvpTotalTalent,
                ["last_online"] = CallContext.Now,
            };
            ((JsonArray)alliance["user_data"]).Add(applicant);
            string id = Blueprints.Str(alliance, "syndicate_id");
            Push(id, MessageType.APPLY_TO_ALLIANCE_RECEIVED, id, ctx.Player.Id);
            // the members' clients learn the applicant's user data (its profile opens from the request)
            Push(id, MessageType.APPLICANT_USER_DATA, new JsonArray { applicant.DeepClone() }.ToJsonString());
            // the faction's chat shows the request to its officers
            JsonObject request = new JsonObject
            {
                ["UDID"] = ctx.Player.Id,
                ["UserName"] = ctx.Player.MultiplayerName,
                ["Message"] = ctx.Str("message"),
                ["AllianceId"] = id,
                ["TargetAlliance"] = Blueprints.Str(alliance, "syndicate_display_name"),
                ["TimestampSubmissionMS"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["Type"] = "Request",
            };
            PubNubHub.Publish(id, request, true);
            ctx.Reply(id, ctx.Str("message"));
        }

        /// <summary>
        /// REVOKE_APPLICATION_TO_ALLIANCE_SENT: data [ faction, player ]. Only a pending request
        /// goes (a member's entry stays: the client revokes all its requests once one is approved).
        /// </summary>
        private static void RevokeAllianceApplication(CallContext ctx)
        {
            JsonObject alliance = Alliance(ctx);
            if (alliance == null)
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            RemoveFrom(alliance, "pending_join_user_ids", ctx.Player.Id);
            if (Blueprints.Str(Member(alliance, ctx.Player.Id), "role") == "Request")
            {
                RemoveMember(alliance, ctx.Player.Id, false);
            }
            ctx.Reply(Blueprints.Str(alliance, "syndicate_id"), ctx.Player.Id);
        }

        /// <summary>
        /// True when the caller leads the faction of alliance_id and user_id has applied to it.
        /// </summary>
        private static bool LeaderWithApplicant(CallContext ctx, JsonObject alliance)
        {
            JsonArray pending = alliance == null ? null : alliance["pending_join_user_ids"] as JsonArray;
            if (pending == null || Blueprints.Str(alliance, "owner_id") != ctx.Player.Id)
            {
                return false;
            }
            foreach (JsonNode id in pending)
            {
                if (id != null && Blueprints.ToText(id) == ctx.Str("user_id"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// APPROVE_INVITE_TO_ALLIANCE_SENT (by the leader): the applicant joins; data [ faction, user ].
        /// The applicant is told (its faction, then APPROVE_INVITE_TO_ALLIANCE_RECEIVED).
        /// </summary>
        private static void ApproveAllianceApplication(CallContext ctx)
        {
            JsonObject alliance = Alliance(ctx);
            Player applicant = PlayerStore.ById(ctx.Str("user_id"));
            if (!LeaderWithApplicant(ctx, alliance) || applicant == null || applicant.AllianceId != null)
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            if (!AddMember(alliance, applicant))
            {
                ctx.Fail(ERROR_FACTION_IS_FULL);
                return;
            }
            Push("player_" + applicant.Id, MessageType.GET_PLAYER_ALLIANCE, alliance.ToJsonString(), CallContext.Now);
            Push("player_" + applicant.Id, MessageType.APPROVE_INVITE_TO_ALLIANCE_RECEIVED, applicant.AllianceId, Blueprints.Str(alliance, "syndicate_display_name"));
            ctx.Reply(Blueprints.Str(alliance, "syndicate_id"), applicant.Id);
        }

        /// <summary>
        /// REJECT_INVITE_TO_ALLIANCE_SENT (by the leader): data [ faction, leader, user ].
        /// </summary>
        private static void RejectAllianceApplication(CallContext ctx)
        {
            JsonObject alliance = Alliance(ctx);
            if (!LeaderWithApplicant(ctx, alliance))
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            RemoveFrom(alliance, "pending_join_user_ids", ctx.Str("user_id"));
            RemoveMember(alliance, ctx.Str("user_id"), false);
            ctx.Reply(Blueprints.Str(alliance, "syndicate_id"), ctx.Player.Id, ctx.Str("user_id"));
        }

        /// <summary>
        /// TRANSFER_LEADERSHIP (by the leader): data [ faction, old leader, new leader ].
        /// </summary>
        private static void TransferLeadership(CallContext ctx)
        {
            JsonObject alliance = PlayerAlliance(ctx.Player);
            string newOwner = ctx.Str("new_owner_id");
            if (alliance == null || Blueprints.Str(alliance, "owner_id") != ctx.Player.Id || Member(alliance, newOwner) == null)
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            alliance["owner_id"] = newOwner;
            Member(alliance, newOwner)["role"] = "Leader";
            Member(alliance, ctx.Player.Id)["role"] = "Recruit";
            ctx.Reply(Blueprints.Str(alliance, "syndicate_id"), ctx.Player.Id, newOwner);
        }

        private static JsonArray AllianceList(Func<JsonObject, bool> filter)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject alliance in PlayerStore.Alliances.Values)
            {
                if (filter(alliance))
                {
                    list.Add(alliance.DeepClone());
                }
            }
            return list;
        }

        /// <summary>
        /// GET_PLAYER_ALLIANCE: [ faction as JSON text, join time ]; error -1 when the player has
        /// none.
        /// </summary>
        private static void GetPlayerAlliance(CallContext ctx)
        {
            JsonObject alliance = PlayerAlliance(ctx.Player);
            if (alliance == null)
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            JsonObject member = Member(alliance, ctx.Player.Id);
            ctx.Reply(alliance.ToJsonString(), Blueprints.Int(member, "joined"));
        }

        /// <summary>
        /// GET_ALLIANCE: the faction as JSON text; error -1 when there is none.
        /// </summary>
        private static void GetAlliance(CallContext ctx)
        {
            JsonObject alliance = Alliance(ctx);
            if (alliance == null)
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            ctx.Reply(alliance.ToJsonString());
        }

        /// <summary>
        /// GET_OTHER_ALLIANCES: the factions of alliance_ids as JSON text of a list.
        /// </summary>
        private static void GetOtherAlliances(CallContext ctx)
        {
            List<string> ids = ctx.List("alliance_ids");
            ctx.Reply(AllianceList(a => ids.Contains(Blueprints.Str(a, "syndicate_id"))).ToJsonString());
        }

        /// <summary>
        /// GET_OPEN_ALLIANCES: the factions with room, as JSON text of a list.
        /// </summary>
        private static void GetOpenAlliances(CallContext ctx)
        {
            ctx.Reply(AllianceList(a => Blueprints.Int(a, "member_count") < Blueprints.Int(a, "max_count", int.MaxValue)).ToJsonString());
        }

        /// <summary>
        /// Factions whose name holds "name" (any case), as JSON text of a list.
        /// </summary>
        private static void GetAllAlliancesByName(CallContext ctx)
        {
            string name = ctx.Str("name");
            ctx.Reply(AllianceList(a => Blueprints.Str(a, "syndicate_display_name").IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0
                || Blueprints.Str(a, "syndicate_name").IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0).ToJsonString());
        }

        private static void DoesAllianceExist(CallContext ctx)
        {
            ctx.Reply(Alliance(ctx) != null);
        }

        /// <summary>
        /// JOIN_ALLIANCE: the player becomes a Recruit of the faction (when it has room and the
        /// player has none); data [ id, name ], followed by the player's faction.
        /// </summary>
        private static void JoinAlliance(CallContext ctx)
        {
            JsonObject alliance = Alliance(ctx);
            if (alliance == null || ctx.Player.AllianceId != null)
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            if (!AddMember(alliance, ctx.Player))
            {
                ctx.Fail(ERROR_FACTION_IS_FULL);
                return;
            }
            ctx.Reply(ctx.Player.AllianceId, Blueprints.Str(alliance, "syndicate_display_name"));
            ctx.Add(MessageType.GET_PLAYER_ALLIANCE, 0, alliance.ToJsonString(), CallContext.Now);
        }

        /// <summary>
        /// LEAVE_ALLIANCE: the player leaves (a leaving leader hands the faction to new_leader_id);
        /// data [ id ]. The last member's leaving ends the faction.
        /// </summary>
        private static void LeaveAlliance(CallContext ctx)
        {
            JsonObject alliance = PlayerAlliance(ctx.Player);
            if (alliance == null || Blueprints.Str(alliance, "syndicate_id") != ctx.Str("alliance_id"))
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            string id = Blueprints.Str(alliance, "syndicate_id");
            string newLeader = ctx.Str("new_leader_id");
            RemoveMember(alliance, ctx.Player.Id);
            if (Blueprints.Str(alliance, "owner_id") == ctx.Player.Id && Member(alliance, newLeader) != null)
            {
                alliance["owner_id"] = newLeader;
                Member(alliance, newLeader)["role"] = "Leader";
            }
            if (Blueprints.Int(alliance, "member_count") == 0)
            {
                PlayerStore.Alliances.Remove(id);
            }
            Push(id, MessageType.REMOVE_ALLIANCE_MEMBER, id, ctx.Player.Id, ctx.Player.Id, false, Blueprints.Int(alliance, "syndicate_power"));
            ctx.Reply(id);
        }

        /// <summary>
        /// KICK_ALLIANCE_MEMBER (by the faction's leader): data [ faction, user ]. The faction's
        /// channel (its members, the kicked one too) is told REMOVE_ALLIANCE_MEMBER [ faction,
        /// leader, user, removed by others, faction power ].
        /// </summary>
        private static void KickAllianceMember(CallContext ctx)
        {
            JsonObject alliance = PlayerAlliance(ctx.Player);
            string userId = ctx.Str("user_id");
            if (alliance == null || Blueprints.Str(alliance, "owner_id") != ctx.Player.Id || Member(alliance, userId) == null || userId == ctx.Player.Id)
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            RemoveMember(alliance, userId);
            string id = Blueprints.Str(alliance, "syndicate_id");
            Push(id, MessageType.REMOVE_ALLIANCE_MEMBER, id, ctx.Player.Id, userId, true, Blueprints.Int(alliance, "syndicate_power"));
            ctx.Reply(id, userId);
        }

        /// <summary>
        /// SET_MEMBER_RANK (promote/demote, by the leader): data [ user, rank or role ], pushed to
        /// the faction's channel too (the member's own client among them).
        /// </summary>
        private static void SetMemberRank(CallContext ctx)
        {
            JsonObject alliance = PlayerAlliance(ctx.Player);
            JsonObject member = alliance == null ? null : Member(alliance, ctx.Str("user_id"));
            if (member == null || Blueprints.Str(alliance, "owner_id") != ctx.Player.Id)
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            if (ctx.Args["role"] != null)
            {
                member["role"] = ctx.Str("role");
                Push(Blueprints.Str(alliance, "syndicate_id"), MessageType.SET_MEMBER_RANK, ctx.Str("user_id"), ctx.Str("role"));
                ctx.Reply(ctx.Str("user_id"), ctx.Str("role"));
            }
            else
            {
                // the rank stands alone (a role kept from before would win over it at the next read)
                member["rank"] = ctx.Int("rank");
                member.Remove("role");
                Push(Blueprints.Str(alliance, "syndicate_id"), MessageType.SET_MEMBER_RANK, ctx.Str("user_id"), ctx.Int("rank"));
                ctx.Reply(ctx.Str("user_id"), ctx.Int("rank"));
            }
        }

        /// <summary>
        /// UPDATE_ALLIANCE_DATA (headline or description, by the leader): data [ faction, field,
        /// value ].
        /// </summary>
        private static void SetAllianceText(CallContext ctx)
        {
            JsonObject alliance = PlayerAlliance(ctx.Player);
            string field = ctx.Args["headline"] != null ? "headline" : "description";
            if (alliance == null || Blueprints.Str(alliance, "syndicate_id") != ctx.Str("alliance_id") || Blueprints.Str(alliance, "owner_id") != ctx.Player.Id)
            {
                ctx.Fail(CallContext.ERROR_FAILED);
                return;
            }
            alliance["syndicate_" + field] = ctx.Str(field);
            ctx.Reply(Blueprints.Str(alliance, "syndicate_id"), field, ctx.Str(field));
        }

        /// <summary>
        /// SYNDICATE_PURCHASE_LOGO: the faction's symbol becomes a db_AllianceLogos logo, for its
        /// cost.
        /// </summary>
        private static void SyndicatePurchaseLogo(CallContext ctx)
        {
            JsonObject alliance = PlayerAlliance(ctx.Player);
            JsonObject logo = Blueprints.Row("AllianceLogos", "Id", ctx.Str("logo_id"));
            if (alliance == null || logo == null)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            if (!Game.Spend(ctx, Blueprints.ParseItems(Blueprints.Str(logo, "Cost"))))
            {
                ctx.Fail(CallContext.ERROR_NOT_ENOUGH_CURRENCY);
                return;
            }
            alliance["syndicate_symbol"] = ctx.Str("logo_id");
            ctx.AddInventoryUpdate();
            ctx.Reply();
        }

        /// <summary>
        /// SYNDICATE_SEND_MESSAGE: the message (title, message) of a member to all members of its
        /// faction: a mail in each one's Inbox (subject the title, body the message), and NEW_MAIL
        /// "Inbox" to each one's channel.
        /// </summary>
        private static void SyndicateSendMessage(CallContext ctx)
        {
            JsonObject alliance = PlayerAlliance(ctx.Player);
            if (alliance == null)
            {
                ctx.Fail(CallContext.ERROR_NOT_FOUND);
                return;
            }
            foreach (JsonNode id in alliance["member_ids"] as JsonArray ?? new JsonArray())
            {
                Player member = PlayerStore.ById(id == null ? null : Blueprints.ToText(id));
                if (member == null)
                {
                    continue;
                }
                member.Mail.Add(new JsonObject
                {
                    ["id"] = Guid.NewGuid().ToString("N"),
                    ["category"] = "Inbox",
                    ["subject"] = ctx.Str("title"),
                    ["body"] = ctx.Str("message"),
                    ["ts"] = CallContext.Now,
                    ["read"] = false,
                });
                Push("player_" + member.Id, MessageType.NEW_MAIL, "Inbox");
            }
            ctx.Reply();
        }

        /// <summary>
        /// ReportChat (no message type): the report of a chat message is taken; the client reads
        /// no reply.
        /// </summary>
        private static void ReportChat(CallContext ctx)
        {
        }

        /// <summary>
        /// FACTION_LEADERBOARD: { "lb": [ { name, rank, elo, league, alliance_id } ], "my_rank" } of
        /// the factions by the elo of their members.
        /// </summary>
        private static void GetFactionLeaderboard(CallContext ctx)
        {
            List<KeyValuePair<JsonObject, int>> scores = new List<KeyValuePair<JsonObject, int>>();
            foreach (JsonObject alliance in PlayerStore.Alliances.Values)
            {
                int elo = 0;
                JsonArray ids = alliance["member_ids"] as JsonArray;
                if (ids != null)
                {
                    foreach (JsonNode id in ids)
                    {
                        Player member = id == null ? null : PlayerStore.ById(Blueprints.ToText(id));
                        elo += member == null ? 0 : member.PvpElo;
                    }
                }
                scores.Add(new KeyValuePair<JsonObject, int>(alliance, elo));
            }
            scores.Sort((a, b) => b.Value.CompareTo(a.Value));
            JsonArray board = new JsonArray();
            int myRank = 0;
            for (int i = 0; i < scores.Count; i++)
            {
                string id = Blueprints.Str(scores[i].Key, "syndicate_id");
                if (id == ctx.Player.AllianceId)
                {
                    myRank = i + 1;
                }
                board.Add(new JsonObject
                {
                    ["name"] = Blueprints.Str(scores[i].Key, "syndicate_display_name"),
                    ["rank"] = i + 1,
                    ["elo"] = scores[i].Value,
                    ["league"] = string.Empty,
                    ["alliance_id"] = id,
                    ["alliance_name"] = Blueprints.Str(scores[i].Key, "syndicate_display_name"),
                });
            }
            ctx.Reply(new JsonObject { ["lb"] = board, ["my_rank"] = myRank });
        }
    }
}
