/*
 * Runs the match-3 puzzle side of a battle as a state machine that Update polls each frame through
 * UpdatePuzzleState. The states wait on the board to finish moving, dropping and filling, and step
 * through setup, swap, match destruction, cascades, the search for potential matches and the end
 * of the turn. Player input comes in through the OnGridCell handlers, which track one dragged
 * cell, test a swap by briefly exchanging two blocks and asking the board for matches, then call
 * SwapBlocks with either a valid or an invalid-move state. Gem destruction runs in coroutines that
 * hold destroyBlockCount or directionalGemCount raised while they are pending, and the
 * DestroyBlocks state only drops blocks once both counters are back to zero. Damage and healing
 * from destroyed gems add up until ResetCalculations, and a shuffle can record a state to resume
 * once the board settles.
 */
using System.Collections.Generic;
using System.Collections;
using System.Text.RegularExpressions;
using System.IO;
using MisaFen;

using UnityEngine;
using UnityEngine.EventSystems;
using CodeStage.AntiCheat.ObscuredTypes;

using System;

public class PZGame : MonoBehaviour
{

	/// <summary>
	/// Set to true while DestroyExistingMatchesCoroutine runs and back to false when it finishes.
	/// It is static, so all instances share one flag.
	/// </summary>
	public static bool destroyingExistingMatches;

	#region members
	public const int STANDARD_MATCH_COUNT = 3;
    /// <summary>
    /// SwapBlocks sends presses into the drag-and-swap logic. SelectGridCell hands the next pressed
    /// cell to the callback stored by SelectGridCell.
    /// </summary>
    public enum InputMode
    {
        None,
        SwapBlocks,             // default mode is to allow swapping blocks
        SelectGridCell          // allow selecting one grid cell..
    }

	#region Enums

	/// <summary>
	/// SetPuzzleState is the only method here that assigns puzzleState. UpdatePuzzleState polls
	/// most of the waiting states each frame, while StartGame, Play and NextTurn do their work at
	/// once when entered.
	/// </summary>
	public enum PuzzleState
	{
		None,
		// Setup Phase
		Init,
		SetupBoard,
		FillBoard,
		FillingBoard,
		StartGame,
		
		// Puzzle Phase
		Ready,
		Play,					// a mode where the player can interact with the puzzle (drag tiles, swap, tap, etc.)
		SwapBlocks,				// swapping two blocks
		InvalidMove_SwapBlocks,	// swapping two blocks to check if it is a valid move
		InvalidMove_Swapped,	// cascades checked, no matches found, wait for tiles to finish moving then trigger undo later
		InvalidMove_UndoSwap,	// play undo-swap animation
		DestroyExistingMatches,
		DestroyBlocks,
		WaitForBlocksToDrop,
		FindPotentialMatches,
		NextTurn,
		EndTurn,

		// special states
		ReloadLevel,		// make sure to reset or reload the puzzle in this state
        UsingAbility,         // player is triggering an ability - a good time to send an analytics event
		Reshuffling,		// randomizing block order
		Stopped,			// gives other elements time to "shut down" before a reset occurs
	}

	#endregion

	#region Constants

	/// <summary>
	/// Staggers destruction inside a match: the gem at index i waits this value times (i + 1), so
	/// index 0 goes after 0.05 s and index 3 after 0.2 s.
	/// </summary>
	public const float DESTROY_BLOCK_DELAY_INCREMENT = 0.05f; 
	
	/// <summary>
	/// The second wait in DestroyBlockCoroutine, after the block is told to destroy itself and
	/// before the respawn check and the counter decrement.
	/// </summary>
	public float DESTROY_BLOCK_DELAY = 0.4f;
	public float FALL_GRAVITY = 2800.0f;
	public float SWAP_GEM_SPEED = 0.5f;
	
	#endregion
	
	#region Variables

	public PZGameBlock[] blockPrefabs;
	public GameObject blockDestroyFX;

	/// <summary>
	/// -1 means "not yet computed"; both GUIScale and Awake call InitGUIScale on first need, and
	/// the static value is then reused.
	/// </summary>
	private static float guiScale = -1;  // needs to stick around for multiple instances of PZGame
	/// <summary>
	/// Measured with Time.realtimeSinceStartup rather than scaled time, so it keeps advancing while
	/// Time.timeScale is 0.
	/// </summary>
	public static float guiDelta { get; private set; }			// Time in sec taken last frame
	public static float fixedGuiDelta { get; private set; }		// Time in sec between FixedUpdate() calls

	private static PZGame the_instance;

    private PZGameBoard board;
    private PZGameCamera gameCamera;
    private PuzzleState puzzleState = PuzzleState.None;
    List<SpawnBlockQueueItem> spawnBlockQueue = new List<SpawnBlockQueueItem>();

	private PZGameBlock             draggedBlock;        // the original block dragged by the player
    private PZGameGridCell draggedGridCell; 
	private bool					dragging;
    private PZGameGridCell                 selectedGridCell;    // the last grid cell touched or hovered over by the player during a drag operation
    private bool turnEnded;
    /// <summary>
    /// Incremented once per completed turn in NextTurn; FillBoard passes turnCount == 0 to the
    /// board to mark the first fill.
    /// </summary>
    private ObscuredInt turnCount = 0;
    /// <summary>
    /// Each DestroyBlockCoroutine holds one unit from its start until after both of its delays, and
    /// IsDoneDestroyingBlocks waits for it to fall to zero.
    /// </summary>
    private ObscuredInt destroyBlockCount = 0;		// a count of pending block destructions, this takes into account matches AND char abilities AND directional gems
    /// <summary>
    /// Each running TriggerDirectionalGemCoroutine or ClearGemsCoroutine holds one unit until it
    /// has gone through all its cells.
    /// </summary>
    private ObscuredInt directionalGemCount = 0;	// a count of directional gems in use
    /// <summary>
    /// Increases by one each time the board still has matches after blocks settle; it is reset when
    /// Play is entered and when a turn ends.
    /// </summary>
    private ObscuredInt cascadeCount = 0;
    /// <summary>
    /// INVALID_TOUCH_ID is -1234 so that it cannot clash with a touch index or with the small
    /// negative IDs that Update treats as mouse buttons.
    /// </summary>
    private int lastTouchID = INVALID_TOUCH_ID;
    private PZGameGridCell lastTouchedGridCell;
    /// <summary>
    /// Holds a press that arrived while input was refused. Update replays it once the first player
    /// is human, it is their turn and the state is Play, provided the cell still holds
    /// queuedTouchedBlock.
    /// </summary>
    private int queuedTouchID = INVALID_TOUCH_ID;
    private PZGameGridCell queuedTouchedGridCell;
    private PZGameBlock queuedTouchedBlock;
    private const int INVALID_TOUCH_ID = -1234;
    private Vector2 queuedTouchPos;
	private static float lastGUIUpdate = 0;
	private static bool lastGUIUpdateValid = false;
	private static float lastFixedGUIUpdate = 0;
	private static bool lastFixedGUIUpdateValid = false;

    /// <summary>
    /// Read by EndTurn, by SetPuzzleState(NextTurn) and by the WaitForBlocksToDrop state; Reset
    /// clears it.
    /// </summary>
    public static bool needToDropBlocks { get; set; }            // if true, when NextTurn runs, drop blocks first
	/// <summary>
	/// The two cells passed to the last SwapBlocks call; UndoSwap swaps them back and
	/// SwappedGridCells exposes them.
	/// </summary>
	private PZGameGridCell[] swappedGridCells = new PZGameGridCell[2];
	/// <summary>
	/// While true, a settled board with no matches only clears this flag, instead of starting the
	/// search for potential matches that ends the turn.
	/// </summary>
	private bool reshuffling;
	
	#region Score

	/// <summary>
	/// Running totals for the current turn; ResetCalculations zeroes them at the start of each
	/// turn.
	/// </summary>
	private ObscuredInt totalGemDamage = 0;
	private ObscuredInt totalGemHealing = 0;

	public int TotalGemDamage { get { return (int) totalGemDamage; } }
	public int TotalGemHealing { get { return (int) totalGemHealing; } }

	#endregion

    // Ability Charges
    public int ChargeCount = 3;

	// callback which gets invoked when player selects a grid cell
	System.Action<PZGameGridCell>			selectGridCellCallback = null;
	/// <summary>
	/// Called every frame while inputMode is SelectGridCell; both callbacks are cleared as soon as
	/// a cell is picked.
	/// </summary>
	System.Action							selectGridCellUpdateCallback = null;

	EventSystem eventSystem;
	
    /// <summary>
    /// None means "end the turn" once the potential-match search completes; any other value is
    /// entered instead and then cleared, so it applies once.
    /// </summary>
    PuzzleState nextStateAfterShuffle;
    AudioSource audioSource;
    public AudioClip matchSound;
	public AudioClip gemFallSound;
	public AudioClip GemsDropSound;
	public AudioClip BlastSound;
	#endregion

	#endregion


	#region Accessors/Mutators/Proxies

	/// <summary>
	/// Looks up the scene's PZGame on first use and caches it; the lookup runs again only if the
	/// cached object has been destroyed and compares equal to null.
	/// </summary>
	public static PZGame Instance
	{
		get
		{
			if (the_instance == null) {
				the_instance = FindObjectOfType<PZGame>();
			}
			return the_instance;
		}
	}

	public static float GUIScale
	{
		get
		{
			if (guiScale < 0) {
				InitGUIScale();
			}
			return guiScale;
		}
	}
	
	public PuzzleState GetPuzzleState() { return puzzleState; }

    public bool IsPuzzleStateInvalidMove()
    {
        return (puzzleState == PuzzleState.InvalidMove_SwapBlocks) || (puzzleState == PuzzleState.InvalidMove_Swapped) || (puzzleState == PuzzleState.InvalidMove_UndoSwap);
    }

    public bool Dragging { get { return dragging; } }
    public int CascadeCount { get { return cascadeCount; } }
	public PZGameGridCell[] SwappedGridCells { get { return swappedGridCells; } }

    public InputMode inputMode { get; set; }

	#endregion

	#region Unity Events

	/// <summary>
	/// Replaces each block prefab in place with the FixPrefab result, so later GetBlockPrefabs
	/// calls see the fixed versions. The camera stays disabled until the SetupBoard state enables
	/// and sets it up.
	/// </summary>
	private void Awake()
	{
		for( int b = 0; b < blockPrefabs.Length; b++ ) {
			blockPrefabs[b] = MisaFen.LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab( blockPrefabs[b], false ) as PZGameBlock;
			LORNETIAResourceManager.ApplyFastUIShaderToChildren( blockPrefabs[b].gameObject );
		}

		if (guiScale < 0) {
			InitGUIScale();
		}
		
		gameCamera = PZGameCamera.Instance;
		if (gameCamera != null) {
			gameCamera.enabled = false;
		}
		
		board = PZGameBoard.Instance;
		
		inputMode = InputMode.SwapBlocks;

		eventSystem = FindObjectOfType(typeof(EventSystem)) as EventSystem;

		audioSource = GetComponent (typeof(AudioSource)) as AudioSource;
	}

	// Use this for initialization
	private void Start()
	{
		Reset();
	}
	

	/// <summary>
	/// Clears the turn bookkeeping and resets the board; the Init state calls it again before every
	/// new setup.
	/// </summary>
	private void Reset()
	{
		turnEnded = false;
		turnCount = 0;
        needToDropBlocks = false;
		board.Reset();
		
		reshuffling = false;
		cascadeCount = 0;
		nextStateAfterShuffle = PuzzleState.None;
	}

    private void OpponentSwitchCallback()
    {
        // A negative index means no teammate is available, so no switch happens.
        int index = MisaFen.Singleton<WPGame>.Instance.getAvailableTeammateIndex((int)PlayerType.Opponent);
        if (index < 0)
            return;

        MisaFen.Singleton<WPGame>.Instance.SwitchCharacters(index, PlayerType.Opponent, false, false);
    }

    /// <summary>
    /// Timing is updated first and the pause check comes second, so guiDelta stays current even on
    /// paused frames.
    /// </summary>
    private void Update() 
    {
		WPGame wpgame = MisaFen.Singleton<WPGame>.Instance;

		if( lastGUIUpdateValid ) {
			guiDelta = Time.realtimeSinceStartup - lastGUIUpdate;
		} else {
			guiDelta = 0.0f;
		}
		lastGUIUpdate = Time.realtimeSinceStartup;
		lastGUIUpdateValid = true;

        // With PauseGame(true) setting timeScale to 0, no queued input is replayed and the puzzle
        // state does not advance.
        if (Time.timeScale <= 0.0f) {
            return;
        }

		// if grid cell was touched, time to highlight it
		if ( wpgame.IsHuman(0) && wpgame.GetCurrentGameState() == GameState.P1Turn &&
		    (GetPuzzleState() == PuzzleState.Play) && 
		    (inputMode == InputMode.SwapBlocks) &&
		    queuedTouchedGridCell != null && 
		    queuedTouchID != INVALID_TOUCH_ID &&
		    !board.IsForcingMove() && !InputLock.IsLocked() && TutorialController.GetActiveState() == null && 
		    !PZGameBoard.Instance.IsFlippingGems() ) {
			// If the board has since moved a different block into the queued cell, the stale press
			// is dropped. Otherwise it is replayed as a press, and if the finger or button is
			// still down it continues as a drag.
			if( queuedTouchedGridCell.block == queuedTouchedBlock ) {
				eventSystem.SetSelectedGameObject(queuedTouchedGridCell.gameObject);
                OnGridCellPress(queuedTouchedGridCell, true, queuedTouchID);
                Vector2 pos = Vector2.zero;
                bool shouldRunDragLogic = false;
                //	editor emulates touches with mouse clicks and prefixes the index with a negative number
                if (queuedTouchID < 0) {
                    // Negative IDs map to mouse buttons: -1 reads button 0 and -2 reads button 1.
                    shouldRunDragLogic = Input.GetMouseButton(-queuedTouchID - 1);
                    pos = Input.mousePosition;
                } else if (queuedTouchID < Input.touchCount) {
                    Touch touch = Input.GetTouch(queuedTouchID);
                    switch (touch.phase) {
                        case TouchPhase.Began:
                        case TouchPhase.Moved:
                        case TouchPhase.Stationary:
                            shouldRunDragLogic = true;
                            pos = touch.position;
                            break;
                    }
                }
                if (shouldRunDragLogic) {
					Camera c = gameCamera.theCamera;
					if( c != null ) {
						PZGameGridCell targetCell = null;
                        Vector3 mp = pos;
                        mp.z = c.nearClipPlane;

						// UI raycaster
						PointerEventData ped = new PointerEventData(eventSystem);
						ped.position = pos;
						List<RaycastResult> results = new List<RaycastResult>();
						eventSystem.RaycastAll(ped, results);
						foreach( RaycastResult result in results ) {
							if( result.gameObject != null ) {
								PZGameGridCell resultCell = FindInParents<PZGameGridCell>(result.gameObject);
								if( resultCell != null ) {
									targetCell = resultCell;
									break;
								}
							}
						}
						
						if (targetCell != null) {
							OnGridCellDragOver( 
								queuedTouchedGridCell,
								targetCell,
								queuedTouchID); 
						} else {
							OnGridCellDrag( queuedTouchedGridCell, queuedTouchID );
						}
					}
				}
			}
			// The queued press is consumed whether or not it matched, so it is replayed at most
			// once.
			queuedTouchedGridCell = null;
        }

        UpdatePuzzleState();

		switch( inputMode ) {
		case InputMode.SelectGridCell:
			if( selectGridCellUpdateCallback != null ) {
				selectGridCellUpdateCallback();
			}
			break;
		}
    }

	private void FixedUpdate() {
		if( lastFixedGUIUpdateValid ) {
			fixedGuiDelta = Time.realtimeSinceStartup - lastFixedGUIUpdate;
		} else {
			fixedGuiDelta = 0.0f;
		}
		lastFixedGUIUpdate = Time.realtimeSinceStartup;
		lastFixedGUIUpdateValid = true;
	}

	
	/// <summary>
	/// Setup flows Init, SetupBoard, FillBoard, FillingBoard, and then the fill callback moves to
	/// WaitForBlocksToDrop. A turn flows swap, DestroyExistingMatches, DestroyBlocks,
	/// WaitForBlocksToDrop, and either more matches (a cascade) or FindPotentialMatches, which ends
	/// in the turn callbacks.
	/// </summary>
	private void UpdatePuzzleState()
	{
		switch(puzzleState) {
			case PuzzleState.Init:
				Reset();
				SetPuzzleState(PuzzleState.SetupBoard);
				break;
				
			case PuzzleState.SetupBoard:
				MisaFen.Singleton<WPGame>.Instance.OnSetupBoard();
				if (board != null) {
					board.Setup();
				}
			
				if (gameCamera != null) {
					gameCamera.enabled = true;
					gameCamera.Setup();
				}
				SetPuzzleState(PuzzleState.FillBoard);
				break;
				
			case PuzzleState.FillBoard:
				if (board != null) {
                    MisaFen.Singleton<WPGame>.Instance.UpdateDropRate (true);
                    // The state is set before FillBoard so that FillBoardDoneCallback's switch to
                    // WaitForBlocksToDrop is not overwritten if the board calls it right away.
                    SetPuzzleState(PuzzleState.FillingBoard);
					board.FillBoard(turnCount == 0, true, FillBoardDoneCallback);
				} else {
					SetPuzzleState(PuzzleState.WaitForBlocksToDrop);
				}
				break;
				
			case PuzzleState.Play:
				break;
				
			case PuzzleState.SwapBlocks:
				// wait for tiles to stop moving
				if (board == null || board.IsDoneMovingBlocks()) {
                    SetPuzzleState(PuzzleState.DestroyExistingMatches);
                }	
				break;	
				
			case PuzzleState.InvalidMove_SwapBlocks:
				// wait for tiles to stop moving
				if (board == null || board.IsDoneMovingBlocks()) {
					SetPuzzleState(PuzzleState.InvalidMove_Swapped);
				}	
				break;	

			case PuzzleState.InvalidMove_UndoSwap:
				// wait for tiles to stop moving
				if (board == null || board.IsDoneMovingBlocks()) {
					SetPuzzleState(PuzzleState.Play);
				}	
				break;	
				
			// Run all matches
			case PuzzleState.DestroyExistingMatches:
					// With default arguments the coroutine never yields, so when this call returns
					// the state has already moved to DestroyBlocks, or to WaitForBlocksToDrop if
					// no match was found, and the call is not repeated next frame.
					DestroyExistingMatches(); 
					break;
					
			// Wait for blocks destroyed
			// Fall blocks
			case PuzzleState.DestroyBlocks:
                // Waits until every pending destruction and directional clear has finished;
                // DropBlocks then moves the state to WaitForBlocksToDrop.
                if (IsDoneDestroyingBlocks())
                {
                    MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_ExplainLineClear");

                    DropBlocks();
					if (audioSource != null) {
						audioSource.PlayOneShot (gemFallSound);
					}
				}
				break;				

			// Wait for blocks to stop falling
			case PuzzleState.WaitForBlocksToDrop:

				if (board == null || board.IsDoneDroppingBlocks()) {
                    // An extra drop requested from outside; if that drop is still moving, the rest
                    // waits for the next frame.
                    if( needToDropBlocks ) {
                        DropBlocks();
                        if( !board.IsDoneDroppingBlocks() ) {
                            return;
                        }
                    }

                    // Refilling comes before the match check, so a cascade is only counted on a
                    // full board. For example, a drop that lines up three gems raises cascadeCount
                    // to 1 and the destroy cycle runs again.
                    if (board != null && board.NeedsToBeFilled()) {
                        board.FillBoard();
                    } else if (board != null) {

						if( board.AreThereAnyMatches() ) {
	                        ++cascadeCount;
	                        SetPuzzleState(PuzzleState.DestroyExistingMatches);
						} else {
                            // time to test for the cascade tutorial.. since they're pinned and there's no matches..
                            if (PinMeter.Instance.IsPlayerPinned(1))
                                MisaFen.Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_Cascade");
                            
							// if we're reshuffling, don't end the turn..
							if (reshuffling) {
								reshuffling = false;
							} else {

                                // Entering FindPotentialMatches keeps this branch from running
                                // again while the coroutine works; FindPotentialMatchesCallback
                                // chooses what comes next.
                                SetPuzzleState(PuzzleState.FindPotentialMatches);
                                
                                StartCoroutine( board.AreThereAnyPotentialMatchesCoroutine(false, false, true, FindPotentialMatchesCallback) );
                            }
                        }
                    }
                }
				break;
				
			case PuzzleState.Reshuffling:
				break;
				
			case PuzzleState.NextTurn:
				break;
				
			case PuzzleState.ReloadLevel:
		        // wait for tiles to stop moving
				if (board == null || board.IsDoneDroppingBlocks()) {
					board.FillBoard();
					SetPuzzleState(PuzzleState.WaitForBlocksToDrop);
				}	
                break;
		}
	}

    /// <summary>
    /// Resumes the state recorded by Shuffle once, or ends the turn when none was recorded.
    /// </summary>
    private void FindPotentialMatchesCallback()
    {
        if (nextStateAfterShuffle != PuzzleState.None)
        {
            SetPuzzleState(nextStateAfterShuffle);
            nextStateAfterShuffle = PuzzleState.None;
        } else
        {
            EndTurn();
        }
    }

	/// <summary>
	/// Called by the board when a fill completes; the drop-rate update here passes false, while the
	/// FillBoard state passed true before filling.
	/// </summary>
	void FillBoardDoneCallback()
	{
		SetPuzzleState(PuzzleState.WaitForBlocksToDrop);
        MisaFen.Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(GemsDropSound);
        MisaFen.Singleton<WPGame>.Instance.UpdateDropRate(false);
    }

	/// <summary>
	/// Fire-and-forget wrapper. The coroutine raises destroyBlockCount at once, so
	/// IsDoneDestroyingBlocks turns false before the first delay starts.
	/// </summary>
	public void DestroyBlock( PZGameBlock block, GemMatch match, PZGameBlock.BlockDestroyedCallback callback, PZGameBlock.DestroyType destroyType, float delay1 = 0, float delay2 = 0, bool silent = false, int matchIndex = -1, bool canMatchMultipleColors = false ) {
		StartCoroutine( DestroyBlockCoroutine( block, match, callback, destroyType, delay1, delay2, silent, matchIndex, canMatchMultipleColors ) );
	}

    /// <summary>
    /// Marks the block as being destroyed, waits delay1, adds the block's damage and healing to the
    /// turn totals, tells the block to destroy itself, waits delay2, respawns a gem type if one was
    /// set, and only then releases its counter unit.
    /// </summary>
    System.Collections.IEnumerator DestroyBlockCoroutine( PZGameBlock block, GemMatch match, PZGameBlock.BlockDestroyedCallback callback, PZGameBlock.DestroyType destroyType, float delay1, float delay2, bool silent, int matchIndex, bool canMatchMultipleColors) {

		if( block != null ) {
			block.isBeingDestroyed = true;
            MisaFen.Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(block);
		}

		// A missing index defaults to the last cell of the match: a three-gem match gives 2. With
		// no match it stays -1.
		if( matchIndex < 0 ) {
			if( match != null ) {
				matchIndex = match.matches.Count - 1;
			}
		}
		
        // increment Destroy Block Count
        // during the delay period when a block is getting destroyed, the count stays raised to make sure it's done being erased off the board.
        ++destroyBlockCount;

		// Silent calls skip both waits, so their whole body runs inside StartCoroutine before
		// DestroyBlock returns.
		if( !silent ) {
        	yield return new WaitForSeconds(delay1);
		}

        // maintain a reference to this gem's grid cell..
		WPGame wpgame = MisaFen.Singleton<WPGame>.Instance;
		PZGameGridCell gc = null;
		GemType	respawnGemType = GemType.None;
        PlayerState attacker = wpgame.CurrentPlayer;
        // The player who is not current; the healing counter is shown on that player's side.
        PlayerState otherPlayer = (wpgame.CurrentPlayer == wpgame.Players[0] ? wpgame.Players[1] : wpgame.Players[0]);
		
		if( block != null ) {

			// Runs before the block is destroyed; TriggerDirectionalGemCoroutine only fires while
			// the block still has a grid cell and has not fired before.
			ProcessGemModifierOnDestroyedGem( block, silent, match );

			int dmg = block.CalculateDamage( attacker, match );
			totalGemDamage += dmg;

			int heal = block.CalculateHealing( attacker, match );
			totalGemHealing += heal;
			
			gc = block.gridCell;
			// The respawn type is read and cleared before destruction, so each gem can respawn its
			// type only once.
			respawnGemType = block.respawnGemType;
			block.respawnGemType = GemType.None;

            block.DestroyBlock( match, matchIndex, callback, destroyType, silent );
			
			if( !silent ) {
                MisaFen.Singleton<BattleHudController>.Instance.ShowGemCounter(attacker.Type.IntValue, totalGemDamage);
            }

		} else if( canMatchMultipleColors ) {
            int dmg = PZGameBlock.CalculateDamage(attacker, match, matchIndex, null);
            totalGemDamage += dmg;

            int heal = PZGameBlock.CalculateHealing(attacker, match, matchIndex, null);
            totalGemHealing += heal;
			
			if( !silent ) {
                MisaFen.Singleton<BattleHudController>.Instance.ShowGemCounter(attacker.Type.IntValue, totalGemDamage);
                if (totalGemHealing > 0)
                {
                    MisaFen.Singleton<BattleHudController>.Instance.ShowGemCounter(otherPlayer.Type.IntValue, totalGemHealing);
                }

            }

        }

		if( !silent ) {
			yield return new WaitForSeconds(delay2);
		}
		
		// respawning destroyed gem types (i.e. Minion Loot gem)
		if( respawnGemType != GemType.None && gc != null && gc.block == null ) {
			float x = board.transform.position.x + board.GetBlockX( gc.gridColumn );
			float y = board.transform.position.y + board.GetBlockY( gc.gridRow );
			
			board.SpawnBlock(gc.gridColumn, gc.gridRow, x, y, null, respawnGemType);
		}
		
        --destroyBlockCount;
    }

    private void EndTurn()
    {
        // Trace without a pending drop: DoEndTurn(NextTurn) enters NextTurn, SetPuzzleState calls
        // NextTurn(), turnCount rises by one, and DoEndTurn(Ready) skips its guarded part because
        // turnEnded is already true. With a pending drop, NextTurn is called directly and the flag
        // is cleared.
        if (needToDropBlocks)
        {
            NextTurn();
            needToDropBlocks = false;
        } else
        {
            DoEndTurn(PuzzleState.NextTurn);
        }
    }

    /// <summary>
    /// The turnEnded guard makes the logging, the cascade reset and board.OnEndTurn run once per
    /// turn, even though this method is reached twice on the normal path.
    /// </summary>
    private void DoEndTurn(PuzzleState nextState)
    {
        if (!turnEnded)
        {
            if (MisaFen.Singleton<WPGame>.Instance.enableAIvsAILogging)
            {
				WPGame.AIvsAIWrestlerStats wrestlerStats = MisaFen.Singleton<WPGame>.Instance.GetAIvsAIWrestlerStats(MisaFen.Singleton<WPGame>.Instance.CurrentPlayer);
				if (wrestlerStats != null)
				{
					wrestlerStats.cascadeCount += cascadeCount;
				}
			}
            turnEnded = true;
            cascadeCount = 0;
           
            SetPuzzleState(PuzzleState.EndTurn);
            if (board != null)
                board.OnEndTurn();

            // If board.OnEndTurn moved the state away from EndTurn, that state wins and nextState
            // is not entered.
            if (GetPuzzleState() != PuzzleState.EndTurn)
                return;
        }

        SetPuzzleState(nextState);
    }

    /// <summary>
    /// The only place turnCount grows, so FillBoard's first-turn flag is true only before the first
    /// completed turn.
    /// </summary>
    private void NextTurn()
    {
        ++turnCount;

        DoEndTurn(PuzzleState.Ready);
    }

    /// <summary>
    /// Does nothing when the state is unchanged. Transitions can nest: entering StartGame enters
    /// FillBoard at once, and entering NextTurn may go on to Ready before the outer call returns.
    /// </summary>
    public void SetPuzzleState( PuzzleState s , bool allowShuffle = true )
    {
		if (puzzleState != s) {
			puzzleState = s;

            if (puzzleState == PuzzleState.Play) {
                EnableUI(true);
            } else                {
                EnableUI(false);
            }

			switch (puzzleState) {
			case PuzzleState.StartGame:
				SetPuzzleState(PuzzleState.FillBoard);
				break;
				
			case PuzzleState.Play:
				turnEnded = false;
				cascadeCount = 0;

                // If no shuffle started, a press already held when the turn began is forgotten, so
                // it does not count as a fresh touch.
                if (!allowShuffle || !CheckForShuffle())
                {
                    // player started the turn already holding the mouse down..
                    // need to cancel the hold start since turn started
                    if (lastTouchedGridCell != null && lastTouchID != INVALID_TOUCH_ID)
                    {
                        lastTouchedGridCell = null;
                    }
                }
				break;
            
			case PuzzleState.NextTurn:
				// A pending drop takes priority; the WaitForBlocksToDrop path then ends the turn
				// later through the potential-match callback.
				if (needToDropBlocks)
                {
					DropBlocks();
                } else
                {
					NextTurn();
				}
				break;
			}
		}
    }
	
    // Big ol' effing block of mouse/touch handling and stacked up if/thens.. I'm thinking we could
	// use a better way to handle input

	public void OnGridCellPress( PZGameGridCell draggedGridcell, bool pressed, int touchID ) {
        WPGame wpgame = MisaFen.Singleton<WPGame>.Instance;

        // Presses on cells other than a forced-move cell, and any press while gems are flipping,
        // are dropped before anything else.
        if (ShouldIgnoreGridCellInput(draggedGridcell))        {
            return;
        }

        // if it's not our turn, cannot press anything on board..
        if (!MisaFen.Singleton<WPGame>.Instance.CanAcceptUserInput(false, true, false)) {
            // While input is refused, only the first press is queued with its block and touch ID,
            // and a release with the same ID removes it again; later presses are ignored until
            // then.
            if (pressed) {
                if (queuedTouchedGridCell == null) {
                    queuedTouchedGridCell = draggedGridcell;
                    queuedTouchedBlock = (draggedGridcell == null) ? null : draggedGridcell.block;
                    queuedTouchID = touchID;
                }
            } else if (queuedTouchID == touchID) {
                queuedTouchedGridCell = null;
                queuedTouchID = INVALID_TOUCH_ID;
            }
            return;
        }

        // A release that matches the queued touch clears the queue even when input is accepted, so
        // the press cannot be replayed after the finger lifts.
        if (!pressed && queuedTouchID == touchID) {
            queuedTouchedGridCell = null;
            queuedTouchID = INVALID_TOUCH_ID;
        }

        switch (inputMode)
        {
            case InputMode.SwapBlocks:
                // The last touch is tracked before the Play check, so it stays current even while
                // blocks are still settling.
                if (pressed)
                {
                    lastTouchedGridCell = draggedGridcell;
                    lastTouchID = touchID;
                } else
                {
                    if (lastTouchedGridCell == draggedGridcell)
                    {
                        lastTouchedGridCell = null;
                        lastTouchID = INVALID_TOUCH_ID;
                    }
                }

                if (puzzleState != PuzzleState.Play) {
                    return;
                }

                if (pressed)
                {
		            // A drag begins only when nothing is being dragged and the cell allows
		            // swapping; dragging stays false until OnGridCellDrag sees movement.
		            if( (draggedBlock == null) &&
		            	(draggedGridcell != null) && 
		            	(draggedGridcell.CanBeSwapped() == true) ) {
			            BeginDrag(draggedGridcell, touchID);
		
			            // this setting is here for a future hover/hold timer i think
			            dragging = false;
                    }
                } else
                {
                    CancelDrag();
                }
                break;

            case InputMode.SelectGridCell:
                {
                    // The callback is cleared before it is invoked, so it can call SelectGridCell
                    // again to ask for another cell.
                    if (pressed && draggedGridcell != null)
                    {
                        selectGridCellUpdateCallback = null;
                        if (selectGridCellCallback != null)
                        {
                            var cb = selectGridCellCallback;
                            selectGridCellCallback = null;
                            cb(draggedGridcell);
                        }
                    }
                }
                break;
        }
    }

	public void OnGridCellClick (PZGameGridCell clickedGridcell, int touchID) {
		// Gem info is shown only outside forced moves, when input is accepted and no tutorial is
		// active.
		if (board.IsForcingMove()) {
			return;
		}

        if (MisaFen.Singleton<WPGame>.Instance.CanAcceptUserInput(true, true) && !MisaFen.Singleton<TutorialController>.Instance.IsAnyTutorialActive())
        {
            MisaFen.Singleton<BattleHudController>.Instance.ShowGemInfo(clickedGridcell);
        }
    }

	public void OnGridCellDrag( PZGameGridCell draggedGridcell, int touchID ) {

		if (ShouldIgnoreGridCellInput(draggedGridcell)) {
			return;
		}

        WPGame wpgame = MisaFen.Singleton<WPGame>.Instance;

		// Only a human player acting on their own turn can drag; the same check guards DragOver
		// and DragEnd.
		if ( !(wpgame.IsHuman(0) && wpgame.GetCurrentGameState() == GameState.P1Turn) 
		    && !(wpgame.IsHuman(1) && wpgame.GetCurrentGameState() == GameState.P2Turn) ) {

            return;
		}

		lastTouchedGridCell = draggedGridcell;
		lastTouchID = touchID;

		if (puzzleState != PuzzleState.Play) {
			return;
		}

		// Dragging inside the held cell confirms the drag. Dragging from another cell starts a new
		// drag only when none is active, and a cell that cannot be swapped shakes instead.
		if( dragging == false ) {
			
			// if we're dragging within the destination, we're ok
			if( draggedGridcell == draggedGridCell ) {
				dragging = true;
			} else {
				// if we're dragging from another cell that wasn't already hit..
				// we keep the existing touch ID..
			
				if( draggedGridCell == null && draggedBlock == null && draggedGridcell != null ) {
					if (draggedGridcell.CanBeSwapped()) {
						BeginDrag(draggedGridcell, touchID);
						dragging = true;
					} else {
						draggedGridcell.Shake();
					}
				}
			}
		}
    }
	
    /// <summary>
    /// connectedBlocks holds just the dragged block, so the cell is selected with a count of 1.
    /// </summary>
    private void BeginDrag(PZGameGridCell draggedGridcell, int touchID) {
        draggedBlock = draggedGridcell.block;
		draggedGridCell = draggedGridcell;

        connectedBlocks.Clear();
        connectedBlocks.Add(draggedGridcell.block);

        draggedGridcell.Select(connectedBlocks.Count);
        SetSelectedGridCell(draggedGridcell);
    }

    /// <summary>
    /// Unselects each connected block through its grid cell if it has one, otherwise directly, then
    /// clears all drag and last-touch state and ends the board's drag.
    /// </summary>
    private void CancelDrag(bool resetSprings = false) {
        int count = connectedBlocks.Count;
        SetSelectedGridCell(null);
        dragging = false;

        for (int i = count, j = 0; j < i; ++j) {
            if (j < count) {
                PZGameBlock block = connectedBlocks[j];
                if (block != null) {
                    block.CancelDrag(resetSprings);
                    if (block.gridCell != null) {
                        block.gridCell.Unselect(0);
                    } else {
                        block.Unselect(0);
                    }
                }
            }
        }

        lastTouchedGridCell = null;
        lastTouchID = INVALID_TOUCH_ID;
		

        connectedBlocks.Clear();
        draggedBlock = null;
        draggedGridCell = null;

		if (board != null) {
			board.EndDrag(false);
		}
	}

    public void OnGridCellDragOver( PZGameGridCell draggedGridcell, PZGameGridCell targetGridcell, int touchID )
    {
		if (ShouldIgnoreGridCellInput(draggedGridcell)) {
			return;
		}

        WPGame wpgame = MisaFen.Singleton<WPGame>.Instance;
		if ( !(wpgame.IsHuman(0) && wpgame.GetCurrentGameState() == GameState.P1Turn) 
			    && !(wpgame.IsHuman(1) && wpgame.GetCurrentGameState() == GameState.P2Turn) ) {
            return;
        }

        // The previous target is kept so that an unswappable target shakes only when the pointer
        // first moves onto it, not on every frame it stays there.
        var lastLastTouchedGridCell = lastTouchedGridCell;
        lastTouchedGridCell = targetGridcell;
        lastTouchID = touchID;

        if (puzzleState != PuzzleState.Play) {
            return;
        }

        if (draggedGridcell == null) {
            return;
        }


        if (targetGridcell == null) {            
            return;
        }


        // Only the cell recorded by BeginDrag can start a swap; drags reported for any other cell
        // are ignored.
        if (draggedGridcell != draggedGridCell) {
            return;
        }

		// ok, now we have a set user tap and hold on a grid cell.
		// time to compare our hold input to the actual drag/swap move
		
        if (!draggedGridcell.CanBeSwapped())
        {
            draggedGridcell.Shake();
            return;
        }

        if (!targetGridcell.CanBeSwapped())
        {
            if (lastLastTouchedGridCell != targetGridcell) {
                targetGridcell.Shake();
            }
            return;
        }
		
		// don't allow swaps when character intro is active
		if( MisaFen.Singleton<TutorialController>.Instance.IsFullScreenColliderActive() ) {
			return;
		}

		if( targetGridcell.block != null ) {
			if ( targetGridcell.block == draggedGridcell )
				return;
			
			// The cells must be orthogonal neighbours, which means exactly one of dx and dy is 1.
			// For example, dx=1, dy=0 passes, dx=1, dy=1 (diagonal) fails the XOR, and dx=0, dy=0
			// (same cell) fails it too.
			int dx = Mathf.Abs (draggedGridcell.gridColumn - targetGridcell.gridColumn);
			int dy = Mathf.Abs (draggedGridcell.gridRow - targetGridcell.gridRow);
			
			if( dx > 1 || dy > 1 )
				return;
			
			if( !((dy > 0) ^ (dx > 0 ) ) )
				return;

			PZGameBlock blockA = draggedGridcell.block;
			PZGameBlock blockB = targetGridcell.block;
			
			// Trial swap in the cell data only: the blocks are exchanged, the board is asked for
			// matches, and the original layout is restored before any animation starts.
			draggedGridcell.block = blockB;
			targetGridcell.block = blockA;
			bool forceMove = board.AreThereAnyMatches();
			draggedGridcell.block = blockA;
			targetGridcell.block = blockB;
			
			CancelDrag(true);

            // A swap that makes no match still animates, but in the invalid-move states, so it can
            // be undone through UndoSwap.
            SwapBlocks(draggedGridcell, targetGridcell, forceMove ? PuzzleState.SwapBlocks : PuzzleState.InvalidMove_SwapBlocks);
            
            // A matching swap made during a forced move completes that step and advances the
            // tutorial.
            if ( forceMove) {
				if (board.IsForcingMove()) {
					board.CancelForcedMove();
					MisaFen.Singleton<TutorialController>.Instance.AdvanceTutorialState();
				}

                MisaFen.Singleton<TutorialController>.Instance.SetHandVisible(false);
            }
        } else {
            SetSelectedGridCell( null );
        }
	}

    public void SwapBlocks( PZGameGridCell gc1, PZGameGridCell gc2, PuzzleState nextState = PuzzleState.SwapBlocks )
    {
        // Does nothing unless both cells hold a block. The cells are recorded for UndoSwap, both
        // blocks are sent to move at SWAP_GEM_SPEED, and nextState then waits in UpdatePuzzleState
        // until the board is done moving.
        if (gc1 != null && gc1.block != null && gc2 != null && gc2.block != null)
        {
            PlaySwapBlocksSound();

            // let board know that the player has swapped blocks
            if (board != null) {
                board.OnSwapBlocks(  gc1,  gc2 );
            }

            swappedGridCells[0] = gc1;
            swappedGridCells[1] = gc2;


			PZGameBlock b1 = gc1.block;
			PZGameBlock b2 = gc2.block;
			
			board.MoveBlockTo( b1, gc2, SWAP_GEM_SPEED );
			board.MoveBlockTo( b2, gc1, SWAP_GEM_SPEED );
			
			SetPuzzleState(nextState);
		}
	}

    public void PlaySwapBlocksSound() {
		AudioClip swapSound = MisaFen.Singleton<WPGame>.Instance.gemSwapSound;

		if(swapSound != null) {
			MisaFen.Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(swapSound);
		}
    }

    public void OnGridCellDragEnd( PZGameGridCell draggedGridcell, int touchID ) {

		if (ShouldIgnoreGridCellInput(draggedGridcell)) {
			return;
		}
        WPGame wpgame = MisaFen.Singleton<WPGame>.Instance;

		if ( !(wpgame.IsHuman(0) && wpgame.GetCurrentGameState() == GameState.P1Turn)
			    && !(wpgame.IsHuman(1) && wpgame.GetCurrentGameState() == GameState.P2Turn) ) {
            return;
        }
		
		// Releasing over the last touched cell forgets it, whatever the state.
		if (lastTouchedGridCell == draggedGridcell) {
			lastTouchedGridCell = null;
			lastTouchID = INVALID_TOUCH_ID;
		}
		

        if (puzzleState != PuzzleState.Play) {
            return;
        }

        if (draggedGridcell == null) {
            return;
        }

        // Only the end of the drag that BeginDrag started cancels it.
        if (draggedGridcell != draggedGridCell) {
            return;
        }
		
		CancelDrag();
    }
	
	/// <summary>
	/// Queued spawns are placed later by SpawnQueuedBlocks; animalID is stored as the gem ID.
	/// </summary>
	public void QueueSpawnBlock(int col, int row, float x, float y, string animalID, GemType? blockColors = null) {
		spawnBlockQueue.Add(new SpawnBlockQueueItem(col, row, x, y, animalID, blockColors));
	}
	
	class SpawnBlockQueueItem
	{
		public int col;
		public int row;
		public float x;
		public float y;
		public string gemID;
		public GemType? blockColors;
		public SpawnBlockQueueItem(int c, int r, float xx, float yy, string gemid, GemType? blockcolors)
		{
			col = c;
			row = r;
			x = xx;
			y = yy;
			gemID = gemid;
			blockColors = blockcolors;
		}
	}

	private void BlockDestroyedCallback( PZGameBlock block ) {
	}
    private void BlockDestroyedCallback2(PZGameBlock block) {
    }

    /// <summary>
    /// True only for two different cells whose blocks match colours under MatchAny and that are
    /// orthogonal neighbours. For example, cells at (3,4) and (3,5) with matching gems give true,
    /// while (3,4) and (4,5) fail the XOR.
    /// </summary>
    public bool AreGridCellsConnected(PZGameGridCell cell1, PZGameGridCell cell2)
    {
        if (cell1 == null)
        {
            return false;
        }

        if (cell2 == null)
        {
            return false;
        }

        if (cell1 == cell2)
        {
            return false;
        }

        if (cell1.block == null)
        {
            return false;
        }

        if (cell2.block == null)
        {
            return false;
        }

        if (!PZGameBlock.DoBlockColorsMatch(cell1.block.gemType, cell2.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny))
            return false;

        int dy = Mathf.Abs(cell1.gridRow - cell2.gridRow);
		if( dy > 1 ) {
			return false;
		}

		int dx = Mathf.Abs(cell1.gridColumn - cell2.gridColumn);
		if( dx > 1 ) {
			return false;
		}

		
		// only allow orthogonal directions horizontal and vertical selection
		if( !((dy > 0) ^ (dx > 0 )) ) {
			return false;
		}

        return true;
    }

	private void SetSelectedGridCell(PZGameGridCell gridcell) {

        // Held highlighting only applies when the current player is human; for other players the
        // selection is left unchanged.
        if (!MisaFen.Singleton<WPGame>.Instance.IsHuman(MisaFen.Singleton<WPGame>.Instance.CurrentPlayer.GetPlayerIndex())) {
            return;
        }

        if (selectedGridCell != null) {
            selectedGridCell.SetHeld(false);
        }

        selectedGridCell = gridcell;

        if (selectedGridCell != null) {
            selectedGridCell.SetHeld(true);
        }
    }

    /// <summary>
    /// True from BeginDrag until CancelDrag clears the dragged block.
    /// </summary>
    public bool IsPlayerDrawing() {
        return (draggedBlock != null);
    }

    // Shuffle if no matches can be made
    bool CheckForShuffle() {
        // Trace: on entering Play with no possible move, Shuffle(Play) records Play, and the board
        // reshuffles. ShuffleDoneCallback then goes to WaitForBlocksToDrop, the potential-match
        // search runs, and FindPotentialMatchesCallback returns to Play.
        if (board != null && !board.AreThereAnyPotentialMatches( false, true ) ) {
        	Shuffle(GetPuzzleState());
        	return true;
        }
        
        return false;
	}

    public void OnBlockDestroyed(PZGameBlock block, PZGameBlock.DestroyType destroyType, bool silent) {
        board.OnBlockDestroyed(block, destroyType, silent);
    }

    /// <summary>
    /// The pattern is escaped so only * (any run of characters) and ? (one character) are special,
    /// and it is anchored at both ends. For example, "gem_*" matches "gem_red" but not
    /// "my_gem_red".
    /// </summary>
    public static bool WildcardMatch(string s, string pattern) {
        string cpattern = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        Regex r = new Regex(cpattern);
        return r.IsMatch(s);
    }

    public void StartGame()
    {
        SetPuzzleState(PuzzleState.Init);
    }

    public void PauseGame(bool paused)
    {
        // Setting timeScale to 0 also halts puzzle logic, because Update returns early when it is
        // 0 or less.
        Time.timeScale = paused ? 0 : 1;
    }

    public void StopGame()
    {
		MisaFen.Singleton<BattleHudController>.Instance.StopCoroutine("AbilitySequence");

        SetPuzzleState(PuzzleState.Stopped);
    }

    public void DropBlocks(bool silent = false, bool dontSwitchTurns = false, bool runAsCoroutine = false, bool spawnAboveBoard = false)
    {
		// Without silent, the state moves to WaitForBlocksToDrop, and dontSwitchTurns sets
		// reshuffling so that settling does not lead to the end of the turn.
		board.DropBlocks( silent, runAsCoroutine, spawnAboveBoard, spawnAboveBoard );

        if ( !silent) {

			if (dontSwitchTurns) {
                reshuffling = true;
            }
			
            SetPuzzleState(PuzzleState.WaitForBlocksToDrop);
        }		
    }

	public void WaitAndDropBlocks()
	{
		// Enters DestroyBlocks, which drops blocks only after every pending destruction has
		// finished.
		SetPuzzleState(PuzzleState.DestroyBlocks);
	}

    #region Util Functions
	public static string GetResourcePath(string path)
	{

		// Strips everything up to and including "/Resources/" and drops the extension. For
		// example, "Assets/Resources/Gems/red.prefab" gives "Gems/red".
		const string RESOURCES = "/Resources/";

		if( path.Contains( RESOURCES ) ) {
			path = path.Substring( path.IndexOf( RESOURCES ) + RESOURCES.Length );
		}

		return Path.GetDirectoryName( path ) + "/" + Path.GetFileNameWithoutExtension( path );
	}

	public PZGameBlock[] GetBlockPrefabs() {
		
		// Returns a new array so callers can reorder or replace entries without changing
		// blockPrefabs; the prefab objects themselves are shared.
		PZGameBlock[] blocks = new PZGameBlock[ blockPrefabs.Length ];
		
		blockPrefabs.CopyTo( blocks, 0 );
		
		return blocks;
	}

	/// <summary>
	/// Returns the first prefab with an exact name match, or null when none matches.
	/// </summary>
	public PZGameBlock GetBlockPrefab( string name ) {
		PZGameBlock[] prefabs = GetBlockPrefabs();
		
		foreach( PZGameBlock prefab in prefabs ) {
			if( prefab != null && prefab.name == name ) {
				return prefab;
			}
		}
		
		return null;
	}

	#endregion

    #region Shuffle Operations

	// If the player can't make a move, shuffle!
	public void Shuffle( PuzzleState nextState = PuzzleState.None, int areaStartColumn = -1, int areaStartRow = -1, int areaWidth = -1, int areaHeight = -1, bool dontCreateMatches = true, bool ensurePotentialMatch = true, bool showStamp = false) {
		
        // Both pending counters are set to zero so that the states waiting on
        // IsDoneDestroyingBlocks do not stall on the interrupted work. reshuffling is set and the
        // next state recorded before the board shuffles, and ShuffleDoneCallback resumes through
        // WaitForBlocksToDrop.
        MisaFen.Singleton<BattleHudController>.Instance.ShowReshuffleMessage();

        for (int i = 0; i < destroyBlockCount; ++i)	{
			StopCoroutine ("DestroyBlockCoroutine");
		}

		for (int i = 0; i < directionalGemCount; ++i) {
			StopCoroutine("TriggerDirectionalGemCoroutine");
		}

        destroyBlockCount = 0;
        directionalGemCount = 0;

		reshuffling = true;

        SetPuzzleState(PuzzleState.Reshuffling);
		// An area of -1 values and the flag defaults are passed straight to the board.
		nextStateAfterShuffle = nextState;
		board.Shuffle(ShuffleDoneCallback, areaStartColumn, areaStartRow, areaWidth, areaHeight, dontCreateMatches, ensurePotentialMatch, showStamp);


	}

	void ShuffleDoneCallback()
	{
		reshuffling = false;
		SetPuzzleState(PuzzleState.WaitForBlocksToDrop);
	}

	/// <summary>
	/// Same counter reset as Shuffle, but nextStateAfterShuffle is left as it is, so the resume
	/// target from an earlier Shuffle still applies.
	/// </summary>
	public void Reshuffle() {

		for (int i = 0; i < destroyBlockCount; ++i)	{
			StopCoroutine ("DestroyBlockCoroutine");
		}

		for (int i = 0; i < directionalGemCount; ++i) {
			StopCoroutine("TriggerDirectionalGemCoroutine");
		}

		
		destroyBlockCount = 0;
		directionalGemCount = 0;
		
		reshuffling = true;

		SetPuzzleState(PuzzleState.Reshuffling);
		
        board.Reshuffle(true, ReshuffleDoneCallback);
	}
	
	void ReshuffleDoneCallback()
	{
		reshuffling = false;
		SetPuzzleState(PuzzleState.WaitForBlocksToDrop);
	} 
	#endregion
	
	public bool IsBlockSelected(PZGameBlock block)
	{
		return connectedBlocks.Contains(block);
	}

	public int GetConnectedBlockCount()
	{
		return connectedBlocks.Count;
	}

    public void PlayMove(GemMatch gemMatch)
    {
        // A null move means no move is available, so the board is shuffled instead.
        if (gemMatch != null)
        {
			// For a pinned player who always breaks the pin and has at most one pinned turn left,
			// a random gem type other than Loot or Rainbow is forced to spawn, with IsPinBroken
			// deciding when it no longer applies.
			if ((MisaFen.Singleton<WPGame>.Instance.CurrentPlayer.pinned) &&
				(MisaFen.Singleton<WPGame>.Instance.CurrentPlayer.alwaysBreakPin) &&
				(MisaFen.Singleton<WPGame>.Instance.CurrentPlayer.pinnedCounter <= 1))
			{
				GemType type = GetRandomGemType (new GemType[] { GemType.Loot, GemType.Rainbow });
				PZGameBoard.Instance.ForceSpawnGemType (type, IsPinBroken, MisaFen.Singleton<WPGame>.Instance.CurrentPlayer);
            }

            SwapBlocks(gemMatch.SwappedGridCells[0], gemMatch.SwappedGridCells[1]);
        } else
        {
	        Shuffle();
        }
    }

	/// <summary>
	/// True as soon as any condition for the pin no longer holds: no player, a different current
	/// player, the pin flags cleared, or no pinned gems left in the player state or on the HUD.
	/// </summary>
	private bool IsPinBroken(object param)
	{
		PlayerState player = param as PlayerState;
		return ((player == null) ||
				(player != MisaFen.Singleton<WPGame>.Instance.CurrentPlayer) ||
				(!player.alwaysBreakPin) ||
				(!player.pinned) || 
				(player.pinnedGemCount <= 0) || 
				(MisaFen.Singleton<BattleHudController>.Instance.DisplayPinnedGemCount <= 0));
    }

    private void SpawnQueuedBlocks()
    {
        // A queued spawn goes straight into an empty cell and becomes a board respawn when the
        // cell is occupied; entries for cells outside the board are dropped. The queue is emptied
        // afterwards.
        foreach (var spawn in spawnBlockQueue)
        {
            var gc = board.GetGridCell(spawn.col, spawn.row);
            if (gc != null)
            {
                if (gc.block == null)
                    board.SpawnBlock(spawn.col, spawn.row, spawn.x, spawn.y, spawn.gemID, spawn.blockColors);
                else
                    board.QueueBlockRespawn(spawn.gemID, 0, spawn.blockColors, spawn.col, spawn.row);
            }
        }
        spawnBlockQueue.Clear();
    }

    public void RunParticleSystems(List<ParticleSystem> particleSystems)
    {
        StartCoroutine(RunParticleSystemsCoroutine(particleSystems));
    }

    /// <summary>
    /// Advances each non-null system by guiDelta every frame, including children and without
    /// restarting, so effects run on real time even while timeScale is 0. It stops when the list is
    /// null or empty, or after a frame in which every entry was null.
    /// </summary>
    IEnumerator RunParticleSystemsCoroutine(List<ParticleSystem> particleSystems)
    {
        bool done = false;

        while (particleSystems != null && particleSystems.Count > 0 && !done)
        {
            int count = 0;

            foreach (ParticleSystem p in particleSystems)
            {
                if (p != null)
                {
                    p.Simulate(guiDelta, true, false);
                    ++count;
                }
            }

            yield return null;

            if (count <= 0)
            {
                done = true;
            }
        }
    }

	public static void SetLayerRecursive( GameObject obj, int l ) {

		LORNETIAUtils.SetLayerRecursive( obj, l );
	}
	
    /// <summary>
    /// Combines the bounds of enabled colliders on t and its children, skipping any with a zero
    /// size on an axis. With none left it returns a zero-size box at t's position.
    /// </summary>
    public static Bounds GetBoundsRecursive(Transform t, bool includeInactiveChildren = false) {
        bool first = true;
        Bounds bounds = new Bounds(t.position, new Vector3(0, 0, 0));
        
		Component[] colliders = t.GetComponentsInChildren<Collider>(includeInactiveChildren);
		
		if( colliders != null ) {
			foreach( Component c in colliders ) {
				Collider col = c as Collider;
				if( col != null && col.enabled ) {
					if( col.bounds.size.x > 0 && col.bounds.size.y > 0 && col.bounds.size.z > 0) {
						if( first )
						{
							bounds = col.bounds;
							first = false;
						} else {
							bounds.Encapsulate( col.bounds );
						}
					}
				}
			}
		}
		
		return bounds;
	}
		
    public static Bounds GetRendererBoundsRecursive(Transform t) {
        return GetRendererBoundsRecursive(t, null, false);
    }

    /// <summary>
    /// Same rule for renderers. ignoreRendererTypes matches the exact runtime type, so subclasses
    /// of an ignored type are still included.
    /// </summary>
    public static Bounds GetRendererBoundsRecursive(Transform t, HashSet<Type> ignoreRendererTypes, bool includeInactiveChildren) {
        bool first = true;
        Bounds bounds = new Bounds(t.position, new Vector3(0, 0, 0));

        Component[] renderers = t.GetComponentsInChildren<Renderer>(includeInactiveChildren);

        if (renderers != null) {
            foreach (Renderer r in renderers) {

                if (r == null) {
                    continue;
                }

                if (ignoreRendererTypes != null && ignoreRendererTypes.Contains(r.GetType())) {
                    continue;
                }

                if (r.bounds.size.x > 0 && r.bounds.size.y > 0 && r.bounds.size.z > 0) {
                    if (first) {
                        bounds = r.bounds;
                        first = false;
                    } else {
                        bounds.Encapsulate(r.bounds);
                    }
                }
            }
        }

        return bounds;
    }

    // We've derived a gui scale that works appropriately using mostly a combination of
    // trial & error, experimentation, observing results across a variety of resolutions and
    // screen sizes.. should work appropriately..
	static void InitGUIScale()
	{
		// Three bands by screen height: 480 gives 0.5 and 320 gives about 0.33, 768 gives 0.75,
		// and 1920 gives 2.0. The jump from under 1 to about 1.9 happens at 1800.
		guiScale = 1.0f;

		if (Screen.height <= 480)
		{
			guiScale = Screen.height/480.0f * 0.5f;
		} 
		else if (Screen.height >= 1800)
		{
			guiScale = Screen.height / 1920.0f * 2.0f;
		}
		else
		{
			guiScale = Screen.height/1024.0f;
		}
	}
	#endregion

	/// <summary>
	/// Checks the object itself first and then each ancestor, returning the nearest match or null.
	/// </summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		T comp = go.GetComponent<T>();
		
		if (comp == null) {
			Transform t = go.transform.parent;
			while (t != null && comp == null) {
				comp = t.gameObject.GetComponent<T>();
				t = t.parent;
			}
		}
		return comp;
	}
	
	public void DestroyExistingMatches(bool silent = false, bool runAsCoroutine = false, bool spawnAboveBoard = false) {
		StartCoroutine( DestroyExistingMatchesCoroutine( silent, runAsCoroutine, spawnAboveBoard ) );
	}
	
	public System.Collections.IEnumerator DestroyExistingMatchesCoroutine( bool silent, bool runAsCoroutine, bool spawnAboveBoard ) {
		destroyingExistingMatches = true;
		
		// With no matches, the coroutine only drops blocks; with runAsCoroutine it yields until
		// they land.
		if (board == null || !board.AreThereAnyMatches()) {
			DropBlocks(silent, false, runAsCoroutine, spawnAboveBoard);
			
			if( runAsCoroutine ) {
				while( !board.IsDoneDroppingBlocks() ) {
					yield return null;
				}
			}
		} else {
			// A non-silent pass starts a fresh round of counting for the DestroyBlocks state to
			// wait on.
			if ( !silent ) {
				destroyBlockCount = 0;
				directionalGemCount = 0;
			}

			List<GemMatch> matches = board.FindMatches();
			List<PZGameGridCell> processed = new List<PZGameGridCell>();

			// The match count is saved before directional gems triggered during destruction add
			// more cells to the match.
			foreach (var m in matches)		{
				m.origMatchCount = m.matches.Count;
				
				if (!silent) {
					// this is called before we destroy blocks because we want the first match to clear crits..
					MisaFen.Singleton<WPGame>.Instance.OnDestroyMatch(m, matches);
				}

				int i = 0;
				foreach (PZGameGridCell flipGC in m.matches) {
					bool canMatchMultipleColors = PZGameBlock.CanMatchMultipleColors(m.GetGemType(i));
					if( flipGC != null ) {					
						// A cell shared by two matches is destroyed once, by the first match; the
						// second match skips it unless its gem type can match several colours.
						if( canMatchMultipleColors || !processed.Contains(flipGC) ) {
							if( !processed.Contains(flipGC) ) {
								processed.Add(flipGC);
							}

							// For example, a three-gem match uses first delays of 0.05, 0.10 and
							// 0.15 s and a second delay of DESTROY_BLOCK_DELAY for each gem.
							float d1 = DESTROY_BLOCK_DELAY_INCREMENT * ( i + 1 );
							float d2 = DESTROY_BLOCK_DELAY;


							DestroyBlock( flipGC.block, m, BlockDestroyedCallback2, PZGameBlock.DestroyType.ColorMatch, d1, d2, silent, i, canMatchMultipleColors );
						}	
					}
					
					i++;
				}
				
				if (!silent) {
					MisaFen.Singleton<BattleHudController>.Instance.TriggerMatchEffect(m, false, PZGameBlock.DestroyType.ColorMatch);
				}
			}
			
			// route to another animation state to wait for tiles to disappear
			// though this might cause an infinite loop 
			// if something is failing to destroy blocks.
			if (!silent) {
				SetPuzzleState(PuzzleState.DestroyBlocks);
			} else {
				DropBlocks(silent, false, runAsCoroutine, spawnAboveBoard);
				if( runAsCoroutine ) {
					while( !board.IsDoneDroppingBlocks() ) {
						yield return null;
					}
				}
			}
			
			processed.Clear();
			matches.Clear();
		}
		
		destroyingExistingMatches = false;
	}
	
	public bool IsReady() { return puzzleState == PuzzleState.Ready; }
	
	public void BeginPuzzleGameplay(bool allowShuffle = true) { SetPuzzleState(PuzzleState.Play, allowShuffle); }
	
	public float GetCascadeMultiplier() { 
		return GetCascadeMultiplier(cascadeCount); 
	}
	
	/// <summary>
	/// Returns 1 for any cascade level.
	/// </summary>
	public float GetCascadeMultiplier(int cascadeLevel) { 
        return 1f;
	}
	
	public void EnableUI(bool e)
	{
	}
	
	// this is to get a pointer to a grid cell for certain abilities
	public void SelectGridCell(System.Action<PZGameGridCell> callback, System.Action updateCallback = null) {
		// Once the match is over the request is ignored and the input mode stays as it was.
		if ( MisaFen.Singleton<WPGame>.Instance.isMatchOver) {
			return;
		}
		
		inputMode = InputMode.SelectGridCell;
		selectGridCellCallback = callback;
		selectGridCellUpdateCallback = updateCallback;
	}
	
	public void CancelSelectGridCell() {
		// Clears both callbacks, so a later press in SelectGridCell mode calls nothing.
		selectGridCellCallback = null;
		selectGridCellUpdateCallback = null;
	}

	#region Gem Functions
	
	/// <summary>
	/// Blocks in the current drag; AddToGemMatch and DestroyBlockDirectional skip them.
	/// </summary>
	List<PZGameBlock> connectedBlocks = new List<PZGameBlock>();
	
	private void ProcessGemModifierOnDestroyedGem(PZGameBlock gem, bool silent, GemMatch match) {
		if (gem != null) {
			// The four directional modifiers and Blast each start a clear coroutine; other
			// modifiers do nothing here.
			switch (gem.GetGemModifier()) {
			case GemModifier.Directional_Horizontal:
			case GemModifier.Directional_Vertical:
			case GemModifier.Directional_Cross:
			case GemModifier.Directional_X:
			case GemModifier.Blast:
				StartCoroutine(TriggerDirectionalGemCoroutine(gem, silent, match));
				break;
			}
		}
	}
	
	IEnumerator TriggerDirectionalGemCoroutine(PZGameBlock block, bool silent, GemMatch match) {
		// directionalGemTriggered ensures a gem clears only once, even if several destructions
		// reach it.
		if( block != null && block.gridCell != null && !block.directionalGemTriggered) {
			GemModifier modifier = block.GetGemModifier();
			block.directionalGemTriggered = true;
			++directionalGemCount;

			int count = 0;
			int row = block.gridCell.gridRow;
			int col = block.gridCell.gridColumn;
			int leftCount = 0, rightCount = 0, aboveCount = 0, belowCount = 0, diagonalCount = 0;
			
			PZGameBlock.DestroyType destroyType = PZGameBlock.DestroyType.None;

			if (row >= 0 && col >= 0) {
				switch( modifier ) {
				// leftCount and rightCount both include the gem's own column. For example, with
				// gridWidth 8 and col 2, leftCount is 3 (columns 2 to 0), rightCount is 6 (columns
				// 2 to 7) and count is 6.
				case GemModifier.Directional_Horizontal:
					leftCount = col + 1;
					rightCount = board.gridWidth - leftCount + 1;
					count = Mathf.Max(count, leftCount);
					count = Mathf.Max(count, rightCount);
					destroyType = PZGameBlock.DestroyType.Directional;
					break;
				case GemModifier.Directional_Vertical:
					// The same as horizontal, measured within the visible rows that start at
					// board.topRow.
					aboveCount = row - board.topRow + 1;
					belowCount = board.VisibleGridHeight - aboveCount + 1;
					count = Mathf.Max(count, aboveCount);
					count = Mathf.Max(count, belowCount);
					destroyType = PZGameBlock.DestroyType.Directional;
					break;
				case GemModifier.Directional_Cross:
					aboveCount = row - board.topRow + 1;
					belowCount = board.VisibleGridHeight - aboveCount + 1;
					leftCount = col + 1;
					rightCount = board.gridWidth - leftCount + 1;
					count = Mathf.Max(count, aboveCount);
					count = Mathf.Max(count, belowCount);
					count = Mathf.Max(count, leftCount);
					count = Mathf.Max(count, rightCount);
					count = Mathf.Max(count, diagonalCount);
					destroyType = PZGameBlock.DestroyType.Directional;
					break;
				// Only diagonalCount is set here, so the loops below extend just the four diagonal
				// rays, up to the largest of the candidate reaches; cells with no grid cell are
				// skipped.
				case GemModifier.Directional_X:
					int tempCount = row - board.topRow + 1;
					if( tempCount > diagonalCount ) diagonalCount = tempCount;
					tempCount = board.VisibleGridHeight - aboveCount + 1;
					if( tempCount > diagonalCount ) diagonalCount = tempCount;
					tempCount = col + 1;
					if( tempCount > diagonalCount ) diagonalCount = tempCount;
					tempCount = board.gridWidth - leftCount + 1;
					if( tempCount > diagonalCount ) diagonalCount = tempCount;
					count = Mathf.Max(count, diagonalCount);
					destroyType = PZGameBlock.DestroyType.Directional;
					break;
				// All reaches are 2, so step 0 covers the gem and step 1 covers its eight
				// neighbours, a 3x3 area. For example, col 4, row 5 covers columns 3 to 5 and rows
				// 4 to 6.
				case GemModifier.Blast:
					count = leftCount = rightCount = belowCount = aboveCount = diagonalCount = 2;
					count = Mathf.Max(count, aboveCount);
					count = Mathf.Max(count, belowCount);
					count = Mathf.Max(count, leftCount);
					count = Mathf.Max(count, rightCount);
					count = Mathf.Max(count, diagonalCount);
					destroyType = PZGameBlock.DestroyType.Blast;
					MisaFen.Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot (BlastSound);
					break;
				}
				
			}
			
			// The first pass adds every reachable cell to the match before any block is destroyed,
			// so damage is calculated on the full match.
			for (int i = 0; i < count; i++ ) {
				if( i == 0 ) {
					AddToGemMatch( col, row, match );
				} else {
					if( i < leftCount ) {
						AddToGemMatch(col - i, row, match);
					}
					
					if( i < rightCount ) {
						AddToGemMatch(col + i, row, match);
					}
					
					if( i < aboveCount ) {
						AddToGemMatch(col, row - i, match);
					}
					
					if( i < belowCount ) {
						AddToGemMatch(col, row + i, match);
					}
					
					if( i < diagonalCount ) {
						AddToGemMatch(col - i, row - i, match);
						AddToGemMatch(col - i, row + i, match);
						AddToGemMatch(col + i, row - i, match);
						AddToGemMatch(col + i, row + i, match);
					}
				}
			}
			
			// The second pass destroys the cells ring by ring outward, pausing 0.1 s after each
			// step that destroyed something.
			for( int i=0; i < count; i++ ) {
				bool destroyed = false;

				if( i == 0 ) {
					destroyed |= DestroyBlockDirectional(destroyType, col, row, silent, match);
				} else {
					if( i < leftCount ) {
						destroyed |= DestroyBlockDirectional(destroyType, col - i, row, silent, match);
					}
					
					if( i < rightCount ) {
						destroyed |= DestroyBlockDirectional(destroyType, col + i, row, silent, match);
					}
					
					if( i < aboveCount ) {
						destroyed |= DestroyBlockDirectional(destroyType, col, row - i, silent, match);
					}
					
					if( i < belowCount ) {
						destroyed |= DestroyBlockDirectional(destroyType, col, row + i, silent, match);
					}
					
					if( i < diagonalCount ) {
						destroyed |= DestroyBlockDirectional(destroyType, col - i, row - i, silent, match);
						destroyed |= DestroyBlockDirectional(destroyType, col - i, row + i, silent, match);
						destroyed |= DestroyBlockDirectional(destroyType, col + i, row - i, silent, match);
						destroyed |= DestroyBlockDirectional(destroyType, col + i, row + i, silent, match);
					}
				}
				
				if( destroyed ) {
					yield return new WaitForSeconds(0.1f);
				}
			}

			--directionalGemCount;
		}
	}

	public void ClearGems( PZGameBlock.DestroyType destroyType, PZGameBlock gem, int xdir, int ydir, bool silent, GemMatch match, float delay ) {
		if( gem != null ) {
			// Nothing starts for a null gem.
			StartCoroutine( ClearGemsCoroutine( destroyType, gem, xdir, ydir, silent, match, delay ) );
		}
	}

	IEnumerator ClearGemsCoroutine(PZGameBlock.DestroyType destroyType, PZGameBlock block, int xdir, int ydir, bool silent, GemMatch match, float delay) {
		
		if( block != null && block.gridCell != null ) {
			++directionalGemCount;
			int count = 0;
			int col = block.gridCell.gridColumn;
			int row = block.gridCell.gridRow;
			int leftCount = 0, rightCount = 0, aboveCount = 0, belowCount = 0;
			
			if( row >= 0 && col >= 0 ) {
				// A horizontal xdir wins over ydir. The gem's own cell is excluded: for xdir -1
				// and col 3, leftCount is 3 and columns 2, 1 and 0 are cleared.
				switch( xdir ) {
				case -1: 
					leftCount = col;
					rightCount = 0;
					count = Mathf.Max(count, leftCount);
					break;
				case +1:
					leftCount = 0;
					rightCount = board.gridWidth - col;
					count = Mathf.Max(count, rightCount);
					break;
				case 0:
					switch( ydir ) {
					case -1: // up
						aboveCount = row - board.topRow;
						belowCount = 0;
						count = Mathf.Max(count, aboveCount);
						break;
					case +1: // down
						aboveCount = 0;
						belowCount = board.VisibleGridHeight - ( row - board.topRow );
						count = Mathf.Max(count, belowCount);
						break;
					}
					
					break;
				}
			}
			
			yield return new WaitForSeconds(delay);
			
			
			// As in the directional clear, all cells are added to the match first and destroyed
			// afterwards.
			for (int i = 0; i < count; i++ ) {
				if( i < leftCount ) {
					AddToGemMatch(col - i - 1, row, match);
				}
				
				if( i < rightCount ) {
					AddToGemMatch(col + i + 1, row, match);
				}
				
				if( i < aboveCount ) {
					AddToGemMatch(col, row - i - 1, match);
				}
				
				if( i < belowCount ) {
					AddToGemMatch(col, row + i + 1, match);
				}
			}
			
			for( int i=0; i < count; i++ ) {
				bool destroyed = false;
				
				if( i < leftCount ) {
					destroyed |= DestroyBlockDirectional(destroyType, col - i - 1, row, silent, match);
				}
				
				if( i < rightCount ) {
					destroyed |= DestroyBlockDirectional(destroyType, col + i + 1, row, silent, match);
				}
				
				if( i < aboveCount ) {
					destroyed |= DestroyBlockDirectional(destroyType, col, row - i - 1, silent, match);
				}
				
				if( i < belowCount ) {
					destroyed |= DestroyBlockDirectional(destroyType, col, row + i + 1, silent, match);
				}
				
				// No pause follows the last step, so the counter is released straight after the
				// final destruction.
				if( destroyed && i < count - 1 ) {
					yield return new WaitForSeconds(0.1f);
				}
			}
			
			--directionalGemCount;
		}
	}
	
	void AddToGemMatch( int col, int row, GemMatch match ) {
		PZGameGridCell gc = board.GetGridCell(col, row);
		// Skips empty or missing cells, blocks being dragged, blocks already being destroyed, and
		// cells already in the match.
		if (gc != null && gc.block != null && !connectedBlocks.Contains(gc.block) && !gc.block.isBeingDestroyed) {
			if( match != null && !match.Contains( gc ) ) {
				match.Add( gc );
			}
		}
	}
	
	bool DestroyBlockDirectional( PZGameBlock.DestroyType destroyType, int col, int row, bool silent, GemMatch match, float delay1 = 0, float delay2 = 0 ) {
		PZGameGridCell gc = board.GetGridCell(col, row);
		// Same filters as AddToGemMatch. It returns true only when a destruction was started,
		// which is what the directional loops use to decide whether to pause.
		if (gc != null && gc.block != null && !connectedBlocks.Contains(gc.block) && !gc.block.isBeingDestroyed) {

			if( match != null && !match.Contains( gc ) ) {
				match.Add( gc );
			}

			if ( !silent ) {
				GemMatch mm = new GemMatch( false );
				mm.Add( gc );
				MisaFen.Singleton<BattleHudController>.Instance.TriggerMatchEffect(mm, false, destroyType, match);
			}
			
			// The block's index within the match chooses its damage and healing share in
			// DestroyBlockCoroutine.
			DestroyBlock( gc.block, match, null, destroyType, delay1, delay2, silent, match.GetMatchIndex( gc.block ) );
			
			return true;
		}
		
		return false;
	}
	
	public bool IsDoneDestroyingBlocks()
	{
		// Done only when no gem destruction and no directional clear is pending.
		return destroyBlockCount <= 0 && directionalGemCount <= 0;	
	}
	
	public static GemType GetRandomGemType(GemType gemTypeToExclude)
	{
		// GemType.None means nothing is excluded.
		return GetRandomGemType(gemTypeToExclude != GemType.None ? new []{gemTypeToExclude} : null);
	}

	public static GemType GetRandomGemType(GemType[] gemTypesToExclude = null)
	{
        // Falls back to GemType.None when the board yields no gem data.
        GemData itemDef = PZGameBoard.ChooseRandomGemData(false, false, false, gemTypesToExclude);
		return (itemDef != null) ? itemDef.BlockColor : GemType.None;
	}
    #endregion


	public void OnBeginTurn() {

		// The damage and healing totals restart at zero each turn, before the board does its own
		// turn setup.
		ResetCalculations();

		board.OnBeginTurn();
	}
	
	public void ResetCalculations() {
		totalGemDamage = 0;
		totalGemHealing = 0;
	}

    public void IncrementDestroyBlockCount()
    {
        // For destruction tracked outside DestroyBlock; each increment needs a matching decrement,
        // or the DestroyBlocks state keeps waiting.
        destroyBlockCount++;
    }

    public void DecrementDestroyBlockCount()
    {
        destroyBlockCount--;
    }

    public void UndoSwap()
    {
        // Swaps the recorded cells back and enters InvalidMove_UndoSwap, which returns to Play
        // once the blocks stop moving.
        SwapBlocks(swappedGridCells[0], swappedGridCells[1], PuzzleState.InvalidMove_UndoSwap);
    }

    private bool ShouldIgnoreGridCellInput(PZGameGridCell gc)
    {
		// While a forced move is set, only its first cell is accepted, or also the second unless
		// onlyAllowTappingOnFirstGridCell is set. All input is ignored while gems are flipping.
		return ((board.forcedPlayGridCell1 != null) &&
				(gc != board.forcedPlayGridCell1) &&
				(board.onlyAllowTappingOnFirstGridCell ||
				 gc != board.forcedPlayGridCell2)) || PZGameBoard.Instance.IsFlippingGems();
    }

	public void OnApplicationFocus(bool _focus) {

		// Losing focus pauses and regaining it unpauses, but only after the tutorial flow is
		// complete and outside loading or states where WPGame disallows pausing. On return the
		// pause menu opens unless it is already showing.
		bool pause = !_focus;

		// don't pause automatically if tutorial isn't complete..
		if (MisaFen.Singleton<TutorialController>.Instance.IsFTUEComplete()) {
		
			// don't pause while loading or while the game says pausing isn't allowed
			if (MisaFen.Singleton<LoadingScreenController>.HasInstance || MisaFen.Singleton<WPGame>.HasInstance && MisaFen.Singleton<WPGame>.Instance.OKToPause() == false) {
				return;
			}
		
			PauseGame(pause);

			// open the pause menu when coming back to the game, unless it is already showing
            if (!pause && MisaFen.Singleton<BattlePauseController>.HasInstance && !MisaFen.Singleton<BattlePauseController>.Instance.IsShowing())
            {
				MisaFen.Singleton<BattlePauseController>.Instance.ShowPauseMenu();
            }
        }
	}
}
