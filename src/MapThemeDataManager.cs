/*
 * Loads map themes from Blueprints/db_MapBGThemes.json through the DataManager base. When ODB
 * loading is on, it can ask every loaded theme to unload its map bundle.
 */
using System.IO;
using MisaFen;

public class MapThemeDataManager : DataManager<MapThemeDataManager, MapThemeData>
{
    protected override string BuildFilePath()
    { 
        return Path.Combine("Blueprints", "db_MapBGThemes.json");
    }

    public void UnloadAllMapAssetBundles()
    {
        if (LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadSSFromODB())
        {
            foreach (MapThemeData themeData in this.DatabaseArray)
            {
                themeData.UnloadMapAssetBundle();
            }
        }
    } 
}
