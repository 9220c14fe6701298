using System;
using System.Collections.Generic;
using MisaFen;

/// <summary>
/// One localization key with its text in each language; the text columns are named after the
/// LanguageCode values (e.g. "EN").
/// </summary>
public class LocalizationData : LoadableData
{
    private Dictionary<LanguageCode, string> mTexts = new Dictionary<LanguageCode, string>();

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "Key", string.Empty);
        mTexts.Clear();
        foreach (LanguageCode language in Enum.GetValues(typeof(LanguageCode)))
        {
            string text = TFUtils.LoadString(dict, language.ToString(), null);
            if (text != null)
            {
                mTexts[language] = text;
            }
        }
    }

    /// <summary>
    /// Text in the language; null when the row has none.
    /// </summary>
    public string GetText(LanguageCode language)
    {
        string text;
        return mTexts.TryGetValue(language, out text) ? text : null;
    }
}
