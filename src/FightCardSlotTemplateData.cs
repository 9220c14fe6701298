/*
 * Loads fight card slot templates from the db_FightCardSlot.json blueprint through the data
 * manager. Populate reads each record's ID, title, tier, slot count, semicolon-separated bonus IDs
 * and requirement list. Each requirement expands into one or more FightCardSlotRequirement
 * objects, one per slot. Each object holds a superstar ID or era group IDs, and
 * DoesWrestlerMeetRequirements checks it against a wrestler.
 */
using System.Collections.Generic;
using JsonFx.Json;
using MisaFen;
using System.IO;

public class FightCardSlotTemplateData : LoadableData
{
    private string _Title;
    private int _Tier;
    private int _Slots;
    public List<string> BonusIDs;
    public List<FightCardSlotRequirement> SlotReqs;

    public string Title
    {
        get { return _Title; }
    }

    public int Tier
    {
        get { return _Tier; }
    }

    public int SlotCount
    {
        get { return _Slots; }
    }

    public override void Populate(Dictionary<string, object> paramsDict)
    {
        // Missing keys fall back to defaults: an empty ID and title, tier 1 and 0 slots.
        ID = TFUtils.TryLoadString(paramsDict, "SlotID");
        if (ID == null)
            ID = string.Empty;

        _Title = TFUtils.TryLoadString(paramsDict, "Title");
        if (_Title == null)
            _Title = string.Empty;

        int? tier = TFUtils.TryLoadInt(paramsDict, "Tier");
        if (tier != null)
            _Tier = tier.Value;
        else
            _Tier = 1;

        int? slots = TFUtils.TryLoadInt(paramsDict, "Slots");
        if (slots != null)
            _Slots = slots.Value;
        else
            _Slots = 0;


        BonusIDs = new List<string>();
        SlotReqs = new List<FightCardSlotRequirement>();

        // Bonus IDs are split on ';' and trimmed, so "a; b" gives "a" and "b". An empty segment
        // such as the middle of "a;;b" is kept as an empty string.
        string listText = TFUtils.LoadString(paramsDict, "Bonus", string.Empty);
        if (!string.IsNullOrEmpty(listText))
        {
            var ids = listText.Split(';');
            for(int i = 0; i < ids.Length; i++)
            {
                BonusIDs.Add(ids[i].Trim());
            }
        }

        listText = TFUtils.TryLoadString(paramsDict, "Req");
        // A missing or empty Req gives no requirements. Empty segments between semicolons are
        // skipped below.
        var reqs = string.IsNullOrEmpty(listText) ? new string[]{}: listText.Split(';');

        foreach (var req in reqs)
        {
            if (string.IsNullOrEmpty(req))
                continue;

            FightCardSlotRequirement slotReq = new FightCardSlotRequirement();
            int slotCount = 1;
            var tokens = req.Split(',');
            
            foreach (var token in tokens)
            {
                // In a group token, the text between ':' and '{' is the group ID, and only the
                // single character after '{' is read as the count. For example, "group:X{3}"
                // splits into "X" and "3}", and Remove(1) keeps "3".
                if (token.Contains("group:"))
                {
                    var parts = token.Split(':');
                    parts = parts[1].Split('{');
                    parts[1] = parts[1].Remove(1);
                    slotCount = int.Parse(parts[1]);
                    var group = parts[0];
                    slotReq.EraGroupIDs.Add(group);
                }
                    
                else if (token.Contains("superstar:"))
                {
                    var parts = token.Split(':');
                    // The text after the first colon becomes the superstar ID, and a later
                    // superstar token overwrites an earlier one.
                    slotReq.SuperStarID = parts[1];
                }
            }

            
            // One requirement is added, plus slotCount-1 copies. A count of 3 yields three slots with
            // identical requirements. When several group tokens appear, the last one's count wins.
            SlotReqs.Add(slotReq);
            if (slotCount > 1)
            {
                for (int i = 0; i < slotCount - 1; i++)
                {
                    SlotReqs.Add(new FightCardSlotRequirement(slotReq));
                }
            }
        }
    }
}

public class FightCardSlotRequirement
{
    public string SuperStarID;
    public List<string> EraGroupIDs;

    public FightCardSlotRequirement()
    {
        SuperStarID = null;
        EraGroupIDs = new List<string>();
    }

    /// <summary>
    /// Copies get their own group list, so changing one slot's groups does not affect the others.
    /// </summary>
    public FightCardSlotRequirement(FightCardSlotRequirement slot)
    {
        SuperStarID = slot.SuperStarID;
        EraGroupIDs = new List<string>();
        foreach (var groupID in slot.EraGroupIDs)
        {
            EraGroupIDs.Add(groupID);
        }
    }

    public int numRequirements
    {
        get
        {
            // Any superstar requirement counts as 4, regardless of how many era groups are listed.
            if (!string.IsNullOrEmpty(SuperStarID))
                return 4;
            return EraGroupIDs.Count;
        }
    }

    public bool DoesWrestlerMeetRequirements(WrestlerItem wrestler)
    {
        // A superstar ID takes precedence, so era groups are not checked when one is set.
        if (!string.IsNullOrEmpty(this.SuperStarID))
        {
            return wrestler.CanHeFightThisMatch(this.SuperStarID);
        }
        if (this.EraGroupIDs == null)
        {
            return false;
        }
        return wrestler.CanHeFightThisMatch(this.EraGroupIDs.ToArray(), true);

    }
}

public class FightCardSlotTemplateDataManager : DataManager<FightCardSlotTemplateDataManager, FightCardSlotTemplateData>
{
    protected override string BuildFilePath()
    {
        // The path is relative and is joined with the platform's separator.
        return Path.Combine("Blueprints", "db_FightCardSlot.json");
    }
}
