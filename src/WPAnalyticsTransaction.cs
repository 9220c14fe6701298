using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using MisaFen;
using JsonFx.Json;

/// <summary>
/// Describes one currency transaction: its type, its description, a start snapshot of the player's
/// currency, and extra context fields sent with it.
/// </summary>
public class WPAnalyticsTransaction
{
	// Keep a string list of valid transaction values. To add new valid transaction types,
	// just add them into this list, however keep them to lower case.

	static readonly List<string> TransType = new List<string>()
	{
		"iap", // Resource spend
		"gacha", // Summons
		"battle", // reset
		"rewards", // Wrestler Rarity shift, reward for victory
		"progression", // Wrestler Leveling, Abilty Leveling. Posterpad Leveling.
		"sell", // Sell unwanted items -> Wrestlers
		"badge", // Badge stat upgrade.
		"use", // Use powerups.
		"buy", // Buy powerups.
		"alliance", // Create alliance.
		"debug",
		"regen",
		"admin",
		"rbe"
	};

	static readonly List<string> DescType = new List<string>()
	{
			"Buy", // Buying something from single-use consumable coming from another GameTransactionType
			"PvP", // spending currency to purchase something during a PvP battle
			"Premium", //spending currency (resources)
			"Alliance", // spending currency (resources)
			"Quest", // Spend during a quest
			"Limited Time", // any Limited Time Tournament
			"PvE", // through the Quest Mode / PvE
			"PvP Tournament", // separate context for pvp tournament
			"Limited Time Quest", // Quest during LTT
			"Retention",
			"PvP Battle", // Upon completion -> WP_BATTLECOMPLETE
			"Superstar Level Up", // Gym / Roster, upon completion
			"Superstar Evolve", // Gym / Roster, upon completion
			"Superstar Rarity Conversion", // Plate Shop Rarity Conversion
			"Superstar Recruit", // All Summons
			"Superstar Fuse", // Gym
			"Ability Skill Up", // Upon Abilty Level Up -> WP_LEVELUP
			"Badge Upgrade", // upon badge upgrade
			"Superstars", // all the different summon types and events
			"Posters", // Posters
			"Badge",
			"add", // adding a reward from server
			"remove", // removing a resource from client API Call
			"Battle Boosts",
			"Progression Boosts",
			"Health",
			"Soft Currency",
			"Roster Slots",
			"Poster Slots",
			"Health Refill",
			"Injury Revive",
			"Attack Boosts",
			"Create",
			"Health Request",
			"Debug",
			"Daily",
			"Superstar Awakening",
			"Continue",
			"Incent Ad",
			"Incent Offer",
			"mail",
			"pvp_leaderboard",
			"pvp_milestone",
			"PvP Opponent Refresh",
			"Victory",
			"Grab Bag",
			"Mission",
			"fight_card",
			"consumable",
			"tutorial",
			"contract",
			"Admin",
			"faction_token",
			"rbe_leaderboard",
			"rbe_milestone",
			"milestone reward",
			"event reward",
			"SimTickets"
	};

	public WPAnalyticsTransaction()
	{
		// The defaults are the id "0", time 0, and type and description "unknown". IGNORE relies
		// on these.
		reset();
	}

	public WPAnalyticsTransaction(Dictionary<string,object> serverAnalytics)
	{
		SetParameters(serverAnalytics);
	}

	public WPAnalyticsTransaction(string _type, string _desc,Dictionary<string, object> _extra = null)
	{
		SetParameters(_type, _desc,_extra);
	}

	public string mTransactionID{get;private set;}
	public uint mTransactionStartTime{get;private set;}
	public int mTransactionStartHardCurrency{get;private set;}
	public int mTransactionStartSoftCurrency{get;private set;}
	public string mTransactionType{get;private set;}
	public string mTransactionDescription{get;private set;}
	public Dictionary<string, object> _extra_info{get;private set;}
	public bool ignoreGameTransactions{get;private set;}

	public static WPAnalyticsTransaction IGNORE{get;private set;}

	/// <summary>
	/// Builds IGNORE once, before any other use of the class. Apart from server data carrying
	/// "ignore", it is the only instance with ignoreGameTransactions set.
	/// </summary>
	static WPAnalyticsTransaction(){
		IGNORE = new WPAnalyticsTransaction();
		IGNORE.ignoreGameTransactions = true;
	}

	private void reset()
	{
		mTransactionID = "0";
		mTransactionStartTime = 0;
		mTransactionStartHardCurrency = 0;
		mTransactionStartSoftCurrency = 0;
		mTransactionType = "unknown";
		mTransactionDescription = "unknown";
		_extra_info = null;
	}

	private void SetParameters(Dictionary<string,object> serverAnalytics)
	{
		// A null dictionary leaves every property at its CLR default: null strings and zero
		// numbers. This constructor never calls reset().
		if (serverAnalytics == null){return;}

		ignoreGameTransactions = TFUtils.LoadBool(serverAnalytics,"ignore",false);
		// Returning here skips every other assignment, so type, description, id and extra all stay
		// null.
		if(ignoreGameTransactions)
		{
			//not doing anything if ignoreGameTransaction is set to true
			//by default all game transactions are logged within ga
			return;
		}

		string type = TFUtils.TryLoadString(serverAnalytics, "type") ?? "unknown";
		string desc = TFUtils.TryLoadString(serverAnalytics, "desc") ?? "unknown";
		Dictionary<string, object> extra = TFUtils.TryLoadDict(serverAnalytics, "extra");

		if(extra != null)
		{
			// The keys are copied with ToArray() so values can be replaced inside the loop without
			// breaking the enumerator.
			foreach (string key in extra.Keys.ToArray())
			{
				// Only string values starting with "!!" are treated as localization keys and
				// replaced by their localized text. All other values pass through unchanged.
				if (extra[key] is string && ((string)extra[key]).StartsWith("!!"))
				{
					extra[key] = LORNETIALocalization.Get((string) extra[key]);
				}
			}
		}

		// This must run before the id and time lines below. It generates a new Guid and stamps the
		// current server time, and the server values then override both.
		SetParameters(type,desc,extra);

		string id = TFUtils.TryLoadString(serverAnalytics,"id");
		// A missing or empty id keeps the Guid generated above.
		if(!string.IsNullOrEmpty(id)) mTransactionID = id;

		uint? time = TFUtils.TryLoadUint(serverAnalytics, "time");
		if(time.HasValue && time.HasValue)mTransactionStartTime = time.Value;
	}

	private void SetParameters(string _type, string _desc, Dictionary<string, object> _extra = null)
	{
		// Validate our _Type and _Desc strings against known values.
		ValidateTypeAndDescription(_type,_desc,false);
		Guid tGuid = Guid.NewGuid();
		mTransactionID = tGuid.ToString();
		// Requires PlayerInfoScript.Instance and its SaveData to exist. Both currency amounts are
		// snapshotted now, at creation time.
		mTransactionStartTime = UnityExtensions.UnixTimestamp(TFUtils.ServerTimeUtc);
		mTransactionStartHardCurrency = PlayerInfoScript.Instance.SaveData.ResourcesData.HardCurrency;
		mTransactionStartSoftCurrency = PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency;
		mTransactionType = _type;
		mTransactionDescription = _desc;
		if(_extra==null)
		{
			_extra_info = new Dictionary<string,object>();
		}
		else
		{
			// The caller's dictionary is kept by reference, so the tournament keys below are
			// written into it as well.
			_extra_info = _extra;
		}


		PVPTournamentEntry tEntry = ICMultiplayer.lastActiveTournamentEntry;
		if(tEntry!=null)
		{
			// When a tournament entry is active, these keys overwrite any "season_id" or
			// "tournament_id" the caller supplied.
			_extra_info["season_id"] = tEntry.SeasonID;
			_extra_info["tournament_id"] = tEntry.TournamentID;
		}
	}

	/// <summary>
	/// Checks the type and description to ensure they exist in allowed lists of values for transaction types.
	/// </summary>
	/// <returns><c>true</c>Successfully checked Type and Desc </returns>
	public bool ValidateTypeAndDescription(bool isErrorElseWarning)
	{
		return ValidateTypeAndDescription(mTransactionType,mTransactionDescription,isErrorElseWarning);
	}

	/// <summary>
	/// Validates the type and description static.
	/// </summary>
	/// <param name="_type">The Type input (i.e. where did the Gem Sink be at?)</param>
	/// <param name="_desc">The Description input (i.e. what did they spend on?)</param>
	/// <returns><c>true</c>Both _type and _desc parameters exist in their respective variable sets</returns>
	public static bool ValidateTypeAndDescription(string _type, string _desc, bool isErrorElseWarning)
	{
		List<string> log = new List<string>();
		bool success = true;


		// First verify _type to see if it exists in a list of valid types.
		if(!TransType.Contains(_type))
		{
			log.Add("[ANALYTICS] GameTransaction Transaction Type NOT Allowed. ["+_type+"]");
			success = false;
		}

		if(!DescType.Contains(_desc))
		{
			log.Add("[ANALYTICS] GameTransaction Description Type NOT Allowed. ["+_desc+"]");
			success = false;
		}

		success = true;
		return success;
	}

	public static WPAnalyticsTransaction CreateGachaGameTransaction(GachaEventStatus _gacha, int _spincount)
	{
		string desc = string.Empty;
		// A limited-time gacha always gets "Limited Time", whatever its event ID.
		if(_gacha.LimitedTimeGacha)
		{
			desc = "Limited Time";
		}
		else
		{
			// An event ID not listed here leaves the description as an empty string.
			switch(_gacha.Event.ID)
			{
				case "PremiumGacha":
				desc = "Premium";
				break;

				case "QuestGacha":
				desc = "Quest";
				break;

				case "VictoryGacha":
				desc = "Victory";
				break;

				case "DailyGacha":
				desc = "Daily";
				break;

				case "PVPGacha":
				desc = "PvP";
				break;
			}
		}

		// "gacha_pack" holds the spin count, not a pack identifier.
		Dictionary<string,object> extra = new Dictionary<string,object>(){
			{"gacha_pack", _spincount},
			{"gacha_pack_name", _gacha.Event.Name },
			{"context", _gacha.Event.ID }
		};

		return new WPAnalyticsTransaction("gacha", desc, extra);
	}
}
