/*
 * Shows a popup offering the smallest currency pack that covers a required amount, and carries the
 * player through buying it. ShowCashPackOffer packs the text, callbacks and amount into screen
 * info under the inf keys, and PushRoutine reads them back, hooks purchase events and asks the IAP
 * manager for product data. When that data arrives, OnCashGetProductDataCallback picks the pack,
 * fills the cash group and builds a hidden store tile; the get-more button clicks that tile to
 * start the purchase. A reward or completion event then waits for verification before closing the
 * popup and running the caller's action, and PopRoutine removes the subscriptions.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using TMPro;

using UnityEngine.UI;

/// <summary>
/// Top level holder for the StorePackOfferPopup. Sets up header/description text, and instantiates the prefab used for the cash pack offer.
/// </summary>
public class StorePackOfferPopup : PopupContentScreen
{

	/// <summary>
	/// Name under which ShowCashPackOffer queues this screen with the UI manager.
	/// </summary>
	public const string prefabName = "frontEnd_store_pack_popup";

	/// <summary>
	/// Screen info keys shared by ShowCashPackOffer, which writes them, and PushRoutine, which
	/// reads them back; if infType is missing, PushRoutine stops before doing any other setup.
	/// </summary>
	public const string infType = "type";
	public const string infAmountReq = "amountReq";
	public const string infTitleText = "title";
	public const string infDetailText = "detail";
	public const string infAction = "action";
	public const string infCloseAction = "closeAction";
	public const string infContext = "context";

	/// <summary>
	/// Chooses the setup done in InitCurType and DeinitCurType; only Cash registers IAP listeners
	/// and requests products there, while Gold and Invalid do nothing.
	/// </summary>
	public enum Type
	{
		Invalid,
		Cash,
		Gold
	}

	public GameObject cashTilePrefab;
	public GameObject goldTilePrefab;
	public GameObject tileRoot = null;
	public LORNETIATextMeshProUGUI titleLabel = null;
	public LORNETIATextMeshProUGUI descLabel = null;

	public Button getMoreButton;

	public GameObject busyRoot = null;
	public UITweenController busyTween = null;

	[Header("Cash Group")]
	public GameObject cashGroupObject = null;
	public Image CashImage = null;
	public LORNETIATextMeshProUGUI CashAmount = null;
	public LORNETIATextMeshProUGUI BuyPrice = null;

	public LORNETIATextMeshProUGUI AdsButtonLabelText = null;
	public GameObject AdsButtonObject = null;

	Type mCurType = Type.Invalid;
	int mReqAmount = 0;
	Action mAction = null;
	Action mCloseAction = null;
	/// <summary>
	/// Guards CallAction so the caller's action runs at most once per purchase attempt;
	/// OnProcessCashTile clears it before each purchase.
	/// </summary>
	bool mActionIsCalled = false;

	WPAnalyticsManager.ProposalContext mActionContext = WPAnalyticsManager.ProposalContext.Invalid;

	/// <summary>
	/// Set by the multiplayer verify-and-award event; DoCashComplete polls it every frame and does
	/// not close the popup until it is true.
	/// </summary>
	bool mIsVerifiedAndAwardedProduct = false;
	/// <summary>
	/// Tile and store data for the chosen pack; both stay null until product data arrives, and
	/// DoCashComplete clears them so the decline tracking in Back is skipped after a purchase.
	/// </summary>
	StoreTile mStoreTile = null;
	StoreData mStoreData = null;
	/// <summary>
	/// Running DoCashComplete coroutine, kept so that a second completion event stops the first
	/// coroutine before starting its own.
	/// </summary>
	Coroutine mRout = null;

	#region Cash fields

	/// <summary>
	/// Values of the chosen pack copied in by CashSetup; DoCashUpdate reads the sale and discount
	/// flags and the end date to refresh the price label each second.
	/// </summary>
	public string cash_formattedPrice { get; set; }
	public int cash_currencyCount { get; set; }
	public bool cash_sale { get; set; }
	public bool cash_discount { get; set; }
	public int cash_saleCount { get; set; }
	public string cash_formattedReplacedPrice { get; set; }
	public System.DateTime cash_saleEndDate { get; set; }
	public KFFIAPProduct cash_itemData { get; set; }
	public int cash_mPriceInUSD { get; set; }
	public int cash_replacedPrice { get; set; }

	#endregion

	/// <summary>
	/// Creates a popup for players to purchase the least cost commodity that exceeds the requested amount.
	/// </summary>
	public static void ShowCashPackOffer(int amountRequired, string actionText, Action action, WPAnalyticsManager.ProposalContext actionContext, Action closeAction = null)
	{
		// The title's <currency> placeholder is replaced with the localized hard-currency name.
		var title = LORNETIALocalization.Get("!!GACHA_NOT_ENOUGH_CURRENCY");
		title = title.Replace("<currency>", LORNETIALocalization.Get("!!CURRENCY_HARD"));

		var desc = LORNETIALocalization.Get("!!CURRENCY_NEED_CASH_PROMPT");
		// Format receives the amount as {0} and the action text as {1}; if the localized string's
		// placeholders are malformed, the FormatException is swallowed and the unformatted text is
		// shown.
		try
		{
			desc = string.Format(desc, amountRequired, actionText);
		}
		catch (Exception)
		{
		}

		var info = new UIScreen.ScreenInfo();
		info.Add(infType, Type.Cash);
		info.Add(infAmountReq, amountRequired);
		info.Add(infTitleText, title);
		info.Add(infDetailText, desc);
		info.Add(infAction, action);
		info.Add(infCloseAction, closeAction);
		info.Add(infContext, actionContext);


        // Queued rather than pushed directly, so PushRoutine runs when the UI manager reaches this
        // screen.
        Singleton<UIManager>.Instance.QueuePush(prefabName, info);
    }

	public override void Setup()
    {
		// The busy indicator starts hidden and is shown again only while product data is awaited.
		if (busyRoot)
		{
			busyRoot.SetActive(false);
		}

		base.Setup();
	}

	public override void Back()
	{
		// Decline is tracked only while a tile and store data are set, so a Back after a completed
		// purchase sends nothing, because DoCashComplete clears both first.
		base.Back();

		AnalyticsTrackProposal(WPAnalyticsManager.ProposalActionType.decline, mStoreTile, mStoreData);
	}

	public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
	{
		// The cash group stays hidden until product data yields a pack that covers the required
		// amount.
		if (cashGroupObject)
		{
			cashGroupObject.SetActive(false);
		}

		if (info != null)
		{
			// Subscribed before the type is read, and removed again in PopRoutine.
			Singleton<ICMultiplayer>.Instance.onVerifyAndAwardPurchase += OnVerifyAndAwardPurchase;

			mReqAmount = info.TryGet<int>(infAmountReq);

			if (info.KeyExists(infType))
			{
				mCurType = info.Get<Type>(infType);
				InitCurType();
			}
			else
			{
				// Without a type, no IAP setup happens and the title, description and callbacks
				// are left unset.
				yield break;
			}

			SetTitle(info.TryGet<string>(infTitleText));

			if (descLabel)
			{
				descLabel.text = info.TryGet<string>(infDetailText);
			}

			mAction = info.TryGet<Action>(infAction);
			mCloseAction = info.TryGet<Action>(infCloseAction);
			// The context is kept for the analytics calls made in AnalyticsTrackProposal.
			mActionContext = info.TryGet<WPAnalyticsManager.ProposalContext>(infContext);
		}
		else
		{
			yield break;
		}

		yield return null;
	}

	public override IEnumerator PopRoutine()
	{
		if (Singleton<ICMultiplayer>.HasInstance)
		{
			Singleton<ICMultiplayer>.Instance.onVerifyAndAwardPurchase -= OnVerifyAndAwardPurchase;
		}

		DeinitCurType();

		// The close action runs on every pop, whether the popup closed after a purchase or was
		// declined.
		if (mCloseAction != null)
		{
			mCloseAction();
		}

		yield return null;
	}

	/// <summary>
	/// Locks input, shows the busy tween and disables the get-more button while busy, and reverses
	/// each step otherwise; each call locks or unlocks InputLock once, so true and false calls need
	/// to pair up.
	/// </summary>
	void SetBusy(bool busy)
	{
		if (busy)
		{
			InputLock.Lock();
			if (busyRoot)
			{
				busyRoot.SetActive(true);
			}
			if (busyTween)
			{
				busyTween.Play();
			}

			if (getMoreButton)
			{
				getMoreButton.interactable = false;
			}
		}
		else
		{
			InputLock.Unlock();
			if (busyTween)
			{
				busyTween.End();
			}
			if (busyRoot)
			{
				busyRoot.SetActive(false);
			}

			if (getMoreButton)
			{
				getMoreButton.interactable = true;
			}
		}
	}

	void RemoveIapListeners()
	{
		var iapmgr = LORNETIASingleton<WPIAPManager>.GetInstance(false, null, true);
		// Listeners are removed only when the manager instance is returned.
		if (iapmgr)
		{
			iapmgr.onReceivedProductData -= OnCashGetProductDataCallback;
			iapmgr.onCurrencyRewarded -= OnCashCurrencyRewardedCallback;
			iapmgr.onIncompletePurchasesCompleteCallback -= OnCashIncompletePurchasesCompleteCallback;
			iapmgr.onPurchaseRequestComplete -= OnCashPurchaseRequestComplete;
		}
	}

	void DeinitCurType()
	{
		switch (mCurType)
		{
			 case Type.Cash:
				RemoveIapListeners();
				break;
			 
			 case Type.Gold:
				break;
		}
	}

	void InitCurType()
	{
		switch (mCurType)
		{
			case Type.Cash:
				// Removing the listeners first keeps the four callbacks from being added twice
				// when a failed purchase calls InitCurType again.
				RemoveIapListeners();

				WPIAPManager.Init();

				LORNETIASingleton<WPIAPManager>.Instance.onReceivedProductData += OnCashGetProductDataCallback;
				LORNETIASingleton<WPIAPManager>.Instance.onCurrencyRewarded += OnCashCurrencyRewardedCallback;
				LORNETIASingleton<WPIAPManager>.Instance.onIncompletePurchasesCompleteCallback += OnCashIncompletePurchasesCompleteCallback;
				LORNETIASingleton<WPIAPManager>.Instance.onPurchaseRequestComplete += OnCashPurchaseRequestComplete;

                // Requests data for every product shown in the currency store except conversion
                // items; the reply arrives through OnCashGetProductDataCallback.
                var pidlist = new List<string>();

                var storelist = DataManager<StoreDataManager, StoreData>.Instance.GetDatabase();
                for (int i = 0; i < storelist.Count; i++)
                {
                    var storedata = storelist[i];
                    if (storedata != null && storedata.ShowInCurrencyStore && !storedata.ConversionStoreItem)
                    {
                        pidlist.Add(storedata.ProductID);
					}
				}
				
				// Busy state is set only when the request starts; OnCashGetProductDataCallback
				// clears it.
				if (LORNETIASingleton<WPIAPManager>.Instance.GetAllProductData(pidlist))
				{
					SetBusy(true);
				}
				break;
		}
	}

	void OnVerifyAndAwardPurchase(string offerPackageID, OffersData offer, string analyticsTransactionId)
	{
		mIsVerifiedAndAwardedProduct = true;
	}

	/// <summary>
	/// Clicking the hidden tile runs OnProcessCashTile, which starts the purchase; nothing happens
	/// until product data has produced a tile.
	/// </summary>
	public void OnGetMoreClick()
	{
		if (mStoreTile)
		{
			mStoreTile.OnClick();

			AnalyticsTrackProposal(WPAnalyticsManager.ProposalActionType.accept, mStoreTile, mStoreData);
		}
	}	

	/// <summary>
	/// Both times are -1 unless the current tile is an offer tile, in which case they come from its
	/// start and end dates.
	/// </summary>
	public void GetOfferTimes(out int timeInitial, out int timeRemaining)
    {
		timeInitial = -1;
		timeRemaining = -1;

		var offerTile = mStoreTile as StoreOfferTile;
		if (offerTile)
		{
			OffersData.GetOfferTimes(offerTile.startDate, offerTile.endDate, out timeInitial, out timeRemaining);
		}
	}

	void ApplyStoreTile(StoreTile newTile, StoreData storeData)
	{
		mStoreTile = newTile;
		mStoreData = storeData;
		// Applies tint index 1 from the tile's BGTints, but only if that array has at least two
		// entries.
		mStoreTile.ApplyTint(1);   
	}

	/// <summary>
	/// Picks the pack with the smallest currency count that still covers mReqAmount, among products
	/// whose store data is currently active in the currency store.
	/// </summary>
	void OnCashGetProductDataCallback(List<KFFIAPProduct> productList, string error)
	{
		SetBusy(false);

		var sdm = DataManager<StoreDataManager, StoreData>.Instance;

		var activeStoreData = sdm.GetActiveDataForCurrencyStore(TFUtils.ServerTimeUtc);
		var lowestStoreData = (StoreData)null;
		var lowestProduct = (KFFIAPProduct)null;

		var lowestCount = 0;
		var lowestOldCount = 0;
		var lowestReplacedPrice = 0;

		var lowestPriceInUSD = 0;

		var lowestEndDate = new DateTime();
		var formattedReplacedPrice = (string)null;

		for (int i = 0; i < productList.Count; ++i)
		{
			var product = productList[i];
			if (product == null)
			{
				continue;
			}

			// Skip store items not in the currency store, or items that are already expired.
			var storeData = sdm.GetDataByProductID(product.productId, forCurrencyStoreOnly: true);
			if (storeData == null || !activeStoreData.Contains(storeData))
			{
				continue;
			}

			// When the pack names a replaced package that exists, the counts swap: oldCount takes
			// this pack's count and newCount takes the replaced package's count, and the replaced
			// package's USD and formatted prices are kept for display.
			var oldCount = 0;
			var newCount = storeData.CurrencyCountTo;
			var oldPriceInUSD = 0;
			var formattedOldPrice = (string)null;

			if (!string.IsNullOrEmpty(storeData.ReplacePackageID) && sdm.ContainsKey(storeData.ReplacePackageID))
			{
				var replaced = sdm.GetData(storeData.ReplacePackageID, lowercaseFallback: true);
				if (replaced != null)
				{
					oldCount = newCount;
					newCount = replaced.CurrencyCountTo;
					oldPriceInUSD = replaced.PriceInUSD;

					var oldProduct = productList.Find(p => p.productId == replaced.ProductID);
					if (oldProduct != null)
					{
						formattedOldPrice = oldProduct.priceFormatted;
					}
				}
			}

			// Ties keep the earlier product because the comparison is strict. Example: with
			// mReqAmount 120 and packs of 100, 250 and 500, 100 is too small, 250 is taken, and
			// 500 is not below 250, so 250 wins.
			if (mReqAmount <= newCount &&
			   (lowestStoreData == null || newCount < lowestCount && mReqAmount <= newCount))
			{
				lowestStoreData = storeData;
				lowestProduct = product;
				lowestCount = newCount;
				lowestOldCount = oldCount;

				lowestReplacedPrice = oldPriceInUSD;
				formattedReplacedPrice = formattedOldPrice;

				lowestPriceInUSD = storeData.PriceInUSD;
				lowestEndDate = storeData.EndDate;
			}
		}

		// If no pack covers the amount, the cash group stays hidden and no tile is built.
		if (lowestStoreData != null)
		{
            if (cashGroupObject)
            {
                cashGroupObject.SetActive(true);
            }

            // Sale is set when the old count exceeds the chosen count, and discount when the
            // replaced price is positive and above the chosen price; CashSetup drops discount
            // whenever sale is set.
            CashSetup(0, lowestStoreData.ID, lowestStoreData.PackageImage,
						lowestProduct.productId, lowestProduct.title, lowestProduct.priceFormatted,
						formattedReplacedPrice, lowestCount, lowestOldCount > lowestCount,
						lowestReplacedPrice > 0 && lowestReplacedPrice > lowestPriceInUSD, lowestOldCount,
						lowestEndDate, lowestProduct, lowestPriceInUSD, lowestReplacedPrice);

			if (tileRoot && cashTilePrefab)
			{
				// Old tiles are destroyed so that a repeated product request after a failed
				// purchase leaves a single tile.
				tileRoot.transform.DestroyAllChildren();

				//create a new instance of the currency tile under the tile root object
				var tileObj = tileRoot.InstantiateAsChild(cashTilePrefab);

				//setup the store tile with the data and ui we have
				var storeTile = tileObj.GetComponent<StoreCashTile>();
				if (storeTile)
				{
                    storeTile.Setup(OnProcessCashTile, 0, lowestStoreData.ID, lowestStoreData.PackageImage,
						lowestProduct.productId, lowestProduct.title, lowestProduct.priceFormatted,
						formattedReplacedPrice, lowestCount, false, lowestOldCount > lowestCount,
						lowestReplacedPrice > 0 && lowestReplacedPrice > lowestPriceInUSD, lowestOldCount,
						lowestEndDate, lowestProduct, lowestPriceInUSD, lowestReplacedPrice);

					if (storeTile.upsellRoot)
					{
						storeTile.upsellRoot.SetActive(false);
					}

                    ApplyStoreTile(storeTile, lowestStoreData);
					AnalyticsTrackProposal(WPAnalyticsManager.ProposalActionType.open, storeTile, lowestStoreData);
				}

				// The tile stays inactive: the cash group shows the offer, and the get-more button
				// drives the tile through OnClick.
				tileObj.SetActive(false);
			}
		}
	}

	void CallAction()
	{
		// The flag is set before invoking the action, so a later completion event does not run it
		// again.
		if (!mActionIsCalled)
		{
			mActionIsCalled = true;

			if (mAction != null)
			{
				mAction();
			}
		}
	}

	/// <summary>
	/// Waits each frame until the purchase is verified and awarded, then clears the tile so Back
	/// tracks no decline, closes the popup and, when asked, runs the caller's action.
	/// </summary>
	IEnumerator DoCashComplete(bool performAction)
	{
		while (!mIsVerifiedAndAwardedProduct)
			yield return null;

		mStoreTile = null;
		mStoreData = null;
		Back();

		if (performAction)
		{
			CallAction();
		}

		mRout = null;
	}

	void OnCashPurchaseRequestComplete(KFFIAPManager.TransactionResultType result)
	{
		// On failure, the offer is hidden and the product request is made again, which rebuilds
		// the tile when data returns; other results change nothing here.
		if (result == KFFIAPManager.TransactionResultType.Failure)
		{
			if (cashGroupObject)
			{
				cashGroupObject.SetActive(false);
			}

			InitCurType();
		}
	}

	void OnCashIncompletePurchasesCompleteCallback(bool didCompleteSuccessfully)
	{
		// Completes through DoCashComplete, running the action only if the incomplete purchases
		// completed successfully.
		if (mRout != null)
		{
			StopCoroutine(mRout);
		}

		mRout = StartCoroutine(DoCashComplete(didCompleteSuccessfully));
	}

	void OnCashCurrencyRewardedCallback(bool isCurrentPurchase)
	{
		// Rewarded currency always completes with the action run; isCurrentPurchase is not
		// checked.
		if (mRout != null)
		{
			StopCoroutine(mRout);
		}

		mRout = StartCoroutine(DoCashComplete(true));
	}

	void OnProcessCashTile(StoreTile _tile)
	{
		// Resets both completion flags so a new purchase waits for its own verification and can
		// run the action again.
		mIsVerifiedAndAwardedProduct = false;
		mActionIsCalled = false;

		var cashTile = _tile as StoreCashTile;
		string productID = cashTile.productID;
		string packageID = cashTile.packageID;

		LORNETIASingleton<WPIAPManager>.Instance.PurchaseProduct(productID, packageID, string.Empty);
	}

	void CashSetup(int itemindex, string packageid, string packageimage, string productid, string packagename,
						string formattedprice, string formattedreplacedprice, int currencycount, bool _sale, bool _discount, int salecount,
						DateTime saleenddate, KFFIAPProduct itemdata, int usd_price, int replaced_price)
	{
		cash_formattedPrice = formattedprice;
		cash_formattedReplacedPrice = formattedreplacedprice;
		cash_currencyCount = currencycount;
		cash_sale = _sale;
		// Discount is kept only when there is no sale, so at most one of the two flags is set.
		cash_discount = (!_sale) ? _discount : false;
		cash_saleCount = salecount;
		cash_saleEndDate = saleenddate;
		cash_itemData = itemdata;
		cash_mPriceInUSD = usd_price;
		cash_replacedPrice = replaced_price;

		if (CashAmount != null)
		{
			CashAmount.text = LORNETIALocalization.GetFormattedNumber(currencycount);
		}

		if (BuyPrice != null)
		{
			BuyPrice.text = cash_formattedPrice;
		}

        if (CashImage)
        {
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(packageimage, CashImage);
        }

		// Starts the per-second refresh, which ends at once if neither flag is set.
		StartCoroutine(DoCashUpdate());
    }

	void CashUpdateSalePanel()
	{
        if (cash_sale)
        {
            int days;
            int hours;
            int minutes;
            int seconds;

			StoreMain.GetTimeLeft(cash_saleEndDate, out days, out hours, out minutes, out seconds);
        }
	}

	void CashUpdateDiscountPanel()
	{
		if (cash_discount)
		{
            int days;
            int hours;
            int minutes;
            int seconds;

            StoreMain.GetTimeLeft(cash_saleEndDate, out days, out hours, out minutes, out seconds);

			if (BuyPrice != null)
			{
				BuyPrice.text = cash_formattedReplacedPrice;
			}
		}
		else
        {
			if (BuyPrice != null)
			{
				BuyPrice.text = cash_formattedPrice;
			}
		}
	}

	void CashUpdateSaleStatus()
	{
        int days;
        int hours;
        int minutes;
        int seconds;

        // Once GetTimeLeft returns false for the end date, the sale flag is cleared, which lets
        // DoCashUpdate stop.
        if (cash_sale && !StoreMain.GetTimeLeft(cash_saleEndDate, out days, out hours, out minutes, out seconds))
		{
			cash_sale = false;
			CashUpdateSalePanel();
		}
	}

	void CashUpdateDiscountStatus()
	{
        int days;
        int hours;
        int minutes;
        int seconds;

        // Clearing the discount here also restores the normal price label through
        // CashUpdateDiscountPanel.
        if (cash_discount && !StoreMain.GetTimeLeft(cash_saleEndDate, out days, out hours, out minutes, out seconds))
		{
			cash_discount = false;
			CashUpdateDiscountPanel();
		}
	}

	/// <summary>
	/// Uses real time since startup, so updates happen about once a second regardless of time
	/// scale, until both sale and discount have ended.
	/// </summary>
	IEnumerator DoCashUpdate()
	{
		var lastUpdate = -1f;

		while (cash_sale || cash_discount)
		{
			if (lastUpdate < 0f || Time.realtimeSinceStartup - lastUpdate >= 1f)
			{
				lastUpdate = Time.realtimeSinceStartup;

				CashUpdateSalePanel();
				CashUpdateSaleStatus();

                CashUpdateDiscountPanel();
				CashUpdateDiscountStatus();
            }

			yield return null;
		}
	}

    public void OnClickAdsButton()
    {
    }

    /// <summary>
    /// Nothing is tracked without both a tile and store data; cash tiles and offer tiles report
    /// through different analytics calls with the stored context.
    /// </summary>
    void AnalyticsTrackProposal(WPAnalyticsManager.ProposalActionType action, StoreTile storeTile, StoreData storeData)
	{
		if (storeTile == null || storeData == null)
		{
			return;
		}

		var cashTile = storeTile as StoreCashTile;
		if (cashTile)
		{
			WPAnalyticsManager.Instance.TrackProposal_Cash(storeData, mActionContext, action, storeTile.itemIndex, storeData.UpsellText, storeData.Description);

			return;
		}

		var offer = storeTile as StoreOfferTile;
		if (offer)
		{
			int timeInitial = 0;
			int timeRemaining = 0;
			GetOfferTimes(out timeInitial, out timeRemaining);

            WPAnalyticsManager.Instance.TrackProposal_Offer(offer.offersData, mActionContext, action, offer.itemIndex, offer.offersData.StoreItemTagline, offer.offersData.StoreItemDescription, timeInitial, timeRemaining);

            return;
		}
	}
}
