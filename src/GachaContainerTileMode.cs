/// <summary>
/// Where a gacha container tile is shown.
/// </summary>
public enum GachaContainerTileMode
{
    PostMatch,
    NewGachaTray,
}
