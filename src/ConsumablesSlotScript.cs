/*
 * Runs the pre-battle consumable screen: the player's and opponent's wrestler blades, the three
 * equipped slots, and a scrolling list of owned consumables with details of the selected one.
 * PushRoutine builds the wrestlers, slots, description and list in that order. OnFocus repeats all
 * but the wrestlers after re-cleaning and auto-equipping the saved selection through
 * ConsumableSelectionManager, so a return to this screen reflects any change in owned amounts. The
 * selection is the static ConsumableTileScript.SelectedTile, shared between the tiles and this
 * screen. Going back can raise a warning when an equipped consumable is not useful, with an
 * opt-out stored in the player's warning flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using MisaFen;

public class ConsumablesSlotScript : UIScreen
{
    public const string prefabName = "frontEnd_consumables_slot";
    /// <summary>
    /// Key under which the opening screen passes the player wrestler count.
    /// </summary>
    public const string infoPlayerWrestlerCount = "PlayerWrestlerCount";

    [Header("Consumable Panel")]
    public UITweenController ShowListTween;
    public UITweenController HideListTween;

    public ConsumablesWrestlerItemScript[] playerWrestlers;
    public ConsumablesWrestlerItemScript[] oppWrestlers;
    public GameObject bladeGridHero;
    public GameObject bladeGridOpp;
    public GameObject bladeTemplate;
    public Color heroFrameBaseColor;

    public LORNETIATextMeshProUGUI consumableNameText;
    public LORNETIATextMeshProUGUI consumableDescText;
    public LORNETIATextMeshProUGUI consumableQtyText;
    public GameObject emptyListPrompt;
    public GameObject warningButton;
    public GameObject[] equippedConsumableParents;

    public GameObject consumableTilePrefab;

    public ScrollerController scroller;

    [SerializeField]
    private UIToolTipController.Config movesToolTipConfig;
    public GameObject movesToolTipPrefab;

    [SerializeField]
    private UIToolTipController.Config toolTipConfig;

    [SerializeField]
    private GameObject toolTipRoot;

    public LORNETIATextMeshProUGUI Description;
    public LORNETIATextMeshProUGUI Name;
    public LORNETIATextMeshProUGUI Quantity;

    public Image EffectIcon;

    private ConsumableTileScript[] EquippedConsumableTiles = new ConsumableTileScript[ConsumableSelectionManager.CONSUMABLE_BATTLE_SLOTS];

    /// <summary>
    /// Stays -1 if no count is passed. In that case no player blades are built, since every index
    /// is at or above it.
    /// </summary>
    private int mPlayerWrestlerCount = -1;

    private List<ConsumableTileCell> mCellList = new List<ConsumableTileCell>();

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        if (info.KeyExists(infoPlayerWrestlerCount))
        {
            mPlayerWrestlerCount = info.Get<int>(infoPlayerWrestlerCount);
        }

        PopulateWrestlers();

        PopulateConsumables();

        UpdateSelectedDescription();

        ShowInventoryList();
        
        yield return base.PushRoutine(info);
    }

    public void PopulateWrestlers()
    {
        WrestlerItem[] playerWrestlers = PlayerInfoScript.Instance.StateData.PlayerWrestlers;
        WrestlerItem[] oppWrestlers = PlayerInfoScript.Instance.StateData.OpponentWrestlers;

        // use PVPOffensiveSS wrestler count & local opponent wrestler list in PvP
        if (PlayerInfoScript.Instance.StateData.IsPVP || PlayerInfoScript.Instance.StateData.IsFactionFeud)
        {
            // If the PvP offensive screen is not found, the state lists are kept.
            var pvpOffScreen = UIManager.Instance.TryGetScreen<PVPOffensiveSSController>();
            if (pvpOffScreen != null)
            {
                playerWrestlers = pvpOffScreen.GetWrestlers();
                oppWrestlers = pvpOffScreen.GetPVPOpponentWrestlers();
            }
        }

        for (int i = 0; i < playerWrestlers.Length; ++i)
        {
            WrestlerItem player = playerWrestlers[i];
            // Example: a count of 2 with four player wrestlers builds blades for indices 0 and 1
            // only.
            if (i >= mPlayerWrestlerCount)
            {
                continue;
            }

            GameObject bladeInstance = UnityExtensions.InstantiateAsChild(bladeGridHero, bladeTemplate);
            CharacterBladeScript blade = bladeInstance.GetComponent<CharacterBladeScript>();
            blade.Populate(player, false, i, false, null, false);
            blade.RecolorFrame(heroFrameBaseColor);
            blade.onClickBlade = blade.OnClickMovesInfo;
            blade.onClickRPS = blade.ShowRPSPopup;
        }
        for (int i = 0; i < oppWrestlers.Length; ++i)
        {
            WrestlerItem opp = oppWrestlers[i];
            // Empty opponent positions are skipped, and every opponent blade gets index 0.
            if (opp == null)
            {
                continue;
            }
            GameObject bladeInstance = UnityExtensions.InstantiateAsChild(bladeGridOpp, bladeTemplate);
            CharacterBladeScript blade = bladeInstance.GetComponent<CharacterBladeScript>();
            blade.Populate(opp, false, 0, false, null, false);
            blade.onClickBlade = blade.OnClickMovesInfo;
            blade.onClickRPS = blade.ShowRPSPopup;
        }

        // The template itself is hidden after cloning so it does not show as an extra blade.
        bladeTemplate.SetActive(false);
    }

    public void PopulateConsumables()
    {
        // Padding first keeps selectedIds[i] in range for all three slots.
        ConsumableSelectionManager.FillSelectionsToMax();
        List<string> selectedIds = PlayerInfoScript.Instance.SaveData.PlayerData.SelectedConsumableIDs;

        for (int i = 0; i < ConsumableSelectionManager.CONSUMABLE_BATTLE_SLOTS; ++i)
        {
            if (EquippedConsumableTiles[i] == null)
            {
                if (consumableTilePrefab == null)
                {
                    consumableTilePrefab = UIPrefabs.GetPrefab("frontEnd_consumable_tile");
                }

                GameObject tileObj = equippedConsumableParents[i].InstantiateAsChild(consumableTilePrefab);
                ConsumableTileScript tile = tileObj.GetComponent<ConsumableTileScript>();
                EquippedConsumableTiles[i] = tile;
            }

            ConsumableData consumable = DataManager<ConsumableDataManager, ConsumableData>.Instance.GetData(selectedIds[i]);
            // The first slot is passed as selected on each rebuild.
            bool isSelected = i == 0;
            EquippedConsumableTiles[i].Populate(consumable, ConsumableTileMode.EquipSlot, i, isSelected);
        }
    }

    public void ShowInventoryList()
    {
        // Cleared so a repeated call does not keep cells from the previous fill.
        mCellList.Clear();

        List<ConsumableData> consumables = DataManager<ConsumableDataManager, ConsumableData>.Instance.GetDatabase();
        List<KeyValuePair<ConsumableData, int>> resultList = new List<KeyValuePair<ConsumableData, int>>();
        foreach (ConsumableData consumable in consumables)
        {
            int quantity = consumable.ConsumableCurrency == null ? 0 : PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(consumable.ConsumableCurrency.ID);
            // Consumables with no currency, or with none owned, are left out.
            if (quantity <= 0)
            {
                continue;
            }

            resultList.Add(new KeyValuePair<ConsumableData, int>(consumable, quantity));
        }
        // Sorts by owned amount, largest first. With amounts 4 and 7, b minus a is positive when a
        // holds 4, so 7 goes first.
        resultList.Sort((KeyValuePair<ConsumableData, int> a, KeyValuePair<ConsumableData, int> b) => { return b.Value - a.Value; });

        foreach (KeyValuePair<ConsumableData, int> result in resultList)
        {
            ConsumableTileCell cell = new ConsumableTileCell(result.Key);
            // The scroller calls PopulateListItem when a cell view needs this data drawn.
            cell.DataPopulateCallback = PopulateListItem;
            mCellList.Add(cell);
        }

        scroller.SetData(mCellList.ToArray());
        scroller.Reset();

        ShowListTween.Play();

        // The empty prompt appears only when nothing is owned.
        emptyListPrompt.SetActive(resultList.Count == 0);
    }

    public void PopulateListItem(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
        // Both null checks stop a cell view without a tile from being filled.
        ConsumableTileCell data = _data as ConsumableTileCell;
        if (_go != null)
        {
            ConsumableTileScript tile = _go.GetComponent<ConsumableTileScript>();
            if (tile != null)
            {
                tile.Populate(data.Data, ConsumableTileMode.PrepInventory);
            }
        }
    }

    public void HideInventoryList()
    {
        HideListTween.Play();
    }

    public override void Setup()
    {

    }

    public void OnClickGetMore()
    {
        // perform a 2nd check to avoid AB1CA-164
        if (UIManager.Instance.isScreenBusy || UIManager.Instance.QueueCount > 0)
        {
            return;
        }
        // Does nothing if the grab bag modal is already open.
        if (UIManager.Instance.TryGetScreen<GrabBagModalScript>() != null)
        {
            return;
        }

        Redirect redirect = new RedirectToGrabBag(MiscParams.GrabBagUpSell_Consumable, true);
        // On success, the screen is marked to hide on focus loss; OnFocus later restores it and
        // clears the mark. On failure, the store opens on its offers tab, named by the enum
        // value's string.
        redirect.Go(
            (success) =>
            {
                if (success)
                {
                    hideOnFocusLost = true;
                }
                else
                {
                    StoreMain.TabType tab = StoreMain.TabType.Offers;
                    TopMenuController.Instance.ShowStore(tab.ToString());
                }
            }
        );
    }

    public void OnClickContinue()
    {
        TopMenuTitleBarController.Instance.OnClickBack();
    }

    public override void Back()
    {
        // The warning shows only if the player has not switched it off and at least one equipped
        // consumable is not useful. Confirming runs the normal back.
        if (!PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings[(int)WarningTypes.CONSUMABLE] && ConsumableSelectionManager.HasAnyUselessSelections())
        {
            SimplePopupController.Instance.ShowWarning(LORNETIALocalization.Get("!!CONSUMABLE_USELESS_WARNING_CONFIRM_TITLE"),
                LORNETIALocalization.Get("!!CONSUMABLE_USELESS_WARNING_CONFIRM_DESC"), base.Back, UselessWarningCancelCallback, UselessWarningCallback);
        }
        else
        {
            base.Back();
        }
    }

    /// <summary>
    /// Stores the toggle state, so turning the toggle on stops later warnings.
    /// </summary>
    private static void UselessWarningCallback(bool isToggledOn)
    {
        PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings[(int)WarningTypes.CONSUMABLE] = isToggledOn;
    }

    /// <summary>
    /// Cancelling always re-enables the warning, whatever the toggle showed.
    /// </summary>
    private static void UselessWarningCancelCallback()
    {
        PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings[(int)WarningTypes.CONSUMABLE] = false;
    }

    public void UpdateSelectedDescription()
    {
        // Reads the static selected tile shared with ConsumableTileScript. A tile holding no
        // consumable shows the empty-slot text instead.
        ConsumableData selectedData = ConsumableTileScript.SelectedTile.Consumable;
        if (selectedData == null)
        {
            ResetDescription();
            return;
        }

        AbilityItem item = new AbilityItem(selectedData.ConsumableAbility, false, true);
        Description.text = item.GetParsedDescription();
        Name.text = selectedData.ConsumableCurrency.CurrencyName.ToUpper();
        // Shows the amount equipped on the selected tile, not the amount owned.
        Quantity.text = LORNETIALocalization.Get("!!QTY") + ": " + ConsumableTileScript.SelectedTile.EquipAmount.ToString();
        if (EffectIcon != null)
        {
            AbilityData abilityData = selectedData.ConsumableAbility;
            // An ability with no icon texture hides the icon and clears the old sprite.
            if (!string.IsNullOrEmpty(abilityData.MoveCardIconTexture))
            {
                EffectIcon.gameObject.SetActive(true);
                EffectIcon.sprite = LORNETIAResourceManager.Instance.LoadResource(abilityData.MoveCardIconTexture, typeof(Sprite)) as Sprite;
            }
            else
            {
                EffectIcon.gameObject.SetActive(false);
                EffectIcon.sprite = null;
            }
        }

        // The warning button marks a selection that is not useful.
        warningButton.SetActive(!selectedData.IsUseful());
    }

    public void ResetDescription()
    {
        Description.text = LORNETIALocalization.Get("!!CONSUMABLE_EQUIP_EMPTY_SLOT_DESC");
        Name.text = LORNETIALocalization.Get("!!CONSUMABLE_EQUIP_EMPTY_SLOT_TITLE").ToUpper();
        Quantity.text = string.Empty;
        if (EffectIcon != null)
        {
            EffectIcon.gameObject.SetActive(false);
        }
        warningButton.SetActive(false);
    }

    public void RefreshAllIconStatus()
    {
        // Covers every tile under this screen, both the equipped slots and the list cells.
        ConsumableTileScript[] consumableTiles = GetComponentsInChildren<ConsumableTileScript>();
        foreach (ConsumableTileScript consumableTile in consumableTiles)
        {
            consumableTile.RefreshIconState();
        }
    }

    public void SetSSHighlighted(int index)
    {
        // Fades every active wrestler first, so only the chosen one is left unfaded.
        foreach (ConsumablesWrestlerItemScript wrestler in playerWrestlers)
        {
            if (wrestler.gameObject.activeSelf)
            {
                wrestler.SetFaded();
            }
        }
        foreach (ConsumablesWrestlerItemScript wrestler in oppWrestlers)
        {
            if (wrestler.gameObject.activeSelf)
            {
                wrestler.SetFaded();
            }
        }

        // Indices 0 and 1 are player wrestlers and higher ones are opponents. For example, index 3
        // unfades oppWrestlers[1].
        if (index < 2)
        {
            playerWrestlers[index].SetUnFaded();
        }
        else
        {
            oppWrestlers[index - 2].SetUnFaded();
        }
    }

    public void ResetSSHighlights()
    {
        foreach (ConsumablesWrestlerItemScript wrestler in playerWrestlers)
        {
            if (wrestler.gameObject.activeSelf)
            {
                wrestler.SetUnFaded();
            }
        }
        foreach (ConsumablesWrestlerItemScript wrestler in oppWrestlers)
        {
            if (wrestler.gameObject.activeSelf)
            {
                wrestler.SetUnFaded();
            }
        }
    }

    public override void OnFocus()
    {
        base.OnFocus();
        // Restores the screen hidden during a grab bag redirect, then clears the mark.
        if (hideOnFocusLost)
        {
            SetFocusRootState(true);
        }
        hideOnFocusLost = false;

        // Same order as on the selection button: prune, then auto-equip, then PopulateConsumables
        // pads to three.
        ConsumableSelectionManager.CleanSelectedConsumables();
        ConsumableSelectionManager.AutoEquipConsumables();
        PopulateConsumables();
        UpdateSelectedDescription();

        ShowInventoryList();
    }
}
