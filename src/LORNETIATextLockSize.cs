using UnityEngine;

/// <summary>
/// Marker: LORNETIAText skips sizing at Start and resizes only for break checks.
/// </summary>
public class LORNETIATextLockSize : MonoBehaviour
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
