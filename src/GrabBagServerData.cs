/*
 * Turns server response dictionaries for grab bags into typed objects: one for the result of
 * opening a bag, one for a bag offered for purchase. Each constructor reads its fields by key and
 * falls back to an empty string, zero, false or null when a key is absent. A value that is present
 * but that Convert cannot turn into the field's type makes the constructor throw.
 */
using MisaFen;
using System;
using System.Collections.Generic;
using System.Globalization;

public class GrabBagOpenData
{
    public string bagID;
    public int remainingStock;
    public bool isToken;
    public string itemID;
    public int amount;
    public PosterUsageType posterUsage;
    public int balance;
    public string convertedToItemID;
    public int convertedToAmount;

    /// <summary>
    /// Each key is looked up on its own, so a partial dictionary still builds; for example, a
    /// dictionary holding only bag_id yields that id with amount 0 and isToken false.
    /// </summary>
    public GrabBagOpenData(Dictionary<string, object> data)
    {
        object obj;

        bagID = data.TryGetValue("bag_id", out obj) ? Convert.ToString(obj) : string.Empty;
        remainingStock = data.TryGetValue("remaining_stock", out obj) ? Convert.ToInt32(obj) : 0;
        // The && short-circuits, so Convert.ToBoolean runs only when the key exists.
        isToken = data.TryGetValue("is_token", out obj) && Convert.ToBoolean(obj);
        itemID = data.TryGetValue("item_id", out obj) ? Convert.ToString(obj) : string.Empty;
        amount = data.TryGetValue("amount", out obj) ? Convert.ToInt32(obj) : 0;
        convertedToItemID = data.TryGetValue("converted_to", out obj) ? Convert.ToString(obj) : string.Empty;
        convertedToAmount = data.TryGetValue("converted_to_amount", out obj) ? Convert.ToInt32(obj) : 0;

        var posterUsageID = data.TryGetValue("poster_usage", out obj) ? Convert.ToInt32(obj) : 0;
        // Only an id of 0 is mapped; any other id, such as 2, leaves posterUsage at the enum's
        // default value.
        switch (posterUsageID)
        {
            case 0:
                posterUsage = PosterUsageType.New;
                break;
        }

        balance = data.TryGetValue("balance", out obj) ? Convert.ToInt32(obj) : 0;
    }
}

public class GrabBagPurchasableData
{
    public string bagID;
    public int remainingStock;
    public bool isToken;
    /// <summary>
    /// These stay null unless the data holds a non-empty start or end string.
    /// </summary>
    public DateTime? StartDate;
    public DateTime? EndDate;

    public GrabBagPurchasableData(Dictionary<string, object> data)
    {
        object obj;
        bagID = data.TryGetValue("bag_id", out obj) ? Convert.ToString(obj) : string.Empty;
        remainingStock = data.TryGetValue("remaining_stock", out obj) ? Convert.ToInt32(obj) : 0;
        isToken = data.TryGetValue("is_token", out obj) && Convert.ToBoolean(obj);

        string value = TFUtils.LoadString(data, "start", string.Empty);
        // A missing or empty date leaves the field null. DateTime.Parse reads the invariant culture
        // and throws FormatException on unreadable text, which aborts the whole constructor.
        if (!string.IsNullOrEmpty(value))
            StartDate = DateTime.Parse(value, CultureInfo.InvariantCulture);

        value = TFUtils.LoadString(data, "end", string.Empty);
        if (!string.IsNullOrEmpty(value))
            EndDate = DateTime.Parse(value, CultureInfo.InvariantCulture);
    }
}
