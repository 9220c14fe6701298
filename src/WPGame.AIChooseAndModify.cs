/*
 * Picks, on behalf of the AI, the board cell that should receive the gem modifier of the currently
 * selected ability. The modifier and its two parameters come from the ability's trigger data. Each
 * modifier family has its own scoring: some cases look only at the AI's own best move, some call
 * GetOpponentMatchList to simulate the opponent's replies, and some score every cell on the board.
 * Ties at the winning score are broken at random. If no case yields a cell, a three-pass fallback
 * picks a random eligible cell under looser rules each pass. The coroutine stores its pick in
 * PlayerAI_SelectGridCellForChooseAndModify_selectedGridcell, so callers run it with
 * StartCoroutine and read that field after it finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

public partial class WPGame : MisaFen.Singleton<WPGame>
{
    /// <summary>
    /// Coroutine that leaves its chosen cell, or null, in
    /// PlayerAI_SelectGridCellForChooseAndModify_selectedGridcell instead of returning it. Several
    /// cases yield while the board or the opponent's replies are simulated. The field is written
    /// only as the last step, so it holds the earlier value until the coroutine completes. Every
    /// case rejects cells that AbilityHelp already marks as selected and cells whose block refuses
    /// the modifier through CanReceiveGemModifier.
    /// </summary>
    private IEnumerator PlayerAI_SelectGridCellForChooseAndModify(int playerIndex, bool chooseColumn, bool chooseRow, bool chooseArea = false, int areaXSize = 0, int areaYSize = 0, bool shouldMatchColor = false, GemType matchGemType = GemType.None)
    {
        PlayerState player = this.Players[playerIndex];
        // Assumes exactly two players: index 0 maps to 1, and every other index maps to 0.
        int otherPlayerIndex = (playerIndex == 0) ? 1 : 0;
        PlayerState otherPlayer = this.Players[otherPlayerIndex];
        // All modifier data below is read from this ability's item form, so a selected ability
        // must exist when the coroutine starts.
        AbilityState ability = this.GetSelectedAbilityState();
        PZGameBoard board = PZGameBoard.Instance;
        PZGameGridCell selectedGridcell = null;
        // TriggerVal2.MinVal is cast to the modifier enum. TriggerVal3's min and max stay boxed as
        // objects and are passed through unchanged to SetGemModifier and GetOpponentMatchList.
        GemModifier gemModifier = (GemModifier)ability.Item.Form.triggerScriptData.TriggerVal2.MinVal;
        object gemModifierParam1 = ability.Item.Form.triggerScriptData.TriggerVal3.MinVal;
        object gemModifierParam2 = ability.Item.Form.triggerScriptData.TriggerVal3.MaxVal;
        // A modifier with no case here leaves selectedGridcell null and goes straight to the
        // random fallback after the switch.
        switch (gemModifier)
        {
            case GemModifier.Multiplier:
            {
                // Multiplier goes onto a gem of the AI's own top move, meaning the first match of
                // the first group in the board's possible-match list.
                List<List<GemMatch>> possibleMatchList = board.GetPossibleMatchList();
                // This null-safe pick of element [0][0] recurs in most cases; it yields null when
                // there are no groups or the first group is empty, and the case then selects
                // nothing.
                GemMatch largestMatch = possibleMatchList != null && possibleMatchList.Count > 0 && possibleMatchList[0] != null && possibleMatchList[0].Count > 0 ? possibleMatchList[0][0] : null;
                // The null check sits in the loop condition, so with no top move the loop never
                // runs and the fallback decides.
                for (int i = 0; largestMatch != null && i < largestMatch.matches.Count; i++)
                {
                    PZGameGridCell gridcell = largestMatch.matches[i];
                    if (gridcell != null && gridcell.block != null && gridcell.block.GetGemModifier(playerIndex) == GemModifier.None && !AbilityHelp.Instance.IsGridCellSelected(gridcell) && gridcell.block.CanReceiveGemModifier(gemModifier))
                    {
                        // With shouldMatchColor set, only a block whose colour matches
                        // matchGemType under MatchAll qualifies. Without it, any eligible gem of
                        // the move does.
                        if (!shouldMatchColor || PZGameBlock.DoBlockColorsMatch(gridcell.block.gemType, matchGemType, PZGameBlock.BlockColorMatchType.MatchAll))
                        {
                            // The first qualifying cell in the match's own cell order wins, so
                            // this case is deterministic and never uses the random tie-break.
                            selectedGridcell = gridcell;
                            break;
                        }
                    }
                }
                    
            }
                break;
            case GemModifier.Immobile:
            {
                List<List<GemMatch>> matches = board.GetPossibleMatchList();
                // Immobile needs the AI's top move only to exclude it. The target is chosen from
                // the opponent's replies, not from the AI's move.
                GemMatch largestMatch = matches != null && matches.Count > 0 && matches[0] != null && matches[0].Count > 0 ? matches[0][0] : null;
                if (largestMatch != null)
                {
                    List<List<GemMatch>> opponentMatches = new List<List<GemMatch>>();
                    List<PZGameBlock> destroyedBlocks = new List<PZGameBlock>();
                    // GetOpponentMatchList fills opponentMatches with groups of opponent moves and
                    // destroyedBlocks with blocks. Waiting on it through StartCoroutine means both
                    // lists are complete before scoring starts.
                    yield return StartCoroutine(GetOpponentMatchList(gemModifier, gemModifierParam1, gemModifierParam2, ability, playerIndex, opponentMatches, destroyedBlocks));

                    // Scores map to cell lists. A cell is added only when its score is at least
                    // the running maximum, and only the list at the final maximum is used. For
                    // scores 5, 8, 3, 8 in that order, keys 5 and 8 are created, 3 is dropped, and
                    // one of the two cells at 8 is chosen at random.
                    Dictionary<int, List<PZGameGridCell>> dict = new Dictionary<int, List<PZGameGridCell>>();
                    int maxPriority = int.MinValue;
                    for (int i = 0; selectedGridcell == null && i < opponentMatches.Count; i++)
                    {
                        List<GemMatch> innerMatches = opponentMatches[i];
                        for (int j = 0; selectedGridcell == null && j < innerMatches.Count; j++)
                        {
                            GemMatch match = innerMatches[j];
                            // Opponent moves that IsInGemMatch reports as sharing gems with the
                            // AI's top move are ignored, so the modifier is not spent on gems the
                            // AI is about to clear.
                            if (largestMatch.IsInGemMatch(match.gems))
                            {
                                continue;
                            }
                            // Only the gems moved by the opponent's swap are candidates, because
                            // freezing one of them is what this case targets.
                            for (int k = 0; k < match.SwappedGems.Length; k++)
                            {
                                PZGameBlock gem = match.SwappedGems[k];
                                if (gem == null || largestMatch.IsInGemMatch(gem))
                                {
                                    continue;
                                }
                                if (gem != null && gem.GetGemModifierForOwner(playerIndex) == GemModifier.None && !AbilityHelp.Instance.IsGridCellSelected(gem.gridCell) && gem.CanReceiveGemModifier(gemModifier))
                                {
                                    // The candidate inherits the cached AI priority of the whole
                                    // opponent move it belongs to.
                                    int priority = match.CachedAIPriority;
                                    if (priority >= maxPriority)
                                    {
                                        maxPriority = priority;
                                        if (dict.ContainsKey(maxPriority))
                                        {
                                            dict[maxPriority].Add(gem.gridCell);
                                        }
                                        else
                                        {
                                            List<PZGameGridCell> gameGridCellList = new List<PZGameGridCell>();
                                            gameGridCellList.Add(gem.gridCell);
                                            dict[maxPriority] = gameGridCellList;
                                        }
                                    }
                                    // After the first eligible swapped gem of a match, the loop
                                    // stops whether or not its score was kept, so each opponent
                                    // move contributes at most one cell.
                                    break;
                                }
                            }
                        }
                    }

                    // dict is non-empty only if some score was kept, and then maxPriority is
                    // always one of its keys.
                    if (dict.Count > 0)
                    {
                        List<PZGameGridCell> gemsList = dict[maxPriority];
                        selectedGridcell = gemsList[LORNETIARandom.GetRandomIndex(gemsList.Count)];
                    }
                }
            }
                break;
            case GemModifier.Reinforced:
            {
                List<List<GemMatch>> matches = board.GetPossibleMatchList();
                // Reinforced also excludes moves that touch the AI's top move, but it keeps the
                // lowest score instead of the highest.
                GemMatch largestMatch = matches != null && matches.Count > 0 && matches[0] != null && matches[0].Count > 0 ? matches[0][0] : null;
                if (largestMatch != null)
                {
                    List<List<GemMatch>> opponentMatches = new List<List<GemMatch>>();
                    List<PZGameBlock> destroyedBlocks = new List<PZGameBlock>();
                    yield return StartCoroutine(GetOpponentMatchList(gemModifier, gemModifierParam1, gemModifierParam2, ability, playerIndex, opponentMatches, destroyedBlocks));

                    Dictionary<int, List<PZGameGridCell>> dict = new Dictionary<int, List<PZGameGridCell>>();
                    int minPriority = int.MaxValue;
                    for (int i = 0; selectedGridcell == null && i < opponentMatches.Count; i++)
                    {
                        List<GemMatch> innerMatches = opponentMatches[i];
                        for (int j = 0; selectedGridcell == null && j < innerMatches.Count; j++)
                        {
                            GemMatch match = innerMatches[j];
                            if (largestMatch.IsInGemMatch(match.gems))
                            {
                                continue;
                            }
                            // Opponent moves that already carry this modifier for this player are
                            // skipped, so the same move is not reinforced twice.
                            if (match.ContainsGemModifier(gemModifier, playerIndex))
                            {
                                continue;
                            }
                            // Unlike Immobile, every eligible cell of the opponent move is scored,
                            // not just the swapped ones.
                            for (int k = 0; k < match.matches.Count; k++)
                            {
                                PZGameGridCell matchGridcell = match.matches[k];
                                if (matchGridcell != null && matchGridcell.block != null && matchGridcell.block.GetGemModifierForOwner(playerIndex) == GemModifier.None && !AbilityHelp.Instance.IsGridCellSelected(matchGridcell) && matchGridcell.block.CanReceiveGemModifier(gemModifier))
                                {
                                    // Each cell is scored alone as a one-cell match, with the
                                    // opponent simulation's destroyedBlocks passed in, so the
                                    // score reflects that gem rather than the whole move.
                                    GemMatch srcMatch = new GemMatch(false);
                                    srcMatch.Add(matchGridcell);
                                    srcMatch.CacheAIPriority(false, player.GetAILookaheadLevel(), (bool)player.pinned, (bool)player.inSubmission, null, destroyedBlocks, null);

                                    int priority = srcMatch.CachedAIPriority;
                                    // The lowest score wins, with ties kept. For cell scores 4, 2,
                                    // 2 the minimum is 2, and one of the last two cells is chosen
                                    // at random.
                                    if (priority <= minPriority)
                                    {
                                        minPriority = priority;
                                        if (dict.ContainsKey(minPriority))
                                        {
                                            dict[minPriority].Add(matchGridcell);
                                        }
                                        else
                                        {
                                            List<PZGameGridCell> gameGridCellList = new List<PZGameGridCell>();
                                            gameGridCellList.Add(matchGridcell);
                                            dict[minPriority] = gameGridCellList;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // As with the maximum, minPriority is always a key whenever dict has entries.
                    if (dict.Count > 0)
                    {
                        List<PZGameGridCell> gemsList = dict[minPriority];
                        selectedGridcell = gemsList[LORNETIARandom.GetRandomIndex(gemsList.Count)];
                    }
                }
            }
                break;
            case GemModifier.RandomColor:
            {
                // RandomColor walks every group of the AI's possible moves in order and stops at
                // the first qualifying cell. The first match of the first group serves as the top
                // move to avoid.
                List<List<GemMatch>> matches = board.GetPossibleMatchList();
                for (int i = 0; i < matches.Count; i++)
                {
                    if (selectedGridcell != null)
                    {
                        break;
                    }
                    List<GemMatch> gemList = matches[i];
                    for (int j = 0; j < gemList.Count; j++)
                    {
                        if (selectedGridcell != null)
                        {
                            break;
                        }
                        GemMatch match = gemList[j];
                        // The top move itself is skipped first, and then any move overlapping it,
                        // so the AI's own best move is left intact.
                        if (match == matches[0][0])
                        {
                            continue;
                        }
                        if (matches[0][0].IsInGemMatch(match.gems))
                        {
                            continue;
                        }
                        // Moves that already contain this modifier are passed over, so one move
                        // does not receive it twice.
                        if (match.ContainsGemModifier(gemModifier))
                        {
                            continue;
                        }
                        // Only swapped cells that are not among the move's own matched cells
                        // qualify, which is the gem that would be swapped into place.
                        for (int k = 0; k < match.SwappedGridCells.Length; k++)
                        {
                            PZGameGridCell cell = match.SwappedGridCells[k];
                            if (!match.IsInGemMatch(cell) && cell != null && cell.block != null && cell.block.GetGemModifierForOwner(playerIndex) == GemModifier.None && !AbilityHelp.Instance.IsGridCellSelected(cell) && cell.block.CanReceiveGemModifier(gemModifier))
                            {
                                selectedGridcell = cell;
                                break;
                            }
                        }
                    }
                }
            
            }
                break;
            case GemModifier.Directional_Horizontal:
            case GemModifier.Directional_Vertical:
            case GemModifier.Directional_Cross:
            case GemModifier.Directional_X:
            case GemModifier.Blast:
            {
                // The possible-match list and every block are saved first because the steps below
                // write modifiers onto the board and overwrite the match list for a simulation.
                List<List<GemMatch>> oldlist = board.GetPossibleMatchList();
                PZGameBoard.SavedBlockInfo[] savedBlocks = board.SaveBlocks();

                // Cells already picked for this ability get the modifier temporarily, so the new
                // top move is computed as if earlier picks were applied.
                for (int i = 0; i < AbilityHelp.Instance.SelectedGridCells.Count; i++)
                {
                    PZGameGridCell selectedCell = AbilityHelp.Instance.SelectedGridCells[i];
                    if (selectedCell != null && selectedCell.block != null)
                    {
                        selectedCell.block.SetGemModifier(gemModifier, gemModifierParam1, gemModifierParam2, ability, playerIndex, false);
                    }
                }

                // The list is emptied before the search coroutine refills it, so newlist holds
                // only the result of the simulated board.
                board.SetPossibleMatchList(new List<List<GemMatch>>());
                // The search runs with this player's lookahead, pinned and submission state, and
                // waits until finished. The board holds the temporary modifiers during the yield.
                yield return StartCoroutine(board.AreThereAnyPotentialMatchesCoroutine(true, true, true, null, player.GetAILookaheadLevel(), (bool)player.pinned, (bool)player.inSubmission, 3, player));
                List<List<GemMatch>> newlist = board.GetPossibleMatchList();
                GemMatch largestMatch = newlist != null && newlist.Count > 0 && newlist[0] != null && newlist[0].Count > 0 ? newlist[0][0] : null;
                // The original list is put back at once, so later code sees the real moves and not
                // the simulated ones.
                board.SetPossibleMatchList(oldlist);

                if (largestMatch != null)
                {
                    Dictionary<int, List<PZGameGridCell>> dict = new Dictionary<int, List<PZGameGridCell>>();
                    int maxPriority = int.MinValue;
                    // Every eligible cell is tried in turn. Each one receives the modifier, the
                    // new top move is scored with it, and the cell is reset before the next cell
                    // is tried.
                    for (int i = 0; i < board.gridWidth; i++)
                    {
                        for (int j = 0; j < board.gridHeight; j++)
                        {
                            PZGameGridCell gridcell = board.GetGridCell(i, j);
                            if (gridcell != null && gridcell.block != null && gridcell.block.GetGemModifierForOwner(playerIndex) == GemModifier.None && !AbilityHelp.Instance.IsGridCellSelected(gridcell) && gridcell.block.CanReceiveGemModifier(gemModifier))
                            {
                                // The single block's state is saved before the trial modifier, so
                                // RestoreBlock can undo exactly this change.
                                PZGameBoard.SavedBlockInfo saved = gridcell.block.SaveBlock();
                                gridcell.block.SetGemModifier(gemModifier, gemModifierParam1, gemModifierParam2, ability, playerIndex, false);

                                // The top move's two cells are swapped on the board and inside the
                                // match object, so CacheAIPriority scores the board as it would
                                // stand after the move. The top move must have at least two
                                // swapped cells.
                                board.SwapBlocks(largestMatch.SwappedGridCells[0].gridColumn, largestMatch.SwappedGridCells[0].gridRow, largestMatch.SwappedGridCells[1].gridColumn, largestMatch.SwappedGridCells[1].gridRow);
                                PZGameBoard.SwapGridCells(largestMatch, largestMatch.SwappedGridCells[0].gridColumn, largestMatch.SwappedGridCells[0].gridRow, largestMatch.SwappedGridCells[1].gridColumn, largestMatch.SwappedGridCells[1].gridRow);
                                // The priority is cached on the shared largestMatch object, so it
                                // must be read before the next cell's trial overwrites it.
                                largestMatch.CacheAIPriority(false, player.GetAILookaheadLevel(), (bool)player.pinned, (bool)player.inSubmission, null, null, player);
                                // The same two swaps again return the board and the match to their
                                // earlier layout, which the next cell's trial depends on.
                                board.SwapBlocks(largestMatch.SwappedGridCells[0].gridColumn, largestMatch.SwappedGridCells[0].gridRow, largestMatch.SwappedGridCells[1].gridColumn, largestMatch.SwappedGridCells[1].gridRow);
                                PZGameBoard.SwapGridCells(largestMatch, largestMatch.SwappedGridCells[0].gridColumn, largestMatch.SwappedGridCells[0].gridRow, largestMatch.SwappedGridCells[1].gridColumn, largestMatch.SwappedGridCells[1].gridRow);

                                gridcell.block.RestoreBlock(saved);

                                // The highest score for the top move across all trial cells wins,
                                // with ties chosen at random from dict[maxPriority].
                                int priority = largestMatch.CachedAIPriority;
                                if (priority >= maxPriority)
                                {
                                    maxPriority = priority;
                                    if (dict.ContainsKey(maxPriority))
                                    {
                                        dict[maxPriority].Add(gridcell);
                                    }
                                    else
                                    {
                                        List<PZGameGridCell> gameGridCellList = new List<PZGameGridCell>();
                                        gameGridCellList.Add(gridcell);
                                        dict[maxPriority] = gameGridCellList;
                                    }
                                }

                                if (priority >= maxPriority)
                                {
                                    maxPriority = priority;
                                    if (dict.ContainsKey(maxPriority))
                                    {
                                        dict[maxPriority].Add(gridcell);
                                    }
                                    else
                                    {
                                        List<PZGameGridCell> gameGridCellList = new List<PZGameGridCell>();
                                        gameGridCellList.Add(gridcell);
                                        dict[maxPriority] = gameGridCellList;
                                    }
                                }
                            }
                        }
                    }

                    if (dict.Count > 0)
                    {
                        List<PZGameGridCell> cells = dict[maxPriority];
                        selectedGridcell = cells[LORNETIARandom.GetRandomIndex(cells.Count)];
                    }
                }

                // This undoes the modifiers written onto earlier-selected cells and any other
                // block change made since the save, including when no cell was picked. If the
                // coroutine is stopped during its yield, this line never runs.
                board.RestoreBlocks(savedBlocks);
            }
                break;
            case GemModifier.Silenced:
            case GemModifier.Injured:
            {
                // Both modifiers share one search. Silenced additionally requires gems that can
                // charge the opponent's ability and ranks them by ability fill, while Injured
                // ranks by damage.
                bool checkAbility = gemModifier == GemModifier.Silenced;

                List<List<GemMatch>> matches = board.GetPossibleMatchList();
                GemMatch largestMatch = matches != null && matches.Count > 0 && matches[0] != null && matches[0].Count > 0 ? matches[0][0] : null;
                if (largestMatch != null)
                {
                    List<List<GemMatch>> opponentMatches = new List<List<GemMatch>>();
                    List<PZGameBlock> destroyedBlocks = new List<PZGameBlock>();
                    yield return StartCoroutine(GetOpponentMatchList(gemModifier, gemModifierParam1, gemModifierParam2, ability, playerIndex, opponentMatches, destroyedBlocks));

                    Dictionary<int, List<PZGameGridCell>> dict = new Dictionary<int, List<PZGameGridCell>>();
                    int maxPriority = int.MinValue;
                    for (int i = 0; selectedGridcell == null && i < opponentMatches.Count; i++)
                    {
                        List<GemMatch> innerMatches = opponentMatches[i];
                        for (int j = 0; selectedGridcell == null && j < innerMatches.Count; j++)
                        {
                            GemMatch match = innerMatches[j];
                            if (largestMatch.IsInGemMatch(match.gems))
                            {
                                continue;
                            }
                            // Candidates are the gems each opponent move would destroy, taken from
                            // the move's destroyedGems.
                            for (int k = 0; k < match.destroyedGems.Count; k++)
                            {
                                PZGameBlock gem = match.destroyedGems[k];
                                if (gem != null && gem.GetGemModifierForOwner(playerIndex) == GemModifier.None && !AbilityHelp.Instance.IsGridCellSelected(gem.gridCell))
                                {
                                    // For Silenced, a gem that cannot charge the other player's
                                    // ability is useless and is skipped. For Injured, this test is
                                    // bypassed.
                                    if (!checkAbility || gem.CanChargeAbility(otherPlayerIndex))
                                    {
                                        if (gem.CanReceiveGemModifier(gemModifier))
                                        {
                                            int priority = 0;
                                            if (checkAbility)
                                            {
                                                GemMatch newMatch = new GemMatch(false);
                                                newMatch.Add(gem.gridCell);
                                                // The Silenced score is the ability fill a lone gem
                                                // of this colour would give, computed on a fresh
                                                // one-cell match.
                                                priority = newMatch.CalcAbilityFillAmount(gem.gemType);
                                            }
                                            else
                                            {
                                                // The Injured score adds the move's cached priority
                                                // to the gem's CalculateDamage result against the
                                                // other player. A move at 12 with a gem at 5 scores
                                                // 17.
                                                priority = match.CachedAIPriority + (int)gem.CalculateDamage(otherPlayer);
                                            }
                                            if (priority >= maxPriority)
                                            {
                                                maxPriority = priority;
                                                if (dict.ContainsKey(maxPriority))
                                                {
                                                    dict[maxPriority].Add(gem.gridCell);
                                                }
                                                else
                                                {
                                                    List<PZGameGridCell> gameGridCellList = new List<PZGameGridCell>();
                                                    gameGridCellList.Add(gem.gridCell);
                                                    dict[maxPriority] = gameGridCellList;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (dict.Count > 0)
                    {
                        List<PZGameGridCell> gemsList = dict[maxPriority];
                        selectedGridcell = gemsList[LORNETIARandom.GetRandomIndex(gemsList.Count)];
                    }

                    // When no opponent move gives a candidate, every board cell is scored with the
                    // same filters. Without a move, Injured uses damage alone.
                    if (selectedGridcell == null)
                    {
                        dict = new Dictionary<int, List<PZGameGridCell>>();
                        maxPriority = int.MinValue;
                        for (int i = 0; i < board.gridWidth; i++)
                        {
                            for (int j = 0; j < board.gridHeight; j++)
                            {
                                PZGameGridCell gridcell = board.GetGridCell(i, j);
                                if (gridcell != null && gridcell.block != null && gridcell.block.GetGemModifierForOwner(playerIndex) == GemModifier.None && !AbilityHelp.Instance.IsGridCellSelected(gridcell))
                                {
                                    if (!checkAbility || gridcell.block.CanChargeAbility(otherPlayerIndex))
                                    {
                                        if (gridcell.block.CanReceiveGemModifier(gemModifier))
                                        {
                                            int priority = 0;
                                            if (checkAbility)
                                            {
                                                GemMatch match = new GemMatch(false);
                                                match.Add(gridcell);
                                                priority = match.CalcAbilityFillAmount(gridcell.block.gemType);
                                            }
                                            else
                                            {
                                                priority = (int)gridcell.block.CalculateDamage(otherPlayer);
                                            }
                                            if (priority >= maxPriority)
                                            {
                                                maxPriority = priority;
                                                if (dict.ContainsKey(maxPriority))
                                                {
                                                    dict[maxPriority].Add(gridcell);
                                                }
                                                else
                                                {
                                                    List<PZGameGridCell> gameGridCellList = new List<PZGameGridCell>();
                                                    gameGridCellList.Add(gridcell);
                                                    dict[maxPriority] = gameGridCellList;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (dict.Count > 0)
                        {
                            List<PZGameGridCell> gemsList = dict[maxPriority];
                            selectedGridcell = gemsList[LORNETIARandom.GetRandomIndex(gemsList.Count)];
                        }
                    }
                }
            }
                break;
            case GemModifier.Charge:
            case GemModifier.Strike:
            case GemModifier.Block:
            case GemModifier.Countdown:
            {
                List<List<GemMatch>> matches = board.GetPossibleMatchList();
                GemMatch largestMatch = matches != null && matches.Count > 0 && matches[0] != null && matches[0].Count > 0 ? matches[0][0] : null;
                if (largestMatch != null)
                {
                    List<List<GemMatch>> opponentMatches = new List<List<GemMatch>>();
                    List<PZGameBlock> destroyedBlocks = new List<PZGameBlock>();
                    yield return StartCoroutine(GetOpponentMatchList(gemModifier, gemModifierParam1, gemModifierParam2, ability, playerIndex, opponentMatches, destroyedBlocks));

                    Dictionary<int, List<PZGameGridCell>> dict = new Dictionary<int, List<PZGameGridCell>>();
                    // A large weight for the AI's own moves, so that being in any of them
                    // outweighs the other terms.
                    const int mirrorWeight = 1000;
                    // This family keeps the lowest total, putting the modifier where it does the
                    // least harm to the AI.
                    int minPriority = int.MaxValue;

                    for (int i = 0; i < board.gridWidth; i++)
                    {
                        for (int j = 0; j < board.gridHeight; j++)
                        {
                            PZGameGridCell gridcell = board.GetGridCell(i, j);
                            if (gridcell != null && gridcell.block != null && gridcell.block.GetGemModifierForOwner(playerIndex) == GemModifier.None && !AbilityHelp.Instance.IsGridCellSelected(gridcell) && !largestMatch.IsInGemMatch(gridcell) && gridcell.block.CanReceiveGemModifier(gemModifier))
                            {
                                // Score parts: CalculateDamage against the other player times 10,
                                // plus gridHeight - gridRow - 1, plus CalculateDamage against this
                                // player, plus 10 at j == 0, minus 3 in the first or last column.
                                // With gridHeight 8, gridRow 2, j 2, column 0, and damages of 3
                                // and 2: 30 + 5 + 2 - 3 = 34.
                                int priority = (int)gridcell.block.CalculateDamage(otherPlayer) * 10;
                                priority += (board.gridHeight - gridcell.gridRow - 1);
                                priority += (int)gridcell.block.CalculateDamage(player);
                                if (j == 0)
                                {
                                    priority += 10;
                                }
                                if (i == 0 || i == board.gridWidth - 1)
                                {
                                    priority -= 3;
                                }
                                // A gem used in opponent moves adds its best priority there times
                                // WeightedGemAmount. Otherwise Calc2MatchPriority adds a score
                                // based on the cell itself.
                                int best2MatchPriority = GetMatchPriorityForGem(gridcell.block, opponentMatches);
                                if (best2MatchPriority > 0)
                                {
                                    priority += best2MatchPriority * WeightedGemAmount;
                                }
                                else
                                {
                                    priority += Calc2MatchPriority(gridcell);
                                }

                                // Each unit of the gem's best priority among the AI's own moves
                                // adds 1000, so gems the AI can use are strongly avoided.
                                int bestMirrorPriority = GetMatchPriorityForGem(gridcell.block, matches);
                                priority += bestMirrorPriority * mirrorWeight;

                                // More blocks of the same colour on the board raise the score by
                                // one each. A colour that appears once adds 0.
                                priority += board.GetBlockCount(gridcell.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny) - 1;

                                // Ties at the lowest score are collected, and one is chosen at
                                // random below.
                                if (priority <= minPriority)
                                {
                                    minPriority = priority;
                                    if (dict.ContainsKey(minPriority))
                                    {
                                        dict[minPriority].Add(gridcell);
                                    }
                                    else
                                    {
                                        List<PZGameGridCell> gameGridCellList = new List<PZGameGridCell>();
                                        gameGridCellList.Add(gridcell);
                                        dict[minPriority] = gameGridCellList;
                                    }
                                }
                            }
                        }
                    }

                    if (dict.Count > 0)
                    {
                        List<PZGameGridCell> gemsList = dict[minPriority];
                        selectedGridcell = gemsList[LORNETIARandom.GetRandomIndex(gemsList.Count)];
                    }
                }
            }
                
                break;

            case GemModifier.Trap:
            {
                List<List<GemMatch>> matches = board.GetPossibleMatchList();
                GemMatch largestMatch = matches != null && matches.Count > 0 && matches[0] != null && matches[0].Count > 0 ? matches[0][0] : null;
                if (largestMatch != null)
                {
                    List<List<GemMatch>> opponentMatches = new List<List<GemMatch>>();
                    List<PZGameBlock> destroyedBlocks = new List<PZGameBlock>();
                    yield return StartCoroutine(GetOpponentMatchList(gemModifier, gemModifierParam1, gemModifierParam2, ability, playerIndex, opponentMatches, destroyedBlocks));

                    Dictionary<int, List<PZGameGridCell>> dict = new Dictionary<int, List<PZGameGridCell>>();
                    const int mirrorWeight = 1000;
                    // Trap uses the same score as the Charge group but keeps the highest total,
                    // preferring cells that group would avoid.
                    int maxPriority = int.MinValue;

                    for (int i = 0; i < board.gridWidth; i++)
                    {
                        for (int j = 0; j < board.gridHeight; j++)
                        {
                            PZGameGridCell gridcell = board.GetGridCell(i, j);
                            if (gridcell != null && gridcell.block != null && gridcell.block.GetGemModifierForOwner(playerIndex) == GemModifier.None && !AbilityHelp.Instance.IsGridCellSelected(gridcell) && !largestMatch.IsInGemMatch(gridcell) && gridcell.block.CanReceiveGemModifier(gemModifier))
                            {
                                int priority = (int)gridcell.block.CalculateDamage(otherPlayer) * 10;
                                priority += (board.gridHeight - gridcell.gridRow - 1);
                                priority += (int)gridcell.block.CalculateDamage(player);
                                if (j == 0)
                                {
                                    priority += 10;
                                }
                                if (i == 0 || i == board.gridWidth - 1)
                                {
                                    priority -= 3;
                                }
                                int best2MatchPriority = GetMatchPriorityForGem(gridcell.block, opponentMatches);
                                if (best2MatchPriority > 0)
                                {
                                    priority += best2MatchPriority * WeightedGemAmount;
                                }
                                else
                                {
                                    priority += Calc2MatchPriority(gridcell);
                                }

                                int bestMirrorPriority = GetMatchPriorityForGem(gridcell.block, matches);
                                priority += bestMirrorPriority * mirrorWeight;

                                priority += board.GetBlockCount(gridcell.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny) - 1;

                                // Ties at the highest score are collected, and one is chosen at
                                // random below.
                                if (priority >= maxPriority)
                                {
                                    maxPriority = priority;
                                    if (dict.ContainsKey(maxPriority))
                                    {
                                        dict[maxPriority].Add(gridcell);
                                    }
                                    else
                                    {
                                        List<PZGameGridCell> gameGridCellList = new List<PZGameGridCell>();
                                        gameGridCellList.Add(gridcell);
                                        dict[maxPriority] = gameGridCellList;
                                    }
                                }
                            }
                        }
                    }

                    if (dict.Count > 0)
                    {
                        List<PZGameGridCell> gemsList = dict[maxPriority];
                        selectedGridcell = gemsList[LORNETIARandom.GetRandomIndex(gemsList.Count)];
                    }
                }
            }

            break;

            case GemModifier.HealthSteal:
            case GemModifier.Heal:
            {
                List<List<GemMatch>> matches = board.GetPossibleMatchList();
                GemMatch largestMatch = matches != null && matches.Count > 0 && matches[0] != null && matches[0].Count > 0 ? matches[0][0] : null;
                if (largestMatch != null)
                {
                    List<List<GemMatch>> opponentMatches = new List<List<GemMatch>>();
                    List<PZGameBlock> destroyedBlocks = new List<PZGameBlock>();
                    yield return StartCoroutine(GetOpponentMatchList(gemModifier, gemModifierParam1, gemModifierParam2, ability, playerIndex, opponentMatches, destroyedBlocks));

                    Dictionary<int, List<PZGameGridCell>> dict = new Dictionary<int, List<PZGameGridCell>>();
                    const int mirrorWeight = 1000;
                    int maxPriority = int.MinValue;

                    for (int i = 0; i < board.gridWidth; i++)
                    {
                        for (int j = 0; j < board.gridHeight; j++)
                        {
                            PZGameGridCell gridcell = board.GetGridCell(i, j);
                            if (gridcell != null && gridcell.block != null && gridcell.block.GetGemModifierForOwner(playerIndex) == GemModifier.None && !AbilityHelp.Instance.IsGridCellSelected(gridcell) && !largestMatch.IsInGemMatch(gridcell) && gridcell.block.CanReceiveGemModifier(gemModifier))
                            {
                                // The Heal score starts from CalculateDamage against this player
                                // times 10, minus the same against the other player times 10. The
                                // row and edge terms match the other families.
                                int priority = (int)gridcell.block.CalculateDamage(player) * 10;
                                priority -= (int)gridcell.block.CalculateDamage(otherPlayer) * 10;
                                priority += (board.gridHeight - gridcell.gridRow - 1);

                                if (j == 0)
                                {
                                    priority += 10;
                                }
                                if (i == 0 || i == board.gridWidth - 1)
                                {
                                    priority -= 3;
                                }

                                int HealMatchPriority = GetMatchPriorityForGem(gridcell.block, opponentMatches);
                                if (HealMatchPriority > 0)
                                {
                                    // Involvement in opponent moves is subtracted here, where the
                                    // Charge and Trap group add it, so gems the opponent can match
                                    // rank lower.
                                    priority -= HealMatchPriority * WeightedGemAmount;
                                }
                                else
                                {
                                    priority += Calc2MatchPriority(gridcell);
                                }

                                int bestMirrorPriority = GetMatchPriorityForGem(gridcell.block, matches);
                                // Gems in the AI's own moves still gain 1000 per priority unit, so
                                // a gem the AI is about to use ranks higher.
                                priority += bestMirrorPriority * mirrorWeight;

                                priority += board.GetBlockCount(gridcell.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny) - 1;
                                if (priority >= maxPriority)
                                {
                                    maxPriority = priority;
                                    if (dict.ContainsKey(maxPriority))
                                    {
                                        dict[maxPriority].Add(gridcell);
                                    }
                                    else
                                    {
                                        List<PZGameGridCell> gameGridCellList = new List<PZGameGridCell>();
                                        gameGridCellList.Add(gridcell);
                                        dict[maxPriority] = gameGridCellList;
                                    }
                                }
                            }
                        }
                    }

                    if (dict.Count > 0)
                    {
                        List<PZGameGridCell> gemsList = dict[maxPriority];
                        selectedGridcell = gemsList[LORNETIARandom.GetRandomIndex(gemsList.Count)];
                    }
                }
            }

            break;
            case GemModifier.Submission:
            {
                // Submission takes no scoring: any eligible cell is drawn at random by the helper
                // below.
                selectedGridcell = PlayerAI_SelectGridCellForGenericSubmission(playerIndex);
            }
                break;
        }

        // Fallback in up to three passes. Pass 0 takes only cells with no modifier for this
        // player, pass 1 accepts cells with some other modifier, and pass 2 accepts any cell.
        // Every pass also requires an unselected cell that can receive the modifier.
        if (selectedGridcell == null)
        {
            for (int i = 0; selectedGridcell == null && i < 3; ++i)
            {
                List<PZGameGridCell> cells = new List<PZGameGridCell>();
                for (int x = 0; selectedGridcell == null && x < board.gridWidth; ++x)
                {
                    for (int y = 0; selectedGridcell == null && y < board.gridHeight; ++y)
                    {
                        PZGameGridCell gridCell = board.GetGridCell(x, y);
                        if (gridCell != null && gridCell.block != null && !AbilityHelp.Instance.IsGridCellSelected(gridCell))
                        {
                            // Pass 0 rejects any cell that already has a modifier for this player.
                            if (i == 0 && gridCell.block.GetGemModifierForOwner(playerIndex) != GemModifier.None)
                                continue;

                            // Pass 1 rejects only cells that already carry the same modifier, so a
                            // different modifier may be overwritten.
                            if (i == 1 && gridCell.block.GetGemModifierForOwner(playerIndex) == gemModifier)
                                continue;

                            if (gridCell.block.CanReceiveGemModifier(gemModifier))
                            {
                                cells.Add(gridCell);
                            }
                        }
                    }
                }
                // Each pass picks uniformly among its candidates. An empty pass moves on to the
                // next, and after three empty passes the result stays null.
                if (cells.Count > 0)
                {
                    selectedGridcell = cells[LORNETIARandom.GetRandomIndex(cells.Count)];
                }
            }
        }

        // Stores the result only now, at the very end, so the field can be read once the coroutine
        // has finished. It holds null when no cell on the board was eligible.
        PlayerAI_SelectGridCellForChooseAndModify_selectedGridcell = selectedGridcell;
    }

    /// <summary>
    /// Draws cells at random without replacement until one is unselected, lacks the Submission
    /// modifier and can receive it. Each cell is tried at most once, so the loop always ends, and
    /// the method returns null when none qualifies.
    /// </summary>
    private PZGameGridCell PlayerAI_SelectGridCellForGenericSubmission(int playerIndex)
    {

        PZGameGridCell selectedGridcell = null;
        PZGameBoard board = PZGameBoard.Instance;
        GemModifier gemModifier = GemModifier.Submission;
        // The cells are copied into a new list so that RemoveAt shrinks only this copy, not the
        // collection returned by the board.
        List<PZGameGridCell> gridCells = new List<PZGameGridCell>(board.GetGridCells());

        while (selectedGridcell == null && gridCells.Count > 0)
        {
            int randomIndex = LORNETIARandom.GetRandomIndex(gridCells.Count);
            PZGameGridCell gridcell = gridCells[randomIndex];
            gridCells.RemoveAt(randomIndex);

            if (gridcell != null && gridcell.block != null && !AbilityHelp.Instance.IsGridCellSelected(gridcell))
            {
                // This uses the no-argument GetGemModifier, not the per-owner variant used
                // elsewhere in this file.
                if (gridcell.block.GetGemModifier() != gemModifier && gridcell.block.CanReceiveGemModifier(gemModifier))
                {
                    selectedGridcell = gridcell;
                    break;
                }
            }
        }

        return selectedGridcell;
    }

    /// <summary>
    /// Counts the entries of the class's matchList whose isCombo flag is set. An empty list gives
    /// 0.
    /// </summary>
    public int GetComboCount()
    {
        int comboCount = 0;

        foreach (GemMatch match in matchList)
        {
            if (match.isCombo)
            {
                comboCount++;
            }
        }

        return comboCount;
    }
}
