/*
 * Holds the player's save state in one singleton component and moves it between local storage, the
 * session server and JSON. Awake builds a fresh PlayerSaveData and takes the player name from
 * PlayerPrefs, from an older file or from a new GUID. Start then begins the advertising-ID request
 * and a wait for a platform sign-in, and DoLogin passes both IDs to SessionManager.Login. Server
 * replies enter through the static Load, which applies the cached client_data JSON first and then
 * the server's player_data on top. Saving goes SaveWP, DoSaveWP, UpdateMultiplayerData, then
 * Serialize, which joins the per-section serializers into one JSON object sent with SetClientData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using Multiplayer;
using UnityEngine;
using JsonFx.Json;
using System.IO;

/// <summary>
/// The static helpers reach state through Singleton&lt;PlayerInfoScript&gt;.Instance rather than
/// through this, so they act on whichever instance that accessor returns.
/// </summary>
public class PlayerInfoScript : Singleton<PlayerInfoScript>
{
    public const string fightCardGenericTicketID = "FightCardGenericTicket";
    /// <summary>
    /// Used both as the PlayerPrefs key for the player name and as a file name under
    /// persistentDataPath, which LoadPlayerName reads once and then deletes.
    /// </summary>
    public const string LAST_USER_FILE = "lastUserName";
    /// <summary>
    /// PlayerPrefs key whose nonzero int means a repopulate was requested; when the key is missing
    /// it reads as 0, which means false.
    /// </summary>
    private const string DO_ANALYTICS_REPOPULATE = "lornetia_repopulate_analytics";

    /// <summary>
    /// Recreated in InitSaveData; every Serialize* method and InitNewSaveFile falls back to this
    /// object when passed null.
    /// </summary>
    public PlayerSaveData            SaveData;
    public GameStateData             StateData;
    /// <summary>
    /// Becomes true once the advertising-ID callback has run, or at once if the request could not
    /// be started.
    /// </summary>
    private bool AdIDReady = false;
    /// <summary>
    /// Becomes true when PlatformIDWait_Process finishes, whether or not a platform ID actually
    /// arrived.
    /// </summary>
    private bool PlatformIDReady = false;

    [SerializeField]
    private string Test_CLientData;

    private string 	_AdID = string.Empty;
    /// <summary>
    /// Holds the return value of RequestAdvertisingIdentifierAsync, which is false when the
    /// platform will not run the request.
    /// </summary>
    private bool	bAdIDCallResult = false;
    private bool	bTrackingEnabled = false;
    private string	errorMes = string.Empty;

    /// <summary>
    /// True from OnFacebookLogin until LoadPortraitCallback runs.
    /// </summary>
    public bool LoadingFacebookPortrait { get; protected set; }
    /// <summary>
    /// This component owns the texture: LoadPortraitCallback destroys the old one before storing a
    /// new one.
    /// </summary>
    public Texture2D FacebookPortrait { get; protected set; }

    public bool IsAdIDReady
    {
        get{ return AdIDReady; }
    }

    public bool IsStartupPlatformIDReady
    {
        get{ return PlatformIDReady; }
    }

    public string AdID
    { 
        get{ return _AdID; }
    }

    /// <summary>
    /// Builds a multi-line diagnostic text. After a started request whose callback has run with
    /// tracking on, the text is "Request: Success\nAdID : &lt;id&gt;\nTracking : TRUE\nError :
    /// &lt;error&gt;". It reports success as soon as the request started, so before the callback
    /// the ID and error parts are still empty.
    /// </summary>
    public string GetAdIDInfo()
    {
        string strInfo = string.Empty;
        
        if(bAdIDCallResult)
        {
            strInfo += "Request: Success\n";
            strInfo += "AdID : " + _AdID + "\n";

            if(bTrackingEnabled)
                strInfo += "Tracking : TRUE\n";
            else
                strInfo += "Tracking : FALSE\n";

            strInfo += "Error : " + errorMes;
        }
        else
        {
            strInfo += "Request: Fail\n";
        }
            
        return strInfo;
    }

    private void StartAdIDRequest()
    {
		// The lambda fills the ID, tracking flag and error first and sets AdIDReady last, so code
		// that polls IsAdIDReady finds the other fields already set.
		bAdIDCallResult = UnityEngine.Application.RequestAdvertisingIdentifierAsync((string advertisingId, bool trackingEnabled, string error) =>
		{
			_AdID = advertisingId;
			bTrackingEnabled = trackingEnabled;
			errorMes = error;     
			AdIDReady = true;
		});

        // When the request is refused the callback never fires, so readiness is set here with
        // _AdID still empty; otherwise anything waiting on IsAdIDReady would wait forever.
        if(!bAdIDCallResult)
            AdIDReady = true;
    }

	private void StartPlatformIDWait()
	{
		StartCoroutine(PlatformIDWait_Process(2.0f));
	}

    /// <summary>
    /// Waits a frame-counted minimum of _wait seconds, keeps waiting while platform sign-in is in
    /// progress, and stops early once the segmentation user ID is ready. With targetFrameRate 60
    /// and _wait 2.0, wait is 120 frames. A targetFrameRate of zero or below makes wait zero or
    /// negative, so only IsSigningIn keeps the loop running.
    /// </summary>
    private IEnumerator PlatformIDWait_Process(float _wait)
    {
        int count = 0;
        int wait = (int)(Application.targetFrameRate * _wait);
        while((count < wait || LORNETIAGameCenterManager.Instance.IsSigningIn) &&
            !LORNETIASingleton<LORNETIASegmentationManager>.Instance.IsUserIdReady())
        {
            ++count;

            // A finished sign-in makes the frame count reach its limit, so from then on the loop
            // continues only while IsSigningIn is still true.
            if(WPGameCenterManager.Instance.IsSignedIn())
                count = wait;

            yield return null;
        }

        PlatformIDReady = true;
    }
    
    public bool LoginAttempted { get; protected set; }
    public bool IsInitialized { get; protected set; }
    
    /// <summary>
    /// Replaces SaveData with a new object, so anything holding the old reference no longer sees
    /// changes. A missing stored name comes back as null, and GenerateNewPlayerName then assigns
    /// and stores a GUID.
    /// </summary>
    private void InitSaveData()
    {
        SaveData = new PlayerSaveData();
        SaveData.version = 1;
        SaveData.PlayerData.PlayerName = LoadPlayerName();
        SaveData.PlayerData.MultiplayerPlayerName = String.Empty;
        SaveData.PlayerData.MultiplayerBroadcastTimeLast = 0;

        if (String.IsNullOrEmpty(SaveData.PlayerData.PlayerName))
        {
            GenerateNewPlayerName();
        }
    }

    protected override void Awake()
    {
        // InitSaveData runs before base.Awake, and ShowKickPopup is reset on the new SaveData it
        // creates.
        InitSaveData();
        SaveData.PlayerData.ShowKickPopup = false;
        base.Awake();
    }

    protected void Start()
    {
        // DoLogin sends AdID, so a login made before IsAdIDReady turns true sends an empty
        // advertising ID.
        StartAdIDRequest();
        StartPlatformIDWait();
    }

    private void Update()
    {
        
    }
    
    /// <summary>
    /// Only marks the player as initialized, which SaveWP needs before it will save.
    /// </summary>
    public void AddNewPlayerInfo()
    {
        IsInitialized = true;
    }
    
    public bool IsReady()
    {
        SessionManager sessMgr = Singleton<SessionManager>.Instance;
        return sessMgr.IsReady();
    }
    
    /// <summary>
    /// Stores a new GUID string, such as 36 characters in 8-4-4-4-12 groups, as the name and writes
    /// it to PlayerPrefs at once.
    /// </summary>
    public static void GenerateNewPlayerName()
    {
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PlayerName = System.Guid.NewGuid().ToString();
        SavePlayerName();
    }

    public static void SavePlayerName()
    {
        // Writes to PlayerPrefs only; nothing here calls PlayerPrefs.Save.
        PlayerPrefs.SetString(LAST_USER_FILE, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PlayerName);
    }

    /// <summary>
    /// GetString returns an empty string for a missing key, which triggers the fallback to the
    /// older file. A name found there is moved into PlayerPrefs and the file is deleted, so the
    /// move happens once. When neither source has a name the result is null.
    /// </summary>
    public static string LoadPlayerName()
    {
        string name = PlayerPrefs.GetString(LAST_USER_FILE);
        if (name == String.Empty)
        {
            name = null;
            string path = Path.Combine(UnityEngine.Application.persistentDataPath, LAST_USER_FILE);
            if (File.Exists(path))
            {
                name = File.ReadAllText(path);
                if (name != null)
                {
                    PlayerPrefs.SetString(LAST_USER_FILE, name);
                    File.Delete(path);
                }
            }
        }
        return name;
    }

    /// <summary>
    /// Clears both storage places, so the next LoadPlayerName returns null and InitSaveData
    /// generates a new GUID. The name already in SaveData is not changed.
    /// </summary>
    public static void ResetPlayerName()
    {
        PlayerPrefs.DeleteKey(LAST_USER_FILE);
        
        string path = Path.Combine(UnityEngine.Application.persistentDataPath, LAST_USER_FILE);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }
    
    /// <summary>
    /// Only the stored player name is removed; the SaveData in memory and the server copy are left
    /// as they are.
    /// </summary>
    public void DeleteSaveData()
    {
        ResetPlayerName();
    }
    
    public static void SaveAnalyticsRepopulate(bool doRepopulate)
    {
        if (doRepopulate)
        {
            PlayerPrefs.SetInt(DO_ANALYTICS_REPOPULATE, 1);
        }
        else
        {
            PlayerPrefs.DeleteKey(DO_ANALYTICS_REPOPULATE);
        }
    }

    public static bool LoadAnalyticsRepopulate()
    {
        // A missing key reads as 0, so the result is false until SaveAnalyticsRepopulate(true) has
        // run.
        return (PlayerPrefs.GetInt(DO_ANALYTICS_REPOPULATE) != 0) ? true : false;
    }
    
    /// <summary>
    /// Runs once per instance: LoginAttempted is set before the call and never reset here.
    /// OnReadyCallback is cleared before Login so an earlier handler is not called for this login.
    /// </summary>
    public void DoLogin()
    {
        if (LoginAttempted)
        {
            return;
        }
        
        LoginAttempted = true;

        SessionManager mgr = Singleton<SessionManager>.Instance;
        mgr.OnReadyCallback = null;
        mgr.Login(SaveData.PlayerData.PlayerName,LORNETIAFacebookManager.FbIdToken,WPGameCenterManager.Instance.GetPlatformID(),AdID);
    }
    
    /// <summary>
    /// Takes the server response, reads its "player_data" object, copies RankXP, the two platform
    /// IDs and cheat_count straight into SaveData, and returns the raw "client_data" string.
    /// playerDataDict is null when "player_data" is missing. The result is null when either key is
    /// missing. Values of the wrong type make the casts throw, and Load catches that.
    /// </summary>
    public static string GetClientDataFromDict(Dictionary<string, object> dict,out Dictionary<string, object> playerDataDict)
    {
        object playerDataObj;
        if (dict.TryGetValue("player_data", out playerDataObj))
        {
            playerDataDict = (Dictionary<string,object>)playerDataObj;
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXP = TFUtils.LoadInt(playerDataDict, "RankXP", 0);
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GC_ID = TFUtils.LoadString(playerDataDict, "GcID", String.Empty);
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GPS_ID = TFUtils.LoadString(playerDataDict, "GpsID", String.Empty);
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.cheatCount = TFUtils.LoadInt(playerDataDict, "cheat_count", 0);
            object clientDataObj;
            if (playerDataDict.TryGetValue("client_data", out clientDataObj))
            {
                return (string)clientDataObj;
            }
        }
        else
        {
            playerDataDict = null;
        }
        
        return null;
    }
    
    /// <summary>
    /// Returns the "syndicate_data" object as a dictionary, or null when the response has no such
    /// key.
    /// </summary>
    public static Dictionary<string, object> GetAllianceDataFromDict(Dictionary<string, object> dict)
    {
        object allianceDataObj;
        if (dict.TryGetValue("syndicate_data", out allianceDataObj))
        {
            Dictionary<string, object> allianceDataDict = (Dictionary<string,object>)allianceDataObj;
            return allianceDataDict;
        }
        
        return null;
    }
    
    /// <summary>
    /// The order matters. The cached client_data JSON, a whole earlier Serialize output, is applied
    /// first, and the player_data dictionary is applied after it so server values win. The lines
    /// after the catch run on success and on failure alike, so IsInitialized becomes true either
    /// way and only the return value tells the two apart.
    /// </summary>
    public new static bool Load(Dictionary<string, object> dict)
    {
        bool loaded = false;
        try
        {
            Dictionary<string, object> playerDataDict;
            string clientDataString = GetClientDataFromDict(dict, out playerDataDict);

            Dictionary<string, object> healthPackDataBuf = TFUtils.LoadDict(dict, "player_data");
            if (healthPackDataBuf.ContainsKey("factionfeud_team_id"))
            {
            }
            if (healthPackDataBuf.ContainsKey("factionfeud_previous_team_id"))
            {
            }
            if (clientDataString != null)
            {
                Singleton<PlayerInfoScript>.Instance.Deserialize(clientDataString);
            }

            // overwrite cached client_data with server data
            Singleton<PlayerInfoScript>.Instance.Deserialize(playerDataDict);
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXPTable = DataManager<XPTableDataManager,XPTableData>.Instance.GetData("PlayerRank");

            loaded = true;
        }
        catch (Exception serializationException)
        {
        }
        // Runs after the try block, so the rank table is set even when loading threw part way.
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXPTable = DataManager<XPTableDataManager,XPTableData>.Instance.GetData("PlayerRank");
        Singleton<PlayerInfoScript>.Instance.IsInitialized = true;
        return loaded;
    }
    

    /// <summary>
    /// Builds one "key":value fragment. For example, ("n","x") gives "n":"x", ("f",true) gives
    /// "f":1, ("c",3) gives "c":3, and a null value gives "c": with nothing after the colon.
    /// </summary>
    public static string MakeJS(string key, System.Object val)
    {
        string keyString = "\"" + key + "\":";
        if (val is string)
            return keyString + "\"" + val + "\"";
        if (val is bool)
            return keyString + (((bool)val == false) ? "0" : "1");
        if (val != null)
            return keyString + val.ToString();
        else
            return keyString;
    }
    
	/// <summary>
	/// Puts BuildSeasonDaysString output in place of the &lt;timer&gt; token in the localized
	/// countdown text.
	/// </summary>
	public static string BuildTimerString(int seconds)
	{
        string s = LORNETIALocalization.Get("!!TIMER_COUNTDOWN");
        return s.Replace("<timer>", BuildSeasonDaysString(seconds));
    }

    /// <summary>
    /// Gives h:mm:ss with no rollover into days. For example, 3725 gives 1:02:05 and 90000 gives
    /// 25:00:00.
    /// </summary>
    public static string BuildTimerString2(int seconds)
    {
        int hrs = seconds / 3600;
        int min = (seconds - (hrs * 3600)) / 60;
        int sec = seconds % 60;

        return string.Format("{0}:{1}:{2}", hrs.ToString("#0"), min.ToString("0#"), sec.ToString("0#"));
    }

    /// <summary>
    /// Under an hour it shows minutes and seconds, so 125 gives "2:05". With at least one day it
    /// shows days plus the localized day label and zero-padded hours, so 90061 is 25 hours, which
    /// gives 1 day and "1&lt;day&gt;:01". Otherwise it shows hours and minutes, and those hours are
    /// 1 to 23 here, so the "##" format never meets a zero.
    /// </summary>
    public static string BuildTimerStringForHealthPack(int seconds)
    {
        if (seconds < 3600)          //1 hour
        {
            int min = seconds / 60;
            return min.ToString() + ":" + (seconds % 60).ToString("D2");
        }

        int hrs = seconds / 3600;
        int min2 = (seconds - (hrs * 3600)) / 60;

        int day = hrs / 24;
        hrs = hrs % 24;

        string daystr = "";
        if (day > 0)
        {
            daystr = LORNETIALocalization.Get("!!DAY_ABBREV");
            return string.Format("{0}{1}:{2}", day.ToString("##"), daystr, hrs.ToString("00"));
        }

        return string.Format("{0}:{1}", hrs.ToString("##"), min2.ToString("0#"));
    }

    public static string BuildTimerStringForDailyGacha(int seconds)
    {
        string s = LORNETIALocalization.Get("!!DAILY_GACHA_COUNTDOWN");
        // A finished timer shows the localized collect label with "!" instead of a countdown.
        if (seconds == 0)
        {
            return LORNETIALocalization.Get("!!BUTTON_COLLECT") + "!";
        }
        return s.Replace("<timer>", BuildSeasonDaysString(seconds));
    }

    /// <summary>
    /// Shows the two largest units, starting with the first one that is nonzero. For example, 93784
    /// is 1 day 2 hours, which gives "1&lt;d&gt; 02&lt;h&gt;"; 3725 gives "1&lt;h&gt; 02&lt;m&gt;";
    /// 65 gives "1&lt;m&gt; 05&lt;s&gt;"; and 5 gives "05&lt;s&gt;". The leading "##" field is only
    /// used when that unit is above zero, so it never prints as empty.
    /// </summary>
    public static string BuildSeasonDaysString(int seconds)
	{
		int hrs = seconds/3600;
		int min = (seconds-(hrs*3600))/60;
		int sec = seconds%60;

        int day = hrs / 24;
        hrs = hrs % 24;

        string daystr = LORNETIALocalization.Get("!!DAY_ABBREV");
        string hrstr = LORNETIALocalization.Get("!!HR_ABBREV");
        string minstr = LORNETIALocalization.Get("!!MIN_ABBREV");
        string secstr = LORNETIALocalization.Get("!!SEC_ABBREV");

        if (day > 0)
            return string.Format("{0}{1} {2}{3}",day.ToString("##"), daystr, hrs.ToString("00"),hrstr);
        else if (hrs > 0)
            return string.Format("{0}{1} {2}{3}",hrs.ToString("##"), hrstr, min.ToString("00"),minstr);
        else if(min > 0)
            return string.Format("{0}{1} {2}{3}",min.ToString("##"), minstr, sec.ToString("00"), secstr);
        else
			return string.Format("{0}{1}",sec.ToString("00"), secstr);
	}
    
    /// <summary>
    /// Each section serializer already returns JSON text, so the parts are joined inside braces
    /// without re-encoding. A null argument means the live SaveData. The section key names are what
    /// Load later reads back as client_data.
    /// </summary>
    public String Serialize(PlayerSaveData usedSaveData = null)
    {
        if(usedSaveData==null)
            usedSaveData = SaveData;
        
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append('{');
            sb.Append("\"PlayerData\":" + SerializePlayer(usedSaveData) + ",");
            sb.Append("\"ResourceData\":" + SerializeResourceData(usedSaveData) + ",");
            sb.Append("\"TournamentData\":" + SerializeTournamentData(usedSaveData) + ",");
            sb.Append("\"MultiplayerData\":" + SerializeMultiplayerData(usedSaveData) + ",");
            sb.Append("\"PVEProgressionData\":" + SerializeProgressionData(usedSaveData));
        sb.Append('}');
        
        return sb.ToString();
    }
    
    /// <summary>
    /// The version comes from "PlayerInfoVersion" and defaults to 1, which Serialize never writes,
    /// so data from Serialize is always loaded. The version is forced back to 1 afterwards whatever
    /// the input said.
    /// </summary>
    public void Deserialize(string json)
    {
        if (String.IsNullOrEmpty(json))
        {
            return;
        }
        
        Dictionary<string, object> dict = JsonReader.Deserialize<Dictionary<string, object>>(json);
        
        SaveData.version = TFUtils.LoadInt(dict,"PlayerInfoVersion", 1);
        if(SaveData.version >=1)
        {
            SaveData.LoadFromDict(dict);
        }
        SaveData.version = 1;
    }
    
	/// <summary>
	/// Applies a server player_data dictionary through LoadFromDict_New; a null dictionary leaves
	/// SaveData as it is.
	/// </summary>
	public void Deserialize(Dictionary<string, object> data)
	{
		if (data == null)
			return;
        SaveData.LoadFromDict_New(data);

        SaveData.version = 1 ;
    }
    
    /// <summary>
    /// Wraps SavePlayerToDict and writes the result as a JSON object string for the "PlayerData"
    /// section.
    /// </summary>
    public string SerializePlayer(PlayerSaveData usedSaveData = null)
    {
        if(usedSaveData==null)
            usedSaveData = Singleton<PlayerInfoScript>.Instance.SaveData;
        
        Dictionary<string, object> dict = new Dictionary<string, object>();
        SavePlayerToDict(dict, usedSaveData.PlayerData);
        
        string json = JsonWriter.Serialize(dict);
        return json;
    }

    /// <summary>
    /// Every entry uses Add, so writing the same key twice throws ArgumentException. Some keys
    /// differ from the field names, for example PVEStaminaFullAtTime is stored under
    /// "PVEStaminaTime". AnalyticsProperties is stored as a nested JSON string, not as an object.
    /// </summary>
    protected void SavePlayerToDict(Dictionary<string, object> dict, WPPlayerData playerData)
    {
        dict.Add("PlayerName",              playerData.PlayerName);
        dict.Add("MultiplayerPlayerName",   playerData.MultiplayerPlayerName);
        dict.Add("MultiplayerBroadcastTimeLast", playerData.MultiplayerBroadcastTimeLast);
        dict.Add("SelectedWrestlerID",      playerData.SelectedWrestlerID);
        dict.Add("SelectedConsumableIDs",   playerData.SelectedConsumableIDs);
        dict.Add("SelectedDifficulty",      playerData.SelectedDifficulty);
        dict.Add("PVEStaminaTime",          playerData.PVEStaminaFullAtTime);
        dict.Add("PVPStaminaTime",          playerData.PVPStaminaFullAtTime);
        dict.Add("ExtraPVEStamina",         playerData.ExtraPVEStamina);
        dict.Add("ExtraPVPStamina",         playerData.ExtraPVPStamina);
        dict.Add("CreatedAt",               playerData.CreatedAt);
        dict.Add("LevelupAt",               playerData.LevelupAt);
        dict.Add("HighestPurchase",         playerData.HighestPurchase);
        dict.Add("AnalyticsProperties",     JsonWriter.Serialize(playerData.analyticsProperties));
        dict.Add("DailyRewardNoticeProgress",       playerData.DailyRewardNotificationProgress);
        dict.Add("DailyGachaLastReceivedTime",       playerData.DailyGachaLastReceivedTime);
        dict.Add("ChatLastReceivedAt",       playerData.ChatLastReceivedAt);
        dict.Add("AllianceChatLastReceivedAt",       playerData.AllianceChatLastReceivedAt);
		dict.Add("FactionFeudChatLastReceivedAt",       playerData.FactionFeudChatLastReceivedAt);
        dict.Add("UsingFacebook",           playerData.UsingFacebook);
        dict.Add("AdvertCountLifetime",     playerData.AdvertCountLifetime);
        dict.Add("AdvertCountToday",        playerData.AdvertCountToday);
        dict.Add("AdvertCountTodayEnd",     playerData.AdvertCountTodayEnd);
        // Each key joins a prefix with the enum name at that index, so array position i must line
        // up with enum value i.
        for(int i = 0; i < playerData.DisableWarnings.Length; i++)
        {
            dict.Add("DisableWarning" + System.Enum.GetName(typeof(WPPlayerData.DisableWarningType), i), playerData.DisableWarnings[i]);
        }
        for(int i = 0; i < playerData.disableNotifications.Length; i++)
        {
            dict.Add("DisableNotification" + System.Enum.GetName(typeof(WPPlayerData.DisableNotificationType), i), playerData.disableNotifications[i]);
        }
        dict.Add("LocalNotificationsEnabled",     playerData.LocalNotificationsEnabled);

		// The sort type is saved as its enum name, not its number.
		dict.Add("RosterSortType",                playerData.rosterSortType.ToString());
		dict.Add("RosterReverseSort",             playerData.rosterReverseSort);

        // The blocked users go into two parallel lists, where index i of the uuid list belongs
        // with index i of the name list.
        List<string> uuids = new List<string>();
        List<string> userNames = new List<string>();
        var enumer = playerData.GetBlockedUsersEnumerator();
        while (enumer.MoveNext())
        {
            var pair = enumer.Current;
            uuids.Add(pair.Key);
            userNames.Add(pair.Value);
        }

        dict.Add("BlockedUsers_uuid", uuids);
        dict.Add("BlockedUsers_name", userNames);

        // Faction join requests use the same parallel layout, with IDs paired by index with their
        // long times.
        List<string> joinRequestIDs = new List<string>();
        List<long> joinRequestTimes = new List<long>();
        var enumer2 = playerData.JoinRequestedFactions.GetEnumerator();
        while (enumer2.MoveNext())
        {
            var pair = enumer2.Current;
            joinRequestIDs.Add(pair.Key);
            joinRequestTimes.Add(pair.Value);
        }

        dict.Add("RequestedFaction_id", joinRequestIDs);
        dict.Add("RequestedFaction_time", joinRequestTimes);

	    // These four keys exist only while the faction-feud flag is on, so data saved with the
	    // flag off has no feud entries.
	    if(Singleton<UIManager>.Instance.FactionWars_r14_Active)
        {
			dict.Add("FactionFeudBrawlAnims",         Singleton<FactionFeudManager>.Instance.SerializeBrawlMatchMakeAnims());
			dict.Add("FactionFeudBrawlEndAnims",      Singleton<FactionFeudManager>.Instance.SerializeBrawlEndAnims());
			dict.Add("FactionFeudFeudEndAnims",       Singleton<FactionFeudManager>.Instance.SerializeFeudEndAnims());
			dict.Add("FactionFeudFeudStartNotification",       Singleton<FactionFeudManager>.Instance.SerializeFeudStartNotification());
		}

        // The nested notices, boosts and trackers are added after the plain fields, into the same
        // dictionary.
        SaveNoticeToDict(dict, playerData);
        SaveBoostsToDict(dict, playerData);
        SaveFTETrackerToDict(dict, playerData);
    }

    /// <summary>
    /// Both trackers are written as lists of {KEY, VALUE} objects rather than JSON maps.
    /// </summary>
    private void SaveFTETrackerToDict(Dictionary<string, object> dict, WPPlayerData resourceData)
    {
        List<Dictionary<string, object>> ftes = new List<Dictionary<string, object>>();
        var enumorator = resourceData.FTETracker.GetEnumerator();
        while (enumorator.MoveNext())
        {
            var pair = enumorator.Current;
            Dictionary<string, object> valDict = new Dictionary<string, object>();
            valDict.Add("KEY", pair.Key);
            valDict.Add("VALUE", pair.Value);
            ftes.Add(valDict);
        }
        dict.Add("FTETracker", ftes);

        List<Dictionary<string, object>> purchases = new List<Dictionary<string, object>>();
        var pEnumerator = resourceData.PurchaseTracker.GetEnumerator();
        while (pEnumerator.MoveNext())
        {
            var pair = pEnumerator.Current;
            Dictionary<string, object> valDict = new Dictionary<string, object>();
            valDict.Add("KEY", pair.Key);
            valDict.Add("VALUE", pair.Value);
            purchases.Add(valDict);
        }
        dict.Add("PurchaseTracker", purchases);
    }

    public string SerializeProgressionData(PlayerSaveData usedSaveData = null)
    {
        if(usedSaveData==null)
            usedSaveData = Singleton<PlayerInfoScript>.Instance.SaveData;
        
        Dictionary<string, object> dict = new Dictionary<string, object>();
        SaveProgressionToDict(dict, usedSaveData.PVEProgressionData);
        
        string json = JsonWriter.Serialize(dict);
        return json;
    }

    /// <summary>
    /// The tutorial block state comes from TutorialDataManager, not from progressionData, yet it is
    /// saved into the same section.
    /// </summary>
    protected void SaveProgressionToDict(Dictionary<string, object> dict, WPPVEProgressionData progressionData)
    {
        SaveAlreadyCollectedItemsToDict(dict, progressionData);
        SaveQuestProgressionToDict(dict, progressionData);
        DataManager<TutorialDataManager,TutorialState>.Instance.SaveTutorialBlockToDict(dict);
    }
    
    public string SerializeResourceData(PlayerSaveData usedSaveData = null)
    {
        if(usedSaveData==null)
            usedSaveData = Singleton<PlayerInfoScript>.Instance.SaveData;
        
        Dictionary<string, object> dict = new Dictionary<string, object>();
        SaveResourceToDict(dict, usedSaveData.ResourcesData);
        
        string json = JsonWriter.Serialize(dict);
        return json;
    }
    
    /// <summary>
    /// Skins are written only while DevSkin_Active is on, so with it off the "Skins" key is absent.
    /// </summary>
    protected void SaveResourceToDict(Dictionary<string, object> dict, WPResourceData resourceData)
    {
        dict.Add("HealthPackLastUpdated", resourceData.HealthPackLastUpdated);
        SaveBadgesToDict(dict, resourceData);
        SaveWrestlerSortToDict(dict, resourceData);
        if (Singleton<UIManager>.Instance.DevSkin_Active)
        {
            SaveSkinsToDict(dict, resourceData);
        }
    }

    /// <summary>
    /// Only the league is stored. A null argument still falls back to SaveData, even though this
    /// overload has no default value.
    /// </summary>
    public string SerializeTournamentData(PlayerSaveData usedSaveData)
    {
        if(usedSaveData==null)
            usedSaveData = Singleton<PlayerInfoScript>.Instance.SaveData;
        
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("CurrentLeague", usedSaveData.TournamentData.CurrentLeague);
        
        string json = JsonWriter.Serialize(dict);
        return json;
    }

    /// <summary>
    /// Resets the save for a new account: tutorial blocks, selections, rank XP and start times,
    /// with a level-1 event sent to analytics. Both multiplayer teams receive the first two
    /// non-null roster wrestlers without being cleared first. For example, roster [null, A, B, C]
    /// adds A and B to both teams.
    /// </summary>
    public void InitNewSaveFile(PlayerSaveData usedSaveData = null)
    {
        if(usedSaveData==null)
            usedSaveData = SaveData;

        DataManager<TutorialDataManager,TutorialState>.Instance.ResetBlockCompletion();

        usedSaveData.PlayerData.MultiplayerPlayerName = String.Empty;
        usedSaveData.PlayerData.SelectedWrestlerID = String.Empty;
        usedSaveData.PlayerData.SelectedConsumableIDs.Clear();
        usedSaveData.PlayerData.SelectedDifficulty = 0;
        usedSaveData.PlayerData.RankXP = 0;
        usedSaveData.PlayerData.SetTimeForCreation();
        usedSaveData.PlayerData.SetTimeForLevelUp();
        usedSaveData.PlayerData.SetTimeForFTE();
        WPAnalyticsManager.Instance.TrackPlayerLevelup(1, 0);

        usedSaveData.PVEProgressionData.LastActiveQuest = "Start";

		usedSaveData.ResourcesData.WrestlerSorts.Add(new SortEntry(SortTypeEnum.Level, false));

        // setup default multiplayer teams with any wrestlers the player has
        int wrestllerCount = 0;
        foreach (WrestlerItem wrestler in usedSaveData.ResourcesData.Wrestlers)
        {
            if (wrestler == null)
                continue;
            else if (wrestllerCount < 2)
            {
                usedSaveData.MultiplayerData.DefensiveSS.Add(wrestler);
                usedSaveData.MultiplayerData.OffensiveSS.Add(wrestler);
                wrestllerCount += 1;
            }
            else
                break;

        }

        usedSaveData.TournamentData.CurrentLeague = "Unranked";
        usedSaveData.PVEProgressionData.LastActiveQuest = "Start";

    }
    
    /// <summary>
    /// Skips the FTUE and IsInitialized checks that SaveWP makes, so a save goes out even during
    /// the tutorial.
    /// </summary>
    public void SaveWPForTutorialBlockComplete(System.Action blockedSaveComplete = null)
    {
        DoSaveWP(blockedSaveComplete);
    }

    /// <summary>
    /// Saves only when a TutorialController exists, the FTUE is complete and the player is
    /// initialized. Otherwise the callback runs on the next frame without any save. With no
    /// TutorialController at all, nothing happens and the callback is never called.
    /// </summary>
    public void SaveWP(System.Action blockedSaveComplete = null)
    {
        if(Singleton<TutorialController>.HasInstance)
        {
            if (Singleton<TutorialController>.Instance.IsFTUEComplete() && IsInitialized)
            {
                DoSaveWP(blockedSaveComplete);
            }
            else if (blockedSaveComplete != null)
            {
                StartCoroutine(CallLater(blockedSaveComplete));
            }
        }
    }

    /// <summary>
    /// Waits one frame before calling, so the callback never runs inside the SaveWP call itself.
    /// </summary>
    private IEnumerator CallLater(System.Action callback)
    {
        if (callback == null)
            yield break;

        yield return null;
        callback();
    }

    private void DoSaveWP(System.Action blockedSaveComplete)
    {
        // Takes the league from the latest tournament reply, and replaces a null league with an
        // empty string so the serialized value stays a string.
        if (ICMultiplayer.lastTournamentPlayerData != null)
            SaveData.TournamentData.CurrentLeague = ICMultiplayer.lastTournamentPlayerData.leagueID;

        if (SaveData.TournamentData.CurrentLeague == null)
            SaveData.TournamentData.CurrentLeague = string.Empty;

        // The teams must be rebuilt before Serialize, which writes them in the form
        // UpdateMultiplayerData leaves.
        UpdateMultiplayerData();
        string saveDataJson = Serialize();

        TFServerOp thisOp = null;
        Multiplayer.SuccessCallback completeCB = null;
        
        if(blockedSaveComplete != null)
        {
            // The caller's callback runs only on ResponseFlag.SUCCESS; any other result skips it
            // without notice.
            completeCB = delegate (Multiplayer.ResponseFlag result)
            {
                if (result != ResponseFlag.SUCCESS)
                    return;

                blockedSaveComplete();
            };
        }

        thisOp = Multiplayer.Multiplayer.SetClientData(Singleton<SessionManager>.Instance.theSession, saveDataJson, completeCB);
        
        // During the FTUE the block is set up before Execute, so it is already in place when the
        // operation starts.
        if(Singleton<TutorialController>.HasInstance && !Singleton<TutorialController>.Instance.IsFTUEComplete())
        {
            Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.SERVER_MESSAGE, null, thisOp);
        }
        thisOp.Execute();
    }

    /// <summary>
    /// Rebuilds both teams from the current roster. Each entry is replaced by the roster wrestler
    /// with the same Form.ID, or else the first one with the same GroupID, and entries with no
    /// match are dropped. For example, a saved wrestler whose form is gone but whose group still
    /// exists is replaced by that group's roster wrestler. The offensive team also leaves out
    /// wrestlers that are in a faction feud or on a fight card.
    /// </summary>
    public void UpdateMultiplayerData()
    {
        List<BadgeItem> lastEquippedBadges = new List<BadgeItem>();
        List<WrestlerItem> lastEquippedDefaultWrestlers = new List<WrestlerItem>();

        foreach (WrestlerItem wrestler in SaveData.MultiplayerData.DefensiveSS)
        {
            if (wrestler == null)
                continue;

            WrestlerItem defaultW = (wrestler != null) ? SaveData.ResourcesData.Wrestlers.Find(m => m.Form.ID == wrestler.Form.ID) : null;
            if (defaultW == null)
                defaultW = SaveData.ResourcesData.Wrestlers.Find(m => m.Form.GroupID == wrestler.Form.GroupID);

            if (defaultW != null)
            {
                lastEquippedDefaultWrestlers.Add(defaultW);

                int[] badgeNumArr = defaultW.BadgeLoadout;
                for (int badgeIndex = 0; badgeIndex < badgeNumArr.Length; badgeIndex++)
                {
                    int badgeNum = badgeNumArr[badgeIndex];

                    BadgeItem badge = SaveData.ResourcesData.Badges.Find(m => m.UniqueId == badgeNum);
                    if (!lastEquippedBadges.Contains(badge))
                        lastEquippedBadges.Add(badge);
                }
            }
        }
        // The new list holds only roster objects found by Find, so it has no null entries.
        SaveData.MultiplayerData.DefensiveSS = lastEquippedDefaultWrestlers;

        lastEquippedDefaultWrestlers = new List<WrestlerItem>();
        foreach (WrestlerItem wrestler in SaveData.MultiplayerData.OffensiveSS)
        {
            if (wrestler == null)
                continue;

            WrestlerItem defaultW = SaveData.ResourcesData.Wrestlers.Find(m => m.Form.ID == wrestler.Form.ID);
            if (defaultW == null)
                defaultW = SaveData.ResourcesData.Wrestlers.Find(m => m.Form.GroupID == wrestler.Form.GroupID);
            if (defaultW != null && !defaultW.InFactionFeud && !defaultW.InFightCard)
            {
                lastEquippedDefaultWrestlers.Add(defaultW);

                int[] badgeNumArr = defaultW.BadgeLoadout;
                for (int badgeIndex = 0; badgeIndex < badgeNumArr.Length; badgeIndex++)
                {
                    int badgeNum = badgeNumArr[badgeIndex];

                    BadgeItem badge = SaveData.ResourcesData.Badges.Find(m => m.UniqueId == badgeNum);
                    if (!lastEquippedBadges.Contains(badge))
                        lastEquippedBadges.Add(badge);
                }
            }
        }
        SaveData.MultiplayerData.OffensiveSS = lastEquippedDefaultWrestlers;
    }

    private void SaveWrestlersToDict(Dictionary<string, object> dict, WPResourceData resourceData)
    {
        List<Dictionary<string, object>> wrestlers = new List<Dictionary<string, object>>();
        for(int i = 0; i < resourceData.Wrestlers.Count; i++)
        {
            Dictionary<string, object> pDict = new Dictionary<string, object>();
            resourceData.Wrestlers[i].SaveToDict(pDict);
            wrestlers.Add(pDict);
        }
        dict.Add("Wrestlers", wrestlers);
    }
    
    private void SaveBadgesToDict(Dictionary<string, object> dict, WPResourceData resourceData)
    {
        List<Dictionary<string, object>> badges = new List<Dictionary<string, object>>();
        for(int i = 0; i < resourceData.Badges.Count; i++)
        {
            Dictionary<string, object> pDict = new Dictionary<string, object>();
            resourceData.Badges[i].SaveToDict(pDict);
            badges.Add(pDict);
        }
        dict.Add("Badges", badges);
    }
    
    private void SavePostersToDict(Dictionary<string, object> dict, WPResourceData resourceData)
    {
        List<Dictionary<string, object>> posters = new List<Dictionary<string, object>>();
        var enumerator = resourceData.Posters.GetEnumerator();
        while(enumerator.MoveNext())
        {
            var pair = enumerator.Current;
            Dictionary<string, object> valDict = new Dictionary<string, object>();
            valDict.Add("ID", pair.Key.ID);
            valDict.Add("Count", pair.Value);
            posters.Add(valDict);
        }
        dict.Add("Posters", posters);
    }

	/// <summary>
	/// Each sort entry saves its own fields into a separate dictionary.
	/// </summary>
	private void SaveWrestlerSortToDict(Dictionary<string, object> dict, WPResourceData resourceData)
	{
		List<Dictionary<string, object>> wrestlerSorts = new List<Dictionary<string, object>>();
		foreach (var wrestlerSort in resourceData.WrestlerSorts)
		{
			Dictionary<string, object> valDict = new Dictionary<string, object>();
			wrestlerSort.SaveToDict(valDict);
			wrestlerSorts.Add(valDict);
		}
		dict.Add("WrestlerSorts", wrestlerSorts);
	}

    /// <summary>
    /// Writes both teams and the equipped badges as full item dictionaries. DoSaveWP runs
    /// UpdateMultiplayerData first, so the team lists hold no nulls by the time they reach here.
    /// </summary>
    private void SaveMultiplayerDataToDict(Dictionary<string, object> dict, WPMultiplayerData multiplayerData)
    {
        List<Dictionary<string, object>> wrestlers = new List<Dictionary<string, object>>();
        foreach  (WrestlerItem wrestler in multiplayerData.OffensiveSS)
        {
            Dictionary<string, object> valDict = new Dictionary<string, object>();
            wrestler.SaveToDict(valDict);
            wrestlers.Add(valDict);
        }
        dict.Add("OffensiveSS", wrestlers);
        
        wrestlers = new List<Dictionary<string, object>>();
        foreach  (WrestlerItem wrestler in multiplayerData.DefensiveSS)
        {
            Dictionary<string, object> valDict = new Dictionary<string, object>();
            wrestler.SaveToDict(valDict);
            wrestlers.Add(valDict);
        }
        dict.Add("DefensiveSS", wrestlers);

        wrestlers = new List<Dictionary<string, object>>();
        foreach  (BadgeItem wrestler in multiplayerData.EquipedBadges)
        {
            Dictionary<string, object> valDict = new Dictionary<string, object>();
            wrestler.SaveToDict(valDict);
            wrestlers.Add(valDict);
        }
        dict.Add("EquipedBadges", wrestlers);
    }
    
    /// <summary>
    /// The talent totals are written next to the team lists that SaveMultiplayerDataToDict adds.
    /// </summary>
    public string SerializeMultiplayerData(PlayerSaveData usedSaveData)
    {
        if(usedSaveData==null)
            usedSaveData = Singleton<PlayerInfoScript>.Instance.SaveData;
        
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("TotalTalentOfOffensiveSS", usedSaveData.MultiplayerData.TotalTalentOfOffensiveSS);
        dict.Add("TotalTalentOfDefensiveSS", usedSaveData.MultiplayerData.TotalTalentOfDefensiveSS);
        SaveMultiplayerDataToDict(dict, usedSaveData.MultiplayerData);
        
        string json = JsonWriter.Serialize(dict);
        return json;
    }
    
    private void SaveBoostsToDict(Dictionary<string, object> dict, WPPlayerData playerData)
    {
        // BoostController receives the boost list before it is read below, so the list is written
        // in whatever state that call leaves it.
        Singleton<BoostController>.Instance.SaveOneTimeBoosts(playerData.ActiveBoosts);

        List<Dictionary<string, object>> boosts = new List<Dictionary<string, object>>();
        foreach(BoostItem boost in playerData.ActiveBoosts)
        {
            Dictionary<string, object> valDict = new Dictionary<string, object>();
            boost.SaveToDict(valDict);
            boosts.Add(valDict);
        }
        dict.Add("Boosts", boosts);
    }

    /// <summary>
    /// Each notice writes its own fields through SaveToDict into a separate dictionary in the list.
    /// </summary>
    private void SaveNoticeToDict(Dictionary<string, object> dict, WPPlayerData playerData)
    {
        List<Dictionary<string, object>> notices = new List<Dictionary<string, object>>();
        foreach(GameNoticeNode notice in playerData.Notices)
        {
            Dictionary<string, object> valDict = new Dictionary<string, object>();
            notice.SaveToDict(valDict);
            notices.Add(valDict);
        }
        dict.Add("Notices", notices);
    }

    private void SaveAlreadyCollectedItemsToDict(Dictionary<string, object> dict, WPPVEProgressionData progressionData)
    {
        dict.Add("AlreadyCollectedItems", progressionData.AlreadyCollectedItems);
    }

    private void SaveQuestProgressionToDict(Dictionary<string, object> dict, WPPVEProgressionData progressionData)
    {
        string key = "QuestNewStatus-2.0"; // versioning the key as we changed the data structure

        // NewLabelStatus is stored as it is under the versioned key.
        dict.Add(key, progressionData.NewLabelStatus);
    }

    /// <summary>
    /// The flag is set before the request starts, and LoadPortraitCallback clears it whether or not
    /// a texture arrives.
    /// </summary>
    public void OnFacebookLogin()
    {
        LoadingFacebookPortrait = true;
        LORNETIAFacebookPortraitManager.Instance.LoadPortrait(WPFacebookManager.Instance.GetMyUserID(), LoadPortraitCallback, true);
    }

    private void LoadPortraitCallback(Texture2D tex, string err)
    {
        if (tex != null)
        {
            // The replaced texture is destroyed so it does not stay in memory once nothing refers
            // to it.
            if (FacebookPortrait != null) Destroy(FacebookPortrait);
            FacebookPortrait = tex;

        }
        else if (err != null)
        {
        }
        LoadingFacebookPortrait = false;
    }

    /// <summary>
    /// Only each skin's ID is saved; no other skin fields are written.
    /// </summary>
    private void SaveSkinsToDict(Dictionary<string, object> dict, WPResourceData resourceData)
    {
        List<Dictionary<string, object>> skins = new List<Dictionary<string, object>>();
        foreach (var skin in resourceData.Skins)
        {
            Dictionary<string, object> valDict = new Dictionary<string, object>();
            valDict.Add("ID", skin.ID);            
            skins.Add(valDict);
        }
        dict.Add("Skins", skins);
    }
}
