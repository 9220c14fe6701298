/*
 * Once at start, gives screenLogo's material one of three textures with equal odds; the integer
 * Random.Range excludes 3, so exactly one branch runs.
 */
using UnityEngine;

public class FX_RandomTextureSwap : MonoBehaviour
{
    public Texture logo1;
    public Texture logo2;
    public Texture logo3;
    public GameObject screenLogo;

    void Start()
    {
        int randomIndex = Random.Range(0, 3);

        Renderer r = screenLogo.GetComponent(typeof(Renderer)) as Renderer;

        if (randomIndex == 0)
        {
            r.material.mainTexture = logo1;
        }

        if (randomIndex == 1)
        {
            r.material.mainTexture = logo2;
        }

        if (randomIndex == 2)
        {
            r.material.mainTexture = logo3;
        }
    }

    void Update()
    {
    }
}
