/// <summary>
/// Kind of reward tile shown in gacha loot tables.
/// </summary>
public enum GachaRewardType
{
    Wrestler,
    Skin,
    Shard,
    Gear,
    Firmware,
    ResearchToken,
    GrabBag,
    HardCurrency,
    SoftCurrency,
    HealthPack,
    GachaToken,
    JumpHawk,
}
