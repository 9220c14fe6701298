/*
 * Popup that lists every reward an event's weight table can award, with one tile per distinct
 * reward and its amount range. PushRoutine takes the event status from the screen info and calls
 * Populate before the base push runs. Populate first fills the static featured-wrestler order,
 * because GachaRewardTileData.CompareTo reads it during the later Sort. It then maps each possible
 * reward to a GachaRewardType, merges duplicates through PopulateReward, sorts, and hands the
 * array to the scroller, whose cells are filled by PopulateGachaRewardTile. mButtonActive lets the
 * back button close the screen only once until the screen regains focus.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using EnhancedUI.EnhancedScroller;
using MisaFen;

public class GachaLootTableController : PopupContentScreen
{
	/// <summary>
	/// This is the key under which the caller must put the GachaEventStatus in the ScreenInfo;
	/// PushRoutine reads it without a check.
	/// </summary>
	public static string GACHA_EVENT = "gachaEvent";

	[Header("Gacha Loot Table")]
	[SerializeField] LORNETIATextMeshProUGUI title;
	[SerializeField] LORNETIATextMeshProUGUI subtitle;
	[SerializeField] ScrollerController scrollerCtrl;

	GachaEventStatus gachaEvent = null;

    bool mButtonActive = true;

	public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
	{
		gachaEvent = info.Get<GachaEventStatus>(GACHA_EVENT);

		// This runs before base.PushRoutine, so the list is filled before the base push routine
		// starts.
		Populate();

		return base.PushRoutine(info);
	}

    public override void OnFocus()
    {
        mButtonActive = true;
        base.OnFocus();
    }

	/// <summary>
	/// This dictionary is static and shared by every instance. It maps a wrestler group ID to its
	/// position among the event's featured items and is rebuilt on each Populate.
	/// </summary>
	static Dictionary<string, int> featuredWrestlerOrder = new Dictionary<string, int>();

	public static int GetFeaturedWrestlerOrder(string groupID)
	{
		if(featuredWrestlerOrder.ContainsKey(groupID))
		{
			return featuredWrestlerOrder[groupID];
		}

		// -1 means the group is not featured, and CompareTo tests for exactly this value.
		return -1;
	}

	public static void CacheFeaturedWrestlerOrder(GachaEventStatus gachaEvent)
	{
		featuredWrestlerOrder.Clear();
		int order = 0;
		// Only featured posters that recruit a wrestler take an index. For example, featured items
		// [wrestler A, skin, wrestler B] give A→0 and B→1. A group ID listed twice keeps its later
		// index.
		for(int i = 0; i < gachaEvent.Event.GetFeaturedItemCount(); i++)
		{
			var item = gachaEvent.Event.GetFeaturedItem(i);

			if(item.item.Poster != null && item.item.Poster.WrestlerToRecruit != null)
			{
				featuredWrestlerOrder[item.item.Poster.WrestlerToRecruit.GroupID] = order++;
			}
		}
	}

	void Populate()
	{
		SetTitle(gachaEvent.Event.Name);

		if(subtitle != null)
		{
			subtitle.text = LORNETIALocalization.Get(gachaEvent.Event.LootTableDescription);
		}

		CacheFeaturedWrestlerOrder(gachaEvent);
	
		List<GachaRewardTileData> scrollerData = new List<GachaRewardTileData>();
		var prossibleRewards = gachaEvent.Event.WeightTable.AllPossibleRewards;
		
		if (prossibleRewards != null)
		{
			// Some rewards produce no tile: currency categories not listed below, NormalCurrency
			// other than HardCurrency or SoftCurrency, and posters without a wrestler.
			foreach (var reward in prossibleRewards)
			{
				switch (reward.ItemRewarded.ItemType)
				{
					case InventoryItemType.Currency:
					{
						switch(reward.ItemRewarded.Currency.CurrencyCategory)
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
							// For wrestler tiles, min and max track rarity rather than an amount.
							PopulateReward(scrollerData, GachaRewardType.Wrestler, reward, reward.ItemRewarded.Poster.WrestlerToRecruit.Rarity );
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
		// The sort must come after CacheFeaturedWrestlerOrder, since wrestler comparisons read
		// that cache.
		scrollerData.Sort();
		scrollerCtrl.SetData(scrollerData.ToArray());
		scrollerCtrl.Reset();
	}

	void PopulateReward(List<GachaRewardTileData> scrollerData, GachaRewardType type, RewardEntry reward, int amount)
	{
		// A tile matches on type plus a per-type key: group ID for wrestlers, currency name for
		// shards, firmware, research tokens and gear, icon texture for grab bags, and skin ID for
		// skins. Types with no case here (gacha tokens, jump hawk, hard and soft currency, health
		// packs) match on type alone, so all their rewards fold into one tile.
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
						isMatch = x.itemRewarded.Currency.CurrencyName == reward.ItemRewarded.Currency.CurrencyName;
					}
					break;
					case GachaRewardType.Firmware:
					{
						isMatch = x.itemRewarded.Currency.CurrencyName == reward.ItemRewarded.Currency.CurrencyName;
					}
					break;
					case GachaRewardType.ResearchToken:
					{
						isMatch = x.itemRewarded.Currency.CurrencyName == reward.ItemRewarded.Currency.CurrencyName;
					}
					break;
					case GachaRewardType.Gear:
					{
						isMatch = x.itemRewarded.Currency.CurrencyName == reward.ItemRewarded.Currency.CurrencyName;
					}
					break;
					case GachaRewardType.GrabBag:
					{
						isMatch = string.Equals(x.itemRewarded.Currency.IconTexture, reward.ItemRewarded.Currency.IconTexture);

						// Find stops at the first match, so the matched grab-bag tile's max rises
						// by one per call, before the min/max update below.
						if(isMatch)
						{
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
			// This widens the range. Amounts 10, 50, 25 give min and max of 10 after the first,
			// max 50 after the second, and no change for 25. The else-if can skip the max check
			// because min never exceeds max.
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
	/// The scroller calls this for each cell; the cell's GameObject must carry a
	/// GachaRewardTileScript.
	/// </summary>
	void PopulateGachaRewardTile(EnhancedScrollerCellView cellview, ScrollerDataBase data, GameObject go)
	{
		GachaRewardTileData tileInfo = data as GachaRewardTileData;
		GachaRewardTileScript rewardTileScript = go.GetComponent<GachaRewardTileScript>();
		rewardTileScript.Populate(tileInfo);
	}

	public void OnClickBack()
    {
        // Repeat clicks are ignored until OnFocus sets the flag again.
        if (!mButtonActive)
            return;
        mButtonActive = false;
        CloseScreen();
    }
}
