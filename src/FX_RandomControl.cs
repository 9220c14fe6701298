/*
 * Drives a random glimmer on a UI element. Start fills in the mask image, the Mask, and the
 * glimmer and particle objects, and decides whether the glimmer is forced off. If it is not forced
 * off, Start hides both objects and schedules RandomSwitch to repeat at a random interval. Each
 * switch shows either the glimmer (or plays its slide tween) or the particle, and a delayed call
 * then hides both. Update watches ForceDisableGlimmer: when it turns on, Update hides all children
 * and cancels the schedule; when it turns off, Update restores them and runs Start again.
 */
using MisaFen;
using UnityEngine;
using UnityEngine.UI;

public class FX_RandomControl : MonoBehaviour
{
    // Mask image + mask component, looked up in Start() when not assigned
    public Image mMaskImage;
    public Mask MaskComponent;
    // Glimmer
    public GameObject obj1;
    // Particle
    public GameObject obj2;

    public float maskHideTime = 1f;
    public bool UseSeparateMaskImage;
    // Low-end device check resolved at Start()
    bool mIsLowEnd = false;
    bool mIsAndroid = false;
    // Designer can force-disable the glimmer
    public bool ForceDisableGlimmer = false;
    public UITweenController SlideTween;
    // Set when the glimmer was hidden, used to detect transitions
    bool mGlimmerHidden;

    /// <summary>
    /// These bound the repeat interval, drawn once per Start call; the defaults give a switch every
    /// 6 to 11 seconds.
    /// </summary>
    public float randomMin = 6f;
    public float randomMax = 11f;

    void Start()
    {
        // Only wire components and query device state in play mode
        if (Application.isPlaying)
        {
            if (!mMaskImage)
            {
                mMaskImage = GetComponent(typeof (Image)) as Image;
            }

            if (null == MaskComponent)
            {
                MaskComponent = GetComponent<Mask>();
            }

            if (!obj1)
            {
                obj1 = gameObject.FindInChildren("Glimmer");
            }

            if (!obj2)
            {
                obj2 = gameObject.FindInChildren("Particle");
            }

            // With a slide tween, the first Animator under this object, inactive ones included, is
            // switched off.
            if (SlideTween != null)
            {
                // animator handles when they're visible
                GetComponentInChildren<Animator>(true).enabled = false;
            }

            mIsLowEnd = KFFLODManager.IsLowEndDevice();
            mIsAndroid = Application.platform == RuntimePlatform.Android;

        // gems, cat fish glimmer
            if (name.Equals("Sprite_Gem_Mask"))
                ForceDisableGlimmer = true;

            if (GetComponentInParent<AbilityFillTileScript>())
                ForceDisableGlimmer = true;
        }

        // Outside play mode, both flags keep whatever values they already hold.
        if (mIsLowEnd || mIsAndroid) {
            ForceDisableGlimmer = true;
        }

        // Without both objects, no switching is scheduled.
        if (null == obj1 || null == obj2)
            return;

        // start off, disable condition
        {
            if (!ForceDisableGlimmer)
            {
                if (obj1 && obj2 && mMaskImage)
                {
                    obj1.SetActive(false);
                    obj2.SetActive(false);
                    mMaskImage.enabled = false;
                    // The first switch comes after 0 to 4 whole seconds, because the integer
                    // overload excludes 5; the repeat interval stays fixed until Start runs again.
                    InvokeRepeating("RandomSwitch", Random.Range(0, 5), Random.Range(randomMin, randomMax));
                }
            }
        }
    }

    void RandomSwitch()
    {
        // if the parent was deactivated in any way
        if (gameObject.activeSelf)
        {
            RandomSwitchCo();
        }
    }
    
    /// <summary>
    /// Both outcomes have equal odds. Index 0 shows the glimmer and hides the particle. Index 1
    /// shows the particle, and hides obj1 only when no tween controls it. In both cases, everything
    /// is hidden again after maskHideTime seconds.
    /// </summary>
    void RandomSwitchCo()
    {
        int randomIndex = Random.Range(0, 2);

        if (randomIndex == 0)
        {
            if (obj1)
            {
                if (SlideTween != null)
                {
                    SlideTween.Play();
                }
                else
                {
                    obj1.SetActive(true);
                }
            }

            if (UseSeparateMaskImage && mMaskImage)
                mMaskImage.enabled = true;

            if (obj2)
            {
                obj2.SetActive(false);
            }
        }
        else
        {
            if (obj1 && SlideTween == null)
            {
                obj1.SetActive(false);
            }

            if (UseSeparateMaskImage && mMaskImage)
                mMaskImage.enabled = false;

            if (obj2)
            {
                obj2.SetActive(true);
            }
        }

        Invoke("HideSpriteAfterDelay", maskHideTime);
    }
    
    /// <summary>
    /// Turns off both objects whichever one was shown; the mask image follows only when
    /// UseSeparateMaskImage is set.
    /// </summary>
    void HideSpriteAfterDelay()
    {
        if (UseSeparateMaskImage)
            mMaskImage.enabled = false;
        obj1.SetActive(false);
        obj2.SetActive(false);
    }

    void Update()
    {
        // Acts only when the flag changes. CancelInvoke drops both the repeating switch and any
        // pending hide. On low-end or Android devices, the rerun Start sets the flag again, so the
        // glimmer is hidden on the next frame.
        if (ForceDisableGlimmer && !mGlimmerHidden)
        {
            GlimmerOn(false);
            mGlimmerHidden = true;
            CancelInvoke();
        }
        else if (!ForceDisableGlimmer && mGlimmerHidden)
        {
            GlimmerOn(true);
            mGlimmerHidden = false;
            Start();
        }
    }

    /// <summary>
    /// Switches every direct child and the Mask component together.
    /// </summary>
    void GlimmerOn(bool enable)
    {
        // all children of this control script's gameObject
        for (int i = 0; i < transform.childCount; ++i)
        {
            transform.GetChild(i).gameObject.SetActive(enable);
        }

        if (MaskComponent != null)
        {
            MaskComponent.enabled = enable;
        }

        if (mMaskImage != null)
        {
            if (UseSeparateMaskImage)
                mMaskImage.enabled = enable;
        }
    }
}
