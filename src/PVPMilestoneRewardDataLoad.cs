/*
 * Loads PVP milestone reward tables from a JSON blueprint. The manager groups consecutive rows
 * into one PVPMilestoneRewardData per milestone ID, and each row becomes a PVPMilestoneEntry with
 * a fame threshold and up to four rewards. Entries keep file order, and the fame lookups scan in
 * that order.
 */
using System.Collections.Generic;
using System.IO;
using MisaFen;

public class PVPMilestoneEntry
{
    int _FamePointRequired;
    List<RewardEntry> _RewardEntries = new List<RewardEntry>();

    public PVPMilestoneEntry(PVPMilestoneRewardData parent, Dictionary<string, object> dict)
    {
        _FamePointRequired = TFUtils.LoadInt(dict, "FamePointRequired", 0);
        // Reads the columns MilestoneReward1 to MilestoneReward4 and skips empty ones.
        for (int i = 1; i < 5; i++)
        {
            string rewardText = TFUtils.LoadString(dict, "MilestoneReward" + i, string.Empty);
            if (rewardText != string.Empty)
            {
                AddRewardEntry(parent, rewardText);
            }
        }
    }

    public int FamePointRequired
    {
        get
        {
            return _FamePointRequired;
        }
    }

    public List<RewardEntry> RewardEntries
    {
        get
        {
            return _RewardEntries;
        }        
    }

    void AddRewardEntry(LoadableData parent, string str)
    {
        // Reward text has the form "id:amount", so "abc:50" gives id abc and amount 50. The amount
        // is 1 when no colon part is present, and int.TryParse sets it to 0 when that part is not
        // a number.
        string[] split = str.Split(':');
        int amount = 1;
        if(split.Length > 1)
            int.TryParse(split[1], out amount);
        var entry = parent.CreateRewardEntry(split[0], amount, 0, -1, PosterUsageType.None, 0, false);
        // Entries that CreateRewardEntry returns as null are dropped.
        if (entry != null)
        {
            _RewardEntries.Add(entry);
        }
    }
}

public class PVPMilestoneRewardData : LoadableData
{
    List<PVPMilestoneEntry> _Entries = new List<PVPMilestoneEntry>();
    
    public PVPMilestoneRewardData(string milestoneID)
    {
        ID = milestoneID;        
    }

    public List<PVPMilestoneEntry> MilestoneEntries
    {
        get
        {
            return _Entries;
        }
    }

    public override void Populate(Dictionary<string, object> dict)
    {
        // not a direct populate source.        
    }

    public void AddMilestoneEntry(PVPMilestoneEntry entry)
    {
        _Entries.Add(entry);
    }

    /// <summary>
    /// With requirements 100, 200 and 300 and fame 200, this returns the 300 entry and
    /// GetLastMilestoneEntry returns the 100 entry, because both comparisons are strict.
    /// </summary>
    public PVPMilestoneEntry GetNextMilestoneEntry(int currentfame)
    {
        foreach (var me in MilestoneEntries)
        {
            if (me.FamePointRequired > currentfame)
                return me;
        }
        return null;
    }

    public PVPMilestoneEntry GetLastMilestoneEntry(int currentfame)
    {
        for (int i = MilestoneEntries.Count - 1; i >= 0; i--)
        {
            var me = MilestoneEntries[i];
            if (currentfame > me.FamePointRequired)
                return me;
        }
        return null;
    }
}

public class PVPMilestoneRewardDataManager : DataManager<PVPMilestoneRewardDataManager, PVPMilestoneRewardData>
{
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_PVPMilestoneReward.json");
    }

    protected override void ParseRows(List<object> jlist)
    {
        PVPMilestoneRewardData parentData = null;
        foreach (object parentEntry in jlist)
        {
            var entryDict = (Dictionary<string, object>)parentEntry;
            string milestoneId = TFUtils.LoadString(entryDict, "MilestoneID", string.Empty);
            // A row whose MilestoneID is "^" continues the previous group; any other ID, or the
            // first row, starts a new group that is registered with the database.
            if (parentData == null || milestoneId != "^")
            {
                parentData = new PVPMilestoneRewardData(milestoneId);
                AddToDatabase(parentData, entryDict);                
            }
            PVPMilestoneEntry rewardEntry = new PVPMilestoneEntry(parentData, entryDict);
            parentData.AddMilestoneEntry(rewardEntry);           
        } 
    }
}
