/*
 * Builds gacha weight tables from blueprint rows, one table per weight column name. Each row
 * describes one item, and every column other than the fixed item fields and the *_Priority columns
 * is read as a table name whose cell holds that item's weight. Tables are gathered across all
 * rows, then completed and registered together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MisaFen;
using UnityEngine;

public class GachaWeightDataManager : DataManager<GachaWeightDataManager, GachaWeightTable>
{
	public GachaWeightDataManager()
	{
		AddDependency(DataManager<GachaPoolDataManager, GachaWeightTable>.Instance);
	}

	protected override string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_GachaWeights.json");
	}

	protected override void ParseRows(List<object> jlist)
	{
		// An empty list registers no tables.
		if (jlist.Count == 0)
		{
			return;
		}
		Dictionary<string, GachaWeightTable> tables = new Dictionary<string, GachaWeightTable>();
		foreach (object rowObject in jlist)
		{
			Dictionary<string, object> row = (Dictionary<string, object>)rowObject;
			string gachaID = TFUtils.LoadString(row, "GachaID", string.Empty);
			string itemID = TFUtils.LoadString(row, "ItemID", string.Empty);
			int dropLevel = TFUtils.LoadInt(row, "DropLevel", -1);
			int amount = TFUtils.LoadInt(row, "Amount", 0);
			// Once a row's item ID is empty or its reward cannot be built, later weight columns in
			// the same row still add entries, but with a null reward.
			bool invalid = false;
			foreach (KeyValuePair<string, object> column in row)
			{
				if (column.Key != null)
				{
					switch (column.Key)
					{
					case "GachaID":
					case "ItemID":
					case "ItemType":
					case "Amount":
					case "DropLevel":
					case "gate":
						continue;
					}
					if (column.Key.EndsWith("_Priority", StringComparison.Ordinal))
					{
						continue;
					}
				}
				int weight = Convert.ToInt32(column.Value);
				// A cell of 0 or less leaves the item out of that table.
				if (weight <= 0)
				{
					continue;
				}
				if (!tables.TryGetValue(column.Key, out var table))
				{
					table = new GachaWeightTable(column.Key);
					table.SetParent(this);
					tables.Add(column.Key, table);
				}
				// For a column "Premium" this reads "Premium_Priority", giving -1 when that column
				// is absent.
				int priority = TFUtils.LoadInt(row, column.Key + "_Priority", -1);
				if (invalid)
				{
					table.AddEntry(itemID, weight, null, priority);
					continue;
				}
				// An empty item ID adds nothing for this column, only for the later ones.
				if (string.IsNullOrEmpty(itemID))
				{
					invalid = true;
					continue;
				}
				RewardEntry reward = table.CreateRewardEntry(itemID, amount, weight, dropLevel, PosterUsageType.None, 0, false);
				if (reward == null)
				{
					invalid = true;
				}
				table.AddEntry(itemID, weight, reward, priority);
			}
		}
		// Tables are completed only after every row is read, so each one holds all its entries
		// before registration.
		foreach (GachaWeightTable completedTable in tables.Values)
		{
			completedTable.CompleteInitialization();
			AddToDatabase(completedTable, null);
		}
	}
}
