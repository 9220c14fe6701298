using UnityEngine;
using System;
using UnityEngine.UI;

/// <summary>
/// This class allows you to interupt the keyboard with a Submit event
/// so that you can check the text for something before continuing.
/// </summary>
public class SubmitInputField : InputField
{
    /// <summary>
    /// This is raised on Return or keypad Enter when the field was focused in an earlier frame and
    /// its text is not empty.
    /// </summary>
    [Serializable]
    public class KeyboardDoneEvent : UnityEngine.Events.UnityEvent
    {
    }
    [SerializeField]
    private KeyboardDoneEvent m_keyboardDone = new KeyboardDoneEvent();

    public KeyboardDoneEvent onKeyboardDone
    {
        get
        { return m_keyboardDone; }
        set
        { m_keyboardDone = value; }
    }
    //this allows you to attach a button to this Input Field which will update visibility
    //state on update.
    public GameObject submitButton = null;
    private bool wasFocused = false;

    void Update()
    {
        // Keyboard just closed. Either by user clicking Done or by Return key.
        if (wasFocused && (text != String.Empty) &&
            (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
        {
            m_keyboardDone.Invoke();
        }else{
            wasFocused = isFocused;
        }

        // m_Keyboard is set only once this field has opened a touch keyboard. The button stays
        // disabled while that keyboard is visible.
        if (m_Keyboard != null)
        {
            if (submitButton != null)
            {
                submitButton.GetComponent<Button>().interactable = !TouchScreenKeyboard.visible;
            }
        } else {
            if (submitButton != null)
            {
                submitButton.GetComponent<Button>().interactable = true;
            }
        }
    }
}
