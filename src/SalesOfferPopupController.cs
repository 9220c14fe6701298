/*
 * Drives a sales offer popup. PushRoutine fills it from the screen info's "offer" entry, then
 * holds the push until the IAP manager is no longer busy. Populate builds the reward tiles, sets a
 * dollar price from store data, and subscribes to IAP manager events. The store's formatted price
 * replaces that dollar price either at once, when product data is already cached, or later in
 * GetProductDataCallback, and the show tween plays at that point. Hide and OnDisable unsubscribe
 * the events, and Hide pops the screen after the hide tween, if there is one.
 */
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class SalesOfferPopupController : UIScreen
{
	public UITweenController ShowTween;
	public UITweenController HideTween;
	
	public GameObject TilePrefab;
	public GridLayoutGroup TileGrid;
	
	public GameObject SingleTilePrefab;
	public GameObject SingleTileSlot;
	
	
	public LORNETIATextMeshProUGUI OfferPrice;
	public LORNETIATextMeshProUGUI OfferName;
	public LORNETIATextMeshProUGUI OfferDescription;
	public LORNETIATextMeshProUGUI HardCurrencyAmountLabel;	// value of hard currency in the offer

	private OffersData mOffer;

	public override void Setup()
	{

	}

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		if (info != null)
		{
			if (info.KeyExists("offer"))
			{
				OffersData offer = info.Get<OffersData>("offer");
				Populate(offer);
			}
		}

		// Hide the "offer" while busy
		if (WPIAPManager.Instance.IsBusy())
		{
			// Remembers whether this routine showed the indicator, so it hides only an indicator
			// it showed itself.
			bool doShowWait = !ICWaitIndicator.Instance.Shown;
			if (doShowWait)
			{
				// Wait for the pending processes to end
				ICWaitIndicator.Instance.Show();
			}

			// Polls once per frame, so the base push, and with it the popup, waits until the
			// manager finishes.
			while (WPIAPManager.Instance.IsBusy())
			{
				yield return null;
			}

			if (doShowWait)
			{
				ICWaitIndicator.Instance.Hide();
			}
		}

		yield return base.PushRoutine(info);
	}

	public void Populate(OffersData offer)
	{
		mOffer = offer;
		// Clean items
		TileGrid.transform.DestroyAllChildren();
		SingleTileSlot.transform.DestroyAllChildren();
		// Generate items
		foreach(RewardEntry entry in offer.Bonuses)
		{
			// Compared with == against the first element: the first bonus goes into the single
			// slot and the rest into the grid, and any later entry comparing equal to the first
			// also lands in the single slot.
			if(entry == offer.Bonuses[0]) //first item of the list
			{
				GameObject clone = SingleTileSlot.transform.InstantiateAsChild(SingleTilePrefab);
				SalesOfferTileScript singleTile = clone.GetComponent<SalesOfferTileScript>();
				singleTile.Populate(entry);

			}
			else
			{
				GameObject clone = TileGrid.transform.InstantiateAsChild(TilePrefab);
				SalesOfferTileScript tileController = clone.GetComponent<SalesOfferTileScript>();
				tileController.Populate(entry);
			}
		}

		// Price
		StoreData storeItem = DataManager<StoreDataManager, StoreData>.Instance.GetData(offer.HardCurrencyPackageID);
		string currencySymbol = "$";
		// PriceInUSD is read as cents: 499 becomes 4.99, shown as "$4.99" until a store price
		// replaces it.
		float priceInCurrency = storeItem.PriceInUSD / 100.0f;
		UpdatePrice(currencySymbol + priceInCurrency.ToString());

		// Name
		OfferName.text = mOffer.Title;

		// Message
		OfferDescription.text = ("[[offer_desc]] " + LORNETIALocalization.Get("!!GET") + " [[currency_type]] x [[currency_amount]] " + LORNETIALocalization.Get("!!OFFERS_PLUS_FOLLOWING_BONUSES") + ":")
									.Replace("[[offer_desc]]", mOffer.Description)
									.Replace("[[currency_type]]", LORNETIALocalization.Get("!!CURRENCY_HARD"))
									.Replace("[[currency_amount]]", storeItem.CurrencyCountTo.ToString());
		HardCurrencyAmountLabel.text = storeItem.CurrencyCountTo.ToString();

		///////Price
		// Purchases are in the queue after the refresh, don't remove these
		RemovePurchaseListeners();
		WPIAPManager.Init();

		WPIAPManager.Instance.onReceivedProductData += GetProductDataCallback;
		WPIAPManager.Instance.onCurrencyRewarded += CurrencyRewardedCallback;
		WPIAPManager.Instance.onIncompletePurchasesCompleteCallback += IncompletePurchasesCompleteCallback;

		// if we've already got product data then we're good to go
		KFFIAPProduct product = WPIAPManager.Instance.getProduct(storeItem.ProductID);
		
		// With cached product data, the formatted store price overrides the dollar text and the
		// show tween plays at once.
		if (product != null)
		{
			UpdatePrice(product.priceFormatted);

			if (ShowTween != null)
			{
				ShowTween.Play();
			}
		}
		else
		{
			// When this request returns false, a message popup is shown and closing it hides this
			// popup; otherwise GetProductDataCallback finishes the setup.
			if (WPIAPManager.Instance.GetAllProductData(null, true) == false)
			{
				StartCoroutine(DoNoProductAvailable());
			}
		}
	}
	private IEnumerator DoNoProductAvailable()
	{
		// Waits until the UI manager reports its screen is not busy before showing the message.
		while (Singleton<UIManager>.Instance.isScreenBusy)
		{
			yield return null;
		}

		Singleton<SimplePopupController>.Instance.ShowMessage(
				LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_TITLE"),
				LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_BODY"),
				() => { Hide(); }
				);
	}

	void Update()
	{
		// Another caller can request a purchase by setting this flag; it is cleared before
		// OnClickBuy so each set starts one purchase.
		if (mOffer != null && mOffer.AutoClickBuyButton == true)
		{
			mOffer.AutoClickBuyButton = false;
			OnClickBuy();
		}
	}

	public void OnClickBuy()
	{
		string offerID = mOffer.ID;

		string productID = mOffer.HardCurrencyPackageID;
		// The offer's package ID is the StoreData key, and the platform product ID comes from that
		// record.
		string storeID = DataManager<StoreDataManager, StoreData>.Instance.GetData(productID).ProductID;

		// Make the purchase
		WPIAPManager.Instance.PurchaseProduct(storeID, productID, offerID);
	}

	public void OnClickClose()
	{
		Hide();
	}

	/// <summary>
	/// The show tween plays even when the list is null or lacks the product, so the popup still
	/// appears with the dollar price.
	/// </summary>
	private void GetProductDataCallback(List<KFFIAPProduct> productList, string err)
	{
		// update the price
		if (productList != null && mOffer != null)
		{
			StoreData storeItem = DataManager<StoreDataManager, StoreData>.Instance.GetData(mOffer.HardCurrencyPackageID) as StoreData;

			if (storeItem != null)
			{
				// find the product we're looking for
				KFFIAPProduct product = productList.Find((KFFIAPProduct p) => { return p.productId == storeItem.ProductID; });

				if (product != null)
				{
					UpdatePrice(product.priceFormatted);
				}
			}
		}

		if (ShowTween != null)
		{
			ShowTween.Play();
		}
	}

	private void UpdatePrice(string price)
	{
		OfferPrice.text = LORNETIALocalization.Get("!!BUY") + " " + price;
	}

	/// <summary>
	/// Currency rewarded callback - Used to hide the sales offer after a purchase is complete
	/// </summary>
	/// <param name="isCurrentPurchase">If set to <c>true</c> is current purchase.</param>
	private void CurrencyRewardedCallback(bool isCurrentPurchase)
	{
		// Only the purchase started from this popup closes it.
		if (isCurrentPurchase)
		{
			Hide();
		}
	}

	private void IncompletePurchasesCompleteCallback(bool didCompleteSuccessfully)
	{
		if (didCompleteSuccessfully == false)
		{
			//error
			Hide();
		}
	}

	private void RemovePurchaseListeners()
	{
		// Handlers are removed only if GetInstance(false) returns a manager.
		WPIAPManager wPManager = WPIAPManager.GetInstance(false);

		if (wPManager)
		{
			wPManager.onReceivedProductData -= GetProductDataCallback;
			wPManager.onCurrencyRewarded -= CurrencyRewardedCallback;
			wPManager.onIncompletePurchasesCompleteCallback -= IncompletePurchasesCompleteCallback;
		}

	}

	private void Hide()
	{
		// Unsubscribing before the tween stops these callbacks from calling Hide again while the
		// popup closes.
		RemovePurchaseListeners();

		if (HideTween != null)
		{
			HideTween.PlayWithCallback(DestroyController, true);
		}
		else
		{
			DestroyController();
		}
	}

	void OnDisable()
	{
		// Also drops the handlers when the object is disabled without going through Hide.
		RemovePurchaseListeners();
	}

	void DestroyController()
	{
		// Queues a pop of the screen rather than destroying this object directly.
		UIManager.Instance.QueuePop(false);
	}
}
