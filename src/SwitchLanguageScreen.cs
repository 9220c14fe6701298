using UnityEngine;
using UnityEngine.UI;
using System.Linq;

using System.Collections.Generic;
using System.Collections;

using TMPro;
using MisaFen;

public class SwitchLanguageScreen: PopupContentScreen
{

	#region Inspector fields
	[Header("Switch Language")]
	/// <summary>
	/// Toggle group to get active toggle.
	/// </summary>
	[SerializeField] ToggleGroup TglGroup;
	/// <summary>
	/// Toggle template to instantiate.
	/// </summary>
    [SerializeField] Toggle TglTemplate;

	/// <summary>
	/// Divider template to instantiate.
	/// </summary>
    [SerializeField] GameObject DividerTemplate;
	#endregion

	#region Private fields
	Dictionary<string, Toggle> toggles = new Dictionary<string, Toggle>();
	#endregion

	#region Override methods
	public override void Setup()
	{}

	public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
	{
		SetTitle ("!!CHANGE_LANGUAGE");

		InitToggles ();

		yield return base.PushRoutine(info);
	}
	#endregion

	#region Private methods
	private void InitToggles()
	{
		TglGroup.transform.DestroyAllChildren();
		toggles.Clear();

		string[] langs = Language.GetLanguages();
		for (int i = 0; i < langs.Length; i++) {
			// Instantiate as child
			Component obj = TglGroup.gameObject.InstantiateAsChild(TglTemplate);

			obj.gameObject.SetActive(true);

			// Set language name
			LORNETIATextMeshProUGUI[] texts = obj.gameObject.GetComponentsInChildren<LORNETIATextMeshProUGUI>();
			foreach (LORNETIATextMeshProUGUI text in texts) {
				text.text = Language.GetLanguageName(langs[i]);
			}

			Toggle tgl = obj.GetComponent<Toggle>();
			tgl.isOn = false;
			// Keyed by language code; Add throws if GetLanguages returns a duplicate.
			toggles.Add(langs[i], tgl);

			// Hide divider for last one
			if (i == langs.Length - 1)
			{
				// Looks up the divider by the template's name; the toggle template must contain a
				// child with that exact name.
				obj.transform.Find(DividerTemplate.name).gameObject.SetActive(false);
			}
		}

		// toggle to current language
		ToggleToCurrentLanguage ();
	}

	// Callback from UI button
	public void OnClickOK()
	{
		// Get language name of selected toggle
		Toggle activeTgl = TglGroup.ActiveToggles().First();
		LORNETIATextMeshProUGUI text = activeTgl.GetComponentInChildren<LORNETIATextMeshProUGUI>();
		string name = text.text;

		// Don't do anything if nothing changed
		if (Language.CurrentLanguage().ToString() == toggles.FirstOrDefault(x => x.Value == activeTgl).Key) {
			// Go back to previous screen
			CloseScreen();
			return;
		}

		string title = LORNETIALocalization.Get("!!LANGUAGE_TITLE");
		string msg = LORNETIALocalization.Get ("!!LANGUAGE_PROMPT").Replace ("<LanguageName>", name);

		// Show prompt
		Singleton<SimplePopupController>.Instance.ShowPrompt(
			title,
			msg,
			ApplyNewLanguage,
			ToggleToCurrentLanguage,
			SimplePopupController.PopupPriority.Normal);
	}

	void ToggleToCurrentLanguage()
	{
		Toggle tgl = null;
		if (toggles.TryGetValue (Language.CurrentLanguage ().ToString (), out tgl)) {
			tgl.isOn = true;
		}
	}

	// Callback from UI button
	public void OnClickClose()
	{
		// Back to previous screen
		CloseScreen();
	}

	void ApplyNewLanguage()
	{
		// Get language name of selected toggle
		Toggle activeTgl = TglGroup.ActiveToggles().First();
		LORNETIATextMeshProUGUI text = activeTgl.GetComponentInChildren<LORNETIATextMeshProUGUI>();
		// Uses the dictionary key rather than the label text, so the code passed to SwitchLanguage
		// and stored in PlayerPrefs is the language identifier.
		string name = toggles.FirstOrDefault(x => x.Value == activeTgl).Key;

		// Don't do anything if nothing changed
		if (Language.CurrentLanguage().ToString() == name) {
			return;
		}

		// Switch language
		Language.SwitchLanguage(name);
		// Save current language name
		PlayerPrefs.SetString("M2H_lastLanguage", name);
		// Refresh game
		Singleton<SessionManager>.Instance.theSession.ReloadGame();

		// Back to previous screen
		CloseScreen();
	}
	#endregion
}
