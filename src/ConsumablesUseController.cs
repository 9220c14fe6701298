/*
 * Runs the in-battle consumable picker: it shows the three equipped consumables as battle tiles,
 * describes the selected one, sets the use or can't-use button, and plays the flight of a used
 * tile. Populate builds the tiles, picks the first filled slot when no tile is selected, and then
 * updates the description and buttons. The selection is the static
 * ConsumableTileScript.SelectedTile and SelectedSlot, while counts and icons come from team 0 of
 * WPGame. Using a consumable goes through BattleHudController, and PlayUseAnimation flies a copy
 * of the tile to the ability effect spawn point.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;
using TMPro;
using MisaFen;

public class ConsumablesUseController : UIScreen
{
    public const string prefabName = "battle_consumable_use";

    public GameObject[] consumTileParents;
    public GameObject consumTilePrefab;
    public Button useButton;
    public Button cantUseButton;
    public LORNETIATextMeshProUGUI Description;
    public LORNETIATextMeshProUGUI Name;
    public LORNETIATextMeshProUGUI Quantity;
    public Image GemIcon;
    public GameObject WarningIcon;
    public AnimationCurve useTileCurve;
    public float totalRotation = 180f;
    public float totalTime = 5f;

    /// <summary>
    /// Tiles are made once per slot and reused on later Populate calls.
    /// </summary>
    private ConsumableTileScript[] mConsumableTiles = new ConsumableTileScript[ConsumableSelectionManager.CONSUMABLE_BATTLE_SLOTS];

    public override void Setup()
    {
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        Populate();
        return base.PushRoutine(info);
    }

    public override IEnumerator PopRoutine()
    {
        return base.PopRoutine();
    }

    public void Start() { }

    public void Populate()
    {
        // Registers CloseScreen for the back button; CloseScreen removes it again.
        BackButtonManager.Instance.AddBackCall(CloseScreen);

        // Padding keeps selectedIds[i] valid for all three slots.
        ConsumableSelectionManager.FillSelectionsToMax();

        ConsumableTileScript firstAvailableTile = null;
        int firstAvailableSlot = 0;
        List<string> selectedIds = PlayerInfoScript.Instance.SaveData.PlayerData.SelectedConsumableIDs;
        for (int i = 0; i < ConsumableSelectionManager.CONSUMABLE_BATTLE_SLOTS; ++i)
        {
            if (mConsumableTiles[i] == null)
            {
                GameObject tileObj = consumTileParents[i].InstantiateAsChild(consumTilePrefab);
                ConsumableTileScript tile = tileObj.GetComponent<ConsumableTileScript>();
                mConsumableTiles[i] = tile;
            }

            ConsumableData consumable = DataManager<ConsumableDataManager, ConsumableData>.Instance.GetData(selectedIds[i]);
            mConsumableTiles[i].Populate(consumable, ConsumableTileMode.Battle, i);

            // Example: slots holding blank, A and B make slot 1 the fallback selection.
            if (firstAvailableTile == null && consumable != null)
            {
                firstAvailableTile = mConsumableTiles[i];
                firstAvailableSlot = i;
            }
        }

        // An existing selection is kept. When every slot is empty, nothing is selected.
        if (ConsumableTileScript.SelectedTile == null && firstAvailableTile != null)
        {
            ConsumableTileScript.SelectedTile = firstAvailableTile;
            ConsumableTileScript.SelectedSlot = firstAvailableSlot;
        }

        UpdateSelectedDescription();
        RefreshAllIconStatus();
    }

    public void UpdateSelectedDescription()
    {
        // A missing tile, or a tile with no consumable, shows the empty-slot text.
        ConsumableData selectedData = ConsumableTileScript.SelectedTile == null ? null : ConsumableTileScript.SelectedTile.Consumable;
        if (selectedData == null)
        {
            ResetDescription();
            return;
        }

        AbilityItem item = new AbilityItem(selectedData.ConsumableAbility, false, true);
        Description.text = item.GetParsedDescription();
        Name.text = selectedData.ConsumableCurrency.CurrencyName;
        Quantity.text = LORNETIALocalization.Get("!!QTY") + ": " + ConsumableTileScript.SelectedTile.EquipAmount.ToString();
        if (GemIcon != null)
        {
            LoadGemSprites();
        }

        ConsumableData.UsefulReason reason;
        // Usefulness is judged against the current battle state, and the reason is not used here.
        bool isUseful = selectedData.IsUsefulUniversal(PlayerInfoScript.Instance.StateData, out reason);
        WarningIcon.SetActive(!isUseful);
    }

    private void LoadGemSprites()
    {
        // Takes the icon from team 0's battle consumable at the selected slot, not from the
        // selected data.
        AbilityData abilityData = WPGame.Instance.Teams[0].Consumables[ConsumableTileScript.SelectedSlot].abilityState.Item.Form;
        if (!string.IsNullOrEmpty(abilityData.MoveCardIconTexture))
        {
            GemIcon.gameObject.SetActive(true);
            GemIcon.sprite = LORNETIAResourceManager.Instance.LoadResource(abilityData.MoveCardIconTexture, typeof(Sprite)) as Sprite;
        }
        else
        {
            GemIcon.gameObject.SetActive(true);
            GemIcon.sprite = null;
        }
    }

    public void ResetDescription()
    {
        Description.text = LORNETIALocalization.Get("!!CONSUMABLE_USE_EMPTY_SLOT_DESC");
        Name.text = LORNETIALocalization.Get("!!CONSUMABLE_USE_EMPTY_SLOT_TITLE");
        Quantity.text = string.Empty;
        if (GemIcon != null)
        {
            GemIcon.gameObject.SetActive(false);
        }
        WarningIcon.SetActive(false);
    }

    public void RefreshAllIconStatus()
    {
        ConsumableTileScript[] consumableTiles = GetComponentsInChildren<ConsumableTileScript>();
        foreach (ConsumableTileScript consumableTile in consumableTiles)
        {
            consumableTile.RefreshIconState();
        }

        // A selection is valid when the selected tile holds a consumable. It is active when the
        // battle still has some left in that slot.
        bool hasValidSelection = ConsumableTileScript.SelectedTile != null && ConsumableTileScript.SelectedTile.Consumable != null;

        bool isActiveConsumable = hasValidSelection && WPGame.Instance.Teams[0].GetConsumableInfo(ConsumableTileScript.SelectedSlot).count > 0;
        // Without a can't-use button, the use button just follows the selection. Otherwise, no
        // selection disables use, and an active, useful consumable enables it. Anything else, such
        // as a count of zero, swaps in the can't-use button.
        if (cantUseButton == null)
        {
            useButton.gameObject.SetActive(true);
            useButton.interactable = hasValidSelection;
        }
        else if (!hasValidSelection)
        {
            useButton.gameObject.SetActive(true);
            useButton.interactable = false;
            cantUseButton.gameObject.SetActive(false);
        }
        else if (isActiveConsumable && ConsumableTileScript.SelectedTile.Consumable.IsUseful())
        {
            useButton.gameObject.SetActive(true);
            useButton.interactable = true;
            cantUseButton.gameObject.SetActive(false);
        }
        else
        {
            useButton.gameObject.SetActive(false);
            cantUseButton.gameObject.SetActive(true);
            cantUseButton.interactable = true;
        }
    }

    public override void CloseScreen()
    {
        if (BackButtonManager.HasInstance)
        {
            BackButtonManager.Instance.RemoveBackCall(CloseScreen);
        }
        BattleHudController.Instance.FadeInWrestlerFight();
        base.CloseScreen();
    }

    public void OnClickUse()
    {
        // Slots beyond the team's battle consumables are ignored.
        if (ConsumableTileScript.SelectedSlot >= WPGame.Instance.Teams[0].Consumables.Count)
        {
            return;
        }
        BattleHudController.Instance.UseConsumablePopup(ConsumableTileScript.SelectedSlot);
    }

    public void OnClickCantUse()
    {
        // Routes to the same popup call as the use button.
        OnClickUse();
    }

    public IEnumerator PlayUseAnimation()
    {
        WPGame.TeamInfo.ConsumableInfo con = WPGame.Instance.Teams[0].GetConsumableInfo(ConsumableTileScript.SelectedSlot);
        // Shows the ability banner for the slot, then plays the tile's own use animation and waits
        // half a second.
        BattleHudController.Instance.PlayAbilityBanner(con.abilityState.Item);

        ConsumableTileScript.SelectedTile.PlayUseAnimation();

        yield return new WaitForSeconds(0.5f);

        Transform spawnPoint = ParticleCanvasController.Instance.VFXSpawnPointAbility;
        // A copy flies in place of the original, which is hidden, and the copy is handed to the
        // ability effects controller.
        GameObject dupTileObj = spawnPoint.InstantiateAsChild(ConsumableTileScript.SelectedTile.gameObject);
        BattleHudAbilityEffectsController.Instance.ConsumableDupTile = dupTileObj;
        ConsumableTileScript.SelectedTile.gameObject.SetActive(false);

        Vector3 startPos = ConsumableTileScript.SelectedTile.transform.position;
        dupTileObj.transform.position = startPos;
        Vector3 endPos = spawnPoint.position;

        Vector3 startScale = dupTileObj.transform.localScale;
        // The copy shrinks to two-thirds of its starting scale.
        Vector3 endScale = startScale * 0.667f;

        // The screen is closed before the flight starts.
        CloseScreen();

        float elapsedTime = 0;
        Vector3 radiusVector = startPos - endPos;
        while (elapsedTime < totalTime)
        {
            elapsedTime += Time.deltaTime;

            // Each frame, the offset from the spawn point is rotated again by totalRotation times
            // the curve value, so the turns add up over frames. The position is then pulled toward
            // the spawn point by that same value. Example: with the curve at 0.5 and the default
            // 180, that frame turns the offset by 90 degrees and places the copy halfway between
            // the circle point and the spawn point.
            radiusVector = Quaternion.AngleAxis(totalRotation * useTileCurve.Evaluate(elapsedTime / totalTime), Vector3.forward) * radiusVector;
            Vector3 posOnCircle = endPos + radiusVector;

            Vector3 alteredPos = Vector3.Lerp(posOnCircle, endPos, useTileCurve.Evaluate(elapsedTime / totalTime));
            Vector3 alteredScale = Vector3.Lerp(startScale, endScale, useTileCurve.Evaluate(elapsedTime / totalTime));
            dupTileObj.transform.position = alteredPos;
            dupTileObj.transform.localScale = alteredScale;

            yield return null;
        }

        ConsumableTileScript dupTile = dupTileObj.GetComponent<ConsumableTileScript>();
        // Ends with a quick pulse on the copy.
        dupTile.QuickPulseTween.Play();

        yield return null;
    }

    public void DestroyDupTile()
    {
    }
}
