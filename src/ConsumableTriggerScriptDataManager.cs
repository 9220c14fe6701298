/*
 * Supplies the consumable trigger script DataManager with its source file,
 * Blueprints/db_ConsumableTriggerScript.json.
 */
using System.IO;

public class ConsumableTriggerScriptDataManager : DataManager<ConsumableTriggerScriptDataManager, TriggerScriptData>
{
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_ConsumableTriggerScript.json");
    }
}
