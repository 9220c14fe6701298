/*
 * Displays one reward as a UI tile and reacts to taps on it. Populate resets the tile, loads the
 * icon, name, amount and TP labels from a RewardEntry, and then calls UpdateFillBar. When the tile
 * ends up interactive, Populate also installs OnClickDefault as the tap handler. UpdateFillBar
 * formats the amount according to TileMode and redraws every frame while mAnimAmount is set. This
 * lets values such as RewardAdded or mLevelData change after Populate and still show.
 * SetMilestoneTicks separately places three loot-gem milestone markers along a bar.
 */
using System.Globalization;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RewardTileScript : MonoBehaviour
{
    public delegate void OnTapDelegate(RewardEntry entry);

    public UITweenController ShowCurrencyTween;

    public UITweenController ShowRankTween;

    public UITweenController ShowFameTween;

    public RewardEntry Reward;

    public RewardTileMode TileMode;

    public Image Icon;

    public LORNETIATextMeshProUGUI Amount;

    public LORNETIATextMeshProUGUI TPAmount;

    public LORNETIATextMeshProUGUI Name;

    public LORNETIATextMeshProUGUI Rank;

    public LORNETIATextMeshProUGUI AmountDelta;

    public GameObject RankObject;

    public GameObject RewardTileForPVPTile;

    public Image CurrencyFillBar;

    [SerializeField]
    private Button SelectButton;

    [SerializeField]
    private UIButtonScale ButtonScale;

    public LORNETIATextMeshProUGUI[] MilestoneTexts;

    public Transform[] MilestoneTicks;

    public Transform[] MilestoneAnchors;

    public GameObject[] MilestoneLootBoxIcons;

    public GameObject[] RarityStars;

    public GameObject RarityParent;

    public Sprite LootGemSprite;

    /// <summary>
    /// While true, Update redraws the amount and fill bar every frame; it is set by
    /// StartAmountTextAnim or by the Populate argument.
    /// </summary>
    private bool mAnimAmount;

    public OnTapDelegate OnTap;

    public XPLevelData mLevelData;

    /// <summary>
    /// Shown as the gain in the rank-XP text and as the numerator in loot-gem counter mode.
    /// </summary>
    public int RewardAdded;

    public int CurrentRewardAmountStartVal;

    public int CurrentRewardAmount;

    /// <summary>
    /// Denominator for the milestone positions and the loot-gem counter text; milestones are
    /// skipped when it is zero or less.
    /// </summary>
    public int MaxLootGemCount;

    public void StartAmountTextAnim()
    {
        mAnimAmount = true;
    }

    private void Start()
    {
    }

    public void SetAmountText(string _text)
    {
        if ((bool)Amount)
        {
            Amount.text = _text;
        }
    }

    public void SetButtonInteractive(bool interactive)
    {
        SelectButton.interactable = interactive;
        ButtonScale.enabled = interactive;
    }

    public void SetMilestoneTicks(int req1, int req2, int req3)
    {
        // Runs only with a positive max to divide by and at least three milestone texts.
        if (MaxLootGemCount > 0 && MilestoneTexts.Length >= 3)
        {
            if ((bool)MilestoneTexts[0])
            {
                MilestoneTexts[0].text = req1.ToString();
            }
            if ((bool)MilestoneTexts[1])
            {
                MilestoneTexts[1].text = req2.ToString();
            }
            if ((bool)MilestoneTexts[2])
            {
                MilestoneTexts[2].text = req3.ToString();
            }
            // Anchor 0 gives the x for the full gem count and anchor 1 the x for zero gems.
            // SmoothStep eases rather than interpolating linearly. With MaxLootGemCount 10, a
            // requirement of 5 lands halfway, but 2 lands about 10.4% of the way (3·0.2² − 2·0.2³
            // = 0.104). Ratios above 1 clamp to the full-count anchor.
            float maxGemsX = MilestoneAnchors[0].localPosition.x;
            float zeroGemsX = MilestoneAnchors[1].localPosition.x;
            float tick1X = Mathf.SmoothStep(zeroGemsX, maxGemsX, req1 / (float)MaxLootGemCount);
            float tick2X = Mathf.SmoothStep(zeroGemsX, maxGemsX, req2 / (float)MaxLootGemCount);
            float tick3X = Mathf.SmoothStep(zeroGemsX, maxGemsX, req3 / (float)MaxLootGemCount);
            MilestoneTicks[0].localPosition = new Vector3(tick1X, MilestoneTicks[0].localPosition.y, MilestoneTicks[0].localPosition.z);
            MilestoneTicks[1].localPosition = new Vector3(tick2X, MilestoneTicks[1].localPosition.y, MilestoneTicks[1].localPosition.z);
            MilestoneTicks[2].localPosition = new Vector3(tick3X, MilestoneTicks[2].localPosition.y, MilestoneTicks[2].localPosition.z);
        }
    }

    /// <summary>
    /// Disables the button first, so a tile for a missing item stays non-interactive; the button is
    /// re-enabled only once an item is known.
    /// </summary>
    public void Populate(RewardEntry entry, bool _anim_amount = false, bool showWrestlerTPConversion = false)
    {
        RewardAdded = 0;
        if ((bool)SelectButton)
        {
            SelectButton.interactable = false;
        }
        if ((bool)ButtonScale)
        {
            ButtonScale.enabled = false;
        }
        mAnimAmount = _anim_amount;
        Reward = entry;
        Sprite sprite = null;
        bool iconLoaded = false;
        if ((bool)RarityParent)
        {
            RarityParent.SetActive(false);
        }
        // With no item, the icon's parent is hidden and the method returns, so the name, amount
        // text and tap handler are not updated.
        if (entry.ItemRewarded == null)
        {
            Icon.gameObject.transform.parent.gameObject.SetActive(false);
            return;
        }
        if (entry.ItemRewarded.ItemType == InventoryItemType.LootGem)
        {
            sprite = LootGemSprite;
        }
        // Only prep-display tiles get special poster, badge or currency icon loading; other modes
        // fall through to the item's own texture loader below.
        if (TileMode == RewardTileMode.PrepDisplay)
        {
            if (entry.ItemRewarded.Poster != null)
            {
                iconLoaded = true;
                LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(entry.ItemRewarded.Poster.PosterTexture, Icon, null, null, retryOnError: false, disableProgressBar: true, null, 0.5f);
                SetRarityStars(entry.ItemRewarded.Poster);
            }
            else if (entry.ItemRewarded.Badge != null)
            {
                sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(entry.ItemRewarded.Badge.Form.BadgeTexture, typeof(Sprite)) as Sprite;
            }
            else if (entry.ItemRewarded.Currency != null)
            {
                iconLoaded = true;
                sprite = null;
                if ((bool)Icon)
                {
                    entry.ItemRewarded.Currency.LoadTextureToImage(Icon);
                }
            }
        }
        // iconLoaded marks that the icon has already been drawn, so the plain sprite fallback is used
        // only when nothing was loaded.
        if (!iconLoaded && entry.ItemRewarded != null)
        {
            iconLoaded = true;
            entry.ItemRewarded.LoadItemTextureToImage(Icon);
        }
        if (!iconLoaded && (bool)Icon && (bool)sprite)
        {
            Icon.sprite = sprite;
        }
        if ((bool)Name)
        {
            Name.text = entry.ItemRewarded.GetItemName();
        }
        if (entry.ItemRewarded != null)
        {
            if ((bool)SelectButton)
            {
                SelectButton.interactable = true;
            }
            if ((bool)ButtonScale)
            {
                ButtonScale.enabled = true;
            }
            if (entry.ItemRewarded.Poster != null)
            {
                // Posters get a fixed 76×100 portrait icon.
                Icon.rectTransform.SetWidth(76f);
                Icon.rectTransform.SetHeight(100f);
                SetRarityStars(entry.ItemRewarded.Poster);
            }
        }
        if ((bool)Amount)
        {
            // An amount of 1 shows as empty text, so only stacks read as numbers. Prep-display
            // tiles hide the label entirely when the amount is 0 or 1.
            CurrentRewardAmount = (CurrentRewardAmountStartVal = 0);
            if (entry.Amount > 0)
            {
                CurrentRewardAmount = entry.Amount;
                if ((bool)Amount)
                {
                    Amount.text = ((CurrentRewardAmount == 1) ? string.Empty : CurrentRewardAmount.ToString());
                }
            }
            if (TileMode == RewardTileMode.PrepDisplay && CurrentRewardAmount <= 1)
            {
                Amount.gameObject.SetActive(false);
            }
        }
        if ((bool)TPAmount)
        {
            // The TP figure is the poster's dupe value, shown only when conversion is requested
            // and the value is positive.
            if (entry.ItemRewarded.Poster != null && showWrestlerTPConversion)
            {
                TPAmount.text = ((entry.ItemRewarded.Poster.DupeValue > 0) ? entry.ItemRewarded.Poster.DupeValue.ToString() : string.Empty);
            }
            else
            {
                TPAmount.text = string.Empty;
            }
        }
        UpdateFillBar();
        // A tappable tile gets OnClickDefault, replacing any OnTap assigned earlier.
        if ((bool)SelectButton && SelectButton.interactable)
        {
            OnTap = OnClickDefault;
        }
    }

    /// <summary>
    /// Shows nothing for posters without a wrestler to recruit. Star i is active when rarity
    /// exceeds i, so rarity 2 lights the first two stars, and every lit star uses rarity sprite 0.
    /// </summary>
    private void SetRarityStars(PosterData poster)
    {
        int rarity = 0;
        if (poster.WrestlerToRecruit == null)
        {
            return;
        }
        if ((bool)RarityParent)
        {
            RarityParent.SetActive(true);
        }
        rarity = poster.Rarity;
        for (int i = 0; i < RarityStars.Length; i++)
        {
            RarityStars[i].SetActive(rarity > i);
            if (rarity > i)
            {
                Image starImage = RarityStars[i].GetComponent<Image>();
                if ((bool)starImage)
                {
                    starImage.sprite = Singleton<SharedSpritesHolder>.Instance.GetRarityStarSprite(0);
                }
            }
        }
    }

    /// <summary>
    /// DisplayOnly shows XP progress for the rank-XP currency and the reward amount otherwise.
    /// LootGemCounter shows progress toward MaxLootGemCount, and any other mode shows the raw
    /// amount, including 1.
    /// </summary>
    private void UpdateFillBar()
    {
        if (TileMode == RewardTileMode.DisplayOnly)
        {
            if (Reward.ItemRewarded.Currency != null && Reward.ItemRewarded.Currency.ID == "PlayerRankXP")
            {
                // Prefers an injected level snapshot and falls back to the saved player rank data.
                XPLevelData xPLevelData = mLevelData ?? Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelData;
                if ((bool)Rank)
                {
                    Rank.text = xPLevelData.mCurrentLevel.ToString(CultureInfo.CurrentCulture);
                }
                // The level's total is earned plus remaining XP, so 40 earned with 60 remaining
                // prints "40 / 100".
                int levelSpan = xPLevelData.mXPEarnedWithinCurrentLevel + xPLevelData.mRemainingXPToLevelUp;
                string xpText = string.Format(CultureInfo.CurrentCulture, "{0} / {1}", xPLevelData.mXPEarnedWithinCurrentLevel.ToString(), levelSpan.ToString());
                // Without a separate delta label, the gain is appended inline as " (+ N)"; with
                // one, the gain goes into that label as "+N".
                if ((bool)Amount && !AmountDelta)
                {
                    Amount.text = xpText + " (+ " + RewardAdded.ToString() + ")";
                }
                else if ((bool)Amount && (bool)AmountDelta)
                {
                    Amount.text = xpText;
                    AmountDelta.text = "+" + RewardAdded.ToString();
                }
                if ((bool)CurrencyFillBar)
                {
                    CurrencyFillBar.fillAmount = xPLevelData.mPercentThroughCurrentLevel;
                }
            }
            else if ((bool)Amount)
            {
                Amount.text = ((CurrentRewardAmount == 1) ? string.Empty : CurrentRewardAmount.ToString());
            }
        }
        else if (TileMode == RewardTileMode.LootGemCounter)
        {
            if ((bool)Amount)
            {
                Amount.text = RewardAdded.ToString() + " / " + MaxLootGemCount.ToString();
            }
        }
        else if (Amount != null)
        {
            Amount.text = Reward.Amount.ToString();
        }
    }

    public void OnClickButton()
    {
        if (OnTap != null)
        {
            OnTap(Reward);
        }
    }

    /// <summary>
    /// Currencies open the loot modal with no buttons, and posters that recruit a wrestler queue
    /// the poster detail screen. Other items do nothing.
    /// </summary>
    public void OnClickDefault(RewardEntry _entry)
    {
        if (_entry != null && _entry.ItemRewarded != null)
        {
            if (_entry.ItemRewarded.Currency != null)
            {
                InventoryModalsScript.ShowLoot(_entry.ItemRewarded.Currency, _entry.Amount, no_buttons: true, bonus: false, null);
            }
            else if (_entry.ItemRewarded.Poster != null && _entry.ItemRewarded.Poster.WrestlerToRecruit != null)
            {
                UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
                screenInfo.Add("poster", _entry.ItemRewarded.Poster);
                screenInfo.Add("showCurrent", true);
                Singleton<UIManager>.Instance.QueuePush("frontEnd_poster_detail", screenInfo);
            }
        }
    }

    /// <summary>
    /// Refreshing each frame lets outside code change RewardAdded, mLevelData or MaxLootGemCount
    /// and have the text follow.
    /// </summary>
    private void Update()
    {
        if (mAnimAmount)
        {
            UpdateFillBar();
        }
    }
}
