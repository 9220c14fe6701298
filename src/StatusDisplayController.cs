/*
 * Shows the current player's start-of-turn status announcements one at a time and builds their
 * localized texts. ShowStatusStack walks the player's effect lists in a fixed order and calls a
 * Show method for each entry. That method fills the user or opponent panel and plays its show
 * tween, whose callback starts WaitToClose. After timeToShowStatus, WaitToClose plays the hide
 * tween, whose callback runs ResetAnimating. The shared mAnimating flag lets the coroutine wait
 * for that chain to finish before moving on, and the Show methods also store the FX prefab and gem
 * colour that TriggerParticleFX later spawns.
 */
using MisaFen;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;

public class StatusDisplayController : Singleton<StatusDisplayController>
{
    /// <summary>
    /// Grouping that decides in which pass of ShowStatusStack a recurring effect is shown;
    /// GetStackType assigns it from the effect's script name.
    /// </summary>
    public enum StackType
    {
        buff = 0,
        debuff,
        status,
    }

    public LORNETIATextMeshProUGUI statusDescP1;
    public LORNETIATextMeshProUGUI statusDescP2;
    public LORNETIATextMeshProUGUI turnsLeftP1;
    public LORNETIATextMeshProUGUI turnsLeftP2;
    public LORNETIATextMeshProUGUI warningMessageText;

    public GameObject fxParentP1;
    public GameObject fxParentP2;

    public GameObject fxPrefabDamBoost;
    public GameObject fxPrefabDamReduce;
    public GameObject fxPrefabBleed;
    public GameObject fxPrefabStun;
    public GameObject fxPrefabHeal;

    public float timeToShowStatus = 1.5f;
    public float timeBetweenStatuses = 0.5f;

    public UITweenController showStatusP1Tween;
    public UITweenController hideStatusP1Tween;
    public UITweenController showStatusP2Tween;
    public UITweenController hideStatusP2Tween;
    public UITweenController showWarningMessage;

    /// <summary>
    /// Side whose panel is open for the current status; set by each Show method and read later by
    /// WaitToClose to choose which hide tween to play.
    /// </summary>
    PlayerType mCurPlayer;
    /// <summary>
    /// True while one status is on screen; ShowStatusStack sets it before each Show call and polls
    /// it every frame until ResetAnimating clears it at the end of the hide tween.
    /// </summary>
    bool mAnimating = false;

    /// <summary>
    /// FX choice for the most recent status, plus the gem tint that is applied only to the damage
    /// boost and reduce prefabs; both are read by TriggerParticleFX.
    /// </summary>
    GameObject mCurFXPrefab;
    Color mFXColor;

    protected override void Awake()
    {
        base.Awake();

    }

    /// <summary>
    /// Starts the stack as a coroutine on this behaviour, so callers don't have to run one
    /// themselves.
    /// </summary>
    public void StartStatusStack()
    {
        StartCoroutine(ShowStatusStack());
    }

    /// <summary>
    /// Display order is damage boosts, buff recurring effects, bleeds, debuff recurring effects,
    /// other status recurring effects except SkipNumberOfTurns, and last the opponent's
    /// SkipNumberOfTurns effects. Each entry waits for its show and hide chain, then pauses
    /// timeBetweenStatuses seconds. With the defaults, each status stays up 1.5 s after its show
    /// tween, plus the hide tween and a 0.5 s gap.
    /// </summary>
    public IEnumerator ShowStatusStack()
    {
        var player = WPGame.Instance.CurrentPlayer;
        var opp = WPGame.Instance.OpponentPlayer;

        if (player.damageBoostList.Count > 0)
        {
            foreach (var dInfo in player.damageBoostList)
            {
                // Must be set before the Show call, because the wait below only ends when the hide
                // tween's callback clears it.
                mAnimating = true;

                ShowDamageBoostStatus(dInfo, player.Type);

                while (mAnimating)
                {
                    yield return null;
                }

                yield return new WaitForSeconds(timeBetweenStatuses);
            }
        }

        if (player.recurringEffectList.Count > 0)
        {
            foreach (var rInfo in player.recurringEffectList)
            {
                // Only buff-type effects are shown here; the same list is walked again below for
                // the debuff and status types, so each effect appears at most once.
                if (GetStackType(rInfo.Type) == StackType.buff)
                {
                    mAnimating = true;

                    ShowRecurringStatus(rInfo, player.Type);

                    while (mAnimating)
                    {
                        yield return null;
                    }

                    yield return new WaitForSeconds(timeBetweenStatuses);
                }
            }
        }

        if (player.bleedList.Count > 0)
        {
            foreach (var bInfo in player.bleedList)
            {
                mAnimating = true;

                ShowBleedStatus(bInfo, player.Type);

                while (mAnimating)
                {
                    yield return null;
                }

                yield return new WaitForSeconds(timeBetweenStatuses);
            }
        }

        if (player.recurringEffectList.Count > 0)
        {
            foreach (var rInfo in player.recurringEffectList)
            {
                if (GetStackType(rInfo.Type) == StackType.debuff)
                {
                    mAnimating = true;

                    ShowRecurringStatus(rInfo, player.Type);

                    while (mAnimating)
                    {
                        yield return null;
                    }

                    yield return new WaitForSeconds(timeBetweenStatuses);
                }
            }

            foreach (var rInfo in player.recurringEffectList)
            {
                // SkipNumberOfTurns is left out of this pass; it is announced only from the
                // opponent's list in the final pass.
                if (GetStackType(rInfo.Type) == StackType.status &&
                    rInfo.Type != "SkipNumberOfTurns")
                {
                    mAnimating = true;

                    ShowRecurringStatus(rInfo, player.Type);

                    while (mAnimating)
                    {
                        yield return null;
                    }

                    yield return new WaitForSeconds(timeBetweenStatuses);
                }
            }
        }

        // The opponent's skip-turn effects are announced only when the current player is neither
        // pinned nor in submission.
        if (opp.recurringEffectList.Count > 0 &&
            !player.pinned &&
            !player.inSubmission)
        {
            foreach (var rInfo in opp.recurringEffectList)
            {
                if (rInfo.Type == "SkipNumberOfTurns")
                {
                    mAnimating = true;

                    // Passed player.Type, so the effect appears on the current player's panel even
                    // though it comes from the opponent's list.
                    ShowRecurringStatus(rInfo, player.Type);

                    while (mAnimating)
                    {
                        yield return null;
                    }

                    yield return new WaitForSeconds(timeBetweenStatuses);
                }
            }
        }
    }

    /// <summary>
    /// Clears both panels first so only the side being shown has text. A non-negative
    /// damageBoostPercent picks the boost FX and wording, and a negative one picks the reduce pair.
    /// player must be User or Opponent: for any other value no tween plays, ResetAnimating is never
    /// reached and ShowStatusStack keeps waiting.
    /// </summary>
    public void ShowDamageBoostStatus(PlayerState.DamageBoostInfo statusInfo, PlayerType player)
    {
        statusDescP1.text = string.Empty;
        statusDescP2.text = string.Empty;

        if (turnsLeftP1 != null)
        {
            turnsLeftP1.text = string.Empty;
        }

        if (turnsLeftP2 != null)
        {
            turnsLeftP2.text = string.Empty;
        }

        mCurPlayer = player;

        mCurFXPrefab = (statusInfo.damageBoostPercent >= 0) ? fxPrefabDamBoost : fxPrefabDamReduce;

        mFXColor = Singleton<SharedSpritesHolder>.Instance.GetGemColor(statusInfo.color);

        if (mCurPlayer == PlayerType.User)
        {
            statusDescP1.text = GetDamageBoostText(statusInfo);

            // When the show tween ends, WaitToClose keeps the panel up for timeToShowStatus and
            // then hides it.
            showStatusP1Tween.PlayWithCallback(delegate()
            {
                StartCoroutine(WaitToClose());
            }, true);
        }
        else if (mCurPlayer == PlayerType.Opponent)
        {
            statusDescP2.text = GetDamageBoostText(statusInfo);

            showStatusP2Tween.PlayWithCallback(delegate()
            {
                StartCoroutine(WaitToClose());
            }, true);
        }
    }

    /// <summary>
    /// Same flow as ShowDamageBoostStatus, with the bleed FX and text. mFXColor keeps its previous
    /// value, but TriggerParticleFX tints only the damage prefabs.
    /// </summary>
    public void ShowBleedStatus(PlayerState.BleedInfo statusInfo, PlayerType player)
    {
        statusDescP1.text = string.Empty;
        statusDescP2.text = string.Empty;

        if (turnsLeftP1 != null)
        {
            turnsLeftP1.text = string.Empty;
        }

        if (turnsLeftP2 != null)
        {
            turnsLeftP2.text = string.Empty;
        }

        mCurPlayer = player;

        mCurFXPrefab = fxPrefabBleed;

        if (mCurPlayer == PlayerType.User)
        {
            statusDescP1.text = GetBleedText(statusInfo);

            showStatusP1Tween.PlayWithCallback(delegate()
            {
                StartCoroutine(WaitToClose());
            }, true);
        }
        else if (mCurPlayer == PlayerType.Opponent)
        {
            statusDescP2.text = GetBleedText(statusInfo);

            showStatusP2Tween.PlayWithCallback(delegate()
            {
                StartCoroutine(WaitToClose());
            }, true);
        }
    }

    /// <summary>
    /// Same flow again; AssignFXPrefab picks the FX from the script name and may leave it null, in
    /// which case TriggerParticleFX spawns nothing.
    /// </summary>
    public void ShowRecurringStatus(PlayerState.RecurringEffectInfo statusInfo, PlayerType player)
    {
        statusDescP1.text = string.Empty;
        statusDescP2.text = string.Empty;

        if (turnsLeftP1 != null)
        {
            turnsLeftP1.text = string.Empty;
        }

        if (turnsLeftP2 != null)
        {
            turnsLeftP2.text = string.Empty;
        }

        mCurPlayer = player;

        AssignFXPrefab(statusInfo.Type);

        if (mCurPlayer == PlayerType.User)
        {
            statusDescP1.text = GetRecurringDisplayText(statusInfo);

            showStatusP1Tween.PlayWithCallback(delegate()
            {
                StartCoroutine(WaitToClose());
            }, true);

        }
        else if (mCurPlayer == PlayerType.Opponent)
        {
            statusDescP2.text = GetRecurringDisplayText(statusInfo);

            showStatusP2Tween.PlayWithCallback(delegate()
            {
                StartCoroutine(WaitToClose());
            }, true);
        }
    }

    /// <summary>
    /// Second half of each status: after timeToShowStatus seconds it plays the hide tween for the
    /// side in mCurPlayer, and that tween's callback releases ShowStatusStack.
    /// </summary>
    IEnumerator WaitToClose()
    {
        yield return new WaitForSeconds(timeToShowStatus);

        if (mCurPlayer == PlayerType.User)
        {
            hideStatusP1Tween.PlayWithCallback(ResetAnimating, true);
        }
        else if (mCurPlayer == PlayerType.Opponent)
        {
            hideStatusP2Tween.PlayWithCallback(ResetAnimating, true);
        }
    }

    void ResetAnimating()
    {
        mAnimating = false;
    }

    /// <summary>
    /// A null content keeps whatever text the warning label already shows; the tween is optional
    /// and skipped when unassigned.
    /// </summary>
    public void ShowBattleWarning(string content = null)
    {
        if (content != null)
            warningMessageText.text = content;

        if (showWarningMessage != null)
            showWarningMessage.Play();
    }

    /// <summary>
    /// Only ChangeMPByColorForHeal counts as a buff; SkipNumberOfTurns and every other name, null
    /// included, fall back to status.
    /// </summary>
    public static StackType GetStackType(string scriptName)
    {
        switch (scriptName)
        {
            case "ChangeMPByColorForHeal":
                return StackType.buff;

            case "SkipNumberOfTurns":
                return StackType.status;

        }

        return StackType.status;
    }

    /// <summary>
    /// Unknown script names get no base text, so the result begins with a space: turnsLeft 3 gives
    /// " 3 " followed by the localized turns word.
    /// </summary>
    public static string GetRecurringDisplayText(PlayerState.RecurringEffectInfo statusInfo)
    {
        string baseText = string.Empty;

        switch ((string)statusInfo.Type)
        {
            case "ChangeMPByColorForHeal":
                baseText = LORNETIALocalization.Get("!!BATTLE_STATUS_HEAL");
                break;
            case "SkipNumberOfTurns":
                baseText = LORNETIALocalization.Get("!!BATTLE_STATUS_SKIPTURN");
                break;
        }

        baseText = baseText + " " + GetTurnsLeftText(statusInfo);

        return baseText;
    }

    void AssignFXPrefab(string scriptName)
    {
        // Reset first so that a script name without a case does not reuse the FX of the previous
        // status.
        mCurFXPrefab = null;

        switch (scriptName)
        {
            case "ChangeMPByColorForHeal":
                mCurFXPrefab = fxPrefabHeal;
                break;
            case "SkipNumberOfTurns":
                mCurFXPrefab = fxPrefabStun;
                break;
        }

    }

    /// <summary>
    /// Spawns the FX chosen by the last Show call, under the P1 parent when playerIndex is 1 and
    /// under the P2 parent for any other value. Existing children are destroyed first, so one
    /// effect at a time sits under a parent.
    /// </summary>
    public void TriggerParticleFX(int playerIndex)
    {
        if (mCurFXPrefab == null)
            return;

        GameObject fxParent = (playerIndex == 1) ? fxParentP1 : fxParentP2;

        fxParent.transform.DestroyAllChildren();

        GameObject fxPrefabSpawn = fxParent.transform.InstantiateAsChild(mCurFXPrefab);
                
        // Only the damage boost and reduce effects are tinted: every ParticleSystem in the spawned
        // copy gets the stored gem colour as its start colour.
        if (mCurFXPrefab == fxPrefabDamBoost || mCurFXPrefab == fxPrefabDamReduce)
        {
            var fxParticles = fxPrefabSpawn.GetComponentsInChildren<ParticleSystem>();

            foreach (var particle in fxParticles)
            {
                var main = particle.main;
                main.startColor = mFXColor;
            }
        }
    }

    /// <summary>
    /// Builds a #RRGGBB string for a rich-text colour tag. Each channel is scaled to 0..255 and
    /// truncated, so (1, 0.5, 0) gives 255, 127, 0 and "#FF7F00".
    /// </summary>
    static string GetColorHexString(GemType type)
    {
        Color color = Singleton<SharedSpritesHolder>.Instance.GetGemColor(type);

        return string.Format("#{0:X2}{1:X2}{2:X2}", (int)(color.r * 0xFF), (int)(color.g * 0xFF), (int)(color.b * 0xFF));
    }

    /// <summary>
    /// Shared suffix for every status text: the effect's turnsLeft, a space, then the localized
    /// turns word.
    /// </summary>
    public static string GetTurnsLeftText(PlayerState.TurnsLimitedEffect effect)
    {
        string turnText = effect.turnsLeft.ToString() + " " + LORNETIALocalization.Get("!!BATTLE_STATUS_TURNS");

        return turnText;
    }

    /// <summary>
    /// The localized boost or reduce string serves as a format pattern, with {0} filled by the
    /// percent and {1} by the gem name wrapped in a colour tag. For example, -20 picks the reduce
    /// string and gives "20%", so the sign is carried by the wording. The turns text is appended
    /// after a space.
    /// </summary>
    public static string GetDamageBoostText(PlayerState.DamageBoostInfo statusInfo)
    {
        string baseText = LORNETIALocalization.Get((statusInfo.damageBoostPercent >= 0) ? "!!BATTLE_STATUS_GEM_DAM_BOOST" : "!!BATTLE_STATUS_GEM_DAM_REDUCE");

        string percentText = Mathf.Abs(statusInfo.damageBoostPercent).ToString() + "%";
        string gemNameText = string.Format("<color={0}>{1}!</color>", GetColorHexString(statusInfo.color), statusInfo.color.ToString());

        string turnText = GetTurnsLeftText(statusInfo);

        string finalText = string.Format(baseText, percentText, gemNameText);

        finalText = finalText + " " + turnText;

        return finalText;
    }

    /// <summary>
    /// Localized bleeding text followed by a space and the turns left.
    /// </summary>
    public static string GetBleedText(PlayerState.BleedInfo statusInfo)
    {
        string baseText = LORNETIALocalization.Get("!!BATTLE_STATUS_BLEEDING");

        string turnText = GetTurnsLeftText(statusInfo);

        baseText = baseText + " " + turnText;

        return baseText;
    }
}
