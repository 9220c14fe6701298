/*
 * Data manager for consumable ability rows from Blueprints/db_ConsumableAbilities.json; it
 * registers the consumable trigger script manager as a dependency when constructed.
 */
using System.IO;

public class ConsumableAbilityDataManager : DataManager<ConsumableAbilityDataManager, ConsumableAbilityData>
{
    public ConsumableAbilityDataManager()
    {
        AddDependency(DataManager<ConsumableTriggerScriptDataManager, TriggerScriptData>.Instance);
    }

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_ConsumableAbilities.json");
    }
}
