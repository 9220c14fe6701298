/*
 * Describes one grab-bag pool entry: an item ID plus low and high amounts for soft currency,
 * tokens and posters, all read from a data row with zero as the default. GenerateInventoryItem
 * turns the item ID into an inventory item by trying the poster, currency and skin data managers
 * in that order.
 */
using System.Collections.Generic;
using MisaFen;
using System;

public class GrabBagPoolData : LoadableData
{
	private int _SoftCurrencyLow = 0;
	private int _SoftCurrencyHigh = 0;
	private int _TokenLow = 0;
	private int _TokenHigh = 0;
	private int _TPPostersLow = 0;
	private int _TPPostersHigh = 0;
	private int _SSPostersHigh = 0;

	public string ItemID { get { return ID; } }
	public int SoftCurrencyLow {	get { return _SoftCurrencyLow;} }
	public int SoftCurrencyHigh {	get { return _SoftCurrencyHigh;} }
	public int TokenLow {	get { return _TokenLow;} }
	public int TokenHigh {	get { return _TokenHigh;} }
	public int TPPostersLow {	get { return _TPPostersLow;} }
	public int TPPostersHigh {	get { return _TPPostersHigh;} }
	public int SSPostersHigh {	get { return _SSPostersHigh;} }

	#region LoadableData implementation
	public override void Populate (Dictionary<string, object> dict)
	{
		// Unlike the numeric fields, this read passes no default; ItemID and GenerateInventoryItem
		// rely on the value it returns.
		ID = TFUtils.LoadString(dict, "ItemID");
		_SoftCurrencyLow = TFUtils.LoadInt(dict, "SoftCurrencyLow", 0);
		_SoftCurrencyHigh = TFUtils.LoadInt(dict, "SoftCurrencyHigh", 0);
		_TokenLow = TFUtils.LoadInt(dict, "TokenLow", 0);
		_TokenHigh = TFUtils.LoadInt(dict, "TokenHigh", 0);
		_TPPostersLow = TFUtils.LoadInt(dict, "TPPostersLow", 0);
		_TPPostersHigh = TFUtils.LoadInt(dict, "TPPostersHigh", 0);
		_SSPostersHigh = TFUtils.LoadInt(dict, "SSPostersHigh", 0);
	}//Populate
	#endregion

	#region Methods
	public InventoryItem GenerateInventoryItem()
	{
		// String.Split always returns at least one element, so only the text before the first
		// colon is used; for example "abc:2" looks up "abc".
		string[] splitted = ItemID.Split(':');
		string theString = splitted.Length > 0 ? splitted[0] : ItemID;

		// An empty prefix, as from ":2" or an empty ID, yields no item.
		if(string.IsNullOrEmpty(theString)) return null;

		// The first manager that knows the ID wins, so an ID present in several managers resolves
		// as a poster before a currency or skin.
		PosterData itemData = PosterDataManager.Instance.GetData(theString, true);
		if(itemData != null) return new InventoryItem(itemData);

		CurrencyData currencyData = CurrencyDataManager.Instance.GetData(theString, true);
		if(currencyData != null) return new InventoryItem(currencyData);

		SkinData skinData = SkinDataManager.Instance.GetData(theString, true);
		if(skinData != null) return new InventoryItem(skinData);

		// Null also covers IDs that none of the three managers recognise.
		return null;
	}
	#endregion

}
