/*
 * Reads an SSID from the payload and then lets the base parser fill all shared fields; Equals adds
 * SSID to the base comparison.
 */
using System.Collections.Generic;
using MisaFen;
public class TrainerBuildsChatEntry : ChatEntryInfo 
{
	public string SSID;
	public TrainerBuildsChatEntry () : base()
	{
	}
	
	public override ChatEntryInfo Deserialize( Dictionary<string, object> _dict )
	{
		var msg_dict = _dict;

		this.SSID = string.Empty;
		// base.Deserialize never touches SSID, so the value read here survives.
		if (msg_dict.ContainsKey ("SSID") && msg_dict ["SSID"] != null) {
			this.SSID = (string)msg_dict ["SSID"];
		}

		// base will set type from the message payload...
		base.Deserialize(_dict);

		return this;
	}

	public override bool Equals(object obj)
	{
		bool parentEquality = base.Equals(obj);
		if (parentEquality)
		{
			var compare = (TrainerBuildsChatEntry)obj;
			return SSID == compare.SSID;
		}
		return false;
	}
}
