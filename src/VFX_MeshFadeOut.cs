using UnityEngine;
using System.Collections.Generic;

public class VFX_MeshFadeOut : MonoBehaviour {

	/// <summary>
    /// Alpha Fade an object/character/link using their mesh materials. Use on Objects, Sword Attacks, Characters, Weapons etc
    /// Simple script so there is no need for all of the values used in VFX_MeshShader
    /// </summary>


    public float FadeStartDelay = 2.0f;
    public float FadeSpeed = 1.0f;
    // Store all materials
    List<Material> mCurrentMats = null;
    bool mInitDone = false;
    float mAlpha = 1.0f;
    float mTimer = 0.0f;
    bool mFadeDone = false;

    void Start()
    {
        Init();
    }

    void Init()
    {
        // Rebuilt on every Init, so renderers added after Start are only picked up if Init runs
        // again.
        mCurrentMats = new List<Material>();
        // Store all renderers
        Renderer[] components = GetComponentsInChildren<Renderer>(true);
        foreach (Renderer rend in components)
        {
            // Get the material
            Material testMat = rend.material;
            if (testMat != null)
            {
                mCurrentMats.Add(testMat);
            }
        }
        mInitDone = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (mFadeDone) return;

        // Call init, this is to handle objects that are disabled at startup
        if (mInitDone == false) Init();

        mTimer += Time.deltaTime;
        if (mTimer >= FadeStartDelay)
        {
            // FadeSpeed is the seconds taken from alpha 1 to 0. With the defaults, the fade starts
            // at 2 s and ends at about 3 s. The last frame may push alpha slightly below 0.
            mAlpha -= Time.deltaTime / FadeSpeed;
            // Update all materials
            foreach (Material mat in mCurrentMats)
            {
                // Only materials with _TintColor fade. Others stay opaque but still count toward
                // completion.
                if (mat.HasProperty("_TintColor"))
                {
                    Color col = mat.GetColor("_TintColor");
                    col.a = mAlpha;
                    mat.SetColor("_TintColor", col);
                }
            }
            // Check for fade out
            if (mAlpha <= 0.0f)
            {
                mFadeDone = true;
            }
        }
    }
}
