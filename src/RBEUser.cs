/*
 * Holds one player's standing in a rules-based event, parsed from a server dictionary: score,
 * rank, segment, active flag, per-method bonus and event point counts, completed bonuses, and
 * claimable milestones resolved by their number. The event itself is looked up by ID each time it
 * is needed, first in the manager's recent events and then in the event data manager. The methods
 * turn the progress maps into point method entries, work out scores for each method, pick
 * claimable milestones by lowest point, and send a milestone claim that on success is followed by
 * a progress refresh. RBEEntry holds the fields shared with plain leaderboard rows.
 */
using MisaFen;
using System;
using System.Collections.Generic;
using System.Text;

public class RBEUser : RBEEntry
{
    public string EventID;
    public bool IsEventActive;
    public string Segment;
    /// <summary>
    /// Keyed by point method ID. CompletedBonusList holds completion counts, BonusProgression holds
    /// bonus counts and EventProgression holds primary method counts.
    /// </summary>
    public Dictionary<string, int> CompletedBonusList = new Dictionary<string, int>();
    public Dictionary<string, int> BonusProgression = new Dictionary<string, int>();
    public Dictionary<string, int> EventProgression = new Dictionary<string, int>();
    public List<string> ClaimableMilestonesList = new List<string>();
    public List<RBEMilestoneEntry> ClaimableMilestones = new List<RBEMilestoneEntry>();

    public bool IsNew;

    /// <summary>
    /// Kept from OnClickClaim so that it can be passed on to the progress request after a
    /// successful claim.
    /// </summary>
    MessageCallback mAfterClaimCallback;

    public RBEUser(Dictionary<string, object> dict)
    {
        this.EventID = MisaFen.TFUtils.LoadString(dict, "eventID", string.Empty);
        this.Segment = TFUtils.LoadString(dict, "segment", string.Empty);
        this.Score = TFUtils.LoadInt(dict, "score", 0);
        this.Rank = TFUtils.LoadInt(dict, "rank", 0);
        if (dict.ContainsKey("event_active"))
        {
            IsEventActive = TFUtils.LoadBool(dict, "event_active", true);
        }
        else
        {
            // Without the server flag, the active state comes from the event found by EventID,
            // which is why EventID has to be loaded first.
            IsEventActive = Event != null && Event.IsActive;
        }

        if (dict.ContainsKey("name"))
        {
            UserName = MisaFen.TFUtils.LoadString(dict, "name", string.Empty);
        }
        else
        {
            UserName = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PlayerName;
        }

        UserId = TFUtils.LoadString(dict, "user_id", string.Empty);

        if (dict.ContainsKey("bonus_points"))
        {
            Dictionary<string, object> progressDict = dict["bonus_points"] as Dictionary<string, object>;
            
            if (null != progressDict)
            {
                foreach (KeyValuePair<string, object> pair in progressDict)
                {
                    int count = 0;
                    // Each value is read through its string form, and a value that fails to parse
                    // counts as 0.
                    int.TryParse(pair.Value.ToString(), out count);

                    if (BonusProgression.ContainsKey(pair.Key))
                    {
                        BonusProgression[pair.Key] += count;
                    }
                    else
                    {
                        BonusProgression.Add(pair.Key, count);
                    }
                }
            }
        }

        if (dict.ContainsKey("claimable_milestones"))
        {
            List<object> msList = dict["claimable_milestones"] as List<object>;

            if (null != msList)
            {
                foreach (object milestoneNumber in msList)
                {
                    // Each list element is converted to an int milestone number; numbers with no
                    // milestone entry are skipped.
                    RBEMilestoneEntry ms = DataManager<RBEMilestoneDataManager, RBEMilestoneData>.Instance.GetMilestoneEntryOfNumberID(Convert.ToInt32(milestoneNumber));
                    if (ms != null)
                    {
                        ClaimableMilestones.Add(ms);

                        StringBuilder sb = new StringBuilder();
                        sb.Append("SCS: Claimable Milestone Entry");
                        sb.Append("\n--NumID: ").Append(ms.MilestoneNumID);
                        sb.Append("\n--Index: ").Append(ms.MilestoneIndex);
                        sb.Append("\n--Point: ").Append(ms.MilestonePoint);
                        sb.Append("\n--Rewards: ");
                        for(int j=0;j< ms.RewardEntries.Count; j++)
                        {
                            sb.Append("\n----[").Append(j).Append("]: ").Append(ms.RewardEntries[j].DisplayName).Append(" :: ").Append(ms.RewardEntries[j].Amount);
                        }
                    }
                }
            }
        }

        if (dict.ContainsKey("bonus_completions"))
        {
            Dictionary<string, object> bonusDict = dict["bonus_completions"] as Dictionary<string, object>;
            
            if (null != bonusDict)
            {
                foreach (KeyValuePair<string, object> pair in bonusDict)
                {
                    int count = 0;
                    // A completion count that fails to parse is stored as 0.
                    int.TryParse(pair.Value.ToString(), out count);

                    if (CompletedBonusList.ContainsKey(pair.Key))
                    {
                        CompletedBonusList[pair.Key] += count;
                    }
                    else
                    {
                        CompletedBonusList.Add(pair.Key, count);
                    }
                }
            }
        }

        if (dict.ContainsKey("event_points"))
        {
            Dictionary<string, object> progressDict = dict["event_points"] as Dictionary<string, object>;
            
            if (null != progressDict)
            {
                foreach (KeyValuePair<string, object> pair in progressDict)
                {
                    int pointValue = 0;
                    // Point values that fail to parse are stored as 0.
                    int.TryParse(pair.Value.ToString(), out pointValue);

                    if (EventProgression.ContainsKey(pair.Key))
                    {
                        EventProgression[pair.Key] += pointValue;
                    }
                    else
                    {
                        EventProgression.Add(pair.Key, pointValue);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Looked up again on every read, so it can return null when neither source knows EventID.
    /// </summary>
    public RBEEventData Event
    {
        get
        {
            RBEEventData rbeEvent = Singleton<RBEManager>.Instance.lastRBEEvents.Find(m => m.ID == EventID);

            if (rbeEvent == null)
            {
                rbeEvent = DataManager<RBEEventDataManager, RBEEventData>.Instance.GetData(EventID);
            }

            return rbeEvent;

        }
    }

    /// <summary>
    /// Lazily yields one not-completed Bonus entry per key in BonusProgression.
    /// </summary>
    public IEnumerable<RBEPointMethodEntry> GenerateCurrentBonuses()
    {
        foreach (KeyValuePair<string, int> pair in this.BonusProgression)
        {
            RBEPointMethodEntry entry = new RBEPointMethodEntry(pair.Key, RBEPointMethodType.Bonus, false);
            yield return entry;
        }
    }

    public IEnumerable<RBEPointMethodEntry> GetNewCurrentBonuses()
    {
        foreach (KeyValuePair<string, int> pair in this.BonusProgression)
        {
            RBEPointMethodEntry entry = new RBEPointMethodEntry(pair.Key, RBEPointMethodType.Bonus, false);
            yield return entry;
        }
    }

    /// <summary>
    /// Yields one completed Bonus entry per key in CompletedBonusList.
    /// </summary>
    private IEnumerable<RBEPointMethodEntry> GenerateCompletedBonuses()
    {
        foreach (KeyValuePair<string, int> pair in this.CompletedBonusList)
        {
            RBEPointMethodEntry entry = new RBEPointMethodEntry(pair.Key, RBEPointMethodType.Bonus, true);
            yield return entry;
        }
    }

    public int GetProgressPoint(RBEPointMethodEntry entry)
    {
        int score = this.GetProgressScore(entry);
        return score;
    }

    /// <summary>
    /// A primary method multiplies its EventProgression count by the method's score, so 3
    /// completions at 50 points give 150. A bonus scores only when the entry is marked completed,
    /// using its BonusProgression count times the score. A null entry or a missing key gives 0.
    /// </summary>
    public int GetProgressScore(RBEPointMethodEntry entry)
    {
        int value = 0;

        if (null != entry)
        {
            if (entry.MethodType == RBEPointMethodType.Primary)
            {
                EventProgression.TryGetValue(entry.PointMethodID, out value);
                value *= entry.Data.Score;
            }
            else if (entry.MethodType == RBEPointMethodType.Bonus)
            {
                BonusProgression.TryGetValue(entry.PointMethodID, out value);
                if(!entry.Completed)
                {
                    value = 0;
                }
                else
                {
                    value *= entry.Data.Score;
                }
            }
        }

        return value;
    }


    /// <summary>
    /// Same lookups as GetProgressScore, but returns the raw count without multiplying by the
    /// method's score.
    /// </summary>
    public int GetEventCompletedCount(RBEPointMethodEntry entry)
    {
        int value = 0;

        if (null != entry)
        {
            if (entry.MethodType == RBEPointMethodType.Primary)
            {
                EventProgression.TryGetValue(entry.PointMethodID, out value);
                return value;
            }
            else if (entry.MethodType == RBEPointMethodType.Bonus)
            {
                BonusProgression.TryGetValue(entry.PointMethodID, out value);
                if(!entry.Completed)
                {
                    value = 0;
                }
            }
        }

        return value;
    }

    /// <summary>
    /// Returns 0 when the method has no completion record.
    /// </summary>
    public int GetCompletedCount(string pointMethodId)
    {
        int count = 0;

        CompletedBonusList.TryGetValue(pointMethodId, out count);
        return count;
    }

    /// <summary>
    /// Order is current bonuses, then the event's primary methods, then completed bonuses whose ID
    /// is not already listed. A bonus found in both progress and completion maps therefore appears
    /// once, as the not-completed entry.
    /// </summary>
    public List<RBEPointMethodEntry> GetAllMethodList()
    {
        List<RBEPointMethodEntry> allMethodList = new List<RBEPointMethodEntry>();

        allMethodList.AddRange(this.GenerateCurrentBonuses());

        if (Event != null)
        {
            foreach (RBEPointMethodData data in Event.PointMethodGroup.MethodEntries)
            {
                RBEPointMethodEntry newEntry = new RBEPointMethodEntry(data.ID, RBEPointMethodType.Primary, false);
                allMethodList.Add(newEntry);
            }

        }

        var entries = this.GenerateCompletedBonuses();
        foreach (RBEPointMethodEntry newEntry in entries)
        {
            RBEPointMethodEntry entry = allMethodList.Find(o => o.PointMethodID == newEntry.PointMethodID);
            if(entry == null)
            {
                // 현재 completelist 에 들어있는 보너스 중에 리스트에 없는 것만 추가한다.
                allMethodList.Add(newEntry);
            }
        }

        return allMethodList;
    }


    /// <summary>
    /// Returns the claimable milestone with the lowest point, or null when there are none. Because
    /// the comparison is strict, the first of several equal points wins, and milestones at 1000000
    /// points or more are never picked.
    /// </summary>
    public RBEMilestoneEntry GetNextClaimable()
    {
        RBEMilestoneEntry minMilestone = null;
        int minPoint = 1000000;
        foreach(RBEMilestoneEntry entry in ClaimableMilestones)
        {
            if(entry.MilestonePoint < minPoint)
            {
                minPoint = entry.MilestonePoint;
                minMilestone = entry;
            }
        }
        return minMilestone;
    }

    /// <summary>
    /// Returns the claimable entry with the lowest point after the one from GetNextClaimable,
    /// whatever the list order. For example, points 10,20 and 20,10 both give 20.
    /// </summary>
    public RBEMilestoneEntry GetNextNextClaimable()
    {
        RBEMilestoneEntry firstMilestone = GetNextClaimable();
        RBEMilestoneEntry nextMilestone = null;
        int minPoint = 1000000;
        foreach (RBEMilestoneEntry entry in ClaimableMilestones)
        {
            // Only the single entry picked by GetNextClaimable is excluded, so with two milestones
            // both at 10 points the other one at 10 is returned.
            if (entry != firstMilestone && entry.MilestonePoint < minPoint)
            {
                minPoint = entry.MilestonePoint;
                nextMilestone = entry;
            }
        }
        return nextMilestone;
    }

    /// <summary>
    /// The segment is matched by this user's Segment ID. With a claimable milestone, the result is
    /// the milestone before that one's point; otherwise it is the milestone before the current
    /// score.
    /// </summary>
    public RBEMilestoneEntry GetLastClaimed()
    {
        RBEMilestoneEntry lastMilestoneEntry = null;
        RBEMilestoneEntry nextClaimable = GetNextClaimable();
        RBESegmentEntry segmentEntry = Event.SegmentData.SegmentEntries.Find(m => m.SegmentID == Segment);
        if (nextClaimable != null)
        {
            return segmentEntry.MilestoneReward.GetPreviousMilestoneEntry(nextClaimable.MilestonePoint);
        }
        lastMilestoneEntry = segmentEntry.MilestoneReward.GetPreviousMilestoneEntry(Score);
        return lastMilestoneEntry;
    }

    public int GetNumUncollectedMilestones()
    {
        int milestoneNumber = 0;
        milestoneNumber = ClaimableMilestones.Count;
        return milestoneNumber;
    }

    /// <summary>
    /// A null callback leaves any earlier stored callback in place. The UI is blocked until the
    /// claim response message arrives, and only then is the request executed.
    /// </summary>
    public void OnClickClaim(MessageCallback callback)
    {
        if (callback != null)
        {
            mAfterClaimCallback = callback;
        }

        TFServerOp op = Multiplayer.Multiplayer.ClaimRulesBasedEventMilestoneReward(
            MisaFen.Singleton<SessionManager>.Instance.theSession,
            this.Event.ID,
            OnClickClaimCallback);

        MisaFen.Singleton<ICMultiplayer>.Instance.BlockTillMessage(
            ICMPMessageType.CLAIM_RULES_BASED_EVENT_MILESTONE_REWARD,
            default(ICMultiplayer.OnShouldUnblockUI),
            op);

        op.Execute();

    }

    /// <summary>
    /// On success the progress is fetched again, and the stored callback receives that response. A
    /// failed claim starts nothing further.
    /// </summary>
    private void OnClickClaimCallback(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            TFServerOp op = Multiplayer.Multiplayer.GetRulesBasedEventsProgress(
                MisaFen.Singleton<SessionManager>.Instance.theSession,
                mAfterClaimCallback);

            MisaFen.Singleton<ICMultiplayer>.Instance.BlockTillMessage(
                ICMPMessageType.GET_RULES_BASED_EVENTS_PROGRESS,
                default(ICMultiplayer.OnShouldUnblockUI),
                op);

            op.Execute();
        }
    }

}

/// <summary>
/// Plain data shared by leaderboard rows and RBEUser. Rank and score are used as they are, and the
/// alliance fields are only filled for alliance-based entries.
/// </summary>
public class RBEEntry
{
    public string UserName;
    public string UserId;

    public int Rank;
    public int Score;

    public string AllianceName;
    public string AllianceID;
    public string AllianceSymbol;
    public int AllianceMembers;
    public int AllianceLevel;
    public int AllianceMaxCount;

    public RBEEntry() { }
}
