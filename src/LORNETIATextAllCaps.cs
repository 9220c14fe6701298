using UnityEngine;

/// <summary>
/// Marker: LORNETIAText upper-cases its text at Start and on every change.
/// </summary>
public class LORNETIATextAllCaps : MonoBehaviour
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
