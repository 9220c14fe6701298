// Stand-in for the Google Play OBB Downloader plug-in: there is no expansion file here; the main OBB path is the app's own data, so nothing needs downloading.
using UnityEngine;

/// <summary>
/// The app carries all its data itself: the main OBB path is Application.dataPath (so it is
/// "present"), there is no patch file, and FetchOBB has nothing to fetch.
/// </summary>
public static class GooglePlayDownloader
{
    /// <summary>
    /// The licensing key the store and downloader share; a placeholder, like the game's other keys.
    /// </summary>
    public const string GOOGLEPLAY_PUBLIC_KEY = "YOUR_GOOGLEPLAY_PUBLIC_KEY";

    public static bool RunningOnAndroid()
    {
        return false;
    }

    public static string GetExpansionFilePath()
    {
        return Application.dataPath;
    }

    public static string GetMainOBBPath(string expansionFilePath)
    {
        return Application.dataPath;
    }

    public static void FetchOBB()
    {
    }
}
