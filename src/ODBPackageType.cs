/// <summary>
/// Kinds of on-demand asset bundle packages.
/// </summary>
public enum ODBPackageType
{
    COMMON,
    LEAFNODE,
    CHARACTER,
    CHARACTER_PROP,
    SKIN_VARIANT,
    ROSTER,
    STRIKE,
    ABILITY,
    GENERIC_ANIM,
    VICTORY,
    MAP,
    BATTLEBG,
    FONT_ASSET,
}
