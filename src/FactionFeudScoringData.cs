using System.Collections.Generic;
using MisaFen;

/// <summary>
/// One rule of a faction feud scoring set: reaching InValue of a Parameter (e.g. "FW_Damage",
/// "FW_GemMatchBonus") scores OutValue points.
/// </summary>
public class FactionFeudScoringData : LoadableData
{
    public string ScoringID { get; private set; }
    public string Parameter { get; private set; }
    public int InValue { get; private set; }
    public int OutValue { get; private set; }

    public override void Populate(Dictionary<string, object> dict)
    {
        ScoringID = TFUtils.LoadString(dict, "ScoringID", string.Empty);
        Parameter = TFUtils.LoadString(dict, "Parameter", string.Empty);
        InValue = TFUtils.LoadInt(dict, "InValue", 0);
        OutValue = TFUtils.LoadInt(dict, "OutValue", 0);
        // A scoring set has many rows, so the row ID joins the set, parameter and value.
        ID = ScoringID + "|" + Parameter + "|" + InValue;
    }
}
