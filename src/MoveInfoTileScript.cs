/*
 * Displays one move as a detail tile with its name, description, cost, gem icon and upgrade
 * progress, all driven by the `MoveTileCell` assigned to it. `Start` creates a child
 * `MoveTileScript` from a prefab and adds some of that child's graphics to the set that is tinted
 * when the move is locked. Assigning `Cell`, directly or through `Populate`, only raises a dirty
 * flag. The next `Update` redraws the whole tile once. It branches on whether the cell is
 * unlocked, and for unlocked moves on whether the move is equipped for the cell's wrestler or
 * forced by `EquipOverride`.
 */
using UnityEngine;
using System;
using System.Collections;
using MisaFen;
using TMPro;
using UnityEngine.UI;
using LORNETIATextMeshProUGUI = TMPro.LORNETIATextMeshProUGUI;

public class MoveInfoTileScript : MonoBehaviour
{
	[SerializeField] private LORNETIATextMeshProUGUI MoveName;
	[SerializeField] private LORNETIATextMeshProUGUI MoveDesc;
	[SerializeField] private LORNETIATextMeshProUGUI MoveCost;
	[SerializeField] private Image GemIcon;
	[SerializeField] private Image UpgradeProgress;
	[SerializeField] private GameObject[] MoveCostObjs;
	
	[SerializeField] private Graphic[] GreyedOutOnLocked;
	[SerializeField] private Graphic[] MoveActiveColorGroup;
	[SerializeField] private Graphic[] GreyedOutOnUnlock;
	[SerializeField] private Graphic[] HideOnLocked;
	[SerializeField] private Color GreyedOutColor;
	[SerializeField] private AudioClip clickSound;
	[SerializeField] private bool EquipOverride;
	
	[Header("Move Tile")]
	[SerializeField] private GameObject MoveTileRoot;
	[SerializeField] private GameObject MoveTilePrefab;
	[SerializeField] private string[] MoveTileGreyedOutOnLocked;
	
	/// <summary>
	/// Set by the `Cell` setter and cleared by `Update`, so several assignments within one frame
	/// lead to a single redraw in the next `Update`.
	/// </summary>
	private MoveTileCell cell;
	private bool cellChanged;
	private Coroutine cellUpdateCoroutine;
	
	private MoveTileScript moveTile;
	
	private bool showUpgradeReady = true;
	private bool iconOnly = true;
	
	public LORNETIATextMeshProUGUI MoveDescription { get { return MoveDesc; } }

	public MoveTileScript MoveTile
	{
		get { return moveTile; }
	}
	
	public MoveTileCell Cell 
	{
		get { return cell; } 
		set { cell = value; cellChanged = true; } 
	}

	private void Start() 
	{
		// The result of `FixPrefab` replaces the serialized prefab reference before it is
		// instantiated.
		MoveTilePrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(MoveTilePrefab, false) as GameObject;
		moveTile = MoveTileRoot.InstantiateAsChild(MoveTilePrefab).GetComponent<MoveTileScript>();
		moveTile.CardType = MoveCardType.Manage;
        moveTile.SetSelectedStatus(false);

        // Builds a combined grey-out list: the serialized graphics first, then any child of the
        // new move tile whose name is in `MoveTileGreyedOutOnLocked` and that has a `Graphic`.
        // Names with no match are skipped. `SetGreyOutColor` only reaches the child graphics once
        // this has run.
        var greyedOutOnLockedList = new System.Collections.Generic.List<Graphic>();
        foreach (var item in GreyedOutOnLocked)
        {
            greyedOutOnLockedList.Add(item);
        }
        foreach (var item in MoveTileGreyedOutOnLocked)
        {
            var child = moveTile.gameObject.FindInChildren(item);
            if (child != null)
            {
                var graphic = child.GetComponent<Graphic>();
                if (graphic != null)
                {
                    greyedOutOnLockedList.Add(graphic);
                }
            }
        }
        GreyedOutOnLocked = greyedOutOnLockedList.ToArray();
	}

	public void OnButtonClick()
	{
		GetComponent<AudioSource>().PlayOneShot (clickSound);
		cell.OnClick();
	}
	
	public AbilityItem GetAbility()
	{
		return cell.ability;
	}
	
	public void Populate(MoveTileCell cell, bool showUpgradeReady = true, bool iconOnly = false)
	{
		// Goes through the property rather than the field, so `cellChanged` is set and the next
		// `Update` redraws.
		Cell = cell;
		this.showUpgradeReady = showUpgradeReady;
		this.iconOnly = iconOnly;
	}

	private void Update() 
	{
		if (cellChanged)
 		{
 			cellChanged = false;
 			
 			if (cell.unlocked)
 			{
 				MoveName.text = cell.ability.Form.Name + " " + LORNETIALocalization.Get("!!LV") + cell.ability.AbilityLevel;
 				MoveDesc.text = cell.ability.GetParsedDescription();
                // A still-pending `AppendMaxLevel` from an earlier redraw is stopped, so the
                // max-level suffix is added at most once to the name that was just set.
                if (cellUpdateCoroutine != null)
                {
                    StopCoroutine(cellUpdateCoroutine);
                    cellUpdateCoroutine = null;
                }
                if (cell.showMaxLevel)
                {
                    cellUpdateCoroutine = StartCoroutine(AppendMaxLevel());
                }
 			}
 			else
 			{
 				MoveName.text = cell.ability.Form.Name;
                
                //get descriptions
                string description = string.Empty;
                
                // Unlock levels of 3 or less use the older text key. For example, level 3 gives
                // `!!MOVE_LOCKED_OLD` with `<rarity>` replaced by "3", and level 4 gives
                // `!!MOVE_LOCKED` with "4".
                if (cell.ability_unlock_level <= 3)
                {
                    description = LORNETIALocalization.Get("!!MOVE_LOCKED_OLD").Replace("<rarity>", cell.ability_unlock_level.ToString());
                }
                else
                {
                    description = LORNETIALocalization.Get("!!MOVE_LOCKED").Replace("<rarity>", cell.ability_unlock_level.ToString());
                }
                MoveDesc.text = LORNETIALocalization.Get("!!MOVE_LOCKED_TITLE") + ". " + description;
 			}
 			
			if (!string.IsNullOrEmpty(cell.ability.Form.MoveCardIconTexture))
			{
				moveTile.AbilityIcon.sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(cell.ability.Form.MoveCardIconTexture, typeof(Sprite)) as Sprite;			
			}
			
            if (GemIcon != null)
            {
                GemIcon.sprite = Singleton<SharedSpritesHolder>.Instance.GetGemSprite(cell.ability.Form.CType);
            }
            
            moveTile.SetMoveColor(cell.ability.Form.CType);
            
            // `EquipOverride` makes the tile always look equipped, whatever the save data says.
            bool equip = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.IsCardEquiped(cell.ability, cell.wrestler);
            if(EquipOverride){
            	equip = true;
            }
 				
			if (cell.unlocked)
 			{
                MoveTile.ShowUpgradeReady(showUpgradeReady && cell.wrestler.IsMoveUpgradeAvailable(cell.ability));
                MoveTile.ShowLevelMax(cell.ability.IsAtMaxLevel(cell.wrestler));
				if (UpgradeProgress != null && UpgradeProgress.gameObject.activeInHierarchy)
                {
					// Maps level 1 to an empty bar and the top level to a full bar. With a max
					// level of 5, level 3 gives (3-1)/(5-1) = 0.5. A max level of 1 or less shows
					// a full bar and avoids dividing by zero.
					UpgradeProgress.fillAmount = cell.ability.Form.MaxLevel > 1 ? (float)(cell.ability.AbilityLevel - 1) / (cell.ability.Form.MaxLevel - 1) : 1f;
                }
				// Clears any grey tint from an earlier locked redraw before the unlocked colours
				// are applied.
				SetGreyOutColor(Color.white);
				foreach (var graphic in GreyedOutOnUnlock)
				{
					graphic.color = Color.white;
				}
				MoveName.color = cell.ability.Form.GetGemColorForText();
				
                // Unlocked moves show these graphics only while equipped, and the locked branch
                // always hides them.
                foreach (var graphic in HideOnLocked)
				{
					graphic.gameObject.SetActive(equip);
				}
                foreach (var graphic in MoveActiveColorGroup)
				{
					graphic.color = cell.ability.Form.GetGemColorForText();
				}
				if(!equip)
				{
					// GreyedOutOnUnlock was reset to white above; graphics shared with
					// MoveActiveColorGroup also received the gem colour before this tint.
					foreach(var graphic in GreyedOutOnUnlock)
		 			{
		 				graphic.color = GreyedOutColor;
		 			}
				}

				UpdateCost(true);
		 		
                MoveTile.SetLockedGroup(false);
 			}
 			else
 			{
                MoveTile.ShowUpgradeReady(false);
                MoveTile.ShowLevelMax(false);
                SetGreyOutColor(GreyedOutColor);
                
				foreach (var graphic in HideOnLocked)
				{
					graphic.gameObject.SetActive(false);
				}
				UpdateCost(false);

                MoveTile.SetLockedGroup(true);
 			}
 			
			// Runs for both branches; for locked cells `cell.unlocked` is false.
			MoveTile.ShowLevel(cell.unlocked, cell.ability.AbilityLevel);

            if (iconOnly)
            {
                MoveTile.SetIconOnly();
            }
		}
	}
	
	/// <summary>
	/// The cost text is written even when `_show` is false, so a valid `cell` is needed whenever
	/// this is called.
	/// </summary>
	public void UpdateCost(bool _show)
	{
        if (MoveCost != null)
        {
		    MoveCost.text = cell.ability.Cost1.ToString();
		}
		
		foreach (var costObject in MoveCostObjs)
		{
			costObject.SetActive(_show);
		}
	}
	
	/// <summary>
	/// Null entries are skipped, so grey-out slots that were left empty are tolerated.
	/// </summary>
	public void SetGreyOutColor(Color color)
	{
		foreach (var graphic in GreyedOutOnLocked)
		{
			if(graphic != null)
			{
				graphic.color = color;
			}
		}
	} 

	private IEnumerator AppendMaxLevel()
    {
        // if you don't have this delay, max level will not be shown.
        yield return null;
        // Reads the cell one frame after the redraw, so it uses whichever cell is current at that
        // time.
        MoveName.text += LORNETIALocalization.Get("!!MOVE_MAX_LEVEL").Replace("<max_level>", cell.ability.AbilityMaxLevel(cell.wrestler).ToString());
        // Clearing the handle tells the next redraw there is nothing to stop.
        cellUpdateCoroutine = null;
    }
}
