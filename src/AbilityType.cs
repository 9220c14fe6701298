/// <summary>
/// Kinds of a superstar move, combined as flags (a move can be a finisher and defensive at once).
/// </summary>
[System.Flags]
public enum AbilityType
{
    None = 0,
    Finisher = 1,
    Submission = 2,
    Defensive = 4,
}
