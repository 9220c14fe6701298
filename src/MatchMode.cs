/// <summary>
/// Kind of match the player is in or preparing for (GameStateData.GetMatchMode); ALL stands for
/// no particular mode.
/// </summary>
public enum MatchMode
{
    PVE,
    PVP,
    FC,
    FF,
    ALL
}
