/*
 * Handles the server's replies to multiplayer protocol messages and applies them to the local save
 * data. Each handler is bound to one ICMPMessageType through CommMessageHandler. It reads
 * dataEnumerator.Current without advancing first, so the caller must already have the enumerator
 * on the first payload element. Nearly every handler first fetches the response and checks its
 * error code, then casts the payload to a dictionary or list and passes it to PlayerInfoScript's
 * resource or player data. Several handlers call MoveNext to read an optional analytics
 * transaction. The cached PvP record, OnGoingTransaction and the callbacks onProcessGetPVP,
 * onGetAllWrestlers and onInventoryUpdate form the state shared with the rest of the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaFen;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using MiniJSON;

public partial class ICMultiplayer : Singleton<ICMultiplayer> {

	/// <summary>
	/// Shows the item toast and reads the first list element as the last time the daily token was
	/// received. It then recomputes the daily gacha badge count, whether or not that time was
	/// stored.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.GET_DAILY_GACHA_TOKEN)]
	protected void ProcessGetDailyGachaToken(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Instance.GetMessageResponse(message);
		// A negative errorCode means the request failed. The handler logs it and returns before
		// reading the payload, so no save data changes.
		if (response.errorCode < 0) {
			ICMultiplayer.LogErrorToConsole (response, message);		
			return;
		}

		ToastController.ShowItemReceived ();

		List<System.Object> dataList = (List<System.Object>)dataEnumerator.Current;
		int lastReceivedTime = Convert.ToInt32(dataList[0]);
		// Only a positive time overwrites the saved value and triggers SaveWP. A value of 0 keeps
		// the previous time but still lets the badge below be recomputed.
		if (lastReceivedTime > 0) {
			PlayerInfoScript.Instance.SaveData.PlayerData.DailyGachaLastReceivedTime = (uint) lastReceivedTime;
            PlayerInfoScript.Instance.SaveWP();
		}

		// Maps token availability to a badge count: 1 when a token is available, otherwise 0.
		StackCountManager.Instance.Set (StackCountType.Stack_DailyGacha, PlayerInfoScript.Instance.SaveData.PlayerData.CheckDailyGachaTokenAvailability ()==true?1:0);
	}

	/// <summary>
	/// Only checks and logs the error state; the payload is not read.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.PLAYER_LAST_ONLINE)]
	protected void ProcessPlayerLastOnline(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Instance.GetMessageResponse(message);
		if (response.errorCode < 0) {
			ICMultiplayer.LogErrorToConsole (response, message);
			return;
		}
	}

	#region ProcessGetPVE

    /// <summary>
    /// Sets, not adds, the owned count of the named poster. A negative amount is clamped, so -3 is
    /// stored as 0. If the name resolves to no PosterData, nothing changes.
    /// </summary>
    private void SetPoster(string posterName, int amount)
    {
        amount = Math.Max(0, amount);

        // The inventory dictionary is read and written under posterLock, so the check-then-add
        // below does not interleave with other holders of the lock.
        lock (posterLock)
        {
            Dictionary<PosterData, int> posterInventory = PlayerInfoScript.Instance.SaveData.ResourcesData.Posters;
            PosterData posterData = PosterDataManager.Instance.GetData(posterName, true);
            if (posterData != null)
            {
                if (posterInventory.ContainsKey(posterData))
                {
                    posterInventory[posterData] = amount;
                }
                else
                {
                    posterInventory.Add(posterData, amount);
                }
            }
        }
    }

    /// <summary>
    /// Sets the named currency to an absolute amount clamped at 0 under currencyLock. It passes
    /// WPAnalyticsTransaction.IGNORE instead of a real transaction.
    /// </summary>
    private void SetCurrency(string currencyName, int amount)
    {
        amount = Math.Max(0, amount);

        lock (currencyLock)
        {
            PlayerInfoScript.Instance.SaveData.ResourcesData.SetCurrencyToInventoryLocal(currencyName, amount, WPAnalyticsTransaction.IGNORE);
        }
    }

	/// <summary>
	/// Builds a WPOpponentData from a raw server dictionary. It returns null for an empty
	/// dictionary or an empty loadout string. The keys user_id, player_name, talent, elo,
	/// league_id, elos_expected and loadout must be present, or the indexers throw. Within each
	/// wrestler, ID, level, cards and badges are required, while GearLvl, GearSlots, trainers and
	/// the skin keys are optional.
	/// </summary>
	private WPOpponentData ParseOpponentData(Dictionary<string, System.Object> opponentDataRaw) {
		if (opponentDataRaw.Count == 0) {
			return null;
		}

		WPOpponentData oData = new WPOpponentData ();
		oData.ID = Convert.ToString (opponentDataRaw ["user_id"]);
		oData.playerName = Convert.ToString (opponentDataRaw ["player_name"]);
		oData.talent = Convert.ToInt32 (opponentDataRaw ["talent"]);
        oData.elo = Convert.ToInt32 (opponentDataRaw["elo"]);

        oData.currentLeagueName = Convert.ToString (opponentDataRaw ["league_id"]);

        // elos_expected is a nested dictionary holding the rank point changes for a win and a
        // loss.
        var eloExpected = (Dictionary<string, System.Object>)opponentDataRaw["elos_expected"];
        oData.rankpointWinDelta = Convert.ToInt32 (eloExpected ["p1_win_delta"]);
        oData.rankpointLoseDelta = Convert.ToInt32 (eloExpected ["p1_lose_delta"]);

		string loadoutData = Convert.ToString (opponentDataRaw ["loadout"]);
		// The scalar fields above are already filled, but an empty loadout still makes the whole
		// result null.
		if (loadoutData.Length == 0) {
			return null;
		}

		List<System.Object> loadoutDataList = null;
		
		try
		{
			// The loadout arrives as a JSON string inside the payload, so it is parsed a second
			// time. A parse error, or JSON that is not a list, lands in the catch and yields an
			// empty list, which gives zero wrestlers.
			loadoutDataList = (List<System.Object>)Json.Deserialize(loadoutData);
		}
		catch (Exception)
		{
			loadoutDataList = new List<object>();
		}

		// The array length matches the list, and idx fills it in list order.
		oData.numWrestlers = loadoutDataList.Count;
		oData.wrestlerData = new WPOpponentWrestlerData[oData.numWrestlers];

		int idx = 0;
		foreach (System.Object wrestlerRaw in loadoutDataList) {
			Dictionary<string,System.Object> wData = (Dictionary<string,System.Object>)wrestlerRaw;
			List<System.Object> cardList = (List<System.Object>)wData ["cards"];
			List<System.Object> badgeList = (List<System.Object>)wData ["badges"];
			List<System.Object> trainerList = null;
			if (wData.ContainsKey ("trainers")) {
				trainerList = (List<System.Object>)wData ["trainers"];
			}
            
            string SkinVisualID = string.Empty;
            int SkinBoostCount = 0;

            // Skin values are read only when a UIManager exists and DevSkin_Active is set.
            // Otherwise every wrestler gets an empty visual ID and a boost count of 0.
            if (UIManager.HasInstance && UIManager.Instance.DevSkin_Active)
            {
                if (wData.ContainsKey("SkinVisualID"))
                {
                    SkinVisualID = Convert.ToString(wData["SkinVisualID"]);
                }
                if (wData.ContainsKey("SkinBoostCount"))
                {
                    SkinBoostCount = Convert.ToInt32(wData["SkinBoostCount"]);
                }
            }

            WPOpponentWrestlerData newData = new WPOpponentWrestlerData ();
			newData.ID = Convert.ToString (wData ["ID"]);
			newData.level = Convert.ToInt32 (wData ["level"]);

			// key is reused for each optional field; a missing GearLvl leaves gearLevel at its
			// default.
			string key = "GearLvl";
			if (wData.ContainsKey(key))
			{
				newData.gearLevel = Convert.ToInt32 (wData [key]);
			}
			newData.cards = ReadOpponentItemsList (cardList);
			newData.badges = ReadOpponentItemsList (badgeList);

            key = "GearSlots";
            if (wData.ContainsKey(key))
			{
                newData.gearSlots = DeserializeBoolArray(wData[key]);
			}
			else
			{
				// Without GearSlots, the wrestler gets an all-false array of
				// MiscParams.JaegerGearSlotCount entries rather than an empty one.
				newData.gearSlots = new bool[MiscParams.JaegerGearSlotCount] ;
			}

            newData.trainers = null;
            newData.skinVisualID = SkinVisualID;
            newData.skinBoostCount = SkinBoostCount;

            // Trainers are built only when a UIManager exists and the trainers key was present;
            // otherwise they stay null.
            if (UIManager.HasInstance && trainerList != null) {
				WPOpponentItemInfo[] tData = ReadOpponentItemsList (trainerList);
				newData.trainers = new Trainer[tData.Length];
				for (int i=0; i<tData.Length; i++) {
					newData.trainers [i] = new Trainer (tData [i].ID, tData [i].level, false, true);
				}
			}
			
            oData.wrestlerData [idx] = newData;
			++idx;
		}

		// verify that opponents' talent matches the talent calculated from server data
		if (oData.talent < 600) {
			// The recomputation runs only when the reported talent is under 600. For example, a
			// reported 450 against a computed sum of 480 becomes 480, while a reported 650 is kept
			// as sent.
			int talentSum = oData.wrestlerData.Sum(w => new WrestlerItem(w).Talent);
			if (talentSum != oData.talent) {
				oData.talent = talentSum;
			}
		}

		return oData;
	}

	/// <summary>
	/// Normalises a slot list into bool[]. A null value gives an empty array. A List&lt;object&gt;
	/// is converted element by element, so [1, 0, true] becomes {true, false, true]. Any other
	/// value must already be a bool[], which is copied; other types throw an InvalidCastException.
	/// </summary>
	public bool[] DeserializeBoolArray(System.Object value)
    {
        List<bool> boolList = new List<bool>();
        
        if (value != null)
		{
            if (value is List<System.Object>)
            {
                List<System.Object> dataList = (List<System.Object>)value;

                for (int i = 0; i < dataList.Count; ++i)
                {
                    boolList.Add(Convert.ToBoolean(dataList[i]));
                }
            }
            else
            {
                bool[] boolArray = (bool[])value;

                for (int i = 0; i < boolArray.Length; ++i)
                {
                    boolList.Add(boolArray[i]);
                }            
            }
       	}

        return boolList.ToArray();
    }

	/// <summary>
	/// Turns a leaderboard payload into a WPLeaderboard. It returns null when the payload or its lb
	/// value is null. A payload without an lb key throws at the indexer.
	/// </summary>
	private WPLeaderboard ParseLeaderboardPayload(Dictionary<string,object> payload) {
		if (payload == null) {
			return null;
		}
		List<System.Object> leaderboardListRaw = (List<System.Object>)payload ["lb"];
		if (leaderboardListRaw == null) {
			return null;
		}
		WPLeaderboard leaderboardData = new WPLeaderboard ();
		leaderboardData.myrank = Convert.ToInt32 (payload["my_rank"]);
		leaderboardData.leaderboard = new List<WPLeaderboardEntry> ();
		
		foreach (System.Object rankingDataRaw in leaderboardListRaw) {
			Dictionary<string,object> rankingData = (Dictionary<string,object>)rankingDataRaw;
			// An entry missing name, rank, elo or league throws inside the try and is left out
			// while later entries still load, so the result can be shorter than lb. alliance_name,
			// user_id and alliance_id are optional and stay unset when absent.
			try
			{
				WPLeaderboardEntry newEntry = new WPLeaderboardEntry ();
				newEntry.playername = Convert.ToString (rankingData ["name"]);
				newEntry.rank = Convert.ToInt32 (rankingData ["rank"]);
				newEntry.rankpoint = Convert.ToInt32 (rankingData ["elo"]);
				newEntry.currentleague = Convert.ToString (rankingData ["league"]);
				System.Object allianceName;
				if(rankingData.TryGetValue("alliance_name",out allianceName))
				{
					newEntry.alliancename  = Convert.ToString (allianceName); 
				}

				System.Object userID;
				if(rankingData.TryGetValue("user_id",out userID))
				{
					newEntry.playerId = Convert.ToString (userID); 
				}

                System.Object allianceID;
                if (rankingData.TryGetValue("alliance_id", out allianceID))
                {
                    newEntry.allianceId = Convert.ToString(allianceID);
                }

                leaderboardData.leaderboard.Add (newEntry);
			}
			catch(Exception)
			{

			}
		}

		return leaderboardData;
	}

	/// <summary>
	/// Refreshes the cached PvP record. On failure the cache is cleared to null without logging.
	/// onProcessGetPVP fires on both paths, so listeners must expect lastTournamentPlayerData to be
	/// null.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.GET_PVP)]
	protected void ProcessGetPVP(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator) {	
		ICMessageResponse response = Instance.GetMessageResponse(message);
		if (response.errorCode < 0) {
			lastTournamentPlayerData = null;
		}
		else
		{
			Dictionary<string,System.Object> tpDataRaw = dataEnumerator.Current as Dictionary<string,System.Object>;

    		WPTournamentPlayerData tpData = new WPTournamentPlayerData();
            tpData.playerName = Convert.ToString(tpDataRaw["player_name"]);
            tpData.leagueID = Convert.ToString(tpDataRaw["league_id"]);
            tpData.battles = Convert.ToInt32(tpDataRaw["battles"]);
            tpData.attackWins = Convert.ToInt32(tpDataRaw["atk_wins"]);
            tpData.defenseWins = Convert.ToInt32(tpDataRaw["def_wins"]);
            tpData.winStreak = Convert.ToInt32(tpDataRaw["win_streak"]);
            tpData.fame = Convert.ToInt32(tpDataRaw["fame"]);
			tpData.fameLastMilestone = Convert.ToInt32 (tpDataRaw ["last_milestone_fame"]);
            tpData.rankpoint = Convert.ToInt32 (tpDataRaw ["elo"]);
            // current_rank is optional; 999 is used when the server omits it.
            tpData.currentRank = tpDataRaw.ContainsKey("current_rank") ?
                Convert.ToInt32(tpDataRaw["current_rank"]) : 999;

			// An empty league_id is replaced by "Unranked", so later code never sees an empty
			// league.
			if (tpData.leagueID == string.Empty) {
				tpData.leagueID = "Unranked";
			}

            // The reset time is kept only under PVP_Hub_V2_Active with the key present; every
            // other case stores 0.
            if(UIManager.Instance.PVP_Hub_V2_Active && tpDataRaw.ContainsKey("win_streak_reset_time"))
            {
                tpData.winStreakResetTime = Convert.ToInt32(tpDataRaw["win_streak_reset_time"]);
            }
            else
            {
                tpData.winStreakResetTime = 0;
            }

            if (tpDataRaw.ContainsKey("match_cooldown"))
            {
                // The server sends the cooldown's end as a Unix time in milliseconds; dividing by
                // 1000 gives Unix seconds. The value is read as a long first so large millisecond
                // counts convert before truncating to int.
                tpData.pvpCooldownTime = (int)(Convert.ToInt64(tpDataRaw["match_cooldown"]) / 1000);
            }

            // The finished record replaces the cache, and the server's player name is copied into
            // the save data.
            lastTournamentPlayerData = tpData;

            PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerPlayerName = tpData.playerName;
        }

        if (onProcessGetPVP != null) {
        	onProcessGetPVP();
        }
	}

	#endregion ProcessGetPVP

	/// <summary>
	/// On success zeroes the cooldown in the cached PvP record. If no GET_PVP reply has been cached
	/// yet, nothing changes.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.CLEAR_PVP_COOLDOWN)]
	protected void ProcessBypassPVPCooldown(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator) {
        // Looks up the response by the CLEAR_PVP_COOLDOWN constant rather than the message
        // argument. The attribute binds both to the same type.
        ICMessageResponse response = Instance.GetMessageResponse (ICMPMessageType.CLEAR_PVP_COOLDOWN);
		if (response.errorCode < 0) {
			ICMultiplayer.LogErrorToConsole (response, message);		
			return;
		}

        if(lastTournamentPlayerData != null)
        {
            lastTournamentPlayerData.pvpCooldownTime = 0;
        }
    }

	/// <summary>
	/// Replaces the whole wrestler roster. The handler then runs dependent updates in order: the
	/// onGetAllWrestlers callback, the optional faction feud update, the fight card refresh and the
	/// analytics totals.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.GET_ALL_WRESTLERS)]
	protected void ProcessGetAllWrestlers(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Instance.GetMessageResponse (message);
		if (response.errorCode < 0) {
			ICMultiplayer.LogErrorToConsole (response, message);		
			return;
		}
		
		Dictionary<string,System.Object> dataDic = (Dictionary<string,System.Object>)dataEnumerator.Current;
		// wrestler_data is a JSON string nested in the payload, so it is deserialized separately
		// before being handed to ResourcesData.
		List<System.Object> wrestlerDataList = (List<System.Object>)Json.Deserialize (Convert.ToString (dataDic ["wrestler_data"]));

		PlayerInfoScript.Instance.SaveData.ResourcesData.DeserializeWrestlers (wrestlerDataList);

		if(onGetAllWrestlers!=null)onGetAllWrestlers();

        // The unified update is queued only when the feature flag is on, a feud is active and the
        // player's alliance has an ID that is neither null nor a single space.
        if (UIManager.Instance.FactionWars_r14_Active && FactionFeudManager.Instance != null && FactionFeudManager.Instance.curFactionFeud != null && AllianceManager.Instance.PlayerAlliance != null && AllianceManager.Instance.PlayerAlliance.ID != null && AllianceManager.Instance.PlayerAlliance.ID != " " ) {
            StartCoroutine (ICMultiplayer.Instance.QueueUnifiedUpdate (FactionFeudManager.UnifiedUpdateCallbackFlag.None));
        }

		FightCardManager.Instance.RefreshWrestlerListInFightCards();
		WPAnalyticsManager.Instance.TrackLeanPlumTotalTalent(false);
		WPAnalyticsManager.Instance.TrackLeanPlumCharacterCount (true);
	}

	/// <summary>
	/// Only checks and logs the error state.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.ADD_WRESTLER)]
	protected void ProcessAddWrestlers(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Instance.GetMessageResponse (message);
		if (response.errorCode < 0) {
			ICMultiplayer.LogErrorToConsole(response, message);
			return;
		}
	}

	/// <summary>
	/// Unlocks a wrestler from the payload dictionary and queues the activation presentation for
	/// its form's GroupID. Analytics then tracks the activation.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.UNLOCK_WRESTLER)]
	protected void ProcessUnlockWrestlers(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Instance.GetMessageResponse (message);
		if (response.errorCode < 0) {
			ICMultiplayer.LogErrorToConsole(response, message);
			return;
		}
		
		Dictionary<string,System.Object> dataDic = (Dictionary<string,System.Object>)dataEnumerator.Current;

		WPAnalyticsTransaction transaction = null;

        // A second payload element, when present, is the analytics transaction; otherwise null is
        // passed. MoveNext advances the caller's enumerator.
        if(dataEnumerator.MoveNext())
        {
            transaction = new WPAnalyticsTransaction((Dictionary<string,object>)dataEnumerator.Current);
        }

        WrestlerItem unlockedWrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.ProcessUnlockWrestler(dataDic, transaction);
        EvoSequenceController.Instance.QueueActivatePresentation(unlockedWrestler.Form.GroupID);

        // for analytics
        string transactionID = string.Empty;
		// The transaction ID comes from OnGoingTransaction, the value last set by the partial
		// inventory handler, not from the local transaction above.
		if(OnGoingTransaction != null)
        {
			transactionID = OnGoingTransaction.mTransactionID;
        }

		WrestlerItem charData = WPAnalyticsManager.Instance.GetCharacterDataByDict(dataDic);
		if(charData != null)
        {
			WPAnalyticsManager.Instance.TrackCharacterActivate(charData, transactionID);
		}
	}

	/// <summary>
	/// Works like the unlock handler: optional transaction, recruitment through ResourcesData, then
	/// the activation presentation. It tracks no analytics.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.RECRUIT_WRESTLER)]
	protected void ProcessRecuitWrestlers(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Instance.GetMessageResponse (message);
		if (response.errorCode < 0) {
			ICMultiplayer.LogErrorToConsole(response, message);
			return;
		}

		Dictionary<string,System.Object> dataDic = (Dictionary<string,System.Object>)dataEnumerator.Current;

        WPAnalyticsTransaction transaction = null;

        if (dataEnumerator.MoveNext())
        {
            transaction = new WPAnalyticsTransaction((Dictionary<string, object>)dataEnumerator.Current);
        }

        WrestlerItem recruitedWrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.ProcessRecruitWrestler(dataDic, transaction);
        EvoSequenceController.Instance.QueueActivatePresentation(recruitedWrestler.Form.GroupID);
	}

	/// <summary>
	/// ProcessUpdateWrestler returns true when it changed a wrestler, and only then is the PvP data
	/// refreshed.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.LEVEL_UP_WRESTLER)]
	protected void ProcessLevelUpWrestlers(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Instance.GetMessageResponse (message);
		if (response.errorCode < 0) {
			ICMultiplayer.LogErrorToConsole(response, message);
			return;
		}

		Dictionary<string,System.Object> dataDic = (Dictionary<string,System.Object>)dataEnumerator.Current;
		
		if (PlayerInfoScript.Instance.SaveData.ResourcesData.ProcessUpdateWrestler (dataDic))
		{
			PlayerInfoScript.Instance.SaveData.MultiplayerData.UpdatePvPData (false);
			
		}

		// for analytics
		WrestlerItem charData = WPAnalyticsManager.Instance.GetCharacterDataByDict(dataDic);

		// An empty ID is passed when no partial inventory update has set OnGoingTransaction.
		string transactionID = string.Empty;
		if(OnGoingTransaction != null)
        {
			transactionID = OnGoingTransaction.mTransactionID;
        }

		if(charData != null)
        {
			WPAnalyticsManager.Instance.TrackCharacterLevelup(charData, transactionID);
		}

	}
	
	/// <summary>
	/// Applies one updated wrestler dictionary and refreshes PvP data if it changed.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.HEAL_WRESTLER)]
	protected void ProcessHealWrestlers(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Instance.GetMessageResponse (message);
		if (response.errorCode < 0) {
			ICMultiplayer.LogErrorToConsole(response, message);
			return;
		}
		
		Dictionary<string,System.Object> dataDic = (Dictionary<string,System.Object>)dataEnumerator.Current;

		if (PlayerInfoScript.Instance.SaveData.ResourcesData.ProcessUpdateWrestler (dataDic))
		{
			PlayerInfoScript.Instance.SaveData.MultiplayerData.UpdatePvPData (false);
		}
	}
	
	/// <summary>
	/// success turns true if any wrestler in the list changed, so the PvP data is refreshed at most
	/// once per batch rather than once per wrestler.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.HEAL_WRESTLER_BATCH)]
	protected void ProcessHealWrestlersBatch(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Instance.GetMessageResponse (message);
		if (response.errorCode < 0) {
			ICMultiplayer.LogErrorToConsole(response, message);
			return;
		}
		
		List<System.Object> dataList = (List<System.Object>)dataEnumerator.Current;

		bool success = false;

		// The foreach casts each element to a dictionary, so any other element type throws.
		foreach (Dictionary<string,System.Object> dataDic in dataList)
		{
			if (PlayerInfoScript.Instance.SaveData.ResourcesData.ProcessUpdateWrestler (dataDic))
			{
				success = true;
			}
		}

		if (success)
		{
			PlayerInfoScript.Instance.SaveData.MultiplayerData.UpdatePvPData (false);
		}
	}

	/// <summary>
	/// Applies the wrestler dictionary returned after moves are assigned, with the same refresh
	/// rule as a single heal.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.ASSIGN_MOVES)]
	protected void ProcessAssignMovesWrestlers(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Instance.GetMessageResponse (message);
		if (response.errorCode < 0) {
			ICMultiplayer.LogErrorToConsole(response, message);
			return;
		}
		
		Dictionary<string,System.Object> dataDic = (Dictionary<string,System.Object>)dataEnumerator.Current;
		if (PlayerInfoScript.Instance.SaveData.ResourcesData.ProcessUpdateWrestler (dataDic))
		{
			PlayerInfoScript.Instance.SaveData.MultiplayerData.UpdatePvPData (false);
		}
	}

	/// <summary>
	/// Handles the start of a match. The handler first copies the current RankXP into
	/// PreMatchRankXP. It then applies the returned wrestler states and passes the same list to the
	/// PVE prep screen if one is open.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.START_MATCH)]
	protected void ProcessStatMatch(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Instance.GetMessageResponse (message);
		if (response.errorCode < 0) {
			ICMultiplayer.LogErrorToConsole(response, message);
			return;
		}

		PlayerInfoScript.Instance.SaveData.PlayerData.PreMatchRankXP = PlayerInfoScript.Instance.SaveData.PlayerData.RankXP;

		List<System.Object> dataList = (List<System.Object>)dataEnumerator.Current;

		bool success = false;

		foreach (Dictionary<string,System.Object> dataDic in dataList)
		{
			if (PlayerInfoScript.Instance.SaveData.ResourcesData.ProcessUpdateWrestler (dataDic))
			{
				success = true;
			}
		}

		if (success)
		{
			PlayerInfoScript.Instance.SaveData.MultiplayerData.UpdatePvPData (false);
		}

		string debugHPData = TFUtils.DebugListToString (dataList);
		
		PVEPrepScreenController prepScreen = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<PVEPrepScreenController>();
		
		if (prepScreen != null)
		{
			// The prep screen receives the raw list, not the updated WrestlerItems.
			prepScreen.ConfirmWrestlerHealthFF(dataList);
		}
	}

	/// <summary>
	/// A payload that converts to the string "0" means there is nothing to apply: no update,
	/// analytics or toast. For example, a server value of 0 is skipped. A list converts to its type
	/// name and goes on to be processed.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.UPDATE_WRESTLER)]
	protected void ProcessUpdateWrestlers(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Instance.GetMessageResponse (message);
		if (response.errorCode < 0) {
			ICMultiplayer.LogErrorToConsole(response, message);
			return;
		}

		if (Convert.ToString (dataEnumerator.Current) != "0") {
			bool success = false;
			List<System.Object> dataList = (List<System.Object>)dataEnumerator.Current;

			foreach (Dictionary<string,System.Object> dataDic in dataList)
			{
				if (PlayerInfoScript.Instance.SaveData.ResourcesData.ProcessUpdateWrestler (dataDic))
				{
					success = true;
				}
			}
			
			if (success)
			{
				PlayerInfoScript.Instance.SaveData.MultiplayerData.UpdatePvPData (false);
			}

			WPAnalyticsManager.Instance.TrackLeanPlumTotalTalent (true);
			ToastController.ShowItemReceived ();
		}
	}

	/// <summary>
	/// Applies a full inventory update with an optional local transaction, then calls
	/// onInventoryUpdate with false.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.INVENTORY_UPDATE_FULL)]
	protected void ProcessUpdateInventoryFull(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Instance.GetMessageResponse (message);
		if (response.errorCode < 0) {
			ICMultiplayer.LogErrorToConsole(response, message);
			return;
		}
		
		Dictionary<string,System.Object> dataDic = (Dictionary<string,System.Object>)dataEnumerator.Current;

		WPAnalyticsTransaction transaction = null;

        if (dataEnumerator.MoveNext())
        {
            transaction = new WPAnalyticsTransaction((Dictionary<string,object>)dataEnumerator.Current);
        }

        PlayerInfoScript.Instance.SaveData.ResourcesData.ProcessUpdateInventory (dataDic, transaction);

		if (onInventoryUpdate != null)
		{
			onInventoryUpdate (false);
		}
	}

	/// <summary>
	/// Applies a partial inventory update and calls onInventoryUpdate with true. This is the only
	/// handler shown that sets OnGoingTransaction, which the unlock and level-up handlers later
	/// read.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.INVENTORY_UPDATE_PARTIAL)]
	protected void ProcessUpdateInventoryPartial(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Instance.GetMessageResponse (message);
		if (response.errorCode < 0) {
			ICMultiplayer.LogErrorToConsole(response, message);
			return;
		}
		
		Dictionary<string,System.Object> dataDic = (Dictionary<string,System.Object>)dataEnumerator.Current;
		
        // Clearing first means a reply without a transaction element leaves null, instead of the
        // previous reply's transaction, for later analytics lookups.
        OnGoingTransaction = null;

        if (dataEnumerator.MoveNext())
        {
            OnGoingTransaction = new WPAnalyticsTransaction((Dictionary<string,object>)dataEnumerator.Current);
        }

        PlayerInfoScript.Instance.SaveData.ResourcesData.ProcessUpdateInventory (dataDic, OnGoingTransaction);

		if (onInventoryUpdate != null)
		{
			onInventoryUpdate (true);
		}
	}

	[CommMessageHandler(ICMPMessageType.UPDATE_HEALTHPACK_TIMESTAMP)]
	protected void ProcessUpdateHealthPackTimestamp(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Instance.GetMessageResponse (message);
		if (response.errorCode < 0) {
			ICMultiplayer.LogErrorToConsole(response, message);
			return;
		}
		
		// Convert.ToUInt32 throws an OverflowException for a negative value.
		uint updateTimestamp = Convert.ToUInt32 (dataEnumerator.Current);
		PlayerInfoScript.Instance.SaveData.ResourcesData.UpdateHealthPackUpdatedTime (updateTimestamp);
	}

	/// <summary>
	/// Removes a wrestler using the payload dictionary and an optional analytics transaction.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.REMOVE_WRESTLER)]
	protected void ProcessRemoveWrestlers(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Instance.GetMessageResponse (message);
		if (response.errorCode < 0) {
			ICMultiplayer.LogErrorToConsole(response, message);
			return;
		}
		
		Dictionary<string,System.Object> dataDic = (Dictionary<string,System.Object>)dataEnumerator.Current;

		WPAnalyticsTransaction transaction = null;

        if (dataEnumerator.MoveNext())
        {
            transaction = new WPAnalyticsTransaction((Dictionary<string,object>)dataEnumerator.Current);
        }

        PlayerInfoScript.Instance.SaveData.ResourcesData.ProcessRemoveWrestler (dataDic, transaction);
	}

	/// <summary>
	/// Builds a text report for each wrestler in the list, comparing server health fields before
	/// and after. It shows the report in a popup. Each block holds the ID, injured time, update
	/// time and current HP, then a blank line.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.GET_SERVER_HEALTH_STATE)]
	protected void ProcessGetServerHealthState(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Instance.GetMessageResponse (message);
		if (response.errorCode < 0) {
			ICMultiplayer.LogErrorToConsole(response, message);
			return;
		}

		StringBuilder sb = new StringBuilder();

		List<System.Object> dataList = (List<System.Object>)dataEnumerator.Current;
		foreach (Dictionary<string,System.Object> dataDic in dataList)
		{
			// Each entry must hold ID, Before and After. The ID is also used to fetch the local
			// wrestler, whose current HP is shown beside the server values.
			string wid = dataDic["ID"] as string;
			Dictionary<string,System.Object> dataBefore = dataDic["Before"] as Dictionary<string,System.Object>;
			Dictionary<string,System.Object> dataAfter = dataDic["After"] as Dictionary<string,System.Object>;

			WrestlerItem wrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestler(wid);

			sb.Append (wid);
			sb.AppendLine();

			long injuredTimeBefore = TFUtils.LoadLong (dataBefore, "HPInjuredTime");
			// The stored times are multiplied by 1000 before ServerTimestamp, so they are treated
			// as seconds. A time of 0 is printed as "0" instead of a date.
			DateTime dtBefore = TFUtils.ServerTimestamp (injuredTimeBefore*1000);
			long injuredTimeAfter = TFUtils.LoadLong (dataAfter, "HPInjuredTime");
			DateTime dtAfter = TFUtils.ServerTimestamp (injuredTimeAfter*1000);
			string timeBefore = injuredTimeBefore!=0 ? dtBefore.ToString("yy/MM/dd HH:mm") : "0";
			string timeAfter = injuredTimeAfter!=0 ? dtAfter.ToString("yy/MM/dd HH:mm") : "0";
			sb.AppendFormat ("HPInjuredTime: {0} to {1}", timeBefore, timeAfter);
			sb.AppendLine();

			// The injuredTime variables are reused here for HPUpdateTime, with the same seconds
			// handling and the same zero rule.
			injuredTimeBefore = TFUtils.LoadLong (dataBefore, "HPUpdateTime");
			dtBefore = TFUtils.ServerTimestamp (injuredTimeBefore*1000);
			injuredTimeAfter = TFUtils.LoadLong (dataAfter, "HPUpdateTime");
			dtAfter = TFUtils.ServerTimestamp (injuredTimeAfter*1000);
			timeBefore = injuredTimeBefore!=0 ? dtBefore.ToString("yy/MM/dd HH:mm") : "0";
			timeAfter = injuredTimeAfter!=0 ? dtAfter.ToString("yy/MM/dd HH:mm") : "0";
			sb.AppendFormat ("HPUpdateTime: {0} to {1}", timeBefore, timeAfter);
			sb.AppendLine();

			sb.AppendFormat("CurrentHP: {0} to {1} vs {2}", dataBefore["CurrentHP"], dataAfter["CurrentHP"], wrestler.GetCurrentHP ());
			sb.AppendLine();

			sb.AppendLine();

		}

		SimplePopupController.Instance.ShowMessage("GET SERVER HEALTH STATE", sb.ToString());
	}
}
