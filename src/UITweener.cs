using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the UI tweens: moves one value of the target (or of its own object when no target is
/// set) from a start to an end value over duration seconds, after delay, on the frame loop, shaped
/// by animationCurve. A run of style Once ends, snaps to the end value and runs onFinished.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    public enum Style
    {
        Once,
        Loop,
        PingPong,
    }

    public RectTransform target;
    public Style style = Style.Once;
    public AnimationCurve animationCurve = DefaultCurve();
    public float delay;
    public float duration = 1f;
    /// <summary>
    /// UI tweens keep running while the game is paused (time scale 0).
    /// </summary>
    public bool ignoreTimeScale = true;
    public bool disableWhenFinished;

    /// <summary>
    /// Run each time a Once run ends.
    /// </summary>
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private float mElapsed;
    private bool mPlaying;
    private bool mForward = true;
    private bool mCached;

    /// <summary>
    /// The curve a new tween starts with: from 0 at the start to 1 at the end.
    /// </summary>
    private static AnimationCurve DefaultCurve()
    {
        AnimationCurve curve = new AnimationCurve();
        curve.AddKey(0f, 0f);
        curve.AddKey(1f, 1f);
        return curve;
    }

    public bool IsPlaying
    {
        get { return mPlaying; }
    }

    /// <summary>
    /// The transform the tween changes.
    /// </summary>
    protected Transform cachedTarget
    {
        get { return target != null ? target : transform; }
    }

    /// <summary>
    /// Looks up the components the tween drives on the current target; call after changing target.
    /// </summary>
    public void Cache()
    {
        mCached = true;
        OnCache();
    }

    protected virtual void OnCache()
    {
    }

    public void PlayForward()
    {
        Play(true);
    }

    /// <summary>
    /// Starts a run from the beginning in the given direction; the start value is applied once the
    /// delay has passed (or at once through ResetToBeginning).
    /// </summary>
    public void Play(bool forward)
    {
        if (!mCached)
        {
            Cache();
        }
        mForward = forward;
        mElapsed = 0f;
        mPlaying = true;
        enabled = true;
    }

    /// <summary>
    /// Applies the start value of the current direction and stops.
    /// </summary>
    public void ResetToBeginning()
    {
        mPlaying = false;
        mElapsed = 0f;
        Sample(mForward ? 0f : 1f);
    }

    /// <summary>
    /// Applies the value at factor 0 (the from value) and stops.
    /// </summary>
    public void ResetToZero()
    {
        mPlaying = false;
        mElapsed = 0f;
        Sample(0f);
    }

    /// <summary>
    /// Applies the end value of the current direction and stops, without running onFinished.
    /// </summary>
    public void End()
    {
        mPlaying = false;
        Sample(mForward ? 1f : 0f);
    }

    protected virtual void Update()
    {
        if (!mPlaying)
        {
            return;
        }

        mElapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        float time = mElapsed - delay;
        if (time < 0f)
        {
            return;
        }

        float factor = duration > 0f ? time / duration : 1f;
        switch (style)
        {
            case Style.Loop:
                factor = factor - Mathf.Floor(factor);
                break;
            case Style.PingPong:
                factor = Mathf.PingPong(factor, 1f);
                break;
            default:
                if (factor >= 1f)
                {
                    Finish();
                    return;
                }
                break;
        }
        Sample(mForward ? factor : 1f - factor);
    }

    private void Finish()
    {
        mPlaying = false;
        Sample(mForward ? 1f : 0f);
        if (disableWhenFinished)
        {
            enabled = false;
        }
        EventDelegate.Execute(onFinished);
    }

    /// <summary>
    /// Applies the value at the given point of the run (0 = from, 1 = to).
    /// </summary>
    public void Sample(float factor)
    {
        if (!mCached)
        {
            Cache();
        }
        float value = animationCurve != null && animationCurve.length > 0 ? animationCurve.Evaluate(factor) : factor;
        OnUpdate(value);
    }

    /// <summary>
    /// Applies the value for the curve-shaped factor (may leave 0..1 when the curve overshoots).
    /// </summary>
    protected abstract void OnUpdate(float factor);
}
