/*
 * Each frame swings the renderer's _TintColor from startColor to endColor and back, over a
 * two-second cycle.
 */
using UnityEngine;

public class FX_ColorAnimation : MonoBehaviour {

    private Renderer rend;
    public Color startColor;
    public Color endColor;
    void Start()
    {
        rend = GetComponent<Renderer>();
    }

    void Update()
    {
        float ping = Mathf.PingPong(Time.time, 1.0f) / 1.0f;
        rend.material.SetColor("_TintColor", Color.Lerp(startColor, endColor, ping));
    }
}
