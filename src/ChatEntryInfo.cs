/*
 * Holds one chat message along with the parsing, display and comparison logic its subclasses
 * share. String or object input is cast to a dictionary and passed to the virtual dictionary
 * Deserialize, so a subclass instance runs its own parser. The base parser fills sender, alliance
 * and timing fields and parses Type and Polarity by name with fallbacks. It also replaces messages
 * starting with "!!" with localized templates that have names filled in. Serialize writes fields
 * through JsonWriter, and GetTimeAgo and GetMessageWithPlayerBlocking shape stored values for
 * display.
 */
using MiniJSON;
using System;
using System.Collections.Generic;

using JsonFx.Json;

using MisaFen;

public class ChatEntryInfo
{
	/// <summary>
	/// Names are matched by Enum.Parse during Deserialize; Public shares Chat's value, so parsing
	/// "Public" yields Chat.
	/// </summary>
	public enum EType
	{
		Chat,
		AllianceHelp,
		AllianceHelpRemove,
		System,
		Request,
		RequestAccepted,
		RequestRejected,
		RequestRevoked,
		Management,
		MileStone_RosterSize,
		MileStone_PVE,
		MileStone_FC,
		FactionFeud_Chat,
		FactionFeud_Starting,
		FactionFeud_Started,
		FactionFeud_BrawlSummary,
		FactionFeud_Ending,
		FactionFeud_Ended,
		TrainerBuilds_v2,
		AllianceHelpUpdate,
		Public = Chat
	}
	public enum PolarityType
	{
		Neutral,
		Positive,
		Negative
	}
	
	public string UDID;

	public string UserName;

	public string Message;

	public string TargetAlliance;

	public string AllianceId;

	public string TeamID;
	
	/// <summary>
	/// Both timing fields are stamped at construction and overwritten by Deserialize.
	/// </summary>
	public System.DateTime TimeOfSubmission = TFUtils.ServerTimeUtc;

	public long TimestampSubmissionMS = TFUtils.EpochTimeMillis();
	
	/// <summary>
	/// isUser and timeToken are marked JsonIgnore, so Serialize leaves them out.
	/// </summary>
	[JsonIgnore]
	public bool isUser;

	public EType Type;

	public PolarityType Polarity;

	[JsonIgnore]
	public long timeToken {get; set;}

	public ChatEntryInfo ()
	{
		UDID = string.Empty;
		UserName = string.Empty;
		Message = string.Empty;
		TargetAlliance = string.Empty;
		AllianceId = string.Empty;
		TeamID = string.Empty;
		isUser = false;
	}

	public string Serialize() 
	{
		string serialized = JsonWriter.Serialize(this);
		return serialized;
	}
    
    /// <summary>
    /// A non-dictionary input throws InvalidCastException. Because the target overload is virtual,
    /// a subclass instance runs its own parser.
    /// </summary>
    public ChatEntryInfo Deserialize(object input)
    {
        Dictionary<string, Object> msg_dict = (Dictionary<string, Object>)input;
        return Deserialize(msg_dict);
    }

    public ChatEntryInfo Deserialize(string input)
    {
        var dict = Json.Deserialize(input);
        Dictionary<string, Object> msg_dict = (Dictionary<string, Object>)dict;
        return Deserialize(msg_dict);
    }

    public virtual ChatEntryInfo Deserialize( Dictionary<string, object> _dict )
	{
		var msg_dict = _dict;

		// if we have timetoken, pull it out for reference
		System.Object ttoken;
		// The cast unboxes, so it works only when timetoken holds a boxed long; any other type
		// throws.
		if (msg_dict.TryGetValue ("timetoken", out ttoken)) {
			this.timeToken = (long)ttoken;
		}
		this.UDID = msg_dict.LoadString ("UDID", string.Empty);
		this.isUser = (this.UDID == Singleton<SessionManager>.Instance.theSession.ThePlayer.playerId);
		this.UserName = msg_dict.LoadString ("UserName", string.Empty);

		// A missing or null Message becomes empty, so the "!!" check below always runs on a
		// non-null string.
		this.Message = msg_dict.ContainsKey ("Message") && msg_dict ["Message"] != null ? msg_dict.LoadString ("Message", string.Empty) : string.Empty;
		this.TargetAlliance = msg_dict.LoadString ("TargetAlliance", string.Empty);
		this.AllianceId = msg_dict.LoadString ("AllianceId", string.Empty);
		this.TeamID = msg_dict.LoadString ("TeamID", string.Empty);

		this.TimestampSubmissionMS = msg_dict.LoadLong ("TimestampSubmissionMS", 0);
		this.TimeOfSubmission = TFUtils.EpochTimeMillisToUTC (this.TimestampSubmissionMS);

		// Enum.Parse is case-sensitive, so an unknown or differently cased name throws and falls
		// back to Chat; a missing key yields Chat through the default.
		string Type_str = msg_dict.LoadString("Type", "Chat");
		try {
			this.Type = (EType)Enum.Parse (typeof(EType), Type_str);
		} catch (Exception ex) {
			this.Type = EType.Chat;
		}


		string Polarity_str = msg_dict.LoadString ("Polarity", "Neutral");
		try {
			this.Polarity = (PolarityType)Enum.Parse (typeof(PolarityType), Polarity_str);
		} catch (Exception ex) {
			this.Polarity = PolarityType.Neutral;
		}
			
		// Checks for alliance action notifications and amends the text
		if (this.Message.IndexOf("!!") == 0)
		{
			// CustomData may be absent; each branch then uses a default, such as "Recruit" for the
			// rank and "member" for the acting player.
			var customData = msg_dict.TryLoadDict("CustomData");

			// System messages
			if (this.Message == "!!FACTION_SYS_MES_CREATED")
			{
				// Get team name
				string tnewname = this.TargetAlliance;

				this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_CREATED");
				this.Message = this.Message.Replace("<faction_name>", tnewname);
			}
			else if (this.Message == "!!FACTION_SYS_MES_PROMOTED")
			{
				string trankname = null == customData ? "Recruit" : customData.LoadString("new_rank");
				string trankname_by = null == customData ? "member" : customData.LoadString("by");

				this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_PROMOTED");

				// When a permission record exists for the rank id, its localized Name fills
				// <role>; otherwise the raw id is inserted.
				FactionPermissionData data = FactionPermissionsDataManager.Instance.GetData(trankname, true);
				if (data != null)
				{
					trankname = LORNETIALocalization.Get(data.Name);
				}
				this.Message = this.Message.Replace("<member_name>", UserName);
				this.Message = this.Message.Replace("<role>", trankname);
				this.Message = this.Message.Replace("<member_name_by>", trankname_by);
			}
			else if (this.Message == "!!FACTION_SYS_MES_DEOMOTED")
			{
				string trankname = null == customData ? "Recruit" : customData.LoadString("new_rank");
				string trankname_by = null == customData ? "member" : customData.LoadString("by");

				FactionPermissionData data = FactionPermissionsDataManager.Instance.GetData(trankname, true);
				if (data != null)
				{
					trankname = LORNETIALocalization.Get(data.Name);
				}
				this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_DEOMOTED");
				this.Message = this.Message.Replace("<member_name>", UserName);
				this.Message = this.Message.Replace("<role>", trankname);
				this.Message = this.Message.Replace("<member_name_by>", trankname_by);
			}
			else if (this.Message == "!!FACTION_SYS_MES_LEVELUP")
			{
				string tnewname = this.TargetAlliance;
				// The level defaults to 1 without CustomData; a faction_level of 5 puts "5" in
				// place of <faction_level>.
				int tlevel = null == customData ? 1 : customData.LoadInt("faction_level");

				this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_LEVELUP");
				this.Message = this.Message.Replace("<faction_name>", tnewname);
				this.Message = this.Message.Replace("<faction_level>", tlevel.ToString());
			}
			else if (this.Message == "!!FACTION_SYS_MES_ACCEPTED")
			{
				string tsender = null == customData ? "member" : customData.LoadString("by");

				this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_ACCEPTED");
				this.Message = this.Message.Replace("<member_name>", this.UserName);
				this.Message = this.Message.Replace("<member_name_by>", tsender);
			}
			else if (this.Message == "!!FACTION_SYS_MES_REJECTED")
			{
				string tsender = null == customData ? "member" : customData.LoadString("by");

				this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_REJECTED");
				this.Message = this.Message.Replace("<member_name>", this.UserName);
				this.Message = this.Message.Replace("<member_name_by>", tsender);
			}
			else if (this.Message == "!!FACTION_SYS_MES_KICKED")
			{
				string tsender = null == customData ? "member" : customData.LoadString("by");

				this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_KICKED");
				this.Message = this.Message.Replace("<member_name>", this.UserName);
				this.Message = this.Message.Replace("<member_name_by>", tsender);
			}
			else if (this.Message == "!!FACTION_SYS_MES_JOINED")
			{
				string tnewname = this.TargetAlliance;

				this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_JOINED");
				this.Message = this.Message.Replace("<member_name>", this.UserName);
				this.Message = this.Message.Replace("<faction_name>", tnewname);
			}
			else if (this.Message == "!!FACTION_SYS_MES_LEFT")
			{
				string tnewname = this.TargetAlliance;

				this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_LEFT");
				this.Message = this.Message.Replace("<member_name>", this.UserName);
				this.Message = this.Message.Replace("<faction_name>", tnewname);
			}
			else if (this.Message == "!!FACTION_SYS_MES_TRANSFER")
			{
				string troyalty = null == customData ? "member" : customData.LoadString("by");

				this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_TRANSFER");
				this.Message = this.Message.Replace("<member_name>", this.UserName);
				this.Message = this.Message.Replace("<member_name_by>", troyalty);
			}
		}

		return this;
	}

	/// <summary>
	/// When the manager version is 2 or more and "message" holds a dictionary, the method returns
	/// that inner dictionary and records the outer timetoken. Otherwise it returns the input
	/// unchanged.
	/// </summary>
	protected virtual Dictionary<string, object> DeserializeAndStripTimeToken( Dictionary<string, object> _dict )
	{
		var msg_dict = _dict;

		// pubnub v3 and above have the payload stuck in 'message" and with 'timetoken' in the parent
		if (PubNubManagerManager.PUBNUBMANAGER_VERSION >= 2 && msg_dict.ContainsKey ("message")) {
			Dictionary<string, object> buf = msg_dict ["message"] as Dictionary<string, object>;
			if (null != buf) {
				// if we have timetoken, pull it out for reference
				if (msg_dict.ContainsKey ("timetoken")) {
					// The timetoken may be a long or a numeric string; an unparsable string leaves
					// timeToken unchanged, and any other type is skipped.
					if (msg_dict ["timetoken"].GetType () == typeof(long)) {
						this.timeToken = (long)msg_dict ["timetoken"];
					} else if (msg_dict ["timetoken"].GetType () == typeof(string)) {
						try {
							this.timeToken = long.Parse (msg_dict ["timetoken"] as string);
						} catch (Exception ex) {
							// the value might not be convertible
						}
					}
				}
				
				// replace the msg dict with the https content
				msg_dict = buf;
			}
		}

		return msg_dict;
	}

	public static string GetTimeAgo(DateTime dateTime)
	{
		// find native UTC
		DateTime tnow = TFUtils.ServerTimeUtc;

		// DateTime.MinValue skips straight to the zero-seconds label at the end.
		if (dateTime != DateTime.MinValue)
		{
			TimeSpan timeDiff = tnow - dateTime;

			// Anything under a minute reads as now, including a future time, whose difference is
			// negative.
			if (timeDiff.TotalSeconds < 60)
			{
				return LORNETIALocalization.Get("!!CHAT_NOW");
			}

			int days = timeDiff.Days;
			int hours = timeDiff.Hours;
			int mins = timeDiff.Minutes;
			int secs = timeDiff.Seconds;

			// Days, Hours and Minutes are components rather than totals, so the first nonzero unit
			// decides. For example, 3 hours 20 minutes gives "3 " plus the hours-ago text, and 90
			// seconds gives "1 " plus the minutes-ago text.
			if (Math.Abs(days) >= 1)
			{
				return Math.Abs(days) <= 1 ? $"{Math.Abs(days)} {LORNETIALocalization.Get("!!DAY_AGO")}" : $"{Math.Abs(days)} {LORNETIALocalization.Get("!!DAYS_AGO")}";
			}
			else if (Math.Abs(hours) >= 1)
			{
				return Math.Abs(hours) <= 1 ? $"{Math.Abs(hours)} {LORNETIALocalization.Get("!!HR_AGO")}" : $"{Math.Abs(hours)} {LORNETIALocalization.Get("!!HRS_AGO")}";
			}
			else if (Math.Abs(mins) >= 1)
			{
				return Math.Abs(mins) <= 1 ? $"{Math.Abs(mins)} {LORNETIALocalization.Get("!!MIN_AGO")}" : $"{Math.Abs(mins)} {LORNETIALocalization.Get("!!MIN_AGO")}";
			}
			else if (Math.Abs(secs) >= 0)
			{
				return Math.Abs(secs) <= 1 ? $"{Math.Abs(secs)} {LORNETIALocalization.Get("!!SEC_AGO")}" : $"{Math.Abs(secs)} {LORNETIALocalization.Get("!!SEC_AGO")}";
			}
		}

		return $"{0} {LORNETIALocalization.Get("!!SEC_AGO")}";
	}

	public string GetTimeAgo()
	{
		return GetTimeAgo(TimeOfSubmission);
	}

	public string GetMessageWithPlayerBlocking()
	{
		// Blocking changes only the returned text; Message itself is kept.
		return MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsUserBlocked(this.UDID) ? LORNETIALocalization.Get("!!MESSAGE_BLOCKED") : this.Message;
	}

	public override bool Equals(object obj)
	{
		// This requires the exact same runtime type, so a base entry never equals a subclass
		// entry; subclasses rely on this before casting.
		if (obj == null || GetType() != obj.GetType())
		{
			return false;
		}

		var compare = (ChatEntryInfo)obj;
		// The Type, Polarity, AllianceId and timeToken fields are not part of the comparison.
		return  string.Equals(UDID, compare.UDID) &&
				string.Equals(UserName, compare.UserName) &&
				string.Equals(Message, compare.Message) &&
				string.Equals(TargetAlliance, compare.TargetAlliance) &&
				string.Equals(TeamID, compare.TeamID) &&
				TimeOfSubmission.Equals(compare.TimeOfSubmission) &&
				TimestampSubmissionMS == compare.TimestampSubmissionMS;
	}
}
