/// <summary>
/// When an achievement's progress starts over; parsed by name from data.
/// </summary>
public enum AchievementResetType
{
    Never,
    Daily,
}
