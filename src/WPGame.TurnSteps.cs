/*
 * Drives the opponent's side of the battle turn cycle and the shared turn-step transitions, each
 * of which ends in a call to SetGameState. When an opponent animation finishes (random color gems,
 * countdown gems, a played move or an ability), the matching AnimationDone_P2 handler first
 * applies pending damage. It then compares the current pinned and inSubmission flags with
 * wasPinned and wasInSubmission to choose what happens next: restart the turn, break a pin or
 * submission through the battle HUD, hand control to the user, or carry on. The SetP1/SetP2
 * helpers mostly apply damage and switch state, while the AI and turn helpers also start puzzle
 * play and wait for it to reach Play. Update runs the state machine each frame once waking is
 * done, then checks whether to hide the 3D scene.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using MisaFen;

using UnityEngine;

public partial class WPGame : Singleton<WPGame>
{
    #region Public Interface Functions
    /// <summary>
    /// Chooses the next step after the opponent's random color gems finish, and branch order
    /// matters. A pin or submission that just began on the opponent restarts its turn, and one that
    /// just ended is broken by a HUD animation. A pinned user goes to cooldown and a user in
    /// submission gets the turn banner. Otherwise countdown gems run, with either the AI or the
    /// human turn as their callback.
    /// </summary>
    void AnimationDone_P2RandomColorGems()
    {
        ApplyCalculatedDamage();

        // Newly pinned means pinned now but not when the step began, so the opponent gets another
        // turn start.
        if (Players[(int)PlayerType.Opponent].pinned && wasPinned == false)
        {
            SetP2TurnStart();
        }
        else if (wasPinned == true && Players[(int)PlayerType.Opponent].pinned == false)
        {
            // Idle holds the state machine while the HUD break animation plays, and
            // SetP2TurnBanner is passed as its completion callback.
            SetGameState(GameState.Idle);
            BattleHudController.Instance.BreakPinned(Players[(int)PlayerType.Opponent].Type, SetP2TurnBanner);
            IncrementTurnCount((int)PlayerType.Opponent);
            DecrementSwitchCounter((int)PlayerType.Opponent);
        }
        else if (Players[(int)PlayerType.Opponent].inSubmission && wasInSubmission == false)
        {
            SetP2TurnStart();
        }
        else if (wasInSubmission == true && Players[(int)PlayerType.Opponent].inSubmission == false)
        {
            // Leaving a submission can lead straight into a pin when the pin meter reports one;
            // otherwise the submission break plays.
            if (PinMeter.Instance.IsPlayerPinned((int)PlayerType.Opponent))
            {
                StartPinEvent(Players[(int)PlayerType.Opponent]);
            }
            else
            {
                SetGameState(GameState.Idle);
                BattleHudController.Instance.BreakSubmission(Players[(int)PlayerType.Opponent].Type, SetP2TurnBanner, true);
            }
        }
        else if (Players[(int)PlayerType.User].pinned == true)
        {
            // The opponent's turn is counted here because control passes to the user's cooldown
            // without going through the move step.
            IncrementTurnCount((int)PlayerType.Opponent);
            DecrementSwitchCounter((int)PlayerType.Opponent);
            SetP1Cooldown();
        }
        else if (Players[(int)PlayerType.User].inSubmission == true)
        {
            SetP1TurnBanner();
        }
        else if (IsCPU((int)PlayerType.Opponent))
        {
            // The callback is kept in countdownGemsDoneCallback; SetP2AI drives the opponent by
            // AI, while SetP2Turn waits for human input.
            SetP2CountdownGems(SetP2AI, null);
        }
        else
        {
            SetP2CountdownGems(SetP2Turn, null);
        }
    }

    /// <summary>
    /// Runs after each opponent countdown gem step. While GetNextCountdownGem still returns a gem,
    /// the state goes back to P2CountdownGems to process it. Only when none remain does the same
    /// pin and submission chain as the random-gem handler run, and its fallback also re-enters
    /// P2CountdownGems.
    /// </summary>
    void AnimationDone_P2CountdownGems()
    {
        ApplyCalculatedDamage();

        if (PZGameBoard.Instance.GetNextCountdownGem() == null)
        {

            if (Players[(int)PlayerType.Opponent].pinned && wasPinned == false)
            {
                SetP2TurnStart();
            }
            else if (wasPinned == true && Players[(int)PlayerType.Opponent].pinned == false)
            {
                SetGameState(GameState.Idle);
                BattleHudController.Instance.BreakPinned(Players[(int)PlayerType.Opponent].Type, SetP2TurnBanner);
                IncrementTurnCount((int)PlayerType.Opponent);
                DecrementSwitchCounter((int)PlayerType.Opponent);
            }
            else if (Players[(int)PlayerType.Opponent].inSubmission && wasInSubmission == false)
            {
                SetP2TurnStart();
            }
            else if (wasInSubmission == true && Players[(int)PlayerType.Opponent].inSubmission == false)
            {
                if (PinMeter.Instance.IsPlayerPinned((int)PlayerType.Opponent))
                {
                    StartPinEvent(Players[(int)PlayerType.Opponent]);
                }
                else
                {
                    SetGameState(GameState.Idle);
                    BattleHudController.Instance.BreakSubmission(Players[(int)PlayerType.Opponent].Type, SetP2TurnBanner, true);
                }
            }
            else if (Players[(int)PlayerType.User].pinned == true)
            {
                IncrementTurnCount((int)PlayerType.Opponent);
                DecrementSwitchCounter((int)PlayerType.Opponent);
                SetP1Cooldown();
            }
            else if (Players[(int)PlayerType.User].inSubmission == true)
            {
                SetP1TurnBanner();
            }
            else
            {
                //turn continued
                SetGameState(GameState.P2CountdownGems);
            }
        }
        else
        {
            //turn continued
            SetGameState(GameState.P2CountdownGems);
        }
        
    }

    //This should be the last animation before we start waiting for input
    void AnimationDone_P2PlayingMove()
    {
        // Runs as a coroutine so it can wait for damage effects that are still in flight.
        StartCoroutine(AnimationDone_P2PlayingMoveCoroutine());
    }

    IEnumerator AnimationDone_P2PlayingMoveCoroutine()
    {
        // Waits one frame at a time until damageFlyFXCount reaches zero, so damage is applied only
        // after its visual effects land.
        while (damageFlyFXCount > 0)
        {
            yield return null;
        }

        ApplyCalculatedDamage();

        // The turn is counted here only for an ordinary move: no pin, submission or ladder state
        // at the start, and no extra turns left. For example, extraTurnCount 1 skips the count,
        // and the extra-turn branch below then decrements it.
        if (wasInSubmission == false && wasPinned == false && wasInLadderState == false && extraTurnCount <= 0)
        {
            IncrementTurnCount((int)PlayerType.Opponent);
        }

        if (this.Players[(int)PlayerType.Opponent].inSubmission == true)
        {
            // OnEndSubmissionTurn can clear inSubmission, so the flag is read again right after to
            // choose between continuing and breaking the submission.
            OnEndSubmissionTurn();

            if (this.Players[(int)PlayerType.Opponent].inSubmission == true)
            {
                SetGameState(GameState.P2TurnStart);
            }
            else
            {
                SetGameState(GameState.Idle);
                BattleHudController.Instance.BreakSubmission(this.Players[(int)PlayerType.Opponent].Type, SetP2TurnBanner, false);
            }
        }
        else if (this.Players[(int)PlayerType.Opponent].pinned == true)
        {
            BattleHudController.Instance.UpdateTurnCounterBig();
            SetGameState(GameState.P2TurnStart);
        }
        else if (wasPinned == true)
        {
            // A pin that ended during this move breaks into the opponent's cooldown rather than
            // its banner, and the turn is counted here.
            SetGameState(GameState.Idle);
            BattleHudController.Instance.BreakPinned(this.Players[(int)PlayerType.Opponent].Type, SetP2Cooldown);
            IncrementTurnCount((int)PlayerType.Opponent);
            DecrementSwitchCounter((int)PlayerType.Opponent);
        }
        else if (wasInSubmission == true)
        {
            if (PinMeter.Instance.IsPlayerPinned((int)PlayerType.Opponent))
            {
                StartPinEvent(Players[(int)PlayerType.Opponent]);
            }
            else
            {
                SetGameState(GameState.Idle);
                BattleHudController.Instance.BreakSubmission(this.Players[(int)PlayerType.Opponent].Type, SetP2TurnBanner, true);
            }
        }
        else if (extraTurnCount > 0 && this.Players[(int)PlayerType.User].pinned == false && this.Players[(int)PlayerType.User].inSubmission == false)
        {
            // An extra turn is used only when the user is neither pinned nor in submission; the
            // banner shows one extra turn and the opponent goes again.
            DecrementExtraTurnCount();
            BattleHudController.Instance.ShowExtraTurnBanner((int)PlayerType.Opponent, 1);
            SetP2TurnBanner();
        }
        else if (isInPassiveBattlePhase())
        {
            // In a passive battle phase the opponent's turn start is re-entered instead of ending
            // the turn.
            SetP2TurnStart();
        }
        else if (this.Players[(int)PlayerType.User].pinned == false && this.Players[(int)PlayerType.User].inSubmission == false)
        {
            // SetP2EndTurn fires the opponent's TurnEnd passive abilities and then moves to
            // P2TurnStart.
            SetP2EndTurn();
        }
        else
        {
            // Reached when the user is pinned or in submission: control goes to the user's
            // cooldown and the opponent's switch counter drops.
            SetP1Cooldown();
            DecrementSwitchCounter((int)PlayerType.Opponent);
        }
    }

    void AnimationDone_P2Ability()
    {
        StartCoroutine(AnimationDone_P2AbilityCoroutine());
    }

    IEnumerator AnimationDone_P2AbilityCoroutine()
    {
        // Because && binds tighter than ||, the puzzle-state wait applies only to a human
        // opponent. The HUD animation, ability sequence and submission sequence waits apply to AI
        // and human alike.
        while (IsHuman((int)PlayerType.Opponent) && PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Ready
                || BattleHudController.Instance.IsPlayingAnimation
                || BattleHudController.Instance.IsInAbilitySequence()
                || BattleHudController.Instance.IsInSubmissionSequence()
        )
        {
            yield return null;
        }

        ApplyCalculatedDamage();
        OnEndAbilitySequence((int)PlayerType.Opponent);

        if (IsUsingPinMeter())
        {
            // With the pin meter in use, the match count is reset and the meter is unfrozen once
            // the ability has ended.
            PinMeter.Instance.ResetCurrentMatchCount();
            PinMeter.Instance.UnfreezeForAbilityUsage();
        }

        if (this.Players[(int)PlayerType.Opponent].pinned == true || this.Players[(int)PlayerType.Opponent].inSubmission == true || inLadderState)
        {
            // In the ladder state the user gets the turn banner, even if the opponent is pinned or
            // in submission.
            if (inLadderState)
            {
                SetP1TurnBanner();
            }
            else
            {
                SetGameState(GameState.P2TurnStart);
            }
        }
        else if (wasPinned == true)
        {
            SetGameState(GameState.Idle);
            BattleHudController.Instance.BreakPinned(this.Players[(int)PlayerType.Opponent].Type, SetP2TurnBanner);
            IncrementTurnCount((int)PlayerType.Opponent);
            DecrementSwitchCounter((int)PlayerType.Opponent);
        }
        else if (wasInSubmission == true)
        {
            SetGameState(GameState.Idle);
            BattleHudController.Instance.BreakSubmission(this.Players[(int)PlayerType.Opponent].Type, SetP2TurnBanner, true);
        }
        else if (Players[(int)PlayerType.User].pinned == true)
        {
            IncrementTurnCount((int)PlayerType.Opponent);
            DecrementSwitchCounter((int)PlayerType.Opponent);
            SetP1TurnBanner();
        }
        else if (Players[(int)PlayerType.User].inSubmission == true)
        {
            SetP1TurnBanner();
        }
        else if (isInPassiveBattlePhase())
        {
            SetP2TurnStart();
        }
        else
        {
            // The ability in the HUD's selected slot decides whether the turn ends. Each link is
            // null-checked, so a missing state, item or form keeps the turn going through
            // countdown gems.
            AbilityState state = GetAbilityState(BattleHudController.Instance.SelectedSlot);

            if (state != null && state.Item != null && state.Item.Form != null && state.Item.Form.EndTurn == true)
            {
                // On this branch both opponent flags are already false, so the test comes down to
                // extraTurnCount > 0.
                if (extraTurnCount > 0 && this.Players[(int)PlayerType.Opponent].pinned == false && this.Players[(int)PlayerType.Opponent].inSubmission == false)
                {
                    DecrementExtraTurnCount();
                    BattleHudController.Instance.ShowExtraTurnBanner((int)PlayerType.Opponent, 1);
                    SetP2TurnBanner();
                }
                else
                {
                    IncrementTurnCount((int)PlayerType.Opponent);
                    DecrementSwitchCounter((int)PlayerType.Opponent);
                    SetP2Cooldown();
                }
            }
            else if (IsCPU((int)PlayerType.Opponent))
            {
                SetP2CountdownGems(SetP2AI, null);
            }
            else
            {
                SetP2CountdownGems(SetP2Turn, null);
            }
        }
    }

    /// <summary>
    /// Applies pending damage, fires the user's TurnEnd passive abilities, then sets P1TurnStart;
    /// SetP2EndTurn mirrors this for the opponent.
    /// </summary>
    void SetP1EndTurn()
    {
        ApplyCalculatedDamage();

        SetPassiveAbilityState(AbilityBattlePhase.TurnEnd, PlayerType.User);
        SetGameState(GameState.P1TurnStart);
    }

    void SetP2EndTurn()
    {
        ApplyCalculatedDamage();

        SetPassiveAbilityState(AbilityBattlePhase.TurnEnd, PlayerType.Opponent);
        SetGameState(GameState.P2TurnStart);
    }

    /// <summary>
    /// Like the other setters below, this applies pending damage before the state changes, so the
    /// next step starts with damage already settled.
    /// </summary>
    void SetP1Cooldown()
    {
        ApplyCalculatedDamage();
        SetGameState(GameState.P1Cooldown);
    }

    void SetP2Cooldown()
    {
        ApplyCalculatedDamage();
        SetGameState(GameState.P2Cooldown);
    }

    void SetP1TurnBanner()
    {
        ApplyCalculatedDamage();
        SetGameState(GameState.P1TurnBanner);
    }

    void SetP2TurnBanner()
    {
        ApplyCalculatedDamage();
        SetGameState(GameState.P2TurnBanner);
    }

    void SetP1TurnStart()
    {
        ApplyCalculatedDamage();
        SetGameState(GameState.P1TurnStart);
    }

    void SetP2TurnStart()
    {
        ApplyCalculatedDamage();
        SetGameState(GameState.P2TurnStart);
    }

    /// <summary>
    /// Stores the callback and its parameter in countdownGemsDoneCallback and
    /// countdownGemsDoneCallbackParam before entering P1CountdownGems; a later call to either
    /// countdown setter overwrites both fields.
    /// </summary>
    void SetP1CountdownGems(Action<Action> callback, object callbackParam)
    {
        ApplyCalculatedDamage();

        countdownGemsDoneCallback = callback;
        countdownGemsDoneCallbackParam = callbackParam;
        SetGameState(GameState.P1CountdownGems);
    }

    void SetP1RandomColorGems(Action action = null)
    {
        ApplyCalculatedDamage();
        SetGameState(GameState.P1RandomColorGems);
    }

    void SetP1AI(Action action = null)
    {
        ApplyCalculatedDamage();

        // Starts puzzle play, then hands off to a coroutine that waits for the puzzle to report
        // Play.
        PZGame.Instance.BeginPuzzleGameplay(true);

        StartCoroutine(FinishSetP1AI());
    }

    IEnumerator FinishSetP1AI()
    {
        // The state is held at Idle while waiting, and P1AI is set only once the puzzle state
        // reaches Play.
        SetGameState(GameState.Idle);

        while (PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Play)
        {
            yield return null;
        }

        SetGameState(GameState.P1AI);

        //If Player 1 is pinned and HP is <= 0, then just skip.
        if (Players[(int)PlayerType.User].pinned == false || Players[(int)PlayerType.User].HP > 0)
        {
            StartCoroutine(PlayerAI((int)PlayerType.User));
        }
    }

    void SetP1Turn(Action action = null)
    {
        ApplyCalculatedDamage();

        PZGame.Instance.BeginPuzzleGameplay(true);

        StartCoroutine(FinishSetP1Turn());
    }

    /// <summary>
    /// The same wait as the AI path, ending in P1Turn for human input instead of starting the AI
    /// coroutine.
    /// </summary>
    IEnumerator FinishSetP1Turn()
    {
        SetGameState(GameState.Idle);
        while (PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Play)
        {
            yield return null;
        }

        SetGameState(GameState.P1Turn);
    }

    void SetP2CountdownGems(Action<Action> callback, object callbackParam)
    {
        ApplyCalculatedDamage();

        countdownGemsDoneCallback = callback;
        countdownGemsDoneCallbackParam = callbackParam;
        SetGameState(GameState.P2CountdownGems);
    }

    void SetP2RandomColorGems(Action action = null)
    {
        ApplyCalculatedDamage();
        SetGameState(GameState.P2RandomColorGems);
    }

    /// <summary>
    /// The Action parameter gives this method the Action&lt;Action&gt; shape that
    /// SetP2CountdownGems takes as its callback.
    /// </summary>
    void SetP2AI(Action action = null)
    {
        ApplyCalculatedDamage();

        PZGame.Instance.BeginPuzzleGameplay(true);

        StartCoroutine(FinishSetP2AI());
    }

    IEnumerator FinishSetP2AI()
    {
        SetGameState(GameState.Idle);

        while (PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Play)
        {
            yield return null;
        }

        SetGameState(GameState.P2AI);

        //If Player 2 is pinned and HP is <= 0, then just skip.
        if (Players[(int)PlayerType.Opponent].pinned == false || Players[(int)PlayerType.Opponent].HP > 0)
        {
            StartCoroutine(PlayerAI((int)PlayerType.Opponent));
        }
    }

    void SetP2Turn(Action action = null)
    {
        ApplyCalculatedDamage();

        PZGame.Instance.BeginPuzzleGameplay(true);

        StartCoroutine(FinishSetP2Turn());
    }

    IEnumerator FinishSetP2Turn()
    {
        SetGameState(GameState.Idle);
        while (PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Play)
        {
            yield return null;
        }

        SetGameState(GameState.P2Turn);
    }

    void SetP1Victory()
    {
        SetGameState(GameState.P1Victory);
    }

    void SetP2Victory()
    {
        SetGameState(GameState.P2Victory);
    }

    void SetP1Defeated()
    {
        SetGameState(GameState.P1Defeated);
    }


    void SetP2Defeated()
    {
        SetGameState(GameState.P2Defeated);
    }

    void SetP2Defeated_WaitFor3Count()
    {
        SetGameState(GameState.P2Defeated_WaitFor3Count);
    }

    void SetP1Defeated_WaitFor3Count()
    {
        SetGameState(GameState.P1Defeated_WaitFor3Count);
    }
    #endregion

    /// <summary>
    /// Does nothing until IsAwakeDone is set; after that, each frame runs the state machine and
    /// then the pause check.
    /// </summary>
    public void Update()
    {
        if(!IsAwakeDone)
        {
            return;
        }

        UpdateGameState();
        CheckPause();
    }

    private void CheckPause()
    {
        // Continues only on devices that are both low-end and Android; every other device returns
        // here.
        if (!KFFLODManager.IsLowEndDevice() || !KFFLODManager.IsAndroidDevice())
        {
            return;
        }

        if (BattleTextureObject == null)
        {
            return;
        }

        // pause_check is set once the scene is hidden, so while it stays true this check does not
        // hide the scene again.
        if (pause_check == false)
        {
            if (mGameState == GameState.P1Turn ||  mGameState == GameState.P2PlayingMove)
            {
                Animator animator1 = WrestlerFightController.Instance.Wrestlers[(int)PlayerType.User].animator;
                Animator animator2 = WrestlerFightController.Instance.Wrestlers[(int)PlayerType.Opponent].animator;

                // If either wrestler's animator reports In_Idle during the user's turn or the
                // opponent's playing move, the 3D scene is hidden.
                if (animator1.GetBool("In_Idle") || animator2.GetBool("In_Idle"))
                {
                    pause_check = true;
                    Show3DScene(false);
                }
            }
        }
    }

    /// <summary>
    /// During the user's turn while input is accepted, a user wrestler with Idle_Type_Position 5
    /// who is neither in submission nor pinned makes every wrestler and the camera fire
    /// Ground_Reset.
    /// </summary>
    private void CheckIdleState()
    {
        if (mGameState == GameState.P1Turn && CanAcceptUserInput(false, false, false))
        {
            Animator animator = WrestlerFightController.Instance.Wrestlers[(int)PlayerType.User].animator;
            if (animator.GetInteger("Idle_Type_Position") == 5 &&
                !Players[(int)PlayerType.User].inSubmission && !Players[(int)PlayerType.User].pinned)
            {
                WrestlerFightController.Instance.ForceTriggerAllWrestlers("Ground_Reset");
                WrestlerFightCamera.Instance.ForceCameraTrigger("Ground_Reset");
            }
        }
    }
}
