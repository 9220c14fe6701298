/*
 * Keeps this object positioned over a target object, and can also copy the target's rect sizes,
 * scales and canvas alpha so it acts as a highlight. StartFollow must run first: it caches both
 * cameras and the highlight component arrays, then snaps once. Update then refreshes the position
 * at a throttled rate while a tutorial state is displayed.
 */
using UnityEngine;

public class TutorialObjectFollower : MonoBehaviour
{   public bool bUpdate = true;
    public GameObject TargetObj = null;
    bool mFollowStart = false;
    TutorialState mDisplayedState { get { return TutorialController.mDisplayedState; } }
    bool mHighlight = false;
    RectTransform[] newRects;
    RectTransform[] targetRects;
    CanvasGroup[] newCanvases;
    CanvasGroup[] targetCanvases;
    Camera cam1;
    Camera cam2;
    TutorialPanel TutPanel { get { return MisaFen.Singleton<TutorialPopupLoader>.Instance.GetController(); } }
    float mTimer = 0f;
    float mInterval = 0.030f;
    public Vector2 Offset = Vector2.zero; 
    public void Awake()
    {
    }

	public void StartFollow(GameObject obj, bool _highlight = false)
    {
        TargetObj = obj;
        // Each camera is found by layer, so a target drawn by another camera can be mapped through
        // screen space.
        cam1 = MisaFen.LORNETIAUtils.FindCameraForLayer(TargetObj.layer);
        cam2 = MisaFen.LORNETIAUtils.FindCameraForLayer(gameObject.layer);
        mFollowStart = true;
        mHighlight = _highlight;
        if(mHighlight)
        {
            newRects = this.GetComponentsInChildren<RectTransform>();
            targetRects = TargetObj.GetComponentsInChildren<RectTransform>();
            newCanvases = this.GetComponentsInChildren<CanvasGroup>();
            targetCanvases = TargetObj.GetComponentsInChildren<CanvasGroup>();
        }
		UpdatePosition ();
    }

    void Update()
    {
        if (mFollowStart == false)
            return;

        if (mDisplayedState == null)
            return;

        // A zero offset counts as unset and is taken from the displayed state. If that value is
        // also zero, it is read again every frame.
        if (Offset == Vector2.zero)
			Offset = mDisplayedState.TargetOffset;

		// The timer is reset before this frame's time is added. At 60 fps (about 0.0167 s per
		// frame), it exceeds 0.03 s every second frame.
		if (mTimer > mInterval)
        {
			mTimer = 0f;
			UpdatePosition();
        }
        mTimer += Time.deltaTime;
    }

    void UpdatePosition()
    {
        var pos = TargetObj.transform.position;
        if (cam1 != cam2)
        {
            pos = cam1.WorldToScreenPoint(pos);
            pos = cam2.ScreenToWorldPoint(pos);
        }
        transform.position = pos;

        if (mHighlight)
        {
            int k = 0;
            if (newRects.Length > 0)
            {
                for (k = 0; k < newRects.Length; k++)
                {
                    // Rects are paired by index, so both hierarchies need matching order.
                    if (newRects[k] == null || targetRects[k] == null)
                        continue;
                    newRects[k].SetSize(targetRects[k].GetSize());
                    newRects[k].SetLocalScaleX(targetRects[k].localScale.x);
                    newRects[k].SetLocalScaleY(targetRects[k].localScale.y);
                    newRects[k].SetLocalScaleZ(targetRects[k].localScale.z);
                }
            }
            if (newCanvases.Length > 0)
            {
                for (k = 0; k < newCanvases.Length && k < targetCanvases.Length; k++)
                {
                    if (newCanvases[k] == null || targetCanvases[k] == null)
                        continue;
                    newCanvases[k].interactable = false;
                    newCanvases[k].SetAlpha(targetCanvases[k].alpha);
                }
            }
        }
        else
            transform.localPosition += (Vector3)Offset;
    }
}
