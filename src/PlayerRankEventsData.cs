/*
 * Holds player rank XP awarded per named event, loaded from db_PlayerRankEvents.json and keyed by
 * the Event field, with a manager that loads after league data.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using MisaFen;

public class PlayerRankEventsData : LoadableData
{
	#region variables

	public int _XP;
	public bool _FTEEvent;

	#endregion

	#region properties

	public int XP
	{
		get { return _XP; }
	}
	public bool FTEEvent
	{
		get { return _FTEEvent; }
	}

	#endregion

	#region functions

	public override void Populate (Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "Event", string.Empty);
		_XP = TFUtils.LoadInt(dict, "PR_XP", 0);
		// FTE defaults to true when the key is absent.
		_FTEEvent = TFUtils.LoadBool(dict, "FTE", true);
	}

	#endregion
}

public class PlayerRankEventsDataManager : DataManager<PlayerRankEventsDataManager, PlayerRankEventsData>
{
	public PlayerRankEventsDataManager()
	{
		AddDependency(DataManager<LeagueDataManager, LeagueData>.Instance);
	}

	protected override string BuildFilePath ()
	{
		// Builds the path with the platform separator character.
		return "Blueprints" + Path.DirectorySeparatorChar + "db_PlayerRankEvents.json";
	}
}
