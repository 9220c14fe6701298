using UnityEngine;

/// <summary>
/// Tweens the local rotation of the target between two sets of Euler angles (so a turn of more
/// than 180 degrees keeps its direction).
/// </summary>
public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor)
    {
        cachedTarget.localRotation = Quaternion.Euler(from + (to - from) * factor);
    }
}
