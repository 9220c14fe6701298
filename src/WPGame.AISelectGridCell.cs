/*
 * Runs the computer-controlled choice of target cells for an ability that asks for grid
 * selections, and scores a gem against precomputed matches. PlayerAI_SelectGridCell is a coroutine
 * on the WPGame singleton. It reads the selected ability's trigger script name, and for each
 * requested selection it scores candidate cells, columns, rows or rectangular areas, either
 * through GemMatch.CacheAIPriority or by trying a recolor on the board, then picks at random among
 * the best-scoring candidates. Some trigger scripts hand off to other WPGame routines and read
 * their result from the shared field PlayerAI_SelectGridCellForChooseAndModify_selectedGridcell
 * once the nested coroutine finishes. Each pick goes to the callback, a final null callback marks
 * the end, and runningAI and mGameState bracket the whole run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using UnityEngine;
using UnityEngine.UI;

public partial class WPGame : Singleton<WPGame>
{
    /// <summary>
    /// Coroutine that makes up to selectionCount picks for the player at playerIndex and hands each
    /// one to callback. It must run through StartCoroutine. runningAI is set before the first pick
    /// and cleared only after the closing callback(null), so code that polls runningAI sees the AI
    /// busy for the whole sequence, including the pauses between picks. matchGemType is read only
    /// by the by-color trigger scripts, and they ignore it when it is GemType.None.
    /// </summary>
    private IEnumerator PlayerAI_SelectGridCell(int playerIndex, int selectionCount, Action<PZGameGridCell> callback, Action updateCallback, GemType matchGemType)
    {
        this.runningAI = true;
        // Player 0 gets ChoosingBlock and any other index gets AIChoosingBlock. The state is set
        // again after the loop.
        this.mGameState = ((playerIndex != 0) ? GameState.AIChoosingBlock : GameState.ChoosingBlock);
        PlayerState player = this.Players[playerIndex];
        // Maps 0 to 1 and every other index to 0. It is read only by the opponent-modifier check
        // in ChooseModifiedGemAndDestroy.
        int otherPlayerIndex = (playerIndex != 0) ? 0 : 1;
        // A null ability skips all scoring below, so every pick then comes from the random
        // fallback.
        AbilityState ability = this.GetSelectedAbilityState();
        PZGameBoard board = PZGameBoard.Instance;

        // Each iteration tries to choose one cell. AbilityHelp's selection is read again on every
        // pass, so cells chosen earlier are excluded if the callback added them to that selection.
        for (int loop = 0; loop < selectionCount; loop++)
        {
            PZGameGridCell selectedGridcell = null;

            if (ability != null)
            {
                // The trigger script name selects the scoring strategy. A name that matches no
                // case leaves selectedGridcell null, and the random fallback then makes the pick.
                switch (ability.Item.Form.TriggerScript)
                {
                    case "ChooseColumnAndDestroy":
                    {
                        // Blocks in cells that are already selected go to CacheAIPriority as its
                        // ignore list. The same cells are also left out of every candidate column
                        // below.
                        List<PZGameBlock> ignoredBlocks = new List<PZGameBlock>();
                        foreach (PZGameGridCell cell in AbilityHelp.Instance.SelectedGridCells)
                        {
                            if (cell != null && cell.block != null)
                            {
                                ignoredBlocks.Add(cell.block);
                            }
                        }
                        // Maps each priority to the columns that reached it. A column is recorded
                        // only when its score is at least the running maximum, so lower entries
                        // can stay in the dictionary, but only the list under the final
                        // maxPriority is read. Example: column scores 5, 7, 7, 3 give {5:[0],
                        // 7:[1,2]}, and the result is a random choice between columns 1 and 2.
                        Dictionary<int, List<int>> columnAllowedForPriority = new Dictionary<int, List<int>>();
                        int maxPriority = int.MinValue;
                        for (int x = 0; x < board.gridWidth; x++)
                        {
                            // Collects every occupied, unselected cell of column x into one
                            // GemMatch, so the whole column is scored as one group.
                            GemMatch columnMatch = new GemMatch(false);
                            for (int y = 0; y < board.gridHeight; y++)
                            {
                                PZGameGridCell testCell = board.GetGridCell(x, y);
                                if (testCell != null && testCell.block != null && !AbilityHelp.Instance.IsGridCellSelected(testCell))
                                    columnMatch.Add(testCell);
                            }
                            // A column with no eligible blocks is never scored. An empty or fully
                            // selected board therefore leaves the dictionary empty and hands the
                            // pick to the fallback.
                            if (columnMatch.matches.Count > 0)
                            {
                                columnMatch.CacheAIPriority(false, player.GetAILookaheadLevel(), player.pinned, player.inSubmission, ignoredBlocks, null, null);
                                int colPriority = columnMatch.CachedAIPriority;
                                if (colPriority >= maxPriority)
                                {
                                    maxPriority = colPriority;
                                    if (columnAllowedForPriority.ContainsKey(maxPriority))
                                        columnAllowedForPriority[maxPriority].Add(x);
                                    else
                                    {
                                        List<int> l = new List<int>();
                                        l.Add(x);
                                        columnAllowedForPriority[maxPriority] = l;
                                    }
                                }
                            }
                        }
                        // The key maxPriority always exists here, because the last time
                        // maxPriority was raised or matched, its list was written too. The chosen
                        // column is returned as its cell at y = 0.
                        if (columnAllowedForPriority.Count > 0)
                        {
                            List<int> possibleColumns = columnAllowedForPriority[maxPriority];
                            selectedGridcell = board.GetGridCell(possibleColumns[LORNETIARandom.GetRandomIndex(possibleColumns.Count)], 0);
                        }
                    }
                        break;

                    case "ChooseColumnAndModify":
                    {
                        // yield return on StartCoroutine suspends this coroutine until the nested
                        // one completes, so the shared result field is filled before the next line
                        // reads it. Only the first flag is true here, which is what sets the
                        // column variant apart from the row and area calls.
                        yield return this.StartCoroutine(this.PlayerAI_SelectGridCellForChooseAndModify(playerIndex, true, false, false, 0, 0, false, GemType.None));
                        selectedGridcell = this.PlayerAI_SelectGridCellForChooseAndModify_selectedGridcell;
                    }
                        break;

                    case "ChooseGemsAndDestroy":
                    case "ChooseModifiedGemAndDestroy":
                    case "ChooseGemsByColorAndDestroy":
                    {
                        // The three destroy variants share one scan. These flags narrow it either
                        // to blocks that carry a modifier for the opponent or to blocks whose
                        // color matches matchGemType. The color filter is off when matchGemType is
                        // GemType.None.
                        bool shouldMatchModifier = (ability.Item.Form.TriggerScript == "ChooseModifiedGemAndDestroy");
                        bool shouldMatchColor = (ability.Item.Form.TriggerScript == "ChooseGemsByColorAndDestroy") && (matchGemType != GemType.None);
                        List<PZGameBlock> ignoredBlocks = new List<PZGameBlock>();
                        foreach (PZGameGridCell cell in AbilityHelp.Instance.SelectedGridCells)
                        {
                            if (cell != null && cell.block != null)
                            {
                                ignoredBlocks.Add(cell.block);
                            }
                        }
                        Dictionary<int, List<PZGameGridCell>> cellAllowedForPriority = new Dictionary<int, List<PZGameGridCell>>();
                        int maxPriority = int.MinValue;
                        for (int x = 0; x < board.gridWidth; x++)
                        {
                            for (int y = 0; y < board.gridHeight; y++)
                            {
                                PZGameGridCell testCell = board.GetGridCell(x, y);
                                if (testCell != null && testCell.block != null)
                                {
                                    if (!shouldMatchModifier || testCell.block.GetGemModifierForOwner(otherPlayerIndex) != GemModifier.None)
                                    {
                                        if (!shouldMatchColor || PZGameBlock.DoBlockColorsMatch(testCell.block.gemType, matchGemType, PZGameBlock.BlockColorMatchType.MatchAll))
                                        {
                                            if (!AbilityHelp.Instance.IsGridCellSelected(testCell))
                                            {
                                                // Each eligible block is scored alone as a one-cell
                                                // GemMatch, with the same ignore list used by the
                                                // column and row cases.
                                                GemMatch blockMatch = new GemMatch(false);
                                                blockMatch.Add(testCell);
                                                blockMatch.CacheAIPriority(false, player.GetAILookaheadLevel(), player.pinned, player.inSubmission, ignoredBlocks, null, null);
                                                int blockPriority = blockMatch.CachedAIPriority;
                                                // Ties at the running maximum join the same list, so
                                                // the final pick is random among equally scored
                                                // cells. A higher score starts a new list under the
                                                // new key.
                                                if (blockPriority >= maxPriority)
                                                {
                                                    maxPriority = blockPriority;
                                                    if (cellAllowedForPriority.ContainsKey(maxPriority))
                                                        cellAllowedForPriority[maxPriority].Add(testCell);
                                                    else
                                                    {
                                                        List<PZGameGridCell> d = new List<PZGameGridCell>();
                                                        d.Add(testCell);
                                                        cellAllowedForPriority[maxPriority] = d;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (cellAllowedForPriority.Count > 0)
                        {
                            // Picks one of the top-scoring cells at random through
                            // LORNETIARandom.GetRandomIndex.
                            List<PZGameGridCell> possibleCells = cellAllowedForPriority[maxPriority];
                            selectedGridcell = possibleCells[LORNETIARandom.GetRandomIndex(possibleCells.Count)];
                        }
                    }
                        break;

                    case "ChooseGemsAndModify":
                    case "ChooseGemsByColorAndModify":
                    {
                        bool shouldMatchColor = (ability.Item.Form.TriggerScript == "ChooseGemsByColorAndModify") && (matchGemType != GemType.None);
                        // Same hand-off as the column case but with every mode flag false. The
                        // color filter and matchGemType are forwarded for the by-color variant.
                        yield return this.StartCoroutine(this.PlayerAI_SelectGridCellForChooseAndModify(playerIndex, false, false, false, 0, 0, shouldMatchColor, matchGemType));
                        selectedGridcell = this.PlayerAI_SelectGridCellForChooseAndModify_selectedGridcell;
                    }
                        break;

                    case "ChooseGemsAndSwapColor":
                    case "ChooseGemsByColorAndSwapColor":
                    {
                        // The swap cases score the board by actually recoloring blocks, asking the
                        // board for matches, and then restoring the colors. The target color is
                        // TriggerVal2.MinVal cast to GemType.
                        bool shouldMatchColor = (ability.Item.Form.TriggerScript == "ChooseGemsByColorAndSwapColor") && (matchGemType != GemType.None);
                        GemType swapColorType = (GemType)ability.Item.Form.triggerScriptData.TriggerVal2.MinVal;
                        List<PZGameBlock> ignoredBlocks = new List<PZGameBlock>();
                        List<GemType> lastGemTypesList = new List<GemType>();
                        // Already selected blocks are recolored first, so every trial below sees
                        // the board as it would be after those earlier swaps. Each old color goes
                        // into lastGemTypesList at the same index as its block in ignoredBlocks,
                        // and the restore loop depends on that pairing.
                        foreach (PZGameGridCell cell in AbilityHelp.Instance.SelectedGridCells)
                        {
                            if (cell != null && cell.block != null)
                            {
                                ignoredBlocks.Add(cell.block);
                                lastGemTypesList.Add(cell.block.gemType);
                                cell.block.gemType = swapColorType;
                            }
                        }
                        Dictionary<int, List<PZGameGridCell>> cellAllowedForPriority = new Dictionary<int, List<PZGameGridCell>>();
                        int maxPriority = int.MinValue;
                        List<GemMatch> matchTriplesList = new List<GemMatch>();
                        for (int x = 0; x < board.gridWidth; x++)
                        {
                            for (int y = 0; y < board.gridHeight; y++)
                            {
                                PZGameGridCell testCell = board.GetGridCell(x, y);
                                if (testCell != null && testCell.block != null)
                                {
                                    // A block that already has the swap color would not change, so
                                    // it is not tried.
                                    if (!AbilityHelp.Instance.IsGridCellSelected(testCell) && testCell.block.gemType != swapColorType)
                                    {
                                        if (!shouldMatchColor || PZGameBlock.DoBlockColorsMatch(testCell.block.gemType, matchGemType, PZGameBlock.BlockColorMatchType.MatchAll))
                                        {
                                            // The trial recolor and its undo happen with no yield
                                            // between them, so no other coroutine or frame runs
                                            // while the board holds the temporary color.
                                            GemType oldTestCellGemType = testCell.block.gemType;
                                            testCell.block.gemType = swapColorType;
                                            matchTriplesList.Clear();
                                            // Lists matches of exactly three with the trial color
                                            // in place. The candidate's score is the
                                            // CachedAIPriority of the first listed match, and a
                                            // candidate that produces no such match is not
                                            // recorded.
                                            PZGameBoard.Instance.FillListWithMatches(matchTriplesList, GemMatch.MatchLengthFilter.ExactLength3, false, player.GetAILookaheadLevel());
                                            if (matchTriplesList.Count > 0)
                                            {
                                                int testCellPriority = matchTriplesList[0].CachedAIPriority;
                                                if (testCellPriority >= maxPriority)
                                                {
                                                    maxPriority = testCellPriority;
                                                    if (cellAllowedForPriority.ContainsKey(maxPriority))
                                                        cellAllowedForPriority[maxPriority].Add(testCell);
                                                    else
                                                    {
                                                        List<PZGameGridCell> d = new List<PZGameGridCell>();
                                                        d.Add(testCell);
                                                        cellAllowedForPriority[maxPriority] = d;
                                                    }
                                                }
                                            }
                                            // Runs whether or not a match was found, so each later
                                            // candidate is tested against the unmodified colors.
                                            testCell.block.gemType = oldTestCellGemType;
                                        }
                                    }
                                }
                            }
                        }
                        if (cellAllowedForPriority.Count > 0)
                        {
                            List<PZGameGridCell> possibleCells = cellAllowedForPriority[maxPriority];
                            selectedGridcell = possibleCells[LORNETIARandom.GetRandomIndex(possibleCells.Count)];
                        }
                        // After the whole scan, undoes the recolor of the previously selected
                        // blocks by walking the two paired lists index by index.
                        for (int i = 0; i < ignoredBlocks.Count; i++)
                        {
                            PZGameBlock ignoredBlock = ignoredBlocks[i];
                            if (ignoredBlock != null)
                            {
                                ignoredBlock.gemType = lastGemTypesList[i];
                            }
                        }
                    }
                        break;

                    case "ChooseRowAndDestroy":
                    {
                        List<PZGameBlock> ignoredBlocks = new List<PZGameBlock>();
                        foreach (PZGameGridCell cell in AbilityHelp.Instance.SelectedGridCells)
                        {
                            if (cell != null && cell.block != null)
                            {
                                ignoredBlocks.Add(cell.block);
                            }
                        }
                        // Same scheme as the column case with the axes exchanged. Each row y is
                        // scored as one GemMatch of its occupied, unselected cells.
                        Dictionary<int, List<int>> rowAllowedForPriority = new Dictionary<int, List<int>>();
                        int maxPriority = int.MinValue;
                        for (int y = 0; y < board.gridHeight; y++)
                        {
                            GemMatch rowMatch = new GemMatch(false);
                            for (int x = 0; x < board.gridWidth; x++)
                            {
                                PZGameGridCell testCell = board.GetGridCell(x, y);
                                if (testCell != null && testCell.block != null && !AbilityHelp.Instance.IsGridCellSelected(testCell))
                                    rowMatch.Add(testCell);
                            }
                            if (rowMatch.matches.Count > 0)
                            {
                                rowMatch.CacheAIPriority(false, player.GetAILookaheadLevel(), player.pinned, player.inSubmission, ignoredBlocks, null, null);
                                int rowPriority = rowMatch.CachedAIPriority;
                                if (rowPriority >= maxPriority)
                                {
                                    maxPriority = rowPriority;
                                    if (rowAllowedForPriority.ContainsKey(maxPriority))
                                        rowAllowedForPriority[maxPriority].Add(y);
                                    else
                                    {
                                        List<int> l = new List<int>();
                                        l.Add(y);
                                        rowAllowedForPriority[maxPriority] = l;
                                    }
                                }
                            }
                        }
                        if (rowAllowedForPriority.Count > 0)
                        {
                            List<int> possibleRows = rowAllowedForPriority[maxPriority];
                            // The chosen row is returned as its cell at x = 0.
                            selectedGridcell = board.GetGridCell(0, possibleRows[LORNETIARandom.GetRandomIndex(possibleRows.Count)]);
                        }
                    }
                        break;

                    case "ChooseRowAndModify":
                    {
                        // Row variant of the hand-off, with only the third flag set.
                        yield return this.StartCoroutine(this.PlayerAI_SelectGridCellForChooseAndModify(playerIndex, false, true, false, 0, 0, false, GemType.None));
                        selectedGridcell = this.PlayerAI_SelectGridCellForChooseAndModify_selectedGridcell;
                    }
                        break;

                    case "GenericSubmission":
                    {
                        // Computed without yielding by
                        // PlayerAI_SelectGridCellForGenericSubmission. A null result leads to the
                        // random fallback below.
                        selectedGridcell = this.PlayerAI_SelectGridCellForGenericSubmission(playerIndex);
                    }
                        break;

                    case "StealGems":
                    {
                        Dictionary<int, List<PZGameGridCell>> cellAllowedForPriority = new Dictionary<int, List<PZGameGridCell>>();
                        int maxPriority = int.MinValue;
                        for (int x = 0; x < board.gridWidth; x++)
                        {
                            for (int y = 0; y < board.gridHeight; y++)
                            {
                                PZGameGridCell testCell = board.GetGridCell(x, y);
                                if (testCell != null && testCell.block != null)
                                {
                                    // Candidates are only blocks that have an owner other than
                                    // this player, carry a modifier, and are not being destroyed.
                                    // Unlike the other scans, CacheAIPriority gets no ignore list
                                    // here and receives the player object as its last argument.
                                    if (!AbilityHelp.Instance.IsGridCellSelected(testCell) && testCell.block.HasOwnership() && testCell.block.ownerPlayerIndex != playerIndex && testCell.block.gemModifier != GemModifier.None && !testCell.block.isBeingDestroyed)
                                    {
                                        GemMatch blockMatch = new GemMatch(false);
                                        blockMatch.Add(testCell);
                                        blockMatch.CacheAIPriority(false, player.GetAILookaheadLevel(), player.pinned, player.inSubmission, null, null, player);
                                        int blockPriority = blockMatch.CachedAIPriority;
                                        if (blockPriority >= maxPriority)
                                        {
                                            maxPriority = blockPriority;
                                            if (cellAllowedForPriority.ContainsKey(maxPriority))
                                                cellAllowedForPriority[maxPriority].Add(testCell);
                                            else
                                            {
                                                List<PZGameGridCell> d = new List<PZGameGridCell>();
                                                d.Add(testCell);
                                                cellAllowedForPriority[maxPriority] = d;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (cellAllowedForPriority.Count > 0)
                        {
                            List<PZGameGridCell> possibleCells = cellAllowedForPriority[maxPriority];
                            selectedGridcell = possibleCells[LORNETIARandom.GetRandomIndex(possibleCells.Count)];
                        }
                    }
                        break;

                    case "ChooseAreaAndModify":
                    {
                        // Area width is TriggerVal1 interpolated by the item's LevelGrowth, but
                        // only when both MinVal and MaxVal are boxed ints. Otherwise the width is
                        // 1. The height on the next line does the same with TriggerVal2.
                        int areaXSize = (ability.Item.Form.triggerScriptData.TriggerVal1.MinVal.GetType() == typeof(int) && ability.Item.Form.triggerScriptData.TriggerVal1.MaxVal.GetType() == typeof(int)) ? ((int)ability.Item.Form.triggerScriptData.TriggerVal1.GetInterpolatedParamsValue(ability.Item.LevelGrowth)) : 1;
                        int areaYSize = (ability.Item.Form.triggerScriptData.TriggerVal2.MinVal.GetType() == typeof(int) && ability.Item.Form.triggerScriptData.TriggerVal2.MaxVal.GetType() == typeof(int)) ? ((int)ability.Item.Form.triggerScriptData.TriggerVal2.GetInterpolatedParamsValue(ability.Item.LevelGrowth)) : 1;
                        // Area variant of the hand-off: the fourth flag is set, and the computed
                        // width and height are forwarded.
                        yield return this.StartCoroutine(this.PlayerAI_SelectGridCellForChooseAndModify(playerIndex, false, false, true, areaXSize, areaYSize, false, GemType.None));
                        selectedGridcell = this.PlayerAI_SelectGridCellForChooseAndModify_selectedGridcell;
                    }
                        break;

                    case "ChooseAreaAndDestroy":
                    {
                        // Area size is read exactly as in ChooseAreaAndModify, and both sides fall
                        // back to 1 under the same conditions.
                        int areaXSize = (ability.Item.Form.triggerScriptData.TriggerVal1.MinVal.GetType() == typeof(int) && ability.Item.Form.triggerScriptData.TriggerVal1.MaxVal.GetType() == typeof(int)) ? ((int)ability.Item.Form.triggerScriptData.TriggerVal1.GetInterpolatedParamsValue(ability.Item.LevelGrowth)) : 1;
                        int areaYSize = (ability.Item.Form.triggerScriptData.TriggerVal2.MinVal.GetType() == typeof(int) && ability.Item.Form.triggerScriptData.TriggerVal2.MaxVal.GetType() == typeof(int)) ? ((int)ability.Item.Form.triggerScriptData.TriggerVal2.GetInterpolatedParamsValue(ability.Item.LevelGrowth)) : 1;

                        List<PZGameBlock> ignoredBlocks = new List<PZGameBlock>();
                        foreach (PZGameGridCell cell in AbilityHelp.Instance.SelectedGridCells)
                        {
                            if (cell != null && cell.block != null)
                            {
                                ignoredBlocks.Add(cell.block);
                            }
                        }
                        Dictionary<int, List<PZGameGridCell>> cellAllowedForPriority = new Dictionary<int, List<PZGameGridCell>>();
                        int maxPriority = int.MinValue;
                        // Window origins only run as far as the whole window still fits on the
                        // board. Example: on a board 8 wide with an area 3 wide, x takes 0 to 5,
                        // and the window at x = 5 covers columns 5, 6 and 7. An area larger than
                        // the board gives no windows at all.
                        for (int y = 0; y < board.gridHeight - areaYSize + 1; y++)
                        {
                            for (int x = 0; x < board.gridWidth - areaXSize + 1; x++)
                            {
                                // All occupied, unselected cells inside the window form one
                                // GemMatch, so the window is scored as a group with the usual
                                // ignore list.
                                GemMatch testMatch = new GemMatch(false);
                                for (int yOffset = 0; yOffset < areaYSize; yOffset++)
                                {
                                    for (int xOffset = 0; xOffset < areaXSize; xOffset++)
                                    {
                                        PZGameGridCell testCell = board.GetGridCell(x + xOffset, y + yOffset);
                                        if (testCell != null && testCell.block != null && !AbilityHelp.Instance.IsGridCellSelected(testCell))
                                        {
                                            testMatch.Add(testCell);
                                        }
                                    }
                                }
                                if (testMatch.matches.Count > 0)
                                {
                                    testMatch.CacheAIPriority(false, player.GetAILookaheadLevel(), player.pinned, player.inSubmission, ignoredBlocks, null, null);
                                    int testMatchPriority = testMatch.CachedAIPriority;
                                    if (testMatchPriority >= maxPriority && testMatch.matches.Count > 0)
                                    {
                                        maxPriority = testMatchPriority;
                                        // A qualifying window is recorded by its top-left origin
                                        // cell (x, y), not by the cells it covers.
                                        if (cellAllowedForPriority.ContainsKey(maxPriority))
                                            cellAllowedForPriority[maxPriority].Add(board.GetGridCell(x, y));
                                        else
                                        {
                                            List<PZGameGridCell> d = new List<PZGameGridCell>();
                                            d.Add(board.GetGridCell(x, y));
                                            cellAllowedForPriority[maxPriority] = d;
                                        }
                                    }
                                }
                            }
                        }
                        if (cellAllowedForPriority.Count > 0)
                        {
                            List<PZGameGridCell> possibleCells = cellAllowedForPriority[maxPriority];
                            selectedGridcell = possibleCells[LORNETIARandom.GetRandomIndex(possibleCells.Count)];
                        }
                    }
                        break;

                    case "ChooseAreaAndSwapColor":
                    {
                        int areaXSize = (ability.Item.Form.triggerScriptData.TriggerVal1.MinVal.GetType() == typeof(int) && ability.Item.Form.triggerScriptData.TriggerVal1.MaxVal.GetType() == typeof(int)) ? ((int)ability.Item.Form.triggerScriptData.TriggerVal1.GetInterpolatedParamsValue(ability.Item.LevelGrowth)) : 1;
                        int areaYSize = (ability.Item.Form.triggerScriptData.TriggerVal2.MinVal.GetType() == typeof(int) && ability.Item.Form.triggerScriptData.TriggerVal2.MaxVal.GetType() == typeof(int)) ? ((int)ability.Item.Form.triggerScriptData.TriggerVal2.GetInterpolatedParamsValue(ability.Item.LevelGrowth)) : 1;
                        // The swap color comes from TriggerVal3 here, because TriggerVal1 and
                        // TriggerVal2 hold the area size.
                        GemType swapColorType = (GemType)ability.Item.Form.triggerScriptData.TriggerVal3.MinVal;
                        List<PZGameBlock> ignoredBlocks = new List<PZGameBlock>();
                        List<GemType> lastGemTypesList = new List<GemType>();
                        // As in the single-cell swap, blocks that are already selected take the
                        // swap color for the length of the scan, and their old colors are kept in
                        // the paired list.
                        foreach (PZGameGridCell cell in AbilityHelp.Instance.SelectedGridCells)
                        {
                            if (cell != null && cell.block != null)
                            {
                                ignoredBlocks.Add(cell.block);
                                lastGemTypesList.Add(cell.block.gemType);
                                cell.block.gemType = swapColorType;
                            }
                        }
                        Dictionary<int, List<PZGameGridCell>> cellAllowedForPriority = new Dictionary<int, List<PZGameGridCell>>();
                        int maxPriority = int.MinValue;
                        List<GemMatch> matchTriplesList = new List<GemMatch>();
                        for (int y = 0; y < board.gridHeight - areaYSize + 1; y++)
                        {
                            for (int x = 0; x < board.gridWidth - areaXSize + 1; x++)
                            {
                                // Per-window undo lists. Each recolored cell and its old color are
                                // appended together, so the restore loop below can pair them by
                                // index.
                                List<PZGameGridCell> lastCells = new List<PZGameGridCell>();
                                List<GemType> lastGemTypes = new List<GemType>();
                                for (int yOffset = 0; yOffset < areaYSize; yOffset++)
                                {
                                    for (int xOffset = 0; xOffset < areaXSize; xOffset++)
                                    {
                                        PZGameGridCell testCell = board.GetGridCell(x + xOffset, y + yOffset);
                                        if (testCell != null && testCell.block != null && !AbilityHelp.Instance.IsGridCellSelected(testCell) && testCell.block.gemType != swapColorType)
                                        {
                                            lastGemTypes.Add(testCell.block.gemType);
                                            testCell.block.gemType = swapColorType;
                                            lastCells.Add(testCell);
                                        }
                                    }
                                }
                                // The whole board is searched for exact triples after the window
                                // is recolored. The first listed match supplies the score, and a
                                // window that leaves no triple is skipped.
                                matchTriplesList.Clear();
                                PZGameBoard.Instance.FillListWithMatches(matchTriplesList, GemMatch.MatchLengthFilter.ExactLength3, false, player.GetAILookaheadLevel());
                                if (matchTriplesList.Count > 0)
                                {
                                    int testCellPriority = matchTriplesList[0].CachedAIPriority;
                                    if (testCellPriority >= maxPriority)
                                    {
                                        maxPriority = testCellPriority;
                                        if (cellAllowedForPriority.ContainsKey(maxPriority))
                                            cellAllowedForPriority[maxPriority].Add(board.GetGridCell(x, y));
                                        else
                                        {
                                            List<PZGameGridCell> d = new List<PZGameGridCell>();
                                            d.Add(board.GetGridCell(x, y));
                                            cellAllowedForPriority[maxPriority] = d;
                                        }
                                    }
                                }
                                // Restores this window's colors before the next window is tried,
                                // so each window is tested against the same starting board.
                                for (int i = 0; i < lastCells.Count; i++)
                                {
                                    PZGameBlock testCellBlock = lastCells[i].block;
                                    if (testCellBlock != null)
                                    {
                                        testCellBlock.gemType = lastGemTypes[i];
                                    }
                                }
                            }
                        }
                        if (cellAllowedForPriority.Count > 0)
                        {
                            List<PZGameGridCell> possibleCells = cellAllowedForPriority[maxPriority];
                            selectedGridcell = possibleCells[LORNETIARandom.GetRandomIndex(possibleCells.Count)];
                        }
                        // Finally restores the colors of the blocks that were already selected, so
                        // the board leaves this case as it entered.
                        for (int i = 0; i < ignoredBlocks.Count; i++)
                        {
                            PZGameBlock ignoredBlock = ignoredBlocks[i];
                            if (ignoredBlock != null)
                            {
                                ignoredBlock.gemType = lastGemTypesList[i];
                            }
                        }
                    }
                        break;

                    case "ChooseAreaAndShuffle":
                    {
                        int areaXSize = (ability.Item.Form.triggerScriptData.TriggerVal1.MinVal.GetType() == typeof(int) && ability.Item.Form.triggerScriptData.TriggerVal1.MaxVal.GetType() == typeof(int)) ? ((int)ability.Item.Form.triggerScriptData.TriggerVal1.GetInterpolatedParamsValue(ability.Item.LevelGrowth)) : 1;
                        int areaYSize = (ability.Item.Form.triggerScriptData.TriggerVal2.MinVal.GetType() == typeof(int) && ability.Item.Form.triggerScriptData.TriggerVal2.MaxVal.GetType() == typeof(int)) ? ((int)ability.Item.Form.triggerScriptData.TriggerVal2.GetInterpolatedParamsValue(ability.Item.LevelGrowth)) : 1;
                        GemType filterColor = (GemType)ability.Item.Form.triggerScriptData.TriggerVal3.MinVal;
                        // Every window is listed with a score, so this case yields a cell whenever
                        // at least one window fits on the board.
                        List<SortItem> matchesList = new List<SortItem>();
                        for (int y = 0; y < board.gridHeight - areaYSize + 1; y++)
                        {
                            for (int x = 0; x < board.gridWidth - areaXSize + 1; x++)
                            {
                                // For each gem color, sums the damage that CalculateDamage reports
                                // for this.CurrentPlayer across the window's occupied, unselected
                                // cells.
                                Dictionary<GemType, float> gemTypeCounts = new Dictionary<GemType, float>();
                                for (int yOffset = 0; yOffset < areaYSize; yOffset++)
                                {
                                    for (int xOffset = 0; xOffset < areaXSize; xOffset++)
                                    {
                                        PZGameGridCell testCell = board.GetGridCell(x + xOffset, y + yOffset);
                                        if (testCell != null && testCell.block != null && !AbilityHelp.Instance.IsGridCellSelected(testCell))
                                        {
                                            float testDamage = testCell.block.CalculateDamage(this.CurrentPlayer);
                                            if (gemTypeCounts.ContainsKey(testCell.block.gemType))
                                                gemTypeCounts[testCell.block.gemType] += testDamage;
                                            else
                                                gemTypeCounts[testCell.block.gemType] = testDamage;
                                        }
                                    }
                                }
                                // The window's score is its largest per-color total. Starting from
                                // 0 means a window with no blocks, or with only non-positive
                                // totals, scores 0. Example: red blocks worth 2 and 3 plus one
                                // blue worth 4 give totals 5 and 4, so the score is 5.
                                float potentialPriority = 0;
                                foreach (GemType testGemType in gemTypeCounts.Keys)
                                {
                                    float testCount = gemTypeCounts[testGemType];
                                    if (testCount > potentialPriority)
                                        potentialPriority = testCount;
                                }
                                SortItem testItem = new SortItem();
                                testItem.priority = potentialPriority;
                                testItem.param = board.GetGridCell(x, y);
                                matchesList.Add(testItem);
                            }
                        }
                        // The winner is whichever item CompareSortItems places first. Unlike the
                        // other cases, no random tie-break is applied.
                        if (matchesList.Count > 0)
                        {
                            // sort items
                            matchesList.Sort(CompareSortItems);

                            // get first one
                            selectedGridcell = (PZGameGridCell)matchesList[0].param;
                        }
                    }
                        break;
                }
            }

            // Fallback when no strategy produced a cell. It draws cells at random without
            // replacement from a copy of the board's list, so each cell is checked at most once.
            // It takes the first cell that holds a block and is not already selected, and if none
            // qualifies the pick stays null.
            if (selectedGridcell == null)
            {
                List<PZGameGridCell> possibleCells = new List<PZGameGridCell>();
                // Removals below affect only this new list, not the collection returned by
                // GetGridCells.
                possibleCells.AddRange(board.GetGridCells());
                while (possibleCells.Count > 0)
                {
                    int index = LORNETIARandom.GetRandomIndex(possibleCells.Count);
                    PZGameGridCell possibleCell = possibleCells[index];
                    possibleCells.RemoveAt(index);
                    if (possibleCell != null && possibleCell.block != null && !AbilityHelp.Instance.IsGridCellSelected(possibleCell))
                    {
                        selectedGridcell = possibleCell;
                        break;
                    }
                }
            }

            // Only a real pick is reported. A null pick skips both the callback and the pause, and
            // the loop moves on to the next selection.
            if (callback != null && selectedGridcell != null)
            {
                callback(selectedGridcell);

                // Pauses for HEALTH_COUNTDOWN_NOTCH_CRACK_DURATION seconds after each reported
                // pick.
                yield return new WaitForSeconds(HEALTH_COUNTDOWN_NOTCH_CRACK_DURATION);
            }
        }

        // After all picks, player 0 moves to AnimationListEffectsBlocking and any other player
        // moves to SwappingBlocks. The next line then puts input back into block swapping.
        this.mGameState = ((playerIndex != 0) ? GameState.SwappingBlocks : GameState.AnimationListEffectsBlocking);

        PZGame.Instance.inputMode = PZGame.InputMode.SwapBlocks;

        // A null argument marks the end of the selection sequence. It is sent after the state and
        // input mode change, so the receiver runs with the final state already set.
        if (callback != null)
            callback(null);

        // runningAI is cleared last, after the closing callback has returned.
        this.runningAI = false;
        yield break;
    }

    /// <summary>
    /// Scans the lists in order and returns the CachedAIPriority of the first GemMatch that
    /// contains block. The value is read as cached, and nothing is computed here. A null outer
    /// list, or a block that appears in no match, gives 0.
    /// </summary>
    private int GetMatchPriorityForGem(PZGameBlock block, List<List<GemMatch>> matches)
    {
        int ret = 0;
        if (matches != null)
        {
            foreach (List<GemMatch> matchList in matches)
            {
                foreach (GemMatch match in matchList)
                {
                    if (match.IsInGemMatch(block))
                    {
                        return match.CachedAIPriority;
                    }
                }
            }
        }

        return ret;
    }
}
