/*
 * Loads the required-wrestler list from a blueprint JSON file and tells whether a given wrestler
 * is in it. Each entry takes its ID from "WrestlerIDPrefix" and its bundle type from "BundleType".
 * A wrestler counts as required when its SSGroup ID equals the ID of an entry whose bundle type is
 * Character.
 */
using System.Collections.Generic;
using System.IO;

public class RequiredWrestlerData : LoadableData
{
    public AssetBundleAssetType AssetBundleType;

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = MisaFen.TFUtils.LoadString(dict, "WrestlerIDPrefix", string.Empty);
        string bundleTypeString = MisaFen.TFUtils.LoadString(dict, "BundleType", "None");
        // Enum.Parse throws for text that names no AssetBundleAssetType member. A missing key
        // yields "None", which is parsed the same way.
        AssetBundleType = (AssetBundleAssetType)System.Enum.Parse(typeof(AssetBundleAssetType), bundleTypeString);
    }

}

public class RequiredWrestlerDataManager : DataManager<RequiredWrestlerDataManager, RequiredWrestlerData>
{
    public RequiredWrestlerDataManager()
    {
        AddDependency(WrestlerDataManager.Instance);
    }

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_RequiredWrestlers.json");
    }

    public bool IsRequiredWrestler(WrestlerData wrestlerData)
    {
        if (wrestlerData != null && wrestlerData.SSGroup.ID != null)
        {
            string ssid = wrestlerData.SSGroup.ID;
            List<RequiredWrestlerData> rwdList = GetDatabase();
            // Both conditions must hold. An entry with ID "abc" and type Character matches a
            // wrestler whose SSGroup ID is "abc". A null wrestler or a null SSGroup ID returns
            // false.
            return (rwdList.Find(rwd => rwd.AssetBundleType == AssetBundleAssetType.Character && rwd.ID == ssid) != null);
        }

        return false;
    }

}
