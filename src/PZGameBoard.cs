/*
 * Keeps a rectangular match-three grid of PZGameGridCell objects, each holding at most one
 * PZGameBlock, and drives how blocks are created, dropped, swapped, matched, shuffled and changed
 * by abilities. Setup builds the cells and sizes them from the first cell's bounds.
 * CountFillableGridCells records each column's top fillable row in topRows, and FillBoardCoroutine
 * and DropBlocksCoroutine spawn blocks above those rows and let them fall. The potential-move
 * search snapshots the board, tries neighbour swaps, scans for runs and restores the snapshot.
 * Ability coroutines open with BeginUsingAbility and close by dropping blocks or decrementing the
 * destroy-block count, while shared queues and forced gem types are consumed as blocks spawn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

public class PZGameBoard : MonoBehaviour 
{
	public enum InitialBoardFillType
	{
		FillFromTop,
		PreFilledRandomly,
	}
	/// <summary>
	/// Axis handed to FindRun and FindConnectingBlocks; None makes FindRun stop at once, so the run
	/// holds only the starting cell.
	/// </summary>
	public enum MatchDirection
	{
		None,
		Horizontal,
		Vertical,
	};
	/// <summary>
	/// Snapshot of one block, produced by PZGameBlock.SaveBlock and handed back to RestoreBlock, so
	/// the potential-move search can move blocks between cells and then put every cell back as it
	/// was.
	/// </summary>
	public class SavedBlockInfo
	{
		public PZGameBlock block;
		public GemType gemType;
		public GemModifier modifier;
		public object param1;
		public object param2;
		public AbilityState abilityState;
		public int counter;
		/// <summary>
		/// -1 means unowned; the owner filters in the counting helpers count a negative owner as
		/// matching any requested player.
		/// </summary>
		public int ownerPlayerIndex = -1;
	}

	/// <summary>
	/// Setup clamps gridWidth and gridHeight into these ranges before creating cells, so an
	/// inspector value of 25 by 2 becomes 20 by 3.
	/// </summary>
	public const int				MIN_GRID_WIDTH = 3;
	public const int				MIN_GRID_HEIGHT = 3;
	public const int				MAX_GRID_WIDTH = 20;
	public const int				MAX_GRID_HEIGHT = 20;

	/// <summary>
	/// Z given to a newly spawned block's start position by SpawnBlock before the block falls to
	/// its cell.
	/// </summary>
	public const float				BLOCK_Z = 49.0f;
	public const float				GRIDCELL_Z = 0f; 
	public const float				TILE_HIGHLIGHT_Z = -0.001f;
	public const float				SCORE_INDICATOR_Z = -3f;
	/// <summary>
	/// Fallback returned by GetScreenHeightInWorldUnits while no game camera has been found.
	/// </summary>
	public const float				FALL_HEIGHT = 10.0f;
	/// <summary>
	/// Pixel heights of the top and bottom UI strips; CalculateCameraOrthoSize scales their sum by
	/// PZGame.GUIScale and subtracts it from the screen height to get the room left for the board.
	/// </summary>
	public const float              TOP_UI_HEIGHT = 198.0f;
    public const float              BOTTOM_UI_HEIGHT = 128.0f;

	/// <summary>
	/// Seconds Update waits after hintStartTime before showing a hint; FindMatch and ShowHintNow
	/// set hintStartTime this far back so the wait is already over.
	/// </summary>
	private const float				HINT_INTERVAL = 5.0f;
	/// <summary>
	/// Pause between per-cell steps in the ability coroutines; DestroyRandomAreaCoroutine divides
	/// it by the area's cell count instead.
	/// </summary>
	private const float				ABILITY_DELAY = 0.1f;
	/// <summary>
	/// Pause after each block that ProcessRandomColorGemsCoroutine recolours.
	/// </summary>
	private const float				RANDOM_COLOR_GEM_DELAY = 0.05f;

	/// <summary>
	/// Result slot of AreThereAnyPotentialMatchesCoroutine, set to false at the start of every run;
	/// it is final only once that coroutine ends, which happens within the starting call when it
	/// runs without yielding.
	/// </summary>
	public static bool				areThereAnyPotentialMatchesResult = false;
	/// <summary>
	/// Held true for the whole of DropBlocksCoroutine; IsDoneDroppingBlocks reports false while it
	/// is set.
	/// </summary>
	public static bool				isDroppingBlocks = false;
	/// <summary>
	/// Held true for the whole of FillBoardCoroutine.
	/// </summary>
	public static bool				isFillingBoard = false;

	public int						gridWidth = 8;
	public int						gridHeight = 8;
	public Vector2					gridCellSpacing = new Vector2(0,0);
	public float					gridCellScale = 1;
	/// <summary>
	/// When positive, CreateGridCell deactivates every cell outside rows topRow to
	/// topRow+VisibleGridHeight-1; inactive cells are skipped by the searches and are not treated
	/// as empty.
	/// </summary>
	public int						hiddenRowCount = 0;
	/// <summary>
	/// First visible row; the scans in CountFillableGridCells, DropBlocksCoroutine and
	/// FillListWithMatches are offset by it.
	/// </summary>
	public int						topRow = 0;
	public InitialBoardFillType		initialBoardFillType = InitialBoardFillType.FillFromTop;
	public PZGameBlock				gemPrefab;
	public Sprite NormalTextureGemSprites;
	public Material opponentGemMaterial;

	public int cagedBlockIndex { get; set; }

	/// <summary>
	/// Gem type SpawnBlock prefers while the opponent still has pin notches left; set by ForcePin,
	/// rerolled after every drop while set, and cleared by OnEndTurn and Setup.
	/// </summary>
	private GemType					forcePinGemType = GemType.None;
	/// <summary>
	/// Gem type SpawnBlock prefers while the current player is pinned with a pinned counter of at
	/// most 1 and the HUD shows pinned gems; set by ForceBreakPin and cleared by
	/// ResetForceBreakPin.
	/// </summary>
	private GemType                 forceBreakPinGemType = GemType.None;
	/// <summary>
	/// Gem type that SpawnBlock gives to spawns without an explicit ID or colour, set by
	/// ForceSpawnGemType and ended when forceGemTypeDoneFunc returns true for
	/// forceGemTypeDoneFuncParam.
	/// </summary>
	public GemType					forceGemType { get; private set; }
    private System.Func<object, bool> forceGemTypeDoneFunc { get; set; }
    private object forceGemTypeDoneFuncParam { get; set; }
    /// <summary>
    /// Player whose spawns are forced; -1 applies the forced type whichever player is current.
    /// </summary>
    private int forceGemTypePlayerIndex { get; set; }
    /// <summary>
    /// When not None, FillBoardCoroutine swaps colours after a fill so the best potential move
    /// matches this type, then resets it to None.
    /// </summary>
    public GemType					forcePotentialMatchGemType { get; set; }
	public GemMatch					forcedPotentialMatch { get; private set; }

	/// <summary>
	/// Filled by Instance on first access; Unity's null check on a destroyed board makes the getter
	/// search the scene again.
	/// </summary>
	private static PZGameBoard		the_instance = null;
	/// <summary>
	/// When set, ResetHintDelay back-dates the hint timer so the next hint shows 0.2 seconds later
	/// instead of after HINT_INTERVAL.
	/// </summary>
	public static bool				showLongestChain { get; set; }

	/// <summary>
	/// Every block the board tracks, added by SetupBlock and AddBlock and removed by RemoveBlock,
	/// BlockReachedDestination and DestroyBlocks; the counting and find helpers read this list
	/// rather than the grid.
	/// </summary>
	private List<PZGameBlock>		blocks = new List<PZGameBlock>();
	/// <summary>
	/// Row-major array of gridWidth*gridHeight cells indexed by GetGridCellIndex; null until Setup
	/// runs and after DestroyGridCells.
	/// </summary>
	private PZGameGridCell[]		gridCells = null;
	/// <summary>
	/// Cell pitch in world units, taken from the first created cell's bounds plus gridCellSpacing;
	/// GetBlockX, GetBlockY and their inverses all scale by it.
	/// </summary>
	private float					gridCellWidth = 0f;
	private float					gridCellHeight = 0f;
	/// <summary>
	/// Screen height in world units cached by GetScreenHeightInWorldUnits; -1 means not yet
	/// measured.
	/// </summary>
	private float					fallHeight = -1f;
	/// <summary>
	/// Candidate moves, each entry the list of matches one swap would make; searches append and
	/// sort entries best first, and Update hints a random entry.
	/// </summary>
	private List<List<GemMatch>>    possibleMatchList = new List<List<GemMatch>>();
	/// <summary>
	/// Time the hint wait started; Update compares Time.time against it plus HINT_INTERVAL.
	/// </summary>
	private float					hintStartTime = 0f;
	/// <summary>
	/// Blocks animated by SwapBlocks or MoveBlockTo; IsDoneMovingBlocks prunes stopped ones and
	/// reports true when none remain.
	/// </summary>
	private List<PZGameBlock>		movingBlocks = new List<PZGameBlock>();
	private PZGameCamera			gameCamera = null;
	/// <summary>
	/// Built on the first Setup only, one slot per gem ID; slots whose gem data is found hold
	/// gemPrefab.
	/// </summary>
	private PZGameBlock[]			blockPrefabs = null;
	private TextAsset				textAsset = null;
	/// <summary>
	/// Cell count from the last CountFillableGridCells run.
	/// </summary>
	private int						fillableGridCellCount = 0;
	private Bounds					boardBounds;

	/// <summary>
	/// Pending respawns consumed by SpawnBlock when no forced type or queued gem applies; column or
	/// row -1 lets an entry fit any cell on that axis.
	/// </summary>
	private List<BlockRespawnInfo>	blockRespawnQueue = new List<BlockRespawnInfo>();
	/// <summary>
	/// Per column, topRow when that column has a cell there and none in the extra row above,
	/// otherwise -1; FillBoardCoroutine and DropBlocksCoroutine spawn relative to it.
	/// </summary>
	private int[]					topRows = new int[0];
	/// <summary>
	/// Widens the scanned rows: a negative value adds the row above topRow, a positive value adds
	/// the row below the visible rows.
	/// </summary>
	private int                     scrollDir = 0;
    private float destY = 0f;

	// Since we are faking the board during the reshuffle, we need to revert back to the 
	// true blocks saved in this variable.
	private System.Action reshuffleDoneCallback = null;
	/// <summary>
	/// Holds the real respawn queue while ReshuffleCoroutine fills the board with an empty one;
	/// FillBoardForReshuffleDoneCallback puts it back.
	/// </summary>
	private List<BlockRespawnInfo>	saveBlockRespawnQueue = null;

	/// <summary>
	/// First-in, first-out gem types consumed one per spawned block by FillBoardCoroutine and
	/// SpawnBlock; OnSwapBlocks inserts forced gems at its front.
	/// </summary>
	private List<GemType>			gemSpawnQueue = new List<GemType>();
	/// <summary>
	/// Flat column,row pairs that PickRandomGridCellIndex consumes two entries at a time to
	/// override random target picks.
	/// </summary>
	private List<int>				forcePickedGridCells = new List<int>();

	/// <summary>
	/// Forced follow-up spawns checked by OnSwapBlocks after each player swap.
	/// </summary>
	private List<ForcedGemsAfterMoveInfo>	forcedGemsAfterMoveList = new List<ForcedGemsAfterMoveInfo>();

	/// <summary>
	/// Player whose view the board shows; FlipGems ignores a request for the same index, and
	/// GetPlayerTurnColorScale falls back to it.
	/// </summary>
	private int						currentPlayerIndex = 0;
	/// <summary>
	/// The running flip sweep, kept so CancelFlipGems can stop it and IsFlippingGems can report it;
	/// the sweep clears it when finished.
	/// </summary>
	private IEnumerator             flippingGemCoroutine = null;

	private const float DEFAULT_SPECIAL_BLOCK_FX_SPEED = 0.15f;

	/// <summary>
	/// Cells of a tutorial move set by ForcePlayMove and cleared by CancelForcedMove; a non-null
	/// first cell makes IsForcingMove true, which holds back hints.
	/// </summary>
	public PZGameGridCell forcedPlayGridCell1 { get; private set; }
	public PZGameGridCell forcedPlayGridCell2 { get; private set; }
	public bool onlyAllowTappingOnFirstGridCell { get; private set; }

	/// <summary>
	/// Gem data IDs in data-manager order, rebuilt by Setup.
	/// </summary>
	public string[] gemIDs = new string[] {};
	/// <summary>
	/// Returns null for coordinates outside the grid or before Setup has built the array, so
	/// callers probe neighbours such as col-1 or row+1 without bounds checks of their own.
	/// </summary>
	public PZGameGridCell GetGridCell(int col, int row)
	{
		if (col < 0 || col >= gridWidth || row < 0 || row >= gridHeight) return null;

		int idx = GetGridCellIndex(col, row);
		if (gridCells != null && idx >= 0 && idx < gridCells.Length)
		{
			return gridCells[idx];
		}
		return null;
	}

	public PZGameGridCell[] GetGridCells()
	{
		return gridCells;
	}

	/// <summary>
	/// Row-major index: with gridWidth 8, column 3 row 2 gives 19; GetGridRow and GetGridColumn
	/// invert it as 19/8 = 2 and 19%8 = 3.
	/// </summary>
	public int GetGridCellIndex(int col, int row)
	{
		return row * gridWidth + col;
	}

	public int GetGridRow(int idx)
	{
		return idx / gridWidth;
	}

	public int GetGridColumn(int idx)
	{
		return idx % gridWidth;
	}

	/// <summary>
	/// Maps a world position to a cell through GetBlockColumn and GetBlockRow; positions whose
	/// computed column or row fall outside the grid give null.
	/// </summary>
	public PZGameGridCell GetGridCell(Vector2 pos)
	{
		int col = GetBlockColumn(pos.x);
		int row = GetBlockRow(pos.y);

		return GetGridCell(col, row);
	}

	public static PZGameBoard Instance
	{
		get
		{
			if (the_instance == null) the_instance = FindObjectOfType<PZGameBoard>();
			return the_instance;
		}
	}

	public List<PZGameBlock> Blocks
	{
		get{ return blocks; }
	}

	public float GridCellWidth
	{
		get{ return gridCellWidth;}
	}
	
	public float GridCellHeight
	{
		get{ return gridCellHeight;}
	}

	/// <summary>
	/// Rows that can be visible; with 10 rows and 2 hidden, scans cover 8 rows starting at topRow.
	/// </summary>
	public int VisibleGridHeight
	{
		get { return gridHeight - hiddenRowCount; }
	}

	/// <summary>
	/// Replaces the inspector gem prefab with the prefab manager's version and applies the UI
	/// shader to it before anything spawns from it, and caches the game camera used for fall height
	/// and camera setup.
	/// </summary>
	void Awake()
	{
		gemPrefab = (LORNETIAPrefabManager.Instance.FixPrefab (gemPrefab, false)) as PZGameBlock;
		LORNETIAResourceManager.ApplyFastUIShaderToChildren(gemPrefab.gameObject);
		
		gameCamera = FindObjectOfType<PZGameCamera>();
		if (gameCamera != null)
		{
			Camera cam = gameCamera.theCamera;
			if (cam != null)
			{
			}
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		// Creates an inactive child object named " DummyBlock" under the board.
		GameObject go = new GameObject();
		if (go != null)
		{
			go.name = " DummyBlock";
			go.transform.parent = transform;
			go.SetActive(false);
		}
	}
	
	/// <summary>
	/// Rebuilds the board from scratch: existing blocks and cells are destroyed, the size is
	/// clamped, cells are created row by row, gem IDs are reloaded and all forced spawn types are
	/// cleared. topRows is reset to zeros here, and CountFillableGridCells recomputes it for the
	/// current topRow and scrollDir.
	/// </summary>
	public void Setup()
	{
		DestroyBlocks();
		DestroyGridCells();

		// first make sure `gridWidth` and `gridHeight` are reasonable - have to do this here
		// because the values may have been changed in the GUI.
		if (gridWidth < MIN_GRID_WIDTH) gridWidth = MIN_GRID_WIDTH;
		if (gridWidth > MAX_GRID_WIDTH) gridWidth = MAX_GRID_WIDTH;
		if (gridHeight < MIN_GRID_HEIGHT) gridHeight = MIN_GRID_HEIGHT;
		if (gridHeight > MAX_GRID_HEIGHT) gridHeight = MAX_GRID_HEIGHT;

		// Zeroed so the first successful CreateGridCell call, which measures bounds, sets the
		// pitch before that cell and all later cells are positioned.
		gridCellWidth = 0;
		gridCellHeight = 0;
		
		int gridCount = gridWidth * gridHeight;
		if (gridCount > 0)
		{
			gridCells = new PZGameGridCell[gridCount];
			// Only the first created cell measures bounds; every later cell gets a z 0.0001 lower
			// than the one before, so no two cells share a depth.
			bool gotBounds = false;
			float zoffset = 0;
			for (int i = 0; i < gridHeight; i++) 
			{
				for (int j = 0; j < gridWidth; j++) 
				{
					if (CreateGridCell(i, j, zoffset, !gotBounds) != null)
					{
						gotBounds = true;
						zoffset -= 0.0001f;
					}
				}
			}
		}
		
		// gemIDs follows the data manager's index order, so gemIDs[i] and GetData(i) refer to the
		// same gem.
		int count = DataManager<GemDataManager, GemData>.Instance.GetDataCount();
		gemIDs = new string[count];
		for (int i = 0 ; i < count ; i++)
		{
			var data = DataManager<GemDataManager, GemData>.Instance.GetData(i);
			gemIDs[i] = data.ID;
		}

		// Nothing in this class resets blockPrefabs, so this fills it on the first Setup only and
		// later calls keep that array.
		if (blockPrefabs == null && gemIDs != null)
		{
			int len = gemIDs.Length;
			if (len > 0)
			{
				blockPrefabs = new PZGameBlock[len];
				for (int i = 0; i < len; i++)
				{
					var data = DataManager<GemDataManager, GemData>.Instance.GetData(gemIDs[i], true);
					if (data != null && gemPrefab != null)
					{
						blockPrefabs[i] = gemPrefab;
					}
				}
			}
		}

		// One entry per column, all zero until CountFillableGridCells runs.
		topRows = new int[gridWidth];

		// Forced spawn types from a previous board are dropped so the new board starts with normal
		// spawn rules.
		forcePinGemType = GemType.None;
		forceBreakPinGemType = GemType.None;
		forceGemType = GemType.None;
		forceGemTypePlayerIndex = -1;
	}

	/// <summary>
	/// Counts the cells in each column's scanned rows and records topRows. Example: topRow 0,
	/// VisibleGridHeight 8, scrollDir 0 and a full 8x8 grid give 64 fillable cells and topRows all
	/// 0. A column with no cell at topRow keeps -1, which makes DropBlocksCoroutine skip its
	/// top-cell refill.
	/// </summary>
	public void CountFillableGridCells()
	{
		fillableGridCellCount = 0;
		for (int col = 0; col < gridWidth; col++)
		{
			topRows[col] = -1;
			bool foundTopRow = true;
			for (int i = (scrollDir >= 0 ? 0 : -1); i < VisibleGridHeight + (scrollDir <= 0 ? 0 : 1); i++)
			{
				PZGameGridCell gridCell = GetGridCell(col, topRow + i);
				if(gridCell != null)
				{
					fillableGridCellCount++;
					// Only the first cell met in the column can set topRows, and only when it sits
					// exactly at topRow; once any cell is seen, foundTopRow stays false.
					if (foundTopRow && i == 0)
					{
						topRows[col] = topRow + i;
					}
					foundTopRow = false;
				}
			}
		}
	}

	/// <summary>
	/// An orthographic size is half the view height, so doubling it gives the full height in world
	/// units; the first successful read is cached, and FALL_HEIGHT (10) is returned until then.
	/// ClearBoard and ReshuffleCoroutine drop blocks by this distance to send them off screen.
	/// </summary>
	public float GetScreenHeightInWorldUnits()
	{
		if (fallHeight < 0)
		{
			if (gameCamera != null)
			{
				Camera cam = gameCamera.theCamera;
				if (cam != null)
					fallHeight = cam.orthographicSize * 2;
			}
		}

		return (fallHeight < 0) ? FALL_HEIGHT : fallHeight;
	}

	/// <summary>
	/// Runs the fill on the PZGame object rather than on the board, so stopping the board's
	/// coroutines does not stop it.
	/// </summary>
	public void FillBoard(bool makeSureThereAreNoMatches = false, bool runAsCoroutine = false, System.Action doneCallback = null)
	{
		PZGame.Instance.StartCoroutine(FillBoardCoroutine(makeSureThereAreNoMatches, runAsCoroutine, doneCallback));
	}

	/// <summary>
	/// Fills every empty active cell, optionally repeats until no ready-made match remains and a
	/// potential move exists, applies any forced potential-match colour and lets the blocks fall.
	/// With runAsCoroutine false nothing in here yields, so the whole fill completes inside the
	/// starting call. isFillingBoard is held true throughout and doneCallback runs last.
	/// </summary>
	public IEnumerator FillBoardCoroutine(bool makeSureThereAreNoMatches, bool runAsCoroutine, System.Action doneCallback)
	{
		isFillingBoard = true;
		int reshuffleCount = 0;

		// All this loop should accomplish is to generate a fresh board with no matches - it
		// should not create bonus gems.
		bool done;
		do
		{
			if (runAsCoroutine && LORNETIACoroutineManager.Instance.ShouldYield())
			{
				yield return null;
			}
			done = true;

			// Each column's first new block starts one row above topRows and each further block
			// one row higher, so a column's new blocks stack above the board and fall in order;
			// topRows 0 gives spawn rows -1, -2, -3 and so on.
			int[] spawnRows = new int[gridWidth];
			for (int col = 0; col < gridWidth; col++)
			{
				// first visible block, not overall top block
				spawnRows[col] = topRows[col] - 1;
			}

			int count = 0;
			// Rows go bottom-up so the lowest empty cell in a column takes the spawn row nearest
			// the board.
			for (int row = gridHeight - 1; row >= 0; row--)
			{
				for (int col = 0; col < gridWidth; col++)
				{
					if (runAsCoroutine && LORNETIACoroutineManager.Instance.ShouldYield())
					{
						yield return null;
					}

					PZGameGridCell gc = GetGridCell(col, row);
					if (gc != null && IsGridCellEmpty(row, col))
					{
						float spawnx = transform.position.x + GetBlockX(col);
						float spawny = transform.position.y + GetBlockY(spawnRows[col]);
						
						string gemID = null;
						GemType gemType;
						// A queued gem type is used before random choice; a type with no gem data
						// leaves gemID empty and a weighted random gem is used instead.
						if (gemSpawnQueue.Count > 0)
						{
							gemType = gemSpawnQueue[0];
							gemSpawnQueue.RemoveAt(0);
							var gemData = DataManager<GemDataManager, GemData>.Instance.GetDataByGemType(gemType);
							if (gemData != null)
							{
								gemID = gemData.ID;
							}
						}
						
						if (string.IsNullOrEmpty(gemID))
						{
							gemID = ChooseRandomGemID(false, false, false);
						}

						// Passing the ID as an override bypasses SpawnBlock's forced-type, pin,
						// spawn-queue and respawn rules, which were already applied above.
						PZGameBlock block = SpawnBlock(col, row, spawnx, spawny, gemID);
						// In coroutine mode the block stays hidden with its spawn position saved
						// until the board is final, then all blocks are shown and dropped together
						// at the end.
						if (runAsCoroutine)
						{
							block.gameObject.SetActive(false);
							block.SavePosition();
						}
						spawnRows[col]--;
						count++;
					}
				}
			}

			if (makeSureThereAreNoMatches)
			{
				// At most 100 rounds of destroying existing matches through PZGame; after that the
				// loop stops with whatever the board holds.
				int loopCount = 0;
				while (AreThereAnyMatches() && loopCount < 100)
				{
					if (runAsCoroutine && LORNETIACoroutineManager.Instance.ShouldYield())
					{
						yield return null;
					}

					loopCount++;
					PZGame.Instance.DestroyExistingMatches(true, runAsCoroutine, true);
					while (runAsCoroutine && PZGame.destroyingExistingMatches)
					{
						yield return null;
					}
				}

				// With runAsCoroutine false the search runs without yielding, so
				// areThereAnyPotentialMatchesResult is ready on the next line in both branches.
				// Possible moves are recorded only when a forced match colour is pending, since
				// the forcing step below reads possibleMatchList.
				if (runAsCoroutine)
				{
					yield return StartCoroutine(AreThereAnyPotentialMatchesCoroutine(false, (forcePotentialMatchGemType != GemType.None), runAsCoroutine, null));
				}
				else
				{
					StartCoroutine(AreThereAnyPotentialMatchesCoroutine(false, (forcePotentialMatchGemType != GemType.None), runAsCoroutine, null));
				}

				// Up to 10 complete refills are tried when no move exists; the 11th board is kept
				// even without one.
				if (!areThereAnyPotentialMatchesResult && reshuffleCount < 10)
				{	// if no potential matches, destroy all gems and start over
					reshuffleCount++;
					done = false;
					// Silent destruction uses DestroyImmediate, so the old blocks compare equal to
					// null at once and IsGridCellEmpty sees their cells as empty on the next loop
					// pass in the same frame.
					DestroyBlocks(true);
				}
				else
				{
					// Now move all the blocks back to where they belong, because the matches are checked above even when they belong off-camera.
					for (int row = 0; row < gridHeight; row++)
					{
						for (int col = 0; col < gridWidth; col++)
						{
							PZGameGridCell gridCell = GetGridCell(col, row);
							if (gridCell != null && gridCell.block != null)
							{
								gridCell.block.gameObject.SetActive(true);
								float posx = transform.position.x + GetBlockX(col);
								// Each block starts gridHeight rows above its own cell, so the
								// whole board drops in as one sheet; with gridHeight 8, row 0
								// starts at row -8 and row 7 at row -1.
								float posy = transform.position.y + GetBlockY(row - gridHeight);

								if (runAsCoroutine)
								{
									Vector3 targetPosition = new Vector3(
										posx, posy, 
										gridCell.block.transform.position.z);

									gridCell.block.transform.position = targetPosition;
									gridCell.block.SavePosition();
								}
								else
								{
									gridCell.block.transform.position = new Vector3(
										posx, posy, 
										gridCell.block.transform.position.z);
									
									gridCell.block.FallTo(gridCell.transform.position);
								}
							}
						}
					}
				}
			}
		} while (!done);

		// Force a match if it is required.
		if (forcePotentialMatchGemType != GemType.None)
		{
			// The first entry of the sorted list is the highest-priority move; its first
			// non-Rainbow gem type is traded board-wide with forcePotentialMatchGemType, so that
			// same move now matches the forced type. Example: if the move matches type A and the
			// forced type is B, every A becomes B and every B becomes A.
			if (possibleMatchList.Count > 0)
			{
				var matchSet = possibleMatchList[0];
				if (matchSet != null && matchSet.Count > 0)
				{
					GemMatch match = matchSet[0];
					int gi = 0;
					forcedPotentialMatch = null;
					GemType gemType1 = GemType.None;
					// Skips leading Rainbow gems; if every gem is Rainbow, gemType1 stays Rainbow
					// and no colours are traded.
					do
					{
						gemType1 = match.GetGemType(gi);
						forcedPotentialMatch = match;
						gi++;
					} while (gemType1 == GemType.Rainbow && gi < match.gems.Count);
					
					if (gemType1 != GemType.None && gemType1 != GemType.Rainbow && gemType1 != forcePotentialMatchGemType)
					{
						for (int i = 0; i < blocks.Count; i++)
						{
							var block = blocks[i];
							if (block != null)
							{
								if (block.gemType == gemType1)
								{
									block.ChangeGemType(forcePotentialMatchGemType);
								}
								else if (block.gemType == forcePotentialMatchGemType)
								{
									block.ChangeGemType(gemType1);
								}
							}
						}
					}
				}
			}
			// Reset after one use so later fills are not forced.
			forcePotentialMatchGemType = GemType.None;
		}
		
		// In coroutine mode the hidden blocks are shown and sent to their cells only now, after
		// the final board has been chosen.
		if (runAsCoroutine)
		{
			for (int row = 0; row < gridHeight; row++)
			{
				for (int col = 0; col < gridWidth; col++)
				{
					PZGameGridCell gridCell = GetGridCell(col, row);
					if (gridCell != null && gridCell.block != null)
					{
						gridCell.block.gameObject.SetActive(true);
						gridCell.block.FallTo(gridCell.transform.position);
					}
				}
			}
		}

		// A fresh board restarts the hint wait.
		ResetHintDelay();
		
		isFillingBoard = false;
		if (doneCallback != null) doneCallback();
	}
	
	// Returns a random gemID defined in the GemDataManager that has a non-zero weighting. NULL if there are none.
	public static string ChooseRandomGemID(bool colorOnly, bool easyPin, bool ignoreWeights, GemType[] gemtypestoexclude = null)
	{
		GemData gemData = ChooseRandomGemData(colorOnly, easyPin, ignoreWeights, gemtypestoexclude);
		return (gemData != null) ? gemData.ID : null;
	}

	/// <summary>
	/// Weighted pick: every candidate adds its NormalWeight (or 1 when ignoreWeights is set and the
	/// weight is positive) to a total, an index below the total is drawn, and the candidate whose
	/// running sum first exceeds it is returned. Example: weights 3, 0, 1 give total 4; index 0 to
	/// 2 returns the first, index 3 the third, and the zero-weight gem cannot be returned.
	/// </summary>
	public static GemData ChooseRandomGemData(bool colorOnly, bool easyPin, bool ignoreWeights, GemType[] gemtypestoexclude = null)
	{
		List<GemType> excludedGemTypes = null;
		// Loot gems are left out until the tutorial flow reports completion.
		if (!Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			excludedGemTypes = new List<GemType>();
			excludedGemTypes.Add(GemType.Loot);
		}

		if (gemtypestoexclude != null && gemtypestoexclude.Length > 0)
		{
			if (excludedGemTypes == null) excludedGemTypes = new List<GemType>();
			excludedGemTypes.AddRange(gemtypestoexclude);
		}

		List<GemData> candidates = new List<GemData>();
		GemDataManager gemDataManager = DataManager<GemDataManager, GemData>.Instance;
		int count = gemDataManager.GetDataCount();
		int totalWeight = 0;
		for (int i = 0; i < count; i++)
		{
			GemData data = gemDataManager.GetData(i);
			if (colorOnly && !WPGame.IsColoredGem(data.BlockColor)) continue;
			// Reads block counts from the board singleton; gem types with fewer than 3 blocks on
			// the board are skipped.
			if (easyPin && Instance.GetBlockCount(data.BlockColor) < 3) continue;
			if (excludedGemTypes != null && excludedGemTypes.Contains(data.BlockColor)) continue;

			candidates.Add(data);
			totalWeight += (ignoreWeights && data.NormalWeight > 0) ? 1 : data.NormalWeight;
		}

		// When every candidate has weight 0, no running sum grows, so the loop finds nothing and
		// null is returned.
		if (candidates.Count > 0)
		{
			int pick = LORNETIARandom.GetRandomIndex(totalWeight);
			int weightSum = 0;
			for (int i = 0; i < candidates.Count; i++)
			{
				GemData data = candidates[i];
				if (data.NormalWeight > 0)
				{
					weightSum += (ignoreWeights && data.NormalWeight > 0) ? 1 : data.NormalWeight;
					if (pick < weightSum)
					{
						return data;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Records the trial swap's two cells on every match it produced, so the matches carry the move
	/// that makes them.
	/// </summary>
	private void SetupGemMatch(List<GemMatch> list, int col1, int row1, int col2, int row2)
	{
		foreach (GemMatch gemMatch in list)
		{
			gemMatch.SetSwappedGridCell(0, GetGridCell(col1, row1));
			gemMatch.SetSwappedGridCell(1, GetGridCell(col2, row2));
		}
	}
	
	/// <summary>
	/// Runs the search with runAsCoroutine false and no destroyed list, so it never yields and the
	/// shared flag is final when returned.
	/// </summary>
	public bool AreThereAnyPotentialMatches(bool findAllMatches, bool findPossibleMatches, int lookaheadLevel = 0, bool pinned = false, bool inSubmission = false, int matchCount = 3)
	{
		PZGame.Instance.StartCoroutine(AreThereAnyPotentialMatchesCoroutine(findAllMatches, findPossibleMatches, false, null, lookaheadLevel, pinned, inSubmission, matchCount));

		return areThereAnyPotentialMatchesResult;
	}

	/// <summary>
	/// Tries each swap of an occupied active cell with its right and lower neighbour, which between
	/// them cover every adjacent pair once, scans for matches after each and swaps back. The board
	/// is snapshotted first and restored at the end, undoing any recolouring done here. With
	/// findAllMatches false it stops at the first productive swap; with findPossibleMatches the
	/// move lists found are appended to possibleMatchList and sorted best first.
	/// </summary>
	public IEnumerator AreThereAnyPotentialMatchesCoroutine(bool findAllMatches, bool findPossibleMatches, bool runAsCoroutine = true, System.Action callback = null, int? lookaheadlevel = null, bool pinned = false, bool inSubmission = false, int matchCount = 3, PlayerState player = null, List<PZGameBlock> destroyed = null)
	{
		areThereAnyPotentialMatchesResult = false;

		// possibleMatchList is cleared only for a full search; a first-hit search that records
		// moves appends to what is already there.
		if (findAllMatches)
		{
			if (findPossibleMatches)
				possibleMatchList.Clear();
		}

		SavedBlockInfo[] savedBlocks = SaveBlocks();

		// Listed blocks are recoloured to None for the length of the search; the snapshot taken
		// just above is restored at the end.
		if (destroyed != null)
		{
			foreach (PZGameBlock destroyedBlock in destroyed)
			{
				if (runAsCoroutine && LORNETIACoroutineManager.Instance.ShouldYield())
				{
					yield return null;
				}

				if (destroyedBlock != null)
				{
					destroyedBlock.ChangeGemType(GemType.None);
				}
			}
		}

		List<List<GemMatch>> foundMatchList = new List<List<GemMatch>>();
		int lookahead = lookaheadlevel.HasValue ? lookaheadlevel.Value : 0;
		bool done = false;
		// The done flag ends both loops as soon as a first-hit search succeeds.
		for (int row = 0; row < gridHeight && !done; row++)
		{
			for (int col = 0; col < gridWidth && !done; col++)
			{
				if (runAsCoroutine && LORNETIACoroutineManager.Instance.ShouldYield())
				{
					yield return null;
				}

				PZGameGridCell gridCell = GetGridCell(col, row);
				if (gridCell == null || gridCell.block == null || !gridCell.gameObject.activeInHierarchy)
				{
					continue;
				}

				// try swapping with the right and the lower neighbour
				for (int step = 0; step < 2 && !done; step++)
				{
					// Step 0 pairs the cell with its right neighbour, step 1 with the one below;
					// GetGridCell returns null past the edge, which skips that step.
					int col2 = (step == 0) ? col + 1 : col;
					int row2 = (step == 0) ? row : row + 1;
					PZGameGridCell gridCell2 = GetGridCell(col2, row2);
					if (gridCell2 == null || gridCell2.block == null || !gridCell2.gameObject.activeInHierarchy)
					{
						continue;
					}

					// The grid-only swap moves no transforms, so trial swaps are cheap, and
					// calling it again with the same cells undoes it.
					SwapBlocks(col, row, col2, row2);

					List<GemMatch> matches = new List<GemMatch>();
					// When the match lists themselves are not wanted, the scan stops at the first
					// group, which also skips the priority caching and sort.
					if (FillListWithMatches(matches, matchCount, !findPossibleMatches, lookahead))
					{
						areThereAnyPotentialMatchesResult = true;
						if (findPossibleMatches)
						{
							SetupGemMatch(matches, col, row, col2, row2);
							foundMatchList.Add(matches);
						}

						// If all you care about is to know if there are potential matches, then we are done
						// at this point.
						if (!findAllMatches)
						{
							done = true;
						}
					}

					SwapBlocks(col, row, col2, row2);
				}
			}
		}

		RestoreBlocks(savedBlocks);

		// Sorting by each list's first, best match keeps the strongest move at index 0 for
		// FillBoardCoroutine's forcing step.
		if (findPossibleMatches && foundMatchList.Count > 0)
		{
			possibleMatchList.AddRange(foundMatchList);
			possibleMatchList.Sort(CompareMatchWeights);
		}

		if (callback != null) callback();
	}

	/// <summary>
	/// Swaps only the two cells' block references and each block's gridCell back-link; transforms,
	/// parents and positions are untouched. Calling it twice restores the starting state, and
	/// out-of-range coordinates do nothing.
	/// </summary>
	public void SwapBlocks(int col1, int row1, int col2, int row2)
	{
		PZGameGridCell gc1 = GetGridCell(col1, row1);
		PZGameGridCell gc2 = GetGridCell(col2, row2);
		if (gc1 != null && gc2 != null)
		{
			PZGameBlock temp = gc1.block;
			gc1.block = gc2.block;
			gc2.block = temp;

			if (temp != null)
			{
				temp.gridCell = gc2;
			}

			if (gc1.block != null)
			{
				gc1.block.gridCell = gc1;
			}
		}
	}

	/// <summary>
	/// Rewrites match cells as if the blocks at the two positions had traded places, so a match
	/// recorded before a swap points at where its gems sit after it.
	/// </summary>
	public static void SwapGridCells(List<GemMatch> matchList, int col1, int row1, int col2, int row2)
	{
		if (matchList == null) return;
		foreach (GemMatch match in matchList)
		{
			SwapGridCells(match, col1, row1, col2, row2);
		}
	}

	/// <summary>
	/// Any cell at one of the two positions is replaced with the cell at the other; all other cells
	/// are left as they are.
	/// </summary>
	public static void SwapGridCells(GemMatch info, int col1, int row1, int col2, int row2)
	{
		// Recall match.matches is of PZGameGridCell
		for (int i = 0; i < info.matches.Count; i++)
		{
			PZGameGridCell gc = info.matches[i];
			if (gc != null)
			{
				if (gc.gridColumn == col1 && gc.gridRow == row1)
				{
					info.matches[i] = PZGameBoard.Instance.GetGridCell(col2, row2);
				}
				else if (gc.gridColumn == col2 && gc.gridRow == row2)
				{
					info.matches[i] = PZGameBoard.Instance.GetGridCell(col1, row1);
				}
			}
		}
	}
	
	/// <summary>
	/// Chooses a gem for the cell and instantiates gemPrefab under it. Without an explicit ID or
	/// colour the order of preference is: the forced gem type for the matching player, the forced
	/// pin type, the forced break-pin type, the gem spawn queue, a queued respawn fitting this
	/// cell, then a weighted random gem. Returns null when the ID override has no gem data or no
	/// gem could be chosen; (col, row) must be an existing cell.
	/// </summary>
	public PZGameBlock SpawnBlock(int col, int row, float x, float y, string gemIDOverride = null, GemType? blockColorOverride = null, bool ignoreWeights = false)
	{
		int ownerPlayerIndex = WPGame.Instance.CurrentPlayer.Type.IntValue;
		var myPlayer = WPGame.Instance.CurrentPlayer;
        var theirPlayer = WPGame.Instance.OpponentPlayer.Type.IntValue;

		PZGameGridCell gridCell = GetGridCell(col, row);
		PZGameBlock blockPrefab = null;
		string gemID = null;

		if (blockColorOverride == null && gemIDOverride == null)
		{
			if (forceGemType != GemType.None)
			{
				// forceGemTypePlayerIndex -1 forces spawns for any player; otherwise only spawns
				// during that player's turn are forced.
				if (forceGemTypePlayerIndex < 0 || ownerPlayerIndex == forceGemTypePlayerIndex)
				{
					// The done function is asked on every forced spawn; once it returns true the
					// forcing ends and this block falls through to the remaining rules.
					if (forceGemTypeDoneFunc != null && forceGemTypeDoneFunc(forceGemTypeDoneFuncParam))
					{
						forceGemType = GemType.None;
					}
					else
					{
						blockColorOverride = forceGemType;
					}
				}
			}
		}

		// The first respawn entry that fits this cell (column and row equal, or -1) and whose
		// prefab name resolves is used and removed; other entries stay queued. This path leaves
		// gemID null and passes the entry's colour override on to SetupBlock.
		int indexBlockRespawn = 0;
		if (blockColorOverride == null && gemIDOverride == null)
		{
			// The forced pin type applies only while the opponent still has notches left to pin.
			if ((forcePinGemType != GemType.None) && (PinMeter.Instance.GetNotchesLeftToPin(theirPlayer) > 0))
			{
				blockColorOverride = forcePinGemType;
			}
			else if ((forceBreakPinGemType != GemType.None) &&
					 myPlayer.pinned && myPlayer.pinnedCounter <= 1 && Singleton<BattleHudController>.Instance.DisplayPinnedGemCount > 0)
			{
				// Applies only when the current player is pinned, the pinned counter is at most 1
				// and the HUD shows at least one pinned gem.
				blockColorOverride = forceBreakPinGemType;
			}
			else if (gemSpawnQueue.Count > 0)
			{
				// One queued gem type is consumed per spawn.
				blockColorOverride = gemSpawnQueue[0];
				gemSpawnQueue.RemoveAt(0);
			}
			else if (blockRespawnQueue.Count > 0)
			{
				for (int i = indexBlockRespawn; i < blockRespawnQueue.Count; i++)
				{
					var info = blockRespawnQueue[i];
					if ((info.column >= 0 && col != info.column) || (info.row >= 0 && row != info.row))
					{
						indexBlockRespawn++;
						continue;
					}
					if (blockPrefab == null)
					{
						blockPrefab = PZGame.Instance.GetBlockPrefab(info.prefabName);
						if (blockPrefab != null)
						{
							blockColorOverride = info.blockColorOverride;
							blockRespawnQueue.RemoveAt(i);
							i--;
						}
						else
						{
							blockPrefab = null;
						}
					}
				}
			}
		}

		// An ID that has no gem data makes the spawn fail with null instead of falling back to a
		// random gem.
		if (gemIDOverride != null)
		{
			var gemData = DataManager<GemDataManager, GemData>.Instance.GetData(gemIDOverride, true);
			if (gemData != null && gemPrefab != null)
			{
				blockPrefab = gemPrefab;
				if (blockPrefab != null)
				{
					gemID = gemIDOverride;
				}
				else
				{
					return null;
				}
			}
			else
			{
				return null;
			}
		}

		// A chosen colour supplies the gem ID through its gem data; a colour with no gem data
		// leaves gemID null, and then nothing is spawned.
		if (blockPrefab == null)
		{
			if (blockColorOverride != null)
			{
				var gemData = DataManager<GemDataManager, GemData>.Instance.GetDataByGemType(blockColorOverride.Value);
				if (gemData != null)
				{
					gemID = gemData.ID;
				}
			}
			else
			{
				gemID = ChooseRandomGemID(false, false, ignoreWeights);
			}
			
			if (gemID != null)
			{
				blockPrefab = gemPrefab;
			}
		}

		if (blockPrefab != null)
		{
			// The new block becomes a child of the cell and replaces whatever the cell referenced.
			PZGameBlock block = gridCell.transform.InstantiateAsChild(blockPrefab);
			if (block != null)
			{
				// x and y are the start point, usually above the board; SetupBlock places the
				// block there at BLOCK_Z and starts its fall to the cell.
				SetupBlock(block, gridCell, gemID, row, col, new Vector3(x, y, BLOCK_Z), blockColorOverride, ownerPlayerIndex);
				block.name = blockPrefab.name;
				gridCell.block = block;
				return block;
			}
		}

		return null;
	}

	/// <summary>
	/// Applies the gem data (type, counter 1, owner, sprites), may roll a Multiplier modifier,
	/// applies any colour override, then parents the block to the cell, places it at pos, links it
	/// to the cell, starts its fall and adds it to blocks. A gem ID without data skips the gem
	/// setup but the block is still placed and tracked.
	/// </summary>
	public void SetupBlock(PZGameBlock block, PZGameGridCell gridCell, string gemID, int i, int j, Vector3 pos, GemType? blockColorOverride, int ownerPlayerIndex)
	{
		if (block != null)
		{
			PZGame.SetLayerRecursive(block.gameObject, gameObject.layer);

			var gemData = DataManager<GemDataManager, GemData>.Instance.GetData(gemID, true);
			if (gemData != null)
			{
				block.gemType = gemData.BlockColor;
				block.Counter = 1;
				block.ownerPlayerIndex = ownerPlayerIndex;
				block.SetupBlockSprites();

				// With a current player and the pin meter in use, a roll from 0 to 100 at or below
				// the gem's MultipliedChance adds a Multiplier of 2 plus
				// LORNETIARandom.GetValue(0, floor(turnCount/5)); at turn 12 the bonus is drawn
				// from GetValue(0, 2).
				if (MisaFen.Singleton<WPGame>.Instance.CurrentPlayer != null
				    && 
				    		(		MisaFen.Singleton<WPGame>.Instance.IsUsingPinMeter() 
				    		&& LORNETIARandom.GetValue(0f,100f) <= gemData.MultipliedChance
				    		)  
				    	)
				{
					int turnCount = MisaFen.Singleton<WPGame>.Instance.CurrentPlayer.TurnCount;
					{
						if (block.SetGemModifier(GemModifier.Multiplier, (2 + LORNETIARandom.GetValue(0, Mathf.FloorToInt(turnCount/5f))), null, null, ownerPlayerIndex))
						{
						}
					}
				}
			}
			
			if (blockColorOverride != null)
			{
				block.SetColorOverride(blockColorOverride);
			}
			
			block.transform.parent = gridCell.transform;
			block.transform.position = pos;
			block.MoveToGridCell(gridCell);
			block.FallTo(gridCell.transform.position);
			blocks.Add(block);
		}
	}

	/// <summary>
	/// Sends every tracked block one screen height down and marks it Done; each block removes
	/// itself from blocks and is destroyed through BlockReachedDestination when it arrives.
	/// </summary>
	public void ClearBoard()
	{
		foreach (PZGameBlock block in blocks)
		{
			if(block != null)
			{
				block.destinationReachedCallback = BlockReachedDestination;
				block.FallTo(block.transform.position - new Vector3(0,GetScreenHeightInWorldUnits(),0));
				block.Done = true;
			}
		}
	}
	
	/// <summary>
	/// Destination callback set by ClearBoard and ReshuffleCoroutine; the block leaves the tracked
	/// list before its object is destroyed.
	/// </summary>
	private void BlockReachedDestination(PZGameBlock block)
	{
		if (block != null)
		{
			if (blocks.Contains(block))
				blocks.Remove(block);
			Destroy(block.gameObject);
		}
	}

	/// <summary>
	/// Copies and clears the list first, so blocks is empty even while Destroy is still pending.
	/// Silent mode uses DestroyImmediate, so cell references compare equal to null at once, which
	/// FillBoardCoroutine relies on when it refills in the same frame.
	/// </summary>
	private void DestroyBlocks(bool silent = false)
	{
		PZGameBlock[] blocksCopy = blocks.ToArray();
		blocks.Clear();
		foreach (PZGameBlock block in blocksCopy)
		{
			if (block != null)
			{
				if (silent)
					DestroyImmediate(block.gameObject);
				else 
					Destroy(block.gameObject);
			}
		}
	}

	/// <summary>
	/// Destroying a cell's object also destroys any block parented to it; gridCells is then null
	/// until Setup builds it again.
	/// </summary>
	private void DestroyGridCells()
	{
		if (gridCells != null)
		{
			foreach (PZGameGridCell gridCell in gridCells)
			{
				if (gridCell != null)
				{
					Destroy(gridCell.gameObject);
				}
			}
			
			gridCells = null;
		}
	}

	public void DropBlocks(bool silent = false, bool runAsCoroutine = false, bool hideBlock = false, bool ignoreWeights = false)
	{
		StartCoroutine(DropBlocksCoroutine(silent, runAsCoroutine, hideBlock, ignoreWeights, true));
	}

	/// <summary>
	/// Refills the top cell of each column, then sweeps the grid until a whole sweep moves nothing.
	/// Pass 1 of a sweep lets blocks fall straight down and pass 2 lets them slide diagonally;
	/// after a diagonal move the sweep restarts at pass 1, since the move can empty a column
	/// already handled. Afterwards any active pin forcing type is rerolled for the next drop.
	/// </summary>
	public IEnumerator DropBlocksCoroutine(bool silent = false, bool runAsCoroutine = false, bool hideBlock = false, bool ignoreWeights = false, bool fillEmptyGridCells = true)
	{
		isDroppingBlocks = true;

		int[] spawnRows = new int[gridWidth];
		for (int col = 0; col < gridWidth; col++)
		{
			// Each column's spawn row starts one row above its top fillable row and moves up one
			// row per block spawned in that column.
			spawnRows[col] = topRows[col] - 1;

			if (LORNETIACoroutineManager.Instance.ShouldYield())
			{
				yield return null;
			}

			// fill the top cell of the column first
			if (fillEmptyGridCells && topRows[col] >= 0 && IsGridCellEmpty(topRows[col], col))
			{
				// A column whose top cell is empty gets a new block starting one row above it;
				// hideBlock keeps the block inactive.
				PZGameBlock block = SpawnBlock(col, topRows[col], 
				                               transform.position.x + GetBlockX(col), 
				                               transform.position.y + GetBlockY(topRows[col] - 1), 
				                               null, null, ignoreWeights);
				if (block != null)
				{
					if (hideBlock)
					{
						block.gameObject.SetActive(false);
					}
				}
				spawnRows[col]--;
			}
		}

		bool dropped;
		do
		{
			dropped = false;
			// Pass 0 skips blocks; pass 1 calls DropBlock with pass 0 (straight down only) and
			// pass 2 calls it with pass 1 (diagonal only).
			for (int pass = 0; pass < 3; pass++)
			{
				for (int j = 0; j < gridWidth; j++)
				{
					// Rows are walked bottom-up so lower blocks move first and free room for the
					// blocks above them in the same pass.
					for (int i = VisibleGridHeight - (scrollDir > 0 ? 0 : 1); i >= (scrollDir >= 0 ? 0 : -1); i--)
					{
						if (LORNETIACoroutineManager.Instance.ShouldYield())
						{
							yield return null;
						}

						PZGameGridCell gridCell = GetGridCell(j, topRow + i);
						if (gridCell != null)
						{
							PZGameBlock block = gridCell.block;
							// Setting pass to 0 before the break makes the outer loop resume at
							// pass 1 after the increment.
							if (block != null && pass > 0)
							{
								int newCol = -1;
								int newRow = -1;
								bool blockDropped = DropBlock(pass - 1, block, j, topRow + i, ref newCol, ref newRow, ref spawnRows[j], fillEmptyGridCells, hideBlock);
								if (silent)
								{
									block.FinishFalling();
								}
								dropped |= blockDropped;

								// a diagonal drop changes the columns, so start over
								if (blockDropped && pass > 1)
								{
									j = gridWidth;
									pass = 0;
									break;
								}
							}
						}
					}
				}
			}
		} while (dropped);

		isDroppingBlocks = false;

		// While active, each pin forcing type gets a fresh random gem type after every drop, so
		// forced spawns vary between drops.
		if (forcePinGemType != GemType.None)
		{
			forcePinGemType = PZGame.GetRandomGemType();
		}

		if (forceBreakPinGemType != GemType.None)
		{
			forceBreakPinGemType = PZGame.GetRandomGemType();
		}
	}

	/// <summary>
	/// Drops the block in one cell with DropBlock pass 2, which tries straight down before diagonal
	/// moves, without spawning replacements.
	/// </summary>
	private bool DropBlock(int col, int row, ref int[] spawnRows, bool hideBlock)
	{
		PZGameGridCell gridCell = GetGridCell(col, row);
		if (gridCell != null)
		{
			PZGameBlock block = gridCell.block;
			int newCol = -1;
			int newRow = -1;
			return DropBlock(2, block, col, row, ref newCol, ref newRow, ref spawnRows[col], false, hideBlock);
		}
		return false;
	}

	/// <summary>
	/// Follows GetEmptyGridCellBelow step by step, calling FallTo for each cell reached, and moves
	/// the block's cell link only once, to the final cell. Returns true when it moved at least one
	/// step, with newCol and newRow set to the final cell; otherwise they stay as passed.
	/// </summary>
	private bool DropBlock(int pass, PZGameBlock block, int col, int row, ref int newCol, ref int newRow, ref int spawnRow, bool spawnNewBlock, bool hideBlock)
	{
		if (block != null)
		{
			int curCol = col;
			int curRow = row;
			int nextCol = -1;
			int nextRow = -1;
			List<int> vacatedGridCells = new List<int>();
			PZGameGridCell destGridCell = null;

			while (GetEmptyGridCellBelow(pass, block, curRow, curCol, ref nextRow, ref nextCol))
			{
				PZGameGridCell gc = GetGridCell(nextCol, nextRow);
				block.FallTo(gc.transform.position);
				// Only a block that starts in its column's top fillable row records the cells it
				// leaves, one per step; a fall from row 0 to row 3 records rows 0, 1 and 2, and
				// those cells are refilled below.
				if (row == topRows[col])
				{
					vacatedGridCells.Add(GetGridCellIndex(curCol, curRow));
				}
				curRow = nextRow;
				curCol = nextCol;
				destGridCell = gc;

				if (pass > 2)
				{
					break;
				}
			}

			if (destGridCell != null)
			{
				block.MoveToGridCell(destGridCell);
				newCol = destGridCell.gridColumn;
				newRow = destGridCell.gridRow;
			}

			if (spawnNewBlock)
			{
				float spawnx = transform.position.x + GetBlockX(col);
				// Recorded cells are refilled deepest first, each new block starting one row
				// higher than the last, so the new stack keeps its order as it falls. Example:
				// spawnRow -1 and recorded rows 0, 1, 2: row 2 starts at -1, row 1 at -2, row 0 at
				// -3.
				for (int k = vacatedGridCells.Count - 1; k >= 0; k--)
				{
					int idx = vacatedGridCells[k];
					int spawnCol = GetGridColumn(idx);
					int spawnGridRow = GetGridRow(idx);
					PZGameBlock newBlock = SpawnBlock(spawnCol, spawnGridRow, spawnx, transform.position.y + GetBlockY(spawnRow));
					if (newBlock != null)
					{
						if (hideBlock)
						{
							newBlock.gameObject.SetActive(false);
						}
					}
					spawnRow = spawnRow - 1;
				}
			}

			return destGridCell != null;
		}
		return false;
	}

	/// <summary>
	/// Looks one row down: pass 0 only straight down, pass 1 only diagonally (left before right),
	/// pass 2 or more straight first then diagonally. The target row must lie in the scanned range,
	/// which includes the row below the visible area when scrollDir is positive. Returns true and
	/// sets retRow and retCol when a target exists.
	/// </summary>
	public bool GetEmptyGridCellBelow(int pass, PZGameBlock block, int row, int col, ref int retRow, ref int retCol)
	{
		if (row + 1 < topRow || row + 1 >= topRow + VisibleGridHeight + (scrollDir <= 0 ? 0 : 1))
		{
			return false;
		}

		if (pass != 1 && IsGridCellEmpty(row + 1, col))
		{
			retRow = row + 1;
			retCol = col;
			return true;
		}

		if (pass > 0 && IsGridCellEmpty(row + 1, col - 1))
		{
			retRow = row + 1;
			retCol = col - 1;
			return true;
		}

		if (pass > 0 && IsGridCellEmpty(row + 1, col + 1))
		{
			retRow = row + 1;
			retCol = col + 1;
			return true;
		}

		return false;
	}

	/// <summary>
	/// A cell counts as empty only when it exists, is active and holds no block, so missing or
	/// hidden cells are not filled or fallen into.
	/// </summary>
	private bool IsGridCellEmpty(int row, int col)
	{
		PZGameGridCell gridCell = GetGridCell(col, row);
		return gridCell != null && gridCell.gameObject.activeInHierarchy && gridCell.block == null;
	}

	/// <summary>
	/// Local x of a column's centre with the grid centred on the board; 8 columns of width 1 put
	/// column 0 at -4 + 0.5 = -3.5 and column 7 at 3.5.
	/// </summary>
	public float GetBlockX(int colIdx)
	{
		return -gridWidth * gridCellWidth * 0.5f + gridCellWidth * 0.5f + gridCellWidth * colIdx;
	}

	/// <summary>
	/// Local y of a row's centre; rows grow downward and negative rows lie above the grid, which is
	/// how spawn points above the board are expressed. With 8 rows of height 1, row 0 is at 3.5 and
	/// row -1 at 4.5.
	/// </summary>
	public float GetBlockY(int rowIdx)
	{
		return gridHeight * gridCellHeight * 0.5f - gridCellHeight * 0.5f - gridCellHeight * rowIdx;
	}

	/// <summary>
	/// Inverse of GetBlockX after removing the board's x, with the int cast truncating toward zero;
	/// with 8 columns of width 1 and the board at the origin, x = 0.5 gives (0.5 + 4 - 0.5) / 1 =
	/// 4.
	/// </summary>
	public int GetBlockColumn(float x)
	{
		x -= transform.position.x;
		return (int)((x + gridWidth * gridCellWidth * 0.5f - gridCellWidth * 0.5f) / gridCellWidth);
	}

	/// <summary>
	/// Inverse of GetBlockY. Like GetBlockColumn, y is offset by the transform position.
	/// </summary>
	public int GetBlockRow(float y)
	{
		// With 8 rows of height 1 and the board at the origin, y = 3.5 gives (-3.5 + 4 - 0.5) / 1
		// = 0 and y = -3.5 gives 7.
		y -= transform.position.y;
		return (int)((-y + gridHeight * gridCellHeight * 0.5f - gridCellHeight * 0.5f) / gridCellHeight);
	}

	public void AddBlock(PZGameBlock block)
	{
		if (block != null)
		{
			blocks.Add(block);
		}
	}

	public void RemoveBlock(PZGameBlock block)
	{
		if (block != null)
		{
			blocks.Remove(block);
		}
	}

	/// <summary>
	/// Inactive blocks, such as ones hidden with hideBlock, are ignored, so they do not hold up
	/// completion.
	/// </summary>
	public bool IsDoneDroppingBlocks()
	{
		if (isDroppingBlocks)
		{
			return false;
		}

		foreach (PZGameBlock block in blocks)
		{
			if (block != null && block.gameObject.activeInHierarchy && block.IsDropping())
			{
				return false;
			}
		}
		return true;
	}

	public int GetBlockCount()
	{
		return blocks.Count;
	}

	/// <summary>
	/// Counts tracked blocks whose type matches gemtype under matchType; owner -1 counts every
	/// owner, and unowned blocks count under any owner filter. With useMultipliers each block adds
	/// its multiplier instead of 1.
	/// </summary>
	public int GetBlockCount(GemType gemtype, PZGameBlock.BlockColorMatchType matchType = PZGameBlock.BlockColorMatchType.MatchAll, bool useMultipliers = false, int ownerPlayerIndex = -1)
	{
		int count = 0;
		foreach (PZGameBlock block in blocks)
		{
			if (block != null && PZGameBlock.DoBlockColorsMatch(block.gemType, gemtype, matchType))
			{
				if (ownerPlayerIndex < 0 || block.ownerPlayerIndex < 0 || block.ownerPlayerIndex == ownerPlayerIndex)
				{
					count += (useMultipliers ? block.GetMultiplier() : 1);
				}
			}
		}
		
		return count;
	}

	/// <summary>
	/// Compares block object names, which SpawnBlock sets to the prefab name; a '*' or '?' in the
	/// pattern switches to PZGame.WildcardMatch, otherwise the name must be equal.
	/// </summary>
	public int GetBlockCount(string blockPrefabName)
	{
		int count = 0;
		
		bool hasWildcard = blockPrefabName.Contains("*") || blockPrefabName.Contains("?");
		
		foreach (PZGameBlock block in blocks)
		{
			if (block != null)
			{
				bool match = false;
				if (hasWildcard)
				{
					match = PZGame.WildcardMatch(block.name, blockPrefabName);
				}
				else
				{
					match = block.name == blockPrefabName;
				}
				
				if (match)
				{
					count++;
				}
			}
		}
		
		return count;
	}

	/// <summary>
	/// gemModifier None counts blocks carrying any modifier; blocks already being destroyed are
	/// left out, and the owner filter works as in GetBlockCount.
	/// </summary>
	public int GetModifiedGemCount(GemModifier gemModifier = GemModifier.None, int ownerPlayerIndex = -1)
	{
		int count = 0;
		foreach (PZGameBlock block in blocks)
		{
			if (block != null)
			{
				bool match = ((gemModifier == GemModifier.None) ? (block.gemModifier != GemModifier.None) : (block.gemModifier == gemModifier));
				if (match && !block.isBeingDestroyed)
				{
					if (ownerPlayerIndex < 0 || block.ownerPlayerIndex < 0 || block.ownerPlayerIndex == ownerPlayerIndex)
					{
						count++;
					}
				}
			}
		}
		return count;
	}

	public List<PZGameBlock> GetModifiedGems(GemModifier gemModifier = GemModifier.None, int ownerPlayerIndex = -1)
	{
		List<PZGameBlock> retval = new List<PZGameBlock>();
		foreach (PZGameBlock block in blocks)
		{
			if (block != null)
			{
				bool match = ((gemModifier == GemModifier.None) ? (block.gemModifier != GemModifier.None) : (block.gemModifier == gemModifier));
				if (match && !block.isBeingDestroyed)
				{
					if (ownerPlayerIndex < 0 || block.ownerPlayerIndex < 0 || block.ownerPlayerIndex == ownerPlayerIndex)
					{
						retval.Add(block);
					}
				}
			}
		}
		return retval;
	}
	
	public int GetGridCellCount()
	{
		return gridWidth * gridHeight;
	}

	public int GetFillableGridCellCount()
	{
		return fillableGridCellCount;
	}

	/// <summary>
	/// Looks for ready-made matches of at least 3; by default it stops at the first group and skips
	/// the priority sort.
	/// </summary>
	public bool AreThereAnyMatches(List<GemMatch> list = null, bool returnAfterFirstMatch = true)
	{
		if (list == null)
		{
			list = new List<GemMatch>();
		}
		return FillListWithMatches(list, 3, returnAfterFirstMatch, 0);
	}

	/// <summary>
	/// Replaces possibleMatchList with the current board's existing matches as a single entry and
	/// back-dates the hint timer, so Update can show them on its next frame.
	/// </summary>
	public bool FindMatch()
	{
		possibleMatchList.Clear();
		List<GemMatch> matches = new List<GemMatch>();
		if (FillListWithMatches(matches, 3))
		{
            possibleMatchList.Add(matches);
			hintStartTime = Time.time - HINT_INTERVAL;
			return true;
		}
		return false;
	}

	public static bool MatchListContainsGridCell(List<GemMatch> possibleMatches, PZGameGridCell gridCell)
	{
		foreach (var match in possibleMatches)
		{
			foreach (var gridCellInMatch in match.matches)
			{
				if (gridCellInMatch == gridCell)
				{
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Scans the visible rows from topRow and builds a GemMatch for each group FindMatch returns,
	/// skipping cells already inside an earlier group so a group is reported once. A full scan
	/// caches each group's AI priority at the given lookahead and sorts highest first;
	/// returnAfterFirstMatch stops at the first group and skips that work. Returns whether any
	/// group was found.
	/// </summary>
	public bool FillListWithMatches(List<GemMatch> match_list, int matchCount, bool returnAfterFirstMatch = false, int lookaheadlevel = 0)
	{
		bool returnMatchesSortedByTotalMatches = true; // Only one style of this works. It used to give the AI priority to the one shape it seemed to understand best.
		
		// This local list shadows the field of the same name; the field is not touched here.
		List<GemMatch> possibleMatchList = new List<GemMatch>();
		for (int i = 0; i < VisibleGridHeight; i++)
		{
			for (int j = 0; j < gridWidth; j++)
			{
				PZGameGridCell gridCell = GetGridCell(j, i + topRow);
				if (gridCell != null && !MatchListContainsGridCell(possibleMatchList, gridCell))
				{
					List<PZGameGridCell> match = FindMatch(gridCell, matchCount);
					if (match != null && match.Count > 0)
					{
						GemMatch gemInfo = new GemMatch(true);
						gemInfo.matches = match;
						for (int k = 0; k < match.Count; k ++)
						{
							PZGameGridCell cell = match[k];
							PZGameBlock block = (cell != null) ? cell.block : null;
							GemMatch.GemInfo gemProps = new GemMatch.GemInfo(block);
							
							gemInfo.gems.Add(gemProps);
						}
						possibleMatchList.Add(gemInfo);
						
						// Setting both loop bounds ends the outer loops once the break leaves the
						// inner one.
						if (returnAfterFirstMatch)
						{
							i = VisibleGridHeight;
							j = gridWidth;
							break;
						}
					}
				}
			}
		}
		
		if (possibleMatchList.Count > 0)
		{
			if (returnMatchesSortedByTotalMatches && ! returnAfterFirstMatch)
			{
				foreach (var match in possibleMatchList)
				{
					match.CacheAIPriority(false, lookaheadlevel, false, false, null, null, null);
				}
				// sort by AI priority so that the best match is picked first by the AI.
				possibleMatchList.Sort(CompareMatchWeights);
			}
			
			if (match_list != null)
			{
				match_list.AddRange(possibleMatchList);
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Grows a group from gc horizontally and then vertically; processedGridCells starts with gc so
	/// it is not expanded again. The list is empty when neither run through gc, nor any run joined
	/// through it, reaches matchCount.
	/// </summary>
	private List<PZGameGridCell> FindMatch(PZGameGridCell gc, int matchCount)
	{
		List<PZGameGridCell> connectingBlocks = new List<PZGameGridCell>();
		// these processed Grid cells will not be added to the found matches connectingBlocks.
		List<PZGameGridCell> processedGridCells = new List<PZGameGridCell>();
		processedGridCells.Add(gc);
		FindConnectingBlocks(gc, connectingBlocks, MatchDirection.Horizontal, matchCount, processedGridCells);
		FindConnectingBlocks(gc, connectingBlocks, MatchDirection.Vertical, matchCount, processedGridCells);
		return connectingBlocks;
	}
	
	/// <summary>
	/// Returns the first definite colour in the list: a leading None is passed over, and a leading
	/// Rainbow is replaced by the first later block whose type matches it under MatchAny. A list of
	/// only Rainbow blocks gives Rainbow, and an empty list gives None.
	/// </summary>
	private GemType GetGemType(List<PZGameGridCell> connectingBlocks)
	{
		GemType gemType = GemType.None;
		
		foreach (PZGameGridCell gc in connectingBlocks)
		{
			if (gc != null && gc.block != null)
			{
				if (gemType == GemType.None)
				{
					gemType = gc.block.gemType;
				}
				else if (gemType == GemType.Rainbow && 
				         // If the previous gem type was a rainbow and the gem type of the current block
				         // is of any gem color - we assign that color - we need this so that we can 
				         // make matches of different colors if rainbows are combined. Many possibilities here
				         // but we only want to keep the growth of complexity localized so that we can make
				         // decisions based on the information of the incoming matches.
				         PZGameBlock.DoBlockColorsMatch(gemType, gc.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny))
				{
					gemType = gc.block.gemType;
				}
				
				if (gemType == GemType.None || gemType == GemType.Rainbow) 
				{
					continue;
				}

				break;
			}
		}
		
		return gemType;
	}
	
	/// <summary>
	/// Takes the run through gc along dir and, when it has at least matchCount cells and its colour
	/// agrees with the group's colour so far, adds its cells and recurses from each newly reached
	/// cell in both directions. Crossing lines therefore join into one group: an L or T of two
	/// 3-cell runs becomes one 5-cell group.
	/// </summary>
	private void FindConnectingBlocks(PZGameGridCell gc, List<PZGameGridCell> connectingBlocks, MatchDirection dir, 
	                                  int matchCount, List<PZGameGridCell> processedGridCells)
	{
		// A chain must contain at least 3 blocks of the same color.
		GemType gemType = GetGemType(connectingBlocks);
		// This local shadows the blocks field.
		List<PZGameGridCell> blocks = FindRun(gc, dir);
		if(blocks.Count >= matchCount)
		{
			GemType gemType2 = GetGemType(blocks);
			if ((gemType == GemType.None || 
			     PZGameBlock.DoBlockColorsMatch(gemType2, gemType, PZGameBlock.BlockColorMatchType.MatchAny)))
			{
				if (gemType == GemType.None || gemType == GemType.Rainbow) 
				{
					gemType = gemType2;
				}
				
				foreach(PZGameGridCell block in blocks)
				{
					if (!connectingBlocks.Contains(block))
						connectingBlocks.Add(block);
					
					if (!processedGridCells.Contains(block))
					{
						processedGridCells.Add(block);
						// Continue recursing through here in the Horizontal and Vertical direction.
						FindConnectingBlocks(block, connectingBlocks, MatchDirection.Horizontal, matchCount, processedGridCells);
						FindConnectingBlocks(block, connectingBlocks, MatchDirection.Vertical, matchCount, processedGridCells);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Collects the starting cell plus the unbroken cells on both sides along dir whose types match
	/// under MatchAny. A Rainbow start takes the colour of the first neighbour added, and that
	/// colour carries into the second direction, so both sides must agree with it. An empty or null
	/// start gives an empty list.
	/// </summary>
	private List<PZGameGridCell> FindRun(PZGameGridCell startingGc, MatchDirection dir)
	{
		List<PZGameGridCell> connectingBlocks = new List<PZGameGridCell>();
		
		if (startingGc == null || startingGc.block == null) return connectingBlocks;
		
		connectingBlocks.Add(startingGc);
		
		GemType gemType = startingGc.block.gemType;
		// dirAdj 0 walks right or down, dirAdj 1 walks left or up, each time from the starting
		// cell.
		for (int dirAdj = 0; dirAdj < 2; dirAdj++)
		{
			bool done = false;
			int row = startingGc.gridRow;
			int col = startingGc.gridColumn;
			do
			{
				switch(dir)
				{
				case MatchDirection.Horizontal:
					col += dirAdj == 0 ? 1 : -1;
					if (dirAdj == 0 ? col >= gridWidth : col < 0) 
					{
						done = true;
					}
					break;
				case MatchDirection.Vertical:
					row += dirAdj == 0 ? 1 : -1;
					if (dirAdj == 0 ? row >= gridHeight : row < 0) 
					{
						done = true;
					}
					break;
				default:
					done = true;
					break;
				}
				if (!done)
				{
					PZGameGridCell gc = GetGridCell(col, row);
					if (gc == null || 
					    gc.block == null ||
					    !PZGameBlock.DoBlockColorsMatch(gemType, gc.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny))
					{
						done = true;
					}
					else
					{
						connectingBlocks.Add(gc);
						if (gemType == GemType.Rainbow)
						{
							gemType = gc.block.gemType;
						}
					}
				}
			} while (!done);
		}
		return connectingBlocks;
	}

	/// <summary>
	/// Orders by CachedAIPriority descending, so List.Sort places the highest priority first.
	/// </summary>
	private int CompareMatchWeights(GemMatch info1, GemMatch info2)
	{
		int aiPriority1 = info1.CachedAIPriority;
		int aiPriority2 = info2.CachedAIPriority;
		if(aiPriority1 > aiPriority2)
		{
			return -1;
		}
		else if(aiPriority1 < aiPriority2)
		{
			return 1;
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// Compares move lists by their first match's priority, with 0 for an empty list; lists from a
	/// full scan are already sorted, so the first match is each list's best.
	/// </summary>
	private int CompareMatchWeights(List<GemMatch> list1, List<GemMatch> list2)
	{
		int w1 = 0;
		int w2 = 0;
		if(list1.Count > 0)
		{
			var info1 = list1[0];
			w1 = info1.CachedAIPriority;
		}
		if(list2.Count > 0)
		{
			var info2 = list2[0];
			w2 = info2.CachedAIPriority;
		}
		
		if(w1 > w2)
		{
			return -1;
		}
		else if(w1 < w2)
		{
			return 1;
		}
		else
		{
			return 0;
		}
	}

	
	/// <summary>
	/// Delays the camera setup by one frame after the board is rebuilt.
	/// </summary>
	private IEnumerator SetupGameCamera()
	{
		yield return null;
		gameCamera.Setup();
	}
	
	/// <summary>
	/// Rebuilds the cells only when a PZGame exists; the camera setup is optional and deferred.
	/// </summary>
	public void SetupNewBoard(bool setupCamera)
	{
		if (PZGame.Instance != null)
		{
			Setup();
		}
		
		if (gameCamera != null)
		{
			if(setupCamera)
			{
				StartCoroutine(SetupGameCamera());
			}
		}
	}
	
	/// <summary>
	/// During Play, while the player is not drawing, it is a human's turn and no forced move is
	/// set, a hint shows every HINT_INTERVAL seconds: the timer restarts and every cell of a
	/// randomly chosen possible move is highlighted.
	/// </summary>
	private void Update()
	{
		PZGame game = PZGame.Instance;
		if(game == null) return;
		
		if(game.GetPuzzleState() == PZGame.PuzzleState.Play)
		{
			if (!game.IsPlayerDrawing())
			{
				if (possibleMatchList.Count > 0)
				{
					if(Time.time - hintStartTime >= HINT_INTERVAL)
					{
						if(WPGame.Instance.IsHuman(WPGame.Instance.CurrentPlayer.Type.IntValue))
						{
							if (!IsForcingMove())
							{
								hintStartTime = Time.time;
								
								List<GemMatch> list = possibleMatchList[LORNETIARandom.GetRandomIndex(possibleMatchList.Count)];
								if (list != null)
								{
									foreach (var match in list)
									{
										if (match != null)
										{
											foreach (var gridCell in match.matches)
											{
												if (gridCell != null)
												{
													gridCell.ShowHint();
												}												
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}
	
	public void OnBeginTurn()
	{
		foreach (PZGameGridCell pzGameGridCell in gridCells)
		{
			if (pzGameGridCell != null)
			{
				pzGameGridCell.OnBeginTurn();
			}
		}
		
		ResetHintDelay();
	}
	/// <summary>
	/// Blocks are gathered before any is notified, so changes a block makes to the grid in its
	/// OnEndTurn do not change which blocks get notified.
	/// </summary>
	public void OnEndTurn(bool matched = false)
	{
		List<PZGameBlock> copyBlocks = new List<PZGameBlock>();
		foreach (PZGameGridCell pzGameGridCell in gridCells)
		{
			if (pzGameGridCell != null)
			{
				PZGameBlock block = pzGameGridCell.block;
				if (block != null)
				{
					copyBlocks.Add(block);
				}
			}
		}

		foreach (PZGameBlock pzGameBlock in copyBlocks)
		{
			pzGameBlock.OnEndTurn(matched);
		}

		// Reset the force pin gem type just in case it was not hit previously.
		forcePinGemType = GemType.None;
	}
	
	public void EndDrag(bool matched)
	{
		ResetHintDelay();
	}
	
	/// <summary>
	/// Full swap used for real moves: updates cell references, back-links and transform parents,
	/// and animates each block to its new cell with MoveTo over 0.16, or -1 when instant. Animated
	/// blocks go into movingBlocks so IsDoneMovingBlocks can wait for them; swapping a cell with
	/// itself does nothing.
	/// </summary>
	public void SwapBlocks(PZGameGridCell gridCell1, PZGameGridCell gridCell2, bool instant = false)
	{
		if (gridCell1 != null && gridCell2 != null && gridCell1 != gridCell2)
		{
			PZGameBlock block1 = gridCell1.block;
			PZGameBlock block2 = gridCell2.block;
			
			gridCell1.block = block2;
			gridCell2.block = block1;
			
			if (block1 != null)
			{
				block1.gridCell = gridCell2;
				
				// set the `transform.parent` to the new parent grid cell
				block1.transform.parent = gridCell2.transform;
				
				block1.MoveTo(gridCell2.transform.position, (instant ? -1f : 0.16f));
				if (!instant)
				{
					movingBlocks.Add(block1);
				}
			}
			
			if (block2 != null)
			{
				block2.gridCell = gridCell1;
				
				// set the `transform.parent` to the new parent grid cell
				block2.transform.parent = gridCell1.transform;
				
				block2.MoveTo(gridCell1.transform.position, (instant ? -1f : 0.16f));
				if (!instant)
				{
					movingBlocks.Add(block2);
				}
			}
		}
	}
	
	/// <summary>
	/// Links the block to gc without clearing its previous cell's reference;
	/// RandomizeBlocksCoroutine clears every link before calling it.
	/// </summary>
	public void MoveBlockTo(PZGameBlock block, PZGameGridCell gc, float speed = 0.16f)
	{
		if (block != null && gc != null)
		{
			gc.block = block;
			block.gridCell = gc;
			
			// set the `transform.parent` to the new parent grid cell
			block.transform.parent = gc.transform;
			block.MoveTo(gc.transform.position, speed);
			movingBlocks.Add(block);
		}
	}
	
	/// <summary>
	/// Polled by waiting coroutines each frame; removes stopped or destroyed blocks and returns
	/// true once none remain.
	/// </summary>
	public bool IsDoneMovingBlocks()
	{
		if (movingBlocks != null)
		{
			// Remove the blocks that are no longer in motion.
			for (int i = movingBlocks.Count - 1; i >= 0; i--)
			{
				PZGameBlock block = movingBlocks[i];
				if (block == null || !block.IsMoving())
				{
					movingBlocks.RemoveAt(i);
				}
			}
			
			// Once done, return true.
			return (movingBlocks.Count <= 0); 
		}

		return true;
	}

	public void OnBlockDestroyed(PZGameBlock block, PZGameBlock.DestroyType destroyType, bool silent)
	{
	}
	
	public void OnTileDestroyed(PZGameGridCell gridCell)
	{
	}

	public void Reset()
	{
		blockRespawnQueue.Clear();
	}

	/// <summary>
	/// Every gem ID maps to the single shared gem prefab.
	/// </summary>
	public PZGameBlock GetBlockPrefab(string gemID)
	{
		return gemPrefab;
	}

	/// <summary>
	/// Creates the cell for row i, column j as a new object under the board. With getBounds its
	/// bounds plus gridCellSpacing become the cell pitch before it is positioned, so this cell
	/// already uses the new pitch. Any cell already at that index is destroyed first.
	/// </summary>
	public PZGameGridCell CreateGridCell(int i, int j, float zOffset, bool getBounds = false)
	{
		// clean up objects that already existed
		int index = i * gridWidth + j;
		if (gridCells[index] != null)
		{
			Destroy(gridCells[index].gameObject);
			gridCells[index] = null;
		}

		GameObject obj = new GameObject();
		PZGameGridCell gridCell = (obj.AddComponent(typeof(PZGameGridCell)) as PZGameGridCell);
		
		if (gridCell != null)
		{
			gridCell.gameObject.layer = gameObject.layer;
			// Column then row, two digits each: column 3 row 10 gives GridCell_03_10; shuffle swap
			// IDs are built from these names.
			gridCell.gameObject.name = "GridCell_" + j.ToString("D2") + "_" + i.ToString("D2");
			gridCell.transform.parent = transform;
			gridCell.transform.localScale = new Vector3(gridCellScale, gridCellScale, gridCellScale);

			if (getBounds)
			{
				Bounds b = gridCell.GetBounds();
				gridCellWidth = b.size.x + gridCellSpacing.x;
				gridCellHeight = b.size.y + gridCellSpacing.y;
			}

			gridCells[index] = gridCell;

			gridCell.transform.position = new Vector3(
				transform.position.x + GetBlockX(j), 
				transform.position.y + GetBlockY(i), 
				zOffset);

			gridCell.gridRow = i;
			gridCell.gridColumn = j;

			// Without hidden rows every cell is active; otherwise only rows topRow to
			// topRow+VisibleGridHeight-1 are.
			gridCell.gameObject.SetActive(hiddenRowCount <= 0 || 
			                              (gridCell.gridRow >= topRow && gridCell.gridRow < topRow + (gridHeight - hiddenRowCount)));
		}
		
		return gridCell;
	}
	
	public PZGameBlock[] GetBlockPrefabs()
	{
		return blockPrefabs;
	}
	
	/// <summary>
	/// A null block or negative respawnInTurns queues nothing; the entry keeps the block's object
	/// name for later prefab lookup.
	/// </summary>
	public void QueueBlockRespawn(PZGameBlock block, int respawnInTurns, GemType? blockColorOverride, int col = -1, int row = -1)
	{
		if (block != null && respawnInTurns >= 0)
		{
			BlockRespawnInfo info = new BlockRespawnInfo(block, respawnInTurns, blockColorOverride, col, row);
			blockRespawnQueue.Add(info);
		}
	}
	
	/// <summary>
	/// Any gem ID queues the shared gem prefab.
	/// </summary>
	public void QueueBlockRespawn(string gemID, int respawnInTurns, GemType? blockColorOverride, int col = -1, int row = -1)
	{
		if (gemPrefab != null)
		{
			QueueBlockRespawn(gemPrefab, respawnInTurns, blockColorOverride, col, row);
		}
	}

	/// <summary>
	/// Returns the first tracked block whose name matches, using the same wildcard rule as
	/// GetBlockCount(string), or null.
	/// </summary>
	public PZGameBlock FindBlock(string blockPrefabName)
	{
		bool hasWildcard = blockPrefabName.Contains("*") || blockPrefabName.Contains("?");
		
		foreach (PZGameBlock block in blocks)
		{
			if (block != null)
			{
				bool match = false;
				if (hasWildcard)
				{
					match = PZGame.WildcardMatch(block.name, blockPrefabName);
				}
				else
				{
					match = block.name == blockPrefabName;
				}
				
				if (match)
				{
					return block;
				}
			}
		}
		
		return null;
	}

	public PZGameBlock FindBlock(GemType gemtype)
	{
		foreach (PZGameBlock block in blocks)
		{
			if (block != null && PZGameBlock.DoBlockColorsMatch(block.gemType, gemtype, PZGameBlock.BlockColorMatchType.MatchAll))
			{
				return block;
			}
		}
		
		return null;
	}

	public List<PZGameBlock> FindBlocks(string blockPrefabName)
	{
		bool hasWildcard = blockPrefabName.Contains("*") || blockPrefabName.Contains("?");
		
		var list = new List<PZGameBlock>();
		foreach (PZGameBlock block in blocks)
		{
			if (block != null)
			{
				bool match = false;
				if (hasWildcard)
				{
					match = PZGame.WildcardMatch(block.name, blockPrefabName);
				}
				else
				{
					match = block.name == blockPrefabName;
				}
				
				if (match)
				{
					list.Add(block);
				}
			}
		}
		
		return list;
	}	
	
	/// <summary>
	/// Unlike FindBlocks, walks the cells and keeps only blocks in active cells that report
	/// IsInPlay.
	/// </summary>
	public List<PZGameBlock> FindVisibleBlocks(string blockPrefabName)
	{
		bool hasWildcard = blockPrefabName.Contains("*") || blockPrefabName.Contains("?");
		
		var list = new List<PZGameBlock>();
		foreach (PZGameGridCell gridCell in gridCells)
		{
			if (gridCell != null && 
			    gridCell.gameObject.activeInHierarchy && 
			    gridCell.block != null && gridCell.block.IsInPlay())
			{
				bool match = false;
				if (hasWildcard)
				{
					match = PZGame.WildcardMatch(gridCell.block.name, blockPrefabName);
				}
				else
				{
					match = gridCell.block.name == blockPrefabName;
				}
				
				if (match)
				{
					list.Add(gridCell.block);
				}
			}
		}
		
		return list;
	}

	public bool NeedsToBeFilled()
	{
		return false;
	}

	public void Shuffle(System.Action doneCallback = null, 
	                    int areaStartColumn = -1, int areaStartRow = -1, int areaWidth = -1, int areaHeight = -1, 
	                    bool dontCreateMatches = true, bool ensurePotentialMatch = true, bool showStamp = false)
	{
		PZGame.Instance.StartCoroutine(ShuffleCoroutine(doneCallback, 
		                                                areaStartColumn, areaStartRow, areaWidth, areaHeight, 
		                                                dontCreateMatches, ensurePotentialMatch, showStamp));
	}

	private string GetGridCellID(PZGameGridCell gc)
	{
		if (gc != null)
		{
			return gc.gameObject.name;
		}
		return string.Empty;
	}

	private string GetBlockID(PZGameGridCell gc)
	{
		if (gc != null && gc.block != null)
		{
			return gc.block.GetInstanceID().ToString();
		}
		return string.Empty;
	}

	/// <summary>
	/// Joins the two cell names, so (a, b) and (b, a) differ; the shuffle records both to mark a
	/// pair as used.
	/// </summary>
	private string GetSwapID(PZGameGridCell gc1, PZGameGridCell gc2)
	{
		return GetGridCellID(gc1) + ',' + GetGridCellID(gc2);
	}

	/// <summary>
	/// Shuffles by real swaps of adjacent blocks inside an area. Each round visits the area's cells
	/// in random order and tries their four neighbours, accepting the first unused pair whose trial
	/// swap creates no ready-made match (with dontCreateMatches) and leaves a potential move (with
	/// ensurePotentialMatch); that pair is then swapped for real. Rounds stop when one finds
	/// nothing or after gridWidth*gridHeight swaps. If the first round finds nothing,
	/// ReshuffleCoroutine rebuilds the board and takes over the callback.
	/// </summary>
	public IEnumerator ShuffleCoroutine(System.Action doneCallback = null, 
	                                    int areaStartColumn = -1, int areaStartRow = -1, int areaWidth = -1, int areaHeight = -1, 
	                                    bool dontCreateMatches = true, bool ensurePotentialMatch = true, bool showStamp = false)
	{
		// A negative size means the full grid; a negative start picks a random position where the
		// area fits, e.g. width 8 and area 3 give GetRandomIndex(6), a start column from 0 to 5.
		if (areaWidth < 0) areaWidth = gridWidth;
		if (areaHeight < 0) areaHeight = gridHeight;
		if (areaStartColumn < 0) areaStartColumn = LORNETIARandom.GetRandomIndex(gridWidth - areaWidth + 1);
		if (areaStartRow < 0) areaStartRow = LORNETIARandom.GetRandomIndex(gridHeight - areaHeight + 1);

		// Clamps the start to 0 if the random pick came back negative.
		if (areaStartColumn < 0) areaStartColumn = 0;
		if (areaStartRow < 0) areaStartRow = 0;

		const int PER_SWAP_SHUFFLE_COUNT = 2;
		// Upper bound on rounds, twice the cell count: 128 for an 8x8 grid.
		int shuffleCount = gridWidth * gridHeight * PER_SWAP_SHUFFLE_COUNT;
		int swapCount = 0;

		// Pairs already swapped in this shuffle, in both orders, so no pair is swapped twice.
		HashSet<string> swappedSet = new HashSet<string>();

		if (showStamp)
		{
			List<PZGameGridCell> targetCells = new List<PZGameGridCell>();
			for (int i = 0; i < areaWidth; i++)
			{
				for (int j = 0; j < areaHeight; j++)
				{
					targetCells.Add(GetGridCell(areaStartColumn + i, areaStartRow + j));
				}
			}
			yield return StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(targetCells, true, false, true));
		}
		else
		{ // get rid of dup tile display if one exists already.
			ConsumablesUseController consumablesUseController = Singleton<UIManager>.Instance.TryGetScreen<ConsumablesUseController>();
			if (consumablesUseController != null) consumablesUseController.DestroyDupTile();
		}

		// Low-end devices swap instantly instead of animating.
		bool instant = KFFLODManager.IsLowEndDevice();
		bool earlyTermination = false;

		for (int shuffleIdx = 0; shuffleIdx < shuffleCount && swapCount < gridWidth * gridHeight; shuffleIdx++)
		{
			if (swapCount > 0 && earlyTermination != false)
			{
				break;
			}

			PZGameGridCell gc1 = null;
			PZGameGridCell gc2 = null;
			GemMatch found = null;

			List<PZGameGridCell> gridcells = new List<PZGameGridCell>();

			for (int i = 0; i < areaWidth; i++)
			{
				for (int j = 0; j < areaHeight; j++)
				{
					gridcells.Add(GetGridCell(areaStartColumn + i, areaStartRow + j));
				}
			}

			// Every cell in the area is drawn once per round, in random order, until the list is
			// empty; once a pair is found the remaining cells are drawn without trying neighbours.
			while (gridcells.Count > 0)
			{
				int gcIndex = LORNETIARandom.GetRandomIndex(gridcells.Count);
				var gridcell = gridcells[gcIndex];
				gridcells.RemoveAt(gcIndex);
				int row = gridcell.gridRow;
				int col = gridcell.gridColumn;

				for (int step = 0; step < 4 && found == null; step++)
				{
					if (LORNETIACoroutineManager.Instance.ShouldYield())
					{
						yield return null;
					}

					gc1 = GetGridCell(col, row);
					switch(step)
					{
					case 0:
						gc2 = (col+1 < (areaStartColumn+areaWidth)) ? GetGridCell(col+1, row) : null;
						break;
					case 1:
						gc2 = (col-1 >= (areaStartColumn)) ? GetGridCell(col-1, row) : null;
						break;
					case 2:
						gc2 = (row+1 < (areaStartRow+areaHeight)) ? GetGridCell(col, row+1) : null;
						break;
					case 3:
						gc2 = (row-1 >= (areaStartRow)) ? GetGridCell(col, row-1) : null;
						break;
					}

					if (gc1 != null && gc2 != null)
					{
						string id1 = GetSwapID(gc1, gc2);
						string id2 = GetSwapID(gc2, gc1);

						// Pairs used earlier in this shuffle are skipped.
						if (!swappedSet.Contains(id1) && !swappedSet.Contains(id2))
						{
							SwapBlocks(gc1.gridColumn, gc1.gridRow, gc2.gridColumn, gc2.gridRow);

							// The trial swap changes only grid references; with dontCreateMatches
							// a swap that forms a ready-made match is rejected.
							if (!dontCreateMatches || 
							    !AreThereAnyMatches())
							{
								if (ensurePotentialMatch)
								{
									yield return StartCoroutine(AreThereAnyPotentialMatchesCoroutine(false, false, true, null));
								}

								if (!ensurePotentialMatch || areThereAnyPotentialMatchesResult)
								{
									swappedSet.Add(id1);
									swappedSet.Add(id2);
									found = new GemMatch(true);
									found.SwappedGridCells[0] = gc1;
									found.SwappedGridCells[1] = gc2;
								}
							}

							// The trial swap is undone whether or not it was accepted; the
							// accepted pair is swapped for real after the round.
							SwapBlocks(gc1.gridColumn, gc1.gridRow, gc2.gridColumn, gc2.gridRow);
						}
					}
				}
			}

			if (found != null)
			{
				swapCount++;
				SwapBlocks(found.SwappedGridCells[0], found.SwappedGridCells[1], instant);
			}
			else
			{
				// No valid swap in the first round means the area has none; the board is rebuilt
				// instead, and its callback is handed to the rebuild so it is not called twice.
				if (shuffleIdx == 0)
				{
					yield return StartCoroutine(ReshuffleCoroutine(true, doneCallback));
					doneCallback = null;
				}
				shuffleIdx = shuffleCount;
			}
		}
		
		// Waits for the animated swaps before reporting completion.
		if (swapCount > 0)
		{
			while (!IsDoneMovingBlocks())
			{
				yield return null;
			}
		}

		if (doneCallback != null) doneCallback();
	}

	public void Reshuffle(bool makeSureThereAreNoMatches = true, System.Action doneCallback = null)
	{
		PZGame.Instance.StartCoroutine(ReshuffleCoroutine(makeSureThereAreNoMatches, doneCallback));
	}

	/// <summary>
	/// Rebuilds the board: every block in an active cell is unlinked, sent one screen height down
	/// and destroyed on arrival, then a fresh fill runs as a coroutine. The respawn queue is
	/// swapped for an empty one during the fill so the fill cannot consume it;
	/// FillBoardForReshuffleDoneCallback restores it and then calls doneCallback.
	/// </summary>
	private IEnumerator ReshuffleCoroutine(bool makeSureThereAreNoMatches, System.Action doneCallback)
	{
		reshuffleDoneCallback = doneCallback;
		// The saved queue is the live list object, so the fill's SpawnBlock calls only see the new
		// empty list.
		saveBlockRespawnQueue = blockRespawnQueue;
		blockRespawnQueue = new List<BlockRespawnInfo>();
		
		// get all the blocks and set them off-camera to fall on this fill board cycle.
		var blocksCopy = new List<PZGameBlock>(blocks);
		// Works on a copy because the destination callback removes blocks from the tracked list.
		foreach (PZGameBlock block in blocksCopy)
		{
			if (block != null && 
			    block.gridCell != null &&
			    block.gridCell.gameObject.activeInHierarchy)
			{
				block.destinationReachedCallback = BlockReachedDestination;
				block.FallTo(block.transform.position - new Vector3(0, GetScreenHeightInWorldUnits(), 0));
				block.MoveToGridCell(null);
				block.Done = true;
			}
		}
		
		CountFillableGridCells();
		yield return StartCoroutine(FillBoardCoroutine(makeSureThereAreNoMatches, true, FillBoardForReshuffleDoneCallback));
	}

	/// <summary>
	/// Replaces every block with a fixed pattern of three gem types, Loot, NormalTexture and
	/// Rainbow, walking each column from the bottom.
	/// </summary>
	public void MakeNoPotentialMatches()
	{
		for (int j = 0; j < gridWidth; j++)
		{
			for (int i = gridHeight - 1; i >= 0; i--)
			{
				PZGameGridCell gridCell = GetGridCell(j, i);

				if (gridCell != null && gridCell.block != null)
				{
					gridCell.block.DestroyBlock(null, -1, null, PZGameBlock.DestroyType.Ability, true);
				}

				if (gridCell != null && gridCell.block == null)
				{	// make a block for the empty grid cell
					// (column + row % 3) % 3 shifts the pattern one type per row: row 0 gives
					// Loot, NormalTexture, Rainbow, Loot...; row 1 starts with NormalTexture.
					int typeIndex = (j + (i % 3)) % 3;
					GemType gemType = (typeIndex == 0) ? GemType.Loot : ((typeIndex == 1) ? GemType.NormalTexture : GemType.Rainbow);
					SpawnBlock(gridCell.gridColumn, gridCell.gridRow, 
					           transform.position.x + GetBlockX(gridCell.gridColumn), 
					           transform.position.y + GetBlockY(gridCell.gridRow),
					           null, gemType);
					Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gridCell, PZGameBlock.DestroyType.None);
				}
			}
		}
	}

	/// <summary>
	/// Called by FillBoardCoroutine at the end of a reshuffle fill; clearing reshuffleDoneCallback
	/// stops a second call.
	/// </summary>
	private void FillBoardForReshuffleDoneCallback()
	{
		blockRespawnQueue = saveBlockRespawnQueue;

		if (reshuffleDoneCallback != null)
		{
			reshuffleDoneCallback();
			reshuffleDoneCallback = null;
		}
	}

	/// <summary>
	/// Measures the board's renderer bounds with blocks hidden so only the cells count, then
	/// returns an orthographic size that fits the board between the top and bottom UI strips.
	/// Returns 0 when no non-empty bounds have been measured.
	/// </summary>
	public float CalculateCameraOrthoSize()
	{
		PZGameBlock[] prevGemBlocks = gameObject.GetComponentsInChildren<PZGameBlock>();
		foreach (var gemBlock in prevGemBlocks) 
		{
			gemBlock.gameObject.SetActive(false);
		}

		CalcBoardBounds();
		foreach (var gemBlock in prevGemBlocks) 
		{
			gemBlock.gameObject.SetActive(true);
		}
		
		if (boardBounds.size.x > 0 && boardBounds.size.y > 0)
		{
			float gui_scale = PZGame.GUIScale;
            float screen_width = Screen.width;
            float viewport_height = Screen.height - ( ( TOP_UI_HEIGHT + BOTTOM_UI_HEIGHT ) * gui_scale );
			float viewport_ratio = screen_width / viewport_height;
            float screen_ratio = Screen.width * 1.0f / Screen.height;
            float board_ratio = boardBounds.size.x / boardBounds.size.y;

			float size;

			// Height-limited when the viewport is relatively wider than the board: half the board
			// height is divided by the fraction of screen height left for it. Example: 1920x1080
			// screen, GUI scale 1, board extents 4: (1080 - 326) / 1080 = 0.698, so size 4 / 0.698
			// = 5.73.
			if (viewport_ratio >= board_ratio)
			{
				size = boardBounds.extents.y;
				float screenHeight = Screen.height;

                float viewport_ratioF = ( ( screenHeight - ( ( TOP_UI_HEIGHT + BOTTOM_UI_HEIGHT ) * gui_scale ) ) / screenHeight );

				if (viewport_ratioF > 0)
					size /= viewport_ratioF;
			}
			else
			{
				// Width-limited: half the board width divided by the screen aspect gives the half
				// height. Example: 1080x1920 screen and board extents 4: 4 / 0.5625 = 7.11.
				size = boardBounds.extents.x / screen_ratio;
			}

			return size;
		}

		return 0;
	}

	/// <summary>
	/// Keeps the previous bounds when the measured bounds are empty on either axis.
	/// </summary>
	private void CalcBoardBounds()
	{
		Bounds rendererBounds = PZGame.GetRendererBoundsRecursive(transform);
		if (rendererBounds.size.x > 0 && rendererBounds.size.y > 0)
		{
			boardBounds = rendererBounds;
		}
	}

	public void OnCameraSetupDone()
	{
	}

	public void OnDestroyBlock(PZGameBlock block)
	{
		if (block != null)
		{
			RemoveBlock(block);
		}
	}

	public List<GemMatch> FindMatches()
	{
		List<GemMatch> list = new List<GemMatch>();
		FillListWithMatches(list, 3);
		return list;
	}
	
	public List<List<GemMatch>> GetPossibleMatchList()
	{
		return possibleMatchList;
	}
	
	/// <summary>
	/// Replaces the list object itself; later searches append to and sort the list passed in.
	/// </summary>
	public void SetPossibleMatchList(List<List<GemMatch>> list)
	{
		possibleMatchList = list;
	}
	
	public void ShowHintNow()
	{
		hintStartTime = Time.time - HINT_INTERVAL;
	}

	/// <summary>
	/// Normally restarts the full HINT_INTERVAL wait; with showLongestChain or during a tutorial
	/// quest the timer is set back so the hint shows after 0.2 seconds.
	/// </summary>
	public void ResetHintDelay()
	{
		hintStartTime = (showLongestChain || WPGame.IsInTutorialQuest()) ? Time.time - HINT_INTERVAL + 0.2f : Time.time;
	}

	public void SwapRandomGems(int count, GemType toGemType, ScriptTriggerType triggerType, GemType fromGemType = GemType.None)
	{
		StartCoroutine(SwapRandomGemsCoroutine(count, toGemType, triggerType, fromGemType));
	}

	/// <summary>
	/// Recolours up to count random blocks that are not already toGemType, not being destroyed and,
	/// when fromGemType is set, of that type, after a stamp effect and with ABILITY_DELAY between
	/// each. Picks go through PickRandomGridCellIndex so queued forced picks are honoured.
	/// </summary>
	private IEnumerator SwapRandomGemsCoroutine(int count, GemType toGemType, ScriptTriggerType triggerType, GemType fromGemType)
	{
		bool changedState = BeginUsingAbility(triggerType);

		List<PZGameGridCell> gridcells = new List<PZGameGridCell>();
		for (int i = 0; i < gridHeight; i++)
		{
			for (int j = 0; j < gridWidth; j++)
			{
				PZGameGridCell gc = GetGridCell(j, i);
				if (gc != null && gc.block != null && gc.block.gemType != toGemType && !gc.block.isBeingDestroyed)
				{
					if (fromGemType == GemType.None || gc.block.gemType == fromGemType)
						gridcells.Add(gc);
				}
			}
		}

		var targetCells = new List<PZGameGridCell>();
		while (count > 0 && gridcells.Count > 0)
		{
			int idx = PickRandomGridCellIndex(gridcells);
			var rgc = gridcells[idx];
			gridcells.RemoveAt(idx);
			targetCells.Add(rgc);
			count--;
		}

		yield return StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(targetCells, false));

		foreach (var gc in targetCells)
		{
			gc.block.ChangeGemType(toGemType);
			Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
			DestroyStampsOnBoard(gc.block);
			yield return new WaitForSeconds(ABILITY_DELAY);
		}
		
		yield return StartCoroutine(EndUsingAbility(changedState));
	}
	
	public void DestroyRandomGems(int ownerPlayerIndex, int count, ScriptTriggerType triggerType, GemType gemType = GemType.None)
	{
		StartCoroutine(DestroyRandomGemsCoroutine(ownerPlayerIndex, count, triggerType, gemType));
	}

	/// <summary>
	/// Destroys up to count random blocks as one ability match. Every destroyed block joins one
	/// GemMatch registered in WPGame's match list, and each also gets a one-cell GemMatch for its
	/// own effect.
	/// </summary>
	private IEnumerator DestroyRandomGemsCoroutine(int ownerPlayerIndex, int count, ScriptTriggerType triggerType, GemType gemType = GemType.None)
	{
		bool changedState = BeginUsingAbility(ScriptTriggerType.None);

		List<PZGameGridCell> gridcells = new List<PZGameGridCell>();

		// first find an appropriate set of gems that have no modifiers
		for (int pass = 0; pass < 2; pass++)
		{
			for (int i = 0; i < gridHeight; i++)
			{
				for (int j = 0; j < gridWidth; j++)
				{
					PZGameGridCell gc = GetGridCell(j, i);
					if (gc != null && gc.block != null &&
					    (gemType == GemType.None || gc.block.gemType == gemType) && 
					    !gc.block.isBeingDestroyed &&
					    (pass > 0 || gc.block.GetGemModifierForOwner(ownerPlayerIndex) == GemModifier.None))
					{
						if (!gridcells.Contains(gc))
						{	// this grid cell is eligible
							gridcells.Add(gc);
						}
					}
				}
			}

			// The first pass takes only blocks with no modifier for the owner; the second pass,
			// which also admits modified blocks, runs only when the first found fewer than count.
			if (gridcells.Count >= count)
			{
				break;
			}
		}
		
		GemMatch match = null;
		var targetCells = new List<PZGameGridCell>();
		while (count > 0 && gridcells.Count > 0)
		{
			int idx = PickRandomGridCellIndex(gridcells);
			var rgc = gridcells[idx];
			gridcells.RemoveAt(idx);
			targetCells.Add(rgc);
			count--;
		}

		yield return StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(targetCells, false));
		
		foreach (var gc in targetCells)
		{
			// Re-checked after the stamp effect, since a target may have been emptied or started
			// its own destruction while it played.
			if (gc.block == null || gc.block.isBeingDestroyed)
			{
				continue;
			}

			// The shared match is created lazily, so no empty match is registered when every
			// target is skipped.
			if (match == null)
			{
				match = new GemMatch(false);
				WPGame.Instance.MatchList.Add(match);
			}
			match.Add(gc);
			
			PZGame.Instance.DestroyBlock(gc.block, match, null, PZGameBlock.DestroyType.Ability);
			
			GemMatch info = new GemMatch(false);
			info.Add(gc);
			
			Singleton<BattleHudController>.Instance.TriggerMatchEffect(info, false, PZGameBlock.DestroyType.Ability);
			
			yield return new WaitForSeconds(ABILITY_DELAY);
		}
		
		yield return StartCoroutine(EndUsingAbility(changedState));
	}

	public void SwapGemColor(GemType gemType1, GemType gemType2, ScriptTriggerType triggerType)
	{
		StartCoroutine(SwapGemColorCoroutine(gemType1, gemType2, triggerType));
	}
	
	/// <summary>
	/// Recolours every block of gemType1 (any block when gemType1 is None) to gemType2 at once in
	/// random order, then plays the stamp and per-cell effects in that same order.
	/// </summary>
	private IEnumerator SwapGemColorCoroutine(GemType gemType1, GemType gemType2, ScriptTriggerType triggerType)
	{
		bool changedState = BeginUsingAbility(ScriptTriggerType.None);

		List<PZGameGridCell> gridcells = new List<PZGameGridCell>();
		for (int i = 0; i < gridHeight; i++)
		{
			for (int j = 0; j < gridWidth; j++)
			{
				PZGameGridCell gc = GetGridCell(j, i);
				if (gc != null && gc.block != null && (gemType1 == GemType.None || gc.block.gemType == gemType1) && !gc.block.isBeingDestroyed)
				{
					gridcells.Add(gc);
				}
			}
		}

		var targetCells = new List<PZGameGridCell>();
		while (gridcells.Count > 0)
		{
			int idx = PickRandomGridCellIndex(gridcells);
			var rgc = gridcells[idx];
			rgc.block.ChangeGemType(gemType2);
			gridcells.RemoveAt(idx);
			targetCells.Add(rgc);
		}

		yield return StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(targetCells, false));

		foreach (var gc in targetCells)
		{
			Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
			yield return new WaitForSeconds(ABILITY_DELAY);
		}
		
		yield return StartCoroutine(EndUsingAbility(changedState));
	}

	public void DestroyStampsOnBoard(PZGameBlock block)
	{
		Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(block);
	}

	public void DestroyGemsInRows(int[] rows)
	{
		StartCoroutine(DestroyGemsInRowsCoroutine(rows));
	}
	
	/// <summary>
	/// Destroys all blocks in the listed rows as one ability match; out-of-range rows give no
	/// cells.
	/// </summary>
	private IEnumerator DestroyGemsInRowsCoroutine(int[] rows)
	{
		bool changedState = BeginUsingAbility(ScriptTriggerType.None);

		GemMatch match = null;

		var targetCells = new List<PZGameGridCell>();
		// Targets are gathered column by column across the listed rows, which sets the order of
		// the staggered destruction.
		for (int j = 0; j < gridWidth; j++)
		{
			foreach (var rowIdx in rows)
			{
				PZGameGridCell gc = GetGridCell(j, rowIdx);
				if (gc != null && gc.block != null)
				{
					targetCells.Add(gc);
				}
			}
		}
		
		yield return StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(targetCells, false));
		
		foreach (var gc in targetCells)
		{
			if (gc.block == null || gc.block.isBeingDestroyed)
			{
				continue;
			}
			
			if (match == null)
			{
				match = new GemMatch(false);
				WPGame.Instance.MatchList.Add(match);
			}
			match.Add(gc);
			
			PZGame.Instance.DestroyBlock(gc.block, match, null, PZGameBlock.DestroyType.Ability);
			
			GemMatch info = new GemMatch(false);
			info.Add(gc);
			
			Singleton<BattleHudController>.Instance.TriggerMatchEffect(info, false, PZGameBlock.DestroyType.Ability);
			
			yield return new WaitForSeconds(ABILITY_DELAY);
		}
		yield return StartCoroutine(EndUsingAbility(changedState));
	}

	public void DestroyGemsInColumns(int[] cols)
	{
		StartCoroutine(DestroyGemsInColumnsCoroutine(cols));
	}
	
	/// <summary>
	/// Destroys all blocks in the listed columns as one ability match, gathered row by row so the
	/// destruction sweeps downward.
	/// </summary>
	private IEnumerator DestroyGemsInColumnsCoroutine(int[] cols)
	{
		bool changedState = BeginUsingAbility(ScriptTriggerType.None);
		
		GemMatch match = null;
		
		var targetCells = new List<PZGameGridCell>();
		for (int j = 0; j < gridHeight; j++)
		{
			foreach (var colIdx in cols)
			{
				PZGameGridCell gc = GetGridCell(colIdx, j);
				if (gc != null && gc.block != null)
				{
					targetCells.Add(gc);
				}
			}
		}
		
		yield return StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(targetCells, false));

		foreach (var gc in targetCells)
		{
			if (gc.block == null || gc.block.isBeingDestroyed)
			{
				continue;
			}
			
			if (match == null)
			{
				match = new GemMatch(false);
				WPGame.Instance.MatchList.Add(match);
			}
			match.Add(gc);
			
			PZGame.Instance.DestroyBlock(gc.block, match, null, PZGameBlock.DestroyType.Ability);
			
			GemMatch info = new GemMatch(false);
			info.Add(gc);
			
			Singleton<BattleHudController>.Instance.TriggerMatchEffect(info, false, PZGameBlock.DestroyType.Ability);

			yield return new WaitForSeconds(ABILITY_DELAY);
		}
		
		yield return StartCoroutine(EndUsingAbility(changedState));
	}

	public void ModifyRandomGems(int ownerPlayerIndex, int count, GemModifier gemModifier, 
	                             object param1, object param2, AbilityState abilityState, 
	                             bool passiveAbility = false,
	                             GemType replacedGemType = GemType.None, GemType newGemType = GemType.None,
								  bool shouldChangeGameState = true,
								  System.Action doneCallback = null)
	{
		StartCoroutine(ModifyRandomGemsCoroutine(ownerPlayerIndex, count, gemModifier, param1, param2, abilityState, GemModifier.None, passiveAbility, replacedGemType, newGemType, shouldChangeGameState, doneCallback));
	}

	// The version that replaces GemModifiers.
	public void ModifyRandomGems(int ownerPlayerIndex, int count, GemModifier gemModifier, 
	                             object param1, object param2, AbilityState abilityState, GemModifier replacedGemModifier, 
	                             bool passiveAbility = false,
                               bool shouldChangeGameState = true,
	                             System.Action doneCallback = null)
	{
		StartCoroutine(ModifyRandomGemsCoroutine(ownerPlayerIndex, count, gemModifier, param1, param2, abilityState, replacedGemModifier, passiveAbility, GemType.None, GemType.None, shouldChangeGameState, doneCallback));
	}
	
	/// <summary>
	/// Recolours through dontModify, so no modifier is set and the modifier checks are bypassed.
	/// </summary>
	public void SwapColorsRandomGems(int ownerPlayerIndex, int count, GemType replacedGemType, GemType newGemType, bool shouldChangeGameState = true, System.Action doneCallback = null)
	{
		StartCoroutine(ModifyRandomGemsCoroutine(ownerPlayerIndex, count, GemModifier.None, null, null, null, GemModifier.None, false, replacedGemType, newGemType, shouldChangeGameState, doneCallback, true));
	}
	
	/// <summary>
	/// Picks up to count eligible blocks at random, recolours them to newGemType when set, and
	/// either sets gemModifier on them or, with dontModify, only plays an effect. Eligible blocks
	/// are not being destroyed, can receive the modifier, and match replacedGemType and
	/// replacedGemModifier when those are set. Passive abilities skip the per-cell delays and the
	/// final drop.
	/// </summary>
	private IEnumerator ModifyRandomGemsCoroutine(int ownerPlayerIndex, int count, GemModifier gemModifier, 
	                                              object param1, object param2, AbilityState abilityState, 
	                                              GemModifier replacedGemModifier, bool passiveAbility,
	                                              GemType replacedGemType, GemType newGemType,
	                                              bool shouldChangeGameState,
	                                              System.Action doneCallback, bool dontModify = false)
	{
		bool changedState = BeginUsingAbility(shouldChangeGameState);
		
		List<PZGameGridCell> gridcells = new List<PZGameGridCell>();
		// first find an appropriate set of gems that have no modifiers
		for (int pass = 0; pass < 2; pass++)
		{
			for (int i = 0; i < gridHeight; i++)
			{
				for (int j = 0; j < gridWidth; j++)
				{
					PZGameGridCell gc = GetGridCell(j, i);
					// The first pass also requires no modifier for the owner and a type other than
					// newGemType; the second pass drops both conditions and runs only if the first
					// found fewer than count.
					if (gc != null && gc.block != null && 
					    (pass > 0 ||
					 	 dontModify ||
					     gc.block.GetGemModifierForOwner(ownerPlayerIndex) == 
					     GemModifier.None))
					{
						if (dontModify || gc.block.CanReceiveGemModifier(gemModifier))
						{
							if (!gc.block.isBeingDestroyed)
							{
								if ((replacedGemType == GemType.None || gc.block.gemType == replacedGemType) &&
								    (dontModify ||
								    	replacedGemModifier == GemModifier.None || gc.block.gemModifier == replacedGemModifier))
								{
									if (newGemType == GemType.None || gc.block.gemType != newGemType || pass > 0)
									{
										if (!gridcells.Contains(gc))
										{	// this grid cell is eligible
											gridcells.Add(gc);
										}
									}
								}
							}
						}
					}
				}
			}
			
			if (gridcells.Count >= count)
			{	// Only do the second pass if we need to because there were not enough gems
				// with no modifiers.  On the second pass we will remove the modifiers from
				// the gems found.
				break;
			}
		}
		
		var targetCells = new List<PZGameGridCell>();
		while (count > 0 && gridcells.Count > 0)
		{
			int idx = PickRandomGridCellIndex(gridcells);
			targetCells.Add(gridcells[idx]);
			gridcells.RemoveAt(idx);
			count--;
		}

		// The stamp effect plays only for modifiers visible to this owner.
		if (GemModifierDataManager.IsGemModifierVisible(gemModifier, ownerPlayerIndex))
		{
			yield return StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(targetCells, false));
		}
		
		for (int i = 0; i < targetCells.Count; i++)
		{
			var gc = targetCells[i];
			if (newGemType != GemType.None && gc.block != null)
			{
				gc.block.ChangeGemType(newGemType);
			}
			if (dontModify)
			{
				if(GemModifierDataManager.IsGemModifierVisible(gemModifier, ownerPlayerIndex))
				{
					Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
				}
			}
			else
			{
				SetGemModifier(ownerPlayerIndex, gc, gemModifier, param1, param2, abilityState);
			}
			DestroyStampsOnBoard(gc.block);
	
			if (!passiveAbility)
				yield return new WaitForSeconds(ABILITY_DELAY);
		}
		
		// Ends the ability without waiting for destruction: a changed state ends with a drop
		// unless passive, otherwise the destroy-block count raised by BeginUsingAbility is
		// lowered.
		if (changedState)
		{
			if (!passiveAbility)
				PZGame.Instance.DropBlocks();
		}
		else
		{
			PZGame.Instance.DecrementDestroyBlockCount();
		}
		
		if (doneCallback != null)
			doneCallback();
	}

	/// <summary>
	/// Returns false for an empty cell or when the block refuses the modifier; the effect plays
	/// only when the modifier is visible to the owner.
	/// </summary>
	public bool SetGemModifier(int ownerPlayerIndex, PZGameGridCell gc, GemModifier gemModifier, object param1, object param2, AbilityState abilityState)
	{
		if (gc != null && 
		    gc.block != null && 
		    gc.block.SetGemModifier(gemModifier, param1, param2, abilityState, ownerPlayerIndex))
		{
			if (GemModifierDataManager.IsGemModifierVisible(gemModifier, ownerPlayerIndex))
			{
				Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.None);
			}
			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns whether any RandomColor blocks exist; when true the recolouring runs in a coroutine
	/// and finishes after this returns.
	/// </summary>
	public bool ProcessRandomColorGems()
	{
		List<PZGameGridCell> list = new List<PZGameGridCell>();
		for (int j = 0; j < gridWidth; j++)
		{
			for (int i = 0; i < gridHeight; i++)
			{
				PZGameGridCell gc = GetGridCell(j, i);
				if (gc != null && gc.block != null && gc.block.GetGemModifier() == GemModifier.RandomColor)
					list.Add(gc);
			}
		}
		if (list.Count > 0)
		{
			StartCoroutine(ProcessRandomColorGemsCoroutine(list));
			return true;
		}
		return false;
	}

	private IEnumerator ProcessRandomColorGemsCoroutine(List<PZGameGridCell> list)
	{
		bool changedState = BeginUsingAbility(ScriptTriggerType.None);
		
		foreach (var gc in list)
		{
			// Re-checked per block, and the effect and pause follow only when
			// ChangeToRandomGemType reports a change.
			if (gc != null && gc.block != null && gc.block.GetGemModifier() == GemModifier.RandomColor && gc.block.ChangeToRandomGemType())
			{
				Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.None);
				yield return new WaitForSeconds(RANDOM_COLOR_GEM_DELAY);
			}
		}
		
		yield return StartCoroutine(EndUsingAbility(changedState));
	}
	
	/// <summary>
	/// First expired Countdown block (counter at or below 0) in row-major order, or null.
	/// </summary>
	public PZGameGridCell GetNextCountdownGem()
	{
		for (int i = 0; i < gridHeight; i++)
		{
			for (int j = 0; j < gridWidth; j++)
			{
				PZGameGridCell gc = GetGridCell(j, i);
				if (gc != null && gc.block != null && 
				    gc.block.gemModifier == GemModifier.Countdown &&
				    gc.block.Counter <= 0)
				{
					return gc;
				}
			}
		}
		
		return null;
	}

	/// <summary>
	/// Collects every expired Countdown block and processes them in one coroutine; returns false
	/// when there are none.
	/// </summary>
	public bool ProcessNextCountdownGem(GameState nextGameState)
	{
		List<PZGameGridCell> list = new List<PZGameGridCell>();
		for (int i = 0; i < gridHeight; i++)
		{
			for (int j = 0; j < gridWidth; j++)
			{
				PZGameGridCell gc = GetGridCell(j, i);
				if (gc != null && gc.block != null && 
				    gc.block.gemModifier == GemModifier.Countdown &&
				    gc.block.Counter <= 0)
				{
					list.Add(gc);
				}
			}
		}
		
		if (list.Count > 0)
		{
			StartCoroutine(ProcessCountdownGemCoroutine(nextGameState, list));
			return true;
		}
		return false;
	}

	/// <summary>
	/// For each expired block, clears the modifier, resets the counter to 1, plays the effect and
	/// runs the stored behaviour's trigger script with the Countdown trigger. EndUsingAbility is
	/// told to drop blocks even when the state did not change.
	/// </summary>
	private IEnumerator ProcessCountdownGemCoroutine(GameState nextGameState, List<PZGameGridCell> list)
	{
		bool changedState = BeginUsingAbility(ScriptTriggerType.None);

		foreach (var gc in list)
		{
			if (gc != null && gc.block != null && 
			    gc.block.gemModifier == GemModifier.Countdown &&
			    gc.block.Counter <= 0)
			{
				// Behaviour name and ability state are read before the modifier is cleared with
				// null parameters.
				string behavior = gc.block.gemModifierParam2 as string;
				AbilityState abilityState = gc.block.gemModifierAbilityState;
				gc.block.SetGemModifier(GemModifier.None, null, null, null);
				gc.block.Counter = 1;
				Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.None);
				
				if (abilityState != null && !string.IsNullOrEmpty(behavior))
				{
					TriggerScriptData triggerScript = TriggerScriptLookup.GetTriggerScript(behavior, abilityState);
					if (triggerScript != null)
					{
						abilityState.CallScriptFunction(ScriptTriggerType.Countdown, triggerScript);
					}
				}
			}
		}
		// forceDropBlocks makes the drop happen after destruction finishes even when
		// BeginUsingAbility only raised the destroy-block count.
		yield return StartCoroutine(EndUsingAbility(changedState, true));
	}

	/// <summary>
	/// Counts each counting-down Submission block down by one per call; at counter 1 the modifier
	/// is removed instead. Example: counter 3 reaches 1 after two calls and is removed on the
	/// third.
	/// </summary>
	public void ProcessCountdownSubmissionGems()
	{
		for (int i = 0; i < gridHeight; i++)
		{
			for (int j = 0; j < gridWidth; j++)
			{
				PZGameGridCell gc = GetGridCell(j, i);
				if (gc != null && gc.block != null && 
				    gc.block.gemModifier == GemModifier.Submission &&
				    gc.block.gemModifierParam2.GetType() == typeof(bool) &&
				    (bool)gc.block.gemModifierParam2)
				{	// submission modifier where param2 == true means we are counting down instead of waiting for a match
					if (gc.block.Counter > 1)
					{
						gc.block.Counter--;
					}
					else
					{
						gc.block.RemoveSubmissionMod(WPGame.Instance.CurrentPlayer);
						Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.None);
					}
				}
			}
		}
	}
	

	public void ModifyGemsInRow(int ownerPlayerIndex, int row, GemModifier modifier, object modifierParam1, object modifierParam2, AbilityState abilityState)
	{
		StartCoroutine(ModifyGemsInRowsCoroutine(ownerPlayerIndex, row, 1, modifier, modifierParam1, modifierParam2, abilityState));
	}

	public void ModifyGemsInRows(int ownerPlayerIndex, int startingRow, int rowCount, GemModifier modifier, object modifierParam1, object modifierParam2, AbilityState abilityState)
	{
		StartCoroutine(ModifyGemsInRowsCoroutine(ownerPlayerIndex, startingRow, rowCount, modifier, modifierParam1, modifierParam2, abilityState));
	}
	
	/// <summary>
	/// Targets blocks in rows startingRow to startingRow+rowCount-1 that have no modifier for the
	/// owner, or, for Multiplier, belong to another player or have a counter below modifierParam1,
	/// or, for Countdown, belong to another player or have a counter above it. modifierParam1 must
	/// hold a boxed int for those two modifiers.
	/// </summary>
	private IEnumerator ModifyGemsInRowsCoroutine(int ownerPlayerIndex, int startingRow, int rowCount, GemModifier modifier, object modifierParam1, object modifierParam2, AbilityState abilityState)
	{
		bool changedState = BeginUsingAbility(ScriptTriggerType.None);
		
		var targetCells = new List<PZGameGridCell>();
		for (int j = 0; j < gridWidth; j++)
		{
			for (int rowIndex = startingRow; rowIndex < startingRow + rowCount; rowIndex++)
			{
				PZGameGridCell gc = GetGridCell(j, rowIndex);
				// Cells are gathered column by column, which sets the order of the staggered
				// application.
				if (gc != null && gc.block != null && 
				    (gc.block.GetGemModifierForOwner(ownerPlayerIndex) == GemModifier.None || 
				     (modifier == GemModifier.Multiplier &&
				      (gc.block.ownerPlayerIndex != ownerPlayerIndex ||
				       gc.block.Counter < (int)modifierParam1)) ||
				     (modifier == GemModifier.Countdown &&
				      (gc.block.ownerPlayerIndex != ownerPlayerIndex ||
				       gc.block.Counter > (int)modifierParam1))))
				{
					if (gc.block.CanReceiveGemModifier(modifier))
					{
						targetCells.Add(gc);
					}
				}
			}
		}
		
		if (GemModifierDataManager.IsGemModifierVisible(modifier, ownerPlayerIndex))
		{
			yield return StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(targetCells, false));
		}
		
		foreach (var gc in targetCells)
		{
			DestroyStampsOnBoard(gc.block);
			SetGemModifier(ownerPlayerIndex, gc, modifier, modifierParam1, modifierParam2, abilityState);
			yield return new WaitForSeconds(ABILITY_DELAY);
		}
		yield return StartCoroutine(EndUsingAbility(changedState));
	}

	public void ModifyGemsInColumn(int ownerPlayerIndex, int col, GemModifier modifier, object modifierParam1, object modifierParam2, AbilityState abilityState)
	{
		StartCoroutine(ModifyGemsInColumnsCoroutine(ownerPlayerIndex, col, 1, modifier, modifierParam1, modifierParam2, abilityState));
	}

	public void ModifyGemsInColumns(int ownerPlayerIndex, int startingCol, int colCount, GemModifier modifier, object modifierParam1, object modifierParam2, AbilityState abilityState)
	{
		StartCoroutine(ModifyGemsInColumnsCoroutine(ownerPlayerIndex, startingCol, colCount, modifier, modifierParam1, modifierParam2, abilityState));
	}
	
	/// <summary>
	/// Same eligibility as the row version, but modifiers are set immediately row by row with one
	/// pause per row that changed, so the effect sweeps down the columns.
	/// </summary>
	private IEnumerator ModifyGemsInColumnsCoroutine(int ownerPlayerIndex, int startingCol, int colCount, GemModifier modifier, object modifierParam1, object modifierParam2, AbilityState abilityState)
	{
		bool changedState = BeginUsingAbility(ScriptTriggerType.None);
		
		for (int i = 0; i < gridHeight; i++)
		{
			bool set = false;
			for (int j = startingCol; j < startingCol + colCount; j++)
			{
				PZGameGridCell gc = GetGridCell(j, i);
				if (gc != null && gc.block != null && 
				    (gc.block.GetGemModifierForOwner(ownerPlayerIndex) == GemModifier.None || 
				     (modifier == GemModifier.Multiplier &&
				      (gc.block.ownerPlayerIndex != ownerPlayerIndex ||
				       gc.block.Counter < (int)modifierParam1)) ||
				     (modifier == GemModifier.Countdown &&
				      (gc.block.ownerPlayerIndex != ownerPlayerIndex ||
				       gc.block.Counter > (int)modifierParam1))))
				{
					if (gc.block.CanReceiveGemModifier(modifier))
					{
						SetGemModifier(ownerPlayerIndex, gc, modifier, modifierParam1, modifierParam2, abilityState);
						set = true;
					}
				}
			}
			
			if (set)
			{
				yield return new WaitForSeconds(ABILITY_DELAY);
			}
		}
		yield return StartCoroutine(EndUsingAbility(changedState));
	}

	public void ModifyAllGemsOfColor(int ownerPlayerIndex, GemType gemType, GemModifier gemModifier, object param1, object param2, AbilityState abilityState)
	{
		StartCoroutine(ModifyAllGemsOfColorCoroutine(ownerPlayerIndex, gemType, gemModifier, param1, param2, abilityState));
	}
	
	/// <summary>
	/// Sets the modifier on every eligible block of the colour in random order, then ends the
	/// ability directly without waiting for destruction.
	/// </summary>
	private IEnumerator ModifyAllGemsOfColorCoroutine(int ownerPlayerIndex, GemType gemType, GemModifier gemModifier, object param1, object param2, AbilityState abilityState)
	{
		bool changedState = BeginUsingAbility(ScriptTriggerType.None);
		
		List<PZGameGridCell> gridcells = new List<PZGameGridCell>();
		for (int i = 0; i < gridHeight; i++)
		{
			for (int j = 0; j < gridWidth; j++)
			{
				PZGameGridCell gc = GetGridCell(j, i);
				if (gc != null && 
				    gc.block != null &&
				    gc.block.gemType == gemType && 
				    gc.block.CanReceiveGemModifier(gemModifier) &&
				    !gc.block.isBeingDestroyed)
				{
					gridcells.Add(gc);
				}
			}
		}
		
		while (gridcells.Count > 0)
		{
			int idx = PickRandomGridCellIndex(gridcells);
			SetGemModifier(ownerPlayerIndex, gridcells[idx], gemModifier, param1, param2, abilityState);
			gridcells.RemoveAt(idx);
			yield return new WaitForSeconds(ABILITY_DELAY);
		}
		
		if (changedState)
		{
			PZGame.Instance.DropBlocks();
		}
		else
		{
			PZGame.Instance.DecrementDestroyBlockCount();
		}
	}

	public void ModifyAllGemsByModifier(int ownerPlayerIndex, GemModifier fromGemModifier, GemModifier toGemModifier, object param1, object param2, AbilityState abilityState)
	{
		StartCoroutine(ModifyAllGemsByModifierCoroutine(ownerPlayerIndex, fromGemModifier, toGemModifier, param1, param2, abilityState));
	}
	
	/// <summary>
	/// Moves every block from one modifier to another in random order, ending like
	/// ModifyAllGemsOfColorCoroutine.
	/// </summary>
	private IEnumerator ModifyAllGemsByModifierCoroutine(int ownerPlayerIndex, GemModifier fromGemModifier, GemModifier toGemModifier, object param1, object param2, AbilityState abilityState)
	{
		bool changedState = BeginUsingAbility(ScriptTriggerType.None);
		
		List<PZGameGridCell> gridcells = new List<PZGameGridCell>();
		for (int i = 0; i < gridHeight; i++)
		{
			for (int j = 0; j < gridWidth; j++)
			{
				PZGameGridCell gc = GetGridCell(j, i);
				if (gc != null && 
				    gc.block != null &&
				    gc.block.gemModifier == fromGemModifier && 
				    gc.block.CanReceiveGemModifier(toGemModifier) &&
				    !gc.block.isBeingDestroyed)
				{
					gridcells.Add(gc);
				}
			}
		}
		
		while (gridcells.Count > 0)
		{
			int idx = PickRandomGridCellIndex(gridcells);
			SetGemModifier(ownerPlayerIndex, gridcells[idx], toGemModifier, param1, param2, abilityState);
			gridcells.RemoveAt(idx);
			yield return new WaitForSeconds(ABILITY_DELAY);
		}
		
		if (changedState)
		{
			PZGame.Instance.DropBlocks();
		}
		else
		{
			PZGame.Instance.DecrementDestroyBlockCount();
		}
	}

	public void DestroyModifiedGems(int count, GemModifier gemModifier, ScriptTriggerType triggerType)
	{
		StartCoroutine(DestroyModifiedGemsCoroutine(count, gemModifier, triggerType));
	}
	
	/// <summary>
	/// Destroys up to count random blocks carrying gemModifier as one ability match, with one
	/// shared GemMatch and one-cell effect matches as in DestroyRandomGemsCoroutine.
	/// </summary>
	private IEnumerator DestroyModifiedGemsCoroutine(int count, GemModifier gemModifier, ScriptTriggerType triggerType)
	{
		bool changedState = BeginUsingAbility(triggerType);

		List<PZGameGridCell> gridcells = new List<PZGameGridCell>();
		for (int i = 0; i < gridHeight; i++)
		{
			for (int j = 0; j < gridWidth; j++)
			{
				PZGameGridCell gc = GetGridCell(j, i);
				if (gc != null && gc.block != null && gc.block.gemModifier == gemModifier && !gc.block.isBeingDestroyed)
				{
					gridcells.Add(gc);
				}
			}
		}
		
		GemMatch match = null;
		var targetCells = new List<PZGameGridCell>();
		while (count > 0 && gridcells.Count > 0)
		{
			int idx = PickRandomGridCellIndex(gridcells);
			var rgc = gridcells[idx];
			gridcells.RemoveAt(idx);
			targetCells.Add(rgc);
			count--;
		}

		yield return StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(targetCells, false));
		
		foreach (var gc in targetCells)
		{
			if (gc.block == null || gc.block.isBeingDestroyed)
			{
				continue;
			}
			
			if (match == null)
			{
				match = new GemMatch(false);
				WPGame.Instance.MatchList.Add(match);
			}
			match.Add(gc);
			
			PZGame.Instance.DestroyBlock(gc.block, match, null, PZGameBlock.DestroyType.Ability);
			
			GemMatch info = new GemMatch(false);
			info.Add(gc);
			
			Singleton<BattleHudController>.Instance.TriggerMatchEffect(info, false, PZGameBlock.DestroyType.Ability);
			
			yield return new WaitForSeconds(ABILITY_DELAY);
		}
		
		yield return StartCoroutine(EndUsingAbility(changedState));
	}

	public void SwapModifiedGemColor(GemModifier gemModifier, GemType gemType, int count = -1)
	{
		StartCoroutine(SwapModifiedGemColorCoroutine(gemModifier, gemType, count));
	}
	
	/// <summary>
	/// Draws cells at random from a copy of the whole grid until count matching blocks (with
	/// gemModifier, not already gemType, not being destroyed) are found or the grid runs out; the
	/// chosen blocks are then recoloured one by one in a second random order after the stamp
	/// effect.
	/// </summary>
	private IEnumerator SwapModifiedGemColorCoroutine(GemModifier gemModifier, GemType gemType, int count = -1)
	{
		bool changedState = BeginUsingAbility(ScriptTriggerType.None);

		List<PZGameGridCell> gridcells = new List<PZGameGridCell>();
		var allgridcells = new List<PZGameGridCell>(gridCells);

		// count -1 means every cell may be taken.
		if (count < 0) count = allgridcells.Count;
		
		while (count > 0 && allgridcells.Count > 0)
		{
			int idx = LORNETIARandom.GetRandomIndex(allgridcells.Count);
			var gridcell = allgridcells[idx];
			allgridcells.RemoveAt(idx);

			if (gridcell != null && gridcell.block != null && gridcell.block.gemModifier == gemModifier && 
				gridcell.block.gemType != gemType && !gridcell.block.isBeingDestroyed)
			{
				gridcells.Add(gridcell);
				count--;
			}
		}

		yield return StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(gridcells, false));

		while (gridcells.Count > 0)
		{
			int idx = PickRandomGridCellIndex(gridcells);
			var gc = gridcells[idx];
			gc.block.ChangeGemType(gemType);
			DestroyStampsOnBoard(gc.block);
			Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
			gridcells.RemoveAt(idx);
			yield return new WaitForSeconds(ABILITY_DELAY);
		}
		
		if (changedState)
		{
			PZGame.Instance.DropBlocks();
		}
		else
		{
			PZGame.Instance.DecrementDestroyBlockCount();
		}
	}
	
	public void StealRandomGems(int ownerPlayerIndex, int count, GemType gemType, ScriptTriggerType triggerType)
	{
		StartCoroutine(StealRandomGemsCoroutine(ownerPlayerIndex, count, gemType, triggerType));
	}

	public void StealRandomGems(int ownerPlayerIndex, int count, GemModifier gemModifier, ScriptTriggerType triggerType)
	{
		StartCoroutine(StealRandomGemsCoroutine(ownerPlayerIndex, count, gemModifier, triggerType));
	}
	
	/// <summary>
	/// The boxed argument is a GemType or a GemModifier, and its runtime type picks which block
	/// field is compared. Only owned blocks belonging to another player are eligible, and each
	/// taken block's owner becomes ownerPlayerIndex.
	/// </summary>
	private IEnumerator StealRandomGemsCoroutine(int ownerPlayerIndex, int count, object o, ScriptTriggerType triggerType)
	{
		// An argument of any other type matches no block, so nothing is taken.
		bool isGemType = o.GetType() == typeof(GemType);
		bool isGemModifier = o.GetType() == typeof(GemModifier);

		bool changedState = BeginUsingAbility(ScriptTriggerType.None);

		List<PZGameGridCell> gridcells = new List<PZGameGridCell>();
		for (int i = 0; i < gridHeight; i++)
		{
			for (int j = 0; j < gridWidth; j++)
			{
				PZGameGridCell gc = GetGridCell(j, i);
				if (gc != null && gc.block != null && gc.block.HasOwnership() && gc.block.ownerPlayerIndex != ownerPlayerIndex
				    && ((isGemType && gc.block.gemType == (GemType)o) ||
				         (isGemModifier && gc.block.gemModifier == (GemModifier)o)) && !gc.block.isBeingDestroyed)
				{
					gridcells.Add(gc);
				}
			}
		}
		
		while (count > 0 && gridcells.Count > 0)
		{
			int idx = PickRandomGridCellIndex(gridcells);
			gridcells[idx].block.SetGemOwner(ownerPlayerIndex);
			gridcells.RemoveAt(idx);
			count--;
			yield return new WaitForSeconds(ABILITY_DELAY);
		}
		// With a changed state, blocks drop only when the trigger type says the game state should
		// change.
		if (changedState)
		{
			if (AbilityTriggerScript.ShouldChangeGameState(triggerType))
				PZGame.Instance.DropBlocks();
		}
		else
		{
			PZGame.Instance.DecrementDestroyBlockCount();
		}
	}

	public void DestroyRandomArea(int width, int height, ScriptTriggerType triggerType)
	{
		StartCoroutine(DestroyRandomAreaCoroutine(width, height, triggerType));
	}
	
	/// <summary>
	/// Destroys the blocks in a random width by height area that fits the grid, as one ability
	/// match with ABILITY_DELAY spread over the area.
	/// </summary>
	private IEnumerator DestroyRandomAreaCoroutine(int width, int height, ScriptTriggerType triggerType)
	{
		bool changedState = BeginUsingAbility(triggerType);
		
		GemMatch match = null;
		
		var targetCells = new List<PZGameGridCell>();
		
		// Start positions from 0 to gridWidth-width keep the area inside the grid; width 3 on 8
		// columns gives 0 to 5.
		int startCol = LORNETIARandom.GetRandomIndex(gridWidth - width + 1);
		int startRow = LORNETIARandom.GetRandomIndex(gridHeight - height + 1);
		
		int count = width * height;
		
		// A 3x3 area gives 9 cells and 0.1 / 9 ≈ 0.011 seconds between destructions.
		float delay = (count > 0) ? ABILITY_DELAY / count : 0f;

		for (int rowIdx = 0; rowIdx < height; rowIdx++)
		{
			for (int colIdx = 0; colIdx < width; colIdx++)
			{
				PZGameGridCell gc = GetGridCell(startCol + colIdx, startRow + rowIdx);
				if (gc != null && gc.block != null)
				{
					targetCells.Add(gc);
				}
			}
		}
		
		yield return StartCoroutine(Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo(targetCells, false));
		
		foreach (var gc in targetCells)
		{
			if (gc.block == null || gc.block.isBeingDestroyed)
			{
				continue;
			}
			
			if (match == null)
			{
				match = new GemMatch(false);
				WPGame.Instance.MatchList.Add(match);
			}
			match.Add(gc);
			
			PZGame.Instance.DestroyBlock(gc.block, match, null, PZGameBlock.DestroyType.Ability);
			
			GemMatch info = new GemMatch(false);
			info.Add(gc);
			
			Singleton<BattleHudController>.Instance.TriggerMatchEffect(info, false, PZGameBlock.DestroyType.Ability);
			
			yield return new WaitForSeconds(delay);
		}
		
		yield return StartCoroutine(EndUsingAbility(changedState));
	}

	/// <summary>
	/// Adds count to Countdown blocks owned by the current player (Owner), the opposing player
	/// (Opponent) or anyone (Everyone), then ends the ability at once.
	/// </summary>
	public void AddToCountdownGems(GemModifierData.AffectedPlayer affectedPlayer, int count, bool isAbility = false)
	{
		bool changedState = BeginUsingAbility(isAbility);
		int myPlayerIndex = WPGame.Instance.CurrentPlayer.Type.IntValue;
		int opponentPlayerIndex = WPGame.Instance.OpponentPlayer.Type.IntValue;
		for (int i = 0; i < gridHeight; i++)
		{
			for (int j = 0; j < gridWidth; j++)
			{
				PZGameGridCell gc = GetGridCell(j, i);
				if (gc != null && gc.block != null && gc.block.gemModifier == GemModifier.Countdown)
				{
					// Any other affectedPlayer value gives -1, which only matches unowned blocks.
					int ownerPlayerIndex = ((affectedPlayer == GemModifierData.AffectedPlayer.Owner)
					                        ? myPlayerIndex
					                        : ((affectedPlayer == GemModifierData.AffectedPlayer.Opponent)
					   ? opponentPlayerIndex
					   : -1));
					if (affectedPlayer == GemModifierData.AffectedPlayer.Everyone || 
					    ownerPlayerIndex == gc.block.ownerPlayerIndex)
					{
						gc.block.Counter += count;
						// Clamped at 0: a counter of 2 plus -5 becomes 0.
						if (gc.block.Counter < 0) gc.block.Counter = 0;
						Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
					}
				}
			}
		}
		if (changedState)
		{
			PZGame.Instance.DropBlocks();
		}
		else
		{
			PZGame.Instance.DecrementDestroyBlockCount();
		}
	}

	public void SetupBlockSprites()
	{
		foreach (var block in blocks)
		{
			if (block != null)
			{
				block.SetupBlockSprites();
			}
		}
	}

	/// <summary>
	/// Trigger None counts as state-changing; other triggers ask AbilityTriggerScript.
	/// </summary>
	private bool BeginUsingAbility(ScriptTriggerType triggerType = ScriptTriggerType.None)
	{
		return BeginUsingAbility(triggerType == ScriptTriggerType.None || AbilityTriggerScript.ShouldChangeGameState(triggerType));
	}

	/// <summary>
	/// In Play with a state change allowed, the game enters UsingAbility and true is returned;
	/// otherwise the destroy-block count is raised, and the ability must later lower it with
	/// DecrementDestroyBlockCount.
	/// </summary>
	private bool BeginUsingAbility(bool shouldChangeGameState)
	{
		// if the game is in play state, go into the UsingAbility state
		bool changedState = false;
		if (PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.Play && shouldChangeGameState)
		{
			PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.UsingAbility);
			changedState = true;
		}
		else
		{
			PZGame.Instance.IncrementDestroyBlockCount();
		}

		return changedState;
	}
	
	/// <summary>
	/// Balances BeginUsingAbility: a changed state waits for destruction and drops; an unchanged
	/// one lowers the count, and with forceDropBlocks also waits and drops.
	/// </summary>
	private IEnumerator EndUsingAbility(bool changedState, bool forceDropBlocks = false)
	{
		if (changedState || forceDropBlocks)
		{
			if (!changedState)
			{
				PZGame.Instance.DecrementDestroyBlockCount();
			}

			while (!PZGame.Instance.IsDoneDestroyingBlocks())
			{
				yield return null;
			}

			PZGame.Instance.DropBlocks();
		}
		else
		{
			PZGame.Instance.DecrementDestroyBlockCount();
		}
	}

	/// <summary>
	/// Distinct gem types of blocks carrying the Submission modifier, in tracking order.
	/// </summary>
	public List<GemType> GetSubmissionGemTypes()
	{
		List<GemType> list = new List<GemType>();
		foreach (var block in blocks)
		{
			if (block != null && block.gemModifier == GemModifier.Submission && !list.Contains(block.gemType))
			{
				list.Add(block.gemType);
			}
		}
		return list;
	}
	
	/// <summary>
	/// Respawn request keyed by the block's object name, which PZGame.GetBlockPrefab resolves when
	/// SpawnBlock consumes the entry.
	/// </summary>
	private class BlockRespawnInfo
	{
		public string prefabName;
		public Dictionary<string, object> dict = new Dictionary<string, object>();
		public GemType? blockColorOverride;

		public int column = -1;
		public int row = -1;
		
		public BlockRespawnInfo(PZGameBlock block, int respawnInTurns, GemType? c, int col = -1, int r = -1)
		{
			prefabName = block.gameObject.name;
			blockColorOverride = c;
			column = col;
			row = r;
		}
	}

	/// <summary>
	/// Row-major snapshot matching GetGridCellIndex, with null for empty cells; every grid cell
	/// must exist, since each cell's block is read directly.
	/// </summary>
	public SavedBlockInfo[] SaveBlocks()
	{
		SavedBlockInfo[] savedBlocks = new SavedBlockInfo[gridWidth * gridHeight];
		for (int i = 0; i < gridHeight; i++)
		{
			for (int j = 0; j < gridWidth; j++)
			{
				PZGameGridCell gridCell = GetGridCell(j, i);
				PZGameBlock b = gridCell.block;
				savedBlocks[(i * gridWidth) + j] = (b == null) ? null : b.SaveBlock();
			}
		}
		return savedBlocks;
	}
	
	/// <summary>
	/// Puts each saved block back in its cell with its back-link and lets it restore its saved
	/// fields; cells saved empty are cleared. The array must come from SaveBlocks on a grid of the
	/// same size.
	/// </summary>
	public void RestoreBlocks(SavedBlockInfo[] savedBlocks)
	{
		for (int i = 0; i < gridHeight; i++)
		{
			for (int j = 0; j < gridWidth; j++)
			{
				PZGameGridCell gridCell = GetGridCell(j, i);
				SavedBlockInfo info = savedBlocks[(i * gridWidth) + j];
				if (info != null)
				{
					PZGameBlock b = info.block;
					gridCell.block = b;
					if (b != null)
					{
						b.gridCell = gridCell;
						gridCell.block.RestoreBlock(info);

					}
				}
				else
				{
					gridCell.block = null;
				}
			}
		}
	}
	
	public void QueueSpawnedGemType(GemType gt)
	{
		gemSpawnQueue.Add(gt);
	}
	
	public void ClearGemSpawnQueue()
	{
		gemSpawnQueue.Clear();
	}

	/// <summary>
	/// Consumes one queued column,row pair when there is one and returns that cell's index if it is
	/// in the list; otherwise, or with no pair queued, a random index is used. A pair is consumed
	/// even when its cell is not in the list.
	/// </summary>
	private int PickRandomGridCellIndex(List<PZGameGridCell> gridcells)
	{
		int idx = -1;
		if (forcePickedGridCells.Count > 0)
		{
			int col = forcePickedGridCells[0];
			forcePickedGridCells.RemoveAt(0);
			int row = forcePickedGridCells[0];
			forcePickedGridCells.RemoveAt(0);
			
			for (int i = 0; i < gridcells.Count; i++)
			{
				var gc = gridcells[i];
				if (gc.gridColumn == col && gc.gridRow == row)
				{
					idx = i;
					break;
				}
			}
		}
		
		if (idx < 0)
		{
			idx = LORNETIARandom.GetRandomIndex(gridcells.Count);
		}
		return idx;
	}

	/// <summary>
	/// Pairs are stored flat, so the list length stays even for PickRandomGridCellIndex.
	/// </summary>
	public void QueueForcePickGridCell(int col, int row)
	{
		forcePickedGridCells.Add(col);
		forcePickedGridCells.Add(row);
	}
	
	public void ClearForcePickedGridCells()
	{
		forcePickedGridCells.Clear();
	}

	public void QueueForcedGemsAfterMove(ForcedGemsAfterMoveInfo info)
	{
		forcedGemsAfterMoveList.Add(info);
	}
	
	public void ClearForcedGemsAfterMoveList()
	{
		forcedGemsAfterMoveList.Clear();
	}

	/// <summary>
	/// With highlight on, tutorial cells are highlighted and all others faded; with it off every
	/// cell is returned to normal.
	/// </summary>
	public void HighlightTutorialGridCells(bool highlight, List<PZGameGridCell> tutorialGridCells = null)
	{
		foreach (PZGameGridCell gc in gridCells)
		{
			if (gc != null)
			{
				var isTutorialCell = (tutorialGridCells != null) ? tutorialGridCells.Contains(gc) : false;
				gc.SetHighlighted(highlight ? isTutorialCell : false);
				gc.SetFaded(highlight ? !isTutorialCell : false);
			}
		}
	}

	/// <summary>
	/// Restricts input to the two cells, stores them as the forced move and shows the chevron;
	/// returns false and changes nothing but the tap flag when either cell is missing.
	/// </summary>
	public bool ForcePlayMove(int col1, int row1, int col2, int row2, bool onlyallowTappingOnFirstGridCell)
	{
		onlyAllowTappingOnFirstGridCell = onlyallowTappingOnFirstGridCell;
		PZGameGridCell gridCell1 = GetGridCell(col1, row1);
		PZGameGridCell gridCell2 = GetGridCell(col2, row2);
		if (gridCell1 != null && gridCell2 != null)
		{
			TutorialController.ColliderRestrictionList.Add(gridCell1.gameObject);
			TutorialController.ColliderRestrictionList.Add(gridCell2.gameObject);

			forcedPlayGridCell1 = gridCell1;
			forcedPlayGridCell2 = gridCell2;
			var list = new List<PZGameGridCell> { gridCell1, gridCell2 };
			Singleton<TutorialController>.Instance.ShowChevron(list, onlyallowTappingOnFirstGridCell);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clears the forced cells so IsForcingMove is false and hints resume, and hides the chevron.
	/// </summary>
	public void CancelForcedMove()
	{
		forcedPlayGridCell1 = null;
		forcedPlayGridCell2 = null;
		Singleton<TutorialController>.Instance.ShowChevron((List<PZGameGridCell>)null, true);
	}

	public bool IsForcingMove()
	{
		return forcedPlayGridCell1 != null;
	}

	public void ForcePin()
	{
		forcePinGemType = PZGame.GetRandomGemType();
	}

	public void ForceBreakPin()
	{
		forceBreakPinGemType = PZGame.GetRandomGemType();
	}

	public void ResetForceBreakPin()
	{
		forceBreakPinGemType = GemType.None;
	}

    /// <summary>
    /// func may be null, in which case the forcing lasts until replaced, since SpawnBlock ends it
    /// only when func returns true.
    /// </summary>
    public void ForceSpawnGemType(GemType gemtype, System.Func<object, bool> func, object param, int playerIndex = -1)
	{
		forceGemType = gemtype;
        forceGemTypeDoneFunc = func;
        forceGemTypeDoneFuncParam = param;
        forceGemTypePlayerIndex = playerIndex;
	}

	public void RandomizeBlocks()
	{
		StartCoroutine(RandomizeBlocksCoroutine());
	}

	/// <summary>
	/// Unlinks every block from its cell, moves each to a randomly drawn free cell with a 0.24
	/// animation, waits for the moves and for PZGame to clear resulting matches, then ends the
	/// ability. There are no more blocks than cells, so a free cell is available for every block.
	/// </summary>
	private IEnumerator RandomizeBlocksCoroutine()
	{
		bool changedState = BeginUsingAbility(ScriptTriggerType.None);

		var grids = new List<PZGameGridCell>();
		var blocklist = new List<PZGameBlock>();
		// blocklist keeps one slot per cell, including nulls for empty cells, which the next loop
		// skips.
		for (int i = 0; i < gridCells.Length; i++)
		{
			var gridCell = gridCells[i];
			if (gridCell != null)
			{
				grids.Add(gridCell);
				blocklist.Add(gridCell.block);
				if (gridCell.block != null)
				{
					gridCell.block.gridCell = null;
					gridCell.block = null;
				}
			}
		}

		foreach (var block in blocklist)
		{
			if (block != null)
			{
				int idx = LORNETIARandom.GetRandomIndex(grids.Count);
				var gc = grids[idx];
				grids.RemoveAt(idx);
				MoveBlockTo(block, gc, 0.24f);
			}
		}

		while (!IsDoneMovingBlocks())
		{
			yield return null;
		}

		// Matches formed by the new layout are destroyed before the ability ends.
		PZGame.Instance.DestroyExistingMatches(false, false);
		while (PZGame.destroyingExistingMatches)
		{
			yield return null;
		}

		if (changedState)
		{
			PZGame.Instance.DropBlocks();
		}
		else
		{
			PZGame.Instance.DecrementDestroyBlockCount();
		}
	}

	/// <summary>
	/// Starts a sweep that flips the board to playerIndex; a call with the current index does
	/// nothing, and any running sweep and individual cell flips are cancelled first.
	/// </summary>
	public void FlipGems(int playerIndex)
	{
		if (currentPlayerIndex != playerIndex)
		{
			currentPlayerIndex = playerIndex;
			CancelFlipGems();
			flippingGemCoroutine = FlipGemsCoroutine(playerIndex);
			if (flippingGemCoroutine != null)
			{
				StartCoroutine(flippingGemCoroutine);
			}
		}
	}

	public void CancelFlipGems()
	{
		if (flippingGemCoroutine != null)
		{
			StopCoroutine(flippingGemCoroutine);
			flippingGemCoroutine = null;
		}

		// cancel each individual gem flip
		foreach (var gc in gridCells)
		{
			if (gc != null)
			{
				gc.CancelFlipGem();
			}
		}
	}

	/// <summary>
	/// Flips one layer per step outward from a corner: for player 0, step i flips cell (i, i), then
	/// row i to its left and column i above it, growing a square from the top-left; other players
	/// mirror this from the top-right. Steps wait 1/30 second except on low-end devices.
	/// </summary>
	private IEnumerator FlipGemsCoroutine(int playerIndex)
	{
		// Looping to the larger dimension covers non-square grids; off-grid coordinates give null
		// cells and are skipped.
		int max = Mathf.Max(gridWidth, gridHeight);

		if (playerIndex == 0)
		{
			for (int i = 0; i < max; i++)
			{
				var gc = GetGridCell(i, i);
				if (gc != null) gc.FlipGem(playerIndex);
				for (int j = i - 1; j >= 0; j--)
				{
					gc = GetGridCell(j, i);
					if (gc != null) gc.FlipGem(playerIndex);
				}
				for (int j = i - 1; j >= 0; j--)
				{
					gc = GetGridCell(i, j);
					if (gc != null) gc.FlipGem(playerIndex);
				}
				if (!KFFLODManager.IsLowEndDevice())
				{
					yield return new WaitForSeconds (1f / 30f);
				}
			}
		}
		else
		{
			for (int i = 0; i < max; i++)
			{
				var gc = GetGridCell(gridWidth - 1 - i, i);
				if (gc != null) gc.FlipGem(playerIndex);
				for (int j = (gridWidth - i); j < gridWidth; j++)
				{
					gc = GetGridCell(j, i);
					if (gc != null) gc.FlipGem(playerIndex);
				}
				for (int j = i - 1; j >= 0; j--)
				{
					gc = GetGridCell(gridWidth - 1 - i, j);
					if (gc != null) gc.FlipGem(playerIndex);
				}
				if (!KFFLODManager.IsLowEndDevice())
				{
					yield return new WaitForSeconds (1f / 30f);
				}
			}
		}

		flippingGemCoroutine = null;
	}

	/// <summary>
	/// True while the sweep runs or any cell is still flipping; every entry of gridCells must be
	/// non-null here.
	/// </summary>
	public bool IsFlippingGems()
	{
		if (flippingGemCoroutine != null)
		{
			return true;
		}

		foreach (var gridcell in gridCells)
		{
			if (gridcell.IsFlippingGem())
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Player 0 gets full scale and any other player 0.75.
	/// </summary>
	public float GetPlayerTurnColorScale(int playerIndex = -1)
	{
		int index = ((playerIndex >= 0) ? playerIndex : currentPlayerIndex);
		return (index == 0) ? 1f : 0.75f;
	}

	/// <summary>
	/// When this swap matches a queued forced move for the current player and turn, in either order
	/// if reversible, that entry's gems go to the front of gemSpawnQueue and the entry is removed;
	/// at most one entry is used per swap.
	/// </summary>
	public void OnSwapBlocks(PZGameGridCell gc1, PZGameGridCell gc2)
	{
		int playerIndex = WPGame.Instance.CurrentPlayer.Type.IntValue;
		int turnIndex = WPGame.Instance.CurrentPlayer.TurnCount;
		for (int i = 0; i < forcedGemsAfterMoveList.Count; i++)
		{
			var info = forcedGemsAfterMoveList[i];
			if (info.teamIndex == playerIndex && info.turnIndex == turnIndex)
			{
				if ((info.row1 == gc1.gridRow && info.col1 == gc1.gridColumn &&
				     info.row2 == gc2.gridRow && info.col2 == gc2.gridColumn)
				    ||
				    (info.reversible && 
				     info.row1 == gc2.gridRow && info.col1 == gc2.gridColumn &&
				     info.row2 == gc1.gridRow && info.col2 == gc1.gridColumn))
				{
					// InsertRange at 0 keeps the entry's gem order and puts it ahead of earlier
					// queued gems.
					gemSpawnQueue.InsertRange(0, info.spawnedGems);
					forcedGemsAfterMoveList.RemoveAt(i);
					break;
				}
			}
		}
	}

	public bool HasGemModifierOnBoard(GemModifier modifier, int playerIndex = -1)
	{
		for (int i = 0; i < gridHeight; i++)
		{
			for (int j = 0; j < gridWidth; j++)
			{
				PZGameGridCell gc = GetGridCell(j, i);
				if (gc != null && gc.block != null && 
				    gc.block.GetGemModifierForOwner(playerIndex) == modifier)
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool HasGemColorOnBoard(GemType gemType)
	{
		for (int i = 0; i < gridHeight; i++)
		{
			for (int j = 0; j < gridWidth; j++)
			{
				PZGameGridCell gc = GetGridCell(j, i);
				if (gc != null && gc.block != null && 
				    gc.block.gemType == gemType)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Adds count to the raw counter of every block whose modifier for playerIndex is mod,
	/// refreshes its sprite and effect, then ends the ability at once.
	/// </summary>
	public void AddToGemCounter(int playerIndex, GemModifier mod, int count, bool isAbility = false)
	{
		bool changedState = BeginUsingAbility(isAbility);
		// Multiplier counters stay at least 2 and others at least 1; a Multiplier of 3 plus -4
		// becomes 2.
		int minCounter = (mod == GemModifier.Multiplier) ? 2 : 1;

		for (int i = 0; i < gridHeight; i++)
		{
			for (int j = 0; j < gridWidth; j++)
			{
				PZGameGridCell gc = GetGridCell(j, i);
				if (gc != null && 
				    gc.block != null && 
				    gc.block.GetGemModifierForOwner(playerIndex) == mod)
				{
					var oldCounter = gc.block.GetRawCounterCount();
					gc.block.Counter = oldCounter + count;
					if (gc.block.Counter < minCounter) gc.block.Counter = minCounter;
					gc.block.SetupSprite();
					Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
				}
			}
		}
		if (changedState)
		{
			PZGame.Instance.DropBlocks();
		}
		else
		{
			PZGame.Instance.DecrementDestroyBlockCount();
		}
	}

	/// <summary>
	/// A forced follow-up: when team teamIndex on turn turnIndex swaps (col1, row1) with (col2,
	/// row2), spawnedGems are queued for the next spawns.
	/// </summary>
	public class ForcedGemsAfterMoveInfo
	{
		public int teamIndex;
		public int turnIndex;
		public int col1;
		public int row1;
		public int col2;
		public int row2;
		public bool reversible;
		public GemType[] spawnedGems;

		public ForcedGemsAfterMoveInfo(int teamindex, int turnindex, int _col1, int _row1, int _col2, int _row2, bool rev, GemType[] spawnedgems)
		{
			var board = PZGameBoard.Instance;
			teamIndex = teamindex;
			turnIndex = turnindex;
			row1 = _row1;
			col1 = _col1;
			row2 = _row2;
			col2 = _col2;
			reversible = rev;
			spawnedGems = spawnedgems;
		}
	}
}
