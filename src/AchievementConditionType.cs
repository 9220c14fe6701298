/// <summary>
/// What an achievement counts; parsed by name from data.
/// </summary>
public enum AchievementConditionType
{
    None,
    Login,
    Currency,
    LeagueProgress,
    Roster_Size,
    Join_Alliance,
    Heal_Help,
    Daily_Heal_Help,
    Win_PVP,
    Win_PVE,
    Daily_Win_PVE,
}
