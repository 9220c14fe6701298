/*
 * A singleton that animates the roster rim light toward the current wrestler class colour and back
 * to the colour it had at Start. Both methods are coroutines that step a Lerp once per frame and
 * do nothing on low-end devices. ConvertBackToDefaultColor depends on Start having captured
 * defaultColor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

public class RosterLightController : Singleton<RosterLightController>
{
    public Color CurrentRimLightColor { get { return RosterRimLight.color; } }
    public float currentIntensity { get { return RosterRimLight.intensity; } }
    public Light EvoPointLight;
    public Light RosterDirectional;
    public Light RosterRimLight;
    Color defaultColor;
    // Start is called before the first frame update
    void Start()
    {
        // Captured once so ConvertBackToDefaultColor has a colour to return to.
        if (RosterRimLight != null) { defaultColor = RosterRimLight.color; }
    }

    public IEnumerator ConvertToClassColor()
    {
        if (!MisaFen.KFFLODManager.IsLowEndDevice())
        {
            string currentClass = Singleton<FrontEndWrestlerController>.Instance.currentClass;
            Color classColor = new Color();
            Singleton<FrontEndWrestlerController>.Instance.ClassColorAssign(currentClass, out classColor);
            // The loop ends once both the colour and the intensity have reached their goals.
            float lightIntensityGoal = 1.8f;
            while (RosterRimLight.color != classColor || !Mathf.Approximately(currentIntensity, lightIntensityGoal))
            {
                // Lerping from the current value each frame closes a fraction of the remaining
                // gap. At 60 fps, deltaTime*2 is about 3.3% per frame for colour, and deltaTime*20
                // is about a third of the gap for intensity.
                RosterRimLight.color = Color.Lerp(CurrentRimLightColor, classColor, Time.deltaTime * 2);
                RosterRimLight.intensity = Mathf.Lerp(currentIntensity, lightIntensityGoal, (Time.deltaTime * 20));
                yield return null;
            }
        }
    }

    public IEnumerator ConvertBackToDefaultColor()
    {
        if (!MisaFen.KFFLODManager.IsLowEndDevice())
        {
            while (CurrentRimLightColor != defaultColor)
            {
                RosterRimLight.color = Color.Lerp(CurrentRimLightColor, defaultColor, Time.deltaTime * 2);
                RosterRimLight.intensity = Mathf.Lerp(currentIntensity, 5f, (Time.deltaTime * 20));
                yield return null;
            }
            // After the loop, colour and intensity are set to exact values, so the default state
            // always ends at intensity 5.
            RosterRimLight.color = defaultColor;
            RosterRimLight.intensity = 5f;
        }
    }
}
