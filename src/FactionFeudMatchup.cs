/*
 * Builds and tracks one side of a faction feud, which is a set of alliance members, each holding
 * several wrestler teams. FactionFeudMatchup fills its member slots from server dictionaries,
 * pending lineups, or test data drawn from the player's own roster. Later brawl updates are passed
 * on to each member, and the brawl end is triggered once no uninjured wrestlers remain.
 * FactionFeudMember holds one member's teams, which run in parallel with their team IDs. It also
 * keeps claims keyed by team ID, recording which member and team claimed each one, along with
 * wrestler health and talent totals. Member slots may be null, so every walk over members skips
 * empty entries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using MisaFen;
using UnityEngine;

public class FactionFeudMatchup
{
    #region PROPERTIES
    public string           teamID          { get; private set; }
    public string           feudID          { get; private set; }
    /// <summary>
    /// Built fresh on each read from the loaded IDs and matchmaker timestamp. For example, feud
    /// "f", team "a", opponent "b" and timestamp 5 give "f-a-b-5".
    /// </summary>
    public string           brawlID         { get { return string.Format("{0}-{1}-{2}-{3}", feudID, teamID, opponentTeamID, searchStartTime); } }
    public string           factionID       { get; private set; }
    public string           factionName     { get; private set; }
    public string           factionLogo     { get; private set; }
    public int              factionCount    { get; private set; }
    public int              factionLevel    { get; private set; }
    public string           opponentTeamID  { get; private set; }
    public bool             isActive        { get; private set; }
    public string           name            { get; private set; }
    public FactionFeudMember[]  members         { get; private set; }
    public int              battleCount     { get; private set; }
    public int              winCount        { get; private set; }
    public int              injureCount     { get; private set; }
    public int              teamsCleared    { get; private set; }
    public int              factionWarScore { get; private set; }
    public int searchStartTime{get; private set;}

    public string           allianceID;

    #endregion PROPERTIES

    /// <summary>
    /// -1 means no brawl. Any loaded value of 0 or more, zero included, marks the matchup as in a
    /// brawl and sets startTime.
    /// </summary>
    private long                brawlStartTs = -1;
    public DateTime             startTime;
    
    public bool IsInBrawl()
    {
        return brawlStartTs > -1;
    }

    public void PopulateTest(int[] teamSizes, bool isEnemy)
    {
        AllianceData playerAllianceData = Singleton<AllianceManager>.Instance.PlayerAlliance;

        if(isEnemy)
            name = playerAllianceData.Name+" Evil";
        else
            
            name = playerAllianceData.Name;

        List<string> alliance_members = playerAllianceData.MemberIds;
        members = new FactionFeudMember[alliance_members.Count];

        // Copying into a new list lets the per-member Shuffle reorder this list without reordering
        // the saved roster list itself.
        List<WrestlerItem> wrestlersMaster = new List<WrestlerItem>(Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers);

        for (int i = 0; i < alliance_members.Count; ++i)
        {
            string uid = alliance_members[i];
            wrestlersMaster.Shuffle();
            WrestlerItem[][] wrestlers_db = new WrestlerItem[teamSizes.Length][];
            int idx = 0;

            // Slots are filled in order across all teams from a single running index. For example,
            // with team sizes {3,3} and only 4 wrestlers, the first team gets three and the second
            // gets one plus two null slots.
            for (int j = 0; j < teamSizes.Length; ++j)
            {
                wrestlers_db[j] = new WrestlerItem[teamSizes[j]];

                for (int jj = 0; jj < teamSizes[j]; ++jj)
                {                   
                    if (idx < wrestlersMaster.Count)
                    {
                        wrestlers_db[j][jj] = wrestlersMaster[idx++];
                    }
                }
            }
            AllianceUserData aud = Singleton<AllianceManager>.Instance.GetAllianceUserData(uid);
            FactionFeudMember matchupMemberData = new FactionFeudMember();
            matchupMemberData.PopulateTest(aud, wrestlers_db, isEnemy);
            members[i] = matchupMemberData;
        }
    }

    /// <summary>
    /// Only allocates memberCount empty slots; userID is not read.
    /// </summary>
    public void PopulateEmpty(int memberCount, string userID)
    {
        members = new FactionFeudMember[memberCount];
    }

    /// <summary>
    /// Fills slots for the given user IDs in order from newDict, where each user ID maps to a list
    /// of team dictionaries. The array is sized to ffData.maxMember, so any slots after the last
    /// user stay null.
    /// </summary>
    public void PopulatePending(FactionFeudData ffData, List<string> userIDs, Dictionary<string, object> newDict)
    {
        AllianceData playerAllianceData = Singleton<AllianceManager>.Instance.PlayerAlliance;
        name = playerAllianceData.Name;
        members = new FactionFeudMember[ffData.maxMember];

        for (int a = 0; a < userIDs.Count; ++a)
        {
            AllianceUserData aud = Singleton<AllianceManager>.Instance.GetAllianceUserData(userIDs[a]);
            List<List<WrestlerItem>> teamWrestlers = new List<List<WrestlerItem>>();
            List<string> teamNames = new List<string>();

            List<Dictionary<string, object>> team_list = TFUtils.LoadList<Dictionary<string, object>>(newDict, userIDs[a]);
            // The team count and the slots read per team come from the feud's configured slot
            // counts, not from the lengths of the received lists. This differs from the server
            // Populate, which reads whatever lengths arrive.
            int[] slotCounts = ffData.GetSlotCounts();
            for (int i = 0; i < slotCounts.Length; ++i)
            {
                Dictionary<string, object> t = team_list[i];

                string teamName = (string)t["ID"];
                List<object> wlist = (List<object>)t["Characters"];
                List<WrestlerItem> wrestlerlist = new List<WrestlerItem>();

                teamWrestlers.Add(wrestlerlist);
                teamNames.Add(teamName);

                for (int j = 0; j < slotCounts[i]; ++j)
                {
                    Dictionary<string, object> item = (Dictionary<string, object>)wlist[j];

                    // A null character entry becomes a null slot, so later slots keep their
                    // positions in the team.
                    if (item != null)
                    {                        
                        // Every wrestler built for a feud is flagged as in the feud and
                        // skin-locked.
                        WrestlerItem w = new WrestlerItem(item);
                        w.InFactionFeud = true;
                        w.IsSkinLocked = true;
                        wrestlerlist.Add(w);
                    }
                    else
                    {
                        wrestlerlist.Add(null);
                    }
                }
            }
            members[a] = new FactionFeudMember();
            members[a].Populate(aud, teamWrestlers, teamNames);
        }
    }

	/// <summary>
	/// Sets only the team and feud IDs. All other fields, members included, are left as they were.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		teamID = TFUtils.LoadString(dict, "team_id", string.Empty);
		feudID = TFUtils.LoadString(dict, "feud_id", string.Empty);
	}
    /// <summary>
    /// Loads a full matchup from a server dictionary. This covers faction info, the opponent, the
    /// brawl start, per-member names, scores and lineups, and each member's teams taken from
    /// team_data keyed by member ID. The optional syndicate fields are only overwritten when their
    /// keys are present, so earlier values survive a partial payload.
    /// </summary>
    public void Populate(FactionFeudData ffData,Dictionary<string, object> dict)
    {

        AllianceData playerAllianceData = Singleton<AllianceManager>.Instance.PlayerAlliance;
        name = playerAllianceData.Name;

        teamID = TFUtils.LoadString(dict, "team_id", string.Empty);
        feudID = TFUtils.LoadString(dict, "feud_id", string.Empty);
        factionID = TFUtils.LoadString(dict, "syndicate_id", string.Empty);

        if (dict.ContainsKey("syndicate_name"))
        {
            factionName = TFUtils.LoadString(dict, "syndicate_name", string.Empty);
        }

        if (dict.ContainsKey("syndicate_symbol"))
        {
            factionLogo = TFUtils.LoadString(dict, "syndicate_symbol", string.Empty);
        }

        if (dict.ContainsKey("syndicate_level"))
        {
            factionLevel = TFUtils.LoadInt(dict, "syndicate_level");
        }

        if (dict.ContainsKey("syndicate_member_count"))
        {
            factionCount = TFUtils.LoadInt(dict, "syndicate_member_count");
        }

        opponentTeamID = TFUtils.LoadString(dict, "opponent_id", string.Empty);
        isActive = TFUtils.LoadBool(dict, "is_active", false);
        List<string> members_lst = TFUtils.LoadList<string>(dict, "members");
        List<string> memberNames_lst = TFUtils.LoadList<string>(dict, "member_names");
        List<string> memberLineups_lst = TFUtils.LoadList<string>(dict, "member_roster_ids");
        // An explicit null under user_scores leaves the list null, and every member's warScore
        // then becomes 0.
        List<int> warScores_lst = dict["user_scores"] == null ? null : TFUtils.TryLoadList<int>(dict, "user_scores");
        factionWarScore = TFUtils.LoadInt(dict, "faction_score");
        searchStartTime = TFUtils.LoadInt(dict,"matchmaker_ts");

        // Reset before reading so a payload without brawl_start_ts clears any previous brawl
        // state.
        brawlStartTs = -1;
        if (dict.ContainsKey("brawl_start_ts"))
        {
            brawlStartTs = TFUtils.LoadLong(dict, "brawl_start_ts");
            if (brawlStartTs > -1)
            {
                SetBrawlStartTime(brawlStartTs);
            }
        }

        Dictionary<string, object> team_data = TFUtils.LoadDict(dict, "team_data");
        StringBuilder sb = new StringBuilder();
        sb.Append("SCS: FF Matchup:  ");
        sb.Append("\nFaction Name: ").Append(factionName);
        sb.Append("\nFaction Logo: ").Append(factionLogo);
        sb.Append("\nFaction Level: ").Append(factionLevel);
        sb.Append("\nFaction Count: ").Append(factionCount);
        sb.Append("\nTeam Members: ");

        foreach (string ss in members_lst)
        {
            sb.Append("\n>> ").Append(ss);
        }

        // With feud data, the array gets the configured maximum size. Without it, the array gets
        // one slot per listed member.
        if(ffData != null)
            members = new FactionFeudMember[ffData.maxMember];
        else
        {
            members = new FactionFeudMember[members_lst.Count];
        }


        for (int a = 0; a < members_lst.Count; ++a)
        {
            AllianceUserData aud = Singleton<AllianceManager>.Instance.GetAllianceUserData(members_lst[a]);
            List<List<WrestlerItem>> teamWrestlers = new List<List<WrestlerItem>>();
            List<string> teamNames = new List<string>();

            // team_data maps each member ID to that member's list of teams, and each team has an
            // "ID" string and a "Characters" list.
            List<Dictionary<string, object>> team_list = TFUtils.LoadList<Dictionary<string, object>>(team_data, members_lst[a]);
            for (int i = 0; i < team_list.Count; ++i)
            {
                Dictionary<string, object> t = team_list[i];

                string teamName = (string)t["ID"];
                List<object> wlist = (List<object>)t["Characters"];
                List<WrestlerItem> wrestlerlist = new List<WrestlerItem>();

                teamWrestlers.Add(wrestlerlist);
                teamNames.Add(teamName);

                for (int j = 0; j < wlist.Count; ++j)
                {
                    Dictionary<string, object> item = (Dictionary<string, object>)wlist[j];

                    if (item != null)
                    {                        
                        WrestlerItem w = new WrestlerItem(item);
                        w.InFactionFeud = true;
                        w.IsSkinLocked = true;
                        wrestlerlist.Add(w);
                    }
                    else
                    {
                        wrestlerlist.Add(null);
                    }
                }
            }
            // Members beyond the array size are skipped, which can happen when the member list is
            // longer than ffData.maxMember.
            if (a < members.Length)
            {
                members[a] = new FactionFeudMember();
                members[a].Populate(aud, teamWrestlers, teamNames);
                // ID is set after Populate, which has already set it from the alliance data. This
                // keeps the server's member ID and also recomputes isPlayer.
                members[a].ID = members_lst[a];
                // Name and lineup lists shorter than the member list give an empty string for the
                // missing entries.
                members[a].name = memberNames_lst.Count <= a ? string.Empty : memberNames_lst[a];
                members[a].warScore = warScores_lst == null ? 0 : warScores_lst[a];
                members[a].lineupID = memberLineups_lst.Count <= a ? string.Empty : memberLineups_lst[a];
            }
        }
    }
    public void Populate(string team_id)
    {
        teamID = team_id;
    }
    public void SetFactionID(string fID)
    {
        factionID = fID;
    }
    /// <summary>
    /// Returns the first non-null member whose ID matches, or null when none does.
    /// </summary>
    public FactionFeudMember GetMemberByID(string memberID)
    {
        if (members.Count() > 0)
        {
            foreach(var aMember in members)
            {
                if(aMember != null && memberID == aMember.ID)
                {
                    return aMember;
                }
            }
        }
        return null;
    }
  
    /// <summary>
    /// Counts filled slots only, so it can be lower than members.Length when slots were pre-sized
    /// from maxMember.
    /// </summary>
    public int GetMemberCount()
    {
        int memberCount = 0;
        foreach(var aMember in members)
        {
            if(aMember != null)
                memberCount++;
        }
        return memberCount;
    }

    /// <summary>
    /// Returns the member that holds a claim made by claimingMemberId, meaning the member that
    /// claimingMemberId has claimed. Returns null if no one holds such a claim.
    /// </summary>
    public FactionFeudMember GetClaimedMemberByMemberId(string claimingMemberId)
    {
        foreach(FactionFeudMember member in members)
        {
            if(member != null && !string.IsNullOrEmpty(member.GetClaimedTeamIdByMemberId(claimingMemberId)))
                return member;
        }
        return null;
    }

    /// <summary>
    /// Like GetClaimedMemberByMemberId, but matches the claiming team ID stored in the claim
    /// instead of the claiming member ID.
    /// </summary>
    public FactionFeudMember GetClaimedMemberByTeamId(string claimingTeamId)
    {
        foreach(FactionFeudMember member in members)
        {
            if(member != null && !string.IsNullOrEmpty(member.GetClaimedTeamIdByTeamId(claimingTeamId)))
                return member;
        }
        return null;
    }

    public string GetMemberIDClaimedByMemberID(string claimingID)
    {
        var member = GetClaimedMemberByMemberId(claimingID);
        return member == null ? string.Empty : member.ID;
    }

    /// <summary>
    /// Sums the cached totalTalent of each member, so it reflects each member's last populate or
    /// refresh, not a fresh count.
    /// </summary>
    public int GetTotalTalent()
    {
        int total = 0;
        foreach (var aMember in members)
        {
            if (aMember != null)
            {
                total += aMember.totalTalent;
            }
        }
        return total;
    }

    /// <summary>
    /// Adds up the per-member scores locally. This is separate from factionWarScore, which is read
    /// directly from the server payload.
    /// </summary>
    public int GetBrawlWarScore()
    {
        return members.Sum(m => m == null ? 0 : m.warScore);        
    }

    /// <summary>
    /// Returns 0 both for a member with no score and for an ID that is not in the matchup.
    /// </summary>
    public int GetMemberWarScore(string memberID)
    {        
        foreach (var member in members)
        {
            if(member != null && member.ID == memberID)
            {
                return member.warScore;
            }
        }

        return 0;
    }

    /// <summary>
    /// Applies a brawl update. claim_data maps member IDs to their claims, and the brawl dictionary
    /// also maps member IDs directly to their wrestler health data. Members with neither entry are
    /// left untouched, while updated members have their claims rebuilt from scratch. The
    /// end-of-brawl check runs after every member has been updated.
    /// </summary>
    public void UpdateMatchupProgress(Dictionary<string, object> brawlDict, bool isOpponent = false)
    {
        var claimData = brawlDict.ContainsKey("claim_data") ? TFUtils.LoadDict(brawlDict,"claim_data") : null;
        foreach (var member in members)
        {
            if (member == null)
                continue;

            string memberId = member.ID;
			var memberClaimData = claimData != null && claimData.ContainsKey(memberId) ? TFUtils.LoadDict(claimData, memberId) : null;
			var memberWrestlerData = brawlDict.ContainsKey(memberId) ? TFUtils.LoadDict(brawlDict, memberId) : null;
            if (memberClaimData != null || memberWrestlerData != null)
            {
                member.UpdateMemberProgress(memberClaimData, memberWrestlerData, isOpponent);
            }
        }

        CheckForRemainingOpponentsInBrawl(isOpponent);
    }

    public void SetBrawlStartTime(long unixTimestamp)
    {
        // Counts seconds from the Unix epoch in UTC, so 3600 gives one hour past the epoch.
        startTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
        startTime = startTime.AddSeconds(unixTimestamp);
    }

    /// <summary>
    /// Adds up the uninjured wrestlers across all members and triggers the brawl end for this side
    /// when the total is zero. If every slot is null the total is also zero. Nothing happens while
    /// the manager has no current alliance matchup.
    /// </summary>
    public void CheckForRemainingOpponentsInBrawl(bool isOpponent)
    {
        if (Singleton<FactionFeudManager>.Instance.curAllianceMatchup == null) {
            return;
        }
        string playerID = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID;

        int teamsRemaining = 0;
        foreach (var member in members)
        {
            if (member == null)
            {
                continue;
            }
            teamsRemaining += member.GetUninjuredWrestlerCount();            
        }
        if (teamsRemaining == 0)
        {
            Singleton<FactionFeudManager>.Instance.TriggerEndBrawl(isOpponent);
        }
    }
}

/// <summary>
/// One feud participant with parallel arrays, where teamIds[i] names wrestlerTeams[i]. It also
/// holds claims keyed by this member's team IDs.
/// </summary>
public class FactionFeudMember
{
    public string           ID                 
    { 
        get { return _ID; }
        // Each assignment recomputes isPlayer against the local player's ID. Code that checks
        // isPlayer must therefore run after ID is set.
        set { _ID = value; isPlayer = _ID == Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID; }
    }
    public string           lineupID;
    public string           name;
    public bool             isPlayer          { get; private set; }
        
    public AllianceUserData data              { get; private set; }
    public int              totalTalent       { get; private set; }

    public WrestlerItem[][] wrestlerTeams     { get; private set; }
    public string[]         teamIds           { get; private set; }
    /// <summary>
    /// Keyed by this member's team ID, and each value records the claiming member and team.
    /// </summary>
    public Dictionary<string, ClaimData> claimData = new Dictionary<string, ClaimData>();    

    public State            state             { get; private set; }

    public int              warScore          { get; set; }
    #region PROPERTIES
    private string  _ID;
    #endregion

    /// <summary>
    /// Builds a test member from the given teams and adds the talent of the non-null wrestlers to
    /// totalTalent. Opponent members get their wrestler levels adjusted with the feud AI level
    /// setting.
    /// </summary>
    public void PopulateTest(AllianceUserData aData, WrestlerItem[][] aWrestlers, bool isOpponentMember)
    {
        data = aData;
        state = State.Available;

        if (data != null)
        {
            if (isOpponentMember == true)
            {
                name = "Evil " + data.Name;
                ID = data.Id + "666";         //These lines of code are temporary to make sure we add some wrinkel and variation between users
            }
            else
            {
                name = data.Name;
                ID = data.Id;
            }

        }
        else
        {
            name = string.Empty;
            ID = string.Empty;
        }
        totalTalent = 0;

        wrestlerTeams = new WrestlerItem[aWrestlers.Length][];

        for( int i=0; i< aWrestlers.Length; i++ )
        {
            wrestlerTeams[i] = new WrestlerItem[aWrestlers[i].Length];

            for( int j=0; j< aWrestlers[i].Length; j++)
            {
                WrestlerItem w = aWrestlers[i][j];
                if (w == null)
                    continue;

                wrestlerTeams[i][j] = w;

                totalTalent += w.Talent;
                if (isOpponentMember)
                {
                    wrestlerTeams[i][j].SetWrestlerLevel(wrestlerTeams[i][j].Level, MiscParams.FactionFeudAILevel);
                }
            }
        }
    }

    /// <summary>
    /// Unlike the other populate methods, this takes totalTalent as given instead of summing it. It
    /// also sets every wrestler's level with the feud AI level setting, whichever side the member
    /// is on.
    /// </summary>
    public void Populate(AllianceUserData aData, List<List<WrestlerItem>> aWrestlers, int total_Talent, string lineupID)
    {
        data = aData;
        state = State.Available;
        this.lineupID = lineupID;

        if (data != null)
        {
            name = data.Name;
            ID = data.Id;
        }
        else
        {
            name = string.Empty;
            ID = string.Empty;
        }

        wrestlerTeams = new WrestlerItem[aWrestlers.Count][];

        for (int i = 0; i < aWrestlers.Count; i++)
        {
            wrestlerTeams[i] = new WrestlerItem[aWrestlers[i].Count];

            for (int j = 0; j < aWrestlers[i].Count; j++)
            {
                WrestlerItem w = aWrestlers[i][j];
                if (w == null)
                    continue;

                wrestlerTeams[i][j] = w;

                w.SetWrestlerLevel(w.Level, MiscParams.FactionFeudAILevel);
            }
        }
        totalTalent = total_Talent;
    }

    /// <summary>
    /// Server populate path. Team IDs are stored in the same order as the teams, and these IDs
    /// later drive claims and team lookups. ID is set before the wrestler loop because that loop
    /// branches on isPlayer.
    /// </summary>
    public void Populate(AllianceUserData aData, List<List<WrestlerItem>> aWrestlers, List<string> teamIds)
    {
        data = aData;
        state = State.Available;
        this.teamIds = teamIds.ToArray();

        if (data != null)
        {
            name = data.Name;
            ID = data.Id;
        }
        else
        {
            name = "FactionDataNull";
            ID = string.Empty;
        }

        if (aWrestlers != null)
        {
            wrestlerTeams = new WrestlerItem[aWrestlers.Count][];

            for (int i = 0; i < aWrestlers.Count; i++)
            {
                wrestlerTeams[i] = new WrestlerItem[aWrestlers[i].Count];

                for (int j = 0; j < aWrestlers[i].Count; j++)
                {
                    WrestlerItem w = aWrestlers[i][j];
                    if (w == null)
                    {
                        continue;
                    }

                    wrestlerTeams[i][j] = w;

                    // For the local player, the slot uses the wrestler from the player's own save
                    // data with the same form ID, and keeps the received copy only if the save has
                    // none.
                    if (isPlayer)
                    {
                        wrestlerTeams[i][j] = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestler(w.Form.ID);
                        if (wrestlerTeams[i][j] == null)
                        {
                            wrestlerTeams[i][j] = w;
                        }
                    }
                    else
                    {
                        wrestlerTeams[i][j] = w;
                    }

                    if (wrestlerTeams[i][j] != null)
                    {
                        wrestlerTeams[i][j].SetWrestlerLevel(wrestlerTeams[i][j].Level, MiscParams.FactionFeudAILevel);
                    }
                }
            }
        }

        // Talent is recomputed here from the final slots, including any wrestlers swapped in from
        // save data.
        RefreshTotalTalent();
    }

    /// <summary>
    /// Creates teams of the given sizes with all slots null and zero talent.
    /// </summary>
    public void PopulateEmpty(AllianceUserData aData, int[] teamSizes)
    {
        data = aData;
        state = State.Available;

        if (data != null)
        {
            name = data.Name;
            ID = data.Id;
        }
        else
        {
            name = string.Empty;
            ID = string.Empty;
        }

        wrestlerTeams = new WrestlerItem[teamSizes.Length][];

        for (int i = 0; i < teamSizes.Length; i++)
        {
            wrestlerTeams[i] = new WrestlerItem[teamSizes[i]];
        }

        totalTalent = 0;
    }

    public int GetRank()
    {
        if (data != null)
        {
            return data.Rank;
        }
        return 0;
    }

    public int GetLevel()
    {
        if (data != null)
        {
            return data.PlayerLevel;
        }
        return 0; 
    }

    public string GetRole()
    {
        if (data != null)
        {
            return data.Role;
        }
        return string.Empty;
    }

    public string GetLastOnline()
    {
		if (data != null)
		{
			return data.GetLastOnlineText();
		}
        return string.Empty;
    }

    /// <summary>
    /// Only wrestlers with a non-null Form are counted. GetTotalTalent, by contrast, adds every
    /// non-null wrestler.
    /// </summary>
    public int GetTotalWrestlerCount()
    {
        if (wrestlerTeams == null)
        {
            return 0;
        }
        int count = 0;
        foreach (var team in wrestlerTeams)
        {
            foreach (var w in team)
            {
                if (w != null && w.Form != null)
                {
                    count++;
                }
            }
        }
        return count;
    }

    public int GetTotalTalent()
    {
        if (wrestlerTeams == null)
        {
            return 0;
        }
        int total = 0;
        foreach (var team in wrestlerTeams)
        {
            foreach (var w in team)
            {
                if (w != null)
                {
                    total += w.Talent;
                }
            }
        }
        return total;
    }

    public void RefreshTotalTalent()
    {
        totalTalent = GetTotalTalent();
    }

    /// <summary>
    /// Cycles through this member's wrestlers across all teams, flattened in order, skipping nulls
    /// and feud-defeated wrestlers, and wraps around at the ends. For example, with [A defeated, B,
    /// C, D] and C current, next gives D and previous gives B. With D current, next wraps to B.
    /// Returns null when no wrestler is available.
    /// </summary>
    public WrestlerItem GetNextPrevAvailableWrestler(WrestlerItem currentWrestler, bool isNext)
    {
        List<WrestlerItem> allwrestlers = new List<WrestlerItem>();

        if (wrestlerTeams != null)
        {
            foreach (var team in wrestlerTeams)
            {
                foreach (var w in team)
                {
                    allwrestlers.Add(w);
                }
            }
        }
        var wrestlersList = allwrestlers.ToArray();

        int startIndex = -1;
        if (currentWrestler != null)
        {
            for (int i = 0; i < wrestlersList.Length; i++)
            {
                if (wrestlersList[i] != null && wrestlersList[i].Form.ID == currentWrestler.Form.ID)
                {
                    startIndex = i;
                    break;
                }
            }
        }

        // An unknown or null current wrestler starts from the far end. Next then finds nothing
        // after the last index and wraps to the first available, while previous finds nothing
        // before index 0 and wraps to the last available.
        if (startIndex == -1)
        {
            startIndex = isNext ? wrestlersList.Length - 1 : 0;
        }

        int nextAvailableIndex = -1;
        int firstAvailableIndex = -1;
        int lastAvailableIndex = -1;
        for (int i = 0; i < wrestlersList.Length; i++)
        {
            if (wrestlersList[i] != null && !wrestlersList[i].isDefeatedFF())
            {
                if (firstAvailableIndex == -1)
                {
                    firstAvailableIndex = i;
                }
                lastAvailableIndex = i;

                if (isNext && i > startIndex && nextAvailableIndex == -1)
                {
                    nextAvailableIndex = i;
                }
                // No check for an earlier match is needed here, because the scan runs upward and
                // keeps overwriting. That leaves the closest available index below the start.
                if (!isNext && i < startIndex)
                {
                    nextAvailableIndex = i;
                }
            }
        }

        if (isNext && nextAvailableIndex == -1) nextAvailableIndex = firstAvailableIndex;
        if (!isNext && nextAvailableIndex == -1) nextAvailableIndex = lastAvailableIndex;

        if (nextAvailableIndex == -1)
        {
            return null;
        }

        return wrestlersList[nextAvailableIndex];
    }

    /// <summary>
    /// Rebuilds claims from the server for each of this member's teams, adding only those marked
    /// claimed. It also sets wrestler HP for members other than the local player. teamIds must be
    /// distinct, since Dictionary.Add throws on a repeated key.
    /// </summary>
    public void UpdateMemberProgress(Dictionary<string, object> memberClaimData, Dictionary<string, object> memberWrestlerData, bool isOpponent)
    {
        // Clearing first means a team missing from the new data ends up unclaimed.
        claimData.Clear();
        for (int i = 0; i < teamIds.Length; ++i)
        {
            string id = teamIds[i];
            
            if (memberClaimData != null && memberClaimData.ContainsKey(id))
            {
                var teamClaimData = TFUtils.LoadDict(memberClaimData, id);
                if (teamClaimData != null)
                {
                    bool isClaimed = TFUtils.LoadBool(teamClaimData, "claimed", false);
                    if (isClaimed)
                    {
                        string claimedID = TFUtils.LoadString(teamClaimData, "claimed_by");
						string claimedID2 = TFUtils.LoadString(teamClaimData, "claimed_with");
                        claimData.Add(id, new ClaimData(claimedID, claimedID2));
                    }
                }
            }

            if (memberWrestlerData != null && !isPlayer)
            {
                var wrestlerTeam = GetWrestlerTeamById(id);
                for(int j=0; j<wrestlerTeam.Length; j++)
                {
                    var w = wrestlerTeam[j];
                    
                    if (w == null || !memberWrestlerData.ContainsKey(w.Form.ID))
                        continue;

                    Dictionary<string, object> wData = new Dictionary<string, object>();
                    wData = TFUtils.LoadDict(memberWrestlerData, w.Form.ID);

                    // For opponents, health_pct is read as a fraction of base HP, so 0.5 with
                    // HP_BASE 200 gives 100. Convert.ToInt32 rounds to the nearest integer, with
                    // halves going to the even number. For our own side, the same key is read as
                    // an absolute HP value.
                    if (isOpponent)
                    {      
                        float damage_pct = TFUtils.LoadFloat(wData, "health_pct", 1f);
                        w.SetCurrentHP(System.Convert.ToInt32(damage_pct * w.HP_BASE));
                    }
                    else
                    {
                        int hp = TFUtils.LoadInt(wData, "health_pct", 0);
                        w.SetCurrentHP(hp);
                    }                    
                }
            }
        }
    }

    /// <summary>
    /// Adds the claim or replaces any existing claim on the team. Each team holds at most one
    /// claim.
    /// </summary>
    public void Claim(string teamId, string claimMemberId, string claimTeamId)
    {
        var newClaimData = new ClaimData(claimMemberId, claimTeamId);

        if (claimData.ContainsKey(teamId))
        {
            claimData[teamId] = newClaimData;
        }
        else
        {
            claimData.Add(teamId, newClaimData);
        }
    }    

    /// <summary>
    /// Removing an unclaimed team does nothing.
    /// </summary>
    public void Unclaim(string teamId)
    {
        claimData.Remove(teamId);
    }

    public string GetClaimedTeamIdByMemberId(string claimingMemberId)
    {
        foreach (var pair in claimData)
        {
            ClaimData claim = pair.Value;
            if (claim.memberId == claimingMemberId)
                return pair.Key;
        }

        return null;
    }

    public string GetClaimedTeamIdByTeamId(string claimingTeamId)
    {
        foreach (var pair in claimData)
        {
            ClaimData claim = pair.Value;
            if (claim.teamId == claimingTeamId)
                return pair.Key;
        }

        return null;
    }

    /// <summary>
    /// True while at least one team has no claim. A member with no teams gives false.
    /// </summary>
    public bool CanBeClaimed()
    {
        foreach (string id in teamIds)
        {
            if (!claimData.ContainsKey(id))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns null for an index outside teamIds and for a team with no claim.
    /// </summary>
    public ClaimData GetClaim(int index)
    {
        if (index < 0 || teamIds.Length <= index)
            return null;

        string id = teamIds[index];

        ClaimData claim = null;
        return claimData.TryGetValue(id, out claim) ? claim : null;
    }

    public bool IsClaimed(int index)
    {
        return GetClaim(index) != null;
    }

    public bool IsClaimed()
    {
        for (int i = 0; i < teamIds.Length; i++)
        {
            if (IsClaimed(i))
                return true;
        }
        return false;
    }

    /// <summary>
    /// MemberwiseClone copies only references, so the copy shares claimData, wrestlerTeams and
    /// teamIds with the original. A Claim on either one shows in both.
    /// </summary>
    public FactionFeudMember ShallowCopy()
    {
        return (FactionFeudMember)this.MemberwiseClone();
    }

    /// <summary>
    /// An index out of range gives 0, so IsDefeated with a bad index reports true.
    /// </summary>
    public int GetUninjuredWrestlerCount(int teamIndex)
    {
        if(wrestlerTeams == null || teamIndex<0 || wrestlerTeams.Length <= teamIndex)
            return 0;

        int wrestlerCount = 0;
        WrestlerItem[] teamWrestlers = wrestlerTeams[teamIndex];
        foreach(WrestlerItem wrestler in teamWrestlers)
        {
            if(wrestler != null && !wrestler.isDefeatedFF())
                wrestlerCount ++;
        }

        return wrestlerCount;
    }

    public int GetUninjuredWrestlerCount()
    {
        if(wrestlerTeams == null)
            return 0;

        int wrestlerCount =0;
        for(int i=0; i<wrestlerTeams.Length; i++)
        {
            wrestlerCount += GetUninjuredWrestlerCount(i);
        }
        return wrestlerCount;
    }

    public bool IsDefeated()
    {
        return GetUninjuredWrestlerCount() == 0;
    }

    public bool IsDefeated(int teamIndex)
    {
        return GetUninjuredWrestlerCount(teamIndex) == 0;
    }

    public bool ContainWrestler(string wrestlerId)
    {
        return Find(wrestlerId) != null;
    }

    /// <summary>
    /// Returns the first non-null wrestler whose form ID matches, searching team by team.
    /// </summary>
    public WrestlerItem Find(string wrestlerId)
    {
        if(wrestlerTeams == null)
            return null;

        foreach (WrestlerItem[] team in wrestlerTeams)
        {
            foreach (WrestlerItem wrestler in team)
            {
                if(wrestler != null && wrestler.Form.ID == wrestlerId)
                {
                    return wrestler;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Null slots are kept, so the list positions line up with the flattened team slots.
    /// </summary>
    public List<WrestlerItem> GetWrestlersAsList()
    {
        List<WrestlerItem> wrestlers = new List<WrestlerItem>();
        if (wrestlerTeams != null)
        {
            foreach (WrestlerItem[] team in wrestlerTeams)
            {
                foreach (WrestlerItem wrestler in team)
                {
                    wrestlers.Add(wrestler);
                }
            }
        }
        return wrestlers;
    }

    /// <summary>
    /// Has the same shape as wrestlerTeams, with an empty string for each null slot.
    /// </summary>
    public string[][] GetWrestlerTeamIds()
    {
        string[][] wrestlerIds = new string[wrestlerTeams.Length][];
        for(int m=0; m<wrestlerTeams.Length; m++)
        {
            wrestlerIds[m] = new string[wrestlerTeams[m].Length];
            for(int w=0; w<wrestlerTeams[m].Length; w++)
            {
                wrestlerIds[m][w] = wrestlerTeams[m][w] == null ? string.Empty : wrestlerTeams[m][w].Form.ID; 
            }
        }
        return wrestlerIds;
    }

    public int GetWrestlerTeamIndexByTeamId(string teamId)
    {
        for(int i=0; i<teamIds.Length; i++)
        {
            if(teamIds[i] == teamId)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Depends on teamIds and wrestlerTeams being parallel. Returns null when the team ID is
    /// unknown.
    /// </summary>
    public WrestlerItem[] GetWrestlerTeamById(string teamId)
    {
        int index = GetWrestlerTeamIndexByTeamId(teamId);
        return index < 0 ? null : wrestlerTeams[index];
    }

    public List<WrestlerItem> GetDamagedWrestlers()
    {
        List<WrestlerItem> damagedWrestlers = new List<WrestlerItem>();
        if (wrestlerTeams != null)
        {
            foreach (WrestlerItem[] team in wrestlerTeams)
            {
                foreach (WrestlerItem wrestler in team)
                {
                    // A wrestler counts as damaged when its current HP is below its HP value.
                    if (wrestler != null && wrestler.GetCurrentHP() < wrestler.HP)
                    {
                        damagedWrestlers.Add(wrestler);
                    }
                }
            }
        }
        return damagedWrestlers;
    }

    /// <summary>
    /// Replaces each wrestler with the save-data wrestler from the same group whenever that
    /// wrestler's form ID differs. The replacement's level is set with the feud AI setting, and
    /// talent is then recomputed from the new slots.
    /// </summary>
    public void RefreshPlayerWrestlers()
    {
        foreach (WrestlerItem[] team in wrestlerTeams)
        {
            for (int i=0; i<team.Length; i++)
            {
                WrestlerItem w = team[i];
                if (w != null)
                {
                    WrestlerItem updatedVersion = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestlerBySSGroupID(w.Form.GroupID);
                    if (updatedVersion != null && w.Form.ID != updatedVersion.Form.ID)
                    {
                        team[i] = updatedVersion;
                        updatedVersion.SetWrestlerLevel(updatedVersion.Level, MiscParams.FactionFeudAILevel);
                    }
                }
            }
        }

        RefreshTotalTalent();
    }

    /// <summary>
    /// Records who claimed a team: memberId is read from claimed_by and teamId from claimed_with.
    /// </summary>
    public class ClaimData : System.ICloneable
    {
        public string memberId;
        public string teamId;

        public ClaimData(string memberId, string teamId)
        {
            this.memberId = memberId;
            this.teamId = teamId;
        }

        /// <summary>
        /// Builds a new ClaimData with the same two strings, so changing the clone's fields leaves
        /// the original unchanged.
        /// </summary>
        public object Clone()
        {
            return new ClaimData(memberId, teamId);
        }
    }

    /// <summary>
    /// Every populate method sets State.Available.
    /// </summary>
    public enum State
    {
        Available,
        Ready,
        Selected
    }
}
