/*
 * Loads cash contracts from Blueprints/db_CashContract.json and finds a contract by its currency.
 * The currency and grab bag managers are registered as dependencies, since each contract's
 * Populate reads from both.
 */
using System.IO;

public class CashContractDataManager : DataManager<CashContractDataManager, CashContractData>
{
	public static bool UseGrabBags = true;

	public CashContractDataManager()
	{
		AddDependency(DataManager<CurrencyDataManager, CurrencyData>.Instance);
		AddDependency(DataManager<GrabBagDataManager, GrabBagData>.Instance);
	}

	protected override string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_CashContract.json");
	}

	public CashContractData GetFromCurrencyId(string currencyId)
	{
		return GetDatabase().Find((CashContractData contract) => contract.Currency != null && contract.Currency.ID == currencyId);
	}
}
