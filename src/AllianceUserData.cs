/*
 * Holds one alliance member's profile and converts between role names and numeric ranks.
 * LoadFromDict reads identity, rank and role, map position and last-online time. Under UIManager's
 * DevFactionV2_Active flag it also reads power, PvP, PvE, favorite-superstar and fight-card
 * fields. Role-to-rank conversion uses the faction permission data in V2 mode and a fixed
 * five-role table otherwise, and RankToRole scans the permission entries through RoleToRank. The
 * remaining helpers turn the role and last-online time into localized text and look up the role
 * one step up or down.
 */
using System.Collections.Generic;

public class AllianceUserData
{
	private string _Id;
	private string _Name;
    private string _Role;
	private int _Rank;
	private int _X;
	private int _Z;
	private int _Shard;
	private long _LastOnline;
    private int _PlayerLevel;
    private int _PlayerPower;
    private int _StorePurchase;
    private int _RosterCount;
    private int _PlayerRankInFaction;
    /// <summary>
    /// LoadFromDict sets this to a fresh three-slot array in V2 mode; slots without a superstar
    /// stay null.
    /// </summary>
    private FavoriteSS[] _FavoriteSSList;
    /// <summary>
    /// Created once per object and merged into on each V2 load rather than replaced, unless the
    /// setter assigns a new dictionary.
    /// </summary>
    private Dictionary<string, string> _PVE_HighestIDS = new Dictionary<string, string>();
    private int _PVEProgress;
    private int _PVPFame;
    private int _PVPHighestNotoriety;
    private int _PVPNotoriety;
    private string _PVPLeagueID;
    private long _FightCardMatchWin;
    private long _FightCardTotalPointInLifeTime;
    /// <summary>
    /// Read-only after construction because the setters are private, so an entry is replaced rather
    /// than edited.
    /// </summary>
    public class FavoriteSS
    {
        public FavoriteSS(string _id, int _talent, int _started_raity)
        {
            SSID = _id;
            Talent = _talent;
            StartedRarity = _started_raity;
        }

        public string SSID { get; private set; }
        public int Talent { get; private set; }
        public int StartedRarity { get; private set; }
    }

    /// <summary>
    /// Rank is taken as given while role is always Recruit, so the two can disagree until
    /// LoadFromDict or the setters run.
    /// </summary>
    public AllianceUserData(string name="", string id="", int rank=1, int x=0, int z=0, int shard=0, long lastOnline=0)
	{
		_Name = name;
		_Id = id;
		_Rank = rank;
        _Role = "Recruit";
		_X = x;
		_Z = z;
		_Shard = shard;
        _LastOnline = lastOnline;
    }

    public AllianceUserData(string name, string id,string _role,  int x = 0, int z = 0, int shard = 0, long lastOnline = 0)
    {
        _Name = name;
        _Id = id;
        _Role = _role;
        // Rank follows the role, e.g. "Officer" gives 4 outside V2.
        _Rank = RoleToRank(_Role);
        _X = x;
        _Z = z;
        _Shard = shard;
        _LastOnline = lastOnline;
    }

    public string AllianceID { get; set; }

    public string Name
    {
        get { return _Name; }
        set { _Name = value; }
    }

    public string Id
    {
        get { return _Id; }
        set { _Id = value; }
    }

    public string Role
    {
        get { return _Role; }
        set { _Role = value; }
    }

    public int Rank
    {
        get { return _Rank; }
        set { _Rank = value; }
    }

    public int X
    {
        get { return _X; }
        set { _X = value; }
    }

    public int Z
    {
        get { return _Z; }
        set { _Z = value; }
    }

	public int Shard
	{
		get { return _Shard; }
		set { _Shard = value; }
	}

    public long LastOnline
    {
        get { return _LastOnline; }
        set { _LastOnline = value; }
    }

	public int PlayerLevel
	{
		get { return _PlayerLevel; }
		set { _PlayerLevel = value; }
	}

	public int PlayerPower
    {
        get { return _PlayerPower; }
        set 
        { 
            _PlayerPower = value;
        }
    }

	public int StorePurchase
	{
		get { return _StorePurchase; }
		set { _StorePurchase = value; }
	}

	public int RosterCount
	{
		get { return _RosterCount; }
		set { _RosterCount = value; }
	}

    public int PlayerRankInFaction
    {
        get { return _PlayerRankInFaction; }
        set
        {
            _PlayerRankInFaction = value;
        }
    }

    public FavoriteSS[] FavoriteSSList
    {
        get { return _FavoriteSSList; }
        set { _FavoriteSSList = value; }
    }

    public Dictionary<string, string> PVE_HighestIDS
    {
        get { return _PVE_HighestIDS; }
        set
        {
            _PVE_HighestIDS = value;
        }
    }
    public int PVEProgress
    {
        get { return _PVEProgress; }
        set { _PVEProgress = value; }
    }

    public int PVPFame
    {
        get { return _PVPFame; }
        set { _PVPFame = value; }
    }

    public int PVPHighestNotoriety
    {
        get { return _PVPHighestNotoriety; }
        set { _PVPHighestNotoriety = value; }
    }

    public int PVPNotoriety
    {
        get { return _PVPNotoriety; }
        set { _PVPNotoriety = value; }
    }

    public string PVPLeagueID
    {
        get { return _PVPLeagueID; }
        set { _PVPLeagueID = value; }
    }

    public long FightCardMatchWin
    {
        get { return _FightCardMatchWin; }
        set { _FightCardMatchWin = value; }
    }

    public long FightCardTotalPointInLifeTime
    {
        get { return _FightCardTotalPointInLifeTime; }
        set { _FightCardTotalPointInLifeTime = value; }
    }

    /// <summary>
    /// Looks up the permission entry by role id and returns its name; a role with no entry gets the
    /// localized recruits label.
    /// </summary>
    public string GetRoleName()
    {

        FactionPermissionData _d = DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetData(_Role);
        if(_d != null)
        {
            return _d.Name;
        }

        return MisaFen.LORNETIALocalization.Get("!!ALLIANCE_RANK_RECRUITS");
    }

    /// <summary>
    /// In V2 the rank comes from the permission entry, and a role with no entry gives int.MaxValue.
    /// Otherwise a fixed table runs from Leader 5 down to Request 1, and any other string, matched
    /// case-sensitively, gives -1.
    /// </summary>
    public static int RoleToRank(string role)
    {
        if (UIManager.Instance.DevFactionV2_Active)
        {
            FactionPermissionData _d = DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetData(role);
            if(_d == null)
            {
                return int.MaxValue;
            }
            return _d.FactionRank;
        }


        switch (role)
        {
            case "Leader":
                {
                    return 5;
                }
            case "Officer":
                {
                    return 4;
                }
            case "Enforcer":
                {
                    return 3;
                }
            case "Recruit":
                {
                    return 2;
                }
            case "Request":
                {
                    return 1;
                }
        }

        return -1;
    }

    /// <summary>
    /// Returns the first permission entry whose rank (RoleToRank) matches. If no entry matches,
    /// such as for -1, it falls back to "Recruit".
    /// </summary>
    public static string RankToRole(int rank)
    {
        var allfactionroles = DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetDatabase();

        foreach (FactionPermissionData item in allfactionroles)
        {
            // Outside V2, an entry whose ID is none of the five table names maps to -1, so a rank
            // of -1 returns that entry's ID. With several entries of equal rank, database order
            // decides.
            if(RoleToRank(item.ID) == rank){
                return item.ID;
            }
        }
        return "Recruit";
    }

    /// <summary>
    /// Defaults are rank 2 and Recruit, which agree in the fixed table. A role key wins and the
    /// rank is derived from it. Otherwise the rank key is converted to a number, and the role is
    /// read with RankToRole(rank) as its default; this branch runs only when no role key exists. If
    /// the rank value is not numeric, e.g. {"rank": "Officer"}, the conversion throws and the value
    /// is used as a role name, giving rank 4 outside V2.
    /// </summary>
    public static void LoadRankAndRole(Dictionary<string, object> data, out int rank, out string role)
    {
        rank = 2;
        role = "Recruit"; //Default
        if (data.ContainsKey("role"))
        {
            role = System.Convert.ToString(data["role"]);
            rank = RoleToRank(role);
        }
        else if (data.ContainsKey("rank"))
        {
            try
            {
                rank = System.Convert.ToInt32(data["rank"]);
                role = MisaFen.TFUtils.LoadString(data, "role", RankToRole(rank));
            }
            catch
            {
                role = System.Convert.ToString(data["rank"]);
                rank = RoleToRank(role);
            }
        }
    }

    /// <summary>
    /// Maps the five fixed role names to localized labels; any other string returns an empty
    /// string.
    /// </summary>
    public static string LoadLocalizedRole(string roleString)
    {
        switch (roleString)
        {
            case "Leader":
                {
                    return MisaFen.LORNETIALocalization.Get("!!ALLIANCE_RANK_LEADER");
                }
            case "Officer":
                {
                    return MisaFen.LORNETIALocalization.Get("!!ALLIANCE_RANK_OFFICERS");
                }
            case "Enforcer":
                {
                    return MisaFen.LORNETIALocalization.Get("!!ALLIANCE_RANK_ENFORCERS");
                }
            case "Recruit":
                {
                    return MisaFen.LORNETIALocalization.Get("!!ALLIANCE_RANK_RECRUITS");
                }
            case "Request":
                {
                    return MisaFen.LORNETIALocalization.Get("!!ALLIANCE_RANK_REQUESTS");
                }
        }

        return string.Empty;
    }

	/// <summary>
	/// Fields before the V2 block are set on every call. The V2 fields are read only when
	/// DevFactionV2_Active is on and otherwise keep their earlier values. AllianceID is never
	/// touched here.
	/// </summary>
	public void LoadFromDict( Dictionary<string, object> data )
	{
        _Name = MisaFen.TFUtils.LoadString( data, "name", string.Empty );
        _Id = MisaFen.TFUtils.LoadString( data, "id", string.Empty );
        LoadRankAndRole(data, out _Rank, out _Role);
		_X = MisaFen.TFUtils.LoadInt( data, "x", 0 );
		_Z = MisaFen.TFUtils.LoadInt( data, "z", 0 );
		_Shard = MisaFen.TFUtils.LoadInt( data, "shard", 0);
        _LastOnline = MisaFen.TFUtils.LoadLong( data, "last_online");

        if (UIManager.Instance.DevFactionV2_Active)
        {
            _PlayerPower = MisaFen.TFUtils.LoadInt(data, "power", 0);
            _StorePurchase = MisaFen.TFUtils.LoadInt(data, "store_purchase", 0);
            _RosterCount = MisaFen.TFUtils.LoadInt(data, "superstar_count", 0);

            _PVPHighestNotoriety = MisaFen.TFUtils.LoadInt(data, "highest_elo", 0);
            _PVPNotoriety = MisaFen.TFUtils.LoadInt(data, "elo", 0);
            _PVPFame = MisaFen.TFUtils.LoadInt(data, "fame", 0);
            _PVPLeagueID = MisaFen.TFUtils.LoadString(data, "league_id", string.Empty);

            int _size = 3; 
            // top_superstars must be a list of dictionaries with at most three entries, since
            // entry i is written straight into slot i of this array. An entry with an empty id
            // leaves its slot null, so readers need null checks.
            _FavoriteSSList = new FavoriteSS[_size];

            string tag = "top_superstars";
            if (data.ContainsKey(tag))
            {
                List<object> _list = (List<object>)data[tag];

                for (int i = 0; i < _list.Count; i++)
                {
                    Dictionary<string, object> _d = (Dictionary<string, object>)_list[i];
                    string _id = MisaFen.TFUtils.LoadString(_d, "id", string.Empty);
                    int _talent = MisaFen.TFUtils.LoadInt(_d, "talent", 0);
                    int _started_rarity = MisaFen.TFUtils.LoadInt(_d, "started_rarity", 0);

                    if (string.IsNullOrEmpty(_id) == false)
                    {
                        _FavoriteSSList[i] = new FavoriteSS(_id, _talent, _started_rarity);
                    }
                }
            }

            tag = "highest_quest_ids";
            if (data.ContainsKey(tag))
            {
                // The value must be a dictionary whose values are strings for these casts; a null
                // value is skipped.
                Dictionary<string, object> _d = (Dictionary<string, object>)data[tag];
                if(_d != null)
                {
                    foreach (KeyValuePair<string, object> item in _d)
                    {
                        // A key that is already present takes the new value. The dictionary is never
                        // cleared, so keys from an earlier load into the same object remain.
                        _PVE_HighestIDS[item.Key] = (string)item.Value;
                    }
                }
            }


            _PlayerLevel = MisaFen.TFUtils.LoadInt(data, "level", 0);
            _PVEProgress = MisaFen.TFUtils.LoadInt(data, "xp", 0);

            _FightCardMatchWin = MisaFen.TFUtils.LoadLong(data, "fc_win", 0);
            _FightCardTotalPointInLifeTime = MisaFen.TFUtils.LoadLong(data, "fc_point_lifetime", 0);
        }
    }

    /// <summary>
    /// LastOnline is milliseconds since the Unix epoch. A value of 0 means online, and any negative
    /// value keeps the offline label. A timestamp counts as online while the span from GetDeltaTime
    /// is under the update cycle plus 30 seconds. With a 60-second cycle, 45 seconds ago shows
    /// online and 120 seconds ago shows the last-online label with time-ago text.
    /// </summary>
    public string GetLastOnlineText()
    {
    	string lastOnlineText = MisaFen.LORNETIALocalization.Get("!!OFFLINE");
        if ( LastOnline == 0 )
        {
			lastOnlineText = MisaFen.LORNETIALocalization.Get("!!ONLINE");
        }
		else if ( LastOnline > -1 )
		{
			System.DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			System.DateTime epochTime = epoch.AddMilliseconds (LastOnline);
			System.TimeSpan ts = FactionRosterController.GetDeltaTime (epochTime);

            float updateCycleTime = AllianceManager.Instance.PlayerFactionUpdateCycle() + 30;

            if (ts.TotalSeconds < updateCycleTime)
			{
				lastOnlineText = MisaFen.LORNETIALocalization.Get("!!ONLINE");
			}
			else
			{
				lastOnlineText = MisaFen.LORNETIALocalization.Get("!!LAST_ONLINE") + ": " + FactionRosterController.GetTimeAgo(epochTime);
			}
		}
		return lastOnlineText;
    }

    /// <summary>
    /// Asks the permission data for the role one step above the user's current role. A null user
    /// gives an empty string, and no target role gives Recruit.
    /// </summary>
    public static string GetPromotedRole(AllianceUserData _user)
    {
        if (_user == null)
        {
            return string.Empty;
        }
        FactionPermissionData _perm = DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetTargetRole(_user.Role, 1);

        if (_perm == null)
        {
            return "Recruit";
        }

        return _perm.ID;
    }

    /// <summary>
    /// Same lookup with a step of -1; a missing target also falls back to Recruit.
    /// </summary>
    public static string GetDemotedRole(AllianceUserData _user)
    {

        if (_user == null)
        {
            return string.Empty;
        }
        FactionPermissionData _perm = DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetTargetRole(_user.Role, -1);

        if (_perm == null)
        {
            return "Recruit";
        }

        return _perm.ID;
    }
}
