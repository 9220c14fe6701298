/*
 * Holds one row of the era and stable table. Populate reads the name, logo, link fields,
 * description, buff type and start and end times. It turns LinkCategory into a Link_Category
 * value, runs the name and description through localization, and parses the times as UTC.
 * LinkResultValue2 is tested as a gem type, then as a gem modifier, then as a number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using MisaFen;

public class EraAndStableData : LoadableData
{
    private string _Name = null;
    private string _LogoTexture = null;
    private string _LinkCategory = null;
    private string _LinkResultValue1 = null;
    private string _LinkResultValue2 = null;
    private string _Description = null;
    private string _Buff = null;
    private DateTime _StartTime;
    private DateTime _EndTime;
    /// <summary>
    /// Stays Undefined when the row has no LinkCategory.
    /// </summary>
    private Link_Category _Category = Link_Category.Undefined;


    public EraAndStableData()
    {
    }

    public string Name
    {
        get { return _Name; }
    }
    public string LogoTexture
    {
        get { return _LogoTexture; }
    }

    public string LinkCategory
    {
        get { return _LinkCategory; }
    }
    public string LinkResultValue1
    {
        get { return _LinkResultValue1; }
    }
    public string LinkResultValue2
    {
        get { return _LinkResultValue2; }
    }

    public string Description
    {
        get { return _Description; }
    }

    public string Buff
    {
        get { return _Buff; }
    }

    public DateTime StartTime
    {
        get { return _StartTime; }
    }

    public DateTime EndTime
    {
        get { return _EndTime; }
    }

    public Link_Category Category
    {
        get { return _Category; }
    }

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "ID", string.Empty);
        _Name = TFUtils.LoadString(dict, "Name", string.Empty);
        _LogoTexture = TFUtils.LoadString(dict, "LogoTexture", string.Empty);
        _LinkCategory = TFUtils.LoadString(dict, "LinkCategory", string.Empty);
        _LinkResultValue1 = TFUtils.LoadString(dict, "LinkResultValue1", string.Empty);
        _LinkResultValue2 = TFUtils.LoadString(dict, "LinkResultValue2", string.Empty);

        if ((string.IsNullOrEmpty(_LinkCategory)))
        {
           _Category = Link_Category.Undefined;
        }
        else
        {
            // Enum.Parse is case-sensitive and throws ArgumentException for a name not in
            // Link_Category, which stops Populate for this row.
            _Category = (Link_Category) Enum.Parse(typeof(Link_Category), _LinkCategory);
        }

        bool found = false;
        float valf = 0;
        // The order of the tests is GemType name, then GemModifier name, then float. For example,
        // "1.5" matches neither enum and parses to 1.5.
        if (!(string.IsNullOrEmpty(_LinkResultValue2)))
        {
            found = Enum.IsDefined(typeof(GemType), _LinkResultValue2);
            if (!found)
            {
                found = Enum.IsDefined(typeof(GemModifier), _LinkResultValue2);
            }
            if (!found)
            {
                valf = 0.0f;
                found = float.TryParse(_LinkResultValue2, out valf);
            }
        }

        _Description = TFUtils.LoadString(dict, "Description", string.Empty);

        // Only non-empty keys are looked up, so a missing name or description stays empty.
        if (!string.IsNullOrEmpty(_Name))
        {
            _Name = LORNETIALocalization.Get(_Name);
        }
        if (!string.IsNullOrEmpty(_Description))
        {
            _Description = LORNETIALocalization.Get(_Description);
        }

        // Read from the "BuffType" column.
        _Buff = TFUtils.LoadString(dict, "BuffType", string.Empty);

        // Times parse in invariant culture and are then marked UTC without conversion; a missing value
        // leaves DateTime.MinValue.
        string s = TFUtils.LoadString(dict, "StartTime", string.Empty);
        if (s != string.Empty)
        {
            // DateTime.Parse throws FormatException on text it cannot read.
            _StartTime = DateTime.SpecifyKind(DateTime.Parse(s, CultureInfo.InvariantCulture), DateTimeKind.Utc);
        }

        s = TFUtils.LoadString(dict, "EndTime", string.Empty);
        if (s != string.Empty)
        {
            _EndTime = DateTime.SpecifyKind(DateTime.Parse(s, CultureInfo.InvariantCulture), DateTimeKind.Utc);
        }
    }
}
