/// <summary>
/// How often a gacha bonus recurs.
/// </summary>
public enum GachaBonusRecurrenceType
{
}
