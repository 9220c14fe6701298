/*
 * Holds one skin record: its ID, group, display order, visual ID, a purchase price, and the reward
 * given for a duplicate. Populate fills these fields from a dictionary. The visual itself is not
 * stored; it is looked up through SkinVisualDataManager each time SkinVisual is read.
 */
using UnityEngine;
using System.Collections.Generic;
using MisaFen;

public class SkinData : LoadableData
{
    public SkinData()
    {
    }

    public string   SSGroupID { get; private set; }
    public int      DisplayOrder { get; private set; }

    public CurrencyData Currency { get; private set; }
    public int Cost { get; private set; }

    public CurrencyData DuplicateRewardCurrency { get; private set; }
    public int DuplicateRewardValue { get; private set; }

    public string SkinVisualID { get; private set; }
    public SkinVisualData SkinVisual
    {
        get
        {
            // This lookup runs on every access, so the result reflects whatever
            // SkinVisualDataManager holds at call time.
            return SkinVisualDataManager.Instance.GetData(SkinVisualID, false); 
        }
    }

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "SkinID", string.Empty);
        SSGroupID = TFUtils.LoadString(dict, "SSGroupID", string.Empty);
        DisplayOrder = TFUtils.LoadInt(dict, "DisplayOrder", 0);
        SkinVisualID = TFUtils.LoadString(dict, "SkinVisualsID", string.Empty);

        //cost
        string tmpVal = null;
        // Cost is read as "currencyID:amount". For example, "X:50" takes Currency from "X" and
        // sets Cost to 50, while "X" alone sets Cost to 1. When the field is missing or empty,
        // both properties keep their previous values, which are null and 0 on a new object.
        tmpVal = TFUtils.LoadString(dict, "Cost", string.Empty);
        if (!string.IsNullOrEmpty(tmpVal))
        {
            string[] tmpArray = tmpVal.Split(':');
            if (tmpArray.Length > 0)
            {
                Currency = this.GetData<CurrencyDataManager, CurrencyData>(tmpArray[0], false);
                if (tmpArray.Length > 1)// not required, defaults to 1.
                {
                    // int.Parse throws on a non-numeric amount such as "X:abc", so a malformed
                    // entry stops Populate at this point.
                    Cost = int.Parse(tmpArray[1]);
                }
                else
                {
                    Cost = 1;
                }
            }
            else // for backwards compatibility with the data; that didn't have costs.
            {
                Currency = this.GetData<CurrencyDataManager, CurrencyData>(tmpVal, false);
            }
        }

        //duplicate conversion
        tmpVal = null;
        // This field uses the same format and defaults as Cost: "X:5" takes
        // DuplicateRewardCurrency from "X" and sets DuplicateRewardValue to 5.
        tmpVal = TFUtils.LoadString(dict, "DuplicateConversionCurrency", string.Empty);
        if (!string.IsNullOrEmpty(tmpVal))
        {
            string[] tmpArray = tmpVal.Split(':');
            if (tmpArray.Length > 0)
            {
                DuplicateRewardCurrency = this.GetData<CurrencyDataManager, CurrencyData>(tmpArray[0], false);
                if (tmpArray.Length > 1)// not required, defaults to 1.
                {
                    DuplicateRewardValue = int.Parse(tmpArray[1]);
                }
                else
                {
                    DuplicateRewardValue = 1;
                }
            }
            else // for backwards compatibility with the data; that didn't have costs.
            {
                DuplicateRewardCurrency = this.GetData<CurrencyDataManager, CurrencyData>(tmpVal, false);
            }
        }
    }
}
