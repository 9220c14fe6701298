// WPOpponentData.cs

using MisaFen;

/// <summary>
/// Id and level pair used for an opponent wrestler's badges and cards.
/// </summary>
public class WPOpponentItemInfo
{
    public string ID;
    public int level;
}

/// <summary>
/// Snapshot of one opponent wrestler's build, including its gear, trainers, skin and item.
/// </summary>
public class WPOpponentWrestlerData
{
    public string ID;
    public int level;
    public WPOpponentItemInfo[] badges;
    public WPOpponentItemInfo[] cards;
    public bool[] gearSlots;
    public int gearLevel;
    public Trainer[] trainers;
    public string skinVisualID;
    public int skinBoostCount;

    public WrestlerItem wrestlerItem;
}

/// <summary>
/// Opponent summary: identity, league, talent, elo, two rank point deltas and the wrestler
/// snapshots.
/// </summary>
public class WPOpponentData
{
    public string  ID;
    public string  playerName;
    public int     numWrestlers;
    public string  currentLeagueName;
    public int     talent;
    public int     rankpointWinDelta;
    public int     rankpointLoseDelta;
    public int     elo;
    public WPOpponentWrestlerData[] wrestlerData;
}
