/*
 * Moves this UI panel upward while a touchscreen keyboard is visible so that the focused input
 * field is not covered, and puts the panel back when the keyboard hides or no listed field has
 * focus. Each LateUpdate sets isSliding first from keyboard visibility and then from focus. The
 * isSliding setter saves the anchored position when sliding starts and restores it when sliding
 * ends. The shift compares the field rect's y plus height with the screen height minus
 * GetKeyboardHeight, then divides by the canvas scale factor to get canvas units.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InputFieldSlideScreen : MonoBehaviour
{
    [SerializeField] private Canvas canvas;
    [SerializeField] private InputField[] inputFields;
    const float debugKeyboardHeight = 0;


    bool _IsSliding;
    /// <summary>
    /// The anchored position captured when sliding began, written back when sliding ends.
    /// </summary>
    Vector2 slideScreenAnchoredPosition = Vector2.zero;
    bool isSliding
    {
        get
        {
            return _IsSliding;
        }
        set
        {
            // The setter acts only on a real change, so the saved position is captured once per
            // slide and is not overwritten by a position that has already been shifted.
            if (_IsSliding != value)
            {
                if (_IsSliding)
                {
                    transform.GetComponent<RectTransform>().anchoredPosition = slideScreenAnchoredPosition;
                }
                else
                {
                    slideScreenAnchoredPosition = transform.GetComponent<RectTransform>().anchoredPosition;
                }
                _IsSliding = value;
            }
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        foreach (InputField inputField in inputFields)
        {
            // Hides the separate text box that mobile platforms show above the keyboard, so the
            // field itself is what the panel must uncover.
            inputField.shouldHideMobileInput = true;
        }
    }

    void LateUpdate()
    {
        if (!TouchScreenKeyboard.isSupported) return;
        isSliding = TouchScreenKeyboard.visible;
        if (!isSliding) return;

        InputField currentInputField = Array.Find(inputFields, p => p.isFocused == true);
        // If the keyboard is visible but no listed field is focused, sliding ends and the saved
        // position is restored.
        isSliding = currentInputField != null;
        if (!isSliding) return;

        var inputFieldScreenRect = currentInputField.GetComponent<RectTransform>().GetScreenRect(canvas);

        float inputFieldScreenY = inputFieldScreenRect.y + inputFieldScreenRect.height;

        // Example: Screen.height 1920, keyboard height 900, field y plus height 1300 gives 1300 -
        // 1020 = 280, so the panel moves up 140 units at scaleFactor 2.
        float diffToUncover = inputFieldScreenY - (Screen.height - GetKeyboardHeight());
        if (diffToUncover > 0)
        {
            RectTransform rectTransform = transform.GetComponent<RectTransform>();
            Vector2 newAnchorPos = rectTransform.anchoredPosition;
            // The shift is added to the current position, not to the saved one.
            newAnchorPos.y += diffToUncover / canvas.scaleFactor;
            rectTransform.anchoredPosition = newAnchorPos;
        }
    }

    /// <summary>
    /// crappy android call but it works....
    /// Get soft keyboard height + some arbitrary height --required on most devices*
    /// </summary>
    public float GetKeyboardHeight()
    {
        using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject currActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject view = currActivity.Call<AndroidJavaObject>("getWindow").Call<AndroidJavaObject>("getDecorView");

            using (AndroidJavaObject rect = new AndroidJavaObject("android.graphics.Rect"))
            {
                view.Call("getWindowVisibleDisplayFrame", rect);
                // The keyboard height is the screen height minus the visible frame height, plus
                // 100. Example: 1920 - 1120 + 100 = 900.
                return Screen.height - rect.Call<int>("height") + 100;
            }
        }
    }
}
