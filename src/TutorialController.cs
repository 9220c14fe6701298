using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using MisaFen;
using UnityEngine.UI;
using TMPro;

// state changes should never happen while "waiting" for something else
// instead, it should return from update to let the framework finish it's task

using Multiplayer;

/// <summary>
/// A singleton component whose Update drives the active tutorial state, so it must live in a scene
/// for tutorials to progress; most public entry points only change the shared active state and let
/// the next frames finish the work.
/// </summary>
public class TutorialController : MisaFen.Singleton<TutorialController>
{
    // This should be defined and fetched from server but we don't have any mechanism to get it right now.
    public const int MAX_NAME_LENGTH = 15;

	/// <summary>
	/// Filled when the Fight2_SetupBoard state is entered and read by the non-finisher ready and
	/// selected conditions; while it is still null, both of those conditions return false.
	/// </summary>
	private static List<AbilityState> Fight2NonFinisherAbilities;
	private UniqueNameStatus uniqueNameStatus;
	/// <summary>
	/// Receives the superstar name through the out parameter of the Trainer target lookup, and is
	/// used once to fill a placeholder in localized tutorial text, which then clears it.
	/// </summary>
	private string mTrainerSSName;
	/// <summary>
	/// A jump target set by Func_JumpIfGateIsActive while exit functions run. AdvanceTutorialState
	/// clears it before passing the state and reads it afterwards, so only a jump requested during
	/// that pass takes effect.
	/// </summary>
	private TutorialState OverwriteNextState;
	/// <summary>
	/// Elapsed seconds in the StartDelay phase. It is reset to zero on entering that phase with a
	/// positive delay and grows each frame in ProcessState.
	/// </summary>
	private float mStartDelayTimer = -1f;
	/// <summary>
	/// Fight2 choices (ability, its name, its gem color) picked at random in Fight2_SetupBoard.
	/// They are static so later states and text placeholders see the same choice.
	/// </summary>
	private static AbilityState Fight2Ability = null;
	private static string Fight2AbilityName = string.Empty;
	private static GemType Fight2GemType = GemType.None;
	private static int waitFrameCount = 0;

	/// <summary>
	/// Fetched from the popup loader on every access instead of being cached, so it reflects
	/// whichever panel the loader currently holds.
	/// </summary>
	public TutorialPanel TutPanel
	{
		get
		{
			return TutorialPopupLoader.Instance.GetController();
		}
	}

    /// <summary>
    /// Starts the "Intro" block; nothing happens if a tutorial is already active or the block is
    /// complete, and the result is not reported.
    /// </summary>
    public void LoadInitialTutorialQuest() 
    {
			StartTutorialBlock("Intro");
    }
    
	/// <summary>
	/// Registers a scene tutorial object with the state named in its TutorialState field. Drag
	/// objects go to DragTargetList and all others to ObjectList. Destroyed entries are pruned
	/// first, duplicates are skipped, and an unknown state name makes the call do nothing.
	/// </summary>
	public void AddStateObject( TutorialObject tutObject )
	{
		TutorialState tutState = DataManager<TutorialDataManager, TutorialState>.Instance.GetData( tutObject.TutorialState );
		if( tutState == null )
			return;
		tutState.ClearOutDestroyedTutorialObjects();
		if( tutObject is TutorialDragObject )
		{
			TutorialDragObject tutDragObject = tutObject as TutorialDragObject;
			if( !tutState.DragTargetList.Contains( tutDragObject ) )
				tutState.DragTargetList.Add( tutDragObject );
		}
		else
		{
			if( !tutState.ObjectList.Contains( tutObject ) )
				tutState.ObjectList.Add( tutObject );
		}
	}
    
	/// <summary>
	/// Refuses while any state is active, so one block cannot interrupt another. A known block has
	/// its completion reset before its start state is tried, which lets a finished block replay;
	/// the result is false for an unknown block or when StartTutorial declines.
	/// </summary>
	public bool StartTutorialBlock( string blockId )
	{
		if( GetActiveState() != null )
			return false;

		TutorialDataManager.TutorialBlock block = DataManager<TutorialDataManager, TutorialState>.Instance.GetBlock( blockId );
		if( block != null )
		{
			DataManager<TutorialDataManager, TutorialState>.Instance.ResetBlockCompletion( block );
			return StartTutorial( block.StartState );
		}
		return false;
	}

    /// <summary>
    /// Only the "frontEnd_event" key is recognized; it reports true once the PVE prep screen
    /// exists. Any other key returns false.
    /// </summary>
    public static bool IsStackMenuReady(string param)
    {
        switch (param)
        {
            case "frontEnd_event":
                PVEPrepScreenController pvePrepScreenController = UIManager.Instance.TryGetScreen<PVEPrepScreenController>();
                if (pvePrepScreenController != null)
                {
                    return true;
                }
                break;
            default:
                break;
        }

        return false;
    }

    /// <summary>
    /// Reports false only when a different screen is on top. A missing UIManager, an empty screen
    /// stack or a matching top-screen prefab name all count as the screen still being present.
    /// </summary>
    public static bool IsUIScreenExist(string param)
    {
        UIScreen topScreen = null;
        if (!UIManager.HasInstance)
        {
            return true;
        }

        topScreen = UIManager.Instance.TopScreen();

        if (topScreen == null)
        {
            return true;
        }

        if (topScreen.m_PrefabShortName == param)
        {
            // Screen is still active
            return true;
        }

        // The screen does not exist. Tutorial might in a popup transition period, justFYI
        return false;
    }

	/// <summary>
	/// Tears down a running tutorial. Exit functions run first through PassCurrentState, then the
	/// walk clears the states behind it before the shared active state is nulled and input locks
	/// are released.
	/// </summary>
	public void StopTutorial()
	{
		if( !IsAnyTutorialActive() )
			return;
        
        TutorialState tutorialState = GetActiveState();
        
        PassCurrentState();
        // Walks backwards by index clearing each state. It stops at a missing index or at a state
        // flagged EndState, which is left untouched as the end of an earlier run. Example: active
        // index 12 with index 9 an end state clears 12, 11 and 10.
        while( tutorialState != null )
        {
            tutorialState.ClearState();
            tutorialState = DataManager<TutorialDataManager, TutorialState>.Instance.GetData( tutorialState.Index - 1 );
            
            if( tutorialState != null && tutorialState.EndState )
                tutorialState = null;
        }

        PlayerInfoScript.Instance.StateData.ActiveTutorialState = null;
		InputLock.StopButtonLock();
		CancelTutorial();
	}

	/// <summary>
	/// A state starts only when it exists, its block and itself are incomplete, its quest is empty
	/// or is the current quest, and every prerequisite block is complete. Because IsBlockComplete
	/// treats unknown blocks as complete, an unknown prerequisite does not block the start, but a
	/// state whose own block is unknown never starts.
	/// </summary>
	public bool StartTutorial( string tutorialID )
	{
		TutorialState state = DataManager<TutorialDataManager, TutorialState>.Instance.GetData( tutorialID );
		if( state != null && !IsBlockComplete( state.Block ) && !state.Completed )
		{
			bool ready = false;
			// The quest check reads the current active quest's ID whenever the state names a
			// quest, so a quest must be active at that point.
			if( string.IsNullOrEmpty( state.QuestID ) ||
				state.QuestID == PlayerInfoScript.Instance.StateData.CurrentActiveQuest.ID )
			{
				ready = true;
				if( state.PrerequisiteBlocks != null )
				{
					foreach( string prerequisiteBlock in state.PrerequisiteBlocks )
					{
						if( !IsBlockComplete( prerequisiteBlock ) )
						{
							ready = false;
							break;
						}
					}
				}
			}
            
			if( ready )
			{
                // Unlike StartTutorialBlock, there is no check for an already active state, so
                // this call replaces whatever state is running.
                EnterTutorialState(state);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Starts the state only if the entry just before it is missing, belongs to another block or is
	/// already completed. Index 0 has no predecessor and so always qualifies.
	/// </summary>
	public void StartTutorialIfPrevStateComplete( string tutorialID )
	{
		TutorialState state = DataManager<TutorialDataManager, TutorialState>.Instance.GetData( tutorialID );

		if( state != null )
		{
			TutorialState prevState = ( state.Index >= 1 ) ? DataManager<TutorialDataManager, TutorialState>.Instance.GetData( ( state.Index - 1 ) ) : null;
			if( prevState == null || prevState.Block != state.Block || prevState.Completed )
				StartTutorial( tutorialID );
		}
	}

	/// <summary>
	/// The shared active state is set first so that every query made during the phase cascade below
	/// sees the new state. A null state ends the tutorial chain, with no block update or phase
	/// change.
	/// </summary>
	private void EnterTutorialState( TutorialState state )
	{
        PlayerInfoScript.Instance.StateData.ActiveTutorialState = state;

		mDisplayedState = null;
		TutPanel.ResetTapObjectOffset();

        if (state != null)
        {
            PlayerInfoScript.Instance.StateData.currentTutorialBlock = DataManager<TutorialDataManager, TutorialState>.Instance.GetBlock(state.Block);
            // SetState ignores a phase equal to the current one, so the Awake work below runs only
            // if the state's phase differs from Awake after ClearState.
            state.ClearState();
            SetState(state, TutorialPhase.Awake);
        }
	}

    /// <summary>
    /// We can't have sprite watermarks in low end devices due to usage of additive render. 
    /// So, this function will add "low" prefix to image
    /// </summary>
    /// <param name="_name"></param>
    /// <returns></returns>
    public string NameConvertToLowEndDevice(string _name)
    {
        bool _added = false;
        string _subName = _name;
        // Only names containing "(Clone)" after position 0 change. Scanning back from that index,
        // "low_" is inserted after every '/', and each insertion lands to the right of the scan so
        // it is not revisited. Example: "UI/Panel/Icon(Clone)" becomes
        // "UI/low_Panel/low_Icon(Clone)", and "Icon(Clone)" becomes "low_Icon(Clone)".
        int index = _subName.LastIndexOf("(Clone)");
        if (index > 0)
        {
            for (int i = index; i >= 0; i--)
            {
                if (_subName[i] == '/')
                {
                    _subName = _subName.Insert(i + 1, "low_");
                    _added = true;
                }
            }
            if (!_added)
            {
                _subName = _subName.Insert(0, "low_");
            }
        }

        return _subName;
    }

	/// <summary>
	/// Resolves each target entry (or highlight entry when _highlight is set) to a scene object.
	/// The result may hold fewer objects than entries, and null is returned instead of an empty
	/// array, so callers test for null before Length.
	/// </summary>
	public GameObject[] GetTargetObject( TutorialState state, bool _highlight = false )
	{
		List<GameObject> results = new List<GameObject>();
		int numTargets = 0;
		if( _highlight )
			numTargets = state.HighlightCount;
		else
			numTargets = state.TargetCount;
      
      
		for( int index=0; index<numTargets; ++index )
		{
			string searchFlag;
			string searchString;
			if( _highlight )
				state.GetHighlightStrings( index, out searchFlag, out searchString );
			else
				state.GetTargetStrings( index, out searchFlag, out searchString );
			// A search string such as "name,extra" yields targetName "name". A string with no
			// comma is used whole, and the raw string is kept for cases that need every part.
			string[] _parts = searchString.Split( new char[] { ',' } );
			string targetName = searchString;
			if( _parts.Length > 1 )
				targetName = _parts[0];
			// Each known flag ends its case with continue, so the generic name lookup below is
			// skipped even when that case found nothing. A null or unrecognized flag falls through
			// to the generic lookup.
			if (searchFlag != null)
			{
				switch (searchFlag)
				{
					// Circuit and Tour share the same lookup: an event tile on the PVE mode-select
					// screen, accepted only while active in the hierarchy.
					case "Circuit":
					{
						ModeSelectPVEController modeSelectController = UIManager.Instance.TryGetScreen<ModeSelectPVEController>();
						if (modeSelectController != null)
						{
							GameObject targetObject = modeSelectController.GetEventTileGameObject(targetName);
							if (targetObject != null && targetObject.activeInHierarchy)
							{
								results.Add(targetObject);
							}
						}
					}
					continue;
					case "Tour":
					{
						ModeSelectPVEController modeSelectController = UIManager.Instance.TryGetScreen<ModeSelectPVEController>();
						if (modeSelectController != null)
						{
							GameObject targetObject = modeSelectController.GetEventTileGameObject(targetName);
							if (targetObject != null && targetObject.activeInHierarchy)
							{
								results.Add(targetObject);
							}
						}
					}
					continue;
					case "Quest":
					{
						GameObject targetObject = MapCylinderController.Instance.GetQuestObject(targetName);
						if (targetObject != null && targetObject.activeInHierarchy)
						{
							results.Add(targetObject);
						}
					}
					continue;
					// The player's wrestler is AllWrestlers slot 0 and the opponent's is slot 1;
					// the head object is what gets targeted.
					case "PlayerWrestler":
					{
						WrestlerModel playerWrestler = WrestlerFightController.Instance.AllWrestlers[0];
						GameObject targetObject = playerWrestler.head;
						if (targetObject != null && targetObject.activeInHierarchy)
						{
							results.Add(targetObject);
						}
						continue;
					}
					case "OpponentWrestler":
					{
						WrestlerModel opponentWrestler = WrestlerFightController.Instance.AllWrestlers[1];
						GameObject targetObject = opponentWrestler.head;
						if (targetObject != null && targetObject.activeInHierarchy)
						{
							results.Add(targetObject);
						}
						continue;
					}
					// Every active gacha tile whose ID matches contributes its Button object, so
					// several matching tiles give several results.
					case "Gacha":
					{
						GachaMainController gachaMainController = UIManager.Instance.TryGetScreen<GachaMainController>();
						if (gachaMainController != null)
						{
							GachaTileScript[] gachaTiles = gachaMainController.gameObject.GetComponentsInChildren<GachaTileScript>();
							for (int gachaTileIndex=0; gachaTileIndex<gachaTiles.Length; ++gachaTileIndex)
							{
								if (gachaTiles[gachaTileIndex] != null &&
									gachaTiles[gachaTileIndex].gameObject.activeInHierarchy &&
									gachaTiles[gachaTileIndex].GetGachaID() == targetName)
								{
									Button targetButton = gachaTiles[gachaTileIndex].gameObject.GetComponent<Button>();
									if (targetButton != null)
									{
										results.Add(targetButton.gameObject);
									}
								}
							}
						}
					}
					continue;
					case "Wrestler":
					{
						RosterInventoryController rosterInventController = UIManager.Instance.TryGetScreen<RosterInventoryController>();
						if (rosterInventController != null)
						{
							GameObject targetObject = rosterInventController.GetWrestlerCellByWrestlerId(targetName);
							if (targetObject != null && targetObject.activeInHierarchy)
							{
								results.Add(targetObject);
							}
						}
					}
					continue;
					case "InjuredSS":
					{
						FactionRequestHelpController FactionRequestHelpController = UIManager.Instance.TryGetScreen<FactionRequestHelpController>();
						if (FactionRequestHelpController != null)
						{
							GameObject targetObject = FactionRequestHelpController.GetInjuredSS(0);
							if (targetObject != null && targetObject.activeInHierarchy)
							{
								results.Add(targetObject);
							}
						}
					}
					continue;
					case "TrainerSlot":
					{
						RosterSuperstarHubController FactionRequestHelpController = UIManager.Instance.TryGetScreen<RosterSuperstarHubController>();
						if (FactionRequestHelpController != null)
						{
							GameObject targetObject = FactionRequestHelpController.GetTrainerSlotGameObject(0);
							if (targetObject != null && targetObject.activeInHierarchy)
							{
								results.Add(targetObject);
							}
						}
					}
					continue;
					case "Trainer":
					{
						RosterSuperstarTrainersSelectController supertarTrainer = UIManager.Instance.TryGetScreen<RosterSuperstarTrainersSelectController>();
						if (supertarTrainer != null)
						{
							// The target name must hold two comma-separated parts joined into
							// "a:b"; the full search string is split here, since targetName is
							// already cut at the first comma above.
							string[] wrestlerTrainerIndicator = searchString.Split( new char[] { ',' } );
							string groupID = wrestlerTrainerIndicator[0] + ":" + wrestlerTrainerIndicator[1];
							// The out value lands in mTrainerSSName, which the localization helper
							// later substitutes for its placeholder.
							GameObject targetObject = supertarTrainer.GetOnBoardingTrainerTarget(groupID, out mTrainerSSName);
							if (targetObject != null && targetObject.activeInHierarchy)
							{
								results.Add(targetObject);
							}
						}
					}
					continue;
					case "TrainerSlotSet":
					{
						RosterSuperstarHubController FactionRequestHelpController = UIManager.Instance.TryGetScreen<RosterSuperstarHubController>();
						if (FactionRequestHelpController != null)
						{
							GameObject targetObject = FactionRequestHelpController.GetTrainerSetButtonGameObject(0);
							if (targetObject != null && targetObject.activeInHierarchy)
							{
								results.Add(targetObject);
							}
						}
					}
					continue;
					// String.Split always returns at least one element, so the length guards in
					// the mission cases hold for every input; the first part, trimmed, is the
					// mission condition to match.
					case "MissionGo":
					{
						if (_parts.Length >= 1)
						{
							MissionTileController controller = GetMissionTile(_parts[0].Trim());
							if (controller != null)
							{
								GameObject targetButton = controller.GetGoButton();
								if (targetButton != null)
								{
									results.Add(targetButton);
								}
							}
						}
					}
					continue;
					case "MissionClaim":
					{
						if (_parts.Length >= 1)
						{
							MissionTileController controller = GetMissionTile(_parts[0].Trim());
							if (controller != null)
							{
								GameObject targetButton = controller.GetClaimButton();
								if (targetButton != null)
								{
									results.Add(targetButton);
								}
							}
						}
					}
					continue;
					// Unlike most cases, the mission cases add the tile or button without checking
					// activeInHierarchy.
					case "Mission":
					{
						if (_parts.Length >= 1)
						{
							MissionTileController mission = GetMissionTile(_parts[0].Trim());
							if (mission != null)
							{
								results.Add( mission.gameObject );
							}
						}
					}
					continue;
					// The first part is a blade index; when it does not parse, TryParse leaves 0,
					// so the first blade is used. The index is bounds-checked against playerBlades
					// before the blade's Button is taken.
					case "Prematch":
					{
						if (_parts.Length >= 1)
						{
							int indexBlade = 0;
							int.TryParse(_parts[0], out indexBlade);
							PVEPrepScreenController PVEStandardsMainController = UIManager.Instance.GetScreen<PVEPrepScreenController>();
							if (PVEStandardsMainController != null)
							{
								if (PVEStandardsMainController.playerBlades != null &&
									PVEStandardsMainController.playerBlades.Count > indexBlade &&
									PVEStandardsMainController.playerBlades[indexBlade] != null)
								{
									Button targetButton = PVEStandardsMainController.playerBlades[indexBlade].GetComponentInChildren<Button>();
									if (targetButton != null)
									{
										results.Add(targetButton.gameObject);
									}
								}
							}
						}
					}
					continue;
					// The same index scheme, applied to the battle HUD's team portraits; an
					// out-of-range index adds nothing.
					case "PlayerTeam":
					{
						if (_parts.Length >= 1)
						{
							int indexPortrait = 0;
							int.TryParse(_parts[0], out indexPortrait);
							HUDPlayerTeamController playerTeamController = BattleHudController.Instance.gameObject.GetComponentInChildren<HUDPlayerTeamController>();
							if (playerTeamController != null)
							{
								if (playerTeamController.characterTileParents.Length > indexPortrait &&
									playerTeamController.characterTileParents[indexPortrait] != null)
								{
									Button targetButton = playerTeamController.characterTileParents[indexPortrait].GetComponentInChildren<Button>();
									if (targetButton != null)
									{
										results.Add(targetButton.gameObject);
									}
								}
							}
						}
					}
					continue;
				}
			}

			GameObject trainingTypeUIObject = null;

			// A leading '<' marks a command search handled by FindTargetObj; otherwise the object
			// is found by name, retrying with the low-end device name.
			if (!string.IsNullOrEmpty(searchString) && searchString[0] == '<')
			{
				trainingTypeUIObject = FindTargetObj(searchString);
			}
			else
			{
				trainingTypeUIObject = GameObject.Find(targetName);
				if (trainingTypeUIObject == null)
				{
					trainingTypeUIObject = GameObject.Find(NameConvertToLowEndDevice(targetName));
				}
			}

			// Only objects active in the hierarchy count, so hidden objects keep a StartWait state
			// waiting.
			if (trainingTypeUIObject != null && trainingTypeUIObject.activeInHierarchy)
			{
				results.Add(trainingTypeUIObject);
			}
		}

		if (results.Count > 0)
		{
			return results.ToArray();
		}

		return null;
	}

	/// <summary>
	/// Returns the first mission tile whose condition string equals _type, or null when the mission
	/// screen is not open or nothing matches.
	/// </summary>
	public MissionTileController GetMissionTile(string _type)
	{
		MissionMainController mission = UIManager.Instance.TryGetScreen<MissionMainController>();
		if (mission != null)
		{
			MissionTileController[] tiles = mission.GetComponentsInChildren<MissionTileController>();
			foreach (MissionTileController tile in tiles)
			{
				if (tile.GetCondition() == _type)
				{
					return tile;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// For each highlight entry: first a direct FindTargetObj lookup, then the first object found
	/// across all highlight entries. If neither finds anything, a coroutine keeps looking so the
	/// highlight appears once the object spawns.
	/// </summary>
	private void AttachHighlightObjects(TutorialState state)
	{
		for (int index = 0; index < state.HighlightCount; index++)
		{
			string searchFlag = string.Empty;
			string searchString = string.Empty;
			state.GetHighlightStrings(index, out searchFlag, out searchString);
			
			GameObject targetObject = null;
			
			if (!string.IsNullOrEmpty (searchString)) 
			{
				targetObject = FindTargetObj (searchString);
				if (targetObject == null)
				{
					GameObject[] results = GetTargetObject (state, true);
					if (results != null && results.Length > 0) 
					{
						targetObject = results [0];
					} 
				}
				
				if (targetObject != null) 
				{
					TutPanel.ShowHighlight (targetObject, state);
				} 
				else 
				{
					StartCoroutine (AttachHighlightObjects_Process (searchString, state));
				}
			}
		}
	}

	/// <summary>
	/// Yields before each lookup, so the earliest retry is on the next frame. It polls every frame
	/// until FindTargetObj returns an object, and does not use the flag lookups of GetTargetObject.
	/// </summary>
	IEnumerator AttachHighlightObjects_Process (string _target, TutorialState _ts)
	{
		GameObject obj = null;
		while (obj == null) 
		{
			yield return null;

			obj = FindTargetObj (_target);
		}
	
		TutPanel.ShowHighlight (obj, _ts);
	}

	/// <summary>
	/// Arrows apply to Dialog popups only. ShowArrows is called for each non-empty target entry,
	/// with a null object when nothing was found.
	/// </summary>
	private void AttachArrowObjects(TutorialState state)
	{
        if (state.PopupType != TutorialState.PopupTypeEnum.Dialog)
            return;

		for (int index = 0; index < state.TargetCount; index++)
		{
			string searchFlag = string.Empty;
			string searchString = string.Empty;
			state.GetTargetStrings(index, out searchFlag, out searchString);

			if (!string.IsNullOrEmpty (searchString))
			{
				GameObject targetObject = FindTargetObj (searchString);
				if (targetObject == null)
				{
					GameObject[] results = GetTargetObject (state);
					if (results != null && results.Length > 0) 
					{
						targetObject = results[0];
					}
				}
				
				TutPanel.ShowArrows (Vector3.zero, targetObject, 0f);
			}
		}
	}

	/// <summary>
	/// The finger applies to Finger popups only. Each found target gets a TutorialObject tagged
	/// with the state ID, and the hand animation is chosen from the target's screen height, so the
	/// last target decides the final animation.
	/// </summary>
	private void AttachTutorialObjects(TutorialState state)
	{
		state.ClearOutDestroyedTutorialObjects();

		string[] chevron = {"TapEnhancedBottomToTop", "TapEnhancedTopToBottom"};
        if (state.PopupType != TutorialState.PopupTypeEnum.Finger)
            return;

        GameObject[] results = GetTargetObject( state );

		if( results != null )
		{
			for (int index = 0; index < results.Length; index++)
			{
				Vector3 point = results [index].transform.position;
				// Without a UI camera, the world position is compared with the canvas height as if
				// it were already in screen pixels.
				Camera cam = TutPanel.mUICam;
				if (cam != null)
				{
					point = cam.WorldToScreenPoint (point);
				}

				float canvasHeight;
				Rect rect = TutPanel.TUTORIAL_CANVAS.pixelRect;
				// A target below 20% of the full canvas height, such as y below 384 on a 1920-pixel
				// canvas, gets the top-to-bottom hand.
				canvasHeight = rect.height;

				int chevronIndex = 0;

				// Example: with a canvas 1920 pixels high, a target at y 300 is below 384 and uses
				// index 1; at y 900 it keeps index 0.
				if(point.y < canvasHeight * 0.2f) {
					chevronIndex = 1;
				}

				TutorialObject.Attach(results[index], state.ID);
				SetHandAnimation(chevron[chevronIndex]);
			}
		}
	}

	private void SetHandAnimation(string _param)
	{
		TutPanel.SetHandAnimation (_param);
	}

	/// <summary>
	/// Energy costs are waived exactly while the active state belongs to the "Intro" block.
	/// </summary>
	public bool IgnoreEnergyCosts()
	{
		return IsBlockActive("Intro");
	}

	private void TutorialBlockCompleteSaveCallBack()
	{

	}

	/// <summary>
	/// Leaves the active state and enters the next one. Arrows, highlights and forced objects are
	/// cleared first, so the next state starts with a clean panel.
	/// </summary>
	public void AdvanceTutorialState()
	{	
		Func_HideArrows ();
		ResetForceObjects ();
		// Cleared before PassCurrentState so that only a jump requested by this state's own exit
		// functions is honored below.
		OverwriteNextState = null;
		
		GameStateData gsData = PlayerInfoScript.Instance.StateData;
	    waitFrameCount++;
		// With no active state there is nothing to advance, but the cleanup above has already run.
		if(gsData.ActiveTutorialState == null)
			return;

		if (name_entry_hide_backstage) 
		{
			name_entry_hide_backstage = false;
			ShowNameEntryBackgroundElements(true);
		}

		// A state already passed (for example through PassIfOnState) does not run its exit
		// functions a second time.
		if( !gsData.ActiveTutorialState.Passed )
			PassCurrentState();
			
		gsData.ActiveTutorialState.Completed = true;
		
		TutorialDataManager.TutorialBlock prevBlock = DataManager<TutorialDataManager, TutorialState>.Instance.GetBlock( gsData.ActiveTutorialState.Block );
		// Leaving an end state completes its block and saves progress before the next state is
		// looked up.
		if( gsData.ActiveTutorialState.EndState )
		{
			prevBlock.Completed = true;
			PlayerInfoScript.Instance.SaveWPForTutorialBlockComplete(TutorialBlockCompleteSaveCallBack);
		}

		// The default successor is simply the next index in the tutorial data; a missing index
		// ends the chain.
		TutorialState nextState = DataManager<TutorialDataManager, TutorialState>.Instance.GetData( gsData.ActiveTutorialState.Index + 1 );

		if (OverwriteNextState != null)
		{
			nextState = OverwriteNextState;
			OverwriteNextState = null;
		}

		if (nextState != null)
		{
			// The rule is read from the state being left, even when a jump override was chosen.
			// Default keeps the chain inside the same block, True lets it cross into another
			// block, and False always ends it. Example: leaving the last state of block A under
			// Default, with index+1 in block B, ends the tutorial.
			switch (gsData.ActiveTutorialState.ContinueThrough)
			{		
			case TutorialState.ContinueThroughType.Default:
				if (nextState.Block != prevBlock.ID)
					nextState = null;
				break;
			case TutorialState.ContinueThroughType.True:
				break;
			case TutorialState.ContinueThroughType.False:
				nextState = null;
				break;
			}
		}

		// Completed was just set above, so the flow analytics event is sent for every advanced
		// state.
		if (gsData.ActiveTutorialState.Completed)
		{
			int index = GetTutorialIndex(gsData.ActiveTutorialState);

			WPAnalyticsManager.Instance.TrackFteFlow(index, gsData.ActiveTutorialState.ID,
				gsData.ActiveTutorialState.FTUE_EndState, gsData.ActiveTutorialState.Block, 
				gsData.ActiveTutorialState.BlockIndex);
		}

		// A null successor clears the active tutorial; otherwise the next state's phase cascade
		// starts inside this call.
		EnterTutorialState( nextState );


	}

	/// <summary>
	/// Returns the index relative to the configured first tutorial state. Example: first state at
	/// index 5 and current at 12 gives 7. A null state gives -1, and a missing first state gives
	/// the raw index.
	/// </summary>
	int GetTutorialIndex(TutorialState _ts)
	{
		if (_ts == null)
			return -1;

		TutorialState ftuIndex = DataManager<TutorialDataManager, TutorialState>.Instance.GetData(MiscParams.TutorialFirstID);

		if (ftuIndex != null)
		{
			return _ts.Index - ftuIndex.Index;
		}

		return _ts.Index;
	}

	/// <summary>
	/// Marks the active state passed without leaving it. Exit calls are dispatched as "Func_"+name
	/// by SendMessage, which reaches private methods on this object and also parameterless ones,
	/// which ignore the argument.
	/// </summary>
	public void PassCurrentState()
	{
		TutorialState state = GetActiveState();
		if( state == null )
			return;

		TutPanel.PassCurrentState( state );

		// The panel no longer shows a state, so the displayed-state record is cleared along with
		// it.
		mDisplayedState = null;
		
		state.Passed = true;

		for( int index=0; index<state.ExitFunctionCalls.Count; ++index )
		{
			string functionName = null;
			string functionParam = null;
			ParseFunctionCall( state.ExitFunctionCalls[index], out functionName, out functionParam );

			SendMessage( "Func_"+functionName, functionParam );
		}

		OnExitTutorialState( state.ID );
	}

	public void PassIfOnState( string stateId )
	{
		if( IsStateActive( stateId ) )
		{
			PassCurrentState();
		}
	}

	public void AdvanceIfOnState( string stateId )
	{
		if( IsStateActive( stateId ) )
		{
			AdvanceTutorialState();
		}
	}

	/// <summary>
	/// Advances only when the entry at the next index carries the given ID; an override jump can
	/// still change where the advance lands.
	/// </summary>
	public void AdvanceIfNextStateIs( string stateId )
	{
		TutorialState state = GetActiveState();
		if( state == null )
			return;
		TutorialState nextState = DataManager<TutorialDataManager, TutorialState>.Instance.GetData( state.Index + 1 );

		if( nextState.ID != stateId )
			return;
			

		AdvanceTutorialState();
	}
    
	/// <summary>
	/// Jumps directly to a named state regardless of index order. The call is ignored when that
	/// state is already passed or already active. Otherwise the current state is passed, and its
	/// block is completed if it was an end state.
	/// </summary>
	public void AdvanceToState( string stateId )
	{
		TutorialState nextState = DataManager<TutorialDataManager, TutorialState>.Instance.GetData( stateId );
		if( nextState.Passed )
			return;

		TutorialState activeState = GetActiveState();
		if( activeState != null )
		{
			if( activeState.ID == stateId )
				return;

			if( !activeState.Passed )
				PassCurrentState();

			if( activeState.EndState )
				CompleteActiveBlock();
		}
		EnterTutorialState( nextState );
	}
    
	/// <summary>
	/// Needs an active state. It marks that state and its block complete and saves, but leaves the
	/// state active.
	/// </summary>
	public void CompleteActiveBlock()
	{
		TutorialState activeState = GetActiveState();
		TutorialDataManager.TutorialBlock block = DataManager<TutorialDataManager, TutorialState>.Instance.GetBlock( activeState.Block );

		activeState.Completed = true;
		block.Completed = true;
		PlayerInfoScript.Instance.SaveWPForTutorialBlockComplete(TutorialBlockCompleteSaveCallBack);
	}

	public void CompleteTutorial( string tutorialID )
	{
		TutorialState state = DataManager<TutorialDataManager, TutorialState>.Instance.GetData( tutorialID );
		if( state != null )
		{
			state.Completed = true;
		}
	}

	/// <summary>
	/// Walks back from the given state, marking earlier states complete until it reaches another
	/// block, a missing index or a state that is already complete. Example: states 5 to 8 in one
	/// block with 6 complete, called for 8, marks only 7.
	/// </summary>
	public void CompletePrevTutorialsInBlock( string tutorialID )
	{
		TutorialState state = DataManager<TutorialDataManager, TutorialState>.Instance.GetData( tutorialID );
		if( state != null )
		{
			int index = state.Index;
			while( true )
			{
				TutorialState prevState = ( index >= 1 ) ? DataManager<TutorialDataManager, TutorialState>.Instance.GetData( ( index - 1 ) ) : null;
				
				if( prevState == null || prevState.Block != state.Block || prevState.Completed )
					break;
				
				prevState.Completed = true;
				--index;
			}
		}
	}

    public bool IsAnyTutorialActive()
    {
        return GetActiveState() != null;
    }

	/// <summary>
	/// True once any configured last FTUE block is complete. Empty names and unknown blocks are
	/// skipped here, unlike IsBlockComplete, which counts unknown blocks as complete.
	/// </summary>
	public bool IsFTUEComplete()
	{
		TutorialDataManager.TutorialBlock block = null;
		if (MiscParams.FtueLastBlocks != null)
		{
			for (int i = 0; i < MiscParams.FtueLastBlocks.Length; i++)
			{
                if (string.IsNullOrEmpty(MiscParams.FtueLastBlocks[i]))
                    continue;

				block = DataManager<TutorialDataManager, TutorialState>.Instance.GetBlock(MiscParams.FtueLastBlocks[i]);
				if (block != null && block.Completed)
				{
					return true;
				}
			}
		}

		// Fallback to just checking for backstage.
		return IsBlockComplete("Backstage4");
	}

    public bool IsStateActive( string stateId )
    {
        TutorialState activeState = GetActiveState();
        return activeState != null && activeState.ID == stateId;
    }

	public bool IsStateActiveAndNotPassed( string stateId )
	{
		TutorialState activeState = GetActiveState();
		return activeState != null && !activeState.Passed && activeState.ID == stateId;
	}

    public bool IsBlockActive( string blockId )
    {
        TutorialState state = PlayerInfoScript.Instance.StateData.ActiveTutorialState;
        return state != null && state.Block == blockId;
    }

	/// <summary>
	/// A block missing from the data counts as complete, which is why StartTutorial never starts
	/// states of unknown blocks.
	/// </summary>
	public bool IsBlockComplete( string blockId )
	{
		TutorialDataManager.TutorialBlock block = DataManager<TutorialDataManager, TutorialState>.Instance.GetBlock( blockId );
		return block == null || block.Completed;
	}

	/// <summary>
	/// A completed block overrides the state's own flag; an unknown state ID reports false.
	/// </summary>
	public bool IsTutorialComplete( string tutorialID )
	{
		TutorialState state = DataManager<TutorialDataManager, TutorialState>.Instance.GetData( tutorialID );
		if( state != null )
		{
			if( IsBlockComplete( state.Block ) )
				return true;
			return state.Completed;
		}
		return false;
	}
	
	/// <summary>
	/// Marks tutorials complete in the data manager, then runs the same teardown as StopTutorial,
	/// except that earlier states are not cleared.
	/// </summary>
	public void DebugCompleteAllTutorials( bool ftueOnly = false )
	{
		DataManager<TutorialDataManager, TutorialState>.Instance.DebugCompleteAllTutorials(ftueOnly);

		if( PlayerInfoScript.Instance.StateData.ActiveTutorialState != null )
			PassCurrentState();
		PlayerInfoScript.Instance.StateData.ActiveTutorialState = null;
		InputLock.StopButtonLock();
		CancelTutorial();
	}
	
	/// <summary>
	/// Completes the block recorded on entry, tears down the active state and saves progress.
	/// </summary>
	public void DebugCompleteCurrentTutorialBlock()
	{
        TutorialDataManager.TutorialBlock block = PlayerInfoScript.Instance.StateData.currentTutorialBlock;
        if(block != null)
            block.Completed = true;

		if( PlayerInfoScript.Instance.StateData.ActiveTutorialState != null )
			PassCurrentState();
		PlayerInfoScript.Instance.StateData.ActiveTutorialState = null;
		InputLock.StopButtonLock();
		CancelTutorial();
		PlayerInfoScript.Instance.SaveWPForTutorialBlockComplete(TutorialBlockCompleteSaveCallBack);
	}

	/// <summary>
	/// Clearing the board's queued spawn gems, forced picks and forced gems stops tutorial
	/// scripting from steering later board play.
	/// </summary>
	private void CancelTutorial()
	{
		SetHandVisible( false );
		if( PZGameBoard.Instance != null )
		{
			PZGameBoard.Instance.ClearGemSpawnQueue();
			PZGameBoard.Instance.ClearForcePickedGridCells();
			PZGameBoard.Instance.ClearForcedGemsAfterMoveList();
		}
	}

	/// <summary>
	/// The tutorial position lives in the player's state data, not in this component, so every
	/// reader shares one source.
	/// </summary>
	public static TutorialState GetActiveState()
	{
		return PlayerInfoScript.Instance.StateData.ActiveTutorialState;
	}

    /// <summary>
    /// Any listed condition returning true skips the state, and unknown names are ignored.
    /// GetMethod without binding flags finds public methods only, and Invoke with a null target
    /// needs a static method, so a condition must be a public static bool method taking one string.
    /// </summary>
    private bool ShouldSkip( TutorialState _ts )
    {
        for( int index=0; index<_ts.ShouldSkipFunctionCalls.Count; ++index )
        {
            string functionName = null;
            string functionParam = null;
            ParseFunctionCall( _ts.ShouldSkipFunctionCalls[index], out functionName, out functionParam );

            MethodInfo info = typeof( TutorialController ).GetMethod( "Func_"+functionName );
            if( info != null )
            {
                bool res = (bool) info.Invoke( null, new object[] { functionParam } );
                if( res )
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    /// <summary>
    /// Every listed condition must return true. Unlike skip conditions, an unknown name blocks the
    /// start, and an empty list allows it.
    /// </summary>
    private bool ShouldStart( TutorialState _ts )
    {
        for( int index=0; index<_ts.ShouldStartFunctionCalls.Count; ++index )
        {
            string functionName = null;
            string functionParam = null;
            ParseFunctionCall( _ts.ShouldStartFunctionCalls[index], out functionName, out functionParam );
            
            MethodInfo info = typeof( TutorialController ).GetMethod( "Func_"+functionName );
            if( info != null )
            {
                bool res = (bool) info.Invoke( null, new object[] { functionParam } );
                if( !res )
                {
                    return false;
                }
            }
            else
                return false;
        }
		
        return true;
    }
    
    /// <summary>
    /// Entry calls use the same "Name(param)" syntax and SendMessage dispatch as exit calls.
    /// </summary>
    private void OnTutorialStateEntryFunctions( TutorialState _ts )
    {
        for( int index=0; index<_ts.EntryFunctionCalls.Count; ++index )
        {
            string functionName = null;
            string functionParam = null;
            ParseFunctionCall( _ts.EntryFunctionCalls[index], out functionName, out functionParam );

            SendMessage( "Func_"+functionName, functionParam );
        }
    }
    
	/// <summary>
	/// Enters a phase and runs its one-time work. Cases call SetState again to chain forward, so
	/// one call can run several phases, or the whole state through to the next one. Setting the
	/// current phase again does nothing.
	/// </summary>
	private void SetState( TutorialState _ts, TutorialPhase _state )
	{
		if( _ts == null )
			return;
		if( _ts.State == _state )
			return;
		
		_ts.State = _state;
		switch( _ts.State )
		{
			case TutorialPhase.Awake:
			{
				// In the front end, or when the start conditions already hold, input is locked
				// now; otherwise the lock is deferred until the conditions hold in StartWait.
				if( LORNETIASingleton<SceneFlowManager>.Instance.InFrontEnd() || ShouldStart( _ts ))
				{
					InputLock.Lock();
					_ts.bNeedInputLockWhenTutorialStarted = false;
				}
                else
                {
                    _ts.bNeedInputLockWhenTutorialStarted = true;
                }
				
				// Runs the Awake work at once; if the panel is not ready yet, ProcessState repeats
				// it every frame until it is.
				TutorialStepAwakeProcess(_ts);
				break;
			}
			
			// States without required targets get one immediate start attempt here; states with
			// targets, or whose conditions fail, are retried by ProcessState each frame.
			case TutorialPhase.StartWait:
			{
				// state might not require a target object to start
				if( !_ts.IsTargetRequired() )
					if( ShouldStart( _ts ) )
                    {
                        if (_ts.bNeedInputLockWhenTutorialStarted)
                        {
					        InputLock.Lock();
                        }

                        if( !ShouldSkip( _ts ) )
                        {
						    SetState( _ts, TutorialPhase.StartDelay );
                        }
                        else
							SetState( _ts, TutorialPhase.Done );
                    }
				break;
			}

			case TutorialPhase.StartDelay:
			{
				// A zero or negative delay goes straight to PreActive in this same call.
				if( _ts.StartDelay > 0.0f )
				{
					mStartDelayTimer = 0.0f;
				}
				else
				{
					SetState( _ts, TutorialPhase.PreActive );
				}
				break;
			}
			
			// A state that advances immediately goes to Done without running its entry functions.
			case TutorialPhase.PreActive:
			{
				if( _ts.ShouldAdvanceImmediately() )
				{
					SetState( _ts, TutorialPhase.Done );
				}
				else
				{
					// Entry functions run before the target check, so they can spawn or reveal
					// targets in time for it.
					OnTutorialStateEntryFunctions( _ts );

					// Finger, arrow and highlight objects are attached only here. If targets are
					// not ready yet, ProcessState later moves to Active without attaching them.
					if( _ts.IsTargetReady() )
					{
						AttachTutorialObjects( _ts );
                        AttachArrowObjects(_ts);
						if(UIManager.Instance.FTUE_V2)
	                    	AttachHighlightObjects(_ts);

						SetState( _ts, TutorialPhase.Active );
					}
				}
				break;
			}

			// Input is released and the panel shows the state; the state then waits for outside
			// code to advance or pass it.
			case TutorialPhase.Active:
			{
				InputLock.Unlock();
				DisplayState( _ts );
				break;
			}

			case TutorialPhase.Done:
			{
				// Unlocked before advancing so the next state's Awake can lock input again if it
				// needs to.
				InputLock.Unlock();
				AdvanceTutorialState();
				break;
			}
		}
	}

    /// <summary>
    /// Waits for the panel, then caches whether targets are required, runs the per-ID enter script
    /// and decides between skipping and waiting. A state with no start conditions that advances
    /// immediately runs its entry functions before going straight to Done.
    /// </summary>
    private void TutorialStepAwakeProcess(TutorialState _ts)
    {
        if (TutPanel.IsReady == false)
        {
            // wait until is ready
            return;
        }
        
		_ts.TargetRequired = _ts.IsTargetRequired();
        
        // we have everything now, notify that we started
        OnEnterTutorialState(_ts.ID);

        // Check if we should skip this state??
        bool shouldSkip = ShouldSkip(_ts);

        if (shouldSkip || (_ts.ShouldAdvanceImmediately() && _ts.ShouldStartFunctionCalls.Count == 0)) //fix for level up with no player input
        {
            OnTutorialStateEntryFunctions(_ts);

            SetState(_ts, TutorialPhase.Done);
        }
        else
        {
            SetState(_ts, TutorialPhase.StartWait);
        }
    }

	/// <summary>
	/// Per-frame polling for phases that wait. Awake retries until the panel is ready, StartWait
	/// waits for targets and conditions, StartDelay counts time, and PreActive waits for targets.
	/// Active and Done need no polling.
	/// </summary>
	private void ProcessState( TutorialState _ts )
	{
		if( _ts == null )
			return;

		switch( _ts.State )
		{
			case TutorialPhase.Awake:
			{
				TutorialStepAwakeProcess(_ts);
				break;
			}
			
			case TutorialPhase.StartWait:
			{
				// Readiness is latched: once a frame finds at least TargetCount objects,
				// TargetReady stays true here. Example: TargetCount 2 with one object found keeps
				// waiting.
				if( _ts.IsTargetRequired() )
				{
					GameObject[] results = this.GetTargetObject( _ts );

					if( results != null && results.Length >= _ts.TargetCount )
						_ts.TargetReady = true;

					if( !_ts.IsTargetReady() )
						break;
				}

				if( ShouldStart( _ts ) )
				{
                    if (_ts.bNeedInputLockWhenTutorialStarted)
                    {
                        InputLock.Lock();
                    }

                    if( !ShouldSkip( _ts ) )
                    {
					    SetState( _ts, TutorialPhase.StartDelay );
                    }
					else
					{
						SetState( _ts, TutorialPhase.Done );
					}
				}
				break;
			}

			case TutorialPhase.StartDelay:
			{
				// With a game instance the GUI delta is used; otherwise Time.deltaTime, which
				// reads 0 while the time scale is 0, so a delay set through Func_PauseTime never
				// elapses. Example: a 0.5 delay at about 1/60 s per frame takes about 30 frames.
				mStartDelayTimer += ( PZGame.Instance != null ) ? PZGame.guiDelta : Time.deltaTime;
				if( mStartDelayTimer >= _ts.StartDelay )
				{
					SetState( _ts, TutorialPhase.PreActive );
				}
				break;
			}
			
			case TutorialPhase.PreActive:
			{
				if( _ts.IsTargetReady() )
					SetState( _ts, TutorialPhase.Active );
				break;
			}

			case TutorialPhase.Active:
			{
				break;
			}
		}
	}
    
    /// <summary>
    /// The only per-frame driver; a null active state makes ProcessState return at once.
    /// </summary>
    void Update()
    {
        TutorialState activeState = GetActiveState();

        ProcessState( activeState );
    }
		
	/// <summary>
	/// Records which state the panel is showing; passing or entering a state clears the record.
	/// </summary>
	private void DisplayState( TutorialState stateToDisplay )
	{
		mDisplayedState = stateToDisplay;

		TutPanel.DisplayState( stateToDisplay );
	}

    // Determines whether any character's byte value is above 255
    private bool IsValidPlayerName(string name)
    {
        // Example: "Café" passes because é is 233, while a name containing a character above 255,
        // such as Ω at 937, fails.
        if (string.IsNullOrEmpty(name)) return false;

        for (int i = 0; i < name.Length; ++i)
        {
            if (name[i] > 255)
            {
                return false;
            }
        }

        return true;
    }

    // Displays message and waits for user to press ok button before returning
    private IEnumerator ShowMessageCoroutine(string title, string message)
    {
        // The flag is captured by the callback, so the loop ends on the frame after the message is
        // dismissed.
        bool popupOpen = true;
        SimplePopupController.Instance.ShowMessage(
            title,
            message,
            delegate
            {
                popupOpen = false;
                return;
            });

        while (popupOpen)
        {
            yield return null;
        }
    }
    
    private void UnlockButtonInput()
    {
        InputLock.StopButtonLock();
    }
    
    /// <summary>
    /// The FTUE_V2 flag picks which script table runs; IDs not listed in the chosen table do
    /// nothing.
    /// </summary>
    void OnEnterTutorialState(string tutorialID)
    {
        if (UIManager.Instance.FTUE_V2)
        {
            OnEnterTutorialStateV2(tutorialID);
        }
        else
        {
            OnEnterTutorialStateV1(tutorialID);
        }
    }
    
    void OnEnterTutorialStateV1(string tutorialID)
    {
		if( !string.IsNullOrEmpty( tutorialID ) )
		{
			switch( tutorialID )
			{
			case "Fight1_LoadBattleScene":
			{
                SceneFlowManager.Instance.LoadBattleScene();
				break;
			}
			
			// Both sides are made unpinnable and unable to lose, so the scripted opening cannot
			// end the match early.
			case "Fight1_SetupBoard":
			{
				// lock all opponents and player
				for (int i = 0; i < 2; i++)
				{
					WPGame.Instance.Players[i].cantBePinned = true;
					WPGame.Instance.Players[i].cantLose = true;
				}
				
				GemType[] boardGems = new GemType[]
				{
					GemType.Blue, GemType.Yellow, GemType.Purple, GemType.Red, GemType.Black, GemType.Green, GemType.Yellow, GemType.Red, GemType.Blue,
					GemType.Yellow, GemType.Blue, GemType.Red, GemType.Purple, GemType.Black, GemType.Yellow, GemType.Green, GemType.Purple, GemType.Purple,
					GemType.Black, GemType.Blue, GemType.Red, GemType.Purple, GemType.Red, GemType.Black, GemType.Yellow, GemType.Red, GemType.Yellow, 
					GemType.Purple, GemType.Green, GemType.Green, GemType.Red, GemType.Yellow, GemType.Green, GemType.Black, GemType.Green, GemType.Purple, 
					GemType.Blue, GemType.Green, GemType.Red, GemType.Black, GemType.Black, GemType.Purple, GemType.Green, GemType.Green, GemType.Purple, 
					GemType.Red, GemType.Black, GemType.Yellow, GemType.Yellow, GemType.Black, GemType.Black, GemType.Red, GemType.Blue, GemType.Red, 
					GemType.Green, GemType.Purple, GemType.Purple, GemType.Blue, GemType.Purple, GemType.Red, GemType.Green, GemType.Yellow, GemType.Black, 
					GemType.Black, GemType.Black, GemType.Green, GemType.Red, GemType.Red, GemType.Yellow, GemType.Green, GemType.Red, GemType.Red, 
					GemType.Blue, GemType.Red, GemType.Blue, GemType.Red, GemType.Blue, GemType.Red, GemType.Purple, GemType.Yellow, GemType.Green, 
					GemType.Blue, GemType.Blue, GemType.Blue, GemType.Blue, GemType.Blue, GemType.Blue, GemType.Purple, GemType.Purple, GemType.Purple, 
					GemType.Green, GemType.Blue, GemType.Green, GemType.Black, GemType.Blue, GemType.Black, GemType.Purple, GemType.Blue, GemType.Black, 
					GemType.Purple, GemType.Green, GemType.Black, GemType.Green, GemType.Yellow, GemType.Yellow, GemType.Yellow, GemType.Purple, GemType.Red, 
					GemType.Purple, GemType.Green, GemType.Blue, GemType.Black, GemType.Blue, GemType.Blue, GemType.Yellow, GemType.Green, GemType.Yellow, 
					GemType.Blue, GemType.Black, GemType.Green, GemType.Purple, GemType.Yellow, GemType.Blue, GemType.Purple, GemType.Black, GemType.Purple, 
					GemType.Yellow, GemType.Black, GemType.Blue, GemType.Red, GemType.Yellow, GemType.Red, GemType.Blue, GemType.Yellow, GemType.Blue, 
					GemType.Red, GemType.Black, GemType.Black, GemType.Black, GemType.Green, GemType.Green, GemType.Green, GemType.Red, GemType.Green, 
					GemType.Yellow, GemType.Purple, GemType.Purple, GemType.Purple, GemType.Green, GemType.Purple, GemType.Yellow, GemType.Purple, GemType.Purple, 
					GemType.Purple, GemType.Green, GemType.Green, GemType.Green, GemType.Purple, GemType.Yellow, GemType.Green, GemType.Black, GemType.Black, 
					GemType.Black, GemType.Yellow, GemType.Yellow, GemType.Yellow, GemType.Black, GemType.Black, GemType.Black, GemType.Yellow, GemType.Yellow, 
					GemType.Yellow, GemType.Red, GemType.Black, GemType.Purple, GemType.Yellow, GemType.Green, GemType.Green, GemType.Black, GemType.Red, 
					GemType.Purple, GemType.Yellow, GemType.Yellow, GemType.Yellow, GemType.Yellow, GemType.Yellow, GemType.Yellow, GemType.Yellow, GemType.Yellow, 
					GemType.Yellow, GemType.Yellow, GemType.Yellow
				};
				
				// Gems are queued in array order, so the order of entries is the order in which
				// they spawn.
				for( int index=0; index<boardGems.Length; ++index )
				{
					PZGameBoard.Instance.QueueSpawnedGemType( boardGems[index] );
				}

                // AI go 1 turn
				int[] aiMoveValues = new int[]
				{ 
					3, 2, 2, 2, 2, 0, 2, 1, 4, 3, 4, 2, 1, 3, 2, 3, 
					6, 2, 5, 2, 4, 2, 4, 3, 4, 2, 4, 1, 3, 4, 4, 4, 
					4, 4, 5, 4
				};
				// Values are read in groups of four, one forced AI move per group; the 36 values
				// give 9 moves, and a trailing partial group would be dropped by the integer
				// division.
				for( int index=0; index<(aiMoveValues.Length/4); ++index )
				{
					WPGame.Instance.QueueForcedAIMove( aiMoveValues[index * 4], aiMoveValues[index * 4 + 1], aiMoveValues[index * 4 + 2], aiMoveValues[index * 4 + 3] );
				}
				

                // force tile picks to get the right gems
                int[] tilePickValues1 = new int[]
                {
                    4, 3, 4, 6, 0, 0, 6, 6, 1, 2, 6, 2
                };
                // Values are read in pairs, one forced grid pick per pair; the 12 values give 6
                // picks.
                for (int i = 0; i < tilePickValues1.Length / 2; ++i)
                {
                    PZGameBoard.Instance.QueueForcePickGridCell( tilePickValues1[i * 2], tilePickValues1[i * 2 + 1] );
                }
                 
				break;
			}
			
			case "Fight1_PlayMove3":
            {
                // The opponent becomes pinnable but cannot break the pin. The pin gem is picked
                // from the two listed types, and spawning is forced until IsOpponentPinned(1)
                // reports true.
                WPGame.Instance.Players[1].cantBePinned = false;                                
                WPGame.Instance.Players[1].cantBreakPin = true;                
                WPGame.Instance.Players[1].cantLose = false;
                GemType pinGemType = PZGame.GetRandomGemType(new GemType[] { GemType.Loot, GemType.Rainbow } ); 
                PZGameBoard.Instance.ForceSpawnGemType(pinGemType, IsOpponentPinned, 1, 0);
                break;
            }
			
			case "Fight1_UseAbility1":
            {
                PlayerState player = WPGame.Instance.Players[0];
                // A negative index means the player has no finisher, and nothing is forced.
                int finisherIndex = player.GetFinisherAbilityIndex();
                if (finisherIndex >= 0)
                {
                    AbilityState finisherState = player.AbilitySet[finisherIndex];
                    // Requires # of finisher color to spawn as the finisher meets charge
                    PZGameBoard.Instance.ForceSpawnGemType(finisherState.Item.Form.CType, IsAbilityCharged, finisherState, 0);
                }
            }
				break;

			case "Fight1_UseAbility2":
            {
                WPGame.Instance.Players[1].cantBePinned = false;                                
                WPGame.Instance.Players[1].cantBreakPin = true;                
			break;
            }

			case "Fight2_SetupBoard":
			{
				// The doubled fill scale speeds up the ability meter for this fight.
				BattleHudController.Instance.abilityFillAmountScale = 2.0f;
				
				WPGame.Instance.Players[0].cantBePinned = true;	
				WPGame.Instance.Players[1].cantBePinned = true;	
				WPGame.Instance.Players[0].cantLose = true;
				
				PlayerState p = WPGame.Instance.Players[0];
                
                List<AbilityState> nonFinsiherAbilities = new List<AbilityState>();
				for (int i = 0; i < p.AbilitySet.Count; ++i)
				{
                    AbilityState ability = p.AbilitySet[i];
					if (ability != null && !ability.IsFinisher())
                    {
						nonFinsiherAbilities.Add(ability);
                    }
				}
                
				// Picks a random non-finisher ability, and the board then favors potential matches of
				// that ability's color.
				AbilityState randomAbility = (nonFinsiherAbilities.Count > 0) ? nonFinsiherAbilities[LORNETIARandom.GetRandomIndex(nonFinsiherAbilities.Count)] : null;
				// With no non-finisher abilities, the ability is null, the color is None and the
				// name placeholder becomes empty.
				GemType gemType = ((randomAbility != null) ? randomAbility.Item.Form.CType : GemType.None);

				PZGameBoard.Instance.forcePotentialMatchGemType = gemType;
				
				// Saved in statics for the later Fight2 states, the ability conditions and the
				// text placeholders.
				Fight2GemType = gemType;
				Fight2Ability = randomAbility;
                
			Fight2AbilityName = (Fight2Ability != null && Fight2Ability.Item != null && Fight2Ability.Item.Form != null && Fight2Ability.Item.Form.Name != null) ? Fight2Ability.Item.Form.Name : string.Empty;
                
                Fight2NonFinisherAbilities = nonFinsiherAbilities;
			    break;
			}

			case "Fight2_AbilityDone":
			{
				WPGame.Instance.Players[1].cantBePinned = false;
				WPGame.Instance.Players[1].cantBreakPin = true;
				WPGame.Instance.Players[1].cantLose = false;				

				GemType pinGemType = PZGame.GetRandomGemType(new GemType[] { GemType.Loot, GemType.Rainbow });
				PZGameBoard.Instance.ForceSpawnGemType( pinGemType, IsOpponentPinned, 1, 0 );
				
				break;
			}

			case "Fight3_Init":
			{
				break;
			}
			
			case "Fight3_SetupBoard":
			{
				BattleHudController.Instance.abilityFillAmountScale = 2.0f;

				// Every user and opponent player is locked, not only the two front slots, before
				// the switch counters are refreshed.
				foreach( PlayerState playerState in WPGame.Instance.OpponentPlayers )
				{
					playerState.cantBePinned = true;
					playerState.cantLose = true;
				}
				
				foreach( PlayerState playerState in WPGame.Instance.UserPlayers )
				{
					playerState.cantBePinned = true;
					playerState.cantLose = true;
				}
				BattleHudController.Instance.UpdatePlayerSwitchCounter();
				BattleHudController.Instance.UpdateOpponentSwitchCounter();
				break;
			}

			case "Fight3_Tagged1":
			{
				// Only the first finisher found has its color forced.
				foreach( AbilityState finisherState in WPGame.Instance.Players[0].AbilitySet )
				{
					if( finisherState != null && finisherState.IsFinisher() )
					{
						// Requires # of finisher color to spawn as the finisher meets charge
						PZGameBoard.Instance.ForceSpawnGemType(finisherState.Item.Form.CType, IsAbilityCharged, finisherState, 0 );
						
						break;
					}
				}
				break;
			}

			case "Fight3_UseFinisher1":
			{
				WPGame.Instance.Players[1].cantBePinned = false;                                
				WPGame.Instance.Players[1].cantBreakPin = true;                

				PZGameBoard.Instance.ForceSpawnGemType( GemType.None, null, null, -1 );
				break;
			}

			case "Fight3_ExplainPartnerSave":
			{
				WPGame.Instance.Players[1].cantBePinned = true;	
				break;
			}

			case "Fight3_ForceTag":
			{
				// Force the player to tag
				WPGame.Instance.playerSwitchCounter = 0;
				BattleHudController.Instance.UpdatePlayerSwitchCounter();
				break;
			}

			case "Fight3_Tagged2":
			{
				WPGame.Instance.Players[1].cantBePinned = false;
				WPGame.Instance.Players[1].cantBreakPin = true;

				foreach( AbilityState finisherState in WPGame.Instance.Players[0].AbilitySet )
				{
					if( finisherState != null && finisherState.IsFinisher() )
					{
						// Fills the finisher by the missing amount. Example: cost 10 with 6.4
						// filled truncates to 6 and fills 4.
						int fillAmount = finisherState.GetLinkBasedCost() - (int)finisherState.CostFilled;
						BattleHudController.Instance.FillAbilityMeter( finisherState, fillAmount, false, finisherState.Item.Form.CType, false );
						
						break;
					}
				}
				break;
			}

			case "Fight4_SetupBoard":
			{
				BattleHudController.Instance.abilityFillAmountScale = 2.0f;
				
				WPGame.Instance.Players[0].cantBePinned = true;	
				WPGame.Instance.Players[0].cantLose = true;
				
				WPGame.Instance.Players[1].cantBePinned = true;	
				WPGame.Instance.Players[1].cantLose = true;
				
				// The opponent keeps breaking pins until Fight4_UseFinisher turns this off.
				WPGame.Instance.Players[1].alwaysBreakPin = true;
				break;
			}

			case "Fight4_ExplainPinMeter":
			{
				break;
			}

			case "Fight4_OpponentsTurn":
			{
				WPGame.Instance.Players[0].cantBePinned = false;
				GemType pinGemType = PZGame.GetRandomGemType(new GemType[] { GemType.Loot, GemType.Rainbow });
				// Here the predicate argument is 0, so spawning continues until the player's own
				// side (index 0) is pinned.
				PZGameBoard.Instance.ForceSpawnGemType( pinGemType, IsOpponentPinned, 0, 1 );
				break;
			}

			case "Fight4_PlayerPinned":
			{
				// Makes the pinned player break out immediately.
				PZGameBoard.Instance.ForceBreakPin();
				break;
			}

			case "Fight4_PlayerKickout":
			{
				WPGame.Instance.Players[0].cantBePinned = true;	
				break;
			}
			
			case "Fight4_UseFinisher":
				// Special Case: Allow player to be pinned on his finisher attack.
				WPGame.Instance.Players[1].cantBePinned = false;
				WPGame.Instance.Players[1].cantBreakPin = true;
                WPGame.Instance.Players[1].alwaysBreakPin = false;
				PZGameBoard.Instance.ForceSpawnGemType( GemType.None, null, null, -1 );
				break;

			}
		}
	}  
    
    void OnEnterTutorialStateV2(string tutorialID)
    {
		if( !string.IsNullOrEmpty( tutorialID ) )
		{
			switch( tutorialID )
			{
			case "Fight1_v2_LoadBattleScene":
			{
                MisaFen.SceneFlowManager.Instance.LoadBattleScene();
				break;
			}
			
			case "Fight1_v2_SetupBoard":
			{
				// lock all opponents and player
				for (int i = 0; i < 2; i++)
				{
					WPGame.Instance.Players[i].cantBePinned = true;
					WPGame.Instance.Players[i].cantLose = true;
				}
				
				GemType[] boardGems = new GemType[]
				{
 					GemType.Red, GemType.Yellow, GemType.Blue, GemType.Loot, GemType.Yellow, GemType.Green, GemType.Purple, GemType.Loot, GemType.Black, 
					GemType.Blue, GemType.Yellow, GemType.Red, GemType.Green, GemType.Black, GemType.Red, GemType.Blue, GemType.Green, GemType.Loot, 
					GemType.Black, GemType.Red, GemType.Purple, GemType.Yellow, GemType.Yellow, GemType.Red, GemType.Black, GemType.Purple, GemType.Loot, 
					GemType.Yellow, GemType.Loot, GemType.Green, GemType.Blue, GemType.Green, GemType.Yellow, GemType.Green, GemType.Black, GemType.Red, 
					GemType.Loot, GemType.Blue, GemType.Yellow, GemType.Black, GemType.Green, GemType.Purple, GemType.Yellow, GemType.Black, GemType.Black, 
					GemType.Purple, GemType.Green, GemType.Loot, GemType.Black, GemType.Blue, GemType.Red, GemType.Green, GemType.Red, GemType.Green, 
					GemType.Red, GemType.Red, GemType.Black, GemType.Black, GemType.Yellow, GemType.Black, GemType.Loot, GemType.Black, GemType.Black,
					GemType.Black, GemType.Green, GemType.Black, GemType.Black, GemType.Black, GemType.Black, GemType.Black, GemType.Blue, GemType.Red,
					GemType.Black, GemType.Black, GemType.Purple, GemType.Loot, GemType.Yellow, GemType.Purple, GemType.Black, GemType.Yellow, GemType.Purple,
					GemType.Purple, GemType.Blue, GemType.Purple, GemType.Blue, GemType.Black, GemType.Red, GemType.Purple, GemType.Blue, GemType.Red,
					GemType.Black, GemType.Black, GemType.Yellow, GemType.Black, GemType.Loot, GemType.Black, GemType.Black, GemType.Black, GemType.Green, GemType.Black,
					GemType.Black, GemType.Black, GemType.Black, GemType.Black, GemType.Blue, GemType.Red, GemType.Black, GemType.Black, GemType.Purple, GemType.Loot,
					GemType.Yellow, GemType.Purple, GemType.Black, GemType.Yellow, GemType.Purple, GemType.Purple, GemType.Blue, GemType.Purple, GemType.Blue,
					GemType.Black, GemType.Loot, GemType.Green, GemType.Yellow, GemType.Red, GemType.Black, GemType.Black
				};
				
				for( int index=0; index<boardGems.Length; ++index )
				{
					PZGameBoard.Instance.QueueSpawnedGemType( boardGems[index] );
				}
				                 
				// AI moves
				
				int[] aiMoveValues = new int[]
				{ 
					4, 0, 5, 0, 2, 1, 2, 0, -1, 0, 0, 0, 3, 3, 3, 4, 
				};
				
				// The same four-value grouping as the first fight: 16 values queue 4 forced AI
				// moves.
				for( int index=0; index<(aiMoveValues.Length/4); ++index )
				{
					WPGame.Instance.QueueForcedAIMove( aiMoveValues[index * 4], aiMoveValues[index * 4 + 1], aiMoveValues[index * 4 + 2], aiMoveValues[index * 4 + 3] );
				}
				break;
			}
			
			case "Fight1_v2_ExplainOpponentAbility":
            {
                WPGame.Instance.Players[1].cantLose = false;
                break;
            }
			
			// If the first ability cannot be used yet, its meter is filled by the truncated
			// remainder, so the effect being explained can be shown.
			case "Fight1_v2_ExplainAbilityEffect":
            {
				PlayerState player = WPGame.Instance.Players[0];
				AbilityState ability = player.AbilitySet[0];
				if (!ability.CanBeUsed())
				{
					ability.FillAbilityMeter((ability.GetMaxFillAmount() - (int)ability.CostFilled));
				}
				
				break;
                
            }
			
			case "Fight1_v2_ExplainAbility":
            {
                // Resets both sides to normal pin rules except that the opponent cannot break
                // pins.
                WPGame.Instance.Players[0].cantBePinned = false;                
                WPGame.Instance.Players[0].cantBreakPin = false;  
                WPGame.Instance.Players[0].alwaysBreakPin = false;   
                
                WPGame.Instance.Players[1].cantBePinned = false;  
                WPGame.Instance.Players[1].cantBreakPin = true;                
                WPGame.Instance.Players[1].alwaysBreakPin = false;  
                
                break;
            }

			case "Fight2_v2_SetupBoard":
			{
                WPGame.Instance.Players[0].cantBePinned = true;
                WPGame.Instance.Players[0].cantLose = true;
				
                WPGame.Instance.Players[1].cantBreakPin = true;
				
				GemType[] boardGems = new GemType[]
				{
					GemType.Green, GemType.Black, GemType.Blue, GemType.Loot, GemType.Purple, GemType.Red, GemType.Purple, GemType.Green, GemType.Black,
					GemType.Blue, GemType.Green, GemType.Purple, GemType.Red, GemType.Purple, GemType.Blue, GemType.Purple, GemType.Red, GemType.Yellow,
					GemType.Black, GemType.Blue, GemType.Green, GemType.Purple, GemType.Yellow, GemType.Yellow, GemType.Loot, GemType.Red, GemType.Purple,
					GemType.Red, GemType.Green, GemType.Black, GemType.Blue, GemType.Yellow, GemType.Green, GemType.Black, GemType.Black, GemType.Red,
					GemType.Yellow, GemType.Purple, GemType.Yellow, GemType.Green, GemType.Red, GemType.Blue, GemType.Green, GemType.Green, GemType.Red,
					GemType.Blue, GemType.Blue, GemType.Yellow, GemType.Loot, GemType.Green, GemType.Green, GemType.Purple, GemType.Purple, GemType.Purple, 
					GemType.Yellow, GemType.Purple, GemType.Yellow
				};
				
				for( int index=0; index<boardGems.Length; ++index )
				{
					PZGameBoard.Instance.QueueSpawnedGemType( boardGems[index] );
				}
				 
				break;
			}
                
			// Fights 3 and 4 in this table only stop the player from losing and make the player
			// always break pins.
			case "Fight3_v2_SetupBoard":
            {
				WPGame.Instance.Players[0].cantLose = true;
				WPGame.Instance.Players[0].alwaysBreakPin = true;
                break;
            }
			
			case "Fight4_v2_SetupBoard":
			{    
				WPGame.Instance.Players[0].cantLose = true;
				WPGame.Instance.Players[0].alwaysBreakPin = true;
				break;
			}
		}
	}
    }

    /// <summary>
    /// Predicate for forced spawning: true once the ability's filled cost reaches its link-based
    /// cost. Any argument that is not an AbilityState gives false.
    /// </summary>
    private bool IsAbilityCharged(object param)
    {
        AbilityState abilityState = param as AbilityState;
        return (abilityState != null && abilityState.Item != null && abilityState.CostFilled >= abilityState.GetLinkBasedCost());
    }

	/// <summary>
	/// The argument must be a boxed int player index, otherwise the cast throws; it checks
	/// whichever index is passed, for example 0 in Fight4_OpponentsTurn.
	/// </summary>
	private bool IsOpponentPinned(object param)
	{
		int playerIndex = (int)param;
		return PinMeter.Instance.IsPlayerPinned( playerIndex );
	}
    
    void OnExitTutorialState( string tutorialID )
    {
    }
    
    #region API
    
    /// <summary>
    /// Example: "ForcePlayMove( 1,2,3,4 )" gives func "ForcePlayMove" and param "1,2,3,4". Without
    /// '(' the whole call, untrimmed, is the name and param is null; "Foo(" gives param null. The
    /// last ')' is used, so nested parentheses stay inside param.
    /// </summary>
    public void ParseFunctionCall( string call, out string func, out string param )
    {
        int parenthesesIndex = call.IndexOf( "(" );
        int parenthesesEnd = call.LastIndexOf( ")" );
        
        if( parenthesesIndex >= 0 )
            func = call.Substring( 0, parenthesesIndex ).Trim();
        else
            func = call;
        
        if( parenthesesIndex >= 0 && parenthesesEnd >= 0 && parenthesesEnd > parenthesesIndex )
            param = call.Substring( parenthesesIndex + 1, parenthesesEnd - parenthesesIndex - 1 ).Trim();
        else
            param = null;
    }
    
    /// <summary>
    /// Reports false when no tutorial is active, regardless of the panel's collider.
    /// </summary>
    public bool IsFullScreenColliderActive()
    {
        if (!IsAnyTutorialActive())
            return false;
        
        return TutPanel.IsFullScreenColliderActive();
    }
    
    
    public void ShowChevron(List<PZGameGridCell> tutorialGridCells, bool onlyallowTappingOnFirstGridCell = true)
    {
        TutPanel.ShowChevron(tutorialGridCells, onlyallowTappingOnFirstGridCell);
    }
    
    /// <summary>
    /// Shows the Chevron Over the GameObject UI Location, that can point to either left or right
    /// </summary>
    /// <param name="goTargets"></param>
    /// <param name="move_1_way"></param>
    public void ShowChevron(List<GameObject> goTargets, bool move_1_way)
    {
        TutPanel.ShowChevron(goTargets, move_1_way);
    }
    
    /// <summary>
    /// Ignored when no tutorial is active, so callers that clear the active state first leave the
    /// chevron as it is.
    /// </summary>
    public void SetHandVisible( bool b )
    {
        if (!IsAnyTutorialActive())
            return;

        TutPanel.SetChevronVisible( b );
    }

    /// <summary>
    /// Names of the form "&lt;command(param)&gt;" run a search; command names are matched in lower
    /// case. When the search finds nothing, or the name has no command, the full name is passed to
    /// GameObject.Find, then retried with the low-end device name.
    /// </summary>
    public GameObject FindTargetObj(string name)
    {
        GameObject retValue = null;

        int commandStart = name.IndexOf('<');
        int commandEnd = name.LastIndexOf('>');

        if (commandStart >= 0 && commandEnd >= 0 && commandStart < commandEnd)
        {
            // Example: "<Find_Equippable_Gear(2)>" gives command "Find_Equippable_Gear" and
            // parameter "2".
            string command = name.Substring(commandStart + 1, commandEnd - commandStart - 1);

            commandStart = command.IndexOf('(');
            commandEnd = command.LastIndexOf(')');

            string commandParam = null;
            if (commandStart >= 0 && commandEnd >= 0 && commandStart < commandEnd)
            {
                commandParam = command.Substring(commandStart + 1, commandEnd - commandStart - 1);
                command = command.Substring(0, commandStart);
            }
            switch (command.ToLower())
            {
                case "find_lowest_health_group":
                    {
                        // Find the object with not healthInfoGroup when someone has low health
                        PVEPrepScreenController pveBladeController = UIManager.Instance.TryGetScreen<PVEPrepScreenController>();
                        if (pveBladeController != null)
                        {
                            // The lowest current-to-max health ratio wins, and ties keep the first
                            // blade. Example: 50/200 = 0.25 beats 90/100 = 0.9. The result is that
                            // blade's heal button root.
                            float lowHealth = 100f;
                            CharacterBladeScript lowBlade = null;
                            foreach (var wrestlerBlade in pveBladeController.playerBlades)
                            {
                                if (wrestlerBlade.Wrestler != null)
                                {
                                    float tHealth = wrestlerBlade.Wrestler.GetCurrentHP() / (float)wrestlerBlade.Wrestler.HP;
                                    if (tHealth < lowHealth)
                                    {
                                        lowHealth = tHealth;
                                        lowBlade = wrestlerBlade;
                                    }
                                }
                            }

                            if (lowBlade != null && lowBlade.healthInfoGroup != null)
                            {
                                retValue = lowBlade.healthInfoGroup.GetHealButtonRoot();
                            }
                        }
                    }
                    break;
                // Takes the first non-finisher ability of player 0 that can be used, then scans
                // the HUD tiles for a user-owned tile with the same form ID. The last matching
                // tile wins, and the search stops after that first ability.
                case "find_ready_to_use_non_finisher":
                    // Find the non-finisher ability link ready to use
                    for (int playerAbilityIndex=0; playerAbilityIndex< WPGame.Instance.Players[0].AbilitySet.Count; ++playerAbilityIndex)
                    {
                        AbilityState ability = WPGame.Instance.Players[0].AbilitySet[playerAbilityIndex];
                        if (ability != null && !ability.IsFinisher() && WPGame.Instance.Players[0].CanUseAbility(ability))
                        {
                            AbilityFillTileScript[] tiles = BattleHudController.Instance.gameObject.GetComponentsInChildren<AbilityFillTileScript>();
                            foreach (AbilityFillTileScript tile in tiles)
                            {
                                if (tile == null)
                                    continue;

                                if (tile.Ability.Owner == PlayerType.User && tile.Ability.Item.Form.ID == ability.Item.Form.ID)
                                {
                                    retValue = tile.gameObject;
                                }
                            }
                            break;
                        }
                    }
                    break;
                // The same search restricted to finisher abilities that can be used.
                case "find_ready_to_use_finisher":
                    // Find the finisher ability link ready to use
                    for (int playerAbilityIndex = 0; playerAbilityIndex < WPGame.Instance.Players[0].AbilitySet.Count; ++playerAbilityIndex)
                    {
                        AbilityState ability = WPGame.Instance.Players[0].AbilitySet[playerAbilityIndex];
                        if (ability != null && ability.IsFinisher() && WPGame.Instance.Players[0].CanUseAbility(ability))
                        {
                            AbilityFillTileScript[] tiles = BattleHudController.Instance.gameObject.GetComponentsInChildren<AbilityFillTileScript>();
                            foreach (AbilityFillTileScript tile in tiles)
                            {
                                if (tile == null)
                                    continue;

                                if (tile.Ability.Owner == PlayerType.User && tile.Ability.Item.Form.ID == ability.Item.Form.ID)
                                {
                                    retValue = tile.gameObject;
                                }
                            }
                            break;
                        }
                    }
                    break;
                // No usability check and no early break: all finishers are scanned, so the last
                // matching tile across them wins.
                case "findfinisherabilitychargetile":
                    // Find the finisher ability tile
                    for (int playerAbilityIndex = 0; playerAbilityIndex < WPGame.Instance.Players[0].AbilitySet.Count; ++playerAbilityIndex)
                    {
                        AbilityState ability = WPGame.Instance.Players[0].AbilitySet[playerAbilityIndex];
                        if (ability != null && ability.IsFinisher())
                        {
                            AbilityFillTileScript[] tiles = BattleHudController.Instance.gameObject.GetComponentsInChildren<AbilityFillTileScript>();
                            foreach (AbilityFillTileScript tile in tiles)
                            {
                                if (tile == null)
                                    continue;

                                if (tile.Ability.Owner == PlayerType.User && tile.Ability.Item.Form.ID == ability.Item.Form.ID)
                                {
                                    retValue = tile.gameObject;
                                }
                            }                            
                        }
                    }
                    break;
                // On the moves tab, the last move tile whose upgrade the current wrestler can
                // afford is returned.
                case "find_upgradable_ability":
                    {
                        RosterSuperstarHubController rosterSuperstarHubController = UIManager.Instance.TryGetScreen<RosterSuperstarHubController>();
                        if (rosterSuperstarHubController != null)
                        {
                            UITabScreen tabScreen = rosterSuperstarHubController.tabManager.activeTabScreen;
                            if (tabScreen != null)
                            {
                                RosterSuperstarMovesController movesController = tabScreen as RosterSuperstarMovesController;

                                if (movesController != null)
                                {
                                    WrestlerItem currentWrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrentWrestler();
                                    foreach (var tile in movesController.moveTileList)
                                    {
                                        AbilityItem abilityItem = tile.mAbility;
                                        if (abilityItem != null)
                                        {
                                            AbilityUpgradeCostData upgradeCost = DataManager<AbilityUpgradeCostDataManager, AbilityUpgradeCostData>.Instance.GetEntry(abilityItem.Form.Pattern, abilityItem.AbilityLevel);
                                            if (upgradeCost != null && upgradeCost.hasEnoughCurrencyForUpgrade(currentWrestler))
                                            {
                                                retValue = tile.gameObject;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                // On the gear tab, the first slot in the equip state is returned.
                case "find_equippable_gear":
                    {
                        RosterSuperstarHubController rosterSuperstarHubController = UIManager.Instance.TryGetScreen<RosterSuperstarHubController>();
                        if (rosterSuperstarHubController != null)
                        {
                            UITabScreen tabScreen = rosterSuperstarHubController.tabManager.activeTabScreen;
                            if (tabScreen != null)
                            {
                                RosterSuperstarGearController gearController = tabScreen as RosterSuperstarGearController;

                                if (gearController != null)
                                {
                                    foreach (RosterSuperstarGearSlotController slotController in gearController.GearSlotControllers)
                                    {
                                        if (slotController.State == GearSlotState.GEAR_EQUIP)
                                        {
                                            retValue = slotController.gameObject;
                                            break;
                                        }
                                    }

                                }
                            }
                        }
                    }
                    break;
                case "find_character_most_equippable_gear":
                    {
                        PVEPrepScreenController pveBladeController = UIManager.Instance.TryGetScreen<PVEPrepScreenController>();
                        if (pveBladeController != null)
                        {
                            // Requires strictly more gear than the current best, so ties keep the
                            // first blade and blades with zero equippable gear are never picked;
                            // the blade's "Button_Blade" child is returned.
                            int maxHave = 0;
                            CharacterBladeScript maxBlade = null;
                            foreach (var wrestlerBlade in pveBladeController.playerBlades)
                            {
                                if (wrestlerBlade.Wrestler != null)
                                {
                                    int gearHava = wrestlerBlade.Wrestler.GetEquippableGearCount();
                                    if (gearHava > maxHave)
                                    {
                                        maxHave = gearHava;
                                        maxBlade = wrestlerBlade;
                                    }
                                }
                            }

                            if (maxBlade != null)
                            {
                                retValue = maxBlade.gameObject.FindInChildren("Button_Blade");
                            }
                        }
                    }
                    break;
            }
		}

		if (retValue == null)
		{
			retValue = GameObject.Find(name);
			if (retValue == null) 
			{
				retValue = GameObject.Find(NameConvertToLowEndDevice(name));
			}
		}
		return retValue;
	}
    
    #endregion API
    
	private void ResetForceObjects( )
	{
		TutPanel.ResetForceObjects();
	}

	private GameObject GetAbilityPopupTutorialTargetObject(GameObject _obj)
	{
		if(_obj != null)
		{
			Button btn = _obj.GetComponentInChildren<Button>();
			if(btn != null)
			{
				return btn.gameObject;
			}
		}
		
		return null;
	}

	/// <summary>
	/// A condition that is false while the help screen is open and its superstar is still injured;
	/// it is true otherwise, including when the screen is absent.
	/// </summary>
	public static bool Func_IsStillSSInjured(string _param)
	{
		FactionRequestHelpController frhc = UIManager.Instance.TryGetScreen<FactionRequestHelpController> ();
		if(frhc != null && frhc.IsTUT_SS_StillInjured())
		{
			return false;
		}
		return true;
	}

	public static bool Func_IsRecruitPresentationStart(string param)
	{
		return EvoSequenceController.Instance.IsEvoActive();
	}

	public static bool Func_IsRecruitPresentationEnd(string param)
	{
		return !EvoSequenceController.Instance.IsEvoActive();
	}

	public static bool Func_PresentationNotWaitingForAdvance(string param)
	{
		return !EvoSequenceController.Instance.mWaitingForAdvance;
	}

	/// <summary>
	/// Expects "gate,stateId". When the gate is active and the state exists, that state becomes the
	/// jump target. It takes effect only as an exit function, because AdvanceTutorialState reads
	/// the override just after passing the state.
	/// </summary>
	private void Func_JumpIfGateIsActive(string param)
	{
		string[] groupdata = param.Split(new char[] {','});
		if (UIManager.HasInstance && groupdata.Length > 1 && UIManager.Instance.IsGateActive(groupdata[0].Trim()))
		{
			string state_name = groupdata[1].Trim();
			if (!string.IsNullOrEmpty(state_name))
			{
				TutorialState ts = DataManager<TutorialDataManager, TutorialState>.Instance.GetData(state_name);
				if (ts != null)
				{
					OverwriteNextState = DataManager<TutorialDataManager, TutorialState>.Instance.GetData(ts.Index);
				}
			}
		}
    }

	/// <summary>
	/// The parameter is a state ID; reports true when at least one of that state's targets is
	/// currently found.
	/// </summary>
	public bool Func_IsTargetObjectExist(string param)
	{
		TutorialState state = DataManager<TutorialDataManager, TutorialState>.Instance.GetData( param );

		GameObject[] results = this.GetTargetObject( state );

		if (results != null && results.Length > 0)
		{
			return true;
		}

		return false;
	}

	private void Func_OpenRankupPopup(string param)
	{
		int level = 1;
		// A failed parse sets level to 0, replacing the initial 1.
		int.TryParse( param, out level );
		PlayerRankupController.Show (level);
	}

	/// <summary>
	/// Parameterless, so it is reachable only by SendMessage dispatch, which ignores the argument.
	/// </summary>
	private void Func_CloseRankupPopup()
	{
		
		PlayerRankupController.Close ();
	}

	private void Func_ShowBackStage()
	{
		// Hides the current screen while the backstage is open; the hide function below restores
		// it.
		UIManager.Instance.DisplayCurrentScreen(false);
		GachaSequenceController.Instance.OpenBackstage ();
	} 

	private void Func_HideBackStage()         
	{
		UIManager.Instance.DisplayCurrentScreen(true);
		GachaSequenceController.Instance.CloseBackstage ();
	}

	public static bool Func_ScreenFadeWait(string _param)
	{
		if(!ScreenFadeController.Instance.IsAnimationActive())
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Hands InputLock the shared restriction list, which name entry fills with its OK button.
	/// </summary>
	public void Func_LockButtonInput()
	{
		InputLock.LockButtonInput(ColliderRestrictionList);
	}

	/// <summary>
	/// Static and never cleared here, so objects added by earlier name-entry prompts stay in it.
	/// </summary>
	public static List<GameObject> ColliderRestrictionList = new List<GameObject>();

	/// <summary>
	/// Expects "col,row" pairs. Example: "2,3,4,3" highlights cells (2,3) and (4,3). A trailing odd
	/// value is ignored, missing cells are skipped, and non-numeric values throw from int.Parse.
	/// </summary>
	private void Func_HighlightGridCells (string param = "")
    {
        string[] _parts = param.Split( new char[] { ',' } );

		int cellCount = _parts.Length / 2;
        List<PZGameGridCell> _cells = new List<PZGameGridCell>();
        PZGameBoard pBoard = PZGameBoard.Instance;
        
        for (int i = 0; i < cellCount; i++)
        {
            int column = int.Parse(_parts[i * 2]);
            int row = int.Parse(_parts[i * 2 + 1]);

            PZGameGridCell cell = pBoard.GetGridCell(column, row);
            if (cell != null)
            {
                _cells.Add(cell);
            }
        }

        pBoard.HighlightTutorialGridCells(true, _cells);
    }

    private void Func_UnhighlightGridCells()
    {
        PZGameBoard.Instance.HighlightTutorialGridCells(false, null);
    }
    
	/// <summary>
	/// Expects "c1,r1,c2,r2[,true]"; fewer than four parts does nothing. The fifth part forces a
	/// match only when it reads "true" in any case, and int.Parse accepts the spaces around values.
	/// </summary>
	public void Func_ForcePlayMove( string param )
    {
		TutorialState state = GetActiveState();
		
		string[] _parts = param.Split( new char[] { ',' } );
		
		if( _parts.Length < 4 )
			return;
		
		int column1 = int.Parse( _parts[0] );
		int row1 = int.Parse( _parts[1] );
		
		int column2 = int.Parse( _parts[2] );
		int row2 = int.Parse( _parts[3] );
		
		bool forceMatch = _parts.Length >= 5 ? _parts[4].Trim().ToLower() == "true" : false;
		
		PZGameBoard.Instance.ForcePlayMove( column1, row1, column2, row2, forceMatch );
	}
	
	/// <summary>
	/// Exactly three parts are required: two target names for the chevron and the slider value to
	/// reach.
	/// </summary>
	public void Func_ForceSetSlider( string param )
	{
		TutorialState state = GetActiveState();
		
		string[] _parts = param.Split( new char[] { ',' } );
		
		if( _parts.Length != 3 )
			return;

		List<string> _targetnames = new List<string> ();
		_targetnames.Add(_parts[0].Trim());
		_targetnames.Add(_parts[1].Trim());

		int _targetIndex = int.Parse( _parts[2] );

				
		StartCoroutine (FindTargetForSlider (_targetnames, _targetIndex));

	}

	/// <summary>
	/// Waits for each target in turn, shows the chevron, waits for the hub screen and its slider,
	/// then unlocks the slider. Once the slider holds exactly the target value, it freezes the
	/// slider, hides the hand and forces the active state to Done.
	/// </summary>
	IEnumerator FindTargetForSlider(List<string> list, int target)
	{
		List<GameObject> objs = new List<GameObject>();
		foreach(string target_name in list)
		{
			GameObject _obj = TutorialController.Instance.FindTargetObj( target_name );
			while (_obj == null) 
			{
				_obj = TutorialController.Instance.FindTargetObj( target_name );
				yield return null;			
			}
		
			objs.Add( _obj );
		}

		// show the hand already
		TutorialController.Instance.ShowChevron(objs, true);

		UIScreen scr = UIManager.Instance.TryGetScreen<RosterSuperstarHubController>();
		while(scr == null)
		{
			scr = UIManager.Instance.TryGetScreen<RosterSuperstarHubController>();
			yield return null;
		}
		
		Slider sld = scr.gameObject.GetComponentInChildren<Slider>();
		while(sld == null)
		{
			sld = scr.gameObject.GetComponentInChildren<Slider>();
			yield return null;
		}
		
		IgnoreButtonInput iui = sld.GetComponent<IgnoreButtonInput>();
		iui.Lock = false;
		
		// The float value is compared with exact equality, so the target must be a value the
		// slider can land on exactly.
		while(sld.value != target)
		{
			yield return null;
		}

        sld.interactable = false;        
		TutorialController.Instance.SetHandVisible( false );

		TutorialState state = GetActiveState();
		SetState( state, TutorialPhase.Done );
	}
	
	/// <summary>
	/// Expects exactly two target names, which the chevron uses to guide the level-up slider.
	/// </summary>
	public void Func_ForceLevelUp( string param )
    {
		TutorialState state = GetActiveState();
        
        string[] _parts = param.Split( new char[] { ',' } );
        
        if( _parts.Length != 2 )
            return;
        
		List<string> _targetnames = new List<string> ();
		_targetnames.Add(_parts[0].Trim());
		_targetnames.Add(_parts[1].Trim());
		
        StartCoroutine (ForceLevelUp_Sequence (_targetnames));
	}
		
	IEnumerator ForceLevelUp_Sequence(List<string> list)
	{
		List<GameObject> objs = new List<GameObject>();
		foreach(string target_name in list)
		{
			GameObject _obj = TutorialController.Instance.FindTargetObj( target_name );
			while (_obj == null) 
			{
				_obj = TutorialController.Instance.FindTargetObj( target_name );
				yield return null;			
			}
			
			objs.Add( _obj );
		}
		
		// show the hand already
		TutorialController.Instance.ShowChevron(objs, true);
		
		UIScreen scr = UIManager.Instance.TryGetScreen<RosterSuperstarHubController>();
		while(scr == null)
		{
			scr = UIManager.Instance.TryGetScreen<RosterSuperstarHubController>();
			yield return null;
		}
		RosterSuperstarHubController _controller = scr as RosterSuperstarHubController;

		WrestlerItem w = _controller.CURRENT_WRESTLER;
		int startLevel = w.Level;

		Slider sld = scr.gameObject.GetComponentInChildren<Slider>();
		while(sld == null)
		{
			sld = scr.gameObject.GetComponentInChildren<Slider>();
			yield return null;
		}
		
		IgnoreButtonInput iui = sld.GetComponent<IgnoreButtonInput>();
		iui.Lock = false;

		TutorialState state = GetActiveState();

		// Uses the state's first registered object as the confirm button. If there is none, the
		// coroutine ends after unlocking the slider.
		if (state != null && state.ObjectList != null && state.ObjectList.Count > 0)
		{
			IgnoreButtonInput targetButton = state.ObjectList[0].GetComponent<IgnoreButtonInput>();
			if (targetButton != null) 
			{
				// Runs until the captured state is completed. Moving the slider above its minimum
				// (or having a fixed range) unlocks the confirm button and shows the pointer; at
				// the minimum, the button is relocked and the chevron shown again.
				while (!state.Completed) 
				{
					int sliderValue = (int)sld.value;
					int sliderMin = (int)sld.minValue;
					int sliderMax = (int)sld.maxValue;
					if (sliderValue > sliderMin || sliderMin == sliderMax)
					{
						TutPanel.PointerObject.gameObject.SetActive(true);
						targetButton.Lock = false;
						TutPanel.SetChevronVisible(false);
					} 
					else
					{
						TutPanel.PointerObject.gameObject.SetActive(false);
						targetButton.Lock = true;
						if (!TutPanel.IsChevronVisible())
						{
							TutorialController.Instance.ShowChevron(objs, true);
						}
						TutPanel.SetChevronVisible(true);
					}
					TutPanel.SetChevronVisible(targetButton.Lock);

					yield return null;
				}
			}
		}
	}

	/// <summary>
	/// The start check reports false when the hub screen or the details tab is missing; the
	/// matching end check below reports true in that case.
	/// </summary>
	public static bool Func_IsLevelUpPresentationStart(string param)
	{
		RosterSuperstarHubController rosterSuperstarHubController = UIManager.Instance.TryGetScreen<RosterSuperstarHubController>();
		if (rosterSuperstarHubController != null)
		{
			UITabScreen tabScreen = rosterSuperstarHubController.tabManager.activeTabScreen;
			if (tabScreen != null)
			{
				RosterSuperstarDetailsController controller = tabScreen as RosterSuperstarDetailsController;
				
				if (controller != null)
				{
					return controller.isAnimating;
				}
			}
		}
		return false;
	}
	
	public static bool Func_IsLevelUpPresentationEnd(string param)
	{
		RosterSuperstarHubController rosterSuperstarHubController = UIManager.Instance.TryGetScreen<RosterSuperstarHubController>();
		if (rosterSuperstarHubController != null)
		{
			UITabScreen tabScreen = rosterSuperstarHubController.tabManager.activeTabScreen;
			if (tabScreen != null)
			{
				RosterSuperstarDetailsController controller = tabScreen as RosterSuperstarDetailsController;
				
				if (controller != null)
				{
					return !controller.isAnimating;
				}
			}
		}
		return true;
	}
	
	public static bool Func_IsEnhancePresentationStart(string param)
	{
		return EvoSequenceController.Instance.mEvoSequenceActive;
	}
	
	public static bool Func_IsEnhancePresentationEnd(string param)
	{
		return !EvoSequenceController.Instance.mEvoSequenceActive;
	}
	
	/// <summary>
	/// True only when the moves tab has a selected ability, an upgrade cost entry exists and the
	/// hub's current wrestler can afford it.
	/// </summary>
	public static bool Func_IsCurrentAbilityUpgradable(string param)
	{
		RosterSuperstarHubController rosterSuperstarHubController = UIManager.Instance.TryGetScreen<RosterSuperstarHubController>();
		if (rosterSuperstarHubController != null)
		{
			UITabScreen tabScreen = rosterSuperstarHubController.tabManager.activeTabScreen;
			if (tabScreen != null)
			{
				RosterSuperstarMovesController movesController = tabScreen as RosterSuperstarMovesController;
				
				if (movesController != null)
				{
					AbilityItem abilityItem = movesController.SelectedAbilityItem;
					if (abilityItem != null)
					{
						AbilityUpgradeCostData upgradeCost = DataManager<AbilityUpgradeCostDataManager, AbilityUpgradeCostData>.Instance.GetEntry(abilityItem.Form.Pattern, abilityItem.AbilityLevel);
						if (upgradeCost != null)
						{
							return upgradeCost.hasEnoughCurrencyForUpgrade(rosterSuperstarHubController.CURRENT_WRESTLER);
						}
					}
				}
			}
		}
		return false;
	}
	
	public static bool Func_IsAbilityUpgradePresentationStart(string param)
	{
		RosterSuperstarHubController rosterSuperstarHubController = UIManager.Instance.TryGetScreen<RosterSuperstarHubController>();
		if (rosterSuperstarHubController != null)
		{
			UITabScreen tabScreen = rosterSuperstarHubController.tabManager.activeTabScreen;
			if (tabScreen != null)
			{
				RosterSuperstarMovesController movesController = tabScreen as RosterSuperstarMovesController;
				
				if (movesController != null)
				{
					return movesController.IsUpgradePresentation;
				}
			}
		}
		return false;
	}
	
	public static bool Func_IsAbilityUpgradePresentationEnd(string param)
	{
		RosterSuperstarHubController rosterSuperstarHubController = UIManager.Instance.TryGetScreen<RosterSuperstarHubController>();
		if (rosterSuperstarHubController != null)
		{
			UITabScreen tabScreen = rosterSuperstarHubController.tabManager.activeTabScreen;
			if (tabScreen != null)
			{
				RosterSuperstarMovesController movesController = tabScreen as RosterSuperstarMovesController;
				
				if (movesController != null)
				{
					return !movesController.IsUpgradePresentation;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// True when the hub screen is absent or the current wrestler has no equippable gear.
	/// </summary>
	public static bool Func_IsNoEquippableGear(string param)
	{
		RosterSuperstarHubController rosterSuperstarHubController = UIManager.Instance.TryGetScreen<RosterSuperstarHubController>();
		if (rosterSuperstarHubController != null)
		{
			if (rosterSuperstarHubController.CURRENT_WRESTLER.GetEquippableGearCount() > 0)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// True once the gear equip screen is gone.
	/// </summary>
	public static bool Func_NoEquipPopup(string param)
	{
		GearEquipController equipController = UIManager.Instance.TryGetScreen<GearEquipController>();
		if (equipController == null)
			return true;

		return false;
	}

	private void Func_PauseTime()
	{
		// A time scale of 0 also stops any coroutine or timer driven by Time.deltaTime until the
		// unpause call.
		Time.timeScale = 0.0f;		
	}

	private void Func_UnpauseTime()
	{
		Time.timeScale = 1.0f;
	}

	/// <summary>
	/// A static flag read by the battle game, separate from the engine time scale.
	/// </summary>
	private void Func_PauseBattle()
	{
		WPGame.tutorialPause = true;
	}
	
	private void Func_UnpauseBattle()
	{
		WPGame.tutorialPause = false;
	}

	private void Func_SetTapObjectOffset(string param)
	{
		TutPanel.SetTapObjectOffset(param);
	}


	private void Func_ShowArrowOnBuff(string param)
	{
		StartCoroutine( TutPanel.AttachTutorialObjectToBuffedItem(param) );
	}
	/// <summary>
	/// Also run at the start of every advance, so arrows and highlights never outlive their state.
	/// </summary>
	private void Func_HideArrows()
	{
		TutPanel.HideArrows ();
		TutPanel.HideHighlight ();
	}
	
	private void Func_ForceTapButton(string param)
	{
		Func_ForceTapButtonWithSpawnWait(param);
	}
	
	/// <summary>
	/// Battle info popups are closed first so they do not cover the tap target.
	/// </summary>
	private void Func_ForceTapButtonWithSpawnWait(string param)
	{
		HideSSInfoPopupsInBattleScene();
		StartCoroutine( TutPanel.AttachTutorialObjectToTapTarget(param) );
	}
	
	private void HideSSInfoPopupsInBattleScene()
	{
		if (SceneFlowManager.Instance.InBattleScene() && BattleHudController.HasInstance)
		{
			BattleHudController.Instance.CloseAllSSInfoPopup(false);
		}
	}
	
	/// <summary>
	/// Expects "playerIndex,abilityId". Having no Func_ prefix, it cannot be named from state data.
	/// An out-of-range player or unknown ability gives false, and a non-numeric index throws from
	/// int.Parse.
	/// </summary>
	public static bool IsAbilityReady( string param )
	{
		string[] _parts = param.Split( new char[] { ',' } );
		
		int playerIndex = _parts.Length >= 1 ? int.Parse( _parts[0] ) : 0;
		string abilityId = _parts.Length >= 2 ? _parts[1].Trim() : string.Empty;

		if( playerIndex < 0 || playerIndex >= WPGame.Instance.Players.Length )
		{
			return false;
		}
		
		PlayerState player = WPGame.Instance.Players[playerIndex];
		
		AbilityState ability = player.GetAbilityState( abilityId );
		
		if( ability == null )
			return false;
		
		return player.CanUseAbility( ability );
	}

	public static bool IsAbilitySelected(string param)
	{
        string[] _parts = param.Split(new char[] { ',' });

        string abilityId = _parts.Length >= 1 ? _parts[0].Trim() : string.Empty;

        return _IsAbilitySelected(abilityId);
	}

    /// <summary>
    /// True only when the ability popup's selected tile carries an ability whose form ID matches.
    /// </summary>
    private static bool _IsAbilitySelected(string abilityID)
    {
        AbilityPopupController abilityPopup = UIManager.Instance.TryGetScreen<AbilityPopupController>();
        if (abilityPopup != null && abilityPopup.selectedTile != null && abilityPopup.selectedTile.Ability != null &&
            abilityPopup.selectedTile.Ability.Item != null && abilityPopup.selectedTile.Ability.Item.Form != null &&
            abilityPopup.selectedTile.Ability.Item.Form.ID == abilityID)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Passes the finisher's form ID to IsAbilitySelected, which keeps the text before any comma.
    /// </summary>
    public static bool Func_IsFinisherSelected(string param)
    {
        PlayerState player = WPGame.Instance.Players[0];
		int finisherIndex = player.GetFinisherAbilityIndex();
		if (finisherIndex >= 0) 
		{
			AbilityState finisherState = player.AbilitySet[finisherIndex];
			if (finisherState != null && finisherState.Item != null && finisherState.Item.Form != null)
            {
                return IsAbilitySelected(finisherState.Item.Form.ID);
            }
		}

        return false;
    }
    
    public static bool IsReachedTargetLevel(string param)
    {
        string[] _parts = param.Split( new char[] { ',' } );
        int level = 1;
        
        try
        {
            // TryParse does not throw, so a bad value sets level to 0 and any current wrestler
            // passes.
            int.TryParse (_parts [0], out level);
        }
        catch (Exception)
        {
            return true;
        }
        
        WrestlerItem wrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrentWrestler();
        if (wrestler != null && wrestler.Level >= level) 
        {
            return true;
        }
        
        return false;
    }

	private void JumpToMenu(string param)
	{
		string[] _parts = param.Split( new char[] { ',' } );
		
		if( _parts.Length < 1 )
			return;
		
		BottomMenuController.Instance.MenuForceOpen(_parts[0]);
	}

	public static bool Func_IsMenuReady(string param)
	{
		return BottomMenuController.Instance.IsMenuReady(param);
	}

	public static bool IsBottomMenuAnimationFinished()
	{
		return BottomMenuController.Instance.IsAnimationActiveForCurrentFocusedMenu();
	}

	/// <summary>
	/// Any game state other than the first player's turn counts as tagging.
	/// </summary>
	public static bool IsTagging(string param)
	{
		return WPGame.Instance.GetCurrentGameState() != GameState.P1Turn;
	}
    
    public enum PopupType
    {
        Reguler_Left = 0,
        Reguler_Right,
        Big_Left,
        Big_Right
    }

    private enum UniqueNameStatus
    {
        NotChecked = 0,
        Unique,
        NotUnique
    }

    private void HideAbilityPopup(string param = "")
    {
        AbilityPopupController abilityController = UIManager.Instance.TryGetScreen<AbilityPopupController>();
        if (abilityController != null)
        {
            abilityController.CloseScreen();
        }
    }

    private void EnableAbilityPopup(string param)
    {
        // Any value other than "false", in any case, enables.
        EnableAbilityPopup(param.ToLower() != "false");
    }

	/// <summary>
	/// Set by DisplayState and cleared when a state is passed or entered.
	/// </summary>
	public static TutorialState mDisplayedState = null;

    /// <summary>
    /// Disabling blocks user input at once, while enabling waits two frames before allowing it
    /// again.
    /// </summary>
    private void EnableAbilityPopup(bool b)
    {
        if (b)
        {
            StartCoroutine(EnableAbilityPopupCoroutine());
        }
        else
        {
            WPGame.Instance.disableUserInput = true;
        }
    }

    private IEnumerator EnableAbilityPopupCoroutine()
    {
        // pre close
        yield return null;
        yield return null;
        WPGame.Instance.disableUserInput = false;
    }

    private void Func_ShowFrontEndMenu( string param )
    {
		UIScreen.ScreenInfo currScreenInfo = new UIScreen.ScreenInfo();
		// Queues a push of the prefab named by param with a fresh, empty screen info.
		UIManager.Instance.QueuePush( UIPrefabs.GetPrefab<UIScreen>( param ), currScreenInfo );
    }
    
    /// <summary>
    /// Reports false while the named screen is on top and true otherwise.
    /// </summary>
    private bool Func_IsFrontEndMenuActive (string param)
    {
		UIScreen topScreen = UIManager.Instance.TopScreen ();
		if (topScreen != null && topScreen.m_PrefabShortName == param) 
		{
			return false;
		}
		return true;
    }
    
    private void Func_CloseFrontEndTopMenu()
    {
		UIScreen topScreen = UIManager.Instance.TopScreen ();
		if (topScreen != null) 
		{
			topScreen.CloseScreen();
		}
    }

	/// <summary>
	/// Fills placeholders in a localized string. &lt;user_name&gt; is replaced only when a player
	/// name exists and the key contains the token; the Fight2 and finisher placeholders are
	/// replaced in the result.
	/// </summary>
	public string GetLORNETIALocalizationAndReplaceUserName(string key)
	{
		string retValue = string.Empty;
		string userName = PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerPlayerName;
		if(string.IsNullOrEmpty(userName) || !key.Contains("<user_name>")) 
		{
			retValue = LORNETIALocalization.Get( key );
		} 
		else 
		{
			retValue = LORNETIALocalization.Get( key ).Replace("<user_name>", userName);
		}

		// The trainer superstar name is used for one string only, then cleared.
		if (!string.IsNullOrEmpty (mTrainerSSName)) 
		{
			retValue = LORNETIALocalization.Get( key ).Replace("<trainer_ss_name>", mTrainerSSName);
			mTrainerSSName = null;
		}

		// An unknown gem type leaves the placeholder replaced by an empty string.
		if (retValue.Contains("<Fight2GemType>"))
		{
			GemData gemData = DataManager<GemDataManager, GemData>.Instance.GetDataByGemType(Fight2GemType);

			retValue = retValue.Replace("<Fight2GemType>", (gemData != null) ? gemData.DisplayName : string.Empty);
		}
		
		if (retValue.Contains("<Fight2AbilityName>"))
		{
			retValue = retValue.Replace("<Fight2AbilityName>", Fight2AbilityName);
		}
		
		// Uses player 0's finisher color; without a finisher or gem data, the placeholder stays in
		// the text.
		if (retValue.Contains("<FinisherAbilityColor>"))
		{
			PlayerState player = WPGame.Instance.Players[0];
			int finisherIndex = player.GetFinisherAbilityIndex();
			if (finisherIndex >= 0) 
			{
				AbilityState finisherState = player.AbilitySet[finisherIndex];
				if (finisherState != null && finisherState.Item != null && finisherState.Item.Form != null)
				{
					GemData gemData = DataManager<GemDataManager, GemData>.Instance.GetDataByGemType(finisherState.Item.Form.CType);
					if (gemData != null)
					{
					retValue = retValue.Replace("<FinisherAbilityColor>", gemData.DisplayName);
				}
			}
		}
		}

		return retValue;
	}
		
	public void Func_ForcePlayFight2Move ()
	{
		// Builds a move string from the board's forced potential match. Example: cells (2,3) and
		// (2,4) give "2,3, 2,4, False", which ForcePlayMove parses as a move without a forced
		// match.
		if (PZGameBoard.Instance.forcedPotentialMatch != null)
		{
			PZGameGridCell c1 = PZGameBoard.Instance.forcedPotentialMatch.SwappedGridCells[0];
			PZGameGridCell c2 = PZGameBoard.Instance.forcedPotentialMatch.SwappedGridCells[1];

			Func_ForcePlayMove (c1.gridColumn.ToString()+","+c1.gridRow+", "+
			                    c2.gridColumn+","+c2.gridRow+", False");
		}
	}

	public void Func_Fight2_PlayMove2_Enter()
	{	
		// When no non-finisher ability is usable yet, the chosen ability's color keeps spawning
		// until that ability is charged.
		if (!Func_IsNonFinisherAbilityReady(null))
		{
			if (Fight2Ability != null)
			{
				PZGameBoard.Instance.ForceSpawnGemType(Fight2Ability.Item.Form.CType, IsAbilityCharged, Fight2Ability, 0);
			}
		}
	}
	
	public void Func_Fight2_PlayMove2_Exit()
	{
		
	}

    /// <summary>
    /// True when any ability saved by Fight2_SetupBoard can be used by player 0.
    /// </summary>
    public static bool Func_IsNonFinisherAbilityReady(string param)
    {
        if (Fight2NonFinisherAbilities != null)
        {
            for (int i=0; i<Fight2NonFinisherAbilities.Count; ++i)
            {
                AbilityState state = Fight2NonFinisherAbilities[i];
                if (state != null && WPGame.Instance.Players[0].CanUseAbility(state))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// True when the ability popup has any of those saved abilities selected.
    /// </summary>
    public static bool Func_IsNonFinisherAbilitySelected(string param)
    {
        if (Fight2NonFinisherAbilities != null)
        {
            for (int i = 0; i < Fight2NonFinisherAbilities.Count; ++i)
            {
                AbilityState state = Fight2NonFinisherAbilities[i];
                if (state != null && _IsAbilitySelected(state.Item.Form.ID))
                {
                    return true;
                }
            }
        }

        return false;
    }

	
	
	/// <summary>
	/// Skips name entry by forcing Done when the player already has a multiplayer name.
	/// </summary>
	public void Func_AdvanceIfPlayerNameSet ()
	{
		if (IsPlayerNameSet())
		{
			TutorialState activeState = GetActiveState();
			SetState( activeState, TutorialPhase.Done );
		}

	}

	/// <summary>
	/// Starts the finisher state only when the finisher is already charged; otherwise nothing
	/// happens.
	/// </summary>
	public void Func_Fight4_PlayerTurn3Exit ()
	{
		if (WPGame.Instance.Players[0].IsFinisherReady ()) 
		{
			StartCoroutine( UseFinisherCoroutine() );
		}
	}
    
    /// <summary>
    /// Like the turn-three exit, but when the finisher is not ready its color is forced until it is
    /// charged.
    /// </summary>
    public void Func_Fight4_PlayerTurn4Exit ()
    {
        if (WPGame.Instance.Players[0].IsFinisherReady()) 
        {
            StartCoroutine( UseFinisherCoroutine() );
        }
        else
        {
			PlayerState player = WPGame.Instance.Players[0];
			int finisherIndex = player.GetFinisherAbilityIndex();
			if (finisherIndex >= 0) 
			{
				AbilityState finisherState = player.AbilitySet[finisherIndex];
				// Requires # of finisher color to spawn as the finisher meets charge
				PZGameBoard.Instance.ForceSpawnGemType(finisherState.Item.Form.CType, IsAbilityCharged, finisherState, 0);
			}
        }
    }
    
    /// <summary>
    /// Locks input for one frame, then starts the finisher state. StartTutorial does not check for
    /// an active state, so this replaces the current one.
    /// </summary>
    IEnumerator UseFinisherCoroutine()
    {
        InputLock.Lock();
        yield return null;
        InputLock.Unlock();
        
        TutorialController.Instance.StartTutorial("Fight4_UseFinisher");
    }

	/// <summary>
	/// Shows a name prompt that cannot be cancelled, with input capped at MAX_NAME_LENGTH. The OK
	/// button is exempted from the input lock and added to ColliderRestrictionList so that it stays
	/// pressable under later button locks.
	/// </summary>
	public void Func_ShowNameEntry()
	{
		SimplePopupController.Instance.ShowInputNoCancel(
			LORNETIALocalization.Get("!!TUT_NAME_ENTRY_TITLE"),
			NameEntryDoneCallback,
			SimplePopupController.PopupPriority.Normal,
			null, 
			null, 
			new SimplePopupController.InputFieldConfig(MAX_NAME_LENGTH, string.Empty)
			);

		GameObject[] unlockList = {SimplePopupController.Instance.OkButton.gameObject};
		InputLock.UnlockButtonInput (unlockList);
		ColliderRestrictionList.Add (SimplePopupController.Instance.OkButton.gameObject);
	}

	public bool IsPlayerNameSet()
	{
		if (string.IsNullOrEmpty (PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerPlayerName)) 
		{
			return false;
		}
		return true;
	}

	IEnumerator ShowWarningAfterDelay()
	{
        // Waits for the previous popup's hide tween to finish, so the new message does not appear
        // while the old one closes; dismissing the message reopens name entry.
        while (SimplePopupController.Instance.popupFrame.hidePopupTween.AnyTweenPlaying())
        {
            yield return null;
        }

		string title = LORNETIALocalization.Get ("!!ERR_INVALID_NAME_TITLE");
		string body = LORNETIALocalization.Get ("!!ERR_EMPTY_NAME_BODY");

		MisaFen.LORNETIASoundPlayer.Instance.PlayErrorSound ();
		SimplePopupController.Instance.ShowMessage (title, body, ShowNameEntryAgain);
		LORNETIADebug.LogCriticalError (title + " - " + body);
	}

	IEnumerator ShowLengthWarningAfterDelay()
	{
        while (SimplePopupController.Instance.popupFrame.hidePopupTween.AnyTweenPlaying())
        {
            yield return null;
        }

		string title = LORNETIALocalization.Get ("!!ERR_INVALID_NAME_TITLE");
		// The limit is placed between two localized parts, for example "...start" + 15 + "end...".
		string body = LORNETIALocalization.Get ("!!ERR_TOO_LONG_NAME_BODY_START") + MAX_NAME_LENGTH + LORNETIALocalization.Get ("!!ERR_TOO_LONG_NAME_BODY_END");
		
		MisaFen.LORNETIASoundPlayer.Instance.PlayErrorSound ();
		SimplePopupController.Instance.ShowMessage (title, body, ShowNameEntryAgain);
		LORNETIADebug.LogCriticalError (title + " - " + body);
	}

	IEnumerator ShowASCIIWarningAfterDelay()
	{
        while (SimplePopupController.Instance.popupFrame.hidePopupTween.AnyTweenPlaying())
        {
            yield return null;
        }

		string title = LORNETIALocalization.Get ("!!ERR_INVALID_NAME_TITLE");
		string body = LORNETIALocalization.Get ("!!ERR_EMPTY_NAME_BODY");

		MisaFen.LORNETIASoundPlayer.Instance.PlayErrorSound ();
		SimplePopupController.Instance.ShowMessage (title, body, ShowNameEntryAgain);
		LORNETIADebug.LogCriticalError (title + " - " + body);
	}

	IEnumerator ShowProfanityWarningAfterDelay()
	{
        while (SimplePopupController.Instance.popupFrame.hidePopupTween.AnyTweenPlaying())
        {
            yield return null;
        }

		string title = LORNETIALocalization.Get ("!!ERR_INVALID_NAME_TITLE");
		string body = LORNETIALocalization.Get ("!!ERR_EMPTY_NAME_BODY");

		MisaFen.LORNETIASoundPlayer.Instance.PlayErrorSound ();
		SimplePopupController.Instance.ShowMessage (title, body, ShowNameEntryAgain);
		LORNETIADebug.LogCriticalError (title + " - " + body);
	}

	public void ShowNameEntryAgain()
	{
		StartCoroutine (ShowNameEntryAfterDelay ());
	}

	/// <summary>
	/// Hides or shows the top and bottom menus and, if present, the gacha room mesh behind name
	/// entry.
	/// </summary>
	public void ShowNameEntryBackgroundElements(bool show)
	{
		TopMenuController.Instance.gameObject.SetActive (show);
		BottomMenuController.Instance.gameObject.SetActive (show);
		if (GachaSequenceController.Instance.GachaRoomMesh != null) 
		{
			GachaSequenceController.Instance.GachaRoomMesh.gameObject.SetActive (show);
		}
	}

	/// <summary>
	/// When true, the next advance shows the background elements again and resets the flag.
	/// </summary>
	private bool name_entry_hide_backstage = false;

	IEnumerator ShowNameEntryAfterDelay()
	{
        while (SimplePopupController.Instance.popupFrame.hidePopupTween.AnyTweenPlaying())
        {
            yield return null;
        }

		Func_ShowNameEntry();
	}

	/// <summary>
	/// Checks run in order: profanity (if the filter exists), empty, all spaces, longer than
	/// MAX_NAME_LENGTH, then characters missing from the popup font. Each failure shows its warning
	/// and loops back to entry, and only input that passes every check goes to the server
	/// uniqueness check.
	/// </summary>
	private void NameEntryDoneCallback()
	{
		string userInputValue = SimplePopupController.Instance.GetInputValue();

		// first test for profanity
		if (DataManager<ProfanityFilterDataManager, ProfanityFilterData>.Instance != null && DataManager<ProfanityFilterDataManager, ProfanityFilterData>.Instance.ContainsProfanity(userInputValue))
		{
			StartCoroutine(ShowProfanityWarningAfterDelay());
		}
		else
		{
			bool blanktest = true;
			foreach (char c in userInputValue)
			{
				// The non-short-circuit & keeps the flag true only while every character is a
				// space. Example: "   " stays true and " a " becomes false; empty input is caught
				// just before.
				blanktest = blanktest & c == ' ';
			}
			
			if (userInputValue == string.Empty)
			{
				StartCoroutine(ShowWarningAfterDelay());
			}
			else if (blanktest)
			{
				StartCoroutine(ShowWarningAfterDelay());
			}
			else if (userInputValue.Length > MAX_NAME_LENGTH) 
			{
				StartCoroutine (ShowLengthWarningAfterDelay ());
			}
			else
			{
				bool has_invalid_input = false;
				TMP_FontAsset fontAsset = SimplePopupController.Instance.Body.font; 
				
				foreach (char c in userInputValue)
				{
					// The assignment records whether the font, including fallbacks, lacks this
					// character, and the first missing character stops the scan.
					if (has_invalid_input = !fontAsset.HasCharacter(c, true))
					{						
						StartCoroutine(ShowASCIIWarningAfterDelay ());
						break;
					}
				}

				if (!has_invalid_input)
				{
					TFServerOp errorCheck = Multiplayer.Multiplayer.CheckAndSetUniquePlayerName ( SessionManager.Instance.theSession, userInputValue, MAX_NAME_LENGTH, null);

					// Blocks until the unique-name check message arrives, after the server
					// operation is executed.
					ICMultiplayer.Instance.BlockTillMessage (ICMPMessageType.UNIQUE_PLAYERNAME_CHECK, null, errorCheck);
					errorCheck.Execute();
				}
			}
		}
	}

    /// <summary>
    /// Error code 0 stores the typed name as both the multiplayer and display name, reports it to
    /// analytics and advances the tutorial. Each other code shows a notice whose dismissal reopens
    /// name entry.
    /// </summary>
    public void ProcessUniqueName(ICMPMessageType message, string alternateName)
    {
        ICMPMessageResponse resp = ICMultiplayer.Instance.GetMessageResponse(message);

        int errorCode = resp.errorCode;
        if (errorCode == 0)
        {
            string userInputValue = SimplePopupController.Instance.GetInputValue();
            PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerPlayerName = userInputValue;
            PlayerInfoScript.Instance.SaveData.PlayerData.Name = userInputValue;
            WPAnalyticsManager.Instance.SetProperty("player_name", userInputValue, null);

            AdvanceTutorialState();
        }
        else if (errorCode == -60)
        {
            // Code -60 leads to the alternate-name notice, which carries the suggested name.
            StartCoroutine(ShowAlternateNameNoticeAfterDelay (alternateName));
        }
        else if (errorCode == -44)
        {
            StartCoroutine(ShowProfanityWarningAfterDelay());
        }
        else if (errorCode == -36)
        {
            // name taken
            StartCoroutine(ShowNameTakenNoticeAfterDelay());
        }
        else
        {
            StartCoroutine(ShowNameInvalidAfterDelay());
        }
    }

    IEnumerator ShowNameTakenNoticeAfterDelay()
    {
        while (SimplePopupController.Instance.popupFrame.hidePopupTween.AnyTweenPlaying())
        {
            yield return null;
        }

        SimplePopupController.Instance.ShowMessage(
            LORNETIALocalization.Get("!!NAME_TAKEN_TITLE"),
            LORNETIALocalization.Get("!!NAME_TAKEN_MESSAGE"),
            ShowNameEntryAgain
            );
    }

    IEnumerator ShowNameInvalidAfterDelay()
    {
        while (SimplePopupController.Instance.popupFrame.hidePopupTween.AnyTweenPlaying())
        {
            yield return null;
        }

        SimplePopupController.Instance.ShowMessage(
            LORNETIALocalization.Get("!!ERR_INVALID_NAME_TITLE"),
            LORNETIALocalization.Get("!!ERR_INVALID_NAME_BODY"),
            ShowNameEntryAgain
            );
    }

	IEnumerator ShowAlternateNameNoticeAfterDelay (string alternateName)
	{
        while (SimplePopupController.Instance.popupFrame.hidePopupTween.AnyTweenPlaying())
        {
            yield return null;
        }

		// Writes the suggested name into the popup's input field before the notice is shown.
		SimplePopupController.Instance.InputField.text = alternateName;

		SimplePopupController.Instance.ShowMessage (
			LORNETIALocalization.Get ("!!NAME_TAKEN_TITLE"),
			LORNETIALocalization.Get ("!!NAME_TAKEN_MESSAGE_DEFER"),
			ShowNameEntryAgain);
	}
	
	private void NameChangedCallback (ResponseFlag flag)
	{
	}
}
