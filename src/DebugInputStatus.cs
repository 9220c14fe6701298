using UnityEngine;
using TMPro;
using MisaFen;

/// <summary>
/// Holds a label and an image for input status; both Start and Update are empty.
/// </summary>
public class DebugInputStatus : MonoBehaviour
{
    public LORNETIATextMeshProUGUI label;
    public UnityEngine.UI.Image sp;
    // Use this for initialization
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
