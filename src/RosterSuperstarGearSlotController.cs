/*
 * Drives one gear slot button for a superstar's gear. Init stores the item, the gear slot and the
 * slot index, and reads the slot's currency id. Unless that id is "Invalid", it looks up the slot
 * state, builds or clears the equipped item tile, sets the label and icons, and mirrors the
 * backgrounds. State is shared by UpdateSlotImage, UpdateButton and OnTap, so UpdateSlotState has
 * to run before them for the view to match current data. Tapping the slot, or its equipped item
 * tile, pushes "frontEnd_gear_equip" with a mode chosen from State.
 */
using UnityEngine;
using MisaFen;
using System;
using UnityEngine.UI;

public class RosterSuperstarGearSlotController : MonoBehaviour
{
	[Header("Gear Slot Controller")]
	[SerializeField] private GameObject prefabItem = null;
	[SerializeField] private GameObject itemRoot = null;
	[SerializeField] private TMPro.LORNETIATextMeshProUGUI val_text = null;
	[SerializeField] private GameObject BlueBG = null;
	[SerializeField] private GameObject OrangeBG = null;
	[SerializeField] private GameObject FindIcon = null;
	[SerializeField] private Image MysteryGear = null;
	[SerializeField] private Image PlusGlow = null;
	[SerializeField] private Image Plus = null;
	[SerializeField] private Image Lock = null;
	[SerializeField] private Image LockPlus = null;
	[SerializeField] private Color colorEquipable;
	[SerializeField] private Color colorFindable;
	[SerializeField] private Color colorCraftable;
	[SerializeField] private Color colorNotEquipable;

	private WrestlerItem w;
	/// <summary>
	/// Slot position, passed to the state lookup and to the popup as targetIndex; values below 3
	/// also flip the backgrounds.
	/// </summary>
	private int index;
	private GearSlot gear_slot;
	/// <summary>
	/// Copied from the slot's gear currency in Init; the value "Invalid" stops Init before any view
	/// update.
	/// </summary>
	public string currency_id;

	public GearSlotState State
	{
		get;
		private set;
	}

	public void Awake() {
	}

	//pass in WrestlerItem
	public void Init(WrestlerItem _w, GearSlot _gear, int _index)
	{
		// This default remains when Init returns early, because the state lookup below is then
		// skipped.
		State = GearSlotState.GEAR_EQUIP;
		w = _w;
		gear_slot = _gear;
		index = _index;

		currency_id = gear_slot.GearCurrency.CurrencyID;
		if (currency_id == "Invalid")
		{
			return;
		}

		// The state must be computed before the image and button read it.
		UpdateSlotState ();
		UpdateSlotImage ();
		UpdateButton ();

		ReConfigureBackgroundScale();
	}

	public void UpdateSlotImage()
	{
		if (State == GearSlotState.GEAR_EQUIPPED)
		{
			// A tile is created only while itemRoot is empty, so repeated calls in the equipped
			// state don't stack tiles; every other state clears the root instead.
			if (itemRoot.transform.childCount == 0) {
				ItemTileScript item_tile = UnityExtensions.InstantiateAsChild (itemRoot.transform, prefabItem).GetComponent<ItemTileScript> ();
				if (item_tile) {
					RewardEntry item = null;
					// If RewardEntry throws ArgumentException, item stays null and that null is
					// passed on to Populate.
					try {
						item = new RewardEntry (currency_id, gear_slot.GearCurrency.CurrencyAmount);
					} catch (ArgumentException) {
					}
					// Taps on the item tile reach OnTap through OnTapOverride, so the equipped
					// popup opens from either control.
					item_tile.Populate (item, ItemNumberOrientation.None, -1, null, new Action<GameObject> (OnTapOverride), false);
				}
			}
		}
		else
		{
			UnityExtensions.DestroyAllChildren (itemRoot.transform);
		}
	}

	public void UpdateSlotState()
	{
		State = JaegerGearDataDataManager.GetGearSlotState(w, index, gear_slot);
	}

	public void UpdateButton()
	{
		// Resets the shared icons on each call, so the switch below only turns on what its state
		// needs.
		MysteryGear.gameObject.SetActive (true);
		Lock.gameObject.SetActive (false);
		LockPlus.gameObject.SetActive (false);
		FindIcon.SetActive (false);

		switch (State) {
		case GearSlotState.GEAR_EQUIP:
			val_text.text = LORNETIALocalization.Get ("!!BTN_EQUIP");
			SetPlusColor (colorEquipable);
			break;
		case GearSlotState.GEAR_LOCKED_EQUIP:
			// Locked states show the slot's unlock condition text in upper case instead of a
			// localized label.
			val_text.text = gear_slot.Unlock.GetConditionText ().ToUpper ();
			SetPlusColor (colorNotEquipable);
			break;
		case GearSlotState.GEAR_FIND:
			val_text.text = LORNETIALocalization.Get ("!!GEAR_SLOT_LABEL_FIND");
			Plus.gameObject.SetActive (false);
			PlusGlow.gameObject.SetActive (false);
			FindIcon.SetActive (true);
			break;
		case GearSlotState.GEAR_LOCKED_FIND:
			val_text.text = gear_slot.Unlock.GetConditionText ().ToUpper ();
			SetPlusColor (colorNotEquipable);
			break;
		case GearSlotState.GEAR_CRAFT:
			val_text.text = LORNETIALocalization.Get ("!!GEAR_SLOT_LABEL_CRAFT");
			SetPlusColor (colorCraftable);
			break;
		case GearSlotState.GEAR_LOCKED_CRAFT:
			val_text.text = gear_slot.Unlock.GetConditionText ().ToUpper ();
			SetPlusColor (colorNotEquipable);
			break;
		case GearSlotState.GEAR_EQUIPPED:
			val_text.text = LORNETIALocalization.Get ("!!BTN_EQUIPPED");
			MysteryGear.gameObject.SetActive (false);
			Plus.gameObject.SetActive (false);
			PlusGlow.gameObject.SetActive (false);
			break;
		}

		// If w has not met the unlock condition, locked states swap the plus for a lock. The equip
		// case also turns LockPlus on, while find and craft keep LockPlus as SetPlusColor left it.
		// If the condition is met, the plus stays visible.
		if (!gear_slot.Unlock.IsUnlocked (w) && (State == GearSlotState.GEAR_LOCKED_FIND || State == GearSlotState.GEAR_LOCKED_CRAFT)) {
			Plus.gameObject.SetActive (false);
			PlusGlow.gameObject.SetActive (false);
			Lock.gameObject.SetActive (true);
		} else if (!gear_slot.Unlock.IsUnlocked (w) && (State == GearSlotState.GEAR_LOCKED_EQUIP)) {
			Plus.gameObject.SetActive (false);
			PlusGlow.gameObject.SetActive (false);
			Lock.gameObject.SetActive (true);
			LockPlus.gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Adapter for the Action&lt;GameObject&gt; callback; the tapped object is ignored.
	/// </summary>
	public void OnTapOverride(GameObject go){
		OnTap ();
	}

	public void OnTap()
	{
		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo ();
		info.Add ("gear_slot", gear_slot);
		info.Add ("slot_state", State);
		info.Add ("jaeger_item", w);
		info.Add ("targetIndex", index);

		// Both equip states open MODE_EQUIP, the find and craft states open MODE_CRAFT, and
		// equipped opens MODE_EQUIPPED; any other value pushes nothing.
		switch (State) {
		case GearSlotState.GEAR_EQUIP:
		case GearSlotState.GEAR_LOCKED_EQUIP:
			//Equip gear
			info.Add ("mode", GearEquipController.PopupMode.MODE_EQUIP);
			UIManager.Instance.QueuePush("frontEnd_gear_equip", info);
			break;
		case GearSlotState.GEAR_FIND:
		case GearSlotState.GEAR_CRAFT:
		case GearSlotState.GEAR_LOCKED_FIND:
		case GearSlotState.GEAR_LOCKED_CRAFT:
			info.Add ("mode", GearEquipController.PopupMode.MODE_CRAFT);
			UIManager.Instance.QueuePush("frontEnd_gear_equip", info);
			break;
		case GearSlotState.GEAR_EQUIPPED:
			info.Add ("mode", GearEquipController.PopupMode.MODE_EQUIPPED);
			UIManager.Instance.QueuePush("frontEnd_gear_equip", info);
			break;
		}
	}

	public void Start()
	{

	}

	public void Update()
	{
	}

	void ReConfigureBackgroundScale(){
		// Indices 0–2 mirror horizontally with an x scale of -1. For example, index 2 gets
		// (-1,1,1) and index 3 gets (1,1,1).
		if (index < 3) {
			BlueBG.transform.localScale = new Vector3 (-1, 1, 1);
			OrangeBG.transform.localScale = new Vector3 (-1, 1, 1);
		} else {
			BlueBG.transform.localScale = Vector3.one;
			OrangeBG.transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Exactly one of the two backgrounds is active; MarkSelected(false) shows blue again.
	/// </summary>
	public void MarkSelected(bool isOn = true){
		BlueBG.SetActive (!isOn);
		OrangeBG.SetActive (isOn);
	}

	public void SetPlusColor(Color newColor){
		Plus.gameObject.SetActive (true);
		PlusGlow.gameObject.SetActive (true);
		LockPlus.gameObject.SetActive (true);
		Plus.color = newColor;
		LockPlus.color = newColor;
		// The glow keeps the hue at half alpha; for example, (1,0,0,1) gives (1,0,0,0.5).
		PlusGlow.color = new Color (newColor.r, newColor.g, newColor.b, 0.5f);
	}
}
