using System.Collections.Generic;
using MisaFen;
using UnityEngine;

/// <summary>
/// Plays the UITweeners on its object together. A run completes when every non-looping tween has
/// finished; then the callbacks given to PlayWithCallback (once) and OnFinished (each run) are run,
/// so that a sequence waiting on the tween goes on.
/// </summary>
public class UITweenController : MonoBehaviour
{
    public delegate void ParamCallback(object param);

    /// <summary>
    /// Kept as a flag: the host has no pointer input to block while the tween runs.
    /// </summary>
    public bool DisableInput = true;
    /// <summary>
    /// Play activates the object first if it is inactive, so that the run can progress.
    /// </summary>
    public bool EnableOnPlayIfDisabled = true;
    /// <summary>
    /// Play applies every tween's start value at once, before any delay.
    /// </summary>
    public bool ResetOnPlay;
    /// <summary>
    /// Played through the sound player by Play(true).
    /// </summary>
    public AudioClip PlaySound;

    /// <summary>
    /// Run each time a run completes.
    /// </summary>
    public List<EventDelegate> OnFinished = new List<EventDelegate>();

    [SerializeField]
    private UITweener[] tweens;

    private bool mRunning;
    private readonly List<EventDelegate.Callback> mPendingCallbacks = new List<EventDelegate.Callback>();

    /// <summary>
    /// The tweens this controller plays: the assigned list, or else the tweens on its own object.
    /// </summary>
    public UITweener[] Tweens
    {
        get
        {
            if (tweens != null && tweens.Length > 0)
            {
                return tweens;
            }
            return GetComponents<UITweener>();
        }
        set
        {
            tweens = value;
        }
    }

    public void Play()
    {
        if (EnableOnPlayIfDisabled && !gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        UITweener[] list = Tweens;
        foreach (UITweener tween in list)
        {
            if (tween == null)
            {
                continue;
            }
            tween.Play(true);
            if (ResetOnPlay)
            {
                tween.Sample(0f);
            }
        }
        mRunning = true;

        // A run that can't progress on the frame loop (nothing to wait for, or the object is not
        // in an active hierarchy) ends at once, so callers waiting on it go on.
        if (!gameObject.activeInHierarchy || !HasNonLoopingTween())
        {
            if (!gameObject.activeInHierarchy)
            {
                SnapToEnd();
            }
            Complete();
        }
    }

    /// <summary>
    /// Plays, with PlaySound when playSounds is set.
    /// </summary>
    public void Play(bool playSounds)
    {
        if (playSounds && PlaySound != null && LORNETIASoundPlayer.HasInstance)
        {
            LORNETIASoundPlayer.Instance.PlayOneShot(PlaySound);
        }
        Play();
    }

    /// <summary>
    /// Plays and runs the callback once when this run completes. With resetToBeginning the start
    /// values are applied at once.
    /// </summary>
    public void PlayWithCallback(EventDelegate.Callback callback, bool resetToBeginning = false)
    {
        if (callback != null)
        {
            mPendingCallbacks.Add(callback);
        }
        if (resetToBeginning)
        {
            ResetToBeginning();
        }
        Play();
    }

    /// <summary>
    /// Plays and runs the callback with the given value once when this run completes.
    /// </summary>
    public void PlayWithCallbackAndParam(ParamCallback callback, object param)
    {
        PlayWithCallback(() =>
        {
            if (callback != null)
            {
                callback(param);
            }
        });
    }

    public bool HasNonLoopingTween()
    {
        foreach (UITweener tween in Tweens)
        {
            if (tween != null && tween.style == UITweener.Style.Once)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True while a tween of this controller is running (a disabled tween does not count).
    /// </summary>
    public bool AnyTweenPlaying()
    {
        foreach (UITweener tween in Tweens)
        {
            if (tween != null && tween.IsPlaying && tween.isActiveAndEnabled)
            {
                return true;
            }
        }
        return false;
    }

    private bool AnyNonLoopingTweenPlaying()
    {
        foreach (UITweener tween in Tweens)
        {
            if (tween != null && tween.style == UITweener.Style.Once && tween.IsPlaying && tween.isActiveAndEnabled)
            {
                return true;
            }
        }
        return false;
    }

    private void LateUpdate()
    {
        if (mRunning && !AnyNonLoopingTweenPlaying())
        {
            Complete();
        }
    }

    /// <summary>
    /// Snaps every tween to its end value and completes the run (its callbacks run).
    /// </summary>
    public void End()
    {
        SnapToEnd();
        mRunning = true;
        Complete();
    }

    /// <summary>
    /// Snaps every tween to its end value and stops; the callbacks given to PlayWithCallback are
    /// dropped, OnFinished runs if a run was going.
    /// </summary>
    public void ForceEnd()
    {
        SnapToEnd();
        mPendingCallbacks.Clear();
        Complete();
    }

    /// <summary>
    /// Stops and puts every tween back to its start value; callbacks still waiting are dropped.
    /// </summary>
    public void StopAndReset()
    {
        mRunning = false;
        mPendingCallbacks.Clear();
        ResetToBeginning();
    }

    /// <summary>
    /// Puts every tween back to its start value (stopping it).
    /// </summary>
    public void ResetToBeginning()
    {
        foreach (UITweener tween in Tweens)
        {
            if (tween != null)
            {
                tween.ResetToBeginning();
            }
        }
    }

    private void SnapToEnd()
    {
        foreach (UITweener tween in Tweens)
        {
            if (tween != null)
            {
                tween.End();
            }
        }
    }

    private void Complete()
    {
        if (!mRunning)
        {
            return;
        }
        mRunning = false;

        // Taken out first: a callback may play this controller again with a new callback.
        EventDelegate.Callback[] callbacks = mPendingCallbacks.ToArray();
        mPendingCallbacks.Clear();
        foreach (EventDelegate.Callback callback in callbacks)
        {
            callback();
        }
        EventDelegate.Execute(OnFinished);
    }
}
