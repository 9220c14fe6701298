using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using MisaFen;

/// <summary>
/// A named XP table (e.g. "PlayerRank"): the XP each level costs to pass. Levels start at 1;
/// the last level is one more than the number of costs.
/// </summary>
public class XPTableData : LoadableData
{
    /// <summary>
    /// Running totals: entry i is the total XP needed to reach level i + 2.
    /// </summary>
    private List<int> mXPToReachLevel = new List<int>();

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "TableID", string.Empty);

        // XP to pass each level, from level 1, separated by ','.
        mXPToReachLevel.Clear();
        int working = 0;
        foreach (string cost in TFUtils.LoadString(dict, "XPToNextLevel", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            working += int.Parse(cost.Trim(), CultureInfo.InvariantCulture);
            mXPToReachLevel.Add(working);
        }
    }

    public int GetMaxLevel()
    {
        return mXPToReachLevel.Count + 1;
    }

    /// <summary>
    /// Total XP needed to reach a level; levels above the table give the last total.
    /// </summary>
    public int GetXpToReachLevel(int level)
    {
        if (level < 2 || mXPToReachLevel.Count == 0)
        {
            return 0;
        }
        return mXPToReachLevel[Mathf.Clamp(level - 2, 0, mXPToReachLevel.Count - 1)];
    }

    /// <summary>
    /// Level reached with this XP, up to levelCap (-1: the table's last level).
    /// </summary>
    public int GetCurrentLevel(int xp, int levelCap)
    {
        int cap = (levelCap < 1) ? GetMaxLevel() : Mathf.Min(levelCap, GetMaxLevel());
        for (int level = 2; level <= cap; level++)
        {
            if (xp < GetXpToReachLevel(level))
            {
                return level - 1;
            }
        }
        return cap;
    }

    /// <summary>
    /// Progress of this XP through the table, up to levelCap (-1: the table's last level).
    /// </summary>
    public XPLevelData GetLevelData(int xp, int levelCap)
    {
        int cap = (levelCap < 1) ? GetMaxLevel() : Mathf.Min(levelCap, GetMaxLevel());

        XPLevelData data = new XPLevelData();
        data.mCurrentXP = xp;
        data.mCurrentLevel = GetCurrentLevel(xp, cap);
        data.mXPToReachCurrentLevel = GetXpToReachLevel(data.mCurrentLevel);
        data.mMaxLevel = cap;
        data.mIsAtMaxLevel = data.mCurrentLevel >= cap;

        if (data.mIsAtMaxLevel)
        {
            data.mXPToPassCurrentLevel = Int32.MaxValue;
            data.mRemainingXPToLevelUp = Int32.MaxValue;
            data.mTotalXPInCurrentLevel = data.mXPToReachCurrentLevel - GetXpToReachLevel(data.mCurrentLevel - 1);
            data.mXPEarnedWithinCurrentLevel = data.mTotalXPInCurrentLevel;
            data.mPercentThroughCurrentLevel = 1.0f;
        }
        else
        {
            data.mXPToPassCurrentLevel = GetXpToReachLevel(data.mCurrentLevel + 1);
            data.mTotalXPInCurrentLevel = data.mXPToPassCurrentLevel - data.mXPToReachCurrentLevel;
            data.mRemainingXPToLevelUp = data.mXPToPassCurrentLevel - xp;
            data.mXPEarnedWithinCurrentLevel = xp - data.mXPToReachCurrentLevel;
            data.mPercentThroughCurrentLevel = Mathf.Clamp01((xp - data.mXPToReachCurrentLevel) / (float)data.mTotalXPInCurrentLevel);
            data.mXPToReachMaxLevel = GetXpToReachLevel(cap) - xp;
        }
        return data;
    }
}
