using MisaFen;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public abstract class KFFIAPManager : LORNETIASingleton<KFFIAPManager>
{
    public enum TransactionResultType
    {
        Canceled,
        Failure,
        Succeeded,
        Retry,
        InvalidReceipt,
        CommsError
    }

    public delegate void ProductListCallback(List<KFFIAPProduct> products, string error);

    public delegate void PurchaseProductCallback(
        TransactionResultType resultType,
        string packageId,
        string offerId,
        string productId,
        string transactionId,
        string analyticsTransactionId,
        bool paymentAnalytics,
        string failReason,
        string orgReceipt);

    public delegate void IncompletePurchaseCompletionCallback(
        bool bWasProcessed,
        string packageId,
        string offerId,
        string productID,
        string transactionId,
        string failReason,
        string orgReceipt);

    public abstract string STORE_ID { get; }
    protected List<PendingPurchase> m_PendingPurchases = new List<PendingPurchase>();

    private PendingPurchase m_LastPurchase;
    private PendingPurchase m_CurrPurchase;
    private PurchaseProductCallback m_PurchaseProductUnverifiedCallback = (a, b, c, d, e, f, g, h, i) => { };
    private PurchaseProductCallback m_PurchaseProductCallback = (a, b, c, d, e, f, g, h, i) => { };
    public ProductListCallback m_GetProductDataCallback;
    private IncompletePurchaseCompletionCallback m_IncompletePurchaseCompletionCallback = (a, b, c, d, e, f, g) => { };

    protected KFFIAPManager()
    {
    }

    // Processing of incomplete payments uses a separate network request.
    // Needs to be separate because if your current IAP is incomplete, it wouldn't be able to start.
    bool m_IPResponseSuccess;
    Dictionary<string, object> m_IPResponseDict;
    bool m_IPHaveResponse;
    object m_IPLock = new object();

    // regular IAP's
    bool m_ResponseSuccess;
    Dictionary<string, object> m_ResponseDict;
    bool m_HaveResponse;
    object m_Lock = new object();

	string getStoreId()
	{
		if (shouldUseTestStore())
        {
			return "test";
        }
		return STORE_ID;
	}
	
	public bool shouldUseTestStore()
	{
		#if UNITY_IOS || UNITY_ANDROID
		return false;
		#else
		return true;
		#endif
	}

    protected virtual void Start()
    {
        if (m_PendingPurchases == null)
        {
            m_PendingPurchases = new List<PendingPurchase>();
        }

        string pendingPurchases = PlayerPrefs.GetString("pendingPurchases", string.Empty);
        if (!string.IsNullOrEmpty(pendingPurchases))
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(PendingPurchase[]));
            StringReader textStream = new StringReader(pendingPurchases);
            PendingPurchase[] deserializedPendingPurchases = (PendingPurchase[])xmlSerializer.Deserialize(textStream);
            m_PendingPurchases.AddRange(deserializedPendingPurchases);
        }
    }

    public PendingPurchase getCurrentPurchase()
    {
        return (m_CurrPurchase == null) ? m_LastPurchase : m_CurrPurchase;
    }

    public bool PurchaseInProgress
    {
        get { return m_CurrPurchase != null; }
    }

    public void SetProductDataCallback(ProductListCallback callback)
    {
        m_GetProductDataCallback = callback;
    }

    public virtual bool GetProductData(string[] productids)
    {
        return false;
    }

    public int IncompletePurchaseCount
    {
        get { return (m_PendingPurchases == null) ? 0 : m_PendingPurchases.Count; }
    }

    public void SetIncompletePurchaseFinishedCallback(IncompletePurchaseCompletionCallback callback)
    {
        m_IncompletePurchaseCompletionCallback = callback;
    }

    /// <summary>
    /// Returns true when the first pending purchase has been submitted for verification.
    /// </summary>
    public bool ProcessIncompletePurchase()
    {
        if (m_CurrPurchase != null)
        {
            return false;
        }

        if (m_PendingPurchases == null || m_PendingPurchases.Count <= 0)
        {
            return false;
        }

        m_LastPurchase = m_CurrPurchase = m_PendingPurchases[0].Clone();

        TFServerOp verifyAndAwardOp = Multiplayer.Multiplayer.VerifyAndAwardPurchase(
            Singleton<SessionManager>.Instance.theSession,
            getStoreId(),
            m_CurrPurchase.m_ProductID,
            m_CurrPurchase.m_PackageID,
            m_CurrPurchase.m_OfferID,
            m_CurrPurchase.m_Receipt,
            m_CurrPurchase.m_Signature,
            false,      // bZeroMetrics
            m_CurrPurchase.m_AnalyticsId,
            m_CurrPurchase.m_CurrencyLocal,
            m_CurrPurchase.m_AmountLocal,
            m_CurrPurchase.m_AmountUsd,
            delegate(bool success, Dictionary<string, object> dict)
            {
                lock (m_IPLock)
                {
                    m_IPResponseSuccess = success;
                    m_IPResponseDict = dict;
                    m_IPHaveResponse = true;
                }
            });

        Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.VERIFY_AND_AWARD_PURCHASE, null, verifyAndAwardOp);
        verifyAndAwardOp.Execute();
        return true;
    }

    protected virtual void IPHandleVerifyAndAwardPurchaseResponse(bool success, Dictionary<string, object> dict)
    {
        if (m_CurrPurchase == null)
        {
            if (m_LastPurchase != null)
            {
                m_CurrPurchase = m_LastPurchase;
            }
            else
            {
                return;
            }
        }

        string offerID = m_CurrPurchase.m_OfferID;
        string packageID = m_CurrPurchase.m_PackageID;
        string transactionID = m_CurrPurchase.m_TransactionID;
        string productID = m_CurrPurchase.m_ProductID;
        string orgReceipt = m_CurrPurchase.m_Receipt;

        object result = "CommsError";
        if (dict == null || !dict.TryGetValue("result", out result))
        {
            result = "CommsError";
        }

        string sResult = result as string;
        bool processed = false;

        switch (sResult)
        {
            case "CommsError":
                // In the case of a comm error we'll just display that so that user is aware and can try again.
                // Keep pending purchases in m_PendingPurchases so they get processed next.
                break;
            case "retry":
                // In the case of a duplicate transaction, it means it has already been accepted and the receipt has been appended to the player pending awards,
                // the payment has probably not been done and it will be sent back to the player after sending another one.
                // Just display an error and wait until next try.
                break;
            case "rejected":
                RemoveAndDestroyCurrentPendingPurchase();
                break;
            case "okay":
                processed = true;
                RemoveAndDestroyCurrentPendingPurchase();
                break;
        }

        m_CurrPurchase = null;

        if (m_IncompletePurchaseCompletionCallback != null)
        {
            m_IncompletePurchaseCompletionCallback.Invoke(processed, packageID, offerID, productID, transactionID, sResult, orgReceipt);
        }
    }

    public void SetPurchaseProductUnverifiedCallback(PurchaseProductCallback cb)
    {
        m_PurchaseProductUnverifiedCallback = cb;
    }

    public void SetPurchaseProductCallback(PurchaseProductCallback cb)
    {
        m_PurchaseProductCallback = cb;
    }

    [System.Serializable]
	public class PendingPurchase
    {
        public string m_ProductID;
        public string m_OfferID;
        public string m_PackageID;
        public string m_Receipt;
        public string m_Signature;
        public string m_TransactionID;
        public string m_CurrencyLocal;
        public string m_AnalyticsId;
        public int m_AmountLocal;
        public int m_AmountUsd;

        public PendingPurchase() { }

        public PendingPurchase(
            string sProductID, 
            string sPackageID, 
            string sOfferID = " ",
            string sPurchaseDataOrReceipt = "", 
            string sSignature = "", 
            string sTransactionID = "",
            string currencyLocal = "",
            int amountLocal = 0,
            int amountUsd = 0,
            string analyticsId = ""
            )
        {
            m_ProductID = sProductID;
            m_PackageID = sPackageID;
            m_OfferID = sOfferID;
            m_Receipt = sPurchaseDataOrReceipt;
            m_Signature = sSignature;
            m_TransactionID = sTransactionID;
            m_CurrencyLocal = (!string.IsNullOrEmpty(currencyLocal)) ? currencyLocal : "USD";
            m_AmountLocal = amountLocal;
            m_AmountUsd = amountUsd;
            m_AnalyticsId = analyticsId;
        }

        public PendingPurchase Clone()
        {
            return (PendingPurchase)this.MemberwiseClone();
        }
    }

    public bool PurchaseProduct(
        string productID,
        string packageID,
        string offerID = "",
        KFFIAPProduct productDetails = null, 
        string analyticsTransactionId = "")
    {
        if (m_CurrPurchase != null)
        {
            return false;
        }

        if (m_PurchaseProductCallback == null)
        {
            return false;
        }

        if (m_PendingPurchases.Count > 0)
        {
            return false;
        }

        string currencyLocal = string.Empty;
        int amountLocal = 0;
        int amountUsd = 0;
        if (productDetails != null)
        {
            currencyLocal = productDetails.currencyCode;
            amountLocal = productDetails.priceInCents;
            amountUsd = productDetails.priceInCentsUsd;
        }
        m_LastPurchase = m_CurrPurchase = new PendingPurchase(productID, packageID, offerID, string.Empty, string.Empty, string.Empty, currencyLocal, amountLocal, amountUsd, analyticsTransactionId);
        if (shouldUseTestStore())
        {
            StartCoroutine(DelayBeforeSimulatingPurchase(packageID));
            return true;
        }

        if (!_PlatformPurchaseProduct(productID, packageID, offerID))
        {
            m_CurrPurchase = null;
            return false;
        }
        return true;
    }

    public bool IsBusy()
    {
        return _PlatformIsBusy();
    }

    protected void OnPurchaseCancelled(string sError)
    {
        PendingPurchase currPurchase = m_CurrPurchase;
        m_CurrPurchase = null;
        if (m_PurchaseProductCallback != null)
        {
            if (currPurchase == null)
            {
                m_PurchaseProductCallback.Invoke(TransactionResultType.Canceled, string.Empty, string.Empty, string.Empty, null, null, true, sError, string.Empty);
            }
            else
            {
                m_PurchaseProductCallback.Invoke(TransactionResultType.Canceled, currPurchase.m_PackageID, currPurchase.m_OfferID, currPurchase.m_ProductID, currPurchase.m_TransactionID, currPurchase.m_AnalyticsId, true, sError, string.Empty);
            }
        }
    }

    protected void OnPurchaseFailed(string sError = "")
    {
        PendingPurchase currPurchase = m_CurrPurchase;
        m_CurrPurchase = null;
        if (m_PurchaseProductCallback != null)
        {
            if (currPurchase == null)
            {
                m_PurchaseProductCallback.Invoke(TransactionResultType.Failure, string.Empty, string.Empty, string.Empty, null, null, true, sError, string.Empty);
            }
            else
            {
                m_PurchaseProductCallback.Invoke(TransactionResultType.Failure, currPurchase.m_PackageID, currPurchase.m_OfferID, currPurchase.m_ProductID, currPurchase.m_TransactionID, currPurchase.m_AnalyticsId, true, sError, currPurchase.m_Receipt);
            }
        }
    }

    protected virtual bool _PlatformPurchaseProduct(string sProductID, string sPackageID, string sOfferID)
    {
        return false;
    }

    protected virtual void _PlatformConsumeProduct(string sProductID)
    {
    }

    protected virtual bool _PlatformIsBusy()
    {
        return false;
    }

    protected void VerifyAndAwardPurchase(string sPurchaseDataOrReceipt, string sTransactionID, string sSignature)
    {
        if (m_CurrPurchase == null)
        {
            if (m_LastPurchase != null)
            {
                m_CurrPurchase = m_LastPurchase;
            }
            else
            {
                return;
            }
        }

        m_CurrPurchase.m_Receipt = sPurchaseDataOrReceipt;
        m_CurrPurchase.m_Signature = sSignature;
        m_CurrPurchase.m_TransactionID = sTransactionID;

        // Save dupe of the PendingPurchase in case we need it later and we nullify m_CurrPurchase.
        m_PendingPurchases.Add(m_CurrPurchase.Clone());
        SavePendingPurchasesToDisk();

        if (m_PurchaseProductUnverifiedCallback != null)
        {
            m_PurchaseProductUnverifiedCallback.Invoke(TransactionResultType.Succeeded, m_CurrPurchase.m_PackageID, m_CurrPurchase.m_OfferID, m_CurrPurchase.m_ProductID, m_CurrPurchase.m_TransactionID, m_CurrPurchase.m_AnalyticsId, true, string.Empty, m_CurrPurchase.m_Receipt);
        }

        // Consume product after backing up in case we crash or the server fails to acknowledge we have it.
		if(!shouldUseTestStore())
		{
			_PlatformConsumeProduct(m_CurrPurchase.m_ProductID);
		}

        TFServerOp verifyAndAwardOp = Multiplayer.Multiplayer.VerifyAndAwardPurchase(
            Singleton<SessionManager>.Instance.theSession,
            getStoreId(),
            m_CurrPurchase.m_ProductID,
            m_CurrPurchase.m_PackageID,
            m_CurrPurchase.m_OfferID,
            sPurchaseDataOrReceipt,
            sSignature,
            true,       // bZeroMetrics
            m_CurrPurchase.m_AnalyticsId,
            m_CurrPurchase.m_CurrencyLocal,
            m_CurrPurchase.m_AmountLocal,
            m_CurrPurchase.m_AmountUsd,
            VerifyAndAwardPurchaseCallback);
        Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.VERIFY_AND_AWARD_PURCHASE, null, verifyAndAwardOp);
        verifyAndAwardOp.Execute();
    }

    private void VerifyAndAwardPurchaseCallback(bool success, Dictionary<string, object> dict)
    {
        lock (m_Lock)
        {
            m_ResponseSuccess = success;
            m_ResponseDict = dict;
            m_HaveResponse = true;
        }
    }

    protected virtual void HandleVerifyAndAwardPurchaseResponse(bool success, Dictionary<string, object> dict)
    {
        if (m_CurrPurchase == null)
        {
            if (m_LastPurchase != null)
            {
                m_CurrPurchase = m_LastPurchase;
            }
            else
            {
                return;
            }
        }

        string offerID = m_CurrPurchase.m_OfferID;
        string packageID = m_CurrPurchase.m_PackageID;
        string productID = m_CurrPurchase.m_ProductID;
        string transactionID = m_CurrPurchase.m_TransactionID;
        string analyticsId = m_CurrPurchase.m_AnalyticsId;
        string orgReceipt = m_CurrPurchase.m_Receipt;
        object result = "CommsError";
        if (dict == null || !dict.TryGetValue("result", out result))
        {
            result = "CommsError";
        }

        string sResult = result as string;

        bool serverHasMetrics = true;
        object obj = null;

        if (dict != null && dict.TryGetValue("server_metrics", out obj))
        {
            serverHasMetrics = System.Convert.ToInt32(obj) <= 0;
        }

        switch (sResult)
        {
            case "CommsError":
                // In the case of a comm error we'll just display that so that user is aware and can try again.
                // Keep pending purchases in m_PendingPurchases so they get processed next.
                m_CurrPurchase = null;
                m_PurchaseProductCallback(TransactionResultType.CommsError, packageID, offerID, productID, transactionID, analyticsId, serverHasMetrics, sResult, orgReceipt);
                break;
            case "retry":
                // In the case of a duplicate transaction, it means it has already been accepted and the receipt has been appended to the player pending awards,
                // the payment has probably not been done and it will be sent back to the player after sending another one.
                // Just display an error and wait until next try.
                m_CurrPurchase = null;
                m_PurchaseProductCallback(TransactionResultType.Retry, packageID, offerID, productID, transactionID, analyticsId, serverHasMetrics, sResult, orgReceipt);
                break;
            case "rejected":
                RemoveAndDestroyCurrentPendingPurchase();
                m_PurchaseProductCallback(TransactionResultType.InvalidReceipt, packageID, offerID, productID, transactionID, analyticsId, serverHasMetrics, sResult, orgReceipt);
                break;
            case "okay":
                RemoveAndDestroyCurrentPendingPurchase();
                m_PurchaseProductCallback(TransactionResultType.Succeeded, packageID, offerID, productID, transactionID, analyticsId, serverHasMetrics, sResult, orgReceipt);
                break;
            default:
                // other results we'll treat as CommsError for now.
                m_CurrPurchase = null;
                m_PurchaseProductCallback(TransactionResultType.CommsError, packageID, offerID, productID, transactionID, analyticsId, serverHasMetrics, sResult, orgReceipt);
                break;
        }
    }

    private void RemoveAndDestroyCurrentPendingPurchase()
    {
        // Find exact match in m_PendingPurchases and remove it.
        for (int i = 0; i < m_PendingPurchases.Count; ++i)
        {
            PendingPurchase pp = m_PendingPurchases[i];
            if (pp.m_Receipt == m_CurrPurchase.m_Receipt)
            {
                m_PendingPurchases.RemoveAt(i);
                break;
            }
        }
        m_CurrPurchase = null;
        SavePendingPurchasesToDisk();
    }
	
	protected void SavePendingPurchasesToDisk()
	{
        StringWriter textWriter = new StringWriter();
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(PendingPurchase[]));
        xmlSerializer.Serialize(textWriter, m_PendingPurchases.ToArray());
        PlayerPrefs.SetString("pendingPurchases", textWriter.ToString());
        PlayerPrefs.Save();
    }

    public virtual void Update()
    {
        lock (m_Lock)
        {
            if (m_HaveResponse)
            {
                m_HaveResponse = false;
                HandleVerifyAndAwardPurchaseResponse(m_ResponseSuccess, m_ResponseDict);
                m_ResponseDict = null;
            }
        }

        lock (m_IPLock)
        {
            if (m_IPHaveResponse)
            {
                m_IPHaveResponse = false;
                IPHandleVerifyAndAwardPurchaseResponse(m_IPResponseSuccess, m_IPResponseDict);
                m_IPResponseDict = null;
            }
        }
    }

    private IEnumerator DelayBeforeSimulatingPurchase(string sPackageID)
    {
        yield return null;

        StoreData currencyData = DataManager<StoreDataManager, StoreData>.Instance.GetData(sPackageID, true);

        if (currencyData != null)
        {
            VerifyAndAwardPurchase("originalJson", "orderId", "signature");
        }
        else
        {
            OnPurchaseFailed("Invalid product ID");
        }
    }
}

public abstract class KFFIAPManagerIOS : KFFIAPManager
{
    public override string STORE_ID
    {
        get { return "ios"; }
    }

    bool busy;

    protected KFFIAPManagerIOS()
    {
    }

    protected override void Start()
    {
        base.Start();
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    public override bool GetProductData(string[] productIDs)
    {
        return true;
    }

    protected override bool _PlatformPurchaseProduct(string sProductID, string sPackageID, string sOfferID)
    {
        if (Application.isEditor)
        {
            return false;
        }
        PlayerPrefs.SetString("currIAPOffer", sOfferID);
        PlayerPrefs.SetString("currIAPProduct", sProductID);
        PlayerPrefs.SetString("currIAPPackage", sPackageID);
        return true;
    }

    protected override bool _PlatformIsBusy()
    {
        return busy;
    }
}

public abstract class KFFIAPManagerAndroid : KFFIAPManager
{
    protected KFFIAPManagerAndroid()
    {
    }
}

public abstract class KFFIAPManagerAndroidAmazon : KFFIAPManagerAndroid
{
    protected KFFIAPManagerAndroidAmazon()
    {
    }
}

public abstract class KFFIAPManagerAndroidGoogle : KFFIAPManagerAndroid
{
    public const int BILLING_RESPONSE_RESULT_OK = 0;
    public const int BILLING_RESPONSE_RESULT_USER_CANCELED = 1;
    public const int BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE = 3;
    public const int BILLING_RESPONSE_RESULT_ITEM_UNAVAILABLE = 4;
    public const int BILLING_RESPONSE_RESULT_DEVELOPER_ERROR = 5;
    public const int BILLING_RESPONSE_RESULT_ERROR = 6;
    public const int BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED = 7;
    public const int BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED = 8;

    public const int IABHELPER_ERROR_BASE = -1000;
    public const int IABHELPER_REMOTE_EXCEPTION = -1001;
    public const int IABHELPER_BAD_RESPONSE = -1002;
    public const int IABHELPER_VERIFICATION_FAILED = -1003;
    public const int IABHELPER_SEND_INTENT_FAILED = -1004;
    public const int IABHELPER_USER_CANCELLED = -1005;
    public const int IABHELPER_UNKNOWN_PURCHASE_RESPONSE = -1006;
    public const int IABHELPER_MISSING_TOKEN = -1007;
    public const int IABHELPER_UNKNOWN_ERROR = -1008;

    public abstract string GOOGLEPLAY_PUBLIC_KEY { get; }

    bool iabEnabled;
    bool initialized;
    bool busy; // need to wait for request to finish...can't issue multiple requests!

    protected KFFIAPManagerAndroidGoogle()
    {
    }

    public override string STORE_ID
    {
        get { return "gp"; }
    }

    void OnEnable()
    {
        Prime31.GoogleIAB.enableLogging(false);

        // Listen to purchase events
        Prime31.GoogleIABManager.billingNotSupportedEvent += BillingNotSupported;
        Prime31.GoogleIABManager.billingSupportedEvent += BillingSupported;
        Prime31.GoogleIABManager.queryInventorySucceededEvent += ProductListReceived;
        Prime31.GoogleIABManager.queryInventoryFailedEvent += ProductListRequestFailed;
        Prime31.GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += PurchaseCompleteAwaitingVerification;
        Prime31.GoogleIABManager.purchaseSucceededEvent += purchaseSuccessful;
        Prime31.GoogleIABManager.purchaseFailedEvent += PurchaseFailed;
        Prime31.GoogleIABManager.consumePurchaseSucceededEvent += ConsumePurchaseSucceeded;
        Prime31.GoogleIABManager.consumePurchaseFailedEvent += ConsumePurchaseFailed;

        // Start the Init Call
        Prime31.GoogleIAB.init(GOOGLEPLAY_PUBLIC_KEY);
    }

    void OnDisable()
    {
        // Remove all event handlers
        Prime31.GoogleIABManager.billingNotSupportedEvent -= BillingNotSupported;
        Prime31.GoogleIABManager.billingSupportedEvent -= BillingSupported;
        Prime31.GoogleIABManager.queryInventorySucceededEvent -= ProductListReceived;
        Prime31.GoogleIABManager.queryInventoryFailedEvent -= ProductListRequestFailed;
        Prime31.GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= PurchaseCompleteAwaitingVerification;
        Prime31.GoogleIABManager.purchaseSucceededEvent -= purchaseSuccessful;
        Prime31.GoogleIABManager.purchaseFailedEvent -= PurchaseFailed;
        Prime31.GoogleIABManager.consumePurchaseSucceededEvent -= ConsumePurchaseSucceeded;
        Prime31.GoogleIABManager.consumePurchaseFailedEvent -= ConsumePurchaseFailed;
    }

    public override bool GetProductData(string[] productids)
    {
        if (initialized && !iabEnabled)
        {
            // Start the Init Call
            initialized = false;
            Prime31.GoogleIAB.init(GOOGLEPLAY_PUBLIC_KEY);
        }
        StartCoroutine(GetProductDataCoroutine(productids));
        return true;
    }

    IEnumerator GetProductDataCoroutine(string[] productids)
    {
        while (!initialized)
        {
            yield return null;
        }

        while (busy)
            yield return null;

        if (!_GetProductData(productids))
        {
            if (m_GetProductDataCallback != null)
            {
                m_GetProductDataCallback(null, "In app purchases are not enabled on this device");
            }
        }
    }

    bool _GetProductData(string[] productids)
    {
        if (iabEnabled)
        {
            busy = true;
            Prime31.GoogleIAB.queryInventory(productids);
            return true;
        }
        return false;
    }

    protected override bool _PlatformPurchaseProduct(string sProductID, string sPackageID, string sOfferID)
    {
        if (iabEnabled)
        {
            Dictionary<string, string> payloadData = new Dictionary<string, string>()
                                {
                                    { "packageID", sPackageID},
                                    { "offerID", sOfferID},
                                };
            string payloadDataJson = MiniJSON.Json.Serialize(payloadData);
            Prime31.GoogleIAB.purchaseProduct(sProductID, payloadDataJson);
            return true;
        }
        return false;
    }

    protected override void _PlatformConsumeProduct(string sProductID)
    {
        StartCoroutine(ConsumeProductCoroutine(sProductID));
    }
    IEnumerator ConsumeProductCoroutine(string sProductID)
    {
        while (busy)
            yield return null;
        busy = true;
        Prime31.GoogleIAB.consumeProduct(sProductID);
    }

    protected override bool _PlatformIsBusy()
    {
        return busy;
    }

    void BillingSupported()
    {
        iabEnabled = true;
        initialized = true;
        // Disable native signature verification because doesn't support sandbox environment
        Prime31.GoogleIAB.setAutoVerifySignatures(false);
    }

    void BillingNotSupported(string error)
    {
        iabEnabled = false;
        initialized = true;
    }

    void ProductListReceived(List<Prime31.GooglePurchase> purchases, List<Prime31.GoogleSkuInfo> productList)
    {
        foreach (var p in purchases)
        {
            if (p.purchaseState == Prime31.GooglePurchase.GooglePurchaseState.Purchased)
            {
                bool isDuplicate = true;
                foreach (var v in m_PendingPurchases)
                {
                    if (v.m_Signature == p.signature)
                    {
                        isDuplicate = false;
                        break;
                    }
                }

                if (isDuplicate == true)
                {
                    Dictionary<string, object> payloadData = (Dictionary<string, object>)MiniJSON.Json.Deserialize(p.developerPayload);
                    string offerID = payloadData["offerID"].ToString();
                    string packageID = payloadData["packageID"].ToString();

                    PendingPurchase pv = new PendingPurchase(p.productId, packageID, offerID, p.originalJson, p.signature);
                    m_PendingPurchases.Add(pv);
                    SavePendingPurchasesToDisk();
                }
            }

            StartCoroutine(ConsumeProductCoroutine(p.productId));
        }

        if (m_GetProductDataCallback != null)
        {
            List<KFFIAPProduct> products = new List<KFFIAPProduct>();
            for (int i = 0; i < productList.Count; ++i)
            {
                var sd = DataManager<StoreDataManager, StoreData>.Instance.GetDataByProductID(productList[i].productId, false);
                products.Add(new KFFIAPProduct(productList[i], (sd != null) ? sd.PriceInUSD : 0));
            }
            m_GetProductDataCallback(products, null);
        }
        busy = false;
    }

    void ProductListRequestFailed(string error)
    {
        if (m_GetProductDataCallback != null)
        {
            m_GetProductDataCallback(null, error);
        }
        busy = false;
    }

    void PurchaseCompleteAwaitingVerification(string purchaseData, string signature)
    {
    }

    void purchaseSuccessful(Prime31.GooglePurchase gp)
    {
        VerifyAndAwardPurchase(gp.originalJson, gp.orderId, gp.signature);
    }

    void ConsumePurchaseSucceeded(Prime31.GooglePurchase gp)
    {
        busy = false;
    }

    void ConsumePurchaseFailed(string error)
    {
        busy = false;
    }

    void PurchaseFailed(string error, int response)
    {
        switch (response)
        {
            case IABHELPER_USER_CANCELLED:
            case IABHELPER_BAD_RESPONSE:
                OnPurchaseCancelled(error);
                break;
            case BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED:
                OnPurchaseFailed(error);
                break;
            default:
                OnPurchaseFailed(error);
                break;
        }
    }
}

public static class KFFIAPPriceFormatter
{
    private const string PRICE_FORMAT_LANG_ID = "!!STORE_PRICE_FORMAT";
    private const string MACRO_PRICE_DIGITS = "<price>";
    private const string MACRO_CURRENCY_SYMBOL = "<symbol>";

    public static string changePriceFormat(string oldFormattedPrice)
    {
        if (Language.CurrentLanguage() == LanguageCode.EN)
        {
            return oldFormattedPrice;
        }
        else
        {
            string format = Language.Get(PRICE_FORMAT_LANG_ID);
            return changePriceFormat(oldFormattedPrice, format);
        }
    }


    private static string changePriceFormat(string oldFormattedPrice, string newFormat)
    {
        if (!string.IsNullOrEmpty(oldFormattedPrice) && isPriceFormatValid(newFormat))
        {
            System.Text.RegularExpressions.Regex priceRegex = new System.Text.RegularExpressions.Regex(@"([^0-9.,]*)([0-9.,]+)([^0-9.,]*)");
            System.Text.RegularExpressions.Match match = priceRegex.Match(oldFormattedPrice.Trim());
            if (match.Success)
            {
                string prefix = match.Groups[1].Value.Trim();
                string priceNumber = match.Groups[2].Value;
                string suffix = match.Groups[3].Value.Trim();

                // symbol
                if (string.IsNullOrEmpty(prefix) != string.IsNullOrEmpty(suffix))
                {
                    string symbol = string.IsNullOrEmpty(prefix) ? suffix : prefix;
                    string newFormattedPrice = newFormat.Replace(MACRO_CURRENCY_SYMBOL, symbol).Replace(MACRO_PRICE_DIGITS, priceNumber);

                    return newFormattedPrice;
                }
            }
        }
        return oldFormattedPrice;
    }

    private static bool isPriceFormatValid(string format)
    {
        return !string.IsNullOrEmpty(format) && format.Contains(MACRO_CURRENCY_SYMBOL) && format.Contains(MACRO_PRICE_DIGITS);
    }
}
