/*
 * Loads faction level rows from a JSON blueprint and derives experience tables from them. Each
 * FactionPerkDataItem takes its level as ID, plus a description, unlock text and Exp value.
 * FactionPerksDataManager builds per-level and running-total XP arrays lazily on first use and
 * answers max-XP and level-from-XP queries from them. The string and percent helpers work only on
 * the numbers passed in.
 */
using System.Collections.Generic;
using System.IO;
using System;
using MisaFen;

[Serializable]
public class FactionPerkDataItem : LoadableData
{
    /// Begin serialized data fields
    string _Description;
    string _Unlocks;
    int _Exp;
    /// End serialized data fields

    public string Description { get { return _Description; } }
    public string Unlocks { get { return _Unlocks; } }

    public int Exp { get { return _Exp; } }

    public override void Populate(Dictionary<string, object> paramsDict)
    {
        // The level doubles as the row ID and defaults to 1; an absent Exp key gives 999999.
        ID = TFUtils.LoadString(paramsDict, "Level", "1");
        _Description = TFUtils.LoadString(paramsDict, "Desc", string.Empty);
        _Unlocks = TFUtils.LoadString(paramsDict, "Unlockes", string.Empty);
        _Exp = TFUtils.LoadInt(paramsDict, "Exp", 999999);
    }
}

public class FactionPerksDataManager : DataManager<FactionPerksDataManager, FactionPerkDataItem>
{
    /// <summary>
    /// Set only after the tables are built, so an empty database leaves it false and the next call
    /// tries again.
    /// </summary>
    private bool mInitialized = false;

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_FactionPerks.json");
    }

    public int LevelMax { get; private set; }

    public int[] ExpTableToNext { get; private set; }
    public int[] ExpTableAccumurate { get; private set; }

    private void Init()
    {
        if (mInitialized) return;

        int count = GetDataCount();
        if (count <= 0) return;

        ExpTableToNext = new int[count];
        ExpTableAccumurate = new int[count];

        // IDs are used as 1-based array indexes, so they must run from 1 to the row count. An
        // unparseable ID becomes 0 and indexes -1, and a duplicate ID overwrites the earlier slot.
        foreach (FactionPerkDataItem data in GetDatabase())
        {
            int id = 0;
            int.TryParse(data.ID, out id);

            ExpTableToNext[id - 1] = data.Exp;
            if (id > LevelMax) LevelMax = id;
        }

        ExpTableAccumurate[0] = 0;
        // Each running total adds the Exp of the row at the same index. With Exp 100, 200, 300 for
        // levels 1 to 3, the totals are 0, 200, 500.
        for (int i = 1; i < count; ++i)
        {
            ExpTableAccumurate[i] = ExpTableAccumurate[i - 1] + ExpTableToNext[i];
        }

        mInitialized = true;
    }

    // Return the total exp needed to reach max faction level
    public int GetFactionExpMax() {
        Init();
        // The tables stay null when the database is empty, which gives int.MaxValue.
        if (ExpTableAccumurate == null) return int.MaxValue;
        return ExpTableAccumurate[ExpTableAccumurate.Length - 1];
    }

    // Return  the faction level of the current exp.
    public int GetFactionLevelFromExp(int _exp)
    {
        Init();
        if (ExpTableAccumurate == null) return 0;

        // Returns the first index whose total exceeds the XP. With totals 0, 200, 500, an XP of
        // 150 gives 1, 250 gives 2, and 600 falls through to 3.
        for (int i = 1; i < ExpTableAccumurate.Length; i++)
        {
            if (_exp < ExpTableAccumurate[i])
            {
                return i;
            }
        }

        return ExpTableAccumurate.Length;
    }

    public string GetFactionExpStrings(int _exp, int _exp_to_next)
    {
        // An XP-to-next of zero or less is read as max level.
        if (_exp_to_next > 0)
        {
            return _exp + " / " + _exp_to_next;
        }
        else
        {
            return LORNETIALocalization.Get("!!MAX");
        }
    }

    public float GetFactionExpPercent(int _exp, int _exp_to_next)
    {
        if (_exp_to_next > 0)
        {
            // The ratio isn't clamped, so XP above XP-to-next gives more than 1.
            return _exp / (float)_exp_to_next;
        }
        else
        {
            return 1.0f;
        }
    }
}
