/*
 * Scroller row data holding one faction as AllianceData or a leaderboard entry.
 */
using UnityEngine;

public class FactionFeudLeaderboardFactionTileCell : ScrollerDataBase {

    public AllianceData Entry;
    public FactionFeudLeaderboardEntryData FF_Entry;
}
