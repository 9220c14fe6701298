/*
 * Drives one tile in a faction feud lineup: it shows a member or an empty slot, colors it by who
 * owns and who has claimed it, and turns a tap into a call on the feud screen controller. Populate
 * resets every visual, reads the feud manager's current state and matchups, and stores a routing
 * key that OnClickTile later uses to pick its action. For the brawl screen, the link, unlink and
 * pip methods play tween controllers in a chain. Each one's completion callback starts the next,
 * so the caller gets a callback when the whole sequence ends. The claim, routing and pip-target
 * fields are shared across these calls, so Populate should run before any click or tween method.
 */
using UnityEngine;
using System.Collections.Generic;
using MisaFen;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Most Inspector references are null-checked before use, so a prefab variant may leave them empty.
/// LinkRoot, BattlePipRoot, TranslationTween, the link, unlink and brawl-over tweens, the pip win
/// and loss tweens, ResetMultiplierTween and the pip arrays are used without checks, so they must
/// be assigned wherever those paths run.
/// </summary>
public class FactionFeudMemberLineupTileScript : MonoBehaviour
{
    public LORNETIATextMeshProUGUI val_SlotNum;
    public LORNETIATextMeshProUGUI val_MemberName;
    public LORNETIATextMeshProUGUI val_ClaimingMemberName;
    public LORNETIATextMeshProUGUI val_TalentScore;
    public LORNETIATextMeshProUGUI val_SuperStarCount;
    public LORNETIATextMeshProUGUI val_WarScore;
    public LORNETIATextMeshProUGUI val_WarScoreFeud;
    public LORNETIATextMeshProUGUI val_WarScoreMultiplier;
    public LORNETIATextMeshProUGUI val_PlateLine;
    public LORNETIATextMeshProUGUI val_BottomLine;
    public GameObject ContentRoot;
    public GameObject WaitingRoot;
    public GameObject BattlePipRoot;
    public GameObject UnClaimedRoot;
    public GameObject ClaimedRoot;
    public GameObject Highlight;
    public GameObject HighlightClaimedTop;
    public GameObject HighlightClaimedBottom;
    public GameObject LinkRoot;
    public GameObject WarScoreBrawlRoot;
    public GameObject WarScoreFeudRoot;
    public GameObject WarScoreMultiplierRoot;
    public GameObject LinkFightingLabelObject;
    public GameObject LinkGoButtonObject;
    public GameObject LeaveButton;
    public GameObject BGPlate;
    public GameObject MyTileBadge;
    public GameObject MyTileClaimBadge;
    public GameObject EmptyJoinButton;
    public GameObject EmptySetupButton;
    public Image Background;
    public Image BackgroundEmpty;
    public Image BackgroundTop;
    public Image BackgroundBottom;
    public Image BackgroundGlow;
    /// <summary>
    /// Every non-null entry takes the tile's state color. Populate may tint more than once in one
    /// call, and the last tint applied is the one that stays.
    /// </summary>
    public Image[] TintImages;
    /// <summary>
    /// Fills, checks and Xs are parallel arrays indexed together by pip. PipChecks and PipXs must
    /// be at least as long as PipFills, because the loops stop at PipFills.Length.
    /// </summary>
    public Image[] PipFills;
    public Image[] PipChecks;
    public Image[] PipXs;

    [Header("Colors")]
    public Color BGColorEmpty;
    public Color BGColorMine;
    public Color BGColorAlly;
    public Color BGColorEnemy;
    public Color BGColorEnemyAlly;
    public Color BGColorEnemyMine;
    public Color BGColorDead;

    [Header("Tween Controllers")]
    public UITweenController ResetHideTween;
    public UITweenController ShowPopTween;
    public UITweenController RevealLineupTween;
    public UITweenController RevealWarScoreTween;
    public UITweenController TranslationTween;
    public UITweenController LinkAllyToOppTween;
    public UITweenController UnLinkAllyFromOppTween;
    public UITweenController LinkOppToAllyTween;
    public UITweenController UnOppFromAllyTween;
    public UITweenController BrawlOverAllyTween;
    public UITweenController BrawlOverOppTween;
    public UITweenController SetPositionLeftTween;
    public UITweenController SetPositionRightTween;
    public UITweenController PipWinTween;
    public UITweenController PipLossTween;
    public UITweenController ResetMultiplierTween;
    public UITweenController PopMultiplierTween;
    public UITweenController LoopMultiplierTween;

    [Header("Effects")]
    public GameObject WinParticlePrefab;
    public GameObject LoseParticlePrefab;

    /// <summary>
    /// Set only by Populate. Null means the tile shows an empty slot.
    /// </summary>
    public FactionFeudMember member { get; private set; }
    /// <summary>
    /// True while a link between this tile and an opposing tile is on screen. The link tweens set
    /// it, the unlink tweens clear it, and a later Populate reads it to keep the pip bar visible.
    /// </summary>
    public bool isClaimDisplayed { get; private set; }
    /// <summary>
    /// ID of the opponent this ally tile is linked to. PlayPipWinLossTweens uses it as a fallback
    /// once the opponent no longer reports the claim.
    /// </summary>
    private string claimDisplayedOpponentId;
    /// <summary>
    /// Action key read by OnClickTile: "mine", "ally", "enemy", "enemyMine", "enemyAlly",
    /// "setupLineup" or "joinTeam". When it is empty, a tap only plays the click sound.
    /// </summary>
    private string routing;
    /// <summary>
    /// Pip whose mark was animated most recently. FireWinLossParticle spawns its effect there.
    /// </summary>
    private int pipTargetIndex;

    public bool useNewBrawlScreen { get; set; }

    public AudioClip LinkupSound;
    public AudioClip UnlinkSound;
    public AudioClip clickSound;
    public AudioClip CheckmarkSound;
    public AudioClip clickSound2;

    private bool isShowingLineupInfo;
    /// <summary>
    /// Lets only the first Populate snap the link tweens to their end state. Later calls leave the
    /// link visuals as they are.
    /// </summary>
    private bool isPopulateFirstTime = true;
    /// <summary>
    /// Cleared by ShowResetMultiplierTween so that a pop already under way does not start the loop
    /// tween when it finishes.
    /// </summary>
    private bool isLoopMultiplierTweenLooping;

    /// <summary>
    /// Rebuilds the whole tile on every call, so it can be called again for a new member or state.
    /// The argument flags choose the layout, and the feud manager state decides which empty-slot
    /// button appears and what a tap does.
    /// </summary>
    public void Populate(FactionFeudMember newMember, int slotNumber, bool isAlly, bool useAllyLayout = false, bool showNumbers = false, bool showStats = true, bool isSetup = true, bool isJoined = true, bool hideSetupJoinButtons = false)
    {
        // These defaults are restored first because every branch below turns on only what it
        // needs. Without them, a reused tile would keep the roots, badges, buttons or half alpha
        // from its last member.
        if (ContentRoot != null) { ContentRoot.SetActive(false); }
        if (WaitingRoot != null) { WaitingRoot.SetActive(false); }
        if (BattlePipRoot != null) { BattlePipRoot.SetActive(false); }
        if (UnClaimedRoot != null) { UnClaimedRoot.SetActive(true); }
        if (ClaimedRoot != null) { ClaimedRoot.SetActive(false); }
        if (ContentRoot != null && ContentRoot.GetComponent<CanvasGroup>() != null) { ContentRoot.GetComponent<CanvasGroup>().alpha = 1.0f; }
        if (MyTileBadge != null) { MyTileBadge.SetActive(false); }
        if (MyTileClaimBadge != null) { MyTileClaimBadge.SetActive(false); }
        if (Highlight != null) { Highlight.SetActive(true); }
        if (HighlightClaimedTop != null) { HighlightClaimedTop.SetActive(true); }
        if (HighlightClaimedBottom != null) { HighlightClaimedBottom.SetActive(true); }
        if (BGPlate != null) { BGPlate.SetActive(true); }
        if (Background != null) { Background.gameObject.SetActive(true); }
        if (BackgroundEmpty != null) { BackgroundEmpty.gameObject.SetActive(false); }
        if (EmptyJoinButton != null) { EmptyJoinButton.gameObject.SetActive(false); }
        if (EmptySetupButton != null) { EmptySetupButton.gameObject.SetActive(false); }
        if (LeaveButton != null) { LeaveButton.gameObject.SetActive(false); }

        member = newMember;

        // Check if he is either claimed or claiming on the current opponent roster
        bool isClaimed = false;
        routing = string.Empty;
        if (Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null && Singleton<FactionFeudManager>.Instance.curOpponentMatchup.members != null)
        {
            foreach (FactionFeudMember player in Singleton<FactionFeudManager>.Instance.curOpponentMatchup.members)
            {
                if (!string.IsNullOrEmpty(player.GetClaimedTeamIdByMemberId(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID)))
                {
                    isClaimed = true;
                    break;
                }
            }
        }

        if (member == null)
        {
            // slotNumber is zero-based, so slot 0 is shown as "1. ". Any negative value hides the
            // number.
            if (slotNumber > -1)
            {
                if (val_SlotNum != null)
                {
                    val_SlotNum.gameObject.SetActive(true);
                    val_SlotNum.text = (slotNumber + 1).ToString() + ". ";
                }
            }
            else
            {
                if (val_SlotNum != null)
                {
                    val_SlotNum.gameObject.SetActive(false);
                }
            }

            // showNumbers overrides the active state set just above. With showNumbers false the
            // number stays hidden, though its text was still set.
            if (val_SlotNum != null)
            {
                val_SlotNum.gameObject.SetActive(showNumbers);
            }

            val_MemberName.text = LORNETIALocalization.Get("!!FF_EMPTY");
            if (ContentRoot != null) { ContentRoot.SetActive(false); }
            if (WaitingRoot != null) { WaitingRoot.SetActive(true); }

            if (Background != null)
            {
                Background.gameObject.SetActive(false);
            }

            if (BackgroundEmpty != null)
            {
                BackgroundEmpty.gameObject.SetActive(true);
            }

            TinatAllImages(BGColorEmpty);

            if (val_WarScore != null)
            {
                val_WarScore.text = string.Empty;
            }

            bool isUpcoming = Singleton<FactionFeudManager>.Instance.curState == FactionFeudManager.State.Upcoming;
            bool isActive = Singleton<FactionFeudManager>.Instance.curState == FactionFeudManager.State.Active;

            // The setup button takes priority over the join button. It appears in both the
            // Upcoming and Active states, while the join button appears only in Active. If neither
            // applies, routing stays empty and the tile does nothing.
            if (!isSetup && !hideSetupJoinButtons && (isUpcoming || isActive))
            {
                if (EmptySetupButton != null) { EmptySetupButton.SetActive(true); }
                // Renaming the object gives this tile a fixed name that code elsewhere can search
                // for.
                gameObject.name = "Lineup_Tile_Setup_Button";
                routing = "setupLineup";
            }
            else if (!isJoined && !hideSetupJoinButtons && isActive)
            {
                if (EmptyJoinButton != null) { EmptyJoinButton.SetActive(true); }
                routing = "joinTeam";
            }
        }
        else
        {
            if (slotNumber > -1)
            {
                if (val_SlotNum != null)
                {
                    val_SlotNum.gameObject.SetActive(true);
                    val_SlotNum.text = (slotNumber + 1).ToString() + ". ";
                }
            }
            else
            {
                if (val_SlotNum != null)
                {
                    val_SlotNum.gameObject.SetActive(false);
                }
            }

            if (val_SlotNum != null)
            {
                val_SlotNum.gameObject.SetActive(showNumbers);
            }

            if (val_MemberName != null)
            {
                val_MemberName.text = member.name;
            }
            if (ContentRoot != null) { ContentRoot.SetActive(true); }
            if (WaitingRoot != null) { WaitingRoot.SetActive(false); }

            int memberTalent = member.GetTotalTalent();
            if (val_TalentScore != null)
            {
                val_TalentScore.text = memberTalent.ToString();
            }

            // The multiplier comes from the talent total through the multiplier data manager. A
            // total of zero or below hides the multiplier root entirely. With a multiplier of 2,
            // for example, the label reads "2X".
            if (memberTalent > 0)
            {
                if (WarScoreMultiplierRoot != null) { WarScoreMultiplierRoot.SetActive(true); }
                if (val_WarScoreMultiplier != null)
                {
                    val_WarScoreMultiplier.text = string.Format("{0}X", DataManager<FactionFeudMultiplierDataManager, FactionFeudMultiplierData>.Instance.GetMultiplier(memberTalent));
                }
            }
            else
            {
                if (WarScoreMultiplierRoot != null) { WarScoreMultiplierRoot.SetActive(false); }
            }

            if (val_SuperStarCount != null)
            {
                // Reads as uninjured over total, for example "3/5" for a member with five
                // wrestlers of which three are uninjured.
                val_SuperStarCount.text = member.GetUninjuredWrestlerCount().ToString() + "/" + member.GetTotalWrestlerCount().ToString();
            }

            if (val_WarScore != null)
            {
                val_WarScore.text = member.warScore.ToString();
            }

            // Ok if we are in refactored brawl mode handle tween regarding what this team is linking to if anything
            if (isPopulateFirstTime && useNewBrawlScreen)
            {
                FactionFeudMember oppMemberClaimingMe;

                // curOpponentMatchup is checked for null before use. The assignment inside the
                // condition keeps the claiming opponent for its ID.
                if (isAlly && Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null && (oppMemberClaimingMe = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetClaimedMemberByMemberId(member.ID)) != null)
                {
                    // LinkRoot is activated only when the link tween exists, because the link
                    // visuals live under it.
                    if (LinkAllyToOppTween != null)
                    {
                        LinkRoot.SetActive(true);
                        LinkAllyToOppTween.ForceEnd();
                    }
                    isClaimDisplayed = true;
                    claimDisplayedOpponentId = oppMemberClaimingMe.ID;
                    // The claim bar starts at zero battles fought. SetBattlesWon(null) then clears
                    // every check and X before any results are shown.
                    DisplayClaimBar(true, false, 0);
                    SetBattlesWon(null);
                }
                else
                {
                    if (!isAlly && member.IsClaimed())
                    {
                        if (LinkOppToAllyTween != null)
                        {
                            LinkOppToAllyTween.ForceEnd();
                        }
                        isClaimDisplayed = true;
                    }
                }
            }
            else if (useNewBrawlScreen && isClaimDisplayed)
            {
                BattlePipRoot.SetActive(true);
            }

            // Dead is tested first, so a member with no uninjured wrestlers gets the dead tint and
            // half alpha whether ally or enemy. Only the local player's own dead tile keeps a
            // routing ("mine"). Any other dead tile has empty routing, so a tap only plays a
            // sound.
            if (member.GetUninjuredWrestlerCount() < 1)
            {
                TinatAllImages(BGColorDead);
                if (member.isPlayer)
                {
                    routing = "mine";
                }
                if (!isAlly && !useAllyLayout)
                {
                    if (val_PlateLine != null)
                    {
                        val_PlateLine.text = LORNETIALocalization.Get("!!FF_DEFEATED");
                    }
                }
                if (ContentRoot != null && ContentRoot.GetComponent<CanvasGroup>() != null)
                {
                    ContentRoot.GetComponent<CanvasGroup>().alpha = 0.5f;
                }
            }
            else if (isAlly)
            {
                if (member.isPlayer)
                {
                    TinatAllImages(BGColorMine);
                    routing = "mine";
                    if (MyTileBadge != null) { MyTileBadge.SetActive(true); }
                    // Leaving is offered only during the Active state, and only on the player's
                    // own tile when they have joined.
                    if (Singleton<FactionFeudManager>.Instance.curState == FactionFeudManager.State.Active)
                    {
                        if (isJoined && LeaveButton != null) { LeaveButton.SetActive(true); }
                    }
                }
                else
                {
                    TinatAllImages(BGColorAlly);
                    routing = "ally";
                }
            }
            else
            {
                // An unclaimed enemy shows "tap to view" only in the opponent layout while the
                // local player has claimed no one. Otherwise the plate is hidden and its text
                // cleared. Both changes sit inside the plate-line null check.
                if (!member.IsClaimed())
                {
                    TinatAllImages(BGColorEnemy);
                    routing = "enemy";
                    if (!useAllyLayout && !isClaimed)
                    {
                        if (val_PlateLine != null)
                        {
                            val_PlateLine.text = LORNETIALocalization.Get("!!FF_TAP_TO_VIEW");
                        }
                    }
                    else
                    {
                        if (val_PlateLine != null)
                        {
                            if (BGPlate != null)
                            {
                                BGPlate.SetActive(false);
                            }

                            val_PlateLine.text = string.Empty;
                        }
                    }
                }
                else
                {
                    // The older claimed layout swaps the stats for the claimed root. It shows the
                    // member's name on the bottom line and the pip bar with zero fills. The ally
                    // layout and the new brawl screen skip this swap and change only the colors
                    // below.
                    if (!useAllyLayout && !useNewBrawlScreen)
                    {
                        if (ClaimedRoot != null) { ClaimedRoot.SetActive(true); }
                        if (UnClaimedRoot != null) { UnClaimedRoot.SetActive(false); }
                        if (val_ClaimingMemberName != null)
                        {
                            val_ClaimingMemberName.text = string.Empty;
                        }
                        if (val_BottomLine != null)
                        {
                            val_BottomLine.text = member.name;
                        }
                        if (ContentRoot != null) { ContentRoot.SetActive(false); }

                        if (BattlePipRoot != null) { BattlePipRoot.SetActive(true); }
                        int numBattlesCompleted = 0;
                        SetBattlesCompleted(numBattlesCompleted);
                    }

                    // The split background marks who claimed this enemy. If the local player
                    // claimed it, the top is the enemy-mine color and the bottom the player's own
                    // color, and a tap opens the battle. If another ally claimed it, the top is
                    // the enemy color and the bottom the ally color, and a tap shows the fight
                    // card.
                    if (!string.IsNullOrEmpty(member.GetClaimedTeamIdByMemberId(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID)))
                    {
                        TinatAllImages(BGColorEnemyMine);
                        routing = "enemyMine";
                        if (BackgroundTop != null) { BackgroundTop.color = BGColorEnemyMine; }
                        if (BackgroundBottom != null) { BackgroundBottom.color = BGColorMine; }
                    }
                    else
                    {
                        TinatAllImages(BGColorEnemyAlly);
                        routing = "enemyAlly";
                        if (BackgroundTop != null) { BackgroundTop.color = BGColorEnemy; }
                        if (BackgroundBottom != null) { BackgroundBottom.color = BGColorAlly; }
                    }
                }
            }

            // With stats hidden, the war-score reveal tween plays in place of the lineup stats.
            if (!showStats)
            {
                ContentSwap(true, true);
            }
        }

        // Runs on both the empty and member paths. The first-time flag is cleared afterwards, so
        // even an empty-slot call ends the first-time link setup.
        UpdateClickability();

        isPopulateFirstTime = false;
    }

    // for battle pips
    public void SetBattlesCompleted(int numBattlesCompleted)
    {
        for (int i = 0; i < PipFills.Length; i++)
        {
            if (i < numBattlesCompleted)
            {
                PipFills[i].gameObject.SetActive(true);
            }
            else
            {
                PipFills[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Each entry sets one pip: true shows its check, false shows its X. Pips beyond the list, or
    /// all pips when the list is null, show neither. For example, [true, false] gives a check on
    /// pip 0 and an X on pip 1, and clears the rest.
    /// </summary>
    public void SetBattlesWon(List<bool> battlesWon)
    {
        for (int i = 0; i < PipFills.Length; i++)
        {
            if (battlesWon != null && i < battlesWon.Count)
            {
                bool isWin = battlesWon[i];
                PipChecks[i].gameObject.SetActive(isWin);
                PipXs[i].gameObject.SetActive(!isWin);
            }
            else
            {
                PipChecks[i].gameObject.SetActive(false);
                PipXs[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The pip root shows when either display or animating is set, so an unlink can keep it visible
    /// while it animates out. The Go button is for the local player's own tile and the fighting
    /// label for other members. Neither shows once battlesFought reaches 3.
    /// </summary>
    private void DisplayClaimBar(bool display, bool animating, int battlesFought)
    {
        if (BattlePipRoot != null)
        {
            BattlePipRoot.SetActive(display ? display : animating);
        }
        bool isPlayer = member.isPlayer;
        if (LinkGoButtonObject != null)
        {
            LinkGoButtonObject.SetActive(display && isPlayer && battlesFought < 3);
        }
        if (LinkFightingLabelObject != null)
        {
            LinkFightingLabelObject.SetActive(display && !isPlayer && battlesFought < 3);
        }
    }

    // When we hot swap teams around these screens do not need to do a full refresh so some things are not getting set, this function
    // just checks if the tile should be clickable for routing and sets the visuals acordingly
    public void UpdateClickability()
    {
        bool isClickable = CheckClickAblility();

        if (BackgroundGlow != null) { BackgroundGlow.gameObject.SetActive(false); }
        if (gameObject.GetComponent<UIButtonScale>() != null)
        {
            gameObject.GetComponent<UIButtonScale>().enabled = isClickable;
        }
    }

    public bool CheckClickAblility()
    {
        return true;
    }

    /// <summary>
    /// Dispatches on the routing key stored by the last Populate. The click sound plays after every
    /// branch, including an empty key that triggers no action.
    /// </summary>
    public void OnClickTile()
    {
        if (routing == "mine")
        {
            FactionFeudController ffc = Singleton<UIManager>.Instance.GetScreen<FactionFeudController>();
            if (ffc != null)
            {
                ffc.OnClickMyTeam();
            }
        }
        else if (routing == "ally")
        {
            OnClickShowFightCard(true);
        }
        else if (routing == "dead")
        {
            // no-op
        }
        else if (routing == "enemy")
        {
            // Claim status is checked again at tap time instead of reusing the value from
            // Populate. If the local player has claimed nobody yet, the tap selects this opponent.
            // Otherwise it only shows the fight card.
            FactionFeudMatchup curOppMatchup = Singleton<FactionFeudManager>.Instance.curOpponentMatchup;
            bool isClaimed = false;
            for (int i = 0; i < curOppMatchup.members.Length; i++)
            {
                if (!string.IsNullOrEmpty(curOppMatchup.members[i].GetClaimedTeamIdByMemberId(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID)))
                {
                    isClaimed = true;
                }
            }

            if (!isClaimed)
            {
                FactionFeudController controller = Singleton<UIManager>.Instance.GetScreen<FactionFeudController>();
                if (controller != null)
                {
                    controller.OnClickSelectOpponent(this.member.ID);
                }
            }
            else
            {
                OnClickShowFightCard(false); // If we are already claimed when clicking on an opponent, just sho the fight card.
            }
        }
        else if (routing == "enemyMine")
        {
            FactionFeudController ffc = Singleton<UIManager>.Instance.GetScreen<FactionFeudController>();
            if (ffc != null)
            {
                ffc.OnClickBattle();
            }
        }
        else if (routing == "enemyAlly")
        {
            OnClickShowFightCard(false);
        }
        else if (routing == "setupLineup")
        {
            FactionFeudController ffc = Singleton<UIManager>.Instance.GetScreen<FactionFeudController>();
            if (ffc != null)
            {
                ffc.OnClickSetupTeam();
            }
        }
        else if (routing == "joinTeam")
        {
            FactionFeudController ffc = Singleton<UIManager>.Instance.GetScreen<FactionFeudController>();
            if (ffc != null)
            {
                ffc.OnClickGo();
            }
        }
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound, false);
    }

    public void OnClickLeaveButton()
    {
        FactionFeudController ffc = Singleton<UIManager>.Instance.GetScreen<FactionFeudController>();
        if (ffc != null)
        {
            ffc.OnClickLeave();
        }
    }

    /// <summary>
    /// Does nothing unless a feud is loaded. The feud and member are always passed on. Alliance
    /// name and war score are added only where a matchup applies: an ally uses the pending matchup
    /// in Active or the alliance matchup in Brawling, and an opponent uses the opponent matchup
    /// only in Brawling. In any other state the fight card gets just the first two entries.
    /// </summary>
    public void OnClickShowFightCard(bool isAlly)
    {
        if (Singleton<FactionFeudManager>.Instance.curFactionFeud != null)
        {
            UIScreen.ScreenInfo info;
            info = new UIScreen.ScreenInfo();
            info.Add("FactionFeud", Singleton<FactionFeudManager>.Instance.curFactionFeud);
            info.Add("FactionFeudMember", this.member);

            if (isAlly)
            {
                if (Singleton<FactionFeudManager>.Instance.curState == FactionFeudManager.State.Active)
                {
                    if (Singleton<FactionFeudManager>.Instance.curPendingMatchup != null)
                    {
                        info.Add("FactionFeudMemberAllianceName", Singleton<FactionFeudManager>.Instance.curPendingMatchup.name);
                        info.Add("FactionFeudMemberWarScore", Singleton<FactionFeudManager>.Instance.curPendingMatchup.GetMemberWarScore(this.member.ID));
                    }
                }
                else if (Singleton<FactionFeudManager>.Instance.curState == FactionFeudManager.State.Brawling)
                {
                    if (Singleton<FactionFeudManager>.Instance.curAllianceMatchup != null)
                    {
                        info.Add("FactionFeudMemberAllianceName", Singleton<FactionFeudManager>.Instance.curAllianceMatchup.name);
                        info.Add("FactionFeudMemberWarScore", Singleton<FactionFeudManager>.Instance.curAllianceMatchup.GetMemberWarScore(this.member.ID));
                    }
                }
            }
            else
            {
                if (Singleton<FactionFeudManager>.Instance.curState == FactionFeudManager.State.Brawling)
                {
                    if (Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null)
                    {
                        info.Add("FactionFeudMemberAllianceName", Singleton<FactionFeudManager>.Instance.curOpponentMatchup.name);
                        info.Add("FactionFeudMemberWarScore", Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetMemberWarScore(this.member.ID));
                    }
                }
            }

            Singleton<UIManager>.Instance.QueuePush("frontEnd_factionfeud_fightcard", info);
        }
    }

    /// <summary>
    /// Alternates the two reveal tweens forever by passing itself as each tween's completion
    /// callback. The flag flips after the tween starts, so a call with the flag false plays the
    /// lineup reveal and the next plays the war-score reveal. If the tween needed next is missing,
    /// the chain stops there.
    /// </summary>
    public void ContentSwapLoop()
    {
        if (isShowingLineupInfo)
        {
            if (RevealWarScoreTween != null) { RevealWarScoreTween.PlayWithCallback(ContentSwapLoop, true); }
        }
        else
        {
            if (RevealLineupTween != null) { RevealLineupTween.PlayWithCallback(ContentSwapLoop, true); }
        }
        isShowingLineupInfo = !isShowingLineupInfo;
    }

    /// <summary>
    /// Plays a single reveal with no looping. jumpToEnd has no effect on what plays.
    /// </summary>
    public void ContentSwap(bool showScores, bool jumpToEnd = false)
    {
        if (showScores)
        {
            if (RevealWarScoreTween != null)
            {
                RevealWarScoreTween.Play();
            }
        }
        else
        {
            if (RevealLineupTween != null)
            {
                RevealLineupTween.Play();
            }
        }
    }

    private void TinatAllImages(Color newColor)
    {
        for (int i = 0; i < TintImages.Length; i++)
        {
            if (TintImages[i] != null)
            {
                TintImages[i].color = newColor;
            }
        }
    }

    public void OnClickLinkGo()
    {
        FactionFeudController ffc = Singleton<UIManager>.Instance.GetScreen<FactionFeudController>();

        if (ffc != null)
        {
            ffc.OnClickBattle();
        }

        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound2, false);
    }

    /// <summary>
    /// Distance is measured in local space. Under 1 unit, for example 0.5, the method returns false
    /// without playing or invoking doneCallback, so the caller must handle that return itself.
    /// </summary>
    public bool PlayTranslationTween(Transform to, EventDelegate.Callback doneCallback = null)
    {
        Transform from = transform;

        // if the amount to move is very slight, skip the tween and report that nothing was played
        float xBuffer = Vector3.Distance(to.localPosition, from.localPosition);
        if (xBuffer < 1f)
        {
            return false;
        }

        // move this to top of hierarchy to ensure it won't be under any other objects
        transform.SetAsLastSibling();
        // get tween component
        TweenTransform tween = TranslationTween.GetComponent<TweenTransform>();
        // set transforms
        tween.from = from;
        tween.to = to;
        // play tween
        TranslationTween.PlayWithCallback(doneCallback, true);
        return true;
    }

    /// <summary>
    /// Marks the claim as displayed on both sides. For an ally it records which opponent claims it
    /// (null if none) and shows the claim bar at zero battles. It then plays the link sound, clears
    /// old pip results and reveals LinkRoot before the link tween runs. The opponent side only
    /// plays its tween.
    /// </summary>
    public void PlayLinkTween(bool isAlly, EventDelegate.Callback doneCallback = null)
    {
        isClaimDisplayed = true;
        if (isAlly)
        {
            FactionFeudMember oppMemberClaimedByMe = Singleton<FactionFeudManager>.Instance.curOpponentMatchup == null ? null : Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetClaimedMemberByMemberId(member.ID);
            claimDisplayedOpponentId = oppMemberClaimedByMe == null ? null : oppMemberClaimedByMe.ID;
            DisplayClaimBar(true, false, 0);
            Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(LinkupSound, false);
            SetBattlesWon(null);
            LinkRoot.SetActive(true);
            LinkAllyToOppTween.PlayWithCallback(doneCallback, true);
        }
        else
        {
            LinkOppToAllyTween.PlayWithCallback(doneCallback, true);
        }
    }

    /// <summary>
    /// Clears the stored claim before animating. useClaimFinished picks the unlink tween for a
    /// claim that ended, or the brawl-over tween otherwise. For an ally, the claim bar is set to 3
    /// battles fought, which hides the Go button and fighting label while the pip root stays
    /// visible for the tween.
    /// </summary>
    public void PlayUnlinkTween(bool isAlly, bool useClaimFinished, EventDelegate.Callback doneCallback = null)
    {
        isClaimDisplayed = false;
        claimDisplayedOpponentId = null;
        if (isAlly)
        {
            DisplayClaimBar(false, true, 3);
            if (useClaimFinished)
            {
                UnLinkAllyFromOppTween.PlayWithCallback(doneCallback, true);
            }
            else
            {
                BrawlOverAllyTween.PlayWithCallback(doneCallback, true);
            }
            Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(UnlinkSound, false);
        }
        else
        {
            if (useClaimFinished)
            {
                UnOppFromAllyTween.PlayWithCallback(doneCallback, true);
            }
            else
            {
                BrawlOverOppTween.PlayWithCallback(doneCallback, true);
            }
        }
    }

    /// <summary>
    /// Returns false without touching the pips when there is no opponent matchup. The claimer is
    /// looked up first by this member's current claim. If that is gone, it falls back to the
    /// recorded opponent ID among members that are no longer claimed. The claim bar gets the result
    /// count, so Go and the fighting label hide from 3 results on.
    /// </summary>
    public bool PlayPipWinLossTweens(EventDelegate.Callback doneCallback = null)
    {
        if (Singleton<FactionFeudManager>.Instance.curOpponentMatchup == null)
        {
            return false;
        }

        FactionFeudMember claimedBy = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetClaimedMemberByMemberId(member.ID);
        if (claimedBy == null && claimDisplayedOpponentId != null)
        {
            claimedBy = UnityExtensions.Find<FactionFeudMember>(Singleton<FactionFeudManager>.Instance.curOpponentMatchup.members, m => m.ID == claimDisplayedOpponentId && !m.IsClaimed());
        }
        List<bool> battlesWon = new List<bool>();
        DisplayClaimBar(true, false, battlesWon.Count);
        return PlayPipWinLossTweensRecursive(battlesWon, true, doneCallback);
    }

    /// <summary>
    /// Animates at most one new result per call, then calls itself from that tween's completion to
    /// animate the next. A pip whose mark is already showing is skipped, so only new results
    /// animate. Pips past the list are cleared. For [true, false, true] with pip 0 already checked:
    /// the first run puts an X on pip 1, the next puts a check on pip 2, and the third finds
    /// nothing new and calls doneCallback.
    /// </summary>
    private bool PlayPipWinLossTweensRecursive(List<bool> battlesWon, bool firstRun, EventDelegate.Callback doneCallback)
    {
        bool hasTweenedAWinOrLoss = false;
        for (int i = 0; i < PipFills.Length; i++)
        {
            if (battlesWon != null && i < battlesWon.Count)
            {
                if (hasTweenedAWinOrLoss)
                {
                    continue;
                }

                bool isWin = battlesWon[i];

                if (isWin)
                {
                    Image targetImage = PipChecks[i];
                    if (targetImage.gameObject.activeSelf)
                    {
                        continue;
                    }
                    targetImage.gameObject.SetActive(true);
                    PipXs[i].gameObject.SetActive(false);
                    // The shared win tween is re-aimed at this pip's image. Cache makes each
                    // tweener pick up the new target before playing.
                    foreach (var tween in PipWinTween.GetComponents<UITweener>())
                    {
                        tween.target = targetImage.rectTransform;
                        tween.Cache();
                    }
                    // Recorded so that FireWinLossParticle, called while this tween plays, spawns
                    // its effect on the pip being animated.
                    pipTargetIndex = i;
                    PipWinTween.PlayWithCallback(() =>
                    {
                        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(CheckmarkSound, false);
                        // ForceEnd settles the tween before the next recursive step re-aims the
                        // same controller at another pip.
                        PipWinTween.ForceEnd();
                        PlayPipWinLossTweensRecursive(battlesWon, false, doneCallback);
                    }, true);
                }
                else
                {
                    Image targetImage = PipXs[i];
                    if (targetImage.gameObject.activeSelf)
                    {
                        continue;
                    }
                    targetImage.gameObject.SetActive(true);
                    PipChecks[i].gameObject.SetActive(false);
                    foreach (var tween in PipLossTween.GetComponents<UITweener>())
                    {
                        tween.target = targetImage.rectTransform;
                        tween.Cache();
                    }
                    pipTargetIndex = i;
                    PipLossTween.PlayWithCallback(() =>
                    {
                        PipLossTween.ForceEnd();
                        PlayPipWinLossTweensRecursive(battlesWon, false, doneCallback);
                    }, true);
                }
                hasTweenedAWinOrLoss = true;
            }
            else
            {
                PipChecks[i].gameObject.SetActive(false);
                PipXs[i].gameObject.SetActive(false);
            }
        }

        // The callback fires only from a recursive run that found nothing new. If the first run
        // finds nothing, it returns false without calling doneCallback, and the caller must react
        // to that return.
        if (!firstRun && !hasTweenedAWinOrLoss && doneCallback != null)
        {
            doneCallback();
        }

        return hasTweenedAWinOrLoss;
    }

    /// <summary>
    /// The effect is parented to the check or X at pipTargetIndex, so this depends on the pip tween
    /// having set that index first. With no prefab assigned for that result, nothing is spawned.
    /// </summary>
    public void FireWinLossParticle(bool isWin)
    {
        if (isWin && WinParticlePrefab != null)
        {
            UnityExtensions.InstantiateAsChild(PipChecks[pipTargetIndex].transform, WinParticlePrefab);
        }

        if (!isWin && LoseParticlePrefab != null)
        {
            UnityExtensions.InstantiateAsChild(PipXs[pipTargetIndex].transform, LoseParticlePrefab);
        }
    }

    /// <summary>
    /// Nothing spawns unless both prefabs are assigned. The pip at index gets the win effect if its
    /// check is showing, the loss effect if its X is showing, and none if neither is.
    /// </summary>
    public void FireEndBrawlParticle(int index)
    {
        if (WinParticlePrefab == null || LoseParticlePrefab == null)
        {
            return;
        }

        if (PipChecks[index].gameObject.activeSelf)
        {
            UnityExtensions.InstantiateAsChild(PipChecks[index].transform, WinParticlePrefab);
        }
        else if (PipXs[index].gameObject.activeSelf)
        {
            UnityExtensions.InstantiateAsChild(PipXs[index].transform, LoseParticlePrefab);
        }
    }

    /// <summary>
    /// Clearing the flag first means a pop that is still playing will not start the loop when it
    /// finishes.
    /// </summary>
    public void ShowResetMultiplierTween()
    {
        isLoopMultiplierTweenLooping = false;
        ResetMultiplierTween.Play();
    }

    /// <summary>
    /// The loop tween starts only from the pop tween's completion, and only if no reset has cleared
    /// the flag by then.
    /// </summary>
    public void ShowPopMultiplierTween()
    {
        isLoopMultiplierTweenLooping = true;
        if (PopMultiplierTween != null)
        {
            PopMultiplierTween.PlayWithCallback(ShowLoopMultiplierTween, true);
        }
    }

    public void ShowLoopMultiplierTween()
    {
        if (isLoopMultiplierTweenLooping && LoopMultiplierTween != null)
        {
            LoopMultiplierTween.Play();
        }
    }
}
