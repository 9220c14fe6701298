/*
 * Runs the prompt through which an ability asks the player to pick gems on the board. Show sets a
 * pick limit and a confirm callback, then opens the panel. The Add and Remove methods pick or drop
 * single cells, whole rows, whole columns or one rectangle. They keep selectedGridCells, the
 * highlight objects under each cell, selectedCount and a row of tally marks in step. Confirming
 * may ask for confirmation when too few gems are picked, then sets the ability game state and
 * calls the callback. Tally marks come from prefab groups flattened into parallel lists, and
 * tallyShown records which marks are currently tweened on.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using MisaFen;
using UnityEngine.UI;

public class AbilityHelp : MisaFen.Singleton<AbilityHelp>
{
	public UITweenController showAbilityHelpTween;
	public UITweenController hideAbilityHelpTween;
	public LORNETIATextMeshProUGUI abilityHelpTitle;
	public LORNETIATextMeshProUGUI abilityHelpMessage;
	public Button abilityHelpConfirmButton;
	public Button abilityHelpClearButton;
	public GameObject tallyPrefab;
	public GameObject tallyRoot;
	public GameObject gemHighlightPrefab;
	public GameObject rowHighlightPrefab;
	public GameObject columnHighlightPrefab;
	public GameObject areaHighlightPrefab;
	public UITweenController showGemInfoTween;
	public UITweenController hideGemInfoTween;
	public LORNETIATextMeshProUGUI gemInfoTitle;
	public LORNETIATextMeshProUGUI gemInfoText;

	/// <summary>
	/// These lists run in parallel: index i in each refers to the same tally slot, across all
	/// groups in the order AddTallyGroup created them.
	/// </summary>
	private List<UnityEngine.GameObject> tallyObjects = new List<UnityEngine.GameObject>();
	private List<UnityEngine.GameObject> checkmarks = new List<UnityEngine.GameObject>();
	private List<UnityEngine.GameObject> tallyGroupRoot = new List<UnityEngine.GameObject>();
    private List<UITweenController> showAbilityHelpTallyTweens = new List<UITweenController>();
    private List<UITweenController> hideAbilityHelpTallyTweens = new List<UITweenController>();
	/// <summary>
	/// Slot count of the most recently added group; ShowTally uses it as the size of every group
	/// when deciding which groups to activate.
	/// </summary>
	private int nTallyCountInGroup = 0;

	// bool to control while one of the ability help is active
	private bool abilityHelpShown = false;
	/// <summary>
	/// Set by ShowConfirmButton; when true, DoConfirm only hides the gem info and neither changes
	/// game state nor runs the callback.
	/// </summary>
	private bool closeWhenConfirmClicked = false;

	/// <summary>
	/// One flag per tally slot, true while its show tween has played without a later hide;
	/// reallocating it clears every flag.
	/// </summary>
	private bool[] tallyShown;

	/// <summary>
	/// Upper limit on picks, counted in the unit of the current mode: cells, rows, columns or one
	/// area.
	/// </summary>
	private int selectCount = 0;
	/// <summary>
	/// Number of picks in the same unit as selectCount, updated by whichever Add or Remove method
	/// ran last.
	/// </summary>
	private int selectedCount = 0;
	private List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();
	private System.Action confirmedCallback = null;

    public AudioClip GemHighlightSound;
	
	public List<PZGameGridCell> SelectedGridCells
	{
		get
		{
			return selectedGridCells;
		}
	}

	/// <summary>
	/// Returns the first selected cell of each distinct row, in selection order, so Count is the
	/// number of rows touched; cells in rows 2, 2 and 5 give two entries.
	/// </summary>
	public List<PZGameGridCell> SelectedRows
	{
		get
		{
			List<PZGameGridCell> selectedRows = new List<PZGameGridCell>();
			
			HashSet<int> rowsHash = new HashSet<int>();
			
			foreach(PZGameGridCell gc in selectedGridCells)
			{
				if (!rowsHash.Contains(gc.gridRow))
				{
					selectedRows.Add(gc);
					rowsHash.Add(gc.gridRow);
				}
			}		
			return selectedRows;	
		}
	}
	
	/// <summary>
	/// Same as SelectedRows but keyed on gridColumn.
	/// </summary>
	public List<PZGameGridCell> SelectedColumns
	{
		get
		{
			List<PZGameGridCell> selectedColumns = new List<PZGameGridCell>();
			
			HashSet<int> columnsHash = new HashSet<int>();
			
			foreach(PZGameGridCell gc in selectedGridCells)
			{
				if (!columnsHash.Contains(gc.gridColumn))
				{
					selectedColumns.Add(gc);
					columnsHash.Add(gc.gridColumn);
				}
			}		
			return selectedColumns;	
		}
	}

	// Use this for initialization
	void Start ()
	{
		// The back button confirms only while the panel is open. Removal builds a new delegate
		// over the same method, and delegates with equal target and method compare equal.
		if (showAbilityHelpTween != null && hideAbilityHelpTween != null)
		{
			showAbilityHelpTween.OnFinished.Add(new EventDelegate(delegate () {
				MisaFen.Singleton<BackButtonManager>.Instance.AddBackCall(new System.Action(OnConfirmClicked));
			}));
			hideAbilityHelpTween.OnFinished.Add(new EventDelegate(delegate () {
				MisaFen.Singleton<BackButtonManager>.Instance.RemoveBackCall(new System.Action(OnConfirmClicked));
			}));
		}

		// Guarantees at least one tally group, so tallyShown gets a nonzero length.
		if (tallyGroupRoot.Count <= 0)
		{
			AddTallyGroup();
		}

		tallyShown = new bool[tallyObjects.Count];
	}

	private void AddTallyGroup()
	{
		// Instantiates one tally group under tallyRoot and appends its slots to the four parallel
		// lists; the group's checkmarks and tween arrays are read at the same indices as its
		// tallyObjects.
		UnityEngine.GameObject newTallyGroup = UnityExtensions.InstantiateAsChild(tallyRoot.transform, tallyPrefab);
		if (newTallyGroup != null)
		{
			tallyGroupRoot.Add(newTallyGroup);
			AbilityTallyGroup atgComponent = newTallyGroup.GetComponent<AbilityTallyGroup>();
			if (atgComponent != null)
			{
				nTallyCountInGroup = atgComponent.tallyObjects.Length;
				for (int i = 0; i < nTallyCountInGroup; ++i)
				{
					tallyObjects.Add(atgComponent.tallyObjects[i]);
					checkmarks.Add(atgComponent.checkmarks[i]);
                    showAbilityHelpTallyTweens.Add(atgComponent.showTween[i]);
                    hideAbilityHelpTallyTweens.Add(atgComponent.hideTween[i]);
                }
			}
		}
	}
	
	protected override void OnDestroy()
	{
		// Unregisters only when a back button manager instance still exists.
		if (MisaFen.Singleton<BackButtonManager>.HasInstance)
		{
			MisaFen.Singleton<BackButtonManager>.Instance.RemoveBackCall(new System.Action(OnConfirmClicked));
		}

		base.OnDestroy();
	}

	/// <summary>
	/// Does nothing once the match is over. The limit is clamped to the board: with selectColumns,
	/// 10 on a board 7 wide becomes 7; with selectArea it is always at most 1, since one rectangle
	/// is picked.
	/// </summary>
	public void Show(string title, string message, int selectcount, System.Action callback, bool selectColumns, bool selectRows, bool selectArea)
	{
		if (WPGame.Instance.isMatchOver)
		{
			return;
		}

		selectCount = selectcount;
		if (selectColumns && selectCount > PZGameBoard.Instance.gridWidth)
		{
			selectCount = PZGameBoard.Instance.gridWidth;
		}
		if (selectRows && selectCount > PZGameBoard.Instance.gridHeight)
		{
			selectCount = PZGameBoard.Instance.gridHeight;
		}
		if (selectArea && selectCount > 1)
		{
			selectCount = 1;
		}

		selectedCount = 0;
		confirmedCallback = callback;

		if (abilityHelpTitle != null)
		{
			abilityHelpTitle.text = title;
		}
		if (abilityHelpMessage != null)
		{
			abilityHelpMessage.text = message;
		}

		// The show tween plays only on the first Show, so calling again while open just swaps
		// text, limit, callback and tally.
		if (!abilityHelpShown)
		{
			if (showAbilityHelpTween != null)
			{
				showAbilityHelpTween.Play();
			}
			abilityHelpShown = true;
		}

		// Passing false keeps confirmation on the path that activates the ability and runs the
		// callback.
		ShowConfirmButton(true, false);
		ShowClearButton(true);
		ShowTally(true, selectCount);
	}

	/// <summary>
	/// Resets counting without touching any UI; a negative value keeps the previous limit.
	/// </summary>
	public void SetupForAI(int selectcount)
	{
		if (selectcount >= 0)
		{
			selectCount = selectcount;
		}
		selectedCount = 0;
	}

	public void Hide()
	{
		if (abilityHelpShown)
		{
			// Cleared before ClearSelectedGridCells, so the CheckTally calls inside it return
			// early and no tally hide tweens play here.
			abilityHelpShown = false;

			if (hideAbilityHelpTween != null)
			{
				hideAbilityHelpTween.Play();
			}

			ClearSelectedGridCells();
		}
	}
	
	public void ShowConfirmButton(bool show, bool closeWhenClicked)
	{
		closeWhenConfirmClicked = closeWhenClicked;

		if (abilityHelpConfirmButton != null)
		{
			abilityHelpConfirmButton.gameObject.SetActive(show);
		}
	}
	
	public void ShowClearButton(bool show)
	{
		if (abilityHelpClearButton != null)
		{
			abilityHelpClearButton.gameObject.SetActive(show);
		}
	}

	public void OnConfirmClicked()
	{
		// An active clear button marks an interactive pick. With 0 picked, or with 2 of 3 picked,
		// a prompt asks first and runs DoConfirm only if accepted.
		if (abilityHelpClearButton != null && abilityHelpClearButton.gameObject.activeInHierarchy && selectedCount <= 0)
		{
			SimplePopupController.Instance.ShowPrompt(string.Empty, LORNETIALocalization.Get("!!CONFIRM_NO_GEMS_SELECTED"),
			                                          DoConfirm, null, SimplePopupController.PopupPriority.Normal);
		}
		else if (abilityHelpClearButton != null && abilityHelpClearButton.gameObject.activeInHierarchy && selectedCount > 0 && selectedCount < selectCount)
		{
			SimplePopupController.Instance.ShowPrompt(string.Empty, LORNETIALocalization.Get("!!CONFIRM_NOT_ENOUGH_GEMS_SELECTED"),
			                                          DoConfirm, null, SimplePopupController.PopupPriority.Normal);
		}
		else
		{
			DoConfirm();
		}
	}

	private void DoConfirm()
	{
		if (closeWhenConfirmClicked)
		{
			BattleHudController.Instance.HideGemInfo();
		}
		else
		{
			// The ability state follows whose turn it is, and input returns to swapping blocks
			// before the callback runs.
			WPGame.Instance.SetGameState(WPGame.Instance.CurrentPlayer.Type == PlayerType.Opponent ? 
				GameState.OPPONENT_ABILITY_ACTIVATING : GameState.PLAYER_ABILITY_ACTIVATING);
			
			PZGame.Instance.inputMode = PZGame.InputMode.SwapBlocks;

			if (confirmedCallback != null)
			{
				confirmedCallback();
			}
		}
	}
	
	public void OnClearClicked()
	{
		ClearSelectedGridCells();
	}
	
	/// <summary>
	/// A count below zero means count the selected cells; row, column and area callers pass their
	/// own unit count, so the limit applies to rows, columns or areas instead. A cell already
	/// selected is skipped. Only single-cell picks update selectedCount here; the batch callers set
	/// it themselves.
	/// </summary>
	public void AddSelectedGridCell(PZGameGridCell gc, bool isSingleGridCell = true, int count = -1, bool forceHighlight = false)
	{
		if (count < 0)
		{
			count = selectedGridCells.Count;
		}

		if (gc != null && count < selectCount)
		{
			if (!selectedGridCells.Contains(gc))
			{
				selectedGridCells.Add(gc);
				count++;

				// Batch picks skip per-cell highlights because their caller adds one highlight for
				// the whole row, column or area.
				if (isSingleGridCell || forceHighlight)
				{
					if (gemHighlightPrefab != null)
					{
						UnityEngine.GameObject gemHighlightObj = UnityExtensions.InstantiateAsChild(gc.transform, gemHighlightPrefab);
						if (gemHighlightObj != null)
						{
							gemHighlightObj.AddComponent(typeof(GemHighlight));

                            LORNETIASoundPlayer.Instance.PlayOneShot(GemHighlightSound);
						}
					}
				}

				// Only the user's single-cell picks tick the tally here; the AI's picks do not.
				if (isSingleGridCell && WPGame.Instance.CurrentPlayer.Type == PlayerType.User)
				{
					CheckTally(count);
				}
			}
		}

		if (isSingleGridCell)
		{
			selectedCount = selectedGridCells.Count;
		}
	}

	public void AddSelectedRow(PZGameGridCell gc)
	{
		if (gc != null)
		{
			PZGameBoard gameBoard = PZGameBoard.Instance;

			int row = gc.gridRow;
			// Every cell in the row is passed the same count, so a whole row goes in while fewer
			// than selectCount rows are picked. With a limit of 2, a third row adds no cells,
			// SelectedRows stays at 2 and no highlight is created.
			int newCount = SelectedRows.Count;

			for (int col = 0; col < gameBoard.gridWidth; col++)
			{
				AddSelectedGridCell(gameBoard.GetGridCell(col, row), false, newCount);
			}

			int updatedCount = SelectedRows.Count;
			CheckTally(updatedCount);

            // add row highlight
            if (updatedCount > newCount && rowHighlightPrefab != null)
			{
				// Parented to the clicked cell, so removing that cell destroys it, but moved to
				// the midpoint between the row's first and last cells.
				UnityEngine.GameObject rowHighlightObj = UnityExtensions.InstantiateAsChild(gc.transform, rowHighlightPrefab);
				if (rowHighlightObj != null)
				{ 
					PZGameGridCell firstGc = gameBoard.GetGridCell(0, row);
					PZGameGridCell lastGc = gameBoard.GetGridCell(gameBoard.gridWidth - 1, row);
					UnityEngine.Vector3 p1 = firstGc.transform.position;
					UnityEngine.Vector3 p2 = lastGc.transform.position;
					rowHighlightObj.transform.position = p1 + (p2 - p1) * 0.5f;
					rowHighlightObj.AddComponent(typeof(GemHighlight));
				}
			}

			selectedCount = updatedCount;

            // The sound plays even when the limit blocked the row.
            LORNETIASoundPlayer.Instance.PlayOneShot(GemHighlightSound);
		}
	}
	
	/// <summary>
	/// Mirrors AddSelectedRow along a column; the highlight sits midway between the column's top
	/// and bottom cells.
	/// </summary>
	public void AddSelectedColumn(PZGameGridCell gc)
	{
		if (gc != null)
		{	
            PZGameBoard gameBoard = PZGameBoard.Instance;

            int col = gc.gridColumn;
			int newCount = SelectedColumns.Count;

			for (int row = 0; row < PZGameBoard.Instance.gridHeight; row++)
			{
				AddSelectedGridCell(PZGameBoard.Instance.GetGridCell(col, row), false, newCount);
			}

			int updatedCount = SelectedColumns.Count;
			CheckTally(updatedCount);

            // add column highlight
            if (updatedCount > newCount && columnHighlightPrefab != null)
			{
				UnityEngine.GameObject colHighlightObj = UnityExtensions.InstantiateAsChild(gc.transform, columnHighlightPrefab);
				if (colHighlightObj != null)
				{ 
					PZGameGridCell firstGc = gameBoard.GetGridCell(col, 0);
					PZGameGridCell lastGc = gameBoard.GetGridCell(col, gameBoard.gridHeight - 1);
					UnityEngine.Vector3 p1 = firstGc.transform.position;
					UnityEngine.Vector3 p2 = lastGc.transform.position;
					colHighlightObj.transform.position = p1 + (p2 - p1) * 0.5f;
					colHighlightObj.AddComponent(typeof(GemHighlight));
				}
			}

			selectedCount = updatedCount;

            LORNETIASoundPlayer.Instance.PlayOneShot(GemHighlightSound);
        }
	}

	public void AddSelectedArea(PZGameGridCell gc, int xSize, int ySize)
	{
		if (gc != null)
		{
            PZGameBoard gameBoard = PZGameBoard.Instance;

            int col = gc.gridColumn;
			int row = gc.gridRow;

			// Shifts the anchor so the rectangle stays on the board: width 7, xSize 3, clicked
			// column 6 gives column 4, covering 4 through 6.
			if (col > gameBoard.gridWidth - xSize)
			{
				col = gameBoard.gridWidth - xSize;
			}

			if (row > gameBoard.gridHeight - ySize)
			{
				row = gameBoard.gridHeight - ySize;
			}

			gc = gameBoard.GetGridCell(col, row);

			// An area counts as one unit once any cell is selected, so with the limit of 1 set by
			// Show a second area adds nothing.
			int newCount = (this.SelectedGridCells.Count <= 0)? 0 : 1;

			for (int y = 0; y < ySize; y++)
			{
				for (int x = 0; x < xSize; x++)
				{
					AddSelectedGridCell(PZGameBoard.Instance.GetGridCell(col + x, row + y), false, newCount);
				}
			}

			int updatedCount = (this.SelectedGridCells.Count <= 0)? 0 : 1;
			CheckTally(updatedCount);

            // add area highlight
            if (updatedCount > newCount && areaHighlightPrefab != null)
			{
				UnityEngine.GameObject areaHighlightObj = UnityExtensions.InstantiateAsChild(gc.transform, areaHighlightPrefab);
				if (areaHighlightObj != null)
				{ 
					VFX_GemHighlightArea gemHighlightArea = areaHighlightObj.GetComponent<VFX_GemHighlightArea>();
					
					PZGameGridCell firstGc = gameBoard.GetGridCell(col, row);
					PZGameGridCell lastGc = gameBoard.GetGridCell(col + xSize - 1, row + ySize - 1);
					UnityEngine.Vector3 p1 = firstGc.transform.position;
					UnityEngine.Vector3 p2 = lastGc.transform.position;
					// Equals the midpoint of the rectangle's corner cells; setArea then sizes the
					// effect to xSize by ySize.
					areaHighlightObj.transform.position = p2 - (p2 - p1) * 0.5f;
					
					gemHighlightArea.setArea(xSize, ySize);
					
					areaHighlightObj.AddComponent(typeof(GemHighlight));
				}
			}

			selectedCount = updatedCount;

            LORNETIASoundPlayer.Instance.PlayOneShot(GemHighlightSound);
		}
	}
	
	/// <summary>
	/// Also destroys row, column and area highlights parented to this cell, including inactive
	/// ones. Callers pass false to recount the tally in their own unit afterwards.
	/// </summary>
	public void RemoveSelectedGridCell(PZGameGridCell gc, bool unchecktally = true)
	{
		if (gc != null)
		{	
			selectedGridCells.Remove(gc);
			
			UnityEngine.Component[] gemHighlightComponents = gc.gameObject.GetComponentsInChildren(typeof(GemHighlight), true);
			
			foreach (UnityEngine.Component c in gemHighlightComponents)
			{
				if (c != null)
				{
					UnityEngine.Object.Destroy(c.gameObject);
				}
			}

			if (unchecktally)
			{
				CheckTally(selectedGridCells.Count);
				selectedCount = selectedGridCells.Count;
			}
		}
	}

	public void RemoveSelectedRow(PZGameGridCell gc)
	{
		if (gc != null)
		{
			int row = gc.gridRow;
			
			for (int col = 0; col < PZGameBoard.Instance.gridWidth; col++)
			{
				RemoveSelectedGridCell(PZGameBoard.Instance.GetGridCell(col, row), false);
			}

			// Recounted from the remaining cells, so a row is no longer counted once all its cells
			// are gone.
			int updatedCount = SelectedRows.Count;
			CheckTally(updatedCount);

			selectedCount = updatedCount;
		}
	}
	
	public void RemoveSelectedColumn(PZGameGridCell gc)
	{
		if (gc != null)
		{
			int col = gc.gridColumn;
			
			for (int row = 0; row < PZGameBoard.Instance.gridHeight; row++)
			{
				RemoveSelectedGridCell(PZGameBoard.Instance.GetGridCell(col, row), false);
			}

			int updatedCount = SelectedColumns.Count;
			CheckTally(updatedCount);

			selectedCount = updatedCount;
		}
	}
	
	public void ClearSelectedGridCells()
	{
		// Iterates over a copy because RemoveSelectedGridCell removes from selectedGridCells
		// during the loop.
		List<PZGameGridCell> allGc = new List<PZGameGridCell>(selectedGridCells);
		foreach(PZGameGridCell gc in allGc)
		{
			RemoveSelectedGridCell(gc, false);
		}

		for (int i = 0; i < tallyObjects.Count; ++i)
		{
			CheckTally(i, false);
		}

		selectedCount = 0;
	}

	public bool IsGridCellSelected(PZGameGridCell gc)
	{
		return selectedGridCells.Contains(gc);
	}
	
	/// <summary>
	/// Adds groups until there are enough slots. With groups of 5, a count of 7 needs two groups
	/// and 10 slots, and both groups are activated because 7 &gt; 0 and 7 &gt; 5. Growing
	/// reallocates tallyShown, which resets all flags.
	/// </summary>
	public void ShowTally(bool show, int count = 0)
	{
		if (count > tallyObjects.Count)
		{
			while (count > tallyObjects.Count)
			{
				AddTallyGroup();
			}

			tallyShown = new bool[tallyObjects.Count];
		}
		
		for (int i = 0; i < tallyGroupRoot.Count; i++)
		{
			if (tallyGroupRoot[i] != null)
			{
				if (count > i * nTallyCountInGroup)
				{
					tallyGroupRoot[i].SetActive(true);
				}
				else
				{
					tallyGroupRoot[i].SetActive(false);
				}
			}
		}

		if (tallyRoot != null)
		{
			tallyRoot.SetActive(show);
		}

		// Slots at or past count are hidden. Showing also hides every checkmark and clears every
		// flag, so a new prompt starts unticked.
		for (int i = 0; i < tallyObjects.Count; i++)
		{
			if (tallyObjects[i] != null)
			{
				tallyObjects[i].SetActive(show && (i < count));
			}

			if (show)
			{
				ResetCheck(i);
			}
		}
	}

	/// <summary>
	/// Ticks the first count slots and unticks the rest; a count of 2 with 5 slots ticks slots 0
	/// and 1.
	/// </summary>
	private void CheckTally(int count)
	{
		for (int i = 0; i < tallyObjects.Count; i++)
		{
			CheckTally(i, i < count);
		}
	}

	/// <summary>
	/// Tweens play only on a change of state, so repeated calls with the same value replay nothing,
	/// and nothing happens while the panel is hidden.
	/// </summary>
	private void CheckTally(int index, bool check)
	{
		if (!abilityHelpShown)
		{
			return;
		}

		if (index >= 0)
		{
			if (check)
			{
				// Checked against each list separately because tallyShown and the tween lists are
				// sized independently.
				if (index < this.tallyShown.Length && ! this.tallyShown[index])
				{
					this.tallyShown[index] = true;
					
					if (index < showAbilityHelpTallyTweens.Count)
                    {
                        showAbilityHelpTallyTweens[index].Play();
					}
				}
			}
			else
			{
				if (index < this.tallyShown.Length && this.tallyShown[index])
				{
					this.tallyShown[index] = false;

                    if (index < hideAbilityHelpTallyTweens.Count)
					{
                        hideAbilityHelpTallyTweens[index].Play();
					}
				}
			}
		}
    }

	/// <summary>
	/// Hides the checkmark and clears the flag without playing a tween.
	/// </summary>
	public void ResetCheck(int index)
	{
		if(index >= 0 && index < checkmarks.Count && checkmarks[index] != null)
		{
			checkmarks[index].SetActive(false);
		}

		if(index >= 0 && index < this.tallyShown.Length)
		{
			this.tallyShown[index] = false;
		}
	}

	/// <summary>
	/// Plays the gem info panel's show or hide tween.
	/// </summary>
	public void ShowGemInfo(bool show)
	{
		if (show)
		{
			this.showGemInfoTween.Play();
		}
		else
		{
			this.hideGemInfoTween.Play();
		}
	}
	
	/// <summary>
	/// Sets the gem info title when its text component is assigned; SetGemInfoDesc below does the
	/// same for the body text.
	/// </summary>
	public void SetGemInfoTitle(string text)
	{
		if (this.gemInfoTitle != null)
		{
			this.gemInfoTitle.text = text;
		}
	}
	
	public void SetGemInfoDesc(string text)
	{
		if (this.gemInfoText != null)
		{
			this.gemInfoText.text = text;
		}
	}
}
