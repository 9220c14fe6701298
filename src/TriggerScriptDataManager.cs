/*
 * Supplies the ability trigger script DataManager with its source file,
 * Blueprints/db_AbilityTriggerScript.json.
 */
using System.IO;

public class TriggerScriptDataManager : DataManager<TriggerScriptDataManager, TriggerScriptData>
{
    protected override string BuildFilePath()
    {
		return Path.Combine("Blueprints", "db_AbilityTriggerScript.json");
    }
}
