/// <summary>
/// RBEBoardType and RBEPanelMode share names and values: Milestone 0, Leaderboard 1.
/// </summary>
public enum RBEBoardType
{
    Milestone,
    Leaderboard
}

public enum RBEPanelMode
{
    Milestone,
    Leaderboard
}

public enum RBEPointMethodType
{
    Primary,
    Bonus
}
