/// <summary>
/// Display modes for a reward tile; Currency is 0, the default.
/// </summary>
public enum RewardTileMode
{
    Currency,
    Looted,
    PrepDisplay,
    LootGemCounter,
    PostMatchRankPoint,
    PostMatchFamePoint,
    DisplayOnly
}
