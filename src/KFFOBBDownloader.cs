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
    /// <summary>How long a started fetch may take before it counts as failed.</summary>
    const float FETCH_TIMEOUT_SECONDS = 600f;

    bool downloading;

    /// <summary>
    /// Checks for the expansion file and fetches it if needed; callback gets (success, error).
    /// A call while a check is running is answered when that check ends.
    /// </summary>
    public void DownloadOBB(Action<bool, string> callback)
    {
        StartCoroutine(DownloadOBBCoroutine(callback));
    }

    IEnumerator DownloadOBBCoroutine(Action<bool, string> callback)
    {
        while (downloading)
        {
            yield return null;
        }
        downloading = true;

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
                float waited = 0f;
                while (GooglePlayDownloader.GetMainOBBPath(expansionPath) == null && waited < FETCH_TIMEOUT_SECONDS)
                {
                    yield return new WaitForSeconds(0.5f);
                    waited += 0.5f;
                }
                if (GooglePlayDownloader.GetMainOBBPath(expansionPath) == null)
                {
                    success = false;
                    error = "The expansion file could not be downloaded.";
                }
            }
        }

        downloading = false;
        if (callback != null)
        {
            callback(success, error);
        }
    }
}
