/// <summary>
/// Where a gacha sequence was started from.
/// </summary>
public enum GachaModeEnum
{
    None,
    Gacha,
    PostMatch,
}
