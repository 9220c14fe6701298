/*
 * Store tile that opens the ads provider's offer wall and greys itself out while no wall is
 * available. Setup asks the manager to load the wall and then sets the button state. OnEnable and
 * OnDisable add and remove a load-state listener, which re-checks availability on each change.
 */
using UnityEngine;
using MisaFen;

public class StoreCompleteOfferTile : StoreAdTile
{
	public override void Setup (StoreTile.OnProcess process, int idx)
	{
		base.Setup( process, idx );
		WPAdsManager.Instance.LoadOfferWall(); 
		UpdateOfferButton ();
	}

	override public void TileClicked ()
	{
		WPAdsManager.Instance.ShowOfferWall( WPAdsPlacementType.Store );
		// Music stops as the offer wall opens over the store.
		Singleton<LORNETIAMusicController>.Instance.StopMusic();
	}

	override public void OnEnable()
	{
		WPAdsManager offerWall = WPAdsManager.Instance;
		if (offerWall != null) {
			offerWall.OnLoadStateChange += UpdateOfferButton;
		}
	}

	override public void OnDisable()
	{
		WPAdsManager offerWall = LORNETIASingleton<WPAdsManager>.GetInstance(false);
		if (offerWall != null) {
			offerWall.OnLoadStateChange -= UpdateOfferButton;
		}
	}

	void UpdateOfferButton()
	{
		bool available;
		available = WPAdsManager.Instance.IsOfferWallAvailable ();
		EnableButton (available);
	}
}
