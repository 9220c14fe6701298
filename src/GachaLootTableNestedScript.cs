/*
 * Builds the same merged, sorted list of possible rewards as the loot-table popup, but
 * instantiates the tiles directly under RewardGrid instead of feeding a scroller. Populate clears
 * the grid, fills this class's own static featured-wrestler cache, maps and merges rewards through
 * PopulateReward, and sorts. It then walks the sorted list, inserting a localized section header
 * each time the category key changes. Headers and tiles that carry a ScrollerTileAutoHide get it
 * bound to scrollRect. Calling Populate again replaces the previous contents.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using MisaFen;
using TMPro;

public class GachaLootTableNestedScript : MonoBehaviour
{
	[Header("Gacha Loot Table")]
	[SerializeField] GameObject SectionHeader_Template;
	[SerializeField] public GameObject RewardGrid;
	[SerializeField] public ScrollRect scrollRect;
	bool mButtonActive = true;

	/// <summary>
	/// This is separate from the popup's dictionary of the same name and is rebuilt on every
	/// Populate.
	/// </summary>
	static Dictionary<string, int> featuredWrestlerOrder = new Dictionary<string, int>();

	public static int GetFeaturedWrestlerOrder(string groupID)
	{
		if (featuredWrestlerOrder.ContainsKey(groupID))
		{
			return featuredWrestlerOrder[groupID];
		}

		// -1 stands for a group ID that is not among the featured wrestlers.
		return -1;
	}

	public static void CacheFeaturedWrestlerOrder(GachaEventStatus gachaEvent)
	{
		featuredWrestlerOrder.Clear();
		int order = 0;
		for (int i = 0; i < gachaEvent.Event.GetFeaturedItemCount(); i++)
		{
			var item = gachaEvent.Event.GetFeaturedItem(i);

			if (item.item.Poster != null && item.item.Poster.WrestlerToRecruit != null)
			{
				// Featured items that are not wrestler posters take no index, and a group ID
				// listed twice ends with its later index.
				featuredWrestlerOrder[item.item.Poster.WrestlerToRecruit.GroupID] = order++;
			}
		}
	}

	public void Populate(GachaEventStatus gachaEvent)
	{
		// Clearing first removes earlier tiles and headers, so repeated calls do not stack them.
		UnityExtensions.DestroyAllChildren(RewardGrid.transform);

		CacheFeaturedWrestlerOrder(gachaEvent);

		List<GachaRewardTileData> scrollerData = new List<GachaRewardTileData>();
		// WeightTable is dereferenced without a check, so the event must have one. A null reward
		// list just leaves the grid empty.
		var prossibleRewards = gachaEvent.Event.WeightTable.AllPossibleRewards;

		if (prossibleRewards != null)
		{
			foreach (var reward in prossibleRewards)
			{
				switch (reward.ItemRewarded.ItemType)
				{
					case InventoryItemType.Currency:
						{
							switch (reward.ItemRewarded.Currency.CurrencyCategory)
							{
								case CurrencyCategoryEnum.GachaToken:
									{
										PopulateReward(scrollerData, GachaRewardType.GachaToken, reward, reward.Amount);
									}
									break;
								case CurrencyCategoryEnum.FightCardToken:
									{
										PopulateReward(scrollerData, GachaRewardType.JumpHawk, reward, reward.Amount);
									}
									break;
								case CurrencyCategoryEnum.NormalCurrency:
								{
									// Only these two normal-currency IDs are shown; any other
									// NormalCurrency reward is dropped.
									if (string.Equals(reward.ItemRewarded.Currency.ID, "HardCurrency"))
									{
										PopulateReward(scrollerData, GachaRewardType.HardCurrency, reward, reward.Amount);
									}
									else if (string.Equals(reward.ItemRewarded.Currency.ID, "SoftCurrency"))
									{
										PopulateReward(scrollerData, GachaRewardType.SoftCurrency, reward, reward.Amount);
									}
								}
								break;
								case CurrencyCategoryEnum.CharacterShard:
									{
										PopulateReward(scrollerData, GachaRewardType.Shard, reward, reward.Amount);
									}
									break;
								case CurrencyCategoryEnum.CharacterXPCurrency:
									{
										PopulateReward(scrollerData, GachaRewardType.Firmware, reward, reward.Amount);
									}
									break;
								case CurrencyCategoryEnum.AbilityToken:
									{
										PopulateReward(scrollerData, GachaRewardType.ResearchToken, reward, reward.Amount);
									}
									break;
								case CurrencyCategoryEnum.Gear:
									{
										PopulateReward(scrollerData, GachaRewardType.Gear, reward, reward.Amount);
									}
									break;
								case CurrencyCategoryEnum.HealthPack:
								{
									PopulateReward(scrollerData, GachaRewardType.HealthPack, reward, reward.Amount);
								}
								break;
								case CurrencyCategoryEnum.BagToken:
								{
									PopulateReward(scrollerData, GachaRewardType.GrabBag, reward, reward.Amount);
								}
								break;
							}
						}
						break;
					case InventoryItemType.Poster:
						{
							if (reward.ItemRewarded.Poster.WrestlerToRecruit != null)
							{
								// Wrestler tiles carry rarity in min and max, not an amount.
								PopulateReward(scrollerData, GachaRewardType.Wrestler, reward, reward.ItemRewarded.Poster.WrestlerToRecruit.Rarity);
							}
						}
						break;
					case InventoryItemType.Skin:
						{
							PopulateReward(scrollerData, GachaRewardType.Skin, reward, reward.Amount);
						}
						break;
				}
			}
		}
		scrollerData.Sort();

		// Headers depend on the sort placing tiles of the same type next to each other, since each
		// type maps to one category key.
		string lastSectionCategory = string.Empty;
		string category = string.Empty;

		for (int i = 0; i < scrollerData.Count; i++)
		{
			var rewardData = scrollerData[i];

			switch (rewardData.type)
			{
				// Every type the mapping above can produce has a case here, so category is always
				// set for the current tile.
				case GachaRewardType.Wrestler:
					category = "!!TIPS_TOKENS_TITLE";
					break;
				case GachaRewardType.Shard:
					category = "!!BLUEPRINT_PIECE";
					break;
				case GachaRewardType.Firmware:
					category = "!!GRABBAG_JAEGERXP_ALL";
					break;
				case GachaRewardType.ResearchToken:
					category = "!!RESEARCH_TOKENS";
					break;
				case GachaRewardType.Gear:
					category = "!!BUTTON_GEAR";
					break;
				case GachaRewardType.HealthPack:
					category = "!!CURRENCY_HEALTHPACK";
					break;
				case GachaRewardType.HardCurrency:
					category = "!!CURRENCY_HARD";
					break;
				case GachaRewardType.SoftCurrency:
					category = "!!CURRENCY_SOFT";
					break;
				case GachaRewardType.Skin:
					// Wrestler and Skin share a key, as do GrabBag and GachaToken, so adjacent
					// types with the same key end up under one header.
					category = "!!TIPS_TOKENS_TITLE";
					break;
				case GachaRewardType.JumpHawk:
					category = "!!FC_TICKETS";
					break;
				case GachaRewardType.GrabBag:
				case GachaRewardType.GachaToken:
					// The inventory's Loot section, which lists bag and gacha tokens.
					category = "!!GEM_LOOT";
					break;
			}

			// Only a change of key starts a new section. For example, tiles [Shard, Shard, Gear]
			// produce one Shard header followed by one Gear header.
			if (lastSectionCategory != category)
			{
				lastSectionCategory = category;
				GameObject header = this.RewardGrid.InstantiateAsChild(SectionHeader_Template);
				// The "<val1>" placeholder in the localized "!!POTENTIAL_REWARD" template is
				// replaced by the localized category name.
				header.GetComponentInChildren<LORNETIATextMeshProUGUI>().text = LORNETIALocalization.Get("!!POTENTIAL_REWARD").Replace("<val1>", LORNETIALocalization.Get(category));
				ScrollerTileAutoHide autoHideHeader = header.GetComponent<ScrollerTileAutoHide>();
				if (autoHideHeader != null)
				{
					autoHideHeader.Init(scrollRect);
				}
			}

			// The tile prefab is looked up by name from UIPrefabs and filled directly, not through
			// PopulateGachaRewardTile.
			GameObject go = this.RewardGrid.InstantiateAsChild(UIPrefabs.GetPrefab("frontEnd_gacha_reward_tile"));
			GachaRewardTileScript rewardTileScript = go.GetComponent<GachaRewardTileScript>();
			rewardTileScript.Populate(rewardData);
			ScrollerTileAutoHide autoHide = go.GetComponent<ScrollerTileAutoHide>();
			if (autoHide != null)
			{
				autoHide.Init(scrollRect);
			}
		}
	}


	public void PopulateReward(List<GachaRewardTileData> scrollerData, GachaRewardType type, RewardEntry reward, int amount)
	{
		// Matching works as in the popup: type plus group ID, currency name, icon texture or skin
		// ID, and types without a case merge on type alone. string.Equals here treats two null
		// names as a match.
		GachaRewardTileData existingReward = scrollerData.Find(delegate (GachaRewardTileData x) {
			bool isMatch = false;
			isMatch = x.type == type;
			if (isMatch)
			{
				switch (x.type)
				{
					case GachaRewardType.Wrestler:
						{
							isMatch = string.Equals(x.itemRewarded.Poster.WrestlerToRecruit.GroupID, reward.ItemRewarded.Poster.WrestlerToRecruit.GroupID);
						}
						break;
					case GachaRewardType.Shard:
						{
							isMatch = string.Equals(x.itemRewarded.Currency.CurrencyName, reward.ItemRewarded.Currency.CurrencyName);
						}
						break;
					case GachaRewardType.Firmware:
						{
							isMatch = string.Equals(x.itemRewarded.Currency.CurrencyName, reward.ItemRewarded.Currency.CurrencyName);
						}
						break;
					case GachaRewardType.ResearchToken:
						{
							isMatch = string.Equals(x.itemRewarded.Currency.CurrencyName, reward.ItemRewarded.Currency.CurrencyName);
						}
						break;
					case GachaRewardType.Gear:
						{
							isMatch = string.Equals(x.itemRewarded.Currency.CurrencyName, reward.ItemRewarded.Currency.CurrencyName);
						}
						break;
					case GachaRewardType.GrabBag:
						{
							isMatch = string.Equals(x.itemRewarded.Currency.IconTexture, reward.ItemRewarded.Currency.IconTexture);

							if (isMatch)
							{
								// This runs inside the Find predicate, so the first matching
								// grab-bag tile's max goes up by one per merge, before the range
								// check below.
								x.max++;
							}
						}
						break;
					case GachaRewardType.Skin:
						{
							isMatch = string.Equals(x.itemRewarded.Skin.ID, reward.ItemRewarded.Skin.ID);
						}
						break;
				}
			}

			return isMatch;
		});

		if (existingReward == null)
		{
			existingReward = new GachaRewardTileData();
			existingReward.type = type;
			existingReward.itemRewarded = reward.ItemRewarded;
			existingReward.min = amount;
			existingReward.max = amount;
			existingReward.DataPopulateCallback = PopulateGachaRewardTile;
			scrollerData.Add(existingReward);
		}
		else
		{
			// Example: amounts 3, then 1, then 7 leave min 1 and max 7.
			if (amount < existingReward.min)
			{
				existingReward.min = amount;
			}
			else if (existingReward.max < amount)
			{
				existingReward.max = amount;
			}
		}
	}

	/// <summary>
	/// This is assigned as the tile data's populate callback; it casts the data back and fills the
	/// tile script.
	/// </summary>
	void PopulateGachaRewardTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView cellview, ScrollerDataBase data, GameObject go)
	{
		GachaRewardTileData tileInfo = data as GachaRewardTileData;
		GachaRewardTileScript rewardTileScript = go.GetComponent<GachaRewardTileScript>();
		rewardTileScript.Populate(tileInfo);
	}
}
