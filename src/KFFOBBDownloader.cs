using System;
using System.Collections;
using UnityEngine;
using MisaFen;

/// <summary>
/// Makes sure the Google Play expansion file (OBB) with the game's data is present before the
/// game starts, fetching it through the GooglePlayDownloader plug-in when it is missing. Where
/// the app does not run from Google Play on Android, the data ships with the app itself and
/// nothing has to be fetched.
/// </summary>
public class KFFOBBDownloader : LORNETIASingleton<KFFOBBDownloader>
{
    /// <summary>
    /// Checks for the expansion file and fetches it if needed; callback gets (success, error).
    /// </summary>
    public void DownloadOBB(Action<bool, string> callback)
    {
        StartCoroutine(DownloadOBBCoroutine(callback));
    }

    IEnumerator DownloadOBBCoroutine(Action<bool, string> callback)
    {
        bool success = true;
        string error = null;
        if (GooglePlayDownloader.RunningOnAndroid())
        {
            string expansionPath = GooglePlayDownloader.GetExpansionFilePath();
            if (string.IsNullOrEmpty(expansionPath))
            {
                success = false;
                error = "External storage is not available.";
            }
            else if (GooglePlayDownloader.GetMainOBBPath(expansionPath) == null)
            {
                GooglePlayDownloader.FetchOBB();
                while (GooglePlayDownloader.GetMainOBBPath(expansionPath) == null)
                {
                    yield return new WaitForSeconds(0.5f);
                }
            }
        }

        if (callback != null)
        {
            callback(success, error);
        }
    }
}
