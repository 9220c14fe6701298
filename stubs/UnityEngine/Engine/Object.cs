// Stand-in for UnityEngine.Object: identity, names, Instantiate/Destroy and Unity's "destroyed equals null".
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Base of every engine object. A destroyed object compares equal to null.</summary>
    public class Object
    {
        private static int sNextId = 1;
        /// <summary>Every object not destroyed (by reference: destroyed objects compare equal to each other).</summary>
        internal static readonly HashSet<Object> sLive = new HashSet<Object>(ReferenceEqualityComparer.Instance);

        private string mName;
        private int mInstanceId;
        internal bool mDestroyed;
        internal bool mDestroyPending;

        public Object()
        {
            mInstanceId = sNextId++;
            mName = string.Empty;
            sLive.Add(this);
        }

        public virtual string name
        {
            // Reading the name of a destroyed object still gives the stored name in this stub,
            // unlike Unity, which throws MissingReferenceException.
            get { return mName; }
            set { mName = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return mInstanceId;
        }

        public override int GetHashCode()
        {
            return mInstanceId;
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object))
            {
                return false;
            }
            return CompareObjects(this, o);
        }

        public override string ToString()
        {
            return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";
        }

        /// <summary>Unity's error for using a destroyed object.</summary>
        internal void ThrowIfDestroyed()
        {
            if (mDestroyed)
            {
                throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
            }
        }

        internal static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.mDestroyed;
        }

        private static bool CompareObjects(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull && bNull)
            {
                return true;
            }
            if (aNull || bNull)
            {
                return false;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y)
        {
            return CompareObjects(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !CompareObjects(x, y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original)
        {
            return Internal.Cloner.Clone(original, null, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Internal.Cloner.Clone(original, parent, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Internal.Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Internal.Cloner.Clone(original, null, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Internal.Cloner.Clone(original, parent, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Internal.Cloner.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Internal.Cloner.Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Internal.Cloner.Clone(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Internal.Cloner.Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Internal.Cloner.Clone(original, parent, true, position, rotation);
        }

        /// <summary>Copy of a non-GameObject asset (material, scriptable object, ...).</summary>
        internal Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.mInstanceId = sNextId++;
            copy.mDestroyed = false;
            copy.mDestroyPending = false;
            Internal.Serialized.UnshareCollections(copy);
            sLive.Add(copy);
            return copy;
        }

        // ---- Destroy ----

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }
            Internal.Lifecycle.QueueDestroy(obj, t);
        }

        [Obsolete("use Object.Destroy instead.")]
        public static void DestroyObject(Object obj)
        {
            Destroy(obj, 0f);
        }

        [Obsolete("use Object.Destroy instead.")]
        public static void DestroyObject(Object obj, float t)
        {
            Destroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            Internal.Lifecycle.DestroyNow(obj);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            // allowDestroyingAssets is ignored here, so assets go the same way as scene objects;
            // Unity refuses to destroy an asset unless it is true.
            DestroyImmediate(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (ReferenceEquals(go, null))
            {
                Component c = target as Component;
                if (!ReferenceEquals(c, null))
                {
                    go = c.gameObject;
                }
            }
            if (!IsNull(go))
            {
                go.transform.root.gameObject.mDontDestroyOnLoad = true;
            }
        }

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        }

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            return (T)Internal.ObjectRegistry.FindAll(typeof(T), includeInactive).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return Internal.ObjectRegistry.FindAll(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public static Object FindObjectOfType(Type type)
        {
            return Internal.ObjectRegistry.FindAll(type, false).FirstOrDefault();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            // as Unity: the array's element type is the asked type, so callers may cast it
            Object[] found = Internal.ObjectRegistry.FindAll(type, false).ToArray();
            Object[] typed = (Object[])Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Length);
            Array.Copy(found, typed, found.Length);
            return typed;
        }
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }
}
