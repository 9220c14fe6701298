/*
 * Loads the PVP settings table, a list of Key/Value rows, into named integer properties read from
 * that table.
 */
using System;
using MisaFen;
using System.IO;
using System.Collections.Generic;

public class PVPConfigDataManager : DataManager<PVPConfigDataManager, DummyData>
{
    public int fameBonus { get; private set; }
    public int maxWinStreak { get; private set; }
    public int MoveTrayPos1 { get; private set; }
    public int MoveTrayPos2 { get; private set; }
    public int MoveTrayPos3 { get; private set; }

    /// <summary>
    /// An empty list returns before anything is assigned, so the properties keep their earlier
    /// values. A repeated Key makes Dictionary.Add throw.
    /// </summary>
    protected override void ParseRows(List<Object> jlist)
    {
        if (jlist.Count == 0)
        {
            return;
        }
        Dictionary<string, object> parsedData = new Dictionary<string, object>();
        foreach (var itemDict in jlist)
        {
            var dict = (Dictionary<string, object>)itemDict;
            var name = TFUtils.LoadString(dict, "Key");
            var data = dict["Value"];
            parsedData.Add(name, data);
        }
        fameBonus = TFUtils.LoadInt(parsedData, "fame_bonus", 5);
        maxWinStreak = TFUtils.LoadInt(parsedData, "max_win_streak", 5);
        MoveTrayPos1 = TFUtils.LoadInt(parsedData, "MoveTrayPos1", 100);
        MoveTrayPos2 = TFUtils.LoadInt(parsedData, "MoveTrayPos2", 200);
        MoveTrayPos3 = TFUtils.LoadInt(parsedData, "MoveTrayPos3", 300);
    }

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_PVPConfig.json");
    }

    /// <summary>
    /// Only fameBonus and maxWinStreak are set back to 0 here.
    /// </summary>
    public override void Unload()
    {
        base.Unload();

        fameBonus = 0;
        maxWinStreak = 0;
    }
}
