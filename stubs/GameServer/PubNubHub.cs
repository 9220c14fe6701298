// Stand-in for the PubNub service, kept by the game's server stand-in: channels, their messages and history, who listens where; the clients' PubNub stand-in reaches it over HTTP.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// POST pubnub/{call}: publish { channel, message, store } -> { timetoken };
    /// subscribe { uuid, channels, timetoken } -> { timetoken, messages: [ { channel, message,
    /// timetoken } ] } (the messages of those channels after timetoken; the channels a client
    /// names are the ones it listens to, presence events go to "{channel}-pnpres"); history
    /// { channel, start, end, count, reverse, include_token } -> { messages, start, end };
    /// here_now { channel } -> { uuids }; where_now { uuid } -> { channels }; time -> { timetoken }.
    /// Timetokens count 100 ns units since 1970. The server itself publishes its pushes here.
    /// </summary>
    public static class PubNubHub
    {
        private sealed class Stored
        {
            public long Timetoken;
            public JsonNode Message;
            public bool InHistory;
        }

        private sealed class Listener
        {
            public HashSet<string> Channels = new HashSet<string>();
        }

        private const string PresenceSuffix = "-pnpres";

        private static readonly object sLock = new object();
        private static readonly Dictionary<string, List<Stored>> sChannels = new Dictionary<string, List<Stored>>();
        private static readonly Dictionary<string, Listener> sListeners = new Dictionary<string, Listener>();
        private static long sLastTimetoken;

        public static JsonObject Handle(string call, JsonObject body)
        {
            lock (sLock)
            {
                switch (call)
                {
                    case "publish":
                        return new JsonObject { ["timetoken"] = Publish(Blueprints.Str(body, "channel"), body["message"], Blueprints.Str(body, "store") != "false") };
                    case "subscribe":
                        return Subscribe(Blueprints.Str(body, "uuid"), body["channels"] as JsonArray, ReadLong(body, "timetoken"));
                    case "history":
                        return History(Blueprints.Str(body, "channel"), ReadLong(body, "start", -1), ReadLong(body, "end", -1), Blueprints.Int(body, "count"), Blueprints.Str(body, "reverse") == "true", Blueprints.Str(body, "include_token") == "true");
                    case "here_now":
                        return new JsonObject { ["uuids"] = HereNow(Blueprints.Str(body, "channel")) };
                    case "where_now":
                        Listener listener;
                        JsonArray channels = new JsonArray();
                        if (sListeners.TryGetValue(Blueprints.Str(body, "uuid"), out listener))
                        {
                            foreach (string channel in listener.Channels)
                            {
                                if (!channel.EndsWith(PresenceSuffix, StringComparison.Ordinal))
                                {
                                    channels.Add(channel);
                                }
                            }
                        }
                        return new JsonObject { ["channels"] = channels };
                    case "time":
                        return new JsonObject { ["timetoken"] = NextTimetoken() };
                }
                return new JsonObject { ["error"] = "unknown call " + call };
            }
        }

        /// <summary>
        /// Sends the message to the channel's listeners and, when inHistory, keeps it for history.
        /// </summary>
        public static long Publish(string channel, JsonNode message, bool inHistory)
        {
            lock (sLock)
            {
                List<Stored> stored;
                if (!sChannels.TryGetValue(channel, out stored))
                {
                    stored = new List<Stored>();
                    sChannels[channel] = stored;
                }
                long timetoken = NextTimetoken();
                stored.Add(new Stored { Timetoken = timetoken, Message = message == null ? null : message.DeepClone(), InHistory = inHistory });
                return timetoken;
            }
        }

        private static JsonObject Subscribe(string uuid, JsonArray channels, long since)
        {
            Listener listener;
            if (!sListeners.TryGetValue(uuid, out listener))
            {
                listener = new Listener();
                sListeners[uuid] = listener;
            }
            HashSet<string> now = new HashSet<string>();
            foreach (JsonNode channel in channels ?? new JsonArray())
            {
                now.Add(Blueprints.ToText(channel));
            }
            foreach (string channel in now)
            {
                if (listener.Channels.Add(channel))
                {
                    SendPresence(channel, uuid, "join");
                }
            }
            foreach (string channel in new List<string>(listener.Channels))
            {
                if (!now.Contains(channel))
                {
                    listener.Channels.Remove(channel);
                    SendPresence(channel, uuid, "leave");
                }
            }

            long timetoken = since;
            JsonArray messages = new JsonArray();
            foreach (string channel in now)
            {
                List<Stored> stored;
                if (!sChannels.TryGetValue(channel, out stored))
                {
                    continue;
                }
                foreach (Stored m in stored)
                {
                    if (m.Timetoken > since)
                    {
                        messages.Add(new JsonObject { ["channel"] = channel, ["message"] = m.Message == null ? null : m.Message.DeepClone(), ["timetoken"] = m.Timetoken });
                        timetoken = Math.Max(timetoken, m.Timetoken);
                    }
                }
            }
            return new JsonObject { ["timetoken"] = timetoken, ["messages"] = messages };
        }

        private static void SendPresence(string channel, string uuid, string action)
        {
            if (channel.EndsWith(PresenceSuffix, StringComparison.Ordinal))
            {
                return;
            }
            long timetoken = sLastTimetoken + 1;
            JsonObject presence = new JsonObject
            {
                ["action"] = action,
                ["timestamp"] = timetoken / 10000000,
                ["uuid"] = uuid,
                ["occupancy"] = HereNow(channel).Count,
            };
            Publish(channel + PresenceSuffix, presence, false);
        }

        private static JsonArray HereNow(string channel)
        {
            JsonArray uuids = new JsonArray();
            foreach (KeyValuePair<string, Listener> pair in sListeners)
            {
                if (pair.Value.Channels.Contains(channel))
                {
                    uuids.Add(pair.Key);
                }
            }
            return uuids;
        }

        /// <summary>
        /// Up to count kept messages, oldest first. start is exclusive and end inclusive; -1 leaves
        /// a bound open, and start alone takes the messages before it. Without reverse the newest
        /// messages of the range are taken, with reverse the oldest.
        /// </summary>
        private static JsonObject History(string channel, long start, long end, int count, bool reverse, bool includeToken)
        {
            List<Stored> stored;
            List<Stored> range = new List<Stored>();
            if (sChannels.TryGetValue(channel, out stored))
            {
                bool hasStart = start >= 0;
                bool hasEnd = end >= 0;
                foreach (Stored m in stored)
                {
                    bool inRange = hasStart && hasEnd && start < end
                        ? m.Timetoken > start && m.Timetoken <= end
                        : (!hasStart || m.Timetoken < start) && (!hasEnd || m.Timetoken >= end);
                    if (m.InHistory && inRange)
                    {
                        range.Add(m);
                    }
                }
            }
            int take = count > 0 ? Math.Min(count, range.Count) : range.Count;
            List<Stored> page = reverse ? range.GetRange(0, take) : range.GetRange(range.Count - take, take);
            JsonArray messages = new JsonArray();
            foreach (Stored m in page)
            {
                JsonNode message = m.Message == null ? null : m.Message.DeepClone();
                messages.Add(includeToken ? new JsonObject { ["message"] = message, ["timetoken"] = m.Timetoken } : message);
            }
            return new JsonObject
            {
                ["messages"] = messages,
                ["start"] = page.Count > 0 ? page[0].Timetoken : 0,
                ["end"] = page.Count > 0 ? page[page.Count - 1].Timetoken : 0,
            };
        }

        private static long ReadLong(JsonObject body, string key, long fallback = 0)
        {
            long value;
            return long.TryParse(Blueprints.Str(body, key), out value) ? value : fallback;
        }

        private static long NextTimetoken()
        {
            long now = (DateTime.UtcNow - DateTime.UnixEpoch).Ticks;
            sLastTimetoken = Math.Max(now, sLastTimetoken + 1);
            return sLastTimetoken;
        }
    }
}
