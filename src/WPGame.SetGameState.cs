/*
 * Runs the battle turn flow as a state machine. SetGameState records the new state and its start
 * time, then runs that state's entry actions, and several of those actions call SetGameState again
 * to move straight on. Player 1 (Players[0]) and player 2 (Players[1]) follow the same path:
 * cooldown, turn banner (where passive abilities are queued), turn start, random-color gems,
 * countdown gems, then a human or CPU turn chosen with IsCPU. The AnimationDone_ methods run after
 * board or ability animations. Each one applies pending damage, then picks the next state by
 * comparing the current pin, submission and ladder flags with their wasPinned, wasInSubmission and
 * wasInLadderState snapshots. Passive abilities go through passiveAbilityQueue, which
 * SetPassiveAbilityState fills and ProcessPassiveAbilityState empties one ability at a time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using MisaFen;
using CodeStage.AntiCheat.ObscuredTypes;

public partial class WPGame : Singleton< WPGame >
{
	/// <summary>
	/// Sets mGameState without checking whether it is already the current state, so calling it
	/// again with the same state still runs the entry actions and resets gameStateStartTime. Nested
	/// calls from inside the switch overwrite mGameState again, so after P1Cooldown returns the
	/// stored state is P1TurnBanner.
	/// </summary>
	public void SetGameState( GameState state )
	{
		// Gem info is hidden only when the game leaves a human or CPU turn state for a different
		// state. Re-entering P1Turn from P1Turn keeps it shown.
		if (state != mGameState) 
		{
			if (mGameState == GameState.P1Turn || mGameState == GameState.P2Turn) 
			{
				MisaFen.Singleton<BattleHudController>.Instance.HideGemInfo();
			}		
		}
		
		// The new state is stored before the switch runs, so anything the entry actions call reads
		// the new state, not the old one.
		mGameState = state;

		// Uses scaled game time, so pausing through timeScale also pauses how long a state appears
		// to have lasted.
		gameStateStartTime = Time.time;
		
		// Runs on every transition, before any entry action, including transitions that
		// immediately chain into another state.
		CleanupBroadcastExtraTurn();
		
		switch( state )
		{
			case GameState.Idle:
				{
					Show3DScene(true);
	            }
	            break;
	            
			case GameState.P1Cooldown:
	            {
					// P1Cooldown is a pass-through state. It lowers cooldowns and then jumps
					// straight to the banner within the same call.
					CoolDownAbilities( Players[0] );
					SetGameState( GameState.P1TurnBanner );
	            }
	            break;
	        case GameState.P1TurnBanner:
	            {
					// When the player is pinned or in submission, no TurnStart passives are
					// queued, and whatever passive phase and queue were already set stay as they
					// are.
					if( !Players[0].pinned && !Players[0].inSubmission )
					{
						SetPassiveAbilityState( AbilityBattlePhase.TurnStart, PlayerType.User );
					}
	            }
	            break;
	        case GameState.P1TurnStart:
	            {
					// Pin state is cleared before OnStartTurn, so the turn-start logic sees the
					// player after any kick-out.
					ClearPinStateAfterKickedoutByMove();
	            	OnStartTurn( Players[0] );
	            	StartCoroutine(UpdateStatusDisplayCoroutine());
	            }
	            break;
			case GameState.P1TurnContinue:
	            {
					// Writes the state directly instead of calling SetGameState(P1Turn). This
					// resumes the turn without running the P1Turn entry actions again
					// (OnStartTurn, tutorials, the pin-loss check); only the HUD is shown again.
					mGameState = GameState.P1Turn;
					MisaFen.Singleton<BattleHudController>.Instance.ShowPlayersTurnHUD( true );
	            }
	            break;
			case GameState.P1RandomColorGems:
	            {
					//returns false when all the random color gems have been sprung into action
					if(!PZGameBoard.Instance.ProcessRandomColorGems())
					{
						// When ProcessRandomColorGems returns true, the state stays
						// P1RandomColorGems. When it returns false, the countdown stage starts,
						// with the CPU or human turn setter as its completion callback.
						SetP1CountdownGems( IsCPU(0) ? new System.Action<System.Action>(SetP1AI) : new System.Action<System.Action>(SetP1Turn), null);
					}
	            }
	            break;
			case GameState.P1CountdownGems:
	            {
					//returns false when all the countdown gems have been sprung into action
					if(!PZGameBoard.Instance.ProcessNextCountdownGem(GameState.P1CountdownGems) )
					{
						// A completion callback registered through SetP1CountdownGems takes
						// priority over the default CPU or human turn choice.
						if (countdownGemsDoneCallback != null) 
						{
							// The callback is copied and the field cleared before it is invoked.
							// That way it runs once, and if it registers a new callback, the new
							// one is not wiped afterwards.
							System.Action<System.Action> tempCountdownDone = countdownGemsDoneCallback;
							countdownGemsDoneCallback = null;
							// The stored parameter is cast with "as", so a value that is not an
							// Action reaches the callback as null.
							tempCountdownDone(countdownGemsDoneCallbackParam as System.Action);						
						}
						else if (IsCPU(0))
						{
							SetP1AI(null);
						}
						else
						{
							SetP1Turn(null);
						}
					}
	            }
	            break;
		
			case GameState.P1Turn:
			case GameState.P1AI:
	            {
					// Set the first time player 1 reaches either turn state, and left true after
					// that.
					if (!IsWPGameInitDone) 
					{
						IsWPGameInitDone = true;
					}

					// Only the human turn state starts player tutorial steps, and only while FTUE
					// is incomplete. The steps are requested in this fixed order on every such
					// turn, and TutorialController decides which one, if any, actually starts.
					if (state == GameState.P1Turn && !MisaFen.Singleton<TutorialController>.Instance.IsFTUEComplete()) 
					{
						if (UIManager.Instance.FTUE_V2) 
						{
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_v2_IntroStart");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_v2_ExplainPlayerDamage");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_v2_AbilityReady");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_v2_ExplainAbilityEffect");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_v2_ExplainFinisher");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_v2_ExplainDomination");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_v2_ExplainDominationBreak");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight4_v2_SwitchOutro");
						}
						else 
						{
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_StartTurn");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_PlayMove2");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_PlayMove3");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_ExplainWildcard");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_UseAbility1");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_PlayMove5");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_UseAbility2");

							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight2_Begin");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight2_PlayMove2");
							if (TutorialController.Func_IsNonFinisherAbilityReady(string.Empty)) 
							{
								MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight2_UseNonFinisher");
							}
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight2_AbilityDone");
							if (Players[0].IsFinisherReady()) 
							{
								MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight2_UseFinisher");
								MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight3_UseFinisher1");
								MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight3_UseFinisher2");
								MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight4_UseFinisher");
							}
							if (Players[0].pinned) 
							{
								MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight4_PlayerPinned");
							}
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight4_PlayerTurn4");
							// The tag tutorial is offered only once playerSwitchCounter has
							// counted down to zero or below.
							if (playerSwitchCounter <= 0) 
							{
								MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight3_TagReady");
							}
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight3_ExplainPartnerSave");
						}
					}

					OnStartTurn( Players[0] );

					// A pinned player at zero HP with pin counts left loses this turn instead of
					// playing it. For example, pinnedCounter 2 becomes 1, the puzzle is forced to
					// Ready, and the state moves to P1TurnLose without showing the turn HUD.
					if(Players[0].pinned == true && Players[0].HP <= 0 && Players[0].pinnedCounter > 0)
					{
						Players[0].pinnedCounter--;
						PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Ready, true);
						SetGameState(GameState.P1TurnLose);
					}
					else
					{
					// Reached only when the pin-loss check above does not apply.
					MisaFen.Singleton<BattleHudController>.Instance.ShowPlayersTurnHUD( true );
					}
	            }
				break;
				
	        case GameState.P1PlayingMove:
	            {
					// On an invalid move the turn HUD stays visible, so the player can try again.
					if (!PZGame.Instance.IsPuzzleStateInvalidMove())
					{
	            	MisaFen.Singleton<BattleHudController>.Instance.ShowPlayersTurnHUD( false );
					}
	            }
	            break;
			case GameState.P2Cooldown:
				{
					CoolDownAbilities( Players[1] );
					SetGameState( GameState.P2TurnBanner );
	            }
	            break;
	        case GameState.P2TurnBanner:
	            {
					if( !Players[1].pinned && !Players[1].inSubmission )
					{
						SetPassiveAbilityState( AbilityBattlePhase.TurnStart, PlayerType.Opponent );
					}
	            }
	            break;
	        case GameState.P2TurnStart:
	            {
					ClearPinStateAfterKickedoutByMove();
	            	OnStartTurn( Players[1] );
		            StartCoroutine(UpdateStatusDisplayCoroutine());
	            }
	            break;
			case GameState.P2TurnContinue:
	            {
					// Unlike P1TurnContinue, this only writes the state and shows no HUD.
					mGameState = GameState.P2Turn;
	            }
	            break;
	        
			case GameState.P2RandomColorGems:
	            {
					//returns false when we've processed all the random gems
					if(!PZGameBoard.Instance.ProcessRandomColorGems())
					{
						// Same hand-off as player 1, using player 2's CPU check and turn setters.
						SetP2CountdownGems( IsCPU(1) ? new System.Action<System.Action>(SetP2AI) : new System.Action<System.Action>(SetP2Turn), null);
					}
	            }
	            break;
			case GameState.P2CountdownGems:
	            {
					//returns false when we've processed all the countdown gems
					if(!PZGameBoard.Instance.ProcessNextCountdownGem(GameState.P2CountdownGems) )
					{
						// The pending callback is shared with player 1's countdown stage and is
						// cleared the same way before it is invoked.
						if (countdownGemsDoneCallback != null) 
						{
							System.Action<System.Action> tempCountdownDone = countdownGemsDoneCallback;
							countdownGemsDoneCallback = null;
							tempCountdownDone(countdownGemsDoneCallbackParam as System.Action);						
						}
						else if (IsCPU(1))
						{
							SetP2AI(null);
						}
						else
						{
							SetP2Turn(null);
						}
					}
	            }
	            break;
			case GameState.P2Turn:
			case GameState.P2AI:
	            {
					// Unlike player 1, these tutorial steps run for both P2Turn and P2AI.
					if (!MisaFen.Singleton<TutorialController>.Instance.IsFTUEComplete()) 
					{
						if (UIManager.Instance.FTUE_V2) 
						{
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_v2_ExplainDamage");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_v2_ExplainAbility");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_v2_ExplainOpponentAbility");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight2_v2_ExplainDomination2");
						}
						else 
						{
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_ExplainDamage");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_OpponentPinned");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_ExplainPin");
							if (!Players[1].pinned) 
							{
								MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_ExplainPinKickout");
							}
							MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight4_OpponentsTurn");
						}
					}

					OnStartTurn( Players[1] );
					// Same pin-loss rule as player 1, but there is no HUD call when it does not
					// apply.
					if(Players[1].pinned == true && Players[1].HP <= 0 && Players[1].pinnedCounter > 0)
					{
						Players[1].pinnedCounter--;
						PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Ready, true);
						SetGameState(GameState.P2TurnLose);
					}	
	            }
				break;
				
	        case GameState.P2PlayingMove:
	            {
	            }
	            break;

	        case GameState.UpdateStatusDisplay:
	            {
	            }
	            break;
			
	        case GameState.P1Ability:
	            {
					Show3DScene(true);
					// Both ability states show the 3D scene and then run the same end-turn
					// broadcast check; which player acted is not passed along.
					CheckBroadcastAbilityEndTurn();					
	            }
	            break;
	        case GameState.P2Ability:
	            {
					Show3DScene(true);
					CheckBroadcastAbilityEndTurn();
	            }
	            break;
			case GameState.P1Defeated:
	            {

	            }
	            break;
			case GameState.P2Defeated:
	            {
	            }
	            break;
	            
	        case GameState.HealthCountdown:
	            {
					// The flag is set and player 1's turn-start logic runs, whichever player was
					// active before.
					isInHealthCountdown = true; 
					OnStartTurn( Players[0] );
	            }
	            break;

	        case GameState.P1TagSwitch:
	        	{
					Show3DScene(true);
	        	PlayerState playerSwitching = Players[0];
  
	        	// The outgoing wrestler leaves the pin before the switch animation. The animation
	        	// flag is true for player 1 and false for player 2.
	        	ExitPin(playerSwitching);
	        	TriggerTagSwitchAnimationSequence(true);
			    MisaFen.Singleton<BattleHudController>.Instance.CloseAllSSInfoPopup(false);
				// CharacterSwitchTagAnimationCallback runs when the wrestler animation sequence
				// finishes, and it is what moves the battle on after the tag.
				MisaFen.Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback( new EventDelegate.Callback(CharacterSwitchTagAnimationCallback) );
	        	break;
	        	}
	        case GameState.P2TagSwitch:
	        	{
					Show3DScene(true);
	        	PlayerState playerSwitching = Players[1];

	  
	        	ExitPin(playerSwitching);
	        	TriggerTagSwitchAnimationSequence(false);
			    MisaFen.Singleton<BattleHudController>.Instance.CloseAllSSInfoPopup(false);
				MisaFen.Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback( new EventDelegate.Callback(CharacterSwitchTagAnimationCallback) );
	       	break;
	        	}

	        case GameState.P1ForceTag:
	        	{
					Show3DScene(true);
	        		// A forced tag skips ExitPin and the popup closing that a voluntary tag switch
	        		// does, and it reuses the same finish callback.
	        		TriggerForceTagAnimationSequence(true);
					MisaFen.Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback( new EventDelegate.Callback(CharacterSwitchTagAnimationCallback) );
	        	break;
	        	}
	        case GameState.P2ForceTag:
	        	{
					Show3DScene(true);
	        		TriggerForceTagAnimationSequence(false);
					MisaFen.Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback( new EventDelegate.Callback(CharacterSwitchTagAnimationCallback) );
	        	break;
	        	}
      			    
            case GameState.P1TurnLose:
			case GameState.P2TurnLose:
	            {
	            }
	            break;
	        case GameState.P1Victory:
	            {
					// Marks the match over before analytics and tutorials, so later checks of
					// isMatchOver already see the finished match.
					isMatchOver = true;
					Show3DScene(true);

					WPAnalyticsManager.Instance.SetBattleDurationForBattleDataTrack();

					// In AI-vs-AI logging, the winner's stats are flagged if they exist. End time
					// is recorded in both scaled and real time before the log is saved.
					if (enableAIvsAILogging)
					{
						AIvsAIWrestlerStats winStat = GetAIvsAIWrestlerStats(Players[0]);
						if (winStat != null)
						{
							winStat.win = true;
						}
						aivsaiLogInfo.gameEndTime_gametime = Time.time;
						aivsaiLogInfo.gameEndTime_realtime = Time.realtimeSinceStartup;
						SaveAIvsAILogFile();
					}
					if (!MisaFen.Singleton<TutorialController>.Instance.IsFTUEComplete()) 
					{
						if (UIManager.Instance.FTUE_V2) 
						{
							MisaFen.Singleton<TutorialController>.Instance.StartTutorial("Fight1_v2_Win");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorial("Fight2_v2_Win");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorial("Fight3_v2_Win");
							MisaFen.Singleton<TutorialController>.Instance.StartTutorial("Fight4_v2_Win");
						}
                        else  
                        {
							// Each older-flow Done tutorial starts only when no tutorial is active
							// and the matching tutorial quest is in progress.
							if (!MisaFen.Singleton<TutorialController>.Instance.IsAnyTutorialActive() && IsInTutorialQuest( 1 )) 
							{
								MisaFen.Singleton<TutorialController>.Instance.StartTutorial("Fight1_Done");
							}

							if (!MisaFen.Singleton<TutorialController>.Instance.IsAnyTutorialActive() && IsInTutorialQuest(2)) 
							{
								MisaFen.Singleton<TutorialController>.Instance.StartTutorial("Fight2_Done");
							}

							if (!MisaFen.Singleton<TutorialController>.Instance.IsAnyTutorialActive() && IsInTutorialQuest(3)) 
							{
								MisaFen.Singleton<TutorialController>.Instance.StartTutorial("Fight3_Done");
							}

							// If Fight4's board setup step is done but the block is not, the
							// remaining earlier Fight4 steps are completed first, so Fight4_Done
							// can start.
							if (!MisaFen.Singleton<TutorialController>.Instance.IsBlockComplete("Fight4") && MisaFen.Singleton<TutorialController>.Instance.IsTutorialComplete("Fight4_SetupBoard")) 
							{
								MisaFen.Singleton<TutorialController>.Instance.CompletePrevTutorialsInBlock("Fight4_Done");
								MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight4_Done");
							}
						}
					}
				
					CheckAIvsAISettings();
                }
	            break;
				
      		case GameState.P2Victory:
	            {
					// Player 2's victory hides the power-move banner when its controller exists,
					// and starts no tutorials.
					isMatchOver = true;
					Show3DScene(true);
					WPAnalyticsManager.Instance.SetBattleDurationForBattleDataTrack();
					if (MisaFen.Singleton<BattleMessagesController>.HasInstance)
					{
						MisaFen.Singleton<BattleMessagesController>.Instance.HideBannerPowerMove();
					}
					if (enableAIvsAILogging)
					{
						AIvsAIWrestlerStats winStat = GetAIvsAIWrestlerStats(Players[1]);
						if (winStat != null)
						{
							winStat.win = true;
						}
						aivsaiLogInfo.gameEndTime_gametime = Time.time;
						aivsaiLogInfo.gameEndTime_realtime = Time.realtimeSinceStartup;
						SaveAIvsAILogFile();
					}
					CheckAIvsAISettings();
	            }
				break;

			case GameState.P1InvalidMove:
				{
					
				}
				break;

			case GameState.Intro:
				{
					// The label fix runs only when a LootGemCounter instance exists.
					if (LootGemCounter.HasInstance)
						LootGemCounter.Instance.HACKFixLabel();
				}
				break;
		}
		
	}

	/// <summary>
	/// nextSwtichIndex flips between 0 and 1 (0 becomes 1, 1 becomes 0). The tag data is always
	/// built for the opponent whatever isUser is, and isUser only picks the side of the animation.
	/// </summary>
	public void DebugSwitchCharacter (bool isUser)
	{
		nextSwtichIndex++;
		nextSwtichIndex %= 2;
		mTagData = new TagData( PlayerType.Opponent, nextSwtichIndex, false, false );
		TriggerTagSwitchAnimationSequence( isUser );
		MisaFen.Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback( new EventDelegate.Callback(CharacterSwitchTagAnimationCallback) );
	}
	
	/// <summary>
	/// No cooldown is lost on the player's first turn (TurnCount 0) or while pinned or in
	/// submission. Null slots in either set are skipped.
	/// </summary>
	private void CoolDownAbilities( PlayerState player )
	{
		if (player.TurnCount > 0 && !player.pinned && !player.inSubmission) 
		{
			foreach( AbilityState state in player.AbilitySet ) 
			{
				if( state != null ) 
					state.DecrementCooldown();            
			}
		    foreach( AbilityState state in player.PassiveAbilitySet ) 
			{
				if( state != null )
                	state.DecrementCooldown();
            }
		}
	}
	
	/// <summary>
	/// Runs after the random-color gem animation and applies damage first. The checks then go in
	/// order: newly pinned, pin broken, newly in submission, submission broken, opponent pinned,
	/// opponent in submission, and finally normal play. The first match decides the next state.
	/// </summary>
	void AnimationDone_P1RandomColorGems()
	{
		ApplyCalculatedDamage();			
		
		if( Players[0].pinned && !wasPinned ) 
			SetP1TurnStart();
		else if( wasPinned && !Players[0].pinned )
		{
			// Idle is set before the break-pin HUD sequence, so no turn state is active while it
			// plays. SetP1TurnBanner, passed as the finish callback, restarts the turn.
			SetGameState( GameState.Idle );
			MisaFen.Singleton<BattleHudController>.Instance.BreakPinned(Players[0].Type, new EventDelegate.Callback(SetP1TurnBanner));
			IncrementTurnCount(0);
			DecrementSwitchCounter(0);
		}			
		else if( Players[0].inSubmission && !wasInSubmission )
			SetP1TurnStart();
		else if( wasInSubmission && !Players[0].inSubmission ) 
		{
			// When a submission ends while the pin meter still shows player 1 pinned, a pin event
			// starts instead of the break-submission sequence.
			if (PinMeter.Instance.IsPlayerPinned(0))
			{
				StartPinEvent( Players[0] );
			}
			else
			{
				SetGameState( GameState.Idle );
				MisaFen.Singleton<BattleHudController>.Instance.BreakSubmission(Players[0].Type, new EventDelegate.Callback(SetP1TurnBanner), true );		
			}			
		}			
		else if( Players[1].pinned )
		{
			// An opponent who is pinned ends player 1's turn here. Player 1's turn count goes up
			// and the turn passes to player 2's cooldown.
			IncrementTurnCount(0);
			DecrementSwitchCounter(0);
			
			SetP2Cooldown();
		}			
		else if( Players[1].inSubmission )
		{	
			SetP2TurnBanner();	
		}		
		else if (IsCPU(0))
			SetP1CountdownGems(SetP1AI, null);
		else
			SetP1CountdownGems(SetP1Turn, null);
	}

	/// <summary>
	/// Runs after each countdown gem animation. Pin and submission outcomes are checked only once
	/// no countdown gems are left.
	/// </summary>
	void AnimationDone_P1CountdownGems()
	{
		ApplyCalculatedDamage();			
        if (PZGameBoard.Instance.GetNextCountdownGem() == null)
        {
			if( Players[0].pinned && !wasPinned ) 
				SetP1TurnStart();
			else if( wasPinned && !Players[0].pinned )
			{
				SetGameState( GameState.Idle );
				MisaFen.Singleton<BattleHudController>.Instance.BreakPinned(Players[0].Type, new EventDelegate.Callback(SetP1TurnBanner));
				IncrementTurnCount(0);
				DecrementSwitchCounter(0);
			}			
			else if( Players[0].inSubmission && !wasInSubmission )
				SetP1TurnStart();
			else if( wasInSubmission && !Players[0].inSubmission ) 
			{
				if (PinMeter.Instance.IsPlayerPinned(0))
				{
					StartPinEvent( Players[0] );
				}
				else
				{
					SetGameState( GameState.Idle );
					MisaFen.Singleton<BattleHudController>.Instance.BreakSubmission(Players[0].Type, new EventDelegate.Callback(SetP1TurnBanner), true );		
				}			
			}			
			else if( Players[1].pinned )
			{
				IncrementTurnCount(0);
				DecrementSwitchCounter(0);
				
				SetP2Cooldown();
			}			
			else if( Players[1].inSubmission )
			{	
				SetP2TurnBanner();	
			}
			else 
			{
				// With no more gems, re-entering P1CountdownGems makes ProcessNextCountdownGem
				// return false, so the pending callback or the turn setter runs.
				SetGameState( GameState.P1CountdownGems );
			}
        }
        else
        {
        	// More gems remain, so re-entering the state processes the next one.
        	SetGameState( GameState.P1CountdownGems );
		}
	}

	void AnimationDone_P1PlayingMove()
	{
		StartCoroutine(AnimationDone_P1PlayingMoveCoroutine());
	}

	/// <summary>
	/// Waits one frame at a time until every damage fly effect has landed, then applies damage.
	/// </summary>
	IEnumerator AnimationDone_P1PlayingMoveCoroutine ()
	{
		while (damageFlyFXCount > 0) 
		{
			yield return null;
		}

		ApplyCalculatedDamage();

		// Only a plain move counts as a turn. That means no submission, no pin and no ladder state
		// when the move started, and no extra turns left.
		if (!wasInSubmission && !wasPinned && !wasInLadderState && extraTurnCount <= 0) 
		{
			IncrementTurnCount(0);
		}

		if( Players[0].inSubmission ) 
		{
			// Ending the submission turn can release the player, so the flag is checked again
			// right after.
			OnEndSubmissionTurn();
			
			if (Players[0].inSubmission )                                                                  
			{
				SetGameState( GameState.P1TurnStart );
			}
			else 
			{   
				SetGameState( GameState.Idle );

                MisaFen.Singleton<BattleHudController>.Instance.BreakSubmission( Players[0].Type, new EventDelegate.Callback( SetP1TurnBanner ), false );
			}                      
		}                                                        
		else if( Players[0].pinned )
		{
			MisaFen.Singleton<BattleHudController>.Instance.UpdateTurnCounterBig();
			SetGameState( GameState.P1TurnStart );

		}			
		else if( wasPinned )
		{
			SetGameState( GameState.Idle );
			// This break-pin path resumes through SetP1Cooldown, while the other break-pin paths
			// resume through SetP1TurnBanner.
			MisaFen.Singleton<BattleHudController>.Instance.BreakPinned(Players[0].Type, new EventDelegate.Callback(SetP1Cooldown));
			IncrementTurnCount(0);
			DecrementSwitchCounter(0);
		}			
		else if( wasInSubmission )
		{
			if (PinMeter.Instance.IsPlayerPinned(0))
			{
				StartPinEvent( Players[0] );
			}
			else
			{
				SetGameState( GameState.Idle );
				MisaFen.Singleton<BattleHudController>.Instance.BreakSubmission( Players[ 0 ].Type, new EventDelegate.Callback( SetP1TurnBanner ), true );
			}			
		}
		else if( extraTurnCount > 0 && !Players[1].pinned )
		{
			DecrementExtraTurnCount();
			MisaFen.Singleton<BattleHudController>.Instance.ShowExtraTurnBanner( 0, 1 );
			SetP1TurnBanner();
		}
		else if (isInPassiveBattlePhase())
		{
			// A passive phase is still open, so going back to turn start lets the queued passives
			// run.
			SetP1TurnStart();
		}
		else if( !Players[1].pinned && !Players[1].inSubmission )
		{
			SetP1EndTurn();
		}
		else 
		{
			// The opponent is pinned or in submission, so the turn passes straight to player 2's
			// cooldown.
			SetP2Cooldown();
			DecrementSwitchCounter(0);
		}
	}
	
	void AnimationDone_P1Ability () 
	{
		StartCoroutine(AnimationDone_P1AbilityCoroutine());
	}
	/// <summary>
	/// Waits while a human player's puzzle is not Ready or the HUD is still animating, in an
	/// ability sequence or in a submission sequence. Only after that are damage and ability end
	/// handled.
	/// </summary>
	IEnumerator AnimationDone_P1AbilityCoroutine ()
	{
		while( (IsHuman(0) && PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Ready) || MisaFen.Singleton<BattleHudController>.Instance.IsPlayingAnimation || MisaFen.Singleton<BattleHudController>.Instance.IsInAbilitySequence() || MisaFen.Singleton<BattleHudController>.Instance.IsInSubmissionSequence() )
		{
			yield return null;
		}
		
		ApplyCalculatedDamage();
		
		OnEndAbilitySequence(0);

		// The pin meter's match count is reset and it is unfrozen only when the pin meter is in
		// use.
		if (IsUsingPinMeter())
		{
			PinMeter.Instance.ResetCurrentMatchCount();
			PinMeter.Instance.UnfreezeForAbilityUsage();
		}

		// This uses the current inLadderState. A ladder state goes back to the banner, while a pin
		// or submission goes back to turn start.
		if( Players[0].pinned || Players[0].inSubmission || inLadderState )
		{
            if (inLadderState)
            {
                SetP1TurnBanner();
            }
            else
            {
                SetGameState(GameState.P1TurnStart);
            }
		}			
		else if( wasPinned )
		{
			SetGameState( GameState.Idle );
			MisaFen.Singleton<BattleHudController>.Instance.BreakPinned(Players[0].Type, new EventDelegate.Callback(SetP1TurnBanner));
			IncrementTurnCount(0);
			DecrementSwitchCounter(0);
		}			
		else if( wasInSubmission )
		{
			if (PinMeter.Instance.IsPlayerPinned(0))
			{
				StartPinEvent( Players[0] );
			}
			else
			{
				SetGameState( GameState.Idle );
				MisaFen.Singleton<BattleHudController>.Instance.BreakSubmission( Players[0].Type, new EventDelegate.Callback( SetP1TurnBanner ), true );
            }
		}			
		else if( Players[1].pinned )
		{
			IncrementTurnCount(0);
			DecrementSwitchCounter(0);
			
			SetP2TurnBanner();
		}			
		else if( Players[1].inSubmission )
		{	
			SetP2TurnBanner();	
		}
		else if( isInPassiveBattlePhase() )
		{
			SetP1TurnStart();
		}
		else
		{
			// The ability in the HUD's selected slot decides whether using it ends the turn. A
			// null ability, item or form counts as not ending it.
			AbilityState ability = GetAbilityState( MisaFen.Singleton<BattleHudController>.Instance.SelectedSlot );
			if( ability != null && ability.Item != null && ability.Item.Form != null && ability.Item.Form.EndTurn == true )
			{			
				// An extra turn is spent only if player 1 is free; otherwise the turn passes to
				// player 2.
				if( extraTurnCount > 0 && !Players[0].pinned && !Players[0].inSubmission )
				{
					DecrementExtraTurnCount();
					MisaFen.Singleton<BattleHudController>.Instance.ShowExtraTurnBanner( 0, 1 );
					SetP1TurnBanner();
				}
				else
				{
					IncrementTurnCount(0);
					DecrementSwitchCounter(0);
					SetP2Cooldown();
				}			
			}
			else if (IsCPU(0))
				SetP1CountdownGems(SetP1AI, null);
			else
				SetP1CountdownGems(SetP1Turn, null);
		}
	}

	public bool isInPassiveBattlePhase()
	{
		// Any phase except None counts as an open passive phase.
		return this.passiveBattlePhase != AbilityBattlePhase.None;
	}

	/// <summary>
	/// Always empties the queue first, then records the phase and whose passives it is. Passing
	/// None leaves the queue empty and ends here.
	/// </summary>
	private void SetPassiveAbilityState( AbilityBattlePhase battlePhase, PlayerType playerType )
	{
		this.passiveAbilityQueue.Clear();
		this.passiveBattlePhase = battlePhase;
		this.passiveAbilityIsPlayer = playerType == PlayerType.User;

		if( !this.isInPassiveBattlePhase() )
		{
			return;
		}

		// Cooldowns are checked in every phase except BattleStart.
		bool checkCooldown = battlePhase != AbilityBattlePhase.BattleStart;

		// PassiveAbilitySet is walked in order, so abilities run in that same order.
		foreach( AbilityState passive in this.Players[ playerType.IntValue ].PassiveAbilitySet )
		{
			PassiveAbilityData data = passive.Item.Form as PassiveAbilityData;

			if( data.BattlePhase != battlePhase )
			{
				continue;
			}

			// For example, outside BattleStart an ability with CurrentCooldown 2 is skipped. At
			// BattleStart its cooldown is forced to 0 and it is queued.
			if( checkCooldown && passive.CurrentCooldown > 0 )
			{
				continue;
			}

			if( !checkCooldown )
			{
				passive.CurrentCooldown = 0;
			}

			this.passiveAbilityQueue.Enqueue( passive );
		}
	}

	/// <summary>
	/// Returns true when it has started a passive ability or moved the battle to a new state, and
	/// false when there is nothing for it to do. A pinned or submitted current player blocks it and
	/// leaves the phase open.
	/// </summary>
	private bool ProcessPassiveAbilityState()
	{
		if( !this.isInPassiveBattlePhase() )
		{
			return false;
		}

		if( currentPlayer.pinned || currentPlayer.inSubmission )
		{
			return false;
		}

		if( this.passiveAbilityQueue.Count > 0 )
		{
			// Passives run only from the owner's turn-start state. If the game is not there yet,
			// it moves there and returns, and the dequeuing happens on a later call.
			if( this.passiveAbilityIsPlayer && this.mGameState != GameState.P1TurnStart )
			{
				SetGameState( GameState.P1TurnStart );
				return true;
			}

			if( !this.passiveAbilityIsPlayer && this.mGameState != GameState.P2TurnStart )
			{
				SetGameState( GameState.P2TurnStart );
				return true;
			}

			// Abilities that cannot be used are dropped. The first usable one starts gameplay and
			// its ability sequence, and the rest stay queued for the next call.
			while( this.passiveAbilityQueue.Count > 0 )
			{
				AbilityState ability = this.passiveAbilityQueue.Dequeue();

				if( ability.CanBeUsed() )
				{
					PZGame.Instance.BeginPuzzleGameplay( false );
					MisaFen.Singleton<BattleHudController>.Instance.TriggerAbilitySequence( ability );
					return true;
				}
			}
		}

		// Once the queue is empty, BattleStart hands off from the user's passives to the
		// opponent's. After the opponent's, it opens the user's TurnStart phase.
		if( this.passiveBattlePhase == AbilityBattlePhase.BattleStart )
		{
			if( this.passiveAbilityIsPlayer )
			{
				this.SetPassiveAbilityState( AbilityBattlePhase.BattleStart, PlayerType.Opponent );
				this.SetGameState( GameState.P2TurnStart );
			}
			else
			{
				this.SetPassiveAbilityState( AbilityBattlePhase.TurnStart, PlayerType.User );
				this.SetGameState( GameState.P1TurnStart );
			}
		}
		else if( this.passiveBattlePhase == AbilityBattlePhase.TurnEnd )
		{
			// The phase is cleared before the hand-over, so a phase set by the next turn's setup
			// is not wiped afterwards. The switch counter goes down for the player whose turn
			// ended.
			this.passiveBattlePhase = AbilityBattlePhase.None;

			if( this.passiveAbilityIsPlayer )
			{
				this.SetP2Cooldown();
				DecrementSwitchCounter(0);
			}
			else
			{			
				this.SetP1Cooldown();
				DecrementSwitchCounter(1);			
			}
		}
		else
		{
			// For TurnStart, the phase simply ends and false is returned, so the caller carries on
			// with the turn.
			this.passiveBattlePhase = AbilityBattlePhase.None;
			
			return false;
		}
		
		return true;
	}

	private void CheckAIvsAISettings()
	{
		
	}
}
