/// <summary>
/// The screen a superstar panel was opened from.
/// </summary>
public enum PanelFromEnum
{
    PVE,
    PVP_DefensiveSS,
    PVP_OffensiveSS,
}
