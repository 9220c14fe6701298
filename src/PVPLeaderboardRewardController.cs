/*
 * Shows the player's league and its rewards. On push it fills the league name, icon and rank point
 * from the last tournament player data, and starts a once-per-second season countdown. It then
 * builds reward tile cells from the active tournament's leaderboard entries. Once any intro tween
 * has finished and 0.3 seconds have passed, it hands those cells to the scroller and centers the
 * one for the player's league. The scroller calls PopulateLeaderboardRewardEntryTile for each tile
 * it shows.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using MisaFen;
using TMPro;

public class PVPLeaderboardRewardController : UIScreen
{
    public UnityEngine.UI.Button BackButton;
    public LORNETIATextMeshProUGUI LeagueName;
    public UnityEngine.UI.Image LeagueIcon;
    public LORNETIATextMeshProUGUI RankPointRange;
    public LORNETIATextMeshProUGUI SeasonTimeLeft;
    public LORNETIATextMeshProUGUI SeasonName;
    public ScrollerController Scroller;
    public GameObject LeaderboardRewardRoot;

    /// <summary>
    /// Cleared and rebuilt by Populate, in reverse of the tournament's entry order; mCenterCell and
    /// StartCenteringCell both look up cells in this list.
    /// </summary>
    List<PVPLeaderboardRewardTileCell> mEntryCellList = new List<PVPLeaderboardRewardTileCell>(); 
    /// <summary>
    /// Set when a cell's league ID equals the player's league ID; DoCenterOnCell skips centering
    /// while this is null.
    /// </summary>
    PVPLeaderboardRewardTileCell mCenterCell;
    /// <summary>
    /// Keeps UpdateSeasonEndTimer looping; OnDisable clears it, so the loop exits at its next
    /// one-second check.
    /// </summary>
    bool mSeasonTimerOn;
    
    [SerializeField] private UIToolTipController.Config toolTipConfig;
    [SerializeField] private GameObject toolTipRoot;
    
    public bool PVPLeaderboardRewardOpen
    {
        get
        {
            return LeaderboardRewardRoot.activeSelf; 
        }
    }
    
    public override void Setup()
    {
    }
    
    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        Populate();

        if (info != null)
        {
            bool isDeepLinkJump = info.TryGet<bool>("DeepLinkJump");
            if (isDeepLinkJump)
            {
                MisaFen.Singleton<ICWaitIndicator>.Instance.HideDarkPanelWithoutInputlock();
            }
        }
        
        // PushRoutine has no yield, so Populate runs at once when it is called and only the base
        // routine is handed back to the caller.
        return base.PushRoutine(info);
    }

    public override IEnumerator PopRoutine()
    {
        // Stops a pending centering pass so it does not reset the scroller after the screen pops;
        // stopping by name matches how it was started.
        StopCoroutine("DoCenterOnCell");
        yield return null;
    }
    
    void Populate()
    {
        // With no player data, the "Unranked" league is looked up, the rank point shows 0, and
        // Populate returns before it builds any cells.
        string leagueId = ICMultiplayer.lastTournamentPlayerData != null ? ICMultiplayer.lastTournamentPlayerData.leagueID : "Unranked";
        
        PVPLeaderboardData data = DataManager<PVPLeaderboardDataManager, PVPLeaderboardData>.Instance.GetData( leagueId, true );
        
        if (LeagueName)
            LeagueName.text = LORNETIALocalization.Get(data.LeagueName);

        if (LeagueIcon)
        {
            LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(data.IconTexture, LeagueIcon, null, null, false, true, null, 0.5f);
        }

        if (RankPointRange)
        {
            int minRankpoint = ICMultiplayer.lastTournamentPlayerData != null ? ICMultiplayer.lastTournamentPlayerData.rankpoint : 0; 
            RankPointRange.text = minRankpoint.ToString();
        }

        if (SeasonTimeLeft)
        {
            mSeasonTimerOn = true;
            StartCoroutine("UpdateSeasonEndTimer");
        }

        // The header fields above are filled even without player data; building the list and
        // centering need that data.
        if (ICMultiplayer.lastTournamentPlayerData == null) return;

        mEntryCellList.Clear();

        // Build the array of ScrollerDataBase for the scroller
        PVPTournamentEntry tourn = ICMultiplayer.lastActiveTournamentEntry;

        // Walks the entries backwards, so entries A, B, C become cells C, B, A.
        for (int i = tourn.LeaderboardReward.LeaderboardEntries.Count - 1; i >= 0; --i)
        {
            PVPLeaderboardRewardTileCell entryCell = new PVPLeaderboardRewardTileCell();

            entryCell.Entry = tourn.LeaderboardReward.LeaderboardEntries[i];
            entryCell.DataPopulateCallback = PopulateLeaderboardRewardEntryTile;

            mEntryCellList.Add(entryCell);

            if(entryCell.Entry.LeaderboardID == ICMultiplayer.lastTournamentPlayerData.leagueID)
            {
                mCenterCell = entryCell;
            }
        }
        // Stops any earlier pass before starting a new one, so only one centering pass is pending
        // at a time.
        StopCoroutine("DoCenterOnCell");
        StartCoroutine("DoCenterOnCell");        
    }

    public void PopulateLeaderboardRewardEntryTile(
        EnhancedScrollerCellView _cellview,
        ScrollerDataBase _data,
        GameObject _go)
    {
        PVPLeaderboardRewardTileCell castedData = _data as PVPLeaderboardRewardTileCell;

        if (_go != null)
        {
            // The tile's components decide what it shows: a league tile gets its league, rewards
            // and "you" marker; any other tile falls back to the reward tile script.
            PVPLeagueTileScript leaderboardTile = _go.GetComponent<PVPLeagueTileScript>();
            if (leaderboardTile)
            {
                leaderboardTile.Populate(castedData.Entry.LeaderboardLeague);
                leaderboardTile.PopulateRewards(castedData.Entry.RewardEntries);
                if (leaderboardTile.YouObject)
                {
                    // The marker shows only on the tile whose league matches the player's league.
                    leaderboardTile.YouObject.SetActive(castedData.Entry.LeaderboardID == ICMultiplayer.lastTournamentPlayerData.leagueID);
                }
            }
            else
            {
                PVPLeaderboardRewardTileScript entryTile = _go.GetComponent<PVPLeaderboardRewardTileScript>();

                if (entryTile != null)
                    entryTile.Populate(castedData.Entry);
            }
        }
    }

    public bool StartCenteringCell(string _league_id)
    {
        StopCoroutine("DoCenterOnCell");

        if(mEntryCellList != null)
        {
            PVPLeaderboardRewardTileCell cell = mEntryCellList.Find( o => o.Entry.LeaderboardID == _league_id);
            if(cell != null)
            {
                // Centers the cell one place before the match, kept at 0 or above: a match at
                // index 3 centers index 2, and a match at 0 centers index 0.
                int index = mEntryCellList.IndexOf(cell) - 1;
                index = index < 0 ? 0 : index;

                // Reloads the scroller from the current list before centering, so it reflects the
                // latest Populate.
                Scroller.SetData(mEntryCellList.ToArray());
                Scroller.Reset();
                Scroller.CenteringCell(mEntryCellList[index]);

                return true;
            }
        }

        // Also returned when no cell has that league ID.
        return false;
    }
    

    IEnumerator DoCenterOnCell()
    {
        // Waits frame by frame until no intro tween is playing; the do-while always waits at least
        // one frame.
        if (IntroTween != null)
        {
            do
            {
                yield return null;
            }
            while (IntroTween.AnyTweenPlaying());
        }

        yield return new WaitForSeconds(0.3f);
        
        Scroller.SetData(mEntryCellList.ToArray());
        Scroller.Reset();

        if(mCenterCell != null)
        {
            Scroller.CenteringCell(mCenterCell);
        }
    }

    IEnumerator UpdateSeasonEndTimer()
    {
        while (mSeasonTimerOn)
        {
            if (MisaFen.Singleton<PVPHubController>.Instance.ActiveTournament != null)
            {
                int secondsToEnd = MisaFen.Singleton<PVPHubController>.Instance.SecondsUntilTournamentEnd(MisaFen.Singleton<PVPHubController>.Instance.ActiveTournament);

                // Zero or negative seconds give an empty suffix, so only the localized label
                // shows.
                string timeString = secondsToEnd <= 0 ? string.Empty : PlayerInfoScript.BuildSeasonDaysString(secondsToEnd);

                SeasonTimeLeft.text = LORNETIALocalization.Get("!!PVP_SEASON_END_COUNTDOWN") + timeString;
            }

            // Refreshes once a second; with no active tournament, the text keeps its last value.
            yield return new WaitForSeconds(1f);
        }
    }

    void OnDisable()
    {
        mSeasonTimerOn = false;
    }

    public void OnClickBack()
    {
        CloseScreen();
    }

    public void OnClickInfo()
    {
        string helpString = LORNETIALocalization.Get("!!PVP_TOURN_PRIZES_HELP");
        Singleton<UIToolTipController>.Instance.Show(toolTipRoot, toolTipConfig, helpString, -1);
    }
}
