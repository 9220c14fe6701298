/*
 * Fills a faction chat tile that shares a superstar's trainer build. It shows the superstar's
 * portrait, the sender's name and a timestamp. For v2 build entries it also decodes the message
 * into trainer slots, portraits and lock icons. The decoded wrestler then drives a tooltip list of
 * trainer boosts, which is rebuilt on every populate.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using MisaFen;
using UnityEngine.UI;
using JsonFx.Json;

public class FactionTrainerShareTileScript : FactionMessageTileControllerBase {

	private TrainerBuildsChatEntry entry;
	private WrestlerItem mMainWrestler;

	[SerializeField]
	private Image mainSSPortrait;
	[SerializeField]
	private UnityEngine.UI.Image[] trainerSSPortraits;
	[SerializeField]
	private GameObject[] plusIcons;


	[SerializeField]
	private LORNETIATextMeshProUGUI titleText;

	[SerializeField]
	private GameObject[] lockIcons;

	[Header("Tooltip")]
	[SerializeField]
	private GameObject tooltipListParent;
	[SerializeField]
	private GameObject boostInfoPrefab;


	[Header("Shared")]
	[SerializeField]
	private LORNETIATextMeshProUGUI userName;
	[SerializeField]
	private LORNETIATextMeshProUGUI timeStamp;

	protected override void UpdateImpl() {
		// Only the relative time is refreshed here, while everything else is set in PopulateImpl.
		timeStamp.text = data.timeAgo;
	}

	protected override void PopulateImpl() {
		entry = data.chatInfo as TrainerBuildsChatEntry;
		if (entry != null)
		{
			if (entry.Type == ChatEntryInfo.EType.TrainerBuilds_v2) {
				if (userName != null && data.username != null && data.RoleInBrackets != null) {
					userName.text = data.username + " " + data.RoleInBrackets;
				}

				mMainWrestler = new WrestlerItem(entry.SSID, 0);
				var mData = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(entry.SSID, true);

				if (mainSSPortrait != null && mData != null) {
					mainSSPortrait.sprite = SharedSpritesHolder.Instance.GetWrestlerPortrait(mData);
				}

				// Clears the new item's trainer slots before the slots are filled from the
				// message.
				mMainWrestler.ResetTrainerSlot();
				int idx = 0;

				// All portraits and plus icons are hidden first, so a reused tile shows none left
				// over from an earlier entry.
				for (int j = 0; j < trainerSSPortraits.Length; j++) {
					if (trainerSSPortraits[j] != null) {
						trainerSSPortraits[j].gameObject.SetActive(false);
					}
				}
				for (int j = 0; j < plusIcons.Length; j++) {
					if (plusIcons[j] != null) {
						plusIcons[j].SetActive(false);
					}
				}

				// The message is a comma-separated list of "trainerID:level" pairs. Empty segments
				// are skipped but still use up their slot index.
				var splits = entry.Message.Split(',');
				for (int i = 0; i < splits.Length; ++i)
				{
					if (string.IsNullOrEmpty(splits[i]))
					{
						continue;
					}

					var trainerData = splits[i].Split(':');
					if (trainerData.Length >= 2) {
						var traineLvl = 0;
						// If the level fails to parse, traineLvl is left at 0.
						int.TryParse(trainerData[1], out traineLvl);

						// Slot index i follows the segment position, while idx counts only decoded
						// trainers so that portraits stay packed. For the message "a:3,,b:5",
						// trainer a at level 3 goes to slot 0 and trainer b at level 5 goes to
						// slot 2, and portraits 0 and 1 are shown.
						mMainWrestler.Trainers[i] = new Trainer(trainerData[0], traineLvl,false,false);

						if (trainerSSPortraits[idx] != null) {
							trainerSSPortraits[idx].gameObject.SetActive(true);
							trainerSSPortraits[idx].sprite = SharedSpritesHolder.Instance.GetWrestlerPortrait(mMainWrestler.Trainers[i].wrestler.Form);
						}

						if (plusIcons[idx] != null) {
							plusIcons[idx].SetActive(true);
						}

						idx = idx + 1;
					}
				}

				for (int i = 0; i < lockIcons.Length; i++) {
					if (lockIcons[i] != null) {
						// Each lock icon reflects the lock state of the slot with the same index,
						// not the shared build.
						lockIcons[i].SetActive(MiscParams.IsTrainerSlotLocked(i));
					}
				}

				string titleStr = LORNETIALocalization.Get("!!TRAINERS_SHARE_BUILD_V2");
				string highlightColor = "<color=#FFFF00>";
				// The localized title's color and name placeholders are replaced: color with
				// yellow markup and the name with the upper-cased localized superstar name.
				titleStr = titleStr.Replace("<color>", highlightColor);
				titleStr = titleStr.Replace("<ss_name>", LORNETIALocalization.Get(mMainWrestler.Form.Name).ToUpper());
				titleText.text = titleStr;
			} else {
				mMainWrestler = new WrestlerItem(entry.SSID, 0);
				var mData = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(entry.SSID, true);

				if (mainSSPortrait != null && mData != null) {
					mainSSPortrait.sprite = SharedSpritesHolder.Instance.GetWrestlerPortrait(mData);
				}
			}
		}

		PopulateTooltipInfo();
	}

	public void PopulateTooltipInfo()
	{
		List<BuffData> bonusBuffs = new List<BuffData>();
		List<Boost> boosts = new List<Boost>();

		// Active buffs for the decoded wrestler are narrowed to user trainers, and then only buffs
		// sourced from a trainer become boosts.
		bonusBuffs = DataManager<TrainerDataManager, TrainerData>.Instance.GetActiveBuff(mMainWrestler, true);
		bonusBuffs = DataManager<TrainerDataManager, TrainerData>.Instance.GetFilteredBuff(bonusBuffs, TrainerData.TrainerType.User);
		if (bonusBuffs != null) {
			foreach (BuffData data in bonusBuffs) {
				if (data.Source != BuffData.BuffSource.Trainer) {
					continue;
				}

				Boost boost = new Boost(data.IconName, data.Desc, data.TrainerRarity);
				boosts.Add(boost);
			}
		}

		// Old boost tiles are destroyed before new ones are added, so repeated populates do not
		// stack duplicates.
		tooltipListParent.transform.DestroyAllChildren();
		foreach (Boost boost in boosts)
		{

			GameObject newObj = tooltipListParent.InstantiateAsChild(boostInfoPrefab);
			BattleSuperstarInfoBoostTileController controller = newObj.GetComponent<BattleSuperstarInfoBoostTileController>();
			controller.Populate(boost.IconName, boost.BoostBenefit, 0);
		}

	}


}
