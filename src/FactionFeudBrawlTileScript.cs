/*
 * Drives the faction feud brawl tile. It lays out paired rows of alliance and opponent member
 * tiles and keeps the names, scores, timer, battle button and chat count current every frame. When
 * the feud manager raises its unified update, it replays claim and unclaim animations. Populate is
 * the entry point: it merges opponent claims saved to PlayerPrefs by CacheOpponents on destroy, so
 * a return to the tile starts from the remembered claims and then animates to the current ones.
 * Animations run through a small queue that holds actions while the tile is disabled, while a
 * loading screen exists or while the intro tween plays. Several counters and coroutines force the
 * tile visible, retry population while matchup data is missing, replay the intro, or close the
 * tile once the war clock has sat at zero.
 */
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;
using System.Text;

public class FactionFeudBrawlTileScript : MonoBehaviour
{
    public CanvasGroup BrawlTileRoot;
    public GameObject feudMemberTile;
    public Transform feudTileListParent;
    public LORNETIATextMeshProUGUI brawlTimerText;
    public LORNETIATextMeshProUGUI allyFactionName;
    public LORNETIATextMeshProUGUI oppFactionName;
    public LORNETIATextMeshProUGUI allyFactionBrawlScore;
    public LORNETIATextMeshProUGUI oppFactionBrawlScore;
    public Image allyFactionIcon;
    public Image oppFactionIcon;
    public UITweenController introTween;
    public UITweenController outroTween;
    public Button battleButton;
    public GameObject hideChatButton;
    public GameObject pressedChatButtonBG;
    public GameObject chatStackRoot;
    public LORNETIATextMeshProUGUI ChatStack;

    /// <summary>
    /// Filled by PopulateBrawlRows in step with opponentGroups: entry i of both lists sits under
    /// the same row object, so destroying a row's parent through this list removes the opponent
    /// tile too.
    /// </summary>
    private List<FactionFeudStrikeGroupScript> allianceGroups = new List<FactionFeudStrikeGroupScript>();
    private List<FactionFeudStrikeGroupScript> opponentGroups = new List<FactionFeudStrikeGroupScript>();
    bool showStatsElseScores;

    /// <summary>
    /// Set only by the intro tween callback; PopulateFailsafe retries only while it is false, and
    /// PlayIntroFailsafe loops until it is true.
    /// </summary>
    bool introComplete;
    /// <summary>
    /// Shared by both failsafe coroutines; once it exceeds 5, either of them closes the tile
    /// instead of retrying.
    /// </summary>
    int abortTicker;
    /// <summary>
    /// Counts Update calls while the visibility failsafe is armed; it is compared against 30 in
    /// Update.
    /// </summary>
    int visibilityFailSafeTicker;
    /// <summary>
    /// Cumulative count of frames on which the clock read zero; more than 100 makes RefreshClock
    /// close the tile.
    /// </summary>
    int ticksAtZero;
    bool isUseVisibilityFailSafe = true;

    /// <summary>
    /// PlayerPrefs key holding the JSON written by CacheOpponents; UpdateFromOpponentCache deletes
    /// it after reading, so one cache is merged at most once.
    /// </summary>
    const string OPPONENT_CACHE_KEY = "lornetia_factionfeud_brawltile_opponents";

    void Start()
    {
        visibilityFailSafeTicker = 0;
    }

    void OnDestroy()
    {
        // Saves the claims shown on the opponent tiles so that the next Populate can start from
        // them.
        CacheOpponents();
    }

    void OnEnable()
    {
        // Starts WaitForLoadingScreen, which releases queued animations once no loading screen
        // exists and the intro tween has stopped.
        StopAnimationWaiting();

        // Paired with the unsubscribe in OnDisable, so OnUnifiedUpdate runs only while the tile is
        // enabled.
        MisaFen.Singleton<FactionFeudManager>.Instance.OnFactionFeudUnifiedUpdate += OnUnifiedUpdate;
    }

    void OnDisable()
    {
        // Puts the queue back into waiting, so actions queued while hidden run only after the next
        // OnEnable finishes waiting.
        StartAnimationWaiting();

        // Guarded so that unsubscribing does not go through Instance when no manager exists.
        if (MisaFen.Singleton<FactionFeudManager>.HasInstance)
        {
            MisaFen.Singleton<FactionFeudManager>.Instance.OnFactionFeudUnifiedUpdate -= OnUnifiedUpdate;
        }
    }

    void Update()
    {
        RefreshClock();
        CheckEndBrawlConditions();

        // brawl tile is invisible; force it visible
        if (!BrawlTileRoot.gameObject.activeInHierarchy || BrawlTileRoot.alpha < 1)
        {
            // force it after a set time & only do it once
            if (isUseVisibilityFailSafe && visibilityFailSafeTicker > 30)
            {
                // explicitly show it
                BrawlTileRoot.gameObject.SetActive(true);
                // Reached once the ticker has passed 30, which is the 32nd Update after arming if
                // the tile is still inactive or translucent; both the active flag and the alpha
                // are set because either one alone can hide the root.
                BrawlTileRoot.alpha = 1f;

                // don't do this again, in case the player intentionally made the tile disappear
                isUseVisibilityFailSafe = false;
            }
        }

        // increment failsafe counter
        if (isUseVisibilityFailSafe)
        {
            // The ticker keeps counting while the tile is visible, so a tile that hides after 31
            // or more armed frames is forced back on the very next frame.
            visibilityFailSafeTicker++;
        }

        if (ChatStack != null)
        {
            // Read every frame so that the badge follows the team chat counter without any event.
            int teamChatCount = MisaFen.Singleton<StackCountManager>.Instance.Get(StackCountType.stack_FactionFeudChat);
            ChatStack.text = teamChatCount.ToString();
        }
    }

    /// <summary>
    /// Called by Populate so that each repopulation re-arms the visibility failsafe with a fresh
    /// count.
    /// </summary>
    public void ResetVisibilityFailsafeTicker()
    {
        isUseVisibilityFailSafe = true;
        visibilityFailSafeTicker = 0;
    }

    public void OnClickLeaderboard()
    {
        FactionFeudController instance = MisaFen.Singleton<UIManager>.Instance.GetScreen<FactionFeudController>();
        if (instance != null)
        {
            instance.OnClickLeaderboard();
        }
    }

    public void OnClickInfo()
    {
        UIScreen topmostScreen = MisaFen.Singleton<UIManager>.Instance.TopScreen();
        // The cast is tested through Unity's object-to-bool conversion, so the focus flag is set
        // only when the top screen is a live FactionFeudController; the help screen pushed next is
        // then treated as a modal over it.
        if (topmostScreen as FactionFeudController)
        {
            var screen = topmostScreen as FactionFeudController;
            screen.isFocusLostToModal = true;
        }

        MisaFen.Singleton<UIManager>.Instance.QueuePush("frontEnd_factionfeud_brawl_help");
    }

    public void OnClickBattle()
    {
        // A defeated roster gets a localized message instead of the offensive screen; otherwise
        // the screen is pushed with the isFactionFeud flag.
        if (MisaFen.Singleton<FactionFeudManager>.Instance.curPlayerRoster.IsDefeated())
        {
            MisaFen.Singleton<SimplePopupController>.Instance.ShowMessage(MisaFen.LORNETIALocalization.Get("!!FF_MODAL_KNOCKED_OUT"), MisaFen.LORNETIALocalization.Get("!!FF_MODAL_KNOCKED_OUT_DESC"));
        }
        else
        {
            UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
            info.Add("isFactionFeud", true);
            MisaFen.Singleton<UIManager>.Instance.QueuePush("frontEnd_pvp_offensive", info);
        }
    }
    public void OnClickTeamChat()
    {
        FactionFeudController instance = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<FactionFeudController>();
        if (instance != null)
        {
            instance.OnClickShowTeamChat();
        }
    }

    /// <summary>
    /// Builds the whole tile from the manager's current matchups; it may be called again by
    /// PopulateFailsafe with the same arguments.
    /// </summary>
    public void Populate(bool showStatsElseScores, bool playIntro)
    {
        ResetVisibilityFailsafeTicker();
        this.showStatsElseScores = showStatsElseScores;
        // Without both matchups nothing can be drawn, so a retry is scheduled one second later and
        // bounded by abortTicker.
        if (MisaFen.Singleton<FactionFeudManager>.Instance.curAllianceMatchup == null
            || MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup == null)
        {
            StartCoroutine(PopulateFailsafe(showStatsElseScores, playIntro));
            return;
        }

        PopulateFactionInfo();
        RefreshBattleButton();

        // get logos
        string factionLogo = MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup.factionLogo;
        // The logo sprite is looked up first and loaded into the image only when no sprite is
        // found for it; an empty logo name leaves the icon unchanged.
        if (!string.IsNullOrEmpty(factionLogo))
        {
            oppFactionIcon.overrideSprite = DataManager<AllianceLogoDataManager, AllianceLogoData>.Instance.GetSprite(factionLogo);
            if (oppFactionIcon.overrideSprite == null)
            {
                DataManager<AllianceLogoDataManager, AllianceLogoData>.Instance.LoadLogoIconFromODL(factionLogo, oppFactionIcon);
            }
        }

        Sprite selfSprite = DataManager<AllianceLogoDataManager, AllianceLogoData>.Instance.GetSelfSprite();
        if (selfSprite != null)
        {
            allyFactionIcon.overrideSprite = selfSprite;
        }
        else
        {
            DataManager<AllianceLogoDataManager, AllianceLogoData>.Instance.LoadLogoIconFromODL(MisaFen.Singleton<AllianceManager>.Instance.PlayerAlliance.Symbol, allyFactionIcon);
        }

        // Clone this before modifying it with the merge below
        FactionFeudMember[] origOpponents = MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup.members.ToArray();
        // origOpponents holds the matchup's own member objects, while opponents holds ShallowCopy
        // results, so the merge below can change claims on the copies and the originals stay
        // available for the restore.
        FactionFeudMember[] opponents = origOpponents.ToList().ConvertAll(m => m.ShallowCopy()).ToArray();
        // True only if at least one cached claim was added or removed on the copies.
        bool didUpdate = UpdateFromOpponentCache(opponents);
        if (didUpdate)
        {
            for (int i = 0; i < opponents.Length; i++)
            {
                // The merged copies are written into the matchup just long enough for
                // PopulateBrawlRows to build the tiles in the cached claim state.
                MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup.members[i] = opponents[i];
            }
        }
        PopulateBrawlRows(MisaFen.Singleton<FactionFeudManager>.Instance.curAllianceMatchup.members, MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup.members);

        if (playIntro)
        {
            // Show the title bar if needed
            if (MisaFen.Singleton<TopMenuTitleBarController>.HasInstance)
            {
                MisaFen.Singleton<TopMenuTitleBarController>.Instance.ShowTitleBar("frontEnd_factionFeud");
            }

            // If the tween callback never arrives, the coroutine replays the intro every second
            // until it does.
            introTween.PlayWithCallback(IntroComplete);
            StartCoroutine(PlayIntroFailsafe());
        }

        if (didUpdate) // Don't animate from a merge
        {
            // Fix display after a pause
            for (int i = 0; i < origOpponents.Length; i++)
            {
                // Puts the live members back so the matchup reflects current data again, while the
                // tiles still show the cached state.
                MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup.members[i] = origOpponents[i];
            }
            // The queued pause, unclaim and new-claim steps then animate the tiles from the cached
            // state to the restored current claims.
            RefreshDisplay(true);
        }
        else
        {
            // Will fix display and animate if necessary
            AnimateNewClaims(null);
        }
    }

    void PopulateFactionInfo()
    {
        allyFactionName.text = MisaFen.Singleton<FactionFeudManager>.Instance.curAllianceMatchup.factionName;
        oppFactionName.text = MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup.factionName;
        allyFactionBrawlScore.text = MisaFen.Singleton<FactionFeudManager>.Instance.curAllianceMatchup.GetBrawlWarScore().ToString();
        oppFactionBrawlScore.text = MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetBrawlWarScore().ToString();
    }

    /// <summary>
    /// Both sides are sorted strongest first and paired by rank. For example, 5 alliance and 4
    /// opponent members give 4 rows, and the weakest alliance member gets no row.
    /// </summary>
    void PopulateBrawlRows(FactionFeudMember[] allianceMembers, FactionFeudMember[] opponentMembers)
    {
        int count = allianceMembers.Length;
        if (allianceMembers.Length != opponentMembers.Length)
        {
            count = Math.Min(allianceMembers.Length, opponentMembers.Length);
        }
        List<FactionFeudMember> sortedAlliance = new List<FactionFeudMember>(allianceMembers);
        sortedAlliance.Sort(MemberComparison);
        List<FactionFeudMember> sortedOpponent = new List<FactionFeudMember>(opponentMembers);
        sortedOpponent.Sort(MemberComparison);

        // Only the alliance list is walked, because each row's parent object holds both of its
        // tiles.
        foreach (FactionFeudStrikeGroupScript group in allianceGroups)
        {
            if (group != null && group.transform.parent != null)
                Destroy(group.transform.parent.gameObject);
        }
        allianceGroups.Clear();
        opponentGroups.Clear();
        for (int i = 0; i < count; i++)
        {
            // The row prefab must have the alliance tile as child 0 and the opponent tile as child
            // 1.
            GameObject rowObj = feudTileListParent.InstantiateAsChild(feudMemberTile);
            rowObj.SetActive(true);
            FactionFeudStrikeGroupScript allianceMember = rowObj.transform.GetChild(0).GetComponent<FactionFeudStrikeGroupScript>();
            FactionFeudStrikeGroupScript opponentMember = rowObj.transform.GetChild(1).GetComponent<FactionFeudStrikeGroupScript>();
            allianceMember.Populate(sortedAlliance[i], false);
            opponentMember.Populate(sortedOpponent[i], true);
            allianceGroups.Add(allianceMember);
            opponentGroups.Add(opponentMember);
        }
    }

    /// <summary>
    /// Sorts null members after non-null ones and higher totalTalent first, for example 1200 before
    /// 900. Equal talent falls back to comparing names.
    /// </summary>
    public static int MemberComparison(FactionFeudMember a, FactionFeudMember b)
    {
        if (a == null) return 1;
        if (b == null) return -1;
        int ret = a.totalTalent.CompareTo(b.totalTalent) * -1;
        return ret == 0 ? a.name.CompareTo(b.name) : ret;
    }

    /// <summary>
    /// Runs every frame from Update and asks the manager to redraw when the matchups are missing,
    /// the war time has run out, or either side has no member left standing.
    /// </summary>
    void CheckEndBrawlConditions()
    {
        if (MisaFen.Singleton<FactionFeudManager>.Instance.curAllianceMatchup == null
            || MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup == null)
        {
            MisaFen.Singleton<FactionFeudManager>.Instance.DebugRedrawFactionFeudData();
            return;
        }

        int timeLeft = Math.Max(0, MisaFen.Singleton<FactionFeudManager>.Instance.warTimeLeftInFeud);


        if (timeLeft < 1)
        {
            // Refresh faction feud if the brawl has ended
            MisaFen.Singleton<FactionFeudManager>.Instance.DebugRedrawFactionFeudData();
            return;
        }

        // Check if anyone is knocked out
        int team1knockedOutCount = 0;
        // Despite their names, both counters count members that still have at least one uninjured
        // wrestler, so a count below 1 means the whole side is out.
        int team2knockedOutCount = 0;
        for (int i = 0; i < MisaFen.Singleton<FactionFeudManager>.Instance.curAllianceMatchup.members.Length; i++)
        {
            if (MisaFen.Singleton<FactionFeudManager>.Instance.curAllianceMatchup.members[i] != null &&
                MisaFen.Singleton<FactionFeudManager>.Instance.curAllianceMatchup.members[i].GetUninjuredWrestlerCount() > 0)
            {
                team1knockedOutCount++;
            }
        }
        for (int i = 0; i < MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup.members.Length; i++)
        {
            if (MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup.members[i] != null &&
                MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup.members[i].GetUninjuredWrestlerCount() > 0)
            {
                team2knockedOutCount++;
            }
        }

        if (team1knockedOutCount < 1 || team2knockedOutCount < 1)
        {
            MisaFen.Singleton<FactionFeudManager>.Instance.DebugRedrawFactionFeudData();
        }
    }

    void RefreshClock()
    {
        int timeLeft = Math.Max(0, MisaFen.Singleton<FactionFeudManager>.Instance.warTimeLeftInFeud);
        // Negative times are clamped to 0 before formatting, so the display never shows a negative
        // value.
        brawlTimerText.text = PlayerInfoScript.BuildSeasonDaysString(timeLeft);

        if (timeLeft == 0)
        {
            ticksAtZero++;
        }

        // Reached after more than 100 frames at zero, counted across the tile's lifetime, which
        // gives the manager's redraw time to replace the tile first.
        if (ticksAtZero > 100)
        {
            CloseBrawlTile();
        }
    }

    /// <summary>
    /// Enables battle only if some opponent team still has an uninjured wrestler and is not yet
    /// claimed; the inner break and the outer check stop both loops at the first such team.
    /// </summary>
    void RefreshBattleButton()
    {
        bool hasUnclaimedMembers = false;
        if (MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null)
        {
            foreach (var member in MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup.members)
            {
                for (int i = 0; i < member.wrestlerTeams.Length; i++)
                {
                    if (member.GetUninjuredWrestlerCount(i) > 0 && !member.IsClaimed(i))
                    {
                        hasUnclaimedMembers = true;
                        break;
                    }
                }
                if (hasUnclaimedMembers)
                    break;
            }
        }
        battleButton.interactable = hasUnclaimedMembers;
    }

    void OnUnifiedUpdate()
    {
        RefreshDisplay();
    }

    /// <summary>
    /// Called on every unified update, and by Populate after a cache merge with pauseFirst set to
    /// true.
    /// </summary>
    public void RefreshDisplay(bool pauseFirst = false)
    {
        // Don't redo this if the faction feud data isn't what we expect it to be
        if (MisaFen.Singleton<FactionFeudManager>.Instance.curAllianceMatchup == null
            || MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup == null)
            return;

        PopulateFactionInfo();
        RefreshBattleButton();

        foreach (FactionFeudStrikeGroupScript tile in allianceGroups)
        {
            if (tile.member != null)
                tile.Refresh(MisaFen.Singleton<FactionFeudManager>.Instance.curAllianceMatchup.members.Find(m => m.ID == tile.member.ID));
        }
        foreach (FactionFeudStrikeGroupScript tile in opponentGroups)
        {
            if (tile.member != null)
                tile.Refresh(MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup.members.Find(m => m.ID == tile.member.ID));
        }

        // Drops animation steps that have not started yet, so only the newest state gets animated;
        // a pause that is already running still calls back later.
        animationQueue.Clear();
        if (pauseFirst)
            PlayOrQueueAnimation(AnimatePause);
        PlayOrQueueAnimation(AnimateUnclaims);
        PlayOrQueueAnimation(AnimateNewClaims);
    }

    public void CloseBrawlTile()
    {
        // The tile is destroyed only when the outro finishes, and destruction triggers
        // CacheOpponents in OnDestroy.
        outroTween.PlayWithCallback(DestroyBrawlTile);
    }

    void DestroyBrawlTile()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// An animation step returns how many times it will invoke the callback; 0 means it finished
    /// synchronously and the queue may continue at once.
    /// </summary>
    delegate int AnimationAction(EventDelegate.Callback animationFinished);
    float PAUSE_SECONDS = 1f;
    /// <summary>
    /// For each opponent team that has a claim, this finds the alliance team whose ID matches the
    /// claiming team and plays Attack on both with that alliance row index; setting i to Count ends
    /// the row search after the first match.
    /// </summary>
    int AnimateNewClaims(EventDelegate.Callback doneCallback)
    {
        // Find new claims
        foreach (FactionFeudStrikeGroupScript opponent in opponentGroups)
        {
            foreach (FactionFeudBrawlJaegerListScript jaeger1 in opponent.teams)
            {
                var claim = jaeger1.member.GetClaim(jaeger1.teamIndex);
                if (claim != null)
                {
                    for (int i = 0; i < allianceGroups.Count; i++)
                    {
                        foreach (FactionFeudBrawlJaegerListScript jaeger2 in allianceGroups[i].teams)
                        {
                            if (jaeger2.member.teamIds[jaeger2.teamIndex] == claim.teamId)
                            {
                                jaeger2.Attack(i);
                                jaeger1.Attack(i);
                                i = allianceGroups.Count; // break
                                break;
                            }
                        }
                    }
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Opponent teams without a claim are released. For each alliance member, the opponent member
    /// that claimed it is looked up, and any team that member holds no claim from is released as
    /// well.
    /// </summary>
    int AnimateUnclaims(EventDelegate.Callback doneCallback)
    {
        // Find unclaims
        foreach (FactionFeudStrikeGroupScript opponent in opponentGroups)
        {
            foreach (FactionFeudBrawlJaegerListScript jaeger1 in opponent.teams)
            {
                var claim = jaeger1.member.IsClaimed(jaeger1.teamIndex);
                if (!claim)
                {
                    jaeger1.Release();
                }
            }
        }

        foreach (FactionFeudStrikeGroupScript ally in allianceGroups)
        {
            var opponent = MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup == null ? null
                                : MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetClaimedMemberByMemberId(ally.member.ID);
            foreach (FactionFeudBrawlJaegerListScript jaeger in ally.teams)
            {
                bool isClaimed = opponent != null && !string.IsNullOrEmpty(opponent.GetClaimedTeamIdByTeamId(jaeger.member.teamIds[jaeger.teamIndex]));
                if (!isClaimed)
                {
                    jaeger.Release();
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Returns 1 because it calls back exactly once, after PAUSE_SECONDS. With no callback or a
    /// non-positive duration there is nothing to wait for, so it reports 0.
    /// </summary>
    int AnimatePause(EventDelegate.Callback doneCallback)
    {
        if (doneCallback == null || PAUSE_SECONDS <= 0)
            return 0;

        StartCoroutine(AnimatePause(PAUSE_SECONDS, doneCallback));
        return 1;
    }

    IEnumerator AnimatePause(float seconds, EventDelegate.Callback doneCallback)
    {
        yield return new WaitForSeconds(seconds);
        if (doneCallback != null)
            doneCallback();
    }

    List<AnimationAction> animationQueue = new List<AnimationAction>();
    bool isWaitingToStartAnimations = true; // This starts off as true and can be toggled by OnEnable and OnDisable
    /// <summary>
    /// Runs the step at once only when nothing is queued, no callbacks are pending and waiting is
    /// off. Example: RefreshDisplay(true) on an idle tile runs the pause, which returns 1, and
    /// queues the other two steps. One second later the count drops to 0 and both steps run back to
    /// back.
    /// </summary>
    void PlayOrQueueAnimation(AnimationAction animation)
    {
        if (animation == null)
            return;

        if (!IsAnimating() && !isWaitingToStartAnimations)
        {
            // The count is reset before adding, so any negative return from a step counts as 0.
            playingAnimWaitCount = 0;
            playingAnimWaitCount += Math.Max(0, animation(OnAnimationFinish));
        }
        else
        {
            animationQueue.Add(animation);
        }
    }

    bool IsAnimating()
    {
        return animationQueue.Count > 0 || playingAnimWaitCount > 0;
    }

    int playingAnimWaitCount = 0;
    /// <summary>
    /// Each step's callback decrements the pending count, and only the last one advances the queue.
    /// </summary>
    void OnAnimationFinish()
    {
        // wait until all animations are finished
        if (--playingAnimWaitCount != 0)
            return;

        PlayNextQueuedAnimation();
    }

    /// <summary>
    /// Drains the queue in order and stops at the first step that reports pending callbacks; that
    /// step's callbacks resume the drain.
    /// </summary>
    void PlayNextQueuedAnimation()
    {
        while (animationQueue.Count > 0)
        {
            var action = animationQueue[0];
            animationQueue.RemoveAt(0);
            playingAnimWaitCount = 0;
            playingAnimWaitCount += Math.Max(0, action(OnAnimationFinish));
            if (playingAnimWaitCount != 0)
                break;
        }
    }

    Coroutine WaitForLoadingScreenCoroutine;
    /// <summary>
    /// Cancels any running wait and blocks the queue until StopAnimationWaiting finishes a new
    /// wait.
    /// </summary>
    void StartAnimationWaiting()
    {
        if (WaitForLoadingScreenCoroutine != null)
        {
            StopCoroutine(WaitForLoadingScreenCoroutine);
            WaitForLoadingScreenCoroutine = null;
        }

        isWaitingToStartAnimations = true;
    }

    void StopAnimationWaiting()
    {
        if (WaitForLoadingScreenCoroutine != null)
        {
            StopCoroutine(WaitForLoadingScreenCoroutine);
        }

        // Any earlier wait is stopped first, so at most one WaitForLoadingScreen runs at a time.
        WaitForLoadingScreenCoroutine = StartCoroutine(WaitForLoadingScreen());
    }

    IEnumerator WaitForLoadingScreen()
    {
        // If waiting is already off, the queue is left as it is and nothing is released here.
        if (!isWaitingToStartAnimations)
            yield break;

        // Polls once per frame until the loading screen singleton is gone and no intro tween is
        // playing.
        while (MisaFen.Singleton<LoadingScreenController>.HasInstance || (introTween != null && introTween.AnyTweenPlaying()))
            yield return null;

        isWaitingToStartAnimations = false; // Will be set to true (and wait again) in OnDisable
        PlayNextQueuedAnimation();
    }

    /// <summary>
    /// Writes {"opps":[{"ID", "claims":[{"teamId", "claimingTeamId", "claimingMemberId"}]}]} from
    /// the members the opponent tiles were built with; it writes nothing when the manager or the
    /// opponent matchup is missing.
    /// </summary>
    public void CacheOpponents()
    {
        if (!MisaFen.Singleton<FactionFeudManager>.HasInstance || MisaFen.Singleton<FactionFeudManager>.Instance.curOpponentMatchup == null)
            return;

        List<Dictionary<string, object>> oppCache = new List<Dictionary<string, object>>();
        foreach (FactionFeudStrikeGroupScript opponent in opponentGroups)
        {
            if (opponent.member != null)
            {
                Dictionary<string, object> memberCache = new Dictionary<string, object>();
                memberCache.Add("ID", opponent.member.ID);
                List<Dictionary<string, object>> claimCache = new List<Dictionary<string, object>>();
                foreach (KeyValuePair<string, FactionFeudMember.ClaimData> kvp in opponent.member.claimData)
                {
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    data.Add("teamId", kvp.Key);
                    data.Add("claimingTeamId", kvp.Value.teamId);
                    data.Add("claimingMemberId", kvp.Value.memberId);
                    claimCache.Add(data);
                }
                memberCache.Add("claims", claimCache);
                oppCache.Add(memberCache);
            }
        }

        {
            Dictionary<string, object> cache = new Dictionary<string, object>();
            cache.Add("opps", oppCache);
            PlayerPrefs.SetString(OPPONENT_CACHE_KEY, Json.Serialize(cache));
        }

    }

    /// <summary>
    /// Merges the saved claims into the given members in place. A cached claim by a different
    /// member than the current claim removes the current claim, a cached claim on an unclaimed team
    /// is added back, and a claim by the same member is left alone.
    /// </summary>
    public bool UpdateFromOpponentCache(FactionFeudMember[] opponents)
    {
        string oppCache = PlayerPrefs.GetString(OPPONENT_CACHE_KEY);
        if (string.IsNullOrEmpty(oppCache))
            return false;
        // Clear only after bailing if the string doesn't exist
        PlayerPrefs.DeleteKey(OPPONENT_CACHE_KEY);
        Dictionary<string, object> cache = (Dictionary<string, object>)Json.Deserialize(oppCache);
        if (cache == null)
            return false;

        object cachedOpponentsObj;
        if (!cache.TryGetValue("opps", out cachedOpponentsObj))
            return false;
        // Each cached entry that is not a dictionary becomes null in this list.
        var cachedOpponents = (cachedOpponentsObj as List<object>).ConvertAll(m => m as Dictionary<string, object>);
        if (cachedOpponents == null)
            return false;

        bool didMerge = false;
        try
        {
            // Use found (cached) claims over known (current) claims
            // We can assume that all cached opponents are still in the current opponents and have the same IDs
            List<FactionFeudMember> memberList = opponents.ToList();
            foreach (Dictionary<string, object> cachedOpponent in cachedOpponents)
            {
                if (cachedOpponent.TryGetValue("ID", out cachedOpponentsObj))
                {
                    string memberId = (string)cachedOpponentsObj;
                    int index = memberList.FindIndex(m => m.ID == memberId);

                    // This didn't match up; weird, but ignore it
                    if (index < 0)
                        continue;

                    FactionFeudMember opponent = opponents[index];

                    // Make a copy of the claim dictionary to use for iteration while we remove claims
                    opponent.claimData = opponent.claimData.ToDictionary(kvp => kvp.Key, kvp => (FactionFeudMember.ClaimData)kvp.Value.Clone());

                    if (cachedOpponent.TryGetValue("claims", out cachedOpponentsObj))
                    {
                        var claims = (cachedOpponentsObj as List<object>).ConvertAll(m => m as Dictionary<string, object>);

                        foreach (var cacheClaim in claims)
                        {
                            string cachedTeamId = (string)cacheClaim["teamId"];
                            string cachedMemberId = (string)cacheClaim["claimingMemberId"];
                            string cachedTeamIdClaim = (string)cacheClaim["claimingTeamId"];

                            int teamIndex = opponent.teamIds.IndexOf(cachedTeamId);
                            FactionFeudMember.ClaimData currentClaim = opponent.GetClaim(teamIndex);
                            // For example, if the cache had team t claimed by member A and the
                            // live data shows B, team t ends unclaimed here, and the later
                            // animation shows the claim by B arriving.
                            if (currentClaim != null && currentClaim.memberId != cachedMemberId)
                            {
                                opponent.Unclaim(cachedTeamId);
                                didMerge = true;
                            }
                            else if (currentClaim == null)
                            {
                            	opponent.Claim(cachedTeamId, cachedMemberId, cachedTeamIdClaim);
                            	didMerge = true;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            // gross fallback; do not animate anything
        }

        return didMerge;
    }

    IEnumerator SafetyCheckVisibility()
    {
        yield return new WaitForSeconds(2);

        // explicitly temporary fix visibility issue
        if (gameObject.activeInHierarchy)
        {
            if (!BrawlTileRoot.gameObject.activeInHierarchy)
            {
                BrawlTileRoot.gameObject.SetActive(true);
            }

            if (BrawlTileRoot.alpha < 1f)
            {
                introTween.PlayWithCallback(IntroComplete);
            }
        }
    }

    /// <summary>
    /// On entry, a count above 5 closes the tile. Otherwise it waits one second, bumps the count
    /// and calls Populate again while the intro is incomplete, so missing data gives up after about
    /// six retries.
    /// </summary>
    IEnumerator PopulateFailsafe(bool showStatsElseScores, bool playIntro)
    {
        if (abortTicker > 5)
        {
            CloseBrawlTile();
        }
        else
        {
            if (!introComplete)
            {
                yield return new WaitForSeconds(1f);
                abortTicker++;
                Populate(showStatsElseScores, playIntro);
            }
        }
    }

    /// <summary>
    /// The limit is checked only on entry. Inside the loop the count keeps rising while the intro
    /// is replayed once a second until its callback sets introComplete.
    /// </summary>
    IEnumerator PlayIntroFailsafe()
    {
        if (abortTicker > 5)
        {
            CloseBrawlTile();
        }
        else
        {
            if (!BrawlTileRoot.gameObject.activeInHierarchy)
            {
                BrawlTileRoot.gameObject.SetActive(true);
            }

            while (!introComplete)
            {
                abortTicker++;
                yield return new WaitForSeconds(1);
                introTween.PlayWithCallback(IntroComplete);
            }
        }
    }

    /// <summary>
    /// Callback of the intro tween; it ends both failsafe coroutines' retries.
    /// </summary>
    void IntroComplete()
    {
        introComplete = true;
    }
}
