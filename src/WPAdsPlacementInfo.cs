/*
 * Holds daily and lifetime ad limits for one placement, checks counts against them, and converts
 * them to and from a colon-separated text form. A separate static map from keys to zone ids is
 * read from a JSON file in streaming assets on the first getZoneId call and cached for later
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;

public struct WPAdsPlacementInfo : IEquatable<WPAdsPlacementInfo>
{
	public int dailyLimit;
	public int lifetimeLimit;

	private const string ADVERT_ZONES_IOS_FILEPATH = "advert_zones_ios.json";
	private const string ADVERT_ZONES_ANDROID_FILEPATH = "advert_zones_android.json";

	private static Dictionary<string, string> zoneMapping;

	public WPAdsPlacementInfo (int dailyLimit = 0, int lifetimeLimit = 0)
	{
		this.dailyLimit = dailyLimit;
		this.lifetimeLimit = lifetimeLimit;
	}

	/// <summary>
	/// A limit of zero means no cap, and any negative limit blocks the placement. For example,
	/// limits 3 and 0 allow counts 2 and 99, but a daily count of 3 is refused.
	/// </summary>
	public bool isAllowed (int dailyCount, int lifetimeCount)
	{
		if (this.dailyLimit < 0 || this.lifetimeLimit < 0) {
			return false;
		}
		return (this.dailyLimit == 0 || dailyCount < this.dailyLimit) && (this.lifetimeLimit == 0 || lifetimeCount < this.lifetimeLimit);
	}

	/// <summary>
	/// Only string-valued JSON entries are kept. A path containing "://" is read through SQSettings
	/// rather than from the file system.
	/// </summary>
	private static void checkZoneMapping ()
	{
		if (zoneMapping == null) {
			zoneMapping = new Dictionary<string, string> ();
			string fileName = ADVERT_ZONES_ANDROID_FILEPATH;
			string path = MisaFen.TFUtils.GetStreamingAssetsFile (fileName);
			string json = string.Empty;
			if (path.Contains ("://")) {
				json = MisaFen.SQSettings.getJsonPath (path);
			} else {
				json = File.ReadAllText (path);
			}
			Dictionary<string, object> data = (Dictionary<string, object>)MiniJSON.Json.Deserialize (json);
			foreach (KeyValuePair<string, object> entry in data) {
				if (entry.Value.GetType () == typeof(string)) {
					zoneMapping.Add (entry.Key, (string)entry.Value);
				}
			}
		}
	}

	/// <summary>
	/// Returns an empty string for an unknown key.
	/// </summary>
	public static string getZoneId (string typeSought)
	{
		string result = string.Empty;
		string zoneId = string.Empty;
		checkZoneMapping ();
		if (zoneMapping.TryGetValue (typeSought, out zoneId)) {
			result = zoneId;
		}
		return result;
	}

	/// <summary>
	/// The limits are reset to zero first, so missing or non-numeric fields stay at zero. For
	/// example, "X:3:10" gives limits 3 and 10, while an unknown type name throws and yields
	/// Invalid.
	/// </summary>
	public WPAdsPlacementType parse (string placementStr)
	{
		this.dailyLimit = 0;
		this.lifetimeLimit = 0;
		try {
			string[] parts = placementStr.Split (new char[] { ':' });
			WPAdsPlacementType type = (WPAdsPlacementType)Enum.Parse (typeof(WPAdsPlacementType), parts [0].Trim (), true);
			if (parts.Length >= 2) {
				int.TryParse (parts [1].Trim (), out this.dailyLimit);
			}
			if (parts.Length >= 3) {
				int.TryParse (parts [2].Trim (), out this.lifetimeLimit);
			}
			return type;
		} catch (Exception) {
		}
		return WPAdsPlacementType.Invalid;
	}

	/// <summary>
	/// The daily value is written whenever a lifetime limit exists, so the lifetime limit stays
	/// third. For example, limits 0 and 5 give "X:0:5".
	/// </summary>
	public string ToString (WPAdsPlacementType type)
	{
		string result = type.ToString ();
		if (this.dailyLimit != 0 || this.lifetimeLimit != 0) {
			result = result + ":" + this.dailyLimit;
		}
		if (this.lifetimeLimit != 0) {
			result = result + ":" + this.lifetimeLimit;
		}
		return result;
	}

	public static bool operator == (WPAdsPlacementInfo a, WPAdsPlacementInfo b)
	{
		return a.dailyLimit == b.dailyLimit && a.lifetimeLimit == b.lifetimeLimit;
	}

	public static bool operator != (WPAdsPlacementInfo a, WPAdsPlacementInfo b)
	{
		return !(a == b);
	}

	public bool Equals (WPAdsPlacementInfo other)
	{
		return this == other;
	}
}
