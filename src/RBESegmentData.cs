/*
 * Loads segment groups from a blueprint JSON file, where consecutive rows sharing a SegmentGroup
 * value become one RBESegmentData holding RBESegmentEntry objects in row order. The manager lists
 * the bonus, milestone and leaderboard managers as dependencies because each entry looks up their
 * data while it is parsed.
 */
using System.Collections.Generic;
using UnityEngine;
using MisaFen;
using JsonFx.Json;

public class RBESegmentData:LoadableData
{
    List<RBESegmentEntry> _Entries = new List<RBESegmentEntry>();
    public RBESegmentData(string milestoneID)
    {
        ID = milestoneID;
    }

    public List<RBESegmentEntry> SegmentEntries { get { return _Entries; } }
    /// <summary>
    /// Left empty because entries are added by the manager through AddSegmentEntry rather than read
    /// here.
    /// </summary>
    public override void Populate(Dictionary<string, object> dict)
    {

    }

    public void AddSegmentEntry(RBESegmentEntry entry)
    {
        _Entries.Add(entry);
    }
}
    
public class RBESegmentDataManager : DataManager<RBESegmentDataManager, RBESegmentData>
{
    public RBESegmentDataManager()
    {
        AddDependency(RBEPointMethodGroupDataBonusManager.Instance);
        AddDependency(RBEMilestoneDataManager.Instance);
        AddDependency(RBELeaderboardDataManager.Instance);
    }

    protected override string BuildFilePath()
    {
        return System.IO.Path.Combine("Blueprints", "db_RBESegments.json");
    }

    protected override void ParseRows(List<object> jlist)
    {
        RBESegmentData data = null;
        int counter = 0;
        foreach (object jrow in jlist)
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)jrow;
            string currentSegID = TFUtils.LoadString(dict, "SegmentGroup");

            // A group starts on the first row or whenever the group ID changes, so rows must be
            // grouped together; a later non-adjacent row with the same ID creates a second data
            // object with that ID.
            if (data == null || currentSegID != currentGroup)
            {
                counter = 1;
                data = new RBESegmentData(currentSegID);
                // The group is registered with its first row, and later rows of the group only
                // append entries.
                AddToDatabase(data, dict);
            } else {
                counter++;
            }

            currentGroup = currentSegID;

            RBESegmentEntry SegmentEntry = new RBESegmentEntry(dict);
            data.AddSegmentEntry(SegmentEntry);
        }
    }

    /// <summary>
    /// Static, holding the previous row's group ID between loop iterations.
    /// </summary>
    private static string currentGroup;
}
