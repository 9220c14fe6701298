/*
 * Holds the daily reward table as one DailyRewardData per day, each owning a list of
 * DailyRewardEntry rows filled in by the data manager. Each entry reads up to four reward columns,
 * splits each one into a name and an amount, and asks the parent's CreateRewardEntry to build the
 * reward. Rewards that come back null are dropped.
 */
using System;
using System.Collections.Generic;

using MisaFen;

public class DailyRewardEntry
{
    public DailyRewardEntry(DailyRewardData parent, Dictionary<string, object> dict)
    {
        _Featured = TFUtils.LoadBool(dict, "Featured", false);

        // i runs from 1 to 4, so the columns read are Reward1 to Reward4; empty ones are skipped.
        for(int i=1; i<5; i++)
        {
            string rewardKey = "Reward" + i.ToString();
            string rewardName = TFUtils.LoadString(dict, rewardKey, string.Empty);

            if (rewardName != string.Empty)
            {
                AddRewardEntry(parent, rewardName);
            }
        }
    }

    public List<RewardEntry> RewardEntries
    {
        get { return _RewardEntries; }
    }

    public bool Featured
    {
        get { return _Featured; }
    }

    void AddRewardEntry(LoadableData parent, string str)
    {
        // "Gold:50" gives name "Gold" and amount 50. With no colon the amount stays 1. A failed
        // TryParse writes 0 into amount.
        string[] values = str.Split(':');
        int amount = 1;
        if (values.Length > 1)
        {
            int.TryParse(values[1], out amount);
        }

        RewardEntry aReward = parent.CreateRewardEntry(values[0], amount);
        if (aReward != null)
            _RewardEntries.Add(aReward);
    }

    private bool _Featured = false;
    private List<RewardEntry> _RewardEntries = new List<RewardEntry>();
}

public class DailyRewardData : LoadableData
{
    public DailyRewardData(string dayID)
    {
        ID = dayID;
    }

    public List<DailyRewardEntry> DailyRewardEntries
    {
        get { return _Entries; }
    }

    /// <summary>
    /// The row's data is not read here; the manager adds the day's entries through
    /// AddDailyRewardEntry.
    /// </summary>
    public override void Populate(Dictionary<string, object> dict)
    {
        // We don't need to do anything here.
        return;
    }

    public void AddDailyRewardEntry(DailyRewardEntry entry)
    {
        _Entries.Add(entry);
    }

    private List<DailyRewardEntry> _Entries = new List<DailyRewardEntry>();
}
