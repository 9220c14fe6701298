/*
 * Builds point-method groups from the bonus table the same way the event-group manager does,
 * splitting rows into groups by PointMethodGroup and resolving each row through the point-method
 * manager, with its own static currentId carried across rows.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using MisaFen;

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
			}
			// Unlike the event-group manager, a row with an empty or unknown PointType still adds
			// a null entry, so entry positions match row positions within the group, e.g. rows A,
			// empty, B give [A, null, B].
			group.AddPointMethodData(pointMethod);
		}
	}
}
