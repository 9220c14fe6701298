// WPTournamentPlayerData.cs

using MisaFen;

/// <summary>
/// Plain data holder for a player's tournament standing, covering battles, wins, streak, fame, rank
/// points, rank and cooldown.
/// </summary>
public class WPTournamentPlayerData
{
    public string  playerName;
    public string  leagueID;
    public int     battles;
    public int     attackWins;
    public int     defenseWins;
    public int     winStreak;
    public int     winStreakResetTime;
    public int     fame;
    public int     fameLastMilestone;
    public int     rankpoint;
    public int     currentRank;
    public int     pvpCooldownTime;
}
