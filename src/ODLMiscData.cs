/*
 * Reads one entry's ID and texture path from a parsed dictionary, prefixing the path with "UI/",
 * so "Icons/A" becomes "UI/Icons/A".
 */
using System.Collections.Generic;

using MisaFen;

public class ODLMiscData : LoadableData
{
    public string TexturePath
    {
        get;
        set;
    }

    public override void Populate(System.Collections.Generic.Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadLocalizedString(dict, "ID", string.Empty);
        TexturePath = "UI/" + TFUtils.LoadLocalizedString(dict, "ODLTexturePath", string.Empty);
        
    }
}
