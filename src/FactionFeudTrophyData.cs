using System.Collections.Generic;
using MisaFen;

/// <summary>
/// A faction feud trophy: its art and the boosts it grants the holding faction.
/// </summary>
public class FactionFeudTrophyData : LoadableData
{
    public string trophyArt { get; private set; }

    /// <summary>
    /// Boost IDs separated by ';'.
    /// </summary>
    public string trophyBoost { get; private set; }

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "TrophyID", string.Empty);
        trophyArt = TFUtils.LoadString(dict, "TrophyArt", string.Empty);
        trophyBoost = TFUtils.LoadString(dict, "TrophyBoost", string.Empty);
    }
}
