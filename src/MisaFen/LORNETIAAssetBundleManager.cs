using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace MisaFen
{
    /// <summary>
    /// Keeps the loaded asset bundles, their manifests and the bundle server URLs, and loads and
    /// unloads bundles. This build ships no asset bundles and has no bundle server: every load
    /// completes at once without a bundle (the callers' no-bundle case: success with a null
    /// bundle), lookups find nothing, and the game then loads from its local resources.
    /// </summary>
    public class LORNETIAAssetBundleManager : LORNETIASingleton<LORNETIAAssetBundleManager>
    {
        /// <summary>
        /// Whether the ODL/ODB URLs are read from a version file on S3. There is no such file
        /// here; the URLs come from the local asset bundle settings.
        /// </summary>
        public static bool USE_VERSION_FILE_FROM_S3 = false;

        public string AssetBundleURL { get; set; }
        public string ODLAssetBundleURL { get; set; }
        public string ODBAssetBundleURL { get; set; }
        public string ODLVersionFileURL { get; set; }
        public string ODBVersionFileURL { get; set; }

        /// <summary>Load steps shown by the startup download screen.</summary>
        public int CurrentLoadStep { get; set; }
        public int TotalLoadSteps { get; set; }

        /// <summary>True while a bundle load is running.</summary>
        public bool IsBusy { get; private set; }
        /// <summary>True while queued bundles are being unloaded; resource loads wait for it.</summary>
        public bool isUnloading { get; private set; }

        /// <summary>Loaded bundles by name.</summary>
        readonly Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();
        /// <summary>Bundles released with UnloadAssetBundle, destroyed by UnloadQueuedAssetBundles.</summary>
        readonly List<AssetBundle> unloadQueue = new List<AssetBundle>();

        public AssetBundle GetAssetBundleByName(string assetBundleName)
        {
            AssetBundle bundle;
            if (!string.IsNullOrEmpty(assetBundleName) && loadedBundles.TryGetValue(assetBundleName, out bundle))
            {
                return bundle;
            }
            return null;
        }

        /// <summary>
        /// The loaded bundle that holds the resource at this path. Without bundle manifests no
        /// resource is known to be in a bundle, so this is always null here.
        /// </summary>
        public AssetBundle GetAssetBundleForResource(string resourcePath)
        {
            return null;
        }

        /// <summary>
        /// File extension of a resource inside its bundle. Only asked for resources found in a
        /// bundle; none are known here, so there is no extension to add.
        /// </summary>
        public string GetResourceExtension(string resourcePath)
        {
            return string.Empty;
        }

        public AssetBundleManifest GetMainManifest()
        {
            return null;
        }

        public AssetBundleManifest GetODLManifest()
        {
            return null;
        }

        public AssetBundleManifest GetODBManifest()
        {
            return null;
        }

        /// <summary>
        /// Loads the ODB manifest from the bundle server. There is none, so the manifest stays
        /// unset and the game keeps to its local resources.
        /// </summary>
        public IEnumerator LoadODBManifest(string basePlatformURL)
        {
            Debug.Log("LORNETIAAssetBundleManager: no ODB manifest at " + basePlatformURL + " (this build has no asset bundles).");
            yield break;
        }

        /// <summary>
        /// Reads the ODL/ODB URLs from the S3 version file. No version file exists here: the URLs
        /// are those set from the local settings, and errorCallback hears of a failure only while
        /// no ODL URL is known (null otherwise).
        /// </summary>
        public IEnumerator GetODLUrlFromS3(Action<string> errorCallback)
        {
            if (string.IsNullOrEmpty(ODLAssetBundleURL) && !string.IsNullOrEmpty(AssetBundleURL))
            {
                ODLAssetBundleURL = AssetBundleURL;
            }
            if (string.IsNullOrEmpty(ODBAssetBundleURL) && !string.IsNullOrEmpty(AssetBundleURL))
            {
                ODBAssetBundleURL = AssetBundleURL;
            }
            if (errorCallback != null)
            {
                errorCallback(string.IsNullOrEmpty(ODLAssetBundleURL) ? "No asset bundle version file is available." : null);
            }
            yield break;
        }

        /// <summary>
        /// Starts loading a bundle; callback gets (success, error, bundle, param).
        /// </summary>
        public void LoadAssetBundle(bool isODL, string baseURL, string assetBundleName, Action<bool, string, AssetBundle, object> callback, object callbackParam, bool cacheAssetBundle = true, bool showProgressBar = true, AssetBundleType bundleType = AssetBundleType.None)
        {
            StartCoroutine(LoadAssetBundleCoroutine(isODL, baseURL, assetBundleName, callback, callbackParam, cacheAssetBundle, showProgressBar, bundleType));
        }

        /// <summary>
        /// Loads a bundle: an already loaded one is handed back at once; any other does not exist
        /// in this build, so the load completes without a bundle (success, null bundle) and the
        /// caller goes on with its local resources.
        /// </summary>
        public IEnumerator LoadAssetBundleCoroutine(bool isODL, string baseURL, string assetBundleName, Action<bool, string, AssetBundle, object> callback, object callbackParam, bool cacheAssetBundle = true, bool showProgressBar = true, AssetBundleType bundleType = AssetBundleType.None)
        {
            IsBusy = true;
            AssetBundle bundle = GetAssetBundleByName(assetBundleName);
            if (bundle == null)
            {
                Debug.Log("LORNETIAAssetBundleManager: no asset bundle '" + assetBundleName + "' (" + bundleType + ") in this build; local resources are used.");
            }
            IsBusy = false;
            if (callback != null)
            {
                callback(true, null, bundle, callbackParam);
            }
            yield break;
        }

        /// <summary>
        /// Progress of the running load, from 0 to 1; 0 when none runs.
        /// </summary>
        public float GetLoadProgress(bool includeDownload, bool includeDecompress)
        {
            return 0f;
        }

        /// <summary>
        /// True when the disk that holds the download cache has no free space left.
        /// </summary>
        public bool IsDiskSpaceFull()
        {
            try
            {
                string root = Path.GetPathRoot(Path.GetFullPath(Application.persistentDataPath));
                return new DriveInfo(root).AvailableFreeSpace <= 0;
            }
            catch (Exception)
            {
                // The free space cannot be read on every system; unknown counts as not full.
                return false;
            }
        }

        /// <summary>
        /// Releases a bundle: it leaves the loaded set and is destroyed with the next
        /// UnloadQueuedAssetBundles (at once when immediate is set).
        /// </summary>
        public void UnloadAssetBundle(AssetBundle assetBundle, bool unloadAllLoadedObjects = false, bool immediate = false)
        {
            if (assetBundle == null)
            {
                return;
            }
            string key = null;
            foreach (KeyValuePair<string, AssetBundle> pair in loadedBundles)
            {
                if (pair.Value == assetBundle)
                {
                    key = pair.Key;
                    break;
                }
            }
            if (key != null)
            {
                loadedBundles.Remove(key);
            }
            if (!unloadQueue.Contains(assetBundle))
            {
                unloadQueue.Add(assetBundle);
            }
            if (immediate)
            {
                UnloadQueuedAssetBundles();
            }
        }

        public void UnloadQueuedAssetBundles()
        {
            isUnloading = true;
            foreach (AssetBundle bundle in unloadQueue)
            {
                if (bundle != null)
                {
                    Destroy(bundle);
                }
            }
            unloadQueue.Clear();
            isUnloading = false;
        }

        public void UnloadAllAssetBundles()
        {
            unloadQueue.AddRange(loadedBundles.Values);
            loadedBundles.Clear();
            UnloadQueuedAssetBundles();
        }

        /// <summary>
        /// Reports that the on-demand package of a data row could not be loaded from its bundle.
        /// </summary>
        public void ODBLoadFailedCallback(ODBPackageType packageType, string id, string assetBundleName)
        {
            Debug.LogWarning("LORNETIAAssetBundleManager: " + packageType + " package of '" + id + "' could not be loaded from bundle '" + assetBundleName + "'.");
        }
    }
}
