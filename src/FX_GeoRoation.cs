/*
 * Spins the object every frame about each enabled local axis at speed degrees per second; when
 * several axes are set, their rotations apply one after another.
 */
using UnityEngine;

public class FX_GeoRoation : MonoBehaviour
{
    public bool rotX = false;
    public bool rotY = false;
    public bool rotZ = false;
    public float speed = 10f;

    private void Update()
    {
        if (rotX) {
            transform.Rotate(1 * speed * Time.deltaTime, 0, 0);
        }

        if (rotY) {
            transform.Rotate(0, 1 * speed * Time.deltaTime, 0);
        }

        if (rotZ) {
            transform.Rotate(0, 0, 1 * speed * Time.deltaTime);
        }
    }
}
