using UnityEngine;

public class UITabScreen : MonoBehaviour
{
	[SerializeField] private UITweenController introTween;
	[SerializeField] private UITweenController outroTween;

	/// <summary>
	/// Called once after the script component is added and prefab instantiated. Used for initialization and instantiation of prefabs.
	/// </summary>
	public virtual void Setup() { }

	/// <summary>
	/// Called once after the GameObject is destroyed. Used for removing or cleaning up object references.
	/// </summary>
	public virtual void Cleanup() { }

	/// <summary>
	/// Called any time new data is provided to populate the screen. Should only update the screen typically.
	/// </summary>
	public virtual void Populate(UIScreen.ScreenInfo info) { }

	/// <summary>
	/// Called once after an intro has been played. Will be called if no intro tween is available.
	/// </summary>
	public virtual void OnIntroFinished() { }

	/// <summary>
	/// Called anytime the tab screen becomes the active tab screen.
	/// </summary>
	public virtual void OnFocus() { }

	/// <summary>
	/// OnIntroFinished is always reached, either after the tween or at once when no intro tween is
	/// set.
	/// </summary>
	public virtual void Intro()
	{
		if (introTween != null)
		{
			introTween.PlayWithCallback(OnIntroFinished);
		}
		else
		{
			OnIntroFinished();
		}
	}

	/// <summary>
	/// The callback runs before Cleanup and before the GameObject is destroyed, so the caller can
	/// still clear its references to this screen.
	/// </summary>
	public virtual void Outro(EventDelegate.Callback onFinished)
	{
		if (outroTween != null)
		{
			outroTween.PlayWithCallback(() => OnOutroFinished(onFinished));
		}
		else
		{
			OnOutroFinished(onFinished);
		}
	}

	private void OnOutroFinished(EventDelegate.Callback callback)
	{
		if (callback != null) { callback(); }
		Cleanup();
		Destroy(gameObject);
	}

	/// <summary>
	/// The manager polls this to refuse opening or closing while either tween runs.
	/// </summary>
	public bool AnyTweenPlaying()
	{
		return (introTween != null && introTween.AnyTweenPlaying()) || (outroTween != null && outroTween.AnyTweenPlaying());
	}
}
