// Stand-in for UnityEngine.PlayerPrefs: ints, floats and strings kept in a JSON file (written on Save and on Quit).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store sStore;
        private static string sFilePath;

        /// <summary>The file: this property if set, else env UNITY_PLAYERPREFS_PATH, else persistentDataPath/playerprefs.json.</summary>
        public static string FilePath
        {
            get
            {
                if (!string.IsNullOrEmpty(sFilePath))
                {
                    return sFilePath;
                }
                string env = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_PATH");
                return string.IsNullOrEmpty(env) ? Path.Combine(Application.persistentDataPath, "playerprefs.json") : env;
            }
            set
            {
                sFilePath = value;
                sStore = null;
            }
        }

        private static Store Data
        {
            get
            {
                if (sStore == null)
                {
                    sStore = new Store();
                    string path = FilePath;
                    if (File.Exists(path))
                    {
                        try
                        {
                            sStore = JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) ?? new Store();
                        }
                        catch (Exception e)
                        {
                            Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
                        }
                    }
                }
                return sStore;
            }
        }

        /// <summary>Drops the in-memory values; the next access reads the file again.</summary>
        internal static void Reload()
        {
            sStore = null;
        }

        private static void Forget(string key)
        {
            Data.ints.Remove(key);
            Data.floats.Remove(key);
            Data.strings.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            Forget(key);
            Data.ints[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            Forget(key);
            Data.floats[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Forget(key);
            Data.strings[key] = value ?? string.Empty;
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            int v;
            return Data.ints.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            float v;
            return Data.floats.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            string v;
            return Data.strings.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Forget(key);
        }

        /// <summary>Writes the values to the file.</summary>
        public static void Save()
        {
            if (sStore == null)
            {
                return;
            }
            string path = FilePath;
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllText(path, JsonSerializer.Serialize(sStore, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
