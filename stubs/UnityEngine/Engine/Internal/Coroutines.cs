// Stand-in engine internals: the coroutine scheduler (null, WaitForSeconds, end of frame, nested, async operations).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Internal
{
    internal static class Coroutines
    {
        private static readonly List<Coroutine> sRunning = new List<Coroutine>();

        internal static int Count
        {
            get { return sRunning.Count; }
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                Debug.LogError("Coroutine couldn't be started: the routine is null.");
                return null;
            }
            if (Object.IsNull(owner) || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (ReferenceEquals(owner, null) ? "null" : owner.name) + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.mOwner = owner;
            co.mRoot = routine;
            co.mMethodName = methodName;
            co.mStack.Push(routine);
            sRunning.Add(co);
            Step(co);
            return co;
        }

        /// <summary>Runs the coroutine until it yields something to wait for, or ends.</summary>
        private static void Step(Coroutine co)
        {
            while (!co.mDone)
            {
                IEnumerator top = co.mStack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.mOwner);
                    Finish(co);
                    return;
                }
                if (co.mDone)
                {
                    return;
                }
                if (!moved)
                {
                    co.mStack.Pop();
                    if (co.mStack.Count == 0)
                    {
                        Finish(co);
                        ResumeWaiters(co);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator && !(y is CustomYieldInstruction))
                {
                    co.mStack.Push((IEnumerator)y);
                    continue;
                }
                co.mWaitFor = y;
                co.mYieldFrame = Time.frameCount;
                WaitForSeconds wfs = y as WaitForSeconds;
                if (wfs != null)
                {
                    co.mResumeTime = Time.time + wfs.m_Seconds;
                }
                return;
            }
        }

        /// <summary>A coroutine that yielded the one just ended goes on in the same frame, as in Unity.</summary>
        private static void ResumeWaiters(Coroutine ended)
        {
            foreach (Coroutine waiter in sRunning.ToArray())
            {
                if (!waiter.mDone && ReferenceEquals(waiter.mWaitFor, ended) && waiter.mYieldFrame < Time.frameCount
                    && !Object.IsNull(waiter.mOwner) && waiter.mOwner.gameObject.activeInHierarchy)
                {
                    waiter.mWaitFor = null;
                    Step(waiter);
                }
            }
        }

        private static void Finish(Coroutine co)
        {
            co.mDone = true;
            co.mWaitFor = null;
            sRunning.Remove(co);
        }

        private static bool Ready(Coroutine co, bool endOfFrame)
        {
            object w = co.mWaitFor;
            if (w is WaitForEndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame || Time.frameCount <= co.mYieldFrame)
            {
                return false;
            }
            if (w is WaitForSeconds)
            {
                return Time.time >= co.mResumeTime;
            }
            Coroutine other = w as Coroutine;
            if (other != null)
            {
                return other.mDone;
            }
            CustomYieldInstruction custom = w as CustomYieldInstruction;
            if (custom != null)
            {
                try
                {
                    return !custom.keepWaiting;
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.mOwner);
                    return true;
                }
            }
            AsyncOperation op = w as AsyncOperation;
            if (op != null)
            {
                return op.isDone;
            }
            // Any other yielded value, WaitForFixedUpdate included, resumes on the first frame
            // after the yield in this stub, unlike Unity, which resumes a WaitForFixedUpdate after
            // the next fixed-update physics step.
            return true;
        }

        /// <summary>Resumes every coroutine whose wait is over (once per frame, and again at the end of the frame).</summary>
        internal static void Tick(bool endOfFrame)
        {
            foreach (Coroutine co in sRunning.ToArray())
            {
                if (co.mDone)
                {
                    continue;
                }
                if (Object.IsNull(co.mOwner) || !co.mOwner.gameObject.activeInHierarchy)
                {
                    Finish(co);
                    continue;
                }
                if (Ready(co, endOfFrame))
                {
                    co.mWaitFor = null;
                    Step(co);
                }
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in sRunning.ToArray())
            {
                if (ReferenceEquals(co.mOwner, owner) && ReferenceEquals(co.mRoot, routine))
                {
                    Finish(co);
                }
            }
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.mOwner, owner))
            {
                Finish(routine);
            }
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in sRunning.ToArray())
            {
                if (ReferenceEquals(co.mOwner, owner) && co.mMethodName == methodName)
                {
                    Finish(co);
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in sRunning.ToArray())
            {
                if (ReferenceEquals(co.mOwner, owner))
                {
                    Finish(co);
                }
            }
        }

        internal static void Reset()
        {
            foreach (Coroutine co in sRunning.ToArray())
            {
                Finish(co);
            }
        }
    }

    /// <summary>Invoke / InvokeRepeating by method name, on scaled time.</summary>
    internal static class Invokes
    {
        private sealed class Entry
        {
            internal MonoBehaviour Owner;
            internal string Method;
            internal float Due;
            internal float Rate;
        }

        private static readonly List<Entry> sEntries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string method, float delay, float rate)
        {
            sEntries.Add(new Entry { Owner = owner, Method = method, Due = Time.time + Math.Max(0f, delay), Rate = rate });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            sEntries.RemoveAll(e => ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return sEntries.Exists(e => ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method));
        }

        internal static void Tick()
        {
            foreach (Entry e in sEntries.ToArray())
            {
                if (!sEntries.Contains(e))
                {
                    continue;
                }
                if (Object.IsNull(e.Owner))
                {
                    sEntries.Remove(e);
                    continue;
                }
                if (e.Due > Time.time)
                {
                    continue;
                }
                if (e.Rate > 0f)
                {
                    e.Due += e.Rate;
                }
                else
                {
                    sEntries.Remove(e);
                }
                if (Messages.Find(e.Owner.GetType(), e.Method, 0) == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
                    continue;
                }
                Messages.Call(e.Owner, e.Method);
            }
        }

        internal static void Reset()
        {
            sEntries.Clear();
        }
    }
}
