using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Toggle canvas groups.
/// This component can add an animation curve to the transition for toggle groups - This is very useful.
/// It works on canvas groups and is scoped enough to just continue adding animations to animate the GameObject using these.
/// </summary>
[RequireComponent(typeof(Toggle))]
public class ToggleCanvasGroups : MonoBehaviour
{
    /// <summary>
    /// This must be assigned. Start and every toggle change write its alpha.
    /// </summary>
    public CanvasGroup canvasGroup;
    Toggle toggle;
    public float duration = 0.3f;

    #region BUILT_IN
    private void Start()
    {
        toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(OnToggleValueChanged);
        // The alpha snaps to the current toggle state with no fade.
        TweenCanvasGroupComplete();
    }

    #endregion

    #region PRIVATE_METHODS

    private void OnToggleValueChanged(bool arg0)
    {
        if (toggle.toggleTransition != Toggle.ToggleTransition.None)
        {
            // Turning on fades 0 to 1, and turning off fades 1 to 0.
            float startValue = toggle.isOn ? 0 : 1;
            float endValue = 1 - startValue;

            // iTween calls "onupdate" and "oncomplete" by method name on this GameObject. Renaming
            // either method stops the fade without any compile error.
            iTween.ValueTo(gameObject, iTween.Hash("from", startValue, "to", endValue, "time", duration,
            "onupdate", "TweenCanvasGroup", "oncomplete", "TweenCanvasGroupComplete", "easeType", iTween.EaseType.linear));
        }
        else
        {
            TweenCanvasGroupComplete();
        }
    }

    private void TweenCanvasGroup(float value)
    {
        canvasGroup.alpha = value;
    }

    /// <summary>
    /// The end state is set exactly, whatever the last tween step gave.
    /// </summary>
    private void TweenCanvasGroupComplete()
    {
        canvasGroup.alpha = toggle.isOn ? 1 : 0;
    }

    #endregion
}
