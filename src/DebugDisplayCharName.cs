using UnityEngine;
using TMPro;
using MisaFen;

/// <summary>
/// Debug overlay; its Update only checks for the battle scene and returns, and never writes mText.
/// </summary>
public class DebugDisplayCharName : MonoBehaviour
{
    private LORNETIATextMeshProUGUI mText;

	// Use this for initialization
	void Start()
    {
        mText = GetComponentInChildren<LORNETIATextMeshProUGUI>();
	}
	
	// Update is called once per frame
	void Update()
    {
        if (LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() != SceneFlowManager.Scene.Battle)
        {
            return;
        }
    }
}
