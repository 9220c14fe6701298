using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers on engine types used across the UI and battle code.
/// </summary>
public static class UnityExtensions
{
    private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Instantiates the prefab under parent, keeping the prefab's local position, rotation and
    /// scale.
    /// </summary>
    public static T InstantiateAsChild<T>(this GameObject parent, T prefab) where T : UnityEngine.Object
    {
        return UnityEngine.Object.Instantiate(prefab, parent.transform, false);
    }

    public static T InstantiateAsChild<T>(this Component parent, T prefab) where T : UnityEngine.Object
    {
        return UnityEngine.Object.Instantiate(prefab, parent.transform, false);
    }

    /// <summary>
    /// Whole seconds since 1970-01-01 UTC; a local time is converted to UTC first.
    /// </summary>
    public static uint UnixTimestamp(this DateTime time)
    {
        if (time.Kind == DateTimeKind.Local)
        {
            time = time.ToUniversalTime();
        }
        return unchecked((uint)(long)(time - Epoch).TotalSeconds);
    }

    public static void DestroyAllChildren(this Transform parent)
    {
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Sets the layer of the object and everything under it.
    /// </summary>
    public static void ChangeLayer(this GameObject go, int layer)
    {
        go.layer = layer;
        foreach (Transform child in go.transform)
        {
            ChangeLayer(child.gameObject, layer);
        }
    }

    /// <summary>
    /// First object with this name below go, searched depth first; null when none.
    /// </summary>
    public static GameObject FindInChildren(this GameObject go, string name)
    {
        foreach (Transform child in go.transform)
        {
            if (child.name == name)
            {
                return child.gameObject;
            }
            GameObject found = FindInChildren(child.gameObject, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static T Find<T>(this IEnumerable<T> items, Predicate<T> match)
    {
        foreach (T item in items)
        {
            if (match(item))
            {
                return item;
            }
        }
        return default(T);
    }

    public static List<T> FindAll<T>(this IEnumerable<T> items, Predicate<T> match)
    {
        List<T> result = new List<T>();
        foreach (T item in items)
        {
            if (match(item))
            {
                result.Add(item);
            }
        }
        return result;
    }

    public static int IndexOf<T>(this T[] array, T item)
    {
        return Array.IndexOf(array, item);
    }

    /// <summary>
    /// Same as ChangeLayer.
    /// </summary>
    public static void SetLayerRecursive(this GameObject go, int layer)
    {
        ChangeLayer(go, layer);
    }

    /// <summary>
    /// Adds a T to target carrying the public settings of the first T under go (go included).
    /// </summary>
    public static T CopyComponentInChildren<T>(this GameObject go, GameObject target) where T : Component
    {
        T source = go.GetComponentInChildren<T>();
        if (source == null)
        {
            return null;
        }
        T copy = target.GetComponent<T>();
        if (copy == null)
        {
            copy = target.AddComponent<T>();
        }
        for (Type type = typeof(T); type != null && type != typeof(Component); type = type.BaseType)
        {
            foreach (System.Reflection.PropertyInfo property in type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly))
            {
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                {
                    property.SetValue(copy, property.GetValue(source));
                }
            }
            foreach (System.Reflection.FieldInfo field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly))
            {
                field.SetValue(copy, field.GetValue(source));
            }
        }
        return copy;
    }

    public static void SetLocalPositionX(this Transform t, float x)
    {
        Vector3 p = t.localPosition;
        p.x = x;
        t.localPosition = p;
    }

    public static void SetLocalPositionY(this Transform t, float y)
    {
        Vector3 p = t.localPosition;
        p.y = y;
        t.localPosition = p;
    }

    public static void AddLocalPositionX(this Transform t, float dx)
    {
        SetLocalPositionX(t, t.localPosition.x + dx);
    }

    public static void AddLocalPositionY(this Transform t, float dy)
    {
        SetLocalPositionY(t, t.localPosition.y + dy);
    }

    public static void AddLocalPositionZ(this Transform t, float dz)
    {
        Vector3 p = t.localPosition;
        p.z += dz;
        t.localPosition = p;
    }

    public static void SetLocalScaleX(this Transform t, float x)
    {
        Vector3 s = t.localScale;
        s.x = x;
        t.localScale = s;
    }

    public static void SetLocalScaleY(this Transform t, float y)
    {
        Vector3 s = t.localScale;
        s.y = y;
        t.localScale = s;
    }

    public static void SetLocalScaleZ(this Transform t, float z)
    {
        Vector3 s = t.localScale;
        s.z = z;
        t.localScale = s;
    }

    /// <summary>
    /// "RRGGBBAA" in upper-case hex, as rich text colour tags take it after '#'.
    /// </summary>
    public static string ToHexString(this Color color)
    {
        return ToByte(color.r).ToString("X2") + ToByte(color.g).ToString("X2") + ToByte(color.b).ToString("X2") + ToByte(color.a).ToString("X2");
    }

    private static int ToByte(float channel)
    {
        return Mathf.Clamp(Mathf.RoundToInt(channel * 255f), 0, 255);
    }

    /// <summary>
    /// The colour with another alpha.
    /// </summary>
    public static Color adjustAlpha(this Color color, float alpha)
    {
        return new Color(color.r, color.g, color.b, alpha);
    }

    /// <summary>
    /// HSVColorUtility.ModulateLuminanceByPercent on this colour.
    /// </summary>
    public static Color ModulateLuminanceByPercent(this Color color, float luminanceValue, bool alsoModSat = false)
    {
        return HSVColorUtility.ModulateLuminanceByPercent(color, luminanceValue, alsoModSat);
    }

    /// <summary>
    /// Moves current toward target by speed per second of frame time, without overshooting.
    /// </summary>
    public static float TickTowards(float current, float target, float speed)
    {
        return Mathf.MoveTowards(current, target, speed * Time.deltaTime);
    }
}
