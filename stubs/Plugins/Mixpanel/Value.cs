// Stand-in for the Mixpanel SDK for Unity: the property set of an event.
using System.Collections.Generic;

namespace mixpanel
{
    /// <summary>
    /// Event properties by name.
    /// </summary>
    public class Value
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public string this[string key]
        {
            get { return properties[key]; }
            set { properties[key] = value; }
        }
    }
}
