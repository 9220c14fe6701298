/// <summary>
/// Where a consumable tile is shown.
/// </summary>
public enum ConsumableTileMode
{
    EquipSlot,
    Battle,
    BattleHud,
    PrepDisplay,
    PrepInventory,
}
