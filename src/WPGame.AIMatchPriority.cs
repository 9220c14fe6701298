/*
 * Holds the AI's board-scoring helpers. One scores a cell by how many neighbouring blocks share
 * its colour. GetOpponentMatchList is a coroutine that snapshots the board and applies the swap of
 * the first possible match. It then applies the ability's gem modifier and runs the board's
 * potential-match search for the given player against the other one. It appends the results to the
 * caller's list, then restores the blocks and the saved match list. Callers must run it with
 * StartCoroutine and read ret and destroyedBlocks only after it finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

public partial class WPGame : Singleton<WPGame>
{
    /// <summary>
    /// Returns 0 for a null cell or one without a block. Otherwise it adds 10 for each edge
    /// neighbour and 5 for each diagonal neighbour whose gem matches under MatchAny, so the result
    /// ranges from 0 to 60. Example: matching blocks at (column, row-1) and (column-1, row-1) give
    /// 10 + 5 = 15.
    /// </summary>
    private int Calc2MatchPriority(PZGameGridCell gc)
    {
        int ret = 0;
        if (gc != null && gc.block != null)
        {
            PZGameBoard board = PZGameBoard.Instance;
            // A neighbour that GetGridCell returns as null, or that holds no block, adds nothing.
            PZGameGridCell gcCheck = board.GetGridCell(gc.gridColumn, gc.gridRow - 1);
            if (gcCheck != null && gcCheck.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gcCheck.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny))
                ret += 10;
            gcCheck = board.GetGridCell(gc.gridColumn, gc.gridRow + 1);
            if (gcCheck != null && gcCheck.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gcCheck.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny))
                ret += 10;
            // Diagonal neighbours weigh half as much as the four edge neighbours.
            gcCheck = board.GetGridCell(gc.gridColumn - 1, gc.gridRow - 1);
            if (gcCheck != null && gcCheck.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gcCheck.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny))
                ret += 5;
            gcCheck = board.GetGridCell(gc.gridColumn - 1, gc.gridRow + 1);
            if (gcCheck != null && gcCheck.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gcCheck.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny))
                ret += 5;
            gcCheck = board.GetGridCell(gc.gridColumn + 1, gc.gridRow - 1);
            if (gcCheck != null && gcCheck.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gcCheck.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny))
                ret += 5;
            gcCheck = board.GetGridCell(gc.gridColumn + 1, gc.gridRow + 1);
            if (gcCheck != null && gcCheck.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gcCheck.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny))
                ret += 5;
            gcCheck = board.GetGridCell(gc.gridColumn - 1, gc.gridRow);
            if (gcCheck != null && gcCheck.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gcCheck.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny))
                ret += 10;
            gcCheck = board.GetGridCell(gc.gridColumn + 1, gc.gridRow);
            if (gcCheck != null && gcCheck.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gcCheck.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny))
                ret += 10;
        }
        return ret;
    }
    /// <summary>
    /// Nothing is added to ret or destroyedBlocks when the board reports no possible match.
    /// </summary>
    private IEnumerator GetOpponentMatchList(GemModifier gemModifier, object gemModifierParam1, object gemModifierParam2, AbilityState ability, int playerIndex, List<List<GemMatch>> ret, List<PZGameBlock> destroyedBlocks)
    {
        PZGameBoard board = PZGameBoard.Instance;
        List<List<GemMatch>> matches = board.GetPossibleMatchList();
        PlayerState player = Players[playerIndex];
        // Assumes exactly two players: index 0 pairs with 1, and any other index pairs with 0.
        PlayerState otherPlayer = Players[playerIndex == 0 ? 1 : 0];
        // The snapshot is taken before any swap, so RestoreBlocks can undo the whole simulation.
        PZGameBoard.SavedBlockInfo[] blocks = board.SaveBlocks();
        // Takes the first match of the first group. It is null when the list or its first group is
        // null or empty.
        GemMatch largestMatch = (matches != null && matches.Count > 0 && matches[0] != null && matches[0].Count > 0) ? matches[0][0] : null;
        if (largestMatch != null)
        {
            board.SwapBlocks(largestMatch.SwappedGridCells[0].gridColumn, largestMatch.SwappedGridCells[0].gridRow, largestMatch.SwappedGridCells[1].gridColumn, largestMatch.SwappedGridCells[1].gridRow);
            foreach (List<GemMatch> possGroup in matches)
            {
                // Keeps each stored group's cell references consistent with the swapped board.
                PZGameBoard.SwapGridCells(possGroup, largestMatch.SwappedGridCells[0].gridColumn, largestMatch.SwappedGridCells[0].gridRow, largestMatch.SwappedGridCells[1].gridColumn, largestMatch.SwappedGridCells[1].gridRow);
            }
            foreach (PZGameBlock destroyedGem in largestMatch.destroyedGems)
            {
                if (destroyedGem != null)
                    destroyedBlocks.Add(destroyedGem);
            }
            // Applies the ability's modifier to every selected cell that holds a block, passing
            // false as the last argument.
            foreach (PZGameGridCell gc in AbilityHelp.Instance.SelectedGridCells)
            {
                if (gc != null && gc.block != null)
                    gc.block.SetGemModifier(gemModifier, gemModifierParam1, gemModifierParam2, ability, playerIndex, false);
            }
            // Clears the list so the search below fills it with results for the simulated board
            // only.
            board.SetPossibleMatchList(new List<List<GemMatch>>());
            yield return StartCoroutine(board.AreThereAnyPotentialMatchesCoroutine(true, true, true, null, player.GetAILookaheadLevel(),
                (bool)player.pinned, (bool)player.inSubmission, 3, otherPlayer, destroyedBlocks));
            // The results are copied before the saved list is put back, because that call replaces
            // the board's list.
            ret.AddRange(board.GetPossibleMatchList());
            board.SetPossibleMatchList(matches);
            board.RestoreBlocks(blocks);
            // Now that the board is restored, repeats the swap of the same two cells on the saved
            // groups.
            foreach (List<GemMatch> possGroup in matches)
            {
                PZGameBoard.SwapGridCells(possGroup, largestMatch.SwappedGridCells[0].gridColumn, largestMatch.SwappedGridCells[0].gridRow, largestMatch.SwappedGridCells[1].gridColumn, largestMatch.SwappedGridCells[1].gridRow);
            }
            // The collected results get the same two-cell swap as the saved groups.
            foreach (List<GemMatch> possGroup in ret)
            {
                PZGameBoard.SwapGridCells(possGroup, largestMatch.SwappedGridCells[0].gridColumn, largestMatch.SwappedGridCells[0].gridRow, largestMatch.SwappedGridCells[1].gridColumn, largestMatch.SwappedGridCells[1].gridRow);
            }
        }
    }
}
