// Stand-in for UnityEngine.Application: paths and platform from settings, Quit/OpenURL recorded, LoadLevel via SceneManager.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        OSXDashboardPlayer = 4,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        XBOX360 = 10,
        PS3 = 9,
        Android = 11,
        NaCl = 12,
        LinuxPlayer = 13,
        FlashPlayer = 15,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        MetroPlayerX86 = 18,
        WSAPlayerX86 = 18,
        MetroPlayerX64 = 19,
        WSAPlayerX64 = 19,
        MetroPlayerARM = 20,
        WSAPlayerARM = 20,
        TizenPlayer = 23,
        PSP2 = 24,
        PS4 = 25,
        XboxOne = 27,
        SamsungTVPlayer = 28,
        WiiU = 30,
        tvOS = 31,
        Switch = 32
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hugarian = 18, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22,
        Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
        Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        public static event LogCallback logMessageReceived;

        internal static bool sQuitRequested;
        [ThreadStatic]
        private static bool sInLogHandler;
        private static string sPersistent;
        private static string sTemporary;
        private static string sStreaming;
        private static string sData;

        /// <summary>Every URL passed to OpenURL, in order (tests read it).</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        private static string Setting(string env, string fallback)
        {
            string v = Environment.GetEnvironmentVariable(env);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }

        private static string Ensure(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>From env UNITY_PERSISTENT_DATA_PATH, else a folder under the system temp folder.</summary>
        public static string persistentDataPath
        {
            get { return Ensure(sPersistent ?? Setting("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "unity-standin", "persistent"))); }
            set { sPersistent = value; }
        }

        public static string temporaryCachePath
        {
            get { return Ensure(sTemporary ?? Setting("UNITY_TEMPORARY_CACHE_PATH", Path.Combine(Path.GetTempPath(), "unity-standin", "cache"))); }
            set { sTemporary = value; }
        }

        /// <summary>From env UNITY_STREAMING_ASSETS_PATH, else dataPath/StreamingAssets.</summary>
        public static string streamingAssetsPath
        {
            get { return sStreaming ?? Setting("UNITY_STREAMING_ASSETS_PATH", Path.Combine(dataPath, "StreamingAssets")); }
            set { sStreaming = value; }
        }

        public static string dataPath
        {
            get { return sData ?? Setting("UNITY_DATA_PATH", AppContext.BaseDirectory.TrimEnd('/', '\\')); }
            set { sData = value; }
        }

        /// <summary>LinuxPlayer unless env UNITY_PLATFORM names another (e.g. Android).</summary>
        public static RuntimePlatform platform { get; set; } = ParsePlatform(Environment.GetEnvironmentVariable("UNITY_PLATFORM"));

        private static RuntimePlatform ParsePlatform(string name)
        {
            RuntimePlatform p;
            return !string.IsNullOrEmpty(name) && Enum.TryParse(name, true, out p) ? p : RuntimePlatform.LinuxPlayer;
        }

        public static bool isEditor { get; set; }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isFocused
        {
            get { return true; }
        }

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static string version { get; set; } = "1.0.0";

        public static string identifier { get; set; } = "com.example.game";

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>True once Quit was called; the host stops its loop then.</summary>
        public static bool QuitRequested
        {
            get { return sQuitRequested; }
        }

        public static void Quit()
        {
            if (sQuitRequested)
            {
                return;
            }
            sQuitRequested = true;
            foreach (MonoBehaviour mb in Internal.Lifecycle.Behaviours.ToArray())
            {
                if (!mb.mDestroyed)
                {
                    Internal.Messages.Call(mb, "OnApplicationQuit");
                }
            }
            PlayerPrefs.Save();
        }

        public static void OpenURL(string url)
        {
            OpenedUrls.Add(url);
            Debug.Log("Application.OpenURL: " + url);
        }

        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            return false;
        }

        public static bool CanStreamedLevelBeLoaded(string levelName)
        {
            return Internal.Player.Scenes.ContainsKey(levelName);
        }

        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevel(string name)
        {
            SceneManagement.SceneManager.LoadScene(name, SceneManagement.LoadSceneMode.Single);
        }

        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevelAdditive(string name)
        {
            SceneManagement.SceneManager.LoadScene(name, SceneManagement.LoadSceneMode.Additive);
        }

        [Obsolete("Use SceneManager.LoadSceneAsync")]
        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            return SceneManagement.SceneManager.LoadSceneAsync(levelName, SceneManagement.LoadSceneMode.Single);
        }

        [Obsolete("Use SceneManager.LoadSceneAsync")]
        public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
        {
            return SceneManagement.SceneManager.LoadSceneAsync(levelName, SceneManagement.LoadSceneMode.Additive);
        }

        /// <summary>Raises logMessageReceived for a log of the main thread (as Unity does).</summary>
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback cb = logMessageReceived;
            int main = Internal.Player.MainThreadId;
            if (cb == null || sInLogHandler || (main != 0 && main != Environment.CurrentManagedThreadId))
            {
                return;
            }
            sInLogHandler = true;
            try
            {
                cb(condition, stackTrace, type);
            }
            catch (Exception)
            {
                // a failing log handler must not recurse into the log
            }
            finally
            {
                sInLogHandler = false;
            }
        }

        internal static void Reset()
        {
            sQuitRequested = false;
            logMessageReceived = null;
            OpenedUrls.Clear();
            targetFrameRate = -1;
        }
    }
}
