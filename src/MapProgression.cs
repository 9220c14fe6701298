/// <summary>
/// Progress state of a map node or league.
/// </summary>
public enum MapProgression
{
    Locked,
    Unlocked,
    UnlockedCantPlay,
    Open,
    Completed,
}
