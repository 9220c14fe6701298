// Stand-in for the game's Android Java plug-in, which is not here: fixed answers for the device (README, stand-ins).
using UnityEngine;

namespace MisaFen
{
    /// <summary>
    /// Calls into the game's Android Java plugin: the manifest version and native HTTPS requests.
    /// Off Android there is no plugin: the version name is the application version, the version
    /// code is 0 (no manifest) and HTTPS requests are refused, so callers use their own path.
    /// </summary>
    public static class LORNETIAAndroidPlugin
    {
        /// <summary>Receives the body of a native HTTPS response.</summary>
        public delegate void HttpRequestCallback(string result);

        public static string GetManifestVersionName()
        {
            return Application.version;
        }

        public static int GetManifestVersionCode()
        {
            return 0;
        }

        /// <summary>
        /// Sends an HTTPS request through the Java plugin; false when the plugin cannot take it,
        /// which is always the case without Android.
        /// </summary>
        public static bool HttpRequest(string url, HttpRequestCallback callback, string postData)
        {
            return false;
        }
    }
}
