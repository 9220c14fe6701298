/*
 * Shows a localized banner from the frontEnd_banner prefab and, when given an auto-hide time,
 * holds an input lock until the banner hides itself. The coroutine waits out that time and plays
 * the hide tween. The tween's completion callback fires onBannerHideComplete, releases the lock
 * and destroys the banner object.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class BannerController : MonoBehaviour
{
	[SerializeField]
	public TMPro.LORNETIATextMeshProUGUI val_BannerText;

	[SerializeField]
	public UITweenController ShowBannerTween;

	[SerializeField]
	public UITweenController HideBannerTween;

	public Action onBannerHideComplete;

	private Coroutine bannerCo;

	private void Start()
	{
	}

	private void Update()
	{
	}

	public static BannerController CreateAndShowBanner(GameObject parent, string bannerText, float autoHideTime = -1f)
	{
		GameObject bannerObject = parent.InstantiateAsChild(UIPrefabs.GetPrefab("frontEnd_banner"));
		BannerController banner = bannerObject.GetComponent<BannerController>();
		banner.ShowBanner(bannerText, autoHideTime);
		return banner;
	}

	/// <summary>
	/// An autoHideTime of -1 keeps the banner shown with no input lock or timer. Any other value, 0
	/// included, schedules a hide after that many seconds.
	/// </summary>
	public void ShowBanner(string bannerText, float autoHideTime = -1f)
	{
		this.val_BannerText.text = MisaFen.LORNETIALocalization.Get(bannerText);
		this.ShowBannerTween.Play();
		if (autoHideTime != -1f)
		{
			InputLock.Lock();
			// Stopping an earlier sequence leaves one pending hide per banner, so the lock that
			// sequence held is released here.
			if (this.bannerCo != null)
			{
				base.StopCoroutine(this.bannerCo);
				InputLock.Unlock();
			}
			this.bannerCo = base.StartCoroutine(this.ShowAndCloseSequence(autoHideTime));
		}
	}

	private IEnumerator ShowAndCloseSequence(float autoHideTime)
	{
		yield return new WaitForSeconds(autoHideTime);
		this.HideBannerTween.PlayWithCallback(new EventDelegate.Callback(this.OnBannerHideComplete), true);
		yield break;
	}

	public void OnBannerHideComplete()
	{
		if (this.onBannerHideComplete != null)
		{
			this.onBannerHideComplete();
		}
		InputLock.Unlock();
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public const string prefabName = "frontEnd_banner";
}
