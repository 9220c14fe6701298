/*
 * Applies damage and healing to the two battling players. It also turns destroyed gem matches into
 * team counters, line-clear effects, Rainbow Gem placement, ability-meter fills and pin-meter
 * movement, and loads the wrestler models for a fight. Damage from a finished fly effect or an
 * attack passes through GetBoostAdjustedDamage into ApplyDamage, which clamps HP, refreshes the
 * health bar and shows floating text. OnDestroyMatch handles one destroyed match and
 * OnDestroyBlock one removed gem, and both credit the shared Teams entry of whichever side
 * currentPlayer is. Loading runs as coroutines that yield between steps, unload the previous
 * wrestlers' bundles, build the new models and finally switch the game to the wrestler entrance
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MisaFen;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public partial class WPGame : Singleton<WPGame>
{
  #region Callback Functions
  /// <summary>
  /// Runs when a damage fly effect reaches its target, and lowers damageFlyFXCount by one for each
  /// finished effect, whether or not the damage is applied.
  /// </summary>
  private void FlyFXDoneCallback(PlayerState player, object param, Transform target)
  {
    --damageFlyFXCount;

    // param must be a boxed int; any other object makes the unboxing cast throw.
    int damage = (int)param;

    PlayerState delayedDamagePlayer;
    // A negative value is a heal for the player whose effect finished. A positive value hits the
    // other of the two Players. For example, -5 for Players[0] raises Players[0]'s HP by 5,
    // because ApplyDamage subtracts the value.
    if (damage < 0)
      delayedDamagePlayer = player;
    else
      delayedDamagePlayer = player == Players[0] ? Players[1] : Players[0];

    // If the player is pinned or in submission now, or any of the was* flags is set, the damage is
    // dropped rather than deferred, but the finish effect below still plays.
    if (!player.pinned && !wasPinned && !player.inSubmission && !wasInSubmission && !wasInLadderState)
    {
      // Without link damage, GetBoostAdjustedDamage leaves the value unchanged, so the raw amount
      // reaches HP.
      ApplyDamage(delayedDamagePlayer, damage, false);
    }

    BattleHudController hudController = BattleHudController.Instance;

    if (hudController.AttackFinishFXPrefab != null && !disableFX)
    {
      // The effect is spawned under the target and then moved to the position CalcTargetPosition
      // works out for it.
      GameObject obj = ParticleCanvasController.Instance.SpawnVFX(hudController.AttackFinishFXPrefab, target);
      obj.transform.position = hudController.CalcTargetPosition(target, obj);
    }
  }
  #endregion

  #region Damage Adjustment
  /// <summary>
  /// Only positive damage is changed; zero and negative (heal) values come back as given. Strike
  /// gems are read from the other player's side and Block gems from this player's side. Example:
  /// damage 10, Strike counters 3 and 2, one Block counter of 4, with boosts leaving them
  /// unchanged, gives 10 + (5 - 4) = 11; a Block total of 20 would give -5, which is raised to 1.
  /// </summary>
  int AdjustDamageForStrikeAndBlockGems(PlayerState player, int damage)
  {
    if (damage > 0)
    {
      PlayerState otherPlayer = player == Players[0] ? Players[1] : Players[0];

      int playerValue = player.Type.IntValue;
      int otherPlayerValue = otherPlayer.Type.IntValue;

      int singleGemValue = 0;
      float allStrikeGemValue = 0;

      List<PZGameBlock> strikeBlocks = PZGameBoard.Instance.GetModifiedGems(GemModifier.Strike, otherPlayerValue);

      foreach (PZGameBlock block in strikeBlocks)
      {
        if (block != null)
        {
          singleGemValue = block.Counter;
          // Each counter is boosted for player.Type before summing, but the popup below shows the
          // unboosted Counter.
          singleGemValue = BoostController.Instance.ApplyGemModifierEffectBoost(player.Type, singleGemValue, false, GemModifier.Strike);
          allStrikeGemValue += singleGemValue;

          // Every non-null Strike gem bounces and shows its number, even when the final clamp
          // cancels its effect.
          block.Bounce();
          BattleHudController.Instance.ShowDamage(block.gridCell, block.Counter);
        }
      }

      float allBlockGemValue = 0;
      List<PZGameBlock> blockBlocks = PZGameBoard.Instance.GetModifiedGems(GemModifier.Block, playerValue);

      foreach (PZGameBlock block in blockBlocks)
      {
        if (block != null)
        {
          singleGemValue = block.Counter;
          singleGemValue = BoostController.Instance.ApplyGemModifierEffectBoost(player.Type, singleGemValue, false, GemModifier.Block);
          allBlockGemValue += singleGemValue;

          block.Bounce();
          BattleHudController.Instance.ShowHeal(block.gridCell, block.Counter);
        }
      }

      // Strike adds to the damage, Block subtracts from it; at least 1 point always remains.
      damage += (int)(allStrikeGemValue - allBlockGemValue);

      if (damage < 1)
      {
        damage = 1;
      }
    }
    
    return damage;
  }

  #endregion

  #region Overridable
  /// <summary>
  /// Static, so the predicate is built once on first use and then shared by every instance.
  /// </summary>
  private static Predicate<PZGameBlock> isNotNull;

  /// <summary>
  /// Returns true when this player's side has at least one non-null Block gem. The list may hold
  /// null entries, so a plain count is not used; an empty list gives false.
  /// </summary>
  public bool DoBlockGemsExist(PlayerState player)
  {
    int playerValue = player.Type.IntValue;

    List<PZGameBlock> blockBlocks = PZGameBoard.Instance.GetModifiedGems(GemModifier.Block, playerValue);

    if (isNotNull == null)
    {
      isNotNull = delegate(PZGameBlock b)
      {
        return b != null;
      };
    }

    if (blockBlocks.Exists(isNotNull))
    {
      return true;
    }

    return false;
  }
  #endregion

  #region Public Functions
  /// <summary>
  /// Forwards every argument unchanged to ApplyDamage; the only difference is that _secondly has no
  /// default here.
  /// </summary>
  public int ApplyMoveDamage(PlayerState player, int damage, bool _secondly, bool silent=false, bool apply_link_damage=false, bool heal_self=false, GemType gem_type=GemType.None, AbilityType move_type=AbilityType.None)
  {
    return ApplyDamage(player, damage, _secondly, silent, apply_link_damage, heal_self, gem_type, move_type);
  }

  /// <summary>
  /// Positive damage lowers HP and negative damage raises it, capped at MaxHP and floored at 0, or
  /// at 1 when cantLose is set. The return value is the HP actually removed. Example: HP 20, damage
  /// 30 gives HP 0 and returns 20, or 19 with cantLose. HP 95 of 100 with damage -10 gives 100 and
  /// returns -5.
  /// </summary>
  public int ApplyDamage(PlayerState player, int damage, bool _secondly = false, bool silent=false, bool apply_link_damage=false, bool heal_self=false, GemType gem_type = GemType.None, AbilityType move_type = AbilityType.None)
  {
    PlayerState opponent = player == Players[0] ? Players[1] : Players[0];

    damage = GetBoostAdjustedDamage(player, damage, _secondly, silent, apply_link_damage, heal_self, gem_type, move_type);
    // Records the boosted amount before clamping, so overkill and heals (as negatives) are both
    // counted, indexed by the damaged player's type.
    accumulatedDamage[player.Type.IntValue] += damage;

    if (damage > 0)
    {
      // The opponent is credited with the unclamped boosted damage, while AI logging below uses
      // the clamped HP change.
      opponent.totalDamageDealt += damage;
    }

    int oldHp;
    bool submitNet = false;
    oldHp = player.HP;
    player.HP = player.HP - damage;
    if (player.HP > player.MaxHP)
      player.HP = player.MaxHP;
    if (player.HP <= 0)
    {
      // The zero-HP tutorial step only starts when HP really stays at 0, not when cantLose holds
      // it at 1.
      player.HP = player.cantLose ? 1 : 0;
      if (player.HP <= 0)
        TutorialController.Instance.StartTutorialIfPrevStateComplete("Fight4_OpponentZeroHP");
    }

    int damageDelta = oldHp - player.HP;
    // The health bar is refreshed on every call, even when silent is set or HP did not change.
    BattleHudController.Instance.UpdateHealthBar(player.Type.IntValue, -1, -1, true);

    if (!silent)
    {
      // Outside the ladder UI, lost HP shows damage text at index 0 for Players[0] and 1
      // otherwise. In the ladder UI, the same loss shows heal text at the opposite index, and
      // gains are shown the other way round.
      if (damageDelta > 0)
      {
        if (IsUsingLadderUI())
          BattleHudController.Instance.ShowHealText(damageDelta, player == Players[0] ? 1 : 0);
        else
          BattleHudController.Instance.ShowDamageText(damageDelta, player == Players[0] ? 0 : 1);

        // The gem counter goes to the other side's index and shows damageRemaining truncated to an
        // int.
        BattleHudController.Instance.ShowGemCounter(player == Players[0] ? 1 : 0, (int)damageRemaining);
      }
      else if (damageDelta < 0)
      {
        if (IsUsingLadderUI())
          BattleHudController.Instance.ShowDamageText(-damageDelta, player == Players[0] ? 1 : 0);
        else
          BattleHudController.Instance.ShowHealText(-damageDelta, player == Players[0] ? 0 : 1);
      }
    }
    
    if (submitNet && !isInPassiveBattlePhase())
    {
      StartPinEvent(player);
    }

    if (enableAIvsAILogging)
    {
      AIvsAIWrestlerStats opponentWrestlerStats = GetAIvsAIWrestlerStats(opponent);
      if (opponentWrestlerStats != null)
      {
        // Logs the clamped HP change, so overkill counts only the HP actually removed and a heal
        // is logged as a negative amount.
        opponentWrestlerStats.totalDamageDealt += damageDelta;
      }
    }
    
    return damageDelta;
  }

  /// <summary>
  /// Changes the value only when apply_link_damage is set. heal_self then chooses whether
  /// BoostController evaluates the move for the damaged player itself or for its opponent.
  /// Otherwise the damage is returned untouched.
  /// </summary>
  public int GetBoostAdjustedDamage(PlayerState player, int damage, bool _secondly, bool silent=false, bool apply_link_damage=false, bool heal_self=false, GemType gem_type = GemType.None, AbilityType move_type = AbilityType.None)
  {
    PlayerState opponent = player == Players[0] ? Players[1] : Players[0];

    if (apply_link_damage)
    {
      if (heal_self)
      {
        damage = BoostController.Instance.ApplyMoveDamage(player, damage, gem_type, move_type, _secondly);
      }
      else
      {
        damage = BoostController.Instance.ApplyMoveDamage(opponent, damage, gem_type, move_type, _secondly);
      }
    }

    return damage;
  }

  float GetColorStat(GemType gt, PlayerState player)
  {
    // A missing player has no stats, so 0 is returned instead of dereferencing null.
    if (player == null)
    {
      return 0;
    }

    return player.GetStatForGemType(gt);
  }

  /// <summary>
  /// Records the match, then handles straight 4-matches (line clears), 5-or-more matches (a Rainbow
  /// Gem), and for an active current player the ability-meter and pin-meter changes. It returns
  /// true on every path.
  /// </summary>
  public bool OnDestroyMatch(GemMatch info, List<GemMatch> allMatches)
  {
    if (enableAIvsAILogging)
    {
      var selectedSlotIdx = BattleHudController.Instance.SelectedSlot;
      AbilityState ability = selectedSlotIdx >= 0 ? GetAbilityState(selectedSlotIdx) : null;
      if (ability != null)
      {
        AIvsAIAbilityStats abilityStats = GetAIvsAIAbilityStats(ability);
        if (abilityStats != null)
        {
          abilityStats.gemMatchCount += info.origMatchCount;
        }
      }
    }
    
    // The cascade level is stamped from the board's current count. Swapped cells are copied in
    // only where the match has none of its own.
    info.cascadeLevel = PZGame.Instance.CascadeCount;

    if (info.SwappedGridCells[0] == null)
      info.SetSwappedGridCell(0, PZGame.Instance.SwappedGridCells[0]);
    if (info.SwappedGridCells[1] == null)
      info.SetSwappedGridCell(1, PZGame.Instance.SwappedGridCells[1]);

    matchList.Add(info);

    // Only an exact 4-match is handled here; 5 and above go to the Rainbow Gem block below, and
    // fourMatchCount rises even if the cells turn out not to be in one line.
    if (info.origMatchCount == 4)
    {
      TeamInfo team = Teams[currentPlayer.Type.IntValue];
      team.fourMatchCount += 1;
      if (enableAIvsAILogging)
      {
        var wrestlerStats = GetAIvsAIWrestlerStats(currentPlayer);
        if (wrestlerStats != null)
        {
          wrestlerStats.fourMatchCount++;
        }
      }

      // The loop checks whether the matched cells lie in one row or column. The first pair of
      // distinct consecutive cells sets the direction, and any later step off that row or column
      // clears hVmatch and stops the walk. Example: (row 2, col 1) to (row 2, col 4) gives
      // Horizontal with matchedRow 2. If no pair shares a row or column, direction stays None and
      // the switch below clears nothing.
      bool hVmatch = true;
      PZGameBoard.MatchDirection direction = PZGameBoard.MatchDirection.None;
      PZGameGridCell lastNode = null;
      int matchedRow = 0, matchedColumn = 0;
      PZGameGridCell firstNode = null, lastMatchNode = null;
      GemType commonGemType = GemType.None;
      foreach (PZGameGridCell node in info.matches)
      {
        if (firstNode == null)
        {
          firstNode = node;
        }

        lastMatchNode = node;

        if (lastNode != null)
        {
          // Repeated consecutive cells are skipped, so they neither set nor break the direction.
          if (node != lastNode)
          {
            // The gem type for the effect comes from the first non-Rainbow block after the first
            // cell; the first cell's own type is never read.
            if (commonGemType == GemType.None && node.block != null && node.block.gemType != GemType.Rainbow)
            {
              commonGemType = node.block.gemType;
            }

            switch (direction)
            {
              case PZGameBoard.MatchDirection.None:
                if (node.gridColumn == lastNode.gridColumn)
                {
                  direction = PZGameBoard.MatchDirection.Vertical;
                  matchedColumn = node.gridColumn;
                }
                else if (node.gridRow == lastNode.gridRow)
                {
                  direction = PZGameBoard.MatchDirection.Horizontal;
                  matchedRow = node.gridRow;
                }
                break;
              case PZGameBoard.MatchDirection.Horizontal:
                if (node.gridRow != lastNode.gridRow)
                {
                  hVmatch = false;
                }
                break;
              case PZGameBoard.MatchDirection.Vertical:
                if (node.gridColumn != lastNode.gridColumn)
                {
                  hVmatch = false;
                }
                break;
            }
          }
        }

        if (!hVmatch)
        {
          break;
        }

        lastNode = node;
      }

      if (hVmatch)
      {
        PZGameBlock.DestroyType destroyType = PZGameBlock.DestroyType.Match4;
        LORNETIASoundPlayer.Instance.PlayOneShot(RowClearSound);
        PZGameBoard board = PZGameBoard.Instance;
        switch (direction)
        {
          case PZGameBoard.MatchDirection.Horizontal:
            if (firstNode != null && firstNode.block != null && lastMatchNode != null && lastMatchNode.block != null)
            {
              // The end with the smaller column gets -1 and the other end gets 1. The smaller
              // end's last argument is 0.05, and the other end's is 0.05 × (origMatchCount + 1),
              // which is 0.25 for a 4-match.
              if (firstNode.gridColumn < lastMatchNode.gridColumn)
              {
                PZGame.Instance.ClearGems(
                  destroyType,
                  firstNode.block,
                  -1,
                  0,
                  false,
                  info,
                  0.05f);
                PZGame.Instance.ClearGems(
                  destroyType,
                  lastMatchNode.block,
                  1,
                  0,
                  false,
                  info,
                  0.05f * (info.origMatchCount + 1));
              }
              else
              {
                PZGame.Instance.ClearGems(
                  destroyType,
                  firstNode.block,
                  1,
                  0,
                  false,
                  info,
                  0.05f * (info.origMatchCount + 1));
                PZGame.Instance.ClearGems(
                  destroyType,
                  lastMatchNode.block,
                  -1,
                  0,
                  false,
                  info,
                  0.05f);
              }

              // Prefabs are indexed by the gem type's position in Enum.GetValues, which lists
              // values in ascending numeric order. A position past the end of the array, or
              // disabled FX, gives no effect.
              int index = Array.IndexOf(Enum.GetValues(typeof(GemType)), commonGemType);
              if (index >= 0 && index < horizontalLineClearPrefabs.Length && !disableFX)
              {
                GameObject lineClearPrefab = horizontalLineClearPrefabs[index];
                if (lineClearPrefab != null)
                {
                  // The horizontal effect is a child of the board, placed at the first cell's
                  // height with its x moved to the board's own x.
                  GameObject fx = PZGameBoard.Instance.transform.InstantiateAsChild(lineClearPrefab);
                  if (fx != null)
                  {
                    fx.transform.position = firstNode.transform.position;
                    Vector3 fxPos = fx.transform.position;
                    Vector3 gbPos = PZGameBoard.Instance.transform.position;
                    fxPos.x = gbPos.x;
                    fx.transform.position = fxPos;
                  }
                }
              }
            }
            break;
          case PZGameBoard.MatchDirection.Vertical:
            if (firstNode != null && firstNode.block != null && lastMatchNode != null && lastMatchNode.block != null)
            {
              // Same rule as the horizontal case, using rows: the smaller-row end gets -1 with the
              // short delay value.
              if (firstNode.gridRow < lastMatchNode.gridRow)
              {
                PZGame.Instance.ClearGems(
                  destroyType,
                  firstNode.block,
                  0,
                  -1,
                  false,
                  info,
                  0.05f);
                PZGame.Instance.ClearGems(
                  destroyType,
                  lastMatchNode.block,
                  0,
                  1,
                  false,
                  info,
                  0.05f * (info.origMatchCount + 1));
              }
              else
              {
                PZGame.Instance.ClearGems(
                  destroyType,
                  firstNode.block,
                  0,
                  1,
                  false,
                  info,
                  0.05f * (info.origMatchCount + 1));
                PZGame.Instance.ClearGems(
                  destroyType,
                  lastMatchNode.block,
                  0,
                  -1,
                  false,
                  info,
                  0.05f);
              }

              int index = Array.IndexOf(Enum.GetValues(typeof(GemType)), commonGemType);
              if (index >= 0 && index < verticalLineClearPrefabs.Length && !disableFX)
              {
                GameObject lineClearPrefab = verticalLineClearPrefabs[index];
                if (lineClearPrefab != null)
                {
                  Transform vfxCanvasTransform = ParticleCanvasController.Instance.transform;
                  // The vertical effect normally goes on the particle canvas. A prefab on the
                  // board's layer is parented to the board instead. Its y is then moved to the
                  // board's y.
                  if (lineClearPrefab.layer == board.gameObject.layer)
                  {
                    vfxCanvasTransform = board.transform;
                  }
                  GameObject fx = ParticleCanvasController.Instance.SpawnVFX(lineClearPrefab, vfxCanvasTransform);
                  if (fx != null)
                  {
                    fx.transform.position = firstNode.transform.position;
                    Vector3 fxPos = fx.transform.position;
                    fxPos.y = PZGameBoard.Instance.transform.position.y;
                    fx.transform.position = fxPos;
                  }
                }
              }
            }
            break;
        }
      }
    }

    // Any match of five or more counts toward fiveMatchCount and tries to place one Rainbow Gem.
    if (info.origMatchCount >= 5)
    {
      TeamInfo team = Teams[currentPlayer.Type.IntValue];
      team.fiveMatchCount += 1;
      PZGameGridCell gemTargetNode = null;
      // Only the first, player-swapped match (no cascade) spawns the Rainbow Gem at the swapped cell.
      if (PZGame.Instance.CascadeCount <= 0 && rainbowGemCount <= 0 && PZGame.Instance.SwappedGridCells[0] != null)
      {
        gemTargetNode = PZGame.Instance.SwappedGridCells[0];
        // The swapped cell is rejected if its block already has a pending respawn type. It is also
        // rejected if it holds a Rainbow gem that no current match removes. The random choice
        // below then takes over.
        if (gemTargetNode.block != null && gemTargetNode.block.respawnGemType != GemType.None)
        {
          gemTargetNode = null;
        }
        else if (gemTargetNode.block != null && gemTargetNode.block.gemType == GemType.Rainbow &&
                 !PZGameBoard.MatchListContainsGridCell(allMatches, gemTargetNode) &&
                 !info.matches.Contains(gemTargetNode))
        {
          gemTargetNode = null;
        }
      }
      // Also reached on cascades, or while rainbowGemCount is above zero.
      if (gemTargetNode == null)
      {
        gemTargetNode = ChooseRandomGridCellForRainbowGem(info.matches);
      }

      if (gemTargetNode != null)
      {
        // banner
        BattleHudController.Instance.ShowWildCardBanner(currentPlayer == Players[0] ? 0 : 1);

        // call spawner
        if (gemTargetNode.block != null &&
           (gemTargetNode.block.isBeingDestroyed ||
            PZGameBoard.MatchListContainsGridCell(allMatches, gemTargetNode) ||
            info.matches.Contains(gemTargetNode)))
        {
          gemTargetNode.block.respawnGemType = GemType.Rainbow;
          rainbowGemCount++;
        }
        else
        {
          // Otherwise the Rainbow Gem is spawned at once at the cell's column and row.
          SpawnRainbowGem(gemTargetNode.gridColumn, gemTargetNode.gridRow);
        }
      }
    }

    // Ability Fill Stuff Here, only for non-Passive

    if (!currentPlayer.pinned && !currentPlayer.inSubmission && !inLadderState)
    {
      List<GemType> gemTypeList = info.GetUniqueGemTypes();
      for (int j = 0; j < gemTypeList.Count; j++)
      {
        GemType type = gemTypeList[j];

        if (type == GemType.Rainbow)
        {
          continue;
        }

        // Only the boost's difference is passed to FillAbilityMeter in this method. Example: a
        // base of 3 boosted to 5 adds 2 to every ability whose CType is that gem type; a boost
        // that lowers the amount gives a negative delta.
        int baseAbilityFillAmount = info.CalcAbilityFillAmount(type);

        int fillAmount = BoostController.Instance.ApplyMoveChargeCount(CurrentPlayer.Type, baseAbilityFillAmount, type);

        int delta = fillAmount - baseAbilityFillAmount;

        if (delta != 0)
        {
          for (int i = 0; i < currentPlayer.AbilitySet.Count; ++i)
          {
            AbilityState abilityState = currentPlayer.AbilitySet[i];
            if (abilityState != null && abilityState.Item.Form.CType == type)
            {
              BattleHudController.Instance.FillAbilityMeter(abilityState, delta, false, type);
            }
          }
        }
      }

      // Each gem's multiplier goes through CalcPinMeterMovementAmount before summing. Example:
      // three gems with multiplier 1 on the user's turn, with the opponent above 0 HP, total 3; on
      // the opponent's turn the total is -3.
      int totalMatchPinMeterMovementAmount = 0;
      int multiplierCount = info.gems.Count;

      for (int i = 0; i < multiplierCount; ++i)
      {
        totalMatchPinMeterMovementAmount += CalcPinMeterMovementAmount(info.GetMultiplier(i));
      }

      // On the opponent's turn, the boost modifier is taken from Players[1]'s wrestler with
      // reverse set; otherwise from Players[0]'s.
      bool reverse = currentPlayer.Type == PlayerType.Opponent;
      WrestlerItem wrestler = !reverse ? Players[0].Wrestler : Players[1].Wrestler;
      int modifiedMovementAmount = BoostController.Instance.GetPinMovementModifier(totalMatchPinMeterMovementAmount, wrestler, reverse);

      // MovePinMeter passes this value through CalcPinMeterMovementAmount again before moving the
      // notch index, and the loot-cascade state skips the move entirely.
      if (modifiedMovementAmount != 0
          && mGameState != GameState.HealthCountdown_LootCascade)
      {
        MovePinMeter(modifiedMovementAmount);
      }
    }

    return true;
  }

  /// <summary>
  /// Runs for one removed gem. It adds the gem's multiplier to the current team's gemCount and,
  /// where the rules below allow, to lootGemCount and the pin meter.
  /// </summary>
  public void OnDestroyBlock(PZGameBlock block, GemMatch match, int matchIndex)
  {
    if (enableAIvsAILogging)
    {
      var wrestlerStats = GetAIvsAIWrestlerStats(currentPlayer);
      if (wrestlerStats != null)
      {
        wrestlerStats.destroyedGemCount++;
        if (wrestlerStats.destroyedGemCountPerGemType.ContainsKey(block.gemType))
        {
          wrestlerStats.destroyedGemCountPerGemType[block.gemType] += 1;
        }
        else
        {
          wrestlerStats.destroyedGemCountPerGemType[block.gemType] = 1;
        }
      }
    }
    
    TeamInfo team = Teams[currentPlayer.Type.IntValue];

    team.gemCount += block.GetMultiplier();

    // A gem counts as loot if it is a Loot gem. A multi-colour gem also counts when it sits within
    // the first origMatchCount positions of a match that contains Loot.
    if (block.gemType == GemType.Loot ||
        (PZGameBlock.CanMatchMultipleColors(block.gemType) && match != null &&
         match.ContainsGemType(GemType.Loot) && matchIndex < match.origMatchCount))
    {
      // && binds tighter than ||, so loot is counted when the player is neither pinned nor in
      // submission, or at any time during the loot cascade state.
      if (!currentPlayer.pinned && !currentPlayer.inSubmission || mGameState == GameState.HealthCountdown_LootCascade)
      {
        team.lootGemCount += block.GetMultiplier();
      }
    }

    // The pin meter moves by this gem's multiplier only when the meter is in use, the player is
    // not pinned, the phase is not passive and the loot cascade is not running.
    if (IsUsingPinMeter() && !currentPlayer.pinned && !isInPassiveBattlePhase()
        && mGameState != GameState.HealthCountdown_LootCascade)
    {
      MovePinMeter(block.GetMultiplier());
    }
  }

  /// <summary>
  /// Always credits the User team, whatever currentPlayer is. Null blocks and non-Loot gems are
  /// ignored.
  /// </summary>
  public void AddUserLootGemCount(PZGameBlock _block)
  {
    if (_block != null && _block.gemType == GemType.Loot)
    {
      TeamInfo team = Teams[PlayerType.User.IntValue];
      team.lootGemCount += _block.GetMultiplier();
    }
  }

  /// <summary>
  /// Starts from the gem multiplier, scales it by PinBarMovementMultiplierNoHealth when the
  /// opponent player is at 0 HP, and negates it on the opponent's turn. Example: multiplier 2 and a
  /// scale of 3 with the opponent at 0 HP gives 6, or -6 on the opponent's turn.
  /// </summary>
  int CalcPinMeterMovementAmount(int _multiplier)
  {
    int delta = 1;
    bool hasRedMatch = false;

    if (!hasRedMatch)
    {
      delta = _multiplier;
    }

    if (OpponentPlayer.HP == 0)
    {
      delta *= MiscParams.PinBarMovementMultiplierNoHealth;
    }

    if (currentPlayer.Type == PlayerType.Opponent)
    {
      delta *= -1;
    }

    return delta;
  }

  void MovePinMeter(int _multiplier)
  {
    int delta = CalcPinMeterMovementAmount(_multiplier);
    PinMeter.Instance.IncrementNotchIndex(delta);
  }

  /// <summary>
  /// Works on a copy so the caller's list is untouched. It draws random cells and accepts one that
  /// is empty, or holds a non-Rainbow gem with no pending respawn, and is neither swapped cell.
  /// Each rejected cell is removed, so every cell is tried at most once, and null comes back when
  /// none qualifies or the list is empty.
  /// </summary>
  private PZGameGridCell ChooseRandomGridCellForRainbowGem(List<PZGameGridCell> matches)
  {
    List<PZGameGridCell> matchesClone = new List<PZGameGridCell>();
    matchesClone.AddRange(matches);

    while (matchesClone.Count > 0)
    {
      int randomIndex = LORNETIARandom.GetRandomIndex(matchesClone.Count);
      PZGameGridCell node = matchesClone[randomIndex];
      if (node != null)
      {
        if (node.block == null || (node.block.gemType != GemType.Rainbow && node.block.respawnGemType == (GemType.None)))
        {
          if (node != PZGame.Instance.SwappedGridCells[0] && node != PZGame.Instance.SwappedGridCells[1])
          {
            return node;
          }
        }
      }
      matchesClone.RemoveAt(randomIndex);
    }

    return null;
  }

  #endregion

  #region Private Functions - Debug Only
  /// <summary>
  /// Destroys the current models through DestroySS, then reruns LoadLevel with the runtime reload
  /// flag and DebugFillCycledCharacter as the completion callback.
  /// </summary>
  public void DebugCycleJaeger()
  {
    WrestlerFightController.Instance.DestroySS();

    StartCoroutine(LoadLevel(true, DebugFillCycledCharacter));
  }

  private void DebugFillCycledCharacter()
  {
  }

  #endregion
  
  #region Wrestler Loading
  /// <summary>
  /// Yields one frame before Setup, before reading the quest and again before loading. The battle
  /// background coroutine is started but not awaited, so it runs alongside LoadWrestlers. The
  /// callback runs only after the wrestlers have loaded.
  /// </summary>
  private IEnumerator LoadLevel(bool _reloadRuntime = false, System.Action _callback = null)
  {
    // Spread out the work to prevent frame spikes
    yield return null;
    Setup(_reloadRuntime);

    yield return null;
    QuestData qData = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;
    yield return null;
    
    StartCoroutine(WrestlerFightController.Instance.LoadBattleBG(qData));
    yield return StartCoroutine(LoadWrestlers());
    
    if (_callback != null)
      _callback();
  }

  private IEnumerator LoadWrestlers()
  {
    // Instantiated once and kept, so later loads reuse the same override controller.
    if (wrestler_animator == null)
    {
      // Create child for backup
      wrestler_animator = UnityEngine.Object.Instantiate(WrestlerFightController.Instance.StyleOverrideController);
    }

    // Wait a frame for any destruction from the previous match
    yield return null;

    // Spread frame spike out by forcing run of unload on previous loads
    UnloadWrestlers();

    // Unused assets are unloaded asynchronously, and loading waits until the memory manager is no
    // longer busy.
    LORNETIAMemoryManager.Instance.UnloadUnusedAssetsAsync();
    while (LORNETIAMemoryManager.Instance.busy)
    {
      yield return null;
    }

    // Tracks per team whether the battling slot is filled yet. Team indices come from
    // Type.IntValue and must be 0 or 1 to fit this array.
    bool[] first = new bool[2] { true, true };
    WrestlerFightController.Instance.AllWrestlers.Clear();
    foreach (List<WrestlerModel> wm in WrestlerFightController.Instance.WrestlersByType)
      wm.Clear();
	  
    for (int i = 0; i < AllPlayers.Length; ++i)
    {
      if (AllPlayers[i] == null || AllPlayers[i].Wrestler == null)
        continue;

      int teamIndex = AllPlayers[i].Type.IntValue;

      // visualData is the equipped skin visual, and it is used whenever loading from
      // ODB.
      SkinVisualData visualData = AllPlayers[i].Wrestler.EquipedSkinVisual;
      // When loading from ODB, the character bundle is awaited before LoadWrestler runs. The skin
      // texture bundle is loaded too when the dev skin is active and a non-default skin is
      // equipped.
      if (LORNETIAResourceManager.Instance.LoadSSFromODB())
      {
        yield return visualData.LoadCharacterAssetBundleAsync();
      }
      if (UIManager.Instance.DevSkin_Active && LORNETIAResourceManager.Instance.LoadSSFromODB() && !AllPlayers[i].Wrestler.IsEquipedSkinVisualDefault())
      {
        yield return visualData.LoadSSTextureAssetBundleAsync();
      }
      WrestlerModel NewCharacter = null;
      // LoadWrestler runs its coroutine to completion within this frame.
      NewCharacter = LoadWrestler(AllPlayers[i].Wrestler, teamIndex, i);
      
      if (NewCharacter != null)
      {
        if (NewCharacter.gameObject != null)
        {
          // The player index is appended to the object name, so two copies of one wrestler stay
          // distinguishable.
          NewCharacter.gameObject.name += (i);
        }

        // The first model loaded for each team becomes that team's battling wrestler; later ones
        // for the same team are parked in the empty animation state.
        if (first[teamIndex])
        {
          first[teamIndex] = false;

          WrestlerFightController.Instance.Wrestlers[teamIndex] = NewCharacter;
        }
        else if (NewCharacter != null && NewCharacter.animator != null)
        {
          // Non-battling wrestlers go into empty state, preventing animation of them
          NewCharacter.animator.Play("Empty_Reset");
        }
      }
    }

    if (camera_animator == null)
    {
      // Create child for backup
      camera_animator = UnityEngine.Object.Instantiate(WrestlerFightController.Instance.StyleOverrideCamController);
    }
    // The style camera's animator is switched to the kept camera override controller before
    // runtime animation packages are reloaded over it.
    Animator camera_anim_source = WrestlerFightCamera.Instance.StyleCam.CamAlignNodeAnim;
    camera_anim_source.runtimeAnimatorController = camera_animator;

    // Overwrite any custom animations with loaded versions.
    ReloadRuntimeAnimationPackages();
    
    if (enableAIvsAILogging)
    {
      InitAIvsAILogging();
    }
    
    // hide the non-battling wrestlers
    for (int i = 1; i < UserPlayers.Length; ++i)
    {
      EnableWrestlerRenderers(WrestlerFightController.Instance.WrestlersByType[0][i], false);
    }

    for (int i = 1; i < OpponentPlayers.Length; ++i)
    {
      EnableWrestlerRenderers(WrestlerFightController.Instance.WrestlersByType[1][i], false);
    }

    if (!KFFLODManager.IsLowEndDevice())
    {
      QuestData qData = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;
      string basePrefix = "Q_FTUE_";
      if (qData != null && qData.ID.StartsWith(basePrefix))
      {
        // int.Parse throws if the text after the prefix is not a whole number.
        int questNumber = int.Parse(qData.ID.Substring(basePrefix.Length));

        int nextTutorialStateIndex = questNumber + 1;
        string tutorialStateName = "Fight" + nextTutorialStateIndex;
      }

      // The low-end manager is started with the notch crack delay on low-end devices, and on other
      // devices only when the CPU is reported as low.
      if (KFFLODManager.IsLowCPUAny())
      {
        LowEndManager.Instance.InitDelayed(HEALTH_COUNTDOWN_NOTCH_CRACK_DURATION);
      }
    }
    else
    {
      LowEndManager.Instance.InitDelayed(HEALTH_COUNTDOWN_NOTCH_CRACK_DURATION);
    }

    // Waits the notch crack duration, then until the loading screen is ready or absent, before
    // starting the wrestler entrance.
    yield return new WaitForSeconds(HEALTH_COUNTDOWN_NOTCH_CRACK_DURATION);

    while (LoadingScreenController.HasInstance && !LoadingScreenController.Instance.ReadyToMoveForward)
    {
      yield return null;
    }
    
    SetGameState(GameState.WrestlerEntrance);
  }

  /// <summary>
  /// Unloads the character bundle of every player whose wrestler form is not required, plus its
  /// skin variant bundle when the dev skin is active. Required wrestlers keep their bundles loaded.
  /// </summary>
  public void UnloadWrestlers()
  {
    RequiredWrestlerDataManager rwDM = DataManager<RequiredWrestlerDataManager, RequiredWrestlerData>.Instance;
    for (int i = 0; i < AllPlayers.Length; ++i)
    {
      if (AllPlayers[i] != null && AllPlayers[i].Wrestler != null && AllPlayers[i].Wrestler.Form != null && !rwDM.IsRequiredWrestler(AllPlayers[i].Wrestler.Form))
      {
        AllPlayers[i].Wrestler.EquipedSkinVisual.UnloadODBAssetBundle(ODBPackageType.CHARACTER);
        if (UIManager.Instance.DevSkin_Active)
        {
            AllPlayers[i].Wrestler.EquipedSkinVisual.UnloadODBAssetBundle(ODBPackageType.SKIN_VARIANT);
        }
      }
    }
  }
  
  void LoadResourceCallback(object obj, object param)
  {
    // param must be a LoadResourceCallbackParam; otherwise the as-cast gives null and the
    // assignment throws.
    LoadResourceCallbackParam callbackParam = param as LoadResourceCallbackParam;
    callbackParam.loadedResource = obj;
  }
  
  /// <summary>
  /// Drains the loading coroutine with MoveNext in a single frame, so anything it yields is stepped
  /// past, not waited on. It returns null when the coroutine leaves no wrestler in the result.
  /// </summary>
  private WrestlerModel LoadWrestler(WrestlerItem currentWrestler, int teamIndex, int playerIndex)
  {  
    LoadWrestlerResult result = new LoadWrestlerResult();
    IEnumerator e = LoadWrestlerCoroutine(currentWrestler, teamIndex, playerIndex, result, null, null, false);
    while (e.MoveNext()) ;
    return result.wrestler;
  }
  #endregion
}
