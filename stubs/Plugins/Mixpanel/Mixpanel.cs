// Stand-in for the Mixpanel SDK for Unity: super properties and events go nowhere.
using UnityEngine;

namespace mixpanel
{
    /// <summary>
    /// The component that the Mixpanel prefab carries; nothing is sent.
    /// </summary>
    public class Mixpanel : MonoBehaviour
    {
        public static void Register(string key, int value)
        {
        }

        public static void Register(string key, float value)
        {
        }

        public static void Register(string key, bool value)
        {
        }

        public static void Register(string key, string value)
        {
        }

        public static void Register(string key, double value)
        {
        }

        public static void Unregister(string key)
        {
        }

        public static void Track(string eventName, Value properties)
        {
        }
    }
}
