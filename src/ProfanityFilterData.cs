/*
 * Loads one filter entry from a data dictionary and compiles a case-insensitive regex that finds
 * the bad word in text.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MisaFen;

public class ProfanityFilterData : LoadableData
{
    public string BadWord { get; protected set; }
    public Regex RegEx { get; protected set;}

    public override void Populate(Dictionary<string, object> dict)
    {
        this.ID = TFUtils.LoadString(dict, "Index", string.Empty);
        this.BadWord = TFUtils.LoadString(dict, "BadWord", string.Empty);
        Match matchOne = Regex.Match(BadWord, @"\b\w+\b");
        // When BadWord has a word, the pattern matches any whole word containing it, and escaped
        // spaces become \s*; "bad word" gives \b\w*bad\s*word\w*\b, matching "Badwords".
        this.RegEx = new Regex(matchOne.Success
            ? String.Format(@"\b\w*{0}\w*\b", Regex.Escape(BadWord).Replace(@"\ ", @"\s*"))
            : Regex.Escape(BadWord).Replace(@"\ ", @"\s*"), RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | 
            RegexOptions.CultureInvariant);
    }
}
