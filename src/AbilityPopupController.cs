/*
 * Shows a battle popup listing one player's abilities as tiles, picks the fullest one, and lets a
 * human player fire the selected ability. Pushing the screen with a player type in its ScreenInfo
 * calls Populate. Populate builds or reuses a tile per ability slot, opens the display through
 * Show(true) and presses the tile closest to full. Tiles then report selection back through
 * SetSelectedTile. Show toggles audio filtering, the fight fade and the hide tween. The shared
 * flags shown, usingAbility and mIsHideTweenDone block repeated toggles, block input during a use
 * and drive the wait for the tween to end. The use button starts a coroutine that hides the popup,
 * hands off to the battle HUD and pops the screen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LORNETIA;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class AbilityPopupController : UIScreen
{
    /// <summary>
    /// Reads the display root's own active flag, so it can differ from the shown field, which Show
    /// tracks separately.
    /// </summary>
    public bool AbilityDisplayOpen { get { return AbilityDisplayRoot.activeSelf; } }

    /// <summary>
    /// Tile that is currently highlighted; only SetSelectedTile writes it, and
    /// TriggerAbilityUseEffect plays its use animation.
    /// </summary>
    public AbilityFillTileScript selectedTile { get; private set; }

    public UITweenController HideTween;

    public LORNETIATextMeshProUGUI MoveName;
    public Image MoveNameBackground;
    public Image MoveNameForeground;
    public Image MoveNameBar;
    public LORNETIATextMeshProUGUI MoveDesc;
    public LORNETIATextMeshProUGUI MoveCost;
    public Image FillBar;
    public Image GemIcon;

    public GameObject UseButton;
    public GameObject CantUseGroup;
    public GameObject NotReadyGroup;

    public GameObject AbilityDisplayRoot;

    public Transform[] CardSpawnPoints;
    public GameObject MoveTilePrefab;

    /// <summary>
    /// Holds one tile object per ability slot, created on first need and reused across Populate
    /// calls; its five entries bound the slot indexes Populate can use.
    /// </summary>
    private GameObject[] mTileObjects = new GameObject[5];

    /// <summary>
    /// The player's AbilitySet list as assigned in Populate; slot indexes into it match tile
    /// indexes and the battle HUD's SelectedSlot.
    /// </summary>
    public List<AbilityState> CurrentCards;

    private bool shown;
    /// <summary>
    /// Set once a use starts; it blocks further use clicks and selection changes until the next
    /// Populate clears it.
    /// </summary>
    private bool usingAbility;

    List<AbilityFillTileScript> tileScripts = new List<AbilityFillTileScript>();

    /// <summary>
    /// Player whose abilities are shown; Populate sets it and UpdateCardInfo and SetSelectedTile
    /// read it.
    /// </summary>
    PlayerType player;

    public AudioClip gaspSound;
    public AudioClip clickSound;
    public AudioClip clickSound2;

    public float musicFilter;
    public float sfxFilter;
    public AudioMixer masterMixer;

    public float filterSpeed;

    /// <summary>
    /// Screen name that AbilityTrayScript queues to push this popup.
    /// </summary>
    public const string prefabName = "battle_ability_popup";
    /// <summary>
    /// ScreenInfo key under which the pusher stores the PlayerType that PushRoutine reads.
    /// </summary>
    public const string playerType = "playerType";

    public override void Setup()
    {
        
    }


    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        // Registers Hide as the back-button call before populating; CloseScreen removes it again.
        Singleton<BackButtonManager>.Instance.AddBackCall(Hide);

        var player = info.TryGet<PlayerType>(playerType);

        Populate(player);

        return base.PushRoutine(info);
    }

    public override IEnumerator PopRoutine()
    {
        return base.PopRoutine();
    }

    void Start()
    {
        // Replaces the serialized tile prefab with the prefab manager's version, which Populate
        // then instantiates.
        MoveTilePrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(MoveTilePrefab) as GameObject;
    }

    public override void CloseScreen()
    {
        // Only removes the back call when a manager instance exists, so closing still works
        // without one.
        if (Singleton<BackButtonManager>.HasInstance)
        {
            Singleton<BackButtonManager>.Instance.RemoveBackCall(Hide);
        }

        base.CloseScreen();
    }

    /// <summary>
    /// Set by SetHideTweenDone when the hide tween finishes; TriggerAbilityUseEffect clears it and
    /// then waits for it.
    /// </summary>
    private bool mIsHideTweenDone = false;

    /// <summary>
    /// Rebuilds the tile row for the given player and returns true if at least one ability slot is
    /// non-null. usingAbility is cleared before SetSelectedTile(null) so the deselect is not
    /// ignored, and ResetCardInfo blanks the panel and sets the HUD's SelectedSlot to -1.
    /// </summary>
    public bool Populate(PlayerType player)
    {
        usingAbility = false;

        SetSelectedTile(null, true);

        tileScripts.Clear();

        var added = 0;

        ResetCardInfo();

        Singleton<BattleHudController>.Instance.AbilityPopupShowingPlayer = Singleton<WPGame>.Instance.Players[(int)player];

        this.player = player;
        CurrentCards = Singleton<WPGame>.Instance.Players[(int)player].AbilitySet;

        // Slot i uses CardSpawnPoints[i] and mTileObjects[i], so the ability set must not have
        // more entries than either array. A null slot hides any tile left over from an earlier
        // call, and only non-null slots count toward added.
        for (int i = 0; i < CurrentCards.Count; i++)
        {
            var ability = CurrentCards[i];
            if (ability != null)
            {
                if (mTileObjects[i] == null)
                {
                    mTileObjects[i] = CardSpawnPoints[i].InstantiateAsChild(MoveTilePrefab);
                }
                else
                {
                    mTileObjects[i].SetActive(true);
                }
                // A tile without an AbilityFillTileScript still counts as added but is left out of
                // tileScripts.
                var card = mTileObjects[i].GetComponent<AbilityFillTileScript>();
                if (card != null)
                {
                    card.Init(CurrentCards[i], i, (int)player, true, AbilityFillTileScript.UseType.abilityPopup);
                    card.ShowMoveLevel();
                    tileScripts.Add(card);
                }
                ++added;
            }
            else
            {
                if (mTileObjects[i] != null)
                {
                    mTileObjects[i].SetActive(false);
                }
            }
        }

        if (added > 0)
        {
            Show(true);
            if (tileScripts != null && tileScripts.Count > 0)
            {
                //find the ability with the highest percentfilled
                int maxCostFilled = 0;
                // Picks by the ratio CostFilled over GetMaxFillAmount; for example, 3 of 6 (0.5)
                // and 4 of 5 (0.8) select index 1. The strict comparison keeps the earlier tile on
                // ties, and if no ratio is above zero the index stays 0, so the first tile is
                // pressed.
                float highestCostPercent = 0;
                for (int i = 0; i < tileScripts.Count; i++)
                {
                    if (tileScripts[i] != null && tileScripts[i].Ability != null)
                    {
                        int abilityThreshold = tileScripts[i].Ability.GetMaxFillAmount();
                        // Abilities with a zero or negative maximum are skipped, which avoids
                        // dividing by zero.
                        if (abilityThreshold > 0)
                        {
                            float currentCostPercent = (float)tileScripts[i].Ability.CostFilled / abilityThreshold;
                            if (currentCostPercent > highestCostPercent)
                            {
                                highestCostPercent = currentCostPercent;
                                maxCostFilled = i;
                            }
                        }
                    }
                }

                if (maxCostFilled >= 0 && maxCostFilled < tileScripts.Count && tileScripts[maxCostFilled] != null)
                {
                    // Presses the chosen tile as if it had been tapped.
                    tileScripts[maxCostFilled].OnAbilityButtonPressed();
                }
            }
        }

        return added > 0;
    }

    /// <summary>
    /// Fills the card panel from CurrentCards[slot]; a null slot leaves the panel unchanged. The
    /// charge line shows CostFilled over GetLinkBasedCost, for example "3/6" after the localized
    /// label.
    /// </summary>
    public void UpdateCardInfo(int slot)
    {
        AbilityState moveCard = CurrentCards[slot];
        if (moveCard != null)
        {
            MoveName.text = moveCard.Item.Form.Name + " " + LORNETIALocalization.Get("!!LV") + moveCard.Item.AbilityLevel;
            string moveDescString = string.Empty;
            // Boosts are looked up for this player and their wrestler's group ID, then fed into
            // the preview description.
            var ssid = Singleton<WPGame>.Instance.Players[(int)player].Wrestler.Form.SSGroup.ID;
            var buffs = Singleton<BoostController>.Instance.GetCurrentBuffsInBattle((int)player, ssid);
            moveDescString = moveCard.Item.GetParsedPreviewDescriptionR15(buffs);
            
            MoveDesc.text = moveDescString;

            var sb = new StringBuilder();
            sb.Append(LORNETIALocalization.Get("!!GEM_MOD_CHARGE"));
            sb.Append(": ");
            sb.Append(moveCard.CostFilled.ToString());
            sb.Append("/");
            sb.Append(moveCard.GetLinkBasedCost().ToString());

            MoveCost.text = sb.ToString();

            if (!Singleton<WPGame>.Instance.CurrentPlayer.CanUseAbility(moveCard))
            {
                UseButton.SetActive(false);
            }

            // Button groups: a human whose ability can be used sees the use button, plus the
            // can't-use group when the current player is not eligible. A human whose ability is
            // not ready sees only the not-ready group. For a non-human player all three stay
            // hidden.
            bool canBeUsed = moveCard.CanBeUsed();
            bool isEligible = Singleton<WPGame>.Instance.CurrentPlayer.IsAbilityEligible(moveCard);
            bool isHuman = Singleton<WPGame>.Instance.IsHuman((int)player);

            UseButton.SetActive(isHuman && canBeUsed);
            NotReadyGroup.SetActive(isHuman && !canBeUsed);
            CantUseGroup.SetActive(isHuman && !isEligible && canBeUsed);

            MoveNameBackground.color = moveCard.Item.Form.GetGemColor();
            MoveNameBar.color = MoveNameBackground.color;

            // The gem icon comes from the gem data for the ability form's type, whose block color
            // picks the shared sprite.
            GemData gd;
            gd = DataManager<GemDataManager,GemData>.Instance.GetDataByGemType(moveCard.Item.Form.CType);
            Sprite iconGemSprite = Singleton<SharedSpritesHolder>.Instance.GetIconGemSprite(gd.BlockColor);
            GemIcon.sprite = iconGemSprite;
        }
    }

    /// <summary>
    /// Blanks the card panel to grey, hides every button group and sets the HUD's SelectedSlot to
    /// -1.
    /// </summary>
    private void ResetCardInfo()
    {
        MoveName.text = string.Empty;
        MoveDesc.text = string.Empty;
        MoveCost.text = string.Empty;
        UseButton.SetActive(false);
        CantUseGroup.SetActive(false);
        NotReadyGroup.SetActive(false);
        GemIcon.sprite = null;
        Singleton<BattleHudController>.Instance.SelectedSlot = -1;
        MoveNameBackground.color = Color.grey;
        MoveNameBar.color = MoveNameBackground.color;
    }

    /// <summary>
    /// Refreshes overlays on MoveTileScript components under this object; GetComponentsInChildren
    /// skips inactive objects by default.
    /// </summary>
    public void RefreshOverlayForAll()
    {
        var tiles = GetComponentsInChildren<MoveTileScript>();
        foreach (var tile in tiles)
        {
            tile.RefreshOverlay();
        }
    }

    /// <summary>
    /// Acts only on the first valid click. The ability in the HUD's SelectedSlot must exist, be
    /// usable and be eligible for the current player, which a visible use button alone does not
    /// guarantee.
    /// </summary>
    public void OnClickUseButton()
    {
        if (usingAbility)
        {
            return;
        }

        AbilityState ability = CurrentCards[Singleton<BattleHudController>.Instance.SelectedSlot];

        if (ability != null &&
            ability.CanBeUsed() &&
            Singleton<WPGame>.Instance.CurrentPlayer.IsAbilityEligible(ability))
        {
            usingAbility = true;

            StartCoroutine(TriggerAbilityUseEffect());

            Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound2);
            WPAnalyticsManager.Instance.AddBattlePlayerMovesUsed();
        }
    }

    /// <summary>
    /// Step order matters: the done flag is cleared before Show(false) starts the hide tween, so a
    /// flag left from an earlier hide cannot end the wait early. After a 0.6 second head start for
    /// the use animation, the popup hides and the loop waits for the tween callback. The HUD then
    /// runs the active ability sequence, and one frame later the screen stack is queued to clear.
    /// </summary>
    private IEnumerator TriggerAbilityUseEffect()
    {
        StartCoroutine(selectedTile.PlayUseAnimation());

        mIsHideTweenDone = false;

        yield return new WaitForSeconds(0.6f);

        Show(false);

        while (!mIsHideTweenDone)
        {
            yield return null;
        }

        tileScripts.Clear();

        Singleton<BattleHudController>.Instance.TriggerActiveAbilitySequence();

        yield return null;

        Singleton<UIManager>.Instance.QueuePopToClearStack();
    }

    private void SetHideTweenDone()
    {
        mIsHideTweenDone = true;
    }

    /// <summary>
    /// Does nothing while any tutorial is active; otherwise it works like Hide and also plays the
    /// click sound.
    /// </summary>
    public void OnClickHide()
    {
        if (!Singleton<TutorialController>.Instance.IsAnyTutorialActive())
        {
            Show(false);
            CloseScreen();
            Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound2);
        }
    }

    /// <summary>
    /// Ignored while an ability is being used or when the tile is already selected. The previous
    /// tile is unselected first, then the new one is selected and all tooltips are hidden. The new
    /// tile's tooltip is shown only if it cannot be used while its player is pinned or in
    /// submission. Passing null just clears the selection.
    /// </summary>
    public void SetSelectedTile(AbilityFillTileScript tile, bool animate = true)
    {
        if (usingAbility)
        {
            return;
        }

        if (selectedTile != tile)
        {
            // Unselect (doing the animation)
            if (selectedTile != null)
            {
                selectedTile.Unselect(animate);
            }

            selectedTile = tile;

            if (selectedTile != null)
            {
                // Select animation
                selectedTile.Select(animate);

                // Temp hide all and have the selected one show it.
                HideToolTips();

                var player = Singleton<WPGame>.Instance.Players[this.player.IntValue];

                if (!selectedTile.CanBeUsed())
                {
                    if (player.pinned || player.inSubmission)
                    {
                        tile.ShowToolTip(true);
                    }
                }
            }
        }
    }

    public void HideToolTips()
    {
        for (int i = 0, count = tileScripts.Count; i < count; ++i)
        {
            AbilityFillTileScript toolTipForTile = tileScripts[i];

            if (toolTipForTile != null)
            {
                toolTipForTile.ShowToolTip(false);
            }
        }
    }

    /// <summary>
    /// Acts only when the requested state differs from shown, so repeated calls play no sound and
    /// start no second tween. Showing plays the gasp and click sounds, sets the mixer's exposed
    /// music and sfx filter parameters to lower values and fades out the fight. Hiding restores
    /// higher values, fades the fight back in and plays HideTween, whose callback sets
    /// mIsHideTweenDone.
    /// </summary>
    public void Show(bool show)
    {
        if (show != shown)
        {
            shown = show;

            if (shown)
            {
                GetComponent<AudioSource>().PlayOneShot(gaspSound);
                masterMixer.SetFloat("musicLPF", 4000);
                masterMixer.SetFloat("sfxLPF", 3000);
                Singleton<BattleHudController>.Instance.FadeOutWrestlerFight();
                Singleton<LORNETIASoundPlayer>.Instance.Play(clickSound);
            }
            else
            {
                HideToolTips();
                masterMixer.SetFloat("musicLPF", 22000);
                masterMixer.SetFloat("sfxLPF", 16755);
                Singleton<BattleHudController>.Instance.FadeInWrestlerFight();

                HideTween.PlayWithCallback(new EventDelegate.Callback(SetHideTweenDone), true);
            }
        }
    }

    public void Show()
    {
        Show(true);
    }

    /// <summary>
    /// Serves as the back-button call registered in PushRoutine.
    /// </summary>
    public void Hide()
    {
        Show(false);
        CloseScreen();
    }

    /// <summary>
    /// These write straight to the same exposed mixer parameters that Show sets, so a later Show
    /// change overwrites them.
    /// </summary>
    public void SetMusicFilter(float musicFilter)
    {
        masterMixer.SetFloat("musicLPF", musicFilter);
    }

    public void SetSFXFilter(float sfxFilter)
    {
        masterMixer.SetFloat("sfxLPF", sfxFilter);
    }
}
