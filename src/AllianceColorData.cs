/*
 * Holds one alliance color entry, meaning its hex value, name and cost, which defaults to black at
 * zero cost. LoadFromDict falls back to those same defaults for missing keys.
 */
using System.Collections.Generic;

public class AllianceColorData
{
    public string colorHex;
    public string colorName;
    public int colorCost;

    public AllianceColorData()
    {
        colorHex = "000000";
        colorName = "Black";
        colorCost = 0;
    }

    public void LoadFromDict(Dictionary<string, object> data)
    {
        colorHex = MisaFen.TFUtils.LoadString( data, "ColorHex", "000000");
        colorName = MisaFen.TFUtils.LoadString( data, "ColorName", "Black");
        colorCost = MisaFen.TFUtils.LoadInt( data, "ColorCost", 0);
    }
}
