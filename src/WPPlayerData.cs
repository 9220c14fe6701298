/*
 * Holds the player's saved profile state and the logic around it: names, ban data, warning and
 * notification switches, analytics properties, blocked users, faction join requests, the cash
 * contract, notices, boosts, first-time and purchase counters, stamina times and rank XP.
 * LoadFromDict fills most fields from a string-keyed dictionary, using a default for each missing
 * key. LoadFromDict_New then loads the ID, name and ban fields. Many mutators save at once through
 * the PlayerInfoScript singleton's SaveWP. Times are Unix seconds taken from ServerTimeUtc. Rank
 * XP goes through a property that refreshes cached level data from RankXPTable on every write.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using JsonFx.Json;
using MisaFen;

// This will hold all the player info that will be saved and restored

//========================================================
public class WPPlayerData
{
	/// <summary>
	/// These defaults hold only until LoadFromDict_New runs. A missing "PlayerId" or "Name" key
	/// there falls back to PlayerName or MultiplayerPlayerName, so those fallbacks carry loaded
	/// values only if LoadFromDict has run first.
	/// </summary>
	public string 			ID						= "12345";
	public string 			Name					= "me!";
	public string 			PlayerName;
	public string 			MultiplayerPlayerName;
	public ulong 			MultiplayerBroadcastTimeLast;
	
	public string			GC_ID					= string.Empty;
	public string 			GPS_ID					= string.Empty;
	
	/// <summary>
	/// Sized from the number of DisableWarningType names, so index i matches enum value i.
	/// LoadFromDict reads each entry from "DisableWarning" plus the member name, so index 0 comes
	/// from "DisableWarningHealth". Adding a member grows the array; renaming one changes its save
	/// key.
	/// </summary>
	public bool[]			DisableWarnings			= new bool[Enum.GetNames(typeof(DisableWarningType)).Length];
	public enum DisableWarningType
	{
		Health,
		Talent,
		Advantage,
		Consumable,
		SetTrainer,
		TrainerInTrain,
		TrainerNoBuff,
		TrainerDisAdvantage,
		SetNoBuffEffectTrainer,
		TrainerInActiveContract
	}
	
	/// <summary>
	/// Same scheme as DisableWarnings, with keys of the form "DisableNotification" plus the name,
	/// e.g. "DisableNotificationInactive" for index 6. Enum.GetName(type, i) only finds a member
	/// because the values run 0, 1, 2 without gaps.
	/// </summary>
	public bool[]			disableNotifications	= new bool[Enum.GetNames(typeof(DisableNotificationType)).Length];
	public enum DisableNotificationType
	{
		CashContractBagReady = 0,
		WrestlerFullHealthAll,
		NewDailyPatrol,
		FreeLoot,
		FeudEnded,
		NewLTE,
		Inactive
	}
	
	public bool				LocalNotificationsEnabled = true;
	
	/// <summary>
	/// On load this is cleared, and when "AnalyticsProperties" is present it is replaced by an
	/// object deserialized with JsonFx from the JSON string stored under that key.
	/// </summary>
	public Dictionary<string, object> analyticsProperties = new Dictionary<string, object>();

	public void SetAnalyticsProperty(string key, object value)
	{
		// Indexer assignment adds the key or overwrites an existing value.
		analyticsProperties[key] = value;
	}

	public bool TryGetAnalyticsProperty(string key, out object value)
	{
		return analyticsProperties.TryGetValue(key, out value);
	}

	public void ClearAnalyticsProperty(string key)
	{
		// Removing a key that is not present does nothing.
		analyticsProperties.Remove(key);
	}

	public string saveDataJson;
	
	// Player's last selected wrestler
	public string SelectedWrestlerID;

	// Player's last selected Consumables to use
	public List<string> SelectedConsumableIDs = new List<string>();
	
	/// <summary>
	/// Unix time of the last daily gacha token; GetDailyGachaTokenAvailableTime measures the
	/// respawn wait from it.
	/// </summary>
	public uint DailyGachaLastReceivedTime;
	public bool UsingFacebook;
	public long ChatLastReceivedAt = 0;
	public long AllianceChatLastReceivedAt = 0;
	public long FactionFeudChatLastReceivedAt = 0;
	public int AdvertCountLifetime;
	public int AdvertCountToday;
	/// <summary>
	/// Unix time at which AdvertCountToday expires; 0 means no window is open.
	/// CheckResetAdvertCountToday uses it.
	/// </summary>
	public long AdvertCountTodayEnd;
	public long AdvertNoFillSeenTime;
	public RosterInventoryController.SortType rosterSortType;
	public bool rosterReverseSort;
	public int HighestPurchase;

	public enum BanType
	{
		/// <summary>
		/// NotBanned is -1, which is also the default "BanHammerType" in LoadFromDict_New, so a
		/// missing type maps straight to this member.
		/// </summary>
		NotBanned = -1,
		EntireApp = 0,
		TournamentOnly,
		ChatOnly,
		TournamentAndChat
	}

	/// <summary>
	/// ParseBanStatus sets this from the ban length: a zero timestamp gives PermaBan and any other
	/// value gives Suspension.
	/// </summary>
	public enum BanStatus
	{
		NotBanned = 0,
		PermaBan,
		Suspension
	}

	public BanType			UserBanStatus			= BanType.NotBanned;
	public DateTime			UserBannedUntil			= new DateTime();
	public BanStatus		UserBanType;
	public string 			UserBanReason			= string.Empty;

	// Time since creation info
	public long 			CreatedAt				= 0;
	public long 			LevelupAt				= 0;
	public long 			FTECompleteAt			= 0;
	
	/// <summary>
	/// Order matters: RemoveFirstNotice always takes index 0.
	/// </summary>
	public List<GameNoticeNode> Notices				= new List<GameNoticeNode>();
	
	// Current list of active boosts
	public List<BoostItem>  ActiveBoosts 			= new List<BoostItem>();
	
	// Currently the dictionary contains id and username pair
	private Dictionary<string, string> BlockedUsers = new Dictionary<string, string>();
	
	/// <summary>
	/// Hands out an enumerator over the private dictionary. Blocking or unblocking while it is in
	/// use invalidates it, and the next MoveNext throws InvalidOperationException.
	/// </summary>
	public Dictionary<string, string>.Enumerator GetBlockedUsersEnumerator()
	{
		return BlockedUsers.GetEnumerator();
	}
	
	/// <summary>
	/// Keyed by UDID; when the UDID is absent the method returns false and name is null.
	/// </summary>
	public bool FindBlockedUserName(string udid, out string name)
	{
		return BlockedUsers.TryGetValue(udid, out name);
	}
	
	/// <summary>
	/// Maps a faction ID to the Unix time of the player's last join request to it;
	/// CanMakeNewRequest reads it for the cooldown.
	/// </summary>
	public Dictionary<string, long>  	JoinRequestedFactions 		= new Dictionary<string, long>();
	
	/// <summary>
	/// Sets or overwrites the faction's request time to the current server time and then saves
	/// straight away.
	/// </summary>
	public void SaveJoinRequest(string _faction_id)
	{
		if (JoinRequestedFactions.ContainsKey(_faction_id)) {
			JoinRequestedFactions[_faction_id] = MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp();
		} else {
			JoinRequestedFactions.Add(_faction_id, MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp());
		}
		
		MisaFen.Singleton<PlayerInfoScript>.Instance.SaveWP();
	}
	
	/// <summary>
	/// An unknown faction may always be requested. Otherwise the cooldown is
	/// FactionJoinRequestBlockMin minutes turned into seconds: with 30 minutes (1800 s) and a
	/// request at 1000, time 2799 gives a diff of 1799 and false, while 2800 gives true.
	/// </summary>
	public bool CanMakeNewRequest(string _faction_id)
	{
		if (!JoinRequestedFactions.ContainsKey(_faction_id)) {
			return true;
		}
		
		long prevRequestTime = JoinRequestedFactions[_faction_id];
		long diff = MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp() - prevRequestTime;
		if (diff >= MiscParams.FactionJoinRequestBlockMin * 60) {
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Clears the requests of every faction, not just one, and then saves.
	/// </summary>
	public void ClearJoinRequest()
	{
		JoinRequestedFactions.Clear();
		MisaFen.Singleton<PlayerInfoScript>.Instance.SaveWP();
	}
	
	/// <summary>
	/// Both events fire only after the dictionary has changed and SaveWP has run; calls that change
	/// nothing raise no event.
	/// </summary>
	public event Action<string> onBlockUser;
	public event Action<string> onUnblockUser;
	/// <summary>
	/// Blocking a UDID that is already blocked returns early, so the stored username is not updated
	/// and no event fires.
	/// </summary>
	public void BlockUser(string UDID, string username)
	{
		if (IsUserBlocked(UDID))
		{
			return;
		}
		BlockedUsers.Add(UDID, username);
		MisaFen.Singleton<PlayerInfoScript>.Instance.SaveWP();
		if (onBlockUser != null)
			onBlockUser(UDID);
	}
	
	/// <summary>
	/// Unblocking a UDID that is not blocked returns early without saving or raising onUnblockUser.
	/// </summary>
	public void UnblockUser(string UDID)
	{
		if (!IsUserBlocked(UDID))
		{
			return;
		}
		
		BlockedUsers.Remove(UDID);
		MisaFen.Singleton<PlayerInfoScript>.Instance.SaveWP();
		if (onUnblockUser != null)
			onUnblockUser(UDID);
	}
	
	public bool IsUserBlocked(string UDID)
	{
		return BlockedUsers.ContainsKey(UDID);
	}
	
	
	public WPCashContractOffers ValidCashContractOffers = new WPCashContractOffers();

	/// <summary>
	/// May be null. SetLocalPushNotification and IsReadyToStartCashContract both check for null
	/// before using it.
	/// </summary>
	public WPCashContract CashContract;

	public long TrainerBuildShared = 0;

	/// <summary>
	/// Tracks one cash contract's progress. After the first bag, each later bag becomes claimable
	/// DropIntervalInHours after LastTimeClaimed. BagCountAlreadyClaimed counts claims against
	/// data.RewardsSchedule, and the contract counts as finished once it reaches that schedule's
	/// size.
	/// </summary>
	public class WPCashContract
	{
		public string CashContractID;
		public uint ContractStartTime;
		public uint LastTimeClaimed;
		public int BagCountAlreadyClaimed;
		public CashContractData data;
		public bool isActive = true;
		
		/// <summary>
		/// Looks the data up by ID with GetData(contractID, true). If that yields null,
		/// IsContractFinished reports the contract as finished and the bag checks return not ready.
		/// </summary>
		public WPCashContract(string contractID)
		{
			CashContractID = contractID;
			data = DataManager<CashContractDataManager, CashContractData>.Instance.GetData(contractID, true);
		}
		
		/// <summary>
		/// Reads data.ID straight away, so data must not be null here.
		/// </summary>
		public WPCashContract(CashContractData data)
		{
			CashContractID = data.ID;
			this.data = data;
		}
		
		public double GetTimeSinceLastTimeClaimed
		{
			// Seconds since the last claim; while LastTimeClaimed is still 0 this is the whole
			// current timestamp.
			get { return MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp() - LastTimeClaimed; }
		}
		
		/// <summary>
		/// Records a claim by stamping the time and bumping the count. It checks the tutorial and
		/// finish state but not the drop interval; IsBagReadyToOpen covers that.
		/// </summary>
		public void OpenBag()
		{			
			if(!CheckBaseBagAvailability())
				return;

			LastTimeClaimed = MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp();
			BagCountAlreadyClaimed++;
		}
		
		/// <summary>
		/// The first bag (count 0) is ready as soon as the contract is unfinished; later bags are
		/// ready once GetNextBagAvailableTime reaches 0.
		/// </summary>
		public bool IsBagReadyToOpen()
		{
			bool returnValue = false;
			if(IsContractFinished())
				return false;
			
			if (BagCountAlreadyClaimed == 0)
				returnValue = true;
			else if(GetNextBagAvailableTime() == 0)
				returnValue = true;
				
			return returnValue;
		}
		
		/// <summary>
		/// Returns 0 when data is missing, the contract is finished or nothing has been claimed
		/// yet. uint plus int widens to long, so an overdue time comes out negative and clamps to
		/// 0. Example: DropIntervalInHours 4 gives 14400 s; LastTimeClaimed 100000 and now 110000
		/// leave 4400 s, and from 114400 on the result is 0.
		/// </summary>
		public int GetNextBagAvailableTime()
		{
			if (data == null || IsContractFinished() || LastTimeClaimed <= 0u)
				return 0;
			
			uint currentTime = MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp();
			int interval = (int)(data.DropIntervalInHours * 60 * 60);
			var time = (int)(LastTimeClaimed + interval - currentTime);

			return time <= 0? 0 : time;
		}
		
		public bool CheckBaseBagAvailability()
		{
			// No bag counts as available until the tutorial block "Backstage4" is complete,
			// whatever the contract state.
			if(!MisaFen.Singleton<TutorialController>.Instance.IsBlockComplete("Backstage4"))
				return false;
					
			if (data == null || IsContractFinished())
				return false;
					
			return true;
		}
		
		public bool IsContractFinished()
		{
			// A contract counts as finished once every entry in RewardsSchedule has been claimed,
			// or when it is switched off. A contract whose data could not be found also counts as
			// finished.
			return !isActive || data == null || BagCountAlreadyClaimed >= data.RewardsSchedule.Count;
		}
		
		/// <summary>
		/// Reads the contract from the PlayerInfoScript singleton's player data rather than from an
		/// instance. It returns false while that contract exists and is unfinished; otherwise it
		/// returns the bool from ValidCashContractOffers.RemoveOffersForOwnedTokens as is.
		/// </summary>
		public static bool IsReadyToStartCashContract()
		{
			WPPlayerData.WPCashContract contract = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CashContract;
			if (contract != null && !contract.IsContractFinished())
				return false;
			
			return MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ValidCashContractOffers.RemoveOffersForOwnedTokens();
		}
	}

	// New Streamlined player info
	public void LoadFromDict(Dictionary<string, object> dict)
	{
		// Lists and dictionaries are cleared before they are refilled, so loading twice does not
		// merge data. Most keys are guarded or defaulted, but "Notices" and "FTETracker" are read
		// with the indexer and must be present, or a KeyNotFoundException is thrown.
		PlayerName 						= MisaFen.TFUtils.LoadString(dict, "PlayerName", string.Empty);
		MultiplayerPlayerName 			= MisaFen.TFUtils.LoadString(dict, "MultiplayerPlayerName", string.Empty);
		MultiplayerBroadcastTimeLast 	= MisaFen.TFUtils.LoadULong(dict, "MultiplayerBroadcastTimeLast", 0);

		try
		{
			// Any exception while reading this key is swallowed, leaving SelectedWrestlerID at its
			// previous value.
			SelectedWrestlerID = MisaFen.TFUtils.LoadString(dict, "SelectedWrestlerID", string.Empty);
		}
		catch
		{
		}
		SelectedConsumableIDs.Clear();
		if(dict.ContainsKey("SelectedConsumableIDs"))
		{
			// Entries are cast with as string, so a non-string entry is stored as null.
			object[] array = dict["SelectedConsumableIDs"] as object[];
			for(int i = 0; i < array.Length; i++)
				SelectedConsumableIDs.Add(array[i] as string);
		}

		SelectedDifficulty				= MisaFen.TFUtils.LoadInt(dict, "SelectedDifficulty", 0);

		// The save keys "PVEStaminaTime" and "PVPStaminaTime" differ from the field names; keep
		// them as they are so existing saves still load.
		PVEStaminaFullAtTime			= MisaFen.TFUtils.LoadUint(dict, "PVEStaminaTime", 0);
		PVPStaminaFullAtTime			= MisaFen.TFUtils.LoadUint(dict, "PVPStaminaTime", 0);

		ExtraPVEStamina					= MisaFen.TFUtils.LoadUint(dict, "ExtraPVEStamina", 0);
		ExtraPVPStamina					= MisaFen.TFUtils.LoadUint(dict, "ExtraPVPStamina", 0);

		// Loaded as uint and widened into the long fields.
		CreatedAt = MisaFen.TFUtils.LoadUint(dict, "CreatedAt", 0);
		LevelupAt = MisaFen.TFUtils.LoadUint(dict, "LevelupAt", 0);

		HighestPurchase = MisaFen.TFUtils.LoadInt(dict, "HighestPurchase", 0);

		analyticsProperties.Clear();
		if (dict.ContainsKey("AnalyticsProperties"))
		{
			string properties = MisaFen.TFUtils.LoadString(dict, "AnalyticsProperties");
			analyticsProperties = JsonFx.Json.JsonReader.Deserialize<Dictionary<string, object>>(properties);
		}
		
		// The default of -1 matches the field's own initial value.
		DailyRewardNotificationProgress	= MisaFen.TFUtils.LoadInt(dict, "DailyRewardNoticeProgress", -1);
		DailyGachaLastReceivedTime		= MisaFen.TFUtils.LoadUint(dict, "DailyGachaLastReceivedTime", 0);
		ChatLastReceivedAt				= MisaFen.TFUtils.LoadUint(dict, "ChatLastReceivedAt", 0);
		AllianceChatLastReceivedAt		= MisaFen.TFUtils.LoadUint(dict, "AllianceChatLastReceivedAt", 0);
		FactionFeudChatLastReceivedAt	= MisaFen.TFUtils.LoadUint(dict, "FactionFeudChatLastReceivedAt", 0);
		UsingFacebook					= MisaFen.TFUtils.LoadBool(dict, "UsingFacebook", false);
		
		AdvertCountLifetime				= MisaFen.TFUtils.LoadInt(dict, "AdvertCountLifetime", 0);
		AdvertCountToday				= MisaFen.TFUtils.LoadInt(dict, "AdvertCountToday", 0);
		AdvertCountTodayEnd				= MisaFen.TFUtils.LoadUint(dict, "AdvertCountTodayEnd", 0);

		for (int i = 0; i < DisableWarnings.Length; ++i)
			DisableWarnings[i]	 		= MisaFen.TFUtils.LoadBool(dict, "DisableWarning" + Enum.GetName(typeof(DisableWarningType), i), false);

		for (int i = 0; i < disableNotifications.Length; ++i)
			disableNotifications[i] 	= MisaFen.TFUtils.LoadBool(dict, "DisableNotification" + Enum.GetName(typeof(DisableNotificationType), i), false);
		// Defaults to true, unlike the other notification flags, which default to false.
		LocalNotificationsEnabled		= MisaFen.TFUtils.LoadBool(dict, "LocalNotificationsEnabled", true);

		try
		{
			// Enum.Parse throws on a name SortType does not define, and the catch then falls back
			// to Stardom, the same value used when the key is missing.
			rosterSortType				= (RosterInventoryController.SortType)Enum.Parse(typeof(RosterInventoryController.SortType), MisaFen.TFUtils.LoadString(dict, "RosterSortType", "Stardom"));
		}
		catch (Exception)
		{
			rosterSortType				= RosterInventoryController.SortType.Stardom;
		}
		rosterReverseSort 				= MisaFen.TFUtils.LoadBool(dict, "RosterReverseSort", false);

		// Blocked User List
		BlockedUsers.Clear();
		// Blocked users are saved as two parallel arrays. They load only when both keys exist and
		// the lengths match; otherwise the list stays empty. A repeated UDID would make Add throw.
		if (dict.ContainsKey("BlockedUsers_uuid") && dict.ContainsKey("BlockedUsers_name"))
		{
			object[] UUID_ARR 	= dict["BlockedUsers_uuid"] 	as object[];
			object[] NAME_ARR 	= dict["BlockedUsers_name"] 	as object[];
			if (UUID_ARR.Length == NAME_ARR.Length)
			{
				for (int i = 0; i < UUID_ARR.Length; i++)
				{
					BlockedUsers.Add(UUID_ARR[i] as string, NAME_ARR[i] as string);
				}
			}
		}
		
		// Loading Requested Faction List
		JoinRequestedFactions.Clear();
		if (dict.ContainsKey("RequestedFaction_id") && dict.ContainsKey("RequestedFaction_time"))
		{
			object[] idArray 	= dict["RequestedFaction_id"] 		as object[];
			// Request times are expected as int[] and widened to long. If either cast gives null
			// or the lengths differ, no requests are loaded.
			int[] timeArray 	= dict["RequestedFaction_time"] 	as int[];
			
			if (idArray != null && timeArray != null && idArray.Length == timeArray.Length)
			{
				for (int i = 0; i < idArray.Length; i++)
				{
					JoinRequestedFactions.Add(idArray[i] as string, Convert.ToInt64(timeArray[i]));
				}
			}
		}

		// The four faction feud flag tables are read only while FactionWars_r14_Active is set.
		// Each value is cast to bool and passed, key by key, to FactionFeudManager.
		if (MisaFen.Singleton<UIManager>.Instance.FactionWars_r14_Active)
		{
			if (dict.ContainsKey("FactionFeudBrawlAnims"))
			{
				Dictionary<string, object> checkDict = dict.TryLoadDict("FactionFeudBrawlAnims");
				foreach (var checkKey in checkDict.Keys)
				{
					MisaFen.Singleton<FactionFeudManager>.Instance.LoadBrawlMatchMakeAnim(checkKey, (bool)checkDict[checkKey]);
				}
			}

			if (dict.ContainsKey("FactionFeudBrawlEndAnims"))
			{
				Dictionary<string, object> checkDict = dict.TryLoadDict("FactionFeudBrawlEndAnims");
				foreach (var checkKey in checkDict.Keys)
				{
					MisaFen.Singleton<FactionFeudManager>.Instance.LoadBrawlEndBrawlAnim(checkKey, (bool)checkDict[checkKey]);
				}
			}

			if (dict.ContainsKey("FactionFeudFeudEndAnims"))
			{
				Dictionary<string, object> checkDict = dict.TryLoadDict("FactionFeudFeudEndAnims");
				foreach (var checkKey in checkDict.Keys)
				{
					MisaFen.Singleton<FactionFeudManager>.Instance.LoadFeudEndAnim(checkKey, (bool)checkDict[checkKey]);
				}
			}

			if (dict.ContainsKey("FactionFeudFeudStartNotification"))
			{
				Dictionary<string, object> checkDict = dict.TryLoadDict("FactionFeudFeudStartNotification");
				foreach (var checkKey in checkDict.Keys)
				{
					MisaFen.Singleton<FactionFeudManager>.Instance.LoadFeudStartNotification(checkKey, (bool)checkDict[checkKey]);
				}
			}
		}
		
		DeserializeNotices( (object[]) dict["Notices"] );

		if (dict.ContainsKey("Boosts"))
		{
			// Boosts are optional; when the key is missing, ActiveBoosts keeps whatever it held
			// before.
			DeserializeBoosts((object[]) dict["Boosts"] );
		}

		// Both trackers use the same KEY/VALUE entry format; only the purchase tracker is
		// optional.
		DeserializeFTETracker((object[])dict["FTETracker"], FTETracker);
		if (dict.ContainsKey(LABEL_PURCHASE_TRACKER))
		{
			DeserializeFTETracker((object[])dict[LABEL_PURCHASE_TRACKER], PurchaseTracker);
		}

		// Runs last, after ActiveBoosts has been refilled.
		MisaFen.Singleton<BoostController>.Instance.InitLegalBoosts();
	}

	// New Streamlined player info
	public void LoadFromDict_New(Dictionary<string, object> dict)
	{
		ID = dict.LoadString("PlayerId", PlayerName);
		Name = dict.LoadString("Name", MultiplayerPlayerName);
		// Sent to analytics right after loading, so the property uses the loaded name or its
		// fallback.
		WPAnalyticsManager.Instance.SetProperty("player_name", Name);
		
		var banHammer 				= dict.LoadBool("BanHammer", false);
		// A missing type gives -1, which ParseBanStatus maps to BanType.NotBanned.
		var banHammerType			= dict.LoadInt("BanHammerType", -1);
		var banHammerTime 			= dict.LoadLong("BanHammerLength", 0);
		var banHammerReason 		= dict.LoadString("BanHammerReason", string.Empty);

		LoadBanStatus(banHammer, banHammerType, banHammerTime, banHammerReason);

		// Set only after the ban status has been applied.
		PlayerDataLoaded = true;
	}

	public bool PlayerDataLoaded = false;
	public bool UserBanned = false;

	public void LoadBanStatus(bool bBanned, int iStatus, long lDateTimestamp, string sReason)
	{
		// The banned flag is copied directly; type, end time, kind and reason all come from
		// ParseBanStatus.
		UserBanned = bBanned;
		BanParameters banParams = ParseBanStatus(iStatus, lDateTimestamp, sReason);
		UserBanStatus = banParams.UserBanStatus;
		UserBannedUntil = banParams.UserBannedUntil;
		UserBanType = banParams.UserBanType;
		UserBanReason = banParams.UserBanReason;
	}

	/// <summary>
	/// A status is cast only when BanType defines it, so 2 becomes ChatOnly, while 7 leaves the
	/// value BanParameters starts with. A zero timestamp means permanent: the end time is set to a
	/// fixed far-future date passed through ToUniversalTime. Any other timestamp is converted with
	/// ServerTimestamp and marked as a Suspension. The kind and end time are filled in even when
	/// the status is NotBanned.
	/// </summary>
	public BanParameters ParseBanStatus(int iStatus, long lDateTimestamp, string sReason)
	{
		BanParameters banParams;
		banParams = new BanParameters();
		
		if (Enum.IsDefined(typeof(BanType), iStatus))
			banParams.UserBanStatus = (BanType)iStatus;

		DateTime permaBan;
		if (lDateTimestamp == 0)
		{
			permaBan 					= new DateTime(2200, 1, 1);
			banParams.UserBannedUntil 	= permaBan.ToUniversalTime();
			banParams.UserBanType 		= BanStatus.PermaBan;
		}
		else
		{
			banParams.UserBannedUntil	= MisaFen.TFUtils.ServerTimestamp(lDateTimestamp);
			banParams.UserBanType 		= BanStatus.Suspension;
		}

		banParams.UserBanReason 		= sReason;

		return banParams;
	}
	
	// Loading Boost
	private void DeserializeBoosts(object[] boostArray)
	{
		// Each array entry produces one BoostItem, which deserializes itself from that entry's
		// dictionary.
		ActiveBoosts.Clear();
		foreach (object boostObj in boostArray)
		{
			Dictionary<string, object> dict = boostObj as Dictionary<string, object>;

			BoostItem boost = new BoostItem();
			if (boost != null)
			{
				boost.Deserialize(dict);
				ActiveBoosts.Add(boost);
			}
		}
	}

	// Loading Notices
	private void DeserializeNotices(object[] noticeArray)
	{
		Notices.Clear();
		foreach (object noticeObj in noticeArray)
		{
			Dictionary<string, object> dict = noticeObj as Dictionary<string, object>;

			string id = dict.LoadString("ID");
			string type = dict.LoadString("Type");
			
			Type t = Type.GetType(type);
			object newNotice = Activator.CreateInstance(t);

			GameNoticeNode notice = newNotice as GameNoticeNode;
			if (notice != null)
			{
				notice.ID = id;
				notice.MyType = notice.GetType();
				notice.Deserialize(dict);
				Notices.Add(notice);
			}
		}
	}
	
	/// <summary>
	/// Fills either tracker from KEY/VALUE entries. A missing VALUE counts as 1, and a repeated KEY
	/// makes Add throw.
	/// </summary>
	private void DeserializeFTETracker(object[] nodeArray, Dictionary<string, int> _dict)
	{
		_dict.Clear();
		foreach (object noticeObj in nodeArray)
		{
			Dictionary<string, object> dict = noticeObj as Dictionary<string, object>;
			string key = dict.LoadString("KEY");
			int value = dict.LoadInt("VALUE", 1);
			_dict.Add(key, value);
		}
	}
	public double TimeSinceCreation 
	{
		// Seconds since CreatedAt; while CreatedAt is 0 this is the whole current timestamp.
		get { return MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp() - CreatedAt; }
	}

	public double GetTimeSinceLastLevelup {
		get { return MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp() - LevelupAt; }
	}
	
	public void SetTimeForLevelUp()
	{
		LevelupAt = MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp();
		// The bottom menu refresh runs only in the front end and only when a BottomMenuController
		// instance exists.
		if (MisaFen.LORNETIASingleton<MisaFen.SceneFlowManager>.Instance.InFrontEnd() && MisaFen.Singleton<BottomMenuController>.HasInstance)
		{
			MisaFen.Singleton<BottomMenuController>.Instance.RefreshMenuUnlockStatus();
		}
	}
	
	public void SetTimeForCreation()
	{
		CreatedAt = MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp();
	}
	
	public void SetTimeForFTE()
	{
		FTECompleteAt = MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp();
	}
	
	public double GetTimeSinceLastFTEComplete {
		get { 
			// The getter itself writes FTECompleteAt, copying CreatedAt on the first read after
			// FTECompleteAt was left at 0.
			if (FTECompleteAt == 0) FTECompleteAt = CreatedAt;
			return MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp() - FTECompleteAt; 
		}
	}

	public const string LABEL_PURCHASE_TRACKER = "PurchaseTracker";
	/// <summary>
	/// Counters keyed by string. IsExperienced treats any positive value as experienced. SS badge
	/// stacks are stored in the same dictionary under header-plus-ID keys, so those keys share one
	/// namespace with experience keys.
	/// </summary>
	public Dictionary<string, int> FTETracker = new Dictionary<string, int>();
	public Dictionary<string, int> PurchaseTracker = new Dictionary<string, int>();
	public int PIPCountMax = 10;
	public int PIPCountRate = 60;
	public bool ShowKickPopup;

	/// <summary>
	/// Must be set before RankXpLevelDataAt, GetPlayerRankFromXp or GetXpToReachRank are called,
	/// since they use it without a null check.
	/// </summary>
	public XPTableData RankXPTable;
	private XPLevelData _RankXpLevelData = null;	// This is the current player xp level data.
	public int PIPCount;

	/// <summary>
	/// Unix times, loaded from "PVEStaminaTime" and "PVPStaminaTime" respectively.
	/// </summary>
	public uint PVEStaminaFullAtTime;
	public uint PVPStaminaFullAtTime;
	public uint ExtraPVEStamina;
	public uint ExtraPVPStamina;

	/// <summary>
	/// Set and read only through SetGameDifficulty and GetGameDifficulty. It is separate from
	/// SelectedDifficulty, which is the field that is saved and loaded.
	/// </summary>
	private int GameDifficulty;

	public int SelectedDifficulty;
	
	/// <summary>
	/// Held as the anti-cheat ObscuredInt and converted implicitly whenever RankXP is read or
	/// written.
	/// </summary>
	private ObscuredInt _RankXP = 0;

	/// <summary>
	/// Baseline for CheckForLevelUpFromXp: the rank from this XP is compared with the current rank.
	/// </summary>
	public int PreMatchRankXP = 0;

	public int DailyRewardNotificationProgress = -1;

	public int cheatCount = 0;
	
	public void SetGameDifficulty(int _diff)
	{
		GameDifficulty = _diff;
	}
	
	public int GetGameDifficulty()
	{
		return GameDifficulty;
	}
	
	public string GetGameDifficultyText()
	{
		// Reads SelectedDifficulty from the singleton's player data: 0, 1 and 2 map to their mode
		// strings, and any other value gets the unknown string.
		switch (MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty)
		{
			case 0: // NORMAL
				return MisaFen.LORNETIALocalization.Get("!!MODE_NORMAL");

			case 1: // HARD
				return MisaFen.LORNETIALocalization.Get("!!MODE_HARD");

			case 2: // HELL
				return MisaFen.LORNETIALocalization.Get("!!MODE_HELL");

			default:
				return MisaFen.LORNETIALocalization.Get("!!MODE_UNKNOWN");
		}
	}

	public int RankXP
	{
		get { return _RankXP; }
		// Every write, including the += in AddPlayerRankXP, recomputes the cached level data.
		set
		{
			_RankXP = value;
			RefreshRankXpData();
		}
	}
	
	public XPLevelData RankXpLevelData
	{
		get
		{
			// This should be here for older players who already have RankXP points but no table data
			if (_RankXpLevelData == null && RankXPTable != null)
			{
				RefreshRankXpData();
			}
			
			return _RankXpLevelData;
		}
	}
	
	// Get the level data at a certain rank
	public XPLevelData RankXpLevelDataAt(int rankXp)
	{
		return RankXPTable.GetLevelData(rankXp, -1);
	}
	
	public int GetPlayerRankFromXp(int rankXp)
	{
		return RankXPTable.GetCurrentLevel(rankXp, -1);
	}
	
	public int GetXpToReachRank(int rank)
	{
		return RankXPTable.GetXpToReachLevel(rank);
	}
	
	public void RefreshRankXpData()
	{
		// Reads RankXP through the PlayerInfoScript singleton's PlayerData, not through this
		// instance; without a table the cache keeps its previous value.
		if (RankXPTable != null)
			_RankXpLevelData = RankXPTable.GetLevelData(MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXP, -1);
	}
	
	public void AddNotice(GameNoticeNode notice)
	{
		Notices.Add(notice);
	}
	
	public void RemoveFirstNotice()
	{
		// Throws ArgumentOutOfRangeException when the list is empty.
		Notices.RemoveAt(0);
	}
	
	public void RemoveNotice(GameNoticeNode _node)
	{
		Notices.Remove(_node);
	}
	
	public void RemoveNotice(string id)
	{
		// Stops after the first notice with a matching ID, so any later duplicates stay.
		for (int i=0; i<Notices.Count; ++i)
		{
			GameNoticeNode node 	= Notices[i];
			
			if (node.ID == id)
			{
				Notices.RemoveAt(i);
				break;
			}
		}
	}
	
	public void RemoveNoticeByType(Type type)
	{
		// Matches the exact runtime type only, not subclasses. The index advances only when
		// nothing was removed, so neighbouring matches are not skipped.
		for (int i=0; i<Notices.Count; )
		{
			GameNoticeNode node 	= Notices[i];
			
			if (node.GetType() == type)
			{
				Notices.RemoveAt(i);
			}
			else 
			{
				i++;
			}
		}
	}

	public void ResetDailyGachaRespawnTime()
	{
		var currencyName = MiscParams.DailyGachaCurrencyName;
		// Restarts the respawn wait from now and saves straight away.
		DailyGachaLastReceivedTime = MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp();
		MisaFen.Singleton<PlayerInfoScript>.Instance.SaveWP();
	}

	/// <summary>Get the amount of seconds a Daily Gacha token will be available</summary>
	public int GetDailyGachaTokenAvailableTime()
	{
		uint currTime = MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp();
		int respawnTime = MiscParams.DailyGachaRespawnMin * 60;
		// uint plus int widens to long, so a passed due time gives a negative value that clamps to
		// 0. Example: DailyGachaRespawnMin 1440 gives 86400 s; a token received at 1000 with now
		// at 50000 leaves 37400 s.
		var time = (int)(DailyGachaLastReceivedTime + respawnTime - currTime);

		return time <= 0? 0 : time;
	}

	public bool CheckDailyGachaTokenAvailability()
	{
		// Tokens stay unavailable until the first-time tutorial is complete.
		if(!MisaFen.Singleton<TutorialController>.Instance.IsFTUEComplete())
			return false;
		
		return GetDailyGachaTokenAvailableTime() == 0;
	}
	
	public void ClaimDailyGachaToken()
	{
		if (!CheckDailyGachaTokenAvailability())
			return;

		TFServerOp op = Multiplayer.Multiplayer.GetDailyGachaToken(MisaFen.Singleton<SessionManager>.Instance.theSession);
		// The block on GET_DAILY_GACHA_TOKEN is set up before the operation is executed.
		MisaFen.Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_DAILY_GACHA_TOKEN, null, op);
		op.Execute();
	}
	
	public void ResetChatStackCounter()
	{
		// Zeroing the stack counter and stamping the read time are followed by an immediate save;
		// the two methods below do the same for their own chats.
		MisaFen.Singleton<StackCountManager>.Instance.Set(StackCountType.stack_GlobalChat, 0);
		ChatLastReceivedAt = MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp();
		MisaFen.Singleton<PlayerInfoScript>.Instance.SaveWP();
	}
	
	public void ResetAllianceChatStackCounter()
	{
		MisaFen.Singleton<StackCountManager>.Instance.Set(StackCountType.Stack_AllianceChat, 0);
		AllianceChatLastReceivedAt = MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp();
		MisaFen.Singleton<PlayerInfoScript>.Instance.SaveWP();
	}
	
	public void ResetFactionFeudChatStackCounter()
	{
		MisaFen.Singleton<StackCountManager>.Instance.Set(StackCountType.stack_FactionFeudChat, 0);
		FactionFeudChatLastReceivedAt = MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp();
		MisaFen.Singleton<PlayerInfoScript>.Instance.SaveWP();
	}

	//--------------------------------------
	
	public bool IsExperienced(string _key) {
		// A key that is absent or holds 0 or less counts as not experienced.
		if (FTETracker.ContainsKey(_key)) {
			int value = FTETracker[_key];
			if (value > 0) {
				return true;
			}
		}
		return false;
	}
	
	public void SetExperience(string _key) {
		// Writing 1 is enough for IsExperienced to return true.
		FTETracker[_key] = 1;
	}
	
	public void SetExperience(string _key, int _value) {
		FTETracker[_key] = _value;
	}

	public void ClearExperience(string _key) {
		if(FTETracker.ContainsKey(_key)){
			FTETracker.Remove(_key);
		}
	}

	public void SetSSBadgeStackInfo(string _key, string _ssgid, int _v) {
		// A value of 0 is ignored, so it cannot clear an entry; ClearSSBadgeStackInfo removes one.
		// Both branches store the value under the joined key, e.g. SS_MOVE_BADGE_HEADER plus "abc"
		// gives "SSBadge_Moveabc".
		if (_v == 0)
			return;

		string key = _key+_ssgid;

		if (FTETracker.ContainsKey(key))
		{
			FTETracker[key] = _v;
		}
		else
		{
            FTETracker[key] = _v;
		}
	}

	// clear from the FTETracker list the key-value pairs
     public void ClearSSBadgeStackInfo(string _key, string _ssgid)
     {
         string key = _key + _ssgid;
         if (FTETracker.ContainsKey(key))
         {
             FTETracker.Remove(key);
         }
     }

	public List<string> HealRequestedSS = new List<string>();

	public const string SS_MOVE_BADGE_HEADER 	= "SSBadge_Move";
	public const string SS_TRAINER_BADGE_HEADER = "SSBadge_Trainer";

	public int GetSSBadgeStackInfo(string _key, string _ssgid)
	{
		string key = _key+_ssgid;

		// Returns 0 when no stack is stored under the joined key.
		if (!FTETracker.ContainsKey(key))
		{
			return 0;
		}

		return FTETracker[key];
	}
	
	public int AccumulateExperience(string _key, int _value = 1) {
		// Returns the new total: with the key absent, adding 3 stores 3, and adding 3 again
		// returns 6. Negative values subtract.
		if (FTETracker.ContainsKey(_key)) {
			FTETracker[_key] += _value;
		} else {
			 FTETracker[_key] = _value;
		}
		
		return FTETracker[_key];
	}

	public int GetAccumulatedExperience(string _key) {
		if (FTETracker.ContainsKey(_key)) {
			return FTETracker[_key];
		}

		return 0;
	}
	
	public int AccumulatePurchaseTracker(string _key) {
		// Counts purchases per ID, one per call, and returns the new count.
		if (PurchaseTracker.ContainsKey(_key)) {
			PurchaseTracker[_key] += 1;
		} else {
			PurchaseTracker[_key] = 1;
		}

		return PurchaseTracker[_key];
	}


		//--------------------------------------

    public List<string> GetPurchasedIDs()
    {
        List<string> plistofIDs = new List<string>();
        // Returns the keys in the dictionary's enumeration order, or an empty list when nothing
        // has been tracked.
        if (PurchaseTracker != null && PurchaseTracker.Count > 0)
        {
            foreach (KeyValuePair<string, int> kvp in PurchaseTracker)
            {
                if (!plistofIDs.Contains(kvp.Key))
                    plistofIDs.Add(kvp.Key);
            }
        }
        return plistofIDs;
    }
    //--------------------------------------
	
	public int GetPlayerRank()
	{
		// Fills the cache on demand and falls back to rank 1 when no level data can be made, for
		// example with no RankXPTable.
		if (_RankXpLevelData == null)
		{
			RefreshRankXpData();
		}
		return (_RankXpLevelData != null) ? _RankXpLevelData.mCurrentLevel : 1;
	}
	
	public void SetPlayerRankXP(int _xp, WPAnalyticsTransaction _transaction)
	{
		// Does nothing when the XP is unchanged. A lower value is tracked as a negative change:
		// 500 to 450 records -50 with a new total of 450.
		int diff = _xp - RankXP;
		if (diff == 0) return;
		RankXP = _xp;
		WPAnalyticsManager.Instance.TrackCurrencyTransaction("PlayerRankXP", diff, RankXP, _transaction);
	}
	
	public void AddPlayerRankXP(int _xp, WPAnalyticsTransaction _transaction)
	{
		// Zero is ignored; negative amounts lower RankXP and are tracked as they are.
		if (_xp == 0)
			return;

		RankXP += _xp;
		WPAnalyticsManager.Instance.TrackCurrencyTransaction("PlayerRankXP", _xp, RankXP, _transaction);
	}

	public bool CheckForLevelUpFromXp(int _xp_added, bool _immediate_presentation = false)
	{
		// Only a positive gain is checked. The earlier rank comes from PreMatchRankXP in the
		// singleton's player data, or is 1 when there is no table.
		if (_xp_added <= 0)
			return false;

		// PreMatchRankXP is turned into the earlier rank, and it is compared against the current rank.
		int pre_level = RankXPTable != null ? GetPlayerRankFromXp(MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PreMatchRankXP) : 1;
		int curr_level = GetPlayerRank();
		
		return CheckForLevelUp(pre_level, curr_level, _immediate_presentation);
	}
	
	public bool CheckForLevelUp(int pre_level, int curr_level, bool _immediate_presentation = false)
	{
		if (curr_level <= pre_level)
			return false;

		// Handles each level passed in turn: going from 3 to 5 tracks, stamps and creates notices
		// for levels 4 and 5. GetTimeSinceLastLevelup is read before SetTimeForLevelUp, so level
		// 5's time is measured from level 4's stamp.
		while (curr_level > pre_level)
		{
			int new_level = ++pre_level;
			// new level
			WPAnalyticsManager.Instance.TrackPlayerLevelup(new_level, GetTimeSinceLastLevelup);
			SetTimeForLevelUp();
			RankupRewardNoticeNode.CreateRankupRewardNotice(new_level, 0f);
			
			// The popup is shown only when immediate presentation is requested and rank reward
			// data exist for that level.
			if (_immediate_presentation)
			{
				PlayerRankRewardsData data = DataManager<PlayerRankRewardsDataManager, PlayerRankRewardsData>.Instance.GetData(new_level.ToString(), true);
				
				if (data != null)
				{
					MisaFen.Singleton<GameNoticeManager>.Instance.ShowPlayerRankUpPopup();
				}
			}
		}
		
		return true;
	}
	
	public bool CheckForJaegerActivatePromote(CurrencyData shard, bool _immediate_presentation = false)
	{
		// Checks in order: owned wrestlers, then posters, then SS group base wrestlers. The first
		// owned wrestler whose shard type matches decides the result. A matching poster always
		// returns false. An SS group match gives an Activate notice when the owned shards cover
		// UnlockShardCost.
		int check = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(shard.ID);
		
		foreach(var item in MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers)
		{
			var wData = item.Form;
			if (wData.ShardType == shard)
			{
				if(item.CanPromote() && wData.PromotionShardCost <= check)
				{
					ActivatePromoteNoticeNode.CreateActivatePromoteNotice(ActivatePromoteController.Mode.Promote, wData.ID, 0.5f);
					return true;
				}
				else
					return false;
			}
		}
		
		foreach(var item in MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Posters)
		{
			var wData = item.Key.WrestlerToRecruit;
			if (wData.ShardType == shard)
			{
				//Not promotable when recruit
				return false;
			}
		}
		
		foreach (var item in (DataManager<SSGroupDataManager, SSGroupData>.Instance).GetDatabase())
		{
			var wData = item.BaseWrestler;
			if(wData == null)
				continue;
				
			if (wData.ShardType == shard)
			{
				if(wData.UnlockShardCost <= check)
				{
					ActivatePromoteNoticeNode.CreateActivatePromoteNotice(ActivatePromoteController.Mode.Activate, wData.ID, 0.5f);
					return true;
				}
				else
					return false;
			}
		}
		
		return false;
	}
	
	public bool CheckForJaegerActivateFromPoster(string id, bool _immediate_presentation = false)
	{
		// Skips posters held in zero or negative amounts. It creates a PosterActivate notice for
		// the first match whose wrestler data can be found.
		foreach(var item in MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Posters)
		{
			if (item.Value <= 0)
				continue;
			
			if(id == item.Key.WrestlerID)
			{
				WrestlerData wrestlerData = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(id, true);
				if (wrestlerData != null)
				{
					ActivatePromoteNoticeNode.CreateActivatePromoteNotice(ActivatePromoteController.Mode.PosterActivate, id, 0.5f);
					return true;
				}
			}
		}
		
		return false;
	}

	public void SetLocalPushNotification()
	{
		var time = 28800; //Arbitrary 8 hours if things go awry
		
		// A notification is scheduled only when the contracts feature is on, a contract exists and
		// its next bag is still in the future; otherwise nothing is scheduled.
		if(MisaFen.Singleton<UIManager>.Instance.HCContracts_Active && CashContract != null)
		{
			time = CashContract.GetNextBagAvailableTime();
			
			if(time > 0)
				MisaFen.LORNETIASingleton<WPLocalNotificationManager>.Instance.ScheduleLocalNotification(time,
					WPLocalNotificationManager.CASHCONTRACT_BAG_READY);
		}
	}

	public void CheckResetAdvertCountToday()
	{
		// Resets when the count and the end time disagree about being set, or when the end time
		// has passed. A count of 3 with end 0 resets, a count of 0 with end 5000 resets, and a
		// count of 2 with end 9000 resets once now reaches 9000. && binds tighter than ||.
		if ((AdvertCountToday > 0) != AdvertCountTodayEnd > 0 ||
			AdvertCountTodayEnd > 0 && MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp() >= AdvertCountTodayEnd)
		{
			// Next day!
			AdvertCountToday = 0;
			AdvertCountTodayEnd = 0;
		}
	}
	
	public void TrackAdNoFillSeen()
	{
		AdvertNoFillSeenTime = MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp();
		// Refreshes the offers right after stamping the no-fill time.
		OffersManager.UpdateOffersAndDisplays();
	}
}
