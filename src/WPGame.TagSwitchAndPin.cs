/*
 * Runs the fight's turn-level bookkeeping around tag-team switching, pins and submissions, idle
 * camera fidgets, extra-turn broadcasts, gem drop-rate boosts and player control types. A tag
 * switch begins in PlayerTagClicked or SetForceTag, which store mTagData; a state change then
 * plays the tag animation, and CharacterSwitchTagAnimationCallback feeds mTagData into
 * SwitchCharacters. SwitchCharacters swaps the active PlayerState and wrestler model, reloads
 * animations, sets the tag cooldown, refreshes the HUD and camera, and hands the turn on through
 * SetGameState. OnBeginTurn and ResetCalculations share the per-turn damage and healing fields,
 * and the HP snapshot they take is the baseline that later damage is measured against.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public partial class WPGame : MisaFen.Singleton<WPGame>
{
        private void ResetIdleFidgit()
        {
            // Puts the fidget cycle back at its start, so the next CheckIdleFidgit call counts a
            // full five seconds before it enters a fidget.
            cur_idle_fidget_timer = 0f;
            CamAttributes cam_attributes = WrestlerFightCamera.Instance.GetCamAttributes();
            cam_attributes.CamAlignNodeAnim.SetFloat("Idle_Fidget_Cam", 0f);
            fidget_state = false;
        }

        /// <summary>
        /// Toggles the camera between its idle pose and a fidget about every five seconds: one
        /// expiry sets a random fidget value, the next fires the exit trigger.
        /// </summary>
        private void CheckIdleFidgit()
        {
            CamAttributes cam_attributes = WrestlerFightCamera.Instance.GetCamAttributes();

            AnimatorStateInfo camstate_info = cam_attributes.CamAlignNodeAnim.GetCurrentAnimatorStateInfo(0);
            
            // No fidgets run while the camera animator is enabled and sits in idle position 1. The
            // timer stops advancing while this holds.
            if (cam_attributes.CamAlignNodeAnim.enabled &&
                cam_attributes.CamAlignNodeAnim.GetInteger("Idle_Type_Cam_Position") == 1)
            {
                return;
            }

            // A pin or submission in progress also stops the cycle, and the timer stays frozen
            // until the check passes again.
            int pinned_player = GetPlayerPinned();
            if (pinned_player >= 0)
            {
                return;
            }

            int insub_player = GetPlayerInSubmission();
            if (insub_player >= 0)
            {
                return;
            }

            if (cur_idle_fidget_timer > 5f)
            {
                cur_idle_fidget_timer = 0f;
                if (fidget_state)
                {
                    cam_attributes.CamAlignNodeAnim.SetTrigger("Idle_Fidget_Exit");
                    fidget_state = false;
                }
                else
                {
                    // The integer overload of Random.Range excludes its maximum, so this picks
                    // fidget value 1 or 2, never 3.
                    cam_attributes.CamAlignNodeAnim.SetFloat("Idle_Fidget_Cam", UnityEngine.Random.Range(1,3));
                    fidget_state = true;
                }
            }
            else
            {
                // The timer grows by the frame time on each call. If the method runs once per
                // frame, the toggle comes after roughly five seconds of unbroken idle.
                cur_idle_fidget_timer += Time.deltaTime;
            }
        }

        private void CleanupBroadcastExtraTurn()
        {
            // Ends the extra-turn broadcast only when no extra turns remain and no animation event
            // is interrupting. Otherwise the flag stays on until a later call.
            if(extraTurnCount <= 0 && !WrestlerFightController.Instance.GetAnimEventInterrupt())
            {
                SetBroadcastExtraTurn(false);
            }
        }

        private void CheckBroadcastAbilityEndTurn()
        {
            // An ability in the selected HUD slot whose form has EndTurn false grants another
            // move, so the extra-turn flag is sent to both the controller and the camera.
            AbilityState abil_state = GetAbilityState(BattleHudController.Instance.SelectedSlot);
            if(abil_state != null && abil_state.Item != null && abil_state.Item.Form != null &&
                !abil_state.Item.Form.EndTurn)
            {
                SetBroadcastExtraTurn(true);
            }
        }

        /// <summary>
        /// Keeps the fight controller and the camera in step on the extra-turn flag. Both are
        /// always set to the same value.
        /// </summary>
        private void SetBroadcastExtraTurn(bool flag)
        {
            WrestlerFightController.Instance.BroadcastExtraTurn(flag);
            WrestlerFightCamera.Instance.SetExtraTurn(flag);
        }

        /// <summary>
        /// Compares by reference against Players and returns -1 when CurrentPlayer is not among
        /// them.
        /// </summary>
        public int GetCurrentPlayerIndex()
        {
            for (int i = 0; i < Players.Length; ++i)
            {
                if (CurrentPlayer == Players[i])
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the first pinned player's index. The wasPinned flag is checked inside the loop,
        /// so when it is set this returns -1 no matter which player is pinned.
        /// </summary>
        public int GetPlayerPinned()
        {
            for (int i = 0; i < Players.Length; ++i)
            {
                if (Players[i].pinned && !wasPinned)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Same search as GetPlayerPinned, but for submissions and gated by wasInSubmission.
        /// </summary>
        public int GetPlayerInSubmission()
        {
            for (int i = 0; i < Players.Length; ++i)
            {
                if (Players[i].inSubmission && !wasInSubmission)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Forwards the charge trigger to the fight controller unless a pin or submission is active
        /// or the camera is in idle position 1.
        /// </summary>
        public void SetChargeTrigger()
        {
            int pinned_player= GetPlayerPinned();
            if (pinned_player >= 0)
            {
                return;
            }

            int insub_player = GetPlayerInSubmission();
            if (insub_player >= 0)
            {
                return;
            }

            CamAttributes cam_attributes = WrestlerFightCamera.Instance.GetCamAttributes();
            if(cam_attributes.CamAlignNodeAnim.GetInteger("Idle_Type_Cam_Position") == 1)
            {
                return;
            }

            WrestlerFightController.Instance.SetChargeTrigger();
        }

        /// <summary>
        /// Makes the wrestler at newCharacterIndex the active one for the given side, then starts
        /// the next turn. A negative index keeps that side's current index.
        /// </summary>
        public void SwitchCharacters(int newCharacterIndex, MisaFen.PlayerType playerType, bool forced = false, bool fromElimination = false)
        {
            if (newCharacterIndex >= 0)
            {
                if (playerType == MisaFen.PlayerType.User)
                {
                    currentPlayerIndex = newCharacterIndex;
                }
                else
                {
                    currentOpponentIndex = newCharacterIndex;
                }
            }

            int idx = (playerType == MisaFen.PlayerType.User ? currentPlayerIndex : currentOpponentIndex);
            PlayerState[] players = (playerType == MisaFen.PlayerType.User ? UserPlayers : OpponentPlayers);
            // Players holds the active wrestler per side and is indexed by side (0 user, 1
            // opponent). It is refreshed from the team arrays here.
            Players[playerType.IntValue] = players[idx];

            SetupWrestlerModel(playerType.IntValue, idx);

            // A new copy of the style override controller is assigned to both the switched side's
            // model and the other side's model. Both therefore run on the same controller
            // instance.
            wrestler_animator = Instantiate(WrestlerFightController.Instance.StyleOverrideController);
            wrestler_animator.name = "clone" + newCharacterIndex.ToString();
            WrestlerFightController.Instance.Wrestlers[(int)playerType].animator.runtimeAnimatorController = wrestler_animator;
            WrestlerFightController.Instance.Wrestlers[(int)(!playerType)].animator.runtimeAnimatorController = wrestler_animator;

            // Animation packages are reloaded after the models and controller change, so they bind
            // to the new wrestlers.
            ReloadRuntimeAnimationPackages();

            // Only a voluntary switch starts a cooldown, taken from the incoming wrestler. A
            // forced tag leaves the counter as it was.
            if (!forced)
            {
                int cooldown = GetTagCooldown(Players[playerType.IntValue]);
                if (playerType == MisaFen.PlayerType.User)
                {
                    playerSwitchCounter = cooldown;
                }
                else
                {
                    opponentSwitchCounter = cooldown;
                }
            }

            UpdateFightBoost(false, fightCardMode || factionFeudMode);
            BattleHudController.Instance.SetupPortraits();
            BattleHudController.Instance.PopulateMoveTiles(playerType);
            BattleHudController.Instance.UpdateHealthBar(playerType.IntValue, -1, -1, true, true);
            WrestlerFightController.Instance.UpdateWrestlerSwitch();
            WrestlerFightCamera.Instance.UpdateWrestlerSizeParameters();

            if(playerType == MisaFen.PlayerType.User)
            {
                WrestlerFightCamera.Instance.UpdateP1Target(false);
            }

            if (playerType == MisaFen.PlayerType.User)
            {
                BattleHudController.Instance.FinishPlayerSwitch();
            }
            else
            {
                BattleHudController.Instance.FinishOpponentSwitch();
            }

            // After a forced tag the turn goes to the other side: the switched side was the one
            // being forced out, so the opponent plays next.
            if (forced)
            {
                playerType = !playerType;
            }

            OnStartTurn(Players[playerType.IntValue]);

            if (playerType == MisaFen.PlayerType.User)
            {
                // An elimination switch shows the turn banner first. Otherwise a CPU side is
                // handed to its AI and a human side enters its turn state directly.
                if (fromElimination)
                {
                    SetGameState(GameState.P1TurnBanner);
                }
                else if(IsCPU(playerType.IntValue))
                {
                    SetP1AI(null);
                }
                else
                {
                    SetGameState(GameState.P1Turn);
                }
            }
            else
            {
                if (fromElimination)
                {
                    SetGameState(GameState.P2TurnBanner);
                }
                else if(IsCPU(playerType.IntValue))
                {
                    SetP2AI(null);
                }
                else
                {
                    SetGameState(GameState.P2Turn);
                }
            }
        }

        /// <summary>
        /// In AI-vs-AI mode, preview boosts are computed first from both teams' wrestler lists.
        /// Live fight boosts then update, and gem drop rates are recalculated from them with the
        /// non-initial rates.
        /// </summary>
        private void UpdateFightBoost(bool _init, bool _fc)
        {
            if(useAIvsAISettings)
            {
                BoostController.Instance.UpdatePreviewBoosts(
                    UserPlayers.ToList().ConvertAll(p=>{return p.Wrestler;}).ToArray(),
                    OpponentPlayers.ToList().ConvertAll(p=>{return p.Wrestler;}).ToArray(),
                    fightCardMode || factionFeudMode);
            }
            BoostController.Instance.UpdateFightBoosts(_init, _fc);
            UpdateDropRate(false);
        }

        public void ReloadRuntimeAnimationPackages()
        {
            WrestlerFightController.Instance.LoadRuntimeStrikeAnimations();
            WrestlerFightController.Instance.LoadRuntimeAbilityAnimations();
            WrestlerFightController.Instance.LoadRuntimeLeafNodeAnimations();
            WrestlerFightController.Instance.LoadRuntimeGenericAnimations();
            // Victory animations load as a coroutine, so they may still be loading after this
            // method returns. The other loads are direct calls made in order.
            StartCoroutine(WrestlerFightController.Instance.LoadRuntimeVictoryAnimations());
            WrestlerFightController.Instance.InitAbilityProp();
            BattleHudController.Instance.UIAttachBonesInit();
        }

        /// <summary>
        /// Rebuilds each gem type's weight bonus from both sides' boosts and reports whether the
        /// combined bonus is positive. Rainbow gems are cleared but never given a bonus.
        /// </summary>
        public bool UpdateDropRate(bool _initial)
        {
            // All bonuses are cleared first, so repeated calls replace the old bonuses instead of
            // stacking on them.
            foreach(GemType gt in Enum.GetValues(typeof(GemType)))
            {
                DataManager<GemDataManager, GemData>.Instance.ClearWeightBonus(gt);
            }

            int total_percent = 0;
            foreach(GemType gt in Enum.GetValues(typeof(GemType)))
            {
                if(gt == GemType.Rainbow)
                {
                    continue;
                }

                GemData gd = DataManager<GemDataManager, GemData>.Instance.GetDataByGemType(gt);
                if(gd != null)
                {
                    int orig_weight = gd.NormalWeight;
                    int additional_percent = 0;

                    if(!_initial)
                    {
                        // Each side's boost is measured as the difference from the normal weight.
                        // For example, weight 10 with the user boosted to 12 and the opponent left
                        // at 10 gives an extra 2 for that gem type.
                        additional_percent += BoostController.Instance.ApplyDropRate(MisaFen.PlayerType.User, orig_weight, gt) - orig_weight;
                        additional_percent += BoostController.Instance.ApplyDropRate(MisaFen.PlayerType.Opponent, orig_weight, gt) - orig_weight;
                    }
                    else
                    {
                        additional_percent += BoostController.Instance.ApplyInitialDropRate(MisaFen.PlayerType.User, orig_weight, gt) - orig_weight;
                        additional_percent += BoostController.Instance.ApplyInitialDropRate(MisaFen.PlayerType.Opponent, orig_weight, gt) - orig_weight;
                    }

                    // A type whose side deltas cancel out or are zero gets no bonus entry, though
                    // it still adds its zero to the total.
                    if (additional_percent != 0)
                    {
                        DataManager<GemDataManager, GemData>.Instance.AddWeightBonusPercentage(gt, additional_percent);
                    }

                    total_percent += additional_percent;
                }
            }

            // Negative totals from weight reductions also return false, as does a sum of zero.
            return total_percent > 0;
        }

        /// <summary>
        /// Adds a turn to the player's count and, when AI-vs-AI logging is on, mirrors it into that
        /// wrestler's stats.
        /// </summary>
        private void IncrementTurnCount(int playerIndex)
        {
            if (playerIndex >= 0 && playerIndex < Players.Length)
            {
                ++Players[playerIndex].TurnCount;
                if(enableAIvsAILogging)
                {
                    AIvsAIWrestlerStats wrestler_stats = GetAIvsAIWrestlerStats(Players[playerIndex]);
                    if(wrestler_stats != null)
                    {
                        wrestler_stats.turnCount = Players[playerIndex].TurnCount;
                    }
                }
            }

            if (enableAIvsAILogging)
            {
                // Counts turns until each ability is ready, using a negative count while it
                // charges. Starting from 0, the count becomes -1, -2, -3; if the ability is usable
                // on the third call, it is stored as 3. A positive value is final, because the <=
                // 0 check then skips it.
                foreach(AbilityState abil_state in Players[playerIndex].AbilitySet)
                {
                    //are we ready to use this ability?
                    AIvsAIAbilityStats abil_stats = GetAIvsAIAbilityStats(abil_state);
                    if(abil_stats != null && abil_stats.fullChargeTurnCount <= 0)
                    {
                        abil_stats.fullChargeTurnCount--;
                        if (abil_state.CanBeUsed())
                        {
                            abil_stats.fullChargeTurnCount = Mathf.Abs(abil_stats.fullChargeTurnCount);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Team 0 is the user and team 1 the opponent. Any other index does nothing. The counter is
        /// clamped at zero and then shown on the HUD.
        /// </summary>
        private void DecrementSwitchCounter(int teamIndex)
        {
            switch (teamIndex)
            {
                case 0:
                    playerSwitchCounter--;
                    if (playerSwitchCounter < 0)
                    {
                        playerSwitchCounter = 0;
                    }
                    BattleHudController.Instance.UpdatePlayerSwitchCounter();
                    break;
                case 1:
                    opponentSwitchCounter--;
                    if (opponentSwitchCounter < 0)
                    {
                        opponentSwitchCounter = 0;
                    }
                    BattleHudController.Instance.UpdateOpponentSwitchCounter();
                    break;
            }
        }

        public bool IsUsingPinMeter()
        {
            return true;
        }

        public bool IsUsingHealthBars()
        {
            return true;
        }

        public bool IsUsingLadderUI()
        {
            return(false);
        }

        /// <summary>
        /// Starts a user tag to the bench wrestler at index. It returns false for the active
        /// wrestler, an index out of range or an eliminated wrestler.
        /// </summary>
        public bool PlayerTagClicked(int index, bool isFromElimination = false)
        {
            if(index == currentPlayerIndex || index < 0 || index >= UserPlayers.Length || UserPlayers[index].Eliminated)
            {
                return false;
            }

            QuestData qd = MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;

            // Tagging needs a user team of more than one wrestler. The tag may happen during a
            // pending tag choice, or during the user's turn while the puzzle is in play, the
            // cooldown is zero and the active wrestler is neither pinned nor in a submission.
            if (qd.PlayerTeamSize > 1)
            {
                if (mGameState == GameState.P1TagSwitchChoice ||
                    (mGameState == GameState.P1Turn &&
                    PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.Play && playerSwitchCounter <= 0 &&
                    !Players[0].pinned && !Players[0].inSubmission))
                {
                    // The tag request is kept in mTagData until the switch animation finishes and
                    // CharacterSwitchTagAnimationCallback applies it.
                    mTagData = new TagData(MisaFen.PlayerType.User, index, false, isFromElimination);
                    BattleHudController.Instance.StartPlayerSwitch(PlayerSwitchCallback);
    
                    return true;
                }
            }
            return false;
        }

        private void WrestlerEntranceLoadDoneCallback()
        {
            LoadingScreenController.HideWaitIndicator();
        }

        private void WrestlerEntranceDoneCallback()
        {
            SetGameState(GameState.Intro);
        }

        private void PlayerSwitchCallback()
        {
            SetGameState(GameState.P1TagSwitch);
        }

        private void OpponentSwitchCallback()
        {
            SetGameState(GameState.P2TagSwitch);
        }

        /// <summary>
        /// Clears the user's cooldown before prompting for a wrestler, so that PlayerTagClicked
        /// accepts the pick made in the choice state.
        /// </summary>
        private void PlayerSwitchChoiceCallback()
        {
            playerSwitchCounter = 0;
            BattleHudController.Instance.UpdatePlayerSwitchCounter();

            BattleHudController.Instance.PlayerTeamController.ShowCharacterChoicePrompt(true);

            SetGameState(GameState.P1TagSwitchChoice);
        }

        /// <summary>
        /// Applies the switch stored by PlayerTagClicked or SetForceTag. It must run only after one
        /// of them has set mTagData.
        /// </summary>
        public void CharacterSwitchTagAnimationCallback()
        {
            SwitchCharacters(mTagData.newCharacterIndex, mTagData.playerType, mTagData.isForced, mTagData.isFromElimination);
        }

        public void OpponentTagClicked(int index)
        {
        }

        /// <summary>
        /// A kickout from a pin. In the ladder state it only marks a ladder win; otherwise it
        /// clears the pin, its gem count and its effects, and re-centers the pin meter.
        /// </summary>
        public void BreakPin(PlayerState player)
        {
            inPinEvent = false;
            player.ClearIncreasedDamageWhilePinned();
            if(inLadderState)
            {
                ladderWin = true;
            }
            else
            {
                PlayerState otherPlayer = (player != Players[0] ? Players[0] : Players[1]);
                BattleHudController.Instance.SetupRefereeKickoutImage(player);
                player.pinnedGemCount = 0;
                player.pinned = false;
                BattleHudController.Instance.pinMeter.SetPinnedFX((player.Type == MisaFen.PlayerType.User), false);
                BattleHudController.Instance.UpdatePinnedIcon();
                PinMeter.Instance.Center(true);
            }

            PZGameBoard.Instance.ResetForceBreakPin();

            if (player.Type == MisaFen.PlayerType.User)
            {
                // A user kickout moves the tutorial step along, if the step before it is complete.
                TutorialController.Instance.StartTutorialIfPrevStateComplete("Fight4_PlayerKickout");
            }
        }

        /// <summary>
        /// Clears a pin like BreakPin but with no ladder check, no pinned-icon refresh and no
        /// tutorial step.
        /// </summary>
        public void ExitPin(PlayerState player)
        {
            inPinEvent = false;
            player.ClearIncreasedDamageWhilePinned();
            BattleHudController.Instance.SetupRefereeKickoutImage(player);
            player.pinnedGemCount = 0;
            player.pinned = false;
            BattleHudController.Instance.pinMeter.SetPinnedFX((player.Type == MisaFen.PlayerType.User), false);
            PinMeter.Instance.Center(true);
            PZGameBoard.Instance.ResetForceBreakPin();
        }

        /// <summary>
        /// Falls back to a single wrestler when no quest is active.
        /// </summary>
        public static int GetPlayerWrestlerCount()
        {
            QuestData qd = MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
            if (qd != null)
            {
                return qd.PlayerTeamSize;
            }

            return 1;
        }

        public static int GetOpponentWrestlerCount()
        {
            QuestData qd = MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
            if (qd != null)
            {
                return qd.GetOpponentWrestlerCount();
            }

            return 1;
        }

        public static bool IsTagMode(int teamId)
        {
            QuestData qd = MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
            if (qd != null)
            {
                // The check returns true when the chosen side has more than one wrestler. A
                // positive teamId reads the player team, otherwise the opponent team.
                int xvyTeamSize = (teamId > 0 ? qd.PlayerTeamSize : qd.GetOpponentWrestlerCount());
                return xvyTeamSize > 1;
            }

            return false;
        }

        public static XvYMatchType GetMatchType()
        {
            QuestData qd = MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
            if (qd != null)
            {
                return qd.GetXvYMatchType(false);
            }

            return XvYMatchType.SINGLE;
        }

        /// <summary>
        /// Hides or shows a model by toggling each non-null renderer. Its animator is toggled too,
        /// so a hidden model does not animate.
        /// </summary>
        public void EnableWrestlerRenderers(WrestlerModel wrestler, bool enable)
        {
            Renderer[] rs = wrestler.renderers;
            foreach (Renderer r in rs)
            {
                if (r != null)
                {
                    r.enabled = enable;
                }
            }
            wrestler.animator.enabled = enable;
        }

        /// <summary>
        /// Replaces the side's active model with the team's model at playerIndex and carries the
        /// outgoing model's idle pose over to it.
        /// </summary>
        private void SetupWrestlerModel(int teamIndex, int playerIndex, float idle_type_override = 0f)
        {
            Vector3 playerStagePosition = Vector3.zero;
            Quaternion playerStageRotation = Quaternion.identity;

            // The override applies only when the side has no current model. Otherwise the outgoing
            // animator's Idle_Type value replaces it.
            float idleType = idle_type_override;

            WrestlerModel wrestlerModel = WrestlerFightController.Instance.Wrestlers[teamIndex];
            if (wrestlerModel != null)
            {
                Animator animator = wrestlerModel.animator;
                idleType = animator.GetFloat("Idle_Type");
                EnableWrestlerRenderers(wrestlerModel, false);
            }

            // Enabling happens after the swap in Wrestlers, so if both indices resolve to the same
            // model it ends up visible.
            wrestlerModel = WrestlerFightController.Instance.WrestlersByType[teamIndex][playerIndex];
            WrestlerFightController.Instance.Wrestlers[teamIndex] = wrestlerModel;

            if (wrestlerModel != null)
            {
                Animator animator = wrestlerModel.animator;
                EnableWrestlerRenderers(wrestlerModel, true);
                wrestlerModel.gameObject.SetActive(true);

                animator.SetFloat("Idle_Type", idleType);
                // The integer parameter truncates the float: an idle type of 1.7 becomes position
                // 1.
                animator.SetInteger("Idle_Type_Position", (int)idleType);
                animator.SetBool("ExtraTurn", true);
            }
        }

        /// <summary>
        /// Runs the start-of-turn effects for playerIndex, treating the other index in a two-player
        /// match as the other side.
        /// </summary>
        private void OnBeginTurn(int playerIndex)
        {
            int otherIndex = (playerIndex == 0 ? 1 : 0);
            // The previous outcome trigger survives while either player is pinned or in a
            // submission, so that event can finish across turn boundaries.
            if (!Players[playerIndex].pinned &&
                !Players[playerIndex].inSubmission &&
                !Players[otherIndex].pinned &&
                !Players[otherIndex].inSubmission)
            {
                outcomeTrigger = OutcomeTrigger.none;
            }

            PZGame.Instance.OnBeginTurn();

            // Takes a new HP snapshot and clears damage totals before bleed and recurring effects,
            // so their damage counts toward this turn.
            ResetCalculations();

            if (IsUsingPinMeter())
            {
                PinMeter.Instance.ResetCurrentMatchCount();
                PinMeter.Instance.ProcessPinMeterFreeze();
            }

            Players[playerIndex].ProcessRecurringEffects(Players[otherIndex]);
            Players[playerIndex].ProcessDamageBoost();
            int bleedDamage = Players[playerIndex].CalculateBleedDamage();
            if (bleedDamage > 0)
            {
                ApplyDamage(Players[playerIndex], bleedDamage, false, false, false, false, GemType.None, AbilityType.None);
            }

            PZGameBoard.Instance.AddToCountdownGems(GemModifierData.AffectedPlayer.Owner, -1, false);

            // With auto charge-up on, a free player tops up every ability, or only finishers when
            // the finisher-only setting is on. A player in a submission instead loses one unit on
            // each ability with any charge, unless the turn is an extra turn.
            if(Feature_AutoAbilityChargeUp_Version >= 1)
            {
                PlayerState p = Players[playerIndex];
                if (!p.pinned && !p.inSubmission && !inLadderState)
                {
                    for (int i = 0; i < p.AbilitySet.Count; i++)
                    {
                        AbilityState abilityState = p.AbilitySet[i];
                        if (abilityState != null)
                        {
                            if (!MiscParams.AutoAbilityChargeUpFinisherOnly || abilityState.IsFinisher())
                            {
                                BattleHudController.Instance.FillAbilityMeter(abilityState, MiscParams.AutoAbilityChargeUpAmount, false, GemType.None, false);
                            }
                        }
                    }
                }
                else if (p.inSubmission && !takingExtraTurn)
                {
                    for (int i = 0; i < p.AbilitySet.Count; i++)
                    {
                        AbilityState abilityState = p.AbilitySet[i];
                        if (abilityState != null && (int)abilityState.CostFilled > 0)
                        {
                            BattleHudController.Instance.FillAbilityMeter(abilityState, -1f, false, GemType.None, false);
                        }
                    }
                }
            }

            // Cleared last, because the submission drain above must read the flag left by the
            // previous turn.
            takingExtraTurn = false;
        }

        /// <summary>
        /// Sets the per-turn damage and healing fields back to their start values and records both
        /// players' current HP. This snapshot is the baseline the turn's damage is measured
        /// against.
        /// </summary>
        private void ResetCalculations()
        {
            PZGame.Instance.ResetCalculations();
            accumulatedDamage[0] = 0;
            accumulatedDamage[1] = 0;
            origHPBeforeDamage[0] = (int)Players[0].HP;
            origHPBeforeDamage[1] = (int)Players[1].HP;
            mTEMPComboCount = 0;
            CalculateDamage_player = null;
            CalculateDamage_endOfTurn = false;
            CalculateDamage_wasPinned = false;
            damageFromStrikeAndBlock = 0f;
            damageRemaining = 0d;
            damageRemainingFractionalPart = 0d;
            origCalculatedDamage = 0d;
            healingRemaining = 0d;
            healingRemainingFractionalPart = 0d;
            origCalculatedHealing = 0d;
            calculatedPinnedGemCount = 0;
        }

        /// <summary>
        /// Plays the tag animation from the side's active model to the model at mTagData's index.
        /// The other side's active model is passed as the defender.
        /// </summary>
        public void TriggerTagSwitchAnimationSequence(bool isUser)
        {
            int cur_index = (isUser ? currentPlayerIndex : currentOpponentIndex);
            PlayerState[] players = (isUser ? UserPlayers : OpponentPlayers);
            int new_index = mTagData.newCharacterIndex;

            MisaFen.PlayerType pt = (isUser ? MisaFen.PlayerType.User : MisaFen.PlayerType.Opponent);

            List<WrestlerModel> temp = WrestlerFightController.Instance.WrestlersByType[(int)pt];

            Animator attack_anim = temp[cur_index].animator;
            Animator tag_anim = temp[new_index].animator;

            BattleMessagesController.Instance.ShowNewOpponent(players[new_index]);
            WrestlerModel defender = WrestlerFightController.Instance.Wrestlers[(int)(!pt)];

            WrestlerFightController.Instance.PlayTagSwitch(mTagData,
                                                            temp[cur_index], temp[new_index],
                                                            defender);
        }

        /// <summary>
        /// Pauses both wrestlers and the camera, then picks a teammate to bring in for the player
        /// whose turn it is. If none is found, it returns with the animators still paused.
        /// </summary>
        public void SetForceTag()
        {
            Animator attack_anim = WrestlerFightController.Instance.Wrestlers[(int)MisaFen.PlayerType.User].animator;
            Animator defe_anim = WrestlerFightController.Instance.Wrestlers[(int)MisaFen.PlayerType.Opponent].animator;

            attack_anim.speed = 0;
            defe_anim.speed = 0;
            WrestlerFightCamera.Instance.GetCamAttributes().CamAlignNodeAnim.speed = 0;

            MisaFen.PlayerType forced_player = currentPlayer == Players[0] ? MisaFen.PlayerType.User : MisaFen.PlayerType.Opponent;
            int other_index = getAvailableTeammateIndex(forced_player.IntValue);
            if( other_index < 0)
            {
                return;
            }

            // The tag is marked forced, which skips the cooldown in SwitchCharacters and passes
            // the turn to the other side.
            mTagData = new TagData(forced_player, other_index, true, false);

            if (forced_player == MisaFen.PlayerType.User)
            {
                SetGameState(GameState.P1ForceTag);
            }
            else
            {
                SetGameState(GameState.P2ForceTag);
            }
        }

        private void TriggerForceTagAnimationSequence(bool isUser)
        {
            int cur_index = (isUser ? currentPlayerIndex : currentOpponentIndex);
            // The incoming wrestler is the teammate chosen by the lookup, stored in
            // mTagData.newCharacterIndex, which the animation call also receives.
            int new_index = mTagData.newCharacterIndex;
            PlayerState[] players = (isUser ? UserPlayers : OpponentPlayers);
            // An index past the end of the team falls back to the first wrestler when choosing
            // which model animates in.
            if (new_index >= players.Length)
            {
                new_index = 0;
            }

            MisaFen.PlayerType pt = (isUser ? MisaFen.PlayerType.User : MisaFen.PlayerType.Opponent);

            List<WrestlerModel> temp = WrestlerFightController.Instance.WrestlersByType[(int)pt];

            Animator attack_anim = temp[cur_index].animator;
            Animator tag_anim = temp[new_index].animator;

            WrestlerModel defender = WrestlerFightController.Instance.Wrestlers[(int)(!pt)];
            WrestlerFightController.Instance.PlayTagSwitch(mTagData,
                                                            temp[cur_index], temp[new_index],
                                                            defender);
        }

        /// <summary>
        /// Builds a wrestler from the AI-vs-AI settings asset. Opponent indices come after the
        /// player team, so with a player team of 2, opponent index 1 reads entry 3.
        /// </summary>
        private WrestlerItem GetDebugWrestler(int playerType, int index)
        {
            if(useAIvsAISettings)
            {
                AIvsAISettings cfg = (AIvsAISettings)Resources.Load("AIvsAISettings", typeof(AIvsAISettings));
                if(cfg != null)
                {
                    if(cfg.matches != null && cfg.matches.Length > 0)
                    {
                        if(currentAIvsAIMatchIndex >= 0 && currentAIvsAIMatchIndex < cfg.matches.Length)
                        {
                            int player_size = cfg.matches[currentAIvsAIMatchIndex].matchType.playerTeamSize;
                            int idx = index + (playerType == 1 ? player_size : 0);
                            if(idx >= 0 && idx < cfg.matches[currentAIvsAIMatchIndex].wrestlers.Length)
                            {
                                AIvsAISettings.WrestlerSetting wrestler_setting = cfg.matches[currentAIvsAIMatchIndex].wrestlers[idx];
                                // An entry with no abilities or trainers reuses the last non-empty
                                // ones seen, so a list applies to later entries until another
                                // replaces it.
                                WrestlerItem wi = new WrestlerItem(wrestler_setting,
                                    (wrestler_setting.abilities != null && wrestler_setting.abilities.Length > 0 ? null : lastAbilities),
                                    (wrestler_setting.trainers != null && wrestler_setting.trainers.Length > 0 ? null : lastTrainers));
                                if (wrestler_setting.abilities != null && wrestler_setting.abilities.Length > 0)
                                {
                                    lastAbilities = wrestler_setting.abilities;
                                }
                                if (wrestler_setting.trainers != null && wrestler_setting.trainers.Length > 0)
                                {
                                    lastTrainers = wrestler_setting.trainers;
                                }
                                if (wi != null)
                                {
                                    // The wrestler starts at full health. Any missing settings,
                                    // match or entry gives null.
                                    wi.CurrentHP = wi.HP;
                                    return wi;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        private WrestlerItem GetRandomWrestler()
        {
            // The integer Range excludes its maximum, so the index runs from 0 up to the data
            // count minus one.
            int characterIndex = UnityEngine.Random.Range(0, DataManager<WrestlerDataManager, WrestlerData>.Instance.GetDataCount());
            WrestlerData wrestlerData = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(characterIndex);
            WrestlerItem wrestler = new WrestlerItem(wrestlerData, 0);

            return wrestler;
        }

        /// <summary>
        /// Resets one player's damage baseline to current HP, like ResetCalculations does for both.
        /// </summary>
        public void SaveHP(int playerIndex)
        {
            origHPBeforeDamage[playerIndex] = (int)Players[playerIndex].HP;
            accumulatedDamage[playerIndex] = 0;
        }

        public void SetNotchCount(int count)
        {
            notchCountOverride = count;
            PinMeter.Instance.SetNotchCount(GetNotchCount());
        }

        /// <summary>
        /// An override of 0 means none, and the count is then read from the notch-count type.
        /// </summary>
        public int GetNotchCount()
        {
            return (notchCountOverride == 0 ? GetNotchCount(pinMeterNotchCount) : notchCountOverride);
        }

        /// <summary>
        /// A type outside the notch table gives 0 notches.
        /// </summary>
        public int GetNotchCount(PinMeterNotchCountType pinMeterNotchCount)
        {
            int i = (int)pinMeterNotchCount;
            if (i >= 0 && i < pinMeterNotchCountArray.Length)
            {
                return pinMeterNotchCountArray[i];
            }
            return 0;
        }

        public void SetPlayerControlType(int playerIndex, PlayerControlType t)
        {
            if(playerControlTypes != null && playerIndex >= 0 && playerIndex < playerControlTypes.Length)
            {
                playerControlTypes[playerIndex] = t;
            }
        }
        /// <summary>
        /// Without a stored entry, player 0 counts as human and any other index as CPU.
        /// </summary>
        public PlayerControlType GetPlayerControlType(int playerIndex)
        {
            if(playerControlTypes != null && playerIndex >= 0 && playerIndex < playerControlTypes.Length)
            {
                return playerControlTypes[playerIndex];
            }
            return (playerIndex == 0 ? PlayerControlType.Human : PlayerControlType.CPU);
        }
        public bool IsHuman(int playerIndex)
        {
            return GetPlayerControlType(playerIndex) == PlayerControlType.Human;
        }
        public bool IsCPU(int playerIndex)
        {
            return GetPlayerControlType(playerIndex) == PlayerControlType.CPU;
        }

        /// <summary>
        /// Player 1 is set to CPU in both cases; the flag only changes player 0.
        /// </summary>
        public void SetAIvsAI(bool b)
        {
            SetPlayerControlType(0, (b ? PlayerControlType.CPU : PlayerControlType.Human));
            SetPlayerControlType(1, PlayerControlType.CPU);
        }
}
