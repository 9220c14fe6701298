/*
 * Lazily instantiates and caches the milestone reward screen from a prefab loaded by name, points
 * its canvas at the scene UI camera, and destroys it once the hide tween has finished.
 */
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using UnityEngine;

public class PVPMilestoneRewardsPanelLoader : Singleton<PVPMilestoneRewardsPanelLoader>
{
	public Camera UICameraFromScene;    
    PVPMilestoneRewardController theController = null;
    UITweenController mHideTween;
    public string prefabName;

    public bool PVPMilestoneRewardOpen
    {
        get
        {
            // Returns false when no controller exists, and does not create one.
            return theController != null && theController.PVPMilestoneRewardOpen;            
        }
    }

    public PVPMilestoneRewardController GetController()
    {
        if (null == theController)
        {
            GameObject o = MisaFen.LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(prefabName) as GameObject;
            // The instance is created as a child of this object, so it is parented under the
            // loader.
            GameObject prefab = UnityExtensions.InstantiateAsChild(gameObject, o);
            if (UICameraFromScene != null)
            {
                Canvas c = prefab.GetComponent<Canvas>();
                if (c != null)
                    c.worldCamera = UICameraFromScene;
            }
            theController = prefab.GetComponent<PVPMilestoneRewardController>();
        }
        return theController;
    }

    public bool HasController()
    {
        return theController != null;
    }

    public void DestroyController()
    {
        // Expects a controller to exist; clearing the cached reference makes GetController build a
        // new one next time.
        Destroy(theController.gameObject);
        theController = null;
    }

    public void MenuHideFunc()
    {
        StartCoroutine(WaitForHideTweenCo());
    }

    IEnumerator WaitForHideTweenCo()
    {
        // Waits for the end of the frame, then polls every 0.1 seconds while the hide tween plays
        // before destroying the controller.
        yield return new WaitForEndOfFrame();
        while (mHideTween != null && mHideTween.AnyTweenPlaying())
        {
            yield return new WaitForSeconds(.1f);
        }

        DestroyController();
    }
}
