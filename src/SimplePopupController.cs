using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the game's modal popups (messages, prompts, input fields, warnings, purchase prompts,
/// context menus). Each popup is kept as PopupData (title, body, buttons) in a list; the one with
/// the highest priority (the newest among equals) is on screen. Its text is written to the popup
/// frame when the scene has one and is always logged. Pressing a button (the OnClick* methods or
/// PressButton, called by the frame or by a test) removes the popup and then runs the button's
/// callback. While a popup is open the device back key acts on it.
/// </summary>
public class SimplePopupController : Singleton<SimplePopupController>
{
    public enum PopupPriority
    {
        Normal,
        QuitButton,
        ServerError,
    }

    /// <summary>
    /// Warnings the player can switch off; the values index WPPlayerData.DisableWarnings.
    /// </summary>
    public enum eWarningType
    {
        Health = WPPlayerData.DisableWarningType.Health,
        Talent = WPPlayerData.DisableWarningType.Talent,
        Advantage = WPPlayerData.DisableWarningType.Advantage,
        Consumable = WPPlayerData.DisableWarningType.Consumable,
        SetTrainer = WPPlayerData.DisableWarningType.SetTrainer,
        TrainerInTrain = WPPlayerData.DisableWarningType.TrainerInTrain,
        TrainerNoBuff = WPPlayerData.DisableWarningType.TrainerNoBuff,
        TrainerDisAdvantage = WPPlayerData.DisableWarningType.TrainerDisAdvantage,
        SetNoBuffEffectTrainer = WPPlayerData.DisableWarningType.SetNoBuffEffectTrainer,
        TrainerActiveContract = WPPlayerData.DisableWarningType.TrainerInActiveContract,
    }

    public delegate void PopupButtonCallback();
    public delegate void WarningToggleCallback(bool isToggledOn);

    /// <summary>
    /// One button of a context menu (ShowNewContext).
    /// </summary>
    public class NewButtonContext
    {
        public enum ButtonColor
        {
            Green,
            Orange,
            Red,
        }

        public string Title;
        public PopupButtonCallback OnClickCallback;
        public ButtonColor BtnColor = ButtonColor.Green;
    }

    /// <summary>
    /// Character limit and starting text of an input field.
    /// </summary>
    public class InputFieldConfig
    {
        public int CharacterLimit;
        public string DefaultText;

        public InputFieldConfig(int characterLimit, string defaultText)
        {
            CharacterLimit = characterLimit;
            DefaultText = defaultText;
        }
    }

    public class PopupButton
    {
        public string Label;
        public PopupButtonCallback Callback;

        public PopupButton(string label, PopupButtonCallback callback)
        {
            Label = label;
            Callback = callback;
        }
    }

    /// <summary>
    /// A popup as shown: its texts, buttons and the callbacks of close and of the warning toggle.
    /// </summary>
    public class PopupData
    {
        public string Title;
        public string Body;
        public PopupPriority Priority;
        public List<PopupButton> Buttons = new List<PopupButton>();
        public bool ShowCloseButton;
        public PopupButtonCallback CloseCallback;
        public WarningToggleCallback ToggleCallback;
        public bool WarningStyle;
        public InputFieldConfig Input;
        public InputFieldConfig SecondaryInput;
        public string InputValue = string.Empty;
        public string SecondaryInputValue = string.Empty;
        public Vector3 Position;
    }

    public PopupFrameController popupFrame;
    public LORNETIATextMeshProUGUI Body;
    public Button OkButton;
    public InputField InputField;
    public InputField SecondaryInputField;

    private readonly List<PopupData> mPopups = new List<PopupData>();
    private PopupData mShown;
    private string mLastInputValue = string.Empty;
    private string mLastSecondaryInputValue = string.Empty;

    private ActivatePromoteController.Mode mObserverMode;
    private string mObserverWrestlerID;

    /// <summary>
    /// True while a popup is open.
    /// </summary>
    public bool IsActive
    {
        get { return mPopups.Count > 0; }
    }

    /// <summary>
    /// The popup on screen, or null.
    /// </summary>
    public PopupData CurrentPopup
    {
        get { return mShown; }
    }

    public PopupPriority GetPopupPriority()
    {
        return mShown != null ? mShown.Priority : PopupPriority.Normal;
    }

    // ---- messages -------------------------------------------------------------------------

    public PopupData ShowMessage(string title, string body, PopupButtonCallback callback = null, PopupPriority priority = PopupPriority.Normal, bool showCloseButton = false)
    {
        return ShowMessage(title, body, callback, null, priority, showCloseButton, false, null);
    }

    public PopupData ShowMessage(string title, string body, bool showCloseButton)
    {
        return ShowMessage(title, body, null, null, PopupPriority.Normal, showCloseButton, false, null);
    }

    public PopupData ShowMessage(string title, string body, PopupButtonCallback callback, string buttonText, PopupPriority priority = PopupPriority.Normal, bool showCloseButton = false, bool warningStyle = false, PopupButtonCallback closeCallback = null)
    {
        PopupData data = NewPopup(title, body, priority);
        data.Buttons.Add(new PopupButton(ButtonText(buttonText, "!!BUTTON_OK"), callback));
        data.ShowCloseButton = showCloseButton;
        data.WarningStyle = warningStyle;
        data.CloseCallback = closeCallback;
        return Add(data);
    }

    public PopupData ShowServerErrorMessage(string title, string body, string errorCode, PopupButtonCallback callback = null, string buttonText = null)
    {
        string text = string.IsNullOrEmpty(errorCode) ? body : body + "\n(" + errorCode + ")";
        return ShowMessage(title, text, callback, buttonText, PopupPriority.ServerError, false, false, null);
    }

    // ---- prompts --------------------------------------------------------------------------

    public PopupData ShowPrompt(string title, string body, PopupButtonCallback yesCallback, PopupButtonCallback noCallback = null, PopupPriority priority = PopupPriority.Normal)
    {
        return ShowPrompt(title, body, yesCallback, noCallback, null, null, priority, false, null);
    }

    public PopupData ShowPrompt(string title, string body, PopupButtonCallback yesCallback, PopupButtonCallback noCallback, string yesText, string noText, PopupPriority priority = PopupPriority.Normal, bool showCloseButton = false, PopupButtonCallback closeCallback = null)
    {
        PopupData data = NewPopup(title, body, priority);
        data.Buttons.Add(new PopupButton(ButtonText(yesText, "!!BUTTON_YES"), yesCallback));
        data.Buttons.Add(new PopupButton(ButtonText(noText, "!!BUTTON_NO"), noCallback));
        data.ShowCloseButton = showCloseButton;
        data.CloseCallback = closeCallback;
        return Add(data);
    }

    /// <summary>
    /// A prompt with a "don't show again" toggle; the toggle's callback gets its state.
    /// </summary>
    public PopupData ShowWarning(string title, string body, PopupButtonCallback confirmCallback, PopupButtonCallback cancelCallback, WarningToggleCallback toggleCallback)
    {
        PopupData data = NewPopup(title, body, PopupPriority.Normal);
        data.Buttons.Add(new PopupButton(ButtonText(null, "!!BUTTON_OK"), confirmCallback));
        data.Buttons.Add(new PopupButton(ButtonText(null, "!!BUTTON_CANCEL"), cancelCallback));
        data.ToggleCallback = toggleCallback;
        data.WarningStyle = true;
        return Add(data);
    }

    /// <summary>
    /// Sets the "don't show again" toggle of the warning on screen.
    /// </summary>
    public void OnToggleWarning(bool isToggledOn)
    {
        if (mShown != null && mShown.ToggleCallback != null)
        {
            mShown.ToggleCallback(isToggledOn);
        }
    }

    // ---- input ----------------------------------------------------------------------------

    public PopupData ShowInput(string title, PopupButtonCallback doneCallback, PopupButtonCallback cancelCallback = null, PopupPriority priority = PopupPriority.Normal, string doneText = null, string cancelText = null, InputFieldConfig inputFieldConfig = null, InputFieldConfig secondaryInputFieldConfig = null, string inputHint = null, string secondaryInputHint = null)
    {
        PopupData data = NewPopup(title, inputHint, priority);
        data.Buttons.Add(new PopupButton(ButtonText(doneText, "!!BUTTON_OK"), doneCallback));
        data.Buttons.Add(new PopupButton(ButtonText(cancelText, "!!BUTTON_CANCEL"), cancelCallback));
        SetInputs(data, inputFieldConfig, secondaryInputFieldConfig);
        return Add(data);
    }

    public PopupData ShowInputNoCancel(string title, PopupButtonCallback doneCallback, PopupPriority priority = PopupPriority.Normal, string body = null, string doneText = null, InputFieldConfig inputFieldConfig = null)
    {
        PopupData data = NewPopup(title, body, priority);
        data.Buttons.Add(new PopupButton(ButtonText(doneText, "!!BUTTON_OK"), doneCallback));
        SetInputs(data, inputFieldConfig, null);
        return Add(data);
    }

    /// <summary>
    /// Types into the input field of the popup on screen (secondary = the second field).
    /// </summary>
    public void SetInputValue(string value, bool secondary = false)
    {
        if (mShown == null)
        {
            return;
        }
        InputFieldConfig config = secondary ? mShown.SecondaryInput : mShown.Input;
        if (value != null && config != null && config.CharacterLimit > 0 && value.Length > config.CharacterLimit)
        {
            value = value.Substring(0, config.CharacterLimit);
        }
        if (secondary)
        {
            mShown.SecondaryInputValue = value ?? string.Empty;
            if (SecondaryInputField != null)
            {
                SecondaryInputField.text = mShown.SecondaryInputValue;
            }
        }
        else
        {
            mShown.InputValue = value ?? string.Empty;
            if (InputField != null)
            {
                InputField.text = mShown.InputValue;
            }
        }
    }

    /// <summary>
    /// Text of the input field of the popup on screen, or of the last input popup closed (its
    /// done callback runs after it is closed).
    /// </summary>
    public string GetInputValue()
    {
        if (InputField != null && mShown != null && mShown.Input != null)
        {
            return InputField.text;
        }
        return mShown != null && mShown.Input != null ? mShown.InputValue : mLastInputValue;
    }

    public string GetSecondaryInputValue()
    {
        if (SecondaryInputField != null && mShown != null && mShown.SecondaryInput != null)
        {
            return SecondaryInputField.text;
        }
        return mShown != null && mShown.SecondaryInput != null ? mShown.SecondaryInputValue : mLastSecondaryInputValue;
    }

    // ---- currency -------------------------------------------------------------------------

    public PopupData ShowHardCurrencyPurchasePrompt(string body, string buttonText, int cost, PopupButtonCallback confirmCallback, bool showCloseButton, string title = "", WPAnalyticsManager.ProposalContext proposalContext = null)
    {
        return ShowCurrencyPurchasePrompt(title, body, buttonText, cost, confirmCallback, showCloseButton, null, "HardCurrency", proposalContext);
    }

    public PopupData ShowSoftCurrencyPurchasePrompt(string body, string buttonText, int cost, PopupButtonCallback confirmCallback, bool showCloseButton, string title = "", string notEnoughTitle = null)
    {
        return ShowCurrencyPurchasePrompt(title, body, buttonText, cost, confirmCallback, showCloseButton, notEnoughTitle, "SoftCurrency", null);
    }

    // The button reads OK with the cost. Short of the currency, the prompt tells so; short of
    // coins (nothing sells them) its button only closes it; short of gems it offers the missing
    // gems (buttonText tells the offer what they are for) and calls back once they are bought.
    private PopupData ShowCurrencyPurchasePrompt(string title, string body, string buttonText, int cost, PopupButtonCallback confirmCallback, bool showCloseButton, string comment, string currency, WPAnalyticsManager.ProposalContext proposalContext)
    {
        int held = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(currency);
        string text = string.IsNullOrEmpty(comment) || held >= cost ? body : body + "\n" + comment;
        PopupData data = NewPopup(title, text, PopupPriority.Normal);
        PopupButtonCallback onConfirm = confirmCallback;
        if (held < cost)
        {
            onConfirm = currency != "HardCurrency" ? null : () => StorePackOfferPopup.ShowCashPackOffer(cost - held, buttonText, () => StartCoroutine(CallBackOnceOfferClosed(confirmCallback)), proposalContext);
        }
        data.Buttons.Add(new PopupButton(ButtonText(null, "!!BUTTON_OK") + " (" + cost + ")", onConfirm));
        data.Buttons.Add(new PopupButton(ButtonText(null, "!!BUTTON_CANCEL"), null));
        data.ShowCloseButton = showCloseButton;
        return Add(data);
    }

    // The offer calls back as it starts to close, when a screen's Back would still be dropped:
    // the callback waits until the UI manager has popped the offer.
    private IEnumerator CallBackOnceOfferClosed(PopupButtonCallback callback)
    {
        UIManager ui = Singleton<UIManager>.Instance;
        while (ui.TopScreen() is StorePackOfferPopup || ui.isScreenBusy || ui.QueueCount > 0)
        {
            yield return null;
        }
        callback();
    }

    public PopupData ShowNotEnoughSoftCurrency(string description, int cost, bool isPersistent = false, string titleTerm = null)
    {
        return ShowNotEnoughCurrency(description, cost, titleTerm);
    }

    public PopupData ShowNotEnoughHardCurrency(string description, int cost, bool isPersistent = false, string titleTerm = null)
    {
        return ShowNotEnoughCurrency(description, cost, titleTerm);
    }

    private PopupData ShowNotEnoughCurrency(string description, int cost, string title)
    {
        PopupData data = NewPopup(title, description + " (" + cost + ")", PopupPriority.Normal);
        data.Buttons.Add(new PopupButton(ButtonText(null, "!!BUTTON_OK"), null));
        return Add(data);
    }

    /// <summary>
    /// After the player was sent away to buy currency, the activate/promote popup of the wrestler
    /// reopens once the store screen is closed.
    /// </summary>
    public void StartStorePurchaseObserverForCharacterActivate(ActivatePromoteController.Mode nextPopupMode, string wrestlerID)
    {
        mObserverMode = nextPopupMode;
        mObserverWrestlerID = wrestlerID;
        if (Singleton<UIManager>.HasInstance)
        {
            Singleton<UIManager>.Instance.onScreenPopped -= OnStoreScreenPopped;
            Singleton<UIManager>.Instance.onScreenPopped += OnStoreScreenPopped;
        }
    }

    private void OnStoreScreenPopped(UIScreen screen)
    {
        if (!(screen is StoreMain))
        {
            return;
        }
        Singleton<UIManager>.Instance.onScreenPopped -= OnStoreScreenPopped;
        if (!string.IsNullOrEmpty(mObserverWrestlerID))
        {
            string wrestlerID = mObserverWrestlerID;
            mObserverWrestlerID = null;
            ActivatePromoteController.Show(mObserverMode, wrestlerID);
        }
    }

    // ---- notices and context menus ----------------------------------------------------------

    /// <summary>
    /// A short non-modal notice at a screen position; it is logged and not kept.
    /// </summary>
    public void ShowNotice(Vector3 position, string message, float duration = 1f)
    {
        Debug.Log("[Notice] " + message);
    }

    /// <summary>
    /// A context menu of buttons at a screen position.
    /// </summary>
    public PopupData ShowNewContext(Vector3 position, NewButtonContext[] buttons)
    {
        PopupData data = NewPopup(string.Empty, string.Empty, PopupPriority.Normal);
        data.Position = position;
        data.ShowCloseButton = true;
        if (buttons != null)
        {
            foreach (NewButtonContext button in buttons)
            {
                if (button != null)
                {
                    data.Buttons.Add(new PopupButton(button.Title, button.OnClickCallback));
                }
            }
        }
        return Add(data);
    }

    // ---- buttons --------------------------------------------------------------------------

    /// <summary>
    /// Presses the button with the given index of the popup on screen: the popup is removed, then
    /// the button's callback runs.
    /// </summary>
    public void PressButton(int index)
    {
        PopupData data = mShown;
        if (data == null || index < 0 || index >= data.Buttons.Count)
        {
            return;
        }
        PopupButtonCallback callback = data.Buttons[index].Callback;
        RemovePopup(data);
        if (callback != null)
        {
            callback();
        }
    }

    public void OnClickOK()
    {
        PressButton(0);
    }

    public void OnClickYes()
    {
        PressButton(0);
    }

    public void OnClickNo()
    {
        PressButton(1);
    }

    /// <summary>
    /// Closes the popup on screen; its close callback runs if it has one.
    /// </summary>
    public void OnClickClose()
    {
        PopupData data = mShown;
        if (data == null)
        {
            return;
        }
        RemovePopup(data);
        if (data.CloseCallback != null)
        {
            data.CloseCallback();
        }
    }

    public bool RemovePopup(PopupData data)
    {
        if (data == null || !mPopups.Remove(data))
        {
            return false;
        }
        if (mPopups.Count == 0 && Singleton<BackButtonManager>.HasInstance)
        {
            Singleton<BackButtonManager>.Instance.RemoveBackCall(OnBackKey);
        }
        if (data.Input != null)
        {
            mLastInputValue = data == mShown ? GetInputValue() : data.InputValue;
            mLastSecondaryInputValue = data == mShown && data.SecondaryInput != null ? GetSecondaryInputValue() : data.SecondaryInputValue;
        }
        Refresh();
        return true;
    }

    /// <summary>
    /// Removes tutorial markers that were attached to the popup's objects.
    /// </summary>
    public void RemoveTutorialObjects()
    {
        foreach (TutorialObject tutObject in GetComponentsInChildren<TutorialObject>(true))
        {
            Destroy(tutObject);
        }
    }

    // ---- internals ------------------------------------------------------------------------

    private static string ButtonText(string text, string defaultKey)
    {
        return string.IsNullOrEmpty(text) ? LORNETIALocalization.Get(defaultKey) : text;
    }

    private static PopupData NewPopup(string title, string body, PopupPriority priority)
    {
        PopupData data = new PopupData();
        data.Title = title ?? string.Empty;
        data.Body = body ?? string.Empty;
        data.Priority = priority;
        return data;
    }

    private static void SetInputs(PopupData data, InputFieldConfig config, InputFieldConfig secondary)
    {
        data.Input = config ?? new InputFieldConfig(0, string.Empty);
        data.InputValue = data.Input.DefaultText ?? string.Empty;
        data.SecondaryInput = secondary;
        if (secondary != null)
        {
            data.SecondaryInputValue = secondary.DefaultText ?? string.Empty;
        }
    }

    /// <summary>
    /// The device back key on a popup: closes it when it can be closed, else presses its cancel
    /// (second) button, else its only button.
    /// </summary>
    private void OnBackKey()
    {
        PopupData data = mShown;
        if (data == null)
        {
            return;
        }
        if (data.ShowCloseButton || data.CloseCallback != null)
        {
            OnClickClose();
        }
        else if (data.Buttons.Count > 1)
        {
            PressButton(1);
        }
        else
        {
            PressButton(0);
        }
    }

    private PopupData Add(PopupData data)
    {
        // The same popup (texts, buttons and callbacks) asked for again while it is up, as by a
        // caller that checks each frame, stays one popup.
        PopupData queued = mPopups.Find(popup => popup.Title == data.Title && popup.Body == data.Body && popup.Priority == data.Priority && popup.CloseCallback == data.CloseCallback
            && popup.Buttons.Select(button => (button.Label, button.Callback)).SequenceEqual(data.Buttons.Select(button => (button.Label, button.Callback))));
        if (queued != null)
        {
            return queued;
        }
        if (mPopups.Count == 0 && Singleton<BackButtonManager>.HasInstance)
        {
            Singleton<BackButtonManager>.Instance.AddBackCall(OnBackKey);
        }
        mPopups.Add(data);
        string buttons = string.Empty;
        foreach (PopupButton button in data.Buttons)
        {
            buttons += " [" + button.Label + "]";
        }
        Debug.Log("[Popup] " + data.Title + ": " + data.Body + buttons);
        Refresh();
        return data;
    }

    /// <summary>
    /// Puts the popup with the highest priority (newest among equals) on screen.
    /// </summary>
    private void Refresh()
    {
        PopupData top = null;
        foreach (PopupData data in mPopups)
        {
            if (top == null || data.Priority >= top.Priority)
            {
                top = data;
            }
        }
        if (top == mShown)
        {
            return;
        }
        mShown = top;
        if (top == null)
        {
            // The frame plays its hide tween and is then switched off (callers wait on the tween).
            if (popupFrame != null)
            {
                PopupFrameController frame = popupFrame;
                if (frame.hidePopupTween != null)
                {
                    frame.hidePopupTween.PlayWithCallback(() =>
                    {
                        if (mShown == null)
                        {
                            frame.gameObject.SetActive(false);
                        }
                    }, true);
                }
                else
                {
                    frame.gameObject.SetActive(false);
                }
            }
            return;
        }

        if (Body != null)
        {
            Body.text = top.Body;
        }
        if (InputField != null)
        {
            InputField.gameObject.SetActive(top.Input != null);
            InputField.text = top.InputValue;
            if (top.Input != null && top.Input.CharacterLimit > 0)
            {
                InputField.characterLimit = top.Input.CharacterLimit;
            }
        }
        if (SecondaryInputField != null)
        {
            SecondaryInputField.gameObject.SetActive(top.SecondaryInput != null);
            SecondaryInputField.text = top.SecondaryInputValue;
        }
        if (popupFrame != null)
        {
            popupFrame.gameObject.SetActive(true);
            if (popupFrame.showPopupTween != null)
            {
                popupFrame.showPopupTween.Play();
            }
            popupFrame.ChangeTitleText(top.Title);
            if (popupFrame.warningBG != null)
            {
                popupFrame.warningBG.SetActive(top.WarningStyle);
            }
            if (popupFrame.buttonClose != null)
            {
                popupFrame.buttonClose.gameObject.SetActive(top.ShowCloseButton);
            }
            popupFrame.onClickOK = OnClickOK;
            popupFrame.onClickYes = OnClickYes;
            popupFrame.onClickNo = OnClickNo;
            popupFrame.onClickClose = OnClickClose;
        }
    }
}
