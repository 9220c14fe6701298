/*
 * Parses a notice that an alliance help entry is gone, reading sender fields and the wrestler id
 * from the payload. Equals compares the base fields plus that id.
 */
using System.Collections.Generic;
using MisaFen;

// Chat entry for a completed or removed alliance help message.
public class AllianceHelpRemove : ChatEntryInfo
{
	public string WrestlerId;
	
	public AllianceHelpRemove() : base()
	{
		Type = EType.AllianceHelpRemove;
	}

	public override ChatEntryInfo Deserialize(Dictionary<string, object> _dict)
	{
		var msg_dict = _dict;
		
		// if we have timetoken, pull it out for reference
		System.Object ttoken;
		if (msg_dict.TryGetValue("timetoken", out ttoken))
		{
			this.timeToken = (long)ttoken;
		}
		
		// The sender id is read from "UserId", not the base key "UDID"; isUser is true when it
		// matches the session player's id.
		this.UDID = msg_dict.LoadString("UserId", string.Empty);
		this.isUser = (this.UDID == Singleton<SessionManager>.Instance.theSession.ThePlayer.playerId);
		this.UserName = msg_dict.LoadString("playerName", string.Empty);
		this.TimeOfSubmission = TFUtils.ServerTimestamp(msg_dict.LoadLong("timeSubmission") * 1000);
		this.TimestampSubmissionMS = TFUtils.UTCToEpochTimeMillis(this.TimeOfSubmission);
		this.WrestlerId = msg_dict.LoadString("wrestlerId", string.Empty);
		
		return this;
	}

	public override bool Equals(object obj)
	{
		bool parentEquality = base.Equals(obj);
		if (parentEquality)
		{
			var compare = (AllianceHelpRemove)obj;
			return string.Equals(WrestlerId, compare.WrestlerId);
		}
		return false;
	}
}
