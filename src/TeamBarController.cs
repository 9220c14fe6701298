/*
 * Drives one team's health bar HUD. It has a main fill that eases toward the target health, a
 * damage fill that drains after a delay, star markers at health thresholds, and a row of countdown
 * notches built once the session is ready. SetHealth stores the target that Update animates and
 * that SetHealthCountdown and ShowFailMark compare against. SetHealthCountdown fills notch icons
 * and advances the countdown bar one notch per call. ShowFailMark then cracks a notch, using the
 * normal or the failed bar depending on whether health has fallen to that notch, and IsBusy
 * reports whether any notch icon is still busy.
 */
using MisaFen;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TeamBarController : MonoBehaviour
{
    public float HealthBarLerpSpeed = 1f;
    public float DamageBarDelay = 2f;
    public float DamageBarSpeed = .7f;

    public Image heroHPBarDamage;
    public Image heroHPBar;

    public Image healthCountdownBar;
    public Image healthCountdownBar_Cracked;
    public Image healthCountdownBar_Failed;
    public Image healthCountdownBar_Failed_Cracked;
    public GameObject healthCountdownCrackVFX;

    public Transform layoutParent;

    public GameObject[] battleStars;
    /// <summary>
    /// Image of each star in battleStars, in the same order, so index i here matches star i's
    /// health threshold.
    /// </summary>
    private List<Image> battleStarImages = new List<Image>();

    public UITweenController lootRushPositionTween;

    /// <summary>
    /// Health fraction, 0..1, that the bars move toward; starts full.
    /// </summary>
    private float mTargetHealth = 1f;
    /// <summary>
    /// Seconds left before the damage bar starts draining; at or below zero it drains.
    /// </summary>
    private float mDamageBarTimer = 1f;

    /// <summary>
    /// Countdown value last used to gate the countdown bar; it is 0 when no notch was counted.
    /// </summary>
    private float mHealthCountdownFillAmountSource;
    /// <summary>
    /// Number of notch steps the countdown bar has advanced; it also decides which notch gets the
    /// crack effect.
    /// </summary>
    private int mHealthCountdownFillNotchReached;

    private List<HealthBarNotch> notches = new List<HealthBarNotch>();
    private List<HealthBarNotchIcon> icons = new List<HealthBarNotchIcon>();

    /// <summary>
    /// Notches are built from Update rather than Awake, after SessionManager reports ready.
    /// </summary>
    bool isNotchSetupDone = false;

    /// <summary>
    /// Hides the four countdown bars and places the stars; star placement reads heroHPBar's rect,
    /// so that image and battleStars must be assigned.
    /// </summary>
    void Awake()
    {
        InitializeHealthCountdown();
        InitializeStarPositions();
    }

    /// <summary>
    /// Nothing runs until SessionManager is ready; notches are built on the first ready frame and
    /// the bars are animated on every frame after that.
    /// </summary>
    void Update()
    {
        if (!Singleton<SessionManager>.Instance.IsReady())
            return;

        if (!isNotchSetupDone)
        {
            SetupNotches();
        }

        UpdateHealthBar();
    }

    void InitializeHealthCountdown()
    {
        if (healthCountdownBar != null)
        {
            healthCountdownBar.gameObject.SetActive(false);
        }

        if (healthCountdownBar_Cracked != null)
        {
            healthCountdownBar_Cracked.gameObject.SetActive(false);
        }

        if (healthCountdownBar_Failed != null)
        {
            healthCountdownBar_Failed.gameObject.SetActive(false);
        }

        if (healthCountdownBar_Failed_Cracked != null)
        {
            healthCountdownBar_Failed_Cracked.gameObject.SetActive(false);
        }
    }

    void InitializeStarPositions()
    {
        for (int i = 0; i < battleStars.Length; i++)
        {
            var star = battleStars[i];

            // GetStarHPReq gives a percentage, so 50 becomes 0.5.
            float percent = MiscParams.GetStarHPReq(i) * 0.01f;

            var position = star.transform.localPosition;

            var rc = heroHPBar.rectTransform.rect;

            // The star's x is the bar's left edge plus that fraction of its width, so 0.5 puts it
            // at the middle; y and z are kept.
            position.x = rc.xMin + heroHPBar.rectTransform.rect.width * percent;

            star.transform.localPosition = position;

            var starImg = star.GetComponent<Image>();

            battleStarImages.Add(starImg);
        }
    }

    void UpdateStarIcons(float percent)
    {
        // The first curStarCount stars show their own sprite because the override is cleared, and
        // the rest show the empty-star sprite; with 2 earned of 3, only the third is empty.
        int curStarCount = RewardManager.GetStarCount(percent);

        for (int i = 0; i < battleStarImages.Count; i++)
        {
            var starImg = battleStarImages[i];

            if (i < curStarCount)
            {
                starImg.overrideSprite = null;
            }
            else
            {
                starImg.overrideSprite = Singleton<SharedSpritesHolder>.Instance.EmptyStarSprite;
            }
        }
    }

    /// <summary>
    /// With animate, the main bar eases toward percent and the damage bar waits DamageBarDelay
    /// before draining. Without it, both fills jump to percent and the timer goes below zero, so
    /// the drain branch runs with nothing left to drain.
    /// </summary>
    public void SetHealth(float percent, bool animate = true)
    {
        mTargetHealth = percent;

        if (animate)
            mDamageBarTimer = DamageBarDelay;
        else
        {
            heroHPBarDamage.fillAmount = mTargetHealth;
            heroHPBar.fillAmount = mTargetHealth;

            mDamageBarTimer = -1f;
        }

        UpdateStarIcons(percent);
    }

    public float GetHealthPercentage()
    {
        return mTargetHealth;
    }

    void UpdateHealthBar()
    {
        // Each frame covers guiDelta * HealthBarLerpSpeed of the remaining gap; a factor of 1 or
        // more snaps straight to the target.
        if (heroHPBar != null)
            heroHPBar.fillAmount = Mathf.Lerp(heroHPBar.fillAmount, mTargetHealth, PZGame.guiDelta * HealthBarLerpSpeed);
        
        // After the delay, the damage bar falls at DamageBarSpeed per unit of guiDelta and is
        // clamped at the target, so a health rise above it lifts it to the target at once.
        if (mDamageBarTimer <= 0f)
        {
            if (heroHPBarDamage != null)
            {
                heroHPBarDamage.fillAmount -= PZGame.guiDelta * DamageBarSpeed;

                if (heroHPBarDamage.fillAmount < mTargetHealth)
                    heroHPBarDamage.fillAmount = mTargetHealth;
            }
        }
        else
        {
            mDamageBarTimer -= PZGame.guiDelta;
        }
    }

    public void SetupNotches()
    {
        // Set before anything can return, so a missing notch prefab still stops further build
        // attempts.
        isNotchSetupDone = true;
        
        ClearNotches();

        HealthBarNotch notchPrefab = Singleton<BattleHudController>.Instance.healthBarNotchPrefab;

        if (notchPrefab == null) return;

        // Parent preference is layoutParent, then the health bar image, then this object.
        var parent =
            layoutParent != null ?
            layoutParent.transform :
            heroHPBar != null ?
            heroHPBar.transform :
            transform;

        var newParent = new GameObject();

        newParent.name = "HealthBarNotchParent";
        newParent.transform.SetParent(parent, false);
        // As the first sibling it is drawn before the parent's other children, so the notches sit
        // behind them.
        newParent.transform.SetAsFirstSibling();

        parent = newParent.transform;

        parent.localPosition = Vector3.zero;
        parent.localScale = Vector3.one;
        parent.localEulerAngles = Vector3.zero;

        // Horizontal layout group
        HorizontalLayoutGroup horzLayout = newParent.AddComponent(typeof(HorizontalLayoutGroup)) as HorizontalLayoutGroup;
        horzLayout.padding = new RectOffset(0, 0, 0, 0);
        horzLayout.spacing = 0;
        horzLayout.childAlignment = TextAnchor.MiddleCenter;
        // Notches keep their own widths and sit side by side, centred, with no spacing; only their
        // height is stretched.
        horzLayout.childForceExpandWidth = false;
        horzLayout.childForceExpandHeight = true;

        // Content size fitter
        ContentSizeFitter sizeFitter = newParent.AddComponent(typeof(ContentSizeFitter)) as ContentSizeFitter;
        sizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        sizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;

        RectTransform rectTransform = newParent.GetComponent(typeof(RectTransform)) as RectTransform;
        
        if (rectTransform != null)
        {
            parent = rectTransform;
            RectTransform heroRectTransform = heroHPBar.transform as RectTransform;
            // The row is sized to the health bar's rect so the notches span it; this reads
            // heroHPBar even when layoutParent was chosen as parent.
            rectTransform.sizeDelta = new Vector2(heroRectTransform.rect.width, heroRectTransform.rect.height);
            rectTransform.anchoredPosition = Vector3.zero;
        }

        if (parent != null)
        {
            int notchesPerHealthBar = WPGame.GetHealthCountdownNotchesPerHealthBar();
            
            for (int i = 0; i < notchesPerHealthBar; i++)
            {
                var notch = parent.InstantiateAsChild(notchPrefab);

                if (notch != null)
                {
                    // The first flag is true only for the last notch, and each notch gets one icon
                    // child.
                    notch.Init(i == (notchesPerHealthBar - 1), 0);
                    notches.Add(notch);

                    HealthBarNotchIcon iconprefab = Singleton<BattleHudController>.Instance.healthBarNotchIconPrefab;

                    if (iconprefab != null)
                    {
                        var iconinstance = notch.transform.InstantiateAsChild(iconprefab);

                        if (iconinstance != null)
                        {
                            iconinstance.Init(false, false, false, true);

                            icons.Add(iconinstance);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Icons are destroyed before the notches that hold them, and both lists are emptied so later
    /// calls see the new count.
    /// </summary>
    void ClearNotches()
    {
        foreach (var icon in icons)
        {
            if (icon != null)
            {
                UnityEngine.Object.Destroy(icon.gameObject);
            }
        }

        icons.Clear();

        foreach (var notch in notches)
        {
            if (notch != null)
            {
                UnityEngine.Object.Destroy(notch.gameObject);
            }
        }

        notches.Clear();
    }

    /// <summary>
    ///  Set health countdown bar to display the percentage left of timer
    /// </summary>
    /// <param name="countdownPercent">Percent of timer left</param>
    public bool SetHealthCountdown(float countdownPercent, float maxPercent, int maxLoot, out int healthNotchCount)
    {
        // count is the number of notches actually built, which can be fewer than
        // notchesPerHealthBar if an instantiation returned null.
        int count = notches.Count;

        healthNotchCount = 0;

        int notchesPerHealthBar = WPGame.GetHealthCountdownNotchesPerHealthBar();

        // With 4 notches per bar, notchSize is 0.25, and health 0.6 gives floor(2.4) = 2 plus 1
        // for the 0.1 remainder, so 3 markers have been passed; full health gives 4 and the cap
        // below holds it there.
        float notchSize = 1f / notchesPerHealthBar;

        // calculate the number of markers already passed by the health bar
        int markersAlreadyPassed = Mathf.FloorToInt(mTargetHealth / notchSize) + ((mTargetHealth % notchSize) > 0f ? 1 : 0);

        if (markersAlreadyPassed > notchesPerHealthBar)
        {
            markersAlreadyPassed = notchesPerHealthBar;
        }

        // Point at which the countdown has covered every notch under the current health; with 3
        // markers and 4 notches it is 0.75, and it sets the return value.
        float healthOffset = markersAlreadyPassed * (1f / count);
        
        // Actual size of a collectable notch
        float countdownNotchSize = 1f / count;

        for (int j = 0; j < count; j++)
        {
            if (notches[j] != null)
            {
                // A notch is filled when the countdown has entered it and its start lies at or
                // below both the health and maxPercent. With 4 notches, health 0.6 and countdown
                // 0.6, notch 2 (start 0.5) is filled, 0.1 above its start, a fill of 0.4; notch 3
                // (start 0.75) lies above health and stays empty.
                bool filled = countdownPercent > ((float)j / count) && (j * countdownNotchSize) <= mTargetHealth && (j * countdownNotchSize) <= maxPercent;

                float countdownFillAmt = 0f;

                if (filled)
                {
                    float amountAbove = countdownPercent - (j * countdownNotchSize);
                    countdownFillAmt = amountAbove >= countdownNotchSize ? 1f : (amountAbove / countdownNotchSize);

                    // The partial fill only decides whether the notch counts, and notches at or
                    // past markersAlreadyPassed never add to healthNotchCount.
                    if (countdownFillAmt > 0f && j < markersAlreadyPassed)
                    {
                        healthNotchCount++;

                        if (j < icons.Count && icons[j] != null)
                        {
                            // The icon shows filled only once the countdown has passed the whole
                            // notch, so notch 2 at 0.6 is not (0.6 < 0.75); icons at index maxLoot
                            // and above get the second and third flags set.
                            filled = countdownPercent >= ((float)(j + 1) / count);

                            icons[j].Init(filled, j >= maxLoot, j >= maxLoot, true);
                        }
                    }
                }
            }
        }

        if (healthCountdownBar != null)
        {
            // The countdown bar follows the countdown only while at least one notch was counted;
            // otherwise the source is 0 and the bar cannot advance past step 0.
            mHealthCountdownFillAmountSource = healthNotchCount > 0 ? countdownPercent : 0f;

            // The bar moves at most one notch per call. With 4 notches and 2 steps reached the
            // target is 0.5; a source of 0.6 shows the bar at 0.5 and raises the step count to 3,
            // so the fill stays one step behind the counter.
            float targetFillAmt = (float)mHealthCountdownFillNotchReached / notches.Count;

            if (mHealthCountdownFillAmountSource >= targetFillAmt)
            {
                healthCountdownBar.gameObject.SetActive(true);
                healthCountdownBar.fillAmount = targetFillAmt;
                mHealthCountdownFillNotchReached++;
            }
        }

        // True once the countdown has reached healthOffset, meaning it has passed every notch
        // below the current health.
        return (countdownPercent >= healthOffset);
    }

    /// <summary>
    /// Out-of-range indices are ignored. failed depends on health alone: with 4 notches and index
    /// 1, health 0.2 is at or below 0.25 and uses the failed bars, while health 0.3 keeps the
    /// normal ones. Either way the bar is filled to the end of that notch, 0.5 here, before the
    /// crack coroutine starts.
    /// </summary>
    public void ShowFailMark(int failNotchCount)
    {
        int count = notches.Count;

        // Notch size
        float countdownNotchSize = 1f / count;

        if (failNotchCount < 0 || failNotchCount >= count)
            return;

        bool failed = mTargetHealth <= (failNotchCount * countdownNotchSize); // Do not consider notches

        // hide icon
        if (failNotchCount >= 0 && failNotchCount < icons.Count && icons[failNotchCount] != null)
        {
            icons[failNotchCount].Hide();
        }

        // Show fail marker
        Image bar = !failed ? healthCountdownBar: healthCountdownBar_Failed;
        var barCracked = !failed ? healthCountdownBar_Cracked : healthCountdownBar_Failed_Cracked;

        if (bar != null)
        {
            bar.gameObject.SetActive(true);

            if (failed)
            {
                // Failed path: only the failed bar is set here, and ShowFailedCrackedNotch
                // animates its cracked bar in and then hides this one.
                bar.fillAmount = countdownNotchSize * (failNotchCount + 1);

                StartCoroutine(ShowFailedCrackedNotch(bar, barCracked));
            }
            else
            {
                bar.fillAmount = countdownNotchSize * (failNotchCount + 1);

                // Normal path: both bars end at the notch, and ShowFailedCrackedNotch2 then
                // shrinks the normal bar by one step so only the cracked bar's fill covers that
                // last notch.
                barCracked.fillAmount = countdownNotchSize * (failNotchCount + 1);

                StartCoroutine(ShowFailedCrackedNotch2(bar, barCracked));
            }            
        }
    }

    /// <summary>
    /// After 0.3 s the crack VFX is placed on a notch and shifted right by half that notch's width.
    /// The cracked bar then grows by one step over 0.2 s while fading from transparent to opaque
    /// and ends matching bar, after which bar is hidden.
    /// </summary>
    IEnumerator ShowFailedCrackedNotch(Image bar, Image crackedBar)
    {
        // Short wait
        yield return new WaitForSeconds(0.3f);

        if (crackedBar != null && bar != null)
        {
            // The crack effect goes on the last notch the countdown fill reached, not on
            // failNotchCount. The index is kept within the notch list.
            int notchIndex = Mathf.Clamp(mHealthCountdownFillNotchReached - 1, 0, notches.Count - 1);

            GameObject explodeFX = UnityExtensions.InstantiateAsChild(notches[notchIndex].gameObject, healthCountdownCrackVFX);

            RectTransform notchTransform = notches[notchIndex].transform as RectTransform;

            float centeredXPos = notchTransform.GetWidth() / 2f;

            explodeFX.transform.localPosition += new Vector3(centeredXPos, 0f, 0f);
            
            // Showing Cracked view
            
            float duration = 0.2f;

            int count = WPGame.GetHealthCountdownNotchesPerHealthBar();

            // step uses notchesPerHealthBar rather than notches.Count, so the two must agree for
            // the animated slice to line up with a notch.
            float step = 1f / count;

            // With bar at 0.5 and 4 notches, the cracked bar sweeps from 0.25 to 0.5.
            float fillStart = bar.fillAmount - step;

            crackedBar.gameObject.SetActive(true);

            crackedBar.fillAmount = fillStart;

            var color = new Color(1f, 1f, 1f, 0f);

            crackedBar.color = color;

            while (duration > 0f)
            {
                duration -= Time.deltaTime;

                if (duration < 0f)
                {
                    duration = 0f;
                }

                // 0 -> 1

                float percent = (0.2f - duration) / 0.2f;
                
                // percent rises from 0 to 1 as duration runs down from 0.2, and the clamp at 0
                // makes the last frame land exactly on 1.
                crackedBar.fillAmount = fillStart + step * percent;

                color = new Color(color.r, color.g, color.b, percent);

                crackedBar.color = color;

                yield return null;
            }

            // Final values are set explicitly, so the cracked bar ends at bar's fill and fully
            // opaque whatever the frame timing.
            crackedBar.fillAmount = bar.fillAmount;

            crackedBar.color = Color.white;
        }

        // Runs even when crackedBar is null, so the failed bar is always hidden and emptied after
        // the wait.
        if (bar != null)
        {
            bar.gameObject.SetActive(false);
            bar.fillAmount = 0;
        }
    }

    /// <summary>
    /// Normal-path counterpart: the cracked bar is shown opaque at the fill ShowFailMark gave it
    /// and the same crack VFX is placed. The normal bar then shrinks from that fill by one step
    /// over 0.2 s, for example from 0.5 down to 0.25 with 4 notches.
    /// </summary>
    IEnumerator ShowFailedCrackedNotch2(Image bar, Image crackedBar)
    {
        // Short wait
        yield return new WaitForSeconds(0.3f);

        if (crackedBar != null)
        {
            crackedBar.gameObject.SetActive(true);
            crackedBar.color = Color.white;

            if (bar != null)
            {
                int notchIndex = Mathf.Clamp(mHealthCountdownFillNotchReached - 1, 0, notches.Count - 1);

                GameObject explodeFX = UnityExtensions.InstantiateAsChild(notches[notchIndex].gameObject, healthCountdownCrackVFX);

                RectTransform notchTransform = notches[notchIndex].transform as RectTransform;

                float centeredXPos = notchTransform.GetWidth() / 2f;

                explodeFX.transform.localPosition += new Vector3(centeredXPos, 0f, 0f);

                // Showing Cracked view

                float duration = 0.2f;

                int count = WPGame.GetHealthCountdownNotchesPerHealthBar();

                float step = 1f / count;

                float fillStart = crackedBar.fillAmount;

                bar.gameObject.SetActive(true);

                bar.fillAmount = fillStart;
                
                while (duration > 0f)
                {
                    duration -= Time.deltaTime;

                    if (duration < 0f)
                    {
                        duration = 0f;
                    }

                    // 1 -> 0

                    float percent = (0.2f - duration) / 0.2f;

                    bar.fillAmount = fillStart - step * percent;

                    yield return null;
                }

                bar.fillAmount = fillStart - step;
            }
        }
    }

    /// <summary>
    /// An inactive bar reports not busy; otherwise it is busy while any notch icon says it is.
    /// </summary>
    public bool IsBusy()
    {
        if (!gameObject.activeInHierarchy)
            return false;

        return icons.Exists(icon => icon != null && icon.IsBusy());
    }
}
