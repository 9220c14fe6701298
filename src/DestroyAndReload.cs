/*
 * Tears the running game down and restarts it from the asset loader scene. Start locks input,
 * unloads loaded content, ends the session, switches the resource manager off asset bundles and
 * destroys active root objects outside a kept set of names, then schedules Reload after
 * reloadDelaySecs. Setting ProceedReload in the inspector loads the same scene at once from
 * Update.
 */
using System;
using MisaFen;
using UnityEngine;

public class DestroyAndReload : MonoBehaviour
{
	public float reloadDelaySecs;

	public bool DebugStopReload;

	public bool ProceedReload;

	private bool mIsRunningAssetBundle;

    private void Start()
    {
        InputLock.Lock();
        if (MisaFen.Singleton<LoadingManager>.Instance != null)
            MisaFen.Singleton<LoadingManager>.Instance.UnloadAll();
        SessionManager sessionManager = MisaFen.Singleton<SessionManager>.Instance;
        if (sessionManager != null)
            sessionManager.Destroy();
        DetachedSingleton<GameSegmentationManager>.Instance.ResetIsReady();
        LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.UnloadAllAssetBundles();
        // The mode is read before the next line turns asset bundles off, so the field keeps the
        // mode the game was running in.
        this.mIsRunningAssetBundle = LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles();
        LORNETIASingleton<LORNETIAResourceManager>.Instance.SetUsingAssetBundles(false, true);
        // FindObjectsOfTypeAll also returns inactive objects and prefab assets; the
        // activeInHierarchy check below limits destruction to live, active ones.
        UnityEngine.Object[] objectArray = UnityEngine.Resources.FindObjectsOfTypeAll(typeof(GameObject));
        GameObject currentCamera = !(UnityEngine.Camera.current != null) ? null : UnityEngine.Camera.current.gameObject;
        foreach (UnityEngine.Object from in objectArray)
        {
            GameObject sceneObject = from as GameObject;
            // Only root objects and direct children of a singleton parent pass; other children go
            // away with their root.
            if (!(sceneObject == null) && !(sceneObject == this.gameObject) && (this.gameObject != sceneObject) && !(sceneObject == currentCamera) && (!(sceneObject.transform.parent != null) || sceneObject.transform.parent.name.Contains("LORNETIASingletonParent")))
            {
                string name = sceneObject.name;
                // Objects with these names survive the reload and are never destroyed here.
                if (name == "LeanplumUnityHelper" || name == "MobileAppTracker" || (name == "Chartboost" || name == "UpsightManager") || (name == "prime[31]" || name == "UnityFacebookSDKPlugin") || (name == "Main Camera" || name == "SceneCamera" || (name == "SceneLight" || name.Contains("LORNETIAResourceManager"))) || (name.Contains("LORNETIASceneManager") || name.Contains("KFFWWWManager") || (name.Contains("LORNETIACoroutineManager") || name.Contains("LORNETIAMemoryManager"))) || (name.Contains("LORNETIASingletonParent") || name.Contains("LORNETIASegmentationManager") || name.Contains("LORNETIALeanplumVariableCache") || (sceneObject.transform.parent != null && sceneObject.transform.parent.name == "prime[31]")))
                    continue;
                if (sceneObject.activeInHierarchy)
                    UnityEngine.Object.Destroy(sceneObject);
            }
        }
        LORNETIAHttpHealthMonitor.Reset();
        ICMultiplayer.Reset();
        // the next front end's main menu has not finished its start yet
        MainMenuController.IsMainInitDone = false;
        GC.Collect();
        // A negative delay is clamped to zero, so -2 becomes Invoke with 0 and Reload runs almost
        // at once.
        this.Invoke("Reload", Mathf.Max(this.reloadDelaySecs, 0.0f));
    }

    private void Reload()
    {
        // Releases the input lock taken in Start before the next scene loads.
        InputLock.ForceUnlock();
        UnityEngine.PlayerPrefs.SetString("SP.ExperimentService.UserId", null);
        LORNETIASingleton<LORNETIASceneManager>.Instance.LoadLevel("AssetLoaderScene");
    }

    private void Update()
    {
        if (!this.ProceedReload)
            return;
        // Clearing the flag first makes each set of ProceedReload load the scene once instead of
        // on every frame.
        this.ProceedReload = false;
        LORNETIASingleton<LORNETIASceneManager>.Instance.LoadLevel("AssetLoaderScene");
    }
}
