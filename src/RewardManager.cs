/*
 * Builds and queries end-of-battle rewards around the shared static mQuestRewards.
 * GetClientQuestReward replaces it with a fresh QuestRewards, adds PVP fame entries and XP, and
 * returns it. AddPVPBattleReward appends to that same object, so its entries only reach the
 * current result when it runs after that reset. Star, pin and loot-gem helpers read the teams of
 * the WPGame singleton. The list helpers merge, test and sort RewardRangeEntry lists by item ID.
 */
using MisaFen;
using System.Collections.Generic;
using UnityEngine;

public class RewardManager
{
	public class QuestRewards
	{
		public int XP;

		public RewardEntry GuaranteedRewardEntry;

		public int Stars;

		public List<RewardEntry> CurrencyLooted = new List<RewardEntry>();

		public List<RewardEntry> ItemLooted = new List<RewardEntry>();

		public int BaseRewardsCount = 3;

		/// <summary>
		/// Reads the static mQuestRewards rather than this instance. With 5 looted items and
		/// BaseRewardsCount 3 it returns items 0–2; with 2 items it returns both.
		/// </summary>
		public List<RewardEntry> GetBaseRewardsOnly()
		{
			QuestRewards rewards = mQuestRewards;
			int count = rewards.ItemLooted.Count;
			if (count <= 0)
			{
				return new List<RewardEntry>();
			}
			return rewards.ItemLooted.GetRange(0, Mathf.Min(rewards.BaseRewardsCount, count));
		}

		/// <summary>
		/// Also reads mQuestRewards. With 5 items and BaseRewardsCount 3 it returns items 3–4,
		/// while 3 or fewer items give an empty list.
		/// </summary>
		public List<RewardEntry> GetLootBoxRewardsOnly()
		{
			QuestRewards rewards = mQuestRewards;
			int count = rewards.ItemLooted.Count;
			if (count <= rewards.BaseRewardsCount)
			{
				return new List<RewardEntry>();
			}
			return rewards.ItemLooted.GetRange(rewards.BaseRewardsCount, count - rewards.BaseRewardsCount);
		}
	}

	public static QuestRewards mQuestRewards = new QuestRewards();

	private static QuestData mCurrentQuest;

	public static int CreatureDropsPickedUp;

	public static QuestRewards GetClientQuestReward(QuestData questData, bool win)
	{
		mQuestRewards = new QuestRewards();
		mCurrentQuest = questData;
		if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && win)
		{
			for (int i = 0; i < MiscParams.PVPFameDropReq.Length; i++)
			{
				int bonus = MiscParams.PVPFameDropBonuses[i];
				// If the RewardEntry constructor throws ArgumentException, only that fame entry is
				// dropped and the loop continues.
				try
				{
					mQuestRewards.ItemLooted.Add(new RewardEntry("PVPFamePoint", bonus, 0, -1, PosterUsageType.None, 0, ignoreError: false));
				}
				catch (System.ArgumentException)
				{
				}
			}
		}
		// A PVP win takes XP from the last PVP battle reward; otherwise quest XP is added only
		// when it is positive and the battle was won.
		if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && win)
		{
			mQuestRewards.XP += ICMultiplayer.lastPVPBattleReward.xp;
		}
		else if (mCurrentQuest.XPReward > 0 && win)
		{
			mQuestRewards.XP += mCurrentQuest.XPReward;
		}
		if (win)
		{
			DebugForceReward();
		}
		return mQuestRewards;
	}

	public static void DebugForceReward()
	{
	}

	public static int GetDestroyedLootGemCount()
	{
		return Singleton<WPGame>.Instance.Teams[0].lootGemCount;
	}

	public static int GetLootCount()
	{
		return LootGemCounter.GetEarnedLootCount();
	}

	public static List<int> GetListOfRequiredGemCount()
	{
		List<int> requiredGemCounts = new List<int>();
		int oneLootDropReq = MiscParams.OneLootDropReq;
		int twoLootDropReq = MiscParams.TwoLootDropReq;
		int threeLootDropReq = MiscParams.ThreeLootDropReq;
		requiredGemCounts.Add(oneLootDropReq);
		requiredGemCounts.Add(twoLootDropReq);
		requiredGemCounts.Add(threeLootDropReq);
		return requiredGemCounts;
	}

	public static void AddPVPBattleReward(WPBattleReward battleReward, bool win)
	{
		// Adds one fame entry per earned loot, capped by the number of configured bonuses. With 3
		// bonuses and 2 loots, bonuses 0 and 1 are added.
		int fameDrops = Mathf.Min(MiscParams.PVPFameDropBonuses.Length, GetLootCount());
		for (int i = 0; i < fameDrops; i++)
		{
			mQuestRewards.CurrencyLooted.Add(new RewardEntry("PVPFamePoint", MiscParams.PVPFameDropBonuses[i], 0, -1, PosterUsageType.None, 0, ignoreError: false));
		}
	}

	public static int GetStarCount(bool win)
	{
		if (!win)
		{
			return 0;
		}
		float hpShareSum = 0f;
		int shareCount = 0;
		// Averages HP/MaxHP over team 0 players with positive MaxHP, so players at 50/100 and
		// 100/100 give 0.75.
		foreach (PlayerState player in Singleton<WPGame>.Instance.Teams[0].players)
		{
			if (player.MaxHP > 0)
			{
				float hpShare = (float)player.HP / (float)player.MaxHP;
				hpShareSum += hpShare;
				shareCount++;
			}
		}
		// With no player whose MaxHP is above zero, shareCount is 0 and percent becomes NaN, which then
		// fails every threshold and yields zero stars.
		float percent = hpShareSum / shareCount;
		return GetStarCount(percent);
	}

	/// <summary>
	/// Thresholds are percentages scaled by 0.01, so a requirement of 60 means 0.6. The first star
	/// needs only its threshold. The second and third also need team 0's resurrect count to be zero
	/// or less, so a team that resurrected gets at most one star.
	/// </summary>
	public static int GetStarCount(float percent)
	{
		int stars = 0;
		if (percent >= MiscParams.OneStarHPReq * 0.01f)
		{
			stars++;
		}
		if ((int)Singleton<WPGame>.Instance.Teams[0].resurrectCount <= 0)
		{
			if (percent >= MiscParams.TwoStarHPReq * 0.01f)
			{
				stars++;
			}
			if (percent >= MiscParams.ThreeStarHPReq * 0.01f)
			{
				stars++;
			}
		}
		return stars;
	}

	public static int GetPinCount()
	{
		int pins = 0;
		foreach (PlayerState player in Singleton<WPGame>.Instance.Teams[1].players)
		{
			pins += player.pinCount;
		}
		return pins;
	}

	public static int GetPinnedCount()
	{
		int pins = 0;
		foreach (PlayerState player in Singleton<WPGame>.Instance.Teams[0].players)
		{
			pins += player.pinCount;
		}
		return pins;
	}

	public static QuestRewards GetPVPOpponentRankReward(WPBattleReward battleReward)
	{
		QuestRewards questRewards = new QuestRewards();
		// Builds a new QuestRewards and leaves mQuestRewards untouched. It stores the absolute
		// rank delta, so a change of -12 is recorded as 12.
		questRewards.CurrencyLooted.Add(new RewardEntry("PVPRankPoint", Mathf.Abs(battleReward.rankpointdeltaopponent), 0, -1, PosterUsageType.None, 0, ignoreError: false));
		return questRewards;
	}

	public static void AddRewardToList(List<RewardRangeEntry> _list, RewardEntry _entry)
	{
		if (_list == null)
		{
			return;
		}
		// Matches entries by item ID. An unseen ID adds a new range entry built from the entry's
		// amount. A known ID passes the amount to SetAmount on the existing entry instead of
		// adding a duplicate.
		RewardRangeEntry rewardRangeEntry = _list.Find((RewardRangeEntry o) => o.Entry.GetItemID() == _entry.GetItemID());
		if (rewardRangeEntry == null)
		{
			rewardRangeEntry = new RewardRangeEntry(_entry, _entry.Amount);
			_list.Add(rewardRangeEntry);
		}
		else
		{
			rewardRangeEntry.SetAmount(_entry.Amount);
		}
	}

	public static bool IsContainsID(List<RewardRangeEntry> _list, string _id)
	{
		if (_list == null)
		{
			return false;
		}
		return _list.Find((RewardRangeEntry o) => o.Entry.GetItemID() == _id) != null;
	}

	/// <summary>
	/// Sorts three times: by max descending, then by HC value descending, then by priority
	/// ascending; the last pass sets the final order.
	/// </summary>
	public static void SortRewardList(List<RewardRangeEntry> _list)
	{
		_list.Sort((RewardRangeEntry x, RewardRangeEntry y) => y.max.CompareTo(x.max));
		_list.Sort((RewardRangeEntry x, RewardRangeEntry y) => y.Entry.GetHCValue().CompareTo(x.Entry.GetHCValue()));
		_list.Sort((RewardRangeEntry x, RewardRangeEntry y) => x.priority.CompareTo(y.priority));
	}
}
