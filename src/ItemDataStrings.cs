/*
 * Parses an item's cost string into a currency ID and an amount, accepting "id:amount", a bare
 * amount or a bare currency ID. All parsing happens in the Data setter, which the constructor runs
 * once, and IsValid then reports whether the parse produced a usable currency ID.
 */
using UnityEngine;

public class ItemDataStrings
{   
    public const string DEFAULT_CURRENCY = "SoftCurrency";
    public const string INVALID_CURRENCY = "Invalid";

    /// <summary>
    /// The parent must be assigned before Data, because the setter resolves the parsed currency ID
    /// through it.
    /// </summary>
    public ItemDataStrings(LoadableData parent, string _item_data_string)
    {
        this.parent = parent;
        this.Data = _item_data_string;

        DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(CurrencyID); 
    }

    public string Data
    {
        get { return _Data; }
        set 
        { 
            _Data = value;
           
            string workingStr = _Data.Trim();
            // Only the first two ':' pieces are read: "Gems:5" gives ID "Gems" and amount 5, while
            // "5" gives DEFAULT_CURRENCY and amount 5.
            string[] dataParams = workingStr.Split(':');

            int amount = 0;
            if(dataParams.Length >= 2)
            {                
                if (int.TryParse(dataParams[1], out amount))
                {
                    this.CurrencyAmount = amount;
                    this.CurrencyID = dataParams[0].Trim();
                    parent.GetData<CurrencyDataManager, CurrencyData>(CurrencyID, false);
                }
                else
                {
                    // With a non-numeric amount such as "Gems:x", the ID must exist in
                    // CurrencyDataManager. If it does, the amount becomes 1. If not, the ID
                    // becomes INVALID_CURRENCY and the amount is left unchanged, which is 0 on the
                    // first parse.
                    this.CurrencyID = dataParams[0].Trim();
                    CurrencyData cd = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(CurrencyID);
                    if (cd != null)
                    {
                        this.CurrencyAmount = 1;
                    }
                    else
                    {
                        this.CurrencyID = INVALID_CURRENCY;
                    }
                }
            }
            else
            {
                this.CurrencyID = DEFAULT_CURRENCY;
                if (int.TryParse(dataParams[0], out amount))
                {
                    this.CurrencyAmount = amount;
                }
                else if(!string.IsNullOrEmpty(dataParams[0]))
                {
                    CurrencyID = dataParams[0];
                    CurrencyAmount = 1;
                    parent.GetData<CurrencyDataManager, CurrencyData>(CurrencyID, false);
                }
                else
                {
                    CurrencyID = INVALID_CURRENCY;
                    CurrencyAmount = 0;
                }
            }
                     
        }
    }

    /// <summary>
    /// The currency id for this data
    /// </summary>
    public string CurrencyID { get; private set; }

    /// <summary>
    /// The number of CurrencyID the string holds
    /// </summary>
    public int CurrencyAmount { get; private set; }

    /// <summary>
    /// Only the ID is checked, so a valid currency with an amount of 0 still passes.
    /// </summary>
    public bool IsValid()
    {
        return !string.IsNullOrEmpty(CurrencyID) && CurrencyID != INVALID_CURRENCY;
    }

    LoadableData parent;

    private string _Data;

    public static char[] arg_separator = new char[] { ',' };
    public static char[] param_separator = new char[] { ':' };
}
