/*
 * Holds one alliance's state and rebuilds it from a string-keyed dictionary. LoadFromDict reads
 * scalar fields with fallbacks and replaces the id lists. It turns each user_data entry into an
 * AllianceUserData registered with AllianceManager, then rebuilds the usable colors from purchased
 * plus free blueprint colors. UIManager's DevFactionV2_Active flag decides how Owner may be filled
 * and whether XP, level, recruitment status and logos are read. Clone copies most fields into a
 * new object with its own lists, and the logo methods combine purchased logos with free database
 * entries.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class AllianceData
{
	private string _ID;
	private string _Name;
	private string _Tag;
	private string _Description;
	private string _Headline;
	private string _Symbol;
	private string _Language;
	private string _Color;
	private string _RecruitmentStatus;
	private string _Owner;
	private float _Funds;
	private float _Power;
	private int _MemberCount;
	private int _MaxCount;
	private int _AttacksWon;
	private int _AttacksLost;
    private string _FactionFeudTrophy;

    public List<string> AvailableColors;
    public List<string> MemberIds;
    public List<string> InvitedUserIds;
    public List<string> PendingJoinUserIds;
    public List<string> BlockedUserIds;
    public List<ChatEntryInfo> CommentEntries;

    //Dev Version 2
    private long _TotalPower;
    private int _XP;
    private int _XPtoNext;
    private int _Level;
    private long _TotalInfluence;
    private List<string> logos;

    public const string FACTION_TYPE_ID_OPEN = "open";
    public const string FACTION_TYPE_ID_CLOSED = "closed";
    public const string FACTION_TYPE_ID_REQUEST = "request_only";

    /// <summary>
    /// Name defaults to empty and tag to a single space, so a fresh object fails
    /// hasRealAllianceName. Every public list starts empty rather than null, but logos stays null
    /// until a V2 load or AddLogoAsPurchased.
    /// </summary>
    public AllianceData(string name = "", string tag = " ", int members = 0)
	{   
		_ID = new Guid().ToString();
		_Name = name;
		_Tag = tag;
		_MemberCount = members;
		_Color = "000000";
		_RecruitmentStatus = FACTION_TYPE_ID_OPEN;
        MemberIds = new List<string>();
        InvitedUserIds = new List<string>();
        PendingJoinUserIds = new List<string>();
        BlockedUserIds = new List<string>();
        CommentEntries = new List<ChatEntryInfo>();
        AvailableColors = new List<string>();
	}

	public string ID
	{
		get { return _ID; }
		set { _ID = value; }
	}

	public string Name
	{
		get { return _Name; }
		set { _Name = value; }
	}

	public string Tag
	{
		get { return _Tag; }
		set { _Tag = value; }
	}

	public string Description
	{
		get { return _Description; }
		set { _Description = value; }
	}

	public string Headline
	{
		get { return _Headline; }
		set { _Headline = value; }
	}

	public string Symbol
	{
		get { return _Symbol; }
		set { _Symbol = value; }
	}

	public string Color
	{
		get { return _Color; }
		set { _Color = value; }
	}

	public string Language
	{
		get { return _Language; }
		set { _Language = value; }
	}

	public string Owner
	{
		get { return _Owner; }
		set { _Owner = value; }
	}

	public string RecruitmentStatus
	{
		get { return _RecruitmentStatus; }
		set { _RecruitmentStatus = value; }
	}

	public int MemberCount
	{
		get { return _MemberCount; }
		set { _MemberCount = value; }
	}

	public int MaxMemberCount
	{
		get { return _MaxCount; }
		set { _MaxCount = value; }
	}

	public int AttacksWon
	{
		get { return _AttacksWon; }
		set { _AttacksWon = value; }
	}

	public int AttacksLost
	{
		get { return _AttacksLost; }
		set { _AttacksLost = value; }
	}

	public float Funds
	{
		get { return _Funds; }
		set { _Funds = value; }
	}

	public float Power
	{
		get { return _Power; }
		set { _Power = value; }
	}

    public string FactionFeudTrophy
    {
        get { return _FactionFeudTrophy; }   
        set { _FactionFeudTrophy = value; }
    }

    //Dev version 2

    public int XP
    {
        get { return _XP; }
        set { _XP = value; }
    }

    public int Level
    {
        get { return _Level; }
        set { _Level = value; }
    }

    public int XPtoNext
    {
        get { return _XPtoNext; }
        set { _XPtoNext = value; }
    }

    public  long TotalPower
    {
        get { return _TotalPower; }
        set { _TotalPower = value; }
    }
    public long TotalInfluence
    {
        get { return _TotalInfluence; }
        set { _TotalInfluence = value; }
    }

    /// <summary>
    /// Scalar fields are copied one by one and each id list goes into a fresh list, so changing the
    /// clone's lists leaves this object's lists untouched. CommentEntries, FactionFeudTrophy, XP,
    /// Level, XPtoNext, TotalPower, TotalInfluence and logos are not copied; the clone keeps its
    /// constructor values for them.
    /// </summary>
    public AllianceData Clone()
	{
        AllianceData clone = new AllianceData(Name, Tag, MemberCount);

        clone._MaxCount = _MaxCount;
        clone._AttacksWon = _AttacksWon;
        clone._AttacksLost = _AttacksLost;
        clone._ID = _ID;
        clone._Description = _Description;
        clone._Headline = _Headline;
        clone._Symbol = _Symbol;
        clone._Language = _Language;
        clone._Color = _Color;
        clone._RecruitmentStatus = _RecruitmentStatus;
        clone._Owner = _Owner;
        clone._Funds = _Funds;
        clone._Power = _Power;

        clone.AvailableColors = new List<string>();
        clone.MemberIds = new List<string>();
        clone.InvitedUserIds = new List<string>();
        clone.PendingJoinUserIds = new List<string>();
        clone.BlockedUserIds = new List<string>();

        clone.AvailableColors.AddRange(AvailableColors);
        clone.MemberIds.AddRange(MemberIds);
        clone.InvitedUserIds.AddRange(InvitedUserIds);
        clone.PendingJoinUserIds.AddRange(PendingJoinUserIds);
        clone.BlockedUserIds.AddRange(BlockedUserIds);

        return clone;
    }

	/// <summary>
	/// Overwrites this object and, as side effects, registers every member with AllianceManager and
	/// may set analytics properties. It reads AllianceManager.Instance and UIManager.Instance on
	/// every call.
	/// </summary>
	public void LoadFromDict( Dictionary<string, object> data )
    {
        _ID = MisaFen.TFUtils.LoadString( data, "syndicate_id", " " ); // only for refrencing the id of the alliance 
        // A null default lets the next check see that no display name came back, and only then is
        // syndicate_name read.
        _Name = MisaFen.TFUtils.LoadString( data, "syndicate_display_name", null );
        if ( _Name == null )
        {
            _Name = MisaFen.TFUtils.LoadString( data, "syndicate_name", string.Empty );
        }

        // Without a tag key the tag repeats the syndicate id, e.g. {syndicate_id: "a1"} gives Tag
        // "a1".
        if ( data.ContainsKey( "syndicate_tag" ) )
        {
            _Tag = MisaFen.TFUtils.LoadString( data, "syndicate_tag", " " );
        }
        else
        {
            _Tag = MisaFen.TFUtils.LoadString( data, "syndicate_id", " " );
        }
        // This read uses the indexer, so syndicate_description must exist as a key or the
        // Dictionary throws KeyNotFoundException; a present null value becomes an empty
        // description.
        if ( data["syndicate_description"] != null )
        {
            _Description = MisaFen.TFUtils.LoadString( data, "syndicate_description", string.Empty );
        }
        else
        {
            _Description = string.Empty;
        }
        _Headline = MisaFen.TFUtils.LoadString( data, "syndicate_headline", string.Empty );
        _Symbol = MisaFen.TFUtils.LoadString( data, "syndicate_symbol", string.Empty );
        _Language = MisaFen.TFUtils.LoadString( data, "syndicate_language", string.Empty );
        _Owner = MisaFen.TFUtils.LoadString( data, "owner_id", string.Empty );
        _Color = MisaFen.TFUtils.LoadString( data, "syndicate_color", "000000" );
        _Funds = MisaFen.TFUtils.LoadFloat( data, "syndicate_funds", 0 );
        _Power = MisaFen.TFUtils.LoadFloat( data, "syndicate_power", 0 );
        _MemberCount = MisaFen.TFUtils.LoadInt( data, "member_count", 0 );
        _MaxCount = MisaFen.TFUtils.LoadInt( data, "max_count", 0 );
        _AttacksWon = MisaFen.TFUtils.LoadInt( data, "attacks_won", 0 );
        _AttacksLost = MisaFen.TFUtils.LoadInt( data, "attacks_lost" , 0);
        _TotalInfluence = MisaFen.TFUtils.LoadLong( data, "syndicate_influence", 0);


        // Every load resets the status to open; only the V2 branch below replaces it with the
        // server value.
        _RecruitmentStatus = FACTION_TYPE_ID_OPEN;
        // These lists are replaced, not merged, so ids from an earlier load are dropped.
        MemberIds = MisaFen.TFUtils.LoadList<string>( data, "member_ids" );
        InvitedUserIds = MisaFen.TFUtils.LoadList<string>( data, "invited_user_ids" );
        PendingJoinUserIds = MisaFen.TFUtils.LoadList<string>( data, "pending_join_user_ids" );
        BlockedUserIds = MisaFen.TFUtils.LoadList<string>( data, "blocked_user_ids" );

        _FactionFeudTrophy = MisaFen.TFUtils.LoadString(data, "syndicate_faction_feud_trophy", string.Empty);

        //PARSE USER DATA FROM ALLIANCE DATA
        List<object> _user_data = MisaFen.TFUtils.LoadList<object>(data, "user_data");
        // Each entry must be a dictionary or the cast throws. Outside V2, while Owner is null, the
        // first member whose role is Leader becomes Owner, and later leaders do not change it.
        foreach (object _user_object in _user_data)
        {
            Dictionary<string,object> _u = (Dictionary<string,object>)_user_object;
            // LoadFromDict below overwrites every value passed here, including rank and role;
            // AllianceID is set first because that load does not read it.
            AllianceUserData _user = new AllianceUserData(string.Empty, string.Empty, 1, 0, 0, 0, 0);
            _user.AllianceID = _ID;
            _user.LoadFromDict(_u);
            AllianceManager.Instance.AddAllianceUserData(_user);
            
            if (!UIManager.Instance.DevFactionV2_Active)
            {
                if(Owner == null)
                {
                    if (_user.Role == "Leader")
                    {
                        Owner = _user.Id;
                    }
                }
            }
        }

        // When the loaded alliance has the player's alliance id, its id and name are set as
        // analytics properties.
        if (MisaFen.Singleton<MisaFen.LORNETIAAnalyticsManager>.HasInstance && MisaFen.Singleton<AllianceManager>.HasInstance)
        {
            if(AllianceManager.Instance.PlayerAlliance.ID == _ID)
            {
                WPAnalyticsManager.Instance.SetProperty("alliance_id", _ID);
                WPAnalyticsManager.Instance.SetProperty("alliance_name", _Name);
            }
        }

        //Purchased

        AvailableColors = new List<string>();
        {
            // Purchased colors come first in server order, then each zero-cost blueprint color not
            // already listed. Example: purchased ["AA0000"] with blueprints 000000 at cost 0,
            // AA0000 at cost 0 and 0000AA at cost 50 gives ["AA0000", "000000"].
            List<object> _purchasedColors = MisaFen.TFUtils.LoadList<object>(data, "purchased_colors");

            foreach (object item in _purchasedColors)
            {
                // Entries must be strings for this cast.
                string col = (string)item;

                AvailableColors.Add(col);
            }

            //Free
            foreach (AllianceColorData item in AllianceManager.Instance.ColorBlueprints)
            {
                if (AvailableColors.Contains(item.colorHex) == false)
                {
                    if (item.colorCost == 0)
                    {
                        AvailableColors.Add(item.colorHex);
                    }
                }
            }

            if (AllianceManager.Instance.debug_mode)
            {
                AllianceManager.Instance.PopulateAllianceDebugList();
            }

            // Outside V2 these fields keep their earlier values and the recruitment status stays
            // open.
            if (UIManager.Instance.DevFactionV2_Active)
            {
                _XP = MisaFen.TFUtils.LoadInt(data, "syndicate_xp", 0);

                // The level is read as a float and truncated, so 3.7 becomes 3; a missing key
                // gives 1.
                float _level = MisaFen.TFUtils.LoadFloat(data, "syndicate_level", 1);
                _Level = (int)_level;

                // The perk row is keyed by the next level as text, so level 3 looks up "4"; with
                // no such row XPtoNext keeps its previous value.
                FactionPerkDataItem _perkLvL1 = DataManager<FactionPerksDataManager, FactionPerkDataItem>.Instance.GetData((_Level + 1).ToString());
                if(_perkLvL1 != null)
                {
                    _XPtoNext = _perkLvL1.Exp;
                }

                // A missing recruitment_status gives an empty string, which matches none of the
                // FACTION_TYPE_ID constants.
                _RecruitmentStatus = MisaFen.TFUtils.LoadString(data, "recruitment_status", string.Empty);

                logos = MisaFen.TFUtils.TryLoadList<string>(data, "logos");

            }
        }
    }

    public bool hasRealAllianceName()
    {
        return isRealAllianceName(Name);
    }

    /// <summary>
    /// False for null, empty, a single space or the literal "No-Alliance"; any other string, even
    /// two spaces, counts as real.
    /// </summary>
    public static bool isRealAllianceName(string allianceName)
    {
        return (!string.IsNullOrEmpty(allianceName) && allianceName != " " && allianceName != "No-Alliance");
    }

    /// <summary>
    /// A purchased logo is available at once. Otherwise the first database entry with the same
    /// filename decides: it must be unlocked and have no cost currency or a cost of zero or less.
    /// The break stops at that first match, so later entries with the same filename are never
    /// checked, and an unknown filename returns false.
    /// </summary>
    public bool IsLogoAvailable(string filename)
    {
        if (logos != null && logos.Contains(filename))
        {
            return true;
        }

        //Check if logo is free or not
        foreach (AllianceLogoData item in DataManager<AllianceLogoDataManager, AllianceLogoData>.Instance.GetDatabase())
        {
            if (filename == item.Filename)
            {
                if (item.IsUnlocked())
                {
                    if (item.CostCurrency == null || item.CostAmount <= 0)
                    {
                        return true;
                    }
                }

                break;
            }
        }

        return false;
    }


    /// <summary>
    /// Creates the list on first use and skips filenames already present, so repeated purchases
    /// leave one entry.
    /// </summary>
    public void AddLogoAsPurchased(string filename)
    {
        if (logos == null)
        {
            logos = new List<string>() { filename };
        }
        else
        {
            if (!logos.Contains(filename))
            {
                logos.Add(filename);
            }
        }
    }
}
