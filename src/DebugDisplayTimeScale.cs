/*
 * Debug readout that finds its child text label and image at start, and does nothing per frame
 * outside the Battle and FrontEnd scenes.
 */
using UnityEngine;
using TMPro;
using MisaFen;
using UnityEngine.UI;

public class DebugDisplayTimeScale : MonoBehaviour
{
    public LORNETIATextMeshProUGUI TimeValue;
    private Image mImage;

    // Use this for initialization
    void Start()
    {
        TimeValue = this.GetComponentInChildren<LORNETIATextMeshProUGUI>();
        mImage = GetComponentInChildren<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        // Continues only in the Battle or FrontEnd scene; every other scene returns at once.
        if (LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() != SceneFlowManager.Scene.Battle && 
            LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() != SceneFlowManager.Scene.FrontEnd)
        {
            return;
        }
    }
}
