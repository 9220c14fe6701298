/*
 * One bot configuration row keyed by SSGroupID, holding an allowed rarity range and a maximum
 * level.
 */
using System.Collections.Generic;
using MisaFen;

public class PVPBotConfigData : LoadableData
{
	public int RarityMin { get; private set; }
    public int RarityMax { get; private set; }
    public int MaxLevel { get; private set; }

    public override void Populate(Dictionary<string, object> paramsDict)
    {
        RarityMin = TFUtils.LoadInt(paramsDict, "MinRarity");
        RarityMax = TFUtils.LoadInt(paramsDict, "MaxRarity");
        MaxLevel = TFUtils.LoadInt(paramsDict, "MaxLevel");
        // The ID comes from SSGroupID, which is the value IsValidForPVP looks up.
        ID = TFUtils.LoadString(paramsDict, "SSGroupID");
    }
}
