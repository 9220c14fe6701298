/*
 * A popup that shows gacha pull results as tiles. PushRoutine reads the "rewards" list and
 * "gachaName" from the screen info, fills the title and pull count, and calls Populate. Populate
 * groups rewards by character group id. Each character group becomes one tile, ordered by the
 * action it allows. The rest are sorted by type and id and cut into tiles of at most five, placed
 * after the character tiles. GachaResultTileData works out shard totals and whether a group can be
 * poster-activated, activated or promoted, and that result picks the tile prefab. DataRefreshDone
 * gates the Roster and Loot buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using Multiplayer;
using TMPro;
using UnityEngine;

public class GachaResultController : PopupContentScreen
{
    /// <summary>
    /// Holds the list last passed to Populate. It is the caller's list, and it is re-sorted inside
    /// the per-group lists.
    /// </summary>
    List<RewardEntry> mRewardEntries;

	[Header("Gacha Result")]
	public GameObject TileGrid;
	public GameObject ChildRoot;
	public GameObject GachaContainerPrefab;
	/// <summary>
	/// Static, so the selection is shared by every instance. OnSoldOrRecruited marks this tile and
	/// then clears it.
	/// </summary>
	public static GachaContainerTileScript SelectedTile;
    public LORNETIATextMeshProUGUI GachaBoxName;
    public LORNETIATextMeshProUGUI GachaCount;

	[Header("New Gacha Result")]
	public GameObject Container;
	public GameObject GachaResultTilePrefab;
	public GameObject GachaResultTileShortPrefab;

	List<GachaResultTileScript> tileScripts = new List<GachaResultTileScript>();

	private bool DataRefreshDone = true;

	/// <summary>
	/// A poster maps to its recruit's GroupID and a character shard currency maps to its shard
	/// group. Anything else returns null, which sends the reward to the non-character section.
	/// </summary>
	public static string TryGetGroupId(InventoryItem item)
	{
		if (item.Poster != null)
		{
			return item.Poster.WrestlerToRecruit.GroupID;
		}
		else if (item.Currency != null && item.Currency.CurrencyCategory == CurrencyCategoryEnum.CharacterShard)
		{
			return item.Currency.CharacterShardGroupId;
		}

		return null;
	}

	public override void Setup()
	{
		base.Setup();
	}

	public override IEnumerator PushRoutine(ScreenInfo info)
    {
        string gachaName = string.Empty;
        int rewardCount = 0;

        // With no info or no rewards the count stays 0 and the title is looked up from a blank
        // name.
        if (info != null)
        {
			List<RewardEntry> rewards = info.TryGet<List<RewardEntry>>("rewards");
			if (rewards != null)
            {
                Populate(rewards);
                rewardCount = rewards.Count;
            }
            gachaName = info.TryGet<string>("gachaName");
        }

        SetTitle(LORNETIALocalization.Get(gachaName), false, -1f);
        GachaCount.text = LORNETIALocalization.Get("!!GACHA_RESUYLTS_FROM_PULLS").Replace("<val1>", rewardCount.ToString());
        // Tiles are built before the base routine runs, and its enumerator is returned directly.
        return base.PushRoutine(info);
    }

	public void Populate(List<RewardEntry> entries)
	{
		DataRefreshDone = true;

		mRewardEntries = entries;

		// Old tiles are destroyed first so repeated calls do not stack results.
		ClearGachaResult();

		string nonJaegerKey = "nonJaegerRewards";

		Dictionary<string, List<RewardEntry>> sketchSections = new Dictionary<string, List<RewardEntry>>();
		foreach (var r in mRewardEntries)
		{
			var sectionKey = TryGetGroupId(r.ItemRewarded);
			if (String.IsNullOrEmpty(sectionKey))
			{
				// Push other rewards into the extra key
				sectionKey = nonJaegerKey;
			}


			List<RewardEntry> tempList;
			if (sketchSections.TryGetValue(sectionKey, out tempList))
			{
				tempList.Add(r);
			}
			else
			{
				sketchSections.Add(sectionKey, new List<RewardEntry> { r });
			}
		}

		List<GachaResultTileData> exclusiveData = new List<GachaResultTileData>();
		var nonJaegers = new List<GachaResultTileData>();
		foreach (var s in sketchSections.Keys)
		{
			List<RewardEntry> rewards = sketchSections[s];

			if (s == nonJaegerKey)
			{
				rewards.Sort(new NonJaegerRewardComparer());

				// Chunks of five, so 12 rewards give ceil(2.4) = 3 tiles covering ranges (0,5),
				// (5,5) and (10,2).
				int len = Mathf.CeilToInt(rewards.Count / 5f);
				for (int i = 0; i < len; i++)
				{
					int index = i * 5;
					int count = Mathf.Min(5, rewards.Count - index);

					nonJaegers.Add(new GachaResultTileData(rewards.GetRange(index, count)));
				}
			}
			else
			{
				exclusiveData.Add(new GachaResultTileData(rewards));
			}
		}

		// List.Sort is not stable, so tiles with the same mode can swap order. The non-character
		// chunks are appended after sorting and so always come last.
		exclusiveData.Sort(new GachaResultTileComparer());
		exclusiveData.AddRange(nonJaegers);

		foreach (var d in exclusiveData)
		{
			// Tiles with a Mode use the full prefab. Non-character chunks and groups with nothing
			// to do get the short one.
			GameObject prefab = d.Mode.HasValue ? GachaResultTilePrefab : GachaResultTileShortPrefab;
			GameObject resultTileObject = Container.InstantiateAsChild(prefab);
			resultTileObject.SetActive(true);

			GachaResultTileScript script = resultTileObject.GetComponent<GachaResultTileScript>();
			script.Populate(d);
		}
	}

	/// <summary>
	/// On success it either fetches all color data, with PosterUpdated as the callback, or calls
	/// PosterUpdated directly before the first-time flow is complete. On failure it reopens the
	/// buttons at once.
	/// </summary>
	void WrestlerUpdated(bool success, Dictionary<string, object> dict)
	{
		if (success)
		{
			if (TutorialController.Instance.IsFTUEComplete())
			{
				TFServerOp serverOp = Multiplayer.Multiplayer.GetAllColorTP(SessionManager.Instance.theSession, PosterUpdated);
				ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_COLOR_TP, null, serverOp);
				serverOp.Execute();
			}
			else
			{
				PosterUpdated(success, dict);
			}
		}
		else
		{
			DataRefreshDone = true;
		}
	}

	void PosterUpdated(bool success, Dictionary<string, object> dict)
	{
		DataRefreshDone = true;
	}

	public void ClearGachaResult()
	{
		Container.transform.DestroyAllChildren();
		tileScripts.Clear();
	}

	public void RefreshOverlayForAll()
	{
	}

	/// <summary>
	/// Does nothing without a selected tile. The selection is cleared afterwards, so a second call
	/// has no effect.
	/// </summary>
	public void OnSoldOrRecruited(bool isSold = false, bool isReruited = false)
	{
		if (SelectedTile == null)
			return;

		SelectedTile.IsSold = isSold;
		SelectedTile.IsRecruited = isReruited;

		RefreshOverlayForAll();

		SelectedTile = null;
	}

	public void MenuHideFunc()
	{
		// Resets the sequence's gacha mode and removes the result tiles.
		GachaSequenceController.Instance.GachaMode = GachaModeEnum.None;
		ClearGachaResult();	// reset all
	}

	public void OnClickRosterButton()
	{
		// Clicks are ignored while a data refresh is pending.
		if (!DataRefreshDone)
		{
			return;
		}

		MenuHideFunc();
		BottomMenuController.Instance.OnClickButton(MenuType.Roster);
	}

	public void OnClickLootButton()
	{
		if (!DataRefreshDone)
		{
			return;
		}

		MenuHideFunc();
		CloseScreen();
	}

	private class GachaResultTileComparer : IComparer<GachaResultTileData>
	{
		/// <summary>
		/// PosterActivate ranks 0, Activate 1, Promote 2, and null or any other mode 3, so
		/// activatable characters come first.
		/// </summary>
		private int GetOrder(ActivatePromoteController.Mode? mode)
		{
			if (mode == ActivatePromoteController.Mode.PosterActivate && mode != null)
			{
				return 0;
			}
			else if (mode == ActivatePromoteController.Mode.Activate && mode != null)
			{
				return 1;
			}
			else if (mode == ActivatePromoteController.Mode.Promote && mode != null) {
				return 2;
			}

			return 3;
		}

		public int Compare(GachaResultTileData x, GachaResultTileData y)
		{
			return GetOrder(x.Mode).CompareTo(GetOrder(y.Mode));
		}
	}

	private class NonJaegerRewardComparer : IComparer<RewardEntry>
	{
		/// <summary>
		/// Orders by item type, then by item id within the same type.
		/// </summary>
		public int Compare(RewardEntry x, RewardEntry y)
		{
			InventoryItem xItem = x.ItemRewarded;
			InventoryItem yItem = y.ItemRewarded;

			if (xItem.ItemType == yItem.ItemType)
			{
				return xItem.GetItemID().CompareTo(yItem.GetItemID());
			}

			return xItem.ItemType.CompareTo(yItem.ItemType);
		}
	}
}

public class GachaResultTileData
{
	public List<RewardEntry> RewardEntries { get; private set; }
	public string WrestlerId { get; private set; }
	public int InventoryShardAmount { get; private set; }
	public int GachaShardAmount { get; private set; }
	public int PreGachaInventoryShardAmount { get; private set; }
	public int Rarity { get; private set; }
	public int PromoteRarity { get; private set; }
	public int ShardCost { get; private set; }
	public ActivatePromoteController.Mode? Mode { get; private set; }

	/// <summary>
	/// A null or empty list leaves every number at zero and Mode null.
	/// </summary>
	public GachaResultTileData(List<RewardEntry> rewardEntries)
	{
		RewardEntries = rewardEntries;

		if (rewardEntries != null && rewardEntries.Count > 0)
		{
			string groupId = GachaResultController.TryGetGroupId(rewardEntries[0].ItemRewarded);
			// Only character groups get shard and mode data. Other entries keep Mode null and show
			// as short tiles.
			if (!String.IsNullOrEmpty(groupId))
			{
				// Sort orange posters to the front of sorted reward entries.
				RewardEntries.Sort(new JaegerRewardComparer());

				// Assume all reward entries are the same type exclusive (characters)
				InventoryItem item = rewardEntries[0].ItemRewarded;
				// The shard currency comes from the first entry: its own currency id if it is a
				// shard, or the recruit's shard type if it is a poster.
				string shardType = item.Poster == null ? item.Currency.ID : item.Poster.WrestlerToRecruit.ShardType.ID;

				// Shards in inventory
				InventoryShardAmount = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(shardType);

				// Shards from gacha
				GachaShardAmount = 0;
				// A duplicate poster counts its DupeValue and anything else counts its Amount, so
				// a dupe worth 10 plus a shard reward of 5 gives 15.
				foreach (var r in rewardEntries)
				{
					if (r.ItemRewarded.Poster != null && r.ItemRewarded.PosterUsage == PosterUsageType.Dupe)
					{
						GachaShardAmount += r.ItemRewarded.Poster.DupeValue;
					}
					else
					{
						GachaShardAmount += r.Amount;
					}
				}

				// Shards from inventory
				PreGachaInventoryShardAmount = InventoryShardAmount - GachaShardAmount;

				WrestlerItem existingWrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestlerBySSGroupID(groupId);
				if (existingWrestler != null)
				{
					WrestlerId = existingWrestler.Form.ID;
					Rarity = existingWrestler.Form.Rarity;

					// The promotion ceiling is read from the form at the rarity the wrestler
					// started with. ShardCost here is only the next step's cost.
					int evoMaxRarity = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(WrestlerItem.GetWrestlerIDWithSSGroupRarity(groupId, existingWrestler.StartedRarity)).EvoMaxRarity;
					WrestlerData promotable = existingWrestler.Form;
					if (promotable != null && promotable.Rarity < evoMaxRarity)
					{
						ShardCost += promotable.PromotionShardCost;
						// For example, rarity 3 with a ceiling of 5, cost 30 and 40 shards gives
						// PromoteRarity 4 and Mode Promote. With 20 shards it stays at 3 and Mode
						// stays null.
						if (InventoryShardAmount >= ShardCost)
						{
							promotable = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(WrestlerItem.GetWrestlerIDWithSSGroupRarity(groupId, promotable.Rarity + 1));
						}
					}

					PromoteRarity = promotable.Rarity;
					if (Rarity < PromoteRarity)
					{
						Mode = ActivatePromoteController.Mode.Promote;
					}
				}
				else if (item.Poster != null && item.PosterUsage == PosterUsageType.None)
				{
					ShardCost = 0;
					WrestlerId = item.Poster.WrestlerToRecruit.ID;
					Rarity = item.Poster.Rarity;
					Mode = ActivatePromoteController.Mode.PosterActivate;
				}
				else
				{
					// Otherwise the group's base wrestler sets the unlock cost, and Activate
					// applies only when the shards held cover it.
					WrestlerData wrestler = DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData(groupId).BaseWrestler;
					WrestlerId = wrestler.ID;
					ShardCost = wrestler.UnlockShardCost;
					Rarity = wrestler.Rarity;

					if (InventoryShardAmount >= ShardCost)
					{
						Mode = ActivatePromoteController.Mode.Activate;
					}

					// Don't activate poster that user already owns poster for.
					PosterData posterEntry = PlayerInfoScript.Instance.SaveData.ResourcesData.GetPosterDataByWresterId(WrestlerId);
					if (posterEntry != null)
					{
						ShardCost = 0;
						Mode = ActivatePromoteController.Mode.PosterActivate;
					}
				}
			}
		}
	}

	private class JaegerRewardComparer : IComparer<RewardEntry>
	{
		/// <summary>
		/// A new poster (usage None) on the left compares as smaller whatever the right is, which
		/// moves new posters toward the front.
		/// </summary>
		public int Compare(RewardEntry x, RewardEntry y)
		{
			InventoryItem xItem = x.ItemRewarded;
			InventoryItem yItem = y.ItemRewarded;

			if (xItem.Poster != null && xItem.PosterUsage == PosterUsageType.None)
			{
				return -1;
			}
			else if (yItem.Poster != null && yItem.PosterUsage == PosterUsageType.None)
			{
				return 1;
			}

			return 0;
		}
	}
}
