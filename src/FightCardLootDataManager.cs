/*
 * Loads Blueprints/db_FightCardLoot.json, where each row is one talent band and rows that share a
 * TableID are gathered into one loot table.
 */
using System.Collections.Generic;
using UnityEngine;
using MisaFen;
using System.IO;



public class FightCardLootDataManager : DataManager<FightCardLootDataManager, FightCardLootData>
{
    /// <summary>
    /// Constructor
    /// </summary>
    public FightCardLootDataManager()
    {
    }

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_FightCardLoot.json");
    }

    protected override void ParseRows(List<object> jlist)
    {
        foreach (var item in jlist)
        {
            var element = (Dictionary<string, object>)item;

            // Build Key
            var tableID = TFUtils.LoadString(element, "TableID", string.Empty);
            var entry = new FightCardLootEntry(element);
            // The first row of a TableID creates and registers the table. Every row, including
            // that first one, is then appended in file order, and that order decides which band
            // GetEntryForPower matches first.
            var table = GetData(tableID);
            if (table == null) {
                table = new FightCardLootData(tableID);
                AddToDatabase(table, element);
            }

            table.AddEntry(entry);
        }
    }
}
