/*
 * Drives the top bar of the menus: the soft and hard currency labels, the player level and XP bar,
 * the settings, home and store buttons, and tap-to-show currency totals. Update runs every frame
 * once the session is ready. It populates once, then refreshes the XP display every frame and the
 * currency labels unless something holds them. Two flags hold the currency labels: isLockCurrency,
 * which refreshes them when released, and the animation flag set by
 * StopUpdatingCurrenciesForAnimation and cleared by PulseHardCurrencySequence or by a frame-count
 * failsafe. The icon and label lookups map a MenuType to a sprite or a localized title.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

using MisaFen;

public class TopMenuController : Singleton<TopMenuController>
{

    enum TopMenuStatus
    {
        MailboxActive,
        BackbuttonActive,
    }

    [SerializeField]
    LORNETIATextMeshProUGUI HardCurrency;

    [SerializeField]
    LORNETIATextMeshProUGUI SoftCurrency;

    public GameObject MapExperience_RootNode;

    public GameObject HardCurrencyTarget;

    // XP Bar
    public Image PlayerXpBar;
    public LORNETIATextMeshProUGUI PlayerLevel, PlayerXpCount;

    // Animation marche state
    public bool isHeadingHome = false;
    /// <summary>
    /// While true, Update leaves the currency labels unchanged so an animation can show the old
    /// amounts.
    /// </summary>
    private bool isAnimatingCurrency = false;
    /// <summary>
    /// Counts frames spent in the animation hold; IsAnimatingCurrency releases the hold after 1000.
    /// </summary>
    private int isAnimatingCurrencySafetyTick = 0;

    public UITweenController PulseHardCurrencyTween;

    public UIToolTipController.Config TotalSCTipConfig;
    public UIToolTipController.Config TotalHCTipConfig;
    public GameObject TotalSCTipTarget;
    public GameObject TotalHCTipTarget;

    bool mIsLockCurrency = false;
    bool mPopulated;
    bool mInTransition;

    public bool isLockCurrency
    {
        get
        {
            return mIsLockCurrency;
        }
        // Releasing the lock writes the current totals right away instead of waiting for the next
        // Update; setting the same value again does nothing.
        set
        {
            if (mIsLockCurrency != value)
            {
                mIsLockCurrency = value;
                if (mIsLockCurrency == false)
                {
                    PlayerSaveData saveData = PlayerInfoScript.Instance.SaveData;
                    HardCurrency.text = UnityUtils.FormatTruncateLargeNum(saveData.ResourcesData.HardCurrency);
                    SoftCurrency.text = UnityUtils.FormatTruncateLargeNum(saveData.ResourcesData.SoftCurrency);
                }
            }
        }
    }

    /// <summary>
    /// Skipped while locked; Update checks the animation hold before calling this.
    /// </summary>
    void UpdateCurrencies()
    {
        if (mIsLockCurrency == false)
        {
            PlayerSaveData saveData = PlayerInfoScript.Instance.SaveData;
            HardCurrency.text = UnityUtils.FormatTruncateLargeNum(saveData.ResourcesData.HardCurrency);
            SoftCurrency.text = UnityUtils.FormatTruncateLargeNum(saveData.ResourcesData.SoftCurrency);
        }
    }

    /// <summary>
    /// Update calls this every frame, so the level and XP bar follow save data without any explicit
    /// refresh call.
    /// </summary>
    public void PopulatePlayerInfo()
    {
        PlayerSaveData saveData = PlayerInfoScript.Instance.SaveData;
        XPLevelData rankXpDataHandle = saveData.PlayerData.RankXpLevelData;
        rankXpDataHandle.PopulateUI(false, PlayerLevel, PlayerXpCount, null, PlayerXpBar);
    }

    public void OnClickXPBar()
    {
        PlayerContextualMenu.ShowPlayerProfile(PlayerInfoScript.Instance.SaveData.PlayerData.ID);
    }

    /// <summary>
    /// Ignored while a tutorial step is active, the UI manager is busy or has queued screens, or
    /// the bottom menu is changing, so the More menu is not queued on top of another transition.
    /// </summary>
    public void OnClickSettings()
    {
        if (PlayerInfoScript.Instance.StateData.ActiveTutorialState != null ||
            (Singleton<UIManager>.HasInstance && (Singleton<UIManager>.Instance.isScreenBusy || Singleton<UIManager>.Instance.QueueCount > 0)) ||
            BottomMenuController.Instance.IsMenuChanging)
        {
            return;
        }
        UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
        screenInfo.Add("MenuType", MenuType.More);
        Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_more_menu"), screenInfo);
    }

    public void OnClickHome()
    {
        BottomMenuController.Instance.OnClickButton(MenuType.Main);
    }

    /// <summary>
    /// If the store is already open, only its tab changes. Otherwise the name is parsed into a
    /// TabType with case ignored, and a name that is not a TabType makes Enum.Parse throw.
    /// </summary>
    public void ShowStore(string storeTab)
    {
        if (Singleton<UIManager>.HasInstance)
        {
            if (Singleton<UIManager>.Instance.isScreenBusy || Singleton<UIManager>.Instance.QueueCount > 0)
            {
                return;
            }
        }

        if (StoreMain.IsStoreMenuActive())
        {
            StoreMain.OpenTab(storeTab);
            return;
        }
        StoreMain.TabType tabType = StoreMain.TabType.Offers;
        tabType = (StoreMain.TabType)System.Enum.Parse(typeof(StoreMain.TabType), storeTab, true);
        StoreMain.Show(tabType);
    }

    /// <summary>
    /// Runs its body once; mPopulated stays true afterwards.
    /// </summary>
    void PopulateIfReady()
    {
        if (!mPopulated)
        {
            mPopulated = true;
            UpdateCurrencies();
            PopulatePlayerInfo();
        }
    }

    /// <summary>
    /// Nothing happens until SessionManager reports ready, since the labels read save data.
    /// </summary>
    void Update()
    {
        if (!SessionManager.Instance.IsReady())
            return;

        if (mPopulated == false)
        {
            PopulateIfReady();
        }

        if (!IsAnimatingCurrency())
        {
            UpdateCurrencies();
        }

        PopulatePlayerInfo();
    }

    void TweenCallback()
    {
        mInTransition = false;
    }

    public void UpdateTopIconSprite(MenuType type)
    {
        // Currently removed top menu icon button.
    }

    public Sprite HomeSprite, RosterSprite, GachaSprite, StoreSprite, AllianceSprite,
		MoreSprite, InventorySprite;

    public Sprite TopMenuIconSprite(MenuType type)
    {
        Sprite tmpResult = null;

        switch (type)
        {
            case MenuType.Main:
                tmpResult = HomeSprite;
                break;
            case MenuType.Roster:
                tmpResult = RosterSprite;
                break;
            case MenuType.Gacha:
                tmpResult = GachaSprite;
                break;
            case MenuType.Store:
                tmpResult = StoreSprite;
                break;
            case MenuType.Alliance:
                tmpResult = AllianceSprite;
                break;
            case MenuType.More:
                tmpResult = MoreSprite;
                break;
            case MenuType.Inventory:
                tmpResult = InventorySprite;
                break;
        }

        // Unity's null check treats an unassigned or destroyed sprite as missing, so types without
        // a sprite, including types not listed above, fall back to HomeSprite.
        if (!tmpResult)
            tmpResult = HomeSprite;

        return tmpResult;
    }

    /// <summary>
    /// Mailbox screens share the uppercased mail title, and No_Alliance reuses the alliance label;
    /// types not listed give an empty string.
    /// </summary>
    public string TopMenuLabelValue(MenuType type)
    {
        switch (type)
        {
            case MenuType.Main:
                return LORNETIALocalization.Get("!!BUTTON_HOME");
            case MenuType.FightModal:
                return LORNETIALocalization.Get("!!BUTTON_FIGHT");
            case MenuType.Roster:
                return LORNETIALocalization.Get("!!BUTTON_ROSTER");
            case MenuType.Gacha:
                return LORNETIALocalization.Get("!!BUTTON_GACHA");
            case MenuType.Store:
                return LORNETIALocalization.Get("!!BUTTON_STORE");
            case MenuType.Alliance:
                return LORNETIALocalization.Get("!!BUTTON_ALLIANCE");
            case MenuType.More:
                return LORNETIALocalization.Get("!!BUTTON_MORE");
            case MenuType.Mailbox:
            case MenuType.MailboxViewMessage:
            case MenuType.MailboxRewardEarned:
                return LORNETIALocalization.Get("!!MAIL_TITLE").ToUpper();
            case MenuType.No_Alliance:
                return LORNETIALocalization.Get("!!BUTTON_ALLIANCE");
            case MenuType.Inventory:
                return LORNETIALocalization.Get("!!BUTTON_INVENTORY");
        }

        return string.Empty;
    }

    // Currency Pulse
    public void StopUpdatingCurrenciesForAnimation()
    {
        isAnimatingCurrency = true;
        isAnimatingCurrencySafetyTick = 0;
    }

    /// <summary>
    /// States that we are animating(pulsing) the hard currency.
    /// </summary>
    bool IsAnimatingCurrency()
    {
        if (isAnimatingCurrency)
        {
            // Update calls this once per frame, so the count is in frames. On the call that takes
            // the count past 1000, the hold is cleared but true is still returned, so the labels
            // refresh on the next frame.
            isAnimatingCurrencySafetyTick++;

            // Failsafe to make sure hard currency percieved as updated.
            if (isAnimatingCurrencySafetyTick > 1000)
            {
                isAnimatingCurrencySafetyTick = 0;
                isAnimatingCurrency = false;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Call StopUpdatingCurrenciesForAnimation first to freeze the labels. This plays the pulse
    /// tween if one is assigned, waits 0.05 seconds and then clears the hold, so the next Update
    /// writes the new hard currency amount.
    /// </summary>
    public IEnumerator PulseHardCurrencySequence()
    {
        if (PulseHardCurrencyTween != null)
        {
            PulseHardCurrencyTween.Play();
        }

        yield return new WaitForSeconds(0.05f);

        isAnimatingCurrency = false;
    }

    /// <summary>
    /// The coroutine runs on this component, so it stops if its GameObject is deactivated or
    /// destroyed during the wait, and the hold then lasts until the frame failsafe.
    /// </summary>
    public void PulseHardCurrency()
    {
        StartCoroutine(PulseHardCurrencySequence());
    }

    public void OnClickTotalSC()
    {
        string strSoftCurrency;
        // Formatted with group separators, unlike the truncated top-bar value.
        // For example, 1234567 becomes "1,234,567" in an en-US culture.
        strSoftCurrency = PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency.ToString("N0");
        // The char ' ' is concatenated as a single space between the label and the number.
        string tmpText = LORNETIALocalization.Get("!!TOTAL_SC") + ' ' + strSoftCurrency;
        UIToolTipController.Instance.Show(TotalSCTipTarget, TotalSCTipConfig, tmpText);
    }

    public void OnClickTotalHC()
    {
        string strHardCurrency;
        strHardCurrency = PlayerInfoScript.Instance.SaveData.ResourcesData.HardCurrency.ToString("N0");
        string tmpText = LORNETIALocalization.Get("!!TOTAL_HC") + ' ' + strHardCurrency;
        UIToolTipController.Instance.Show(TotalHCTipTarget, TotalHCTipConfig, tmpText);
    }
}
