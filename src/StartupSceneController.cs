/*
 * Runs startup: Awake prepares several singletons, the music status and the quality level, then
 * Start begins an OBB download behind a progress dialog. A failed download shows an alert, and
 * both its button and cancelling it start the download again, so the loop repeats until one
 * succeeds. On success the callback only raises shouldStartup; the next Update clears it and calls
 * Startup once, which sets the frame rate and loads the connect scene.
 */
using UnityEngine;
using MisaFen;
using JsonFx.Json;

public class StartupSceneController : MonoBehaviour
{
    bool shouldStartup = false;
    
    void Awake()
    {
        LORNETIAMemoryManager.GetInstance(true, null, false);
        WPLocalNotificationManager.GetInstance(true, null, true);
        LORNETIAMusicController.UpdateMusicStatus();
        // Quality level 1 is applied only when the device is not classed as low-end; otherwise the
        // current level stays.
        if (!KFFLODManager.IsLowEndDevice())
        {
            QualitySettings.SetQualityLevel(1);
        }
    }
    
    void OnEnable()
    {
        Prime31.EtceteraAndroidManager.alertButtonClickedEvent += AlertButtonClicked;
        Prime31.EtceteraAndroidManager.alertCancelledEvent += AlerCancelled;
    }
    
    void OnDisable()
    {
        Prime31.EtceteraAndroidManager.alertButtonClickedEvent -= AlertButtonClicked;
        Prime31.EtceteraAndroidManager.alertCancelledEvent -= AlerCancelled;
    }
    
    // Use this for initialization
	void Start()
    {
        StartDownload();
	}
    
    private void DownloadOBBDoneCallback(bool success, string error)
    {
        if (success)
        {
            Prime31.EtceteraAndroid.hideProgressDialog();
            shouldStartup = true;
        }
        else
        {
            Prime31.EtceteraAndroid.hideProgressDialog();
            Prime31.EtceteraAndroid.showAlert("OBB download failed.", error, "Retry");
        }
    }
    
    void Update()
    {
        if (shouldStartup)
        {
            shouldStartup = false;
            Startup();
        }
    }
    
    void Startup()
    {
        // GetInt returns 0 for a missing key, so without the forceLowFPS preference the target is
        // 60.
        if (PlayerPrefs.GetInt("forceLowFPS") == 1)
        {
            Application.targetFrameRate = 30;
        }
        else
        {
            Application.targetFrameRate = 60;
        }
        SceneFlowManager.Instance.LoadConnectSceneDirect(true);
    }
    
    void AlertButtonClicked(string buttonText)
    {
        Retry();
    }
    
    void AlerCancelled()
    {
        Retry();
    }
    
    void Retry()
    {
        StartDownload();
    }
    
    void StartDownload()
    {
        // Hiding first keeps a retry from leaving the earlier dialog open under the new one.
        Prime31.EtceteraAndroid.hideProgressDialog();
        Prime31.EtceteraAndroid.showProgressDialog("", "Downloading OBB...");
        KFFOBBDownloader.Instance.DownloadOBB(DownloadOBBDoneCallback);
    }
}
