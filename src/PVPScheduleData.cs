/*
 * Holds one season: its name, a leaderboard reward looked up by ID at construction, and a list of
 * tournament entries added one by one. Season start and end are read from the first entry's start
 * and the last entry's end. Both therefore need at least one entry and depend on the order of
 * insertion.
 */
using System;
using System.Collections.Generic;

[Obsolete("PVPScheduleData is no longer necessary because all the season data is in PVPTournamentEntry. Also, it shouldn't be reading the PVP schedule blueprints.")]
public class PVPScheduleData : LoadableData
{
	private string _SeasonName;

	private PVPLeaderboardRewardData _LeaderboardReward;

	private List<PVPTournamentEntry> _Entries = new List<PVPTournamentEntry>();

	public string SeasonName => _SeasonName;

	public List<PVPTournamentEntry> Tournaments => _Entries;

	public DateTime SeasonStartTime => Tournaments[0].TournamentStartTime;

	public DateTime SeasonEndTime => Tournaments[Tournaments.Count - 1].TournamentEndTime;

	public PVPScheduleData(string seasonId, string seasonName, string rewardId)
	{
		ID = seasonId;
		_SeasonName = seasonName;
		_LeaderboardReward = DataManager<PVPLeaderboardRewardDataManager, PVPLeaderboardRewardData>.Instance.GetData(rewardId, printNoBlueprint: false);
	}

	/// <summary>
	/// Does nothing; the fields are filled by the constructor and AddTournamentEntry instead.
	/// </summary>
	public override void Populate(Dictionary<string, object> dict)
	{
	}

	/// <summary>
	/// Overwrites the entry's SeasonID with this season's ID, whatever the entry had read from its
	/// own row.
	/// </summary>
	public void AddTournamentEntry(PVPTournamentEntry entry)
	{
		_Entries.Add(entry);
		entry.SeasonID = ID;
	}
}
