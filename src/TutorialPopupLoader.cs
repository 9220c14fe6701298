/*
 * Lazily instantiates a panel from a named prefab under this object, caches it, and lets callers
 * destroy it so the next GetController builds a new one.
 */
using UnityEngine;
using MisaFen;

public class TutorialPopupLoader : Singleton<TutorialPopupLoader>
{
    public Camera TutorialCameraFromScene;
    TutorialPanel theController;
    
    public string prefabName;

    public TutorialPanel GetController()
    {
        // Runs only on first use or after DestroyController; otherwise the cached panel is
        // returned.
        if (null == theController)
        {
            var prefab = LORNETIAResourceManager.Instance.LoadResource(prefabName) as GameObject;
            var instance = gameObject.InstantiateAsChild(prefab);
            // Without a scene camera, the canvas keeps the prefab's own camera and sorting layer.
            if (TutorialCameraFromScene != null)
            {
                Canvas canvasComp = instance.GetComponent<Canvas>();
                if (canvasComp != null)
                {
                    canvasComp.worldCamera = TutorialCameraFromScene;
                    canvasComp.sortingLayerName = "UI Menus";
                }
            }
            theController = instance.GetComponent<TutorialPanel>();
        }
        return theController;
    }

    public void DestroyController()
    {
        if (theController != null)
        {
            Destroy(theController.gameObject);
            // Clearing the cache makes the next GetController instantiate afresh.
            theController = null;
        }
    }
}
