using UnityEngine;
using System.Collections;
using System.Collections.Generic;
/// <summary>
/// Assign to a gameobject with a SpriteRenderer whose hierarchy may contain other sprites.
/// 
/// The script can lerp the color of all child sprites, scroll their material textures, or twinkle the root sprite between startColor and endColor.
/// </summary>
public class VFX_MapParticleEffect : MonoBehaviour {

	public bool ColorLerp;
    public Color startColor = new Vector4(1.0f,1.0f,1.0f,1.0f);
    public Color endColor   = new Vector4(1.0f,1.0f,1.0f,1.0f);
    public float lerpSpeed  = 2.0f;
    SpriteRenderer[] rend;

    public bool ColorScroll;
    public float scrollSpeed = 0.5f;
    private SpriteRenderer spriteRend;

    public bool TwinkleSwitch;
    private float start_a;
    public float waitTime = 1.0f;
    private bool TwinkleSwitchOn;
    private bool TwinkleSwitchOff;
    private bool twinkleRunning;

    void Start()
    {
        // Includes inactive children and the root's own SpriteRenderer, so colour lerp and scroll
        // reach sprites that are enabled later.
        rend = GetComponentsInChildren<SpriteRenderer>(true);
        spriteRend = GetComponent<SpriteRenderer>();

        start_a = spriteRend.color.a;
        // Alpha decides which twinkle phase comes first. An alpha from 0.4 to 0.6 sets neither
        // flag, so TwinkleCoroutine changes nothing.
        if (start_a > 0.6f)
        {
            TwinkleSwitchOn = true;
            TwinkleSwitchOff = false;
        }
        if (start_a < 0.4f)
        {
            TwinkleSwitchOff = true;
            TwinkleSwitchOn = false;
        }

    }

    void Update()
    {
        if (ColorLerp)
        {
            ColorChange();
        }

        if (ColorScroll)
        {
            ColorScrollAnim();
        }

        if(TwinkleSwitch && !twinkleRunning)
        {
            twinkleRunning = true;
            StartCoroutine(TwinkleCoroutine());
        }
    }

    void OnDisable()
    {
        // Disabling only the component leaves its coroutines running, so stop the twinkle here;
        // Update starts one again when re-enabled.
        StopAllCoroutines();
        twinkleRunning = false;
    }

    void ColorChange()
    {
        // lerpSpeed is the length of one half-cycle in seconds and must be non-zero. With 2.0, t
        // rises from 0 to 1 over 2 s, then falls back over the next 2 s.
        float t = Mathf.PingPong(Time.time, lerpSpeed) / lerpSpeed;
        for (int i = 0; i < rend.Length; i++)
        {
            rend[i].color = Color.Lerp(startColor, endColor, t);
        }
    }

    void ColorScrollAnim()
    {      
        for (int i = 0; i < rend.Length; i++)
        {
            float offset = Time.time * scrollSpeed;
            // Reading .material gives each renderer its own material instance, so the offset does
            // not change the shared asset. The offset grows without limit.
            rend[i].material.mainTextureOffset = new Vector2(offset, 0f);
        }
    }
    
    void TwinkleOn()
    {
        // Color.Lerp clamps t to 0..1, so any lerpSpeed of 1 or more gives endColor outright.
        spriteRend.color = Color.Lerp(startColor, endColor, lerpSpeed);
    }
    void TwinkleOff()
    {
        spriteRend.color = Color.Lerp(endColor, startColor, lerpSpeed);

    }

    IEnumerator TwinkleCoroutine()
    {
        if (TwinkleSwitchOn)
        {
            TwinkleOff();
            yield return new WaitForSeconds(waitTime);
            TwinkleSwitchOff = true;
            TwinkleSwitchOn = false;
        }

        if (TwinkleSwitchOff)
        {
            TwinkleOn();
            yield return new WaitForSeconds(waitTime);
            TwinkleSwitchOn = true;
            TwinkleSwitchOff = false;
        }
        twinkleRunning = false;
    }
}
