/*
 * Builds the same move list as a tab page: the equipped abilities under one header, then the
 * filtered locked and unequipped abilities under another, with each entry in that second section
 * carrying the rarity that unlocks it. Populate(ScreenInfo) takes the wrestler from the info,
 * resets the scroller only when the wrestler changed, then rebinds the views on screen. Clicking
 * an unlocked move queues the upgrade screen with that cell. mSelected then blocks further clicks
 * until the list is rebuilt. When the intro finishes, the hub screen, if present, is asked to
 * update its 3D model's visibility.
 */
using System.Collections.Generic;
using MisaFen;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

/*
	Logic and data for updating the Roster Superstar Tab > Move Section
*/
public class RosterSuperstarMoveController_TabScreen : UITabScreen
{
	/// <summary>
	/// Key under which Populate(ScreenInfo) expects the wrestler.
	/// </summary>
	public const string INFO_WRESTLER = "wrestler";

	[Header("Roster Superstar Move Controller")]
	[SerializeField] private MultiViewScrollerController mScroller;

	private WrestlerTileScript mWrestlerTile;

	private List<MultiViewScrollerData> mMoveList;
	
	private WrestlerItem mWrestler;

	private bool mSelected;
	
	/*
		Bind UI from Push Info
	*/
	public override void OnIntroFinished()
	{
		RosterSuperstarHubController parent = UIManager.Instance.TryGetScreen<RosterSuperstarHubController>();
		if(parent != null) parent.Handle3DModelVisibility();
	}

	public override void Populate(UIScreen.ScreenInfo info)
	{
		//grab our wrestler
        WrestlerItem newWrestler = info.Get<WrestlerItem>(INFO_WRESTLER);
		// Reference comparison: passing the same wrestler object again keeps the scroll position,
		// while a different one resets the scroller.
		bool changed = mWrestler != newWrestler;
        mWrestler = newWrestler;
        Populate(changed);
        // Runs after the rebuild, so on-screen views read the new entries by data index.
        RefreshUpdatedInformation();
	}

	/*
		UIScreen Callbacks
	*/
	public void Populate(bool _list_update = true)
	{
		if (mWrestler == null) return;
        // Rebuilding re-enables clicks that an earlier selection blocked.
        mSelected = false;

        if (mMoveList == null) mMoveList = new List<MultiViewScrollerData>();
        mMoveList.Clear();

		//equipped section
		MoveTileSection section_equipped = new MoveTileSection();
		section_equipped.sectionName = LORNETIALocalization.Get("!!MOVES_EQUIPPED");
		section_equipped.DataPopulateCallback = PopulateMoveSection;
		mMoveList.Add(section_equipped);
		
		foreach(AbilityItem card in mWrestler.AbilitySet)
		{
			MoveTileCell tile = new MoveTileCell();
			tile.wrestler = mWrestler;
			tile.ability = card;
			tile.unlocked = true;
			tile.onClick += OnClickMoveInfoTile;
			tile.DataPopulateCallback = PopulateMoveInfoTile;
			
			mMoveList.Add(tile);
		}

		//locked / list section
		MoveTileSection section_list = new MoveTileSection();
		section_list.sectionName = LORNETIALocalization.Get("!!MOVES_LIST");
		section_list.DataPopulateCallback = PopulateMoveSection;
		mMoveList.Add(section_list);

		// Keeps locked results and unlocked ones not equipped on this wrestler, so this section
		// excludes equipped unlocked moves.
		foreach(WrestlerItem.AbilityResult rslt in mWrestler.GetAllAbilities(MiscParams.AbilityRevealRarityMax))
		{
			//only show inventory cards + locked cards of the same rarity we have in our inventory (so we can C2)
			if(rslt.unlocked == false || PlayerInfoScript.Instance.SaveData.ResourcesData.IsCardEquiped(rslt.ability, mWrestler) == false)
			{
				MoveTileCell tile = new MoveTileCell();
				tile.wrestler = mWrestler;
				tile.ability = rslt.ability;
				tile.unlocked = rslt.unlocked;
				// Replaces the default of 5, so the entry holds the rarity at which this move
				// unlocks.
				tile.ability_unlock_level = rslt.unlock_rarity;
				tile.onClick += OnClickMoveInfoTile;
				tile.DataPopulateCallback = PopulateMoveInfoTile;
				
				mMoveList.Add(tile);
			}
		}

		//populate
		mScroller.SetData(mMoveList.ToArray());
		if(_list_update) mScroller.Reset(true); //had a scroller bug where it wouldn't reposition to top on C2, so this forces it to snap back
	}

	private void OnClickMoveInfoTile(MoveTileCell cell)
	{
		if(mSelected) return;

		//push up move upgrade screen
		if(cell.unlocked)
		{
			mSelected = true;
            UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
            info.Add("moveTile", cell);
            // Hands the clicked cell to the upgrade screen under "moveTile". The push is queued
            // rather than run at once.
            UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_roster_move_upgrade"), info);
        }
    }

    public void PopulateMoveInfoTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
        MoveTileCell cell = _data as MoveTileCell;

        MoveInfoTileScript tile = _go.GetComponent<MoveInfoTileScript>();
        if (tile != null)
        {
        	tile.Populate(cell);
        }
    }

    public void PopulateMoveSection(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
    	MoveTileSection cell = _data as MoveTileSection;

        MoveInfoSectionScript tile = _go.GetComponent<MoveInfoSectionScript>();
        if (tile != null)
        {
        	tile.Populate(cell);
        }
    }

    /// <summary>
    /// Rebinds only visible views to the entry at their data index in mMoveList, which must be the
    /// list last passed to the scroller.
    /// </summary>
    public void RefreshUpdatedInformation()
    {
        GameObject[] actives = mScroller.GetActiveCells();
        foreach (GameObject go in actives)
        {
            if (go != null)
            {
                MoveInfoTileScript tile = go.GetComponent<MoveInfoTileScript>();
                if (tile != null)
                {
                    AbilityItem card = tile.GetAbility();
                    if (card != null)
                    {
                        var vuew = go.GetComponent<ScrollerTileCellView>();
                        if (vuew != null)
                        {
                            MoveTileCell cell = (MoveTileCell)mMoveList[vuew.dataIndex];
                            tile.Cell.ability = cell.ability;
                            tile.Populate(tile.Cell);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Deselects the tile first, then shows its locked description under a localized title.
    /// </summary>
    public void OnMiniLockedTileClick(MoveMiniTileScript tile)
    {
        tile.SetSelectStatus(false);
        SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!MOVE_LOCKED_TITLE"), tile.LockedDescription);
    }

    /*
		Unity 
	*/
    public override void Setup()
    {
	}
}
