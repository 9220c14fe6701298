using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One notch of the health countdown on a team health bar; the last notch of a bar marks its end.
/// </summary>
public class HealthBarNotch : MonoBehaviour
{
    public Image notchImage;
    public GameObject endMarker;

    public bool IsLastNotch { get; private set; }
    public int FillState { get; private set; }

    public void Init(bool isLastNotch, int fillState)
    {
        IsLastNotch = isLastNotch;
        FillState = fillState;
        if (endMarker != null)
        {
            endMarker.SetActive(isLastNotch);
        }
    }
}
