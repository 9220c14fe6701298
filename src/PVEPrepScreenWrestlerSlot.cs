/*
 * Drives one wrestler slot on a match-preparation screen, in PVE prep, defensive or offensive
 * mode. Populate fills the slot from a WrestlerItem; when given null it shows a mystery portrait
 * and, for the player's side, either a quest requirement or the book button through
 * ShowRequiredInfo. For the player's own slots, a save-data event calls Populate again whenever
 * the wrestler with the same UniqueId changes. Rock-paper-scissors advantage is checked against
 * the opposing side, found through whichever parent controller exists (PVE prep or PVP offensive),
 * and UpdateRPSFX places a delayed indicator next to the first focus gem. Click handlers open the
 * roster screen, a superstar info popup under PopupParent, or the manage widget or book action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public enum WrestlerSlotMode
{
    /// <summary>
    /// The mode decides what an empty player slot shows: PVE prep looks up the quest requirement
    /// for the slot, while both superstar modes only show the book button.
    /// </summary>
    PVEPrepScreen = 0,
    DefensiveSS = 1,
    OffensiveSS = 2,
    /// <summary>
    /// An alias that shares value 0 with PVEPrepScreen, so code comparing against either name takes
    /// the same path.
    /// </summary>
    PVE = PVEPrepScreen,
};

public class PVEPrepScreenWrestlerSlot : MonoBehaviour
{
    public WrestlerSlotMode SlotMode;
    /// <summary>
    /// Slot is 1-based: every lookup in this class subtracts one before using it as an index, so
    /// slot 1 reads QuestRequirements[0].
    /// </summary>
    public int Slot;
    public WrestlerItem Wrestler;
    public bool IsOpponent;
    public GameObject WrestlerInfoGroup;
    public LORNETIATextMeshProUGUI WrestlerLevel;
    public Image LogoSprite;
    public Image PortraitBig;
    public Color RequiredPortraitBigColor;
    public LORNETIATextMeshProUGUI ClickToSelect;
    public LORNETIATextMeshProUGUI WrestlerName;
    public LORNETIATextMeshProUGUI WrestlerTitle;
    public Image ColoredNameBG;
    public GameObject WrestlerRequiredGroup;
    public LORNETIATextMeshProUGUI RequiredInfo;
    public Image RequiredLogo;
    public GameObject TalentParent;
    public GameObject BookButton;
    public LORNETIATextMeshProUGUI BookButtonText;
    public UITweenController ShowManageWidgetTween;
    /// <summary>
    /// Enabled when Populate fills the slot, and set from the health group's animation state in
    /// Refresh.
    /// </summary>
    [SerializeField]
    private Button mSlotButton;
    /// <summary>
    /// Every gem gets the wrestler's main gem class icon, and gem 0 is where the RPS advantage
    /// indicator is placed.
    /// </summary>
    [SerializeField]
    private Image[] mFocusGems;
    [SerializeField]
    private Image[] mFocusGems_Partner;
    [SerializeField]
    private GameObject mRarityStarRoot;
    [SerializeField]
    private GameObject[] RarityStars;
    public GameObject FadeBlackGroup;
    public GameObject Moves_Button;
    private bool hasRPSBonus;
    [SerializeField]
    private string PopupPrefabName;
    public Transform PopupParent;
    [SerializeField]
    private GameObject BoostVFX;
    [SerializeField]
    private GameObject BuffVFX;
    [SerializeField]
    private LORNETIATextMeshProUGUI BuffCountText;

    [SerializeField]
    private HealthInfoGroup healthInfoGroup;

    /// <summary>
    /// Only one of these two parent controllers is expected to be found; the RPS and click code
    /// branches on which one is not null.
    /// </summary>
    private PVEPrepScreenController pvePrepScreenController;
    private PVPOffensiveSSController pvpOffensiveSSController;
    /// <summary>
    /// The live advantage effect instance; it is destroyed and set to null before a new one is
    /// made, so at most one exists per slot.
    /// </summary>
    private GameObject RPSAdvantageIndicator;
    /// <summary>
    /// Holds the path of the portrait already loaded into PortraitBig, so Populate skips reloading
    /// when the same wrestler is shown again.
    /// </summary>
    private string loadedPortraitTextureName;
    /// <summary>
    /// Set only when the PVP branch starts the indicator coroutine, which is why StopRPSCoroutine
    /// stops only that run.
    /// </summary>
    private Coroutine mRPSSequence;

    void Awake()
    {
        pvePrepScreenController = PZGame.FindInParents<PVEPrepScreenController>(gameObject);
        pvpOffensiveSSController = PZGame.FindInParents<PVPOffensiveSSController>(gameObject);

        // we dont want opponent wks to show state changes
        if (PlayerInfoScript.HasInstance && !IsOpponent)
        {
            PlayerInfoScript.Instance.SaveData.ResourcesData.onWrestlerUpdated += OnWrestlerUpdated;
        }
    }

    void OnDestroy()
    {
        // we dont want opponent wks to show state changes
        if (PlayerInfoScript.HasInstance && !IsOpponent)
        {
            PlayerInfoScript.Instance.SaveData.ResourcesData.onWrestlerUpdated -= OnWrestlerUpdated;
        }
    }

    /// <summary>
    /// The null case returns early after the mystery portrait is queued; every step after that
    /// block assumes a wrestler with a Form, an SSGroup and at least one InnateCards entry.
    /// </summary>
    public void Populate(WrestlerItem wrestler, bool isOpponent)
    {
        Wrestler = wrestler;
        IsOpponent = isOpponent;
        
        // Finds Moves_Button by child name if the inspector left it empty, so the later show and
        // hide calls have a target.
        GetMovesButton();
        if (Wrestler != null)
        {
            if (TalentParent != null)
            {
                TalentParent.SetActive(true);
            }
        }
        else
        {
            if (TalentParent != null)
            {
                TalentParent.SetActive(false);
            }

            // Example: in PVE prep with Slot 2 and a quest whose QuestRequirements has length 2,
            // the check 2 > 1 passes and requirement [1] is shown; with length 1 the slot falls
            // back to the book button.
            if (!isOpponent && SlotMode == WrestlerSlotMode.PVEPrepScreen)
            {
                if (PlayerInfoScript.Instance.StateData.CurrentActiveQuest == null)
                {
                    ShowRequiredInfo(null);
                }
                else if (PlayerInfoScript.Instance.StateData.CurrentActiveQuest.QuestRequirements != null &&
                    PlayerInfoScript.Instance.StateData.CurrentActiveQuest.QuestRequirements.Length > Slot-1)
                {
                    ShowRequiredInfo(PlayerInfoScript.Instance.StateData.CurrentActiveQuest.QuestRequirements[Slot-1]);
                }
                else
                {
                    ShowRequiredInfo(null);
                }
            }
            else if ((!isOpponent && SlotMode == WrestlerSlotMode.DefensiveSS) || (!isOpponent && SlotMode == WrestlerSlotMode.OffensiveSS))
            {
                ShowRequiredInfo(null);
            }


            if (mRarityStarRoot != null)
                mRarityStarRoot.SetActive(false);

            for (int i = 0; i < mFocusGems.Length; i++)
            {
                mFocusGems[i].gameObject.SetActive(false);
            }

            if (ClickToSelect != null)
            {
                ClickToSelect.gameObject.SetActive(true);
            }

            PortraitBig.color = Color.white;
            // Setting the cache to the mystery path means the next wrestler's portrait is never
            // equal to it, so filling the slot later always loads the real portrait.
            loadedPortraitTextureName = ODLMiscDataManager.Instance.GetODLPath("Mystery");
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(loadedPortraitTextureName,
                PortraitBig, null, null, false, true, null, 0.5f);
            return;
        }

        if (mRarityStarRoot != null)
            mRarityStarRoot.SetActive(true);

        if (mSlotButton)
        {
            mSlotButton.interactable = true;
        }

        // Turns on the info group that ShowRequiredInfo hides, and hides the requirement group, so
        // a filled slot never shows both.
        WrestlerInfoGroup.SetActive(true);

        if (WrestlerRequiredGroup != null)
        {
            WrestlerRequiredGroup.SetActive(false);
        }
        
        if (Moves_Button != null)
        {
            Moves_Button.SetActive(true);
        }

        if(BookButton != null)
        {
            BookButton.SetActive(true);
        }

        if (BookButtonText != null)
        {
            BookButtonText.gameObject.SetActive(false);
        }
    
        if (ClickToSelect != null)
        {
            ClickToSelect.gameObject.SetActive(false);
        }

        PortraitBig.color = Color.white;
        // Compares with the last loaded path, so Populate calls from OnWrestlerUpdated for the
        // same wrestler skip the load.
        if (loadedPortraitTextureName != Wrestler.PortraitTextureBig)
        {
            loadedPortraitTextureName = Wrestler.PortraitTextureBig;
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(Wrestler.PortraitTextureBig, PortraitBig, null, null, false, true, null, 0.5f);
        }
    
        WrestlerTileScript.SetRarityStars(wrestler, RarityStars);

        if (WrestlerLevel != null)
        {
            WrestlerLevel.text = wrestler.Level.ToString();
        }

        if (WrestlerName != null)
        {
            WrestlerName.text = wrestler.Form.Name;
        }

        if (WrestlerTitle != null)
        {
            WrestlerTitle.text = wrestler.Form.Title;
            // The first innate card's gem color tints both the title and the name background,
            // tying the slot's colors to that card's gem.
            if (wrestler.InnateCards[0] != null)
            {
                WrestlerTitle.color = wrestler.InnateCards[0].Form.GetGemColorForText();
            }
        }
        
        if (ColoredNameBG != null)
        {
            ColoredNameBG.color = wrestler.InnateCards[0].Form.GetGemColorForText();
        }

        if (healthInfoGroup)
        {
            healthInfoGroup.PopulateInSlot(Wrestler, this);
        }

        string wrestlerStyle = wrestler.Form.SSGroup.SuperstarStyle;
        if (mFocusGems != null)
        {
            foreach (Image gem in mFocusGems)
            {
                if (gem != null)
                {
                    gem.gameObject.SetActive(true);
                    // All focus gems show the same icon, taken from the wrestler's main gem type.
                    gem.sprite = Singleton<SharedSpritesHolder>.Instance.GetClassIcon(wrestler.GetMainGemType(), false);
                }
            }
        }
    }

    /// <summary>
    /// Expects the target Image as the callback parameter; it builds a sprite over the whole
    /// texture with a centered pivot at one pixel per unit and shows the image only when both
    /// values are present.
    /// </summary>
    void LoadStreamedTextureCallback(string textureName, Texture loadedTexture, System.Object param)
    {
        Image img = (Image)param;
        Texture2D tex = loadedTexture as Texture2D;
        if (tex != null && img != null)
        {
            Sprite sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height),
                                          new Vector2(tex.width * 0.5f, tex.height * 0.5f), 1.0f);
            img.sprite = sprite;
            img.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Searches only direct children, not deeper descendants, and keeps the first child named
    /// Button_Moves.
    /// </summary>
    public void GetMovesButton()
    {
        if (Moves_Button == null)
        {
            foreach (Transform child in gameObject.transform)
            {
                if (child.gameObject.name == "Button_Moves")
                {
                    Moves_Button = child.gameObject;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A null or empty ID means no requirement: the slot shows only the book button and label. Any
    /// other ID is looked up as era or stable, then wrestler, then trainer count, and the first
    /// match sets the requirement text and logo.
    /// </summary>
    public void ShowRequiredInfo(string stableOrWrestlerID)
    {
        GetMovesButton();
        if (string.IsNullOrEmpty(stableOrWrestlerID))
        {
            if (WrestlerRequiredGroup != null)
            {
                WrestlerRequiredGroup.SetActive(false);
            }
            WrestlerInfoGroup.SetActive(false);
            if(BookButton != null)
            {
                BookButton.SetActive(true);
            }
            if (BookButtonText != null)
            {
                BookButtonText.gameObject.SetActive(true);
            }
            // A filled slot keeps its moves button; only an empty slot hides it here.
            if (Wrestler == null)
            {
                if (Moves_Button != null)
                {
                    Moves_Button.SetActive(false);
                }
            }
        }
        else
        {
            BookButton.SetActive(true);
            if (BookButtonText != null)
            {
                BookButtonText.gameObject.SetActive(true);
            }
            WrestlerRequiredGroup.SetActive(true);
            if (Moves_Button != null)
            {
                Moves_Button.SetActive(false);
            }
            WrestlerInfoGroup.SetActive(false);

            // The same ID is looked up in three managers at once, and the era or stable match
            // takes priority over a wrestler match, which in turn takes priority over the trainer
            // count.
            EraAndStableData eraStable = EraAndStableDataManager.Instance.GetData(stableOrWrestlerID, true);
            WrestlerData wrestler = WrestlerDataManager.Instance.GetData(stableOrWrestlerID, true);
            SSGroupData ssGroupData = SSGroupDataManager.Instance.GetData(stableOrWrestlerID, true);
            // Stays -1 only if the next call is removed; the trainer branch below runs only for a
            // count above zero.
            int requiredTrainers = -1;
            requiredTrainers = TrainerDataManager.GetRequiredTrainerCountForMatch(stableOrWrestlerID);

            if (eraStable != null)
            {
                RequiredInfo.text = LORNETIALocalization.Get(eraStable.Name) + " " + LORNETIALocalization.Get("!!WRESTLER_REQUIRED");
                Sprite texture = null;
                // Logo paths that contain Wrestlers are portraits rather than stable logos, so
                // they are shown either through the big portrait tinted with
                // RequiredPortraitBigColor or as a portrait sprite in RequiredLogo.
                if (eraStable.LogoTexture.Contains("Wrestlers"))
                {
                    RequiredLogo.gameObject.SetActive(false);
                    if (ssGroupData != null)
                    {
                        PortraitBig.color = RequiredPortraitBigColor;
                        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(ssGroupData.PortraitTextureBig, PortraitBig, null, null, false, true, null, 0.5f);
                    }
                    else
                    {
                        // Removes the UI/Wrestlers/ folder prefix so only the name is left for the
                        // shared portrait lookup.
                        string name = eraStable.LogoTexture.Replace("UI/Wrestlers/", string.Empty);
                        texture = Singleton<SharedSpritesHolder>.Instance.GetWrestlerPortrait(name);
                        RequiredLogo.sprite = texture;
                        RequiredLogo.gameObject.SetActive(true);
                    }
                }
                else
                {
                    texture = (Sprite)LORNETIAResourceManager.Instance.LoadResource(eraStable.LogoTexture, typeof(Sprite));
                    RequiredLogo.sprite = texture;
                    // When no sprite loaded from resources, the era icon is requested from
                    // on-demand data into the same image.
                    if (RequiredLogo.sprite == null)
                    {
                        EraAndStableDataManager.Instance.LoadEraIconFromODL(eraStable, RequiredLogo);
                    }
                    RequiredLogo.gameObject.SetActive(true);
                }
            }
            else if (wrestler != null)
            {
                RequiredInfo.text = LORNETIALocalization.Get(wrestler.Name) + " " + LORNETIALocalization.Get("!!WRESTLER_REQUIRED");
                RequiredLogo.sprite = null;
            }
            else if (requiredTrainers > 0)
            {
                // number of trainers required
                string requirementText = LORNETIALocalization.Get("!!TRAINER_REQUIRED");
                // Example: with 3 required trainers, the localized text has its <count> token
                // replaced by "3".
                requirementText = requirementText.Replace("<count>", requiredTrainers.ToString());
                RequiredInfo.text = requirementText;
                RequiredLogo.sprite = SharedSpritesHolder.Instance.GetSSEnhanceTypeIcon(EnhanceInfo.InfoType.NewTrainerSkill);
            }
        }
    }

    /// <summary>
    /// Guarded by the prep screen's InTransition flag: the first click sets it and any later click
    /// returns while it is still set.
    /// </summary>
    public void OnClickInfoButton(int slot)
    {
        PVEPrepScreenController screen = UIManager.Instance.GetScreen<PVEPrepScreenController>();
        if (screen != null)
        {
            if (screen.InTransition)
            {
                return;
            }
            else
            {
                screen.InTransition = true;
            }
        }

        // The slot number passed from the button, not the Slot field, is stored along with the
        // wrestler as the current selection before the roster screen is queued.
        PlayerInfoScript.Instance.SaveData.ResourcesData.SetCurrentWrestler(Wrestler, slot);
        UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
        screenInfo.Add("wrestler", Wrestler);
        screenInfo.Add("panelFrom", PanelFromEnum.PVE);
        UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_roster_ss"), screenInfo);
        GlobalBGScreenFadeController.Instance.DarkenPanel(null, 0.5f);
    }

    /// <summary>
    /// Keeps the slot button disabled while the health group is still animating, so the slot cannot
    /// be clicked mid-animation.
    /// </summary>
    public void Refresh()
    {
        if (healthInfoGroup != null)
        {
            healthInfoGroup.Refresh(false);

            if (mSlotButton != null)
            {
                mSlotButton.interactable = !healthInfoGroup.IsAnimating();
            }
        }
    }

    /// <summary>
    /// A zero wait skips the delay, and the loop then yields one frame at a time until the slot is
    /// active in the hierarchy, so the indicator is only built on a visible slot.
    /// </summary>
    public IEnumerator UpdateRPSFXSequence(float _wait = 0f)
    {
        if (_wait != 0)
            yield return new WaitForSeconds(_wait);

        while (!gameObject.activeInHierarchy)
            yield return null;

        UpdateRPSFX();
    }
    
    /// <summary>
    /// Every call first removes the current indicator and then rebuilds it from the current
    /// matchup, so calling it again does not stack effects.
    /// </summary>
    public void UpdateRPSFX()
    {
        // remove FX first
        if (RPSAdvantageIndicator != null)
        {
            GameObject.Destroy(RPSAdvantageIndicator);
            RPSAdvantageIndicator = null;
        }

        // don't bother if no wrestler
        if (Wrestler == null)
            return;

        if (pvePrepScreenController == null)
            pvePrepScreenController = PZGame.FindInParents<PVEPrepScreenController>(gameObject);

        // The PVP controller is only searched again when neither controller is known.
        if (pvePrepScreenController == null && pvpOffensiveSSController == null)
            pvpOffensiveSSController = PZGame.FindInParents<PVPOffensiveSSController>(gameObject);

        if (pvePrepScreenController != null)
        {
            // find wrestler set the opponent 
            bool _check_opponent = (Slot - 1) >= pvePrepScreenController.GetPlayerWrestlerCount();

            // The loop runs a single pass for gem 0, and continue acts as an early exit when that
            // gem or the compared set is missing.
            for (int index = 0; index < 1; index++)
            {
                // find proper focus gem to check color
                Image[] check_gems = mFocusGems;
                WrestlerItem[] check_wrestlers = _check_opponent ? PlayerInfoScript.Instance.StateData.PlayerWrestlers : PlayerInfoScript.Instance.StateData.OpponentWrestlers;

                // bail if the data is bogus
                if (check_gems == null || check_gems.Length <= index || check_gems[index] == null ||
                    check_wrestlers == null || check_wrestlers.Length <= 0)
                    continue;

                // find if the wrestler is an advantage, no advantage if part of combo - only countered by advantage
                Wrestler.UpdateRPSAdvantage(check_wrestlers);
                bool _is_advantage = Wrestler.HasRPSAdvantage;

                // if this wrestler is part of an advantage play some fx
                if (_is_advantage)
                {
                    // The indicator was cleared at the top of this method, so an advantage here
                    // always starts a new indicator when the controller supplies a prefab.
                    if (RPSAdvantageIndicator == null)
                    {
                        // Low-end devices get the low-resolution prefab; both come from the PVE
                        // prep controller.
                        GameObject prefab = (pvePrepScreenController != null) ? (KFFLODManager.IsLowEndDevice() == false) ? pvePrepScreenController.RPSAdvantagePrefab : pvePrepScreenController.RPSAdvantagePrefab_lowres : null;
                        if (prefab != null)
                        {
                            StartCoroutine(RPSPopulateSequence(prefab, check_gems[index].transform));
                        }
                    }
                }
                else
                {
                    StopCoroutine("RPSPopulateSequence");
                    if (RPSAdvantageIndicator != null)
                    {
                        GameObject.Destroy(RPSAdvantageIndicator);
                        RPSAdvantageIndicator = null;
                    }
                }
            }
        }
        else if (pvpOffensiveSSController != null)
        {
            // find wrestler set the opponent 
            bool _check_opponent = IsOpponent;

            for (int index = 0; index < 1; index++)
            {
                // find proper focus gem to check color
                Image[] check_gems = mFocusGems;
                bool _is_advantage = false;
                if (IsOpponent == true)
                {   // opponent wrestler always check player wrestlers
                    // find proper focus gem to check color
                    WrestlerItem[] opponent = pvpOffensiveSSController.GetPVPOpponentWrestlers();
                    // Inside this branch _check_opponent is true, so the opponent slot is always
                    // compared against the player's wrestlers from state data.
                    WrestlerItem[] rps_check = _check_opponent ? LORNETIASingleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers : opponent;

                    // bail if the data is bogus
                    if (check_gems == null || check_gems.Length <= index || check_gems[index] == null ||
                        rps_check == null || rps_check.Length <= 0)
                        continue;

                    Wrestler.UpdateRPSAdvantage(rps_check);
                    _is_advantage = Wrestler.HasRPSAdvantage;
                }
                else
                {   // player wrestler always check against opponent wrestlers
                    WPOpponentData opponent = pvpOffensiveSSController.selectedOpponent;

                    // bail if the data is bogus
                    if (check_gems == null || check_gems.Length <= index || check_gems[index] == null ||
                        opponent == null || opponent.numWrestlers <= 0 ||
                        opponent.wrestlerData == null || opponent.wrestlerData.Length <= 0)
                        continue;

                    // Only the first two opponent entries are checked; the second counts only when
                    // the opponent reports more than one wrestler and the array holds it.
                    _is_advantage = (
                        RPS.IsStrongAgainst(Wrestler, opponent.wrestlerData[0]) ||
                        (opponent.numWrestlers > 1 && opponent.wrestlerData != null && opponent.wrestlerData.Length > 1 && RPS.IsStrongAgainst(Wrestler, opponent.wrestlerData[1]))
                        );
                }

                // if this wrestler is part of an advantage play some fx
                if ((RPSAdvantageIndicator != null ? 1 : 0) != (_is_advantage ? 1 : 0))
                {
                    if (_is_advantage)
                    {
                        if (RPSAdvantageIndicator == null)
                        {
                            GameObject prefab = (pvpOffensiveSSController != null) ? (KFFLODManager.IsLowEndDevice() == false) ? pvpOffensiveSSController.RPSAdvantagePrefab : pvpOffensiveSSController.RPSAdvantagePrefab_lowres : null;
                            if (prefab != null)
                            {
                                // The handle is kept so StopRPSCoroutine can stop this run before
                                // the indicator is shown.
                                mRPSSequence = StartCoroutine(RPSPopulateSequence(prefab, check_gems[index].transform));
                            }
                        }
                    }
                    else
                    {
                        StopCoroutine("RPSPopulateSequence");
                        if (RPSAdvantageIndicator != null)
                        {
                            GameObject.Destroy(RPSAdvantageIndicator);
                            RPSAdvantageIndicator = null;
                        }
                    }
                }
            }
        }
    }

    public void StopRPSCoroutine()
    {
        if (mRPSSequence != null)
        {
            StopCoroutine(mRPSSequence);
        }
        mRPSSequence = null;
    }
    
    /* returns true if the wrestler has an advantage in set */
    private bool hasAdvantage(WrestlerItem _wrestler, WrestlerItem[] _opponents)
    {
        int wrestler_for_loop = 0;
        bool _is_advantage = false;
        if (IsOpponent == true)
        {
            wrestler_for_loop = WPGame.GetPlayerWrestlerCount();
        }
        else
        {
            wrestler_for_loop = WPGame.GetOpponentWrestlerCount();
        }
        for(int this_wrestler = 0; this_wrestler < wrestler_for_loop && !_is_advantage; this_wrestler++)
        {
            _is_advantage = RPS.IsStrongAgainst(Wrestler, _opponents[this_wrestler]);
        }
        return _is_advantage;
    }

    private IEnumerator RPSPopulateSequence(GameObject prefab, Transform _tr)
    {
        // The indicator is made as a child of the gem and then moved under the gem's parent as its
        // first sibling, so it keeps the gem's position and is drawn behind the other siblings.
        RPSAdvantageIndicator = UnityExtensions.InstantiateAsChild(_tr, prefab);
        RPSAdvantageIndicator.transform.parent = _tr.parent;
        RPSAdvantageIndicator.transform.SetAsFirstSibling();
        RPSAdvantageIndicator.SetActive(false);

        // The indicator stays hidden for 0.1 seconds; the null check covers it being destroyed by
        // UpdateRPSFX during that time.
        yield return new WaitForSeconds(0.1f);

        if (RPSAdvantageIndicator != null)
            RPSAdvantageIndicator.SetActive(true);
    }

    private void OnWrestlerUpdated(WrestlerItem aWrestler)
    {
        // this != null uses Unity's destroyed-object check, so an event arriving after the slot is
        // destroyed does nothing.
        if (this != null && !IsOpponent)
        {
            if (aWrestler != null && Wrestler != null)
            {
                // Matching is by UniqueId, so an updated copy of the same wrestler refills the
                // slot with the new object.
                if (aWrestler.UniqueId == Wrestler.UniqueId)
                {
                    Populate(aWrestler, IsOpponent);
                }
            }
        }
    }

    /// <summary>
    /// Example: a count of 0 hides the buff effect and count text; a count of 2 shows both with the
    /// text "2".
    /// </summary>
    public void UpdateTrainerBuffCount(int _trainer_count)
    {
        bool _show_buff_stuff = (_trainer_count > 0);

        // show/hide buff vfx
        if (BuffVFX != null)
            BuffVFX.SetActive(_show_buff_stuff);

        if (BuffCountText != null)
        {
            BuffCountText.text = _trainer_count.ToString();
            BuffCountText.gameObject.SetActive(_show_buff_stuff);
        }
    }

    /// <summary>
    /// Same buff handling as UpdateTrainerBuffCount, plus the boost effect, which follows
    /// _boost_link alone whatever the count.
    /// </summary>
    public void UpdateBoostsFX(int _trainer_count, bool _boost_link)
    {
        if (BoostVFX != null)
            BoostVFX.SetActive(_boost_link);

        bool _show_buff_stuff = (_trainer_count > 0);
        if (BuffVFX != null)
            BuffVFX.SetActive(_show_buff_stuff);

        if (BuffCountText != null)
        {
            BuffCountText.text = _trainer_count.ToString();
            BuffCountText.gameObject.SetActive(_show_buff_stuff);
        }
    }

    /// <summary>
    /// Recalculates the wrestler's RPS advantage without touching any effect, so the info popup
    /// opened after it reads current data.
    /// </summary>
    public void UpdateRPSMatchup()
    {
        // don't bother if no wrestler
        if (Wrestler == null)
            return;

        if (pvePrepScreenController != null)
        {
            // find wrestler set the opponent 
            bool _check_opponent = (Slot - 1) >= pvePrepScreenController.GetPlayerWrestlerCount();

            // find proper focus gem to check color
            WrestlerItem[] _wrestler_set = _check_opponent ? PlayerInfoScript.Instance.StateData.PlayerWrestlers : PlayerInfoScript.Instance.StateData.OpponentWrestlers;

            // find if the wrestler is an advantage, no advantage if part of combo - only countered by advantage
            Wrestler.UpdateRPSAdvantage(_wrestler_set);
        }
        else if (pvpOffensiveSSController != null)
        {
            WPOpponentData _opponent_data = pvpOffensiveSSController.selectedOpponent;

            if (_opponent_data != null)
            {
                WPOpponentWrestlerData[] _wrestlers = _opponent_data.wrestlerData;
                // Each opponent entry becomes a new level-0 WrestlerItem from its data ID; an
                // entry whose data is not found leaves a null at that index.
                WrestlerItem[] _opponents = new WrestlerItem[_wrestlers.Length];
                for (int i = 0; i < _wrestlers.Length; i++)
                {
                    WrestlerData a_wrestler_data = WrestlerDataManager.Instance.GetData(_wrestlers[i].ID, true);
                    WrestlerItem a_wrestler = new WrestlerItem(a_wrestler_data, 0);
                    if (a_wrestler_data != null && a_wrestler != null)
                    {
                        _opponents[i] = a_wrestler;
                    }
                }

                // The player side is copied from the saved offensive lineup into an array with the
                // same order and count.
                List<WrestlerItem> _defensive_players = PlayerInfoScript.Instance.SaveData.MultiplayerData.OffensiveSS;
                WrestlerItem[] _players = new WrestlerItem[_defensive_players.Count];
                for (int i = 0; i < _defensive_players.Count; i++)
                {
                    _players[i] = _defensive_players[i];
                }

                if (IsOpponent == true)
                {   // opponent check against players
                    Wrestler.UpdateRPSAdvantage(_players);
                }
                else
                {   // player check against opponents
                    Wrestler.UpdateRPSAdvantage(_opponents);
                }
            }
        }
    }

    /// <summary>
    /// Only in PVE prep is the slot treated as the opponent's, by index past the player count;
    /// otherwise it is shown as the player's.
    /// </summary>
    public void OnClickSuperstarInfo()
    {
        bool is_opponent = false;
        if (pvePrepScreenController != null)
        {
            is_opponent = ((Slot-1) >= pvePrepScreenController.GetPlayerWrestlerCount());
        }

        OnClickSuperstarInfoByOpponent(is_opponent);
    }

    public void OnClickSuperstarInfoByOpponent(bool is_opponent)
    { 
        // Returns without a popup only when this slot is empty and the player's second wrestler
        // entry is also empty.
        if (Wrestler == null && PlayerInfoScript.Instance.StateData.PlayerWrestlers[1] == null)
        {
            return;
        }

        UpdateRPSMatchup();

        bool requirement_ui_shown = false;
        if (WrestlerRequiredGroup != null)
        {
            requirement_ui_shown = WrestlerRequiredGroup.activeInHierarchy;
        }
        // Only one popup at a time: a child already under PopupParent, or a visible requirement
        // group, stops a new one.
        if (PopupParent.childCount == 0 && !requirement_ui_shown)
        {
            //instantiate, show the popup
            GameObject popup = UIPrefabs.GetPrefab(PopupPrefabName);
            if(popup == null)
            {
                return;
            }

            GameObject popupGameObject = UnityExtensions.InstantiateAsChild(PopupParent, popup);
            BattleSuperstarInfoPopupController popupController = popupGameObject.GetComponent<BattleSuperstarInfoPopupController>(); 
            popupController.Show(Wrestler, is_opponent);
        }
    }

    public void OnCloseSuperstarInfo()
    { 
        //if popup is shown, hide it and destroy it
        if (PopupParent.childCount > 0)
        {
            BattleSuperstarInfoPopupController popupController = PopupParent.GetChild(0).GetComponent<BattleSuperstarInfoPopupController>(); 
            popupController.HideAndDestroy();
        }
    }

    /// <summary>
    /// A filled slot with a tween plays the manage widget; otherwise, on the PVP offensive screen,
    /// the button's slot number is passed to the booking action.
    /// </summary>
    public void OnClickShowManageWidget(int slot)
    {
        if (pvePrepScreenController == null)
            pvePrepScreenController = PZGame.FindInParents<PVEPrepScreenController>(gameObject);

        if (pvpOffensiveSSController == null)
            pvpOffensiveSSController = PZGame.FindInParents<PVPOffensiveSSController>(gameObject);


        if (Wrestler != null && ShowManageWidgetTween != null)
        {
            ShowManageWidgetTween.Play();
        }
        else
        {
            if (pvpOffensiveSSController != null)
            {
                pvpOffensiveSSController.OnBookButtonPressed(slot);
            }
        }


    }
}
