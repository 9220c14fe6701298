using System;
using System.IO;
using System.Collections.Generic;
using MisaFen;
using Data;
using UnityEngine;

public class GameAchievementDataDataManager : DataManager<GameAchievementDataDataManager, GameAchievementData>
{

    public const string sFactionBragPVEExpKey = "Faction-PVE-<league_id>";
    public const string sFactionBragFCExpKey = "Faction-FC-<fc_id>";

    private List<GameAchievementData> CurrencyAchievementList = new List<GameAchievementData>();
    private List<GameAchievementData> LeagueProgressAchievementList = new List<GameAchievementData>();
    
    private List<GameAchievementData> RosterSizeAchievementList = new List<GameAchievementData>();
    
    
	protected override string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_Achievements.json");
	}
	
	public void AddCurrencyAchievement(GameAchievementData _data)
	{
		CurrencyAchievementList.Add(_data);
	}
	
	public void AddLeagueProgressAchievement(GameAchievementData _data)
	{
		LeagueProgressAchievementList.Add(_data);
	}
	
	public void AddRosterSizeAchievement(GameAchievementData _data)
	{
	    RosterSizeAchievementList.Add(_data);
	}
	
	/// <summary>
	/// Check if current player is league quest complete. perhaps this should be called when 
	/// (#quest complete is changed) or (idle game point is changed) 
	/// 
	/// </summary>
	public void CheckLeagueProgressAchievement()
	{
        
	    foreach( GameAchievementData data in LeagueProgressAchievementList )
	    {
	        //  if already experienced, skit this achievement. 
	        if(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsExperienced(data.ID)== true){continue;}
	        
	        // ConditionArgs[0] is the unlocked level count and every later entry is a league ID,
	        // so at least one league ID is needed.
	        if(data.ConditionArgs.Length < 2){continue;}
	        
	        float clear_rate_total = 0f;
	        int league_count = 0;
	        int level_unlocked_count = 0;
	        // If the first argument does not parse, level_unlocked_count stays 0 and that is what
	        // LeagueQuestCompRate receives.
	        int.TryParse(data.ConditionArgs[0],out level_unlocked_count);
	        
	        for( int i = 1; i < data.ConditionArgs.Length; i ++)
	        {
	            string league_id = data.ConditionArgs[i];
	            
	            LeagueData league = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(league_id);
	            if( league != null)
	            {
	                int all_mission_num, all_cleared_mission_num;
	                clear_rate_total += Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.LeagueQuestCompRate(level_unlocked_count, league, out all_mission_num, out all_cleared_mission_num);
	                league_count ++;
	            }
	            
	        }
	        
	        // Averages the per-league completion rates and scales to a percentage, e.g. rates 0.5
	        // and 1.0 over two leagues give 75. If no listed league is found, league_count stays 0
	        // and the division gives NaN, so the value cast to int is not a meaningful count.
	        clear_rate_total = (clear_rate_total / league_count) * 100;
	        
	        UpdateAchievement(data, (int)clear_rate_total);
	       
	    }
	    
	}
    /// <summary>
    /// Sets the achievement assuming the caller has already determined the new total count
    ///   e.g. SetCurrencyAchievement(TalentIcon, 100) and it would need to be 50 more to get the next award
    /// </summary>
    /// <param name="_currency">Currency identifier</param>
    /// <param name="_count">Amount for this award level</param>
    public void SetCurrencyAchievement(string _currency, int _count)
    {
        foreach( GameAchievementData data in CurrencyAchievementList )
        {
            // Each currency entry must have at least one condition argument, the currency
            // identifier, or this index throws.
            if(data.ConditionArgs[0] == _currency)
            {
                // The running total is stored under the achievement's ConditionString, so every
                // entry sharing that string shares one counter.
                int total = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.AccumulateExperience( data.ConditionString, _count );
                UpdateAchievement(data, total);
            }
        }
    }

    /// <summary>
    /// Updates the AchievementID accruing _count to the previous total
    ///   e.g. SetAchievement(AttackBlock, 1) would need to be hit 50 times to get the next award
    /// </summary>
    /// <param name="_condition">Achievement identifier</param>
    /// <param name="_count">Count to accrue to this achievement</param>
    public void SetAchievement(AchievementConditionType _condition, int _count = 1)
    {
        switch(_condition)
        {
            case AchievementConditionType.None:
                return;
                
            default:
                {
                    // The counter is keyed by the condition's enum name; ClearDailyAchievements
                    // clears the same key, so the two must stay in step.
                    int total = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.AccumulateExperience( _condition.ToString(), _count );
                    AchievementAchieved(_condition, total);
                    break;
                }
        }    
    }
    
    
    public void AchievementAchieved(AchievementConditionType _condition, int _achieved)
    {
        // Walks the whole database rather than a per-type list, so every entry whose Condition
        // matches is updated with the same total.
        foreach( GameAchievementData data in GameAchievementDataDataManager.Instance.GetDatabase() )
        {
            if(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsExperienced(data.ID)== true){continue;}
            
            if(data.Condition == _condition)
            {
               UpdateAchievement(data, _achieved);
            }
        }
    }


    /// <summary>
    /// sends achievement to local data store and Game Center, if total >= the award condition count
    /// </summary>
    /// <param name="_a">Achievement Data</param>
    /// <param name="_achieved">Count to report to Game Center.</param>
    public void UpdateAchievement(GameAchievementData _a, int _achieved)
    {
        // When not signed in, nothing is recorded locally either, so an achievement reached while
        // signed out is only marked on a later call made while signed in.
        if(!WPGameCenterManager.Instance.IsSignedIn())
        {
            return;
        }
        
  		string platform_id = string.Empty;
		// Builds whose identifier contains "com.selrito" report to the separate dev achievement
		// IDs; every other build uses the release IDs.
		if(Application.identifier != null && Application.identifier.Contains("com.selrito") )
		{
			platform_id = _a.AchievementID_GoogleDev;
		}
		else
		{
			platform_id = _a.AchievementID_Google;
		}
		

		// Entries with an empty ID or the "Need_Real_ID" marker are still tracked locally but are
		// never sent to Play Games.
		bool is_platform_achievement = !string.IsNullOrEmpty(platform_id) && platform_id != "Need_Real_ID";
	    if (is_platform_achievement)
		{
			// Sends the running total as the step count every time, not a delta, so repeated calls
			// with the same total are harmless.
			Prime31.PlayGameServices.setAchievementSteps(platform_id, _achieved);
		}

        // Local completion is set once the total reaches ConditionCount; the IsExperienced check
        // keeps SetExperience from running again.
        if( _achieved >= _a.ConditionCount && 
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsExperienced(_a.ID)== false )
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetExperience(_a.ID);
        }
    }
    
    
    //
    //  faction bragging message check
    //  
    
    /// <summary>
    /// this method will be called for each successfull quest.
    /// detect last quest within a tour. if the quest is last , add faction message!!
    /// MileStoneType is PVE. 
    /// </summary>
    /// <param name="_quest"></param>
    public void CheckPVE_FactionMS( QuestData _quest )
    {
        if( _quest == null ){ return; }
        LeagueData league = _quest.League;
        if( league == null ){ return ; }
        // Limited-time leagues never post a tour-complete milestone.
        if( league.LimitedTimeLeague == true ){ return; }
        
        //  checking if milestone for this league is completed was sent. 
        string key = sFactionBragPVEExpKey;
        // One key per league, so the tour-complete message goes out at most once for each league.
        key = key.Replace("<league_id>", league.ID );
        
        
        // The key is only recorded as sent by CheckFactionMileStone once the quest is found to be
        // the last stage of the league.
        if(AllianceManager.HasInstance && AllianceManager.Instance.PlayerAlliance.hasRealAllianceName() == true && Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsExperienced(key) == false )
        {
            bool is_last_stage_of_league = false;
            if(string.IsNullOrEmpty(_quest.UnlockLeagueID))
            {
                //  if current quest does no unlock any quest, current quest is last quest of a chapter
                is_last_stage_of_league = true;
            }
            else
            {
                //  if current quests unlock quest on same book, that quest is not last quest of league. 
                LeagueData next_league = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(_quest.UnlockLeagueID);
                // A quest that unlocks a league in another book ends its tour. If either book ID
                // is empty, it is not counted as the last stage. GetData is expected to find the
                // unlocked league here.
                is_last_stage_of_league = next_league.BookID != _quest.League.BookID && string.IsNullOrEmpty(next_league.BookID) == false && string.IsNullOrEmpty(_quest.League.BookID) == false ;
            }
            
            //  if current quest is last quest, send milestone. 
            if(is_last_stage_of_league && CheckFactionMileStone(key) == true)
            {
                string[] wrestler_ids = OpponentWrestlerIDs();
                string boss_wrestler_id = null;
                // The first opponent in the state data is the one shown as the boss; with no
                // opponents, no boss ID is sent.
                if(wrestler_ids != null){ boss_wrestler_id = wrestler_ids[0]; }
                string[] wrestler_ids_player = PlayerWrestlerIDs();
                
                
                //  player may be fight card(pvp).
                CreateFactionMileStonePVESystemMessage( "!!FACTION_SYS_MES_PVE_PROGRESS_TOUR_COMPLETE", boss_wrestler_id, wrestler_ids, wrestler_ids_player, league.BookName, _quest.LevelNo );
            }
            
        }
        
        
    }
    
    public void CheckFC_FactionMS( LeagueData _league, int _point, string _boss_ssid )
    {
        if(_league == null ){ return; }
        CreateFactionMileStoneFightCardSystemMessage( "!!FACTION_SYS_MES_FC_PROGRESS", _boss_ssid, _league.Name, _point );
    }
    
    public void CheckRosterSize_FactionMS( int _size )
    {
        if(!AllianceManager.HasInstance){ return; }
        
        // With no real faction name there is nowhere to post, so qualifying entries are not marked
        // either, and they can still be announced later.
        if(AllianceManager.Instance.PlayerAlliance.hasRealAllianceName() == false ){ return; }
        GameAchievementData best_data = null;
        foreach( GameAchievementData data in RosterSizeAchievementList )
        {
            // currently only roster size type is target of this method. 
            if(data.Condition != AchievementConditionType.Roster_Size ){ continue; }
        
            //  if already experienced, skit this achievement. 
            if( Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsExperienced(data.ID) == true){ continue; }
            
            if( _size < data.ConditionCount ){ continue; }
            
            //  Here roster size condition is met but the achievement was not cleared. It means that new roster size is just big enough to meet the roster condition.
            
            //  Setting this achievement immediately.
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetExperience(data.ID);
            
            
            //  search for biggest roster size data that is matching current roster size condition. 
            if( best_data != null )
            {
                // Only the largest size newly reached is announced; e.g. crossing 10 and 20
                // together posts one message for 20.
                if( data.ConditionCount > best_data.ConditionCount )
                {
                    best_data = data;
                }
            }
            else
            {
                best_data = data;
            }
            
        }
        
        if(best_data != null )
        {
            CreateFactionMileStoneRosterSizeSystemMessage( "!!FACTION_SYS_MES_ROSTER_SIZE", best_data.ConditionCount, best_data.AchievementTextureName );
        }
        
    }
    
    
    string[] OpponentWrestlerIDs()
    {
        List<string> wrestler_ids = new List<string>();
        
		//  Fetch All Wrestler ID of Opponent team
		foreach( WrestlerItem opp_wrestler_item in Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers )
		{
		    if( opp_wrestler_item == null ) { continue; }
		    
		    wrestler_ids.Add( opp_wrestler_item.Form.ID );
		}
        
        if( wrestler_ids.Count <= 0 ){ return null; }
        
        return wrestler_ids.ToArray( );
    }
    
    string[] PlayerWrestlerIDs()
    {
        List<string> wrestler_ids = new List<string>();
        
		//  Fetch All Wrestler ID of Player team
		foreach( WrestlerItem item in Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers )
		{
		    if( item == null ) { continue; }
		    
		    wrestler_ids.Add( item.Form.ID );
		}
        
        if( wrestler_ids.Count <= 0 ){ return null; }
        return wrestler_ids.ToArray( );
    }
    
    string OpponentWrestlersNameStrings()
    {
        string names = string.Empty;
        int opponent_num = 0;
        foreach( WrestlerItem opp_wrestler_item in Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers )
	    {
	        if( opp_wrestler_item == null ) { continue; }
	        
	        // Adds " and " before every name but the first, skipping null slots.
	        if(opponent_num ++ != 0 ){ names += " and "; }
	        names += MisaFen.LORNETIALocalization.Get(opp_wrestler_item.Form.Name);
	    }
	    return names;
    }
    
    /// <summary>
    /// Gets the actual boss wrestler ID? 
    /// </summary>
    /// <returns>The opponent wrestler I.</returns>
    string GetOpponentWrestlerID()
    {
        foreach( WrestlerItem opp_wrestler_item in Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers )
	    {
	        if( opp_wrestler_item == null ) { continue; }
	        return opp_wrestler_item.Form.ID;
	    }
	 
	    // Returns an empty string, not null, when there are no opponents.
	    return string.Empty;
    }
    
    
    
    /// <summary>
    /// Check if the mile stone key is not sent yet, in which case does not send. 
    /// Only use this for one-time mile stones. 
    /// </summary>
    /// <returns><c>true</c>, if faction mile stone was checked, <c>false</c> otherwise.</returns>
    /// <param name="_key">MileStone Key</param>
    bool CheckFactionMileStone( string _key )
    {
        // Returns false without recording the key, so the milestone can still fire once the player
        // joins a faction.
        if(!AllianceManager.HasInstance){ return false; }
        
        if(AllianceManager.Instance.PlayerAlliance.hasRealAllianceName() == false ){ return false; }
        
        // if the mile stone was not sent yet, record it and return true
        if( Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsExperienced(_key) == false )
        {
            // The key is recorded before the message is published, so a failed publish is not
            // retried.
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetExperience(_key);
            return true;
        }
        else
        {
            return false;
        }
    }
    
    
    public void CreateFactionMileStonePVESystemMessage( string _mes, string _ssid, string[] _ssids, string[] _ssids_player,  string _event_name, string _level_name )
    {
		MileStoneChatEntry chat_entry 	= new MileStoneChatEntry();
		Player player = Singleton<SessionManager>.Instance.theSession.ThePlayer;
		string UserName 				= (Singleton<PlayerInfoScript>.Instance).SaveData.PlayerData.MultiplayerPlayerName;
		string UDID 					= player.playerId;
		chat_entry.UDID 				= UDID;
		chat_entry.UserName				= UserName;
		chat_entry.TargetAlliance 		= AllianceManager.Instance.PlayerAlliance.Name;
		chat_entry.AllianceId 			= AllianceManager.Instance.PlayerAlliance.ID;
		chat_entry.TimeOfSubmission 	= TFUtils.ServerTimeUtc;
        chat_entry.Type                 = ChatEntryInfo.EType.MileStone_PVE;
        chat_entry.Message              = _mes;
        chat_entry.Polarity             = ChatEntryInfo.PolarityType.Neutral;
        chat_entry.SSID                 = _ssid;
        int i=0;
        chat_entry.SSID_list = string.Empty;
        if( _ssids != null )
        {
            foreach( string id in _ssids )
            {
                if(!string.IsNullOrEmpty(id) )
                {
                    // Joins the non-empty IDs with commas and no trailing separator; a null array
                    // leaves the list empty.
                    if(i++ > 0 ){ chat_entry.SSID_list += ","; }
                    chat_entry.SSID_list += id;
                }
            }
        }
        i=0;
        chat_entry.SSID_list_Player = string.Empty;
        if( _ssids_player != null )
        {
            foreach( string id in _ssids_player )
            {
                if(!string.IsNullOrEmpty(id) )
                {
                    if(i++ > 0 ){ chat_entry.SSID_list_Player += ","; }
                    chat_entry.SSID_list_Player += id;
                }
            }
        }
                
        chat_entry.EventName            = _event_name;
        chat_entry.LevelName            = _level_name;
        // AllianceManager.Instance must exist here; callers check it first through
        // CheckFactionMileStone.
        ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).Publish( chat_entry.Serialize() );
    }
    
    public void CreateFactionMileStoneFightCardSystemMessage( string _mes, string _ssid, string _event_name, int _score )
    {
		MileStoneChatEntry chat_entry 	= new MileStoneChatEntry();
		Player player = Singleton<SessionManager>.Instance.theSession.ThePlayer;
		string UserName 				= (Singleton<PlayerInfoScript>.Instance).SaveData.PlayerData.MultiplayerPlayerName;
		string UDID 					= player.playerId;
		chat_entry.UDID 				= UDID;
		chat_entry.UserName				= UserName;
		chat_entry.TargetAlliance 		= AllianceManager.Instance.PlayerAlliance.Name;
		chat_entry.AllianceId 			= AllianceManager.Instance.PlayerAlliance.ID;
		chat_entry.TimeOfSubmission 	= TFUtils.ServerTimeUtc;
        chat_entry.Type                 = ChatEntryInfo.EType.MileStone_FC;
        chat_entry.Message              = _mes;
        chat_entry.SSID                 = _ssid;
        chat_entry.EventName            = _event_name;
        chat_entry.Score                = _score;
        chat_entry.Polarity             = ChatEntryInfo.PolarityType.Neutral;
        
        // Unlike the other milestones this is not gated on a stored key or a faction check, so
        // each call posts a message.
        ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).Publish( chat_entry.Serialize() );

    }
    
    public void CreateFactionMileStoneRosterSizeSystemMessage( string _mes, int _size, string _tex_name )
    {
		MileStoneChatEntry chat_entry 	= new MileStoneChatEntry();
		Player player = Singleton<SessionManager>.Instance.theSession.ThePlayer;
		string UserName 				= (Singleton<PlayerInfoScript>.Instance).SaveData.PlayerData.MultiplayerPlayerName;
		string UDID 					= player.playerId;
		chat_entry.UDID 				= UDID;
		chat_entry.UserName				= UserName;
		chat_entry.TargetAlliance 		= AllianceManager.Instance.PlayerAlliance.Name;
		chat_entry.AllianceId 			= AllianceManager.Instance.PlayerAlliance.ID;
		chat_entry.TimeOfSubmission 	= TFUtils.ServerTimeUtc;
        chat_entry.Type                 = ChatEntryInfo.EType.MileStone_RosterSize;
        chat_entry.Message              = _mes;
        chat_entry.Polarity             = ChatEntryInfo.PolarityType.Neutral;
        
        chat_entry.TextureName          = _tex_name;
        chat_entry.RosterSize           = _size;
        
        ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).Publish( chat_entry.Serialize() );

    }
    
    
    ChatEntryInfo CreateBaseChatEntry( )
    {
        ChatEntryInfo chat_entry 	= new ChatEntryInfo();
		Player player = Singleton<SessionManager>.Instance.theSession.ThePlayer;
		string UserName 				= (Singleton<PlayerInfoScript>.Instance).SaveData.PlayerData.MultiplayerPlayerName;
		string UDID 					= player.playerId;
		chat_entry.UDID 				= UDID;
		chat_entry.UserName				= UserName;
		chat_entry.TargetAlliance 		= AllianceManager.Instance.PlayerAlliance.Name;
		chat_entry.AllianceId 			= AllianceManager.Instance.PlayerAlliance.ID;
		chat_entry.TimeOfSubmission 	= TFUtils.ServerTimeUtc;
        return chat_entry;
    }
    
    #region Game Center STUFF

     
     void ReportGameCenterAchievementFailure(string message)
     {
     }
     
     #endregion
     
     public void ClearDailyAchievements()
     {
         foreach( GameAchievementData data in GameAchievementDataDataManager.Instance.GetDatabase() )
         {
             if(data.ResetType == AchievementResetType.Daily)
             {
                // Clears both the earned flag and the accumulated counter, so daily achievements
                // restart from zero.
                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ClearExperience(data.ID);
                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ClearExperience(data.Condition.ToString());
             }
         }
     }
    
	public void UpdatePlatformLeaderboardProgress()
	{
        if(!WPGameCenterManager.Instance.IsSignedIn())
        {
            return;
        }
        
		int totalTalent = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTotalTalentOfAllWrestlers( );
		string managedId = "YOUR_LEADERBOARD_ID";
		
		// The score is the combined talent of all wrestlers, widened to long as submitScore
		// expects.
		Prime31.PlayGameServices.submitScore( managedId, (long)totalTalent );
    }
    
    
    public override void Unload()
    {
        base.Unload ();
        // RosterSizeAchievementList is not cleared here, so entries added to it accumulate across
        // reloads.
        CurrencyAchievementList.Clear();
        LeagueProgressAchievementList.Clear();
    }
}
