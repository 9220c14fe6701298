/*
 * Scene singleton that creates the wrestler intro UI prefab on first request and keeps its
 * WrestlerIntroController. GetController loads the prefab named by prefabName, instantiates it as
 * a child of this object, points its Canvas at the scene's UI camera when one is set, and caches
 * the result. DestroyController removes the instance so that a later GetController builds a fresh
 * one.
 */
using MisaFen;
using UnityEngine;

public class BattleWrestlerIntroLoader : Singleton<BattleWrestlerIntroLoader>
{
    public Camera UICameraFromScene = null;
    WrestlerIntroController theController = null;
    public string prefabName;

    public WrestlerIntroController GetController()
    {
        // Lazy creation: only the first call, or the first call after DestroyController, loads and
        // instantiates the prefab.
        if (null == theController)
        {
            GameObject resource = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(prefabName) as GameObject;
            GameObject newObject = gameObject.InstantiateAsChild(resource);

            // override the camera
            if (UICameraFromScene != null)
            {
                Canvas c = newObject.GetComponent<Canvas>();
                // The override applies only when the prefab's root object has a Canvas.
                if(c != null)
                {
                    c.worldCamera = UICameraFromScene;
                }
            }
            theController = newObject.GetComponent<WrestlerIntroController>();
        }
        return theController;
    }

    public bool HasController()
    {
        return (theController != null);
    }

    /// <summary>
    /// Call this only while HasController is true, because it reads theController.gameObject
    /// directly.
    /// </summary>
    public void DestroyController()
    {
        Destroy(theController.gameObject);
        // Clearing the cache lets GetController create a new instance on its next call.
        theController = null;
    }
}
