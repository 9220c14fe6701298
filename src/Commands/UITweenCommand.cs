using UnityEngine;

namespace Commands
{
public class UITweenCommand : Command
{
	// Private vars
	UITweenController tween;


	// Methods
	public UITweenCommand(float seconds, UITweenController tween)
		: base(seconds)
	{
		this.tween = tween;
	}

	public UITweenCommand(UITweenController tween) : this(0.0f, tween) { }


	protected override void Execute()
	{
		if (tween != null)
		{
			// Look for a non-looping to play with a callback
			if (tween.HasNonLoopingTween())
			{
				// Completion is tied to the non-looping tween's callback. A looping tween never
				// ends, so that case completes right away.
				tween.PlayWithCallback(OnTweenFinished, true);
			}
			// Otherwise, just play it and complete immediately
			else
			{
				tween.Play();
				OnTweenFinished();
			}
		}
		else
		{
			OnTweenFinished();
		}
	}


	void OnTweenFinished()
	{
		Complete();
	}


	public override void SkipToEnd()
	{
		SkipWait();
		if (tween != null)
		{
			// Play runs before ForceEnd so the tween reaches its end state even if it never
			// started.
			tween.Play();
			tween.ForceEnd();
		}
		Complete();
	}


	public override void Stop()
	{
		SkipWait();
		if (tween != null)
		{
			tween.StopAndReset();
		}
	}
}
}
