// Stand-in for the game's server: one Multiplayer call being answered: its arguments and the reply's messages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// A call POST mp/{Call} { call, type, session, player_id, args } and the messages of its reply,
    /// each [type, errorCode, data0, data1, ...].
    /// </summary>
    public class CallContext
    {
        public const int ERROR_FAILED = -1;
        public const int ERROR_NOT_ENOUGH_CURRENCY = -2;
        public const int ERROR_NOT_FOUND = -3;
        public const int ERROR_PURCHASE_REFUSED = -4;

        public CallContext(Player player, string call, int type, JsonObject args)
        {
            Player = player;
            Call = call;
            Type = type;
            Args = args ?? new JsonObject();
            Messages = new JsonArray();
        }

        public Player Player { get; private set; }
        public string Call { get; private set; }
        /// <summary>The call's own message type.</summary>
        public int Type { get; private set; }
        public JsonObject Args { get; private set; }
        public JsonArray Messages { get; private set; }

        /// <summary>Currencies and posters changed by the call, with their new totals.</summary>
        public readonly Dictionary<string, int> ChangedCurrencies = new Dictionary<string, int>();
        public readonly Dictionary<string, int> ChangedPosters = new Dictionary<string, int>();
        /// <summary>Skins the call granted.</summary>
        public readonly List<string> ChangedSkins = new List<string>();
        public bool RankXPChanged;

        /// <summary>
        /// Adds INVENTORY_UPDATE_PARTIAL with the totals the call changed, when it changed any:
        /// { "Currency": { id: total }, "Poster": { id: total }, "Skins": { id: 1 }, "None": { "RankXP": total } }.
        /// </summary>
        public void AddInventoryUpdate()
        {
            if (ChangedCurrencies.Count == 0 && ChangedPosters.Count == 0 && ChangedSkins.Count == 0 && !RankXPChanged)
            {
                return;
            }
            JsonObject update = new JsonObject();
            if (ChangedCurrencies.Count > 0)
            {
                JsonObject currencies = new JsonObject();
                foreach (KeyValuePair<string, int> pair in ChangedCurrencies)
                {
                    currencies[pair.Key] = pair.Value;
                }
                update["Currency"] = currencies;
            }
            if (ChangedPosters.Count > 0)
            {
                JsonObject posters = new JsonObject();
                foreach (KeyValuePair<string, int> pair in ChangedPosters)
                {
                    posters[pair.Key] = pair.Value;
                }
                update["Poster"] = posters;
            }
            if (ChangedSkins.Count > 0)
            {
                JsonObject skins = new JsonObject();
                foreach (string skin in ChangedSkins)
                {
                    skins[skin] = 1;
                }
                update["Skins"] = skins;
            }
            if (RankXPChanged)
            {
                update["None"] = new JsonObject { ["RankXP"] = Player.RankXP };
            }
            ChangedCurrencies.Clear();
            ChangedPosters.Clear();
            ChangedSkins.Clear();
            RankXPChanged = false;
            Add(MessageType.INVENTORY_UPDATE_PARTIAL, 0, update);
        }

        public static long Now
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        }

        /// <summary>
        /// Adds the message [type, errorCode, data...].
        /// </summary>
        public void Add(int type, int errorCode, params JsonNode[] data)
        {
            JsonArray message = new JsonArray { type, errorCode };
            foreach (JsonNode value in data)
            {
                message.Add(value == null ? null : value.DeepClone());
            }
            Messages.Add(message);
        }

        /// <summary>
        /// Adds the call's own message with success and the data.
        /// </summary>
        public void Reply(params JsonNode[] data)
        {
            Add(Type, 0, data);
        }

        /// <summary>
        /// Adds the call's own message with the error code and no data.
        /// </summary>
        public void Fail(int errorCode)
        {
            Add(Type, errorCode);
        }

        public string Str(string name, string fallback = "")
        {
            JsonNode value = Args[name];
            return value == null ? fallback : Blueprints.ToText(value);
        }

        public int Int(string name, int fallback = 0)
        {
            return Blueprints.ParseInt(Str(name, null), fallback);
        }

        public bool Bool(string name)
        {
            JsonNode value = Args[name];
            if (value == null)
            {
                return false;
            }
            string text = Blueprints.ToText(value).ToLowerInvariant();
            return text == "true" || text == "1";
        }

        public List<string> List(string name)
        {
            List<string> items = new List<string>();
            JsonArray list = Args[name] as JsonArray;
            if (list != null)
            {
                foreach (JsonNode value in list)
                {
                    items.Add(value == null ? null : Blueprints.ToText(value));
                }
            }
            return items;
        }
    }
}
