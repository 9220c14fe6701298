/*
 * Points the shared loader at the map blueprint JSON file.
 */
using System.IO;

public class FightCardMapDataManager : DataManager<FightCardMapDataManager, FightCardMapData>
{
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_FightCardMapData.json");
    }
}
