using System.Collections.Generic;
using System.IO;
using UnityEngine;
using MisaFen;

/// <summary>
/// Same contiguous-row grouping as the event groups, but read from the bonus table.
/// </summary>
public class RBEPointMethodGroupDataBonusManager : DataManager<RBEPointMethodGroupDataBonusManager, RBEPointMethodGroupData>
{
	private static new string currentId;

	public RBEPointMethodGroupDataBonusManager()
	{
		currentId = string.Empty;
		AddDependency(DataManager<RBEPointMethodDataManager, RBEPointMethodData>.Instance);
	}

	protected override string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_RBEPointMethodGroupBonus.json");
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
				AddToDatabase(rBEPointMethodGroupData, dictionary);
			}
			else
			{
				num++;
			}
			currentId = text;
			RBEPointMethodData data = null;
			string text2 = TFUtils.LoadString(dictionary, "PointType", string.Empty);
			if (!string.IsNullOrEmpty(text2))
			{
				// Unlike the event groups, an empty or unknown PointType still adds a null entry
				// here. List positions therefore match row positions, and callers must handle
				// nulls.
				data = DataManager<RBEPointMethodDataManager, RBEPointMethodData>.Instance.GetData(text2);
			}
			rBEPointMethodGroupData.AddPointMethodData(data);
		}
	}
}
