/*
 * Loads the gacha pool blueprint file and builds one GachaWeightTable per pool id, then adds each
 * table to the database. Two row layouts are parsed, and UIManager.Instance.DevSkin_Active chooses
 * between them. In one layout, each row names a pool and lists its drops. In the other, each row
 * names a poster and gives one weight column per pool. Entries with a weight of zero or less are
 * skipped in both layouts.
 */
using System.Collections.Generic;
using System.IO;
using MisaFen;

public class GachaPoolDataManager : DataManager<GachaPoolDataManager, GachaWeightTable>
{
	protected override string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_GachaPoolsV2.json");
	}

	protected override void ParseRows(List<object> jlist)
	{
		// An empty file adds no tables.
		if (jlist.Count == 0)
		{
			return;
		}

		Dictionary<string, GachaWeightTable> gachaTables = new Dictionary<string, GachaWeightTable>();
		foreach (Dictionary<string, object> gachaRow in jlist)
		{
			// Support for new rates
			if (UIManager.Instance.DevSkin_Active)
			{
				string gachaPoolId = TFUtils.LoadString(gachaRow, "id");
				List<Dictionary<string, object>> drops = TFUtils.LoadList<Dictionary<string, object>>(gachaRow, "drops");
				// Rows with a blank id or no "drops" list are skipped whole.
				if (gachaPoolId != string.Empty && drops != null)
				{
					foreach (Dictionary<string, object> drop in drops)
					{
						string posterId = TFUtils.LoadString(drop, "Poster");
                        string skinId = TFUtils.LoadString(drop, "Skin");

                        int dropRate = TFUtils.LoadInt(drop, "weight");

						// A drop needs a positive weight and at least one of Poster or Skin. When
						// both are set the poster wins, so Poster P, Skin S, weight 10 gives item
						// P with weight 10.
						if (dropRate > 0 && (posterId != string.Empty || skinId != string.Empty))
						{
                            string itemId = string.Empty;
                            if (posterId != string.Empty)
                            {
                                itemId = posterId;
                            }
                            else if (skinId != string.Empty)
                            {
                                itemId = skinId;
                            }

                            GachaWeightTable weightTable;

                            if (!gachaTables.TryGetValue(gachaPoolId, out weightTable))
                            {
                                weightTable = new GachaWeightTable(gachaPoolId);
                                // SetParent is called only on this layout's tables.
                                weightTable.SetParent(this);
                                gachaTables.Add(gachaPoolId, weightTable);
                            }

                            RewardEntry outputItem = weightTable.CreateRewardEntry(itemId, 1, dropRate, 1, PosterUsageType.None, 0, false);
							weightTable.AddEntry(itemId, dropRate, outputItem);
                        }
					}
				}
			}
			else
			{
				string posterId = TFUtils.LoadString(gachaRow, "Poster_ID");

				//Refrest list of Gacha Pool based on rarity
				foreach (var item in gachaRow)
				{
					// Every column except Poster_ID and gate is treated as a pool id whose value
					// is this poster's weight. Convert.ToInt32 throws on a value that is not
					// numeric.
					switch (item.Key)
					{
						case "Poster_ID":
						case "gate":
							continue;
					}

					int weight = System.Convert.ToInt32(item.Value);
					// For example, {Poster_ID: P, poolA: 3, poolB: 0} adds P with weight 3 to
					// poolA only.
					if (weight > 0)
					{
						GachaWeightTable weightTable;
						if (!gachaTables.TryGetValue(item.Key, out weightTable))
						{
							weightTable = new GachaWeightTable(item.Key);
							gachaTables.Add(item.Key, weightTable);
						}

						RewardEntry outputItem = weightTable.CreateRewardEntry(posterId, 1, weight, 1, PosterUsageType.None, 0, true);
						weightTable.AddEntry(posterId, weight, outputItem);
					}
				}
			}
		}

		// Tables are registered only after all rows are read, so a pool that spans many rows
		// becomes a single table.
		foreach (var pair in gachaTables)
		{
			AddToDatabase(pair.Value);
		}
	}
}
