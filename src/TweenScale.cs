using UnityEngine;

/// <summary>
/// Tweens the local scale of the target.
/// </summary>
public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float factor)
    {
        cachedTarget.localScale = from + (to - from) * factor;
    }
}
