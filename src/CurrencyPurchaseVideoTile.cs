/*
 * Rewarded-video counterpart of the offer tile. Setup requests a video load and syncs the button,
 * and OnEnable/OnDisable subscribe to and unsubscribe from load-state changes. The button is
 * interactable only while a video is loaded.
 */
using UnityEngine;
using MisaFen;


public class CurrencyPurchaseVideoTile : CurrencyPurchaseAdTile {
	
	protected override void Setup()
	{
		base.Setup();
		Singleton<WPAdsManager>.Instance.LoadRewardedVideo();
		UpdateVideoButton();
	}

	public override void TileClicked()
	{
		Singleton<WPAdsManager>.Instance.ShowRewardedVideo(WPAdsPlacementType.Store);
	}


	public override void OnEnable()
	{
		WPAdsManager ads = Singleton<WPAdsManager>.Instance;
		if(ads != null) 
		{
			ads.OnLoadStateChange += UpdateVideoButton;
		}
	}

	public override void OnDisable()
	{
		WPAdsManager ads = Singleton<WPAdsManager>.GetInstance();
		if(ads != null) 
		{
			ads.OnLoadStateChange -= UpdateVideoButton;
		}
	}
	
	private void UpdateVideoButton()
	{
		EnableButton(WPAdsManager.Instance.isVideoLoaded());
	}
}
