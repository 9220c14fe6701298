/*
 * Holds one grab bag's settings read from a row of key/value data, and reports whether the bag can
 * be offered now. Populate or PopulateOld fills the fields. Both parse the start and end times,
 * split the cost into currency and amount, prefix texture names with a UI folder, collect pool
 * IDs, and derive PullCountMin and PullCountMax from the three pull counts. Only the start and end
 * times can be changed after loading. IsActive combines the time window with a lookup of ID in the
 * grab bag manager's purchasable bags, so one of the populate methods must have set ID first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MisaFen;
using UnityEngine;

/// <summary>
/// Grab bag data. Must update this if the design doc's GrabBags sheet gets updated.
/// </summary>
public class GrabBagData : LoadableData
{
    #region FIELDS

    private string _DisplayName;
    private string _Description;
    private string _DescriptionStore;

    /// <summary>
    /// Null means the window has no bound on that side, and IsActive treats a null start or end as
    /// always met.
    /// </summary>
    private DateTime? _StartTime;
    private DateTime? _EndTime;

    /// <summary>
    /// Set from the BagCost cell, whose text is a currency ID, optionally followed by a colon and
    /// an amount.
    /// </summary>
    private CurrencyData _Currency;
    private int _Cost;
    private int _Stock;

    private string _BagTexture;
    private string _BagTextureOpen;
    private string _BagTextureStore;
    private string _BackgroundTexture;

    /// <summary>
    /// Candidate pull counts. A second or third count of zero or less is left out of PullCountMin
    /// and PullCountMax.
    /// </summary>
    private int _PullCount_1;
    private int _PullCount_2;
    private int _PullCount_3;

    private int _PullCountWeight_1;
    private int _PullCountWeight_2;
    private int _PullCountWeight_3;

    private string _EventCarouselID;

    private bool _ShowInStore;

    /// <summary>
    /// Pool IDs in the order their keys were read. Empty cells are skipped, so the list holds no
    /// blank entries.
    /// </summary>
    public List<String> BagPoolIDs;

    #endregion

    #region PROPERTIES

    public string DisplayName
    {
        get { return _DisplayName; }
    }

    public string Description
    {
        get { return _Description; }
    }

    public string DescriptionStore
    {
        get { return _DescriptionStore; }
    }

    public DateTime? StartTime
    {
        get { return _StartTime; }
        set { _StartTime = value; }
    }

    public DateTime? EndTime
    {
        get { return _EndTime; }
        set { _EndTime = value; }
    }

    public CurrencyData Curency
    {
        get { return _Currency; }
    }

    public int Cost
    {
        get { return _Cost; }
    }

    public int Stock
    {
        get { return _Stock; }
    }

    public string BagTexture
    {
        get { return _BagTexture; }
    }

    public string BagTextureOpen
    {
        get { return _BagTextureOpen; }
    }

    public string BagTextureStore
    {
        get { return _BagTextureStore; }
    }

    public string BackgroundTexture
    {
        get { return _BackgroundTexture; }
    }

    public int PullCount_1
    {
        get { return _PullCount_1; }
    }

    public int PullCount_2
    {
        get { return _PullCount_2; }
    }

    public int PullCount_3
    {
        get { return _PullCount_3; }
    }

    public int PullCountWeight_1
    {
        get { return _PullCountWeight_1; }
    }

    public int PullCountWeight_2
    {
        get { return _PullCountWeight_2; }
    }

    public int PullCountWeight_3
    {
        get { return _PullCountWeight_3; }
    }

    /// <summary>
    /// Smallest and largest positive pull counts among the three, settled at the end of populating.
    /// If every count is zero, both stay zero.
    /// </summary>
    public int PullCountMin { get; private set; }

    public int PullCountMax { get; private set; }

    public bool ShowInStore { get; private set; }
    
    public string EventCarouselID
    {
        get { return _EventCarouselID; }
    }

    public int Priority { get; private set; }

    #endregion

    /// <summary>
    /// Fills the bag by asking TFUtils for each named key, with the same rules as Populate. Here
    /// Priority defaults to 1 when the key is absent, and BagPool_1 through BagPool_8 are read in
    /// numeric order.
    /// </summary>
    public void PopulateOld(Dictionary<string, object> paramsDict)
    {
        ID = TFUtils.LoadString(paramsDict, "BagID");
        _DisplayName = TFUtils.LoadString(paramsDict, "DisplayName");
        _Description = TFUtils.TryLoadString(paramsDict, "Description");
        _DescriptionStore = TFUtils.TryLoadString(paramsDict, "DescriptionStore");
        _EventCarouselID = TFUtils.LoadString(paramsDict, "EventCarousel_ID", string.Empty);
        Priority = TFUtils.LoadInt(paramsDict, "Priority", 1);

        string startString = TFUtils.LoadString(paramsDict, "Start", string.Empty);
        if (startString != string.Empty)
        {
            _StartTime = DateTime.Parse(startString, CultureInfo.InvariantCulture);
        }

        startString = TFUtils.LoadString(paramsDict, "End", string.Empty);
        if (startString != string.Empty)
        {
            _EndTime = DateTime.Parse(startString, CultureInfo.InvariantCulture);
        }

        // Splitting on ':' turns "X:50" into currency X with cost 50, and "X" alone into cost 1.
        // int.Parse throws if the amount is not a whole number.
        startString = TFUtils.LoadString(paramsDict, "BagCost", string.Empty);
        if (startString != null)
        {
            var splitCost = startString.Split(':');
            if (splitCost.Length > 0)
            {
                _Currency = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(splitCost[0], true);
                if (splitCost.Length > 1)
                {
                    _Cost = int.Parse(splitCost[1]);
                }
                else
                {
                    _Cost = 1;
                }
            }
            else
            {
                _Currency = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(startString, true);
            }
        }

        _Stock = TFUtils.LoadInt(paramsDict, "BagStock");

        // A texture name becomes a resource path under UI/GrabBags, so bag01 becomes
        // UI/GrabBags/bag01. A blank cell leaves null, which shows that no texture is set.
        string str = TFUtils.LoadString(paramsDict, "BagTexture", string.Empty);
        _BagTexture = string.IsNullOrEmpty(str) ? null : "UI/GrabBags/" + str;

        str = TFUtils.LoadString(paramsDict, "BagTextureOpen", string.Empty);
        _BagTextureOpen = string.IsNullOrEmpty(str) ? null : "UI/GrabBags/" + str;

        str = TFUtils.LoadString(paramsDict, "BagTextureStore", string.Empty);
        _BagTextureStore = string.IsNullOrEmpty(str) ? null : "UI/GrabBags/" + str;

        str = TFUtils.LoadString(paramsDict, "BackgroundTexture", string.Empty);
        _BackgroundTexture = string.IsNullOrEmpty(str) ? null : "UI/GrabBags/" + str;


        // The first count seeds both bounds, then the second and third can widen them. For counts
        // 3, 1 and 5: min starts at 3, drops to 1, and max rises to 5.
        PullCountMin = PullCountMax = _PullCount_1 = TFUtils.LoadInt(paramsDict, "PullCount_1");
        _PullCount_2 = TFUtils.LoadInt(paramsDict, "PullCount_2");

        if (PullCount_2 > 0)
        {
            // The PullCountMin < 1 test lets a positive later count replace a zero first count.
            // For counts 0 and 4, min becomes 4, not 0.
            if (PullCount_2 < PullCountMin || PullCountMin < 1)
                PullCountMin = PullCount_2;

            if (PullCount_2 > PullCountMax)
                PullCountMax = PullCount_2;
        }

        _PullCount_3 = TFUtils.LoadInt(paramsDict, "PullCount_3");

        if (PullCount_3 > 0)
        {
            if (PullCount_3 < PullCountMin || PullCountMin < 1)
                PullCountMin = PullCount_3;

            if (PullCount_3 > PullCountMax)
                PullCountMax = PullCount_3;
        }

        _PullCountWeight_1 = TFUtils.LoadInt(paramsDict, "PullCountWeight_1");
        _PullCountWeight_2 = TFUtils.LoadInt(paramsDict, "PullCountWeight_2");
        _PullCountWeight_3 = TFUtils.LoadInt(paramsDict, "PullCountWeight_3");

        ShowInStore = TFUtils.LoadBool(paramsDict, "ShowInStore");

        BagPoolIDs = new List<string>();
        for (int i = 1; i <= 8; ++i)
        {
            string key = "BagPool_" + i;
            string bagPoolID = TFUtils.LoadString(paramsDict, key, string.Empty);
            if (!string.IsNullOrEmpty(bagPoolID))
            {
                BagPoolIDs.Add(bagPoolID);
            }
        }
    }

    /// <summary>
    /// Gives Populate a fresh pool list. No other field is reset, so a second Populate keeps
    /// earlier values for keys the new dictionary lacks.
    /// </summary>
    private void Init()
    {
        BagPoolIDs = new List<string>();
    }

    /// <summary>
    /// Walks every entry once and dispatches on its key. Unknown keys are ignored, and a null value
    /// is treated as an empty string. The min/max pass for the second and third pull counts runs
    /// after the loop, so key order in the dictionary does not change them.
    /// </summary>
    public override void Populate(Dictionary<string, object> dict)
    {
        Init();

        foreach (KeyValuePair<string, object> kvp in dict)
        {
            string entryValue = kvp.Value == null ? string.Empty : kvp.Value.ToString();
            switch (kvp.Key)
            {
                case "BagID": ID = entryValue; break;
                case "DisplayName": _DisplayName = entryValue; break;
                case "Description": _Description = entryValue; break;
                case "DescriptionStore": _DescriptionStore = entryValue; break;
                // Both spellings of the carousel key fill the same field. If both are present, the
                // one enumerated last wins.
                case "_EventCarouselID":
                case "EventCarousel_ID": _EventCarouselID = entryValue; break;
                case "Start":
                    if (!string.IsNullOrEmpty(entryValue))
                    {
                        // DateTime.Parse uses the invariant culture and throws on text it cannot
                        // read. An empty cell leaves the time null, which means no bound.
                        _StartTime = DateTime.Parse(entryValue, CultureInfo.InvariantCulture);
                    };
                    break;
                case "End":
                    if (!string.IsNullOrEmpty(entryValue))
                    {
                        _EndTime = DateTime.Parse(entryValue, CultureInfo.InvariantCulture);
                    };
                    break;
                case "BagCost":
                    {
                        // An empty cost cell leaves the currency and cost at their earlier values.
                        // Otherwise the text follows the same currency-colon-amount format as in
                        // PopulateOld.
                        if (!string.IsNullOrEmpty(entryValue))
                        {

                            var splitCost = entryValue.Split(':');
                            if (splitCost.Length > 0)
                            {
                                _Currency = GetData<CurrencyDataManager, CurrencyData>(splitCost[0], false);
                                if (splitCost.Length > 1)
                                {
                                    _Cost = int.Parse(splitCost[1]);
                                }
                                else
                                {
                                    _Cost = 1;
                                }
                            }
                            else
                            {
                                _Currency = GetData<CurrencyDataManager, CurrencyData>(entryValue, false);
                            }
                        }
                        break;
                    }
                case "BagStock": _Stock = TFUtils.GetIntValue(entryValue); break;
                case "BagTexture": _BagTexture = string.IsNullOrEmpty(entryValue) ? null : "UI/GrabBags/" + entryValue; break;
                case "BagTextureOpen": _BagTextureOpen = string.IsNullOrEmpty(entryValue) ? null : "UI/GrabBags/" + entryValue; break;
                case "BagTextureStore": _BagTextureStore = string.IsNullOrEmpty(entryValue) ? null : "UI/GrabBags/" + entryValue; break;
                case "BackgroundTexture": _BackgroundTexture = string.IsNullOrEmpty(entryValue) ? null : "UI/GrabBags/" + entryValue; break;
                // Seeds both bounds with the first count whenever this key is seen. The pass after
                // the loop then widens them with the other two counts.
                case "PullCount_1": PullCountMin = PullCountMax = _PullCount_1 = TFUtils.GetIntValue(entryValue); break;
                case "PullCount_2": _PullCount_2 = TFUtils.GetIntValue(entryValue); break;
                case "PullCount_3": _PullCount_3 = TFUtils.GetIntValue(entryValue); break;
                case "PullCountWeight_1": _PullCountWeight_1 = TFUtils.GetIntValue(entryValue); break;
                // The underscore-prefixed weight keys are accepted as aliases and write the same
                // field as their plain names.
                case "_PullCountWeight_2":
                case "PullCountWeight_2": _PullCountWeight_2 = TFUtils.GetIntValue(entryValue); break;
                case "_PullCountWeight_3":
                case "PullCountWeight_3": _PullCountWeight_3 = TFUtils.GetIntValue(entryValue); break;
                case "ShowInStore": ShowInStore = TFUtils.GetBoolValue(entryValue); break;
                // Keys BagPool_1 to BagPool_7 append in the order the dictionary yields them, not
                // by their number.
                case "BagPool_1": if (!string.IsNullOrEmpty(entryValue)) BagPoolIDs.Add(entryValue); break;
                case "BagPool_2": if (!string.IsNullOrEmpty(entryValue)) BagPoolIDs.Add(entryValue); break;
                case "BagPool_3": if (!string.IsNullOrEmpty(entryValue)) BagPoolIDs.Add(entryValue); break;
                case "BagPool_4": if (!string.IsNullOrEmpty(entryValue)) BagPoolIDs.Add(entryValue); break;
                case "BagPool_5": if (!string.IsNullOrEmpty(entryValue)) BagPoolIDs.Add(entryValue); break;
                case "BagPool_6": if (!string.IsNullOrEmpty(entryValue)) BagPoolIDs.Add(entryValue); break;
                case "BagPool_7": if (!string.IsNullOrEmpty(entryValue)) BagPoolIDs.Add(entryValue); break;

                // Priority is set only when this key appears; otherwise it keeps its current
                // value.
                case "Priority": Priority = TFUtils.GetIntValue(entryValue); break;
            }
        }

        // Same widening as in PopulateOld. For counts 2, 6 and 0: min stays 2 and max becomes 6,
        // while the zero third count is skipped.
        if (PullCount_2 > 0)
        {
            if (PullCount_2 < PullCountMin || PullCountMin < 1)
                PullCountMin = PullCount_2;

            if (PullCount_2 > PullCountMax)
                PullCountMax = PullCount_2;
        }

        if (PullCount_3 > 0)
        {
            if (PullCount_3 < PullCountMin || PullCountMin < 1)
                PullCountMin = PullCount_3;

            if (PullCount_3 > PullCountMax)
                PullCountMax = PullCount_3;
        }
    }

    /// <summary>
    /// Returns true only when TFUtils.ServerTimeUtc lies within the start/end window, bounds
    /// included, and the manager lists this ID among its purchasable bags.
    /// </summary>
    public bool IsActive()
    {
        var now = TFUtils.ServerTimeUtc;
        // Positive ticks mean now is past the bound, and a missing bound yields 0, which passes
        // both checks. For a 10:00 start, a 12:00 end and 11:00 now, the differences are +1h and
        // -1h, so the bag is inside its window.
        long startTime = StartTime == null ? 0L : (now - StartTime.Value).Ticks;
        long endTime = EndTime == null ? 0L : (now - EndTime.Value).Ticks;

        // A start difference of exactly zero, or an end difference of exactly zero, still counts
        // as active, so both edges of the window are included.
        bool activeInTime = startTime >= 0L && endTime <= 0L;

        GrabBag grabBag = null;

        // TryGetValue leaves grabBag null when ID is absent, which makes the result false even
        // inside the time window.
        GrabBagManager.Instance.purchaseableGrabBags.TryGetValue(ID, out grabBag);

        return activeInTime && grabBag != null;
    }
}
