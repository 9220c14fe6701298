/*
 * Fills one consumable tile with its image, name, ability description and owned count, and on
 * click asks the battle HUD to open the use popup for the tile's slot.
 */
using System;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HUDConsumableFlyoutTileScript : MonoBehaviour
{
	public Image consumableImage;
	public LORNETIATextMeshProUGUI nameText;
	public LORNETIATextMeshProUGUI amountText;
	public LORNETIATextMeshProUGUI descriptionText;

	/// <summary>
	/// Stays -1 until Populate runs; OnClickConsumable checks it against the team's consumable
	/// count.
	/// </summary>
	int slot = -1;

	public void Populate(ConsumableData consumable, int slot)
	{
		this.slot = slot;

		if (consumableImage != null && consumable.ConsumableCurrency != null)
		{
			consumable.ConsumableCurrency.LoadTextureToImage(consumableImage);
		}

		if (nameText != null)
		{
			nameText.text = consumable.ConsumableCurrency.CurrencyName;
		}

		if (descriptionText != null)
		{
			// The description comes from an AbilityItem built around the consumable's ability.
			AbilityItem tooltip = new AbilityItem(consumable.ConsumableAbility, false, true);
			descriptionText.text = tooltip.GetParsedDescription() ?? string.Empty;
		}

		if (amountText != null)
		{
			// display how many do we have currently
			var consumables = Singleton<WPGame>.Instance.Teams[0].Consumables;
			// The owned count reads team 0's consumables at the same slot index and falls back to
			// 0 when that list is shorter; slot 2 with two entries shows 0.
			int owned = slot < consumables.Count ? (int)consumables[slot].count : 0;
			string text = LORNETIALocalization.Get("!!BATTLE_CONSUMABLE_AMOUNT_OWNED");
			text = text.Replace("<owned>", owned.ToString());
			amountText.text = text;
		}
	}

	public void OnClickConsumable()
	{
		// A slot at or past team 0's consumable count has nothing to use.
		if (slot >= Singleton<WPGame>.Instance.Teams[0].Consumables.Count)
			return; // No consumable in this slot

		Singleton<BattleHudController>.Instance.UseConsumablePopup(slot);
	}
}
