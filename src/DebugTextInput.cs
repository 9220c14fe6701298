/*
 * Debug popup that asks for a line of text. Open sets the header and starting text, then shows the
 * popup. When an edit ends, onTextInputEvent fires with the text unless the edit was canceled.
 * Awake hooks up the listeners and starts hidden.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


public class DebugTextInput
	: MonoBehaviour
{
	public class OnTextInputEvent : UnityEvent<string> { }
	public OnTextInputEvent onTextInputEvent = new OnTextInputEvent();

	[SerializeField]
	private LORNETIATextMeshProUGUI header;
	[SerializeField]
	private Button buttonClose;
	[SerializeField]
	private InputField textInput;

	private void Awake()
	{
		RegisterWidgetListeners();
		Close();
	}


	void RegisterWidgetListeners()
	{
		textInput.onEndEdit.AddListener(OnEndEdit);
		if (buttonClose != null)
		{
			buttonClose.onClick.AddListener(Close);
		}
	}

	void OnEndEdit(string inputText)
	{
		// A canceled edit raises no event, so a canceled entry is never reported.
		if (textInput.wasCanceled)
		{
			return;
		}

		onTextInputEvent.Invoke(inputText);
	}

	public string inputText
	{
		get {
			return textInput.text;
		}

	}

	public bool Open(string label, string initialText = "")
    {
		// If the popup is already showing, its label and text stay as they are and false is
		// returned.
		if (gameObject.activeSelf)
        {
			return false;
        }

		header.text = label;
		textInput.text = initialText;
		gameObject.SetActive(true);

		return true;
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}
}
