/*
 * Data manager whose rows load from db_FactionWarsTrophies.json in the Blueprints folder.
 */
using System.IO;

public class FactionFeudTrophyDataManager : DataManager<FactionFeudTrophyDataManager, FactionFeudTrophyData>
{
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_FactionWarsTrophies.json");
    }
}
