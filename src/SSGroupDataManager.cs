/*
 * Loads SSGroupData records from Blueprints/db_SSGroup.json through the DataManager base class. In
 * dev-skin mode, it registers the skin and skin-visual managers as dependencies.
 */
using MisaFen;
using System.IO;
using UnityEngine;

/// <summary>
/// Loads the super star groups.
/// </summary>
public class SSGroupDataManager : DataManager<SSGroupDataManager, SSGroupData>
{
    public SSGroupDataManager()
    {
        // SSGroupData.Populate reads from both managers when this flag is on.
        if (UIManager.Instance.DevSkin_Active)
        {
            AddDependency(DataManager<SkinDataManager, SkinData>.Instance);
            AddDependency(DataManager<SkinVisualDataManager, SkinVisualData>.Instance);
        }
    }


    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_SSGroup.json");
    }

	public void UnloadAllCharacterAssetBundles() {
        if (LORNETIAResourceManager.Instance.IsUsingAssetBundles())
        {
            foreach (SSGroupData wrestlerData in this.DatabaseArray)
            {
            }
        }
}
}
