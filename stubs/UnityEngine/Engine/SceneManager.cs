// Stand-in for UnityEngine.SceneManagement: scenes are built by the registry in Internal.Player.Scenes (name -> builder).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.Internal;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    /// <summary>A loaded scene, by handle.</summary>
    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        public string name
        {
            get { return SceneManager.NameOf(m_Handle); }
        }

        public static bool operator ==(Scene lhs, Scene rhs)
        {
            return lhs.m_Handle == rhs.m_Handle;
        }

        public static bool operator !=(Scene lhs, Scene rhs)
        {
            return lhs.m_Handle != rhs.m_Handle;
        }

        public bool Equals(Scene other)
        {
            return m_Handle == other.m_Handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene && Equals((Scene)other);
        }

        public override int GetHashCode()
        {
            return m_Handle;
        }
    }

    /// <summary>
    /// Loads run at the end of a frame (LoadScene: the current one; LoadSceneAsync: the next one, the operation
    /// completes then). A single load destroys every root object not marked DontDestroyOnLoad, runs the scene's
    /// builder from Player.Scenes, then fires sceneLoaded and activeSceneChanged.
    /// </summary>
    public static class SceneManager
    {
        private sealed class Pending
        {
            internal string Name;
            internal LoadSceneMode Mode;
            internal AsyncOperation Operation;
            internal int RequestFrame;
        }

        private static readonly List<Pending> sPending = new List<Pending>();
        private static readonly Dictionary<int, string> sLoaded = new Dictionary<int, string>();
        private static int sNextHandle = 1;
        private static int sActive;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static string NameOf(int handle)
        {
            string name;
            return sLoaded.TryGetValue(handle, out name) ? name : string.Empty;
        }

        public static Scene GetActiveScene()
        {
            return new Scene(sActive);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!Known(sceneName))
            {
                return;
            }
            sPending.Add(new Pending { Name = sceneName, Mode = mode, RequestFrame = Time.frameCount - 1 });
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Known(sceneName))
            {
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            sPending.Add(new Pending { Name = sceneName, Mode = mode, Operation = op, RequestFrame = Time.frameCount });
            return op;
        }

        private static bool Known(string sceneName)
        {
            if (sceneName != null && Player.Scenes.ContainsKey(sceneName))
            {
                return true;
            }
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        /// <summary>Runs the loads that are due (called at the end of each frame).</summary>
        internal static void ProcessPending()
        {
            foreach (Pending p in sPending.ToArray())
            {
                if (p.RequestFrame >= Time.frameCount)
                {
                    continue;
                }
                if (p.Operation != null && !p.Operation.allowSceneActivation)
                {
                    p.Operation.progress = 0.9f;
                    continue;
                }
                sPending.Remove(p);
                DoLoad(p.Name, p.Mode);
                if (p.Operation != null)
                {
                    p.Operation.Complete();
                }
            }
        }

        private static void DoLoad(string name, LoadSceneMode mode)
        {
            Scene old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                foreach (Transform root in ObjectRegistry.Roots.ToArray())
                {
                    GameObject go = root.gameObject;
                    if (!Object.IsNull(go) && !go.mDontDestroyOnLoad && !go.mTemplate)
                    {
                        Lifecycle.DestroyNow(go);
                    }
                }
                sLoaded.Clear();
            }
            int handle = sNextHandle++;
            sLoaded[handle] = name;
            if (mode == LoadSceneMode.Single || sActive == 0)
            {
                sActive = handle;
                Time.levelLoadTime = Time.time;
            }
            Action build;
            if (Player.Scenes.TryGetValue(name, out build) && build != null)
            {
                Player.Build(build);
            }
            Scene scene = new Scene(handle);
            Raise(() =>
            {
                if (sceneLoaded != null)
                {
                    sceneLoaded(scene, mode);
                }
            });
            Raise(() =>
            {
                if (mode == LoadSceneMode.Single && activeSceneChanged != null)
                {
                    activeSceneChanged(old, scene);
                }
            });
        }

        /// <summary>Runs an event; an exception in a handler is logged, as Unity does.</summary>
        private static void Raise(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void Reset()
        {
            sPending.Clear();
            sLoaded.Clear();
            sActive = 0;
            sceneLoaded = null;
            activeSceneChanged = null;
        }
    }
}
