/// <summary>
/// Where an achievement is reported; parsed by name from data.
/// </summary>
public enum AchievementCategoryType
{
    OSAchievement,
}
