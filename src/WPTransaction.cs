/// <summary>
/// Game transaction constants. Difficulty is the quest difficulty index that
/// QuestDataManager.GetDataWithDifficulty keys its tables by ("0" is the default table).
/// </summary>
public class WPTransaction
{
    public enum Difficulty
    {
        Easy = 0
    }
}
