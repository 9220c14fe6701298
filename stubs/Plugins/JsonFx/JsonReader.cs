// Stand-in for JsonFx.Json 1.x: JsonReader.Deserialize parses with Newtonsoft.Json into JsonFx's shapes.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
    /// <summary>
    /// Untyped results come as JsonFx 1.x gives them: objects as Dictionary&lt;string, object&gt;,
    /// arrays as object[], integers as int (long when too big), other numbers as double. Other
    /// target types are filled by Newtonsoft.Json.
    /// </summary>
    public class JsonReader
    {
        public static T Deserialize<T>(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return default(T);
            }
            JToken token = JsonConvert.DeserializeObject<JToken>(value, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            if (token == null)
            {
                return default(T);
            }
            if (typeof(T) == typeof(object) || typeof(T) == typeof(Dictionary<string, object>) || typeof(T) == typeof(object[]))
            {
                return (T)ToPlain(token);
            }
            return token.ToObject<T>();
        }

        private static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        dict[property.Name] = ToPlain(property.Value);
                    }
                    return dict;
                case JTokenType.Array:
                    JArray array = (JArray)token;
                    object[] items = new object[array.Count];
                    for (int i = 0; i < items.Length; i++)
                    {
                        items[i] = ToPlain(array[i]);
                    }
                    return items;
                case JTokenType.Integer:
                    object number = ((JValue)token).Value;
                    if (number is long && (long)number >= int.MinValue && (long)number <= int.MaxValue)
                    {
                        return (int)(long)number;
                    }
                    return number;
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
