/// <summary>
/// Game modes a boost applies to; parsed by name from BoostData.EventAffected.
/// </summary>
public enum Boost_Event_Type
{
    All,
    Both,
    PVE,
    PVP,
    FF,
}
