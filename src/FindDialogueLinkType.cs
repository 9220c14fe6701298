/// <summary>
/// Where a "find item" dialogue link leads.
/// </summary>
public enum FindDialogueLinkType
{
    PVE,
    RBE,
    Mission,
    DailyReward,
    Store,
    Loot,
}
