/*
 * Loads skin records from db_Skins.json under Blueprints and answers lookups over them: by visual,
 * by group, and from a group to its boost group ID. It also supplies a comparison for sorting
 * visuals by their skin's display order.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class SkinDataManager : DataManager<SkinDataManager, SkinData>
{
	public SkinDataManager()
	{
	}

	protected override string BuildFilePath()
	{
        return Path.Combine("Blueprints", "db_Skins.json");
	}
    
    public SkinData Find(SkinVisualData skinVisual)
    {
        // Matches SkinVisualID against the visual's ID; if several skins share one visual, the
        // first match wins.
        return DatabaseArray.Find(m => m.SkinVisualID == skinVisual.ID);
    }

    public List<SkinData> FindAll(string ssGroupID)
    {
        List<SkinData> results = new List<SkinData>();
        foreach (SkinData data in DatabaseArray)
        {
            if (data.SSGroupID == ssGroupID)
            { 
                results.Add(data);
            }
        }
        return results;
    }

    public string GetSkinBoostGroupID(string ssGroupID)
    {
        // Any skin in the group is enough, because it only confirms the group is used before the
        // group record is fetched. The method returns null when no skin or no group record
        // matches.
        SkinData skinData = DatabaseArray.Find(m => m.SSGroupID == ssGroupID);
        if (skinData == null)
        {
            return null;
        }

        SSGroupData ssGroupData = SSGroupDataManager.Instance.GetData(skinData.SSGroupID, true);
        if (ssGroupData == null)
        {
            return null;
        }

        return ssGroupData.SkinBoostGroupID;
    }

    public static int SortByDisplayOrder(SkinVisualData skinVis1, SkinVisualData skinVis2)
    {
        // A visual without skin data ranks as -1, so it sorts ahead of any DisplayOrder of 0 or
        // more. For example, a missing skin against order 3 gives -1.CompareTo(3), which is
        // negative.
        int order1 = -1;
        int order2 = -1;

        if (skinVis1.GetSkinData() != null)
            order1 = skinVis1.GetSkinData().DisplayOrder;

        if (skinVis2.GetSkinData() != null)
            order2 = skinVis2.GetSkinData().DisplayOrder;

        return order1.CompareTo(order2);
    }
}
