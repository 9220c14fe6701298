/*
 * Runs the PVP hub screen. When the screen is pushed, it makes sure an active tournament and the
 * player's tournament data are loaded from the server. If no player data comes back, it uploads a
 * default defensive lineup, joins the tournament and fetches again, then loads the battle log.
 * PopulateHubPanel fills the league, fame, win-streak and battle-log widgets from the static
 * ICMultiplayer caches, then starts coroutines for the league-change animation, win-streak reveal,
 * season countdown, fame milestone tiles and any deep-link jump. Server calls go through
 * BlockTillMessage callbacks that clear a local flag, which the calling coroutine polls each
 * frame; GrabPVP's mIsGrabbingPVP flag gates the win-streak coroutine and the countdown in Update.
 * PlayerPrefs hold the last league seen, so a league change between visits plays a promotion or
 * demotion, and they also hold a new-tournament flag that sets the PVP badge count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;
using TMPro;

/// <summary>
/// A UIScreen whose button handlers set the inherited hideOnFocusLost before opening another
/// screen; OnFocus puts back the value captured in Setup.
/// </summary>
public class PVPHubPanel : UIScreen {
    public const string PREFAB_NAME = "frontEnd_pvp_hub";

    /// <summary>
    /// ScreenInfo key holding a MenuType. PushRoutine stores it in deepLinkJump, and
    /// DeeplinkSequence then opens the matching sub-screen once the intro tween ends.
    /// </summary>
    public const string INFO_DEEP_LINK_JUMP = "DeepLinkJump";    
	/// <summary>
	/// PlayerPrefs key that exists only while a tournament ID has been seen but the hub has not yet
	/// been opened for it; while it exists, the PVP badge is set to -1.
	/// </summary>
	public const string PVP_NEW_TOURNAMENT = "PVP_NEW_TOURNAMENT_START";
    /// <summary>
    /// PlayerPrefs key holding the tournament ID passed most recently to UpdateNewTournamentBubble,
    /// used to tell whether a later ID is new.
    /// </summary>
    public const string PVP_LAST_TOURNAMENT = "PVP_LAST_TOURNAMENT_START";

    [Header("PVP Hub Panel")]
	public Toggle[] Tabs = null;
    public LORNETIATextMeshProUGUI SeasonName, SeasonTimeLeft, LeagueName;
    public Image LeagueIcon, LeagueNameBG;
    public LORNETIATextMeshProUGUI RankPoint;
    public LORNETIATextMeshProUGUI WinStreakTimerText;
    
    public LORNETIATextMeshProUGUI UserNameText, UserFactionText;
    public Image FameFill;
    public LORNETIATextMeshProUGUI FameText;
    public LORNETIATextMeshProUGUI BattleLog1PlayerName;
    public LORNETIATextMeshProUGUI BattleLog1Trophy;
    public LORNETIATextMeshProUGUI BattleLog2PlayerName;
    public LORNETIATextMeshProUGUI BattleLog2Trophy;
    public GameObject LogNotificationObject;
    
    public GameObject LeagueTilePrefab, FameAwardPrefab;
    public GameObject[] FameAwardParents;
    public GameObject WinStreakTimerObject;
    public StackBubbleSpawner stackSpawner;
    
    /// <summary>
    /// True from the start of ShowWinStreak until the final streak tween calls
    /// SetWinStreakAnimEnded; Update will not start another reveal while it is set.
    /// </summary>
    private bool mWinStreakAnimating = false;
    /// <summary>
    /// Enables the win-streak reset countdown in Update; it is false while a reveal is playing and
    /// is set only when the reveal finishes.
    /// </summary>
    private bool mCheckingTimer = false;
    /// <summary>
    /// Set for the length of DoLeagueChange so that ShowWinStreak waits until the league tile has
    /// finished swapping.
    /// </summary>
    private bool mLeagueChangeAnimating = false;

    public Image BGArt;
    public LORNETIATextMeshProUGUI WinStreakText, LeagueChangeText;
    public Button SetDefenseButton, BattleButton;
    public GameObject SetDefAttract;
    public GameObject BattleAttract;        

    public GameObject leagueRoot;
    public float newLeaguePresentationWait = 2.0f;

    public UITweenController shiftFameBGTween;
    
    public float newLeagueTween1Length = 0.8f;
    public UITweenController newLeagueTween;

    public UITweenController WinStreakTweenPt1;
    public UITweenController WinStreakNumShowTween;
    public UITweenController WinStreakMaxShowTween;
    public UITweenController WinStreakZeroShowTween;
    public GameObject WinStreakParticleAttach;
    public GameObject WinStreakMaxParticlePrefab;
    public GameObject WinStreakZeroParticlePrefab;    
    
    /// <summary>
    /// Inspector value of hideOnFocusLost captured in Setup; OnFocus writes it back after the
    /// button handlers have changed it.
    /// </summary>
    private bool mDefaultHideOnFocusLost = false;
    /// <summary>
    /// Deep-link target for this push; reset to None once DeeplinkSequence has acted on it or when
    /// it points at the hub itself.
    /// </summary>
    private MenuType deepLinkJump = MenuType.None;
    /// <summary>
    /// True while a GET_PVP request started by GrabPVP(true) is outstanding; OnGetPVP or
    /// GrabPVP(false) clears it.
    /// </summary>
    private bool mIsGrabbingPVP = false;

    public Image[] DefensiveSSPortraits;
    public GameObject[] DefensiveSSNotSet;
    public LORNETIATextMeshProUGUI DefensiveTotalTalent;

    public Image[] DefensiveSSGemFocus;

    public Image[] OffensiveSSPortraits;
    public GameObject[] OffensiveSSNotSet;
    
    private const string PlayerPrefsCurLeagueName = "curLeagueName";
    private const string PlayerPrefsCurLeagueIcon = "curLeagueIcon";
    /// <summary>
    /// League tile instantiated once under leagueRoot and reused on every later PopulateHubPanel
    /// call.
    /// </summary>
    private PVPLeagueTileScript mLeagueTile = null;
    /// <summary>
    /// League that matches the player's current leagueID, or the "Unranked" entry when there is no
    /// player data; DoLeagueChange animates toward it.
    /// </summary>
    private PVPLeaderboardData mLeagueData = null;
    
    private List<FameAwardCellScript> fameMilestoneItems = new List<FameAwardCellScript>();     //The 2 or 3 milestone awards (and claim buttons) shown at the top of the screen.
    private Dictionary<int, MailData> pendingFameRewards = null;    //If the player has any non-claimed fame rewards, this is ALL of them.

    /// <summary>
    /// Inspector toggles polled by Update; each one runs a single debug league change and then
    /// turns itself off.
    /// </summary>
    public bool PlayDebugLeaguePromote;
    public bool PlayDebugLeagueDemote;

    /// <summary>
    /// Runs before any focus change, so it records the inspector setting before any button handler
    /// overwrites it.
    /// </summary>
    public override void Setup() {
        this.mDefaultHideOnFocusLost = this.hideOnFocusLost;
    }

    /// <summary>
    /// Steps run in order: refresh the tournament list if needed, load the background art, fetch
    /// the player's PVP data (enrolling and joining when it is missing), fetch the battle log,
    /// check that a tournament exists, and then populate the panel. Each server step must finish
    /// before the next one starts, because later steps read the caches the earlier ones fill.
    /// </summary>
    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info) {
        // Check if we have a current tournament loaded.
        bool refresh = false;
        PVPTournamentEntry tournament = ICMultiplayer.lastActiveTournamentEntry;
        if (tournament == null) {
            refresh = true;
        } else {
            double secondsLeftOfCurrentTournament = tournament.GetSecondsUntilTournamentEnd();
            // Zero seconds left means the cached tournament is over, so the list is refetched; a
            // tournament whose start and end times are equal is kept even at zero.
            if (secondsLeftOfCurrentTournament == 0.0 && (tournament.TournamentStartTime != tournament.TournamentEndTime)) {
                refresh = true;
            }
        }
        if (refresh) {
            // Refresh our tournament
            bool isGrabbingTournaments = true;
            TFServerOp getTournaments = Multiplayer.Multiplayer.GetTournaments(SessionManager.Instance.theSession, null);
            // Errors are ignored on purpose. The flag is cleared either way, so the coroutine
            // moves on and uses whatever lastActiveTournamentEntry now holds, which may be the
            // same entry as before or null.
            ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_TOURNAMENTS, delegate(ICMPMessageType message)
            {
                ICMessageResponse l = MisaFen.Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
                if (l != null && l.errorCode < 0)
                {
                    // Do nothing
                    // Fallback on any currently known tournaments we got in a previous call.
                }
                isGrabbingTournaments = false;
                return true;
            }, getTournaments);
            getTournaments.Execute();

            // isGrabbingTournaments is captured by the callback closure above, so this loop ends
            // in the frame after the response arrives.
            while (isGrabbingTournaments)
            {
                yield return null;
            }
            tournament = ICMultiplayer.lastActiveTournamentEntry;
            // The hub controller is updated only after a refetch; otherwise its ActiveTournament
            // is left as it was and is filled further down if it is null.
            MisaFen.Singleton<PVPHubController>.Instance.ActiveTournament = tournament;
        }
        // Set up our panel based on the tournament picked.
        if (BGArt != null && tournament != null)
        {
            string artName = tournament.BackgroundArt;
            if (!string.IsNullOrEmpty(artName))
            {
                LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(artName, this.BGArt, null, null, false, true, null, 0.5f);
            }
        }

        ICMultiplayer.Instance.onProcessGetPVP += OnGetPVP;
        bool success;
        bool isBlocked;
        {
            // GrabPVP(true) sends GET_PVP, and the loop waits until onProcessGetPVP calls
            // OnGetPVP, which clears mIsGrabbingPVP.
            GrabPVP(true);
            while (mIsGrabbingPVP) {
                yield return null;
            }
            // No player data means the player is not yet entered in this tournament. The code
            // saves a default defensive lineup, uploads it with SET_PVP, joins with
            // JOIN_TOURNAMENT and then fetches GET_PVP again.
            if (ICMultiplayer.lastTournamentPlayerData == null) {
                // Give us a default defensive lineup.  A special one defined by the Game Designers.
                PVPHubController.Instance.FillDefaultDefensive();
                // Talent total and serialized lineup are read after FillDefaultDefensive, so the
                // upload carries the default lineup it just stored in save data.
                int TotalTalent = PlayerInfoScript.Instance.SaveData.MultiplayerData.TotalTalentOfDefensiveSS;
                string defensiveLoadout = MPDebug.Instance.SerializeBots(PlayerInfoScript.Instance.SaveData.MultiplayerData.DefensiveSS);
                isBlocked = true;
                success = false;
                TFServerOp setPVP = Multiplayer.Multiplayer.SetPVPData(SessionManager.Instance.theSession, PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerPlayerName, defensiveLoadout, TotalTalent, null);
                ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.SET_PVP, delegate(ICMPMessageType message) {
                    ICMessageResponse l = MisaFen.Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
                    success = !(l == null || l.errorCode < 0);
                    isBlocked = false;
                    return true;
                }, setPVP);
                setPVP.Execute();
                while (isBlocked) {
                    yield return null;
                }

                // success is reset here, so only the JOIN_TOURNAMENT response decides whether
                // setup continues.
                isBlocked = true;
                success = false;
                TFServerOp joinTournament = Multiplayer.Multiplayer.JoinTournament(SessionManager.Instance.theSession, null);
                ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.JOIN_TOURNAMENT, delegate(ICMPMessageType message) {
                    ICMessageResponse l = MisaFen.Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
                    success = !(l == null || l.errorCode < 0);
                    isBlocked = false;
                    return true;
                }, joinTournament);
                joinTournament.Execute();
                while (isBlocked) {
                    yield return null;
                }

                // After a successful join the data is fetched again; if the cache is still empty,
                // the screen stops with an error popup instead of populating from null data.
                if (success) {
                    GrabPVP(true);
                    while (mIsGrabbingPVP) {
                        yield return null;
                    }
                    // Double-Check our PVPData has been set, so we don't encounter any segfaults down the road.
                    if (ICMultiplayer.lastTournamentPlayerData == null) {
                        SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!ERR_FAILED_GET_PVPDATA"), LORNETIALocalization.Get("!!ERR_CODE_111"), true);
                        LORNETIADebug.LogCriticalError("Failed to GET PVPDATA - Error code 111");
                        yield break;
                    }
                } else {
                    // Display an error
                    SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!ERR_FAILED_JOIN_TOURN"), LORNETIALocalization.Get("!!ERR_CODE_111"), true);
                    LORNETIADebug.LogCriticalError("Failed to Join Tournament - Error code 111");
                    yield break;
                }
            }

            // Battle log is always requested, but a failure does not stop the push;
            // PopulateHubPanel blanks the log rows when no entries exist.
            isBlocked = true;
            success = false;
            TFServerOp getBattleLog = Multiplayer.Multiplayer.GetBattleLog(SessionManager.Instance.theSession, null);
            ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_BATTLE_LOG, delegate(ICMPMessageType message) {
                // This is not required to proceed.
                ICMessageResponse l = MisaFen.Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
                success = !(l == null || l.errorCode < 0);
                isBlocked = false;
                return true;
            }, getBattleLog);
            getBattleLog.Execute();
            while (isBlocked) {
                yield return null;
            }
        }

        // Fills the controller's tournament from the cache when nothing set it earlier, and makes
        // that tournament's quest active together with its league.
        if (PVPHubController.Instance.ActiveTournament == null) {
            if (ICMultiplayer.lastActiveTournamentEntry != null) {
                PVPHubController.Instance.ActiveTournament = ICMultiplayer.lastActiveTournamentEntry;
                if (PVPHubController.Instance.ActiveTournament.Quest != null) {
                    PlayerInfoScript.Instance.StateData.SetActiveQuest(PVPHubController.Instance.ActiveTournament.Quest, PVPHubController.Instance.ActiveTournament.Quest.League);
                }
            }
        }
        // With no active tournament at this point there is nothing to show, so the screen closes
        // itself after the popup.
        if (ICMultiplayer.lastActiveTournamentEntry == null) {
            //Display an error
            string errTitle = LORNETIALocalization.Get("!!NO_ACTIVE_TOURN_TITLE");
            string errDesc = LORNETIALocalization.Get("!!NO_ACTIVE_TOURN_DESC");
            SimplePopupController.Instance.ShowMessage(errTitle, errDesc, true);
            this.CloseScreen();
            yield break;
        }

        if (MisaFen.Singleton<BottomMenuController>.Instance.CheckMenuStatus() == BottomMenuController.BottomMenuStatus.Show)
        {
            MisaFen.Singleton<BottomMenuController>.Instance.HideBottomMenuButtons();
        }
        
        // Runs only after every server step above, because it reads lastTournamentPlayerData and
        // the battle log without waiting.
        PopulateHubPanel();

        StartCoroutine(DoMilestoneRewards());
        // The deep link is read after PopulateHubPanel starts DeeplinkSequence; that coroutine
        // first waits 0.2 seconds, so by the time it reads the field the value is set.
        deepLinkJump = MenuType.None;
        if (info != null && info.KeyExists(INFO_DEEP_LINK_JUMP))
        {
            deepLinkJump = info.Get<MenuType>(INFO_DEEP_LINK_JUMP);
            // A link to the hub itself needs no further jump; only the dark panel is hidden,
            // leaving the input lock as it is.
            if (deepLinkJump == MenuType.PVPHub)
            {
                ICWaitIndicator.Instance.HideDarkPanelWithoutInputlock();
                deepLinkJump = MenuType.None;
            }
        }

        // Trigger the Leanplum interstitial for opening this screen.
        WPAnalyticsManager.Instance.TriggerInterstitialForLeanPlum("trigger.interstitial_pvp", string.Empty, string.Empty);
        yield return null;
    }
    
    /// <summary>
    /// Stops any pending GET_PVP wait and unsubscribes from onProcessGetPVP before the base pop
    /// runs.
    /// </summary>
    public override IEnumerator PopRoutine() {
        GrabPVP(false);

		yield return base.PopRoutine();
	}

    public override void PostPush() {
        base.PostPush();
    }

    /// <summary>
    /// Reloads the fame milestone tiles and the button highlight each time the hub regains focus,
    /// then restores the default focus-loss behaviour.
    /// </summary>
    public override void OnFocus() {
        base.OnFocus();
        RefreshFameMilestones();
        UpdateButtonAttract();
        hideOnFocusLost = mDefaultHideOnFocusLost;        
    }
    /// <summary>
    /// Calls ResetState on every milestone cell created by the last PopulateFameMilestones.
    /// </summary>
    public void ResetFameMilestoneStates() {
        foreach (FameAwardCellScript item in fameMilestoneItems) {
            item.ResetState();
        }
    }

    /// <summary>
    /// Stops the UpdateSeasonEndTimer loop at its next one-second check.
    /// </summary>
    void OnDisable() {
        this.mSeasonTimerOn = false;
    }

    /// <summary>
    /// Makes sure the onProcessGetPVP handler is removed when the panel is destroyed.
    /// </summary>
    void OnDestroy() {
        GrabPVP(false);
    }

    /// <summary>
    /// With grab true it sends one GET_PVP request unless one is already pending, so calling it
    /// every frame from Update sends only a single request. With grab false it only clears the flag
    /// and unsubscribes; it does not cancel a request already sent.
    /// </summary>
    private void GrabPVP(bool grab) {
        if (grab) {
            if (!mIsGrabbingPVP) {
                mIsGrabbingPVP = true;
                MisaFen.Singleton<ICMultiplayer>.Instance.onProcessGetPVP += OnGetPVP;

                TFServerOp req = Multiplayer.Multiplayer.GetPVPData(SessionManager.Instance.theSession, null);
                // A null callback is passed, so the completion is seen only through the
                // onProcessGetPVP event that calls OnGetPVP.
                MisaFen.Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_PVP, null, req);
                req.Execute();
            }
        }
        else {
            mIsGrabbingPVP = false;
            // Checked because this branch also runs from OnDestroy, when the multiplayer singleton
            // may no longer exist.
            if (ICMultiplayer.HasInstance) {
                MisaFen.Singleton<ICMultiplayer>.Instance.onProcessGetPVP -= OnGetPVP;
            }
        }
    }
    private void OnGetPVP() {        
        GrabPVP(false);
    }

    /// <summary>
    /// Replays a league change from a neighbour of the stored league. The index is clamped to at
    /// least 1 and at most count-1; for example, with 5 leagues and a stored index of 0 it becomes
    /// 1, newLbd is index 2 and checkLbd is index 0. DoLeagueChange decides promotion or demotion
    /// by comparing rank ranges with mLeagueData, not from this flag.
    /// </summary>
    private void DebugLeagueChangeSequence(bool promote) {
        PVPLeaderboardData oldLbd = PVPLeaderboardData.LoadFromPlayerPrefs();
        int oldLbdIndex = DataManager<PVPLeaderboardDataManager, PVPLeaderboardData>.Instance.GetIndex(oldLbd);
        oldLbdIndex = Mathf.Max(oldLbdIndex, 1);
        oldLbdIndex = Mathf.Min(oldLbdIndex, DataManager<PVPLeaderboardDataManager, PVPLeaderboardData>.Instance.GetDataCount() - 1);
        PVPLeaderboardData newLbd = DataManager<PVPLeaderboardDataManager, PVPLeaderboardData>.Instance.GetData(oldLbdIndex + 1);
        PVPLeaderboardData checkLbd = DataManager<PVPLeaderboardDataManager, PVPLeaderboardData>.Instance.GetData(oldLbdIndex - 1);
        if (promote) {
            StartCoroutine(DoLeagueChange(checkLbd));
        }
        else {
            StartCoroutine(DoLeagueChange(newLbd));
        }
    }

	/// <summary>
	/// Fills the static widgets from cached server data and starts the animated parts. It expects
	/// lastTournamentPlayerData to be loaded; PushRoutine calls it only after the fetches are done.
	/// </summary>
	public void PopulateHubPanel() 
	{
        // Opening the hub counts as seeing the new tournament, so its flag is removed and the
        // badge falls back to the unclaimed fame reward count.
        ClearNewTournamentBubble();

        // Points the canvas at the front-end UI camera so the screen renders with that camera.
        base.GetComponent<Canvas>().worldCamera = FrontEndCameraController.Instance.FrontEndUICam;

        if (UserNameText != null) {
            UserNameText.text = PlayerInfoScript.Instance.SaveData.PlayerData.Name;
        }

        // "Unranked" is the league ID used when the player has no tournament data.
        string targetId = ICMultiplayer.lastTournamentPlayerData != null ? ICMultiplayer.lastTournamentPlayerData.leagueID : "Unranked";
        mLeagueData = DataManager<PVPLeaderboardDataManager, PVPLeaderboardData>.Instance.GetData(targetId, true);

        // Populate leauge info
        if (LeagueName != null) {            
            LeagueName.text = LORNETIALocalization.Get(mLeagueData.LeagueName);
        }
        if (UserFactionText != null) {
            if (AllianceManager.Instance.PlayerAlliance.hasRealAllianceName()) {
                UserFactionText.text = AllianceManager.Instance.PlayerAlliance.Name;
            }
            else {
                UserFactionText.text = LORNETIALocalization.Get("!!FACTION_NOT_IN_FACTION");  // "No Faction";
            }
        }
        if (LeagueIcon != null) {
            LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(mLeagueData.IconTexture, LeagueIcon, null, null, false, true, null, 0.5f);
        }
        if (LeagueNameBG != null) {
            LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(mLeagueData.GemTexture, LeagueNameBG, null, null, false, true, null, 0.5f);
        }
        if (mLeagueTile == null && leagueRoot && LeagueTilePrefab) {
            GameObject obj = leagueRoot.InstantiateAsChild(LeagueTilePrefab);
            mLeagueTile = obj.GetComponent<PVPLeagueTileScript>();
        }
        // Compares the league saved in PlayerPrefs with the current one: if none is saved it
        // stores the current league, if they match it populates normally, and if they differ it
        // animates the change.
        if (mLeagueTile) {
            PVPLeaderboardData lbd = PVPLeaderboardData.LoadFromPlayerPrefs();
            if (lbd == null || string.IsNullOrEmpty(lbd.ID)) {
                // Set the league data for the first time.
                PVPLeaderboardData.SaveToPlayerPrefs(mLeagueData);
                mLeagueTile.Populate(mLeagueData);
                mLeagueTile.LeaderboardButtonSetVisible(true);
                mLeagueTile.PrizesButtonSetEnabled(true);
                UpdateLeaderboardPrizes();
            }
            else if (lbd.ID != mLeagueData.ID) {
                PVPLeaderboardData.SaveToPlayerPrefs(mLeagueData);
                StartCoroutine(DoLeagueChange(lbd));
            }
            else {
                mLeagueTile.Populate(mLeagueData);
                mLeagueTile.LeaderboardButtonSetVisible(true);
                mLeagueTile.PrizesButtonSetEnabled(true);
                UpdateLeaderboardPrizes();
            }
        }

        // Starts the win-streak reveal, which waits for the intro tween, any slide show and any
        // league change before it plays.
        StartCoroutine(ShowWinStreak());

        if (ICMultiplayer.lastTournamentPlayerData != null)
        {
            RankPoint.text = ICMultiplayer.lastTournamentPlayerData.rankpoint.ToString();
        }

        // Measure of player's progress to the next milestone reward       
        PVPMilestoneRewardData mileReward = ICMultiplayer.lastActiveTournamentEntry != null ? ICMultiplayer.lastActiveTournamentEntry.MilestoneReward : DataManager<PVPMilestoneRewardDataManager, PVPMilestoneRewardData>.Instance.GetData(0);
        PVPMilestoneEntry nextEntry = null;
        if (ICMultiplayer.lastTournamentPlayerData != null && mileReward != null) {
            nextEntry = mileReward.GetNextMilestoneEntry(ICMultiplayer.lastTournamentPlayerData.fame);
        }        
        PVPMilestoneEntry lastEntry = mileReward.GetLastMilestoneEntry(ICMultiplayer.lastTournamentPlayerData.fame);
        if (nextEntry != null) {
            // The bar measures fame gained since the last milestone passed, against the gap to the
            // next one. For example, last 100, next 250 and fame 180 give goal 150 and progress
            // 80, a fill of about 0.53. With no milestone passed yet, next 100 and fame 40 give
            // 0.4. The label shows total fame.
            int goal = lastEntry != null ? nextEntry.FamePointRequired - lastEntry.FamePointRequired : nextEntry.FamePointRequired;
            int progress = lastEntry != null ? ICMultiplayer.lastTournamentPlayerData.fame - lastEntry.FamePointRequired : ICMultiplayer.lastTournamentPlayerData.fame;
            if (FameText != null)
            {
                FameText.text = ICMultiplayer.lastTournamentPlayerData.fame.ToString();
            }
            if (FameFill != null) {
				FameFill.fillAmount = progress / (float)(goal);
			}
		}
		else
		{
            if (FameText != null)
            {
                FameText.text = ICMultiplayer.lastTournamentPlayerData.fame.ToString();
            }
            if (FameFill != null) {
				FameFill.fillAmount = 1.0f;
			}
		}

        // Only the two most recent entries are shown; a missing entry, a null entry or a missing
        // log leaves its row blank so that stale names from an earlier visit are cleared.
        WPBattleLog battleLog = PVPHubController.Instance.BattleLog;
        if (battleLog != null && battleLog.Entries != null)
        {
            if (battleLog.Entries.Count >= 1 && battleLog.Entries[0] != null)
            {
                if (BattleLog1PlayerName != null)
                {
                    BattleLog1PlayerName.text = battleLog.Entries[0].opponent.playerName;
                }
                if (BattleLog1Trophy != null)
                {
                    BattleLog1Trophy.text = battleLog.Entries[0].opponentrankpoint.ToString();
                }
            }
            else
            {
                if (BattleLog1PlayerName != null)
                {
                    BattleLog1PlayerName.text = string.Empty;
                }
                if (BattleLog1Trophy != null)
                {
                    BattleLog1Trophy.text = string.Empty;
                }
            }
            if (battleLog.Entries.Count >= 2 && battleLog.Entries[1] != null)
            {
                if (BattleLog2PlayerName != null)
                {
                    BattleLog2PlayerName.text = battleLog.Entries[1].opponent.playerName;
                }
                if (BattleLog2Trophy != null)
                {
                    BattleLog2Trophy.text = battleLog.Entries[1].opponentrankpoint.ToString();
                }
            }
            else
            {
                if (BattleLog2PlayerName != null)
                {
                    BattleLog2PlayerName.text = string.Empty;
                }
                if (BattleLog2Trophy != null)
                {
                    BattleLog2Trophy.text = string.Empty;
                }
            }
        }
        else
        {
            if (BattleLog1PlayerName != null)
            {
                BattleLog1PlayerName.text = string.Empty;
            }
            if (BattleLog1Trophy != null)
            {
                BattleLog1Trophy.text = string.Empty;
            }
            if (BattleLog2PlayerName != null)
            {
                BattleLog2PlayerName.text = string.Empty;
            }
            if (BattleLog2Trophy != null)
            {
                BattleLog2Trophy.text = string.Empty;
            }
        }
        
        // The countdown runs only when a label exists; OnDisable ends the loop by clearing
        // mSeasonTimerOn.
        if (SeasonTimeLeft != null) {
            this.mSeasonTimerOn = true;
            StartCoroutine("UpdateSeasonEndTimer");
        }
        UpdateButtonAttract();
        StartCoroutine("DeeplinkSequence");
	}

    /// <summary>
    /// Reveals the win streak once the screen has settled. It waits for GET_PVP, the intro tween,
    /// any slide show and any league change, then 1 second, then the first tween, and then plays
    /// one of three endings. With timerReset the streak is shown as 0 whatever the server value is;
    /// Update uses this when the reset time has passed.
    /// </summary>
    IEnumerator ShowWinStreak(bool timerReset = false) {
        while (mIsGrabbingPVP) {
            yield return null;
        }
        mWinStreakAnimating = true;
        // Turning the countdown off during the reveal keeps Update from seeing the blank label as
        // expired and starting another reveal.
        mCheckingTimer = false;

        int maxWinStreak = DataManager<PVPConfigDataManager, DummyData>.Instance.maxWinStreak;
        int winStreak = 0;
        if (ICMultiplayer.lastTournamentPlayerData != null && !timerReset) {
            winStreak = ICMultiplayer.lastTournamentPlayerData.winStreak;
        }
        // A space rather than "0" is used while hidden; Update treats "0" as already reset.
        WinStreakText.text = " ";
        // One frame is skipped before polling, presumably so that the tween counts as playing once
        // it has started.
        if (IntroTween) {
            yield return null;
            while (IntroTween.AnyTweenPlaying()) {
                yield return null;
            }
        }
        while (SlideShowController.Instance != null && SlideShowController.Instance.IsNowShowing) {
            yield return null;
        }
        while (mLeagueChangeAnimating) {
            yield return null;
        }
        yield return new WaitForSeconds(1.0f);
        WinStreakTweenPt1.Play();
        while (WinStreakTweenPt1.AnyTweenPlaying()) {
            yield return null;
        }

        // Example with maxWinStreak 5: a streak of 3 shows "3" and the number tween, 5 or more
        // shows the localized max text with "!" and the max tween, and 0 shows "0" and the zero
        // tween.
        if (winStreak < maxWinStreak) {
            WinStreakText.text = winStreak.ToString();
        }
        else {
            WinStreakText.text = LORNETIALocalization.Get("!!MAX") + "!";
        }
        if (winStreak == 0) {
            WinStreakZeroShowTween.PlayWithCallback(SetWinStreakAnimEnded, true);
        }
        else if (winStreak >= maxWinStreak) {
            WinStreakMaxShowTween.PlayWithCallback(SetWinStreakAnimEnded, true);
        }
        else {
            WinStreakNumShowTween.PlayWithCallback(SetWinStreakAnimEnded, true);
        }
    }
    /// <summary>
    /// Called when the chosen ending tween finishes; the reset countdown in Update starts only from
    /// this point.
    /// </summary>
    private void SetWinStreakAnimEnded() {
        mWinStreakAnimating = false;
        mCheckingTimer = true;
    }

    /// <summary>
    /// When FetchMailboxNow returns false, no callback is awaited and the PVP mailbox is used as it
    /// stands; otherwise RewardsFetchCallback fills the tiles when the fetch completes.
    /// </summary>
    public void RefreshFameMilestones() {
        Mailbox mbPvP = MailManager.Instance.GetMailBox("PVP");
        if (!MailManager.Instance.FetchMailboxNow(mbPvP, new MessageCallback(this.RewardsFetchCallback))) {
            PopulateFameMilestones(mbPvP);
        }        
    }

    private void RewardsFetchCallback(bool success, Dictionary<string, object> dict) {
        if (success) {
            PopulateFameMilestones(MailManager.Instance.GetMailBox("PVP"));
        }
        else {
            // A failed fetch passes a null mailbox, which is treated as having no pending rewards,
            // so only upcoming milestones are shown.
            PopulateFameMilestones(null);
        }
    }

    /// <summary>
    /// Waits until leagueRoot is active in the hierarchy before building the milestone tiles.
    /// </summary>
    IEnumerator DoMilestoneRewards() {
        while (!leagueRoot.activeInHierarchy) {
            yield return null;
        }
        RefreshFameMilestones();
    }

    /// <summary>
    /// Plays the league-change presentation: show the old league with its buttons off, wait for any
    /// slide show, hold input for newLeaguePresentationWait seconds, wait for the intro tween, hide
    /// the old tile, then fill the tile with mLeagueData, restore the buttons and show it.
    /// mLeagueData must already hold the new league when this starts.
    /// </summary>
    IEnumerator DoLeagueChange(PVPLeaderboardData prevLeagueData) {
        this.mLeagueChangeAnimating = true;
        mLeagueTile.Populate(prevLeagueData);
        mLeagueTile.LeaderboardButtonSetVisible(false);
        mLeagueTile.PrizesButtonSetEnabled(false);

        // Wait for flash card to finish showing
        bool wait = true;
        while (wait) {
            if (!SlideShowController.HasInstance) {
                wait = false;
            }
            else if (!SlideShowController.Instance.IsNowShowing) {
                wait = false;
            }
            else {
                yield return null;
            }
        }

        // Input is locked only during the fixed presentation wait and is unlocked before the tween
        // waits that follow.
        InputLock.Lock();
        yield return new WaitForSeconds(newLeaguePresentationWait);
        InputLock.Unlock();
        if (IntroTween) {
            yield return null;
            while (IntroTween.AnyTweenPlaying()) {
                yield return null;
            }
        }
        // A higher range start means promotion. For example, a previous start of 1000 and a new
        // start of 1500 give isPromotion true and the league-up text.
        bool isPromotion = prevLeagueData.RankPointRangeStart < mLeagueData.RankPointRangeStart;
        
        yield return new WaitForSeconds(1.0f);
        mLeagueTile.Hide(isPromotion);
        // Waits for the length of the hide tween set in the inspector before the tile's content is
        // swapped.
        yield return new WaitForSeconds(newLeagueTween1Length);
        if (LeagueChangeText != null) {
            LeagueChangeText.text = (isPromotion) ? LORNETIALocalization.Get("!!PVP_LEAGUE_UP") : LORNETIALocalization.Get("!!PVP_LEAGUE_DOWN");
        }
        if (newLeagueTween != null) {
            newLeagueTween.Play();
        }
        mLeagueTile.Populate(mLeagueData);
        mLeagueTile.LeaderboardButtonSetVisible(true);
        mLeagueTile.PrizesButtonSetEnabled(true);
        UpdateLeaderboardPrizes();
        // Show receives the inverse of the flag passed to Hide.
        mLeagueTile.Show(!isPromotion);
        yield return null;
        // Clearing the flag releases any ShowWinStreak coroutine waiting for the league change.
        this.mLeagueChangeAnimating = false;
    }

    /// <summary>
    /// Finds the reward list for the player's league by scanning the active tournament's
    /// leaderboard entries. The last entry that matches wins, and index 0 is used when none
    /// matches; for example, with entries A, B, C and league B the index is 1. It needs
    /// ActiveTournament, player data and mLeagueTile to be set.
    /// </summary>
    private void UpdateLeaderboardPrizes() {
        int listIndex = 0;
        int counter = 0;
        foreach (PVPLeaderboardEntry entry in PVPHubController.Instance.ActiveTournament.LeaderboardReward.LeaderboardEntries) {
            if (entry.LeaderboardID == ICMultiplayer.lastTournamentPlayerData.leagueID) {
                listIndex = counter;
            }
            counter++;
        }
        mLeagueTile.PopulateRewards(PVPHubController.Instance.ActiveTournament.LeaderboardReward.LeaderboardEntries[listIndex].RewardEntries);
    }

    /// <summary>
    /// Comparison that sorts pending fame thresholds in ascending order.
    /// </summary>
    private int FameRequired(int left, int right) {
        return left.CompareTo(right);
    }

    /// <summary>
    /// Rebuilds the milestone tiles from the PVP mailbox. Pending rewards are mails for the current
    /// tournament that are unclaimed and not leaderboard rewards, keyed by their fame_req value.
    /// With none pending, the next milestone and the ones after it are shown; otherwise the pending
    /// milestones come first, with claim data attached, and upcoming milestones fill the remaining
    /// slots.
    /// </summary>
    private void PopulateFameMilestones(Mailbox mailbox) {
        PVPTournamentEntry tourn = ICMultiplayer.lastActiveTournamentEntry;
        int curFame = ICMultiplayer.lastTournamentPlayerData.fame;

        //Which 2 or 3 milestones should we show on the screen?
        PVPMilestoneRewardData mileReward = tourn != null ? tourn.MilestoneReward : DataManager<PVPMilestoneRewardDataManager, PVPMilestoneRewardData>.Instance.GetData(0);
        PVPMilestoneEntry nextEntry = mileReward.GetNextMilestoneEntry(curFame);

        //Are there any unclaimed rewards?
        StringBuilder sb = new StringBuilder().Append("SCS: PVP Rewards");
        // Replaced on every call, so it always holds only the rewards from this pass.
        pendingFameRewards = new Dictionary<int, MailData>();
        List<int> pendingFameRewardList = new List<int>();
        if (mailbox != null) {
            sb.Append(" -- Count: ").Append(mailbox.List.Count);
            foreach (MailData mail in mailbox.List)
            {
                bool currentTournament = false;
                // Mail counts for the current tournament only when its "tourney" value equals the
                // cached tournament ID; mail without that key is skipped.
                if (mail.CustomData.ContainsKey("tourney")) {
                    currentTournament = (string)mail.CustomData["tourney"] == tourn.TournamentID;
                }

                bool leaderboardReward = (string)mail.CustomData["notify_id"] == "LeaderboardReward";

                sb.Append("\n").Append(mail.Subject);
                sb.Append(" ; Claimed").Append(mail.IsClaimed);
                sb.Append(" ; Current Tournament: ").Append(currentTournament);
                // Duplicate fame_req values keep the first mail found; later ones are not shown.
                if (currentTournament && !mail.IsClaimed && !leaderboardReward) {
                    int fameReq = Convert.ToInt32((string)mail.CustomData["fame_req"]);
                    if (!pendingFameRewards.ContainsKey(fameReq)) {
                        pendingFameRewards.Add(fameReq, mail);
                        pendingFameRewardList.Add(fameReq);
                    }
                }
            }
        }
        else {
            sb.Append("No Mailbox!");
        }
        // Sorted so that the i-th pending value pairs with the i-th pending milestone matched
        // below, which holds when MilestoneEntries are in ascending fame order.
        pendingFameRewardList.Sort(this.FameRequired);

        const int maxNumAwardsToShow = 3;
        PVPMilestoneEntry[] awardsToShow = new PVPMilestoneEntry[maxNumAwardsToShow];
        //This code path is for users with NO unclaimed fame awards - they just have tier awards.
        if (pendingFameRewards.Count <= 0) {
            int counter = 0;
            foreach (PVPMilestoneEntry item in tourn.MilestoneReward.MilestoneEntries) {
                if (counter > 0 || item == nextEntry) { //Find the 3 cells that will be shown, and save them to the awardsToShow array...
                    awardsToShow[counter] = item;
                    counter++;
                }
                if (counter >= awardsToShow.Length) {
                    break;
                }
            }

            fameMilestoneItems = new List<FameAwardCellScript>();

            for (int i = 0; i < FameAwardParents.Length; i++) {
                GameObject parentGo = FameAwardParents[i];
                parentGo.transform.DestroyAllChildren();
                if (awardsToShow[i] != null) {
                    GameObject go = parentGo.InstantiateAsChild(FameAwardPrefab);
                    go.SetActive(true);
                    go.transform.localPosition = new Vector3(0f, 0f, 0f);

                    FameAwardCellScript awardItem = go.GetComponent<FameAwardCellScript>();
                    // The two booleans mark the first and the last of the three slots, so the cell
                    // can style the ends of the row.
                    awardItem.Populate(awardsToShow[i], i == 0, i == (maxNumAwardsToShow - 1), true, null);
                    awardItem.onClickAwards += OnClickFameAwards;
                    fameMilestoneItems.Add(awardItem);
                }
            }
        }
        else { //2 or 3 unclaimed awards (and the rest of the awards are tier awards).
            int numFameAwardsToShow = 0;
            int realWorldIndex = 0;
            int tierWorldIndex = 0;
            PVPMilestoneEntry[] fameAwardEntries = new PVPMilestoneEntry[maxNumAwardsToShow];
            PVPMilestoneEntry[] tierAwardEntries = new PVPMilestoneEntry[maxNumAwardsToShow];
            foreach (PVPMilestoneEntry item in tourn.MilestoneReward.MilestoneEntries) {
                if (pendingFameRewards.ContainsKey(item.FamePointRequired)) { //This tile has an unclaimed fame reward for you!
                    fameAwardEntries[numFameAwardsToShow] = item;
                    ++numFameAwardsToShow;
                }
                if (realWorldIndex > 0 || item == nextEntry) {    //Find the 3 cells that will be shown, and save them to the awardsToShow array...
                    tierAwardEntries[realWorldIndex] = item;
                    ++realWorldIndex;
                }
                // Scanning stops as soon as either array holds three entries.
                if ((realWorldIndex >= tierAwardEntries.Length) || (numFameAwardsToShow >= fameAwardEntries.Length)) {
                    break;
                }
            }

            fameMilestoneItems = new List<FameAwardCellScript>();
            for (int i = 0; i < FameAwardParents.Length; i++) {
                GameObject parentGo = FameAwardParents[i];
                parentGo.transform.DestroyAllChildren();
                // Every parent gets a cell on this path, even when there is no entry left to
                // populate it with.
                GameObject go = parentGo.InstantiateAsChild(FameAwardPrefab);
                go.SetActive(true);
                go.transform.localPosition = new Vector3(0f, 0f, 0f);

                FameAwardCellScript awardItem = go.GetComponent<FameAwardCellScript>();
                awardItem.onClickAwards += OnClickFameAwards;
                if (i < numFameAwardsToShow) {
                    // Reads pendingFameRewardList[i], so it depends on the ascending sort above to
                    // attach the right mail to each milestone.
                    awardItem.Populate(fameAwardEntries[i], i == 0, i == (maxNumAwardsToShow - 1), true, pendingFameRewards[pendingFameRewardList[i]]);
                }
                else {
                    // Example with two pending tiles: slot 2 gets tierAwardEntries[0], the first
                    // upcoming milestone.
                    int tierAwardIndex = i - numFameAwardsToShow;
                    if (tierAwardIndex < tierAwardEntries.Length) {
                        awardItem.Populate(tierAwardEntries[tierAwardIndex], i == 0, i == (maxNumAwardsToShow - 1), true, null);
                    }
                }
                fameMilestoneItems.Add(awardItem);
            }
        }
    }

    /// <summary>
    /// Play the tween animation that shifts the fame awards. Called as a prelude before refreshing fame milestones after claiming some rewards.
    /// </summary>
    public void PlayClaimTweens() {
        if (fameMilestoneItems.Count > 0) {
            if (fameMilestoneItems[0] != null) {
                fameMilestoneItems[0].ShiftPositionTween.Play();
            }
            if (fameMilestoneItems.Count > 1 && fameMilestoneItems[1] != null) {
                fameMilestoneItems[1].ShiftPositionTween.Play();
            }
            if (fameMilestoneItems.Count > 2 && fameMilestoneItems[2] != null) {
                // The refresh is chained to the end of the third tile's tween, so with fewer than
                // three tiles this method does not rebuild them.
                fameMilestoneItems[2].ShiftPositionTween.PlayWithCallback(this.RefreshFameMilestones, true);
            }
            if (shiftFameBGTween != null) {
                shiftFameBGTween.Play();
            }
        }
    }

    /// <summary>
    /// Opens the same lineup screen as the offensive button, with an isDefensive flag in its
    /// ScreenInfo.
    /// </summary>
    public void OnClickDefensiveSS() {
        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add("isDefensive", true);

        MisaFen.Singleton<UIManager>.Instance.QueuePush("frontEnd_pvp_offensive", info);
	}

    public void OnClickBattleLog() {
        // Battle log and leaderboard set hideOnFocusLost to true, while the reward screens and the
        // rules set it to false; OnFocus restores the default when the hub comes back.
        hideOnFocusLost = true;
        MisaFen.Singleton<PVPHubController>.Instance.OnClickBattleLog();
    }

    public void OnClickLeaderboard(bool deepLink = false) {
        hideOnFocusLost = true;
        MisaFen.Singleton<PVPHubController>.Instance.OnClickLeaderboard(deepLink);
    }

    public void OnClickLeaderboardReward(bool deepLink = false) {
        hideOnFocusLost = false;
        MisaFen.Singleton<PVPHubController>.Instance.OnClickLeaderboardReward(deepLink);
    }

    public void OnClickFameReward(bool deepLink = false) {
        hideOnFocusLost = false;
        MisaFen.Singleton<PVPHubController>.Instance.OnClickFameReward(deepLink);
    }

    public void OnClickRewardTile(RewardEntry entry) {
        hideOnFocusLost = false;
        MisaFen.Singleton<PVPHubController>.Instance.OnClickRewardTile(entry);
    }

	/// <summary>
	/// Parameterless overload, for a button, that opens the offensive screen without a deep link.
	/// </summary>
	public void OnClickOffensiveSS() {
        OnClickOffensiveSS(false);
	}

	/// <summary>
	/// Used by the tournament-ended popup to close the hub once the popup's button is pressed.
	/// </summary>
	private void TournamentEndCallback()
	{
		OnClickBack(false);
	}

	/// <summary>
	/// Opens the offensive lineup screen, but only while the tournament is running and the first
	/// two defensive slots are filled. A missing tournament leaves res at 0, which gives the
	/// tournament-ended popup; fewer than two slots or a null slot gives the set-defense reminder.
	/// </summary>
	public void OnClickOffensiveSS(bool deepLink) {
		string errTitle = LORNETIALocalization.Get("!!PVP_DEFENSESET");
		string errDesc = LORNETIALocalization.Get("!!PVP_SET_DEFENSE_REMINDER");

        PVPTournamentEntry tournament = ICMultiplayer.lastActiveTournamentEntry;
		double res = 0.0;
		if (tournament != null)
		{
			res = tournament.GetSecondsUntilTournamentEnd();
		}
		if (res <= 0.0)
		{
			errTitle = LORNETIALocalization.Get("!!TOURNAMENT_END");
			errDesc = LORNETIALocalization.Get("!!TOURNAMENT_END_BODY");
            SimplePopupController.Instance.ShowMessage(errTitle, errDesc, new SimplePopupController.PopupButtonCallback(this.TournamentEndCallback), SimplePopupController.PopupPriority.Normal, false);
			return;
		}

        List<WrestlerItem> wrestlersInDefensiveSS = new List<WrestlerItem>(PlayerInfoScript.Instance.SaveData.MultiplayerData.DefensiveSS);
        if (wrestlersInDefensiveSS.Count < 2)
        {
			SimplePopupController.Instance.ShowMessage(errTitle, errDesc);
			return;
		}
		if (wrestlersInDefensiveSS[0] == null || wrestlersInDefensiveSS[1] == null)
		{
			SimplePopupController.Instance.ShowMessage(errTitle, errDesc);
			return;
		}

        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        // A deep link asks the offensive screen to continue to the VS screen; otherwise None is
        // passed.
        info.Add(PVPHubPanel.INFO_DEEP_LINK_JUMP, deepLink ? MenuType.PVPVSScreen : MenuType.None);
        MisaFen.Singleton<UIManager>.Instance.QueuePush("frontEnd_pvp_offensive", info);
	}

    public void OnClickTournamentRules() {
        hideOnFocusLost = false;
        MisaFen.Singleton<UIManager>.Instance.QueuePush("frontEnd_pvp_tournament_rules", null);
    }

    public void OnClickBack(bool doNotShow = false) 
	{
        CloseScreen();
	}

    private void OnClickFameAwards()
    {
        hideOnFocusLost = false;
    }

	public void OnClickLeaderboards() {
        MisaFen.Singleton<PVPHubController>.Instance.OnClickLeaderboard(false);
    }    

    /// <summary>
    /// Win-streak countdown, plus one-shot debug triggers. resetTime is compared with Unix seconds;
    /// for example, a reset of 1,000,600 at 1,000,000 gives deltaT 600 and a countdown label. Once
    /// the time has passed and the label is not "0", the streak is replayed as zero and GET_PVP is
    /// requested. mIsGrabbingPVP in the outer check stops this from repeating until the response
    /// arrives, and the "0" label then stops it for good.
    /// </summary>
    protected void Update() {   

        if (WinStreakTimerText != null && !mIsGrabbingPVP && mCheckingTimer) {
            uint n = MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp();
            int resetTime = (ICMultiplayer.lastTournamentPlayerData == null) ? 0 : ICMultiplayer.lastTournamentPlayerData.winStreakResetTime;
            int deltaT = resetTime - (int)n;
            // A resetTime of 0 or less, including the case of no player data, goes to the expired
            // branch.
            if (deltaT > 0 && resetTime > 0) {                
                WinStreakTimerText.text = LORNETIALocalization.Get("!!PVP_WIN_STREAK_TIMER_HELP") + ": \n" + PlayerInfoScript.BuildSeasonDaysString(deltaT);
            }
            else if (WinStreakText.text != "0") {
                if (!mWinStreakAnimating) {
                    StartCoroutine(ShowWinStreak(true));
                }
                WinStreakTimerText.text = LORNETIALocalization.Get("!!PVP_WIN_STREAK_ZERO_HELP");
                GrabPVP(true);
            }
        }

        if (PlayDebugLeagueDemote) {
            DebugLeagueChangeSequence(false);
            PlayDebugLeagueDemote = false;
        }
        if (PlayDebugLeaguePromote) {
            DebugLeagueChangeSequence(true);
            PlayDebugLeaguePromote = false;
        }
    }

    /// <summary>
    /// Three or more defensive slots highlight the battle button; fewer highlight the set-defense
    /// button.
    /// </summary>
    private void UpdateButtonAttract() {
        List<WrestlerItem> wrestlersInDefensiveSS = new List<WrestlerItem>(PlayerInfoScript.Instance.SaveData.MultiplayerData.DefensiveSS);
        BattleAttract.SetActive(wrestlersInDefensiveSS.Count >= 3);
        SetDefAttract.SetActive(wrestlersInDefensiveSS.Count < 3);
    }

    private bool mSeasonTimerOn = false;
    /// <summary>
    /// Refreshes the season name and remaining time once a second for as long as mSeasonTimerOn
    /// stays true; a value of 0 or less shows the ended text.
    /// </summary>
    public IEnumerator UpdateSeasonEndTimer() {
        while (mSeasonTimerOn) {            
            if (PVPHubController.Instance.ActiveTournament != null) {
                int endSec = PVPHubController.Instance.SecondsUntilTournamentEnd(PVPHubController.Instance.ActiveTournament);
                string str = (endSec <= 0) ? LORNETIALocalization.Get("!!ENDED") : PlayerInfoScript.BuildSeasonDaysString(endSec);
                SeasonTimeLeft.text = str;
                
                if (SeasonName != null) {
                    SeasonName.text = LORNETIALocalization.Get(PVPHubController.Instance.ActiveTournament.SeasonName);
                }
            }
            yield return new WaitForSeconds(1.0f);
        }
    }

    /// <summary>
    /// The short delay lets PushRoutine store deepLinkJump after PopulateHubPanel starts this
    /// coroutine. The jump waits for the intro tween and happens once; deepLinkJump is then
    /// cleared.
    /// </summary>
    public IEnumerator DeeplinkSequence() {
        yield return new WaitForSeconds(0.2f);
        if (deepLinkJump != MenuType.None) {
            while (IntroTween.AnyTweenPlaying()) {
                yield return null;
            }
            switch (deepLinkJump) {
                case MenuType.PVPMilestoneReward:
                    OnClickFameReward(true);
                break;
                case MenuType.PVPLeaderboard:
                    OnClickLeaderboard(true);
                break;
                case MenuType.PVPLeaderboardReward:
                    OnClickLeaderboardReward(true);
                break;
                case MenuType.PVPBattleLog:
                    OnClickBattleLog();
                break;
                case MenuType.PVPVSScreen: 
                    OnClickOffensiveSS(true);
                break;

            }
            deepLinkJump = MenuType.None;
        }
    }

    /// <summary>
    /// Each call adds a new particle instance under the attach point; nothing here removes it.
    /// </summary>
    public void TriggerWinMaxParticle() {
        if (WinStreakMaxParticlePrefab != null && WinStreakParticleAttach != null) {
            WinStreakParticleAttach.transform.InstantiateAsChild(WinStreakMaxParticlePrefab);
        }
    }
    public void TriggerWinZeroParticle() {
        if (WinStreakZeroParticlePrefab != null && WinStreakParticleAttach != null) {
            WinStreakParticleAttach.transform.InstantiateAsChild(WinStreakZeroParticlePrefab);
        }
    }

    /// <summary>
    /// Records the tournament ID and sets the PVP badge. An ID that differs from the stored last
    /// ID, or the first non-empty ID ever seen, sets the new-tournament key; for example, a last ID
    /// of T1 and an incoming T2 store T2 as new. The badge is -1 while that key exists, and
    /// otherwise shows the count of unclaimed fame rewards.
    /// </summary>
    public static void UpdateNewTournamentBubble(string _tournament_id) {        
        if (PlayerPrefs.HasKey(PVP_LAST_TOURNAMENT)) {
            string oldTournamentID = PlayerPrefs.GetString(PVP_LAST_TOURNAMENT);
            if (oldTournamentID != _tournament_id) {
                if (!string.IsNullOrEmpty(_tournament_id)) {
                    //This is the first time we have seen this tournament
                    PlayerPrefs.SetString(PVP_NEW_TOURNAMENT, _tournament_id);
                }
            }
        }
        else if (!string.IsNullOrEmpty(_tournament_id)) {
            //This is the first time we have seen this tournament
            PlayerPrefs.SetString(PVP_NEW_TOURNAMENT, _tournament_id);
        }

        // Stored on every call, so passing the same ID again later leaves the new-tournament key
        // as it is.
        PlayerPrefs.SetString(PVP_LAST_TOURNAMENT, _tournament_id);

        // The badge is set only if the stack counter exists; the PlayerPrefs keys are updated
        // either way.
        if (StackCountManager.HasInstance)
        {
            if (PlayerPrefs.HasKey(PVP_NEW_TOURNAMENT))
            {
                StackCountManager.Instance.Set(StackCountType.Stack_PVP, -1);
            }
            else
            {
                StackCountManager.Instance.Set(StackCountType.Stack_PVP, MailManager.Instance.GetUnclaimedFameRewards());
            }
        }
    }

    /// <summary>
    /// Removes the new-tournament key, then replays the stored last ID through
    /// UpdateNewTournamentBubble. Because that ID matches, no new key is set, and the badge falls
    /// back to the unclaimed fame reward count.
    /// </summary>
    public static void ClearNewTournamentBubble() {        
        PlayerPrefs.DeleteKey(PVP_NEW_TOURNAMENT);
        string lastT = null;
        if (PlayerPrefs.HasKey(PVP_LAST_TOURNAMENT)) {
            lastT = PlayerPrefs.GetString(PVP_LAST_TOURNAMENT);
        }
        PVPHubPanel.UpdateNewTournamentBubble(lastT);
    }
}
