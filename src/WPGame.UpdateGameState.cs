/*
 * Advances the battle's state machine by one step on each call, reading mGameState and switching
 * it through SetGameState. A match runs from data and level loading, through the wrestler entrance
 * and intro, into alternating P1 and P2 turns, and on to defeat, tag switching, the post-win
 * health countdown and victory. Many branches set the Idle state, which has no case in the switch,
 * and hand a callback to a HUD, camera or puzzle call, so nothing advances until that callback
 * fires. Turn branches share the wasInLadderState, wasPinned and wasInSubmission flags, the match
 * list and the combo count with CalculateDamage and the AnimationDone handlers.
 */
using UnityEngine;
using System.Linq;
using MisaFen;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using JsonFx.Json;

public partial class WPGame : Singleton<WPGame>
{
    void UpdateGameState()
    {
        // While tutorialPause is set, every state freezes, including timers decremented below with
        // Time.deltaTime, because nothing in the switch runs.
        if (tutorialPause) return;
        switch (mGameState)
        {
            case GameState.LoadingData:
                // Polled on each call until both the session and the player info report ready;
                // legal boosts are refreshed once, just before the level starts loading.
                if (Singleton<SessionManager>.Instance.IsReady() && Singleton<PlayerInfoScript>.Instance.IsInitialized)
                {
                    Singleton<BoostController>.Instance.UpdateLegalBoosts();
                    SetGameState(GameState.LoadingLevel);
                }
                break;
            case GameState.LoadingLevel:
                // Both branches start the same LoadLevel coroutine: one when a loading screen
                // exists and its preload is done, the other when no loading screen exists at all.
                // A loading screen that is still preloading keeps the state here.
                if (Singleton<LoadingScreenController>.HasInstance && Singleton<LoadingScreenController>.Instance.IsPreloadDone())
                {
                    StartCoroutine(LoadLevel(false, null));
                    SetGameState(GameState.WaitForLevelLoad);
                }
                else if (!Singleton<LoadingScreenController>.HasInstance)
                {
                    StartCoroutine(LoadLevel(false, null));
                    SetGameState(GameState.WaitForLevelLoad);
                }
                break;
            case GameState.WaitForLevelLoad:
                // No case in this switch leaves WaitForLevelLoad, so the move to the next state
                // must come from a SetGameState call outside this method.
                break;
            case GameState.WrestlerEntrance:
                // The entrance setup runs once, because the state is switched to
                // WrestlerEntranceWaiting on this same call before the players are reset and the
                // playlist music starts.
                WPAnalyticsManager.Instance.SetLoadingTimeParametersForBattleDataTrack();
                Singleton<WrestlerFightCamera>.Instance.FightCam.enabled = true;
                Singleton<BattleHudController>.Instance.EnableBattleHudCanvas(true);
                SetGameState(GameState.WrestlerEntranceWaiting);
                // The second argument is true only in fight card or faction feud mode.
                UpdateFightBoost(true, fightCardMode || factionFeudMode);
                foreach (PlayerState player in AllPlayers)
                {
                    if (player != null)
                        player.Reset();
                }
                Singleton<LORNETIAMusicController>.Instance.StartPlayListMusic(1, false);
                break;
            case GameState.WrestlerEntranceWaiting:
                // These two wrestler-controller calls repeat on every call while the entrance is
                // waiting, not only once.
                Singleton<WrestlerFightController>.Instance.UpdateMechanimPlayerIndex(true, false);
                Singleton<WrestlerFightController>.Instance.EmptyResetNonActiveWrestlers();

                // These are two separate ifs, not if/else. A loading screen that exists but is not
                // ReadyToMoveForward keeps the state waiting, and the load-done callback always
                // runs before the entrance-done callback.
                if (Singleton<LoadingScreenController>.HasInstance && Singleton<LoadingScreenController>.Instance.ReadyToMoveForward)
                {
                    WrestlerEntranceLoadDoneCallback();
                    WrestlerEntranceDoneCallback();
                }
                if (!Singleton<LoadingScreenController>.HasInstance)
                {
                    WrestlerEntranceLoadDoneCallback();
                    WrestlerEntranceDoneCallback();
                }
                break;
            case GameState.Intro:
                // Wrestler size parameters are refreshed and the index status is checked once,
                // then the state waits for the intro.
                Singleton<WrestlerFightCamera>.Instance.UpdateWrestlerSizeParameters();
                Singleton<WrestlerFightController>.Instance.EnsureIndexStatus(false);
                SetGameState(GameState.WaitForIntro);
                break;
            case GameState.WaitForIntro:
                // The intro only finishes once no LoadingScreenController instance exists.
                // currentPlayer is set to Players[0] before the puzzle game starts, so the user
                // takes the first turn.
                if (!Singleton<LoadingScreenController>.HasInstance)
                {
                    currentPlayer = Players[0];
                    PZGame.Instance.StartGame();
                    Singleton<BattleHudController>.Instance.OnStartGame();
                    Singleton<WrestlerFightController>.Instance.EnsureIndexStatus(false);
                    SetGameState(GameState.Waiting);
                }
                break;
            case GameState.Waiting:
                // Entered after the intro. Once the puzzle reports ready, the battle-start passive
                // abilities are set for the user, and play goes straight to P1TurnStart without
                // the turn banner.
                if (PZGame.Instance.IsReady())
                {
                    WPAnalyticsManager.Instance.SetBattleStartTimeForBattleDataTrack();
                    if (TEMP_gameOverPopup != null)
                        TEMP_gameOverPopup.SetActive(false);
                    SetPassiveAbilityState(AbilityBattlePhase.BattleStart, PlayerType.User);
                    SetGameState(GameState.P1TurnStart);
                }
                break;
            case GameState.P1TurnBanner:
                {
                    Singleton<BattleMessagesController>.Instance.HideOpponentTakingTurn();
                    PZGameBoard.Instance.FlipGems(0);
                    // prevPlayer is taken before OnStartTurn so the check below can tell whether
                    // that call changed currentPlayer, which decides whether the turn-change
                    // banner plays.
                    PlayerState prevPlayer = currentPlayer;

                    SetGameState(GameState.Idle);
                    OnStartTurn(Players[0]);

                    // Special banner won't show if the turn doesn't change
                    if (Players[0].pinned)
                    {
                        // A pinned player with no HP left goes straight to turn start with no
                        // pinned banner, so the end-game check there can settle the match. Every
                        // path in this block ends in SetP1TurnStart, either directly or as a tween
                        // callback.
                        if (Players[0].HP <= 0)
                            SetP1TurnStart();
                        else
                            Singleton<BattleHudController>.Instance.ShowPinnedBannerTween(Players[1], SetP1TurnStart);
                    }
                    else if (Players[0].inSubmission)
                    {
                        Singleton<BattleHudController>.Instance.ShowSubmissionBannerTween(Players[1], SetP1TurnStart);
                    }
                    else if (prevPlayer != currentPlayer)
                    {
                        Singleton<BattleHudController>.Instance.ShowPlayerTurnTween(SetP1TurnStart, true);
                    }
                    else
                    {
                        if (turnChangeSound != null)
                            Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(turnChangeSound, false);
                        SetP1TurnStart();
                    }
                    break;
                }
            case GameState.P1TurnStart:
                // While the tutorial's Intro block is active, the tutorial is advanced on every
                // call, even before the puzzle is ready.
                if (Singleton<TutorialController>.Instance.IsBlockActive("Intro"))
                {
                    Singleton<TutorialController>.Instance.AdvanceTutorialState();
                }
                if (PZGame.Instance.IsReady())
                {
                    // A gem flip in progress delays the turn, but only until the tutorial's Fight1
                    // block is complete; after that, flipping no longer blocks.
                    if (Singleton<TutorialController>.Instance.IsBlockComplete("Fight1") || !PZGameBoard.Instance.IsFlippingGems())
                    {
                        if (!updatingStatusDisplay)
                        {
                            // When passive abilities still have work to do, the break leaves the
                            // state unchanged, and the whole check repeats on the next call.
                            if ( ProcessPassiveAbilityState())
                                break;
                            // if pinned, determine if the match is over
                            if (!CheckForEndGame(0))
                            {
                                PZGame.Instance.BeginPuzzleGameplay(true);
                                // BeginPuzzleGameplay may put the board into Reshuffling. The turn
                                // then waits in P1Reshuffling until the board is back in Play.
                                if (PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.Reshuffling)
                                {
                                    SetGameState(GameState.P1Reshuffling);
                                }
                                else
                                {
                                    Singleton<BattleHudController>.Instance.HideComboCounters();
                                    Singleton<BattleHudController>.Instance.HideGemCounters();
                                    // A skipped turn puts the puzzle back in Ready and hands over
                                    // to P2Cooldown. Otherwise the countdown gems are processed,
                                    // with SetP1RandomColorGems as the follow-up callback.
                                    if (ShouldSkipTurn(0))
                                    {
                                        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Ready, true);
                                        SetGameState(GameState.P2Cooldown);
                                    }
                                    else
                                    {
                                        OnBeginTurn(0);

                                        SetP1CountdownGems(SetP1RandomColorGems, null);
                                    }
                                }
                            }
                        }
                    }
                }
                break;
            case GameState.P1Reshuffling:
                // Same ending as P1TurnStart, but only after the reshuffle has returned the board
                // to Play. Here a skipped turn does not reset the puzzle state to Ready.
                if (PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.Play)
                {
                    Singleton<BattleHudController>.Instance.HideComboCounters();
                    Singleton<BattleHudController>.Instance.HideGemCounters();

                    if (ShouldSkipTurn(0))
                    {
                        SetGameState(GameState.P2Cooldown);
                    }
                    else
                    {
                        OnBeginTurn(0);

                        SetP1CountdownGems(SetP1RandomColorGems, null);
                    }
                }
                break;
            case GameState.P1RandomColorGems:
                if (PZGame.Instance.IsReady())
                {
                    // Damage from the random-colour gem step is computed with false as the second
                    // argument; only the PlayingMove states pass true.
                    CalculateDamage(Players[0], false);

                    // When the attacker was in a ladder, pinned or submission state, the combo
                    // display is skipped and the animation-done handler is called right away. The
                    // three branches are identical in effect.
                    if (wasInLadderState)
                    {
                        AnimationDone_P1RandomColorGems();
                    }
                    else if (wasPinned)
                    {
                        AnimationDone_P1RandomColorGems();
                    }
                    else if (wasInSubmission)
                    {
                        AnimationDone_P1RandomColorGems();
                    }
                    else
                    {
                        SetGameState(GameState.Idle);
                        // forcedComboCount is -1 when the match list is empty and the stored combo
                        // count otherwise, for example 0 matches gives -1 and 3 matches with a
                        // combo of 2 gives 2. The state is parked in Idle until TriggerCombo calls
                        // back.
                        int forcedComboCount = matchList.Count == 0 ? -1 : mTEMPComboCount;
                        Singleton<BattleHudController>.Instance.TriggerCombo(forcedComboCount, Players[0].Type, AnimationDone_P1RandomColorGems, false);
                    }
                }
                break;
            case GameState.P1CountdownGems:
                if (PZGame.Instance.IsReady())
                {
                    // Same pattern as P1RandomColorGems, with AnimationDone_P1CountdownGems as the
                    // handler.
                    CalculateDamage(Players[0], false);

                    if (wasInLadderState)
                    {
                        AnimationDone_P1CountdownGems();
                    }
                    else if (wasPinned)
                    {
                        AnimationDone_P1CountdownGems();
                    }
                    else if (wasInSubmission)
                    {
                        AnimationDone_P1CountdownGems();
                    }
                    else
                    {
                        SetGameState(GameState.Idle);
                        int forcedComboCount = matchList.Count == 0 ? -1 : mTEMPComboCount;
                        Singleton<BattleHudController>.Instance.TriggerCombo(forcedComboCount, Players[0].Type, AnimationDone_P1CountdownGems, false);
                    }
                }
                break;
            case GameState.P1AI:
                // waiting for AI to figure out a move
                if (!runningAI)
                    SetGameState(GameState.P1PlayingMove);
                break;
            case GameState.P1Turn:
                // A computer-controlled player 1 starts the PlayerAI coroutine once and waits in
                // P1AI. A human stays in P1Turn, with idle fidgets checked each call, until the
                // board leaves Play because a swap has been made.
                if (!IsHuman(0))
                {
                    SetGameState(GameState.P1AI);
                    StartCoroutine(PlayerAI(0));
                }
                else
                {
                    CheckIdleFidgit();
                    if (PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Play)
                    {
                        SetGameState(GameState.P1PlayingMove);
                    }
                }
                break;
            case GameState.P1TurnLose:
                // Waits for the pin counter tween to finish, refreshes the big turn counter, and
                // then restarts the turn sequence at P1TurnStart.
                if (Singleton<BattleHudController>.Instance.IsPinCounterTweenDone())
                {
                    Singleton<BattleHudController>.Instance.UpdateTurnCounterBig();
                    SetGameState(GameState.P1TurnStart);
                }
                break;
            case GameState.P1PlayingMove:
                if (PZGame.Instance.IsReady())
                {
                    // Damage for a player's own move is computed with true as the second argument.
                    CalculateDamage(Players[0], true);

                    if (wasInLadderState)
                    {
                        AnimationDone_P1PlayingMove();
                    }
                    else if (wasPinned)
                    {
                        AnimationDone_P1PlayingMove();
                    }
                    else if (wasInSubmission)
                    {
                        AnimationDone_P1PlayingMove();
                    }
                    else
                    {
                        SetGameState(GameState.Idle);
                        int forcedComboCount = matchList.Count == 0 ? -1 : mTEMPComboCount;
                        Singleton<BattleHudController>.Instance.TriggerCombo(forcedComboCount, Players[0].Type, AnimationDone_P1PlayingMove, false);
                    }
                }
                else if (PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.InvalidMove_Swapped)
                {
                    // The popup is made once, as a child of the game board, and then reused on
                    // later invalid moves.
                    if (noMatchPopup == null && noMatchPopupPrefab != null)
                        noMatchPopup = UnityExtensions.InstantiateAsChild(PZGameBoard.Instance.transform, noMatchPopupPrefab);
                    if (noMatchPopup != null)
                    {
                        Vector3 start = PZGame.Instance.SwappedGridCells[0].transform.position;
                        Vector3 end = PZGame.Instance.SwappedGridCells[1].transform.position;
                        // The popup sits halfway between the two swapped cells: cells at x -40 and
                        // 60 give x 10.
                        noMatchPopup.transform.position = start + (end - start) * 0.5f;

                        //stay on screen
                        float limit = 110;
                        float min = -limit;
                        if (noMatchPopup.transform.position.x < min)
                            noMatchPopup.transform.position = new Vector3(min, noMatchPopup.transform.position.y, noMatchPopup.transform.position.z);
                        if (noMatchPopup.transform.position.x > limit)
                            noMatchPopup.transform.position = new Vector3(limit, noMatchPopup.transform.position.y, noMatchPopup.transform.position.z);
                        
                        // The tween component is looked up once and cached. The sound plays only
                        // when a tween was found.
                        if (noMatchTween == null)
                            noMatchTween = noMatchPopup.GetComponentInChildren(typeof(UITweenController)) as UITweenController;
                        if (noMatchTween != null)
                        {
                            Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(noMatchSound, false);
                            noMatchTween.Play();
                        }
                    }
                    PZGame.Instance.UndoSwap();
                    SetGameState(GameState.P1InvalidMove);
                }
                break;
            case GameState.P1InvalidMove_Wait:
                // Undoes the swap and moves to P1InvalidMove as soon as the time since the state
                // began is not negative.
                if (Time.time - gameStateStartTime >= 0)
                {
                    PZGame.Instance.UndoSwap();
                    SetGameState(GameState.P1InvalidMove);
                }
                break;
            case GameState.P1InvalidMove:
                // Once the undone swap has returned the board to Play, control passes to
                // P1TurnContinue. That state has no case in this switch.
                if (PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.Play)
                {
                    SetGameState(GameState.P1TurnContinue);
                }
                break;
            case GameState.P1Ability:
                if (PZGame.Instance.IsReady())
                {
                    CalculateDamage(Players[0], false);

                    if (wasInLadderState)
                    {
                        AnimationDone_P1Ability();
                    }
                    else if (wasPinned)
                    {
                        AnimationDone_P1Ability();
                    }
                    else if (wasInSubmission)
                    {
                        AnimationDone_P1Ability();
                    }
                    else
                    {
                        SetGameState(GameState.Idle);
                        // After an ability, the combo display is also skipped when the opponent is
                        // pinned or in submission.
                        if (Players[1].pinned || Players[1].inSubmission)
                        {
                            AnimationDone_P1Ability();
                        }
                        else
                        {
                            // The nested choice gives -1 for an empty match list. Otherwise it
                            // gives the combo count if that is above 0, else 1 if the ability
                            // dealt gem damage, else -1. For example, matches present, combo 0 and
                            // TotalGemDamage 40 gives 1.
                            int forcedComboCount = matchList.Count == 0 ? -1 : mTEMPComboCount > 0 ? mTEMPComboCount : PZGame.Instance.TotalGemDamage > 0 ? 1 : -1;
                            Singleton<BattleHudController>.Instance.TriggerCombo(forcedComboCount, Players[0].Type, AnimationDone_P1Ability, true);    // where ability succeeded sending true
                        }
                    }
                }
                break;
            case GameState.P2TurnBanner:
                {
                    // The opponent-taking-turn message is hidden during a passive battle phase. It
                    // is also hidden when player 2 has reached the end of the game and has no
                    // teammate left to tag in.
                    if (!isInPassiveBattlePhase() && (!IsEndGame(1) ||  hasAvailableTeammate(1) ))
                        Singleton<BattleMessagesController>.Instance.ShowOpponentTakingTurn();
                    PZGameBoard.Instance.FlipGems(1);
                    // Mirror of P1TurnBanner for player 2. The pinned and submission banners name
                    // Players[0] as the one holding the advantage.
                    PlayerState prevPlayer = currentPlayer;

                    SetGameState(GameState.Idle);
                    OnStartTurn(Players[1]);

                    // Special banner won't show if the turn doesn't change
                    if (Players[1].pinned)
                    {
                        if (Players[1].HP <= 0)
                            SetP2TurnStart();
                        else
                            Singleton<BattleHudController>.Instance.ShowPinnedBannerTween(Players[0], SetP2TurnStart);
                    }
                    else if (Players[1].inSubmission)
                    {
                        Singleton<BattleHudController>.Instance.ShowSubmissionBannerTween(Players[0], SetP2TurnStart);
                    }
                    else if (prevPlayer != currentPlayer)
                    {
                        Singleton<BattleHudController>.Instance.ShowOpponentTurnTween(SetP2TurnStart);
                    }
                    else
                    {
                        if (turnChangeSound != null)
                            Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(turnChangeSound, false);
                        SetP2TurnStart();
                    }
                    break;
                }
            case GameState.P2TurnStart:
                // Mirror of P1TurnStart, with no tutorial Intro step.
                if (PZGame.Instance.IsReady())
                {
                    if (Singleton<TutorialController>.Instance.IsBlockComplete("Fight1") || !PZGameBoard.Instance.IsFlippingGems())
                    {
                        if (!updatingStatusDisplay)
                        {
                            if (ProcessPassiveAbilityState())
                                break;
                            if (!CheckForEndGame(1))
                            {
                                // If the domination tween is still playing, the break keeps the
                                // state in P2TurnStart, and the end-game and passive checks run
                                // again on the next call.
                                if (PinMeter.Instance.IsDominationTweenPlaying())
                                    break;
                                
                                PZGame.Instance.BeginPuzzleGameplay(true);
                                if (PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.Reshuffling)
                                {
                                    SetGameState(GameState.P2Reshuffling);
                                }
                                else
                                {
                                    Singleton<BattleHudController>.Instance.HideComboCounters();
                                    Singleton<BattleHudController>.Instance.HideGemCounters();
                                    // A skipped player 2 turn resets the puzzle to Ready and hands
                                    // over to P1Cooldown.
                                    if (ShouldSkipTurn(1))
                                    {
                                        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Ready, true);
                                        SetGameState(GameState.P1Cooldown);
                                    }
                                    else
                                    {
                                        OnBeginTurn(1);

                                        SetP2CountdownGems(SetP2RandomColorGems, null);
                                    }
                                }
                            }
                        }
                    }
                }
                break;
            case GameState.P2Reshuffling:
                // Mirror of P1Reshuffling for player 2.
                if (PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.Play)
                {
                    Singleton<BattleHudController>.Instance.HideComboCounters();
                    Singleton<BattleHudController>.Instance.HideGemCounters();

                    if (ShouldSkipTurn(1))
                    {
                        SetGameState(GameState.P1Cooldown);
                    }
                    else
                    {
                        OnBeginTurn(1);

                        SetP2CountdownGems(SetP2RandomColorGems, null);
                    }
                }
                break;
            case GameState.P2RandomColorGems:
                if (PZGame.Instance.IsReady())
                {
                    // Mirror of P1RandomColorGems, computing damage for Players[1].
                    CalculateDamage(Players[1], false);

                    if (wasInLadderState)
                    {
                        AnimationDone_P2RandomColorGems();
                    }
                    else if (wasPinned)
                    {
                        AnimationDone_P2RandomColorGems();
                    }
                    else if (wasInSubmission)
                    {
                        AnimationDone_P2RandomColorGems();
                    }
                    else
                    {
                        SetGameState(GameState.Idle);
                        int forcedComboCount = matchList.Count == 0 ? -1 : mTEMPComboCount;
                        Singleton<BattleHudController>.Instance.TriggerCombo(forcedComboCount, Players[1].Type, AnimationDone_P2RandomColorGems, false);
                    }
                }
                break;
            case GameState.P2CountdownGems:
                if (PZGame.Instance.IsReady())
                {
                    // Mirror of P1CountdownGems for player 2.
                    CalculateDamage(Players[1], false);

                    if (wasInLadderState)
                    {
                        AnimationDone_P2CountdownGems();
                    }
                    else if (wasPinned)
                    {
                        AnimationDone_P2CountdownGems();
                    }
                    else if (wasInSubmission)
                    {
                        AnimationDone_P2CountdownGems();
                    }
                    else
                    {
                        SetGameState(GameState.Idle);
                        int forcedComboCount = matchList.Count == 0 ? -1 : mTEMPComboCount;
                        Singleton<BattleHudController>.Instance.TriggerCombo(forcedComboCount, Players[1].Type, AnimationDone_P2CountdownGems, false);
                    }
                }
                break;
            case GameState.P2AI:
                // waiting for AI to figure out a move
                if (!runningAI)
                    SetGameState(GameState.P2PlayingMove);
                break;
            case GameState.P2Turn:
                // Mirror of P1Turn, started with PlayerAI(1) for a computer-controlled player 2.
                if (!IsHuman(1))
                {
                    SetGameState(GameState.P2AI);
                    StartCoroutine(PlayerAI(1));
                }
                else
                {
                    CheckIdleFidgit();
                    if (PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Play)
                    {
                        SetGameState(GameState.P2PlayingMove);
                    }
                }
                break;
            case GameState.P2TurnLose:
                // Mirror of P1TurnLose, returning to P2TurnStart.
                if (Singleton<BattleHudController>.Instance.IsPinCounterTweenDone())
                {
                    Singleton<BattleHudController>.Instance.UpdateTurnCounterBig();
                    SetGameState(GameState.P2TurnStart);
                }
                break;
            case GameState.P2PlayingMove:
                if (PZGame.Instance.IsReady())
                {
                    // Mirror of P1PlayingMove, computing damage for Players[1] with true as the
                    // second argument.
                    CalculateDamage(Players[1], true);

                    if (wasInLadderState)
                    {
                        AnimationDone_P2PlayingMove();
                    }
                    else if (wasPinned)
                    {
                        AnimationDone_P2PlayingMove();
                    }
                    else if (wasInSubmission)
                    {
                        AnimationDone_P2PlayingMove();
                    }
                    else
                    {
                        SetGameState(GameState.Idle);
                        int forcedComboCount = matchList.Count == 0 ? -1 : mTEMPComboCount;
                        Singleton<BattleHudController>.Instance.TriggerCombo(forcedComboCount, Players[1].Type, AnimationDone_P2PlayingMove, false);
                    }
                }
                else if (PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.InvalidMove_Swapped)
                {
                    // The popup is placed at the midpoint of the swapped cells. In this branch x
                    // is not clamped and no sound is played.
                    if (noMatchPopup == null && noMatchPopupPrefab != null)
                        noMatchPopup = UnityExtensions.InstantiateAsChild(PZGameBoard.Instance.transform, noMatchPopupPrefab);
                    if (noMatchPopup != null)
                    {
                        Vector3 start = PZGame.Instance.SwappedGridCells[0].transform.position;
                        Vector3 end = PZGame.Instance.SwappedGridCells[1].transform.position;
                        noMatchPopup.transform.position = start + (end - start) * 0.5f;
                        if (noMatchTween == null)
                            noMatchTween = noMatchPopup.GetComponentInChildren(typeof(UITweenController)) as UITweenController;
                        if (noMatchTween != null)
                            noMatchTween.Play();
                    }
                    PZGame.Instance.UndoSwap();
                    SetGameState(GameState.P2InvalidMove);
                }
                break;
            case GameState.P2InvalidMove_Wait:
                // Mirror of P1InvalidMove_Wait for player 2.
                if (Time.time - gameStateStartTime >= 0)
                {
                    PZGame.Instance.UndoSwap();
                    SetGameState(GameState.P2InvalidMove);
                }
                break;
            case GameState.P2InvalidMove:
                // Once the board is back in Play, control passes to P2TurnContinue, which has no
                // case in this switch.
                if (PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.Play)
                {
                    SetGameState(GameState.P2TurnContinue);
                }
                break;
            case GameState.P2Ability:
                if (PZGame.Instance.IsReady())
                {
                    CalculateDamage(Players[1], false);

                    if (wasInLadderState)
                    {
                        AnimationDone_P2Ability();
                    }
                    else if (wasPinned)
                    {
                        AnimationDone_P2Ability();
                    }
                    else if (wasInSubmission)
                    {
                        AnimationDone_P2Ability();
                    }
                    else
                    {
                        SetGameState(GameState.Idle);
                        // The combo display is skipped when the user is pinned or in submission.
                        // Otherwise the same nested forcedComboCount rule as P1Ability applies.
                        if (Players[0].pinned || Players[0].inSubmission)
                        {
                            AnimationDone_P2Ability();
                        }
                        else
                        {
                            int forcedComboCount = matchList.Count == 0 ? -1 : mTEMPComboCount > 0 ? mTEMPComboCount : PZGame.Instance.TotalGemDamage > 0 ? 1 : -1;
                            Singleton<BattleHudController>.Instance.TriggerCombo(forcedComboCount, Players[1].Type, AnimationDone_P2Ability, true);    // where ability succeeded sending true
                        }
                    }
                }
                break;
            case GameState.P2Defeated:
                // The defeated opponent wrestler is removed from the HUD before a replacement is
                // looked for.
                Singleton<BattleHudController>.Instance.EliminateCharacter(PlayerType.Opponent.IntValue);

                int bestIndex = getBestTeammateIndex(PlayerType.Opponent.IntValue, true);
                // A non-negative index means the opponent still has a teammate to tag in. TagData
                // is set up as an elimination switch, and the break below skips the match-over
                // code.
                if (bestIndex >= 0)
                {
                    mTagData = new TagData(PlayerType.Opponent, bestIndex, false, false);
                    mTagData.isFromElimination = true;
                    PlayerState p = Players[1];
                    if (p.pinned)
                    {
                        Singleton<BattleHudController>.Instance.HidePinnedIcon();
                        // With a special elimination the pin fatality is skipped and the switch
                        // runs at once. IsSpecialElimination is then reset so it does not carry
                        // over to the next pin.
                        if (IsSpecialElimination)
                        {
                            OpponentSwitchCallback();
                        }
                        else
                        {
                            SetGameState(GameState.Idle);
                            Singleton<WrestlerFightCamera>.Instance.PlayPinFatality(p, OpponentSwitchCallback);
                        }
                        IsSpecialElimination = false;
                    }
                    else if (p.inSubmission)
                    {
                        // The submission flag is cleared before the break-submission animation,
                        // which calls OpponentSwitchCallback when it is done.
                        p.inSubmission = false;
                        SetGameState(GameState.Idle);
                        Singleton<BattleHudController>.Instance.BreakSubmission_NewOpponent(p.Type, OpponentSwitchCallback);
                    }
                    else
                    {
                        // A defeat with no pin or submission goes straight to P2TagSwitch, which
                        // is handled outside this switch.
                        SetGameState(GameState.P2TagSwitch);
                    }
                    break;
                }

                // No teammate is left, so the match is won. The turn HUD is hidden, the pause menu
                // destroyed, the post-match controller loaded and pausing locked.
                Singleton<BattleHudController>.Instance.ShowPlayersTurnHUD(false);
                Singleton<BattleHudController>.Instance.DestroyPauseMenu();

                // The r16 post-match controller is loaded only when DevR16_Active is set.
                if (Singleton<UIManager>.Instance.DevR16_Active)
                    Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController_r16>();
                else
                Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController>();
                matchOverPauseLock = true;

                SetGameState(GameState.Idle);
                PlayerState player2 = Players[1];
                // The pin fatality plays only when the opponent was not in submission and this was
                // not a special elimination. In both cases the state then waits for the
                // three-count.
                if (!player2.inSubmission && !IsSpecialElimination)
                {
                    Singleton<WrestlerFightCamera>.Instance.PlayPinFatality(player2, SetP2Defeated_WaitFor3Count);
                }
                else
                {
                    SetP2Defeated_WaitFor3Count();
                }

                if (TEMP_gameOverPopup != null)
                {
                    TEMP_gameOverPopup.SetActive(true);
                    if (TEMP_gameOverLabel != null)
                        TEMP_gameOverLabel.text = LORNETIALocalization.Get("!!YOU_WIN");
                }
                break;
            case GameState.P2Defeated_WaitFor3Count:
                if (Singleton<BattleHudController>.Instance.IsPinCounterTweenDone())
                {
                    // The health countdown reward runs only when Feature_HealthCountdown_Version
                    // is at least 1 and the first-time tutorial is complete. Otherwise the win
                    // banner goes straight to SetP1Victory.
                    if (Feature_HealthCountdown_Version >= 1 && Singleton<TutorialController>.Instance.IsFTUEComplete())
                    {
                        Singleton<BattleHudController>.Instance.StartHealthCountdown();
                        SetGameState(GameState.HealthCountdown);
                    }
                    else
                    {
                        SetGameState(GameState.Idle);
                        Singleton<BattleHudController>.Instance.ShowYouWinBanner(SetP1Victory);
                    }
                }
                break;
            case GameState.P1Defeated:
                Singleton<BattleHudController>.Instance.EliminateCharacter(PlayerType.User.IntValue);
                // A user with teammates left gets a tag switch instead of a loss.
                int availableTeammates = countAvailableTeammates(PlayerType.User.IntValue);
                if (availableTeammates > 0)
                {
                    EventDelegate.Callback callback;
                    // A human user with two or more teammates picks one through
                    // PlayerSwitchChoiceCallback. Otherwise TagData is filled in here: the best
                    // teammate when there are several, or the only one available.
                    if (availableTeammates > 1 && !IsCPU(0))
                        callback = PlayerSwitchChoiceCallback;      // Choice between teammates
                    else
                    {
                        // Use only available or highest level teammate
                        int teamIndex = -1;
                        if (availableTeammates > 1)
                        {
                            teamIndex = getBestTeammateIndex(PlayerType.User.IntValue, true);
                        }
                        else
                        {
                            teamIndex = getAvailableTeammateIndex(PlayerType.User.IntValue);
                        }
                        mTagData = new TagData(PlayerType.User, teamIndex, false, false);
                        mTagData.isFromElimination = true;
                        callback = PlayerSwitchCallback;

                    }
                    PlayerState p = Players[0];
                    // Same pin and submission handling as P2Defeated. A plain defeat calls the
                    // chosen switch callback right away instead of moving to a tag-switch state.
                    if (p.pinned)
                    {
                        Singleton<BattleHudController>.Instance.HidePinnedIcon();
                        if (IsSpecialElimination)
                        {
                            callback();
                        }
                        else
                        {
                            SetGameState(GameState.Idle);
                            Singleton<WrestlerFightCamera>.Instance.PlayPinFatality(p, callback);
                        }
                        IsSpecialElimination = false;
                    }
                    else if (p.inSubmission)
                    {
                        p.inSubmission = false;
                        SetGameState(GameState.Idle);
                        Singleton<BattleHudController>.Instance.BreakSubmission_NewOpponent(p.Type, callback);
                    }
                    else
                    {
                        callback();
                    }
                    break;
                }

                // The user has no teammates left. The HUD is hidden, the pause menu closed if one
                // exists, and pausing locked before the defeat sequence.
                Singleton<BattleHudController>.Instance.ShowPlayersTurnHUD(false);
                if (Singleton<BattlePauseController>.HasInstance)
                    Singleton<BattlePauseController>.Instance.ClosePauseMenu();
                matchOverPauseLock = true;

                SetGameState(GameState.Idle);
                PlayerState player1 = Players[0];
                // Same fatality rule as the player 2 defeat, leading on to
                // P1Defeated_WaitFor3Count.
                if (!player1.inSubmission && !IsSpecialElimination)
                {
                    Singleton<WrestlerFightCamera>.Instance.PlayPinFatality(player1, SetP1Defeated_WaitFor3Count);
                }
                else
                {
                    SetP1Defeated_WaitFor3Count();
                }

                if (TEMP_gameOverPopup != null)
                {
                    TEMP_gameOverPopup.SetActive(true);
                    if (TEMP_gameOverLabel != null)
                        TEMP_gameOverLabel.text = LORNETIALocalization.Get("!!GAME_OVER");
                }
                break;
            case GameState.P1Defeated_WaitFor3Count:
                // After the pin counter tween, the lose banner is shown with SetP2Victory as its
                // callback.
                if (Singleton<BattleHudController>.Instance.IsPinCounterTweenDone())
                {
                    SetGameState(GameState.Idle);
                    Singleton<BattleHudController>.Instance.ShowYouLoseBanner(SetP2Victory);
                }
                break;
            case GameState.HealthCountdown:
                {
                    // Each call waits here while the countdown tween plays, then while
                    // healthCountdownDelay counts down with Time.deltaTime. A delay of 1.0 at
                    // about 0.016 s per frame takes about 63 frames.
                    if (Singleton<BattleHudController>.Instance.IsHealthCountdownTweening())
                        break;

                    // Wait before start
                    if (healthCountdownDelay > 0.0f)
                    {
                        healthCountdownDelay -= Time.deltaTime;
                        break;
                    }

                    // Wait for previous FXs to play
                    if (healthCountdownFlyFXCount > 0)
                        break;

                    int maxLootGemCount = GetHealthCountdownMaxLootGemCount();

                    bool finished = false;
                    int loserDolCount = -1;
                    int failedBoostIndex = 0;
                    // Progress rises by 7 / maxLootGemCount per second and is clamped to 1.0. With
                    // 7 loot gems it fills in one second, with 14 in two. A count of 0 gives an
                    // infinite rate, so progress clamps to 1.0 at once.
                    healthCountdownProgress += Time.deltaTime * 7.0f * (1 / (float)maxLootGemCount);
                    if (healthCountdownProgress > 1.0f) healthCountdownProgress = 1.0f;

                    BattleHudController hud = Singleton<BattleHudController>.Instance;
                    // Sum of MaxHP over every player on team 0, cast to int.
                    int maxHealthTotal = Teams[0].players.Sum(p => (int)p.MaxHP);
                    TeamBarController bar = hud.teamHealthBar;
                    float barProgress = bar.GetHealthPercentage();
                    // countDownWorth is the ceiling of the given percentage of that total: 2500
                    // max HP at 10 percent gives 250. When it is 0, SetHealthCountdown is not
                    // called, finished stays false, and the state stays in HealthCountdown.
                    int countDownWorth = Mathf.CeilToInt(maxHealthTotal * MiscParams.HealthCountdownPercentage * 0.01f);
                    if (countDownWorth > 0)
                    {
                        finished = bar.SetHealthCountdown(healthCountdownProgress, barProgress, maxLootGemCount, out failedBoostIndex);
                        // loserDolCount keeps its -1 unless the countdown has passed the bar's
                        // remaining health percentage. In that case it takes the failed boost
                        // index from SetHealthCountdown.
                        if (healthCountdownProgress > barProgress)
                        {
                            loserDolCount = failedBoostIndex;
                        }
                    }

                    if (finished)
                    {
                        // The fail mark is shown with that index or -1, and a one-second delay is
                        // armed for the next state.
                        bar.ShowFailMark(loserDolCount);
                        healthCountdownDelay = 1.0f;
                        SetGameState(GameState.HealthCountdown_WaitForIcons);
                    }
                    break;
                }
            case GameState.HealthCountdown_WaitForIcons:
                {
                    BattleHudController hud = Singleton<BattleHudController>.Instance;
                    // The one-second delay only starts counting once the health bar is idle and
                    // the launch effects are done. After that, spawning the loot gems begins.
                    if (!hud.IsHealthBarBusy() && hud.IsLaunchFXDone())
                    {
                        // Wait before show loot
                        if (healthCountdownDelay > 0.0f)
                        {
                            healthCountdownDelay -= Time.deltaTime;
                            break;
                        }

                        Singleton<BattleHudController>.Instance.StartSpawnLootGems();

                        SetGameState(GameState.HealthCountdown_LootGems);
                    }
                    break;
                }
            case GameState.HealthCountdown_LootGems:
                // UpdateSpawnLootGems runs once per call until it returns false. The countdown is
                // then ended, existing board matches are set to be destroyed, and another
                // one-second delay is armed.
                if (!Singleton<BattleHudController>.Instance.UpdateSpawnLootGems())
                {
                    Singleton<BattleHudController>.Instance.EndHealthCountdown();

                    PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches, true);
                    healthCountdownDelay = 1.0f;
                    SetGameState(GameState.HealthCountdown_LootCascade);
                }
                break;
            case GameState.HealthCountdown_LootCascade:
                if (PZGame.Instance.IsReady())
                {
                    // The flag makes this block run only once per countdown, before the delay is
                    // counted down.
                    if (!healthCountdownPulsedLoot)
                    {
                        var bhc = Singleton<BattleHudController>.Instance;
                        healthCountdownPulsedLoot = true;

                    }

                    if (healthCountdownDelay > 0.0f)
                    {
                        healthCountdownDelay -= Time.deltaTime;
                        break;
                    }

                    // After the cascade settles and the delay runs out, the loot display is
                    // tweened away if a tween is set. The win banner then leads to SetP1Victory.
                    UITweenController tween = Singleton<BattleHudController>.Instance.removeLootDisplayTween;
                    if (tween != null)
                    {
                        tween.Play();
                    }

                    SetGameState(GameState.Idle);
                    Singleton<BattleHudController>.Instance.ShowYouWinBanner(SetP1Victory);
                }
                break;
            case GameState.P1Victory:
                // Moves to WaitForRetry once the game-over popup is missing or inactive.
                // OnMatchOver(true) still runs on every call in this state, including the one that
                // makes the move.
                if (TEMP_gameOverPopup == null || !TEMP_gameOverPopup.activeInHierarchy)
                {
                    SetGameState(GameState.WaitForRetry);
                }
                Singleton<BattleHudController>.Instance.OnMatchOver(true);
                break;
            case GameState.P2Victory:
                // Mirror of P1Victory, calling OnMatchOver(false) for the user's loss.
                if (TEMP_gameOverPopup == null || !TEMP_gameOverPopup.activeInHierarchy)
                {
                    SetGameState(GameState.WaitForRetry);
                }
                Singleton<BattleHudController>.Instance.OnMatchOver(false);
                break;
        }
    }
}
