/*
 * Keeps one chat channel's messages in a linked list ordered by PubNub time token, and raises
 * events when messages are cleared, added or trimmed. A channel is joined either by name through
 * PubNubManager, or through a server GetChat request whose callback sets the name and replays the
 * returned history. Every message, live or loaded, goes through MessageHandler, which unwraps
 * history items, stamps their time token and passes the entry to AddChatEntry. Paging stores a
 * direction and a callback that AddChatEntry and the done callback read, so one page request
 * should be in flight at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections;
using Multiplayer;
using MiniJSON;
using MisaFen;

public class ChatChannel : ChatChannelLoadMoreMessages
{
    public string channelName { get; protected set; }

    public LinkedList<ChatEntryInfo> chatEntries { get; protected set; }

    /// <summary>
    /// Number of messages LoadIntialMessages asks for; subclasses may override it.
    /// </summary>
    public virtual int initialMessageCount { get { return 9; } }

    public event Action OnMessagesClear;

    /// <summary>
    /// The int tells where the entry went: 1 when appended at the end, or the negative load
    /// direction when inserted while paging back.
    /// </summary>
    public event Action<ChatEntryInfo, int> OnMessageAdd;

    /// <summary>
    /// Raised once for each entry trimmed from the front; the argument is 0 when the triggering
    /// call passed 0, and -1 otherwise.
    /// </summary>
    public event Action<int> OnMessageRemove;

    /// <summary>
    /// Each Invoke helper null-checks its event, so raising it with no subscribers does nothing,
    /// and is virtual so subclasses can intercept it.
    /// </summary>
    protected virtual void InvokeOnMessagesClear()
    {
        if (OnMessagesClear != null)
        {
            OnMessagesClear();
        }
    }

    protected virtual void InvokeOnMessageAdd(ChatEntryInfo entry, int where)
    {
        if (OnMessageAdd != null)
        {
            OnMessageAdd(entry, where);
        }
    }

    protected virtual void InvokeOnMessageRemove(int direction)
    {
        if (OnMessageRemove != null)
        {
            OnMessageRemove(direction);
        }
    }

    public virtual int loadMoreMessageCount { get { return 9; } }

    /// <summary>
    /// Set before the first page is requested or when server history arrives, so initial loading
    /// happens at most once per subscription; Unsubscribe resets it.
    /// </summary>
    public bool isInitialMessagesLoaded { get; private set; }

    /// <summary>
    /// True once no older messages remain. It is set when a backward page comes back empty, when
    /// the initial load reports a negative direction, or after server history is replayed. It stops
    /// backward paging and takes AddChatEntry off its ordered-insert branch.
    /// </summary>
    protected bool isStartReached;
    /// <summary>
    /// Stops a second GetChat request while one is pending; OnGetChatCallback clears it whatever
    /// the result.
    /// </summary>
    private bool isGettingChat;

    /// <summary>
    /// Direction of the last LoadMoreChatMessages call, negative for older messages; AddChatEntry
    /// uses it to choose where timed entries go.
    /// </summary>
    protected int loadMoreDirection;
    protected Action<bool, int, int> loadMoreChatMessagesCallback;

    /// <summary>
    /// Hook called for each new, non-duplicate entry with its submission time and sender flags; it
    /// is empty here so subclasses can fill it.
    /// </summary>
    protected virtual void UpdateStackCount(uint _time, bool isUser, ChatEntryInfo.EType etype, bool isBlocked)
    { }

    public ChatChannel()
    {
        chatEntries = new LinkedList<ChatEntryInfo>();
    }

    /// <summary>
    /// Joins through a server chat request rather than a known name, and returns early if a name is
    /// already set or a request is pending. OnGetChatCallback fills in the name later.
    /// </summary>
    public void Subscribe(Multiplayer.ChatChannel channel)
    {
        if (!string.IsNullOrEmpty(channelName))
            return;

        if (isGettingChat)
            return;

        isGettingChat = true;

        Unsubscribe();

        TFServerOp serverOp = Multiplayer.Multiplayer.GetChat(SessionManager.Instance.theSession, channel, null);
        serverOp.Execute();
    }

    /// <summary>
    /// Subscribing to the current name does nothing; otherwise the old channel is left and cleared
    /// first. With manager version 2 or above, a callback is registered to learn when the initial
    /// history load finishes.
    /// </summary>
    public virtual void Subscribe(string channelName)
    {
        if (this.channelName == channelName)
            return;

        Unsubscribe();

        this.channelName = channelName;

        PubNubManager.Instance.Subscribe(channelName, MessageHandler, ConnectHandler, 0, UnsubscribeHandler);

        if (PubNubManagerManager.PUBNUBMANAGER_VERSION >= 2)
        {
            PubNubManager_v2.Instance.SetLoadInitialMessagesDoneCallback(channelName, LoadInitialMessagesDoneCallback);
        }
    }

    /// <summary>
    /// Leaves the PubNub channel, empties the entries and resets the loading flags so the next
    /// subscription starts fresh; does nothing when no channel is set.
    /// </summary>
    public virtual void Unsubscribe()
    {
        if (string.IsNullOrEmpty(channelName))
            return;

        PubNubManager.Instance.Unsubscribe(channelName);

        Clear();

        channelName = null;

        isInitialMessagesLoaded = false;
        isStartReached = false;
    }

    /// <summary>
    /// Marks the load as done before requesting it, so later calls do nothing even if the request
    /// fails. It passes direction -1 and time token -1 with initialMessageCount, 9 unless
    /// overridden, to the scroller.
    /// </summary>
    public virtual void LoadIntialMessages(ChatScrollerController scrollerController)
    {
        if (isInitialMessagesLoaded)
            return;

        isInitialMessagesLoaded = true;
        scrollerController.LoadMoreChatMessages(-1, -1L, initialMessageCount);
    }

    public virtual void Publish(string message)
    {
        PubNubManager.Instance.Publish(channelName, message);
    }

    public virtual void Clear()
    {
        chatEntries.Clear();

        InvokeOnMessagesClear();
    }

    /// <summary>
    /// The return value says whether the message was taken. Payloads that are not dictionaries are
    /// forwarded to ICMultiplayer and count as handled; dictionaries become chat entries and
    /// succeed only if AddChatEntry places them.
    /// </summary>
    protected bool MessageHandler(string message, DateTime dateTime)
    {
        object deserializedMessage = DeserializeAndStripTimeToken(message);
        if (!(deserializedMessage is Dictionary<string, object>))
        {
            ICMultiplayer.Instance.UpdateMessagesHandler(deserializedMessage, dateTime);
            return true;
        }
        else
        {
            ChatEntryInfo entry = ProcessDeserializedMessage(deserializedMessage);
            if (entry == null)
                return false;

            return AddChatEntry(entry);
        }
    }

    /// <summary>
    /// A null result from Deserialize makes MessageHandler drop the message.
    /// </summary>
    protected virtual ChatEntryInfo ProcessDeserializedMessage(object deserializedMessage)
    {
        ChatEntryInfo entry = new ChatEntryInfo();
        entry = entry.Deserialize(deserializedMessage);
        return entry;
    }

    /// <summary>
    /// Returns true only when the entry was placed and announced; an entry already present, by
    /// ChatEntryInfo equality, is rejected.
    /// </summary>
    protected virtual bool AddChatEntry(ChatEntryInfo entry)
    {
        if (chatEntries.Contains(entry))
            return false;

        int where = 0;
        // Untimed entries, token 0 (including any token that failed to parse), go to the end and
        // report position 1.
        if (entry.timeToken == 0)
        {
            chatEntries.AddLast(entry);
            where = 1;
        } else if (loadMoreDirection < 0 && !isStartReached)
        {
            // While paging backward, the entry goes before the first entry whose token is 0 or not
            // smaller, which keeps timed entries ascending with untimed ones after them. Example:
            // tokens [10, 30, 0] plus 20 give [10, 20, 30, 0]; if no such node is found, the entry
            // is appended.
            LinkedListNode<ChatEntryInfo> node = chatEntries.First;
            for (; node != null; node = node.Next)
            {
                if (node.Value.timeToken == 0 || node.Value.timeToken >= entry.timeToken)
                {
                    chatEntries.AddBefore(node, entry);
                    break;
                }
            }
            if (node == null)
            {
                chatEntries.AddLast(entry);
            }
            where = loadMoreDirection;
        } else if (loadMoreDirection > 0)
        {
            // When paging forward, the entry goes after the last timed entry whose token is not
            // larger, searching from the end.
            for (LinkedListNode<ChatEntryInfo> node = chatEntries.Last; node != null; node = node.Previous)
            {
                if (node.Value.timeToken != 0 && node.Value.timeToken <= entry.timeToken)
                {
                    chatEntries.AddAfter(node, entry);
                    break;
                }
            }
        }

        // Runs for every non-duplicate entry, even one that is not announced, and passes whether
        // the sender is on the player's block list.
        UpdateStackCount(entry.TimeOfSubmission.UnixTimestamp(), entry.isUser, entry.Type, PlayerInfoScript.Instance.SaveData.PlayerData.IsUserBlocked(entry.UDID));

        // where stays 0 when neither the untimed branch nor the backward-paging branch ran; such
        // entries are not announced and no trim happens.
        if (where == 0)
            return false;

        InvokeOnMessageAdd(entry, where);

        CheckMaxLoadedMessages(where);

        return true;
    }

    protected virtual void ConnectHandler(string message)
    {
        PubNubManager.Instance.DisplayConnectStatusMessage(message);
    }

    protected virtual void UnsubscribeHandler()
    { }

    protected virtual void OnConnect(string s)
    { }

    /// <summary>
    /// Only a successful load in a negative direction marks the start as reached; a failure leaves
    /// the flags as they were.
    /// </summary>
    protected virtual void LoadInitialMessagesDoneCallback(bool success, int direction, int messageCount)
    {
        if (!success)
            return;

        if (direction < 0)
        {
            isStartReached = true;
        }
    }

    /// <summary>
    /// Only with manager version 2 or above, drops entries from the front until at most 5000 remain
    /// and raises OnMessageRemove once per dropped entry. Example: with 5002 entries, two are
    /// removed and the event fires twice.
    /// </summary>
    protected void CheckMaxLoadedMessages(int where)
    {
        if (PubNubManagerManager.PUBNUBMANAGER_VERSION >= 2)
        {
            while (5000 < chatEntries.Count && 0 < chatEntries.Count)
            {
                chatEntries.RemoveFirst();

                InvokeOnMessageRemove(where == 0 ? 0 : -1);
            }
        }
    }

    /// <summary>
    /// Unwraps a history item that has a "timetoken" key. The inner "message" is parsed again when
    /// it is a JSON string, and the item's token is written into the resulting dictionaries.
    /// Payloads that are not dictionaries, or that lack the key, come back unchanged. Example:
    /// {"timetoken":"1500","message":"{...}"} gives the inner dictionary with timetoken 1500.
    /// </summary>
    protected object DeserializeAndStripTimeToken(string message)
    {
        object payload = Json.Deserialize(message);
        if (!(payload is Dictionary<string, object>))
            return payload;

        Dictionary<string, object> historyItem = (Dictionary<string, object>)payload;
        if (!historyItem.ContainsKey("timetoken"))
            return payload;

        payload = historyItem["message"];
        long timeToken = ParseTimeToken(historyItem["timetoken"]);

        if (payload is string)
            payload = Json.Deserialize((string)payload);

        if (payload is Dictionary<string, object>)
        {
            ((Dictionary<string, object>)payload)["timetoken"] = timeToken;
        }
        else if (payload is List<object>)
        {
            List<object> list = (List<object>)payload;
            if (list.Count > 0)
            {
                IEnumerator<object> iter = list.GetEnumerator();
                iter.MoveNext();
                // When the first element is itself a list, the token goes into the first
                // dictionary of each sublist; otherwise the scan goes on through the rest of the
                // elements and stamps the first dictionary it meets.
                if (iter.Current is List<object>)
                {
                    do
                    {
                        List<object> sublist = (List<object>)iter.Current;
                        IEnumerator<object> siter = sublist.GetEnumerator();
                        while (siter.MoveNext())
                        {
                            if (siter.Current is Dictionary<string, object>)
                            {
                                ((Dictionary<string, object>)siter.Current)["timetoken"] = timeToken;
                                break;
                            }
                        }
                    } while (iter.MoveNext());
                }
                else
                {
                    while (iter.MoveNext())
                    {
                        if (iter.Current is Dictionary<string, object>)
                        {
                            ((Dictionary<string, object>)iter.Current)["timetoken"] = timeToken;
                            break;
                        }
                    }
                }
            }
        }

        return payload;
    }

    /// <summary>
    /// Accepts a long, which is how MiniJSON returns integers, or a numeric string; anything else,
    /// including a string that fails to parse, gives 0.
    /// </summary>
    private static long ParseTimeToken(object timeToken)
    {
        if (timeToken is long)
            return (long)timeToken;

        if (timeToken is string)
        {
            try
            {
                return long.Parse(timeToken as string);
            }
            catch (Exception)
            { }
        }

        return 0;
    }

    /// <summary>
    /// Only backward paging is worth requesting, and only until the start is reached.
    /// </summary>
    public bool ShouldLoadMoreChatMessages(int direction)
    {
        return (direction < 0) && (!isStartReached);
    }

    /// <summary>
    /// Stores the direction and callback before the request, replacing any earlier ones, because
    /// AddChatEntry and LoadMoreMessageDoneCallback read them as the page arrives.
    /// </summary>
    public bool LoadMoreChatMessages(int direction, long timeToken, int count, Action<bool, int, int> callback)
    {
        loadMoreDirection = direction;
        loadMoreChatMessagesCallback = callback;
        return PubNubManager_v2.Instance.LoadMoreChatMessages(channelName, direction, timeToken, count, LoadMoreMessageDoneCallback);
    }

    /// <summary>
    /// A backward page with no messages marks the start. That check and the trim are skipped when
    /// the load failed or the channel is still empty, but the caller's callback runs in every case.
    /// </summary>
    protected virtual void LoadMoreMessageDoneCallback(bool success, int direction, int messageCount)
    {
        if (success && chatEntries.Count > 0)
        {
            // check if reached bounds of messages
            if (messageCount <= 0 && direction < 0)
            {
                isStartReached = true;
            }
            CheckMaxLoadedMessages(direction);
        }

        if (loadMoreChatMessagesCallback != null)
        {
            loadMoreChatMessagesCallback(success, direction, messageCount);
        }
    }

    /// <summary>
    /// Gives the tokens of the first and last entries, or null for both when the list is empty; the
    /// end token is 0 when the last entry is untimed.
    /// </summary>
    public void GetStartEndTimes(out long? startTimeToken, out long? endTimeToken)
    {
        if (chatEntries.Count > 0)
        {
            long first = chatEntries.First.Value.timeToken;
            long last = chatEntries.Last.Value.timeToken;

            startTimeToken = first;
            endTimeToken = last;
        }
        else
        {
            startTimeToken = null;
            endTimeToken = null;
        }
    }

    private int CompareChatEntryInfoByTimeOfSubmission(ChatEntryInfo info1, ChatEntryInfo info2)
    {
        return DateTime.Compare(info1.TimeOfSubmission, info2.TimeOfSubmission);
    }

    public void GetCurrentUsers(Action<string> callback)
    {
        PubNubManager.Instance.GetCurrentUsers(channelName, callback);
    }

    /// <summary>
    /// Completes the server-based Subscribe. On success it takes the name from "key", subscribes,
    /// and replays "history" through MessageHandler from the last element to the first. It then
    /// sets both loading flags, so no more history is paged in. On failure only the pending flag is
    /// cleared, which allows another request.
    /// </summary>
    public void OnGetChatCallback(bool isSuccess, Dictionary<string, object> chatHistoryData)
    {
        isGettingChat = false;

        if (isSuccess)
        {
            channelName = TFUtils.LoadString(chatHistoryData, "key");

            isInitialMessagesLoaded = true;

            PubNubManager.Instance.Subscribe(channelName, MessageHandler, ConnectHandler, 0, UnsubscribeHandler);

            List<string> history = TFUtils.LoadList<string>(chatHistoryData, "history");

            for (int idx = history.Count - 1; idx >= 0; idx--)
            {
                var message = history[idx];
                // Replayed messages get a default DateTime rather than a receive time.
                MessageHandler(message, new DateTime());
            }

            isStartReached = true;
        }
    }

    public void OnPostChatCallback(string message)
    {
    }
}
