/*
 * Shows a store confirmation popup in one of three layouts (an offer with featured and bonus
 * rewards, a cash package, or a currency conversion covering one or several packages) and reports
 * the player's choice through a callback. The static Show methods pack their arguments into a
 * ScreenInfo under the info* keys and queue this screen. PushRoutine unpacks them and dispatches
 * to Populate, PopulateConversionItemConfirmModal or PopulateMultiConvertConfirmModal, which fill
 * shared state such as offersData, storeData, multiConvertData, iapProduct and the callback.
 * SetTabVisibility then activates the matching modal root, and the SetupPopupFrame methods build
 * or reuse a frame whose close button leads to the matching close handler. The buy and close
 * handlers read that state, invoke the callback with true or false plus the stored parameter, send
 * analytics and call Back, while Update keeps the offer countdown current every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MisaFen;
using TMPro;
using UnityEngine.UI;

public class StoreConfirmModals : UIScreen
{
	public const string spriteCache = "storeConfirm";

	/// <summary>
	/// Name passed to UIPrefabs.GetPrefab by every Show method to find the screen prefab to queue.
	/// </summary>
	public const string prefabName = "frontEnd_store_detail";
	/// <summary>
	/// Keys under which the Show methods store arguments in the ScreenInfo and under which
	/// PushRoutine reads them back; both sides must use the same constants.
	/// </summary>
	public const string infoMode = "mode";
	public const string infoCallback = "callback";
	public const string infoCallbackParams = "callbackParams";
	public const string infoStoreData = "storeData";
	public const string infoOfferData = "offerData";
	public const string infoIAPProduct = "iapProduct";
	public const string infoTabType = "tabType";
	public const string infoMultiConvert = "multiConvert";

	public GameObject ScreenMainRoot;

	public UITweenController ShowPanelTween;
	public UITweenController HidePanelTween;

	public ScrollRect OffersScrollRect;

	[Header("Offers Modal")]
	public GameObject OffersModalObject;
	public LORNETIATextMeshProUGUI OfferTimerText;
	public LORNETIATextMeshProUGUI OfferTitleText;
	public LORNETIATextMeshProUGUI OfferTaglineText;
	public LORNETIATextMeshProUGUI OfferDescriptionText;
	public GameObject OfferBuyButtonIcon;
	public LORNETIATextMeshProUGUI OfferBuyButtonText;
	public LORNETIATextMeshProUGUI OfferLimitText;
	public GridLayoutGroup BonusItemGrid;
	public GameObject BonusItemPrefab;
	public GameObject includesBonusContent;
	public GameObject bonusItem1Root;

	public GameObject offerTimerRoot;

	public PopupFrameController popupFrameOffers;
	public GameObject frameRootOffers;
	public GameObject contentRootOffers;
	/// <summary>
	/// Set to true when the offers frame is built or reused, and cleared by Setup when the frame is
	/// torn down; cashFrameOn and goldFrameOn follow the same pattern for their frames.
	/// </summary>
	bool offerFrameOn = false;

	[System.Serializable]
	public class OfferFeatItem
	{
		public LORNETIATextMeshProUGUI description;
		public Image image;
		public LORNETIATextMeshProUGUI count;

		public GameObject rarityStarGroup;
		public GameObject[] rarityStars;

		/// <summary>
		/// Clears the slot to its empty look: blank text, hidden image, count and rarity stars.
		/// Each part is null-checked, so a slot with only some references assigned can still be
		/// reset.
		/// </summary>
		public void Reset()
		{
			if (description != null)
			{
				description.text = string.Empty;
			}
			if (image != null)
			{
				image.enabled = false;
			}
			if (count != null)
			{
				count.enabled = false;
			}
			if (rarityStarGroup != null)
			{
				rarityStarGroup.SetActive(false);
			}
		}
	}
	public OfferFeatItem offerFeatItem1;
	public OfferFeatItem offerFeatItem2;

	[Header("Cash Modal")]
	public GameObject CashModalObject;
	public LORNETIATextMeshProUGUI CashTitleText;
	public LORNETIATextMeshProUGUI CashTaglineText;
	public LORNETIATextMeshProUGUI CashBodyText;
	public LORNETIATextMeshProUGUI CashBuyButtonText;

	public PopupFrameController popupFrameCash;
	public GameObject frameRootCash;
	public GameObject contentRootCash;
	bool cashFrameOn = false;

	[Header("Gold Modal")]
	public GameObject GoldModalObject;
	public GameObject FindObject;
	public LORNETIATextMeshProUGUI GoldTitleText;
	public LORNETIATextMeshProUGUI GoldDescriptionText;
	public LORNETIATextMeshProUGUI GoldHCCostText;
	public LORNETIATextMeshProUGUI GoldSCCostText;
	public Image CashImage;
	public Image GoldImage;
	public LORNETIATextMeshProUGUI GoldConfirmButtonText;
	public GameObject MultiPurchaseItemsGroup;
	/// <summary>
	/// Template that is cloned once per entry when more than one conversion is confirmed together;
	/// it is deactivated after the clones are made.
	/// </summary>
	public StoreMultiConvertTile MultiPurchaseTileTemplate;

	public PopupFrameController popupFrameGold;
	public GameObject frameRootGold;
	public GameObject contentRootGold;
	bool goldFrameOn = false;

	/// <summary>
	/// Rewards behind the two featured slots, indexed the same way OnTap receives its slot index;
	/// rebuilt as a two-element array each time an offer is set up.
	/// </summary>
	private RewardEntry[] RewardsForFeaturedSlots;

	/// <summary>
	/// GameObjects cloned into BonusItemGrid for the current offer, kept so they can be destroyed
	/// before the next offer is shown.
	/// </summary>
	private List<GameObject> bonusTiles = new List<GameObject>();
	private List<GameObject> icons = new List<GameObject>();

	/// <summary>
	/// Cache of each Image's size, handed by ref to StoreMain's sprite helpers so that swapping
	/// sprites on the same Image can use the stored size.
	/// </summary>
	private Dictionary<Image, Vector2> originalImageSizes = new Dictionary<Image, Vector2>();

	private StoreMain.TabType currentTabType = StoreMain.TabType.None;
	private bool shown = false;

	/// <summary>
	/// Modal objects in the order Offers, Cash, Gold; SetTabVisibility depends on this order to map
	/// a tab value to its modal.
	/// </summary>
	private GameObject[] modalRoots;
	public KFFIAPProduct iapProduct { get; private set; }
	public StoreTile currentStoreTile { get; private set; }

	public OffersData offersData { get; private set; }
	public StoreData storeData { get; private set; }
	public Dictionary<StoreData, int> multiConvertData { get; private set; }
	/// <summary>
	/// Analytics context attached to every open, accept and decline event this screen reports.
	/// </summary>
	private WPAnalyticsManager.ProposalContext analyticsProposalContext = new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.store, "store");
	public DateTime? offerStartDate { get; private set; }
	public DateTime? offerEndDate { get; private set; }

	/// <summary>
	/// Supplied by the caller and invoked with true on a buy and with false on a close, together
	/// with callbackParam. Either may be null, and the handlers check before invoking.
	/// </summary>
	System.Action<bool, object> callback;
	object callbackParam;

	public bool confirmModalOpen = false;

	/// <summary>
	/// Hard currency total that PopulateMultiConvertConfirmModal sums across all conversions, and
	/// that the single conversion path also sets; OnClickGoldBuy compares it against the player's
	/// balance in the multi-convert case.
	/// </summary>
	int multiConvertHCCost = 0;

	protected override void Awake()
	{
		base.Awake();

		// Built in Awake so it exists before any population call uses SetTabVisibility.
		modalRoots = new GameObject[]
		{
			OffersModalObject,
			CashModalObject,
			GoldModalObject,
		};
	}

	/// <summary>
	/// Dismantles each popup frame that exists. The content root is moved back beside the frame
	/// root before the frame root's children are destroyed, so the content survives whatever
	/// happens to the frame. Nulling the reference makes the next SetupPopupFrame call create a
	/// fresh frame.
	/// </summary>
	public override void Setup()
	{
		if (popupFrameGold != null)
		{
			contentRootGold.transform.SetParent(frameRootGold.transform.parent);
			contentRootGold.SetActive(false);
			frameRootGold.transform.DestroyAllChildren();
			popupFrameGold = null;
			goldFrameOn = false;
		}
		if (popupFrameCash != null)
		{
			contentRootCash.transform.SetParent(frameRootCash.transform.parent);
			contentRootCash.SetActive(false);
			frameRootCash.transform.DestroyAllChildren();
			popupFrameCash = null;
			cashFrameOn = false;
		}
		if (popupFrameOffers != null)
		{
			contentRootOffers.transform.SetParent(frameRootOffers.transform.parent);
			contentRootOffers.SetActive(false);
			frameRootOffers.transform.DestroyAllChildren();
			popupFrameOffers = null;
			offerFrameOn = false;
		}
	}

	/// <summary>
	/// Clears PreventTweens, which OnClickGoldBuy sets when it opens the hard currency purchase
	/// prompt, so tweens run again once this screen has focus.
	/// </summary>
	public override void OnFocus()
	{
		base.OnFocus();

		PreventTweens = false;
	}

	/// <summary>
	/// Reads each key only when it is present, so locals keep their defaults: mode CONVERSION, tab
	/// None and null for the rest. The mode then picks a population method before control passes to
	/// the base routine.
	/// </summary>
	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		StoreConfirmMode mode = StoreConfirmMode.CONVERSION;
		System.Action<bool, object> cb = null;
		KFFIAPProduct iapproduct = null;
		OffersData offerData = null;
		StoreData storeData = null;
		Dictionary<StoreData, int> multiConvert = null;
		object cbParam = null;
		StoreMain.TabType tabType = StoreMain.TabType.None;

		if (info.KeyExists(infoMode))
		{
			mode = info.TryGet<StoreConfirmMode>(infoMode);
		}

		if (info.KeyExists(infoCallbackParams))
		{
			cbParam = info.TryGet<object>(infoCallbackParams);
		}

		if (info.KeyExists(infoCallback))
		{
			cb = info.TryGet<System.Action<bool, object>>(infoCallback);
		}

		if (info.KeyExists(infoStoreData))
		{
			storeData = info.TryGet<StoreData>(infoStoreData);
		}

		if (info.KeyExists(infoMultiConvert))
		{
			multiConvert = info.TryGet<Dictionary<StoreData, int>>(infoMultiConvert);
		}

		if (info.KeyExists(infoOfferData))
		{
			offerData = info.TryGet<OffersData>(infoOfferData);
		}

		if (info.KeyExists(infoIAPProduct))
		{
			iapproduct = info.TryGet<KFFIAPProduct>(infoIAPProduct);
		}

		if (info.KeyExists(infoTabType))
		{
			tabType = info.TryGet<StoreMain.TabType>(infoTabType);
		}

		switch (mode)
		{
			// offerData has the static type OffersData, so the call on the next line binds to the
			// OffersData overload of Populate, while the else branch passes an object and binds to
			// the overload that accepts tiles.
			case StoreConfirmMode.OFFER:
				if (offerData != null)
				{
					Populate(tabType, cb, offerData, iapproduct);
				}
				else
				{
					Populate(tabType, cb, cbParam, iapproduct);
				}
				break;
			case StoreConfirmMode.CONVERSION:
				// ShowMultiConvertModal is the only shown caller that fills infoMultiConvert;
				// without that key, the single conversion path is taken with whatever storeData
				// was supplied.
				if (multiConvert != null)
				{
					PopulateMultiConvertConfirmModal(cb, cbParam, multiConvert, iapproduct);
				}
				else
				{
					PopulateConversionItemConfirmModal(cb, cbParam, storeData, iapproduct);
				}
				break;
		}

		return base.PushRoutine(info);
	}

	public override IEnumerator PopRoutine()
	{
		return base.PopRoutine();
	}

	/// <summary>
	/// Queues the offer layout for a parameter of any type, usually a store tile, which SetupUI
	/// later inspects to choose between offer, cash and gold layouts.
	/// </summary>
	public static void Show(StoreMain.TabType tabType, System.Action<bool, System.Object> cb, object cbParam, KFFIAPProduct iapproduct = null)
	{
		ScreenInfo info = new ScreenInfo();
		info.Add(infoMode, StoreConfirmMode.OFFER);
		info.Add(infoCallback, cb);
		info.Add(infoCallbackParams, cbParam);
		info.Add(infoIAPProduct, iapproduct);
		info.Add(infoTabType, tabType);
		MisaFen.Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>(prefabName), info);
	}

	/// <summary>
	/// Saves the caller's callback, parameter and product, then lets SetupUI choose the layout from
	/// the type of cbParam.
	/// </summary>
	public void Populate(StoreMain.TabType tabType, System.Action<bool, System.Object> cb, object cbParam, KFFIAPProduct iapproduct = null)
	{
		callback = cb;
		callbackParam = cbParam;
		iapProduct = iapproduct;

		SetupUI(tabType, cbParam);

		confirmModalOpen = true;
	}

  /// <summary>
  /// Records the interaction with OffersDataManager before building the layout, and stores the
  /// offer itself as the callback parameter.
  /// </summary>
  public void Populate(StoreMain.TabType tabType, System.Action<bool, object> cb, OffersData _offer_data, KFFIAPProduct iapproduct = null)
  {
    if (_offer_data != null)
    {
      DataManager<OffersDataManager,OffersData>.Instance.OfferInteracted(_offer_data);
    }
    callback = cb;
    callbackParam = _offer_data;
    iapProduct = iapproduct;

    SetupUI(tabType, _offer_data);

    confirmModalOpen = true;
  }

  
	public static void Show(StoreMain.TabType tabType, System.Action<bool, object> cb, OffersData _offer_data, KFFIAPProduct iapproduct = null)
	{
		ScreenInfo info = new ScreenInfo();
		info.Add(infoMode, StoreConfirmMode.OFFER);
		info.Add(infoCallback, cb);
		info.Add(infoOfferData, _offer_data);
		info.Add(infoIAPProduct, iapproduct);
		info.Add(infoTabType, tabType);
		MisaFen.Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>(prefabName), info);
	}

	/// <summary>
	/// No tab type is stored here, so PushRoutine keeps its None default; the conversion population
	/// methods set the Gold tab themselves.
	/// </summary>
	public static void ShowConversionItemConfirmModal(System.Action<bool, System.Object> cb, object cbParam, StoreData _data, KFFIAPProduct iapproduct = null)
	{
		ScreenInfo info = new ScreenInfo();
		info.Add(infoMode, StoreConfirmMode.CONVERSION);
		info.Add(infoCallback, cb);
		info.Add(infoCallbackParams, cbParam);
		info.Add(infoStoreData, _data);
		info.Add(infoIAPProduct, iapproduct);
		MisaFen.Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>(prefabName), info);
	}

	public static void ShowMultiConvertModal(System.Action<bool, System.Object> cb, object cbParam, Dictionary<StoreData, int> _data, KFFIAPProduct iapproduct = null)
	{
		ScreenInfo info = new ScreenInfo();
		info.Add(infoMode, StoreConfirmMode.CONVERSION);
		info.Add(infoCallback, cb);
		info.Add(infoCallbackParams, cbParam);
		info.Add(infoMultiConvert, _data);
		info.Add(infoIAPProduct, iapproduct);
		MisaFen.Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>(prefabName), info);
	}

	/// <summary>
	/// Fills the gold modal for several conversions at once. For each entry it adds
	/// CurrencyCountFrom × multiple to the total cost; with entries (50 ×2) and (20 ×3) the total
	/// is 100 + 60 = 160. A dictionary with exactly one entry reuses the single conversion image
	/// and description, while larger ones clone a tile per entry. An empty dictionary leaves the
	/// cost at 0 and the frame unbuilt by the loop.
	/// </summary>
	private void PopulateMultiConvertConfirmModal(System.Action<bool,System.Object> cb, object cbParam, Dictionary<StoreData, int> dict, KFFIAPProduct iapproduct = null)
	{
		callback = cb;
		callbackParam = cbParam;
		iapProduct = iapproduct;

		currentStoreTile = null;
		currentTabType = StoreMain.TabType.Gold;

		multiConvertData = dict;

		// Hidden first and turned back on inside the loop only when the dictionary has a single
		// entry.
		if (GoldImage != null)
		{
			GoldImage.gameObject.SetActive(false);
		}

		if (GoldDescriptionText != null)
		{
			GoldDescriptionText.text = LORNETIALocalization.Get("!!SIM_MULTI_CONVERT_DESC");
		}

		MultiPurchaseItemsGroup.SetActive(true);

		multiConvertHCCost = 0;

		foreach (KeyValuePair<StoreData, int> pair in multiConvertData)
		{
			StoreData data = pair.Key;
			int multiple = pair.Value;

			multiConvertHCCost += (data.CurrencyCountFrom * multiple);

			RewardEntry reward = data.CurrencyConvertToReward;

			if (multiConvertData.Count == 1)
			{
				if (GoldImage != null)
				{
					GoldImage.gameObject.SetActive(true);
					LoadSpriteToImage(GoldImage, reward.LoadItemTextureToImage);
				}

				if (GoldDescriptionText != null)
				{
					GoldDescriptionText.text = GetCurrencyConversionDescriptionText(data, multiple);
				}

				// With a single entry the frame title is that package's localized name; with
				// several entries, each iteration sets the same shared title.
				SetupPopupFrameGold(LORNETIALocalization.Get(data.Name));
			}
			else
			{
				StoreMultiConvertTile tile = MultiPurchaseItemsGroup.InstantiateAsChild(MultiPurchaseTileTemplate).GetComponent<StoreMultiConvertTile>();

				if (reward != null)
				{
					LoadSpriteToImage(tile.ItemImage, reward.LoadItemTextureToImage);
				}

				tile.ItemDescription.text = GetCurrencyConversionDescriptionText(data, multiple);

				SetupPopupFrameGold(LORNETIALocalization.Get("!!SIM_MULTI_CONVERT_TITLE"));
			}

			// Sends one open event per conversion, with item index -1 because no store tile is
			// associated with a multi-convert request.
			WPAnalyticsManager.Instance.TrackProposal_Gold(data, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.open, -1, data.UpsellText, data.Description);
		}

		// Deactivated only after the loop, so the template is still active when each clone is
		// made.
		MultiPurchaseTileTemplate.gameObject.SetActive(false);

		if (GoldHCCostText != null)
		{
			GoldHCCostText.text = multiConvertHCCost.ToString();
		}

		if (GoldConfirmButtonText != null)
		{
			GoldConfirmButtonText.text = LORNETIALocalization.Get("!!SIM_MULTI_CONVERT_BUTTON");
		}

		// Shows the find button for every multi-convert request while FindEngagementCurrencies is
		// enabled, without the item filter used by the single conversion path.
		if (MisaFen.Singleton<UIManager>.Instance.FindEngagementCurrencies)
		{
			FindObject.SetActive(true);
		}

		// Determine whether to display cash as currency
		if (CashImage != null && LootInfoController.bSimPurchase)
		{
			CashImage.gameObject.SetActive(true);
			LootInfoController.bSimPurchase = false;
		}

		confirmModalOpen = true;

		SetTabVisibility(currentTabType);
	}

	/// <summary>
	/// Fills the gold modal for one conversion package. A StoreTile passed as cbParam becomes
	/// currentStoreTile so analytics can report its item index, and any other parameter leaves it
	/// null and the index -1.
	/// </summary>
	private void PopulateConversionItemConfirmModal(System.Action<bool,object> cb, object cbParam, StoreData _data, KFFIAPProduct iapproduct = null)
	{
		callback = cb;
		callbackParam = cbParam;
		iapProduct = iapproduct;

		currentStoreTile = cbParam as StoreTile;
		currentTabType = StoreMain.TabType.Gold;

		storeData = _data;

		if (GoldDescriptionText != null)
		{
			GoldDescriptionText.text = GetCurrencyConversionDescriptionText(storeData);
		}

		if (GoldHCCostText != null)
		{
			// The cost is stored in multiConvertHCCost only when the cost label exists;
			// OnClickGoldBuy's single package path reads storeData.CurrencyCountFrom directly
			// instead.
			multiConvertHCCost = storeData.CurrencyCountFrom;
			GoldHCCostText.text = multiConvertHCCost.ToString();
		}

		if (GoldSCCostText != null)
		{
			GoldSCCostText.text = storeData.CurrencyCountTo.ToString();
		}

		if (GoldImage != null)
		{
			RewardEntry reward = storeData.CurrencyConvertToReward;
			if (reward != null)
			{
				LoadSpriteToImage(GoldImage, reward.LoadItemTextureToImage);
			}
		}

		if (GoldConfirmButtonText != null)
		{
			GoldConfirmButtonText.text = storeData.ConfirmButtonText;
		}

		if (_data != null)
		{
			int itemIndex = (currentStoreTile != null) ? currentStoreTile.itemIndex : -1;
		    WPAnalyticsManager.Instance.TrackProposal_Gold(storeData, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.open, itemIndex, storeData.UpsellText, storeData.Description);

			// Only conversions to these three item IDs show the find button in the single package
			// layout.
			if (MisaFen.Singleton<UIManager>.Instance.FindEngagementCurrencies)
			{
				string cID = storeData.CurrencyConvertToReward.GetItemID();
				if (cID == "HealthPack" ||
					cID == "SimTicket" ||
					cID == "FightCardGenericTicket")
				{
					FindObject.SetActive(true);
				}
			}
		}

		SetupPopupFrameGold(storeData.Name);
		confirmModalOpen = true;

		SetTabVisibility(currentTabType);
	}

	/// <summary>
	/// Fills the four placeholders of the shared conversion text. Both amounts are scaled by
	/// multiple: CurrencyCountFrom 100, CurrencyCountTo 500 and multiple 3 give 300 and 1500. A
	/// currency ID with no CurrencyData entry leaves its name placeholder replaced by an empty
	/// string.
	/// </summary>
	private string GetCurrencyConversionDescriptionText(StoreData _data, int multiple = 1)
	{
		string description = LORNETIALocalization.Get("!!CURRENCY_CONVERT_COMMON");
		string currencyString = string.Empty;

		CurrencyData currencyData = null;

		description = description.Replace("<currency_from_amount>", (_data.CurrencyCountFrom * multiple).ToString());
		description = description.Replace("<currency_to_amount>", (_data.CurrencyCountTo * multiple).ToString());

		currencyData = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(_data.CurrencyConvertFrom);
		if (currencyData != null)
		{
			currencyString = currencyData.CurrencyName;
		}

		description = description.Replace("<currency_from>", currencyString);

		currencyString = string.Empty;
		currencyData = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(_data.CurrencyConvertTo);
		if (currencyData != null)
		{
			currencyString = currencyData.CurrencyName;
		}

		description = description.Replace("<currency_to>", currencyString);

		return description;
	}

	/// <summary>
	/// Converts the tab enum to an index into modalRoots by subtracting one, so a tab whose value
	/// is 3 activates the third root, GoldModalObject, and hides the other two. A value with no
	/// matching index hides all three, while ScreenMainRoot is still turned on.
	/// </summary>
	private void SetTabVisibility(StoreMain.TabType _tabType)
	{
		int activeIndex = (int)_tabType - 1;
		if (modalRoots != null)
		{
			for (int i = 0; i < modalRoots.Length; ++i)
			{
				GameObject modalRoot = modalRoots[i];
				if (modalRoot != null)
				{
					modalRoot.SetActive(i == activeIndex);
				}
			}
		}

		if (ScreenMainRoot != null)
		{
			ScreenMainRoot.SetActive(true);
		}
	}

	/// <summary>
	/// Hides the whole screen root, the counterpart of the activation at the end of
	/// SetTabVisibility.
	/// </summary>
	private void HideDoneCallback()
	{
		if (ScreenMainRoot != null)
		{
			ScreenMainRoot.SetActive(false);
		}
	}

	/// <summary>
	/// Acts only when iapProduct is set, either passed in by the caller or returned by the product
	/// lookup in GetProductInfoCallback. Until then a tap only flags the store to repopulate and
	/// the popup stays open.
	/// </summary>
	public void OnClickOffersBuy()
	{
		StoreMain.RepopulateOnFocus(true);

		if (iapProduct != null)
		{
			if (callback != null)
			{
				callback(true, callbackParam);
			}

			if (offersData != null)
			{
				int itemIndex = (currentStoreTile != null) ? currentStoreTile.itemIndex : -1;
				int a, b;
				GetOfferTimes(out a, out b);
				WPAnalyticsManager.Instance.TrackProposal_Offer(offersData, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.accept, itemIndex, offersData.StoreItemTagline, offersData.Description, a, b);
			}

			Back();
		}
	}

	/// <summary>
	/// Also reached from the offers frame's close button and from UpdateOfferTimerText when the
	/// time-left query returns false. It reports a decline with the current offer times before
	/// calling Back.
	/// </summary>
	public void OnClickOffersClose()
	{
		int itemIndex = (currentStoreTile != null) ? currentStoreTile.itemIndex : -1;

		if (callback != null)
		{
			callback(false, callbackParam);
		}

		int _a, _b;
		GetOfferTimes(out _a, out _b);
		WPAnalyticsManager.Instance.TrackProposal_Offer(offersData, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.decline, itemIndex, offersData.StoreItemTagline, offersData.Description, _a, _b);
		Back();
	}

	/// <summary>
	/// The accept event is sent only when no callback is set; with a callback, only the callback
	/// runs before Back.
	/// </summary>
	public void OnClickCashBuy()
	{
		StoreMain.RepopulateOnFocus(true);

		if (callback != null)
		{
			callback(true, callbackParam);
		}
		else if (storeData != null)
		{
			int itemIndex = (currentStoreTile != null) ? currentStoreTile.itemIndex : -1;
			WPAnalyticsManager.Instance.TrackProposal_Cash(storeData, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.accept, itemIndex, storeData.UpsellText, storeData.Description);
		}
		Back();
	}

	/// <summary>
	/// Mirrors OnClickCashBuy: the callback gets false, and the decline event is sent only when
	/// there is no callback. Only a StoreCashTile supplies an item index here.
	/// </summary>
	public void OnClickCashClose()
	{
		if (callback != null)
		{
			callback(false, callbackParam);
		}
		else if (storeData != null)
		{
			StoreCashTile cashTile = currentStoreTile as StoreCashTile;
			int itemIndex = (cashTile != null) ? cashTile.itemIndex : -1;
			WPAnalyticsManager.Instance.TrackProposal_Cash(storeData, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.decline, itemIndex, storeData.UpsellText, storeData.Description);
		}

		Back();
	}

	/// <summary>
	/// Checks the player's hard currency against the cost before accepting. When it is short, a
	/// purchase prompt opens with this same method as its action and PreventTweens is set, which
	/// OnFocus clears again. When the balance covers the cost, it flags the store to repopulate,
	/// invokes the callback with true, sends an accept event per conversion and calls Back.
	/// </summary>
	public void OnClickGoldBuy()
	{
		if (multiConvertData != null)
		{
			if (MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HardCurrency < multiConvertHCCost)
			{
				MisaFen.Singleton<SimplePopupController>.Instance.ShowHardCurrencyPurchasePrompt(string.Empty, MisaFen.LORNETIALocalization.Get("!!SIM_MULTI_CONVERT_INSUFFICIENT_HC"), multiConvertHCCost, OnClickGoldBuy, true, string.Empty, new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.roster, "revive"));
				PreventTweens = true;
			}
			else
			{
				StoreMain.RepopulateOnFocus(true);

				if (callback != null)
				{
					callback(true, callbackParam);
				}

				foreach (KeyValuePair<StoreData, int> pair in multiConvertData)
				{
					WPAnalyticsManager.Instance.TrackProposal_Gold(pair.Key, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.accept, -1);
				}

				Back();
			}
		}
		else
		{
			// For a single package the comparison uses CurrencyCountFrom; a balance of 40 against
			// a cost of 50 opens the prompt, with <cost>, <currency>, <cost2> and <currency2>
			// filled from the package.
			if(MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HardCurrency < storeData.CurrencyCountFrom)
			{
				string title = LORNETIALocalization.Get("!!SIM_GET_TICKETS_TITLE");
				string desc = LORNETIALocalization.Get("!!SIM_GET_TICKETS_PURCHASE_DESC");
				desc = desc.Replace("<cost>", storeData.CurrencyCountFrom.ToString());
				desc = desc.Replace("<currency>", LORNETIALocalization.Get(storeData.CurrencyConvertFrom));
				desc = desc.Replace("<cost2>", storeData.CurrencyCountTo.ToString());
				desc = desc.Replace("<currency2>", LORNETIALocalization.Get(storeData.CurrencyConvertTo));

				MisaFen.Singleton<SimplePopupController>.Instance.ShowHardCurrencyPurchasePrompt(desc, LORNETIALocalization.Get("!!CURRENCY_CASH_SIM_TICKET_PURCHASE"), storeData.CurrencyCountFrom, OnClickGoldBuy, true, title, new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.roster, "revive"));
				PreventTweens = true;
			}
			else
			{
				StoreMain.RepopulateOnFocus(true);

				if (callback != null)
				{
					callback(true, callbackParam);
				}

				if (storeData != null)
				{
					int itemIndex = (currentStoreTile != null) ? currentStoreTile.itemIndex : -1;
				    WPAnalyticsManager.Instance.TrackProposal_Gold(storeData, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.accept, itemIndex);
				}

				Back();
			}
		}
	}

	/// <summary>
	/// Queues the find item screen with the target reward, as a list of every conversion's reward
	/// in the multi-convert case or as the single package's reward otherwise. It does nothing while
	/// FindEngagementCurrencies is off.
	/// </summary>
	public void OnClickGoldFind()
	{
		if (MisaFen.Singleton<UIManager>.Instance.FindEngagementCurrencies)
		{
			ScreenInfo info = new ScreenInfo();

			if (multiConvertData != null)
			{
				info.Add("target_currencyList", multiConvertData.Select(d => d.Key.CurrencyConvertToReward).ToList());
			}
			else
			{
				info.Add("target_currency", storeData.CurrencyConvertToReward);
			}

			MisaFen.Singleton<UIManager>.Instance.QueuePush("frontEnd_find_item", info);
		}
	}

	/// <summary>
	/// Invokes the callback with false, then sends a decline event only for a single package; a
	/// multi-convert close sends no analytics.
	/// </summary>
	public void OnClickGoldClose()
	{
		if (callback != null)
		{
			callback(false, callbackParam);
		}
		if (multiConvertData != null)
		{
		}
		else if (storeData != null)
		{
			int itemIndex = (currentStoreTile != null) ? currentStoreTile.itemIndex : -1;
			WPAnalyticsManager.Instance.TrackProposal_Gold(storeData, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.decline, itemIndex);
		}

		Back();
	}

	/// <summary>
	/// Chooses the layout from the runtime type of param: a StoreOfferTile or an OffersData gives
	/// the offer layout, a StoreCashTile the cash layout and a StoreGoldTile the gold layout. Any
	/// other value leaves every layout untouched.
	/// </summary>
	private void SetupUI(StoreMain.TabType tabType, object param)
	{
		StoreOfferTile offerTile = param as StoreOfferTile;
		if (offerTile != null)
		{
			currentStoreTile = offerTile;
			offersData = offerTile.offersData;
		}
		else
		{
			offersData = param as OffersData;
		}

		if (offersData != null)
		{
			storeData = null;
			// The offer's HardCurrencyPackageID links it to a StoreData currency package, which
			// supplies the first featured slot and the product ID for pricing; storeData is
			// cleared first so an earlier package is not reused.
			if (offersData != null && DataManager<StoreDataManager, StoreData>.Instance.ContainsKey(offersData.HardCurrencyPackageID))
			{
				storeData = DataManager<StoreDataManager, StoreData>.Instance.GetData(offersData.HardCurrencyPackageID);
			}

     		// Start and end dates come only from a tile; an offer passed as plain OffersData has
     		// no end date here, so UpdateOfferTimerText hides the timer.
     		offerStartDate = (offerTile == null) ? null : offerTile.startDate;
      		offerEndDate = (offerTile == null) ? null : offerTile.endDate;

			if (OfferLimitText != null)
			{
				OfferLimitText.gameObject.SetActive(offersData.ShowStock);
				// A stock of exactly 1 shows the one-time text; any other value shows current and
				// maximum stock, e.g. 2 and 5.
				OfferLimitText.text = (offersData.Stock == 1) ? LORNETIALocalization.Get("!!STORE_ONE_TIME") : string.Format(LORNETIALocalization.Get("!!STORE_STOCK_AVAILABLE"), offersData.Stock.ToString(), offersData.StockMax.ToString());
			}

			if (OfferTitleText != null)
			{
				OfferTitleText.text = offersData != null ? offersData.StoreItemName : string.Empty;
			}

			if (OfferTaglineText != null)
			{
				OfferTaglineText.text = offersData != null ? offersData.StoreItemTagline : string.Empty;
			}

			if (OfferDescriptionText != null)
			{
				OfferDescriptionText.text = offersData != null ? offersData.StoreItemDescription : string.Empty;
			}

			offerFeatItem1.Reset();
			offerFeatItem2.Reset();

			if (OfferBuyButtonIcon != null)
			{
				OfferBuyButtonIcon.SetActive(true);
			}

			if (OfferBuyButtonText != null)
			{
				OfferBuyButtonText.text = LORNETIALocalization.Get("!!BUTTON_BUY");
			}

			// Removes the bonus and gift tiles cloned for the previous offer before new ones are
			// added.
			for (int i = 0; i < bonusTiles.Count; ++i)
			{
				GameObject go = bonusTiles[i];
				if (go != null)
				{
					GameObject.Destroy(go);
				}
			}
			bonusTiles.Clear();

			if (includesBonusContent != null)
			{
				// More than two bonuses means some go to the grid, so the extra content marker and
				// scrolling are enabled only in that case.
				includesBonusContent.SetActive(offersData.Bonuses.Length > 2);
			}

			if (OffersScrollRect != null)
			{
				OffersScrollRect.enabled = offersData.Bonuses.Length > 2;
			}

			int rewardsIndex = 0;

			RewardsForFeaturedSlots = new RewardEntry[2];

			// Stays true when there is no currency package with a positive amount; the first
			// featured slot then holds a bonus instead of the package.
			bool placeholderFeat = true;
			if (storeData != null && storeData.CurrencyCountTo > 0)
			{
				placeholderFeat = false;
				if (offerFeatItem1.description != null)
				{
					offerFeatItem1.description.text = (storeData != null) ? storeData.GetBenefitCurrencyName() : string.Empty;
				}

				bool imageSet = false;
				if (offerFeatItem1.image != null)
				{
					imageSet = storeData != null && !string.IsNullOrEmpty(storeData.PackageImage);
					offerFeatItem1.image.enabled = imageSet;
					if (imageSet)
					{
						LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(storeData.PackageImage,offerFeatItem1.image);
					}
				}

				int resourceAmount = 0;
				if (offerFeatItem1.count != null)
				{
					resourceAmount = (storeData != null) ? storeData.CurrencyCountTo : 0;
					offerFeatItem1.count.enabled = resourceAmount > 0;
					offerFeatItem1.count.text = LORNETIALocalization.GetFormattedNumber(resourceAmount);
				}

				// The package enters the tappable reward list only when both its image and its
				// amount are shown. An ArgumentException from building the entry is caught, and
				// that slot stays free for a bonus.
				if (imageSet && resourceAmount > 0 && rewardsIndex < RewardsForFeaturedSlots.Length)
				{
					try
					{
						RewardEntry rewardEntry = new RewardEntry(storeData.CurrencyConvertTo, resourceAmount, 0, -1,
							                          PosterUsageType.None, 0, false);
						RewardsForFeaturedSlots[rewardsIndex++] = rewardEntry;
					}
					catch (ArgumentException)
					{
					}
				}
			}

			DestroyIcons();

			if (bonusItem1Root != null)
			{
				// The second featured slot's root is shown only when a bonus will fill it: at
				// least two bonuses without a package, or at least one with a package.
				bonusItem1Root.SetActive(offersData.Bonuses.Length > (placeholderFeat ? 1 : 0));
			}

			for (int i = 0; i < offersData.Bonuses.Length; ++i)
			{
				RewardEntry reward = offersData.Bonuses[i];

				// Bonuses fill whatever featured reward slots remain, in order, so OnTap on a slot
				// opens the reward that slot displays.
				if (rewardsIndex < RewardsForFeaturedSlots.Length)
				{
					RewardsForFeaturedSlots[rewardsIndex++] = reward;
				}

				// Without a package, bonus 0 goes to featured slot 1 and bonus 1 to slot 2; with a
				// package, bonus 0 goes to slot 2. Every other bonus becomes a grid tile, so with
				// a package and three bonuses, bonuses 1 and 2 land in the grid.
				if (i == 0 || (i == 1 && placeholderFeat))
				{
					OfferFeatItem facet = (i == 0 && placeholderFeat) ? offerFeatItem1 : offerFeatItem2;

					if (facet.description != null)
					{
						facet.description.text = (reward != null) ? LORNETIALocalization.Get(reward.GetItemName()) : string.Empty;
					}

					if (facet.image != null)
					{
						facet.image.enabled = false;

						if (reward != null && reward.ItemRewarded != null)
						{
							LoadSpriteToImage(facet.image, reward.LoadItemTextureToImage);
							SetupPosterStars(reward,facet.rarityStarGroup,facet.rarityStars);
						}
					}

					if (facet.count != null)
					{
						int resourceAmount = (reward != null) ? reward.Amount : 0;
						// A bonus count is shown only above 1, while the package count on slot 1
						// is shown for any positive amount.
						facet.count.enabled = resourceAmount > 1;

						if (resourceAmount > 1)
						{
							facet.count.text = LORNETIALocalization.GetFormattedNumber(resourceAmount);
						}
					}
				}
				else if (BonusItemPrefab != null && BonusItemGrid != null)
				{
					GameObject bonusItem = BonusItemGrid.transform.InstantiateAsChild(BonusItemPrefab);
					if (bonusItem != null)
					{
						bonusTiles.Add(bonusItem);
						StoreOfferBonusTile bonusTile = bonusItem.GetComponent(typeof(StoreOfferBonusTile)) as StoreOfferBonusTile;
						if (bonusTile != null)
						{
							bonusTile.Populate(reward);
						}
					}
				}
			}

			// Gifts always go to the grid, after the bonuses, and are marked with the faction
			// bonus label.
			for (int i = 0; i < offersData.gifts.Length; ++i)
			{
				RewardEntry reward = offersData.gifts[i];

				if(BonusItemPrefab != null && BonusItemGrid != null)
				{
					GameObject bonusItem = BonusItemGrid.transform.InstantiateAsChild(BonusItemPrefab);
					if (bonusItem != null)
					{
						bonusTiles.Add(bonusItem);
						StoreOfferBonusTile bonusTile = bonusItem.GetComponent(typeof(StoreOfferBonusTile)) as StoreOfferBonusTile;
						if (bonusTile != null)
						{
							bonusTile.Populate(reward);
							bonusTile.SetFactionBonusLabel(true);
						}
					}
				}
			}

			// When no product was supplied, the price is requested from the IAP manager by the
			// package's product ID and applied when it arrives. Otherwise the existing product is
			// applied at once; a null product leaves the generic buy label and icon.
			if (iapProduct == null && storeData != null && !string.IsNullOrEmpty(storeData.ProductID))
			{
				LORNETIASingleton<WPIAPManager>.Instance.GetProductInfoWithCallback(storeData.ProductID, GetProductInfoCallback);
			}
			else
			{
				GetProductInfoCallback(iapProduct);
			}

			if (offersData != null)
			{
				int a, b;
				GetOfferTimes(out a, out b);

				int itemIndex = (offerTile != null) ? offerTile.itemIndex : -1;
			    WPAnalyticsManager.Instance.TrackProposal_Offer(offersData, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.open, itemIndex, offersData.StoreItemTagline, offersData.Description, a, b);
			}

			if (OffersScrollRect != null)
			{
				// Input stays locked until ScrollToTopCoroutine unlocks it after resetting the
				// scroll position.
				InputLock.Lock();
				StartCoroutine(ScrollToTopCoroutine(OffersScrollRect));
			}

			UpdateOfferTimerText();
			SetTabVisibility(StoreMain.TabType.Offers);

			string titleText = offersData != null ? offersData.StoreItemName : string.Empty;
			SetupPopupFrameOffers(titleText);
		}
		else
		{
			// Implicit Unity bool conversion, so a destroyed tile counts as absent as well as a
			// null or different type.
			StoreCashTile cashTile = param as StoreCashTile;
			if (cashTile)
			{
				currentStoreTile = cashTile;

				StoreData data = cashTile != null ? DataManager<StoreDataManager, StoreData>.Instance.GetData(cashTile.packageID) : null;

				if (CashTitleText != null)
				{
					CashTitleText.text = data != null ? data.Name : string.Empty;
				}

				if (CashTaglineText != null)
				{
					CashTaglineText.text = data != null ? data.Tagline : string.Empty;
				}

				if (CashBodyText != null)
				{
					CashBodyText.text = data != null ? LORNETIALocalization.GetFormattedNumber(data.CurrencyCountTo) : string.Empty;
				}

				if (CashBuyButtonText != null)
				{
					// The buy button copies the price label already shown on the tile.
					CashBuyButtonText.text = cashTile != null ? cashTile.CostLabel.text : "--";
				}

				if (data != null)
				{
					int itemIndex = (cashTile != null) ? cashTile.itemIndex : -1;
				    WPAnalyticsManager.Instance.TrackProposal_Cash(data, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.open, itemIndex, data.UpsellText, data.Description);
				}

				SetTabVisibility(StoreMain.TabType.Cash);

				string titleText = data != null ? data.Name : string.Empty;
				SetupPopupFrameCash(titleText);
			}
			else
			{
				StoreGoldTile goldTile = param as StoreGoldTile;
				if (goldTile)
				{
					currentStoreTile = goldTile;

					// The gold layout copies its cost, reward, title and image from the tile's own
					// labels and sprite, and takes only the description and button text from the
					// package data.
					StoreData data = goldTile != null ? DataManager<StoreDataManager, StoreData>.Instance.GetData(goldTile.packageID) : null;

					if (GoldTitleText != null)
					{
						GoldTitleText.text = goldTile != null ? goldTile.ProductName.text : string.Empty;
					}

					if (GoldDescriptionText != null)
					{
						GoldDescriptionText.text = GetCurrencyConversionDescriptionText(data);
					}

					if (GoldHCCostText != null)
					{
						GoldHCCostText.text = goldTile != null ? goldTile.CostLabel.text : string.Empty;
					}

					if (GoldSCCostText != null)
					{
						GoldSCCostText.text = goldTile != null ? goldTile.RewardLabel.text : string.Empty;
					}

					if (GoldImage != null)
					{
						SetSprite(GoldImage, goldTile != null ? goldTile.GoldImage.sprite : null);
					}

					if (GoldConfirmButtonText != null)
					{
						GoldConfirmButtonText.text = data != null ? data.ConfirmButtonText : string.Empty;
					}

					int itemIndex = (goldTile != null) ? goldTile.itemIndex : -1;
					if (data != null)
					{
						WPAnalyticsManager.Instance.TrackProposal_Gold(data, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.open, itemIndex, data.UpsellText, data.Description);
					}

					SetTabVisibility(StoreMain.TabType.Gold);

					string titleText = goldTile != null ? goldTile.ProductName.text : string.Empty;
					SetupPopupFrameGold(titleText);
				}
			}
		}
	}


	/// <summary>
	/// Creates the frame once and wires its close button to OnClickOffersClose. Every call then
	/// updates the title and replays the show tween. The cash and gold versions below follow the
	/// same pattern with their own roots and close handlers.
	/// </summary>
	private void SetupPopupFrameOffers(string titleText = "")
	{
		if (popupFrameOffers == null)
		{
			popupFrameOffers = PopupFrameController.CreatePopupFrame(frameRootOffers, contentRootOffers, string.Empty, true, "frontEnd_popupFrame", null, 400f);
			popupFrameOffers.onClickClose = OnClickOffersClose;
			popupFrameOffers.contentRoot.SetActive(true);
		}

		if (popupFrameOffers != null)
		{
			popupFrameOffers.ChangeTitleText(titleText);
			popupFrameOffers.showPopupTween.Play();
		}

		offerFrameOn = true;
	}

	private void SetupPopupFrameCash(string titleText = "")
	{
		if (popupFrameCash == null)
		{
			popupFrameCash = PopupFrameController.CreatePopupFrame(frameRootCash, contentRootCash, string.Empty, true, "frontEnd_popupFrame", null, 400f);
			popupFrameCash.onClickClose = OnClickCashClose;
			popupFrameCash.contentRoot.SetActive(true);
		}

		if (popupFrameCash != null)
		{
			popupFrameCash.ChangeTitleText(titleText);
			popupFrameCash.showPopupTween.Play();
		}

		cashFrameOn = true;
	}

	private void SetupPopupFrameGold(string titleText = "")
	{
		if (popupFrameGold == null)
		{
			popupFrameGold = PopupFrameController.CreatePopupFrame(frameRootGold, contentRootGold, string.Empty, true, "frontEnd_popupFrame", null, 400f);
			popupFrameGold.onClickClose = OnClickGoldClose;
			popupFrameGold.contentRoot.SetActive(true);
		}

		if (popupFrameGold != null)
		{
			popupFrameGold.ChangeTitleText(titleText);
			popupFrameGold.showPopupTween.Play();
		}

		goldFrameOn = true;
	}

	/// <summary>
	/// Opens the reward behind a featured slot; an index past the array or an empty slot does
	/// nothing.
	/// </summary>
	public void OnTap(int _slot_index)
	{
		if (_slot_index >= RewardsForFeaturedSlots.Length)
		{
			return;
		}
		if (RewardsForFeaturedSlots[_slot_index] == null)
		{
			return;
		}
		InventoryModalsScript.ShowReward(RewardsForFeaturedSlots[_slot_index], true);
	}

	/// <summary>
	/// Waits one frame before moving to the top; a normalized vertical position of 1 is the top of
	/// the content. The unlock runs even when scrollRect is null, so it always pairs with the lock
	/// taken in SetupUI.
	/// </summary>
	private IEnumerator ScrollToTopCoroutine(ScrollRect scrollRect)
	{
		if (scrollRect != null)
		{
			yield return null;
			scrollRect.verticalNormalizedPosition = 1.0f;
		}
		InputLock.Unlock();
	}

	/// <summary>
	/// A product replaces the buy icon with its formatted price and becomes the product
	/// OnClickOffersBuy requires; a null product changes nothing.
	/// </summary>
	private void GetProductInfoCallback(KFFIAPProduct product)
	{
		if (product != null)
		{
			iapProduct = product;
			if (OfferBuyButtonIcon != null)
			{
				OfferBuyButtonIcon.SetActive(false);
			}
			if (OfferBuyButtonText != null)
			{
				OfferBuyButtonText.text = product.priceFormatted;
			}
		}
	}

	private void DestroyIcons()
	{
		for (int i = 0; i < icons.Count; ++i)
		{
			GameObject go = icons[i];
			if (go != null)
			{
				GameObject.Destroy(go);
			}
		}
		icons.Clear();
	}

	/// <summary>
	/// These two wrappers pass the shared originalImageSizes cache to StoreMain's helpers, so sizes
	/// are tracked per Image across every layout.
	/// </summary>
	private void SetSprite(Image image, Sprite sprite)
	{
		StoreMain.SetSprite(image, sprite, ref originalImageSizes);
	}

	private void LoadSpriteToImage(Image image, System.Action<Image, System.Action<string, Texture, object>, object> loadSpriteFunction)
	{
		StoreMain.LoadSpriteToImage(image, loadSpriteFunction, ref originalImageSizes);
	}

	/// <summary>
	/// Derives the initial and remaining offer times from the stored start and end dates; these two
	/// numbers go with every offer analytics event.
	/// </summary>
	public void GetOfferTimes(out int timeInitial, out int timeRemaining)
	{
		OffersData.GetOfferTimes(offerStartDate, offerEndDate, out timeInitial, out timeRemaining);
	}

	/// <summary>
	/// Runs every frame from Update. With an end date, the timer shows the remaining time as a
	/// season days string, or the offer is closed as declined when the time-left query returns
	/// false. Without one, the timer root is hidden.
	/// </summary>
	private void UpdateOfferTimerText()
	{
		if (OfferTimerText != null)
		{
   			if (offerEndDate != null)
			{
				int days, hours, minutes, seconds;
				bool bTimeExpired = GetTimeLeft(out days, out hours, out minutes, out seconds);

				if (!bTimeExpired)
				{
					OnClickOffersClose();
				}
				else
				{
					// Recombines the split parts into seconds; 1 day, 2 hours, 3 minutes and 4
					// seconds gives 93784.
					System.TimeSpan ts = new System.TimeSpan(days, hours, minutes, seconds);
					int totalSeconds = (int)ts.TotalSeconds;

					OfferTimerText.text = PlayerInfoScript.BuildSeasonDaysString(totalSeconds);

					if (offerTimerRoot != null)
					{
						offerTimerRoot.SetActive(true);
					}
				}
			}
			else if (offerTimerRoot != null)
			{
				offerTimerRoot.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Without offer data, the stored end date is used, and no end date reports zeros with true.
	/// With offer data, the offer's own expiration time is used instead of offerEndDate.
	/// </summary>
	private bool GetTimeLeft(out int days, out int hours, out int minutes, out int seconds)
	{
		if (offersData == null)
		{
			if (offerEndDate != null)
			{
				return StoreMain.GetTimeLeft(offerEndDate.Value, out days, out hours, out minutes, out seconds);
			}
			else
			{
				days = 0;
				hours = 0;
				minutes = 0;
				seconds = 0;
				return true;
			}
		}

		DateTime endTime = offersData.GetExpirationTime().Value;
		bool result = StoreMain.GetTimeLeft(endTime, out days, out hours, out minutes, out seconds);

		return result;
	}

	void Update()
	{
		UpdateOfferTimerText();
	}

	/// <summary>
	/// Shows rarity stars only for a reward whose item is a poster with a wrestler to recruit.
	/// Otherwise the star group keeps the hidden state set by OfferFeatItem.Reset.
	/// </summary>
	public static void SetupPosterStars(RewardEntry entry, GameObject rarityStarGroup, GameObject[] rarityStars)
	{
		if (entry != null && entry.ItemRewarded != null &&
			entry.ItemRewarded.Poster != null &&
			entry.ItemRewarded.Poster.WrestlerToRecruit != null &&
			rarityStarGroup != null && rarityStars != null)
		{
			int rarity = entry.ItemRewarded.Poster.Rarity;
			rarityStarGroup.SetActive(true);

			WrestlerTileScript.SetRarityStars(rarity, rarityStars);
		}
	}
}
