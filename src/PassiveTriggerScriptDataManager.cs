/*
 * Supplies the passive trigger script DataManager with its source file,
 * Blueprints/db_PassiveTriggerScript.json.
 */
using System.IO;

public class PassiveTriggerScriptDataManager : DataManager<PassiveTriggerScriptDataManager, TriggerScriptData>
{
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_PassiveTriggerScript.json");
    }
}
