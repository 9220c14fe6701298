/*
 * Holds inspector references to one bonus stat's text and icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BonusGearTileScript : MonoBehaviour {    
    public LORNETIATextMeshProUGUI val_StatText;
    public Image val_StatIcon;
}
