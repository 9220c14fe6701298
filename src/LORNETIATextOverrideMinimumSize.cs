using UnityEngine;

public class LORNETIATextOverrideMinimumSize : MonoBehaviour
{
    /// <summary>
    /// Read once at LORNETIAText Start, where it replaces MIN_FONTSIZE for that text.
    /// </summary>
    public int newMinimumSize = 8;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
