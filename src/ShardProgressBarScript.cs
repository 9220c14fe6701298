/*
 * Drives a shard progress bar. Populate sets the count text, the fill amount, the white flash
 * scale and blue or yellow colors, then starts or stops an attention effect. The effect runs only
 * while the count is near full but not yet full. It loops because the effect tween calls
 * RestartLoop when it completes, and each restart replays a coroutine that sweeps a pattern mask
 * up to the current fill, waits, then wipes the mask away. If the tween's Tweens are not ready
 * yet, the restart is deferred to the next Update through a flag.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class ShardProgressBarScript : MonoBehaviour 
{
    public GameObject ShardBarRoot;
    public Image FillImage;
    public GameObject ShardFillGlow;
    public Color FillBlueColor;
    public Color FillYellowColor;
    /// <summary>
    /// When set, Populate leaves FillImage's fill amount alone and only recolors.
    /// </summary>
    public bool onlyColorize = false;

    public Image FillNewImage;
    public Color FillBlueNewColor;
    public Color FillYellowNewColor;

    public LORNETIATextMeshProUGUI val_ShardProgressText;

    public UITweenController ShardEffectTween = null;

    public GameObject EffectAnimationRoot;

    public float patternFillTime = 0.36f;
    public float patternWaitTime = 0.14f;
    public float patternUnfillTime = 0.4f;
    public Image PatternFillMask;

    public RectTransform WhiteFlashRect;

    public Image HotBoxImage;
    public Color HotBlueColor;
    public Color HotYellowColor;

    /// <summary>
    /// Last fill fraction passed to Populate; the pattern sweep stops at this value.
    /// </summary>
    private float fillPct = 0;

    void Start()
    {
        EffectAnimationRoot.SetActive(false);
    }

    bool needsRestart = false;

    void Update()
    {
        if(needsRestart)
        {
            needsRestart = false;
            RestartLoop();
        }
    }

    public void Populate(int shardCount, int shardMax, float fillPct, bool disableIfCountIs0 = false)
    {
        if(disableIfCountIs0 && shardCount == 0)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        if (val_ShardProgressText != null)
        {
            val_ShardProgressText.text = shardCount.ToString() + "/" + shardMax.ToString();
        }

        if(!onlyColorize)
            FillImage.fillAmount = fillPct;

        // Scaled to the unfilled fraction, so a fill of 0.7 gives an X scale of 0.3.
        WhiteFlashRect.SetLocalScaleX(1 - fillPct);

        this.fillPct = fillPct;

        // For example, with shardMax 10 and a threshold of 2, counts of 9 and up are near full. A
        // count of 10 or more is full, which keeps the yellow colors but stops the effect.
        bool nearFull = shardCount > (shardMax - MiscParams.ShardProgAnimThresh);
        bool isFull = shardCount >= shardMax;

        FillImage.color = nearFull ? FillYellowColor : FillBlueColor;
        if (FillNewImage != null)
        {
            FillNewImage.color = nearFull ? FillYellowNewColor : FillBlueNewColor;
        }

        ShardFillGlow.SetActive(nearFull);

        HotBoxImage.color = nearFull ? HotYellowColor : HotBlueColor;

        if (nearFull && !isFull)
        {
            BeginEffectLoop();
        }
        else
        {
            StopEffectLoop();
        }
    }

    private Coroutine patternFillCo;

    private void StartPatternFillSequence()
    {
        // Any running sweep is stopped so restarts never overlap, and StartCoroutine is skipped
        // while the object is inactive in the hierarchy.
        if (patternFillCo != null) StopCoroutine(patternFillCo);

        if(gameObject.activeInHierarchy)
            patternFillCo = StartCoroutine(PatternFillSequence());
    }

    private System.Collections.IEnumerator PatternFillSequence()
    {
        PatternFillMask.fillOrigin = (int)Image.OriginHorizontal.Left;
        float timePassed = 0;
        float pct = 0;
        bool keepGoing = true;
        while (keepGoing)
        {
            timePassed += Time.deltaTime;
            pct = Mathf.Clamp01(timePassed / patternFillTime);

            // The fill follows elapsed time over patternFillTime but is capped at fillPct. With
            // fillPct 0.5 and a fill time of 0.36 s, the sweep ends after about 0.18 s.
            PatternFillMask.fillAmount = Mathf.Lerp(0, 1, Mathf.Clamp(pct, 0, fillPct));

            keepGoing = (pct < fillPct);
            yield return null;
        }

        yield return new WaitForSeconds(patternWaitTime);

        // The second phase starts from a full mask and empties it from the right over
        // patternUnfillTime.
        PatternFillMask.fillOrigin = (int)Image.OriginHorizontal.Right;
        PatternFillMask.fillAmount = 1;

        timePassed = 0;
        pct = 0;
        while (pct < 1)
        {
            timePassed += Time.deltaTime;
            pct = Mathf.Clamp01(timePassed / patternUnfillTime);

            PatternFillMask.fillAmount = Mathf.Lerp( 1, 0, pct);

            yield return null;
        }
    }

    public void BeginEffectLoop()
    {
        RestartLoop();
    }

    private void RestartLoop()
    {
        // A tween controller whose Tweens is still null cannot play yet, so the restart waits for
        // the next Update.
        if (ShardEffectTween != null && ShardEffectTween.Tweens == null)
        {
            needsRestart = true;
            return;
        }

        EffectAnimationRoot.SetActive(true);
        if (ShardEffectTween != null)
        {
            // Completion calls RestartLoop again, which repeats the effect until StopEffectLoop
            // runs.
            ShardEffectTween.PlayWithCallback(RestartLoop, true);
        }

        StartPatternFillSequence();
    }

    public void StopEffectLoop()
    {
        EffectAnimationRoot.SetActive(false);
        if (patternFillCo != null) StopCoroutine(patternFillCo);
        
        // StopAndReset is called only once the tween's Tweens exist.
        if (ShardEffectTween != null && ShardEffectTween.Tweens != null)
        {
            ShardEffectTween.StopAndReset();
        }
        
    }
}
