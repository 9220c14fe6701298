/*
 * Part of the WPGame singleton. It holds the nested team, consumable and tag data types, and
 * collects per-wrestler statistics for AI-vs-AI matches, turning them into CSV text. It also
 * tracks extra turns, decides when human input is accepted, and runs the resurrect or defeat flow
 * after a loss. It keeps the per-player switch counters and, on low-end Android devices, swaps the
 * live 3D fight scene for a frozen render texture. InitAIvsAILogging must run first, because the
 * stats lookups and CSV writers find a player's stats by that player's position in AllPlayers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using CodeStage.AntiCheat.ObscuredTypes;
using JsonFx.Json;
using UnityEngine;
using UnityEngine.UI;

#region Enums & Structs
public partial class WPGame : Singleton<WPGame>
{
    public static int Feature_RockPaperScissors_Version = 1;
    public static int Feature_AutoAbilityChargeUp_Version = 1;
    public static int Feature_HealthCountdown_Version = 1;

    public enum PlayerControlType
    {
        Human,
        CPU
    }

    /// <summary>
    /// Per-team tallies for one match. The counters are ObscuredInt from the anti-cheat library, so
    /// their values are kept encoded in memory rather than as plain ints.
    /// </summary>
    public class TeamInfo
    {
        public PlayerState[] players;
        public ObscuredInt gemCount;
        public ObscuredInt lootGemCount;
        public ObscuredInt resurrectCount;
        public ObscuredInt pinnedKickoutCount;
        public ObscuredInt fourMatchCount;
        public ObscuredInt fiveMatchCount;
        public ObscuredInt destroyedLootGemCount;

        public ObscuredInt displayedLootGemCount;

        /// <summary>
        /// Returns false and changes nothing when the list is null, the index is past the end, or
        /// the slot holds fewer than amount. For example, a count of 1 with amount 2 gives false
        /// and the count stays 1.
        /// </summary>
        public bool ReduceConsumableCount(int index, int amount = 1)
        {
            if (Consumables != null && index < Consumables.Count && Consumables[index].count >= amount)
            {
                // ConsumableInfo is a class, so info refers to the stored entry and the decrement
                // below changes the list item itself.
                ConsumableInfo info = Consumables[index];
                info.count -= amount;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike ReduceConsumableCount, this does no null or range check, so an out-of-range slot
        /// throws from the List indexer.
        /// </summary>
        public ConsumableInfo GetConsumableInfo(int slot)
        {
            return Consumables[slot];
        }

        /// <summary>
        /// Links a consumable id and its remaining count to the AbilityState it triggers.
        /// </summary>
        public class ConsumableInfo
        {
            public ObscuredString consumableId;
            public ObscuredInt count;
            public AbilityState abilityState;

            public ConsumableInfo(string consumableId, int count, AbilityState abilityState)
            {
                // The plain string and int arguments convert implicitly into the obscured field
                // types.
                this.consumableId = consumableId;
                this.count = count;
                this.abilityState = abilityState;
            }
        }

        /// <summary>
        /// Starts as an empty list, so the null check in ReduceConsumableCount matters only if this
        /// field is reassigned.
        /// </summary>
        public List<ConsumableInfo> Consumables = new List<ConsumableInfo>();
    }

    #endregion

    #region Properties
    /// <summary>
    /// Static, so it is shared by every WPGame. While it is true, CanAcceptUserInput rejects all
    /// input whatever the turn state.
    /// </summary>
    public static bool tutorialPause = false;
    #endregion

    #region Match
    /// <summary>
    /// Builds a fresh log record. wrestlerStats gets exactly one entry per AllPlayers slot, and
    /// each abilityStats list gets one entry per AbilitySet slot, so position i in a stats list
    /// always matches position i in the player arrays. Both lookup methods and the CSV writers
    /// depend on this alignment.
    /// </summary>
    private void InitAIvsAILogging()
    {
        aivsaiLogInfo = new AIvsAILogInfo();
        for (int i = 0; i < AllPlayers.Length; ++i)
        {
            if (AllPlayers[i] == null || AllPlayers[i].Wrestler == null)
            {
                // The null placeholder keeps later wrestlers at the same index as their AllPlayers
                // slot.
                aivsaiLogInfo.wrestlerStats.Add(null);
                continue;
            }

            AIvsAIWrestlerStats currentStats = new AIvsAIWrestlerStats();
            currentStats.ID = AllPlayers[i].Wrestler.Form.ID;
            currentStats.level = AllPlayers[i].Wrestler.Level;
            foreach (BadgeItem badge in AllPlayers[i].BadgeSet)
            {
                if (badge != null && badge.Form != null)
                {
                    currentStats.badgeIDs.Add(badge.Form.ID);
                }
            }
            foreach (AbilityState a in AllPlayers[i].AbilitySet)
            {
                if (a != null && a.Item != null && a.Item.Form != null)
                {
                    AIvsAIAbilityStats aivsaiAbilityStats = new AIvsAIAbilityStats();
                    aivsaiAbilityStats.ID = a.Item.Form.ID;
                    aivsaiAbilityStats.useCount = 0;
                    aivsaiAbilityStats.fullChargeTurnCount = 0;
                    aivsaiAbilityStats.gemMatchCount = 0;

                    currentStats.abilityStats.Add(aivsaiAbilityStats);
                }
                else
                {
                    // A null placeholder for an empty or incomplete ability keeps later abilities
                    // aligned with their AbilitySet index. The CSV writer prints such a slot as
                    // four empty cells.
                    currentStats.abilityStats.Add(null);
                }
            }
            currentStats.turnCount = 0;
            currentStats.win = false;
            currentStats.pinnedCount = 0;
            currentStats.pinnedKickoutCount = 0;
            currentStats.submissionCount = 0;
            currentStats.submissionBreakCount = 0;
            currentStats.cascadeCount = 0;
            currentStats.extraTurnsAwarded = 0;
            currentStats.extraTurnsTaken = 0;
            currentStats.fourMatchCount = 0;
            currentStats.totalDamageDealt = 0;
            currentStats.destroyedGemCount = 0;
            currentStats.destroyedGemCountPerGemType.Clear();
            currentStats.maxHP = (int)AllPlayers[i].MaxHP;
            currentStats.startingHP = (int)AllPlayers[i].HP;
            // Every one of the five pin slots starts at -1. Slots still at -1 are written to the
            // CSV as -1.
            for (int j = 0; j < currentStats.pinHP.Length; ++j)
            {
                currentStats.pinHP[j] = -1;
            }
            aivsaiLogInfo.wrestlerStats.Add(currentStats);
        }
        aivsaiLogInfo.matchId = matchIdForAIvsAI;
        aivsaiLogInfo.matchType = PlayerInfoScript.Instance.StateData.CurrentActiveQuest.GetXvYMatchType(false);
        // Both clocks are recorded: Time.time follows Unity's time scale, while
        // realtimeSinceStartup does not. The end times start at 0.
        aivsaiLogInfo.gameStartTime_gametime = Time.time;
        aivsaiLogInfo.gameStartTime_realtime = Time.realtimeSinceStartup;
        aivsaiLogInfo.gameEndTime_gametime = 0f;
        aivsaiLogInfo.gameEndTime_realtime = 0f;
        aivsaiLogInfo.currentMatchIndex = WPGame.currentAIvsAIMatchIndex;
        aivsaiLogInfo.currentMatchCount = WPGame.currentAIvsAIMatchRunCount;
    }
    /// <summary>
    /// Counters for one wrestler in one AI match. pinHP has five slots, matching the Pin1HP to
    /// Pin5HP columns.
    /// </summary>
    public class AIvsAIWrestlerStats
    {
        public string ID;
        public int level;
        public List<string> badgeIDs = new List<string>();
        public List<AIvsAIAbilityStats> abilityStats = new List<AIvsAIAbilityStats>();

        public int turnCount;
        public bool win;
        public int pinnedCount;
        public int pinnedKickoutCount;
        public int submissionCount;
        public int submissionBreakCount;
        public int cascadeCount;
        public int extraTurnsAwarded;
        public int extraTurnsTaken;
        public int fourMatchCount;
        public int totalDamageDealt;
        public int destroyedGemCount;
        public Dictionary<GemType, int> destroyedGemCountPerGemType = new Dictionary<GemType, int>();

        public int maxHP;
        public int startingHP;
        public int[] pinHP = new int[5];
    }

    /// <summary>
    /// Finds the player by reference in AllPlayers and returns the stats entry at the same index.
    /// It returns null when the player isn't in AllPlayers or when that slot got a null
    /// placeholder. It reads aivsaiLogInfo, so InitAIvsAILogging must have run for the current
    /// AllPlayers.
    /// </summary>
    public AIvsAIWrestlerStats GetAIvsAIWrestlerStats(PlayerState player)
    {
        for (int i = 0; i < AllPlayers.Length; ++i)
        {
            if (AllPlayers[i] == player)
            {
                return aivsaiLogInfo.wrestlerStats[i];
            }
        }
        return null;
    }
    public class AIvsAIAbilityStats
    {
        public string ID;
        public int useCount;
        public int fullChargeTurnCount;
        public int gemMatchCount;
    }

    /// <summary>
    /// Scans every player's AbilitySet for this exact ability object and returns the stats at the
    /// matching player and ability index. It returns null when nothing matches, or when the match
    /// is a slot that InitAIvsAILogging filled with null.
    /// </summary>
    public AIvsAIAbilityStats GetAIvsAIAbilityStats(AbilityState a)
    {
        for (int i = 0; i < AllPlayers.Length; ++i)
        {
            for (int j = 0; j < AllPlayers[i].AbilitySet.Count; ++j)
            {
                if (AllPlayers[i].AbilitySet[j] == a)
                {
                    return aivsaiLogInfo.wrestlerStats[i].abilityStats[j]; ;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Root record for one logged AI match: one stats entry per AllPlayers slot, plus the match id,
    /// match type, start and end times, and the run index and count.
    /// </summary>
    public class AIvsAILogInfo
    {
        public List<AIvsAIWrestlerStats> wrestlerStats;
        public string matchId;
        public XvYMatchType matchType;
        public float gameStartTime_gametime;
        public float gameStartTime_realtime;
        public float gameEndTime_gametime;
        public float gameEndTime_realtime;
        public int currentMatchIndex;
        public int currentMatchCount;

        public AIvsAILogInfo()
        {
            wrestlerStats = new List<AIvsAIWrestlerStats>();
        }
    }

    /// <summary>
    /// Builds the four heading cells for one ability slot, numbered from 1. For example, (0, 2)
    /// gives
    /// "Wrestler1_Ability3ID,Wrestler1_Ability3UseCount,Wrestler1_Ability3FullChargeTurnCount,Wrestler1_Ability3GemMatchCount".
    /// </summary>
    private string GetAbilityColumnHeadings(int allPlayerIndex, int abilityIndex)
    {
        int playerNumber = allPlayerIndex + 1;
        int abilityNumber = abilityIndex + 1;

        PlayerState player = allPlayerIndex >= 0 && allPlayerIndex < AllPlayers.Length ? AllPlayers[allPlayerIndex] : null;
        AbilityState ability = player == null ? null : (0 <= abilityIndex && abilityIndex < player.AbilitySet.Count ? player.AbilitySet[abilityIndex] : null);

        string ret = "Wrestler" + playerNumber + "_Ability" + abilityNumber + "ID"
                            + ",Wrestler" + playerNumber + "_Ability" + abilityNumber + "UseCount"
                            + ",Wrestler" + playerNumber + "_Ability" + abilityNumber + "FullChargeTurnCount"
                            + ",Wrestler" + playerNumber + "_Ability" + abilityNumber + "GemMatchCount";

        return ret;
    }

    /// <summary>
    /// Builds the four value cells that line up under GetAbilityColumnHeadings. An out-of-range
    /// index or an ability without stats gives ",,,", which is four empty cells, so the columns
    /// stay aligned.
    /// </summary>
    private string GetAbilityColumnValues(int allPlayerIndex, int abilityIndex)
    {
        int playerNumber = allPlayerIndex + 1;
        int abilityNumber = abilityIndex + 1;

        PlayerState player = allPlayerIndex >= 0 && allPlayerIndex < AllPlayers.Length ? AllPlayers[allPlayerIndex] : null;
        AbilityState ability = player == null ? null : (0 <= abilityIndex && abilityIndex < player.AbilitySet.Count ? player.AbilitySet[abilityIndex] : null);
        AIvsAIAbilityStats stats = GetAIvsAIAbilityStats(ability);
        string ret = stats == null ? ",,,"
                            : stats.ID + "," + stats.useCount + "," + stats.fullChargeTurnCount + "," + stats.gemMatchCount;

        return ret;
    }

    /// <summary>
    /// Builds one wrestler's heading block: 3 identity columns, 4 for each of 5 ability slots, 13
    /// match counters, one per GemType value, then 7 HP columns. That is 43 columns plus the number
    /// of GemType values. GetWrestlerColumnValues must produce cells in exactly this order and
    /// count.
    /// </summary>
    private string GetWrestlerColumnHeadings(int allPlayerIndex)
    {
        int playerNumber = allPlayerIndex + 1;

        // The trailing comma on Badges lets the ability headings follow straight on, each appended
        // with its own comma.
        string csv = "Wrestler" + playerNumber + "ID"
                            + ",Wrestler" + playerNumber + "Level"
                            + ",Wrestler" + playerNumber + "Badges" + ",";
        for (int i = 0; i < 5; ++i)
        {
            csv += GetAbilityColumnHeadings(allPlayerIndex, i) + ",";
        }
        csv += "Wrestler" + playerNumber + "TurnCount"
            + ",Wrestler" + playerNumber + "Win"
            + ",Wrestler" + playerNumber + "PinnedCount"
            + ",Wrestler" + playerNumber + "PinnedKickoutCount"
            + ",Wrestler" + playerNumber + "SubmissionCount"
            + ",Wrestler" + playerNumber + "SubmissionBreakCount"
            + ",Wrestler" + playerNumber + "CascadeCount"
            + ",Wrestler" + playerNumber + "ExtraTurnsAwarded"
            + ",Wrestler" + playerNumber + "ExtraTurnsTaken"
            + ",Wrestler" + playerNumber + "FourMatchCount"
            + ",Wrestler" + playerNumber + "TotalDamageDealt"
            + ",Wrestler" + playerNumber + "DamagePerTurn"
            + ",Wrestler" + playerNumber + "DestroyedGemCount"
            ;
        // Enum.GetValues produces one column per GemType value, in the same order the value writer
        // iterates, so each count lands under its own heading.
        foreach (GemType gemType in System.Enum.GetValues(typeof(GemType)))
        {
            csv += ",Wrestler" + playerNumber + "DestroyedGemCount_" + gemType;
        }
        csv += ",Wrestler" + playerNumber + "MaxHP"
            + ",Wrestler" + playerNumber + "StartingHP"
            + ",Wrestler" + playerNumber + "Pin1HP"
            + ",Wrestler" + playerNumber + "Pin2HP"
            + ",Wrestler" + playerNumber + "Pin3HP"
            + ",Wrestler" + playerNumber + "Pin4HP"
            + ",Wrestler" + playerNumber + "Pin5HP"
            ;

        return csv;
    }
    /// <summary>
    /// Emits one wrestler's value cells in the same order and count as GetWrestlerColumnHeadings.
    /// Both branches give 43 cells plus one per GemType, so a row stays aligned even when the
    /// player or its stats are missing.
    /// </summary>
    private string GetWrestlerColumnValues(int allPlayerIndex)
    {
        PlayerState player = allPlayerIndex >= 0 && allPlayerIndex < AllPlayers.Length ? AllPlayers[allPlayerIndex] : null;
        AIvsAIWrestlerStats stats = GetAIvsAIWrestlerStats(player);
        string csv;
        if (stats != null)
        {
            csv = stats.ID + "," + stats.level + ",";
            // The badge ids are wrapped in double quotes so the commas between them stay inside
            // one CSV cell. Badges A and B come out as "A,B," with a comma left before the closing
            // quote.
            csv += "\"";
            foreach (string badgeId in stats.badgeIDs)
            {
                csv += badgeId + ",";
            }
            csv += "\",";
            for (int j = 0; j < 5; ++j)
            {
                csv += GetAbilityColumnValues(allPlayerIndex, j) + ","; ;
            }
            // win prints as True or False. DamagePerTurn is total damage over turns to two
            // decimals: 300 damage over 8 turns gives 37.50, and 0 turns gives 0.00 instead of
            // dividing by zero.
            csv += stats.turnCount
                + "," + stats.win
                + "," + stats.pinnedCount
                + "," + stats.pinnedKickoutCount
                + "," + stats.submissionCount
                + "," + stats.submissionBreakCount
                + "," + stats.cascadeCount
                + "," + stats.extraTurnsAwarded
                + "," + stats.extraTurnsTaken
                + "," + stats.fourMatchCount
                + "," + stats.totalDamageDealt
                + "," + ((stats.turnCount > 0) ? (stats.totalDamageDealt / (float)stats.turnCount) : 0f).ToString("F2")
                + "," + stats.destroyedGemCount + ","
                ;
            // Every GemType gets a cell, with 0 for gem types never counted, so the per-gem
            // columns never shift.
            foreach (GemType gemType in System.Enum.GetValues(typeof(GemType)))
            {
                if (stats.destroyedGemCountPerGemType.ContainsKey(gemType))
                {
                    csv += stats.destroyedGemCountPerGemType[gemType];
                }
                else
                {
                    csv += 0;
                }

                csv += ",";
            }

            csv += stats.maxHP + "," + stats.startingHP + ",";
            // The pin values are joined with no trailing comma, so this block ends the wrestler's
            // cells.
            for (int j = 0; j < stats.pinHP.Length; ++j)
            {
                csv += stats.pinHP[j];
                if (j < stats.pinHP.Length - 1)
                {
                    csv += ",";
                }
            }
        }
        else
        {
            // Missing stats: the commas here add up to the same column count as the filled branch,
            // with every cell empty.
            csv = ",,,";
            for (int j = 0; j < 5; ++j)
            {
                // Index -1 selects no player, so the ability is null and each slot comes out as
                // the four empty ability cells.
                csv += GetAbilityColumnValues(-1, -1) + ","; ;
            }
            csv += ",,,,,,,,,,,,,";
            foreach (GemType gemType in System.Enum.GetValues(typeof(GemType)))
            {
                csv += ",";
            }
            csv += ",,,,,,";
        }
        return csv;
    }

    /// <summary>
    /// Splits seconds into h:mm:ss and drops the hours part when it is zero. For example, 3725.4
    /// gives 1 hour, then 125.4 left gives 2 minutes, then 5.4, producing "1:02:05". 125 gives
    /// "02:05". Hours are not zero-padded and the seconds are truncated.
    /// </summary>
    private string FormatTime(float seconds)
    {
        int hours = (int)(seconds / (60 * 60));
        seconds -= hours * (60 * 60);
        int minutes = (int)(seconds / 60);
        seconds -= minutes * 60;

        string str = String.Empty;
        if (hours > 0)
        {
            str += hours.ToString() + ":";
        }
        str += minutes.ToString("D2") + ":" + ((int)seconds).ToString("D2");
        return str;
    }

    /// <summary>
    /// Builds "prefix-matchType-id1-id2-...-matchId.csv". A prefix is cut at its last ".csv", and
    /// anything after it is dropped too. Only the first playerTeamSize ids are used, capped by the
    /// array length. For example, prefix "run.csv", team size 2 and ids [a,b,c] give "run-" +
    /// matchType + "-a-b" + "-" + matchId + ".csv". An empty prefix or match id leaves out that
    /// part and its dash.
    /// </summary>
    public static string GetAIvsAIFileName(string filePrefix, XvYMatchType matchType, string[] wrestlerIds, string matchId)
    {
        String fileName = String.Empty;
        if (!String.IsNullOrEmpty(filePrefix))
        {
            int csvIndex = filePrefix.LastIndexOf(".csv");
            if (csvIndex >= 0)
            {
                filePrefix = filePrefix.Remove(csvIndex);
            }
            fileName = filePrefix + "-";
        }

        fileName += matchType.ToString();
        // list the player team's wrestlers
        int mt = matchType.playerTeamSize;
        for (int i = 0; i < mt && i < wrestlerIds.Length; ++i)
        {
            fileName += "-" + wrestlerIds[i];
        }
        if (!String.IsNullOrEmpty(matchId))
        {
            fileName += "-" + matchId;
        }

        fileName += ".csv";

        return fileName;
    }

    private void SaveAIvsAILogFile()
    {
    }
    #endregion

    /// <summary>
    /// Banks extra turns only when the passive phase is Invalid or TurnStart; in any other phase
    /// the call does nothing. It also sets the extra-turn broadcast and, while AI logging is on,
    /// credits the current player's extraTurnsAwarded.
    /// </summary>
    public void IncrementExtraTurnCount(int count=1)
    {
        if (passiveBattlePhase != AbilityBattlePhase.Invalid && passiveBattlePhase != AbilityBattlePhase.TurnStart)
        {
            return;
        }

        extraTurnCount += count;

        SetBroadcastExtraTurn(true);
        if (enableAIvsAILogging)
        {
            var upWrestler = GetAIvsAIWrestlerStats(currentPlayer);
            if (upWrestler != null)
            {
                upWrestler.extraTurnsAwarded += count;
            }
        }
    }

    /// <summary>
    /// Uses one banked extra turn and marks the coming turn as an extra one, logging it as taken
    /// for the current player.
    /// </summary>
    private void DecrementExtraTurnCount()
    {
        --extraTurnCount;
        takingExtraTurn = true;
        if (enableAIvsAILogging)
        {
            var upWrestler = GetAIvsAIWrestlerStats(currentPlayer);
            if (upWrestler != null)
            {
                ++upWrestler.extraTurnsTaken;
            }
        }
    }

    /// <summary>
    /// Checks run in order: the disable flag (unless ignored), then the tutorial pause, then a
    /// missing board, which allows input outright. Next, gems that are still flipping block input
    /// when checkGems is set. Finally input is allowed only if a human side is in its turn state,
    /// or in its ability-input state when ignoreAbility is false. For example, a human Player2 in
    /// P2AbilityUserInput gets false when ignoreAbility is true.
    /// </summary>
    public bool CanAcceptUserInput(bool ignoreAbility = false, bool checkGems = true, bool ignoreDisableUserInput = false)
    {
        if (!ignoreDisableUserInput && disableUserInput)
        {
            return false;
        }

        if (WPGame.tutorialPause)
        {
            return false;
        }

        if (PZGameBoard.Instance == null)
            return true;

        if (checkGems && PZGameBoard.Instance.IsFlippingGems())
            return false;

        return (IsHuman((int)PlayerIndex.Player1) &&
                (GetCurrentGameState() == GameState.P1Turn ||
                (!ignoreAbility &&
                GetCurrentGameState() == GameState.P1AbilityUserInput))) ||
               (IsHuman((int)PlayerIndex.Player2) &&
                (GetCurrentGameState() == GameState.P2Turn ||
                (!ignoreAbility &&
                GetCurrentGameState() == GameState.P2AbilityUserInput)));
    }

    /// <summary>
    /// Chooses the v2 or the original tutorial set. Fight 1 starts directly; fights 2 to 4 go
    /// through StartTutorialIfPrevStateComplete.
    /// </summary>
    public void OnSetupBoard()
    {
        if (UIManager.Instance.FTUE_V2 == true)
        {
            TutorialController.Instance.StartTutorial("Fight1_v2_SetupBoard");
            TutorialController.Instance.StartTutorialIfPrevStateComplete("Fight2_v2_SetupBoard");
            TutorialController.Instance.StartTutorialIfPrevStateComplete("Fight3_v2_SetupBoard");
            TutorialController.Instance.StartTutorialIfPrevStateComplete("Fight4_v2_SetupBoard");
        }
        else
        {
            TutorialController.Instance.StartTutorial("Fight1_SetupBoard");
            TutorialController.Instance.StartTutorialIfPrevStateComplete("Fight2_SetupBoard");
            TutorialController.Instance.StartTutorialIfPrevStateComplete("Fight3_SetupBoard");
            TutorialController.Instance.StartTutorialIfPrevStateComplete("Fight4_SetupBoard");
        }
    }

    /// <summary>
    /// Moves are stored flat, four ints each in the order col1, row1, col2, row2, so whatever reads
    /// forcedAIMoves must consume them in groups of four and in this order.
    /// </summary>
    public void QueueForcedAIMove(int col1, int row1, int col2, int row2)
    {
        this.forcedAIMoves.Add(col1);
        this.forcedAIMoves.Add(row1);
        this.forcedAIMoves.Add(col2);
        this.forcedAIMoves.Add(row2);
    }

    /// <summary>
    /// Uses the first player in submission. The opponent-specific escape text shows only when that
    /// player is the Opponent type; any other case, including nobody in submission, gets the
    /// general text.
    /// </summary>
    public void UpdateSubmissionMessage()
    {
        if (BattleHudController.Instance.SubmissionMessageText == null)
            return;

        PlayerState submittedPlayer = Array.Find<PlayerState>(Players, p => (p != null) && ((bool)p.inSubmission));

        if (submittedPlayer != null && submittedPlayer.Type == PlayerType.Opponent)
            BattleHudController.Instance.SubmissionMessageText.text = LORNETIALocalization.Get("!!BATTLE_BREAK_GEMS_ESCAPE_OPP");
        else
            BattleHudController.Instance.SubmissionMessageText.text = LORNETIALocalization.Get("!!BATTLE_BREAK_GEMS_ESCAPE");
    }

    /// <summary>
    /// The base tagCooldown minus the reduction that BoostController gives for this player and
    /// cooldown.
    /// </summary>
    public int GetTagCooldown(PlayerState player)
    {
        return tagCooldown - BoostController.Instance.GetTagCounterReduce(tagCooldown, player);
    }

    /// <summary>
    /// Refreshes the ability's cached AI priority before reading it, so the value is current. A
    /// null ability gives 0.
    /// </summary>
    public int CalcAIAbilityPriority(PlayerState player, AbilityState a)
    {
        int priority = 0;
        if (a != null)
		{
            a.CacheAIAbilityPriority();
            priority = a.Priority;
        }
        return priority;
    }

    /// <summary>
    /// Clears the match-over pause lock, then releases Player1 from submission first or else from a
    /// pin. If neither applies, it returns the puzzle to Ready, and each branch ends by showing
    /// Player1's turn banner. After that it recenters the pin meter, restores the player, forces a
    /// health bar refresh, and counts the resurrect on Player1's team.
    /// </summary>
    public void Resurrect()
    {
        matchOverPauseLock = false;

        if ((bool)Players[(int)PlayerIndex.Player1].inSubmission)
        {
            Players[(int)PlayerIndex.Player1].inSubmission = false;
            BattleHudController.Instance.pinMeter.SetWarningLight(Players[(int)PlayerIndex.Player1].Type == PlayerType.User, false);
            BattleHudController.Instance.BreakSubmission(Players[(int)PlayerIndex.Player1].Type, SetP1TurnBanner, true);
        }
        else if ((bool)Players[(int)PlayerIndex.Player1].pinned)
        {
            BreakPin(Players[(int)PlayerIndex.Player1]);
            BattleHudController.Instance.pinMeter.SetPinnedFX(Players[(int)PlayerIndex.Player1].Type == PlayerType.User, false);
            BattleHudController.Instance.BreakPinned(Players[(int)PlayerIndex.Player1].Type, SetP1TurnBanner);
        }
        else
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Ready, true);
            SetP1TurnBanner();
        }

        PinMeter.Instance.Center(true);

        Players[(int)PlayerIndex.Player1].Resurrect();
        BattleHudController.Instance.UpdateHealthBar(0, -1, -1, true, true);

        Teams[(int)PlayerIndex.Player1].resurrectCount++;

		BattleHudController.Instance.DisableSSInfoPopups(false);
    }

    /// <summary>
    /// OutcomeTrigger.none keeps whatever outcomeTrigger is already set. The match is marked over,
    /// the puzzle stopped and the state set to Idle before the defeat plays. When Player1 is in
    /// submission, SetP1Defeated runs only as the callback after the tap-out animation.
    /// </summary>
    public void DontResurrect(OutcomeTrigger outcometrigger = OutcomeTrigger.none)
    {
        if (outcometrigger != OutcomeTrigger.none)
        {
            outcomeTrigger = outcometrigger;
        }
        isMatchOver = true;

        PZGame.Instance.StopGame();
        MisaFen.Singleton<WPGame>.Instance.SetGameState(GameState.Idle);

        if ((bool)Players[(int)PlayerIndex.Player1].inSubmission)
        {
            BattleHudController.Instance.TapSubmission(Players[(int)PlayerIndex.Player1], SetP1Defeated);
        }
        else
        {
            SetP1Defeated();
        }
    }

    /// <summary>
    /// Sets the saved HP of each user wrestler found in the save data to 0, then saves once after
    /// the loop.
    /// </summary>
    public void ProcessLossByGiveup()
    {
        foreach (PlayerState p in UserPlayers)
        {
            WrestlerItem wrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestler(p.Wrestler.Form.ID);
            if (wrestler != null)
            {
                wrestler.SetCurrentHP(0);
            }
        }
        PlayerInfoScript.Instance.SaveWP(null);
    }

    private static int[] pinMeterNotchCountArray = new int[] { 9, 11, 21, 23, 25, 27, 29, 31, 41, 51 };


    /// <summary>
    /// True for any active quest whose ID starts with "Q_FTUE_". Returns false when no quest is
    /// active.
    /// </summary>
    public static bool IsInTutorialQuest()
    {
        QuestData data = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;
        return ((data != null) && data.ID.StartsWith("Q_FTUE_"));
    }

    /// <summary>
    /// Fight numbers start at 1 and map to zero-based quest IDs: fightNumber 1 matches "Q_FTUE_000"
    /// and fightNumber 3 matches "Q_FTUE_002".
    /// </summary>
    public static bool IsInTutorialQuest(int fightNumber)
    {
        QuestData data = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;
        return (data != null) && (data.ID == "Q_FTUE_00" + (fightNumber - 1));
    }

    /// <summary>
    /// Only runs on devices that are both low-end and Android. It creates the battle texture object
    /// once under the HUD and caches the arena root found by its scene path.
    /// </summary>
    public void SetupBattleTexture()
    {
        if (!KFFLODManager.IsLowEndDevice() || !KFFLODManager.IsAndroidDevice())
            return;

        if (BattleTextureObject == null)
        {
            GameObject prefab = LORNETIAResourceManager.Instance.LoadResource("UI/All/RT_BattleTexture") as GameObject;

            if (prefab == null)
            {
            }
            else
            {
                BattleTextureObject = BattleHudController.Instance.gameObject.InstantiateAsChild(prefab);
            }

            if (BattleTextureObject != null)
            {
                // Becoming the first sibling makes Unity UI draw it behind the HUD's other
                // children. It starts inactive until Show3DScene(false) shows it.
                BattleTextureObject.transform.SetAsFirstSibling();
                BattleTextureObject.SetActive(false);
            }
        }

        if (ArenaObject == null)
        {
            GameObject arena = GameObject.Find("/Battle_WrestlerFight/BackgroundSpawnPoint");

            if( arena != null)
            {
                ArenaObject = arena;
            }
        }
    }

    /// <summary>
    /// Acts only on low-end Android devices with a battle texture. Disabling renders one
    /// fight-camera frame into the RawImage's RenderTexture and shows that still image. It then
    /// hides both wrestlers, stops the camera-align animation and hides the arena. Enabling
    /// reverses each of these, and pause_check follows the disabled state.
    /// </summary>
    public void Show3DScene(bool enable)
    {
        if( MisaFen.KFFLODManager.IsAndroidDevice() && MisaFen.KFFLODManager.IsLowEndDevice() && BattleTextureObject != null )
        {
            pause_check = !enable;
            BattleTextureObject.SetActive(!enable);

            if (!enable)
            {
                Singleton<WrestlerFightCamera>.Instance.FightCam.targetTexture = BattleTextureObject.GetComponent<RawImage>().texture as RenderTexture;
                Singleton<WrestlerFightCamera>.Instance.FightCam.Render();
                // Clearing targetTexture after the single Render sends the camera back to the
                // screen, so only that one frame goes into the texture.
                Singleton<WrestlerFightCamera>.Instance.FightCam.targetTexture = null;
            }

            for ( int i =0; i < 2; i++ )
            {
                EnableWrestlerRenderers(Singleton<WrestlerFightController>.Instance.Wrestlers[i], enable);
            }

            Singleton<WrestlerFightCamera>.Instance.StyleCam.CamAlignNodeAnim.enabled = enable;

            if (ArenaObject != null)
            {
                ArenaObject.SetActive(enable);
            }
        }
    }

    public static int GetHealthCountdownMaxLootGemCount()
    {
        return MiscParams.HealthCountdownMaxLootGems;
    }

    /// <summary>
    /// Notches per bar is 1 divided by the countdown percentage as a fraction, rounded down. For
    /// example, 30 percent gives 3.33, which becomes 3.
    /// </summary>
    public static int GetHealthCountdownNotchesPerHealthBar()
    {
        return Mathf.FloorToInt(1f / (MiscParams.HealthCountdownPercentage * 0.01f));
    }

    /// <summary>
    /// This and the next three methods forward to the PlayerState at Players[playerIndex]. The
    /// index must be a valid Players slot.
    /// </summary>
    public void IncreaseAbilityLevel(int playerIndex, GemType color, int amount)
    {
        PlayerState player = Players[playerIndex];
        player.IncreaseAbilityLevel(color, amount);
    }

    public void IncreaseAbilityLevel(int playerIndex, int abilityIndex, int amount)
    {
        PlayerState player = Players[playerIndex];
        player.IncreaseAbilityLevel(abilityIndex, amount);
    }

    public void ClearIncreasedAbilityLevel(int playerIndex, GemType color)
    {
        PlayerState player = Players[playerIndex];
        player.ClearIncreasedAbilityLevel(color);
    }

    public void IncreaseDamageWhilePinned(int playerIndex, int percent)
    {
        PlayerState player = Players[playerIndex];
        player.IncreaseDamageWhilePinned(percent);
    }

    /// <summary>
    /// Any index other than Player1 or Player2 gives 0.
    /// </summary>
    public int GetSwitchCounter(int playerIndex)
    {
        switch ((PlayerIndex)playerIndex)
        {
            case PlayerIndex.Player1:
                return playerSwitchCounter;

            case PlayerIndex.Player2:
                return opponentSwitchCounter;

            default:
                return 0;
        }
    }

    /// <summary>
    /// Applies amount to that side's counter, floors it at 0, refreshes that side's HUD, and
    /// returns the change actually applied. For example, a counter of 2 with amount -5 ends at 0
    /// and returns -2. An unknown index changes nothing and returns 0.
    /// </summary>
    public int AddSwitchCounter(int playerIndex, int amount)
    {
        if (playerIndex == (int)PlayerIndex.Player1)
        {
            int current = playerSwitchCounter;
            playerSwitchCounter += amount;
            if (playerSwitchCounter < 0)
            {
                playerSwitchCounter = 0;
            }
            BattleHudController.Instance.UpdatePlayerSwitchCounter();

            return playerSwitchCounter - current;
        }
        else if (playerIndex == (int)PlayerIndex.Player2)
        {
            int current = opponentSwitchCounter;
            opponentSwitchCounter += amount;
            if (opponentSwitchCounter < 0)
            {
                opponentSwitchCounter = 0;
            }
            BattleHudController.Instance.UpdateOpponentSwitchCounter();

            return opponentSwitchCounter - current;
        }

        return 0;
    }

    /// <summary>
    /// Any index other than Player1 is treated as Player2. The turn is skipped only when this
    /// player is neither pinned nor in submission and the opponent carries the recurring skip-turns
    /// effect.
    /// </summary>
    public bool ShouldSkipTurn(int playerIndex)
    {
        var playerState = Players[playerIndex == (int)PlayerIndex.Player1 ? (int)PlayerIndex.Player1 : (int)PlayerIndex.Player2];
        var opponentState = Players[playerIndex == (int)PlayerIndex.Player1 ? (int)PlayerIndex.Player2 : (int)PlayerIndex.Player1];

        return !playerState.pinned && !playerState.inSubmission && opponentState.ContainsRecurringEffect(AbilityTriggerScript.SkipNumberOfTurnsCallback);
    }

    public void OnApplicationQuit()
    {
    }

    public void OnApplicationPause()
    {
    }

    /// <summary>
    /// updatingStatusDisplay stays true from the start of the status stack until the nested
    /// coroutine finishes.
    /// </summary>
    private IEnumerator UpdateStatusDisplayCoroutine()
    {
        updatingStatusDisplay = true;
        yield return StartCoroutine(StatusDisplayController.Instance.ShowStatusStack());
        updatingStatusDisplay = false;
    }

    public struct TagData
    {
        public PlayerType playerType;
        public int newCharacterIndex;
        public bool isForced;
        public bool isFromElimination;

        public TagData(PlayerType playerType, int newCharacterIndex, bool isForced = false, bool isFromElimination = false)
        {
            this.playerType = playerType;
            this.newCharacterIndex = newCharacterIndex;
            this.isForced = isForced;
            this.isFromElimination = isFromElimination;
        }
    }

    private class LoadWrestlerResult
    {
        public WrestlerModel wrestler;
    }

    private class SortItem
    {
        public float priority;
        public object param;
    }

    private class LoadResourceCallbackParam
    {
        public object loadedResource;
    }

    /// <summary>
    /// none is the value DontResurrect treats as keep the current outcomeTrigger.
    /// </summary>
    public enum OutcomeTrigger
    {
        none,
        finisher,
        ability,
        match,      //  end of match
        quit,       // user quits
        debug_menu
    }
}
