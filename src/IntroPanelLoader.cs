/*
 * Creates the intro panel on demand and tracks the single live instance. GetController loads the
 * prefab named by prefabName, parents it under this object, points its Canvas at the scene UI
 * camera when one is set, and caches the controller. DestroyController clears the cache, so the
 * next GetController builds a fresh panel.
 */
using MisaFen;
using UnityEngine;

public class IntroPanelLoader : Singleton<IntroPanelLoader> {
    public Camera UICameraFromScene;

    private IntroPanelController theController;

    public string prefabName;

    public IntroPanelController GetController()
    {
        if (null == theController)
        {
            GameObject model = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(prefabName) as GameObject;
            GameObject go = gameObject.InstantiateAsChild(model);

            if (UICameraFromScene != null)
            {

                Canvas canv = go.GetComponent<Canvas>();
                if (canv != null)
                {
                    canv.worldCamera = UICameraFromScene;
                }
            }

            theController = go.GetComponent(typeof(IntroPanelController)) as IntroPanelController;
        }

        return theController;
    }
    
    /// <summary>
    /// Only checks the cache and never creates a panel.
    /// </summary>
    public bool HasController()
    {
        return (theController != null);
    }

    public void DestroyController()
    {
        // Requires a live controller, since theController is dereferenced before it is cleared.
        Destroy(theController.gameObject);
        theController = null;
    }

} // end of class
