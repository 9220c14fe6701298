/*
 * Drives one ability tile's UI: a fill bar for the ability's charge, images tinted from the
 * ability's gem type, and tweens for readiness, selection, use, expand/collapse and pointer
 * extension. Init sets the tile up from an AbilityState, slot and player index; SetTargetValue,
 * DecrementTargetValue and Use then move a target charge, and Update eases the displayed charge
 * toward it each frame and recolors the tile when castability changes. UseType picks which parts
 * run: popup tiles get a reparented tooltip and selection-driven ready tweens, user tray tiles
 * check pinned and submission state, and static displays snap the bar at once. Button presses go
 * to BattleHudController with the slot index.
 */
using MisaFen;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AbilityFillTileScript : MonoBehaviour
{
    /// <summary>
    /// Chooses the tile's behavior: abilityPopup enables tooltip reparenting and selection-based
    /// ready tweens, and staticDisplay skips the Unselect in Init, hides BattleFrameObj and makes
    /// SetTargetValue snap the bar.
    /// </summary>
    public enum UseType
    {
        abilityTray,
        abilityPopup,
        staticDisplay
    }

    public UITweenController AbilityReadyShowTween;
    public UITweenController AbilityReadyHideTween;
    public UITweenController AbilityReadyShowTween_AbilityPopup;
    public UITweenController AbilityReadyHideTween_AbilityPopup;
    public UITweenController AbilityUseTween;
    public UITweenController AbilityDepletedTween;
    public UITweenController CollapseUpTween;
    public UITweenController CollapseDownTween;
    public UITweenController ExpandFromUpTween;
    public UITweenController ExpandFromDownTween;
    public UITweenController PointerExtendTween;
    public UITweenController PointerRetractTween;
    public UITweenController      ExpandAndShiftTween;
    public UITweenController      CollapseDownShiftBackTween;
    public UITweenController      ShiftBackTween;

    public Transform AbilityReadyGroup;
    public Transform abilityChargeGroup_HighRes;
    public Transform abilityChargeGroup_LowRes;
    public UITweenController AbilityChargeTween;
    public Image[] AbilityChargeImages;

    public Image GemOutlineImage;
    public Image GemIconImage;
    public Image[] AdditionalImagesToColor;
    public Image[] PlayerColorImages;
    public Image[] ShowWhenReadyImages;
    public Color playerColor;
    public Color enemyColor;

    public AbilityState Ability;
    public int Slot;
    public Image FillBar;
    public GameObject NotAvailableGroup;
    public Material NotReadyAbilityMaterial;
    public AudioClip AbilityUseSound;
    public AudioClip clickSound = null;

    private bool forAbilityPopup
    {
        get
        {
            return useType == UseType.abilityPopup;
        }
    }
    
    /// <summary>
    /// Looked up from UIManager on every access rather than cached; Init uses it as the parent of
    /// the tooltip object.
    /// </summary>
    private AbilityPopupController mAbilityPopop
    {
        get
        {
            return MisaFen.Singleton<UIManager>.Instance.TryGetScreen<AbilityPopupController>();
        }
    }
    
    /// <summary>
    /// Charge needed for a full bar; Init sets it from GetLinkBasedCost, and the bar shows
    /// displayed/threshold, so 3 of 4 gives 0.75.
    /// </summary>
    public float  FillThreshold;

    public Button button;
    public UITweenController showHighlightTween;
    public UITweenController hideHighlightTween;

    public Image AbilityIconImage;
    public Image AbilityMoveImage;
    public Image[] AbilityFrameDits;
    public Image BGImage;
    [Range(0,1)] public float BGDimAmount;

    public GameObject BattleFrameObj;
    [SerializeField]
    private GameObject MoveLevelObj;
    [SerializeField]
    private LORNETIATextMeshProUGUI MoveLevelText;

    public UITweenController[] DisplacedTweensForBattle;

    public Transform TooltipRoot;
    public LORNETIATextMeshProUGUI TooltipText;
    public UITweenController ShowTooltipTween;
    public UITweenController HideTooltipTween;

    public AnimationCurve useTileJumpCurve;
    /// <summary>
    /// Starts as abilityTray and is replaced by the value passed to Init.
    /// </summary>
    UseType useType = UseType.abilityTray;

    int playerIndex;
    /// <summary>
    /// -1 means no state has been applied yet, so the first Select or Unselect always plays its
    /// highlight tween; afterwards 1 is selected and 0 unselected.
    /// </summary>
    private int selected = -1;
    /// <summary>
    /// Same scheme as selected: -1 forces the next UpdateAbilityReady to play either the show or
    /// the hide tween.
    /// </summary>
    private int abilityReady = -1;
    bool toolTipShown;
    GameObject tooltipObj;

    /// <summary>
    /// Castability and usability last applied by Update, so the tile is recolored only when one of
    /// them changes.
    /// </summary>
    bool abilityTrayReady;
    bool abilityCanBeUsed;

    bool enableButton;

    UIButtonScale buttonScaler;
	public Transform FlyingTarget;

    private UITweener[] tweens;
    /// <summary>
    /// Delay already added to the battle tweens, so the next displacement adds only the difference.
    /// </summary>
    private float mDisplaceTime;

    /// <summary>
    /// Charge the bar is heading to, clamped to 0..FillThreshold by SetTargetValue.
    /// </summary>
    private float mTargetValue;
    /// <summary>
    /// Charge currently drawn; Update steps it toward mTargetValue, and CanBeUsed reads this value
    /// rather than the target.
    /// </summary>
    private float mDisplayedValue;

    /// <summary>
    /// True once the user tray's ready-show tween has played, so show and hide each fire once per
    /// transition instead of every frame.
    /// </summary>
    bool mIsWaitingTrigger = false;
    
    void Start()
    {
        if(button != null)
        {
            button.onClick.AddListener(OnAbilityButtonPressed);
        }
    }

    /// <summary>
    /// The tooltip object is parented under the popup screen, not this tile, so it would outlive
    /// the tile unless destroyed here.
    /// </summary>
    private void OnDestroy()
    {
        if(tooltipObj != null)
        {
            GameObject.Destroy(tooltipObj);
            tooltipObj = null;
        }
    }

    /// <summary>
    /// Resets readiness to -1 and snaps the highlight off for non-static tiles, then applies slot,
    /// tooltip, tween delays and all ability-driven colors and sprites.
    /// </summary>
    public void Init(AbilityState ability, int slot, int playerindex, bool enableButton = false, UseType useType = UseType.abilityTray)
    {
        playerIndex = playerindex;        
        this.enableButton = enableButton;
        this.Ability = ability;
        this.abilityReady = -1;
        this.useType = useType;
        if(useType != UseType.staticDisplay)
        {
            Unselect(false);
        }
        this.Slot = slot;

        if (forAbilityPopup)
        {
            // Runs once per tile because tooltipObj is kept; TooltipRoot moves under a new object
            // on the popup screen with its world position kept, so it can draw above other tiles.
            if (TooltipRoot != null && tooltipObj == null)
            {
                GameObject tooltip = new GameObject();
                tooltip.name = this.gameObject.name + "_ToolTip";
                tooltip.transform.parent = mAbilityPopop.transform;
                tooltip.transform.localScale = Vector3.one;
                tooltip.transform.localPosition = Vector3.zero;
                tooltip.transform.localEulerAngles = Vector3.one;
                TooltipRoot.SetParent(tooltip.transform, true);
                tooltipObj = tooltip;
            }
        }

        // Must follow the Slot assignment above, since the delay is computed from Slot.
        DisplaceDisplayAnimations();

        
        // With no ability the state reset above still happens but colors, sprites and the fill bar
        // keep their previous values.
        if (Ability == null)
        {
            return;
        }
        // The int cast truncates, so 2.7 filled becomes 2; target and displayed start equal so
        // Update does not animate from an old value.
        this.mTargetValue = mDisplayedValue = (int)Ability.CostFilled;


        FillThreshold = this.Ability.GetLinkBasedCost(); 

        {
            // The group picked here is the one destroyed: low-end devices lose the high-res group,
            // others lose the low-res group.
            Transform chargeGroup = KFFLODManager.IsLowEndDevice() ? this.abilityChargeGroup_HighRes : this.abilityChargeGroup_LowRes;
            if (chargeGroup != null)
            {
                GameObject.Destroy(chargeGroup.gameObject);
            }

            if (AbilityReadyGroup != null)
            {
                Image[] bgImages = AbilityReadyGroup.GetComponentsInChildren<Image>(true);
                foreach (Image bg in bgImages)
                {
                    // Checked per image, so with no Form none of the ready-group images is
                    // recolored.
                    if (Ability.Item.Form == null) { continue; }
                    
                    bg.color = Singleton<SharedSpritesHolder>.Instance.GetGemColor(ability.Item.Form.CType);
                }
            }

            // A zero threshold gives an empty bar instead of a division by zero.
            float fillAmount = (FillThreshold != 0.0f) ? (mDisplayedValue / FillThreshold) : 0.0f;

            if (forAbilityPopup)
            {
                // Popup tiles that cannot be used yet get the desaturating material; CanBeUsed
                // sees the displayed value just set above.
                AbilityMoveImage.material = CanBeUsed() ? null : NotReadyAbilityMaterial;
            }
            
            // Without a Form the move image keeps its own color, and that color is copied to the
            // icon and the other tinted images.
            Color c = (Ability.Item.Form != null) ? Singleton<SharedSpritesHolder>.Instance.GetGemColor(Ability.Item.Form.CType) : AbilityMoveImage.color;
            AbilityMoveImage.color = c;
            AbilityIconImage.color = c;

            if (Ability.Item.Form != null && !string.IsNullOrEmpty(Ability.Item.Form.MoveCardIconTexture))
            {
                AbilityIconImage.sprite = MisaFen.LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(Ability.Item.Form.MoveCardIconTexture, typeof(Sprite)) as Sprite;
            }

            if (GemOutlineImage != null && Ability.Item.Form != null)
            {
                GemOutlineImage.sprite = Singleton<SharedSpritesHolder>.Instance.GetGemOutlineIconSprite(Ability.Item.Form.CType);
            }

            if (GemIconImage != null && Ability.Item.Form != null)
            {
                GemIconImage.sprite = Singleton<SharedSpritesHolder>.Instance.GetGemFillIconSprite(Ability.Item.Form.CType);
            }

            foreach (Image image in AdditionalImagesToColor)
            {
                if (image != null)
                {
                    image.color = c;
                }
            }

            if (BGImage != null)
            {
                // Darkens the gem color by BGDimAmount, e.g. 0.25 turns (1, 0.8, 0.4) into (0.25,
                // 0.2, 0.1); alpha becomes 1.
                BGImage.color = new Color(c.r*BGDimAmount, c.g*BGDimAmount, c.b*BGDimAmount);
            }
            
            foreach(Image img in PlayerColorImages)
            {
                if(img != null)
                {
                   // Index equal to PlayerType.User gets playerColor; every other index gets
                   // enemyColor.
                   img.color = (playerIndex == (int)PlayerType.User) ? playerColor : enemyColor;
                }
            }

            if (FillBar != null)
            {
                FillBar.fillAmount = fillAmount;
            }
            
            if(BattleFrameObj != null)
            {
                BattleFrameObj.SetActive(!(this.useType == UseType.staticDisplay));
            }

            if (Ability.Item.Form != null)
            {
                Color col = Ability.Item.Form.GetGemColor();
                // Unusable popup tiles get the bar color at half brightness with alpha unchanged.
                if (forAbilityPopup && !CanBeUsed())
                {
                    col.r = col.r * 0.5f;
                    col.g = col.g * 0.5f;
                    col.b = col.b * 0.5f;
                }
                FillBar.color = col;
            }
            
            FillBar.gameObject.SetActive(true);

            if (buttonScaler == null)
            {
                buttonScaler = GetComponentInChildren<UIButtonScale>();
            }

            // Enabling turns the button on; otherwise only the scale effect is switched off and
            // the button keeps its current enabled state.
            if (enableButton)
            {
                if (button != null)
                {
                    button.enabled = true;
                }
            }
            else
            {
                if (buttonScaler != null)
                {
                    buttonScaler.enabled = false;
                }
            }
        }
    }

    void DisplaceDisplayAnimations()
    {
        // Each slot delays its battle tweens by a further 0.2 seconds, so slot 0 gets 0, slot 3
        // gets 0.6, and the tiles animate in a cascade. Only the change from the displacement
        // applied by the previous Init is added, so calling Init again keeps the same delays.
        float displaceTime = (this.Slot * 2.0f / 10.0f);
            
        for(int i=0;i<DisplacedTweensForBattle.Length;i++)
        {
            tweens = DisplacedTweensForBattle[i].gameObject.GetComponents<UITweener>();

            foreach (var tween in tweens)
            {
                tween.delay += displaceTime - mDisplaceTime;
            }
        }
        // Remembered for the next call, e.g. moving from slot 1 to slot 3 adds 0.4 to every delay
        // rather than 0.6.
        mDisplaceTime = displaceTime;
    }

    public void ShowMoveLevel()
    {
        if(MoveLevelObj != null && MoveLevelText != null)
        {
            MoveLevelObj.SetActive(true);
            MoveLevelText.text = Ability.Item.AbilityLevel.ToString();
        }
    }

    /// <summary>
    /// A tile with no ability plays the error sound; otherwise the HUD handles the press by slot
    /// index.
    /// </summary>
    public void OnAbilityButtonPressed()
    {
        if (Ability == null)
        {
            MisaFen.Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
        }
        else
        {
            Singleton<BattleHudController>.Instance.OnClickAbility(Slot);
        }
    }
    
    /// <summary>
    /// The highlight tween plays only when the state changes; without animation it is played and
    /// ended at once to jump to its final pose. Readiness is re-evaluated on every call.
    /// </summary>
    public void Select(bool animate)
    {
        if (selected != 1)
        {
            selected = 1;
            if (showHighlightTween != null)
		    {
                showHighlightTween.Play();
                if (!animate)
                {
                    showHighlightTween.End();
                }
            }
        }
        UpdateAbilityReady(animate);
    }

    public void Unselect(bool animate)
    {
        if (selected != 0)
        {
            selected = 0;
            if (hideHighlightTween != null)
		    {
                hideHighlightTween.Play();
                if (!animate)
                {
                    hideHighlightTween.End();
                }
            }
        }
        UpdateAbilityReady(animate);
    }

    /// <summary>
    /// Only popup tiles react: they show the ready tween when both selected and usable, and hide it
    /// otherwise, playing a tween only when that result changes.
    /// </summary>
    void UpdateAbilityReady(bool animate)
    {
        if (forAbilityPopup)
        {
            int newAbilityReady = (selected == 1 && CanBeUsed()) ? 1 : 0;
            if (abilityReady != newAbilityReady)
            {
                abilityReady = newAbilityReady;
                if (abilityReady != 0)
                {
                    AbilityReadyShowTween_AbilityPopup.Play();
                    if (!animate)
                    {
                        AbilityReadyShowTween_AbilityPopup.End();
                    }
                }
                else
                {
                    AbilityReadyHideTween_AbilityPopup.Play();
                    if (!animate)
                    {
                        AbilityReadyHideTween_AbilityPopup.End();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clamps to 0..FillThreshold, e.g. with threshold 4 a value of 6 becomes 4 and -1 becomes 0.
    /// Static displays draw it at once; other modes let Update animate toward it.
    /// </summary>
    public void SetTargetValue(float val)
    {
        mTargetValue = val;
        mTargetValue = Mathf.Max(mTargetValue, 0);
        mTargetValue = Mathf.Min(mTargetValue, FillThreshold);

        if(useType == UseType.staticDisplay)
        {
            mDisplayedValue = mTargetValue;
            FillBar.fillAmount = mDisplayedValue/FillThreshold;
        }
    }

    /// <summary>
    /// Goes through SetTargetValue so the clamp holds, e.g. target 3 minus 5 gives 0.
    /// </summary>
    public void DecrementTargetValue(float val)
    {
        SetTargetValue(mTargetValue - val);
    }

    void SetWaitingFalse()
    {
        mIsWaitingTrigger = false;
    }

    /// <summary>
    /// parentRect is found lazily from the parent; parentSibling is refreshed every frame from the
    /// parent's sibling index for other code to read.
    /// </summary>
    public RectTransform parentRect;
    public int parentSibling;
    void Update()
    {
        if(parentRect == null)
        {
            parentRect = base.transform.parent.GetComponent<RectTransform>();
        }

        if(parentRect != null)
        {
            parentSibling = parentRect.GetSiblingIndex();
        }

        // Steps the displayed charge toward the target at the HUD's FillBarTickSpeed, three times
        // faster when draining than when filling.
        if (FillBar != null && mDisplayedValue != mTargetValue)
        {
            float fillTickSpeed = Singleton<BattleHudController>.Instance.FillBarTickSpeed;
            if (mDisplayedValue > mTargetValue)
            {
                fillTickSpeed *= 3.0f;
            }
            mDisplayedValue = UnityExtensions.TickTowards(mDisplayedValue, mTargetValue, fillTickSpeed);
            FillBar.fillAmount = mDisplayedValue / FillThreshold;
        }

        // Stays true except for the user's tray tile, which is the only case that checks pinned
        // and submission state.
        bool abilityCanCast = true;
        bool newCanBeUsed = CanBeUsed();

        if(useType == UseType.abilityTray && playerIndex == (int)PlayerType.User)
        {
            PlayerState state = null;
            if (Singleton<WPGame>.Instance != null)
            {
                if(Singleton<WPGame>.Instance.Players != null && playerIndex >= 0 
                && playerIndex < Singleton<WPGame>.Instance.Players.Length)
                {
                    state = Singleton<WPGame>.Instance.Players[playerIndex];;
                }
            }

            // Plays the ready-show tween once when the tile becomes usable and the hide tween once
            // when it stops, using mIsWaitingTrigger to remember which ran last.
            if(newCanBeUsed && !mIsWaitingTrigger)
            {
                AbilityReadyShowTween.Play();
                mIsWaitingTrigger = true;
            }
            else if(!newCanBeUsed && mIsWaitingTrigger)
            {
                AbilityReadyHideTween.Play();
                mIsWaitingTrigger = false;
            }

            // With no player state found the ability counts as not castable.
            abilityCanCast = (state != null && state.pinned == false && state.inSubmission == false);
        }
        
        if (useType == UseType.abilityTray || useType == UseType.staticDisplay)
        {
            // Both flags unchanged means nothing to redraw this frame.
            if (abilityTrayReady == abilityCanCast && abilityCanBeUsed == newCanBeUsed) { } else
            {
                // Returns before caching the flags, so the recolor is attempted again next frame.
                if (Ability == null || Ability.Item == null || Ability.Item.Form == null)
                {
                    return;
                }
                abilityTrayReady = abilityCanCast;
                abilityCanBeUsed = newCanBeUsed;
                Color c = Ability.Item.Form.GetGemColor();

                if (AbilityIconImage != null)
                {
                    // White when castable and charged, gem color when castable but not charged,
                    // grey when pinned or in submission; the grey case also gets the desaturating
                    // material.
                    AbilityIconImage.color = (abilityCanCast == true) ? ((newCanBeUsed == true) ? Color.white : c) : Color.grey;
                    AbilityIconImage.material = (abilityCanCast == true) ? null : NotReadyAbilityMaterial;
                }

                foreach(Image img in ShowWhenReadyImages)
                {
                    if(img != null)
                    {
                        img.gameObject.SetActive(newCanBeUsed);
                    }
                }

                if (Ability != null && Ability.Item != null && Ability.Item.Form != null)
                {
                    Color col = c;
                    // Pinned or submitted players see the bar at half brightness.
                    if (!abilityCanCast)
                    {
                        col.r = col.r * 0.5f;
                        col.g = col.g * 0.5f;
                        col.b = col.b * 0.5f;
                    }
                    FillBar.color = col;
                }

                Color frameColor = c;
                // Frame dots use the gem color only when the ability is both castable and usable;
                // otherwise they take a fixed HTML color.
                if (!abilityCanCast || !newCanBeUsed)
                {
                    ColorUtility.TryParseHtmlString("#4D73EA95", out frameColor);
                }
                foreach (Image img in AbilityFrameDits)
                {
                    if (img != null)
                    {
                        img.color = frameColor;
                    }
                } 
                
            }
        }
    }

    /// <summary>
    /// Only the target drops to zero, so Update drains the bar at triple speed unless
    /// snapMeterToZero empties it immediately.
    /// </summary>
    public void Use(bool snapMeterToZero = false)
    {
        mTargetValue = 0.0f;
        if (snapMeterToZero)
        {
            mDisplayedValue = 0.0f;
            FillBar.fillAmount = 0.0f;
        }
    }

    /// <summary>
    /// Needs a full displayed bar, the ability's own CanBeUsed, a player index of 0 or 1 and that
    /// player's eligibility; displayed 3 of 4 gives 0.75 and returns false, and a zero threshold
    /// always returns false.
    /// </summary>
    public bool CanBeUsed()
    {
        if (Ability != null && Ability.Item != null )
        {
            bool abilityCanCast = Ability.CanBeUsed();
            bool playerCanCast = ((playerIndex >= 0) && (playerIndex < 2) && (Singleton<WPGame>.Instance.Players[playerIndex].IsAbilityEligible(Ability)));

            float fillAmount = (FillThreshold != 0.0f) ? (mDisplayedValue / FillThreshold) : 0.0f;
            if (fillAmount < 1.0f || !abilityCanCast)
            {
                return false;
            }
            
            return playerCanCast;
        }
        return false;
    }

    /// <summary>
    /// Acts only on a change of state; showing uses the inline tooltip when its tween and text
    /// exist, otherwise a popup message, and hiding just plays the hide tween if there is one.
    /// </summary>
    public void ShowToolTip(bool show)
    {
        if (toolTipShown != show)
        {
            toolTipShown = show;
            if (show)
            {
                if (ShowTooltipTween != null && TooltipText != null)
                {
                    TooltipText.text = LORNETIALocalization.Get("!!CANT_USE_ABILITY_WHEN_PINNED_OR_SUBMITTED");
                    ShowTooltipTween.Play();
                }
                else
                {
                    MisaFen.Singleton<SimplePopupController>.Instance.ShowMessage(string.Empty, LORNETIALocalization.Get("!!CANT_USE_ABILITY_WHEN_PINNED_OR_SUBMITTED"));
                }
            }
            else
            {
                if (HideTooltipTween != null)
                {
                    HideTooltipTween.Play();
                }
            }
        }
    }

    /// <summary>
    /// Coroutine: sets NotReadyAbilityMaterial's _Saturation to 1, waits 0.3 s only if
    /// AbilityUseTween exists, then over 0.3 s drains the bar and lerps saturation back to its
    /// starting value, waits 0.35 s and invokes the callback. The material itself is changed, so
    /// every image using it changes too.
    /// </summary>
    public IEnumerator PlayUseAnimation(System.Action callback = null, bool isOpponent = false)
    {
        float animLength = 0.3f;
        float animDelay = 0.3f;
        
        Material desatMat = NotReadyAbilityMaterial;
        float targetDesat = desatMat.GetFloat("_Saturation");

        // set material to inactive color / desaturation
        desatMat.SetFloat("_Saturation", 1f);

        if (AbilityUseTween != null)
        {
            AbilityUseTween.Play();
            MisaFen.Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(AbilityUseSound, false);

            float waitTime = 0.0f;
            while (waitTime <= animDelay)
            {
                waitTime += Time.deltaTime;
                yield return null;
            }
        }

        float elapsedTime = 0.0f;

        while (elapsedTime <= animLength)
        {
            elapsedTime += Time.deltaTime;
            FillBar.fillAmount = 1 - (elapsedTime) / animLength;
            desatMat.SetFloat("_Saturation", Mathf.Lerp(1, (float)targetDesat, (float)(elapsedTime) / animLength));

            yield return null;
        }

        yield return new WaitForSeconds(0.35f);

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Expanding picks ShiftBackTween for a shifted user tile, ExpandFromDownTween for an unshifted
    /// user tile and ExpandFromUpTween for the opponent; collapsing picks CollapseDownTween or
    /// CollapseUpTween. The button is off while collapsed and comes back when the expand tween
    /// finishes.
    /// </summary>
    public void ExpandTile(bool expand, bool animate = true)
    {
        UITweenController tween = expand ?
            playerIndex == (int)PlayerType.User ?
                (isExpandShifted ? ShiftBackTween : ExpandFromDownTween)
                : ExpandFromUpTween
            : playerIndex == (int)PlayerType.User ? CollapseDownTween : CollapseUpTween;

        if(!expand)
        {
            ToggleButton(false);
        }
        // Cleared on every call, so a shifted tile is treated as unshifted afterwards whichever
        // tween ran.
        isExpandShifted = false;
        if (tween != null)
        {
            if(expand)
            {
                tween.PlayWithCallback(new EventDelegate.Callback(() =>
                {
                    ToggleButton(true);
                }), true);
            }
            else
            {
                tween.Play();
            }

            // Without animation the tween is forced to its end state in the same frame.
            if (!animate)
            {
                tween.ForceEnd();
            }
        }
    }

    public bool isExpandShifted { get; private set; } = false;
    /// <summary>
    /// User tiles only, and a call asking for the current shifted state does nothing; collapsing
    /// turns the button off and expanding turns it back on when its tween ends.
    /// </summary>
    public void ExpandAndShift(bool expand, bool animate = true)
    {
        if(playerIndex != (int)PlayerType.User || isExpandShifted == expand)
        {
            return;
        }
        isExpandShifted = expand;
        UITweenController tween = null;
        if(expand)
        {
            tween = ExpandAndShiftTween;
        }
        else
        {
            tween = CollapseDownShiftBackTween;
            ToggleButton(false);
        }

        if(tween != null)
        {
            if(expand)
            {
                tween.PlayWithCallback(new EventDelegate.Callback(() =>
                {
                    ToggleButton(true);
                }), true);
            }
            else
            {
                tween.Play();
            }
            if(!animate)
            {
                tween.ForceEnd();
            }
        }
    }

    /// <summary>
    /// Does nothing on tiles initialized without enableButton, so their button keeps the state Init
    /// left it in.
    /// </summary>
    void ToggleButton(bool enable)
    {
        if(!enableButton)
        {
            return;
        }

        if (button != null)
        {
            button.enabled = enable;
        }

        if (buttonScaler != null)
        {
            buttonScaler.enabled = enable;
        }
    }

    /// <summary>
    /// Checks only the two expand tweens; collapse and shift tweens are not counted.
    /// </summary>
    public bool IsExpandTweenPlaying()
    {
        return (ExpandFromDownTween != null && ExpandFromDownTween.AnyTweenPlaying()) ||
               (ExpandFromUpTween != null && ExpandFromUpTween.AnyTweenPlaying());
    }

    /// <summary>
    /// Null until the first ExtendTile, so the first call always plays a tween even when asking for
    /// the retracted state.
    /// </summary>
    public bool? isExtended { get; private set; } = null;
    public void ExtendTile(bool extend, bool animate = true)
    {
        if (isExtended == extend && isExtended != null)
        {
            return;
        }
        isExtended = extend;
        UITweenController tween = extend ? PointerExtendTween : PointerRetractTween;
        if (tween != null)
        {
            tween.Play();
            if (!animate)
            {
                tween.ForceEnd();
            }
        }
    }

    /// <summary>
    /// True while either the pointer extend or the pointer retract tween is running.
    /// </summary>
    public bool IsExtendTweenPlaying()
    {
        return (PointerExtendTween != null && PointerExtendTween.AnyTweenPlaying()) ||
               (PointerRetractTween != null && PointerRetractTween.AnyTweenPlaying());
    }
}
