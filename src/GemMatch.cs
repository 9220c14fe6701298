/*
 * Records one board match as index-aligned lists of grid cells and of GemInfo snapshots taken as
 * each cell is added, answers count, type and modifier queries over them, and scores the match for
 * the AI. Scoring passes each matched block through CalcGemPriority, which recurses through
 * directional and blast modifiers and shares a processed list so no cell counts twice. It then
 * simulates removals, drops and follow-up matches on the shared PZGameBoard and restores the saved
 * blocks at the end. Swapped cells must be set with SetSwappedGridCell before scoring, and
 * destroyedGems, which IsInGemMatch reads, reflects only the latest scoring run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

/// <summary>
/// Instances are also created for follow-up matches found during AI lookahead; those nested
/// instances share the caller's ignored and destroyed lists.
/// </summary>
public class GemMatch {
    /// <summary>
    /// Match lengths passed as PZGameBoard.FillListWithMatches' matchCount.
    /// </summary>
    public static class MatchLengthFilter
    {
        /// <summary>
        /// Equals the literal 3 that the AI lookahead passes as FillListWithMatches' match length.
        /// </summary>
        public const int ExactLength3 = 3;
    }
    // May exclude gem types if they are contained within the gemType!  Special care must be used.
    public List<PZGameGridCell> matches = new List<PZGameGridCell>();   // Needs to remain a PZGameGridCell List for cross-compatibility with the GemMatch class!
    /// <summary>
    /// Index-aligned with matches: Add appends to both together, and GetGemIndices loops over
    /// matches.Count while reading gems[i], so the two lists must stay the same length.
    /// </summary>
    public List<GemInfo> gems = new List<GemInfo>();
    public int cascadeLevel;
    public int origMatchCount;  // The original number of matches from wherever this match came from.  Used mainly for bonuses, and AI priority calc.
    /// <summary>
    /// Set only from the constructor argument in this class; defaults to true.
    /// </summary>
    public bool isCombo = true;
    /// <summary>
    /// Filled by CalcGemPriority with every block the AI scoring touches, cleared at the start of
    /// each CacheAIPriorityCoroutine run, and read by the IsInGemMatch overloads.
    /// </summary>
    public List<PZGameBlock> destroyedGems = new List<PZGameBlock>();

    public GemMatch(bool iscombo = true) {
        isCombo = iscombo;
    }
    
    // Swapped gem states.  If these are non-null, then the match was the result of a swap.
    PZGameGridCell[] swappedGridCells = new PZGameGridCell[2];
    /// <summary>
    /// Returns the backing two-element array itself, so entries written through it change which
    /// cells CacheAIPriorityCoroutine swaps.
    /// </summary>
    public PZGameGridCell[] SwappedGridCells {
        get { return swappedGridCells; }
    }
    PZGameBlock[] swappedGems = new PZGameBlock[2];
    public PZGameBlock[] SwappedGems {
        get { return swappedGems; }
    }

    public int CachedAIPriority { get; private set; }   // This should not be set externally, except through the CacheAIPriority* function calls!
    public float lookaheadValue { get; set; }           // This value is used to cache the AI calc, which takes many more computational cycles.

    #region Gem Values

    // New Form: Customizable by player 0.
    public int GetGemCount(GemType gemType = GemType.None, GemModifier gemModifier = GemModifier.None, int ownerPlayerIndex = -1) {
        // Sums multipliers, not gems: a gem counts when gemType is None or the colors match, and
        // when gemModifier is None or the gem carries that modifier with a compatible owner
        // (either index negative, or both equal). Example: three qualifying gems with multipliers
        // 1, 1 and 2 give 4. GemInfo.GetMultiplier may report 1 instead of the stored multiplier.
        int count = 0;
        for (int i = 0; i < gems.Count; ++i) {
            if (gemType == GemType.None || PZGameBlock.DoBlockColorsMatch(gems[i].gemType, gemType, PZGameBlock.BlockColorMatchType.MatchAny)) {
                if (gemModifier == GemModifier.None || (gems[i].gemModifier == gemModifier && (ownerPlayerIndex < 0 || gems[i].ownerPlayerIndex < 0 || gems[i].ownerPlayerIndex == ownerPlayerIndex))) {
                    count += gems[i].GetMultiplier();
                }
            }
        }
        return count;
    }
    /// <summary>
    /// With None for both filters both tests pass, so every gem counts at its multiplier.
    /// </summary>
    public int GetTotalGemCount() {
        return GetGemCount(GemType.None, GemModifier.None);
    }

    /// <summary>
    /// Returns whether or not the match matches the given gem type.
    /// This converts tricolor real gem types into colored gem types.
    /// </summary>
    public bool MatchesGemType(GemType gemType) {
        // True only when some gem has exactly gemType and also passes the MatchAny color test; a
        // gem that merely shares a color through DoBlockColorsMatch is skipped.
        for (int i = 0; i < gems.Count; ++i) {
            GemInfo matchInfo = gems[i];
            if (false == PZGameBlock.DoBlockColorsMatch(matchInfo.gemType, gemType, PZGameBlock.BlockColorMatchType.MatchAny)) {
                // Do not match if the block colors do not match.
                continue;
            }
            if (matchInfo.gemType == gemType) {
                // This match has the same gem type as the given gem type.
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns whether or not the gem type directly matches at least one gem type in the GemMatch.
    /// </summary>
    public bool ContainsGemType(GemType gemType) {
        // Exact enum comparison with no color matching, so a multi-color gem counts only for its
        // own type.
        for (int i = 0; i < gems.Count; ++i) {
            GemInfo matchInfo = gems[i];
            if (matchInfo.gemType == gemType) {
                // This match has the same gem type as the given gem type.
                return true;
            }
        }
        return false;
    }

    public List<GemType> GetUniqueGemTypes() {
        // Keeps first-seen order; gem types A, B, A yield [A, B].
        List<GemType> gemTypes = new List<GemType>();
        for (int i = 0; i < gems.Count; ++i) {
            GemInfo gemInfo = gems[i];
            if (!gemTypes.Contains(gemInfo.gemType)) {
                gemTypes.Add(gemInfo.gemType);
            }
        }
        return gemTypes;
    }

    public List<int> GetGemIndices(GemType gemType) {
        List<int> indices = new List<int>();
        // Returned positions index both matches and gems.
        for (int i = 0; i < matches.Count; ++i) {
            if (PZGameBlock.DoBlockColorsMatch(gems[i].gemType, gemType, PZGameBlock.BlockColorMatchType.MatchAny)) {
                indices.Add(i);
            }
        }
        return indices;
    }
    
    public void Add(PZGameGridCell gc) {
        // A null cell is ignored entirely, so neither list grows and the two stay aligned. GemInfo
        // records the block's type, modifier, parameters, owner and multiplier at this moment, so
        // later changes to those block fields do not alter gems.
        if (gc != null) {
            matches.Add(gc);

            GemInfo matchInfo = new GemInfo(gc.block);
            
            gems.Add(matchInfo);
        }
    }

    public bool Contains(PZGameGridCell gc) {
        // Looks only at matches, not at gems or destroyedGems.
        return ((gc != null) && matches.Contains(gc));
    }
    #endregion

    // CalculateDamage
    public int CalculateDamage(PlayerState player = null, int matchCount = -1) {
        // Sums per-block damage over the first matchCount cells, or over all cells when matchCount
        // is negative; with five cells and matchCount 3 only indices 0 to 2 count. Cells whose
        // block is gone add nothing, and a null player falls back to WPGame's current player.
        int total = 0;
        if (player == null) {
            player = WPGame.Instance.CurrentPlayer;
        }
        for (int i = 0; i < matches.Count && (matchCount < 0 || i < matchCount); ++i) {
            PZGameGridCell gc = matches[i];
            if (gc != null && gc.block != null) {
                total += gc.block.CalculateDamage(player, this);
            }
        }
        return total;
    }

    #region Decomposed values.

    /// <summary>
    /// Out-of-range indices return neutral values here and in the accessors below (0, None or null)
    /// instead of throwing.
    /// </summary>
    public int GetMultiplier(int matchIndex) {
        if (matchIndex >= 0 && matchIndex < gems.Count) {
            return gems[matchIndex].GetMultiplier();
        }
        return 0;
    }
    public GemType GetGemType(int matchIndex) {
        if (matchIndex >= 0 && matchIndex < gems.Count) {
            return gems[matchIndex].gemType;
        }
        return GemType.None;
    }
    public GemModifier GetGemModifier(int matchIndex, int targetPlayerIndex) {
        if (matchIndex >= 0 && matchIndex < gems.Count) {
            GemModifierData gmd = gems[matchIndex].gemModifierData;
            // When modifier data exists and says the modifier does not affect targetPlayerIndex
            // for this gem's owner, the gem is treated as unmodified; with no data the stored
            // modifier is returned as is. The three parameter accessors below apply the same rule
            // and return null instead.
            if (gmd != null && false == gmd.AffectsPlayer(targetPlayerIndex, gems[matchIndex].ownerPlayerIndex)) {
                return GemModifier.None;
            }
            return gems[matchIndex].gemModifier;
        }
        return GemModifier.None;
    }
    public object GetGemModifierParam1(int matchIndex, int targetPlayerIndex) {
        if (matchIndex >= 0 && matchIndex < gems.Count) {
            GemModifierData gmd = gems[matchIndex].gemModifierData;
            if (gmd != null && false == gmd.AffectsPlayer(targetPlayerIndex, gems[matchIndex].ownerPlayerIndex)) {
                return null;
            }
            return gems[matchIndex].gemModifierParam1;
        }
        return null;
    }
    public object GetGemModifierParam2(int matchIndex, int targetPlayerIndex) {
        if (matchIndex >= 0 && matchIndex < gems.Count) {
            GemModifierData gmd = gems[matchIndex].gemModifierData;
            if (gmd != null && false == gmd.AffectsPlayer(targetPlayerIndex, gems[matchIndex].ownerPlayerIndex)) {
                return null;
            }
            return gems[matchIndex].gemModifierParam2;
        }
        return null;
    }
    public AbilityState GetGemModifierAbilityState(int matchIndex, int targetPlayerIndex) {
        if (matchIndex >= 0 && matchIndex < gems.Count) {
            GemModifierData gmd = gems[matchIndex].gemModifierData;
            if (gmd != null && false == gmd.AffectsPlayer(targetPlayerIndex, gems[matchIndex].ownerPlayerIndex)) {
                return null;
            }
            return gems[matchIndex].gemModifierAbilityState;
        }
        return null;
    }
    /// <summary>
    /// Returns the Unity instance ID captured when the gem was added, or 0 when out of range.
    /// </summary>
    public int GetBlockInstanceID(int matchIndex) {
        if (matchIndex >= 0 && matchIndex < gems.Count) {
            return gems[matchIndex].blockInstanceID;
        }
        return 0;
    }

    #endregion

    #region AIPriority

    /// <summary>
    /// Looks up the block's modifier data and defers to the full overload; a null block yields null
    /// data and so a priority of 0.
    /// </summary>
    public int CalcGemModifierPriority(PlayerState player, PZGameBlock block, List<PZGameGridCell> processed, List<PZGameBlock> destroyed, bool pinned, bool inSubmission) {
        return CalcGemModifierPriority(player, block, (block != null) ? block.GetGemModifierData() : null, processed, destroyed, pinned, inSubmission);
    }

    public int CalcGemModifierPriority(PlayerState player, PZGameBlock block, GemModifierData g, List<PZGameGridCell> processed, List<PZGameBlock> destroyed, bool pinned, bool inSubmission) {
        if (block == null || g == null) {
            return 0;
        }
        // A fresh list still stops double counting within this call, but cells visited here are
        // not visible to the caller.
        if (processed == null) {
            processed = new List<PZGameGridCell>();
        }
        int res = 0;

        // Pinned scoring skips the modifier's own value and keeps only what it would clear.
        // Otherwise the modifier adds its self value if it affects the scoring player, else its
        // opponent value if it affects the other side, whose index is 0 unless the player's index
        // is 0, then 1. CPU players use their own tuned values; others use the data's defaults.
        if (!pinned) {
            if (g.AffectsPlayer(player.Type.IntValue, block.ownerPlayerIndex)) {
                res += (WPGame.Instance.IsCPU(player.Type.IntValue)) ? player.GetAIGemModifierPriority_AffectsSelf(g.gemModifier) : g.AIPriority_AffectsSelf;
            }
            else if (g.AffectsPlayer((player.Type.IntValue != 0) ? 0 : 1, block.ownerPlayerIndex)) {
                res += (WPGame.Instance.IsCPU(player.Type.IntValue)) ? player.GetAIGemModifierPriority_AffectsOpponent(g.gemModifier) : g.AIPriority_AffectsOpponent;
            }
        }

        // The area a modifier would clear is scored by recursing into CalcGemPriority for each
        // block in it; modifiers not listed add only the value above.
        switch (g.gemModifier) {
            case GemModifier.Directional_Horizontal: {
                    res += this.CalcRowPriority(player, block.gridCell.gridRow, processed, destroyed, pinned, inSubmission);
                    break;
                }
            case GemModifier.Directional_Vertical: {
                    res += this.CalcColumnPriority(player, block.gridCell.gridColumn, processed, destroyed, pinned, inSubmission);
                    break;
                }
            case GemModifier.Directional_Cross: {
                    res += this.CalcColumnPriority(player, block.gridCell.gridColumn, processed, destroyed, pinned, inSubmission);
                    res += this.CalcRowPriority(player, block.gridCell.gridRow, processed, destroyed, pinned, inSubmission);
                    break;
                }
            case GemModifier.Directional_X: {
                    // Four diagonal rays, one per sign combination of the column and row steps;
                    // each ray starts one step from the block, so the block itself is not
                    // rescored.
                    res += this.CalcDiagonalPriority(player, block.gridCell.gridColumn, block.gridCell.gridRow, 1, 1, processed, destroyed, pinned, inSubmission);
                    res += this.CalcDiagonalPriority(player, block.gridCell.gridColumn, block.gridCell.gridRow, 1, -1, processed, destroyed, pinned, inSubmission);
                    res += this.CalcDiagonalPriority(player, block.gridCell.gridColumn, block.gridCell.gridRow, -1, 1, processed, destroyed, pinned, inSubmission);
                    res += this.CalcDiagonalPriority(player, block.gridCell.gridColumn, block.gridCell.gridRow, -1, -1, processed, destroyed, pinned, inSubmission);
                    break;
                }
            case GemModifier.Blast: {
                    // Scores the 3 by 3 square centred on the block; for a block at column 4, row
                    // 4 that is columns 3 to 5 and rows 3 to 5. The centre is among the nine
                    // cells, but the processed list makes it count only once.
                    int startRow = block.gridCell.gridRow - 1;
                    int startCol = block.gridCell.gridColumn - 1;
                    PZGameBoard gameBoard = PZGameBoard.Instance;
                    for (int row = 0; row < 3; ++row) {
                        for (int col = 0; col < 3; ++col) {
                            PZGameGridCell gc = gameBoard.GetGridCell(startCol + col, startRow + row);
                            if (gc != null) {
                                res += this.CalcGemPriority(player, gc.block, processed, destroyed, pinned, inSubmission);
                            }
                        }
                    }
                    break;
                }
        }
        return res;
    }
    int CalcGemPriority(PlayerState player, PZGameBlock block, List<PZGameGridCell> processed, List<PZGameBlock> destroyed, bool pinned, bool inSubmission) {
        // One block's score: damage plus ability-fill priority plus any modifier cascade plus
        // submission adjustments. The processed check comes first because modifiers recurse: a
        // horizontal modifier scores its row, which may hold a vertical modifier whose column
        // crosses back, and without the list that would double count and could recurse without
        // end.
        if (block == null || (processed != null && block.gridCell != null && processed.Contains(block.gridCell))) {
            // Already processed or null.
            return 0;
        }
        // Marking the cell before scoring its modifier is what stops that recursion.
        if (processed != null && block != null && block.gridCell != null) {
            processed.Add(block.gridCell);
        }

        // Recorded whether or not the block will be destroyed, so IsInGemMatch reports every block
        // this scoring touched.
        if (!destroyedGems.Contains(block)) {
            destroyedGems.Add(block);
        }

        // Only blocks that WillBeDestroyed for this player go into the caller's destroyed list,
        // which the lookahead later clears from the board.
        if (block.WillBeDestroyed(player.Type.IntValue) && destroyed != null) {
            destroyed.Add(block);
        }
        WPGame game = WPGame.Instance;

        // Don't do these steps until after it's been determined that the gem hasn't been processed before, because of the spectrum of curIndex.
        int damage;
        // A rainbow block is valued as the plain damage of each other gem type in this match at
        // the rainbow's multiplier with no modifier, summed; a match of only rainbows scores 0
        // damage.
        if (block.gemType == GemType.Rainbow) {
            // Calculate damage for all 4 colors.
            List<GemType> uniqueGemTypes = this.GetUniqueGemTypes();
            float total = 0f;
            foreach (GemType gemType in uniqueGemTypes) {
                // Skip the rainbow.
                if (gemType == GemType.Rainbow) {
                    continue;
                }
                // Calculate damage for the gem within the rainbow gem.
                total += PZGameBlock.CalculateDamage(player, gemType, block.GetMultiplier(), 0, GemModifier.None);
            }
            damage = (int)total;
        }
        else {
            damage = (int)block.CalculateDamage(player);
        }
        // Negative damage is clamped so it cannot cancel ability or modifier value.
        if (damage < 0) {
            damage = 0;
        }
        // Computed at this block's index in the match; a block reached only through a modifier
        // gets -1 from GetMatchIndex, so its fill amount and this term are 0.
        int rawPinValue = CalcAbilityFillPriority(player, block);

        int res = damage + rawPinValue;
        if (block.gemModifier != GemModifier.None) {
            GemModifierData gmd = block.GetGemModifierData();
            if (gmd != null) {
                res += this.CalcGemModifierPriority(player, block, gmd, processed, destroyed, pinned, inSubmission);
            }
        }
        if (inSubmission) {
            // If it's in the submission phase, then punish any gems that are directly N-S-E-W of any gem modifiers, especially of the same color.
            // Also punish gems between a modifier, especially of the same color.
            PZGameBoard gb = PZGameBoard.Instance;
            // Each of the four orthogonal neighbours that carries a Submission modifier changes
            // the score by 100: minus when its color matches this block, plus otherwise.
            PZGameGridCell gc = gb.GetGridCell(block.gridCell.gridColumn, block.gridCell.gridRow - 1);
            if (gc != null && gc.block != null && gc.block.gemModifier == GemModifier.Submission) {
                res += 100 * ((PZGameBlock.DoBlockColorsMatch(gc.block.gemType, block.gemType, PZGameBlock.BlockColorMatchType.MatchAny)) ? -1 : 1);
            }
            gc = gb.GetGridCell(block.gridCell.gridColumn, block.gridCell.gridRow + 1);
            if (gc != null && gc.block != null && gc.block.gemModifier == GemModifier.Submission) {
                res += 100 * ((PZGameBlock.DoBlockColorsMatch(gc.block.gemType, block.gemType, PZGameBlock.BlockColorMatchType.MatchAny)) ? -1 : 1);
            }
            gc = gb.GetGridCell(block.gridCell.gridColumn - 1, block.gridCell.gridRow);
            if (gc != null && gc.block != null && gc.block.gemModifier == GemModifier.Submission) {
                res += 100 * ((PZGameBlock.DoBlockColorsMatch(gc.block.gemType, block.gemType, PZGameBlock.BlockColorMatchType.MatchAny)) ? -1 : 1);
            }
            gc = gb.GetGridCell(block.gridCell.gridColumn + 1, block.gridCell.gridRow);
            if (gc != null && gc.block != null && gc.block.gemModifier == GemModifier.Submission) {
                res += 100 * ((PZGameBlock.DoBlockColorsMatch(gc.block.gemType, block.gemType, PZGameBlock.BlockColorMatchType.MatchAny)) ? -1 : 1);
            }
            // Every other submission gem on the board adds width² + height² − distance², negated
            // on color match; on an 8 by 8 board, a submission gem two columns and one row away
            // gives 128 − 5 = 123, so nearer gems weigh more.
            List<PZGameBlock> submissionGems = gb.GetModifiedGems(GemModifier.Submission);

            int subSum = 0;
            foreach (PZGameBlock subGem in submissionGems) {
                if (subGem != null && block != subGem) {
                    subSum += (gb.gridWidth * gb.gridWidth + gb.gridHeight * gb.gridHeight - CalcDistSqr(subGem, block.gridCell)) * ((DoesGemColorMatchSubmissionGem(block.gemType, subGem)) ? -1 : 1);
                }
            }
            res += subSum;
        }
        return res;
    }

    /// <summary>
    /// Scores every block in the row across gridWidth; blocks already in processed add 0.
    /// </summary>
    int CalcRowPriority(PlayerState player, int row, List<PZGameGridCell> processed, List<PZGameBlock> destroyed, bool pinned, bool inSubmission) {
        PZGameBoard gameBoard = PZGameBoard.Instance;
        int calcVal = 0;
        
        for (int col = 0; col < gameBoard.gridWidth; ++col) {
            PZGameGridCell gc = gameBoard.GetGridCell(col, row);

            if (gc != null && gc.block != null) {
                calcVal += CalcGemPriority(player, gc.block, processed, destroyed, pinned, inSubmission);
            }
        }
        return calcVal;
    }
    /// <summary>
    /// Column counterpart of CalcRowPriority across gridHeight.
    /// </summary>
    int CalcColumnPriority(PlayerState player, int column, List<PZGameGridCell> processed, List<PZGameBlock> destroyed, bool pinned, bool inSubmission) {
        PZGameBoard gameBoard = PZGameBoard.Instance;
        int calcVal = 0;
        
        for (int row = 0; row < gameBoard.gridHeight; ++row) {
            PZGameGridCell gc = gameBoard.GetGridCell(column, row);

            if (gc != null && gc.block != null) {
                calcVal += CalcGemPriority(player, gc.block, processed, destroyed, pinned, inSubmission);
            }
        }

        return calcVal;
    }
    /// <summary>
    /// Steps from (col, row) by the given increments, scoring each block until GetGridCell returns
    /// null; empty cells on the ray do not stop it. The loop ends only through that null, so it
    /// depends on GetGridCell returning null for off-board coordinates.
    /// </summary>
    int CalcDiagonalPriority(PlayerState player, int col, int row, int col_inc, int row_inc, List<PZGameGridCell> processed, List<PZGameBlock> destroyed, bool pinned, bool inSubmission) {
        PZGameBoard gameBoard = PZGameBoard.Instance;
        int calcVal = 0;
		
        while (true) {
            // This cell was already added above... look at the next one.
            col += col_inc;
            row += row_inc;

            PZGameGridCell gc = gameBoard.GetGridCell(col, row);
            if (gc == null) {
                break;
            }
            if (gc.block != null) {
                calcVal += CalcGemPriority(player, gc.block, processed, destroyed, pinned, inSubmission);
            }
        }
        return calcVal;
    }

    public void CacheAIPriority(bool runAsCoroutine, int lookaheadLevel, bool pinned, bool inSubmission, List<PZGameBlock> ignored = null, List<PZGameBlock> destroyed = null, PlayerState player = null) {
        // Runs the scoring coroutine on PZGame's MonoBehaviour. With runAsCoroutine false no
        // branch yields, so Unity runs it to completion inside StartCoroutine and CachedAIPriority
        // is set when this returns; with true the value appears only in a later frame.
        PZGame.Instance.StartCoroutine(CacheAIPriorityCoroutine(runAsCoroutine, lookaheadLevel, player, ignored, destroyed, pinned, inSubmission));
    }

    public IEnumerator CacheAIPriorityCoroutine(bool runAsCoroutine, int lookaheadLevel, PlayerState player = null, List<PZGameBlock> ignored = null, List<PZGameBlock> destroyed = null, bool pinned = false, bool inSubmission = false) {
        // For each gem in the match, factor in the value of the gem.
        destroyedGems.Clear();
        int priority = 0;
        if (player == null) {
            player = WPGame.Instance.CurrentPlayer;
        }
        PZGameBoard board = PZGameBoard.Instance;
        // Snapshot taken before any simulation; RestoreBlocks at the end puts these blocks back
        // after the removals, drops and swap made on the live board.
        PZGameBoard.SavedBlockInfo[] savedBlocks = board.SaveBlocks();
        
        List<GemMatch> matchList = new List<GemMatch>();
        // Holds only this match, so SwapGridCells can apply the simulated swap to its cell
        // references.
        matchList.Add(this);

        if (destroyed == null) {
            destroyed = new List<PZGameBlock>();
        }

        if (ignored == null) {
            ignored = new List<PZGameBlock>();
        }

        // This phase runs only when the caller passed blocks already known to be destroyed: it
        // removes ignored and destroyed blocks, drops the rest, finds new three-long matches and
        // scores each with no lookahead, which refills the shared destroyed list, repeating until
        // nothing is removed or no match forms. The nested scores here change only the board and
        // lists; none is added to priority.
        bool done = destroyed.Count <= 0;

        while (!done) {
            if (runAsCoroutine && LORNETIACoroutineManager.Instance.ShouldYield()) {
                // Go to the next frame after this yield.
                yield return null;
            }
            // Blocks are detached in both directions, cell to block and block to cell, so lookups
            // and drops treat those cells as empty.
            foreach (PZGameBlock gem in ignored) {
                if (gem != null) {
                    if (gem.gridCell != null) {
                        gem.gridCell.block = null;
                    }
                    gem.gridCell = null;
                }
            }
            ignored.Clear();

            int destroyedCount = 0;
            foreach (PZGameBlock gem in destroyed) {
                if (gem != null) {
                    if (gem.gridCell != null) {
                        gem.gridCell.block = null;
                    }
                    gem.gridCell = null;
                    ++destroyedCount;
                }
            }
            destroyed.Clear();

            if (destroyedCount > 0) {
                // Drop down occurs.
                if (runAsCoroutine) {
                    yield return PZGame.Instance.StartCoroutine(DropBlocks(runAsCoroutine));
                }
                else {
                    // The synchronous path drains the enumerator by hand; DropBlocks never yields
                    // when given false.
                    IEnumerator dropRoutine = DropBlocks(false);
                    while (dropRoutine.MoveNext()) { }
                }
                List<GemMatch> gemMatchList = new List<GemMatch>();
                if (board.FillListWithMatches(gemMatchList, 3, false, 0)) {
                    foreach (GemMatch gm in gemMatchList)  {
                        if (gm != null) {
                            if (runAsCoroutine) {
                                // Nested matches share ignored and destroyed by reference and get
                                // inSubmission false, so submission bonuses are computed only by
                                // the outermost call.
                                yield return PZGame.Instance.StartCoroutine(gm.CacheAIPriorityCoroutine(runAsCoroutine, 0, player, ignored, destroyed, pinned, false));
                            }
                            else {
                                IEnumerator nestedRoutine = gm.CacheAIPriorityCoroutine(runAsCoroutine, 0, player, ignored, destroyed, pinned, false);
                                while (nestedRoutine.MoveNext()) { }
                            }
                        }
                    }
                }
                else {
                    done = true;
                }
            }
            else {
                // End processing.
                done = true;
            }
        }
        
        // For a swap-made match the swap is applied to the board with SwapBlocks and to matchList
        // with SwapGridCells before scoring; only the second is reversed later, as the board comes
        // back from the snapshot.
        if (swappedGridCells[0] != null && swappedGridCells[1] != null) {
            board.SwapBlocks(swappedGridCells[0].gridColumn, swappedGridCells[0].gridRow, swappedGridCells[1].gridColumn, swappedGridCells[1].gridRow);
            PZGameBoard.SwapGridCells(matchList, swappedGridCells[0].gridColumn, swappedGridCells[0].gridRow, swappedGridCells[1].gridColumn, swappedGridCells[1].gridRow);
        }
        PZGameGridCell lastGc = null;
        int dir = -1;
        PZGameGridCell firstGc = null;
        List<PZGameGridCell> processed = new List<PZGameGridCell>();
        // One processed list is shared across all matched cells and the 4-match bonus, so a block
        // reachable from several modifiers is scored once per run.
        foreach (PZGameGridCell gc in matches) {
            if (gc != null && gc.block != null) {
                if (runAsCoroutine && LORNETIACoroutineManager.Instance.ShouldYield()) {
                    // Go to the next frame after this yield.
                    yield return null;
                }
                priority += CalcGemPriority(player, gc.block, processed, destroyed, pinned, inSubmission);
                
                // Add bonus for 4-match.
                if (origMatchCount == 4 && lastGc != null && dir < 0) {
                    if (lastGc.gridRow == gc.gridRow) {
                        firstGc = gc;
                        dir = 0;
                    }
                    else if (lastGc.gridColumn == gc.gridColumn) {
                        firstGc = gc;
                        dir = 1;
                    }
                }
            }
            lastGc = gc;
        }
        // The bonus scores the whole row or column, but cells already in processed add nothing, so
        // only blocks outside the match add value.
        if (origMatchCount == 4 && dir >= 0 && firstGc != null) {
            // Add bonus for 4-match.
            if (dir == 0) {
                priority += CalcRowPriority(player, firstGc.gridRow, processed, destroyed, pinned, inSubmission);
            }
            else {
                priority += CalcColumnPriority(player, firstGc.gridColumn, processed, destroyed, pinned, inSubmission);
            }
        }
        // Outer calls only: nested calls get lookahead 0 and inSubmission false, so they never
        // reach this forced level.
        if (inSubmission && lookaheadLevel == 0) {
            lookaheadLevel = 1; // Force submission bonus, if applicable.
        }
        // Each level clears the destroyed blocks, drops, finds new three-long matches and adds
        // each follow-up match's own cached priority; a level with no match ends the loop early.
        // Example: lookahead 2 with a cascade at both levels adds two rounds of follow-up scores.
        while (lookaheadLevel > 0) {
            foreach (PZGameBlock gem in destroyed) {
                if (gem != null) {
                    if (gem.gridCell != null) {
                        gem.gridCell.block = null;
                    }
                    gem.gridCell = null;
                }
            }
            destroyed.Clear();

            // Drop down occurs.
            if (runAsCoroutine) {
                yield return PZGame.Instance.StartCoroutine(DropBlocks(runAsCoroutine));
            }
            else {
                IEnumerator dropRoutine = DropBlocks(false);
                while (dropRoutine.MoveNext()) { }
            }
            List<GemMatch> gemMatchList = new List<GemMatch>();
            if (board.FillListWithMatches(gemMatchList, 3, false, 0)) {
                foreach (GemMatch gm in gemMatchList) {
                    if (runAsCoroutine && LORNETIACoroutineManager.Instance.ShouldYield()) {
                        // Go to the next frame after this yield.
                        yield return null;
                    }
                    if (gm != null) {
                        if (runAsCoroutine) {
                            yield return PZGame.Instance.StartCoroutine(gm.CacheAIPriorityCoroutine(runAsCoroutine, 0, player, ignored, destroyed, pinned, false));
                        }
                        else {
                            IEnumerator nestedRoutine = gm.CacheAIPriorityCoroutine(runAsCoroutine, 0, player, ignored, destroyed, pinned, false);
                            while (nestedRoutine.MoveNext()) { }
                        }
                        priority += gm.CachedAIPriority;
                    }
                }
                --lookaheadLevel;
            }
            else {
                lookaheadLevel = 0;
            }

            // On the last level, every non-submission block whose color matches at least one
            // submission gem adds width² + height² − distance² for each submission gem it matches,
            // so nearer placement adds more. With no submission gems nothing is added.
            if (lookaheadLevel == 0) {
                if (inSubmission) {
                    List<PZGameBlock> submissionGems = board.GetModifiedGems(GemModifier.Submission);
                    int subSum = 0;
                    foreach (PZGameGridCell subGc in board.GetGridCells()) {
                        if (subGc != null && subGc.block != null && subGc.block.gemModifier != GemModifier.Submission && DoesGemColorMatchSubmissionGems(subGc.block.gemType, submissionGems)) {
                            foreach (PZGameBlock subGem in submissionGems) {
                                if (DoesGemColorMatchSubmissionGem(subGc.block.gemType, subGem)) {
                                    subSum += board.gridWidth * board.gridWidth + board.gridHeight * board.gridHeight - CalcDistSqr(subGem, subGc);
                                }
                            }
                        }
                    }
                    priority += subSum;
                }
            }
        }

        // Reverses the matchList cell swap before the snapshot is restored; the board swap is not
        // reversed here, as RestoreBlocks with the pre-swap snapshot follows.
        if (swappedGridCells[0] != null && swappedGridCells[1] != null) {
            PZGameBoard.SwapGridCells(matchList, swappedGridCells[0].gridColumn, swappedGridCells[0].gridRow, swappedGridCells[1].gridColumn, swappedGridCells[1].gridRow);
        }

        board.RestoreBlocks(savedBlocks);

        // Added after the board is restored; pinned scoring skips it, as it skips modifier values.
        if (origMatchCount >= 5) {
            if (!pinned) {
                priority += (WPGame.Instance.IsCPU(player.Type.IntValue)) ? player.GetAIFiveMatchPriority() : MiscParams.FiveMatchAIPriority;
            }
        }
        // Assigned only at the very end, so during a yielding run CachedAIPriority still holds the
        // previous result.
        CachedAIPriority = priority;
    }

    /// <summary>
    /// Squared grid distance; rows 3 and 5 with columns 1 and 2 give 4 + 1 = 5. Returns 0 if the
    /// gem has no cell or gc is null, which yields the largest weight in the width² + height² −
    /// distance² formula.
    /// </summary>
    int CalcDistSqr(PZGameBlock gem, PZGameGridCell gc) {
        int dist = 0;
        if (gem != null && gem.gridCell != null && gc != null) {
            int dy = gem.gridCell.gridRow - gc.gridRow;
            int dx = gem.gridCell.gridColumn - gc.gridColumn;
            dist = dy * dy + dx * dx;
        }
        return dist;
    }

    /// <summary>
    /// True if any submission gem passes the MatchAny color test with gemType; null entries never
    /// match.
    /// </summary>
    bool DoesGemColorMatchSubmissionGems(GemType gemType, List<PZGameBlock> submissionGems) {
        foreach (PZGameBlock submissionGem in submissionGems) {
            if (DoesGemColorMatchSubmissionGem(gemType, submissionGem)) {
                return true;
            }
        }
        return false;
    }
    bool DoesGemColorMatchSubmissionGem(GemType gemType, PZGameBlock submissionGem) {
        if (submissionGem != null && PZGameBlock.DoBlockColorsMatch(submissionGem.gemType, gemType, PZGameBlock.BlockColorMatchType.MatchAny)) {
            return true;
        }
        return false;
    }
    #endregion

    #region Board supporting things.

    /// <summary>
    /// Compacts the board after removals: each column is scanned from the highest row index down,
    /// and for each block GetEmptyGridCellBelow is followed repeatedly to the last empty cell it
    /// reports, which may change column, then the block moves there in one step.
    /// </summary>
    public static IEnumerator DropBlocks(bool runAsCoroutine) {
        PZGameBoard board = PZGameBoard.Instance;
        for (int col = 0; col < board.gridWidth; ++col) {
            for (int row = board.gridHeight - 1; row >= 0; --row) {
                if (runAsCoroutine && LORNETIACoroutineManager.Instance.ShouldYield()) {
                    // Go to the next frame after this yield.
                    yield return null;
                }
                PZGameGridCell gridCell = board.GetGridCell(col, row);
                if (gridCell != null) {
                    PZGameBlock block = gridCell.block;
                    if (block != null) {
                        PZGameGridCell lastEmptyGridCell = null;
                        int curCol = col;
                        int curRow = row;
                        int newCol = -1;
                        int newRow = -1;
                        while (board.GetEmptyGridCellBelow(0, block, curRow, curCol, ref newRow, ref newCol)) {
                            PZGameGridCell newCell = board.GetGridCell(newCol, newRow);
                            curRow = newRow;
                            curCol = newCol;
                            lastEmptyGridCell = newCell;
                        }
                        if (lastEmptyGridCell != null) {
                            // The old cell is cleared before the block is placed, so no two cells
                            // reference the block.
                            if (block.gridCell != null) {
                                block.gridCell.block = null;
                            }
                            lastEmptyGridCell.block = block;
                            block.gridCell = lastEmptyGridCell;
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region Ability Filling and Pin Bar scoring.

    /// <summary>
    /// Sums per-gem fill over every position whose gem color-matches matchGemType.
    /// </summary>
    public int CalcAbilityFillAmount(GemType matchGemType) {
        PlayerState playerState = WPGame.Instance.CurrentPlayer;
        int total = 0;
        
        List<int> indices = this.GetGemIndices(matchGemType);
        foreach (int i in indices) {
            PZGameGridCell gc = matches[i];
            if (gc != null) {
                total += CalcAbilityFillAmount(i, matchGemType);
            }
        }
        return total;
    }

    public int CalcAbilityFillAmount(int matchIndex, GemType matchGemType) {
        // Fill for one gem: 0 when out of range; 0 in submission if the gem's color does not match
        // the player's pinnedGemType; 0 when the modifier, resolved for the current player, blocks
        // charging outside a pin or blocks pin breaking inside one; otherwise its multiplier plus
        // possibly one bonus point.
        if (matchIndex < 0 || matchIndex >= matches.Count) {
            return 0;
        }

        PZGameGridCell gc = matches[matchIndex];
        PZGameBlock block = gc.block;
        PlayerState playerState = WPGame.Instance.CurrentPlayer;
        int total = 0;
        bool pinActivated = playerState.pinned || playerState.inSubmission;

        if (playerState != null && playerState.inSubmission && block != null && false == PZGameBlock.DoBlockColorsMatch(GetGemType(matchIndex), playerState.pinnedGemType, PZGameBlock.BlockColorMatchType.MatchAny)) {
            // In submission, don't let the value increase toward another gem that was pinned by the opponent before submission.
            return 0;
        }

        GemModifier gmod = GetGemModifier(matchIndex, playerState.Type.IntValue);
        
        if ((!pinActivated && !PZGameBlock.CanChargeAbility(gmod, null)) || (pinActivated && !PZGameBlock.CanBreakPin(gmod))) {
            // Some gem modifiers prevent this gem from filling abilities when not pinned and vice-versa when pinned.
            return 0;
        }

        total += GetMultiplier(matchIndex);
        // chance is compared against a draw with bounds 0 and 99.99999, so it reads as a
        // percentage and adds at most one point per call. When the chance is above 0, repeated AI
        // scoring of the same match can give different results.
        float chance = CalculateEnergyBonusChance(matchGemType);

        if (((float)LORNETIARandom.GetValue(0f, 99.99999f)) < chance) {
            // Successfully triggered 1-in-x chance to generate an extra gem, because of mana drift for example.
            ++total;
        }

        return total;
    }

    /// <summary>
    /// Sums the float returns of every Energy badge effect script of the current player, each
    /// called with the gem type under the key GemType; other effect types are ignored. A non-null
    /// return must be a boxed float, since unboxing needs the exact type.
    /// </summary>
    float CalculateEnergyBonusChance(GemType gemType) {
        float energyBonus = 0f;

        PlayerState playerInfo = WPGame.Instance.CurrentPlayer;
        foreach (BadgeItem Item in playerInfo.BadgeSet) {
            if (Item == null || Item.Form == null) {
                continue;
            }

            for (int i = 0; i < Item.Form.Effects.Length; ++i) {
                BadgeData.EffectInfo iEffectInfo = Item.Form.Effects[i];
                switch (iEffectInfo.ScriptType) {
                    case BadgeItem.ScriptType.Energy: {
                            Dictionary<string, object> funcParams = new Dictionary<string, object>();
                            funcParams["GemType"] = gemType;
                            object ret = Item.CallScriptFunction(i, funcParams);

                            if (ret != null) {
                                float retBonus = (float)ret;
                                energyBonus += retBonus;
                            }
                            break;
                        }
                }
            }
        }

        return energyBonus;
    }

    /// <summary>
    /// For each non-rainbow type in the match, adds its fill amount once per ability of that color,
    /// capped at that ability's remaining fill; two abilities of one color each receive the full
    /// capped amount.
    /// </summary>
    private int CalcTotalAbilityFillAmount(PlayerState playerState) {
        int totalFill = 0;
        List<GemType> uniqueGemTypes = this.GetUniqueGemTypes();

        foreach (GemType gemType in uniqueGemTypes) {
            if (gemType == GemType.Rainbow) {
                continue;
            }
            foreach (AbilityState abilityState in playerState.AbilitySet) {
                if (abilityState != null && abilityState.Item != null && abilityState.Item.Form != null && abilityState.Item.Form.CType == gemType) {
                    int gemFillValue = this.CalcAbilityFillAmount(gemType);
                    int remainingFill = abilityState.CalcRemainingFillAmount();
                    if (gemFillValue > remainingFill) {
                        // Limit the fill amount to the amount remaining.
                        gemFillValue = remainingFill;
                    }
                    // add a score point for every point the ability bar would be charged.
                    totalFill += gemFillValue;
                }
            }
        }

        return totalFill;
    }

    /// <summary>
    /// Fill value of one block, weighted by who would receive it; only match types whose color
    /// matches the block add anything. Own abilities count capped fill times
    /// AbilityPriorityOrdinal, same-side teammates a tenth. Example: fill 3, own ability with 2
    /// remaining and ordinal 1.5 gives 3.0; a teammate with 5 remaining adds 0.3; truncation
    /// returns 3.
    /// </summary>
    private int CalcAbilityFillPriority(PlayerState playerState, PZGameBlock block) {
        float totalFill = 0f;
        List<GemType> uniqueGemTypes = this.GetUniqueGemTypes();
        int matchIndex = GetMatchIndex(block);
        foreach (GemType matchGemType in uniqueGemTypes) {
            if (matchGemType == GemType.Rainbow) {
                continue;
            }
            // Computed before the color test, so each call can roll the bonus chance even for
            // types that then add nothing.
            int gemFillValue = this.CalcAbilityFillAmount(matchIndex, matchGemType);
            if (PZGameBlock.DoBlockColorsMatch(block.gemType, matchGemType, PZGameBlock.BlockColorMatchType.MatchAny)) {
                // Local player abilities:
                //  For abilities that are colored, only add priority to the number of gems
                //  per color that the player could gain if the player is using that ability,
                //  weighted by the ability's AbilityPriorityOrdinal value.
                List<AbilityState> abilitySets = playerState.AbilitySet.FindAll(delegate(AbilityState a) {
                    return (a != null && a.Item != null && a.Item.Form != null && a.Item.Form.CType == matchGemType);
                });
                foreach (AbilityState abilityState in abilitySets) {
                    int abilFillValue = gemFillValue;
                    int remainingFill = abilityState.CalcRemainingFillAmount();
                    if (abilFillValue > remainingFill) {
                        // Limit the fill amount to the amount remaining.
                        abilFillValue = remainingFill;
                    }
                    // add points for every point the ability bar would be charged.
                    totalFill += ((float)abilFillValue * abilityState.AbilityPriorityOrdinal);
                }

                // Teammate abilities:
                //  Abilities of the same color held by other players on the same side
                //  add a tenth of a point for every point their bar would be charged.
                foreach (PlayerState teammateState in WPGame.Instance.AllPlayers) {
                    // Teammates are players with the same Type, excluding the scoring player.
                    if (teammateState != null && teammateState.Type == playerState.Type && teammateState != playerState) {
                        abilitySets = teammateState.AbilitySet.FindAll(delegate(AbilityState a) {
                            return (a != null && a.Item != null && a.Item.Form != null && a.Item.Form.CType == matchGemType);
                        });
                        foreach (AbilityState abilityState in abilitySets) {
                            int abilFillValue = gemFillValue;
                            int remainingFill = abilityState.CalcRemainingFillAmount();
                            if (abilFillValue > remainingFill) {
                                // Limit the fill amount to the amount remaining.
                                abilFillValue = remainingFill;
                            }
                            totalFill += (abilFillValue * 0.1f);
                        }
                    }
                }
            }
        }
        return (int)totalFill;
    }

    public int CalcPinMeterNotchMovementCount(int opponentPlayerIndex) {
        // Sums live block multipliers, not GemInfo snapshots, over cells still holding blocks,
        // then multiplies by MiscParams.PinBarMovementMultiplierNoHealth when the opponent's HP
        // truncates to 0. opponentPlayerIndex must be a valid index into Players.
        int total = 0;
        foreach (PZGameGridCell gc in matches) {
            if (gc != null && gc.block != null) {
                total += gc.block.GetMultiplier();
            }
        }

        if ((int)WPGame.Instance.Players[opponentPlayerIndex].HP == 0) {
            // Increase meter movement by multiplier for 0 HP movement.
            total *= MiscParams.PinBarMovementMultiplierNoHealth;
        }

        return total;
    }
    #endregion

    // This function assumes the block will always be found in the match.    
    public int GetMatchIndex(PZGameBlock block) {
        // Returns the first position whose cell holds this block, or -1; CalcAbilityFillAmount
        // turns -1 into no fill.
        for (int i = 0; i < matches.Count; ++i) {
            if (matches[i].block == block) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Every IsInGemMatch overload tests destroyedGems, the blocks touched by the latest AI scoring
    /// including those reached through modifiers, not the cells added with Add.
    /// </summary>
    public bool IsInGemMatch(PZGameGridCell gc) {
        return (gc != null && gc.block != null && destroyedGems.Contains(gc.block));
    }

    public bool IsInGemMatch(GemInfo gem) {
        return (gem != null && IsInGemMatch(gem.block));
    }

    public bool IsInGemMatch(PZGameBlock block) {
        return (block != null && destroyedGems.Contains(block));
    }
    
    public bool IsInGemMatch(List<GemInfo> gems) {
        for (int i = 0; i < gems.Count; ++i) {
            GemInfo gem = gems[i];
            if (IsInGemMatch(gem)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True if any match in the list touched the cell's block during its latest scoring.
    /// </summary>
    public static bool IsInGemMatch(PZGameGridCell gc, List<GemMatch> gemMatchList) {
        if (gc != null && gemMatchList != null) {
            foreach (GemMatch gemMatch in gemMatchList) {
                if (gemMatch != null && gemMatch.IsInGemMatch(gc)) {
                    return true;
                }
            }
        }
        return false;
    }
    public static bool IsInGemMatch(PZGameGridCell gc, List<List<GemMatch>> listlist) {
        if (gc != null && listlist != null) {
            foreach (List<GemMatch> list in listlist) {
                if (IsInGemMatch(gc, list)) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Counts added cells, including any whose block has since been removed; destroyedGems is not
    /// read.
    /// </summary>
    public int GetDestroyedGemCount() {
        return matches.Count;
    }

    public void SetSwappedGridCell(int index, PZGameGridCell gc) {
        // Only indices 0 and 1 are kept; others are ignored. The cell's current block is recorded
        // too, or null for a null cell, and scoring swaps only when both cells are set.
        if (index >= 0 && index < swappedGridCells.Length) {
            swappedGridCells[index] = gc;
        }
        if (index >= 0 && index < swappedGems.Length) {
            swappedGems[index] = (gc == null) ? null : gc.block;
        }
    }

    #region GemModifers

    /// <summary>
    /// Returns True if any of the gems in the match have the given gem modifier
    /// and are owned by the given player.  If ownerPlayerIndex is -1, the ownership
    /// test is skipped.
    /// </summary>
    public bool ContainsGemModifier(GemModifier gemModifier, int ownerPlayerIndex = -1) {
        // Unlike GetGemCount, a gem with a negative owner does not match a non-negative
        // ownerPlayerIndex.
        for (int i = 0; i < gems.Count; ++i) {
            GemInfo gemInfo = gems[i];
            if (gemInfo.gemModifier == gemModifier) {
                if (ownerPlayerIndex < 0 || gemInfo.ownerPlayerIndex == ownerPlayerIndex) {
                    return true;
                }
            }
        }
        return false;
    }
    #endregion

    public bool MatchesLoot(int index) {
        // Exact Loot is true, a gem failing the Loot color test is false, and a color-compatible
        // gem is true only if some non-rainbow type in the match also passes that test. An
        // out-of-range index reads as GemType.None.
        GemType gemType = GetGemType(index);
        if (gemType == GemType.Loot) {
            return true;
        }
        if (false == PZGameBlock.DoBlockColorsMatch(gemType, GemType.Loot, PZGameBlock.BlockColorMatchType.MatchAny)) {
            return false;
        }
        // Check against list of gem types that make up the gem type.
        List<GemType> usedGemTypes = GetUniqueGemTypes();
        for (int i = 0; i < usedGemTypes.Count; ++i) {
            if (usedGemTypes[i] != GemType.Rainbow &&
                PZGameBlock.DoBlockColorsMatch(usedGemTypes[i], GemType.Loot, PZGameBlock.BlockColorMatchType.MatchAny)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Snapshot of one block's gem state at Add time; a null block leaves defaults of multiplier 0,
    /// modifier None, no data and owner -1.
    /// </summary>
    public class GemInfo {
        public int multiplier;
        public GemType gemType;
        public PZGameBlock block;
        public int blockInstanceID;

        GemModifier _gemModifier = GemModifier.None;
        public GemModifierData gemModifierData;

        public GemModifier gemModifier {
            get { return _gemModifier; }
            // Every assignment reloads gemModifierData by the modifier's enum name, so the two
            // stay consistent; set gemModifier rather than the data field.
            set {
                _gemModifier = value;
                gemModifierData = DataManager<GemModifierDataManager, GemModifierData>.Instance.GetData(_gemModifier.ToString(), true);
            }
        }

        public object gemModifierParam1 { get; private set; }
        public object gemModifierParam2 { get; private set; }
        public AbilityState gemModifierAbilityState { get; private set; }

        public int ownerPlayerIndex = -1;

        public GemInfo(PZGameBlock _block) {
            if (_block != null) {
                multiplier = _block.GetMultiplier();
                gemType = _block.gemType;
                gemModifier = _block.gemModifier;
                gemModifierParam1 = _block.gemModifierParam1;
                gemModifierParam2 = _block.gemModifierParam2;
                gemModifierAbilityState = _block.gemModifierAbilityState;
                ownerPlayerIndex = _block.ownerPlayerIndex;
                block = _block;
                blockInstanceID = _block.GetInstanceID();
            }
        }

        /// <summary>
        /// Resolved for the current player: if modifier data says the modifier does not affect that
        /// player for this gem's owner, the gem counts as 1, so a stored multiplier of 3 becomes 1.
        /// </summary>
        public int GetMultiplier() {
            // Default gem modifier data handling.
            int targetPlayerIndex = WPGame.Instance.CurrentPlayer.Type.IntValue;
            if (gemModifierData != null && false == gemModifierData.AffectsPlayer(targetPlayerIndex, ownerPlayerIndex)) {
                return 1;
            }
            return multiplier;
        }
    }
}
