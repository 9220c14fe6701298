// Stand-in for the kMiniJSON copy of MiniJSON: forwards to MiniJSON.Json.

namespace kMiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            return global::MiniJSON.Json.Deserialize(json);
        }
    }
}
