/*
 * Keeps one counter per StackCountType, indexed by the position of the type's highest set bit.
 * Subscribers register under a bitmask of types. Whenever a type in their mask changes, they
 * receive the sum of all counts in that mask, and on subscribing they get the current sum at once.
 */
using System;
using System.Collections.Generic;
using MisaFen;

/// <summary>
/// Handles the values of stack counts for buttons and views in the game.
/// </summary>
public class StackCountManager : Singleton<StackCountManager>
{
    /// <summary>
    /// Counts right shifts until the value reaches zero: 8 gives 3, 2 gives 1, and both 1 and 0
    /// give 0.
    /// </summary>
    private static int GetIndex(StackCountType type)
    {
        int bits = (int)type;
        int index = 0;
        while ((bits >>= 1) > 0)
            index++;
        return index;
    }

    /// <summary>
    /// Stack count value indexed by StackCountType power of two.
    /// </summary>
    private int[] StackCounts = new int[Enum.GetValues(typeof(StackCountType)).Length];

    /// <summary>
    /// Holder for registered OnChanged callbacks.
    /// <remarks>Key value of dictionary corresponds to combined StackCountType values</remarks>
    /// </summary>
    private Dictionary<int, Action<int>> OnStackCountChangedEvents = new Dictionary<int, Action<int>>();

    public int Get(StackCountType type)
    {
        // A negative stored count reads as 1.
        return StackCounts[GetIndex(type)] < 0 ? 1 : StackCounts[GetIndex(type)];
    }
    public int Get(int types)
    {
        int value = 0;
        // Sums every type whose bit is in the mask, e.g. 0b101 adds the counts at indexes 0 and 2.
        // A type with value 0 never matches.
        foreach (StackCountType type in Enum.GetValues(typeof(StackCountType)))
        {
            if (((int)type & types) > 0)
            {
                value += Get(type);
            }
        }
        return value;
    }

    public void Set(StackCountType type, int newCount)
    {
        // The comparison uses Get, so a stored negative count, which reads as 1, is left unchanged
        // and no event fires when newCount is 1.
        if (Get(type) == newCount) return;
        StackCounts[GetIndex(type)] = newCount;

        DispatchChangedEvent(type);
    }

    public void Increment(StackCountType type, int delta = 1)
    {
        // Dispatches even when delta is 0.
        StackCounts[GetIndex(type)] += delta; 

        DispatchChangedEvent(type);
    }

    private void DispatchChangedEvent(StackCountType changedType)
    {
        var value = (int)changedType;
        foreach (var dict in OnStackCountChangedEvents)
        {
            // Every mask that shares a bit with the changed type is sent its recomputed total.
            if (dict.Value != null && (dict.Key & value) > 0)
            {
                dict.Value(Get(dict.Key));
            }
        }
    }

    public void SubscribeToChanged(StackCountType type, Action<int> callback)
    {
        SubscribeToChanged((int)type, callback);
    }
    public void SubscribeToChanged(int types, Action<int> callback)
    {
        if (OnStackCountChangedEvents.ContainsKey(types))
        {
            // Callbacks on the same mask share one combined delegate. Different masks with
            // overlapping bits are separate entries, and each is notified.
            OnStackCountChangedEvents[types] += callback;
        }
        else
        {
            OnStackCountChangedEvents.Add(types, callback);
        }
        callback(Get(types));
    }

    public void UnsubscribeFromChanged(StackCountType type, Action<int> callback)
    {
        UnsubscribeFromChanged((int)type,callback);
    }
    public void UnsubscribeFromChanged(int types, Action<int> callback)
    {
        if (OnStackCountChangedEvents.ContainsKey(types))
        {
            // Removing the last callback leaves a null delegate under the key, which
            // DispatchChangedEvent skips.
            OnStackCountChangedEvents[types] -= callback;
        }
    }
}
