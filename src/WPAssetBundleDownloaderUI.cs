/*
 * Drives the asset bundle loading display. Each frame it works out the loading phase from the
 * scene and session state, turns per-phase progress into one overall 0–1 value, and shows it as
 * text, a percentage and a scaled bar with a moving glow. Overall progress is the summed weight of
 * finished phases plus the current phase's fraction times its weight, taken from a five-entry
 * weight table. Visibility depends on a hidden-labels flag, a count of disable requests and a
 * counter that starts once progress reaches 1. Scene loads unhide the labels.
 */
using System;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class WPAssetBundleDownloaderUI : Singleton<WPAssetBundleDownloaderUI>
{
    // ========================================================== PUBLIC

    public LORNETIATextMeshProUGUI messageLabel;
    public LORNETIATextMeshProUGUI dataLabel;
    public LORNETIATextMeshProUGUI percentLabel;
    public GameObject progressBar;
    public GameObject progressBarFill;
    public GameObject progressBarGlow;

    String origMessageLabelText;

    WPAssetBundleDownloaderBackground bg;

    bool messageLabelsHidden;

    int disableProgressBarCount;

    const float BAR_MAX_WIDTH = 192.0f;

    public bool forceBusy { get; set; }
    public bool ForceHideProgressBar;
    /// <summary>
    /// A count rather than a flag, so nested callers can each disable and re-enable; it never drops
    /// below zero, so extra enables are ignored.
    /// </summary>
    public void DisableProgressBar(bool disable)
    {
        if (disable)
        {
            ++disableProgressBarCount;
        }
        else
        {
            --disableProgressBarCount;
            if (disableProgressBarCount < 0)
            {
                disableProgressBarCount = 0;
            }
        }
    }

    // ========================================================== CONSTRUCTORS

    protected override void Awake()
    {
        SceneManager.sceneLoaded += SetUnhide;

        base.Awake();
    }


    void Start()
    {
        bg = FindObjectOfType(typeof(WPAssetBundleDownloaderBackground)) as WPAssetBundleDownloaderBackground;

        if (messageLabel != null && origMessageLabelText == null)
        {
            origMessageLabelText = messageLabel.text;
        }

        if (dataLabel != null)
        {
            dataLabel.text = string.Empty;
        }

        messageLabelsHidden = false;
    }
    protected override void OnDestroy()
    {
        SceneManager.sceneLoaded -= SetUnhide;

        base.OnDestroy();
    }

    void SetUnhide(Scene scenename, LoadSceneMode SceneMode)
    {
        HideMessageLabel(false);
    }

    void Update()
    {
        UpdateMessage();
    }
    bool progressBarEnabled = true;
    int progressBarDone;

    /// <summary>
    /// Phase weights indexed by phase value minus one, so the phase with value 1 uses the first
    /// entry; together they sum to 1.0.
    /// </summary>
    float[] SegmentRatio = new float[] { 0.1f, 0.1f, 0.6f, 0.1f, 0.1f };

    public float GetSegmentRatio(ABLoadingPhase ph = ABLoadingPhase.None)
    {
        // None weighs nothing, and Completed and SceneLoading weigh the whole bar, so those phases
        // never index the table.
        if(ph == ABLoadingPhase.None)
        {
            return 0f;
        }
        if(ph == ABLoadingPhase.Completed || ph == ABLoadingPhase.SceneLoading)
        {
            return 1f;
        }

        ph = ph != ABLoadingPhase.None ? ph : GetCurrentLoadingPhase();

        return SegmentRatio[(int)ph-1];
    }

    bool ShouldDisplayProgressBar(float progress)
    {
        // Once progress reaches 1, every later call increments the counter, including each of the
        // several calls made within one UpdateMessage.
        if (progress >= 1.0f || progressBarDone > 0)
        {
            progressBarDone += 1;
        }
        // Besides the base conditions, the display stays shown unless a forced hide or a disable
        // request is active and the counter has passed 3. For example, with a disable request,
        // progress at 1 and all three widgets set, one UpdateMessage pass counts 1, 2 and 3 and
        // keeps everything visible. The next frame's first call counts 4 and hides it.
        return !messageLabelsHidden && progressBarEnabled && progress >= 0.0f && (!(ForceHideProgressBar || disableProgressBarCount > 0) || !(progressBarDone > 3));
    }

    public ABLoadingPhase GetCurrentLoadingPhase()
    {
        // Checks run in order; within Connect the latest stage is tested first, so a ready session
        // reports CharacterODB even when earlier flags are also set.
        MisaFen.SceneFlowManager.Scene sc = MisaFen.SceneFlowManager.Instance.GetCurrentScene();

        if (sc == MisaFen.SceneFlowManager.Scene.AssetLoader
            || sc == MisaFen.SceneFlowManager.Scene.StartUp
            )
        {
            return ABLoadingPhase.InitialAB;
        }

        if(sc == MisaFen.SceneFlowManager.Scene.Connect)
        {
            if(!SessionManager.HasInstance)
                return ABLoadingPhase.InitialAB;

            if (SessionManager.Instance.IsReady())
            {
                return ABLoadingPhase.CharacterODB;
            }

            if (SessionManager.Instance.IsLoadDataDone())
            {
                return ABLoadingPhase.UserLoading;
            }

            if (SessionManager.Instance.IsDataLoadingStarted)
            {
                return ABLoadingPhase.DataLoading;
            }

            if (SessionManager.Instance.IsVersionCheckStarted)
            {
                return ABLoadingPhase.VersionCheck;
            }
        }

        if (sc == MisaFen.SceneFlowManager.Scene.Loading)
        {
            return ABLoadingPhase.SceneLoading;
        }

        if (sc == MisaFen.SceneFlowManager.Scene.FrontEnd
            || sc == MisaFen.SceneFlowManager.Scene.Battle
            )
        {
            if (MainMenuController.IsMainInitDone)
            {
                return ABLoadingPhase.Completed;
            }
            if (WPGame.IsWPGameInitDone)
            {
                return ABLoadingPhase.Completed;
            }
            // FrontEnd or Battle before either init flag is set still counts as scene loading.
            return ABLoadingPhase.SceneLoading;
        }

        // Other scenes, and Connect with no session flag set, fall through to None.
        return ABLoadingPhase.None;
    }

    public void UpdateMessage()
    {
        string phaseMessage = string.Empty;
        float progress = -1f;
        bool e1 = forceBusy;

        float phaseRatio = GetSegmentRatio();

        e1 = GetProgressCallback(out phaseMessage, out progress);

        if (messageLabel != null)
        {
            bool showProgressBar = ShouldDisplayProgressBar(progress);
            messageLabel.gameObject.SetActive(showProgressBar);
            if (dataLabel != null)
            {
                dataLabel.gameObject.SetActive(showProgressBar);
            }

            // The label always shows this fixed text, whatever message the callback returned. When
            // a data label is set, the text moves there and the message label is blanked.
            phaseMessage = "LOADING";
            if (showProgressBar)
            {
                messageLabel.text = phaseMessage;
                if (dataLabel != null)
                {
                    messageLabel.text = string.Empty;
                    dataLabel.text = phaseMessage;
                }
            }
        }

        if (percentLabel != null)
        {
            bool showProgressPercent = ShouldDisplayProgressBar(progress);
            percentLabel.gameObject.SetActive(showProgressPercent);
            if (showProgressPercent)
            {
                // For example, progress 0.456 shows "46%".
                percentLabel.text = (progress < 0.0f) ? string.Empty : (progress * 100).ToString("F0") + "%";
            }
        }
        	
		if (progressBar != null)
		{
            bool showProgressBar = ShouldDisplayProgressBar(progress);
            progressBar.SetActive(showProgressBar);
            if (showProgressBar && progress >= 0.0f && progressBarFill != null)
            {
                // The fill's local X scale equals progress, running from 0 to 1.
                progressBarFill.transform.SetLocalScaleX(progress);

                float minX = -210.5f;
                float maxX = 210.5f;

                // The glow widens with the bar until it reaches BAR_MAX_WIDTH. For example,
                // progress 0.25 gives 105.25, a scale of about 0.55; from about 0.456 onward the
                // scale stays at 1.
                float barX = 421.0f * progress;
                if(barX < BAR_MAX_WIDTH)
                {
                    progressBarGlow.transform.SetLocalScaleX(barX / BAR_MAX_WIDTH);
                }
                else
                {
                    progressBarGlow.transform.SetLocalScaleX(1.0f);
                }
                // The glow slides between the bar ends, from -210.5 to 210.5; for example, it sits
                // at 0 when progress is 0.5.
                progressBarGlow.transform.SetLocalPositionX(Mathf.Lerp(minX, maxX, progress));
            }
        }
    }

    public float GetDoneLoadProgress()
    {
        // Sums the weights of every phase with a lower value than the current one. For example, if
        // values 1 and 2 are table phases, phase 3 starts at 0.1 + 0.1 = 0.2.
        ABLoadingPhase current = GetCurrentLoadingPhase();
        int phase = (int)current;
        float lp = 0.0f;
        for(int i = 1; i<phase; i++)
        {
            lp += GetSegmentRatio((ABLoadingPhase)i);
        }
        return lp;
    }
    
    public int totalLoadProgress
    {
        get;
        private set;
    }

    //These progress shouldn't return values greater than 1 at any point. All progresses are normalized to 0 to 1
    public bool GetProgressCallback(out string msg, out float progress)
    {
        // Adds the current phase's raw progress, divided by its total and multiplied by its
        // weight, to the finished phases' weight, then caps the result at 1. For example, with 0.2
        // done and a 0.6-weight phase half finished, it gives 0.2 + 0.5 × 0.6 = 0.5. It always
        // returns true.
        progress = 0.0f;

        ABLoadingPhase cp = MisaFen.Singleton<WPAssetBundleDownloaderUI>.Instance.GetCurrentLoadingPhase();

        float phaseRatio = GetSegmentRatio(cp);
        progress = GetDoneLoadProgress();

        if (cp == ABLoadingPhase.InitialAB)
        {
            float val = MisaFen.LORNETIASingleton<WPAssetBundleDownloader>.Instance.GetLoadProgress() / GetPhaseTotalProgress(ABLoadingPhase.InitialAB);
            progress += val*phaseRatio;
        }
        else if (cp == ABLoadingPhase.VersionCheck)
        {
            float val = MisaFen.Singleton<SessionManager>.Instance.GetInitProgress() / GetPhaseTotalProgress(ABLoadingPhase.VersionCheck);
            progress += val*phaseRatio;
        }
        else if (cp == ABLoadingPhase.DataLoading && MisaFen.Singleton<LoadingManager>.Instance != null)
        {
            // Skipped when no LoadingManager instance exists, which leaves progress at the
            // finished phases' weight.
            float val = MisaFen.Singleton<LoadingManager>.Instance.GetLoadProgress() / GetPhaseTotalProgress(ABLoadingPhase.DataLoading);
            progress += val * phaseRatio;
        }
        else if (cp == ABLoadingPhase.UserLoading)
        {
            float val = MisaFen.Singleton<SessionManager>.Instance.GetUserLoadProgress() / GetPhaseTotalProgress(ABLoadingPhase.UserLoading);
            progress += val * phaseRatio;
        }
        else if (cp == ABLoadingPhase.CharacterODB && progress < 1.0f)
        {
            float val = MisaFen.LORNETIASingleton<WPAssetBundleDownloader>.Instance.GetCharLoadProgress() / GetPhaseTotalProgress(ABLoadingPhase.CharacterODB);
            progress += val*phaseRatio;
        }

        if (progress > 1.0f)
            progress = 1.0f;

        // currentProgress keeps the highest value seen; lower readings leave it unchanged,
        // although the returned progress itself can fall.
        if(progress > currentProgress)
        {
            currentProgress = progress;
        }
        else if(progress < currentProgress)
        {
        }

        msg = LORNETIALocalization.Get("!!LOADING");
        return true;
    }

    public int GetPhaseTotalProgress(ABLoadingPhase ph)
    {

        int total = 0;

        if (ph == ABLoadingPhase.InitialAB)
        {
            total = MisaFen.LORNETIASingleton<WPAssetBundleDownloader>.Instance.totalLoadProgress;
        }
        else if (ph == ABLoadingPhase.VersionCheck)
        {
            total = MisaFen.Singleton<SessionManager>.Instance.totalInitProgress;
        }
        else if (ph == ABLoadingPhase.DataLoading)
        {
            total = MisaFen.Singleton<LoadingManager>.Instance.totalLoadProgress;
        }
        else if (ph == ABLoadingPhase.UserLoading)
        {
            total = MisaFen.Singleton<SessionManager>.Instance.totalUserLoadProgress;
        }
        else if (ph == ABLoadingPhase.CharacterODB)
        { 
            total = MisaFen.LORNETIASingleton<WPAssetBundleDownloader>.Instance.totalCharLoadProgress;
        }

        // A zero total becomes 10, so the division in GetProgressCallback never divides by zero;
        // phases outside the table also get 10.
        if(total == 0)
        {
            return 10;
        }

        return total;
    }

    public float currentProgress;

    public void HideMessageLabel(bool hide = true)
    {
        messageLabelsHidden = hide;

        // trigger update message
        UpdateMessage();
    }

    public void EnableBusyIcon(bool e)
    {
        if (BusyIcon3DController.HasInstance)
        {
            BusyIcon3DController.Instance.EnableBusyIcon(e);
        }
    }

    public bool IsReadyToDownload()
    {
        // If no background was found at Start, downloading counts as ready immediately.
        return (bg == null) || bg.IsReadyToDownload();
    }

    public void DestroyUI()
    {
        if (bg != null)
        {
            // Removes the background first and then this object, both immediately rather than at
            // the end of the frame.
            DestroyImmediate(bg.gameObject);
            bg = null;
        }
        DestroyImmediate(gameObject);
    }
}
