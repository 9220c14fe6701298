/*
 * Singleton holding two counters, load and done, with no behaviour.
 */
using UnityEngine;
using MisaFen;

public class WPAssetBundleDownloaderAfterFTUE : Singleton<WPAssetBundleDownloaderAfterFTUE>
{
    int loadCount;
    int doneCount;
}
