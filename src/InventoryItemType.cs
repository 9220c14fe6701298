/// <summary>
/// Kind of item an inventory entry or reward holds.
/// </summary>
public enum InventoryItemType
{
    Empty,
    Currency,
    Poster,
    Skin,
    Badge,
    LootGem,
}
