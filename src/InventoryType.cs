/// <summary>
/// Inventory categories. Values run from 0 without gaps: the category dropdown index is cast back to this type.
/// </summary>
public enum InventoryType
{
    Loot = 0,
    Stratagems = 1,
    ResearchTokens = 2,
    Firmware = 3,
    Shards = 4,
}
