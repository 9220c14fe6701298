/*
 * Toggles a set of HUD objects for capture; the first call deactivates them, because the flag
 * starts false and is flipped after it is applied.
 */
using UnityEngine;
using MisaFen;

public class DebugHideUIForBattle : MonoBehaviour
{
    [Header("--- Cymetec Wants Them Hidden For Capture --- ")]
    public GameObject[] DebugHideObjects;
    bool isHiding = false;
    bool debugStatus = false;


    public void HideBattleHudForCapture()
    {
        foreach (GameObject hiddenThing in DebugHideObjects)
        {
            hiddenThing.SetActive(isHiding);
        }

        isHiding = !isHiding;
    }

    void Update()
    {
       
    }


}
