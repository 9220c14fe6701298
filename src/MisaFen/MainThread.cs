using System;
using System.Collections;
using System.Collections.Generic;

namespace MisaFen
{
    /// <summary>
    /// Runs actions and coroutines queued from any thread (e.g. SDK callbacks) on the frame loop,
    /// in queue order, during the next Update.
    /// </summary>
    public class MainThread : Singleton<MainThread>
    {
        private readonly Queue<Action> mQueue = new Queue<Action>();

        public void Call(Action action)
        {
            if (action == null)
            {
                return;
            }
            lock (mQueue)
            {
                mQueue.Enqueue(action);
            }
        }

        /// <summary>
        /// Starts the coroutine on this object during the next Update.
        /// </summary>
        public void CallCoroutine(Func<IEnumerator> routine)
        {
            if (routine != null)
            {
                Call(() => StartCoroutine(routine()));
            }
        }

        void Update()
        {
            while (true)
            {
                Action action;
                lock (mQueue)
                {
                    if (mQueue.Count == 0)
                    {
                        return;
                    }
                    action = mQueue.Dequeue();
                }
                action();
            }
        }
    }
}
