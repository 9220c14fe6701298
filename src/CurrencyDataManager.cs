/*
 * Points the currency database loader at Blueprints/db_Currency.json.
 */
using UnityEngine;
using System.IO;

public class CurrencyDataManager : DataManager<CurrencyDataManager, CurrencyData> {

	protected override string BuildFilePath() {
        return Path.Combine("Blueprints", "db_Currency.json");
    }
}
