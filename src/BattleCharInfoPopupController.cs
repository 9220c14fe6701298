/*
 * Fills a battle character info popup from either a live battle player or, when none is set, a
 * wrestler preview, then runs its show, hide and pointer animations. Populate stores the player
 * and passes to PopulateContent, which writes the name, HP, gem damage, moves, passives and
 * boosts, and finally resets the page scroller. PopulateContent reuses its pooled tiles, so repeat
 * calls rebuild the same hierarchy rather than adding to it. Show locks input through isBusy until
 * the intro tween calls back, and HideAndDestroy relocks it while the outro plays before the
 * object is destroyed.
 */
using MisaFen;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class BattleCharInfoPopupController : MonoBehaviour
{
    public const string PREFAB_NAME = "battle_char_info_popup";
    /// <summary>
    /// Boost tiles at indices below this value go on page 2 and the rest on page 3; page 3 is shown
    /// only when the count exceeds it.
    /// </summary>
    private const int BOOST_PAGE_LIMIT = 3;

    // The player associated with this popup, will be populated
    public PlayerState player { get; private set; }

    [Header("For All Pages")]
    public LORNETIATextMeshProUGUI charNameText;
    public LORNETIATextMeshProUGUI charTaglineText;
    public LORNETIATextMeshProUGUI statusText;
    public GameObject moveGridTile;
    public GameObject boostsTile;
    public GameObject statusGroupObj;
    public GameObject elimOverlayObj;
    public Transform pagesParent;
    public Image bgImage;
    public Color playerBGColor;
    public Color enemyBGColor;
    public Color elimBGColor;
    public BattleCharInfoPopupScroller scroller;

    [Header("Page 1")]
    public GameObject[] healthBarObjs;
    public Image[] healthBarFill;
    public LORNETIATextMeshProUGUI[] healthAmountText;
    public Transform movesGrid;

    [Header("Page 2")]
    public GameObject P2Obj;
    public LORNETIATextMeshProUGUI[] gemDamageText;
    public GameObject noBoostsMessageObj;
    public Transform boostsGridP2;

    [Header("Page 3")]
    public GameObject P3Obj;
    public Transform boostsGridP3;

    [Header("Page 4")]
    public GameObject P4Obj;
    public Transform passivesGrid;

    [Header("Tweens and Positioning")]
    public Transform positionRoot;
    /// <summary>
    /// Indexed by GetCharIndex, so the order must match: 0 for the active user, later slots for
    /// benched user portraits, and slots from 5 on for the opponent side.
    /// </summary>
    public Transform[] positionTargets;
    public UITweenController[] pointerTweensIn;
    public UITweenController[] pointerTweensOut;
    public UITweenController introTween;
    public UITweenController outroTween;
    public AudioClip clickSound;
    public AudioClip FlyoutShowSound;
    public AudioClip FlyoutHideSound;

    // manages the state of the graphic so we can wait until it's done to show the result
    private bool isBusy;

    // public override for the parent to change the behavior of the close button (used in PvP)
    public Action onClickCloseOverride;

    /// <summary>
    /// Tile pools kept across PopulateContent calls: tiles are created only when a list runs short
    /// and trimmed from the end when it has too many.
    /// </summary>
    private List<BattleCharInfoPopupAbilityTile> AbilityTileScripts = new List<BattleCharInfoPopupAbilityTile>();
    private List<BattleCharInfoPopupAbilityTile> PassiveTileScripts = new List<BattleCharInfoPopupAbilityTile>();
    private List<BattleSuperstarInfoBoostTileController> BoostTileScripts = new List<BattleSuperstarInfoBoostTileController>();

    public GameObject CloseButtonObject;
    public GameObject StatusRoot;
    public GameObject PlayerPointerRoot;
    public GameObject OpponentPointerRoot;
    
    /// <summary>
    /// A null player is ignored, so the popup keeps whatever it showed before.
    /// </summary>
    public void Populate(PlayerState player)
    {
        if (player == null)
        {
            return;
        }

        this.player = player;

        var wrestler = player.Wrestler;
        // Every type other than User counts as an opponent, which picks the opponent HP bar,
        // background colour and stat handling.
        var isOpponent = player.Type != PlayerType.User;
        PopulateContent(wrestler, isOpponent);
    }

    /// <summary>
    /// When player is null the popup is a preview: values come from the wrestler and the preview
    /// boost data, and the status row is hidden.
    /// </summary>
    public void PopulateContent(WrestlerItem wrestler, bool isOpponent)
    {
        if (player != null)
        {
            // True when this player fills its side's live slot, meaning it is in play rather than
            // benched.
            var isActive = WPGame.Instance.Players[(int)player.Type] == player;
            var statusStr = string.Empty;
            if (player.Eliminated)
            {
                statusStr = LORNETIALocalization.Get("!!BATTLE_ELIMINATED");
            }
            else if (!isActive && player.Type == PlayerType.User)
            {
                // A benched user character can be deployed only when this counter is zero or less;
                // otherwise the text says how many turns remain.
                int playerSwitchCount = WPGame.Instance.playerSwitchCounter;

                if (playerSwitchCount <= 0)
                {
                    statusStr = LORNETIALocalization.Get("!!BATTLE_CHARACTER_TAP_TO_DEPLOY");
                }
                else
                {
                    statusStr = LORNETIALocalization.Get("!!BATTLE_CHARACTER_WAIT_TO_DEPLOY");
                    // The count is put into the localized text's "<turns>" token, so a counter of
                    // 2 shows 2 in that spot.
                    statusStr = statusStr.Replace("<turns>", playerSwitchCount.ToString());
                }
            }

            if (statusGroupObj != null)
            {
                // The status group is hidden when no status applies, such as an active,
                // non-eliminated player.
                statusGroupObj.SetActive(!string.IsNullOrEmpty(statusStr));
            }

            if (statusText != null)
            {
                statusText.text = statusStr;
            }

            if (elimOverlayObj != null)
            {
                elimOverlayObj.SetActive(player.Eliminated);
            }
        }
        else
        {
            if (StatusRoot != null)
            {
                StatusRoot.SetActive(false);
            }

            if (elimOverlayObj != null)
            {
                elimOverlayObj.SetActive(false);
            }
        }
        
        // page 1
        // name and tagline
        if (charNameText != null)
        {
            charNameText.text = wrestler.Form.Name;
        }
        if (charTaglineText != null)
        {
            charTaglineText.text = wrestler.Form.Title;
            // Only the first innate card decides the tagline colour.
            charTaglineText.color = wrestler.Form.InnateCards[0].GetGemColorForText();
        }

        // hp on page 1
        if (healthBarObjs[0] != null)
        {
            healthBarObjs[0].SetActive(!isOpponent);
        }

        if (healthBarObjs[1] != null)
        {
            healthBarObjs[1].SetActive(isOpponent);
        }

        // Live players use battle HP; previews use the wrestler's stored HP values.
        var currentHp = player == null ? wrestler.GetCurrentHP() : (int)player.HP;
        var maxHp = player == null ? wrestler.HP : (int)player.MaxHP;

        // turn bool into int
        var hpBarIndex = isOpponent ? 1 : 0;
        if (healthBarFill[hpBarIndex] != null)
        {
            // The bar is filled by scaling on X, so 30 of 120 HP gives a scale of 0.25.
            healthBarFill[hpBarIndex].gameObject.transform.SetLocalScaleX((float)currentHp / maxHp);
        }
        if (healthAmountText[hpBarIndex] != null)
        {
            healthAmountText[hpBarIndex].text = string.Format("{0}/{1}", currentHp, maxHp);
        }

        // background color
        if (bgImage != null)
        {
            if (player != null && player.Eliminated)
            {
                bgImage.color = elimBGColor;
            }
            else
            {
                bgImage.color = isOpponent ? enemyBGColor : playerBGColor;
            }
        }

        // page 2
        // gem combo damage calculations
        if (player != null)
        {
            // Damage for one gem of each colour, in the same order as the gemDamageText slots.
            int[] gemDamageValues =
            {
                (int)PZGameBlock.CalculateDamage(player, GemType.Red, 1),
                (int)PZGameBlock.CalculateDamage(player, GemType.Black, 1),
                (int)PZGameBlock.CalculateDamage(player, GemType.Yellow, 1),
                (int)PZGameBlock.CalculateDamage(player, GemType.Blue, 1),
                (int)PZGameBlock.CalculateDamage(player, GemType.Green, 1),
                (int)PZGameBlock.CalculateDamage(player, GemType.Purple, 1)
            };

            for (var i = 0; i < gemDamageText.Length && i < gemDamageValues.Length; i++)
            {
                gemDamageText[i].text = gemDamageValues[i].ToString();
            }
        }
        else
        {
            // Slot 0 stays zero; each stat is floored at zero so a negative stat shows as no
            // damage.
            int[] originalValues = new int[7] {
                0,
                Math.Max(0, wrestler.PWR),
                Math.Max(0, wrestler.ATK),
                Math.Max(0, wrestler.RES),
                Math.Max(0, wrestler.AGI),
                Math.Max(0, wrestler.TEC),
                Math.Max(0, wrestler.CHT),
            };
            
            // With no active quest there are no loadout factors and AI scaling is skipped.
            var loadoutInfo = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest == null ? null : Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.SetLoadout;
            
            var shouldParseAsOpponentForStatFactors = isOpponent;
            if (shouldParseAsOpponentForStatFactors)
            {
                var modeType = Singleton<PlayerInfoScript>.Instance.StateData.GetMatchMode();
                // In FF and PVP modes the opponent is not scaled by the AI stat factors.
                if (modeType == MatchMode.FF || modeType == MatchMode.PVP)
                {
                    shouldParseAsOpponentForStatFactors = false;
                }
            }
            
            // start at Black for preview damage totals since we don't care about Red
            for (var type = GemType.Black; type <= GemType.Purple; type = (GemType)((int)type << 1))
            {
                // The gem colour picks which stat slot is adjusted and then shown.
                var statTypeIndex = (int)PlayerState.GetWrestlerStatForGemType(type);
                if (shouldParseAsOpponentForStatFactors && loadoutInfo != null)
                {
                    // AI stat factors
                    originalValues[statTypeIndex] = Mathf.CeilToInt(originalValues[statTypeIndex] * loadoutInfo.AIStatsFactors[statTypeIndex]);
                }
                
                // determine what buffs blocks have so we can get preview damage
                int playerID = 0;
                int opponentID = 1;
                if(isOpponent)
                {
                    playerID = 1;
                    opponentID = 0;
                }
                // The boost controller returns the stat with gem damage boosts applied; player and
                // opponent IDs are swapped for the opponent side so the boosts come from that
                // side.
                originalValues[statTypeIndex] = Singleton<BoostController>.Instance.GetWrestlerDamageBoostR15(playerID, opponentID, BuffData.BuffEffectType.GemDamage, wrestler.Form.GroupID, originalValues[statTypeIndex], false, type, GemModifier.None, GemType.None, AbilityType.None);
            }

            // Text slot i shows value i + 1, so the zero in slot 0 is never displayed.
            for (var i = 0; i < gemDamageText.Length && i < originalValues.Length; i++)
            {
                // pwr not needed
                gemDamageText[i].text = originalValues[i + 1].ToString();
            }
        }

        // Live players use their ability states; previews pass a null state and the wrestler
        // instead.
        if (movesGrid != null)
        {
            if (player != null)
            {
                int tileIndex = 0;

                foreach (var moveSlot in player.AbilitySet)
                {
                    BattleCharInfoPopupAbilityTile tileScript;
                    if (tileIndex >= AbilityTileScripts.Count)
                    {
                        // New tiles are only built when the pool runs short; existing ones are
                        // reinitialized in place.
                        var tileObj = movesGrid.InstantiateAsChild(moveGridTile);
                        tileObj.SetActive(true);
                        
                        tileScript = tileObj.GetComponentInChildren<BattleCharInfoPopupAbilityTile>();
                        AbilityTileScripts.Add(tileScript);
                    }
                    else
                    {
                        tileScript = AbilityTileScripts[tileIndex];
                    }
                    
                    tileScript.Init(moveSlot, moveSlot.Item, tileIndex, null);
                    tileIndex++;
                }
                
                // The loop runs backwards so each RemoveAt leaves the lower indices unchanged
                // while leftover tiles are destroyed.
                for (int i = AbilityTileScripts.Count - 1; i >= tileIndex; i--)
                {
                    var tileScript = AbilityTileScripts[i];
                    Destroy(tileScript.gameObject);
                    AbilityTileScripts.RemoveAt(i);
                }
            }
            else
            {            
                int tileIndex = 0;
            
                foreach (var wrestlerMoveSlot in wrestler.AbilitySet)
                {
                    BattleCharInfoPopupAbilityTile tileScript;
                    if (tileIndex >= AbilityTileScripts.Count)
                    {
                        var tileObj = movesGrid.InstantiateAsChild(moveGridTile);
                        tileObj.SetActive(true);
                        
                        tileScript = tileObj.GetComponentInChildren<BattleCharInfoPopupAbilityTile>();
                        AbilityTileScripts.Add(tileScript);
                    }
                    else
                    {
                        tileScript = AbilityTileScripts[tileIndex];
                    }
                    
                    tileScript.Init(null, wrestlerMoveSlot, tileIndex, wrestler);
                    tileIndex++;
                }
                
                for (int i = AbilityTileScripts.Count - 1; i >= tileIndex; i--)
                {
                    var tileScript = AbilityTileScripts[i];
                    Destroy(tileScript.gameObject);
                    AbilityTileScripts.RemoveAt(i);
                }
            }
        }

        // passives
        if (P4Obj != null)
        {
            // The passives page depends on the wrestler's passives even for a live player, and
            // hiding it lowers the scroller's page count.
            P4Obj.SetActive(wrestler.PassiveAbilitySet.Length > 0);
        }

        if (passivesGrid != null)
        {
            if (player != null)
            {
                int tileIndex = 0;

                foreach (var passiveState in player.PassiveAbilitySet)
                {
                    BattleCharInfoPopupAbilityTile tileScript;
                    if (tileIndex >= PassiveTileScripts.Count)
                    {
                        var tileObj = passivesGrid.InstantiateAsChild(moveGridTile);
                        tileObj.SetActive(true);

                        tileScript = tileObj.GetComponentInChildren<BattleCharInfoPopupAbilityTile>();
                        PassiveTileScripts.Add(tileScript);
                    }
                    else
                    {
                        tileScript = PassiveTileScripts[tileIndex];
                    }

                    // Passive tiles get index -1, unlike the numbered move tiles.
                    tileScript.Init(passiveState, passiveState.Item, -1, null);
                    tileIndex++;
                }

                for (int i = PassiveTileScripts.Count - 1; i >= tileIndex; i--)
                {
                    var tileScript = PassiveTileScripts[i];
                    Destroy(tileScript.gameObject);
                    PassiveTileScripts.RemoveAt(i);
                }
            }
            else
            {
                int tileIndex = 0;

                foreach (var passiveAbility in wrestler.PassiveAbilitySet)
                {
                    BattleCharInfoPopupAbilityTile tileScript;
                    if (tileIndex >= PassiveTileScripts.Count)
                    {
                        var tileObj = passivesGrid.InstantiateAsChild(moveGridTile);
                        tileObj.SetActive(true);

                        tileScript = tileObj.GetComponentInChildren<BattleCharInfoPopupAbilityTile>();
                        PassiveTileScripts.Add(tileScript);
                    }
                    else
                    {
                        tileScript = PassiveTileScripts[tileIndex];
                    }

                    tileScript.Init(null, passiveAbility, -1, wrestler);
                    tileIndex++;
                }

                for (int i = PassiveTileScripts.Count - 1; i >= tileIndex; i--)
                {
                    var tileScript = PassiveTileScripts[i];
                    Destroy(tileScript.gameObject);
                    PassiveTileScripts.RemoveAt(i);
                }
            }
        }

        // global buffs
        List<Boost> boostDescriptions = new List<Boost>();
        if (BoostController.HasInstance)
        {
            List<BuffData> activePlayerBuffs = null;
            
            if (player != null)
            {
                // Live buffs for this side and group, plus special battle state buffs; these are
                // only added when the first call returns a list.
                activePlayerBuffs = BoostController.Instance.GetCurrentBuffsInBattle((int)player.Type, player.Wrestler.Form.GroupID);
                if (activePlayerBuffs != null)
                {
                    activePlayerBuffs.AddRange(BoostController.Instance.GetSpecialBattleStateBuffs(player));
                }
            }
            else
            {
                // Preview buffs use side 0 for the user or 1 for the opponent, keyed by the
                // SSGroup ID instead of GroupID.
                activePlayerBuffs = BoostController.Instance.GetPreviewBuffs(isOpponent ? 1 : 0, wrestler.Form.SSGroup.ID);
            }
            
            if (activePlayerBuffs != null)
            {
                foreach (BuffData activePlayerBuff in activePlayerBuffs)
                {
                    // Gear-sourced buffs are never listed.
                    if (activePlayerBuff.Source == BuffData.BuffSource.Gear)
                    {
                        continue;
                    }

                    // Trainer buffs use their AI text when shown for an opponent.
                    string desc = isOpponent && activePlayerBuff.Source == BuffData.BuffSource.Trainer ? activePlayerBuff.DescAI : activePlayerBuff.Desc;
                    Boost boost = new Boost(activePlayerBuff.IconName, desc, activePlayerBuff.TrainerRarity);
                    boostDescriptions.Add(boost);
                }
            }
        }

        int boostTilesIndex = 0;
        foreach (Boost boost in boostDescriptions)
        {
            BattleSuperstarInfoBoostTileController boostScript;
            if (boostTilesIndex >= BoostTileScripts.Count)
            {
                // The parent grid is chosen when the tile is created: with 5 boosts, tiles 0 to 2
                // go to page 2 and tiles 3 and 4 to page 3. Reused tiles stay in the grid they
                // were created in.
                GameObject boostObject =
                Object.Instantiate(boostsTile, boostTilesIndex >= BOOST_PAGE_LIMIT ? boostsGridP3 : boostsGridP2);
                boostScript = boostObject.GetComponent<BattleSuperstarInfoBoostTileController>();
                BoostTileScripts.Add(boostScript);
            }
            else
            {
                boostScript = BoostTileScripts[boostTilesIndex];
            }
            
            boostScript.Populate(boost.IconName, boost.BoostBenefit, boost.Rarity);
            boostTilesIndex++;
        }
        
        for (int i = BoostTileScripts.Count - 1; i >= boostTilesIndex; i--)
        {
            var boostScript = BoostTileScripts[i];
            Destroy(boostScript.gameObject);
            BoostTileScripts.RemoveAt(i);
        }
        
        if (noBoostsMessageObj != null)
        {
            noBoostsMessageObj.SetActive(boostDescriptions.Count == 0);
        }

        if (P3Obj != null)
        {
            // Page 3 shows only when there are more than three boosts, which changes the
            // scroller's page count.
            P3Obj.SetActive(boostDescriptions.Count > BOOST_PAGE_LIMIT);
        }

        // update scroller
        if (scroller != null)
        {
            if (player != null)
            {
                // The user's active character opens on page 1; benched user characters and
                // opponents open on page 0, and previews open on page 1.
                var isPlayer = WPGame.Instance.Players[(int)PlayerType.User] == player;
                scroller.Init(isPlayer ? 1 : 0);
            }
            else
            {
                scroller.Init(1);
            }
        }
    }

    /// <summary>
    /// A set override replaces normal closing and runs even while the popup is busy.
    /// </summary>
    public void OnClickClose()
    {
        // used by Pvp (to avoid all the insane Arena code)
        if (onClickCloseOverride != null)
        {
            onClickCloseOverride.Invoke();
            return;
        }

        if (isBusy)
        {
            return;
        }

        HideAndDestroy();
    }

    /// <summary>
    /// Tapping works only during P1Turn or P1TagSwitchChoice: an opponent, active or eliminated
    /// character closes the popup, while a benched user character tries a tag switch.
    /// </summary>
    public void OnClickPopup()
    {
        if (player == null)
        {
            return;
        }

        if (isBusy)
        {
            return;
        }

        var state = WPGame.Instance.GetCurrentGameState();

        switch (state)
        {
            case GameState.P1Turn:
            case GameState.P1TagSwitchChoice:
                var found = WPGame.Instance.Players[(int)player.Type] == player;
                // The popup closes when this character cannot be swapped in.
                if (player.Type == PlayerType.Opponent || found || player.Eliminated)
                {
                    HideAndDestroy();
                }
                else if (WPGame.Instance.playerSwitchCounter <= 0)
                {
                    int userIndex = WPGame.Instance.UserPlayers.IndexOf(player);
                    // During a tag switch choice the switch is forced.
                    bool forceBreak = state == GameState.P1TagSwitchChoice;
                    bool reinserted = WPGame.Instance.PlayerTagClicked(userIndex, forceBreak);

                    // The popup stays open if the tag switch did not put the character in play.
                    if (reinserted)
                    {
                        HideAndDestroy();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Maps the player to a slot in positionTargets and the pointer tweens. An active player gets 0
    /// and a benched one gets its portrait position plus one; opponents add 5, so a benched
    /// opponent at portrait 1 gets 7. This dereferences player, so it must only run when a player
    /// is set.
    /// </summary>
    private int GetCharIndex()
    {
        bool isPlayer = player.Type == PlayerType.User;
        int index = 0;

        if (Array.IndexOf(WPGame.Instance.Players, player) < 0)
        {
            // if the player isn't in play, find his index via the player team controller
            HUDCommonTeamController teamController = BattleHudController.Instance.GetTeamController(player.Type);
            // Portraits are matched on allPlayersIndex, and the +1 keeps slot 0 for the active
            // character.
            index = teamController.heroPortraits.FindIndex(portrait => portrait.allPlayersIndex == player.allPlayersIndex) + 1;
        }

        if (!isPlayer)
        {
            index += 5;
        }

        return index;
    }

    /// <summary>
    /// Without a player this does nothing, since GetCharIndex needs one.
    /// </summary>
    public void TriggerPointerTween(bool intro)
    {
        if (player != null)
        {
            TriggerPointerTween(intro, true);
        }
    }

    /// <summary>
    /// With animate false the tween starts and jumps straight to its end state; an index outside
    /// the array is skipped.
    /// </summary>
    public void TriggerPointerTween(bool intro, bool animate)
    {
        var tweens = intro ? pointerTweensIn : pointerTweensOut;
        var index = GetCharIndex();

        if (index < tweens.Length && tweens[index] != null)
        {
            tweens[index].Play();
            if (!animate)
            {
                tweens[index].ForceEnd();
            }
        }
    }

    /// <summary>
    /// Hides the character choice prompt, places the popup over its portrait, and keeps input
    /// locked until the intro tween calls ShowDone.
    /// </summary>
    public void Show()
    {
        UpdateCharacterChoicePrompt(false);

        isBusy = true;

        // set the position first, so the popup hovers the right portrait
        int index = GetCharIndex();
        if (index < positionTargets.Length)
        {
            positionRoot.localPosition = positionTargets[index].localPosition;
        }

        if (introTween != null)
        {
            introTween.PlayWithCallback(ShowDone);
        }

        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound);

        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(FlyoutShowSound);

    }

    private void ShowDone()
    {
        isBusy = false;
    }

    /// <summary>
    /// Relocks input so later clicks are ignored while the outro plays; the object is destroyed
    /// when it ends, or at once when there is no outro.
    /// </summary>
    public void HideAndDestroy()
    {
        var state = WPGame.Instance.GetCurrentGameState();

        if (state == GameState.P1Turn)
        {
            // Character decorators come back only on a normal P1 turn.
            BattleHudController.Instance.ShowCharacterDecorators(true);
        }

        UpdateCharacterChoicePrompt(true);

        isBusy = true;

        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound);

        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(FlyoutHideSound);

        if (outroTween != null)
        {
            outroTween.PlayWithCallback(() =>
            {
                Object.Destroy(gameObject);
            });
        }
        else
        {
            Object.Destroy(gameObject);
        }
    }

    /// <summary>
    /// Hiding the prompt is always applied, but showing it happens only during P1TagSwitchChoice.
    /// </summary>
    private void UpdateCharacterChoicePrompt(bool allowPrompt)
    {
        var team = BattleHudController.Instance.PlayerTeamController;
        if (team == null)
        {
            return;
        }

        if (!allowPrompt || WPGame.Instance.GetCurrentGameState() == GameState.P1TagSwitchChoice)
        {
            team.ShowCharacterChoicePrompt(allowPrompt);
        }
    }
}
