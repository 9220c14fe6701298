/*
 * Holds one store preview entry read from a dictionary, and a manager that ties such entries to a
 * JSON file under Blueprints. Populate copies each field out of the dictionary by key, passing a
 * default for each key. It also turns the StartTime and EndTime strings into dates marked as UTC.
 * SSPreviewDataManager only supplies the file path and leaves loading and lookup to its
 * DataManager base.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SSPreviewData : LoadableData
{
	private string _WrestlerGroupID;
	private string _SalesText1;
	private string _SalesText2;
	private string _SalesText3;
	private DateTime _StartTime;
	private DateTime _EndTime;
	private int _Stars;
	private string _SetID;
	private int _SetPriority;

	public string WrestlerGroupID				{ get { return _WrestlerGroupID; } }
	public string SalesText1					{ get { return _SalesText1; } }
	public string SalesText2					{ get { return _SalesText2; } }
	public string SalesText3					{ get { return _SalesText3; } }
	public DateTime StartTime						{ get { return _StartTime; } }
	public DateTime EndTime						{ get { return _EndTime; } }
	public int Stars							{ get { return _Stars; } }
	public string SetID 						{ get { return _SetID; } }
	public int SetPriority						{ get { return _SetPriority; } }
	public string ButtonText						{ get; private set; }
	public string DeeplinkUri						{ get; private set; }

	public SSPreviewData() : base()
	{}

	public override void Populate(Dictionary<string, object> dict)
	{
		ID = 				MisaFen.TFUtils.LoadString(dict, "ID", string.Empty);
		_WrestlerGroupID =				MisaFen.TFUtils.LoadString(dict, "WrestlerGroupID", string.Empty);
		_SalesText1 =					MisaFen.TFUtils.LoadString(dict, "SalesText1", string.Empty);
		_SalesText2 =					MisaFen.TFUtils.LoadString(dict, "SalesText2", string.Empty);
		_SalesText3 =					MisaFen.TFUtils.LoadString(dict, "SalesText3", string.Empty);
		_Stars = 			MisaFen.TFUtils.LoadInt(dict, "Stars", 0);
		_SetPriority = 			MisaFen.TFUtils.LoadInt(dict, "SetPriority", 0);
		// SetID falls back to "DefaultSet" rather than an empty string, so every entry that lacks
		// a SetID ends up with that same value.
		_SetID =					MisaFen.TFUtils.LoadString(dict, "SetID", "DefaultSet");			

		// An empty or missing date string leaves the field at default(DateTime), which is
		// DateTime.MinValue. A non-empty string that DateTime.Parse cannot read throws a
		// FormatException out of Populate.
		string tempDateData = MisaFen.TFUtils.LoadString(dict, "StartTime", string.Empty);
		if(tempDateData != string.Empty)
		{
			// SpecifyKind only relabels the parsed value as UTC and does not shift its clock time,
			// so a string reading 10:00 stays 10:00.
			_StartTime = DateTime.SpecifyKind(DateTime.Parse(tempDateData, System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Utc);	// force utc time kind
		}

		tempDateData = MisaFen.TFUtils.LoadString(dict, "EndTime", string.Empty);
		if(tempDateData != string.Empty)
		{
			_EndTime = DateTime.SpecifyKind(DateTime.Parse(tempDateData, System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Utc);	// force utc time kind
		}

		ButtonText = MisaFen.TFUtils.LoadString(dict, "ButtonText", string.Empty);
		DeeplinkUri = MisaFen.TFUtils.LoadString(dict, "DeepLink", string.Empty);
	}
}

public class SSPreviewDataManager : DataManager<SSPreviewDataManager, SSPreviewData>
{
    protected override string BuildFilePath()
	{
		// Path.Combine joins with the platform's separator, giving a relative path such as
		// Blueprints/db_SSPreview.json.
		return  System.IO.Path.Combine("Blueprints", "db_SSPreview.json");
	}
}
