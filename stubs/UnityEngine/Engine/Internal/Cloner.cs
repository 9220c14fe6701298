// Stand-in engine internals: Instantiate (deep clone of an object tree) and the Inspector placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Internal
{
    internal static class Serialized
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Assembly sEngine = typeof(Object).Assembly;
        private static readonly Dictionary<Type, List<FieldInfo>> sCache = new Dictionary<Type, List<FieldInfo>>();

        internal static bool IsEngineType(Type t)
        {
            return t.Assembly == sEngine;
        }

        /// <summary>Fields Unity would serialize on a script: public or [SerializeField], not [NonSerialized], not static/readonly.</summary>
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
            {
                return false;
            }
            // Only modifiers and attributes are checked: Unity also leaves out public fields whose
            // type it cannot serialize, such as a Dictionary, an interface or a multi-dimensional
            // array, but those pass here.
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        /// <summary>All instance fields from the type up to (not including) Component / Object / stop.</summary>
        internal static List<FieldInfo> Fields(Type type)
        {
            List<FieldInfo> list;
            if (sCache.TryGetValue(type, out list))
            {
                return list;
            }
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                list.AddRange(t.GetFields(Flags));
            }
            sCache[type] = list;
            return list;
        }

        internal static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t != typeof(string)
                && !typeof(Delegate).IsAssignableFrom(t) && (t.IsSerializable || t.IsDefined(typeof(SerializableAttribute), false))
                && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        /// <summary>A [Serializable] struct of the game's: Unity serializes it field by field, references too.</summary>
        internal static bool IsSerializableStruct(Type t)
        {
            return t.IsValueType && !t.IsPrimitive && !t.IsEnum && !IsEngineType(t) && t.Assembly != typeof(object).Assembly
                && t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        /// <summary>A shallow copy of a collection (array, List, Dictionary, HashSet, ...), or null if v is none.</summary>
        internal static object CopyCollection(object v)
        {
            Array arr = v as Array;
            if (arr != null)
            {
                return arr.Clone();
            }
            Type t = v.GetType();
            if (!(v is IEnumerable) || v is string || !t.IsGenericType || t.Namespace != "System.Collections.Generic")
            {
                return null;
            }
            foreach (ConstructorInfo c in t.GetConstructors())
            {
                ParameterInfo[] ps = c.GetParameters();
                if (ps.Length == 1 && !ps[0].ParameterType.IsValueType && ps[0].ParameterType.IsAssignableFrom(t))
                {
                    return c.Invoke(new[] { v });
                }
            }
            return null;
        }

        /// <summary>After a MemberwiseClone: gives the copy its own collections.</summary>
        internal static void UnshareCollections(object copy)
        {
            for (Type t = copy.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (f.IsStatic || f.FieldType.IsValueType)
                    {
                        continue;
                    }
                    object v = f.GetValue(copy);
                    if (v == null)
                    {
                        continue;
                    }
                    object c = v is Events.UnityEventBase ? Activator.CreateInstance(v.GetType(), true) : CopyCollection(v);
                    if (c != null)
                    {
                        f.SetValue(copy, c);
                    }
                }
            }
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject srcGo = original as GameObject;
            Component srcComp = original as Component;
            if (srcGo == null && srcComp == null)
            {
                Object asset = original.CloneAsset();
                asset.name = original.name + "(Clone)";
                return asset;
            }
            if (srcGo == null)
            {
                srcGo = srcComp.gameObject;
            }
            bool fromTemplate = srcGo.transform.root.gameObject.mTemplate;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone;
            Lifecycle.BeginDeferred();
            try
            {
                clone = CloneTree(srcGo, map, pairs);
                clone.name = srcGo.name + "(Clone)";
                foreach (KeyValuePair<Component, Component> p in pairs)
                {
                    CopyFields(p.Key, p.Value, map);
                }
                if (parent != null)
                {
                    clone.transform.SetParent(parent, worldSpace);
                }
                if (position.HasValue)
                {
                    clone.transform.position = position.Value;
                }
                if (rotation.HasValue)
                {
                    clone.transform.rotation = rotation.Value;
                }
            }
            finally
            {
                Lifecycle.EndDeferred(fromTemplate);
            }
            if (srcComp != null)
            {
                object mapped;
                return map.TryGetValue(srcComp, out mapped) ? (Object)mapped : null;
            }
            return clone;
        }

        private static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject dst = new GameObject(src.name);
            dst.mActiveSelf = src.mActiveSelf;
            dst.tag = src.tag;
            dst.layer = src.layer;
            map[src] = dst;
            Transform st = src.transform;
            Transform dt = dst.transform;
            map[st] = dt;
            dt.localPosition = st.localPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
            RectTransform sr = st as RectTransform;
            RectTransform dr = dt as RectTransform;
            if (sr != null && dr != null)
            {
                dr.anchorMin = sr.anchorMin;
                dr.anchorMax = sr.anchorMax;
                dr.pivot = sr.pivot;
                dr.sizeDelta = sr.sizeDelta;
            }
            foreach (Component c in src.mComponents.ToArray())
            {
                if (c is Transform || c.mDestroyed)
                {
                    continue;
                }
                Component nc = dst.GetComponent(c.GetType());
                if (nc == null || map.ContainsKey(nc) || nc.GetType() != c.GetType())
                {
                    nc = Lifecycle.AddComponent(dst, c.GetType());
                }
                if (nc == null)
                {
                    continue;
                }
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (Transform child in st.mChildren.ToArray())
            {
                GameObject cc = CloneTree(child.gameObject, map, pairs);
                cc.transform.SetParent(dt, false);
            }
            return dst;
        }

        private static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Serialized.Fields(src.GetType()))
            {
                bool engine = Serialized.IsEngineType(f.DeclaringType);
                if (f.IsStatic || f.IsLiteral || (!engine && !Serialized.IsSerialized(f)))
                {
                    continue;
                }
                if (f.IsInitOnly && !engine)
                {
                    continue;
                }
                if (f.FieldType == typeof(bool) && engine && f.DeclaringType == typeof(Behaviour))
                {
                    continue;
                }
                object v = f.GetValue(src);
                f.SetValue(dst, CopyValue(v, map, engine, 0));
            }
            dst.mPrefabNulls = src.mPrefabNulls;
            Behaviour sb = src as Behaviour;
            Behaviour db = dst as Behaviour;
            if (sb != null && db != null && !sb.enabled)
            {
                db.enabled = false;
            }
        }

        private static object CopyValue(object v, Dictionary<object, object> map, bool engineField, int depth)
        {
            if (v == null)
            {
                return null;
            }
            Object o = v as Object;
            if (!ReferenceEquals(o, null))
            {
                object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : v;
            }
            Type t = v.GetType();
            // Past depth 6 the value is no longer copied, and the clone shares the original's
            // instance; Unity's serializer copies custom classes inline, so its copies never share
            // them.
            if ((t.IsValueType && !Serialized.IsSerializableStruct(t)) || v is string || depth > 6)
            {
                return v;
            }
            if (v is Events.UnityEventBase)
            {
                return Activator.CreateInstance(t, true);
            }
            Array arr = v as Array;
            if (arr != null)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                {
                    copy.SetValue(CopyValue(arr.GetValue(i), map, engineField, depth + 1), i);
                }
                return copy;
            }
            if (Serialized.IsList(t))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v)
                {
                    copy.Add(CopyValue(item, map, engineField, depth + 1));
                }
                return copy;
            }
            if (engineField)
            {
                return Serialized.CopyCollection(v) ?? v;
            }
            if (Serialized.IsSerializableClass(t) || Serialized.IsSerializableStruct(t))
            {
                // a struct comes boxed anew by GetValue: its copy is filled in place
                object copy = t.IsValueType ? v : Activator.CreateInstance(t, true);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!f.IsNotSerialized && !f.IsInitOnly)
                    {
                        f.SetValue(copy, CopyValue(f.GetValue(v), map, false, depth + 1));
                    }
                }
                return copy;
            }
            // A serialized field of a type Unity does not serialize, such as a Dictionary, ends
            // here, and the clone gets the original's very instance; Unity's Instantiate would not
            // carry that value over.
            return v;
        }
    }

    /// <summary>
    /// What the Inspector would have set: a serialized field of a component or GameObject type left null gets its own
    /// blank object (a child named after the field, with the component added), one level deep; an engine asset field (sprite, material,
    /// clip, mixer, ...) a blank asset; arrays and lists come empty, strings empty, [Serializable] classes
    /// (UnityEvents too) a new instance, and so inside [Serializable] classes and structs. A script added at run time gets only the
    /// values (no object references), as Unity's serializer gives it.
    /// </summary>
    internal static class Placeholders
    {
        /// <summary>
        /// In Unity a reference left unassigned stays null, so a script that tests for null behaves
        /// differently here; the made objects also become children of the owner, which adds to its
        /// child count and to GetComponentsInChildren results.
        /// </summary>
        internal static void Fill(Component c, bool valuesOnly = false)
        {
            if (Object.IsNull(c) || Serialized.IsEngineType(c.GetType()))
            {
                return;
            }
            foreach (FieldInfo f in Serialized.Fields(c.GetType()))
            {
                if (Serialized.IsEngineType(f.DeclaringType) || !Serialized.IsSerialized(f))
                {
                    continue;
                }
                object v = f.GetValue(c);
                Type t = f.FieldType;
                if (typeof(Object).IsAssignableFrom(t))
                {
                    if (valuesOnly || !Object.IsNull((Object)v) || f.IsDefined(typeof(HideInInspector), true) || (c.mPrefabNulls != null && c.mPrefabNulls.Contains(f.Name)))
                    {
                        continue;
                    }
                    Object made = Make(t, f.Name, c);
                    if (!ReferenceEquals(made, null))
                    {
                        f.SetValue(c, made);
                    }
                    continue;
                }
                object filled = Value(v, t, 0);
                if (v == null ? filled != null : t.IsValueType)
                {
                    f.SetValue(c, filled);
                }
            }
        }

        /// <summary>
        /// A serialized value as Unity's serializer leaves it: none becomes "", an empty array or list, or a new [Serializable]
        /// instance; the fields of [Serializable] classes and structs (also as array/list elements) likewise, down to Unity's depth limit.
        /// </summary>
        private static object Value(object v, Type t, int depth)
        {
            if (depth > 10)
            {
                return v;
            }
            if (v == null)
            {
                if (t == typeof(string))
                {
                    return string.Empty;
                }
                if (t.IsArray)
                {
                    return t.GetArrayRank() == 1 && IsElement(t.GetElementType()) ? Array.CreateInstance(t.GetElementType(), 0) : null;
                }
                if (Serialized.IsList(t))
                {
                    return IsElement(t.GetGenericArguments()[0]) ? Activator.CreateInstance(t) : null;
                }
                if (!IsSerializable(t))
                {
                    return null;
                }
                try
                {
                    v = Activator.CreateInstance(t, true);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            IList items = v as IList;
            if (items != null && (t.IsArray || Serialized.IsList(t)))
            {
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                if (IsSerializable(e))
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        items[i] = Value(items[i], e, depth + 1);
                    }
                }
                return v;
            }
            if (IsSerializable(t))
            {
                foreach (FieldInfo f in Serialized.Fields(t))
                {
                    if (Serialized.IsSerialized(f) && !typeof(Object).IsAssignableFrom(f.FieldType))
                    {
                        object fv = f.GetValue(v);
                        object filled = Value(fv, f.FieldType, depth + 1);
                        if (fv == null ? filled != null : f.FieldType.IsValueType)
                        {
                            f.SetValue(v, filled);
                        }
                    }
                }
            }
            return v;
        }

        /// <summary>A [Serializable] class or struct that Unity serializes field by field (the engine's own, or the game's; not System types).</summary>
        private static bool IsSerializable(Type t)
        {
            if (t.Assembly == typeof(object).Assembly || (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)))
            {
                return false;
            }
            if (t.IsValueType)
            {
                return !t.IsPrimitive && !t.IsEnum && !Serialized.IsEngineType(t) && t.IsDefined(typeof(SerializableAttribute), false);
            }
            return Serialized.IsSerializableClass(t);
        }

        /// <summary>An array or List element type that Unity serializes (no nested arrays or lists).</summary>
        private static bool IsElement(Type e)
        {
            return e.IsPrimitive || e.IsEnum || e == typeof(string) || typeof(Object).IsAssignableFrom(e)
                || (e.IsValueType && Serialized.IsEngineType(e)) || IsSerializable(e);
        }

        private static Object Make(Type t, string fieldName, Component owner)
        {
            if (t == typeof(GameObject))
            {
                GameObject go = new GameObject(fieldName);
                go.transform.SetParent(owner.transform, false);
                return go;
            }
            if (typeof(Transform).IsAssignableFrom(t))
            {
                GameObject go = new GameObject(fieldName);
                go.transform.SetParent(owner.transform, false);
                return go.transform;
            }
            if (typeof(Component).IsAssignableFrom(t))
            {
                if (t.IsAbstract)
                {
                    return null;
                }
                GameObject go = new GameObject(fieldName);
                go.transform.SetParent(owner.transform, false);
                Component added = go.AddComponent(t);
                return added == null ? null : added;
            }
            if (Serialized.IsEngineType(t))
            {
                // an asset the Inspector would have set (sprite, material, clip, mixer, font, ...): blank, as Resources gives art that is not there
                return Resources.MakePlaceholder(t, fieldName);
            }
            return null;
        }
    }
}
