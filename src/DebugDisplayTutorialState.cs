using UnityEngine;
using TMPro;
using MisaFen;

public class DebugDisplayTutorialState : MonoBehaviour
{
    public LORNETIATextMeshProUGUI DisplayBlock;
    public LORNETIATextMeshProUGUI DisplayState;
    public LORNETIATextMeshProUGUI DisplayStepState;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // The object name is matched exactly, so renaming the loading panel changes this check.
        if(GameObject.Find("LoadingScenePanel_DONOTRENAME") != null)
        {
            return;
        }
    }
}
