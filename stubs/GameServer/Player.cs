// Stand-in for the game's server: one player's account and game state, kept by the server.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// One player's account and state. Wrestlers are kept in the form the client's WrestlerItem
    /// reads (ID, UniqueID, Xp, InnateCards [{ID, Level}], Loadout, GearLevel, GearSlots, ...).
    /// </summary>
    public class Player
    {
        public string Id;
        public string Name;
        public string MultiplayerName;
        public string Session;
        public long SessionTime;
        public long CreatedAt;
        /// <summary>The client's own save (SetClientData), returned at login; null until set.</summary>
        public string ClientData;
        public int RankXP;
        public Dictionary<string, int> Currencies = new Dictionary<string, int>();
        /// <summary>Currency id to the Unix time its regeneration last counted from.</summary>
        public Dictionary<string, long> RegenTimers = new Dictionary<string, long>();
        public Dictionary<string, int> Posters = new Dictionary<string, int>();
        public List<JsonObject> Wrestlers = new List<JsonObject>();
        public int NextUniqueId = 1;
        /// <summary>In the form GET_PVE_PROGRESS carries: { "books": { book: { "difficulties": ... } } }.</summary>
        public JsonObject PveProgress = new JsonObject { ["books"] = new JsonObject() };
        public string LastActiveQuest;
        /// <summary>The PVE/PVP match started and not yet ended: its match type, quest and wrestlers.</summary>
        public JsonObject OpenMatch;
        public int DailyRewardDay;
        public long DailyRewardLastClaim;
        public int PvpBattles;
        public int PvpAttackWins;
        public int PvpWinStreak;
        public int PvpElo = 1000;
        public int PvpFame;
        /// <summary>The FamePointRequired of the last fame milestone the player's fame has passed (its reward mailed).</summary>
        public int PvpLastMilestoneFame;
        public long PvpCooldownUntil;
        public bool PvpJoined;
        public string PvpDefensiveLoadout = string.Empty;
        public int PvpTotalTalent;
        public List<JsonObject> BattleLog = new List<JsonObject>();
        public List<JsonObject> Mail = new List<JsonObject>();
        /// <summary>Rules-based event id to point type to completions counted.</summary>
        public Dictionary<string, Dictionary<string, int>> RbePoints = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>Rules-based event id to the IDs of its milestones claimed.</summary>
        public Dictionary<string, List<int>> RbeClaimed = new Dictionary<string, List<int>>();
        /// <summary>Fight card id to the times the player joined it.</summary>
        public Dictionary<string, int> FightCardJoins = new Dictionary<string, int>();
        /// <summary>Fight card id to the quests won since the last join (their reward granted).</summary>
        public Dictionary<string, List<string>> FightCardWins = new Dictionary<string, List<string>>();
        /// <summary>Fight card id to the talent of the wrestlers the player last joined it with.</summary>
        public Dictionary<string, int> FightCardTalent = new Dictionary<string, int>();
        public string AllianceId;
        /// <summary>Help pips held (a help sent to a faction member's heal request takes one) as last counted, and the Unix time the next one counts from.</summary>
        public int PipCount = Calls.PIP_MAX;
        public long PipCountedFrom;
        /// <summary>The running cash contract { contract_id, start_time, last_claimed, bags_claimed }; null when none.</summary>
        public JsonObject CashContract;
        /// <summary>Offer id to the player's state of it { SeenTime, IsClicked } (StoreOffersState).</summary>
        public Dictionary<string, JsonObject> OfferStates = new Dictionary<string, JsonObject>();
        /// <summary>Offer id to the times the player bought it (VerifyAndAwardPurchase).</summary>
        public Dictionary<string, int> OffersBought = new Dictionary<string, int>();
        public List<JsonObject> Notifications = new List<JsonObject>();
        /// <summary>The ban answered at login: its type (the client's WPPlayerData.BanType number, -1 none, 0 the whole game), end (Unix ms, 0 for good) and reason.</summary>
        public int BanType = -1;
        public long BanUntil;
        public string BanReason = string.Empty;
    }
}
