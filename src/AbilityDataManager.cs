using System.IO;
using MisaFen;

public class AbilityDataManager : DataManager<AbilityDataManager, AbilityData>
{
    public AbilityDataManager()
    {
        AddDependency(DataManager<TriggerScriptDataManager, TriggerScriptData>.Instance);
    }

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_Abilities.json");
    }

    /// <summary>
    /// Releases every loaded move animation bundle so the next battle loads them afresh; bundles
    /// are only unloaded when characters come from on-demand bundles.
    /// </summary>
    public void UnloadAllAbilities()
    {
        if (LORNETIAResourceManager.Instance.LoadSSFromODB())
        {
            foreach (AbilityData data in DatabaseArray)
            {
                data.UnloadAbilityAssetBundle();
            }
        }
    }
}
