/*
 * Loads skin visual records from db_SkinVisual.json under Blueprints and can unload the asset
 * bundles of one package type for every loaded visual.
 */
using UnityEngine;
using System.IO;

public class SkinVisualDataManager : DataManager<SkinVisualDataManager, SkinVisualData>
{
	public SkinVisualDataManager()
	{
	}

	protected override string BuildFilePath()
	{
        return Path.Combine("Blueprints", "db_SkinVisual.json");
	}

    public void UnloadAllSkinVisualAssetBundles(ODBPackageType type)
    {
        foreach (var data in DatabaseArray)
        {
            data.UnloadODBAssetBundle(type);
        }
    }
}
