using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Holds references only; the tile has no logic of its own.
/// </summary>
public class RosterMovesRequirementTileScript : MonoBehaviour
{
    public GameObject XMark;

    public GameObject CheckMark;

    public LORNETIATextMeshProUGUI val_RequirementText;

    public GameObject RarityStarGroup;

    public GameObject[] RarityStars;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
