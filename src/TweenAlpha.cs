using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tweens the alpha of the target's CanvasGroup, or, without one, of its Graphic's colour.
/// </summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    private CanvasGroup mGroup;
    private Graphic mGraphic;

    protected override void OnCache()
    {
        mGroup = cachedTarget.GetComponent<CanvasGroup>();
        mGraphic = mGroup == null ? cachedTarget.GetComponent<Graphic>() : null;
    }

    protected override void OnUpdate(float factor)
    {
        float alpha = from + (to - from) * factor;
        if (mGroup != null)
        {
            mGroup.alpha = alpha;
        }
        else if (mGraphic != null)
        {
            Color c = mGraphic.color;
            c.a = alpha;
            mGraphic.color = c;
        }
    }
}
