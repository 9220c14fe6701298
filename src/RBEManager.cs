/*
 * Holds the client's view of ranked events, achievements and missions. ParseRBEEvents splits event
 * definitions by type. The progress parsers merge per-event user progress by event ID, either into
 * server-fed "last" lists or into PlayerPrefs-fed "presented" lists, and then refresh the main
 * menu, the mission stack count and the next daily reset time. Presented progress,
 * analytics-reported progress and the record of shown events are each stored as a JSON list in
 * PlayerPrefs, and every write immediately reloads its list from the stored string. Milestone
 * definitions are grouped from runs of consecutive database rows into RBEMilestoneData objects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;
using MisaFen;

/*	
	RBEManager - Leaderboards Over Time
*/

/* 
	RBE BOARD ENTRY is a data class that represents a single row on an RBE leaderboard.
*/
public class RBEBoardEntry
{
    //milestone & achievement
    public RBEBoardType                     BoardType;

    private List<RewardEntry>               _RewardEntries = new List<RewardEntry>();

    public RBEBoardEntry()
    {
    }

    public List<RewardEntry> RewardEntries
    {
        get { return _RewardEntries; }
    }

    /// <summary>
    /// Parses comma-separated id:count pairs: "a:5,b" asks the parent for a with count 5 and b with
    /// count 1. A count that fails to parse becomes 0, because TryParse writes 0 on failure. Null
    /// results from the parent are skipped, and entries accumulate across calls.
    /// </summary>
    public void AddRewardEntry(LoadableData parent, string str)
    {

        string[] arr = str.Split(new char[] { ',' });

        foreach (string e in arr)
        {
            string[] d = e.Split(new char[] { ':' });
            int count = 1;
            if (d.Length > 1)
                Int32.TryParse(d[1], out count);
            string filePath = BoardType == RBEBoardType.Leaderboard ? DataManager<RBELeaderboardDataManager, RBELeaderboardData>.Instance.FilePath : DataManager<RBEMilestoneDataManager, RBEMilestoneData>.Instance.FilePath;
            RewardEntry entry = parent.CreateRewardEntry(d[0], count, 0, -1,  PosterUsageType.None, 0, false);

            if (entry != null)
            {
                _RewardEntries.Add(entry);
            }
        }
    }
}

/*
	RBE MILESTONE ENTRY is a data class that represents a single row in an RBE definition from the milestone database.
	One RBE definition is a list of these rows.
*/
public class RBEMilestoneEntry : RBEBoardEntry
{
	private int 		_MilestoneIndex;
	private int 		_MilestonePoint;
    private int         _MilestoneNumID;

	/// <summary>
	/// n is the 1-based position inside its milestone group and nId is the row's numeric database
	/// ID; RBEMilestoneDataManager.ParseRows supplies both.
	/// </summary>
	public RBEMilestoneEntry(LoadableData parent, Dictionary<string, object> dict, int n, int nId)
	{
		_MilestoneIndex = n;
		_MilestonePoint 	= TFUtils.LoadInt(dict, "MilestonePoints", 0);
        _MilestoneNumID = nId;

		string rewards		= TFUtils.LoadString(dict, "MilestoneRewards", string.Empty);

		// Set before AddRewardEntry, which reads BoardType.
		BoardType			= RBEBoardType.Milestone;

		AddRewardEntry(parent, rewards);
	}

	public int MilestoneIndex
	{
		get { return _MilestoneIndex; }
	}

	public int MilestonePoint
	{
		get { return _MilestonePoint; }
	}

    public int MilestoneNumID
    {
        get { return _MilestoneNumID; }
    }
};

public class RBEMilestoneData : LoadableData
{
    private List<RBEMilestoneEntry> _Entries = new List<RBEMilestoneEntry>();

    public RBEMilestoneData(string milestoneID)
    {
        ID              = milestoneID;
    }

    public List<RBEMilestoneEntry> MilestoneEntries
    {
        get { return _Entries; }
    }

    public override void Populate(Dictionary<string, object> dict)
    {
    }    

    public void AddMilestoneEntry(RBEMilestoneEntry entry)
    {
        _Entries.Add(entry);
    }

	/// <summary>
	/// These lookups scan in list order, so they return neighbouring milestones only when entries
	/// are in ascending MilestonePoint order. With points 10, 20, 30 and currentPoint 20, this
	/// returns 10, GetCurrentMilestoneEntry returns 20, GetNextMilestoneEntry returns 30 and
	/// GetNextNextMilestoneEntry returns null.
	/// </summary>
	public RBEMilestoneEntry GetPreviousMilestoneEntry(int currentPoint)
    {
        for (int i = MilestoneEntries.Count - 1; i >= 0; i--)
		{
			RBEMilestoneEntry entry = MilestoneEntries[i];
			
			if (entry.MilestonePoint < currentPoint)
			{
				return entry;				
			}
		}
		// Null when currentPoint is at or below the first milestone's points.
		return null;
    }

	public RBEMilestoneEntry GetCurrentMilestoneEntry(int currentPoint)
    {
        for (int i = MilestoneEntries.Count - 1; i >= 0; i--)
		{
			RBEMilestoneEntry entry = MilestoneEntries[i];
			
			if (entry.MilestonePoint <= currentPoint)
			{
				return entry;				
			}
		}
		// Null when currentPoint is below every milestone.
		return null;
    }

    public RBEMilestoneEntry GetNextMilestoneEntry(int currentPoint)
    {
        foreach (RBEMilestoneEntry entry in MilestoneEntries)
        {
            if (entry.MilestonePoint > currentPoint)
                return entry;
        }

        // Null once currentPoint reaches the last milestone's points.
        return null;
    }

    public RBEMilestoneEntry GetNextNextMilestoneEntry(int currentPoint)
    {
        RBEMilestoneEntry nextEntry = GetNextMilestoneEntry(currentPoint);
        if (nextEntry == null)
            return null;

        // Searches from the next milestone's points, so a milestone with equal points is skipped
        // rather than returned.
        RBEMilestoneEntry nextNextEntry = GetNextMilestoneEntry(nextEntry.MilestonePoint);
        return nextNextEntry;
    }
}

/* 
	RBE manager is a server/persistent manager class.
*/
public class RBEManager : Singleton<RBEManager>
{
    /// <summary>
    /// Read by the RBELeaderboard constructor; when true, parsed boards are padded and given random
    /// scores.
    /// </summary>
    public bool                     UseDebugLeaderboard = false;
    /// <summary>
    /// Replaced on every ParseRBELeaderboards call.
    /// </summary>
    public RBELeaderboard			lastRBELeaderboard;

	/// <summary>
	/// Next daily mission reset in UTC, recomputed by SetNextResetTime after every progress update.
	/// </summary>
	public DateTime					nextResetTime;

	public const string 			presentedRBEKey = "RBEPresented";
	public const string 			analyticsResportedRBEKey = "RBEReported";
    
    /// <summary>
    /// Progress as last stored under presentedRBEKey, rebuilt on every load; lastRBEUserData holds
    /// the progress received from the server.
    /// </summary>
    public List<RBEUser>            presentedRBEUserData    = new List<RBEUser>();
    
    public List<RBEUser>            lastRBEUserData         = new List<RBEUser>();
    /// <summary>
    /// Holds only Individual and Faction events; the leaderboard stack counts iterate this list.
    /// </summary>
    public List<RBEEventData>       lastRBEEvents           = new List<RBEEventData>();	
    
    /* Missions & Achievements */    
    
    [Header("Missions & Achievements")]
    public List<RBEEventData>       lastFTUE_Achievements   = new List<RBEEventData>();
	public List<RBEEventData>		lastAchievements   		= new List<RBEEventData>();
    public List<RBEEventData>       lastMissions            = new List<RBEEventData>();
    
    public List<RBEUser>            lastFTUE_AchievementUserData = new List<RBEUser>();
	public List<RBEUser>			lastAchievementsUserData = new List<RBEUser>();
    public List<RBEUser>            lastMissionsUserData    = new List<RBEUser>();
    
    public List<RBEUser>            presentedFTUE_AchievementUserData = new List<RBEUser>();
	public List<RBEUser>			presentedAchievementsUserData = new List<RBEUser>();
    public List<RBEUser>            presentedMissionsUserData = new List<RBEUser>();
    
	/// <summary>
	/// Mirror of the JSON under analyticsResportedRBEKey, reloaded after every write.
	/// </summary>
	public List<RBEUser> 			lastReportedRBEUserData = new List<RBEUser>();

    /// <summary>
    /// Events the player has seen, each recorded by event ID and end timestamp string; records past
    /// their end are dropped on load.
    /// </summary>
    public List<RBEStack>           shownRBEStack = new List<RBEStack>();


    private bool mUseForceEventEnd = false;

	public RBEManager()
	{
		
	}
	
	/* ALL RBE EVENTS */
	public void ParseRBEEvents(List<object> events)
	{
        // All four type lists are cleared first, so each call replaces the event definitions
        // instead of merging them; types not handled by the switch are discarded.
        lastRBEEvents.Clear();
        
        lastFTUE_Achievements.Clear();
        lastAchievements.Clear();
        lastMissions.Clear();
        		
		foreach (object item in events) 
		{			
			Dictionary<string, object> obj = item as Dictionary<string, object>;
			
            RBEEventData eventData = new RBEEventData();
            			
            eventData.SetParent(RBEEventDataManager.Instance);            
            
    		eventData.Populate(obj);

            switch(eventData.EventType)
            {
                case RBEEventType.Individual:
                case RBEEventType.Faction:
                    lastRBEEvents.Add( eventData );
                    break;
                case RBEEventType.FTUE_Achievement:
                    lastFTUE_Achievements.Add( eventData );
                    break;
                case RBEEventType.Achievement:
            		lastAchievements.Add(eventData);
                    break;
                case RBEEventType.Mission:
                    lastMissions.Add( eventData );
                    break;
            }
            
		}
		
		if (MainMenuController.HasInstance)
		{
			MainMenuController.Instance.UpdateRBE();
		}
	}
	
	/// <summary>
	/// _fromPlayerPref picks the target. False writes to the server-fed last lists and reports
	/// Individual and Faction progress to analytics. True rebuilds the presented lists from stored
	/// JSON. The chosen four lists are cleared first, so the input must be a full snapshot.
	/// </summary>
	public void ParseRBEProgress(List<object> progresses, bool _fromPlayerPref = false)
	{
		/*****NEW/PROGRESSION EVENTS FROM SERVER*****/ 
		if (!_fromPlayerPref)
		{
			lastRBEUserData.Clear();
            lastFTUE_AchievementUserData.Clear();
			lastAchievementsUserData.Clear();
            lastMissionsUserData.Clear();
		}
		else //load from playerpref
		{
			presentedRBEUserData.Clear();
            presentedFTUE_AchievementUserData.Clear();
			presentedAchievementsUserData.Clear();
            presentedMissionsUserData.Clear();
		}

		List<RBEUser> eventList = null;

		foreach (object item in progresses) 
		{
			Dictionary<string, object> obj = item as Dictionary<string, object>;
			RBEUser current = new RBEUser(obj);

			RBEUser addedEvent = null;

			// Progress whose event cannot be resolved is skipped.
			if (current.Event == null)
				continue;

            switch(current.Event.EventType)
            {
                case RBEEventType.Individual:
                case RBEEventType.Faction:       
		            
                    if (!_fromPlayerPref)
                    {
						eventList = lastRBEUserData;
						WPAnalyticsManager.Instance.TrackRBEProgress(current);
                    }
                    else
                    {
						eventList = presentedRBEUserData;
                    }
                    
                    break;
                case RBEEventType.FTUE_Achievement:
                    if (!_fromPlayerPref)
                    {
						eventList = lastFTUE_AchievementUserData;
                    }
                    else
                    {
						eventList = presentedFTUE_AchievementUserData;
                    }
                    break;
				case RBEEventType.Achievement:
					if (!_fromPlayerPref)
                    {
						eventList = lastAchievementsUserData;
                    }
                    else
                    {
                        eventList = presentedAchievementsUserData;
                    }
					break;
                case RBEEventType.Mission:
                    if (!_fromPlayerPref)
                    {
                        eventList = lastMissionsUserData;                    
                    }
                    else
                    {
                        eventList = presentedMissionsUserData;
                    }
                    break;
            }
			if (null != eventList)
			{
				// Replace by event ID: an earlier item for the same event is removed and the new
				// one is appended at the end, so within one input the last duplicate wins.
				addedEvent = eventList.Find(m => m.EventID == current.Event.ID);

				if (addedEvent != null)
					eventList.Remove(addedEvent);

				eventList.Add(current);
			}
		}

		// Hotloaded , so call it anytime we hotload so that it synchronizes our arrays(thus our view)
		if(MainMenuController.HasInstance)
		{
			MainMenuController.Instance.UpdateRBE();
		}

		// Both calls also run for a PlayerPrefs load, so loading presented data recomputes the
		// stack count from the last lists and resets nextResetTime.
		UpdateMissionStack();

        SetNextResetTime();
	}

	/// <summary>
	/// Performs the same merge as the server path of ParseRBEProgress, but nothing is cleared, so
	/// events absent from progresses keep their earlier progress, and no analytics are tracked.
	/// </summary>
	public void ParsePartialUpdatedRBEProgress(List<object> progresses)
	{
		List<RBEUser> eventList = null;

		foreach (object item in progresses) 
		{
			Dictionary<string, object> obj = item as Dictionary<string, object>;
			RBEUser current = new RBEUser(obj);

			RBEUser addedEvent = null;

			if (current.Event == null)
				continue;

            switch(current.Event.EventType)
            {
                case RBEEventType.Individual:
                case RBEEventType.Faction:                
					eventList = lastRBEUserData;
                    break;
                case RBEEventType.FTUE_Achievement:
                    eventList = lastFTUE_AchievementUserData;
                    break;
				case RBEEventType.Achievement:
					eventList = lastAchievementsUserData;
					break;
                case RBEEventType.Mission:
                    eventList = lastMissionsUserData;
                    break;
            }
			if (null != eventList)
			{
				addedEvent = eventList.Find(m => m.EventID == current.Event.ID);

				if (addedEvent != null)
					eventList.Remove(addedEvent);

				eventList.Add(current);
			}
		}
		
		// Hotloaded , so call it anytime we hotload so that it synchronizes our arrays(thus our view)
		if(MainMenuController.HasInstance)
		{
			MainMenuController.Instance.UpdateRBE();
		}

		UpdateMissionStack();

        SetNextResetTime();
	}

    /// <summary>
    /// Sums ClaimableMilestones counts across users; a null list, or a user with a null milestone
    /// list, contributes 0.
    /// </summary>
    int GetClaimableMissionCount(List<RBEUser> _list)
    {
        int count = 0;
        if (_list == null)
            return count;

        foreach (RBEUser user in _list)
        {
            if (user.ClaimableMilestones != null)
                count += user.ClaimableMilestones.Count;
        }

        return count;
    }

	void UpdateMissionStack()
	{
        int count = 0;
        
        // FTUE achievement claims count only until the tutorial is complete.
        if (!Singleton<TutorialController>.Instance.IsFTUEComplete())
            count += GetClaimableMissionCount(lastFTUE_AchievementUserData);

        count += GetClaimableMissionCount(lastAchievementsUserData);
        count += GetClaimableMissionCount(lastMissionsUserData);

        // Set is called only when the count changed and a StackCountManager exists.
        if (StackCountManager.HasInstance && count != StackCountManager.Instance.Get( StackCountType.Stack_Missions ) )
		{
			StackCountManager.Instance.Set( StackCountType.Stack_Missions, count );
		}
	}

    /// <summary>
    /// With a reset hour of 5, at 08:00 UTC today's 05:00 is three hours past, so the loop moves it
    /// to tomorrow at 05:00. At 04:00 it stays today at 05:00, and at exactly 05:00 the zero gap is
    /// kept.
    /// </summary>
    private void SetNextResetTime()
    {
        DateTime utcTime = TFUtils.ServerTimeUtc;

        nextResetTime = new DateTime(utcTime.Year, utcTime.Month, utcTime.Day, MiscParams.DailyMissionResetTimeInUTC, 0, 0);
        TimeSpan timelapse = nextResetTime - utcTime;
        
        while (timelapse.Ticks < 0)
        {
            nextResetTime = nextResetTime.AddDays(1);
            timelapse = nextResetTime - utcTime;
        }
    }

    // update a single event progress after player does a certain thing
    // this progress is special and doesnt exist in global list of active events the player has, thus needs to be passed in and updated everytime
    public void ParseSingleRBEProgress( string eventId, Dictionary<string, object> progress, List<RBEUser> list = null )
    {
        if ( list == null )
            list = lastRBEUserData;

        if ( list == null )
            return;

        // Without a list the target is lastRBEUserData; every entry with this event ID is removed,
        // not only the first.
        list.RemoveAll( p => string.Equals( p.EventID, eventId ) );

        // A null progress leaves the event removed with no replacement.
        if ( progress != null )
        {
            RBEUser current = new RBEUser( progress );
            list.Add( current );
        }

        // Hotloaded , so call it anytime we hotload so that it synchronizes our arrays(thus our view)
        if ( MainMenuController.HasInstance )
        {
            MainMenuController.Instance.UpdateRBE();
        }

        UpdateMissionStack();

        SetNextResetTime();
    }

	/// <summary>
	/// Builds a fresh leaderboard on each call and discards the previous one.
	/// </summary>
	public void ParseRBELeaderboards(Dictionary<string, object> dict)
	{
		lastRBELeaderboard = new RBELeaderboard(dict);
	}

	public RBEUser GetRBEUser(string eventID) 
	{
		return lastRBEUserData.Find(m => m.EventID == eventID);
	}

	/// <summary>
	/// Loads from PlayerPrefs only while the presented list is empty; returns null if the event has
	/// no stored progress.
	/// </summary>
	public RBEUser GetPresentedRBEUser(string eventID)
	{
		if (presentedRBEUserData.Count == 0)
		{
			LoadRBEProgressionFromPlayerPref();
		}

		return presentedRBEUserData.Find(m => m.EventID == eventID);
	}

	//in case of we have new unseenRBE, the playerpref wont contain its user data
	//preserve the current user data so we wont get null refrerences
	public void FillEmptyProgressionsToPlayerPref()
	{
		// Writes one item per server-fed event: the stored copy when one exists, else the current
		// server data. Stored events no longer in lastRBEUserData are dropped from storage.
		List<RBEUser> usersToUpdate = new List<RBEUser>();

		foreach (RBEUser user in lastRBEUserData)
		{
			RBEUser addition = user;
			RBEUser userSaved = presentedRBEUserData.Find(m => m.EventID == user.EventID);

			if (userSaved != null)
			{
				addition = userSaved;
			}

			usersToUpdate.Add(addition);
		}

		WriteToPlayerPref(usersToUpdate);
	}

	/// <summary>
	/// With the default empty eventID, every event is stored from server data. With an ID, only
	/// that event takes server data, and each other event keeps its stored copy or falls back to
	/// server data if none is stored. Either way, only events in lastRBEUserData are written.
	/// </summary>
	public void SaveRBEProgressionToPlayerPref(string eventID = "")
	{
		List<RBEUser> usersToUpdate = new List<RBEUser>();
		
		foreach (RBEUser user in lastRBEUserData)
		{
			bool updateAllUsers = (eventID == string.Empty);

			RBEUser addition = user;

			if (updateAllUsers || user.EventID == eventID)
			{
				addition = user;
			}
			else
			{
				RBEUser userSaved = presentedRBEUserData.Find(m => m.EventID == user.EventID);

				if (userSaved != null)
				{
					addition = userSaved;
				}
			}

			usersToUpdate.Add(addition);
		}

		WriteToPlayerPref(usersToUpdate);
	}

	void WriteToPlayerPref(List<RBEUser> usersToUpdate)
	{
		List<object> dictionariesToSave = new List<object>();

		foreach (RBEUser user in usersToUpdate)
		{
			object userObject = GetUserDict(user);
			
			dictionariesToSave.Add(userObject);
		}
		
		string savingListString = Json.Serialize(dictionariesToSave);
		PlayerPrefs.SetString(RBEManager.presentedRBEKey, savingListString);
		
		// The reload rebuilds presentedRBEUserData from the stored string and replaces its objects
		// with freshly parsed ones, so a caller enumerating that list must enumerate a copy.
		LoadRBEProgressionFromPlayerPref();
	}

	void WriteReportedRBEToPlayerPref(List<RBEUser> usersToUpdate)
	{
		List<object> dictionariesToSave = new List<object>();

		foreach (RBEUser user in usersToUpdate)
		{
			object userObject = GetUserDict(user);
			
			dictionariesToSave.Add(userObject);
		}
		
		string savingListString = Json.Serialize(dictionariesToSave);
		PlayerPrefs.SetString(RBEManager.analyticsResportedRBEKey, savingListString);
		
		LoadReportedRBEProgressionFromPlayerPref();
	}

	/// <summary>
	/// RBEUser's dictionary constructor receives these keys when presented or reported data is
	/// reloaded.
	/// </summary>
	Dictionary<string, object> GetUserDict(RBEUser _usr)
	{
		Dictionary<string, object> userObject = new Dictionary<string, object>();
		userObject.Add("eventID", _usr.EventID);
		userObject.Add("name", _usr.UserName);
		userObject.Add("event_active", _usr.IsEventActive);
		userObject.Add("event_points", _usr.EventProgression);
		userObject.Add("bonus_points", _usr.BonusProgression);
		userObject.Add("bonus_completions", _usr.CompletedBonusList);
		userObject.Add("claimable_milestones", _usr.ClaimableMilestonesList);
		userObject.Add("score", _usr.Score);
		userObject.Add("rank", _usr.Rank);

		return userObject;
	}

	public void LoadReportedRBEProgressionFromPlayerPref()
	{
		lastReportedRBEUserData.Clear();

		// A missing key or an empty string leaves the reported list empty; saved items whose event
		// no longer resolves are skipped.
		if ( PlayerPrefs.HasKey(analyticsResportedRBEKey))
		{
			string SavedProgressionString = PlayerPrefs.GetString(analyticsResportedRBEKey);

			if (!String.IsNullOrEmpty(SavedProgressionString))
			{
				List<object> SavedProgressionList = Json.Deserialize(SavedProgressionString) as List<object>;
				
				foreach (object progressionObject in SavedProgressionList)
				{
					Dictionary<string, object> progressionDict = progressionObject as Dictionary<string, object>;			
					RBEUser savedUser = new RBEUser(progressionDict);
					
					if (savedUser.Event == null)
						continue;

					lastReportedRBEUserData.Add(savedUser);
				}
			}
		}
	}

	public RBEUser GetReportedRBEProgression(string _event_id)
	{
		return lastReportedRBEUserData.Find(m => m.EventID == _event_id);
	}

	/// <summary>
	/// Replaces any item with the same event ID, then rewrites and reloads the whole reported list;
	/// afterwards the list holds a parsed copy rather than _usr itself.
	/// </summary>
	public void UpdateReportedRBEProgression(RBEUser _usr)
	{
		RBEUser addedEvent = null;
		addedEvent = lastReportedRBEUserData.Find(m => m.EventID == _usr.Event.ID);
		
		if (addedEvent != null)
			lastReportedRBEUserData.Remove(addedEvent);
		
		lastReportedRBEUserData.Add(_usr);

		WriteReportedRBEToPlayerPref(lastReportedRBEUserData);
	}

	public void LoadRBEProgressionFromPlayerPref()
	{
		// On first use the key is created from current server data; that save already reloads
		// once, and the parse below then runs again on the stored string.
		if (!PlayerPrefs.HasKey(RBEManager.presentedRBEKey))
		{
			SaveRBEProgressionToPlayerPref(string.Empty);
		}

		string SavedProgressionString		= PlayerPrefs.GetString(RBEManager.presentedRBEKey);
		List<object> SavedProgressionList	= Json.Deserialize(SavedProgressionString) as List<object>;
						
		ParseRBEProgress(SavedProgressionList, true);

		//make sure the cached one is current player's
		if (presentedRBEUserData.Count > 0)
		{
			RBEUser firstOne = presentedRBEUserData[0];
			if (firstOne != null && firstOne.UserName != PlayerInfoScript.Instance.SaveData.PlayerData.PlayerName)
			{
				// On a name mismatch, the store is overwritten with current server data and parsed
				// again.
				SaveRBEProgressionToPlayerPref(string.Empty);
				
				SavedProgressionString = PlayerPrefs.GetString(RBEManager.presentedRBEKey);
				SavedProgressionList = Json.Deserialize(SavedProgressionString) as List<object>;
				ParseRBEProgress(SavedProgressionList, true);
			}
		}
	}

	public void DeleteRBEProgressionFromPlayerPref()
	{
		// The next LoadRBEProgressionFromPlayerPref recreates the key from server data.
		PlayerPrefs.DeleteKey(RBEManager.presentedRBEKey);
	}

	public 	void EventEndToast()
	{
		bool showed = false;

		// Iterates a copy because SaveRBEProgressionToPlayerPref reloads and clears
		// presentedRBEUserData; enumerating that list directly would throw
		// InvalidOperationException.
		List<RBEUser> usersToUpdate = new List<RBEUser>(presentedRBEUserData);
		
		foreach (RBEUser user in usersToUpdate)
		{
			if (user != null)
			{
				// Only events still listed in lastRBEEvents are checked.
				RBEEventData eD = lastRBEEvents.Find(m => m.ID == user.EventID);
				if (eD == null)
					continue;

				// Stored progress still marks the event active, but the server definition does
				// not. One toast covers the first such event per call, while every such event is
				// flagged inactive and saved under its event ID.
				if (!eD.IsActive && user.IsEventActive)
				{
					if (!showed)
					{
						//show toast
						String endMsg = String.Format(LORNETIALocalization.Get("!!RBE_EVENT_END"), LORNETIALocalization.Get(user.Event.EventName));
						ToastController.ShowSimpleText(endMsg, "whiplash://dat.Action.rbe/" + user.EventID);

						showed = true;
					}

					user.IsEventActive = false;
					SaveRBEProgressionToPlayerPref(user.EventID);
				}
			}
		}
	}

	/// <summary>
	/// Reads stored progress, not server progress, and returns 0 when the event has none.
	/// </summary>
	public int GetProgressScore(string eventId)
	{
		RBEUser eventRBEU = presentedRBEUserData.Find(m => m.EventID == eventId);
		if (eventRBEU != null)
		{
			return eventRBEU.Score;
		}

		return 0;
	}

	/// <summary>
	/// Reloads the shown records first, which also prunes expired ones. For each leaderboard event,
	/// adds the larger of its uncollected milestones and 1 when the event is still running with no
	/// shown record matching both ID and end timestamp. A running unseen event with 2 uncollected
	/// milestones adds 2, a seen one with none adds 0, and an ended unseen one adds only its
	/// milestones.
	/// </summary>
	public int GetCurrentRBEStackCount()
	{
		LoadRBEStackFromPlayerPref();

		int retVal = 0;

		for (int i = 0; i < lastRBEEvents.Count; i++ )
		{
			int a = 0;
			int m = 0;

			RBEUser ru = GetRBEUser(lastRBEEvents[i].ID);
			if (ru != null && ru.GetNumUncollectedMilestones() > 0)
			{
				m = ru.GetNumUncollectedMilestones();
			}

			bool needShow = true;

			for (int r = 0; r < shownRBEStack.Count; r++ )
			{
				if (shownRBEStack[r].eventID == lastRBEEvents[i].ID)
				{
					if (shownRBEStack[r].eventEnd == lastRBEEvents[i].EndTime.UnixTimestamp().ToString())
					{
						needShow = false;
					}
				}
			}

			if (lastRBEEvents[i].EndTime.UnixTimestamp() > TFUtils.ServerTimeUtc.UnixTimestamp())
			{
				if (needShow)
					a = 1;
			}
			retVal += Mathf.Max(a, m);
		}

		return retVal;
	}

	/// <summary>
	/// Unlike GetCurrentRBEStackCount, matches shown records by ID alone and ignores end time and
	/// whether the event is running. Returns the uncollected milestone count when positive, -1 when
	/// there are none and the event was never shown, and 0 otherwise.
	/// </summary>
	public int GetRBEStackCountForEvent(string eventID)
	{
		int a = 1;
		
		for (int r = 0; r < shownRBEStack.Count; r++ )
		{
			if (shownRBEStack[r].eventID == eventID)
			{
				a = 0;
				break;
			}
		}

		int m = 0;
		RBEUser ru = GetRBEUser(eventID);
		if (ru != null)
		{
			m = ru.GetNumUncollectedMilestones();
		}

		if (m > 0)
		{
			return m;
		}
		else if (a > 0)
		{
			return -1;
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// Records with the same ID and end are not added twice. GetCurrentRBEStackCount recognises the
	/// record only if endTime is the event's EndTime.UnixTimestamp() as a string.
	/// </summary>
	public void ShownEventUpdateRBEStack(string eventID, string endTime)
	{
		foreach (RBEStack savedRBE in RBEManager.Instance.shownRBEStack)
		{
			if (savedRBE.eventID == eventID &&
			    savedRBE.eventEnd == endTime)
			{
				return;
			}
		}
		
		
		RBEStack eventShown = new RBEStack(eventID, endTime);

		shownRBEStack.Add(eventShown);
		SaveRBEStackToPlayerPref();
	}

	public void SaveRBEStackToPlayerPref(string eventID = "")
	{
		List<RBEStack> stacksToSave = new List<RBEStack>();

		// Writes a shallow copy of shownRBEStack.
		foreach (RBEStack stack in shownRBEStack)
		{
			RBEStack addition = stack;
			
			stacksToSave.Add(addition);
		}

		
		WriteRBEStackToPlayerPref(stacksToSave);		
	}

	/// <summary>
	/// Each record keeps its UserName so the load can discard records written for another player;
	/// the reload afterwards rebuilds shownRBEStack from the stored string.
	/// </summary>
	private void WriteRBEStackToPlayerPref(List<RBEStack> stacksToSave)
	{
		List<object> dictionariesToSave = new List<object>();

		foreach (RBEStack stack in stacksToSave)
		{
			Dictionary<string, object> stackObject = new Dictionary<string, object>();
			stackObject.Add("UserName", stack.UserName);
			stackObject.Add("eventID", stack.eventID);
			stackObject.Add("eventEnd", stack.eventEnd);
			
			dictionariesToSave.Add(stackObject);
		}
		
		string savingListString = Json.Serialize(dictionariesToSave);
		PlayerPrefs.SetString("RBEStack", savingListString);
		
		LoadRBEStackFromPlayerPref();
	}

	public void LoadRBEStackFromPlayerPref()
	{
		if (!PlayerPrefs.HasKey("RBEStack"))
		{
			// With no key, the current list is saved first; that write creates the key and reloads
			// once before this load continues.
			SaveRBEStackToPlayerPref(string.Empty);
		}
		
		string SavedProgressionString		= PlayerPrefs.GetString("RBEStack");
		List<object> SavedProgressionList	= Json.Deserialize(SavedProgressionString) as List<object>;

		shownRBEStack.Clear();
		foreach (object progressionObject in SavedProgressionList)
		{
			Dictionary<string, object> progressionDict = progressionObject as Dictionary<string, object>;			
			RBEStack savedStack = new RBEStack(progressionDict);

			bool needRemove = false;

			int endTime = 0;
			int now = 0;

			// Both times are compared as Unix seconds; a record is dropped when its end does not
			// parse as an int or lies before now.
			int.TryParse(TFUtils.ServerTimeUtc.UnixTimestamp().ToString(), out now);

			if (!int.TryParse(savedStack.eventEnd, out endTime))
			{
				needRemove = true;
			}

			if (!needRemove)
			{
				if (endTime < now)
				{
					needRemove = true;
				}
			}


			// Pruned records disappear from memory at once but stay in PlayerPrefs until the next
			// write.
			if (!needRemove)
			{
				shownRBEStack.Add(savedStack);
			}
		}

		//make sure the cached one is current player's
		if (shownRBEStack.Count > 0)
		{
			RBEStack firstOne = shownRBEStack[0];
			// Only the first entry is checked; a different player name deletes stored data and
			// clears the in-memory list.
			if (firstOne.UserName != PlayerInfoScript.Instance.SaveData.PlayerData.PlayerName)
			{
				DeleteRBEStackFromPlayerPref();
				shownRBEStack.Clear();
			}
		}
	}

	public void DeleteRBEStackFromPlayerPref()
	{
		PlayerPrefs.DeleteKey("RBEStack");
	}


	public void DebugSetEventEndDate()
	{
		mUseForceEventEnd = true;
	}
}

/// <summary>
/// Loads the Blueprints milestone table and turns its rows into milestone definitions, one
/// RBEMilestoneData per run of rows sharing an RBEMilestoneID.
/// </summary>
public class RBEMilestoneDataManager : DataManager<RBEMilestoneDataManager, RBEMilestoneData>
{
    /// <summary>
    /// Static, so the last group ID survives between instances; the constructor resets it, and
    /// ParseRows ignores it for the first row because entry starts null.
    /// </summary>
    private static string currentId;

    public RBEMilestoneDataManager() : base()
    {
        currentId = string.Empty;
    }

    protected override string BuildFilePath()
    {
        return System.IO.Path.Combine("Blueprints", "db_RBEMilestones.json");
    }

    /// Returns a corresponding RBE Milestone entry based on the passed database ID. Returns null if there is no RBE Milestone entry in the database with the corresponding ID.
    public RBEMilestoneEntry GetMilestoneEntryOfNumberID(int id)
    {
        // Linear scan over every group and entry; if numeric IDs repeat, the first match is
        // returned.
        foreach (RBEMilestoneData data in DatabaseArray)
        {
            foreach (RBEMilestoneEntry entry in data.MilestoneEntries)
            {
                if (entry.MilestoneNumID == id)
                {
                    return entry;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Rows A, A, B give group A entries with index 1 and 2, and group B one entry with index 1. A
    /// later run of A starts a new group with its own AddToDatabase call, which receives that run's
    /// first row.
    /// </summary>
    protected override void ParseRows(List<object> jlist)
    {    	
        RBEMilestoneData 	entry 		= null;
		int count = 0;
        foreach (object item in jlist)
        {
            Dictionary<string, object> dict 	= (Dictionary<string, object>)item;
			string id 							= TFUtils.LoadString(dict, "RBEMilestoneID", string.Empty);
            string numIdString                  = TFUtils.LoadString(dict, "ID");
            // Convert.ToInt32 returns 0 for a null string and throws FormatException for
            // non-numeric text.
            int numId                           = System.Convert.ToInt32(numIdString);

			if (entry == null || id != currentId)
			{
                count = 1;
				entry = new RBEMilestoneData(id);				
				AddToDatabase(entry, dict);
			}
			else
			{
				count++;
			}
            
            currentId = id;  
			
            // The group is passed as parent, so the entry's reward entries are created through
            // that group.
            RBEMilestoneEntry e		= new RBEMilestoneEntry(entry, dict, count, numId);            
            entry.AddMilestoneEntry(e); 
            
        }
    }
};
