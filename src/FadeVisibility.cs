/*
 * Shows and hides a target GameObject by fading the alpha of a CanvasGroup on it, deactivating the
 * target once a fade out ends. InitFader or Init must run before the other methods, because Init
 * finds or adds the group and reads the starting visibility from activeSelf. SetVisible fades,
 * while SetTargetActive switches instantly.
 */
using UnityEngine;
using System.Collections;

public class FadeVisibility : MonoBehaviour {

    public float fadeDuration = 0.1f;

    public GameObject target;
    Coroutine fadeCo;
    TweenAlpha tweenAlpha;
    [HideInInspector] public bool isVisible;
    CanvasGroup canvasGroup;

    bool isInit = false;

    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Daisy chaining method to simplify setup of FadeVisibility
    /// </summary>
    /// <returns>The fader.</returns>
    /// <param name="controllerGO">Controller GO.</param>
    /// <param name="targetGO">Target GO.</param>
    /// <param name="fader">Fader.</param>
    public static FadeVisibility InitFader(GameObject controllerGO, GameObject targetGO, FadeVisibility fader, float fadeDur = -1){
        // Returns the given fader, adding nothing, when a fader is already passed in.
        if (fader != null) {
            return fader;
        }

        fader = controllerGO.AddComponent<FadeVisibility> ();
        fader.target = targetGO;
        fader.Init ();
        //optionally set fadeDur
        if(fadeDur != -1){
            fader.fadeDuration = fadeDur;
        }

        return fader;
    }

    public void Init(){
        if (target.GetComponent<CanvasGroup> () == null) {
            canvasGroup = target.AddComponent<CanvasGroup> ();
        } else {
            canvasGroup = target.GetComponent<CanvasGroup> ();
        }

        isVisible = target.activeSelf;
    }

    public void SetTargetActive(bool isOn)
    {
        isVisible = isOn;
        canvasGroup.alpha = isOn ? 1 : 0;
        target.SetActive(isOn);
    }

    public void SetVisible(bool isOn)
    {
        // Only a change of state starts a fade, and asking for the current state does nothing.
        if (isVisible && !isOn)
        {
            StartFade(isOn);
        } else if(!isVisible){
            if (isOn) {
                StartFade(isOn);
            }
        }
    }

    void StartFade(bool isFadingUp)
    {
        isVisible = isFadingUp;
        // A new fade cancels any running one and its tween, and the new tween starts from the
        // group's current alpha rather than from 0 or 1.
        if (fadeCo != null)
        {
            StopCoroutine(fadeCo);
        }
        if(tweenAlpha!=null)
        {
            Destroy(tweenAlpha);
        }

        tweenAlpha = target.AddComponent<TweenAlpha>();
        tweenAlpha.duration = fadeDuration;
        tweenAlpha.from = canvasGroup.alpha;
        tweenAlpha.to = isFadingUp ? 1 : 0;

        // The target is activated even for a fade out, so it stays shown until the fade ends.
        target.SetActive(true);
        tweenAlpha.PlayForward();

        fadeCo = StartCoroutine(FadeCo(isFadingUp));
    }

    IEnumerator FadeCo(bool isFadingUp)
    {
        // After the duration, the alpha is snapped to its end value and SetTargetActive
        // deactivates the target when fading out.
        yield return new WaitForSeconds(fadeDuration);

        if (tweenAlpha != null)
        {
            Destroy(tweenAlpha);
        }
        canvasGroup.alpha = isFadingUp ? 1 : 0;

        SetTargetActive(isFadingUp);
    }
}
