// Stand-in engine internals: Awake/OnEnable/OnDisable/OnDestroy in Unity's order, deferred builds, Destroy queue.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Internal
{
    internal static class Lifecycle
    {
        /// <summary>Every script ever added and not yet destroyed, in creation order (the loop walks it).</summary>
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();

        private static int sDeferDepth;
        private static readonly List<Component> sDeferred = new List<Component>();
        private static readonly HashSet<Component> sDeferredSet = new HashSet<Component>(ReferenceEqualityComparer.Instance);
        private static readonly List<Object> sDestroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<float, Object>> sTimedDestroys = new List<KeyValuePair<float, Object>>();

        // ---- adding ----

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true))
            {
                Component existing = go.GetComponent(type);
                if (existing != null)
                {
                    return null;
                }
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && !t.IsAbstract && go.GetComponent(t) == null)
                    {
                        go.AddComponent(t);
                    }
                }
            }
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            go.AttachComponent(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Behaviours.Add(mb);
            }
            if (sDeferDepth > 0)
            {
                sDeferred.Add(c);
                sDeferredSet.Add(c);
                return c;
            }
            Placeholders.Fill(c, true);
            Wake(c);
            return c;
        }

        /// <summary>From here until the matching EndDeferred, added components wait for Awake (as a scene or prefab loads).</summary>
        internal static void BeginDeferred()
        {
            sDeferDepth++;
        }

        /// <summary>Ends a deferred build: fills Inspector placeholders (when asked), then Awake/OnEnable in order.</summary>
        internal static void EndDeferred(bool fillPlaceholders)
        {
            sDeferDepth--;
            if (sDeferDepth > 0)
            {
                return;
            }
            List<Component> pending = new List<Component>(sDeferred);
            sDeferred.Clear();
            sDeferredSet.Clear();
            if (fillPlaceholders)
            {
                foreach (Component c in pending)
                {
                    Placeholders.Fill(c);
                }
            }
            foreach (Component c in pending)
            {
                if (!c.mDestroyed)
                {
                    Wake(c);
                }
            }
        }

        /// <summary>Awake (once) and OnEnable for a component whose object is active.</summary>
        internal static void Wake(Component c)
        {
            if (c.mDestroyed || sDeferredSet.Contains(c) || ReferenceEquals(c.mGameObject, null) || !c.mGameObject.activeInHierarchy)
            {
                return;
            }
            if (!c.mAwoken)
            {
                c.mAwoken = true;
                if (c is MonoBehaviour)
                {
                    Messages.Call(c, "Awake");
                }
            }
            Behaviour b = c as Behaviour;
            if (b != null && b.enabled && !c.mEnabledCalled && !c.mDestroyed && c.mGameObject.activeInHierarchy)
            {
                c.mEnabledCalled = true;
                if (c is MonoBehaviour)
                {
                    Messages.Call(c, "OnEnable");
                }
            }
        }

        private static void Sleep(Component c)
        {
            if (c.mEnabledCalled)
            {
                c.mEnabledCalled = false;
                if (c is MonoBehaviour)
                {
                    Messages.Call(c, "OnDisable");
                }
            }
        }

        // ---- activation ----

        internal static IEnumerable<GameObject> Subtree(GameObject go)
        {
            List<GameObject> result = new List<GameObject>();
            Collect(go.transform, result);
            return result;
        }

        private static void Collect(Transform t, List<GameObject> result)
        {
            result.Add(t.gameObject);
            foreach (Transform c in t.mChildren.ToArray())
            {
                Collect(c, result);
            }
        }

        internal static List<GameObject> ActiveSubtree(GameObject go)
        {
            return Subtree(go).Where(g => g.activeInHierarchy).ToList();
        }

        internal static void Activate(GameObject go)
        {
            foreach (GameObject g in Subtree(go))
            {
                if (!g.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in g.mComponents.ToArray())
                {
                    Wake(c);
                }
            }
        }

        internal static void Deactivate(List<GameObject> wasActive)
        {
            foreach (GameObject g in wasActive)
            {
                if (g.activeInHierarchy || g.mDestroyed)
                {
                    continue;
                }
                foreach (Component c in g.mComponents.ToArray())
                {
                    Sleep(c);
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null)
                    {
                        Coroutines.StopAll(mb);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.mDestroyed || ReferenceEquals(b.mGameObject, null))
            {
                return;
            }
            if (b.enabled)
            {
                Wake(b);
            }
            else
            {
                Sleep(b);
            }
        }

        // ---- lookups ----

        internal static IEnumerable<Component> InChildren(GameObject go, Type type, bool includeInactive)
        {
            foreach (GameObject g in Subtree(go))
            {
                if (!includeInactive && !g.activeInHierarchy && !g.mTemplate && !g.transform.root.gameObject.mTemplate)
                {
                    continue;
                }
                foreach (Component c in g.mComponents)
                {
                    if (!c.mDestroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static IEnumerable<Component> InParent(GameObject go, Type type, bool includeInactive)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                GameObject g = t.gameObject;
                if (!includeInactive && !g.activeInHierarchy && !g.transform.root.gameObject.mTemplate)
                {
                    continue;
                }
                foreach (Component c in g.mComponents)
                {
                    if (!c.mDestroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        // ---- destroying ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (delay > 0f)
            {
                sTimedDestroys.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
                return;
            }
            if (!obj.mDestroyPending)
            {
                obj.mDestroyPending = true;
                sDestroyQueue.Add(obj);
            }
        }

        /// <summary>Moves due delayed destroys to the queue, then destroys the queue (end of frame).</summary>
        internal static void FlushDestroys()
        {
            for (int i = sTimedDestroys.Count - 1; i >= 0; i--)
            {
                if (sTimedDestroys[i].Key <= Time.time)
                {
                    Object o = sTimedDestroys[i].Value;
                    sTimedDestroys.RemoveAt(i);
                    if (!Object.IsNull(o))
                    {
                        QueueDestroy(o, 0f);
                    }
                }
            }
            while (sDestroyQueue.Count > 0)
            {
                Object[] batch = sDestroyQueue.ToArray();
                sDestroyQueue.Clear();
                foreach (Object o in batch)
                {
                    DestroyNow(o);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.mDestroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null)
            {
                List<GameObject> tree = Subtree(go).ToList();
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.mComponents.ToArray())
                    {
                        Sleep(c);
                    }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.mComponents.ToArray())
                    {
                        FinishComponent(c);
                    }
                }
                go.transform.DetachFromParentForDestroy();
                foreach (GameObject g in tree)
                {
                    ObjectRegistry.Forget(g);
                }
                return;
            }
            Component comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                Sleep(comp);
                FinishComponent(comp);
                if (!ReferenceEquals(comp.mGameObject, null))
                {
                    comp.mGameObject.mComponents.Remove(comp);
                }
                return;
            }
            ObjectRegistry.Forget(obj);
        }

        private static void FinishComponent(Component c)
        {
            if (c.mDestroyed)
            {
                return;
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb, null);
                if (c.mAwoken)
                {
                    Messages.Call(c, "OnDestroy");
                }
                Behaviours.Remove(mb);
            }
            ObjectRegistry.Forget(c);
        }

        internal static void Reset()
        {
            sDestroyQueue.Clear();
            sTimedDestroys.Clear();
            sDeferred.Clear();
            sDeferredSet.Clear();
            sDeferDepth = 0;
        }
    }
}
