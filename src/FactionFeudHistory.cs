/*
 * Holds the results of one faction feud as two Sides, the player's alliance and the opponent. Each
 * side has win, injury and cleared-team counts and one row per member. PopulateSide creates a side
 * on first use and then overwrites its counts. PopulateTest fills both sides with random numbers
 * from the player's alliance, then fills the members. That order matters because
 * PopulateMembersTest only attaches members to a side that already exists.
 */
using MisaFen;
using UnityEngine;

public  class FactionFeudHistory
{
    public System.DateTime endTime { get; private set; }

    private Side AllianceSide;
    private Side OpponentSide;

    public FactionFeudHistory()
    {

    }

    public void PopulateTest()
    {
        AllianceData pData = AllianceManager.Instance.PlayerAlliance;

        PopulateSide(pData, Random.Range(5, 20), Random.Range(5, 20), Random.Range(5, 20), false);
        PopulateSide(pData, Random.Range(5, 20), Random.Range(5, 20), Random.Range(5, 20), true);

        PopulateMembersTest(false);
        PopulateMembersTest(true);
    }

    /// <summary>
    /// Builds one Member per member ID of the player's alliance and adds the prefix "Evil " to
    /// names on the opponent side. The integer Random.Range leaves out its upper bound, so
    /// Range(100, 3000) gives 100 to 2999.
    /// </summary>
    public void PopulateMembersTest(bool isOpponent)
    {
        AllianceData pData = AllianceManager.Instance.PlayerAlliance;
        Member[] members = new Member[pData.MemberCount];

        for (int i = 0; i < pData.MemberCount; ++i)
        {
            AllianceUserData aUData = AllianceManager.Instance.GetAllianceUserData(pData.MemberIds[i]);
            Member m = new Member();
            m.playerName = aUData.Name;
            if(isOpponent)
                m.playerName = "Evil " + m.playerName;
            m.teamTalent = Random.Range(100, 3000);
            m.wrestlerCount = Random.Range(1, 12);
            m.wrestlerInjuredCount = Random.Range(1, m.wrestlerCount);
            m.wrestlerCount = Random.Range(10,200);
            members[i] = m;
        }
        if (!isOpponent && AllianceSide != null)
        {
            AllianceSide.members = members;
        }
        else if (isOpponent && OpponentSide != null)
        {
            OpponentSide.members = members;
        }
    }

    public void PopulateSide(AllianceData aData, int wCount, int iCount, int tCleared, bool isOpponent)
    {
        if (!isOpponent)
        {
            if (AllianceSide == null)
                AllianceSide = new Side();

            AllianceSide.allianceData = aData;
            AllianceSide.winCount = wCount;
            AllianceSide.injureCount = iCount;
            AllianceSide.teamsCleared = tCleared;
        }
        else
        {
            if (OpponentSide == null)
                OpponentSide = new Side();

            OpponentSide.allianceData = aData;
            OpponentSide.winCount = wCount;
            OpponentSide.injureCount = iCount;
            OpponentSide.teamsCleared = tCleared;
        }
    }

    public class Side
    {
        public AllianceData allianceData;
        public int winCount;
        public int injureCount;
        public int teamsCleared;
        public int scoreWon;

        public Member[] members;
    }

    /// <summary>
    /// A struct, so each array slot holds its own copy of these values.
    /// </summary>
    public struct Member
    {
        public string playerName;
        public int teamTalent;
        public int wrestlerCount;
        public int wrestlerInjuredCount;
        public int scoreWon;
    }
}
