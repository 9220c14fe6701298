/*
 * Holds the scene references and runtime state for a popup that lists superstars who can act as
 * trainers, lets the player filter them by buff category and flip their talent order. The filter
 * and sort direction are static, so the player's last choice carries over when the screen is
 * pushed again. Three transition flags block clicks while the dropdown and list tweens run. The
 * selected tile is tracked separately, so one selection is handled at a time.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using MisaFen;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;

public partial class RosterSuperstarTrainersSelectController : PopupContentScreen {
    public const string PREFAB_NAME = "frontEnd_ss_trainers_select";

    [Header("Roster Superstar Trainers Select")]
    [SerializeField] GameObject tilePrefab;
	[SerializeField] UITweenController	FilterRefresh_Show;
	[SerializeField] UITweenController	FilterRefresh_Hide;
	[SerializeField] LORNETIATextMeshProUGUI	mFilterTypeText;
	[SerializeField] Transform			trsSortOrder;
	[SerializeField] GameObject			goSortDropdownRoot;
	[SerializeField] GameObject			prefabSortButton;
	[SerializeField] AudioSource		audioSortButton;
	[SerializeField] UITweenController	SortDropdown_Show;
	[SerializeField] UITweenController	SortDropdown_Hide;

	[Space]
	[SerializeField] ScrollerController trainerScrollerController;

	[Space]
	[SerializeField] Material			mMatSource;

	[Space]
	[SerializeField] GameObject			goEmptyText;

	List<TrainerTileData> trainerTileList = new List<TrainerTileData>();
	RosterSuperstarTrainerTileController trainerTile;
	/// <summary>
	/// mWrestler is the superstar being trained, read from the hub screen on push, and mTrainer is
	/// the trainer currently assigned to the slot tile; either stays null if its source is missing.
	/// </summary>
	WrestlerItem				mWrestler = null;
	WrestlerItem				mTrainer = null;
	
	Material					mMatRegular = null;
	Material					mMatGrayscale = null;
	/// <summary>
	/// Static, so it is shared by every instance and survives the screen being closed and reopened.
	/// </summary>
	static FilterType			mFilterType = RosterSuperstarTrainersSelectController.FilterType.All;
	static bool					mReverseSort = false;
	
	/// <summary>
	/// Set on the first trainer click and cleared when the choice is performed or cancelled; while
	/// it is set, further tile clicks are ignored.
	/// </summary>
	TrainerTileData				selectedTile = null;
	
	bool						mSortDropDown_Open = false;
	bool						mSortInTransition = false;
	bool						mFilterInTransition = false;

	/// <summary>
	/// Values 0 to 7 are the dropdown button indices, and their upper-cased names build
	/// localization keys; Count bounds the button loop and the cycling in OnClickFilter.
	/// </summary>
	public enum FilterType
	{
		All				= 0,
		Move_Generate	= 1,
		Move_Destroy	= 2,
		Move_Damage		= 3,
		Move_Charge		= 4,
		Gem_Modifier	= 5,
		Gem_Defense		= 6,
		Gem_Damage		= 7,
		
		Count			= 8,
	};

    public const string CURRENT_TRAINER = "info_current_trainer";
    public const string ON_BOARDING_BLOCK_ID = "Trainer_Set";
    
    public WrestlerItem CURRENT_WRESTLER { get { return mWrestler; } }

}
