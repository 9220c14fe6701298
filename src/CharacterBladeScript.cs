/*
 * Renders one wrestler card (a "blade") in the front-end UI and routes clicks on it to booking,
 * managing or fight card roster selection. Populate is the central entry. With no wrestler it
 * shows the empty-slot look and requirement icons through ShowRequiredInfo and
 * ShowRequiredInfoFightCard. With a wrestler it fills in stars, pips, health and boosts, and
 * starts texture loads whose callbacks, PortraitLoaded and BackgroundLoaded, fix the masked fill
 * and fade the background. Awake can subscribe to the player's wrestler-updated event so a
 * matching wrestler repopulates, and OnDestroy unsubscribes and cancels pending loads. The fight
 * card methods open the roster selector and write the chosen wrestler into the fight club
 * controller's slot arrays.
 */
using MisaFen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class CharacterBladeScript : MonoBehaviour
{
    public const string prefabNameHero = "frontEnd_characterBlade_hero";
    public const string prefabNameOpponent = "frontEnd_characterBlade_opponent";
    public const string prefabNameMini = "frontEnd_characterBlade_mini";
    public const string prefabNamePostMatch = "frontEnd_characterBlade_postMatch";
    public const string prefabNamePostMatchDefeat = "frontEnd_characterBlade_postMatchDefeat";

    /// <summary>
    /// Shown instead of SetGroup while the slot is empty. It is optional and null-checked
    /// everywhere.
    /// </summary>
    [SerializeField]
    private GameObject UnsetGroup;

    /// <summary>
    /// Holds the populated-card visuals. Populate dereferences it without a null check, so it must
    /// be assigned.
    /// </summary>
    [SerializeField]
    private GameObject SetGroup;

    [SerializeField]
    private Image frame;

    [SerializeField]
    private Image frameGrad;

    [SerializeField]
    private Image leftSlice;

    [SerializeField]
    private Image rightSlice;

    /// <summary>
    /// RecolorSlices uses heroColor or opoColor for both slices, depending on IsOpponent.
    /// </summary>
    public Color heroColor;

    public Color opoColor;

    /// <summary>
    /// Requirement icon slots. Wrestler and class requirements always use index 0. Era requirements
    /// fill slots in order, starting at requirementIconsSet.
    /// </summary>
    [SerializeField]
    private Image[] RequirmentIcons;

    [SerializeField]
    private Image BackgroundImage;

    [SerializeField]
    private Image BackgroundGradient;

    /// <summary>
    /// Background texture loaded on demand from a path under "UI/WrestlersPortraitBig/", only when
    /// Populate is given useODLbackground. BackgroundFadeInSequence watches its alpha.
    /// </summary>
    [SerializeField]
    private Image ODLBackgroundImage;

    /// <summary>
    /// Populate and ShowRequiredInfo use this without a null check, so it must be assigned.
    /// </summary>
    [SerializeField]
    public Image CharacterPortraitImage;

    [SerializeField]
    public GameObject CrossOffRoot; //if set, turn off when wrestler is set. If injured, turn on to cross off wrestler.


    [SerializeField]
    private Image ClassIcon;

    [SerializeField]
    private Image ClassIconBoost;

    [SerializeField]
    private GameObject RPSBuffIcon;

    [SerializeField]
    private GameObject RPSNerfIcon;

    [SerializeField]
    private LORNETIATextMeshProUGUI RPSBuffNumText;

    [SerializeField]
    private LORNETIATextMeshProUGUI RPSNerfNumText;

    [SerializeField]
    private GameObject BoostedIcon;

    [SerializeField]
    private GameObject GearLevelRoot;

    [SerializeField]
    private LORNETIATextMeshProUGUI val_GearLevel;

    [SerializeField]
    private GameObject RarityStarGroup;

    [SerializeField]
    private Image[] RarityStars;

    [SerializeField]
    public GameObject HealthRoot;

    [SerializeField]
    public HealthInfoGroup healthInfoGroup;

    [SerializeField]
    private GameObject MovePipsGroup;

    /// <summary>
    /// One pip per ability slot. Pips beyond the wrestler's ability count are hidden.
    /// </summary>
    [SerializeField]
    private Image[] MovePips;

    [SerializeField]
    private GameObject FeudsDeadGroup;

    [SerializeField]
    private UIToolTipController.Config movesToolTipConfig;

    [SerializeField]
    private UIToolTipController.Config boostedToolTipConfig;

    public GameObject movesToolTipPrefab;

    /// <summary>
    /// Toggled in Populate: HeroOnlyImages are active only for hero blades and OppOnlyImages only
    /// for opponents. Entries are dereferenced unchecked.
    /// </summary>
    public GameObject[] HeroOnlyImages;

    public GameObject[] OppOnlyImages;

    [SerializeField]
    public UITweenController damageTintTween;

    [SerializeField]
    public UITweenController injuredTintTween;

    [SerializeField]
    public UITweenController healingTintTween;

    [SerializeField]
    public UITweenController revealTween;

    /// <summary>
    /// Set by the owner before Populate. It decides which requirements an empty hero slot shows.
    /// </summary>
    [HideInInspector]
    public WrestlerSlotMode SlotMode;

    /// <summary>
    /// Zero-based slot index. OnClickReplace passes Slot + 1 to booking screens, and
    /// FightCardSetWrestler uses it as a flat index into the fight club slot arrays.
    /// </summary>
    [HideInInspector]
    public int Slot;

    [HideInInspector]
    public WrestlerItem Wrestler;

    [HideInInspector]
    public bool IsOpponent;

    /// <summary>
    /// When true, Update re-evaluates the tint every frame from the wrestler's health.
    /// </summary>
    public bool isAutoUpdateTintState;


    /// <summary>
    /// Normal is full health, Dim is damaged and Red is injured. A change between states plays the
    /// matching tint tween.
    /// </summary>
    private enum TintState
    {
        Normal,
        Dim,
        Red,
    }

    private PVEPrepScreenController pvePrepScreenController;
    private PVPOffensiveSSController pvpOffensiveSSController;

    /// <summary>
    /// Name of the texture currently requested for the portrait. Populate skips reloading when the
    /// wanted name matches. Mini mode compares PortraitTexture and full mode compares
    /// PortraitTextureBig, so switching modes triggers a reload.
    /// </summary>
    private string loadedPortraitTextureName;
    /// <summary>
    /// Cleared when a new portrait load starts and set by PortraitLoaded. UpdateTintState does
    /// nothing while it is false.
    /// </summary>
    private bool isPortraitLoaded;
    private Coroutine fadeInCo;
    /// <summary>
    /// Next free index in RequirmentIcons for era icons. ShowRequiredInfo sets it back to zero when
    /// called with reset.
    /// </summary>
    private int requirementIconsSet;

    public FightCardSlotRequirement fightCardReqData;
    public bool fightCardCanSelect;

    /// <summary>
    /// Only read in Populate: a joined fight card hides the empty-slot placeholder.
    /// </summary>
    public FightCard currentFightCard;
    /// <summary>
    /// When set, Populate shows FeudsDeadGroup for defeated wrestlers.
    /// </summary>
    public FactionFeudData currentFactionFeud;

    private TintState tintState;

    /// <summary>
    /// OnClickButton tries onClickBlade first, then onClickWrestler. DefaultClick runs only if
    /// neither is set and this flag is true.
    /// </summary>
    public bool isDefaultClickEnabled;
    public Action<GameObject, WrestlerItem> onClickWrestler;
    public Action onClickBlade;
    public Action onClickRPS;
    public Action<CharacterBladeScript, WrestlerItem> onFightCardWrestlerSelect;

    public AudioClip clickSound;

    /// <summary>
    /// Handles returned by the resource manager's on-demand loads. OnDestroy uses them to stop
    /// loads still in progress.
    /// </summary>
    private int characterPortraitImageLoadId;
    private int backgroundImageLoadId;

    /// <summary>
    /// Remembered so OnWrestlerUpdated can repopulate in the same mode.
    /// </summary>
    private bool IsMiniMode;

    /// <summary>
    /// Set when the form ID contains "Kaiju". It selects the kaiju background and the whitening
    /// fade.
    /// </summary>
    private bool isKaiju;

    /// <summary>
    /// Built in Populate from the active boosts and shown by OnClickBoostInfo.
    /// </summary>
    private string boostDescription;

    void Awake()
    {
        pvePrepScreenController = PZGame.FindInParents<PVEPrepScreenController>(gameObject);
        pvpOffensiveSSController = PZGame.FindInParents<PVPOffensiveSSController>(gameObject);
        // IsOpponent is read here before any Populate call, so it is the value already on the
        // component, not one passed to Populate later. Only hero blades listen for wrestler
        // updates.
        if (Singleton<PlayerInfoScript>.HasInstance && !IsOpponent)
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.onWrestlerUpdated += OnWrestlerUpdated;
        }
    }

    private void OnDestroy()
    {
        if (Singleton<PlayerInfoScript>.HasInstance)
        {
            // Removing a handler that was never added does nothing for a C# event, so opponent
            // blades can run this too.
            Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.onWrestlerUpdated -= OnWrestlerUpdated;
        }
        // Stops any background or portrait load still pending, so its callback does not touch this
        // destroyed blade.
        LORNETIAResourceManager.Instance.StopLoadResourceCoroutine(backgroundImageLoadId, true);
        LORNETIAResourceManager.Instance.StopLoadResourceCoroutine(characterPortraitImageLoadId, true);
        LORNETIAResourceManager.Instance.RemoveOdlLoadingIcon(CharacterPortraitImage);
    }

    // Use this for initialization
    void Start()
    {
    }


    private void OnEnable()
    {
        // Recomputes the masked fills each time the blade is enabled, because widths measured
        // while it was inactive may not match.
        StartCoroutine(FallbackSetMaskedFills());
    }

    // Update is called once per frame
    void Update()
    {
        if (isAutoUpdateTintState)
        {
            UpdateTintState();
        }
    }
    /// <summary>
    /// Fills the blade for a wrestler, or shows the empty-slot state when wrestler is null. The
    /// parameters are stored in fields so OnWrestlerUpdated and the fight card methods can reuse
    /// them. Portrait and background textures load asynchronously; their callbacks finish the
    /// layout and fade.
    /// </summary>
    public void Populate(WrestlerItem wrestler, bool isOpponent, int slotNum = 0, bool isMiniMode = false, FightCardSlotRequirement fcReq = null, bool useODLbackground = false)
    {
        gameObject.SetActive(true);
        Wrestler = wrestler;
        IsOpponent = isOpponent;
        Slot = slotNum;
        IsMiniMode = isMiniMode;
        fightCardReqData = fcReq;

        if (Wrestler == null)
        {// No wrestler
            SetGroup.SetActive(false);
            if (UnsetGroup != null)
            {
                UnsetGroup.SetActive(true);
            }
            // A joined fight card hides the placeholder even though the slot is empty.
            if (currentFightCard != null && currentFightCard.Joined && UnsetGroup != null)
            {
                UnsetGroup.SetActive(false);
            }

            // An empty PVE hero slot shows the active quest's requirement at index Slot. A missing
            // quest, or a requirement list with no entry at Slot (for example, Slot 3 with 2
            // requirements), passes null, which only clears the icons.
            if (isOpponent == false && SlotMode == WrestlerSlotMode.PVE)
            {
                if (PlayerInfoScript.Instance.StateData.CurrentActiveQuest == null)
                {
                    ShowRequiredInfo(null);
                }
                else
                {
                    if (PlayerInfoScript.Instance.StateData.CurrentActiveQuest.QuestRequirements != null &&
                        PlayerInfoScript.Instance.StateData.CurrentActiveQuest.QuestRequirements.Length > Slot)
                    {
                        ShowRequiredInfo(PlayerInfoScript.Instance.StateData.CurrentActiveQuest.QuestRequirements[Slot]);
                    }
                    else
                    {
                        ShowRequiredInfo(null);
                    }
                }
            }
            else if (isOpponent == false && SlotMode == WrestlerSlotMode.DefensiveSS ||
                     isOpponent == false && SlotMode == WrestlerSlotMode.OffensiveSS)
            {
                ShowRequiredInfo(null);
            }
            //Fight Card stuff
            if (fightCardReqData != null)
            {
                ShowRequiredInfoFightCard();
            }
            else if (UIManager.Instance.TopScreen() is FightClubController)
            {
                ShowRequiredInfo(null);
            }

            if (MovePipsGroup != null)
            {
                MovePipsGroup.SetActive(false);
            }
            if (HealthRoot != null)
            {
                HealthRoot.SetActive(false);
            }
            if (BoostedIcon != null)
            {
                BoostedIcon.SetActive(false);
            }
            if (CrossOffRoot != null)
            {
                CrossOffRoot.SetActive(false);
            }
            // The empty slot ends here, so none of the wrestler visuals below are touched.
            return;
        }
        
        else
        {//Has Wrestler
            // CrossOffRoot is only turned off for healthy wrestlers. For an injured wrestler it
            // keeps whatever state it already had.
            if (CrossOffRoot != null)
            {
                if (!wrestler.IsInjured())
                {
                    CrossOffRoot.SetActive(false);
                }
            }
            SetGroup.SetActive(true);
            if (UnsetGroup != null)
            {
                UnsetGroup.SetActive(false);
            }
            if (Wrestler.Form.ID.Contains("Kaiju"))
            {
                isKaiju = true;
            }
            // Mini mode uses the small portrait. It tries the shared sprite cache first, and only
            // loads the texture on demand if the cache has nothing.
            if (isMiniMode)
            {
                CharacterPortraitImage.color = Color.white;
                // Resetting tintState to Normal means UpdateTintState replays the right tween once
                // the new portrait is loaded. For example, a damaged wrestler moves from Normal to
                // Dim and plays damageTintTween.
                if (loadedPortraitTextureName != Wrestler.PortraitTexture)
                {
                    loadedPortraitTextureName = Wrestler.PortraitTexture;
                    isPortraitLoaded = false;
                    tintState = TintState.Normal;
                    Sprite portrait = SharedSpritesHolder.Instance.GetWrestlerPortrait(Wrestler);
                    if (portrait != null)
                    {
                        CharacterPortraitImage.sprite = portrait;
                        // The cached sprite needs no load, so the load callback is called directly
                        // with empty arguments to mark the portrait loaded and fix its fill.
                        PortraitLoaded(string.Empty, null, null);
                    }
                    else
                    {
                        characterPortraitImageLoadId = LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(Wrestler.PortraitTextureODL, CharacterPortraitImage,
                            loadTextureCallback: PortraitLoaded, disableProgressBar: true);
                    }
                }
            }
            else
            {
                if (BackgroundImage != null)
                {
                    // GetColorFromGem also recolors BackgroundGradient as a side effect.
                    GemType gemType = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetGemTypeForClass(wrestler.GetClassData().ID);
                    BackgroundImage.color = GetColorFromGem(gemType);
                }
                if (ODLBackgroundImage != null && useODLbackground)
                {
                    // Load background
                    string background = "UI/WrestlersPortraitBig/";
                    if (isKaiju)
                    {
                        background += "bg_kaiju";
                    }
                    else
                    {
                        // A gem type not listed here leaves the path as the bare folder with no
                        // file name.
                        switch (wrestler.GetMainGemType())
                        {
                            case GemType.Black:
                                background += "bg_black";
                                break;
                            case GemType.Blue:
                                background += "bg_blue";
                                break;
                            case GemType.Green:
                                background += "bg_green";
                                break;
                            case GemType.Purple:
                                background += "bg_purple";
                                break;
                            case GemType.Red:
                                background += "bg_red";
                                break;
                            case GemType.Yellow:
                                background += "bg_yellow";
                                break;
                            default:
                                break;
                        }
                    }
                    if (isKaiju)
                    {
                        // Only the kaiju background is tinted, using the wrestler's main gem
                        // color. Other backgrounds keep their current color.
                        ODLBackgroundImage.color = SharedSpritesHolder.Instance.GetGemColor(wrestler.GetMainGemType());
                    }
                    backgroundImageLoadId = LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(
                        background, ODLBackgroundImage, loadTextureCallback: BackgroundLoaded, disableProgressBar: true);
                }
                CharacterPortraitImage.color = Color.white;
                if (loadedPortraitTextureName != Wrestler.PortraitTextureBig)
                {
                    loadedPortraitTextureName = Wrestler.PortraitTextureBig;
                    isPortraitLoaded = false;
                    tintState = TintState.Normal;
                    characterPortraitImageLoadId = LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(Wrestler.PortraitTextureBig, CharacterPortraitImage,
                        loadTextureCallback: PortraitLoaded, disableProgressBar: true);
                }
            }
            if (RarityStarGroup != null)
            {
                RarityStarGroup.SetActive(true);
            }
            WrestlerTileScript.SetRarityStars(wrestler, RarityStars);
            if (HealthRoot != null)
            {
                HealthRoot.SetActive(true);
            }
            if (healthInfoGroup != null)
            {
                healthInfoGroup.PopulateInBlade(Wrestler, this);
            }
            if (ClassIcon != null)
            {
                ClassIcon.gameObject.SetActive(true);
                ClassIcon.sprite = SharedSpritesHolder.Instance.GetClassIcon(wrestler.GetMainGemType());
            }
            // Colors one pip per ability by its gem type and hides the rest. For example, 4 pips
            // and 3 abilities give pips 0 to 2 colored and pip 3 hidden.
            if (MovePipsGroup != null)
            {
                for (int i = 0; i < MovePips.Length; i++)
                {
                    if (i < wrestler.AbilitySet.Length)
                    {
                        Color gemCol = SharedSpritesHolder.Instance.GetGemColor(wrestler.AbilitySet[i].Form.CType);
                        MovePips[i].color = gemCol;
                        MovePips[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        MovePips[i].gameObject.SetActive(false);
                    }
                }
            }
            // Only GearLevelRoot is checked, yet val_GearLevel is written, so the label must be
            // assigned whenever the root is.
            if (GearLevelRoot != null)
            {
                val_GearLevel.text = wrestler.GearLevel.ToString();
            }
            foreach (GameObject obj in HeroOnlyImages)
            {
                obj.SetActive(!IsOpponent);
            }
            foreach (GameObject obj in OppOnlyImages)
            {
                obj.SetActive(IsOpponent);
            }
            if (BoostedIcon != null)
            {
                // Active boosts depend on both the wrestler's form and the current pre-match mode.
                // The description is cached only when an individual boost is active.
                var boosts = DataManager<BoostDataManager, BoostData>.Instance.GetActiveBoosts(Wrestler.Form, RosterInventoryController.GetPreMatchMode());
                if (DataManager<BoostDataManager, BoostData>.Instance.IsIndividualBoostActive(boosts))
                {
                    BoostedIcon.SetActive(true);
                    boostDescription = BoostDataManager.GetBoostsDescription(boosts);
                }
                else
                {
                    BoostedIcon.SetActive(false);
                }
            }
            if (currentFactionFeud != null && FeudsDeadGroup != null)
            {
                FeudsDeadGroup.SetActive(wrestler.isDefeatedFF());
            }
        }
    }
    /// <summary>
    /// Shows or hides the boosted class icon. Populate never changes it.
    /// </summary>
    public void ShowRPSBoost(bool isOn)
    {
        if (ClassIconBoost != null)
        {
            ClassIconBoost.gameObject.SetActive(isOn);
        }
    }
    /// <summary>
    /// Counts opponents this wrestler beats and opponents that beat it. An opponent counts at most
    /// once, with the buff checked first. The number text is blank for 0 or 1. For example, 3
    /// opponents where 2 are weak to this wrestler and 1 is strong against it give a buff icon
    /// showing "2" and a nerf icon with no number.
    /// </summary>
    public void ShowRPSBuffAndNerf(WrestlerItem[] opponents)
    {
        int buffCount = 0;
        int nerfCount = 0;
        foreach (WrestlerItem opp in opponents)
        {
            if (RPS.IsStrongAgainst(Wrestler, opp))
            {
                buffCount++;
            }
            else if (RPS.IsStrongAgainst(opp, Wrestler))
            {
                nerfCount++;
            }
        }

        if (RPSBuffIcon != null)
        {
            RPSBuffIcon.SetActive(buffCount > 0);
        }
        if (RPSNerfIcon != null)
        {
            RPSNerfIcon.SetActive(nerfCount > 0);
        }

        if(RPSBuffNumText != null)
        {
            RPSBuffNumText.text = buffCount <= 1 ? string.Empty : buffCount.ToString();
        }

        if (RPSNerfNumText != null)
        {
            RPSNerfNumText.text = nerfCount <= 1 ? string.Empty : nerfCount.ToString();
        }
    }
    /// <summary>
    /// Only Filled images are changed. The fill is (half the image width + half the blade width) /
    /// image width, capped at 1. For example, a 400-wide image in a 200-wide blade gives (200 +
    /// 100) / 400 = 0.75. A blade wider than the image gives more than 1, which is capped to a full
    /// fill.
    /// </summary>
    void SetMaskedImageFill(Image img)
    {
        if (img.type != Image.Type.Filled)
        {
            return;
        }
        RectTransform baseRect = transform as RectTransform;
        RectTransform thisRect = img.gameObject.transform as RectTransform;
        //https://answers.unity.com/questions/554534/knowing-the-width-of-a-rectransform-after-it-is-dr.html#answer-554804
        float imageFill = (0.5f * (thisRect.GetWidth()) + 0.5f * (baseRect.GetWidth())) / thisRect.GetWidth();
        img.fillAmount = imageFill <= 1 ? imageFill : 1;
    }

    /// <summary>
    /// Waits two frames before measuring, so the widths are read after the enable frame instead of
    /// during it.
    /// </summary>
    IEnumerator FallbackSetMaskedFills()
    {
        yield return null;
        yield return null;

        if (CharacterPortraitImage != null)
        {
            SetMaskedImageFill(CharacterPortraitImage);
        }

        if (ODLBackgroundImage != null)
        {
            SetMaskedImageFill(ODLBackgroundImage);
        }
    }

    /// <summary>
    /// The first requirement shown resets the icons and later ones add to them. With no SuperStarID
    /// and no era groups, nothing is called and the current icons stay as they are.
    /// </summary>
    public void ShowRequiredInfoFightCard()
    {
        bool doReset = true;
        if (fightCardReqData != null)
        {
            if (fightCardReqData.SuperStarID != null)
            {
                ShowRequiredInfo(fightCardReqData.SuperStarID, doReset);
                doReset = false;
            }
            if (fightCardReqData.EraGroupIDs != null)
            {
                for (int i = 0; i < fightCardReqData.EraGroupIDs.Count; i++)
                {
                    ShowRequiredInfo(fightCardReqData.EraGroupIDs[i], doReset);
                    doReset = false;
                }
            }
        }
    }

    /// <summary>
    /// A non-null SuperStarID counts as a requirement even when it is an empty string. A non-null
    /// but empty EraGroupIDs list does not count.
    /// </summary>
    public bool hasRequiredInfoFightCard()
    {
        bool hasReq = false;
        if (fightCardReqData != null)
        {
            if (fightCardReqData.SuperStarID != null)
            {
                hasReq = true;
            }
            if (fightCardReqData.EraGroupIDs != null && fightCardReqData.EraGroupIDs.Count > 0)
            {
                hasReq = true;
            }
        }
        return hasReq;
    }

    /// <summary>
    /// With reset, hides all requirement icons, the rarity stars and the heal control before
    /// showing anything. A null or empty ID stops after that step. The ID is looked up as an era or
    /// stable; if that lookup fails, nothing more is shown.
    /// </summary>
    public void ShowRequiredInfo(string stableOrWrestlerID, bool reset=true)
    {
        if (reset)
        {
            for (int i = 0; i < RequirmentIcons.Length; i++)
            {
                RequirmentIcons[i].gameObject.SetActive(false);
            }
            requirementIconsSet = 0;

            if (RarityStarGroup != null)
            {
                RarityStarGroup.SetActive(false);
            }

            if (healthInfoGroup != null)
            {
                healthInfoGroup.SetHealActive(false);
            }
        }

        if (string.IsNullOrEmpty(stableOrWrestlerID))
        {
            return;
        }

        EraAndStableData eaData = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(stableOrWrestlerID);
        WrestlerData wrestlerData = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(stableOrWrestlerID);
        SSGroupData selectLimitationData = DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData(stableOrWrestlerID);
        if (eaData != null)
        {
            Sprite icon = null;
            // Wrestler-type logos are checked before class logos, so a path containing both words
            // is treated as a wrestler.
            if (eaData.LogoTexture.Contains("Wrestlers"))
            {   
                // When select-group data exists for the ID, the big portrait is loaded into the
                // main image, grayed, instead of using an icon.
                if (selectLimitationData != null)
                {
                    CharacterPortraitImage.color = Color.gray;
                    LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(
                        selectLimitationData.PortraitTextureBig, CharacterPortraitImage);
                }
                else
                {
                    //Wrestlers
                    string wrestlerID = eaData.LogoTexture.Replace("UI/Wrestlers/", string.Empty);
                    icon = SharedSpritesHolder.Instance.GetWrestlerPortrait(wrestlerID);
                    RequirmentIcons[0].gameObject.SetActive(true);
                    RequirmentIcons[0].sprite = icon;
                }
            }
            else if (eaData.LogoTexture.Contains("Class"))
            {
                //Classes
                if (eaData.LogoTexture.Contains("ClassBlack"))
                {
                    icon = SharedSpritesHolder.Instance.ClassIcons[(int)GemType.Black];
                }
                else if (eaData.LogoTexture.Contains("ClassBlue"))
                {
                    icon = SharedSpritesHolder.Instance.ClassIcons[(int)GemType.Blue];
                }
                else if (eaData.LogoTexture.Contains("ClassGreen"))
                {
                    icon = SharedSpritesHolder.Instance.ClassIcons[(int)GemType.Green];
                }
                else if (eaData.LogoTexture.Contains("ClassPurple"))
                {
                    icon = SharedSpritesHolder.Instance.ClassIcons[(int)GemType.Purple];
                }
                else if (eaData.LogoTexture.Contains("ClassRed"))
                {
                    icon = SharedSpritesHolder.Instance.ClassIcons[(int)GemType.Red];
                }
                else if (eaData.LogoTexture.Contains("ClassYellow"))
                {
                    icon = SharedSpritesHolder.Instance.ClassIcons[(int)GemType.Yellow];
                }
                if (icon != null)
                {
                    RequirmentIcons[0].gameObject.SetActive(true);
                    RequirmentIcons[0].sprite = icon;
                }

            }
            else if (eaData.ID.Contains("Rarity"))
            {
                //Rarities
                string[] split = eaData.ID.Split('_');
                string rarity = split[split.Length - 1];
                int rarityInt = 0;
                int.TryParse(rarity, out rarityInt);
                if (rarityInt > 0)
                {
                    WrestlerTileScript.SetRarityStars(rarityInt, RarityStars);
                }
                if (RarityStarGroup != null)
                {
                    RarityStarGroup.SetActive(true);
                }

            }
            else
            {
                //Era
                if (RequirmentIcons.Length > requirementIconsSet)
                {
                    RequirmentIcons[requirementIconsSet].gameObject.SetActive(true);
                    icon = (Sprite)LORNETIAResourceManager.Instance.LoadResource(eaData.LogoTexture, typeof(Sprite));
                    RequirmentIcons[requirementIconsSet].sprite = icon;
                    // If the sprite is not found as a resource, the era icon is loaded on demand
                    // into the same slot.
                    if (icon == null)
                    {
                        DataManager<EraAndStableDataManager, EraAndStableData>.Instance.LoadEraIconFromODL(eaData, RequirmentIcons[requirementIconsSet]);
                    }
                    requirementIconsSet++;
                }
            }
        }
    }

    private void OnWrestlerUpdated(WrestlerItem aWrestler)
    {
        // this != null catches a destroyed blade. The subscription made in Awake is removed
        // in OnDestroy.
        if (this != null && !IsOpponent &&
            aWrestler != null && Wrestler != null &&
            aWrestler.UniqueId == Wrestler.UniqueId)
        {
            // Repopulates with the blade's stored settings. useODLbackground is left at its
            // default, so the on-demand background is not reloaded.
            Populate(aWrestler, IsOpponent, Slot, IsMiniMode, fightCardReqData);
        }
    }

    /// <summary>
    /// A null wrestler, which clears the slot, is always allowed, and any wrestler is allowed when
    /// the slot has no requirements.
    /// </summary>
    public bool CanSetWrestler(WrestlerItem wrestler)
    {
        return fightCardReqData == null || wrestler == null || fightCardReqData.DoesWrestlerMeetRequirements(wrestler);
    }

    /// <summary>
    /// Returns the flat background color for a gem. Black and unknown gems get the default dark
    /// gray. As a side effect it sets BackgroundGradient to opaque black, or to black at 0.675
    /// alpha for Yellow.
    /// </summary>
    Color GetColorFromGem(GemType gem)
    {
        if (BackgroundGradient != null)
        {
            BackgroundGradient.color = Color.black;
        }
        Color gemColor = new Color(0.2f, 0.2f, 0.2f);

        switch (gem)
        {
            case GemType.Black:
                //no changes required
                break;
            case GemType.Red:
                gemColor = new Color(0.61f, 0.2f, 0.2f);
                break;
            case GemType.Blue:
                gemColor = new Color(0.12f, 0.24f, 0.54f);
                break;
            case GemType.Green:
                gemColor = new Color(0.26f, 0.54f, 0.19f);
                break;
            case GemType.Yellow:
                gemColor = new Color(0.85f, 0.7f, 0.22f);
                if (BackgroundGradient != null)
                {
                    BackgroundGradient.color = new Color(0, 0, 0, 0.675f);
                }
                break;
            case GemType.Purple:
                gemColor = new Color(0.36f, 0.27f, 0.57f);
                break;
            default:
                break;
        }
        return gemColor;
    }

    public void RecolorFrame(Color newFrameColor)
    {
        if (frame != null)
        {
            frame.color = newFrameColor;
        }
        if (frameGrad != null)
        {
            // The gradient is always set to half-transparent black, whatever frame color is
            // passed.
            frameGrad.color = new Color(0, 0, 0, 0.5f);
        }
    }
    /// <summary>
    /// Uses IsOpponent for the slice color, so it should run after Populate has set that flag.
    /// </summary>
    public void RecolorSlices(bool showLeft = true, bool showRight = true)
    {
        if (leftSlice != null)
        {
            leftSlice.gameObject.SetActive(showLeft);
            leftSlice.color = IsOpponent ? opoColor : heroColor;
        }
        if (rightSlice != null)
        {
            rightSlice.gameObject.SetActive(showRight);
            rightSlice.color = IsOpponent ? opoColor : heroColor;
        }
    }
    public void OnClickButton()
    {
        if (onClickBlade != null)
        {
            onClickBlade();
        }
        else if (onClickWrestler != null)
        {
            onClickWrestler(gameObject, Wrestler);
        }
        else if (isDefaultClickEnabled)
        {
            DefaultClick();
        }

        // UIManager.Instance.GetScreen<PVEPrepScreenController>() could return null in FightClubController

        if (UIManager.Instance.GetScreen<PVEPrepScreenController>() != null)
        {
            UIManager.Instance.GetScreen<PVEPrepScreenController>().CloseOpenHealthPopup();
        }
        else if (UIManager.Instance.GetScreen<PVPOffensiveSSController>() != null)
        {
            UIManager.Instance.GetScreen<PVPOffensiveSSController>().CloseOpenHealthPopup();
        }
    }

    /// <summary>
    /// Opponent blades ignore the default click. A filled slot shows a Replace/Modify popup at the
    /// blade's position; an empty slot goes straight to replacing.
    /// </summary>
    public void DefaultClick()
    {
        if (IsOpponent)
        {
            return;
        }
        if (Wrestler != null)
        {

            var buttonContext = new List<SimplePopupController.NewButtonContext>();

            SimplePopupController.NewButtonContext replaceButton = new SimplePopupController.NewButtonContext();
            replaceButton.Title = LORNETIALocalization.Get("!!BUTTON_REPLACE");
            replaceButton.OnClickCallback = OnClickReplace;
            replaceButton.BtnColor = SimplePopupController.NewButtonContext.ButtonColor.Orange;
            buttonContext.Add(replaceButton);

            SimplePopupController.NewButtonContext manageButton = new SimplePopupController.NewButtonContext();
            manageButton.Title = LORNETIALocalization.Get("!!BUTTON_MODIFY");
            manageButton.OnClickCallback = OnClickManage;
            manageButton.BtnColor = SimplePopupController.NewButtonContext.ButtonColor.Green;
            buttonContext.Add(manageButton);
            Singleton<SimplePopupController>.Instance.ShowNewContext(transform.position, buttonContext.ToArray());
        }
        else
        {
            OnClickReplace();
        }
    }

    public void OnClickManage()
    {
        var prepScreen = Singleton<UIManager>.Instance.GetScreen<PVEPrepScreenController>();

        // The InTransition flag turns away a second click while the first push is still pending.
        // The roster screen is only pushed when no transition is already under way.
        if (prepScreen != null)
        {
            if (prepScreen.InTransition)
            {
                return;
            }
            prepScreen.InTransition = true;
        }

        var screenInfo = new UIScreen.ScreenInfo();
        screenInfo.Add("wrestler", Wrestler);
        screenInfo.Add("panelFrom", PanelFromEnum.PVE);
        Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_roster_ss"), info: screenInfo);
        Singleton<GlobalBGScreenFadeController>.Instance.DarkenPanel(callback: null);
    }

    /// <summary>
    /// Walks the front-end screen stack in array order, and the first recognised screen name
    /// decides the action. Booking screens get the one-based slot number Slot + 1. If no name
    /// matches, nothing happens.
    /// </summary>
    public void OnClickReplace()
    {
        foreach (var screen in UIManager.Instance.frontEndScreenStack.ToArray())
        {
            if (screen != null)
            {
                switch (screen.screenShortName)
                {
                    case "frontEnd_event":
                        UIManager.Instance.GetScreen<PVEPrepScreenController>().OnBookButtonPressed(Slot + 1);
                        return;
                    case "frontEnd_fight_card_hub":
                    case "frontEnd_factionfeud_fightcard":
                        FightCardSelectWrestler(UIManager.Instance.GetScreen<FightClubController>().GetSelectedWrestlerIdList());
                        return;
                    case "frontEnd_pvp_offensive":
                        UIManager.Instance.GetScreen<PVPOffensiveSSController>().OnBookButtonPressed(Slot + 1);
                        return;
                    default:
                        break;
                }
            }
        }
        return;
    }

    public void OnClickRPS()
    {
        if (onClickRPS != null)
        {
            onClickRPS();
        }
        // The click sound plays even when no RPS handler is set.
        LORNETIASoundPlayer.Instance.PlayOneShot(clickSound);
    }

    /// <summary>
    /// The parameters match the texture-load callback signature and are not used.
    /// </summary>
    public void PortraitLoaded(string str, Texture tex, object obj)
    {
        isPortraitLoaded = true;
        SetMaskedImageFill(CharacterPortraitImage);
    }

    public void BackgroundLoaded(string str, Texture tex, object obj)
    {
        SetMaskedImageFill(ODLBackgroundImage);
        // A coroutine cannot start on an inactive GameObject, so an inactive blade skips the fade
        // and hides the flat background at once.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(BackgroundFadeInSequence());
        }
        else
        {
            BackgroundFadeInComplete();
        }
    }

    /// <summary>
    /// BackgroundImage and BackgroundGradient are read before any null check, so both must be
    /// assigned. It waits a frame, then polls each frame until the on-demand background's alpha
    /// reaches 1. For kaiju it uses that alpha as the blend fraction while it polls. It then hides
    /// the flat background.
    /// </summary>
    public IEnumerator BackgroundFadeInSequence()
    {
        Color startingBackgroundColor = BackgroundImage.color;
        Color col = BackgroundGradient.color;
        float startingGradientAlpha = col.a;
        if (ODLBackgroundImage != null)
        {
            yield return null;
            while (ODLBackgroundImage.color.a < 1)
            {
                if (isKaiju)
                {
                    WhitenGradientBackgorund(startingBackgroundColor, startingGradientAlpha, ODLBackgroundImage.color.a);
                }
                yield return null;
            }
        }
        BackgroundFadeInComplete();
    }

    public void BackgroundFadeInComplete()
    {
        if (BackgroundImage != null)
        {
            BackgroundImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// whiteness is the blend fraction: 0 keeps the starting colors, 1 gives a white background and
    /// a clear gradient, and 0.5 gives a color halfway to white.
    /// </summary>
    public void WhitenGradientBackgorund(Color startColor, float startGradientAlpha, float whiteness)
    {
        BackgroundImage.color = Color.Lerp(startColor, Color.white, whiteness);
        BackgroundGradient.color = Color.Lerp(new Color(0, 0, 0, startGradientAlpha), Color.clear, whiteness);
    }

    /// <summary>
    /// Does nothing while there is no wrestler, the portrait is still loading, or its alpha is
    /// below 1. Injury beats damage. A tween plays only when the state changes: going from Dim to
    /// Normal plays healingTintTween. A missing tween still records the new state.
    /// </summary>
    public void UpdateTintState()
    {
        if (Wrestler == null)
        {
            return;
        }

        if (!isPortraitLoaded)
        {
            return;
        }
        Color c = CharacterPortraitImage.color;
        if (c.a < 1)
        {
            return;
        }

        TintState newTintState = TintState.Normal;
        if (Wrestler.IsInjured())
        {
            newTintState = TintState.Red;
        }
        else
        {
            if (Wrestler.CurrentHP < Wrestler.HP)
            {
                newTintState = TintState.Dim;
            }
            else
            {
                newTintState = TintState.Normal;
            }
        }
        if (tintState != newTintState)
        {
            tintState = newTintState;
            if (tintState == TintState.Normal && healingTintTween != null)
            {
                healingTintTween.Play();
            }
            else if (tintState == TintState.Dim && damageTintTween != null)
            {
                damageTintTween.Play();
            }
            else if (tintState == TintState.Red && injuredTintTween != null)
            {
                injuredTintTween.Play();
            }
        }

    }

    public void ShowRPSPopup()
    {
        Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("all_rps_popup"));
    }

    public void OnClickMovesInfo()
    {
        OnClickMovesInfo(gameObject, Wrestler);
    }

    /// <summary>
    /// The tooltip is anchored on target and receives the wrestler plus the onConsumables flag. A
    /// null wrestler shows nothing.
    /// </summary>
    public void OnClickMovesInfo(GameObject target, WrestlerItem wrestler)
    {
        if (wrestler == null)
        {
            return;
        }

        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add("wrestler", wrestler);
        info.Add("onConsumables", true);
        Singleton<UIToolTipController>.Instance.Show(target, movesToolTipConfig, movesToolTipPrefab, info);
    }

    public void OnClickBoostInfo()
    {
        // Shows the description cached by the last Populate that found an active boost.
        Singleton<UIToolTipController>.Instance.Show(BoostedIcon, boostedToolTipConfig, boostDescription);
    }
    #region Fight Card Rework Methods

    /// <summary>
    /// When the slot has requirements and no wrestler in the fight club's entry list meets them, it
    /// shows a modal listing the required names instead of opening the roster. Otherwise it opens
    /// the roster in wrestler-select mode, passing the assigned wrestlers, the requirements and a
    /// callback.
    /// </summary>
    public void FightCardSelectWrestler(List<string> selectedWrestlers)
    {
        if (hasRequiredInfoFightCard())
        {
            //Get Avaliable Wrestler Count
            int validWrestlerCount = 0;
            var availableWrestlers = UIManager.Instance.GetScreen<FightClubController>().GetWrestlerListForEntry();
            for (int i = 0; i < availableWrestlers.Count; i++)
            {
                if (CanSetWrestler(availableWrestlers[i]))
                {
                    validWrestlerCount++;
                }
            }

            //If no valid wrestlers
            if (validWrestlerCount == 0)
            {
                List<string> requirementsTextList = new List<string>();
                if (!string.IsNullOrEmpty(fightCardReqData.SuperStarID))
                {
                    //Wrestler
                    WrestlerData data = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(fightCardReqData.SuperStarID);
                    if (data != null)
                    {
                        requirementsTextList.Add(LORNETIALocalization.Get(data.Name));
                    }
                    else
                    {
                        //Stable
                        EraAndStableData eraData = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(fightCardReqData.SuperStarID);
                        if (eraData != null)
                        {
                            requirementsTextList.Add(LORNETIALocalization.Get(eraData.Name));
                        }
                    }
                }
                else
                {
                    //Stables (multi)
                    for (int i = 0; i < fightCardReqData.EraGroupIDs.Count; i++)
                    {
                        EraAndStableData eraData = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(fightCardReqData.EraGroupIDs[i]);
                        if (eraData != null)
                        {
                            requirementsTextList.Add(LORNETIALocalization.Get(eraData.Name));
                        }
                    }
                }

                //Buid Requirements List
                StringBuilder requirementsTextBuilder = new StringBuilder();
                // Joins the names with commas. For example, ["A", "B"] gives "A, B".
                for (int j = 0; j < requirementsTextList.Count; j++)
                {
                    if (j > 0)
                    {
                        requirementsTextBuilder.Append(", ");
                    }
                    requirementsTextBuilder.Append(requirementsTextList[j]);
                }
                
                //Show Popup
                if (UIManager.Instance.GetScreen<FightClubController>().currentFightCard != null)
                {
                    var modalInfo = new UIScreen.ScreenInfo();
                    modalInfo.Add("modalMode", FightClubModalsScript.modalModes.lootConfirm);
                    modalInfo.Add("reqString", requirementsTextBuilder.ToString());
                    UIManager.Instance.QueuePush("frontEnd_fight_card_modals", info: modalInfo);
                    return;
                }
                if (UIManager.Instance.GetScreen<FightClubController>().currentFactionFeud != null)
                {
                    var modalInfo = new UIScreen.ScreenInfo();
                    modalInfo.Add("modalMode", FactionFeudModalsScript.modalModes.lootConfirm);
                    modalInfo.Add("reqString", requirementsTextBuilder.ToString());
                    UIManager.Instance.QueuePush("frontEnd_factionfeud_modals", info: modalInfo);
                    return;
                }
            }
        }
        
        var screenInfo = new UIScreen.ScreenInfo();
        screenInfo.Add("Mode", RosterInventoryController.MenuMode.WrestlerSelect.ToString());

        var fightClubController = UIManager.Instance.TryGetScreen<FightClubController>();
        var assignedWrestlers = new List<WrestlerItem>();

        IEnumerable<WrestlerItem> wrestlers = null;
        // Assigned wrestlers come from the fight card or, failing that, from the feud teams
        // flattened in team order. Null slots are dropped.
        if (fightClubController.currentFightCard != null)
        {
            wrestlers = fightClubController.currentFightCard.Wrestlers;
        }
        else if (fightClubController.ffWrestlerTeams != null)
        {
            var concat = new List<WrestlerItem>();

            // Very similarly to FightCard.Wrestlers, combine all list of wrestlers.
            // It follows the convention of FightCard.Wrestlers, which combines everything into an array.

            foreach (WrestlerItem[] array in fightClubController.ffWrestlerTeams)
            {
                foreach (WrestlerItem wrestler in array)
                    concat.Add(wrestler);
            }

            wrestlers = concat;
        }
        if (wrestlers != null)
        {
            foreach (var wrestler in wrestlers)
            {
                if (wrestler != null)
                {
                    assignedWrestlers.Add(wrestler);
                }
            }
        }


        if (assignedWrestlers != null && assignedWrestlers.Count > 0)
        {
            screenInfo.Add("AssignedSS", assignedWrestlers);
        }
        if (fightCardReqData != null)
        {
            // A single required wrestler takes precedence over the multi-group list.
            if (!string.IsNullOrEmpty(fightCardReqData.SuperStarID))
            {
                screenInfo.Add("RequiredSS", fightCardReqData.SuperStarID);
            }
            else if (fightCardReqData.EraGroupIDs != null)
            {
                screenInfo.Add("RequiredSSMulti", fightCardReqData.EraGroupIDs.ToArray());
            }
        }
        if (Wrestler != null)
        {
            screenInfo.Add("Current", Wrestler.Form.ID);
        }
        screenInfo.Add("wrestlerSelector", new RosterInventoryController.OnWrestlerSelect(OnRosterWrestlerSelect));
        screenInfo.Add("currentList", selectedWrestlers);
        screenInfo.Add("fightCard", fightClubController.currentFightCard);
        screenInfo.Add("factionFeud", fightClubController.currentFactionFeud);

        UIManager.Instance.QueuePush("frontEnd_roster_default", info: screenInfo);
    }

    /// <summary>
    /// An external handler, when set, replaces the default assignment into the fight club arrays.
    /// </summary>
    private void OnRosterWrestlerSelect(WrestlerItem wrestler)
    {
        if (onFightCardWrestlerSelect != null)
        {
            onFightCardWrestlerSelect(this, wrestler);
        }
        else
        {
            FightCardSetWrestler(wrestler, false);
        }
    }

    /// <summary>
    /// Returns false when there is no fight club screen, or when the wrestler is unchanged and
    /// forceSet is false. An ineligible wrestler becomes null, clearing the slot. A wrestler not
    /// yet at full health opens the health modal and returns true without being assigned. The
    /// blade's own Wrestler field is not changed here.
    /// </summary>
    public bool FightCardSetWrestler(WrestlerItem wrestler, bool forceSet, bool forceRefresh = false)
    {
        var fightClubController = UIManager.Instance.TryGetScreen<FightClubController>();

        // fightClubController could return null when this function is being, say
        // called by FightCardFreeBuildTutorialProcess being in the middle of deleting
        // and setting up.

        if (fightClubController != null)
        {

            if (!CanSetWrestler(wrestler))
            {
                wrestler = null;
            }

            if (Wrestler != wrestler || forceSet)
            {
                // Manual assignment turns off the controller's autofill before the arrays change.
                fightClubController.SetAutofill(false);
                //Save and close
                int val = wrestler != null ? wrestler.GetTimeUntilFullHealth() : 0;
                if (val > 0)
                {
                    fightClubController.StartCoroutine(
                        fightClubController.OpenHealthModal(wrestler, this));
                    return true;
                }
                // Moves the wrestler into this slot: any other slot holding the same wrestler is
                // cleared, so a wrestler occupies one slot at most.
                if (fightClubController.currentFightCard != null)
                {
                    var wrestlers = fightClubController.currentFightCard.Wrestlers;
                    for (int i = 0; i < wrestlers.Length; i++)
                    {
                        if (wrestlers[i] == wrestler && i != Slot)
                        {
                            wrestlers[i] = null;
                        }
                        else if (i == Slot)
                        {
                            wrestlers[i] = wrestler;
                        }
                    }
                }
                else if (fightClubController.ffWrestlerTeams != null)
                {
                    // Feud slots use a flat index across all teams. For example, with two teams of
                    // 3, Slot 4 is team 1, position 1.
                    int idx = 0;
                    for (int i = 0; i < fightClubController.ffWrestlerTeams.Length; i++)
                    {
                        for (int j = 0; j < fightClubController.ffWrestlerTeams[i].Length; j++)
                        {
                            if (fightClubController.ffWrestlerTeams[i][j] == wrestler && idx != Slot)
                            {
                                fightClubController.ffWrestlerTeams[i][j] = null;
                            }
                            else if (idx == Slot)
                            {
                                fightClubController.ffWrestlerTeams[i][j] = wrestler;
                            }
                            idx++;
                        }
                    }
                }
                if (forceRefresh)
                {
                    fightClubController.PopulateBlades();
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each tween's delay is initalDelay + (totalTime / numSiblings) × (siblingIndex + 1). For
    /// example, with 4 siblings and the default 0.25 s, sibling 2 waits 0.0625 × 3 = 0.1875 s; with
    /// the defaults, a single blade waits 0.25 s.
    /// </summary>
    public void StaggerReveal(float initalDelay = 0, float totalTime = 0.25f, int siblingIndex = 0, int numSiblings = 1)
    {
        float timePerItem = totalTime / (numSiblings * 1f);
        float delay = timePerItem * (siblingIndex + 1f);
        if (revealTween != null)
        {
            foreach (var tween in revealTween.Tweens)
            {
                tween.delay = initalDelay + delay;
            }
            revealTween.Play();
        }
    }
    #endregion
}
