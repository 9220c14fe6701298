/*
 * Holds one player-rank row from the blueprint table. Populate keys the row by its "Level" value,
 * reads up to four "RewardN" and four "TokenN" strings, and turns each one into a RewardEntry. It
 * also reads the "Unlocks" and "Description" text. PlayerRankRewardsDataManager looks rows up by
 * level, and PlayerRankupController shows them.
 */
using System;
using System.Collections.Generic;
using MisaFen;

public class PlayerRankRewardsData : LoadableData
{
	private string _Unlock;
	private string _Description;

	private List<RewardEntry> _Rewards = new List<RewardEntry>();

	public PlayerRankRewardsData()
	{
	}

	public string Unlock
	{
		get { return _Unlock; }
	}

	public string Description
	{
		get { return _Description; }
	}

	public List<RewardEntry> Rewards
	{
		get { return _Rewards; }
	}

	public override void Populate(Dictionary<string, object> dict)
	{
		// The level string becomes the ID, so the manager's string lookup by level finds this row.
		ID = TFUtils.LoadString(dict, "Level", string.Empty);

		// Keys 1 through 4 are read in the order Reward1, Token1, Reward2, Token2 and so on, which
		// sets the order of tiles on the rank-up screen. Empty or missing keys are skipped.
		for (int index = 1; index < 5; index++)
		{
			string entry = TFUtils.LoadString(dict, "Reward" + index, string.Empty);

			if (entry != string.Empty)
			{
				AddRewardEntry(entry, ID);
			}

			entry = TFUtils.LoadString(dict, "Token" + index, string.Empty);

			if (entry != string.Empty)
			{
				AddRewardEntry(entry, ID);
			}
		}

		_Unlock = TFUtils.LoadString(dict, "Unlocks", string.Empty);
		_Description = TFUtils.LoadString(dict, "Description", string.Empty);
	}

	private void AddRewardEntry(string entry, string _source)
	{
		// Each entry is "name" or "name:amount". For example, "X:50" gives name X and amount 50,
		// and "X" gives amount 1. If the amount text is not a number, TryParse leaves the amount
		// at 0.
		string[] parts = entry.Split(':');

		int amt = 1;

		if (parts.Length > 1)
		{
			int.TryParse(parts[1], out amt);
		}

		RewardEntry rewardEntry = CreateRewardEntry(parts[0], amt, 0, -1, PosterUsageType.None, 0, false);

		// CreateRewardEntry may return null, and such entries are dropped.
		if (rewardEntry != null)
		{
			_Rewards.Add(rewardEntry);
		}
	}
}
