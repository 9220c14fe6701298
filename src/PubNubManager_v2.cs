using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using PubNubMessaging.Core;
using PN = PubNubMessaging.Core.Pubnub;
using JsonFx.Json;
using System;

/// <summary>
/// Chat manager that loads channel history and additional messages on request.<br/>
/// History requests are queued and sent one at a time; results are processed in Update.<br/>
/// Messages loaded for the past (direction &lt; 0) are inserted before the current ones, messages loaded for the future (direction &gt; 0) are appended.<br/>
/// </summary>
public class PubNubManager_v2 : PubNubManager
{
	private struct DetailedHistoryParams
	{
		public string channel;
		public long start;
		public long end;
		public int count;
		public bool reverse;
		public bool includeToken;
		public Action<string> userCallback;
		public Action<PubnubClientError> errorCallback;
		/// <summary>
		/// The direction travels with each queued request rather than living in shared state.
		/// Requests queued while another is loading keep their own direction, which is copied into
		/// historyDirection only when the request is actually sent.
		/// </summary>
		public int direction; // we specifically insert direction into this class because we need to determine whether to replace or append with the result, this assocaiton should happen during requesting, because if the load-more-user-callback & you scroll too fast, there'll be new queued loadmore requests that will mess up the shared history variable; caused by user requesting for more msgs too quickly
		public Action<bool, int, int> loadMoreDoneCallback;
	}

	public delegate void MessageHandler(string message, DateTime dateTime);

	public const int MAX_LOADED_MESSAGES = 5000;

	private bool loadingMore;
	private Func<int, bool> shouldLoadMoreMessagesFunc;
	private Action<int, long> loadMoreCallback;
	private Action<bool, int, int> loadMoreDoneCallback;
	private int historyDirection;
	private string currentChannel;

	public static new PubNubManager_v2 Instance
	{
		get
		{
			return PubNubManager.Instance as PubNubManager_v2;
		}
	}

	public bool LoadMoreChatMessages(string channel, int direction, long timeToken, int count, Action<bool, int, int> loadmoredonecallback = null)
	{
		// A direction of 0 is rejected, because the sign alone decides between inserting older
		// messages and appending newer ones.
		if(string.IsNullOrEmpty(channel) || direction == 0)
		{
			// bad parameters
			return false;
		}

		DetailedHistoryParams param = new DetailedHistoryParams();
		param.channel = channel;
		param.start = timeToken; 
		// if start is present, we should specify the end as well. to simulate load more history messages
		// if past, end at the beginning of history OR at the end of history 
		// if future, direction is true, end at the last timestamp of history
		param.end = direction > 0 ? DateTime.MaxValue.UnixTimestamp() * 10000000 : 0;
		param.count = count;
		// With reverse set, the service returns messages after start, which gives newer ones.
		// Without it, the messages before start are returned.
		param.reverse = direction > 0 ? true : false; // set reverse to TRUE, load NEWER messages. load {reverse} messages after {starttime}; uses these parameters: start, end, count, reverse
		param.includeToken = true;
		param.userCallback = LoadMoreChatUserCallback;
		param.errorCallback = LoadMoreChatErrorCallback;
		param.direction = direction;
		param.loadMoreDoneCallback = loadmoredonecallback;

		// put the requested history params into the queue
		detailedHistoryQueue.Enqueue(param);

		// return success = true, or fail = false
		return true;
	}
	
	private void LoadMoreChatUserCallback(string result)
	{
		// successfully received call back, so chill down the used to be loading more state, and clear the message sending variable as well
		loadingMore = false;

		// forward history
		// newer messages loaded are appended after the currently queued records
		if(historyDirection > 0)
		{
			recordQueue2.Add(result);
		}
		// backward
		// insert new messages loaded for the past into the beginning of the displayedMessage
		else if(historyDirection < 0)
		{
			// Inserting at index 0 keeps older pages ahead of pages already buffered in the same
			// frame.
			recordQueue2.Insert(0, result);
		}
	}

	/// <summary>
	/// The LoadMore chat error callback.
	/// </summary>
	/// <param name='result'>
	/// Result.
	/// </param>
	protected void LoadMoreChatErrorCallback(PubnubClientError result)
	{
		// received call back, so chill down the used to be loading more state
		loadingMore = false;
		
		// display error message
		DisplayErrorMessage(result);

		// call the callback after a load more is done // success, number of messages retrieved
		if(loadMoreDoneCallback != null)
		{
			loadMoreDoneCallback(false, historyDirection, 0);
		}

		// Resetting the direction to 0 means a late success for this request would be neither
		// added nor inserted.
		historyDirection = 0;
	}
	
	/// <summary>
	/// Sends the detailed history request, or queues it while another request is still loading.
	/// </summary>
	/// <param name='param'>
	/// Parameter.
	/// </param>
	private void DetailedHistory(DetailedHistoryParams param)
	{
		// This is the only place that starts a request. While loadingMore is set, the request goes
		// back to the queue, so at most one history call is outstanding. Because the user and
		// error callbacks clear the flag, every request must carry one of them, or the queue
		// stalls.
		if(loadingMore)
		{
			// still loading more
			// put it in queue
			detailedHistoryQueue.Enqueue(param);
		}
		else
		{
			loadingMore = true;

			// we dont want to be called by the parent class withou the actual loadmoredone callback
			loadMoreDoneCallback = param.loadMoreDoneCallback;

			// determine whether to insert or append the additional messages coming from loadmore log
			historyDirection = param.direction;

			currentChannel = param.channel;
			pubnub.DetailedHistory<string>(param.channel, param.start, param.end, param.count, param.reverse, param.includeToken, param.userCallback, param.errorCallback);
		}
	}

	private List<string> recordQueue1 = new List<string>();
	private List<string> recordQueue2 = new List<string>();

	protected override void Update()
	{
		if (Initialized && pubnub != null)
		{
			// Initial-load results are processed without insertion, so they are added in arrival
			// order.
			if(recordQueue1.Count > 0)
			{
				int count = 0;
				for(int i = 0; i < recordQueue1.Count; i++)
				{
					count += ProcessRecord(recordQueue1[i], false);
				}
				recordQueue1.Clear();

				// call back that we have finished loading the chat messages
				this.CallLoadInitialChatMessagesDoneCallback(currentChannel, true, 1, count);
			}

			// for load more messages
			if(recordQueue2.Count > 0)
			{
				int count = 0;
				for(int i = 0; i < recordQueue2.Count; i++)
				{
					// Older pages are processed as inserted, while historyDirection still holds
					// the direction of the request that produced them. With only one request in
					// flight at a time, the flag and the buffered pages stay matched.
					count += ProcessRecord(recordQueue2[i], historyDirection < 0);
				}
				recordQueue2.Clear();

				// call back that we have finished loading the chat messages
				if(loadMoreDoneCallback != null)
				{
					loadMoreDoneCallback(true, historyDirection, count);
				}
			}

			// if load-more-history queue is not empty and last one already finish, resend that requests
			if(!loadingMore && detailedHistoryQueue.Count > 0)
			{
				// At most one request is started per frame, and only after the previous one has
				// answered. The results are buffered by the callbacks and consumed here on the
				// following Update.
				DetailedHistoryParams param = detailedHistoryQueue.Dequeue();
				DetailedHistory(param);
			}
		}
		
		base.Update();
	}

	public override void Unsubscribe(string Channel)
	{
		base.Unsubscribe(Channel);
	}

	// channel, Action call back after complete (status = true, if failed due to any reason, false)
	Dictionary<string, Action<bool, int, int>> loadInitialMessagesDoneCallbacks = new Dictionary<string, Action<bool, int, int>>();

	/// <summary>
	/// Sets the load initial messages done callback.
	/// </summary>
	/// <param name='loadInitialMessagesDoneCallback'>
	/// Load initial messages done callback.
	/// </param>
	public void SetLoadInitialMessagesDoneCallback(string Channel, Action<bool, int, int> loadInitialMessagesDoneCallback)
	{
		if (!IsEnabled())
			return;

		if(loadInitialMessagesDoneCallbacks.ContainsKey(Channel))
		{
			UnityEngine.Debug.Log(string.Format("load more messages done callback already set for channel: {0}", Channel));
		}
		else
		{
			// Only the first callback registered for a channel is kept. Later registrations are
			// logged and ignored, and there is no removal here.
			loadInitialMessagesDoneCallbacks[Channel] = loadInitialMessagesDoneCallback;
		}
	}

	/// <summary>
	/// Calls the load initial chat messages done callback.
	/// </summary>
	public void CallLoadInitialChatMessagesDoneCallback(string Channel, bool success, int direction, int messageCount)
	{
		// Channels with no registered callback, or a null one, are skipped quietly.
		if(loadInitialMessagesDoneCallbacks.ContainsKey(Channel) && loadInitialMessagesDoneCallbacks[Channel] != null)
		{
			loadInitialMessagesDoneCallbacks[Channel] (success, direction, messageCount);
		}
	}

	Queue<DetailedHistoryParams> detailedHistoryQueue = new Queue<DetailedHistoryParams>();
	public override void History(string Channel) // load 50 messages ONLY
	{
		if (!IsEnabled() || string.IsNullOrEmpty(Channel))
			return;

		// initialize history param
		DetailedHistoryParams param = new DetailedHistoryParams();
		param.channel = Channel;
		// Passing -1 for both start and end asks for the most recent messages with no time bounds.
		// Direction and loadMoreDoneCallback stay at their defaults, so these results go to
		// recordQueue1 and never to the load-more path.
		param.start = -1;
		param.end = -1;
		param.count = 50;
		param.reverse = false;
		param.includeToken = true;
		param.userCallback = HistoryUserCallback;
		param.errorCallback = HistoryErrorCallback;

		// put the requested history params into the queue
		detailedHistoryQueue.Enqueue(param);
	}

	public void History(string Channel, int count)
	{
		if (!IsEnabled() || string.IsNullOrEmpty(Channel))
			return;

		// initialize history param
		DetailedHistoryParams param = new DetailedHistoryParams();
		param.channel = Channel;
		param.start = -1;
		param.end = -1;
		param.count = count;
		param.reverse = false;
		param.includeToken = true;
		param.userCallback = HistoryUserCallback;
		param.errorCallback = HistoryErrorCallback;

		// put the requested history params into the queue
		detailedHistoryQueue.Enqueue(param);
	}
	
	private void HistoryUserCallback(string result)
	{
		loadingMore = false;

		// queue the result, it is processed in Update
		recordQueue1.Add(result);
	}

	/// <summary>
	/// The history error callback.
	/// </summary>
	/// <param name='result'>
	/// Result.
	/// </param>
	private void HistoryErrorCallback(PubnubClientError result)
	{
		loadingMore = false;
		
		// display error message
		DisplayErrorMessage(result);
	}
}

public class PubNubManagerManager : MonoBehaviour {

	public static int PUBNUBMANAGER_VERSION {
		get {
            int version;
            version = 2;
            return version;
		}
	}

	private void Start () {
		// The v2 component is added only when no manager instance exists yet. This bootstrap
		// component then removes itself whether or not the add happened.
		if (Application.isPlaying && PubNubManager.Instance == null) {

            {
                var componentType = typeof(PubNubManager_v2);
                if (componentType != null)
                {
                    gameObject.AddComponent(componentType);
                }
            }
			
			UnityEngine.Object.Destroy(this);
		}
	}

}
