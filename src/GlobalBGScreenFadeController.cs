/*
 * Darkens the screen, runs the caller's stored callback when darkening completes, then starts
 * brightening. BrightenPanel can also run alone, and each panel call first sets every tween of its
 * controller to the given duration.
 */
using UnityEngine;

public class GlobalBGScreenFadeController : MisaFen.Singleton<GlobalBGScreenFadeController>
{
    public UITweenController DarkenTween;
    public UITweenController BrightenTween;

    private EventDelegate.Callback mCallback;

    void Start()
    {

    }

    /// <summary>
    /// True while either controller has a running tween; a null controller counts as idle.
    /// </summary>
    public bool IsAnimationActive()
    {
        if (DarkenTween != null && DarkenTween.AnyTweenPlaying())
        {
            return true;
        }

        if (BrightenTween != null && BrightenTween.AnyTweenPlaying())
        {
            return true;
        }

        return false;
    }

	public void DarkenPanel(EventDelegate.Callback callback = null, float duration = 0.5f)
	{
        for (int i = 0; i < DarkenTween.Tweens.Length; ++i)
        {
            DarkenTween.Tweens[i].duration = duration;
        }

        // The completion handler takes no arguments, so the callback waits in a field; a new call
        // before completion replaces it.
        mCallback = callback;
        DarkenTween.PlayWithCallback(DarkenPanelCallback, true);
	}

    public void DarkenPanelCallback()
    {
        if (mCallback != null)
        {
            mCallback();
        }

        // Starts only after the callback, so that callback runs while the screen is dark.
        BrightenTween.Play();
    }

	public void BrightenPanel(EventDelegate.Callback callback = null, float duration = 0.5f)
	{
        for (int i = 0; i < BrightenTween.Tweens.Length; ++i)
        {
            BrightenTween.Tweens[i].duration = duration;
        }

        if (callback != null)
        {
            BrightenTween.PlayWithCallback(callback, true);
        }
        else
        {
            BrightenTween.Play();
        }
	}

    void Update ()
	{
		
	}
}
