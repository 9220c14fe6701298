// Stand-in engine: the frame loop the console host and the tests drive, the scene registry and the run settings.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine.Internal
{
    /// <summary>
    /// Drives the stand-in: one call of RunFrame is one Unity frame. Order in a frame: main-thread posts
    /// (finished web requests), Start of new scripts, FixedUpdate, Update, Invoke, coroutines, LateUpdate,
    /// end-of-frame coroutines, Destroy queue, pending scene loads.
    /// </summary>
    public static class Player
    {
        private static readonly ConcurrentQueue<Action> sPosted = new ConcurrentQueue<Action>();
        private static readonly Stopwatch sWatch = Stopwatch.StartNew();
        private static double sPacedUntil;

        /// <summary>Scene name -> action that creates the scene's root objects (filled by the host or a test).</summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();

        /// <summary>Seconds per frame; null means 1/Application.targetFrameRate (30 when unset).</summary>
        public static float? FrameStep { get; set; }

        /// <summary>When true each frame waits for the wall clock, and realtimeSinceStartup is the wall clock.</summary>
        public static bool RealTimePacing { get; set; }

        internal static float RealtimeSinceStartup()
        {
            return RealTimePacing ? (float)sWatch.Elapsed.TotalSeconds : Time.unscaledTime;
        }

        /// <summary>Queues work for the main thread; it runs at the start of the next frame.</summary>
        public static void Post(Action action)
        {
            sPosted.Enqueue(action);
        }

        internal static float CurrentStep
        {
            get
            {
                if (FrameStep.HasValue)
                {
                    return FrameStep.Value;
                }
                int fps = Application.targetFrameRate;
                return fps > 0 ? 1f / fps : 1f / 30f;
            }
        }

        /// <summary>The thread that runs the frames (0 before the first frame).</summary>
        internal static int MainThreadId { get; private set; }

        public static void RunFrame()
        {
            MainThreadId = Environment.CurrentManagedThreadId;
            float step = CurrentStep;
            if (RealTimePacing)
            {
                sPacedUntil = Math.Max(sPacedUntil, sWatch.Elapsed.TotalSeconds) ;
                double wait = sPacedUntil + step - sWatch.Elapsed.TotalSeconds;
                if (wait > 0)
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
                sPacedUntil += step;
            }
            Time.frameCount++;
            Time.unscaledDeltaTime = step;
            Time.unscaledTime += step;
            Time.deltaTime = step * Time.timeScale;
            Time.time += Time.deltaTime;

            MonoBehaviour[] scripts = Lifecycle.Behaviours.ToArray();
            foreach (MonoBehaviour mb in scripts)
            {
                if (!mb.mStarted && mb.mAwoken && mb.isActiveAndEnabled)
                {
                    mb.mStarted = true;
                    object r = Messages.Call(mb, "Start");
                    System.Collections.IEnumerator e = r as System.Collections.IEnumerator;
                    if (e != null && !mb.mDestroyed)
                    {
                        mb.StartCoroutine(e);
                    }
                }
            }
            // completions posted by other threads (web replies, async loads): after the Starts, as
            // the engine calls a new script's Start before anything else of its first frame
            Action posted;
            while (sPosted.TryDequeue(out posted))
            {
                try
                {
                    posted();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            CallAll("FixedUpdate");
            CallAll("Update");
            Invokes.Tick();
            Coroutines.Tick(false);
            CallAll("LateUpdate");
            Coroutines.Tick(true);
            Lifecycle.FlushDestroys();
            SceneManagement.SceneManager.ProcessPending();
        }

        private static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in Lifecycle.Behaviours.ToArray())
            {
                if (mb.mStarted && mb.isActiveAndEnabled && mb.mEnabledCalled)
                {
                    if (Messages.Find(mb.GetType(), message, 0) != null)
                    {
                        Messages.Call(mb, message);
                    }
                }
            }
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !Application.sQuitRequested; i++)
            {
                RunFrame();
            }
        }

        /// <summary>Runs frames until the condition holds (checked before each frame); false if maxFrames ran out.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                RunFrame();
            }
            return condition();
        }

        /// <summary>Runs frames for the given seconds of game time (unscaled).</summary>
        public static void RunSeconds(float seconds)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end && !Application.sQuitRequested)
            {
                RunFrame();
            }
        }

        /// <summary>Creates objects as a scene load does: Awake/OnEnable after the build, Inspector placeholders filled.</summary>
        public static void Build(Action build)
        {
            Lifecycle.BeginDeferred();
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                Lifecycle.EndDeferred(true);
            }
        }

        /// <summary>For tests: destroys every object (DontDestroyOnLoad ones too) and clears the stand-in's state.</summary>
        public static void ResetAll()
        {
            // objects that an OnDisable/OnDestroy creates on the way (a singleton's Instance) go too
            for (int pass = 0; pass < 10 && ObjectRegistry.Roots.Exists(root => !root.mDestroyed); pass++)
            {
                foreach (Transform root in ObjectRegistry.Roots.ToArray())
                {
                    if (!root.mDestroyed)
                    {
                        Lifecycle.DestroyNow(root.gameObject);
                    }
                }
            }
            ObjectRegistry.Roots.Clear();
            Object.sLive.Clear();
            Lifecycle.Behaviours.Clear();
            Lifecycle.Reset();
            Coroutines.Reset();
            Invokes.Reset();
            Action ignored;
            while (sPosted.TryDequeue(out ignored))
            {
            }
            Time.Reset();
            SceneManagement.SceneManager.Reset();
            Application.Reset();
            Resources.Reset();
            PlayerPrefs.Reload();
            sPacedUntil = 0;
        }
    }
}
