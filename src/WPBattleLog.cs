// WPBattleLog.cs

using System;
using System.Collections.Generic;


public class WPBattleLog
{
	/// <summary>
	/// The entry list stays null until the first AddEntry, so callers must handle null Entries.
	/// </summary>
	public WPBattleLog ()
	{
	}

    public void AddEntry( WPBattleLogEntry entry )
    {
        if( Entries == null ) Entries = new List<WPBattleLogEntry>();
            
        Entries.Add(entry);
    }

    public List<WPBattleLogEntry> Entries { get; private set; }
}

public class WPBattleLogEntry
{
    public string revengeId;           // The id used to revenge
    public WPOpponentData opponent;    // The opponent snapshot
    public int opponentrankpoint;      // The opponent rankpoint at the battle
    public bool defender;              // Am I the defender?
    public bool win;                   // Did I won
    /// <summary>
    /// Signed change applied to the player's rank points by this match.
    /// </summary>
    public int rankpointdelta;         // The match rankpoint delta from UE
    public int pincount;               // The number of pin
    public int pinnedcount;            // The number of pinned
    public DateTime battleTime;        // The timestamp of the battle
    public int elosnapshot;            // The opponent ELO at battle time
    public string currentLeagueName;   // The opponent league at battle time
    public int totalplayertalent;      // The team talent of the player at battle time
    /// <summary>
    /// Wrestler ids; only set by payloads that include the wrestler item.
    /// </summary>
    public string[] wrestlers;         // 1.x.x Protocol version with wrestler item
}
