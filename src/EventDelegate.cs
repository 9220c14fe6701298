using System;

/// <summary>
/// A callback kept in a tween's finished list (NGUI style): wraps a parameterless method and runs
/// it on Execute.
/// </summary>
public class EventDelegate
{
    public delegate void Callback();

    private Callback mCallback;

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    /// <summary>
    /// Runs the wrapped method; returns false if there is none.
    /// </summary>
    public bool Execute()
    {
        if (mCallback == null)
        {
            return false;
        }
        mCallback();
        return true;
    }

    /// <summary>
    /// Runs every delegate of the list; a delegate may change the list while it runs, so a copy is
    /// walked.
    /// </summary>
    public static void Execute(System.Collections.Generic.List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        EventDelegate[] copy = list.ToArray();
        foreach (EventDelegate del in copy)
        {
            if (del != null)
            {
                del.Execute();
            }
        }
    }
}
