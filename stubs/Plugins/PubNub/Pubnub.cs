// Stand-in for the PubNub Unity SDK 3.x: an in-process hub; what one client publishes reaches the subscribers of that channel in this process, and history returns it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PubNubMessaging.Core
{
    /// <summary>
    /// Callbacks get the SDK's JSON texts: a message as [message, "timetoken", "channel"], a
    /// history page as [[messages], start, end, "channel"] (with includeToken each entry is
    /// {"message": ..., "timetoken": ...}), a status as [1, "text", "channel"]. Timetokens count
    /// 100 ns units since 1970. Callbacks run during the call that causes them.
    /// </summary>
    public class Pubnub
    {
        private sealed class StoredMessage
        {
            public long timetoken;
            public object message;
        }

        private sealed class Subscription
        {
            public Pubnub client;
            public Action<string> messageCallback;
        }

        private const string PresenceSuffix = "-pnpres";

        private static readonly Dictionary<string, List<Subscription>> subscribers = new Dictionary<string, List<Subscription>>();
        private static readonly Dictionary<string, List<StoredMessage>> history = new Dictionary<string, List<StoredMessage>>();
        private static long lastTimetoken;

        public static GameObject SetGameObject { get; set; }

        public string SessionUUID { get; set; }
        public int SubscribeTimeout { get; set; }
        public int NonSubscribeTimeout { get; set; }
        public int NetworkCheckMaxRetries { get; set; }
        public int NetworkCheckRetryInterval { get; set; }
        public int LocalClientHeartbeatInterval { get; set; }
        public bool EnableResumeOnReconnect { get; set; }
        public bool EnableJsonEncodingForPublish { get; set; }
        public string AuthenticationKey { get; set; }

        public Pubnub(string publishKey, string subscribeKey, string secretKey, string cipherKey, bool sslOn)
        {
            SessionUUID = Guid.NewGuid().ToString();
            EnableJsonEncodingForPublish = true;
        }

        public void Time<T>(Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            Reply(userCallback, "[" + NextTimetoken() + "]");
        }

        public void Subscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<PubnubClientError> errorCallback)
        {
            string[] channels = SplitChannels(channel);
            if (channels.Length == 0)
            {
                Fail(errorCallback, "Missing channel");
                return;
            }
            foreach (string name in channels)
            {
                AddSubscriber(name, userCallback);
                Reply(connectCallback, Status(1, "Connected", name));
                SendPresence(name, "join");
            }
        }

        public void Unsubscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<T> disconnectCallback, Action<PubnubClientError> errorCallback)
        {
            foreach (string name in SplitChannels(channel))
            {
                if (!RemoveSubscriber(name))
                {
                    Fail(errorCallback, "Channel not subscribed: " + name);
                    continue;
                }
                Reply(userCallback, Status(1, "Channel Unsubscribed from " + name, name));
                Reply(disconnectCallback, Status(0, "Unsubscribed from " + name, name));
                SendPresence(name, "leave");
            }
        }

        public void Presence<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<PubnubClientError> errorCallback)
        {
            foreach (string name in SplitChannels(channel))
            {
                AddSubscriber(name + PresenceSuffix, userCallback);
                Reply(connectCallback, Status(1, "Presence Connected", name));
            }
        }

        public void PresenceUnsubscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<T> disconnectCallback, Action<PubnubClientError> errorCallback)
        {
            foreach (string name in SplitChannels(channel))
            {
                if (!RemoveSubscriber(name + PresenceSuffix))
                {
                    Fail(errorCallback, "Presence not subscribed: " + name);
                    continue;
                }
                Reply(userCallback, Status(1, "Presence Unsubscribed from " + name, name));
                Reply(disconnectCallback, Status(0, "Presence Unsubscribed from " + name, name));
            }
        }

        /// <summary>
        /// Delivers the message to every subscriber of the channel and, when storeInHistory is set,
        /// keeps it for DetailedHistory. With JSON encoding off, a string message is sent as the
        /// JSON it holds (or as a JSON string when it holds none).
        /// </summary>
        public void Publish<T>(string channel, object message, bool storeInHistory, Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            if (string.IsNullOrEmpty(channel) || message == null)
            {
                Fail(errorCallback, "Missing channel or message");
                return;
            }
            object payload = message;
            if (!EnableJsonEncodingForPublish && message is string)
            {
                payload = ParseOrKeep((string)message);
            }
            long timetoken = NextTimetoken();
            if (storeInHistory)
            {
                List<StoredMessage> stored;
                if (!history.TryGetValue(channel, out stored))
                {
                    stored = new List<StoredMessage>();
                    history[channel] = stored;
                }
                stored.Add(new StoredMessage { timetoken = timetoken, message = payload });
            }
            Deliver(channel, payload, timetoken);
            Reply(userCallback, MiniJSON.Json.Serialize(new List<object> { 1, "Sent", timetoken.ToString() }));
        }

        public void DetailedHistory<T>(string channel, int count, Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            DetailedHistory(channel, -1, -1, count, false, false, userCallback, errorCallback);
        }

        /// <summary>
        /// Up to count stored messages, oldest first. start is exclusive and end inclusive; -1
        /// leaves a bound open, and start alone takes the messages before it. Without reverse the
        /// newest messages of the range are taken, with reverse the oldest.
        /// </summary>
        public void DetailedHistory<T>(string channel, long start, long end, int count, bool reverse, bool includeToken, Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            if (string.IsNullOrEmpty(channel))
            {
                Fail(errorCallback, "Missing channel");
                return;
            }
            List<StoredMessage> stored;
            IEnumerable<StoredMessage> range = history.TryGetValue(channel, out stored) ? stored : Enumerable.Empty<StoredMessage>();
            bool hasStart = start >= 0;
            bool hasEnd = end >= 0;
            if (hasStart && hasEnd && start < end)
            {
                range = range.Where(m => m.timetoken > start && m.timetoken <= end);
            }
            else
            {
                if (hasStart)
                {
                    range = range.Where(m => m.timetoken < start);
                }
                if (hasEnd)
                {
                    range = range.Where(m => m.timetoken >= end);
                }
            }
            List<StoredMessage> all = range.ToList();
            int take = count > 0 ? Math.Min(count, all.Count) : all.Count;
            List<StoredMessage> page = reverse ? all.Take(take).ToList() : all.Skip(all.Count - take).ToList();

            List<object> messages = new List<object>();
            foreach (StoredMessage m in page)
            {
                if (includeToken)
                {
                    messages.Add(new Dictionary<string, object> { { "message", m.message }, { "timetoken", m.timetoken } });
                }
                else
                {
                    messages.Add(m.message);
                }
            }
            long first = page.Count > 0 ? page[0].timetoken : 0;
            long last = page.Count > 0 ? page[page.Count - 1].timetoken : 0;
            Reply(userCallback, MiniJSON.Json.Serialize(new List<object> { messages, first, last, channel }));
        }

        public void HereNow<T>(string channel, bool showUUIDList, bool includeUserState, Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            List<object> uuids = new List<object>();
            List<Subscription> list;
            if (subscribers.TryGetValue(channel, out list))
            {
                foreach (Subscription s in list)
                {
                    if (!uuids.Contains(s.client.SessionUUID))
                    {
                        uuids.Add(s.client.SessionUUID);
                    }
                }
            }
            Dictionary<string, object> result = new Dictionary<string, object>
            {
                { "status", 200 },
                { "message", "OK" },
                { "service", "Presence" },
                { "occupancy", uuids.Count },
            };
            if (showUUIDList)
            {
                result["uuids"] = uuids;
            }
            Reply(userCallback, MiniJSON.Json.Serialize(new List<object> { result, channel }));
        }

        public void WhereNow<T>(string uuid, Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            List<object> channels = new List<object>();
            foreach (KeyValuePair<string, List<Subscription>> pair in subscribers)
            {
                if (!pair.Key.EndsWith(PresenceSuffix) && pair.Value.Exists(s => s.client.SessionUUID == uuid))
                {
                    channels.Add(pair.Key);
                }
            }
            Dictionary<string, object> result = new Dictionary<string, object>
            {
                { "status", 200 },
                { "message", "OK" },
                { "service", "Presence" },
                { "payload", new Dictionary<string, object> { { "channels", channels } } },
            };
            Reply(userCallback, MiniJSON.Json.Serialize(new List<object> { result, uuid }));
        }

        public void ChangeUUID(string newUUID)
        {
            SessionUUID = newUUID;
        }

        /// <summary>
        /// Drops every subscription of this client; it receives nothing more.
        /// </summary>
        public void EndPendingRequests()
        {
            foreach (List<Subscription> list in subscribers.Values)
            {
                list.RemoveAll(s => s.client == this);
            }
        }

        private void AddSubscriber<T>(string channel, Action<T> callback)
        {
            List<Subscription> list;
            if (!subscribers.TryGetValue(channel, out list))
            {
                list = new List<Subscription>();
                subscribers[channel] = list;
            }
            list.RemoveAll(s => s.client == this);
            list.Add(new Subscription { client = this, messageCallback = text => Reply(callback, text) });
        }

        private bool RemoveSubscriber(string channel)
        {
            List<Subscription> list;
            return subscribers.TryGetValue(channel, out list) && list.RemoveAll(s => s.client == this) > 0;
        }

        private static void Deliver(string channel, object payload, long timetoken)
        {
            List<Subscription> list;
            if (!subscribers.TryGetValue(channel, out list))
            {
                return;
            }
            string text = MiniJSON.Json.Serialize(new List<object> { payload, timetoken.ToString(), channel });
            foreach (Subscription s in list.ToArray())
            {
                s.messageCallback(text);
            }
        }

        private void SendPresence(string channel, string action)
        {
            List<Subscription> list;
            int occupancy = subscribers.TryGetValue(channel, out list) ? list.Select(s => s.client.SessionUUID).Distinct().Count() : 0;
            long timetoken = NextTimetoken();
            Dictionary<string, object> presence = new Dictionary<string, object>
            {
                { "action", action },
                { "timestamp", timetoken / 10000000 },
                { "uuid", SessionUUID },
                { "occupancy", occupancy },
            };
            Deliver(channel + PresenceSuffix, presence, timetoken);
        }

        private static object ParseOrKeep(string text)
        {
            string trimmed = text.Trim();
            if (trimmed.Length > 0 && (trimmed[0] == '{' || trimmed[0] == '['))
            {
                object parsed = MiniJSON.Json.Deserialize(trimmed);
                if (parsed != null)
                {
                    return parsed;
                }
            }
            return text;
        }

        private static string Status(int code, string text, string channel)
        {
            return MiniJSON.Json.Serialize(new List<object> { code, text, channel });
        }

        private static string[] SplitChannels(string channel)
        {
            if (string.IsNullOrEmpty(channel))
            {
                return new string[0];
            }
            return channel.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).Where(c => c.Length > 0).ToArray();
        }

        private static long NextTimetoken()
        {
            long now = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks;
            lastTimetoken = Math.Max(now, lastTimetoken + 1);
            return lastTimetoken;
        }

        private static void Reply<T>(Action<T> callback, string text)
        {
            if (callback != null)
            {
                callback((T)(object)text);
            }
        }

        private static void Fail(Action<PubnubClientError> errorCallback, string description)
        {
            if (errorCallback != null)
            {
                errorCallback(new PubnubClientError(description));
            }
        }
    }
}
