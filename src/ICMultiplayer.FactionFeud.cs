/*
 * Handles server responses for rules-based event progress, consumables and the faction feud, which
 * covers rosters, teams, matchmaking, opponent claims, brawls and leaderboards. Each handler first
 * gets the response for its message type from GetMessageResponse and stops when errorCode is
 * negative, usually after logging. Otherwise it reads its payload from the enumerator's Current
 * and passes it to FactionFeudManager, RBEManager, the feud chat channel or a toast. The
 * eventsWithProgress field is filled by the progress handler and read, then cleared, by
 * OnMissionCallback, so the progress message has to arrive before that callback runs. Many
 * handlers start QueueUnifiedUpdateAndRefresh, which waits until the connection is no longer
 * blocked and then requests a UI-refreshing unified update, but only while a faction or feud
 * screen is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MisaFen;
using TMPro;
using System.Text;
using System.Security.Cryptography.X509Certificates;

public partial class ICMultiplayer : MisaFen.Singleton<ICMultiplayer> {

    //make an array of all the events with progress
    private string[] eventsWithProgress;


    /// <summary>
    /// Hands the whole progress list to RBEManager first, then records each event id so that
    /// OnMissionCallback can report analytics for exactly these events.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.ATTAIN_RULES_BASED_EVENTS_PROGRESS)]
    protected void ProcessLevelUpRBEProgress(ICMPMessageType message, List<object>.Enumerator dataEnumerator) {
        ICMessageResponse response = Instance.GetMessageResponse(message);
       
        if( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            return;
        }
        
        // The payload is expected to be a list in which each element is a dictionary holding a
        // string under "eventID".
        List<object> listRBE = (List<object>) dataEnumerator.Current;
        RBEManager.Instance.ParsePartialUpdatedRBEProgress(listRBE);

        if (listRBE.Count >= 1)
        {
            // The array is sized to the list, so a list of 3 entries fills indices 0 to 2 with the
            // ids in the same order.
            eventsWithProgress = new string[listRBE.Count];

            for (int m = 0; m < listRBE.Count; m++)
            {
                Dictionary<string, object> eventData = listRBE[m] as Dictionary<string, object>;
                eventsWithProgress[m] = ((string)eventData["eventID"]);
            }
        }
    }


    //callback when data for rbe data is fetched so achievements can be enetered as well
    private void OnMissionCallback(bool success, Dictionary<string, object> dict)
    {
        // Runs only on success and only when ids were recorded. For each id it builds a mission
        // cell from the event definition and the player's matching progress record, then reports
        // the cell to analytics as either complete or in progress.
        if (success && eventsWithProgress != null)
        {
            for (int index = 0; index < eventsWithProgress.Length; index++)
            {
                // A fresh cell is made for each id. If no event definition is found, the cell is
                // still reported with whatever default values it holds.
                MissionTileCell cell = new MissionTileCell();

                RBEEventData rbeData = DataManager<RBEEventDataManager, RBEEventData>.Instance.GetData(eventsWithProgress[index], true);

                if (rbeData != null)
                {
                    RBEUser rbeUser = null;

                    // Individual and Faction events keep rbeUser as null. The FTUE achievement,
                    // achievement and mission types look up the player's record by EventID in the
                    // matching list last kept by RBEManager. Find returns null when no record
                    // matches.
                    switch (rbeData.EventType)
                    {
                        case RBEEventType.Individual:
                            break;
                        case RBEEventType.Faction:
                            break;
                        case RBEEventType.FTUE_Achievement:
                            rbeUser = RBEManager.Instance.lastFTUE_AchievementUserData.Find(
                                m => m.EventID == rbeData.ID);
                            break;
                        case RBEEventType.Achievement:
                            rbeUser = RBEManager.Instance.lastAchievementsUserData.Find(
                                m => m.EventID == rbeData.ID);
                            break;
                        case RBEEventType.Mission:
                            rbeUser = RBEManager.Instance.lastMissionsUserData.Find(
                                m => m.EventID == rbeData.ID);
                            break;

                        default:
                            break;
                    }

                    cell.Event = rbeData;
                    cell.Progress = rbeUser;
                    // Called only after both Event and Progress are assigned, so it works from
                    // this event's definition and record.
                    cell.GetProgress();
                }

                //check for completion
                if(cell.target == cell.point)
                {
                    // Equal target and point values count as completion. For example, target 10
                    // with point 10 is tracked as "Complete", and target 10 with point 7 is
                    // tracked as "Progress".
                    WPAnalyticsManager.Instance.TrackMissionProgress(cell, "Complete");
                }else
                {
                    WPAnalyticsManager.Instance.TrackMissionProgress(cell, "Progress");
                }
            }
        }
        //empty the array
        eventsWithProgress = null;
    }


    [CommMessageHandler( ICMPMessageType.USE_CONSUMABLE)]
    protected void ProcessUseConsumable(ICMPMessageType message, List<object>.Enumerator dataEnumerator) {
        ICMessageResponse response = Instance.GetMessageResponse(message);

        if( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            return;
        }
        
        // The "as" cast gives null for anything that is not a string-keyed dictionary, and the
        // handler then returns without acting.
        Dictionary<string, object> data = dataEnumerator.Current as Dictionary<string, object>;
        if( data == null ) {
            return;
        }

        foreach(  KeyValuePair<string, object> kvp in data ) {

        }
    }

    [CommMessageHandler( ICMPMessageType.GET_FACTION_FEUD)]
    protected void ProcessGetFactionFeud( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            // On an error, any existing matchups are cleared before logging, so the manager does
            // not keep matchups from an earlier feud.
            if( FactionFeudManager.Instance != null ) {
                FactionFeudManager.Instance.ClearMatchups();
            }

            LogErrorToConsole( response, message );
            return;
        }

                
        List<object> playerFeudRosters = (List<object>) dataEnumerator.Current;
        // An empty roster list skips the feud update and only opens the feud screen with whatever
        // routing the manager has pending.
        if(playerFeudRosters.Count <= 0) {
            FactionFeudManager.Instance.DisplayFactionFeudScreen(FactionFeudManager.Instance.menuRoutingToPerform);
            return;
        }

        // Only the first roster in the list is applied. Any further entries are ignored.
        Dictionary<string, object> obj = (Dictionary<string, object>) playerFeudRosters[0];

        if( FactionFeudManager.Instance != null && obj != null ) {
            FactionFeudManager.Instance.UpdateCurrentFeud( obj );
        }
    }

    [CommMessageHandler( ICMPMessageType.SAVE_FEUD_ROSTER)]
    protected void ProcessSaveFeudRoster( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            return;
        }
        // The enumerator is advanced before reading, so the lineup id comes from the element after
        // the one Current held on entry. If there is no such element, the stored lineup id is left
        // unchanged.
        if( dataEnumerator.MoveNext() )
        {
            string lineupId = (string)dataEnumerator.Current;
            FactionFeudManager.Instance.curPlayerRoster.lineupID = lineupId;
        }
        // Lineup analytics are sent on every successful response, whether or not a lineup id was
        // present.
        WPAnalyticsManager.Instance.TrackFactionFeudLineups();
    }

    [CommMessageHandler( ICMPMessageType.DELETE_FEUD_ROSTER)]
    protected void ProcessDeleteFeudRoster( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            return;
        }
    }

    [CommMessageHandler( ICMPMessageType.GET_FEUD_ROSTERS)]
    protected void ProcessGetFeudRosters( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            return;
        }

        // This handler and the individual-roster handler both apply the same dictionary shape
        // through UpdatePlayerRoster.
        Dictionary<string, object> playerFeudRosters = (Dictionary<string, object>) dataEnumerator.Current;
        if( FactionFeudManager.Instance != null && playerFeudRosters != null ) {
            FactionFeudManager.Instance.UpdatePlayerRoster( playerFeudRosters );
        }
    }



    [CommMessageHandler(ICMPMessageType.JOIN_FEUD_MATCHMAKER)]
    protected void ProcessJoinFeudMatchmaker(ICMPMessageType message, List<object>.Enumerator dataEnumerator) {
        ICMessageResponse response = Instance.GetMessageResponse(message);

        if ( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            return;
        }


        // List<object>.Enumerator is a struct passed by value, so advancing it here changes only
        // this handler's copy and has no effect on the caller.
        dataEnumerator.MoveNext();  //attempts

        

    }


    [CommMessageHandler(ICMPMessageType.FEUD_MATCH_FOUND)]
    protected void ProcessJoinFeudMatchFound( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            return;
        }


        // After three advances, Current sits three elements past its position on entry, which is
        // where the match id is read from.
        dataEnumerator.MoveNext();  //attempts
        dataEnumerator.MoveNext();  //queuetime
        dataEnumerator.MoveNext();  //matchid

        // Convert.ToString accepts either a numeric or a string id, and it turns a null into an
        // empty string.
        string matchId = Convert.ToString(dataEnumerator.Current);

        // The match id is handed to the QueueFeudMatchFound coroutine, which is started on this
        // component.
        StartCoroutine( QueueFeudMatchFound(matchId) );

    }

    [CommMessageHandler(ICMPMessageType.NO_FEUD_MATCH_FOUND)]
    protected void ProcessNoFeudMatchFound( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            return;
        }
        
        string teamId = Convert.ToString( dataEnumerator.Current );

        // The response is acted on only when it names the player's current alliance team. Messages
        // for other teams are ignored.
        if( FactionFeudManager.Instance.curAllianceMatchup != null && FactionFeudManager.Instance.curAllianceMatchup.teamID == teamId ) {
            ChatChannelManager.Instance.GetChannel( ChatChannelType.FACTION_FEUD ).Unsubscribe();

            // Stopping by name before starting again keeps a single waiting instance of the
            // refresh coroutine started from here. The string overload is used so the stop can
            // find it by name.
            StopCoroutine("QueueUnifiedUpdateAndRefresh");
            StartCoroutine("QueueUnifiedUpdateAndRefresh");

            ToastController.ShowSimpleText( LORNETIALocalization.Get("!!FF_SEARCHING_NOT_IN_FEUD") );
        }
    }

    [CommMessageHandler(ICMPMessageType.JOIN_TEAM)]
    protected void ProcessJoinTeam( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {

        // The join attempt is marked complete before the error check, so the manager leaves its
        // pending state whether the join succeeded or failed.
        FactionFeudManager.Instance.JoinAttemptComplete();

        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            // On failure the feud state is re-queried, and the error code goes to the PvP start
            // error handling before it is logged.
            StartCoroutine("QueueUnifiedUpdateAndRefresh");
            ProcessPVPMatchStartError( response.errorCode );
            LogErrorToConsole( response, message );

            return;
        }

        FactionFeudManager.Instance.isPlayerTeamSet = true;
    }

    [CommMessageHandler(ICMPMessageType.LEAVE_TEAM)]
    protected void ProcessLeaveTeam( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {

        // As with joining, the leave attempt is marked complete before the result is known. On
        // failure, however, no refresh is queued here.
        FactionFeudManager.Instance.UnjoinAttemptComplete();

        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            ProcessPVPMatchStartError( response.errorCode );
            LogErrorToConsole( response, message );

            return;
        }

        // isPlayerTeamSet is cleared only on success, so a failed leave keeps the player counted
        // as being on a team.
        FactionFeudManager.Instance.isPlayerTeamSet = false;
    }

    [CommMessageHandler(ICMPMessageType.UPDATE_TEAM)]
    protected void ProcessUpdateTeam( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            return;
        }

        // A refresh is queued only when there is no current alliance matchup yet, so the missing
        // matchup can be fetched.
        if( FactionFeudManager.Instance.curAllianceMatchup == null ) {
            StartCoroutine("QueueUnifiedUpdateAndRefresh");
        }
    }

    [CommMessageHandler(ICMPMessageType.GET_CURRENT_TEAM)]
    protected void ProcessGetCurrentTeam(ICMPMessageType message, List<object>.Enumerator dataEnumerator) {
       
        ICMessageResponse response = Instance.GetMessageResponse(message);

        if ( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            return;
        }

    }

    [CommMessageHandler(ICMPMessageType.FF_CLAIM_OPPONENT)]
    protected void ProcessClaimOpponent( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            // A failed claim triggers a refresh so the UI shows the server's actual claim state. A
            // successful claim does nothing more here.
            StartCoroutine("QueueUnifiedUpdateAndRefresh");
            return;
        }

    }

    [CommMessageHandler(ICMPMessageType.FF_CLAIM_OPPONENT_BROADCAST)]
    protected void ProcessClaimOpponentBroadcast( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            return;
        }

        string opponentId = (string) dataEnumerator.Current;
        dataEnumerator.MoveNext();

        // Other teams' claim broadcasts trigger a refresh whenever the player has an alliance
        // matchup. The opponent id that was read does not affect this choice.
        if( FactionFeudManager.Instance.curAllianceMatchup != null ) {
            StartCoroutine("QueueUnifiedUpdateAndRefresh");
        }
    }

    [CommMessageHandler(ICMPMessageType.FF_RELEASE_OPPONENT)]
    protected void ProcessReleaseOpponent( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            // A failed release refreshes from the server, the same as a failed claim.
            StartCoroutine("QueueUnifiedUpdateAndRefresh");
            return;
        }

    }

    [CommMessageHandler(ICMPMessageType.FF_RELEASE_OPPONENT_BROADCAST)]
    protected void ProcessReleaseOpponentBroadcast( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            return;
        }

        string opponentId = (string) dataEnumerator.Current;
        dataEnumerator.MoveNext();

        // Release broadcasts follow the same rule as claim broadcasts: refresh whenever an
        // alliance matchup exists.
        if( FactionFeudManager.Instance.curAllianceMatchup != null ) {
            StartCoroutine("QueueUnifiedUpdateAndRefresh");
        }
    }

    [CommMessageHandler(ICMPMessageType.FF_GET_TEAM_DATA)]
    protected void ProcessGetFFTeamData( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );

            // If we don't have team data, we may still be in the queue--check again.
            if( FactionFeudManager.Instance != null ) {
                // An error is treated as possibly still waiting in the queue, so the pending team
                // is requested again.
                FactionFeudManager.Instance.GetPendingTeamFromServer();
            }

            return;
        }

        Dictionary<string, object> data = (Dictionary<string, object>) dataEnumerator.Current;

        // A null or empty dictionary clears the alliance matchup and asks for the pending team,
        // the same way as the error path.
        if( data == null || data.Count <= 0 ) {
            if( FactionFeudManager.Instance != null ) {
                FactionFeudManager.Instance.ClearAllianceMatchup();

                // If we don't have team data, we may still be in the queue--check again.
                FactionFeudManager.Instance.GetPendingTeamFromServer();
            }

            return;
        }

        // Missing keys give an empty string for the ids and false for is_active, so an absent
        // opponent_id behaves the same as an empty one below.
        string opponentId = TFUtils.LoadString( data, "opponent_id", string.Empty );
        string teamId = TFUtils.LoadString( data, "team_id", string.Empty );
        bool isTeamActive = TFUtils.LoadBool( data, "is_active", false );

        if( FactionFeudManager.Instance != null && data != null ) {
            // This branch covers a null opponent, or an empty opponent on an active team, and
            // calls HandleTeamData only when the team id matches tempTeamID. It does not return,
            // so control also reaches the HandleTeamData call at the end of this block.
            if( opponentId == null || ( opponentId == string.Empty && isTeamActive == true ) ) {
                if( teamId != null && teamId != string.Empty && teamId == FactionFeudManager.Instance.tempTeamID ) {
                    FactionFeudManager.Instance.HandleTeamData( data );
                    ChatChannelManager.Instance.GetChannel( ChatChannelType.FACTION_FEUD ).Unsubscribe();

                }            
            }
            else if( !string.IsNullOrEmpty( opponentId ) && !string.IsNullOrEmpty( teamId ) && !isTeamActive ) {
                FactionFeudManager.Instance.SetPreviousTeams( data );
                return;
            }
            else if( string.IsNullOrEmpty( opponentId ) && !string.IsNullOrEmpty( teamId ) && !isTeamActive ) {
                FactionFeudController factionFeudScreen = UIManager.Instance.TryGetScreen<FactionFeudController>();
                if( factionFeudScreen != null ) {
                    factionFeudScreen.FlagPreviousTeamsComplete();
                }

                return;
            }
            
            // Reached in every other case. For example, {opponent_id:"o1", team_id:"t1",
            // is_active:true} matches none of the three branches above and comes straight here.
            FactionFeudManager.Instance.HandleTeamData( data );

            
        }
        else {
            if( FactionFeudManager.Instance != null ) {
                // If we don't have team data, we may still be in the queue--check again.
                FactionFeudManager.Instance.GetPendingTeamFromServer();

                FactionFeudManager.Instance.ClearAllianceMatchup();
            }

            return;
        }
    }

    [CommMessageHandler(ICMPMessageType.GET_BRAWL_PROGRESS)]
    protected void ProcessGetBrawlProgress( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            return;
        }

        Dictionary<string, object> data = (Dictionary<string, object>) dataEnumerator.Current;

        StringBuilder worksBuilder = new StringBuilder();
        worksBuilder.Append("SCS: BRAWL PROGRESS");
        foreach( string key in data.Keys ) {
            worksBuilder.Append("\n\"" + key + "\" :  ");
            if( data[key] != null ) {
                if( data[key].GetType() == typeof(Dictionary<string, object>) ) {
                    Dictionary<string, object> metrics = TFUtils.LoadDict( data, key );

                    foreach( string innerKey in metrics.Keys ) {
                        worksBuilder.Append( "\n>> \"" + innerKey + "\" : " + metrics[innerKey] );
                    }
                }
                else {
                    worksBuilder.Append(data[key].ToString()); 
                }
            }
            else {
                worksBuilder.Append( "null" );
            }
        }
        

        // The brawl counts as active only when start_ts is present and loads as 0 or more. A
        // missing key keeps -1, and the handler returns without updating any matchup or screen.
        bool isBrawlActive = false;
        long startTimestamp = -1;
        if( data.ContainsKey("start_ts") ) {
            startTimestamp = TFUtils.LoadLong( data, "start_ts" );
        }

        if( startTimestamp > -1 ) {
            isBrawlActive = true;
        }

        if( !isBrawlActive ) {
            return;
        }

        if( FactionFeudManager.Instance.curAllianceMatchup != null ) {
            // The alliance matchup is updated with the raw progress dictionary, and then its brawl
            // start time is set from start_ts.
            FactionFeudManager.Instance.curAllianceMatchup.UpdateMatchupProgress( data );
            if( startTimestamp != -1 ) {
                FactionFeudManager.Instance.curAllianceMatchup.SetBrawlStartTime( startTimestamp );
            }
        }



        if( FactionFeudManager.Instance.curOpponentMatchup != null ) {
            
            // The opponent matchup gets the same dictionary with the second argument set to true,
            // and then the same start time.
            FactionFeudManager.Instance.curOpponentMatchup.UpdateMatchupProgress( data, true );
            if( startTimestamp != -1 ) {
                FactionFeudManager.Instance.curOpponentMatchup.SetBrawlStartTime( startTimestamp );
            }
        }

        // The screen is shown with any routing the manager has pending only after both matchups
        // are updated, so it draws the new progress.
        FactionFeudManager.Instance.DisplayFactionFeudScreen(FactionFeudManager.Instance.menuRoutingToPerform);
        FactionFeudManager.Instance.DebugRedrawFactionFeudData();
    }

    [CommMessageHandler(ICMPMessageType.FF_END_MATCH_BROADCAST)]
    protected void ProcessEndFeudMatch( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            return;
        }

        string teamId = (string) dataEnumerator.Current;
    

        // Unlike the end-brawl broadcast, this refreshes for any team's match end whenever an
        // alliance matchup exists, without comparing team ids.
        if( FactionFeudManager.Instance.curAllianceMatchup != null ) {
            StartCoroutine("QueueUnifiedUpdateAndRefresh");
        }
    }

    [CommMessageHandler(ICMPMessageType.FF_END_BRAWL)]
    protected void ProcessEndBrawl( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            return;
        }
    }

    [CommMessageHandler(ICMPMessageType.FF_END_BRAWL_BROADCAST)]
    protected void ProcessEndBrawlBroadcast( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            return;
        }

        string teamId = (string) dataEnumerator.Current;
        dataEnumerator.MoveNext();

        FactionFeudMatchup alliance = FactionFeudManager.Instance.curAllianceMatchup;

        if( alliance != null ) {
            // The toast is shown at most once, when any member of the current alliance is the
            // player. This happens even if the broadcast concerns a different team.
            foreach( FactionFeudMember ally in alliance.members ) {
                if( ally != null && ally.isPlayer == true ) {
                    ToastController.ShowSimpleText(LORNETIALocalization.Get("!!FF_MSG_BRAWL_ENDED"));
                    break;
                }
            }

            // The refresh and the leaving of the feud chat happen only when the broadcast is for
            // the player's own alliance team.
            if(alliance.teamID == teamId) {
                StartCoroutine("QueueUnifiedUpdateAndRefresh");

                ChatChannelManager.Instance.GetChannel( ChatChannelType.FACTION_FEUD ).Unsubscribe();
            }
        }
    }

    [CommMessageHandler(ICMPMessageType.FF_GET_INDIVIDUAL_ROSTER)]
    protected void ProcessGetIndividualRoster( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            // An error falls back to clearing matchups and creating an empty roster, without
            // logging, so the roster views still have an object to show.
            if( FactionFeudManager.Instance != null ) {
                FactionFeudManager.Instance.ClearMatchups();
                FactionFeudManager.Instance.CreateEmptyRoster();
            }

            return;
        }

        Dictionary<string, object> playerFeudRosters = (Dictionary<string, object>) dataEnumerator.Current;

        if( FactionFeudManager.Instance != null && playerFeudRosters != null ) {
            FactionFeudManager.Instance.UpdatePlayerRoster( playerFeudRosters );

           
        } else if (FactionFeudManager.Instance != null)
        {
            // A null payload gets the same empty-roster fallback as an error.
            FactionFeudManager.Instance.ClearMatchups();
            FactionFeudManager.Instance.CreateEmptyRoster();
        }

        FactionFeudManager.Instance.DebugRedrawFactionFeudData();
    }

    [CommMessageHandler(ICMPMessageType.GET_FEUD_LEADERBOARD)]
    protected void ProcessGetFactionFeudLeaderboard( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        // Leaderboard errors return silently, with nothing logged or cleared.
        if( response.errorCode < 0 ) {
            return;
        }

        List<object> obj = (List<object>) dataEnumerator.Current;

        if( FactionFeudManager.Instance != null && obj != null ) {
            FactionFeudManager.Instance.UpdateLeaderboard( obj );
            // Applying the faction leaderboard is followed by a request for the player's own
            // leaderboard entry, whose response arrives in ProcessGetFactionFeudUserLeaderboard.
            FactionFeudManager.Instance.GetFactionFeudUserLeaderboard();
        }
    }

    [CommMessageHandler(ICMPMessageType.FF_GET_USER_LEADERBOARD)]
    protected void ProcessGetFactionFeudUserLeaderboard( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            return;
        }

        List<object> obj = (List<object>) dataEnumerator.Current;

        if( FactionFeudManager.Instance != null && obj != null ) {
            FactionFeudManager.Instance.UpdateUserLeaderboard( obj );
            // The user leaderboard data is stored first and then used to fill the list, so the
            // list is built from the new entries.
            FactionFeudManager.Instance.FactionFeudUserLeaderboardPopulate();
            FactionFeudManager.Instance.DebugRedrawFactionFeudData();
        }
    }

    [CommMessageHandler(ICMPMessageType.FF_GET_PENDING_TEAM_DATA)]
    protected void ProcessGetPendingTeamData( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
        ICMessageResponse response = Instance.GetMessageResponse( message );

        if( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            return;
        }

        Dictionary<string, object> data = (Dictionary<string, object>) dataEnumerator.Current;

        if( FactionFeudManager.Instance != null && data != null ) {
            // The payload's keys are used as roster ids, and the full dictionary is passed along
            // so the manager can look up each roster by id.
            List<string> rosterIds = data.Keys.ToList<string>();
            FactionFeudManager.Instance.GetPendingTeam(rosterIds, data);
            ChatChannelManager.Instance.GetChannel( ChatChannelType.FACTION_FEUD ).Unsubscribe();
        }
        FactionFeudManager.Instance.DebugRedrawFactionFeudData();
    }

	[CommMessageHandler(ICMPMessageType.TEAM_JOINED_MATCHMAKER)]
	protected void ProcessTeamJoinedMatchmaker( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
		ICMessageResponse response = Instance.GetMessageResponse( message );

		if( response.errorCode < 0 ) {
			LogErrorToConsole( response, message );
			return;
		}

        // The team id is read from Current, and then the enumerator is advanced so the next
        // element can be read as the match id.
        string teamId = (string) dataEnumerator.Current;
        dataEnumerator.MoveNext();

		string matchId = (string) dataEnumerator.Current;

        ToastController.ShowSimpleText(LORNETIALocalization.Get("!!FF_MSG_TEAM_FULL"));

		// The match id goes to the QueueJoinedMatchmaker coroutine after the team-full toast is
		// shown.
		StartCoroutine( QueueJoinedMatchmaker(matchId) );

	}

    [CommMessageHandler(ICMPMessageType.UPDATE_TRAINERS)]
    protected void ProcessUpdateTrainers(ICMPMessageType message, List<object>.Enumerator dataEnumerator) {
        ICMessageResponse response = Instance.GetMessageResponse(message);

        if ( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            return;
        }

        List<object> dat = (List<object>) dataEnumerator.Current;

        // Each element is cast to a dictionary and applied as a wrestler update. The PvP data is
        // rebuilt after every element whose update returns true, so one message can rebuild it
        // several times.
        foreach(object obj in dat) {
            if(MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ProcessUpdateWrestler((Dictionary<string, object>) obj)) {
                MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.UpdatePvPData();
            }
        }
    }

    [CommMessageHandler(ICMPMessageType.FF_GET_FEUD_STATE)]
    protected void ProcessGetFeudState(ICMPMessageType message, List<object>.Enumerator dataEnumerator) {
        ICMessageResponse response = Instance.GetMessageResponse(message);

        if ( response.errorCode < 0 ) {
            LogErrorToConsole( response, message );
            return;
        }

        Dictionary<string, object> data = (Dictionary<string, object>) dataEnumerator.Current;
        
        // The unified payload is parsed before the callback runs, so the callback works on the
        // state that was just parsed.
        FactionFeudManager.Instance.ParseUnifiedUpdate( data );
        FactionFeudManager.Instance.UnifiedUpdateCallback();
    }







    /// <summary>
    /// The screens are looked up only once, at the start. If neither screen is open the coroutine
    /// ends at once; if a screen closes while waiting, the update is still requested. The loop
    /// yields one frame at a time until IsBlocked returns false, then requests an update with the
    /// RefreshUI flag.
    /// </summary>
    public IEnumerator QueueUnifiedUpdateAndRefresh() {
        FactionHomeController factionHomeScreen = UIManager.Instance.TryGetScreen<FactionHomeController>();
        FactionFeudController feudHomeScreen = UIManager.Instance.TryGetScreen<FactionFeudController>();

        if( factionHomeScreen == null && feudHomeScreen == null ) {
            yield break;
        }

        while ( Instance.IsBlocked() ) {
            yield return null;
        }

        FactionFeudManager.Instance.UnifiedUpdate(FactionFeudManager.UnifiedUpdateCallbackFlag.RefreshUI);
    }


    /// <summary>
    /// Same wait and screen check as QueueUnifiedUpdateAndRefresh, but it passes the caller's flag
    /// to UnifiedUpdate instead of always passing RefreshUI.
    /// </summary>
    public IEnumerator QueueUnifiedUpdate(FactionFeudManager.UnifiedUpdateCallbackFlag flag) {
        FactionHomeController factionHomeScreen = UIManager.Instance.TryGetScreen<FactionHomeController>();
        FactionFeudController feudHomeScreen = UIManager.Instance.TryGetScreen<FactionFeudController>();

        if( factionHomeScreen == null && feudHomeScreen == null ) {
            yield break;
        }

        while ( Instance.IsBlocked() ) {
            yield return null;
        }

        FactionFeudManager.Instance.UnifiedUpdate(flag);
    }
}
