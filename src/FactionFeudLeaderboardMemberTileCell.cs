/*
 * Scroller row data holding one member as FactionFeudMember or a leaderboard entry.
 */
using UnityEngine;

public class FactionFeudLeaderboardMemberTileCell : ScrollerDataBase {

    public FactionFeudMember Entry;
    public FactionFeudLeaderboardMemberEntryData FF_Entry;
}
