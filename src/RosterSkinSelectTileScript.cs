/*
 * A roster tile that shows one skin visual for a wrestler and decides whether that skin is owned,
 * buyable, obtainable from a loot event or unavailable. Clicks are routed to equipping,
 * purchasing, loot or info flows. Populate clears the tile, loads the icon and looks up the skin
 * data plus any matching active offer and loot event. It subscribes to new-skin stack changes and
 * passes the stack type to OnNewSkinStackChanged, which sets the lock and new icons and then
 * buttonState. Update refreshes the skin-shard cost every frame and starts or stops a looping
 * shimmer to follow isSelected. Reset runs before each reuse and on destroy, releasing the
 * subscription, the image load and any input lock.
 */
#pragma warning disable 0108
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;
using TMPro;

public class RosterSkinSelectTileScript : MonoBehaviour
{
	[SerializeField] private Image skinImage;
	[SerializeField] private Transform skinItemScaleRoot;
	[SerializeField] private GameObject selectedGlow;
	[SerializeField] private GameObject unavailableButton;
	[SerializeField] private GameObject lootButton;
	[Space]
	[SerializeField] private GameObject unlockButton;
	[SerializeField] private Image unlockCurrencyIcon;
	[SerializeField] private LORNETIATextMeshProUGUI unlockCost;
	[SerializeField] Color enoughSkinCurrencyColor = Color.green;
	[SerializeField] Color notEnoughSkinCurrencyColor = Color.red;
	[Space]
	[SerializeField] private GameObject lockIcon;
	[SerializeField] private GameObject stackIcon;
	[SerializeField] private LORNETIATextMeshProUGUI stackLabel;
	[Space]
	[SerializeField] private UITweenController shimmerTween;
	[SerializeField] private UITweenController onClickTween;

	private enum ButtonState
	{
		Acquired,
		Unavailable,
		Purchasable,
		GetInLoot
	}
	private ButtonState _buttonState;
	/// <summary>
	/// The setter first hides all three buttons so only the one for the new state ends up visible;
	/// Acquired leaves them all hidden.
	/// </summary>
	private ButtonState buttonState
	{
		get
		{
			return _buttonState;
		}
		set
		{
			_buttonState = value;
			unavailableButton.SetActive(false);
			lootButton.SetActive(false);
			unlockButton.SetActive(false);

			switch (_buttonState)
			{
				case ButtonState.Acquired:
					break;

				case ButtonState.Unavailable:
					unavailableButton.SetActive(true);
					break;

				case ButtonState.Purchasable:
					unlockButton.SetActive(true);
					CurrencyData currency = skin.Currency;
					int cost = skin.Cost;
					// Without an offer, the price is the skin's own currency cost. With an offer,
					// the label stays empty until the store product info callback supplies the
					// formatted cash price.
					if (getInStoreOffer == null) //normal skin, currency
					{
						unlockCurrencyIcon.gameObject.SetActive(true);
						LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(currency.IconTexture, unlockCurrencyIcon, disableProgressBar:true);
						
						//update unlock cost
						if (currency.CurrencyCategory == CurrencyCategoryEnum.SkinShardToken)
							UpdateUnlockCostInSkinCurrency();
						else
							unlockCost.text = cost.ToString();
					}
					else //offer, cash
					{
						unlockCurrencyIcon.gameObject.SetActive(false);
						unlockCost.text = string.Empty;
						
						//get cash price from product ID
						StoreData storeData = StoreDataManager.Instance.GetData (getInStoreOffer.HardCurrencyPackageID);
						WPIAPManager.Instance.GetProductInfoWithCallback(storeData.ProductID, delegate(KFFIAPProduct m) {
							unlockCost.text = m.priceFormatted;
						});
					}
					break;

				case ButtonState.GetInLoot:
					lootButton.SetActive(true);
					break;
			}

			// The scale depends on both the state and the selection, so it is recomputed after
			// every state change.
			UpdateButtonScale();
		}
	}

	public SkinVisualData skinVisual
	{
		get;
		private set;
	}
	
	/// <summary>
	/// The setter only toggles the glow; shimmer is started or stopped by Update polling this flag.
	/// </summary>
	public bool isSelected
	{
		get
		{
			return _isSelected;
		}
		set
		{
			_isSelected = value;
			selectedGlow.SetActive(_isSelected);
		}
	}
	
	void Start()
	{
		stackLabel.gameObject.SetActive(false);
	}

	void Update()
	{
		// The player's skin-shard balance can change while the tile is visible, so the
		// balance/cost label is rebuilt each frame. UpdateUnlockCostInSkinCurrency ignores other
		// currencies, so soft, hard and offer prices keep their text.
		if (buttonState == ButtonState.Purchasable)
		{
			UpdateUnlockCostInSkinCurrency();
		}
		
		if (isSelected)
		{
			// shimmerCo is non-null while a shimmer chain is running; starting one only when it is
			// null keeps each tile to a single chain.
			if (shimmerCo == null)
			{
				ContinueShimmer();
			}
		}
		else
		{
			if (shimmerCo != null)
			{
				StopShimmering();
			}
		}
	}

	void OnDestroy()
	{
		Reset();
	}
	
	void Reset()
	{
		CancelSkinImageLoad();
		
		// The unsubscribe needs the current skin's ID, so it must happen before skin is cleared
		// below.
		if (NewSkinsStackManager.Instance != null && skin != null)
		{
			NewSkinsStackManager.Instance.UnsubscribeFromChanged(skin.ID, OnNewSkinStackChanged);
		}

		// Stopping the spawn coroutine skips its own Unlock, so the lock taken in
		// SpawnWrestlerModel is released here instead.
		if (spawnWrestlerModalCoroutine != null)
		{
			StopCoroutine(spawnWrestlerModalCoroutine);
			InputLock.Unlock();
		}

		onPurchasedCallback = null;
		onSelectedCallback = null;
		skin = null;
		getInLootEvent = null;
		getInStoreOffer = null;
	}
	
	System.Action<RosterSkinSelectTileScript> onPurchasedCallback = null;
	System.Action<RosterSkinSelectTileScript> onSelectedCallback = null;
	WrestlerItem wrestler;
	SkinData skin;
	/// <summary>
	/// -1 means no load is pending; CancelSkinImageLoad resets it to this.
	/// </summary>
	int skinImageLoadId = -1;
	GachaEventData getInLootEvent;
	OffersData getInStoreOffer;

	/// <summary>
	/// Safe to call repeatedly on the same tile, because Reset drops the previous skin's
	/// subscription, load and callbacks first.
	/// </summary>
	public void Populate(WrestlerItem wrestler, SkinVisualData skinVisual, System.Action<RosterSkinSelectTileScript> onClickCallback = null, System.Action<RosterSkinSelectTileScript> onPurchasedCallback = null)
	{
		Reset();
		this.wrestler = wrestler;
		this.skinVisual = skinVisual;
		this.onSelectedCallback = onClickCallback;
		this.onPurchasedCallback = onPurchasedCallback;
		
		skinImageLoadId = LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(skinVisual.SkinIcon, skinImage, disableProgressBar:true);

		// Passing None hides both icons, and UpdateSkinSelectState then picks Acquired for the
		// default visual.
		if (IsSkinVisualDefault())
		{
			//if this is the default skin visual that is not tied to any skin, this can never be "new" so we just show it as whatever it should look like
			OnNewSkinStackChanged(SkinStackType.None);
		}
		else
		{
			// A null result falls to the Locked call below, which shows the lock icon and sets the
			// Unavailable state.
			skin = SkinDataManager.Instance.Find(skinVisual);
			if (skin != null)
			{
				getInLootEvent = FindSkinInLoot(skin.ID);
				getInStoreOffer = FindSkinInOffer(skin.ID);

				//listen for updates with NewSkinsStackManager
				NewSkinsStackManager.Instance.SubscribeToChanged(skin.ID, OnNewSkinStackChanged);

				SkinStackType stackType = NewSkinsStackManager.Instance.GetStackType(skin.ID);
				OnNewSkinStackChanged(stackType);
			}
			else
			{
				//default skin shouldn't ever show up, so if we can't find it in the skin database it is because the db does not know about a custom skin that
				//shows up in an event and is part of some skin visual group
				OnNewSkinStackChanged(SkinStackType.Locked);
			}
		}
	}

	bool IsSkinVisualDefault()
	{
		//default I don't care it's "purchasable" or not, you just own it
		return wrestler.Form.SSGroup.DefaultSkinVisualID == skinVisual.ID;
	}
	
	/// <summary>
	/// Branch order matters. The first branch catches a null skin before the second reads skin.ID.
	/// A skin that is owned but whose stack is Locked falls through to Purchasable. A skin with
	/// both a currency and a loot event shows as Purchasable because that check comes first.
	/// </summary>
	void UpdateSkinSelectState(SkinStackType stackType)
	{
		if (!IsSkinVisualDefault() && skin == null)
		{
			//not default, but no skin data -> shouldn't be purchasable! (EVENT SKIN)
			buttonState = ButtonState.Unavailable;
		}
		else if (IsSkinVisualDefault() || (wrestler.acquiredSkinIDs.Contains(skin.ID) && stackType != SkinStackType.Locked))
		{
			//default or acquired and unlocked
			buttonState = ButtonState.Acquired;
		}
		else if (skin.Currency != null || getInStoreOffer != null) //available for purchase with either premium or soft currency or via an offer
		{
			buttonState = ButtonState.Purchasable;
		}
		else if (getInLootEvent != null) //event skin visual for gacha
		{
			buttonState = ButtonState.GetInLoot;
		}
		else //all other skins that aren't purchasable in FE
		{
			buttonState = ButtonState.Unavailable;
		}
	}
	
	/// <summary>
	/// Shows balance over cost, coloured by affordability: with cost 50 and balance 30 the text is
	/// "30/50", with 30 in the not-enough colour.
	/// </summary>
	void UpdateUnlockCostInSkinCurrency()
	{
		if (skin != null && skin.Currency != null && skin.Currency.CurrencyCategory == CurrencyCategoryEnum.SkinShardToken) //skin shard
		{
			CurrencyData currency = skin.Currency;
			int cost = skin.Cost;
			int currencyAmount = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(currency.ID);

			//update unlock cost
			Color color = (currencyAmount >= cost) ? enoughSkinCurrencyColor : notEnoughSkinCurrencyColor;

			//format such that the R, G, B value is converted to a hex string
			unlockCost.text = string.Format("<color=#{0}>{1}</color>/{2}", color.ToHexString(), currencyAmount, cost);
		}
	}
	
	///iterates through valid offers and checks all their reward entries for a match with this skin
	static OffersData FindSkinInOffer(string skinId)
	{
		// Returns the first active offer whose bonus rewards include this skin and whose
		// hard-currency package has store data with a product ID; otherwise it returns null.
		List<OffersData> offers = OffersDataManager.Instance.GetDatabase ();
		foreach (OffersData o in offers) 
		{
			if (!o.IsActive())
				continue;

			foreach(RewardEntry r in o.bonuses)
			{
				if (r.ItemRewarded.Skin != null && r.ItemRewarded.Skin.ID == skinId)
				{
					//ensure there's a hardcurrencypackage that exists
					if (StoreDataManager.Instance.ContainsKey(o.HardCurrencyPackageID))
					{
						StoreData sd = StoreDataManager.Instance.GetData(o.HardCurrencyPackageID);
						if (sd != null && !string.IsNullOrEmpty(sd.ProductID))
						{
							return o;
						}
					}
				}
			}
		}
		return null;
	}

	static GachaEventData FindSkinInLoot(string skinId)
	{
		// The first available loot event that contains the skin wins; with none, the result is
		// null.
		List<GachaEventStatus> lootEvents = GachaMainController.GetAvailableLootEvents(false);
		foreach (GachaEventStatus lootEvent in lootEvents)
		{
			GachaEventData lootEventData = lootEvent.Event;

			if (lootEventData.ContainsSkin(skinId))
			{
				return lootEventData;
			}
		}
		return null;
	}

	/// <summary>
	/// Locked shows the lock icon, New shows the stack icon, and any other type hides both. Every
	/// path then re-evaluates the button state, so a change pushed by the stack manager also
	/// updates the buttons.
	/// </summary>
	void OnNewSkinStackChanged(SkinStackType stackType)
	{
		switch (stackType)
		{
			case SkinStackType.Locked:
				lockIcon.SetActive(true);
				stackIcon.SetActive(false);
				break;
			case SkinStackType.New:
				lockIcon.SetActive(false);
				stackIcon.SetActive(true);
				break;
			default:
				lockIcon.SetActive(false);
				stackIcon.SetActive(false);
				break;
		}
		UpdateSkinSelectState(stackType);
	}
	
	void CancelSkinImageLoad()
	{
		// Stops any pending icon load for this tile and removes its loading indicator from the
		// image.
		LORNETIAResourceManager.Instance.StopLoadResourceCoroutine(skinImageLoadId);
		LORNETIAResourceManager.Instance.RemoveOdlLoadingIcon(skinImage);
		skinImageLoadId = -1;
	}

	/// <summary>
	/// Ignored when this visual is already equipped or a model spawn is still running. The skin is
	/// equipped at once, and the selection callback fires straight away in both rendering paths,
	/// not after the model finishes spawning.
	/// </summary>
	public void OnClick()
	{
		if (wrestler.EquipedSkinVisual == skinVisual || spawnWrestlerModalCoroutine != null)
			return;

		if (wrestler.IsSkinLocked)
		{
			Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!SKINS_SUPERSTAR_LOCKED_TITLE"), LORNETIALocalization.Get("!!SKINS_SUPERSTAR_LOCKED_BODY"));
			return;
		}

		if (onClickTween != null)
		{
			onClickTween.Play ();
		}

		if (shimmerTween != null)
		{
			shimmerTween.Play ();
		}
		
		wrestler.EquipSkin (skinVisual.ID);

		int n = 0;
		
		//update render on useless skin switches if low device
		if (KFFLODManager.IsLowEndDevice() && Singleton<FrontEndWrestlerController>.Instance.EnableLowResSprites)
		{
			RosterSuperstarHubController hub = Singleton<UIManager>.Instance.GetScreen<RosterSuperstarHubController>();
			if (hub != null)
			{
				hub.SpawnWrestler2dSprite(wrestler);
			}
		}
		else
		{
			spawnWrestlerModalCoroutine = StartCoroutine (SpawnWrestlerModel (wrestler, n));
		}

		if (onSelectedCallback != null)
		{
			onSelectedCallback(this);
		}
	}
	
	Coroutine spawnWrestlerModalCoroutine = null;

	IEnumerator SpawnWrestlerModel(WrestlerItem wrestler, int n)
	{
		// Input stays locked until the model spawn finishes. The non-null coroutine field also
		// makes OnClick return early, so repeated taps cannot start a second spawn.
		InputLock.Lock ();
		yield return StartCoroutine (Singleton<FrontEndWrestlerController>.Instance.SpawnWrestlerModel (wrestler: wrestler, n: n));
		spawnWrestlerModalCoroutine = null;
		InputLock.Unlock ();
	}

	///triggers the onclick but for unavailable skins
	public void OnClickUnavailable()
	{
		// Opens the skin modal in Unavailable mode with the wrestler, the visual and a localized
		// explanation.
		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
		info.Add("mode", SkinModalController.Mode.Unavailable);
		info.Add("wrestler", wrestler);
		info.Add("skinVisual", skinVisual);
		info.Add("skinDesc", LORNETIALocalization.Get("!!SKINS_UNAVAILABLE"));

		Singleton<UIManager>.Instance.QueuePush("frontEnd_skin_modal", info);
	}
	
	///triggers the onclick but for loot skins 
	public void OnClickLoot()
	{
		// The loot button is only shown in the GetInLoot state, which is chosen only when
		// getInLootEvent is set. The "<gacha>" placeholder in the localized text is replaced with
		// the event name.
		string skinDesc = LORNETIALocalization.Get("!!SKINS_LOOT_REDIRECT").Replace("<gacha>", getInLootEvent.Name);

		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
		info.Add("mode", SkinModalController.Mode.Loot);
		info.Add("wrestler", wrestler);
		info.Add("skinVisual", skinVisual);
		info.Add("skinDesc", skinDesc);
		// The tile itself is passed so the modal can call back into it.
		info.Add("skinSelectTile", this);
		
		Singleton<UIManager>.Instance.QueuePush("frontEnd_skin_modal", info);
	}
	
	///calls to skin modal's lootclicked to generally close the modal
	public void OnClickLootConfirmed()
	{
		if (getInLootEvent == null)
			return;
		
		//download gacha details first if we haven't downloaded details for it yet
		GachaDetailInfo gacha = GachaManager.Instance.Exist(getInLootEvent.ID);
		if (gacha == null)
		{
			GachaManager.Instance.GetGachaDetails(OnGetGachaDetails);
		}
		else
		{
			OnGetGachaDetails(true, null);
		}
	}
	
	void OnGetGachaDetails(bool success, Dictionary<string, object> dict)
	{
		if (!success)
			return;
		
		// The event is looked up again after the download; if it is still missing, or the download
		// failed, no jump happens.
		GachaDetailInfo gacha = GachaManager.Instance.Exist(getInLootEvent.ID);
		if (gacha != null)
		{
			DeepLinkManager.Instance.JumpToGacha(gacha.ID);
			DeepLinkManager.Instance.StartDeepLinkJump();
		}
	}
	
	/// <summary>
	/// A skin with its own currency either opens the purchase modal or, when the balance is short,
	/// a shortfall flow chosen by currency. Skin shards open an upsell, flagged premium for the
	/// "SkinShardPremium" ID. Hard currency offers a cash pack for the difference. Soft currency
	/// shows a not-enough popup. Other currencies do nothing. Skins sold through an offer open the
	/// store's offer modal.
	/// </summary>
	public void OnClickUnlock()
	{
		if (skin.Currency != null)
		{
			int playerCurrencyAmount = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(skin.Currency.ID);
			
			///if currency not enough
			if (playerCurrencyAmount < skin.Cost)
			{
				if (skin.Currency.CurrencyCategory == CurrencyCategoryEnum.SkinShardToken)
				{
					UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
					info.Add("cost", skin.Cost);
					if (skin.Currency.ID == "SkinShardPremium")
						info.Add("isPremium", true);
					else
						info.Add("isPremium", false);
					
					Singleton<UIManager>.Instance.QueuePush("frontEnd_skin_upsell", info);
				}
				else if (skin.Currency.ID == "HardCurrency")
				{
					string message = LORNETIALocalization.Get("!!CURRENCY_CASH_FACTION_TOKEN_PURCHASE");
					message = message.Replace("<currency>", skin.Currency.CurrencyName);
					
					//cash popup
					WPAnalyticsManager.ProposalContext proposal = new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.roster, "purchase_skin");
					// With cost 500 and balance 320, the cash pack offer covers 180. Confirming
					// that offer retries the purchase through OnClickUnlockConfirmed.
					int hardCurrencyDiff = skin.Cost - playerCurrencyAmount;
					
					StorePackOfferPopup.ShowCashPackOffer(hardCurrencyDiff, message, ()=>OnClickUnlockConfirmed(), proposal);
				}
				else if (skin.Currency.ID == "SoftCurrency")
				{
					Singleton<SimplePopupController>.Instance.ShowNotEnoughSoftCurrency (
						LORNETIALocalization.Get("!!NEED_MONEY_DESCRIPTION"),
						skin.Cost,
						isPersistent: true,
						titleTerm: LORNETIALocalization.Get("!!NEED_MONEY_TITLE")
					);
				}
				
			}
			else ///else have enough currency to purchase
			{
				UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
				info.Add("mode", SkinModalController.Mode.Purchase);
				info.Add("wrestler", wrestler);
				info.Add("skinVisual", skinVisual);
				info.Add("skinCurrencyIcon", skin.Currency.IconTexture);
				// Passes the label's current text, which for skin shards is the coloured
				// balance/cost markup built each frame.
				info.Add("skinCost", unlockCost.text);
				info.Add("skinSelectTile", this);
				
				Singleton<UIManager>.Instance.QueuePush("frontEnd_skin_modal", info);
			}
		}
		else if (getInStoreOffer != null)
		{
			StoreMain.OpenOfferModal(getInStoreOffer.ID);
		}
	}
	
	/// <summary>
	/// Requires skin.Currency to be set. The UI is blocked until the PURCHASE_ITEM reply arrives,
	/// and that block is registered before the operation executes.
	/// </summary>
	public void OnClickUnlockConfirmed()
	{
		//spends currency to unlock
		TFServerOp op = Multiplayer.Multiplayer.PurchaseItem (Singleton<SessionManager>.Instance.theSession, skin.Currency.ID, skin.Cost.ToString(), skin.ID, PurchaseItemCallback );
		
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.PURCHASE_ITEM, null, op);
		op.Execute ();
	}
	
	/// <summary>
	/// A failed purchase does nothing here, so no purchase callback is fired.
	/// </summary>
	void PurchaseItemCallback( bool success, Dictionary<string, object> dict )
	{
		if (success)
		{
			StartCoroutine(CloseSkinModal());
		}
	}
	
	/// <summary>
	/// Invokes the purchase callback on its first step and then ends.
	/// </summary>
	IEnumerator CloseSkinModal()
	{
		if (onPurchasedCallback != null)
		{
			onPurchasedCallback(this);
		}
		yield break;
	}

	Coroutine shimmerCo;

	/// <summary>
	/// Each cycle waits a random 2 to 6 seconds, plays the shimmer tween, waits 0.333 seconds and
	/// then chains the next cycle. A selected tile therefore shimmers about every 2.3 to 6.3
	/// seconds.
	/// </summary>
	void ContinueShimmer()
	{
		float delay = UnityEngine.Random.Range(minDelay, maxDelay);
		shimmerCo = StartCoroutine(ShimmerSequence(delay));

		UpdateButtonScale();
	}

	/// <summary>
	/// Also called from inside ShimmerSequence, where it stops the running coroutine and clears the
	/// field so Update can restart it later.
	/// </summary>
	void StopShimmering()
	{
		if (shimmerCo != null)
		{
			StopCoroutine(shimmerCo);
		}

		shimmerCo = null;

		UpdateButtonScale();
	}

	IEnumerator ShimmerSequence(float startDelay)
	{
		yield return new WaitForSeconds(startDelay);

		// Rechecked after the delay, because the tile may have been deselected while waiting.
		if (!isSelected)
		{
			StopShimmering();
			yield break;
		}

		if (shimmerTween != null)
		{
			shimmerTween.Play();
		}

		yield return new WaitForSeconds(0.333f);

		if (isSelected)
		{
			ContinueShimmer();
		}
		else
		{
			StopShimmering();
		}
	}

	/// <summary>
	/// Acquired tiles use 1.0 when selected and 0.95 otherwise; every other state uses 0.8 and
	/// 0.75. The z scale is always 1.
	/// </summary>
	private void UpdateButtonScale()
	{
		if (buttonState == ButtonState.Acquired)
		{
			if (isSelected)
			{
				skinItemScaleRoot.localScale = new Vector3(selectedScaleFactor, selectedScaleFactor, 1.0f);
			}
			else
			{
				skinItemScaleRoot.localScale = new Vector3(unselectedScaleFactor, unselectedScaleFactor, 1.0f);
			}
		}
		else
		{
			if (isSelected)
			{
				skinItemScaleRoot.localScale = new Vector3(selectedLockedScaleFactor, selectedLockedScaleFactor, 1.0f);
			}
			else
			{
				skinItemScaleRoot.localScale = new Vector3(unselectedLockedScaleFactor, unselectedLockedScaleFactor, 1.0f);
			}
		}
	}

	private float selectedScaleFactor = 1.0f;
	private float unselectedScaleFactor = 0.95f;

	private float selectedLockedScaleFactor = 0.8f;
	private float unselectedLockedScaleFactor = 0.75f;

	private float minDelay = 2f;
	private float maxDelay = 6f;

	private bool _isSelected;
}
