using UnityEngine;

/// <summary>
/// Scrolls the main texture of the object's renderer by uvAnimationRate per second.
/// </summary>
public class UVScrollScript : MonoBehaviour
{
    public Vector2 uvAnimationRate = Vector2.zero;

    private Vector2 uvOffset = Vector2.zero;
    private Renderer mRenderer;

    void LateUpdate()
    {
        if (mRenderer == null)
        {
            mRenderer = GetComponent<Renderer>();
            if (mRenderer == null)
            {
                return;
            }
        }
        uvOffset += uvAnimationRate * Time.deltaTime;
        if (mRenderer.enabled)
        {
            mRenderer.material.mainTextureOffset = uvOffset;
        }
    }
}
