/*
 * Describes one victory animation record and manages its asset bundle. Populate reads the prefab
 * name, the exclusive and tag flags and two wrestler group IDs. When asset bundles are in use, it
 * then calls CheckODB with the bundle name derived from the prefab name.
 * LoadVictoryAssetBundleAsync runs a coroutine on the resource manager. That coroutine reuses a
 * cached or already-held bundle and otherwise loads it, and the loading flag makes concurrent
 * callers wait rather than load twice. UnloadRosterAssetBundle releases the cached bundle so that
 * a later load fetches it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

/// <summary>
/// Victory Animation data class for initial game setup
/// </summary>
public class VictoryAnimData : LoadableData
{

    string _PrefabFileName;
    bool _Exclusive;
    bool _Tag;

    string _WrestlerA_GroupID;
    string _WrestlerB_GroupID;

    public string PrefabFileName { get { return _PrefabFileName; } }
    public bool Exclusive { get { return _Exclusive; } }
    public bool Tag { get { return _Tag; } }

    public string WrestlerA_GroupID { get { return _WrestlerA_GroupID; } }
    public string WrestlerB_GroupID { get { return _WrestlerB_GroupID; } }


    // Victory animation asset bundle of PrefabFileName
    public AssetBundle victoryAssetBundle { get; set; }
    //as part of perf improvement, we don't want to load assetbundle more than once total.
    //it also removes pressure on the asset bundle manager when unlocking specific animation
    bool loading = false;

    public override void Populate(Dictionary<string, System.Object> dict)
    {
        ID = TFUtils.LoadString(dict, "ID", String.Empty);
        _PrefabFileName = TFUtils.LoadString(dict, "PrefabFileName", String.Empty);
        _Exclusive = TFUtils.LoadBool(dict, "Exclusive", false);
        _Tag = TFUtils.LoadBool(dict, "Tag", false);

        _WrestlerA_GroupID = TFUtils.LoadString(dict, "WrestlerA_GroupID", String.Empty);
        _WrestlerB_GroupID = TFUtils.LoadString(dict, "WrestlerB_GroupID", String.Empty);

        // The bundle name is built from _PrefabFileName, so that field must be filled before this
        // step.
        if (LORNETIAResourceManager.Instance.IsUsingAssetBundles())
        {
            string victoryAssetBundleName = GetVictoryAssetBundleName();
            CheckODB<VictoryAnimDataManager, VictoryAnimData>(AssetBundleType.OnDemandBundle, victoryAssetBundleName);
        }
    }

    public string GetVictoryAssetBundleName()
    {
        return WPAssetBundleDownloader.GetBundleNameByPackageType(ODBPackageType.VICTORY, _PrefabFileName, false);
    }

    private class LoadAssetBundleCallbackParam
    {
        public AssetBundle assetBundle;
    }

    /// <summary>
    /// Hosts the coroutine on the resource manager instance; callers can yield the returned
    /// Coroutine to wait until the callback has run.
    /// </summary>
    public Coroutine LoadVictoryAssetBundleAsync(System.Action<AssetBundle, object> callback = null, object param = null)
    {
        return LORNETIAResourceManager.Instance.StartCoroutine(LoadVictoryAssetBundleCoroutine(callback, param));
    }

    private IEnumerator LoadVictoryAssetBundleCoroutine(System.Action<AssetBundle, object> callback = null, object param = null)
    {
        if (victoryAssetBundle == null)
        {
            string assetBundleName = GetVictoryAssetBundleName();
            // Checks whether the bundle manager already holds this bundle before starting a new
            // load.
            AssetBundle ab = LORNETIAAssetBundleManager.Instance.GetAssetBundleByName(assetBundleName);

            if (ab != null)
                victoryAssetBundle = ab;

            else
            {

                // Another call holds the flag and is loading this bundle, so poll once per frame
                // until it clears the flag.
                while (loading)
                {
                    yield return null;
                }

                // The caller that held the flag may have loaded the bundle while this one waited.
                if (victoryAssetBundle != null)
                {
                    if (callback != null)
                        callback(victoryAssetBundle, param);
                    yield break;
                }

                loading = true;

                // The load callback writes its bundle into this holder, because the nested
                // coroutine cannot return a value directly.
                LoadAssetBundleCallbackParam param2 = new LoadAssetBundleCallbackParam();


                yield return LORNETIAResourceManager.Instance.StartCoroutine(LORNETIAResourceManager.Instance.LoadAssetBundleCoroutine(false, assetBundleName, LoadAssetBundleCallback, param2, true, false, AssetBundleType.OnDemandBundle, true));
                // If the callback never received a bundle, this assigns null, so the final
                // callback gets null and a later call tries the load again.
                victoryAssetBundle = param2.assetBundle;
                loading = false;
            }

        }

        if (callback != null)
            callback(victoryAssetBundle, param);
    }

    private void LoadAssetBundleCallback(AssetBundle assetBundle, object param)
    {
        LoadAssetBundleCallbackParam callbackParam = param as LoadAssetBundleCallbackParam;
        if (callbackParam != null)
            callbackParam.assetBundle = assetBundle;
    }

    /// <summary>
    /// Clearing the field after unloading makes the next load look the bundle up or load it again.
    /// </summary>
    public void UnloadRosterAssetBundle()
    {
        if (victoryAssetBundle != null)
        {
            LORNETIAAssetBundleManager.Instance.UnloadAssetBundle(victoryAssetBundle, false, false);
            victoryAssetBundle = null;
        }
    }
}
