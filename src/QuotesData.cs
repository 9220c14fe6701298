using MisaFen;
using System.Collections.Generic;
using System.IO;

using Hashtable = System.Collections.Hashtable;
using ArrayList = System.Collections.ArrayList;

/// <summary>
/// One quote row; author and body hold localized text, resolved once when the row is loaded.
/// </summary>
public class QuotesData : LoadableData
{
	//	{
	//		"ID": "0",
	//		"QuoteBody": "!!HOW_LOVELY_ARE_THE_FEET_WHO_BRING_GOOD_NEWS",
	//		"QuoteAuthor": "!!ROMANS_10_15"
	//	}
	public string author { get; private set; }
	public string body { get; private set; }
	
	
	/// <summary>
	/// Populates the data using the specified dictionary.
	/// </summary>
	/// <param name='dict'>
	/// Dict of dictionary items loaded from JSON.
	/// </param>
	public override void Populate(Dictionary<string, object> dict)
	{
		// Missing keys fall back to empty strings instead of failing the load.
		this.ID = TFUtils.LoadString(dict, "ID", string.Empty);
		author = LORNETIALocalization.Get(TFUtils.LoadString(dict, "QuoteAuthor", string.Empty));
		body = LORNETIALocalization.Get(TFUtils.LoadString(dict, "QuoteBody", string.Empty));
	}
}



public class QuotesDataManager : DataManager<QuotesDataManager, QuotesData>
{
	#region implemented abstract members of DataManager
	/// <summary>
	/// Built with Path.Combine, so the separator follows the running platform.
	/// </summary>
	protected override string BuildFilePath ()
	{
// loads a raw json data from the streamingasset blurpints folder
		return Path.Combine("Blueprints", "db_Quotes.json");
	}
	#endregion
}
