using UnityEngine;

public class FX_ResetTransform : MonoBehaviour
{
    public bool resetPosition = false;
    public bool resetScale = false;

    void Start()
    {
        if (resetPosition == true){
        // Sets the world position, not the local one.
        transform.position = new Vector3 (0,0,0);
        }

        if (resetScale == true){
        transform.localScale = new Vector3 (1,1,1);
        }
    }

    void Update()
    {
        // Keeps the object at the world origin every frame while resetPosition is set.
        if (resetPosition == true){
        transform.position = new Vector3 (0,0,0);
        }
    }
}
