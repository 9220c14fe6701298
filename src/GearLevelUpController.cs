/*
 * Shows a gear level-up popup for W. PushRoutine reads W from the screen info, or closes the
 * screen at once when it is missing. Populate looks up W's group tier data. It shows the current
 * and next level, and returns early at max level. Otherwise it shows a free or paid cost, the
 * boosts of the current tier, and slot benefits and images of the next tier. OnTapUpgrade either
 * sends the upgrade or opens a soft- or hard-currency purchase prompt that calls back into the
 * upgrade. On success, the open gear tab is flagged and the popup closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MisaFen;

public class GearLevelUpController : PopupContentScreen {

  public const string prefabName = "frontEnd_gear_level_up";
	public const string targetJaeger	= "jaeger_item";

	// display item
	public LORNETIATextMeshProUGUI	val_Info;
	public LORNETIATextMeshProUGUI	val_CurrentLevel;
	public LORNETIATextMeshProUGUI	val_NextLevel;
	public LORNETIATextMeshProUGUI	val_Stats;
	/// <summary>
	/// Indexed by gear slot, the same index as the tier's Slots array.
	/// </summary>
	public LORNETIATextMeshProUGUI[]	val_GearDesc;		// desc a-b-c-d
	public Image[]				val_GearImg;		// img a-b-c-d
	public GameObject			val_BonusTilePrefab;
	public GameObject			val_BonusTilesContainer;

	// gear level up cost
	[Header("Gear Upgrade Cost Group")]
	[SerializeField]	private GameObject					CostButton;
	[SerializeField]	private GameObject					FreeButton;
	public Button 				LevelUpButton;
	public LORNETIATextMeshProUGUI	val_Cost;
	public Image				CostIcon;

	[SerializeField]	private LORNETIATextMeshProUGUI	val_LevelupBonus;
	[SerializeField]	private Image	img_LevelupBonus;


	private WrestlerItem W;
	private JaegerGroupGearData GearGroupData;
	private int currentLevel;
	private int nextLevel;
	/// <summary>
	/// Set only when Populate reaches the cost section, that is, when the gear is not at max level.
	/// </summary>
	private ItemDataStrings UpgradeCost;
	private GameObject prefabItem;

	// before level-up server call is response
	private bool nonActive;



	void Start() {
		prefabItem = UIPrefabs.GetPrefab(ItemTileScript.PREFAB_NAME);
	}

	public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
	{
		W	 = info.TryGet<WrestlerItem>(targetJaeger);
		// Without W there is nothing to show, so the screen closes.
		if(W != null) {
			Populate(W);

		} else {
			CloseScreen();
		}


		return base.PushRoutine(info);
	}



	private void Populate(WrestlerItem _w) {
		SetTitle( LORNETIALocalization.Get("!!GEAR_LEVELUP_POPUP_HEADER") );
		// Tier data is looked up with the field W, while slot benefits below use _w; PushRoutine
		// passes W as _w.
		GearGroupData	= DataManager<JaegerGearDataDataManager, JaegerGroupGearData>.Instance.GetData(W.Form.GroupID);
		int data_level = W.GearLevel;		// 0 means there's no gear

		int current_level = data_level;
		int next_level = current_level + 1;

		// must substract -1 since we're showing "current level" as "next level - 1"
		currentLevel = current_level - 1;
		// The labels show data levels, but tier lookups use these values. For example, GearLevel 2
		// shows "2" and "3", reads the cost from Tiers[1] and the slots from Tiers[2].
		nextLevel = currentLevel + 1;




		// visuals
		val_CurrentLevel.text = current_level.ToString();
		val_NextLevel.text = next_level.ToString();
		// max
		if(next_level-1 >= GearGroupData.TierCount || GearGroupData.Tiers[next_level-1].MaxLevel) {
			val_NextLevel.text = LORNETIALocalization.Get("!!MAX");
		}



		// maxed out, cannot upgrade - hide
		if(GearGroupData.TierCount <= nextLevel) {
		    // Returning here leaves the cost buttons, bonus text and slot info as they already
		    // were.
		    return;		// max lv => no cost
		}


		UpgradeCost = GearGroupData.Tiers[currentLevel].UpgradeCost;
		int cost = UpgradeCost.CurrencyAmount;



		// ------------------------------------------------------
		// free
		if(cost <= 0) {

		    CostButton.SetActive(false);
		    FreeButton.SetActive(true);

		    // paid
		} else {
		    CostButton.SetActive(true);
		    FreeButton.SetActive(false);

		    /******************************* Visuals *****************/
		    val_Cost.text = cost.ToString();

		    RewardEntry temp;

		    // If the entry cannot be built, the cost icon keeps its previous sprite.
		    try {
		        temp = new RewardEntry(UpgradeCost.CurrencyID, cost);
		        temp.LoadItemTextureToImage(CostIcon);
		    } catch(System.ArgumentException) {
		    }
		}



        /******************************* Gear Bonus *****************/
        string val_Bonus = "";
        // BaseBoosts is null for a tier that lists none (empty e0).
        for(int j = 0; GearGroupData.Tiers[currentLevel].BaseBoosts != null && j < GearGroupData.Tiers[currentLevel].BaseBoosts.Length; ++j) {
            BoostData boosts = DataManager<BoostDataManager, BoostData>.Instance.GetData(GearGroupData.Tiers[currentLevel].BaseBoosts[j]);
            if(boosts == null) {
                continue;
            }

            // Descriptions are joined by newlines with none at the start, and missing boosts add
            // nothing.
            if(val_Bonus.Length > 0) {
                val_Bonus += "\n";
            }
            val_Bonus += boosts.GetBoostDescriptionForceUpdate(true);
        }
		val_LevelupBonus.text = val_Bonus;
		if(img_LevelupBonus != null) {
			img_LevelupBonus.gameObject.SetActive(false);
		}



        // ------------------------------------------------------
        // gear infos

				JaegerGearData gear_data = GearGroupData.Tiers[nextLevel];
        for(int i = 0; i < gear_data.Slots.Length; ++i) {
            // Slots without data hide the parent of their description.
            if(gear_data.Slots[i] == null) {	// not active
                if( val_GearDesc[i] != null ) {
                    val_GearDesc[i].transform.parent.gameObject.SetActive(false);
                }
                continue;
            }

            // The slot's text is written only where a matching description field exists.
            if( i < val_GearDesc.Length && val_GearDesc[i] != null ) {
				val_GearDesc[i].text = gear_data.Slots[i].GetGearBenefitDescription(_w, i);
            }


			// gear image
            RewardEntry temp = new RewardEntry(gear_data.Slots[i].GearCurrency.CurrencyID, gear_data.Slots[i].GearCurrency.CurrencyAmount);

			if( temp != null && i < val_GearImg.Length && val_GearImg[i] != null ) {
					temp.LoadItemTextureToImage(val_GearImg[i]);
			}

        }
    }


	public void OnTapUpgrade() {
		bool balance_enough				= false;
		// Free, or affordable from the current balance, leads to an upgrade at once. For example,
		// a cost of 500 with 300 owned opens a prompt. Currency ids other than the two handled
		// cases do nothing.
		if(UpgradeCost.CurrencyAmount <= 0) {
			balance_enough				= true;
		} else if(UpgradeCost.CurrencyAmount <= PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(UpgradeCost.CurrencyID)) {
			balance_enough				= true;
		}


		if( balance_enough ) {
			OnUpgradeGearLevel();

		} else {
			// purchase popup
			string body	= LORNETIALocalization.Get("!!JAEGER_GEAR_UPGRADE_BODY");
			string title		= LORNETIALocalization.Get("!!JAEGER_GEAR_UPGRADE");
			string comment1		= LORNETIALocalization.Get("!!ERR_NOT_ENOUGH_COIN_GEAR_UPGRADE");
			string comment2		= LORNETIALocalization.Get("!!Err_Not_Enough_Coin");

			switch(UpgradeCost.CurrencyID) {
				case "SoftCurrency":
					SimplePopupController.Instance.ShowSoftCurrencyPurchasePrompt(
							body, comment1, UpgradeCost.CurrencyAmount,
							OnUpgradeGearLevel, true, title, comment2);
					break;

				case "HardCurrency":
					SimplePopupController.Instance.ShowHardCurrencyPurchasePrompt(
							body, comment1, UpgradeCost.CurrencyAmount,
							OnUpgradeGearLevel, true, title);
					break;

			}

		}

	}


	// called when state==LVL_UP(we can call gear redraw on here)
	private void OnUpgradeGearLevel() {
		// nonActive is set after the first call whatever happens next, so later taps and prompt
		// callbacks on this screen send no further request.
		if(!nonActive) {
			int cost = 0;
			if(UpgradeCost != null) {
				cost = UpgradeCost.CurrencyAmount;
			}

			WPAnalyticsManager.Instance.TakeCharacterStatsSnapshot(W);
			WPAnalyticsManager.Instance.SetCharacterUpgradeCost(cost);

			// The server result arrives in RefreshPopupAfterUpgrade.
			RosterSuperstarGearController.GearLevelUpgrade(W.Form.ID, RefreshPopupAfterUpgrade);
		}

		nonActive = true;
	}

	private void RefreshPopupAfterUpgrade(bool success, Dictionary<string, object> dict) {
	    // On failure nothing happens and the popup stays open. On success, the hub's gear tab gets
	    // upgardeSequenceOnFocus set if it is the active tab, and then the popup closes.
	    if(success) {
            RosterSuperstarHubController hubScreen = UIManager.Instance.GetScreen<RosterSuperstarHubController>();
            if (hubScreen != null && hubScreen.tabManager.activeTabScreen is RosterSuperstarGearController) {
                var gearScreen = hubScreen.tabManager.activeTabScreen as RosterSuperstarGearController;
                gearScreen.upgardeSequenceOnFocus = true;
            }

	        CloseScreen();
		}
	}

	void Update() {
	}
}
