/*
 * Caches store product data and runs in-app purchases for the game. In Awake, WPIAPManager adds
 * the Google store component and registers its callbacks; it then fetches product data, starts
 * purchases and replays incomplete purchases through that component. Fetched products go into a
 * list kept sorted by local price, which lookups and price queries read. A purchase sets
 * isPurchasing, locks input through a counted wait indicator and records a timestamp; the store's
 * callback then reports analytics, shows popups, updates player records, clears that state and
 * raises events. After every product fetch, incomplete purchases are processed one at a time, and
 * input stays locked until that chain ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using UnityEngine;

/// <summary>
/// One store product with two integer prices: priceInCents in the store's local currency and
/// priceInCentsUsd supplied by the caller.
/// </summary>
public class KFFIAPProduct
{

    #region Construction / Destruction

    /// <summary>
    /// Builds a product from a Google SKU record; the USD price comes from the caller because the
    /// SKU only carries the local price.
    /// </summary>
    public KFFIAPProduct (Prime31.GoogleSkuInfo product, int inPriceInCentsUsd)
    {
        this.title = product.title;
        this.description = product.description;
        this.productId = product.productId;
        this.priceFormatted = KFFIAPPriceFormatter.changePriceFormat(product.price);
        this.currencyCode = product.priceCurrencyCode;
        // Store amounts are in micros (millionths of a unit), so dividing by 10000 gives
        // hundredths, e.g. 1990000 micros becomes 199.
        this.priceInCents = (int)(product.priceAmountMicros / 10000);
		this.priceInCentsUsd = inPriceInCentsUsd;
    }

    /// <summary>
    /// Builds a product from explicit values, used for locally made products; the formatted price
    /// is still passed through the shared formatter.
    /// </summary>
    public KFFIAPProduct (string title, string description, string productId, int priceInCents, int inPriceInCentsUsd, string priceFormatted, string currencyCode)
    {
        this.title = title;
        this.description = description;
        this.productId = productId;
        this.priceInCents = priceInCents;
		this.priceInCentsUsd = inPriceInCentsUsd;		
        this.priceFormatted = KFFIAPPriceFormatter.changePriceFormat(priceFormatted);
        this.currencyCode = currencyCode;
    }

    #endregion


    #region Properties

    public string title { get; private set; }
    public string description { get; private set; }
    public string productId { get; private set; }
	public int priceInCentsUsd { get; private set; }
    public int priceInCents { get; private set; }
    public string priceFormatted { get; private set; }
    public string currencyCode { get; private set; }
    #endregion

    public override string ToString()
    {
        return string.Format("[KFFIAPProduct: title={0}, description={1}, productId={2}, priceInCents={3}, priceFormatted={4}, currencyCode={5}]", title, description, productId, priceInCents, priceFormatted, currencyCode);
    }
}

/// <summary>
/// Singleton front end for purchasing, created through Init; all store work is delegated to the
/// KFFIAPManager component attached in Awake.
/// </summary>
public class WPIAPManager : LORNETIASingleton<WPIAPManager> 
{
	public event Action<List<KFFIAPProduct>, string> onReceivedProductData;
	public event Action<bool>	onCurrencyRewarded;
	public event Action<KFFIAPManager.TransactionResultType> onPurchaseRequestComplete;
	public event Action<bool>	onIncompletePurchasesCompleteCallback;

	public bool isPurchasing { get; private set;}
	public bool isProcessingIncompletePurchases { get; private set;}
	public bool isGettingProductData { get; private set;}
	
	/// <summary>
	/// Counts outstanding input locks, so the wait indicator is hidden once per earlier Show and
	/// nested lock and unlock calls stay balanced.
	/// </summary>
	int inputLockCount = 0;

	/// <summary>
	/// Time and frame at which the last purchase was started or resolved; -1 means no purchase yet,
	/// which turns the debounce checks off.
	/// </summary>
	float purchaseEndTime = -1.0f;
	int purchaseEndFrameCount = -1;
	
	// Products cached from the store
	private List<KFFIAPProduct> m_productList = new List<KFFIAPProduct>();

	public static void Init()
	{
		LORNETIASingleton<WPIAPManager>.GetInstance(true, typeof(WPIAPManager), true);
	}

	protected override void Awake()
	{
		// The Google implementation is attached on every platform here, and every callback is
		// wired before base.Awake so that no store result can arrive unhandled.
		KFFIAPManager iapManager = gameObject.AddComponent<WPIAPManagerAndroidGoogle>();

		iapManager.SetPurchaseProductUnverifiedCallback(PurchaseProductUnverifiedCallback);
		iapManager.SetPurchaseProductCallback(PurchaseProductCallback);
		iapManager.SetProductDataCallback(GetProductDataCallback);
		iapManager.SetIncompletePurchaseFinishedCallback(ProcessedIncompletePurchase);
		base.Awake();
	}

	private void Start()
	{
	}

	/// <summary>
	/// Locking always increments the count and shows the indicator; unlocking with a count of zero
	/// does nothing, so extra unlocks cannot push the count below zero.
	/// </summary>
	private void EnableInput(bool enable)
	{
		if (!enable)
		{
			inputLockCount++;
			MisaFen.Singleton<ICWaitIndicator>.Instance.Show();
		}
		else
		{
            if (inputLockCount > 0)
            {
                inputLockCount--;
                MisaFen.Singleton<ICWaitIndicator>.Instance.Hide();
            }
        }
	}
    
	/// <summary>
	/// Linear search returning null when the product has not been fetched.
	/// </summary>
	public KFFIAPProduct getProduct(string productId)
	{
		return m_productList.Find(p => p.productId == productId);
	}
	
	/// <summary>
	/// Returns the live cached list, not a copy, so callers see later fetches and the re-sort.
	/// </summary>
	public List<KFFIAPProduct> getProductList()
	{
		return m_productList;
	}
	
	// Retrieves the product list from the store via its async API
	public bool GetAllProductData(List<string> productIds = null, bool useLoadingVisual = true)
	{
		// Only one fetch may run at a time; the flag is cleared in GetProductDataCallback or when
		// the fetch fails to start.
		if (isGettingProductData)
		{
			return false;
		}
		isGettingProductData = true;

		{
			// With no IDs given, every distinct non-empty product ID is gathered from store
			// entries shown in the currency store or referenced as the hard-currency package of
			// some offer.
			if (productIds == null)
			{
				// Auto-generate list of productIds from our store and offer data.
				productIds = new List<string>();
				OffersDataManager offersMgr = OffersDataManager.Instance;
				List<StoreData> storeData = StoreDataManager.Instance.GetDatabase();
				foreach (StoreData data in storeData)
				{
					if (data != null && !string.IsNullOrEmpty(data.ProductID) && !productIds.Contains(data.ProductID))
					{
						bool currencyStoreItem = data.ShowInCurrencyStore;
						if (currencyStoreItem || offersMgr.GetDatabase().Exists(o => (o.HardCurrencyPackageID == data.ID)))
						{
							productIds.Add(data.ProductID);
						}
					}
				}
			}
            
			// Cached entries for the requested IDs are removed before fetching, so an ID the store
			// no longer returns does not keep a stale price.
			foreach (string id in productIds)
			{
				m_productList.RemoveAll(p => p.productId == id);
			}
		}
		
		if (useLoadingVisual)
		{
			EnableInput(false);
		}

		// If the store refuses to start the fetch, the lock and busy flag are undone here, because
		// no callback will arrive to clear them.
		bool fetchStarted = KFFIAPManager.Instance.GetProductData(productIds.ToArray());
		if (!fetchStarted)
			{
				// If this happens, then we may have a bad product ID issue. Check that the product IDs are good, and that the array of productIds isn't off-by-one.
				EnableInput(true);
				isGettingProductData = false;
				return false;
			}

		return true;
	}
	
	/// <summary>
	/// Note that the minPrice is not inclusive.
	/// </summary>
	/// <param name="minPrice">Minimum price.</param>
	/// <param name="currencyCode">Currency code.</param>
	public KFFIAPProduct GetLowestPriceProduct(int minPrice, string currencyCode)
	{
		KFFIAPProduct lowestCost = null;
		foreach (KFFIAPProduct currentProduct in m_productList)
		{
			if (currentProduct.currencyCode == currencyCode && currentProduct.priceInCents > minPrice)
			{
				if (lowestCost == null || currentProduct.priceInCents < lowestCost.priceInCents)
				{
					lowestCost = currentProduct;
			}
		}
		}

		return lowestCost;
	}
	
	/// <summary>
	/// Simulates a store fetch after two seconds, building products from local store data; a
	/// PriceInUSD of 499 becomes "$4.99" and serves as both prices.
	/// </summary>
	private IEnumerator DebugProductInfoLoad(List<string> productIds, bool useLoadingVisual = true)
	{
		if (useLoadingVisual)
		{
			EnableInput(false);
		}

		yield return new WaitForSeconds(2f);

		List<KFFIAPProduct> productList = new List<KFFIAPProduct>();
		for (int i = 0; i < productIds.Count; i++)
		{
			StoreData store = StoreDataManager.Instance.GetDataByProductID(productIds[i], false);
			if (store != null)
			{
				KFFIAPProduct debugProduct = new KFFIAPProduct("test", "test", store.ProductID, store.PriceInUSD, store.PriceInUSD, "$" + ((((float)store.PriceInUSD) / 100f).ToString("F2")), "test");
				productList.Add(debugProduct);
			}
		}

		GetProductDataCallback(productList, null);
	}
	
	/// <summary>
	/// Receives fetch results from the store component or the simulated load; the busy flag is
	/// cleared first, so pollers in GetProductInfoSequence can read the list.
	/// </summary>
	private void GetProductDataCallback(List<KFFIAPProduct> productList, string err)
	{
		isGettingProductData = false;

		if(productList != null)
		{
			foreach(KFFIAPProduct product in productList)
			{
				if(product != null)
				{
					// A product already cached is replaced in place and a new one is appended, so
					// each product ID appears at most once.
					int existingIndex = m_productList.FindIndex(p=>p.productId == product.productId);
					if(existingIndex >= 0)
					{
						m_productList[existingIndex] = product;
					}
					else
					{
						m_productList.Add(product);
					}
				}
			}
			
			// Ascending by local price; List.Sort is not stable, so products with equal prices may
			// swap order.
			m_productList.Sort(delegate(KFFIAPProduct a, KFFIAPProduct b)
			{
				return a.priceInCents.CompareTo(b.priceInCents);
			});
		}
		
		// When incomplete purchases start processing, the lock taken for this fetch stays on and
		// is released by ProcessedIncompletePurchase at the end of that chain.
		if (CheckIncompletePurchases())
		{
			// never unlock input at this point because doing so might
			// violate our promise to ensure that no user can ever take
			// the purchase in a nonlocking state again
		}
		else
		{
			EnableInput(true);
		}
        
		// Listeners get the whole cached list, not only the newly fetched products, together with
		// any store error.
		if (onReceivedProductData != null)
		{
			onReceivedProductData(m_productList, err);
		}
    }
    
	/// <summary>
	/// Answers at once from the cache, or else starts a fetch for the single ID and polls for the
	/// result; if a fetch is already running, the new request is refused and polling waits on the
	/// current one.
	/// </summary>
	public void GetProductInfoWithCallback(string _pid, Action<KFFIAPProduct> _callback = null)
	{
		KFFIAPProduct product = getProduct(_pid);
		if (product != null)
		{
			if (_callback != null)
			{
				_callback(product);
			}
		}
		else
		{
			List<string> productIds = new List<string>();
			productIds.Add(_pid);
			GetAllProductData(productIds);
			StartCoroutine(GetProductInfoSequence(_pid, _callback));
		}
	}

	/// <summary>
	/// Checks every 0.1 seconds, reading the cache only while no fetch is in progress, and calls
	/// back once the product is present.
	/// </summary>
	private IEnumerator GetProductInfoSequence(string _pid, Action<KFFIAPProduct> _callback)
	{
		KFFIAPProduct ret = null;
		while (ret == null)
		{
			if (!isGettingProductData)
			{
				ret = getProduct(_pid);
			}
			yield return new WaitForSeconds(0.1f);
		}

		if (_callback != null)
		{
			_callback(ret);
		}
	}

	/// <summary>
	/// Returns true only when the store accepted the request; the result itself arrives later
	/// through PurchaseProductCallback.
	/// </summary>
	public bool PurchaseProduct(string productID, string packageID, string offerID = "")
	{
		if (string.IsNullOrEmpty(productID) || string.IsNullOrEmpty(packageID))
		{
			return false;
		}

		if (isPurchasing)
		{
			return false;
        }
		
		// Debounce after the last purchase: with an end at 10.0 seconds and frame 500, a call at
		// 10.3 seconds is refused by the time check, and a call at 10.6 seconds but frame 502 is
		// refused by the frame check.
		if (purchaseEndTime >= 0 && Time.realtimeSinceStartup - purchaseEndTime <= .5f)
		{
			// It hasn't been a half a second since the last purchase resolved
			return false;
		}
		if (purchaseEndFrameCount >= 0 && Time.frameCount - purchaseEndFrameCount <= 3)
		{
			// It hasn't been 3 frames since the last purchase resolved
			return false;
		}
		
		string IAPType = GetIAPType(offerID, packageID);
		float coinAmount = 0f;

        string transactionId = Guid.NewGuid().ToString();
        // Analytics for the start of a purchase are sent only for the real store, matching the
        // test-store check in the callbacks.
        if (!KFFIAPManager.Instance.shouldUseTestStore())
        {
            WPAnalyticsManager.Instance.TrackStartPurchase(productID, 1, IAPType, coinAmount, null);
            WPAnalyticsManager.Instance.TrackPurchaseNavActions(productID, packageID, offerID);
        }

        // May be null if the product was never fetched; it is passed on to the store call as is.
        KFFIAPProduct product = getProduct(productID);
        if (KFFIAPManager.Instance.PurchaseProduct(productID, packageID, offerID, product, transactionId))
		{
			SessionManager.useResumeAnalytics = false; // ensure we don't have a start and stop simultaneously
			isPurchasing = true;
			// The timestamps are also set at start, although isPurchasing alone already blocks new
			// purchases until the callback resets them.
			purchaseEndTime = Time.realtimeSinceStartup;
			purchaseEndFrameCount = Time.frameCount;
			EnableInput(false);
			return true;
		}
		else
		{
			// A refused purchase with store transactions still pending triggers their processing
			// instead of an error popup.
			if(KFFIAPManager.Instance.IncompletePurchaseCount > 0)
			{
				// The store must have shows a whole bunch of dialogs back to back, not
				// giving the previously queued ones a chance to fail, succeed, or be
				// dismissed. So go try processing more of them
				CheckIncompletePurchases();
			}
			else
			{
				SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!PURCHASE_FAILURE_TITLE"), LORNETIALocalization.Get("!!PURCHASE_UNAVAILABLE"));
			}
        }
		return false;
	}
	
	/// <summary>
	/// Called before the final result arrives; it only records a verification-attempt analytics
	/// event, and the item name is taken from the offer first, then from the store entry.
	/// </summary>
	private void PurchaseProductUnverifiedCallback(KFFIAPManager.TransactionResultType resultType, string sPackageID, string sOfferID, string sProductID, string sTransactionID, string sAnalyticsTransactionId, bool clientPaymentAnalytics, string failReason, string sReceipt)
	{
		StoreData store = sPackageID == null ? null : DataManager<StoreDataManager, StoreData>.Instance.GetData(sPackageID, true);
		OffersData offer = sOfferID == null ? null : OffersDataManager.Instance.GetData(sOfferID, true);
		string analyticsOfferId = offer == null ? null : offer.ID;
		string analyticsItemName = offer == null ? store == null ? null : store.Name : offer.StoreItemName;
		WPAnalyticsManager.Instance.TrackPaymentVerification(WPAnalyticsManager.PaymentVerificationContext.purchase_attempt, true, sPackageID, sProductID, sTransactionID, sAnalyticsTransactionId, analyticsItemName, analyticsOfferId);
	}
	
	/// <summary>
	/// Final purchase result; it always resets isPurchasing, the timestamps and one input lock, and
	/// notifies listeners last, whatever the result.
	/// </summary>
	private void PurchaseProductCallback(KFFIAPManager.TransactionResultType resultType, string sPackageID, string sOfferID, string sProductID, string sTransactionID, string sAnalyticsTransactionId, bool clientPaymentAnalytics, string failReason, string sReceipt)
	{
		SessionManager.useResumeAnalytics = true; // game is resuming because either purchase has failed or succeeded and we're about to return back to the game

		string IAPFailureReason = string.Empty;
		bool bPackageProcessed = false;
		bool purchaseSuccessful = false;

		StoreData store = string.IsNullOrEmpty(sPackageID) ? null : DataManager<StoreDataManager, StoreData>.Instance.GetData(sPackageID, true);
		OffersData offer = sOfferID == null ? null : OffersDataManager.Instance.GetData(sOfferID, true);
        
        // In test mode we aren't supposed to be reporting about purchases at all
        if (!KFFIAPManager.Instance.shouldUseTestStore())
        {
            // Mapping for analytics: Succeeded becomes Success, InvalidReceipt becomes Denied, and
            // every other result becomes Failure.
            LORNETIAAnalyticsManager.FinishPurchaseResult finishResult = (resultType == KFFIAPManager.TransactionResultType.Succeeded) ? LORNETIAAnalyticsManager.FinishPurchaseResult.Success : ((resultType == KFFIAPManager.TransactionResultType.InvalidReceipt) ? LORNETIAAnalyticsManager.FinishPurchaseResult.Denied : LORNETIAAnalyticsManager.FinishPurchaseResult.Failure);
            FinishPurchase(finishResult, sPackageID, sOfferID, sProductID, sReceipt, failReason);
        }

		switch(resultType)
		{
		// Cancel is marked processed with no popup; Retry and CommsError show a message saying the
		// items will arrive later, without a failure reason.
		case KFFIAPManager.TransactionResultType.Canceled:
			bPackageProcessed = true;
			break;
		case KFFIAPManager.TransactionResultType.Failure:
			SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!PURCHASE_FAILURE_TITLE"), LORNETIALocalization.Get("!!PURCHASE_FAILURE_TRY_AGAIN"));
			LORNETIADebug.LogCriticalError("Purchase Failure - The purchase could not be completed at this time.  Please try again later.");
			IAPFailureReason = "Transaction failure";
			break;
		case KFFIAPManager.TransactionResultType.Succeeded:
			purchaseSuccessful = true;
			break;
		case KFFIAPManager.TransactionResultType.Retry:
			SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!ERROR_RETRY_TITLE"), LORNETIALocalization.Get("!!PURCHASE_FAILURE_ITEMS_LATER"));
			LORNETIADebug.LogCriticalError("Please Retry - Your purchase could not be completed at this time. You will be awarded your items shortly.");
			break;
		case KFFIAPManager.TransactionResultType.InvalidReceipt:
			SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!PURCHASE_FAILURE_TITLE"), LORNETIALocalization.Get("!!PURCHASE_FAILURE_TRY_AGAIN"));
			LORNETIADebug.LogCriticalError("Purchase Failure (Invalid receipt. Possible hack attempt?) - The purchase could not be completed at this time.  Please try again later.");
			IAPFailureReason = "Invalid receipt. Possible hack attempt?";
			break;
		case KFFIAPManager.TransactionResultType.CommsError:
			SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!ERROR_SERVER_COMM_TITLE"), LORNETIALocalization.Get("!!PURCHASE_FAILURE_ITEMS_LATER"));
			LORNETIADebug.LogCriticalError("Server Communication Issue - Your purchase could not be completed at this time. You will be awarded your items shortly.");
			break;
		}
        
		string analyticsOfferId = offer == null ? null : offer.ID;
		string analyticsItemName = offer == null ? store == null ? null : store.Name : offer.StoreItemName;
		// The payment event is sent only when the store component asks for it; without store data
		// the price is reported as 0 and the transaction ID as empty.
		if (clientPaymentAnalytics)
		{
			if (store != null)
			{
				WPAnalyticsManager.Instance.TrackPayment(purchaseSuccessful, store, store.PriceInUSD, sPackageID, sProductID, IAPFailureReason, bPackageProcessed, sTransactionID, sAnalyticsTransactionId, analyticsItemName, analyticsOfferId);
			}
			else
			{
				WPAnalyticsManager.Instance.TrackPayment(purchaseSuccessful, null, 0, sPackageID, sProductID, IAPFailureReason, bPackageProcessed, string.Empty, sAnalyticsTransactionId, analyticsItemName, analyticsOfferId);
			}
		}
		WPAnalyticsManager.Instance.TrackPaymentVerification(WPAnalyticsManager.PaymentVerificationContext.purchase_complete, purchaseSuccessful, sPackageID, sProductID, sTransactionID, sAnalyticsTransactionId, analyticsItemName, analyticsOfferId);
		
		if (purchaseSuccessful)
		{
			if (store != null)
			{
				WPAnalyticsManager.Instance.TrackLeanPlumLastPurchase(store.PriceInUSD);
			}
			// Purchases without an offer accumulate in the player's package tracker, while offer
			// purchases stamp the offer's last purchase time.
			if (offer == null)
			{
				MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.AccumulatePurchaseTracker(sPackageID);
			}
			else
			{
				offer.SetLastPurchasedTime();
			}
			WPAnalyticsManager.Instance.TrackLeanPlumPurchasedOffer(true);
		}
		
		if(purchaseSuccessful)
		{
			WPAnalyticsManager.Instance.SetUserAttributeForLeanplum("lp.sku_id", sPackageID, true);
			WPPlayerData playerData = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
			int priceInUSD = store == null ? 0 : store.PriceInUSD;
			// HighestPurchase is kept in cents; a 499 purchase above it is reported as 4.99 and
			// saved right away.
			if (playerData.HighestPurchase < priceInUSD)
			{
				WPAnalyticsManager.Instance.SetUserAttributeForLeanplum("lp.highest_purchase", ((float)priceInUSD) / 100f, true);
				playerData.HighestPurchase = priceInUSD;
				MisaFen.Singleton<PlayerInfoScript>.Instance.SaveWP(null);
			}
			WPAnalyticsManager.Instance.TriggerInterstitialForLeanPlum("trigger.interstitial_store", "param.sku_id", sPackageID);
		}

		if (purchaseSuccessful)
		{
			// Reward listeners are told whether a package ID was present; they are not called for
			// failed purchases.
			bool awardedItem = !string.IsNullOrEmpty(sPackageID);
			if (onCurrencyRewarded != null)
			{
				onCurrencyRewarded(awardedItem);
			}
		}

		isPurchasing = false;
		purchaseEndTime = Time.realtimeSinceStartup;
		purchaseEndFrameCount = Time.frameCount;
		EnableInput(true);
		if (onPurchaseRequestComplete != null)
		{
			onPurchaseRequestComplete(resultType);
		}
    }

	/// <summary>
	/// Returns true while a chain is already running or when the store starts processing one more
	/// pending purchase; only the latter sets the flag.
	/// </summary>
	private bool CheckIncompletePurchases()
	{
		if (isProcessingIncompletePurchases)
		{
			return true;
		}

		if (KFFIAPManager.Instance.ProcessIncompletePurchase())
		{
			isProcessingIncompletePurchases = true;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Handles each replayed purchase; a successful one leads to the next pending purchase, and the
	/// input lock is released only when the chain stops.
	/// </summary>
	private void ProcessedIncompletePurchase(bool bWasProcessed, string sPackageID, string sOfferID, string sProductID, string sTransactionID, string failReason, string sReceipt)
	{
		isProcessingIncompletePurchases = false;

        if (!KFFIAPManager.Instance.shouldUseTestStore())
        {
            // For replays, a fail reason of exactly "rejected" is reported as Denied, and any
            // other failure as Failure.
            LORNETIAAnalyticsManager.FinishPurchaseResult finishResult = bWasProcessed ? LORNETIAAnalyticsManager.FinishPurchaseResult.Success : (failReason == "rejected" ? LORNETIAAnalyticsManager.FinishPurchaseResult.Denied : LORNETIAAnalyticsManager.FinishPurchaseResult.Failure);
            FinishPurchase(finishResult, sPackageID, sOfferID, sProductID, sReceipt, failReason);
        }
		if (bWasProcessed)
		{
			if (onCurrencyRewarded != null)
			{
				onCurrencyRewarded(false); // don't know package IDs, so can't assume coins were given
			}

			// Keep going until we're all clear
			int incompleteRemaining = KFFIAPManager.Instance.IncompletePurchaseCount;
			// With nothing left, the lock held since the product fetch is released and listeners
			// learn that every pending purchase cleared.
			if (incompleteRemaining <= 0)
			{
				// Finished processing purchases, return control to store
				EnableInput(true);
				if (onIncompletePurchasesCompleteCallback != null)
				{
					onIncompletePurchasesCompleteCallback(true);
				}
			}
			else
			{
				if (CheckIncompletePurchases())
				{
					// We've asked for our next one to be processed
				}
				else
				{
					// This might happen if we have a pending failed purchase
					// that was blocking further transactions, but now process
					// everything properly
					EnableInput(true);
					if (onIncompletePurchasesCompleteCallback != null)
					{
						onIncompletePurchasesCompleteCallback(false);
					}
				}
			}
			return;
		}
		// A failed replay ends the chain at once, so any remaining pending purchases wait for the
		// next product fetch or a refused purchase.
		EnableInput(true);
		if (onIncompletePurchasesCompleteCallback != null)
		{
			onIncompletePurchasesCompleteCallback(false);
		}
    }
    
	private string GetIAPType(string offerID, string packageID)
	{
		string result = "Coins";
		

		return result;
	}

	/// <summary>
	/// Busy while a product fetch runs here or while the store component reports itself busy;
	/// isPurchasing is not checked.
	/// </summary>
	public bool IsBusy()
	{
		return (isGettingProductData || KFFIAPManager.Instance.IsBusy());
	}

	/// <summary>
	/// Sends the finish-purchase analytics event; only successes carry an item type, and only
	/// failures carry the fail reason.
	/// </summary>
	private void FinishPurchase(LORNETIAAnalyticsManager.FinishPurchaseResult resultType, string sPackageID, string sOfferID, string sProductID, string sTransactionID, string failReason)
	{
		if (resultType == LORNETIAAnalyticsManager.FinishPurchaseResult.Success)
		{
			string storeItemType = GetIAPType(sOfferID, sPackageID);
			WPAnalyticsManager.Instance.TrackFinishPurchase(resultType, sTransactionID, storeItemType, sProductID, null);
		}
		else
		{
			WPAnalyticsManager.Instance.TrackFinishPurchase(resultType, sTransactionID, null, sProductID, failReason);
		}
	}

}

/// <summary>
/// Amazon variant; it only fixes the store ID to a constant string.
/// </summary>
public class WPIAPManagerAndroidAmazon : KFFIAPManagerAndroidAmazon
{
	public override string STORE_ID
	{
		get { return "invalid"; }
	}
}

/// <summary>
/// Google variant; its public key is read from GooglePlayDownloader instead of being defined in
/// this class.
/// </summary>
public class WPIAPManagerAndroidGoogle : KFFIAPManagerAndroidGoogle
{
    public override string GOOGLEPLAY_PUBLIC_KEY
    {
        get
        {
            return GooglePlayDownloader.GOOGLEPLAY_PUBLIC_KEY;
        }
    }
}

public class WPIAPManagerIOS : KFFIAPManagerIOS
{
}
