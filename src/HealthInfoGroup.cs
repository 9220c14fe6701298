/*
 * Drives one wrestler's health widget: an HP label and bar, an injury countdown, and a heal button
 * that can spend one health pack, spend enough packs for a full heal, or ask the player's alliance
 * for help. Populate methods store the wrestler and call Refresh, which works out current and
 * maximum HP for the current screen, shows or hides the widget, moves the button state, and then
 * RefreshCurrState writes the cost and description text. Heal clicks send a server operation whose
 * callback animates the bar through a coroutine. Toggle and fill coroutines share the isAnimating
 * flag, and Refresh does nothing while it is set.
 */
using MisaFen;
using Multiplayer;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HealthInfoGroup : MonoBehaviour
{
    #region Editor Fields

    /// <summary>
    /// When true the widget shows an AI or enemy wrestler: quest stat factors scale its HP, and the
    /// button state machine and cost labels are not updated for it.
    /// </summary>
    [SerializeField]
    private bool isOpponent = false;

    [SerializeField]
    private GameObject toggleButtonGroup = null;

    [SerializeField]
    private LORNETIATextMeshProUGUI characterName = null;

    [SerializeField]
    private LORNETIATextMeshProUGUI costLabel = null;

    [SerializeField]
    private LORNETIATextMeshProUGUI buttonLabel = null;

    /// <summary>
    /// Optional label for request text; when it is assigned, the request states write here instead
    /// of into buttonLabel.
    /// </summary>
    [SerializeField]
    private LORNETIATextMeshProUGUI requestLabel = null;

    [SerializeField]
    private LORNETIATextMeshProUGUI descriptionLabel = null;

    [SerializeField]
    private GameObject healthRootObject = null;

    [SerializeField]
    private LORNETIATextMeshProUGUI healthLabel = null;

    [SerializeField]
    private Image healthBar = null;

    [SerializeField]
    private GameObject counterRoot = null;

    /// <summary>
    /// Countdown text for injury recovery; assigning it also makes Update call Refresh about once
    /// per second.
    /// </summary>
    [SerializeField]
    private LORNETIATextMeshProUGUI val_counter = null;

    /// <summary>
    /// healthLabel2 and healthBar2 are copies that MirrorHealthBar keeps in step with healthLabel
    /// and healthBar.
    /// </summary>
    [SerializeField]
    private LORNETIATextMeshProUGUI healthLabel2 = null;

    [SerializeField]
    private Image healthBar2 = null;

    [SerializeField]
    public GameObject HealthPopupRoot = null;

    [SerializeField]
    private GameObject HealButtonGroup = null;

    /// <summary>
    /// Set for widgets inside a player blade; only then does opening the popup move it and reorder
    /// the blades.
    /// </summary>
    [SerializeField]
    public bool isInPlayerBlade = false;

    [SerializeField]
    private GameObject HealModeRoot = null;

    [SerializeField]
    private GameObject FactionModeRoot = null;

    [Space]
    [SerializeField]
    private Button healButton = null;

    [Space]
    [SerializeField]
    private Transform healVFXRoot = null;

    [SerializeField]
    private GameObject healVFXPrefab = null;

    [Space]
    [SerializeField]
    private AudioSource healthBarFill = null;

    [SerializeField]
    private AudioSource healthBarFull = null;

    [Space]
    [SerializeField]
    private UITweenController hideDescriptionTween = null;

    [SerializeField]
    private UITweenController showDescriptionTween = null;

    /// <summary>
    /// Maps normalized elapsed time to the 0..1 lerp factor for the heal fill; the fill loop ends
    /// only once the bar's scale equals the target.
    /// </summary>
    [SerializeField]
    private AnimationCurve healFillAnimCurve = null;

    [Space]
    [SerializeField]
    public CharacterBladeScript charBlade = null;

    [Space]
    [SerializeField]
    public GameObject HealthPopupFrameOffset = null;

    [SerializeField]
    private UITweenController ShowPopupTween = null;

    [SerializeField]
    private UITweenController HidePopupTween = null;

    #endregion

    /// <summary>
    /// Seconds a heal fill takes when AnimateHealthChange gets no override time.
    /// </summary>
    private const float HEAL_FILL_ANIMATION_DURATION = 2f;

    [HideInInspector]
    public bool isHealthPopupOpen = false;
    /// <summary>
    /// HP captured at the moment of a heal click, so the fill animation can count up from the value
    /// before the server changed it.
    /// </summary>
    private int lastKnownHP = 0;
    private HealthInfoState m_CurrState;

    private WrestlerItem wrestler     = null;
    /// <summary>
    /// Lock shared by the toggle and fill coroutines; Refresh also returns early while it is set,
    /// so a running animation is not overwritten.
    /// </summary>
    private bool isAnimating          = false;
    private bool isMaxHeal            = false;
    /// <summary>
    /// Kept in fields because HealWrestler may run later from the currency conversion callback
    /// rather than straight from the click.
    /// </summary>
    private MessageCallback healCallback;
    /// <summary>
    /// Time of the last Update-driven Refresh, used to limit countdown refreshes to about one per
    /// second.
    /// </summary>
    private float lastRefreshTime     = 0f;

    private PVEPrepScreenWrestlerSlot mParentSlotScript = null;
    private CharacterBladeScript mParentBladeScript    = null;

    /// <summary>
    /// Button modes: SINGLE_HEAL and MAX_HEAL for a hurt wrestler, INJURED and REQUEST_HELP for one
    /// at zero HP; the toggle button swaps between the two in each pair.
    /// </summary>
    private enum HealthInfoState
    {
        SINGLE_HEAL = 0,
        MAX_HEAL,
        INJURED,
        REQUEST_HELP
    }

    /// <summary>
    /// Setting the state also rebuilds the button: it is interactable only when the wrestler is in
    /// neither a fight card nor a faction feud, and each case shows either the heal or the faction
    /// panel with matching labels. The setter reads wrestler, so it must not run before a Populate
    /// call.
    /// </summary>
    private HealthInfoState currState
    {
        get
        {
            return m_CurrState;
        }

        set
        {
            m_CurrState = value;

            bool canInteractWithWrestler = !wrestler.InFightCard && !wrestler.InFactionFeud;

            if (healButton != null)
            {
                healButton.interactable = canInteractWithWrestler;
            }

            if (HealButtonGroup != null)
            {
                HealButtonGroup.SetActive(canInteractWithWrestler);
            }

            switch (currState)
            {
                case HealthInfoState.INJURED:
                    if (buttonLabel != null)
                    {
                        buttonLabel.gameObject.SetActive(true);
                        buttonLabel.text = LORNETIALocalization.Get("!!BUTTON_USE");
                    }

                    if (descriptionLabel != null)
                    {
                        descriptionLabel.text = LORNETIALocalization.Get("!!HEAL");
                    }

                    // In INJURED the toggle to REQUEST_HELP is shown only when the player belongs
                    // to a real alliance.
                    if (toggleButtonGroup && Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName())
                    {
                        toggleButtonGroup.SetActive(true);

                    } else if (toggleButtonGroup)
                    {
                        toggleButtonGroup.SetActive(false);
                    }

                    if (HealModeRoot != null)
                    {
                        HealModeRoot.SetActive(true);
                    }

                    if (FactionModeRoot)
                    {
                        FactionModeRoot.SetActive(false);
                    }

                    break;
                case HealthInfoState.MAX_HEAL:
                    if (buttonLabel != null)
                    {
                        buttonLabel.gameObject.SetActive(true);
                        buttonLabel.text = LORNETIALocalization.Get("!!BUTTON_USE");
                    }

                    if (toggleButtonGroup)
                    {
                        toggleButtonGroup.SetActive(true);
                    }

                    if (HealModeRoot != null)
                    {
                        HealModeRoot.SetActive(true);
                    }

                    if (FactionModeRoot)
                    {
                        FactionModeRoot.SetActive(false);
                    }
                    break;

                case HealthInfoState.SINGLE_HEAL:
                    if (buttonLabel != null)
                    {
                        buttonLabel.gameObject.SetActive(true);
                        buttonLabel.text = LORNETIALocalization.Get("!!BUTTON_USE");
                    }

                    if (HealModeRoot != null)
                    {
                        HealModeRoot.SetActive(true);
                    }

                    if (FactionModeRoot)
                    {
                        FactionModeRoot.SetActive(false);
                    }
                    break;
                case HealthInfoState.REQUEST_HELP:
                    // The faction chat channel tells whether a help request is already pending for
                    // this wrestler or one is in progress; in that case the button is turned off
                    // and shows the requested label.
                    FactionChatChannel chat = (FactionChatChannel)Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION);

                    if (chat.HasPendingHelpRequest(wrestler.Form.ID) || chat.requestingHelp)
                    {
                        if (healButton != null)
                        {
                            healButton.interactable = false;
                        }

                        // buttonLabel is used for request text only when no separate requestLabel
                        // is assigned.
                        if (buttonLabel != null && requestLabel == null)
                        {
                            buttonLabel.gameObject.SetActive(true);
                            buttonLabel.text = LORNETIALocalization.Get("!!ALLIANCE_REQUESTED_LABEL").ToUpper();
                        }

                        if (requestLabel != null)
                        {
                            requestLabel.gameObject.SetActive(true);
                            requestLabel.text = LORNETIALocalization.Get("!!ALLIANCE_REQUESTED_LABEL").ToUpper();
                        }
                    }
                    else
                    {
                        if (buttonLabel != null && requestLabel == null)
                        {
                            buttonLabel.gameObject.SetActive(true);
                            buttonLabel.text = LORNETIALocalization.Get("!!FACTION_JOIN_REQUEST");
                        }

                        if (requestLabel != null)
                        {
                            requestLabel.gameObject.SetActive(true);
                            requestLabel.text = LORNETIALocalization.Get("!!FACTION_JOIN_REQUEST");
                        }
                    }

                    if (toggleButtonGroup)
                    {
                        toggleButtonGroup.SetActive(true);
                    }

                    if (HealModeRoot != null)
                    {
                        HealModeRoot.SetActive(false);
                    }

                    if (FactionModeRoot)
                    {
                        FactionModeRoot.SetActive(true);
                    }

                    break;
            }
        }
    }

    #region MonoBehaviour

    private void Start()
    {
        if (healVFXPrefab != null)
        {
            // Replaces the serialized prefab reference with whatever the prefab manager returns,
            // before any heal spawns it.
            healVFXPrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(healVFXPrefab) as GameObject;
        }
    }

    #endregion

    public void SetHealActive(bool active)
    {
        healthRootObject.SetActive(active);
    }

    /// <summary>
    /// Slot version of Populate; the slot reference is kept so Refresh can find defensive slots in
    /// the PVP hub. No Refresh happens while multiplayer traffic is blocked, so the widget keeps
    /// its old display until a later Refresh.
    /// </summary>
    public void PopulateInSlot(WrestlerItem wrestler, PVEPrepScreenWrestlerSlot slotScript = null)
    {
        mParentSlotScript = slotScript;

        this.wrestler = wrestler;

        if (!Singleton<ICMultiplayer>.Instance.IsBlocked())
        {
            Refresh();
        }
    }

    /// <summary>
    /// Blade version of Populate: it also sets the name label, and calls Refresh with animate true
    /// so the blade's tint state updates itself.
    /// </summary>
    public void PopulateInBlade(WrestlerItem wrestler, CharacterBladeScript bladeScript = null)
    {
        mParentBladeScript = bladeScript;
        this.wrestler = wrestler;

        if (characterName != null)
        {
            characterName.text = wrestler.Form.Name;
        }

        Refresh(true);
    }

    public void Populate(WrestlerItem wrestler)
    {
        PopulateInBlade(wrestler);
    }

    /// <summary>
    /// Recomputes HP for the current context and updates the widget, and for a player wrestler also
    /// moves the button state and cost text. With no wrestler it hides the health root; while an
    /// animation runs it does nothing.
    /// </summary>
    public void Refresh(bool animate = false)
    {
        if (wrestler == null)
        {
            if (healthRootObject != null)
            {
                healthRootObject.SetActive(false);
            }

            return;
        }


        if (IsAnimating())
            return;

        int HPWithBoost = 0;
        float StatsModifier = 1f;

        //Here we Grab the Briefing
        QuestData CurrentQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;

        // For an opponent in an active quest, the first AI stat factor of a loadout listing this
        // wrestler's group sets the multiplier; if several match, the last one wins.
        if (CurrentQuest != null && isOpponent)
        {
            for (int i = 0; i < CurrentQuest.SetLoadouts.Count; i++)
            {
                if (CurrentQuest.SetLoadouts[i].WrestlerID.Contains(wrestler.Form.GroupID))
                {
                    StatsModifier = CurrentQuest.SetLoadouts[i].AIStatsFactors[0];
                }
            }
        }

        // Faction feud opponents always use unscaled stats, even in a quest.
        if(isOpponent && wrestler.InFactionFeud)
        {
            StatsModifier = 1f;
        }

        bool fullheal = false;

        UIScreen topScreen = Singleton<UIManager>.Instance.TopScreen();

        if (topScreen != null)
        {
            switch (topScreen.m_PrefabShortName)
            {
                // On these two screens the wrestler is shown as fully healed, so health comes from
                // boost values rather than from trainer-buffed current HP.
                case "frontEnd_event":
                case "frontEnd_pvp_offensive":
                    fullheal = true;
                    break;
            }
        }

        int maxHP = wrestler.HP;

        if (fullheal)
        {
            if (isOpponent)
            {
                // Only an opponent's current HP is scaled here, while maxHP below is scaled for
                // both sides. Example: a boost of 800 with a factor of 1.5 gives 1200.
                HPWithBoost = (int)(Singleton<BoostController>.Instance.GetWrestlerHealthBoost(wrestler, false, isOpponent) * StatsModifier);
            } else
            {
                HPWithBoost = Singleton<BoostController>.Instance.GetWrestlerHealthBoost(wrestler, false, isOpponent);
            }

            maxHP = (int)(Singleton<BoostController>.Instance.GetWrestlerHealthBoost(wrestler, true, isOpponent, false) * StatsModifier);
        } else
        {
            // Everywhere else current and max HP both come from the trainer buff call through out
            // parameters.
            Singleton<BoostController>.Instance.GetWrestlerHealthWithTrainerBuffR15(wrestler, out HPWithBoost, out maxHP);
        }
        

        // Defensive slots in the PVP hub hide the health root but, unlike a full-health wrestler,
        // go on to update the label and bar.
        if (Singleton<UIManager>.Instance.PVP_Hub_V2_Active
            && mParentSlotScript != null
            && mParentSlotScript.SlotMode == WrestlerSlotMode.DefensiveSS)
        {
            if (healthRootObject != null)
            {
                healthRootObject.SetActive(false);
            }
        } else if (HPWithBoost >= maxHP)
        {
            if (healthRootObject != null)
            {
                healthRootObject.SetActive(false);
            }

            return;
        } else if (healthRootObject != null)
        {
            healthRootObject.SetActive(true);
            // Here the state moves only between pairs: a hurt wrestler left in an injured state
            // goes to SINGLE_HEAL, a zero-HP wrestler left in a heal state goes to INJURED, and a
            // state already in the right pair is kept.
            if (HPWithBoost > 0)
            {

                if (currState != HealthInfoState.SINGLE_HEAL && currState != HealthInfoState.MAX_HEAL)
                {
                    currState = HealthInfoState.SINGLE_HEAL;
                }
            }
            else
            {
                if (currState != HealthInfoState.INJURED && currState != HealthInfoState.REQUEST_HELP)
                {
                    currState = HealthInfoState.INJURED;
                }
            }
        }

        if (healthLabel != null)
        {
            healthLabel.gameObject.SetActive(true);

            // The plain "current / max" text covers any wrestler with HP, every opponent, and
            // anyone in a fight card, and it hides the injury countdown.
            if (HPWithBoost > 0 || isOpponent || wrestler.InFightCard)
            {
                healthLabel.text = string.Format("{0} / {1}", HPWithBoost, maxHP);
                if (counterRoot != null)
                {
                    counterRoot.SetActive(false); // A little hacky but without more refactoring this is the only way to get the count down UI to not show in other cases without the wrestler being injured.
                }

                if (descriptionLabel != null)
                {
                    descriptionLabel.gameObject.SetActive(true);
                }
            }
            else if (wrestler.InFactionFeud || wrestler.InFightCard)
            {
                //Special case to adjust for some UIs showing a strange injured indication
                healthLabel.text = LORNETIALocalization.Get("!!FC_INJURED_LABEL").ToUpper();

                if (counterRoot != null)
                {
                    counterRoot.SetActive(false); // A little hacky but without more refactoring this is the only way to get the count down UI to not show in other cases without the wrestler being injured.
                }

                if (descriptionLabel != null)
                {
                    descriptionLabel.gameObject.SetActive(true);
                }
            }
            else
            {
                // A plain injured player wrestler shows the injured text, the recovery countdown,
                // and hides the heal description.
                healthLabel.text = LORNETIALocalization.Get("!!INJURED_LABEL").ToUpper();

                if (counterRoot != null)
                {
                    counterRoot.SetActive(true);
                }

                if (val_counter != null)
                {
                    val_counter.text = PlayerInfoScript.BuildTimerString2(wrestler.GetTimeUntilRecoveryFromInjury());
                }

                if (descriptionLabel != null)
                {
                    descriptionLabel.gameObject.SetActive(false);
                }
            }

            // Layouts whose label font is under 10 points hide the label entirely.
            if (healthLabel.fontSize < 10f)
            {
                healthLabel.gameObject.SetActive(false);
            }
        }

        if (healthBar != null)
        {
            // Bar width is the HP fraction clamped to 0..1. Example: 300 of 1000 HP gives an x
            // scale of 0.3.
            healthBar.transform.localScale = new Vector3(Mathf.Clamp01(HPWithBoost / (float)maxHP), 1f, 1f);
        }

        MirrorHealthBar();

        // Must be done after the rest of UI is updated, since the animation could block rest of UI from
        // updating.
        if (animate && charBlade != null)
        {
            charBlade.isAutoUpdateTintState = true;
        }


        // Only an active player widget can start the toggle coroutine. These branches cover the
        // same injured and healed mismatches as above, plus MAX_HEAL falling back to SINGLE_HEAL
        // once one pack or none is left.
        if (!isOpponent && gameObject.activeInHierarchy)
        {
            if (HPWithBoost == 0 && currState != HealthInfoState.INJURED && currState != HealthInfoState.REQUEST_HELP)
            {
                //change button to injured state
                StartCoroutine(AnimateHealToggle(HealthInfoState.INJURED));

            } else if (HPWithBoost > 0 && (currState == HealthInfoState.INJURED || currState == HealthInfoState.REQUEST_HELP))
            {
                //change button to heal state
                StartCoroutine(AnimateHealToggle(HealthInfoState.SINGLE_HEAL));
            } else if (currState == HealthInfoState.MAX_HEAL
                && Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HealthPack <= 1)
            {
                StartCoroutine(AnimateHealToggle(HealthInfoState.SINGLE_HEAL));
            }
            else
            {
                // Setting the state to itself still runs the setter, which updates
                // interactability, labels and panels for the current data.
                currState = currState;
            }
        }

        if (!isOpponent)
        {
            RefreshCurrState();
        }
    }

    /// <summary>
    /// Writes cost and description text for the current state. Cost is shown as green
    /// "needed/owned", or a red "1/0" when no packs are owned.
    /// </summary>
    private void RefreshCurrState()
    {
        bool isFullHeal = true;
        int healthPackCount = 0;
        int healthPackAmount = 0;
        switch (currState)
        {
            case HealthInfoState.INJURED:
                healthPackCount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HealthPack;
                if (costLabel != null && healthPackCount > 0)
                {
                    costLabel.text = string.Format("<color=#12ff00>1</color>/{0}", healthPackCount);
                } else if (costLabel != null)
                {
                    costLabel.text = "<color=#ff0000>1</color>/0";
                }
                break;
            case HealthInfoState.MAX_HEAL:
                // The max-heal cost is the pack count GetMaxHealHealthPackCount returns, capped at
                // owned packs. Example: 3 packs with a heal amount of 250 shows "+750 HP".
                healthPackCount = GetMaxHealHealthPackCount(out isFullHeal);
                healthPackAmount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HealthPack;
                if (costLabel != null)
                {
                    costLabel.text = string.Format("<color=#12ff00>{0}</color>/{1}", healthPackCount, healthPackAmount);
                }

                if (descriptionLabel != null)
                {
                    descriptionLabel.text = string.Format("+{0:n0} {1}", (healthPackCount * MiscParams.HealthPackHealAmount), LORNETIALocalization.Get("!!HP"));
                }
                break;
            case HealthInfoState.SINGLE_HEAL:
                healthPackCount = GetMaxHealHealthPackCount(out isFullHeal);
                healthPackAmount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HealthPack;
                if (healthPackAmount > 0)
                {
                    if (costLabel != null)
                    {
                        costLabel.text = string.Format("<color=#12ff00>1</color>/{0}", healthPackAmount);
                    }

                } else if (costLabel != null)
                {
                    costLabel.text = "<color=#ff0000>1</color>/0";
                }

                if (descriptionLabel != null)
                {
                    descriptionLabel.text = string.Format("+{0:n0} {1}", MiscParams.HealthPackHealAmount, LORNETIALocalization.Get("!!HP"));
                }

                // The toggle to max heal is offered only when a full heal would take more than one
                // pack.
                if (toggleButtonGroup)
                {
                    toggleButtonGroup.SetActive(healthPackCount > 1);
                }
                break;
            case HealthInfoState.REQUEST_HELP:
                break;
        }
    }

    #region Heal Button Logic

    public bool IsAnimating()
    {
        return isAnimating;
    }

    /// <summary>
    /// Non-blocking test-and-set of isAnimating; a coroutine that gets false yields a frame and
    /// tries again, so animations run one after another instead of overlapping.
    /// </summary>
    private bool AcquireAnimationLock()
    {
        if (isAnimating)
            return false;

        isAnimating = true;
        return true;
    }

    /// <summary>
    /// Acts only while the wrestler is not at full health. With a pack owned it heals at once; with
    /// none it opens a conversion modal for the configured upsell store entry, and does nothing if
    /// that entry is missing.
    /// </summary>
    private void OnClickHealWrestler(bool maxHeal, MessageCallback callback)
    {
        isMaxHeal = maxHeal;
        healCallback = callback;

        lastKnownHP = wrestler.CurrentHP;

        WPResourceData resourceData = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;

        if (wrestler.GetTimeUntilFullHealth() > 0)
        {
            if (resourceData.HealthPack > 0)
            {
                // Player has health pack. Use health pack and heal!
                HealWrestler();
            }
            else
            {
                // Player does not have health pack. Dragon Coins to convert to health pack confirmation modal!
                StoreData store = DataManager<StoreDataManager, StoreData>.Instance.GetData(MiscParams.Upsell_HealthPack) as StoreData;
                if (store != null)
                {
                    StoreConfirmModals.ShowConversionItemConfirmModal(HealthPackConvertConfirmModalCallback, store, store);
                }
            }
        }
    }

    /// <summary>
    /// When confirmed, a missing store item or ID shows a no-products message; otherwise the
    /// currency conversion runs, and on success its callback calls HealWrestler.
    /// </summary>
    private void HealthPackConvertConfirmModalCallback(bool confirmed, object param)
    {
        if (confirmed)
        {
            StoreData store = param as StoreData;

            string storeId = store != null ? store.ID : null;
            if (store == null || string.IsNullOrEmpty(storeId))
            {
                Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_TITLE"), LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_BODY"));
                return;
            }

            Singleton<CurrencyManager>.Instance.ConvertCurrency(storeId, CurrencyConversionCallBack);
        }
    }

    private void CurrencyConversionCallBack(bool _success, Dictionary<string, object> _dict)
    {
        if (_success)
        {
            HealWrestler();
        }
    }

    /// <summary>
    /// Dispatches the click by state: the heal states send a single or max heal whose callback
    /// animates the bar to currentHP/HP, and REQUEST_HELP asks the alliance for help or, outside a
    /// real alliance, prompts the player to join one.
    /// </summary>
    public void OnClickHeal()
    {
        lastKnownHP = wrestler.CurrentHP;
        switch (currState)
        {
            case HealthInfoState.SINGLE_HEAL:
            case HealthInfoState.INJURED:
                OnClickHealWrestler(false, (bool success, Dictionary<string, object> dict) =>
                {
                    if (!success)
                    {
                        LORNETIADebug.LogCriticalError("HealWrestler Fail");
                    }
                    else
                    {
                        // lastKnownHP was captured before the request, so the label counts up from
                        // the pre-heal HP to the wrestler's max HP.
                        int lastHP = lastKnownHP;
                        float targetFill = (float) wrestler.GetCurrentHP() / wrestler.HP;
                        AnimateHealthChange(targetFill, lastHP, wrestler.HP, -1f, true);
                    }

                    return;
                });
                break;
            case HealthInfoState.MAX_HEAL:
                int healthPackAmount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HealthPack;
                OnClickHealWrestler(true, (bool success, Dictionary<string, object> dict) =>
                {
                    if (!success)
                    {
                        LORNETIADebug.LogCriticalError("MaxHealWrestler Fail");
                    }
                    else
                    {
                        int lastHP = wrestler.CurrentHP;
                        float targetFill = (float)wrestler.GetCurrentHP() / wrestler.HP;
                        AnimateHealthChange(targetFill, lastHP, wrestler.HP, -1f, true);
                    }

                    return;
                });
                break;

            case HealthInfoState.REQUEST_HELP:
                if (!Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName())
                {
                    Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!ALLIANCE_JOIN_PROMPT_TITLE"), LORNETIALocalization.Get("!!ALLIANCE_JOIN_PROMPT_MESSAGE"));
                }
                else
                {
                    Multiplayer.Multiplayer.SendHealRequest(wrestler, OnSendHealRequestCallback);
                }
                break;
        }
    }

    /// <summary>
    /// When the request succeeds, both labels are hidden and the button turned off. If the widget
    /// is still in REQUEST_HELP, the requested label is shown again in whichever label is in use.
    /// </summary>
    private void OnSendHealRequestCallback(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            if (buttonLabel != null)
            {
                buttonLabel.gameObject.SetActive(false);
            }

            if (requestLabel != null)
            {
                requestLabel.gameObject.SetActive(false);
            }

            if (healButton != null)
            {
                healButton.interactable = false;
            }

            if (currState == HealthInfoState.REQUEST_HELP)
            {
                // Show Alliance Requested and OFF!
                if (buttonLabel != null && requestLabel == null)
                {
                    buttonLabel.gameObject.SetActive(true);
                    buttonLabel.text = LORNETIALocalization.Get("!!ALLIANCE_REQUESTED_LABEL");
                }

                if (requestLabel != null)
                {
                    requestLabel.gameObject.SetActive(true);
                    requestLabel.text = LORNETIALocalization.Get("!!ALLIANCE_REQUESTED_LABEL"); ;
                }
            }
        }
    }

    /// <summary>
    /// Picks the max or single heal server operation from isMaxHeal, then registers a multiplayer
    /// block on the HEAL_WRESTLER message before executing it. Slot refreshes are skipped while
    /// that block is active.
    /// </summary>
    private void HealWrestler()
    {
        TFServerOp healOp = isMaxHeal ?
                Multiplayer.Multiplayer.HealWrestlerMax(Singleton<SessionManager>.Instance.theSession, wrestler.Form.ID, healCallback)
                : Multiplayer.Multiplayer.HealWrestler(Singleton<SessionManager>.Instance.theSession, wrestler.Form.ID, healCallback);

        Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.HEAL_WRESTLER, null, healOp);
        healOp.Execute();
    }

    /// <summary>
    /// Swaps SINGLE_HEAL with MAX_HEAL and INJURED with REQUEST_HELP, through the animated toggle.
    /// </summary>
    public void OnClickToggleHealButton()
    {
        if (currState == HealthInfoState.SINGLE_HEAL)
        {
            StartCoroutine(AnimateHealToggle(HealthInfoState.MAX_HEAL));
        } else if (currState == HealthInfoState.MAX_HEAL)
        {
            StartCoroutine(AnimateHealToggle(HealthInfoState.SINGLE_HEAL));
        } else if (currState == HealthInfoState.INJURED)
        {
            StartCoroutine(AnimateHealToggle(HealthInfoState.REQUEST_HELP));
        } else if (currState == HealthInfoState.REQUEST_HELP)
        {
            StartCoroutine(AnimateHealToggle(HealthInfoState.INJURED));
        }
    }

    /// <summary>
    /// Waits for the lock, plays the hide tween to its end, switches state and refreshes the cost
    /// text while hidden, plays the show tween, and then releases the lock.
    /// </summary>
    private IEnumerator AnimateHealToggle(HealthInfoState newState)
    {
        while (!AcquireAnimationLock())
            yield return null;

        if (hideDescriptionTween != null)
        {
            hideDescriptionTween.Play();
            while (hideDescriptionTween.AnyTweenPlaying() && hideDescriptionTween.Tweens != null && hideDescriptionTween.AnyTweenPlaying())
            {
                yield return null;
            }
        }

        currState = newState;
        RefreshCurrState();

        if (showDescriptionTween != null)
        {
            showDescriptionTween.Play();
            while (showDescriptionTween.AnyTweenPlaying() && showDescriptionTween.Tweens != null && showDescriptionTween.AnyTweenPlaying())
            {
                yield return null;
            }
        }

        isAnimating = false;

        if (currState == HealthInfoState.REQUEST_HELP)
        {
            // After entering REQUEST_HELP, the alliance manager is asked to update its heal
            // request data.
            Singleton<AllianceManager>.Instance.UpdateHealRequestData(null);
        }
    }



    /// <summary>
    /// Returns how many packs a full heal would use, capped at owned packs, and sets isFullHeal to
    /// whether that many are owned. Example: with 400 of 1000 HP and a heal amount of 250, 600
    /// missing HP needs ceil(2.4) = 3 packs; owning 2 returns 2 with isFullHeal false.
    /// </summary>
    private int GetMaxHealHealthPackCount(out bool isFullHeal)
    {
        int curHP = wrestler.GetCurrentHP();
        int maxHP = wrestler.HP;

        int healthPackCount = 0;

        if (curHP == maxHP)
        {
            healthPackCount = 0;
            isFullHeal = true;
        }
        else
        {
            int diffHP = maxHP - curHP;

            // A wrestler at zero HP also pays the injury-removal cost and needs one extra HP. With
            // 1000 max HP and a heal amount of 250, that is the removal cost plus ceil(1001 / 250)
            // = 5 packs.
            if (curHP == 0)
            {
                healthPackCount = MiscParams.HealthPackRemoveInjuryCost;
                diffHP += 1;
            }

            healthPackCount += Mathf.CeilToInt((float)diffHP / MiscParams.HealthPackHealAmount);

            int currHealthPackAmount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HealthPack;

            if (currHealthPackAmount < healthPackCount)
            {
                healthPackCount = currHealthPackAmount;
                isFullHeal = false;
            }
            else
            {
                isFullHeal = true;
            }
        }

        return healthPackCount;
    }
    #endregion

    #region Heal Animations

    /// <summary>
    /// Public entry point; the fill runs in a coroutine that first waits for the shared animation
    /// lock.
    /// </summary>
    public void AnimateHealthChange(float targetFill, int startingHP = -1, int targetHP = -1, float overrideTime = -1f, bool playAnimOnBlade = false)
    {
        StartCoroutine(AnimateHealthChangeCo(targetFill, startingHP, targetHP, overrideTime, playAnimOnBlade));
    }

    /// <summary>
    /// Plays the fill sound and heal VFX, then each frame lerps the bar from its current x scale
    /// toward targetFill along healFillAnimCurve, then releases the lock and calls Refresh so the
    /// final state comes from live data.
    /// </summary>
    private IEnumerator AnimateHealthChangeCo(float targetFill, int startingHP = -1, int targetHP = -1, float overrideTime = -1f, bool playAnimOnBlade = false)
    {
        while (!AcquireAnimationLock())
            yield return null;

        // A value of -1 means no override, so the default two-second duration is used.
        float duration = overrideTime != -1f ? overrideTime : HEAL_FILL_ANIMATION_DURATION;
        Vector3 startScale = healthBar.transform.localScale;
        float startFill = startScale.x;

        float totalTime = 0f;
        float addedFill = 0f;
        bool isUp = startFill < targetFill;

        if (healthBarFill != null)
        {
            healthBarFill.Play();
        }

        if (healVFXRoot != null && healVFXPrefab != null)
        {
            healVFXRoot.InstantiateAsChild(healVFXPrefab);
        }

        // Start the animation if it's loaded.
        if (playAnimOnBlade && charBlade != null)
        {
            charBlade.isAutoUpdateTintState = true;
        }

        // The loop ends only when the scale exactly equals targetFill; the clamp below forces that
        // value once the bar passes the target in its direction of travel.
        while (healthBar.transform.localScale.x != targetFill)
        {
            totalTime += Time.deltaTime;
            addedFill = Mathf.Lerp(startFill, targetFill, healFillAnimCurve.Evaluate(totalTime / duration));
            healthBar.transform.localScale = new Vector3(addedFill, 1f, 1f);

            if (healthLabel != null && startingHP != -1 && targetHP != -1)
            {
                // The label uses the fill value as its lerp factor between the two HP values.
                // Example: from 200 to 1000 HP at fill 0.5 it shows 600.
                healthLabel.text = Mathf.RoundToInt(Mathf.Lerp(startingHP * 1f, targetHP * 1f, addedFill)) + " / " + wrestler.HP;

            }

            // Backup safety clamp
            if (healthBar.transform.localScale.x > targetFill && isUp == true)
            {
                healthBar.transform.localScale = new Vector3(targetFill, 1f, 1f);
            } else if (healthBar.transform.localScale.x < targetFill && isUp == false)
            {
                healthBar.transform.localScale = new Vector3(targetFill, 1f, 1f);
            }

            if (healthBar.transform.localScale.x == targetFill)
            {
                if (healthLabel != null && startingHP != -1 && targetHP != -1)
                {
                    healthLabel.text = targetHP + " / " + wrestler.HP;

                }
            }

            MirrorHealthBar();

            yield return null;
        }

        // The full-bar sound plays only when the animation ends at a scale of 1 or more.
        if (healthBar.transform.localScale.x >= 1f)
        {
            if (healthBarFull != null)
            {
                healthBarFull.Play();
            }
        }

        MirrorHealthBar();

        isAnimating = false;

        Refresh();
    }

    /// <summary>
    /// Copies the main bar's scale and label text onto the second bar and label, when both of a
    /// pair are assigned.
    /// </summary>
    private void MirrorHealthBar()
    {
        if (healthBar != null && healthBar2 != null)
        {
            healthBar2.transform.localScale = healthBar.transform.localScale;
        }

        if (healthLabel != null && healthLabel2 != null)
        {
            healthLabel2.text = healthLabel.text;
        }
    }

    #endregion Heal Animations

    #region Health Popup

    /// <summary>
    /// First asks whichever prep screen is open to close any open health popup; then, if this popup
    /// is still marked closed, it positions and shows it.
    /// </summary>
    public void OpenHealthPopup()
    {
        if (UIManager.Instance.GetScreen<PVEPrepScreenController>() != null)
        {
            Singleton<UIManager>.Instance.GetScreen<PVEPrepScreenController>().CloseOpenHealthPopup();
        }
        else if (UIManager.Instance.GetScreen<PVPOffensiveSSController>() != null)
        {
            Singleton<UIManager>.Instance.GetScreen<PVPOffensiveSSController>().CloseOpenHealthPopup();
        }

        if (!isHealthPopupOpen)
        {
            AdjustHealthPopupPosition();
            isHealthPopupOpen = true;
            ShowPopupTween.Play();
        }
    }

    /// <summary>
    /// The closed flag is set before the hide tween; when the tween finishes, ResetBladeOrder
    /// restores the blades and hides the popup root.
    /// </summary>
    public void CloseHealthPopup()
    {
        if (isHealthPopupOpen)
        {
            isHealthPopupOpen = false;
            HidePopupTween.PlayWithCallback(ResetBladeOrder, true);
        }
    }

    /// <summary>
    /// Only for player blades with more than one blade on screen: it slides the popup frame toward
    /// this blade and reorders blades around this slot.
    /// </summary>
    private void AdjustHealthPopupPosition()
    {
        if (!isInPlayerBlade)
        {
            return;
        }

        int bladeCount = 0;

        if (UIManager.Instance.GetScreen<PVEPrepScreenController>() != null)
        {
            bladeCount = Singleton<UIManager>.Instance.GetScreen<PVEPrepScreenController>().playerBlades.Count;
        } else if (UIManager.Instance.GetScreen<PVPOffensiveSSController>() != null)
        {
            bladeCount = Singleton<UIManager>.Instance.GetScreen<PVPOffensiveSSController>().playerBlades.Count;
        }

        if (bladeCount > 1)
        {
            // Maps the slot evenly between the ends. Example with 3 blades: slot 0 gives 0.25, an
            // x offset of 47.5; slot 1 gives 0.5, offset 0; slot 2 gives 0.75, offset -47.5.
            float framePos = (charBlade.Slot + 1f) / (bladeCount + 1f);

            if (HealthPopupFrameOffset != null)
            {
                HealthPopupFrameOffset.transform.SetLocalPositionX(Mathf.Lerp(95f, -95f, framePos));
            }

            HealthPopupRoot.SetActive(true);

            if (UIManager.Instance.GetScreen<PVEPrepScreenController>() != null)
            {
                Singleton<UIManager>.Instance.GetScreen<PVEPrepScreenController>().ReOrderPlayerBlades(charBlade.Slot, true);
            } else if (UIManager.Instance.GetScreen<PVPOffensiveSSController>() != null)
            {
                Singleton<UIManager>.Instance.GetScreen<PVPOffensiveSSController>().ReOrderPlayerBlades(charBlade.Slot, true);
            }
        }
    }

    /// <summary>
    /// Only the PVE prep screen gets its blade order reset here; the popup root is hidden in every
    /// case.
    /// </summary>
    private void ResetBladeOrder()
    {
        if (UIManager.Instance.GetScreen<PVEPrepScreenController>() != null)
        {
            Singleton<UIManager>.Instance.GetScreen<PVEPrepScreenController>().ReOrderPlayerBlades();
        }
        HealthPopupRoot.SetActive(false);
    }

    #endregion HealthPopup

    #region MonoBehaviours

    private void Update()
    {
        // Runs a plain Refresh about once per second, and only on widgets that have a countdown
        // label, so the injury timer keeps ticking.
        if (val_counter != null && lastRefreshTime < Time.time - 1f)
        {
            Refresh();
            lastRefreshTime = Time.time;
        }
    }

    #endregion

    /// <summary>
    /// Returns the heal button's GameObject, or null when no button is assigned.
    /// </summary>
    public GameObject GetHealButtonRoot()
    {
        return healButton ? healButton.gameObject : null;
    }
}
