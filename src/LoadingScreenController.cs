/*
 * Shows the loading screen while the next scene loads additively and keeps it up until that
 * scene's asset bundles are preloaded. Start begins LoadLevelCo, which starts the slide show and
 * then DisplayLoadingScreen. That coroutine preloads bundles and loads the scene named by
 * SceneFlowManager. It then waits for an outside SetLock(false) and for every name queued by
 * AddToLoadList to be reported by PreloadDoneCallback. In the front end the slide show then stops
 * and the controller destroys itself and its camera. In battle that happens only when
 * HideWaitIndicator brings the shared static wait count to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using TMPro;
using UnityEngine;

// Handles the loading screen shown while the next scene is loaded

public class LoadingScreenController : Singleton<LoadingScreenController>
{
	public Camera LoadingCamera;
	[SerializeField]
	private LORNETIATextMeshProUGUI mBuildVersion;
	/// <summary>
	/// Set once the session is ready, so Update stops calling SetupVersionInfo.
	/// </summary>
	private bool mInitializedVersionInfo;
	public bool LoadNextSceneManually;
	public bool LoadBattleDirectly;
	/// <summary>
	/// Set by outside callers such as GotoFrontEnd; while true, DisplayLoadingScreen waits before
	/// it checks the preload counts.
	/// </summary>
	private bool mIsLocked;
	private float startTime;
	/// <summary>
	/// shouldLoadList holds each queued bundle name once and doneLoadList each name reported done;
	/// AddToLoadList and PreloadDoneCallback raise the matching counter with each new name.
	/// </summary>
	private List<string> shouldLoadList = new List<string>();
	private List<string> doneLoadList = new List<string>();
	public UITweenController HideLoadingScreenTween;
	public bool ReadyToMoveForward;

	/// <summary>
	/// Static, so the count survives this controller being destroyed; it counts wait indicator
	/// shows not yet matched by HideWaitIndicator.
	/// </summary>
	private static int waitShowCount;
	private int shouldLoadCount;
	private int doneLoadingCount;
	private float debugClickCount;

	private void Start()
	{
		// The native indicator stays up until DestroySelf hides it.
		Singleton<ICWaitIndicator>.Instance.ShowNative();
		StartCoroutine(LoadLevelCo());
		
		// The logo panel prefab is created only when no busy icon controller exists yet.
		if(!Singleton<BusyIcon3DController>.HasInstance)
		{
			string path = "DORTEDEX_LogoPanel";
			GameObject prefab = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(path) as GameObject;
			if(prefab != null)
			{
				Instantiate(prefab);
			}
		}
	}

	public IEnumerator LoadLevelCo()
	{
		startTime = Time.realtimeSinceStartup;
		StartSlideShow(TipsType.Common);
		yield return null;
		StartCoroutine(DisplayLoadingScreen());
	}

	public void SetLock(bool aLock)
	{
		mIsLocked = aLock;
	}

	private IEnumerator DisplayLoadingScreen()
	{
		// Each HideWaitIndicator call lowers the count by one, so this brings any shows left from
		// an earlier load down to zero.
		while(waitShowCount > 0)
		{
			HideWaitIndicator();
		}
		yield return new WaitForSeconds(0.5f); // wait for native indicator to deactivate

		SceneFlowManager.Scene mCurrentScene = LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene();
		SceneFlowManager.Scene mPreviousScene = LORNETIASingleton<SceneFlowManager>.Instance.GetPreviousScene();

		LORNETIASingleton<LORNETIAResourceManager>.Instance.ForceStopAllResourceCoroutine(true);
		// Bundle loads retry on error when SceneFlowManager reports a battle scene.
		bool retryOnError = LORNETIASingleton<SceneFlowManager>.Instance.InBattleScene();
		// Preloading is queued before the scene load, so the counts are set before the wait below.
		PreloadAssetBundles(retryOnError);
		// An interstitial is shown only on the way from battle back to the front end, with ads
		// active and the placement turned on for this player.
		if(Singleton<UIManager>.Instance.InterstitialAds_Active && mPreviousScene == SceneFlowManager.Scene.Battle && mCurrentScene == SceneFlowManager.Scene.FrontEnd && DetachedSingleton<GameSegmentationManager>.Instance.IsAdvertPlacementActive(WPAdsPlacementType.Interstitial))
		{
			LORNETIASingleton<WPAdsManager>.Instance.ShowInterstitial(WPAdsPlacementType.Interstitial);
		}
		// The scene is added beside this one, which stays up and covers the load.
		AsyncOperation asyncLoadLevel = LORNETIASingleton<LORNETIASceneManager>.Instance.LoadLevelAdditiveAsync(LORNETIASingleton<SceneFlowManager>.Instance.GetNameFromScene(mCurrentScene));
		while(!asyncLoadLevel.isDone)
		{
			yield return null;
		}

		// Work out the ftue block where the player is or used to be
		if(!KFFLODManager.IsLowEndDevice() && mCurrentScene == SceneFlowManager.Scene.FrontEnd && !IsFTUEComplete())
		{
			QuestData activeQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
			string prevFTUE = "Q_FTUE_";
			string ftueTutorialBlock = "Backstage";
			string tutorialBlockID = null;
			// Tutorial block takes priority over quest
			if (Singleton<PlayerInfoScript>.Instance.StateData.currentTutorialBlock != null &&
				Singleton<PlayerInfoScript>.Instance.StateData.currentTutorialBlock.ID.StartsWith(ftueTutorialBlock))
			{
				tutorialBlockID = Singleton<PlayerInfoScript>.Instance.StateData.currentTutorialBlock.ID;
			}
			// Active tutorial, but tutorial block has been cleared
			else if (activeQuest != null && activeQuest.ID.StartsWith(prevFTUE))
			{
				int lastFTUEIndex = int.Parse(activeQuest.ID.Substring(prevFTUE.Length));
				int currentFTUEIndex = (lastFTUEIndex + 1);
				tutorialBlockID = ftueTutorialBlock + currentFTUEIndex.ToString();
			}
		}

		// We need to wait frontend until other UI are loaded and initialized
		if(mCurrentScene == SceneFlowManager.Scene.Battle || 
			mCurrentScene == SceneFlowManager.Scene.FrontEnd)
		{
			// Held here for as long as a caller keeps the lock set.
			while(mIsLocked)
			{
				yield return null;
			}

			string waitList = string.Empty;
			foreach(string item in shouldLoadList)
			{
				waitList += "\n" + item;
			}

			float now = Time.timeSinceLevelLoad;
			bool printed = false;
			// The wait has no time limit, so every name queued with AddToLoadList needs a matching
			// PreloadDoneCallback. With 5 queued and 4 reported, the screen stays up.
			while(doneLoadingCount < shouldLoadCount)
			{
				float timePast = Time.timeSinceLevelLoad - now;
				if((int)timePast == 10 && !printed)
				{
					printed = true;
				}
				yield return null;
			}

			// This increment is later matched by HideWaitIndicator, and the controller is
			// destroyed only when that brings the count to zero.
			if(mCurrentScene == SceneFlowManager.Scene.Battle)
			{
				// Only show busy indicator when loading battle
				++waitShowCount;
				Singleton<ICWaitIndicator>.Instance.Show();
			}
			ReadyToMoveForward = true;
			// StopSlideShow() with no arguments binds to the private overload, which destroys this
			// controller and its camera once the slide show stops.
			if(mCurrentScene == SceneFlowManager.Scene.FrontEnd)
			{
				StopSlideShow();
			}
			if(Singleton<LoadingAnimPanelController>.HasInstance)
			{
				Singleton<LoadingAnimPanelController>.Instance.DestroyAnimPanel();
			}
		}

		// Measured in real time from LoadLevelCo, so it includes the 0.5 second wait and ignores
		// time scale.
		float elapsed = Time.realtimeSinceStartup - startTime;
		WPAnalyticsManager.Instance.TrackLoadingEnds(elapsed, "LoadingScreen_" + mCurrentScene);
	}

	/// <summary>
	/// Does nothing when the count is already zero. The call that brings it to zero hides the
	/// indicator and stops the slide show through the private overload, which also destroys the
	/// loading screen.
	/// </summary>
	public static void HideWaitIndicator()
	{
		if(waitShowCount > 0)
		{
			--waitShowCount;
			if (waitShowCount <= 0)
			{
				waitShowCount = 0;
				Singleton<ICWaitIndicator>.Instance.Hide();
				Singleton<LoadingScreenController>.Instance.StopSlideShow();
			}
		}
	}

	/// <summary>
	/// Runs only when the resource manager reports LoadSSFromODB. In battle it queues each side's
	/// skin, ability and strike props against the other side's characters, plus victory animations
	/// and the battle background. In the front end it queues the map theme of the furthest league.
	/// Each name goes through AddToLoadList first, so a bundle is started and counted once.
	/// </summary>
	private void PreloadAssetBundles(bool _retryOnError = false)
	{
		List<WrestlerItem[]> all_wrestlers = new List<WrestlerItem[]>();
		all_wrestlers.Add(Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers);
		all_wrestlers.Add(Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers);

		SceneFlowManager.Scene mCurrentScene = LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene();

		// For FUT_CONTENT preload
		if(LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadSSFromODB())
		{
			if(mCurrentScene == SceneFlowManager.Scene.Battle)
			{
				List<CharacterPropData> all_props = new List<CharacterPropData>();
				
				// The arena defaults to the FTUE league's and is replaced by the active quest
				// league's when there is one.
				string _arena = DataManager<LeagueDataManager, LeagueData>.Instance.GetData("League_FTUE", true).Arena;
				if(Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuestLeague != null)
				{
					_arena = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuestLeague.Arena;
				}

				// reset random victories selection
				DataManager<VictoryAnimDataManager, VictoryAnimData>.Instance.ResetRandomVictory();

				// Index 0 is the player's group and 1 the opponent's; Mathf.Abs(i-1) picks the
				// other group, 1 for i=0 and 0 for i=1.
				for(int i = 0; i < 2; i++)
				{
					List<CharacterType> opponent_types = new List<CharacterType>();
					foreach(WrestlerItem opp in all_wrestlers[Mathf.Abs(i-1)])
					{
						if(opp == null)
						{
							continue;
						}

						// Collection characters these wrestlers will encounter
						if(!opponent_types.Contains(opp.Form.SSGroup.CharacterType))
						{
							opponent_types.Add(opp.Form.SSGroup.CharacterType);
						}
						else
						{
							continue;
						}
					}

					// go through my wrestlers and load their specific props against the characters on the other team
					foreach(WrestlerItem wrestler in all_wrestlers[i])
					{
						if(wrestler == null)
						{
							continue;
						}

						// Skin visual, always load
						if(AddToLoadList(wrestler.EquipedSkinVisual.ID))
						{
							wrestler.EquipedSkinVisual.LoadCharacterAssetBundleAsync(PreloadDoneCallback, wrestler.EquipedSkinVisual.ID, string.Empty, _retryOnError);
						}

						// Abilities
						if(wrestler.AbilitySet != null)
						{
							foreach(AbilityItem ability in wrestler.AbilitySet)
							{
								if(ability == null)
								{
									continue;
								}
								

								// Ability props go into all_props without duplicates and are
								// queued after both groups are done.
								CharacterPropInfo propInfo = new CharacterPropInfo(PropTargetType.Ability, PlayerType.User, -1, -1, ability.Form);
								List<CharacterPropData> propDataList = DataManager<CharacterPropDataManager, CharacterPropData>.Instance.GetProps(propInfo, wrestler.Form.SSGroup.ID, _arena);
								foreach(CharacterPropData propData in propDataList)
								{
									if(!all_props.Contains(propData))
									{
										all_props.Add (propData);
									}
								}

								// Ability animator for skip and taunt
								if(ability.Form.abilityAnimBundle == null && !string.IsNullOrEmpty(ability.Form.AnimTrigger) && AddToLoadList(ability.Form.AnimTrigger))
								{
									ability.Form.LoadAbilityAssetBundleAsync(PreloadDoneCallback, ability.Form.AnimTrigger, _retryOnError);
								}
							}
						}

						foreach(CharacterType type in opponent_types)
						{
							// Strike base, in case there are missing props for this strike type in Database
							if(AddToLoadList(wrestler.Form.ID + "_STRIKE"))
							{
								wrestler.EquipedSkinVisual.LoadODBAssetBundleAsync(ODBPackageType.STRIKE, PreloadDoneCallback, wrestler.Form.ID + "STRIKE", _retryOnError);
							}

							// s from 0 to 3 and l from 0 to 1 give 8 queries per opponent type;
							// they don't depend on the type, so AddToLoadList drops the repeats.
							for(int s = 0; s < 4; s++)
							{
								for(int l = 0; l < 2; l++)
								{
									CharacterPropInfo propInfo = new CharacterPropInfo(PropTargetType.Strike, PlayerType.User, s, l, null);
									List<CharacterPropData> propDataList = DataManager<CharacterPropDataManager, CharacterPropData>.Instance.GetProps(propInfo, wrestler.Form.SSGroup.ID, _arena);
									foreach(CharacterPropData propData in propDataList)
									{
										if(AddToLoadList(propData.ID))
										{
											propData.LoadODBAssetBundleAsync(PreloadDoneCallback, propData.ID);
										}
									}
								}
							}
						}
					}

					// Called once per group with its index, which picks that group's slot if a
					// random victory is set.
					LoadVictoryAnimations(all_wrestlers[i], i);
				}



				foreach(CharacterPropData propData in all_props)
				{
					if(AddToLoadList(propData.ID))
					{
						propData.LoadODBAssetBundleAsync(PreloadDoneCallback, propData.ID);
					}
				}

				// preload battle background
				if(Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest != null && AddToLoadList(Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID + "_BattleBG"))
				{
					Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.LoadBattleBGAssetBundleAsync(PreloadDoneCallback, Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID + "_BattleBG");
				}
			}

			// Preload frontend background if current scene is front end
			if(mCurrentScene == SceneFlowManager.Scene.FrontEnd)
			{
				// The furthest league, its map template and its theme must all exist here.
				LeagueData furthestLeague = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.FindFurthestLeague();
				MapNodeTemplateData currentTemplate = Singleton<LeagueManager>.Instance.GetLeagueMapTemplateData(furthestLeague.ID);

				MapThemeData theme = DataManager<MapThemeDataManager, MapThemeData>.Instance.GetData(currentTemplate.BGTheme, true);
				if(theme.mapAssetBundle == null && AddToLoadList(theme.ID))
				{
					theme.LoadMapAssetBundleAsync(PreloadDoneCallback, theme.ID);
				}
			}
		}
	}

	/// <summary>
	/// Tries the exclusive lookup with true first, then the lookups with false, mf and the one with
	/// 1 as ms. mf is queued with ms when both are found, ms alone when only it is found, and with
	/// neither a random victory is set for slot i.
	/// </summary>
	private void LoadVictoryAnimations(WrestlerItem[] player_group, int i)
	{
		VictoryAnimData victory = DataManager<VictoryAnimDataManager, VictoryAnimData>.Instance.FindExlusiveVictory(player_group, true);
		if(victory != null)
		{
			if(AddToLoadList(victory.ID))
			{
				victory.LoadVictoryAssetBundleAsync(PreloadDoneCallback, victory.ID);
			}
		}
		else
		{
			VictoryAnimData mf_victory = DataManager<VictoryAnimDataManager, VictoryAnimData>.Instance.FindExlusiveVictory(player_group, false);
			VictoryAnimData ms_victory = DataManager<VictoryAnimDataManager, VictoryAnimData>.Instance.FindExlusiveVictory(player_group,false,1);

			if(mf_victory != null)
			{
				if(AddToLoadList(mf_victory.ID))
				{
					mf_victory.LoadVictoryAssetBundleAsync(PreloadDoneCallback, mf_victory.ID);
				}

				if(ms_victory != null)
				{
					if(AddToLoadList(ms_victory.ID))
					{
						ms_victory.LoadVictoryAssetBundleAsync(PreloadDoneCallback, ms_victory.ID);
					}
				}

			}
			else if(mf_victory == null && ms_victory != null)
			{
				if(AddToLoadList(ms_victory.ID))
				{
					ms_victory.LoadVictoryAssetBundleAsync(PreloadDoneCallback, ms_victory.ID);
				}

			}
			else if(mf_victory == null && mf_victory == null)
			{
				DataManager<VictoryAnimDataManager, VictoryAnimData>.Instance.SetRandomVictory(i);
				victory = DataManager<VictoryAnimDataManager, VictoryAnimData>.Instance.SelectedVictories[i];
				if(AddToLoadList(victory.ID))
				{
					victory.LoadVictoryAssetBundleAsync(PreloadDoneCallback, victory.ID);
				}
			}
		}
	}

	/// <summary>
	/// Adds to shouldLoadCount instead of starting over, then returns it. In battle it adds two per
	/// non-null wrestler on each side, so 3 and 3 add 12. In the front end it adds one when the map
	/// theme bundle isn't loaded.
	/// </summary>
	private int GetTotalLoadCount(SceneFlowManager.Scene scene)
	{
		if(scene == SceneFlowManager.Scene.Battle)
		{
			shouldLoadCount += UnityExtensions.FindAll(Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers, (WrestlerItem m) => {return m != null;}).Count * 2; // * 2 to load props for both types of skins A and B
			shouldLoadCount += UnityExtensions.FindAll(Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers, (WrestlerItem m) => {return m != null;}).Count * 2;
		}

		LeagueData furthestLeague = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.FindFurthestLeague();
		MapNodeTemplateData currentTemplate = Singleton<LeagueManager>.Instance.GetLeagueMapTemplateData(furthestLeague.ID);

		MapThemeData theme = DataManager<MapThemeDataManager, MapThemeData>.Instance.GetData(currentTemplate.BGTheme, true);
		if(scene == SceneFlowManager.Scene.FrontEnd && theme.mapAssetBundle == null)
		{
			shouldLoadCount++;
		}

		return shouldLoadCount;
	}

	/// <summary>
	/// Returns true only the first time a name is seen, which is the caller's signal to start the
	/// load; repeats leave the count unchanged.
	/// </summary>
	private bool AddToLoadList(string _name)
	{
		if(!shouldLoadList.Contains(_name))
		{
			shouldLoadList.Add(_name);
			shouldLoadCount++;
			return true;
		}
		return false;
	}

	public void PreloadDoneCallback(AssetBundle bundle, object param)
	{
		// The param is the name given when the load started; a repeated report of the same name
		// counts once.
		string bundleName = param as string;
		if(doneLoadList.Contains(bundleName))
		{
			return;
		}
		doneLoadList.Add(bundleName);
		doneLoadingCount++;
	}

	/// <summary>
	/// Lists, one per line, names that were queued but not yet reported; empty when all are done.
	/// </summary>
	private string GetUndone()
	{
		string undone = string.Empty;
		foreach(string bundleName in shouldLoadList)
		{
			string foundInDone = doneLoadList.Find( (string m) => { return m == bundleName; } );
			if(foundInDone == null)
			{
				undone += "\n" + bundleName;
			}
		}
		return undone;
	}

	public bool IsPreloadDone()
	{
		// With nothing queued both counts are zero and this returns true.
		return shouldLoadCount <= doneLoadingCount;
	}

	private void StopSlideShow()
	{
		StopSlideShow(DestroySelf);
	}

	private void DestroySelf()
	{
		// Hides the native indicator shown in Start, then destroys the loading camera and this
		// object.
		Singleton<ICWaitIndicator>.Instance.HideNative();
		Destroy(LoadingCamera.gameObject);
		Destroy(gameObject);
	}

	private void Update()
	{
		// Setup version information
		if(!mInitializedVersionInfo)
		{
			SetupVersionInfo();
		}

		// Inspector flags run their action once and are cleared.
		if(LoadNextSceneManually)
		{
			LoadLevelForLowEnd();
			LoadNextSceneManually = false;
		}

		if(LoadBattleDirectly)
		{
			LoadBattleSceneDirectly();
			LoadBattleDirectly = false;
		}
	}

	private IEnumerator StepLoadYieldingCo(float _clickCount, string _startStr)
	{
		yield return null;
	}

	private void SetupVersionInfo()
	{
		string manifestVersion = LORNETIAAndroidPlugin.GetManifestVersionName();
		string manifestVersionCode = LORNETIAAndroidPlugin.GetManifestVersionCode().ToString();

		bool sessionReady = Singleton<SessionManager>.Instance.IsReady();
		if(!sessionReady)
		{
			return;
		}

		// The flag is set only after the session is ready, so Update keeps retrying until then.
		mInitializedVersionInfo = true;

		if(mBuildVersion != null)
		{
			mBuildVersion.text = string.Empty;
		}
	}

	/// <summary>
	/// True when any non-empty entry in MiscParams.FtueLastBlocks names a completed block; false
	/// for an empty list or when none is completed.
	/// </summary>
	public bool IsFTUEComplete() 
	{
		TutorialDataManager.TutorialBlock block = null;

		for(int i = 0; i < MiscParams.FtueLastBlocks.Length; i++) 
		{
			if(!string.IsNullOrEmpty(MiscParams.FtueLastBlocks[i])) 
			{
				block = DataManager<TutorialDataManager, TutorialState>.Instance.GetBlock(MiscParams.FtueLastBlocks[i]);
				
				if(block != null && block.Completed) 
				{
					return true;
				}
			}
		}

		return false;
	}

	public void StartSlideShow(TipsType tipType)
	{
		string path = "UI/All/UI_All_Slide_Show";
		// The prefab is created only once; TriggerSlideShow then runs on the existing or newly
		// created controller.
		if (!Singleton<SlideShowController>.HasInstance)
		{
			GameObject prefab = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(path) as GameObject;
			Instantiate(prefab);

		}



		Singleton<SlideShowController>.Instance.TriggerSlideShow(tipType);

		if(Singleton<BusyIcon3DController>.HasInstance)
		{
			Singleton<BusyIcon3DController>.Instance.EnableBusyIcon(true);
		}

	}

	/// <summary>
	/// The callback runs at once when there is no slide show controller, otherwise it is handed to
	/// that controller; the busy icon is turned off in both cases.
	/// </summary>
	public void StopSlideShow(System.Action callback = null)
	{
		if(Singleton<SlideShowController>.HasInstance)
		{
			Singleton<SlideShowController>.Instance.StopSlideShow(callback);
		}
		else
		{
			if(callback != null)
			{
				callback();
			}
		}

		if(Singleton<BusyIcon3DController>.HasInstance)
		{
			Singleton<BusyIcon3DController>.Instance.EnableBusyIcon(false);
		}
	}

	public void PrintLoadingScreenState()
	{
	}

	public void LoadLevelForLowEnd()
	{
		// Starts unloading unused assets, then loads the current scene by name in place instead of
		// additively.
		LORNETIASingleton<LORNETIAMemoryManager>.Instance.UnloadUnusedAssetsAsync();
		SceneFlowManager.Scene mCurrentScene = LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene();
		LORNETIASingleton<LORNETIASceneManager>.Instance.LoadLevel(LORNETIASingleton<SceneFlowManager>.Instance.GetNameFromScene(mCurrentScene));
	}

	public void LoadBattleSceneDirectly()
	{
        // Starts unloading unused assets before SceneFlowManager loads the battle scene.
        LORNETIASingleton<LORNETIAMemoryManager>.Instance.UnloadUnusedAssetsAsync();
		LORNETIASingleton<SceneFlowManager>.Instance.LoadBattleScene(true);
	}
}
