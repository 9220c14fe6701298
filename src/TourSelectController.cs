/*
 * Drives a screen that lists the leagues of one circuit or book in a scroller, with a difficulty
 * picker and unlock animations. PushRoutine reads the book and circuit cell from the screen info,
 * then MenuShowFunc resets the menu flags and calls Populate. Populate resolves the saved
 * difficulty against the circuit's per-difficulty progress, which is keyed by the difficulty
 * number as a string. It then builds one TourTileCell per active league and hands them to the
 * scroller, whose cell views call back into PopulateTourTile. Setter methods arm unlock sequences,
 * which run as coroutines that hold InputLock while a tile or the difficulty menu animates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

public class TourSelectController : UIScreen
{
	[Header("Tour Select Controller")]
	public UITweenController DifficultyMenuShowMainTween;
	public UITweenController DifficultyMenuHideMainTween;
	public GameObject NewLabel;
	public Image TourImage;

	/// <summary>
	/// Leagues passed in under "Book"; when null, Populate falls back to the circuit cell's single
	/// league.
	/// </summary>
	public List<LeagueData> Book;
	public Dictionary<string, int> Progress;

	/// <summary>
	/// Its ProgressInfo, keyed "0", "1", "2" by difficulty, drives difficulty unlocks, star labels
	/// and per-league stars.
	/// </summary>
	public CircuitTileCell CircuitCell;
	// Persistent reference to Scroller Controller so that we can just SetData and Reset.
	public ScrollerController Scroller;
	public ScrollerController ScrollerTest;

	public Button RewardButton;

	public LORNETIATextMeshProUGUI CircuitName;
	public Image BookTitle;

	/// <summary>
	/// Rebuilt by each Populate; CenteringPanel and the unlock sequences search this list by league
	/// ID.
	/// </summary>
	public List<TourTileCell> TourTileObjects = new List<TourTileCell>();
	/// <summary>
	/// Empty until SetLeagueUnlockSequence or SetDifficultyUnlockSequence stores a league ID.
	/// </summary>
	private string mUnlockLeagueID = string.Empty;
	/// <summary>
	/// Stays -1 until SetDifficultyUnlockSequence stores a difficulty.
	/// </summary>
	private int mUnlockDifficulty = -1;

	public LORNETIATextMeshProUGUI DifficultyText;
	public LORNETIATextMeshProUGUI DifficultyStarText;
	public Button DifficultySelectButton;
	/// <summary>
	/// Index into the difficulty arrays and, as a string, into ProgressInfo; Populate falls back to
	/// 0 when the saved value has no entry.
	/// </summary>
	public int CurrentDifficulty;
	public Button[] DifficultyButtons;
	/// <summary>
	/// Indexed by difficulty; UpdateDifficultyNEWTag walks this array and indexes DifficultyButtons
	/// with the same indices, so that array must be at least as long.
	/// </summary>
	public GameObject[] DifficultyNewGroup;
	public LORNETIATextMeshProUGUI[] DifficultyButtonText;
	public LORNETIATextMeshProUGUI[] DifficultyButtonStarText;
	public GameObject[] DifficultySelectedBGs;

	/// <summary>
	/// Set once a tour is picked; Back and OnClickBack do not close the screen while it is true,
	/// and OnFocus and Populate clear it.
	/// </summary>
	public bool TourSelected = false;
	/// <summary>
	/// Rebuilt in Populate from ProgressInfo; OnClickDifficultySelected checks the index against
	/// its length before reading it.
	/// </summary>
	private bool[] DifficultyUnlocked;
	private bool DifficultyMenuActive = false;
	private bool DifficultyMenuInTransition = false;
	/// <summary>
	/// Armed by SetLeagueUnlockSequence and cleared only once StartLeagueUnlockSequence finds the
	/// league's cell.
	/// </summary>
	private bool mLeagueUnlockSequence = false;
	private TourTileCell mTourToUnlock;
	/// <summary>
	/// Localization keys resolved with Get(), indexed by difficulty, so GetDifficultyText handles
	/// difficulties 0 to 2.
	/// </summary>
	private string[] DifficultyStrings = new string[] {"!!MODE_NORMAL", "!!MODE_HARD", "!!MODE_HELL"};

	#region Members

	/// <summary>
	/// Set by SetTourSelected; MenuShowFunc passes it to Populate once and then clears it.
	/// </summary>
	private string mFocusTour;

	#endregion

	#region Properties

	public string FocusTour
	{
		get
		{
			return mFocusTour;
		}
	}

	#endregion

	#region UIScreen Implementations

	public override void Setup()
	{

	}

	public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
	{
		// Book and Cell must be read before MenuShowFunc, because Populate dereferences
		// CircuitCell throughout.
		Book = info.Get <List<LeagueData>>("Book");
		CircuitCell = info.Get<CircuitTileCell>("Cell");
		Singleton<MainMenuController>.Instance.GetStarProgress(CircuitCell);
		MenuShowFunc();
		return base.PushRoutine(info);
	}
	
	public override void OnFocus()
	{
		TourSelected = false;
		if (Singleton<TopMenuController>.HasInstance)
		{
			Singleton<TopMenuController>.Instance.UpdateTopIconSprite(MenuType.FightModal);
		}
		// Checked on every focus, so an armed unlock plays when the player returns to this screen.
		if (mLeagueUnlockSequence)
		{
			StartLeagueUnlockSequence();
		}
		base.OnFocus();
	}

	public override void Back()
	{
		if (!TourSelected)
		{
			Singleton<BottomMenuController>.Instance.OverrideCurrentFocusedMenuForTopIcon = true;
			base.Back();
		}
	}
	
	#endregion

	/// <summary>
	/// Searches every TourTileScript under the scroller's container, inactive ones included, and
	/// returns the first bound to the league; null when no cell view currently holds that league.
	/// </summary>
	public TourTileScript GetTourTileObject(string _id)
	{
		GameObject root = Scroller.GetContainerRoot;
		TourTileScript[] tile_scripts = root.GetComponentsInChildren<TourTileScript>(true);

		foreach (TourTileScript tile in tile_scripts)
		{
			if(tile.Cell.League.ID == _id)
			{
				return tile;
			}
		}

		return null;
	}

	public GameObject GetTourObject(string _leagueId)
	{
		TourTileScript tile = GetTourTileObject(_leagueId);
		if(tile != null)
		{
			return tile.gameObject;
		}
		return null;
	}

	public void CenteringPanel(string _id)
	{
		// With four or fewer tiles no centering is done.
		if(TourTileObjects.Count <= 4)
		{
			return;
		}

		TourTileCell cell = null;
		foreach(TourTileCell tile_cell in TourTileObjects)
		{
			if(tile_cell.League.ID == _id)
			{
				cell = tile_cell;
			}
			if(cell != null)
			{
				break;
			}
		}

		if(cell != null)
		{
			Scroller.CenteringCell(cell);
		}
	}

	private void StartLeagueUnlockSequence()
	{
		// Try and find the circuit we're about to unlock.
		bool circuit_found = false;
		// Keeps the last matching cell; when none matches the flag stays armed, so a later OnFocus
		// tries again.
		foreach(TourTileCell circuit_cell in TourTileObjects)
		{
			if(circuit_cell.League.ID == mUnlockLeagueID)
			{
				circuit_found = true;
				mTourToUnlock = circuit_cell;
			}
		}

		if (circuit_found)
		{
			// Once we're sure the screen pushed, we can reset this boolean.
			mLeagueUnlockSequence = false;
			StartCoroutine(LeagueUnlockSequence());
		}
	}

	private void StartDifficultyUnlockSequence()
	{
		// Try and find the circuit we're about to unlock.
		bool circuit_found = false;
		foreach (TourTileCell circuit_cell in TourTileObjects)
		{
			if (circuit_cell.League.ID == mUnlockLeagueID)
			{
				circuit_found = true;
			}
		}

		if (circuit_found)
		{
			StartCoroutine(DifficultyUnlockSequence());
		}
	}

	private IEnumerator LeagueUnlockSequence()
	{
		// Input stays locked until the tile reports UNLOCKING false.
		InputLock.Lock();

		TourTileScript tile = GetTourTileObject(mTourToUnlock.League.ID);
		// Re-centers each frame until a cell view bound to the league exists, since the view may
		// not be laid out yet.
		while(tile == null)
		{
			CenteringPanel(mTourToUnlock.League.ID);
			yield return null;
			tile = GetTourTileObject(mTourToUnlock.League.ID);
		}

		while (!tile.gameObject.activeInHierarchy)
		{
			yield return null;
		}

		tile.StartUnlockSequence();

		while (tile.UNLOCKING)
		{
			yield return null;
		}

		InputLock.Unlock();
	}

	private IEnumerator DifficultyUnlockSequence()
	{
		// Labels and list are refreshed before the menu opens so the buttons show current stars.
		InputLock.Lock();
		UpdateDifficulty();
		Populate(true);
		DifficultyMenuShowMainTween.PlayWithCallback(DifficultyMenuShowCallback, true);

		yield return new WaitForSeconds(1f);

		// Manually add the league to the new list, and update the new label.
		WPPVEProgressionData save = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
		LeagueData l = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(mUnlockLeagueID, true);

		string league_id = mUnlockLeagueID;
		// A non-empty BookID replaces the league ID so the new-list key is the book-level one.
		if (l != null && !string.IsNullOrEmpty(l.BookID))
		{
			league_id = l.BookID;
		}

		// Writing the key before UpdateDifficultyNEWTag makes the badge for mUnlockDifficulty
		// appear while the menu is open.
		save.AddLeagueToNewListWithKey(mUnlockDifficulty, CircuitCell.League.QuestLine.ToString(), league_id, "new", 1);
		UpdateDifficultyNEWTag();

		yield return new WaitForSeconds(1f);

		DifficultyMenuHideMainTween.PlayWithCallback(DifficultyMenuHideCallback, true);

		yield return new WaitForSeconds(1f);

		InputLock.Unlock();
	}

	#region Menu Actions

	/// <summary>
	/// _keep_position is passed to Scroller.Reset only when no tour is given; a focus tour centers
	/// on that league instead.
	/// </summary>
	public void Populate(bool _keep_position, string _tour = null)
	{
		List<LeagueData> ListOfLeagues = new List<LeagueData>();

		// Set up the difficulties

		// Create list of unlocked difficulties
		DifficultyUnlocked = new bool[CircuitCell.ProgressInfo.Count];
		// Expects ProgressInfo keys "0" through Count-1.
		for (int i = 0; i < CircuitCell.ProgressInfo.Count; ++i)
		{
			DifficultyUnlocked[i] = CircuitCell.ProgressInfo[i.ToString()].Unlocked;
		}

		CurrentDifficulty = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty;

		// Set the selected difficulty to the current progress of the stage
		CircuitProgressInfo progress = null;
		// Example: saved difficulty 2 on a circuit with only "0" and "1" entries finds no
		// progress, so difficulty falls back to 0 and is written back to the save.
		CircuitCell.ProgressInfo.TryGetValue(CurrentDifficulty.ToString(), out progress);

		if (progress == null)
		{
			CurrentDifficulty = 0;
		}

		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty = CurrentDifficulty;
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetGameDifficulty(CurrentDifficulty);
		// The picker opens only when the circuit has more than one difficulty; this flag also
		// switches GetDifficultyText between mode name and star count, so it must be set before
		// the labels below.
		DifficultySelectButton.interactable = CircuitCell.ProgressInfo.Count > 1;

		TourSelected = false;
		RewardButton.gameObject.SetActive(false);

		// Populate Circuit Name
		if (CircuitCell.Book == true)
		{
			CircuitName.text = CircuitCell.League.BookName.Get();
		}
		else
		{
			CircuitName.text = CircuitCell.League.Name.Get();
		}

		if (BookTitle != null)
		{
			BookTitle.color = CircuitCell.League.BookTitleColor;
		}

		NewLabel.SetActive(false);

		// Get all Leagues in this circuit and hand it to the ScrollerController
		TourTileObjects.Clear();

		if (Book != null)
		{	
			foreach (LeagueData league in Book)
			{
				if (league != null)
				{
					ListOfLeagues.Add(league);
				}
			}
		}
		else if (CircuitCell.League != null)
		{
			ListOfLeagues.Add(CircuitCell.League);
		}

		CircuitProgressInfo info = CircuitCell.ProgressInfo[CurrentDifficulty.ToString()];

		// Set up the total star / unlock difficulty label
		DifficultyText.text = GetDifficultyText(CurrentDifficulty, info.BookTotalStars, info.BookCurrentStars);
		// Set up the total star label
		DifficultyStarText.text = info.BookCurrentStars.ToString() + "/" + info.BookTotalStars.ToString();

		UpdateSelectedDifficultyButton();

		// Tile indexes start at 1 and count only active leagues, so skipped inactive leagues leave
		// no gap.
		int index = 1;

		// Build the tile objects with all data
		foreach (LeagueData league in ListOfLeagues)
		{
			if (league.Active == false)
				continue;

			TourTileCell c = new TourTileCell();

			c.League = league;

			c.DataPopulateCallback = PopulateTourTile;

			c.Index = index++;

			// Leagues with no progress entry for this difficulty keep a null Progress.
			if(info.Progress.ContainsKey(league.ID))
			{
				c.Progress = new StarProgress();
				c.Progress.CurrentStars = info.Progress[league.ID].CurrentStars;
				c.Progress.TotalStars = info.Progress[league.ID].TotalStars;
			}

			TourTileObjects.Add(c);
		}
		
		// ToArray hands the scroller a copy, so later changes to TourTileObjects reach it only
		// through another Populate.
		Scroller.SetData(TourTileObjects.ToArray());

		// We've passed in a valid league target, so focus that one this time.
		if (_tour != null)
		{
			LeagueData focusLeague = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(_tour, true);
			if (focusLeague != null)
			{
				Scroller.Reset(false);

				// Centering should work now that the scroller is populated
				CenteringPanel(focusLeague.ID);
			}
			else
			{
				// An ID that resolves to no league resets with true regardless of _keep_position.
				Scroller.Reset(true);
			}
		}
		else
		{
			// Reset scroller with keep_position flag, which should either center, or remain at 0,0
			Scroller.Reset(_keep_position);
		}

		UpdateDifficultyNEWTag();
	}

	/// <summary>
	/// A difficulty's badge shows when the save's new list holds this circuit's key for it;
	/// NewLabel shows if any badge is on, and slots beyond ProgressInfo.Count stay hidden.
	/// </summary>
	private void UpdateDifficultyNEWTag()
	{
		PlayerSaveData player_save_data = Singleton<PlayerInfoScript>.Instance.SaveData;
		bool circuitNew = false;

		for (int i = 0; i < DifficultyNewGroup.Length; ++i)
		{
			if (i < CircuitCell.ProgressInfo.Count && CircuitCell.ProgressInfo[i.ToString()] != null)
			{
				string book_id = CircuitCell.League.ID;
				if (CircuitCell.Book)
				{
					book_id = CircuitCell.League.BookID;
				}

				if (player_save_data.PVEProgressionData.IsKeyExistInNewList(i,
					CircuitCell.League.QuestLine.ToString(), book_id, "new"))
				{
					DifficultyNewGroup[i].SetActive(true);
					circuitNew = true;
				}
				else
				{
					DifficultyNewGroup[i].SetActive(false);
				}
			}
			else
			{
				DifficultyNewGroup[i].SetActive(false);
			}

			// Every button is made interactable, locked ones included, so a locked choice reaches
			// the popup branch of OnClickDifficultySelected.
			DifficultyButtons[i].interactable = true;
		}

		NewLabel.SetActive(circuitNew);
	}

	private void UpdateSelectedDifficultyButton()
	{
		foreach (GameObject select in DifficultySelectedBGs)
		{
			if (select != null)
			{
				// A background is active only at the slot equal to CurrentDifficulty; null slots
				// are left as they are.
				select.SetActive(CurrentDifficulty == DifficultySelectedBGs.IndexOf(select));
			}
		}
	}

	/// <summary>
	/// With the picker enabled it returns the localized mode name; with a single difficulty it
	/// shows stars, e.g. current 7 and total 12 give "7 / 12".
	/// </summary>
	private string GetDifficultyText(int _difficulty, int _total, int _current)
	{
		if (DifficultySelectButton.interactable)
			return DifficultyStrings[_difficulty].Get();

		return string.Format("{0} / {1}", _current, _total);
	}

	/// <summary>
	/// Callback stored on each TourTileCell for the scroller; passes this controller so the tile
	/// script can reach the screen.
	/// </summary>
	public void PopulateTourTile(EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
	{
		TourTileCell tile = _data as TourTileCell;

		if (_go != null)
		{
			TourTileScript tileScript = _go.GetComponent<TourTileScript>();

			if (tileScript != null)
			{
				tileScript.Populate(this, tile);
			}
		}
	}

	private void UpdateDifficulty()
	{
		// Fixed to three slots; a missing entry labels its button with 0/0 stars.
		CircuitProgressInfo info_n = null, info_h = null, info_e = null;

		CircuitCell.ProgressInfo.TryGetValue("0", out info_n);
		CircuitCell.ProgressInfo.TryGetValue("1", out info_h);
		CircuitCell.ProgressInfo.TryGetValue("2", out info_e);
		
		if (info_n != null)
		{
			DifficultyButtonText[0].text = GetDifficultyText(0, info_n.BookTotalStars, info_n.BookCurrentStars);
			DifficultyButtonStarText[0].text = info_n.BookCurrentStars.ToString() + "/" + info_n.BookTotalStars.ToString();
		}
		else
		{
			DifficultyButtonText[0].text = GetDifficultyText(0, 0, 0);
			DifficultyButtonStarText[0].text = "0/0";
		}

		if (info_h != null)
		{
			DifficultyButtonText[1].text = GetDifficultyText(1, info_h.BookTotalStars, info_h.BookCurrentStars);
			DifficultyButtonStarText[1].text = info_h.BookCurrentStars.ToString() + "/" + info_h.BookTotalStars.ToString();
		}
		else
		{
			DifficultyButtonText[1].text = GetDifficultyText(1, 0, 0);
			DifficultyButtonStarText[1].text = "0/0";
		}

		if (info_e != null)
		{
			DifficultyButtonText[2].text = GetDifficultyText(2, info_e.BookTotalStars, info_e.BookCurrentStars);
			DifficultyButtonStarText[2].text = info_e.BookCurrentStars.ToString() + "/" + info_e.BookTotalStars.ToString();
		}
		else
		{
			DifficultyButtonText[2].text = GetDifficultyText(2, 0, 0);
			DifficultyButtonStarText[2].text = "0/0";
		}

		// Also refreshes the main label and selected background for CurrentDifficulty, so it must
		// run after CurrentDifficulty is set.
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty = CurrentDifficulty;

		// Set up the total star / unlock difficulty label
		CircuitProgressInfo info = CircuitCell.ProgressInfo[CurrentDifficulty.ToString()];
		DifficultyText.text = GetDifficultyText(CurrentDifficulty, info.BookTotalStars, info.BookCurrentStars);
		// Set up the total star label
		DifficultyStarText.text = info.BookCurrentStars.ToString() + "/" + info.BookTotalStars.ToString();

		UpdateSelectedDifficultyButton();
	}

	#endregion

	#region Difficulty

	/// <summary>
	/// An unlocked choice is saved, toggles the menu, refreshes labels, and rebuilds the list only
	/// when the difficulty changed.
	/// </summary>
	public void OnClickDifficultySelected(int _difficulty)
	{
		if (DifficultyMenuInTransition)
		{
			return;
		}
		else if (_difficulty < DifficultyUnlocked.Length && DifficultyUnlocked[_difficulty])
		{
			bool repopulate = false;
			if (CurrentDifficulty != _difficulty)
			{
				repopulate = true;
			}

			CurrentDifficulty = _difficulty;
			Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty = CurrentDifficulty;
			Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetGameDifficulty(CurrentDifficulty);
			OnClickDifficulty();
			UpdateDifficulty();
			if (repopulate)
			{
				Populate(true);
			}
		}
		else
		{
			// A locked or out-of-range choice shows a popup with a tip for 1 or 2, and
			// OnClickDifficulty is passed as the popup's callback.
			string diff_text = "!!QUEST_DIFFICULTY_LOCKED".Get();
			string diff_text_two = string.Empty;
			switch (_difficulty)
			{
				case 1:
					diff_text_two = "!!QUEST_HARDTIP".Get();
					break;
				case 2:
					diff_text_two = "!!QUEST_HELLTIP".Get();
					break;
			}
			Singleton<SimplePopupController>.Instance.ShowMessage(diff_text, diff_text_two, OnClickDifficulty, SimplePopupController.PopupPriority.Normal, false);
		}
	}

	/// <summary>
	/// Toggles the menu; the transition flag is set before the tween and cleared only by its
	/// callback, so clicks during a tween are ignored.
	/// </summary>
	private void OnClickDifficulty()
	{
		if (DifficultyMenuInTransition)
		{
			return;
		}

		DifficultyMenuInTransition = true;
		if (DifficultyMenuActive == true)
		{
			DifficultyMenuHideMainTween.PlayWithCallback(DifficultyMenuHideCallback, true);
		}
		else
		{
			// The show path refreshes button labels before the tween starts.
			UpdateDifficulty();
			DifficultyMenuShowMainTween.PlayWithCallback(DifficultyMenuShowCallback, true);
		}
	}

	private void DifficultyMenuHideCallback()
	{
		DifficultyMenuInTransition = false;
		DifficultyMenuActive = false;
		
	}

	private void DifficultyMenuShowCallback()
	{
		DifficultyMenuInTransition = false;
		DifficultyMenuActive = true;
	}

	#endregion

	#region PUBLIC METHODS

	/// <summary>
	/// Resets the menu flags, builds the list focused on any pending tour, then clears it so the
	/// next show uses the default position.
	/// </summary>
	public void MenuShowFunc()
	{
		TourSelected = false;
		DifficultyMenuActive = false;
		DifficultyMenuInTransition = false;
		Populate(false, mFocusTour);
		mFocusTour = null;
	}

	/// <summary>
	/// Blocks closing and remembers the tour for the next MenuShowFunc.
	/// </summary>
	public void SetTourSelected(string _id)
	{
		TourSelected = true;
		mFocusTour = _id;
	}

	/// <summary>
	/// The unlock itself plays on the next OnFocus.
	/// </summary>
	public void SetLeagueUnlockSequence(string _id)
	{
		mLeagueUnlockSequence = true;
		mUnlockLeagueID = _id;
	}

	/// <summary>
	/// Records the league and difficulty that DifficultyUnlockSequence reads.
	/// </summary>
	public void SetDifficultyUnlockSequence(string _id, int _difficulty)
	{
		mUnlockLeagueID = _id;
		mUnlockDifficulty = _difficulty;
	}

	public void OnClickBack()
	{
		if (!TourSelected)
		{
			Singleton<BottomMenuController>.Instance.OverrideCurrentFocusedMenuForTopIcon = true;
			CloseScreen();
		}
		// Set in both cases, so a repeated click does nothing until OnFocus or Populate clears it.
		TourSelected = true;
	}
	
	#endregion

	#region STATIC METHODS

	/**
	 *	Proceed to the Cylinder Map
	 */
	public static void ProceedToCylinderMap(LeagueData _league, MenuType mode)
	{
		TourSelectController tourSelect = Singleton<UIManager>.Instance.TryGetScreen<TourSelectController>();
		if (tourSelect != null && tourSelect.DifficultyMenuActive)
		{
			tourSelect.DifficultyMenuHideMainTween.PlayWithCallback(tourSelect.DifficultyMenuHideCallback, true);
		}

		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
		info.Add("MenuType", MenuType.PVECylinderMap);
		info.Add("League", _league);
		Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_cylinder"), info);
	}
	#endregion
}
