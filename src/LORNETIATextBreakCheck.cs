using UnityEngine;

/// <summary>
/// Marker: LORNETIAText shrinks its font until the longest word fits one line.
/// </summary>
public class LORNETIATextBreakCheck : MonoBehaviour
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
