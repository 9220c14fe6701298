/*
 * Drives the moves tab of a roster wrestler screen: it builds tiles for the wrestler's equipped
 * abilities, unlocked but unequipped abilities and locked abilities, and shows the selected one's
 * details, token costs and upgrade requirements. Populate rebuilds the tile lists and then selects
 * a tile through OnClickRosterMoveTile. That method fills the detail panel and, for an upgradeable
 * move, calls CheckForUpgradeRequirements to gate the upgrade button. Equipping goes
 * OnClickEquipMove, then a tile's replace button, then OnClickReplaceMove; upgrading goes
 * OnClickUpgradeMove, then UpgradeAbility. Both send a server operation whose reply lands in
 * AbilityRefreshCallback, which reads the shared refreshUpgrade flag to pick the upgrade or swap
 * animation coroutine, and InitFaders must run, via Populate, before any click handler uses the
 * faders.
 */
using UnityEngine;
using MisaFen;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Tab screen whose state is the current wrestler plus the selected tile, ability and cost row; the
/// selection survives a repopulate for the same wrestler and is reset when a different wrestler is
/// passed in.
/// </summary>
public class RosterSuperstarMovesController : UITabScreen {

    public GameObject                           MovesBlock;
    public GameObject                           SelectedMoveBlock;
    public GameObject                           UpgradeMoveBlock;
    public GameObject                           MoveMaxedOutBlock;
    public GameObject                           LockedBlock;

    // Prefabs
    public GameObject                           MoveTilePrefab;
    public GameObject                           UpgradeTokenPrefab;
    public GameObject                           RequirementPrefab;

    // Children of MovesBlock
    public GameObject                           EquippedMovesGrid;
    public GameObject                           EquippedMovesFrame;
    public GameObject                           UnequippedMovesGrid;
    public GameObject                           LockedMovesGrid;

    // Childre of SelectedMoveBlock
    // All sub objects from script
    public GameObject                           UpgradeTokenGrid;
    public GameObject                           UpgradeRequirementGrid;
    public GameObject                           UnlockRequirementGrid;
    public ScrollRect                           MovesScroller;
    public ScrollRect                           TokenScroller;
    public Image                                []colorizeToMoveColor;
    public Image                                moveIcon;
    public GameObject                           TokenReqFail;
    public GameObject                           TokenReqPass;

    public LORNETIATextMeshProUGUI					val_SelectedMoveName;
    public LORNETIATextMeshProUGUI					val_SelectedMoveDesc;

    public GameObject EquipButtonRoot;
    public GameObject CancelButtonRoot;
    public GameObject SecondaryCancelButtonRoot;
    public GameObject GetMoreButtonRoot;
    public Image GetMoreBagImage;
    /// <summary>
    /// Guards InitFaders so the three faders are created once per component, however often Populate
    /// runs.
    /// </summary>
    private bool isInitFaders = false;
    private FadeVisibility equipBtnFader;
    private FadeVisibility cancelBtnFader;
    private FadeVisibility secondaryCancelBtnFader;

    // Children of SelectedMoveBlock > UpgradeMoveBlock
    public Button                               UpgradeButton;
    public LORNETIATextMeshProUGUI                   val_UpgradeCurrentPower;
    public LORNETIATextMeshProUGUI                   val_UpgradePowerIncrease;
    public LORNETIATextMeshProUGUI                   val_UpgradeAbility;
    public LORNETIATextMeshProUGUI					val_UpgradeAbilityNextLevel;
    public LORNETIATextMeshProUGUI                   val_UpgradeCost;
    public Image                                UpgradeCostIcon;

    // Local variables
    private WrestlerItem                        mWrestler;
    /// <summary>
    /// Tile, ability and upgrade cost row of the current selection; the cost row is assigned only
    /// on the upgradeable branch of OnClickRosterMoveTile and cleared when the wrestler changes.
    /// </summary>
    private RosterMovesTileScript               selectedAbilityTile     = null;
    private AbilityItem                         selectedAbility         = null;
    private AbilityUpgradeCostData              selectedAbilityCostData = null;
    private int                                 selectedAbilityIndex    = 0;

    /// <summary>
    /// Tiles by section: equipped slots in slot order, unlocked unequipped moves, and locked moves;
    /// allMoveTiles holds the same tiles in build order and is what SwapMoveSequence indexes into.
    /// </summary>
    public List<RosterMovesTileScript>          moveTileList            = new List<RosterMovesTileScript>();
    public List<RosterMovesTileScript>          unequippedMoveTileList  = new List<RosterMovesTileScript>();
    public List<RosterMovesTileScript>          lockedMoveTileList      = new List<RosterMovesTileScript>();
    public List<RosterMovesTileScript>          allMoveTiles            = new List<RosterMovesTileScript>();
    /// <summary>
    /// Token and requirement tiles of the detail panel, rebuilt on every selection; the token count
    /// also sets the stagger of the upgrade animation.
    /// </summary>
    public List<RosterMovesTokenTileScript>     tokenTileList           = new List<RosterMovesTokenTileScript>();
    public List<RosterMovesRequirementTileScript>   requirementTileList = new List<RosterMovesRequirementTileScript>();

    // Callbacks
    public event Action<bool> onMoveClicked;

    // Upgrade presentation
    [SerializeField]
    private GameObject                          BannerAttachRoot;
    [SerializeField]
    private GameObject                          MoveUpgradeEffects;
    [SerializeField]
    private UITweenController                   UpgradeTween;
    [SerializeField]
    private UITweenController                   UpgradeMoveTween;

    // Properties
    public AbilityItem SelectedAbilityItem { get { return selectedAbility; } }

    public override void Populate(ScreenInfo info)
    {
        // Must come first, because the SetVisible calls below and every click handler use the
        // faders it creates.
        InitFaders();

        // Disable all prefabs
        MoveTilePrefab.SetActive(false);
        UpgradeTokenPrefab.SetActive(false);
        RequirementPrefab.SetActive(false);
        equipBtnFader.SetVisible(false);
        cancelBtnFader.SetVisible(false);
        secondaryCancelBtnFader.SetVisible(false);

        // The wrestler comes from the screen info under the key wrestler; with null, the tiles and
        // panel from the last populate stay as they are.
        WrestlerItem wrestler = info.Get<WrestlerItem>("wrestler");

        bool isNewWrestler = false;

        // A different wrestler drops the remembered selection so the first equipped move is
        // picked; the same wrestler keeps selectedAbility so the choice survives a refresh.
        if (mWrestler != wrestler)
        {
            selectedAbilityTile = null;
            selectedAbility = null;
            selectedAbilityCostData = null;
            isNewWrestler = true;
        }

        // This is a safe feature incase we are disabling and enabling this screen...
        // Don't want to wipe out our state.
        if (selectedAbilityTile == null && selectedAbility != null)
        {
            // Matches by form ID, so a tile holding a different ability object of the same form is
            // still found; if several match, the last one wins.
            foreach (RosterMovesTileScript tile in moveTileList)
            {
                if (tile != null && tile.mAbility != null && tile.mAbility.Form.ID == selectedAbility.Form.ID)
                {
                    selectedAbilityTile = tile;
                }
            }
        }

        mWrestler = wrestler;

        if (mWrestler != null)
        {
            // Tiles are destroyed and rebuilt on every populate, so selectedAbilityTile is nulled
            // here and looked up again among the new tiles below.
            ClearMoveTileLists();
            selectedAbilityTile = null;

            // Loop through our current wrestler equipped abilities
            for (int i=0; i < mWrestler.AbilitySet.Length; i++)
            {
                AbilityItem tempAI = mWrestler.AbilitySet[i];
                bool isThisMoveSelected = (tempAI == selectedAbility);
                GameObject tileGO = UnityExtensions.InstantiateAsChild(EquippedMovesGrid, MoveTilePrefab);
                RosterMovesTileScript tile = tileGO.GetComponent<RosterMovesTileScript>();
                tile.gameObject.SetActive(true);
                tile.unlocked = true;
                tile.Populate(tempAI, mWrestler, isNewWrestler ? (i == 0) : isThisMoveSelected);
                tile.onClicked += OnClickRosterMoveTile;
                tile.onReplaceClicked += OnClickReplaceMove;

                // Equipped list
                moveTileList.Add(tile);
                // All List
                allMoveTiles.Add(tile);
            }

            // Loop through our other moves
            // Using max rarity to populate everything.
            foreach (WrestlerItem.AbilityResult unequippedAbility in mWrestler.GetAllAbilities(MiscParams.AbilityRevealRarityMax))
            {
                // Each result lands in one of two lists, unlocked and not equipped or locked;
                // unlocked moves that are equipped are skipped because the slot loop already made
                // their tiles.
                bool isThisMoveSelected = (unequippedAbility.ability == selectedAbility);
                // Removed for bug CB-6234, use separate list for locked moves; otherwise state is garbled and d00ds
                if (unequippedAbility.unlocked && !PlayerInfoScript.Instance.SaveData.ResourcesData.IsCardEquiped(unequippedAbility.ability, mWrestler))
                {
                    GameObject tileGO = UnityExtensions.InstantiateAsChild(LockedMovesGrid, MoveTilePrefab);
                    RosterMovesTileScript tile = tileGO.GetComponent<RosterMovesTileScript>();
                    tile.gameObject.SetActive(true);
                    tile.unlocked = unequippedAbility.unlocked;
                    tile.Populate(unequippedAbility.ability, mWrestler, isThisMoveSelected);
                    tile.onClicked += OnClickRosterMoveTile;

                    // Unequipped List
                    unequippedMoveTileList.Add(tile);

                    // All List
                    allMoveTiles.Add(tile);
                }
                else if (!unequippedAbility.unlocked)
                {
                    GameObject tileGO = UnityExtensions.InstantiateAsChild(LockedMovesGrid, MoveTilePrefab);
                    RosterMovesTileScript tile = tileGO.GetComponent<RosterMovesTileScript>();
                    tile.gameObject.SetActive(true);
                    tile.unlocked = unequippedAbility.unlocked;
                    // Only locked tiles get the unlock rarity; OnClickRosterMoveTile shows it as
                    // stars in the unlock requirement.
                    tile.ability_unlock_rarity = unequippedAbility.unlock_rarity;
                    tile.Populate(unequippedAbility.ability, mWrestler, isThisMoveSelected);
                    tile.onClicked += OnClickRosterMoveTile;

                    // Locked list
                    lockedMoveTileList.Add(tile);

                    // All List
                    allMoveTiles.Add(tile);
                }
            }

            // The remembered ability's tile of this pass, in any of the three lists.
            if (!isNewWrestler && selectedAbility != null)
            {
                selectedAbilityTile = allMoveTiles.Find(t => t.mAbility == selectedAbility);
            }

            // Highlight last selected ability
            if (selectedAbilityTile != null)
            {
                // Selecting through the click handler fills the detail panel; with no remembered
                // tile and no equipped moves nothing is selected and the panel keeps its earlier
                // contents.
                OnClickRosterMoveTile(selectedAbilityTile);
            }
            // Else default to the first move
            else if (moveTileList.Count > 0)
            {
                OnClickRosterMoveTile(moveTileList[0]);
            }
        }

        List<CurrencyData> allCurrency = CurrencyDataManager.Instance.GetDatabase();
        Dictionary<string, ObscuredInt> playerCurrencyList = PlayerInfoScript.Instance.SaveData.ResourcesData.CurrencyInventory;
    }

    /// <summary>
    /// Destroys the tile objects of the three section lists; allMoveTiles holds only those same
    /// tiles, so it is just cleared and nothing is destroyed twice.
    /// </summary>
    private void ClearMoveTileLists()
    {
        // Equipped List Clear
        foreach (RosterMovesTileScript tile in moveTileList) {
            Destroy(tile.gameObject);
        }
        moveTileList.Clear();

        // Unequipped List Clear
        foreach (RosterMovesTileScript tile in unequippedMoveTileList) {
            Destroy(tile.gameObject);
        }
        unequippedMoveTileList.Clear();

        // Locked List Clear
        foreach (RosterMovesTileScript tile in lockedMoveTileList)      {
            Destroy(tile.gameObject);
        }
        lockedMoveTileList.Clear();

        // All clear
        allMoveTiles.Clear();
    }

    /// <summary>
    /// Empties the detail panel's token and requirement tiles so a new selection does not stack on
    /// top of the previous one's.
    /// </summary>
    private void ClearUpgradeRequirementLists()
    {
        // Clear Requirements List
        foreach (RosterMovesRequirementTileScript tile in requirementTileList)
        {
            Destroy(tile.gameObject);
        }
        requirementTileList.Clear();

        // Clear the Tokens List
        foreach (RosterMovesTokenTileScript tile in tokenTileList)
        {
            Destroy(tile.gameObject);
        }
        tokenTileList.Clear();
    }

    /// <summary>
    /// Runs when a replace button on an equipped tile is clicked in swap mode: it puts the selected
    /// ability into that tile's slot locally, then sends the full slot list to the server.
    /// </summary>
    void OnClickReplaceMove(RosterMovesTileScript clickedTile)
    {
        // Leaves swap mode and marks the coming server reply as a swap, so AbilityRefreshCallback
        // runs SwapMoveSequence rather than the upgrade sequence.
        isSwapping = false;
        refreshUpgrade = false;
        // The tile being equipped and the tile being replaced, kept for SwapMoveSequence, which
        // runs only after the reply arrives.
        swapper = selectedAbilityTile;
        swappee = clickedTile;
        // Scans the wrestler's slots for the clicked tile's ability; with three slots holding A, B
        // and C and the C tile clicked, targetIndex stops at 2.
        int targetIndex = 0;
        for (; targetIndex < mWrestler.Form.AbilitySlot; targetIndex++)
        {
            if (mWrestler.AbilitySet[targetIndex] == clickedTile.mAbility)
            {
                break;
            }
        }

        PlayerInfoScript.Instance.SaveData.ResourcesData.EquipCard( selectedAbility, targetIndex, mWrestler );

        // Collects the IDs of the abilities now equipped, in slot order and skipping empty slots;
        // in the example above that is A, B and the newly equipped move.
        List<string> move_list = new List<string>();
        AbilityItem ai;
        for (int i = 0; i < mWrestler.AbilitySet.Length; ++i )
        {
            ai = mWrestler.AbilitySet[i];
            if (ai != null)
                move_list.Add(ai.Form.ID);
        }
        TFServerOp op = Multiplayer.Multiplayer.WrestlerAssignActiveMoves(SessionManager.Instance.theSession, mWrestler.Form.ID, move_list.ToArray(), AbilityRefreshCallback);
        // Input is blocked until an ASSIGN_MOVES message arrives; the predicate returns true for
        // every such message.
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.ASSIGN_MOVES, delegate(ICMPMessageType messageType)
            {
                return true;
            }, op);
        op.Execute();
    }

    /// <summary>
    /// Selects a tile and rebuilds the detail panel: name, icon, colour and description, then one
    /// of three blocks for locked, maxed or upgradeable moves.
    /// </summary>
    void OnClickRosterMoveTile(RosterMovesTileScript clickedTile)
    {
        // Ignored while in swap mode, so a tile click cannot change the move being equipped.
        if (isSwapping)
        {
            return;
        }
        // Equip and both cancel buttons are hidden for every selection; only the upgradeable,
        // unequipped branch shows equip again.
        equipBtnFader.SetVisible(false);
        cancelBtnFader.SetVisible(false);
        secondaryCancelBtnFader.SetVisible(false);
        ClearUpgradeRequirementLists();

        // Clicking the tile that is already selected skips the deselect pass, so it keeps its
        // selected look and only the panel is rebuilt.
        if (selectedAbilityTile != clickedTile)
        {
            VisualClearSelectedMoves(moveTileList);
            VisualClearSelectedMoves(unequippedMoveTileList);
            VisualClearSelectedMoves(lockedMoveTileList);

            // Get the tile clicked
            selectedAbilityTile = clickedTile;

            selectedAbilityTile.ShowSelected(true);
        }

        // Get the ability
        selectedAbility = clickedTile.mAbility;

        // Every image in colorizeToMoveColor takes the move's gem colour.
        Color gemColor = selectedAbility.Form.GetGemColor();
        for (int i = 0; i < colorizeToMoveColor.Length; i++)
        {
            colorizeToMoveColor[i].color = gemColor;
        }
        if (!string.IsNullOrEmpty(clickedTile.mAbility.Form.MoveCardIconTexture))
        {
            moveIcon.gameObject.SetActive(true);
            moveIcon.sprite = LORNETIAResourceManager.Instance.LoadResource(clickedTile.mAbility.Form.MoveCardIconTexture, typeof(Sprite)) as Sprite;
        }
        else
        {
            moveIcon.gameObject.SetActive(false);
        }

        if (clickedTile.unlocked)
        {
            val_SelectedMoveName.text = clickedTile.mAbility.Form.Name + " " + LORNETIALocalization.Get("!!LV") + clickedTile.mAbility.AbilityLevel;
        }
        else
        {
            val_SelectedMoveName.text = clickedTile.mAbility.Form.Name + " " + LORNETIALocalization.Get("!!MOVES_LOCKED_PARANTHETICAL");
        }
        bool isMax = false;

        // A move counts as maxed either at max level or when no cost row exists for its pattern
        // and current level; isMax decides whether the description previews the next level.
        if (clickedTile.mAbility.IsAtMaxLevel(mWrestler) || DataManager<AbilityUpgradeCostDataManager, AbilityUpgradeCostData>.Instance.GetEntry(clickedTile.mAbility.Form.Pattern, clickedTile.mAbility.AbilityLevel) == null)
        {
            isMax = true;
        }

        // Persistent buffs are recomputed first so the description reflects the wrestler's current
        // bonuses.
        mWrestler.PopulatePersistentBuffs();
        BuffData[] bonuses = BoostController.Instance.GetBuffList(mWrestler.PersistentBuffs);
        val_SelectedMoveDesc.text = clickedTile.mAbility.GetParsedPreviewDescriptionR15(bonuses, !isMax);

        // Populate move requirements
        if (!clickedTile.unlocked)
        {
            // Locked moves show only the rarity needed to unlock them; no cost row is read on this
            // branch.
            UpgradeMoveBlock.SetActive(false);
            MoveMaxedOutBlock.SetActive(false);
            LockedBlock.SetActive(true);

            GameObject unlockReq = UnityExtensions.InstantiateAsChild(UnlockRequirementGrid, RequirementPrefab);
            RosterMovesRequirementTileScript unlockTokenTile = unlockReq.GetComponent<RosterMovesRequirementTileScript>();
            unlockTokenTile.gameObject.SetActive(true);
            unlockTokenTile.val_RequirementText.text = LORNETIALocalization.Get("!!MOVES_REQ_JAEGER_RARITY");
            unlockTokenTile.RarityStarGroup.SetActive(true);
            WrestlerTileScript.SetRarityStars(clickedTile.ability_unlock_rarity, unlockTokenTile.RarityStars);
            requirementTileList.Add(unlockTokenTile);
            
            // CB-2385: no feedback cues
            LORNETIASoundPlayer.Instance.PlayOneShot(clickSoundLocked);    // SOUND

        }
        // If it's maxed out
        else if (clickedTile.mAbility.IsAtMaxLevel(mWrestler))
        {
            // Level cap reached, so the maxed block replaces the upgrade block.
            UpgradeMoveBlock.SetActive(false);
            MoveMaxedOutBlock.SetActive(true);
            LockedBlock.SetActive(false);
        }
        else
        {
            UpgradeMoveBlock.SetActive(true);
            MoveMaxedOutBlock.SetActive(false);
            LockedBlock.SetActive(false);

            // Disable Equip Move and Move Cancel buttons until "EQUIP  MOVE" is clicked
            if (!PlayerInfoScript.Instance.SaveData.ResourcesData.IsCardEquiped(clickedTile.mAbility, mWrestler))
            {
                // Equip is offered only for moves not already equipped on this wrestler.
                equipBtnFader.SetVisible(true);
            }

            // Kept in selectedAbilityCostData for CheckForUpgradeRequirements, OnClickUpgradeMove
            // and OnClickGetMore.
            selectedAbilityCostData = DataManager<AbilityUpgradeCostDataManager, AbilityUpgradeCostData>.Instance.GetEntry(clickedTile.mAbility.Form.Pattern, clickedTile.mAbility.AbilityLevel);

            // Populate token requirements
            if (selectedAbilityCostData != null)
            {
                foreach (ItemDataStrings tokenReq in selectedAbilityCostData.RequireTokens)
                {
                    int playerQuantity = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(tokenReq.CurrencyID);

                    GameObject tokenReqGo = UnityExtensions.InstantiateAsChild(UpgradeTokenGrid, UpgradeTokenPrefab);
                    RosterMovesTokenTileScript tokenTile = tokenReqGo.GetComponent<RosterMovesTokenTileScript>();
                    tokenTile.gameObject.SetActive(true);

                    ItemTileScript itTile = ItemTileScript.CreateItemTile(tokenTile.ItemAttachPoint.transform);

                    // A token passes when the player holds at least the required amount; short
                    // tokens get OnTapFindToken as their tap callback.
                    bool valid = (playerQuantity >= tokenReq.CurrencyAmount);

                    if (valid)
                    {
                        itTile.Populate(new InventoryItem(tokenReq.CurrencyID));
                    }
                    else
                    {
                        itTile.Populate(new InventoryItem(tokenReq.CurrencyID), itemCallback: OnTapFindToken);
                    }
                    // TextMeshPro rich text colours the owned count: with 2 owned of 3 needed, the
                    // 2 is red, followed by " / 3", and nobr keeps it on one line.
                    string enough = !valid ? "<#ff0000>" : "<#00ff00>";
                    tokenTile.val_AmtOwned.text = "<nobr>" + enough + playerQuantity + "</color> / " + tokenReq.CurrencyAmount + "</nobr>";
                    tokenTileList.Add(tokenTile);
                }

                // Populate All reqs
                Dictionary<string, object> requirementsPairs = selectedAbilityCostData.Unlocks.GetConditionDict();
                // Each unlock condition gets one tile; keys other than plevel, gear and level
                // leave the label empty, so only the value shows.
                foreach (string requirementKey in requirementsPairs.Keys)
                {
                    string labelKey = string.Empty;
                    switch (requirementKey)
                    {
                        case "plevel": 
                            labelKey = LORNETIALocalization.Get("!!MOVES_REQ_PLAYER_LEVEL");  
                            break;
                        case "gear":
                            labelKey = LORNETIALocalization.Get("!!MOVES_REQ_GEAR_LEVEL");
                            break;
                        case "level":
                            labelKey = LORNETIALocalization.Get("!!MOVES_REQ_JAEGER_LEVEL");
                            break;
                    }

                    GameObject requirementGo = UnityExtensions.InstantiateAsChild(UpgradeRequirementGrid, RequirementPrefab);
                    requirementGo.GetComponent<RosterMovesRequirementTileScript>().RarityStarGroup.SetActive(false);
                    requirementGo.gameObject.SetActive(true);
                    // The required value is read as an int from the condition dictionary with 1 as
                    // the fallback; plevel 12 gives the player level label followed by 12.
                    requirementGo.GetComponent<RosterMovesRequirementTileScript>().val_RequirementText.text = labelKey + TFUtils.LoadInt(requirementsPairs, requirementKey, 1);
                    // Each condition is checked on its own for its tick or cross;
                    // CheckForUpgradeRequirements checks all of them together for the button.
                    bool valid = selectedAbilityCostData.Unlocks.IsUnlocked(mWrestler, requirementKey);

                    // Update requirements based on met reqs.
                    requirementGo.GetComponent<RosterMovesRequirementTileScript>().CheckMark.SetActive(valid);
                    requirementGo.GetComponent<RosterMovesRequirementTileScript>().XMark.SetActive(!valid);

                    requirementTileList.Add(requirementGo.GetComponent<RosterMovesRequirementTileScript>());
                }

                // Update upgrade text
                val_UpgradeAbility.text  = LORNETIALocalization.Get("!!MOVES_UPGRADE_MOVE_LV") + " " + clickedTile.mAbility.AbilityLevel;
                val_UpgradeAbilityNextLevel.text = (clickedTile.mAbility.AbilityLevel + 1).ToString();
                // Shows the wrestler's current talent and the move's talent score as the increase.
                val_UpgradeCurrentPower.text  = ""+ mWrestler.Talent;
                val_UpgradePowerIncrease.text = " +" + clickedTile.mAbility.TalentScoreAbility;
                val_UpgradeCost.text = selectedAbilityCostData.UpgradeCost.CurrencyAmount.ToString();

                // Runs after the token tiles exist and sets the pass or fail marks, the get-more
                // button and the upgrade button.
                CheckForUpgradeRequirements();
            }
            else
            {
                // No cost row means no further level can be bought, so the maxed block is shown.
                UpgradeMoveBlock.SetActive(false);
                MoveMaxedOutBlock.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Turns off the selected look on every tile in the list; the current selection uses the
    /// one-argument call and all other tiles pass true as the second argument.
    /// </summary>
    private void VisualClearSelectedMoves(List<RosterMovesTileScript> listofMoveTiles)
    {
        for (int i=0; i < listofMoveTiles.Count; i++)
        {
            if (listofMoveTiles[i] == selectedAbilityTile)
            {
                selectedAbilityTile.ShowSelected(false);
            }
            else
            {
                listofMoveTiles[i].ShowSelected(false, true);
            }
        }
    }

    /// <summary>
    /// Decides whether the upgrade can be bought and sets the panel's pass or fail marks and
    /// buttons; it needs selectedAbilityCostData to be set.
    /// </summary>
    private void CheckForUpgradeRequirements()
    {
        // Check to see which requirements pass.
        bool currencyPassed = false;
        
        // If we don't have a cost to upgrade it.
        if (selectedAbilityCostData.UpgradeCost.CurrencyAmount <= 0)
        {
            currencyPassed = true;
        }
        // Check to see if we have the amount of currency to upgrade the move
        else if (selectedAbilityCostData.UpgradeCost.CurrencyAmount <= PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(selectedAbilityCostData.UpgradeCost.CurrencyID))
        {
            currencyPassed = true;
        }
        

        // Check if curreny tokens pass.
        bool tokensPassed = true;

        // Every token must pass; the first short token sets false and stops the loop. Needs of 5
        // and 3 with 6 and 2 held fail on the second, and an empty token list passes.
        foreach (ItemDataStrings tokenReq in selectedAbilityCostData.RequireTokens)
        {
            int playerQuantity = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(tokenReq.CurrencyID);
            if (tokenReq.CurrencyAmount <= playerQuantity)
            {
                tokensPassed = true;
            }
            else
            {
                tokensPassed = false;
                break;
            }
        }

        // The contextual bag is looked up only when an ID is set; a missing ID or unknown bag
        // leaves bagdata null, and then no get-more button is shown.
        GrabBagData bagdata = string.IsNullOrEmpty(selectedAbilityCostData.ContextualUpsellBag) ? null : GrabBagDataManager.Instance.GetData(selectedAbilityCostData.ContextualUpsellBag, false);
        bool isBagAvailable = bagdata != null;

		TokenReqPass.SetActive (tokensPassed);
		TokenReqFail.SetActive (!tokensPassed);
        GetMoreButtonRoot.SetActive(!tokensPassed && isBagAvailable);
        // The bag image loads only while the button shows and no load into that image is already
        // running; activeSelf being true means bagdata is non-null here.
        if(GetMoreButtonRoot.activeSelf && GetMoreBagImage != null && !LORNETIAResourceManager.Instance.IsODLLoading(bagdata.BagTextureStore, GetMoreBagImage))
        {   // CB-4666 throwing broken images
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(bagdata.BagTextureStore, GetMoreBagImage);
        }

        // Upgrade Button is always active when attribute has all requirements
        // That way it doesn't flicker when scrolling in a move in the list.
        bool meetsAllUnlockReqs = selectedAbilityCostData.Unlocks.IsUnlocked(mWrestler);
        // Tokens, currency and every unlock condition must all pass for the button to be
        // interactable.
        if (tokensPassed && currencyPassed && meetsAllUnlockReqs)
        {
            UpgradeButton.interactable = true;
		}
        else
        {
            // Otherwise make upgrade disabled
            UpgradeButton.interactable = false;
        }
        // Exactly one of the upgrade and get-more buttons is active: the upgrade button hides
        // whenever get-more shows.
        UpgradeButton.gameObject.SetActive(!GetMoreButtonRoot.activeSelf);
        
    }

    /// <summary>
    /// Opens the grab bag screen for the selected cost row's contextual bag; it does nothing
    /// without a cost row or bag ID.
    /// </summary>
    public void OnClickGetMore()
    {
        if(selectedAbilityCostData == null)
        {
            return;
        }
        string bagID = selectedAbilityCostData.ContextualUpsellBag;
        if (string.IsNullOrEmpty(bagID))
        {
            return;
        }
        GrabBagData bagData = GrabBagDataManager.Instance.GetData(bagID, false);
        // Wraps the bag data in a one-count GrabBag and builds its pool, then queues the screen
        // with it under the key grabbag.
        GrabBag bag = new GrabBag(null);
        bag.Populate(bagData.ID, bagData, 1);
        GrabBagInfo grab_bag_info = new GrabBagInfo();
        grab_bag_info.SetAvailableGrabBag(bag);
        grab_bag_info.GeneratePool(-1);
        ScreenInfo screen_info = new ScreenInfo();
        screen_info.Add("grabbag", grab_bag_info);
        UIManager.Instance.QueuePush("frontEnd_grabBag", screen_info);
    }

    /// <summary>
    /// Rechecks only the token amounts before sending; currency and unlock conditions are checked
    /// in CheckForUpgradeRequirements, where they set the button's interactable state.
    /// </summary>
    public void OnClickUpgradeMove()
    {
        if (selectedAbility != null && selectedAbilityCostData != null)
        {
            bool meetsTokenRequirements = true;
            foreach (ItemDataStrings tokenReq in selectedAbilityCostData.RequireTokens)
            {
                int playerQuantity = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(tokenReq.CurrencyID);
                if (tokenReq.CurrencyAmount <= playerQuantity)
                {
                    meetsTokenRequirements = true;
                }
                else
                {
                    meetsTokenRequirements = false;
                    break;
                }
            }
            if (meetsTokenRequirements)
            {
                UpgradeAbility(mWrestler, selectedAbility);
            }
        }
    }

    /// <summary>
    /// True while UpgradeMoveSequence is playing, from its start until input is unlocked.
    /// </summary>
    public bool IsUpgradePresentation { get { return inUpgradePresentation; } }
    private bool inUpgradePresentation = false;

	/// <summary>
	/// Swap mode flag, set by OnClickEquipMove and cleared by cancel or a replace click; while it
	/// is set, tile clicks are ignored.
	/// </summary>
	private bool isSwapping = false;
	/// <summary>
	/// Tiles of the pending swap, set in OnClickReplaceMove and reassigned in SwapMoveSequence.
	/// </summary>
	private RosterMovesTileScript swapper;
	private RosterMovesTileScript swappee;
    public AudioClip clickSound;
    public AudioClip clickSound2;
    public AudioClip clickSoundLocked;   // CB-2385: no feedback cues

    /// <summary>
    /// Enters swap mode: equip hides, both cancel buttons show and each equipped tile shows its
    /// replace button. The sound plays even with nothing selected.
    /// </summary>
    public void OnClickEquipMove()
    {
        if (selectedAbility != null)
        {
            isSwapping = true;
            equipBtnFader.SetVisible(false);
            cancelBtnFader.SetVisible(true);
            secondaryCancelBtnFader.SetVisible(true);
            foreach (RosterMovesTileScript tile in moveTileList)
            {
                tile.ReplaceButton.gameObject.SetActive(true);
            }
        }
        LORNETIASoundPlayer.Instance.PlayOneShot(clickSound2);
    }

    /// <summary>
    /// Leaves swap mode and restores the equip button; the replace buttons on equipped tiles are
    /// hidden again.
    /// </summary>
    public void OnClickCancelEquipMove()
    {
        if (selectedAbility != null)
        {
            isSwapping = false;
            equipBtnFader.SetVisible(true);
            cancelBtnFader.SetVisible(false);
            secondaryCancelBtnFader.SetVisible(false);

            // Loop through our other moves            
            foreach (RosterMovesTileScript tile in moveTileList)
            {
                tile.ReplaceButton.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Tells AbilityRefreshCallback which request a reply belongs to: true after UpgradeAbility,
    /// false after OnClickReplaceMove.
    /// </summary>
    bool refreshUpgrade = false;

    /// <summary>
    /// Sends the upgrade request for the given move and blocks input until an UPGRADE_MOVE message
    /// arrives; the reply goes to AbilityRefreshCallback.
    /// </summary>
    public void UpgradeAbility(WrestlerItem wrestler, AbilityItem upgradeMove, MessageCallback callback = null)
    {
        refreshUpgrade = true;

        WPAnalyticsManager.Instance.SetParametersForAbilitySkillUpDataTrack(wrestler, upgradeMove);
        TFServerOp op = Multiplayer.Multiplayer.CharacterUpgradeAbility(SessionManager.Instance.theSession, wrestler.Form.ID,
                                                                        upgradeMove.Form.ID, AbilityRefreshCallback);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.UPGRADE_MOVE, delegate (ICMPMessageType messageType)
        {
            return true;
        }, op);
        op.Execute();
    }

    /// <summary>
    /// Shared reply handler for swap and upgrade; when success is false, no animation runs.
    /// </summary>
    public void AbilityRefreshCallback(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            if (refreshUpgrade)
            {
                StartCoroutine(UpgradeMoveSequence());
            }
            else
            {
                StartCoroutine(SwapMoveSequence());
            }
        }
    }

    /// <summary>
    /// Creates the faders once and starts each target inactive.
    /// </summary>
    void InitFaders()
    {
        if (!isInitFaders)
        {
            isInitFaders = true;
            equipBtnFader = FadeVisibility.InitFader(this.gameObject, EquipButtonRoot, equipBtnFader);
            cancelBtnFader = FadeVisibility.InitFader(this.gameObject, CancelButtonRoot, cancelBtnFader);
            secondaryCancelBtnFader = FadeVisibility.InitFader(this.gameObject, SecondaryCancelButtonRoot, secondaryCancelBtnFader);
            equipBtnFader.SetTargetActive(false);
            cancelBtnFader.SetTargetActive(false);
            secondaryCancelBtnFader.SetTargetActive(false);
        }
    }

    /// <summary>
    /// Plays the upgrade presentation with input locked: the panel tween, the token tweens
    /// staggered over half a second, the effect on the move tile and then a banner, and it
    /// refreshes the hub's stats and tab.
    /// </summary>
    private IEnumerator UpgradeMoveSequence()
    {
        inUpgradePresentation = true;
        WPAnalyticsManager.Instance.TrackUpgradeCharacterAbility(selectedAbility);
        InputLock.Lock();
        UpgradeTween.Play();
        int numTokens = tokenTileList.Count;
        float tokenTime = 0.5f;
        // The half second is split across tokens, so four tokens wait 0.125 s each; with no tokens
        // the loop does not run and the quotient is never used.
        float tokenDelay = tokenTime / numTokens;
        for (int i = 0; i < tokenTileList.Count; ++i)
        {
            yield return new WaitForSeconds(tokenDelay);
            tokenTileList[i].UpgradeTween.Play();

        }
        yield return new WaitForSeconds(0.5f);
        if (selectedAbilityTile != null)
        {
            // The effect moves onto the selected tile's attach point when there is one; otherwise
            // it plays where it already is.
            MoveUpgradeEffects.transform.position = selectedAbilityTile.MoveAttachPoint.transform.position;
        }
        UpgradeMoveTween.Play();
        yield return new WaitForSeconds(0.5f);
        BannerController.CreateAndShowBanner(BannerAttachRoot, LORNETIALocalization.Get("!!LOC_MOVELEVELUP").ToUpper(), 2f);
        // Refreshing the hub's active tab may repopulate this screen; for the same wrestler
        // selectedAbility is kept, so the upgraded move stays selected.
        RosterSuperstarHubController hub_cont = UIManager.Instance.TryGetScreen<RosterSuperstarHubController>();
        if (hub_cont != null)
        {
            hub_cont.RefreshStats();
            hub_cont.tabManager.RefreshActiveTab();

        }

        // Input stays locked through the banner; the whole sequence takes about four seconds
        // including the token stagger.
        yield return new WaitForSeconds(2.5f);
        inUpgradePresentation = false;
        InputLock.Unlock();
    }

    /// <summary>
    /// Plays the swap animation: the two tiles pull down, the tab is refreshed, and then the tiles
    /// at the same allMoveTiles positions push up.
    /// </summary>
    private IEnumerator SwapMoveSequence()
    {
        InputLock.Lock();
        swapper.PullDownTween.Play();
        swapper.DeselectTween.Play();
        swappee.PullDownTween.Play();

        // Positions are recorded because refreshing the tab may rebuild the tiles; a tile that is
        // not found leaves its index at 0.
        int swapperIndex = 0;
        int swappeeIndex = 0;
        for (int i = 0; i < allMoveTiles.Count; i++)
        {
            if (allMoveTiles[i] == swapper)
            {
                swapperIndex = i;
            }
            if (allMoveTiles[i] == swappee)
            {
                swappeeIndex = i;
            }
        }

        yield return new WaitForSeconds(0.2f);

        RosterSuperstarHubController hub_cont = UIManager.Instance.TryGetScreen<RosterSuperstarHubController>();
        if (hub_cont != null)
        {
            hub_cont.tabManager.RefreshActiveTab();
        }

        // Waits for the end of the frame so any rebuild from the refresh has filled allMoveTiles
        // before the positions are read back.
        yield return new WaitForEndOfFrame();

        // Maps the saved positions back to whatever tiles now sit there, so the push-up tweens
        // play on live objects.
        for (int i = 0; i < allMoveTiles.Count; i++)
        {
            if (i == swapperIndex)
            {
                swapper = allMoveTiles[i];
            }
            if (i == swappeeIndex)
            {
                swappee = allMoveTiles[i];
            }
        }

        swapper.PushUpTween.Play();
        swappee.PushUpTween.Play();
        swappee.SelectTween.Play();
        InputLock.Unlock();
    }

    public void OnTapFindToken(GameObject tokenGO)  {
        // Opens the find item screen for a token the player is short of, with the nine upgrade
        // token IDs listed at amount 0 as choices and the tapped tile's reward entry as the
        // target.
        RewardEntry targetCurrency = tokenGO.GetComponent<ItemTileScript>().rewardEntry;
		ScreenInfo screen_info = new ScreenInfo();
		List<RewardEntry> rewards = new List<RewardEntry>();
		string[] tokens = {
            "AbilityUpgrade_Token_01",
            "AbilityUpgrade_Token_02",
            "AbilityUpgrade_Token_03",
            "AbilityUpgrade_Token_04",
            "AbilityUpgrade_Token_05",
            "AbilityUpgrade_Token_06",
            "AbilityUpgrade_Token_07",
            "AbilityUpgrade_Token_08",
            "AbilityUpgrade_Token_09"
        };
		foreach (string curr in tokens)
		{
			InventoryItem item = new InventoryItem(curr);
			RewardEntry reward  = new RewardEntry(item, 0);
			rewards.Add(reward);
		}
        screen_info.Add("target_currencyList", rewards);
        screen_info.Add("target_currency", targetCurrency);
        UIManager.Instance.QueuePush("frontEnd_find_item", screen_info);
	}

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Setting TEST_UPGRADE_ANIM in the inspector plays the upgrade sequence; the flag is
        // cleared before starting, so it fires once.
        if (TEST_UPGRADE_ANIM)
        {
            TEST_UPGRADE_ANIM = false;
            StartCoroutine(UpgradeMoveSequence());
        }
    }

    public bool TEST_UPGRADE_ANIM;
}
