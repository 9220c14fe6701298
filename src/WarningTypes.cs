/// <summary>
/// Index into WPPlayerData.DisableWarnings.
/// </summary>
public enum WarningTypes
{
    CONSUMABLE = PlayerData.DisableWarningType.Consumable,
}
