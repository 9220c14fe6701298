/// <summary>
/// Map template slot per difficulty (mapTemplate_0.._2 in LeagueManager).
/// </summary>
public enum MapNodeDifficulty
{
    Easy = 0,
    Normal = 1,
    Hard = 2,
}
