/*
 * Points the shared data manager at the AI level blueprint file, Blueprints/db_AILevels.json.
 */
using System.IO;

public class AILevelDataManager : DataManager<AILevelDataManager, AILevelData>
{

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_AILevels.json");
    }
}
