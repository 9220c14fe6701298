/// <summary>
/// Bonus a quest grants.
/// </summary>
public enum QuestBonusType
{
    None,
}
