/*
 * Holds one chat channel definition read from a dictionary: ID, language code, subchannel count (9
 * when absent) and an optional name override. GetNativeName returns the localized override when
 * one is set, and otherwise the .NET native name of the language code.
 */
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

public class ChatChannelData : LoadableData
{
    public ChatChannelData() { }

    public string LanguageCode { get; private set; }
    public int SubChannelCount { get; private set; }
    public string NativeNameOverride { get; private set; }

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString( dict, "ID", string.Empty );
        LanguageCode = TFUtils.LoadString(dict, "LanguageCode", string.Empty);
        SubChannelCount = TFUtils.LoadInt(dict, "SubChannelCount", 9);
        NativeNameOverride = TFUtils.LoadString(dict, "NativeNameOverride", string.Empty);
    }

    /// <summary>
    /// An empty code gives the invariant culture's name; an unknown code makes CultureInfo throw.
    /// </summary>
    public string GetNativeName()
    {
        if (!string.IsNullOrEmpty(NativeNameOverride))
        {
            return LORNETIALocalization.Get(NativeNameOverride);
        }

        var cultureInfo = new System.Globalization.CultureInfo(LanguageCode);
        return cultureInfo.NativeName;
    }
}
