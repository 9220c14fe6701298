/*
 * Wraps a PubNub client as a Unity component that other code reaches through the static Instance.
 * Keys come from server settings once the session has loaded them, and Update keeps retrying until
 * then; Setup then builds the client and starts a coroutine that probes the server clock every ten
 * seconds. Subscriptions are remembered per channel in three dictionaries, so that a reconnect, a
 * scene load or an app resume can subscribe to all of them again in one call. Client callbacks
 * only enqueue raw JSON records, and Update drains them on the main thread, where ProcessRecord
 * decodes each one and hands it to that channel's handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PubNubMessaging.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class PubNubManager : MonoBehaviour
{
    #region "PublishMessage Class"
    /// <summary>
    /// Pairs a target channel with its payload so that Publish can queue sends and PublishCoroutine
    /// can space them out.
    /// </summary>
    class PublishMessage
    {
        public string channel;
        public object message;

        public PublishMessage(string channel, object message)
        {
            this.channel = channel;
            this.message = message;
        }
    }
    #endregion "PublishMessage Class"

    /// <summary>
    /// Number of messages requested per History call.
    /// </summary>
    public const int MESSAGES_PER_PAGE = 50;

    // Storage
    protected bool ssl = true;
    protected bool resumeOnReconnect = true;

    protected string cipherKey = string.Empty;
    protected string publishKey = string.Empty;
    protected string subscribeKey = string.Empty;
    protected string uuid = Guid.NewGuid().ToString();
    /// <summary>
    /// These timeouts, retry settings and the heartbeat interval are copied onto the client in
    /// Setup, so changing them afterwards affects only the next client built.
    /// </summary>
    protected int subscribeTimeoutInSeconds = 120;
    protected int operationTimeoutInSeconds = 45;
    protected int networkMaxRetries = 50;
    protected int networkRetryIntervalInSeconds = 10;
    protected int heartbeatIntervalInSeconds = 10;
    public bool Enabled = true;

    /// <summary>
    /// Filled from client callbacks and emptied in Update; presence records are cleared there
    /// without being read.
    /// </summary>
    protected Queue<string> recordQueue = new Queue<string>();
    protected Queue<string> presenceRecordQueue = new Queue<string>();

    protected PubNubMessaging.Core.Pubnub pubnub;
    protected bool storeInHistory = true;
    /// <summary>
    /// A handler returns true when it accepts a message, and ProcessRecord counts those true
    /// results.
    /// </summary>
    public delegate bool MessageHandler(string message, DateTime dateTime);

    /// <summary>
    /// All three dictionaries are keyed by channel name and filled together in Subscribe; the keys
    /// of MessageHandelers are the channel list that ForceResubscribe subscribes again.
    /// </summary>
    protected Dictionary<string, MessageHandler> MessageHandelers = new Dictionary<string, MessageHandler>();
    protected Dictionary<string, Action> UnsubscribeHandlers = new Dictionary<string, Action>();
    protected Dictionary<string, double> MessageThresholds = new Dictionary<string, double>();

    /// <summary>
    /// The last single message and its raw timetoken, kept so that ProcessRecord can drop an
    /// identical record that arrives twice.
    /// </summary>
    protected string lastMessageString = string.Empty;
    public bool IsResubscribing { get; set; }
    #region "Static Variables"
    /// <summary>
    /// Assigned in Start, so Instance is null before the first Start runs.
    /// </summary>
    protected static PubNubManager _instance = null;
    #endregion "Static Variables"

    #region "Publish Queue"
    private Queue<PublishMessage> publishQueue = new Queue<PublishMessage>();
    #endregion "Publish Queue"

    #region "Coroutine Savers"
    private Coroutine checkTime = null;
    private Coroutine publishCoroutine = null;
    #endregion "Coroutine Savers"

    /// <summary>
    /// Counts Time requests sent minus replies received; CheckTime and TimeCallback use it to
    /// detect a missed reply.
    /// </summary>
    private int lostConnectionCount = 0;

    public static PubNubManager Instance { get { return _instance; } }
    public bool Initialized;
    /// <summary>
    /// Stays false until SettingLoaded runs, and until then Update calls InitPubNub every frame.
    /// </summary>
    protected bool ReadyToInitialize = false;

    protected double lastMessageTimeStamp = 0;



    #region "Default Events Handlers"
    protected virtual void Awake()
    {
        // Subscribed here and removed in OnDestroy, so a destroyed manager is not called on later
        // scene loads.
        SceneManager.sceneLoaded += OnLevelLoaded;
    }

    public void OnDestroy()
    {
		SceneManager.sceneLoaded -= OnLevelLoaded;
    }

    /// <summary>
    /// Default initializer
    /// </summary>
    protected virtual void Start()
    {
        _instance = this;
        IsResubscribing = false;
       
    }
    #endregion "Default Events Handlers"

    #region "PubNub Init"
    /// <summary>
    /// Decrypts the publish and subscribe keys from the server settings dictionary and marks the
    /// manager ready; Setup must run after this so the client is built with these keys.
    /// </summary>
    protected void SettingLoaded(Dictionary<string, object> dict)
    {
        
        MisaFen.XorCrypto crypto = new MisaFen.XorCrypto();
        publishKey = crypto.Decrypt(MisaFen.TFUtils.LoadString(dict, "pnpub"));
        subscribeKey = crypto.Decrypt(MisaFen.TFUtils.LoadString(dict, "pnsub"));

        ReadyToInitialize = true;
    }
    /// <summary>
    /// Initializer
    /// </summary>
    protected void Setup()
    {
        // Builds at most one client: a second call does nothing while pubnub is set, and nothing
        // happens at all when the manager is disabled.
        if (pubnub == null && Enabled)
        {
            // The game object is handed to the library before the client is constructed.
            PubNubMessaging.Core.Pubnub.SetGameObject = this.gameObject;

            pubnub = new PubNubMessaging.Core.Pubnub(publishKey, subscribeKey, string.Empty, cipherKey, ssl);
            
            pubnub.SessionUUID = uuid;
            pubnub.SubscribeTimeout = subscribeTimeoutInSeconds;
            pubnub.NonSubscribeTimeout = operationTimeoutInSeconds;
            pubnub.NetworkCheckMaxRetries = networkMaxRetries;
            pubnub.NetworkCheckRetryInterval = networkRetryIntervalInSeconds;
            pubnub.LocalClientHeartbeatInterval = heartbeatIntervalInSeconds;
            pubnub.EnableResumeOnReconnect = resumeOnReconnect;
            pubnub.EnableJsonEncodingForPublish = false;

            // Authenticates with the current multiplayer session token, so a client rebuilt by
            // Reset picks up whatever token is current at that time.
            pubnub.AuthenticationKey = ICMultiplayer.sessionToken;

            
            // The coroutine handle is stored so ResetPubnubInstance can stop it when the client is
            // discarded.
            checkTime = StartCoroutine(CheckTime());

            Initialized = true;
        }
    }


	/// <summary>
	/// Connection watchdog: every ten seconds it counts one more request and asks the server for
	/// its time. If every request gets a reply, the count goes 1 then 0 each round. If one reply
	/// never arrives, the next round raises the count to 2, the reply lowers it only to 1, and
	/// TimeCallback then resets the client.
	/// </summary>
	IEnumerator CheckTime() {
		while (true) {
			lostConnectionCount++;
			pubnub.Time<string>(TimeCallback, TimeErrorCallback);
			yield return new WaitForSeconds(10);
		}
	}

    void TimeCallback(string result)
    {
        // A value still above zero after this reply means at least one earlier request went
        // unanswered, so the client is rebuilt and the count starts again from zero.
        lostConnectionCount--;
        if (lostConnectionCount > 0)
        {
            Reset();
            lostConnectionCount = 0;
        }
    }
    /// <summary>
    /// Logs the failure only and leaves the counter as it is, so a failed request is treated the
    /// same as a missing reply on the next successful tick.
    /// </summary>
    void TimeErrorCallback(PubnubClientError pubnubError)
    {
        Debug.LogWarning("PubNubManager::TimeErrorCallback " + pubnubError.Description);
    }
    #endregion "PubNub Init"

    /// <summary>
    /// Returns false with no log when the manager is disabled, and with an error log when the
    /// client is not built yet; every public API call checks this first.
    /// </summary>
    protected bool IsEnabled()
    {
        if (!Enabled) return false;
        if (!Initialized)
        {
            Debug.LogError("PubNub not initialized yet");
            return false;
        }
        return true;
    }
    /// <summary>
    /// Rebuilds the client from scratch: the old client ends its pending requests, Initialized is
    /// cleared so InitPubNub builds again, and all known channels are subscribed again.
    /// </summary>
    public void Reset()
    {
        ResetPubnubInstance();
        Initialized = false;
        InitPubNub();
        ForceResubscribe();
    }

    /// <summary>
    /// Joins every subscribed channel into one comma-separated string, for example channels a and b
    /// give "a,b", and subscribes to all of them in one call. Nothing is sent when no channel is
    /// known. IsResubscribing stays true until the connect or error callback clears it.
    /// </summary>
    public void ForceResubscribe()
    {
        string channels = string.Empty;
        foreach(KeyValuePair<string, MessageHandler> pair in MessageHandelers)
        {
            if (channels != string.Empty) channels = channels + "," + pair.Key;
            else channels = pair.Key;
        }
        if(channels != string.Empty)
        {
            IsResubscribing = true;
            pubnub.Subscribe<string>(channels, ProcessChannelMessage, OnResubscribeConnect, OnResubscribeError);
        }
        
    }
    #region "PubNub API Calls"
    /// <summary>
    /// Registers the handlers for a channel and subscribes to it. A channel that is already
    /// registered is ignored, with its first handlers kept. A threshold above zero makes
    /// ProcessRecord drop single messages whose raw timetoken is below it; when no connect handler
    /// is given, the connect status is logged instead.
    /// </summary>
    public void Subscribe(string Channel, MessageHandler messageHandler, Action<string> connectHandler = null, double messageThreshold = 0, Action unsubscribeHandler = null)
    {
        if (!IsEnabled()) return;
        if (MessageHandelers.ContainsKey(Channel))
        {
            Debug.Log(string.Format("PubNub: Already subscribed to channel: {0}", Channel));
            return;
        }
        MessageHandelers[Channel] = messageHandler;
        UnsubscribeHandlers[Channel] = unsubscribeHandler;
        MessageThresholds[Channel] = messageThreshold;
        Action<string> handler = connectHandler != null ? connectHandler : DisplayConnectStatusMessage;
        pubnub.Subscribe<string>(Channel, ProcessChannelMessage, handler, HandleSubscribeError);
    }

    public virtual void Unsubscribe(string Channel)
    {
        if (!IsEnabled()) return;
        if (!Initialized)
        {
            Debug.LogError("PubNub not initialized yet");
            return;
        }
        // The handler is removed first, so records still queued for this channel are dropped by
        // ProcessRecord. The threshold entry stays and is overwritten by the next Subscribe to the
        // channel.
        MessageHandelers.Remove(Channel);
        if (UnsubscribeHandlers.ContainsKey(Channel))
        {
            if(UnsubscribeHandlers[Channel] != null)
            {
                // The caller's unsubscribe callback runs right away, before the client has
                // confirmed the unsubscribe.
                UnsubscribeHandlers[Channel].Invoke();
            }
            UnsubscribeHandlers.Remove(Channel);
        }

        pubnub.Unsubscribe<string>(Channel,
               UnsubscribeCallback, DisplayConnectStatusMessage, DisplayDisconnectStatusMessage, DisplayErrorMessage);
    }

    /// <summary>
    /// Presence events go to presenceRecordQueue through ProcessChannelPresence.
    /// </summary>
    public void SubscribePresence(string Channel)
    {
        if (!IsEnabled()) return;
        if (!Initialized)
        {
            Debug.LogError("PubNub not initialized yet");
            return;
        }
        // Start listening for messages from PubNub
        pubnub.Presence<string>(Channel, ProcessChannelPresence, DisplayConnectStatusMessage, DisplayErrorMessage);
    }

    public void UnsubscribePresence(string Channel)
    {
        if (!IsEnabled()) return;
        if (!Initialized)
        {
            Debug.LogError("PubNub not initialized yet");
            return;
        }
        pubnub.PresenceUnsubscribe<string>(Channel,
               DisplayReturnMessage, DisplayConnectStatusMessage, DisplayDisconnectStatusMessage, DisplayErrorMessage);

    }

    public void ChangeUUID(string id)
    {
        if (!IsEnabled()) return;
        pubnub.ChangeUUID(id);
    }

    /// <summary>
    /// Sends are queued rather than issued at once. One coroutine drains the queue, and a new one
    /// starts only when none is running.
    /// </summary>
    public void Publish(string channel, object message)
    {
        if (!IsEnabled()) return;
        publishQueue.Enqueue(new PublishMessage(channel, message));
        if (publishCoroutine == null)
        {
            publishCoroutine = StartCoroutine(PublishCoroutine());
        }
    }

    /// <summary>
    /// Sends one queued message every 0.2 seconds, so ten queued messages take about two seconds.
    /// Clearing the handle when the queue is empty lets the next Publish start a new coroutine.
    /// </summary>
    IEnumerator PublishCoroutine()
    {
        while (publishQueue.Count > 0)
        {
            PublishMessage message = publishQueue.Dequeue();
            pubnub.Publish<string>(message.channel, message.message, this.storeInHistory,
            DisplayReturnMessage, DisplayErrorMessage);
            yield return new WaitForSeconds(0.2f);
        }
        publishCoroutine = null;
    }
    public virtual void History(string Channel)
    {
        if (!IsEnabled()) return;
        // The reply goes through the same record queue as live messages; a history reply whose
        // first element is an array is handled as a batch in ProcessRecord.
        pubnub.DetailedHistory<string>(Channel, MESSAGES_PER_PAGE, ProcessChannelHistory, DisplayErrorMessage);
    }
    public void GetCurrentUsers(string Channel, Action<string> callback)
    {
        if (!IsEnabled()) return;
        pubnub.HereNow<string>(Channel, true, true, callback, DisplayErrorMessage);
    }

    public void GetUserChatRooms(Action<string> callback)
    {
        if (!IsEnabled()) return;
        // Looks up the channels that the client's own session UUID is present in.
        pubnub.WhereNow<string>(pubnub.SessionUUID, callback, DisplayErrorMessage);
    }
    #endregion "PubNub API Calls"


    #region "Main Pubnub Handler and private subroutines"
    /// <summary>
    /// These callbacks may run outside the main thread, so they only enqueue the raw record and
    /// leave the handling to Update.
    /// </summary>
    protected void ProcessChannelMessage(string result)
    {
        AddToPubnubResultContainer(result, false);
    }
    protected void ProcessChannelPresence(string result)
    {
        AddToPubnubResultContainer(result, true);
    }

    protected void ProcessChannelHistory(string result)
    {
        AddToPubnubResultContainer(result, false);
    }

    protected void UnsubscribeCallback(string result)
    {
        DisplayReturnMessage(result);
    }

    protected void DisplayReturnMessage(string result)
    {
    }
    /// <summary>
    /// Both the resubscribe connect and error callbacks clear IsResubscribing, so a later scene
    /// load or resume can resubscribe again.
    /// </summary>
    protected void OnResubscribeConnect(string result)
    {
        IsResubscribing = false;
    }
    public void DisplayConnectStatusMessage(string result)
    {
        Debug.Log(string.Format("CONNECT CALLBACK LOG: {0}", result));
    }
    protected void DisplayDisconnectStatusMessage(string result)
    {
        Debug.LogWarning(string.Format("DISCONNECT CALLBACK LOG: {0}", result));
    }
    protected void DisplayErrorMessage(string result)
    {
        Debug.LogWarning(string.Format("ERROR CALLBACK LOG: {0}", result));
    }
    protected void DisplayErrorMessage(PubnubClientError result)
    {
        Debug.LogWarning(result.Description);
    }
    protected void HandleSubscribeError(PubnubClientError result)
    {
        Debug.LogWarning(result.Description);
    }
    protected void OnResubscribeError(PubnubClientError result)
    {
        IsResubscribing = false;
    }
    /// <summary>
    /// Treats the value as seconds after the Unix epoch in UTC and returns local time; for example
    /// 0 gives midnight of 1 January 1970 UTC, shifted to the device time zone.
    /// </summary>
    public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
    {
        // Unix timestamp is seconds past epoch
        System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
        dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
        return dtDateTime;
    }
    #endregion "Main Pubnub Handler and private subroutines"

    /// <summary>
    /// Does nothing once initialized. Otherwise it builds the client only when the session exists
    /// and has loaded its server settings, so it is safe to call every frame until then.
    /// </summary>
    public void InitPubNub()
    {
        if (Initialized) return;
        if(MisaFen.Singleton<SessionManager>.Instance.theSession != null && MisaFen.Singleton<SessionManager>.Instance.theSession.IsServerSettingsLoaded())
        {
            Dictionary<string, object> dict = MisaFen.Singleton<SessionManager>.Instance.theSession.GetServerSettings();
            SettingLoaded(dict);
            Setup();
        }
    }

    /// <summary>
    /// Strings pass through unchanged; any other payload, such as a dictionary decoded from JSON,
    /// is serialized back to JSON text with JsonFx.
    /// </summary>
    protected string MessageToString(object m)
    {
        string result;
        if (m.GetType() == typeof(string))
        {
            result = m.ToString();
        }
        else
        {
            result = JsonFx.Json.JsonWriter.Serialize(m);
        }
        return result;
    }
    /// <summary>
    /// Drains all queued records on the main thread each frame, so message handlers always run on
    /// the Unity thread.
    /// </summary>
    protected virtual void Update()
    {
        if (!ReadyToInitialize)
        {
            InitPubNub();
        }
        if (!Initialized) return;
        if (pubnub == null) return;

        try
        {
            if (recordQueue.Count > 0)
            {
                string currentRecord = string.Empty;
                while (recordQueue.Count > 0)
                {
                    currentRecord = recordQueue.Dequeue();

                    ProcessRecord(currentRecord);
                }
            }
            if (presenceRecordQueue.Count > 0)
            {
                presenceRecordQueue.Clear();
            }
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Decodes one record, a JSON array in which element 0 is the payload and element 1 is the
    /// timetoken. When element 0 is an array and element 2 is not a string, the record is a batch
    /// with its channel in element 3; otherwise element 2 is the channel. The result is how many
    /// messages the channel's handler accepted, and records for unknown channels give 0.
    /// </summary>
    protected int ProcessRecord(string currentRecord, bool addToTop = false)
    {
        int result = 0;
        if (currentRecord == null) return result;

        object[] jsonMessage = JsonFx.Json.JsonReader.Deserialize<object[]>(currentRecord);

        if (jsonMessage == null) return result;
        if (jsonMessage.Length < 3) return result;

        bool isArray = false;
        object[] messages = jsonMessage[0] as object[];
        if (messages != null && !(jsonMessage[2] is string))
        {
            if (messages.Length == 0) return result;
            isArray = true;
        }

        double timeStamp = Convert.ToDouble(jsonMessage[1]);

        // Timetokens count units of 100 nanoseconds, so dividing by 10,000,000 gives seconds; for
        // example 14,000,000,000,000,000 becomes 1,400,000,000 seconds. Every message in a batch
        // gets this same time.
        DateTime datetime = UnixTimeStampToDateTime(timeStamp / 10000000);

        string channel = string.Empty;
        if (isArray)
        {
            if (jsonMessage.Length < 4) return result;
            channel = (string)jsonMessage[3];
        }
        else channel = (string)jsonMessage[2];

        if (!MessageHandelers.ContainsKey(channel)) return result;

        if (isArray)
        {
            object[] messageList = (object[])jsonMessage[0];

            // With addToTop the batch is passed newest-last-first, from the end of the array to
            // the start; otherwise it is passed in array order.
            if (addToTop)
            {
                // backwards
                for (int i = messageList.Length - 1; i >= 0; i--)
                {

                    if (MessageHandelers[channel].Invoke(MessageToString(messageList[i]), datetime))
                    {
                        result++;
                    }
                }
            }
            else
            {
                // forwards
                for (int i = 0; i < messageList.Length; i++)
                {

                    if (MessageHandelers[channel].Invoke(MessageToString(messageList[i]), datetime))
                    {
                        result++;
                    }
                }
            }
        }
        else
        {
            string message = MessageToString(jsonMessage[0]);
            // The threshold is compared with the raw timetoken and not with seconds, and it
            // applies only to single messages, never to batches.
            if (MessageThresholds[channel] > 0)
            {
                double messageTime = Convert.ToDouble(jsonMessage[1]);
                if (messageTime < MessageThresholds[channel])
                {
                    return result;
                }
            }
            // A record with the same timetoken and the same text as the previous single message is
            // dropped, so a message delivered twice reaches the handler once.
            if (lastMessageTimeStamp == timeStamp && message.Equals(lastMessageString))
            {
                return result;
            }
            lastMessageString = message;
            lastMessageTimeStamp = timeStamp;
            if (MessageHandelers[channel].Invoke(message, datetime))
            {
                result++;
            }
        }

        return result;
    }


    protected void AddToPubnubResultContainer(string result, bool isPresence = false)
    {
        if (isPresence)
        {
            presenceRecordQueue.Enqueue(result);
        }
        else recordQueue.Enqueue(result);
    }

    protected virtual void OnApplicationQuit()
    {
        ResetPubnubInstance();
    }

    /// <summary>
    /// Ends the client's pending requests and stops the watchdog so no further Time calls run
    /// against a discarded client; does nothing when no client exists.
    /// </summary>
    protected void ResetPubnubInstance()
    {
        if (pubnub != null)
        {
            pubnub.EndPendingRequests();
            pubnub = null;
            StopCoroutine(checkTime);
            checkTime = null;
        } 
    }
    #region "SceneLoader"
    /// <summary>
    /// A scene load resubscribes to every known channel unless a resubscribe is already waiting for
    /// its callback.
    /// </summary>
    private void OnLevelLoaded(Scene scenename, LoadSceneMode SceneMode)
    {
        if (!IsResubscribing)
        {
            ForceResubscribe();
        }
        
    }
    #endregion "SceneLoader"

    #region "Focus Events"
    /// <summary>
    /// When app is resumed - resubscribe to all subscribed channels
    /// </summary>
    /// <param name="status"></param>
    protected virtual void OnApplicationPause(bool status)
    {
        // Unity passes false when the app resumes, and only then are the channels subscribed
        // again, provided a client exists.
        if (!status)
        {
            if(pubnub != null)
            {
                ForceResubscribe();
            }
            
        }
    }
    #endregion "Focus Events"
}
