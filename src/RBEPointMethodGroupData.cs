using System.Collections.Generic;
using System.IO;
using UnityEngine;
using MisaFen;

/// <summary>
/// The PointType resolves only if the point-method manager has already loaded. With an empty or
/// unknown type, PointMethod stays null.
/// </summary>
public class RBEPointMethodGroupEntry
{

	private int _PointMethodID;

	private RBEPointMethodData _PointMethod;

	public RBEPointMethodGroupEntry(Dictionary<string, object> dict, int n)
	{
		_PointMethodID = n;
		string empty = string.Empty;
		empty = TFUtils.LoadString(dict, "PointType", string.Empty);
		if (!string.IsNullOrEmpty(empty))
		{
			_PointMethod = DataManager<RBEPointMethodDataManager, RBEPointMethodData>.Instance.GetData(empty);
		}
	}

	public int PointMethodID => _PointMethodID;

	public RBEPointMethodData PointMethod => _PointMethod;
}
public class RBEPointMethodGroupData : LoadableData
{
    private List<RBEPointMethodData> _MethodEntries = new List<RBEPointMethodData>();


	public List<RBEPointMethodData> MethodEntries => _MethodEntries;

	public RBEPointMethodGroupData(string PointMethodGroupID)
	{
		ID = PointMethodGroupID;
	}

	public override void Populate(Dictionary<string, object> dict)
	{
	}

	public void AddPointMethodData(RBEPointMethodData entry)
	{
		_MethodEntries.Add(entry);
	}
}
/// <summary>
/// Group rows must be contiguous in the file. A new group starts whenever PointMethodGroup differs
/// from the previous row's value.
/// </summary>
public class RBEPointMethodGroupDataManager : DataManager<RBEPointMethodGroupDataManager, RBEPointMethodGroupData>
{
	/// <summary>
	/// Static, so the previous-row group ID is shared across instances and kept between ParseRows
	/// calls.
	/// </summary>
	private static new string currentId;

	public RBEPointMethodGroupDataManager()
	{
		currentId = string.Empty;
		AddDependency(DataManager<RBEPointMethodDataManager, RBEPointMethodData>.Instance);
	}

	protected override string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_RBEPointMethodGroupEvent.json");
	}

	protected override void ParseRows(List<object> jlist)
	{
		RBEPointMethodGroupData rBEPointMethodGroupData = null;
		int num = 0;
		foreach (object j in jlist)
		{
			Dictionary<string, object> dictionary = (Dictionary<string, object>)j;
			string text = TFUtils.LoadString(dictionary, "PointMethodGroup", string.Empty);
			if (rBEPointMethodGroupData == null || text != currentId)
			{
				num = 1;
				rBEPointMethodGroupData = new RBEPointMethodGroupData(text);
				// The group is added to the database on its first row, and later rows of the same
				// group append to that same object.
				AddToDatabase(rBEPointMethodGroupData, dictionary);
			}
			else
			{
				num++;
			}
			currentId = text;
			RBEPointMethodData rBEPointMethodData = null;
			string text2 = TFUtils.LoadString(dictionary, "PointType", string.Empty);
			// Rows with an empty or unknown PointType are skipped, so the group lists only
			// resolved methods.
			if (!string.IsNullOrEmpty(text2))
			{
				rBEPointMethodData = DataManager<RBEPointMethodDataManager, RBEPointMethodData>.Instance.GetData(text2);
				if (rBEPointMethodData != null)
				{
					rBEPointMethodGroupData.AddPointMethodData(rBEPointMethodData);
				}
			}
		}
	}
}
