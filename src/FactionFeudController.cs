using System.Collections;
using MisaFen;
using UnityEngine;

/// <summary>
/// The faction feud hub ("frontEnd_factionFeud"): the current brawl between the player's faction
/// team and the opponent's, with the line-ups. From here the player sets up or shows a line-up
/// (fight card screen), picks an opponent member, readies for battle, battles, opens the
/// leaderboard or the team chat.
/// </summary>
public class FactionFeudController : UIScreen
{
    public const string prefabName = "frontEnd_factionFeud";
    public const string FIGHT_CARD_PREFAB = "frontEnd_factionfeud_fightcard";

    public FactionFeudBrawlTileScript brawlTile;
    public FactionFeudChatController teamChat;

    /// <summary>
    /// A ready (join) request is waiting for its reply.
    /// </summary>
    public bool isJoinRequested;
    /// <summary>
    /// An unjoin request is waiting for its reply.
    /// </summary>
    public bool isUnjoinRequested;
    /// <summary>
    /// Set when a modal was opened over the hub, so focus returning does not replay the intro.
    /// </summary>
    public bool isFocusLostToModal;
    /// <summary>
    /// True while the team chat popup is open (new feud chat messages then count as read).
    /// </summary>
    public bool chatPopupShown;

    public override void Setup()
    {
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        yield return base.PushRoutine(info);
        RedrawFactionFeudData(true);
    }

    public override void OnFocus()
    {
        if (isFocusLostToModal)
        {
            isFocusLostToModal = false;
            RedrawFactionFeudData(false);
            return;
        }
        base.OnFocus();
        RedrawFactionFeudData(false);
    }

    /// <summary>
    /// Draws the brawl again from the feud manager's data. The brawl tile shows only while there
    /// is a brawl (both matchups): without one it would retry and, its clock at zero, close itself.
    /// </summary>
    public void RedrawFactionFeudData(bool playIntro)
    {
        if (brawlTile != null && Singleton<FactionFeudManager>.HasInstance)
        {
            bool brawl = Singleton<FactionFeudManager>.Instance.curAllianceMatchup != null && Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null;
            brawlTile.gameObject.SetActive(brawl);
            if (brawl)
            {
                brawlTile.Populate(true, playIntro);
            }
        }
    }

    /// <summary>
    /// The previous teams of the feud have been loaded: the brawl is drawn again.
    /// </summary>
    public void FlagPreviousTeamsComplete()
    {
        RedrawFactionFeudData(false);
    }

    /// <summary>
    /// Shows the player's own line-up.
    /// </summary>
    public void OnClickMyTeam()
    {
        FactionFeudManager manager = Singleton<FactionFeudManager>.Instance;
        ScreenInfo info = new ScreenInfo();
        info.Add("FactionFeud", manager.curFactionFeud);
        info.Add("FactionFeudMember", manager.curPlayerRoster);
        info.Add("IsOpponentFactionFeudMember", false);
        Singleton<UIManager>.Instance.QueuePush(FIGHT_CARD_PREFAB, info);
    }

    /// <summary>
    /// Sets up the player's line-up for the feud.
    /// </summary>
    public void OnClickSetupTeam()
    {
        FactionFeudManager manager = Singleton<FactionFeudManager>.Instance;
        ScreenInfo info = new ScreenInfo();
        info.Add("FactionFeud", manager.curFactionFeud);
        info.Add("FactionFeudMember", manager.curPlayerRoster);
        Singleton<UIManager>.Instance.QueuePush(FIGHT_CARD_PREFAB, info);
    }

    /// <summary>
    /// Opens the opponent selection on the given opponent member.
    /// </summary>
    public void OnClickSelectOpponent(string memberId)
    {
        ScreenInfo info = new ScreenInfo();
        info.Add(FactionFeudOpponentSelectionController.infoFactionFeudMatchupData, Singleton<FactionFeudManager>.Instance.curOpponentMatchup);
        info.Add(FactionFeudOpponentSelectionController.infoMemberID, memberId);
        Singleton<UIManager>.Instance.QueuePush(FactionFeudOpponentSelectionController.prefabName, info);
    }

    /// <summary>
    /// Readies the player's team (join); the manager clears isJoinRequested on the reply.
    /// </summary>
    public void OnClickGo()
    {
        if (isJoinRequested)
        {
            return;
        }
        isJoinRequested = true;
        Singleton<FactionFeudManager>.Instance.Ready();
        TFServerOp op = Multiplayer.Multiplayer.JoinTeam(Singleton<SessionManager>.Instance.theSession, null);
        Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.JOIN_TEAM, null, op);
        op.Execute();
    }

    /// <summary>
    /// Battles the claimed opponent (offensive screen in feud mode) unless the player's roster is
    /// knocked out.
    /// </summary>
    public void OnClickBattle()
    {
        FactionFeudMember roster = Singleton<FactionFeudManager>.Instance.curPlayerRoster;
        if (roster != null && roster.IsDefeated())
        {
            Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!FF_MODAL_KNOCKED_OUT"), LORNETIALocalization.Get("!!FF_MODAL_KNOCKED_OUT_DESC"));
            return;
        }
        ScreenInfo info = new ScreenInfo();
        info.Add("isFactionFeud", true);
        Singleton<UIManager>.Instance.QueuePush("frontEnd_pvp_offensive", info);
    }

    /// <summary>
    /// Leaves the feud hub.
    /// </summary>
    public void OnClickLeave()
    {
        CloseScreen();
    }

    public void OnClickLeaderboard()
    {
        isFocusLostToModal = true;
        Singleton<FactionFeudManager>.Instance.DisplayFactionFeudLeaderboardScreen();
    }

    /// <summary>
    /// Opens the feud team chat.
    /// </summary>
    public void OnClickShowTeamChat()
    {
        if (teamChat == null)
        {
            return;
        }
        chatPopupShown = true;
        teamChat.gameObject.SetActive(true);
        // the feud chat is let go at each team change (the match found among them)
        teamChat.SetChannelChangeFactionFeud();
        teamChat.Activate();
        // the list is built from the channel: a hub opened again finds the channel subscribed, with no clear to build it
        teamChat.ReloadFactionFeudMessageTileList();
    }

    public void OnClickHideTeamChat()
    {
        chatPopupShown = false;
        if (teamChat != null)
        {
            teamChat.Deactivate();
            teamChat.gameObject.SetActive(false);
        }
    }
}
