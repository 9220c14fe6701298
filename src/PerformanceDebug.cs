/*
 * Serializable set of debug settings: a time scale, flags for which debug displays to show, an
 * input-lock print count and a print switch.
 */
using System;
using UnityEngine;

[Serializable]
public class PerformanceDebug
{
    public float timeScale = 1.0f;
    public bool charNameDisplay;
    public bool fpsDisplay;
    public bool inputLockStatusDisplay;
    public bool timeScaleDisplay;
    public bool gameStateDisplay;
    public bool animClipDisplay;
    public bool tutorialStateDisplay;
    public bool memoryStateDisplay;

    public int printInputLockCount;
    public bool shouldPrint;
}
