/*
 * Groups bot construction rows into tables by ID, then picks a base superstar for a bot battle. A
 * call first finds the table's row whose talent range holds the expected talent, falling back to
 * the table's last row. It then scans the wrestler database for the first entry that shares the
 * requested superstar's group and has that row's rarity. The requested superstar itself is
 * returned whenever no table, row or match is found.
 */
using System.Collections.Generic;
using MisaFen;
using System.IO;
using System.Text;
using UnityEngine;
using LORNETIA;

public class BotConstructionDataManager : DataManager<BotConstructionDataManager, BotConstructionData>
{
	/// <summary>
	/// The key is the Construct's grouping ID
	/// The list is all the base wrestler per trainer level for this group
	/// </summary>
	protected Dictionary<string, List<BotConstructionData>> botConstructionTables = new Dictionary<string, List<BotConstructionData>>();

	protected override string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_BotConstruction.json");
	}


	/// <summary>
	/// A list is created only when the first row with a new ID arrives, so every stored list has at
	/// least one row.
	/// </summary>
	public void AddBotConstructData(BotConstructionData data)
	{
		if (!botConstructionTables.ContainsKey(data.ID))
		{
			var newListForThisTable = new List<BotConstructionData>();
			botConstructionTables.Add(data.ID, newListForThisTable);
		}

		botConstructionTables[data.ID].Add(data);
	}


	/// <summary>
	/// Retreives the base opponents stats data for any bot battles
	/// </summary>
	public WrestlerItem BuildBaseSuperStar(string tableID, string superstarGroupID, int expectedTalent, out BotConstructionData _bot)
	{
        WrestlerItem retWrestlerItem = null;
        // This item is the fallback result and also supplies the group ID matched against the
        // wrestler database.
        WrestlerItem baseItem = new WrestlerItem(superstarGroupID, 0);

        // The out row stays null when tableID has no table.
        _bot = null;


        StringBuilder text = new StringBuilder();
        text.Append("SCS: Table ID: \"").Append(tableID).Append("\"  |  Group ID: ")
            .Append(superstarGroupID).Append("\"  |  Expected Talent: ").Append(expectedTalent);

        string baseGroupID = baseItem.Form.GroupID;


		if (botConstructionTables.ContainsKey(tableID))
		{
			List<BotConstructionData> levelRangeTable = botConstructionTables[tableID];
			text.Append("\nTable is ").Append(levelRangeTable);

			//Find the range data.
			BotConstructionData expectedRangeRow = null;

			// The first row whose inclusive range holds the talent wins, so overlapping ranges
			// resolve in load order. With rows 0-99 and 100-199 and a talent of 150, the second
			// row is chosen.
			foreach (BotConstructionData eachRow in levelRangeTable)
			{
				if (eachRow.TalentScoreMin <= expectedTalent && eachRow.TalentScoreMax >= expectedTalent)
				{
					expectedRangeRow = eachRow;
					break;
				}
			}

			// When no range matches, the last loaded row is used. With the rows above, a talent of
			// 500 falls back to 100-199.
			if (expectedRangeRow == null)
			{
				// The list is never empty here, because AddBotConstructData only creates lists
				// while adding a row.
				if (levelRangeTable[levelRangeTable.Count - 1] != null)
				{
					expectedRangeRow = levelRangeTable[levelRangeTable.Count - 1];
				}
			}
			_bot = expectedRangeRow;

			if (expectedRangeRow is null)
			{
				return baseItem;
			}


			text.Append("\nRange is ").Append(expectedRangeRow.TalentScoreMin).Append("-").Append(expectedRangeRow.TalentScoreMax);



			//now find the first ss entry in our WD DB that matches our group id and rarity
			foreach (WrestlerData eachWD in DataManager<WrestlerDataManager, WrestlerData>.Instance.GetDatabase())
			{
				// The match uses the group of the superstar built from superstarGroupID, and the
				// first entry in database order with the same rarity is taken.
				if (eachWD.GroupID == baseGroupID)
				{
					text.Append("\nGroup ID is ").Append(superstarGroupID);

					if (eachWD.Rarity == expectedRangeRow.Rarity)
					{
						text.Append("\nSuperstar ID is ").Append(eachWD.ID);


                        //Make this our base
                        retWrestlerItem = new WrestlerItem(eachWD, 0);
                        break;
					}
				}
			}


			text.Append("\nBase superstar is ");
			if (retWrestlerItem == null)
			{
				text.Append("null");

			}
			else
			{
				text.Append(retWrestlerItem);
			}

		}


        // This covers both a missing table and a row whose rarity has no superstar in the group.
        if (retWrestlerItem == null)
        {
			return baseItem;
        }


        return retWrestlerItem;
	}



	/// <summary>
	/// Returns the live dictionary rather than a copy, so changes made by the caller affect later
	/// lookups.
	/// </summary>
	public Dictionary<string, List<BotConstructionData>> DebugGetDict()
	{
		return botConstructionTables;
	}

}
