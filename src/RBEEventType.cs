/// <summary>
/// Kinds of RBE event; Individual is 0, the default value.
/// </summary>
public enum RBEEventType
{
    Individual,
    Faction,
    FTUE_Achievement,
    Achievement,
    Mission
}
