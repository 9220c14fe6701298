/*
 * Tracks which of a fixed set of Unity scenes is current and previous, maps each to its scene
 * name, and drives scene changes through LORNETIASceneManager. LoadScene records the target, marks
 * it unloaded, subscribes to the level-loaded callback, clears the UI stack, then loads either the
 * loading screen or the target directly. OnSceneManagerLevelLoaded sets the loaded flag and
 * unsubscribes, and IsCurrentSceneLoaded reads that flag. It also holds two ReturnLocation values,
 * a return destination and a deep-link jump target, which other code sets and clears.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MisaFen {
	public class SceneFlowManager : LORNETIASingleton<SceneFlowManager>
	{
    	public enum Scene
    	{
    	    AppReloadScene,
			AssetLoader,
			StartUp,
			Loading,
			Connect,
			FrontEnd,
			Battle,

			/// <summary>
			/// SceneCount sizes mSceneMap, so new scenes must go above it; None comes after it and
			/// has no slot in the map.
			/// </summary>
			SceneCount,
			None,
		}
		
    	public enum ReturnLocation
    	{
    	    /// <summary>
    	    /// NotSet = 0 is also the default value of an unassigned field, so mReturnLocation and
    	    /// mDeepLinkJumpLocation start out as NotSet.
    	    /// </summary>
    	    NotSet = 0,
    	
    	    MainMenu = 1,
    	    Map = 2,
    	    SpecialQuests = 3,
    	    Pvp = 4,
	        Map_FTUE_Backstage2 = 5,
	        Map_FTUE_Backstage3 = 6,
	        Map_FTUE_Backstage4 = 7,
	        Store = 8,
	        GachaMain = 9,
	        Inbox = 10,
	        PvPGacha = 11,
	        PremiumGacha = 12,
	        QuestGacha = 13,
	        EventGacha = 14,
    	    AllianceHelp = 15,
    	    BattleLog = 16,
    	    StoreProduct = 17,
    	    Alliance = 18,
    	    PVPMain = 19,
    	    PVPTournament = 20,
    	    PVPMilestoneReward = 21,
    	    PVPLeaderboardReward = 22,
    	    PVPLeaderboard = 23,
    	    PvpPreMatch = 24,
    	    PVEQuest = 25,
    	    Connect = 26,
    	    PVEMap = 27,
			PVELeague = 28,
			Roster = 29,
    	    AppStore = 30,
			Setting = 31,
			Offer = 32,
			PVEDaily = 33,
			PVEMissions= 34,
			PVEBook = 35,
			Inventory = 36,
			Missions = 37,
    	    FightMenu = 38,
    	    BackFromMap = 39,
    	    FightCard = 40,
    	    FightCardHub = 41,
    	    FactionFeud = 42,
    	    RBE = 43,
    	    PVEPrep = 44,
    	    FactionFeudPrep = 45,
    	    FactionDetails = 46,
    	    MyFaction = 47
    	}
    	
	    private string[] mSceneMap = new string[(int)Scene.SceneCount];
		private Scene    mCurrentScene = Scene.None;
		private Scene    mPreviousScene = Scene.None;
		
		private bool 	mSceneIsLoaded = false;
		
		private ReturnLocation mReturnLocation;
		private ReturnLocation mDeepLinkJumpLocation;
		
    	public SceneFlowManager() {
	        mSceneMap[(int)Scene.AppReloadScene] = "AppReloadScene";
	        mSceneMap[(int)Scene.AssetLoader]    = "AssetLoaderScene";
			mSceneMap[(int)Scene.StartUp]     	 = "StartUpScene";
			mSceneMap[(int)Scene.Loading]     	 = "LoadingScreen";
			mSceneMap[(int)Scene.Connect]     	 = "ConnectScene";
			mSceneMap[(int)Scene.FrontEnd]    	 = "FrontEndScene";
			mSceneMap[(int)Scene.Battle]     	 = "BattleScene";
			
			mCurrentScene  = Scene.None;
			mPreviousScene = Scene.None;
			
			// Starts true so IsCurrentSceneLoaded can report a scene that was already open before
			// any LoadScene call.
			mSceneIsLoaded = true;
    	}
    	
    	void Start() 
    	{
    		UnityEngine.Screen.fullScreen = false;
    	}
    	
	    public void ReLoadStartupScene() 
    	{
    		if( LORNETIAResourceManager.Instance.IsUsingAssetBundles() )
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
		
    	void LoadScene(Scene scene, bool bypass = false, bool async = false ) 
    	{
			if (scene == Scene.FrontEnd && Application.isPlaying && Singleton<WPGame>.HasInstance)
			{
				Singleton<WPGame>.Instance.UnloadWrestlers();
			}
			
    	    // The destination is recorded before loading begins, so GetCurrentScene already
    	    // returns it while the loading screen is showing.
    	    mPreviousScene = mCurrentScene;
    	    mCurrentScene = scene;
    	    mSceneIsLoaded = false;

			// Removing the handler before adding it keeps exactly one subscription when LoadScene
			// runs again before the previous load finishes.
			LORNETIASceneManager.Instance.levelLoadedCallback -= OnSceneManagerLevelLoaded;
			LORNETIASceneManager.Instance.levelLoadedCallback += OnSceneManagerLevelLoaded;
			
			if (UIManager.HasInstance)
			{
				UIManager.Instance.ClearStackImmediate(scene);
			}
			
			// Without bypass only the loading screen is loaded here; the requested scene is just
			// recorded in mCurrentScene.
			if (!bypass) 
			{
				if (async) {
					LORNETIASceneManager.Instance.LoadLevelAsync(GetNameFromScene(Scene.Loading));
				}
				else {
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
				
				if (async) {
					// GetCurrentScene returns the scene stored above, so this loads the requested
					// scene directly.
					LORNETIASceneManager.Instance.LoadLevelAsync(GetNameFromScene(GetCurrentScene()));
				}
				else {
					LORNETIASceneManager.Instance.LoadLevel(GetNameFromScene(GetCurrentScene()));
				}
			}
		}
		
		public void OnLoadingScreenLoaded() 
		{
		}
		
		Scene GetSceneFromName(string name) 
		{
			// Linear scan over the map, where "BattleScene" is found at index 6 and yields
			// Scene.Battle; an unknown name yields None.
			for(int i = 0; i < mSceneMap.Length; i++) 
			{
				if(mSceneMap[i] == name) 
				{
					return (Scene)i;
				}
			}
			
			return Scene.None;
		}
		
		public string GetNameFromScene(Scene scene) 
		{
			// SceneCount (7) and None (8) both index past the end of mSceneMap, whose length is 7,
			// so they return null instead of throwing.
			if (scene == Scene.SceneCount || scene == Scene.None) return null;
			
			string name = mSceneMap[(int)scene];
			return name;
		}
		
		public bool InBattleScene() 
		{
			return (GetCurrentScene() == Scene.Battle);
		}
		
		public bool InFrontEnd()
		{
		    return (GetCurrentScene() == Scene.FrontEnd);
		}
		
		public Scene GetCurrentScene() 
		{
			// Resolves lazily from Unity's active scene when nothing has loaded through LoadScene;
			// an unrecognised name leaves None, so the lookup repeats on the next call.
			if(mCurrentScene == Scene.None) 
			{
				mCurrentScene = GetSceneFromName(SceneManager.GetActiveScene().name);
			}
			return mCurrentScene;
		}
		
		public Scene GetPreviousScene() 
		{
			return mPreviousScene;
		}
		
		public bool IsCurrentSceneLoaded() 
		{
			// True only when the scene is known, the scene manager exists and is idle, and the
			// level-loaded callback has fired since the last LoadScene.
			return (GetCurrentScene() != Scene.None && LORNETIASceneManager.HasInstance && !LORNETIASceneManager.Instance.IsBusy() && mSceneIsLoaded);
		}
		
		public override void OnDestroy() 
		{
			if (LORNETIASceneManager.HasInstance)
			{
				// Detaches so the scene manager keeps no callback into this destroyed singleton.
				LORNETIASceneManager.Instance.levelLoadedCallback -= OnSceneManagerLevelLoaded;
			}

			base.OnDestroy();
		}
		
		void OnSceneManagerLevelLoaded() 
		{
		    mSceneIsLoaded = true;
			// Unsubscribing here makes the handler run once per LoadScene call.
			LORNETIASceneManager.Instance.levelLoadedCallback -= OnSceneManagerLevelLoaded;
		}
		
    	public ReturnLocation GetReturnLocation()
        {
            return mReturnLocation;
        }

        public void SetReturnLocation( ReturnLocation location )
        {
            mReturnLocation = location;
        }
			
    	public ReturnLocation GetDeepLinkJumpLocation()
        {
            return mDeepLinkJumpLocation;
        }

        public void SetDeepLinkJumpLocation( ReturnLocation location )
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
    }
}
