/// <summary>
/// Quest difficulty; the value is the difficulty index (0 = default) used by QuestDataManager.
/// </summary>
public enum QUEST_DIFFICULTY_TYPE
{
    DEFAULT = 0,
}
