using MisaFen;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles screen fade tweening.
/// </summary>
public class ScreenFadeController : Singleton<ScreenFadeController>
{
    /// <summary>
    /// Tween that shows the fade plane.
    /// </summary>
    public UITweenController FadeBlackShowTween;

    /// <summary>
    /// Tween that hides the fade plane.
    /// </summary>
    public UITweenController FadeBlackHideTween;

    /// <summary>
    /// A black image that covers the entire screen
    /// </summary>
    public Image FadePlane;

    /// <summary>
    /// Unity Start
    /// </summary>
    void Start()
    {
        
    }

    /// <summary>
    /// Check if a fading animation is active
    /// </summary>
    /// <returns>True if fading animation is playing</returns>
    public bool IsAnimationActive()
    {
        // Either tween playing counts as active, so callers wait out both fade in and fade out.
        if (FadeBlackHideTween != null && FadeBlackHideTween.AnyTweenPlaying())
        {
            return true;
        }

        if (FadeBlackShowTween != null && FadeBlackShowTween.AnyTweenPlaying())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Shows the fade plane.
    /// </summary>
    public void ShowBlackFade(EventDelegate.Callback callback, bool isWhite = false)
    {
		// The plane is recoloured before every play, so a white fade does not carry over to a
		// later black one.
		Color newColor = isWhite ? Color.white : Color.black;
		FadePlane.color = newColor;

		if (callback != null)
        {
            FadeBlackShowTween.PlayWithCallback(callback, true);
        }
        else
        {
            FadeBlackShowTween.Play();
        }
    }

    /// <summary>
    /// Hides the fade plane.
    /// </summary>
    public void HideBlackFade(EventDelegate.Callback callback = null, bool isWhite = false)
    {
		Color newColor = isWhite ? Color.white : Color.black;

		FadePlane.color = newColor;
		if (callback != null)
        {
            FadeBlackHideTween.PlayWithCallback(callback, true);
        }
        else
        {
            FadeBlackHideTween.Play();
        }
    }

    /// <summary>
    /// Unity Update
    /// </summary>
    void Update()
    {

    }
}
