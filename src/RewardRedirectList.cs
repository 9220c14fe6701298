/*
 * Builds the list of link tiles that show where one item can be obtained, drawing on store offers,
 * grab bags, loot events, RBE events, missions and achievements, daily rewards, PVE leagues, the
 * PVP tournament, fight cards and limited-time event leagues. Populate stores the item ID and
 * starts PopulateSequence, which creates a fresh mItemList and runs each source in a fixed order,
 * waiting on the sources that are coroutines. Every source appends through AddLinkData, which also
 * attaches PopulateLinkTile as the tile's fill callback. Once all sources have run, tiles that are
 * not mode-locked are moved ahead of the rest and an array copy of the list goes to the multi-view
 * scroller. The qlist field is shared by the PVE, fight card and limited-time steps and by the
 * background sort, so those steps must run one after another.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using EnhancedUI.EnhancedScroller;
using Multiplayer;
using System.Threading;

public class RewardRedirectList : MonoBehaviour 
{
	[Header("For Regular Scroller")]
	[SerializeField] private Transform linkRoot;
	[Header("For Enhanced Scroller")]
	[SerializeField] private MultiViewScrollerController mMultiScroller;

	/// <summary>
	/// Tiles gathered so far. PopulateSequence and SortUnlockedTileFirst both replace this with a
	/// new list object, so a reference held across those calls goes stale.
	/// </summary>
	private List<MultiViewScrollerData> mItemList;
	private string itemID;
	private float configureWidth = -1f;
	/// <summary>
	/// Server time in ticks at the start of a populate run; DebugTickCheck measures from it and
	/// then moves it forward.
	/// </summary>
	private long tick;
	/// <summary>
	/// List count at the last DebugTickCheck call, so that call can report how many tiles were
	/// added since.
	/// </summary>
	private int preCount;
	/// <summary>
	/// Working list of matched quests, reassigned by the PVE, fight card and limited-time steps and
	/// sorted in place by SortSequence on a worker thread.
	/// </summary>
	private List<RedirectQuest> qlist;
	
	/// <summary>
	/// Returns 0 before the first Populate call, because mItemList is still null then.
	/// </summary>
	public int LINK_COUNT
	{
		get 
		{ 
			if (mItemList == null)
				return 0;
			return mItemList.Count; 
		}
	}

	/// <summary>
	/// Set by Populate and cleared only when PopulateSequence has handed its data to the scroller;
	/// OnGetPVPData reads it to decide whether it must re-sort and re-send the list itself.
	/// </summary>
	public bool IsPopulating { get; private set; }
	
	/// <summary>
	/// The returned count is taken right after the coroutine starts, so it only covers sources
	/// added before the first yield (offers); read LINK_COUNT once IsPopulating is false for the
	/// full total, which PVP tiles whose data comes later still join.
	/// </summary>
	public int Populate( string itemID, float configureWidth = -1f )
	{
		// Stored before the coroutine starts because every source compares reward item IDs against
		// this field.
		this.itemID = itemID;
		this.IsPopulating = true;
		StartCoroutine(PopulateSequence());

		// mItemList is not null here because StartCoroutine runs PopulateSequence synchronously up
		// to its first yield, and the list is created before that yield.
		return mItemList.Count;
	}
	
	IEnumerator PopulateSequence()
	{
		// A fresh list on each run, so calling Populate again drops the tiles from the earlier
		// run.
		mItemList = new List<MultiViewScrollerData>();
		
		this.configureWidth = configureWidth;

		tick = TFUtils.ServerTimeUtc.Ticks;
		PopulateRedirectToOffer();

		// Waiting here means grab bag tiles are in the list before the loot, RBE, mission and
		// daily reward sources run.
		yield return StartCoroutine(PopulateRedirectToGrabbag());
		
		PopulateRedirectToLoot();

		PopulateRedirectToRBE();

		PopulateRedirectToMissions();

		PopulateRedirectToDailyReward();
		
		yield return StartCoroutine(PopulateRedirectToTheRoad());

		// Not awaited: when PVP data has to come from the server, its tiles reach the list through
		// OnGetPVPData, possibly after the scroller already has the data.
		PopulateRedirectToPVP();
		
		// The fight card and limited-time steps are awaited one at a time because each assigns
		// qlist and may sort it on a worker thread.
		yield return StartCoroutine(PopulateRedirectToFightCard());
	
		yield return StartCoroutine(PopulateRedirectToLTTours());
		
		// Must run after every source is added and before the scroller gets the data; PVP tiles
		// whose data comes later are sorted in by OnGetPVPData.
		SortUnlockedTileFirst();
		
		int count = 0;
		if( mMultiScroller != null )
		{
			// SetData gets an array copy, so later changes to mItemList show only after another
			// SetData and Reset.
			mMultiScroller.SetData( mItemList.ToArray() );
			mMultiScroller.Reset();

			count = mItemList.Count;

		}
		
		this.IsPopulating = false;
	}

	/// <summary>
	/// Stable partition: tiles whose bModeLocked is false come first and everything else follows,
	/// each group keeping its order. The local list named locked collects the tiles that are not
	/// mode-locked. Entries that are not FindDialogueLinkData go to the back. Example: [A locked, B
	/// open, C locked, D open] becomes [B, D, A, C].
	/// </summary>
	void SortUnlockedTileFirst()
	{
		List<MultiViewScrollerData> locked = new List<MultiViewScrollerData>();
		foreach(var item in mItemList)
		{
			FindDialogueLinkData data = item as FindDialogueLinkData;
			if (data!=null && !data.bModeLocked)
				{
					locked.Add(item);
				}
				
		}

		foreach(var item in locked)
			mItemList.Remove(item);
			
		locked.AddRange( mItemList.ToArray() );
		
		mItemList = locked;
	}

	/// <summary>
	/// Returns the label and ID followed by the number of tiles added since the last call and the
	/// ticks elapsed since the last call, then resets both baselines. Example: preCount 3 and a
	/// list of 7 gives "[4]".
	/// </summary>
	string DebugTickCheck(string _s, string _id )
	{
		int count = 0;
		long result;
		result =  TFUtils.ServerTimeUtc.Ticks - tick;
		tick = TFUtils.ServerTimeUtc.Ticks;

		count = mItemList.Count - preCount;
		preCount = mItemList.Count;
		return _s + _id + " [" + count.ToString() + "]   tick["+result.ToString()+"]\n";
	}
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	
	/// <summary>
	/// The scroller calls this for each tile through the DataPopulateCallback set in AddLinkData.
	/// The data is cast to FindDialogueLinkData and passed on only when the cell object carries a
	/// FindDialogueLinkTileScript.
	/// </summary>
	public void PopulateLinkTile(EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
	{
		FindDialogueLinkData linkData = _data as FindDialogueLinkData;
		FindDialogueLinkTileScript tileScript = _go.GetComponent<FindDialogueLinkTileScript>();
		if( tileScript != null )
		{
			tileScript.Populate( linkData );
		}
	}

	/// <summary>
	/// Adds one tile for each available loot event that contains the item, skipping any event whose
	/// ID is on MiscParams.LootRedirectExcludeList. Tiles follow the order in which
	/// GetAvailableLootEvents returns the events.
	/// </summary>
	void PopulateRedirectToLoot()
	{
		List<GachaEventData> lootRedirectList = new List<GachaEventData>();

		List<GachaEventStatus> available = GachaMainController.GetAvailableLootEvents(false);
		
		foreach( GachaEventStatus status in available )
		{
			GachaEventData lootEvent = status.Event;
			
			if( MiscParams.LootRedirectExcludeList.Contains(lootEvent.ID) )
				continue;
			
			if( lootEvent.ContainsItemID(itemID) )
				lootRedirectList.Add(lootEvent);
		}
		
		foreach( var lootEvent in lootRedirectList )
		{
			FindDialogueLootLinkData linkData = new FindDialogueLootLinkData(lootEvent);
			AddLinkData(linkData);
		}
	}
	
	/// <summary>
	/// Sorts each RBE event into a leaderboard list, when any segment's leaderboard reward holds
	/// the item, and a milestone list, when a claimable milestone holds it or else a milestone the
	/// user has not reached yet. An event in both lists gets a single "both" tile instead. Tiles
	/// are added in the order: both, leaderboard only, milestone only.
	/// </summary>
	void PopulateRedirectToRBE()
	{
		List<RBEEventData> events = Singleton<RBEManager>.Instance.lastRBEEvents;

		List<RBEEventData> eventList_1 = new List<RBEEventData>();
		List<RBEEventData> eventList_2 = new List<RBEEventData>();
		foreach( RBEEventData eventData in events )
		{
			// Stops the nested search at the first match, so an event enters the leaderboard list
			// at most once.
			bool exit = false;

			//exceed point first
			for (int i=0; i < eventData.SegmentData.SegmentEntries.Count && !exit; ++i )
			{
				RBESegmentEntry segment = eventData.SegmentData.SegmentEntries[i];
				for( int j=0; j < segment.LeaderboardReward.LeaderboardEntries.Count && !exit; ++j )
				{	
					RBELeaderboardEntry leaderboard = segment.LeaderboardReward.LeaderboardEntries[j];
					for( int k=0; k < leaderboard.RewardEntries.Count && !exit; ++k )
					{
						RewardEntry reward = leaderboard.RewardEntries[k];
						if(reward.GetItemID() == itemID)
						{
							eventList_1.Add(eventData);
							exit = true;
						}
					}
				}
			}
			
			// A user with no record counts as score 0, so every milestone with a positive point
			// counts as not yet reached.
			int userScore = 0;
			var eventStatus = Singleton<RBEManager>.Instance.GetRBEUser(eventData.ID);
			userScore = eventStatus == null ? 0 : eventStatus.Score;
			// Cleared so the milestone search does not depend on the leaderboard result.
			exit = false;
			if(eventStatus != null)
			{
				// see if already claimed milestone
				foreach(RBEMilestoneEntry entry in eventStatus.ClaimableMilestones)
				{
					for( int i=0; i < entry.RewardEntries.Count && !exit; ++i )
					{
						RewardEntry reward = entry.RewardEntries[i];
						if(reward.GetItemID() == itemID)
						{
							eventList_2.Add (eventData);
							exit = true;
						}
					}
				}
			}
			
			// then see if milestone
			if(!exit)
			{
				for (int i=0; i < eventData.SegmentData.SegmentEntries.Count && !exit; ++i )
				{
					RBESegmentEntry segment = eventData.SegmentData.SegmentEntries[i];
					for( int j=0; j < segment.MilestoneReward.MilestoneEntries.Count && !exit; ++j )
					{	
						RBEMilestoneEntry milestone = segment.MilestoneReward.MilestoneEntries[j];
						// Strictly below: with a score of 500, a 500-point milestone is skipped
						// and a 600-point one is searched.
						if(userScore < milestone.MilestonePoint)
						{
							for( int k=0; k < milestone.RewardEntries.Count && !exit; ++k )
							{
								RewardEntry reward = milestone.RewardEntries[k];
								if(reward.GetItemID() == itemID)
								{
									eventList_2.Add (eventData);
									exit = true;
								}
							}
						}
					}
				}
			}
		}
		
		// take out duplicates
		List<RBEEventData> list = new List<RBEEventData>();
		// Collects events whose ID is in both lists; the Contains check keeps each event in the
		// list only once, even when several pairs share its ID.
		foreach(RBEEventData event1 in eventList_1)
		{
			foreach(RBEEventData event2 in eventList_2)
			{
				if(event1.ID == event2.ID)
				{
					if(!list.Contains (event1))
					{
						list.Add(event1);
					}
				}
			}
		}
		
		// Removing the shared events from both single lists means each event gets exactly one RBE
		// tile.
		foreach(RBEEventData eventFound in list)
		{
			if(eventList_1.Contains (eventFound))
				eventList_1.Remove(eventFound);
			if(eventList_2.Contains (eventFound))
				eventList_2.Remove(eventFound);
		}
		
		// show link for both leaderboard and milestone reward
		for(int i = 0; i < list.Count; ++i)
		{
			// The localized template's <RBEName> placeholder is replaced with the localized event
			// name.
			string format = LORNETIALocalization.Get("!!FIND_REDIRECT_RBE_BOTH");
			format = format.Replace("<RBEName>", LORNETIALocalization.Get(list[i].EventName));
			FindDialogueRBELinkData linkData = new FindDialogueRBELinkData(list[i], format);
			AddLinkData(linkData);
		}
		// show link for leaderboard link
		for(int i = 0; i < eventList_1.Count; ++i)
		{
			string format = LORNETIALocalization.Get("!!FIND_REDIRECT_RBE_LEADERBOARD");
			format = format.Replace("<RBEName>", LORNETIALocalization.Get(eventList_1[i].EventName));
			FindDialogueRBELinkData linkData = new FindDialogueRBELinkData(eventList_1[i], format);
			AddLinkData(linkData);
		}
		
		// show link for milestone link
		for(int i = 0; i < eventList_2.Count; ++i)
		{
			string format = LORNETIALocalization.Get("!!FIND_REDIRECT_RBE_MILESTONE");
			format = format.Replace("<RBEName>", LORNETIALocalization.Get(eventList_2[i].EventName));
			FindDialogueRBELinkData linkData = new FindDialogueRBELinkData(eventList_2[i], format);
			AddLinkData(linkData);
		}
	}
	
	/// <summary>
	/// Missions and achievements go through the same milestone matching; they differ only in the
	/// template text and the tab passed to the tile.
	/// </summary>
	void PopulateRedirectToMissions()
	{
		List<RBEEventData> missions = GetMissionRedirectList(Singleton<RBEManager>.Instance.lastMissions, Singleton<RBEManager>.Instance.lastMissionsUserData);

		foreach(RBEEventData eventData in missions)
		{
			string linkName = LORNETIALocalization.Get("!!FIND_REDIRECT_DAILY_MISSION_MILESTONE");
			linkName = linkName.Replace("<MissionName>", LORNETIALocalization.Get(eventData.EventName));
			FindDialogueMissionLinkData linkDatum = new FindDialogueMissionLinkData(eventData, MissionMainController.MissionTab.Missions, linkName);
			AddLinkData(linkDatum);
		}
		
		missions = GetMissionRedirectList(Singleton<RBEManager>.Instance.lastAchievements, Singleton<RBEManager>.Instance.lastAchievementsUserData);
		
		foreach(RBEEventData eventData in missions)
		{
			string linkName = LORNETIALocalization.Get("!!FIND_REDIRECT_ACHIEVEMENT_MILESTONE");
			linkName = linkName.Replace("<MissionName>", LORNETIALocalization.Get(eventData.EventName));
			FindDialogueMissionLinkData linkDatum = new FindDialogueMissionLinkData(eventData, MissionMainController.MissionTab.Achievements, linkName);
			AddLinkData(linkDatum);
		}
	}
	
	/// <summary>
	/// Applies the RBE milestone rule to each event: a matching claimable milestone counts first,
	/// and otherwise only milestones above the user's score are searched. Each event is added at
	/// most once, and there is no leaderboard check.
	/// </summary>
	List<RBEEventData> GetMissionRedirectList( List<RBEEventData> _eventList, List<RBEUser> _progress )
	{
		List<RBEEventData> missions = new List<RBEEventData>();
		
		foreach( RBEEventData eventData in _eventList )
		{
			bool exit = false;
			
			int userScore = 0;
			// No progress entry for the event means a score of 0 and no claimable milestones.
			var raceStatus = _progress.Find(m => m.EventID == eventData.ID);
			userScore = raceStatus == null ? 0 : raceStatus.Score;
			
			exit = false;
			if(raceStatus != null)
			{
				// see if already claimed milestone first because the milestone point is gone
				foreach(RBEMilestoneEntry entry in raceStatus.ClaimableMilestones)
				{
					for( int i=0; i < entry.RewardEntries.Count && !exit; ++i )
					{
						RewardEntry reward = entry.RewardEntries[i];
						if(reward.GetItemID() == itemID)
						{
							missions.Add(eventData);
							exit = true;
						}
					}
				}
			}
			
			// then see if milestone
			if(!exit)
			{
				for (int i=0; i < eventData.SegmentData.SegmentEntries.Count && !exit; ++i )
				{
					RBESegmentEntry segment = eventData.SegmentData.SegmentEntries[i];
					for( int j=0; j < segment.MilestoneReward.MilestoneEntries.Count && !exit; ++j )
					{	
						RBEMilestoneEntry milestone = segment.MilestoneReward.MilestoneEntries[j];
						if(userScore < milestone.MilestonePoint)
						{
							for( int k=0; k < milestone.RewardEntries.Count && !exit; ++k )
							{
								RewardEntry reward = milestone.RewardEntries[k];
								if(reward.GetItemID() == itemID)
								{
									missions.Add(eventData);
									exit = true;
								}
							}
						}
					}
				}
			}
		}
		
		return missions;
	}
	
	/// <summary>
	/// Keeps offers that contain the item and have ShowInStore set, taken from the offer list
	/// filtered by the segmentation manager's offer IDs.
	/// </summary>
	void PopulateRedirectToOffer()
	{
		List<OffersData> offerRedirectList = new List<OffersData>();
		string[] segmentOfferIDs = DetachedSingleton<GameSegmentationManager>.Instance.allOfferIds.ToArray();
		List<OffersData> availableOffers = DataManager<OffersDataManager, OffersData>.Instance.GetOfferList(15, segmentOfferIDs);
		
		foreach( var offer in availableOffers )
		{
			if( offer.ContainsItemID(itemID) && offer.ShowInStore )
			{
				offerRedirectList.Add(offer);
			}
		}
		
		foreach( var offer in offerRedirectList )
		{
			FindDialogueOfferLinkData linkData = new FindDialogueOfferLinkData(offer);
			AddLinkData(linkData);
		}
	}
	
	/// <summary>
	/// Requests the purchasable currency grab bags and polls each frame until the callback fires,
	/// whether or not the request succeeded. It then generates each bag's pool and adds a tile for
	/// every pool entry holding the item, so a bag that lists the item in two entries yields two
	/// tiles.
	/// </summary>
	IEnumerator PopulateRedirectToGrabbag()
	{
		bool onGetGrabbag = false;
		Singleton<GrabBagManager>.Instance.RequestPurchasableBags(GrabBagManager.RequestBagsFilter.Currency, (bool success) => 
		                                                          {
			onGetGrabbag = true;
		}, true);
		
		// The loop waits until the request callback has set the flag.
		while(!onGetGrabbag)
			yield return null;

		Dictionary<string, GrabBag> available = Singleton<GrabBagManager>.Instance.purchaseableGrabBags;

		// Ends only this sub-coroutine; PopulateSequence continues with the next source.
		if(available == null)
			yield break;

		Dictionary<string, GrabBagInfo> grabbagInfos = new Dictionary<string, GrabBagInfo>();

		foreach(KeyValuePair<string, GrabBag> item in available)
		{
			GrabBagInfo info;
			if(grabbagInfos.TryGetValue(item.Key, out info))
			{
				info.SetAvailableGrabBag(item.Value);
			}
			else
			{
				GrabBagInfo newInfo = new GrabBagInfo();
				newInfo.SetAvailableGrabBag(item.Value);
				grabbagInfos.Add(item.Key, newInfo);
			}
		}

		foreach(KeyValuePair<string, GrabBagInfo> item in grabbagInfos)
		{
			GrabBagInfo grabbagInfo = item.Value;
			//get fixed grab bag pool and loop it throught to find rewarditemid exist
			List<GrabBagInfo.PoolGroup> groups = grabbagInfo.GeneratePool(-1);
			for (int i = 0; i < groups.Count; i++)
			{
				List<GrabBagInfo.PoolItemData> poolItems = groups[i].items;
				for (int j = 0; j < poolItems.Count; j++)
				{
					if (poolItems[j].inventory.GetItemID() == this.itemID)
					{
						FindDialogueGrabBagLinkData offerLinkData = new FindDialogueGrabBagLinkData(grabbagInfo.data);
						AddLinkData(offerLinkData);
					}
				}
			}
		}

	}
	
	/// <summary>
	/// Checks eight consecutive daily reward keys, starting at the player's
	/// DailyRewardNotificationProgress. Example: progress 5 checks the rows "5" through "12". Only
	/// the first day that offers the item gets a tile.
	/// </summary>
	void PopulateRedirectToDailyReward()
	{
		int dailyCount = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DailyRewardNotificationProgress;
		
		for (int i = 0; i < 8; ++i)
		{
			DailyRewardData dailyRewardData = DataManager<DailyRewardDataManager, DailyRewardData>.Instance.GetData(dailyCount.ToString(), true);
			// A day without a row (before the first reward, or past the table's end) gives nothing.
			if (dailyRewardData == null)
			{
				++dailyCount;
				continue;
			}
			foreach (DailyRewardEntry dailyRewardEntry in dailyRewardData.DailyRewardEntries)
			{
				foreach (RewardEntry rewardEntry in dailyRewardEntry.RewardEntries)
				{
					// Entries without a rewarded item cannot match and are skipped.
					if (rewardEntry.ItemRewarded == null)
						continue;
					
					if (rewardEntry.ItemRewarded.GetItemID() == this.itemID)
					{
						FindDialogueDailyRewardLinkData linkData = new FindDialogueDailyRewardLinkData(dailyCount);
						AddLinkData(linkData);
						return; //return here : if has more reward with same item in 1 daily reward we only want to show once
					}
				}
			}
			
			++dailyCount;
		}
	}
	
	/// <summary>
	/// One matched quest at a given difficulty. Tier and quest_index stay -1 unless the fight card
	/// step sets them.
	/// </summary>
	struct RedirectQuest
	{
		public QuestData q;
		public int difficulty;
		public int tier;
		public int quest_index;
		public bool locked;

		public RedirectQuest(QuestData _q, int _diff, bool _locked, int _tier = -1, int _quest_index = -1)
		{
			q = _q;
			difficulty = _diff;
			tier = _tier;
			quest_index = _quest_index;
			locked = _locked;
		}
	}
	/// <summary>
	/// Gathers the active leagues from every book in BookDict and skips the whole book when its
	/// first league's ID is League_FTUE. It then matches quests, sorts them and adds a PVE tile for
	/// each one.
	/// </summary>
	IEnumerator PopulateRedirectToTheRoad()
	{
		// Get active leagues that are not tutorial
		List<LeagueData> Leagues = new List<LeagueData>();
		
		foreach( var book in LeagueDataManager.BookDict )
		{
			if( book.Value == null || book.Value.Count < 1 ) continue;
			
			var leag = book.Value[0];
			if( leag == null ) continue;
			
			// The ID check is made only on the book's first entry, so it excludes every league in
			// that book.
			if( leag.ID == "League_FTUE" ) continue;
			
			for (int i = 0; i < book.Value.Count; i++)
			{
				leag = book.Value[i];
				if( leag == null ) continue;

				if (!leag.Active)
					continue;

				Leagues.Add(leag);
			}
		}
		
		// Get Everything in those leagues
		qlist = GetRedirectQuestInfo(Leagues);
		
		if( qlist.Count > 0 )
		{
			// Sorting by recommended talent
			yield return StartCoroutine( SortWaitSequence() );
			
			foreach( var item in qlist )
			{
				FindDialoguePVELinkData linkData = new FindDialoguePVELinkData(item.q, item.difficulty, itemID);
				// The lock state comes from the player's PVE progression for that quest,
				// difficulty and league.
				linkData.bModeLocked = !Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.IsQuestUnlocked(item.difficulty, item.q, item.q.League);
				AddLinkData(linkData);
			}
		}
	}
	
	/// <summary>
	/// Set on the main thread before the worker thread starts, and cleared by the worker once the
	/// sort finishes.
	/// </summary>
	bool bSorting = false;
	/// <summary>
	/// Sorts qlist on a new thread and yields one frame at a time until bSorting is cleared.
	/// Nothing else should touch qlist during that wait.
	/// </summary>
	IEnumerator SortWaitSequence()
	{
		bSorting = true;
		Thread tSort = new Thread(new ThreadStart(SortSequence));
		tSort.Start();
		
		while( bSorting )
			yield return null;
	}
	
	/// <summary>
	/// Ascending by recommended talent score. Example: scores 300, 120 and 250 come out as 120,
	/// 250, 300. List.Sort is not stable, so equal scores may change order.
	/// </summary>
	void SortSequence()
	{
		qlist.Sort( (a, b) => {
			return a.q.GetRecommendedTalentScore(false).CompareTo( b.q.GetRecommendedTalentScore(false) );
		} );
		
		bSorting = false;
	}	
	
	/// <summary>
	/// Covers every difficulty from 0 up to DifficultyTypeCount that is open for the league. A
	/// quest matches when it has no stars yet and its guaranteed drop is the item, or when any of
	/// its first three weight tables lists the item. A quest can appear once for each difficulty.
	/// </summary>
	List<RedirectQuest> GetRedirectQuestInfo( List<LeagueData> _leagues )
	{
		List<RedirectQuest> forReturn = new List<RedirectQuest>();
		
		foreach( var league in _leagues )
		{
			for( int diff = 0; diff < MiscParams.DifficultyTypeCount; ++diff )
			{
				if(!DataManager<MiscParams, DummyData>.Instance.IsDifficultyOpen(diff, league))
					continue;
				
				if( league.QuestsWithDifficulty == null ) continue;
				
				var quests = league.QuestsWithDifficulty[diff];
				foreach( var quest in quests )
				{
					int numStar = 0;
					Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.GetQuestStarCount(diff, quest, out numStar);
					//if not complete and guarenteed drop is the item
					bool found = false;
					// The guaranteed drop counts only while the quest has zero stars.
					if(numStar <=0 && quest.GuaranteedDrop != null)
					{
						found = quest.GuaranteedDrop.ItemRewarded.GetItemID() == itemID;
					}
					
					if(!found)
					{
						// At most three tables are checked. With two tables, indices 0 and 1 are
						// checked and the loop breaks at 2; null tables are skipped.
						for( int weightGroupIndex = 0; weightGroupIndex < 3; ++weightGroupIndex )
						{
							if(weightGroupIndex >= quest.WeightsTables.Count)
								break;
							
							var weight = quest.WeightsTables[weightGroupIndex];
							if( weight == null ) continue;
							for( int i=0; i < weight.AllPossibleRewards.Length && !found; ++i )
							{
								if( weight.AllPossibleRewards[i].ItemRewarded != null &&
								   weight.AllPossibleRewards[i].ItemRewarded.GetItemID() == itemID )
									found = true;
							}
						}
					}
					
					if(found)
					{
						// Locked is true when the quest already has stars.
						RedirectQuest q = new RedirectQuest(quest, diff, numStar>0);
						forReturn.Add(q);
					}
				}
			}
		}
		
		return forReturn;
	}

	/// <summary>
	/// True only when the reward is a bag-token currency whose first grab bag found by token ID has
	/// a generated pool containing the item. The check builds a local GrabBag populated with a
	/// count of 1 to generate that pool.
	/// </summary>
	private bool IsTargetItemExistInGrabBag(RewardEntry _reward, string _item_id)
	{
		if (_reward.ItemRewarded == null)
			return false;

		if (_reward.ItemRewarded.Currency != null && _reward.ItemRewarded.Currency.CurrencyCategory == CurrencyCategoryEnum.BagToken)
		{
			GrabBagData referenceGrabBagData = Singleton<GrabBagManager>.Instance.GetFirstGrabBagInfoByTokenID(_reward.ItemRewarded.Currency.ID, false);
			if (referenceGrabBagData != null)
			{
				GrabBag localGrab = new GrabBag(null, false);
				
				GrabBagInfo grabbagInfo = new GrabBagInfo();
				localGrab.Populate(referenceGrabBagData.ID, referenceGrabBagData, 1);
				grabbagInfo.SetAvailableGrabBag(localGrab);
				
				//get fixed grab bag pool and loop it throught to find rewarditemid exist
				List<GrabBagInfo.PoolGroup> groups = grabbagInfo.GeneratePool(-1);
				for (int i = 0; i < groups.Count; i++)
				{
					List<GrabBagInfo.PoolItemData> poolItems = groups[i].items;
					for (int j = 0; j < poolItems.Count; j++)
					{
						if (poolItems[j].inventory.GetItemID() == _item_id)
						{
							return true;
						}
					}
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Uses the cached active tournament when there is one. Otherwise it asks the server for
	/// tournaments, registering the operation with BlockTillMessage for GET_TOURNAMENTS before
	/// executing it. Either way, OnGetTournaments then fetches the PVP data.
	/// </summary>
	void PopulateRedirectToPVP()
	{
		PVPTournamentEntry pvpTournamentEntry = ICMultiplayer.lastActiveTournamentEntry;
		if(pvpTournamentEntry == null)
		{
			TFServerOp serverOperation = Multiplayer.Multiplayer.GetTournaments(Singleton<SessionManager>.Instance.theSession,
			                                                                    OnGetTournaments );
			
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_TOURNAMENTS, null, serverOperation);
			serverOperation.Execute();
		}
		else
		{
			OnGetTournaments(true, null);
		}
	}
	
	/// <summary>
	/// Ignores the success flag and payload and rechecks the cached entry; when that is still null,
	/// no PVP tiles are added.
	/// </summary>
	void OnGetTournaments(bool success, Dictionary<string, object> dict)
	{
		PVPTournamentEntry pvpTournamentEntry = ICMultiplayer.lastActiveTournamentEntry;
		if(pvpTournamentEntry == null)
		{
			return;
		}

		Multiplayer.Multiplayer.ExecuteBlockingGetPVPData(Singleton<SessionManager>.Instance.theSession,
		                                                   OnGetPVPData, null);
	}

	/// <summary>
	/// Every source adds tiles here; null data is ignored.
	/// </summary>
	void AddLinkData( FindDialogueLinkData _data )
	{
		if( _data != null )
		{
			_data.DataPopulateCallback = PopulateLinkTile;
			mItemList.Add(_data);
		}
	}
	
	/// <summary>
	/// Adds at most one milestone tile and at most one leaderboard tile, each with a lock state
	/// taken from the PVPHub menu.
	/// </summary>
	void OnGetPVPData(bool success, Dictionary<string, object> dict)
	{
		if(!success)
			return;

		bool modeLocked = !Singleton<BottomMenuController>.Instance.IsMenuUnlocked(MenuType.PVPHub);

		bool exit = false;
		
		if (ICMultiplayer.lastActiveTournamentEntry == null)
			return;
		if (ICMultiplayer.lastActiveTournamentEntry.MilestoneReward == null)
			return;
		
		//milestone
		int addedItemCount = mItemList.Count;
		for (int mileStoneEntryCount = 0; mileStoneEntryCount < ICMultiplayer.lastActiveTournamentEntry.MilestoneReward.MilestoneEntries.Count; mileStoneEntryCount++)
		{
			PVPMilestoneEntry pvpMileStoneEntry = ICMultiplayer.lastActiveTournamentEntry.MilestoneReward.MilestoneEntries[mileStoneEntryCount];
			// Milestones whose required fame is at or above the player's fame are searched.
			// Example: at fame 1000, milestones of 800, 1000 and 1500 leave 1000 and 1500 to
			// check. Once exit is set, no later milestone adds a tile.
			if (!exit && pvpMileStoneEntry.FamePointRequired >= ICMultiplayer.lastTournamentPlayerData.fame)
			{
				foreach (RewardEntry reward in pvpMileStoneEntry.RewardEntries)
				{
					if (!exit)
					{
						// A reward matches when its item ID equals the target or when it is a bag
						// token whose pool holds the item.
						exit = reward.ItemRewarded.GetItemID() == this.itemID;
						if (!exit)
						{
							exit = IsTargetItemExistInGrabBag(reward, this.itemID);
						}
						if (exit)
						{
							FindDialoguePVPLinkData linkData = new FindDialoguePVPLinkData(pvpMileStoneEntry);
							linkData.bModeLocked = modeLocked;
							AddLinkData(linkData);
						}
					}
				}
			}
		}
		
		//leaderboard
		PVPLeaderboardEntry pvpLeaderBoardEntry = null;
		{
			// Scanning starts at the entry matching the player's leagueID and carries on into
			// later entries. The first entry with a match is kept and leagueFound is cleared, so
			// the entries after it are skipped. Example: with entries L1, L2 and L3, a player in
			// L2 and the item only in L3, the L3 entry is kept.
			bool leagueFound = false;
			foreach (PVPLeaderboardEntry pvpLeaderBoardEntry1 in ICMultiplayer.lastActiveTournamentEntry.LeaderboardReward.LeaderboardEntries)
			{
				if (pvpLeaderBoardEntry1.LeaderboardID == ICMultiplayer.lastTournamentPlayerData.leagueID)
					leagueFound = true;
				if (leagueFound)
				{
					foreach (RewardEntry reward1 in pvpLeaderBoardEntry1.RewardEntries)
					{
						if (reward1.ItemRewarded == null)
							continue;
						exit = reward1.ItemRewarded.GetItemID() == this.itemID;
						if (!exit)
						{
							exit = IsTargetItemExistInGrabBag(reward1, this.itemID);
						}
						if (exit)
						{
							pvpLeaderBoardEntry = pvpLeaderBoardEntry1;
							leagueFound = false;
						}
					}
				}
			}
			
			if (pvpLeaderBoardEntry != null)
			{
				FindDialoguePVPLinkData linkData = new FindDialoguePVPLinkData(pvpLeaderBoardEntry);
				linkData.bModeLocked = modeLocked;
				AddLinkData(linkData);
			}
		}

		// Data that comes after the populate pass has sorted the list and handed it to the
		// scroller is sorted in and handed over again.
		if (!IsPopulating)
		{
			SortUnlockedTileFirst();
			if( mMultiScroller != null )
			{
				mMultiScroller.SetData( mItemList.ToArray() );
				mMultiScroller.Reset();
			}
		}
	}
	
	/// <summary>
	/// Creates a new qlist and, for each current fight card, searches every reward tier, or only
	/// the current tier once the player has a wrestler list for that card. The first matching
	/// reward stops the search for that card. The matches are sorted and each gets a tile locked by
	/// the missions menu state.
	/// </summary>
	IEnumerator PopulateRedirectToFightCard()
	{
		bool menu_locked = !Singleton<BottomMenuController>.Instance.IsMenuUnlocked(MenuType.PVECircuitSelect_Missions);
		QuestData target_quest = null;
		LeagueData target_league = null;

		qlist = new List<RedirectQuest>();
		
		var cards = Singleton<FightCardManager>.Instance.GetCurrentFightCards(false);
		
		foreach(var card in cards)
		{
			int tierStart = 0;
			int tierEnd = card.Rewards.Count;
			
			// if fightcard, only need to check for current tier which user is tracked
			string[] wrestlerList = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.GetFightCardWrestlerList(card.difficulty, card.League);
			if(wrestlerList != null)
			{
				// GetCurrentTier is 1-based here: tier 3 checks only index 2.
				tierStart = card.GetCurrentTier() - 1;
				tierEnd = tierStart + 1;
			}
			bool exit = false;
			for(int i = tierStart; i < tierEnd && !exit; ++i)
			{
				FightCardRewardsData tierReward = card.Rewards[i];
				for(int j = 0; j < tierReward.Items.Length && !exit; ++j)
				{
					FightCardRewardsData.RewardItem reward = tierReward.Items[j];
					if(reward.reward.ItemRewarded != null)
					{
						exit = reward.reward.GetItemID() == this.itemID;
						if (!exit)
						{
							exit = IsTargetItemExistInGrabBag(reward.reward, this.itemID);
						}
						if (exit)
						{
							target_league = card.League;
							// The reward's index within the tier is used as the index into the
							// league's Quests, so the j-th reward maps to the j-th quest.
							target_quest = card.League.Quests[j];

							// Difficulty 0, with the tier and reward index stored for the tile.
							RedirectQuest q = new RedirectQuest(card.League.Quests[j], 0, false, i, j);
							qlist.Add(q);
							exit = true;
						}
					}
				}
			}
		}
		
		// then check to populate menu
		if( qlist.Count > 0 )
		{
			yield return StartCoroutine( SortWaitSequence() );
			
			foreach( var q in qlist )
			{
				FindDialogueFightCardLinkData linkData = new FindDialogueFightCardLinkData(q.q, q.tier, itemID);
				linkData.bModeLocked = menu_locked;
				AddLinkData(linkData);
			}
		}
		
	}
	
	/// <summary>
	/// Runs the same quest matching over the active event leagues. Every tile's lock state comes
	/// from the missions menu rather than from per-quest progress.
	/// </summary>
	IEnumerator PopulateRedirectToLTTours()
	{
		bool menu_locked = !Singleton<BottomMenuController>.Instance.IsMenuUnlocked(MenuType.PVECircuitSelect_Missions);
		// Get active event leagues
		List<LeagueData> Leagues = DataManager<LeagueDataManager, LeagueData>.Instance.GetActiveEvents(true, false, QuestLineEnum.Event);
		
		// Get Everything in those leagues
		qlist = GetRedirectQuestInfo(Leagues);
		
		if( qlist.Count > 0 )
		{
			// Sorting by recommended talent
			yield return StartCoroutine( SortWaitSequence() );
			
			foreach( var item in qlist )
			{
				FindDialogueLTPVELinkData linkData = new FindDialogueLTPVELinkData(item.q, item.difficulty, itemID);
				linkData.bModeLocked = menu_locked;
				AddLinkData(linkData);
			}
		}
	}
}
