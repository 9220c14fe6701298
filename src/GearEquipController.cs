/*
 * Shows a popup for one gear slot of W. The popup lets the player equip the slot's token, or craft
 * it through a chain of recipes. PushRoutine reads the mode, slot state, W, slot index and slot
 * from the screen info. It seeds the Gears chain with the slot's own token and calls Populate,
 * which redraws every panel from State, Mode and the last entry of Gears. Equip and craft requests
 * go to the server, and their callbacks change State or Mode and call Populate again. A craft
 * first plays GearCraftSequence with input locked. Showing or hiding the craft body and the button
 * block is animated by AnimateSpacingChange, which runs one spacing coroutine at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MisaFen;

public class GearEquipController : PopupContentScreen {
  public	AudioClip	equipSound;

	public const string prefabName = "frontEnd_gear_equip";

	/// <summary>
	/// Selects the button set in RefreshButtons. OnFocus can switch it to MODE_EQUIP, and a
	/// successful equip sets MODE_EQUIPPED.
	/// </summary>
	public	enum PopupMode {
		MODE_EQUIPPED,
		MODE_EQUIP,
		MODE_CRAFT
	}

	/// <summary>
	/// Keys under which PushRoutine reads its inputs from ScreenInfo, so a caller must add its
	/// values under these same strings.
	/// </summary>
	public const string infoMode			= "mode";
	public const string gearSlot			= "gear_slot";
	public const string slotState			= "slot_state";
	public const string targetJaeger	= "jaeger_item";
	public const string targetIndex		= "targetIndex";

	[Header("Gear Equip")]
	[SerializeField]	private GameObject					goActiveGear;
	[SerializeField]	private GameObject					goCraftList;
	[SerializeField]	private GameObject					goCraftBody;
	[SerializeField]	private GameObject					goButtonBlock;

	/// <summary>
	/// Placeholders that take a block's place in the layout while SpacingCo scales that block.
	/// </summary>
	[SerializeField]	private LayoutElement				craftBlockSpaceholder;
	[SerializeField]	private LayoutElement				buttonBlockSpaceholder;
		/// <summary>
		/// Last visibility applied to each block. The Init flags let the first Populate set
		/// visibility at once, and later redraws animate only when the visibility changes.
		/// </summary>
		private bool isShowCraftBlock;
		private bool isShowCraftBlockInit;
		private bool isShowButtonBlock;
		private bool isShowButtonBlockInit;


	[SerializeField]	private GameObject					goCheckmark;

	[Header("Prefabs")]
	[SerializeField]	private GameObject					prefabItem;

	[Header("Gear Equip Detail")]
	[SerializeField]	private GameObject					imageRoot;
	[SerializeField]	private LORNETIATextMeshProUGUI			gearName;
	[SerializeField]	private LORNETIATextMeshProUGUI			gearCount;
	[SerializeField]	private LORNETIATextMeshProUGUI			gearStats;

	[Header("Gear Equip Tile")]
	[SerializeField]	private GameObject					goBtnFind;
	[SerializeField]	private GameObject					goBtnEquip;
	[SerializeField]	private LORNETIATextMeshProUGUI			textRequirement;
	[SerializeField]	private Button						btnEquip;

	[Header("Gear Craft Tile")]
	[SerializeField]	private GameObject					prefabCraftTile;
	[SerializeField]	private GameObject					recipeGrid;

	[Header("Gear Craft Tile Button")]
	[SerializeField]	private Button						btnCraft;
	[SerializeField]	private Image						imageCraftCurrency;
	[SerializeField]	private LORNETIATextMeshProUGUI			textCraftCost;

	[Header("Gear List Tile")]
	[SerializeField]	private GameObject					prefabGearTile;
	[SerializeField]	private GameObject					gearListRoot;
    [SerializeField]	private LayoutElement               craftBlockLayoutElement;


	[Header("Connectors")]
	[SerializeField]	private GameObject					Line1;
	[SerializeField]	private GameObject					Line2;

	[Header("Tween")]
	[SerializeField]	private UITweenController			CraftEffectTween;


		private PopupMode Mode;
		/// <summary>
		/// The first entry is the slot's own token, added by PushRoutine. Populate(entry) appends
		/// further entries, and RefreshCraftList and RefreshPopupAfterCraftSequence trim them. A
		/// Count of 1 or less means only the token is present.
		/// </summary>
		private List<RewardEntry> Gears = null;
		private GearSlot Gear;
		private GearSlotState State;
		private WrestlerItem W;
		private int Index;
		/// <summary>
		/// Set by Populate from the last entry of Gears. PopulateCraftBodyPanel and OnTapCraft read
		/// it.
		/// </summary>
		private RecipeData Recipe;

		// refreshing
		private bool closeOnEquipRefresh;

		// display item
		private RewardEntry TargetGear;

		// temp list
		private List<RosterSuperstarGearCraftTileScript> gearCraftTileList;





#region refreshing

	private void Start() {
	}

	public override void OnFocus() {
		// State is read again from data each time the popup regains focus. Only the two equip
		// states force MODE_EQUIP, and any other state leaves Mode as it was.
		this.State = JaegerGearDataDataManager.GetGearSlotState(W, Index, Gear);
		switch (this.State) {
				case GearSlotState.GEAR_EQUIP:
				case GearSlotState.GEAR_LOCKED_EQUIP:
						Mode = PopupMode.MODE_EQUIP;
				break;
		}

		// A null argument redraws without adding to the chain.
		Populate(null);
		base.OnFocus();
	}

	public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
	{
		SetTitle( LORNETIALocalization.Get("!!GEAR_EQUIP_POPUP_HEADER") );
		Mode		= info.TryGet<PopupMode>(infoMode);
		State		= info.TryGet<GearSlotState>(slotState);
		W			= info.TryGet<WrestlerItem>(targetJaeger);
		Index		= info.TryGet<int>(targetIndex);
		Gear		= info.TryGet<GearSlot>(gearSlot);

		// ------------------------------------------------------
		try {
			// If building the entry throws ArgumentException, the rest of the block is skipped,
			// including the first Populate.
			TargetGear = new RewardEntry( Gear.GearCurrency.CurrencyID );

			if( TargetGear.ItemRewarded.Currency != null ) {
				// The owned amount is filled in only when the reward is a currency.
				TargetGear.Amount		= PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(TargetGear.ItemRewarded.GetItemID());
			}

			// An existing list is kept, and the token is appended to it.
			if( Gears == null ) {
				Gears = new List<RewardEntry>();
			}

			Populate(TargetGear);
		} catch(System.ArgumentException) {
		}

		return base.PushRoutine(info);
	}

	/** called when gear list has any changes */

	public void Populate(RewardEntry _gear) {
		W.PopulatePersistentBuffs();

		bool display_craftblock = false;

		//---

		if( _gear != null ) {
			// Appending makes _gear the new end of the chain, so its recipe drives the craft body
			// below.
			Gears.Add(_gear);
		}


		// ------------------------------------------------------
		// requirement text, and checkmark when completed
		bool equipped = false;

		// Locked states show the unlock condition text, and the remaining states other than
		// EQUIPPED hide it. EQUIPPED leaves the text's visibility as it was.
		switch( State ) {

			case GearSlotState.GEAR_LOCKED_CRAFT:
			case GearSlotState.GEAR_LOCKED_EQUIP:
			case GearSlotState.GEAR_LOCKED_FIND:
				textRequirement.gameObject.SetActive(true);
				textRequirement.text = Gear.Unlock.GetConditionText();
				break;

			case GearSlotState.GEAR_EQUIPPED:
				equipped = true;
				break;

			default:
				textRequirement.gameObject.SetActive(false);
				break;

		}

		if ( equipped ) {
			goActiveGear.SetActive(true);
			goCraftList.SetActive(false);

			display_craftblock = false;

			// RefreshPopupAfterEquip sets the flag. It is cleared before closing, so only the
			// first redraw after an equip closes the screen.
			if(closeOnEquipRefresh) {
				closeOnEquipRefresh = false;
				CloseScreen();
			}

		} else {
			// The detail tile shows while only the slot token is in the chain, and the craft list
			// replaces it once crafting has gone deeper.
			goActiveGear.SetActive( Gears.Count <= 1 );
			goCraftList.SetActive( Gears.Count > 1 );


			// ------------------------------------------------------
			// if craft multi
			if( Gears.Count > 1 ) {
				PopulateCraftListPanel();
			}



			// ------------------------------------------------------
			// populate gear components
			int equipBalance = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(TargetGear.ItemRewarded.GetItemID());
			int equipCost    = Gear.GearCurrency.CurrencyAmount;
			bool equipUnlock = Gear.Unlock.IsUnlocked(W);
			bool canCraft    = DataManager<RecipeDataManager, RecipeData>.Instance.CanCraft(Gear.GearCurrency.CurrencyID);

			string product_id = string.Empty;

			// The recipe comes from the last chain entry. Crafting is ruled out when there is no
			// entry, no recipe, or a recipe with no inputs.
			if(Gears.Count > 0) {
				product_id =  Gears[Gears.Count-1].ItemRewarded.GetItemID();
				Recipe = DataManager<RecipeDataManager, RecipeData>.Instance.GetRecipe(product_id);

				if(Recipe == null || Recipe.Input == null) {
					canCraft = false;
				}
			} else {
				canCraft = false;
			}

			bool showEquipResource = false;
			// The craft body appears only when the player is short. For example, with a cost of 3
			// and 1 owned, and a recipe that has inputs, it shows; with 3 owned it stays hidden.
			if (equipBalance < equipCost && canCraft) {
				showEquipResource = true;
			}

			display_craftblock = showEquipResource;

			if( showEquipResource ) {
				PopulateCraftBodyPanel(product_id);
			}

		}

		// Buttons, name, count and token image are redrawn on every Populate, whichever branch
		// ran.
		RefreshButtons();
		UpdateTokenDescription();

		// reload image
		AttachTokenImage(imageRoot, TargetGear);

		gearStats.text = Gear.GetGearBenefitDescription(W, this.Index);


		// ------------------------------------------------------
		// animate - hide/show CraftBlock
		if( !isShowCraftBlockInit ) {
			// The first call sets the craft body directly, and later calls animate it only when
			// its visibility flips.
			isShowCraftBlockInit = true;
			isShowCraftBlock = display_craftblock;
			goCraftBody.SetActive(display_craftblock);

		} else {
			if( display_craftblock != isShowCraftBlock ) {
				isShowCraftBlock = display_craftblock;
				AnimateSpacingChange(goCraftBody, craftBlockSpaceholder, display_craftblock);
			}

		}

	}

	protected void RefreshButtons() {
		// This local shadows the field of the same name, and "this." below refers to the field.
		bool isShowButtonBlock = true;

        switch ( Mode ) {
				case PopupMode.MODE_EQUIP:
						goCheckmark.SetActive(false);
						// Equip is offered only while the chain holds just the slot token; once it
						// holds more, Find is offered instead.
						bool isEmptyGearList = (Gears.Count <= 1);
						goBtnEquip.SetActive(isEmptyGearList);
						goBtnFind.SetActive(!isEmptyGearList);

		                if(isEmptyGearList) {
		                    // The Equip button stays visible but can be pressed only when W meets
		                    // the slot's unlock condition.
		                    btnEquip.interactable = Gear.Unlock.IsUnlocked(W);
		                }
		        break;

		        case PopupMode.MODE_CRAFT:
						goBtnFind.SetActive( false );
						goCheckmark.SetActive (false);
						goBtnFind.SetActive(true);
						goBtnEquip.SetActive(false);
		        break;


		        case PopupMode.MODE_EQUIPPED:
		                goCheckmark.SetActive (true);
		                goBtnFind.SetActive (false);
		                goBtnEquip.SetActive (false);
										// In the equipped state the whole button block is hidden.
										isShowButtonBlock = false;
		        break;

		}



		// ------------------------------------------------------
		// animate - hide/show ButtonBlock
		if( !isShowButtonBlockInit ) {
			// Same pattern as the craft block: set directly the first time, and animate only on
			// later changes.
			isShowButtonBlockInit = true;
			this.isShowButtonBlock = isShowButtonBlock;
			goButtonBlock.SetActive(isShowButtonBlock);

		} else {
			if( isShowButtonBlock != this.isShowButtonBlock ) {
				this.isShowButtonBlock = isShowButtonBlock;
				AnimateSpacingChange(goButtonBlock, buttonBlockSpaceholder, isShowButtonBlock);
			}

		}

	}

	private void CleanupChildsInScrollView(GameObject _root) {
		// Each redraw rebuilds its tiles from scratch.
		_root.transform.DestroyAllChildren();
	}

	/// <summary>
	/// Keeps the entries before the index, then re-appends the entry at the index, so that entry
	/// becomes the end of the chain. For example, [A,B,C,D] with index 1 becomes [A], then
	/// Populate(B) gives [A,B]. The index must lie within Gears.
	/// </summary>
	public void RefreshCraftList(int _top_layer_index) {
		RewardEntry right_most_jaeger_gear = Gears[_top_layer_index];

		List<RewardEntry> temp = new List<RewardEntry>();
		for( int i=0; i<_top_layer_index; ++i) {
			temp.Add(Gears[i]);
		}
		Gears = temp;

		Populate(right_most_jaeger_gear);
	}



	public void PopulateCraftListPanel() {
		CleanupChildsInScrollView(gearListRoot);

		if( Gears.Count <= 1 ) {
			goCraftList.SetActive(false);

		} else {
			goCraftList.SetActive(true);

			// Tiles are laid out from the end of the chain back to the slot token. Index 0 gets no
			// arrow, and the tile for the last entry is flagged by the fourth Init argument.
			for(int i = Gears.Count-1; i >= 0; --i) {
				bool has_arrow = ( i == 0 ) ? false : true;

		        GameObject item		= gearListRoot.InstantiateAsChild(prefabGearTile);
		        item.transform.localPosition = Vector3.zero;

		        item.SetActive(true);

		        RosterSuperstarGearTileScript script = item.GetComponent<RosterSuperstarGearTileScript>();

		        if(script != null) {
		            script.Init( Gears[i].ItemRewarded.GetItemID() , i, has_arrow, (i == Gears.Count-1), Gear.GearCurrency.CurrencyAmount);
		        }
			}
		}

	}

	public void PopulateCraftBodyPanel(string currency_id) {
				// The button's enabled state comes from CanCraftNow, and the body is still drawn
				// when it is false.
				bool canCurrentlyCraft = DataManager<RecipeDataManager, RecipeData>.Instance.CanCraftNow(currency_id);

		btnCraft.interactable = canCurrentlyCraft;
		CleanupChildsInScrollView(recipeGrid);

		// temp list for animation
		if(gearCraftTileList == null) {
			gearCraftTileList = new List<RosterSuperstarGearCraftTileScript>();
		}

		// Cleared so that GearCraftSequence plays effects only for tiles of the current recipe.
		gearCraftTileList.Clear();


		int index = 0;

		// Needs the Recipe resolved by Populate. Inputs without currency data are skipped.
		// Soft-currency inputs fill the cost icon and text, so the last such input wins, and every
		// other input becomes a tile.
		foreach(ItemDataStrings _gear in Recipe.Input) {
			CurrencyData entry = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(_gear.CurrencyID);

			if( entry == null ) {
				continue;
			}

			if( entry.CurrencyCategory == ItemCategory.SoftCurrency ) {
				// soft currency
				try {
					RewardEntry temp = new RewardEntry(_gear.CurrencyID, _gear.CurrencyAmount);
					temp.LoadItemTextureToImage(imageCraftCurrency);
				} catch(System.ArgumentException) {
				}

				textCraftCost.text = _gear.CurrencyAmount.ToString();

			} else {
				// gear
				GameObject item = recipeGrid.InstantiateAsChild(prefabCraftTile);
				item.SetActive(true);

				RosterSuperstarGearCraftTileScript script = item.GetComponent<RosterSuperstarGearCraftTileScript>();
				if(script != null) {
					// visual index
					++index;

					bool has_arrow = true;
					// The last tile of each 4-wide row gets no arrow.
					if((index % 4) == 0) {	// 4 col grid
						has_arrow = false;
					}

					// This compares against every recipe input, soft currency included. For
					// example, with inputs [soft, g1, g2], tile g2 has index 2, so 3 == 3 and it
					// gets no arrow.
					if(Recipe.Input.Length == index + 1) {
						has_arrow = false;
					}


					script.Init(W, _gear, has_arrow);

					gearCraftTileList.Add(script);
				}
			}
		}

		// ------------------------------------------------------
		Line1.SetActive( index > 0 );
		// The second connector shows only when tiles reach a second row, that is, more than 4
		// tiles.
		Line2.SetActive( index > 4 );


		// 140 fits one row of tiles, and 260 is used for anything larger.
		craftBlockLayoutElement.minHeight = (index <= 4) ? 140 : 260;


	}
#endregion


	private void UpdateTokenDescription() {
		string gear_desc    = string.Empty;
		int own_gear_count  = 0;

		// Title
		gearName.text       = TargetGear.ItemRewarded.GetItemName();

		// The owned count line is shown only for currency items and cleared otherwise.
		if(TargetGear.ItemRewarded.Currency != null ) {
			own_gear_count = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(TargetGear.ItemRewarded.GetItemID());
			// Gear Description
			gearCount.text = LORNETIALocalization.Get("!!OWN")+": x"+own_gear_count.ToString();
		} else {
			gearCount.text = string.Empty;
		}
	}

	#region gear images
	private void AttachTokenImage(GameObject _root, RewardEntry _target_gear) {
	    // Each call adds a new tile under _root.
	    GameObject itemTileGo = _root.transform.InstantiateAsChild(prefabItem);
	    ItemTileScript script = itemTileGo.GetComponent<ItemTileScript>();

			// Uses Unity's object-to-bool conversion, which is false for a missing component.
			if ((bool)script) {
					script.Populate(_target_gear);
			}
	}

	private void OnClickToken(InventoryTileScript tile) {

	}
	#endregion

	public void OnTapCraftFromGearTile(ItemDataStrings _gear) {
		// The ArgumentException catch skips the redraw as well when building the entry throws.
		try {
			RewardEntry temp = new RewardEntry(_gear.CurrencyID, _gear.CurrencyAmount);
			Populate(null);

		} catch(System.ArgumentException) {
		}
	}


	public void OnTapCraft() {
		// No request is sent until Populate has found a recipe.
		if( Recipe != null ) {
			RecipeDataManager.CurrencyCraft(Recipe.ID, ServercallBlockCompleteCallback);
		}
	}

	private bool ServercallBlockCompleteCallback(ICMPMessageType messageType) {
		ICMessageResponse response = ICMultiplayer.Instance.GetMessageResponse(messageType);
		// Only a response with a negative error code counts as failure. A missing response is
		// treated as success.
		if (response != null && response.errorCode < 0) {
			return false;
		}

		RefreshPopupAfterCraft(true, null);

		return true;
	}

	public void OnTapEquip() {
		// Records analytics with cost 0 before the equip request.
		WPAnalyticsManager.Instance.TakeCharacterStatsSnapshot(W);
		WPAnalyticsManager.Instance.SetCharacterUpgradeCost(0); // not applicable

		RosterSuperstarGearController.EquipGear(W.Form.ID, Index, RefreshPopupAfterEquip);

		// Redraws at once with the current state, before the server has answered.
		Populate(null);
	}

	private void RefreshPopupAfterEquip(bool success, Dictionary<string, object> dict) {
		// On failure nothing changes. On success the redraw sees State EQUIPPED with
		// closeOnEquipRefresh set, so Populate closes the screen.
		if(success) {
			this.State = GearSlotState.GEAR_EQUIPPED;
			Mode = PopupMode.MODE_EQUIPPED;
			closeOnEquipRefresh = true;

			Populate(null);

			LORNETIASoundPlayer.Instance.PlayOneShot(equipSound);
		}
	}

	private void RefreshPopupAfterCraft(bool success, Dictionary<string, object> dict) {
		if(success) {
			// The redraw happens at the end of the animation, not here.
			StartCoroutine(GearCraftSequence());
		}
	}

	private void RefreshPopupAfterCraftSequence(){
		// After a craft the popup returns to equip mode for the next redraw.
		Mode = PopupMode.MODE_EQUIP;
		// Removes the crafted item from the end of the chain, so the next redraw works on the item
		// before it. The slot's own token stays, since the slot may still need more of it.
		if (Gears.Count > 1) {
			Gears.RemoveAt(Gears.Count - 1);
		}

		Populate(null);

				LORNETIASoundPlayer.Instance.PlayOneShot(equipSound);
	}

	// Find More Button
	public void OnTapFind() {
	    UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
			// The find-item screen receives the token being displayed.
			info.Add("target_currency", TargetGear);

		UIManager.Instance.QueuePush("frontEnd_find_item", info);
	}




#region animation related
    public void AnimateSpacingChange(GameObject block, LayoutElement spaceholder, bool isShow) {
        // The craft block and the button block share this one handle, so starting either animation
        // stops any spacing animation still running.
        if (spacingCo != null) {
            StopCoroutine(spacingCo);
        }
        spacingCo = StartCoroutine(SpacingCo(block, spaceholder, isShow));
    }
    private Coroutine			spacingCo;

    /// <summary>
    /// While animating, the block is taken out of layout and scaled on Y between 0 and 1, and the
    /// placeholder's height runs between 0 and the block's height. The placeholder's image fades
    /// out when showing and fades in when hiding.
    /// </summary>
    public IEnumerator SpacingCo(GameObject block, LayoutElement spaceholder, bool isShow) {
        float targetHeight = 0;
        float startingHeight = 0;

        if(isShow) {
            targetHeight = block.GetComponent<RectTransform>().GetHeight();
        } else {
            startingHeight = block.GetComponent<RectTransform>().GetHeight();
        }

        Color baseColor = spaceholder.GetComponent<Image>().color;
        Color staringColor = new Color(baseColor.r, baseColor.g, baseColor.b, !isShow ? 0 : 1);
        Color targetColor = new Color(baseColor.r, baseColor.g, baseColor.b, !isShow ? 1 : 0);

        block.SetActive(true);
        block.GetComponent<LayoutElement>().ignoreLayout = true;
        spaceholder.ignoreLayout = false;

        float timePassed = 0;
        // 0.2 seconds in total.
        float timeTotal = 0.2f; // 10 frames of animation - 0.16667 for 60fps (60fps/10) -> 0.2

        while(timePassed < timeTotal) {
            timePassed += Time.deltaTime;
            float pct = timePassed / timeTotal;

            // ease in-out
            float t = timePassed / (timeTotal / 2f);
            // Quadratic ease-in-out, with t running from 0 to 2. For example, at 0.05 s t is 0.5
            // and pct is 0.125; at 0.15 s t is 1.5 and pct is 0.875.
            if (t < 1f) {
                pct = 0.5f * t * t;
            } else {
                t -= 1f;
                pct = -0.5f * (t * (t - 2f) - 1f);
            }

            block.transform.localScale = new Vector3(1, Mathf.Lerp( (!isShow) ? 1 : 0,
                                                    (!isShow) ? 0 : 1,
                                                    pct),
                                                     1);


            spaceholder.minHeight = Mathf.Lerp(startingHeight, targetHeight, pct);
            spaceholder.preferredHeight = Mathf.Lerp(startingHeight, targetHeight, pct);
            spaceholder.GetComponent<Image>().color = Color.Lerp(staringColor, targetColor, pct);

            // Waits one frame.
            yield return 0;
        }

        // The exact end values are set here, because the last frame's pct need not land on 1.
        block.transform.localScale = new Vector3(1, !isShow ? 0 : 1, 1);
        spaceholder.minHeight = targetHeight;
        spaceholder.preferredHeight = targetHeight;
        spaceholder.GetComponent<Image>().color = targetColor;

        // In either direction the placeholder ends fully transparent and does not catch raycasts,
        // since it leaves the layout next.
        var img = spaceholder.GetComponent<Image>();
        if (img != null) {
            img.color = new Color(baseColor.r, baseColor.g, baseColor.b, 0);
            img.raycastTarget = false;
        }

        spaceholder.ignoreLayout = true;
        block.GetComponent<LayoutElement>().ignoreLayout = false;

        // The block goes back into layout and ends inactive when hidden.
        block.SetActive(isShow);
    }
#endregion




#region gear craft sequence
		// crafting sequence animation
	private IEnumerator GearCraftSequence(bool refreshOnComplete = true) {
		// gear craft sequence
		InputLock.Lock();

		// spread the tile effects over a fixed time
		int numCraftItems = gearCraftTileList.Count;
		float craftEffectTime = 0.5f;
		// The tile effects share 0.5 seconds. For example, 4 tiles play one every 0.125 seconds.
		float craftEffectDelay = craftEffectTime / numCraftItems;

		for(int i = 0; i < gearCraftTileList.Count; ++i) {
			yield return new WaitForSeconds(craftEffectDelay);
			gearCraftTileList[i].CraftEffectTween.Play();
		}

		// After the tiles, a 0.5 second pause, then the main effect, then 1 second before the
		// redraw.
		yield return new WaitForSeconds(0.5f);
		CraftEffectTween.Play();

		yield return new WaitForSeconds(1f);

		// The test path passes false, so the animation plays without changing the chain.
		if(refreshOnComplete) {
			RefreshPopupAfterCraftSequence();
	  }

		// Input stays locked for the whole sequence and is released here.
		InputLock.Unlock();
	}
#endregion












	void Update() {
		// Inspector test toggles are reset as soon as they are seen, so each tick triggers its
		// animation once.
		if( TEST_CRAFT_ANIM ) {
			TEST_CRAFT_ANIM = false;

			StartCoroutine(GearCraftSequence(false));		// do not refresh at the end
		}

		if( TEST_SPACING_ANIM ) {
            TEST_SPACING_ANIM = false;

            // The spacing test toggles the button block to the opposite of its current state.
            bool show = !goButtonBlock.activeInHierarchy;
            AnimateSpacingChange(goButtonBlock, buttonBlockSpaceholder, show);
        }
	}


	public bool TEST_CRAFT_ANIM;
	public bool TEST_SPACING_ANIM;
}
