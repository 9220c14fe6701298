// Stand-in for FullSerializer: a parsed JSON value (held as a Newtonsoft.Json token).
using Newtonsoft.Json.Linq;

namespace FullSerializer
{
    public sealed class fsData
    {
        internal fsData(JToken token)
        {
            Token = token;
        }

        internal JToken Token { get; private set; }
    }
}
