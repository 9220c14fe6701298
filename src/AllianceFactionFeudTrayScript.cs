/*
 * Shows a faction-feud status tray whose text, timer and rank row follow the feud manager's
 * current or recent feud. Populate decides whether the tray is visible, refreshes the banner art
 * and hands a mode from CalcCurDisplayMode to SwitchDisplayMode, which sets the labels. Update
 * runs about once per second and recomputes the countdowns that CalcCurDisplayMode reads for
 * upcoming feuds. It calls Populate again when a countdown crosses zero, when a brawl timer runs
 * out or when the computed mode changes. The manager's unified-update event also triggers a full
 * Populate that starts the timer.
 */
using UnityEngine;
using System;
using MisaFen;
using System.Collections.Generic;
using System.Collections;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Each Populate fills the tray from FactionFeudManager.Instance, and Update keeps it current while
/// the component is enabled.
/// </summary>
public class AllianceFactionFeudTrayScript : MonoBehaviour
{
    /// <summary>
    /// Chosen by CalcCurDisplayMode from the manager's state, the opponent matchup and the
    /// countdown fields.
    /// </summary>
    private enum DisplayMode { COMING_SOON, STARTING_SOON, LIVE, SEARCHING, IN_PROGRESS, OVER }

    [Header("Data")]
    public LORNETIATextMeshProUGUI val_Message;
    public LORNETIATextMeshProUGUI val_Instruction;
    public LORNETIATextMeshProUGUI val_TimerInfo;
    public LORNETIATextMeshProUGUI val_Timer;
    public LORNETIATextMeshProUGUI val_Rank;
    public GameObject trayRoot;
    public GameObject timerRoot;
    public GameObject rankRoot;
    public GameObject endGameBottomSpacer;
    public GameObject endGameTopSpacer;
    public Image[] imagesToColor;
    public Image[] imagesToColorDark;
    public Image BannerODL;

    public AudioClip expandSound;
    public AudioClip collapseSound;
    public AudioClip clickSound;

    // Timers for the corresponding states
    private double secondsTillPrior;
    /// <summary>
    /// Seconds from server time to the feud's start and end times; Update sets them, and positive
    /// means still ahead.
    /// </summary>
    private double secondsTillStart;
    private double secondsTillEnd;
    /// <summary>
    /// Elapsed search time copied from the manager, shown while the state is Searching.
    /// </summary>
    private double secondsSearching;
    private double secondsTillBrawlEnd;

    // Updating
    private int timerTick = 30;
    /// <summary>
    /// Frames per second measured by ReCalcFPS; the refresh runs when timerTick reaches this, so
    /// roughly once per second.
    /// </summary>
    private int fps = 30;
    /// <summary>
    /// Stays false until a Populate with startTimer true, which is what lets Update begin ticking.
    /// </summary>
    private bool isTimerStarted = false;
    /// <summary>
    /// Latched true once an opponent matchup is seen, so the brawl timer keeps showing until the
    /// war time runs out even if the matchup disappears.
    /// </summary>
    private bool wasInBrawl = false;

    // Feuds
    private FactionFeudData currentFeud;
    private FactionFeudData previousFeud;

    // Rendering
    private CanvasGroup trayCanvas;
    /// <summary>
    /// Last mode applied; Update compares it with a fresh CalcCurDisplayMode to detect transitions.
    /// </summary>
    private DisplayMode currentDisplayMode;

    // unity version of start, start the panel stuff
    void Start()
    {
        // Must be set before Populate, which toggles its alpha and raycast blocking to show or
        // hide the tray.
        trayCanvas = trayRoot.GetComponent<CanvasGroup>();

        Populate(true);
    }

    // magic
    void OnEnable()
    {
        // Unified update
        FactionFeudManager.Instance.OnFactionFeudUnifiedUpdate += OnFactionFeudUpdate;
    }

    // unmagic
    void OnDisable()
    {
        // make sure it exists, could have been destroyed already
        if (FactionFeudManager.HasInstance)
        {
            // Unified update
            FactionFeudManager.Instance.OnFactionFeudUnifiedUpdate -= OnFactionFeudUpdate;
        }
    }

    // we need to do stuff!
    public void Populate(bool startTimer = false)
    {
        // Cached here because Update reads currentFeud's times and only ticks while it is
        // non-null.
        currentFeud = FactionFeudManager.Instance.curFactionFeud;
        previousFeud = FactionFeudManager.Instance.prevFactionFeud;

        // Visible while a feud is current, or for FactionFeudBannerTimeout minutes after the
        // previous one ended; e.g. a timeout of 60 with an end 45 minutes ago gives 60 - 45 = 15 >
        // 0. Whole minutes are truncated, so 59.9 minutes counts as 59.
        if((currentFeud != null || (previousFeud != null && (MiscParams.FactionFeudBannerTimeout - (int)(TFUtils.ServerTimeUtc - previousFeud.endTime).TotalMinutes) > 0)))
        {
            trayCanvas.alpha = 1;
            trayCanvas.blocksRaycasts = true;
            
            // Populate from Start or from a unified update turns on the timer; other refreshes
            // leave it as it was.
            if(startTimer == true)
                isTimerStarted = true;

            // Name comes from the current feud first and then the previous one, matching the feud
            // whose banner art is shown below.
            string seasonName       = string.Empty;
            if (FactionFeudManager.Instance.curFactionFeud != null)
            { 
                seasonName          = LORNETIALocalization.Get(FactionFeudManager.Instance.curFactionFeud.Name);
            }
            else if(FactionFeudManager.Instance.prevFactionFeud != null)
            {
                seasonName          = LORNETIALocalization.Get(FactionFeudManager.Instance.prevFactionFeud.Name);
            }
            else
            {
                seasonName          = "Previous";
            }

            string opponentName     = string.Empty;
            if (FactionFeudManager.Instance.curOpponentMatchup != null)
            {
                opponentName        = FactionFeudManager.Instance.curOpponentMatchup.factionName;
            }

            // May be -1, which SwitchDisplayMode shows as "--" while a coroutine waits for a real
            // rank.
            int yourRank            = FactionFeudManager.Instance.GetMyFactionRank();


            // Update Banner Art
            if (BannerODL != null)
            {
                if (FactionFeudManager.Instance.curFactionFeud != null && string.IsNullOrEmpty(FactionFeudManager.Instance.curFactionFeud.battleHubOTAArt) == false)
                {
                    // Loads the art only when the name differs from the texture already on the
                    // banner, so repeated Populate calls don't reload the same image. This reads
                    // BannerODL.sprite, so the banner is expected to have a sprite already.
                    if (CheckIfTextureNamesDifferent(FactionFeudManager.Instance.curFactionFeud.battleHubOTAArt, BannerODL.sprite.texture.name))
                    {
                        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(FactionFeudManager.Instance.curFactionFeud.battleHubOTAArt, 
                            BannerODL, null, null, false, true, null, 0.5f);
                        BannerODL.gameObject.SetActive(true);
                    }
                }
                else if (FactionFeudManager.Instance.prevFactionFeud != null && string.IsNullOrEmpty(FactionFeudManager.Instance.prevFactionFeud.battleHubOTAArt) == false)
                {
                    if (CheckIfTextureNamesDifferent(FactionFeudManager.Instance.prevFactionFeud.battleHubOTAArt, BannerODL.sprite.texture.name))
                    {
                        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(FactionFeudManager.Instance.prevFactionFeud.battleHubOTAArt, 
                            BannerODL, null, null, false, true, null, 0.5f);
                        BannerODL.gameObject.SetActive(true);
                    }
                }
            }

            // Mode is computed from the countdown fields as they stand; before Update first fills
            // them they are all 0, so an Upcoming feud shows LIVE until the next tick corrects it.
            SwitchDisplayMode(CalcCurDisplayMode(), seasonName, opponentName, yourRank);
        }
        else
        {
            // Hidden by transparency and by no longer blocking raycasts, so taps pass through
            // while the object stays active and Update keeps running.
            trayCanvas.alpha = 0;
            trayCanvas.blocksRaycasts = false;
        }
    }


    // switches colors, text, ect
    private void SwitchDisplayMode(DisplayMode displayMode, string seasonName = "", string opponentFactionName = "", int finalRank = 0)
    {
        // Resets the shared elements first, so each case only turns on what it needs; the timer
        // row and rank row start hidden in every mode.
        timerRoot.SetActive(false);
        endGameBottomSpacer.SetActive(true);
        rankRoot.SetActive(false);
        val_Message.text = string.Empty;
        val_Instruction.text = LORNETIALocalization.Get("!!FF_TRAY_TAP_FOR_DETAILS");

        // Stored before the switch so Update's change check compares against what is actually on
        // screen.
        currentDisplayMode = displayMode;
        switch (displayMode)
        {
            case DisplayMode.COMING_SOON:
                // The localized strings carry a "{0}" slot filled with the season or opponent
                // name.
                val_Message.text = LORNETIALocalization.Get("!!FF_TRAY_COMING_SOON").Replace("{0}", seasonName);
                break;
            case DisplayMode.STARTING_SOON:
                val_Message.text = LORNETIALocalization.Get("!!FF_TRAY_STARTING_SOON").Replace("{0}", seasonName);
                val_TimerInfo.text = LORNETIALocalization.Get("!!STARTS_IN");
                timerRoot.SetActive(true);
                break;
            case DisplayMode.LIVE:
                val_Message.text = LORNETIALocalization.Get("!!FF_TRAY_LIVE").Replace("{0}", seasonName);
                val_TimerInfo.text = LORNETIALocalization.Get("!!ENDS");
                timerRoot.SetActive(true);
                break;
            case DisplayMode.SEARCHING:
                val_Message.text = LORNETIALocalization.Get("!!FF_TRAY_SEARCHING");
                val_TimerInfo.text = LORNETIALocalization.Get("!!ELAPSED");
                timerRoot.SetActive(true);
                break;

            case DisplayMode.IN_PROGRESS:
                val_Message.text = LORNETIALocalization.Get("!!FF_TRAY_IN_PROGRESS").Replace("{0}", opponentFactionName);
                val_TimerInfo.text = LORNETIALocalization.Get("!!FF_ATTACK_TIMER");
                timerRoot.SetActive(true);
                break;

            case DisplayMode.OVER:
                val_Message.text = LORNETIALocalization.Get("!!FF_TRAY_OVER").Replace("{0}", seasonName);
                // Rank text is set first and overwritten below when the rank is still unknown.
                val_Rank.text = LORNETIALocalization.Get("!!RANK") + " " + finalRank.ToString();
                rankRoot.SetActive(true);
                endGameTopSpacer.SetActive(true);
                // -1 means the rank isn't known yet; UpdateRank replaces the placeholder once
                // GetMyFactionRank returns something else.
                if (finalRank == -1)
                {
                    val_Rank.text = "--";
                    StartCoroutine(UpdateRank());
                }
                break;
        }
    }

    /// <summary>
    /// Off maps to OVER, Searching to SEARCHING, and Active or Brawling to IN_PROGRESS when there
    /// is an opponent matchup and to LIVE otherwise. Upcoming steps through the countdowns:
    /// COMING_SOON while the prior time is ahead, STARTING_SOON while the start is ahead, then
    /// LIVE. Any other state falls through to OVER.
    /// </summary>
    private DisplayMode CalcCurDisplayMode()
    {
        if (FactionFeudManager.Instance.curState == FactionFeudManager.State.Off)
        {
            return DisplayMode.OVER;
        }

        if (FactionFeudManager.Instance.curState == FactionFeudManager.State.Searching)
        {
            return DisplayMode.SEARCHING;
        }

        if (FactionFeudManager.Instance.curState == FactionFeudManager.State.Upcoming)
        {
            if (secondsTillPrior > 0)
            {
                return DisplayMode.COMING_SOON;
            }
            else if (secondsTillStart > 0)
            {
                return DisplayMode.STARTING_SOON;
            }
            else
            {
                return DisplayMode.LIVE;
            }
        }

        if (FactionFeudManager.Instance.curState == FactionFeudManager.State.Active)
        {
            if (FactionFeudManager.Instance.curOpponentMatchup != null)
            {
                return DisplayMode.IN_PROGRESS;
            }
            else
            {
                return DisplayMode.LIVE;
            }
        }

        if (FactionFeudManager.Instance.curState == FactionFeudManager.State.Brawling)
        {
            if (FactionFeudManager.Instance.curOpponentMatchup != null)
            {
                return DisplayMode.IN_PROGRESS;
            }
            else
            {
                return DisplayMode.LIVE;
            }
        }

        return DisplayMode.OVER;
    }

    // someone wants to know about the faction
    public void onClickTray()
    {
        // An empty routing string is converted by the manager into its default flag before the
        // unified update is requested.
        onClickGoToFeud();
        LORNETIASoundPlayer.Instance.PlayOneShot(clickSound);
    }

    // someone wants to know about the faction
    public void onClickGoToFeud(string routing = "")
    {
        // Turns a routing string into the flag the manager's UnifiedUpdate expects, so UI buttons
        // can request a specific destination by string.
        FactionFeudManager.UnifiedUpdateCallbackFlag convertedRouting = FactionFeudManager.Instance.ConvertRoutingStringToFlag(routing);
        FactionFeudManager.Instance.UnifiedUpdate(convertedRouting);
    }

    /// <summary>
    /// Polls the manager once per frame and stops as soon as the rank is no longer -1; it does not
    /// stop on its own if the rank never arrives.
    /// </summary>
    private IEnumerator UpdateRank()
    {
        int yourRank = FactionFeudManager.Instance.GetMyFactionRank();

        while (yourRank == -1)
        {
            yield return 0;
            yourRank = FactionFeudManager.Instance.GetMyFactionRank();
        }

        val_Rank.text = LORNETIALocalization.Get("!!RANK") + " " + yourRank.ToString();
    }

    private void ReCalcFPS()
    {
        // Despite the name this is frames per second, the reciprocal of the last frame's duration:
        // deltaTime 0.02 gives 50.
        double frameTimeMs = 1 / Time.deltaTime;

        fps = Mathf.RoundToInt((float)frameTimeMs);
    }

    /// <summary>
    /// Compares only the trailing characters both names share, so a name with an extra prefix still
    /// matches. For example, "a/banner" against "banner" compares "banner" with "banner" and
    /// returns false. If either name is empty, both substrings are empty and the result is false.
    /// </summary>
    private bool CheckIfTextureNamesDifferent(string texName1, string texName2)
    {
        int minLength = Mathf.Min(texName1.Length, texName2.Length);

        int tex1BufferAmt = texName1.Length - minLength;
        int tex2BufferAmt = texName2.Length - minLength;

        string strToCheckAgainst1 = texName1.Substring(tex1BufferAmt, minLength);
        string strToCheckAgainst2 = texName2.Substring(tex2BufferAmt, minLength);

        if (strToCheckAgainst1 == strToCheckAgainst2)
        {
            return false;
        }

        return true;
    }

    private void Update()
    {
        timerTick++;
        // Besides the frame gate, it needs a current feud and a started timer; with only a
        // previous feud the tray stays visible but its timers don't tick.
        if (currentFeud != null && isTimerStarted && timerTick >= fps)
        {
            timerTick = 0;
            ReCalcFPS();

            // Check if this is this the first update. If it is, do not check for hub re-population.

            bool firstCheck = false;
            // All three countdowns at zero means they were never computed. Skipping the crossing
            // checks then stops the jump from 0 to a negative value from counting as a crossing
            // and forcing a needless Populate.
            if (secondsTillPrior == 0 && secondsTillStart == 0 && secondsTillEnd == 0)
            {
                firstCheck = true;
            }

            double oldTillPrior = secondsTillPrior;
            double oldTillStart = secondsTillStart;
            double oldTillEnd = secondsTillEnd;

            DateTime serverNow = TFUtils.ServerTimeUtc;
            secondsTillPrior =  (currentFeud.priorTime - serverNow).TotalSeconds;
            secondsTillStart = (currentFeud.startTime - serverNow).TotalSeconds;
            secondsTillEnd = (currentFeud.endTime - serverNow).TotalSeconds;
            secondsSearching = FactionFeudManager.Instance.searchElapsedTime;

            // A countdown moving from zero or above to below zero marks a phase boundary, and each
            // one repopulates. Several can fire in the same tick.
            if(firstCheck == false)
            {
                if(secondsTillPrior < 0 && oldTillPrior >= 0)
                { Populate(); }
                if(secondsTillStart < 0 && oldTillStart >= 0)
                { Populate(); }
                if(secondsTillEnd < 0 && oldTillEnd >= 0)
                { Populate(); }
            }

            if (FactionFeudManager.Instance.curState == FactionFeudManager.State.Searching)
            {
                val_Timer.text = PlayerInfoScript.BuildSeasonDaysString((int)secondsSearching);
            }
            else
            {
                // If in brawl, save
                if (FactionFeudManager.Instance.curOpponentMatchup != null)
                {
                    wasInBrawl = true;
                }

                // While a brawl is latched, the manager's war time replaces the feud countdowns.
                // When it reaches zero the timer shows 0, the latch clears and the tray
                // repopulates.
                if (wasInBrawl)
                {
                    secondsTillBrawlEnd = FactionFeudManager.Instance.warTimeLeftInFeud;
                    if (secondsTillBrawlEnd > 0)
                    {
                        // The formatted war-time string is only written while the timer label is
                        // active in the hierarchy.
                        if(val_Timer.gameObject.activeInHierarchy)
                            val_Timer.text = FactionFeudManager.Instance.warTimeLeftInFeudInString;
                    }
                    else
                    {
                        val_Timer.text = PlayerInfoScript.BuildSeasonDaysString(0);
                        wasInBrawl = false;
                        Populate();
                    }
                }
                else if (secondsTillPrior > 0)
                {
                    val_Timer.text = PlayerInfoScript.BuildSeasonDaysString((int)secondsTillPrior);
                }
                else if (secondsTillStart > 0)
                {
                    val_Timer.text = PlayerInfoScript.BuildSeasonDaysString((int)secondsTillStart);
                }
                else if (secondsTillEnd > 0)
                {
                    val_Timer.text = PlayerInfoScript.BuildSeasonDaysString((int)secondsTillEnd);
                }
                else
                {
                    val_Timer.text = PlayerInfoScript.BuildSeasonDaysString(0);
                }
            }

            // Catches mode changes that no countdown crossing covered, such as a manager state
            // change between unified updates.
            if (currentDisplayMode != CalcCurDisplayMode())
            {
                currentDisplayMode = CalcCurDisplayMode();
                Populate();
            }
        }
    }

    /// <summary>
    /// Subscribed in OnEnable, so each unified update restarts the timer and rebuilds the tray.
    /// </summary>
    private void OnFactionFeudUpdate()
    {
        Populate(true);
    }
}
