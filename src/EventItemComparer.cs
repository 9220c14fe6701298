/*
 * Orders LimitedTimeEventItem values by GetPriority through a chain of compare functions. The
 * first non-zero result decides, and a reversed entry has its sign flipped.
 */
using System.Collections;
using System.Collections.Generic;
public class EventItemComparer : IComparer<LimitedTimeEventItem>
{
    private class SortFunction
    {
        public delegate int CompareFunction(LimitedTimeEventItem a, LimitedTimeEventItem b);

        public CompareFunction Function;
        public bool Reversed;

        public SortFunction(CompareFunction func, bool reversed)
        {
            Function = func;
            Reversed = reversed;
        }
    }
    List<SortFunction> mSortFunctions = new List<SortFunction>();
    public EventItemComparer()
    {
        // Priority compares b to a and Reversed flips that, so the net order is ascending:
        // priorities 1 and 5 give 5.CompareTo(1) = 1, flipped to -1, which puts 1 first.
        mSortFunctions.Add(new SortFunction(new SortFunction.CompareFunction(Priority), true));
    }

    public int Compare(LimitedTimeEventItem a, LimitedTimeEventItem b)
    {
        foreach (SortFunction func in mSortFunctions)
        {
            int result = func.Function.Invoke(a, b);
            if (result != 0)
            return func.Reversed ? -1 * result : result;
        }
        return 0;
    }
    private int Priority(LimitedTimeEventItem a, LimitedTimeEventItem b)
    {
        return b.GetPriority().CompareTo(a.GetPriority());
    }
}
