// Stand-in engine internals: message methods (Awake, Update, SendMessage targets, ...) found by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Internal
{
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(Type, string, int), MethodInfo> sCache = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>The method of that name taking paramCount parameters, searched up the class chain (private ones too).</summary>
        internal static MethodInfo Find(Type type, string name, int paramCount)
        {
            (Type, string, int) key = (type, name, paramCount);
            MethodInfo found;
            if (sCache.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == paramCount)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            sCache[key] = found;
            return found;
        }

        internal static bool Has(object target, string name)
        {
            return Find(target.GetType(), name, 0) != null;
        }

        /// <summary>Calls a message without arguments; an exception is logged and swallowed, as Unity does.</summary>
        internal static object Call(object target, string name)
        {
            MethodInfo m = Find(target.GetType(), name, 0);
            if (m == null)
            {
                return null;
            }
            return Invoke(m, target, null);
        }

        internal static object Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target as Object);
            }
            return null;
        }

        /// <summary>Calls name(value) or name() on every script of the object; true when one had it.</summary>
        internal static bool Send(GameObject go, string name, object value)
        {
            bool received = false;
            foreach (Component c in go.mComponents.ToArray())
            {
                if (c.mDestroyed || !(c is MonoBehaviour))
                {
                    continue;
                }
                MethodInfo m = Find(c.GetType(), name, 1);
                if (m != null && (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                {
                    Invoke(m, c, new object[] { value });
                    received = true;
                    continue;
                }
                m = Find(c.GetType(), name, 0);
                if (m != null)
                {
                    Invoke(m, c, null);
                    received = true;
                }
            }
            return received;
        }

        /// <summary>Calls an IEnumerator method by name (for StartCoroutine(string)).</summary>
        internal static IEnumerator CallForEnumerator(object target, string name, object value)
        {
            MethodInfo m = value != null ? Find(target.GetType(), name, 1) : null;
            object[] args = null;
            if (m != null)
            {
                args = new object[] { value };
            }
            else
            {
                m = Find(target.GetType(), name, 0);
            }
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                return null;
            }
            return Invoke(m, target, args) as IEnumerator;
        }
    }
}
