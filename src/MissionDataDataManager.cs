/*
 * Gives DataManager the mission file path: db_Missions.json under Blueprints.
 */
using MisaFen;
using System.IO;

public class MissionDataDataManager : DataManager<MissionDataDataManager, MissionData>
{
	protected override string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_Missions.json");
	}
}
