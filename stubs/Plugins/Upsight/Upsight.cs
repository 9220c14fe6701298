// Stand-in for the Upsight SDK: events are dropped; user attributes are only kept in memory, as the SDK keeps them on the device.
using System;
using System.Collections.Generic;

public enum UpsightLoggerLevel
{
    Debug
}

/// <summary>
/// An attribute that was never set reads as its type's default.
/// </summary>
public static class Upsight
{
    private static readonly Dictionary<string, object> userAttributes = new Dictionary<string, object>();

    public static void init()
    {
    }

    public static void setLoggerLevel(UpsightLoggerLevel loggerLevel)
    {
    }

    public static void recordCustomEvent(string eventName, Dictionary<string, object> properties)
    {
    }

    public static void setUserAttributeInt(string key, int value)
    {
        userAttributes[key] = value;
    }

    public static void setUserAttributeFloat(string key, float value)
    {
        userAttributes[key] = value;
    }

    public static void setUserAttributeBool(string key, bool value)
    {
        userAttributes[key] = value;
    }

    public static void setUserAttributeDate(string key, DateTime value)
    {
        userAttributes[key] = value;
    }

    public static void setUserAttributeString(string key, string value)
    {
        userAttributes[key] = value;
    }

    public static int getUserAttributeInt(string key)
    {
        return GetAttribute<int>(key);
    }

    public static float getUserAttributeFloat(string key)
    {
        return GetAttribute<float>(key);
    }

    public static bool getUserAttributeBool(string key)
    {
        return GetAttribute<bool>(key);
    }

    public static DateTime getUserAttributeDate(string key)
    {
        return GetAttribute<DateTime>(key);
    }

    public static string getUserAttributeString(string key)
    {
        return GetAttribute<string>(key);
    }

    private static T GetAttribute<T>(string key)
    {
        object value;
        if (userAttributes.TryGetValue(key, out value) && value is T)
        {
            return (T)value;
        }
        return default(T);
    }
}
