/*
 * Loads the player-rank reward table and answers two questions about it. IsModeUnlocked checks
 * whether the player's current rank level has passed the row that unlocks a mode. GetRewardData
 * fetches the row for a level through a string key, and returns null instead of failing.
 */
using System.IO;
using MisaFen;

public class PlayerRankRewardsDataManager : DataManager<PlayerRankRewardsDataManager, PlayerRankRewardsData>
{
	public PlayerRankRewardsDataManager()
	{
		AddDependency(LeagueDataManager.Instance);
	}

	protected override string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_PlayerRankRewards.json");
	}

	public bool IsModeUnlocked(string _mode)
	{
		// Array positions stand for levels here. Only the first row whose Unlock matches decides
		// the answer. For example, a match at index 3 is unlocked once mCurrentLevel is 4 or
		// higher.
		for (int nPlayerLevel = 0; nPlayerLevel < GetDataCount(); nPlayerLevel++)
		{
			PlayerRankRewardsData item = DatabaseArray[nPlayerLevel];

			if (item != null)
			{
				if (item.Unlock == _mode)
				{
					return Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel > nPlayerLevel;
				}
			}
		}

		// If no row unlocks the mode, it counts as locked.
		return false;
	}

	public PlayerRankRewardsData GetRewardData(int _level)
	{
		if (!IsLoaded)
		{
			return null;
		}

		PlayerRankRewardsData data;

		try
		{
			// The key is the level as text, which matches the "Level" ID set in Populate. A
			// missing key leaves data null.
			Database.TryGetValue(_level.ToString(), out data);
		}
		catch
		{
			return null;
		}

		return data;
	}
}
