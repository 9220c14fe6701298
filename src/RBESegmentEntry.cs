/*
 * Holds one row of a segment group: an ID, a minimum and maximum, and a bonus objective count. It
 * also holds milestone, leaderboard and bonus point-method group data, looked up by string ID when
 * it is constructed. Because those lookups happen in the constructor, the three managers must
 * already be loaded, which the segment manager's dependencies arrange.
 */
using System.Collections.Generic;
using MisaFen;
using JsonFx.Json;

public class RBESegmentEntry
{
    string _SegmentID;
    int _SegmentMin;
    int _SegmentMax;
    RBEMilestoneData _MilestoneReward;
    RBELeaderboardData _LeaderboardReward;
    RBEPointMethodGroupData _BonusMethod;
    int _SegmentBonusObjectiveCount;

    public RBESegmentEntry(Dictionary<string, object> dict)
    {
        _SegmentID = TFUtils.LoadString(dict, "SegmentsID");
        _SegmentMin = TFUtils.LoadInt(dict, "SegmentMin");
        _SegmentMax = TFUtils.LoadInt(dict, "SegmentMax");
        _SegmentBonusObjectiveCount = TFUtils.LoadInt(dict, "SegmentBonusObjectiveCount");

        // When an ID string is null, no lookup is made and that reference stays null.
        string milestoneStringID = TFUtils.LoadString(dict, "Milestone");
        if (milestoneStringID != null)
        {
            // Whatever GetData returns is stored as is, so the result for an unknown ID depends on
            // the milestone manager.
            _MilestoneReward = RBEMilestoneDataManager.Instance.GetData(milestoneStringID);    
        }

        string leaderboardStringID = TFUtils.LoadString(dict, "Leaderboard");
        if (leaderboardStringID != null)
        {
            _LeaderboardReward = RBELeaderboardDataManager.Instance.GetData(leaderboardStringID);    
        }

        string bonusStringID = TFUtils.LoadString(dict, "PointMethodGroupBonus");
        if (bonusStringID != null)
        {
            _BonusMethod = RBEPointMethodGroupDataBonusManager.Instance.GetData(bonusStringID);    
        }
    }

    public string SegmentID { get { return _SegmentID; } }
    public int SegmentMin { get { return _SegmentMin; } }
    public int SegmentMax { get { return _SegmentMax; } }
    public RBEMilestoneData MilestoneReward { get { return _MilestoneReward; } }
    public RBELeaderboardData LeaderboardReward { get { return _LeaderboardReward; } }
    public RBEPointMethodGroupData BonusMethod { get { return _BonusMethod; } }
    public int SegmentBonusObjectiveCount { get { return _SegmentBonusObjectiveCount; } }
}
