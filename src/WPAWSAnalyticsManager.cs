using System;
using MisaFen;
using UnityEngine;
using System.Collections.Generic;

//Wrestling planet implementation of AWS analytics manager
public class WPAWSAnalyticsManager : KFFAWSAnalyticsManager
{
	public static string SCHEMA_VERSION = "1.0";

	private DateTime? lastSkewRefreshTime;

	public WPAWSAnalyticsManager(){
	}

	public static WPAWSAnalyticsManager Instance{
		get{
			return (WPAWSAnalyticsManager)Singleton<KFFAWSAnalyticsManager>.GetInstance(typeof(WPAWSAnalyticsManager));
		}
	}

	protected override void Subscribe()
	{
		base.Subscribe();
		WPAnalyticsManager.Instance.SubscribeEvent("default", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent("sys.chat", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent("character_progression", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent("upgrade_character_ability", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent("mission", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent("offer", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent("initial_load_time", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent("framerate", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent("startup_timing", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent("bp_processing", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent("ad_start", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent("ad_end", TrackEvent);
		WPAnalyticsManager.Instance.SubscribeEvent("loading_ends", TrackEvent);

		// sub custom events
		WPAnalyticsManager.Instance.SubscribeEvent("level_up_player", TrackPlayerLevelup);

		// events with custom handling
		WPAnalyticsManager.Instance.SubscribeEvent("sys.transaction", TrackGameTransaction);
		WPAnalyticsManager.Instance.SubscribeEvent("battle.complete", TrackBattleComplete);
		WPAnalyticsManager.Instance.SubscribeEvent("battle.start", TrackBattleStart);
		WPAnalyticsManager.Instance.SubscribeEvent("gacha_open", TrackGacha);
		WPAnalyticsManager.Instance.SubscribeEvent("alliance", TrackAlliance);

		// FTUE battle actions
		WPAnalyticsManager.Instance.SubscribeEvent("ftue_battle_actions", TrackBattleAction);

        // Hook into funnels
        WPAnalyticsManager.Instance.SubscribeEvent ("funnel.ftue", (string name, Dictionary<string, object> parameters) => 
            { TrackEvent("tutorial_step_ends", parameters); });

		// app errors
		WPAnalyticsManager.Instance.SubscribeEvent("client_crash", TrackEvent);

		// sim battle
		WPAnalyticsManager.Instance.SubscribeEvent("battle_sim", TrackEvent);

		// nav button clicks
		WPAnalyticsManager.Instance.SubscribeEvent("nav_actions", TrackEvent);

		// log errors to analytics
		Application.logMessageReceived += HandleErrorLog;
	}

	// A reload destroys this service: its error log handler goes with it, or the old session logs each error too.
	protected override void OnDestroy()
	{
		Application.logMessageReceived -= HandleErrorLog;
		base.OnDestroy();
	}

	private void HandleErrorLog(string _condition, string _stackTrace, LogType _type)
	{
		if(_type == LogType.Error || _type == LogType.Exception || _type == LogType.Assert){
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters["condition"] = _condition;
			parameters["source"] = "client";
			parameters["type"] = _type.ToString();
			parameters["stacktrace"] = _stackTrace;
			TrackEvent("app_error", parameters);
		}
	}

	public override void OnApplicationPause (bool paused)
	{
		base.OnApplicationPause (paused);
		double duration = 0;
		if (lastSkewRefreshTime.HasValue) {
			TimeSpan span = TFUtils.ServerTimeUtc - lastSkewRefreshTime.Value;
			duration = span.TotalSeconds;
		}
		lastSkewRefreshTime = TFUtils.ServerTimeUtc;
		string format = "yyyy-MM-dd HH:mm:ss.ffffff";

		Dictionary<string, object> parameters = paused ? new Dictionary<string, object> { 
				{ "foreground_time", (int)duration },
				{ "last_skew_refresh_time", lastSkewRefreshTime.Value.ToString(format) },
			} : new Dictionary<string, object> { 
				{ "background_time", (int)duration },
				{ "last_skew_refresh_time", lastSkewRefreshTime.Value.ToString(format) },
			};
		TrackEvent(paused ? "background_visits" : "foreground_visits", parameters);
	}

	public void TrackPlayerLevelup(string name, Dictionary<string, object> parameters){
		Dictionary<string, object> eventObject = new Dictionary<string, object> () {
			{"new_level",parameters["level"]},
			{"previous_level",parameters["previous_level"]},
			{"timebetweenlevelup",parameters["timebetweenlevelup"]}
		};

		TrackEvent ("player_level_ups", eventObject);
	}

	protected void CopyParameter(Dictionary<string,object> _src, Dictionary<string,object> _dst, string _key)
	{
		if (_src.ContainsKey(_key))
		{
			_dst[_key] = _src[_key];
		}
	}

	private void TrackGameTransaction(string name, Dictionary<string, object> parameters)
	{
		PVPTournamentEntry tEntry = ICMultiplayer.lastActiveTournamentEntry;

		Dictionary<string, object> eventObject = new Dictionary<string, object>(){
			{"transaction_id",parameters["transaction_id"]},
			{"type",parameters["trans_type"]},
			{"context_of_offer",parameters["trans_desc"]},
			{"time",parameters["time"]},
			{"tournament_id",(tEntry!=null)?tEntry.TournamentID:null},
			{"resources_change",null},
			{"battle_id",null},
			{"mission_id",null},
			{"achievement_id",null}
		};

		// copy values from internal analytics
		CopyParameter(parameters, eventObject, "hard_currency_change");
		CopyParameter(parameters, eventObject, "soft_currency_change");
		CopyParameter(parameters, eventObject, "item_id");
		CopyParameter(parameters, eventObject, "item_name");
		CopyParameter(parameters, eventObject, "quantity");
		eventObject["resources_summary"] = parameters["quantity"].ToString() + " " + parameters["item_id"].ToString();

		TrackEvent("economy_transactions", eventObject);
	}

	private void ExtractTeamLoadout(string teamName, Dictionary<string, object> eventObject, Dictionary<string, object> parameters)
	{
		var team = parameters[teamName] as List<Dictionary<string, object>>;
		foreach (var member in team)
		{
			// copy all entries
			foreach (var pair in member)
			{
				var key = (teamName + "_" + pair.Key);

				eventObject.Add(key, pair.Value);
			}
		}
	}

	// Do not edit these unless you mean to edit across the board
	private void CreateLoadoutDictionary(Dictionary<string, object> parameters, Dictionary<string, object> loadoutEventObject)
	{
		loadoutEventObject.Add("play_id",parameters["battle_id"]);

		var superstarString = "char_";
		var team1String = "team_1_";
		var team2String = "team_2_";
		int index;
		
		for (index = 0; index < Convert.ToInt32(parameters["team_1_size"]); index++)
		{
			var superstarIndex = index + 1; // Index from 1
			CopyParameter(parameters, loadoutEventObject, team1String + superstarString + superstarIndex.ToString());
		}

		for (index = 0; index < Convert.ToInt32(parameters["team_2_size"]); index++)
		{
			var superstarIndex = index + 1; // Index from 1
			CopyParameter(parameters, loadoutEventObject, team2String + superstarString + superstarIndex.ToString());
		}
	}

	private void TrackBattleComplete(string name, Dictionary<string, object> parameters)
	{
		var playerInfo = PlayerInfoScript.Instance;
		var currentQuest = playerInfo.StateData.CurrentActiveQuest;

		Dictionary<string, object> eventObject = new Dictionary<string, object>(){
			{"play_id",parameters["battle_id"]},
			{"mode",parameters["battle_type"]},
			{"defender_id",(playerInfo.StateData.IsPVP ? playerInfo.StateData.PVPOpponent.ID : null)},
			{"map_name",(currentQuest != null ? currentQuest.ID : null)},
			{"mastery_number",playerInfo.SaveData.PlayerData.SelectedDifficulty},
			{"is_revenge",(playerInfo.StateData.IsPVP && playerInfo.StateData.RevengeEntry != null)},
			{"is_pvp",playerInfo.StateData.IsPVP},
			{"length_ms",parameters["length_ms"]},
			{"pause_time_ms",parameters["pause_time_ms"]},
			{"end_type",parameters["outcome"]},
			{"team_1_size",parameters["team_1_size"]},
			{"team_1_power",parameters["team_1_power"]},
			{"team_1_health_start",parameters["team_1_health_start"]},
			{"team_1_health_end",parameters["team_1_health_end"]},
			{"team_1_loadout",parameters["team_1_loadout"]},
			{"team_2_size",parameters["team_2_size"]},
			{"team_2_power",parameters["team_2_power"]},
			{"team_2_health_start",parameters["team_2_health_start"]},
			{"team_2_health_end",parameters["team_2_health_end"]},
			{"team_2_loadout",parameters["team_2_loadout"]}
		};

		// copy over routed parameters
		CopyParameter(parameters, eventObject, "team_1_elo_start");
		CopyParameter(parameters, eventObject, "team_1_elo_end");
		CopyParameter(parameters, eventObject, "resources_change");
		CopyParameter(parameters, eventObject, "min_frame_rate");
		CopyParameter(parameters, eventObject, "avg_frame_rate");
		CopyParameter(parameters, eventObject, "loot_gems_broken");

		TrackEvent("play_ends", eventObject);

		var loadoutEventObject = new Dictionary<string, object>();
		CreateLoadoutDictionary(parameters, loadoutEventObject);
		TrackEvent("play_ends_loadouts", loadoutEventObject);
	}

	private void TrackBattleStart(string name, Dictionary<string, object> parameters)
	{
		PVPTournamentEntry tEntry = ICMultiplayer.lastActiveTournamentEntry;
		var playerInfo = PlayerInfoScript.Instance;
		var currentQuest = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;

		Dictionary<string, object> eventObject = new Dictionary<string, object>(){
			{"play_id",parameters["battle_id"]},
			{"mode",parameters["battle_type"]},
			{"defender_id",(playerInfo.StateData.IsPVP ? playerInfo.StateData.PVPOpponent.ID : null)},
			{"map_name",(currentQuest != null ? currentQuest.ID : null)},
			{"mastery_number",playerInfo.SaveData.PlayerData.SelectedDifficulty},
			{"is_revenge",(playerInfo.StateData.IsPVP && playerInfo.StateData.RevengeEntry != null)},
			{"season_id",(tEntry != null) ? tEntry.SeasonID : null},
			{"tournament_id",(tEntry!=null) ? tEntry.TournamentID : null},
			{"position", (playerInfo.StateData.IsPVP ? "attacker" : null)},
			{"team_1_size",parameters["team_1_size"]},
			{"team_1_power",parameters["team_1_power"]},
			{"team_1_health_start",parameters["team_1_health_start"]},
			{"team_2_size",parameters["team_2_size"]},
			{"team_2_power",parameters["team_2_power"]},
			{"team_2_health_start",parameters["team_2_health_start"]}
		};

		// copy over routed parameters
		CopyParameter(parameters, eventObject, "team_1_elo_start");
		CopyParameter(parameters, eventObject, "team_2_elo_start");

		TrackEvent("play_starts", eventObject);

		var loadoutEventObject = new Dictionary<string, object>();
		CreateLoadoutDictionary(parameters, loadoutEventObject);
		TrackEvent("play_starts_loadouts", loadoutEventObject);
	}

	private void TrackGacha(string name, Dictionary<string, object> parameters)
	{
		TrackEvent("gacha_open", parameters);
	}

	private void TrackAlliance(string name, Dictionary<string, object> parameters)
	{
		var updated = new Dictionary<string, object>(parameters);
		ReplaceKey(updated, "id", "guild_id");
		ReplaceKey(updated, "alliance_level", "guild_level");
		ReplaceKey(updated, "members", "guild_members");
		ReplaceKey(updated, "alliance_role", "guild_role");
		ReplaceKey(updated, "ss_id", "character_id");
		ReplaceKey(updated, "ss_name", "character_name");
		TrackEvent("guild", updated);
	}

	public void TrackBattleAction(string name, Dictionary<string, object> parameters)
	{
		// we only track these in FTUE
		if (!TutorialController.Instance.IsFTUEComplete()) {
			var currentQuest = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;
			Dictionary<string, object> eventObject = new Dictionary<string, object> () {
				{"type", parameters["type"]},
				{"play_id",parameters["battle_id"]},
				{"map_name",(currentQuest != null ? currentQuest.ID : null)},
			};

			TrackEvent("ftue_battle_actions", eventObject);
		}
	}

	protected void ReplaceKey(Dictionary<string, object> _dict, string _key_old, string _key_new)
	{
		if (_dict.ContainsKey(_key_old))
		{
			_dict.Add(_key_new, _dict[_key_old]);
			_dict.Remove(_key_old);
		}
	}

	/// <summary>
	/// Gets the common properties
	/// </summary>
	/// <returns>a dictionary of these properties by key</returns>
	public Dictionary<string, object> CommonPropsCallback()
	{
		var playerInfoInstance = PlayerInfoScript.Instance;
		if (playerInfoInstance == null)
		{
			return new Dictionary<string, object>();
		}

		var tutorialController = TutorialController.Instance;
		if (tutorialController == null)
		{
			return new Dictionary<string, object>();
		}

		var allianceManager = AllianceManager.Instance;
		AllianceUserData tPlayerAllianceData = allianceManager != null ? allianceManager.GetAllianceUserData(SessionManager.Instance.PlayerID) : null;
		List<string> tPlayerAllianceMembers = allianceManager != null && allianceManager.PlayerAlliance != null ? allianceManager.PlayerAlliance.MemberIds : null;

		object tIsInternal = WPAnalyticsManager.Instance.GetProperty("internal_device", typeof(bool));
		string tFilterType = tIsInternal == null ? null : (bool)tIsInternal == false ? null : "Test";

		// Apple game center provides ID and user Alias
		string tGCAlias = string.Empty;
		string tGCID = string.Empty;
		if (WPGameCenterManager.Instance != null)
		{
			tGCID = WPGameCenterManager.Instance.GetPlatformID();
			tGCAlias = WPGameCenterManager.Instance.GetAlias();
		}

		// Check if player is in an guild
		string tGuildName = string.Empty;
		int is_in_alliance = 0;
		if (allianceManager != null && allianceManager.PlayerAlliance != null)
		{
			is_in_alliance = 1;
			tGuildName = allianceManager.PlayerAlliance.Name;
		}

		string tAbTestGroup = null;
        tAbTestGroup = (string)WPAnalyticsManager.Instance.GetProperty("ab_group", typeof(string));

		return new Dictionary<string, object>
			{
				// common props
				{ "device_event_id", Guid.NewGuid().ToString() },
				{ "schema_version", SCHEMA_VERSION },
				{ "ab_test", tAbTestGroup },
				{ "player_level", playerInfoInstance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel },
				{ "tutorial_completed", tutorialController.IsFTUEComplete() },
				{ "guild_name", tGuildName },
				{ "player_id", PlayerInfoScript.Instance.SaveData.PlayerData.ID },
				{ "filter_type", tFilterType },
				{ "game_username", PlayerInfoScript.Instance.SaveData.PlayerData.Name},
				{ "bundle_id", SQSettings.BundleIdentifier},
				{ "time_skew", TFUtils.ServerTimeDiff.Seconds},
				{ "graphics_memory", SystemInfo.graphicsMemorySize},
				{ "roster_count", PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Count},
				{ "first_play_time", WPAnalyticsManager.Instance.GetProperty("first_play_time", typeof(int))},
			};
	}
}
