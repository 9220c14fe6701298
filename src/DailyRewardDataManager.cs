/*
 * Loads daily reward rows from Blueprints/db_DailyReward.json, groups them into one
 * DailyRewardData per day, and looks days up by number.
 */
using System.Collections.Generic;
using System.IO;

using MisaFen;

public class DailyRewardDataManager : DataManager<DailyRewardDataManager, DailyRewardData>
{
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_DailyReward.json");
    }

    protected override void ParseRows(List<object> jlist)
    {
        DailyRewardData last = null;
        foreach (Dictionary<string, object> dict in jlist)
        {
            string id = TFUtils.LoadString(dict, "ID", string.Empty);

            // A row with ID "^" continues the previous day and only adds another entry. Any other
            // ID, or "^" on the first row, starts a new day stored under that ID. For example, IDs
            // "1", "^", "2" give day 1 with two entries and day 2 with one.
            if (last == null || id != "^")
            {
                last = new DailyRewardData(id);

                AddToDatabase(last, dict);
            }

            DailyRewardEntry entry = new DailyRewardEntry(last, dict);
            last.AddDailyRewardEntry(entry);
        }
    }

    /// <summary>
    /// Returns null while the table is not loaded or when the day is missing; the key is the day
    /// number written as a string.
    /// </summary>
    public DailyRewardData GetRewardData(int _day_count)
    {
        if (!IsLoaded)
            return null;
        
        try
        {
            DailyRewardData aReward;
            Database.TryGetValue(_day_count.ToString(), out aReward);
            return aReward;
        }
        catch
        {
            return null;
        }
    }
}
