/*
 * Shows a popup listing the reward tiers of one event segment, as either milestone or leaderboard
 * rewards. PushRoutine reads the event, segment ID and panel mode from the screen info. Populate
 * then builds one RBERewardTileCell per tier, picks the tile to focus through SetFocusTile, and
 * hands the cells to the scroller, whose callback PopulateRewardEntryTile fills each tile as it
 * appears. Claiming a milestone reruns the focus search, refreshes the visible overlays and
 * recentres the list, with DoCenterToFocusedTile waiting for the intro tweens first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using MisaFen;

public class RBERewardsController : PopupContentScreen
{
    public ScrollerController simpleScroller;

    public EnhancedScroller enhancedScroller;

    public GameObject RewardsTileLeaderboard;

    public GameObject RewardsTileMilestone;

    private RBEPanelMode mPanelMode;

    private List<RBERewardTileCell> mEntryCellList = new List<RBERewardTileCell>();

    public RBEEventData mEvent;

    /// <summary>
    /// Index into mEntryCellList of the focused cell, -1 until a focus is found.
    /// </summary>
    private int mFocusedTileIndex = -1;

    private RBESegmentEntry mSegmentData;

    /// <summary>
    /// SetFocusTile never clears this, so when no tier matches, the previous focus stays.
    /// </summary>
    private RBERewardTileCell mFocusedTile;

    public override void Setup()
    {
        base.Setup();
        SetTitle("!!RBE_LEADERBOARD_REWARD_SECTION_TITLE");
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        mEvent = info.TryGet<RBEEventData>("Event");
        string seg = info.TryGet<string>("Segment");
        // Find returns null when no segment entry has the requested ID.
        mSegmentData = mEvent.SegmentData.SegmentEntries.Find((RBESegmentEntry m) => m.SegmentID == seg);
        mPanelMode = info.TryGet<RBEPanelMode>("PanelMode");
        // The milestone template is always reloaded by prefab name, replacing any assigned one;
        // the leaderboard template comes from the serialized field.
        RewardsTileMilestone = UIPrefabs.GetPrefab("frontEnd_pvp_milestone_reward_tile");
        if (simpleScroller != null)
        {
            if (mPanelMode == RBEPanelMode.Milestone)
            {
                simpleScroller.SetCellViewPrefab(RewardsTileMilestone);
            }
            else
            {
                simpleScroller.SetCellViewPrefab(RewardsTileLeaderboard);
            }
        }
        // Populate runs before the title and padding are set and before the base push routine.
        Populate();
        if (mPanelMode == RBEPanelMode.Milestone)
        {
            SetTitle("!!RBE_MILESTONE_REWARD_SECTION_TITLE");
            enhancedScroller.mPaddingResource.top = 16;
            enhancedScroller.mPaddingResource.bottom = 4;
        }
        else
        {
            SetTitle("!!RBE_LEADERBOARD_REWARD_SECTION_TITLE");
            enhancedScroller.mPaddingResource.top = 0;
            enhancedScroller.mPaddingResource.bottom = 0;
        }
        yield return base.PushRoutine(info);
    }

    public void Populate()
    {
        mEntryCellList.Clear();
        int entryCount = ((mPanelMode != RBEPanelMode.Milestone) ? mSegmentData.LeaderboardReward.LeaderboardEntries.Count : mSegmentData.MilestoneReward.MilestoneEntries.Count);
        float tileHeight;
        if (mPanelMode == RBEPanelMode.Milestone)
        {
            simpleScroller.SetCellViewPrefab(RewardsTileMilestone);
            LayoutElement tileLayout = RewardsTileMilestone.GetComponent<LayoutElement>();
            // Milestone tiles use a fixed height of 136, while leaderboard tiles take the
            // template's preferred height.
            tileHeight = 136f;
        }
        else
        {
            simpleScroller.SetCellViewPrefab(RewardsTileLeaderboard);
            tileHeight = RewardsTileLeaderboard.GetComponent<LayoutElement>().preferredHeight;
        }
        simpleScroller.SetTileSize(new Vector2(0f, tileHeight));
        // Both templates are switched on while cells are built and switched off again at the end.
        RewardsTileMilestone.SetActive(value: true);
        RewardsTileLeaderboard.SetActive(value: true);
        // Walks tiers from the last index to the first, so the cell list is the reverse of the
        // source order.
        for (int entryIndex = entryCount - 1; entryIndex >= 0; entryIndex--)
        {
            RBERewardTileCell rBERewardTileCell = new RBERewardTileCell();
            rBERewardTileCell.index = entryIndex;
            // Sorts the segment's leaderboard list in place by LeaderboardMin, highest first,
            // before it is indexed, and this runs in milestone mode too. With the reverse loop,
            // the first cell gets the lowest minimum: e.g. minima 1, 11, 51 sort to 51, 11, 1, and
            // the cells come out as 1, 11, 51.
            mSegmentData.LeaderboardReward.LeaderboardEntries.Sort((RBELeaderboardEntry a, RBELeaderboardEntry b) => b.LeaderboardMin.CompareTo(a.LeaderboardMin));
            rBERewardTileCell.BoardEntry = ((mPanelMode != RBEPanelMode.Milestone) ? ((RBEBoardEntry)mSegmentData.LeaderboardReward.LeaderboardEntries[entryIndex]) : ((RBEBoardEntry)mSegmentData.MilestoneReward.MilestoneEntries[entryIndex]));
            rBERewardTileCell.DataPopulateCallback = PopulateRewardEntryTile;
            rBERewardTileCell.RewardCount = ((mPanelMode != RBEPanelMode.Milestone) ? mSegmentData.LeaderboardReward.LeaderboardEntries[entryIndex].RewardEntries.Count : mSegmentData.MilestoneReward.MilestoneEntries[entryIndex].RewardEntries.Count);
            rBERewardTileCell.PanelMode = mPanelMode;
            rBERewardTileCell.RewardTileHeight = tileHeight;
            // With one column, rowCount is RewardCount + 1 for milestones and RewardCount, at
            // least 1, for leaderboards.
            rBERewardTileCell.ColumnCount = 1;
            mEntryCellList.Add(rBERewardTileCell);
        }
        // Focus has to be chosen before SetData, because the data callback compares each cell with
        // mFocusedTile.
        SetFocusTile();
        if (simpleScroller != null)
        {
            simpleScroller.SetData(mEntryCellList.ToArray());
            simpleScroller.Reset();
        }
        if (mFocusedTile != null)
        {
            // Stopping the coroutine by name first means only one centring coroutine runs at a
            // time.
            StopCoroutine("DoCenterToFocusedTile");
            StartCoroutine("DoCenterToFocusedTile");
        }
        RewardsTileMilestone.SetActive(value: false);
        RewardsTileLeaderboard.SetActive(value: false);
    }

    /// <summary>
    /// Scans the cells from last to first, so when several cells match, the one at the lowest index
    /// is kept.
    /// </summary>
    private void SetFocusTile()
    {
        RBEUser rBEUser = Singleton<RBEManager>.Instance.GetRBEUser(mEvent.ID);
        for (int cellIndex = mEntryCellList.Count - 1; cellIndex >= 0; cellIndex--)
        {
            RBERewardTileCell rBERewardTileCell = mEntryCellList[cellIndex];
            if (mPanelMode == RBEPanelMode.Milestone)
            {
                // Without a user record, the score counts as 0 and there is no claimable
                // milestone.
                int userScore = ((rBEUser == null) ? 0 : rBEUser.Score);
                RBEMilestoneEntry rBEMilestoneEntry = rBERewardTileCell.BoardEntry as RBEMilestoneEntry;
                RBEMilestoneEntry nextClaimable = ((rBEUser == null) ? null : rBEUser.GetNextClaimable());
                // Focus goes to the next claimable milestone; only when none is claimable does it
                // fall back to the next milestone above the user's score.
                if (nextClaimable != null && nextClaimable.MilestonePoint == rBEMilestoneEntry.MilestonePoint)
                {
                    mFocusedTile = rBERewardTileCell;
                    mFocusedTileIndex = cellIndex;
                }
                if (nextClaimable == null)
                {
                    RBEMilestoneEntry nextMilestoneEntry = mSegmentData.MilestoneReward.GetNextMilestoneEntry(userScore);
                    if (nextMilestoneEntry != null && nextMilestoneEntry.MilestonePoint == rBEMilestoneEntry.MilestonePoint)
                    {
                        mFocusedTile = rBERewardTileCell;
                        mFocusedTileIndex = cellIndex;
                    }
                }
                continue;
            }
            int rank = ((rBEUser == null) ? 0 : rBEUser.Rank);
            // A rank of 0 means the user record gave no rank, so the last fetched leaderboard is
            // searched for the player's name instead.
            if (rank == 0)
            {
                RBEEntry rBEEntry = Singleton<RBEManager>.Instance.lastRBELeaderboard.LeaderboardEntries.Find((RBEEntry m) => m.UserName == Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Name);
                if (rBEEntry != null)
                {
                    rank = rBEEntry.Rank;
                }
            }
            RBELeaderboardEntry rBELeaderboardEntry = rBERewardTileCell.BoardEntry as RBELeaderboardEntry;
            RBELeaderboardEntry currentLeaderboardEntry = mSegmentData.LeaderboardReward.GetCurrentLeaderboardEntry(rank);
            // Matched by LeaderboardMin, so the focused cell is the tier that the rank currently
            // falls into.
            if (currentLeaderboardEntry != null && currentLeaderboardEntry.LeaderboardMin == rBELeaderboardEntry.LeaderboardMin)
            {
                mFocusedTile = rBERewardTileCell;
                mFocusedTileIndex = cellIndex;
            }
        }
    }

    public void PopulateRewardEntryTile(EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
        RBERewardTileCell rBERewardTileCell = _data as RBERewardTileCell;
        if (_go != null)
        {
            PVPMilestoneRewardTileScript milestoneTile = _go.GetComponent<PVPMilestoneRewardTileScript>();
            RBELeaderboardRewardsTileScript leaderboardTile = _go.GetComponent<RBELeaderboardRewardsTileScript>();
            if (milestoneTile != null)
            {
                // The last argument marks whether this is the focused cell, so the tile can draw
                // its focus state.
                milestoneTile.Populate(mEvent, rBERewardTileCell, mSegmentData, Color.white, rBERewardTileCell.index, mFocusedTile == rBERewardTileCell);
                // Removing the handler before adding it keeps exactly one handler per tile when
                // the scroller reuses the same view.
                milestoneTile.onClaimed -= OnClaimedMilestone;
                milestoneTile.onClaimed += OnClaimedMilestone;
            }
            else if (leaderboardTile != null)
            {
                leaderboardTile.Populate(mEvent, (RBELeaderboardEntry)rBERewardTileCell.BoardEntry, mSegmentData);
            }
        }
    }

    private void OnClaimedMilestone(PVPMilestoneRewardTileScript tile)
    {
        // The claimed tile loses its focus overlay before the new focus is searched.
        tile.RefreshOverlayRBE(isFocus: false, mSegmentData);
        SetFocusTile();
        if (mFocusedTile != null)
        {
            foreach (GameObject activeCell in simpleScroller.GetActiveCells())
            {
                PVPMilestoneRewardTileScript milestoneTile = activeCell.GetComponent<PVPMilestoneRewardTileScript>();
                // This is matched by the focused tile's entry index against the tile's index. A cell without
                // the tile script gives false here, but the next line still calls it.
                bool isNext = (bool)milestoneTile && milestoneTile.index == mFocusedTile.index;
                milestoneTile.RefreshOverlayRBE(isNext, mSegmentData);
            }
            StopCoroutine("DoCenterToFocusedTile");
            StartCoroutine("DoCenterToFocusedTile");
        }
        // Also refreshes the reward section on the event details screen.
        Singleton<UIManager>.Instance.TryGetScreen<RBEEventDetailsController>().PopulateRewardSection();
    }

    private IEnumerator DoCenterToFocusedTile()
    {
        if (IntroTween != null)
        {
            // Waits until no intro tween is playing, then a further 0.2 seconds, so centring
            // starts after the popup animation ends.
            while (IntroTween.AnyTweenPlaying())
            {
                yield return null;
            }
        }
        yield return new WaitForSeconds(0.2f);
        // Checked again after the wait, since the focus or the scroller can change in the
        // meantime.
        if (mFocusedTile != null && simpleScroller != null)
        {
            simpleScroller.CenteringCell(mFocusedTile);
        }
    }

    public void OnClickBack()
    {
        CloseScreen();
    }
}
