/*
 * Loads the schedule blueprint and groups its rows into seasons, registering each season in the
 * database. ParseRows walks the rows in order and starts a new season unless one is already open
 * and the row's SeasonID is "^", which marks a continuation. Every row, including the one that
 * opens a season, also becomes a tournament entry of the current season, with times converted.
 */
using System.Collections.Generic;
using System.IO;
using MisaFen;

public class PVPScheduleDataManager : DataManager<PVPScheduleDataManager, PVPScheduleData>
{
	public PVPScheduleDataManager()
	{
		AddDependency(DataManager<QuestDataManager, QuestData>.Instance);
		AddDependency(DataManager<PVPMilestoneRewardDataManager, PVPMilestoneRewardData>.Instance);
		AddDependency(DataManager<PVPLeaderboardRewardDataManager, PVPLeaderboardRewardData>.Instance);
		if (Singleton<PVPHubController>.HasInstance)
		{
			Singleton<PVPHubController>.Instance.GetPacificTimeZone();
		}
	}

	protected override string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_PVPSchedule.json");
	}

	protected override void ParseRows(List<object> jlist)
	{
		PVPScheduleData season = null;
		foreach (object item in jlist)
		{
			Dictionary<string, object> row = (Dictionary<string, object>)item;
			string seasonId = TFUtils.LoadString(row, "SeasonID");
			// Example: rows with SeasonIDs S1, ^, ^, S2 give two seasons holding three entries and
			// one entry. If the first row is "^", it still opens a season, whose ID is "^".
			if (season == null || seasonId != "^")
			{
				string rewardTableId = TFUtils.LoadString(row, "LeaderboardRewardTable");
				string seasonName = TFUtils.LoadString(row, "SeasonDisplayName");
				season = new PVPScheduleData(seasonId, seasonName, rewardTableId);
				AddToDatabase(season, row);
			}
			season.AddTournamentEntry(new PVPTournamentEntry(row, convertTime: true));
		}
	}
}
