using UnityEngine;

/// <summary>
/// Marker: LORNETIAText shows its text as set, without a localization lookup.
/// </summary>
public class LORNETIATextNotLocalize : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
