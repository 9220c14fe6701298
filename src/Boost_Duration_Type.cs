/// <summary>
/// How long a boost lasts; parsed by name from BoostData.DurationType.
/// </summary>
public enum Boost_Duration_Type
{
    OneTime,
    TimeLimited,
    FightCard,
}
