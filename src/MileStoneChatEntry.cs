/*
 * Parses a milestone chat entry with roster size, score, event, level, texture and id-list fields
 * from its own payload keys, without calling the base parser. Strings are read by direct cast and
 * numbers through Convert.ToInt32. Comma-separated id lists are split into arrays. Type starts as
 * Chat and changes only for a recognized name, and "!!" messages are not localized here.
 */
using System.Collections.Generic;
using JsonFx.Json;
using MisaFen;

public class MileStoneChatEntry : ChatEntryInfo 
{
	public string SSID;
	public string SSID_list;
	public string SSID_list_Player;

	public string TextureName;

	public string EventName;

	public string LevelName;

	public int Score;

	public int RosterSize;

	[JsonIgnore]
	public string[] SSIDs;

	[JsonIgnore]
	public string[] SSIDs_Player;

	/// <summary>
	/// Type is not set here, so until Deserialize runs it holds the enum default, Chat.
	/// </summary>
	public MileStoneChatEntry () : base()
	{
	}
		
		public override ChatEntryInfo Deserialize( Dictionary<string, object> _dict )
		{
			var msg_dict = _dict;

			// if we have timetoken, pull it out for reference
			System.Object ttoken;
			if (msg_dict.TryGetValue ("timetoken", out ttoken)) {
				this.timeToken = (long)ttoken;
			}
			this.UDID = msg_dict.LoadString ("UDID", string.Empty);
			this.isUser = (this.UDID == Singleton<SessionManager>.Instance.theSession.ThePlayer.playerId);
			this.SSID = string.Empty;
			// Direct casts throw on non-string values; an absent or null key leaves the empty
			// default.
			if (msg_dict.ContainsKey ("SSID") && msg_dict ["SSID"] != null) {
				this.SSID = (string)msg_dict ["SSID"];
			}
			this.SSID_list = string.Empty;
			// "a,b,c" splits into three entries and "" into one empty entry; without the key,
			// SSIDs is not assigned, so a fresh entry keeps null.
			if (msg_dict.ContainsKey ("SSID_list") && msg_dict ["SSID_list"] != null) {
				this.SSID_list = (string)msg_dict ["SSID_list"];
				this.SSIDs = this.SSID_list.Split (',');
			}
			this.SSID_list_Player = string.Empty;
			if (msg_dict.ContainsKey ("SSID_list_Player") && msg_dict ["SSID_list_Player"] != null) {
				this.SSID_list_Player = (string)msg_dict ["SSID_list_Player"];
				this.SSIDs_Player = this.SSID_list_Player.Split (',');
			}
			this.EventName = string.Empty;
			if (msg_dict.ContainsKey ("EventName") && msg_dict ["EventName"] != null) {
				this.EventName = (string)msg_dict ["EventName"];
			}
			this.LevelName = string.Empty;
			if (msg_dict.ContainsKey ("LevelName") && msg_dict ["LevelName"] != null) {
				this.LevelName = (string)msg_dict ["LevelName"];
			}
			this.RosterSize = 0;
			if (msg_dict.ContainsKey ("RosterSize") && msg_dict ["RosterSize"] != null) {
				// This accepts any numeric type the parser produced: a double 12.6 becomes 13, and
				// a value outside int range throws OverflowException.
				this.RosterSize = System.Convert.ToInt32 (msg_dict ["RosterSize"]);
			}
			this.Score = 0;
			if (msg_dict.ContainsKey ("Score") && msg_dict ["Score"] != null) {
				this.Score = System.Convert.ToInt32 (msg_dict ["Score"]);
			}
			this.TextureName = string.Empty;
			if (msg_dict.ContainsKey ("TextureName") && msg_dict ["TextureName"] != null) {
				this.TextureName = (string)msg_dict ["TextureName"];
			}
			// UserName has no reset, so when the key is absent it keeps its previous value, which
			// is empty on a fresh entry.
			if (msg_dict.ContainsKey ("UserName") && msg_dict ["UserName"] != null) {
				this.UserName = (string)msg_dict ["UserName"];
			}
			
			this.Message = msg_dict.ContainsKey ("Message") && msg_dict ["Message"] != null ? msg_dict.LoadString ("Message", string.Empty) : string.Empty;

			// TeamID and Polarity are not read here and keep their existing values.
			this.TargetAlliance = msg_dict.LoadString ("TargetAlliance", string.Empty);
			this.AllianceId = msg_dict.LoadString ("AllianceId", string.Empty);
			this.TimestampSubmissionMS = msg_dict.LoadLong ("TimestampSubmissionMS", 0);
			this.TimeOfSubmission = TFUtils.EpochTimeMillisToUTC (this.TimestampSubmissionMS);

			// force type
			this.Type = EType.Chat;

			string Type_str = msg_dict.LoadString ("Type", string.Empty);

			if (!string.IsNullOrEmpty (Type_str)) {
				// As in the base class, an unknown type name falls back to Chat.
				try {
					this.Type = (EType)System.Enum.Parse (typeof(EType), Type_str);
				} catch (System.ArgumentException) {
					this.Type = EType.Chat;
				}
			}


			return this;
		}

	public override bool Equals(object obj)
	{
		bool parentEquality = base.Equals(obj);
		if (parentEquality)
		{
			var compare = (MileStoneChatEntry)obj;
			return SSID == compare.SSID &&
				SSID_list == compare.SSID_list &&
				SSID_list_Player == compare.SSID_list_Player &&
				TextureName == compare.TextureName &&
				EventName == compare.EventName &&
				LevelName == compare.LevelName &&
				Score == compare.Score &&
				RosterSize == compare.RosterSize;
		}
		return false;
	}
}
