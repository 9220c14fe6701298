/// <summary>
/// Index into WPPlayerData.DisableWarnings.
/// </summary>
public enum WarningTypes
{
    CONSUMABLE = (int)WPPlayerData.DisableWarningType.Consumable,
}
