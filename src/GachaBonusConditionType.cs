/// <summary>
/// Condition of a gacha bonus.
/// </summary>
public enum GachaBonusConditionType
{
}
