/*
 * Holds one map theme. Populate reads the theme ID, folder, prefab and texture names, path and
 * click-effect colors, and building prefabs from a dictionary, and turns each name into a resource
 * path under Map/<FolderName>/. Colors stay as strings until GetPathColor, GetVFXColor or
 * GetTourTileColor parse them. The OD region loads the theme's texture bundle and then its map
 * bundle, either as a coroutine or by stepping that coroutine on the calling thread, and can later
 * unload the map bundle. A shared loading flag makes each load step and each unload wait while
 * another load of the same theme is running.
 */
using MisaFen;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapThemeData : LoadableData
{
    /// <summary>
    /// Index 0 holds the main path color and indices 1 to 5 hold SubPathColor1 to SubPathColor5,
    /// with empty strings for missing entries, so (int)pathType indexes it directly. SubPathColors
    /// returns this same list object, so callers that change it change the theme.
    /// </summary>
    private List<string> _PathColors = new List<string>();
    /// <summary>
    /// These follow the same six-slot layout as _PathColors and hold the first and second
    /// click-effect color of each path.
    /// </summary>
    private List<string> _VFXColors1 = new List<string>();
    private List<string> _VFXColors2 = new List<string>();
    /// <summary>
    /// These hold only the building prefab paths that were set, at most three each, so a list
    /// position need not match the key number.
    /// </summary>
    private List<string> _BuildingPrefab8x8 = new List<string>();
    private List<string> _BuildingPrefab8x4 = new List<string>();

    private string _FolderName;
    private string _CylinderPrefab;
    private string _BossNodePrefab;    
    private string _SkyPrefab;
    private string _TourTileColor;
    private string _MeshTexCylinder;
    private string _MeshTexSky;
    private string _MeshTexSkyMoon;
    private string _MeshTexSkyline;
    private string _MeshTexStreet;
    private string _MeshTexTraffic;

    public MapThemeData()
    {

    }

    public string FolderName
    {
        get { return _FolderName; }
    }

    public string CylinderPrefab
    {
        get { return _CylinderPrefab; }
    }

    public string BossNodePrefab
    {
        get { return _BossNodePrefab; }
    }

    public string SkyPrefab
    {
        get { return _SkyPrefab; }
    }
    
    public string MeshTexCylinder
    {
        get { return _MeshTexCylinder; }
    }
    
    public string MeshTexSky
    {
        get { return _MeshTexSky; }
    }
    
    public string MeshTexSkyMoon
    {
        get { return _MeshTexSkyMoon; }
    }
    
    public string MeshTexSkyline
    {
        get { return _MeshTexSkyline; }
    }
    
    public string MeshTexStreet
    {
        get { return _MeshTexStreet; }
    }
    
    public string MeshTexTraffic
    {
        get { return _MeshTexTraffic; }
    }
       
    public List<string>  BuildingPrefab8x8
    {
        get { return _BuildingPrefab8x8; }
    }
    
    public List<string>  BuildingPrefab8x4
    {
        get { return _BuildingPrefab8x4; }
    }

    public string TourTileColor
    {
        get { return _TourTileColor; }
    }

    public List<string> SubPathColors
    {
        get { return _PathColors; }
    }

    public List<string> VFXColors1
    {
        get { return _VFXColors1; }
    }

    public List<string> VFXColors2
    {
        get { return _VFXColors2; }
    }
    
    public override void Populate(Dictionary<string, object> dict)
    {
        // Each lookup passes string.Empty as its default. With FolderName Forest and
        // CylinderPrefab Cyl, the path is Map/Forest/Cyl. An empty prefab name still gives
        // Map/Forest/.
        ID = TFUtils.LoadString(dict, "ThemeID", string.Empty);
        _FolderName = TFUtils.LoadString(dict, "FolderName", string.Empty);
        _CylinderPrefab = "Map/" + _FolderName + "/" + TFUtils.LoadString(dict, "CylinderPrefab", string.Empty);     
        _SkyPrefab = "Map/" + _FolderName + "/" + TFUtils.LoadString(dict, "SkyPrefab", string.Empty);
        _BossNodePrefab = "Map/" + _FolderName + "/" + TFUtils.LoadString(dict, "BossNodePrefab", string.Empty);

        // Slot 0 of each color list is the main path. It is added even when empty so that the
        // sub-path slots land at indices 1 to 5.
        string color = TFUtils.LoadString(dict, "MainPathColor", string.Empty);
        _PathColors.Add(color);

        color = TFUtils.LoadString(dict, "TourTileColor", string.Empty);
        _TourTileColor = color;

        string vfxColor1 = TFUtils.LoadString(dict, "MainPathClickVFXColor1", string.Empty);
        string vfxColor2 = TFUtils.LoadString(dict, "MainPathClickVFXColor2", string.Empty);
        _VFXColors1.Add(vfxColor1);
        _VFXColors2.Add(vfxColor2);

        // Adds one slot per sub-path to each of the three lists, left empty unless its key has a
        // value. The i + 1 index only reaches the slot just added when each list held just its
        // main-path entry before the loop; afterwards each list has six entries.
        for (int i = 0; i < 5; i++)
        {
            color = TFUtils.LoadString(dict, "SubPathColor" + (i + 1).ToString(), string.Empty);
            _PathColors.Add(string.Empty);
            if (color != string.Empty) _PathColors[i + 1] = color;

            vfxColor1 = TFUtils.LoadString(dict, "SubPath" + (i + 1).ToString() + "ClickVFXColor1", string.Empty);
            _VFXColors1.Add(string.Empty);
            if (vfxColor1 != string.Empty) _VFXColors1[i + 1] = vfxColor1;
            vfxColor2 = TFUtils.LoadString(dict, "SubPath" + (i + 1).ToString() + "ClickVFXColor2", string.Empty);
            _VFXColors2.Add(string.Empty);
            if (vfxColor2 != string.Empty) _VFXColors2[i + 1] = vfxColor2;
        }

        // Texture paths sit one folder deeper, for example Map/Forest/Textures/<name>.
        _MeshTexCylinder = "Map/" + _FolderName + "/Textures/" + TFUtils.LoadString(dict, "MeshTexCylinder", string.Empty);
        _MeshTexSky = "Map/" + _FolderName + "/Textures/" + TFUtils.LoadString(dict, "MeshTexSky", string.Empty);
        _MeshTexSkyMoon = "Map/" + _FolderName + "/Textures/" + TFUtils.LoadString(dict, "MeshTexSkyMoon", string.Empty);
        _MeshTexSkyline = "Map/" + _FolderName + "/Textures/" + TFUtils.LoadString(dict, "MeshTexSkyline", string.Empty);
        _MeshTexStreet = "Map/" + _FolderName + "/Textures/" + TFUtils.LoadString(dict, "MeshTexStreet", string.Empty);
        _MeshTexTraffic = "Map/" + _FolderName + "/Textures/" + TFUtils.LoadString(dict, "MeshTexTraffic", string.Empty);

        // Reads keys Bld_8x8_1 to 3 and Bld_8x4_1 to 3 and skips empty ones. If only Bld_8x8_2 is
        // set, the 8x8 list holds its single path at index 0.
        for (int i = 0; i < 3; ++i)
        {
            string path = TFUtils.LoadString(dict, "Bld_8x8_" + (i + 1).ToString(), string.Empty);
            if (path != string.Empty)
                _BuildingPrefab8x8.Add("Map/" + _FolderName + "/" + path);
            path = TFUtils.LoadString(dict, "Bld_8x4_" + (i + 1).ToString(), string.Empty);
            if (path != string.Empty)
                _BuildingPrefab8x4.Add("Map/" + _FolderName + "/" + path);
        }

        // Runs only when asset bundles are in use. It hands the theme's map bundle name to
        // CheckODB as an on-demand bundle for this manager and data type.
        if (LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles())
        {
            string assetBundleName = GetMapAssetBundleName();
            CheckODB<MapThemeDataManager, MapThemeData>(AssetBundleType.OnDemandBundle, assetBundleName);
        }
    }

    #region OD

    /// <summary>
    /// Both are filled by the load coroutine, either from the bundle manager's cache or from a
    /// fresh load. UnloadMapAssetBundle clears mapAssetBundle, but nothing in this class clears
    /// mapTexAssetBundle.
    /// </summary>
    public AssetBundle mapAssetBundle {get;set;}
    public AssetBundle mapTexAssetBundle {get;set;}

    /// <summary>
    /// The name depends on FolderName and on KFFLODManager.IsLowEndDevice(), so it can differ by
    /// device class.
    /// </summary>
    public string GetMapAssetBundleName()
    {
        return WPAssetBundleDownloader.GetBundleNameByPackageType(
            ODBPackageType.MAP, FolderName, KFFLODManager.IsLowEndDevice());
    }

    /// <summary>
    /// Runs the load coroutine synchronously by stepping it to the end on the calling thread. While
    /// another load of this theme holds the loading flag, nothing can clear it during the stepping,
    /// so this returns the bundle as it is (null until that load ends) instead of waiting.
    /// </summary>
    public AssetBundle LoadMapAssetBundle()
    {
        if (mapAssetBundle == null && !loading)
        {
            IEnumerator coroutineLoad = LoadMapAssetBundleCoroutine();
            // MoveNext only advances this enumerator and does not wait on a yielded Coroutine. The
            // inner while (loading) waits pass at once, because the flag was clear at the check.
            while (coroutineLoad.MoveNext()) { }
        }

        return mapAssetBundle;
    }

    /// <summary>
    /// The load runs on the resource manager singleton. The callback receives the map bundle, which
    /// is null if it could not be obtained, together with param unchanged.
    /// </summary>
    public Coroutine LoadMapAssetBundleAsync(Action<AssetBundle, object> callback = null, object param = null)
    {
        return LORNETIASingleton<LORNETIAResourceManager>.Instance.StartCoroutine(
            LoadMapAssetBundleCoroutine(callback, param));
    }

    /// <summary>
    /// The flag is set while either bundle load of this theme is in progress. Load steps and
    /// UnloadMapAssetBundleCo yield a frame at a time until it clears, so only one load per theme
    /// runs at once.
    /// </summary>
    private bool loading;

    IEnumerator LoadMapAssetBundleCoroutine(Action<AssetBundle, object> callback = null, object param = null)
    {
        string assetBundleName = string.Empty;
        assetBundleName = GetMapAssetBundleName();        
        // With ODB loading on, both bundles are requested as on-demand bundles; otherwise they are
        // requested as persistent bundles.
        bool useODB = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadSSFromODB() == true;
        AssetBundleType bundleType = useODB == true ? AssetBundleType.OnDemandBundle : AssetBundleType.PersistentBundle;
        // The texture bundle's name is derived from the map bundle's name, and the texture bundle
        // is handled first.
        string texBundleName = WPAssetBundleDownloader.GetHiLoVariantAssetBundleName(assetBundleName);
        if (mapTexAssetBundle == null)
        {
            // A bundle the bundle manager already holds is reused without taking the loading flag.
            AssetBundle ab = LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetAssetBundleByName(texBundleName);
            if (ab != null)
                mapTexAssetBundle = ab; 
            else           
            {
                // Waits for any other load of this theme to finish, then claims the flag before
                // starting its own.
                while (loading) { yield return null; }
                loading = true;
                LoadAssetBundleCallbackParam param1 = new LoadAssetBundleCallbackParam();
                // The loader reports through LoadAssetBundleCallback, which stores the bundle in
                // param1. The value is read after the yield and stays null if nothing was
                // delivered.
                yield return LORNETIASingleton<LORNETIAResourceManager>.Instance.StartCoroutine(
                    LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadAssetBundleCoroutine(
                        false, texBundleName, LoadAssetBundleCallback, param1, true, false, bundleType));
                // When LoadMapAssetBundle steps this coroutine, this line runs right after
                // StartCoroutine returns. It therefore sees a bundle only if the inner load
                // delivered one before its first yield.
                mapTexAssetBundle = param1.assetBundle;
                loading = false;
            }
        }
        // Like the texture step, waits for any load in progress before loading the map bundle.
        if (mapAssetBundle == null)
        {
            AssetBundle ab = LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetAssetBundleByName(assetBundleName);
            if (ab != null)
                mapAssetBundle = ab; 
            else           
            {
                while (loading) { yield return null; }
                loading = true;
                LoadAssetBundleCallbackParam param1 = new LoadAssetBundleCallbackParam();
                yield return LORNETIASingleton<LORNETIAResourceManager>.Instance.StartCoroutine(
                    LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadAssetBundleCoroutine(
                        false, assetBundleName, LoadAssetBundleCallback, param1, true, false, bundleType));
                mapAssetBundle = param1.assetBundle;
                loading = false;
            }
        }
        // Only a missing map bundle is reported here, together with the theme ID and bundle name.
        // The callback still runs and receives null.
        if (LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadSSFromODB() == true && mapAssetBundle == null)
        {
            LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.ODBLoadFailedCallback(ODBPackageType.MAP, ID, assetBundleName);
        }

        if (callback != null)
            callback(mapAssetBundle, param);
    }

    /// <summary>
    /// A mutable holder that lets the load callback pass its result back to the coroutine that
    /// created it.
    /// </summary>
    private class LoadAssetBundleCallbackParam
    {
        public AssetBundle assetBundle;
    }

    private void LoadAssetBundleCallback(AssetBundle assetBundle, object param)
    {
        // Any param that is not this holder type is ignored.
        LoadAssetBundleCallbackParam bundleParam = (param as LoadAssetBundleCallbackParam);
        if (bundleParam != null)
        {
            bundleParam.assetBundle = assetBundle;
        } 
    }

    /// <summary>
    /// The unload happens in a coroutine, so mapAssetBundle stays set until that coroutine gets
    /// past any load in progress.
    /// </summary>
    public void UnloadMapAssetBundle()
    {
        LORNETIASingleton<LORNETIAResourceManager>.Instance.StartCoroutine(UnloadMapAssetBundleCo());
    }

    IEnumerator UnloadMapAssetBundleCo()
    {
        // Waiting here stops an in-progress load from setting mapAssetBundle again after it has
        // been cleared.
        while (loading) { yield return null; }
        if (mapAssetBundle != null)
        {
            LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.UnloadAssetBundle(mapAssetBundle, false, false);
            mapAssetBundle = null;
        }
    }

    #endregion

    public Color GetTourTileColor()
    {
        // A null or empty color falls back to black.
        if (string.IsNullOrEmpty(_TourTileColor)) 
            return Color.black;

        return GetColorFromString(_TourTileColor);
    }

    public Color GetPathColor(MapPathType pathType)
    {
        // An empty slot gives black without being parsed.
        if (_PathColors[(int)pathType] == string.Empty) return Color.black;

        return GetColorFromString(_PathColors[(int)pathType]);
    }

    public Color GetVFXColor(MapPathType pathType, int _index)
    {
        // An _index of 0 picks the first click-effect color and 1 picks the second. Any other
        // index, like an empty slot, gives black.
        switch (_index)
        {
            case 0:
                if (_VFXColors1[(int)pathType] == string.Empty) return Color.black;
                return GetColorFromString(_VFXColors1[(int)pathType]);
            case 1:
                if (_VFXColors2[(int)pathType] == string.Empty) return Color.black;
                return GetColorFromString(_VFXColors2[(int)pathType]);
            default:
                break;
        }

        return Color.black;
    }

    /// <summary>
    /// Accepts text such as [255,128,0] or 255,128,0,64. Brackets are removed, fields are split on
    /// commas and each is divided by 255, so [255,128,0] gives (1, 0.502, 0) with alpha 1. A fourth
    /// field sets alpha, and any fields after it are ignored.
    /// </summary>
    private Color GetColorFromString(string color)
    {
        string tempColor = color.Replace("[", string.Empty);
        tempColor = tempColor.Replace("]", string.Empty);

        string[] components = tempColor.Split(',');

        float r, g, b;
        if (components.Length > 3)
        {
            r = float.Parse(components[0])/255.0f;
            g = float.Parse(components[1])/255.0f;
            b = float.Parse(components[2])/255.0f;
            float a = float.Parse(components[3])/255.0f;
            return new Color(r, g, b, a);
        }
        
        r = float.Parse(components[0])/255.0f;
        g = float.Parse(components[1])/255.0f;
        b = float.Parse(components[2])/255.0f;

        return new Color(r, g, b);
    }
}
