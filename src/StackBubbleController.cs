/*
 * Shows one stack bubble's label and picks the pop-up, pop-down or attract tween from how the
 * value changed and the current canvas alpha. The last shown string and count are remembered so
 * that repeated values can be ignored.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using MisaFen;

public class StackBubbleController : MonoBehaviour
{
    public LORNETIATextMeshProUGUI stackCounter;
    public CanvasGroup canvasGroup;
    public UITweenController popUpTween;
    public UITweenController popDownTween;
    public UITweenController popAttractTween;

    private string lastKnownString = string.Empty;
    /// <summary>
    /// -99 marks that no count has been set yet. SetStackCount then treats its first call as
    /// firstTime, so a zero hides the bubble at once instead of playing pop-down.
    /// </summary>
    private int lastKnownCount = -99;



    private void Start() {

    }


    private void Update() {

    }



    public void SetStackString(string str, bool firstTime = false) {
        if (lastKnownString != str) {
            if (str != "0") {
                // A non-"0" string shows the bubble: pop-up if it is not fully visible, otherwise
                // the attract tween.
                PlayShowHideTween(true, (lastKnownString != str) ? true : false);
            }
            else {
                if (!firstTime) {
                    PlayShowHideTween(false);
                }
                else {
                    canvasGroup.alpha = 0;
                }
            }
            lastKnownString = str;
            // int.MinValue differs from any count passed later, so the next SetStackCount sees a
            // change. Unlike -99, it does not trigger first-time handling.
            lastKnownCount = int.MinValue;
            stackCounter.text = LORNETIALocalization.Get(str);
            LayoutRebuilder.MarkLayoutForRebuild(this.gameObject.GetComponent<RectTransform>());
        }
    }
    public void SetStackCount(int count, bool firstTime = false) {
        if (lastKnownCount == -99) {
            firstTime = true;
        }
        if (count != 0) {
            PlayShowHideTween(true, (lastKnownCount != count) ? true : false);
        }
        else {
            if (!firstTime) {
                PlayShowHideTween(false);
            }
            else {
                canvasGroup.alpha = 0;
            }
        }
        lastKnownCount = count;
        lastKnownString = lastKnownCount.ToString();
        // Examples: -1 shows "!", 7 shows " 5+", 3 shows "3". Zero and other negatives show "0"
        // and return early, skipping the alpha and layout update.
        if (count == -1) {
            stackCounter.text = "!";
        }
        else if (count > 5) {
            stackCounter.text = " 5+";
        }
        else if (count > 0) {
            stackCounter.text = count.ToString();
        }
        else {
            stackCounter.text = 0.ToString();
            return;
        }
        canvasGroup.SetAlpha(1);
        LayoutRebuilder.MarkLayoutForRebuild(this.gameObject.GetComponent<RectTransform>());
    }
    public void PlayShowHideTween(bool show, bool popIt = false) {
        // The order of checks matters: a bubble that is not fully visible pops up; otherwise popIt
        // plays attract; only when neither applies does a hide request on a visible bubble play
        // pop-down.
        if (show && canvasGroup.alpha < 1f) {
            popUpTween.Play();
        } 
        else if (popIt) {
            popAttractTween.Play();
        } 
        else if (!show && canvasGroup.alpha > 0f) {
            popDownTween.Play();
        }
    }
}
