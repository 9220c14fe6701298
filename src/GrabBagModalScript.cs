/*
 * Runs a popup that shows a grab bag and opens it, with a layout chosen by the GrabBagMode read in
 * PushRoutine. It shows the bag's title, description, pull-count tagline and one tile per reward
 * pool. Buy and open clicks check the player's currency, or for cash-contract bags claim the
 * contract rewards from the server, and then request an open. The multiplayer singleton answers
 * through OnRequestBagOpenComplete or the mission-reward handler, which turn the results into
 * RewardEntry objects and start DoReveal. DoReveal plays the drop, open and per-item tweens,
 * pausing at each step until OnClickNextPrize sets a flag, and at the end either resets for
 * another quick open or closes the screen. Handlers added in PushRoutine are removed in PopRoutine
 * and OnDestroy, and toasts stay blocked from the open request until the reveal ends or the screen
 * pops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using MisaFen;
using TMPro;
using UnityEngine.UI;

public class GrabBagModalScript : UIScreen
{
    [Serializable]
    public class MysteryData
    {
        public Sprite sprite;
        public string title;
        public string description;
    }
    
    public const string prefabName = "frontEnd_grabBag";
    
    /// <summary>
    /// Keys read from the ScreenInfo in PushRoutine. The bottom text and mode are read only when
    /// infoGrabBagMode is present, and the four progress/claim keys only when that mode is
    /// MissionReward.
    /// </summary>
    public const string infoGrabBag = "grabbag";
    public const string infoIsTest = "isTest";
    public const string infoGrabBagMode = "grabbag_mode";
    public const string infoGrabBagAutoClaim = "grabbag_auto_claim";
    public const string infoGrabBagRewardProgressStrings = "grabbag_progress_description";
    public const string infoGrabBagRewardAvailable = "grabbag_reward_available";
    public const string infoGrabBagRewardProgress = "grabbag_progress";
    public const string infoCustomDescOnBottom = "custom_desc_bottom";

    public LORNETIATextMeshProUGUI OfferName;
    public LORNETIATextMeshProUGUI Tagline;
    public LORNETIATextMeshProUGUI OfferCost;
    public LORNETIATextMeshProUGUI NumAvailable;
    public LORNETIATextMeshProUGUI TimerText;
    public LORNETIATextMeshProUGUI DescriptionText;
    
    [Header("LockerRoom")]
    public Image BGImage;
    public Sprite BGSpriteDefault;
    public Sprite BGSpriteCashContracts;
    
    public GameObject TimerObject;
    public GameObject TileRoot;
    public GameObject TilePrefab;
    public Image CurrencyIconImage;
    public Transform ScrollArea;
    public ScrollRect Scroller;
    public GameObject BuyButtonRoot;
    public GameObject OpenButtonRoot;

    /// <summary>
    /// Reset to Store on every push. It decides the RefreshDisplay layout, which open handler is
    /// subscribed, how OnClickOpen routes, and how DoReveal ends.
    /// </summary>
    private GrabBagMode mMode = GrabBagMode.Store;

    [Header("Reveal Sequence")]
    public GameObject PrizeItemParent;
    public GameObject DupItemParent;
    public GameObject PosterPrizePrefab;
    public GameObject PosterInventoryPrefab;
    public GameObject CurrencyPrizePrefab;
    public GameObject SkinPrizePrefab;    
    public Image BagImage;
    public Image BagImageOpen;
    public LORNETIATextMeshProUGUI BagRevealCount;
    public LORNETIATextMeshProUGUI BagRevealItemName;
    public UITweenController BagDropTween;
    public UITweenController BagOpenTween;
    public UITweenController ItemRevealTween;    
    public UITweenController RemovePrizeTween;
    public UITweenController RemoveDupPrizeTween;
    public UITweenController BagResetTween;
    public UITweenController BagResetAndExitTween;
    
    public AudioClip BagDropSound;
    public AudioClip BagOpenSound;
    public AudioClip ItemRevealSound;
    public AudioClip BagResetSound;

    [Header("Quick Reveal")]
    public UITweenController QuickBagDropTween;
    public UITweenController QuickResetTween;
    public UITweenController QuickBackTween;
    public LORNETIATextMeshProUGUI OfferCostQuick;
    public GameObject CurrencyIconHardQuick;
    public GameObject CurrencyIconAltQuick;
    public GameObject ButtonBuyQuick;
    public GameObject ButtonOpenQuick;

    [Header("Mission Reward")]
    [SerializeField]
    private LORNETIATextMeshProUGUI MissionReward_ProgressDescription;
    [SerializeField]
    private GameObject[] MissionReward_ProgressCheckmarks;
    [SerializeField]
    private GameObject MissionReward_RootNode;
    [SerializeField]
    private GameObject MissionReward_ClaimButtonRoot;
    /// <summary>
    /// Each of these is assigned only when its key is present, and PushRoutine does not reset
    /// MissionReward_CanClaim or MissionReward_Progress.
    /// </summary>
    bool MissionReward_CanClaim;
    bool MissionReward_AutoClaim;
    /// <summary>
    /// Number of progress checkmarks to switch on, counted from index 0, so it must not exceed the
    /// length of MissionReward_ProgressCheckmarks.
    /// </summary>
    int MissionReward_Progress;
    
    [Header("Information Only")]
    [SerializeField]
    private LORNETIATextMeshProUGUI lblCustomDescBottom;
    /// <summary>
    /// Shown in lblCustomDescBottom only when non-empty; it keeps its previous value on a push that
    /// gives no mode key.
    /// </summary>
    private string mCustomDescriptionBottom = string.Empty;

    [Header("Debug")]
    private GrabBagInfo mGrabBag;
    /// <summary>
    /// Filled by GeneratePool in PushRoutine; TestReveal draws one random item from each entry.
    /// </summary>
    private List<GrabBagInfo.PoolGroup> mGrabBagPools;
    
    /// <summary>
    /// Non-null while DoTimerUpdate runs, so repeated RefreshDisplay calls do not start a second
    /// countdown.
    /// </summary>
    private Coroutine mTimerUpdateRout;
    /// <summary>
    /// Set by OnClickNextPrize and cleared by DoReveal before each wait, so a tap only advances the
    /// step that follows it.
    /// </summary>
    private bool mIsNextPriceClicked = false;
    /// <summary>
    /// When true, a currency shortfall shows a message popup instead of routing to a purchase or
    /// find-item screen.
    /// </summary>
    private bool mIsAltCurrency = false;
    private bool mIsTest = false;
    
    /// <summary>
    /// One tile reused for every prize in a reveal; DoReveal repopulates it and toggles it on and
    /// off per item.
    /// </summary>
    private ItemTileScript mRewardItemInst;

    /// <summary>
    /// hideOnFocusLost as it was at Setup; OnFocus restores it after purchase flows or tile clicks
    /// change it.
    /// </summary>
    private bool mDefaultHideOnFocusLost;

    /// <summary>
    /// Records that this screen set ToastController.block, so PopRoutine can release it if the
    /// reveal never reached its end.
    /// </summary>
    private bool mIsToastLocked;
    int mRevealNewTPPoints;

    /// <summary>
    /// False for the first reveal on a screen; DoReveal sets it afterwards so later drops use
    /// QuickBagDropTween, and OnClickQuickBack clears it.
    /// </summary>
    bool mQuickReveal = false;

    /// <summary>
    /// True for the whole of DoReveal; buy, open and quick-back clicks are ignored while it is set.
    /// </summary>
    bool mIsOpening = false;
    
    [Header("Popup")]
    public PopupFrameController popupFrame;
    public GameObject frameRoot;
    public GameObject contentRoot;

    /// <summary>
    /// Set at the end of a cash-contract reveal; PopRoutine then queues the contract details screen
    /// and clears it.
    /// </summary>
    private bool mIsContractRevealed = false;
    
    /// <summary>
    /// Set by OnClickBuy and cleared by OnClickOpen, so only bought opens send item analytics, and
    /// only for the first item.
    /// </summary>
    private bool fire_analytics = false;

    /// <summary>
    /// Creates the reveal tile with its button made non-interactable, captures the default
    /// hideOnFocusLost, and builds the popup frame with an empty title that PushRoutine replaces
    /// with the bag's display name.
    /// </summary>
    public override void Setup()
    {
        if (PrizeItemParent)
        {
            ItemTileScript data = ItemTileScript.CreateItemTile(PrizeItemParent.transform);
            mRewardItemInst = data.GetComponent<ItemTileScript>(); 
            mRewardItemInst.GetComponent<Button>().interactable = false;
        }
        mDefaultHideOnFocusLost = hideOnFocusLost;
        
        popupFrame = PopupFrameController.CreatePopupFrame(frameRoot, contentRoot, string.Empty, true,
            "frontEnd_popupFrame", null, 400);
    }

    /// <summary>
    /// Reads the bag, test flag and mode from info, fills texts and pool tiles, and refreshes the
    /// controls, all before base.PushRoutine runs. The open handler is added on every push and
    /// removed in PopRoutine.
    /// </summary>
    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        Singleton<ICMultiplayer>.Instance.onProcessGrabBagOpen += OnRequestBagOpenComplete;
        mMode = GrabBagMode.Store;
        MissionReward_AutoClaim = false;
        if (info != null)
        {
            mGrabBag = info.TryGet<GrabBagInfo>(infoGrabBag);
            mIsTest = info.TryGet<bool>(infoIsTest);
            
            // Without a mode key the screen stays in Store mode and none of the mission-reward
            // values are read.
            if (info.KeyExists(infoGrabBagMode))
            {
                mCustomDescriptionBottom = info.TryGet<string>(infoCustomDescOnBottom);
                mMode = info.TryGet<GrabBagMode>(infoGrabBagMode);

                if (mMode == GrabBagMode.MissionReward)
                {
                    if (info.KeyExists(infoGrabBagRewardProgressStrings))
                    {
                        MissionReward_ProgressDescription.text = info.TryGet<string>(infoGrabBagRewardProgressStrings);
                    }

                    if (info.KeyExists(infoGrabBagRewardAvailable))
                    {
                        MissionReward_CanClaim = info.TryGet<bool>(infoGrabBagRewardAvailable);
                    }

                    if (info.KeyExists(infoGrabBagRewardProgress))
                    {
                        MissionReward_Progress = info.TryGet<int>(infoGrabBagRewardProgress);
                    }

                    if (info.KeyExists(infoGrabBagAutoClaim))
                    {
                        MissionReward_AutoClaim = info.TryGet<bool>(infoGrabBagAutoClaim);
                    }
                }
            }
        }
        
        if (lblCustomDescBottom != null && !string.IsNullOrEmpty(mCustomDescriptionBottom))
        {
            lblCustomDescBottom.gameObject.SetActive(true);
            lblCustomDescBottom.text = mCustomDescriptionBottom;
        }

        // Subscribed only in this mode; PopRoutine and OnDestroy test the same mode to
        // unsubscribe, so mMode must not change while the screen is up.
        if (mMode == GrabBagMode.MissionReward)
        {
            Singleton<ICMultiplayer>.Instance.onProcessMissionRewardGrabBagOpen += OnRequestMissionRewardBagOpenComplete;
        }

        if (mGrabBag != null && mGrabBag.data != null)
        {
            if (BagImage && !string.IsNullOrEmpty(mGrabBag.data.BagTexture)) {
                LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(mGrabBag.data.BagTexture, BagImage);
            }
            
            if (BagImageOpen && !string.IsNullOrEmpty(mGrabBag.data.BagTextureOpen)) {
                // OpenImageLoaded runs when this texture arrives and hides the open-bag image, so
                // only the closed bag shows until the tweens take over.
                LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(mGrabBag.data.BagTextureOpen, BagImageOpen, null, OpenImageLoaded, false);
            }

            if(popupFrame != null && !string.IsNullOrEmpty(mGrabBag.data.DisplayName))
            {
                popupFrame.ChangeTitleText(mGrabBag.data.DisplayName);
            }
            
            if (DescriptionText)
            {
                if (mGrabBag.data.Description != null) {
                    DescriptionText.text = LORNETIALocalization.Get(mGrabBag.data.Description);    
                } else {
                    DescriptionText.text = string.Empty;
                }
            }

            if (Tagline) {
                // string.Format throws if the localized text has a bad placeholder; the catch
                // leaves whatever text was already set. With PullCountMin 3 and PullCountMax 3 the
                // text "3 - 3" is replaced by "3", but only if the localized string writes its two
                // values exactly as "{0} - {1}".
                try {
                    Tagline.text = string.Format(LORNETIALocalization.Get("!!GRAB_BAG_TAG_LINE"), mGrabBag.data.PullCountMin, mGrabBag.data.PullCountMax);
                    //  If min == max, strip the "x - x" to just "x"
                    if (mGrabBag.data.PullCountMin == mGrabBag.data.PullCountMax) {
                        string coreString = mGrabBag.data.PullCountMin + " - " + mGrabBag.data.PullCountMax;
                        Tagline.text = Tagline.text.Replace(coreString, mGrabBag.data.PullCountMax.ToString());
                    }
                } catch {}
            }
            
            // For cash-contract bags the tagline becomes an opened-count line, for example 2 bags
            // already claimed and a 5-entry schedule gives "3" and "5".
            if (UIManager.Instance.HCContracts_Active && mMode == GrabBagMode.CashContractBag) {
                WPPlayerData.WPCashContract currentContract = PlayerInfoScript.instance.SaveData.PlayerData.CashContract;
                // BagCountAlreadyClaimed has not yet been updated to account for the newly
                // opened bag, so add one for the bag being opened.
                int bagsOpened = currentContract.BagCountAlreadyClaimed + 1;
                Tagline.text = string.Format(LORNETIALocalization.Get("!!CASHCONTRACT_BAG_OPEN_COUNT"),
                    bagsOpened.ToString(),
                    currentContract.data.RewardsSchedule.Count.ToString());
            }

            if (TileRoot && TilePrefab && mGrabBag.data.BagPoolIDs != null) {

                // Pools are kept for TestReveal; a null pool produces no tile.
                mGrabBagPools = mGrabBag.GeneratePool(-1);

                for (int i = 0; i < mGrabBagPools.Count; ++i)
                {
                    GrabBagInfo.PoolGroup pool = mGrabBagPools[i];
                    
                    if (pool == null)
                        continue;
                    
                    switch (pool.type)
                    {
                        case GrabBagInfo.PoolItemType.Skin:
                            // Skin pools pass the first item's skin icon path and skin name, so a
                            // skin pool must hold at least one item.
                            GenerateTileODL(pool, null, null, false, pool.items[0].inventory.Skin.SkinVisual.SkinIcon, pool.items[0].inventory.Skin.SkinVisual.SkinName);
                            break;
                        default:
                            GenerateTileODL(pool);
                            break;
                    }
                }
            }
        }

        // Runs two frames later, once layout has sized the scroll rects, and the refresh below
        // reads the fields set above.
        StartCoroutine(DisableScrollIfFits());
        RefreshDisplay();
        SetLockerRoomBG();
        
        if (popupFrame != null)
        {
            popupFrame.framePanel.SetActive(true);
            contentRoot.SetActive(true);
            popupFrame.onClickClose = Back;
        }

        yield return base.PushRoutine(info);
	}

    private void SetLockerRoomBG() {
    }
    
    /// <summary>
    /// Instantiates one tile under TileRoot for a pool. Missing overrides go through as a null
    /// sprite and empty strings. A counter is requested only for currency pools whose first item
    /// carries a currency. Clicks reach OnItemClick.
    /// </summary>
    private void GenerateTileODL(GrabBagInfo.PoolGroup data, Sprite overrideSprite = null, string overrideDescription = null, bool useSmallImage = false, string onDemandLoosePath = null,
                                string overrideTitle = null)
    {
        GameObject buttonGO = TileRoot.InstantiateAsChild(TilePrefab);
        if (buttonGO) {
            GrabBagModalTileScript tileScript = buttonGO.GetComponent<GrabBagModalTileScript>();

            if (tileScript) {
                Sprite tileSprite = null;
                string tileName = string.Empty;
                string tileDescription = string.Empty;
                bool showCounter = false;
                
                if (data.type == GrabBagInfo.PoolItemType.Currency && data.items != null && data.items.Count >  0 && data.items[0] != null && data.items[0].inventory.Currency != null) {
                    showCounter = true;
                }
                
                if (overrideSprite)
                    tileSprite = overrideSprite;

                if (!string.IsNullOrEmpty(overrideTitle))
                {
                    tileName = overrideTitle;
                }

                if (!string.IsNullOrEmpty(overrideDescription))
                    tileDescription = overrideDescription;

                tileScript.PopulateODL(data, tileSprite, tileName, tileDescription, useSmallImage, showCounter, onDemandLoosePath);
                tileScript.SetClickable(data.IsItemClickable());
                tileScript.onClick = OnItemClick;
            }
        }
    }
    
    /// <summary>
    /// Callback for the open-bag texture load; its arguments are ignored and it only hides the
    /// image.
    /// </summary>
    public void OpenImageLoaded(string str, Texture tex, System.Object obj)
    {
        BagImageOpen.gameObject.SetActive(false);
    }

    /// <summary>
    /// The two yields let the layout pass size both rects. Scrolling is turned off when the
    /// ScrollRect's rect is shorter than the ScrollArea rect; otherwise it is left as it was.
    /// </summary>
    private IEnumerator DisableScrollIfFits()
    {
        yield return null;
        yield return null;

        RectTransform maskTransform = ScrollArea.transform as RectTransform;
        RectTransform scrollerTransform = Scroller.transform as RectTransform;

        if (scrollerTransform.GetHeight() < maskTransform.GetHeight())
            Scroller.enabled = false;
    }

    /// <summary>
    /// Removes the handlers added in PushRoutine and releases a toast block left by an unfinished
    /// reveal. After a cash-contract reveal it queues the contract details screen before the base
    /// pop.
    /// </summary>
    public override IEnumerator PopRoutine()
    {
        Singleton<ICMultiplayer>.Instance.onProcessGrabBagOpen -= OnRequestBagOpenComplete;
        
        if (mMode == GrabBagMode.MissionReward)
        {
            Singleton<ICMultiplayer>.Instance.onProcessMissionRewardGrabBagOpen -= OnRequestMissionRewardBagOpenComplete;
        }

        if (mIsToastLocked)
        {
            Singleton<ToastController>.Instance.block = false;
        }

        // mIsContractRevealed is set only by DoReveal in CashContractBag mode, and it is cleared
        // here whether or not a contract exists.
        if (mIsContractRevealed)
        {
            if (mMode == GrabBagMode.CashContractBag)
            {
                WPPlayerData.WPCashContract contract = PlayerInfoScript.instance.SaveData.PlayerData.CashContract;
                if (contract != null)
                {
                    ScreenInfo ssi = new ScreenInfo();
                    ssi.Add("panel_mode", ContractDetailPanelMode.ShowActiveContract);
                    ssi.Add("fromGBModal", true);
                    UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_cash_contract_details"), ssi);
                }
            }

            mIsContractRevealed = false;
        }

        yield return base.PopRoutine();
	}

    /// <summary>
    /// Re-enables the raycaster so the screen takes input again. SetFocusRootState uses the
    /// temporary hideOnFocusLost value, and only after that is the Setup default restored.
    /// </summary>
    public override void OnFocus()
    {
        base.OnFocus();
        if (hideOnFocusLost)
            SetFocusRootState(true);
        GraphicRaycaster gra = GetComponent<GraphicRaycaster>();
        if(gra != null)
        {
            gra.enabled = true;
        }
        hideOnFocusLost = mDefaultHideOnFocusLost;
    }

    /// <summary>
    /// Disables the raycaster so clicks do not reach this screen while another one has focus.
    /// </summary>
    public override void OnLostFocus()
    {
        base.OnLostFocus();
        GraphicRaycaster gra = GetComponent<GraphicRaycaster>();
        if(gra != null)
        {
            gra.enabled = false;
        }

    }

    /// <summary>
    /// Covers destruction without a pop. HasInstance avoids touching a singleton that no longer
    /// exists, and removing a handler PopRoutine already removed has no effect on a C# event.
    /// </summary>
    void OnDestroy()
    {
        if (Singleton<ICMultiplayer>.HasInstance)
        {
            Singleton<ICMultiplayer>.Instance.onProcessGrabBagOpen -= OnRequestBagOpenComplete;

            if (mMode == GrabBagMode.MissionReward)
            {
                Singleton<ICMultiplayer>.Instance.onProcessMissionRewardGrabBagOpen -= OnRequestMissionRewardBagOpenComplete;
            }
        }
    }

    /// <summary>
    /// Marks this open for analytics and then follows the same path as Open, with isBuy true.
    /// </summary>
    public void OnClickBuy()
    {
        if (mIsOpening)
        {
            return;
        }
        fire_analytics = true;
        GetAndOpenFunction(true);

    }
    /// <summary>
    /// Test screens reveal locally. Otherwise a bag may open while its timer runs, or at any time
    /// if it uses tokens; a timed bag whose time is up does nothing. Token bags need 1 unit of
    /// their currency and others need Cost. For example, Cost 50 with 30 owned is a shortfall: hard
    /// currency opens a cash pack offer for 20 that calls this method again when it completes, and
    /// other currencies queue the find-item screen for the required amount. Every shortfall plays
    /// the error sound.
    /// </summary>
    public void GetAndOpenFunction(bool isBuy) { 
        if(mIsTest)
        {
            TestReveal();
        }
        else
        {
            // Allow opening bags whose timer has ended as long as they are the special ones that use tokens
            if(mGrabBag.timeLeft > 0 || (mGrabBag.useToken))
            {
                int currentCurrency = 0;
                currentCurrency = PlayerInfoScript.instance.SaveData.ResourcesData.GetCurrencyAmount(mGrabBag.data.Curency.ID);

                int requiredCurrencyAmount = mGrabBag.useToken ? 1 : mGrabBag.data.Cost;
                if (currentCurrency < requiredCurrencyAmount)
                {
                    if(mIsAltCurrency)
                    {
                        string localizedLines = LORNETIALocalization.Get("!!GACHA_NOT_ENOUGH_CURRENCY");
                        localizedLines = localizedLines.Replace("<currency>", mGrabBag.data.Curency.CurrencyName);
                        SimplePopupController.Instance.ShowMessage(localizedLines, string.Empty);
                    }
                    else
                    {
                        if (mGrabBag.data.Curency.ID == "HardCurrency")
                        {
                            // Changed before another screen is shown; OnFocus puts the default
                            // back when this screen regains focus.
                            hideOnFocusLost = true;
                            StorePackOfferPopup.ShowCashPackOffer(mGrabBag.data.Cost - currentCurrency,
                                LORNETIALocalization.Get("!!CURRENCY_CASH_ACCESS_LOOT"),
                                () =>
                                {
                                    GetAndOpenFunction(isBuy);
                                },
                                new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.store, "store")
                                , null);
                        }
                        else
                        {
                            hideOnFocusLost = true;
                            ScreenInfo ssi = new ScreenInfo();
                            var item = new InventoryItem(mGrabBag.data.Curency.ID);
                            var reward =  new RewardEntry(item, requiredCurrencyAmount);
                            ssi.Add("target_currency", reward);
                            UIManager.Instance.QueuePush("frontEnd_find_item", ssi);
                        }
                    }

                    LORNETIASoundPlayer.instance.PlayErrorSound();
                } else {
                    // Toasts stay blocked until DoReveal finishes or PopRoutine runs. The result
                    // arrives later through onProcessGrabBagOpen.
                    Singleton<ToastController>.Instance.block = true;
                    mIsToastLocked = true;
                    Singleton<GrabBagManager>.Instance.RequestGrabBagBuyOpen(mGrabBag.data.ID, 1, isBuy, null, mMode == GrabBagMode.CashContractBag);
                }
            }
        }
    }

    /// <summary>
    /// Cash-contract bags with contracts active either reveal locally under the test flag, or send
    /// a reward claim and block input until the matching CLAIM_CASH_CONTRACT_REWARDS message. All
    /// other modes open without analytics. In every case the inventory screen, if present,
    /// refreshes on its next focus.
    /// </summary>
    public void OnClickOpen()
    {
        if (mIsOpening)
        {
            return;
        }
        if(UIManager.Instance.HCContracts_Active && mMode == GrabBagMode.CashContractBag) {
            if (MainMenuController.Instance.TestRevealContract) {
                TestReveal();
                PlayerInfoScript.instance.SaveData.PlayerData.CashContract.OpenBag();
            } else {
                WPPlayerData.WPCashContract currentContract = PlayerInfoScript.instance.SaveData.PlayerData.CashContract;
                TFServerOp op = Multiplayer.Multiplayer.ClaimCashContractRewards(SessionManager.instance.theSession, currentContract.CashContractID, CashContractBagOpenCallback);
                Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.CLAIM_CASH_CONTRACT_REWARDS, null, op);
                op.Execute();
            }
        }
        else
        {
            fire_analytics = false;
            GetAndOpenFunction(false);
        }
        
        InventoryController inventoryController = UIManager.instance.TryGetScreen<InventoryController>();
        if (inventoryController)
        {
            inventoryController.refreshOnFocus = true;
        }
    }

    /// <summary>
    /// Releases whichever wait DoReveal is currently polling.
    /// </summary>
    public void OnClickNextPrize()
    {
        mIsNextPriceClicked = true;
    }

    /// <summary>
    /// Only blocks toasts on success; a failed claim changes nothing here.
    /// </summary>
    public void CashContractBagOpenCallback(bool success, Dictionary<string, object> dict) {
        if (success) {
            Singleton<ToastController>.Instance.block = true;
            mIsToastLocked = true;
        }
    }

    /// <summary>
    /// Chooses hideOnFocusLost before whatever the tile opens: true in Store mode, false in the
    /// info and mission views. CashContractBag leaves it unchanged, and OnFocus later restores the
    /// default.
    /// </summary>
    private void OnItemClick()
    {
        switch (mMode)
        {
            case GrabBagMode.Store:
                hideOnFocusLost = true;
                break;
            
            case GrabBagMode.InfoView:
            case GrabBagMode.MissionReward:
                hideOnFocusLost = false;
                break;
        }
    }

    private void TestReveal()
    {
        // Nothing happens without bag data or when no bag is either unclaimed or available.
        if (mGrabBag.data == null || (mGrabBag.unclaimedCount == 0 && mGrabBag.availableCount == 0))
            return;

        var rewards = new List<RewardEntry>();

        for (int i = 0, cnt = mGrabBagPools.Count; i < cnt; ++i)
        {
            // Random.Range with int bounds excludes the maximum, so the index runs from 0 to
            // Count-1.
            var data = mGrabBagPools[i].items[UnityEngine.Random.Range(0, mGrabBagPools[i].items.Count)];
            var item = data.inventory;
            
            rewards.Add(new RewardEntry(item, data.val));
        }

        StartCoroutine(DoReveal(rewards));
        
        //  We decrement the count
        Singleton<GrabBagManager>.Instance.PurchaseGrabBagLocal(mGrabBag.data.ID, mGrabBag.availableCount-1);
        mGrabBag.Refresh();
        RefreshDisplay();
    }

    /// <summary>
    /// Sets buttons and labels for the current mode. In Store mode nothing changes unless both
    /// TimerObject and TimerText are assigned. The InfoView and CashContractBag branches use
    /// TimerObject, NumAvailable and the mission-reward nodes without null checks, so those must be
    /// assigned for these modes.
    /// </summary>
    private void RefreshDisplay()
    {
        if (mMode == GrabBagMode.Store)
        {
            if (TimerObject && TimerText)
            {
                //  Show the currency amount instead of the cool down timer
                if(mGrabBag.useToken)
                {
                    TimerObject.SetActive(false);
                    if (BuyButtonRoot) BuyButtonRoot.SetActive(false);
                    if (OpenButtonRoot) OpenButtonRoot.SetActive(true);
                    
                    if(NumAvailable)
                    {
                        NumAvailable.gameObject.SetActive(true);
                        try {
                            // For token bags the available count shown is the player's balance of
                            // the bag's currency.
                            int numHC = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(mGrabBag.data.Curency.ID);
                            NumAvailable.text = string.Format(LORNETIALocalization.Get("!!NUM_AVAILABLE"), numHC);
                        } catch {}
                    }
                }
                //  Otherwise, show the TimerObject
                else
                {
                    TimerObject.SetActive(true);
                    
                    if (mTimerUpdateRout == null)
                    {
                        mTimerUpdateRout = StartCoroutine(DoTimerUpdate());
                    }
                    
                    if (BuyButtonRoot) BuyButtonRoot.SetActive(true);
                    if (OpenButtonRoot) OpenButtonRoot.SetActive(false);

                    if (NumAvailable)
                    {
                        try {
                            if (mGrabBag.data != null) { 
                                // Shows remaining stock, for example "3/10" with 3 available out
                                // of a stock of 10.
                                NumAvailable.text = string.Format(LORNETIALocalization.Get("!!NUM_AVAILABLE"), mGrabBag.availableCount + "/" + mGrabBag.data.Stock);
                            } else {
                                NumAvailable.text = string.Format(LORNETIALocalization.Get("!!NUM_AVAILABLE"), 0);
                            }
                        } catch {}
                    }
                    
                    if (mGrabBag.data != null)
                    {
                        mGrabBag.data.Curency.LoadTextureToImage(CurrencyIconImage);

                        if (CurrencyIconHardQuick != null)
                        {
                            mGrabBag.data.Curency.LoadTextureToImage(CurrencyIconHardQuick.GetComponent<Image>());
                        }

                        // Cost beside the owned amount, for example "50 / 30" when the bag costs
                        // 50 and the player holds 30.
                        string bagCost = string.Format("{0} / {1}", mGrabBag.data.Cost.ToString(), PlayerInfoScript.instance.SaveData.ResourcesData.GetCurrencyAmount(mGrabBag.data.Curency.ID));

                        if (OfferCost)
                        {
                            OfferCost.text = bagCost;
                        }
                        
                        if (OfferCostQuick)
                        {
                            OfferCostQuick.text = bagCost;
                        }
                    }
                }
            }
        }
        else if (mMode == GrabBagMode.MissionReward)
        {
            if (BuyButtonRoot) BuyButtonRoot.SetActive(false);
            if (OpenButtonRoot) OpenButtonRoot.SetActive(false);

            MissionReward_RootNode.SetActive(!MissionReward_CanClaim);
            MissionReward_ClaimButtonRoot.SetActive(MissionReward_CanClaim);

            // Checkmarks are only switched on here, never off. For example, Progress 2 turns on
            // indices 0 and 1.
            if (!MissionReward_CanClaim)
            {
                // Determine which markers we cleared
                for (int i = 0; i < MissionReward_Progress; i++)
                {
                    if (MissionReward_ProgressCheckmarks[i] != null)
                    {
                        MissionReward_ProgressCheckmarks[i].SetActive(true);
                    }
                }
            }

            if (NumAvailable)
            {
                NumAvailable.gameObject.SetActive(false);
            }


            if (TimerObject)
            {
                TimerObject.SetActive(false);
            }
        }
        else if (mMode == GrabBagMode.InfoView)
        {
            if (BuyButtonRoot) BuyButtonRoot.SetActive(false);
            if (OpenButtonRoot) OpenButtonRoot.SetActive(false);

            MissionReward_RootNode.SetActive(false);
            MissionReward_ClaimButtonRoot.SetActive(false);

            TimerObject.SetActive(false);
            NumAvailable.gameObject.SetActive(false);
        }
        else if(mMode == GrabBagMode.CashContractBag) {
            if (BuyButtonRoot) BuyButtonRoot.SetActive(false);
            if (OpenButtonRoot) OpenButtonRoot.SetActive(true);

            MissionReward_RootNode.SetActive(false);
            MissionReward_ClaimButtonRoot.SetActive(false);

            TimerObject.SetActive(false);
            NumAvailable.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Refreshes the label once a second while timeLeft is positive, reading timeLeft again on each
    /// pass. It then shows the ended text and clears the handle so a later refresh may start a new
    /// countdown.
    /// </summary>
    private IEnumerator DoTimerUpdate()
    {
        var wait = new WaitForSeconds(1f);
        
        while (mGrabBag.timeLeft > 0)
        {
            TimerText.text = PlayerInfoScript.BuildSeasonDaysString(mGrabBag.timeLeft);
            yield return wait;
        }

        TimerText.text = LORNETIALocalization.Get("!!ENDED");
        mTimerUpdateRout = null;
    }

    /// <summary>
    /// Plays the full reveal. BagRevealCount counts down the prizes left: with 3 rewards it shows 3
    /// at the drop, then 2, 1 and 0 as each prize appears. The drop step runs only when both drop
    /// tweens are assigned. It waits for a tap after the bag lands and after each prize. mIsOpening
    /// is set for the whole sequence and cleared at its end.
    /// </summary>
    private IEnumerator DoReveal(List<RewardEntry> rewards)
    {
        mIsOpening = true;
        
        if (BagRevealCount)
        {
            BagRevealCount.text = rewards.Count.ToString();
        }
        
        if (BagDropTween && QuickBagDropTween)
        {
            bool isPlaying = true;
            if (mQuickReveal)
            {
                QuickBagDropTween.PlayWithCallback(() => isPlaying = false, true);
            }
            else
            {
                BagDropTween.PlayWithCallback(() => isPlaying = false, true);
            }
            LORNETIASoundPlayer.instance.PlayOneShot(BagDropSound);
            // The tween's completion callback clears isPlaying; until then the coroutine yields
            // once per frame.
            while (isPlaying)
                yield return null;
        }

        mIsNextPriceClicked = false;
        while(!mIsNextPriceClicked)
            yield return null;
        
        if (BagOpenTween)
        {
            bool isPlaying = true;
            BagOpenTween.PlayWithCallback(() => isPlaying = false, true);
            LORNETIASoundPlayer.instance.PlayOneShot(BagOpenSound);
            
            while (isPlaying)
                yield return null;
        }
        
        for (int i = 0; i < rewards.Count; i++)
        {
            var reward = rewards[i];
            if (BagRevealItemName)
            {
                BagRevealItemName.text = LORNETIALocalization.Get(reward.GetItemName());
            }
           
            // The tile is shown and repopulated for each prize and hidden again after its remove
            // tween.
            mRewardItemInst.gameObject.SetActive(true);
            
            mRewardItemInst.Populate(reward, ItemNumberOrientation.Below);

            if (BagRevealCount)
            {
                BagRevealCount.text = (rewards.Count - i - 1).ToString();
            }

            if (ItemRevealTween)
            {
                bool isPlaying = true;
                ItemRevealTween.PlayWithCallback(() => isPlaying = false, true);
                LORNETIASoundPlayer.instance.PlayOneShot(ItemRevealSound);
                
                while (isPlaying)
                    yield return null;
            }
            
            mIsNextPriceClicked = false;
            while(!mIsNextPriceClicked)
                yield return null;

            UITweenController removeTween = null;
            removeTween = RemovePrizeTween;
            if (removeTween)
            {
                bool isPlaying = true;
                removeTween.PlayWithCallback(() => isPlaying = false, true);              
                
                while (isPlaying)
                    yield return null;
            }

            mRewardItemInst.gameObject.SetActive(false);
        }

        // Every prize has been shown, so the toast block set when the open was requested is
        // released here.
        Singleton<ToastController>.Instance.block = false;
        mIsToastLocked = false;

        bool playReset = true;
        // Later reveals on this screen drop the bag with the quick tween.
        mQuickReveal = true;
            
        // If we are hitting our "Claim Reward" button, lets replace the transition with an in/out that reveals our reward
        if (mMode == GrabBagMode.MissionReward || mMode == GrabBagMode.CashContractBag)
        {
            if (BagResetAndExitTween != null)
            {
                OutroTween = BagResetAndExitTween;
            }
            playReset = false;
            // PopRoutine reads this to queue the contract details screen after the exit.
            mIsContractRevealed = mMode == GrabBagMode.CashContractBag;
            Back();
        }
        else if (mGrabBag.data == null || (mGrabBag.useToken ? (PlayerInfoScript.instance.SaveData.ResourcesData.GetCurrencyAmount(mGrabBag.data.Curency.ID) <= 0) : (mGrabBag.availableCount == 0 || mGrabBag.timeLeft == 0)))
        {
            if (BagResetAndExitTween != null)
            {
                OutroTween = BagResetAndExitTween;
            }
            playReset = false;
            Back();
        }
        
        // BagResetTween only gates this step; the tween actually played is QuickResetTween, with
        // the quick buy or open button chosen by whether the bag uses tokens.
        if (BagResetTween)
        {
            if (playReset)
            {
                bool isPlaying = true;

                ButtonBuyQuick.SetActive(!mGrabBag.useToken);
                ButtonOpenQuick.SetActive(mGrabBag.useToken);

                QuickResetTween.PlayWithCallback(() => isPlaying = false, true);
                LORNETIASoundPlayer.instance.PlayOneShot(BagResetSound);
                while (isPlaying)
                    yield return null;
            }
        }
        mIsOpening = false;
    }
    /// <summary>
    /// Ignored during a reveal. It clears mQuickReveal so the next reveal uses the full drop tween.
    /// </summary>
    public void OnClickQuickBack()
    {
        if (mIsOpening)
        {
            return;
        }

        mQuickReveal = false;
        if (QuickBackTween != null)
        {
            QuickBackTween.Play();
        }
    }
    public void OnTriggerPrizePresentation()
    {
    }
	
    /// <summary>
    /// Converts each opened item and, for bought opens, tracks analytics for the first item only.
    /// For example, 3 items from a buy produce one tracking call. The flag is cleared even when the
    /// list is empty, and the display is refreshed to update counts and cost.
    /// </summary>
    private void OnRequestBagOpenComplete(List<GrabBagOpenData> bagItems, WPAnalyticsTransaction transaction)
    {
        var rewards = new List<RewardEntry>();
        
        for (int i = 0; i < bagItems.Count; i++)
        {
            var item = bagItems[i];
            rewards.Add(GrabBagOpenDataToRewardEntry(item));
            
            if (fire_analytics) {
                WPAnalyticsManager.Instance.TrackGrabBagOpenItem(item, transaction);
                fire_analytics = false;
            }
        }
        fire_analytics = false;

        StartCoroutine(DoReveal(rewards));
        RefreshDisplay();
    }
    
    /// <summary>
    /// Same conversion for mission rewards, but the first item is always tracked and the display is
    /// not refreshed.
    /// </summary>
    private void OnRequestMissionRewardBagOpenComplete(List<GrabBagOpenData> bagItems, WPAnalyticsTransaction transaction)
    {
        var rewards = new List<RewardEntry>();
        var statAdded = false;

        for (int i = 0; i < bagItems.Count; i++)
        {
            var item = bagItems[i];

            rewards.Add(GrabBagOpenDataToRewardEntry(item));

            if (!statAdded)
            {
                WPAnalyticsManager.Instance.TrackGrabBagOpenItem(item, transaction);
                statAdded = true;
            }
        }
        
        StartCoroutine(DoReveal(rewards));
    }

    private RewardEntry GrabBagOpenDataToRewardEntry(GrabBagOpenData grabBagOpen)
    {
        string itemID = grabBagOpen.itemID;
        // Keeps the part of the ID before the first ':', so "abc:2" becomes "abc".
        string[] split = itemID.Split(new char[] { ':' });
        itemID = (split.Length <= 0 ? itemID : split[0]);
        try {
            RewardEntry re = new RewardEntry(itemID, grabBagOpen.amount, 0, -1, grabBagOpen.posterUsage, grabBagOpen.balance);
        
            // "convertedToItemID" may hold an empty string instead of null after the json is processed.
            if (!string.IsNullOrEmpty(grabBagOpen.convertedToItemID))
            {
                re.ConvertedToItem = new RewardEntry(grabBagOpen.convertedToItemID, grabBagOpen.convertedToAmount);
            }

            return re;
        } catch (ArgumentException) {
            return null;
        }
    }
}
