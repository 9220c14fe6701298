using System.Collections.Generic;
using System.IO;

public class FightCardRewardsDataManager : DataManager<FightCardRewardsDataManager, FightCardRewardsData>
{
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_FightCardRewards.json");
    }

    /// <summary>
    /// Every row is kept in DatabaseArray, also the tier rows that share an ID; the ID's first row
    /// is the one found by ID.
    /// </summary>
    protected override void ParseRows(List<object> jlist)
    {
        foreach (object row in jlist)
        {
            FightCardRewardsData data = new FightCardRewardsData();
            data.SetParent(this);
            data.Populate((Dictionary<string, object>)row);
            DatabaseArray.Add(data);
            if (!Database.ContainsKey(data.ID))
            {
                Database[data.ID] = data;
            }
        }
    }

    /// <summary>
    /// Several tier rows share one ID. They are returned in database order, which is the order
    /// GetRewardTier checks them in.
    /// </summary>
    public List<FightCardRewardsData> GetRewardsForID(string id)
    {
        List<FightCardRewardsData> retList = new List<FightCardRewardsData>();

        for (int i = 0; i < this.DatabaseArray.Count; i++)
        {
            if (this.DatabaseArray[i].ID == id)
            {
                retList.Add(this.DatabaseArray[i]);
            }
        }

        return retList;
    }
}
