/*
 * Maps one currency id to the XP that a single unit of it is worth, and resolves the CurrencyData
 * when an id is given.
 */
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

public class JaegerXPCurrencyValues : LoadableData
{
	public JaegerXPCurrencyValues()
	{
		// do nothing 
	}

	public string CurrencyID { get; private set; }
	public int XPValue { get; private set; }
	public CurrencyData Currency { get; private set; }

	override public void Populate( Dictionary< string, object> dict )
	{
		ID = MisaFen.TFUtils.LoadString( dict, "ID", string.Empty );
		CurrencyID = MisaFen.TFUtils.LoadString( dict, "cid", string.Empty );
		XPValue = MisaFen.TFUtils.LoadInt( dict, "xp", 0 );
		// An empty "cid" leaves Currency null without doing a lookup.
		Currency = string.IsNullOrEmpty( CurrencyID ) ? null : GetData< CurrencyDataManager, CurrencyData >( CurrencyID, false );
	}
}
