/*
 * Holds one scroller row's state for an event's point progress and milestones. RefreshProgress
 * stores the event and user and calls GetProgress, which sums the user's points over all methods
 * and picks a milestone whose MilestonePoint becomes target, preferring a claimable one. The FTUE
 * force flags are reapplied at the end of every GetProgress, and nothing here clears them.
 * Milestone lookups fall back to the first segment when the user's segment is not found.
 */
using System;
using System.Collections.Generic;

public class MissionTileCell : ScrollerDataBase
{
	public RBEEventData Event;

	public RBEUser Progress;

	public List<RBEPointMethodEntry> mMethodList;

	public RBEMilestoneEntry MSEntry;

	public RBEMilestoneEntry MSClaimableEntry;

	public RBEPointMethodData PointMethod;

	public bool claimable;

	public int point;

	public int target;

	private bool FTUE_ForceComplete;

	private bool FTUE_ForceNotComplete;

	private bool FTUE_ForceClaimable;

	public void RefreshProgress(RBEEventData _e, RBEUser _u)
	{
		this.Event = _e;
		this.Progress = _u;
		this.claimable = false;
		this.MSEntry = null;
		this.GetProgress();
	}

	public void SetForceCompleteFlag()
	{
		this.FTUE_ForceComplete = true;
		this.point = this.target;
	}

	public void SetForceNotCompleteFlag()
	{
		this.FTUE_ForceNotComplete = true;
		this.point = 0;
	}

	/// <summary>
	/// Unlike the other setters, this sets no flag, so the next GetProgress recomputes point.
	/// </summary>
	public void SetForceClaimedFlag()
	{
		this.point = this.target;
	}

	public void SetForceClaimableFlag()
	{
		// Needs Event set and target already computed, since SetForceCompleteFlag copies target
		// into point and the first segment's first milestone is indexed directly.
		this.FTUE_ForceClaimable = true;
		this.SetForceCompleteFlag();
		this.MSClaimableEntry = this.Event.SegmentData.SegmentEntries[0].MilestoneReward.MilestoneEntries[0];
		this.claimable = true;
	}

	public bool IsComplete()
	{
		// Example: point 120, target 100 and claimable false give true, while a claimable
		// milestone keeps it false. With no milestone found, target is 0, so any point counts as
		// complete.
		return this.point >= this.target && !this.claimable;
	}

	public int GetClaimedMilestoneCount()
	{
		RBEMilestoneData mSData = this.GetMSData();
		if (mSData != null && this.Progress != null)
		{
			RBEMilestoneEntry currentMilestoneEntry = mSData.GetCurrentMilestoneEntry(this.point);
			if (currentMilestoneEntry != null)
			{
				// Returns the index of the milestone that point has reached, or 0 when there is no
				// milestone data, no user or no such entry.
				return currentMilestoneEntry.MilestoneIndex;
			}
		}
		return 0;
	}

	public int GetTotalMilestoneCount()
	{
		RBEMilestoneData mSData = this.GetMSData();
		if (mSData != null)
		{
			return mSData.MilestoneEntries.Count;
		}
		return 0;
	}

	public RBEMilestoneData GetMSData()
	{
		if (this.Progress != null)
		{
			RBESegmentEntry segmentEntry = this.Event.SegmentData.SegmentEntries.Find(delegate(RBESegmentEntry m)
			{
				return m.SegmentID == this.Progress.Segment;
			});
			if (segmentEntry == null)
			{
				segmentEntry = this.Event.SegmentData.SegmentEntries[0];
			}
			if (segmentEntry != null)
			{
				RBEMilestoneData milestoneReward = segmentEntry.MilestoneReward;
				if (milestoneReward != null)
				{
					return milestoneReward;
				}
			}
		}
		return null;
	}

	public void GetProgress()
	{
		string segment = string.Empty;
		this.point = 0;
		this.target = 0;
		if (this.Progress != null)
		{
			this.mMethodList = this.Progress.GetAllMethodList();
			foreach (RBEPointMethodEntry current in this.mMethodList)
			{
				this.point += this.Progress.GetProgressPoint(current);
				// PointMethod keeps the first method it is given; it is never reset, so later
				// refreshes keep it.
				if (this.PointMethod == null)
				{
					this.PointMethod = current.Data;
				}
			}
			if (this.Progress.ClaimableMilestones != null && this.Progress.ClaimableMilestones.Count > 0)
			{
				this.MSClaimableEntry = (this.MSEntry = this.Progress.ClaimableMilestones[0]);
				this.target = this.MSEntry.MilestonePoint;
				this.claimable = true;
			}
			segment = this.Progress.Segment;
		}
		// Without a claimable milestone, target comes from the entry GetNextMilestoneEntry returns
		// for point, else from GetPreviousMilestoneEntry, else from the first entry.
		if (this.MSEntry == null)
		{
			RBESegmentEntry segmentEntry = this.Event.SegmentData.SegmentEntries.Find(delegate(RBESegmentEntry m)
			{
				return m.SegmentID == segment;
			});
			if (segmentEntry == null)
			{
				segmentEntry = this.Event.SegmentData.SegmentEntries[0];
			}
			if (segmentEntry != null)
			{
				RBEMilestoneData milestoneReward = segmentEntry.MilestoneReward;
				if (milestoneReward != null)
				{
					this.MSEntry = milestoneReward.GetNextMilestoneEntry(this.point);
					if (this.MSEntry == null)
					{
						this.MSEntry = milestoneReward.GetPreviousMilestoneEntry(this.point);
					}
					if (this.MSEntry == null && milestoneReward.MilestoneEntries != null && milestoneReward.MilestoneEntries.Count > 0)
					{
						this.MSEntry = milestoneReward.MilestoneEntries[0];
					}
					if (this.MSEntry != null)
					{
						this.target = this.MSEntry.MilestonePoint;
					}
				}
			}
		}
		if (this.PointMethod == null && this.Event.PointMethodGroup.MethodEntries.Count > 0)
		{
			this.PointMethod = this.Event.PointMethodGroup.MethodEntries[0];
		}
		// The force flags run last so that they override the computed values; if both complete
		// flags are set, not-complete wins because it runs second.
		if (this.FTUE_ForceComplete)
		{
			this.point = this.target;
		}
		if (this.FTUE_ForceNotComplete)
		{
			this.point = 0;
		}
		if (this.FTUE_ForceClaimable)
		{
			this.MSClaimableEntry = this.Event.SegmentData.SegmentEntries[0].MilestoneReward.MilestoneEntries[0];
			this.claimable = true;
		}
	}
}
