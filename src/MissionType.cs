/// <summary>
/// What a mission counts.
/// </summary>
public enum MissionType
{
    Victory,
    Loot,
    UseItem,
    ExpendItem,
    ObtainItem,
    Enhance,
    SS_Levelup,
    Moves,
    Moves_Levelup,
    Posters,
    Talent,
    Rarity,
    FactionJoin,
    FactionBeg,
    FactionHelp,
}
