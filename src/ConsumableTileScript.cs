/*
 * Drives one consumable slot tile across the equip, inventory, prep, battle and HUD modes.
 * Populate stores the consumable and the mode, works out the count shown from the saved currency
 * balance and usage limits, and sets the icons and the warning. It then ends in RefreshIconState,
 * which plays the selection tweens and grays the tile according to the static SelectedTile that
 * every tile shares. OnClickConsumable changes that shared selection or, from an inventory tile,
 * writes the consumable into the saved equip list at SelectedSlot, then asks any open slot or use
 * controller to refresh. An equip slot must therefore be selected before an inventory tile is
 * clicked.
 */
using MisaFen;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public  class ConsumableTileScript : MonoBehaviour {

    public Image mainIcon;
    public Image smallviewIcon;
    public LORNETIATextMeshProUGUI[] amountText;
    public Image PlusIcon;

    public Image[] FxIcons;

    public GameObject EquipedObject;
    public GameObject StackObject;
    public Image IconForUseSprite;
    public GameObject WarningIcon;

    public GameObject SmallViewStackObject;

    public GameObject SmallViewGroup;
    public GameObject ShatterFX;

    //Lists of inactive stuff
    public GameObject[] SetInactiveObjects;
    public Image[] SetInactiveImages;
    public LORNETIATextMeshProUGUI[] SetInactiveLabels;
    public Color SetInactiveColor;
    public Color SetActiveColor;

    public UITweenController SetSelectedTween;
    public UITweenController SetSelectedEmptyTween;
    public UITweenController SetUnselectedTween;
    public UITweenController QuickPulseTween;
    public UITweenController UseConsumableTween;
    public UITweenController LoopingSelectedTween;

    /// <summary>
    /// The mode decides which count Populate shows and whether the tile takes part in selection;
    /// only EquipSlot and Battle tiles react to SelectedTile.
    /// </summary>
    public ConsumableTileMode TileMode = ConsumableTileMode.EquipSlot;
    public int SlotNum;

    public ConsumableData  Consumable = null;
    /// <summary>
    /// This is the count shown on the tile. Populate assigns it only when Consumable is set, so an
    /// empty tile keeps its last value.
    /// </summary>
    public int EquipAmount;

    public AudioClip clickSound;

    private ConsumablesSlotScript ConsumableEquipController;    //Current controller's parent idea, for linking to the equip controller as child

    /// <summary>
    /// These are shared by all tiles, so at most one tile is selected at a time. SelectedSlot is
    /// the index into the saved SelectedConsumableIDs that inventory clicks write to.
    /// </summary>
    public static ConsumableTileScript  SelectedTile;
    public static int                    SelectedSlot;

    //If its selected but not instantly
    private bool                         IsSelected = false;



    /// <summary>
    /// A slotNum of -1 keeps the existing SlotNum; in Battle mode the raw slotNum argument also
    /// indexes team 0's consumables, so it must be a real slot there.
    /// </summary>
    public void Populate(ConsumableData data, ConsumableTileMode tileMode, int slotNum = -1, bool isSelected = false) {
        // The controller is looked up only while this field is still null. It stays null when that
        // screen is not open, and OnClickConsumable then skips it.
        if (ConsumableEquipController == null) {
            ConsumableEquipController = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<ConsumablesSlotScript>();
        }

        if (slotNum != -1) {
            SlotNum = slotNum;
        }

        // The shared selection is set before RefreshIconState runs at the end of this method, so
        // this tile plays its selected tween during this call.
        if (isSelected) {
            SelectedTile = this;
            SelectedSlot = SlotNum;
        }
        TileMode = tileMode;
        Consumable = data;

        if (Consumable != null) {
            // This is the total owned, read from the player's balance of this consumable's
            // currency.
            int totalAmount = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(Consumable.ConsumableCurrency.ID);
            switch (tileMode) {
                case ConsumableTileMode.Battle:
                    EquipAmount = (int)WPGame.Instance.Teams[0].Consumables[slotNum].count;
                    break;
                case ConsumableTileMode.PrepInventory:
                    EquipAmount = totalAmount;
                    break;
                default:
                    // The equip count is the owned amount capped by the faction feud limit or the
                    // general per-type limit. For example, a limit of 3 with 5 owned shows 3, and
                    // 0 owned shows 0. If a feud is flagged but none is current, EquipAmount keeps
                    // its previous value.
                    if (PlayerInfoScript.Instance.StateData.IsFactionFeud) {
                        if (FactionFeudManager.Instance.curFactionFeud != null) {
                            EquipAmount = Mathf.Min(FactionFeudManager.Instance.curFactionFeud.consumableLimit, totalAmount);
                        }
                    }
                    else {
                        EquipAmount = Mathf.Min(MiscParams.ConsumableUsageLimitPerType, totalAmount);
                    }
                    break;
            }

            if(amountText.Length > 0) {
                foreach(var text in amountText) {
                    if(text != null)
                        text.text = EquipAmount.ToString();
                }
                // Stack counters are hidden on HUD tiles, and the EquipSlot check below hides the
                // small-view counter again for equip slots.
                StackObject.SetActive(!(tileMode == ConsumableTileMode.BattleHud));
                SmallViewStackObject.SetActive(!(tileMode == ConsumableTileMode.BattleHud));
            }


            if (EquipAmount == 0 && tileMode == ConsumableTileMode.EquipSlot) {
                SetTileGrayedOut();
            }


            if (tileMode == ConsumableTileMode.EquipSlot) {
                SmallViewStackObject.SetActive(false);
            }

            Consumable.ConsumableCurrency.LoadTextureToImage(mainIcon);
            Consumable.ConsumableCurrency.LoadTextureToImage(IconForUseSprite);
            // Every effect icon gets the same ability sprite from LoadGemSprites.
            foreach(var icon in FxIcons) {
                LoadGemSprites(icon);
            }

            // Equip slots never show the warning; the other modes show it when IsUseful reports
            // false.
            if (tileMode == ConsumableTileMode.EquipSlot)
                WarningIcon.SetActive( false );
            else
                WarningIcon.SetActive( !Consumable.IsUseful() );
        }
        else {
            // An empty tile clears its icon and hides its counters, effect icons and warning.
            // RefreshIconState then shows the plus icon outside Battle mode.
            mainIcon.sprite = null;

            StackObject.SetActive(false);
            SmallViewStackObject.SetActive(false);

            foreach(var FxIcon in FxIcons)
                FxIcon.gameObject.SetActive(false);

            WarningIcon.SetActive( false );
        }
        RefreshIconState();
    }

    public void OnClickConsumable() {
        if (TileMode == ConsumableTileMode.EquipSlot) {
            // Clicking an equip slot first repopulates the previously selected slot from the saved
            // ID at its index. An inventory preview that was never saved, because none were owned,
            // thus reverts to what is actually equipped.
            if (SelectedTile != null) {
                var selectedConsumableIDs = PlayerInfoScript.Instance.SaveData.PlayerData.SelectedConsumableIDs;
                ConsumableData data = DataManager<ConsumableDataManager, ConsumableData>.Instance.GetData(selectedConsumableIDs[SelectedSlot],true);
                SelectedTile.Populate(data, ConsumableTileMode.EquipSlot);
            }
            SelectedTile = this;
            SelectedSlot = SlotNum;
        }
        //Conditional in case you re-intentionally-select your tile in the inventory
        else if (TileMode == ConsumableTileMode.PrepInventory) {
            // A consumable already equipped in any slot can't be equipped again, and the click
            // ends here with no refresh or sound.
            if (IsEquipped() == true) {
                return;
            }
            // SelectedTile must already be set here. It shows this consumable as an EquipSlot
            // preview even when none are owned, but the saved list changes only when at least one
            // is owned.
            SelectedTile.Populate( Consumable, ConsumableTileMode.EquipSlot );
            int amount = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(Consumable.ConsumableCurrency.ID);
            if (amount > 0) {
                PlayerInfoScript.Instance.SaveData.PlayerData.SelectedConsumableIDs[SelectedSlot] = Consumable.ID;
            }
        }
        else if (TileMode == ConsumableTileMode.Battle) {
            SelectedTile = this;
            SelectedSlot = SlotNum;
        }

        // Both controllers are optional, and each is refreshed only when its screen is found.
        if (ConsumableEquipController != null) {
            ConsumableEquipController.RefreshAllIconStatus();
            ConsumableEquipController.UpdateSelectedDescription();
        }
        ConsumablesUseController equipController = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<ConsumablesUseController>();
        if (equipController != null) {
            equipController.RefreshAllIconStatus();
            equipController.UpdateSelectedDescription();
        }

        LORNETIASoundPlayer.Instance.Play( clickSound );
    }

    //Refreshes the tile based on the current selected tile, usually after an external event.
    public void RefreshIconState() {
        // Selection visuals apply only to EquipSlot and Battle tiles.
        if (TileMode == ConsumableTileMode.EquipSlot || TileMode == ConsumableTileMode.Battle) { 
            if (SelectedTile == this) {
                if (Consumable == null) {
                    SetSelectedEmptyTween.Play();
                }
                else {
                    // When SetSelectedTween finishes, it calls PlayAnimIfSelected, which starts
                    // the looping tween.
                    SetSelectedTween.PlayWithCallback(new EventDelegate.Callback(PlayAnimIfSelected), true);
                }
                IsSelected = true;
                SetTileNotGrayed();
            }
            else if (SelectedTile != this) {

                // IsSelected remembers the previous state. The unselected tween therefore plays
                // once, on the refresh where the tile loses selection, and not on every refresh of
                // a tile that was never selected.
                if (IsSelected) {
                    LoopingSelectedTween.StopAndReset();
                    SetUnselectedTween.Play();
                }

                IsSelected = false;
                SetTileGrayedOut();
            }
        }

        bool isConsumableActive = (Consumable != null);
        // The stack counter appears only on a filled tile outside PrepDisplay and BattleHud. The
        // plus icon marks an empty tile in every mode except Battle.
        bool isNormalModeTile = (TileMode == ConsumableTileMode.PrepDisplay || TileMode == ConsumableTileMode.BattleHud);

        StackObject.SetActive(isConsumableActive && !isNormalModeTile);
        if(TileMode == ConsumableTileMode.Battle) {
            PlusIcon.gameObject.SetActive(false);
        } else {
            PlusIcon.gameObject.SetActive(!isConsumableActive);
        }
        mainIcon.gameObject.SetActive(isConsumableActive);

        // Inventory tiles show the equipped marker when their consumable sits in any saved slot.
        bool equipObjActive = TileMode == ConsumableTileMode.PrepInventory && IsEquipped();
        EquipedObject.SetActive(equipObjActive);
    }

    private void PlayAnimIfSelected() {
        // The tween callback can arrive after the selection has moved to another tile, so the loop
        // starts only if this tile is still selected.
        if (IsSelected) {
            LoopingSelectedTween.Play();
        }
    }

    private bool IsEquipped() {
        // This reads Consumable.ID, so Consumable must be non-null when it is called.
        bool isEquipped = PlayerInfoScript.Instance.SaveData.PlayerData.SelectedConsumableIDs.Contains(Consumable.ID);
        return isEquipped;
    }

    private void LoadGemSprites(Image icon) {
        // The icon is shown in both branches. When the ability has no move card texture, the
        // icon's sprite is cleared instead.
        AbilityData ability = Consumable.ConsumableAbility;
        if (string.IsNullOrEmpty(ability.MoveCardIconTexture) == false) {
            icon.gameObject.SetActive(true);
            icon.sprite = LORNETIAResourceManager.Instance.LoadResource(ability.MoveCardIconTexture, typeof(Sprite)) as Sprite;
        }
        else {
            icon.gameObject.SetActive( true );
            icon.sprite = null;
        }
    }

    /// <summary>
    /// SetInactiveObjects are shown while the tile is grayed and hidden again by SetTileNotGrayed.
    /// Null entries in all three arrays are skipped.
    /// </summary>
    public void SetTileGrayedOut() {
        foreach(var obj in SetInactiveObjects) {
            if(obj != null) {
                obj.SetActive(true);
            }
        }
        foreach(var image in SetInactiveImages) {
            if(image != null) {
                image.color = SetInactiveColor;
            }
        }
        foreach(var label in SetInactiveLabels) {
            if(label != null) {
                label.color = SetInactiveColor;
            }
        }
    }

    /// <summary>
    /// This undoes SetTileGrayedOut step for step, restoring SetActiveColor.
    /// </summary>
    public void SetTileNotGrayed() {
        foreach(var obj in SetInactiveObjects) {
            if(obj != null) {
                obj.SetActive(false);
            }
        }
        foreach(var image in SetInactiveImages) {
            if(image != null) {
                image.color = SetActiveColor;
            }
        }
        foreach(var label in SetInactiveLabels) {
            if(label != null) {
                label.color = SetActiveColor;
            }
        }
    }

    public void PlayUseAnimation() {
        UseConsumableTween.Play();
    }

}
