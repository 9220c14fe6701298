/*
 * Builds popup frames by instantiating a themed frame prefab under a given root, moving
 * caller-supplied content into the frame's content holder, and setting its title, close button and
 * background button. The static Create methods do this setup. The ChangeTheme methods move the
 * current content under a temporary root, destroy the old frame, build a new one around the same
 * content and play its show tween. Button clicks reach the public OnClick methods, which forward
 * to the matching Action fields when they are set.
 */
using MisaFen;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PopupFrameController : MonoBehaviour
{
	public enum Theme
	{
		Jaeger = 0,
		Neon = 1,
		Activate = 2,
		Feuds = 3
	}

	public GameObject backgroundPanel;

	public GameObject framePanel;

	public GameObject contentRoot;

	public GameObject warningBG;

	public LORNETIATextMeshProUGUI titleBarText;

	[Space]
	public Button buttonYes;

	public Button buttonNo;

	public Button buttonOK;

	public Button buttonPurchase;

	public Button buttonClose;

	[Space]
	public LORNETIATextMeshProUGUI okText;

	public LORNETIATextMeshProUGUI purchaseText;

	public LORNETIATextMeshProUGUI val_purchaseCost;

	public Image currencyIcon;

	public GameObject purchaseCostGO;

	[Space]
	public UITweenController showPopupTween;

	public UITweenController hidePopupTween;

	public UITweenController shrinkHidePopupTween;

	public UITweenController popHide;

	public UITweenController focusLostTween;

	public UITweenController onFocusTween;

	public Action onClickYes;

	public Action onClickNo;

	public Action onClickOK;

	public Action onClickPurchase;

	public Action onClickClose;

	/// <summary>
	/// Button found on backgroundPanel, if it has one; both Create methods set its interactable
	/// flag to showCloseButton.
	/// </summary>
	private Button backgroundCloseButton;

	/// <summary>
	/// Maps a theme to a prefab name; any value without a case, Jaeger included, keeps the default
	/// "frontEnd_popupFrame".
	/// </summary>
	public static string GetThemePrefabName(Theme theme)
	{
		string result = "frontEnd_popupFrame";
		switch (theme)
		{
		case Theme.Neon:
			result = "frontEnd_popupFrame_thin";
			break;
		case Theme.Activate:
			result = "frontEnd_popupFrame_activate";
			break;
		case Theme.Feuds:
			result = "frontEnd_popupFrame_feuds";
			break;
		}
		return result;
	}

	/// <summary>
	/// Builds a frame for a UIScreen and returns null if the prefab has no PopupFrameController, in
	/// which case contentRoot is not moved. Unlike CreatePopupFrame, only a null title skips the
	/// title, content scale is not reset, and the screen's intro and outro tweens become the
	/// frame's.
	/// </summary>
	public static PopupFrameController CreatePopupScreenFrame(UIScreen uiScreen, GameObject frameRoot, GameObject contentRoot, string title = null, bool showCloseButton = false, string prefabName = "frontEnd_popupFrame", float titleWidth = 400f)
	{
		GameObject frame = frameRoot.InstantiateAsChild(UIPrefabs.GetPrefab(prefabName));
		PopupFrameController popupFrameController = frame.GetComponent<PopupFrameController>();
		if (popupFrameController != null)
		{
			contentRoot.transform.SetParent(popupFrameController.contentRoot.transform);
			// Plain UIScreens always take the frame tweens; only a PopupContentScreen can turn
			// them off through useFrameTweens.
			bool useFrameTweens = true;
			PopupContentScreen popupContentScreen = uiScreen as PopupContentScreen;
			if (popupContentScreen != null)
			{
				useFrameTweens = popupContentScreen.useFrameTweens;
			}
			if (useFrameTweens)
			{
				uiScreen.IntroTween = popupFrameController.showPopupTween;
				uiScreen.OutroTween = popupFrameController.hidePopupTween;
			}
			if (title != null)
			{
				popupFrameController.ChangeTitleText(title);
			}
			if (popupFrameController.titleBarText != null)
			{
				popupFrameController.titleBarText.GetComponent<RectTransform>().SetWidth(titleWidth);
			}
			// No and Close both call the screen's Back; Yes, OK and Purchase stay unset for the
			// caller to assign.
			popupFrameController.onClickNo = uiScreen.Back;
			popupFrameController.onClickClose = uiScreen.Back;
			// buttonClose must be assigned on the prefab, since it is read without a check.
			popupFrameController.buttonClose.gameObject.SetActive(showCloseButton);
			if (popupFrameController.backgroundPanel != null && popupFrameController.backgroundPanel.GetComponent<Button>() != null)
			{
				popupFrameController.backgroundCloseButton = popupFrameController.backgroundPanel.GetComponent<Button>();
				popupFrameController.backgroundCloseButton.interactable = showCloseButton;
			}
		}
		return popupFrameController;
	}

	/// <summary>
	/// Builds a frame with no screen attached, so no click actions are wired. An explicit prefab
	/// wins over prefabName; the result is null if no prefab resolves or it lacks a
	/// PopupFrameController.
	/// </summary>
	public static PopupFrameController CreatePopupFrame(GameObject frameRoot, GameObject contentRoot, string title = "", bool showCloseButton = false, string prefabName = "frontEnd_popupFrame", GameObject prefab = null, float titleWidth = 400f)
	{
		GameObject framePrefab = null;
		framePrefab = ((!(prefab == null)) ? prefab : UIPrefabs.GetPrefab(prefabName));
		PopupFrameController popupFrameController = null;
		if (framePrefab != null)
		{
			GameObject frame = frameRoot.InstantiateAsChild(framePrefab);
			popupFrameController = frame.GetComponent<PopupFrameController>();
			if (popupFrameController != null)
			{
				contentRoot.transform.SetParent(popupFrameController.contentRoot.transform);
				// SetParent keeps the world transform by default, which can leave a local scale
				// other than one; this puts the content back to unit scale.
				contentRoot.transform.localScale = Vector3.one;
				// Only the empty string skips the title here, whereas CreatePopupScreenFrame skips
				// on null.
				if (title != string.Empty)
				{
					popupFrameController.ChangeTitleText(title);
				}
				if (popupFrameController.titleBarText != null)
				{
					popupFrameController.titleBarText.GetComponent<RectTransform>().SetWidth(titleWidth);
				}
				popupFrameController.buttonClose.gameObject.SetActive(showCloseButton);
				if (popupFrameController.backgroundPanel != null && popupFrameController.backgroundPanel.GetComponent<Button>() != null)
				{
					popupFrameController.backgroundCloseButton = popupFrameController.backgroundPanel.GetComponent<Button>();
					popupFrameController.backgroundCloseButton.interactable = showCloseButton;
				}
			}
		}
		return popupFrameController;
	}

	/// <summary>
	/// Content is moved to temporaryContentRoot first so DestroyAllChildren on the frame root does
	/// not destroy it with the old frame. The themed prefab must carry a PopupFrameController,
	/// since showPopupTween is read from the result.
	/// </summary>
	public static PopupFrameController ChangeScreenFrameTheme(Theme newTheme, UIScreen uiScreen, GameObject temporaryContentRoot, GameObject curContentRoot, GameObject curFrameRoot, string title = "", bool showCloseButton = false)
	{
		curContentRoot.transform.SetParent(temporaryContentRoot.transform);
		curFrameRoot.transform.DestroyAllChildren();
		PopupFrameController popupFrameController = CreatePopupScreenFrame(uiScreen, curFrameRoot, curContentRoot, title, showCloseButton, GetThemePrefabName(newTheme));
		popupFrameController.showPopupTween.Play();
		return popupFrameController;
	}

	public static PopupFrameController ChangeFrameTheme(Theme newTheme, GameObject temporaryContentRoot, GameObject curContentRoot, GameObject curFrameRoot, string title = "", bool showCloseButton = false)
	{
		curContentRoot.transform.SetParent(temporaryContentRoot.transform);
		curFrameRoot.transform.DestroyAllChildren();
		// Passing null as prefab lets the theme's prefab name decide which frame is built.
		PopupFrameController popupFrameController = CreatePopupFrame(curFrameRoot, curContentRoot, title, showCloseButton, GetThemePrefabName(newTheme), null);
		popupFrameController.showPopupTween.Play();
		return popupFrameController;
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	/// <summary>
	/// The title is treated as a localization key and looked up even when there is no title text to
	/// receive it.
	/// </summary>
	public void ChangeTitleText(string title)
	{
		string text = LORNETIALocalization.Get(title);
		if (titleBarText != null)
		{
			titleBarText.text = text;
		}
	}

	public void PopulateOkButton(string buttontext)
	{
		okText.text = buttontext;
	}

	/// <summary>
	/// Sets the label and cost, loads the icon from currencySpritePath into currencyIcon, and
	/// places the icon at one of two heights chosen by the path's last 15 characters.
	/// </summary>
	public void PopulatePurchaseButton(string buttonText, string itemCost, string currencySpritePath, float overrideScaleFactor = 1f)
	{
		purchaseText.text = buttonText;
		val_purchaseCost.text = itemCost;
		LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(currencySpritePath, currencyIcon);
		if (currencySpritePath.Substring(currencySpritePath.Length - 15, 15) == "UI_Curreny_Hard")
		{
			currencyIcon.transform.localPosition = new Vector3(155f, 42.8f, 0f);
		}
		else
		{
			currencyIcon.transform.localPosition = new Vector3(155f, 54.2f, 0f);
		}
		// Multiplies the current x and y scale, so calls compound: two calls with 1.2 give 1.44. Z
		// is set to 1.
		buttonPurchase.transform.localScale = new Vector3(buttonPurchase.transform.localScale.x * overrideScaleFactor, buttonPurchase.transform.localScale.y * overrideScaleFactor, 1f);
	}

	/// <summary>
	/// Each OnClick method invokes its Action only when one is assigned, so a button with no action
	/// does nothing.
	/// </summary>
	public void OnClickYes()
	{
		if (onClickYes != null)
		{
			onClickYes();
		}
	}

	public void OnClickNo()
	{
		if (onClickNo != null)
		{
			onClickNo();
		}
	}

	public void OnClickOK()
	{
		if (onClickOK != null)
		{
			onClickOK();
		}
	}

	public void OnClickPurchase()
	{
		if (onClickPurchase != null)
		{
			onClickPurchase();
		}
	}

	public void OnClickClose()
	{
		if (onClickClose != null)
		{
			onClickClose();
		}
	}
}
