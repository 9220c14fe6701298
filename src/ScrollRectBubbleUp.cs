using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// This class extends the sensitivity cutoff expectations of the ScrollRect
/// class. This new class instance when scrolled in and around a threshold 
/// you specify will bubble the scroll event up to the parent UI ScrollView that 
/// you specified. 
/// This is useful in the case of nested parent and child scrolling.
/// </summary>
public class ScrollRectBubbleUp : ScrollRect 
{
    private ScrollRect BubbleToScrollRect;
    private float threshold = 1;

    public ScrollRectBubbleUp()
    {
    }

    protected override void Start() 
    {
        base.Start();

        // Values come from a sibling ScrollRectBubbleUpField, and only when no target is set yet.
        // Without that component the threshold stays 1 and drags are not forwarded.
        if (BubbleToScrollRect == null)
        {
            if (gameObject.GetComponent<ScrollRectBubbleUpField>() != null){
                if (gameObject.GetComponent<ScrollRectBubbleUpField>().BubbleToScrollRect != null){
                    BubbleToScrollRect = gameObject.GetComponent<ScrollRectBubbleUpField>().BubbleToScrollRect;
                    threshold = gameObject.GetComponent<ScrollRectBubbleUpField>().threshold;
                }
             }
        }
    }
 
    public override void OnBeginDrag(PointerEventData eventData) 
    {
        base.OnBeginDrag(eventData);
 
        // Begin and end are always forwarded so the parent sees a whole drag. Only OnDrag is
        // filtered.
        if (BubbleToScrollRect != null) 
        {
            BubbleToScrollRect.OnBeginDrag(eventData);
        }
    }
 
    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);
 
        if (BubbleToScrollRect != null)
        {
            if (TestCutOffThreshold(eventData.delta))
            {
                BubbleToScrollRect.OnDrag(eventData);
            }
        }

    }
 
    public override void OnEndDrag(PointerEventData eventData) 
    {
        base.OnEndDrag(eventData);
 
        if (BubbleToScrollRect != null) 
        {
            BubbleToScrollRect.OnEndDrag(eventData);
        }
    }


    /// <summary>
    /// False keeps a drag in this view only. For delta (10, 2): ratio is 5 and min is 0.2. A
    /// horizontal-only view with threshold 0.3 keeps it, since 0.2 &lt;= 0.3. With threshold 0.1 it
    /// is passed on. A threshold of -1 forwards every drag.
    /// </summary>
    private bool TestCutOffThreshold(Vector2 delta)
    {
        if (threshold != -1)
        {
            // The 0.01 floor stops a division by zero when the y delta is 0.
            float xabs = Mathf.Clamp(Mathf.Abs(delta.x),0.01f,Mathf.Abs(delta.x));
            float yabs = Mathf.Clamp(Mathf.Abs(delta.y),0.01f,Mathf.Abs(delta.y));
            float ratio = Mathf.Abs(xabs/yabs);

            float min = 0f;
            if (ratio > 1f)
            {
                min = 1/ratio;
            }else
            {
                min = ratio;
            }
            // A ratio of exactly 1 runs both checks.
            if (ratio >= 1){
                if (min <= threshold && horizontal && !vertical)
                {
                    return false;
                }
            }
            if (ratio <= 1){
                if (min <= threshold && !horizontal && vertical)
                {
                    return false;
                }
            }

            return true;
        }
        return true;
    }

}
