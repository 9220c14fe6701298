/*
 * Keeps a single post-match controller under this object. At start it waits for the UI manager,
 * looks for an existing controller among its children (the r16 kind when the r16 flag is on) and
 * points that controller's canvas at the scene UI camera. GetController loads and instantiates the
 * prefab when no controller exists, then re-enables the canvas. DestroyController clears the
 * controller, so the next request builds a fresh one.
 */
using System.Collections;
using MisaFen;
using UnityEngine;


public class PostMatchPanelLoader : Singleton<PostMatchPanelLoader> {
    public Camera UICameraFromScene;

    private MonoBehaviour theController;
    public string        prefabName;

    private void Start()
    {
        StartCoroutine(DelayInit());
    }

    /// <summary>
    /// Yields frame by frame until the UI manager reports that its init is done.
    /// </summary>
    private IEnumerator DelayInit()
    {
        while (!Singleton<UIManager>.Instance.InitDone)
        {
            yield return null;
        }

        if (Singleton<UIManager>.HasInstance && Singleton<UIManager>.Instance.DevR16_Active)
        {
            // The flag also switches the prefab path used by later GetController calls.
            prefabName = "UI/All/UI_Battle_PostMatch_r16";
        }

        if (theController == null)
        {
            if (Singleton<UIManager>.Instance.DevR16_Active)
            {
                theController = GetComponentInChildren<PostMatchController_r16>();
            }
            else
            {
                theController = GetComponentInChildren<PostMatchController>();
            }
        }
        
        if (theController != null)
        {
            var go = theController.gameObject;
            if (UICameraFromScene != null)
            {
                var theCanvas = go.GetComponent<Canvas>();
                if (theCanvas != null)
                {
                    theCanvas.worldCamera = UICameraFromScene;
                }
            }
        }
    }

    /// <summary>
    /// T matters only when the controller is created here. A controller found earlier is returned
    /// through an as-cast, which gives null if it is of another type.
    /// </summary>
    public T GetController<T>() where T : MonoBehaviour
    {
        if (null == theController)
        {
            var prefab     = LORNETIAResourceManager.Instance.LoadResource(prefabName) as GameObject;
            var postMatch  = gameObject.InstantiateAsChild(prefab);
            

            if (UICameraFromScene != null)
            {
                var theCanvas = postMatch.GetComponent<Canvas>();
                if (theCanvas != null)
                {
                    theCanvas.worldCamera = UICameraFromScene;
                }
            }

            theController = postMatch.GetComponent<T>();
        }

        if (theController != null)
        {
            var theCanvas = theController.GetComponent<Canvas>();
            if (false == theCanvas.enabled)
            {
                theCanvas.enabled = true;
            }
        }

        return theController as T;
    }

    public bool HasController()
    {
        return theController != null;
    }

    public void DestroyController()
    {
        Destroy(theController.gameObject);
        theController = null;
    }
}
