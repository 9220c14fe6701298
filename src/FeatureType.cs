/// <summary>
/// Kind of feature a featured gacha entry advertises; parsed by name from data.
/// </summary>
public enum FeatureType
{
    MOVE,
    TRAINER_SKILL,
    GEM,
    SS_LINK,
    LT_BOOST,
    HP,
    TALENT,
    CLASS,
    ERA,
}
