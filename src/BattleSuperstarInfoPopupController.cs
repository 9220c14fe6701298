/*
 * Shows a wrestler's info panel in the battle scene and lets the player step through a list of
 * wrestlers. ShowList stores parallel lists of wrestlers and screen positions plus a cycle index,
 * optionally reshapes the panel for battle, then calls Show. Show fills the panel through
 * UpdateWrestlerInfo, which lazily creates a child BattleCharInfoPopupController and aims its
 * pointer at the wrestler's position. Next and previous clicks move the index through
 * CycleWrestlers, which sets the slide directions, and StartCycle plays the child's outro before
 * FinishCycle repopulates it. While in battle, Update refreshes the health readout every frame,
 * and HideAndDestroy tweens the panel out and destroys it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;
using TMPro;

// This component is for showing info about a wrestler in the BattleScene
public class BattleSuperstarInfoPopupController : MonoBehaviour {

    public const string prefabName = "frontEnd_ssinfopopup";
    public string BattlePopupPrefabName = "battle_char_info_popup";

    /// <summary>
    /// The wrestler currently displayed; it stays null after Show receives null, and Update then
    /// skips the health refresh.
    /// </summary>
    private WrestlerItem Wrestler;

    /// <summary>
    /// Parallel to WrestlerPositions: cycleIndex selects both the wrestler and the screen point its
    /// pointer aims at. Null entries are allowed and are passed over by StartCycle.
    /// </summary>
    private List<WrestlerItem> Wrestlers;
    private List<Vector3> WrestlerPositions;
    private int cycleIndex;
    public UITweenController ShowTweens, HideTweens, CycleOutTweens, CycleInTweens;

    public GameObject NextPrevButtonsRoot;
    public GameObject Offset;

    public Image FlatBackground; // Needed for reconfiguring the panel into the battle scene

    public Image LeftGradBackground, RightGradBackground;

    public GameObject CharInfo_Attach;
    public BattleCharInfoPopupController CharInfoScript;

    public LORNETIATextMeshProUGUI SuperstarNameLabel, SuperstarNicknameLabel;

    public GameObject BoostExpandableList, BoostScrollableList, BoostScrollableParent, BoostTileObject, NoBoostsObject;
    private List<Boost> ActiveBoosts = new List<Boost>();

    public LORNETIATextMeshProUGUI GemValuePower, GemValueAttack, GemValueAgility, GemValueTechnique, GemValueResilience, GemValueCheat;
    public LORNETIATextMeshProUGUI HealthValue;
    public Image HealthBar;

    public AudioClip ShowSound;
    public AudioClip HideSound;

    [Header("ColorPalettes")]
    public Image Img_Outline;
    public Image Img_Background, Img_Hive, Img_Fillbar, Img_GemBackground, Img_GemEdge;
    public Image Img_NameGlow, Img_ArrowPrev, Img_ArrowNext;
    public Color PlayerOutline, PlayerBackground, PlayerHive;
    public Sprite PlayerFillBar;
    public Color OppOutline, OppBackground, OppHive;
    public Sprite OppFillBar;

    /// <summary>
    /// Which side's colors and pointer the panel uses; set by Show and read later by cycling,
    /// pointer placement, health updates and hiding.
    /// </summary>
    private bool isOpp;


    // We build out lists using the Vector call on the wrestler to set their position behind our container

    public void ShowList(List<WrestlerItem> wrestlerItems, List<Vector3> wrestlerPositions, bool isOpponent = false, int startingIndex = 0, bool reConfigForBattle = false) {
        Wrestlers = wrestlerItems;
        WrestlerPositions = wrestlerPositions;
        cycleIndex = startingIndex;

        // Reconfiguring first sets the show tween's start position before Show plays it.
        if (reConfigForBattle) {
            ReConfigure(true, isOpponent);
        }

        Show(Wrestlers[cycleIndex], isOpponent);
    }

    public void Show(WrestlerItem wrestlerItem, bool isOpponent = false) {
        // Resize to account for reconfigure
        Offset.SetActive(true);

        Wrestler = wrestlerItem;

        // A null wrestler leaves the panel empty: Offset is already active, but no content, sound
        // or tweens play.
        if (Wrestler == null) {
            return;
        }

        isOpp = isOpponent;

        UpdateWrestlerInfo(Wrestler, isOpponent);


        // Play anim
        Singleton<LORNETIASoundPlayer>.Instance.Play(ShowSound);
        if (ShowTweens != null) {
            ShowTweens.Play();
        }

        // Next and previous buttons appear only when at least two entries are non-null, e.g. [A,
        // null, B] counts 2 and shows them, while [A, null] hides them.
        bool isList = false;
        if (Wrestlers != null) {
            int count = 0;
            for (int j = 0; j < Wrestlers.Count; j++) {
                if (Wrestlers[j] != null) {
                    count++; 
                }
            }

            if (count > 1) {
                isList = true;
            }

        }

        NextPrevButtonsRoot.SetActive(isList);

        ReColor();
    }


    public void StartCycle(WrestlerItem wrestlerItem,  bool isNext) {
        Wrestler = wrestlerItem;

        // A null slot is skipped by cycling again in the same direction, so in [A, null, B] one
        // next click goes from A to B.
        if (Wrestler == null) {
            CycleWrestlers(isNext);
            return;
        }

        if (CharInfoScript != null) {
            // The new content is filled in only after the child's outro finishes, through
            // FinishCycle. Pointer tween index 5 is used for the opponent side and index 0 for the
            // player side, matching the in tweens in UpdateWrestlerInfo.
            CharInfoScript.outroTween.PlayWithCallback(new EventDelegate.Callback(FinishCycle));
            if (isOpp) {
                CharInfoScript.pointerTweensOut[5].Play();
            }
            else {
                CharInfoScript.pointerTweensOut[0].Play();
            }
        }
        else {
            // Without a child popup there is no outro to wait for; UpdateWrestlerInfo then creates
            // the child.
            FinishCycle();
        }
    }

    public void FinishCycle() {
        UpdateWrestlerInfo(Wrestler, isOpp);
    }

    public void UpdateWrestlerInfo(WrestlerItem wrestler, bool isOpponent = false) {
        // If we don't have a battle popup already, make one
        if (CharInfoScript == null) {
            GameObject newPopupGO = CharInfo_Attach.InstantiateAsChild(UIPrefabs.GetPrefab("battle_char_info_popup"));
            CharInfoScript = newPopupGO.GetComponent<BattleCharInfoPopupController>();
        }

        CharInfoScript.PopulateContent(wrestler, isOpponent);
        CharInfoScript.CloseButtonObject.SetActive(false);
        CharInfoScript.introTween.Play();


        // Pointer placement reads the isOpp field set by Show, not the isOpponent argument, and
        // indexes WrestlerPositions with cycleIndex, so the positions must have been set through
        // ShowList before any call.
        if (isOpp) {
            CharInfoScript.OpponentPointerRoot.transform.position = WrestlerPositions[cycleIndex];
            CharInfoScript.OpponentPointerRoot.transform.localEulerAngles = new Vector3(0, 0, 180);
            // The opponent pointer is turned 180 degrees and mirrored at positive world x: x = 120
            // gives scale (-0.78, 0.78), and x = -120 gives (0.78, 0.78).
            CharInfoScript.OpponentPointerRoot.transform.localScale = new Vector3(((WrestlerPositions[cycleIndex].x > 0) ? -0.78f : 0.78f), 0.78f, 1);
            CharInfoScript.pointerTweensIn[5].Play();

        } else {

            CharInfoScript.PlayerPointerRoot.transform.position = WrestlerPositions[cycleIndex];
            // After snapping to the wrestler's world position, the player pointer is lowered 118
            // units in its parent's local space.
            CharInfoScript.PlayerPointerRoot.transform.localPosition = new Vector3(CharInfoScript.PlayerPointerRoot.transform.localPosition.x, CharInfoScript.PlayerPointerRoot.transform.localPosition.y - 118, CharInfoScript.PlayerPointerRoot.transform.localPosition.z);
            CharInfoScript.PlayerPointerRoot.transform.localEulerAngles = new Vector3(0, 0, 90);
            // After the 90 degree turn, the sign of the Y scale mirrors the pointer: positive x
            // gives 0.8, otherwise -0.8.
            CharInfoScript.PlayerPointerRoot.transform.localScale = new Vector3(0.8f, ((WrestlerPositions[cycleIndex].x > 0) ? 0.8f : -0.8f), 1);
            CharInfoScript.pointerTweensIn[0].Play();

        }
    }

    void Update() {
        // Health is refreshed every frame only in the Battle scene and only while a wrestler is
        // shown.
        if (LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.Battle) {
            if (Wrestler != null) {
                UpdateSuperstarHealth(isOpp);
            }
        }
    }

    public void UpdateSuperstarHealth(bool isOpponent = false) {
        float healthFactor = 1;

        // If we're not using one of the location quest superstars, this will stay 1
        QuestData currentQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
        // Only opponents in an active quest get a factor, taken from the quest loadout whose
        // WrestlerID contains the wrestler's group ID. With several matches, the last one wins.
        if (currentQuest != null) {
            if (isOpponent) {
                for (int i = 0; i < currentQuest.SetLoadouts.Count; i++) {
                    if (currentQuest.SetLoadouts[i].WrestlerID.Contains(Wrestler.Form.GroupID)) {
                        healthFactor = currentQuest.SetLoadouts[i].AIStatsFactors[0];
                    }
                }
            }
        }

        if (Wrestler.InFactionFeud) {   // no health difficulty boosts (for now)
            healthFactor = 1;
        }

        int health;
        // In battle, the current HP comes from the game's player slot (1 for the opponent, 0 for
        // the player) and is truncated. Elsewhere it comes from the boost controller's non-max
        // health and is scaled by the factor for opponents only. Update calls this only in battle,
        // so the second branch serves direct callers.
        if (LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.Battle) {
            if (isOpponent) {
                health = (int)Singleton<WPGame>.Instance.Players[1].HP;
            }
            else {
                health = (int)Singleton<WPGame>.Instance.Players[0].HP;
            }
        }
        else {
            if (isOpponent) {
                health = (int)(Singleton<BoostController>.Instance.GetWrestlerHealthBoost(Wrestler, false, isOpponent: isOpponent) * healthFactor);
            }
            else {
                health = Singleton<BoostController>.Instance.GetWrestlerHealthBoost(Wrestler, false, isOpponent: isOpponent);
            }
        }

        // Maximum health is scaled by the factor on both sides, e.g. a base of 200 with a factor
        // of 1.5 gives 300.
        int maxHealth = (int)(Singleton<BoostController>.Instance.GetWrestlerHealthBoost(Wrestler, true, isOpponent, false) * healthFactor);

        // Example: 150 / 300 gives a half-full bar. HP above the maximum still shows a full bar,
        // while the text shows the real numbers.
        float fillAmount = Mathf.Clamp01((float)health / maxHealth);

        HealthValue.text = health.ToString() + " / " + maxHealth.ToString();
        HealthBar.fillAmount = fillAmount;
    }

    public void UpdateActiveBuffs(bool isOpponent) {
        if (Singleton<BoostController>.HasInstance) {

             // Buff lookups use slot 1 for the opponent and 0 for the player, the same indexing as
             // the game's Players array.
             int pIndex = 0;
            if (isOpponent) {
                pIndex = 1;
            }
            IEnumerable<BuffData> wBuffs;
            if (LORNETIASingleton<SceneFlowManager>.Instance.InBattleScene()) {
                wBuffs = Singleton<BoostController>.Instance.GetCurrentBuffsInBattle(pIndex, Wrestler.Form.SSGroup.ID);
            }
            else {
                wBuffs = Singleton<BoostController>.Instance.GetPreviewBuffs(pIndex, Wrestler.Form.SSGroup.ID);
            }

            // The list is rebuilt only when a BoostController exists; otherwise the previous
            // boosts are redrawn unchanged.
            ActiveBoosts.Clear();

            if (wBuffs != null) {
                foreach (BuffData buff in wBuffs) {
                    // Gear buffs are never listed. Opponent trainer buffs use their AI
                    // description, and every other kept buff uses the normal one.
                    if (buff.Source == BuffData.BuffSource.Gear) {
                        continue;
                    }

                    Boost newBoost = null;

                    if (isOpponent && buff.Source == BuffData.BuffSource.Trainer) {
                        newBoost = new Boost(buff.IconName, buff.DescAI, buff.TrainerRarity);
                    }
                    else {
                        newBoost = new Boost(buff.IconName, buff.Desc, buff.TrainerRarity);
                    }

                    ActiveBoosts.Add(newBoost);
                }
            } 
        }

        // Populate the list of boosts using what we set up above, using the appropriate list technique
        UpdateBoostList();
    }

    public void UpdateBoostList() {
        // Update the boost list
        ResetListObject(BoostExpandableList);
        ResetListObject(BoostScrollableList);
        NoBoostsObject.SetActive(false);

        // One to three boosts go in the expandable list. Four or more switch to the scrollable
        // list, whose parent must also be activated. None shows the empty-state object.
        if (ActiveBoosts.Count > 0 && ActiveBoosts.Count <= 3) {
            // Use the expandable list
            BoostExpandableList.SetActive(true);
            foreach (Boost boostData in ActiveBoosts) {
                GameObject newTile = BoostExpandableList.InstantiateAsChild(BoostTileObject);
                BattleSuperstarInfoBoostTileController newBoostTile = newTile.GetComponent<BattleSuperstarInfoBoostTileController>();
                newBoostTile.Populate(boostData.IconName, boostData.BoostBenefit, boostData.Rarity);
            }
        }
        else if (ActiveBoosts.Count > 3) {
            // Use the scrollable list
            BoostScrollableParent.SetActive(true);
            BoostScrollableList.SetActive(true);
            foreach (Boost boostData in ActiveBoosts) {
                GameObject newTile = BoostScrollableList.InstantiateAsChild(BoostTileObject);
                BattleSuperstarInfoBoostTileController newBoostTile = newTile.GetComponent<BattleSuperstarInfoBoostTileController>();
                newBoostTile.Populate(boostData.IconName, boostData.BoostBenefit, boostData.Rarity);
            }
        }
        else {
            NoBoostsObject.SetActive(true);
        }
    }

    void ResetListObject(GameObject g) {
        g.transform.DestroyAllChildren();
        g.SetActive(false);
    }
    

    // Destroy the panel with an option to do a tween, or not
    public void HideAndDestroy() {
        Singleton<LORNETIASoundPlayer>.Instance.Play(HideSound);

        // The child's outro and pointer tweens play alongside the panel's own hide. The object is
        // destroyed when the hide tween finishes, or at once when there is none.
        if (CharInfoScript != null) {
            CharInfoScript.outroTween.Play();
            if (isOpp) {
                CharInfoScript.pointerTweensOut[5].Play();
            }
            else {
                CharInfoScript.pointerTweensOut[0].Play();
            }
        }

        if (HideTweens != null) {
            HideTweens.PlayWithCallback(() => { Destroy(gameObject); });
        }
        else {
            Destroy(gameObject);
        }
    }
        
    public void HeroPortraitCloseInfo() {
        // Looks two levels up the hierarchy and searches that ancestor's children for the portrait
        // script to tell it the info panel closed; nothing happens if none is found.
        HeroPortraitScript hps = gameObject.transform.parent.transform.parent.gameObject.GetComponentInChildren<HeroPortraitScript>();

        if (hps != null) {
            hps.OnCloseSuperstarInfo();
        }

    }

    // On close button clicked
    public void OnClickClose() {
        HideAndDestroy();
    }

    public void OnClickNext() {
        CycleWrestlers(true);
    }

    public void OnClickPrevious() {
        CycleWrestlers(false);
    }

    /// <summary>
    /// With four wrestlers, next from index 3 wraps to 0, and previous from 0 wraps to 3.
    /// </summary>
    public void CycleWrestlers(bool isNext) {
        // cycle up or down
        if (isNext) {
            cycleIndex++;
        }
        else {
            cycleIndex--;
        }

        // wrap
        if (cycleIndex < 0) {
            cycleIndex = Wrestlers.Count - 1;
        }

        if (cycleIndex >= Wrestlers.Count) {
            cycleIndex = 0;
        }

        // Set tween destinations
        TweenPosition outTween = CycleOutTweens.Tweens[0] as TweenPosition;
        outTween.to = new Vector3((isNext) ? -600 : 600, 0, 0);

        TweenPosition inTween = CycleInTweens.Tweens[0] as TweenPosition;
        inTween.from = new Vector3((isNext) ? 600 : -600, 0, 0);

        
        StartCycle(Wrestlers[cycleIndex], isNext);
    }

    /// <summary>
    /// Jumps straight to an index. The direction counts as next when the new index is higher, e.g.
    /// 1 to 3 slides like a next click. The index is used as given, with no wrapping, and picking
    /// the current index does nothing.
    /// </summary>
    public void CycleToIndex(int newIndex = 0) {
        if (newIndex == cycleIndex) { return; }

        bool isNext = newIndex > cycleIndex;
        
        cycleIndex = newIndex;

        // Set tween destinations
        TweenPosition outTween = CycleOutTweens.Tweens[0] as TweenPosition;
        outTween.to = new Vector3((isNext) ? -600 : 600, 0, 0);

        TweenPosition inTween = CycleInTweens.Tweens[0] as TweenPosition;
        inTween.from = new Vector3((isNext) ? 600 : -600, 0, 0);

        StartCycle(Wrestlers[cycleIndex], isNext);
    }

    // Recolors the panel based on who's panel we're making ; We need 'if' checks for a few (rest are color matches for both sides) so can't blanket color in Update
    public void ReColor() {
        Img_ArrowNext.color = isOpp ? OppOutline : PlayerOutline;
        Img_ArrowPrev.color = isOpp ? OppOutline : PlayerOutline;
    }

    /// <summary>
    /// In battle, the panel is scaled to 0.55 and loses its flat background, and the show and hide
    /// tweens slide from the wrestler's side: x -600 for the player and 600 for the opponent. The
    /// other branch restores the scale and background and hides both gradient backgrounds, but
    /// leaves the tween positions as they are.
    /// </summary>
    public void ReConfigure(bool inBattle = true, bool isOpponent = false) {
        if (inBattle) {
            Offset.transform.localScale = new Vector3(0.55f, 0.55f, 1f);
            FlatBackground.gameObject.SetActive(false);

            var customShowPos = ShowTweens.Tweens[0] as TweenPosition;
            customShowPos.from = new Vector3((isOpponent) ? 600 : -600, 0, 0);

            var customHidePos = HideTweens.Tweens[0] as TweenPosition;
            customHidePos.to = new Vector3((isOpponent) ? 600 : -600, 0, 0);

        } else { // Put back to normal
            Offset.transform.localScale = Vector3.one;
            FlatBackground.gameObject.SetActive(true);
            RightGradBackground.gameObject.SetActive(false);
            LeftGradBackground.gameObject.SetActive(false);
        }
    }
}
