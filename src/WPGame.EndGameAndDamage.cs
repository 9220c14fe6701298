/*
 * Runs the end-of-turn side of a match-3 wrestling battle: the computer player's move choice,
 * picking a tag partner, pin and submission end checks, and turning a turn's gem matches into
 * damage and healing. The flow through a turn is that OnStartTurn snapshots the pinned, submission
 * and ladder flags and clears per-turn counters, and CalculateDamage then stores the player and
 * totals in shared fields. Attack animation events spend those totals hit by hit through
 * OnAttackAnimationEvent, and ApplyCalculatedDamage settles what is left and clears the stored
 * player. PlayerAI is a coroutine that waits for board and HUD sequences before it plays exactly
 * one move, ability or tag switch per pass.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;

public partial class WPGame : MisaFen.Singleton<WPGame> {

    public bool CanResurrect()
    {
        // True only for the human player in slot 0 outside PVP, while the match is still running,
        // when no teammate is left to tag in, and when neither fight card nor faction feud mode is
        // active.
        if (IsHuman (0) == true && MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.IsPVP == false
            && !isMatchOver && hasAvailableTeammate (0) == false && !fightCardMode && !factionFeudMode)
        {
            return true;
        }

        return false;
    }

    // ================================================================================================

    public PZGameGridCell ChooseHealthCountdownLootGem() {
        // Picks a uniformly random board cell whose block is not already a Loot gem and is not
        // being destroyed; returns null when no cell qualifies.
        List<PZGameGridCell> chooseList = new List<PZGameGridCell>();
        PZGameBoard board = PZGameBoard.Instance;
        List<PZGameGridCell> blankList = new List<PZGameGridCell>();

        for (int row = 0; row < board.gridHeight; row++) {
            for (int col = 0; col < board.gridWidth; col++) {
                PZGameGridCell cell = board.GetGridCell(col, row);
                // Empty cells and cells without a block are skipped, so the result always has a
                // block to convert.
                if ((cell != null) && (cell.block != null) &&
                     (cell.block.gemType != GemType.Loot) && 
                     (cell.block.isBeingDestroyed == false)) {

                    chooseList.Add(cell);
                }
            }
        }

        if (chooseList.Count > 0) {
            return chooseList[LORNETIARandom.GetRandomIndex(chooseList.Count)];
        }
        return null;
    }

    private void HealthCountdownFlyFXDoneCallback (PlayerState player, object param, Transform target) {
        // Each finished fly effect lowers the outstanding count, even when param is not a grid
        // cell.
        healthCountdownFlyFXCount--;
        PZGameGridCell cell = param as PZGameGridCell;
        if (cell != null) {
            // Turns the target gem into a Loot gem and plays the match effect with no destroy
            // type, so the block stays on the board.
            cell.block.ChangeGemType (GemType.Loot);
            BattleHudController bhc = MisaFen.Singleton<BattleHudController>.Instance;
            bhc.InstantiateGemMatchFX (cell, PZGameBlock.DestroyType.None);
        }
    }

    private System.Collections.IEnumerator PlayerAI(int playerIndex) {
        // Set for the whole life of the coroutine and cleared only at the very end, so other code
        // can tell an AI turn is still in progress.
        runningAI = true;

        PlayerState player = Players[playerIndex];
        int aiLevel = player.GetAILevel();
        PlayerState otherPlayer = Players[(playerIndex == 0 ? 1 : 0)];

        // The AI does not act while the HUD is still playing an ability or submission sequence.
        while (MisaFen.Singleton<BattleHudController>.Instance.IsInAbilitySequence() ||
            MisaFen.Singleton<BattleHudController>.Instance.IsInSubmissionSequence()) {

            yield return null;
        }

        // Fills the board's potential-match result and match list using this player's lookahead
        // level and pin/submission state; the flag read below comes from this call.
        yield return StartCoroutine(PZGameBoard.Instance.AreThereAnyPotentialMatchesCoroutine(true, true, true, null, 
            player.GetAILookaheadLevel(), player.pinned, player.inSubmission));
        // Waits for gem flip animations to finish so the match list reflects the settled board.
        while (PZGameBoard.Instance.IsFlippingGems()) {
			yield return null;
		}
		bool done = false;
        while (!done) {
            // A tutorial can hold the AI here indefinitely.
            while (tutorialPause) {
                yield return null;
            }
            if (PZGameBoard.areThereAnyPotentialMatchesResult) {
                bool abilitiesOnly = TestSpecialMatchModifier == SpecialMatchModifier.CPUAbilitiesOnly;
                List<List<GemMatch>> matches = PZGameBoard.Instance.GetPossibleMatchList();
                // Everything below indexes matches[0][0], so a non-empty first list is required
                // before any move is chosen.
                if (matches != null && matches.Count > 0 && matches[0] != null && matches[0].Count > 0) {
                    if (PauseEnemyPinnedMatch > 0f) {
                        // A pinned or submitted AI pauses before moving so the human can follow
                        // the kickout attempt; AI-vs-AI runs skip the wait.
                        if (player.pinned || player.inSubmission) {
                            if (!useAIvsAISettings) {
                                yield return new WaitForSeconds(PauseEnemyPinnedMatch);
                            }
                        }
                    }

                    // Set by each stage that acts, so later stages only run while no move, ability
                    // or tag switch has been made yet.
                    bool playedMove = false;
                    // For forcing a move
                    if (!abilitiesOnly && !playedMove && forcedAIMoves.Count > 0) {
                        // A forced move takes four entries from the queue in order: first X, first
                        // Y, second X, second Y. For example the queue 2,3,2,4 swaps the cell at
                        // column 2 row 3 with the one at column 2 row 4.
                        int firstX = forcedAIMoves[0];
                        forcedAIMoves.RemoveAt(0);

                        int firstY = forcedAIMoves[0];
                        forcedAIMoves.RemoveAt(0);

                        int secondX = forcedAIMoves[0];
                        forcedAIMoves.RemoveAt(0);

                        int secondY = forcedAIMoves[0];
                        forcedAIMoves.RemoveAt(0);

                        // A negative first X means the entry is an ability: first Y is then the
                        // ability slot, and it is used only if it is in range and ready.
                        if (firstX < 0 && firstY >= 0 && (firstY < player.AbilitySet.Count)) {
                            if (player.AbilitySet[firstY].CanBeUsed()) {
                                MisaFen.Singleton<BattleHudController>.Instance.PlayerAIUseAbility (firstY);
                                playedMove = true;
                            }
                        }

                        foreach (List<GemMatch> matchList in matches) {
                            foreach (GemMatch match in matchList) {
                                // Plays the listed match whose two swapped cells equal the forced
                                // coordinates; when no match lines up, the queued entries are
                                // still consumed.
                                if (match.SwappedGridCells[0] != null && match.SwappedGridCells[1] != null) {
                                    if (match.SwappedGridCells[0].gridColumn == firstX &&
                                        match.SwappedGridCells[0].gridRow == firstY &&
                                        match.SwappedGridCells[1].gridColumn == secondX &&
                                        match.SwappedGridCells[1].gridRow == secondY) {

                                        PZGame.Instance.PlayMove(match);
                                        playedMove = true;
                                        break;
                                    }
                                }
                            }
                            if (playedMove) {
                                break;
                            }
                        }
                    }

                    // Scripted case for the second player: use a ready finisher at once, and
                    // otherwise steer the board towards filling it.
                    if ((playedMove == false) && forceP2UsePinAbility && (playerIndex == 1))
                    {
                        int slot = player.GetReadyFinisherAbilityIndex();
						if (slot >= 0)
						{
							forceP2UsePinAbility = false;

							// Clears the guard that kept the first player from being pinned, so
							// the forced finisher can land.
							Players[0].cantBePinned = false;
							MisaFen.Singleton<BattleHudController>.Instance.PlayerAIUseAbility (slot);
                            playedMove = true;
						}
                        else
                        {
                            slot = player.GetFinisherAbilityIndex();
                            if (slot >= 0)
                            {
                                GemType finisherGemType = player.AbilitySet[slot].Item.Form.CType;

                                int maxFillValue = 0;
                                GemMatch maxMatch = null;
                                foreach (List<GemMatch> matchList in matches)
                                {
                                    foreach (GemMatch match in matchList)
                                    {
                                        // Picks the match that adds the most fill to the
                                        // finisher's gem type; ties keep the first one found, and
                                        // a match with zero fill is never chosen.
                                        int fillValue = match.CalcAbilityFillAmount(finisherGemType);
                                        if (fillValue > maxFillValue)
                                        {
                                            maxMatch = match;
                                            maxFillValue = fillValue;
                                        }
                                    }
                                }

                                if (maxMatch != null)
                                {
                                    PZGame.Instance.PlayMove(maxMatch);
                                    playedMove = true;
                                }
                            }
                        }
					}

                    // Decide which ability to use as early as possible
                    if (playedMove == false && (!inLadderState || player.pinned == true)) {
                        // A negative AI level skips ability analysis entirely.
                        bool analyzeAbilities = aiLevel >= 0;
                        if (analyzeAbilities) {
                            List<AbilityState> analyzeAbilityList = new List<AbilityState> ();
                            Dictionary<AbilityState, int> indexMap = new Dictionary<AbilityState, int> ();
                            int prioritizeCount = 0;
                            for (int index = 0; index < player.AbilitySet.Count; index++) {
                                AbilityState ability = player.AbilitySet [index];
                                // Only abilities the player can use right now are scored; indexMap
                                // keeps each one's slot in AbilitySet, since sorting below
                                // reorders the list.
                                if (player.CanUseAbility (ability) == true)
                                {
                                    analyzeAbilityList.Add (ability);
                                    indexMap[ability] = index;
                                    // Abilities with a priority of zero or more count as
                                    // prioritized.
                                    if (ability.Item.AbilityPriority >= 0) {
                                        prioritizeCount++;
                                    }
                                }
                            }

                            int highestAbilityScore = int.MinValue;
                            // The best-ranked match is entered as a candidate with its cached AI
                            // priority as score and -1 as its index, so a plain move can beat
                            // abilities.
                            GemMatch moveMatch = (matches != null && matches.Count > 0 && matches[0] != null && matches[0].Count > 0) ? matches[0][0] : null;
                            int cachedAIPriority = 0;
                            Dictionary<int, List<int>> abilityMap = new Dictionary<int, List<int>>();
                            if (moveMatch != null) {
                                cachedAIPriority = moveMatch.CachedAIPriority;
                                // If possible, play the move first
                                highestAbilityScore = cachedAIPriority;
                                // Use -1 to indicate the move
                                List<int> indexList = new List<int>();
                                indexList.Add(-1);
                                abilityMap[highestAbilityScore] = indexList;
                            }

                            if (analyzeAbilityList.Count > 0) {
                                AbilityState ability = null;

                                // The following logic makes the abilities with the first priority is analyzed first
                                int startIndex = 0;
                                int endIndex = -1;
                                // Sorting is descending, so this loop counts the run of abilities
                                // sharing the top priority and only that run is scored. For
                                // example priorities 3,3,1,-1 give a count of 2, so only indexes 0
                                // and 1 are analyzed.
                                if ((analyzeAbilityList.Count > 1) && (prioritizeCount > 0)) {
                                    // Sort based on its priority
                                    analyzeAbilityList.Sort(CompareAbilitiesByPriority);

                                    int prioritizeValue = 0;
                                    int lastPriorityValue = -1;
                                    for (int i = 0; i < analyzeAbilityList.Count; i++) {
                                        if (lastPriorityValue < 0 || analyzeAbilityList[i].Item.AbilityPriority == lastPriorityValue) {
                                            prioritizeValue++;
                                        }
                                        else if(analyzeAbilityList[i].Item.AbilityPriority != lastPriorityValue) {
                                            break;
                                        }

                                        lastPriorityValue = (analyzeAbilityList[i].Item.AbilityPriority >= 0) ? analyzeAbilityList[i].Item.AbilityPriority : -1;
                                    }

                                    startIndex = 0;
                                    endIndex = prioritizeValue - 1;
                                }
                                else {
                                    startIndex = 0;
                                    endIndex = analyzeAbilityList.Count - 1;
                                }

                                // If any abilities should be prioritized, the highestAbilityScore is recalculated
                                // NOTE: We can't set the highest score at first and then update only if the score is higher
                                //       due to cases like Hostile Entry that the score always higher but the actual priority is lower
                                if (prioritizeCount > 0) {
                                    // With prioritized abilities present the move candidate is
                                    // dropped, so one of the top-priority abilities is always
                                    // chosen.
                                    abilityMap.Clear();
                                    highestAbilityScore = int.MinValue;
                                }

                                for (int i = startIndex; i <= endIndex; i++) {
                                    ability = analyzeAbilityList [i];
                                    if (ability != null) {
                                        int abilityScore = CalcAIAbilityPriority(player, ability);
                                        // Scores equal to the best so far are added to the same
                                        // list; lower-scoring entries left in the map are never
                                        // read, because only the top score's list is used.
                                        if (abilityScore >= highestAbilityScore) {
                                            highestAbilityScore = abilityScore;

                                            int abilityIndex = indexMap[ability];
                                            if (abilityMap.ContainsKey(highestAbilityScore)) {
                                                abilityMap[highestAbilityScore].Add(abilityIndex);
                                            }
                                            else {
                                                List<int> indexList = new List<int>();
                                                indexList.Add(abilityIndex);
                                                abilityMap[highestAbilityScore] = indexList;
                                            }
                                        }                                                    
                                    }             
                                }
                            }

                            if (abilityMap.Count > 0) {
                                // The last one is the highest
                                List<int> indexList = abilityMap[highestAbilityScore];
                                // Ties are broken at random; an index of -1 means the move won, so
                                // no ability is used and later stages pick the match.
                                int foundIndex = indexList[LORNETIARandom.GetRandomIndex(indexList.Count)];

                                if (foundIndex >= 0) {
                                    MisaFen.Singleton<BattleHudController>.Instance.PlayerAIUseAbility (foundIndex);
                                    playedMove = true;
                                }
                            }
                        }
                    }

                    // Tag switches are only considered once the side's switch counter has reached
                    // zero and the AI is neither pinned nor in submission.
                    int switchCounter = (playerIndex == 0) ? playerSwitchCounter : opponentSwitchCounter;
                    if (playedMove == false
                        && aiLevel >= 0
                        && switchCounter <= 0
                        && !player.pinned
                        && !player.inSubmission)
                    {
                        bool getMaxHpPartner = false;

                        // With the any-available fallback off, a switch happens only when one of
                        // the partner rules in getBestTeammateIndex selects someone.
                        int teammateIndex = getBestTeammateIndex(playerIndex, getMaxHpPartner);

                        if (teammateIndex >= 0)
                        {
                            if (playerIndex == 0)
                            {
                                // The tag data is stored before the HUD switch starts; the
                                // matching callback reads it when the switch animation finishes.
                                mTagData = new TagData(MisaFen.PlayerType.User, teammateIndex, false, false);
                                MisaFen.Singleton<BattleHudController>.Instance.StartPlayerSwitch(new EventDelegate.Callback(PlayerSwitchCallback));
                            }
                            else
                            {
                                mTagData = new TagData(MisaFen.PlayerType.Opponent, teammateIndex, false, false);
                                MisaFen.Singleton<BattleHudController>.Instance.StartOpponentSwitch(new EventDelegate.Callback(OpponentSwitchCallback));
                            }

                            playedMove = true;
                        }
                    }

                    int maxDamage = matches[0][0].CalculateDamage(player);
                    int minDamage = matches[matches.Count - 1][matches[matches.Count - 1].Count - 1].CalculateDamage(player);
                    int destroyedSubmissionGemCount = matches[0][0].GetGemCount(GemType.None, GemModifier.Submission, playerIndex);

                    // In the abilities-only test mode a free AI makes no match and hands the board
                    // back in the swap state.
                    if (abilitiesOnly && !player.pinned && !player.inSubmission) {
                        playedMove = true;
                        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.SwapBlocks, true);
                    }

                    // If the AI level is -1, play the highest damage immediately
                    if (playedMove == false && aiLevel < 0) {
                        PZGame.Instance.PlayMove(matches[matches.Count - 1][matches[matches.Count - 1].Count - 1]);
                        playedMove = true;
                    }

                    if (playedMove == false) {
                        // Choose either the highest damage match or a random match
                        if (LORNETIARandom.GetValue(0f, 0.9999f) < player.GetAIHighestDamageChancePercent()) {
                            PZGame.Instance.PlayMove (matches [0] [0]);
                        }
                        else {
                            int randomMatchListIndex = LORNETIARandom.GetRandomIndex (matches.Count);
                            int randomMatchIndex = LORNETIARandom.GetRandomIndex (matches [randomMatchListIndex].Count);
                            PZGame.Instance.PlayMove (matches [randomMatchListIndex] [randomMatchIndex]);
                        }
                    }
                    // Ends the loop after one action; the shuffle branches below leave done false,
                    // so the loop runs again after the board is ready.
                    done = true;
                }
                else {
                    // No possible matches?  This should technically not happen with the new logic for determining whether
                    // it is possible for the AI to make any matches on the board.  Nevertheless, make sure that we can
                    // shuffle the board without corrupting the loop.
                    PZGame.Instance.Shuffle (PZGame.PuzzleState.None, -1, -1, -1, -1, true);
                    // Waits for the shuffle to settle before the loop checks the result flag
                    // again.
                    while (PZGame.Instance.IsReady () == false) {
                        yield return null;
                    }
                }
            } else {
                PZGame.Instance.Shuffle (PZGame.PuzzleState.None, -1, -1, -1, -1, true);
                while (PZGame.Instance.IsReady() == false)
                {
                    yield return null;
                }
            }
        }

        // Reached only after an action has been taken.
        runningAI = false;
    }

    public List<int> getAvailableTeammateIndexes(int teamIndex)
    {
        List<int> teammateIndexes = new List<int>();

        // The current player's index depends on the side: team 0 uses the player index and any
        // other team uses the opponent index.
        PlayerState[] teammates = Teams[teamIndex].players;
        int curPlayerIndex = (teamIndex == 0) ? currentPlayerIndex : currentOpponentIndex;

        // Walks the roster in a ring starting just after the current member and skips eliminated
        // ones. For example, with three members and current index 2 the order checked is 0, then
        // 1.
        for (int i = 1; i < teammates.Length; ++i)
        {
            int index = (i + curPlayerIndex) % teammates.Length;

            if (!teammates[index].Eliminated)
            {
                teammateIndexes.Add(index);
            }
        }

        return teammateIndexes;
    }

    public int getAvailableTeammateIndex(int teamIndex) {
        List<int> teammateIndexes = getAvailableTeammateIndexes(teamIndex);

        if (teammateIndexes.Count > 0)
        {
            // Returns the next living teammate in ring order, or -1 when none is left.
            return teammateIndexes[0];
        }

        return -1;
    }

    public bool hasAvailableTeammate(int teamIndex) {
        PlayerState[] teammates = Teams[teamIndex].players;
        int currentTeammateIndex = (teamIndex == 0) ? currentPlayerIndex : currentOpponentIndex;

        // Returns true on the first non-eliminated member other than the current one.
        for (int i = 0; i < teammates.Length; i++) {
            if ((i != currentTeammateIndex) &&
                (teammates[i].Eliminated == false)) {

                return true;
            }
        }
        return false;
    }

    public int countAvailableTeammates(int teamIndex)
    {
        int result = 0;

        PlayerState[] teammates = Teams[teamIndex].players;
        int currentTeammateIndex = (teamIndex == 0) ? currentPlayerIndex : currentOpponentIndex;

        // Counts the same members that hasAvailableTeammate looks for.
        for (int i = 0; i < teammates.Length; i++)
        {
            if ((i != currentTeammateIndex) &&
                (teammates[i].Eliminated == false))
            {
                result++;
            }
        }

        return result;
    }

    /// <summary>
    /// Filters the living, non-current teammates through a chain of rules, using each rule only
    /// when the rules before it found no one, then returns the candidate with the most HP as an
    /// index into the team's roster, or -1.
    /// </summary>
    public int getBestTeammateIndex(int teamIndex, bool allowAnyAvailable)
    {
        List<PlayerState> players = new List<PlayerState>();

        PlayerState[] teammates = Teams[teamIndex].players;
        int teammateIndex = (teamIndex == 0) ? currentPlayerIndex : currentOpponentIndex;

        for (int i = 0; i < teammates.Length; i++)
        {
            if ((i != teammateIndex) &&
                (teammates[i].Eliminated == false))
            {
                players.Add(teammates[i]);
            }
        }

        if (players.Count == 0)
        {
            return -1;
        }

        PlayerState player = teammates[teammateIndex];
        // The opposing fighter is taken from Players by the other team's index, so this assumes a
        // two-team layout with indexes 0 and 1.
        PlayerState opponent = Players[1 - teamIndex];

        // Find available partners that are just one ability away from being able to FINISH the enemy
        List<PlayerState> bestTeammates = players.FindAll(delegate (PlayerState partner)
        {
            // First rule: a partner whose finisher is ready and whose AI level is not negative.
            return partner.IsFinisherReady() && partner.GetAILevel() >= 0;
        });

        // Find available partners with greater HP than self depending on HP threshold
        if (bestTeammates.Count == 0 && player.HP < player.MaxHP * player.GetAITagHPThresholdPercent_Self())
        {
            float thresholdPercentage = player.GetAITagHPThresholdPercent_Partner();
            bestTeammates = players.FindAll(delegate (PlayerState partner)
            {
                return partner.HP >= partner.MaxHP * thresholdPercentage;
            });
        }

        // Find an available partner that has more health if there is a danger of losing
        if (bestTeammates.Count == 0 && (player.HP <= 0 || opponent.CalcAverageDamagePerTurn() >= player.HP))
        {
            bestTeammates = players.FindAll(delegate (PlayerState partner)
            {
                return partner.HP > player.HP;
            });
        }

        // Find an available partner with more ready abilities if there are NO useable abilities.
        if (bestTeammates.Count == 0 && player.GetUseableAbilitySlot() < 0)
        {
            // Starting at 1 means a partner needs at least one usable ability, and HP no lower
            // than the current fighter's, to qualify; a strictly higher count replaces the list,
            // while an equal count joins it.
            int mostUsableAbilities = 1;
            foreach (PlayerState partner in players)
            {
                if (partner.HP >= player.HP)
                {
                    int partnerUsableAbilities = partner.GetUseableAbilitySlots().Count;
                    if (partnerUsableAbilities >= mostUsableAbilities)
                    {
                        if (partnerUsableAbilities > mostUsableAbilities)
                        {
                            bestTeammates.Clear();
                            mostUsableAbilities = partnerUsableAbilities;
                        }

                        bestTeammates.Add(partner);
                    }
                }
            }
        }

        // With the fallback allowed, any living teammate can be chosen when no rule matched.
        if (allowAnyAvailable && bestTeammates.Count == 0)
        {
            bestTeammates.AddRange(players);
        }

        if (bestTeammates.Count > 0)
        {
            // OrderByDescending is a stable sort, so among equal HP the earliest candidate in
            // roster order wins.
            PlayerState bestTeammate = bestTeammates.OrderByDescending(x => x.HP).First();

            return Array.IndexOf(teammates, bestTeammate);
        }

        return -1;
    }

    public static int CompareAbilitiesByPriority(AbilityState a1, AbilityState a2)
    {
        int ap1 = a1.Item.AbilityPriority;
        int ap2 = a2.Item.AbilityPriority;
        // Orders by priority from high to low, for example 5 before 2 before -1.
        return ap1 > ap2 ? -1 : ap1 == ap2 ? 0 : 1;
    }

    // When this function returns true, it is the end game (after changing the game state, it will wait for the player
    // to handle an advantageous ability.
    private bool IsEndGame(int playerIndex) {
        // Only checks the end condition and changes no state, unlike CheckForEndGame.
        PlayerState player = Players[playerIndex];
        if (player.inSubmission == true &&
            player.HP <= 0) {

            return true;
        }
        else if(player.pinned == true) {
            // A pin ends the game once the kickout counter runs out or HP reaches zero.
            if (player.pinnedCounter <= 0 || player.HP <= 0) {
                return true;
            }                
        }
        return false;
    }

    // When this function returns true, the game is over so caller must skip to the end.
    private bool CheckForEndGame(int playerIndex) {
        PlayerState player = Players[playerIndex];
        // Submission ends the game only at zero HP; a submitted player with HP left just gets the
        // pinned icon refreshed.
        if (player.inSubmission) {
            if (player.HP <= 0) {
                // Zeroes the counter before refreshing the HUD so the icon shows the finished
                // state.
                player.pinnedCounter = (ObscuredInt)0;
                MisaFen.Singleton<BattleHudController>.Instance.UpdatePinnedIcon ();
                MisaFen.Singleton<BattleHudController>.Instance.ShowSubmissionMessage(false);

                // NOTE: The game state might not reset properly if the end came from a defensive ability update check
                if (player.inSubmission) {
                    SetGameState(GameState.Idle);

                    // The human side first gets the defensive ability panel and, where
                    // resurrection is possible, the resurrection popup instead of an immediate
                    // loss.
                    if (playerIndex == 0)
                    {
                        MisaFen.Singleton<BattleHudController>.Instance.PlayerAbilitiesController.ExpandDefensive();
                        if (CanResurrect())
                        {
                            MisaFen.Singleton<UIManager>.Instance.QueuePush("battle_resurrection_popup");
                        }
                        else
                        {
                            // Tapping the submission plays out the loss and then calls the defeat
                            // callback for that side.
                            MisaFen.Singleton<BattleHudController>.Instance.TapSubmission(Players[0], new EventDelegate.Callback(SetP1Defeated));
                        }
                    }
                    else
                        MisaFen.Singleton<BattleHudController>.Instance.TapSubmission(Players[1], new EventDelegate.Callback(SetP2Defeated));
                }
                else
                    SetGameState((playerIndex == 0) ? GameState.P2Victory : GameState.P1Victory);

                return true;
            }
            else {
				MisaFen.Singleton<BattleHudController>.Instance.UpdatePinnedIcon ();
            }
        }
        else if (player.pinned == true) {
            if (player.pinnedCounter <= 0 || player.HP <= 0) {

                // Idle stops normal turn flow before the pinned state is reset and the outcome is
                // chosen.
                SetGameState(GameState.Idle);

                // Reset pinned states
                player.pinnedCounter = (ObscuredInt)0;
                // The icon is refreshed only when the pin started with a positive counter.
                if (player.origPinnedCounter > 0)
                {
                    MisaFen.Singleton<BattleHudController>.Instance.UpdatePinnedIcon();
                }

                if (playerIndex == 0) {
                    // BROKE PIN FOR PLAYER 1
                    MisaFen.Singleton<BattleHudController>.Instance.PlayerAbilitiesController.ExpandDefensive();
                    if (CanResurrect())
                    {
                        MisaFen.Singleton<UIManager>.Instance.QueuePush("battle_resurrection_popup");
                    }
                    else
                    {
                        SetGameState((playerIndex == 0) ? GameState.P2Victory : GameState.P1Victory);
                    }
                }
                else {
                    // BROKE PIN FOR PLAYER 2
                    SetGameState((playerIndex == 0) ? GameState.P2Victory : GameState.P1Victory);
                }

                return true;
            }
            else {
                MisaFen.Singleton<BattleHudController>.Instance.UpdatePinnedIcon ();
            }
        }

        return false;
    }

    private void OnStartTurn(PlayerState player) {
        // Clears per-turn state and records whether the turn began pinned, in submission or in
        // ladder state; CalculateDamage and ApplyCalculatedDamage read these snapshots later in
        // the same turn.
        outcomeTrigger = OutcomeTrigger.match;

        wasPinned = player.pinned;
        wasInSubmission = player.inSubmission;
        wasInLadderState = inLadderState;
        was5match = false;
        currentPlayer = player;
        matchList.Clear();
        mTEMPComboCount = 0;
        rainbowGemCount = 0;
        MisaFen.Singleton<BattleHudController>.Instance.HideComboCounters();
        MisaFen.Singleton<BattleHudController>.Instance.HideGemCounters();
        MisaFen.Singleton<MisaFen.LORNETIASoundPlayer>.Instance.ResetSFXPitchList();

        ResetIdleFidgit();

        if (player.Type == MisaFen.PlayerType.Opponent) {
            // Switches the camera layer and animator turn index to whichever side is acting.
            MisaFen.Singleton<WrestlerFightCamera>.Instance.SetPlayer2Layer(true);
        } else {
			MisaFen.Singleton<WrestlerFightCamera>.Instance.SetPlayer2Layer(false);
		}
        MisaFen.Singleton<WrestlerFightController>.Instance.UpdateMechanimTurnIndex((int)player.Type);

        MisaFen.Singleton<WrestlerFightCamera>.Instance.UpdatePinState();

        UpdateSubmissionMessage();
    }

    private void CalculateDamage(PlayerState player, bool endOfTurn) {

        // Stores the player and end-of-turn flag so the animation events and ApplyCalculatedDamage
        // can spend these results later; ApplyCalculatedDamage clears the player again.
        CalculateDamage_player = player;
        CalculateDamage_endOfTurn = endOfTurn;
        // Combines pin, submission and ladder state at turn start into one flag that decides
        // whether HP damage is applied directly.
        CalculateDamage_wasPinned = wasPinned || wasInSubmission || wasInLadderState;

        PlayerState otherPlayer = (player != Players[0]) ? Players[0] : Players[1];

        float totalDamage = 0;
        float totalHealing = 0;
        int pinnedGemCount = 0;

        for (int matchIndex = 0; matchIndex < matchList.Count; ++matchIndex)
        {
            GemMatch match = matchList[matchIndex];
            int matchCount = match != null ? match.origMatchCount : 0;

            foreach (GemType curGemType in match.GetUniqueGemTypes())
            {
                if (curGemType == GemType.Rainbow)
                {
                    continue;
                }

                List<int> gemIndices = match.GetGemIndices(curGemType);

                int matchGemCount = 0;
                int breakPinGemCount = 0;
                int submissionGemCount = 0;
                foreach (int gemIndex in gemIndices)
                {
                    // Each gem's modifier, read for this player's side, decides whether it deals
                    // damage, counts toward breaking a pin, or counts toward breaking a
                    // submission.
                    GemModifier gemModifier = match.GetGemModifier(gemIndex, player.Type.IntValue);

                    if (PZGameBlock.CanDealDamage(gemModifier))
                    {
                        matchGemCount += match.GetMultiplier(gemIndex);

                        float gemDamage = PZGameBlock.CalculateDamage(player, match, gemIndex);
                        totalDamage += gemDamage;
                    }

                    if (PZGameBlock.CanBreakPin(gemModifier))
                    {
                        breakPinGemCount += match.GetMultiplier(gemIndex);
                    }

                    // Submission gems count only when their type equals the gem type the player
                    // must clear.
                    if (PZGameBlock.CanBreakSubmission(gemModifier) && match.GetGemType(gemIndex) == player.pinnedGemType)
                    {
                        submissionGemCount++;
                    }
                }
                // Apply the cascade multiplier to the gem count
                matchGemCount = (int)(matchGemCount * PZGame.Instance.GetCascadeMultiplier());

                // A combo is counted for each gem type of a match with at least three original
                // gems that produced damage.
                if (matchGemCount > 0 && match.origMatchCount >= 3)
                {
                    mTEMPComboCount++;
                }

                if (wasPinned || wasInSubmission)
                {
                    if (PZGameBlock.DoBlockColorsMatch(curGemType, player.pinnedGemType, PZGameBlock.BlockColorMatchType.MatchAny))
                    {
                        // Gems of the pinned colour count as pin-break gems when the turn began
                        // pinned, and otherwise as submission gems.
                        pinnedGemCount += wasPinned ? breakPinGemCount : (wasInSubmission ? submissionGemCount : 0);
                    }
                }
            }

            // A match of five or more sets the five-match flag and grants an extra turn unless
            // either side is pinned.
            if(matchCount >= 5)
            {
                was5match = true;

                if (!player.pinned && !otherPlayer.pinned)
                {
                    IncrementExtraTurnCount(1);
                }
            }
        }

        // The totals used from here on are the board's running gem damage and healing totals, not
        // the per-gem sums gathered in the loop above.
        totalDamage = PZGame.Instance.TotalGemDamage;
        totalHealing = PZGame.Instance.TotalGemHealing;
        float origTotalDamage = totalDamage;
        // Strike and block gems can change the damage; the difference is kept so the pinned
        // kickout display can be corrected later.
        totalDamage = AdjustDamageForStrikeAndBlockGems(otherPlayer, (int)totalDamage);
        damageFromStrikeAndBlock = (ObscuredFloat)(totalDamage - origTotalDamage);
        // Remaining and original totals start equal; animation hits spend the remaining values
        // while the originals stay fixed for percentage math.
        damageRemaining = (ObscuredDouble)totalDamage;
        origCalculatedDamage = (ObscuredDouble)totalDamage;
        healingRemaining = (ObscuredDouble)totalHealing;
        origCalculatedHealing = (ObscuredDouble)totalHealing;
        calculatedPinnedGemCount = pinnedGemCount;

        if (player.pinned == true) {
            // Damage dealt while pinned adds to a running total.
            pinnedAccumulatedDamage += (int)totalDamage;
        }

        if (IsUsingPinMeter()) {
            // With the pin meter in use, a pin event starts when the meter shows the other player
            // pinned, that player is not in submission and the battle is outside its passive
            // phase.
            if (PinMeter.Instance.IsPlayerPinned(otherPlayer.Type.IntValue) == true &&
                otherPlayer.inSubmission == false &&
                isInPassiveBattlePhase() == false) {

                StartPinEvent(otherPlayer);
            }
        }
        else {
            int origHp = (int)otherPlayer.HP;
            // Projects the other player's HP after this turn; for example 50 HP, 60 damage and 5
            // healing gives -5, which raises the pin alert.
            int hp = (int)(origHp - totalDamage + totalHealing);
            if (hp <= 0) {
                MisaFen.Singleton<WrestlerFightController>.Instance.SetPinAlert(true);
            }
        }
    }

    private void ApplyCalculatedDamage() {
        // Runs at most once for each CalculateDamage call because the stored player is cleared
        // straight away; without a pending calculation it only resets the calculations.
        if (CalculateDamage_player != null) {
            PlayerState player = CalculateDamage_player;
            PlayerState otherPlayer = (player != Players[0]) ? Players[0] : Players[1];
            bool endOfTurn = CalculateDamage_endOfTurn;
            // This local combines pin, submission and ladder state, while the this-qualified flags
            // below are the per-turn pin and submission snapshots.
            bool wasPinned = CalculateDamage_wasPinned;
            CalculateDamage_player = null;

            if (this.wasPinned || wasInSubmission) {
                if (this.wasPinned && !IsUsingLadderUI()) {
                    // While pinned outside ladder UI, the whole calculated damage goes toward the
                    // kickout count instead of HP.
                    player.pinnedGemCount = (int)player.pinnedGemCount - (int)origCalculatedDamage;

                    BattleHudController bhc = MisaFen.Singleton<BattleHudController>.Instance;
					if (bhc.displayActualKickoutAmount) {
						bhc.UpdatePinnedIcon();
					} else if (this.damageFromStrikeAndBlock != 0) {
						// Subtract out the damage we didn't account for on the kickout amount (Strike/Block gems)
						bhc.DisplayPinnedGemCount -= (int)(this.damageFromStrikeAndBlock);
						// The displayed kickout count is corrected for strike and block damage and
						// kept from going below zero.
						if (bhc.DisplayPinnedGemCount < 0) {
							bhc.DisplayPinnedGemCount = 0;
						}
						bhc.UpdatePinnedIcon ();
					}
				} else if (this.wasInSubmission) {
                    // In submission, the remaining count is the number of submission gems still on
                    // the board.
                    player.pinnedGemCount = PZGameBoard.Instance.GetModifiedGemCount(GemModifier.Submission);
                }
                else {
                    player.pinnedGemCount = (int)player.pinnedGemCount - calculatedPinnedGemCount;
                }

                // A player who can't break the pin is held at one remaining gem.
                if (player.cantBreakPin && player.pinnedGemCount <= 0) {
                    player.pinnedGemCount = (ObscuredInt)1;
                }
            }
            else if (wasPinned == false) {

                ApplyDamage(otherPlayer, (int)damageRemaining, false, false, false, false);
                ApplyDamage(player, -(int)healingRemaining, false, false, false, false);
				// Show VFX
                MisaFen.Singleton<BattleMessagesController>.Instance.PlayDamageVFXSpecial(otherPlayer, (int)damageRemaining);
            }

            if (player.inSubmission) {
                // Clearing every submission gem frees the player and turns off that side's warning
                // light.
                if (player.pinnedGemCount <= 0) {
                    player.pinnedGemCount = (ObscuredInt)0;

                    player.inSubmission = false;

                    MisaFen.Singleton<BattleHudController>.Instance.pinMeter.SetWarningLight(player.Type == MisaFen.PlayerType.User, false);
                    MisaFen.Singleton<BattleHudController>.Instance.UpdatePinnedIcon ();
                }
            }
            else if (player.pinned) {
                // The kickout counter drops by one at the end of the turn, except under ladder UI
                // when the turn did not begin in ladder state.
                if (endOfTurn) {
                    if (!this.IsUsingLadderUI() || this.wasInLadderState)
                        player.pinnedCounter = (ObscuredInt)((int)player.pinnedCounter - 1);
                }

                // A count at zero or below breaks the pin.
                if (player.pinnedGemCount <= 0) {

                    BreakPin(player);
                }
            }
        }
        // Reset runs whether or not a calculation was pending.
        ResetCalculations();
    }

    /// <summary>
    /// Spends a slice of the stored damage and healing for one attack animation hit and returns the
    /// damage counted for that hit; nothing happens once no calculation is pending.
    /// </summary>
    public int OnAttackAnimationEvent(WrestlerClipEventReceiver receiver, float damagePercentage) {
        int adjustedDamageValue = 0;

        if (CalculateDamage_player != null) {
            // The hit side is the wrestler parented to the first spawn point and the attacker is
            // the other one.
            PlayerState playerHit = (receiver.transform.parent == MisaFen.Singleton<WrestlerFightController>.Instance.WrestlerSpawnPoints[0].transform) ?
                Players[0] : Players[1];
            PlayerState playerAttack = (receiver.transform.parent == MisaFen.Singleton<WrestlerFightController>.Instance.WrestlerSpawnPoints[0].transform) ?
                Players[1] : Players[0];

            // The hit's share is damagePercentage percent of the original total plus the fraction
            // left from earlier hits. For example 25 damage at 30% gives 7.5, so 7 is dealt and
            // 0.5 carries; a second 30% hit gives 8.
            double dblAdjustedDamageValue = (double)origCalculatedDamage * damagePercentage * 0.01 + (double)damageRemainingFractionalPart;
            int damageValue = (int)((double)origCalculatedDamage * damagePercentage * 0.01 + (double)damageRemainingFractionalPart);

            // A hit never deals more than what remains.
            if (damageValue > damageRemaining) {
                damageValue = (int)damageRemaining;
            }

            if (damageValue > 0)
            {
                adjustedDamageValue = damageValue;
                damageRemaining = (ObscuredDouble)((double)damageRemaining - damageValue);
                // A remainder below one is added to this hit's fly value and zeroed, so no
                // fraction is left unspent; the returned value was set before this step.
                if((double)damageRemaining < 1 && (double)damageRemaining > 0) {
                    damageRemaining = (ObscuredDouble)0;
                    damageValue = damageValue + 1;
                }   

                BattleHudController bhc = MisaFen.Singleton<BattleHudController>.Instance;
                damageFlyFXCount++;
                // Low-end devices skip the fly effect and call its completion handler at once with
                // the same value.
                if (MisaFen.KFFLODManager.IsLowEndDevice())
                {
                    FlyFXDoneCallback(playerAttack, damageValue, bhc.GetHeroPortrait((int)playerHit.allPlayersIndex).particleTarget);
                }
                else if (IsUsingLadderUI())
                {
                        // Under ladder UI the effect flies to the attacker's scrollbar handle
                        // instead of the hit player's portrait.
                        bhc.GenericFlyFX(playerAttack, bhc.GetHeroPortrait((int)playerAttack.allPlayersIndex).particleTarget.position,
                            LadderUIController.Instance.scrollbarInfo[playerAttack.Type.IntValue].scrollbar.handleRect,
                            GemType.None, FlyFXDoneCallback, damageValue, bhc.AttackFlyFXPrefab);
                }
				else
				{
                    bhc.GenericFlyFX(playerAttack, bhc.GetHeroPortrait((int)playerAttack.allPlayersIndex).particleTarget.position,
						bhc.GetHeroPortrait((int)playerHit.allPlayersIndex).particleTarget,
						GemType.None, FlyFXDoneCallback, damageValue, bhc.AttackFlyFXPrefab);
				}
            }

            // Carries the truncated fraction into the next hit.
            damageRemainingFractionalPart = (ObscuredDouble)(dblAdjustedDamageValue - damageValue);

            // Healing is split across hits in the same way as damage, including the carried
            // fraction and the rule that zeroes a remainder below one.
            double dblAdjustedHealingValue = (double)origCalculatedHealing * damagePercentage * 0.01 + (double)healingRemainingFractionalPart;
            int adjustedHealingValue = (int)((double)origCalculatedHealing * damagePercentage * 0.01 + (double)healingRemainingFractionalPart);

            if (adjustedHealingValue > healingRemaining)
            {
                adjustedHealingValue = (int)healingRemaining;
            }

            if (adjustedHealingValue > 0)
            {
                healingRemaining = (ObscuredDouble)((double)healingRemaining - adjustedHealingValue);
                if ((double)healingRemaining < 1 && (double)healingRemaining > 0) {
                    healingRemaining = (ObscuredDouble)0;
                    adjustedHealingValue = adjustedHealingValue + 1;
                }

                BattleHudController bhc = MisaFen.Singleton<BattleHudController>.Instance;
                damageFlyFXCount++;
                if (MisaFen.KFFLODManager.IsLowEndDevice())
                {
                    // A negative value passed to the handler marks the amount as healing.
                    FlyFXDoneCallback(playerAttack, -adjustedHealingValue, bhc.GetHeroPortrait((int)playerHit.allPlayersIndex).particleTarget);
                }
                else if (IsUsingLadderUI())
                {
                    bhc.GenericFlyFX(playerHit, bhc.GetHeroPortrait((int)playerAttack.allPlayersIndex).particleTarget.position, 
                        LadderUIController.Instance.scrollbarInfo[playerHit.Type.IntValue].scrollbar.handleRect,
                        GemType.None, FlyFXDoneCallback, -adjustedHealingValue, bhc.AttackFlyFXPrefab);
                }
                else
                {
                    bhc.GenericFlyFX(playerHit, bhc.GetHeroPortrait((int)playerAttack.allPlayersIndex).particleTarget.position,
                        bhc.GetHeroPortrait((int)playerHit.allPlayersIndex).particleTarget,
                        GemType.None, FlyFXDoneCallback, -adjustedHealingValue, bhc.AttackFlyFXPrefab);
                }
            }

            healingRemainingFractionalPart = (ObscuredDouble)(dblAdjustedHealingValue - adjustedHealingValue);
        }

        return adjustedDamageValue;
    }
}
