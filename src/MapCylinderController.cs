/*
 * Builds and drives a quest map laid out on a spinning cylinder for one league. Populate records
 * the request and loads the theme asset bundle, then DoPopulate clears the old map, reads the
 * layout, places node prefabs on named grid cells, adds the background and sky, sets each quest
 * node's progression state from save data and starts the first-clear or unlock presentations.
 * Rotations go through one tracked coroutine that follows a tween's sample object, and
 * IsQuestNodeVisible uses the same angle maths to decide when portraits show. Update decides each
 * frame from the UI screen stack whether the map camera, canvas and cylinder root are active.
 * Shared flags such as FirstTimeClearedPresentationInProgress, IsUnlockFinished and
 * mAnimationInProgress order presentations, popups and the automatic node selection.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using MisaFen;
using System.Collections;

public class MapCylinderController : Singleton<MapCylinderController> {
    
    // Data and Controller
	public Camera MapCam;
	public MapCylinderSpinWithMouse CylinderSpinScript;
    
	public LeagueData CurrentLeague;
	/// <summary>
	/// Grid cell objects keyed "CC_RR" (two-digit column and row, see GetGridKeyString), filled in
	/// Start from child names; DoPopulate skips layout entries whose key has no cell here.
	/// </summary>
	public Dictionary<string, GameObject> GridDict = new Dictionary<string, GameObject>();
    
    // Prefabs
	public GameObject GridParent;
	public GameObject QuestNodePrefab;
	public GameObject QuestBossNodePrefab;
	public GameObject CornerNodePrefab;
	public GameObject CylinderRootNode;
    
    // Control parameters
	public bool DebugPopulateMap = false;
	public bool DebugForceCleanMap = false;
    
    // Walk line parameters
	public int LineSegmentPerMeter = 5;       
	public float LineWidth;              
	public Material BaseLineMaterial;
	public Material WalkLineMaterial;
	public GameObject QuestClearVFX;
	public GameObject QuestUnlockVFX;
	public GameObject QuestClickVFX;
	public GameObject BossQuestClickVFX;
	public GameObject BossQuestUnlockVFX;
	public GameObject BossQuestClearVFX;
	public GameObject PortraitPrefab;
	public GameObject PortraitSpawnParent;
	public GameObject StarPrefab;
	public GameObject StarSpawnParent;    
	public Vector2 PortraitOffset = new Vector2 (-1.0f, 1.0f);
	public Vector2 QuestStarOffset = new Vector2 (0.0f, -1.0f);
    
    // cylinder animation
	public UITweenController TweenCylinderAnimationController;
	public TweenPosition TweenCylinderAnimation;
	/// <summary>
	/// Default rotation durations used when no explicit time is passed: turns under 30 degrees take
	/// AnimationTimeAngle30, and larger turns are interpolated toward AnimationTimeAngle360 at a
	/// full 360 degrees.
	/// </summary>
	public float AnimationTimeAngle360 = 5;    
	public float AnimationTimeAngle30 = 1; 
	/// <summary>
	/// Degree thresholds for IsQuestNodeVisible; the hide band lies outside the visible band, so an
	/// angle between them (40 with these defaults) returns Stay and the portrait keeps its current
	/// state.
	/// </summary>
	public float VisibleAngleFar = 38;
	public float VisibleAngleNear = -20;
	public float HideAngleFar = 42;
	public float HideAngleNear = -24;
	/// <summary>
	/// Replaced in PopulateMapBG with the background cylinder's list of objects to unparent, whose
	/// rotation is then matched to CylinderRootNode.
	/// </summary>
	public GameObject[] ObjectsListNotInChild;
	/// <summary>
	/// Its local x position, divided by 100, is read each frame of MapCylinderMoveCoroutine as the
	/// 0..1 progress of the turn, so x running from 0 to 100 spans the whole rotation.
	/// </summary>
	public GameObject RotationSampleAnimation;

    // BG Grid Object
	public GameObject CanvasRootNode; 
    /// <summary>
    /// Every spawned map object (nodes, background cylinder, sky) so CleanMap can destroy them;
    /// MapNodeScripts holds only the ones carrying a node script, in layout order.
    /// </summary>
    private List<GameObject> mNodes = new List<GameObject>();
	public List<MapCylinderNodeScript> MapNodeScripts = new List<MapCylinderNodeScript>();
    /// <summary>
    /// Building objects collected in GetMapNodeObject and recoloured by TintMapObjects.
    /// </summary>
    private List<GameObject> tintableObjects = new List<GameObject>();

    /// Sound
	public AudioClip QuestClearSound;
	public AudioClip QuestUnlockSound;
	public AudioClip QuestClickSound;
	public AudioClip QuetClickBossSound;
	public AudioClip LineLoopSound;
	private AudioSource MapAudioSource;
	public FightCard currentFightCard;
	/// <summary>
	/// Both hold the arguments of the last Populate call.
	/// </summary>
	public QuestData QuestToPopulate{ get; private set; }
	public LeagueData LeagueToPopulate{ get; private set; }
	/// <summary>
	/// Set by UpdateQuestLockTile; while true, UpdateQuestMapNodeUnlockStatus does not force-unlock
	/// the first quest node.
	/// </summary>
	private bool LeagueLocked;
	/// <summary>
	/// Quest passed to Populate; AutoClickNode prefers it over the furthest reached quest.
	/// </summary>
	private QuestData targetQuest;

	private bool mQuestSelected = false;
	public bool QuestSelected {
		get { return mQuestSelected; }
		set { mQuestSelected = value; }
	}

    // First Time Clear flow
	public bool IsUnlockFinished = false;
	public bool LPTriggerDone = false;
	private Coroutine coTutorialEndObserver = null;
	public bool UseOldMapFlow = false;

	public bool DebugFirstClearedFlow = false;
	public string DebugQuestNodeIndex;
	public bool StartUnlockedWalkline = false;
	/// <summary>
	/// Held true by the per-node presentation coroutines; FirstTimeClearedPresentation waits on it
	/// and CheckUnlockSequence skips the automatic node click while it is set.
	/// </summary>
	private bool FirstTimeClearedPresentationInProgress = false;
	private Coroutine FirstTimeClearedPresentationCoroutine;
	public string debugUnlockTour;
	public string debugUnlockBook;
	public string debugUnlockDifficulty;
	/// <summary>
	/// True while the popup from UnlockPopupWait is open; SimplePopupClosed clears it.
	/// </summary>
	private bool mPopupProgress;
	/// <summary>
	/// A simulated fight result reserved by ReserveSimFightCardResult; Update shows it on the next
	/// frame the map screen is on top, then clears both fields.
	/// </summary>
	private FightCard simFightCardResult = null;
	public bool StartFightCardResultBySimBattle = false;
	/// <summary>
	/// Countdown that keeps the map visible for a few frames after the prep screen starts popping
	/// over the event screen.
	/// </summary>
	private int nOutroFrameCount = 0;
	/// <summary>
	/// The running rotation coroutine; every new rotation stops it first so two turns never write
	/// the rotation at once.
	/// </summary>
	private Coroutine mCylinderRotation;
	/// <summary>
	/// Cleared by CallbackAfterAnimation when the tween ends, which ends the per-frame loop in
	/// MapCylinderMoveCoroutine.
	/// </summary>
	private bool mAnimationInProgress = false;
	private Coroutine pulseCo = null;
	/// <summary>
	/// Rebuilt on every visible frame by SortNodesByLocalY; keys are adjusted local heights.
	/// </summary>
	private Dictionary<float, MapCylinderNodeScript> sortNodes = new Dictionary<float, MapCylinderNodeScript>();
	private List<float> sortNodeKeys;

	/// <summary>
	/// GetComponentInChildren checks the object itself first, so gridRoot is GridParent's own
	/// transform and only its direct children become cells. Each name loses its first five
	/// characters to form the key; a shorter name throws ArgumentOutOfRangeException and a repeated
	/// key throws ArgumentException.
	/// </summary>
	public void Start () {
		Transform gridRoot = GridParent.GetComponentInChildren<Transform>();
		foreach (Transform gridChild in gridRoot) {
			string key = gridChild.name.Remove(0, 5);
			GridDict.Add(key, gridChild.gameObject);
		}
		// May be null when no AudioSource is attached; PlayMapSound then does nothing.
		MapAudioSource = GetComponent<AudioSource>();
	}

	private void DebugTriggerFirstClearedFlow () {
		StartCoroutine (FirstTimeClearedPresentation ());
	}

	// implementation
	// first clear presentation
	public IEnumerator FirstTimeClearedPresentation()
	{
		// Input stays locked for the whole presentation and is released only after the node's own
		// presentation has finished; one frame passes before save data is read.
		InputLock.Lock();
		yield return null;
		WPPVEProgressionData prog = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
		string unlock_book = prog.GetUnlockFeature ("unlock_book");
		string unlock_league = prog.GetUnlockFeature ("unlock_league");
		// A pending book or league unlock means a boss quest was just cleared, so the first boss
		// node in MapNodeScripts plays its clear effect.
		bool boss_quest_clear = !string.IsNullOrEmpty (unlock_book) || !string.IsNullOrEmpty(unlock_league);

		// if this quest clears a boss quest, then active the vfx.
		if (boss_quest_clear) {
			MapCylinderNodeScript node = MapNodeScripts.Find (m => m.MapNodeData.IsBoss == true);
			if (node != null)
				node.ActivateClearVFX ();
		}

		// Statuses are recomputed from save data first; the path presentation then temporarily
		// overrides the statuses of the next nodes.
		UpdateQuestMapNodeUnlockStatus();
		MapCylinderNodeScript[] nodes = this.GetComponentsInChildren<MapCylinderNodeScript> ();
		MapCylinderNodeScript foundLastActiveNode = Array.Find( nodes ,m => m.MapNodeData != null && m.MapNodeData.NodeType == CylinderMapNodeType.Quest && m.MapNodeData.Quest.ID == PlayerInfoScript.Instance.SaveData.PVEProgressionData.LastActiveQuest);
        
		// Any DebugQuestNodeIndex other than the empty string replaces the last-active-quest
		// lookup with a match on node index.
		if (DebugQuestNodeIndex != string.Empty) {
			foundLastActiveNode = Array.Find (nodes, m => m.MapNodeData != null && m.MapNodeData.NodeType == CylinderMapNodeType.Quest && m.MapNodeData.NodeIndex == DebugQuestNodeIndex);
		}
        
		// Boss nodes get the short waiting presentation, other quest nodes the walk-line
		// presentation; with no matching node the wait below ends at once.
		if (foundLastActiveNode != null) {
			if (foundLastActiveNode.MapNodeData.IsBoss) {
				FirstTimeClearedPresentationCoroutine = StartCoroutine (FirstTimeClearedPresentationBoss (foundLastActiveNode));
			} else {
				FirstTimeClearedPresentationCoroutine = StartCoroutine (FirstTimeClearedPresentationPathes (foundLastActiveNode));
			}
		}

		// The started coroutine sets the in-progress flag before its first yield, so this loop
		// waits for the whole node presentation.
		yield return null;
		while (FirstTimeClearedPresentationInProgress) yield return null;
		
		RefreshMapVisualForAll (false);
		// When a deep-link destination is pending, one extra second passes before input is
		// released.
		if (MisaFen.SceneFlowManager.Instance.GetDeepLinkJumpLocation () != MisaFen.SceneFlowManager.ReturnLocation.NotSet)
			yield return new WaitForSeconds (1f);
		InputLock.Unlock ();
		// The unlock check runs after input is released, and the deep-link jump only after it.
		CheckUnlockSequence ();

        // jump to quest point by Deeplink after check unlock sequence
		DeepLinkManager.Instance.StartDeepLinkJump ();
		FirstTimeClearedPresentationCoroutine = null;
	}

	public void CheckUnlockSequence() {
		// Pending unlock features come from saved progression; difficulty unlock also returns its
		// value through difficultyValue.
		WPPVEProgressionData prog = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
		object difficultyValue = null;
		string unlock_book = prog.GetUnlockFeature ("unlock_book");
		string unlock_league = prog.GetUnlockFeature ("unlock_league");
		string unlock_difficulty = prog.GetUnlockFeature ("unlock_difficulty", out difficultyValue);
		string clear_daily = prog.GetUnlockFeature ("clear_daily_league");
		// Daily-clear and difficulty features count only when they name the current league; others
		// are dropped for this map.
		if (clear_daily != null && clear_daily != CurrentLeague.ID)clear_daily=null;
		if (unlock_difficulty != null && unlock_difficulty != CurrentLeague.ID)unlock_difficulty=null;

		// Unless the map was reached by a direct quest-map jump, all pending features are dropped
		// and erased from save data, so unlock popups appear only right after such a jump; the
		// jump flag is consumed either way.
		if (!MainMenuController.Instance.QuestMapDirectJumpInProcess) {
			clear_daily = null;
			unlock_difficulty = null;
			unlock_league = null;
			unlock_book = null;
			prog.ClearAllUnlockFeatures ();
		}
		MainMenuController.Instance.QuestMapDirectJumpInProcess = false;

		// Debug fields override: a book value wins over a tour value, and either replaces the
		// saved feature.
		if (!string.IsNullOrEmpty (debugUnlockBook))
			unlock_book = debugUnlockBook;
		else if (!string.IsNullOrEmpty (debugUnlockTour))
			unlock_league = debugUnlockTour;

		// Anything left starts the popup sequence; with nothing left the unlock step counts as
		// finished and a node is auto-selected, unless the first-clear presentation is still
		// running, in which case no auto-selection starts here.
		if (!string.IsNullOrEmpty (unlock_book)
			|| !string.IsNullOrEmpty (unlock_league)
			|| !string.IsNullOrEmpty (unlock_difficulty)
			|| !string.IsNullOrEmpty (clear_daily))
		{
			StartCoroutine (UnlockSequence (unlock_book, unlock_league, unlock_difficulty, clear_daily, difficultyValue));
		}
		else
		{
			IsUnlockFinished = true;
			if (!FirstTimeClearedPresentationInProgress)
				StartCoroutine (AutoClickNode ());
		}
	}

	/// <summary>
	/// Shows a popup and yields until its button callback clears mPopupProgress.
	/// </summary>
	private IEnumerator UnlockPopupWait (string _title, string _body) {
		mPopupProgress = true;
		SimplePopupController.Instance.ShowMessage (_title, _body, new SimplePopupController.PopupButtonCallback(SimplePopupClosed), SimplePopupController.PopupPriority.Normal);
		while (mPopupProgress)
			yield return null;
	}

	/// <summary>
	/// Waits a second, then builds a popup text from localized keys. Difficulty, book and league
	/// unlocks each append a line, tell the mode select screen (when it exists) what to animate and
	/// remove the feature from save data; book takes precedence over league, and league over daily.
	/// A daily clear replaces title and body and removes its feature, but only the three unlock
	/// kinds show the popup and start the menu unlock sequence.
	/// </summary>
	public IEnumerator UnlockSequence(string unlock_book, string unlock_league, string unlock_difficulty, string clear_daily, object difficultyValue)
	{
		WPPVEProgressionData prog = PlayerInfoScript.Instance.SaveData.PVEProgressionData;

		yield return new WaitForSeconds (1.0f);

		bool startUnlockSequence = false;
		string title = LORNETIALocalization.Get("!!BOSS_DEFEATED");
		string body = LORNETIALocalization.Get("!!BOSS_DEFEATED_BODY");

		if (!string.IsNullOrEmpty (unlock_difficulty)) {
			body += ("\n" + LORNETIALocalization.Get ("!!UNLOCK_DIFFICULTY"));
			int diff = 1;
			// The difficulty value arrives as an object and is cast to string before parsing.
			int.TryParse ((string)difficultyValue, out diff);
			ModeSelectPVEController modeSelect = UIManager.Instance.TryGetScreen<ModeSelectPVEController> ();
			if (modeSelect != null)
				modeSelect.SetDifficultyUnlockSequence (unlock_difficulty, diff);
			startUnlockSequence = true;
			prog.RemoveUnlockFeature ("unlock_difficulty", unlock_difficulty);
		} 

		if (!string.IsNullOrEmpty (unlock_book)) {    // New Book quest
			// The specific title is used only when the lookup returns something other than the key
			// itself, that is when the key has a localized entry.
			if (LORNETIALocalization.Get ("!!BOSS_DEFEATED_BOOK") != "!!BOSS_DEFEATED_BOOK")
				title = LORNETIALocalization.Get ("!!BOSS_DEFEATED_BOOK");

			body += ("\n" + LORNETIALocalization.Get ("!!UNLOCK_BOOK"));
			ModeSelectPVEController modeSelect = UIManager.Instance.TryGetScreen<ModeSelectPVEController> ();
			if (modeSelect != null)
				modeSelect.SetBookUnlockSequence (unlock_book);
			startUnlockSequence = true;
			prog.RemoveUnlockFeature ("unlock_book", unlock_book);
		} else if (!string.IsNullOrEmpty (unlock_league)) {  // New Tour quest
			if (LORNETIALocalization.Get ("!!BOSS_DEFEATED_CHAPTER") != "!!BOSS_DEFEATED_CHAPTER")
				title = LORNETIALocalization.Get ("!!BOSS_DEFEATED_CHAPTER");

			body += ("\n" + LORNETIALocalization.Get ("!!UNLOCK_CHAPTER"));
			ModeSelectPVEController modeSelect = UIManager.Instance.TryGetScreen<ModeSelectPVEController> ();
			if (modeSelect != null)
				modeSelect.SetLeagueUnlockSequence (unlock_league);
			startUnlockSequence = true;
			prog.RemoveUnlockFeature ("unlock_league", unlock_league);
		} else if (!string.IsNullOrEmpty (clear_daily)) {    // Daily
			title = LORNETIALocalization.Get ("!!DAILY_LEAGUE_COMPLETE");
			body = LORNETIALocalization.Get ("!!DAILY_LEAGUE_COMPLETE_BODY");
			prog.RemoveUnlockFeature ("clear_daily_league", clear_daily);
		}

		// The popup is awaited before the menu unlock sequence starts; IsUnlockFinished is set
		// afterwards on every path.
		if (startUnlockSequence)
		{
			yield return StartCoroutine (UnlockPopupWait(title, body));
			MainMenuController.Instance.StartUnlockSequenceFromMap(MenuType.PVECircuitSelect);
		}

		IsUnlockFinished = true;
	}

	// implementation for when a node clear first time.
	public IEnumerator FirstTimeClearedPresentationPathes (MapCylinderNodeScript _node)
	{
		// Input lock and the in-progress flag are both released at the end of this coroutine.
		InputLock.Lock ();
		FirstTimeClearedPresentationInProgress = true;

		// hide any nodes that will soon be unlocked
		List<MapProgression> map_progresses = new List<MapProgression> ();
		List<MapCylinderNodeScript> next_nodes = GetNextNodes (_node);
		foreach (MapCylinderNodeScript nextNode in next_nodes) {
			map_progresses.Add (nextNode.MapNodeData.ProgressionStatus);
			nextNode.MapNodeData.ProgressionStatus = MapProgression.Locked;
			nextNode.RefreshOverlay ();
			nextNode.HidePortraitTile ();
			nextNode.LockPortraitTileVisibilityUpdate (true);
		}

		// The cleared node's lines are drawn grey before the walk line animation runs over them.
		foreach (var line in _node.Lines)
		{
			if (line != null) {
				line.startColor = Color.grey;
				line.endColor = Color.grey;
			}
		}
		// A fast 0.2 s turn brings the node into focus; the 0.4 s wait lets it finish.
		StartCylinderMoveAnimation (_node, 0.2f);

		yield return new WaitForSeconds (0.4f);

		WPPVEProgressionData prog = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
		int diff = PlayerInfoScript.Instance.SaveData.PlayerData.GetGameDifficulty();
		// Removing the flag from the quest's save entry keeps this presentation from repeating for
		// it.
		Dictionary<string, object> questEntry = prog.GetQuestDictInNewList(diff, _node.MapNodeData.Quest);
		if (questEntry != null && questEntry.ContainsKey("clearfirsttime"))
			questEntry.Remove ("clearfirsttime");

		// Debug path: Random.Range with int bounds excludes the maximum, so the quest is completed
		// with 1 to 3 stars.
		if (DebugFirstClearedFlow)
		{
			int star = UnityEngine.Random.Range(1, 4);
			prog.AddQuestToCompList(PlayerInfoScript.Instance.SaveData.PlayerData.GetGameDifficulty(), _node.MapNodeData.Quest, star);
			UpdateQuestMapNodeUnlockStatus();
		}

		LORNETIASoundPlayer.Instance.PlayOneShot (QuestClearSound, false);
		if (_node != null) {
			// The clear effect is spawned under the node, each particle system takes the node's
			// colour for its index in child order, and the effect is moved to the node's layer.
			GameObject VFXObj = _node.transform.InstantiateAsChild (QuestClearVFX);
			ParticleSystem[] VFXes = VFXObj.GetComponentsInChildren<ParticleSystem>();
			int i = 0;
			foreach (var vfx in VFXes)
			{
				ParticleSystem.MainModule mainModule = vfx.main;
				mainModule.startColor = _node.GetVFXColor (i++);
			}

			VFXObj.ChangeLayer(_node.gameObject.layer);
		}

		yield return new WaitForSeconds (1.0f);
		if (_node != null) {
			// Waits for the walk line to finish, then after a second selects the next primary
			// quest, if any.
			yield return StartCoroutine(_node.UnlockWalkLine ());
			MapCylinderNodeScript next_node = _node.GetNextPrimalyQuest ();
			if (next_node != null)
			{
				yield return new WaitForSeconds (1.0f);
				next_node.OnClickQuestNode (true, true);
			}
		}
		for (int i = 0; i < map_progresses.Count; i++) {
			next_nodes [i].MapNodeData.ProgressionStatus = map_progresses [i];
			next_nodes [i].LockPortraitTileVisibilityUpdate (false);
		}
		FirstTimeClearedPresentationInProgress = false;
		InputLock.Unlock ();
	}

	/// <summary>
	/// Boss nodes only hold the in-progress flag for two seconds so FirstTimeClearedPresentation
	/// waits that long.
	/// </summary>
	public IEnumerator FirstTimeClearedPresentationBoss (MapCylinderNodeScript _node)
	{
		FirstTimeClearedPresentationInProgress = true;
		yield return new WaitForSeconds (2.0f);
		FirstTimeClearedPresentationInProgress = false;
	}

	private void SimplePopupClosed()
	{
		mPopupProgress = false;
	}

	/// <summary>
	/// Walks quest nodes in MapNodeScripts order. The first one is force-unlocked (added to the
	/// completion list with -1 stars when still locked) unless the league is locked, and the unlock
	/// sound plays on every call that reaches that branch. Each node with a quest then becomes
	/// Locked when not unlocked, Completed with at least one star, UnlockedCantPlay when no entry
	/// roster can fight it, or Unlocked otherwise; e.g. unlocked, 0 stars, fightable gives
	/// Unlocked.
	/// </summary>
	private void UpdateQuestMapNodeUnlockStatus() {
		bool firstTimeCleared = true;
		foreach (var node in MapNodeScripts) {
			if (node.MapNodeData.NodeType != CylinderMapNodeType.Quest)
				continue;

			int difficulty = PlayerInfoScript.Instance.SaveData.PlayerData.GetGameDifficulty();
			WPPVEProgressionData prog = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
			if (firstTimeCleared && !LeagueLocked) {
				if(!prog.IsQuestUnlocked(difficulty, node.MapNodeData.Quest)) {
					prog.AddQuestToCompList (difficulty, node.MapNodeData.Quest, -1);
				}

				firstTimeCleared = false;
				LORNETIASoundPlayer.Instance.PlayOneShot(QuestUnlockSound, false);
			}

			if (node.MapNodeData.Quest == null)
				continue;

			List<WrestlerItem> enterWrestlerList = node.MapNodeData.Quest.GetWrestlerListForEnterQuest ();
			bool abletoFightQuest = node.MapNodeData.Quest.CanFightThisMatch (enterWrestlerList.ToArray ());
			int stars;
			bool unlock = prog.GetQuestStarCount(difficulty, node.MapNodeData.Quest, out stars);
			
			if (unlock) {
				node.MapNodeData.ProgressionStatus = MapProgression.Unlocked;
				if (stars > 0) {
					node.MapNodeData.ProgressionStatus = MapProgression.Completed;
				}
				else if (!abletoFightQuest) {
					node.MapNodeData.ProgressionStatus = MapProgression.UnlockedCantPlay;
				}
			} else {
				node.MapNodeData.ProgressionStatus = MapProgression.Locked;
			}
		}
	}
    
	/// <summary>
	/// Passing true recomputes progression first; otherwise only overlays, lines and selection
	/// marks are redrawn from the current statuses.
	/// </summary>
	public void RefreshMapVisualForAll(bool forceProgressionUpdate=false) {
		if(forceProgressionUpdate)
			UpdateQuestMapNodeUnlockStatus();

		foreach (var node in MapNodeScripts) {
			if (node != null) {
				node.RefreshOverlay ();
                node.RefreshLineStatus();
                node.RefreshQuestSelectedStatus();
			}
		}
	}
 
	/// <summary>
	/// Re-shows the canvas and turns almost instantly (0.01 s) to the quest's node; Quest must not
	/// be null.
	/// </summary>
	public void ReSelectCurrentSelectedQuest(QuestData Quest)
	{
		MapCylinderController.Instance.SetActiveFor2DCanvas(true);
        
		MapCylinderController.Instance.StartCylinderMoveAnimation(Quest.ID, 0.01f);
	}
    
	/// <summary>
	/// The result is displayed later by Update, once the map screen is on top.
	/// </summary>
	public void ReserveSimFightCardResult(FightCard _fc) 
	{
		simFightCardResult = _fc;
		StartFightCardResultBySimBattle = true;
	}
    
	/// <summary>
	/// Debug toggles are one-shot: each runs its action and resets itself.
	/// </summary>
	public void Update () {
		if (DebugPopulateMap) {
			DebugMapPopulate ();
			DebugPopulateMap = false;
		}
        
		if (DebugFirstClearedFlow) {
			DebugTriggerFirstClearedFlow ();
			DebugFirstClearedFlow = false;
		}
        
		if (StartUnlockedWalkline) {
			StartCoroutine (FirstTimeClearedPresentation ());
			StartUnlockedWalkline = false;
		}

		if (DebugForceCleanMap) {  
			CleanMap ();
			DebugForceCleanMap = false;
		}

		// The map is shown when the map screen is on top, when it is the next screen to push, or
		// when an overlay popup sits over it. With the event screen on top, a popping prep screen
		// sets the countdown to 5; it then stays visible for four more frames after popping stops
		// (5 to 4 on the popping frame, then 4, 3, 2, 1).
		bool showInMapView = false;
		UIScreen topScreen = UIManager.Instance.TopScreen();
		if (topScreen != null) {
			switch (topScreen.m_PrefabShortName) {
			case "frontEnd_cylinder":
				showInMapView = true;

				nOutroFrameCount = 0;
				if (StartFightCardResultBySimBattle) {
					FightCardManager.Instance.DisplayResultsScreen(simFightCardResult);
					simFightCardResult = null;
					StartFightCardResultBySimBattle = false;
				}
				break;
			case "frontEnd_event":
				PVEPrepScreenController pveprep = UIManager.Instance.TryGetScreen<PVEPrepScreenController>();
				if(pveprep != null && pveprep.IsPoppingScreen())
					nOutroFrameCount = 5;
				showInMapView = nOutroFrameCount > 0;
				if(nOutroFrameCount > 0) nOutroFrameCount--;
				break;
			}
		}
        
		if (!showInMapView) {
			UIScreen pendingScreen = UIManager.Instance.GetScreenToPush ();
			if ( (pendingScreen != null) && (pendingScreen.m_PrefabShortName == "frontEnd_cylinder") )
				showInMapView = true;
		}
        
		if (!showInMapView) {
			if (topScreen != null && topScreen.OverlayPopup) {
				topScreen = UIManager.Instance.PendingTopScreen();
				if (topScreen != null) {
					switch (topScreen.m_PrefabShortName) {
					case "frontEnd_cylinder":
						showInMapView = true;
						break;
					}
				}
			}
		}

		// Without a league there is nothing to show, whatever the screen stack says.
		if (CurrentLeague == null)
			showInMapView = false;
        
		// Draw order of stars and portraits changes as the cylinder turns, so it is re-sorted
		// every visible frame.
		if(showInMapView)
			SortNodesByLocalY();

		MapCam.enabled = showInMapView;
		this.SetActiveFor2DCanvas(showInMapView);
		CylinderRootNode.SetActive(showInMapView);

		// Fires the map interstitial trigger once, after the unlock step is done and game notices
		// have arrived; LPTriggerDone blocks repeats.
		if (IsUnlockFinished && !LPTriggerDone && GameNoticeManager.Instance.IsGameNoticeReceiveDone ())
		{
			WPAnalyticsManager.Instance.TriggerInterstitialForLeanPlum ("trigger.interstitial_map");
			LPTriggerDone = true;
		}
	}

	// factionXP
	public void ShowFactionXPPresentation()
	{
		if (AllianceManager.Instance.PlayerAlliance.hasRealAllianceName ()) {
			int earnedXP = PlayerInfoScript.Instance.SaveData.PVEProgressionData.EarnedFactionXP;
			PlayerInfoScript.Instance.SaveData.PVEProgressionData.EarnedFactionXP = 0;
			if (earnedXP > 0) {
				MisaFen.Singleton<BottomMenuController>.Instance.CreateMapExpPresentation (earnedXP);
			}
		}
	}

	/// <summary>
	/// Picks the quest to select: the Populate target, else the furthest reached quest in the
	/// current league. With none, every quest is done and the info popup is closed. During the
	/// first-time tutorial, a quick-nav quest replaces it with the same quest ID from the selected
	/// difficulty's list. Locked or missing quests stop here; otherwise the coroutine waits for the
	/// UI to be idle and clicks the node, or only refreshes the go button when a tile is already
	/// selected.
	/// </summary>
	public IEnumerator AutoClickNode()
	{
		QuestData quickNavQuest = null;

		FightModeSelectController_R3 fightModeSelect = UIManager.Instance.TryGetScreen<FightModeSelectController_R3> ();
		if (fightModeSelect != null)
			quickNavQuest = fightModeSelect.QuickNavQuest;

		QuestData foundQ = targetQuest ?? PlayerInfoScript.Instance.SaveData.PVEProgressionData.FindFurthestQuest (CurrentLeague);
		if (foundQ  == null) {      // all quest of tour is finished, close buddy popup
			MapCylinderStackController sc = UIManager.Instance.TryGetScreen<MapCylinderStackController> ();
			PVEQuestInfoTileScript buddy = (sc != null ? sc.eventInfoScreen : null);
			if (buddy != null)
				buddy.CloseEventInfo ();
			yield break;
		}

		int difficulty = PlayerInfoScript.Instance.SaveData.PlayerData.SelectedDifficulty;
		if (!TutorialController.Instance.IsFTUEComplete () &&
			quickNavQuest != null &&
			quickNavQuest.League != null &&
			quickNavQuest.League.QuestsWithDifficulty != null &&
			difficulty < quickNavQuest.League.QuestsWithDifficulty.Length) {
			List<QuestData> difficultyQuests = quickNavQuest.League.QuestsWithDifficulty [difficulty];
			if (difficultyQuests != null)
				foundQ = difficultyQuests.Find (m => m.ID == quickNavQuest.ID);
		}

		CheckRatingRequestTrigger ();

		// return if this quest is missing or locked
		if (foundQ == null || !PlayerInfoScript.Instance.SaveData.PVEProgressionData.IsQuestUnlocked (difficulty, foundQ)) 
            yield break;

		MapCylinderNodeScript node = GetQuestNode (foundQ.ID);
		if (node != null) {
			while (UIManager.Instance.isScreenBusy || UIManager.Instance.QueueCount > 0)
				yield return null;

            if(MapCylinderNodeScript.ClickedTile == null)
			    node.OnClickQuestNode (true, true);
            else
            {
                MapCylinderStackController sc = UIManager.Instance.TryGetScreen<MapCylinderStackController>();
                PVEQuestInfoTileScript buddy = (sc != null ? sc.eventInfoScreen : null);

                if (buddy != null)
                    buddy.UpdateGoButton();
            }
		}
	}

	/// <summary>
	/// The saved trigger is consumed only when IsRatingRequestRequired holds; otherwise it stays
	/// set for a later check.
	/// </summary>
	public void CheckRatingRequestTrigger()
	{
		if (PlayerInfoScript.Instance.SaveData.PVEProgressionData.RatingRequestTrigger
			&& IsRatingRequestRequired())
		{
			PlayerInfoScript.Instance.SaveData.PVEProgressionData.RatingRequestTrigger = false;
			WPAnalyticsManager.Instance.TriggerInterstitialForLeanPlum ("trigger.rating_request");
		}
	}

	/// <summary>
	/// Looks up quest Q_Book_1_A_001 at difficulty 0, finds the boss quest of its league and, if
	/// the player has stars on it, checks the league that boss unlocks. Returns true only when
	/// LeagueQuestCompRate reports a nonzero total for that league at difficulty 0.
	/// </summary>
	public static bool IsRatingRequestRequired()
	{
		QuestData Q_Book_1_A_001Q = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty("Q_Book_1_A_001", 0);
		LeagueData leagueData = null;
		if (Q_Book_1_A_001Q != null)
			leagueData = Q_Book_1_A_001Q.League;

		if (leagueData != null)
		{
			QuestData bossQuest = leagueData.Quests.Find(m => m.IsBoss);
			int playerStar;
			PlayerInfoScript.Instance.SaveData.PVEProgressionData.GetQuestStarCount (0, bossQuest, out playerStar);
			if (playerStar > 0) {
				leagueData = DataManager<LeagueDataManager, LeagueData>.Instance.GetData (bossQuest.UnlockLeagueID);
				if (leagueData != null) {
					int numWin, numTotal;
					WPPVEProgressionData prog = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
					prog.LeagueQuestCompRate (0, leagueData, out numWin, out numTotal, false);
					if (numTotal > 0)
						return true;
				}
			}
		}
		return false;
	}


	/// <summary>
	/// Returns true when the node's info was opened now or its quest is already the clicked tile;
	/// false when the quest has no node or another tile is selected.
	/// </summary>
	public bool ShowQuestInfo (string _qid) {
		MapCylinderNodeScript node = GetQuestNode (_qid);
		if (node != null) {
            if (MapCylinderNodeScript.ClickedTile == null)
            {
                node.OnClickQuestNode(false, true);
                return true;
            }
            else if (MapCylinderNodeScript.ClickedTile.MapNodeData != null &&
                MapCylinderNodeScript.ClickedTile.MapNodeData.qid == _qid)
                return true;
		}
		return false;
	}

	/// <summary>
	/// The first node whose quest ID matches is used; null is returned when none does.
	/// </summary>
	public Coroutine StartCylinderMoveAnimation(string _quest_id, float _time = 0) {
		MapCylinderNodeScript launcher = null;
		foreach (var node in MapNodeScripts) {
			if (node.MapNodeData.Quest != null && node.MapNodeData.Quest.ID == _quest_id) {
                launcher = node;
				break;
			}
		}
        
        if(launcher != null) 
		    return StartCylinderMoveAnimation(launcher, _time);

		return null;
	}

	public Coroutine StartCylinderMoveAnimation(MapCylinderNodeScript _node, float _time = 0) {
		if (_node == null)
			return null;

		// The node's current world position is the target, so the turn brings it to the focus
		// angle.
		mCylinderRotation = SetCylinderMoveAnimation (_node, _node.transform.position, _time);

		return mCylinderRotation;
	}

	/// <summary>
	/// Aims at the midpoint between the start node and whichever listed node lies farthest from it;
	/// no node is passed on, so no boss offset is applied and nothing is clicked afterwards.
	/// </summary>
	public Coroutine StartCylinderMoveAnimation (MapCylinderNodeScript _start_node, List<MapCylinderNodeScript> _nodes, float _time = 0)
	{
		if (_start_node == null)
			return null;
		if (_nodes == null)
			return null;

		MapCylinderNodeScript farestNode = null;
		float maxDistance = 0f;
		foreach (var _node in _nodes) {
			float distance = Vector3.Distance (_start_node.transform.position, _node.transform.position);
			if (distance > maxDistance) {
				maxDistance = distance;
				farestNode = _node;
			}
		}

		Vector3 start_pos = Vector3.Lerp (_start_node.transform.position, farestNode.transform.position, 0.5f);

		mCylinderRotation = SetCylinderMoveAnimation (null, start_pos, _time);

		return mCylinderRotation;
	}

	/// <summary>
	/// The target's angle around the X axis is atan2(y, z) of its offset from the cylinder, in
	/// degrees. In euler mode it is wrapped to 0..360 and the end angle is offset plus that angle
	/// plus the current angle; e.g. offset (0, 1, 1) gives 45, so a normal node ends at 45 - 20 =
	/// 25 degrees beyond the current one. In quaternion mode the target is that turn composed with
	/// the offset and the current rotation.
	/// </summary>
	private Coroutine SetCylinderMoveAnimation(MapCylinderNodeScript _node, Vector3 _start_pos, float _time)
	{
		Transform cylinderTransform = CylinderSpinScript.transform;

		if (mCylinderRotation !=  null)
			StopCoroutine (mCylinderRotation);
		
		bool isBoss = _node != null && _node.MapNodeData.IsBoss;
		Vector3 posDif = _start_pos - cylinderTransform.position;
		float angle_x = Mathf.Atan2 (posDif.y, posDif.z) / Mathf.PI * 180.0f;
		float endAngle = 0;
		if (MapCylinderSpinWithMouse.UseEulerLimit) {
			if (angle_x < 0.0f)
				angle_x += 360f;
			endAngle = isBoss ? CylinderOffsetAngleX + CylinderBossOffsetAngleX : CylinderOffsetAngleX;
			endAngle += angle_x;
			endAngle += CylinderSpinScript.CurrentAngleEuler;
		}
		Quaternion rotFactor = Quaternion.Euler (angle_x, 0, 0);
		Quaternion size_r = cylinderTransform.rotation;
		Quaternion target_r = isBoss ? Quaternion.Euler (CylinderOffsetAngleX + CylinderBossOffsetAngleX, 0, 0) : Quaternion.Euler (CylinderOffsetAngleX, 0, 0);
		rotFactor *= target_r;
		rotFactor *= size_r;
		float angle = Quaternion.Angle(size_r, rotFactor);
		float turnRate = angle / 360.0f;
		// With no explicit time, turns under 30 degrees take AnimationTimeAngle30; larger ones
		// interpolate by (angle - 30) / 330, so 195 degrees gives 0.5 and, with defaults 1 and 5,
		// a 3 second turn.
		float angle360 = 30;
		float wait_time = _time;
		if (wait_time == 0) {
			if (angle < angle360)
				wait_time = AnimationTimeAngle30;
			else {
				turnRate = (angle - angle360)/ (360 - angle360);
				wait_time = Mathf.Lerp (AnimationTimeAngle30, AnimationTimeAngle360, turnRate);
			}
		}

		mCylinderRotation = StartCoroutine (MapCylinderMoveCoroutine (size_r, rotFactor, _node, wait_time, CylinderSpinScript.CurrentAngleEuler, endAngle));
		return mCylinderRotation;
	}

	/// <summary>
	/// Starts the tween with a completion callback and, each frame until it ends, turns the
	/// cylinder by the sample object's progress: interpolating the euler angle (and keeping
	/// CurrentAngleEuler in step) or slerping between rotations. The end snaps to the exact target,
	/// clicks the node when a fight card is active, and stores the node's height as the focus
	/// height used by IsQuestNodeVisible.
	/// </summary>
	private IEnumerator MapCylinderMoveCoroutine(Quaternion _start_r, Quaternion _target_r, MapCylinderNodeScript _node, float _wait_time, float start = 0f, float target = 0f) {
		TweenCylinderAnimation.duration = _wait_time;
		mAnimationInProgress = true;
		TweenCylinderAnimation.ResetToZero();
		TweenCylinderAnimationController.PlayWithCallback(new EventDelegate.Callback(CallbackAfterAnimation), true);
		float rate = 0;
		float newAngle;

		while (mAnimationInProgress) {
			Vector3 xpos = RotationSampleAnimation.transform.localPosition;
			rate = xpos.x / 100.0f;
			if (MapCylinderSpinWithMouse.UseEulerLimit) {
				newAngle = Mathf.Lerp (start, target, rate);
				CylinderSpinScript.transform.rotation = Quaternion.AngleAxis (newAngle, Vector3.right);
				CylinderSpinScript.CurrentAngleEuler = newAngle;
			} else {
				CylinderSpinScript.transform.rotation = Quaternion.Slerp (_start_r, _target_r, rate);
			}
			yield return null;
		}

		if (MapCylinderSpinWithMouse.UseEulerLimit) {
			CylinderSpinScript.transform.rotation = Quaternion.AngleAxis (target, Vector3.right);
			CylinderSpinScript.CurrentAngleEuler = target;
		} else {
			CylinderSpinScript.transform.rotation = _target_r;
		}

		if(currentFightCard != null && _node != null)
			_node.OnClickQuestNode(true, false);

		if (_node != null) {
			mFocusPositionY = _node.transform.position.y;
		}
	}

	/// <summary>
	/// Portrait display states; IsQuestNodeVisible returns only Hide, Stay or Show.
	/// </summary>
	public enum PortraitShowStatus {
		Hide,
		Stay,
		Show,
		Selected
	}

	/// <summary>
	/// World height of the last focused node, updated after each turn that had a node; this
	/// starting value is used until then.
	/// </summary>
	private float mFocusPositionY = 0.5898686f;

	private void CallbackAfterAnimation () {
		mAnimationInProgress = false;
	}

	/// <summary>
	/// Measures how far the cylinder would have to turn to focus on the node, using the same maths
	/// as SetCylinderMoveAnimation without the boss offset. Quaternion.Angle is never negative, so
	/// the sign comes from comparing the node's height with the focus height. With the default
	/// thresholds 30 gives Show, 40 Stay, -22 Stay and 50 Hide.
	/// </summary>
	public PortraitShowStatus IsQuestNodeVisible(MapCylinderNodeScript _node) {
		Transform nodeTransform = _node.transform;
		Transform cylinderTransform = CylinderSpinScript.transform;

		Vector3 posDif = nodeTransform.position - cylinderTransform.position;
		float angle_x = Mathf.Atan2 (posDif.y, posDif.z) / Mathf.PI * 180.0f;
		Quaternion rotFactor = Quaternion.Euler (angle_x, 0, 0);
		Quaternion size_r = cylinderTransform.rotation;
		Quaternion target_r = Quaternion.Euler (CylinderOffsetAngleX, 0, 0);
		rotFactor *= target_r;
		rotFactor *= size_r;
		float angle = Quaternion.Angle (size_r, rotFactor);
		
		if (nodeTransform.position.y < mFocusPositionY) {
			angle *= -1.0f;
		}

		if (angle > HideAngleFar || angle < HideAngleNear) {
			return PortraitShowStatus.Hide;
		} else if (angle < VisibleAngleFar && angle > VisibleAngleNear) {
			return PortraitShowStatus.Show;
		} else {
			return PortraitShowStatus.Stay;
		}
	}

	public void MenuShowFunc () {
	}

	/// <summary>
	/// The map is torn down on hide only before the first-time tutorial is complete; a running
	/// first-clear presentation is stopped, the info popup closed, rendering turned off and the
	/// current league's theme bundle unloaded, so CurrentLeague must be set.
	/// </summary>
	public void MenuHideFunc () {
		if (!TutorialController.Instance.IsFTUEComplete ()) {
			CleanMap ();
		}
		if (FirstTimeClearedPresentationCoroutine != null)
			StopCoroutine (FirstTimeClearedPresentationCoroutine);
		FirstTimeClearedPresentationCoroutine = null;

		SetActiveFor2DCanvas (false);

		MapCylinderStackController sc = UIManager.Instance.TryGetScreen<MapCylinderStackController> ();
		PVEQuestInfoTileScript buddy = (sc != null ? sc.eventInfoScreen : null);
		if (buddy != null)
			buddy.CloseEventInfo ();

		MapCam.enabled = false;
		CylinderRootNode.SetActive(false);
		MapNodeTemplateData mapTemplateData = MisaFen.Singleton<LeagueManager>.Instance.GetLeagueMapTemplateData(CurrentLeague.ID);
		MapThemeData themeData = DataManager<MapThemeDataManager, MapThemeData>.Instance.GetData(mapTemplateData.BGTheme);
		themeData.UnloadMapAssetBundle ();
	}

	/// <summary>
	/// Returns quietly when Start found no AudioSource.
	/// </summary>
	public void PlayMapSound(AudioClip sound)
	{
		if (MapAudioSource == null)
			return;
		MapAudioSource.PlayOneShot (sound);
	}

	public void PlayQuestClickSound() {
		PlayMapSound (QuestClickSound);
	}

	/// <summary>
	/// The line loop sound is started or stopped through the shared sound player rather than the
	/// map's own source.
	/// </summary>
	public void PlayLineLoopSound(bool play) {
		if (play) {
			LORNETIASoundPlayer.Instance.PlayLoopSound (LineLoopSound);
		} else {
			LORNETIASoundPlayer.Instance.StopLoopSound (LineLoopSound);
		}
	}
    
    /// <summary>
    /// Both line materials get their shader rebound to the one Shader.Find returns for the same
    /// name; a material or shader that is missing or not found is left as it was.
    /// </summary>
    public void FixShaders() {
         
		FixShader(ref BaseLineMaterial);
		FixShader(ref WalkLineMaterial);
    }
    
    private void FixShader(ref Material mat) {
		if (mat != null && mat.shader != null) {
			Shader shader = Shader.Find(mat.shader.name);

			if (shader != null) {
				mat.shader = shader;
			}
		}
    }

    /// <summary>
    /// Debug path: loads a fixed league at the currently selected difficulty.
    /// </summary>
    public void DebugMapPopulate() {
        LeagueData league = DataManager<LeagueDataManager, LeagueData>.Instance.GetData("League_NXT");
		Populate (league, PlayerInfoScript.Instance.SaveData.PlayerData.SelectedDifficulty);

    }
	/// <summary>
	/// Resets both rotations, then lets each node and background object release its links and
	/// unparented children before destruction; Destroy takes effect at the end of the frame. Both
	/// lists and the selected tile are cleared, but GridDict stays, since grid cells are not
	/// spawned here.
	/// </summary>
	public void CleanMap() {
		CylinderRootNode.transform.localRotation = Quaternion.Euler (0, 0, 0);
		CylinderSpinScript.ResetRotation (true); 
        for (int i = 0; i < mNodes.Count; i++) {
			GameObject node = mNodes[i];

			MapCylinderNodeScript mapNodeScript = node.GetComponent<MapCylinderNodeScript>();
			if (mapNodeScript != null)
				mapNodeScript.RemoveDependencies ();

			MapCylinderObjectScript bgcyl = node.GetComponent<MapCylinderObjectScript> ();
			if (bgcyl != null)
				bgcyl.DeleteUnparentedObject ();

            GameObject.Destroy(node);
        }
        
        mNodes.Clear();
		MapNodeScripts.Clear ();

        MapCylinderNodeScript.ClickedTile = null;
        mQuestSelected = false;
	}
	/// <summary>
	/// Only the first Canvas found under the instance is toggled, and only its component, not its
	/// GameObject.
	/// </summary>
	public void SetActiveFor2DCanvas(bool _active) {
		Canvas canvas = MapCylinderController.Instance.GetComponentInChildren<Canvas>();

		if (canvas != null) {
			canvas.enabled = _active;
		}
	}
    
    /// <summary>
    /// Records the request, writes both difficulty values and starts loading; the map is built
    /// later by DoPopulate once the theme bundle is available, so it is not ready when this
    /// returns.
    /// </summary>
    public void Populate(LeagueData league, int _diff, QuestData _tap_target_quest=null) {
        // re-configure
        QuestToPopulate = _tap_target_quest;
		LeagueToPopulate = league;
		PlayerInfoScript.Instance.SaveData.PlayerData.SelectedDifficulty = _diff;
		PlayerInfoScript.Instance.SaveData.PlayerData.SetGameDifficulty(_diff);
		LeagueLocked = false;

		targetQuest = _tap_target_quest;

        StartCoroutine(LoadRuntimeMapAssetBundleSingleCo(league));
	}
    
    
    /// <summary>
    /// The wait indicator shown here is hidden at the end of DoPopulate; input is locked only while
    /// the theme bundle is loaded, and loading is skipped when it is already present.
    /// </summary>
    private IEnumerator LoadRuntimeMapAssetBundleSingleCo(LeagueData league) {
        ICWaitIndicator.Instance.ShowWithoutInputlock();
	
		MapNodeTemplateData mapTemplateData = MisaFen.Singleton<LeagueManager>.Instance.GetLeagueMapTemplateData(league.ID);
		MapThemeData themeData = DataManager<MapThemeDataManager, MapThemeData>.Instance.GetData(mapTemplateData.BGTheme);

		InputLock.Lock();

		if (themeData.mapAssetBundle == null) {
			yield return themeData.LoadMapAssetBundleAsync (null, null);
		}

		InputLock.Unlock();

        yield return null;        

		DoPopulate(league);
	}

	/// <summary>
	/// Rebuilds the current league through the same load-then-build path.
	/// </summary>
	public void Repopulate() {
		StartCoroutine(LoadRuntimeMapAssetBundleSingleCo(CurrentLeague));
	}

	public void DoPopulate(LeagueData league) {
		// Cleared here so the unlock step must run again before the map interstitial can fire.
		IsUnlockFinished = false;
		bool resetMap = CurrentLeague != league;
		resetMap = true;
		if (league != null) {
			CurrentLeague = league;
		}

		// Runs before progression is computed so LeagueLocked is current for
		// UpdateQuestMapNodeUnlockStatus.
		UpdateQuestLockTile ();

        currentFightCard = null;
        if (FightCardManager.Instance != null)
            currentFightCard = FightCardManager.Instance.GetFightCardOfLeagueID(league.ID);

		TopMenuTitleBarController.Instance.CheckCylinderFightCard ();
		if (currentFightCard != null) {
			TopMenuTitleBarController.Instance.ShowFightCardInfo(true);
		}

		if (!MapCam.enabled) {
			MapCam.enabled = true;
		}

		CylinderRootNode.SetActive(true);

		if (!resetMap) {
			return;
		}

		SetActiveFor2DCanvas(true);
        
		// The old map is destroyed before the layout is read into the league's template data.
		CleanMap ();
		LoadMapLayoutData (league);
		MapNodeTemplateData mapTemplateData = MisaFen.Singleton<LeagueManager>.Instance.GetLeagueMapTemplateData(league.ID);
		MapThemeData themeData = DataManager<MapThemeDataManager, MapThemeData>.Instance.GetData(mapTemplateData.BGTheme);

		// Each layout entry with a matching grid cell is spawned; only objects with a node script
		// go into MapNodeScripts, every spawned object goes into mNodes, and each entry's quest is
		// bound to this league.
		foreach (KeyValuePair<string, MapNodeClass> entry in mapTemplateData.MapNodesAssignDict) {
			string key = GetGridKeyString (entry.Value.Col, entry.Value.Row);
			if (GridDict.ContainsKey (key)) {
				GameObject node = GetMapNodeObject (key, entry.Value, themeData, league);

				if (node != null) {
					MapCylinderNodeScript nodeScript = node.GetComponent<MapCylinderNodeScript> ();
					if (nodeScript != null) {
						nodeScript.MapNodeData = entry.Value;
						MapNodeScripts.Add (nodeScript);
					}
					mNodes.Add (node);
				}
				if (entry.Value.Quest != null)
					entry.Value.Quest.League = league;
			}
		}
		// Background must be instantiated while the theme bundle is still loaded.
		PopulateMapBG (themeData);

		// Statuses are set before each node populates so nodes draw their correct state.
		UpdateQuestMapNodeUnlockStatus ();

		// linearIndex follows MapNodeScripts order, which is the layout dictionary's iteration
		// order.
		int i = 0;
        foreach(MapCylinderNodeScript nodeScript in MapNodeScripts)
        {
			nodeScript.linearIndex = i;
			++i;
			nodeScript.Populate (null);
        }
		// All prefabs are instantiated by now, so the theme bundle is released.
		themeData.UnloadMapAssetBundle ();

		RefreshMapVisualForAll (false);


		StartTutorialEndPopup ();

		// If the last active quest carries the first-clear flag, the presentation is scheduled
		// through StartUnlockedWalkline, which Update starts next frame; the flag is cleared for
		// the whole league and the map turns to that node unless it is locked.
		if (!string.IsNullOrEmpty (PlayerInfoScript.Instance.SaveData.PVEProgressionData.LastActiveQuest)) {
			WPPVEProgressionData prog = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
			int difficulty = PlayerInfoScript.Instance.SaveData.PlayerData.GetGameDifficulty ();
			QuestData quest = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty (PlayerInfoScript.Instance.SaveData.PVEProgressionData.LastActiveQuest, difficulty);
			Dictionary<string, object> questEntry = prog.GetQuestDictInNewList (difficulty, quest);
			if (questEntry != null && questEntry.ContainsKey ("clearfirsttime")) {
				StartUnlockedWalkline = true;
				prog.ClearAllFlagInLeague("clearfirsttime", difficulty, quest.League);
				string qid = PlayerInfoScript.Instance.SaveData.PVEProgressionData.LastActiveQuest;
                MapCylinderNodeScript mapNode = MapNodeScripts.Find ((m) => m.MapNodeData != null && m.MapNodeData.NodeType == CylinderMapNodeType.Quest && m.MapNodeData.Quest != null && m.MapNodeData.Quest.ID == qid);
                if(mapNode != null && mapNode.MapNodeData.ProgressionStatus != MapProgression.Locked)
				    StartCylinderMoveAnimation (mapNode);
			}

			// With a fight card, the map turns to the node at the card's next unlocked index,
			// replacing any earlier turn started above.
			if (currentFightCard != null)
			{
				int quest_index = currentFightCard.GetNextUnlockedQuestIndex();
				for (int index = 0; index < MapNodeScripts.Count; index++)
				{
					if (index == quest_index)
						StartCylinderMoveAnimation(MapNodeScripts[index]);
				}
			}
		}

		// Without a first-clear presentation, the unlock check waits for a map menu; the
		// presentation path runs CheckUnlockSequence itself when it ends.
		if (!StartUnlockedWalkline) {
			StartCoroutine (UnlockSequenceCheckSequence ());
		}

		// keep pulsing the node stars around the map
		PulseNodesNow();

		ShowFactionXPPresentation ();
        ICWaitIndicator.Instance.HideWithoutInputlock();
	} 

	/// <summary>
	/// Yields until the current menu is any of the three cylinder-map menus, then runs the unlock
	/// check once.
	/// </summary>
	private System.Collections.IEnumerator UnlockSequenceCheckSequence () {
		MenuType menu = BottomMenuController.Instance.GetCurrentMenu ();
		while (menu != MenuType.PVECylinderMap && (menu != MenuType.PVECylinderMap_Missions && menu != MenuType.PVECylinderMap_Mission_NoTour))
		{
			yield return null;
			menu = BottomMenuController.Instance.GetCurrentMenu ();
		}

		CheckUnlockSequence ();
	}

	// tutorial end
	public void StartTutorialEndPopup()
	{
		// Runs only until the tutorial-end message is marked experienced and while the rank is at
		// or below the post-tutorial rank. The newer tutorial flow starts one observer that waits
		// for tutorial completion; the older flow calls the sequence directly, which does nothing
		// if the tutorial is not yet complete.
		if (!PlayerInfoScript.Instance.SaveData.PlayerData.IsExperienced ("TutorialEndMessage")
			&& PlayerInfoScript.Instance.SaveData.PlayerData.GetPlayerRank() <= MiscParams.PlayerRankAfterFtue) {
			if (UIManager.Instance.FTUE_V2) {
				if (coTutorialEndObserver == null)
					coTutorialEndObserver = StartCoroutine (TutorialEndObserver ());
			}
			else
				StartCoroutine( TutorialEndPopupSequence());
		}
	}
    
	/// <summary>
	/// Uses the quest's league when none is given and queues the map screen with its league, target
	/// quest and difficulty.
	/// </summary>
	public static void OpenCylinderMap(QuestData _quest, int _diff, LeagueData _league=null) {
		LeagueData league = _league;
		if(league==null && _quest!=null) {
			league = _quest.League;
		}

		// open map
		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
		info.Add("MenuType", MenuType.PVECylinderMap);
		info.Add("League", league);
		info.Add ("TargetQuest", _quest);
		info.Add ("Difficulty", _diff);
		UIManager.Instance.QueuePush (UIPrefabs.GetPrefab<UIScreen>("frontEnd_cylinder"), info);
	}

	/// <summary>
	/// The success flag is ignored: the message is marked experienced and saved either way, so
	/// StartTutorialEndPopup never runs again; the popup appears only in the older tutorial flow.
	/// </summary>
	private static void ResetCallback(bool succes, Dictionary<string, object> dict)
	{
		if (!UIManager.Instance.FTUE_V2) {
			string title = LORNETIALocalization.Get ("!!TUT_END_TITLE");
			string desc = LORNETIALocalization.Get ("!!TUT_END_BODY");
			SimplePopupController.Instance.ShowMessage (title, desc, TutEndPopupOnClickCallback);
		}
		PlayerInfoScript.Instance.SaveData.PlayerData.SetExperience ("TutorialEndMessage");
		PlayerInfoScript.Instance.SaveWP ();
		
		MainMenuController.Instance.RefreshEventAdvertisement();
	}

	/// <summary>
	/// Fires the tutorial-end interstitial trigger when the popup is closed.
	/// </summary>
	static private void TutEndPopupOnClickCallback()
	{
		WPAnalyticsManager.Instance.TriggerInterstitialForLeanPlum ("trigger.interstitial_ftue");
	}

	public IEnumerator TutorialEndObserver()
	{
		// One frame passes before polling for tutorial completion.
		yield return null;
		while (!TutorialController.Instance.IsFTUEComplete ())
			yield return null;
		yield return TutorialEndPopupSequence ();
	}

	public IEnumerator TutorialEndPopupSequence()
	{
		// After a short delay, and only when the tutorial is complete, sends the user reset
		// request and blocks until the RESET_USER reply arrives.
		yield return new WaitForSeconds (0.1f);

		if (TutorialController.Instance.IsFTUEComplete()) {
			Session theSession = SessionManager.Instance.theSession;
			TFServerOp server_op = Multiplayer.Multiplayer.ResetUserFromTutorial(theSession, ResetCallback);
			ICMultiplayer.Instance.BlockTillMessage (ICMPMessageType.RESET_USER, null, server_op);
			server_op.Execute ();
		}
	}

    // Load Map Data (parsed from dictionary and layout json)
	public void LoadMapLayoutData(LeagueData league) {
		MapNodeTemplateData mapTemplateData = MisaFen.Singleton<LeagueManager>.Instance.GetLeagueMapTemplateData(league.ID);

		List<object>  mapLayout = MapNodeTemplateDataManager.GetMapNodeTemplateFromBlueprintsZip (mapTemplateData.MapNodeJson);
		if (mapLayout == null)
			return;
		foreach (object item in mapLayout) {
			Dictionary<string, object> itemDict = item as Dictionary<string, object>;

			string node_id = TFUtils.LoadString(itemDict, "nid");
			CylinderMapNodeType nodetype = (CylinderMapNodeType)Enum.Parse (typeof(CylinderMapNodeType), TFUtils.LoadString (itemDict, "nt"));
			if (!mapTemplateData.MapNodesAssignDict.ContainsKey (node_id)) {
				mapTemplateData.MapNodesAssignDict.Add (node_id, new MapNodeClass ());
			}
			mapTemplateData.MapNodesAssignDict [node_id].LoadMapCoordFromDict (itemDict);
		}
	}

	/// <summary>
	/// The key must exist in GridDict (the indexer throws otherwise; DoPopulate checks first). Boss
	/// quests try the theme's prefab from the bundle and fall back to the default boss prefab;
	/// buildings pick a random prefab from the theme list, where the int Range excludes its maximum
	/// so the index is in bounds.
	/// </summary>
	public GameObject GetMapNodeObject (string _key, MapNodeClass _node, MapThemeData _themeData, LeagueData _league) {
		bool bossQuest = false;
		GameObject grid = this.GridDict [_key];
		GameObject NodeObject = null;
		AssetBundleType assetBundleType = LORNETIAResourceManager.Instance.LoadSSFromODB() ? AssetBundleType.Feature : AssetBundleType.PersistentCache;
		if (_node.NodeType == CylinderMapNodeType.Quest) {
			if (_node.IsBoss) {
				if (!string.IsNullOrEmpty (_themeData.BossNodePrefab)) {
					GameObject Prefab = LORNETIAResourceManager.Instance.LoadResource(_themeData.mapAssetBundle, _themeData.BossNodePrefab, assetBundleType, false) as GameObject;
					if (Prefab != null) {
						NodeObject = grid.InstantiateAsChild (Prefab);
					}
				}
				if (NodeObject == null) {
					NodeObject = grid.InstantiateAsChild (this.QuestBossNodePrefab);
				}
				bossQuest = true;
			} else {
				NodeObject = grid.InstantiateAsChild (this.QuestNodePrefab);
			}

		} else if (_node.NodeType == CylinderMapNodeType.Corner) {
			NodeObject = grid.InstantiateAsChild (this.CornerNodePrefab);
		} else if (_node.NodeType == CylinderMapNodeType.Building8x8) {

			int index = UnityEngine.Random.Range (0, _themeData.BuildingPrefab8x8.Count);
			GameObject Prefab = LORNETIAResourceManager.Instance.LoadResource (_themeData.mapAssetBundle, _themeData.BuildingPrefab8x8 [index], assetBundleType, false) as GameObject;
			if (Prefab != null) {
				NodeObject = grid.InstantiateAsChild (Prefab);
				tintableObjects.Add (NodeObject);
			}
		} else if (_node.NodeType == CylinderMapNodeType.Building8x4) {
			int index = UnityEngine.Random.Range (0, _themeData.BuildingPrefab8x4.Count);
			GameObject Prefab = LORNETIAResourceManager.Instance.LoadResource(_themeData.mapAssetBundle, _themeData.BuildingPrefab8x4 [index], assetBundleType, false) as GameObject;
			if (Prefab != null) {
				NodeObject = grid.InstantiateAsChild (Prefab);
				tintableObjects.Add (NodeObject);
			}
		}
		// SetParent keeps the world position, so the node stays where its grid cell put it but now
		// turns with the cylinder. A boss node's angle plus both offsets becomes the spin limit,
		// e.g. at 100 degrees with defaults the limit is 70.
		if (NodeObject != null) {
			NodeObject.transform.SetParent (CylinderSpinScript.transform);
			NodeObject.transform.localScale = Vector3.one;
			if (bossQuest) {
				Vector3 pos = NodeObject.transform.position;
				float angle = Mathf.Atan2 (pos.y, NodeObject.transform.position.z) / Mathf.PI * 180.0f;
				if (MapCylinderSpinWithMouse.UseEulerLimit && angle < 0f) {
					angle += 360f;
				}
				CylinderSpinScript.SetMaxAngle (angle + CylinderOffsetAngleX + CylinderBossOffsetAngleX);
			}
		}
		return NodeObject;
	}

	public float TravelSpeed = 1;
	/// <summary>
	/// Target angle offsets for focusing: every node uses CylinderOffsetAngleX and boss nodes add
	/// CylinderBossOffsetAngleX, giving -30 degrees with defaults.
	/// </summary>
	public float CylinderBossOffsetAngleX = -10;
	public float CylinderOffsetAngleX = -20;


	/// <summary>
	/// Both the cylinder and sky instances are added to mNodes so CleanMap destroys them; objects
	/// the cylinder lists for unparenting take the root's rotation.
	/// </summary>
	private void PopulateMapBG (MapThemeData _themeData) {
		AssetBundleType assetBundleType = (LORNETIAResourceManager.Instance.LoadSSFromODB() ? AssetBundleType.Feature : AssetBundleType.PersistentCache);
		GameObject Prefab = LORNETIAResourceManager.Instance.LoadResource(_themeData.mapAssetBundle, _themeData.CylinderPrefab, assetBundleType, false) as GameObject;
		if (Prefab != null) {
			GameObject NodeObjectCylinder = CylinderSpinScript.transform.InstantiateAsChild (Prefab);
			MapCylinderObjectScript cylinderScript = NodeObjectCylinder.GetComponent<MapCylinderObjectScript>();
			cylinderScript.PopulateBGObjects (_themeData);
			mNodes.Add (NodeObjectCylinder);
			ObjectsListNotInChild = cylinderScript.ObjectsToUnParent;
			if (ObjectsListNotInChild != null) {
				foreach (GameObject unparentedObject in ObjectsListNotInChild) {
					unparentedObject.transform.localRotation = CylinderRootNode.transform.localRotation;
				}
			}
		}


		Prefab = LORNETIAResourceManager.Instance.LoadResource(_themeData.mapAssetBundle, _themeData.SkyPrefab, assetBundleType, false) as GameObject;
		if (Prefab != null) {
			GameObject NodeObject_Sky = this.transform.InstantiateAsChild (Prefab);
			MapCylinderSkyScript skyScript = NodeObject_Sky.GetComponent<MapCylinderSkyScript>();
			skyScript.PopulateBGObjects (_themeData);
			mNodes.Add (NodeObject_Sky);
		}
	}

	/// <summary>
	/// Returns null when the column and row have no grid cell.
	/// </summary>
	public GameObject GetGridObject(int col, int row) {
		string key = GetGridKeyString(col, row);
        if(GridDict.ContainsKey(key)) {
            return GridDict[key];
        }
        return null;
    }

    /// <summary>
    /// First node whose quest ID matches, or null.
    /// </summary>
    public GameObject GetQuestObject(string questId) {
		foreach (MapCylinderNodeScript node in MapNodeScripts) {
			if(node != null && node.MapNodeData.Quest != null && node.MapNodeData.Quest.ID == questId) {
				return node.gameObject;
            }
        }
        return null;
    }

	/// <summary>
	/// Matches on the quest's LevelNo rather than its ID; the first match wins.
	/// </summary>
	public MapCylinderNodeScript GetQuestByName(string _name) {
		foreach (MapCylinderNodeScript node in MapNodeScripts) {
			if(node != null && node.MapNodeData.Quest != null && node.MapNodeData.Quest.LevelNo == _name) {
				return node;
			}
		}
		return null;
	}

	public MapCylinderNodeScript GetQuestNode(string questId) {
		foreach (MapCylinderNodeScript node in MapNodeScripts) {
			if(node != null && node.MapNodeData.Quest != null && node.MapNodeData.Quest.ID == questId) {
				return node;
			}
		}
		return null;
	}

    /// <summary>
    /// Pads each part to two digits: (3, 7) gives "03_07", while (123, 4) gives "123_04" since
    /// PadLeft never trims.
    /// </summary>
    private string GetGridKeyString(int col, int row) {
        string key = col.ToString().PadLeft(2, '0');
        key += "_" + row.ToString().PadLeft(2, '0');
        return key;
    }

	/// <summary>
	/// Maps each of the node's next quests to the node whose qid matches, in NextQuests order;
	/// quests with no node on this map are skipped.
	/// </summary>
	public List<MapCylinderNodeScript> GetNextNodes (MapCylinderNodeScript _node) {
		List<MapCylinderNodeScript> resultList = new List<MapCylinderNodeScript>();
		foreach (QuestData nextQuest in _node.NextQuests) {
			MapCylinderNodeScript next = MapNodeScripts.Find(m => m.MapNodeData.qid == nextQuest.ID);
			if (next != null)
				resultList.Add (next);
		}

		return resultList;
	}

	// Lock Quest Tile
	private void UpdateQuestLockTile () {
        // Lock state is read for the selected difficulty. Hard and Elite show their tip text;
        // every other difficulty uses the league-locked body with <target_circuit> replaced when a
        // target name exists. The message is passed even when the league is unlocked.
        PlayerSaveData saveData = PlayerInfoScript.Instance.SaveData;
		int diff = saveData.PlayerData.SelectedDifficulty;
		LeagueLocked = !saveData.PVEProgressionData.IsLeagueUnlocked(diff, CurrentLeague);
		string leagueLockedMsg = string.Empty;
		switch ((MisaFen.GameDifficultyType)diff)
		{
		default:
			leagueLockedMsg = LORNETIALocalization.Get ("!!LEAGUE_LOCKED_BODY");
			string targetName = DataManager<QuestDataManager, QuestData>.Instance.GetLeagueNameDictForCircuitToUnlock(CurrentLeague.ID);
			if(!String.IsNullOrEmpty(targetName))
				leagueLockedMsg = leagueLockedMsg.Replace("<target_circuit>", targetName);
			break;
		case GameDifficultyType.Hard:
			leagueLockedMsg = LORNETIALocalization.Get ("!!QUEST_HARDTIP");
			break;
		case GameDifficultyType.Elite:
			leagueLockedMsg = LORNETIALocalization.Get ("!!QUEST_HELLTIP");
			break;
		}

		TopMenuTitleBarController.Instance.SetQuestLockedTile (LeagueLocked, leagueLockedMsg);
	}

	/// <summary>
	/// Each node's key is its star's local height, replaced by its portrait's when it has one, plus
	/// 1000; equal keys are bumped by 0.1 until unique. Keys are then sorted ascending and each
	/// star and portrait is moved to first sibling in turn, so the highest key ends first: with
	/// keys 1001.5 and 1002.0, the 1002.0 node ends up first and the lower node is drawn after it.
	/// </summary>
	void SortNodesByLocalY()
	{
		if (sortNodes != null)
			sortNodes.Clear ();
		if (sortNodeKeys != null)
			sortNodeKeys.Clear ();

		sortNodes = new Dictionary<float, MapCylinderNodeScript> ();
		sortNodeKeys = new List<float> ();
		
		for (int i = 0; i < mNodes.Count; i++) 
		{
			if (mNodes[i].GetComponent<MapCylinderNodeScript> () != null) 
			{				
				MapCylinderNodeScript cylinderNode = mNodes[i].GetComponent<MapCylinderNodeScript> ();

				float sortMapNodeFloatKey = 0f;

				if (cylinderNode.StarScript != null) 
				{
					Vector3 localPos = cylinderNode.StarScript.transform.localPosition;
					sortMapNodeFloatKey = localPos.y;
				}

				if (cylinderNode.PortraitScript != null)
					sortMapNodeFloatKey = cylinderNode.PortraitScript.transform.localPosition.y;

				sortMapNodeFloatKey = sortMapNodeFloatKey + 1000f; 

				if (sortMapNodeFloatKey != 0f) 
				{				
					while (true) 
					{
						if (!sortNodes.ContainsKey (sortMapNodeFloatKey))
							break;
						else
							sortMapNodeFloatKey += 0.1f;						
					}

					sortNodes.Add (sortMapNodeFloatKey, mNodes[i].GetComponent<MapCylinderNodeScript> ());
					sortNodeKeys.Add (sortMapNodeFloatKey);

				}
			}
		}		

		sortNodeKeys.Sort ();

		for (int i = 0; i < sortNodeKeys.Count; i++) 
		{
			if (sortNodes[sortNodeKeys[i]].StarScript != null)
				sortNodes[sortNodeKeys[i]].StarScript.gameObject.transform.SetAsFirstSibling();
			if (sortNodes[sortNodeKeys[i]].PortraitScript != null)
				sortNodes[sortNodeKeys[i]].PortraitScript.gameObject.transform.SetAsFirstSibling();
		}
	}

    #region Pulse nodes

	/// <summary>
	/// Stops any running pulse loop before starting a new one, so only one loop runs.
	/// </summary>
	private void PulseNodesNow () {
		if (pulseCo != null)
			StopCoroutine (pulseCo);
		pulseCo = StartCoroutine (PulseNodesSequence ());
	}
	
	/// <summary>
	/// Pulses each node star 0.1 s apart, spending 0.1 s per mNodes entry even without a star, and
	/// pads the cycle to at least 2 s before restarting; e.g. 8 entries take 0.8 s and then wait
	/// 1.2 s.
	/// </summary>
	private IEnumerator PulseNodesSequence () {

		float timePassed = 0.0f;
		for (int i = 0; i < mNodes.Count; i++) {
			if (mNodes [i].GetComponent<MapCylinderNodeScript> () != null && mNodes [i].GetComponent<MapCylinderNodeScript> ().StarScript != null) {
				mNodes [i].GetComponent<MapCylinderNodeScript> ().StarScript.PulseTween.Play ();
			}
			yield return new WaitForSeconds (0.1f);
			timePassed += 0.1f;
		}
		if (timePassed < 2.0f)
			yield return new WaitForSeconds (2.0f - timePassed);

		PulseNodesNow ();
	}
    #endregion


    #region TintObjects

	private IEnumerator TintMapObjectsCo (Color colorPrimary1, Color colorPrimary2, Color colorSecondary1, Color colorSecondary2) 
	{
		// Waits one frame before tinting.
		yield return 0;
		TintMapObjects (colorPrimary1, colorPrimary2, colorSecondary1, colorSecondary2);
	}

	/// <summary>
	/// Halfway toward black: (1, 0.5, 0) becomes (0.5, 0.25, 0); black's alpha is 1, so an alpha of
	/// 1 stays 1.
	/// </summary>
	private Color SpecColor(Color thisColor) 
	{
		return Color.Lerp (thisColor, Color.black, 0.5f);
	}
    
	/// <summary>
	/// Buildings and the sky line use the first primary colour, the inner cylinder and sky plane
	/// the second, the moon the secondary colour; sprites always take the first secondary colour.
	/// Streets and inner cylinder are found only as direct children by name, and node visuals are
	/// redrawn afterwards.
	/// </summary>
	private void TintMapObjects (Color colorPrimary1, Color colorPrimary2, Color colorSecondary1, Color colorSecondary2) {

		foreach (GameObject tintable in tintableObjects) 
		{
			TintObjects (tintable, colorPrimary1, colorSecondary1);
		}		

		Transform streets = this.transform.Find ("BG_Cylinder_Streets");
		Transform cylinderInner = this.transform.Find ("Map_Cylinder_Inner");

		if (streets != null) 
		{
			TintObjects (streets.gameObject, colorPrimary1, colorSecondary1);
		}

		if (cylinderInner != null) 
		{
			TintObjects (cylinderInner.gameObject, colorPrimary2, colorSecondary1);
		}

		MapCylinderSkyScript skyObj = this.gameObject.GetComponentInChildren<MapCylinderSkyScript>();
		if (skyObj != null) 
		{
			GameObject SkyPlane = skyObj.SkyPlane;
			GameObject SkyMoonPlane = skyObj.SkyMoonPlane;
			GameObject SkyLinePlane = skyObj.SkyLineObject;

			if (SkyPlane != null) {
				TintObjects (SkyPlane.gameObject, colorPrimary2, colorSecondary1);
			}
			if (SkyMoonPlane != null) {
				TintObjects (SkyMoonPlane.gameObject, colorSecondary1, colorSecondary1);
			}
			if (SkyLinePlane != null) {
				TintObjects (SkyLinePlane.gameObject, colorPrimary1, colorSecondary1);
			}
		}

		MisaFen.Singleton<MapCylinderController>.Instance.RefreshMapVisualForAll(false);
	}


	/// <summary>
	/// Sprite renderers take the sprite colour; every material exposing _TintColor or _SpecColor
	/// gets the material colour or its darkened version. Renderer.materials returns per-renderer
	/// instances, so shared material assets are not changed.
	/// </summary>
	private void TintObjects(GameObject objToTint, Color colorMats, Color colorSprites) 
	{
		if (objToTint == null)
			return;		

		Renderer[] rendList = objToTint.GetComponentsInChildren<Renderer> ();
		foreach (Renderer renderer in rendList) 
		{
			if (renderer as SpriteRenderer) 
			{
				SpriteRenderer spriteRenderer = renderer as SpriteRenderer;
				spriteRenderer.color = colorSprites;
			}

			foreach (Material mat in renderer.materials) 
			{
				if (mat.HasProperty ("_TintColor")) 
				{
					mat.SetColor ("_TintColor", colorMats);
				}

				if (mat.HasProperty ("_SpecColor")) 
				{
					mat.SetColor ("_SpecColor", SpecColor (colorMats));
				}
			}
		}	
					
	}
    #endregion
}
