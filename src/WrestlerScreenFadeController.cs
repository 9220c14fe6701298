/*
 * Drives a full-screen fade plane through two tween controllers, one that shows it and one that
 * hides it. ShowBlackFade and HideBlackFade set the plane colour to black or white. Each then
 * writes the given duration into every tween of its controller and plays that controller,
 * attaching the callback when one is given. IsAnimationActive reports whether either controller is
 * still playing a tween.
 */
using UnityEngine;

using MisaFen;

public class WrestlerScreenFadeController : Singleton<WrestlerScreenFadeController> {
	
	public UITweenController FadeBlackShowTween;
	public UITweenController FadeBlackHideTween;
	
	public UnityEngine.UI.Image FadePlane;
	
	void Start () {
	}
	
	public bool IsAnimationActive()
	{
		if(FadeBlackHideTween != null && FadeBlackHideTween.AnyTweenPlaying())
		{
			return true;
		}
		if(FadeBlackShowTween != null && FadeBlackShowTween.AnyTweenPlaying())
		{
			return true;	
		}

		return false;
	}
	
	#region public funcs
	public void ShowBlackFade(EventDelegate.Callback callback, bool isWhite = false, float duration = 0.5f)
	{
		Color targetColor;
		if (isWhite)
		{
			Color whiteColor = Color.white;

			FadePlane.color = whiteColor;
			targetColor = whiteColor;
		}	
		else
		{
			targetColor = Color.black;
		}
			
		this.FadePlane.color = targetColor;

		// The duration is rewritten on every call, so one call's value never carries over to the
		// next.
		for(int i = 0; i < FadeBlackShowTween.Tweens.Length; ++i)
		{
			FadeBlackShowTween.Tweens[i].duration = duration;
		}
		
		if(callback != null)
		{
			// SpawnWrestlerModel waits for this callback before it swaps models.
			FadeBlackShowTween.PlayWithCallback(callback, true);
		}
		else
		{
			FadeBlackShowTween.Play();
		}
	}
	
	public void HideBlackFade(EventDelegate.Callback callback = null, bool isWhite = false, float duration = 0.5f)
	{
		Color targetColor;
		if (isWhite)
		{
			Color whiteColor = Color.white;

			FadePlane.color = whiteColor;
			targetColor = whiteColor;
		}	
		else
		{
			targetColor = Color.black;
		}
		this.FadePlane.color = targetColor;
		for(int i = 0; i < FadeBlackHideTween.Tweens.Length; ++i)
		{
			FadeBlackHideTween.Tweens[i].duration = duration;
		}
		
		if(callback != null)
		{
			FadeBlackHideTween.PlayWithCallback(callback, true);
		}
		else
		{
			FadeBlackHideTween.Play();
		}
	}
	
	#endregion
	#region private properties
	#endregion
	#region private functions
	#endregion
	#region MonoBehaviour functions
	void Update () {
	
	}
	#endregion
}
