/*
 * Builds the daily reward controller on first request by loading a prefab by name and
 * instantiating it as a child of this object, then caches it. DestroyController destroys its
 * GameObject and clears the cache, so the next GetController builds a fresh one.
 */
using System;

using UnityEngine;

using MisaFen;

public class DailyRewardControllerLoader : Singleton<DailyRewardControllerLoader>
{
    private DailyRewardController theController = null;

    public string prefabName;

    public DailyRewardController GetController()
    {
        if (null == theController)
        {
            GameObject resourcePrefab = LORNETIAResourceManager.Instance.LoadResource(prefabName) as GameObject;

            GameObject resourceInstance = gameObject.InstantiateAsChild(resourcePrefab);
            theController = resourceInstance.GetComponent<DailyRewardController>();
        }

        return theController;
    }

    public void DestroyController()
    {
        UnityEngine.Object.Destroy(theController.gameObject);
        theController = null;
    }
}
