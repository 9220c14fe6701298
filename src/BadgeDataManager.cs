/*
 * Points the shared data manager at the badge blueprint file, Blueprints/db_Badge.json.
 */
using System.IO;

public class BadgeDataManager : DataManager<BadgeDataManager, BadgeData>
{
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_Badge.json");
    }
}
