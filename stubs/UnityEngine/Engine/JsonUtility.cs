// Stand-in for UnityEngine.JsonUtility: fields of plain objects through System.Text.Json; dictionaries are not serialized (as in Unity).
using System;
using System.Collections;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>
        /// Unlike Unity, this also writes public properties and skips private fields marked
        /// [SerializeField].
        /// </summary>
        private static readonly JsonSerializerOptions sOptions = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            if (obj is IDictionary)
            {
                return "{}";
            }
            return JsonSerializer.Serialize(obj, obj.GetType(), sOptions);
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                return Activator.CreateInstance(type);
            }
            try
            {
                return JsonSerializer.Deserialize(json, type, sOptions);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }
}
