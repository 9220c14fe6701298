/*
 * Shows one team of a faction-feud member as a row of wrestler tiles with the team's summed
 * talent, and marks the team as claimed or released with tweens. Populate must run before Refresh,
 * OnClickSquad or Attack, because they read the member and team index it stores. Attack and
 * Release flip a shared claim flag; when a tween's object is inactive, the play request is queued
 * as a flag and Update starts the tween once the object becomes active and enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;
using TMPro;

public class FactionFeudBrawlJaegerListScript : MonoBehaviour
{
    public FactionFeudMember member { get; private set; }
    /// <summary>
    /// Indexes both member.wrestlerTeams and member.teamIds; Refresh keeps the value set by
    /// Populate and only swaps the member.
    /// </summary>
    public int teamIndex { get; private set; }
    public bool isOpponent { get; private set; }

    public GameObject JTileDefaultObj;
    public GameObject JTileEmptyObj;
    public GameObject JTileDeadObj;
    public Transform JlistTransform;
    public UITweenController attackTween;
    public UITweenController releaseTween;
    public LORNETIATextMeshProUGUI powerText;
    public LORNETIATextMeshProUGUI attackLabelText;
    public Image[] colorImages;
    public Color[] playerColors;

    /// <summary>
    /// Stops repeated Attack calls from replaying the attack tween while the label and colours
    /// still update; Release acts only while it is set.
    /// </summary>
    private bool IsClaimDisplayed;
    private bool queueAttackTween;
    private bool queueReleaseTween;

    public void OnClickSquad()
    {
        FactionFeudManager instance = Singleton<FactionFeudManager>.Instance;
        // The current player's own roster is checked first, so a knocked-out player gets the popup
        // whichever team was tapped.
        if (instance.curPlayerRoster.IsDefeated())
        {
            Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!FF_MODAL_KNOCKED_OUT"), LORNETIALocalization.Get("!!FF_MODAL_KNOCKED_OUT_DESC"));
            return;
        }
        // Tapping a defeated target team does nothing and shows no message.
        if (member.IsDefeated(teamIndex))
        {
            return;
        }
        UIScreen.ScreenInfo aScreen = new UIScreen.ScreenInfo();
        aScreen.Add("isFactionFeud", true);
        aScreen.Add("feudOppTeamId", member.teamIds[teamIndex]);
        Singleton<UIManager>.Instance.QueuePush("frontEnd_pvp_offensive", aScreen);
    }

    public void Populate(FactionFeudMember member, int teamIndex, bool isOpponent)
    {
        this.member = member;
        this.teamIndex = teamIndex;
        this.isOpponent = isOpponent;

        RefreshWrestlerTiles(member.wrestlerTeams[teamIndex]);
    }

    public void Refresh(FactionFeudMember member)
    {
        this.member = member;
        RefreshWrestlerTiles(member.wrestlerTeams[teamIndex]);
    }

    private void RefreshWrestlerTiles(WrestlerItem[] wrestlers)
    {
        // Tiles are rebuilt from scratch on every call, so Refresh leaves no tiles from the
        // earlier data.
        JlistTransform.DestroyAllChildren();
        int totalTalent = 0;

        foreach (WrestlerItem wrestler in wrestlers)
        {
            GameObject go;

            // A null slot gets an empty tile and adds nothing to the total.
            if (wrestler == null)
            {
                go = JlistTransform.InstantiateAsChild(JTileEmptyObj);
            }
            else
            {
                if (wrestler.isDefeatedFF())
                {
                    go = JlistTransform.InstantiateAsChild(JTileDeadObj);
                }
                else
                {
                    go = JlistTransform.InstantiateAsChild(JTileDefaultObj);

                    FactionFeudBrawlJaegerTileScript script = go.GetComponent<FactionFeudBrawlJaegerTileScript>();
                    script.Populate(wrestler);
                }

                // Defeated wrestlers still count, e.g. talents 100 and 80 (defeated) plus a null
                // slot show a power of 180.
                totalTalent += wrestler.Talent;
            }

            // Each tile is activated after instantiation, so the template objects can stay
            // inactive.
            go.SetActive(true);
        }

        powerText.text = totalTalent.ToString();
    }

    private void Update()
    {
        // A queued tween plays once, on the first frame its controller is active and enabled.
        if (queueAttackTween && attackTween.isActiveAndEnabled)
        {
            queueAttackTween = false;
            attackTween.Play();
        }
        
        if (queueReleaseTween && releaseTween.isActiveAndEnabled)
        {
            queueReleaseTween = false;
            releaseTween.Play();
        }
    }

    public void Attack(int colorIndex)
    {
        if(!IsClaimDisplayed)
        {
            IsClaimDisplayed = true;
            if (attackTween.isActiveAndEnabled)
            {
                attackTween.Play();
            }
            else
            {
                // Queuing one tween clears the other queued flag, so only the latest claim state
                // plays.
                queueAttackTween = true;
                queueReleaseTween = false;
            }
        }

        if (isOpponent)
        {
            // On an opponent team, the label names the alliance member holding the claim; on the
            // player's side, it names the opponent member claimed by this member.
            FactionFeudMember.ClaimData claim = member.GetClaim(teamIndex);
            FactionFeudMember markMem = Singleton<FactionFeudManager>.Instance.curAllianceMatchup.GetMemberByID(claim.memberId);
            attackLabelText.text = LORNETIALocalization.Get("!!FF_OPPONENT_ATTACK_LABEL").Replace("<alliance>", markMem.name);
        }
        else
        {
            FactionFeudMember markMem = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetClaimedMemberByMemberId(member.ID);
            attackLabelText.text = LORNETIALocalization.Get("!!FF_ALLIANCE_ATTACK_LABEL").Replace("<opponent>", markMem.name);
        }

        foreach (Image image in colorImages)
        {
            // colorIndex must be a valid index into playerColors.
            image.color = playerColors[colorIndex];
        }
    }

    public void Release()
    {
        if (IsClaimDisplayed)
        {
            IsClaimDisplayed = false;
            if (releaseTween.isActiveAndEnabled)
            {
                releaseTween.Play();
            }
            else
            {
                queueAttackTween = false;
                queueReleaseTween = true;
            }
        }
    }
}
