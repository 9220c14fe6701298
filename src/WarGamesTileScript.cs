/*
 * Drives the mode-select tile for a faction feud event. Populate stores the event data and loads
 * its background art. Update then refreshes the countdowns at most about once per second. Before
 * Populate, Update returns at once.
 */
using System;

using UnityEngine;
using EnhancedUI;
using TMPro;

using MisaFen;

public class WarGamesTileScript : ModeSelectPVETile
{
    [Header("War Games Tile")]
    public LORNETIATextMeshProUGUI timerText = null;
    public LORNETIATextMeshProUGUI startTimerText = null;
    public UnityEngine.UI.Image BGImage;

    public GameObject timerObj;
    public GameObject startTimerObj;
    public GameObject newStackObj;

    private float lastUpdateTime = 0;

    public FactionFeudData factionFeudData { get; private set; }

    void Update()
    {
        if (factionFeudData == null)
        {
            return;
        }
        // lastUpdateTime starts at 0, so the first refresh happens once Time.time passes one
        // second.
        if (Time.time - lastUpdateTime > 1f) 
        {
            lastUpdateTime = Time.time;
            DateTime now = TFUtils.ServerTimeUtc;
            double secondsUntilStart = (factionFeudData.startTime - now).TotalSeconds;
            double secondsUntilEnd = (factionFeudData.endTime - now).TotalSeconds;

            // Example: a start 3600 seconds away shows only the start timer. After the start, an
            // end 7200 seconds away shows only the end timer. Once the end has passed, both timers
            // are hidden.
            if (secondsUntilStart <= 0)
            {
                startTimerObj.SetActive(false);
                if (secondsUntilEnd > 0) 
                {
                    timerObj.SetActive(true);
                    timerText.text = PlayerInfoScript.BuildSeasonDaysString((int)secondsUntilEnd);
                }
                else 
                {
                    timerObj.SetActive(false);
                }
            } 
            else 
            {
                timerObj.SetActive (false);
                startTimerObj.SetActive (true);
                startTimerText.text = PlayerInfoScript.BuildSeasonDaysString ((int)secondsUntilStart);
            }
        }
    }

    public void OnClickTile()
    {
        OnClicked(); 
    }

    public void Populate(FactionFeudData factionFeudData)
    {
        this.factionFeudData = factionFeudData;
        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(factionFeudData.battleHubOTAArt, BGImage);
    }
}
