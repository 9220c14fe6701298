/*
 * Drives a gacha event detail screen that, once pushed with an event status and detail info, fills
 * in the title, a rarity star range, bonus reward tiles, a rotating featured-character preview
 * with feature quadrants, a special-currency stock display and the purchase buttons. Featured
 * previews rotate through a coroutine chain: SSPreviewNextSequence and SSPreviewModelProcessWait
 * start each other from tween completion callbacks, sharing mCurrentFeaturedSSIndex. Bonus tiles
 * cycle one at a time through StartBonusCycle and CycleBonusSequence, and ExpandBonusSequence
 * pauses that cycle while the tip expands or collapses. A buy click goes through
 * OnGachaGetClicked, which either grants a fixed first-time-flow poster locally or asks
 * GachaManager to open the gacha, with OnOpenGacha showing the reward sequence.
 * GachaOpenSequenceObserver waits for that sequence to end and for this screen to be on top again,
 * then calls Refresh if NeedRefresh is still set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using MisaFen;

public class GachaDetailController : UIScreen
{
    /// <summary>
    /// Compared against the top screen's m_PrefabShortName in GachaOpenSequenceObserver to detect
    /// that this screen is back on top after the reward sequence.
    /// </summary>
    public const string PREFAB_NAME = "frontEnd_gacha_details";

    /// <summary>
    /// Keys read in PushRoutine: INFO_EVENT_STATUS must map to a GachaEventStatus and
    /// INFO_EVENT_INFO to a GachaDetailInfo; a missing key leaves the field as it was.
    /// </summary>
    public const string INFO_EVENT_STATUS = "eventStatus";
    public const string INFO_EVENT_INFO = "eventInfo";

    /// <summary>
    /// The preview coroutines poll this object's activeInHierarchy each frame, so featured rotation
    /// stalls rather than advancing while it is hidden.
    /// </summary>
    [SerializeField] private GameObject ActiveRoot;

    /// <summary>
    /// The hide and show tweens carry the rotation: their completion callbacks start the next
    /// coroutine in the featured preview chain.
    /// </summary>
    [Header("Gacha Detail Controller")]
    public UITweenController SSHideTween;
    public UITweenController SSShowTween;

    [Header("Bonus Tooltip Tweens")]
    public UITweenController BonusTipHideTween;
    public UITweenController BonusTipShowTween;

    [SerializeField] private LORNETIATextMeshProUGUI TitleText;
    [SerializeField] private LORNETIATextMeshProUGUI DescText;

	/// <summary>
	/// Index 0 is the token/claim button in both layouts; OnGachaGetClicked indexes this array
	/// directly with the number the UI passes in.
	/// </summary>
	[SerializeField] private ButtonSet[] GachaCurrencyButtons;
	[SerializeField] private LORNETIATextMeshProUGUI GachaThirtyPercentOffLabel;

    [SerializeField] private GameObject RewardTilePrefab;

	[SerializeField] public SSPreviewController SSPreviewController;
    [SerializeField] private GameObject SSPreviewRootNode;

    [SerializeField] private GameObject SSPreviewTitle;
    [SerializeField] private GameObject SSPreviewTitleBottomLeftAnchor;
    [SerializeField] private GameObject SSPreviewTitleBottomCenterAnchor;
    [SerializeField] private GameObject SSPreviewTitleCenterAnchor;

    [SerializeField] private GameObject SSDetailButton;

    /// <summary>
    /// PopulateQuadrant parents tiles under only the first two entries, splitting feature tiles
    /// between them by feature count.
    /// </summary>
    [SerializeField] private GameObject[] Quadrants;

    /// <summary>
    /// The 1_4 prefab is the default small tile; the 2_4 prefab is the large tile used when there
    /// are one or two features, or for the first of three.
    /// </summary>
    [SerializeField] private GameObject prefabQuadrant_1_4;
    [SerializeField] private GameObject preafbQuadrant_2_4;

    /// <summary>
    /// Seconds a featured character stays on display before SSPreviewNextSequence starts hiding it.
    /// </summary>
    [SerializeField] private float SSPreviewWaitTime;

    [SerializeField] private UnityEngine.UI.Image BannerImage;

    /// <summary>
    /// Filled by PopulateRarityRange; the max-side widgets and dash are hidden when the range is a
    /// single rarity.
    /// </summary>
    [SerializeField] private GameObject RarityRangeRoot;
    [SerializeField] private GameObject RarityRangeDash;
    [SerializeField] private GameObject RarityRangeMaxRoot;
    [SerializeField] private GameObject[] RarityRangeMinStars;
    [SerializeField] private GameObject[] RarityRangeMaxStars;

    /// <summary>
    /// Shown only when the event's Cost is above 1; the stock text shows the player's amount of the
    /// event currency.
    /// </summary>
    [SerializeField] private GameObject MacGaffin;
    [SerializeField] private UnityEngine.UI.Image MacGaffinImage;
    [SerializeField] private LORNETIATextMeshProUGUI MacStockText;
    /// <summary>
    /// Built by PopulateMacGuffin with its placeholders already replaced, then passed through
    /// localization again when the tooltip opens.
    /// </summary>
    private string toolTipStr;
    [SerializeField] private float MacGuffinInfoShowSec = 5;
    [SerializeField] private UIToolTipController.Config toolTipConfig;
    [SerializeField] private GameObject toolTipRoot;
    

    [SerializeField] private GameObject CountdownTimer;
    [SerializeField] private LORNETIATextMeshProUGUI CountdownTimerText;

    [SerializeField] private GameObject Illustration;
    [SerializeField] private UnityEngine.UI.Image IllustrationImage;

    [SerializeField] private GameObject BonusItems;
    /// <summary>
    /// A single bonus reward goes into BonusItems at PrizeTileSpawnPoint; two or more go into
    /// BonusItems5 at PrizeTileSpawnPoint5, which is also the grid that expands and collapses.
    /// </summary>
    [SerializeField] private GameObject BonusItems5;
    [SerializeField] private Transform PrizeTileSpawnPoint;
    [SerializeField] private Transform PrizeTileSpawnPoint5;
    /// <summary>
    /// Every label here receives the same localized BonusDescription, and only when bonus ids
    /// exist.
    /// </summary>
    [SerializeField] private LORNETIATextMeshProUGUI[] BonusConditionText;

    [SerializeField]
    private UITweenController ShowSkinIncludedTween;
    [SerializeField]
    private UITweenController HideSkinIncludedTween;

    [SerializeField]
    private UnityEngine.UI.Image SkinIcon;

    [Header("NestedPanel")]
    [SerializeField]
    private GachaLootTableNestedScript lootTableScript;

    [SerializeField] private GameObject BonusItemsPlaceholder;
    [SerializeField] private UnityEngine.UI.LayoutElement BonusItemsPlaceholderLayoutElement;
    /// <summary>
    /// Total height shared by the nested loot table and the bonus placeholder; bonusDefaultHeight
    /// is reserved for the bonus strip when it is showing.
    /// </summary>
    private float nestedPanelMaxHeight = 737f;
    private float bonusDefaultHeight = 140f;
    [SerializeField] private UnityEngine.GameObject BonusButton;
    [SerializeField] private UnityEngine.UI.Image BonusIcon;
    /// <summary>
    /// Copied as the first child of each bonus tile so it draws behind the tile's own graphics.
    /// </summary>
    [SerializeField] private UnityEngine.GameObject YellowGlowTemplate;

    
    // --------------------------------------
    private int mCurrentFeaturedSSIndex = -1;
    /// <summary>
    /// Seconds an expanded bonus tip stays open before BonusTipAutoHideSeq toggles it closed.
    /// </summary>
    private float autoHideTime = 3.0f;

    // bonus : controll width
    private bool showingBonus;

    // ----------------------------------
    // about open gacha
    private GachaEventStatus mGachaEventStatus = null;
    private GachaDetailInfo mGachaDetailInfo = null;
    private ButtonSet GachaTokenButton;
    /// <summary>
    /// bMacGuffin means the event costs more than one unit of its currency; bAlternateCurrency
    /// means the currency names a second currency to buy with. Together they pick the button layout
    /// and error path.
    /// </summary>
    private bool bMacGuffin = false;
    private bool bAlternateCurrency = false;

    /// <summary>
    /// One string per detail-info reward, expected as "id:count"; stays null when the detail info
    /// is unavailable or has no reward list.
    /// </summary>
    private string[] BonusItemIds = null;
    /// <summary>
    /// Tile GameObjects in spawn order; the bonus cycle and expand sequence index into it with
    /// activeBonusIndex.
    /// </summary>
    private List<GameObject> BonusItemList = null;


    /// <summary>
    /// Set after a gacha open so the observer refreshes this screen when it regains the top;
    /// OnClickInfoButton clears it.
    /// </summary>
    private bool NeedRefresh;
    bool low_end;
    /// <summary>
    /// Latches after the first PopulateBonusItems call, so Refresh never spawns a second set of
    /// tiles.
    /// </summary>
    private bool bonusItemSpawned;
    /// <summary>
    /// Non-null while a purchase is being handled; OnCurrencyGachaGetClicked ignores taps until
    /// OnOpenGacha or an error path clears it.
    /// </summary>
    private ButtonSet mCurrentButtonSet;

    /// <summary>
    /// Holds the running observer so a second open does not start a duplicate; the observer clears
    /// it when it finishes.
    /// </summary>
    private Coroutine coObserver = null;

    [Header("show 2D character on low end devices")]
    [SerializeField] private UnityEngine.UI.Image Roster_2d_Character_Texture;
    [SerializeField] private UnityEngine.UI.Image Roster_2d_Background_Texture;

    public GachaEventStatus GetSelectedGacha()
    {
        return this.mGachaEventStatus;
    }

    public override void Setup()
    {

    }

    /// <summary>
    /// Reads the two info entries, marks the event as seen, converts the reward list into bonus id
    /// strings, then waits 0.2 seconds before Populate. The base PushRoutine runs only after the
    /// screen is populated.
    /// </summary>
    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        if (info.KeyExists(INFO_EVENT_STATUS)) { mGachaEventStatus = info.Get<GachaEventStatus>(INFO_EVENT_STATUS); }
        if (info.KeyExists(INFO_EVENT_INFO))   { mGachaDetailInfo  = info.Get<GachaDetailInfo>( INFO_EVENT_INFO); }

        // The detail info stops flagging the event as new, and the status records the visit time.
        mGachaDetailInfo.isNew = false;
        mGachaEventStatus.SaveVisitNow();

        // Create reward items for bonus item slots
        BonusItemIds = null;
        // The event must be available and carry a reward list for any bonus ids to exist;
        // otherwise PopulateBonusItems shows no bonus and showingBonus keeps its default false.
        if (mGachaDetailInfo != null && mGachaDetailInfo.rewardList != null && mGachaDetailInfo.isAvailable)
        {
            BonusItemIds = new string[mGachaDetailInfo.rewardList.Count];
            for (int i = 0; i < mGachaDetailInfo.rewardList.Count; ++i)
            {
                // Each reward object is turned into its string form, which PopulateBonusItems
                // later splits on ':'.
                BonusItemIds[i] = System.Convert.ToString(mGachaDetailInfo.rewardList[i]);
            }
        }

        yield return new WaitForSeconds( 0.2f );
        this.Populate();
        // The main menu's preview light is turned off while this screen is up; PopRoutine turns it
        // back on.
        MisaFen.Singleton<MainMenuController>.Instance.SetSSPreviewLightObject( false );
        // Asks the analytics manager to fire the gacha-detail interstitial trigger with empty
        // extra fields.
        WPAnalyticsManager.Instance.TriggerInterstitialForLeanPlum("trigger.interstitial_gacha_detail", string.Empty, string.Empty);
        yield return base.PushRoutine(info);
    }

    public override IEnumerator PopRoutine()
    {
        // Stops the preview rotation, the bonus cycle, the auto-hide timer and any observer before
        // the screen leaves.
        this.StopAllCoroutines();
        MisaFen.Singleton<MainMenuController>.Instance.SetSSPreviewLightObject( true );
        // Releases the top menu currency lock that OnGachaGetClicked sets before a server open;
        // OnFocus and OnDestroy release it too.
        if ( TopMenuController.HasInstance )
            TopMenuController.Instance.isLockCurrency = false;
        
        return base.PopRoutine();
    }

    public override void OnFocus()
    {
        if ( TopMenuController.HasInstance )
            TopMenuController.Instance.isLockCurrency = false;
        base.OnFocus();
    }

    public override void OnLostFocus()
    {
        // Plays the skin badge's hide tween only when the badge's parent is visible, so the badge
        // does not linger over the next screen.
        if ( SkinIcon != null && SkinIcon.transform.parent.gameObject.activeInHierarchy )
        {
            HideSkinIncludedTween.Play();
        }
        base.OnLostFocus();
    }

    void OnDestroy()
    {
        if ( TopMenuController.HasInstance )
            TopMenuController.Instance.isLockCurrency = false;
    }

    /// <summary>
    /// Called after a gacha open. Because PopulateBonusItems returns at once after its first call,
    /// only the currency stock, tooltip text and purchase buttons actually change here.
    /// </summary>
    public void Refresh()
    {
        PopulateBonusItems();
        PopulateMacGuffin();
        PopulateGachaPackButtons();
    }

	public void Populate()
	{
        bMacGuffin = false;
        // Read on each Populate; a low-end device shows a 2D portrait instead of refreshing the 3D
        // preview.
        low_end = MisaFen.KFFLODManager.IsLowEndDevice();

        if (mGachaEventStatus != null)
        {
            GachaEventData gachaEventData = mGachaEventStatus.Event;
            // Rotation restarts from the first featured item each time the screen is populated.
            mCurrentFeaturedSSIndex = 0;
            TitleText.text = LORNETIALocalization.Get(gachaEventData.Name);

            // Sentinels: if no reward contributes a rarity, min stays 99 above max 0 and
            // PopulateRarityRange hides the range. For example, poster rarities 3 and 5 with a
            // shard group of base rarity 4 give min 3 and max 5.
            int minStar = 99;
            int maxStar = 0;
            if (mGachaEventStatus.Event.WeightTable.AllPossibleRewards != null)
            {
                foreach (RewardEntry entry in mGachaEventStatus.Event.WeightTable.AllPossibleRewards)
                {
                    // Poster rewards contribute their recruited wrestler's Rarity. Currency
                    // rewards with a shard group id contribute the group's BaseRarity when it is
                    // above zero. Every other reward is ignored.
                    if (entry.ItemRewarded.ItemType == InventoryItemType.Poster)
                    {
                        if (entry.ItemRewarded.Poster.WrestlerToRecruit != null)
                        {
                            int star = entry.ItemRewarded.Poster.WrestlerToRecruit.Rarity;
                            if (star < minStar) minStar = star;
                            if (star > maxStar) maxStar = star;
                        }
                    }
                    else if (entry.ItemRewarded.ItemType == InventoryItemType.Currency)
                    {
                        if (!string.IsNullOrEmpty(entry.ItemRewarded.Currency.CharacterShardGroupId))
                        {
                            var ssGroup = DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData(entry.ItemRewarded.Currency.CharacterShardGroupId, true);
                            int star = ssGroup.BaseRarity;
                            if (star > 0)
                            {
                                if (star < minStar) minStar = star;
                                if (star > maxStar) maxStar = star;
                            }
                        }
                    }
                }
            }
            PopulateRarityRange(minStar, maxStar);

            // These flags must be set before PopulateGachaPackButtons runs below, since its layout
            // and the token button logic read them.
            bMacGuffin = (gachaEventData.Cost > 1);
            bAlternateCurrency = (gachaEventData.Currency.AlternateCurrency != null);

		    PopulateBonusItems();
            PopulateFeaturedItemList();
            PopulateMacGuffin();
            PopulateGachaPackButtons();

            // The nested loot table is filled only in the R2 layout, matching the per-frame resize
            // in Update.
            if ( UIManager.Instance.R2_Active && lootTableScript != null)
            {
                lootTableScript.Populate(mGachaEventStatus);
            }
        }
	}

    /// <summary>
    /// Sizes the bonus placeholder so it and the loot grid fill nestedPanelMaxHeight. With the
    /// bonus showing and grid height 400, max is 737-140=597, free space is 197, and minHeight
    /// becomes 140+197=337. With no bonus and grid height 500, minHeight is 237. A grid taller than
    /// the space leaves 140 or 0.
    /// </summary>
    private void UpdateNestedPanelSpaceholder()
    {
        float maxHeight = nestedPanelMaxHeight;
        float bonusHeight = bonusDefaultHeight;
        if (showingBonus)
        {
            maxHeight -= bonusHeight;
        }
        else
        {
            bonusHeight = 0f;
        }

        // Requires the loot table's RewardGrid to carry a VerticalLayoutGroup; Update calls this
        // only when lootTableScript is assigned.
        float contentHeight = lootTableScript.RewardGrid.GetComponent<UnityEngine.UI.VerticalLayoutGroup>().preferredHeight;
        float freeSpace = maxHeight - contentHeight;
        if (freeSpace > 0f)
        {
            bonusHeight += freeSpace;
            BonusItemsPlaceholderLayoutElement.minHeight = bonusHeight;
        }
        else
        {
            BonusItemsPlaceholderLayoutElement.minHeight = (!showingBonus) ? 0f : bonusDefaultHeight;
        }

        if (BonusButton != null)
        {
            // The bonus button is shown only while bonus tiles exist.
            BonusButton.SetActive(showingBonus);
        }

    }

    /// <summary>
    /// Spawns one scaled item tile per "id:count" bonus string, adds a glow behind each, and loads
    /// the first tile's texture into BonusIcon. With several tiles it collapses the grid instantly
    /// and starts cycling them.
    /// </summary>
    private void PopulateBonusItems()
    {
        GachaEventData gachaEventData = mGachaEventStatus.Event;

        if (bonusItemSpawned) 
        {
            return;
        }
        bonusItemSpawned = true;

        if (BonusItemIds != null)
        {
            // Defaults to the multi-item container; exactly one bonus switches to the single-item
            // container below.
            GameObject BonusItemsPlace = BonusItems5;
            Transform availablePrizeTileSpawnPoint = PrizeTileSpawnPoint5;

            showingBonus = BonusItemIds.Length > 0;

            if (BonusItemIds.Length == 1)
            {
                BonusItemsPlace = BonusItems;
                availablePrizeTileSpawnPoint = PrizeTileSpawnPoint;
            }

            if (BonusItemIds.Length > 0)
            {
                BonusItemsPlace.SetActive(true);
                BonusItemList = new List<GameObject>();
                for (int i = 0; i < BonusItemIds.Length; ++i)
                {
                    // An entry without ':' is skipped and gets no tile. For "abc: 3" the id is
                    // "abc" and the count 3; a count that does not parse leaves 0, because
                    // TryParse writes 0 on failure.
                    string[] BonusIDs = BonusItemIds[i].Split(':');
                    if (BonusIDs.Length > 1)
                    {
                        String itemId = BonusIDs[0].Trim();

                        int count = 0;
                        if (BonusIDs.Length >= 2)
                        {
                            int.TryParse(BonusIDs[1].Trim(), out count);
                        }
                        // An ArgumentException while building an entry or its tile drops just that
                        // entry, so BonusItemList can end up shorter than BonusItemIds.
                        try
                        {
                            RewardEntry itemR = new RewardEntry( itemId, count, 0, -1, PosterUsageType.None, 0, false);

                            ItemTileScript tileScript = ItemTileScript.CreateItemTile(availablePrizeTileSpawnPoint.transform);
                            tileScript.Populate( itemR, ItemNumberOrientation.Overlapping, -1, null, null, false);
                            tileScript.transform.localScale = new Vector3( 0.7f, 0.7f, 1.0f);

                            BonusItemList.Add(tileScript.gameObject);

                            // Sibling index 0 makes the glow render first, underneath the tile's
                            // other children.
                            var glow = UnityExtensions.InstantiateAsChild(tileScript.gameObject, YellowGlowTemplate);
                            glow.transform.SetSiblingIndex(0);
                            glow.transform.localPosition = Vector3.zero;

                            // Only the first successfully built bonus supplies the icon on the
                            // collapsed bonus button.
                            if (i == 0 && BonusIcon != null && tileScript != null)
                            {
                                itemR.LoadItemTextureToImage(BonusIcon);
                            }
                        }
                        catch ( ArgumentException ) {}
                    }
                }

                // A single bonus stays static. Two or more are first collapsed with instant=true,
                // so each phase of ExpandBonusSequence finishes in one frame, and then cycle from
                // index 0.
                if (BonusItemIds.Length > 1)
                {
                    CollapseBonusTip(true);
                    StartBonusCycle(0);
                }
            }

            foreach (LORNETIATextMeshProUGUI txt in BonusConditionText)
            {
                txt.text = LORNETIALocalization.Get(gachaEventData.BonusDescription);
            }
        }
    }

    /// <summary>
    /// Shows the 2D background and character images and clears any sprite left from a previous
    /// featured character before loading this wrestler's big portrait into the image.
    /// </summary>
    public void SpawnWrestler2dSprite( WrestlerItem wrestler )
    {
        if ( ( Roster_2d_Background_Texture != null ) )
            Roster_2d_Background_Texture.gameObject.SetActive( true );

        if ( ( Roster_2d_Character_Texture != null ) )
        {
            Roster_2d_Character_Texture.gameObject.SetActive( true );
            if ( Roster_2d_Character_Texture.sprite != null )
            {
                Roster_2d_Character_Texture.sprite = null;
            }

            LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage( wrestler.PortraitTextureBig, Roster_2d_Character_Texture );   
        }
    }

    
    /// <summary>
    /// Eases an image's alpha from _start to _end over 0.2 seconds on a sine ease-out curve. At
    /// timer 0.1 the rate is sin(π/4)≈0.707, so alpha is about 71% of the way there. The last line
    /// snaps it to _end exactly.
    /// </summary>
    IEnumerator FadeOutCoroutine(UnityEngine.UI.Image _img, float _start, float _end)
    {
        float rate = 0.0f;
        float timer = 0.0f;

        if (_img == null) yield break;

        float BonusItemFadeSec = 0.2f;
        while (timer < BonusItemFadeSec)
        {
            rate = timer / BonusItemFadeSec;
            rate = Mathf.Sin(Mathf.PI * 0.5f * rate);
            _img.color = new Color(1f, 1f, 1f, Mathf.Lerp(_start, _end, rate));

            timer += Time.deltaTime;
            yield return null;
        }

        _img.color = new Color(1f, 1f, 1f, _end);
    }

    
    /// <summary>
    /// Opens the poster detail screen for a poster reward; other reward kinds are ignored.
    /// </summary>
    void OnTapBonusItem(PosterTileScript _sc)
    {
	    RewardEntry reward = _sc.mReward;

        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        if (reward.ItemRewarded.Poster != null)
        {
            info.Add("poster", reward.ItemRewarded.Poster);
            MisaFen.Singleton<UIManager>.Instance.QueuePush("frontEnd_poster_detail", info);
        }
    }

    /// <summary>
    /// Shows the loot modal for a currency reward with its amount.
    /// </summary>
    void OnTapBonusItem(CurrencyTileScript _ct)
    {
        RewardEntry reward = _ct.CurrencyReward;
        if (reward.ItemRewarded.Currency != null)
        {
            InventoryModalsScript.ShowLoot(reward.ItemRewarded.Currency, reward.Amount, true ) ;
        }
    }

    /// <summary>
    /// Opens the poster detail for whichever featured item the rotation currently shows, with its
    /// details expanded.
    /// </summary>
    public void OnTapFeaturedSS()
    {
        GachaFeaturedItem featuredItem = GetCurrentFeaturedItem();
        if (featuredItem != null && featuredItem.item != null && featuredItem.item.Poster != null)
        {
            UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
            info.Add("poster", featuredItem.item.Poster);
            info.Add("showDetails", true);

            MisaFen.Singleton<UIManager>.Instance.QueuePush("frontEnd_poster_detail", info);
        }
    }
    
    public void OnTapBack()
    {
	    CloseScreen();
    }

    /// <summary>
    /// Turns off the gacha actor camera before the base class closes the screen.
    /// </summary>
    public override void CloseScreen()
    {
        MisaFen.Singleton<BottomMenuController>.Instance.DisableGachaActorCam(true);
        base.CloseScreen();
    }

    /// <summary>
    /// Hides the preview, title, detail button and illustration, then shows either the featured
    /// preview or a static illustration. The preview only rotates when there are at least two
    /// featured items.
    /// </summary>
    private void PopulateFeaturedItemList()
    {
        GachaEventData gachaEventData = mGachaEventStatus.Event;

        Illustration.SetActive(false);
        SSPreviewRootNode.SetActive(false);
        SSPreviewTitle.SetActive(false);
        SSDetailButton.SetActive(false);

        if (gachaEventData.IsFeaturedItemExist())
        {
            SSPreviewRootNode.SetActive(true);
            SSPreviewTitle.SetActive(true);
            SSDetailButton.SetActive(true);

            List<GachaFeaturedItem> list = new List<GachaFeaturedItem>();
            int itemCount = gachaEventData.GetFeaturedItemCount();
            for(int i = 0; i < itemCount; i++)
            {
                GachaFeaturedItem item = gachaEventData.GetFeaturedItem(i);
                list.Add(item);
            }

            if(2 <= itemCount)
            {
                // Both coroutines run at once: one sets the preview's ignore-parent flag when the
                // preview script appears, and the other begins the hide/show rotation.
                StartCoroutine(CanvasInitializeSequence());
                StartCoroutine(SSPreviewNextSequence());
            }
        }
        else
        {
            Illustration.SetActive(true);

            // Tries DetailArt as a sprite resource first. It falls back to an on-demand texture
            // load only when DetailTopBannerArt is not exactly "UI/Gacha/".
            if(!String.IsNullOrEmpty(gachaEventData.DetailArt))
            {
                Sprite sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(gachaEventData.DetailArt, typeof(Sprite)) as Sprite;
                if(sprite != null)
                {
                    IllustrationImage.sprite = sprite;
                }
                else if(gachaEventData.DetailTopBannerArt != "UI/Gacha/")
                {
                    LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(gachaEventData.DetailArt, IllustrationImage);
                }
            }
        }

        // Runs in both branches; it returns without effect when no featured item has a recruitable
        // wrestler.
        PopulateFeaturedSSPreview();
    }

    /// <summary>
    /// Polls each frame until the preview controller has created its preview script, with no
    /// timeout.
    /// </summary>
    IEnumerator CanvasInitializeSequence()
    {
        while (this.SSPreviewController.preview_script == null)
        {
            yield return null;
        }

        this.SSPreviewController.preview_script.SetIgnoreParentFlag(true);
    }

    /// <summary>
    /// First half of the rotation: after SSPreviewWaitTime and once ActiveRoot is visible, it plays
    /// the hide tween. The tween's callback starts SSPreviewModelProcessWait only if this object is
    /// still active, since Unity cannot start a coroutine on an inactive object. It also plays the
    /// preview's outro and hides the skin badge.
    /// </summary>
    public IEnumerator SSPreviewNextSequence()
    {
        // Wait a few seconds
        yield return new WaitForSeconds(SSPreviewWaitTime);

        while (!ActiveRoot.activeInHierarchy)
            yield return null;

        SSHideTween.PlayWithCallback(() =>
        {
            if (this.gameObject.activeInHierarchy)
            {
                StartCoroutine(SSPreviewModelProcessWait());
            }
        }, true);

        if ( SSPreviewController != null && SSPreviewController.preview_script != null && SSPreviewController.preview_script.outroTween != null)
            SSPreviewController.preview_script.outroTween.Play();

        if ( UIManager.Instance.DevSkin_Active && HideSkinIncludedTween != null && SkinIcon != null && SkinIcon.gameObject.activeInHierarchy )
        {
            HideSkinIncludedTween.PlayWithCallback( () =>
            {
                // The badge is deactivated only after its hide tween completes, so
                // PopulateFeaturedSSPreview can show it again for the next character.
                SkinIcon.gameObject.SetActive(false);
            }, true );
        }
    }

    /// <summary>
    /// Second half of the rotation: advances to the next valid featured item. If it is the same
    /// item as before, the chain simply ends and that character stays hidden. Otherwise it
    /// repopulates, waits 0.1 seconds, waits for visibility and a ready portrait, then plays the
    /// show tween, whose callback restarts SSPreviewNextSequence.
    /// </summary>
    private IEnumerator SSPreviewModelProcessWait()
    {
        while (!ActiveRoot.activeInHierarchy)
            yield return null;

        GachaFeaturedItem prev_item = GetCurrentFeaturedItem();
        GachaFeaturedItem item = GetNextFeaturedItem();

        // For example, with three featured items where only index 0 has a recruitable wrestler,
        // the next item is index 0 again and the rotation stops here.
        if (item != prev_item)
        {
            PopulateFeaturedSSPreview();

            // --------------
            if (!low_end)
            {
                this.SSPreviewController.RefreshSS(true);
                this.SSPreviewController.UpdatePanelInfo();
            }

            yield return new WaitForSeconds(0.1f);
            
            while (!ActiveRoot.activeInHierarchy)
                yield return null;

            // Waits on the preview controller's portrait-ready flag with no timeout, which covers
            // the low-end path too, where RefreshSS is skipped.
            while (!this.SSPreviewController.isSSPortraitReady)
            {
                yield return null;
            }

            // -----------
            SSShowTween.PlayWithCallback(() =>
            {
                if (this.gameObject.activeInHierarchy)
                {
                    StartCoroutine(SSPreviewNextSequence());
                }
            }, true);
        }
    }

    /// <summary>
    /// Advances mCurrentFeaturedSSIndex with wraparound until it finds an item whose poster
    /// recruits a wrestler, trying at most itemCount+1 positions. With three items and the index at
    /// 2, the next index tried is 0. If none qualify it returns null, and the index has still
    /// moved.
    /// </summary>
    private GachaFeaturedItem GetNextFeaturedItem()
    {
        GachaEventData gachaEventData = mGachaEventStatus.Event;
        GachaFeaturedItem item = null;
        int itemCount = gachaEventData.GetFeaturedItemCount();
        if (itemCount <= 0)
            return null;

        int loopCount = 0;
        while (loopCount <= itemCount)
        {
            loopCount += 1;
            mCurrentFeaturedSSIndex += 1;
            if (mCurrentFeaturedSSIndex >= itemCount)
            {
                mCurrentFeaturedSSIndex = 0;
            }
            item = gachaEventData.GetFeaturedItem(mCurrentFeaturedSSIndex);
            if (item != null && item.item != null && item.item.Poster != null && item.item.Poster.WrestlerToRecruit != null)
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the item at the current index as is. Only a null item falls back to
    /// GetNextFeaturedItem, which also moves the index; callers check the poster and wrestler
    /// themselves.
    /// </summary>
    private GachaFeaturedItem GetCurrentFeaturedItem()
    {
        GachaEventData gachaEventData = mGachaEventStatus.Event;
        GachaFeaturedItem item = null;
        int itemCount = gachaEventData.GetFeaturedItemCount();
        if (itemCount <= 0)
            return null;

        item = gachaEventData.GetFeaturedItem(mCurrentFeaturedSSIndex);
        if (item == null)
        {
            item = GetNextFeaturedItem();
        }
        return item;
    }

    /// <summary>
    /// Shows the current featured character: optional skin badge, then either a 2D portrait or the
    /// 3D preview, then one quadrant tile per feature_list entry.
    /// </summary>
    private void PopulateFeaturedSSPreview()
    {
		GachaEventData gachaEventData = mGachaEventStatus.Event;
        GachaFeaturedItem item = GetCurrentFeaturedItem();
        if(item == null || item.item == null || item.item.Poster == null || item.item.Poster.WrestlerToRecruit == null)
        {
            return;
        }

        SkinData skin = null;
        // Uses the first reward in the event's table whose skin belongs to the featured wrestler's
        // form group. Its icon is loaded, the badge is shown, and the skin is passed on to the
        // preview.
        if ( UIManager.Instance.DevSkin_Active && ShowSkinIncludedTween != null && SkinIcon != null )
        {
            WrestlerItem wrestler = new WrestlerItem( item.item.Poster.WrestlerToRecruit, 0 );
            RewardEntry[] RewardList = gachaEventData.WeightTable.AllPossibleRewards;
            
            foreach ( RewardEntry entry in RewardList )
            {
                if ( entry.ItemRewarded.Skin != null && entry.ItemRewarded.Skin.SSGroupID == wrestler.Form.GroupID )
                {
                    skin = entry.ItemRewarded.Skin;
                    LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage( skin.SkinVisual.SkinIcon, SkinIcon );
                    ShowSkinIncludedTween.Play();
                    break;
                }
            }
        }

        // Low-end devices still initialize the preview controller with the poster id so its panel
        // info updates, but they also show the 2D sprite.
        if (low_end)
        {
            WrestlerItem wrestler = new WrestlerItem( item.item.Poster.WrestlerToRecruit, 0 );
            SpawnWrestler2dSprite( wrestler );

            this.SSPreviewController.InitWithSSID( item.item.Poster.ID, skin );
            this.SSPreviewController.UpdatePanelInfo();
        }
        else if (this.SSPreviewController != null)
        {
            if (gachaEventData.IsFeaturedItemExist())
            {
                this.SSPreviewController.enabled = true;
                if (!String.IsNullOrEmpty(item.item.Poster.ID))
                {
                    this.SSPreviewController.InitWithSSID( item.item.Poster.ID, skin );
                    this.SSPreviewController.UpdatePanelInfo();
                }
            }
            else
            {
                this.SSPreviewController.enabled = false;
            }               
        }

        // Old quadrant tiles are destroyed before new ones are added, so repeated calls during
        // rotation do not stack tiles.
        if(gachaEventData.IsFeaturedItemExist())
        {
            foreach (GameObject q in Quadrants)
            {
                q.transform.DestroyAllChildren();
            }

            int count = item.feature_list.Length;
            for(int i = 0, size = count; i < size; ++i)
            {
                PopulateQuadrant(item, i, count);
            }
        }
	}

    /// <summary>
    /// Chooses the prefab and parent by feature count. One feature gets a large tile in quadrant 0.
    /// Two get large tiles in quadrants 0 and 1. Three get a large tile in quadrant 0 and two small
    /// ones in quadrant 1. Four get two small tiles in each quadrant. Any other count uses small
    /// tiles, with indices 0-1 in quadrant 0 and 2-3 in quadrant 1, and skips index 4 and up.
    /// </summary>
    private void PopulateQuadrant(GachaFeaturedItem _item, int _index, int _count)
    {               
        GameObject prefab = prefabQuadrant_1_4;
        switch (_count)
        {
            case 1:
            case 2:
            {
                prefab = preafbQuadrant_2_4;
                break;
            }
            case 3:
            {
                if (_index == 0)
                {
                    prefab = preafbQuadrant_2_4;
                }
                break;
            }
        }

        
        GameObject parent = Quadrants[0];
        switch (_count)
        {
            case 1:
            {
                break;
            }
            case 2:
            {
                if (_index == 1)
                {
                    parent = Quadrants[1];
                }
                break;
            }
            case 3:
            {
                if (_index > 0)
                {
                    parent = Quadrants[1];
                }
                break;
            }
            case 4:
            {
                if (_index > 1)
                {
                    parent = Quadrants[1];
                }
                break;
            }
            default:
            {
                if (_index > 1)
                {
                    parent = Quadrants[1];
                }
                if (_index > 3) return;
                break;
            }
        }

        GameObject go = UnityExtensions.InstantiateAsChild(parent.transform, prefab);
        LootQuadrantTileScript script = go.GetComponent<LootQuadrantTileScript>();
        if (script != null)
        {
            script.Populate(_item, _index);
        }
    }

    /// <summary>
    /// Shown only when the event costs more than one unit. Fills the icon, the player's stock and
    /// the tooltip text, where &lt;currency&gt;, &lt;amount&gt; and &lt;spincount&gt; become the
    /// currency name, the event Cost and 1.
    /// </summary>
    private void PopulateMacGuffin()
    {
		GachaEventData gachaEventData = mGachaEventStatus.Event;

        if (gachaEventData.Cost > 1)
        {
            MacGaffin.SetActive(true);

            // The icon load is skipped when the icon path is exactly "UI/Gacha/".
            if (gachaEventData.Currency.IconTexture != "UI/Gacha/")
            {
                LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(gachaEventData.Currency.IconTexture, MacGaffinImage);
            }

            int currencyAmount = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(gachaEventData.Currency.ID);
            int spins = 1;

            MacStockText.text = currencyAmount.ToString();

            string str = LORNETIALocalization.Get("!!EVENT_MACGAFFIN_DETAIL");
            str = str.Replace("<currency>", gachaEventData.Currency.CurrencyName);
            str = str.Replace("<amount>", gachaEventData.Cost.ToString());
            str = str.Replace("<spincount>", spins.ToString());

            toolTipStr = str;
        }
        else
        {
            MacGaffin.SetActive(false);
        }
    }

    /// <summary>
    /// Runs every frame from Update. The timer is visible only for limited-time events not flagged
    /// HideTimer, but its text is rebuilt for any limited-time event.
    /// </summary>
    public void UpdataCountdownTimer()
    {
        if (mGachaEventStatus != null)
        {
            // Set timer
            CountdownTimer.SetActive(!mGachaEventStatus.Event.HideTimer && mGachaEventStatus.LimitedTimeGacha);
            if (mGachaEventStatus.LimitedTimeGacha)
            {
                uint timeLeft = DataManager<GachaEventDataManager, GachaEventData>.Instance.GetEventGachaTimeLeft( mGachaEventStatus );
                // The manager's unsigned time left is cast to int before being formatted as a days
                // string.
                CountdownTimerText.text = PlayerInfoScript.BuildSeasonDaysString((int)timeLeft);
            }
        }
        else
        {
            CountdownTimer.SetActive(false);
        }
    }

    /// <summary>
    /// Lays out the purchase buttons. Without an alternate currency only the token button at index
    /// 0 can show. With one, each button gets a pack count, discount and price in the alternate
    /// currency, and button 0 may be turned into a claim button for the event currency.
    /// </summary>
    private void PopulateGachaPackButtons()
    {
		GachaEventData gachaEventData = mGachaEventStatus.Event;

         //standard gacha only allows one gacha purchase per gacha detail menu open
        if( !bAlternateCurrency )
		{
			// All buttons are hidden first. The token path below re-activates button 0 through
			// SetGachaTokenButtonParameter.
			foreach( ButtonSet btnSet in GachaCurrencyButtons )
			{
				btnSet.ButtonParent.SetActive(false);
			}
			
			GachaTokenButton = GachaCurrencyButtons[0];
			PopulateGachaTokenButtons();
		}
		//allow user to buy as many gacha packs as they want
		else
		{
			foreach( ButtonSet otherBtnSet in GachaCurrencyButtons )
			{
				// A button whose GachaPullOption is not 1, 2 or 3 keeps a pack count of 1 and no
				// discount.
				int currentGachaPackCount = 1;
				int currentGachaCost = gachaEventData.Cost;
				float discount = 0f;
				if( otherBtnSet.GachaPullOption == 1 )
				{
					currentGachaPackCount = gachaEventData.GachaPullOption1;
					discount = gachaEventData.GachaPullOption1_Discount;
				}
				else if( otherBtnSet.GachaPullOption == 2 )
				{
					currentGachaPackCount = gachaEventData.GachaPullOption2;
					discount = gachaEventData.GachaPullOption2_Discount;
				}
				else if( otherBtnSet.GachaPullOption == 3 )
				{
					currentGachaPackCount = gachaEventData.GachaPullOption3;
					discount = gachaEventData.GachaPullOption3_Discount;
				}
				
				if( otherBtnSet.CurrencyIcon != null )
				{
					otherBtnSet.CurrencyIcon.gameObject.SetActive( true ); 
				}

                if ( otherBtnSet.PercentOffParent != null )
                {
                    if ( discount > 0 )
                    {
                        string pctOffStr = LORNETIALocalization.Get( "!!LIVE_DISCOUNT" );
                        // The discount is a fraction turned into a whole percent by truncation:
                        // 0.3 gives 30 and 0.155 gives 15.
                        int pct = (int)( discount * 100 );

                        otherBtnSet.PercentOffParent.SetActive( true );
                        if ( otherBtnSet.PercentOffLabel != null )
                        {
                            otherBtnSet.PercentOffLabel.text = pctOffStr.Replace( "<Percent>", pct.ToString() );
                        }
                    }
                    else
                    {
                        otherBtnSet.PercentOffParent.SetActive( false );
                    }
                }

                // An event pull option set to 0 hides that button entirely.
                if( currentGachaPackCount == 0 )
				{
					otherBtnSet.ButtonParent.SetActive( false );
				}
				else
				{
					otherBtnSet.GachaPackCount = currentGachaPackCount;
					otherBtnSet.Currency = gachaEventData.Currency.AlternateCurrency;
					
					// For example, an alternate cost of 10 per unit, 10 packs and an event Cost of
					// 2 give 200. A discount of 0.1 removes (int)20, for a price of 180.
					int cost = gachaEventData.Currency.AlternateCurrencyCost * currentGachaPackCount * currentGachaCost;
					int discountAmount = (int)( cost * discount );
					otherBtnSet.Cost = cost - discountAmount;
					
					otherBtnSet.ButtonParent.SetActive( true );
					otherBtnSet.purchaseLabel.text = LORNETIALocalization.Get( "!!BUY" );
					otherBtnSet.CostLabel.text = otherBtnSet.Cost.ToString();
					otherBtnSet.CountLabel.text = "x " + otherBtnSet.GachaPackCount.ToString();
					otherBtnSet.CurrencyIcon.gameObject.SetActive( true );
					bool shouldUseGenericProperty = false;
					
					// The token logic can overwrite this button's currency, cost and labels with a
					// claim for the event currency. When it loads the icon itself it returns true,
					// and the generic icon load below is skipped.
					if( otherBtnSet == GachaCurrencyButtons[0] ) //CASH BONUS TOKEN, PULL 1 UNIT SPIN
					{
						GachaTokenButton = GachaCurrencyButtons[0];				
						shouldUseGenericProperty = PopulateGachaTokenButtons();
					}
					
					if( !shouldUseGenericProperty )
					{
						LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(otherBtnSet.Currency.IconTexture, otherBtnSet.CurrencyIcon);
					}
				}
			}
		}
    }

	/// <summary>
	/// Counts how many pulls the player's event currency covers, with integer division capped at
	/// 40. 7 units at Cost 3 give 2 boxes costing 6; 250 at Cost 3 give 83, capped to 40, costing
	/// 120. With at least one box the button becomes a claim button. With none in the standard
	/// layout it shows 0 boxes at cost 0 and is made non-interactable. With none in the alternate
	/// layout it keeps its buy setup and returns false.
	/// </summary>
	private bool PopulateGachaTokenButtons()
	{
		ResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;
		GachaEventData gachaEventData = mGachaEventStatus.Event;
		CurrencyData cashData = gachaEventData.Currency;
		
		int cashAmount = resourceData.GetCurrencyAmount(cashData.ID);
		int tokenBoxCount = Mathf.FloorToInt((float)(cashAmount/gachaEventData.Cost));
        tokenBoxCount = Mathf.Min(40, tokenBoxCount);
        
		// temp hard code
		GachaTokenButton.UseToken = false;

		bool bShouldUseGenericDisplayFunctionProperty = false;
		
		if( tokenBoxCount > 0 ) 
		{
			bShouldUseGenericDisplayFunctionProperty = SetGachaTokenButtonParameter( tokenBoxCount, gachaEventData.Cost*tokenBoxCount );
		}
		else if( bMacGuffin && tokenBoxCount > 0 ) //1 MACGUFFIN PURCHASE UNIT SPIN
		{
			bShouldUseGenericDisplayFunctionProperty = SetGachaTokenButtonParameter( 1, gachaEventData.Cost ); 
		}
		else if( !bAlternateCurrency ) //1 CASH PURCHASE UNIT SPIN
		{
			bShouldUseGenericDisplayFunctionProperty = SetGachaTokenButtonParameter( tokenBoxCount, gachaEventData.Cost*tokenBoxCount ); 
            SetGachaButtonSetButtonActive(GachaTokenButton, false);
		}
		
		return bShouldUseGenericDisplayFunctionProperty;					
	}

    /// <summary>
    /// Clears interactable on the Button component of the set's parent, if it has one.
    /// </summary>
    private void SetGachaButtonSetButtonActive(ButtonSet buttonSet, bool isOn)
    {
        UnityEngine.UI.Button buttonComponent = buttonSet.ButtonParent.gameObject.GetComponent<UnityEngine.UI.Button>();
        if(buttonComponent != null)
        {
            buttonComponent.interactable = false;
        }
    }
	
	/// <summary>
	/// Turns the token button into a claim for _boxCount pulls at _cost of the event currency and
	/// sets UseToken. It returns true only when it also loaded the currency icon.
	/// </summary>
	private bool SetGachaTokenButtonParameter( int _boxCount, int _cost )
	{
		bool bShouldUseGenericDisplayFunctionProperty = false;
		
		GachaEventData gachaEventData = mGachaEventStatus.Event;	
		
		GachaTokenButton.Currency = gachaEventData.Currency;
		GachaTokenButton.Cost = _cost;
		GachaTokenButton.ButtonParent.SetActive(true);
		GachaTokenButton.GachaPackCount = _boxCount;
		GachaTokenButton.purchaseLabel.text = LORNETIALocalization.Get( "!!BUTTON_CLAIM" );
		GachaTokenButton.CostLabel.text = _cost.ToString();
		GachaTokenButton.CountLabel.text = "x "+_boxCount.ToString();

		if( GachaTokenButton.CurrencyIcon != null )
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(GachaTokenButton.Currency.IconTexture, GachaTokenButton.CurrencyIcon);
			bShouldUseGenericDisplayFunctionProperty = true;
		}		
		
		GachaTokenButton.UseToken = true;
		
		return bShouldUseGenericDisplayFunctionProperty;
	}
	
    /// <summary>
    /// Ignores the tap while another purchase is still being handled.
    /// </summary>
    public void OnCurrencyGachaGetClicked(int n)
    {
        if (mCurrentButtonSet == null) OnGachaGetClicked(n);
    }

    /// <summary>
    /// Handles a buy or claim tap. It rejects a cost that is unaffordable or zero, runs a local
    /// grant during the first-time flow, and otherwise locks the currency display and asks
    /// GachaManager to open the chosen number of boxes.
    /// </summary>
    public void OnGachaGetClicked(int num)
    {
        GachaEventData gachaEventData = mGachaEventStatus.Event;
        mCurrentButtonSet = GachaCurrencyButtons[num];

        int amount = 0;
        bool bUsingCashBonus = mCurrentButtonSet.UseToken;
        amount = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(mCurrentButtonSet.Currency.ID);

        // A zero cost is treated like a shortfall. A special-currency claim skips the popup but
        // still plays the error sound. The standard layout shows a not-enough-currency message.
        // The alternate layout offers a cash pack for the gap (cost 180 with 150 owned offers 30)
        // and retries this same button after a purchase.
        if (amount < mCurrentButtonSet.Cost || mCurrentButtonSet.Cost == 0)
        {
            if (!(bMacGuffin && bUsingCashBonus))
            {
                if (!bAlternateCurrency)
                {
                    string message = LORNETIALocalization.Get("!!GACHA_NOT_ENOUGH_CURRENCY");
                    message = message.Replace("<currency>", mCurrentButtonSet.Currency.CurrencyName);
                    string desception = LORNETIALocalization.Get("!!GACHA_NOT_ENOUGH_CURRENCY");
                    desception = desception.Replace("<currency>", mCurrentButtonSet.Currency.CurrencyName);
                    SimplePopupController.Instance.ShowMessage(message, desception);
                }
                else
                {
                    StorePackOfferPopup.ShowCashPackOffer(mCurrentButtonSet.Cost - amount, LORNETIALocalization.Get("!!CURRENCY_CASH_ACCESS_LOOT"), () =>
                    {
                        OnGachaGetClicked(num);
                    }, new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.loot, "loot"));
                }
            }   
            LORNETIASoundPlayer.Instance.PlayErrorSound();
            // Cleared before returning so the retry from the cash pack offer is not blocked by the
            // in-flight guard.
            mCurrentButtonSet = null;
            return;
        }

        // A GachaPackCount of -1 falls back to using the cost as the number of boxes.
        int boxOpenCount = ((mCurrentButtonSet.GachaPackCount != -1) ? (mCurrentButtonSet.GachaPackCount) : mCurrentButtonSet.Cost);
        // Before the tutorial flow is complete, no server open happens. The cost is taken locally
        // from HardCurrency, the fixed tutorial character's poster is granted locally, and the
        // reward sequence shows that single poster.
        if (!TutorialController.Instance.IsFTUEComplete())
        {
            WPAnalyticsTransaction transaction = WPAnalyticsTransaction.CreateGachaGameTransaction(mGachaEventStatus, boxOpenCount);
            PlayerInfoScript.Instance.SaveData.ResourcesData.ConsumeCurrencyFromInventoryLocal("HardCurrency", mCurrentButtonSet.Cost, transaction);

            PosterData poster = null;
            if (UIManager.Instance.FTUE_V2) poster = DataManager<PosterDataManager, PosterData>.Instance.GetPosterThatRecruitWrestler(MiscParams.FtueCharacter2);
            else poster = DataManager<PosterDataManager, PosterData>.Instance.GetPosterThatRecruitWrestler(MiscParams.FtueCharacter3);
            PlayerInfoScript.Instance.SaveData.ResourcesData.AddPosterLocal(poster, 1, transaction);     

            List<RewardEntry> rewardEntryList = new List<RewardEntry>();
            try
            {
                rewardEntryList.Add(new RewardEntry(poster.ID, 1, 0, -1, PosterUsageType.None, 0, false));
            }
            catch (System.ArgumentException) {}

            MisaFen.Singleton<GachaSequenceController>.Instance.Show(rewardEntryList, boxOpenCount, mGachaEventStatus);

            if (coObserver == null)
            {
                coObserver = StartCoroutine(GachaOpenSequenceObserver());
            }

            NeedRefresh = true;
            mCurrentButtonSet = null;
            return;
        }

        if (TopMenuController.HasInstance)
            TopMenuController.Instance.isLockCurrency = true;

        // Reports 1 only when buying with the alternate currency and the box count equals the
        // third pull option's count. For example, option 3 of 10 and a 10-box purchase give 1; a
        // token claim always gives 0.
        int cashedInCount = ((bUsingCashBonus || boxOpenCount != gachaEventData.GachaPullOption3) ? 0 : 1);
        // The currency lock set above is released in OnFocus, PopRoutine or OnDestroy, not in the
        // callback.
        MisaFen.Singleton<GachaManager>.Instance.OpenGacha(mGachaEventStatus, bUsingCashBonus, boxOpenCount, cashedInCount, new MessageCallback(this.OnOpenGacha));
    }

    /// <summary>
    /// Acts on whether GachaManager holds rewards rather than on the success argument. It tracks
    /// every reward for analytics, flags duplicate posters, reorders and saves, then shows the
    /// reward sequence. The in-flight button is cleared in every case.
    /// </summary>
    void OnOpenGacha(bool success, Dictionary<string, object> dict)
    {
        var gm = GachaManager.Instance;
        if (gm.HasRewards())
        {
            List<RewardEntry> rewardEntries = gm.RewardEntries;
            GachaEventStatus ges = gm.GachaEvent;
            var useToken = gm.UseToken;
            var amount = gm.Amount;
            WPAnalyticsTransaction transaction = gm.LastAnalyticsTransaction;
            string transactionID = transaction == null ? "unknown" : transaction.mTransactionID;

            bool dupeRecieved = false;
            foreach (RewardEntry reward in rewardEntries)
            {
                if (reward.ItemRewarded.Poster != null)
                {
                    if (reward.ItemRewarded.PosterUsage == PosterUsageType.Dupe)
                    {
                        dupeRecieved = true;
                    }
                }

                WPAnalyticsManager.Instance.TrackGacha(ges, reward, amount, useToken, transactionID);                  
            }

            // Rewards are reordered only after tracking, so analytics receives them in the order
            // GachaManager returned.
            rewardEntries = MisaFen.Singleton<GachaManager>.Instance.ArrangeRewardOrder(rewardEntries);

            // Player data is saved before the reward sequence starts playing.
            PlayerInfoScript.Instance.SaveWP();        

            NeedRefresh = true;
            MisaFen.Singleton<GachaSequenceController>.Instance.Show(rewardEntries, amount, ges);

            if (coObserver == null)
            {
                // start observer
                coObserver = StartCoroutine(GachaOpenSequenceObserver());
            }

            if (dupeRecieved)
            {
                ToastController.ShowItemReceived();
            }
        }
        mCurrentButtonSet = null;
    }


    /// <summary>
    /// Waits until the reward sequence is no longer active, then until this screen's prefab is the
    /// top screen again, before doing the pending refresh and freeing the observer slot.
    /// </summary>
    IEnumerator GachaOpenSequenceObserver()
    {
        while (MisaFen.Singleton<GachaSequenceController>.Instance.GachaSequenceActive)
        {
            yield return null;
        }

        // This first check lets the refresh happen in the same frame when this screen is already
        // on top; the loop below covers other screens pushed over it.
        bool done = false;
        UIScreen scr = MisaFen.Singleton<UIManager>.Instance.TopScreen();
        if (scr != null)
        {
            if (scr.m_PrefabShortName == GachaDetailController.PREFAB_NAME)
            {
                done = true;
            }
        }
        while (!done)
        {
            scr = MisaFen.Singleton<UIManager>.Instance.TopScreen();
            if (scr != null)
            {
                if (scr.m_PrefabShortName == GachaDetailController.PREFAB_NAME)
                {
                    done = true;
                }
            }
            yield return null;
        }

        if (NeedRefresh)
        {
            Refresh();
        }
        NeedRefresh = false;
        coObserver = null;
    }

    public void OnClickInfoButton()
    {
        // Clearing the flag means an observer still waiting will skip its Refresh after the loot
        // table screen is shown.
        NeedRefresh = false;
        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add(GachaLootTableController.GACHA_EVENT, mGachaEventStatus);

        MisaFen.Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_gacha_table"), info);
    }

    public void OnClickMacGuffinButton()
    {
        // toolTipStr already holds the filled-in tooltip text, and it is looked up again as a
        // localization key here.
        string toolTipText = LORNETIALocalization.Get(toolTipStr);

        UIToolTipController.Instance.Show(toolTipRoot, toolTipConfig, toolTipText);
    }

    //-----------------------------------
    // bonus item
    private float collapsedHeight = 130f;
    public GameObject expandedBonusRoot;
    /// <summary>
    /// Measured on each expand or collapse by letting the grid fit all tiles; the collapsed target
    /// is collapsedHeight, 130.
    /// </summary>
    private float expandedHeight;
    /// <summary>
    /// Which tile the cycle is showing; expand fades only this tile out, and collapse resumes
    /// cycling from it.
    /// </summary>
    private int activeBonusIndex;
    private bool isBonusTipOpen = false;
    private Coroutine BonusTipAutoHideCo = null;

    private Coroutine bonusCycleCo;

    /// <summary>
    /// Toggles the bonus tip. Opening it also starts the auto-hide timer, which calls this method
    /// again after autoHideTime to close it; a manual close cancels that timer first.
    /// </summary>
    public void OnClickBonusButton()
    {
        if (isBonusTipOpen)
        {
            StopBonusTipAutoHide();
            isBonusTipOpen = false;
            CollapseBonusTip();
        }
        else
        {
            isBonusTipOpen = true;
            StartBonusTipAutoHide();
            ExpandBonusTip();
        }
    }

    private void StartBonusTipAutoHide()
    {
        // Any earlier timer is stopped first, so only one auto-hide is pending at a time.
        StopBonusTipAutoHide();
        BonusTipAutoHideCo = StartCoroutine(BonusTipAutoHideSeq());
    }

    private void StopBonusTipAutoHide()
    {
        if (BonusTipAutoHideCo != null) StopCoroutine(BonusTipAutoHideCo);
        BonusTipAutoHideCo = null;
    }

    private IEnumerator BonusTipAutoHideSeq()
    {
        yield return new WaitForSeconds(autoHideTime);

        OnClickBonusButton();
    }

    /// <summary>
    /// Shows the rarity range only for 1 ≤ min ≤ max ≤ 6. Min 3 and max 5 show three stars, a dash
    /// and five stars; min and max both 4 show only the min stars.
    /// </summary>
    private void PopulateRarityRange(int minStar, int maxStar)
    {
        if ((minStar <= 0) || (maxStar > 6) || (minStar > maxStar))
        {
            RarityRangeRoot.SetActive(false);
            return;
        }
        RarityRangeRoot.SetActive(true);

        WrestlerTileScript.SetRarityStars(minStar, RarityRangeMinStars);
        if (minStar < maxStar)
        {
            RarityRangeDash.SetActive(true);
            RarityRangeMaxRoot.SetActive(true);
            WrestlerTileScript.SetRarityStars(maxStar, RarityRangeMaxStars);
        }

        if (minStar == maxStar)
        {
            RarityRangeDash.SetActive(false);
            RarityRangeMaxRoot.SetActive(false);
        }
    }

    private void ExpandBonusTip()
    {
        StartCoroutine(ExpandBonusSequence(PrizeTileSpawnPoint5.transform.parent.gameObject, true));
    }


    private void CollapseBonusTip(bool instant = false)
    {
        StartCoroutine(ExpandBonusSequence(PrizeTileSpawnPoint5.transform.parent.gameObject, false, instant));
    }

    /// <summary>
    /// Runs under an input lock with the bonus cycle stopped. It fades tiles out over 0.1 seconds
    /// (all tiles on collapse, only the active one on expand) and measures the grid's full height
    /// with every tile laid out. It then tweens the grid height over 0.15 seconds. Expanding fades
    /// all tiles in over 0.1 seconds, while collapsing stacks the tiles and restarts the cycle.
    /// </summary>
    private IEnumerator ExpandBonusSequence(GameObject grid, bool isExpand, bool instant = false)
    {
        StopBonusCycle();
        InputLock.Lock();

        float pct = 0f;
        float timePassed = 0f;
        float timeMax = 0.10f;

        while (pct < 1f)
        {
            timePassed += Time.deltaTime;
            pct = timePassed / timeMax;

            // With instant set, pct jumps to 1, so each phase completes in a single frame.
            if (pct > 1f || instant) pct = 1f;

            if (!isExpand)
            {
                for (int j = 0; j < BonusItemList.Count; j++)
                {
                    BonusItemList[j].GetComponent<CanvasGroup>().alpha = Mathf.Lerp(1f, 0f, pct);
                }
            }
            else
            {
                BonusItemList[activeBonusIndex].GetComponent<CanvasGroup>().alpha = Mathf.Lerp(1f, 0f, pct);
            }

            yield return 0;
        }

        for (int jj = 0; jj < BonusItemList.Count; jj++)
        {
            BonusItemList[jj].gameObject.SetActive(true);
            BonusItemList[jj].GetComponent<UnityEngine.UI.LayoutElement>().ignoreLayout = false;
        }

        // The size fitter is enabled only long enough for a forced rebuild to report the grid's
        // natural height, then disabled so the height tween controls the size.
        grid.GetComponent<UnityEngine.UI.ContentSizeFitter>().enabled = true;
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(grid.GetComponent<RectTransform>());
        expandedHeight = grid.GetComponent<RectTransform>().GetHeight();
        grid.GetComponent<UnityEngine.UI.ContentSizeFitter>().enabled = false;

        for (int j = 0; j < BonusItemList.Count; j++)
        {
            BonusItemList[j].gameObject.SetActive(false);
        }

        float startHeight = (!isExpand) ? expandedHeight : collapsedHeight;
        float endHeight = (!isExpand) ? collapsedHeight : expandedHeight;

        pct = 0f;
        timePassed = 0f;
        timeMax = 0.15f;

        while (pct < 1f)
        {
            timePassed += Time.deltaTime;
            pct = timePassed / timeMax;

            if (pct > 1f || instant) pct = 1f;

            grid.GetComponent<RectTransform>().SetHeight(Mathf.Lerp(startHeight, endHeight, pct));

            yield return 0;
        }

        if (isExpand)
        {
            for (int j = 0; j < BonusItemList.Count; j++)
            {
                BonusItemList[j].GetComponent<UnityEngine.UI.LayoutElement>().ignoreLayout = false;
            }
            grid.GetComponent<UnityEngine.UI.ContentSizeFitter>().enabled = true;
            BonusButton.GetComponent<UnityEngine.UI.Touchable>().enabled = false;
        }
        else
        {
            for (int j = 0; j < BonusItemList.Count; j++)
            {
                BonusItemList[j].GetComponent<UnityEngine.UI.LayoutElement>().ignoreLayout = true;
                // Collapsed tiles stay out of layout and are stacked on the first tile's position,
                // so the cycle shows each one in the same spot.
                BonusItemList[j].transform.position = BonusItemList[0].transform.position;
            }
            grid.GetComponent<UnityEngine.UI.ContentSizeFitter>().enabled = false;
            BonusButton.GetComponent<UnityEngine.UI.Touchable>().enabled = true;
        }

        if (isExpand)
        {
            pct = 0f;
            timePassed = 0f;
            timeMax = 0.10f;

            while (pct < 1f)
            {
                timePassed += Time.deltaTime;
                pct = timePassed / timeMax;

                if (pct > 1f || instant) pct = 1f;

                for (int j = 0; j < BonusItemList.Count; j++)
                {
                    BonusItemList[j].SetActive(true);
                    BonusItemList[j].GetComponent<CanvasGroup>().alpha = Mathf.Lerp(0f, 1f, pct);
                }
                yield return 0;
            }
        }
        else
        {
            StartBonusCycle(activeBonusIndex);
        }

        InputLock.Unlock();
        yield return null;
    }

    /// <summary>
    /// Makes every tile transparent and removes it from layout before starting a fresh cycle at
    /// activeIndex, replacing any cycle already running.
    /// </summary>
    private void StartBonusCycle(int activeIndex)
    {
        StopBonusCycle();
        for (int jj = 0; jj < BonusItemList.Count; jj++)
        {        
            BonusItemList[jj].GetComponent<CanvasGroup>().alpha = 0;
            BonusItemList[jj].GetComponent<UnityEngine.UI.LayoutElement>().ignoreLayout = true;
        }

        activeBonusIndex = activeIndex;
        bonusCycleCo = StartCoroutine(CycleBonusSequence());
    }

    private void StopBonusCycle()
    {
        if ( bonusCycleCo != null)
        {
            StopCoroutine(bonusCycleCo);
            bonusCycleCo = null;
        }
    }

    /// <summary>
    /// Fades the active tile in at local (0, -50) over 0.2 seconds, holds it for 3 seconds, fades
    /// it out over 0.2 seconds, then moves to the next index with wraparound and starts the cycle
    /// again. With three tiles the order is 0, 1, 2, 0, at about 3.4 seconds per tile.
    /// </summary>
    private IEnumerator CycleBonusSequence()
    {
        BonusItemList[activeBonusIndex].gameObject.SetActive(true);
        BonusItemList[activeBonusIndex].transform.localPosition = new Vector3(0f, -50, 0f);

        float pct = 0f;
        float timePassed = 0f;
        float timeMax = 0.2f;

        while (pct < 1f)
        {
            timePassed += Time.deltaTime;
            pct = timePassed / timeMax;

            if (pct > 1f) pct = 1f;

            BonusItemList[activeBonusIndex].GetComponent<CanvasGroup>().alpha = pct;

            yield return 0;
        }

        yield return new WaitForSeconds(3.0f);

        pct = 0f;
        timePassed = 0f;
        timeMax = 0.2f;

        while (pct < 1f)
        {
            timePassed += Time.deltaTime;
            pct = timePassed / timeMax;

            if (pct > 1f) pct = 1f;

            BonusItemList[activeBonusIndex].GetComponent<CanvasGroup>().alpha = 1f - pct;

            yield return 0;
        }

        BonusItemList[activeBonusIndex].gameObject.SetActive(false);
        activeBonusIndex++;
        if (activeBonusIndex > (BonusItemList.Count - 1)) activeBonusIndex = 0;

        StartBonusCycle(activeBonusIndex);

    }
    
	//-----------------------------------
	//
	private void Update()
    {
        // Each frame refreshes the countdown and, in the R2 layout, re-fits the bonus placeholder
        // to the loot grid's current height.
        UpdataCountdownTimer();

        if ( UIManager.Instance.R2_Active && lootTableScript != null)
        {
            UpdateNestedPanelSpaceholder();
        }
    }
}
