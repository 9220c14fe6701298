using System.Collections.Generic;
using MisaFen;

// Chat entry that carries the updated progress of an alliance help request.
public class AllianceHelpUpdate : ChatEntryInfo
{
	public string WrestlerId;
	public int ProgressCurrent;
	public int ProgressMax;
	/// <summary>
	/// The Equals below also compares this field, so two updates from different helpers are never
	/// equal.
	/// </summary>
	public string helperPlayerId; 	// PlayerID of the ally who helped this player - doesn't correspond to the "UDID" of this player
	
	public AllianceHelpUpdate() : base()
	{
		Type = EType.AllianceHelpUpdate;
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
		
		this.UDID = msg_dict.LoadString("UserId", string.Empty);
		this.isUser = (this.UDID == Singleton<SessionManager>.Instance.theSession.ThePlayer.playerId);
		this.UserName = msg_dict.LoadString("playerName", string.Empty);
		// Seconds are scaled to milliseconds as in AllianceHelpChat.
		this.TimeOfSubmission = TFUtils.ServerTimestamp(msg_dict.LoadLong("timeSubmission") * 1000);
		this.TimestampSubmissionMS = TFUtils.UTCToEpochTimeMillis(this.TimeOfSubmission);
		this.WrestlerId = msg_dict.LoadString("wrestlerId", string.Empty);
		// Missing progress defaults to 1 of 1, which reads as a complete request.
		this.ProgressMax = msg_dict.LoadInt("progressMax", 1);
		this.ProgressCurrent = msg_dict.LoadInt("progressCurrent", 1);
		this.helperPlayerId = msg_dict.LoadString("helperPlayerId", string.Empty);

		return this;
	}

	public override bool Equals(object obj)
	{
		bool parentEquality = base.Equals(obj);
		if (parentEquality)
		{
			var compare = (AllianceHelpUpdate)obj;
			return string.Equals(WrestlerId, compare.WrestlerId) &&
				ProgressCurrent == compare.ProgressCurrent &&
				ProgressMax == compare.ProgressMax &&
				string.Equals(helperPlayerId, compare.helperPlayerId);
		}
		return false;
	}
}
