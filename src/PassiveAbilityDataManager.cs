/*
 * Gives the passive ability data manager its source file, Blueprints/db_PassiveAbilities.json, and
 * registers the passive trigger script data manager as a dependency when constructed.
 */
using System.IO;

public class PassiveAbilityDataManager : DataManager<PassiveAbilityDataManager, PassiveAbilityData>
{
    public PassiveAbilityDataManager()
    {
        AddDependency(DataManager<PassiveTriggerScriptDataManager, TriggerScriptData>.Instance);
    }

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_PassiveAbilities.json");
    }
}
