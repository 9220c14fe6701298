using System.IO;

public class AbilityUpgradeCostDataManager : DataManager<AbilityUpgradeCostDataManager, AbilityUpgradeCostData>
{
    public AbilityUpgradeCostDataManager()
    {
        AddDependency(DataManager<CurrencyDataManager, CurrencyData>.Instance);
    }

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_AbilityUpgradeCosts.json");
    }

    /// <summary>
    /// Cost of upgrading a move of this pattern from the given level; null when there is none
    /// (e.g. at the last level).
    /// </summary>
    public AbilityUpgradeCostData GetEntry(string pattern, int level)
    {
        return GetData(AbilityUpgradeCostData.MakeID(pattern, level), true);
    }
}
