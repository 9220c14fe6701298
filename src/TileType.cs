/// <summary>
/// Kind of tile in a gacha/boost list.
/// </summary>
public enum TileType
{
    Boosts,
}
