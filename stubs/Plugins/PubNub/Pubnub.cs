// Stand-in for the PubNub Unity SDK 3.x: the service is the game server stand-in's PubNub hub (POST pubnub/{call}) at the client's server address on 127.0.0.1, so what one client publishes reaches the subscribers of that channel in every client, the server's pushes reach their player, and history returns what was kept.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace PubNubMessaging.Core
{
    /// <summary>
    /// Callbacks get the SDK's JSON texts: a message as [message, "timetoken", "channel"], a
    /// history page as [[messages], start, end, "channel"] (with includeToken each entry is
    /// {"message": ..., "timetoken": ...}), a status as [1, "text", "channel"]. Timetokens count
    /// 100 ns units since 1970. Requests run in the background; callbacks run on the main loop
    /// (from a PubnubCallbacks component on SetGameObject). Subscribed channels are polled every
    /// PollSeconds; a channel's connect callback runs once the hub has it.
    /// </summary>
    public class Pubnub
    {
        private const float PollSeconds = 0.1f;
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        private readonly object sync = new object();
        private readonly string url;
        private readonly Dictionary<string, Action<string>> channels = new Dictionary<string, Action<string>>();
        private readonly Dictionary<string, Action<string>> connecting = new Dictionary<string, Action<string>>();
        private readonly PubnubCallbacks callbacks;
        private long timetoken;
        private bool polling;
        private volatile bool ended;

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
            url = SessionManager.ReadServerUrl() + "pubnub/";
            GameObject host = SetGameObject;
            if (host == null)
            {
                host = new GameObject("PubnubGameObject");
                UnityEngine.Object.DontDestroyOnLoad(host);
            }
            callbacks = host.AddComponent<PubnubCallbacks>();
            callbacks.client = this;
        }

        public void Time<T>(Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            Send("time", new Dictionary<string, object>(), reply => Reply(userCallback, "[" + reply["timetoken"] + "]"), errorCallback);
        }

        public void Subscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<PubnubClientError> errorCallback)
        {
            string[] names = SplitChannels(channel);
            if (names.Length == 0)
            {
                Fail(errorCallback, "Missing channel");
                return;
            }
            foreach (string name in names)
            {
                Listen(name, userCallback, connectCallback);
            }
        }

        public void Unsubscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<T> disconnectCallback, Action<PubnubClientError> errorCallback)
        {
            foreach (string name in SplitChannels(channel))
            {
                if (!StopListening(name))
                {
                    Fail(errorCallback, "Channel not subscribed: " + name);
                    continue;
                }
                Reply(userCallback, Status(1, "Channel Unsubscribed from " + name, name));
                Reply(disconnectCallback, Status(0, "Unsubscribed from " + name, name));
            }
        }

        public void Presence<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<PubnubClientError> errorCallback)
        {
            foreach (string name in SplitChannels(channel))
            {
                Listen(name + "-pnpres", userCallback, connectCallback);
            }
        }

        public void PresenceUnsubscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<T> disconnectCallback, Action<PubnubClientError> errorCallback)
        {
            foreach (string name in SplitChannels(channel))
            {
                if (!StopListening(name + "-pnpres"))
                {
                    Fail(errorCallback, "Presence not subscribed: " + name);
                    continue;
                }
                Reply(userCallback, Status(1, "Presence Unsubscribed from " + name, name));
                Reply(disconnectCallback, Status(0, "Presence Unsubscribed from " + name, name));
            }
        }

        /// <summary>
        /// Sends the message to every subscriber of the channel and, when storeInHistory is set,
        /// has it kept for DetailedHistory. With JSON encoding off, a string message is sent as the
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
            Dictionary<string, object> body = new Dictionary<string, object> { { "channel", channel }, { "message", payload }, { "store", storeInHistory }, { "uuid", SessionUUID } };
            Send("publish", body, reply => Reply(userCallback, MiniJSON.Json.Serialize(new List<object> { 1, "Sent", reply["timetoken"].ToString() })), errorCallback);
        }

        public void DetailedHistory<T>(string channel, int count, Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            DetailedHistory(channel, -1, -1, count, false, false, userCallback, errorCallback);
        }

        /// <summary>
        /// Up to count kept messages, oldest first. start is exclusive and end inclusive; -1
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
            Dictionary<string, object> body = new Dictionary<string, object>
            {
                { "channel", channel }, { "start", start }, { "end", end }, { "count", count }, { "reverse", reverse }, { "include_token", includeToken },
            };
            Send("history", body, reply => Reply(userCallback, MiniJSON.Json.Serialize(new List<object> { reply["messages"], reply["start"], reply["end"], channel })), errorCallback);
        }

        public void HereNow<T>(string channel, bool showUUIDList, bool includeUserState, Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            Send("here_now", new Dictionary<string, object> { { "channel", channel } }, reply =>
            {
                List<object> uuids = (List<object>)reply["uuids"];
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
            }, errorCallback);
        }

        public void WhereNow<T>(string uuid, Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            Send("where_now", new Dictionary<string, object> { { "uuid", uuid } }, reply =>
            {
                Dictionary<string, object> result = new Dictionary<string, object>
                {
                    { "status", 200 },
                    { "message", "OK" },
                    { "service", "Presence" },
                    { "payload", new Dictionary<string, object> { { "channels", reply["channels"] } } },
                };
                Reply(userCallback, MiniJSON.Json.Serialize(new List<object> { result, uuid }));
            }, errorCallback);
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
            lock (sync)
            {
                channels.Clear();
                connecting.Clear();
            }
            if (!ended)
            {
                ended = true;
                Post("subscribe", new Dictionary<string, object> { { "uuid", SessionUUID }, { "channels", new List<object>() }, { "timetoken", timetoken } });
            }
            if (callbacks != null)
            {
                UnityEngine.Object.Destroy(callbacks);
            }
        }

        /// <summary>The callbacks' component is gone (its object destroyed): this client ends.</summary>
        internal void OnCallbacksDestroyed()
        {
            ended = true;
        }

        private void Listen<T>(string channel, Action<T> callback, Action<T> connectCallback)
        {
            lock (sync)
            {
                channels[channel] = text => Reply(callback, text);
                connecting[channel] = text => Reply(connectCallback, text);
                if (polling || ended)
                {
                    return;
                }
                polling = true;
                // the messages published from now on
                timetoken = (DateTime.UtcNow - DateTime.UnixEpoch).Ticks;
            }
            Task.Run(Poll);
        }

        private bool StopListening(string channel)
        {
            lock (sync)
            {
                connecting.Remove(channel);
                return channels.Remove(channel);
            }
        }

        /// <summary>
        /// Asks the hub for the messages of the subscribed channels after the last timetoken, every
        /// PollSeconds until the client ends.
        /// </summary>
        private async Task Poll()
        {
            while (!ended)
            {
                string[] names;
                long since;
                lock (sync)
                {
                    names = channels.Keys.ToArray();
                    since = timetoken;
                }
                Dictionary<string, object> body = new Dictionary<string, object> { { "uuid", SessionUUID }, { "channels", names.Cast<object>().ToList() }, { "timetoken", since } };
                Dictionary<string, object> reply = await Request("subscribe", body);
                if (reply != null && !ended)
                {
                    lock (sync)
                    {
                        timetoken = Convert.ToInt64(reply["timetoken"]);
                    }
                    callbacks.Enqueue(() => Deliver(names, (List<object>)reply["messages"]));
                }
                await Task.Delay(TimeSpan.FromSeconds(PollSeconds));
            }
        }

        /// <summary>
        /// On the main loop: the connect callbacks of the channels the hub now has, then each
        /// message to its channel's callback (if still subscribed).
        /// </summary>
        private void Deliver(string[] names, List<object> messages)
        {
            foreach (string name in names)
            {
                Action<string> connect;
                lock (sync)
                {
                    if (!connecting.TryGetValue(name, out connect))
                    {
                        continue;
                    }
                    connecting.Remove(name);
                }
                connect(Status(1, name.EndsWith("-pnpres", StringComparison.Ordinal) ? "Presence Connected" : "Connected", name));
            }
            foreach (object item in messages)
            {
                Dictionary<string, object> m = (Dictionary<string, object>)item;
                string channel = (string)m["channel"];
                Action<string> callback;
                lock (sync)
                {
                    if (!channels.TryGetValue(channel, out callback))
                    {
                        continue;
                    }
                }
                callback(MiniJSON.Json.Serialize(new List<object> { m["message"], m["timetoken"].ToString(), channel }));
            }
        }

        /// <summary>
        /// Sends the call in the background; its answer (or the error) comes on the main loop.
        /// </summary>
        private void Send(string call, Dictionary<string, object> body, Action<Dictionary<string, object>> onReply, Action<PubnubClientError> errorCallback)
        {
            Task.Run(async () =>
            {
                Dictionary<string, object> reply = await Request(call, body);
                callbacks.Enqueue(() =>
                {
                    if (reply == null || reply.ContainsKey("error"))
                    {
                        Fail(errorCallback, "PubNub " + call + " failed");
                    }
                    else
                    {
                        onReply(reply);
                    }
                });
            });
        }

        private void Post(string call, Dictionary<string, object> body)
        {
            Task.Run(() => Request(call, body));
        }

        private async Task<Dictionary<string, object>> Request(string call, Dictionary<string, object> body)
        {
            try
            {
                StringContent content = new StringContent(MiniJSON.Json.Serialize(body), Encoding.UTF8, "application/json");
                using (HttpResponseMessage response = await http.PostAsync(url + call, content))
                {
                    return MiniJSON.Json.Deserialize(await response.Content.ReadAsStringAsync()) as Dictionary<string, object>;
                }
            }
            catch (Exception)
            {
                return null;
            }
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

    /// <summary>
    /// Runs a Pubnub client's callbacks on the main loop, as the SDK does from its game object.
    /// </summary>
    public class PubnubCallbacks : MonoBehaviour
    {
        internal Pubnub client;
        private readonly ConcurrentQueue<Action> pending = new ConcurrentQueue<Action>();

        internal void Enqueue(Action callback)
        {
            pending.Enqueue(callback);
        }

        private void Update()
        {
            Action callback;
            while (pending.TryDequeue(out callback))
            {
                callback();
            }
        }

        private void OnDestroy()
        {
            if (client != null)
            {
                client.OnCallbacksDestroyed();
            }
        }
    }
}
