/*
 * Server responses are turned into client state here. Each method tagged with CommMessageHandler
 * gets the message type and an enumerator whose Current holds the payload. It first fetches the
 * matching ICMessageResponse and stops after LogErrorToConsole when errorCode is negative. It then
 * parses the payload and writes the result into singletons such as PlayerInfoScript save data,
 * GachaManager or the data managers. Some handlers call MoveNext to read optional trailing
 * elements, and the currency and poster handlers walk flat name/value lists two at a time into
 * SetCurrency or SetPoster.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using MisaFen;
using CodeStage.AntiCheat.ObscuredTypes;
using Ionic.Zlib;
using JsonFx.Json;

public partial class ICMultiplayer : Singleton<ICMultiplayer>
{
	/// <summary>
	/// Builds a WPBattleReward from a match-result dictionary. Every key indexed here must be
	/// present, because a missing key throws KeyNotFoundException. Convert.ToInt32 turns the boxed
	/// JSON numbers into int: a long such as 1520 stays 1520, and a double is rounded to the
	/// nearest integer.
	/// </summary>
	private WPBattleReward ParseMatchResults(Dictionary<string, object> dict)
	{
		WPBattleReward reward = new WPBattleReward();
		reward.winstreak = Convert.ToInt32(dict["win_streak"]);
		reward.famepoint = Convert.ToInt32(dict["fame"]);
		reward.famepointdelta = Convert.ToInt32(dict["fame_delta"]);
		reward.rankpoint = Convert.ToInt32(dict["elo"]);
		reward.rankpointdelta = Convert.ToInt32(dict["elo_delta"]);
		reward.rankpointopponent = Convert.ToInt32(dict["opponent_elo"]);
		reward.rankpointdeltaopponent = Convert.ToInt32(dict["opponent_elo_delta"]);
		reward.xp = Convert.ToInt32(dict["xp"]);
		// win_streak_reset_time is read only when PVP_Hub_V2_Active is true. Otherwise the key is
		// never touched, so it may be absent, and the field is forced to 0.
		if (Singleton<UIManager>.Instance.PVP_Hub_V2_Active)
		{
			reward.winstreakresettime = Convert.ToInt32(dict["win_streak_reset_time"]);
		}
		else
		{
			reward.winstreakresettime = 0;
		}
		return reward;
	}

	[CommMessageHandler(ICMPMessageType.TOURNAMENT_LEADERBOARD)]
	protected void ProcessTournamentLeaderboard(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		// Getting the response object is the first thing we should do
		ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(ICMPMessageType.TOURNAMENT_LEADERBOARD);
		if (commResponse.errorCode < 0)
		{
			LogErrorToConsole(commResponse, message);

			return;
		}

		// The as cast hands ParseLeaderboardPayload a null instead of throwing when the payload is
		// not a string-keyed dictionary. Unlike DoProcessLeaderboard, this path neither calls
		// PVPLeaderboardCache nor raises onLeaderboard.
		WPLeaderboard leaderboard = ParseLeaderboardPayload(dataEnumerator.Current as Dictionary<string, object>);
		if (leaderboard == null)
		{
			return;
		}
	}

	/// <summary>
	/// This is the shared body of the user, global and faction leaderboard handlers. msgType picks
	/// which pending response is fetched, type tags the board for listeners, and message is used
	/// only when logging an error. The steps run in a fixed order: error check, parse,
	/// ApplyRankDelta on the entry list, then onLeaderboard. Subscribers therefore receive the list
	/// only after ApplyRankDelta has run on it.
	/// </summary>
	void DoProcessLeaderboard(ICMPMessageType msgType, LeaderboardType type, ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		// Getting the response object is the first thing we should do
		ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(msgType);
		if (commResponse.errorCode < 0)
		{
			LogErrorToConsole(commResponse, message);
			
			return;
		}
		
		WPLeaderboard leaderboard = ParseLeaderboardPayload(dataEnumerator.Current as Dictionary<string, object>);
		// A null parse result ends processing quietly, so neither the cache nor the listeners are
		// touched.
		if (leaderboard == null)
		{
			return;
		}
		
		PVPLeaderboardCache.ApplyRankDelta(leaderboard.leaderboard);

		// Invoking a delegate field with no subscribers would throw NullReferenceException, hence
		// the check.
		if (onLeaderboard != null)
		{
			onLeaderboard(type, leaderboard);
		}
	}

	[CommMessageHandler(ICMPMessageType.USER_LEADERBOARD)]
	protected void ProcessUserLeaderboard(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		// Each of the three wrappers passes its own message type as both the lookup key and the
		// logged message, plus the LeaderboardType that listeners use to tell the boards apart.
		DoProcessLeaderboard(ICMPMessageType.USER_LEADERBOARD, LeaderboardType.User, message, dataEnumerator);
	}

	[CommMessageHandler(ICMPMessageType.GLOBAL_LEADERBOARD)]
	protected void ProcessGlobalLeaderboard(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		DoProcessLeaderboard(ICMPMessageType.GLOBAL_LEADERBOARD, LeaderboardType.Global, message, dataEnumerator);
	}

	[CommMessageHandler(ICMPMessageType.FACTION_LEADERBOARD)]
	protected void ProcessFactionLeaderboard(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		DoProcessLeaderboard(ICMPMessageType.FACTION_LEADERBOARD, LeaderboardType.Faction, message, dataEnumerator);
	}

	[CommMessageHandler(ICMPMessageType.DEBUGCONSOLE)]
	protected void ProcessDebugConsole(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		// Getting the response object is the first thing we should do
		ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (commResponse.errorCode < 0)
		{
			LogErrorToConsole(commResponse, message);

			// The explicit string cast accepts null but throws InvalidCastException if the payload
			// is some other type, even on this error path.
			string responseString = (string)dataEnumerator.Current;
			if (!string.IsNullOrEmpty(responseString))
			{
			}
			
			return;
		}

		// On success the raw string payload goes to the debug console controller unchanged.
		DebugRemoteConsoleController.SetDebugConsoleResponse((string)dataEnumerator.Current);
	}

    [CommMessageHandler(ICMPMessageType.GET_GACHA_DETAILS)]
    protected void ProcessGetGachaDetails(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);

            return;
        }

		// GachaInfo is replaced by a fresh list before filling, so details from earlier responses
		// never pile up. If a cast fails partway through, the list keeps only the entries added
		// before the exception.
		Singleton<GachaManager>.Instance.GachaInfo = new List<GachaDetailInfo>();
        List<object> detailList = (List<object>)dataEnumerator.Current;
        foreach (object detail in detailList)
        {
            // Each element must be a string-keyed dictionary. Any other element throws
            // InvalidCastException and ends the loop.
            Dictionary<string, object> detailDict = (Dictionary<string, object>)detail;
            GachaDetailInfo detailInfo = new GachaDetailInfo(detailDict);
            Singleton<GachaManager>.Instance.GachaInfo.Add(detailInfo);
        }
    }

    [CommMessageHandler(ICMPMessageType.OPEN_GACHA)]
    protected void ProcessOpenGacha(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }

        string resultDebugString = string.Empty;
        int itemCount = 0;
        // The first payload element is a list in which each reward is a JSON string, not an
        // already parsed object. Each one is therefore deserialized separately with MiniJSON
        // before conversion.
        List<object> dataList = (List<object>)dataEnumerator.Current;
        List<RewardEntry> entries = new List<RewardEntry>();
        foreach (object entryObj in dataList)
        {
            string entryStr = Convert.ToString(entryObj);
            Dictionary<string, object> entryDict = (Dictionary<string, object>)MiniJSON.Json.Deserialize(entryStr);
            RewardEntry entry = GachaResultToRewardEntry(entryDict);
			// Unconvertible rewards are skipped without breaking the numbering. itemCount counts
			// only added entries, so with three inputs where the second fails, the text lists Item
			// 1 and Item 2.
			if (entry == null)
			{
				continue;
			}
			
			entries.Add(entry);
            itemCount++;
            // Adds one readable line per reward in the form "Item N:itemId(amount)," followed by a
            // newline.
            resultDebugString += "Item " + itemCount.ToString() + ":" + entry.ItemRewarded.GetItemID() + "(" + entry.Amount + "),\n";
        }
        // RewardEntries is replaced wholesale, and becomes an empty list when no reward converted.
        Singleton<GachaManager>.Instance.RewardEntries = entries;
		
		WPAnalyticsTransaction newTransaction = null;
		// MoveNext steps to an optional second element holding the analytics transaction
		// dictionary. When it is absent, LastAnalyticsTransaction becomes null, which clears
		// whatever the previous opening stored.
		if (dataEnumerator.MoveNext()) {
			newTransaction = new WPAnalyticsTransaction( (Dictionary<string, object>)dataEnumerator.Current );
		}
		

		Singleton<GachaManager>.Instance.LastAnalyticsTransaction = newTransaction;
	}

    /// <summary>
    /// Returns null for a null or empty dictionary, and callers treat null as a reward to skip.
    /// item_id, amount, drop_level and balance are read before the try. A missing one of those keys
    /// therefore throws KeyNotFoundException to the caller instead of yielding null.
    /// </summary>
    private RewardEntry GachaResultToRewardEntry(Dictionary<string, object> gachaResult)
    {
        if (gachaResult == null || gachaResult.Count <= 0)
            return null;

        string itemID = Convert.ToString(gachaResult["item_id"]);
        int amount = Convert.ToInt32(gachaResult["amount"]);
        int dropLevel = Convert.ToInt32(gachaResult["drop_level"]);
        int balance = Convert.ToInt32(gachaResult["balance"]);
        PosterUsageType posterUsage = PosterUsageType.None;
        // poster_usage is optional and defaults to None. A present value is cast to the enum as an
        // integer with no range check, so 7 becomes (PosterUsageType)7 even if no such member
        // exists.
        if (gachaResult.ContainsKey("poster_usage"))
            posterUsage = (PosterUsageType)Convert.ToInt32(gachaResult["poster_usage"]);

		// Only ArgumentException raised inside this block is caught and turned into a null return.
		// Other exception types, including a missing converted_to key, propagate.
		try {
			RewardEntry entry = new RewardEntry(itemID, amount, 0, dropLevel, posterUsage, balance, false);
			// The converted item is read only when DevSkin_Active is true. In that case both
			// converted_to and converted_to_amount keys must exist.
			if (Singleton<UIManager>.Instance.DevSkin_Active && entry != null) {
				string convertedToString = Convert.ToString(gachaResult["converted_to"]);
				int convertedToAmount = Convert.ToInt32(gachaResult["converted_to_amount"]);
				
				// Convert.ToString maps a null value to an empty string, so a null or empty
				// converted_to leaves ConvertedToItem unset. A filled one gets drop level -1 and
				// zero balance.
				if (!string.IsNullOrEmpty( convertedToString )) {
					entry.ConvertedToItem = new RewardEntry( convertedToString, convertedToAmount, 0, -1, PosterUsageType.None, 0, false );
				}
			}
			
			return entry;
		}
		catch(ArgumentException) {
			//Just eat the error.
		}
		
		return null;
    }
	
    [CommMessageHandler(ICMPMessageType.UPGRADE_MOVE)]
    protected void ProcessWrestlerUpgradeMove(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);

            return;
        }
        // The payload names the wrestler by character_id and the ability by ability_id. Both go
        // through Convert.ToString, so a missing key throws rather than yielding null.
        Dictionary<string, object> dataDict = (Dictionary<string, object>)dataEnumerator.Current;
        string wrestlerId = Convert.ToString(dataDict["character_id"]);
        string abilityId = Convert.ToString(dataDict["ability_id"]);

        Dictionary<string, object> logData = new Dictionary<string, object>();
        logData["context"] = abilityId;

        // The level-up is applied locally by adding one to the cached ability level; no new level
        // is read from the response. A move at level 3 becomes level 4 in the save data.
        WrestlerItem cachedItem = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestler(wrestlerId);
        AbilityItem abilityItem = cachedItem.GetAbility(abilityId);
        abilityItem.AbilityLevel += 1;

        // Contains checks whether the upgraded wrestler is in the defensive showcase list. Only
        // then does UpdatePvPData(false) run, and wrestlers outside that list skip it.
        if (Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.DefensiveSS.Contains(cachedItem))
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.UpdatePvPData(false);
        }

        // The field is cleared first, so with no OnGoingTransaction it ends up null instead of
        // holding an earlier upgrade's ID.
        WPAnalyticsManager.lastAbilityUpgradeTransaction = null;
        if( OnGoingTransaction != null ) {
            WPAnalyticsManager.lastAbilityUpgradeTransaction = OnGoingTransaction.mTransactionID;
        }
    }
	
	[CommMessageHandler(ICMPMessageType.EVO_WRESTLER)]
    protected void ProcessEvoWrestler(ICMPMessageType message, List<object>.Enumerator dataEnumerator)	
	{
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);

            return;
        }

		// Everything up to the roster refresh sits in a try with an empty catch. An exception at
		// any step silently skips the remaining steps of this block, but the tracking calls after
		// the catch still run.
		try{
			
	        Dictionary<string, object> dataDict = (Dictionary<string, object>)dataEnumerator.Current;
		
			// The payload dictionary becomes a brand-new WrestlerItem. It replaces the owned
			// wrestler that shares its SSGroup ID, not one with the same item ID.
			WrestlerItem wrestler = new WrestlerItem(dataDict, true);
			
			WrestlerItem wrestlerToReplace = null;
			if( wrestler != null ) {
				// Find returns the first wrestler whose SSGroup ID matches. With no match the new
				// wrestler is simply added: no removal, no promote presentation and no showcase
				// change.
				wrestlerToReplace = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Find(m => m.Form.SSGroup.ID == wrestler.Form.SSGroup.ID);
				if(wrestlerToReplace != null ) {
					Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Remove(wrestlerToReplace);
					// wrestlerToReplace is kept after removal from Wrestlers because it is needed
					// later to find its DefensiveSS slot.
					Singleton<EvoSequenceController>.Instance.QueuePromotePresentation( wrestlerToReplace );
				}
			}
			
			Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Add(wrestler);
			Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.OverwritePlayerWrestlers( wrestler );
	
	
			string transactionIDForPromote = string.Empty;
			if (OnGoingTransaction != null) {
				transactionIDForPromote = OnGoingTransaction.mTransactionID;
			}

			// The pre-promotion character data is looked up from the same payload dictionary, and
			// tracking happens only when a match is returned.
			WrestlerItem characterBeforePromote = WPAnalyticsManager.Instance.GetCharacterDataByDict(dataDict);
			if(characterBeforePromote != null) {
				WPAnalyticsManager.Instance.TrackCharacterPromote(characterBeforePromote, transactionIDForPromote);
			}
			
			if(onWrestlerUnlocked != null) {
				onWrestlerUnlocked(wrestler);
			}
			
			if( wrestlerToReplace != null ) {
				// IndexOf searches DefensiveSS for the old instance, and -1 means it was not on
				// defense. If the old wrestler sat in slot 2, the new one is placed in slot 2 and
				// UpdatePvPData(true) runs.
				int showcaseIndex =Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.DefensiveSS.IndexOf(wrestlerToReplace);
				if( showcaseIndex >= 0 ) {
					Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.SetDefensiveSS( wrestler, showcaseIndex);		
					Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.UpdatePvPData(true);
				}
			}			
			
			// The faction roster is refreshed only when one is currently loaded.
			if (Singleton<FactionFeudManager>.Instance.curPlayerRoster != null)
			{
				Singleton<FactionFeudManager>.Instance.curPlayerRoster.RefreshPlayerWrestlers();
			}
			//end try block
		} catch {
		}
		// These two tracking calls come after the catch, so they run whether or not the promotion
		// steps above completed.
		WPAnalyticsManager.Instance.TrackLeanPlumTotalTalent(false);
		WPAnalyticsManager.Instance.TrackLeanPlumCharacterCount(true);
		
	}

    [CommMessageHandler(ICMPMessageType.GET_PVE_PROGRESS)]
    protected void ProcessGetPVEProgress(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
			
            return;
        }

        // The payload must be a dictionary. It is passed whole to the PVE progression data for
        // deserialization.
        Dictionary<string, object> responseObj = (Dictionary<string, object>)dataEnumerator.Current;
        Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.DeserializePVEProgress(responseObj);
    }

    [CommMessageHandler(ICMPMessageType.GET_MAP_TEMPLATE)]
    protected void ProcessGetMapTemplate(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        // Only the error check runs for this message, and the payload is not read.
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);

            return;
        }
    }

    [CommMessageHandler(ICMPMessageType.RESET_USER)]
    protected void ProcessResetUser(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        // Only the error check runs for this message, and the payload is not read.
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }
    }

    [CommMessageHandler(ICMPMessageType.GET_ALL_CURRENCY)]
    protected void ProcessGetAllCurrency(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }

        // The payload is JSON text mapping currency names to amounts. It is parsed with MiniJSON,
        // and each amount converts to int and then implicitly to ObscuredInt on Add.
        string currencyDictString = Convert.ToString(dataEnumerator.Current);
        Dictionary<string, object> currencyDict = (Dictionary<string, object>)MiniJSON.Json.Deserialize(currencyDictString);
        Dictionary<string, ObscuredInt> currencyInventoryList = new Dictionary<string, ObscuredInt>();
        foreach (string key in currencyDict.Keys)
        {
            int value = Convert.ToInt32(currencyDict[key]);
            currencyInventoryList.Add(key, value);
        }
        // The new dictionary is fully built before being assigned under currencyLock. Code that
        // takes the same lock never sees a half-filled inventory. Currencies missing from the
        // response disappear, since the whole dictionary is replaced.
        lock (currencyLock) {
            Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.CurrencyInventory = currencyInventoryList;
        }
    }

    [CommMessageHandler(ICMPMessageType.GET_CURRENCY)]
    protected void ProcessGetCurrency(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }

        List<object> resultList = (List<object>)dataEnumerator.Current;

        // The payload is a flat list of alternating name and value. The condition i + 1 < Count
        // stops before an unpaired tail, so a five-element list yields the pairs (0,1) and (2,3)
        // and ignores element 4.
        for (int i = 0; i + 1 < resultList.Count; i += 2)
        {
            string currency = Convert.ToString(resultList[i]);
            int value = Convert.ToInt32(resultList[i + 1]);
            SetCurrency(currency, value);
        }
    }

    [CommMessageHandler(ICMPMessageType.GET_CURRENCY_REGEN_TIMERS)]
    protected void ProcessGetAllCurrencyRegenTimers(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }

        // Although registered for GET_CURRENCY_REGEN_TIMERS, this handler reads the same
        // name/value pair list as the currency handlers and feeds each pair to SetCurrency.
        List<object> resultList = (List<object>)dataEnumerator.Current;

        for (int i = 0; i + 1 < resultList.Count; i += 2)
        {
            string currency = Convert.ToString(resultList[i]);
            int value = Convert.ToInt32(resultList[i + 1]);
            SetCurrency(currency, value);
        }
    }

    [CommMessageHandler(ICMPMessageType.GET_ALL_CURRENCY_REGEN_TIMERS)]
    protected void ProcessGetCurrencyRegenTimers(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }

        // Registered for GET_ALL_CURRENCY_REGEN_TIMERS, this handler expects a dictionary from
        // currency type to timer value. Each value is stored as uint, overwriting or adding the
        // entry, and Convert.ToUInt32 throws OverflowException on a negative value.
        Dictionary<string, object> regenDict = (Dictionary<string, object>)dataEnumerator.Current;
        foreach (string currencyType in regenDict.Keys)
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.RegenerationCurrencyTimers[currencyType] = Convert.ToUInt32(regenDict[currencyType]);
            switch (currencyType)
            {
                // Only HealthPack gets extra handling: the timer just stored is read back and
                // passed to UpdateHealthPackUpdatedTime. Other types are only recorded.
                case "HealthPack":
                    Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.UpdateHealthPackUpdatedTime(Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.RegenerationCurrencyTimers[currencyType]);
                    break; 
            }
        }
    }

	[CommMessageHandler(ICMPMessageType.PURCHASE_ITEM)]
	protected void ProcessPurchaseItem(ICMPMessageType message, List<object>.Enumerator dataEnumerator) {
      // Getting the response object is the first thing we should do
      ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
      // Only the error check runs for this message, and the payload is not read.
      if (commResponse.errorCode < 0)
      {
          LogErrorToConsole(commResponse, message);
          return;
      }
	}

    [CommMessageHandler(ICMPMessageType.SET_CURRENCY)]
    protected void ProcessSetCurrency(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }

        // Uses the same pair walk as the other currency handlers. Each name/value pair goes to
        // SetCurrency.
        List<object> resultList = (List<object>)dataEnumerator.Current;

        for (int i = 0; i + 1 < resultList.Count; i += 2)
        {
            string currency = Convert.ToString(resultList[i]);
            int value = Convert.ToInt32(resultList[i + 1]);
            SetCurrency(currency, value);
        }
    }

    [CommMessageHandler(ICMPMessageType.CONVERT_CURRENCY)]
    protected void ProcessConvertCurrency(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }

        // The first element must be a list, or the cast throws before the optional elements are
        // reached. Its contents are not read afterwards.
        List<object> dataList = (List<object>)dataEnumerator.Current;

        string currencyConverted = string.Empty;
        // The second element is a store key. Convert.ToString turns a null there into an empty
        // string, which skips the analytics step below.
        if (dataEnumerator.MoveNext())
        {
            currencyConverted = Convert.ToString(dataEnumerator.Current);
        }

        string advertId = string.Empty;
        if (dataEnumerator.MoveNext()) {
            // The third element uses a hard string cast, so a non-string value throws
            // InvalidCastException, unlike the Convert.ToString used for the store key.
            advertId = (string)dataEnumerator.Current;
        }

        // A completion proposal is tracked only when the key is non-empty and known to
        // StoreDataManager, and GetData returns a record.
        if (!string.IsNullOrEmpty(currencyConverted) && 
            !string.IsNullOrEmpty(currencyConverted) &&
            DataManager<StoreDataManager, StoreData>.Instance.ContainsKey(currencyConverted)) {

            StoreData sData = DataManager<StoreDataManager, StoreData>.Instance.GetData(currencyConverted, true);
            if(sData != null) {
                WPAnalyticsManager.Instance.TrackProposal_Gold(sData, null, WPAnalyticsManager.ProposalActionType.complete, -1, sData.UpsellText, sData.Description, null, advertId);
            }
        }
    }

    [CommMessageHandler(ICMPMessageType.ADD_CURRENCY)]
    protected void ProcessAddCurrency(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }

        List<object> resultList = (List<object>)dataEnumerator.Current;
        
        // An add response is consumed exactly like a set response: each name/value pair goes to
        // SetCurrency.
        for (int i = 0; i + 1 < resultList.Count; i += 2)
        {
            string currency = Convert.ToString(resultList[i]);
            int value = Convert.ToInt32(resultList[i + 1]);
            SetCurrency(currency, value);
        }   
    }

    [CommMessageHandler(ICMPMessageType.ADD_XP_RANK_EVENT)]
    protected void ProccessAddXPRankEvent(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }
		
        // The list needs at least three elements because index 2 is cast to a list; with fewer,
        // ArgumentOutOfRangeException is thrown.
        List<object> dataList = (List<object>)dataEnumerator.Current;
		List<object> eventList = (List<object>)dataList[2];
        // An optional fourth element is an XP amount, and only a positive one triggers the
        // level-up check. With exactly three elements, the bottom menu's unlock status is
        // refreshed, but only while in the front end. A fourth element of 0 causes neither action.
        if (dataList.Count > 3)
        {
            int amount = Convert.ToInt32(dataList[3]);
            if (amount > 0)
            {
                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CheckForLevelUpFromXp(amount, true);
            }
        }
        else if (LORNETIASingleton<SceneFlowManager>.Instance.InFrontEnd())
        {
            Singleton<BottomMenuController>.Instance.RefreshMenuUnlockStatus();
        }
    }

    [CommMessageHandler(ICMPMessageType.GET_XP)]
    protected void ProcessGetXP(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }

        // The value is written straight into RankXP, without the level-up check the other XP
        // handlers run.
        int xp = Convert.ToInt32(dataEnumerator.Current);
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXP = xp;
    }

    [CommMessageHandler(ICMPMessageType.SET_XP)]
    protected void ProcessSetXP(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }

        int amount = 0;
        // The amount comes from the element after Current, which is never read itself. With no
        // next element the amount stays 0, and CheckForLevelUpFromXp(0, true) is still called.
        if (dataEnumerator.MoveNext())
        {
            amount = Convert.ToInt32(dataEnumerator.Current);
        }
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CheckForLevelUpFromXp(amount, true);
    }

    [CommMessageHandler(ICMPMessageType.ADD_TO_XP)]
    protected void ProcessUpdateXP(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }

        // This value is passed on as the XP amount despite its name. Zero skips the call, while
        // negative values are still passed through.
        int level = Convert.ToInt32(dataEnumerator.Current);
        if (level != 0)
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CheckForLevelUpFromXp(level, true);
    }

    [CommMessageHandler(ICMPMessageType.ADD_TOKENS)]
    protected void ProcessAddTokens(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        // Only the error check runs for this message, and the payload is not read.
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }
    }


    [CommMessageHandler(ICMPMessageType.GET_ALL_TOKENS)]
    protected void ProcessGetAllTokens(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        // Only the error check runs for this message, and the payload is not read.
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }
    }

    [CommMessageHandler(ICMPMessageType.ADD_POSTERS)]
    protected void ProcessAddPosters(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }

        List<object> resultList = (List<object>)dataEnumerator.Current;
        
        // The payload is a flat card-ID and amount list walked in pairs. An unpaired final element
        // is ignored.
        for (int i = 0; i + 1 < resultList.Count; i += 2)
        {
            string cardId = Convert.ToString(resultList[i]);
            int amount = Convert.ToInt32(resultList[i + 1]);
            SetPoster(cardId, amount);
        }
    }

    [CommMessageHandler(ICMPMessageType.GET_POSTERS)]
    protected void ProcessGetPosters(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }

        List<object> resultList = (List<object>)dataEnumerator.Current;
        
        // Uses the same pair walk as ADD_POSTERS, with each card ID and amount going to SetPoster.
        for (int i = 0; i + 1 < resultList.Count; i += 2)
        {
            string cardId = Convert.ToString(resultList[i]);
            int amount = Convert.ToInt32(resultList[i + 1]);
            SetPoster(cardId, amount);
        }
    }

    [CommMessageHandler(ICMPMessageType.GET_ALL_POSTERS)]
    protected void ProcessGetAllPosters(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }
        
        // The payload is JSON text mapping card IDs to counts. Only cards named in it are passed
        // to SetPoster.
        string posterDictString = Convert.ToString(dataEnumerator.Current);
        Dictionary<string, object> posterDict = (Dictionary<string, object>)MiniJSON.Json.Deserialize(posterDictString);
        foreach (string key in posterDict.Keys)
        {
            int value = Convert.ToInt32(posterDict[key]);
            // Negative counts are clamped to zero before storing, so -3 becomes 0 and 5 stays 5.
            value = Math.Max(0, value);
            SetPoster(key, value);
        }
    }

    [CommMessageHandler(ICMPMessageType.GET_ALL_COLOR_TP)]
    protected void ProcessGetAllColorTP(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }

        Dictionary<string, object> responseObj = (Dictionary<string, object>)dataEnumerator.Current;
        foreach (string key in responseObj.Keys)
        {
        }
    }

    [CommMessageHandler(ICMPMessageType.GET_OFFERS)]
    protected void ProcessGetOffers(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
        }

        List<object> responseObj = (List<object>)dataEnumerator.Current;
		// The offer list is handed as is to the offers data manager.
		DataManager<OffersDataManager, OffersData>.Instance.SetOffers( responseObj );
    }

    [CommMessageHandler(ICMPMessageType.STORE_OFFER_STATE)]
    protected void ProcessStoreOffersState(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            // Only the error check runs for this message, and the payload is not read.
            LogErrorToConsole(commResponse, message);
            return;
        }
    }

    [CommMessageHandler(ICMPMessageType.RESET_OFFER_STATE)]
    protected void ProcessResetOffersState(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            // Only the error check runs for this message, and the payload is not read.
            LogErrorToConsole(commResponse, message);
            return;
        }
    }

	[CommMessageHandler(ICMPMessageType.GET_DAILY_REWARDS)]
	protected void ProcessGetDailyRewards(ICMPMessageType message, List<object>.Enumerator dataEnumerator) {
        // Getting the response object is the first thing we should do
        ICMessageResponse commResponse = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (commResponse.errorCode < 0)
        {
            LogErrorToConsole(commResponse, message);
            return;
		}

		List<object> responseObj = (List<object>)dataEnumerator.Current;
		// The first element is the notification count. It is removed from the payload list in
		// place, so the loop sees only rewards, and an empty list throws
		// ArgumentOutOfRangeException here.
		int numNotifs = Convert.ToInt32(responseObj[0]);
		responseObj.RemoveAt(0);
		foreach (object rewardObj in responseObj) {
			string rewardStr = Convert.ToString(rewardObj);
			// Each reward is either "id" or "id:qty", with the quantity defaulting to 1. For
			// ["2","itemA:50","itemB"], this creates notices ("itemA:50", 50) and ("itemB", 1),
			// each with count 2. The full string, colon part included, is passed on, and a
			// non-numeric quantity throws FormatException.
			string[] rewardPieces = rewardStr.Split(':');
			int rewardQty = 1;
			if (rewardPieces.Length > 1)
				rewardQty = Convert.ToInt32(rewardPieces[1]);
			DailyRewardNoticeNode.CreateDailyRewardNotice(numNotifs, rewardStr, rewardQty);
		}
	}
}
