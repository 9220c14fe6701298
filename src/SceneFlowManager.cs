/*
 * Tracks the current and previous scene from a fixed set, maps each to its Unity scene name, and
 * starts loads through LORNETIASceneManager. LoadScene records the target first, clears the UI
 * stack, and either requests the loading screen or, with bypass, loads the target directly. A
 * level-loaded handler subscribed per request sets the flag that IsCurrentSceneLoaded combines
 * with the manager's busy state. Return and deep-link locations are plain stored values with get,
 * set and clear methods.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using MisaFen;


public class SceneFlowManager : LORNETIASingleton<SceneFlowManager>
{
    /// <summary>
    /// Values below SceneCount index mSceneMap; SceneCount sizes that array and None marks an
    /// unknown scene, so neither has a name.
    /// </summary>
    public enum Scene
    {
        AppReloadScene,
        AssetLoader,
        StartUp,
        Loading,
        Connect,
        FrontEnd,
        Battle,
        SceneCount,
        None
    }

    //logic for returning to the page that the user came from
    public enum ReturnLocation
    {
        /// <summary>
        /// NotSet is zero, so it is the default and what both clear methods reset to; later members
        /// number consecutively, so inserting one shifts every value after it.
        /// </summary>
        NotSet = 0,
        MainMenu,
        Map,
        SpecialQuests,
        Pvp,
        Map_FTUE_Backstage2,
        Map_FTUE_Backstage3,
        Map_FTUE_Backstage4,
        Store,
        GachaMain,
        Inbox,
        PvPGacha,
        PremiumGacha,
        QuestGacha,
        EventGacha,
        AllianceHelp,
        BattleLog,
        StoreProduct,
        Alliance, 
        PVPMain,
        PVPTournament,
        PVPMilestoneReward,
        PVPLeaderboardReward,
        PVPLeaderboard,
        PvpPreMatch,
        PVEQuest,        
        Connect,
        PVEMap,
        PVELeague,
        Roster,
        AppStore,
        Setting,
        Offer,
        PVEDaily,
        PVEMissions,
        PVEBook,
        Inventory,
        Missions,
        FightMenu,
        BackFromMap,  // Will go back to FightMenu if from there or wherever we go to the ROAM
        FightCard,
        FightCardHub,
        FactionFeud,
        RBE,
        PVEPrep,//battle entry
        FactionFeudPrep,
        FactionDetails,
        MyFaction,
    }

    //logic for returning to the page that the user came from
    private ReturnLocation mReturnLocation = ReturnLocation.NotSet;

    //deep link handling
    private ReturnLocation mDeepLinkJumpLocation = ReturnLocation.NotSet;


    /// <summary>
    /// Indexed by Scene cast to int; its length is SceneCount (7), so only AppReloadScene through
    /// Battle have slots.
    /// </summary>
    private string[] mSceneMap = new string[(int)Scene.SceneCount];

    public ReturnLocation GetReturnLocation()
    {
        return mReturnLocation;
    }

    public void SetReturnLocation(ReturnLocation location)
    {
        mReturnLocation = location;
    }

    public ReturnLocation GetDeepLinkJumpLocation()
    {
        return mDeepLinkJumpLocation;
    }

    public void SetDeepLinkJumpLocation(ReturnLocation location)
    {
        mDeepLinkJumpLocation = location;
    }

    public void ClearReturnLocation()
    {
        mReturnLocation = ReturnLocation.NotSet;
    }

    public void ClearDeepLinkLocation()
    {
        mDeepLinkJumpLocation = ReturnLocation.NotSet;
    }
    // Use this for initialization
    void Start()
    {
        Screen.fullScreen = false;
    }

    Scene mCurrentScene = Scene.None;
    Scene mPreviousScene = Scene.None;
    /// <summary>
    /// The name table is filled at construction, so lookups work before any Unity message runs.
    /// </summary>
    public SceneFlowManager()
        : base()
    {
        mSceneMap[(int)Scene.AppReloadScene] = "AppReloadScene";
        mSceneMap[(int)Scene.AssetLoader] = "AssetLoaderScene";
        mSceneMap[(int)Scene.StartUp] = "StartUpScene";
        mSceneMap[(int)Scene.Loading] = "LoadingScreen";
        mSceneMap[(int)Scene.Connect] = "ConnectScene";
        mSceneMap[(int)Scene.FrontEnd] = "FrontEndScene";
        mSceneMap[(int)Scene.Battle] = "BattleScene";
        mCurrentScene = Scene.None;
        mPreviousScene = Scene.None;
        mSceneIsLoaded = true;
    }

    /// <summary>
    /// Either path uses LoadScene without bypass, so the loading screen is requested first.
    /// </summary>
    public void ReLoadStartupScene()
    {
        if (LORNETIAResourceManager.Instance.IsUsingAssetBundles())
        {
            LoadScene(Scene.AssetLoader);
        }
        else
        {
            LoadScene(Scene.AppReloadScene);
        }
    }

    public void LoadFrontEndScene()
    {
        LoadScene(Scene.FrontEnd);
    }

    public void LoadBattleScene(bool bypass = false)
    {
        LoadScene(Scene.Battle, bypass);
    }

    public void LoadConnectScene()
    {        
        LoadScene(Scene.Connect);
    }

	public void LoadConnectSceneDirect(bool async = false)
	{        
		LoadScene(Scene.Connect, true, async);
	}

    private void LoadScene(Scene scene, bool bypass= false, bool async = false)
    {
        // Wrestlers are unloaded only when heading to the front end while playing and a WPGame
        // instance exists.
        if (scene == Scene.FrontEnd && Application.isPlaying && Singleton<WPGame>.HasInstance)
        {
            Singleton<WPGame>.Instance.UnloadWrestlers();
        }

        // The target becomes current before loading starts, so InBattleScene and InFrontEnd report
        // the destination mid-load; going from FrontEnd to Battle leaves previous FrontEnd and
        // current Battle.
        mPreviousScene = mCurrentScene;
        mCurrentScene = scene;
        mSceneIsLoaded = false;
        // Removing before adding leaves a single subscription even if LoadScene runs again before
        // the last load finished.
        LORNETIASceneManager.Instance.levelLoadedCallback -= OnSceneManagerLevelLoaded;
        LORNETIASceneManager.Instance.levelLoadedCallback += OnSceneManagerLevelLoaded;

        if (Singleton<UIManager>.HasInstance)
        {
            Singleton<UIManager>.Instance.ClearStackImmediate(scene);
        }
        // Without bypass only the loading screen is requested here; this method never loads the
        // target itself.
        if (!bypass)
        {
            if (async)
            {
                LORNETIASceneManager.Instance.LoadLevelAsync(GetNameFromScene(Scene.Loading));
            }
            else
            {
                LORNETIASceneManager.Instance.LoadLevel(GetNameFromScene(Scene.Loading));
            }
        }
        else
        {
            if (!bypass && KFFLODManager.IsLowEndDevice())
                {
                LORNETIASceneManager.Instance.ShowBusyIcon(true);
                LORNETIASceneManager.Instance.hideBusyIconWhenLevelLoaded = true;
                }

            if (async)
            {
                // GetCurrentScene returns the scene assigned above, so this loads the requested
                // target directly.
                LORNETIASceneManager.Instance.LoadLevelAsync(GetNameFromScene(GetCurrentScene()));
            }
            else
            {
                LORNETIASceneManager.Instance.LoadLevel(GetNameFromScene(GetCurrentScene()));
            }
        }
    }

    public void OnLoadingScreenLoaded()
    {
    }

    private Scene GetSceneFromName(string name)
    {
        // A name absent from the table yields None; "BattleScene" sits at index 6, giving Battle.
        for (int i = 0; i < mSceneMap.Length;i++ )
        {
            if (mSceneMap[i] == name)
            {
                return (Scene)i;
            }
        }
        return Scene.None;
    }

    public string GetNameFromScene(Scene scene)
    {
        // SceneCount equals the table length and None lies past it, so indexing with either would
        // throw.
        if (scene == Scene.SceneCount || scene == Scene.None)
            return null;

        string name = mSceneMap[(int)scene];

        return name;
    }

    public bool InBattleScene()
    {
        return GetCurrentScene() == Scene.Battle;
    }

    public bool InFrontEnd()
    {
        return GetCurrentScene() == Scene.FrontEnd;
    }

    public Scene GetCurrentScene()
    {
        // While still None, the active Unity scene is looked up; an unmapped name keeps None, so
        // the lookup repeats on the next call.
        if( mCurrentScene == Scene.None)
        {
            mCurrentScene = GetSceneFromName(SceneManager.GetActiveScene().name);
        }
        return mCurrentScene;
    }

    public Scene GetPreviousScene()
    {
        return mPreviousScene;
    }

    /// <summary>
    /// Cleared by LoadScene and set by OnSceneManagerLevelLoaded; starts true so the first scene
    /// counts as loaded.
    /// </summary>
    bool mSceneIsLoaded = true;
    public bool IsCurrentSceneLoaded()
    {
        // Requires a known scene, an existing scene manager that is not busy, and a level-loaded
        // callback since the last LoadScene.
        return (GetCurrentScene() != Scene.None && LORNETIASceneManager.HasInstance && !LORNETIASceneManager.Instance.IsBusy() && mSceneIsLoaded);
    }

    public override void OnDestroy()
    {
        if (LORNETIASceneManager.HasInstance)
        {
            // Detaches the handler so a pending level-loaded callback cannot reach this destroyed
            // object.
            LORNETIASceneManager.Instance.levelLoadedCallback -= OnSceneManagerLevelLoaded;
        }
        base.OnDestroy();
    }

    void OnSceneManagerLevelLoaded()
    {
        mSceneIsLoaded = true;
        // The handler removes itself, so later level loads leave the flag alone until LoadScene
        // subscribes again.
        LORNETIASceneManager.Instance.levelLoadedCallback -= OnSceneManagerLevelLoaded;
    }
}
