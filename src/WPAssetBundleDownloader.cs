/*
 * Runs the startup asset bundle phase. Once the network is reachable and the loader scene is
 * active, it resolves the bundle base URLs from a streaming-assets settings file and, when
 * enabled, a remote version file. It then downloads a fixed list of startup bundles one at a time,
 * and each completion callback requests the next. Two counters, loadCount and doneCount, track
 * progress; Update watches them and opens the next scene when they meet. Character bundles for
 * required wrestlers are later fetched through the same counter scheme and stored on their group
 * data. Errors appear in an in-game popup or, when none exists, a native Android alert whose retry
 * callbacks are queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prime31;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using MisaFen;
using MiniJSON;

/// <summary>
/// Most state lives on the instance: the counters, the URL caches and the character queue. The
/// exceptions are reloadedUI and firstMusicPath, which are static and so outlive any one instance
/// of this persistent singleton.
/// </summary>
public class WPAssetBundleDownloader : LORNETIASingleton<WPAssetBundleDownloader>
{
    /// <summary>
    /// Editor switch read once in Awake. Awake copies it into KFFLODManager.forceLowEndDevice and
    /// resets it to false, so every later name helper that asks IsLowEndDevice picks the low-res
    /// variants.
    /// </summary>
    [SerializeField]
    private bool forceLowResAssets = false;

    [SerializeField]
    private bool useAlternateURL = false;
    [SerializeField]
    private string assetBundleBaseURL_Alternate = null;

    [SerializeField]
    private bool useAlternateURL_ODL = false;
    [SerializeField]
    private string assetBundleODLURL_Alternate = null;

    [SerializeField]
    private bool useAlternateURL_ODB = false;
    [SerializeField]
    private string assetBundleODBURL_Alternate = null;

    /// <summary>
    /// Awake fills empty values with default hi/low Resources folders. The URL setup then hands one
    /// of the two to the resource manager, depending on IsLowEndDevice.
    /// </summary>
    [SerializeField]
    private string resourcePathPrefix_hires = null;
    [SerializeField]
    private string resourcePathPrefix_lores = null;

    /// <summary>
    /// Scene that Update opens once the startup counters meet. Update nulls it afterwards, so the
    /// scene load is requested only once.
    /// </summary>
    [SerializeField]
    private string nextSceneToLoad = null;

    /// <summary>
    /// The preload prefab is created as a child in Awake as the first progress UI. On the first
    /// scene load, OnLevelLoaded replaces it with the prefab named in the next field.
    /// </summary>
    [SerializeField]
    private string preloadAssetBundleDownloaderUIPrefabName = null;
    [SerializeField]
    private string assetBundleDownloaderUIPrefabName = null;

    /// <summary>
    /// Resource that ShowMessage loads and instantiates only when no SimplePopupController exists
    /// yet.
    /// </summary>
    [SerializeField]
    private string simplePopupPrefabName = null;

    [SerializeField]
    private bool disableAssetBundles = false;

    public AudioMixer masterMixer = null;
    /// <summary>
    /// Plays the first music clip taken from the music bundle. Update restarts it whenever it
    /// stops, until a music controller exists; after that, Update destroys this component.
    /// </summary>
    public AudioSource musicAudioSource = null;

    public TMPro.LORNETIATextMeshProUGUI mBuildVersion;

    /// <summary>
    /// One startup download entry. Name is a logical key resolved through GetAssetBundleName. Size
    /// is the weight added to downloadedSize for the progress bar. DoneCallback, when set, receives
    /// the loaded bundle after a successful load.
    /// </summary>
    public class BundleConfig
    {
        public string Name;
        public int Size;
        public Action<AssetBundle> DoneCallback;
        public AssetBundleType BundleType;

        public BundleConfig(string name, int size, AssetBundleType bundleType)
        {
            Name = name;
            Size = size;
            BundleType = bundleType;
        }

        /// <summary>
        /// Resolved on every read, so the result follows the language and device tier at that
        /// moment. For example, wp_resources_tex becomes wp_resources_tex.low on a low-end device.
        /// </summary>
        public string AssetBundleName { get { return GetAssetBundleName(Name); } }
    }


    /// <summary>
    /// InitializeStartUpBundleConfig puts null in the first slot, so StartUpBundleDownload can use
    /// loadCount directly as the index. After StartAssetBundleDownloadCoroutine raises loadCount to
    /// 1, the first real entry is read.
    /// </summary>
    public List<BundleConfig> StartUpAssetBundleList = new List<BundleConfig>();

    /// <summary>
    /// Queue entry for a character load. name is the bundle to fetch. groupID selects the
    /// SSGroupData or AbilityData record that receives the bundle, and assetType decides which of
    /// the two is written.
    /// </summary>
    private class AssetBundleInfo
    {
        public string name;
        public string groupID;
        public AssetBundleAssetType assetType;

        public AssetBundleInfo(string n, string g, AssetBundleAssetType aType = AssetBundleAssetType.None)
        {
            name = n;
            groupID = g;
            assetType = aType;
        }
    }

    /// <summary>
    /// loadCount counts requested loads and doubles as the next startup index; doneCount counts
    /// finished loads. DoneLoadingStartupBundles compares the two.
    /// </summary>
    private int loadCount = 0;
    private int doneCount = 0;
    private WPAssetBundleDownloaderUI ui = null;
    private GameObject simplePopupPrefab = null;

    /// <summary>
    /// Folder prefixes for on-demand bundles. The name helpers append the asset name and lowercase
    /// the result.
    /// </summary>
    private static string ODB_CHARACTER_ASSETBUNDLE_NAME_PREFIX = "odb/characters/";
    private static string ODB_MAP_ASSETBUNDLE_NAME_PREFIX = "odb/maps/";
    private static string ODB_BATTLEBG_ASSETBUNDLE_NAME_PREFIX = "odb/battlebg/";
    private static string ODB_ABILITY_ASSETBUNDLE_NAME_PREFIX = "odb/abilities/";
    private static string ODB_ROSTERANIM_ASSETBUNDLE_NAME_PREFIX = "odb/rosters/";
    private static string ODB_STRIKEPACKAGE_ASSETBUNDLE_NAME_PREFIX = "odb/strikes/";
    private static string ODB_FONTASSET_ASSETBUNDLE_NAME_PREFIX = "odb/fontassets/";
    private static string ODB_PROP_ASSETBUNDLE_NAME_PREFIX = "odb/props/";
    private static string ODB_VICTORY_ASSETBUNDLE_NAME_PREFIX = "odb/victories/";

    /// <summary>
    /// Logical startup names. The same strings are the switch cases in GetAssetBundleName, so
    /// changing one changes which branch matches.
    /// </summary>
    private const string RESOURCE_ASSET_BUNDLE_NAME = "wp_resources";
    private const string RESOURCE_TEX_ASSET_BUNDLE_NAME = "wp_resources_tex";
    private const string RESOURCE_AFTER_FTUE_ASSET_BUNDLE_NAME = "wp_resources_after_ftue";
    private const string SCENE_ASSET_BUNDLE_NAME = "wp_scenes";
    private const string COMMON_ASSET_BUNDLE_NAME = "wp_common";
    private const string SHAREDROSTER_ASSET_BUNDLE_NAME = "odb/rosters/_rostersharedpackage";

    private const string DEFAULT_FIRST_MUSIC_PATH = "BGM/Music_12";
    /// <summary>
    /// Static path of the clip inside the music bundle. LoadMusicPath may replace it from the
    /// settings file, and the MUSIC bundle name is built from it.
    /// </summary>
    private static string firstMusicPath = DEFAULT_FIRST_MUSIC_PATH;

    public const string ON_DEMAND_LOOSE_FOLDER_NAME = "OnDemandLoose";
    public const string ON_DEMAND_BUNDLE_FOLDER_NAME = "ODB";

    /// <summary>
    /// Stops OnConnectionError from stacking popups while one is open. RetryConnectionCallback
    /// clears it.
    /// </summary>
    private bool mShowingErrorMessage;
    /// <summary>
    /// Set on the first Update that sees a reachable network, so starting the download is attempted
    /// only once.
    /// </summary>
    private bool startedAssetBundleDownload;

    /// <summary>
    /// Progress weights. totalDownloadSize is the sum of every startup BundleConfig.Size and
    /// downloadedSize the sum for finished entries. currentAssetBundleSize is the weight of the
    /// load in flight, which GetProgressCallback scales by the manager's progress fraction.
    /// </summary>
    private int totalDownloadSize;
    private int downloadedSize;
    private int musicAssetBundleSize;
    private int commonAssetBundleSize;
    private int sharedRosterAssetBundleSize;
    private int resourceAssetBundleSize;
    private int sceneAssetBundleSize;
    private int currentAssetBundleSize;

    /// <summary>
    /// Static, so the UI swap in OnLevelLoaded happens on the first scene load of the process only.
    /// </summary>
    private static bool reloadedUI;
    private float startTime;
    private const float SESSION_TIMEOUT_TIME = 3f;
    /// <summary>
    /// Number of finished startup entries, a skipped MUSIC failure included. GetLoadProgress
    /// returns it.
    /// </summary>
    private float currentLoadProgress;
    /// <summary>
    /// Raised once per unique character bundle that SetCharacterBundleList queues.
    /// </summary>
    public int totalCharLoadProgress;

    /// <summary>
    /// characterAssetBundleNamesToLoad removes duplicate names, characterAssetBundlesToLoad is the
    /// ordered queue, and loadedCharacterAssetBundles stops a name from being requested twice. All
    /// three are cleared when the queue has been run through.
    /// </summary>
    private List<string> characterAssetBundleNamesToLoad = new List<string>();
    private List<AssetBundleInfo> characterAssetBundlesToLoad = new List<AssetBundleInfo>();
    private HashSet<string> loadedCharacterAssetBundles = new HashSet<string>();
    /// <summary>
    /// Next queue position. It is advanced before a load is requested, so it runs one ahead of the
    /// load in flight.
    /// </summary>
    private int characterAssetBundleIndex;
    /// <summary>
    /// True from the moment a character load is requested until its callback runs.
    /// </summary>
    private bool loadingCharacterAssetBundle;
    /// <summary>
    /// Set when LoadNextCharacterAssetBundle runs past the end of the queue.
    /// </summary>
    public bool IsDoneDownloadingCharacters;

    private bool mClickToProceed;

    /// <summary>
    /// Maps a logical startup name to the real bundle name for the current language and device
    /// tier; any other name gives string.Empty. For example, MUSIC with the default music path on a
    /// high-end device becomes ondemandloose/bgm/music_12.high.
    /// </summary>
    public static string GetAssetBundleName(string startupBundleName)
    {
        switch (startupBundleName)
        {
            case "MUSIC":
                return GetMusicAssetBundleName();
            case "FONT":
                return GetBundleNameByPackageType(ODBPackageType.FONT_ASSET, Language.CurrentLanguage().ToString());
            case COMMON_ASSET_BUNDLE_NAME:
                return GetCommonAssetBundleName();
            case SHAREDROSTER_ASSET_BUNDLE_NAME:
                return GetSharedRosterAssetBundleName();
            case RESOURCE_ASSET_BUNDLE_NAME:
                return GetResourceAssetBundleName();
            case RESOURCE_TEX_ASSET_BUNDLE_NAME:
                return GetResourceAssetBundleNameTex(MisaFen.KFFLODManager.IsLowEndDevice());
            case SCENE_ASSET_BUNDLE_NAME:
                return GetSceneAssetBundleName();
        }

        return string.Empty;
    }

    /// <summary>
    /// Starts at 2.8 while Update's threshold is 3. At launch, about 0.2 seconds without
    /// reachability raise the connection error; after a retry it restarts from 0, so a full 3
    /// seconds must pass.
    /// </summary>
    private float mConnectionWaitTime = 2.8f;
    private bool checkConnection = true;
    /// <summary>
    /// Stays -1 until Update records the elapsed startup time; StartAssetBundleDownload resets it.
    /// </summary>
    private float startupTime = -1;

    public string Hirez_ResourcePathPrefix
    {
        get
        {
            return resourcePathPrefix_hires;
        }
    }

    /// <summary>
    /// Includes the null first slot, so with five real startup bundles it returns 6.
    /// </summary>
    public int totalLoadProgress
    {
        get { return StartUpAssetBundleList.Count; }
    }

    public float GetLoadProgress()
    {
        return currentLoadProgress;
    }

    /// <summary>
    /// Builds the startup order: the null slot, then MUSIC from the loose on-demand source, then
    /// FONT from the on-demand bundle source only when the language needs it. Common, texture
    /// resources, resources and scenes follow, all from the streaming source. Sizes start at 0
    /// until CalculateDownloadSize sets them. The method only appends, so each call adds another
    /// full set.
    /// </summary>
    private void InitializeStartUpBundleConfig()
    {
        StartUpAssetBundleList.Add(null);
        BundleConfig bundleConfig;
        bundleConfig = new BundleConfig("MUSIC", 0, AssetBundleType.OnDemandLoose);
        StartUpAssetBundleList.Add(bundleConfig);
        // The callback is set after Add, but the list holds this same object, so the entry sees
        // it.
        bundleConfig.DoneCallback = FinishLoadMusicAssetBundle;

        AssetBundleType bundleType = AssetBundleType.None;
        bundleType = AssetBundleType.Streaming;
        if (Language.DoesNeedFontAssetODB() == true)
        {
            bundleConfig = new BundleConfig("FONT", 0, AssetBundleType.OnDemandBundle);
            bundleConfig.DoneCallback = FinishLoadFontAssetBundle;
            StartUpAssetBundleList.Add(bundleConfig);
        }

        bundleConfig = new BundleConfig(COMMON_ASSET_BUNDLE_NAME, 0, bundleType);
        StartUpAssetBundleList.Add(bundleConfig);

        bundleConfig = new BundleConfig(RESOURCE_TEX_ASSET_BUNDLE_NAME, 0, bundleType);
        StartUpAssetBundleList.Add(bundleConfig);

        bundleConfig = new BundleConfig(RESOURCE_ASSET_BUNDLE_NAME, 0, bundleType);
        StartUpAssetBundleList.Add(bundleConfig);

        bundleConfig = new BundleConfig(SCENE_ASSET_BUNDLE_NAME, 0, bundleType);
        StartUpAssetBundleList.Add(bundleConfig);



    }


    protected override void Awake()
    {
        LORNETIAMusicController.UpdateMusicStatus();
        SceneManager.sceneLoaded += OnLevelLoaded;
        LORNETIAMemoryManager.GetInstance();


        // The defaults apply only when the serialized fields are empty.
        if (string.IsNullOrEmpty(resourcePathPrefix_hires))
        {
            resourcePathPrefix_hires = "Assets/_hirez/Resources/";
        }

        if (string.IsNullOrEmpty(resourcePathPrefix_lores))
        {
            resourcePathPrefix_lores = "Assets/_lowrez/Resources/";
        }

        InitializeStartUpBundleConfig();

        SQSettings.Init();

        string clientVersionKey = "WPAssetBundleDownloader_ClientVersionString";
        string cachedClientVersion = PlayerPrefs.GetString(clientVersionKey, string.Empty);
        string clientVersion = SessionManager.GetClientVersionString();

        // When no client version is stored, or the stored one differs from the running one, the
        // whole bundle cache is cleared so older bundles are fetched again. The new version is
        // saved at once, so the clear runs once per version change.
        if (string.IsNullOrEmpty(cachedClientVersion) || cachedClientVersion != clientVersion)
        {
            Caching.ClearCache();
            PlayerPrefs.SetString(clientVersionKey, clientVersion);
            PlayerPrefs.Save();
        }

        if (forceLowResAssets)
        {
            forceLowResAssets = false;
            MisaFen.KFFLODManager.forceLowEndDevice = true;
        }

        // Only the preload UI is created here; OnLevelLoaded brings the full UI.
        if (!string.IsNullOrEmpty(preloadAssetBundleDownloaderUIPrefabName))
        {
            GameObject preloadWPAssetBundleDownloaderUIPrefab = LORNETIAResourceManager.Instance.LoadResource(preloadAssetBundleDownloaderUIPrefabName) as GameObject;
            if (preloadWPAssetBundleDownloaderUIPrefab != null)
            {
                GameObject wpAssetBundleDownloaderUIGameObject = this.transform.InstantiateAsChild(preloadWPAssetBundleDownloaderUIPrefab);
                if (wpAssetBundleDownloaderUIGameObject != null)
                {
                    ui = wpAssetBundleDownloaderUIGameObject.GetComponent(typeof(WPAssetBundleDownloaderUI)) as WPAssetBundleDownloaderUI;
                }
            }
        }

        // Kept across scenes so the download callbacks and character loads can outlive the loader
        // scene.
        DontDestroyOnLoad(gameObject);
        base.Awake();
    }

    void Start()
    {
        // Removes the build version label and the step progression text at start, so neither is
        // shown during this flow.
        if (mBuildVersion != null)
        {
            Destroy(mBuildVersion.gameObject);
            mBuildVersion = null;
        }

        if (StepProgressionText != null)
        {
            Destroy(StepProgressionText.gameObject);
            StepProgressionString = string.Empty;
        }
    }

    void OnEnable()
    {
        // Hooks the native alert events, so retry callbacks queued by ShowMessage run whether the
        // alert button is pressed or the alert is cancelled.
        EtceteraAndroidManager.alertButtonClickedEvent += AlertButtonClickedEvent;
        EtceteraAndroidManager.alertCancelledEvent += AlertCancelledEvent;
    }

    void OnDisable()
    {

    }

    void StartAssetBundleDownload()
    {
        // If the resource manager already reports bundle use, both counters are set to 1. That
        // makes DoneLoadingStartupBundles true at once, and Update moves straight to the next
        // scene. Otherwise the URL and download chain starts.
        startTime = Time.realtimeSinceStartup;
        startupTime = -1;

        if (LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles())
        {
            loadCount = 1;
            doneCount = 1;
        }
        else
        {
            StartCoroutine(GetClientVersionFromS3());
        }
    }

    /// <summary>
    /// Queries the size of the file at baseURL + Android/ + name. Returns true with the size on
    /// success, and false with size 0 when the query fails or throws.
    /// </summary>
    public bool GetDownloadSize(string baseURL, string assetBundleName, out int size)
    {
        size = 0;

        string basePlatformURL = baseURL;
        basePlatformURL += "Android/";

        string requestURL = basePlatformURL + assetBundleName;

        try
        {
            if (LORNETIAUtils.GetWebFileSize(requestURL, out size))
            {
                return true;
            }
        }
        catch
        {
            size = 0;
        }

        return false;
    }

    void LoadMusicPath()
    {
        //load first music path

        string jsonString = string.Empty;
        string streamingPath = TFUtils.GetStreamingAssetsFile("asset_bundle_settings.json");
      

        // A path containing :// cannot be opened with File, so it is read through
        // SQSettings.getJsonPath; plain paths are read from disk.
        if (streamingPath.Contains("://"))
        {
            jsonString = SQSettings.getJsonPath(streamingPath);
        }
        else
        {
            jsonString = File.ReadAllText(streamingPath);
        }

        Dictionary<string, object> rootDict = (Dictionary<string, object>)Json.Deserialize (jsonString);
     
        string firstMusicPathKey = "first_music_path";

        // The default music path stays when the key is missing or its value is empty; a non-string
        // value makes the cast throw.
        if (rootDict != null && rootDict.ContainsKey(firstMusicPathKey))
        {
            string fResult = (string)rootDict[firstMusicPathKey];

            if (!string.IsNullOrEmpty(fResult))
            {
                firstMusicPath = fResult;
            }
        }
    }

    /// <summary>
    /// Resolves the three base URLs before any download. Local settings fill the manager when it
    /// has no main URL, and the remote version file is fetched when enabled. The coroutine then
    /// yields frame by frame, with no time limit, until the main and ODL URLs are set. Finally the
    /// URLs and the hi/low prefix are copied into the resource manager.
    /// </summary>
    public IEnumerator GetAssetBundleURLCoroutine()
    {

        if (string.IsNullOrEmpty(LORNETIAAssetBundleManager.Instance.AssetBundleURL))
        {
            GetAssetBundleURLFromLocal();
        }
        if (LORNETIAAssetBundleManager.USE_VERSION_FILE_FROM_S3)
        {
            yield return StartCoroutine(LORNETIAAssetBundleManager.Instance.GetODLUrlFromS3(ErrorVersionCallback));
        }
        while (string.IsNullOrEmpty(LORNETIAAssetBundleManager.Instance.AssetBundleURL))
        {
            yield return null; // wait until get  assetURL from webService
        }
 

        while (string.IsNullOrEmpty(LORNETIAAssetBundleManager.Instance.ODLAssetBundleURL))
        {
            yield return null; // wait until get  assetURL from webService
        }
        LORNETIAResourceManager.Instance.assetBundleBaseURL = GetAssetBundleBaseURL();
        LORNETIAResourceManager.Instance.ODLassetBundleBaseURL = GetODLAssetBundleBaseURL();
        LORNETIAResourceManager.Instance.ODBassetBundleBaseURL = GetODBAssetBundleBaseURL();
        LORNETIAResourceManager.Instance.resourcePathPrefix = !KFFLODManager.IsLowEndDevice() ? resourcePathPrefix_hires : resourcePathPrefix_lores;

    }

    public IEnumerator GetClientVersionFromS3()
    {
        // URL resolution and the startup download setup each run to completion first. The setup
        // ends once the first startup load is requested, and the rest chain through callbacks.
        yield return StartCoroutine(GetAssetBundleURLCoroutine());
        yield return StartCoroutine(StartAssetBundleDownloadCoroutine());
        string basePlatformURL = GetAssetBundleURL(AssetBundleType.OnDemandBundle);
        basePlatformURL += "Android/";


        // The ODB manifest is loaded from the ODB base URL plus Android/ and is not waited for.
        StartCoroutine(LORNETIAAssetBundleManager.Instance.LoadODBManifest(basePlatformURL));
    }
    void ErrorVersionCallback(string errMsg)
    {
        // The retry popup appears only when an error text arrived and no ODL URL is known yet; an
        // error after a URL is obtained is ignored. Retry re-requests the remote URL with this
        // same callback, so the popup can repeat.
        if (!string.IsNullOrEmpty(errMsg) && string.IsNullOrEmpty(LORNETIAAssetBundleManager.Instance.ODLAssetBundleURL))
        {

            ShowMessage(LORNETIALocalization.Get("!!ERROR_LOADING_ASSETS_TITLE") + 80, LORNETIALocalization.Get("!!ERROR_LOADING_ASSETS_BODY") + "\n",
              ErrorVersionRetryCallback, LORNETIALocalization.Get("!!Btn_Retry"));
        }

    }
    void ErrorVersionRetryCallback()
    {

        StartCoroutine(LORNETIAAssetBundleManager.Instance.GetODLUrlFromS3(ErrorVersionCallback));

    }
    /// <summary>
    /// Resets the manager's step count to 0 of 4 and waits until the UI reports it is ready; with
    /// no UI there is no wait. It then reads the music path so the MUSIC name is right. Finally it
    /// raises loadCount, normally from 0 to 1, so StartUpBundleDownload skips the null slot.
    /// </summary>
    IEnumerator StartAssetBundleDownloadCoroutine()
    {
        LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.CurrentLoadStep = 0;
        LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.TotalLoadSteps = 4;

        while (ui != null && !ui.IsReadyToDownload())
        {
            yield return null;
        }
        LoadMusicPath();
        loadCount = loadCount + 1;
        CalculateDownloadSize();
    }

    public IEnumerator FatalError()
    {
        // Loops for as long as the coroutine runs. After each Retry press it waits for the popup
        // priority to return to Normal, then shows the disk-space error again.
        while (true)
        {
            bool bWaitForUI = true;
            ShowMessage(LORNETIALocalization.Get("!!ERROR_LOADING_ASSETS_TITLE"),
                LORNETIALocalization.Get("!!ERROR_LOADING_ASSETS_BODY_NO_SPACE"),
                () => { bWaitForUI = false; },
                LORNETIALocalization.Get("!!Btn_Retry"));
            while (bWaitForUI)
            {
                yield return null;
            }
            while (SimplePopupController.HasInstance && SimplePopupController.Instance.GetPopupPriority() != SimplePopupController.PopupPriority.Normal)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Gives every startup entry a weight of 1, so progress counts bundles rather than bytes. With
    /// five real entries, totalDownloadSize becomes 5 and each finished bundle moves the bar by
    /// 0.2. Null slots are skipped, and the total is added to rather than reset.
    /// </summary>
    void CalculateDownloadSize()
    {
        Caching.maximumAvailableDiskSpace = 1073741824; //1 GB
        long diskSizeInMegabytes = Caching.maximumAvailableDiskSpace / 1024 / 1024;
        diskSizeInMegabytes = Caching.spaceOccupied / 1024 / 1024;
        long cacheFreeSize = Caching.spaceFree / 1024 / 1024;

        bool failedToGetSize = false;
        string err = string.Empty;

        foreach (BundleConfig ab in StartUpAssetBundleList)
        {
            if (ab == null)
            {
                continue;
            }

            ab.Size = 1;

            totalDownloadSize += ab.Size;
        }

        if (failedToGetSize)
        {
            ShowMessage(LORNETIALocalization.Get("!!ERROR_LOADING_ASSETS_TITLE") + 0, LORNETIALocalization.Get("!!ERROR_LOADING_ASSETS_BODY") + "\n Could not get bundle size.\n" + err,
              ErrorRetryCallbackCalc, LORNETIALocalization.Get("!!Btn_Retry"));
        }
        else
        {

            // The loading panel appears before the first request, so it covers the whole download
            // chain.
            LORNETIASingleton<LoadingAnimPanelController>.Instance.ShowAnimPanel();
            StartUpBundleDownload();
        }
    }

    void ErrorRetryCallbackCalc()
    {
        StartCoroutine(RetryCoroutineCalc());
    }

    IEnumerator RetryCoroutineCalc()
    {
        // Waits each frame while a popup of other than Normal priority is active, then
        // recalculates.
        while (SimplePopupController.HasInstance && SimplePopupController.Instance.GetPopupPriority() != SimplePopupController.PopupPriority.Normal)
        {
            yield return null;
        }
        CalculateDownloadSize();
    }

    void FinishLoadMusicAssetBundle(AssetBundle assetBundle)
    {
        // PlayMusic reads the clip from the bundle before it is unloaded here; it may skip
        // playback when the startup bundles are already cached.
        PlayMusic(assetBundle, false);
        if (assetBundle != null)
        {
            LORNETIAAssetBundleManager.Instance.UnloadAssetBundle(assetBundle, false, false);
        }
    }

    void FinishLoadFontAssetBundle(AssetBundle assetBundle)
    {
        // Ignores the bundle argument and loads the font asset for the current language.
        Language.LoadFontAsset(Language.CurrentLanguage());
    }

    /// <summary>
    /// Requests the startup entry at index loadCount. On a full disk it shows a retry popup whose
    /// callback is this method, and loadCount is not advanced, so the retry requests the same
    /// entry. Otherwise loadCount moves on first, and the entry's weight becomes the in-flight
    /// size. Example: with loadCount 1, MUSIC is fetched from the ODL base URL and loadCount
    /// becomes 2.
    /// </summary>
    void StartUpBundleDownload()
    {
        BundleConfig currentBundleConfig = StartUpAssetBundleList[loadCount];

        if (LORNETIAAssetBundleManager.Instance.IsDiskSpaceFull())
        {
            WPAnalyticsManager.Instance.ReportStartupTime("DISK_FULL : Before " + currentBundleConfig.AssetBundleName);

            string message = LORNETIALocalization.Get("!!ERROR_LOADING_ASSETS_BODY_NO_SPACE");
            ShowMessage(LORNETIALocalization.Get("!!ERROR_LOADING_ASSETS_TITLE"),
                 message + "\n",
                  StartUpBundleDownload, LORNETIALocalization.Get("!!Btn_Retry"));
        }
        else
        {
            loadCount++;
            currentAssetBundleSize = currentBundleConfig.Size;
            WPAnalyticsManager.Instance.ReportStartupTime("BUNDLE_DL_START : " + currentBundleConfig.AssetBundleName);
            // The first argument marks loose on-demand loads. The URL follows the entry's bundle
            // type, and the config comes back to the callback as its parameter.
            LORNETIAAssetBundleManager.Instance.LoadAssetBundle(currentBundleConfig.BundleType == AssetBundleType.OnDemandLoose, GetAssetBundleURL(currentBundleConfig.BundleType),
                currentBundleConfig.AssetBundleName, LoadStartupAssetBundleDoneCallback, currentBundleConfig, true, true, currentBundleConfig.BundleType);
        }
    }

    /// <summary>
    /// On success, doneCount, currentLoadProgress and downloadedSize advance and the entry's
    /// DoneCallback runs. The next entry is requested while doneCount + 1 is below the list count;
    /// after the last entry, doneCount gets one extra increment to match loadCount. Trace with six
    /// slots: after the scenes entry, loadCount is 6 and doneCount 5; 6 &lt; 6 fails, so doneCount
    /// becomes 6 and Update sees the startup as done.
    /// </summary>
    void LoadStartupAssetBundleDoneCallback(bool success, string errMsg, AssetBundle assetBundle, object param)
    {
        if (success == true)
        {
            OnAssetBundleLoaded();

            BundleConfig currentBundleConfig = param as BundleConfig;

            currentLoadProgress++;
            downloadedSize += currentBundleConfig.Size;


            long diskSizeInMegabytes = Caching.spaceOccupied / 1024 / 1024;
            long cacheFreeSize = Caching.spaceFree / 1024 / 1024;


            {
                LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.CurrentLoadStep += 1;

                if (currentBundleConfig.DoneCallback != null)
                {
                    currentBundleConfig.DoneCallback(assetBundle);
                }

                // if we downloaded from a different URL, update the resourceManager

                LORNETIAResourceManager.Instance.assetBundleBaseURL = GetAssetBundleBaseURL();
                LORNETIAResourceManager.Instance.ODLassetBundleBaseURL = GetODLAssetBundleBaseURL();
                LORNETIAResourceManager.Instance.ODBassetBundleBaseURL = GetODBAssetBundleBaseURL();
                LORNETIAResourceManager.Instance.resourcePathPrefix = !KFFLODManager.IsLowEndDevice() ? resourcePathPrefix_hires : resourcePathPrefix_lores;
                // Each startup load overwrites this flag by whether it returned a bundle, so the
                // last entry loaded decides the final value.
                LORNETIAResourceManager.Instance.SetUsingAssetBundles(null != assetBundle);
            }

            if (doneCount + 1 < StartUpAssetBundleList.Count)
            {
                StartUpBundleDownload();
            }
            else
            {
                doneCount++;
            }
        }
        else
        {
            BundleConfig failedBundleConfig = param as BundleConfig;

            // A failed MUSIC load shows no popup and moves on to the next startup bundle.
            if (failedBundleConfig.Name == "MUSIC")
            {
                // Counted and chained as the success path does.
                OnAssetBundleLoaded();
                currentLoadProgress++;
                downloadedSize += failedBundleConfig.Size;
                if (doneCount + 1 < StartUpAssetBundleList.Count)
                {
                    StartUpBundleDownload();
                }
                else
                {
                    doneCount++;
                }
                return;
            }

            // Any other failure shows the entry's logical and resolved names. Retry then requests
            // the same entry again.
            ShowMessage(LORNETIALocalization.Get("!!ERROR_LOADING_ASSETS_TITLE") + 1, LORNETIALocalization.Get("!!ERROR_LOADING_ASSETS_BODY") + "\n" + failedBundleConfig.Name + "\n" + failedBundleConfig.AssetBundleName,
              ErrorRetryCallback, LORNETIALocalization.Get("!!Btn_Retry"));
        }
    }

    void ErrorRetryCallback()
    {
        // Undoes the increment StartUpBundleDownload made before the failed request. For example,
        // loadCount goes from 4 back to 3 when slot 3 failed. It then waits for Normal popup
        // priority before re-requesting.
        loadCount--;
        StartCoroutine(RetryCoroutine());
    }

    IEnumerator RetryCoroutine()
    {
        while (SimplePopupController.HasInstance && SimplePopupController.Instance.GetPopupPriority() != SimplePopupController.PopupPriority.Normal)
        {
            yield return null;
        }
        StartUpBundleDownload();
    }

    public void AddTotalCharLoadProgress()
    {
        totalCharLoadProgress++;
    }

    /// <summary>
    /// Returns the queue position, the number of character loads started or skipped, as a count
    /// rather than a fraction.
    /// </summary>
    public float GetCharLoadProgress()
    {
        return characterAssetBundleIndex;
    }

    /// <summary>
    /// Fraction of the queue started: index 3 of 4 gives 0.75. An empty queue counts as complete
    /// (1.0), and so does a finished one, since the queue is cleared at the end.
    /// </summary>
    public float GetCharacterAssetBundleProgress()
    {
		return characterAssetBundlesToLoad.Count > 0 ? 
			characterAssetBundleIndex * 1.0f / characterAssetBundlesToLoad.Count :
			1.0f;
    }

    /// <summary>
    /// Number of unique character bundle names queued; it is 0 once the queue has finished and been
    /// cleared.
    /// </summary>
    public int GetCharacterLoadSteps()
    {
        return this.characterAssetBundleNamesToLoad.Count;
    }

    /// <summary>
    /// Rebuilds the queue. Each required entry of Character type contributes its ID. Each wrestler
    /// whose GroupID equals one of those IDs, ignoring case, contributes the bundle name built from
    /// its own ID. Names are deduplicated, and if either database is null the queue stays empty.
    /// </summary>
    private void SetCharacterBundleList()
    {
        this.characterAssetBundleNamesToLoad.Clear();
        this.characterAssetBundlesToLoad.Clear();

        List<WrestlerData> wrestlerDataList = WrestlerDataManager.Instance.GetDatabase();
        List<RequiredWrestlerData> requiredWrestlerList = RequiredWrestlerDataManager.Instance.GetDatabase();

        if (wrestlerDataList != null && requiredWrestlerList != null)
        {
            List<string> requiredWrestlerIDs = new List<string>();
            foreach (RequiredWrestlerData data in requiredWrestlerList)
            {
                if (data.AssetBundleType == AssetBundleAssetType.Character)
                {
                    requiredWrestlerIDs.Add(data.ID);
                }
            }
            foreach (WrestlerData wd in wrestlerDataList)
			{
                var wrestlerid = wd.ID;
                // Matches against GroupID rather than the wrestler's own ID, so every wrestler of
                // a required group is considered.
                if (requiredWrestlerIDs.Any(s => string.Equals(s, wd.GroupID, StringComparison.OrdinalIgnoreCase)))
                {
                    string charBundleName = GetCharacterAssetBundleName(wrestlerid);
                    if (!string.IsNullOrEmpty(charBundleName) && !this.characterAssetBundleNamesToLoad.Contains(charBundleName))
                    {
                        AddTotalCharLoadProgress();
                        this.characterAssetBundleNamesToLoad.Add(charBundleName);
                        this.characterAssetBundlesToLoad.Add(new AssetBundleInfo(charBundleName, wd.GroupID,
                            AssetBundleAssetType.Character));
                    }
                }
            }

        }
    }

    /// <summary>
    /// Starts the character phase. loadCount rises once here, and LoadNextCharacterAssetBundle adds
    /// the balancing doneCount at the end of the queue, so the counters stay unequal until every
    /// bundle is done. With two bundles and counters at 6/6, loadCount goes 7, 8, 9 and doneCount
    /// 7, 8, 9.
    /// </summary>
    public void LoadCharacterAssetBundles()
    {
        this.characterAssetBundleIndex = 0;

        this.loadedCharacterAssetBundles.Clear();

        this.loadingCharacterAssetBundle = false;
        this.SetCharacterBundleList();

        // The tips slide show runs only for a non-empty queue before the first-time tutorial is
        // complete; it is stopped when the queue finishes.
        if (this.characterAssetBundlesToLoad.Count > 0 && !TutorialController.Instance.IsFTUEComplete())
        {
            StartSlideShow(TipsType.BeforeFTUE);
        }

        this.loadCount++;
        this.LoadNextCharacterAssetBundle();
    }

    /// <summary>
    /// Returns null when the ID is unknown or has no data; SetCharacterBundleList then skips that
    /// wrestler.
    /// </summary>
    private string GetCharacterAssetBundleName(string wrestlerid)
    {
        if (WrestlerDataManager.Instance.ContainsKey(wrestlerid))
        {
            WrestlerData data = WrestlerDataManager.Instance.GetData(wrestlerid, true);
            if (data != null)
            {
                string wrestlerGroup = data.WrestlerGroup;
                string prefabName = data.RawPrefab;

                string charBundleName = GetCharacterAssetBundleName(wrestlerGroup, prefabName, KFFLODManager.IsLowEndDevice());
                return charBundleName;
            }
        }

        return null;
    }

    /// <summary>
    /// Handles one queue position per call. A new name is marked loaded, and the index is advanced
    /// before the request. A name already loaded is skipped: the index advances, both counters rise
    /// equally, and the method recurses. Past the end, it marks characters done, clears the queue,
    /// unloads character bundles once the tutorial is complete and stops the slide show. It then
    /// adds the doneCount that balances the increment in LoadCharacterAssetBundles.
    /// </summary>
    private void LoadNextCharacterAssetBundle(bool loadSceneAssetBundle = false)
    {
        if (characterAssetBundleIndex >= 0 && characterAssetBundleIndex < characterAssetBundlesToLoad.Count)
        {
            if (!this.loadedCharacterAssetBundles.Contains(this.characterAssetBundlesToLoad[characterAssetBundleIndex].name))
            {
                this.loadedCharacterAssetBundles.Add(this.characterAssetBundlesToLoad[characterAssetBundleIndex].name);

                int index = this.characterAssetBundleIndex;
                this.characterAssetBundleIndex++;

                currentAssetBundleSize = 0;

                // The two branches differ only in the base URL: the main one when bundle use is
                // off, the ODB one when it is on.
                bool useODBPath = LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles();
                if (!useODBPath)
                {
                    string bundleUrl = GetAssetBundleBaseURL();
                    LORNETIAAssetBundleManager.Instance.LoadAssetBundle(false, bundleUrl,
                        characterAssetBundlesToLoad[index].name,
                        LoadCharacterAssetBundleDoneCallback, characterAssetBundlesToLoad[index],true,true,AssetBundleType.OnDemandBundle);
                }
                else
                {
                    string bundleUrl = GetODBAssetBundleBaseURL();
                    LORNETIAAssetBundleManager.Instance.LoadAssetBundle(false, bundleUrl,
                        characterAssetBundlesToLoad[index].name,
                        LoadCharacterAssetBundleDoneCallback, characterAssetBundlesToLoad[index],true,true,AssetBundleType.OnDemandBundle);
                }

                loadingCharacterAssetBundle = true;
            }
            else
            {
                this.characterAssetBundleIndex++;
                OnAssetBundleLoaded();
                this.loadCount++;

                this.LoadNextCharacterAssetBundle(loadSceneAssetBundle);
            }
        }
        else
        {
            this.IsDoneDownloadingCharacters = true;

            this.characterAssetBundlesToLoad.Clear();
            this.loadedCharacterAssetBundles.Clear();
            this.characterAssetBundleNamesToLoad.Clear();

            if (TutorialController.Instance.IsFTUEComplete())
            {
                SSGroupDataManager.Instance.UnloadAllCharacterAssetBundles();
            }

            if (SlideShowController.HasInstance)
            {
                SlideShowController.Instance.StopSlideShow();
            }

            OnAssetBundleLoaded();
        }
    }

    /// <summary>
    /// On success, the bundle is stored on the SSGroupData for the entry's group when the type is
    /// Character. Otherwise it goes on the AbilityData when the type is Ability and that ID exists.
    /// Any existing reference is replaced.
    /// </summary>
    void LoadCharacterAssetBundleDoneCallback(bool success, string errMsg, AssetBundle assetBundle, object param)
    {
        this.loadingCharacterAssetBundle = false;
        AssetBundleInfo info = param as AssetBundleInfo;
        if (success == true)
        {
            LORNETIASingleton<LORNETIAResourceManager>.Instance.SetUsingAssetBundles(null != assetBundle);
            if (info != null)
            {
                if (SSGroupDataManager.Instance.ContainsKey(info.groupID))
                {
                    SSGroupData groupData = SSGroupDataManager.Instance.GetData(info.groupID,true);
                    if (groupData != null && info.assetType == AssetBundleAssetType.Character)
                    {
                        if (groupData.characterAssetBundle != null)
                        {
                        }
                        groupData.characterAssetBundle = assetBundle;
                    }
                }
                else if( info.assetType == AssetBundleAssetType.Ability && AbilityDataManager.Instance.ContainsKey(info.groupID))
                {
                    AbilityData abilityData = AbilityDataManager.Instance.GetData(info.groupID,true);
                    if (abilityData != null)
                    {
                        if (abilityData.abilityAnimBundle != null)
                        {
                        }
                        abilityData.abilityAnimBundle = assetBundle;
                    }
                }
            }

            // loadCount rises before the next request so the counters cannot meet while it is in
            // flight; the doneCount for this load follows.
            this.loadCount++;
            this.LoadNextCharacterAssetBundle();

            OnAssetBundleLoaded();
        }
        else
        {
			// The popup shows only the last path segment; for example, odb/characters/a_b shows
			// a_b.
			string[] tokens = info.name.Split('/');
			string assetBundleName = tokens.Last ();

			string errorBody = LORNETIALocalization.Get ("!!ERROR_LOADING_ASSETS_BODY");
			errorBody += "\n";
			errorBody += assetBundleName;
			errorBody += "\n is missing";
			
			ShowMessage(LORNETIALocalization.Get("!!ERROR_LOADING_ASSETS_TITLE") + 3, errorBody,
				ErrorRetryCallback1a, LORNETIALocalization.Get("!!Btn_Retry"));
        }

    }

    void ErrorRetryCallback1a()
    {
        // Fixed values 4 and 3 keep DoneLoadingStartupBundles false while the failed character
        // bundle is re-requested.
        loadCount = 4;
        doneCount = 3;
        StartCoroutine(RetryCoroutine1a());
    }

    IEnumerator RetryCoroutine1a()
    {
        while (SimplePopupController.HasInstance && SimplePopupController.Instance.GetPopupPriority() != SimplePopupController.PopupPriority.Normal)
        {
            yield return null;
        }
        // The base URL is chosen the same way as in LoadNextCharacterAssetBundle.
        bool useODBPath = LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles();
        string bundleUrl = (!useODBPath) ? GetAssetBundleBaseURL() : GetODBAssetBundleBaseURL();
        // The retry reads characterAssetBundlesToLoad one below the current characterAssetBundleIndex,
        // because LoadNextCharacterAssetBundle increments that index before it starts a load.
        LORNETIAAssetBundleManager.Instance.LoadAssetBundle(false, bundleUrl,
            characterAssetBundlesToLoad[characterAssetBundleIndex - 1].name,
            LoadCharacterAssetBundleDoneCallback, characterAssetBundlesToLoad[characterAssetBundleIndex - 1],true,true,AssetBundleType.OnDemandBundle);
    }

    /// <summary>
    /// Marks one requested load as finished. Startup, skipped and character loads all report here.
    /// </summary>
    void OnAssetBundleLoaded()
    {
        doneCount++;
    }

    public bool IsDone()
    {
        // True once the startup counters meet and no character load remains to be started. The
        // counters meet only after the final character callback, so this also covers completion.
        return DoneLoadingStartupBundles() &&
            (this.characterAssetBundlesToLoad.Count <= 0 || characterAssetBundleIndex >= this.characterAssetBundlesToLoad.Count);
    }

    /// <summary>
    /// Prefers the in-game popup: an existing SimplePopupController is reused, or else the named
    /// prefab is loaded and instantiated. With a controller, the message is shown at Normal
    /// priority, the OK button is hidden when no button text is given, and the text is logged.
    /// Without one, a native alert is shown and the retry callback is placed at the front of
    /// alertRetryCallbackStack.
    /// </summary>
    public void ShowMessage(string titleText, string bodyText, SimplePopupController.PopupButtonCallback retryCallback, string retryButtonText)
    {
        if (SimplePopupController.HasInstance && simplePopupPrefab == null)
        {
            simplePopupPrefab = SimplePopupController.Instance.gameObject;
        }
        else if (simplePopupPrefab == null && !string.IsNullOrEmpty(simplePopupPrefabName))
        {
            GameObject simplePopupPrefabPrefab = LORNETIAResourceManager.Instance.LoadResource(simplePopupPrefabName) as GameObject; //just to be consistent with the usage of ui prefab.
            if (simplePopupPrefabPrefab != null)
            {
                simplePopupPrefab = Instantiate(simplePopupPrefabPrefab);
            }
        }

        if (simplePopupPrefab != null && SimplePopupController.HasInstance)
        {
            SimplePopupController.Instance.ShowMessage(titleText, bodyText, retryCallback, retryButtonText, SimplePopupController.PopupPriority.Normal, !BackButtonManager.HasInstance, false);

            if (string.IsNullOrEmpty(retryButtonText))
            {
                SimplePopupController.Instance.OkButton.gameObject.SetActive(false);

            }

            LORNETIADebug.LogCriticalError(titleText + " - " + bodyText);
        }
        else
        {
            alertRetryCallbackStack.Insert(0, retryCallback);
            EtceteraAndroid.showAlert(titleText, bodyText, retryButtonText);
        }
    }

    /// <summary>
    /// Newest callback first: ShowMessage inserts at index 0, and both alert events take index 0.
    /// </summary>
    private List<SimplePopupController.PopupButtonCallback> alertRetryCallbackStack = new List<SimplePopupController.PopupButtonCallback>();

    private void AlertButtonClickedEvent(string button)
    {
        if (alertRetryCallbackStack.Count > 0)
        {
            SimplePopupController.PopupButtonCallback retryCallback = alertRetryCallbackStack[0];
            alertRetryCallbackStack.RemoveAt(0);
            if (retryCallback != null)
            {
                retryCallback();
            }
        }
    }

    /// <summary>
    /// A cancelled alert runs the retry callback too, so dismissing the alert still retries.
    /// </summary>
    private void AlertCancelledEvent()
    {
        if (alertRetryCallbackStack.Count > 0)
        {
            SimplePopupController.PopupButtonCallback retryCallback = alertRetryCallbackStack[0];
            alertRetryCallbackStack.RemoveAt(0);
            if (retryCallback != null)
            {
                retryCallback();
            }
        }
    }

    void Update()
    {
        //if there's no internet connection
        if (checkConnection && Application.internetReachability == NetworkReachability.NotReachable)
        {
            // Time accumulates only while the network is unreachable; reachable frames leave it
            // unchanged.
            mConnectionWaitTime += Time.deltaTime;

            if (mConnectionWaitTime > 3f)
            {
                OnConnectionError();
            }
        }
        else
        {
            // The token argument is unused, and the flag is set whether or not
            // OnDeviceTokenReceived actually starts the download.
            if (!startedAssetBundleDownload)
            {
                OnDeviceTokenReceived(string.Empty);
                startedAssetBundleDownload = true;
            }
        }

        if (Input.GetMouseButtonDown(0))
        {
            mClickToProceed = true;
        }

        // Runs once, because nextSceneToLoad is nulled after the request. Clearing checkConnection
        // also stops network loss from raising the connection popup afterwards.
        if (DoneLoadingStartupBundles() && !string.IsNullOrEmpty(nextSceneToLoad))
        {
            if (startupTime < 0)
            {
                startupTime = Time.realtimeSinceStartup - startTime;
                WPAnalyticsManager.Instance.ReportStartupTime("DOWNLOAD_ASSETBUNDLE");
            }
            WPAnalyticsManager.Instance.TrackLoadingEnds(startupTime, "StartupAssetBundles");
            LORNETIASingleton<LORNETIASceneManager>.Instance.LoadLevelAsync(nextSceneToLoad, NextSceneLoadedCallback);
            nextSceneToLoad = null;
            checkConnection = false;
        }

        // The intro clip does not loop, so it is restarted by hand while no music controller
        // exists. Once one exists, this AudioSource component is destroyed and the field cleared,
        // which ends this block.
        if (musicAudioSource != null && musicAudioSource.clip != null && !musicAudioSource.isPlaying)
        {
            if (!LORNETIAMusicController.HasInstance)
            {
                musicAudioSource.Play();
            }
            else
            {
                Destroy(musicAudioSource);
                musicAudioSource = null;
            }
        }

    }

    void UpdateStepProgressionDisplay()
    {
  
    }

    void NextSceneLoadedCallback()
    {
        // Turns off the wait indicator once the next scene has loaded.
        if (ICWaitIndicator.HasInstance)
        {
            ICWaitIndicator.Instance.disabled = true;
        }
    }

    void PlayMusic(AssetBundle assetBundle, bool bIgnoreCacheCheck = false)
    {
        if (!bIgnoreCacheCheck)
        {
            //Bug fix 886268 - Check to see if the manifest is in the cache.
            //If all the assetbundles are in the cache, then we don't need to start playing music.
            var mainManifest = LORNETIAAssetBundleManager.Instance.GetMainManifest();
            if (mainManifest != null)
            {
                // inCache ends true only if all three names have their manifest hash cached,
                // because the loop stops at the first miss. With bIgnoreCacheCheck set or no
                // manifest, the check is skipped and the music plays.
                string[] startUpBundleNames = { GetCommonAssetBundleName(), GetResourceAssetBundleName(), GetSceneAssetBundleName() };
                bool inCache = false;
                for (int i = 0; i < startUpBundleNames.Length; i++)
                {
                    Hash128 version = mainManifest.GetAssetBundleHash(startUpBundleNames[i]);
                    inCache = Caching.IsVersionCached(startUpBundleNames[i], version);

                    if (!inCache)
                    {
                        break;
                    }
                }

                if (inCache)
                {
                    return;
                }
            }
        }

        AudioClip audioclip = LORNETIAResourceManager.Instance.LoadResource(assetBundle, firstMusicPath, AssetBundleType.OnDemandLoose) as AudioClip;
        if (audioclip != null && musicAudioSource != null)
        {
            musicAudioSource.clip = audioclip;
            musicAudioSource.loop = false;
            musicAudioSource.Play();


            // The settings volume, or 0 when music is disabled, is converted to decibels for the
            // musicVol mixer parameter.
            if (masterMixer != null)
            {
                float actualVolume = LORNETIAMusicController.GetVolumeInSetting();
                if (LORNETIAMusicController.IsMusicDisabled())
                {
                    actualVolume = 0;
                }

                float volDb = LORNETIAMusicController.LinearToDecibel(actualVolume);
                masterMixer.SetFloat("musicVol", volDb);
            }
        }
    }

    public bool IsMusicPlaying()
    {
        if (musicAudioSource != null)
        {
            return musicAudioSource.isPlaying;
        }

        return false;
    }
    public void StopMusic()
    {
        if (musicAudioSource != null)
        {
            musicAudioSource.Stop();
        }
    }

    bool DoneLoadingStartupBundles()
    {
        // loadCount > 0 keeps this false before any request, when both counters are 0.
        return (loadCount > 0 && (doneCount >= loadCount));
    }

    void OnDeviceTokenReceived(string token)
    {
        // The download starts only when the analytics manager exists, the game is not in a battle
        // scene and the active scene is AssetLoaderScene. Otherwise nothing starts, and Update
        // will not try again.
        if (LORNETIAAnalyticsManager.HasInstance && !LORNETIASingleton<SceneFlowManager>.Instance.InBattleScene())
        {
            WPAnalyticsManager.Instance.ReportStartupTime("DOWNLOAD_READY");
            WPAnalyticsManager.Instance.SetProperty("asset_bundle", !KFFLODManager.IsLowEndDevice() ? "high" : "low");

            if (SceneManager.GetActiveScene().name.Equals("AssetLoaderScene"))
            {
                StartAssetBundleDownload();
            }
        }
    }

    void OnLevelLoaded(Scene scenename, LoadSceneMode SceneMode)
    {
        // On the first scene load only, the preload UI is destroyed and replaced with the full
        // downloader UI, parented under this persistent object.
        if (!reloadedUI)
        {
            reloadedUI = true;
            if (!string.IsNullOrEmpty(assetBundleDownloaderUIPrefabName))
            {
                GameObject assetBundleDownloaderUIPrefab = LORNETIAResourceManager.Instance.LoadResource(assetBundleDownloaderUIPrefabName) as GameObject;
                if (assetBundleDownloaderUIPrefab != null)
                {
                    // destroy the old one.
                    if (ui != null)
                    {
                        ui.DestroyUI();
                        ui = null;
                    }
                    GameObject wpAssetBundleDownloaderUIGameObject = this.transform.InstantiateAsChild(assetBundleDownloaderUIPrefab);
                    if (wpAssetBundleDownloaderUIGameObject != null)
                    {
                        ui = wpAssetBundleDownloaderUIGameObject.GetComponent(typeof(WPAssetBundleDownloaderUI)) as WPAssetBundleDownloaderUI;
                    }
                }
            }

            if (ui != null)
            {
            }
        }
    }

    public override void OnDestroy()
    {
        // Removes the scene callback registered in Awake.
        SceneManager.sceneLoaded -= OnLevelLoaded;
        base.OnDestroy();
    }

    void OnConnectionError()
    {
        // Shows one retry popup at a time. Retry only resets the state here, and Update raises the
        // popup again if the network is still unreachable after 3 seconds.
        if (!mShowingErrorMessage)
        {
            mShowingErrorMessage = true;
            string title = LORNETIALocalization.Get("!!WARNING_CONNECTIONERROR");
               string description = LORNETIALocalization.Get("!!WARNING_CONNECTIONERROR_DESC");
            // Click to retry
            ShowMessage(title,description,
              RetryConnectionCallback, LORNETIALocalization.Get("!!BUTTON_RETRY"));
        }
    }

    void RetryConnectionCallback()
    {
        mShowingErrorMessage = false; // so the error can be shown again
        mConnectionWaitTime = 0; // reset wait time for retry
    }

    /// <summary>
    /// Caches of the three base URLs and the two version file URLs, filled by
    /// GetAssetBundleURLFromLocal.
    /// </summary>
    private string m_CachedAssetBundleBaseURL = null;
    private string m_CachedODLAssetBundleBaseURL = null;
    private string m_ODLBundlefileURL = null;
    private string m_CachedODBAssetBundleBaseURL = null;
    private string m_ODBBundlefileURL = null;
    /// <summary>
    /// Highest progress reported so far. GetProgressCallback never reports less, so the bar does
    /// not move backwards.
    /// </summary>
    private float currProgress = 0;

    public bool ShouldTriggerAfterFTUEDownload = false;
    public bool ShouldTriggerSlideShow = false;

    public string GetAssetBundleBaseURL()
    {
        // Read from the manager on the first call only; later changes to the manager's main URL
        // are not seen here.
        if (m_CachedAssetBundleBaseURL == null)
        {
            m_CachedAssetBundleBaseURL = LORNETIAAssetBundleManager.Instance.AssetBundleURL;
        }
        return m_CachedAssetBundleBaseURL;
    }

    /// <summary>
    /// ODB base URL for on-demand bundles, ODL base URL for loose on-demand bundles, and the main
    /// URL for every other type, streaming included.
    /// </summary>
    public string GetAssetBundleURL(AssetBundleType bundleType)
    {
        if (bundleType == AssetBundleType.OnDemandBundle)
        {
            return GetODBAssetBundleBaseURL();
        }
        else if (bundleType == AssetBundleType.OnDemandLoose)
        {
            return GetODLAssetBundleBaseURL();
        }

        return GetAssetBundleBaseURL();
    }

    public bool UseStepLoadSession;
    public bool ForceErrorODB;

    public string StepProgressionString;
    public TMPro.LORNETIATextMeshProUGUI StepProgressionText;

    public string GetODLAssetBundleBaseURL()
    {
        // Re-read from the manager on every call while the remote version file is used, so a URL
        // set later is picked up; otherwise it is cached once.
        if (m_CachedODLAssetBundleBaseURL == null || MisaFen.LORNETIAAssetBundleManager.USE_VERSION_FILE_FROM_S3)
        {
            m_CachedODLAssetBundleBaseURL = LORNETIAAssetBundleManager.Instance.ODLAssetBundleURL;
        }
        return m_CachedODLAssetBundleBaseURL;
    }
    public string GetODBAssetBundleBaseURL()
    {
        if (m_CachedODBAssetBundleBaseURL == null || MisaFen.LORNETIAAssetBundleManager.USE_VERSION_FILE_FROM_S3)
        {
            m_CachedODBAssetBundleBaseURL = LORNETIAAssetBundleManager.Instance.ODBAssetBundleURL;
        }
        return m_CachedODBAssetBundleBaseURL;
    }

    /// <summary>
    /// Gives a folder name only for ODL. Every call in this class leaves _isODL false, so those
    /// names get an empty suffix whatever lowRes is.
    /// </summary>
    private static string GetVariantSuffix(bool lowRes, bool _isODL = false)
    {
        if (_isODL)
        {
            return lowRes ? KFFLODManager.lowResFolderName : KFFLODManager.hiResFolderName;
        }
        else
        {
            return string.Empty;
        }
    }

    public static string GetVariantPrefix(bool lowRes)
    {
        return lowRes ? "low_" : string.Empty;
    }

    public static string GetMusicAssetBundleName()
    {
		// Depends on the static firstMusicPath, so it gives the settings-file path only after
		// LoadMusicPath has run.
		return GetOnDemandLooseAssetBundleName(firstMusicPath);
    }

    public static string GetCommonAssetBundleName()
    {
        return COMMON_ASSET_BUNDLE_NAME.ToLower();
    }

    public static string GetSharedRosterAssetBundleName()
    {
        return SHAREDROSTER_ASSET_BUNDLE_NAME.ToLower();
    }

    public static string GetResourceAssetBundleName()
    {
        return GetResourceAssetBundleName(KFFLODManager.IsLowEndDevice());
    }

    /// <summary>
    /// Returns the after-tutorial bundle when isAfterFTUE is set; lowRes does not change the name.
    /// </summary>
    public static string GetResourceAssetBundleName(bool lowRes, bool isAfterFTUE = false)
    {
        if (isAfterFTUE)
        {
            return RESOURCE_AFTER_FTUE_ASSET_BUNDLE_NAME.ToLower();
        }

        return RESOURCE_ASSET_BUNDLE_NAME.ToLower();
    }

    /// <summary>
    /// Example: true gives wp_resources_tex.low and false gives wp_resources_tex.high.
    /// </summary>
    public static string GetResourceAssetBundleNameTex(bool _lowrez)
    {
        return (RESOURCE_TEX_ASSET_BUNDLE_NAME + "." + GetHiLowVariant(_lowrez)).ToLower();
    }

    public static string GetHiLowVariant(bool _lowrez)
    {
        return (_lowrez) ? "low" : "high";
    }

    public static string GetSceneAssetBundleName()
    {
        return GetSceneAssetBundleName(KFFLODManager.IsLowEndDevice());
    }


    /// <summary>
    /// lowrez does not change the name; both overloads return wp_scenes.
    /// </summary>
    public static string GetSceneAssetBundleName(bool lowrez = false)
    {
        string sceneBundleName = SCENE_ASSET_BUNDLE_NAME ;
        return sceneBundleName.ToLower();
    }

    /// <summary>
    /// Example: group Alpha and prefab Body give odb/characters/alpha_body for both tiers, since
    /// the suffix is empty.
    /// </summary>
    public static string GetCharacterAssetBundleName(string wrestlerGroup, string prefabName, bool lowRes)
    {
        return ((ODB_CHARACTER_ASSETBUNDLE_NAME_PREFIX + wrestlerGroup + "_" + prefabName + GetVariantSuffix(lowRes))
                    .ToLower());
    }

    /// <summary>
    /// Puts the lowercased path under OnDemandLoose and, when _withVariant is set, adds .low or
    /// .high by device tier. For example, the default music path on a high-end device gives
    /// ondemandloose/bgm/music_12.high.
    /// </summary>
    public static string GetOnDemandLooseAssetBundleName(string assetName, bool appendVariantPrefix = true, bool _withVariant = true)
    {
        bool isLowRes = KFFLODManager.IsLowEndDevice();

        if(_withVariant)
            return ("OnDemandLoose/" + assetName + "." + GetHiLowVariant(isLowRes)).ToLower();
        else
           return ("OnDemandLoose/" + assetName).ToLower();
    }

    /// <summary>
    /// With appendVariantPrefix set, the path is first adjusted by FixPathForLowRes; the result is
    /// then placed under ODB and lowercased.
    /// </summary>
    public static string GetOnDemandBundleAssetBundleName(string assetName, bool lowRes, bool appendVariantPrefix = true)
    {
        if (appendVariantPrefix)
            assetName = LORNETIAUtils.FixPathForLowRes(assetName, lowRes);
        return ("ODB/" + assetName + GetVariantSuffix(lowRes)).ToLower();
    }

    /// <summary>
    /// Joins the type's prefix and the asset name, then lowercases. For FONT_ASSET, the caller
    /// passes the current language, so the name is the fontassets prefix plus that language in
    /// lowercase. Unknown types give string.Empty.
    /// </summary>
    public static string GetBundleNameByPackageType(ODBPackageType type, string assetName,bool isLowrez = false)
    {
        switch (type)
        {
            case ODBPackageType.VICTORY:
                return (ODB_VICTORY_ASSETBUNDLE_NAME_PREFIX + assetName + GetVariantSuffix(false)).ToLower();
            case ODBPackageType.ROSTER:
                return (ODB_ROSTERANIM_ASSETBUNDLE_NAME_PREFIX + assetName + GetVariantSuffix(false)).ToLower();
            case ODBPackageType.ABILITY:
                return (ODB_ABILITY_ASSETBUNDLE_NAME_PREFIX + assetName + GetVariantSuffix(false)).ToLower();
            case ODBPackageType.STRIKE:
                return (ODB_STRIKEPACKAGE_ASSETBUNDLE_NAME_PREFIX + assetName + GetVariantSuffix(false)).ToLower();
            case ODBPackageType.FONT_ASSET:
                return (ODB_FONTASSET_ASSETBUNDLE_NAME_PREFIX + assetName + GetVariantSuffix(false)).ToLower();
            case ODBPackageType.CHARACTER_PROP:
                return (ODB_PROP_ASSETBUNDLE_NAME_PREFIX + assetName + GetVariantSuffix(isLowrez)).ToLower();
            case ODBPackageType.MAP:
                return (ODB_MAP_ASSETBUNDLE_NAME_PREFIX + assetName + GetVariantSuffix(isLowrez)).ToLower();
            case ODBPackageType.BATTLEBG:
                return (ODB_BATTLEBG_ASSETBUNDLE_NAME_PREFIX + assetName + GetVariantSuffix(isLowrez)).ToLower();
            default:
                return string.Empty;
        }
    }

    public static string GetHiLoVariantAssetBundleName(string _basename)
    {
        // Unlike the other helpers, this result is not lowercased, so the base name keeps its
        // case.
        return  _basename + "_tex." + GetHiLowVariant(KFFLODManager.IsLowEndDevice());
    }

    public static string GetSSVariantAssetBundleName(string wrestlerGroup, string prefabName, bool lowrez, string variant)
    {
        // Appends _tex and the lowercased variant to the character bundle name; for example,
        // variant High gives odb/characters/alpha_body_tex.high.
        string baseName = GetCharacterAssetBundleName(wrestlerGroup, prefabName, lowrez);
        string name = baseName + "_tex." + variant.ToLower();
        return name;
    }

    /// <summary>
    /// While the manager is busy, progress is (downloadedSize + fraction × currentAssetBundleSize)
    /// / totalDownloadSize. With 2 of 5 unit-weight bundles done and the third half loaded, that is
    /// (2 + 0.5) / 5 = 0.5. When the manager is idle, only finished bundles count. A value below
    /// currProgress is never reported, and the method always returns true.
    /// </summary>
    bool GetProgressCallback(out string msg, out float progress)
    {
        progress = currProgress;
        int currAssetBundleDownloadedSize = 0;
        if (LORNETIAAssetBundleManager.Instance.IsBusy)
        {
			float totalProgress = totalDownloadSize > 0 ?
				(float)(downloadedSize + LORNETIAAssetBundleManager.Instance.GetLoadProgress(true, false) * currentAssetBundleSize) / totalDownloadSize
				: 0.0f;
            currAssetBundleDownloadedSize = (int)(currentAssetBundleSize * LORNETIAAssetBundleManager.Instance.GetLoadProgress(true, false));
            if (currAssetBundleDownloadedSize >= 0 && totalProgress > currProgress)
            {
                progress = totalProgress;
                currProgress = progress;
            }
        }
        else
        {
            if (totalDownloadSize > 0)
            {
                float actualProgress = downloadedSize / (float)totalDownloadSize;
                if (actualProgress > currProgress)
                {
                    progress = actualProgress;
                    currProgress = progress;
                }
            }
        }

        msg = LORNETIALocalization.Get("!!LOADING");

        return true;
    }

    private string ToMB(int bytes)
    {
        // Integer division by 1024 × 1024 truncates: 3,000,000 bytes gives 2.
        return (bytes / 1048576).ToString();
    }

    public bool IsBusyDownloadingCharacterAssetBundles()
    {
        // True while queue positions remain to be started or a requested load has not yet called
        // back.
        return ((this.characterAssetBundlesToLoad.Count > 0 && this.characterAssetBundleIndex < this.characterAssetBundlesToLoad.Count)
            || this.loadingCharacterAssetBundle);
    }

    public void StartSlideShow(TipsType tipType)
    {
        string pref = "UI/All/UI_All_Slide_Show";
        // The slide show is created from its resource prefab only when no instance exists; the tip
        // set is triggered either way.
        if (!SlideShowController.HasInstance)
        {
            GameObject prefab = LORNETIAResourceManager.Instance.LoadResource(pref) as GameObject;
            Instantiate(prefab);
        }
        SlideShowController.Instance.TriggerSlideShow(tipType);
    }

    public void StopSlideShow()
    {
        if (SlideShowController.HasInstance)
        {
            SlideShowController.Instance.StopSlideShow();
        }
    }

    public void SpawnSharedRosterPackage()
    {
        // Instantiates the shared roster package as a persistent object, then finds the bundle
        // holding it through its resolved path and unloads it.
        UnityEngine.Object prefab = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(null, "RosterPackages/" + "_RosterSharedPackage", AssetBundleType.OnDemandBundle);
        if (prefab != null)
        {
            GameObject spawned = (GameObject)Instantiate(prefab);
            DontDestroyOnLoad(spawned);

            // release manifest
            string path = LORNETIASingleton<LORNETIAResourceManager>.Instance.FixPath("RosterPackages/" + "_RosterSharedPackage", true, AssetBundleType.OnDemandBundle);
            AssetBundle assetBundle = LORNETIAAssetBundleManager.Instance.GetAssetBundleForResource(path);
            if (assetBundle != null)
            {
                LORNETIAAssetBundleManager.Instance.UnloadAssetBundle(assetBundle);
            }
        }
    }

    /// <summary>
    /// Reads the same settings file as LoadMusicPath and fills the URL caches. Each value is copied
    /// into the manager only where the manager's value is still empty, so URLs already set
    /// elsewhere take precedence.
    /// </summary>
    private void GetAssetBundleURLFromLocal()
    {
        //load from local json file.
        string jsonString = string.Empty;
        string streamingPath = TFUtils.GetStreamingAssetsFile("asset_bundle_settings.json");
        if (streamingPath.Contains("://"))
        {
            jsonString = SQSettings.getJsonPath(streamingPath);
        }
        else
        {
            jsonString = File.ReadAllText(streamingPath);
        }

        // The file must hold all the URL keys read below; the dictionary indexer throws
        // KeyNotFoundException for a missing one.
        Dictionary<string, object> rootDict = (Dictionary<string, object>)Json.Deserialize (jsonString);

        m_CachedAssetBundleBaseURL = (string)rootDict["asset_bundle_url"];
        m_CachedAssetBundleBaseURL = Application.streamingAssetsPath + "/";

        if (string.IsNullOrEmpty(LORNETIAAssetBundleManager.Instance.AssetBundleURL))
        {
            LORNETIAAssetBundleManager.Instance.AssetBundleURL = m_CachedAssetBundleBaseURL;
        }

        m_CachedODLAssetBundleBaseURL = (string)rootDict["odl_asset_bundle_url"];
        if (string.IsNullOrEmpty(LORNETIAAssetBundleManager.Instance.ODLAssetBundleURL))
        {
            LORNETIAAssetBundleManager.Instance.ODLAssetBundleURL = m_CachedODLAssetBundleBaseURL;
        }

        m_CachedODBAssetBundleBaseURL = (string)rootDict["odb_asset_bundle_url"];

        if (string.IsNullOrEmpty(LORNETIAAssetBundleManager.Instance.ODBAssetBundleURL))
        {
            LORNETIAAssetBundleManager.Instance.ODBAssetBundleURL = m_CachedODBAssetBundleBaseURL;
        }

        // The version file URLs come from SQSettings rather than from the settings file.
        m_ODLBundlefileURL = SQSettings.ODL_VERSION_URL;

        if (string.IsNullOrEmpty(LORNETIAAssetBundleManager.Instance.ODLVersionFileURL))
        {
            LORNETIAAssetBundleManager.Instance.ODLVersionFileURL = m_ODLBundlefileURL;
        }


        m_ODBBundlefileURL = SQSettings.ODB_VERSION_URL;

        if (string.IsNullOrEmpty(LORNETIAAssetBundleManager.Instance.ODBVersionFileURL))
        {
            LORNETIAAssetBundleManager.Instance.ODBVersionFileURL = m_ODBBundlefileURL;
        }
    }
}
