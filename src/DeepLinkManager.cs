using System;
using System.Collections;
using MisaFen;
using UnityEngine;

/// <summary>
/// Takes deep links ("whiplash://dat.action.&lt;target&gt;/...", from toasts, notices, side bar
/// links or the JumpTo* helpers), keeps the pending one in CachedTargetURI and, on
/// StartDeepLinkJump, opens its screen through the Redirect of FrontEndFunctions once the
/// UIManager is idle. JumpActive is true until the jump has been queued and pushed.
/// </summary>
public class DeepLinkManager : Singleton<DeepLinkManager>
{
    public const string URI_PREFIX = "whiplash://dat.action.";

    /// <summary>
    /// The link waiting to be jumped to, or null.
    /// </summary>
    public static Uri CachedTargetURI;

    /// <summary>
    /// Set by a jump into the faction screens so the faction heal tutorial is not started over it;
    /// the faction home screen clears it.
    /// </summary>
    public bool mShouldSkipFactionHealTutorial;

    private bool mJumpActive;
    private bool mJumpQueued;
    private bool mOpenAllianceChat;
    private AllianceData mFactionToOpen;

    public bool JumpActive
    {
        get { return mJumpActive; }
    }

    /// <summary>
    /// Keeps the link as the pending target. It is followed at once in the front end (or when
    /// jumpNow is set); elsewhere (battle, loading) it waits until the front end starts the jump.
    /// </summary>
    public void HandleOnDeepLinkRequested(Uri uri, bool jumpNow = false)
    {
        if (uri == null)
        {
            return;
        }
        CachedTargetURI = uri;
        if (jumpNow || (LORNETIASingleton<SceneFlowManager>.HasInstance && LORNETIASingleton<SceneFlowManager>.Instance.InFrontEnd()))
        {
            StartDeepLinkJump();
        }
    }

    /// <summary>
    /// The fight menu opens on the given league (mode select focused on it).
    /// </summary>
    public void SetLeagueToOpen(LeagueData league)
    {
        if (league != null)
        {
            CachedTargetURI = MakeUri("quests", "league=" + league.ID);
        }
    }

    /// <summary>
    /// Difficulty is zero-based (-1 = none); the link carries it one-based. The quest opens on the
    /// cylinder map (openPrepScreen is not carried by the link).
    /// </summary>
    public void JumpToPvELeague(string leagueId, string questId, int difficulty = -1, bool openPrepScreen = true)
    {
        string path = string.Empty;
        if (!string.IsNullOrEmpty(leagueId))
        {
            path += "league=" + leagueId + "/";
        }
        if (!string.IsNullOrEmpty(questId))
        {
            path += "quest=" + questId + "/";
        }
        if (difficulty >= 0)
        {
            path += "difficulty=" + (difficulty + 1);
        }
        CachedTargetURI = MakeUri("quests", path);
    }

    public void JumpToFightCardReward(LeagueData league, int tier, int questIndex)
    {
        CachedTargetURI = MakeUri("fightcard", league != null ? "league=" + league.ID : string.Empty);
    }

    public void JumpToPvPTournament(string tournamentId = null, string leaderboardId = null, int famePoint = -1)
    {
        CachedTargetURI = MakeUri("rivalries", string.Empty);
    }

    public void JumpToAllianceChat()
    {
        mShouldSkipFactionHealTutorial = true;
        mOpenAllianceChat = true;
        CachedTargetURI = MakeUri("alliance", string.Empty);
    }

    public void JumpToFactionDetails(AllianceData allianceData)
    {
        mShouldSkipFactionHealTutorial = true;
        mFactionToOpen = allianceData;
    }

    public void JumpToRosterCharacter(string wrestlerId)
    {
        CachedTargetURI = MakeUri("roster", wrestlerId);
    }

    public void JumpToGacha(string gachaId)
    {
        CachedTargetURI = MakeUri("gacha", gachaId);
    }

    /// <summary>
    /// Opens a bottom menu's screen without the bottom menu (roster, gacha, alliance, PVP, store).
    /// </summary>
    public void StartMenuTransition(MenuType menuType, bool jumpNow)
    {
        string target = null;
        switch (menuType)
        {
            case MenuType.Roster:
                target = "roster";
                break;
            case MenuType.Gacha:
                target = "gacha";
                break;
            case MenuType.Alliance:
                target = "alliance";
                break;
            case MenuType.PVPHub:
                target = "rivalries";
                break;
            case MenuType.Store:
                target = "store";
                break;
        }
        if (target == null)
        {
            Debug.Log("DeepLinkManager: no transition to menu " + menuType);
            return;
        }
        CachedTargetURI = MakeUri(target, string.Empty);
        if (jumpNow)
        {
            StartDeepLinkJump();
        }
    }

    /// <summary>
    /// Follows the pending target (if any) once the UIManager is idle.
    /// </summary>
    public void StartDeepLinkJump(bool isStartingFromLLMenu = false)
    {
        // A feud battle's exit returns to the feud hub (GotoFrontEnd sets the jump location).
        if (CachedTargetURI == null && LORNETIASingleton<SceneFlowManager>.HasInstance && LORNETIASingleton<SceneFlowManager>.Instance.GetDeepLinkJumpLocation() == SceneFlowManager.ReturnLocation.FactionFeud)
        {
            LORNETIASingleton<SceneFlowManager>.Instance.ClearDeepLinkLocation();
            CachedTargetURI = MakeUri("factionwar", string.Empty);
        }
        if (CachedTargetURI == null && mFactionToOpen == null)
        {
            return;
        }
        // A jump already running takes the new target after its own.
        mJumpQueued = true;
        if (!mJumpActive)
        {
            mJumpActive = true;
            StartCoroutine(JumpRoutine());
        }
    }

    private IEnumerator JumpRoutine()
    {
        while (mJumpQueued)
        {
            mJumpQueued = false;
            yield return WaitForIdleUI();

            if (mFactionToOpen != null)
            {
                UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
                info.Add("faction", mFactionToOpen);
                mFactionToOpen = null;
                Singleton<UIManager>.Instance.QueuePush("frontEnd_allianceDetail", info);
            }
            else if (CachedTargetURI != null)
            {
                Uri uri = CachedTargetURI;
                bool openChat = mOpenAllianceChat;
                mOpenAllianceChat = false;
                Redirect redirect = Redirect.CreateFromUri(uri);
                if (redirect == null)
                {
                    Debug.Log("DeepLinkManager: no target for " + uri);
                }
                else
                {
                    bool done = false;
                    bool queued = false;
                    redirect.Go(success =>
                    {
                        queued = success;
                        done = true;
                    });
                    while (!done)
                    {
                        yield return null;
                    }
                    if (queued && openChat && Singleton<BottomMenuController>.HasInstance)
                    {
                        yield return WaitForIdleUI();
                        Singleton<BottomMenuController>.Instance.ShowChatMenu(false, BottomMenuController.ChatTab.Alliance);
                    }
                }
                // A link that came in meanwhile stays for the next pass.
                if (CachedTargetURI == uri)
                {
                    CachedTargetURI = null;
                }
            }

            yield return WaitForIdleUI();
        }
        mJumpActive = false;
    }

    private IEnumerator WaitForIdleUI()
    {
        yield return null;
        while (Singleton<UIManager>.HasInstance && (Singleton<UIManager>.Instance.isScreenBusy || Singleton<UIManager>.Instance.QueueCount > 0))
        {
            yield return null;
        }
    }

    private static Uri MakeUri(string target, string path)
    {
        return new Uri(URI_PREFIX + target + "/" + (path ?? string.Empty));
    }
}
