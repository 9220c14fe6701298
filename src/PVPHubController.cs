/*
 * Runs the PVP hub's menu actions as a singleton, chiefly the chain of server calls that leads
 * into the hub screen. Entering PVP reads the cached active tournament, first fetching tournaments
 * if none is cached, then fetches PVP data. It either joins the tournament directly or first sends
 * a name and defensive pair through SetPVPData. After joining it fetches PVP data again, then the
 * battle log, and only then queues the hub screen. Each step's callback starts the next, and a
 * failure shows a popup and ends the chain. Deep-link choices are kept in fields until the
 * callback that pushes their screen reads them.
 */
using static MisaFen.TFUtils;
using Multiplayer;
using MisaFen;
using System.Collections.Generic;
using System.Globalization;
using System;
using UnityEngine;
using Ionic.Zlib;
using System.Linq;
using System.Collections;

public class PVPHubController : MisaFen.Singleton<PVPHubController>
{
	/// <summary>
	/// Refreshed from ICMultiplayer.lastActiveTournamentEntry on each entry attempt; when it is
	/// null, entry stops at a popup.
	/// </summary>
	public PVPTournamentEntry ActiveTournament;
	public WPOpponentData SelectedOpponent;
	public WPBattleLog BattleLog {get; set; }
	public List<WPOpponentData> RequestedOpponents;
	public WPOpponentData RevengeOpponent;

	/// <summary>
	/// Stored when the rivalries button is clicked and read only when the battle-log response
	/// arrives, so the hub screen receives whatever value the field holds at that moment.
	/// </summary>
	MenuType deepLinkJumpLocation;

	/// <summary>
	/// These flags carry each screen's deep-link choice to the point where the screen is pushed;
	/// for fame and leaderboard rewards that happens after an asynchronous PVP data fetch.
	/// </summary>
	private bool deepLink_Leaderboard = false;
	private bool deepLink_LeaderboardReward = false;
	private bool deepLink_Fame = false;
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
	
	#region basic methods
	void Start()
	{	
	}

	public void OnClickRivalries(Action<bool> callback, MenuType deeplinkJump = MenuType.None)
	{
		// A locked hub resets the fight-mode selection and reports false. An unlocked hub
		// continues into OnClickPVPEnter, immediately or after the tournament fetch.
		if (MSingleton<BottomMenuController>.Instance.IsMenuUnlocked(MenuType.PVPHub))
		{
			deepLinkJumpLocation = deeplinkJump;

			// Attempt to restore if we don't have a ref to the active tournament already
			if (ICMultiplayer.lastActiveTournamentEntry == null)
			{
				// The operation is registered with BlockTillMessage before Execute, the same order
				// used by every TFServerOp call in this class. The handler calls OnClickPVPEnter,
				// which reads lastActiveTournamentEntry again and shows the no-tournament popup if
				// it is still null.
				TFServerOp ctClup = Multiplayer.Multiplayer.GetTournaments(MisaFen.Singleton<SessionManager>.Instance.theSession, null);
				MSingleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_TOURNAMENTS, (ICMPMessageType messageType) =>
				{
					OnClickPVPEnter(callback);
					return true;
				}, ctClup);
				ctClup.Execute();
			}
			else
			{
				OnClickPVPEnter(callback);
			}
		}
		else
		{
			MSingleton<BottomMenuController>.Instance.HandleOnClickLockedMenu(MenuType.PVPHub);

			var pvpFightModeSelectController = UIManager.Instance.TryGetScreen<FightModeSelectController_R3>();
			if (pvpFightModeSelectController != null)
				pvpFightModeSelectController.DeactivateSelect();
			if(callback != null)
				callback(false);
		}
	}

	public void OnClickLeaderboard(bool deeplink = false)
	{
		// Unlike the two reward screens, the leaderboard is pushed at once with no server fetch
		// beforehand.
		deepLink_Leaderboard = deeplink;

		UIScreen.ScreenInfo pvp_leaderboard_screen_info = new UIScreen.ScreenInfo();
		pvp_leaderboard_screen_info.Add("DeepLinkJump", deepLink_Leaderboard);
		UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_pvp_leaderboard"), pvp_leaderboard_screen_info);
	}

	public void OnClickFameReward(bool deeplink)
	{
		deepLink_Fame = deeplink;
		// Get PVP lastRankOne
		Multiplayer.Multiplayer.ExecuteBlockingGetPVPData(MisaFen.Singleton<SessionManager>.Instance.theSession, OnGetPVPDataForFameReward, null);
	}

	private void OnGetPVPDataForFameReward(bool success, Dictionary<string, object> dict)
	{
		// The returned dictionary is not read. On failure an error popup is shown and no screen is
		// pushed.
		if (!success)
		{
			SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!ERR_FAILED_GET_PVPDATA"), LORNETIALocalization.Get("!!ERR_FAILED_GET_PVPDATA"));
			LORNETIADebug.LogCriticalError("GetPVP Fail - Get PVPdata failed");
		}
		else
		{
			UIScreen.ScreenInfo pvp_milestone_rewards_screen_info = new UIScreen.ScreenInfo();
			pvp_milestone_rewards_screen_info.Add("DeepLinkJump", deepLink_Fame);
			UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_pvp_milestone_rewards"), pvp_milestone_rewards_screen_info);
		}
	}

	public void OnClickLeaderboardReward(bool deeplink = false)
	{
		deepLink_LeaderboardReward = deeplink;
		// Get PVP lastRankOne
		Multiplayer.Multiplayer.ExecuteBlockingGetPVPData(MisaFen.Singleton<SessionManager>.Instance.theSession, OnGetPVPDataForLeaderboard, null);
	}

	private void OnGetPVPDataForLeaderboard(bool success, Dictionary<string, object> dict)
	{
		if (!success)
		{
			SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!ERR_FAILED_GET_PVPDATA"), LORNETIALocalization.Get("!!ERR_FAILED_GET_PVPDATA"));
			LORNETIADebug.LogCriticalError("GetPVP Fail - Get PVPdata failed");
		}
		else 
		{
			UIScreen.ScreenInfo pvp_leaderboard_rewards_screen_info = new UIScreen.ScreenInfo();
			pvp_leaderboard_rewards_screen_info.Add("DeepLinkJump", deepLink_LeaderboardReward);
			UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_pvp_leaderboard_rewards"), pvp_leaderboard_rewards_screen_info);
		}
	}

	public void OnClickBattleLog()
	{
		// Ask for BattleLog
		this.GetLatestBattleLog();

		// The battle log screen is launched from the response to the battle log request
	}

	public void OnClickRewardTile(RewardEntry entry)
	{
		// Tiles whose entry has no rewarded item do nothing when clicked.
		if (entry.ItemRewarded == null)
			return;
		InventoryModalsScript.ShowReward(entry, false);
	}
	#endregion

	// ========================================================================================
	// ENTER PVP
	// ========================================================================================
	#region Enter PVP
	public void OnClickPVPEnter(Action<bool> callback)
	{
		ActiveTournament = ICMultiplayer.lastActiveTournamentEntry;
		// On this path the callback is never invoked.
		if (ActiveTournament == null)
		{
			string noActiveToTitle = LORNETIALocalization.Get("!!NO_ACTIVE_TOURN_TITLE");
			string noActiveToDesc = LORNETIALocalization.Get("!!NO_ACTIVE_TOURN_DESC");
			SimplePopupController.Instance.ShowMessage(noActiveToTitle, noActiveToDesc, true);
		}
		else
		{
			// The quest is set before the name check, so it is in place on both the name-input
			// path and the fetch path.
			PlayerInfoScript.Instance.StateData.SetActiveQuest(ActiveTournament.Quest, ActiveTournament.Quest.League);

			// Without a name, the rest is done from the name input callback
			if (string.IsNullOrEmpty(PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerPlayerName))
			{
				// Only the cancel path receives the callback. A confirmed name continues through
				// OnNameInput and SetPVPData without reporting back to the caller.
				SimplePopupController.Instance.ShowInput(LORNETIALocalization.Get("!!TYPE_YOUR_NAME"), OnNameInput, () => OnNameInputCancel(callback));
			}
			else
			{
				Multiplayer.Multiplayer.ExecuteBlockingGetPVPData(MisaFen.Singleton<SessionManager>.Instance.theSession, (success, dict) => {OnGetPVPData(success, callback);}, null);
			}
		}
	}
	
	/// <summary>
	/// Success goes straight to JoinTournament. Failure fills a default defensive pair and sends it
	/// through SetPVPData, whose OnSetPVP handler joins the tournament if the send succeeds. The
	/// callback gets the fetch result right away, before the join finishes.
	/// </summary>
	public void OnGetPVPData(bool success, System.Action<bool> callback)
	{
		if (success)
		{
			JoinTournament();
		}
		else
		{
			// Passing true skips SetPVPData's injury check, so an injured default defender cannot
			// block entry.
			bool allowInjuredWrestlers = true;

			FillDefaultDefensive();
			SetPVPData(PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerPlayerName, false, false, allowInjuredWrestlers);
		}

		if(callback != null)
			callback(success);
	}

	/// <summary>
	/// Guarantees two defensive slots from the roster. With fewer than two saved, the list is
	/// rebuilt from the first two roster wrestlers; a one-wrestler roster gives a one-entry list.
	/// With two slots saved, a null slot takes the first wrestler whose UniqueId differs from the
	/// other slot. For example, with slots [null, B] and roster [B, C], the result is [C, B]. With
	/// both null, slot 0 takes the roster's first wrestler and slot 1 takes the next wrestler with
	/// a different id.
	/// </summary>
	public void FillDefaultDefensive()
	{
		List<WrestlerItem> dss = PlayerInfoScript.Instance.SaveData.MultiplayerData.DefensiveSS;
		List<WrestlerItem> wrestlers = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers;
		
		if (dss.Count < 2)
		{
			//first log in
			dss = new List<WrestlerItem>();
			foreach (var wrestler in wrestlers)
			{
				dss.Add(wrestler);
				if (dss.Count >= 2)
					break;
			}
		}
		else
		{
			//slots made
			if(dss[0] == null)
			{
				foreach (var wrestler in wrestlers)
				{
					if (dss[1] == null || (dss[1] != null && dss[1].UniqueId != wrestler.UniqueId))
					{
							dss[0] = wrestler;
							break;
					}
				}
			}

			if(dss[1] == null)
			{
				foreach (var wrestler in wrestlers)
				{
					if (dss[0] == null || (dss[0] != null && dss[0].UniqueId != wrestler.UniqueId))
					{
							dss[1] = wrestler;
							break;
					}
				}
			}

		}
		// Written back because the first branch replaces the list with a new one.
		PlayerInfoScript.Instance.SaveData.MultiplayerData.DefensiveSS = dss;
	}
	// ========================================================================================
	// NAME INPUT
	// ========================================================================================
	void OnNameInput()
	{
		// The name is saved and reported to analytics before it is sent. The success handler
		// OnSetPVP then joins the tournament.
		string playerName = SimplePopupController.Instance.GetInputValue();
		PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerPlayerName = playerName;
		WPAnalyticsManager.Instance.SetProperty("player_name", playerName);

		SetPVPData(playerName, false, false, true);
	}

	/// <summary>
	/// Starts the last stage of entry: join, then GetPVPDataAfterSet, then GetBattleLogAfterPVPGet,
	/// and finally the hub screen. A failure at any step shows an error popup with the code-111
	/// text and stops the chain.
	/// </summary>
	void JoinTournament()
	{
		TFServerOp ctClup = Multiplayer.Multiplayer.JoinTournament(MisaFen.Singleton<SessionManager>.Instance.theSession, OnJoinTournament);
		MSingleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.JOIN_TOURNAMENT, null, ctClup);
		ctClup.Execute();
	}
	void OnJoinTournament(bool success, Dictionary<string, object> dict)
	{
		if (!success)
		{
			SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!ERR_FAILED_JOIN_TOURN"), LORNETIALocalization.Get("!!ERR_CODE_111"), true);
			LORNETIADebug.LogCriticalError("Failed to Join Tournament - Error code 111");
		}
		else
		{
			GetPVPDataAfterSet();
		}
	}
	void GetPVPDataAfterSet()
	{
		TFServerOp ctClup = Multiplayer.Multiplayer.GetPVPData(MisaFen.Singleton<SessionManager>.Instance.theSession, OnGetPVPAfterSet);
		MSingleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_PVP, null, ctClup);
		ctClup.Execute();
	}
	void OnGetPVPAfterSet(bool success, Dictionary<string, object> dict)
	{
		if (!success)
		{
			SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!ERR_FAILED_GET_PVPDATA"), LORNETIALocalization.Get("!!ERR_CODE_111"), true);
			LORNETIADebug.LogCriticalError("Failed to GET PVPDATA - Error code 111");
		}
		else
		{
			GetBattleLogAfterPVPGet();
		}
	}
	
	void GetBattleLogAfterPVPGet()
	{
		TFServerOp ctClup = Multiplayer.Multiplayer.GetBattleLog(MisaFen.Singleton<SessionManager>.Instance.theSession, OnGetBattleLogAfterPVPGet);
		MSingleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_BATTLE_LOG, null, ctClup);
		ctClup.Execute();
	}
	void OnGetBattleLogAfterPVPGet(bool success, Dictionary<string, object> dict)
	{
		if (!success)
		{
			SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!ERR_FAILED_GET_PVPDATA"), LORNETIALocalization.Get("!!ERR_CODE_111"), true);
			LORNETIADebug.LogCriticalError("Failed to GET PVPDATA - Error code 111");
		}
		else
		{
			UIScreen.ScreenInfo pvp_hub_screen_info = new UIScreen.ScreenInfo();
			// The deep-link target stored by OnClickRivalries reaches the hub screen here.
			pvp_hub_screen_info.Add("DeepLinkJump", deepLinkJumpLocation);
			UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_pvp_hub"), pvp_hub_screen_info);
		}
	}
	#endregion

	// SetPVPData
	public bool SetPVPData(string playerName, bool setDefensive = false, bool showDefenseConfirm = false, bool allowInjuredWrestlers = false, MessageCallback callback = null)
	{
		// Fail if players are injured
		if (!allowInjuredWrestlers && !MisaFen.Singleton<UIManager>.Instance.PVP_Hub_V2_Active)
		{
			// Injuries are checked only when they are not allowed and the V2 hub is inactive. Any
			// injured defender shows a popup and returns false before any server call is made.
			foreach (var dssWrestler in MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.DefensiveSS)
			{
				if (dssWrestler.IsInjured())
				{
					SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!PVP_SET_DEFENSE_SET_FAILED_TITLE"), LORNETIALocalization.Get("!!PVP_SET_DEFENSE_SET_FAILED_INJURED"), true);
					return false;
				}
			}
		}

		// The total talent and the serialized defensive list are sent together in every variant
		// below.
		int totTal = PlayerInfoScript.Instance.SaveData.MultiplayerData.TotalTalentOfDefensiveSS;

		string currentWrestlerString = MPDebug.Instance.SerializeBots(PlayerInfoScript.Instance.SaveData.MultiplayerData.DefensiveSS);


		TFServerOp ctClup = null;
		
		// The response handler decides what follows. If setDefensive is false, OnSetPVP joins the
		// tournament. If it is true and a confirmation is wanted, OnSetDefensive shows a popup and
		// returns to the hub. Otherwise the caller's callback, which may be null, receives the
		// response.
		if (!setDefensive)
		{
			// Set defense to use this list
			ctClup = Multiplayer.Multiplayer.SetPVPData(MisaFen.Singleton<SessionManager>.Instance.theSession, playerName, currentWrestlerString, totTal, OnSetPVP);
		}
		else
		{
			// Only send a full set PVP when we are actually setting defense
			if (showDefenseConfirm)
			{
				ctClup = Multiplayer.Multiplayer.SetPVPData(MisaFen.Singleton<SessionManager>.Instance.theSession, playerName, currentWrestlerString, totTal, OnSetDefensive);
				
			}
			else
			{
				ctClup = Multiplayer.Multiplayer.SetPVPData(MisaFen.Singleton<SessionManager>.Instance.theSession, playerName, currentWrestlerString, totTal, callback);
			}
		}

		MSingleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.SET_PVP, null, ctClup);
		ctClup.Execute();
		
		// True means only that the request was sent, not that the server accepted it.
		return true;
	}
	
	void OnSetDefensive(bool success, Dictionary<string, object> dict)
	{
		// A failed send shows nothing here.
		if (success)
		{
			SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!PVP_SET_DEFENSE_IS_SET_TITLE"), LORNETIALocalization.Get("!!PVP_SET_DEFENSE_IS_SET_MSG"), WaitTweenThenBackToHub, SimplePopupController.PopupPriority.Normal, false);
		}
	}
	
	void WaitTweenThenBackToHub()
	{
		// Need to wait for the hide tween to complete so we don't force transition through our animation.
		//	If the menu is popped forcefully here, we do not animate, and if the view is affected by controls animations,
		//	it will lose it's automatic layout, making the back button go offscreen or be invisible.
		var pvpHubPanel = UIManager.Instance.TryGetScreen<PVPHubPanel>();
		// The hub panel is repopulated before the pop, so the returning view shows the new
		// defense.
		if(pvpHubPanel != null) 
			pvpHubPanel.PopulateHubPanel();
		UIManager.Instance.QueuePop(false); // this will block the UIManager until we are fully transitioned.
	}

	IEnumerator BackToHub()
	{
		yield return null;

		while (SimplePopupController.Instance.popupFrame.hidePopupTween.AnyTweenPlaying())
			yield return null;
	}

	void OnSetPVP(bool success, Dictionary<string, object> dict)
	{
		// A failed set ends the entry chain silently.
		if (success)
		{
			JoinTournament();
		}
	}


	/// <summary>
	/// A cancelled name stops the entry chain as a locked hub does: the fight-mode selection is
	/// reset and the caller is told of the failure.
	/// </summary>
	void OnNameInputCancel(Action<bool> callback)
	{
		var pvpFightModeSelectController = UIManager.Instance.TryGetScreen<FightModeSelectController_R3>();
		if (pvpFightModeSelectController != null)
			pvpFightModeSelectController.DeactivateSelect();
		if (callback != null)
		{
			callback(false);
		}
	}

	public void MenuShowFunc()
	{
	}


	void GetLatestBattleLog()
	{
		// The battle-log screen is pushed only from OnBattleLog, with no screen info; the response
		// dictionary is not read here.
		TFServerOp ctClup = Multiplayer.Multiplayer.GetBattleLog(MisaFen.Singleton<SessionManager>.Instance.theSession, OnBattleLog);
		MSingleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_BATTLE_LOG, null, ctClup);
		ctClup.Execute();
	}
	
	void OnBattleLog(bool success, Dictionary<string, object> dict)
	{
		if (!success)
		{
			SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!ERR_BATTLE_LOG_TITLE"), LORNETIALocalization.Get("!!ERR_BATTLE_LOG_DESC"));
			LORNETIADebug.LogCriticalError("Get Battle Log Fail - Get Battle Log failed");
		}
		else
		{
			UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_pvp_battle_log"), null);
		}
	}


	public int SecondsUntilTournamentEnd(PVPTournamentEntry entry)
	{
		// Both times are Unix seconds held as unsigned values. Comparing before subtracting keeps
		// a past end time from wrapping to a huge number. For example, now 1000 and end 1600 give
		// 600, while an end of 900 gives 0. A null entry also gives 0.
		var now = UnityExtensions.UnixTimestamp(MisaFen.TFUtils.ServerTimeUtc);
		uint timeEnds = 0;

		if (entry != null)
		{
			timeEnds = UnityExtensions.UnixTimestamp(entry.TournamentEndTime);
		}
		else
		{
			return 0;
		}

		if (now >= timeEnds)
			return 0;
		return (int)(timeEnds - now);
	}

	#region timezone rules

	/// <summary>
	/// Built on first use by GetPacificTimeZone and then reused.
	/// </summary>
	private TimeZoneInfo pacificTimeZone;

	private void ReadPDTAdjustmentRules()
	{
		string jsonfileContents = string.Empty;
		string jsonPath = MisaFen.TFUtils.GetStreamingAssetsFile("PDTAdjustmentRules.json");
		// A path containing "://" cannot be read with File, so it goes through
		// SQSettings.getJsonPath; a plain file path is read directly.
		if (jsonPath.Contains("://"))
		{
			jsonfileContents = SQSettings.getJsonPath(jsonPath);
		}
		else
		{
			jsonfileContents = System.IO.File.ReadAllText(jsonPath);
		}

		var jsonObject = (Dictionary<string, object>)MiniJSON.Json.Deserialize(jsonfileContents);
		var rules = new List<TimeZoneInfo.AdjustmentRule>();

		foreach(var key in jsonObject.Keys)
		{
			var possibleDict = jsonObject[key];

			// Top-level values that are not dictionaries are skipped. Each rule dictionary needs
			// DateStart, DateEnd and DaylightDelta as strings.
			if( possibleDict.GetType() == typeof(Dictionary<string, object>))
			{
				var rule = possibleDict as Dictionary<string, object>;

				DateTime dateStart = DateTime.Parse(rule["DateStart"] as string, CultureInfo.InvariantCulture);
				DateTime dateEnd = DateTime.Parse(rule["DateEnd"] as string, CultureInfo.InvariantCulture);
				TimeSpan daylightDelta = TimeSpan.Parse(rule["DaylightDelta"] as string);

				TimeZoneInfo.TransitionTime tStart = new TimeZoneInfo.TransitionTime();
				TimeZoneInfo.TransitionTime tEnd = new TimeZoneInfo.TransitionTime();

				// A transition that is not a dictionary keeps the default TransitionTime.
				possibleDict = rule["DaylightTransitionStart"];
				if( possibleDict.GetType() == typeof(Dictionary<string, object>))
				{
					tStart = ReadTransitionTime(possibleDict as Dictionary<string, object>);
				}

				possibleDict = rule["DaylightTransitionEnd"];
				if( possibleDict.GetType() == typeof(Dictionary<string, object>))
				{
					tEnd = ReadTransitionTime(possibleDict as Dictionary<string, object>);
				}

				var ar = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(dateStart, dateEnd, daylightDelta, tStart, tEnd);
				rules.Add(ar);

			}
		}

		
		// Base offset is UTC−8, and daylight saving stays enabled through the rules.
		// CreateCustomTimeZone rejects rules that overlap or are out of chronological order, so
		// the rule order matters.
		pacificTimeZone = TimeZoneInfo.CreateCustomTimeZone("Whiplash Pacific Time Zone", new TimeSpan(-8, 0, 0), "Whiplash Pacific Time Zone", "Whiplash Pacific Standard Time", "Whiplash Pacific Daylight Time", rules.ToArray(), false);

	}
	/// <summary>
	/// Every field arrives as a string. A nonzero IsFixedDateRule builds a fixed rule from Month
	/// and Day. Otherwise a floating rule is built from Month, Week and a case-insensitive
	/// DayOfWeek name. For example, Month "3", Week "2" and DayOfWeek "sunday" mean the second
	/// Sunday of March.
	/// </summary>
	private TimeZoneInfo.TransitionTime ReadTransitionTime( Dictionary<string, object> dict)
	{
		TimeZoneInfo.TransitionTime tTime = new TimeZoneInfo.TransitionTime();

		bool isFixedDateRule = int.Parse( dict["IsFixedDateRule"] as string ) != 0;
		DateTime timeOfDay = DateTime.Parse(dict["TimeOfDay"] as string, CultureInfo.InvariantCulture);
		int month = int.Parse(dict["Month"] as string);

		if(isFixedDateRule)
		{
			int day = int.Parse(dict["Day"] as string);
			tTime = TimeZoneInfo.TransitionTime.CreateFixedDateRule( timeOfDay, month, day);
		}
		else
		{
			int week = int.Parse(dict["Week"] as string);
			DayOfWeek dayOfWeek = (DayOfWeek)System.Enum.Parse(typeof(DayOfWeek), dict["DayOfWeek"] as string, true);

			tTime = TimeZoneInfo.TransitionTime.CreateFloatingDateRule(timeOfDay, month, week, dayOfWeek);
		}

		return tTime;
	}

	public TimeZoneInfo GetPacificTimeZone()
	{
		// The first call reads and parses the rules file, and later calls return the cached zone.
		if(pacificTimeZone == null)
		{
			ReadPDTAdjustmentRules();
		}

		return pacificTimeZone;
	}

	#endregion
}
