/*
 * Represents an alliance help request shown in chat. Deserialize fills the shared sender fields
 * plus the wrestler id, progress counts and expiry from this entry's own payload keys. The
 * IsExpired, IsActive, CanClick and IsComplete properties then derive button state from those
 * values and the server clock. GetExpireTime turns the remaining time into a label, and Equals
 * adds the help fields to the base comparison.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using MisaFen;

public class AllianceHelpChat : ChatEntryInfo
{
	public string WrestlerId;
	[JsonIgnore]
	public string WrestlerName;
	public int ProgressCurrent;
	public int ProgressMax;
	public System.DateTime TimeExpire;

	// keep track of if this element currently has a request in progress, and to stop multiple self clicks
	[JsonIgnore]
	public bool SelfClicked = false;

	public AllianceHelpChat() : base()
	{
		Type = EType.AllianceHelp;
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
		// The sender id comes from "UserId", not the base parser's "UDID" key.
		this.isUser = (this.UDID == Singleton<SessionManager>.Instance.theSession.ThePlayer.playerId);
		this.UserName = msg_dict.LoadString("playerName", string.Empty);
		// Both timestamps are multiplied by 1000 before ServerTimestamp, so a payload value of 5
		// is passed as 5000; TimestampSubmissionMS is derived from the converted DateTime so the
		// two fields agree.
		this.TimeOfSubmission = TFUtils.ServerTimestamp(msg_dict.LoadLong("timeSubmission") * 1000);
		this.TimestampSubmissionMS = TFUtils.UTCToEpochTimeMillis(this.TimeOfSubmission);
		this.WrestlerId = msg_dict.LoadString("wrestlerId", string.Empty);
		// Both counts default to 1, so a payload without them reads as 1 of 1: IsComplete is true
		// and IsActive is false.
		this.ProgressMax = msg_dict.LoadInt("progressMax", 1);
		this.ProgressCurrent = msg_dict.LoadInt("progressCurrent", 1);
		this.TimeExpire = TFUtils.ServerTimestamp(msg_dict.LoadLong("timeExpire") * 1000);

		return this;
	}

	public bool IsExpired
	{
		get
		{
			return TFUtils.ServerTimeUtc >= TimeExpire;
		}
	}

	public bool CanClick
	{
		get
		{
			// A request sent by the current player is never clickable, even while active.
			return this.UDID != Singleton<SessionManager>.Instance.PlayerID && this.IsActive;
		}
	}

	public bool IsActive
	{
		get
		{
			// All three must hold; e.g. 2 of 3 before expiry is active, while 3 of 3 is not.
			return !this.SelfClicked && !this.IsExpired && this.ProgressCurrent < this.ProgressMax;
		}
	}

	public bool IsComplete
	{
		get
		{
			return this.ProgressCurrent >= this.ProgressMax; 
		}
	}

	public string GetExpireTime()
	{
		// Completion is checked before expiry, so a filled request past its expiry still reads
		// Complete.
		if (this.IsComplete)
		{
			return "Complete";
		}
		if (this.IsExpired)
		{
			return "Expired";
		}

		// find native UTC
		DateTime dateA = TimeExpire;
		DateTime dateB  = TFUtils.ServerTimeUtc;

		TimeSpan difference = dateA - dateB;
		int days = difference.Days;
		int hours = difference.Hours;
		int mins = difference.Minutes;
		int secs = difference.Seconds;

		var displayText = "Expires in ";
		// Only the largest nonzero unit is shown: 1 day 5 hours gives "Expires in 1 Day", and 45
		// seconds gives "Expires in 45 Sec".
		if (days >= 1)
		{
			displayText += days <= 1 ? $"{days} Day" : $"{days} Days";
		}
		else if (hours >= 1)
		{
			displayText += hours <= 1 ? $"{hours} Hrs" : $"{hours} Hrs";
		}
		else if (mins >= 1)
		{
			displayText += mins <= 1 ? $"{mins} Min" : $"{mins} Min";
		}
		else if (secs >= 0)
		{
			displayText += secs <= 1 ? $"{secs} Sec" : $"{secs} Sec";
		}
		else
		{
			return "Expired"; // for all the bits we didn't catch
		}

		return displayText;
	}

	public override bool Equals(object obj)
	{
		bool parentEquality = base.Equals(obj);
		// base.Equals succeeds only for the exact same runtime type, so this cast cannot fail.
		if (parentEquality)
		{
			var compare = (AllianceHelpChat)obj;
			return string.Equals(WrestlerId, compare.WrestlerId) &&
				ProgressMax == compare.ProgressMax &&
				ProgressCurrent == compare.ProgressCurrent &&
				TimeExpire == compare.TimeExpire;
		}
		return false;
	}
}
