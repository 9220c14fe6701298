/*
 * Measures the frame rate in a coroutine that samples every `frequency` seconds and shows it as
 * text and as a coloured fill bar. When it is clicked while idle, it records samples for a fixed
 * span and then shows a summary popup. OnClickFPSCounter starts a capture. The coroutine adds
 * samples and calls StopCapture once the captured time reaches the limit. SetOnOffIndicator
 * switches the indicator label and tween between the two states.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using MisaFen;

public class DebugFPSCounter : MonoBehaviour
{

    public Image FillBar;
    public LORNETIATextMeshProUGUI FPScounter;
    public LORNETIATextMeshProUGUI OnOffIndicator;
    public TweenAlpha OnOffTween;
    public LORNETIATextMeshProUGUI ElapsedTimeText;

    public float frequency = 0.5f;
    /// <summary>
    /// Capture length in seconds; with the default 0.5 s interval a capture holds 20 samples.
    /// </summary>
    float mTimeToCapture = 10.0f;
    float mTotalCapturedTime = 0.0f;

    FPSStateEnum mCurrentState = FPSStateEnum.Idle;
    List<float> mCaptured = new List<float>();

    public float FramesPerSec { get; protected set; }

    enum FPSStateEnum
    {
        Captureing,
        Idle,
    }

    // Use this for initialization
    void Start()
    {
        
    }

    void OnEnable()
    {
        // Starts the sampling loop each time the component becomes enabled.
        StartCoroutine(FPS());
    }

    private IEnumerator FPS()
    {
        for (;;)
        {
            // Capture frames per second
            int lastFrameCount = Time.frameCount;
            float lastTime = Time.realtimeSinceStartup;
            yield return new WaitForSeconds(frequency);
            // Uses real time, so Time.timeScale does not affect the measured span; for example, 30
            // frames over 0.5 s gives 60 FPS.
            float timeSpan = Time.realtimeSinceStartup - lastTime;
            int frameCount = Time.frameCount - lastFrameCount;

            FramesPerSec = frameCount / timeSpan;

            if (mCurrentState == FPSStateEnum.Captureing)
            {
                // Adds the nominal interval, not the measured span, so capture length equals the
                // sample count times frequency.
                mTotalCapturedTime += frequency;
                mCaptured.Add(FramesPerSec);

                if (mTotalCapturedTime >= mTimeToCapture)
                {
                    StopCapture();
                }

                ElapsedTimeText.text = string.Format("{0:F1} Sec", mTotalCapturedTime);
            }

            if(FPScounter != null)
            {
                FPScounter.text = string.Format("{0:F1} FPS", FramesPerSec);
            }

            // A full bar means 60 FPS; for example, 45 FPS fills 0.75. The colour is lerped from
            // red at empty to green at full, and because Image clamps the fill to 0–1, faster
            // rates also show full green.
            FillBar.fillAmount = FramesPerSec / 60.0f;
            
            Color barColor = Color.Lerp(Color.red, Color.green, FillBar.fillAmount);
            FillBar.color = FPScounter.color = barColor;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnClickFPSCounter()
    {
        // Clicks during a capture are ignored; a capture ends only through the coroutine.
        if (mCurrentState == FPSStateEnum.Captureing)
        {
            return;
        }

        if (mCurrentState == FPSStateEnum.Idle)
        {
            StartCapture();
            mCurrentState = FPSStateEnum.Captureing;
            return;
        }
    }

    void StartCapture()
    {
        mTotalCapturedTime = 0.0f;
        mCaptured.Clear();

        SetOnOffIndicator(true);
    }

    void StopCapture()
    {
        // Returns to idle first, so the next click can start a new capture.
        mCurrentState = FPSStateEnum.Idle;
        SetOnOffIndicator(false);

        float total = 0;
        float maxFPS = 0;
        float minFPS = 100;

        foreach(float iterator in mCaptured)
        {
            float fps = (float)iterator;

            if(fps > maxFPS)
            {
                maxFPS = fps;
            }

            if(fps < minFPS)
            {
                minFPS = fps;
            }

            total += fps;
        }

        float average = total / mCaptured.Count;

        string message = "Duration : " + mTotalCapturedTime + " Sec\n";
        message += "Interval : " + frequency.ToString() + " Sec \n";
        message += "Total Frame Captured : " + mCaptured.Count.ToString() + "\n";
        message += "Average FPS : " + string.Format("{0:F2} FPS", average) + "\n";
        message += "Min FPS : " + string.Format("{0:F2} FPS", minFPS) + "\n";
        message += "Max FPS : " + string.Format("{0:F2} FPS", maxFPS) + "\n";

        Singleton<SimplePopupController>.Instance.ShowMessage("FPS Captured", message);
    }

    void SetOnOffIndicator(bool on)
    {
        OnOffIndicator.text = on ? "CAPTURING" : "OFF";
        OnOffIndicator.color = on ? Color.red : Color.white;

        if(on)
        {
            OnOffTween.enabled = true;
            OnOffTween.PlayForward();
        }
        else
        {
            OnOffTween.End();
            OnOffTween.enabled = false;
        }
    }
}
