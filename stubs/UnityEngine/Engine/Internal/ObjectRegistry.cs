// Stand-in engine internals: the live objects, the root order and the FindObjectOfType searches.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Internal
{
    internal static class ObjectRegistry
    {
        /// <summary>Root transforms in creation (sibling) order.</summary>
        internal static readonly List<Transform> Roots = new List<Transform>();

        internal static void AddRoot(Transform t)
        {
            Roots.Add(t);
        }

        internal static void RemoveRoot(Transform t)
        {
            Roots.Remove(t);
        }

        internal static int RootIndex(Transform t)
        {
            return Roots.IndexOf(t);
        }

        internal static void Forget(Object o)
        {
            o.mDestroyed = true;
            Object.sLive.Remove(o);
        }

        /// <summary>Every GameObject in the scene (templates excluded), depth first from the roots.</summary>
        internal static IEnumerable<GameObject> GameObjects()
        {
            foreach (Transform root in Roots.ToArray())
            {
                if (root.gameObject.mTemplate || root.mDestroyed)
                {
                    continue;
                }
                foreach (GameObject go in Lifecycle.Subtree(root.gameObject))
                {
                    yield return go;
                }
            }
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
            {
                return GameObjects().Where(g => includeInactive || g.activeInHierarchy).Cast<Object>().ToList();
            }
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                List<Object> found = new List<Object>();
                foreach (GameObject go in GameObjects())
                {
                    if (!includeInactive && !go.activeInHierarchy)
                    {
                        continue;
                    }
                    foreach (Component c in go.mComponents)
                    {
                        if (!c.mDestroyed && type.IsInstanceOfType(c))
                        {
                            found.Add(c);
                        }
                    }
                }
                return found;
            }
            return Object.sLive.Where(o => !o.mDestroyed && type.IsInstanceOfType(o) && !(o is Component) && !(o is GameObject)).ToList();
        }
    }

    /// <summary>Finds a type by its short or full name in the loaded assemblies.</summary>
    internal static class TypeFinder
    {
        private static readonly Dictionary<string, Type> sCache = new Dictionary<string, Type>();

        internal static Type Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Type found;
            if (sCache.TryGetValue(name, out found))
            {
                return found;
            }
            foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = asm.GetType(name, false);
                if (t != null)
                {
                    found = t;
                    break;
                }
            }
            if (found == null)
            {
                foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try
                    {
                        types = asm.GetTypes();
                    }
                    catch (System.Reflection.ReflectionTypeLoadException e)
                    {
                        types = e.Types.Where(x => x != null).ToArray();
                    }
                    found = types.FirstOrDefault(x => x.Name == name && typeof(Object).IsAssignableFrom(x));
                    if (found != null)
                    {
                        break;
                    }
                }
            }
            sCache[name] = found;
            return found;
        }
    }
}
