/*
 * One poster row from the poster blueprint table. It has a name, a texture path, an ability gem
 * colour, a duplicate value and an optional wrestler that the poster recruits. Populate resolves
 * that wrestler through WrestlerDataManager while loading, which is why PosterDataManager depends
 * on it. ConvertToShardId and Rarity come from the wrestler and fall back to null and 0 when there
 * is none. The two colour methods map the gem colour to a tint for text and a tint for the poster,
 * with white for any other value.
 */
using System.Collections.Generic;
using MisaFen;
using UnityEngine;

public class PosterData : LoadableData
{
    public string Name { get; private set; }
    public GemType AbilityColor { get; private set; }
    public string WrestlerID { get; private set; }
    public WrestlerData WrestlerToRecruit { get; private set; }
    public string PosterTexture { get; private set; }
    public int DupeValue { get; private set; }
    /// <summary>
    /// Null when the poster recruits no wrestler.
    /// </summary>
    public string ConvertToShardId
    {
        get
        {
            return WrestlerToRecruit == null ? null : WrestlerToRecruit.ShardType.ID;
        }
    }

    // Get the Wrestler's Rarity if there is a Wrestler.
	public int Rarity
	{
		get
		{
			return WrestlerToRecruit == null ? 0 : WrestlerToRecruit.Rarity;
		}
	}

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "PosterID", string.Empty);
        Name = TFUtils.LoadString(dict, "PosterName", string.Empty);
        WrestlerID = TFUtils.LoadString(dict, "WrestlerToUnlock", string.Empty);
        // An empty or missing "WrestlerToUnlock" leaves WrestlerToRecruit null, and every
        // wrestler-based member handles that case.
        WrestlerToRecruit = !string.IsNullOrEmpty(WrestlerID) ? GetData<WrestlerDataManager, WrestlerData>(WrestlerID, false) : null;
        // The prefix is always added, so a missing texture gives just "UI/Posters/".
        PosterTexture = "UI/Posters/" + TFUtils.LoadString(dict, "PosterTexture", string.Empty);
        
        string abilityColorString = TFUtils.LoadString(dict, "AbilityColor", "None");
        // Enum.Parse is case-sensitive and throws if the name is not a GemType member. A missing
        // key falls back to the name "None".
        AbilityColor = (GemType)System.Enum.Parse(typeof(GemType), abilityColorString);

        DupeValue = TFUtils.LoadInt(dict, "DupeValue", 0);
    }

    /// <summary>
    /// Gives the same result as GetPosterColor for Black, Red and Yellow. Blue, Green and Purple
    /// use fixed Color32 values instead.
    /// </summary>
    public Color GetPosterColorForText()
    {
        Color tmpColor = new Color();
        tmpColor = Color.white;
        switch (AbilityColor)
        {
            case GemType.Black:
                tmpColor = Color.gray;
                break;
            case GemType.Red:
                tmpColor = Color.red;
                break;
            case GemType.Blue:
                tmpColor = new Color32(12,202,255,255);
                break;
            case GemType.Green:
                tmpColor = new Color32(104,255,0,255);
                break;
            case GemType.Yellow:
                tmpColor = Color.yellow;
                break;
            case GemType.Purple:
                tmpColor = new Color32(226, 90, 255,255);
                break;
        }
        return tmpColor;
    }
    public Color GetPosterColor()
    {
        Color tmpColor = new Color();
        tmpColor = Color.white;
        switch (AbilityColor)
        {
            case GemType.Black:
                tmpColor = Color.gray;
                break;
            case GemType.Red:
                tmpColor = Color.red;
                break;
            case GemType.Blue:
                tmpColor = Color.blue;
                break;
            case GemType.Green:
                tmpColor = Color.green;
                break;
            case GemType.Yellow:
                tmpColor = Color.yellow;
                break;
            case GemType.Purple:
                // The halfway point between red and blue is (0.5, 0, 0.5, 1).
                tmpColor = Color.Lerp(Color.red, Color.blue, .5f);
                break;
        }
        return tmpColor;
    }
}
