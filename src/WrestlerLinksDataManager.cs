using System.IO;
using System.Collections.Generic;

/// <summary>
/// Wrestler links data manager.
/// </summary>
public class WrestlerLinksDataManager : DataManager<WrestlerLinksDataManager, WrestlerLinksData>
{
    // Key - guid
    // Value - combination of the links of the different links grouped by category
    public Dictionary<string, WrestlerLink> mLinkData = new Dictionary<string, WrestlerLink>();

    // Store our era data for easy access.
    public Dictionary<string, List<string>> mEraLinkGroup = new Dictionary<string, List<string>>();
    

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_WrestlerLinks.json");
    }

    /// <summary>
    /// Adds link metadata to local variable dictionary.
    /// </summary>
    /// <param name="_data">Data.</param>
    public void SetWrestlerLinkData(WrestlerLinksData _data)
    {
        // Rows without a link ID add nothing.
        if (string.IsNullOrEmpty(_data.LinkID))
            return;

        WrestlerLink _link_data = null;

        if (!string.IsNullOrEmpty(_data.SS1))
        {
            // A row is filed under both wrestlers so either side can look it up. Each side keys
            // the link by the other wrestler.
            if (!mLinkData.ContainsKey(_data.SS1))
            {
                mLinkData[_data.SS1] = new WrestlerLink();
            }

            _link_data = mLinkData[_data.SS1];
            if(_link_data != null)
                _link_data.SetLink(_data, 0);
        }

        if (!string.IsNullOrEmpty(_data.SS2))
        {
            if (!mLinkData.ContainsKey(_data.SS2))
            {
                mLinkData[_data.SS2] = new WrestlerLink();
            }

            _link_data = mLinkData[_data.SS2];
            if (_link_data != null)
                _link_data.SetLink(_data, 1);
        }

        // Store our era data to reference later.
        if(_data.Category == SSLinkCategory.Era)
        {
            // An Era group lists each row's SS1 only. An SS1 seen in several rows for the same era
            // is listed more than once.
            if(!mEraLinkGroup.ContainsKey(_data.LinkID))
            {
                mEraLinkGroup[_data.LinkID] = new List<string>();
            }

            mEraLinkGroup[_data.LinkID].Add(_data.SS1);
        }
    }
    
    /// <summary>
    /// Gets links of the different categories of a certain wrestler
    /// </summary>
    /// <returns>The S slist for category.</returns>
    /// <param name="_ssgid">Ssgid.</param>
    /// <param name="_cat">Cat.</param>
    public Dictionary<string, string> GetSSListForCategory(string _ssgid, SSLinkCategory _cat)
    {
        // An unknown wrestler gives null, not an empty dictionary. Callers must check for it.
        if (!mLinkData.ContainsKey(_ssgid))
        {
            return null;
        }

        // Special handling for ERA because there is a bug
        // that had the Roster ERA data confused with real data.
        if(_cat == SSLinkCategory.Era)
        {
            Dictionary<string, string> ret = null;
            var link = mLinkData[_ssgid];

            // EraType is missing when no Era row named this wrestler as SS1 or SS2. It is then
            // taken from the poster's Era stable and kept on the link, so the lookup runs once. If
            // there are several, the last Era stable wins.
            if(link.EraType == null)
            {
                // ok may be a bug so we have to go fetch this again.
                var posterData = DataManager<PosterDataManager, PosterData>.Instance.GetPosterBySSGroupId(_ssgid);

                if (posterData.WrestlerToRecruit != null && posterData.WrestlerToRecruit.Stables != null)
                {
                    for(int i=0; i<posterData.WrestlerToRecruit.Stables.Length; ++i)
                    {
                        if (posterData.WrestlerToRecruit.Stables[i] != null
                            && posterData.WrestlerToRecruit.Stables[i].LinkCategory == "Era")
                            link.EraType = posterData.WrestlerToRecruit.Stables[i].ID;
                    }
                }
            }

            // Returns null when no Era row has been read for that era. Otherwise every SS1 in the
            // era maps to the era's ID.
            if (link.EraType != null && mEraLinkGroup.ContainsKey(link.EraType))
            {
                ret = new Dictionary<string, string>();
                foreach (var data in mEraLinkGroup[link.EraType])
                {
                    ret[data] = link.EraType;
                }
            }

            return ret;
        }
        // Returns the stored dictionary itself, so changes by callers change the link data.
        return mLinkData[_ssgid].Links[(int)_cat].Link;
    }

    /// <summary>
    /// Determines whether this instance is s s has link the specified _ssgid _link_id.
    /// </summary>
    /// <returns><c>true</c> if this instance is s s has link the specified _ssgid _link_id; otherwise, <c>false</c>.</returns>
    /// <param name="_ssgid">The result ssgid.</param>
    /// <param name="_link_id">Link identifier.</param>
    public bool IsSSHasLink(string _ssgid, string _link_id)
    {
        // Checks categories 0 and 1 only. It matches on link ID values, not on partner keys.
        for (int i = 0; i < 2; ++i)
        {
            Dictionary<string, string> _dict = GetSSListForCategory(_ssgid, (SSLinkCategory)i);
            if (_dict != null && _dict.Count > 0 && _dict.ContainsValue(_link_id))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// This really does boil down to checking if the collection of links above has the _ss_type.
    /// </summary>
    /// <returns>The S slink list.</returns>
    /// <param name="_ssgid">Ssgid.</param>
    public EraAndStableData[] GetSSLinkList(string _ssgid)
    {
        // An unknown wrestler gives null. A known one with no resolvable links gives an empty
        // array.
        if (!mLinkData.ContainsKey(_ssgid))
        {
            return null;
        }

        List<EraAndStableData> _ss_type_list = new List<EraAndStableData>();

        WrestlerLink _link_data = mLinkData[_ssgid];
        for (int i = 0; i < _link_data.Links.Length; ++i)
        {
            if (_link_data.Links[i] != null)
            {
                foreach (var _data in _link_data.Links[i].Link)
                {
                    EraAndStableData _ess_data = null;

                    // Link IDs with no EraAndStableData are skipped. Contains drops repeats shared
                    // by several partners or categories.
                    _ess_data = DataManager<EraAndStableDataManager, EraAndStableData>.Instance.GetData(_data.Value, true);

                    if (_ess_data != null && !_ss_type_list.Contains(_ess_data))
                        _ss_type_list.Add(_ess_data);
                }
            }
        }
        return _ss_type_list.ToArray();
    }
}
