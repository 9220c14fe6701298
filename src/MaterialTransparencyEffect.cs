/*
 * Fades the tint alpha of a set of child renderers each frame. Start collects their renderers and,
 * per material, either reads the starting alpha from _TintColor or swaps in a different shader.
 * Update moves the alpha toward the target while SetTransparency(true) has been called that frame,
 * and back toward 1 otherwise, because the flag is cleared at the end of every Update.
 */
using UnityEngine;

public class MaterialTransparencyEffect : MonoBehaviour
{
    public GameObject[] ChildObj;

    private Color mOriginalColor;
    /// <summary>
    /// Shared by all renderers, so every child fades in step to the same alpha.
    /// </summary>
    private float mCurrentTransparency = 0.3f;
    /// <summary>
    /// Seconds for a full fade: with target 0 the alpha moves 1 / 0.5 = 2 per second, so going from
    /// 0.3 to 0 takes 0.15 s.
    /// </summary>
    private float mFallOff = 0.5f;
    private float mTargetTransparency;
    private bool mTransparencyFlag = true;
    //the render gameObject
    private Renderer[] mRenderers;


    /// <summary>
    /// Holds only for the current frame; Update resets the flag, so keeping the fade requires
    /// calling this every frame.
    /// </summary>
    public void SetTransparency(bool flag)
    {
        mTransparencyFlag = flag;
    }


    // Use this for initialization
    void Start()
    {

        // ChildObj is read here before the null check; the material setup below then runs on
        // the collected renderers.
        mRenderers = new Renderer[ChildObj.Length];
        if (ChildObj != null)
        {
            for (int i = 0; i < ChildObj.Length; i++)
            {
                mRenderers[i] = ChildObj[i].GetComponent<Renderer>();
            }
        }

        {
            for (int i = 0; i < mRenderers.Length; i++)
            {

                if (mRenderers[i] != null)
                {


                    if (mRenderers[i].material != null)
                    {



                        if (mRenderers[i].material.HasProperty("_TintColor"))
                        {




                            // With several tinted renderers, the last one read supplies the
                            // starting alpha for all of them.
                            mOriginalColor = mRenderers[i].material.GetColor("_TintColor");
                            mCurrentTransparency = mOriginalColor.a;



                        }

                        else
                        {
                            Material m = mRenderers[i].material;
                            if (m != null)
                            {

                                // Materials without _TintColor get this shader instead and are
                                // skipped by the alpha updates in Update.
                                m.shader = Shader.Find("LORNETIA/Desaturate_Z");






                            }


                        }
                    }
                    else
                    {
                        mCurrentTransparency = 1f;
                    }



                }
            }


        }
	}


    // Update is called once per frame
    void Update()
    {
        // Checks only the first renderer; null entries further on are skipped inside the loop
        // below.
        if (mRenderers.Length == 0 || mRenderers[0] == null)
        {
            return;
        }
        //transparency increases as black goes down 
        if (mTransparencyFlag == true)
        {
            if (mCurrentTransparency > mTargetTransparency)
            {
                // Steps down each frame and may go slightly below the target before the else
                // branch snaps it back.
                mCurrentTransparency -= (1.0f - mTargetTransparency) * Time.deltaTime / mFallOff;
            }

            else
            {
                mCurrentTransparency = mTargetTransparency;
            }
        }
        else
        {
            // Fades back toward fully opaque at the same rate and is clamped at 1.
            mCurrentTransparency += (1.0f - mTargetTransparency) * Time.deltaTime / mFallOff;
            if (mCurrentTransparency > 1f)
            {
                mCurrentTransparency = 1f;
            }
        }
        for (int i = 0; i < mRenderers.Length; i++)
        {
            if (mRenderers[i] != null && mRenderers[i].material.HasProperty("_TintColor"))
            {
                Color alpha = mRenderers[i].material.GetColor("_TintColor");
                alpha.a = mCurrentTransparency;
                mRenderers[i].material.SetColor("_TintColor", alpha);
            }

        }

        //rest the flag ,next time cal tar
        mTransparencyFlag = false;
    }
}
