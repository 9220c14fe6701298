/*
 * Shows a pip as on or off by toggling its hole object.
 */
using UnityEngine;

public class BattleCharInfoPopupPip : MonoBehaviour
{
    [SerializeField]
    private GameObject pipHole;

    public void Populate(bool isActive)
    {
        if (pipHole != null)
        {
            pipHole.SetActive(isActive);
        }
    }
}
