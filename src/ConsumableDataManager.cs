/*
 * Loads consumable records from a JSON file under Blueprints through the shared data manager base,
 * declares the consumable ability and currency managers as dependencies, and looks records up by
 * currency.
 */
using System.IO;

public class ConsumableDataManager : DataManager<ConsumableDataManager, ConsumableData>
{
    public ConsumableDataManager()
    {
        AddDependency(DataManager<ConsumableAbilityDataManager, ConsumableAbilityData>.Instance);
        AddDependency(DataManager<CurrencyDataManager, CurrencyData>.Instance);
    }

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_Consumables.json");
    }

    public ConsumableData GetFromCurrencyId(string currencyId)
    {
        // Returns the first record whose currency ID matches; records without a currency are
        // skipped.
        return GetDatabase().Find(cd => cd.ConsumableCurrency != null && cd.ConsumableCurrency.ID == currencyId);
    }
}
