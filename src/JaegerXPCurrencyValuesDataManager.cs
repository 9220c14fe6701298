/*
 * Loads the currency-to-XP values and converts an amount of a currency into XP.
 */
using MisaFen;
using System.IO;
using UnityEngine;

public class JaegerXPCurrencyValuesDataManager : DataManager< JaegerXPCurrencyValuesDataManager, JaegerXPCurrencyValues >
{
	public JaegerXPCurrencyValuesDataManager()
	{
	}
	override protected string BuildFilePath()
	{
		return Path.Combine( "Blueprints", "db_JaegerXPCurrencyValues.json" );
	}

	public int CalcXPValue( CurrencyData currency, int amount = 1 )
	{
		return CalcXPValue( currency.ID, amount );
	}

	public int CalcXPValue( string currencyId, int amount = 1 )
	{
		JaegerXPCurrencyValues d = Find( m => (m.CurrencyID == currencyId) );
		
		// Multiplies the matched entry's XPValue by amount, so 50 × 3 gives 150; a currency with
		// no entry is worth 0 XP.
		return d == null ? 0 : d.XPValue * amount;
	}
}
