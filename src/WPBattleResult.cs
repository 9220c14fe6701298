// WPBattleResult.cs


public class WPBattleResult
{
    /// <summary>
    /// True for a win, false for a loss.
    /// </summary>
    public bool     winorlose;  // False is lose
    public int      starCount;  // Number of stars earned
    public int      pinCount;   // In TP3, indicate performer only. In TP1/TP2, cumulative pin count
    public int      pinnedCount;
}

public class WPBattleReward
{
    public int      winstreak;
    /// <summary>
    /// Reset time of the win streak, in the server's units.
    /// </summary>
    public int      winstreakresettime;
    public int      famepointdelta;
    public int      famepoint;
    public int      rankpointdelta;
    public int      rankpoint;
    public int      rankpointdeltaopponent;
    public int      rankpointopponent;
    public int      xp;
}
