/*
 * Runs the connect and loading screen. Once an outside flag marks the logo animation as finished,
 * each frame it shows loading progress, counts offline time toward a retry popup, and waits for
 * the session to be ready and, when asset bundles are in use, for the character bundles to
 * download. When loading ends it restores the wait indicator, returns the downloader UI to normal,
 * and picks the V1 or V2 tutorial path. Each path finds the newest completed tutorial block, makes
 * sure the default FTUE wrestlers exist, then runs a resume method through mCallback. That method
 * rewrites currencies, quests and wrestlers in the save data and loads the front-end or battle
 * scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using UnityEngine.Audio;
using TMPro;




/// <summary>
/// A MonoBehaviour: Unity calls Awake, OnEnable and Start, then Update every frame. The fields
/// below carry the loading state from one of those calls to the next.
/// </summary>
public class ConnectScreenController : MonoBehaviour {

	[SerializeField]
	private LORNETIATextMeshProUGUI mBuildVersion;
	[SerializeField]
	private AudioMixer masterMixer;
	public LORNETIATextMeshProUGUI LoadingText;
	public GameObject spinningIcon;
	/// <summary>
	/// Seconds of unreachable network time after which OnConnectionError is raised. At 60 fps this
	/// is a little over 300 offline frames.
	/// </summary>
	public const float SESSION_TIMEOUT_TIME = 5.0f;
    public bool DebugClearPref = false;
	/// <summary>
	/// Summed in Update only while the network is unreachable. Coming back online does not reset
	/// it; OnEnable, OnClickRetry and the end of loading do.
	/// </summary>
	private float mConnectionWaitTime = 0.0f;
	/// <summary>
	/// Per instance, so LoadCharacterAssetBundles is requested only once by each instance of this
	/// screen.
	/// </summary>
	private bool startedAssetBundleDownload = false;
	private string origLoadingText;
	/// <summary>
	/// Static, so once the download finishes it stays true for the rest of the run, and later
	/// instances of this screen skip the download wait.
	/// </summary>
	private static bool assetBundlesDownloaded = false;
	/// <summary>
	/// Found in Start. When present, this screen hides its own loading text and spinner and leaves
	/// the display to this object until loading ends.
	/// </summary>
	private WPAssetBundleDownloaderUI assetBundleDownloaderUI = null;
	/// <summary>
	/// Set once a V1 or V2 resume method has been chosen, so later Update frames do not pick
	/// another one.
	/// </summary>
	private bool tutorialRestartProcessed = false;

	/// <summary>
	/// Public and set from outside. Update does nothing until it is true.
	/// </summary>
	public bool IsLogoTweenCompleted = false;
	/// <summary>
	/// Makes SetupVersionInfo run once, on the first frame after the tween flag is set.
	/// </summary>
	private bool mInitializedVersionInfo = false;

	/// <summary>
	/// The wait indicator's default background, saved by SetupVersionInfo and written back by
	/// Update once loading is finished.
	/// </summary>
	private Color savedColor;

	/// <summary>
	/// The resume step to run after the default wrestlers are in place. StartTutorialCallback
	/// invokes it once and then clears it.
	/// </summary>
	private MessageCallback mCallback;

	public ConnectScreenController()
	{
	}

	private void Awake()
	{
		// Cached in Awake, before Start can destroy LoadingText. Update puts this text back in
		// every session state except LOAD_DATA and WAITING_FOR_USERID.
		origLoadingText = LoadingText.text;
	}

	private void OnEnable()
	{        
		// Every enable starts the offline timer from zero.
		mConnectionWaitTime = 0;
		
		

		// The mixer is replaced by the downloader's only in play mode with asset bundles.
		// Otherwise the masterMixer set in the inspector is kept.
		if (Application.isPlaying)
		{
			if (LORNETIAResourceManager.Instance.IsUsingAssetBundles ())
			{
				masterMixer = WPAssetBundleDownloader.Instance.masterMixer;
			}
		}

		// There are three cases. With no SFX key, SFX is set to full (1) and music is left alone
		// this time. With SFX stored but no music key, music is set to 1. With both keys, both
		// stored values are applied. Nothing here writes PlayerPrefs.
		if(!PlayerPrefs.HasKey("SFX_Volume"))
        {
			SetSfxVolume(1f);
			
        }
        else if (!PlayerPrefs.HasKey("Music_Volume"))
        {
			SetMusicVolume(1f);
        }
		else
        {
			float sfxVolume = PlayerPrefs.GetFloat ("SFX_Volume");
			SetSfxVolume(sfxVolume);

			float musicVolume = PlayerPrefs.GetFloat("Music_Volume");
			SetMusicVolume(musicVolume);
        }

        // Subscribed here and removed in OnDisable, so failures are heard only while the screen is
        // enabled. Start catches a failure that happened before this subscription.
        if (SessionManager.Instance != null)
        {
        	SessionManager.Instance.OnUserLoginFail += OnConnectionError;        	
        }
	}

	/// <summary>
	/// Converts a linear level (1 means full) to decibels with LinearToDecibel and writes it to the
	/// mixer's exposed "sfxVol" parameter. Music goes through the music controller instead.
	/// </summary>
	private void SetSfxVolume(float sfxLvl)
    {
		float sfxVol = LORNETIAMusicController.LinearToDecibel(sfxLvl);
		masterMixer.SetFloat("sfxVol", sfxVol);
    }

	private void SetMusicVolume(float musicLvl)
    {
		LORNETIAMusicController.Instance.SetMusicVolume(musicLvl);
    }

	private void OnDisable()
	{        
		// Checks HasInstance before touching Instance when unsubscribing.
		if (SessionManager.HasInstance)
		{
			SessionManager.Instance.OnUserLoginFail -= OnConnectionError;
		}
	}

	/// <summary>
	/// Called once from Update. Clears the build version label if one is assigned. It also saves
	/// the wait indicator's background color and makes it transparent; Update restores the saved
	/// color just before leaving this screen.
	/// </summary>
	private void SetupVersionInfo()
	{
		string manifestVersionName = string.Empty;
		string manifestVersionCode = string.Empty;
		manifestVersionName = LORNETIAAndroidPlugin.GetManifestVersionName();
		manifestVersionCode = LORNETIAAndroidPlugin.GetManifestVersionCode().ToString();
		if (mBuildVersion != null)
		{
			mBuildVersion.text = string.Empty; 
		}

		savedColor = ICWaitIndicator.Instance.defaultBGColor;
		ICWaitIndicator.Instance.defaultBGColor = Color.clear;
	}


	private float startTime = 0.0f;

	private void Start () 
	{
		// Real time at Start. Update subtracts it to report the loading duration, which is not
		// affected by Time.timeScale.
		startTime = Time.realtimeSinceStartup;

		// If a downloader UI already exists, this screen gives the display to it for the whole
		// load.
		assetBundleDownloaderUI = UnityEngine.Object.FindObjectOfType(typeof(WPAssetBundleDownloaderUI)) as WPAssetBundleDownloaderUI;
		
		if (assetBundleDownloaderUI != null)
		{
			// Stays true until Update reaches the end of loading, which sets it back to false.
			assetBundleDownloaderUI.forceBusy = true;

			if (LoadingText != null)
			{
				// After Destroy, Unity's == reports LoadingText as null. That is why
				// SetLoadingText checks for null before writing.
				Destroy(LoadingText.gameObject);	
			}			

			if (spinningIcon != null)
			{
				Destroy(spinningIcon.gameObject);	
			}

			if (ICWaitIndicator.HasInstance)
			{
				// Update re-enables the indicator at the same point where it clears forceBusy.
				ICWaitIndicator.Instance.disabled = true;
			}
		}

		// Catches a login failure that was raised before OnEnable subscribed, using the
		// UserLoginFailed flag instead of the event.
		if (SessionManager.Instance.UserLoginFailed)
		{
			OnConnectionError();
		}
	}

	private bool useAB
	{
		get
		{
			return LORNETIAResourceManager.Instance.IsUsingAssetBundles();
		}
	}

	private void Update () 
	{
		if (!IsLogoTweenCompleted) // don't do anything yet... wait for the logo tween to complete
		{
			return;
		}


		// Runs before everything else in the frame, so savedColor holds the indicator's real color
		// before Update ever restores it.
		if (!mInitializedVersionInfo)
		{
			SetupVersionInfo ();
			mInitializedVersionInfo = true;
		}

		
		// Offline time builds up frame by frame. Past SESSION_TIMEOUT_TIME, OnConnectionError is
		// called on every offline frame, but mShowingErrorMessage lets only the first call show a
		// popup.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			mConnectionWaitTime = mConnectionWaitTime + Time.deltaTime;
			if(mConnectionWaitTime > SESSION_TIMEOUT_TIME)
			{
				OnConnectionError();
			}
		}

		if (SessionManager.Instance.State == SessionManager.States.LOAD_DATA) 
		{
			// While no JSON name is set, the rest of the frame is skipped, including the readiness
			// and download checks.
			if (string.IsNullOrEmpty (LoadingManager.Instance.CurrentLoadingJson)) 
			{
				return;
			}
			// Uses the first two characters of the current JSON name. For example,
			// CurrentLoadingJson "Quests" with a dot count of 3 shows "Loading Qu 3".
			var mainJsonStr = LoadingManager.Instance.CurrentLoadingJson [0].ToString () + LoadingManager.Instance.CurrentLoadingJson [1].ToString ();
			SetLoadingText ("Loading " + mainJsonStr + " " + LoadingManager.Instance.CurrentJsonProgressDotCount);
		} 
		else if (SessionManager.Instance.State == SessionManager.States.WAITING_FOR_USERID) 
		{
			SetLoadingText ("");
		} 
		else 
		{
			SetLoadingText (origLoadingText);
		}

		// Nothing below runs until the session reports ready.
		if (!SessionManager.Instance.IsReady()) 
		{
			return;
		}


        // The first ready frame starts the character bundle download and returns. Later frames
        // show the localized loading-assets text until IsDone, then set the static flag, so this
        // block is skipped for the rest of the run.
        if (LORNETIAResourceManager.Instance.IsUsingAssetBundles() && !assetBundlesDownloaded)
		{
			if (!startedAssetBundleDownload)
			{
				startedAssetBundleDownload = true;
				WPAssetBundleDownloader.Instance.LoadCharacterAssetBundles ();
				return;
			}
			else
			{
				if (!WPAssetBundleDownloader.Instance.IsDone())
				{
					SetLoadingText(LORNETIALocalization.Get("!!LOADING_ASSETS"));
					return;
				}
				
				assetBundlesDownloaded = true;
			}
		}




		// Even after the flag is set, the frame waits while character bundles are still being
		// downloaded.
		if (LORNETIAResourceManager.Instance.IsUsingAssetBundles() && WPAssetBundleDownloader.Instance.IsBusyDownloadingCharacterAssetBundles()) 
		{
			return;
		}

		if (!SessionManager.Instance.IsReady()) 
		{
			return;
		}

		ICWaitIndicator.Instance.defaultBGColor = savedColor; // need to restore this for the game to work

		// The downloader's background object is destroyed once this screen is done loading.
		WPAssetBundleDownloaderBackground backGround = UnityEngine.Object.FindObjectOfType(typeof(WPAssetBundleDownloaderBackground)) as WPAssetBundleDownloaderBackground;
		if (backGround != null)
		{
			Destroy(backGround.gameObject);
		}

		// Undoes what Start set up: clears forceBusy, hides the busy icon and re-enables the wait
		// indicator. The progress coroutine runs on the downloader UI's own MonoBehaviour, not on
		// this one.
		if (assetBundleDownloaderUI != null)
		{
			assetBundleDownloaderUI.forceBusy = false;
			assetBundleDownloaderUI.EnableBusyIcon(false);
			assetBundleDownloaderUI.StartCoroutine(SetGetProgressCallback(assetBundleDownloaderUI));

			if (ICWaitIndicator.HasInstance)
			{
				ICWaitIndicator.Instance.disabled = false;
			}
		}

        // Every frame that gets past the checks above runs this tail. The resume branches set
        // tutorialRestartProcessed, so later frames skip them.
        mConnectionWaitTime = 0f;
		// Unlocks League_FTUE (index 0) before any tutorial path is chosen, so every path starts
		// with it unlocked.
		PlayerInfoScript.Instance.SaveData.PVEProgressionData.AddUnlockedLeague(0, "League_FTUE");
        
		// No tutorial launches without a TutorialController. FTUE_V2 selects the blocks with the
		// _v2 suffix instead of the V1 blocks.
		if (TutorialController.Instance != null)
		{
			if (UIManager.Instance.FTUE_V2)
			{
				LaunchTutorialV2();
			}
			else
			{
				LaunchTutorialV1();
			}
		}

		// Seconds from Start to this frame, measured in real time.
		float delta = Time.realtimeSinceStartup - startTime;
		WPAnalyticsManager.Instance.TrackLoadingEnds(delta, "ConnectScreen");
	}

	#region V1 Tutorial initialization code
	/// <summary>
	/// Guards the new-player branch so AddDefaultWrestlers for Fight1 is started only once, even if
	/// Update reaches it again.
	/// </summary>
	private bool mNewUserInitStarted = false;
	/// <summary>
	/// Resumes V1 after the newest completed block. Checks run newest first and the first match
	/// wins: Backstage3_r6 goes to Backstage4, Fight4 to Backstage3, Fight3 or Backstage2 to
	/// Fight4, Fight2 to Backstage2, Backstage1_2 to Fight2, Backstage1 to Backstage1_2, Fight1 to
	/// Backstage1, and no block to Fight1. Every resume runs through AddDefaultWrestlers, which
	/// calls the chosen method right away.
	/// </summary>
	private void LaunchTutorialV1()
	{
		// Once Backstage4 is reset, the Backstage4 check below fails. If Backstage3_r6 is
		// complete, the player goes back through StartTutorial_BackStage4 to reach the end
		// message.
		if (TutorialController.Instance.IsFTUEComplete() && !PlayerInfoScript.Instance.SaveData.PlayerData.IsExperienced("TutorialEndMessage")) //if tut is completed regardless of message has been displayed
		{
			DataManager<TutorialDataManager, TutorialState>.Instance.GetBlock("Backstage4").Completed = false; //reset backstage4 tut so that it can be triggerred to show the tut message
		}

		// After Backstage4 the downloader is told to fetch the post-FTUE content without the
		// slideshow. The mid-tutorial resumes below ask for the slideshow too.
		if (TutorialController.Instance.IsBlockComplete("Backstage4")) 
		{
			if (LORNETIAResourceManager.Instance.IsUsingAssetBundles ()) 
			{
				WPAssetBundleDownloader.Instance.ShouldTriggerAfterFTUEDownload = true;
				WPAssetBundleDownloader.Instance.ShouldTriggerSlideShow = false;
			}

			LoadFrontEndScene ();
		} 

		else if (!tutorialRestartProcessed) 
		{
			// Dev auto-skip marks every block except Trainer_Set complete, records the end message
			// as seen, and runs StartSkipAllTutorial. It returns without setting
			// tutorialRestartProcessed.
			if(UIManager.Instance.Dev_TutorialAutoSkip)
			{
				List<string> blockExceptions = new List<string>();
				blockExceptions.Add ("Trainer_Set");
				DataManager<TutorialDataManager, TutorialState>.Instance.DebugCompleteAllBlocksExcept(blockExceptions);
				PlayerInfoScript.Instance.SaveData.PlayerData.SetExperience("TutorialEndMessage");
				AddDefaultWrestlers(StartSkipAllTutorial);
				return;
			}

			// For example, with Fight1 through Fight4 complete but not Backstage3_r6, this branch
			// fails and the Fight4 branch below resumes at Backstage3.
			if (TutorialController.Instance.IsBlockComplete("Backstage3_r6")) 
			{
				tutorialRestartProcessed = true;
				if (LORNETIAResourceManager.Instance.IsUsingAssetBundles ()) 
				{
					WPAssetBundleDownloader.Instance.ShouldTriggerAfterFTUEDownload = true;
					WPAssetBundleDownloader.Instance.ShouldTriggerSlideShow = true;
				}
				AddDefaultWrestlers(StartTutorial_BackStage4);
			} else 
			if (TutorialController.Instance.IsBlockComplete("Fight4")) 
			{
				tutorialRestartProcessed = true;
				if (LORNETIAResourceManager.Instance.IsUsingAssetBundles ()) 
				{
					WPAssetBundleDownloader.Instance.ShouldTriggerAfterFTUEDownload = true;
					WPAssetBundleDownloader.Instance.ShouldTriggerSlideShow = true;
				}
				AddDefaultWrestlers(StartTutorial_BackStage3);
			} else 
			if (TutorialController.Instance.IsBlockComplete("Fight3")) 
			{
				tutorialRestartProcessed = true;
				AddDefaultWrestlers(StartTutorial_Fight4);
			}
			else
			if (TutorialController.Instance.IsBlockComplete("Backstage2")) 
			{
				tutorialRestartProcessed = true;
				AddDefaultWrestlers(StartTutorial_Fight4);
			} else 
			if (TutorialController.Instance.IsBlockComplete("Fight2")) 
			{
				tutorialRestartProcessed = true;
				AddDefaultWrestlers(StartTutorial_BackStage2);
			} else 
			if (TutorialController.Instance.IsBlockComplete("Backstage1_2")) 
			{
				tutorialRestartProcessed = true;
				AddDefaultWrestlers(StartTutorial_Fight2);
			} else 
			if (TutorialController.Instance.IsBlockComplete("Backstage1")) 
			{
				tutorialRestartProcessed = true;
				AddDefaultWrestlers(StartTutorial_BackStage1_2);
			} else 
			if (TutorialController.Instance.IsBlockComplete("Fight1")) 
			{
				tutorialRestartProcessed = true;
				AddDefaultWrestlers(StartTutorial_BackStage1);
			} else 
			{
				if (mNewUserInitStarted)
					return;

				mNewUserInitStarted = true;

				tutorialRestartProcessed = true;
				AddDefaultWrestlers(StartTutorial_Fight1);
                // Starting quantities are tracked only when the session marks the player as new.
                if (SessionManager.Instance.theSession.ThePlayer.isNew)
                {
                    WPAnalyticsManager.Instance.TrackStartingQuantities();
                }
            }
		}
	}
	
	/// <summary>
	/// V1 skip-all. Sets soft currency to 3000 and hard to 200, levels the second FTUE wrestler,
	/// adds a new third FTUE wrestler, unlocks League_NXT and sets the return to the Backstage4
	/// map. The scene is loaded only after the server's reset reply reaches
	/// R15Beta_ResetUser_Callback.
	/// </summary>
	private void StartSkipAllTutorial(bool success, Dictionary<string, object> dict)
	{
		WPPVEProgressionData pveProg = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
		WPResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;
		WPAnalyticsTransaction trans = WPAnalyticsTransaction.IGNORE;

		resourceData.SetCurrencyToInventoryLocal("SoftCurrency", 3000, trans);
		resourceData.SetCurrencyToInventoryLocal("HardCurrency", 200, trans);
		SetCharacterLevelToIntendedLevel();

		//Generic add a mike wrestler for backstage 4
		WrestlerItem NXTWrestler3 = new WrestlerItem(MiscParams.FtueCharacter3, 0);
		NXTWrestler3.IsPlayerOwned = true;
		resourceData.Wrestlers.Add(NXTWrestler3);


		//NWOU
		pveProg.AddUnlockedLeague(0, "League_NXT");

		//Reset Player mark abilities
		LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.Map_FTUE_Backstage4);
		// BlockTillMessage is registered for RESET_USER before Execute sends the request, so the
		// wait is already in place when the reply comes back.
		TFServerOp op = Multiplayer.Multiplayer.ResetUserFromTutorial(SessionManager.Instance.theSession, R15Beta_ResetUser_Callback);
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.RESET_USER, null, op);
		op.Execute();
	}

	/// <summary>
	/// V2 skip-all. Unlike V1 it sets no currency amounts here: InitializePlayerDataWhile_FTUE_V2
	/// rebuilds them from the blocks that were just force-completed, then the same server reset
	/// runs.
	/// </summary>
	private void StartSkipAllTutorial_V2(bool success, Dictionary<string, object> dict)
	{
		WPPVEProgressionData pveProg = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
		
		//NWOU
		pveProg.AddUnlockedLeague(0, "League_NXT");

		//Reset Player mark abilities

		LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.Map_FTUE_Backstage4);

		ConnectScreenController.InitializePlayerDataWhile_FTUE_V2();

		TFServerOp op = Multiplayer.Multiplayer.ResetUserFromTutorial(SessionManager.Instance.theSession, R15Beta_ResetUser_Callback);
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.RESET_USER, null, op);
		op.Execute();
	}

	/// <summary>
	/// Ignores success and dict. Any reply loads the front end.
	/// </summary>
	private void R15Beta_ResetUser_Callback(bool success, Dictionary<string, object> dict)
	{
		LoadFrontEndScene();			
	}	

	/// <summary>
	/// Resume at Backstage4. Sets soft currency to 0 and hard to 200, raises the second wrestler to
	/// level 7, and adds the third FTUE wrestler only if it is missing. It then unlocks League_NXT
	/// and returns the player to the Backstage4 map.
	/// </summary>
	private void StartTutorial_BackStage4(bool success, Dictionary<string, object> dict)
	{
		WPPVEProgressionData pveProg = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
		WPResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;
		WPAnalyticsTransaction trans = WPAnalyticsTransaction.IGNORE;

		resourceData.SetCurrencyToInventoryLocal("SoftCurrency", 0, trans);
		resourceData.SetCurrencyToInventoryLocal("HardCurrency", 200, trans);
		SetCharacterLevelToIntendedLevel();

		//Send user to backstage4
		//  if don't have mike... add mike

		WrestlerItem NXTWrestler3 = resourceData.Wrestlers.Find (m => m.Form.ID == MiscParams.FtueCharacter3);
		if (NXTWrestler3 == null) 
		{
			NXTWrestler3 = new WrestlerItem (MiscParams.FtueCharacter3, 0);
			NXTWrestler3.IsPlayerOwned = true;
			resourceData.Wrestlers.Add (NXTWrestler3);
		}

		//NWOU
		pveProg.AddUnlockedLeague(0, "League_NXT");

		LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.Map_FTUE_Backstage4);

		LoadFrontEndScene();

	}

	/// <summary>
	/// Resume at Backstage3. Sets soft currency to 15000 and hard to 200, raises the second
	/// wrestler to level 7, unlocks League_NXT and returns to the Backstage3 map. Q_FTUE_003 is
	/// added to the completion list with -1 before the front end loads.
	/// </summary>
	private void StartTutorial_BackStage3(bool success, Dictionary<string, object> dict)
	{
		WPPVEProgressionData pveProg = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
		WPResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;

		WPAnalyticsTransaction trans = WPAnalyticsTransaction.IGNORE;
		resourceData.SetCurrencyToInventoryLocal("SoftCurrency", 15000, trans);
		resourceData.SetCurrencyToInventoryLocal("HardCurrency", 200, trans);
		SetCharacterLevelToIntendedLevel();

		//NWOU
		pveProg.AddUnlockedLeague(0, "League_NXT");

		//Send user to backstage3

		LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.Map_FTUE_Backstage3);

		//Set FTUE3 to only have clear first time condition
		pveProg.AddQuestToCompList(0, "Q_FTUE_003", -1);
		
		LoadFrontEndScene();
	}
	/// <summary>
	/// If the second FTUE wrestler exists, its XP is set to exactly GetXPToReachLevel(7), its
	/// current HP to the HP it reports after that change, and it becomes the current wrestler with
	/// index 0. If it is absent, nothing happens.
	/// </summary>
	private void SetCharacterLevelToIntendedLevel()
    {
		WPResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;

		WrestlerItem DTWWrestler2 = resourceData.Wrestlers.Find (m => m.Form.ID == MiscParams.FtueCharacter2);
		if (null != DTWWrestler2)
        {
			DTWWrestler2.Xp = DataManager<JaegerLevelDataManager, JaegerLevelData>.Instance.GetXPToReachLevel(7);
			int newHp = DTWWrestler2.HP;
			DTWWrestler2.SetCurrentHP(newHp);

			resourceData.SetCurrentWrestler(DTWWrestler2, 0);
		}
	}
	/// <summary>
	/// Resume at Backstage2. The currency setters take absolute amounts, so hard currency ends at
	/// 200 even though SetInitialFirmwareForTutorial has already set it. Q_FTUE_001 goes on the new
	/// list as "clearfirsttime" and becomes LastActiveQuest. The second wrestler's XP is set to 0
	/// and the first FTUE wrestler becomes current.
	/// </summary>
	private void StartTutorial_BackStage2(bool success, Dictionary<string, object> dict)
	{
		WPPVEProgressionData pveProg = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
		WPResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;

		string questID = "Q_FTUE_001";
		WPAnalyticsTransaction trans = WPAnalyticsTransaction.IGNORE;
		SetInitialFirmwareForTutorial();
		resourceData.SetCurrencyToInventoryLocal("SoftCurrency", 15566, trans);
		resourceData.SetCurrencyToInventoryLocal("HardCurrency", 200, trans);

		//Add first quest to new list
		//Dead simple - just take them to backstage2 with Natsu - no opponent & no wrestler selection screen
		QuestData questData = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty (questID, 0);
		// Registered as new with condition "clearfirsttime" and 1, then also placed on the
		// completion list with 3 just below.
		pveProg.AddQuestToNewList (0, questData, "clearfirsttime", 1);
		pveProg.LastActiveQuest = questID; 

		//Set FTUE0 & FTUE2 to only have clear first time condition
		pveProg.AddQuestToCompList(0, "Q_FTUE_001", 3);
		pveProg.AddQuestToCompList(0, "Q_FTUE_003", -1);



		//Send user to backstage2
		LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.Map);

		//Reset exp on DTW
		WrestlerItem DTWWrestler2 = resourceData.Wrestlers.Find (m => m.Form.ID == MiscParams.FtueCharacter2);
		if (null != DTWWrestler2)
		{
			DTWWrestler2.Xp = 0;
		}

		//Switch player to Natsu
		WrestlerItem NatsuWrestler1 = resourceData.Wrestlers.Find (m => m.Form.ID == MiscParams.FtueCharacter1);
		if (null != NatsuWrestler1) {
			resourceData.SetCurrentWrestler(NatsuWrestler1, 0);
		}

		LoadFrontEndScene();
	}

	/// <summary>
	/// Resume at Fight4, reached after Fight3 or Backstage2. Sets currencies, raises the second
	/// wrestler to level 7, then builds the opponents and active quest from Q_FTUE_003 at
	/// difficulty 0 and loads the battle scene.
	/// </summary>
	private void StartTutorial_Fight4(bool success, Dictionary<string, object> dict)
	{
		WPPVEProgressionData pveProg = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
		WPResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;

		WPAnalyticsTransaction trans = WPAnalyticsTransaction.IGNORE;
		resourceData.SetCurrencyToInventoryLocal("SoftCurrency", 15000, trans);
		resourceData.SetCurrencyToInventoryLocal("HardCurrency", 200, trans);

		SetCharacterLevelToIntendedLevel();

		string questID = "Q_FTUE_003";
		SetOpponentWrestlerForTut(questID);

		LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.Map);
		pveProg.LastActiveQuest = questID;
		QuestData questData = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty (questID, 0);
		// SetActiveQuest needs the QuestData found for difficulty 0. Its League is passed along
		// with it.
		PlayerInfoScript.Instance.StateData.SetActiveQuest (questData, questData.League);

		LoadBattleScene();
	}

	/// <summary>
	/// Resume at Fight2. Q_FTUE_001 becomes the active quest with the first FTUE wrestler as
	/// current, the opponents come from that quest, and NextQuests is replaced by a list that holds
	/// only Q_FTUE_003.
	/// </summary>
	private void StartTutorial_Fight2(bool success, Dictionary<string, object> dict)
	{
		WPPVEProgressionData pveProg = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
		WPResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;

		string questID = "Q_FTUE_001";

		LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.Map);
		QuestData questData = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty (questID, 0);
		PlayerInfoScript.Instance.StateData.SetActiveQuest (questData, questData.League);
		pveProg.LastActiveQuest = questID; 

		WrestlerItem NatsuWrestler1 = resourceData.Wrestlers.Find (m => m.Form.ID == MiscParams.FtueCharacter1);
		if (null != NatsuWrestler1) {
			resourceData.SetCurrentWrestler(NatsuWrestler1, 0);
		}

		SetInitialFirmwareForTutorial();
		WPAnalyticsTransaction trans = WPAnalyticsTransaction.IGNORE;
		resourceData.SetCurrencyToInventoryLocal("SoftCurrency", 15566, trans);
		resourceData.SetCurrencyToInventoryLocal("HardCurrency", 200, trans);

		SetOpponentWrestlerForTut(questID);


		// questID and questData are reused: the active quest has already been set, so the new
		// values feed only NextQuests.
		questID = "Q_FTUE_003";
		questData = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty (questID, 0);
		PlayerInfoScript.Instance.StateData.NextQuests = new List<QuestData>();
		PlayerInfoScript.Instance.StateData.NextQuests.Add(questData);
		

		LoadBattleScene();
	}


	/// <summary>
	/// Resume at Backstage1_2. Q_FTUE_001 is put on the completion list with -1 and becomes both
	/// the last and the active quest at Easy. The first FTUE wrestler becomes current and
	/// currencies are set before the front end loads.
	/// </summary>
	private void StartTutorial_BackStage1_2(bool success, Dictionary<string, object> dict)
	{
		WPPVEProgressionData pveProg = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
		WPResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;

		var questID = "Q_FTUE_001";

		pveProg.AddQuestToCompList(0, questID, -1);
		pveProg.LastActiveQuest = questID;

		QuestData questData = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty (questID, (int)WPTransaction.Difficulty.Easy);
		PlayerInfoScript.Instance.StateData.SetActiveQuest (questData, questData.League);

		WrestlerItem NatsuWrestler1 = resourceData.Wrestlers.Find (m => m.Form.ID == MiscParams.FtueCharacter1);
		if (null != NatsuWrestler1) 
		{
			resourceData.SetCurrentWrestler(NatsuWrestler1, 0);
		}	
		SetInitialFirmwareForTutorial();
		WPAnalyticsTransaction trans = WPAnalyticsTransaction.IGNORE;
		resourceData.SetCurrencyToInventoryLocal("SoftCurrency", 15566, trans);
		resourceData.SetCurrencyToInventoryLocal("HardCurrency", 200, trans);

		LoadFrontEndScene();	
	}

	/// <summary>
	/// Implentation Note: 
	/// Ultra rare case where everything stops at backstage1
	/// 1. User updates from version 1.4 to a new version... 
	/// 2. Then crashes in Android - requiring a force close & reboot
	///   after this reboot the client does not recognised it has completed backstage1
	///   it cannot progress into backstage 1_2  (tut block backstage1 has a dependency that requires the quest Q_FTUE_001 to be discovered )
	///   This Method handles this
	/// </summary>
	private void StartTutorial_BackStage1(bool success, Dictionary<string, object> dict)
	{
		WPPVEProgressionData pveProg = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
		WPResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;

		pveProg.AddQuestToCompList(0, "Q_FTUE_001", -1);

		WrestlerItem NatsuWrestler1 = resourceData.Wrestlers.Find (m => m.Form.ID == MiscParams.FtueCharacter1);
		if (null != NatsuWrestler1) 
		{
			resourceData.SetCurrentWrestler(NatsuWrestler1, 0);
		}
		SetInitialFirmwareForTutorial();
		WPAnalyticsTransaction trans = WPAnalyticsTransaction.IGNORE;
		resourceData.SetCurrencyToInventoryLocal("SoftCurrency", 15566, trans);
		resourceData.SetCurrencyToInventoryLocal("HardCurrency", 200, trans);
		LoadFrontEndScene();	
	}



	/// <summary>
	/// V1 first fight, run only when BlockOnlyIfPermaBanned returns true. Sets the first wrestler
	/// and currencies, builds the opponents and active quest from Q_FTUE_000 at Easy, and starts
	/// the Fight1 tutorial block instead of loading a scene here.
	/// </summary>
	private void StartTutorial_Fight1(bool success, Dictionary<string, object> dict)
	{
		if (UserSuspensionManager.Instance.BlockOnlyIfPermaBanned()) 
		{
			WPResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;
			
			WrestlerItem NatsuWrestler1 = resourceData.Wrestlers.Find (m => m.Form.ID == MiscParams.FtueCharacter1);
			resourceData.SetCurrentWrestler(NatsuWrestler1, 0);
			SetInitialFirmwareForTutorial();

			WPAnalyticsTransaction trans = WPAnalyticsTransaction.IGNORE;
			resourceData.SetCurrencyToInventoryLocal("SoftCurrency", 15366, trans);
			resourceData.SetCurrencyToInventoryLocal("HardCurrency", 200, trans);
			
			string qid = "Q_FTUE_000";
			
			SetOpponentWrestlerForTut(qid);
			
			QuestData questData = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty ("Q_FTUE_000", (int)WPTransaction.Difficulty.Easy);
			PlayerInfoScript.Instance.StateData.SetActiveQuest (questData, questData.League);
			// The win discovers Q_FTUE_001, which Backstage1 leads to (as StartTutorial_BackStage1 sets it).
			PlayerInfoScript.Instance.StateData.NextQuests = new List<QuestData> { DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty ("Q_FTUE_001", 0) };

			TutorialController.Instance.StartTutorialBlock("Fight1");
		}
	}

	/// <summary>
	/// Sets XP_Jaeger_4 to 5 and HardCurrency to 200. Both are absolute amounts, so calling it
	/// again gives the same result.
	/// </summary>
	private void SetInitialFirmwareForTutorial()
    {
		WPResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;

		WPAnalyticsTransaction trans = WPAnalyticsTransaction.IGNORE;
		resourceData.SetCurrencyToInventoryLocal("XP_Jaeger_4", 5, trans);
		resourceData.SetCurrencyToInventoryLocal("HardCurrency", 200, trans);
	}

	/// <summary>
	/// The main OpponentWrestler is built from SetLoadout. Each non-null SetLoadouts entry fills
	/// OpponentWrestlers at the same index, and a null entry leaves that slot as it was.
	/// OpponentWrestlers needs at least SetLoadouts.Count slots, or the indexed write throws.
	/// </summary>
	private void SetOpponentWrestlerForTut(string qid)
	{
		QuestData questData = DataManager<QuestDataManager, QuestData>.Instance.GetData(qid, true);
		
		WrestlerItem currentOpponentWrestler = new WrestlerItem (questData.SetLoadout);
		PlayerInfoScript.Instance.StateData.OpponentWrestler = currentOpponentWrestler;
		
		for (int i = 0; i < questData.SetLoadouts.Count; i ++) 
		{
			if (questData.SetLoadouts[i] != null)
			{
				WrestlerItem tempWrestler = new WrestlerItem(questData.SetLoadouts[i]);
				PlayerInfoScript.Instance.StateData.OpponentWrestlers[i] = tempWrestler;
			}
		}
	}

	private void _Debug_Tutorial_DebugSetup()
	{
		string[] lst = 
				{
					"Fight1_v2", 
					
					"Fight2_v2",
					
					"Fight3_v2", 
					
					"Fight4_v2", 
					
					"Meta1_v2",						
					
					"Meta2_v2",  

					
					"Meta3_v2", 
					
					"Meta4_v2", 
					
					"Backstage4" 
				};
		

		string[] v1LegacyTuts = {"Fight1", "Backstage1", "Backstage1_2"};

		PlayerInfoScript.Instance.SaveData.PlayerData.ClearExperience("TutorialEndMessage");
		
		TutorialDataManager.TutorialBlock blk = null;
		for (int i = 0; i < v1LegacyTuts.Length; ++i)
		{
			blk = DataManager<TutorialDataManager, TutorialState>.Instance.GetBlock(v1LegacyTuts[i]);
			blk.Completed = false;
			DataManager<TutorialDataManager, TutorialState>.Instance.ForceCompleteBlock(v1LegacyTuts[i]);
		}

		for (int i = 0; i < lst.Length; ++i) 
		{
			blk = DataManager<TutorialDataManager, TutorialState>.Instance.GetBlock(lst[i]);
			blk.Completed = false;
			DataManager<TutorialDataManager, TutorialState>.Instance.ResetBlockCompletion(blk);
		}
		
	}
	#endregion


	#region V2 Tutorial initialization code
	/// <summary>
	/// If FTUE is complete, the front end loads with the post-FTUE download and no slideshow.
	/// Otherwise the newest completed block decides: Fight4_v2 goes to Meta4, Meta3_v2 to Fight4,
	/// Fight3_v2 to Meta3, Meta2_v2 to Fight3, Fight2_v2 to Meta2, Meta1_v2 to Fight2, Fight1_v2 to
	/// Meta1, and no block to Fight1.
	/// </summary>
	private void LaunchTutorialV2()
	{
		if (!tutorialRestartProcessed)
		{
			if (TutorialController.Instance.IsFTUEComplete())
			{
				if (LORNETIAResourceManager.Instance.IsUsingAssetBundles ()) 
				{
					WPAssetBundleDownloader.Instance.ShouldTriggerAfterFTUEDownload = true;
					WPAssetBundleDownloader.Instance.ShouldTriggerSlideShow = false;
				}

				LoadFrontEndScene ();
			}
			else
			{
				bool skipAll = UIManager.Instance.Dev_TutorialAutoSkip;
				if (!skipAll)
				{
					TutorialDataManager.TutorialBlock firstBlock = DataManager<TutorialDataManager, TutorialState>.Instance.GetBlock("Fight1_v2");
					// If the Fight1_v2 block has no data, the method takes the same route as the
					// dev auto-skip flag.
					if (firstBlock == null)
					{
						skipAll = true;
					}
				}

				if (skipAll)
				{
					List<string> blockExceptions = new List<string>();
					blockExceptions.Add ("Trainer_Set");
					DataManager<TutorialDataManager, TutorialState>.Instance.DebugCompleteAllBlocksExcept(blockExceptions);
					PlayerInfoScript.Instance.SaveData.PlayerData.SetExperience("TutorialEndMessage");
					AddDefaultWrestlers_V2(StartSkipAllTutorial_V2);
					return;
				}

				if (TutorialController.Instance.IsBlockComplete("Fight4_v2")) 
				{
					tutorialRestartProcessed = true;
					AddDefaultWrestlers_V2(FTUEV2_Start_Meta4);
				} else 
				if (TutorialController.Instance.IsBlockComplete("Meta3_v2")) 
				{
					tutorialRestartProcessed = true;
					AddDefaultWrestlers_V2(FTUEV2_Start_Fight4);
				} else 
				if (TutorialController.Instance.IsBlockComplete("Fight3_v2")) 
				{
					tutorialRestartProcessed = true;
					AddDefaultWrestlers_V2(FTUEV2_Start_Meta3);
				} else 
				if (TutorialController.Instance.IsBlockComplete("Meta2_v2")) 
				{
					tutorialRestartProcessed = true;
					AddDefaultWrestlers_V2(FTUEV2_Start_Fight3);
				} else 
				if (TutorialController.Instance.IsBlockComplete("Fight2_v2")) 
				{
					tutorialRestartProcessed = true;
					AddDefaultWrestlers_V2(FTUEV2_Start_Meta2);
				} else 
				if (TutorialController.Instance.IsBlockComplete("Meta1_v2")) 
				{
					tutorialRestartProcessed = true;
					AddDefaultWrestlers_V2(FTUEV2_Start_Fight2);
				} else 
				if (TutorialController.Instance.IsBlockComplete("Fight1_v2")) 
				{
					tutorialRestartProcessed = true;
					AddDefaultWrestlers_V2(FTUEV2_Start_Meta1);
				} else 
				{
					if (mNewUserInitStarted)
						return;

					mNewUserInitStarted = true;

					tutorialRestartProcessed = true;
					AddDefaultWrestlers_V2(FTUEV2_Start_Fight1);
					if (SessionManager.Instance.theSession.ThePlayer.isNew)
					{
						WPAnalyticsManager.Instance.TrackStartingQuantities();
					}
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the V2 tutorial state from scratch. It sets soft currency to 15000 and hard to 0,
	/// then replays the rewards and costs of each completed block in tutorial order. The checks are
	/// separate ifs, so their effects add up. For example, with Fight1_v2 and Meta1_v2 complete,
	/// Q_FTUE_000's guaranteed drop is added, then the second wrestler's unlock cost and 500 hard
	/// currency are consumed. Every V2 resume method calls it.
	/// </summary>
	public static void InitializePlayerDataWhile_FTUE_V2()
    {
		// Tutorial Part v2
		WPPVEProgressionData pveProg = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
		WPResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;
		WPPlayerData playerData = PlayerInfoScript.Instance.SaveData.PlayerData;

		WPAnalyticsTransaction trans = WPAnalyticsTransaction.IGNORE;

		// Soft currency charged at Meta3_v2 on top of the third wrestler's unlock and shard costs.
		int tutSCCost = 1;

		WrestlerData DTWWrestler2 = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(MiscParams.FtueCharacter2, true);
		WrestlerData NXTWrestler3 = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(MiscParams.FtueCharacter3, true);

		resourceData.SetCurrencyToInventoryLocal("SoftCurrency", 15000, trans);
		resourceData.SetCurrencyToInventoryLocal("HardCurrency", 0, trans);

		// Currency used by the single-cost unlock branch and by the tutSCCost charge.
		string unlockCurrKey = "SoftCurrency";


		// After the first battle, Q_FTUE_001 goes on the completion list with -1 and Q_FTUE_000's
		// guaranteed drop is added.
		if (TutorialController.Instance.IsBlockComplete("Fight1_v2"))
		{


			pveProg.AddQuestToCompList(0, "Q_FTUE_001", -1);

			//Add reward for the first battle
			QuestData questData = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty ("Q_FTUE_000", (int)WPTransaction.Difficulty.Easy);
			resourceData.AddCurrencyToInventoryLocal(questData.GuaranteedDrop.GetItemID(), questData.GuaranteedDrop.Amount, trans);
		}


		if (TutorialController.Instance.IsBlockComplete("Meta1_v2")) //this is DTW wrestler unlock
		{
			// NewCharacterUnlock selects the per-currency UnlockCurrency list. Otherwise the
			// single UnlockSCCost is taken in soft currency.
			if (UIManager.Instance.NewCharacterUnlock) {
				for(int i = 0; i < DTWWrestler2.UnlockCurrency.Length; i ++) {
					resourceData.ConsumeCurrencyFromInventoryLocal(DTWWrestler2.UnlockCurrency[i].CurrencyID, DTWWrestler2.UnlockCurrency[i].CurrencyAmount, trans);
				}
			}
			else { // -- deprecated...
				resourceData.ConsumeCurrencyFromInventoryLocal(unlockCurrKey, DTWWrestler2.UnlockSCCost, trans); //remove SC based on wrestler
			}


			// LastActiveQuest is set first because the next call reads it back as the quest id.
			pveProg.LastActiveQuest = "Q_FTUE_001"; 
			pveProg.AddQuestToCompList(0, pveProg.LastActiveQuest, 0);

			//switch ftue2 to hc and add xp reward
			resourceData.ConsumeCurrencyFromInventoryLocal("HardCurrency", 500, trans);
			QuestData questData = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty ("Q_FTUE_002", (int)WPTransaction.Difficulty.Easy);
			PlayerInfoScript.Instance.StateData.NextQuests = new List<QuestData>();
			PlayerInfoScript.Instance.StateData.NextQuests.Add(questData);
		}

		if (TutorialController.Instance.IsBlockComplete("Fight2_v2"))
		{
			// After the second battle, Q_FTUE_001 moves to completion state 3 and Q_FTUE_002 is
			// added with -1. Q_FTUE_001's guaranteed drop and 75 rank XP are then granted.
			pveProg.AddQuestToCompList(0, "Q_FTUE_001", 3);
			pveProg.AddQuestToCompList(0, "Q_FTUE_002", -1);

			//Add reward for the 2nd battle. 1000 sc & 25 xp DTW
			QuestData questData = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty ("Q_FTUE_001", (int)WPTransaction.Difficulty.Easy);
			resourceData.AddCurrencyToInventoryLocal(questData.GuaranteedDrop.GetItemID(), questData.GuaranteedDrop.Amount, trans);
			

			playerData.AddPlayerRankXP(75, trans);
		}

		// Grants 5000 and then 1000 soft currency, each with 75 rank XP, plus rank 2 rewards.
		// Every character-XP currency held is then turned into XP for the second FTUE wrestler:
		// the soft currency cost of that XP from 0 is consumed, and the full held amount of each
		// such currency is removed.
		if (TutorialController.Instance.IsBlockComplete("Meta2_v2")) //DTW Gear unlocked
		{
			pveProg.LastActiveQuest = "Q_FTUE_002"; 
			pveProg.AddQuestToCompList(0, pveProg.LastActiveQuest, 0);

			//added 5k sc for jaeger leveluo
			// 1 SC = 1 XP
			resourceData.AddCurrencyToInventoryLocal("SoftCurrency", 5000, trans);

			playerData.AddPlayerRankXP(75, trans);
			//player reaches rank up, gets a jaeger shard and unlocks 'std'

			//need to award this SC to get jaeger ready to rank up -- just patching over for the demo

			//add player rank ups from old system
			resourceData.AddCurrencyToInventoryLocal("SoftCurrency", 1000, trans);
			playerData.AddPlayerRankXP(75, trans);
			AddPlayerRankRewards(2);

			//These gear items and the level up need to be removed.
			List<CurrencyData> foundGear = new List<CurrencyData>();
			int AwardedXpSC = 0;
			// Matches are gathered into foundGear and consumed only after the loop, because
			// changing a Dictionary while foreach walks it throws.
			foreach (KeyValuePair<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> keyPair in resourceData.CurrencyInventory)
			{
				CurrencyData data = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(keyPair.Key, true);
				if (data != null && data.CurrencyCategory == CurrencyCategoryEnum.CharacterXPCurrency)
				{
					foundGear.Add(data);
					// AwardedXpSC is assigned, in turn, the XP value of each matching currency at
					// its held amount.
					AwardedXpSC = DataManager<JaegerXPCurrencyValuesDataManager, JaegerXPCurrencyValues>.Instance.CalcXPValue(data, (int)keyPair.Value);
				}
			}
			WrestlerItem FtueWrestler2 = resourceData.Wrestlers.Find (m => m.Form.ID == MiscParams.FtueCharacter2);
			if (null != FtueWrestler2)
			{
				FtueWrestler2.Xp = AwardedXpSC;
			}
			int spent = DataManager<JaegerLevelDataManager, JaegerLevelData>.Instance.CalcSCCostForXP(0, AwardedXpSC);
			resourceData.ConsumeCurrencyFromInventoryLocal("SoftCurrency", spent, trans);

			for (int i = 0; i < foundGear.Count; i++)
			{
				resourceData.ConsumeCurrencyFromInventoryLocal(foundGear[i].ID, resourceData.GetCurrencyAmount(foundGear[i].ID), trans);
			}

			//Need to set NXT Questdata to be level One to one hit go to the next level.
			QuestData questData = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty ("Q_FTUE_003", (int)WPTransaction.Difficulty.Easy);
			PlayerInfoScript.Instance.StateData.NextQuests = new List<QuestData>();
			PlayerInfoScript.Instance.StateData.NextQuests.Add(questData);
		}

		if (TutorialController.Instance.IsBlockComplete("Fight3_v2"))
		{
			pveProg.AddQuestToCompList(0, "Q_FTUE_002", 3);
			pveProg.AddQuestToCompList(0, "Q_FTUE_003", -1);

			//Add reward for the 3rd battle. 1000 sc & 25 xp Jaeger
			QuestData questData = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty ("Q_FTUE_002", (int)WPTransaction.Difficulty.Easy);
			resourceData.AddCurrencyToInventoryLocal(questData.GuaranteedDrop.GetItemID(), questData.GuaranteedDrop.Amount, trans);
			playerData.AddPlayerRankXP(75, trans);
		}

		// Charges the third FTUE wrestler's unlock cost, records Q_FTUE_003 as LastActiveQuest
		// with 0, and also takes tutSCCost soft currency plus UnlockShardCost of the wrestler's
		// ShardType currency.
		if (TutorialController.Instance.IsBlockComplete("Meta3_v2"))//NXT (std form Jaeger)
		{
			if (UIManager.Instance.NewCharacterUnlock) {
				for(int i = 0; i < NXTWrestler3.UnlockCurrency.Length; i ++) {
					resourceData.ConsumeCurrencyFromInventoryLocal(NXTWrestler3.UnlockCurrency[i].CurrencyID, NXTWrestler3.UnlockCurrency[i].CurrencyAmount, trans);
				}
			}
			else { // -- deprecated...
				resourceData.ConsumeCurrencyFromInventoryLocal(unlockCurrKey, NXTWrestler3.UnlockSCCost, trans); //remove SC based on wrestler
			}
				

			pveProg.LastActiveQuest = "Q_FTUE_003"; 
			pveProg.AddQuestToCompList(0, pveProg.LastActiveQuest, 0);
			
			
			
			resourceData.ConsumeCurrencyFromInventoryLocal(unlockCurrKey, tutSCCost, trans);
			resourceData.ConsumeCurrencyFromInventoryLocal(NXTWrestler3.ShardType.ID, NXTWrestler3.UnlockShardCost, trans);
		}
		
		
		// After the fourth battle, Q_FTUE_003 moves to completion state 3. Its guaranteed drop, 75
		// rank XP and the rank 3 rewards are granted.
		if (TutorialController.Instance.IsBlockComplete("Fight4_v2"))
		{
			string questID = "Q_FTUE_003";
			QuestData questData = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty (questID, (int)WPTransaction.Difficulty.Easy);
			pveProg.AddQuestToCompList(0, questID, 3);


			resourceData.AddCurrencyToInventoryLocal(questData.GuaranteedDrop.GetItemID(), questData.GuaranteedDrop.Amount, trans);
			playerData.AddPlayerRankXP(75, trans);
			AddPlayerRankRewards(3);

		}	
    }

	/// <summary>
	/// Adds every reward entry for the given rank level to the inventory. If no reward data is
	/// found, nothing is added.
	/// </summary>
	private static void AddPlayerRankRewards(int _level)
    {
		WPResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;

		PlayerRankRewardsData data = DataManager<PlayerRankRewardsDataManager, PlayerRankRewardsData>.Instance.GetRewardData(_level);
		WPAnalyticsTransaction trans = WPAnalyticsTransaction.IGNORE;

		if (null != data)
        {
			foreach (RewardEntry entry in data.Rewards)
            {
				resourceData.AddCurrencyToInventoryLocal(entry.GetItemID(), entry.Amount, trans);
			}
		}
	}

	/// <summary>
	/// V2 first fight, run only when BlockOnlyIfPermaBanned returns true. The Fight1_v2 block is
	/// started before InitializePlayerDataWhile_FTUE_V2. With no block complete yet, that call only
	/// sets soft currency to 15000 and hard to 0.
	/// </summary>
	private void FTUEV2_Start_Fight1(bool success, Dictionary<string, object> dict)
	{
		if (UserSuspensionManager.Instance.BlockOnlyIfPermaBanned()) 
		{
			WPResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;
		
			WrestlerItem NatsuWrestler1 = resourceData.Wrestlers.Find (m => m.Form.ID == MiscParams.FtueCharacter1);
			resourceData.SetCurrentWrestler(NatsuWrestler1, 0);
			
			string qid = "Q_FTUE_000";
			
			SetOpponentWrestlerForTut(qid);
			
			QuestData questData = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty (qid, (int)WPTransaction.Difficulty.Easy);
			PlayerInfoScript.Instance.StateData.SetActiveQuest (questData, questData.League);

			TutorialController.Instance.StartTutorialBlock("Fight1_v2");

			InitializePlayerDataWhile_FTUE_V2();
		}
	}

	/// <summary>
	/// The Meta resumes (Meta1 to Meta4) only rebuild the data and load the front end.
	/// </summary>
	private void FTUEV2_Start_Meta1(bool success, Dictionary<string, object> dict)
	{
		WPPVEProgressionData pveProg = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
		WPResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;

		InitializePlayerDataWhile_FTUE_V2();

		LoadFrontEndScene();	
	}

	/// <summary>
	/// Resume at Fight2. The second FTUE wrestler becomes current, the opponents and active quest
	/// come from Q_FTUE_001 at Easy, the data is rebuilt, and the battle scene loads.
	/// </summary>
	private void FTUEV2_Start_Fight2(bool success, Dictionary<string, object> dict)
	{
		if (UserSuspensionManager.Instance.BlockOnlyIfPermaBanned()) 
		{
			WPResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;
		
			WrestlerItem FtueWrestler2 = resourceData.Wrestlers.Find (m => m.Form.ID == MiscParams.FtueCharacter2);
			resourceData.SetCurrentWrestler(FtueWrestler2, 0);
			
			string qid = "Q_FTUE_001";
			
			SetOpponentWrestlerForTut(qid);
			
			QuestData questData = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty(
				qid, (int)WPTransaction.Difficulty.Easy);
			PlayerInfoScript.Instance.StateData.SetActiveQuest (questData, questData.League);

			InitializePlayerDataWhile_FTUE_V2();

			LoadBattleScene();
		}
	}

	private void FTUEV2_Start_Meta2(bool success, Dictionary<string, object> dict)
	{
		WPPVEProgressionData pveProg = PlayerInfoScript.Instance.SaveData.PVEProgressionData;

		InitializePlayerDataWhile_FTUE_V2();

		LoadFrontEndScene();	
	}

	/// <summary>
	/// Resume at Fight3. Sets the second wrestler to exactly the XP for level 5 with its current HP
	/// refreshed, fights Q_FTUE_002 at Easy, rebuilds the data and loads the battle scene.
	/// </summary>
	private void FTUEV2_Start_Fight3(bool success, Dictionary<string, object> dict)
	{
		if (UserSuspensionManager.Instance.BlockOnlyIfPermaBanned()) 
		{
			WPResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;
			WrestlerItem FtueWrestler2 = resourceData.Wrestlers.Find (m => m.Form.ID == MiscParams.FtueCharacter2);

			//Up DTW's xp so that it's at level 5
			FtueWrestler2.Xp = DataManager<JaegerLevelDataManager, JaegerLevelData>.Instance.GetXPToReachLevel(5);
			int newHp = FtueWrestler2.HP;
			FtueWrestler2.SetCurrentHP(newHp);

			resourceData.SetCurrentWrestler(FtueWrestler2, 0);
			
			string qid = "Q_FTUE_002";
			
			SetOpponentWrestlerForTut(qid);
			
			QuestData questData = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty (qid, (int)WPTransaction.Difficulty.Easy);
			PlayerInfoScript.Instance.StateData.SetActiveQuest (questData, questData.League);


			InitializePlayerDataWhile_FTUE_V2();


			LoadBattleScene();
		}
	}

	private void FTUEV2_Start_Meta3(bool success, Dictionary<string, object> dict)
	{
		InitializePlayerDataWhile_FTUE_V2();
		LoadFrontEndScene();
	}

	private void FTUEV2_Start_Meta4(bool success, Dictionary<string, object> dict)
	{
		InitializePlayerDataWhile_FTUE_V2();
		LoadFrontEndScene();
	}

	/// <summary>
	/// Resume at Fight4. The second wrestler is set to level 5 and placed in PlayerWrestlers[1].
	/// The third FTUE wrestler then takes index 0 in both SetCurrentWrestler and
	/// PlayerWrestlers[0], replacing the second wrestler set there just before.
	/// </summary>
	private void FTUEV2_Start_Fight4(bool success, Dictionary<string, object> dict)
	{
		if (UserSuspensionManager.Instance.BlockOnlyIfPermaBanned()) 
		{
			WPResourceData resourceData = PlayerInfoScript.Instance.SaveData.ResourcesData;
		
			WrestlerItem FtueWrestler2 = resourceData.Wrestlers.Find (m => m.Form.ID == MiscParams.FtueCharacter2);

			//Give Jaeger lv 5
			FtueWrestler2.Xp = DataManager<JaegerLevelDataManager, JaegerLevelData>.Instance.GetXPToReachLevel(5);
			int newHp = FtueWrestler2.HP;
			FtueWrestler2.SetCurrentHP(newHp);

			resourceData.SetCurrentWrestler(FtueWrestler2, 0);

			//NXTWrestler 3 (NatsuMike) is the first player wrestler
			PlayerInfoScript.Instance.StateData.PlayerWrestlers[1] = FtueWrestler2;
			WrestlerItem NXTWrestler3 = PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestler(MiscParams.FtueCharacter3);
			resourceData.SetCurrentWrestler(NXTWrestler3, 0);
			PlayerInfoScript.Instance.StateData.PlayerWrestlers[0] = NXTWrestler3;
			
			string qid = "Q_FTUE_003";
			
			SetOpponentWrestlerForTut(qid);
			
			QuestData questData = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty (qid, (int)WPTransaction.Difficulty.Easy);
			PlayerInfoScript.Instance.StateData.SetActiveQuest (questData, questData.League);

			InitializePlayerDataWhile_FTUE_V2();

			LoadBattleScene();
		}
	}

	#endregion

	/// <summary>
	/// Stores the callback and adds wrestlers according to progress: the first before Fight1_v2,
	/// the second after Meta1_v2, the third after Meta3_v2. It then calls
	/// StartTutorialCallback(true, null), so the callback runs right away within this same call.
	/// </summary>
	private void AddDefaultWrestlers_V2(MessageCallback _callback)
	{
		mCallback = _callback;


		//Only add Natsu, Jaeger, and NXT Mike for FTUE purpose
		WrestlerItem item = null;

		if (!TutorialController.Instance.IsBlockComplete("Fight1_v2"))
		{
			item = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Find(m => m.Form.ID == MiscParams.FtueCharacter1);
			if (item == null)
			{
				item = new WrestlerItem(MiscParams.FtueCharacter1, 0);
				PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Add(item);
			}
			// The first wrestler is marked owned and has every ability raised to Form.MaxLevel
			// even if it already existed. The second and third are changed only when newly
			// created.
			item.IsPlayerOwned = true;
			for (int i = 0; i < item.AbilitySet.Length; i++)
			{
				item.AbilitySet[i].AbilityLevel = item.AbilitySet[i].Form.MaxLevel;
			}
		}

		if (TutorialController.Instance.IsBlockComplete("Meta1_v2"))
		{
			item = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Find(m => m.Form.ID == MiscParams.FtueCharacter2);
			if (item == null)
			{
				item = new WrestlerItem(MiscParams.FtueCharacter2, 0);
				item.IsPlayerOwned = true;
				PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Add(item);
			}
		}
			
		if (TutorialController.Instance.IsBlockComplete("Meta3_v2"))
		{
			item = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Find(m => m.Form.ID == MiscParams.FtueCharacter3);
			if (item == null)
			{
				item = new WrestlerItem(MiscParams.FtueCharacter3, 0);
				item.IsPlayerOwned = true;
				PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Add(item);
			}
		}

		StartTutorialCallback(true, null);
	}
	
	private static IEnumerator EnableBusyIconCoroutine(int delay)
	{
		float time = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup - time < delay)
		{
			yield return null;
		}
		WPAssetBundleDownloaderUI.Instance.EnableBusyIcon(true);
	}
	
	/// <summary>
	/// Runs on the downloader UI. It updates the message, waits one frame, updates it again, waits
	/// another frame, then hides the label. The object is checked before each step because it may
	/// be destroyed between frames.
	/// </summary>
	private static IEnumerator SetGetProgressCallback(WPAssetBundleDownloaderUI assetBundleDownloaderUI)
	{
		if (assetBundleDownloaderUI != null)
		{
			assetBundleDownloaderUI.UpdateMessage();
		}
		
		//-------------
		// WP-31754: Don't add a delay here. It messes up 3D UI focus
		// and it will result in 3D UI scroll focus problem when it's necessary
		// to send more than 1 inputs (tap) in a short time
		//-------------
		yield return null;
		//-------------
		
		if (assetBundleDownloaderUI != null)
		{
			assetBundleDownloaderUI.UpdateMessage();
		}

		//-------------
		// WP-31754: Don't add a delay here. It messes up 3D UI focus
		// and it will result in 3D UI scroll focus problem when it's necessary
		// to send more than 1 inputs (tap) in a short time
		//-------------
		yield return null;
		//-------------
		
		if (assetBundleDownloaderUI != null)
		{
			assetBundleDownloaderUI.HideMessageLabel(true);
		}
	}
	
	private bool WrestlersLevelUpdateCallBack(ICMPMessageType message)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		LoadFrontEndScene();
		return true;
	}

	/// <summary>
	/// V1 version: adds the first and second FTUE wrestlers if missing, marking only the new ones
	/// as owned, then runs the callback right away through StartTutorialCallback.
	/// </summary>
	private void AddDefaultWrestlers(MessageCallback _callback)
	{
		mCallback = _callback;

		//Only add Natsu, Jaeger, and NatsuMike for FTUE purpose
		WrestlerItem item = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Find(m => m.Form.ID == MiscParams.FtueCharacter1);
		if(item == null)
		{
			item = new WrestlerItem(MiscParams.FtueCharacter1, 0);
			item.IsPlayerOwned = true;
			PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Add(item);
		}

		item = PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Find(m => m.Form.ID == MiscParams.FtueCharacter2);
		if(item == null)
		{
			item = new WrestlerItem(MiscParams.FtueCharacter2, 0);
			item.IsPlayerOwned = true;
			PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers.Add(item);			
		}

		StartTutorialCallback(true, null);
	}
	
	void WrestlerDataLoadStart(bool success, Dictionary <string, object> dict)
	{
		//-----------
		// Send message
		//-----------
		TFServerOp op = Multiplayer.Multiplayer.GetWrestlers(SessionManager.Instance.theSession, StartTutorialCallback);
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_WRESTLERS, null, op);
		op.Execute();
	}
	
	/// <summary>
	/// Runs only on success with a callback stored. The callback is invoked once and then cleared,
	/// so a repeat call does nothing. On failure it stays stored.
	/// </summary>
	private void StartTutorialCallback(bool success, Dictionary <string, object> dict)
	{
		if (success && mCallback != null)
		{
			mCallback.Invoke(success, dict);
			mCallback = null;
		}
	}
	
	/// <summary>
	/// Retry button handler. Resets the timer and popup flag, deactivates this object (OnDisable
	/// then unsubscribes from login failures), releases the input lock and asks the session to
	/// reload the game.
	/// </summary>
	public void OnClickRetry()
	{
		mConnectionWaitTime = 0;
		mShowingErrorMessage = false;
		gameObject.SetActive(false);
		InputLock.ForceUnlock();
		SessionManager.Instance.theSession.ReloadGame();
	}

	/// <summary>
	/// Limits repeated errors, from every offline frame and from login-fail events, to one popup
	/// until Retry clears it.
	/// </summary>
	private bool mShowingErrorMessage = false;

	private void OnConnectionError()
	{
		if (!mShowingErrorMessage) 
		{
			mShowingErrorMessage = true;

			var popupTitle = LORNETIALocalization.Get("!!WARNING_CONNECTIONERROR");
			var popupMsg = LORNETIALocalization.Get("!!WARNING_CONNECTIONERROR_DESC");
			// The error is tracked under "no_connection" with the same localized title and text
			// the popup shows. The popup's button calls OnClickRetry.
			WPAnalyticsManager.Instance.TrackErrorNotification("no_connection", null, popupTitle, popupMsg);
			Singleton<SimplePopupController>.Instance.ShowMessage(
				popupTitle, 
				popupMsg, 
				OnClickRetry, 
				LORNETIALocalization.Get("!!BUTTON_RETRY"),
				SimplePopupController.PopupPriority.Normal,
				false);

			LORNETIADebug.LogCriticalError(LORNETIALocalization.Get("!!WARNING_CONNECTIONERROR") + " - " + LORNETIALocalization.Get("!!WARNING_CONNECTIONERROR_DESC"));
		}
	}

	/// <summary>
	/// Scenes load only when BlockOnlyIfPermaBanned returns true. Otherwise this call does nothing.
	/// </summary>
	private void LoadFrontEndScene()
	{
		if (UserSuspensionManager.Instance.BlockOnlyIfPermaBanned()) 
		{
			LORNETIASingleton<SceneFlowManager>.Instance.LoadFrontEndScene();
		}
	}

	private void LoadBattleScene() 
	{
		if (UserSuspensionManager.Instance.BlockOnlyIfPermaBanned()) 
		{
			LORNETIASingleton<SceneFlowManager>.Instance.LoadBattleScene(false);
		}
	}

	/// <summary>
	/// The null check matters because Start destroys LoadingText when a downloader UI exists.
	/// </summary>
	public void SetLoadingText(string txt)
	{
		if (LoadingText != null)
		{
			LoadingText.text = txt;
		}
	}
}
