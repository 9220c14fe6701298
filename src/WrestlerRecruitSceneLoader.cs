/*
 * Lazily creates and caches the recruit sequence controller and the display controller, each
 * instantiated as a child of this object from a prefab named by a string field, and destroys them
 * on request. When a scene camera is assigned, it becomes the world camera of a Canvas on the
 * instantiated root, so that UI renders through the scene's camera.
 */
using UnityEngine;
using MisaFen;

public class WrestlerRecruitSceneLoader : Singleton<WrestlerRecruitSceneLoader>
{
    public Camera UICameraFromScene;

    private WrestlerRecruitSequenceController theController;

    private WrestlerRecruitDisplayController theController_UI;

    public string prefabName;
    public string PrefabName_UI;

    public AudioClip RecruitStartSound;

    public bool DebugSalesPopup = false;

    public WrestlerRecruitSequenceController GetController()
    {
        // The first call loads and instantiates the prefab and later calls return the cached
        // component; after DestroyController, the next call builds a new one.
        if (null == theController)
        {
            GameObject controller = LORNETIAResourceManager.Instance.LoadResource(prefabName) as GameObject;
            GameObject loaderObject = this.gameObject.InstantiateAsChild(controller);

            if(UICameraFromScene != null)
            {
                // Only a Canvas on the instantiated root object is checked, not one on its
                // children.
                Canvas canvasFromPrefab = loaderObject.GetComponent<Canvas>();
                if(canvasFromPrefab != null)
                {
                    canvasFromPrefab.worldCamera = UICameraFromScene;
                }
            }

            theController = loaderObject.GetComponent<WrestlerRecruitSequenceController>();
        }

        return theController;
    }

    public WrestlerRecruitDisplayController GetController_UI()
    {
        if (null == theController_UI)
        {
            GameObject controller = LORNETIAResourceManager.Instance.LoadResource(PrefabName_UI) as GameObject;
            GameObject loaderObject = this.gameObject.InstantiateAsChild(controller);

            if (UICameraFromScene != null)
            {
                Canvas canvasFromPrefab = loaderObject.GetComponent<Canvas>();
                if (canvasFromPrefab != null)
                {
                    canvasFromPrefab.worldCamera = UICameraFromScene;
                }
            }

            theController_UI = loaderObject.GetComponent<WrestlerRecruitDisplayController>();
        }

        return theController_UI;
    }

    public void DestroyController()
    {
        if (theController != null)
            Destroy(theController.gameObject);
        // The reference is cleared even if it was already null, so the getter always rebuilds
        // afterwards.
        theController = null;
    }

    public void DestroyController_UI()
    {
        if (theController_UI != null)
            Destroy(theController_UI.gameObject);
        // Cleared so the next GetController_UI call instantiates a fresh display controller.
        theController_UI = null;
    }
}
