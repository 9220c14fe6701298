/*
 * Shows one gear entry in a craft list. Init stores the currency id, layer index, selection flag
 * and required amount, shows or hides the arrow, and dims unselected tiles before rebuilding the
 * image. UpdateGearImage looks up the currency, writes its name and a have/need count that turns
 * red when short, and spawns an item tile. Only tiles that are not the current target get a tap
 * handler, which asks an open GearEquipController to refresh its craft list at this tile's layer.
 */
using UnityEngine;
using MisaFen;
using System;
using UnityEngine.UI;



public class RosterSuperstarGearTileScript : MonoBehaviour
{
	[Header("Gear Tile prefabs")]
	[SerializeField] private GameObject prefabGearTile = null;
	[SerializeField] private GameObject goGearImageRoot = null;

	[Header("Gear Tile Text")]
	[SerializeField] private TMPro.LORNETIATextMeshProUGUI textOwn = null;
	[SerializeField] private TMPro.LORNETIATextMeshProUGUI textName = null;
	[SerializeField] private GameObject goArrow = null;

	[Header("Color")]
	[SerializeField] private Image colorizeFrame = null;
	[SerializeField] private Color colorNormal;
	[SerializeField] private Color colorSelected;

	int layer_index;
	bool current_target;
	int amtNeeded;

	private string currency_id = string.Empty;

	public void Awake() {
	}

	public void Init(string _id, int _layer_index, bool _arrow, bool _selected, int _amtNeeded) {
		currency_id = _id;
		layer_index = _layer_index;
		current_target = _selected;
		amtNeeded = _amtNeeded;
		goArrow.SetActive (_arrow);
		// Expects a CanvasGroup on the same object; unselected tiles render at half opacity.
		gameObject.GetComponent<CanvasGroup>().alpha = (_selected == false)? 0.5f : 1f;
		UpdateGearImage ();
	}

	public void UpdateGearImage()
	{
		// Clearing first leaves at most one item tile. If the currency lookup fails, the root
		// stays empty and both texts keep their earlier values.
		UnityExtensions.DestroyAllChildren(goGearImageRoot.transform);
		CurrencyData data = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData (currency_id, true);
		if (data == null) {
			return;
		}

		textName.text = data.CurrencyName;
		int amt_have = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(currency_id);
		int amt_need = amtNeeded;

		bool notEnoughGear = amt_have < amt_need;
		// For example, having 2 of 5 wraps the count in "<#ff0000>", while having 5 of 5 uses
		// "<#00ff00>".
		string color = notEnoughGear? "<#ff0000>" : "<#00ff00>";

		textOwn.text = color + LORNETIALocalization.Get("!!GEAR_ITEM_COUNT").Replace("<amount>", amt_have.ToString()) + " / "+amt_need.ToString()+"</color>";

		ItemTileScript item_tile = UnityExtensions.InstantiateAsChild(goGearImageRoot.transform, prefabGearTile).GetComponent<ItemTileScript>(); 
		if ((bool)item_tile)
		{
			RewardEntry item = null;
			try
			{
				// The tile shows the amount the player owns; an ArgumentException leaves item
				// null.
				item = new RewardEntry(currency_id, amt_have, 0);
			}
			catch (ArgumentException)
			{
			}
			// The current target tile gets no tap callback.
			if(current_target){
				item_tile.Populate(item, ItemNumberOrientation.None);
			}
			else{
				item_tile.Populate(item, ItemNumberOrientation.None, -1, null, new Action<GameObject>(OnTapGearOnCraftList));
			}
		}
	}

	/// <summary>
	/// The default of false gives colorNormal, and the name and frame always share one color.
	/// </summary>
	void Colorize(bool isSelected = false){
		textName.color = (isSelected == false)? colorNormal : colorSelected;
		colorizeFrame.color = (isSelected == false)? colorNormal : colorSelected;
	}

	/// <summary>
	/// If no GearEquipController screen is found, the tap does nothing.
	/// </summary>
	void OnTapGearOnCraftList(GameObject go){
		GearEquipController controller = UIManager.Instance.TryGetScreen<GearEquipController> ();
		if (controller != null) {
			controller.RefreshCraftList (layer_index);
		}
	}

	public void OnTap()
	{
	}

	public void Start()
	{

	}

	public void Update()
	{
	}

}
