/*
 * Reference-counted loading indicator: the first Show activates the root and plays the show tween,
 * and the hide tween plays once Hide brings mShownCounter back to zero. Show and Hide lock and
 * unlock input on every call, while the WithoutInputlock variants leave input alone. A separate
 * count drives the dark panel, which also starts the native activity indicator on low-end Android
 * through its own counter.
 */
using System;
using MisaFen;
using UnityEngine;
using UnityEngine.UI;

public class ICWaitIndicator : Singleton<ICWaitIndicator>
{
	public GameObject hidableRoot;

	public GameObject largeLoadingIcon;

	public UITweenController ShowTween;

	public UITweenController HideTween;

	public Image BG;

	public bool ClearColorBG;

	public UITweenController DarkPanel_ShowTween;

	public UITweenController DarkPanel_HideTween;

	private int mShownCounter;

	private int mHandheldActivityIndicatorCount;

	private int mDarkPanelCount;

	public bool Shown
	{
		get
		{
			return this.mShownCounter > 0;
		}
	}

	public bool ShownDarkPanel
	{
		get
		{
			return this.mDarkPanelCount > 0;
		}
	}

	public Color defaultBGColor { get; set; }

	public bool disabled { get; set; }

	/// <summary>
	/// Caches the inspector background colour, then destroys the BG object and clears the field, so
	/// SetBGColor tints nothing unless BG is assigned again.
	/// </summary>
	private void Start()
	{
		if (this.BG != null)
		{
			this.defaultBGColor = this.BG.color;
			UnityEngine.Object.Destroy(this.BG.gameObject);
			this.BG = null;
		}
		Transform darkGroup = base.transform.Find("CanvasGroup_Dark");
		if (darkGroup != null)
		{
			Transform loadingIcon = darkGroup.Find("LoadingIcon");
			if (loadingIcon != null)
			{
				Transform spinningRoot = loadingIcon.Find("Spinning_Root");
				if (spinningRoot != null)
				{
					this.largeLoadingIcon = spinningRoot.gameObject;
				}
			}
		}
	}

	public void Show()
	{
		// While disabled, neither the counter nor the input lock changes, so a Show and its
		// matching Hide need the same disabled value to stay balanced.
		if (this.disabled)
		{
			return;
		}
		InputLock.Lock();
		if (this.mShownCounter < 1)
		{
			this.SetBGColor();
			this.hidableRoot.SetActive(true);
			this.ShowTween.Play();
			this.mShownCounter = 1;
		}
		else
		{
			this.mShownCounter++;
		}
	}

	public void SetBGColor()
	{
		if (this.BG != null)
		{
			if (this.ClearColorBG)
			{
				this.BG.color = Color.clear;
			}
			else
			{
				this.BG.color = this.defaultBGColor;
			}
		}
	}

	public void Hide()
	{
		if (this.disabled)
		{
			return;
		}
		// Unlocks on every enabled call, even when the counter is already zero.
		InputLock.Unlock();
		if (this.mShownCounter > 0)
		{
			this.mShownCounter--;
		}
		if (this.mShownCounter < 1)
		{
			// The callback resets ClearColorBG after the hide tween, so the next Show uses the
			// default colour.
			this.HideTween.PlayWithCallback(new EventDelegate.Callback(this.SetColorCallback), true);
		}
	}

	private void SetColorCallback()
	{
		this.ClearColorBG = false;
		this.SetBGColor();
	}

	public void ShowWithoutInputlock()
	{
		if (this.disabled)
		{
			return;
		}
		if (this.mShownCounter < 1)
		{
			this.hidableRoot.SetActive(true);
			this.ShowTween.Play();
			this.mShownCounter = 1;
		}
		else
		{
			this.mShownCounter++;
		}
	}

	public void HideWithoutInputlock()
	{
		if (this.disabled)
		{
			return;
		}
		if (this.mShownCounter > 0)
		{
			this.mShownCounter--;
		}
		if (this.mShownCounter < 1)
		{
			this.HideTween.Play();
		}
	}

	public void ShowDarkPanelWithoutInputlock()
	{
		this.ShowNative();
		this.mDarkPanelCount++;
		if (this.mDarkPanelCount == 1)
		{
			this.DarkPanel_ShowTween.Play();
		}
	}

	public void HideDarkPanelWithoutInputlock()
	{
		this.HideNative();
		// Clamping at zero keeps extra hides from driving the count negative.
		this.mDarkPanelCount = Mathf.Max(this.mDarkPanelCount - 1, 0);
		if (this.mDarkPanelCount == 0)
		{
			this.DarkPanel_HideTween.Play();
		}
	}

	public void ShowNative()
	{
		if (KFFLODManager.IsAndroidDevice() && KFFLODManager.IsLowEndDevice())
		{
			this.mHandheldActivityIndicatorCount++;
			if (this.mHandheldActivityIndicatorCount == 1)
			{
				Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
				Handheld.StartActivityIndicator();
			}
		}
	}

	public void HideNative()
	{
		if (KFFLODManager.IsAndroidDevice() && KFFLODManager.IsLowEndDevice())
		{
			this.mHandheldActivityIndicatorCount = Mathf.Max(this.mHandheldActivityIndicatorCount - 1, 0);
			if (this.mHandheldActivityIndicatorCount == 0)
			{
				Handheld.StopActivityIndicator();
			}
		}
	}
}
