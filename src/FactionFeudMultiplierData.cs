using System.Collections.Generic;
using MisaFen;

/// <summary>
/// War score multiplier of members whose total talent is at least MinTalent.
/// </summary>
public class FactionFeudMultiplierData : LoadableData
{
    public int MinTalent { get; private set; }
    public float Multiplier { get; private set; }

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "MultiplierID", string.Empty);
        MinTalent = TFUtils.LoadInt(dict, "MinTalent", 0);
        Multiplier = TFUtils.LoadFloat(dict, "Multiplier", 1f);
    }
}
