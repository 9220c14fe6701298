// Stand-in for FullSerializer: object to JSON and back through Newtonsoft.Json (public fields and properties).
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FullSerializer
{
    public class fsSerializer
    {
        private readonly JsonSerializer serializer = JsonSerializer.CreateDefault();

        public fsResult TrySerialize(Type storageType, object instance, out fsData data)
        {
            try
            {
                data = new fsData(instance == null ? JValue.CreateNull() : JToken.FromObject(instance, serializer));
                return fsResult.Success;
            }
            catch (Exception e)
            {
                data = null;
                return fsResult.Fail(e.Message);
            }
        }

        public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
        {
            try
            {
                result = data.Token.ToObject(storageType, serializer);
                return fsResult.Success;
            }
            catch (Exception e)
            {
                return fsResult.Fail(e.Message);
            }
        }
    }

    public static class fsJsonParser
    {
        /// <summary>
        /// Throws when the text is not JSON.
        /// </summary>
        public static fsData Parse(string input)
        {
            return new fsData(JToken.Parse(input));
        }
    }

    public static class fsJsonPrinter
    {
        public static string PrettyJson(fsData data)
        {
            return data.Token.ToString(Formatting.Indented);
        }

        public static string CompressedJson(fsData data)
        {
            return data.Token.ToString(Formatting.None);
        }
    }
}
