/*
 * Runs the store screen: once pushed it waits for menu and input locks to clear, picks a start
 * tab, subscribes to purchase and ad-reward events, and builds that tab's tiles once the show
 * tween reports the screen shown. Changing tabs goes SelectTab, then SetupTab (optionally through
 * the content-out tween), then FinishSetupTabCoroutine, which activates the tab's scroller and
 * refills its tiles. Grab bags and offers fill the Offers tab, cash packages the Cash tab, and
 * conversion items the Gold tab. Product prices arrive later in GetProductDataCallback, which
 * reads the getting* flags set by whichever request started it. Purchase failures, rewarded
 * currency and ad rewards rebuild the current tab. The tab enum value minus one indexes tiles,
 * contentRoots, scrollRects and ScrollerParentObjects.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using MisaFen;


public class StoreMain : UIScreen
{
	/// <summary>
	/// Queued by both Show overloads' push path and compared with the top screen's short name in
	/// IsStoreMenuActive.
	/// </summary>
	public const string PREFAB_NAME = "frontEnd_store";
	/// <summary>
	/// Key under which the static Show places the requested TabType in the ScreenInfo; PushRoutine
	/// reads it back with the same key.
	/// </summary>
	public const string infoTabType = "tab";
	/// <summary>
	/// Also used as the ScreenInfo key when OnProcessGrabBagTile pushes the grab bag screen with a
	/// GrabBagInfo.
	/// </summary>
	public const string GrabBagSpriteCache = "grabbag";
	public const string OfferSpriteCache = "offer";

	/// <summary>
	/// The numeric value minus one is the tab index, so Offers is 0, Cash 1 and Gold 2, and None
	/// gives -1, which GetItemListRoot and GetScrollRect reject by their range checks.
	/// </summary>
	public enum TabType { None = 0, Offers = 1, Cash = 2, Gold = 3, }

	/// <summary>
	/// Pairs an offer with its schedule and, once product data has arrived, the matching store
	/// product; SetProductForOffer writes the product and GetProductForOffer reads it.
	/// </summary>
	private class ActiveOfferInfo
	{
		public ActiveOfferInfo(OffersData data, DateTime? startdate, DateTime? enddate)
		{
			offersData = data;
			startDate = startdate;
			endDate = enddate;
		}

		public OffersData offersData  { get; private set; }
		public DateTime? startDate { get; private set; }
		public DateTime? endDate { get; private set; }
		public KFFIAPProduct product { get; set; }
	}


	#region Inspector


	[Header("Store")]
	public UITweenController ShowScreenTween;
	public UITweenController HideScreenTween;
	public UITweenController AnimateContentInTween;
	public UITweenController AnimateContentOutTween;
	public UnityEngine.UI.LayoutGroup VideoOffersContainer;
	/// <summary>
	/// One entry per tab in tab-index order; FinishSetupTabCoroutine activates only the current
	/// tab's object and looks up "Scroller/Content" and a ScrollRect under it.
	/// </summary>
	public GameObject[] ScrollerParentObjects;
	public GameObject StoreRootObject;
	/// <summary>
	/// Set active only while in the battle scene, each time Show runs.
	/// </summary>
	public GameObject[] BattleSceneHeaderObjects;
	public GameObject OffersTilePrefab;
	public GameObject CashTilePrefab;
	public GameObject GoldTilePrefab;
	public GameObject CompleteOffersPrefab;
	public GameObject VideoOffersPrefab;
	public GameObject GrabBagPrefab;
	public UITabManager tabManager;
	/// <summary>
	/// When true, the Offers tab builds grab bag tiles from the bags GrabBagManager already holds
	/// instead of requesting them; it is also forwarded as "isTest" to the grab bag screen and
	/// reset when the screen pops.
	/// </summary>
	[NonSerialized]
	public bool grabBagTest;
	/// <summary>
	/// Set by SelectTab to the requested tab and set back to None by SetLoadingTabTypeToNone when
	/// setup finishes.
	/// </summary>
	public TabType loadingTabType = TabType.None;
	#endregion

	public TabType currentTabType { get; private set; }

	/// <summary>
	/// Offer IDs handled before the segmentation list in AddOffersTiles; while it is non-empty, an
	/// empty offer list does not switch to the Cash tab.
	/// </summary>
	private List<string> availableOffersOverride = new List<string>();
	/// <summary>
	/// Filled by CheckHCOffers with the package IDs that an active hard-currency offer replaces;
	/// the cash list skips these so the offer and the package it replaces are not both shown.
	/// </summary>
	private List<string> ReplaceHCPackagesIds = new List<string>();
	/// <summary>
	/// Offers that get a tile on the Offers tab: non-hard-currency offers plus featured
	/// hard-currency offers.
	/// </summary>
	List<ActiveOfferInfo> activeOffers = new List<ActiveOfferInfo>();
	/// <summary>
	/// Every accepted hard-currency offer; CheckHCOffers prunes it against returned products and
	/// AddHCOffers adds its tiles to the top of the cash list.
	/// </summary>
	List<ActiveOfferInfo> activeHCOffers = new List<ActiveOfferInfo>();

	// new offertracking -------
	WPAnalyticsManager.ProposalContext analyticsProposalContext = new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.store, "store");
	// new offertracking (end) -------

	private bool initialized = false;
	/// <summary>
	/// Forces FinishSetupTabCoroutine to rebuild a tab that already has tiles and gates
	/// RefreshGrabBagTiles, which consumes it; losing focus clears it and RepopulateOnFocus sets
	/// it.
	/// </summary>
	private bool rePopulateOffers = true;
	/// <summary>
	/// One list per tab, allocated in Setup from tabManager.tabCount, so every tab index used must
	/// be below that count.
	/// </summary>
	private List<StoreTile>[] tiles;
	private bool destroyWhenHidden = false;
	private Action doneCallback = null;
	/// <summary>
	/// Tab whose content was last finished while the screen was shown; comparing it with
	/// currentTabType decides whether the content-out and content-in tweens play.
	/// </summary>
	private TabType setupTabType = TabType.None;
	/// <summary>
	/// Both arrays are sized in Start and filled lazily per tab in FinishSetupTabCoroutine.
	/// </summary>
	private Transform[] contentRoots;
	private ScrollRect[] scrollRects;
	/// <summary>
	/// Set by the show tween callback, or forced by DelayedSelectTab's timeout; InitScreenCoroutine
	/// waits on it and IsShown and ShowNoProductMessage check it.
	/// </summary>
	private bool screenShown;
	private bool screenHidden;
	/// <summary>
	/// While true, SelectTab ignores requests; cleared in ReallyReallyFinishSetupTab or
	/// ClearStates.
	/// </summary>
	private bool settingUpTab = false;
	/// <summary>
	/// Describe the outstanding product data request so GetProductDataCallback knows whether it
	/// asked for it, whether it was for offers, and whether cash tiles were the featured fallback.
	/// </summary>
	private bool gettingProductData = false;
	private bool gettingGrabBagData = false;
	private bool gettingProductDataForOffer = false;
	private bool gettingCashTilesForOffer = false;
	private StoreOfferTile storeOfferTile;
	/// <summary>
	/// Remembers the caller's scroll choice across the asynchronous product data request.
	/// </summary>
	private bool resetListToTopAfterGettingProductData = false;
	private List<StoreOfferTile> mGrabBagTiles = new List<StoreOfferTile>();
	/// <summary>
	/// Tiles queued for removal; DoRemoveOfferTiles drains it from the end, one tile per frame.
	/// </summary>
	private List<StoreOfferTile> mGrabBagRemoves = new List<StoreOfferTile>();
	/// <summary>
	/// Non-null while DoRemoveOfferTiles runs, so RefreshGrabBagTiles starts at most one removal
	/// coroutine.
	/// </summary>
	private Coroutine mGrabBagRemoveRout = null;
	/// <summary>
	/// Mirrors whether this screen currently holds an InputLock, so SetInputLocked only calls Lock
	/// or Unlock on a change.
	/// </summary>
	private bool mInputLocked = false;
	/// <summary>
	/// Set by SelectTab so that a following Show does not start DelayedSelectTab over the tab just
	/// chosen; Show and FinishSetupTabCoroutine clear it.
	/// </summary>
	private bool mDoNotOverwriteTabInPush = false;

	public TabType pendingLoadTab = TabType.None;

	/// <summary>
	/// Queues the store screen with the requested tab; PushRoutine reads it from the info once the
	/// push runs.
	/// </summary>
	static public void Show(TabType _tabType)
	{
		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
		info.Add(infoTabType, _tabType);
		UIManager.Instance.QueuePush(PREFAB_NAME, info);
	}

	protected override void Awake()
	{
		base.Awake();
	}

	protected void OnDestroy()
	{
	}

	/// <summary>
	/// Allocates an empty tile list per tab; tiles must exist before any tab setup indexes it.
	/// </summary>
	public override void Setup()
	{
		int tabCount = tabManager.tabCount;
		tiles = new List<StoreTile>[tabCount];
		for (int i = 0; i < tabCount; ++i)
			tiles[i] = new List<StoreTile>();
	}

	/// <summary>
	/// Waits until neither the bottom menu nor the input lock is held, defaults to the Offers tab
	/// unless the info names another, then shows the screen without a done callback.
	/// </summary>
	public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
	{
		while (BottomMenuController.Instance.MenuLocked || InputLock.IsLocked(false))
		{
			yield return null;
		}

		pendingLoadTab = TabType.Offers; // default
		if (info != null && info.KeyExists(infoTabType))
		{
			pendingLoadTab = info.Get<TabType>(infoTabType);
		}

		Show(false, null);
	}

	public override void PostPush()
	{
		base.PostPush();
	}

	/// <summary>
	/// Destroys the grab bag tiles and resets every setup flag, including the input lock this
	/// screen holds, before the base pop runs, since StopAllCoroutines inside ClearStates cancels
	/// the coroutines that would otherwise reset them.
	/// </summary>
	public override IEnumerator PopRoutine()
	{
		ClearGrabBags();
		ClearStates();
		grabBagTest = false;
		yield return base.PopRoutine();
	}

	/// <summary>
	/// Sets the state to repopulate offers or not, defaults to true when focus is gained.
	/// </summary>
	static public void RepopulateOnFocus(bool _tf)
	{
		StoreMain inst = UIManager.Instance.TryGetScreen<StoreMain>();
		if (inst != null)
		{
			inst.rePopulateOffers = _tf;
		}
	}

	/// <summary>
	/// With the flag cleared, focus coming back does not rebuild tiles unless
	/// RepopulateOnFocus(true) is called first, as onOfferPurchaseComplete does.
	/// </summary>
	public override void OnLostFocus()
	{
		rePopulateOffers = false; // If we pop lose focus then store is loose calling refresh, default to focus again
		base.OnLostFocus();
	}

	/// <summary>
	/// Playing the content-out tween and ending it at once puts the content in the tween's end
	/// state before any tab is shown.
	/// </summary>
	private void Start()
	{
		contentRoots = new Transform[ScrollerParentObjects.Length];
		scrollRects = new ScrollRect[ScrollerParentObjects.Length];

		if (AnimateContentOutTween != null)
		{
			AnimateContentOutTween.Play();
			AnimateContentOutTween.End();
		}
	}

	/// <summary>
	/// True only when the store is the top screen, not merely somewhere in the stack.
	/// </summary>
	static public bool IsStoreMenuActive()
	{
        UIScreen screen = UIManager.Instance.TopScreen();
		if (screen != null && screen.m_PrefabShortName == PREFAB_NAME)
			return true;
		return false;
	}

	static public StoreMain GetStoreScreen()
	{
		return UIManager.Instance.TryGetScreen<StoreMain>();
	}

	/// <summary>
	/// Forwards to OnClickTab when a store screen exists; otherwise nothing happens.
	/// </summary>
	static public void OpenTab(string _str_type)
	{
		StoreMain storeMenu = UIManager.Instance.TryGetScreen<StoreMain>();
		if (storeMenu != null)
			storeMenu.OnClickTab(_str_type);
	}

	/// <summary>
	/// Ignored in the battle scene. Parsing is case-insensitive, so "cash" selects Cash, and any
	/// name that fails to parse becomes None.
	/// </summary>
	public void OnClickTab(string _str_type)
	{
		if(SceneFlowManager.Instance.InBattleScene())
			return;

        TabType type = StoreMain.TabType.None;
        try
        {
            type = (StoreMain.TabType)Enum.Parse(typeof(StoreMain.TabType), _str_type, true);
        }
        catch (Exception)
        {
            type = StoreMain.TabType.None;
        }
        SelectTab(type);
	}

	private void ShowScreenCallback()
	{
		screenShown = true;
	}

	/// <summary>
	/// doInit must be read before InitScreen, because the started coroutine sets initialized to
	/// false synchronously before its first yield.
	/// </summary>
	public void Show(bool destroywhenhidden, Action donecallback = null)
	{
		destroyWhenHidden = destroywhenhidden;
		doneCallback = donecallback;
		screenShown = false;
		screenHidden = false;

		bool doInit = !initialized;

		// Setup;
		InitScreen();

		// Continue on animate/callback;
		if(ShowScreenTween != null)
			ShowScreenTween.PlayWithCallback(ShowScreenCallback);

		bool inBattleScene = SceneFlowManager.Instance.InBattleScene();
		for (int i = 0; i < BattleSceneHeaderObjects.Length; ++i)
		{
			if (BattleSceneHeaderObjects[i] != null)
				BattleSceneHeaderObjects[i].SetActive(inBattleScene);
		}

		// A pending tab is applied through DelayedSelectTab only when SelectTab has not just
		// chosen a tab; both branches start the same coroutine.
		if(pendingLoadTab != TabType.None && !mDoNotOverwriteTabInPush)
		{
			if(currentTabType == TabType.None || doInit)
			{
				if(pendingLoadTab == TabType.None)
					pendingLoadTab = inBattleScene ? TabType.Cash : TabType.Offers;
				StartCoroutine(DelayedSelectTab(pendingLoadTab));
			}
			else if(pendingLoadTab != TabType.None)
			{
				StartCoroutine(DelayedSelectTab(pendingLoadTab));
			}
		}
		// Cleared so that the next Show applies a pending tab again.
		mDoNotOverwriteTabInPush = false;
	}

	/// <summary>
	/// Clears pendingLoadTab first so later Shows do not queue a second selection, and holds the
	/// input lock until initialization finishes. While inDelayedSelectTab is set,
	/// InitScreenCoroutine skips its own setup because SelectTab here sets the tab up.
	/// </summary>
	private IEnumerator DelayedSelectTab(TabType tabType)
	{
		pendingLoadTab = TabType.None;
		inDelayedSelectTab = true;
		SetInputLocked(true);
		yield return null;
		// At 60 frames per second the timer runs out after about 60 frames, after which
		// screenShown is forced so InitScreenCoroutine can get past its wait.
		float timeout_timer = 1.0f;			// 1 seconds - its likely that the screen shown and idle messages will NEVER be sent when going back from the battle scene
		while(!initialized)
		{
			yield return null;
			timeout_timer -= Time.deltaTime;
			if (timeout_timer <= 0)
				screenShown = true;
		}
		SetInputLocked(false);
		SelectTab(tabType, true);
		SetLoadingTabTypeToNone();
		inDelayedSelectTab = false;
	}

	/// <summary>
	/// The Unity bool test skips tiles already destroyed; both lists are emptied afterwards.
	/// </summary>
	public void ClearGrabBags()
	{
		foreach(StoreOfferTile tile in mGrabBagTiles)
		{
			if (tile)
			{
				Destroy(tile.gameObject);
			}
		}
		foreach(StoreOfferTile tile in mGrabBagRemoves)
		{
			if (tile)
			{
				Destroy(tile.gameObject);
			}
		}
		mGrabBagTiles.Clear();
		mGrabBagRemoves.Clear();
	}

	/// <summary>
	/// StopAllCoroutines cancels setup, scrolling and delayed-select coroutines, so the flags they
	/// would have reset are reset here, and the input lock is released.
	/// </summary>
	public void ClearStates()
	{
		StopAllCoroutines();
		currentTabType = TabType.None;
		screenShown = false;
		screenHidden = false;
		settingUpTab = false;
		gettingProductData = false;
		gettingGrabBagData = false;
		gettingCashTilesForOffer = false;
		gettingProductDataForOffer = false;
		showingNoProductMessage = false;
		inDelayedSelectTab = false;
		scrollingToTop = false;
		pendingLoadTab = TabType.None;
		SetInputLocked(false);
	}

	/// <summary>
	/// Unsubscribes while disabled so purchase and ad events do not reach a hidden store.
	/// </summary>
	private void OnDisable() {
		RemovePurchaseListeners();
	}

	private void InitScreen()
	{
		StartCoroutine(InitScreenCoroutine());
	}

	/// <summary>
	/// Unsubscribes before subscribing so repeated Show calls leave exactly one subscription per
	/// event, then waits until the screen is shown. If another run finished first, this one stops;
	/// otherwise it builds the current tab unless DelayedSelectTab will do so.
	/// </summary>
	private IEnumerator InitScreenCoroutine()
	{
		initialized = false;

		RemovePurchaseListeners ();
		WPIAPManager.Init();
		WPIAPManager.Instance.onReceivedProductData += GetProductDataCallback;
		WPIAPManager.Instance.onCurrencyRewarded += CurrencyRewardedCallback;
		WPIAPManager.Instance.onIncompletePurchasesCompleteCallback += IncompletePurchasesCompleteCallback;
		WPIAPManager.Instance.onPurchaseRequestComplete += OnPurchaseRequestComplete;
		WPAdsManager.Instance.OnRewardsEarned += OnRewardsEarned;

		while (!screenShown)
		{
			yield return null;
		}

		// If two Shows start two runs, both wait on screenShown; the first sets initialized and
		// the second leaves here without setting up the tab again.
		if (initialized)
			yield break;

		if (!inDelayedSelectTab)
		{
			SetupUIElements();
		}
		initialized = true;
		yield return null;
	}

	/// <summary>
	/// Passing false to GetInstance and checking the result lets this run when a manager instance
	/// is not returned, such as during teardown, without touching a missing instance.
	/// </summary>
	private void RemovePurchaseListeners() {
		WPIAPManager inst = WPIAPManager.GetInstance(false);
		if (inst) {
			inst.onReceivedProductData -= GetProductDataCallback;
			inst.onCurrencyRewarded -= CurrencyRewardedCallback;
			inst.onIncompletePurchasesCompleteCallback -= IncompletePurchasesCompleteCallback;
			inst.onPurchaseRequestComplete -= OnPurchaseRequestComplete;
		}

		WPAdsManager a_inst = WPAdsManager.GetInstance(false);
		if (a_inst) {
			a_inst.OnRewardsEarned -= OnRewardsEarned;
		}
	}

	/// <summary>
	/// Adds a cash tile under the current tab's content root at sibling position listIndex, records
	/// it in that tab's tiles, and sends a load proposal event when the package has store data;
	/// with no prefab or root nothing is added.
	/// </summary>
	private void AddStoreListItem(int itemIndex, string packageID, string packageImage, string productID, string title, string formattedPrice, string formattedReplacedPrice, int currencyCount, bool popularChoice, bool sale, bool discount, int saleCount, DateTime saleEndDate, KFFIAPProduct itemData, int usd_price, int replaced_price, int listIndex)
	{
		Transform root = GetItemListRoot();
		if (CashTilePrefab != null && root != null)
		{
			GameObject go = root.InstantiateAsChild(CashTilePrefab);
			if (go != null)
			{
				go.transform.SetSiblingIndex(listIndex);
				StoreCashTile tile = go.GetComponent(typeof(StoreCashTile)) as StoreCashTile;
				if (tile != null)
				{
					tile.Setup(OnProcessCashTile, itemIndex, packageID, packageImage, productID, title, formattedPrice, formattedReplacedPrice, currencyCount, popularChoice, sale, discount, saleCount, saleEndDate, itemData, usd_price, replaced_price);
					tiles[GetCurrentTabIndex()].Add(tile);

					// new offertracking -------
					string cash_offer_id = packageID; // Store Cash package ID
					if ( !string.IsNullOrEmpty(cash_offer_id) && DataManager<StoreDataManager,StoreData>.Instance.ContainsKey(cash_offer_id))
					{
						int w_item_index = itemIndex;
						StoreData cashData = DataManager<StoreDataManager,StoreData>.Instance.GetData(cash_offer_id);
						if(cashData != null)
						{
							WPAnalyticsManager.Instance.TrackProposal_Cash(cashData, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.load, w_item_index, cashData.UpsellText, cashData.Description);
						}
					}
					// new offertracking (end) -------
				}
			}
		}
	}

	/// <summary>
	/// Walks backwards so RemoveAt does not skip the next entry. Keeps only hard-currency offers
	/// whose package has store data and a returned product, attaches the product, and records the
	/// packages they replace so the cash list hides them.
	/// </summary>
	private void CheckHCOffers(List<KFFIAPProduct> productList)
	{
		ReplaceHCPackagesIds.Clear();
		for (int i = activeHCOffers.Count - 1; i > -1; i--)
		{
			bool productFound = false;
			if(activeHCOffers[i] != null && activeHCOffers[i].offersData != null && activeHCOffers[i].offersData.HardCurrencyPackageID != null)
			{
				OffersData offer = activeHCOffers[i].offersData;
				StoreData storeData = DataManager<StoreDataManager, StoreData>.Instance.GetData(offer.HardCurrencyPackageID);
				if (storeData != null)
				{
					KFFIAPProduct product = productList.Find((p) => {return p.productId == storeData.ProductID; } );
					if (product != null)
					{
						if (!String.IsNullOrEmpty(storeData.ReplacePackageID))
						{
							ReplaceHCPackagesIds.Add(storeData.ReplacePackageID);
						}
						SetProductForOffer(offer, product);
						productFound = true;
					}
				}
			}

			if (!productFound)
			{
				activeHCOffers.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Sorts by OffersData's own comparison and adds each offer tile at sibling index i, so these
	/// tiles lead the current tab's list in sorted order. storeData and product are used without
	/// null checks, so CheckHCOffers must have pruned the list first.
	/// </summary>
	private void AddHCOffers(List<KFFIAPProduct> productList)
	{
		List<OffersData> actives = activeHCOffers.ConvertAll<OffersData>(o => o.offersData);
		actives.Sort();
		for (int i = 0; i < actives.Count; ++i)
		{
			OffersData offer = actives[i];
			StoreData storeData = DataManager<StoreDataManager, StoreData>.Instance.GetData(offer.HardCurrencyPackageID);
			KFFIAPProduct product = productList.Find((p) => {return p.productId == storeData.ProductID; } );
			offer.UpdateSchedule();

			AddOffersTile(offer, offer.StartDate, offer.EndDate, product.priceFormatted, i);
		}
	}

	/// <summary>
	/// Ignores callbacks for requests this screen did not start; otherwise the flags set by
	/// AddOffersTiles or AddCashTiles choose between the offer path and the cash path.
	/// </summary>
	private void GetProductDataCallback(List<KFFIAPProduct> productList, string error)
	{
		if (!gettingProductData)
			return;

		gettingProductData = false;

		List<string> allFeaturedOffers = new List<string>();
		if (gettingProductDataForOffer)
		{
			// The reply is dropped if the player left the Offers tab while the request was
			// pending.
			if (currentTabType != TabType.Offers)
				return;

			// Despite the name, anyMatches stays true only while no offer tile has been added.
			bool anyMatches = true;
			for (int i = 0; productList != null && i < activeOffers.Count; ++i)
			{
				if(activeOffers[i] != null && activeOffers[i].offersData != null && activeOffers[i].offersData.HardCurrencyPackageID != null)
				{
					OffersData offer = activeOffers[i].offersData;
					StoreData storeData = DataManager<StoreDataManager, StoreData>.Instance.GetData(offer.HardCurrencyPackageID);
					if (storeData != null)
					{
						KFFIAPProduct product = productList.Find((p) => {return p.productId == storeData.ProductID; } );
						if (product != null)
						{
							offer.UpdateSchedule();
							SetProductForOffer(offer, product);
							AddOffersTile(offer, offer.StartDate, offer.EndDate, product.priceFormatted, i);
							allFeaturedOffers.Add(offer.ID);
							anyMatches = false;
						}
					}
				}
			}

			// With no grab bag tiles and no offer tiles, the Offers tab falls back to the featured
			// cash packages; gettingProductData is already cleared, so AddCashTiles can start that
			// second request.
			if (mGrabBagTiles.Count == 0)
			{
				if (anyMatches)
					AddCashTiles(true, true);
			}
		}
		else
		{
			// itemIndex counts the cash tiles added; if it is still zero afterwards, the
			// no-products message is shown.
			int itemIndex = 0;
			if (productList != null)
			{
				CheckHCOffers(productList);

				StoreDataManager storeDataManager = DataManager<StoreDataManager, StoreData>.Instance;
				List<StoreData> availableStoreItems = storeDataManager.GetActiveDataForCurrencyStore(TFUtils.ServerTimeUtc);

				// match products with store items and product list
				for (int i = 0; i < availableStoreItems.Count; ++i)
				{
					StoreData data = availableStoreItems[i];
					// Skips items hidden from the currency store and packages replaced by an
					// active hard-currency offer.
					if (data == null || !data.ShowInCurrencyStore || ReplaceHCPackagesIds.Contains(data.ID))
						continue;

					KFFIAPProduct product = productList.Find((p) => {return p.productId == data.ProductID; } );
					if (product == null)
						continue;

					// variables
					bool popularChoice = false;
					int currencyCount = data.CurrencyCountTo;
					int currencyCountRemove = 0;
					int usd_price = data.PriceInUSD;
					int usd_price_remove = 0;
					string formattedReplacedPrice = null;
					DateTime saleEndDate = data.EndDate;

					// check if the store tile replaces another one
					if (!string.IsNullOrEmpty(data.ReplacePackageID) && storeDataManager.ContainsKey(data.ReplacePackageID))
					{
						StoreData replacedStoreData = storeDataManager.GetData(data.ReplacePackageID);
						if(replacedStoreData != null)
						{
							currencyCountRemove = currencyCount;
							currencyCount = replacedStoreData.CurrencyCountTo;

							usd_price_remove = replacedStoreData.PriceInUSD;

							KFFIAPProduct replacedProduct = productList.Find((p) => {return p.productId == replacedStoreData.ProductID; } );
							if(replacedProduct != null)
								formattedReplacedPrice = replacedProduct.priceFormatted;
						}
					}

					// itemIndex is the tile's running item number; i, the position in
					// availableStoreItems, becomes its sibling index.
					AddStoreListItem(itemIndex++, data.ID, data.PackageImage, product.productId, product.title, product.priceFormatted, formattedReplacedPrice, currencyCount, popularChoice, currencyCountRemove > currencyCount, usd_price_remove > 0 && usd_price_remove > usd_price, currencyCountRemove, saleEndDate, product, usd_price, usd_price_remove, i);
				}

				// add hardcurrency offers
				AddHCOffers(productList);
			}

			// In the featured fallback the Offers tab has already finished its setup, so the video
			// and offer-wall tiles, the no-products check and the scroll step run only for the
			// full cash list.
			if (!gettingCashTilesForOffer)
			{
				AddVideoListItem();
				AddOfferListItem();

				if (itemIndex == 0)
				{
					ShowNoProductMessage();
				}

				ScrollRect scrollRect = GetScrollRect();
				// ScrollToTopCoroutine returns at once if an earlier run from
				// FinishSetupTabCoroutine is still waiting for this data.
				ReallyFinishSetupTab(scrollRect, resetListToTopAfterGettingProductData);
				resetListToTopAfterGettingProductData = false;
			}
		}
	}

	/// <summary>
	/// Only a failed transaction rebuilds here; other results arrive through
	/// CurrencyRewardedCallback.
	/// </summary>
	private void OnPurchaseRequestComplete(KFFIAPManager.TransactionResultType result)
	{
		if(result == KFFIAPManager.TransactionResultType.Failure)
		{
			SetupUIElements(false); // If the purchase was cancelled we want to maintain position within the store
		}
	}

	/// <summary>
	/// Rebuilds the current tab without scrolling; FinishSetupTabCoroutine only refills a tab that
	/// is empty or when rePopulateOffers is set.
	/// </summary>
	public void CurrencyRewardedCallback(bool isCurrentPurchase)
	{
		// Refresh the list to see if we can get any cash list shows
		SetupUIElements(false);

		// this check is necessary because we don't want to hide the scene after completing an incomplete purchase
		if( isCurrentPurchase )	
		{
			HideIfNotInStoreMenu();
		}
	}

	/// <summary>
	/// When pending purchases could not be completed, the store screen is closed.
	/// </summary>
	private void IncompletePurchasesCompleteCallback(bool didCompleteSuccessfully)
	{
		if (!didCompleteSuccessfully) 
		{
			Back();
		}
	}

	/// <summary>
	/// Destroys the tile objects of one tab and empties its list; null entries are skipped.
	/// </summary>
	private void ClearTiles(int _index)
	{
		if (tiles != null && tiles[_index] != null)
		{
			foreach (StoreTile tile in tiles[_index])
			{
				if (tile != null)
					Destroy(tile.gameObject);
			}
			tiles[_index].Clear();
		}
	}

	/// <summary>
	/// Does not check settingUpTab, so it can start a setup while one is already running.
	/// </summary>
	public void SetupUIElements(bool resetListToTop = true)
	{
		SetupTab(false, resetListToTop);
	}

	/// <summary>
	/// Returns while a setup runs. Selecting Offers clears the offer badge count. Setup runs only
	/// when the tab actually changes, so reselecting the current tab only updates loadingTabType
	/// and the overwrite flag.
	/// </summary>
	public void SelectTab(TabType tabType, bool selectCashTabIfEmpty = false)
	{
		if(settingUpTab)
			return;

		loadingTabType = tabType;
		mDoNotOverwriteTabInPush = true;

		if (tabType == TabType.Offers)
		{
			DataManager<OffersDataManager, OffersData>.Instance.ClearOfferBadgeCount();
		}

		if(currentTabType != tabType)
		{
			pendingLoadTab = TabType.None;
			currentTabType = tabType;
			SetupTab(selectCashTabIfEmpty);
		}
	}

	/// <summary>
	/// Runs only on the Offers tab with rePopulateOffers set, and consumes that flag before
	/// anything else, even if it returns early. Existing tiles are updated from the current bag
	/// data, and tiles for bags that are sold out and expired, or no longer offered, are queued for
	/// removal. Remaining bags get new tiles, and everything is sorted and reordered to the top of
	/// the list.
	/// </summary>
	public void RefreshGrabBagTiles()
	{
		if(currentTabType != TabType.Offers || !rePopulateOffers)
			return;

		rePopulateOffers = false;

		var availableBags = GrabBagManager.Instance.purchaseableGrabBags;
		if(availableBags == null)
		{
			return;
		}
		{
			Dictionary<string, GrabBagInfo> remaining = new Dictionary<string, GrabBagInfo>();
			foreach(var gb in availableBags)
			{
				GrabBagInfo info;
				// A key seen again is merged into the GrabBagInfo already built for it instead of
				// adding a second tile.
				if(remaining.TryGetValue(gb.Key, out info))
				{
					info.SetAvailableGrabBag(gb.Value);
				}
				else
				{
					GrabBagInfo newInfo = new GrabBagInfo();
					newInfo.SetAvailableGrabBag(gb.Value);
					remaining.Add(gb.Key, newInfo);
				}
			}
			Transform itemListRoot = GetItemListRoot();
			if (!itemListRoot || !GrabBagPrefab)
			{
				return;
			}
			for(int i=0; i<mGrabBagTiles.Count; i++)
			{
				var gb = mGrabBagTiles[i];
				GrabBagInfo info;
				if((gb.grabBagInfo != null) && (gb.grabBagInfo.data != null) && remaining.TryGetValue(gb.grabBagInfo.data.ID, out info))
				{
					gb.SetupGrabBag(OnProcessGrabBagTile, 0, info);
					if ((gb.grabBagInfo.availableCount <= 0) && (gb.grabBagInfo.timeLeft <= 0) && !mGrabBagRemoves.Contains(gb))
					{
						mGrabBagRemoves.Add(gb);
					}
					// Removing the matched ID leaves in remaining only bags with no tile yet.
					remaining.Remove(gb.grabBagInfo.data.ID);
				}
				else if(!mGrabBagRemoves.Contains(gb))
				{
					mGrabBagRemoves.Add(gb);
				}
			}
			foreach(var inf in remaining)
			{
				GameObject go = itemListRoot.InstantiateAsChild(GrabBagPrefab);
				if (go)
				{
					StoreOfferTile tile = go.GetComponent(typeof(StoreOfferTile)) as StoreOfferTile;
					if (tile)
					{
						tile.SetupGrabBag(OnProcessGrabBagTile, 0, inf.Value);
						mGrabBagTiles.Add(tile);
						if ((tile.grabBagInfo.availableCount <= 0) && (tile.grabBagInfo.timeLeft <= 0) && !mGrabBagRemoves.Contains(tile))
						{
							mGrabBagRemoves.Add(tile);
						}
					}
				}
			}
			// Destroyed tiles sort last; otherwise a lower Priority comes first, for example
			// priority 1 before 3, and equal priorities are ordered by grabBagID.
			mGrabBagTiles.Sort((StoreOfferTile t1, StoreOfferTile t2) => 
			{
				if(!t1 && !t2)
				{
					return 0;
				}
				if(!t1)
				{
					return 1;
				}
				if(!t2)
				{
					return -1;
				}
				int ret = t1.grabBagInfo.data.Priority.CompareTo(t2.grabBagInfo.data.Priority);
				if(ret == 0)
				{
					return t1.grabBagID.CompareTo(t2.grabBagID);
				}
				return ret;
			});
			for(int i=0; i<mGrabBagTiles.Count; i++)
			{
				StoreOfferTile t = mGrabBagTiles[i];
				if(t)
				{
					// Sibling index equals sorted position, so grab bags occupy the first slots of
					// the Offers list ahead of offer tiles.
					t.transform.SetSiblingIndex(i);
				}
			}
			

			//Remove the carousel ad that corresponds to the volatile store item(bag) that is removed.
			if (mGrabBagRemoves.Count > 0)
			{
				for (int i = 0; i < mGrabBagRemoves.Count; i++)
				{
                    if (mGrabBagRemoves[i] && mGrabBagRemoves[i].grabBagInfo != null)
                    {
                        // Each queued bag also loses its event carousel advert on the main menu
                        // when it names one.
                        string carouselID = mGrabBagRemoves[i].grabBagInfo.data.EventCarouselID;
                        if (!string.IsNullOrEmpty(carouselID))
                            MainMenuController.Instance.RemoveEventAdvertisement(carouselID);
                    }
				}

				if (mGrabBagRemoveRout == null)
				{
					mGrabBagRemoveRout = StartCoroutine(DoRemoveOfferTiles());
				}
			}
		}
	}

	/// <summary>
	/// Takes one queued tile per frame from the end of the list, drops it from mGrabBagTiles and
	/// lets the tile remove itself; tiles queued while this runs are handled too, and the handle is
	/// cleared at the end so a later refresh can start a new run.
	/// </summary>
	private IEnumerator DoRemoveOfferTiles()
	{
		while(mGrabBagRemoves.Count > 0)
		{
			StoreOfferTile remove = mGrabBagRemoves[mGrabBagRemoves.Count - 1];
			mGrabBagRemoves.RemoveAt(mGrabBagRemoves.Count - 1);
			mGrabBagTiles.Remove(remove);
			if (remove)
			{
				remove.Remove(null);
			}
			yield return null;
		}
		mGrabBagRemoveRout = null;
	}

	/// <summary>
	/// Locks input for the whole setup. If another tab's content was set up and the screen is
	/// shown, the content-out tween plays first. Because its callback takes one object, both flags
	/// travel as a string; selectCashTabIfEmpty true and resetListToTop false gives "1,0".
	/// </summary>
	private void SetupTab(bool selectCashTabIfEmpty = false, bool resetListToTop = true)
	{
		settingUpTab = true;
		SetInputLocked(true);

		if (setupTabType != TabType.None && setupTabType != currentTabType && AnimateContentOutTween != null && screenShown)
		{
			AnimateContentOutTween.PlayWithCallbackAndParam(FinishSetupTabParam, (selectCashTabIfEmpty ? 1 : 0).ToString() + "," + (resetListToTop ? 1 : 0).ToString());
		}
		else
		{
			FinishSetupTab(selectCashTabIfEmpty, resetListToTop);
		}
	}

	/// <summary>
	/// Reverses SetupTab's encoding: "1,0" yields selectCashTabIfEmpty true and resetListToTop
	/// false.
	/// </summary>
	private void FinishSetupTabParam(object param)
	{
		string tempStr = ((string)param);
		string[] paramList = tempStr.Split(new char[]{','});
		bool selectCashTabIfEmpty = int.Parse(paramList[0]) == 0 ? false : true;
		bool resetListToTop = int.Parse(paramList[1]) == 0 ? false : true;

		FinishSetupTab(selectCashTabIfEmpty, resetListToTop);
	}

	private void FinishSetupTab(bool selectCashTabIfEmpty, bool resetListToTop)
	{
		StartCoroutine(FinishSetupTabCoroutine(selectCashTabIfEmpty, resetListToTop));
	}

	/// <summary>
	/// Shows only the current tab's scroller, refills its tiles if it is empty or repopulation is
	/// requested, then switches the tab buttons, starts the scroll-to-top or finish step and
	/// updates the offer badge. The finish step runs before asynchronous results arrive;
	/// ScrollToTopCoroutine waits on gettingProductData.
	/// </summary>
	private IEnumerator FinishSetupTabCoroutine(bool selectCashTabIfEmpty, bool resetListToTop)
	{
		// Input lock will be removed at the end of this routine, clear
		// the state of this and continue
		mDoNotOverwriteTabInPush = false;
		SetInputLocked(false);

		int idx = GetCurrentTabIndex();

		ScrollRect scrollRect = null;
		if (ScrollerParentObjects != null)
		{
			for (int i = 0; i < ScrollerParentObjects.Length; ++i)
			{
				GameObject go = ScrollerParentObjects[i];
				if (go != null)
				{
					go.SetActive(i == idx);
					
					if (i == idx)
					{
						if (contentRoots[i] == null)
							contentRoots[i] = go.transform.Find("Scroller/Content");
						if (scrollRects[i] == null)
							scrollRects[i] = go.GetComponentInChildren(typeof(ScrollRect)) as ScrollRect;
						scrollRect = scrollRects[i];
					}
				}
			}
		}

		// A tab that already has tiles keeps them unless rePopulateOffers is set.
		if (tiles[idx].Count == 0 || rePopulateOffers)
		{
			ClearTiles(idx);

			// Waits for any product data request already in flight before starting a new one.
			while (WPIAPManager.Instance.isGettingProductData)
			{
				yield return null;
			}

			switch (currentTabType)
			{
				case TabType.Offers:
					if(grabBagTest)
					{
						RefreshGrabBagTiles();
						AddOffersTiles(selectCashTabIfEmpty, resetListToTop);
						break;
					}
					gettingGrabBagData = true;
					// Success and failure both lead to the same refresh as long as the player is
					// still on the Offers tab when the callback arrives.
					GrabBagManager.Instance.RequestPurchasableBags( GrabBagManager.RequestBagsFilter.Currency, (bool success) =>
					{
						if (success)
						{
							if(currentTabType == TabType.Offers)
							{
								gettingGrabBagData = false;
								RefreshGrabBagTiles();
								AddOffersTiles(selectCashTabIfEmpty, resetListToTop);
							}
						}
						else if(currentTabType == TabType.Offers)
						{
							gettingGrabBagData = false;
							RefreshGrabBagTiles();
							AddOffersTiles(selectCashTabIfEmpty, resetListToTop);
						}
					},true);
					break;
				case TabType.Cash:
					AddCashTiles(resetListToTop, false);
					break;
				case TabType.Gold:
					// Conversion tiles come from local data and are added at once, with no product
					// request.
					AddCurrencyConversionItems();
					break;
			}
			
		}

		SetupDynmaicTab(idx);
		
		ReallyFinishSetupTab(scrollRect, resetListToTop);

		UpdateNewOfferStack();
	}

	private void SetupDynmaicTab(int tabIndex)
	{
		tabManager.switchTabButtons(tabIndex, true, true);
	}

	/// <summary>
	/// Scrolls to the top only when asked and a ScrollRect exists; otherwise setup finishes now.
	/// </summary>
	private void ReallyFinishSetupTab(ScrollRect scrollRect, bool resetListToTop)
	{
		if (scrollRect != null && resetListToTop != false)
			StartCoroutine(ScrollToTopCoroutine(scrollRect));
		else
			ReallyReallyFinishSetupTab();
	}

	/// <summary>
	/// Plays the content-in tween only when the tab differs from the last one finished while shown.
	/// setupTabType is recorded only once the screen is shown, so a setup done earlier still
	/// animates in later. loadingTabType is cleared at once, and again by the tween callback.
	/// </summary>
	private void ReallyReallyFinishSetupTab()
	{
		if (screenShown && setupTabType != currentTabType && AnimateContentInTween != null)
			AnimateContentInTween.PlayWithCallback(SetLoadingTabTypeToNone);

		SetLoadingTabTypeToNone();
		
		settingUpTab = false;
		if (screenShown)
			setupTabType = currentTabType;
	}

	public void SetLoadingTabTypeToNone()
	{
		loadingTabType = TabType.None;
	}

	/// <summary>
	/// A second call while one run is active returns at once. Input stays locked while the purchase
	/// manager is busy or product data is pending; after one more frame the list is put at the top,
	/// since 1 is the top of a vertical ScrollRect.
	/// </summary>
	private IEnumerator ScrollToTopCoroutine(ScrollRect scrollRect)
	{
		if (scrollingToTop)
			yield break;

		scrollingToTop = true;
		SetInputLocked(true);
		
		while (WPIAPManager.Instance.IsBusy() || gettingProductData)
		{
			yield return null;
		}

		yield return null;
		
		if (scrollRect != null)
			scrollRect.verticalNormalizedPosition = 1;
		
		SetInputLocked(false);

		ReallyReallyFinishSetupTab();

		scrollingToTop = false;
	}

	/// <summary>
	/// Numbering continues from the tab's current tile count; only conversion items shown in the
	/// currency store are added, in database order.
	/// </summary>
	private void AddCurrencyConversionItems()
	{
		int itemIndex = tiles[GetCurrentTabIndex()].Count;
		List<StoreData> database = DataManager<StoreDataManager, StoreData>.Instance.GetDatabase();

		foreach (StoreData data in database)
		{
			if (data != null && data.ConversionStoreItem && data.ShowInCurrencyStore)
			{
				// The usd_price argument receives CurrencyCountFrom here, the amount of the source
				// currency.
				AddCurrencyConversionItem(itemIndex++, data.ID, data.PackageImage, data.CurrencyCountTo, data.CurrencyCountFrom, data.ConversionBonusPercent, data.CurrencyConvertFrom, data.CurrencyConvertTo);
			}
		}
	}

	private void AddCurrencyConversionItem(int itemIndex, string packageID, string packageImage, int currencyCount, int usd_price, float bonus, string _currency_id_from, string _currency_id_to)
	{
		Transform root = GetItemListRoot();
		if (GoldTilePrefab != null && root != null)
		{
			GameObject go = root.InstantiateAsChild(GoldTilePrefab);
			if (go != null)
			{
				StoreGoldTile tile = go.GetComponent(typeof(StoreGoldTile)) as StoreGoldTile;
				if (tile != null)
				{
					tile.SetupForConversionItem(OnProcessConvertTile, itemIndex, packageID, packageImage, currencyCount, usd_price, bonus, _currency_id_from, _currency_id_to);
					tiles[GetCurrentTabIndex()].Add(tile);

					// new offertracking -------
					string cash_offer_id = packageID; // Store Cash package ID
					if ( !string.IsNullOrEmpty(cash_offer_id) && DataManager<StoreDataManager,StoreData>.Instance.ContainsKey(cash_offer_id))
					{
						StoreData cashData = DataManager<StoreDataManager,StoreData>.Instance.GetData(cash_offer_id);
						if(cashData != null)
						{
							WPAnalyticsManager.Instance.TrackProposal_Gold(cashData, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.load, itemIndex);
						}
					}
					// new offertracking (end) -------
				}
			}
		}
	}

	/// <summary>
	/// Adds the video tile only when segmentation enables the store ad placement; it goes into
	/// VideoOffersContainer when one is set, otherwise into the tab list. Its item index is the
	/// tab's tile count before adding.
	/// </summary>
	private void AddVideoListItem()
	{
		if (!MisaFen.DetachedSingleton<GameSegmentationManager>.Instance.IsAdvertPlacementActive(WPAdsPlacementType.Store))
		{
			return;
		}
		Transform root = VideoOffersContainer == null ? GetItemListRoot() : VideoOffersContainer.transform;
		if (VideoOffersPrefab != null && root != null)
		{
			GameObject go = root.InstantiateAsChild(VideoOffersPrefab);
			if (go != null)
			{
				StoreVideoTile tile = go.GetComponent(typeof(StoreVideoTile)) as StoreVideoTile;
				if (tile != null)
				{
					int i = GetCurrentTabIndex();
					tile.Setup(null,	// No callback needed
										tiles[i].Count);
					tiles[i].Add(tile);
				}
			}
		}
	}

	/// <summary>
	/// Same placement rules as AddVideoListItem, for the complete-offers tile.
	/// </summary>
	private void AddOfferListItem()
	{
		if (!MisaFen.DetachedSingleton<GameSegmentationManager>.Instance.IsAdvertPlacementActive(WPAdsPlacementType.Store))
		{
			return;
		}
		Transform root = VideoOffersContainer == null ? GetItemListRoot() : VideoOffersContainer.transform;
		if (CompleteOffersPrefab != null && root != null)
		{
			GameObject go = root.InstantiateAsChild(CompleteOffersPrefab);
			if (go != null)
			{
				StoreCompleteOfferTile tile = go.GetComponent(typeof(StoreCompleteOfferTile)) as StoreCompleteOfferTile;
				if (tile != null)
				{
					int i = GetCurrentTabIndex();
					tile.Setup(null,	// No callback needed
					tiles[i].Count);
					tiles[i].Add(tile);
				}
			}
		}
	}

	/// <summary>
	/// Accepts an offer only if it is active, valid for the player's cash contract offers, tied to
	/// a known hard-currency package, and in stock. Its product ID is added to _pid once.
	/// Hard-currency offers go to activeHCOffers, and into activeOffers too only when featured;
	/// every other type goes to activeOffers.
	/// </summary>
	private void AddOfferData(OffersData _data, List<string> _pid)
	{
		if(_data == null || !_data.IsActive() || !Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ValidCashContractOffers.IsOfferValid(_data))
			return;

		if ( string.IsNullOrEmpty (_data.HardCurrencyPackageID) || !DataManager<StoreDataManager, StoreData>.Instance.ContainsKey(_data.HardCurrencyPackageID) )
			return;

		if(_data.Stock <= 0)
			return;

		StoreData storeData = DataManager<StoreDataManager, StoreData>.Instance.GetData(_data.HardCurrencyPackageID);
		if (storeData != null && !_pid.Contains(storeData.ProductID))
		{
			_pid.Add(storeData.ProductID);
		}

		if (_data.OfferType == OfferTypeEnum.HardCurrency)
		{
			activeHCOffers.Add(new ActiveOfferInfo(_data, _data.StartDate, _data.EndDate));
			if (_data.Featured)
			{
				activeOffers.Add(new ActiveOfferInfo(_data, _data.StartDate, _data.EndDate));
			}
		}
		else
		{
			activeOffers.Add(new ActiveOfferInfo(_data, _data.StartDate, _data.EndDate));
		}
	}

	/// <summary>
	/// Rebuilds both offer lists, override IDs first, then store-visible offers from the
	/// segmentation list. allFeaturedOffers holds product IDs of every accepted offer, not only
	/// featured ones. With none, it may ask for the Cash tab and stops; otherwise it requests
	/// product data in offer mode. If the request does not start, the flag is cleared and no offer
	/// tiles are added this pass.
	/// </summary>
	private void AddOffersTiles(bool selectCashTabIfEmpty, bool resetListToTop)
	{
		activeOffers.Clear();
		activeHCOffers.Clear();
		List<string> allFeaturedOffers = new List<string>();

		bool has_override_offers = availableOffersOverride.Count > 0;
		for (int i = 0; i < availableOffersOverride.Count; ++i)
		{
			OffersData offersData = DataManager<OffersDataManager, OffersData>.Instance.GetData(availableOffersOverride[i]);
			if(offersData != null)
			{
				AddOfferData(offersData, allFeaturedOffers);
			}
		}

		string[] allAvailableOffers = DetachedSingleton<GameSegmentationManager>.Instance.allOfferIds.ToArray();
		List<OffersData> allOffers = DataManager<OffersDataManager, OffersData>.Instance.GetOfferList(15, allAvailableOffers);
		foreach (OffersData offer in allOffers)
		{
			if (offer == null || !offer.ShowInStore)
				continue;

			AddOfferData(offer, allFeaturedOffers);
		}

		if (allFeaturedOffers.Count <= 0)
		{
			// Applies only when the caller asked for it, the tab is not already Cash, and no
			// override offers exist.
			if (selectCashTabIfEmpty && currentTabType != TabType.Cash && !has_override_offers)
				SelectTab(TabType.Cash);
			return;
		}

		gettingProductData = true;
		gettingProductDataForOffer = true;
		gettingCashTilesForOffer = false;
		resetListToTopAfterGettingProductData = resetListToTop;
		if (WPIAPManager.Instance.GetAllProductData(allFeaturedOffers))
			return;

		gettingProductData = false;
	}

	/// <summary>
	/// Skipped when Stock is exactly 0. The item index is the tab's tile count before adding, and
	/// offerPlace becomes the sibling index. The load event includes the offer's age and lifetime
	/// from its start and end dates.
	/// </summary>
	private void AddOffersTile(OffersData offerData, DateTime? startDate, DateTime? endDate, string formattedPrice, int offerPlace)
	{
		if (offerData.Stock == 0)
			return;

		Transform root = GetItemListRoot();

		if (OffersTilePrefab != null && root != null)
		{
			GameObject go = root.InstantiateAsChild(OffersTilePrefab);
			if (go != null)
			{
				StoreOfferTile tile = go.GetComponent(typeof(StoreOfferTile)) as StoreOfferTile;
				if (tile != null)
				{
					int tabIndex = GetCurrentTabIndex();
					int item_idx = tiles[tabIndex].Count;
					tile.Setup(OnProcessOfferTile, offerData, item_idx, startDate, endDate, formattedPrice);
					tiles[tabIndex].Add(tile);
					tile.transform.SetSiblingIndex(offerPlace);

					// new offertracking -------
					if ( offerData != null )
					{
						int offer_age, offer_life;
						OffersData.GetOfferTimes(startDate, endDate, out offer_age, out offer_life);
						WPAnalyticsManager.Instance.TrackProposal_Offer(offerData, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.load, item_idx, offerData.StoreItemTagline, offerData.StoreItemDescription, offer_age, offer_life);
					}
					// new offertracking (end) -------
				}
			}
		}
	}

	/// <summary>
	/// Starts at most one product request at a time, for the product IDs of currency-store items
	/// that are not conversion items, limited to featured ones when featuredTab is true. If the
	/// request does not start for the full list, the extra tiles and the no-products message are
	/// shown immediately.
	/// </summary>
	private void AddCashTiles(bool resetListToTop, bool featuredTab)	// feature = get only featured ones
	{
		if (CashTilePrefab != null && !gettingProductData)
		{
			gettingProductData = true;
			gettingProductDataForOffer = false;
			resetListToTopAfterGettingProductData = resetListToTop;
			gettingCashTilesForOffer = featuredTab;
			List<string> availableStoreItems = new List<string>();
			List<StoreData> database = DataManager<StoreDataManager, StoreData>.Instance.GetDatabase();
			for (int i = 0; i < database.Count; ++i)
			{
				StoreData data = database[i];
				if (data != null && data.ShowInCurrencyStore && !data.ConversionStoreItem)
				{
					if (!featuredTab || data.ShowInFeaturedTab)
					{
						availableStoreItems.Add(data.ProductID);
					}
				}
			}

			if (WPIAPManager.Instance.GetAllProductData(availableStoreItems))
				return;

			gettingProductData = false;

			if (!featuredTab)
			{
				AddVideoListItem();
				AddOfferListItem();
				ShowNoProductMessage();
			}
		}
	}

	bool showingNoProductMessage = false;

	/// <summary>
	/// Shows the popup at most once until it is dismissed, and only while the screen is shown.
	/// </summary>
	private void ShowNoProductMessage()
	{
		if (!showingNoProductMessage && screenShown)
		{
			showingNoProductMessage = true;
			Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_TITLE"),
			                                                      LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_BODY"),
			                                                                                  NoProductMessageCallback);
		}
	}

	void NoProductMessageCallback()
	{
		showingNoProductMessage = false;
	}

	private void OnProcessCashTile(StoreTile tile)
	{
		OnStoreTileClicked(tile as StoreCashTile);
	}

	/// <summary>
	/// Ignored unless shown and not hidden. The purchase starts directly through the confirm
	/// callback with confirmed true, with no modal, and an accept event is then logged for the
	/// package.
	/// </summary>
	public void OnStoreTileClicked(StoreCashTile tile)
	{
		if( !IsShown() )	
		{
			return;
		}

		StoreConfirmModalCallback(true, tile);

		// new offertracking -------
		StoreData currentStoreData = DataManager<StoreDataManager,StoreData>.Instance.GetData(tile.packageID);
		WPAnalyticsManager.Instance.TrackProposal_Cash(currentStoreData, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.accept, tile.itemIndex, currentStoreData.UpsellText, currentStoreData.Description);
		// new offertracking (end) -------
	}

	/// <summary>
	/// Cash purchases are started with an empty offer ID.
	/// </summary>
	void StoreConfirmModalCallback(bool confirmed, object param)
	{
		if (confirmed)
		{
			StoreCashTile tile = param as StoreCashTile;
			if (tile != null)
			{
				string productID = tile.productID;
				string packageID = tile.packageID;
				WPIAPManager.Instance.PurchaseProduct(productID, packageID, string.Empty);
			}
		}
	}

	private void OnProcessConvertTile(StoreTile tile)
	{
		OnCurrencyConvertTileClicked(tile as StoreGoldTile);
	}

	/// <summary>
	/// A null tile passes null data to the modal; confirming calls
	/// CurrencyConvertConfirmModalCallback.
	/// </summary>
	public void OnCurrencyConvertTileClicked(StoreGoldTile tile)
	{
		if( !IsShown() )	
		{
			return;
		}

		StoreData data = (tile == null) ? null : DataManager<StoreDataManager, StoreData>.Instance.GetData(tile.packageID);
		StoreConfirmModals.ShowConversionItemConfirmModal(CurrencyConvertConfirmModalCallback, tile, data);
	}

	/// <summary>
	/// With too little of the source currency, a cash pack offer is shown for the shortfall, and
	/// its callback reruns this method with the same tile. Example: 300 owned against a cost of 500
	/// offers 200; with enough, the conversion runs.
	/// </summary>
	void CurrencyConvertConfirmModalCallback(bool confirmed, object param)
	{
		if (confirmed)
		{
			StoreGoldTile tile = param as StoreGoldTile;
			if (tile != null)
			{
				string packageID = tile.packageID;
				StoreData item = DataManager<StoreDataManager, StoreData>.Instance.GetData(packageID);
				if (item == null)
				{
					Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_TITLE"),
						LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_BODY"));
					return;
				}

				string currencyFromID = item.CurrencyConvertFrom;
				string currencyToID = item.CurrencyConvertTo;
				int costCountFrom = item.CurrencyCountFrom;
				int costCountTo = item.CurrencyCountTo;
				int curCount = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(currencyFromID);
				if (curCount < costCountFrom)
				{
					StorePackOfferPopup.ShowCashPackOffer(costCountFrom - curCount,
										LORNETIALocalization.Get("!!CURRENCY_CASH_CONVERT_COINS"),
										() =>   {
														CurrencyConvertConfirmModalCallback(true, param);
													}, 
										new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.store, "store"));
					Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
				}
				else
				{
					CurrencyManager.Instance.ConvertCurrency(packageID);
				}
			}
		}
	}

	/// <summary>
	/// Opens the grab bag screen with the tile's bag info and the test flag.
	/// </summary>
	public void OnProcessGrabBagTile(StoreTile tile)
	{
		StoreOfferTile grabBagTile = tile as StoreOfferTile;
		if (grabBagTile)
		{
			UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
			screenInfo.Add(StoreMain.GrabBagSpriteCache, grabBagTile.grabBagInfo);
			screenInfo.Add("isTest", grabBagTest);
			UIManager.Instance.QueuePush("frontEnd_grabBag", screenInfo);
		}
	}

	public void OnProcessOfferTile(StoreTile tile)
	{
		OnOfferTileClicked(tile as StoreOfferTile);
	}

	/// <summary>
	/// Keeps the tile so the callback can see it. Cash contracts open the contract buy screen;
	/// other offers open the confirm modal with the product from activeOffers; with
	/// showConfirmModal false the purchase starts at once.
	/// </summary>
	public void OnOfferTileClicked(StoreOfferTile tile, bool showConfirmModal = true)
	{
		if( !IsShown() )	
		{
			return;
		}

		storeOfferTile = tile;
		if (showConfirmModal)
		{
			if (storeOfferTile.offersData.OfferType == OfferTypeEnum.CashContract)
			{
				MainMenuController.Instance.OpenContractBuyScreen(storeOfferTile.offersData, OfferConfirmModalCallback, storeOfferTile);
			}
			else
			{
				StoreConfirmModals.Show(currentTabType, OfferConfirmModalCallback, storeOfferTile, GetProductForOffer(tile.offersData));
			}
		}
		else
		{
			OfferConfirmModalCallback(true, storeOfferTile);
		}
	}

	/// <summary>
	/// Linear search by offer ID; returns null until product data has reached that offer, and for
	/// hard-currency offers that are not featured, since those are not in activeOffers.
	/// </summary>
	private KFFIAPProduct GetProductForOffer(OffersData data)
	{
		if (data == null)
			return null;
		
		for (int i = 0; i < activeOffers.Count; ++i)
		{
			if (activeOffers[i] != null && activeOffers[i].offersData.ID == data.ID)
			{
				return activeOffers[i].product;
			}
		}
		return null;
	}

	/// <summary>
	/// Sets the product on the first activeOffers entry with the same ID; offers found only in
	/// activeHCOffers are left without a product.
	/// </summary>
	private void SetProductForOffer(OffersData data, KFFIAPProduct product)
	{
		if (data == null)
			return;

		for (int i = 0; i < activeOffers.Count; ++i)
		{
			if (activeOffers[i] != null && activeOffers[i].offersData.ID == data.ID)
			{
				activeOffers[i].product = product;
				return;
			}
		}		
	}

	/// <summary>
	/// Static so the static purchase listener knows which offer was bought; holds the ID of the
	/// last offer purchase started.
	/// </summary>
	static private string mOfferID = null;

	/// <summary>
	/// Static so it can run without a store instance, as StartConfirmPurchaseOfferSequence and
	/// ProductInfoReadyShowOfferCallback use it. The param may be a tile or OffersData, and the
	/// tile's data wins. A completion listener is attached before the purchase starts when the
	/// offer has an ID.
	/// </summary>
	static public void OfferConfirmModalCallback(bool confirmed, object param)
	{
		if (confirmed)
		{
			StoreOfferTile tile = param as StoreOfferTile;
			OffersData data = param as OffersData;
			if (tile != null && tile.offersData != null)
			{
				data = tile.offersData;
			}

			if ( data != null && !string.IsNullOrEmpty( data.HardCurrencyPackageID) && DataManager<StoreDataManager, StoreData>.Instance.ContainsKey(data.HardCurrencyPackageID) )
			{
				StoreData storeData = DataManager<StoreDataManager, StoreData>.Instance.GetData(data.HardCurrencyPackageID);
				if (storeData != null)
				{
					if (!String.IsNullOrEmpty(data.ID))
					{
						mOfferID = data.ID;
						//Listen to when the purchase is complete so that we can remove the offer from the propabillity list.
						WPIAPManager.Instance.onPurchaseRequestComplete += onOfferPurchaseComplete;
					}
					WPIAPManager.Instance.PurchaseProduct(storeData.ProductID,
						data.HardCurrencyPackageID,data.ID);
				}
			}
		}
	}

	/// <summary>
	/// A successful purchase removes the offer from the segmentation list; any result requests
	/// repopulation and detaches this listener, so it handles one purchase.
	/// </summary>
	static private void onOfferPurchaseComplete(KFFIAPManager.TransactionResultType result)
	{
		//Purchase is complete so if successful remove from the list;
		if (result == KFFIAPManager.TransactionResultType.Succeeded)
		{
			DetachedSingleton<GameSegmentationManager>.Instance.RemoveOfferFromTheList(mOfferID);
		}
		//Repopulate the list now that the offer has been removed.
		RepopulateOnFocus(true);
		//remove the listener no longer needed
		WPIAPManager.Instance.onPurchaseRequestComplete -= onOfferPurchaseComplete;
		mOfferID = null;
	}

	/// <summary>
	/// Offers 0, Cash 1, Gold 2; None gives -1.
	/// </summary>
	int GetCurrentTabIndex()
	{
		return (int)currentTabType - 1;
	}

	/// <summary>
	/// Returns null for an index outside the arrays or a root not yet cached, and callers then add
	/// no tile.
	/// </summary>
	Transform GetItemListRoot()
	{
		int idx = GetCurrentTabIndex();	// Enum- 1

		if (contentRoots != null && idx >= 0 && idx < contentRoots.Length)
		{
			if (contentRoots[idx] != null)
				return contentRoots[idx].transform;
		}

		return null;
	}

	ScrollRect GetScrollRect()
	{
		int idx = GetCurrentTabIndex(); // Enum- 1

		if (scrollRects != null && idx >= 0 && idx < scrollRects.Length)
		{
			if (scrollRects[idx] != null)
				return scrollRects[idx];
		}

		return null;
	}
	
	/// <summary>
	/// Closes the store only when in the battle scene; otherwise it stays open.
	/// </summary>
	public void HideIfNotInStoreMenu()
	{
		if (SceneFlowManager.Instance.InBattleScene())
		{
			Back();
		}
	}

	/// <summary>
	/// Although named packageID, the argument is matched against each store item's ProductID. For
	/// each match it waits until the store is initialized and no setup or product request is
	/// running, then clicks the current tab's tile whose package ID equals that item's ID.
	/// </summary>
	public IEnumerator ConfirmPurchasePackageCoroutine(string packageID)
	{
		foreach (StoreData data in DataManager<StoreDataManager, StoreData>.Instance.GetDatabase())
		{
			if (data.ProductID == packageID)
			{
				while (!initialized || settingUpTab || gettingProductData)	// wait for all the product data to be setup;
				{
					yield return null;
				}
				while (!initialized || settingUpTab || gettingProductData)	// wait for all the product data to be setup;
				{
					yield return null;
				}

				int tabIndex = GetCurrentTabIndex();
				StoreTile tile = tiles[tabIndex].Find((StoreTile x) => (x is StoreGoldTile ? (x as StoreGoldTile).packageID : (x is StoreCashTile ? (x as StoreCashTile).packageID : string.Empty)) == data.ID); 
				if (tile != null)
				{
					if (data.ConversionStoreItem)
					{
						OnCurrencyConvertTileClicked(tile as StoreGoldTile);
					}
					else
					{
						OnStoreTileClicked(tile as StoreCashTile);
					}
				}
			}
		}
	}

	/// <summary>
	/// Contract offers open the contract screen at once. Other offers yield every frame until a
	/// store screen exists and its activeOffers holds a product for this offer, then show the
	/// modal.
	/// </summary>
	public static IEnumerator StartConfirmPurchaseOfferSequence(OffersData offerData)
	{
		if(offerData.OfferType == OfferTypeEnum.CashContract)
		{
			MainMenuController.Instance.OpenContractBuyScreen(offerData, OfferConfirmModalCallback, offerData);
		}
		else
		{
			StoreMain sm = null;
			while((sm = UIManager.Instance.GetScreen<StoreMain>()) == null)
				yield return null;

			KFFIAPProduct product = null;
			while((product = sm.GetProductForOffer(offerData)) == null)
				yield return null;

			StoreConfirmModals.Show(TabType.Cash, OfferConfirmModalCallback, offerData, product);
		}
	}

	/// <summary>
	/// A finished rewarded ad rebuilds the tab like a purchase does.
	/// </summary>
	private void OnRewardsEarned() 
	{
		SetupUIElements(false); // If the video ad was played we want to maintain position within the store
	}

	/// <summary>
	/// Returns false with zero seconds when there is no end date. Otherwise seconds is the time to
	/// EndDate, negative once past. For a magnet offer past its end that has been interacted with,
	/// the interaction time plus DurationInMin is used instead: interacted at 10:00, 30 minutes,
	/// now 10:20 gives 600 seconds and true.
	/// </summary>
	static public bool GetTimeLeft(OffersData _data, out double seconds)
	{
		seconds = 0;
		if(_data == null || !_data.EndDate.HasValue)
			return false;

		bool b = false;
		DateTime now = TFUtils.ServerTimeUtc;
		TimeSpan timeLeft = _data.EndDate.Value - now;
		seconds = timeLeft.TotalSeconds;
		b = timeLeft.Ticks > 0;

		if(!b && _data.MagnetOffer && _data.OfferInteractedDate != null)
		{
			DateTime expiration = _data.OfferInteractedDate.Value.AddMinutes(_data.DurationInMin);
			timeLeft = expiration - now;
			seconds = timeLeft.TotalSeconds;
			b = timeLeft.Ticks > 0;
		}
		return b;
	}

	/// <summary>
	/// Splits the remaining time into components; 1 day 2 hours 5 minutes left gives 1, 2, 5, 0 and
	/// true, and a past end date gives negative parts and false.
	/// </summary>
	static public bool GetTimeLeft(DateTime endDate, out int days, out int hours, out int minutes, out int seconds)
	{
		DateTime now = TFUtils.ServerTimeUtc;
		TimeSpan timeLeft = endDate - now;

		days = timeLeft.Days;
		hours = timeLeft.Hours;
		minutes = timeLeft.Minutes;
		seconds = timeLeft.Seconds;
		return timeLeft.Ticks > 0;
	}

	/// <summary>
	/// Fits the sprite into the image's first measured size, kept per image in the dictionary so
	/// repeated swaps do not shrink the box. Wider sprites keep the width: with a 200×100 box, a
	/// 4×2 sprite gives 200×100 and a 2×4 sprite gives 50×100. A sprite with zero height leaves the
	/// size unchanged.
	/// </summary>
	static public void SetSprite(Image image, Sprite sprite, ref Dictionary<Image, Vector2> originalImageSizes)
	{
		if (image != null)
		{
			RectTransform rect = image.gameObject.GetComponent(typeof(RectTransform)) as RectTransform;
			if (rect != null)
			{
				Vector2 originalSizeDelta;
				if (originalImageSizes != null)
				{
					if (originalImageSizes.ContainsKey(image))
					{
						originalSizeDelta = originalImageSizes[image];
					}
					else
					{
						originalSizeDelta = new Vector2(rect.rect.width, rect.rect.height);
						originalImageSizes[image] = originalSizeDelta;
					}
				}
				else
				{
					originalSizeDelta = new Vector2(rect.rect.width, rect.rect.height);
				}
				image.sprite = sprite;
				if (sprite != null)
				{
					if (sprite.bounds.size.x > sprite.bounds.size.y)
					{
						rect.sizeDelta = new Vector2(originalSizeDelta.x, originalSizeDelta.x * sprite.bounds.size.y / sprite.bounds.size.x);
					}
					else if (sprite.bounds.size.y > 0)
					{
						rect.sizeDelta = new Vector2(originalSizeDelta.y * sprite.bounds.size.x / sprite.bounds.size.y, originalSizeDelta.y);
					}
				}
			}
		}
	}

	/// <summary>
	/// Packs the image and the size dictionary into one parameter so the static callback can refit
	/// the image after the loader has run.
	/// </summary>
	public static void LoadSpriteToImage(Image image, System.Action<Image, System.Action<string, Texture, object>, object> loadSpriteFunction, ref Dictionary<Image, Vector2> originalImageSizes)
	{
		if (loadSpriteFunction != null)
		{
			Dictionary<string, object> loadTextureCallbackParam = new Dictionary<string, object>();
			loadTextureCallbackParam["image"] = image;
			loadTextureCallbackParam["originalImageSizes"] = originalImageSizes;
			loadSpriteFunction(image, LoadSpriteCallback, loadTextureCallbackParam);
		}
	}

	/// <summary>
	/// Ignores the texture name and texture passed in and refits the image's current sprite against
	/// its stored original size.
	/// </summary>
	static private void LoadSpriteCallback(string textureName, Texture loadedTexture, object loadTextureCallbackParam)
	{
		Dictionary<string, object> loadTextureCallbackParamDict = loadTextureCallbackParam as Dictionary<string, object>;
		Image currentImage = loadTextureCallbackParamDict["image"] as Image;
		Dictionary<Image, Vector2> originalImageSizes = loadTextureCallbackParamDict["originalImageSizes"] as Dictionary<Image, Vector2>;
		SetSprite(currentImage, currentImage.sprite, ref originalImageSizes);
	}

	// Check against extender Is Shown and hidden
	public bool IsShown()
	{
		return screenShown && !screenHidden;
	}

	bool inDelayedSelectTab = false;
	bool scrollingToTop = false;

	/// <summary>
	/// Lock and Unlock are called only on a change, so repeated calls with the same value leave the
	/// shared input lock untouched.
	/// </summary>
	private void SetInputLocked(bool _inputLocked)
	{
		if (mInputLocked != _inputLocked)
		{
			mInputLocked = _inputLocked;
			if (mInputLocked)
			{
				InputLock.Lock();
			}
			else
			{
				InputLock.Unlock();
			}
		}
	}

	/// <summary>
	/// Shared between OpenOfferModal and its static callback; a second call before product info
	/// arrives replaces it.
	/// </summary>
	static OffersData tempOfferData;

	static public void ProductInfoReadyShowOfferCallback( KFFIAPProduct _pd ) {
		StoreConfirmModals.Show(TabType.Cash, OfferConfirmModalCallback, tempOfferData, _pd);
	}

	/// <summary>
	/// Returns true once a product info request has started; the confirm modal then opens from
	/// ProductInfoReadyShowOfferCallback.
	/// </summary>
	static public bool OpenOfferModal(string _offer_id)
	{
		if( string.IsNullOrEmpty(_offer_id) )
			return false;
		
		tempOfferData =  DataManager<OffersDataManager, OffersData>.Instance.GetData(_offer_id);
		if (tempOfferData == null)
			return false;

		StoreData storeData = DataManager<StoreDataManager, StoreData>.Instance.GetData(tempOfferData.HardCurrencyPackageID);
		if(storeData != null)
		{
			WPIAPManager.Instance.GetProductInfoWithCallback(storeData.ProductID, ProductInfoReadyShowOfferCallback);
			return true;
		}
		else 
		{
			return false;
		}
	}

	//addOfferStack
	public void UpdateNewOfferStack()
	{
		if (UIManager.Instance.DevTargetOffer_Active)
		{
			int count = GetNewOfferStackCount();
			tabManager.SetStackCount(0, count);
			StackCountManager.Instance.Set(StackCountType.Stack_StoreOffer, count);
		}
	}

	/// <summary>
	/// _location is not used; the count comes straight from the offers data manager.
	/// </summary>
	public static int GetNewOfferStackCount(int _location = 15)
	{
		return DataManager<OffersDataManager, OffersData>.Instance.GetOfferBadgeCount();
	}
}
