using System.IO;
using System.Text.RegularExpressions;

/// <summary>
/// Word filter over the profanity rows: finds and masks the listed words in player texts (chat,
/// faction messages, names).
/// </summary>
public class ProfanityFilterDataManager : DataManager<ProfanityFilterDataManager, ProfanityFilterData>
{
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_ProfanityFilter.json");
    }

    public bool ContainsProfanity(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }
        foreach (ProfanityFilterData data in DatabaseArray)
        {
            if (!string.IsNullOrEmpty(data.BadWord) && data.RegEx.IsMatch(text))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The text with every match replaced by as many '*' as it has characters.
    /// </summary>
    public string ReplaceProfanity(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        foreach (ProfanityFilterData data in DatabaseArray)
        {
            if (!string.IsNullOrEmpty(data.BadWord))
            {
                text = data.RegEx.Replace(text, m => new string('*', m.Length));
            }
        }
        return text;
    }
}
