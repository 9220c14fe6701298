/*
 * Serves gem records from the Blueprints/db_Gem.json table that the DataManager base works with,
 * and keeps a weight bonus percentage for each gem type in memory on this instance.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class GemDataManager : DataManager<GemDataManager, GemData>
{
    private Dictionary<GemType, float> weightBonusPercentages = new Dictionary<GemType, float>();

    protected override String BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_Gem.json");
    }

    /// <summary>
    /// Scans the database in order and returns the first record whose BlockColor matches, or null
    /// when none does.
    /// </summary>
    public GemData GetDataByGemType(GemType gt)
    {
        List<GemData> dbResult = GetDatabase();

        foreach(GemData gd in dbResult)
        {
            if(gd.BlockColor == gt)
            {
                return gd;
            }
        }

        return null;
    }

    public void SetWeightBonusPercentage(GemType gemType, float percent)
    {
        weightBonusPercentages[gemType] = percent;
    }

    /// <summary>
    /// Adds onto an existing bonus, starting from zero for a new type: adding 5 then 10 gives 15,
    /// while SetWeightBonusPercentage would replace the value instead.
    /// </summary>
    public void AddWeightBonusPercentage(GemType gemType, float percent)
    {
        if(weightBonusPercentages.ContainsKey(gemType))
            weightBonusPercentages[gemType] += percent;
        else
            weightBonusPercentages[gemType] = percent;
    }

    public void ClearWeightBonus(GemType gemType)
    {
        if (weightBonusPercentages.ContainsKey(gemType))
            weightBonusPercentages.Remove(gemType);

    }

    /// <summary>
    /// A type with no stored bonus reads as 0, so callers need no ContainsKey check.
    /// </summary>
    public float GetWeightBonusPercentage(GemType gemType)
    {
        if(weightBonusPercentages.ContainsKey(gemType))
            return weightBonusPercentages[gemType];

        return 0f;
    }
}
