using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Ionic.Zip;
using MiniJSON;
using MisaFen;
using UnityEngine;

/// <summary>
/// Owns the session with the game server and brings the game up to "ready":
/// version check (forced update and legacy-server expiry through ServerVersionInfo), game data
/// (the blueprint zip from the server, then LoadingManager.LoadAll), login once the player's id
/// is known, then the player's data (PlayerInfoScript.Load and the Multiplayer reads below).
/// The server is http://127.0.0.1:{port}/ with the one setting "port" of
/// StreamingAssets/server_settings.json; the environment variable GAME_SERVER_PORT overrides it.
/// </summary>
public class SessionManager : Singleton<SessionManager>
{
    public enum States
    {
        START = 0,
        VERSION_CHECK = 1,
        LOAD_DATA = 2,
        WAITING_FOR_USERID = 3,
        LOGIN = 4,
        LOAD_USER = 5,
        READY = 6,
        UPDATE_REQUIRED = 7,
        FAILED = 8,
    }

    public const string SERVER_PORT_ENV = "GAME_SERVER_PORT";
    public const string SERVER_SETTINGS_FILE = "server_settings.json";

    /// <summary>
    /// Resume analytics are sent only while this is true; the store clears it while its
    /// purchase dialog has the app in the background.
    /// </summary>
    public static bool useResumeAnalytics = true;

    /// <summary>
    /// Called once when the session becomes ready.
    /// </summary>
    public Action OnReadyCallback;

    /// <summary>
    /// Raised when the version check, the login or the player's data fails.
    /// </summary>
    public event Action OnUserLoginFail;

    public Session theSession { get; private set; }
    public States State { get; private set; }
    public bool UserLoginFailed { get; private set; }
    public bool IsVersionCheckStarted { get; private set; }
    public bool IsDataLoadingStarted { get; private set; }

    /// <summary>
    /// Steps of the version-check phase: server address read, version answered.
    /// </summary>
    public int totalInitProgress { get { return 2; } }

    /// <summary>
    /// Steps of the player phase: login, player record, and each read in UserLoadOps.
    /// </summary>
    public int totalUserLoadProgress { get { return 2 + UserLoadOps.Length; } }

    private static readonly string BlueprintZipFile = "blueprints.zip";

    /// <summary>
    /// The player's state that the front end reads without asking for it.
    /// </summary>
    private static readonly Func<Session, MessageCallback, TFServerOp>[] UserLoadOps =
    {
        Multiplayer.Multiplayer.GetWrestlers,
        Multiplayer.Multiplayer.GetAllCurrency,
        Multiplayer.Multiplayer.GetAllCurrencyRegenerationTimers,
        Multiplayer.Multiplayer.GetAllPosters,
        Multiplayer.Multiplayer.GetAllTokens,
        Multiplayer.Multiplayer.GetAllColorTP,
        Multiplayer.Multiplayer.GetXP,
        Multiplayer.Multiplayer.GetPVEProgress,
    };

    private int mInitProgress;
    private int mUserLoadProgress;
    private bool mLoggedIn;
    private bool mDataLoaded;
    private float mReadyTime;
    private string[] mLoginRequest;
    private ZipFile mBlueprintZip;
    private string mBlueprintZipPath;

    /// <summary>
    /// Answer of one SQServer call, filled on the worker thread and read by the coroutine.
    /// </summary>
    private class Reply
    {
        public volatile bool done;
        public Dictionary<string, object> data;
        public byte[] bytes;
        public HttpStatusCode status;
    }

    private void Start()
    {
        StartCoroutine(Run());
    }

    private void OnApplicationPause(bool paused)
    {
        if (!paused && useResumeAnalytics && IsReady())
        {
            LORNETIAAnalyticsManager.Instance.TrackEvent("sys.resume", new Dictionary<string, object>());
        }
    }

    public static string GetClientVersionString()
    {
        return Application.version;
    }

    public bool IsReady()
    {
        return State == States.READY;
    }

    public bool IsLoggedIn()
    {
        return mLoggedIn;
    }

    public bool IsLoadDataDone()
    {
        return mDataLoaded;
    }

    public float GetInitProgress()
    {
        return mInitProgress;
    }

    public float GetUserLoadProgress()
    {
        return mUserLoadProgress;
    }

    /// <summary>
    /// Server id of the logged-in player; null before login.
    /// </summary>
    public string PlayerID
    {
        get { return (theSession != null && theSession.ThePlayer != null) ? theSession.ThePlayer.playerId : null; }
    }

    /// <summary>
    /// Logs in as soon as the game data is loaded (at once when it already is). Only the first
    /// call counts.
    /// </summary>
    public void Login(string name, string fbToken, string platformId, string adId)
    {
        if (mLoginRequest == null)
        {
            mLoginRequest = new string[] { name, fbToken, platformId, adId };
        }
    }

    /// <summary>
    /// Fetches the currencies again without holding the UI.
    /// </summary>
    public void RequestCurrencyUpdate()
    {
        if (IsReady())
        {
            Multiplayer.Multiplayer.GetAllCurrency(theSession, null).Execute();
        }
    }

    /// <summary>
    /// Reports the seconds from ready until the main menu has been filled.
    /// </summary>
    public void ReportTimeFromReadyToPopulate()
    {
        if (IsReady())
        {
            WPAnalyticsManager.Instance.TrackLoadingEnds(Time.realtimeSinceStartup - mReadyTime, "ready_to_populate");
        }
    }

    /// <summary>
    /// A JSON file of the session's blueprint zip (e.g. "Blueprints/db_Gem.json") as T; default
    /// when there is no zip, no such entry, or the JSON is not a T.
    /// </summary>
    public T GetJsonAssetFromZip<T>(string pathInZip)
    {
        if (mBlueprintZip == null && !string.IsNullOrEmpty(mBlueprintZipPath) && File.Exists(mBlueprintZipPath))
        {
            mBlueprintZip = ZipFile.Read(mBlueprintZipPath);
        }
        if (mBlueprintZip == null)
        {
            return default(T);
        }
        ZipEntry entry = mBlueprintZip[pathInZip.Replace('\\', '/')];
        if (entry == null)
        {
            return default(T);
        }
        string text;
        using (MemoryStream stream = new MemoryStream())
        {
            entry.Extract(stream);
            text = System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }
        object value = Json.Deserialize(text);
        return (value is T) ? (T)value : default(T);
    }

    /// <summary>
    /// Closes the zip after the data load; a later GetJsonAssetFromZip opens it again from the
    /// cached file.
    /// </summary>
    public void UnloadBlueprint()
    {
        if (mBlueprintZip != null)
        {
            mBlueprintZip.Dispose();
            mBlueprintZip = null;
        }
    }

    /// <summary>
    /// Ends this session (the reload scene calls it); the next Instance starts a new one.
    /// </summary>
    public void Destroy()
    {
        StopAllCoroutines();
        UnloadBlueprint();
        ICMultiplayer.sessionToken = string.Empty;
        ICMultiplayer.sessionTokenTime = 0;
        theSession = null;
        mLoggedIn = false;
        UnityEngine.Object.Destroy(gameObject);
    }

    private IEnumerator Run()
    {
        // The segmentation (feature gates, blueprint variants) starts with the session, whatever
        // our server answers, so that it has its variables before a reload (Retry) tears the
        // scene down.
        DetachedSingleton<GameSegmentationManager>.Instance.Initialize();

        // The popups before the data load (connection error, update required) read the shipped
        // text table; the data load then reads the server's.
        yield return StartCoroutine(LocalizationDataManager.Instance.Load());
        LocalizationDataManager.Instance.Unload();

        // Version check.
        State = States.VERSION_CHECK;
        IsVersionCheckStarted = true;
        theSession = new Session(new SQServer(ReadServerUrl()));
        mInitProgress = 1;

        Reply version = new Reply();
        theSession.Server.GetVersionInfo((data, status) => Answer(version, data, null, status));
        while (!version.done)
        {
            yield return null;
        }
        if (version.status != HttpStatusCode.OK || version.data == null || !(version.data.ContainsKey("data")))
        {
            LoginFailed();
            yield break;
        }
        ServerVersionInfo versionInfo = ServerVersionInfo.ReadJson(version.data["data"] as Dictionary<string, object>);
        Version clientVersion = ParseVersion(GetClientVersionString());
        if (versionInfo.IsLegacyVersion(clientVersion))
        {
            // An older client may keep using the legacy server of its version until that expires;
            // otherwise it has to update.
            string legacyUrl = versionInfo.getLegacyServerUrl(clientVersion, TFUtils.ServerTimeUtc);
            if (string.IsNullOrEmpty(legacyUrl))
            {
                State = States.UPDATE_REQUIRED;
                string updateUrl = versionInfo.updateUrl;
                Singleton<SimplePopupController>.Instance.ShowMessage(
                    LORNETIALocalization.Get("!!UPDATE_REQUIRED_TITLE"),
                    LORNETIALocalization.Get("!!UPDATE_REQUIRED_MESSAGE"),
                    () => Application.OpenURL(updateUrl),
                    LORNETIALocalization.Get("!!BUTTON_OK"),
                    SimplePopupController.PopupPriority.ServerError);
                yield break;
            }
            theSession = new Session(new SQServer(legacyUrl));
        }
        mInitProgress = 2;

        // Game data: the blueprint zip of the server, then every data manager. The feature gates
        // and blueprint variants of the segmentation come first, as the data load reads them.
        State = States.LOAD_DATA;
        IsDataLoadingStarted = true;
        while (!DetachedSingleton<GameSegmentationManager>.Instance.IsReady)
        {
            yield return null;
        }
        Reply blueprints = new Reply();
        theSession.Server.GetBlueprints((bytes, status) => Answer(blueprints, null, bytes, status));
        while (!blueprints.done)
        {
            yield return null;
        }
        if (blueprints.status == HttpStatusCode.OK && blueprints.bytes != null && blueprints.bytes.Length > 0)
        {
            mBlueprintZipPath = Path.Combine(Application.temporaryCachePath, BlueprintZipFile);
            Directory.CreateDirectory(Path.GetDirectoryName(mBlueprintZipPath));
            File.WriteAllBytes(mBlueprintZipPath, blueprints.bytes);
        }
        yield return StartCoroutine(LoadingManager.Instance.LoadAll(() => { mDataLoaded = true; }));
        while (!mDataLoaded)
        {
            yield return null;
        }

        // The player's id comes from the platform sign-in, which ends in Login().
        State = States.WAITING_FOR_USERID;
        RequestUserId();
        while (mLoginRequest == null)
        {
            yield return null;
        }

        State = States.LOGIN;
        Reply login = new Reply();
        theSession.Server.Login(mLoginRequest[0], mLoginRequest[1], mLoginRequest[2], mLoginRequest[3], GetClientVersionString(), (data, status) => Answer(login, data, null, status));
        while (!login.done)
        {
            yield return null;
        }
        Dictionary<string, object> loginData = (login.status == HttpStatusCode.OK && login.data != null) ? login.data.TryLoadDict("data") : null;
        if (loginData == null)
        {
            LoginFailed();
            yield break;
        }
        ICMultiplayer.sessionToken = loginData.LoadString("session", string.Empty);
        ICMultiplayer.sessionTokenTime = loginData.LoadLong("session_time", 0);
        TFUtils.ServerTimeDiff = TFUtils.EpochTimeMillisToUTC(loginData.LoadLong("server_time", TFUtils.EpochTimeMillis())) - DateTime.UtcNow;
        theSession.SetLogin(new Data.Player(loginData.LoadString("player_id", string.Empty), loginData.LoadBool("is_new", false)),
                            loginData.LoadString("auth_method", string.Empty),
                            loginData.TryLoadDict("settings") ?? new Dictionary<string, object>());
        mLoggedIn = true;
        mUserLoadProgress = 1;

        // The player's data.
        State = States.LOAD_USER;
        Dictionary<string, object> playerDict = loginData.TryLoadDict("player");
        if (playerDict == null || !PlayerInfoScript.Load(playerDict))
        {
            LoginFailed();
            yield break;
        }
        if (theSession.ThePlayer.isNew)
        {
            // A new player's save starts fresh: the tutorial from the beginning, default teams.
            PlayerInfoScript.Instance.InitNewSaveFile();
        }
        mUserLoadProgress = 2;

        // One read at a time, in order.
        foreach (Func<Session, MessageCallback, TFServerOp> makeOp in UserLoadOps)
        {
            bool answered = false;
            bool succeeded = false;
            makeOp(theSession, (success, dict) =>
            {
                succeeded = success;
                answered = true;
            }).Execute();
            while (!answered)
            {
                yield return null;
            }
            if (!succeeded)
            {
                LoginFailed();
                yield break;
            }
            mUserLoadProgress++;
        }

        // The offers come through the game's OffersManager (ConnectScene): the segmentation asks
        // it whenever its offer lists change, at start before the session can answer, so the
        // login asks it once; its reply refreshes the displays that show offers.
        OffersManager.UpdateOffersAndDisplays();
        ICMultiplayer.Instance.SubscribePlayerChannel();

        State = States.READY;
        mReadyTime = Time.realtimeSinceStartup;
        if (OnReadyCallback != null)
        {
            OnReadyCallback();
        }
    }

    /// <summary>
    /// Starts the platform sign-in that ends in PlayerInfoScript.DoLogin: through the Facebook
    /// manager when the scene has one, else directly once the platform id is known.
    /// </summary>
    private void RequestUserId()
    {
        WPFacebookManager facebook = UnityEngine.Object.FindObjectOfType<WPFacebookManager>();
        if (facebook != null)
        {
            facebook.Init();
        }
        else
        {
            StartCoroutine(LoginWhenPlatformIdReady());
        }
    }

    private IEnumerator LoginWhenPlatformIdReady()
    {
        while (!Singleton<PlayerInfoScript>.Instance.IsStartupPlatformIDReady)
        {
            yield return null;
        }
        Singleton<PlayerInfoScript>.Instance.DoLogin();
    }

    private void LoginFailed()
    {
        State = States.FAILED;
        UserLoginFailed = true;
        if (OnUserLoginFail != null)
        {
            OnUserLoginFail();
        }
    }

    private static void Answer(Reply reply, Dictionary<string, object> data, byte[] bytes, HttpStatusCode status)
    {
        reply.data = data;
        reply.bytes = bytes;
        reply.status = status;
        reply.done = true;
    }

    private static Version ParseVersion(string text)
    {
        Version version;
        return Version.TryParse(text, out version) ? version : new Version(1, 0);
    }

    /// <summary>
    /// The loopback address with GAME_SERVER_PORT or the "port" of StreamingAssets/server_settings.json.
    /// </summary>
    public static string ReadServerUrl()
    {
        string port = Environment.GetEnvironmentVariable(SERVER_PORT_ENV);
        if (string.IsNullOrEmpty(port))
        {
            string path = TFUtils.GetStreamingAssetsFile(SERVER_SETTINGS_FILE);
            Dictionary<string, object> settings = File.Exists(path) ? Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object> : null;
            port = settings == null ? string.Empty : settings.LoadString("port", string.Empty);
        }
        return "http://127.0.0.1:" + port + "/";
    }
}
