/*
 * Store tile for the offer wall. Setup asks the ads manager to load the wall and sets the button
 * from the current load state. While the tile is enabled it listens to OnLoadStateChange, so the
 * button tracks whether an offer is loaded.
 */
using UnityEngine;
using MisaFen;

public class CurrencyPurchaseOfferTile : CurrencyPurchaseAdTile {
	
	protected override void Setup()
	{
		base.Setup();
		Singleton<WPAdsManager>.Instance.LoadOfferWall();
		UpdateOfferButton();
	}


	public override void TileClicked()
	{
		WPAdsManager.Instance.ShowOfferWall(WPAdsPlacementType.Store);
	}


	public override void OnEnable()
	{
		WPAdsManager ads = Singleton<WPAdsManager>.Instance;
		if(ads != null) 
		{
			ads.OnLoadStateChange += UpdateOfferButton;
		}
	}

	public override void OnDisable()
	{
		WPAdsManager ads = Singleton<WPAdsManager>.GetInstance();
		if(ads != null) 
		{
			ads.OnLoadStateChange -= UpdateOfferButton;
		}
	}

	private void UpdateOfferButton()
	{
		if(Singleton<WPAdsManager>.HasInstance)
		{
			EnableButton(Singleton<WPAdsManager>.Instance.isOfferLoaded());
		}
	}
}
