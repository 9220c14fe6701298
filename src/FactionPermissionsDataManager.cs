/*
 * Defines faction roles and their permissions, loaded from a JSON blueprint, and answers rank
 * questions about them. FactionPermissionData reads a role's ID, localized name, numeric rank and
 * permission flags. The manager sorts its rows by rank to find the lowest role, the highest role,
 * or a role a given number of steps away. Static helpers return the permission row for a member's
 * role or for the logged-in viewer.
 */
using System.Collections.Generic;
using System.IO;
using System;
using MisaFen;

[Serializable]
public class FactionPermissionData : LoadableData
{
    /// Begin serialized data fields
    string _Name;
    int _FactionRank;
    bool _EditFactionDetails;
    bool _EditFactionStatus;
    bool _SendMessage;
    bool _MemberKick;
    bool _MemberPromote;
    bool _MemberPromoteToLeader;
    bool _MemberDemote;
    bool _MemberAccept;
    bool _ItemUnlock;
    /// End serialized data fields

    public string Name { get { return _Name; } }
    public int FactionRank { get { return _FactionRank; } }
    public bool EditFactionDetails { get { return _EditFactionDetails; } }
    public bool EditFactionStatus { get { return _EditFactionStatus; } }
    public bool SendMessage { get { return _SendMessage; } }
    public bool MemberKick { get { return _MemberKick; } }
    public bool MemberPromote { get { return _MemberPromote; } }
    public bool MemberPromoteToLeader { get { return _MemberPromoteToLeader; } }
    public bool MemberDemote { get { return _MemberDemote; } }
    public bool MemberAccept { get { return _MemberAccept; } }
    public bool ItemUnlock { get { return _ItemUnlock; } }

    public override void Populate(Dictionary<string, object> paramsDict)
    {
        // RoleName is localized at load time and falls back to the role ID. An absent rank gives
        // 999999, which sorts as the lowest role.
        ID = TFUtils.LoadString(paramsDict, "RoleID");
        _Name = LORNETIALocalization.Get(TFUtils.LoadString(paramsDict, "RoleName", ID));
        _FactionRank = TFUtils.LoadInt(paramsDict, "FactionRank", 999999);
        _EditFactionDetails = TFUtils.LoadBool(paramsDict, "EditFactionDetails", false);
        _EditFactionStatus = TFUtils.LoadBool(paramsDict, "EditFactionStatus", false);        
        // Some blueprint keys differ from the property names: SendFactionMessage feeds
        // SendMessage, and MemberPromoteLeader feeds MemberPromoteToLeader.
        _SendMessage = TFUtils.LoadBool(paramsDict, "SendFactionMessage", false);
        _MemberKick = TFUtils.LoadBool(paramsDict, "MemberKick", false);
        _MemberPromote = TFUtils.LoadBool(paramsDict, "MemberPromote", false);
        _MemberPromoteToLeader = TFUtils.LoadBool(paramsDict, "MemberPromoteLeader", false);
        _MemberDemote = TFUtils.LoadBool(paramsDict, "MemberDemote", false);
        _MemberAccept = TFUtils.LoadBool(paramsDict, "MemberAccept", false);
        _ItemUnlock = TFUtils.LoadBool(paramsDict, "ItemUnlock", false);
    }
}

public class FactionPermissionsDataManager : DataManager<FactionPermissionsDataManager, FactionPermissionData>
{
    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_FactionPermission.json");
    }

    /// <summary>
    /// Orders rows by descending rank number, so index 0 holds the largest number. With ranks 1, 2,
    /// 3 the order is 3, 2, 1, which makes rank 1 the highest role and rank 3 the lowest.
    /// </summary>
    private int CompareRank(FactionPermissionData a1, FactionPermissionData a2)
    {
        int rank_a = a1.FactionRank;
        int rank_b = a2.FactionRank;

        return rank_a > rank_b ? -1 : (rank_a < rank_b ? 1 : 0);
    }

    public FactionPermissionData GetTargetRole(string _current_role, int _next)
    {
        // An empty database gives null rather than indexing into it.
        if (DatabaseArray.Count <= 0) return null;

        // Sorting reorders DatabaseArray itself before any index is taken. Roles with equal ranks
        // may land in either order, because List.Sort is not stable.
        DatabaseArray.Sort(CompareRank);

        FactionPermissionData currentData = GetData(_current_role, true);
        if (currentData != null)
        {
            // Positive steps move toward higher roles. With roles ordered member, officer, leader,
            // officer plus 1 gives leader, plus 5 is clamped to leader, and minus 5 is clamped to
            // member.
            int current_index = DatabaseArray.IndexOf(currentData);
            current_index += _next;
            if (current_index >= DatabaseArray.Count)
            {
                current_index = DatabaseArray.Count - 1;
            }
            if (current_index < 0)
            {
                current_index = 0;
            }
            return DatabaseArray[current_index];
        }
        else
        {
            // A role that isn't found falls back to the lowest role.
            return DatabaseArray[0];
        }
    }

    public string GetHighestRole()
    {
        if (DatabaseArray.Count <= 0) return String.Empty;

        DatabaseArray.Sort(CompareRank);
        // After the descending sort, the last entry has the smallest rank number.
        return DatabaseArray[DatabaseArray.Count - 1].ID;
    }

    public string GetLowestRole()
    {
        if (DatabaseArray.Count <= 0) return String.Empty;

        DatabaseArray.Sort(CompareRank);
        return DatabaseArray[0].ID;
    }   

    public bool IsNewRoleIsHighestRank(AllianceUserData _data)
    {
        // Compares IDs as strings, so the result is true only when the role after promotion is
        // exactly the top role's ID.
        string role = AllianceUserData.GetPromotedRole(_data);
        string highestRole = DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetHighestRole();

        return role == highestRole;
    }

    public static FactionPermissionData GetFactionPermission(AllianceUserData _data, AllianceData _alliance)
    {
        // Returns the logged-in viewer's permissions, not those of _data. It gives null when
        // either argument is null, when the viewer has no alliance user data, when the viewer is
        // looking at their own entry, or when the viewer is not a member of _alliance.
        if (_data != null && _alliance != null)
        {
            AllianceUserData loggedInUserData = Singleton<AllianceManager>.Instance.GetAllianceUserData(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID);
            if (loggedInUserData != null && _data.Id != loggedInUserData.Id && _alliance.MemberIds.Contains(loggedInUserData.Id))
            {
                return GetMemberPermissions(loggedInUserData);
            }
        }
        return null;
    }

    public static FactionPermissionData GetMemberPermissions(AllianceUserData _user)
    {
        if (_user != null)
        {
            // Looks up the row whose ID equals the user's role.
            return DataManager<FactionPermissionsDataManager, FactionPermissionData>.Instance.GetData(_user.Role, true);
        }
        return null;
    }
}
