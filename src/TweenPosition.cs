using UnityEngine;

/// <summary>
/// Tweens the local position of the target.
/// </summary>
public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor)
    {
        cachedTarget.localPosition = from + (to - from) * factor;
    }
}
