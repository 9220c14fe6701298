using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace MisaFen
{
    /// <summary>
    /// Readers for parsed JSON objects (Dictionary&lt;string, object&gt; from MiniJSON: long, double,
    /// bool, string, List&lt;object&gt;, nested dictionaries), server time, and data file access.
    /// Load* return the default when the key is missing, null or not convertible; TryLoad* return
    /// null then.
    /// </summary>
    public static class TFUtils
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Server clock minus device clock; the session sets it from the server's time.
        /// </summary>
        public static TimeSpan ServerTimeDiff { get; set; }

        /// <summary>
        /// Current time on the server's clock, UTC.
        /// </summary>
        public static DateTime ServerTimeUtc
        {
            get { return DateTime.UtcNow + ServerTimeDiff; }
        }

        /// <summary>
        /// True on Amazon (Fire OS) devices; this build targets none.
        /// </summary>
        public static bool AmazonDevice
        {
            get { return false; }
        }

        public static void DebugLog(string message)
        {
            Debug.Log(message);
        }

        public static string DebugListToString(IEnumerable list)
        {
            return list == null ? "null" : MiniJSON.Json.Serialize(list);
        }

        #region Dictionary readers
        private static bool TryGet(Dictionary<string, object> dict, string key, out object value)
        {
            value = null;
            return dict != null && key != null && dict.TryGetValue(key, out value) && value != null;
        }

        /// <summary>
        /// Converts a JSON value (number, bool or text) to T; false when it cannot.
        /// </summary>
        private static bool TryConvert<T>(object value, out T result)
        {
            result = default(T);
            if (value == null)
            {
                return false;
            }
            if (value is T)
            {
                result = (T)value;
                return true;
            }
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (target == typeof(bool))
                {
                    string text = value as string;
                    if (text != null)
                    {
                        bool b;
                        if (bool.TryParse(text, out b))
                        {
                            result = (T)(object)b;
                            return true;
                        }
                        double n;
                        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out n))
                        {
                            return false;
                        }
                        result = (T)(object)(n != 0);
                        return true;
                    }
                    result = (T)(object)(Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0);
                    return true;
                }
                if (target.IsEnum)
                {
                    string text = value as string;
                    result = (T)(text != null ? Enum.Parse(target, text, true) : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture)));
                    return true;
                }
                if (value is string && (target == typeof(int) || target == typeof(long) || target == typeof(uint) || target == typeof(ulong)))
                {
                    // "12.0" style text from sheets is accepted for whole numbers.
                    double d = double.Parse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture);
                    value = d;
                }
                if ((value is double || value is float) && (target == typeof(int) || target == typeof(long) || target == typeof(uint) || target == typeof(ulong)))
                {
                    value = Math.Truncate(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                }
                if (target == typeof(string))
                {
                    result = (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
                    return true;
                }
                result = (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                result = default(T);
                return false;
            }
        }

        private static T LoadValue<T>(Dictionary<string, object> dict, string key, T defaultValue)
        {
            object value;
            T result;
            if (TryGet(dict, key, out value) && TryConvert(value, out result))
            {
                return result;
            }
            return defaultValue;
        }

        public static string LoadString(this Dictionary<string, object> dict, string key, string defaultValue = null)
        {
            return LoadValue(dict, key, defaultValue);
        }

        /// <summary>
        /// Null when the key is absent; an explicit null value also gives null.
        /// </summary>
        public static string LoadNullableString(this Dictionary<string, object> dict, string key)
        {
            return LoadValue<string>(dict, key, null);
        }

        /// <summary>
        /// The cell's text through the localization table: a key such as "!!NAME" gives the
        /// current language's text, any other text comes back unchanged.
        /// </summary>
        public static string LoadLocalizedString(this Dictionary<string, object> dict, string key, string defaultValue = null)
        {
            string text = LoadString(dict, key, defaultValue);
            return string.IsNullOrEmpty(text) ? text : LORNETIALocalization.Get(text);
        }

        public static int LoadInt(this Dictionary<string, object> dict, string key, int defaultValue = 0)
        {
            return LoadValue(dict, key, defaultValue);
        }

        public static uint LoadUint(this Dictionary<string, object> dict, string key, uint defaultValue = 0)
        {
            return LoadValue(dict, key, defaultValue);
        }

        public static long LoadLong(this Dictionary<string, object> dict, string key, long defaultValue = 0)
        {
            return LoadValue(dict, key, defaultValue);
        }

        public static ulong LoadULong(this Dictionary<string, object> dict, string key, ulong defaultValue = 0)
        {
            return LoadValue(dict, key, defaultValue);
        }

        public static float LoadFloat(this Dictionary<string, object> dict, string key, float defaultValue = 0f)
        {
            return LoadValue(dict, key, defaultValue);
        }

        public static bool LoadBool(this Dictionary<string, object> dict, string key, bool defaultValue = false)
        {
            return LoadValue(dict, key, defaultValue);
        }

        public static Dictionary<string, object> LoadDict(this Dictionary<string, object> dict, string key)
        {
            return TryLoadDict(dict, key);
        }

        /// <summary>
        /// Elements are converted one by one (e.g. JSON numbers to int); elements that cannot be
        /// converted are skipped. Null when the key is absent or not a list.
        /// </summary>
        public static List<T> LoadList<T>(this Dictionary<string, object> dict, string key)
        {
            object value;
            if (!TryGet(dict, key, out value))
            {
                return null;
            }
            List<T> typed = value as List<T>;
            if (typed != null)
            {
                return typed;
            }
            IList list = value as IList;
            if (list == null)
            {
                return null;
            }
            List<T> result = new List<T>(list.Count);
            foreach (object item in list)
            {
                T converted;
                if (TryConvert(item, out converted))
                {
                    result.Add(converted);
                }
            }
            return result;
        }

        public static string TryLoadString(this Dictionary<string, object> dict, string key)
        {
            return LoadValue<string>(dict, key, null);
        }

        /// <summary>
        /// True with the text when the key holds a value.
        /// </summary>
        public static bool TryLoadString(this Dictionary<string, object> dict, string key, out string value)
        {
            value = LoadValue<string>(dict, key, null);
            return value != null;
        }

        public static int? TryLoadInt(this Dictionary<string, object> dict, string key)
        {
            return LoadValue<int?>(dict, key, null);
        }

        public static uint? TryLoadUint(this Dictionary<string, object> dict, string key)
        {
            return LoadValue<uint?>(dict, key, null);
        }

        public static Dictionary<string, object> TryLoadDict(this Dictionary<string, object> dict, string key)
        {
            object value;
            return TryGet(dict, key, out value) ? value as Dictionary<string, object> : null;
        }

        public static List<T> TryLoadList<T>(this Dictionary<string, object> dict, string key)
        {
            return LoadList<T>(dict, key);
        }
        #endregion

        #region Text readers
        /// <summary>
        /// Whole number from text; null, empty or unparsable text gives the default.
        /// </summary>
        public static int GetIntValue(this string text, int defaultValue = 0)
        {
            int result;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static float GetFloatValue(this string text, float defaultValue = 0f)
        {
            float result;
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>
        /// "true"/"false" in any case, or a number (non-zero is true); anything else gives the
        /// default.
        /// </summary>
        public static bool GetBoolValue(this string text, bool defaultValue = false)
        {
            bool result;
            if (bool.TryParse(text, out result))
            {
                return result;
            }
            double number;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number != 0;
            }
            return defaultValue;
        }
        #endregion

        #region Time
        /// <summary>
        /// UTC time of a server timestamp in milliseconds since 1970.
        /// </summary>
        public static DateTime ServerTimestamp(long epochMillis)
        {
            return EpochTimeMillisToUTC(epochMillis);
        }

        public static DateTime EpochTimeMillisToUTC(long epochMillis)
        {
            return Epoch.AddMilliseconds(epochMillis);
        }

        public static long UTCToEpochTimeMillis(DateTime utc)
        {
            return (long)(utc.ToUniversalTime() - Epoch).TotalMilliseconds;
        }

        /// <summary>
        /// Now, on the server's clock, in milliseconds since 1970.
        /// </summary>
        public static long EpochTimeMillis()
        {
            return UTCToEpochTimeMillis(ServerTimeUtc);
        }

        /// <summary>
        /// The next time, on the server's clock, that is the given weekday at hour:minute UTC;
        /// a moment already past today moves a week on.
        /// </summary>
        public static DateTime ServerTimeNextDate(DayOfWeek dayOfWeek, int hour, int minute)
        {
            DateTime now = ServerTimeUtc;
            DateTime date = new DateTime(now.Year, now.Month, now.Day, hour, minute, 0, DateTimeKind.Utc);
            int days = ((int)dayOfWeek - (int)now.DayOfWeek + 7) % 7;
            date = date.AddDays(days);
            if (date <= now)
            {
                date = date.AddDays(7);
            }
            return date;
        }
        #endregion

        #region Files
        /// <summary>
        /// Full path of a file under StreamingAssets.
        /// </summary>
        public static string GetStreamingAssetsFile(string fileName)
        {
            return Path.Combine(Application.streamingAssetsPath, fileName);
        }

        /// <summary>
        /// Text of a data file given relative to the data root (e.g. "Blueprints/db_X.json" or
        /// "Prefabs/prefabs_ui.json"): a downloaded copy under persistentDataPath first, then
        /// StreamingAssets, then a TextAsset in Resources (path without extension). Null when none
        /// exists.
        /// </summary>
        public static string GetJsonFileContent(string relativePath)
        {
            string[] roots = { Application.persistentDataPath, Application.streamingAssetsPath };
            foreach (string root in roots)
            {
                if (string.IsNullOrEmpty(root))
                {
                    continue;
                }
                string path = Path.Combine(root, relativePath);
                if (File.Exists(path))
                {
                    return File.ReadAllText(path);
                }
            }
            string resourcePath = Path.ChangeExtension(relativePath, null).Replace('\\', '/');
            TextAsset asset = Resources.Load<TextAsset>(resourcePath);
            return asset == null ? null : asset.text;
        }
        #endregion
    }
}
