/*
 * One reward tier row: Populate reads a tier number, an inclusive talent range and numbered
 * RewardTable strings, pairing each built reward entry with its source string. FightCard chooses a
 * tier by testing a talent total against MinTalent and MaxTalent.
 */
using System.Collections.Generic;
using MisaFen;
public class FightCardRewardsData : LoadableData
{
    public struct RewardItem
    {
        public RewardEntry reward;
        public string stringID;

        /// <summary>
        /// Parses type:count, so T:3 gives type T and count 3; a missing count means 1. int.Parse
        /// throws on a non-numeric count. A null or empty ID leaves reward null and stringID empty.
        /// </summary>
        public RewardItem(LoadableData parent, string id)
        {
            reward = null;
            stringID = string.Empty;

            if(!string.IsNullOrEmpty(id))
            {
                stringID = id;

                string[] components = id.Split(':');
                string itemType = components[0];
                int itemCount = components.Length > 1 ? int.Parse(components[1]) : 1;
                reward = parent.CreateRewardEntry(itemType, itemCount);
            }
        }

        public RewardItem(RewardEntry reward, string stringID)
        {
            this.reward = reward;
            this.stringID = stringID;
        }
    }


    public string RewardTierID
    {
        get
        {
            return this.ID;
        }
    }

    public int Tier
    {
        get
        {
            return _Tier;
        }
    }
    private int _Tier;

    public int MaxTalent
    {
        get
        {
            return _MaxTalent;
        }
    }
    private int _MaxTalent;

    public int MinTalent
    {
        get
        {
            return _MinTalent;
        }
    }
    private int _MinTalent;

    public RewardItem[] Items
    {
        get
        {
            return _Items;
        }
    }
    private RewardItem[] _Items;

    public override void Populate(System.Collections.Generic.Dictionary<string, object> paramsDict)
    {
        ID = TFUtils.LoadString(paramsDict, "RewardTierID");

        _Tier = TFUtils.LoadInt(paramsDict, "Tier");
        // Both are loaded with a default of 0.
        _MaxTalent = TFUtils.LoadInt(paramsDict, "MaxTalent", 0);
        _MinTalent = TFUtils.LoadInt(paramsDict, "MinTalent", 0);

        string stringID;
        List<RewardItem> rewardList = new List<RewardItem>();
        // Reads RewardTable_1, RewardTable_2 and onward until the first missing key, so a gap ends
        // the list. A null entry is skipped without stopping.
        for (int i = 1; TFUtils.TryLoadString(paramsDict, "RewardTable_" + i, out stringID); ++i)
        {
            var currencyRow = CreateRewardEntry(stringID, null, null, -1, false);
            if (currencyRow != null)
            {
                rewardList.Add(new RewardItem(currencyRow, stringID));
            }
        }

        _Items = rewardList.ToArray();
    }

    /// <summary>
    /// The first colon part names the currency and the second is the amount, so C:50 gives 50. With
    /// no amount, or an empty string, amount is 0.
    /// </summary>
    private void GetCurrencyData(string s, out CurrencyData currency, out int amount)
    {
        
        if (!string.IsNullOrEmpty(s))
        {
            var data = s.Split(':');
            if (data.Length > 0)
            {
                currency = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(data[0], true);
                if (data.Length > 1)
                    amount = System.Int32.Parse(data[1]);
                else
                    amount = 0;
            }
            else
            {
                currency = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(s, true);
                amount = 0;
            }
        }
        else {
            currency = null;
            amount = 0;
        }
    }
}
