/*
 * Shows the PVP milestone reward list. When the screen is pushed it fetches the PVP mailbox, waits
 * for the fetch callback, then builds one scroller cell per milestone entry and pairs each cell
 * with the reward mail for the current tournament and tier. One tile is chosen as focused. The
 * cell callback passes focus flags to each tile script, and each claim moves the focus to the next
 * index and refreshes the visible tiles. One coroutine centers the scroller on the focused tile
 * after the intro tween, and another rewrites the season countdown every second until the
 * component is disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Runtime.CompilerServices;

using EnhancedUI.EnhancedScroller;

using MisaFen;

using UnityEngine;
using UnityEngine.UI;

using UnityEngine.EventSystems;
using TMPro;

public class PVPMilestoneRewardController : PopupContentScreen
{
    public Button BackButton;
    public LORNETIATextMeshProUGUI TournamentEndDate;
    public LORNETIATextMeshProUGUI FamePoint;

    public GameObject MilestoneRewardRoot;
    public ScrollerController Scroller;

    /// <summary>
    /// Cells are stored in reverse of the data's entry order, so position 0 holds the last entry; a
    /// cell's index field, not its list position, is its entry index.
    /// </summary>
    List<PVPMilestoneRewardTileCell> mEntryCellList = new List<PVPMilestoneRewardTileCell>();
    Color mLeagueColor;
    PVPMilestoneRewardTileCell mFocusedTile = null;
    /// <summary>
    /// -1 means no tile is focused yet; OnClaimed advances this value and the tile callback
    /// compares it with cell indexes.
    /// </summary>
    int mFocusedTileIndex = -1;
    /// <summary>
    /// Keeps UpdateSeasonEndTimer looping; OnDisable clears it.
    /// </summary>
    bool mSeasonTimerOn = false;

    public bool PVPMilestoneRewardOpen
    {
        get
        {            
            return MilestoneRewardRoot.activeSelf;
        }
    }

    public override void Setup()
    {
        base.Setup();        
    }
    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        bool waitForFetch;
        Mailbox mailbox = MisaFen.Singleton<MailManager>.Instance.GetMailBox("PVP");
        // The flag starts as the fetch's return value, and the callback clears it whether or not
        // the fetch succeeded, so the list is built even after a failed fetch.
        waitForFetch = MisaFen.Singleton<MailManager>.Instance.FetchMailboxNow(mailbox, delegate (bool success, Dictionary<string, object> dict)
        {
            // continue anyway
            if (success)
            {
            }
            waitForFetch = false;
        });

        // Checks once per frame until the callback has run.
        while (waitForFetch)
            yield return null;       
                        
        Populate(mailbox);

        if (info != null)
        {         
            bool deeplinkjump = info.Get<bool>("DeepLinkJump");
            if (deeplinkjump)            
                MisaFen.Singleton<ICWaitIndicator>.Instance.HideDarkPanelWithoutInputlock();
        }
        SetTitle("!!PVP_REWARD_MILESTONE_V2", false, -1);            
    }

    public void Populate(Mailbox mailbox)
    {
        // The league color is set before the null check below, so players with no tournament data
        // get the "Unranked" row's color.
        string itemname = ICMultiplayer.lastTournamentPlayerData == null ? "Unranked" : ICMultiplayer.lastTournamentPlayerData.leagueID;
        PVPLeaderboardData leagueNextLeagueData = DataManager<PVPLeaderboardDataManager, PVPLeaderboardData>.Instance.GetData(itemname, true);
        mLeagueColor = leagueNextLeagueData.GemColor;        
        if (ICMultiplayer.lastTournamentPlayerData == null)
        {
            // Without player data no cells are built and the scroller keeps its previous contents.
            return;
        }

        var currentTourmament = ICMultiplayer.lastActiveTournamentEntry;
        
        if (TournamentEndDate)
        {
            mSeasonTimerOn = true;
            StartCoroutine("UpdateSeasonEndTimer");
        }
        if (FamePoint)
        {
            var fame = ICMultiplayer.lastTournamentPlayerData.fame;
            FamePoint.text = fame.ToString();
        }
            
        // Falls back to the milestone data stored under 0 when no tournament is active; then no
        // mail can match below, because a match needs a current tournament.
        var milestoneData = ICMultiplayer.lastActiveTournamentEntry != null ? 
            ICMultiplayer.lastActiveTournamentEntry.MilestoneReward :
            DataManager<PVPMilestoneRewardDataManager, PVPMilestoneRewardData>.Instance.GetData(0);

        // This is the first entry whose requirement is strictly above the player's fame, or null
        // once every milestone has been reached.
        var milestoneEntry = milestoneData.GetNextMilestoneEntry(ICMultiplayer.lastTournamentPlayerData.fame);

        mEntryCellList.Clear();                        
        for (int i = milestoneData.MilestoneEntries.Count - 1; i>=0; i--)
        {
            PVPMilestoneRewardTileCell newentry = new PVPMilestoneRewardTileCell();
            newentry.index = i;
            newentry.Entry = milestoneData.MilestoneEntries[i];
            newentry.DataPopulateCallback = PopulateLeaderboardRewardEntryTile;
                        
            // A mail matches when its "tourney" value equals the current tournament ID and its
            // "fame_idx" equals this entry's index; a missing "fame_idx" gives -1, which no index
            // equals.
            for (int j = 0; j < mailbox.List.Count; j++)
            {
                var mail = mailbox.List[j];
                object val;
                int entryTier = mail.CustomData.TryGetValue("fame_idx", out val) ? Convert.ToInt32(val) : -1;
                string tourneyId = mail.CustomData.TryGetValue("tourney", out val) ? Convert.ToString(val) : string.Empty;
                if (currentTourmament != null && tourneyId == currentTourmament.TournamentID && entryTier == i)
                {
                    newentry.RewardMailData = mail;
                    break;
                }
            }

            // Because i descends, the last tile to pass either test wins. With requirements 100 to
            // 500 at indexes 0 to 4, fame 250 and an unclaimed mail at index 1, index 2 is focused
            // first as the next milestone, then index 1 replaces it, so the focus ends on 1.
            if(newentry.RewardMailData != null && !newentry.RewardMailData.IsClaimed && (mFocusedTile == null || i < mFocusedTileIndex))
            {
                mFocusedTile = newentry;
                mFocusedTileIndex = i;
            }
            else if(milestoneEntry != null && milestoneEntry.FamePointRequired == newentry.Entry.FamePointRequired)
            {
                mFocusedTile = newentry;
                mFocusedTileIndex = i;
            }
            mEntryCellList.Add(newentry);
        }
                
        Scroller.SetData(mEntryCellList.ToArray());
        Scroller.Reset();

        if (mFocusedTile != null)
        {
            // Stopping first keeps a single centering coroutine running when Populate is called
            // again.
            StopCoroutine("DoCenterToFocusedTile");
            StartCoroutine("DoCenterToFocusedTile");            
        }           
    }

    public void PopulateLeaderboardRewardEntryTile(EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
        PVPMilestoneRewardTileCell data = _data as PVPMilestoneRewardTileCell;

        // check resource load result. can be null if asset corrupted.
        if (_go != null)
        {
            PVPMilestoneRewardTileScript entry = _go.GetComponent<PVPMilestoneRewardTileScript>();
            if (entry != null)
            {
                // The focused flag is passed twice, and the tile one index after the focus gets
                // the middle flag, which matches the overlays OnClaimed sets.
                entry.Populate(data.Entry, data.RewardMailData, mLeagueColor, data.index, mFocusedTile == data, mFocusedTileIndex + 1 == data.index, mFocusedTile == data);
                // Removing the handler before adding it keeps one handler per tile when a cell
                // view is reused for other data.
                entry.onClaimed -= OnClaimed;
                entry.onClaimed += OnClaimed;                
            }
        }
    }

    void OnClaimed(PVPMilestoneRewardTileScript tile)
    {
        tile.RefreshOverlay(false, false);
        // The focus advances only while it is below the highest index, Count - 1; a claim at the
        // last index leaves the focus unchanged.
        if(mFocusedTileIndex < mEntryCellList.Count - 1)
        {
            mFocusedTileIndex++;
            foreach (var entry in mEntryCellList)
            {
                if (entry.index == mFocusedTileIndex)
                {
                    mFocusedTile = entry;
                    break;
                }
            }
            // Only active cells are refreshed here; other cells get the new focus flags from the
            // populate callback when they are shown.
            GameObject[] cells = Scroller.GetActiveCells();
            if (cells != null)
            {
                for (int i = 0; i < cells.Length; i++)
                {
                    PVPMilestoneRewardTileScript t = cells[i].GetComponent<PVPMilestoneRewardTileScript>();
                    if (t)
                    {
                        if (t.index == mFocusedTileIndex)
                        {
                            // The newly focused tile allows a claim only if it has a reward mail
                            // that is not yet claimed.
                            t.SetAllowClaim(t.mailData != null && !t.mailData.IsClaimed);
                            t.RefreshOverlay(true, false);
                        }
                        else if(t.index == mFocusedTileIndex + 1)
                        {
                            t.RefreshOverlay(false, true);
                        }
                    }
                }
            }
        }
    }

    public bool StartCenteringCell(int _fame_point)
    {
        StopCoroutine("DoCenterToFocusedTile");
        if (mEntryCellList != null)
        {
            // Finds the first cell in list order, which is the highest index with that
            // requirement.
            PVPMilestoneRewardTileCell foundRewardEntryCell = mEntryCellList.Find(o => o.Entry.FamePointRequired == _fame_point);
            if (foundRewardEntryCell != null)
            {
                // Centers on the cell one list position earlier, which holds the next higher
                // index; a match at position 0 is clamped and centers on itself.
                int idx = mEntryCellList.IndexOf(foundRewardEntryCell) - 1;
                if (idx < 0)
                    idx = 0;

                Scroller.CenteringCell(mEntryCellList[idx]);
                return true;
            }
        }

        return false;
    }


    IEnumerator DoCenterToFocusedTile()
    {
        // Waits until intro tweens stop, then another 0.2 seconds, before centering.
        if (IntroTween)
        {
            while (IntroTween.AnyTweenPlaying())
                yield return null;
        }

        yield return new WaitForSeconds(0.2f);

        if (mFocusedTile != null)
            Scroller.CenteringCell(mFocusedTile);
    }

    IEnumerator UpdateSeasonEndTimer()
    {
        while (mSeasonTimerOn)
        {
            var activeTournament = ICMultiplayer.lastActiveTournamentEntry;
            if (activeTournament != null)
            {                
                var duration = MisaFen.Singleton<PVPHubController>.Instance.SecondsUntilTournamentEnd(activeTournament);
                // When the tournament has no time left, the localized label is shown with no time
                // appended.
                string timer = duration <= 0 ? string.Empty : PlayerInfoScript.BuildSeasonDaysString(duration);
                TournamentEndDate.text = LORNETIALocalization.Get("!!PVP_TOURNAMENT_END_COUNTDOWN") + timer;
            }
            yield return new WaitForSeconds(1f);
        }        
    }

    private void OnDisable()
    {
        // Ends the countdown loop; Populate turns it back on.
        mSeasonTimerOn = false;
    }

    public void OnClickBack()
    {
        CloseScreen();
    }
}
