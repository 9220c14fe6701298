using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Scales a button's target (its own transform by default) while it is pressed and puts the scale
/// back on release (NGUI style). Disabling the component stops the effect.
/// </summary>
public class UIButtonScale : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public Transform tweenTarget;
    public Vector3 pressed = new Vector3(0.95f, 0.95f, 0.95f);

    private Vector3 mScale;
    private bool mPressed;

    private Transform Target
    {
        get { return tweenTarget != null ? tweenTarget : transform; }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!enabled || mPressed)
        {
            return;
        }
        mPressed = true;
        mScale = Target.localScale;
        Target.localScale = Vector3.Scale(mScale, pressed);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Release();
    }

    private void OnDisable()
    {
        Release();
    }

    private void Release()
    {
        if (!mPressed)
        {
            return;
        }
        mPressed = false;
        Target.localScale = mScale;
    }
}
