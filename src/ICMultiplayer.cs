/*
 * Handles server replies for the multiplayer client: each method marked with CommMessageHandler
 * serves one or more message types, reads that message's stored response with GetMessageResponse
 * and stops on a negative error code, sometimes after logging or showing a popup. On success it
 * reads the payload from the passed enumerator, whose Current is used before any MoveNext, so the
 * caller must pass it already on the first payload item. Parsed results go into shared singletons
 * such as PVPHubController, PlayerInfoScript save data, RewardManager.mQuestRewards and the
 * post-match controllers, chosen by UIManager.Instance.DevR16_Active. Match-ending paths
 * unsubscribe from the per-player PubNub match channel that MatchChannelSubscribe opened.
 * ParsePVERewards replaces RewardManager.mQuestRewards on every call, so the simulation handlers
 * copy XP and loot out of it after each call to build their totals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;
using MisaFen;
using UnityEngine;

using MiniJSON;

public partial class ICMultiplayer : Singleton<ICMultiplayer>
{
	#region Player
	
	/// <summary>
	/// Passes the first payload item, as text, to the tutorial; when no TutorialController instance
	/// exists the reply is dropped.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.UNIQUE_PLAYERNAME_CHECK)]
	protected void ProcessNameCheck(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		if (TutorialController.Instance != null) {
			string name = dataEnumerator.Current.ToString();
			TutorialController.Instance.ProcessUniqueName(message, name);
		}
	}

	[CommMessageHandler(ICMPMessageType.GET_TOURNAMENTS)]
    protected void ProcessGetTournaments(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse err = Singleton<ICMultiplayer>.Instance.GetMessageResponse(ICMPMessageType.GET_TOURNAMENTS);
        // On error the cached tournament is cleared, but PVPHubPanel.UpdateNewTournamentBubble is
        // only called on the success path below.
        if (err.errorCode < 0)
        {
			LogErrorToConsole(err, message);
			lastActiveTournamentEntry = null;
            return;
        }
        List<object> Dataresult = dataEnumerator.Current as List<object>;
        // Only the first tournament in the reply is kept; an empty list clears the cached entry.
        if (Dataresult.Count > 0)
        {
            lastActiveTournamentEntry = new PVPTournamentEntry(Dataresult[0] as Dictionary<string,object>, false);
        }
        else
        {
            lastActiveTournamentEntry = null;
        }
        // The bubble gets the kept entry's SeasonID, or null when there is no entry.
        PVPHubPanel.UpdateNewTournamentBubble(lastActiveTournamentEntry != null ? lastActiveTournamentEntry.SeasonID : null);
    }
	
	/// <summary>
	/// Reads a flat list of alternating ID and level values: ["a", 3, "b", 5] yields two items, {a,
	/// 3} and {b, 5}. The array is sized Count / 2, so the list is expected to hold whole pairs.
	/// </summary>
	public WPOpponentItemInfo[] ReadOpponentItemsList(List<object> itemsData)
	{
		IEnumerator<object> enumerator = itemsData.GetEnumerator();
		WPOpponentItemInfo[] items = new WPOpponentItemInfo[itemsData.Count / 2];
		int index = 0;
		while (enumerator.MoveNext())
		{
			WPOpponentItemInfo item = new WPOpponentItemInfo();
			item.ID = Convert.ToString(enumerator.Current);
			// The result of this MoveNext is not checked; the pair layout guarantees a level
			// follows each ID.
			enumerator.MoveNext();
			item.level = Convert.ToInt32(enumerator.Current);
			items[index] = item;
			index++;
		}
		return items;
	}
	
	[CommMessageHandler(ICMPMessageType.GET_BATTLE_LOG)]
	protected void ProcessGetBattleLog(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		// Unlike most handlers here, an error returns without logging.
		ICMessageResponse err = Singleton<ICMultiplayer>.Instance.GetMessageResponse(ICMPMessageType.GET_BATTLE_LOG);
		if (err.errorCode < 0)
		{
			return;
		}
		WPBattleLog battleLog = new WPBattleLog();
		// Each entry in the list is its own JSON string and is deserialized separately below.
		List<object> entries = (List<object>)dataEnumerator.Current;
		foreach (object entryJson in entries)
		{
			WPBattleLogEntry entry = new WPBattleLogEntry();
			Dictionary<string, object> entryData = (Dictionary<string, object>)Json.Deserialize(Convert.ToString(entryJson));
			entry.win = Convert.ToBoolean(entryData["win"]);
			// The timestamp is parsed in the invariant culture and then tagged as UTC without
			// conversion.
			entry.battleTime = DateTime.SpecifyKind(DateTime.Parse(Convert.ToString(entryData["timestamp"]), CultureInfo.InvariantCulture), DateTimeKind.Utc);
			entry.revengeId = Convert.ToString(entryData["revenge_id"]);
			entry.rankpointdelta = Convert.ToInt32(entryData["elo_delta"]);
			entry.opponentrankpoint = Convert.ToInt32(entryData["opponent_elo"]);
			// When the reply has no "defender" key, the entry counts as a defence exactly when it
			// carries a non-empty revenge ID.
			entry.defender = ((!entryData.ContainsKey("defender")) ? (!string.IsNullOrEmpty(entry.revengeId)) : Convert.ToBoolean(entryData["defender"]));
			entry.elosnapshot = Convert.ToInt32(entryData["current_elo"]);
			// Optional keys fall back to an empty league name and zero talent.
			if (entryData.ContainsKey("my_league_id"))
			{
				entry.currentLeagueName = Convert.ToString(entryData["my_league_id"]);
			}
			else
			{
				entry.currentLeagueName = string.Empty;
			}
			if (entryData.ContainsKey("total_player_talent"))
			{
				entry.totalplayertalent = Convert.ToInt32(entryData["total_player_talent"]);
			}
			else
			{
				entry.totalplayertalent = 0;
			}
			// "wrestlers" may arrive as a string such as ["a","b"] with brackets and quotes:
			// stripping those and splitting on commas yields {"a", "b"}. If it is a list instead,
			// the string cast throws InvalidCastException and the catch copies each element. A
			// string "[]" becomes one empty name, because splitting an empty string returns a
			// single element.
			if (entryData.ContainsKey("wrestlers"))
			{
				try
				{
					string wrestlersText = (string)entryData["wrestlers"];
					wrestlersText = wrestlersText.Replace("[", string.Empty);
					wrestlersText = wrestlersText.Replace("]", string.Empty);
					wrestlersText = wrestlersText.Replace("\"", string.Empty);
					entry.wrestlers = wrestlersText.Split(',');
				}
				catch (InvalidCastException)
				{
					List<object> wrestlerList = (List<object>)entryData["wrestlers"];
					List<string> wrestlerNames = new List<string>();
					foreach (object wrestler in wrestlerList)
					{
						wrestlerNames.Add((string)wrestler);
					}
					entry.wrestlers = wrestlerNames.ToArray();
				}
			}
			entry.opponent = new WPOpponentData();
			entry.opponent.playerName = Convert.ToString(entryData["opponent_name"]);
			entry.opponent.currentLeagueName = Convert.ToString(entryData["opponent_league_id"]);
			entry.opponent.talent = Convert.ToInt32(entryData["opponent_talent"]);
			entry.opponent.ID = Convert.ToString(entryData["opponent_id"]);
			// opponent_data is another JSON string, holding a list of wrestler dictionaries; its
			// count becomes numWrestlers.
			List<object> opponentWrestlers = (List<object>)Json.Deserialize(Convert.ToString(entryData["opponent_data"]));
			entry.opponent.numWrestlers = opponentWrestlers.Count;
			List<WPOpponentWrestlerData> wrestlerDataList = new List<WPOpponentWrestlerData>();
			foreach (object opponentWrestler in opponentWrestlers)
			{
				Dictionary<string, object> wrestlerDict = (Dictionary<string, object>)opponentWrestler;
				WPOpponentWrestlerData wrestlerData = new WPOpponentWrestlerData();
				wrestlerData.ID = Convert.ToString(wrestlerDict["ID"]);
				wrestlerData.level = Convert.ToInt32(wrestlerDict["level"]);
				List<WPOpponentItemInfo> cards = new List<WPOpponentItemInfo>();
				List<object> cardData = (List<object>)wrestlerDict["cards"];
				int index = 0;
				// Cards and badges use the same flat ID/level pair layout as
				// ReadOpponentItemsList, read by index; each pass of the loop takes two elements.
				while (index < cardData.Count)
				{
					WPOpponentItemInfo card = new WPOpponentItemInfo();
					card.ID = Convert.ToString(cardData[index++]);
					card.level = Convert.ToInt32(cardData[index++]);
					cards.Add(card);
				}
				wrestlerData.cards = cards.ToArray();
				List<WPOpponentItemInfo> badges = new List<WPOpponentItemInfo>();
				List<object> badgeData = (List<object>)wrestlerDict["badges"];
				index = 0;
				while (index < badgeData.Count)
				{
					WPOpponentItemInfo badge = new WPOpponentItemInfo();
					badge.ID = Convert.ToString(badgeData[index++]);
					badge.level = Convert.ToInt32(badgeData[index++]);
					badges.Add(badge);
				}
				wrestlerData.badges = badges.ToArray();
				wrestlerDataList.Add(wrestlerData);
			}
			entry.opponent.wrestlerData = wrestlerDataList.ToArray();
			battleLog.AddEntry(entry);
		}
		// Replaces the hub controller's battle log as a whole rather than merging entries.
		MisaFen.Singleton<PVPHubController>.Instance.BattleLog = battleLog;
	}
	#endregion

    # region PVP
    [CommMessageHandler(ICMPMessageType.JOIN_FIGHT_CARD)]
    protected void ProcessJoinFightCard(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse err = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (err.errorCode < 0)
        {
			LogErrorToConsole(err, message);
			return;
        }
        bool wrestlerChanged = false;
        var dataResult = dataEnumerator.Current as List<object>;
        // Payload layout: element 0 is the joined fight card ID, element 1 is a list of updated
        // wrestler objects.
        string currFightCardID = Convert.ToString(dataResult[0]);
        Singleton<FightCardManager>.Instance.FlagPendingFightCardJoined(currFightCardID);
        List<object> restList = (List<object>)dataResult[1];
        foreach (var restObj in restList)
        {
            if (Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ProcessUpdateWrestler((Dictionary<string, object>)restObj))   // update wp with new wrestler obj.
            {
                wrestlerChanged = true;
            }
        }

        // UpdatePvPData runs once, after all wrestlers are applied, and only when at least one
        // update reported a change.
        if (wrestlerChanged)
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.UpdatePvPData();
        }


    }

    [CommMessageHandler(ICMPMessageType.EXIT_FIGHT_CARD)]
    protected void ProcessExitFightCard(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse err = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (err.errorCode < 0)
        {
			LogErrorToConsole(err, message);
			return;
        }
        bool wrestlerChanged = false;
        var dataResult = dataEnumerator.Current as List<object>;
        // List<object>.Enumerator is a struct passed by value, so this MoveNext advances only the
        // handler's own copy, and the list has already been read.
        dataEnumerator.MoveNext();
        foreach (var restObj in dataResult)
        {
            if (Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ProcessUpdateWrestler((Dictionary<string, object>)restObj))   // update wp with new wrestler obj.
            {
                wrestlerChanged = true;
            }
        }

        if (wrestlerChanged)
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.UpdatePvPData();
        }
    }

    [CommMessageHandler(ICMPMessageType.REQUEST_OPPONENTS, ICMPMessageType.DEBUG_REQUEST_OPPONENTS)]
    protected void ProcessRequestOpponents(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // The debug variant shares this handler but its reply is ignored.
        if (message == ICMPMessageType.DEBUG_REQUEST_OPPONENTS)
        {
            return;
        }
        if (GetMessageResponse(message).errorCode < 0)
        {
            // Only error -1 shows the unavailable-opponent popup; other negative codes return
            // silently.
            switch (GetMessageResponse(message).errorCode)
            {
                case -1:
                    MisaFen.Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!OPPONENT_UNAVAILABLE_TITLE"), LORNETIALocalization.Get("!!OPPONENT_UNAVAILABLE_MESSAGE"));
                    break;
            }
            return;
        }
        Dictionary<string, object> reply = (Dictionary<string, object>)dataEnumerator.Current;
        List<object> opponents = TFUtils.LoadList<object>(reply, "opponents");
        // The list is reset before the payload is checked, so a missing or empty "opponents" list
        // leaves the hub with no opponents rather than the previous ones.
        MisaFen.Singleton<PVPHubController>.Instance.RequestedOpponents = new List<WPOpponentData>();
        if (opponents == null || opponents.Count <= 0)
        {
            return;
        }
        foreach (object opponentData in opponents)
        {
            WPOpponentData opponent = ParseOpponentData((Dictionary<string, object>)opponentData);
            // Opponents that ParseOpponentData returns as null are left out.
            if (opponent != null)
            {
                MisaFen.Singleton<PVPHubController>.Instance.RequestedOpponents.Add(opponent);
            }
        }
    }

    [CommMessageHandler(ICMPMessageType.MATCH_REVENGE)]
    protected void ProcessRequestRevenge(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse err = Singleton<ICMultiplayer>.Instance.GetMessageResponse(ICMPMessageType.MATCH_REVENGE);
        if (err.errorCode < 0)
        {
			LogErrorToConsole(err, message);
			// Match-start error handling receives the code with a null second argument.
			ProcessPVPMatchStartError(err.errorCode, null);
            return;
        }
        MisaFen.Singleton<PVPHubController>.Instance.RevengeOpponent = ParseOpponentData((Dictionary<string, object>)dataEnumerator.Current);
    }

    [CommMessageHandler(ICMPMessageType.MATCH_RESULT)]
    protected void ProcessMatchResult(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse err = Singleton<ICMultiplayer>.Instance.GetMessageResponse(ICMPMessageType.MATCH_RESULT);

        // Unsubscribing happens before the error check, so the match channel is left on both the
        // error and success paths.
        MatchChannelUnsubscribe();
        if (err.errorCode < 0)
        {
			LogErrorToConsole(err, message);

            // Only -2020 shows a popup. Closing it shows the post-match screen as a loss with no
            // reward, through whichever controller DevR16_Active selects.
            if (err.errorCode == -2020)
            {
                string errStr = string.Format(LORNETIALocalization.Get("!!SERVER_RESPONSE"), TranslateErrorCode(err.errorCode));
                Singleton<SimplePopupController>.Instance.ShowServerErrorMessage(LORNETIALocalization.Get("!!OPPONENT_UNAVAILABLE_TITLE"), errStr, err.errorCode.ToString(),
                () =>
                {
                    if (UIManager.Instance.DevR16_Active)
                    {
                        var postMatchController = MisaFen.Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController_r16>();
                        postMatchController.isVictory = false;
                        postMatchController.MatchResultReceived();
                    }
                    else
                    {
                        Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController>().ShowPostMatchScreen(false, null);
                    }
                }

                );
            }
            return;
        }

        var resultsObj = dataEnumerator.Current as Dictionary<string, object>;
        bool isVictory = Convert.ToBoolean(resultsObj["win"]);

        // The reward is stored in lastPVPBattleReward before either post-match controller reads
        // it.
        lastPVPBattleReward = ParseMatchResults(resultsObj);

        

        if (UIManager.Instance.DevR16_Active)
        {
            var postMatchController = MisaFen.Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController_r16>();

            postMatchController.isVictory = isVictory;
            postMatchController.pvpReward = lastPVPBattleReward;
            postMatchController.MatchResultReceived();
        }

        else
        {
            Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController>().ShowPostMatchScreen(isVictory, lastPVPBattleReward);
        }
    }

	[CommMessageHandler(ICMPMessageType.END_MATCH)]
	protected void ProcessEndMatch(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse err = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (err.errorCode < 0)
		{
			LogErrorToConsole(err, message);
			return;
		}
        
		// Payload order: match type string, victory flag, list of wrestler updates, then items
		// that depend on the match type.
		string matchType = Convert.ToString(dataEnumerator.Current);
		dataEnumerator.MoveNext();
		bool isVictory = Convert.ToBoolean(dataEnumerator.Current);
		dataEnumerator.MoveNext();
		bool wrestlerChanged = false;
		List<object> restList = (List<object>)dataEnumerator.Current;
		dataEnumerator.MoveNext();
		// Wrestler updates are applied for every match type, before the type-specific branches.
		IEnumerator<object> restEnumerator = restList.GetEnumerator();
		while (restEnumerator.MoveNext())
		{
			Dictionary<string, object> restObj = (Dictionary<string, object>)restEnumerator.Current;
			// update wp with new wrestler obj.
			if (MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ProcessUpdateWrestler(restObj))
			{
				wrestlerChanged = true;
			}
		}
		if (wrestlerChanged)
		{
			MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.UpdatePvPData();
		}
		if (matchType == "pvp")
		{
			MatchChannelUnsubscribe();
			// For "pvp" the next item is the results dictionary, parsed as in ProcessMatchResult.
			var resultsObj = dataEnumerator.Current as Dictionary<string, object>;
			lastPVPBattleReward = ParseMatchResults(resultsObj);

			if (UIManager.Instance.DevR16_Active)
			{
				var postMatchController = MisaFen.Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController_r16>();
				postMatchController.isVictory = isVictory;
				postMatchController.pvpReward = lastPVPBattleReward;
				postMatchController.MatchResultReceived();
			}
			else
			{
				Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController>().ShowPostMatchScreen(isVictory, lastPVPBattleReward);
			}
		}
		else if (matchType == "pve")
		{
			// For "pve" the next items are the reward list and a second dictionary. After that
			// come faction XP, then an optional base reward count and an optional cheat count.
			List<object> rewardsdata = (List<object>)dataEnumerator.Current;
			dataEnumerator.MoveNext();
			Dictionary<string, object> slimdata = (Dictionary<string, object>)dataEnumerator.Current;
			dataEnumerator.MoveNext();
			ParsePVERewards(rewardsdata);
			if (UIManager.HasInstance && UIManager.Instance.DevFactionV2_Active)
			{
				// The faction XP item is cast straight to long, the type MiniJSON uses for
				// integers; it is read only when DevFactionV2_Active. The MoveNext below steps
				// past it whether or not the flag is set.
				long earnedFactionXP = (long)dataEnumerator.Current;
				// Faction XP is stored only when the player has an alliance whose XPtoNext is
				// above zero.
				if (AllianceManager.HasInstance && AllianceManager.Instance.PlayerAlliance != null && AllianceManager.Instance.PlayerAlliance.XPtoNext > 0) {
					Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.EarnedFactionXP = (int)earnedFactionXP;
				}
			}
			// When the reply ends before this item, the base reward count stays 3.
			int baseRewardCount = 3;
			if (dataEnumerator.MoveNext())
			{
				baseRewardCount = Convert.ToInt32(dataEnumerator.Current);
			}
			// ParsePVERewards has already replaced mQuestRewards, so the count is set on the new
			// rewards object.
			RewardManager.mQuestRewards.BaseRewardsCount = baseRewardCount;
			if (dataEnumerator.MoveNext())
			{
				Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.cheatCount = Convert.ToInt32(dataEnumerator.Current);
			}
			
			if (UIManager.Instance.DevR16_Active)
			{
				var postMatchController = MisaFen.Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController_r16>();
				postMatchController.isVictory = isVictory;
				postMatchController.pvpReward = null;
				postMatchController.MatchResultReceived();
			}
			else
			{
				Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController>().ShowPostMatchScreen(isVictory, null);
			}
		}
		else if (matchType == "ff")
		{
			// For "ff" the save is written first, then the first entry of the wrestler update list
			// is also read as a result dictionary.
			MisaFen.Singleton<PlayerInfoScript>.Instance.SaveWP(null);
			if (restList[0] != null)
			{
				var resultsdata = (Dictionary<string, object>)restList[0];
				if (resultsdata != null)
				{
					if (resultsdata.ContainsKey("CurrentHP"))
					{
						// LoadInt falls back to the local player's current HP, so a missing or
						// unreadable value leaves HP unchanged.
						int playerHPFromServer = resultsdata.LoadInt("CurrentHP", (int)Singleton<WPGame>.Instance.Players[0].HP);
						if (UIManager.Instance.DevR16_Active)
						{
							var overlay = MisaFen.Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController_r16>();
							// The delta is taken before local HP is overwritten: server HP 80
							// against local HP 100 gives -20.
							overlay.factionFeudPlayerHPDelta = playerHPFromServer - (int)Singleton<WPGame>.Instance.Players[0].HP;
						}
						Singleton<WPGame>.Instance.Players[0].HP = (ObscuredInt)playerHPFromServer;
					}
				}
			}
			// After the wrestler list come the war score, its breakdown dictionary and an optional
			// cheat count.
			int warScore = Convert.ToInt32(dataEnumerator.Current);
			dataEnumerator.MoveNext();
			var scoreBreakdown = (Dictionary<string, object>)dataEnumerator.Current;
			if (dataEnumerator.MoveNext())
			{
				MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.cheatCount = Convert.ToInt32(dataEnumerator.Current);
			}

			if (UIManager.Instance.DevR16_Active)
			{
				var postMatchController = MisaFen.Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController_r16>();
				postMatchController.isVictory = isVictory;
				postMatchController.matchWarScore = warScore;
				postMatchController.scoreBreakdown = scoreBreakdown;
				postMatchController.pvpReward = null;
				postMatchController.MatchResultReceived();
			}
			else
			{	var overlay = Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController>();
				overlay.SetFFWarScore(warScore, scoreBreakdown);
				overlay.ShowPostMatchScreen(isVictory, null);
			}
		}
	}

    [CommMessageHandler(ICMPMessageType.SIMULATE_MATCH)]
    protected void ProcessSimulateMatch(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse err = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);

        if (err.errorCode < 0)
        {
			LogErrorToConsole(err, message);
			ProcessServerError(err.errorCode, null);
            return;
        }

        // Payload: slot name, a list of simulated runs each shaped [reward list, base reward
        // count], a dictionary, then faction XP.
        string slotname = (string)dataEnumerator.Current;
        dataEnumerator.MoveNext();

        int totalBaseRewardCount = 0;
		int totalGainedXP = 0;

		List<RewardEntry> combinedRewards = new List<RewardEntry>();

        List<object> rList = (List<object>)dataEnumerator.Current;
        foreach (List<object> wList in rList)
        {
            List<object> postMatchData = (List<object>)wList[0];

            int baseRewardCount = Convert.ToInt32(wList[1]);
            // Each call replaces mQuestRewards, so the run's XP and loot are copied out at once.
            // Two runs giving 10 and 15 XP leave totalGainedXP at 25.
            ParsePVERewards(postMatchData);
			totalGainedXP += RewardManager.mQuestRewards.XP;
			foreach (var reward in RewardManager.mQuestRewards.ItemLooted)
			{
				combinedRewards.Add(reward);
			}
            totalBaseRewardCount += baseRewardCount;
            WPAnalyticsManager.Instance.UpdateSimBattleResult(RewardManager.mQuestRewards.GetLootBoxRewardsOnly());
        }
        // Steps from the run list to the dictionary that follows it; the faction XP after that is
        // stored under the same alliance condition as in ProcessEndMatch.
        dataEnumerator.MoveNext();
        Dictionary<string, object> restObj = (Dictionary<string, object>)dataEnumerator.Current;
        dataEnumerator.MoveNext();
        long earnedFactionXP = (long)dataEnumerator.Current;
        if (AllianceManager.HasInstance && AllianceManager.Instance.PlayerAlliance != null && AllianceManager.Instance.PlayerAlliance.XPtoNext > 0) {
            Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.EarnedFactionXP = (int)earnedFactionXP;
        }
        dataEnumerator.MoveNext();

        if (onProcessSimBattleUpdate != null)
        {
            // Only when a listener is set does the last run's mQuestRewards get the combined base
            // count and loot. Its guaranteed reward stays the last run's only.
            RewardManager.mQuestRewards.BaseRewardsCount = totalBaseRewardCount;
			RewardManager.mQuestRewards.ItemLooted = combinedRewards;
			if (totalGainedXP > 0)
			{
				// Summed XP is added to the loot as a reward entry named "PlayerRankXP".
				RewardEntry playerXp = new RewardEntry("PlayerRankXP", totalGainedXP, 0, -1, PosterUsageType.None);
				RewardManager.mQuestRewards.ItemLooted.Add(playerXp);
			}

			// The listener gets the guaranteed reward first, then the loot, XP entry included. It
			// is not called when both are empty.
			List<RewardEntry> allRewards = new List<RewardEntry>();
			if (RewardManager.mQuestRewards.GuaranteedRewardEntry != null)
			{
				allRewards.Add(RewardManager.mQuestRewards.GuaranteedRewardEntry);
			}
			if (RewardManager.mQuestRewards.ItemLooted.Count > 0)
			{
				allRewards.AddRange(RewardManager.mQuestRewards.ItemLooted);
			}
			if (allRewards.Count > 0)
			{
				onProcessSimBattleUpdate(allRewards);
			}
		}

        // The simulation is tracked whether or not a listener is set.
        WPAnalyticsManager.Instance.TrackSimBattle(slotname);
    }

    [CommMessageHandler(ICMPMessageType.SIMULATE_FIGHT_CARD)]
    protected void ProcessSimulateFightCard(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse err = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);

        if (err.errorCode < 0)
        {
			LogErrorToConsole(err, message);
			ProcessServerError(err.errorCode, null);
            return;
        }

        // Payload: slot name, then one item per fight, each shaped [run list, dictionary, faction
        // XP]; the loop below reads until the enumerator ends.
        string slotname = (string)dataEnumerator.Current;

        var XPTotal = 0;
		var combinedRewards = new List<RewardEntry>();
		var guaranteedRewards = new List<RewardEntry>();

        while (dataEnumerator.MoveNext())
        {
            var Dataresult = dataEnumerator.Current as List<object>;
            var dataEnumer2 = Dataresult.GetEnumerator();

            dataEnumer2.MoveNext();

            List<object> rList = (List<object>)dataEnumer2.Current;
            foreach (List<object> wList in rList)
            {
                List<object> postMatchData = (List<object>) wList[0];

                int baseRewardCount = Convert.ToInt32(wList[1]);		// NOT USED... just the count.
                ParsePVERewards(postMatchData);
                XPTotal += RewardManager.mQuestRewards.XP;
				foreach (var reward in RewardManager.mQuestRewards.ItemLooted)
				{
					combinedRewards.Add(reward);
				}
				// Unlike ProcessSimulateMatch, each run's guaranteed reward is collected, and
				// mQuestRewards is not overwritten with the totals.
				if (RewardManager.mQuestRewards.GuaranteedRewardEntry != null)
				{
					guaranteedRewards.Add(RewardManager.mQuestRewards.GuaranteedRewardEntry);
				}

				WPAnalyticsManager.Instance.UpdateSimBattleResult(RewardManager.mQuestRewards.GetLootBoxRewardsOnly());
            }
            dataEnumer2.MoveNext();
            Dictionary<string, object> restObj = (Dictionary<string, object>)dataEnumer2.Current;
            dataEnumer2.MoveNext();
            // Faction XP is read for every fight, and each one that meets the alliance condition
            // overwrites the stored value, so the last such fight's value remains.
            long earnedFactionXP = (long)dataEnumer2.Current;
            if (AllianceManager.HasInstance && AllianceManager.Instance.PlayerAlliance != null && AllianceManager.Instance.PlayerAlliance.XPtoNext > 0) {
                Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.EarnedFactionXP = (int)earnedFactionXP;
            }

        }

        if (onProcessSimBattleUpdate != null)
        {
            var rewards = new List<RewardEntry>();
            // Rewards are ordered guaranteed first, then loot, then the summed XP entry.
            rewards.AddRange(guaranteedRewards);
            rewards.AddRange(combinedRewards);
        
            if (XPTotal > 0)
            {
                // add bonus player XP, if any.
                RewardEntry playerXp = new RewardEntry("PlayerRankXP", XPTotal, 0, -1, PosterUsageType.None);
                rewards.Add(playerXp);
            }

            if (rewards.Count > 0)
            {
                onProcessSimBattleUpdate(rewards);
            }
        }

        WPAnalyticsManager.Instance.TrackSimBattle(slotname);
    }

    [CommMessageHandler(ICMPMessageType.RESURRECT)]
    protected void ProcessRescurrect(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Only errors are handled; a successful reply changes nothing here.
        ICMessageResponse err = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (err.errorCode < 0)
        {
			LogErrorToConsole(err, message);
			return;
        }
    }

    [CommMessageHandler(ICMPMessageType.MATCH_CANCEL)]
    protected void ProcessMatchCancel(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse err = Singleton<ICMultiplayer>.Instance.GetMessageResponse(ICMPMessageType.MATCH_CANCEL);
        if (err.errorCode < 0)
        {
			LogErrorToConsole(err, message);
			return;
        }
        // Unlike ProcessMatchResult, the channel is left only on success, and the parsed reward is
        // stored without showing any screen.
        MatchChannelUnsubscribe();

        var resultsObj = dataEnumerator.Current as Dictionary<string, object>;
        lastPVPBattleReward = ParseMatchResults(resultsObj);
    }
    #endregion

    #region PubNub Match making
	private void MatchChannelSubscribe()
    {
        // The channel name is matchChannelPrefix followed by the player's ID;
        // MatchChannelUnsubscribe builds the same name to undo this.
        string channelName = matchChannelPrefix + MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID;
        PubNubManager.Instance.InitPubNub(); //Initialize these managers if not already
        // The callback returns false for every message and does nothing else with it.
        PubNubManager.Instance.Subscribe(channelName, (msg, dateTime) =>
        {
            return false;
        });
    }
    
    private void MatchChannelUnsubscribe()
    {
        string channelName = matchChannelPrefix + MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID;
        PubNubManager.Instance.Unsubscribe(channelName);
    }
    #endregion

    /// <summary>
    /// Expects a list shaped [reward JSON strings..., XP total, guaranteed reward] and removes its
    /// last two items, so the caller's list is changed. Each call builds a fresh QuestRewards and
    /// installs it as RewardManager.mQuestRewards.
    /// </summary>
    private void ParsePVERewards(List<object> resultsList)
    {
		List<string> rewardInfo = new List<string>();

        RewardManager.QuestRewards questRewardResults = new RewardManager.QuestRewards();
        RewardManager.mQuestRewards = questRewardResults;

		List<RewardEntry> lootedItems = new List<RewardEntry>();

		if (resultsList.Count > 0)
		{
			// The final entry is the guaranteed reward. It may be a gacha
			// result in JSON or a plain "name:amount" string, so when the
			// JSON cannot be read the string is split by hand.
			// The XP total comes right before it.
			string finalItem = resultsList[resultsList.Count-1] as string;
			// The last item is removed even when it is not a string; the as-cast then yields null
			// and no guaranteed reward is set.
			resultsList.RemoveAt(resultsList.Count - 1); // remove last item
			if (!string.IsNullOrEmpty(finalItem))
			{
				RewardEntry newGuaranteedRewardEntry = null;
				try
				{
					// can we parse it?
					Dictionary<string, object> item = (Dictionary<string, object>)Json.Deserialize(finalItem);
					newGuaranteedRewardEntry = GachaResultToRewardEntry(item);
				}
				catch (Exception)
				{
					// nope, time to brute force it
					string[] finalItemParts = finalItem.Split(':');
					// Fallback example: "Gold:50" gives name "Gold" and amount 50. "Gold" alone
					// gives amount 1, and an amount that fails to convert also stays 1.
					string itemName = finalItemParts[0].Trim();
					if (!string.IsNullOrEmpty(itemName))
					{
						int amount = 1;
						if (finalItemParts.Length > 1)
						{
							try
							{
								amount = Convert.ToInt32(finalItemParts[1]);
							}
							catch (Exception)
							{
							}
						}
						try
						{
							// If the RewardEntry constructor throws ArgumentException, no
							// guaranteed reward is set.
							newGuaranteedRewardEntry = new RewardEntry(itemName, amount);
						}
						catch (ArgumentException)
						{
						}
					}
				}

				if (newGuaranteedRewardEntry != null)
				{
					questRewardResults.GuaranteedRewardEntry = newGuaranteedRewardEntry;
					if (newGuaranteedRewardEntry.ItemRewarded != null)
					{
						rewardInfo.Add("Item " + (rewardInfo.Count + 1) + ":" + 
							newGuaranteedRewardEntry.ItemRewarded.GetItemID() + 
							"(" + newGuaranteedRewardEntry.Amount + "),");
					}
				}
			}
		}

		int totalXP = 0;
		// read off the normal rewards
		if (resultsList.Count > 0)
		{
			// After the guaranteed item is removed, the new last item is the XP total. It is
			// removed too, so only reward JSON strings remain for the loop.
			totalXP = Convert.ToInt32(resultsList[resultsList.Count-1]);
			resultsList.RemoveAt(resultsList.Count-1);
		}
        foreach (object rData in resultsList)
        {
			// Each remaining item is deserialized from its string form and converted the same way
			// as the guaranteed reward.
			Dictionary<string, object> item = (Dictionary<string, object>)Json.Deserialize(Convert.ToString(rData));

			RewardEntry reward = GachaResultToRewardEntry(item);
			if (reward == null)
			{
				// skip this, failed to add item.
				continue;
			}

			lootedItems.Add(reward);
			if (reward.ItemRewarded != null)
			{
				rewardInfo.Add("Item " + (rewardInfo.Count + 1) + ":" + reward.ItemRewarded.GetItemID() + 
					"(" + reward.Amount + "),");
			}
		}

		questRewardResults.XP = totalXP;
		questRewardResults.ItemLooted = lootedItems;

        // This sets again the object already installed above, now holding the XP total and the
        // looted items.
        RewardManager.mQuestRewards = questRewardResults;
    }
}
