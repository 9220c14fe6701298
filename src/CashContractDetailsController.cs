/*
 * Drives a popup that shows a cash contract's schedule: the everyday bag's pooled currency ranges,
 * the bonus items of the first scheduled reward, and the prize of the last one, plus either a buy
 * panel or the player's claim progress. PushRoutine picks the contract from the screen info or
 * falls back to the player's active contract, and reads the panel mode. In Buy mode it registers
 * IAP listeners and requests the product price, then runs Populate before RefreshDisplay. Populate
 * fills listRewardEntry in display order, so OnTapRewardItem indexes and OnClickLastReward's last
 * entry line up with the tapped slots. The price arrives later through GetProductDataCallback,
 * Update keeps the visible timer current, PopRoutine removes the listeners, and a rewarded
 * purchase returns the player to the main menu once input unlocks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;
using TMPro;

/****************************************

  This class controls the screen where the player can see details of a Cash Contract
  1) Scene Bible shows the current contract being promoted in the playerinfo.
  2) Purchase Buttons shows a contract selected by the player, who wants details

****************************************/

public class CashContractDetailsController : PopupContentScreen {
    public const string prefabName = "frontEnd_cash_contract_details";

    public Sprite HardCurrencySpriteForGrabBag;
    public Sprite SoftCurrencySpriteForGrabBag;
    /// <summary>
    /// Spawned by TriggerClaimFX as a child of a bonus item image; when left unassigned,
    /// TriggerClaimFX does nothing.
    /// </summary>
    public GameObject claimFXPrefab;

    [Header("Main Description Group")]
    public GameObject timerObject;
    public LORNETIATextMeshProUGUI mainDescriptionText1;
    public LORNETIATextMeshProUGUI timerText;
    public Image HostIcon;

    [Header("Every Bag Group")]
    public Image[] currencyImages;
    public Image detailsBagImage;
    public LORNETIATextMeshProUGUI[] currencyAmountText;
    public LORNETIATextMeshProUGUI totalBagsCountText;
    public LORNETIATextMeshProUGUI everyBagTitleText;
    public LORNETIATextMeshProUGUI addItemsEveryBagText;
    public LORNETIATextMeshProUGUI everyBagPropositionText;

    [Header("First Bag Group")]
    public Image[] firstBagFeatItemImages;
    public GameObject firstBagEarnedBanner;
    public LORNETIATextMeshProUGUI[] firstBagFeatItemAmountsText;
    public LORNETIATextMeshProUGUI firstBagTitle;
    public LORNETIATextMeshProUGUI firstBagPropositionText;
    /// <summary>
    /// Played once at least one bag is claimed: animated after the intro when arriving from grab
    /// bags with exactly one claim, otherwise jumped straight to its end.
    /// </summary>
    public UITweenController firstBagFeatItemsCollectedTween;

    [Header("Last Bag Group")]
    public Image lastBagFeatItemImage;
    public GameObject lastBagEarnedBanner;
    public LORNETIATextMeshProUGUI lastBagFeatItemAmountText;
    public LORNETIATextMeshProUGUI lastBagTitle;
    public LORNETIATextMeshProUGUI lastBagPropositionText;
    public UITweenController lastBagFeatItemCollectedTween;
    public GameObject lastRewardPosterFX;
    public Button lastRewardButton;

    [Header("Bottom Panel Group")]
    public GameObject buyButtonObject;
    public GameObject discountTagObject;
    public LORNETIATextMeshProUGUI buyCostText;
    public LORNETIATextMeshProUGUI bagsOpenedText;
    public LORNETIATextMeshProUGUI discountText;

    /// <summary>
    /// Read from the fromGBModal key; only affects whether the first-bag tween is animated or
    /// snapped to its final state.
    /// </summary>
    bool mEnteredFromGrabBags;
    /// <summary>
    /// Buy shows the buy button, price and discount timer for mCurrentDisplayingContract;
    /// ShowActiveContract shows claim progress from the player's active contract instead. Stays Buy
    /// until PushRoutine reads the key.
    /// </summary>
    ContractDetailPanelMode mPanelMode = ContractDetailPanelMode.Buy;
    /// <summary>
    /// Assigned in PushRoutine; the populate helpers and PopulateSpeechText read it without a null
    /// check.
    /// </summary>
    CashContractData mCurrentDisplayingContract;//if not null, this is what is displayed, otherwise.

    // buying
    System.Action<bool, object> mOnClick = null;
    object mOnClickParam = null;
    /// <summary>
    /// Its HardCurrencyPackageID locates the store product both when requesting data and when
    /// matching the callback; GetOfferTimes falls back to it when the click param is not a
    /// StoreOfferTile.
    /// </summary>
    OffersData mOffer = null;
    /// <summary>
    /// Stays null until GetProductDataCallback finds a match; while null the price text is empty
    /// and OnClickBuy does nothing.
    /// </summary>
    KFFIAPProduct mIapProduct = null;

    /// <summary>
    /// True only when the contract's DiscountText is non-empty and not "0%"; drives the discount
    /// tag and the renewal timer in Buy mode.
    /// </summary>
    bool mIsDiscount;
    WPAnalyticsManager.ProposalContext analyticsProposalContext = new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.store, "store");

    /// <summary>
    /// Filled by Populate in this order: contract currency, one entry per pool, the first reward's
    /// bonus items, the last reward's first bonus item. With two pools and two first-reward items
    /// that gives indices 0 to 5, shifted down if the currency entry is dropped as invalid.
    /// </summary>
    List<RewardEntry> listRewardEntry = new List<RewardEntry>();

    public override void Setup() {
        base.Setup();
    }

    /// <summary>
    /// Has no yield, so all the setup below runs as soon as it is called, and only the base
    /// enumerator it returns is iterated.
    /// </summary>
    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info) {
        mPanelMode = info.TryGet<ContractDetailPanelMode>(UIScreen.ScreenInfo.Key.panel_mode);
        mEnteredFromGrabBags = (info.TryGet<bool>(UIScreen.ScreenInfo.Key.fromGBModal));
        mCurrentDisplayingContract = info.TryGet<CashContractData>(UIScreen.ScreenInfo.Key.contract_data);
        // No contract in the screen info means the player's active contract is shown; both may be
        // null.
        if (mCurrentDisplayingContract == null) {
            WPPlayerData.WPCashContract activeContract = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CashContract;  //if we are getting to the contract from the "view schedule" in bible, then we want to display the contract being promoted, not the current one.
            mCurrentDisplayingContract= (activeContract != null)? activeContract.data : null;
        }

        // Recomputed only when a contract is found; otherwise the flag keeps its previous value.
        if(mCurrentDisplayingContract!=null)
           mIsDiscount = (mCurrentDisplayingContract.DiscountText != "0%") && !string.IsNullOrEmpty(mCurrentDisplayingContract.DiscountText);

        // Relies on mPanelMode already being set, and must come before GetProductData so
        // onReceivedProductData has its handler when the product data comes back.
        AddPurchaseListeners();
        // Cleared so a price from an earlier push is not shown or used for buying before this
        // offer's product arrives.
        mIapProduct = null;

        if (mPanelMode == ContractDetailPanelMode.Buy) {
            mOnClick = info.TryGet<System.Action<bool, object>>(UIScreen.ScreenInfo.Key.onclick);
            mOnClickParam = info.TryGet<object>(UIScreen.ScreenInfo.Key.onclick_param);

            mOffer = info.TryGet<OffersData>(UIScreen.ScreenInfo.Key.offer_data);
            if (mOffer != null) {
                GetProductData(mOffer);
            }
        }
        else {
            mOnClick = null;
            mOnClickParam = null;
        }

        base.SetTitle("!!NAV_TITLE_CASHCONTRACTS");
        // Populate runs first because RefreshDisplay's speech text and last-bonus check read the
        // contract state it prepares; Populate also replaces the generic title above with the
        // contract name.
        Populate();
        RefreshDisplay();

        return base.PushRoutine(info);
    }


    /// <summary>
    /// Requests data for at most one product, the store entry behind the offer's package id;
    /// nothing is requested when the store has no such entry.
    /// </summary>
    void GetProductData(OffersData offer) {
        List<string> ids = new List<string>();
        StoreData product = DataManager<StoreDataManager, StoreData>.Instance.GetData(offer.HardCurrencyPackageID);
        if (product != null) {
            ids.Add(product.ProductID);
        }
        if (ids.Count > 0) {
            WPIAPManager.Instance.GetAllProductData(ids);
        }
    }

    void CurrencyRewardedCallback(bool isCurrentPurchase) {

        // Prunes the player's valid cash contract offers before leaving the screen.
        MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ValidCashContractOffers.RemoveOffersForOwnedTokens();
        //the player must go back to the main menu so that offers get validated in GetMajorBonusOffer.
        //if he rewinds before the reward tweens are done, he misses the offer validation done in  ShowContractBeingPromotedIfAny
        StartCoroutine(DelayBackToMainMenu());
    }

    /// <summary>
    /// Ignores the list when no offer is set, as in ShowActiveContract mode or a Buy push without
    /// offer_data, and ignores products whose id differs from the offer's store ProductID.
    /// </summary>
    void GetProductDataCallback(List<KFFIAPProduct> productList, string err ) {
        if (productList != null && mOffer != null) {
            StoreData data = DataManager<StoreDataManager, StoreData>.Instance.GetData(mOffer.HardCurrencyPackageID);
            if (data != null) {
                // try finding the product data
                KFFIAPProduct product = productList.Find(p => p.productId == data.ProductID);

                if (product != null) {
                    mIapProduct = product;
                    UpdatePrice();
                }
            }
        }
    }

    /// <summary>
    /// The speech text is rebuilt here because its first format argument is the formatted price.
    /// </summary>
    void UpdatePrice() {
        buyCostText.text = (mIapProduct == null ? string.Empty : mIapProduct.priceFormatted);
        PopulateSpeechText();
    }

    /// <summary>
    /// Polls once per frame until InputLock releases, then opens the main menu tab.
    /// </summary>
    IEnumerator DelayBackToMainMenu() {
        while (InputLock.IsLocked()) {
            yield return null;
        }
        Singleton<BottomMenuController>.Instance.OnClickButton(MenuType.Main);
    }

    /// <summary>
    /// Mirrors AddPurchaseListeners, which subscribes only in Buy mode.
    /// </summary>
    public override IEnumerator PopRoutine() {
        if (mPanelMode == ContractDetailPanelMode.Buy) {
            RemovePurchaseListeners();
        }
        yield return base.PopRoutine();
    }

    void AddPurchaseListeners() {
        if (mPanelMode == ContractDetailPanelMode.Buy) {
            //buy specific handlers
            RemovePurchaseListeners();

            WPIAPManager.Init();
            WPIAPManager iapManager = WPIAPManager.GetInstance(false, null, true);
            iapManager.onCurrencyRewarded += CurrencyRewardedCallback;
            iapManager.onReceivedProductData += GetProductDataCallback;
        }
    }

    void RemovePurchaseListeners() {
        WPIAPManager iapManager = WPIAPManager.GetInstance(false, null, true);
        // Skips unsubscribing when GetInstance returns no usable instance.
        if (iapManager) {
            iapManager.onCurrencyRewarded -= CurrencyRewardedCallback;
            iapManager.onReceivedProductData -= GetProductDataCallback;
        }
    }

    /// <summary>
    /// Clears listRewardEntry and rebuilds it in display order while filling every bag panel;
    /// assumes a contract with at least one scheduled reward.
    /// </summary>
    void Populate() {
        listRewardEntry.Clear();
        CashContractData data = (mCurrentDisplayingContract == null ? MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CashContract.data : mCurrentDisplayingContract);

        // The everyday bag shown is the base bag of the first scheduled reward.
        GrabBagData BaseEveryBag = data.RewardsSchedule[0].BaseBagData;

        PopulateEverydayBag(BaseEveryBag);
        // Passing an empty string fills the title's {0} placeholder with nothing.
        everyBagTitleText.text = string.Format(LORNETIALocalization.Get(data.TitleEveryDrop), string.Empty);
        PopulateEverydayBagDesc();
        // A schedule of 30 rewards shows "x 30".
        totalBagsCountText.text = "x " + data.RewardsSchedule.Count;

        //Handles view of treatment for the first and last bag images (first and last prize adds)

        CashContractData.CashContractReward firstBagContractReward = data.RewardsSchedule[0]; //  we will always will show contents of the first prize in the contract in the surprise bag
        // The image and amount arrays are indexed by the same i, so each bonus item needs a
        // matching UI slot.
        for (int i = 0; i < firstBagContractReward.BonusItems.Count; i++) {
            RewardEntry surpryseBagBonusItem = firstBagContractReward.BonusItems[i];
            surpryseBagBonusItem.LoadItemTextureToImage(firstBagFeatItemImages[i]);

            firstBagFeatItemAmountsText[i].text = surpryseBagBonusItem.Amount.ToString();
            AddRewardEntry(surpryseBagBonusItem);
        }
        firstBagTitle.text = LORNETIALocalization.Get(data.TitleFirstDrop);
        firstBagPropositionText.text = LORNETIALocalization.Get(data.DescriptionFirstDrop);

        //the last bag may have a  texture attribute ( it may already be downloaded)
        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(data.LastBonusTexture, lastBagFeatItemImage);

        {
            // The amount shown under the last bag and the entry added for tapping below both come
            // from the last scheduled reward. Its list must hold at least one item or this index throws.
            RewardEntry lastBagBonusItem = data.RewardsSchedule[data.RewardsSchedule.Count - 1].BonusItems[0];
            lastBagFeatItemAmountText.text = lastBagBonusItem.Amount.ToString();
            lastBagTitle.text = LORNETIALocalization.Get(data.TitleLastDrop);
            lastBagPropositionText.text = LORNETIALocalization.Get(data.DescriptionLastDrop);

            if (data.RewardsSchedule != null && data.RewardsSchedule.Count > 0) {
                CashContractData.CashContractReward lastContractReward = data.RewardsSchedule[data.RewardsSchedule.Count - 1]; //for the last bag screen, we show the big prize associated with the last bag of the contract

                if (lastContractReward.BonusItems != null && lastContractReward.BonusItems.Count > 0) {
                    RewardEntry lastRewardEntry = lastContractReward.BonusItems[0];
                    AddRewardEntry(lastRewardEntry);
                }
            }
            //host icon
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(data.HostIcon, HostIcon);
            // Replaces the navigation title set in PushRoutine with the contract name.
            SetTitle(data.ContractName);

        }
    }
    /// <summary>
    /// Fills the everyday bag panel: one image and amount range per pool, plus reward entries for
    /// tapping, starting with the contract currency.
    /// </summary>
    void PopulateEverydayBag(GrabBagData baseBag) {
        GrabBagInfo grabBagInfo = new GrabBagInfo();
        GrabBag grabBag = new GrabBag(baseBag);

        // let the bag info build the pools (including group pools)
        grabBagInfo.SetAvailableGrabBag(grabBag);

        // Goes through the catching overload, so an invalid currency id adds no entry and every
        // later index moves down by one.
        AddRewardEntry(mCurrentDisplayingContract.Currency.ID, 0);

        if (grabBagInfo.data != null && grabBagInfo.data.BagPoolIDs != null) {

            List<GrabBagInfo.PoolGroup> pools = grabBagInfo.GeneratePool(2);
            for (int i = 0; i < pools.Count; i++) {

                GrabBagInfo.PoolGroup pool = pools[i];
                if (pool != null) {

                    // The first and last items bound the displayed range, assuming the pool's
                    // items are ordered by value.
                    GrabBagInfo.PoolItemData first = pool.items[0];
                    GrabBagInfo.PoolItemData last = pool.items[pool.items.Count - 1];

                    GrabBagMysteryData mysteryData = DataManager<GrabBagMysteryDataManager, GrabBagMysteryData>.Instance.GetMysteryData(pool.type);
                    // A pool's own mystery data takes precedence over the lookup by pool type.
                    if (pool.MysteryData != null)
                        mysteryData = pool.MysteryData;
                    if (mysteryData != null) {
                        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(mysteryData.TextureName, currencyImages[i]);
                    }

                    string str = string.Format(LORNETIALocalization.Get("!!GRAB_BAG_POOL_ITEM_GENERIC"), first.val, last.val);
                    // Equal bounds, such as 25 and 25, show just "25" instead of the localized
                    // range.
                    if (last.val == first.val) {
                        str = first.val.ToString();
                    }

                    currencyAmountText[i].text = str;

                    // One entry per non-null pool, using its first item with amount 0; a null pool
                    // adds none and shifts later tap indices.
                    AddRewardEntry(pool.items[0].inventory, 0);
                }
            }
        }

        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(mCurrentDisplayingContract.DetailsBagImage, detailsBagImage);
    }

    /// <summary>
    /// An ArgumentException from the RewardEntry constructor drops the entry silently.
    /// </summary>
    void AddRewardEntry(string _reward_id, int _amount) {
        try {
            RewardEntry reward_entry = new RewardEntry(_reward_id, _amount);
            listRewardEntry.Add(reward_entry);
        }
        catch( System.ArgumentException ) {
            // filter out invalid reward
            return;
        }
    }

    void AddRewardEntry(RewardEntry _reward) {
        listRewardEntry.Add(_reward);
    }

    /// <summary>
    /// Unlike the string overload, this one has no catch, so a constructor exception propagates to
    /// the caller.
    /// </summary>
    void AddRewardEntry(InventoryItem _reward, int _amount) {
        RewardEntry reward_entry = new RewardEntry(_reward, _amount);
        listRewardEntry.Add(reward_entry);
    }

    /// <summary>
    /// Shows nothing when the index is past the end of the list or its slot is null.
    /// </summary>
    public void OnTapRewardItem( int _n ) {
        if (_n < listRewardEntry.Count && listRewardEntry[_n] != null) {
            InventoryModalsScript.ShowReward(listRewardEntry[_n]);
        }
    }

    /// <summary>
    /// Totals each pool's first value over the whole schedule: a value of 20 with 30 bags shows
    /// "600". Format arguments are {0} first total, {1} its item name, {2} second total, {3} its
    /// name, {4} bag count; a missing pool shows "?".
    /// </summary>
    void PopulateEverydayBagDesc() { //Puts the text in the description box with the description how many times you can open? and the values and currency names.

        int NumberOfBags = mCurrentDisplayingContract.RewardsSchedule.Count;

        List<GrabBagInfo.PoolItemData> EverydayBagContentsStrings = GetBagContentsStrings();

        string firstBagAssetName =  EverydayBagContentsStrings[0] != null ? EverydayBagContentsStrings[0].inventory.GetItemName() : "?";
        string first = EverydayBagContentsStrings[0] != null ? (EverydayBagContentsStrings[0].val * NumberOfBags).ToString() : "?";

        string secondBagAssetName = EverydayBagContentsStrings[1] != null ? EverydayBagContentsStrings[1].inventory.GetItemName() : "?";
        string second = EverydayBagContentsStrings[1] != null ? (EverydayBagContentsStrings[1].val * NumberOfBags).ToString() : "?";

        everyBagPropositionText.text = string.Format(LORNETIALocalization.Get(mCurrentDisplayingContract.DescriptionEveryDrop), first, firstBagAssetName, second, secondBagAssetName, NumberOfBags);

    }

    /// <summary>
    /// Uses per-bag values, not totals, and empty strings for a missing pool. Format arguments are
    /// {0} price, {1} bag count, {2} first value, {3} first name, {4} second value, {5} second
    /// name.
    /// </summary>
    void PopulateSpeechText() //puts text in the speech description box (mainDescriptionText1) on top of the Scene
    {

        // note : price is formatted  like this : R$ - 128,23
        string costGlory = mIapProduct == null ? string.Empty : mIapProduct.priceFormatted;

        string numberOfBags = "" + mCurrentDisplayingContract.RewardsSchedule.Count;

        List<GrabBagInfo.PoolItemData> EverydayBagContentsStrings = GetBagContentsStrings();

        string firstBagAssetName = EverydayBagContentsStrings[0] != null ? EverydayBagContentsStrings[0].inventory.GetItemName() : string.Empty;
        string priceOfFirstBag = EverydayBagContentsStrings[0] != null ? "" + EverydayBagContentsStrings[0].val : string.Empty;

        string secondBagAssetName = EverydayBagContentsStrings[1] != null ? EverydayBagContentsStrings[1].inventory.GetItemName() : string.Empty;
        string priceOfSecondBag = EverydayBagContentsStrings[1] != null ? "" + EverydayBagContentsStrings[1].val : string.Empty;

        mainDescriptionText1.text = string.Format(LORNETIALocalization.Get(mCurrentDisplayingContract.SpeechTextDescription),
            costGlory, numberOfBags, priceOfFirstBag, firstBagAssetName, priceOfSecondBag, secondBagAssetName);
    }

    // this methods peeks  (does NOT  CONSUME) the two first pools  to get the contents of the first pool for the tips dialog annd the SurpriseBag Content displays
    List<GrabBagInfo.PoolItemData> GetBagContentsStrings() {
        // for the biblescreen, we only really need to know what's in the everyday bag ( when the user BUYS and before he claims, we only need to show everyday bag (surprise bag)

        List<GrabBagInfo.PoolItemData> round = new List<GrabBagInfo.PoolItemData>();
        // Seeded with two nulls so callers can always read [0] and [1], even when fewer pools come
        // back.
        round.Add(null); round.Add(null);

        GrabBagInfo bagInfo = new GrabBagInfo();
        // A fresh bag is built from the first reward's base bag on every call, so results do not
        // depend on earlier calls.
        GrabBag grabBag = new GrabBag(mCurrentDisplayingContract.RewardsSchedule[0].BaseBagData);

        // let the bag info build the pools (including group pools)
        bagInfo.SetAvailableGrabBag(grabBag);

        if (bagInfo.data != null && bagInfo.data.BagPoolIDs != null) {

            List<GrabBagInfo.PoolGroup> pools = bagInfo.GeneratePool(2); // we only need to know what's in the everyday bag ( when the user BUYS and before he claims, we need to show everyday bag (surprise bag)
            for (int i = 0; i < pools.Count; i++) {

                GrabBagInfo.PoolGroup pool = pools[i];
                // The pool's first item stands for that pool's contents.
                round[i] = pool.items[0];
            }
        }
        return round;
    }


    /// <summary>
    /// Switches the bottom panel and timer for the current mode, then updates the last-bonus poster
    /// effect.
    /// </summary>
    void RefreshDisplay() {
        buyButtonObject.SetActive(mPanelMode == ContractDetailPanelMode.Buy);

        bagsOpenedText.gameObject.SetActive(true);
        discountTagObject.SetActive(mIsDiscount);

        if (mPanelMode == ContractDetailPanelMode.Buy) {
            // Returning here also skips RefreshUIForLastBonus at the end.
            if (mCurrentDisplayingContract == null) 
                return;
          
            UpdatePrice();
            discountText.text = mCurrentDisplayingContract.DiscountText;

            if (mIsDiscount) {
                int remainingSecs = (MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ValidCashContractOffers.GetRenewalTimeLeft());
                // The timer is shown only for positive remaining time, since the text built for
                // zero or less would still display.
                timerObject.SetActive((remainingSecs > 0));
                timerText.text = PlayerInfoScript.BuildSeasonDaysString(remainingSecs);
            }
            else {
                //PlayerInfoScript.BuildSeasonDaysString always return <1 day.> if remainingSecs<=0. so, in the case Diff=0, we want to hide it.
                timerObject.SetActive(false);
            }

            bagsOpenedText.text = string.Format(LORNETIALocalization.Get(mCurrentDisplayingContract.TotalBagCountText), mCurrentDisplayingContract.RewardsSchedule.Count.ToString());
            PopulateSpeechText();

        }
        // Reads the player's active contract, not mCurrentDisplayingContract, for claim counts and
        // texts.
        if (mPanelMode == ContractDetailPanelMode.ShowActiveContract) {

            // The discount tag never shows for an active contract, whatever mIsDiscount holds.
            discountTagObject.SetActive(false);

            WPPlayerData.WPCashContract contract = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CashContract;
            {
                bagsOpenedText.text = string.Format(LORNETIALocalization.Get(contract.data.DropReceivedText), contract.BagCountAlreadyClaimed.ToString(), contract.data.RewardsSchedule.Count.ToString()); //Temporarily changed patch N-1024
                {
                    int remainingSecs = contract.GetNextBagAvailableTime();
                    timerText.text = PlayerInfoScript.BuildSeasonDaysString(remainingSecs);

                    if (contract.data.RewardsSchedule.Count == contract.BagCountAlreadyClaimed)  //this means the user has obtained the Grand Prize
                    {
                        timerObject.SetActive(false);
                        mainDescriptionText1.text = LORNETIALocalization.Get(contract.data.SpeechTextFinal);
                    }
                    else
                    {
                        // Names the next bag to come: with 3 bags claimed the text receives "4".
                        mainDescriptionText1.text = string.Format(LORNETIALocalization.Get(contract.data.SpeechTextDropComing), (contract.BagCountAlreadyClaimed + 1).ToString());
                    }

                    // we have collected the first bonuses in the cash contract
                    if (contract.BagCountAlreadyClaimed >= 1) {
                        firstBagPropositionText.text = "";
                        firstBagEarnedBanner.SetActive(true);
                        // Animates only right after arriving from grab bags with exactly one bag
                        // claimed; otherwise Play then ForceEnd show the collected state at once.
                        if (contract.BagCountAlreadyClaimed == 1 && mEnteredFromGrabBags) {
                            StartCoroutine(PlayTweenAfterIntro(firstBagFeatItemsCollectedTween));
                        }
                        else {
                            firstBagFeatItemsCollectedTween.Play();
                            firstBagFeatItemsCollectedTween.ForceEnd();
                        }
                    }

                    // when he has cashed in all of the contract, then we reward him with the 'grandprize'
                    if (contract.BagCountAlreadyClaimed == contract.data.NumDrops) {
                        StartCoroutine(PlayTweenAfterIntro(lastBagFeatItemCollectedTween));
                        lastBagPropositionText.text = "";
                        lastBagEarnedBanner.SetActive(true);
                    }
                }
            }
        }

        RefreshUIForLastBonus();
    }

    /// <summary>
    /// The poster effect shows only when the last reward's bonus item has a Poster.
    /// </summary>
    void RefreshUIForLastBonus() {
        InventoryItem lastBonus = GetLastRewardBonusItem();
        bool hasPoster = lastBonus != null && lastBonus.Poster != null;
        if (lastRewardPosterFX != null) {
            lastRewardPosterFX.SetActive(hasPoster);
        }
    }

    /// <summary>
    /// Waits two frames, then until no intro tween is playing if one is assigned, then a quarter
    /// second before starting the given tween.
    /// </summary>
    IEnumerator PlayTweenAfterIntro(UITweenController playTween) {
        yield return null;
        yield return null;
        if (IntroTween) {
            while (IntroTween.AnyTweenPlaying())
                yield return null;
        }
        yield return new WaitForSeconds(0.25f);
        playTween.Play();
    }

    void Update() {
        //update the time remaining for: the reward cash bonus cycle , or the new promotional
        if (timerObject.activeSelf) {
            WPPlayerData.WPCashContract contract = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CashContract;

            if (mPanelMode == ContractDetailPanelMode.Buy) {
                if (mIsDiscount) {
                    int remainingSecs = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ValidCashContractOffers.GetRenewalTimeLeft();
                    // Exactly zero seconds left clears the text instead of formatting it.
                    timerText.text = remainingSecs == 0 ? string.Empty : PlayerInfoScript.BuildSeasonDaysString(remainingSecs);
                }
            }
            else if (mPanelMode == ContractDetailPanelMode.ShowActiveContract) {
                // ShowActiveContract counts down to the next bag of the player's active contract.
                var remainingSecs = contract.GetNextBagAvailableTime();
                timerText.text = PlayerInfoScript.BuildSeasonDaysString(remainingSecs);
            }
        }
    }

    /// <summary>
    /// Does nothing until the product price has been received; the analytics accept event is sent
    /// only when the click param is a StoreOfferTile.
    /// </summary>
    public void OnClickBuy() {
        if (mIapProduct != null) {
            if (mOnClick != null) {
                mOnClick(true, mOnClickParam);
            }
            
            // if onclick event was called, then we should have been launched by an offer.
            StoreOfferTile storeOffer = mOnClickParam as StoreOfferTile;
            if (storeOffer != null) {
                int timeInitial;
                int timeRemaining;
                string tagline;
                string description;
                GetOfferTimes(out timeInitial, out timeRemaining, out tagline, out description);
                WPAnalyticsManager.Instance.TrackProposal_Offer(storeOffer.offersData, analyticsProposalContext, WPAnalyticsManager.ProposalActionType.accept, storeOffer.itemIndex, tagline, description, timeInitial, timeRemaining);
            }
        }
    }

    /// <summary>
    /// Prefers the offer from the StoreOfferTile click param over mOffer, and updates its schedule
    /// before reading start and end dates.
    /// </summary>
    public void GetOfferTimes(out int timeInitial, out int timeRemaining, out string tagline, out string description) {
        StoreOfferTile storeOffer = mOnClickParam as StoreOfferTile;
        OffersData offersData = mOffer;
        if (storeOffer != null)
            offersData = storeOffer.offersData;
        offersData.UpdateSchedule();
        OffersData.GetOfferTimes(offersData.StartDate, offersData.EndDate, out timeInitial, out timeRemaining);
        tagline = offersData.StoreItemTagline;
        description = offersData.StoreItemDescription;
    }

    /// <summary>
    /// Index 1 and 2 attach the effect to the first and second first-bag item images, 3 to the
    /// last-bag image; any other value spawns nothing.
    /// </summary>
    public void TriggerClaimFX(int index) {
        if (claimFXPrefab == null) {
            return;
        }

        switch (index) {
            case 1:
                firstBagFeatItemImages[0].transform.InstantiateAsChild(claimFXPrefab);
                break;
            case 2:
                firstBagFeatItemImages[1].transform.InstantiateAsChild(claimFXPrefab);
                break;
            case 3:
                lastBagFeatItemImage.transform.InstantiateAsChild(claimFXPrefab);
                break;
        }
    }

    /// <summary>
    /// A last prize that is a bag token opens the info view of the grab bag bought with that
    /// currency; otherwise the last listRewardEntry is shown, which is the last reward's first
    /// bonus item when one was added.
    /// </summary>
    public void OnClickLastReward() {
        bool ShowGrabBagInfoUI = false;

        InventoryItem bonusItem = GetLastRewardBonusItem();
        if (bonusItem != null && bonusItem.Currency != null && bonusItem.Currency.CurrencyCategory == CurrencyCategoryEnum.BagToken) {

            GrabBagData found = DataManager<GrabBagDataManager, GrabBagData>.Instance.Find(b => b.Curency != null && b.Curency.ID == bonusItem.Currency.ID);
            if (found != null) {

                ShowGrabBagInfo(found, LORNETIALocalization.Get(mCurrentDisplayingContract.DescriptionLastDrop));
                ShowGrabBagInfoUI = true;
            }
        }

        if (ShowGrabBagInfoUI == false && listRewardEntry.Count > 0 && listRewardEntry[listRewardEntry.Count-1] != null) {
            InventoryModalsScript.ShowReward(listRewardEntry[listRewardEntry.Count-1]);
        }
    }

    /// <summary>
    /// Builds a bag from the given data, generates its pools, and queues the grab bag screen in
    /// InfoView mode with no reward available and the given text as the bottom description.
    /// </summary>
    void ShowGrabBagInfo(GrabBagData _bagdata, string _bonus_desc) {
        GrabBag bag = new GrabBag();
        bag.Populate(_bagdata.ID, _bagdata, 1);

        GrabBagInfo grabbagInfo = new GrabBagInfo();
        grabbagInfo.SetAvailableGrabBag(bag);
        grabbagInfo.GeneratePool();

        UIScreen.ScreenInfo parameters = new UIScreen.ScreenInfo();
        parameters.Add(UIScreen.ScreenInfo.Key.grabbag_mode, GrabBagMode.InfoView);
        parameters.Add(UIScreen.ScreenInfo.Key.grabbag_progress_description, "");
        parameters.Add(UIScreen.ScreenInfo.Key.grabbag_reward_available, false);
        parameters.Add(UIScreen.ScreenInfo.Key.custom_desc_bottom, _bonus_desc);
        parameters.Add(UIScreen.ScreenInfo.Key.grabbag, grabbagInfo);
        MisaFen.Singleton<UIManager>.Instance.QueuePush("frontEnd_grabBag", parameters);
    }

    /// <summary>
    /// Returns the item of the first bonus entry of the last scheduled reward, or null when there
    /// is no contract, no bonus items or a null first entry.
    /// </summary>
    InventoryItem GetLastRewardBonusItem() {
        if ( mCurrentDisplayingContract != null) {
            CashContractData.CashContractReward lastAwarded = mCurrentDisplayingContract.RewardsSchedule[mCurrentDisplayingContract.RewardsSchedule.Count - 1];
            if (lastAwarded != null && lastAwarded.BonusItems.Count>0 && lastAwarded.BonusItems[0] != null) {
                return lastAwarded.BonusItems[0].ItemRewarded;
            }
        }
        return null;
    }
}
