/*
 * Loads leaderboard reward tiers from the leaderboard blueprint JSON and answers which tier a rank
 * falls in. The manager reads rows in file order and groups consecutive rows that share a
 * leaderboard ID under one RBELeaderboardData. Each row becomes an RBELeaderboardEntry that holds
 * an inclusive rank range and its rewards, and the data object keeps these entries in row order.
 */
using MisaFen;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class RBELeaderboardEntry : RBEBoardEntry
{
    string _LeaderboardID;
    int _LeaderboardMin;
    int _LeaderboardMax;

    /// <summary>
    /// Missing keys give an empty ID and a 0-0 range. The raw reward string is handed to the base
    /// class's AddRewardEntry together with the parent data.
    /// </summary>
    public RBELeaderboardEntry(LoadableData parent, Dictionary<string, object> dict)
    {
        this._LeaderboardID = TFUtils.LoadString(dict, "RBELeaderboardID", string.Empty);
        this._LeaderboardMin = TFUtils.LoadInt(dict, "LeaderboardMin", 0);
        this._LeaderboardMax = TFUtils.LoadInt(dict, "LeaderboardMax", 0);
        string rawString = TFUtils.LoadString(dict, "LeaderboardRewards", string.Empty);

        BoardType = RBEBoardType.Leaderboard;
        this.AddRewardEntry(parent, rawString);
    }

    public string LeaderboardID => _LeaderboardID;
    public int LeaderboardMin => _LeaderboardMin;
    public int LeaderboardMax => _LeaderboardMax;

    /// <summary>
    /// Equal bounds give a single number and unequal ones give a span: min 4 and max 10 give
    /// "4-10", while min and max of 1 give "1".
    /// </summary>
    public string GetLeaderboardRankRangeString()
    {
        string rankString = string.Empty;
        if (this.LeaderboardMin == LeaderboardMax)
        {
            rankString = this.LeaderboardMax.ToString();
        }
        else
        {
            rankString = this.LeaderboardMin.ToString() + "-" + this.LeaderboardMax.ToString();
        }

        return rankString;
    }

}

/**
    This data contains the rank ranges belonging to a RBELeaderboardID key.
*/
public class RBELeaderboardData : LoadableData
{
    private List<RBELeaderboardEntry> _Entries = new List<RBELeaderboardEntry>();
    public RBELeaderboardData(string milestoneID)
    {
        this.ID = milestoneID;
    }

    public List<RBELeaderboardEntry> LeaderboardEntries => _Entries;

    /// <summary>
    /// Left empty because entries are added one by one through AddLeaderboardEntry while the
    /// manager parses rows.
    /// </summary>
    public override void Populate(Dictionary<string, object> dict)
    {
    }

    public void AddLeaderboardEntry(RBELeaderboardEntry entry)
    {
        _Entries.Add(entry);
    }


    /// <summary>
    /// Ranges are inclusive and are checked in list order, so the first matching entry wins; a rank
    /// that no entry covers returns null.
    /// </summary>
    public RBELeaderboardEntry GetCurrentLeaderboardEntry(int rank)
    {
        for (int j = 0; j < LeaderboardEntries.Count; j++)
        {
            var entry = LeaderboardEntries[j];
            if (entry.LeaderboardMin <= rank && rank <= entry.LeaderboardMax)
            {
                return entry;
            }
        }

        return null;
    }

    /// <summary>
    /// With no current entry, the last entry in the list is returned, so the list must not be empty
    /// here. Otherwise it scans from the end for the first entry whose lower bound is below the
    /// current one. With entries 1-1, 2-5 and 6-10, rank 7 gives 2-5, and rank 1 gives null.
    /// </summary>
    public RBELeaderboardEntry GetNextLeaderboardEntry(int rank)
    {
        RBELeaderboardEntry current = GetCurrentLeaderboardEntry(rank);
        if (null == current)
        {
            return this.LeaderboardEntries[this.LeaderboardEntries.Count - 1];
        }

        for (int j = this.LeaderboardEntries.Count - 1; j >= 0; j--)
        {
            var entry = LeaderboardEntries[j];
            if (entry.LeaderboardMin < current.LeaderboardMin)
            {
                return entry;
            }
        }

        return null;
    }


}

public class RBELeaderboardDataManager : DataManager<RBELeaderboardDataManager, RBELeaderboardData>
{
    /// <summary>
    /// Static, so it is shared by every manager instance; the constructor resets it to empty.
    /// </summary>
    static string currentId;

    public RBELeaderboardDataManager() 
    {
        currentId = string.Empty;
    }

    protected override string BuildFilePath()
    {
       return Path.Combine("Blueprints", "db_RBELeaderboards.json");
    }


    /// <summary>
    /// A new data object starts only when the ID differs from the previous row's ID. Rows A, A, B
    /// therefore give two objects, while A, B, A starts a new A object a second time.
    /// </summary>
    protected override void ParseRows(List<object> jlist)
    {
        RBELeaderboardData prevData = null;
        int count = 0;
        foreach (object obj in jlist)
        {
            Dictionary<string, object> data = (Dictionary<string, object>)obj;
            string id = TFUtils.LoadString(data, "RBELeaderboardID", string.Empty);
            if (null == prevData || id != currentId)
            {
                count = 1;
                prevData = new RBELeaderboardData(id);
                AddToDatabase(prevData, data);
            }
            else
            {
                count++;
            }
            // Updated after the comparison so that the next row is compared with this row's ID.
            currentId = id;
            RBELeaderboardEntry entry = new RBELeaderboardEntry(prevData, data);
            prevData.AddLeaderboardEntry(entry);
        }
    }

}
