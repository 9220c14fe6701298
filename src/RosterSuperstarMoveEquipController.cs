/*
 * Shows a popup for equipping a chosen move on a wrestler: one tile per ability slot, plus one
 * tile for the chosen move. Tapping a slot tile puts the move into that slot locally, sends the
 * new move list to the server while input is blocked, and on success refreshes the roster screens
 * and closes. PushRoutine must set the wrestler and move before Populate runs, and every close
 * notifies an open upgrade screen.
 */
using UnityEngine;
using Multiplayer;
using System.Collections;
using System.Collections.Generic;
using MisaFen;

public class RosterSuperstarMoveEquipController : PopupContentScreen
{
    #region Editor Variables

    [Header("Roster Superstar Move Equip Controller")]

    [SerializeField]
    private Transform equippedMovesRoot;
    
    [SerializeField]
    private Transform selectedMoveRoot;
    
    [SerializeField]
    private GameObject moveInfoTilePrefab;

    #endregion

    #region Private Variables

    private WrestlerItem wrestler;
    private AbilityItem selectedAbility;

    #endregion

    public void Populate()
    {
        // Rebuilt on every call; the slot count comes from the wrestler's form, and each slot tile
        // calls OnEquippedAbilityClick when tapped.
        equippedMovesRoot.DestroyAllChildren();
        for(int i = 0; i < wrestler.Form.AbilitySlot; i ++)
        {
            InstantiateMoveInfoTile(equippedMovesRoot, wrestler, wrestler.AbilitySet[i], OnEquippedAbilityClick);
        }

        selectedMoveRoot.DestroyAllChildren();
        // The chosen move's tile gets no click handler.
        InstantiateMoveInfoTile(selectedMoveRoot, wrestler, selectedAbility, null);

        SetTitle("!!MOVES_EQUIP", false);
    }

    private void InstantiateMoveInfoTile(Transform parent, WrestlerItem wrestler, AbilityItem ability, MoveTileCell.OnClickCallback onClick)
    {
        GameObject tileObj = parent.InstantiateAsChild(moveInfoTilePrefab);

        MoveInfoTileScript script = tileObj.GetComponent<MoveInfoTileScript>();

        MoveTileCell cell = new MoveTileCell();
        cell.wrestler = wrestler;

        // Every tile is shown unlocked; when ability is null the cell keeps its default ability.
        cell.unlocked = true;

        if(ability != null)
        {
             cell.ability = ability;
        }

        if (onClick != null)
        {
            cell.onClick += onClick;
        }

        script.Populate(cell, true);
    }

    private void OnEquippedAbilityClick(MoveTileCell cell)
    {
        // Finds the slot holding the tapped move; if no slot holds it, index ends equal to
        // AbilitySlot.
        int index = 0;
        for (; index < wrestler.Form.AbilitySlot; index ++ )
        {
            if (wrestler.AbilitySet[index] == cell.ability) 
                break;
        }

        //Update local data
        Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.EquipCard(selectedAbility, index, wrestler);

        // IDs of all non-null abilities across the whole AbilitySet array are sent, not just the
        // form's slots, so empty slots shorten the list.
        List<string> AbilitySet = new List<string>();
        for (int i = 0; i < wrestler.AbilitySet.Length; i++)
        {
            AbilityItem Ability = wrestler.AbilitySet[i];
            if (Ability != null) AbilitySet.Add(Ability.Form.ID);
        }

        // Send message to update wrestler abilities
        TFServerOp op = Multiplayer.Multiplayer.WrestlerAssignActiveMoves(Singleton<SessionManager>.Instance.theSession,
                                                                            wrestler.Form.ID,
                                                                            AbilitySet.ToArray(),
                                                                            new MessageCallback(this.ActiveMovesUpdateCallback));

        // Blocks until an ASSIGN_MOVES reply arrives, accepting any message of that type; the op
        // runs only after the block is registered.
        Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.ASSIGN_MOVES, (ICMPMessageType messageType) => { return true; }, op);

        op.Execute();
    }

    public void ActiveMovesUpdateCallback(bool success, Dictionary<string, object> dict)
    {
        // On failure nothing happens and the popup stays open.
        if (success)
        {
            RosterSuperstarHubController rshc = Singleton<UIManager>.Instance.TryGetScreen<RosterSuperstarHubController>();
            if (rshc != null)
            {
                rshc.tabManager.RefreshActiveTab();
            }

            RosterSuperstarMoveUpgradeController rsmuc = Singleton<UIManager>.Instance.TryGetScreen<RosterSuperstarMoveUpgradeController>();
            if(rsmuc != null)
            {
                rsmuc.OnEquipped();
                // The upgrade screen first gets OnEquipped, then the CloseScreen override below
                // also sends it OnEquipCanceled.
                CloseScreen();
            }
            else
            {
                Back();
            }
        }
    }

    public void OnClickBack()
    {
        CloseScreen();
    }

    public override void CloseScreen()
    {
        // Every close, including after a successful equip, tells an open upgrade screen that
        // equipping was canceled.
        RosterSuperstarMoveUpgradeController rsmuc = Singleton<UIManager>.Instance.TryGetScreen<RosterSuperstarMoveUpgradeController>();
        if(rsmuc != null)
        {
            //Do not forget to call Onequipcanceled.
            rsmuc.OnEquipCanceled();
        }
        base.CloseScreen();
    }

    #region Overridden Functions

    public override void Setup()
    {
        base.Setup();
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        wrestler = info.Get<WrestlerItem>("wrestler");
        selectedAbility = info.Get<AbilityItem>("ability");

        Populate();

        return base.PushRoutine(info);
    }

    public override IEnumerator PopRoutine()
    {
        return base.PopRoutine();
    }

    public override void OnFocus()
    {
        // Repopulates before base focus so the tiles show data changed while another screen was on
        // top.
        Populate();
        base.OnFocus();
    }

    #endregion
}
