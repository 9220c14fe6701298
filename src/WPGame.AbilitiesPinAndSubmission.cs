/*
 * Loads and registers wrestler models and manages ability, pin and submission play for the match.
 * The wrestler loader gets a prefab either through the resource manager's coroutine loader or by
 * loading its asset bundle directly. It then spawns the prefab and writes the new WrestlerModel
 * into the fight controller's lists. Ability lookups resolve against the current player's
 * AbilitySet by gem type or HUD slot. OnStartAbilitySequence stores usingAbilityState for
 * OnEndAbilitySequence to clear. StartPinEvent and StartSubmission both zero extraTurnCount, and
 * OnEndSubmissionTurn spends any extra turns before it counts a submission turn.
 */
using MisaFen;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using CodeStage.AntiCheat.ObscuredTypes;

public partial class WPGame : Singleton<WPGame>
{
    /// <summary>
    /// Gets a prefab, spawns it under the team's spawn point and registers its WrestlerModel. With
    /// runAsCoroutine, the load runs through the resource manager and its enumerator is awaited.
    /// Otherwise the character bundle is loaded here and the prefab is loaded synchronously. The
    /// result and the callback are still invoked when no prefab was obtained, with a null wrestler.
    /// </summary>
    IEnumerator LoadWrestlerCoroutine(WrestlerItem currentWrestler, int teamIndex, int playerIndex, LoadWrestlerResult result, System.Action<LoadWrestlerResult, object> loadWrestlerCallback = null, object callbackParam = null, bool runAsCoroutine = true)
    {
        WrestlerModel wrestlerModel = null;
        Object prefab = null;
        // Bundle-backed loading is used only when LoadSSFromODB is on; otherwise the prefab path
        // is loaded with AssetBundleType.None.
        AssetBundleType assetBundleType = LORNETIAResourceManager.Instance.LoadSSFromODB() ? AssetBundleType.Wrestler : AssetBundleType.None;
        SkinVisualData visualData = currentWrestler.EquipedSkinVisual;
        if (runAsCoroutine)
        {
            LoadResourceCallbackParam param = new LoadResourceCallbackParam();
            string bundleName = visualData.GetCharacterAssetBundleName();
            int loadId = LORNETIAResourceManager.Instance.StartLoadResourceCoroutine("Characters/" + currentWrestler.Prefab, null, bundleName, LoadResourceCallback, param, true, assetBundleType, true, false, false);
            // param is handed to the load as its callback parameter, and its loadedResource is
            // read only after this wait finishes.
            yield return LORNETIAResourceManager.Instance.EnumerateLoadResourceCoroutine(loadId);
            prefab = (param.loadedResource as Object);
        }
        else
        {
            AssetBundle charBundle = currentWrestler.EquipedSkinVisual.GetODBPackage(ODBPackageType.CHARACTER);
            if (LORNETIAResourceManager.Instance.LoadSSFromODB() && charBundle == null)
            {
                yield return visualData.LoadCharacterAssetBundleAsync();

                // The SS texture bundle is loaded only for a non-default equipped skin while the
                // dev skin option is active.
                if (UIManager.Instance.DevSkin_Active && !currentWrestler.IsEquipedSkinVisualDefault())
                {
                    yield return visualData.LoadSSTextureAssetBundleAsync();
                }
            }

            // The bundle is fetched again because the async load above may have filled it in.
            charBundle = currentWrestler.EquipedSkinVisual.GetODBPackage(ODBPackageType.CHARACTER);
            if (LORNETIAResourceManager.Instance.LoadSSFromODB() && charBundle == null)
            {
                // If ODB loading is on and the bundle is still missing, a placeholder character is
                // loaded so the fight can still spawn something.
                prefab = LORNETIAResourceManager.Instance.LoadResource(null, "PlaceholderPackages/PH_Character", AssetBundleType.None, true);
            }
            else
            {
                prefab = LORNETIAResourceManager.Instance.LoadResource(charBundle, "Characters/" + currentWrestler.Prefab, assetBundleType, false);
            }
        }
        if (prefab != null)
        {
            // teamIndex must be a valid index into both WrestlerSpawnPoints and WrestlersByType.
            GameObject wrestler = WrestlerFightController.Instance.WrestlerSpawnPoints[teamIndex].InstantiateAsChild(prefab as GameObject);
            LowEndManager.FixShadersInWrestler(wrestler, false);
            wrestlerModel = wrestler.AddComponent(typeof(WrestlerModel)) as WrestlerModel;

            Animator anim = wrestlerModel.animator;
            anim.runtimeAnimatorController = wrestler_animator;
            // Idle_Type takes the team index, and the form group is written both as the Size_Index
            // float and the Size_ID integer.
            anim.SetFloat("Idle_Type", teamIndex);
            anim.SetFloat("Size_Index", (int)currentWrestler.Form.Group);
            anim.SetInteger("Size_ID", (int)currentWrestler.Form.Group);

            // An in-range playerIndex replaces that entry; a negative or too-large index appends
            // instead. For example, with 2 entries, both playerIndex 2 and -1 add a third entry at
            // index 2.
            if (playerIndex >= 0 && playerIndex < WrestlerFightController.Instance.AllWrestlers.Count)
            {
                WrestlerFightController.Instance.AllWrestlers[playerIndex] = wrestlerModel;
            }
            else
            {
                WrestlerFightController.Instance.AllWrestlers.Add(wrestlerModel);
            }

            if (playerIndex >= 0 && playerIndex < WrestlerFightController.Instance.WrestlersByType[teamIndex].Count)
            {
                WrestlerFightController.Instance.WrestlersByType[teamIndex][playerIndex] = wrestlerModel;
            }
            else
            {
                WrestlerFightController.Instance.WrestlersByType[teamIndex].Add(wrestlerModel);
            }
        }

        if (result != null)
        {
            result.wrestler = wrestlerModel;
        }

        if (loadWrestlerCallback != null)
        {
            loadWrestlerCallback(result, callbackParam);
        }
    }

    /// <summary>
    /// Moves chair to tr's x and y plus the offsets, forces z to 0, and copies tr's rotation. For
    /// example, tr at (1, 2, 5) with offsets 0.5 and -1 puts the chair at (1.5, 1, 0).
    /// </summary>
    private void OffsetCharacterObject(Transform tr, Transform chair, float offsetX, float offsetY)
    {
        Vector3 offset;

        offset = new Vector3(tr.position.x + offsetX, tr.position.y + offsetY, 0);

        chair.position = offset;
        chair.rotation = tr.rotation;
    }

    /// <summary>
    /// Hides the game-over popup, resets both players and rebuilds the hero HUD. It then makes
    /// Players[0] current again, restarts the puzzle game and returns to the Waiting state.
    /// </summary>
    public void TEMP_Retry()
    {
        if (TEMP_gameOverPopup != null)
        {
            TEMP_gameOverPopup.SetActive(false);
        }

        Players[0].Reset();
        Players[1].Reset();
        BattleHudController.Instance.PopulateHeroHUD();
        this.currentPlayer = Players[0];        
        PZGame.Instance.StartGame();
        SetGameState(GameState.Waiting);
    }

    /// <summary>
    /// A null playerState falls back to CurrentPlayer. Gem types are matched against each ability
    /// item's form CType by lowercased name, so letter case never blocks a match.
    /// </summary>
    public AbilityState GetAbilityState(PlayerState playerState, GemType gemType)
    {
        if (playerState == null)
        {
            playerState = CurrentPlayer;
        }
        AbilityState abilityState = playerState.AbilitySet.Find(m =>
        {
            return m.Item.Form.CType.ToString().ToLower() == gemType.ToString().ToLower();
        });

        return abilityState;
    }

    /// <summary>
    /// Returns null instead of throwing when there is no current player or AbilitySet, or when slot
    /// is outside 0..Count-1.
    /// </summary>
    public AbilityState GetAbilityState(int slot)
    {
        PlayerState player = CurrentPlayer;
        if (player == null || player.AbilitySet == null 
            || slot < 0 || slot >= player.AbilitySet.Count)
        {
            return null;
        }
        AbilityState state = player.AbilitySet[slot];

        return state;
    }

    /// <summary>
    /// After OnEndAbilitySequence sets SelectedSlot to -1, this returns null.
    /// </summary>
    public AbilityState GetSelectedAbilityState()
    {
        return GetAbilityState(BattleHudController.Instance.SelectedSlot);
    }

    /// <summary>
    /// Matches by == on the entries, scanning from slot 0, and returns -1 when the ability is not
    /// in the set. A null player means the current player.
    /// </summary>
    public int GetAbilitySlotIndex(AbilityState ability, PlayerState player = null)
    {
        if (player == null)
        {
            player = CurrentPlayer;
        }
        for (int index = 0; index < player.AbilitySet.Count; index++)
        {
            if (player.AbilitySet[index] == ability)
            {
                return index;
            }
        }
        return -1;
    }

    /// <summary>
    /// Does nothing for a player who is already pinned. Otherwise it clears extra turns and the
    /// pinned damage total before the pin begins.
    /// </summary>
    private void StartPinEvent(PlayerState player)
    {
        if (player.pinned)
        {
            return;
        }

        inPinEvent = true;
        this.extraTurnCount = 0;
        this.SetBroadcastExtraTurn(false);
        pinnedAccumulatedDamage = 0;

        var quest = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;
        // If the EasyPin-aware pick yields nothing, a second pick is made with that flag off.
        string gemId = PZGameBoard.ChooseRandomGemID(true, quest.EasyPin, true);
        if (string.IsNullOrEmpty(gemId))
        {
            gemId = PZGameBoard.ChooseRandomGemID(true, false, true);
        }
        GemData gemData = DataManager<GemDataManager, GemData>.Instance.GetData(gemId);
        if (gemData != null)
        {
            // The pin value is origCalculatedDamage plus this player's accumulated damage,
            // truncated to int; for example, 120 and 35 give 155. The pin and its HUD start only
            // when the chosen gem id resolves to data.
            player.BeginPin(3, GemType.Rainbow, (int)((double)origCalculatedDamage + accumulatedDamage[player.Type.IntValue]));
            // Run the tween so the HUD for the pinned timer & gauge comes into display.        
            BattleHudController.Instance.DisplayPinnedGemCount = -1;
            BattleHudController.Instance.PinnedTotalFillAmount = 0;
            // Players[1 - index] is the opponent, so index 0 checks player 1's side and index 1
            // checks player 0's.
            BattleHudController.Instance.displayActualKickoutAmount = DoBlockGemsExist(Players[1 - player.Type.IntValue]);
            if (player.HP > 0)
            {
                BattleHudController.Instance.UpdatePinnedIcon();
            }
            var pinController = player == Players[0] ? player1pinned : player2pinned;
            if (pinController != null)
            {
                pinController.Play();
            }
            if (enableAIvsAILogging)
            {
                AIvsAIWrestlerStats stats = GetAIvsAIWrestlerStats(player);
                if (stats != null)
                {
                    // HP at pin time is recorded, clamped to 0, only while pinnedCount fits pinHP;
                    // the count still grows past the array's end.
                    if (stats.pinnedCount >= 0 && stats.pinnedCount < stats.pinHP.Length)
                    {
                        int hp = player.HP;
                        stats.pinHP[stats.pinnedCount] = hp >= 0 ? hp : 0;
                    }
                    stats.pinnedCount++;
                }
            }
        }
        // These HUD updates and the HP clamp run even when no gem data was found.
        BattleHudController.Instance.HideComboCounters();
        BattleHudController.Instance.HideGemCounters();

        BattleHudController.Instance.UpdateTurnCounterBig();

        if (player.HP <= 0)
        {
            player.HP = 0;
        }
    }

    /// <summary>
    /// Zeroes extra turns and starts the submission with the given values. It then refreshes the
    /// HUD and plays the highlight tween on every board block that carries the Submission modifier.
    /// </summary>
    public void StartSubmission(PlayerState player, int submissionDamage, int submissionGemCount, GemType submissionGemType, GemType replacedGemType, GemSelectionType selectionType,
        GemModifier replaceModifier, object replaceModifierParam1, object replaceModifierParam2)
    {
        this.extraTurnCount = 0;
        this.SetBroadcastExtraTurn(false);
        player.BeginSubmission(submissionDamage, submissionGemCount, submissionGemType, replacedGemType, selectionType, replaceModifier, replaceModifierParam1, replaceModifierParam2);
        BattleHudController.Instance.UpdatePinnedIcon();
        BattleHudController.Instance.OnStartSubmission();
        BattleHudController.Instance.HideComboCounters();
        BattleHudController.Instance.HideGemCounters();

        foreach (var block in PZGameBoard.Instance.Blocks)
        {
            if ((block != null) && (block.gemModifier == GemModifier.Submission) && (block.submissionHighlightTween != null))
            {
                block.submissionHighlightTween.Play();
            }
        }

        if (enableAIvsAILogging)
        {
            AIvsAIWrestlerStats stats = GetAIvsAIWrestlerStats(player);
            if (stats != null)
            {
                stats.submissionCount++;
            }
        }
    }

    /// <summary>
    /// Only the six listed colours count; Rainbow and every other gem type return false.
    /// </summary>
    public static bool IsColoredGem(GemType gemType)
    {
        switch (gemType)
        {
            case GemType.Black:
            case GemType.Red:
            case GemType.Blue:
            case GemType.Green:
            case GemType.Yellow:
            case GemType.Purple:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Clears the swapped cells and moves to the acting side's ability state. Player 1 turn states
    /// map to P1Ability and P2 AI or move states map to P2Ability. Any other state is resolved by
    /// whether currentPlayer is the user.
    /// </summary>
    public void OnStartAbilitySequence(AbilityState abilityState)
    {
        outcomeTrigger = OutcomeTrigger.ability;
        PZGame.Instance.SwappedGridCells[0] = null;
        PZGame.Instance.SwappedGridCells[1] = null;
        switch (mGameState)
        {
            case GameState.P1Turn:
            case GameState.P1PlayingMove:
                this.SetGameState(GameState.P1Ability);
                break;
            case GameState.P2AI:
            case GameState.P2PlayingMove:
                this.SetGameState(GameState.P2Ability);
                break;
            default:
                if (currentPlayer.Type == PlayerType.User)
                {
                    this.SetGameState(GameState.P1Ability);
                }
                else
                {
                    this.SetGameState(GameState.P2Ability);
                }
                break;
        }

        usingAbilityState = abilityState;
        usingAbility = true;
    }

    /// <summary>
    /// Resets the HUD slot selection and, if an ability was in use, clears the increased level
    /// stored for its CType on playerIndex.
    /// </summary>
    void OnEndAbilitySequence(int playerIndex)
    {
        BattleHudController.Instance.SelectedSlot = -1;

        if (usingAbilityState != null)
        {
            ClearIncreasedAbilityLevel(playerIndex, usingAbilityState.Item.Form.CType);

            usingAbilityState = null;
        }

        usingAbility = false;
    }

    /// <summary>
    /// Any existing block in the cell is destroyed first, and a rainbow gem is spawned only if the
    /// cell is empty afterwards. A cell that GetGridCell does not return is ignored.
    /// </summary>
    public void SpawnRainbowGem(int col, int row)
    {
        PZGameGridCell gridCell = PZGameBoard.Instance.GetGridCell(col, row);

        if (gridCell != null)
        {
            if (gridCell.block != null)
            {
                gridCell.block.DestroyBlock(null, -1, null, PZGameBlock.DestroyType.None, true);
            }

            if (gridCell.block == null)
            {
                PZGameBoard board = PZGameBoard.Instance;

                // The spawn position is the board's world position plus the block offset for that
                // column and row.
                float x = board.transform.position.x + board.GetBlockX(gridCell.gridColumn);
                float y = board.transform.position.y + board.GetBlockY(gridCell.gridRow);

                PZGameBoard.Instance.SpawnBlock(gridCell.gridColumn, gridCell.gridRow, x, y, null, GemType.Rainbow, false);

                // Switching to DestroyExistingMatches lets matches formed by the new gem resolve,
                // and rainbowGemCount counts each gem spawned.
                PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches, true);
                this.rainbowGemCount++;
            }
        }
    }

    /// <summary>
    /// Acts only while the current player is in a submission. A pending extra turn is spent instead
    /// of counting this as a submission turn. Otherwise the turn count rises, damage is applied and
    /// the submission gems are recounted and counted down; the submission ends once none remain.
    /// </summary>
    public void OnEndSubmissionTurn()
    {
        if (this.currentPlayer != null && this.currentPlayer.inSubmission)
        {
            if (this.extraTurnCount > 0)
            {
                this.DecrementExtraTurnCount();
                BattleHudController.Instance.ShowExtraTurnBanner(this.currentPlayer.Type.IntValue, 1);
            }
            else
            {
                this.currentPlayer.submissionTurnCount++;
                this.currentPlayer.pinnedGemCount = PZGameBoard.Instance.GetModifiedGemCount(GemModifier.Submission);

                if (IsUsingLadderUI())
                {
                    // With the ladder UI, the other player takes -1 damage each turn. The
                    // submission ends early once their HP is at or above MaxHP.
                    PlayerState otherPlayer = (this.currentPlayer == Players[0] ? Players[1] : Players[0]);
                    this.ApplyDamage(otherPlayer, -1);
                    if (otherPlayer.HP >= otherPlayer.MaxHP)
                    {
                        this.currentPlayer.inSubmission = false;
                        this.currentPlayer.pinnedGemCount = 0;
                        BattleHudController.Instance.pinMeter.SetWarningLight(currentPlayer.Type == PlayerType.User, false);
                        BattleHudController.Instance.UpdatePinnedIcon();
                    }
                }
                else
                {
                    // Without the ladder UI, the submitting player takes submissionDamage, shown
                    // with the special damage effect.
                    ApplyDamage(currentPlayer, (int)currentPlayer.submissionDamage);
                    BattleMessagesController.Instance.PlayDamageVFXSpecial(
                        currentPlayer, (int)currentPlayer.submissionDamage);
                }

                if (this.currentPlayer.pinnedGemCount <= 0)
                {
                    this.currentPlayer.pinnedGemCount = 0;
                    this.currentPlayer.inSubmission = false;
                    BattleHudController.Instance.pinMeter.SetWarningLight(currentPlayer.Type == PlayerType.User, false);
                    BattleHudController.Instance.UpdatePinnedIcon();
                }
                else if (!IsEndGame(this.currentPlayer.Type.IntValue))
                {
                    PZGameBoard.Instance.ProcessCountdownSubmissionGems();
                    this.currentPlayer.pinnedGemCount = PZGameBoard.Instance.GetModifiedGemCount(GemModifier.Submission);

                    if (this.currentPlayer.pinnedGemCount <= 0)
                    {
                        this.currentPlayer.pinnedGemCount = 0;
                        this.currentPlayer.inSubmission = false;
                        BattleHudController.Instance.pinMeter.SetWarningLight(currentPlayer.Type == PlayerType.User, false);
                        BattleHudController.Instance.UpdatePinnedIcon();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts PlayerAI_SelectGridCell as a coroutine on this component and returns immediately, so
    /// the results arrive only through the callbacks.
    /// </summary>
    public void RunSelectGridCellAI(int playerIndex, int selectionCount, System.Action<PZGameGridCell> callback, System.Action updateCallback, GemType matchGemType)
    {
        StartCoroutine(PlayerAI_SelectGridCell(playerIndex, selectionCount, callback, updateCallback, matchGemType));
    }
}
