/*
 * Holds a loot table as an ordered list of talent-banded entries, each naming gacha weight tables
 * for basic pulls and loot boxes. Callers pick the entry for a power value and expand its tables
 * into every reward that entry can grant.
 */
using MisaFen;
using System.Collections.Generic;

public class FightCardLootEntry {

    /// <summary>
    /// Reads BasicPull1–10 and LootBox1–10 in numeric order and skips missing keys, so list
    /// positions match the key numbers only when no key is skipped. Missing bounds default to 0 and
    /// int.MaxValue, which matches any non-negative power.
    /// </summary>
    public FightCardLootEntry(Dictionary<string, object> dict) {
        MinTalent = TFUtils.LoadInt(dict, "MinTalent", 0);
        MaxTalent = TFUtils.LoadInt(dict, "MaxTalent", int.MaxValue);

        for (var i = 1; i <= 10; i++) {
            var key = "BasicPull" + i;
            if (dict.ContainsKey(key)) {
                var id = TFUtils.LoadString(dict, key);
                BasicPull.Add(id);
            }

            key = "LootBox" + i;
            if (dict.ContainsKey(key)) {
                var id = TFUtils.LoadString(dict, key);
                LootBox.Add(id);
            }
        }
    }
    public int MinTalent { get; private set; }
    public int MaxTalent { get; private set; }
    public List<string>  BasicPull  = new List<string>();
    public List<string> LootBox = new List<string>();
}

public class FightCardLootData : LoadableData
{
    private List<FightCardLootEntry> _Entries = new List<FightCardLootEntry>();
    
    public FightCardLootData(string tableID) {
        ID = tableID;
    }

    /// <summary>
    /// Entries arrive through AddEntry from the manager's row parsing, so the row passed here is
    /// not read.
    /// </summary>
    public override void Populate(Dictionary<string, object> dict)
    {
        
    }

    public void AddEntry(FightCardLootEntry entry) {
        _Entries.Add(entry);
    }

    /// <summary>
    /// An _index of -1 takes every table. A non-negative _index takes only that position from each
    /// list, so 0 yields the first basic-pull table and the first loot-box table.
    /// </summary>
    public RewardEntry[] GetAllPossibleRewards(int _power, int _index = -1) {
        FightCardLootEntry entry = GetEntryForPower(_power);

        List<RewardEntry> lstPossibleRewardsFromBasicPull = new List<RewardEntry>();
        GetLootList(entry.BasicPull, _index, lstPossibleRewardsFromBasicPull);
        GetLootList(entry.LootBox, _index, lstPossibleRewardsFromBasicPull);

        return lstPossibleRewardsFromBasicPull.ToArray();
    }

    /// <summary>
    /// Returns the first entry, in insertion order, whose inclusive band holds the power. With
    /// bands 0–499 and 500–999, a power of 1200 falls back to the last entry. An empty table throws
    /// on that fallback index.
    /// </summary>
    public FightCardLootEntry GetEntryForPower(int _power) {
        FightCardLootEntry entry = null;
        for (int i = 0; i < _Entries.Count && entry == null; ++i) {
            if (_power >= _Entries[i].MinTalent && _power <= _Entries[i].MaxTalent) {
                entry = _Entries[i];
            }
        }

        if (entry == null) {
            entry = _Entries[_Entries.Count - 1];
        }

        return entry;
    }

    void GetLootList(List<string> _ids, int _index, List<RewardEntry> _list) {
        GachaWeightTable table;
        for (int i = 0; i < _ids.Count; i++) {
            if (_index >= 0 && i != _index) {
                continue;
            }

            // An ID with no weight table adds nothing.
            table = DataManager<GachaWeightDataManager, GachaWeightTable>.Instance.GetData(_ids[i]);
            if (table != null) {
                _list.AddRange(table.AllPossibleRewards);
            }
        }
    }
}
