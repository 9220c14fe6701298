/*
 * Keeps the client's view of the current and previous faction feud in a Unity singleton, and turns
 * server dictionaries into the matchups, rosters and leaderboards that screens read. Each outgoing
 * request builds a TFServerOp, registers it with ICMultiplayer.BlockTillMessage under a message
 * type, then executes it. Results therefore come back later through public handlers such as
 * ParseUnifiedUpdate or HandleTeamData, not as return values. Update recomputes curState every
 * frame from server time and from which matchups exist. UnifiedUpdate queues a routing flag before
 * asking for feud state, and UnifiedUpdateCallback later drains that queue to redraw or open
 * screens.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using System;
using MisaFen;


// The Faction Feud global manager class
// Stores the info for current FF, and all state changes and data requests
public class FactionFeudManager : Singleton<FactionFeudManager>
{
    // Constants
    public const string playerPrefsWrestlerKey = "ff_wrestler";
    /// <summary>
    /// PlayerPrefs key for the number of slots last saved locally. LoadTeamLocal reads it with a
    /// default of 0, so with nothing saved it yields an empty team array. Slot values go under
    /// playerPrefsWrestlerKey with the slot index appended; for example, slot 2 is stored under
    /// that prefix followed by 2.
    /// </summary>
    public const string playerPrefsWrestlerCountKey = "ff_wrestler_count";

    // Callbacks
    public event System.Action<bool> onFactionFeudLoaded;
    /// <summary>
    /// Events for screens to observe. Every raise in this class checks for null first, so having no
    /// subscribers is harmless. Where a bool is passed, every call in this class passes true, and
    /// the string array arguments carry lastLoadedWrestlers.
    /// </summary>
    public event System.Action<bool> onFactionFeudSearch;
    public event System.Action<bool, string[]> onFactionFeudTeamSaved;
    public event System.Action<bool, string[]> onFactionFeudTeamLoaded;
    public event System.Action<bool> onFactionFeudReadied;
    public event System.Action<bool> onFactionFeudOpponentFound;
    public event System.Action<bool> onFactionFeudPhaseChange;
    public event System.Action onFactionFeudTeamJoin;
    public event System.Action onFactionFeudTeamLeave;
    public event System.Action onFactionFeudTeamUpdate;
    /// <summary>
    /// Raised as the last step of ParseUnifiedUpdate, after every section of the reply and the
    /// wrestler locks have been applied, so listeners see the fully parsed state.
    /// </summary>
    public event System.Action OnFactionFeudUnifiedUpdate;
    
    // Vars
    public bool isLoaded { get; private set; }
    /// <summary>
    /// isLoaded is set by GetActiveFactionFinish and cleared only by a forced GetActiveFactionFeud,
    /// and the display coroutines wait frame by frame on it. isTestLocal switches search and team
    /// save/load to local test data and PlayerPrefs; GetActiveFactionFeud resets it to false
    /// whenever it starts a load.
    /// </summary>
    public bool isTestLocal { get; private set; }
    /// <summary>
    /// Set by Ready; nothing in this class clears it.
    /// </summary>
    public bool isReady { get; private set; }
    /// <summary>
    /// UpdatePreviousFeud and UpdateCurrentFeud replace these with new objects rather than editing
    /// them in place, so a reference held elsewhere keeps showing the older feud. curFactionFeud
    /// may be null, and Update then reports Inactive.
    /// </summary>
    public FactionFeudData prevFactionFeud { get; private set; }
    public FactionFeudData curFactionFeud { get; private set; }
    /// <summary>
    /// The player's faction team and its current opponent. Update uses which of the two exist, plus
    /// the alliance matchup's isActive, to choose between Searching, Brawling and Active. Both are
    /// publicly settable, so outside code can change that result.
    /// </summary>
    public FactionFeudMatchup curAllianceMatchup { get; set; }
    public FactionFeudMatchup curOpponentMatchup { get; set; }
    /// <summary>
    /// Team being assembled before matchmaking, built by PopulatePending from a dictionary keyed by
    /// user ID. If the player is in it, HandlePlayerWrestlerFactionFeudStatus locks the wrestlers
    /// on their roster.
    /// </summary>
    public FactionFeudMatchup curPendingMatchup;
    /// <summary>
    /// The player's own member entry. UpdatePlayerRoster and CreateEmptyRoster create it only when
    /// it is null and otherwise repopulate the same object, so existing references stay valid
    /// across refreshes.
    /// </summary>
    public FactionFeudMember curPlayerRoster;
    /// <summary>
    /// IDs of the last team saved or loaded, in slot order. Empty slots are saved locally by
    /// deleting their key and come back as empty strings. The team saved and loaded events hand
    /// this same array out.
    /// </summary>
    public string[] lastLoadedWrestlers { get; private set; }
    /// <summary>
    /// Seconds since the alliance matchup's searchStartTime, measured against the server's UTC
    /// clock as a Unix timestamp. Example: server time 1,000,060 and start 1,000,000 give 60.
    /// Anything below 1, such as a start later than server time, comes back as 0, and so does
    /// having no alliance matchup.
    /// </summary>
    public uint searchElapsedTime
    {
        get
        {
            if (curAllianceMatchup != null)
            {
                DateTime serverUtcTime = TFUtils.ServerTimeUtc;
                uint unixTime = serverUtcTime.UnixTimestamp();
                int elapsedTime = (int)unixTime - curAllianceMatchup.searchStartTime;
                if (elapsedTime < 1) return 0; // the DateTime class was returning points on a timeline that weren't valid... not sure why, but this is the hack fix
                return (uint)elapsedTime;
            }
            else
                return 0;
        }
    }
    /// <summary>
    /// Elapsed search seconds passed through the shared season-days string builder.
    /// </summary>
    public string searchElapsedTimeString
    {
        get
        {
            return PlayerInfoScript.BuildSeasonDaysString((int)searchElapsedTime);
        }
    }
    /// <summary>
    /// Seconds since the alliance matchup's startTime, by server UTC. With no alliance matchup it
    /// reports the war's full length (warTimer minutes times 60), which makes warTimeLeft read 0;
    /// that branch needs curFactionFeud to be set.
    /// </summary>
    public int warElapsedTime
    {
        get
        {
            if (curAllianceMatchup != null)
            {
                return (int)(TFUtils.ServerTimeUtc - curAllianceMatchup.startTime).TotalSeconds;
            }
            else
            {
                return curFactionFeud.warTimer * 60;
            }
        }
    }
    /// <summary>
    /// Elapsed war seconds formatted with the same season-days builder as the search timer.
    /// </summary>
    public string warElapsedTimeString
    {
        get
        {
            return PlayerInfoScript.BuildSeasonDaysString(warElapsedTime);
        }
    }
    /// <summary>
    /// Remaining war seconds: the war length (warTimer minutes times 60) minus warElapsedTime.
    /// Example: warTimer 30 is 1800 s, and after 600 s elapsed this reads 1200. It goes negative
    /// once the war runs past its length, and it requires curFactionFeud to be set.
    /// </summary>
    public int warTimeLeft
    {
        get
        {
            return (curFactionFeud.warTimer * 60) - warElapsedTime;
        }
    }
    /// <summary>
    /// Remaining war seconds formatted as a countdown by BuildTimerString2.
    /// </summary>
    public string warTimeLeftString
    {
        get
        {
            return PlayerInfoScript.BuildTimerString2(warTimeLeft);
        }
    }
    /// <summary>
    /// Seconds left before either the feud's endTime or the war's own length runs out, whichever
    /// comes first, so a war never shows more time than its feud has. Example: the feud ends in 900
    /// s and the war has 1200 s left, so the result is 900. A result of -1 marks no feud or a
    /// negative warTimer. During Brawling, Update treats any value of 0 or less as the brawl having
    /// ended.
    /// </summary>
    public int warTimeLeftInFeud
    {
        get
        {
            DateTime serverUtcTime = TFUtils.ServerTimeUtc;
            int timeLeft = 0;
            if (curFactionFeud != null)
            {
                int minFeudTimeLeft = (int)(curFactionFeud.endTime - serverUtcTime).TotalSeconds;

                // This check runs before the Math.Min, so a negative war length reports the -1
                // marker instead of a negative time.
                if (curFactionFeud.warTimer * 60 < 0)
                {
                    return -1;
                }

                timeLeft = Math.Min(minFeudTimeLeft, warTimeLeft);
            }
            else
            {
                return -1;
            }

            return timeLeft;
        }
    }

    /// <summary>
    /// Countdown text for warTimeLeftInFeud, or three question marks when it returns -1.
    /// </summary>
    public string warTimeLeftInFeudInString
    {
        get
        {
            if (warTimeLeftInFeud != -1)
            {
                return PlayerInfoScript.BuildTimerString2(warTimeLeftInFeud);
            }
            else
            {
                return "???";
            }
        }
    }

    // Returns true if there are still opponent combatants that can be claimed
    public bool CheckIfOppsToClaim()
    {
        // Scans every opponent member without stopping early. The result becomes true once any
        // member has at least one uninjured wrestler and CanBeClaimed agrees. With no opponent
        // matchup or no members array the answer is false. Each entry in members is used without a
        // null check.
        bool ret = false;

        // Check all the opp team
        if (curOpponentMatchup != null)
        {
            if (curOpponentMatchup.members != null)
            {
                for (int i = 0; i < curOpponentMatchup.members.Length; i++)
                {
                    FactionFeudMember member = curOpponentMatchup.members[i];
                    if (member.GetUninjuredWrestlerCount() > 0 && member.CanBeClaimed())
                    {
                        ret = true;
                    }
                }
            }
        }

        return ret;
    }

    // Calc state
    public State curState { get; private set; }
    /// <summary>
    /// Update recomputes curState every frame once initialized, and the rest of the code only reads
    /// it. prevState holds the state from the previous Update, so each transition triggers its
    /// toast or analytics call in a single frame. prevState is public and writable, so setting it
    /// can cause or hide a transition.
    /// </summary>
    public State prevState;
    protected Dictionary<string, List<FactionFeudMatchHealth>> HealthStatus;

    public Dictionary<string, object> curFactionFeudDict;
    /// <summary>
    /// Faction leaderboard in server order, with entries whose score is not positive dropped;
    /// GetMyFactionRank uses list position plus one as the rank. UpdateLeaderboard and
    /// ParseUnifiedUpdate rebuild it, and ParseUnifiedUpdate picks the previous or the live board
    /// by curState.
    /// </summary>
    public List<FactionFeudLeaderboardEntryData> curFactionFeudLeaderBoard;
    /// <summary>
    /// Member leaderboard. Unlike the faction board it keeps every entry, and an empty server list
    /// leaves the old list in place.
    /// </summary>
    public List<FactionFeudLeaderboardMemberEntryData> curFactionFeudMemberLeaderBoard;

    // Boolean flag to see if the player has a team set or not
    public bool isPlayerTeamSet;

    // Local test data
    public bool isUsingDebugData;
    /// <summary>
    /// Team ID recorded by StoreIDThenRetrieveTeamData. GetPendingTeamFromServer clears it to
    /// empty, and so do HandleTeamData and SetPreviousTeams when they process a non-empty
    /// dictionary.
    /// </summary>
    public string tempTeamID;

    // Show certain screens
    public bool shouldDisplayScreen;

    // Debug print flags
    public bool debugPrintUU_Flag;

    // Current ranking info
    public int warScorePersonal;
    /// <summary>
    /// warScorePersonal and warScoreFaction come from personal_war_score and war_score in the state
    /// reply; a value of -1 leaves the stored score unchanged.
    /// </summary>
    public int warScoreFaction;

    // Routing to apply when the faction feud screen is next displayed
    public string menuRoutingToPerform = string.Empty;

    /// <summary>
    /// Finds the player's own entry by walking the alliance member IDs, fetching each member's user
    /// data and comparing its Id with the player ID. The result is whether that entry's Role is
    /// exactly Leader. Members without user data are skipped, and the result is false when there is
    /// no alliance or the player is not found. The walk is repeated on every read.
    /// </summary>
    public bool isPlayerLeader
    {
        get
        {
            if (AllianceManager.Instance.PlayerAlliance == null)
            {
                return false;
            }

            string pId = PlayerInfoScript.Instance.SaveData.PlayerData.ID;
            List<string> mIDs = AllianceManager.Instance.PlayerAlliance.MemberIds;

            for (int i = 0; i < mIDs.Count; ++i)
            {
                string m = mIDs[i];
                AllianceUserData aud = AllianceManager.Instance.GetAllianceUserData(m);
                if (aud != null)
                {
                    if (aud.Id == pId)
                    {
                        return aud.Role == "Leader";
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// The alliance and opponent teams of the feud before this one. ClearMatchups moves the current
    /// pair here, and SetPreviousTeams or the previous_team and previous_op_team sections of the
    /// state reply rebuild them.
    /// </summary>
    public FactionFeudMatchup prevAllianceMatchup { get; private set; }
    public FactionFeudMatchup prevOpponentMatchup { get; private set; }

    //  Get the total loot boxes from the player's personal skus, calculate the bonus and return it
    public float CalculateLootBoxHealthBonus()
    {
        // Returns 0 unless a feud is loaded and the Battle scene is current. For each of the first
        // three earned loot boxes it adds that tier's LootBoxHealBonus percentage of the first
        // player's wrestler HP, so the result is in HP points. Example: HP 1000, two loot boxes,
        // tiers 5 and 10 give 50 + 100 = 150. A third box adds tier three, and boxes beyond three
        // add nothing more.
        if (curFactionFeud == null)
        {
            return 0;
        }

        if (SceneFlowManager.Instance.GetCurrentScene() != SceneFlowManager.Scene.Battle)
        {
            return 0;
        }
        int maxHP = Singleton<WPGame>.Instance.Players[0].Wrestler.HP;
        int totalLootboxes = LootGemCounter.GetEarnedLootCount();
        float percentBonus = 0;

        for (int i = 0; i < 3; i++)
        {
            if (totalLootboxes > i)
            {
                percentBonus += (maxHP * (0.01f * MiscParams.LootBoxHealBonus[i]));
            }
        }
        return percentBonus;
    }

    #region Coroutine
    /// <summary>
    /// Handles to running coroutines, non-null while each runs. The public entry points return
    /// early while their handle is set, so at most one load, one hub display and one leaderboard
    /// display run at a time, and each coroutine clears its own handle.
    /// </summary>
    private Coroutine mLoadingRout;
    private Coroutine mGotoHubRout;
    private Coroutine mShowLeaderboard;
    #endregion

    #region Interface

    // Gets whether a faction feud is active
    public void GetActiveFactionFeud(bool forceLoad)
    {
        // A running load makes this call do nothing, even with forceLoad set. forceLoad drops
        // curFactionFeud and isLoaded so a fresh load starts; without it, a load starts only if
        // nothing is loaded yet. The load coroutine finishes one frame later.
        if (mLoadingRout != null)
        {
            return;
        }

        if (forceLoad)
        {
            curFactionFeud = null;
            isLoaded = false;
        }

        if (!isLoaded)
        {
            isTestLocal = false;
            mLoadingRout = StartCoroutine(DoGetActiveFactionFeud());
        }
    }

    // Gets whether a faction feud is active and displays the screen
    public void DisplayFactionFeudScreen(string routing = "")
    {
        // Opens the hub only when shouldDisplayScreen is set and no hub display is pending, and
        // does nothing while any tutorial is active. Starting the display clears
        // shouldDisplayScreen, so each time the flag is set allows one display. A tutorial block
        // leaves the flag set, so a later call can still open the hub. UnifiedUpdateCallback sets
        // the flag before each of its routing calls.
        if (mGotoHubRout != null || !shouldDisplayScreen)
        {
            return;
        }

        if (Singleton<TutorialController>.HasInstance == true)
        {
            TutorialController tc = Singleton<TutorialController>.Instance;
            if (tc != null)
            {
                if (tc.IsAnyTutorialActive())
                {
                    return;
                }
            }
        }

        mGotoHubRout = StartCoroutine(DoDisplayFactionFeudScreen(routing));
        shouldDisplayScreen = false;

    }

    // Gets whether a faction feud is active and displays the leaderboard
    public void DisplayFactionFeudLeaderboardScreen()
    {
        // Allows one leaderboard display at a time. Unlike the hub, it needs no
        // shouldDisplayScreen flag and does not check tutorials.
        if (mShowLeaderboard != null)
        {
            return;
        }

        mShowLeaderboard = StartCoroutine(DoDisplayFactionFeudLeaderboardScreen());
    }

    // Search for an opponent to battle
    public void SearchOpponent(string[] memberIds)
    {
        // In test-local mode a coroutine fakes both the search and its result; otherwise only the
        // search event is raised with true.
        if (isTestLocal)
        {
            StartCoroutine(DoSearchOpponentTestLocal());
            return;
        }

        SearchStart(true);
    }
    /// <summary>
    /// Raises onFactionFeudSearch with the given flag when anyone is listening.
    /// </summary>
    private void SearchStart(bool success)
    {
        if (onFactionFeudSearch != null)
        {
            onFactionFeudSearch(success);
        }
    }
    /// <summary>
    /// Test-only search: builds an alliance matchup sized from the feud's slot counts and announces
    /// the search. After ten seconds it builds an opponent with the same sizes and raises the
    /// opponent-found event. Requires curFactionFeud to be set.
    /// </summary>
    IEnumerator DoSearchOpponentTestLocal()
    {
        int[] teamSizes = curFactionFeud.GetSlotCounts();
        curAllianceMatchup = new FactionFeudMatchup();
        curAllianceMatchup.PopulateTest(teamSizes, false);
        SearchStart(true);
        yield return new WaitForSeconds(10f);
        OpponentFoundTest(teamSizes);
    }

    /// <summary>
    /// Builds the opponent test matchup with the flag set to true, where the alliance one used
    /// false, then raises the found event.
    /// </summary>
    void OpponentFoundTest(int[] teamSizes)
    {
        curOpponentMatchup = new FactionFeudMatchup();
        curOpponentMatchup.PopulateTest(teamSizes, true);
        OpponentFound();
    }

    // Attempt to be ready for battle
    public void Ready()
    {
        // Marks the player ready locally and raises the readied event; no server call is made
        // here.
        isReady = true;
        if (onFactionFeudReadied != null)
        {
            onFactionFeudReadied(true);
        }
    }

    // Save the team
    public void SaveTeam(string[] wrestlerIds)
    {
        // Null input is ignored, and so is any save while the feud is Inactive or Active;
        // Upcoming, Searching and Brawling accept it. The IDs are stored and echoed through the
        // saved event in every mode, but PlayerPrefs are written only in test-local mode.
        if (wrestlerIds == null) return;

        // If not preppable
        if (curState == State.Inactive ||
            curState == State.Active)
        {
            return;
        }

        lastLoadedWrestlers = wrestlerIds;
        if (isTestLocal)
        {
            SaveTeamLocal();
        }

        if (onFactionFeudTeamSaved != null)
        {
            onFactionFeudTeamSaved(true, lastLoadedWrestlers);
        }
    }

    // Load a saved team
    public void LoadTeam()
    {
        // Outside test-local mode this reports whatever lastLoadedWrestlers already holds, which
        // is null before any save or load.
        if (isTestLocal)
        {
            LoadTeamLocal();
        }

        if (onFactionFeudTeamLoaded != null)
        {
            onFactionFeudTeamLoaded(true, lastLoadedWrestlers);
        }
    }
    #endregion

    #region Functions
    /// <summary>
    /// Writes the slot count, then one key per slot. An empty slot deletes its key instead of
    /// storing an empty string, so an older value cannot remain in that slot. Keys beyond the new
    /// count keep their old values but are never read, because LoadTeamLocal stops at the saved
    /// count.
    /// </summary>
    private void SaveTeamLocal()
    {
        PlayerPrefs.SetInt(playerPrefsWrestlerCountKey, lastLoadedWrestlers.Length);

        for (int i = 0; i < lastLoadedWrestlers.Length; i++)
        {
            string key = playerPrefsWrestlerKey + i;

            if (!string.IsNullOrEmpty(lastLoadedWrestlers[i]))
            {
                PlayerPrefs.SetString(key, lastLoadedWrestlers[i]);
            }
            else
            {
                PlayerPrefs.DeleteKey(key);
            }
        }
    }

    /// <summary>
    /// Reads back exactly the saved number of slots, and a missing key (such as an emptied slot)
    /// loads as an empty string. Example: count 3 with slot 1 deleted gives [id0, empty, id2].
    /// </summary>
    private void LoadTeamLocal()
    {
        int count = PlayerPrefs.GetInt(playerPrefsWrestlerCountKey);
        lastLoadedWrestlers = new string[count];

        for (int i = 0; i < count; i++)
        {
            string key = playerPrefsWrestlerKey + i;
            lastLoadedWrestlers[i] = PlayerPrefs.GetString(key, string.Empty);
        }
    }

    // Finish the Get active faction feud
    private void GetActiveFactionFinish()
    {
        // Marks loading done, which releases the display coroutines waiting on isLoaded, then
        // raises the loaded event with true.
        isLoaded = true;

        if (onFactionFeudLoaded != null)
        {
            onFactionFeudLoaded(true);
        }
    }

    /// <summary>
    /// Request pattern used throughout this class: create the operation, register it with
    /// BlockTillMessage under its reply type (here GET_FACTION_FEUD), then call Execute.
    /// </summary>
    public void GetFactionFeudFromServer()
    {
        TFServerOp fbop = Multiplayer.Multiplayer.GetFactionFeud(
            SessionManager.Instance.theSession, null);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_FACTION_FEUD,
            null, fbop);
        fbop.Execute();
    }

    /// <summary>
    /// Asks for the individual rosters of the current feud; does nothing until curFactionFeud is
    /// loaded.
    /// </summary>
    public void GetFactionFeudPlayerRoster()
    {
        if (curFactionFeud != null)
        {
            TFServerOp fbop = Multiplayer.Multiplayer.GetIndividualFeudRosters(
                SessionManager.Instance.theSession, curFactionFeud.ID, null);
            ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.FF_GET_INDIVIDUAL_ROSTER, null, fbop);
            fbop.Execute();
        }
    }

    public void GetFactionFeudPlayerRoster(string memberID)
    {
        if (curFactionFeud != null)
        {
            TFServerOp fbop = Multiplayer.Multiplayer.GetIndividualFeudRosters(
                SessionManager.Instance.theSession, curFactionFeud.ID, null);
            ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.FF_GET_INDIVIDUAL_ROSTER, null, fbop);
            fbop.Execute();
        }
    }

    /// <summary>
    /// Chooses which board to fetch. While the current feud is Active or Searching, it fetches the
    /// live board for that feud; in every other case, including Upcoming, Brawling and no feud, it
    /// fetches the previous feud's board. Both requests block on the same GET_FEUD_LEADERBOARD
    /// message type.
    /// </summary>
    public void GetFactionFeudLeaderboard()
    {
        if (curFactionFeud != null)
        {
            if (curState == State.Active || curState == State.Searching)
            {
                TFServerOp leaderActive =  Multiplayer.Multiplayer.GetFactionFeudLeaderboard(
                    SessionManager.Instance.theSession, curFactionFeud.ID, null);
                ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_FEUD_LEADERBOARD, null, leaderActive);
                leaderActive.Execute();
                return;
            }   
        }
        TFServerOp leaderBoard = Multiplayer.Multiplayer.GetPreviousFactionFeudLeaderboard(
            SessionManager.Instance.theSession, null);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_FEUD_LEADERBOARD, null, leaderBoard);
        leaderBoard.Execute();
    }

    /// <summary>
    /// Same choice as the faction leaderboard, applied to the per-member board, blocking on
    /// FF_GET_USER_LEADERBOARD.
    /// </summary>
    public void GetFactionFeudUserLeaderboard()
    {
        if (curFactionFeud != null)
        {
            if (curState == State.Active || curState == State.Searching)
            {
                TFServerOp leaderActive = Multiplayer.Multiplayer.GetFactionFeudUserLeaderboard(
                    SessionManager.Instance.theSession, curFactionFeud.ID, null);
                ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.FF_GET_USER_LEADERBOARD, null, leaderActive);
                leaderActive.Execute();
                return;
            }   
        }
        TFServerOp leaderBoard = Multiplayer.Multiplayer.GetPreviousFactionFeudUserLeaderboard(
            SessionManager.Instance.theSession, null);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.FF_GET_USER_LEADERBOARD, null, leaderBoard);
        leaderBoard.Execute();
    }

    /// <summary>
    /// Chains the two fetches: the member leaderboard is requested after the faction leaderboard
    /// reply, whether or not that reply succeeded.
    /// </summary>
    public void FactionFeudLeaderboardCallback(bool success, Dictionary<string, object> dict)
    {
        GetFactionFeudUserLeaderboard();
    }

    /// <summary>
    /// Final step of the chain. On success, if the leaderboard screen is on top, it finishes
    /// populating; on failure the screen is left as it was. The as-cast inside the if is false when
    /// the top screen is of another type.
    /// </summary>
    public void FactionFeudUserLeaderboardCallback(bool success, Dictionary<string, object> dict)
    {
        if (!success)
        {
            return;
        }

        UIScreen screen = UIManager.Instance.TopScreen();
        if (screen as FactionFeudLeaderboardController)
        {
            FactionFeudLeaderboardController fflc = screen as FactionFeudLeaderboardController;
            fflc.PopulateMainFinish();
        }
    }

    /// <summary>
    /// Same completion step as the callback, without any success check.
    /// </summary>
    public void FactionFeudUserLeaderboardPopulate()
    {
        UIScreen screen = UIManager.Instance.TopScreen();
        if (screen as FactionFeudLeaderboardController)
        {
            FactionFeudLeaderboardController fflc = screen as FactionFeudLeaderboardController;
            fflc.PopulateMainFinish();
        }
    }

    /// <summary>
    /// Clears tempTeamID before asking for the pending team, so no earlier stored team ID remains
    /// while that request is out.
    /// </summary>
    public void GetPendingTeamFromServer()
    {
        tempTeamID = string.Empty;
        TFServerOp fbop = Multiplayer.Multiplayer.GetPendingTeamData(
            SessionManager.Instance.theSession, null);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.FF_GET_PENDING_TEAM_DATA, null, fbop);
        fbop.Execute();
    }

    /// <summary>
    /// Drops the current alliance matchup on the singleton, and does nothing when none is set.
    /// After this, Update no longer reports Searching or Brawling.
    /// </summary>
    public void ClearAllianceMatchup()
    {
        if (FactionFeudManager.Instance != null)
        {
            if (FactionFeudManager.Instance.curAllianceMatchup != null)
            {
                FactionFeudManager.Instance.curAllianceMatchup = null;
            }
        }
    }
    
    /// <summary>
    /// Fetches one team's data by ID. It blocks on FF_GET_TEAM_DATA, the same type as the
    /// player-team requests, and HandleTeamData separates own from opposing teams by syndicate_id.
    /// </summary>
    public void RetrieveTeamData(string teamID)
    {
        TFServerOp fbop = Multiplayer.Multiplayer.GetTeamData(
            SessionManager.Instance.theSession, teamID, null);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.FF_GET_TEAM_DATA, null, fbop);
        fbop.Execute();
    }

    /// <summary>
    /// Stores teamID in tempTeamID, then requests the player's own team data.
    /// </summary>
    public void StoreIDThenRetrieveTeamData(string teamID)
    {
        tempTeamID = teamID;
        RetrievePlayerTeamData();
    }

    /// <summary>
    /// Asks for the player's own team data, blocking on the shared FF_GET_TEAM_DATA type.
    /// </summary>
    public void RetrievePlayerTeamData()
    {
        TFServerOp fbop = Multiplayer.Multiplayer.GetPlayerTeamData(
            SessionManager.Instance.theSession, null);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.FF_GET_TEAM_DATA, null, fbop);
        fbop.Execute();
    }

    /// <summary>
    /// Sends the same player-team request as RetrievePlayerTeamData.
    /// </summary>
    public void RefreshTeamsAfterMatchmake()
    {
        TFServerOp fbop = Multiplayer.Multiplayer.GetPlayerTeamData(
            SessionManager.Instance.theSession, null);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.FF_GET_TEAM_DATA, null, fbop);
        fbop.Execute();
    }

    /// <summary>
    /// Requests the current opponent's team data by its teamID; curOpponentMatchup must be non-null
    /// when this runs.
    /// </summary>
    private void RefreshCallback(bool success, Dictionary<string, object> dict)
    {
        TFServerOp fbop = Multiplayer.Multiplayer.GetTeamData(
            SessionManager.Instance.theSession, curOpponentMatchup.teamID, null);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.FF_GET_TEAM_DATA, null, fbop);
        fbop.Execute();
    }

    /// <summary>
    /// Builds a fresh previous-feud object from the dictionary with schedule updates turned off.
    /// Null input or debug-data mode leaves the existing object unchanged.
    /// </summary>
    public void UpdatePreviousFeud(Dictionary<string, object> newDict)
    {
        if (newDict != null && (isUsingDebugData == false))
        {
            prevFactionFeud = new FactionFeudData();
            prevFactionFeud.AllowUpdateSchedule = false;
            prevFactionFeud.Populate(newDict);

            int totalSlots = 0;
            for (int i = 0; i < prevFactionFeud.slots.Length; ++i)
            {
                if (prevFactionFeud.slots[i]!=null)
                    totalSlots += prevFactionFeud.slots[i].SlotCount;
            }
        }
    }

    /// <summary>
    /// Same as UpdatePreviousFeud for the current feud. Because a new object replaces the old one,
    /// Update reads the new start and end times on its next frame.
    /// </summary>
    public void UpdateCurrentFeud(Dictionary<string, object> newDict)
    {
        if (newDict != null && (isUsingDebugData == false))
        {
            curFactionFeud = new FactionFeudData();
            curFactionFeud.AllowUpdateSchedule = false;
            curFactionFeud.Populate(newDict);

            int totalSlots = 0;
            for (int i = 0; i < curFactionFeud.slots.Length; ++i)
            {
                if (curFactionFeud.slots[i]!=null)
                    totalSlots += curFactionFeud.slots[i].SlotCount;
            }
        }
    }
    
    /// <summary>
    /// Sorts a team reply by syndicate_id: the player's own faction becomes curAllianceMatchup and
    /// any other becomes curOpponentMatchup. An own team with an opponent ID requests that
    /// opponent's team, which returns through the same path; with no opponent yet, the hub opens
    /// with the stored routing. An opponent team, once the alliance matchup exists, triggers a
    /// brawl progress request. Empty dictionaries and debug mode are ignored, and the player must
    /// be in an alliance.
    /// </summary>
    public void HandleTeamData(Dictionary<string, object> dict)
    {
        if (dict != null && dict.Count > 0 && (isUsingDebugData == false))
        {
            tempTeamID = string.Empty;

            string factionID_of_dict = TFUtils.LoadString(dict, "syndicate_id", string.Empty);
            string playerFactionID = AllianceManager.Instance.PlayerAlliance.ID;
            if (factionID_of_dict == playerFactionID)
            {
                isPlayerTeamSet = true;
                curAllianceMatchup = new FactionFeudMatchup();
                curAllianceMatchup.Populate(curFactionFeud, dict);

                // Go get the enemy matchup
                if (curAllianceMatchup.opponentTeamID != null && curAllianceMatchup.opponentTeamID != string.Empty)
                {
                    RetrieveTeamData(curAllianceMatchup.opponentTeamID);
                }
                else
                {
                    DisplayFactionFeudScreen(menuRoutingToPerform);
                }
            }
            else if (factionID_of_dict != string.Empty || factionID_of_dict != null)
            {
                curOpponentMatchup = new FactionFeudMatchup();
                curOpponentMatchup.Populate(curFactionFeud, dict);

                if (FactionFeudManager.Instance.curAllianceMatchup != null)
                {
                    TFServerOp fbop = Multiplayer.Multiplayer.GetBrawlProgress(
                        SessionManager.Instance.theSession, null);
                    ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_BRAWL_PROGRESS, null, fbop);
                    fbop.Execute();
                }
            }
        }
    }

    /// <summary>
    /// Same sorting as HandleTeamData, but for the previous feud's teams. The own team requests its
    /// opponent's data. An opponent team with a non-empty faction ID is stored, and the hub screen,
    /// if one exists, is told the previous teams are complete. Both are populated against
    /// curFactionFeud.
    /// </summary>
    public void SetPreviousTeams(Dictionary<string, object> dict)
    {
        if (dict != null && dict.Count > 0 && (isUsingDebugData == false))
        {
            tempTeamID = string.Empty;

            string factionID_of_dict = TFUtils.LoadString(dict, "syndicate_id", string.Empty);
            string playerFactionID = AllianceManager.Instance.PlayerAlliance.ID;
            if (factionID_of_dict == playerFactionID)
            {
                prevAllianceMatchup = new FactionFeudMatchup();
                prevAllianceMatchup.Populate(curFactionFeud, dict);

                // Go get the enemy matchup
                if (prevAllianceMatchup.opponentTeamID != null && prevAllianceMatchup.opponentTeamID != string.Empty)
                {
                    RetrieveTeamData(prevAllianceMatchup.opponentTeamID);
                }
            }
            else if (!String.IsNullOrEmpty(factionID_of_dict))
            {
                prevOpponentMatchup = new FactionFeudMatchup();
                prevOpponentMatchup.Populate(curFactionFeud, dict);

                FactionFeudController ffc = UIManager.Instance.TryGetScreen<FactionFeudController>();
                if (ffc != null)
                {
                    ffc.FlagPreviousTeamsComplete();
                }
            }
        }
    }

    /// <summary>
    /// Applies a player-team reply. A non-empty dictionary marks the team as set and rebuilds
    /// curAllianceMatchup without feud context; a null or empty one clears both. Debug mode changes
    /// nothing.
    /// </summary>
    public void GetPlayerTeamData(Dictionary<string, object> newDict)
    {
        if (newDict != null && newDict.Count > 0 && (isUsingDebugData == false))
        {
            isPlayerTeamSet = true;

            curAllianceMatchup = new FactionFeudMatchup();
            curAllianceMatchup.Populate(newDict);
        }
        else if(false == isUsingDebugData)
        {
            isPlayerTeamSet = false;
            curAllianceMatchup = null;
        }
    }

    // Creates the basic matchups for this week based on the opponent and team ids
    public void SetMatchups(string opponent_faction_id, string opponent_team_id)
    {
        // Replaces both current matchups with fresh ones populated from team IDs. The alliance
        // side gets an empty team ID and the player's faction ID. Update then reports Brawling
        // only if the new alliance matchup isActive, otherwise Active while the feud runs.
        curAllianceMatchup = new FactionFeudMatchup();
        curAllianceMatchup.Populate(string.Empty);
        curAllianceMatchup.SetFactionID(AllianceManager.Instance.PlayerAlliance.ID);

        curOpponentMatchup = new FactionFeudMatchup();
        curOpponentMatchup.Populate(opponent_team_id);
        curOpponentMatchup.SetFactionID(opponent_team_id);
    }

    /// <summary>
    /// Moves the current pair into the previous slots before clearing them, so the last teams stay
    /// readable. During a running feud, Update then reports Active because no alliance matchup
    /// remains.
    /// </summary>
    public void ClearMatchups()
    {
        prevAllianceMatchup = curAllianceMatchup;
        prevOpponentMatchup = curOpponentMatchup;
        curAllianceMatchup = null;
        curOpponentMatchup = null;
    }

    // Player joined a team so there's likely a change in stats
    public void HandleJoinTeam()
    {
        // Callback
        if (onFactionFeudTeamJoin != null)
        {
            // Only raises the join event; no state in this class changes.
            onFactionFeudTeamJoin();
        }
    }

    // Player left the team so there's likely a change in stats
    public void HandleLeaveTeam()
    {
        // Callback
        if (onFactionFeudTeamLeave != null)
        {
            // Only raises the leave event; no state in this class changes.
            onFactionFeudTeamLeave();
        }
    }

    // Updates the current ff pending team
    public void UpdatePendingTeam(string factionID, List<string> userIDs, Dictionary<string, object> newDict)
    {
        // The update event fires even when GetPendingTeam returns early because no feud is loaded.
        GetPendingTeam(userIDs, newDict);

        if (onFactionFeudTeamUpdate != null)
        {
            onFactionFeudTeamUpdate();
        }
    }

    // Gets the user's pending team by his ids and dict given
    public void GetPendingTeam(List<string> userIDs, Dictionary<string, object> newDict)
    {
        // Needs a loaded feud. Builds curPendingMatchup from the user IDs and data, then asks for
        // the hub with the stored routing, which opens only if shouldDisplayScreen is set.
        if (curFactionFeud == null)
        {
            return;
        }

        curPendingMatchup = new FactionFeudMatchup();
        curPendingMatchup.PopulatePending(curFactionFeud, userIDs, newDict);

        DisplayFactionFeudScreen(menuRoutingToPerform);
    }

    public void UpdatePlayerRoster(Dictionary<string, object> newDict)
    {
        // Reads RosterUID, Talent and a list of wrestler ID lists, resolving each ID to the
        // player's own WrestlerItem. Null or empty IDs stay null, so slot positions are kept.
        // Example: [[a, ""], [b]] becomes [[A, null], [B]]. Each inner entry must be a string or
        // null for the cast to succeed.
        if (newDict != null && newDict.Count > 0 && (isUsingDebugData == false))
        {
            PlayerData plyr = PlayerInfoScript.Instance.SaveData.PlayerData;
            AllianceUserData data = AllianceManager.Instance.GetAllianceUserData(plyr.ID);

            if (curPlayerRoster == null)
            {
                curPlayerRoster = new FactionFeudMember();
            }

            string rosterUID = TFUtils.LoadString(newDict, "RosterUID", string.Empty);
            int playerTalent = TFUtils.LoadInt(newDict, "Talent", 0);

            List<List<object>> wrestlerIDs2D = TFUtils.LoadList<List<object>>(newDict, "Wrestlers");
            List<List<WrestlerItem>> wrestlers2D = new List<List<WrestlerItem>>();
            foreach (List<object> wrestlerIDs in wrestlerIDs2D)
            {
                List<WrestlerItem> wrestlers = new List<WrestlerItem>();
                wrestlers2D.Add(wrestlers);
                foreach (object oid in wrestlerIDs)
                {
                    wrestlers.Add(!string.IsNullOrEmpty((string)oid) ?
                        PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestler((string)oid) : null);
                }
            }
            curPlayerRoster.Populate(data, wrestlers2D, playerTalent, rosterUID);
        }
    }

    /// <summary>
    /// Replaces the faction leaderboard with a new list that keeps entries with a positive score,
    /// in server order. An empty input gives an empty board, while null keeps the old one. Clearing
    /// the old list first also empties it for anyone still holding that reference.
    /// </summary>
    public void UpdateLeaderboard(List<object> newDict)
    {
        if (newDict != null && (isUsingDebugData == false))
        {
            if (curFactionFeudLeaderBoard != null)
            {
                curFactionFeudLeaderBoard.Clear();
            }
            curFactionFeudLeaderBoard = new List<FactionFeudLeaderboardEntryData>();

            foreach (object o in newDict)
            {
                Dictionary<string, object> item = o as Dictionary<string, object>;
                FactionFeudLeaderboardEntryData entry = new FactionFeudLeaderboardEntryData(item);
                if (entry.score > 0)
                {
                    curFactionFeudLeaderBoard.Add(entry);
                }
            }
        }
    }

    /// <summary>
    /// Same replacement for the member board, except that every entry is kept and an empty list
    /// leaves the old board unchanged.
    /// </summary>
    public void UpdateUserLeaderboard(List<object> newDict)
    {
        if (newDict != null && newDict.Count > 0 && (isUsingDebugData == false))
        {
            if (curFactionFeudMemberLeaderBoard != null)
            {
                curFactionFeudMemberLeaderBoard.Clear();
            }
            curFactionFeudMemberLeaderBoard = new List<FactionFeudLeaderboardMemberEntryData>();

            foreach (object o in newDict)
            {
                Dictionary<string, object> item = o as Dictionary<string, object>;
                FactionFeudLeaderboardMemberEntryData entry = new FactionFeudLeaderboardMemberEntryData(item);
                curFactionFeudMemberLeaderBoard.Add(entry);
            }
        }
    }

    /// <summary>
    /// Returns a 1-based rank by matching the player's alliance Name against entry names, or -1
    /// when there is no board or no match. Example: the alliance third in the list gives 3.
    /// Zero-score entries are already filtered out, so the position counts only scoring factions.
    /// With duplicate names the first match wins.
    /// </summary>
    public int GetMyFactionRank()
    {
        if (FactionFeudManager.Instance.curFactionFeudLeaderBoard != null)
        {
            for (int i = 0; i < FactionFeudManager.Instance.curFactionFeudLeaderBoard.Count; ++i)
            {
                FactionFeudLeaderboardEntryData entry = FactionFeudManager.Instance.curFactionFeudLeaderBoard[i];
                if (entry.name == AllianceManager.Instance.PlayerAlliance.Name && entry.score > 0)
                {
                    return (i + 1);
                }
            }
        }
        return -1;
    }

    // Sets up an empty roster
    public void CreateEmptyRoster()
    {
        // Sizes an empty roster from the feud's slot counts, using 2 for any null slot entry, or
        // three slots of 2 when no feud is loaded. Example: slots [4, null, 3] give [4, 2, 3].
        PlayerData plyr = PlayerInfoScript.Instance.SaveData.PlayerData;
        AllianceUserData data = AllianceManager.Instance.GetAllianceUserData(plyr.ID);

        if (curPlayerRoster == null)
        {
            curPlayerRoster = new FactionFeudMember();
        }
        int defaultSlot = 2;
        if (curFactionFeud != null)
        {
            int[] slots = new int[curFactionFeud.slots.Length];
            for (int i = 0; i < slots.Length; ++i)
            {
                slots[i] = curFactionFeud.slots[i] == null ? defaultSlot : curFactionFeud.slots[i].SlotCount;
            }
            curPlayerRoster.PopulateEmpty(data, slots);
        }
        else
        {
            curPlayerRoster.PopulateEmpty(data, new int[] { defaultSlot, defaultSlot, defaultSlot });
        }

    }

    #endregion

    #region Debug

    // Redraws the faction feud data from cache
    public void DebugRedrawFactionFeudData()
    {
        // Tells whichever known feud screen is on top to redraw from cached data, and leaves
        // screens of other types alone. UnifiedUpdateCallback runs this for the RefreshUI flag.
        UIScreen screen = UIManager.Instance.TopScreen();
        if (screen as FactionFeudController)
        {
            FactionFeudController ffc = screen as FactionFeudController;
            ffc.RedrawFactionFeudData(false);
        }

        if (screen as FactionFeudLeaderboardController)
        {
            FactionFeudLeaderboardController fflc = screen as FactionFeudLeaderboardController;
            fflc.RedrawFactionFeudData();
        }

        if (screen as FightClubController)
        {
            FightClubController fcc = screen as FightClubController;
            fcc.RedrawFactionFeudData();
        }

        if (screen as FactionFeudOpponentSelectionController)
        {
            FactionFeudOpponentSelectionController ffosc = screen as FactionFeudOpponentSelectionController;
            ffosc.RedrawFactionFeudData();
        }

        if (screen as PVEPrepScreenController)
        {
            PVEPrepScreenController pprsc = screen as PVEPrepScreenController;
            pprsc.RedrawFactionFeudData();
        }
    }

    // Sets the flag that the join attempt got a reply back
    public void JoinAttemptComplete()
    {
        // Clears the hub's join-pending flag only when the hub is the top screen; otherwise the
        // flag stays as it was.
        UIScreen screen = UIManager.Instance.TopScreen();
        if (screen as FactionFeudController)
        {
            FactionFeudController ffc = screen as FactionFeudController;
            ffc.isJoinRequested = false;
        }
    }

    // Sets the flag that the unjoin attempt got a reply back
    public void UnjoinAttemptComplete()
    {
        // Clears the hub's unjoin-pending flag only when the hub is the top screen.
        UIScreen screen = UIManager.Instance.TopScreen();
        if (screen as FactionFeudController)
        {
            FactionFeudController ffc = screen as FactionFeudController;
            ffc.isUnjoinRequested = false;
        }
    }

    /// <summary>
    /// Sets the feud and skin-lock flags together on the first owned wrestler whose form ID matches
    /// ssID; later wrestlers with the same form are not touched.
    /// HandlePlayerWrestlerFactionFeudStatus rewrites these flags on every state reply.
    /// </summary>
    public void FlagSuperstarForFactionFeud(string ssID, bool isInFF)
    {
        for (int i = 0; i < PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Count; ++i)
        {
            if (ssID == PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers[i].Form.ID)
            {
                PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers[i].InFactionFeud = isInFF;
                PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers[i].IsSkinLocked = isInFF;
                break;
            }
        }
    }
    #endregion

    #region IEnumerator
    // Get the active faction feud
    private IEnumerator DoGetActiveFactionFeud()
    {
        // Yields one frame, then clears its handle and finishes. No server request is made here,
        // so loading completes on the next frame.
        yield return null;

        mLoadingRout = null;
        GetActiveFactionFinish();
    }

    // Go to the faction feud hub
    private IEnumerator DoDisplayFactionFeudScreen(string routing = "")
    {
        // StartCoroutine runs this up to its first yield: yielding first lets the caller store
        // mGotoHubRout before it is cleared below.
        yield return null;

        // If nothing is loaded yet, start a load and wait frame by frame for isLoaded.
        if (!isLoaded)
        {
            GetActiveFactionFeud(false);
            while (!isLoaded)
            {
                yield return null;
            }
        }

        // while there is stuff in the queue and someone is taking a full screen above the manager, we will wait
        while (UIManager.Instance.isScreenBusy || UIManager.Instance.QueueCount > 0)
        {
            yield return null;
        }

        // The handle is cleared only after the waits, so DisplayFactionFeudScreen calls made while
        // this waits are dropped, not queued.
        mGotoHubRout = null;

        // With a feud in any state but Inactive, the hub is pushed with the feud data and any
        // routing. With no feud or an ended one, the leaderboard is shown instead.
        if (curState != State.Inactive)
        {
            UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();

            info.Add("data", curFactionFeud);
            if (!string.IsNullOrEmpty(routing))
            {
                info.Add("routing", routing);
            }
            UIManager.Instance.QueuePush("frontEnd_factionFeud", info);
        }
        else
        {
            DisplayFactionFeudLeaderboardScreen();
        }

        // Routing is used once: it is reset even when the leaderboard branch ignored it.
        menuRoutingToPerform = string.Empty;
    }


    // Go to the faction feud leaderboard
    private IEnumerator DoDisplayFactionFeudLeaderboardScreen()
    {
        // as for the hub: the caller stores mShowLeaderboard before it is cleared below
        yield return null;

        // Same loading wait as the hub display.
        if (!isLoaded)
        {
            GetActiveFactionFeud(false);
            while (!isLoaded)
            {
                yield return null;
            }
        }

        // while there is stuff in the queue and someone is taking a full screen above the manager, we will wait
        while (UIManager.Instance.isScreenBusy || UIManager.Instance.QueueCount > 0)
        {
            yield return null;
        }

        // Pushes the leaderboard with curFactionFeud, which can be null when no feud is loaded.
        mShowLeaderboard = null;
        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add("data", curFactionFeud);
        UIManager.Instance.QueuePush("frontEnd_factionfeud_leaderboard", info);
    }
    #endregion

    // Emits the delegate cue that an opponent was found
    private void OpponentFound()
    {
        // Raises the opponent-found event with true; the local test search calls this.
        if (onFactionFeudOpponentFound != null)
        {
            onFactionFeudOpponentFound(true);
        }
    }

    #region Monobehaviour
    /// <summary>
    /// Set once by CheckInit when every prerequisite is ready, and never cleared here; until then
    /// Update does no state work.
    /// </summary>
    protected bool isInitialized = false;

    /// <summary>
    /// Each frame: try to initialize, then classify the feud by server time. Before startTime it is
    /// Upcoming. Between startTime and endTime it is Searching with only an alliance matchup,
    /// Brawling with both matchups and an active alliance matchup, and Active otherwise. After
    /// endTime, or with no feud, it is Inactive.
    /// </summary>
    private void Update()
    {
        CheckInit();

        if (isInitialized)
        {
            // Calc the state
            if (curFactionFeud != null)
            {
                DateTime serverUtcTime = TFUtils.ServerTimeUtc;
                int timeLeft;
                // timeLeft, timeUp and timeLeftStart are seconds until priorTime, startTime and
                // endTime, and a positive value means that time is still ahead. Example: startTime
                // 10 minutes away gives timeUp 600, so the state is Upcoming whatever priorTime
                // is.
                timeLeft = (int)(curFactionFeud.priorTime - serverUtcTime).TotalSeconds;
                int timeUp = (int)(curFactionFeud.startTime - serverUtcTime).TotalSeconds;
                int timeLeftStart = (int)(curFactionFeud.endTime - serverUtcTime).TotalSeconds;

                if (timeLeft > 0 && timeUp > 0)
                {
                    curState = State.Upcoming;
                }
                else if (timeUp > 0)
                {
                    curState = State.Upcoming;
                }
                else if (timeLeftStart > 0)
                {

                    if (curAllianceMatchup != null && curOpponentMatchup == null)
                    {
                        curState = State.Searching;
                    }
                    else if (curAllianceMatchup != null && curOpponentMatchup != null && curAllianceMatchup.isActive)
                    {
                        curState = State.Brawling;
                    }
                    else
                    {
                        curState = State.Active;
                    }
                }
                else
                {
                    curState = State.Inactive;
                }
            }
            else
            {
                curState = State.Inactive;
            }

            // When a brawl's time is up (0 or less, including the -1 marker), show the ended
            // toast, leave the feud chat channel and request fresh state. The IsBlocked check
            // keeps this from running while any blocking request is pending.
            if (curState == FactionFeudManager.State.Brawling) {
                if (warTimeLeftInFeud <= 0) {
                    if (!ICMultiplayer.Instance.IsBlocked())
                    {
                        ToastController.ShowSimpleText(LORNETIALocalization.Get("!!FF_MSG_BRAWL_ENDED"));
                        ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION_FEUD).Unsubscribe();
                        UnifiedUpdate();
                    }
                }
            }

            // Register state changes
            if (curState != prevState)
            {
                // Transition analytics: Active to Searching tracks teams, and Searching to
                // Brawling tracks skirmishes, each only when the first alliance member is the
                // player. For skirmishes, only the team whose ID sorts before its opponent's
                // reports, so of the two teams in a pairing just one sends it.
                if (curState == State.Searching && prevState == State.Active)
                {
                    if (curAllianceMatchup.members[0].isPlayer)
                    {
                        WPAnalyticsManager.Instance.TrackFactionFeudTeams();
                    }
                }
                else if (curState == State.Brawling && prevState == State.Searching)
                {
                    if (curAllianceMatchup.members[0].isPlayer)
                    {
                        int teamIDComparison = curAllianceMatchup.teamID.CompareTo(curOpponentMatchup.teamID);

                        if (teamIDComparison < 0)
                        {
                            WPAnalyticsManager.Instance.TrackFactionFeudSkirmishes();
                        }
                    }
                }
                else if (curState == State.Inactive && prevState != State.Upcoming)
                {
                    // Reached on any change to Inactive except from Upcoming, including a feud
                    // being dropped while it ran.
                    ToastController.ShowSimpleText(LORNETIALocalization.Get("!!FF_MSG_FEUD_ENDED"));
                }
            }
            // Updated on every initialized frame after the transition checks, so each change is
            // handled in exactly one frame.
            prevState = curState;
        }
    }

    // Seek initialization properties to get running
    protected void CheckInit()
    {
        // Initializes once all prerequisites hold: no feud loaded yet, session data loaded, player
        // info initialized, and the player in an alliance with a real name. If any is missing, the
        // check runs again next frame.
        if (isInitialized)
        {
            return;
        }

        if (curFactionFeud != null)
        {
            return;
        }

        if (!SessionManager.Instance.IsLoadDataDone())
        {
            return;
        }

        if (!PlayerInfoScript.Instance.IsInitialized)
        {
            return;
        }

        if (!AllianceManager.HasInstance)
        {
            return;
        }

        if (AllianceManager.Instance.PlayerAlliance == null || !AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())
        {
            return;
        }

        isInitialized = true;

        // On success the first state request goes out, but only when the UI manager exists and its
        // FactionWars_r14_Active switch is on.
        if (UIManager.HasInstance == true && UIManager.Instance.FactionWars_r14_Active == true)
        {
            UnifiedUpdate();
        }
    }

    #endregion
	
    /// <summary>
    /// Feud phases computed by Update. None, Off and FEUD_ENDED share Inactive's value, so
    /// comparisons and switches cannot tell them apart.
    /// </summary>
    public enum State
    {
        Inactive,
        Upcoming,
        Searching,
        Active,
        Brawling,
        None = Inactive,
        Off = Inactive,
        FEUD_ENDED = Inactive
    }

	#region Anims
	/// <summary>
	/// Per-brawl record of whether the matchmaking animation has been seen, keyed by brawl ID; a
	/// missing key counts as not seen.
	/// </summary>
	private Dictionary<string, bool> shownAnimForBrawl = new Dictionary<string, bool>();

	/// <summary>
	/// Marks the animation seen, adding the key or overwriting it.
	/// </summary>
	public void ShowBrawlMatchMakeAnim(string brawlID)
	{
		if (shownAnimForBrawl.ContainsKey (brawlID)) 
		{
			shownAnimForBrawl [brawlID] = true;
		} 
		else 
		{
			shownAnimForBrawl.Add (brawlID, true);
		}
	}
	/// <summary>
	/// Restores a saved flag, creating or overwriting the entry, so a load can also set it back to
	/// false.
	/// </summary>
	public void LoadBrawlMatchMakeAnim(string brawlID, bool hasSeen)
	{
		if (shownAnimForBrawl.ContainsKey (brawlID)) 
		{
			shownAnimForBrawl [brawlID] = hasSeen;
		} 
		else 
		{
			shownAnimForBrawl.Add (brawlID, hasSeen);
		}
	}
	/// <summary>
	/// True only for a key that exists and is set to true.
	/// </summary>
	public bool HasSeenBrawlMatchMakeAnim(string brawlID)
	{
		return shownAnimForBrawl.ContainsKey (brawlID) && shownAnimForBrawl [brawlID];
	}

	/// <summary>
	/// Same seen-tracking for the end-of-brawl animation, keyed by brawl ID.
	/// </summary>
	private Dictionary<string, bool> shownAnimForBrawlEnd = new Dictionary<string, bool>();
	public void ShowEndBrawlAnim(string brawlID)
	{
		if (shownAnimForBrawlEnd.ContainsKey (brawlID)) 
		{
			shownAnimForBrawlEnd [brawlID] = true;
		} 
		else 
		{
			shownAnimForBrawlEnd.Add (brawlID, true);
		}
	}
	public void LoadBrawlEndBrawlAnim(string brawlID, bool hasSeen)
	{
		if (shownAnimForBrawlEnd.ContainsKey (brawlID)) 
		{
			shownAnimForBrawlEnd [brawlID] = hasSeen;
		} 
		else 
		{
			shownAnimForBrawlEnd.Add (brawlID, hasSeen);
		}
	}
	public bool HasSeenBrawlEndBrawlAnim(string brawlID)
	{
		return shownAnimForBrawlEnd.ContainsKey (brawlID) && shownAnimForBrawlEnd [brawlID];
	}

	/// <summary>
	/// Same seen-tracking for the end-of-feud animation, keyed by feud ID.
	/// </summary>
	private Dictionary<string, bool> shownAnimForFeudEnd = new Dictionary<string, bool>();
	public void ShowFeudEndAnim(string feudID)
	{
		if (shownAnimForFeudEnd.ContainsKey (feudID)) 
		{
			shownAnimForFeudEnd [feudID] = true;
		} 
		else 
		{
			shownAnimForFeudEnd.Add (feudID, true);
		}
	}
	public void LoadFeudEndAnim(string feudID, bool hasSeen)
	{
		if (shownAnimForFeudEnd.ContainsKey (feudID)) 
		{
			shownAnimForFeudEnd [feudID] = hasSeen;
		} 
		else 
		{
			shownAnimForFeudEnd.Add (feudID, hasSeen);
		}
	}
	public bool HasSeenFeudEndAnim(string feudID)
	{
		return shownAnimForFeudEnd.ContainsKey (feudID) && shownAnimForFeudEnd [feudID];
	}

	/// <summary>
	/// Empties all three animation maps, then replaces them with new instances. A dictionary handed
	/// out earlier by a Serialize method is emptied too, but it no longer reflects later changes.
	/// </summary>
	public void ClearBrawlAnims()
	{
		shownAnimForBrawl.Clear ();
		shownAnimForBrawl = new Dictionary<string, bool>();
		shownAnimForBrawlEnd.Clear ();
		shownAnimForBrawlEnd = new Dictionary<string, bool>();
		shownAnimForFeudEnd.Clear ();
		shownAnimForFeudEnd =  new Dictionary<string, bool>();
	}

	/// <summary>
	/// Returns the live dictionary rather than a copy, so edits to it change the stored flags until
	/// ClearBrawlAnims swaps in new instances.
	/// </summary>
	public Dictionary<string, bool> SerializeBrawlMatchMakeAnims()
	{
		return shownAnimForBrawl;
	}

	public Dictionary<string, bool> SerializeBrawlEndAnims()
	{
		return shownAnimForBrawlEnd;
	}

	public Dictionary<string, bool> SerializeFeudEndAnims()
	{
		return shownAnimForFeudEnd;
	}
	#endregion

	#region Push
	/// <summary>
	/// Start-notification flags by feud ID. ShowFeudStartNotification stores false, so calling it
	/// resets the seen state, while SeenFeudStartNotification stores true.
	/// </summary>
	private Dictionary<string, bool> factionFeudStartNotification = new Dictionary<string, bool>();
	public void ShowFeudStartNotification(string feudID)
	{
		if (factionFeudStartNotification.ContainsKey (feudID)) 
		{
			factionFeudStartNotification [feudID] = false;
		} 
		else 
		{
			factionFeudStartNotification.Add(feudID, false);
		}
	}
	public void SeenFeudStartNotification(string feudID)
	{
		if (factionFeudStartNotification.ContainsKey (feudID)) 
		{
			factionFeudStartNotification [feudID] = true;
		} 
		else 
		{
			factionFeudStartNotification.Add(feudID, true);
		}
	}
	/// <summary>
	/// Restores a saved flag, overwriting any existing value.
	/// </summary>
	public void LoadFeudStartNotification(string feudID, bool hasSeen)
	{
		if (factionFeudStartNotification.ContainsKey (feudID)) 
		{
			factionFeudStartNotification [feudID] = hasSeen;
		} 
		else 
		{
			factionFeudStartNotification.Add(feudID, hasSeen);
		}
	}
	/// <summary>
	/// Missing IDs count as unseen.
	/// </summary>
	public bool HasSeenStartNotification(string feudID)
	{
		return factionFeudStartNotification.ContainsKey (feudID) && factionFeudStartNotification [feudID];
	}

	/// <summary>
	/// The live dictionary, not a copy. ClearBrawlAnims does not clear this map.
	/// </summary>
	public Dictionary<string, bool> SerializeFeudStartNotification()
	{
		return factionFeudStartNotification;
	}
	#endregion

    #region Tutorial
    public bool StartFactionFeudPrepTutorial()
    {
        return false;
    }

    public bool StartFactionFeudPrepHubTutorial()
    {
        return false;
    }

    public bool StartFactionFeudPrepLineupTutorial()
    {
        return false;
    }

    public bool StartFactionFeudOpenTutorial()
    {
        return false;
    }

    public bool StartFactionFeudOpenHubTutorial()
    {
        return false;
    }

    public bool StartFactionFeudOpenLineupTutorial()
    {
        return false;
    }

    public bool StartFactionFeudHubTutorial()
    {
        return false;
    }

    // actually starts the tutorial
    public bool StartFactionFeudTutorial(string t_block)
    {
        // Starts the named block only if the tutorial controller does not already have it
        // complete. Returns whether a tutorial began; false means the block is already done.
        if (!Singleton<TutorialController>.Instance.IsBlockComplete(t_block))
        {
            Singleton<TutorialController>.Instance.StartTutorialBlock(t_block);
            return true;
        }

        return false;
    }
    #endregion

    #region Unified Updates

    /// <summary>
    /// What to do once a state reply has been processed. RefreshUI redraws the top screen, the
    /// Routing values open the hub with a matching routing string, Notify_Matchmade shows a toast
    /// when the player is on the alliance team, and None does nothing.
    /// </summary>
    public enum UnifiedUpdateCallbackFlag
    {
        None,
        RefreshUI,
        Routing_FeudHub,
        Routing_Brawl,
        Routing_Leaderboard,
        Routing_TeamSetup,
        Notify_Matchmade
    }

    /// <summary>
    /// Flags build up across calls until UnifiedUpdateCallback drains the whole queue at once, so
    /// one drain acts on the flags of every request sent before it.
    /// </summary>
    private Queue<UnifiedUpdateCallbackFlag> unifiedUpdateCallbacks = new Queue<UnifiedUpdateCallbackFlag>();

    /// <summary>
    /// Enqueues the flag before sending the FF_GET_FEUD_STATE request. The default None still adds
    /// an entry, which the drain ignores.
    /// </summary>
    public void UnifiedUpdate(UnifiedUpdateCallbackFlag flag = UnifiedUpdateCallbackFlag.None)
    {
        unifiedUpdateCallbacks.Enqueue(flag);

        TFServerOp fbop = Multiplayer.Multiplayer.GetFeudState(
            SessionManager.Instance.theSession, null);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.FF_GET_FEUD_STATE, null, fbop);
        fbop.Execute();
    }

    /// <summary>
    /// Maps hub routing strings to flags, matching the strings UnifiedUpdateCallback passes back to
    /// DisplayFactionFeudScreen. An empty string means the plain hub, and anything unknown,
    /// including null, becomes None. Example: selectopponent gives Routing_Brawl.
    /// </summary>
    public UnifiedUpdateCallbackFlag ConvertRoutingStringToFlag(string str)
    {
        if (str == "leaderboard")
        {
            return UnifiedUpdateCallbackFlag.Routing_Leaderboard;
        }
        else if (str == "teamsetup")
        {
            return UnifiedUpdateCallbackFlag.Routing_TeamSetup;
        }
        else if (str == "selectopponent")
        {
            return UnifiedUpdateCallbackFlag.Routing_Brawl;
        }
        else if (str == string.Empty)
        {
            return UnifiedUpdateCallbackFlag.Routing_FeudHub;
        }

        return UnifiedUpdateCallbackFlag.None;
    }

    /// <summary>
    /// Applies a full state reply section by section. Each key is optional, and a missing key
    /// leaves its fields untouched. The feud is rebuilt first so the teams parsed later are
    /// populated against it. The leaderboard sections choose previous or live boards using curState
    /// from the last Update, not from this reply. Every team section needs the player's alliance to
    /// exist.
    /// </summary>
    public void ParseUnifiedUpdate(Dictionary<string, object> raw_dict)
    {
        // Reset up front; only a pending_team that contains the player, or a current_team of the
        // player's faction, sets it again.
        isPlayerTeamSet = false;

        string key = "previous_feud_data";
        if (raw_dict.ContainsKey(key))
        {
            Dictionary<string, object> val_dict = TFUtils.TryLoadDict(raw_dict, key);
            if (val_dict != null && val_dict.Keys.Count > 0)
            {
                UpdatePreviousFeud(val_dict);
            }
        }

        key = "feud_data";
        if (raw_dict.ContainsKey(key))
        {
            Dictionary<string, object> val_dict = TFUtils.TryLoadDict(raw_dict, key);
            if (val_dict != null && val_dict.Keys.Count > 0)
            {
                UpdateCurrentFeud(val_dict);
            }
        }

        key = "roster";
        if (raw_dict.ContainsKey(key))
        {
            Dictionary<string, object> val_dict = TFUtils.TryLoadDict(raw_dict, key);
            if (val_dict != null && val_dict.Keys.Count > 0)
            {
                UpdatePlayerRoster(val_dict);
            }
            else
            {
                // A roster key that is present but empty gives the player an empty roster sized
                // from the feud.
                Singleton<FactionFeudManager>.Instance.CreateEmptyRoster();
            }
        }

        key = "pending_team";
        if (raw_dict.ContainsKey(key))
        {
            Dictionary<string, object> val_dict = TFUtils.TryLoadDict(raw_dict, key);
            // A null result from TryLoadDict clears the pending matchup, while an empty dictionary
            // still rebuilds it with no members, provided a feud is loaded.
            if (val_dict != null)
            {
                if (FactionFeudManager.Instance != null)
                {
                    List<string> userIDs = new List<string>();
                    foreach (string k in val_dict.Keys)
                    {
                        userIDs.Add(k);
                    }

                    // The dictionary's keys are member user IDs, and the player being among them
                    // counts as having a team set.
                    if (userIDs.Contains(PlayerInfoScript.Instance.SaveData.PlayerData.ID))
                    {
                        isPlayerTeamSet = true;
                    }

                    if (curFactionFeud != null)
                    {
                        curPendingMatchup = new FactionFeudMatchup();
                        curPendingMatchup.PopulatePending(curFactionFeud, userIDs, val_dict);
                    }
                }
            }
            else
            {
                curPendingMatchup = null;
            }
        }

        key = "previous_team";
        if (raw_dict.ContainsKey(key))
        {
            Dictionary<string, object> val_dict = TFUtils.TryLoadDict(raw_dict, key);
            if (val_dict != null && val_dict.Keys.Count > 0)
            {
                string factionID_of_dict = TFUtils.LoadString(val_dict, "syndicate_id", string.Empty);
                string playerFactionID = AllianceManager.Instance.PlayerAlliance.ID;
                if (factionID_of_dict == playerFactionID)
                {
                    // An own-faction previous team is built only when a feud is loaded. A
                    // different faction ID leaves prevAllianceMatchup unchanged, while an empty
                    // section clears it.
                    if (curFactionFeud != null)
                    {
                        prevAllianceMatchup = new FactionFeudMatchup();
                        prevAllianceMatchup.Populate(curFactionFeud, val_dict);
                    }
                }
            }
            else
            {
                prevAllianceMatchup = null;
            }
        }

        key = "current_team";
        if (raw_dict.ContainsKey(key))
        {
            Dictionary<string, object> val_dict = TFUtils.TryLoadDict(raw_dict, key);
            if (val_dict != null && val_dict.Keys.Count > 0)
            {
                // Only the player's own faction replaces curAllianceMatchup, and another faction
                // leaves it as it is. An empty section clears it, which takes Update out of
                // Searching and Brawling.
                string factionID_of_dict = TFUtils.LoadString(val_dict, "syndicate_id", string.Empty);
                string playerFactionID = AllianceManager.Instance.PlayerAlliance.ID;
                if (factionID_of_dict == playerFactionID)
                {
                    isPlayerTeamSet = true;
                    curAllianceMatchup = new FactionFeudMatchup();
                    curAllianceMatchup.Populate(curFactionFeud, val_dict);
                }
            }
            else
            {
                curAllianceMatchup = null;
            }
        }
        
        key = "opponent_team";
        if (raw_dict.ContainsKey(key))
        {
            // A non-empty opponent section replaces curOpponentMatchup, and an empty one clears
            // it.
            Dictionary<string, object> val_dict = TFUtils.TryLoadDict(raw_dict, key);
            if (val_dict != null && val_dict.Keys.Count > 0)
            {
                string factionID_of_dict = TFUtils.LoadString(val_dict, "syndicate_id", string.Empty);
                string playerFactionID = AllianceManager.Instance.PlayerAlliance.ID;
                if (factionID_of_dict != string.Empty || factionID_of_dict != null)
                {
                    curOpponentMatchup = new FactionFeudMatchup();
                    curOpponentMatchup.Populate(curFactionFeud, val_dict);
                }
            }
            else
            {
                curOpponentMatchup = null;
            }
        }

        key = "brawl_progress";
        if (raw_dict.ContainsKey(key))
        {
            Dictionary<string, object> val_dict = TFUtils.TryLoadDict(raw_dict, key);
            if (val_dict != null && val_dict.Keys.Count > 0)
            {
                // Progress applies only while the alliance matchup reports it is in a brawl, and
                // the opponent side is updated under the same condition with the true flag.
                // Because the team sections above ran first, progress lands on the matchups just
                // built.
                if (curAllianceMatchup != null && curAllianceMatchup.IsInBrawl())
                {
                    curAllianceMatchup.UpdateMatchupProgress(val_dict);
                }
                if (curOpponentMatchup != null && curAllianceMatchup != null && curAllianceMatchup.IsInBrawl())
                {
                    curOpponentMatchup.UpdateMatchupProgress(val_dict, true);
                }
            }
        }

        key = "previous_feud_lb";
        if (raw_dict.ContainsKey(key))
        {
            List<object> val_dict = TFUtils.TryLoadList<object>(raw_dict, key);
            if (val_dict != null)
            {
                // rebuild the leaderboard if the state is inactive or upcoming
                if (curState == State.Inactive || curState == State.Upcoming)
                {
                    if (curFactionFeudLeaderBoard != null)
                    {
                        curFactionFeudLeaderBoard.Clear();
                    }
                    curFactionFeudLeaderBoard = new List<FactionFeudLeaderboardEntryData>();

                    foreach (object o in val_dict)
                    {
                        Dictionary<string, object> item = o as Dictionary<string, object>;
                        FactionFeudLeaderboardEntryData entry = new FactionFeudLeaderboardEntryData(item);
                        if (entry.score > 0)
                        {
                            curFactionFeudLeaderBoard.Add(entry);
                        }
                    }
                }
            }
        }

        key = "previous_user_lb";
        if (raw_dict.ContainsKey(key))
        {
            List<object> val_dict = TFUtils.TryLoadList<object>(raw_dict, key);
            if (val_dict != null)
            {
                // The previous member board applies only while Inactive or Upcoming, and the live
                // member board below only in the other states, so one reply writes at most one
                // version into the list.
                if (curState == State.Inactive || curState == State.Upcoming)
                {
                    if (val_dict != null && val_dict.Count > 0 && (isUsingDebugData == false))
                    {
                        if (curFactionFeudMemberLeaderBoard != null)
                        {
                            curFactionFeudMemberLeaderBoard.Clear();
                        }
                        curFactionFeudMemberLeaderBoard = new List<FactionFeudLeaderboardMemberEntryData>();

                        foreach (object o in val_dict)
                        {
                            Dictionary<string, object> item = o as Dictionary<string, object>;
                            FactionFeudLeaderboardMemberEntryData entry = new FactionFeudLeaderboardMemberEntryData(item);
                            curFactionFeudMemberLeaderBoard.Add(entry);
                        }
                    }
                }
            }
        }

        key = "feud_lb";
        if (raw_dict.ContainsKey(key))
        {
            List<object> val_dict = TFUtils.TryLoadList<object>(raw_dict, key);
            if (val_dict != null)
            {
                // The live faction board applies only in Searching, Active or Brawling, the
                // opposite of the previous-board check above, so one reply never writes both into
                // the same list.
                if (curState != State.Inactive && curState != State.Upcoming)
                {
                    if (curFactionFeudLeaderBoard != null)
                    {
                        curFactionFeudLeaderBoard.Clear();
                    }
                    curFactionFeudLeaderBoard = new List<FactionFeudLeaderboardEntryData>();

                    foreach (object o in val_dict)
                    {
                        Dictionary<string, object> item = o as Dictionary<string, object>;
                        FactionFeudLeaderboardEntryData entry = new FactionFeudLeaderboardEntryData(item);
                        if (entry.score > 0)
                        {
                            curFactionFeudLeaderBoard.Add(entry);
                        }
                    }
                }
            }
        }

        key = "user_lb";
        if (raw_dict.ContainsKey(key))
        {
            List<object> val_dict = TFUtils.TryLoadList<object>(raw_dict, key);
            if (val_dict != null)
            {
                if (curState != State.Inactive && curState != State.Upcoming)
                {
                    if (val_dict != null && val_dict.Count > 0 && (isUsingDebugData == false))
                    {
                        if (curFactionFeudMemberLeaderBoard != null)
                        {
                            curFactionFeudMemberLeaderBoard.Clear();
                        }
                        curFactionFeudMemberLeaderBoard = new List<FactionFeudLeaderboardMemberEntryData>();

                        foreach (object o in val_dict)
                        {
                            Dictionary<string, object> item = o as Dictionary<string, object>;
                            FactionFeudLeaderboardMemberEntryData entry = new FactionFeudLeaderboardMemberEntryData(item);
                            curFactionFeudMemberLeaderBoard.Add(entry);
                        }
                    }
                }
            }
        }

        key = "previous_op_team";
        if (raw_dict.ContainsKey(key))
        {
            Dictionary<string, object> val_dict = TFUtils.TryLoadDict(raw_dict, key);
            if (val_dict != null && val_dict.Keys.Count > 0)
            {
                string factionID_of_dict = TFUtils.LoadString(val_dict, "syndicate_id", string.Empty);
                string playerFactionID = AllianceManager.Instance.PlayerAlliance.ID;
                // Stored only when the faction ID is present and differs from the player's own.
                if (!String.IsNullOrEmpty(factionID_of_dict) && factionID_of_dict != playerFactionID)
                {
                    prevOpponentMatchup = new FactionFeudMatchup();
                    prevOpponentMatchup.Populate(curFactionFeud, val_dict);
                }
            }
            else
            {
                prevOpponentMatchup = null;
            }
        }

        key = "war_score";
        if (raw_dict.ContainsKey(key))
        {
            int val_dict = -1;
            // The nullable result's Value is read directly, so the key must hold an int; -1 leaves
            // warScoreFaction unchanged.
            val_dict = TFUtils.TryLoadInt(raw_dict, key).Value;
            if (val_dict != -1)
            {
                warScoreFaction = val_dict;
            }
        }

        key = "personal_war_score";
        if (raw_dict.ContainsKey(key))
        {
            int val_dict = -1;
            // A value of -1 leaves warScorePersonal as it was.
            val_dict = TFUtils.LoadInt(raw_dict, key);
            if (val_dict != -1)
            {
                warScorePersonal = val_dict;
            }
        }

        // Runs after the pending and current team sections, so the locks match the teams just
        // parsed.
        HandlePlayerWrestlerFactionFeudStatus();

        if (OnFactionFeudUnifiedUpdate != null)
        {
            OnFactionFeudUnifiedUpdate();
        }
    }

    public void UnifiedUpdateCallback()
    {
        // Drains every queued flag in order. Each routing flag sets shouldDisplayScreen and calls
        // DisplayFactionFeudScreen. A hub display already pending makes later calls do nothing, so
        // only the first routing flag in a drain opens the hub; the later ones just leave the flag
        // set.
        while (unifiedUpdateCallbacks.Count > 0)
        {
            UnifiedUpdateCallbackFlag flag = unifiedUpdateCallbacks.Dequeue();
            if (flag == UnifiedUpdateCallbackFlag.RefreshUI)
            {
                DebugRedrawFactionFeudData();
            }
            else if (flag == UnifiedUpdateCallbackFlag.Routing_Brawl)
            {
                if (shouldDisplayScreen == false)
                {
                    shouldDisplayScreen = true;
                }

                DisplayFactionFeudScreen("selectopponent");
            }
            else if (flag == UnifiedUpdateCallbackFlag.Routing_FeudHub)
            {
                if (shouldDisplayScreen == false)
                {
                    shouldDisplayScreen = true;
                }

                DisplayFactionFeudScreen();
            }
            else if (flag == UnifiedUpdateCallbackFlag.Routing_Leaderboard)
            {
                if (shouldDisplayScreen == false)
                {
                    shouldDisplayScreen = true;
                }

                DisplayFactionFeudScreen("leaderboard");
            }
            else if (flag == UnifiedUpdateCallbackFlag.Routing_TeamSetup)
            {
                if (shouldDisplayScreen == false)
                {
                    shouldDisplayScreen = true;
                }

                DisplayFactionFeudScreen("teamsetup");
            }
            else if (flag == UnifiedUpdateCallbackFlag.Notify_Matchmade)
            {
                // The matchmade toast appears once when any alliance member is flagged as the
                // player.
                FactionFeudMatchup allianceMatchup = Singleton<FactionFeudManager>.Instance.curAllianceMatchup;
                if (allianceMatchup != null && allianceMatchup.members != null)
                {
                    foreach (FactionFeudMember o in allianceMatchup.members)
                    {
                        if (o.isPlayer)
                        {
                            ToastController.ShowSimpleText(LORNETIALocalization.Get("!!FF_MSG_MATCH_FOUND"));
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts QueueEndBrawl by name with its single argument, so the end-brawl request waits for
    /// any blocking request to finish first.
    /// </summary>
    public void TriggerEndBrawl(bool win)
    {
        StartCoroutine("QueueEndBrawl", win);
    }

    private IEnumerator QueueEndBrawl(bool win)
    {
        // Waits frame by frame until nothing blocks, then registers and sends the end-brawl
        // result.
        while (ICMultiplayer.Instance.IsBlocked() == true)
        {
            yield return null;
        }

        {
            TFServerOp op = Multiplayer.Multiplayer.EndBrawl(
                SessionManager.Instance.theSession, win, null);
            ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.FF_END_BRAWL,
                null, op);
            op.Execute();
        }
    }

    private void HandlePlayerWrestlerFactionFeudStatus()
    {
        // Figure out if there's any need to check for wrestler flags
        bool shouldLock = false;

        // If the player is a member of the pending or current alliance team, each owned wrestler
        // is flagged as in the feud and skin-locked exactly when curPlayerRoster contains its
        // form, and all others are unlocked. If the player is in neither team, every wrestler is
        // unlocked. Example: a roster holding forms A and B locks those two and frees the rest.
        if (curPendingMatchup != null)
        {
            if (curPendingMatchup.GetMemberByID(PlayerInfoScript.Instance.SaveData.PlayerData.ID) != null)
            {
                shouldLock = true;
            }
        }

        if (curAllianceMatchup != null)
        {
            if (curAllianceMatchup.GetMemberByID(PlayerInfoScript.Instance.SaveData.PlayerData.ID) != null)
            {
                shouldLock = true;
            }
        }

        if (shouldLock)
        {
            for (int i = 0; i < PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Count; ++i)
            {
                WrestlerItem wrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers[i];
                // Null wrestler entries are skipped in the locking pass.
                if (wrestler == null)
                {
                    continue;
                }
                if (curPlayerRoster != null && curPlayerRoster.ContainWrestler(wrestler.Form.ID))
                {
                    wrestler.InFactionFeud = true;
                    wrestler.IsSkinLocked = true;
                }
                else
                {
                    wrestler.InFactionFeud = false;
                    wrestler.IsSkinLocked = false;
                }
            }
        }
        else
        {
            for (int i = 0; i < PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Count; ++i)
            {
                PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers[i].InFactionFeud = false;
                PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers[i].IsSkinLocked = false;
            }
        }
    }

    private void DebugPrintUU(string s)
    {
        if (debugPrintUU_Flag)
        {
        }
    }

    private void OnApplicationQuit()
    {
        // Runs only when an opponent matchup exists and the player has claimed one of its members.
        // The release is executed without BlockTillMessage, so quitting does not wait for a reply.
        if (Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null)
        {
            // release the opponent this player has claimed
            FactionFeudMember myClaimedMember = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetClaimedMemberByMemberId(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID);
            if (myClaimedMember != null)
            {
                string claimedTeamID = myClaimedMember.GetClaimedTeamIdByMemberId(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID);
                TFServerOp releaseOp = Multiplayer.Multiplayer.ReleaseOpponent(Singleton<SessionManager>.Instance.theSession, myClaimedMember.ID, claimedTeamID, null);
                releaseOp.Execute();
            }
        }
    }
    #endregion

    /// <summary>
    /// Record of one wrestler's remaining health percentage against one opponent, identified by
    /// both IDs.
    /// </summary>
    protected class FactionFeudMatchHealth
    {
        public string OpponentID;
        public string WrestlerID;
        public float PercentRemaining;
        public FactionFeudMatchHealth(string opponentID, string wrestlerID, float percentRemaining)
        {
            OpponentID = opponentID;
            WrestlerID = wrestlerID;
            PercentRemaining = percentRemaining;
        }
    }
}
