using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Color = UnityEngine.Color;
using GameObject = UnityEngine.GameObject;

public class SalesOfferTileScript : MonoBehaviour
{
	public RewardEntry entry;
	public GameObject RewardTileSpawnPoint;
	public LORNETIATextMeshProUGUI ItemNameNoDesc;
	public LORNETIATextMeshProUGUI ItemAmount;
	public LORNETIATextMeshProUGUI ItemName;
	public LORNETIATextMeshProUGUI ItemDescription;
	public bool isSingle;

	/// <summary>
	/// Fills the reward tile through the item manager, then sets the name label.
	/// </summary>
	public void Populate(RewardEntry entry)
	{
		Singleton<ItemManager>.Instance.PopulateItemPanel(RewardTileSpawnPoint, entry, //The tile panel
														PosterTileMode.DisplayOnly, 			//display mode (normal)
														CurrencyTileScript.TileMode.WithAmount, //partytile mode (with amount)
														false,									//purchaseMode or not
														false);									//locked or not

		//Get the description without the name, if it's a single reward
		if (isSingle && entry.Amount > 1)
		{
			ItemNameNoDesc.text = string.Empty;
		}
		else
		{
			ItemNameNoDesc.text = entry.GetItemName();
		}
	}
}
