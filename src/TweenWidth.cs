using UnityEngine;

/// <summary>
/// Tweens the width (size delta x) of the target RectTransform.
/// </summary>
public class TweenWidth : UITweener
{
    public float from;
    public float to;

    protected override void OnUpdate(float factor)
    {
        RectTransform rt = cachedTarget as RectTransform;
        if (rt == null)
        {
            return;
        }
        Vector2 size = rt.sizeDelta;
        size.x = from + (to - from) * factor;
        rt.sizeDelta = size;
    }
}
