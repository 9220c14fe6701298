using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Holds references only; the tile has no logic of its own.
/// </summary>
public class RosterMovesTokenTileScript : MonoBehaviour
{
    public GameObject ItemAttachPoint;

    public LORNETIATextMeshProUGUI val_AmtOwned;

    public UITweenController UpgradeTween;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
