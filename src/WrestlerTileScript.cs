/*
 * Drives one wrestler portrait tile used across roster, selection and PvP screens. Populate is the
 * entry point: it clears the per-tile flags, picks a portrait, derives a display status and a
 * sort-display type from TileMode and the wrestler's state, then redraws the sort icon, status
 * overlays, rarity stars, shard progress, gear icons, action plate and upgrade bubble in that
 * order. Update polls injured or healing wrestlers every frame, which can move the status and
 * redraw overlays. OnClickPortrait routes clicks by TileMode to save data, screen controllers or
 * OnClickCallback. Skin stack subscriptions made in Populate are released on the next Populate and
 * in OnDestroy.
 */
using Data;
using MisaFen;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WrestlerTileScript : MonoBehaviour
{
    /// <summary>
    /// Set by Populate to the data object when it is a WrestlerItem, otherwise null; most members
    /// below dereference it and rely on Populate having returned early or branched when it is null.
    /// </summary>
    public WrestlerItem Wrestler;
    public Image WrestlerPortrait;
    public Mask WrestlerPortraitMaskMask;
    public Image WrestlerPortraitMaskImage;
    public GameObject ActionPlateGroup;
    public GameObject FindGroup;
    public GameObject RarityGroup;
    public GameObject TalentGroup;
    public GameObject LevelGroup;
    /// <summary>
    /// Filled front to back by the static SetRarityStars overloads: lit stars first, then blank or
    /// hidden slots.
    /// </summary>
    public GameObject[] RarityStars;
    public LORNETIATextMeshProUGUI WrestlerLevel;
    public GameObject LockedGroup;
    public GameObject LockIcon;
    public Image WhyLockedIcon;
    /// <summary>
    /// Index 0 is shown for fight card and faction feud statuses, index 1 for defence, in
    /// UpdateWrestlerStatusDisplay.
    /// </summary>
    public Sprite[] WhyLockedSprites;
    public GameObject injuredNoticeObject;
    public AudioClip clickSound;
    public Sprite BlackWrestlerIcon;
    /// <summary>
    /// Decides the portrait choice, status rules, sort display, visible widgets and click
    /// behaviour, so it has to be assigned before Populate is called.
    /// </summary>
    public WrestlerTileMode TileMode;
    public string GachaIDToJump = string.Empty;

    [SerializeField] private LORNETIATextMeshProUGUI mTimeToRecover;
    [SerializeField] private LORNETIATextMeshProUGUI mHealth;
    [SerializeField] private Image mHealthBar;
    [SerializeField] private GameObject mHighlight;
    [SerializeField] private LORNETIATextMeshProUGUI mTextTalent;
    [SerializeField] private LORNETIATextMeshProUGUI mTextLevel;
    [SerializeField] private LORNETIATextMeshProUGUI mTextCollectionID;
    [SerializeField] private Image mImageGem;
    [SerializeField] private GameObject LTBoostGroupObj;

    /// <summary>
    /// Indexed by the integer value of WrestlerSortDisplayType, one slot per value; null slots are
    /// allowed and skipped.
    /// </summary>
    [SerializeField] private GameObject[] mSortDisplayGroup;  
    /// <summary>
    /// Indexed by the integer value of WrestlerDisplayStatus; only the first ten entries are ever
    /// toggled.
    /// </summary>
    [SerializeField] private GameObject[] mWrestlerStatusGroup;
    [Space]
    public Image ActionPlateBG;
    public LORNETIATextMeshProUGUI val_ActionPlate;
    [SerializeField] private Color colorActivate;
    [SerializeField] private Color colorFind;
    [SerializeField] private Color colorMax;
    [SerializeField] private Color colorPromote;
    [SerializeField] private GameObject mMoveUpgradeLabel;
    [Space]
    [SerializeField] private GameObject mSelectedGroup;
    [SerializeField] private GameObject mCheckedGroup;
    [SerializeField] private LORNETIATextMeshProUGUI mSkinCountLabel;
    [SerializeField] private Image mSkinIcon;
    [SerializeField] private GameObject mSkinCount;
    [SerializeField] private GameObject mStackCount;

    //vafter_1.2.0: Shard Group gameobject container - toggles visibility
    [Header("Shard Group")]
    public GameObject ShardGroup;
    public Image ShardFillBar;
    public LORNETIATextMeshProUGUI ShardText;
    public ShardProgressBarScript ShardProgressBar;

    private Material mMatRegular;
    private Material mMatGrayscale;

    //Final Status
    public WrestlerDisplayStatus mWrestlerStatus;
    /// <summary>
    /// Recomputed on each RefreshOverlay from the tile mode and the save data.
    /// </summary>
    private bool mSelected;
    /// <summary>
    /// Stays Talent until Populate picks a type from the tile mode or the saved sorts.
    /// </summary>
    private WrestlerSortDisplayType mSortDisplayType = WrestlerSortDisplayType.Talent;

    //v3.0.2: additional tile action state for when a wrestler is available to activate, or available to promote because of the shard icon hook.
    private bool mNew;
    /// <summary>
    /// mNew, mGet and mPromote pick the action plate text in that priority; all three are cleared
    /// at the start of each Populate.
    /// </summary>
    private bool mGet;
    private bool mLocked;
    private bool mPromote;
    private bool mMoveUpgrade;
    /// <summary>
    /// Set together in SetLockStatus when a fight card or feud tile is unlocked, so later status
    /// polls skip those two states; cleared on every Populate.
    /// </summary>
    private bool mIgnoreFightCardStatus;
    private bool mIgnoreFactionFeudStatus;

    [Header("Gear Group")]
    public GameObject GearGroup;
    public Image[] GearSlots;

    //storing parent controller in mem to prevent frame drops
    private PVPOffensiveSSController pvpOffensiveSSController;

    //RPS effect refs, for highlighting gem type conflict with wrestlers ahead in PvP queue 
    private GameObject RPSAdvantageIndicator;

    /// <summary>
    /// Invoked with this tile for the roster inventory, feud opponent and pre-match tile modes.
    /// </summary>
    public CallbackDelegate OnClickCallback;

    //Moveset upgrade icon hook.
    private StackBubbleSpawner stackSpawner;

    /// <summary>
    /// Reflects the last SetLockStatus call; SetDarkenedFilter shows the same overlay without
    /// changing this value.
    /// </summary>
    public bool IsLocked()
    {
        return mLocked;
    }

    /// <summary>
    /// The null checks in these three setters let tile prefabs leave the group unassigned.
    /// </summary>
    public void SetRarityGroup(bool active)
    {
        if (RarityGroup != null)
        {
            RarityGroup.SetActive(active);
        }
    }

    public void SetTalentGroup(bool active)
    {
        if (TalentGroup != null)
        {
            TalentGroup.SetActive(active);
        }
    }

    public void SetLevelGroup(bool active)
    {
        if (LevelGroup != null)
        {
            LevelGroup.SetActive(active);
        }
    }

    /// <summary>
    /// Only ever turns the selected group on, never off, and returns whether the form ID matched;
    /// needs a non-null Wrestler.
    /// </summary>
    public bool SetSelected(string currentID)
    {
        if (Wrestler.Form.ID == currentID)
        {
            mSelectedGroup.SetActive(true);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Stops at the first matching ID; an empty list returns false and changes nothing.
    /// </summary>
    public bool SetSelected(List<string> currentIds)
    {
        foreach (var id in currentIds)
        {
            if (SetSelected(id))
                return true;
        }
        return false;
    }

    /// <summary>
    /// A null wrestler gives rarity 0, so every star slot ends up showing the blank sprite.
    /// </summary>
    public static void SetRarityStars(WrestlerItem _wrestler, GameObject[] _RarityStars)
    {
        int rarity = 0;
        if (_wrestler != null)
        {
            rarity = _wrestler.Form.Rarity;
        }
        SetRarityStars(rarity, _RarityStars);
    }

    public static void SetRarityStars(WrestlerItem _wrestler, Image[] _RarityStars)
    {
        int rarity = 0;
        if (_wrestler != null)
        {
            rarity = _wrestler.Form.Rarity;
        }
        SetRarityStars(rarity, _RarityStars);
    }

    /// <summary>
    /// Shows StartedRarity stars, then, only when the wrestler has an original wrestler ID, further
    /// stars up to Form.Rarity, and hides the rest. Returns the count left visible. Example with
    /// six slots, StartedRarity 3 and Rarity 5: with an original ID slots 0 to 4 show and 5 is
    /// returned; without one only slots 0 to 2 show and 3 is returned.
    /// </summary>
    public static int SetRarityStars(WrestlerItem _wrestler, RarityStarTileScript[] _RarityStars)
    {
        int startingStars = 0;

        // fill in original stars
        int currentIndex = 0;
        // currentIndex is shared by all three loops, so each loop continues at the slot where the
        // one before it stopped.
        for (; currentIndex < _wrestler.StartedRarity && currentIndex < _RarityStars.Length; currentIndex++)
        {
            _RarityStars[currentIndex].gameObject.SetActive(true);
        }

        string originalWrestlerID = _wrestler.GetOriginalWrestlerID();

        if (!string.IsNullOrEmpty(originalWrestlerID))
        {
            // fill in boosted stars
            for (; currentIndex < _wrestler.Form.Rarity && currentIndex < _RarityStars.Length; currentIndex++)
            {
                _RarityStars[currentIndex].gameObject.SetActive(true);
            }

        }

        startingStars = currentIndex;

        // fill in blank stars
        for (; currentIndex < _RarityStars.Length; currentIndex++)
        {
            _RarityStars[currentIndex].gameObject.SetActive(false);
        }

        return startingStars;
    }

    /// <summary>
    /// Slots with no Image component stay null in the array, and the Image overload skips null
    /// entries.
    /// </summary>
    public static void SetRarityStars(int _rarity, GameObject[] _RarityStars)
    {
        Image[] RarityInts = new Image[_RarityStars.Length];
        for (int i = 0; i < _RarityStars.Length; i++)
        {
            if (_RarityStars[i] != null && _RarityStars[i].GetComponent<Image>() != null)
            {
                RarityInts[i] = _RarityStars[i].GetComponent<Image>();
            }
        }
        SetRarityStars(_rarity, RarityInts);
    }

    /// <summary>
    /// Lights the first min(rarity, slot count) slots with star sprite 0, gives every later slot
    /// the blank sprite, and leaves all slots active. Rarity above the slot count is shown by
    /// repainting the leading slots with sprite 1. Example with five slots: rarity 3 gives three
    /// normal and two blank stars; rarity 7 gives five normal stars, then slots 0 and 1 become
    /// special.
    /// </summary>
    public static void SetRarityStars(int _rarity, Image[] _RarityStars)
    {
        int currentIndex = 0;

        // fill in normal stars
        for (currentIndex = 0; currentIndex < _rarity && currentIndex < _RarityStars.Length; currentIndex++)
        {
            if (currentIndex >= _RarityStars.Length)
            {
                return;
            }

            if (_RarityStars[currentIndex] == null)
            {
                continue;
            }

            _RarityStars[currentIndex].sprite = SharedSpritesHolder.Instance.GetRarityStarSprite(0);
            _RarityStars[currentIndex].gameObject.SetActive(true);
        }

        // fill in blank stars
        for (; currentIndex < _RarityStars.Length; currentIndex++)
        {
            if (currentIndex >= _RarityStars.Length)
            {
                return;
            }

            if (_RarityStars[currentIndex] == null)
            {
                continue;
            }

            _RarityStars[currentIndex].sprite = SharedSpritesHolder.Instance.GetBlankRarityStarSprite();
            _RarityStars[currentIndex].gameObject.SetActive(true);
        }

        // fill in special stars  overriding the normal stars from the start
        if (_rarity > _RarityStars.Length)
        {
            for (int i = 0; i < (_rarity - _RarityStars.Length) && i < _RarityStars.Length; i++)
            {
                if (_RarityStars[i] != null)
                {
                    _RarityStars[i].sprite = SharedSpritesHolder.Instance.GetRarityStarSprite(1);
                }
            }
        }
    }

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// Releases the skin stack handlers registered for the wrestler currently held by the tile.
    /// </summary>
    void OnDestroy()
    {
        UnsubscribeToSkinStackChanged();
    }

    /// <summary>
    /// Hides every sort group, shows the one matching mSortDisplayType unless it is None, then
    /// fills that group's label. The default branch covers Talent, Eras, Upgrades, NewSS, Trainer
    /// and any unlisted value with the talent number. It reads Wrestler for every type except None,
    /// which is why Populate sets None for empty tiles.
    /// </summary>
    private void UpdateSortIcon()
    {
        //Show only those elements on the sort display group that we had said we want to show
        int i;
        for (i = 0; i < mSortDisplayGroup.Length; i++)
        {
            if (mSortDisplayGroup[i] != null)
            {
                mSortDisplayGroup[i].SetActive(false);
            }
        }

        // The length check guards enum values that have no slot in the array.
        if ((int)mSortDisplayType < mSortDisplayGroup.Length
        && mSortDisplayGroup[(int)mSortDisplayType] != null
        && mSortDisplayType != WrestlerSortDisplayType.None)
        {
            mSortDisplayGroup[(int)mSortDisplayType].SetActive(true);
        }

        switch (mSortDisplayType)
        {
            case WrestlerSortDisplayType.Talent:
            case WrestlerSortDisplayType.Eras:
            case WrestlerSortDisplayType.Upgrades:
            case WrestlerSortDisplayType.NewSS:
            case WrestlerSortDisplayType.Trainer:
            default:
                mTextTalent.text = Wrestler.Talent.ToString();
                break;
            case WrestlerSortDisplayType.None:
                break;
            case WrestlerSortDisplayType.Level:
                mTextLevel.text = Wrestler.Level.ToString();
                break;
            case WrestlerSortDisplayType.CollectionID:
                mTextCollectionID.text = Wrestler.Form.SSGroup.CollectionID.ToString();
                break;
            case WrestlerSortDisplayType.Class:
                var ssStyle = Wrestler.Form.SSGroup.SuperstarStyle;
                // The Class display shows the icon for the wrestler's main gem type.
                mImageGem.sprite = SharedSpritesHolder.Instance.GetClassIcon(Wrestler.GetMainGemType());
                break;
            case WrestlerSortDisplayType.Skin:
                UpdateSkinBadge();
                break;
        }
    }

    /// <summary>
    /// Enables only the status group whose index equals the current status, then applies per-status
    /// tweaks. The tweaks only switch things on or repaint; Populate resets the portrait colour to
    /// white before calling this, which clears the red tint from a previous wrestler.
    /// </summary>
    private void UpdateWrestlerStatusDisplay()
    {
        //Show only those elements on the sort display group that we had said we want to show
        for (int i = 0; i < 10; i++)
        {
            if (i >= mWrestlerStatusGroup.Length)
            {
                continue;
            }

            if (mWrestlerStatusGroup[i] != null)
            {
                mWrestlerStatusGroup[i].SetActive(i == (int)mWrestlerStatus);
            }
        }

        switch (mWrestlerStatus)
        {
            case WrestlerDisplayStatus.Empty:
                // Empty and AddInventory tiles both swap the portrait for the black placeholder
                // icon.
                WrestlerPortrait.sprite = BlackWrestlerIcon;
                break;
            case WrestlerDisplayStatus.Injured:
                // An injured wrestler who is in a faction feud has the recovery timer hidden.
                if (Wrestler != null && Wrestler.InFactionFeud)
                {
                    mTimeToRecover.gameObject.SetActive(false);
                }
                break;
            case WrestlerDisplayStatus.Healing:
                break;
            case WrestlerDisplayStatus.InFightCard:
            case WrestlerDisplayStatus.InFactionFeud:
                WhyLockedIcon.gameObject.SetActive(true);
                WhyLockedIcon.sprite = WhyLockedSprites[0];
                break;
            case WrestlerDisplayStatus.InDefence:
                WhyLockedIcon.gameObject.SetActive(true);
                WhyLockedIcon.sprite = WhyLockedSprites[1];
                break;
            case WrestlerDisplayStatus.FeudOppInjured:
                // Feud opponents who are out get a red tint of (0.9, 0, 0); the notice object is
                // optional on the prefab.
                WrestlerPortrait.color = new Color(0.9f, 0, 0);

                if(injuredNoticeObject != null)
                {
                    injuredNoticeObject.SetActive(true);
                }

                break;
            case WrestlerDisplayStatus.Normal:
                break;
            default:
                // Statuses not listed disable the Image component itself rather than its game
                // object.
                WhyLockedIcon.enabled = false;
                break;
            case WrestlerDisplayStatus.AddInventory:
                WrestlerPortrait.sprite = BlackWrestlerIcon;
                break;
            case WrestlerDisplayStatus.Greyedout:
                break;
        }
    }

    /// <summary>
    /// Active this object's wrestler status
    /// </summary>
    /// <param name="_active"> Bool value to active this object's wrestler status</param>
    public void SetActiveWrestlerStatus(bool _active)
    {
        //Hide all sorts first
        foreach (GameObject go in mSortDisplayGroup)
        {
            if (go != null)
            {
                go.SetActive(false);
            }
        }

        if (_active)
        {
            //Active this object's wrestler status
            if ((int)mSortDisplayType < mSortDisplayGroup.Length
                && mSortDisplayGroup[(int)mSortDisplayType] != null)
            {
                mSortDisplayGroup[(int)mSortDisplayType].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Set this object's wrestler portrait saturation
    /// </summary>
    /// <param name="_mat">A material to replace current portrait material</param>
    public void SetWrestlerPortraitSaturation(Material _mat)
    {
        this.WrestlerPortrait.material = _mat;
    }

    /// <summary>
    /// Uses the first sort saved in the player's resource data, falling back to Talent when no sort
    /// has been saved yet.
    /// </summary>
    private void SetSortDisplayType()
    {
        SortTypeEnum sortType = SortTypeEnum.Talent;

        //BugFix - adding condition to check if there are no sorts yet in the player's data to handle the scenario where a superstar 
        //is acquired but the player never went through any roster screens.
        if (MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.WrestlerSorts.Count > 0)
        {
            //BugFix - there's apparently no guarantee player has acquired all sort elements as of this gamestate, and this will result in an outofbounds exception.
            sortType = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.WrestlerSorts[0].SortType;
        }

        SetSortDisplayType(sortType);
    }

    /// <summary>
    /// Follows the open roster inventory screen's primary sort, or Talent when that screen is not
    /// found.
    /// </summary>
    private void SetSortDisplayTypeForRosterInventory()
    {
        SortTypeEnum sortType = SortTypeEnum.Talent;
        RosterInventoryController rosterInventory = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<RosterInventoryController>();
        if (rosterInventory != null)
        {
            sortType = rosterInventory.GetPrimarySort();
        }
        SetSortDisplayType(sortType);
    }

    /// <summary>
    /// Returns false when the roster inventory screen is not found.
    /// </summary>
    public bool IsMatchSortType(SortTypeEnum _type)
    {
        RosterInventoryController rosterInventory = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<RosterInventoryController>();
        return (rosterInventory != null && rosterInventory.GetPrimarySort() == _type);
    }

    /// <summary>
    /// Maps a sort choice to a display type; Rarity and Newest both show talent, and unlisted sort
    /// types leave the previous display type unchanged.
    /// </summary>
    private void SetSortDisplayType(SortTypeEnum _type)
    {
        switch (_type)
        {
            case SortTypeEnum.Talent:
                this.mSortDisplayType = WrestlerSortDisplayType.Talent;
                break;
            case SortTypeEnum.Level:
                this.mSortDisplayType = WrestlerSortDisplayType.Level;
                break;
            case SortTypeEnum.GemFocus:
                this.mSortDisplayType = WrestlerSortDisplayType.Class;
                break;
            case SortTypeEnum.Rarity:
                this.mSortDisplayType = WrestlerSortDisplayType.Talent;
                break;
            case SortTypeEnum.Era:
                this.mSortDisplayType = WrestlerSortDisplayType.Eras;
                break;
            case SortTypeEnum.Newest:
                this.mSortDisplayType = WrestlerSortDisplayType.Talent;
                break;
            case SortTypeEnum.CollectionID:
                this.mSortDisplayType = WrestlerSortDisplayType.CollectionID;
                break;
            case SortTypeEnum.Trainer:
                this.mSortDisplayType = WrestlerSortDisplayType.Trainer;
                break;
            case SortTypeEnum.Skin:
                this.mSortDisplayType = WrestlerSortDisplayType.Skin;
                break;
            default:
                break;
        }
    }

    public delegate void CallbackDelegate(WrestlerTileScript _p);

    /// <summary>
    /// Rebuilds the whole tile for a new data object; any non-WrestlerItem or null object produces
    /// an empty tile. The optional check mark is applied to empty tiles as well.
    /// </summary>
    public void Populate(object dataObj, bool showCheckMark = false)
    {
        //make note to hide it here
        LockedGroup.SetActive(false);

        // Unsubscribing has to happen before Wrestler is replaced, because it finds the handlers
        // through the current wrestler's skin group and returns early once Wrestler is null.
        UnsubscribeToSkinStackChanged();

        Wrestler = null;

        mIgnoreFightCardStatus = mIgnoreFactionFeudStatus = false;
        

        if (dataObj != null && dataObj is WrestlerItem)
        {
            Wrestler = dataObj as WrestlerItem;
        }

        mHighlight.SetActive(false);

        mNew = mPromote = mMoveUpgrade = mGet = false;

        // TileMode None or no wrestler gives the black placeholder; otherwise the shared sprite
        // holder supplies the portrait.
        Sprite wrestlerIcon = TileMode != WrestlerTileMode.None ?
                              Wrestler != null ? SharedSpritesHolder.Instance.GetWrestlerPortrait(Wrestler) : BlackWrestlerIcon
                              : BlackWrestlerIcon;

        //BugFix - defend against empty icon for v1 backwards compatibility to v2, can happen with older saves, or if wrestlers with no icons are loaded by the player
        if (wrestlerIcon != null)
        {
            WrestlerPortrait.sprite = wrestlerIcon;
        }
        else
        {
            //load the portrait texture on demand. This will be destroyed on unload
            MisaFen.LORNETIASingleton<MisaFen.LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(Wrestler.PortraitTextureODL, WrestlerPortrait, null, null, false, true, null, 0.5f);
        }

        WrestlerPortrait.enabled = true;
        WrestlerPortrait.color = Color.white;

        // For empty tiles, PreMatchSelectOpponent shows Normal while every other mode shows Empty.
        if (Wrestler == null)
        {
            mSortDisplayType = WrestlerSortDisplayType.None;
            switch (TileMode)
            {
                case WrestlerTileMode.PreMatchSelect:
                    mWrestlerStatus = WrestlerDisplayStatus.Normal;
                    if (Wrestler == null)
                    {
                        mWrestlerStatus = WrestlerDisplayStatus.Empty;
                    }
                    break;
                case WrestlerTileMode.PreMatchSelectOpponent:
                    mWrestlerStatus = WrestlerDisplayStatus.Normal;
                    break;
                default:
                    mWrestlerStatus = WrestlerDisplayStatus.Empty;
                    break;
            }
        }
        else
        {
            // Each mode picks its status and sort display. Most modes recompute the status from
            // the wrestler, but the secret, greyed-out and loot modes fix it directly without
            // consulting the wrestler's injury or fight state.
            switch (TileMode)
            {
                case WrestlerTileMode.MapPortrait:
                    mSortDisplayType = WrestlerSortDisplayType.None;
                    UpdateWrestlerStatus();
                    if (WrestlerPortrait.material != null)
                    {
                        // Map portraits reset the material's saturation parameter to 1.
                        WrestlerPortrait.material.SetFloat("_Saturation", 1);
                    }
                    break;
                case WrestlerTileMode.RosterInventorySecret:
                    mWrestlerStatus = WrestlerDisplayStatus.Empty;
                    mSortDisplayType = WrestlerSortDisplayType.None;
                    break;
                case WrestlerTileMode.RosterInventoryGreyedout:
                case WrestlerTileMode.GetInLoot:
                    mWrestlerStatus = WrestlerDisplayStatus.Greyedout;
                    mSortDisplayType = WrestlerSortDisplayType.None;

                    // Loot tiles set mGet so the action plate shows FIND.
                    if (TileMode == WrestlerTileMode.GetInLoot)
                    {
                        mGet = true;
                    }
                    // Greyed-out tiles show the collection ID only while the roster screen is
                    // sorted by collection ID.
                    if (IsMatchSortType(SortTypeEnum.CollectionID))
                    {
                        SetSortDisplayType(SortTypeEnum.CollectionID);
                    }
                    SubscribeToSkinStackChanged();
                    break;
                case WrestlerTileMode.RosterInventoryNewSS:
                    mNew = true;
                    SetSortDisplayTypeForRosterInventory();
                    UpdateWrestlerStatus();
                    SubscribeToSkinStackChanged();
                    break;
                case WrestlerTileMode.RosterInventory:
                    SetSortDisplayTypeForRosterInventory();
                    UpdateWrestlerStatus();
                    SubscribeToSkinStackChanged();
                    break;
                case WrestlerTileMode.MoveMain:
                case WrestlerTileMode.PreMatchSelect:
                case WrestlerTileMode.PreMatchSelectOpponent:
                    mSortDisplayType = WrestlerSortDisplayType.Talent;
                    UpdateWrestlerStatus();
                    break;
                case WrestlerTileMode.OffensiveSS:
                    mSortDisplayType = WrestlerSortDisplayType.Class;
                    UpdateWrestlerStatus();
                    break;
                case WrestlerTileMode.FeudOppSelect:
                    UpdateWrestlerStatus();
                    break;
                case WrestlerTileMode.TrainerPreview:
                    mWrestlerStatus = WrestlerDisplayStatus.Greyedout;
                    mSortDisplayType = WrestlerSortDisplayType.Talent;
                    UpdateWrestlerStatus();
                    break;
                case WrestlerTileMode.TrainerSelect:
                    mSortDisplayType = WrestlerSortDisplayType.Talent;
                    UpdateWrestlerStatus();
                    break;
                default:
                    SetSortDisplayType();
                    UpdateWrestlerStatus();
                    break;
            }
        }

        //---START--- Sort Group Management
        UpdateSortIcon();
        //---END--- Sort Group Management

        UpdateWrestlerStatusDisplay();

        UpdateLTBoost();

        // Rarity is shown for any mode other than None and then hidden again for empty or
        // greyed-out tiles.
        RarityGroup.SetActive(TileMode != WrestlerTileMode.None);

        if (Wrestler == null
        || mWrestlerStatus == WrestlerDisplayStatus.Empty
        || mWrestlerStatus == WrestlerDisplayStatus.Greyedout)
        {
            RarityGroup.SetActive(false);
        }

        if (Wrestler != null)
        {
            // Secret and TrainerBuild tiles keep their stars and talent label untouched.
            switch (TileMode)
            {
                case WrestlerTileMode.RosterInventorySecret:
                case WrestlerTileMode.TrainerBuild:
                    break;
                default:
                    SetRarityStars(Wrestler, RarityStars);
                    UpdateSortLabel();
                    break;
            }

            RefreshOverlay();
        }

        mCheckedGroup.SetActive(showCheckMark);

        // Everything below reads Wrestler, so empty tiles stop here.
        if (Wrestler == null)
        {
            return;
        }

        //vafter_1.2.0: UpdateShardUI - collapsed from UpdateActionPlate.
        UpdateShardUI();

        UpdateGearUI();

        UpdateActionPlate();

        UpdateIconScale();

        // Passing true zeroes the bubble count before it is recomputed for the new wrestler.
        UpdateStackCount(true);
    }

    /// <summary>
    /// Wrestlers present in the saved roster are scaled to 0.83, while unowned ones stay at full
    /// size.
    /// </summary>
    private void UpdateIconScale()
    {
        if (MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestler(Wrestler.Form.ID) == null)
        {
            WrestlerPortrait.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
        else
        {
            WrestlerPortrait.transform.localScale = new Vector3(0.83f, 0.83f, 1.0f);
        }
    }

    /// <summary>
    /// Chooses the plate by priority: new activates, then get shows FIND, then promote. FIND hides
    /// the plate but keeps FindGroup, the other two hide FindGroup, and with no flag both are
    /// hidden.
    /// </summary>
    private void UpdateActionPlate()
    {
        ActionPlateGroup.SetActive(true);
        FindGroup.SetActive(true);

        if (mNew)
        {
            val_ActionPlate.text = LORNETIALocalization.Get("!!ROSTER_ACTIVATE");
            val_ActionPlate.color = colorActivate;
            ActionPlateBG.color = colorActivate;
            FindGroup.SetActive(false);
        }
        else if (mGet)
        {
            //FIND can probably be moved to a custom sprite overlay instead of shared TMP
            val_ActionPlate.text = LORNETIALocalization.Get("!!ROSTER_FIND");
            val_ActionPlate.color = colorFind;
            ActionPlateBG.color = colorFind;
            ActionPlateGroup.SetActive(false);
        }
        else if (mPromote)
        {
            val_ActionPlate.text = LORNETIALocalization.Get("!!ROSTER_PROMOTE");
            val_ActionPlate.color = colorPromote;
            ActionPlateBG.color = colorPromote;
            FindGroup.SetActive(false);
        }
        else
        {
            ActionPlateGroup.SetActive(false);
            FindGroup.SetActive(false);
        }

        // Reads activeSelf right after it was set above, so the shard group shows exactly when no
        // plate is shown, including for FIND.
        ShardGroup.SetActive(!ActionPlateGroup.activeSelf);
    }

    /// <summary>
    /// Updates the Jaeger Gear Status Icons
    /// </summary>
    private void UpdateGearUI()
    {
        switch (TileMode)
        {
            case WrestlerTileMode.RosterInventory:
                GearGroup.SetActive(true);
                JaegerGroupGearData data = DataManager<JaegerGearDataDataManager, JaegerGroupGearData>.Instance.GetData(Wrestler.Form.GroupID, true);

                if (data != null)
                {
                    // Get our data for this wrestler and level
                    // get tier of active gear level
                    // get respective icons of said tier

                    int tier = Wrestler.GearLevel - 1;

                    for (int i = 0; i < MiscParams.JaegerGearSlotCount && i < data.TierCount && tier < data.Tiers.Count; i++)
                    {
                        // Go through the slots and set the gear state for the wrestler;
                        GearSlotState state = JaegerGearDataDataManager.GetGearSlotState(Wrestler, i, data.Tiers[tier].Slots[i]);
                        // Set icon
                        GearSlots[i].sprite = SharedSpritesHolder.Instance.GetGearStateIcon(state);
                    }

                }
                else
                {
                    GearGroup.SetActive(false);
                }
                break;
            default:
                GearGroup.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// v1.2.0: Checks promote conditions and updates shard UI.
    /// </summary>
    private void UpdateShardUI()
    {
        var curHeldAmount = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(Wrestler.Form.ShardType.ID);

        int reqAmount = 0;

        bool isActiveInRoster = false;

        var wrestlerInRosterState = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestler(Wrestler.Form.ID);

        if (wrestlerInRosterState == null)
        {
            reqAmount = Wrestler.Form.UnlockShardCost;
        }
        else
        {
            isActiveInRoster = true;
            reqAmount = Wrestler.Form.PromotionShardCost;
        }

        if(ShardProgressBar != null)
        {
            ShardProgressBar.Populate(curHeldAmount, reqAmount, Mathf.Clamp01((float)curHeldAmount / reqAmount), false);
        }

        if (isActiveInRoster)
        {
            //Placed the check of promote in here to optimize the performance, dont really need 
            //to waste time for toHeldAmount and reqAmount when the wrestler is not activated
            mPromote = Wrestler.CanPromote() && !(curHeldAmount < reqAmount);
        }
    }

    /// <summary>
    /// The badge container is visible only for the Skin sort type; the count is the acquired skins
    /// plus one for the base skin, so two acquired skins show 3.
    /// </summary>
    public void UpdateSkinBadge()
    {
        mSkinCount.SetActive(mSortDisplayType == WrestlerSortDisplayType.Skin);

        if(Wrestler == null)
        {
            return;
        }

        if (mSkinCount == null || mSkinCountLabel == null || mSkinIcon == null)
        {
            return;
        }

        int numSkinAcquired = Wrestler.acquiredSkinIDs.Length + 1; // base skin + acquired skins

        mSkinCountLabel.text = numSkinAcquired.ToString();

        if (numSkinAcquired > 1)
        {
            mSkinCountLabel.gameObject.SetActive(true);
        }
        else
        {
            mSkinCountLabel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Toggles the lock overlay and mLocked. Unlocking a tile in InFightCard or InFactionFeud sets
    /// both ignore flags so later polls don't bring those states back, and switches to Injured or
    /// Healing when that applies; otherwise the fight card or feud status stays. Locking leaves the
    /// status as it is.
    /// </summary>
    public void SetLockStatus(bool _lock)
    {
        LockedGroup.SetActive(_lock);
        mLocked = _lock;

        if (!mLocked)
        {
            WrestlerDisplayStatus before = mWrestlerStatus;
            switch (mWrestlerStatus)
            {
                case WrestlerDisplayStatus.InFightCard:
                case WrestlerDisplayStatus.InFactionFeud:
                    this.mIgnoreFightCardStatus = this.mIgnoreFactionFeudStatus = true;

                    if (Wrestler.IsInjured())
                    {
                        mWrestlerStatus = WrestlerDisplayStatus.Injured;
                    }
                    else if (Wrestler.GetCurrentHP() < Wrestler.HP)
                    {
                        mWrestlerStatus = WrestlerDisplayStatus.Healing;
                    }
                    break;

            }

            if (mWrestlerStatus != before)
            {
                UpdateWrestlerStatusDisplay();
            }
        }
    }

    /// <summary>
    /// Restarts from Normal and applies the first matching rule: map and trainer modes stay Normal,
    /// then fight card, then feud (each unless ignored), then a feud opponent who is injured or
    /// below 1 HP, then injured, then current HP below max. Example: a wrestler at 40 of 100 HP who
    /// is not injured or booked becomes Healing.
    /// </summary>
    private void UpdateWrestlerStatus()
    {
        WrestlerDisplayStatus beforeStatus = mWrestlerStatus;

        mWrestlerStatus = WrestlerDisplayStatus.Normal;

        // new defense screen
        if (MisaFen.Singleton<UIManager>.Instance.PVP_Hub_V2_Active)
        {
            RosterInventoryController rosterInventory = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<RosterInventoryController>();
            if (rosterInventory != null)
            {
                // In the PvP defence selection screen the status is left at Normal, and the
                // display is not redrawn.
                if (rosterInventory.GetCurrentInventoryMode() == RosterInventoryController.MenuMode.PVP_DefenseSelect)
                {
                    return;
                }
            }
        }

        if (TileMode == WrestlerTileMode.MapPortrait
            || TileMode == WrestlerTileMode.TrainerSelect
            || TileMode == WrestlerTileMode.TrainerBuild)
        {
            mWrestlerStatus = WrestlerDisplayStatus.Normal;
        }
        else if (!mIgnoreFightCardStatus && Wrestler.InFightCard)
        {
            mWrestlerStatus = WrestlerDisplayStatus.InFightCard;
        }
        else if (!mIgnoreFactionFeudStatus && Wrestler.InFactionFeud)
        {
            mWrestlerStatus = WrestlerDisplayStatus.InFactionFeud;
        }
        else
        {
            if (TileMode == WrestlerTileMode.FeudOppSelect
                && (Wrestler.IsInjured() || (int)Wrestler.CurrentHP < 1))
            {

                mWrestlerStatus = WrestlerDisplayStatus.FeudOppInjured;
            }
            else if (Wrestler.IsInjured())
            {
                mWrestlerStatus = WrestlerDisplayStatus.Injured;
            }
            else if (Wrestler.GetCurrentHP() < Wrestler.HP)
            {
                mWrestlerStatus = WrestlerDisplayStatus.Healing;
            }
        }
        // The display is only redrawn on a change, since Update reaches this method every frame
        // through the healing and injured checks.
        if (beforeStatus != mWrestlerStatus)
        {
            UpdateWrestlerStatusDisplay();
        }
    }

    public void SetHighlight(bool _active)
    {
        mHighlight.SetActive(_active);
    }

    /// <summary>
    /// Shows the lock overlay and hides the why-locked icon, or the reverse; mLocked is not
    /// changed, so clicks still go through.
    /// </summary>
    public void SetDarkenedFilter(bool _active)
    {
        LockedGroup.SetActive(_active);
        WhyLockedIcon.gameObject.SetActive(!_active);
    }

    /// <summary>
    /// Sets the talent label of this wrestler.
    /// </summary>
    private void UpdateSortLabel()
    {
        mTextTalent.text = Wrestler.Talent.ToString();
    }

    /// <summary>
    /// The override lasts until the next Populate writes the real talent back.
    /// </summary>
    public void OverrideTalent(int talent)
    {
        mTextTalent.text = talent.ToString();
    }

    /// <summary>
    /// Called when the portrait is clicked.. the action that occurs
    /// depends on what the mode of the tile is.
    /// </summary>
    public void OnClickPortrait()
    {
        MisaFen.Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound);

        if (TileMode != WrestlerTileMode.PreMatchSelect && TileMode != WrestlerTileMode.PreMatchSelectOpponent
            && Wrestler == null)
        {
            return;
        }

        if (TileMode == WrestlerTileMode.None || TileMode == WrestlerTileMode.Default)
        {
            return;
        }

        switch (TileMode)
        {
            case WrestlerTileMode.RosterMain:
            case WrestlerTileMode.CustomMoveButton:
            case WrestlerTileMode.RosterFullView:
                // Roster modes make this wrestler the current one in slot 0.
                MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SetCurrentWrestler(Wrestler, 0);
                break;
            case WrestlerTileMode.RosterInventory:
            case WrestlerTileMode.RosterInventoryNewSS:
            case WrestlerTileMode.RosterInventorySecret:
            case WrestlerTileMode.RosterInventoryGreyedout:
            case WrestlerTileMode.FeudOppSelect:
            case WrestlerTileMode.GetInLoot:
            case WrestlerTileMode.PreMatchSelect:
            case WrestlerTileMode.PreMatchSelectOpponent:
                if (this.OnClickCallback != null)
                {
                    this.OnClickCallback(this);
                }
                break;
            // SelectedSlot is 1-based, so slot 2 maps to index 1 and is checked against
            // QuestRequirements[1]. When the quest has no requirement at that index, the wrestler
            // is allowed. A locked tile or a failed requirement plays the error sound.
            case WrestlerTileMode.PrepScreenWrestlerSelect:
                //Always get the instance as oppose to referencing it just incase it gets destroyed while this object is being deleted
                PVEPrepScreenController prepScreen = Singleton<UIManager>.Instance.TryGetScreen<PVEPrepScreenController>();
                if (prepScreen != null)
                {
                    //Set our selected wrestler
                    int index = prepScreen.SelectedSlot - 1;

                    //Check if we can set this wrestler into this slot
                    bool availableToSet = true;
                    if (MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.QuestRequirements != null &&
                       MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.QuestRequirements.Length > index)
                    {
                        availableToSet = Wrestler.CanHeFightThisMatch(MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.QuestRequirements[index]);
                    }

                    //If we can set it, set it and update others
                    if (availableToSet && !mLocked)
                    {
                        MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SetCurrentWrestler(Wrestler, index);
                        prepScreen.PopulateBlades(this.Wrestler, index);
                    }
                    else
                    {
                        //else play error sound
                        MisaFen.Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
                    }
                }
                break;
            case WrestlerTileMode.OffensiveSS:
                // The slot number of the parent slot component is stored in a static field before
                // the controller repopulates.
                PVPOffensiveSSSlot.SelectedSlot = GetComponentInParent<PVPOffensiveSSSlot>().Slot;
                PVPOffensiveSSController pvpOffensiveSSController = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<PVPOffensiveSSController>();
                if (pvpOffensiveSSController != null)
                {
                    pvpOffensiveSSController.Populate(WrestlerSlotMode.OffensiveSS);
                }
                break;
            case WrestlerTileMode.OffensiveSSWrestlerSelect:
                PVPOffensiveSSController offenseScreen = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<PVPOffensiveSSController>();


                if (mLocked == false && offenseScreen != null)
                {
                    //Set our selected wrestler
                    int index = offenseScreen.SelectedSlot - 1;
                    // The offensive pick is written at the 1-based slot minus one and then saved,
                    // before the screen repopulates.
                    MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.SetOffensiveSS(this.Wrestler, index);
                    MisaFen.Singleton<PlayerInfoScript>.Instance.SaveWP(); //Save to state as we dont wanna lose this info between app starts
                    offenseScreen.Populate(WrestlerSlotMode.OffensiveSS);
                }
                else
                {
                    //else play error sound
                    MisaFen.Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
                }

                break;
            case WrestlerTileMode.DefensiveSSWrestlerSelect:
                PVPOffensiveSSController defenseScreen = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<PVPOffensiveSSController>();


                if (mLocked == false && defenseScreen != null)
                {
                    //Set our selected wrestler
                    defenseScreen.SetSelectedDefensiveSS(this.Wrestler);
                }
                else
                {
                    //else play error sound
                    MisaFen.Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
                }

                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The button stays clickable except in MatchMakingDisplayOnly and MoveMain. mSelected comes
    /// from state data on the prep screen, from the multiplayer offensive or defensive lists in
    /// those select modes, and otherwise from comparing with the current wrestler. OffensiveSS,
    /// MatchMakingDisplayOnly and PostMatchPVP leave it false.
    /// </summary>
    public void RefreshOverlay()
    {
        if (Wrestler == null)
        {
            return;
        }

        mSelected = false;

        GetComponent<Button>().interactable = TileMode != WrestlerTileMode.MatchMakingDisplayOnly && TileMode != WrestlerTileMode.MoveMain;

        if (TileMode == WrestlerTileMode.OffensiveSS || TileMode == WrestlerTileMode.MatchMakingDisplayOnly)
        {
        }
        else if (TileMode == WrestlerTileMode.PrepScreenWrestlerSelect)
        {
            mSelected = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.IsWrestlerSetInStateData(Wrestler);
        }
        else if (TileMode == WrestlerTileMode.OffensiveSSWrestlerSelect)
        {
            mSelected = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS.Contains(Wrestler);
        }
        else if (TileMode == WrestlerTileMode.DefensiveSSWrestlerSelect)
        {
            mSelected = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.DefensiveSS.Contains(Wrestler);
        }
        else if (TileMode == WrestlerTileMode.PostMatchPVP)
        {
            // Do Nothing
        }
        else if (MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler() == Wrestler)
        {
            mSelected = true;
        }
    }

    /// <summary>
    /// Provides direct access to the button's clickable status for specialized situations where permanent deactivation (status locks) or
    /// stateful deactivation (battle hp < min) would make a tile non-interactable for entirely different reasons.
    /// Consider replacing isLocked with a custom button with another isInteractable boolean... isLocked is just f up and aint dynamic around statuses.
    /// </summary>
    public void SetButtonInteractability(bool _active)
    {
        // Any value set here lasts until the next Populate, whose RefreshOverlay writes
        // interactability again from the tile mode.
        Button tileButton = GetComponent<Button>();

        if(tileButton != null)
        {
            tileButton.interactable = _active;
        }
    }

    /// <summary>
    /// Sets all stat overlayed on the widget to hidden
    /// </summary>
    public void ClearOverlays()
    {
    }

    /// <summary>
    /// Only injured or healing tiles are polled. Each poll recomputes the status, so once the
    /// wrestler recovers the status leaves these states and polling stops.
    /// </summary>
    void Update()
    {
        if (mWrestlerStatus == WrestlerDisplayStatus.Injured)
        {
            UpdateInjuredStatus();
        }

        if (mWrestlerStatus == WrestlerDisplayStatus.Healing)
        {
            UpdateHealingStatus();
        }
    }

    /// <summary>
    /// Feud opponents read the CurrentHP field and are flagged as a battle loss; other tiles use
    /// GetCurrentHP. The boost call's out parameters then replace both numbers with
    /// trainer-adjusted current and maximum health. The bar's x scale is current over max, clamped
    /// to 0..1, so 45 of 60 gives 0.75.
    /// </summary>
    public void UpdateHealingStatus()
    {
        int CurrentHealth = 0;
        bool bIsBattlePVELoss = false;

        if (TileMode == WrestlerTileMode.FeudOppSelect)
        {
            CurrentHealth = (int)Wrestler.CurrentHP;
            bIsBattlePVELoss = true;
        }
        else
        {
            CurrentHealth = Wrestler.GetCurrentHP();
        }

        // add trainer HP bonus
        int health = Wrestler.HP;
        BoostController.Instance.GetWrestlerHealthWithTrainerBuffR15(Wrestler, out CurrentHealth, out health, bIsBattlePVELoss);
        mHealth.text = string.Format("{0}/{1}", CurrentHealth, health);
        mHealthBar.transform.localScale = new Vector3(Mathf.Clamp(CurrentHealth / (float)health, 0.0f, 1.0f), 1.0f, 1.0f);

        UpdateWrestlerStatus();

    }

    public void UpdateInjuredStatus()
    {
        // The recovery countdown text is rebuilt every frame before the status is rechecked.
        mTimeToRecover.text = PlayerInfoScript.BuildSeasonDaysString(Wrestler.GetTimeUntilRecoveryFromInjury());

        UpdateWrestlerStatus();
    }

    private void UpdateLTBoost()
    {
        if (Wrestler != null)
        {
            // The frame shows when an individual boost is active for this form in the current
            // pre-match mode.
            List<BoostData> boostDataList = DataManager<BoostDataManager, BoostData>.Instance.GetActiveBoosts(Wrestler.Form, RosterInventoryController.GetPreMatchMode());
            bool isBoostOnWrestler = DataManager<BoostDataManager, BoostData>.Instance.IsIndividualBoostActive(boostDataList);

            //we only need to show the frame on the wrestler portrait when ltboost is active (rather than showing the number)
            LTBoostGroupObj.SetActive(isBoostOnWrestler);
        }
        else
        {
            LTBoostGroupObj.SetActive(false);
        }
    }

    public void ShowLTBoostIcon(bool isShown)
    {
        LTBoostGroupObj.SetActive(isShown);
    }

    /// <summary>
    /// Shows or removes the RPS advantage indicator against the wrestlers ahead in the PvP queue.
    /// </summary>
    /// <param name="selected"></param>
    public void UpdateRPSFX(bool selected)
    {
        if (RPSAdvantageIndicator != null)
        {
            Destroy(RPSAdvantageIndicator);
            RPSAdvantageIndicator = null;
        }

        if (Wrestler == null || !selected)
        {
            return;
        }

        if (pvpOffensiveSSController == null)
        {
            pvpOffensiveSSController = PZGame.FindInParents<PVPOffensiveSSController>(gameObject);
        }

        if (pvpOffensiveSSController != null)
        {
            var controllerWrestlerList = pvpOffensiveSSController.GetWrestlers();
            for (int i = 0; i < 1; i++)
            {
                if (mImageGem != null && controllerWrestlerList != null && controllerWrestlerList.Length > 0 && controllerWrestlerList[0] != null)
                {
                    bool isAgainst = RPS.IsStrongAgainst(this.Wrestler, controllerWrestlerList[0]) || (controllerWrestlerList.Length > 1 && controllerWrestlerList[1] != null && RPS.IsStrongAgainst(this.Wrestler, controllerWrestlerList[1]));
                    bool currentlySet = RPSAdvantageIndicator != null;

                    if (currentlySet != isAgainst)
                    {
                        if (isAgainst)
                        {
                            if (RPSAdvantageIndicator == null)
                            {

                                var RPSPref = pvpOffensiveSSController != null ? KFFLODManager.IsLowEndDevice() ? pvpOffensiveSSController.RPSAdvantagePrefab_lowres : pvpOffensiveSSController.RPSAdvantagePrefab : null;

                                if (RPSPref != null)
                                {
                                    StartCoroutine(RPSPopulateSequence(RPSPref, mImageGem.transform));
                                }
                            }
                        }
                        else
                        {
                            this.StopCoroutine("RPSPopulateSequence");

                            if (RPSAdvantageIndicator != null)
                            {
                                Destroy(RPSAdvantageIndicator);
                                RPSAdvantageIndicator = null;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fx creation sequence, with a delay to prevent spam when someone starts touching many tiles quickly.
    /// </summary>
    /// <param name="prefab"></param>
    /// <param name="_tr"></param>
    /// <returns></returns>
    IEnumerator RPSPopulateSequence(GameObject prefab, Transform _tr)
    {
        // The field is assigned immediately, so an UpdateRPSFX call during the wait below still
        // finds and destroys the indicator.
        RPSAdvantageIndicator = _tr.InstantiateAsChild(prefab);
        // Reparenting to the gem's parent and moving it to the first sibling makes Unity UI draw
        // it behind the other elements of that parent.
        RPSAdvantageIndicator.transform.parent = _tr.parent;
        RPSAdvantageIndicator.transform.SetAsFirstSibling();
        RPSAdvantageIndicator.SetActive(false);
        // Shown after one second, and only if nothing destroyed it in the meantime.
        yield return new WaitForSeconds(1);
        if (RPSAdvantageIndicator != null)
        {
            RPSAdvantageIndicator.SetActive(true);
        }
    }

    /// <summary>
    /// bind tile to stack count events if we're a moveset skin/rarity upgrade indiciator
    /// </summary>
    private void SubscribeToSkinStackChanged()
    {
        // Subscribes only when the DevSkin flag is on, a wrestler is set and the skins stack
        // manager exists, with one handler for each skin whose SSGroupID matches the wrestler's
        // group.
        if (!MisaFen.Singleton<UIManager>.Instance.DevSkin_Active || Wrestler == null || !NewSkinsStackManager.HasInstance)
        {
            return;
        }
        List<SkinData> skinCollection = DataManager<SkinDataManager, SkinData>.Instance.GetDatabase().FindAll(m => { return m.SSGroupID == Wrestler.Form.SSGroup.ID; });
        foreach(SkinData data in skinCollection)
        {
            MisaFen.Singleton<NewSkinsStackManager>.Instance.SubscribeToChanged(data.ID, UpdateSkinStackCount);
        }
    }

    private void UnsubscribeToSkinStackChanged()
    {
        // Uses the same filter as the subscription, so it removes exactly the handlers added for
        // this wrestler; the extra UIManager instance check covers calls made from OnDestroy.
        if (!MisaFen.Singleton<UIManager>.HasInstance || !MisaFen.Singleton<UIManager>.Instance.DevSkin_Active || Wrestler == null || !NewSkinsStackManager.HasInstance)
        {
            return;
        }
        List<SkinData> skinCollection = DataManager<SkinDataManager, SkinData>.Instance.GetDatabase().FindAll(m => { return m.SSGroupID == Wrestler.Form.SSGroup.ID; });
        foreach (SkinData data in skinCollection)
        {
            MisaFen.Singleton<NewSkinsStackManager>.Instance.UnsubscribeFromChanged(data.ID, UpdateSkinStackCount);
        }
    }
    
    /// <summary>
    /// The stack type is ignored, and the count is recomputed without first resetting it to zero.
    /// </summary>
    private void UpdateSkinStackCount(SkinStackType StackCountType)
    {
        UpdateStackCount(false);
    }
    /// <summary>
    /// On first use it finds the spawner, activates its container and zeroes the count; a
    /// repopulate zeroes it again. Coming-soon wrestlers keep 0. Roster tiles add one to the move
    /// upgrades when promote, gear or an ability upgrade is possible, then pass -1 for any positive
    /// total and 0 otherwise, so 0 move upgrades with promote gives -1. Greyed tiles get 0, new
    /// wrestler tiles -1, and other modes keep the reset value.
    /// </summary>
    private void UpdateStackCount(bool isRepopulating = false)
    {
        if (stackSpawner == null)
        {
            stackSpawner = mStackCount.GetComponentInChildren<StackBubbleSpawner>();
  
            mStackCount.SetActive(true);
            stackSpawner.SetCount(0);
        }
        else if (isRepopulating)
        {
            stackSpawner.SetCount(0);
        }
        if (Wrestler.IsComingSoon)
        {
            stackSpawner.SetCount(0);
            return;
        }

        if (TileMode == WrestlerTileMode.RosterInventory 
            && Wrestler != null)
        {
            int upgradeCount = Wrestler.GetAvailableMoveUpgrades();

            // CanUpgradeAbilityNow counts as available whenever it returns something other than
            // -1.
            if (mPromote || Wrestler.CanUpgradeGear() || Wrestler.GetEquippableGearCount() > 0 || Wrestler.CanUpgradeAbilityNow() != -1)
            {
                upgradeCount += 1;
            }

            stackSpawner.SetCount(upgradeCount <= 0 ? 0 : -1);
        }
        else if (TileMode == WrestlerTileMode.RosterInventoryGreyedout)
        {
            // Hide the stack count when item is in slots
            stackSpawner.SetCount(0);
        }
        else if (TileMode == WrestlerTileMode.RosterInventoryNewSS)
        {
            stackSpawner.SetCount(-1);
        }
    }
}
