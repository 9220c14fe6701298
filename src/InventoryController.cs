/*
 * Drives the inventory screen: it builds a list of the player's currency items for the chosen
 * category, sorts it, and feeds it to one of two scrollers. PushRoutine starts at Loot, subscribes
 * to stack-count changes and requests grab bags, and that callback chain (GrabBagCheckCallback,
 * then CurrencyRegenerationTimerCallback) ends in Populate. Choosing a category or a sort option
 * in the drop-downs re-enters Populate or SortApply. Populate picks the sort options, direction
 * and scroller for the category, gathers ScrollerDataLoot entries into mData, then calls SortApply
 * and PopulateDropDown so the drop-downs match the new options. Sorting goes through
 * ScrollerDataComparer, which asks each item to compare itself by one SortType at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using EnhancedUI.EnhancedScroller;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public class InventoryController : UIScreen
{
    #region Enums

    /// <summary>
    /// Keys a row of mInventorySortFilter can use. ScrollerDataLoot.CompareTo only handles Amount,
    /// Alphabetical and ID, so Color and Rarity compare as equal there, while GetSortDisplayName
    /// still has labels for them.
    /// </summary>
    public enum SortType
    {
        Alphabetical,
        Amount,
        Color,
        Rarity,
        ID
    }

    /// <summary>
    /// Selects which scroller SetCurrentScroller shows; in Populate only Stratagems uses
    /// Consumable, and every other category uses Square.
    /// </summary>
    public enum ScrollerType
    {
        Square,
        Consumable
    }

    #endregion

    #region Interface

    /// <summary>
    /// Implemented by list items so ScrollerDataComparer can compare two ScrollerDataBase values by
    /// a single key without knowing their concrete type.
    /// </summary>
    public interface IScrollerDataBaseCompareTo
    {
        int Compare(SortType sort, ScrollerDataBase otherData);
    }

    #endregion

    public AudioClip clickSound;

    [Header("Inventory Controller")]
    [SerializeField] private UITweenController FocusTween;
    [SerializeField] private UITweenController UnfocusTween;

    // Tween for when we sort the inventory.
    [SerializeField] private UITweenController SortRefresh_Show;
    [SerializeField] private UITweenController SortRefresh_Hide;

    [SerializeField] private GameObject mScrollerSquareRoot;
    /// <summary>
    /// SetCurrentScroller only ever hides this root; no ScrollerType shows it.
    /// </summary>
    [SerializeField] private GameObject mScrollerPosterRoot;
    [SerializeField] private GameObject mScrollerConsumableRoot;

    [SerializeField] private ScrollerController mScrollerSquare;
    [SerializeField] private ScrollerController mScrollerConsumable;

    [SerializeField] private ScrollRect mScrollRectSquare;
    [SerializeField] private ScrollRect mScrollRectPoster;
    [SerializeField] private ScrollRect mScrollerRectConsumable;

    [SerializeField] private LORNETIATextMeshProUGUI mTextTitle;
    [SerializeField] private Transform mSortButton;
    [SerializeField] private Transform mReverseButton;
    [SerializeField] private LORNETIATextMeshProUGUI mSortTypeText;
    [SerializeField] private Transform mSortArrow;

    [Header("DropDowns")]
    [SerializeField] private DropDownControllerScript categoryDropDown;
    [SerializeField] private DropDownControllerScript sortDropDown;

    [SerializeField] private LORNETIATextMeshProUGUI mTotalStack;
    [SerializeField] private GameObject mTotalStackObj;

    /// <summary>
    /// Category the list shows. PushRoutine resets it to Loot, and OnSetCategory and
    /// InventoryDropDownItem set it before calling Populate.
    /// </summary>
    public InventoryType currentInventoryType = InventoryType.Loot;

    public string InventoryTitle;

    /// <summary>
    /// Sort options for the current category, rebuilt by Populate. Each row is one option in the
    /// sort drop-down: its first key is the primary key and any later keys break ties in order. The
    /// selected row is mInventorySortFilterInd, which is also the sort drop-down's item index.
    /// </summary>
    private SortType[][] mInventorySortFilter;
    private int mInventorySortFilterInd = 0;
    /// <summary>
    /// Direction of the primary sort key. Populate sets a per-category default only when
    /// resetFilter is true, so the direction survives repopulates that do not reset.
    /// </summary>
    private bool mInventorySortAscending = true;

    /// <summary>
    /// Items shown in the current scroller; Populate replaces the array and SortApply sorts it in
    /// place.
    /// </summary>
    private ScrollerDataBase[] mData;
    /// <summary>
    /// Whichever of the two scrollers SetCurrentScroller last activated. It stays null until the
    /// first Populate, and while it is null SortApply does nothing.
    /// </summary>
    private ScrollerController mCurScroller;

    /// <summary>
    /// When set to true, the next OnFocus requests grab bags and repopulates; Populate clears it.
    /// </summary>
    public bool refreshOnFocus { get; set; }

    public override void Setup()
    {
    }

    #region UI handling functions

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        // The subscription made below is removed in PopRoutine using the same handler.
        currentInventoryType = InventoryType.Loot;

        // make sure the inventory is refreshed with the latest quantity
        Singleton<StackCountManager>.Instance.SubscribeToChanged(StackCountType.Stack_Inventory, OnInventoryStackCountChanged);

        // use this check here instead of OnEnable because the title might be localized while this object is disabled
        if (mTextTitle)
        {
            mTextTitle.text = InventoryTitle = LORNETIALocalization.Get("!!NAV_TITLE_INVENTORY");
        }

        // currentInventoryType was just set to Loot, so this switch takes the Loot branch. The
        // list is filled only when the grab-bag request calls back, and the callback ignores its
        // success flag, so a failed request still populates.
        switch (currentInventoryType)
        {
            case InventoryType.Loot:
                Singleton<GrabBagManager>.Instance.RequestPurchasableBags(GrabBagManager.RequestBagsFilter.Token,
                    (success) =>
                    {
                        GrabBagCheckCallback(true);
                    },
                        false);
            break;

            default:
                Populate(true);
            break;
        }

        // This runs before the asynchronous Populate, so on the first push mInventorySortFilter is
        // still null and the sort drop-down gets no items. Populate calls PopulateDropDown again
        // once it has set the filter.
        PopulateDropDown();

        yield return base.PushRoutine(info);
    }

    public override IEnumerator PopRoutine()
    {
        Singleton<StackCountManager>.Instance.UnsubscribeFromChanged(StackCountType.Stack_Inventory, OnInventoryStackCountChanged);

        return base.PopRoutine();
    }

    public override void OnFocus()
    {
        base.OnFocus();

        // Unlike PushRoutine, this passes GrabBagCheckCallback directly, so the success flag
        // arrives as its resetFilter argument. GrabBagCheckCallback does not read it and ends in
        // Populate(true) while the screen is still registered.
        if (refreshOnFocus)
        {
            Singleton<GrabBagManager>.Instance.RequestPurchasableBags(GrabBagManager.RequestBagsFilter.Token,
                GrabBagCheckCallback,
                false);
        }

        FocusTween.Play();
    }

    public override void OnLostFocus()
    {
        base.OnLostFocus();
        UnfocusTween.Play();
    }

    /// <summary>
    /// The parameter shadows the field of the same name, hence the this. assignment. The index
    /// comes from the sort drop-down, whose item indices match the rows of mInventorySortFilter.
    /// </summary>
    public void OnClickSortType(int mInventorySortFilterInd)
    {
        // Before the first Populate there are no sort options, so the click is ignored and no
        // sound plays.
        if (mInventorySortFilter == null ||
            mInventorySortFilter.Length == 0)
        {
            return;
        }

        this.mInventorySortFilterInd = mInventorySortFilterInd;

        // Choosing an Amount-first option on Loot forces descending order, so the largest stacks
        // come first; other categories keep their current direction.
        if (mInventorySortFilter[mInventorySortFilterInd][0] == SortType.Amount)
        {
            if (currentInventoryType == InventoryType.Loot)
            {
                mInventorySortAscending = false;
            }
        }

        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound);

        SortApply();
    }

    public void OnClickSortReverse()
    {
        // This flips only the primary key's direction; ScrollerDataComparer negates the tie-break
        // keys regardless of this flag.
        mInventorySortAscending = !mInventorySortAscending;

        UpdateSortDirectionArrow();

        SortApply();
    }

    private void UpdateSortDirectionArrow()
    {
        // Ascending flips the arrow vertically (Y scale -1); descending shows it at its normal
        // scale.
        if (mInventorySortAscending)
        {
            sortDropDown.dropDownDisplay.ArrowRoot.transform.SetLocalScaleY(-1);
        }
        else
        {
            sortDropDown.dropDownDisplay.ArrowRoot.transform.SetLocalScaleY(1);
        }
    }

    /// <summary>
    /// Both scrollers are emptied and reset first, so the hidden one keeps no stale cells. Then
    /// only the chosen root is activated and mCurScroller points at its scroller. Unity's
    /// overloaded null checks let missing scene references be skipped.
    /// </summary>
    private void SetCurrentScroller(ScrollerType scrollType)
    {
        if (mScrollerSquare)
        {
            mScrollerSquare.SetData(new ScrollerDataBase[0]);
            mScrollerSquare.Reset();
        }

        if (mScrollerConsumable)
        {
            mScrollerConsumable.SetData(new ScrollerDataBase[0]);
            mScrollerConsumable.Reset();
        }

        if (mScrollerPosterRoot)
        {
            mScrollerPosterRoot.SetActive(false);
        }

        switch (scrollType)
        {
            case ScrollerType.Square:
            {
                if (mScrollerSquareRoot)
                {
                    mScrollerSquareRoot.SetActive(true);
                }

                if (mScrollerConsumableRoot)
                {
                    mScrollerConsumableRoot.SetActive(false);
                }

                mCurScroller = mScrollerSquare;
                break;
            }

            case ScrollerType.Consumable:
            {
                if (mScrollerSquareRoot)
                {
                    mScrollerSquareRoot.SetActive(false);
                }

                if (mScrollerConsumableRoot)
                {
                    mScrollerConsumableRoot.SetActive(true);
                }

                mCurScroller = mScrollerConsumable;
                break;
            }
        }
    }
    
    /// <summary>
    /// Each drop-down is initialised once, detected by a null dropDownDisplay, and its selection
    /// callback is wired at that point. Later calls only clear and redefine the items.
    /// </summary>
    private void PopulateDropDown()
    {
        if (categoryDropDown.dropDownDisplay == null)
        {
            categoryDropDown.InitDropDown();
            categoryDropDown.onClickReturnsIndex = true;
            categoryDropDown.onSelectIndex = OnSetCategory;
        }
        categoryDropDown.ResetDropDownData();

        if (sortDropDown.dropDownDisplay == null)
        {
            sortDropDown.InitDropDown();
            sortDropDown.onClickReturnsIndex = true;
            sortDropDown.onSelectIndex = OnClickSortType;
        }
        sortDropDown.ResetDropDownData();

        // category dropdown options here
        int i = 0;
        // Item index i follows Enum.GetValues order, and OnSetCategory casts the selected index
        // straight back to InventoryType. The two agree only while the enum's values run 0, 1, 2
        // and so on in order. Every enum value gets an entry, including Stratagems, even when
        // Populate would return early for it.
        foreach(InventoryType enumType in Enum.GetValues(typeof(InventoryType)))
        {
            categoryDropDown.DefineDropDownDataItem(i, enumType.ToString(),
                GetInventoryTypeText(enumType), string.Empty, currentInventoryType == enumType);
            i++;
        }

        // sort display here
        i = 0;
        if (mInventorySortFilter != null)
        {
            foreach (SortType[] sortType in mInventorySortFilter)
            {
                // The label names only the row's primary key, so the Amount-first row does not
                // mention its alphabetical tie-break.
                var displayName = GetSortDisplayName(i);

                // to fit sortDropDown.onSelectIndex() where the index is set to mInventorySortFilterInd
                sortDropDown.DefineDropDownDataItem(i, displayName, displayName, string.Empty,
                    i == mInventorySortFilterInd);
                i++;
            }
        }
        UpdateSortDirectionArrow();
        
        categoryDropDown.UpdateButtonDisplay();
        sortDropDown.UpdateButtonDisplay();
    }

    /// <summary>
    /// This relies on drop-down indices matching InventoryType values (see PopulateDropDown).
    /// Repopulating with resetFilter true also resets the sort option and direction.
    /// </summary>
    public void OnSetCategory(int index)
    {
        currentInventoryType = (InventoryType)index;

        PanelHideTweenCallback();
    }

    private void PanelHideTweenCallback()
    {
        Populate(true);

        // animate to show the new panel
        SortRefresh_Show.Play();
    }
    #endregion

    #region Populate

    /// <summary>
    /// The resetFilter argument is not read. When DevFactionV2_Active is on, the currency timers
    /// are refreshed and their callback repopulates. The direct call below also repopulates
    /// immediately, so the list is built once now and again when the refresh returns.
    /// </summary>
    private void GrabBagCheckCallback(bool resetFilter)
    {
        if (UIManager.Instance.DevFactionV2_Active)
        {
            CurrencyManager.Instance.RefreshAllCurrencyRegenerationTimer(CurrencyRegenerationTimerCallback);
        }

        CurrencyRegenerationTimerCallback(true, null);
    }

    private void CurrencyRegenerationTimerCallback(bool success, Dictionary<string, object> dict)
    {
        // we can get a delayed callback from a closed screen
        var inventoryScreen = UIManager.Instance.GetScreen<InventoryController>();
        // Both success and dict are ignored; Populate runs whenever UIManager still returns an
        // InventoryController screen.
        if (inventoryScreen == null)
        {
            return;
        }

        Populate(true);
    }

    /// <summary>
    /// Rebuilds the list for currentInventoryType. With resetFilter true, the sort option goes back
    /// to row 0 and the direction to the category default: descending for Loot, Shards and
    /// Stratagems, ascending for Firmware and ResearchTokens. With false, the previous index is
    /// kept, and it must still be a valid row of the newly built filter.
    /// </summary>
    public void Populate(bool resetFilter)
    {
        if (resetFilter)
        {
            mInventorySortFilterInd = 0;
        }
        // Because the flag is cleared here, any path that repopulates also cancels a pending
        // refresh on the next OnFocus.
        refreshOnFocus = false;

        var inventoryData = new List<ScrollerDataBase>();

        switch (currentInventoryType)
        {
            case InventoryType.Loot:
            {
                // Two options: amount with an alphabetical tie-break, and alphabetical alone.
                // Index 0 is the default after a reset.
                mInventorySortFilter =
                new SortType[][]{

                    new SortType[] {
                        SortType.Amount,
                        SortType.Alphabetical
                    },
                    new SortType[] {
                        SortType.Alphabetical
                    }
                };

                if (resetFilter)
                {
                    mInventorySortAscending = false;
                }

                // Setup the current scroller type
                SetCurrentScroller(ScrollerType.Square);
                
                // Get the current inventory of loot.
                Dictionary<string, ObscuredInt> currencyFieldInfo = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.CurrencyInventory;

                // Order matters here greatly, so make sure to just grab the items by hand so we can guarantee the order we need them to be in.
                CurrencyData data;

                // Health Pack.
                data = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData("HealthPack", true);
                // These up to four entries come from the currency definition alone and are added
                // without checking that the player holds any.
                if ((data != null) && (!data.isHidden)) { inventoryData.Add(new ScrollerDataLoot(data)); }

                // Skin Shard - Utility.
                data = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData("SkinShardToken", true);
                if ((data != null) && (!data.isHidden)) { inventoryData.Add(new ScrollerDataLoot(data)); }

                // Skin Shard - Premium.
                data = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData("SkinShardPremium", true);
                if ((data != null) && (!data.isHidden)) { inventoryData.Add(new ScrollerDataLoot(data)); }

                // Faction Tokens.
                if (Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName())
                {
                    data = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData("FactionToken", true);
                    if ((data != null) && (!data.isHidden)) { inventoryData.Add(new ScrollerDataLoot(data)); }
                }

                // Add the remaining spots.
                foreach (KeyValuePair<string, ObscuredInt> entry in currencyFieldInfo)
                {
                    // Zero stacks are skipped here. Negative values pass this test, and only the
                    // FightCardToken branch below re-checks for a positive amount.
                    if (entry.Value == 0) continue;

                    string itemId = entry.Key;
                   
                    CurrencyData item = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(itemId, true);
                    // Inventory keys with no currency definition are skipped.
                    if (item == null)
                    {
                        continue;
                    }

                    // always defer to the hidden flag first regardless if the server returns it in the inventory call or not
                    if (item.isHidden)
                    {
                        continue;
                    }

                    // Faction entries are skipped here, as are categories this switch does not
                    // name.
                    switch (item.CurrencyCategory)
                    {
                        case CurrencyData.CurrencyCategoryEnum.NormalCurrency:
                        case CurrencyData.CurrencyCategoryEnum.GachaToken:
                        case CurrencyData.CurrencyCategoryEnum.CashContractToken:
                            inventoryData.Add(new ScrollerDataLoot(item));
                            break;

                        case CurrencyData.CurrencyCategoryEnum.Faction:
                            break;

                        // A bag token is shown as the first grab bag registered for the token's
                        // ID. ScrollerDataLoot(GrabBag) takes its currency from that bag, and
                        // clicking the item opens the bag. A token with no registered bags is left
                        // out.
                        case CurrencyData.CurrencyCategoryEnum.BagToken:
                        {
                            List<GrabBag> bags;
                            if (Singleton<GrabBagManager>.Instance.tokenGrabBags.TryGetValue(item.ID, out bags) && bags.Count > 0)
                            {
                                inventoryData.Add(new ScrollerDataLoot(bags[0]));
                            }

                            break;
                        }
                        case CurrencyData.CurrencyCategoryEnum.FightCardToken:
                        {
                            ObscuredInt currency;
                            // The amount is looked up again by item.ID rather than by the loop
                            // key, and the token is added only for a positive count.
                            if (currencyFieldInfo.TryGetValue(item.ID, out currency) && currency > 0)
                            {
                                inventoryData.Add(new ScrollerDataLoot(item));
                            }

                            break;
                        }
                    }
                }
            }
            break;

            case InventoryType.Firmware:
            {
                // Firmware lists every visible CharacterXPCurrency definition the player holds at
                // least one of, alphabetical ascending by default. Each build also fires an
                // analytics interstitial trigger.
                mInventorySortFilter = new SortType[][]{
                    new SortType[] {
                        SortType.Alphabetical
                    }
                };

                if (resetFilter)
                {
                    mInventorySortAscending = true;
                }

                SetCurrentScroller(ScrollerType.Square);

                List<CurrencyData> list = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetDatabase().FindAll(m => m.CurrencyCategory == CurrencyData.CurrencyCategoryEnum.CharacterXPCurrency);
                foreach (var ct in list)
                {
                    if (!ct.isHidden)
                    {
                        int count = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(ct.ID);
                        if (count > 0)
                        {
                            inventoryData.Add(new ScrollerDataLoot(ct));
                        }
                    }
                }
                WPAnalyticsManager.Instance.TriggerInterstitialForLeanPlum("trigger.interstitial_inventory_xp_tokens");
            }
            break;
            case InventoryType.ResearchTokens:
            {
                // Same pattern as Firmware, for AbilityToken currencies, with its own analytics
                // trigger.
                mInventorySortFilter = new SortType[][]{
                    new SortType[] {
                       SortType.Alphabetical
                    }
                };

                if (resetFilter)
                {
                    mInventorySortAscending = true;
                }

                SetCurrentScroller(ScrollerType.Square);

                List<CurrencyData> list = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetDatabase().FindAll(m => m.CurrencyCategory == CurrencyData.CurrencyCategoryEnum.AbilityToken);
                foreach (var ct in list)
                {
                    if (!ct.isHidden)
                    {
                        int count = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(ct.ID);
                        if (count > 0)
                        {
                            inventoryData.Add(new ScrollerDataLoot(ct));
                        }
                    }
                }
                WPAnalyticsManager.Instance.TriggerInterstitialForLeanPlum("trigger.interstitial_inventory_ability_tokens");
            }
            break;
            case InventoryType.Shards:
            {
                // Shards offer the same two sort options as Loot and default to descending. The
                // list holds visible CharacterShard currencies with a positive amount.
                mInventorySortFilter =
                new SortType[][]{
                    new SortType[] {
                        SortType.Amount,
                        SortType.Alphabetical
                    },
                    new SortType[] {
                        SortType.Alphabetical
                    }
                };

                if (resetFilter)
                {
                    mInventorySortAscending = false;
                }
                SetCurrentScroller(ScrollerType.Square);

                List<CurrencyData> list = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetDatabase().FindAll(m => m.CurrencyCategory == CurrencyData.CurrencyCategoryEnum.CharacterShard);

                foreach (var ct in list)
                {
                    // always defer to the hidden flag first regardless if the server returns it in the inventory call or not
                    if (ct.isHidden)
                    {
                        continue;
                    }

                    int count = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(ct.ID);
                    if (count <= 0)
                    {
                        continue;
                    }

                    inventoryData.Add(new ScrollerDataLoot(ct));
                }
            }
            break;
            case InventoryType.Stratagems:
            {
                // With the consumable flag off, this returns before mData, SortApply and
                // PopulateDropDown run. The previous category's items, scroller and sort options
                // stay on screen while currentInventoryType already reads Stratagems.
                if (!UIManager.Instance.Consumable_r11_Active)
                {
                    return;
                }

                mInventorySortFilter =
                new SortType[][]{

                    new SortType[] {
                        SortType.Amount,
                        SortType.Alphabetical
                    },
                    new SortType[] {
                        SortType.Alphabetical
                    }
                };

                if (resetFilter)
                {
                    mInventorySortAscending = false;
                }

                // Setup the current scroller type
                SetCurrentScroller(ScrollerType.Consumable);

                List<CurrencyData> list = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetDatabase().FindAll(m => m.CurrencyCategory == CurrencyData.CurrencyCategoryEnum.Consumable);
                foreach (var ct in list)
                {
                    if (ct.isHidden)
                    {
                        continue;
                    }

                    int count = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(ct.ID);
                    if (count <= 0)
                    {
                        continue;
                    }

                    inventoryData.Add(new ScrollerDataLoot(ct));
                }


                WPAnalyticsManager.Instance.TriggerInterstitialForLeanPlum("trigger.interstitial_inventory_consumables");
            }
            break;
        }

        // SortApply must come after the switch because it reads the mInventorySortFilter row
        // chosen above. PopulateDropDown then rebuilds the sort items from that same filter.
        mData = inventoryData.ToArray();
        
        SortApply();
        PopulateDropDown();
    }

    /// <summary>
    /// Pushes the stack count to the badge on the category drop-down. Until PopulateDropDown has
    /// initialised it, dropDownDisplay is null and the update is dropped.
    /// </summary>
    public void OnInventoryStackCountChanged(int count)
    {
        if (categoryDropDown != null)
        {
            if (categoryDropDown.dropDownDisplay != null)
            {
                categoryDropDown.dropDownDisplay.stackSpawner.SetCount(count, false);
            }
        }
    }
    
    /// <summary>
    /// Names the option by the first key of the row at index. Returns an empty string when there
    /// are no rows, and for a key with no case.
    /// </summary>
    public string GetSortDisplayName(int index)
    {
        string label = string.Empty;

        if (mInventorySortFilter != null && mInventorySortFilter.Length > 0)
        {
            switch (mInventorySortFilter[index][0])
            {
                case SortType.Alphabetical:
                    label = LORNETIALocalization.Get("!!SORT_ALPHABETICAL");
                    break;

                case SortType.Amount:
                    label = LORNETIALocalization.Get("!!SORT_AMOUNT");
                    break;

                case SortType.Color:
                    label = LORNETIALocalization.Get("!!SORT_GEM_FOCUS");
                    break;

                case SortType.Rarity:
                    label = LORNETIALocalization.Get("!!SORT_RARITY");
                    break;

                case SortType.ID:
                    label = LORNETIALocalization.Get("LOC: SORT ID");
                    break;
            }
        }
        
        return label;
    }

    /// <summary>
    /// Base class for list items that wrap a value of type T. The constructor points
    /// DataPopulateCallback at OnPopulate, so each cell that shows this item calls back into the
    /// subclass to fill itself.
    /// </summary>
    public abstract class ScrollerDataInventory<T> : ScrollerDataBase, IScrollerDataBaseCompareTo
    {
        public T inventoryData { get; private set; }

        public ScrollerDataInventory(T aData)
        {
            inventoryData = aData;
            DataPopulateCallback = OnPopulate;
        }

        /// <summary>
        /// Both items must be ScrollerDataInventory of the same T. For any other type the as-cast
        /// gives null, and reading inventoryData then throws.
        /// </summary>
        int IScrollerDataBaseCompareTo.Compare(SortType sort, ScrollerDataBase other)
        {
            ScrollerDataInventory<T> otherData = other as ScrollerDataInventory<T>;

            return CompareTo(sort, otherData.inventoryData);
        }

        public abstract int CompareTo(SortType sort, T otherInventoryData);

        protected abstract void OnPopulate(EnhancedScrollerCellView cellview, ScrollerDataBase data, GameObject go);
    }

    /// <summary>
    /// Orders items by one row of SortType keys: the first key honours the ascending flag, and
    /// later keys break ties in turn.
    /// </summary>
    public class ScrollerDataComparer : IComparer<ScrollerDataBase>
    {
        private SortType[] mSorts;
        private bool mAscending;

        public ScrollerDataComparer(SortType[] sorts, bool ascending)
        {
            mSorts = sorts;
            mAscending = ascending;
        }

        public int Compare(ScrollerDataBase a, ScrollerDataBase b)
        {
            // With no keys every pair compares equal, which leaves the order to Array.Sort, an
            // unstable sort.
            if (mSorts == null || mSorts.Length < 1)
            {
                return 0;
            }

            // a must implement IScrollerDataBaseCompareTo; otherwise aCompare is null and the next
            // call throws.
            var aCompare = a as IScrollerDataBaseCompareTo;
            int result = aCompare.Compare(mSorts[0], b);

            if (!mAscending)
            {
                result *= -1;
            }

            // Tie-break keys are negated whatever the direction. Take the Amount-then-Alphabetical
            // row with 5 each of items named A and B: the primary result is 0, and the tie-break
            // gives the negation of a negative comparison, which is positive. So B is placed
            // before A in both directions.
            if (result == 0)
            {
                for (int i = 1; i < mSorts.Length; i++)
                {
                    result = (-aCompare.Compare(mSorts[i], b));
                    if (result != 0)
                    {
                        break;
                    }
                }
            }
            return result;
        }
    }

    public class ScrollerDataLoot : ScrollerDataInventory<CurrencyData>
    {
        private GrabBag mGrabBag;

        public ScrollerDataLoot(CurrencyData dat) : base(dat)
        {
        }
        
        public ScrollerDataLoot(GrabBag bag) : base(bag.Data.Curency)
        {
            mGrabBag = bag;
        }
        
        /// <summary>
        /// The result is negative when this item should come first in ascending order.
        /// </summary>
        public override int CompareTo(SortType sort, CurrencyData otherInventoryData)
        {
            int temp = 0;

            switch (sort)
            {
                case SortType.Amount:
                {
                    Dictionary<string, ObscuredInt> currencyFieldInfo = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.CurrencyInventory;
                    ObscuredInt thisCount;
                    ObscuredInt otherCount;

                    bool hasFirstAmount = currencyFieldInfo.TryGetValue(inventoryData.ID, out thisCount);
                    bool hasSecondAmount = currencyFieldInfo.TryGetValue(otherInventoryData.ID, out otherCount);
                    
                    // Amount is the difference of the two stored counts: 7 against 3 gives 4, so
                    // in ascending order the 3-stack comes first. An item missing from the
                    // inventory sorts after one that is present in ascending order and before it
                    // in descending order; two missing items tie.
                    if (hasFirstAmount && hasSecondAmount)
                    {
                        temp = thisCount - otherCount;
                    }
                    else if (hasFirstAmount)
                    {
                        temp = -1;
                    }
                    else if (hasSecondAmount)
                    {
                        temp = 1;
                    }
                    break;
                }
                case SortType.Alphabetical:
                {
                    // Alphabetical and ID use string.CompareTo, a culture-sensitive comparison.
                    // Color and Rarity reach no case and return 0, which leaves the order to the
                    // tie-break keys.
                    temp = inventoryData.CurrencyName.CompareTo(otherInventoryData.CurrencyName);
                    break;
                }
                case SortType.ID:
                {
                    temp = inventoryData.ID.CompareTo(otherInventoryData.ID);
                    break;
                }
            }
            
            return temp;
        }

        /// <summary>
        /// Cell callback. The amount is read from the live inventory at display time and is 0 if
        /// the ID is absent; OnClick is handed to the tile as its click handler.
        /// </summary>
        protected override void OnPopulate(EnhancedScrollerCellView cellview, ScrollerDataBase data, GameObject go)
        {
            InventoryTileScript inventoryTile = go.GetComponent<InventoryTileScript>();
            if (inventoryTile)
            {
                Dictionary<string, ObscuredInt> CurrencyInventory = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.CurrencyInventory;
                ObscuredInt count;
                CurrencyInventory.TryGetValue(inventoryData.ID, out count);

                inventoryTile.Populate(inventoryData, count, OnClick);
            }
        }

        /// <summary>
        /// Items built from a GrabBag open that bag; all others show the loot modal with the
        /// current count.
        /// </summary>
        void OnClick(InventoryTileScript tile)
        {
            Dictionary<string, ObscuredInt> currencyFieldInfo = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.CurrencyInventory;
            ObscuredInt count;
            currencyFieldInfo.TryGetValue(inventoryData.ID, out count);

            if (mGrabBag != null)
            {
                MisaFen.LORNETIASingleton<InventoryOpenController>.Instance.GrabBag(mGrabBag);
            }
            else
            {
                InventoryModalsScript.ShowLoot(inventoryData, count);
            }
        }
    }

    /// <summary>
    /// Requires mInventorySortFilter to hold a row at mInventorySortFilterInd. mData is sorted in
    /// place, handed to the scroller, and the scroller is reset so it redraws from the start.
    /// </summary>
    private void SortApply()
    {
        if (mCurScroller)
        {
            Array.Sort(mData, new ScrollerDataComparer(
                mInventorySortFilter[mInventorySortFilterInd], mInventorySortAscending));

            mCurScroller.SetData(mData);
            mCurScroller.Reset();
        }
    }

    /// <summary>
    /// Sums stack amounts, not item kinds: 3 of one currency and 2 of another give 5. Loot counts
    /// NormalCurrency, GachaToken, HealthPack and BagToken entries from the inventory.
    /// ResearchTokens sums the visible AbilityToken definitions, and Stratagems counts Consumable
    /// entries. Firmware and Shards have no case and return 0.
    /// </summary>
    public int GetItemCount(InventoryType type)
    {
        int count = 0;

        var curScrollerInventory = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.CurrencyInventory;

        switch (type)
        {
            case InventoryType.Loot:
                foreach (KeyValuePair<string, ObscuredInt> entry in curScrollerInventory)
                {
                    if (entry.Value <= 0)
                    {
                        continue;
                    }

                    var itemId = entry.Key;
                    CurrencyData item = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(itemId, true);
                    if (item == null)
                    {
                        continue;
                    }

                    // always defer to the hidden flag first regardless if the server returns it in the inventory call or not
                    if (item.isHidden)
                    {
                        continue;
                    }

                    switch (item.CurrencyCategory)
                    {
                        case CurrencyData.CurrencyCategoryEnum.NormalCurrency:
                        case CurrencyData.CurrencyCategoryEnum.GachaToken:
                        case CurrencyData.CurrencyCategoryEnum.HealthPack:
                        case CurrencyData.CurrencyCategoryEnum.BagToken:
                            count += entry.Value;
                            break;
                    }
                }

                break;
            case InventoryType.ResearchTokens:
            {
                List<CurrencyData> list = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetDatabase().FindAll(m => m.CurrencyCategory == CurrencyData.CurrencyCategoryEnum.AbilityToken);
                foreach (var ct in list)
                {
                    if (!ct.isHidden)
                    {
                        count += Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(ct.ID);
                    }
                }
                break;
            }
            case InventoryType.Stratagems:
            {
                foreach (KeyValuePair<string, ObscuredInt> entry in curScrollerInventory)
                {
                    if (entry.Value <= 0)
                    {
                        continue;
                    }

                    var itemId = entry.Key;
                    CurrencyData item = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(itemId, true);
                    if (item == null)
                    {
                        continue;
                    }
                    
                    // always defer to the hidden flag first regardless if the server returns it in the inventory call or not
                    if (item.isHidden)
                    {
                        continue;
                    }

                    if (item.CurrencyCategory == CurrencyData.CurrencyCategoryEnum.Consumable)
                    {
                        count += entry.Value;
                    }
                }

                break;
            }
        }

        return count;
    }
    #endregion

    #region Util
    /// <summary>
    /// Uses the same filtering as the Loot case of GetItemCount, summed over the NormalCurrency,
    /// GachaToken, HealthPack, Consumable and BagToken categories together.
    /// </summary>
    private int GetTotalItemCount()
    {
        int count = 0;
        Dictionary<string, ObscuredInt> data = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.CurrencyInventory;
        
        foreach (KeyValuePair<string, ObscuredInt> entry in data)
        {
            if (entry.Value <= 0)
            {
                continue;
            }

            var itemId = entry.Key;
            CurrencyData item = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(itemId, true);
            if (item == null)
            {
                continue;
            }

            // always defer to the hidden flag first regardless if the server returns it in the inventory call or not
            if (item.isHidden)
            {
                continue;
            }

            switch (item.CurrencyCategory)
            {
                case CurrencyData.CurrencyCategoryEnum.NormalCurrency:
                case CurrencyData.CurrencyCategoryEnum.GachaToken:
                case CurrencyData.CurrencyCategoryEnum.HealthPack:
                case CurrencyData.CurrencyCategoryEnum.Consumable:
                case CurrencyData.CurrencyCategoryEnum.BagToken:
                    count += entry.Value;
                    break;
            }
        }

        return count;
    }
    #endregion

    #region Text Handling
    /// <summary>
    /// Localized category label used by both the drop-down and InventoryDropDownItem; any
    /// InventoryType not listed gets an empty string.
    /// </summary>
    public string GetInventoryTypeText(InventoryType inventoryType)
    {
        if (inventoryType == InventoryType.Loot)
            return LORNETIALocalization.Get("!!GEM_LOOT");
        if (inventoryType == InventoryType.Firmware)
            return LORNETIALocalization.Get("!!GRABBAG_JAEGERXP_ALL");
        if (inventoryType == InventoryType.ResearchTokens)
            return LORNETIALocalization.Get("!!RESEARCH_TOKENS");
        if (inventoryType == InventoryType.Shards)
            return LORNETIALocalization.Get("!!BLUEPRINT_PIECE");
        if (inventoryType == InventoryType.Stratagems)
            return LORNETIALocalization.Get("!!CONSUMABLES");

        return string.Empty;
    }
    #endregion
}
