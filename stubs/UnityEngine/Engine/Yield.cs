// Stand-in for Unity's yield instructions: Coroutine, WaitForSeconds(Realtime), WaitForEndOfFrame, WaitUntil/While, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>Handle of a running coroutine; a coroutine that yields it waits until it ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour mOwner;
        internal readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
        internal IEnumerator mRoot;
        internal string mMethodName;
        internal object mWaitFor;
        internal int mYieldFrame;
        internal float mResumeTime;
        internal bool mDone;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A yield instruction that keeps the coroutine waiting while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float mWaitUntil = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (mWaitUntil < 0f)
                {
                    mWaitUntil = Time.realtimeSinceStartup + waitTime;
                }
                bool wait = Time.realtimeSinceStartup < mWaitUntil;
                if (!wait)
                {
                    mWaitUntil = -1f;
                }
                return wait;
            }
        }

        public override void Reset()
        {
            mWaitUntil = -1f;
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> mPredicate;

        public WaitUntil(Func<bool> predicate)
        {
            mPredicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !mPredicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> mPredicate;

        public WaitWhile(Func<bool> predicate)
        {
            mPredicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return mPredicate(); }
        }
    }

    /// <summary>An operation that completes on a later frame of the loop; coroutines can yield it.</summary>
    public class AsyncOperation : YieldInstruction
    {
        private bool mDone;
        private float mProgress;
        private Action<AsyncOperation> mCompleted;

        public bool isDone
        {
            get { return mDone; }
        }

        public float progress
        {
            get { return mDone ? 1f : mProgress; }
            internal set { mProgress = value; }
        }

        /// <summary>
        /// Held but never read here, so it changes no order of completion, unlike Unity, where it
        /// ranks queued async operations.
        /// </summary>
        public int priority { get; set; }

        /// <summary>
        /// Complete never checks this flag, so false holds nothing back; in Unity a scene load with
        /// it false waits at progress 0.9 with isDone false until it is set true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (mDone)
                {
                    value(this);
                }
                else
                {
                    mCompleted += value;
                }
            }
            remove { mCompleted -= value; }
        }

        /// <summary>Marks the operation done and fires completed.</summary>
        internal void Complete()
        {
            if (mDone)
            {
                return;
            }
            mDone = true;
            Action<AsyncOperation> cb = mCompleted;
            mCompleted = null;
            if (cb != null)
            {
                try
                {
                    cb(this);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
