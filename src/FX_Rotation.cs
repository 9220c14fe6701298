/*
 * Spins about local z at 6 × speed degrees per second.
 */
using UnityEngine;

public class FX_Rotation : MonoBehaviour
{
    public float speed = 10f;
    
    void Start()
    {
        
    }

    void Update()
    {
        transform.Rotate(0, 0, 6 * speed * Time.deltaTime);
    }
}
