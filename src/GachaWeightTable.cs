using System;
using System.Collections.Generic;

/// <summary>
/// Weighted prize pool for one draw. Entries are added with AddEntry, then CompleteInitialization
/// derives TopRewards and AllPossibleRewards and drops the working lists.
/// </summary>
public class GachaWeightTable : LoadableData
{
    private int _TotalWeight;

    public GachaWeightTable(string gachaId) {
        
        ID = gachaId;

        WeightEntriesSkins = new List<RewardEntry> ();   
        
    }

    private List<RewardEntry> _WeightEntries = new List<RewardEntry>();
    public List<RewardEntry> WeightEntries
    {
        get
        {
            return _WeightEntries;
        }
    }

    private Dictionary<string, int> _WeightEntriesDict = new Dictionary<string, int> ();

    public Dictionary<string, int> WeightEntriesDict
    {
        get
        {
            return _WeightEntriesDict;
        }
    }

    public List<RewardEntry> WeightEntriesSkins {
        get;
        private set;
    }

    public override void Populate(System.Collections.Generic.Dictionary<string, object> dict)
    {        
    }

    private RewardEntry[] mTopRewards;

    public RewardEntry[] TopRewards
    {
        get
        {
            return mTopRewards;
        }
    }

    private RewardEntry[] mAllPossibleRewards;

    public RewardEntry[] AllPossibleRewards
    {
        get
        {
            return mAllPossibleRewards;
        }
    }

    /// <summary>
    /// The dictionary keeps only the first weight seen for an itemId. Every entry with a non-null
    /// item is still appended, and only those entries add to the total weight. Skins go into both
    /// lists.
    /// </summary>
    public void AddEntry(string itemId, int weight, RewardEntry rewardEntry, int _priority = -1)
    {
        if (!_WeightEntriesDict.ContainsKey(itemId))
        {
            _WeightEntriesDict.Add(itemId, weight);
        }

        if (rewardEntry != null && 
            rewardEntry.ItemRewarded != null)
        {
            rewardEntry.Priority = _priority;
            _WeightEntries.Add (rewardEntry);
            if (rewardEntry.ItemRewarded.ItemType == InventoryItemType.Skin) {
                WeightEntriesSkins.Add (rewardEntry);
            }
            _TotalWeight += weight;
        }
    }

    private int CompareWeight(RewardEntry a1, RewardEntry a2)
    {
        int w1 = a1.Weight;
        int w2 = a2.Weight;
        
        // Ascending, so the lowest (rarest) weight comes first.
        return (w1 < w2) ? -1 : ((w1 > w2) ? 1 : 0);
    }

    private int ComparePriority(RewardEntry a1, RewardEntry a2)
    {
        int p1 = a1.Priority;
        int p2 = a2.Priority;
        
        // Descending, so the highest Priority comes first.
        return (p1 > p2) ? -1 : ((p1 < p2) ? 1 : 0);
    }

    private RewardEntry[] GetAllPossibleRewards()
    {
        List<RewardEntry> entries = new List<RewardEntry> (); 

        //Add all general reward entries
        foreach (var pair in WeightEntries)
        {
            entries.Add(pair);
        }

        //and for composite gacha entries, also add composite list 
        foreach (var pair in WeightEntriesDict)
        {
            // A key that names another pool pulls in that pool's entries, one level deep only.
            // That pool's own nested pools are not followed.
            GachaWeightTable weightTable = DataManager<GachaPoolDataManager, GachaWeightTable>.Instance.GetData(pair.Key, true);

            if (weightTable != null)
            {
                foreach (var item in weightTable.WeightEntries)
                {
                    entries.Add(item);
                }

                foreach (var item in weightTable.WeightEntriesSkins) {
                    entries.Add (item);
                }
            }
        }

        // Returns null, not an empty array, when nothing was found.
        return entries.Count > 0 ? entries.ToArray () : null;
    }

    private RewardEntry[] GetTopRewards(int _max = -1)
    {
        bool useWeight = false;
        
        //Test all entries with priority > -1, not general ones
        List<RewardEntry> temp = new List<RewardEntry> ();
        foreach (var pair in WeightEntries)
        {
            //-1 : only member of general rewards list, dont add to current 'temp' list
            if (pair.Priority >= 0)
            {
                temp.Add(pair);
            }
            
            //Sort temp list by priority
            temp.Sort(ComparePriority);
        }        

        //If we populate no elements, use all possibles (weight)  
        if (temp.Count <= 0)
        {
            foreach(var pair in WeightEntries)
            {
                temp.Add (pair);
            }
            temp.Sort(CompareWeight);
            
            useWeight = true;
        }

        //Still no elements, return NULL
        if (temp.Count < 1)
        {
            return null;
        }

        //Now extract the top items
        List<RewardEntry> items = new List<RewardEntry> ();        

        // Tracks the last weight taken so that ties at the cutoff are kept.
        int currentWeight = temp[0].Weight;  

        int b = 0; 
        
        //If we want to use weight, extract items until max count is reached, then keep extracting while the weight stays equal
        if (useWeight)
        {
            // Takes at least _max of the lowest weights, then keeps taking entries tied with the
            // last one. Weights 1,1,2,2,2,5 with _max 3 give the first five entries. With _max -1,
            // only entries tied for the lowest weight are taken.
            for (b = 0; b < temp.Count; ++b)
            {
                if (b >= _max && currentWeight != temp[b].Weight)
                {
                    break;
                }

                currentWeight = temp[b].Weight;
                items.Add(temp[b]);
            }
        }
        //otherwise only extract up to max elements
        else 
        {
            // With _max -1 this returns an empty array.
            for (b = 0; b < _max; ++b)
            {
                if (b >= temp.Count)
                {
                    break;
                }
                
                items.Add(temp[b]);
            }
        }

        return items.ToArray ();
    }

    public void CompleteInitialization()
    {
        // Both must run before the lists below are nulled, because they read them. Afterwards
        // WeightEntries and WeightEntriesDict return null, and AddEntry can no longer be called.
        mTopRewards = GetTopRewards (10);
        mAllPossibleRewards = GetAllPossibleRewards ();
        _WeightEntries = null;
        _WeightEntriesDict = null;

        _TotalWeight = 0;
    }
}
