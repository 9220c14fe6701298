using MisaFen;
using TMPro;
using UnityEngine;

/// <summary>
/// One ingredient of a gear recipe in the gear equip popup: the ingredient's item tile, how many the
/// player has of how many are needed, and the arrow to the next ingredient. CraftEffectTween plays
/// when the gear is crafted.
/// </summary>
public class RosterSuperstarGearCraftTileScript : MonoBehaviour
{
    public Transform itemTileRoot;
    public LORNETIATextMeshProUGUI amountText;
    public GameObject arrow;
    public UITweenController CraftEffectTween;

    public ItemDataStrings Ingredient { get; private set; }

    public void Init(WrestlerItem wrestler, ItemDataStrings ingredient, bool hasArrow)
    {
        Ingredient = ingredient;
        int need = ingredient.CurrencyAmount;
        int have = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(ingredient.CurrencyID);
        if (itemTileRoot != null)
        {
            itemTileRoot.DestroyAllChildren();
            ItemTileScript.CreateItemTile(itemTileRoot).Populate(new RewardEntry(ingredient.CurrencyID, need), ItemNumberOrientation.None);
        }
        if (amountText != null)
        {
            amountText.text = have + "/" + need;
            amountText.color = have >= need ? Color.white : Color.red;
        }
        if (arrow != null)
        {
            arrow.SetActive(hasArrow);
        }
    }
}
