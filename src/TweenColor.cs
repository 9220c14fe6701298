using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tweens the colour of the target's Graphic (Image, Text, TMP text).
/// </summary>
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    private Graphic mGraphic;

    protected override void OnCache()
    {
        mGraphic = cachedTarget.GetComponent<Graphic>();
    }

    protected override void OnUpdate(float factor)
    {
        if (mGraphic != null)
        {
            mGraphic.color = from + (to - from) * factor;
        }
    }
}
