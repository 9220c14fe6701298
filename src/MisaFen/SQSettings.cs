using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace MisaFen
{
    /// <summary>
    /// Build settings read by Init from StreamingAssets/sq_settings.json: the bundle identifier
    /// and the URLs of the on-demand (ODL/ODB) asset bundle version files. A setting that is
    /// missing stays empty, and an empty version URL means no remote version file.
    /// </summary>
    public static class SQSettings
    {
        public const string SETTINGS_FILE = "sq_settings.json";

        public static string BundleIdentifier = string.Empty;
        public static string ODL_VERSION_URL = string.Empty;
        public static string ODB_VERSION_URL = string.Empty;

        public static void Init()
        {
            string path = TFUtils.GetStreamingAssetsFile(SETTINGS_FILE);
            string json = path.Contains("://") ? getJsonPath(path) : (File.Exists(path) ? File.ReadAllText(path) : null);
            Dictionary<string, object> dict = string.IsNullOrEmpty(json) ? null : MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
            BundleIdentifier = dict.LoadString("bundle_identifier", string.Empty);
            ODL_VERSION_URL = dict.LoadString("odl_version_url", string.Empty);
            ODB_VERSION_URL = dict.LoadString("odb_version_url", string.Empty);
        }

        /// <summary>
        /// Text of a file given as a URL (file://, http:// or https://), as streaming assets are
        /// addressed on some platforms; null when it cannot be read.
        /// </summary>
        public static string getJsonPath(string url)
        {
            try
            {
                Uri uri = new Uri(url);
                if (uri.IsFile)
                {
                    return File.ReadAllText(uri.LocalPath);
                }
                using (HttpClient client = new HttpClient())
                {
                    return client.GetStringAsync(uri).GetAwaiter().GetResult();
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("SQSettings: cannot read " + url + ": " + e.Message);
                return null;
            }
        }
    }
}
