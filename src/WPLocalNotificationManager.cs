using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LORNETIA;
using MisaFen;

/// <summary>
/// LocalNotificationフレームワーク
/// </summary>
public class WPLocalNotificationManager : LORNETIALocalNotificationManager<WPLocalNotificationManager>
{
	public class LocalNotificationCategory
	{
		public LocalNotificationCategory(string locId, WPPlayerData.DisableNotificationType type)
		{
			this.locId = locId;
			this.type = type;
		}
		public string locId { get; private set; }
		public WPPlayerData.DisableNotificationType type { get; private set; }
	};

#if UNITY_ANDROID && !UNITY_EDITOR
	private const int LOCAL_NOTIFICATION_COUNT_LIMIT = 64;
#else
	private const int LOCAL_NOTIFICATION_COUNT_LIMIT = int.MaxValue;
#endif

	public static readonly LocalNotificationCategory CASHCONTRACT_BAG_READY
		= new LocalNotificationCategory(
			"!!LOCAL_PUSH_CASHCONTRACT_BAG_READY",
			WPPlayerData.DisableNotificationType.CashContractBagReady
		);

	public static readonly LocalNotificationCategory WRESTLER_FULL_HEALTH_ALL
		= new LocalNotificationCategory("!!LOCAL_PUSH_WRESTLER_FULL_HEALTH_ALL", WPPlayerData.DisableNotificationType.WrestlerFullHealthAll);

	public static readonly LocalNotificationCategory NEW_DAILY_PATROL
		= new LocalNotificationCategory("!!LOCAL_PUSH_NEW_DAILY_PATROL", WPPlayerData.DisableNotificationType.NewDailyPatrol);

	public static readonly LocalNotificationCategory FREE_LOOT
		= new LocalNotificationCategory("!!LOCAL_PUSH_FREE_LOOT", WPPlayerData.DisableNotificationType.FreeLoot);

	public static readonly LocalNotificationCategory FEUD_ENDED
		= new LocalNotificationCategory("!!FF_MSG_FEUD_ENDED", WPPlayerData.DisableNotificationType.FeudEnded);

	public static readonly LocalNotificationCategory NEW_LTE
		= new LocalNotificationCategory("!!LOCAL_PUSH_NEW_LTE", WPPlayerData.DisableNotificationType.NewLTE);

	public static readonly LocalNotificationCategory INACTIVE_1
		= new LocalNotificationCategory("!!LOCAL_PUSH_INACTIVE_1", WPPlayerData.DisableNotificationType.Inactive);

	public static readonly LocalNotificationCategory INACTIVE_2
		= new LocalNotificationCategory("!!LOCAL_PUSH_INACTIVE_2", WPPlayerData.DisableNotificationType.Inactive);

	public static readonly LocalNotificationCategory INACTIVE_3
		= new LocalNotificationCategory("!!LOCAL_PUSH_INACTIVE_3", WPPlayerData.DisableNotificationType.Inactive);

	public static readonly LocalNotificationCategory INACTIVE_4
		= new LocalNotificationCategory("!!LOCAL_PUSH_INACTIVE_4", WPPlayerData.DisableNotificationType.Inactive);


	/// <summary>
	/// The queued local notification items.
	/// </summary>
	private class QueueItem
	{
		public QueueItem(int sec, string msg, string btn)
		{
			secondsFromNow = sec;
			message = msg;
			buttonText = btn;
		}
		public int secondsFromNow;
		public string message;
		public string buttonText;
	};

	/// <summary>
	/// To see if the local notifications should be queued.
	/// </summary>
	bool queueLocalNotifications;

	/// <summary>
	/// The queue that holds the local notifications to be scheduled together.
	/// </summary>
	List<QueueItem> queue = new List<QueueItem>();

	List<string> logs = new List<string>();

	public WPLocalNotificationManager() : base()
	{
	}

	// Comparer used by Sort
	int CompareQueueItems(QueueItem item1, QueueItem item2)
	{
		return item1.secondsFromNow < item2.secondsFromNow ? -1 : item1.secondsFromNow > item2.secondsFromNow ? 1 : 0;
	}

	protected override void Start()
	{
		StartCoroutine(Startcoroutine());
	}

	IEnumerator Startcoroutine(){
		// 起動直後にシーンが初期化される時間を考慮して、準備完了まで待つ
		while(!IsReady()) {
			yield return null;
		}
		base.Start ();
	}

	protected override void OnApplicationPause(bool paused)
	{
		base.OnApplicationPause(paused);
	}

	public void ScheduleLocalNotification(int secondsFromNow, LocalNotificationCategory category)
	{
		if (PlayerInfoScript.Instance.SaveData.PlayerData.disableNotifications[(int)category.type])
		{
			return;
		}
		ScheduleLocalNotification(secondsFromNow, LORNETIALocalization.Get(category.locId));
	}

	public override void ScheduleLocalNotification(int secondsFromNow, string message, string buttonText = null)
	{
		// While queueing, the local notification is added to the queue
		if (queueLocalNotifications)
		{
			WPLNMDebugLog("Queueing local notification #" + (queue.Count + 1) + " in " + PlayerInfoScript.BuildSeasonDaysString(secondsFromNow) + " seconds: " + message);
			queue.Add(new QueueItem(secondsFromNow, message, buttonText));
		}
		else
		{
			LORNETIA.NativeServices.Instance.ScheduleLocalPushNotification(message, secondsFromNow);
		}
	}

	void ScheduleQueuedLocalNotifications()
	{
		queue.Sort(CompareQueueItems);
		for (int count = queue.Count, i = 0; i < count && i < LOCAL_NOTIFICATION_COUNT_LIMIT; i++)
		{
			var item = queue[i];
			WPLNMDebugLog("Scheduling local notification #" + (i + 1) + " in " + PlayerInfoScript.BuildSeasonDaysString(item.secondsFromNow) + " seconds: " + item.message);
			LORNETIA.NativeServices.Instance.ScheduleLocalPushNotification(item.message, item.secondsFromNow);
		}
		queue.Clear();
	}

	class LeagueInfo
	{
		public LeagueInfo(LeagueData ld , DateTime st)
		{
			leagueData = ld;
			startTime = st;
		}

		public LeagueData leagueData;
		public DateTime startTime;
	}

	static int CompareLeagueInfo(LeagueInfo a, LeagueInfo b)
	{
		int ret;
		
		ret = a.leagueData.QuestLine.CompareTo(b.leagueData.QuestLine);
		if(ret != 0) {
			return ret;
		}
		ret = string.Compare(a.leagueData.BookID, b.leagueData.BookID);
		if(ret != 0) {
			return ret;
		}
		return System.DateTime.Compare(a.startTime, b.startTime);
	}

	public override void CancelLocalNotifications()
	{
		if (!IsReady() )
		{
			return;
		}
		LORNETIA.NativeServices.Instance.ClearLocalPushNotifications();
	}

	/// <summary>
	/// 通知時間に影響する、PlayerInfoScript・LoadingManager・SessionManagerの準備が完了しているか
	/// </summary>
	private bool IsReady()
	{
		if (!MisaFen.Singleton<PlayerInfoScript>.HasInstance ||
			!MisaFen.Singleton<PlayerInfoScript>.Instance.IsInitialized)
		{
			return false;
		}
		if (!LoadingManager.IsDoneLoading())
		{
			return false;
		}
		if (!MisaFen.Singleton<SessionManager>.Instance.IsReady())
		{
			return false;
		}

		return true;
	}

	public override void ScheduleLocalNotifications()
	{

		if (!IsReady() )
		{
			return;
		}

		CancelLocalNotifications();


		if (!TutorialController.HasInstance ||
			!TutorialController.Instance.IsFTUEComplete())
		{
			return;
		}

		var playerInfo = PlayerInfoScript.Instance;
		if (playerInfo == null)
		{
			return;
		}

		if (!playerInfo.SaveData.PlayerData.LocalNotificationsEnabled)
		{
			return;
		}


		var now = TFUtils.ServerTimeUtc;
		// Queue the notifications so they can be sorted and limited before scheduling
		queueLocalNotifications = true;

		{
			PlayerInfoScript.Instance.SaveData.ResourcesData.SetLocalPushNotification();

			PlayerInfoScript.Instance.SaveData.PlayerData.SetLocalPushNotification();
		}


		// Throw away the leagues too far ahead in the future... We have to store them in the list to sort them before
		// throwing notifications. Note that we have a limit in Android of 64 active notifications.
		var leagues = LeagueDataManager.Instance.GetDatabase();
		for (int i = 0, n = leagues.Count; i < n; i++)
		{
			LeagueData leagueData = leagues[i];
			List<System.DateTime> leagueStartDates = leagueData.GetLeagueStartDateTimes();
			if (leagueStartDates == null)
			{
				continue;
			}

			for (int j = 0, m = leagueStartDates.Count; j < m; j++)
			{
				DateTime leagueStartDate = leagueStartDates[j];
					
				TimeSpan diff = leagueStartDate - now;
				double secs = diff.TotalSeconds;

				if (secs > MiscParams.Notification_IgnoreTime)
				{
					continue;
				}
				if (secs <= 0)
				{
					continue;
				}
				float computed = Mathf.CeilToInt((float)secs) - 5*60;
				if(0 < computed ){
					switch (leagueData.QuestLine)
					{
					case QuestLineEnum.Daily:
						ScheduleLocalNotification(Mathf.CeilToInt(computed), NEW_DAILY_PATROL);
						break;
					case QuestLineEnum.Special:
					case QuestLineEnum.Event:
					case QuestLineEnum.Recurrent:
					case QuestLineEnum.FightCard:
						if (PlayerRankRewardsDataManager.Instance.IsModeUnlocked("PVECircuitSelect_Missions"))
						{
							ScheduleLocalNotification(Mathf.CeilToInt(computed), NEW_LTE);
						}
						break;
					}
				}
			}
		}

		int respawnSec = PlayerInfoScript.Instance.SaveData.PlayerData.GetDailyGachaTokenAvailableTime();
		int totalLootAvailableSec = MiscParams.DailyGachaRespawnMin * 60;
		if (respawnSec <= 0)
		{
			respawnSec += totalLootAvailableSec;
		}
		if( respawnSec > 0)
		{
			ScheduleLocalNotification(respawnSec, FREE_LOOT);
		}

		

		foreach(FactionFeudData factionFeudData in DataManager<FactionFeudDataManager, FactionFeudData>.Instance.GetDatabase())
		{
			if(factionFeudData.secondsUntilEndTime > 0)
			{
				ScheduleLocalNotification(factionFeudData.secondsUntilEndTime, FEUD_ENDED);
			}
		}

		ScheduleLocalNotification(MiscParams.InactiveTime_1 * 60, INACTIVE_1);
		ScheduleLocalNotification(MiscParams.InactiveTime_2 * 60, INACTIVE_2);
		ScheduleLocalNotification(MiscParams.InactiveTime_3 * 60, INACTIVE_3);
		ScheduleLocalNotification(MiscParams.InactiveTime_4 * 60, INACTIVE_4);


		WPLNMDebugLogFlush();

		queueLocalNotifications = false;
		ScheduleQueuedLocalNotifications();

		WPLNMDebugLogFlush();
	}

	void WPLNMDebugLog(string str)
	{
		logs.Add(str);
	}
	void WPLNMDebugLogFlush()
	{
		logs.Clear();
	}
}
