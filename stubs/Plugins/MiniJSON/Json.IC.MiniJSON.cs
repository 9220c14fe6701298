// Stand-in for the IC.MiniJSON copy of MiniJSON: forwards to MiniJSON.Json.

namespace IC.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            return global::MiniJSON.Json.Deserialize(json);
        }
    }
}
