/// <summary>
/// Chat channels; the value indexes ChatChannelManager.channels (global, faction, faction feud).
/// </summary>
public enum ChatChannelType
{
    GLOBAL = 0,
    FACTION = 1,
    FACTION_FEUD = 2,
    Faction = FACTION,
}
