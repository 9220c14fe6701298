using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

/// <summary>
/// The look of one skin of a superstar group: its prefabs, intro animator and effects, portraits
/// and icon, and the on-demand bundles (character, skin texture variant, strike and roster
/// packages) that hold them, cached per package type once loaded.
/// </summary>
public class SkinVisualData : LoadableData
{
    public string SSGroupID { get; private set; }
    public string SkinName { get; private set; }
    public string SkinIcon { get; private set; }
    public int Rarity { get; private set; }
    public string Prefab { get; private set; }
    public string EntrancePrefab { get; private set; }
    public string IntroWrestlerAnimator { get; private set; }
    public string IntroFX { get; private set; }
    public string IntroProp { get; private set; }
    public string PortraitTexture { get; private set; }
    public string PortraitTextureBig { get; private set; }

    /// <summary>
    /// Loaded on-demand bundles of this skin by package type.
    /// </summary>
    public Dictionary<ODBPackageType, AssetBundle> CachedODB = new Dictionary<ODBPackageType, AssetBundle>();

    private HashSet<ODBPackageType> mLoading = new HashSet<ODBPackageType>();

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "SkinVisualID", string.Empty);
        SSGroupID = TFUtils.LoadString(dict, "SSGroupID", string.Empty);
        SkinName = TFUtils.LoadString(dict, "SkinName", string.Empty);
        SkinIcon = TFUtils.LoadString(dict, "SkinIcon", string.Empty);
        Rarity = TFUtils.LoadInt(dict, "Rarity", 0);
        Prefab = TFUtils.LoadString(dict, "Prefab", string.Empty);
        EntrancePrefab = TFUtils.LoadString(dict, "EntrancePrefab", string.Empty);
        IntroWrestlerAnimator = TFUtils.LoadString(dict, "IntroWrestlerAnimator", string.Empty);
        IntroFX = TFUtils.LoadString(dict, "IntroFX", string.Empty);
        IntroProp = TFUtils.LoadString(dict, "IntroProp", string.Empty);
        PortraitTexture = TFUtils.LoadString(dict, "PortraitTexture", string.Empty);
        PortraitTextureBig = TFUtils.LoadString(dict, "PortraitTextureBig", string.Empty);
    }

    /// <summary>
    /// The skin item that uses this visual; null for a visual that is only a group's default.
    /// </summary>
    public SkinData GetSkinData()
    {
        return DataManager<SkinDataManager, SkinData>.Instance.Find(this);
    }

    public string GetSkinDataID()
    {
        SkinData skin = GetSkinData();
        return skin == null ? null : skin.ID;
    }

    private SSGroupData GetSSGroup()
    {
        return DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData(SSGroupID, true);
    }

    public string GetCharacterAssetBundleName()
    {
        SSGroupData group = GetSSGroup();
        return group == null ? string.Empty : group.GetCharacterAssetBundleName(this);
    }

    /// <summary>
    /// Bundle of this skin's textures in the device's texture variant (high or low).
    /// </summary>
    public string GetSSTextureAssetBundleName()
    {
        SSGroupData group = GetSSGroup();
        if (group == null)
        {
            return string.Empty;
        }
        bool lowRes = KFFLODManager.IsLowEndDevice();
        return WPAssetBundleDownloader.GetSSVariantAssetBundleName(group.WrestlerGroup, Prefab, lowRes, WPAssetBundleDownloader.GetHiLowVariant(lowRes));
    }

    /// <summary>
    /// Bundle name of a package of this skin; empty for package types a skin has none of.
    /// </summary>
    public string GetODBAssetBundleName(ODBPackageType type)
    {
        switch (type)
        {
            case ODBPackageType.CHARACTER:
                return GetCharacterAssetBundleName();
            case ODBPackageType.SKIN_VARIANT:
                return GetSSTextureAssetBundleName();
            case ODBPackageType.STRIKE:
                SSGroupData group = GetSSGroup();
                return group == null ? string.Empty : group.GetStrikeAssetBundleName();
            case ODBPackageType.ROSTER:
            case ODBPackageType.COMMON:
                return WPAssetBundleDownloader.GetBundleNameByPackageType(ODBPackageType.ROSTER, IntroWrestlerAnimator);
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// The loaded bundle of a package, or null when it is not loaded.
    /// </summary>
    public AssetBundle GetODBPackage(ODBPackageType type)
    {
        AssetBundle bundle;
        return CachedODB.TryGetValue(type, out bundle) ? bundle : null;
    }

    /// <summary>
    /// Loads the character bundle (or the named one) and caches it as the CHARACTER package.
    /// </summary>
    public Coroutine LoadCharacterAssetBundleAsync(Action<AssetBundle, object> callback = null, object param = null, string assetBundleName = "", bool retryOnError = true)
    {
        string name = string.IsNullOrEmpty(assetBundleName) ? GetCharacterAssetBundleName() : assetBundleName;
        return LORNETIAResourceManager.Instance.StartCoroutine(LoadPackageCoroutine(ODBPackageType.CHARACTER, name, callback, param, retryOnError));
    }

    public Coroutine LoadSSTextureAssetBundleAsync(Action<AssetBundle, object> callback = null, object param = null, bool retryOnError = true)
    {
        return LORNETIAResourceManager.Instance.StartCoroutine(LoadPackageCoroutine(ODBPackageType.SKIN_VARIANT, GetSSTextureAssetBundleName(), callback, param, retryOnError));
    }

    public Coroutine LoadODBAssetBundleAsync(ODBPackageType type, Action<AssetBundle, object> callback = null, object param = null, bool retryOnError = true)
    {
        return LORNETIAResourceManager.Instance.StartCoroutine(LoadPackageCoroutine(type, GetODBAssetBundleName(type), callback, param, retryOnError));
    }

    private class LoadAssetBundleCallbackParam
    {
        public AssetBundle assetBundle;
    }

    private IEnumerator LoadPackageCoroutine(ODBPackageType type, string assetBundleName, Action<AssetBundle, object> callback, object param, bool retryOnError)
    {
        if (GetODBPackage(type) == null && !string.IsNullOrEmpty(assetBundleName))
        {
            AssetBundle ab = LORNETIAAssetBundleManager.Instance.GetAssetBundleByName(assetBundleName);
            if (ab != null)
            {
                CachedODB[type] = ab;
            }
            else
            {
                // One load per package at a time; later callers wait for it.
                while (mLoading.Contains(type))
                {
                    yield return null;
                }
                if (GetODBPackage(type) == null)
                {
                    mLoading.Add(type);
                    LoadAssetBundleCallbackParam param2 = new LoadAssetBundleCallbackParam();
                    yield return LORNETIAResourceManager.Instance.StartCoroutine(LORNETIAResourceManager.Instance.LoadAssetBundleCoroutine(false, assetBundleName, LoadAssetBundleCallback, param2, true, false, AssetBundleType.OnDemandBundle, retryOnError));
                    if (param2.assetBundle != null)
                    {
                        CachedODB[type] = param2.assetBundle;
                    }
                    mLoading.Remove(type);
                }
            }
        }

        if (callback != null)
        {
            callback(GetODBPackage(type), param);
        }
    }

    private void LoadAssetBundleCallback(AssetBundle assetBundle, object param)
    {
        LoadAssetBundleCallbackParam callbackParam = param as LoadAssetBundleCallbackParam;
        if (callbackParam != null)
        {
            callbackParam.assetBundle = assetBundle;
        }
    }

    public void UnloadODBAssetBundle(ODBPackageType type)
    {
        AssetBundle bundle = GetODBPackage(type);
        if (bundle != null)
        {
            LORNETIAAssetBundleManager.Instance.UnloadAssetBundle(bundle, false, false);
            CachedODB.Remove(type);
        }
    }
}
