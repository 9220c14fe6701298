using System;
using System.Collections.Generic;
using MisaFen;
using System.Linq;

/// <summary>
/// Wrestler links group.
/// </summary>
public class WrestlerLinkGroup
{
    /// <summary>
    /// Key is the partner wrestler's ID and value is the link ID. The same partner in a later row
    /// overwrites the value.
    /// </summary>
    public Dictionary<string, string> Link = new Dictionary<string, string>(); //list containing item guid and link(type_id)
}

/// <summary>
/// Wrestler link. Created from WrestlerLinksData.
/// </summary>
public class WrestlerLink
{
    // Era helper
    public string EraType;
    public WrestlerLinkGroup[] Links;
    public WrestlerLink()
    {
        // One group per category, indexed by (int)Category. Only category values 0 and 1 fit.
        Links = new WrestlerLinkGroup[2];
        for (int i=0; i<2; i++)
        {
            Links[i] = new WrestlerLinkGroup();
        }
    }

    // Set the base data back to Link
    public void SetLink(WrestlerLinksData _data, int _ss_index)
    {
        // Index 0 means this link is stored under SS1, so SS2 is the key; index 1 is the reverse.
        // Any other index adds nothing.
        switch(_ss_index)
        {
            case 0:
                Links[(int)_data.Category].Link[_data.SS2] = _data.LinkID;
                break;
            case 1:
                Links[(int)_data.Category].Link[_data.SS1] = _data.LinkID;
                break;
        }

        // if this an ERA link we add a little data so we can get back to 
        // the base link group.
        if (_data.Category == SSLinkCategory.Era)
            EraType = _data.LinkID;
    }

}

/// <summary>
/// Initial WrestlerLink game data.
/// </summary>
public class WrestlerLinksData : LoadableData
{
    string _SS1;
    string _SS2;
    string _LinkID;
    SSLinkCategory _Category;

    public string SS1 { get { return _SS1; } }
    public string SS2 { get { return _SS2; } }
    public string LinkID { get { return _LinkID; } }
    public SSLinkCategory Category { get { return _Category; } }

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "ID", String.Empty);
        _SS1 = TFUtils.LoadString(dict, "SS1", String.Empty);
        _SS2 = TFUtils.LoadString(dict, "SS2", String.Empty);
        _LinkID = TFUtils.LoadString(dict, "Link", String.Empty);

        char[] delimiters = { '_' };
        // The category is the part of Link before the first underscore. For example, "Era_X" gives
        // Era.
        string[] arrData = _LinkID.Split(delimiters);
        string strCat = arrData[0];

        // Enum.Parse is case-sensitive and throws if the prefix is not an SSLinkCategory name.
        if (!String.IsNullOrEmpty(strCat))
            _Category = (SSLinkCategory)System.Enum.Parse(typeof(SSLinkCategory), strCat);

        // Registers while the table loads, so every field above must be set first.
        DataManager<WrestlerLinksDataManager, WrestlerLinksData>.Instance.SetWrestlerLinkData(this);
    }
}
