/*
 * Groups point-method rows by their PointMethodGroup column and resolves each row's PointType
 * against the point-method manager, which is registered as a dependency because those lookups
 * happen during parsing. A group's rows are expected to sit next to each other in the table. The
 * static currentId carries the previous row's group ID from one loop iteration to the next.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using MisaFen;

public class RBEPointMethodGroupEntry
{

	private int _PointMethodID;

	private RBEPointMethodData _PointMethod;

	/// <summary>
	/// PointMethod stays null when the row has no PointType or when the lookup returns null.
	/// </summary>
	public RBEPointMethodGroupEntry(Dictionary<string, object> dict, int pointMethodID)
	{
		_PointMethodID = pointMethodID;
		string pointType = string.Empty;
		pointType = TFUtils.LoadString(dict, "PointType", string.Empty);
		if (!string.IsNullOrEmpty(pointType))
		{
			_PointMethod = DataManager<RBEPointMethodDataManager, RBEPointMethodData>.Instance.GetData(pointType);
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

	/// <summary>
	/// Entries come from the managers' ParseRows through AddPointMethodData, not from the row
	/// dictionary.
	/// </summary>
	public override void Populate(Dictionary<string, object> dict)
	{
	}

	public void AddPointMethodData(RBEPointMethodData entry)
	{
		_MethodEntries.Add(entry);
	}
}
public class RBEPointMethodGroupDataManager : DataManager<RBEPointMethodGroupDataManager, RBEPointMethodGroupData>
{
	private static new string currentId;

	public RBEPointMethodGroupDataManager()
	{
		// Cleared on construction; ParseRows also starts a new group whenever group is null, so
		// the first row opens a group whatever this holds.
		currentId = string.Empty;
		AddDependency(DataManager<RBEPointMethodDataManager, RBEPointMethodData>.Instance);
	}

	protected override string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_RBEPointMethodGroupEvent.json");
	}

	/// <summary>
	/// A new group starts whenever the group ID differs from the previous row's, e.g. rows G1/A,
	/// G1/B, G2/C give G1 [A, B] and G2 [C]. A group ID that reappears after another group starts a
	/// fresh group object. Rows with an empty or unknown PointType are skipped here.
	/// </summary>
	protected override void ParseRows(List<object> jlist)
	{
		RBEPointMethodGroupData group = null;
		int rowInGroup = 0;
		foreach (object rowObject in jlist)
		{
			Dictionary<string, object> row = (Dictionary<string, object>)rowObject;
			string groupId = TFUtils.LoadString(row, "PointMethodGroup", string.Empty);
			if (group == null || groupId != currentId)
			{
				rowInGroup = 1;
				group = new RBEPointMethodGroupData(groupId);
				AddToDatabase(group, row);
			}
			else
			{
				rowInGroup++;
			}
			currentId = groupId;
			RBEPointMethodData pointMethod = null;
			string pointType = TFUtils.LoadString(row, "PointType", string.Empty);
			if (!string.IsNullOrEmpty(pointType))
			{
				pointMethod = DataManager<RBEPointMethodDataManager, RBEPointMethodData>.Instance.GetData(pointType);
				if (pointMethod != null)
				{
					group.AddPointMethodData(pointMethod);
				}
			}
		}
	}
}
