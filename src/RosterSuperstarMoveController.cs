/*
 * Fills a scrolling list with a wrestler's moves: a header, the equipped abilities, a second
 * header, then further abilities filtered by lock and equip state. The wrestler comes from push
 * info in PushRoutine or from GenerateAsTab. Both paths use the wrestler tile that Setup creates,
 * so Setup must run first. Each entry carries a populate callback that binds it to its view. A
 * click on an unlocked move sets mSelected, which blocks further clicks and the back button until
 * Populate runs again. OnFocus reloads the wrestler from save data and rebuilds the list without
 * resetting the scroller.
 */
using System.Collections;
using System.Collections.Generic;
using MisaFen;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

/*
	Logic and data for updating the Roster Superstar Tab > Move Section
*/
public class RosterSuperstarMoveController : UIScreen
{
	[Header("Roster Superstar Move Controller")]
	[SerializeField] private MultiViewScrollerController mScroller;
	[SerializeField] private TMPro.LORNETIATextMeshProUGUI mSSSubtitle;
	[SerializeField] private TMPro.LORNETIATextMeshProUGUI mSSName;

	//wrestler tile (left side)
	[Header("Wrestler Tile")]
	[SerializeField] private GameObject WrestlerTilePrefab; //prefab ref
	[SerializeField] private Transform WrestlerTileRoot; //where we'll parent it
	private WrestlerTileScript mWrestlerTile; //created in Setup

	/// <summary>
	/// Rebuilt in place by Populate. RefreshUpdatedInformation indexes it by a view's dataIndex, so
	/// its order must match the array last given to the scroller.
	/// </summary>
	private List<MultiViewScrollerData> mMoveList;
	
	private WrestlerItem mWrestler;

	/// <summary>
	/// Set by a click on an unlocked move or by the back button, and cleared only by Populate.
	/// </summary>
	private bool mSelected;
	

	/*
		UIScreen Callbacks
	*/
	public void Populate(bool _list_update = true)
	{
		if (mWrestler == null) return;
        mSelected = false;

        // The list is reused between rebuilds. The scroller gets a separate array via ToArray, so
        // clearing the list here does not change data already handed over.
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

		// Keeps a result when it is still locked, or when it is unlocked but not equipped on this
		// wrestler. Unlocked moves that are already equipped are therefore left out of this
		// section.
		foreach(WrestlerItem.AbilityResult rslt in mWrestler.GetAllAbilities(5))
		{
			//only show inventory cards + locked cards of the same rarity we have in our inventory (so we can C2)
			if(rslt.unlocked == false || PlayerInfoScript.Instance.SaveData.ResourcesData.IsCardEquiped(rslt.ability, mWrestler) == false)
			{
				MoveTileCell tile = new MoveTileCell();
				tile.wrestler = rslt.wrestler;
				tile.ability = rslt.ability;
				tile.unlocked = rslt.unlocked;
				tile.onClick += OnClickMoveInfoTile;
				tile.DataPopulateCallback = PopulateMoveInfoTile;
				
				mMoveList.Add(tile);
			}
		}

		//populate
		mScroller.SetData(mMoveList.ToArray());
		// The scroller's position is reset only when asked for. OnFocus passes false, so the view
		// stays where it was.
		if(_list_update) mScroller.Reset();
		mWrestlerTile.Populate(mWrestler, false);
	}

	private void OnClickMoveInfoTile(MoveTileCell cell)
	{
		if(mSelected) return;

		if(cell.unlocked)
		{
			mSelected = true;
            UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
            info.Add("moveTile", cell);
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
    /// Walks only the cells now on screen and rebinds each move view to the ability in mMoveList at
    /// that view's data index, so visible views pick up a rebuilt list without a scroller reset.
    /// Views that have no ability or no ScrollerTileCellView are left as they are.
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

    public void OnMiniLockedTileClick(MoveMiniTileScript tile)
    {
        tile.SetSelectStatus(false);
        SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!MOVE_LOCKED_TITLE"), tile.LockedDescription);
    }

	public void OnClickBack()
	{
		// Ignores repeat presses, and presses made after a move was picked, until Populate clears
		// the flag.
		if (mSelected) return;
        mSelected = true;

        //pop ourselves off
        CloseScreen();
	}

	/*
		Tab Screen Support
	*/
    public void GenerateAsTab(WrestlerItem _w)
    {
        // Creates the wrestler tile before its mode is set below.
        Setup();

        mWrestler = _w;
        mWrestlerTile.TileMode = WrestlerTileMode.MoveMain; //moves tile mode

        mSSName.text = mWrestler.Form.Name;
        // Colours the subtitle from the first innate card, so the form needs at least one innate
        // card.
        mSSSubtitle.color = mWrestler.Form.InnateCards[0].GetGemColorForText();
        mSSSubtitle.text = mWrestler.Form.Title;

        Populate(true);
        IntroTween.Play();
    }

    /*
		Unity 
	*/
    public override void Setup()
    {
		WrestlerTilePrefab = LORNETIAPrefabManager.Instance.FixPrefab(WrestlerTilePrefab) as GameObject;
		mWrestlerTile = WrestlerTileRoot.InstantiateAsChild(WrestlerTilePrefab).GetComponent<WrestlerTileScript>();
	}

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        // Expects the push info to carry a WrestlerItem under "wrestler".
        mWrestler = info.Get<WrestlerItem>("wrestler");
        mWrestlerTile.TileMode = WrestlerTileMode.MoveMain; //moves tile mode

        mSSName.text = mWrestler.Form.Name;
        mSSSubtitle.color = mWrestler.Form.InnateCards[0].GetGemColorForText();
        mSSSubtitle.text = mWrestler.Form.Title;
        
        Populate(true);
        return base.PushRoutine(info);
    }

    public override IEnumerator PopRoutine()
    {
        return base.PopRoutine();
    }

    public override void OnFocus()
    {
        // Looks the wrestler up again by its group ID, so changes made in a child screen show when
        // focus returns. This needs mWrestler to be set already.
        mWrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestlerBySSGroupID(mWrestler.Form.SSGroup.ID);
        Populate(false);
        RefreshUpdatedInformation();
        base.OnFocus(); //needs to be called last or the back button press stuff will nuke me when I push a child screen
    }
}
