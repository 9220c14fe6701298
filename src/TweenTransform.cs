using UnityEngine;

/// <summary>
/// Tweens the target's world position, rotation and local scale from one transform's to another's.
/// </summary>
public class TweenTransform : UITweener
{
    public Transform from;
    public Transform to;

    protected override void OnUpdate(float factor)
    {
        if (from == null || to == null)
        {
            return;
        }
        Transform t = cachedTarget;
        t.position = from.position + (to.position - from.position) * factor;
        t.rotation = Quaternion.Slerp(from.rotation, to.rotation, factor);
        t.localScale = from.localScale + (to.localScale - from.localScale) * factor;
    }
}
