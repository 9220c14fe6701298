/*
 * Loads grab bag records from Blueprints/db_GrabBags.json through the DataManager base and finds a
 * record by the ID of its currency.
 */
using System.IO;

using UnityEngine;

public class GrabBagDataManager : DataManager<GrabBagDataManager, GrabBagData>
{
    public static bool UseGrabBags = true;
    
    public GrabBagDataManager()
    { }

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_GrabBags.json");
    }

    /// <summary>
    /// Returns the first record whose currency ID matches and skips records without a currency;
    /// returns null when none match.
    /// </summary>
    public GrabBagData GetGrabBagDataByCurrency(string _currency_id)
    {
        foreach (var bag in DatabaseArray)
        {
            if (bag.Curency == null) continue;
            if (bag.Curency.ID == _currency_id) return bag;
        }
        return null;
    }
}
