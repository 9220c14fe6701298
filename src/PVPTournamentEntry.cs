/*
 * Describes one tournament read from a blueprint row: IDs and names, start and end times, the
 * linked quest, the milestone and leaderboard reward tables, art resource paths, and season
 * fields. The constructor reads each field from the dictionary, resolves referenced tables through
 * their data managers, and turns time strings into UTC through StringToDateTime. When convertTime
 * is set, the times are read as Pacific time. The remaining-seconds helpers compare the stored
 * times with server UTC and clamp the result at zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MisaFen;

public class PVPTournamentEntry
{
	private string _TournamentID;

	private string _TournamentName;

	private DateTime _TournamentStartTime;

	private DateTime _TournamentEndTime;

	private QuestData _Quest;

	private PVPMilestoneRewardData _MilestoneReward;

	private PVPLeaderboardRewardData _LeaderboardReward;

	private string _PVPTournamentAdvertisementPrefab;

	private string _EventCarouselID;

	private string _SeasonName;

	private DateTime _SeasonStartTime;

	private DateTime _SeasonEndTime;

	public string SeasonID;

	public string TournamentID => _TournamentID;

	public string TournamentName => _TournamentName;

	public DateTime TournamentStartTime => _TournamentStartTime;

	public DateTime TournamentEndTime
	{
		get
		{
			return _TournamentEndTime;
		}
		set
		{
			_TournamentEndTime = value;
		}
	}

	public QuestData Quest => _Quest;

	public PVPMilestoneRewardData MilestoneReward => _MilestoneReward;

	public PVPLeaderboardRewardData LeaderboardReward => _LeaderboardReward;

	public string PVPTournamentAdvertisementPrefab => _PVPTournamentAdvertisementPrefab;

	public string EventCarouselID => _EventCarouselID;

	public bool IsNewSeason { get; private set; }

	public string SeasonName => _SeasonName;

	public DateTime SeasonStartTime => _SeasonStartTime;

	public DateTime SeasonEndTime => _SeasonEndTime;

	public string BackgroundArt { get; private set; }

	public string BannerArt { get; private set; }

	public string LogoArt { get; private set; }

	public PVPTournamentEntry(Dictionary<string, object> dict, bool convertTime = false)
	{
		_TournamentID = TFUtils.LoadString(dict, "TournamentID");
		_TournamentName = TFUtils.LoadString(dict, "TournamentDisplayName");
		TimeZoneInfo timeZoneInfo = null;
		if (convertTime)
		{
			// The IDs are tried in order and the loop stops at the first one that resolves. A
			// lookup that throws is ignored so that the next ID is tried.
			string[] timeZoneIds = new string[3] { "America/Los_Angeles", "America_Pacific", "Pacific Standard Time\\Dynamic DST" };
			for (int i = 0; timeZoneInfo == null && i < timeZoneIds.Length; i++)
			{
				try
				{
					timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZoneIds[i]);
				}
				catch (Exception)
				{
				}
			}
			// If none of the IDs resolves, the hub controller supplies the time zone.
			if (timeZoneInfo == null)
			{
				timeZoneInfo = Singleton<PVPHubController>.Instance.GetPacificTimeZone();
			}
		}
		// An empty Start leaves default(DateTime), which equals DateTime.MinValue; the
		// remaining-seconds helpers treat that value as unset. The other time fields follow the
		// same rule.
		string s = TFUtils.LoadString(dict, "Start");
		if (s != string.Empty)
		{
			_TournamentStartTime = StringToDateTime(s, timeZoneInfo);
		}
		else
		{
			_TournamentStartTime = default(DateTime);
		}
		s = TFUtils.LoadString(dict, "End");
		if (s != string.Empty)
		{
			_TournamentEndTime = StringToDateTime(s, timeZoneInfo);
		}
		else
		{
			_TournamentEndTime = default(DateTime);
		}
		s = TFUtils.LoadString(dict, "QuestID");
		QuestData dataWithDifficulty = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty(s);
		if (dataWithDifficulty != null)
		{
			_Quest = dataWithDifficulty;
		}
		// The advertisement path always gets the prefix, even when the column is empty.
		_PVPTournamentAdvertisementPrefab = "UI/Advertisements/" + TFUtils.LoadString(dict, "AdvertisementPrefab");
		_EventCarouselID = TFUtils.LoadString(dict, "EventCarousel_ID");
		// Each art field becomes null when its column is missing or empty, otherwise a prefixed
		// resource path. LogoArt alone falls back to FrontEnd_EventLogo_Vs when the key is absent.
		string text = TFUtils.LoadString(dict, "BackgroundArt", null);
		BackgroundArt = (string.IsNullOrEmpty(text) ? null : ("UI/PVPOTA/" + text));
		text = TFUtils.LoadString(dict, "BannerArt", null);
		BannerArt = (string.IsNullOrEmpty(text) ? null : ("UI/PVPOTA/" + text));
		text = TFUtils.LoadString(dict, "LogoArt", "FrontEnd_EventLogo_Vs");
		LogoArt = (string.IsNullOrEmpty(text) ? null : ("UI/EventLogos/" + text));
		s = TFUtils.LoadString(dict, "MilestoneRewardTable");
		PVPMilestoneRewardData data = DataManager<PVPMilestoneRewardDataManager, PVPMilestoneRewardData>.Instance.GetData(s);
		if (data != null)
		{
			_MilestoneReward = data;
		}
		s = TFUtils.LoadString(dict, "LeaderboardRewardTable");
		// printNoBlueprint: false lets a missing leaderboard table resolve to nothing without the
		// usual report.
		_LeaderboardReward = DataManager<PVPLeaderboardRewardDataManager, PVPLeaderboardRewardData>.Instance.GetData(s, printNoBlueprint: false);
		SeasonID = TFUtils.LoadString(dict, "SeasonID");
		_SeasonName = TFUtils.LoadString(dict, "SeasonDisplayName");
		IsNewSeason = TFUtils.LoadBool(dict, "SeasonNew");
		s = TFUtils.LoadString(dict, "SeasonStart");
		if (s != string.Empty)
		{
			_SeasonStartTime = StringToDateTime(s, timeZoneInfo);
		}
		else
		{
			_SeasonStartTime = default(DateTime);
		}
		s = TFUtils.LoadString(dict, "SeasonEnd");
		if (s != string.Empty)
		{
			_SeasonEndTime = StringToDateTime(s, timeZoneInfo);
			return;
		}
		_SeasonEndTime = default(DateTime);
	}

	/// <summary>
	/// With a zone, the parsed text is read as that zone's local time and shifted to UTC; for
	/// example, 10:00 Pacific standard time becomes 18:00 UTC. Without a zone, the parsed value is
	/// only labelled UTC and not shifted.
	/// </summary>
	private DateTime StringToDateTime(string s, TimeZoneInfo zone)
	{
		if (zone != null)
		{
			return TimeZoneInfo.ConvertTime(DateTime.Parse(s, CultureInfo.InvariantCulture), zone, TimeZoneInfo.Utc);
		}
		return DateTime.SpecifyKind(DateTime.Parse(s, CultureInfo.InvariantCulture), DateTimeKind.Utc);
	}

	/// <summary>
	/// Returns 0 when both times are unset (MinValue) or the start has passed; otherwise it returns
	/// the seconds left before the start. For example, a start 90 s after server time returns 90.
	/// </summary>
	public double GetSecondsUntilTournamentStart()
	{
		DateTime serverTimeUtc = TFUtils.ServerTimeUtc;
		if (TournamentStartTime == TournamentEndTime && TournamentStartTime == DateTime.MinValue)
		{
			return 0.0;
		}
		double totalSeconds = (TournamentStartTime - serverTimeUtc).TotalSeconds;
		if (totalSeconds > 0.0)
		{
			return totalSeconds;
		}
		return 0.0;
	}

	public double GetSecondsUntilTournamentEnd()
	{
		DateTime serverTimeUtc = TFUtils.ServerTimeUtc;
		// The first comparison checks the end against itself, so the result depends only on
		// whether the end is unset. The method returns 0 then, or once the end has passed.
		if (TournamentEndTime == TournamentEndTime && TournamentEndTime == DateTime.MinValue)
		{
			return 0.0;
		}
		double totalSeconds = (TournamentEndTime - serverTimeUtc).TotalSeconds;
		if (totalSeconds > 0.0)
		{
			return totalSeconds;
		}
		return 0.0;
	}
}
