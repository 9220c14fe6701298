using System.Collections.Generic;
using JsonFx.Json;
using MisaFen;
using System.IO;

/// <summary>
/// One fight card slot template loaded from db_FightCardSlot.json.
/// </summary>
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
        ID = TFUtils.TryLoadString(paramsDict, "SlotID");
        if (ID == null)
            ID = string.Empty;

        _Title = TFUtils.TryLoadString(paramsDict, "Title");
        if (_Title == null)
            _Title = string.Empty;

        // A missing Tier defaults to 1. A missing Slots value defaults to 0.
        int? tit = TFUtils.TryLoadInt(paramsDict, "Tier");
        if (tit != null)
            _Tier = tit.Value;
        else
            _Tier = 1;

        int? sit = TFUtils.TryLoadInt(paramsDict, "Slots");
        if (sit != null)
            _Slots = sit.Value;
        else
            _Slots = 0;


        BonusIDs = new List<string>();
        SlotReqs = new List<FightCardSlotRequirement>();

        // Bonus is a ';'-separated list of IDs, trimmed. "a; b" gives ["a", "b"].
        string str = TFUtils.LoadString(paramsDict, "Bonus", string.Empty);
        if (!string.IsNullOrEmpty(str))
        {
            var split = str.Split(';');
            for(int i = 0; i < split.Length; i++)
            {
                BonusIDs.Add(split[i].Trim());
            }
        }

        // Req holds ';'-separated slot requirements, each a ','-separated list of "group:" or
        // "superstar:" tokens. Empty entries are skipped.
        str = TFUtils.TryLoadString(paramsDict, "Req");
        var reqs = string.IsNullOrEmpty(str) ? new string[]{}: str.Split(';');

        foreach (var req in reqs)
        {
            if (string.IsNullOrEmpty(req))
                continue;

            FightCardSlotRequirement set = new FightCardSlotRequirement();
            int num = 1;
            var split = req.Split(',');
            
            foreach (var split2 in split)
            {
                if (split2.Contains("group:"))
                {
                    // Token form is "group:ID{N...". Only the single character after '{' is kept
                    // as the count, so counts are one digit. "group:G{3}" adds group G with count
                    // 3.
                    var split3 = split2.Split(':');
                    split3 = split3[1].Split('{');
                    split3[1] = split3[1].Remove(1);
                    num = int.Parse(split3[1]);
                    var group = split3[0];
                    set.EraGroupIDs.Add(group);
                }
                    
                else if (split2.Contains("superstar:"))
                {
                    var split3 = split2.Split(':');
                    set.SuperStarID = split3[1];
                }
            }

            
            // One requirement is added, plus num-1 copies. A count of 3 yields three slots with
            // identical requirements. When several group tokens appear, the last one's count wins.
            SlotReqs.Add(set);
            if (num > 1)
            {
                for (int i = 0; i < num - 1; i++)
                {
                    // The copies get their own EraGroupIDs lists, so editing one slot's groups
                    // does not affect the others.
                    SlotReqs.Add(new FightCardSlotRequirement(set));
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

    public FightCardSlotRequirement(FightCardSlotRequirement slot)
    {
        SuperStarID = slot.SuperStarID;
        EraGroupIDs = new List<string>();
        foreach (var str in slot.EraGroupIDs)
        {
            EraGroupIDs.Add(str);
        }
    }

    /// <summary>
    /// Weight of this requirement. A specific superstar counts as 4; otherwise it is the number of
    /// era groups.
    /// </summary>
    public int numRequirements
    {
        get
        {
            if (!string.IsNullOrEmpty(SuperStarID))
                return 4;
            return EraGroupIDs.Count;
        }
    }

    /// <summary>
    /// A superstar ID takes precedence over the era groups, which are then ignored.
    /// </summary>
    public bool DoesWrestlerMeetRequirements(WrestlerItem wrestler)
    {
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
        return Path.Combine("Blueprints", "db_FightCardSlot.json");
    }
}
