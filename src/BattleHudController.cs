/*
 * Runs the battle HUD for a match-three wrestling fight. It spawns gem-match VFX and flies
 * particles from matched cells to ability tiles, pin or submission meters, or loot icons, then
 * applies the fill each particle carries when it lands. It drives ability, pin, ladder,
 * submission, combo and elimination animations through WrestlerFightController, and it keeps
 * portraits, team and ability controllers, counters, banners and health bars in step with WPGame
 * state. At match end it reports results to the server. Awake settles prefab references, Start
 * caches helpers, and Init resets labels and loads gem colors, which sets initialized.
 * PopulateHoloHUD must create the team controllers before PopulateHeroHUD reads their portraits.
 * Coroutines and the per-frame Update share display counters, animation flags, launch counts and a
 * banner queue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using UnityEngine.Audio;
using MisaFen;

using CodeStage.AntiCheat.ObscuredTypes;

public class BattleHudController : Singleton<BattleHudController>
{
	public GameObject GemMatchPrefabContainer;
	/// <summary>
	/// Awake replaces each entry of this list and of FlyFxPrefabList in place with the result of
	/// FixPrefab. FlyAddPrefabList is not processed here.
	/// </summary>
	public GameObject[] BlastMatchFXPrefabList;
	public GameObject[] FlyFxPrefabList;
	public GameObject[] FlyAddPrefabList;

	/// <summary>
	/// One inspector-configured VFX entry for a gem modifier trigger. prefabs holds either one
	/// prefab used for every gem color, or one prefab per GemType enum position. placement decides
	/// where InstantiateGemMatchFX moves the spawned object, and eulerAngles then becomes its local
	/// rotation.
	/// </summary>
	[Serializable]
	public class GemModifierTriggerFXPrefabInfo
	{
		/// <summary>
		/// OnGem keeps the cell position. OnRow moves to the board's centre x and OnColumn to the
		/// board's centre y. Diagonal1 and Diagonal2 centre on the midpoint of the two board-edge
		/// cells of the diagonal through the gem.
		/// </summary>
		public enum PlacementType
		{
			OnGem,
			OnRow,
			OnColumn,
			Diagonal1,
			Diagonal2,
		}
		public GameObject[] prefabs;
		public PlacementType placement;
		public Vector3 eulerAngles;
	}

	/// <summary>
	/// All prefab entries spawned together when one gem modifier triggers. InstantiateGemMatchFX
	/// spawns every usable entry, not just the first.
	/// </summary>
	[Serializable]
	public class GemModifierTriggerFXInfo
	{
		public GemModifierTriggerFXPrefabInfo[] prefabs;
	}

	/// <summary>
	/// Indexed by a GemModifier value's position in Enum.GetValues, so the array order must follow
	/// the enum's declaration order. A missing or short array falls back to the default match FX.
	/// </summary>
	public GemModifierTriggerFXInfo[] GemModifierTriggerFXList;

	/// <summary>
	/// LoadVFXPrefabs may overwrite these four match and fly prefabs from a resource container
	/// chosen by device level. The high-end branch leaves GemMatchFXPrefab as assigned in the
	/// inspector.
	/// </summary>
	public GameObject GemMatchFXPrefab;
	public GameObject BlastMatchFXPrefab;
	public GameObject FlyFxPrefab;
	public GameObject FlyAddPrefab;
	public GameObject GemDamagePrefab;
	public GameObject AttackFlyFXPrefab;

	public GameObject AttackFinishFXPrefab;

	[Header("Player & Opponent Tile Grids")]
	public LayoutGroup PlayerTileGrid;
	public LayoutGroup OppTileGrid;
	public GameObject PlayerTeammateCharRoot;
	public GameObject OppTeammateCharRoot;
	public Transform PlayerInactiveCharGrid;
	public Transform OppInactiveCharGrid;
	public Transform PlayerKilledCharGrid;
	public Transform OppKilledCharGrid;

	public GameObject PlayerCharTilePrefab;
	public GameObject OppCharTilePrefab;
	public GameObject PlayerInactiveCharTilePrefab;
	public GameObject OppInactiveCharTilePrefab;

	public LORNETIATextMeshProUGUI PlayerCDTurnsText;
	public LORNETIATextMeshProUGUI OppCDTurnsText;
	public UITweenController PlayerCDStartTween;
	public UITweenController OppCDStartTween;
	public UITweenController PlayerCDOverTween;
	public UITweenController OppCDOverTween;

	[Space(10)]
	[Header("Holo-HUD Updated Members")]
	public HeroPortraitScript ActivePlayerPortrait;
	public HeroPortraitScript ActiveEnemyPortrait;
	public Transform EnemyAbilityHelpSpawnTarget;
	public Transform PlayerAbilityHelpSpawnTarget;
	public Transform AbilityControllersSpawnTarget;
	public Transform TeamControllersSpawnTarget;

	[Space(10)]

	public DamageIndicator WrestlerDamageIndicatorPrefab;
	public Transform[] WrestlerDamageIndicatorParents;

	public GameObject RPSAdvantagePrefab;
	public GameObject RPSAdvantagePrefab_lowres;

	public HealthBarNotch healthBarNotchPrefab;
	public HealthBarNotchIcon healthBarNotchIconPrefab;
	public HealthBarNotchIcon healthCountdownLootIconPrefab;
	public Transform healthCountdownLootIconParent;
	public GameObject healthCountdownFxPrefab;

	public TeamBarController teamHealthBar;
	public LootGemCounter lootCounter;

	/// <summary>
	/// Seconds the camera stays greyscale in ShowCriticalIntro.
	/// </summary>
	public float CriticalShowLength = 1.30f;

	/// <summary>
	/// Five fixed slots per side, filled by PopulateHeroHUD. Slot 0 is the active portrait and
	/// later slots come from the team controller's portraits. Slots beyond the side's player count
	/// have their portrait objects destroyed.
	/// </summary>
	HeroPortraitScript[] UserHeroPortraits = new HeroPortraitScript[5];
	HeroPortraitScript[] OppHeroPortraits = new HeroPortraitScript[5];

	public BattleSuperstarInfoPopupController[] wrestlerInfoPopups;
	public Transform[] wrestlerInfoPopupParents;

	/// <summary>
	/// Stays -1 until OnMatchOver reads the quest's star count from progression data, which happens
	/// only for non-PVP matches that go through the server.
	/// </summary>
	public int PreBattleStarCount { get { return mPreBattleStarCount; } }

	public UITweenController PlayerTurnBannerShow;
	public UITweenController OpponentTurnBannerShow;

	public UITweenController PlayerAbilityTrayShow;
	public UITweenController OpponentAbilityTrayShow;

	public UITweenController YouWinBannerTween;
	public UITweenController YouLoseBannerTween;

	[Serializable]
	public class ComboCounterInfo
	{
		public UITweenController[] tweenControllers;
		public UITweenController hideTweenController;
		public LORNETIATextMeshProUGUI label;
	}

	/// <summary>
	/// Indexed by player index 0 or 1. tweenControllers is picked by combo count minus one, clamped
	/// to the last entry.
	/// </summary>
	public ComboCounterInfo[] ComboCounters;

	public UITweenController showPinnedIconTween;
	public UITweenController hidePinnedIconTween;
	public UITweenController hidePinnedIconTween_MatchOver;

	/// <summary>
	/// Indexed by player index. Unlike combo counters, the tween index is the gem count itself,
	/// clamped to the last entry.
	/// </summary>
	public ComboCounterInfo[] GemCounters;

	public UITweenController[] showHealthCriticalTweens;
	public UITweenController[] hideHealthCriticalTweens;

	public UITweenController healthCountdownTween;
	public UITweenController healthCountdownDoneTween;
	public UITweenController removeLootDisplayTween;

	public UITweenController showWrestlerFightFade;
	public UITweenController hideWrestlerFightFade;

	public UITweenController pulseRedScreenTween;

	public AbilityTrayScript[] AbilityTrays;

	private HUDEnemyAbilitiesController OppAbilitiesController;
	private HUDEnemyTeamController OppTeamController;
	public HUDPlayerAbilitiesController PlayerAbilitiesController { get; private set; }
	public HUDPlayerTeamController PlayerTeamController { get; private set; }

	/// <summary>
	/// Number of health-countdown loot icons claimed so far. StartHealthCountdown resets it to 0,
	/// IncrementHealthCountdownLootIconCount raises it, and UpdateSpawnLootGems launches icons up
	/// to this count.
	/// </summary>
	public int healthCountdownLootIconCount { get; private set; }

	public Transform[] ComboCounter;

	public int MatchCount;
	public bool RandomMatchCount;
	/// <summary>
	/// Update sets this to true when the T key is pressed.
	/// </summary>
	public bool TriggerFlow = false;

	/// <summary>
	/// Seconds a fly particle takes along its path. It is also the delay before the fill lands and
	/// before the combo counter appears.
	/// </summary>
	public float FlyTime = 0.50f;
	public float FillBarTickSpeed = 0f;
	/// <summary>
	/// Pause before fly particles start moving. MoveFlyFX skips it in the HealthCountdown and
	/// HealthCountdown_LootGems states.
	/// </summary>
	public float FlyStartDelay = 0.5f;

	private AbilityHelp _abilityHelp;
	public AbilityHelp abilityHelp { get { return _abilityHelp; } }

	private PinMeter _pinMeter;
	public PinMeter pinMeter { get { return _pinMeter; } }

	private int mPreBattleStarCount = -1;

	public float DebugFillAmount = 3;
	/// <summary>
	/// The amount of "dummy" pause between when an enemy selects the ability and when it's ability sequence begins.
	/// </summary>
	public float PauseEnemyAbilityUse = 0.5f;

	/// <summary>
	/// playingAnimation is set when an ability, combo or submission animation starts, and cleared
	/// by the matching anim-done callback.
	/// </summary>
	public bool IsPlayingAnimation { get { return playingAnimation; } set { playingAnimation = value; } }

	public ProtoGemEnum ForceGemType;

	public GameObject dangerOverlay;

	public GameObject pinnedIcon;
	public GameObject pinnedIconInfo;

	public GameObject pinnedDamageModifierParent;
	public GameObject pinnedDamagePrefab;

	public LORNETIATextMeshProUGUI pinnedMessage;
	public Image pinnedImage;
	public LORNETIATextMeshProUGUI pinnedCounter;
	public LORNETIATextMeshProUGUI turnCounter;
	public LORNETIATextMeshProUGUI pinnedMessage_New;
	public LORNETIATextMeshProUGUI pinnedDamageLeft;
	public LORNETIATextMeshProUGUI[] TurnCounterBig;
	public LORNETIATextMeshProUGUI[] damageLabels;
	public LORNETIATextMeshProUGUI[] damageLabels_PinMeter;
	public LORNETIATextMeshProUGUI[] damageLabels_HealthBar;
	public LORNETIATextMeshProUGUI[] damageLabels_Ladder;
	public LORNETIATextMeshProUGUI[] extraTurnLabels;

	/// <summary>
	/// Picks the label set for the current UI mode, with pin meter mode checked before ladder mode
	/// and health bars as the fallback. Returns null when there is no active quest.
	/// </summary>
	public LORNETIATextMeshProUGUI[] DamageLabels
	{
		get
		{
			if (PlayerInfoScript.Instance.StateData.CurrentActiveQuest == null)
				return null;
			if (WPGame.Instance.IsUsingPinMeter())
				return damageLabels_PinMeter;
			else
			if (WPGame.Instance.IsUsingLadderUI())
			{
				return damageLabels_Ladder;
			}
			else
			{
				return damageLabels_HealthBar;
			}
		}
	}

	/// <summary>
	/// displayPinnedGemCount uses -1 for "not seeded yet". The icon updaters seed it from the
	/// breaking player's pinnedGemCount, and landing fly particles lower it.
	/// </summary>
	public int DisplayPinnedGemCount { get { return displayPinnedGemCount; } set { displayPinnedGemCount = value; } }
	public int PinnedTotalFillAmount { get { return pinnedTotalFillAmount; } set { pinnedTotalFillAmount = value; } }
	/// <summary>
	/// Multiplier applied to every fill in FillAbilityMeter. Start sets it to 1.
	/// </summary>
	public float abilityFillAmountScale
	{
		get;
		set;
	}

	public GameObject submissionIcon;
	public Image submissionImage;
	public LORNETIATextMeshProUGUI submissionCounter;

	public UITweenController showSubmissionMessageTween;
	public UITweenController hideSubmissionMessageTween;

	public UITweenController opponentSwitchHideTween;
	public UITweenController opponentSwitchShowTween;
	public Button[] opponentTagButtons;
	public UITweenController[] opponentPartnerReadyShowTweens;
	public UITweenController[] opponentPartnerReadyHideTweens;
	public UITweenController playerSwitchHideTween;
	public UITweenController playerSwitchShowTween;
	public Button[] playerTagButtons;
	public UITweenController[] playerPartnerReadyShowTweens;
	public UITweenController[] playerPartnerReadyHideTweens;
	public UITweenController[] playerPartnerReadyShowTweensPt2;

	public LORNETIATextMeshProUGUI SubmissionMessageText;
	public Button pauseButton;
	public Button consumButton;
	public GameObject consumEmptyPrompt;
	public GameObject[] consumTileParents;
	public GameObject consumTilePrefab;
	public GameObject FFBrawlTimerObject;
	public GameObject FFBrawlOverObject;
	public LORNETIATextMeshProUGUI FFBrawlTimerText;
	public LORNETIATextMeshProUGUI FFBrawlHelpText;
	public GameObject[] TextToFitScale;

	/// <summary>
	/// Becomes true one frame after InitGemColors has filled gemColors.
	/// </summary>
	public bool initialized
	{
		get;
		private set;
	}

	/// <summary>
	/// Set at the start of AbilitySequence. AbilityAnimDoneCallback clears it only when the match
	/// is not over.
	/// </summary>
	bool inAbilitySequence;
	bool inSubmissionSequence;

	bool playingAnimation = false;
	/// <summary>
	/// Holds an ability whose animation is deferred. AbilitySequence stores abilities with no
	/// AnimTrigger or that are submissions, and OnStartSubmission plays and clears it when it is a
	/// submission.
	/// </summary>
	AbilityState animationAbility;

	/// <summary>
	/// When true, _UpdatePinnedIcon resets the displayed kickout amount to the player's real
	/// pinnedGemCount, floored at 0, instead of keeping the locally decremented value.
	/// </summary>
	public bool displayActualKickoutAmount = false;
	int displayPinnedGemCount = -1;
	int pinnedTotalFillAmount = 0;

	Vector3 origPinnedIconPosition;
    Vector3 origPinnedIconLadderPosition;
	/// <summary>
	/// Per-player flag so the hide tween plays only once after a show.
	/// </summary>
	bool[] comboCounterShown = new bool[2];
	/// <summary>
	/// Filled by InitGemColors. GetGemColor indexes it directly, so it expects every requested type
	/// to be present.
	/// </summary>
	Dictionary<GemType, Color> gemColors = new Dictionary<GemType, Color>();
	/// <summary>
	/// Added to the pinned icon's stored position when player 0 is the one breaking out and has a
	/// defensive ability.
	/// </summary>
	public Vector3 pinnedIconDefensiveOffset = new Vector3(0f, 91f, 0f);
	bool[] gemCounterShown = new bool[2];
	public PlayerState AbilityPopupShowingPlayer;

	/// <summary>
	/// Last availability state the cooldown tweens showed, so the start and over tweens play only
	/// when availability changes.
	/// </summary>
	bool opponentPartnerReadyShown;
	bool playerPartnerReadyShown;
	bool[] healthCriticalShown = new bool[2];
	bool pinnedIconActive;
	bool pinCounterTweenDone = true;
	bool gemInfoShown;
	bool abilityHelpShown;
	GemDamageIndicator gemDamageIndicator;
	/// <summary>
	/// Modifier objects created by SpawnPinnedDamageModifier. They are destroyed together by
	/// DestroyPinnedDamageModifiers when the pinned icon turns off.
	/// </summary>
	List<GameObject> stackedPinnedDamageObjects = new List<GameObject>();

	public bool GemInfoOpen { get { return gemInfoShown; } }
	public bool AbilityHelpOpen { get { return abilityHelpShown; } }

	/// <summary>
	/// Filled on first use by CalcTargetPosition or OnStartGame and not refreshed afterwards, so
	/// cameras created later are not considered.
	/// </summary>
	UnityEngine.Object[] activeCameras;
	/// <summary>
	/// Seconds left before UpdateSpawnLootGems may launch the next loot gem. It is set to 0.1 after
	/// each launch.
	/// </summary>
	private float healthCountdownDelay;
	/// <summary>
	/// Next health-countdown loot icon to turn into a board loot gem.
	/// </summary>
	private int healthCountdownLootIconIndex;
	/// <summary>
	/// Number of start tweens still running. Each PlayWithCallback increments it and
	/// HealthCountdownTweenDone decrements it.
	/// </summary>
	private int healthCountdownTweenCount;
	List<HealthBarNotchIcon> healthCountdownLootIcons = new List<HealthBarNotchIcon>();

	/// <summary>
	/// Popups registered through ClosePopupWhenMatchOver. Update removes them once
	/// matchOverPauseLock is set.
	/// </summary>
	List<SimplePopupController.PopupData> popupsToClose = new List<SimplePopupController.PopupData>();
	/// <summary>
	/// Coroutines started by TriggerAbilitySequence, kept so the victory animation can stop every
	/// running ability sequence.
	/// </summary>
	List<Coroutine> abilityCoroutines = new List<Coroutine>();

	/// <summary>
	/// True on low-end devices. It selects the low-resolution VFX container and the prefab-based
	/// match FX path.
	/// </summary>
	bool mUseLowVFX;

	/// <summary>
	/// Toggles both the Canvas and the CanvasScaler on this object, so both components must be
	/// present.
	/// </summary>
	public void EnableBattleHudCanvas(bool enable)
	{
		GetComponent<Canvas>().enabled = enable;
		GetComponent<CanvasScaler>().enabled = enable;
	}

	public void EnableTextToFitScale(bool enable)
	{
		foreach (GameObject textObj in TextToFitScale)
		{
			if (textObj != null)
			{
				textObj.SetActive(enable);
			}
		}
	}

	/// <summary>
	/// Loads the high- or low-resolution VFX container resource and instantiates it as a child,
	/// then copies its prefab references into the fields. If the resource or its
	/// BattleVFXContainerScript is missing, the inspector values stay.
	/// </summary>
	private void LoadVFXPrefabs()
	{
		GameObject vfx_container = null;
		GameObject vfxObj = null;
		if (!mUseLowVFX)
		{
			vfxObj = LORNETIAResourceManager.Instance.LoadResource("VFX/BattleVFX_HiRez_Container") as GameObject;
			if (vfxObj != null)
			{
				vfx_container = this.gameObject.InstantiateAsChild(vfxObj);
				BattleVFXContainerScript container = vfx_container.GetComponent<BattleVFXContainerScript>();

				if (container != null)
				{
					BlastMatchFXPrefab = container.Blast_HiRezPrefab;
					FlyFxPrefab = container.GemFly_HiRezPrefab;
					FlyAddPrefab = container.GemAdd_HiRezPrefab;
				}
			}
		}
		else
		{
			vfxObj = LORNETIAResourceManager.Instance.LoadResource("VFX/BattleVFX_LowRez_Container") as GameObject;
			if (vfxObj != null)
			{
				vfx_container = this.gameObject.InstantiateAsChild(vfxObj);
				BattleVFXContainerScript container = vfx_container.GetComponent<BattleVFXContainerScript>();
				if (container != null)
				{
					GemMatchFXPrefab = container.GemMatch_LowRezPrefab;
					BlastMatchFXPrefab = container.Blast_LowRezPrefab;
					FlyFxPrefab = container.GemFly_LowRezPrefab;
					FlyAddPrefab = container.GemAdd_LowRezPrefab;
				}
			}
		}
	}

	/// <summary>
	/// LoadVFXPrefabs runs before the FixPrefab calls, so prefabs supplied by the container for gem
	/// match, fly and fly-add also pass through FixPrefab. A FixPrefab result that is not of the
	/// cast type becomes null through the as cast.
	/// </summary>
	protected override void Awake()
	{
		mUseLowVFX = KFFLODManager.IsLowEndDevice();
		LoadVFXPrefabs();
		for (int i = 0; i < BlastMatchFXPrefabList.Length; i++)
		{
			BlastMatchFXPrefabList[i] = LORNETIAPrefabManager.Instance.FixPrefab(BlastMatchFXPrefabList[i], false) as GameObject; ;
		}
		for (int i = 0; i < FlyFxPrefabList.Length; i++)
		{
			FlyFxPrefabList[i] = LORNETIAPrefabManager.Instance.FixPrefab(FlyFxPrefabList[i], false) as GameObject; ;
		}
		GemMatchFXPrefab = LORNETIAPrefabManager.Instance.FixPrefab(GemMatchFXPrefab, false) as GameObject;
		FlyFxPrefab = LORNETIAPrefabManager.Instance.FixPrefab(FlyFxPrefab, false) as GameObject;
		FlyAddPrefab = LORNETIAPrefabManager.Instance.FixPrefab(FlyAddPrefab, false) as GameObject;
		GemDamagePrefab = LORNETIAPrefabManager.Instance.FixPrefab(GemDamagePrefab, false) as GameObject;
		AttackFlyFXPrefab = LORNETIAPrefabManager.Instance.FixPrefab(AttackFlyFXPrefab, false) as GameObject;
		AttackFinishFXPrefab = LORNETIAPrefabManager.Instance.FixPrefab(AttackFinishFXPrefab, false) as GameObject;
		WrestlerDamageIndicatorPrefab = LORNETIAPrefabManager.Instance.FixPrefab(WrestlerDamageIndicatorPrefab, false) as DamageIndicator;

		// Walks every modifier entry and every nested prefab, skipping null entries and arrays,
		// and replaces each prefab in place.
		for (int a = 0; a < GemModifierTriggerFXList.Length; a++)
		{
			GemModifierTriggerFXInfo gemModifierTriggerFX = GemModifierTriggerFXList[a];
			if (gemModifierTriggerFX != null && gemModifierTriggerFX.prefabs != null)
			{
				for (int b = 0; b < gemModifierTriggerFX.prefabs.Length; b++)
				{
					GemModifierTriggerFXPrefabInfo gemModifierPrefab = gemModifierTriggerFX.prefabs[b];
					if (gemModifierPrefab != null && gemModifierPrefab.prefabs != null)
					{
						for (int c = 0; c < gemModifierPrefab.prefabs.Length; c++)
						{
							gemModifierPrefab.prefabs[c] = LORNETIAPrefabManager.Instance.FixPrefab(gemModifierPrefab.prefabs[c], false) as GameObject;
						}
					}
				}
			}
		}

		RPSAdvantagePrefab = LORNETIAPrefabManager.Instance.FixPrefab(RPSAdvantagePrefab, false) as GameObject;
		RPSAdvantagePrefab_lowres = LORNETIAPrefabManager.Instance.FixPrefab(RPSAdvantagePrefab_lowres, false) as GameObject;

		// Base initialisation runs last, after every prefab reference has been replaced.
		base.Awake();
	}

	/// <summary>
	/// Caches AbilityHelp and the first PinMeter found in children, and records the pinned icon's
	/// resting position as the base for the defensive offset. gemDamageIndicator stays null when FX
	/// are disabled, which turns off the per-gem damage numbers in SpawnMatchFX and
	/// ShowDamageOrHeal.
	/// </summary>
	void Start()
	{
		_abilityHelp = Singleton<AbilityHelp>.Instance;
		_pinMeter = GetComponentInChildren<PinMeter>();

		abilityFillAmountScale = 1f;

		if (pinnedIcon != null)
		{
			origPinnedIconPosition = pinnedIcon.transform.localPosition;
		}
		else
		{
			origPinnedIconPosition = Vector3.zero;
		}

		if (GemDamagePrefab != null && !WPGame.Instance.disableFX)
		{
			gemDamageIndicator = GemDamagePrefab.GetComponent(typeof(GemDamageIndicator)) as GemDamageIndicator;
		}

		// Paired with the removal in OnDestroy so the back button stops calling into a destroyed
		// HUD.
		BackButtonManager.Instance.AddBackCall(OnBackButton);
		SetBackgroundForLOD();
	}

	/// <summary>
	/// On low-end devices, hides every child of the background ring except the one named
	/// Ring_Color. It finds the ring by an absolute hierarchy path, so nothing happens if that path
	/// changes.
	/// </summary>
	private void SetBackgroundForLOD()
	{
		if (KFFLODManager.IsLowEndDevice())
		{
			GameObject background_Ring = GameObject.Find("/UI_Battle_HUD/Background_Ring");
			if (background_Ring != null)
			{
				foreach (Transform child in background_Ring.transform)
				{
					if (child.gameObject.name != "Ring_Color")
					{
						child.gameObject.SetActive(false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Checks HasInstance first, so the back-button removal is skipped if the manager no longer
	/// exists.
	/// </summary>
	protected override void OnDestroy()
	{
		if (BackButtonManager.HasInstance)
		{
			BackButtonManager.Instance.RemoveBackCall(OnBackButton);
		}
		base.OnDestroy();
	}

	/// <summary>
	/// Builds the submission icon from a real board gem. It instantiates the gem prefab under the
	/// original image, makes it a black Submission gem for its look, and then strips the modifier
	/// component, modifier FX, audio sources and the PZGameBlock script so only visuals remain.
	/// submissionImage is then repointed at the gem's blockImage, so later sprite swaps and fly
	/// targeting use the new graphic.
	/// </summary>
	void SetupSubmissionBlock()
	{
		if (submissionImage != null && PZGameBoard.Instance != null && PZGameBoard.Instance.gemPrefab != null)
		{
			Transform parentTrans = submissionImage.transform;
			GameObject submissionBlockObj = parentTrans.InstantiateAsChild(PZGameBoard.Instance.gemPrefab.gameObject);

			if( submissionBlockObj != null )
			{
				PZGameBlock submissionBlock = submissionBlockObj.GetComponent(typeof(PZGameBlock)) as PZGameBlock;
				if( submissionBlock != null )
				{
					submissionBlock.ChangeGemType(GemType.Black);
					submissionBlock.transform.localScale = Vector3.one;
					submissionBlock.SaveScale();
					// Destroy only takes effect at the end of the frame, so the old graphic is
					// removed from the canvas's graphic list right away.
					UnityEngine.UI.GraphicRegistry.UnregisterGraphicForCanvas(submissionImage.canvas, submissionImage);
					Destroy(submissionImage); //kill the orig image holder
					submissionImage = submissionBlock.blockImage; //replace with the new image holder
					submissionBlock.SetGemModifier(GemModifier.Submission, 0);

					if (submissionBlock.submissionModifier != null)
					{
						Destroy(submissionBlock.submissionModifier);
						submissionBlock.submissionModifier = null;
					}
					
					submissionBlock.DestroyGemModifierFX();

					Component[] sfxGem = submissionBlock.GetComponentsInChildren(typeof(AudioSource), true);
					foreach (Component comp in sfxGem)
						if (comp != null)
							Destroy(comp);
					
					Destroy(submissionBlock);
				}
			}
		}
	}

	/// <summary>
	/// Clears pauseButton after destroying it, so repeated calls only forward to
	/// BattlePauseController.
	/// </summary>
	public void DestroyPauseMenu()
	{
		if (pauseButton != null)
		{
			Destroy(pauseButton.gameObject);
			pauseButton = null;
		}

		if (BattlePauseController.HasInstance)
		{
			BattlePauseController.Instance.DestroyPauseMenu();
		}
	}

	public void HidePauseMenu()
	{
		if (BattlePauseController.HasInstance)
		{
			BattlePauseController.Instance.HidePauseMenu();
		}
	}

	/// <summary>
	/// Resets the HUD for a new match. It builds the submission icon, drops the pause menu in
	/// tutorial quests, and turns on the brawl timer for faction feuds, which is what lets
	/// UpdateBrawlTimer run. It clears and hides all four damage label sets, hides the pinned
	/// widgets and initialises the pin meter. Gem colors load in a coroutine, so initialized
	/// becomes true later.
	/// </summary>
	public void Init()
	{
		SetupSubmissionBlock();

		if (WPGame.IsInTutorialQuest())
			DestroyPauseMenu();

		if (PlayerInfoScript.Instance.StateData.IsFactionFeud)
			FFBrawlTimerObject.SetActive(true);

		EnableTextToFitScale(false);

		foreach (LORNETIATextMeshProUGUI damageLabel in damageLabels)
		{
			if (damageLabel != null)
			{
				damageLabel.text = string.Empty;
				damageLabel.gameObject.SetActive(false);
			}
		}

		foreach (LORNETIATextMeshProUGUI damageLabel_PinMeter in damageLabels_PinMeter)
		{
			if (damageLabel_PinMeter != null)
			{
				damageLabel_PinMeter.text = string.Empty;
				damageLabel_PinMeter.gameObject.SetActive(false);
			}
		}

		foreach (LORNETIATextMeshProUGUI damageLabel_HealthBar in damageLabels_HealthBar)
		{
			if (damageLabel_HealthBar != null)
			{
				damageLabel_HealthBar.text = string.Empty;
				damageLabel_HealthBar.gameObject.SetActive(false);
			}
		}

		foreach (LORNETIATextMeshProUGUI damageLabel_Ladder in damageLabels_Ladder)
		{
			if (damageLabel_Ladder != null)
			{
				damageLabel_Ladder.text = string.Empty;
				damageLabel_Ladder.gameObject.SetActive(false);
			}
		}

		if (pinnedMessage != null)
			pinnedMessage.gameObject.SetActive(false);

		if (pinnedImage != null)
			pinnedImage.gameObject.SetActive(false);

		if (pinnedCounter != null)
			pinnedCounter.gameObject.SetActive(false);

		if (pinMeter != null)
		{
			pinMeter.Init();
		}


		StartCoroutine(InitGemColors());
	}

	/// <summary>
	/// Maps each gem data entry that has a blank texture path to a color from
	/// SharedSpritesHolder.GemColors by its BlockColor. Loot and Rainbow share entry 6, and types
	/// not in the switch get white. After the loop Rainbow is forced to white whatever the data
	/// said, and initialized is set one frame later.
	/// </summary>
	IEnumerator InitGemColors()
	{
		int count = DataManager<GemDataManager, GemData>.Instance.GetDataCount();
		for (int ii = 0; ii < count; ++ii)
		{
			GemData data = DataManager<GemDataManager, GemData>.Instance.GetData(ii);
			if (data != null && !string.IsNullOrEmpty(data.TexturePath_Blank))
			{
				Color color = Color.white;
				switch (data.BlockColor)
				{
				case GemType.Black:
					color = SharedSpritesHolder.Instance.GemColors[0];
					break;

				case GemType.Red:
					color = SharedSpritesHolder.Instance.GemColors[1];
					break;

				case GemType.Blue:
					color = SharedSpritesHolder.Instance.GemColors[2];
					break;

				case GemType.Green:
					color = SharedSpritesHolder.Instance.GemColors[3];
					break;

				case GemType.Yellow:
					color = SharedSpritesHolder.Instance.GemColors[4];
					break;

				case GemType.Purple:
					color = SharedSpritesHolder.Instance.GemColors[5];
					break;

				case GemType.Loot:
					color = SharedSpritesHolder.Instance.GemColors[6];
					break;

                case GemType.Rainbow:
                    color = SharedSpritesHolder.Instance.GemColors[6];
                    break;
				}

				gemColors[data.BlockColor] = color;
			}
		}
        gemColors[GemType.Rainbow] = Color.white;

		yield return null;
		initialized = true;
	}

	/// <summary>
	/// The callback goes to HideOpponentTakingTurn. Banner and ability-tray tweens play only if
	/// they are assigned.
	/// </summary>
	public void ShowPlayerTurnTween(EventDelegate.Callback callback, bool playSounds = true)
	{
		BattleMessagesController.Instance.HideOpponentTakingTurn(callback);

		if (PlayerTurnBannerShow != null)
		{
			PlayerTurnBannerShow.Play(playSounds);
		}

		if (PlayerAbilityTrayShow != null)
		{
			PlayerAbilityTrayShow.Play();
		}
	}

	public void ShowOpponentTurnTween(EventDelegate.Callback callback)
	{
		BattleMessagesController.Instance.ShowOpponentTakingTurn(callback);

		if (OpponentTurnBannerShow != null)
		{
			OpponentTurnBannerShow.Play();
		}

		if (OpponentAbilityTrayShow != null)
		{
			OpponentAbilityTrayShow.Play();
		}
	}

	/// <summary>
	/// Registers the callback as the animation-sequence finish callback before starting the pin
	/// sequence, so it fires when the pin animation completes.
	/// </summary>
	public void ShowPinnedBannerTween(PlayerState attacker, EventDelegate.Callback callback)
	{
		WrestlerFightController.Instance.SetAnimSequenceFinishCallback(callback);
		TriggerPinnedSequence(attacker);
	}

	public void ShowLadderStateBannerTween(PlayerState attacker, EventDelegate.Callback callback)
	{
		WrestlerFightController.Instance.SetAnimSequenceFinishCallback(callback);
		TriggerLadderSequence(attacker);
	}

	/// <summary>
	/// Unlike the pinned and ladder variants, the callback runs immediately, before the submission
	/// sequence starts.
	/// </summary>
	public void ShowSubmissionBannerTween(PlayerState attacker, EventDelegate.Callback callback)
	{
		if (callback != null)
		{
			callback();
		}

		TriggerSubmissionSequence(attacker);
	}

	/// <summary>
	/// Guarded by pinnedIconActive, so calling it again when already hidden does nothing.
	/// </summary>
	public void HidePinnedIcon()
	{
		if (pinnedIconActive)
		{
			pinnedIconActive = false;

			if (dangerOverlay != null)
				dangerOverlay.SetActive(false);

			pinMeter.hideDominationTween();

			if (pinnedIconInfo != null)
				pinnedIconInfo.SetActive(false); // for both quest (tutorial too) and propfight
		}
	}

	/// <summary>
	/// Shared end-of-match cleanup. It closes the pause menu and every superstar info popup,
	/// disabling further popups, removes the pause button, hides both ability controllers, clears
	/// the portraits' critical state and hides the pinned icon.
	/// </summary>
	private void HideUIWhenWinOrLose()
	{
		if (BattlePauseController.HasInstance)
		{
			BattlePauseController.Instance.HidePauseMenu();
		}

		CloseAllSSInfoPopup(true);
		DestroyPauseMenu();

		PlayerAbilitiesController.Hide();
		OppAbilitiesController.Hide();
		ActivePlayerPortrait.ShowCritical(false, true);
		ActiveEnemyPortrait.ShowCritical(false, true);

		HidePinnedIcon();
	}

	/// <summary>
	/// Besides the shared cleanup, removes the Submission modifier from every board gem that
	/// carries it in either modifier slot, attributing the removal to the current player.
	/// </summary>
	private void HideUIWhenWinning()
	{
		HideUIWhenWinOrLose();

		if (WPGame.Instance.Players[1].inSubmission)
		{
			BattleMessagesController.Instance.HideOpponentTakingTurn(null);
		}

		List<PZGameBlock> submissionGems = PZGameBoard.Instance.GetModifiedGems(GemModifier.Submission);
		foreach (PZGameBlock block in submissionGems)
		{
			if (block != null)
			{
				if (block.GetGemModifier(0) == GemModifier.Submission || block.GetGemModifier(1) == GemModifier.Submission)
				{
					block.RemoveSubmissionMod(WPGame.Instance.CurrentPlayer);
				}
			}
		}
	}

	/// <summary>
	/// The banner tween's callback destroys the puzzle. UI cleanup happens here only when the
	/// health countdown feature is off or the first-time flow isn't complete; otherwise
	/// StartHealthCountdown does it. The victory coroutine calls the callback shortly before the
	/// animation ends.
	/// </summary>
	public void ShowYouWinBanner(EventDelegate.Callback callback)
	{
		YouWinBannerTween.PlayWithCallback(DestroyPuzzleAfterBanner);

		if (WPGame.Feature_HealthCountdown_Version < 1 ||
			!TutorialController.Instance.IsFTUEComplete())
		{
			// With the health countdown the UI is hidden later instead,
			// because the countdown is shown during the animation.
			HideUIWhenWinning();
		}

		WrestlerFightCamera.Instance.ExpandBattleCamera();
		StartCoroutine(PlayVictoryAnimation(PlayerType.User, callback));
		DestroyPanelsOnPostMatch();
	}
	/// <summary>
	/// Destroys the whole puzzle game object and then asks for unused assets to be unloaded.
	/// </summary>
	private void DestroyPuzzleAfterBanner()
	{
		Destroy(PZGame.Instance.gameObject);
		LORNETIAMemoryManager.Instance.UnloadUnusedAssetsAsync();
	}

	/// <summary>
	/// Destroys the ability help, input notification and status display singletons' objects, then
	/// asks for unused assets to be unloaded.
	/// </summary>
	public void DestroyPanelsOnPostMatch()
	{
		Destroy(Singleton<AbilityHelp>.Instance.gameObject);
		Destroy(Singleton<BattleInputNotification>.Instance.gameObject);
		Destroy(Singleton<StatusDisplayController>.Instance.gameObject);
		LORNETIAMemoryManager.Instance.UnloadUnusedAssetsAsync();
	}

	/// <summary>
	/// Rebuilds the loot icon row. It destroys old icons, creates GetHealthCountdownMaxLootGemCount
	/// hidden ones and resets the claim and launch indices. Each start tween that exists adds one
	/// to healthCountdownTweenCount, so IsHealthCountdownTweening stays true until every callback
	/// has fired; with both tweens present the count is 2.
	/// </summary>
	public void StartHealthCountdown()
	{
		if (WPGame.Feature_HealthCountdown_Version >= 1 &&
			TutorialController.Instance.IsFTUEComplete())
		{
			// Use the countdown UI instead of the usual
			// (pinned and tag-in) UIs.
			HideUIWhenWinning();
		}

		pinMeter.SetPinnedFX(false);

		for (int i = 0; i < healthCountdownLootIcons.Count; ++i)
		{
			if (healthCountdownLootIcons[i] != null)
			{
				Destroy(healthCountdownLootIcons[i].gameObject);
			}
		}
		healthCountdownLootIcons.Clear();

		if (healthCountdownLootIconPrefab != null &&
			healthCountdownLootIconParent != null)
		{
			int icon_count = WPGame.GetHealthCountdownMaxLootGemCount();
			for (int i = 0; i < icon_count; ++i)
			{
				HealthBarNotchIcon icon = healthCountdownLootIconParent.InstantiateAsChild(healthCountdownLootIconPrefab);
				if (icon != null)
				{
					icon.Init(iconVisible: false, greyIcon: false,
								maxVisible: false, launchFX: false, _owner: null);
					healthCountdownLootIcons.Add(icon);
				}
			}
		}

		healthCountdownLootIconCount = 0;
		healthCountdownLootIconIndex = 0;
		healthCountdownTweenCount = 0;

		if (healthCountdownTween != null)
		{
			healthCountdownTweenCount++;
			healthCountdownTween.PlayWithCallback(HealthCountdownTweenDone);
		}
		if (teamHealthBar.lootRushPositionTween != null)
		{
			healthCountdownTweenCount++;
			teamHealthBar.lootRushPositionTween.PlayWithCallback(HealthCountdownTweenDone);
		}
	}

	void HealthCountdownTweenDone()
	{
		healthCountdownTweenCount--;
	}

	public bool IsHealthCountdownTweening()
	{
		return (healthCountdownTweenCount > 0);
	}

	public void EndHealthCountdown()
	{
		teamHealthBar.gameObject.SetActive(false);

		if (healthCountdownDoneTween != null)
		{
			healthCountdownDoneTween.Play();
		}
	}

	/// <summary>
	/// Random.Range with int arguments excludes the upper bound, so with VictoryVariationCount 4
	/// this picks variation 1, 2 or 3.
	/// </summary>
	void PlayVictoryAnimation()
	{
        int randomVariation = UnityEngine.Random.Range(1, WrestlerFightController.Instance.VictoryVariationCount);
        WrestlerFightController.Instance.StartVictoryAnimation(PlayerType.User, randomVariation);
		StopAllAbilityCoroutines();
	}

	/// <summary>
	/// Starts the victory animation for the given side, stops all running ability sequences and
	/// waits the animation length minus 0.15 s before the callback. A 2.0 s animation calls back
	/// after 1.85 s.
	/// </summary>
	IEnumerator PlayVictoryAnimation(PlayerType playerType, EventDelegate.Callback callback)
	{
        int randomVariation = UnityEngine.Random.Range(1, WrestlerFightController.Instance.VictoryVariationCount);
        WrestlerFightController.Instance.StartVictoryAnimation(playerType, randomVariation);
		StopAllAbilityCoroutines();

		float lengthOffset = 0.15f;
		float length;
		WrestlerFightController.Instance.GetVictoryAnimLength(playerType, out length);
		yield return new WaitForSeconds(length - lengthOffset);

		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Loss path: clears the UI, hides the opponent banner, sets the pin meter's pinned FX and
	/// hides ability help. It plays the lose banner, whose callback destroys the puzzle, sets the
	/// camera animator's Cam_Player_ID to 1 and plays the opponent's victory animation.
	/// </summary>
	public void ShowYouLoseBanner(EventDelegate.Callback callback)
	{
		HideUIWhenWinOrLose();

		BattleMessagesController.Instance.ShowOpponentTurnBanner(false);

		pinMeter.SetPinnedFX(true);
		Singleton<AbilityHelp>.Instance.Hide();

		YouLoseBannerTween.PlayWithCallback(DestroyPuzzleAfterBanner);

		WrestlerFightCamera.Instance.ExpandBattleCamera();
		WrestlerFightCamera.Instance.StyleCam.CamAlignNodeAnim.SetFloat("Cam_Player_ID", 1f);
		StartCoroutine(PlayVictoryAnimation(PlayerType.Opponent, callback));
		DestroyPanelsOnPostMatch();
	}



	/// <summary>
	/// Creates only the HUD controllers that don't exist yet, so repeated calls are cheap. Index 0
	/// is cast to PlayerType for the user side and index 1 for the opponent. Each ability
	/// controller is stretched to fill its spawn target, populated, shown and collapsed without
	/// animation. Team controllers are made only for sides with more than one player, and start
	/// hidden.
	/// </summary>
	public void PopulateHoloHUD()
	{
		WPGame game = Singleton<WPGame>.Instance;
		string[] prefab_names = new string[] { HUDPlayerAbilitiesController.PREFAB_NAME, HUDEnemyAbilitiesController.PREFAB_NAME };
		for (int ii = prefab_names.Length - 1; ii >= 0; --ii)
		{
			if (GetAbilitiesController((PlayerType)ii) == null)
			{
				GameObject prefab = UIPrefabs.GetPrefab(prefab_names[ii]);
				GameObject go = GameObject.Instantiate(prefab, AbilityControllersSpawnTarget);

				go.transform.localScale = Vector3.one;

				RectTransform rt = go.GetComponent<RectTransform>();
				rt.anchorMin = Vector2.zero;
				rt.anchorMax = Vector2.one;

				HUDCommonAbilitiesController common = go.GetComponent<HUDCommonAbilitiesController>();
				common.Populate((PlayerType)ii);
				common.Show();
				common.Expand(false, false);

				if (ii == 0)
				{
					PlayerAbilitiesController = common as HUDPlayerAbilitiesController;
				}
				else
				{
					OppAbilitiesController = common as HUDEnemyAbilitiesController;
				}
			}
		}

		string[] team_prefab_names = new string[] { HUDPlayerTeamController.PREFAB_NAME, HUDEnemyTeamController.PREFAB_NAME };

		for (int ii = team_prefab_names.Length - 1; ii >= 0; --ii)
		{
			PlayerState[] players = ii == 0 ? game.UserPlayers : game.OpponentPlayers;
			// Single-wrestler sides get no team controller, so GetTeamController returns null for
			// them.
			if (players.Length > 1 && GetTeamController((PlayerType)ii) == null)
			{
				GameObject prefab = UIPrefabs.GetPrefab(team_prefab_names[ii]);
				GameObject go = UnityEngine.Object.Instantiate(prefab, TeamControllersSpawnTarget);

				go.transform.localScale = Vector3.one;

				RectTransform rt = go.GetComponent<RectTransform>();
				rt.anchorMin = Vector2.zero;
				rt.anchorMax = Vector2.one;

				HUDCommonTeamController common_team = go.GetComponent<HUDCommonTeamController>();
				common_team.Populate(players);
				common_team.Hide(false);

				if (ii == 0)
				{
					PlayerTeamController = common_team as HUDPlayerTeamController;
				}
				else
				{
					OppTeamController = common_team as HUDEnemyTeamController;
				}
			}
		}
	}

	/// <summary>
	/// Assigns portraits per side. Slot 0 uses the active portrait and slot n uses the team
	/// controller's heroPortraits[n-1], so sides with more than one player need PopulateHoloHUD to
	/// have run first. The player index advances with the slot, so slot n shows player n. It then
	/// refreshes the team bar, the pinned icon and both switch counters.
	/// </summary>
	public void PopulateHeroHUD()
	{
		WPGame game = Singleton<WPGame>.Instance;

		int user_player_index = 0;
		for (int ii = 0; ii < UserHeroPortraits.Length; ++ii)
		{
			HeroPortraitScript script = UserHeroPortraits[ii];
			if (ii < game.UserPlayers.Length)
			{
				if (script == null)
				{
					// Only empty slots are assigned, so an existing portrait is re-initialised for
					// the player in the same position.
					script = user_player_index == 0 ?
						ActivePlayerPortrait : 
						PlayerTeamController.heroPortraits[user_player_index - 1];
					UserHeroPortraits[ii] = script;
				}
				script.Init((int)game.UserPlayers[user_player_index].allPlayersIndex,
								!(user_player_index == 0),
								HeroPortraitScript.UseType.general);
				script.gameObject.SetActive(true);

				++user_player_index;
			}
			else
			{
				// Slots past the side's player count destroy whatever portrait object was cached
				// there.
				if (script != null)
				{
					Destroy(script.gameObject);
				}
			}
		}

		int opp_player_index = 0;
		for (int ii = 0; ii < OppHeroPortraits.Length; ++ii)
		{
			HeroPortraitScript script = OppHeroPortraits[ii];
			if (ii < game.OpponentPlayers.Length)
			{
				if (script == null)
				{
					script = opp_player_index == 0 ?
						ActiveEnemyPortrait : 
						OppTeamController.heroPortraits[opp_player_index - 1];
					OppHeroPortraits[ii] = script;
				}
				script.Init((int)game.OpponentPlayers[opp_player_index].allPlayersIndex,
								!(opp_player_index == 0),
								HeroPortraitScript.UseType.general);
				script.gameObject.SetActive(true);

				++opp_player_index;
			}
			else
			{
				if (script != null)
				{
					Destroy(script.gameObject);
				}
			}
		}

		if (PlayerTeammateCharRoot != null)
		{
			PlayerTeammateCharRoot.SetActive(game.UserPlayers.Length > 1);
		}

		if (OppTeammateCharRoot != null)
		{
			OppTeammateCharRoot.SetActive(game.OpponentPlayers.Length > 1);
		}


		MisaFen.Singleton<BattleHudController>.Instance.UpdateTeamHealthBar(false);

		UpdatePinnedIcon();
		UpdateOpponentSwitchCounter();
		UpdatePlayerSwitchCounter();
	}
	/// <summary>
	/// Does nothing until the session is ready. Each frame it advances the banner queue by at most
	/// one step and refreshes the brawl timer. Once the match-over pause lock is set it closes the
	/// pause menu and tries to remove every registered popup.
	/// </summary>
	void Update ()
	{
		if( !Singleton<SessionManager>.Instance.IsReady() )
		{
			return;
		}
		if (Input.GetKeyDown(KeyCode.T))
		    Singleton<BattleHudController>.Instance.TriggerFlow = true;

		UpdateBannerQueue();

		UpdateBrawlTimer();

        if (Singleton<WPGame>.Instance.matchOverPauseLock)
        {
            //normally, this is enough to hide the pause button
            //but we also want to hide the digital camera status popup, so we handle that here
            if (MisaFen.Singleton<BattlePauseController>.HasInstance)
                MisaFen.Singleton<BattlePauseController>.Instance.ClosePauseMenu();

			//close popups--copy so if it's currently iterated, we can remove the popup from the original list
			int cachePopupsToClose = popupsToClose.Count;
			// Walking backwards keeps RemoveAt from shifting entries not yet visited. A popup
			// whose removal fails stays in the list and is retried next frame.
			for (int ii = cachePopupsToClose - 1; ii >= 0; ii--)
			{
				if (Singleton<SimplePopupController>.Instance.RemovePopup(popupsToClose[ii]))
				{
					popupsToClose.RemoveAt(ii);
				}
			}
        }
	}

	/// <summary>
	/// Runs only while the timer object is active and a current feud exists. When time runs out it
	/// switches to the localized ended text in red and swaps the help text.
	/// </summary>
	void UpdateBrawlTimer()
	{
		if (!FFBrawlTimerObject.activeSelf || Singleton<FactionFeudManager>.Instance == null || Singleton<FactionFeudManager>.Instance.curFactionFeud == null)
			return;

		double timeLeft = Singleton<FactionFeudManager>.Instance.warTimeLeftInFeud;
		if (timeLeft > 0d)
		{
			FFBrawlTimerText.text = Singleton<FactionFeudManager>.Instance.warTimeLeftInFeudInString;
		}
		else
		{
			FFBrawlTimerText.text = LORNETIALocalization.Get("!!ENDED");
			FFBrawlTimerText.color = Color.red;
			FFBrawlHelpText.text = LORNETIALocalization.Get("!!FF_BRAWL_TIMER_HELP_ENDED");
		}
	}

	//----------------------------------
	// VFX
	//----------------------------------
	public void ClosePopupWhenMatchOver(SimplePopupController.PopupData popupData)
	{
		popupsToClose.Add(popupData);
	}

	public void TriggerMatchEffect(GemMatch gemMatch, bool effectsOnly, PZGameBlock.DestroyType destroyType, GemMatch gemMatchOverride = null)
	{
		StartCoroutine(TriggerMatchEffectFlow(gemMatch, effectsOnly, destroyType, gemMatchOverride));
	}

	/// <summary>
	/// The first cell's damage and the player's stat for the gem type set the VFX boost level, and
	/// cell FX then start staggered. After one frame, each unique gem type gets its fly targets and
	/// particle coroutines, and teammates' hidden matching abilities are filled directly unless
	/// effectsOnly. After FlyTime the combo counter appears. The match is expected to have a first
	/// cell with a block.
	/// </summary>
	IEnumerator TriggerMatchEffectFlow(GemMatch gemMatch, bool effectsOnly, PZGameBlock.DestroyType destroyType, GemMatch gemMatchOverride)
	{
		PZGameGridCell[] gridCells = gemMatch.matches.ToArray();

		PlayerState player = Singleton<WPGame>.Instance.CurrentPlayer;

		int calculatedDamage = gridCells[0].block.CalculateDamage(player, gemMatch);
		GemType gemType = gemMatch.GetGemType(0);
		float colorStat = player.GetStatForGemType(gemType);
		float baseDamage = colorStat;

		VFXManager.Instance.SetBoostLevel((int)baseDamage, calculatedDamage);

		StartCoroutine(GemMatchFXCoroutine(gridCells, destroyType));
		yield return null;

		List<GameObject> flyObjects = new List<GameObject>();
		List<GemType> uniqueGemTypes = gemMatch.GetUniqueGemTypes();
		for (int ii = 0; ii < uniqueGemTypes.Count; ++ii)
		{
			GemType matchGemType = uniqueGemTypes[ii];

			// rainbow gems are purely special attacks, so don't
			// do an ability fill or show combo counter if just those present
			if ((matchGemType == GemType.Rainbow) && (gemMatchOverride == null))
				continue;

			// While in submission, only colors matching the pinned gem type go on. Other colors
			// produce neither particles nor fill.
			if (player != null && player.inSubmission && !PZGameBlock.DoBlockColorsMatch(matchGemType, player.pinnedGemType))
				continue;

			List<AbilityState> abilitiesToFillNoFX;
			List<Component> matchTargets = FindFlyTargets(matchGemType, out abilitiesToFillNoFX);
			int targetIndex = 0;
			// The seventh SpawnMatchFX argument is showGemDamage, so per-cell damage numbers
			// appear only for the first target of each gem type while every target still gets
			// particles.
			foreach (Component matchTarget in matchTargets)
			{
				// show the combo for only the first match target
				StartCoroutine(SpawnMatchFX(gemMatch, matchGemType, flyObjects, matchTarget, effectsOnly, null, (targetIndex == 0), gemMatchOverride));
				targetIndex++;
			}

			// In effects-only mode nothing is filled, so the match is shown without changing
			// ability meters.
			if (!effectsOnly)
			{
				// add fill only to relevant hidden swap abilities because the others will get the visual normally
				if (abilitiesToFillNoFX.Count > 0)
				{
					// One fill amount for the whole match and gem type, applied to each hidden
					// teammate ability.
					int fillAmount = CalcAbilityFillAmount(gemMatch, matchGemType);

					foreach (AbilityState ability in abilitiesToFillNoFX)
					{
						ability.FillAbilityMeter(fillAmount);
					}
				}
			}
		}

		// Waits one fly duration so the combo counter appears around when particles arrive.
		yield return new WaitForSeconds(FlyTime);

		ShowComboCounter((int)WPGame.Instance.CurrentPlayer.Type, WPGame.Instance.GetComboCount());
	}

	/// <summary>
	/// Spawns match FX 0.05 s apart. Five cells get FX at 0, 0.05, 0.10, 0.15 and 0.20 s, and null
	/// cells are skipped without waiting.
	/// </summary>
	IEnumerator GemMatchFXCoroutine(PZGameGridCell[] gridCells, PZGameBlock.DestroyType destroyType)
	{
		foreach (PZGameGridCell gridCell in gridCells)
		{
			if (gridCell == null || gridCell.block == null)
				continue;

			InstantiateGemMatchFX(gridCell, destroyType);

			yield return new WaitForSeconds(0.05f);
		}
	}

	/// <summary>
	/// For each gem of one color in the match, this resolves the real target, optionally shows
	/// damage or heal numbers on the cell, and skips gems that can't charge an ability or break the
	/// pin. It then spawns a fly particle and starts MoveFlyFX, 0.05 s apart per gem. Ability-tile
	/// targets are first swapped for the player's portrait; MoveFlyFX carries the original tile
	/// along to relay the particle there.
	/// </summary>
	IEnumerator SpawnMatchFX(GemMatch gemMatch, GemType matchGemType, List<GameObject> flyObjects, Component target, bool effectsOnly, Transform originOverride, bool showGemDamage, GemMatch gemMatchOverride)
	{
		PlayerState player = Singleton<WPGame>.Instance.CurrentPlayer;

		MoveTileScript abilityTile = target as MoveTileScript;
		if (abilityTile != null)
		{
			target = GetHeroPortrait((int)player.allPlayersIndex);
		}

		// With a loot icon target, each loot gem gets its own icon. GetNextLootGemTarget takes
		// team 0's destroyed loot count, which then grows by the gem's multiplier; with count 3
		// and multiplier 2, icon 3 is used and the count becomes 5.
		LootGemIcon lootGemIcon = target as LootGemIcon;

		List<int> indices = gemMatch.GetGemIndices(matchGemType);
		bool isPinnedOrSubmission = (player.pinned || player.inSubmission);
		for (int ii = 0; ii < indices.Count; ++ii)
		{
			int origIndex = indices[ii];
			PZGameGridCell gridCell = gemMatch.matches[origIndex];
			int gemInstanceID = gemMatch.GetBlockInstanceID(origIndex);

			if (lootGemIcon != null)
			{
				GemType lootMatchGemType = gemMatch.GetGemType(origIndex);

				// set flyFX target to the actual loot gem icon in the
				// images match original match count size or when collecting lootcombo
				if ((lootMatchGemType == GemType.Loot ||
					 (PZGameBlock.CanMatchMultipleColors(lootMatchGemType) && gemMatch.ContainsGemType(GemType.Loot) && (origIndex < gemMatch.origMatchCount))))
				{
					// While the player is pinned or in submission, loot only flies during the loot
					// cascade state.
					if ((!isPinnedOrSubmission) || (Singleton<WPGame>.Instance.GetCurrentGameState() == GameState.HealthCountdown_LootCascade))
					{
						target = Singleton<LootGemCounter>.Instance.GetNextLootGemTarget((int)Singleton<WPGame>.Instance.Teams[0].destroyedLootGemCount);
						Singleton<WPGame>.Instance.Teams[0].destroyedLootGemCount += gemMatch.GetMultiplier(origIndex);
					}
					else
					{
						target = null;
					}
				}
				else
				{
					// don't fly loot gems if there's no actual loot gem
					// in the match because of a special or this match
					// occured while win/lose criteria not met
					target = null;
				}
			}

			// A null target skips both the damage number and the particle for this gem.
			if (target == null)
				continue;

			int gemDamage = 0;

			// Ladder UI shows two indicators per gem, damage then healing. Other modes show damage
			// only. gemDamage keeps the damage value for the pinned fill amount below.
			if (showGemDamage && gemDamageIndicator != null && gridCell != null)
			{
				int numGemDamageIndicators = WPGame.Instance.IsUsingLadderUI() ? 2 : 1;
				for (int ii2 = 0; ii2 < numGemDamageIndicators; ++ii2)
				{
					// The name combines the prefab name and the block's instance id, so a block
					// matched again in the same cascade reuses and adds to its existing indicator.
					string damageIndicatorName = gemDamageIndicator.gameObject.name + gemInstanceID.ToString();
					int damageOrHeal = (ii2 == 1) ? PZGameBlock.CalculateHealing(player, gemMatch, origIndex, gemMatchOverride)
																: PZGameBlock.CalculateDamage(player, gemMatch, origIndex, gemMatchOverride);

					if (ii2 == 0)
						gemDamage = damageOrHeal;

					// In ladder mode a zero damage or heal creates no indicator.
					if (!WPGame.Instance.IsUsingLadderUI() || damageOrHeal != 0)
					{
						GemDamageIndicator gemDamageIndicatorExisting = gridCell.FindGemDamageIndicator(damageIndicatorName);
						bool foundExisting = (gemDamageIndicatorExisting != null);
						if (gemDamageIndicatorExisting == null)
						{
							GameObject tempVfxObject = ParticleCanvasController.Instance.SpawnVFX(gemDamageIndicator.gameObject, gridCell.transform);
							gemDamageIndicatorExisting = tempVfxObject.GetComponent<GemDamageIndicator>();
							if (gemDamageIndicatorExisting != null)
							{
								gemDamageIndicatorExisting.gameObject.name = damageIndicatorName;
								gridCell.AddGemDamageIndicator(gemDamageIndicatorExisting);
							}
							if (tempVfxObject.transform.localScale != Vector3.one)
								tempVfxObject.transform.localScale = Vector3.one;
						}

						if (gemDamageIndicatorExisting != null)
						{
							gemDamageIndicatorExisting.transform.position = (originOverride == null) ? gridCell.transform.position : originOverride.transform.position;
							LORNETIATextMeshProUGUI label = gemDamageIndicatorExisting.label;
							if (label != null)
							{
								int baseDamage = 0;
								// A reused indicator adds its previous number. A label of "12"
								// plus a new 8 shows "20", and text that doesn't parse leaves the
								// new value alone.
								if (foundExisting)
								{
									try
									{
										baseDamage = int.Parse(label.text);
										damageOrHeal += baseDamage;
									}
									catch (Exception)
									{
									}
								}
								label.text = damageOrHeal.ToString();

								gemDamageIndicatorExisting.SetTextBoostLevel();

								// AddComponent yields null when a Canvas is already on the object
								// from an earlier reuse, and the existing one is fetched instead.
								// Override sorting on the UI layer keeps the number above the
								// board.
								Canvas canvas = gemDamageIndicatorExisting.gameObject.AddComponent<Canvas>();
								if (canvas == null)
								{
									canvas = gemDamageIndicatorExisting.gameObject.GetComponent<Canvas>();
								}
								canvas.overrideSorting = true;
								canvas.sortingLayerName = "UI";

								GemType gemType = gemMatch.GetGemType(origIndex);
								if (gemColors.ContainsKey(gemType))
								{
									label.color = gemColors[gemType];
								}
							}
						}
					}
				}
			}

			// don't fly elements or increase supers
			// charge if just displaying effects
			if (target == this)
				continue;

			// don't flyfx or increase fill amounts if they're not part of the active submission being broken
			if (player != null && player.inSubmission
				&& gridCell != null && gridCell.block != null
				&& (!PZGameBlock.DoBlockColorsMatch(gridCell.block.gemType, player.pinnedGemType) || gridCell.block.gemModifier != GemModifier.Submission))
				continue;

			// Gems that can't charge an ability on a normal turn, or can't break the pin while
			// pinned or in submission, send no particle. Blocks whose counter is 0 or below are
			// skipped next.
			GemModifier gemModifier = gemMatch.GetGemModifier(origIndex, player.Type.IntValue);
			if (gridCell.block != null
				&& ((!isPinnedOrSubmission && !PZGameBlock.CanChargeAbility(gemModifier))
					|| (isPinnedOrSubmission && !gridCell.block.CanBreakPin()))
				)
				continue;

			if (gridCell.block != null && gridCell.block.Counter <= 0)
				continue;

			// Starts from the block when there is one, else the cell, unless an origin override is
			// given.
			Vector3 startPos = (originOverride == null) ?
					((gridCell.block == null) ? gridCell.transform.position : gridCell.block.transform.position) :
					originOverride.transform.position;
			// When pinned, the carried amount is the gem's damage. That value is only computed in
			// the damage-number branch above, so it is 0 for targets other than the first.
			int fillAmount = (!player.pinned) ? CalcAbilityFillAmount(origIndex, gemMatch, matchGemType) : gemDamage;
			// With FX disabled the particle is null. The null is still added and MoveFlyFX still
			// runs, so fills apply without visuals.
			GameObject flyObj = !WPGame.Instance.disableFX ? ParticleCanvasController.Instance.SpawnVFX(FlyFxPrefab, null) : null;
			if (flyObj != null)
			{
				flyObj.transform.position = startPos;
			}
			flyObjects.Add(flyObj);
			SetGemColor(flyObj, matchGemType);

			//note the FX are rising fast and lerping to the target over time
			StartCoroutine(MoveFlyFX(flyObj, gemMatch, matchGemType, target, effectsOnly, startPos, flyObjects, fillAmount, gemMatch.GetMultiplier(origIndex), abilityTile, ii));
			yield return new WaitForSeconds(0.05f);
		}
	}

	/// <summary>
	/// Chooses the transform to aim at: an ability tile's fill bar, a button's target graphic, or
	/// the component itself. A RectTransform is aimed at its rect centre in world space. If the
	/// target and the particle render through different cameras, the point is carried across
	/// through screen space: world to screen on the target's camera, then screen to world on the
	/// particle's camera.
	/// </summary>
	public Vector3 CalcTargetPosition(Component target, GameObject flyObj)
	{
		Transform targetTransform;

		AbilityFillTileScript abilityTransform = target as AbilityFillTileScript;
		if (abilityTransform != null && abilityTransform.FillBar != null)
		{
			targetTransform = abilityTransform.FillBar.transform;
		}
		else if (target is Button && ((Button)target).targetGraphic != null)
		{
			targetTransform = ((Button)target).targetGraphic.transform;
		}
		else
		{
			targetTransform = target.transform;
		}

		Vector3 targetPos;
		RectTransform rectTransform = targetTransform as RectTransform;
		if (rectTransform != null)
		{
			targetPos = rectTransform.TransformPoint(rectTransform.rect.center);
		}
		else
		{
			targetPos = targetTransform.position;
		}

		if (flyObj != null)
		{
			if (activeCameras == null)
			{
				activeCameras = UnityEngine.Object.FindObjectsOfType(typeof(Camera));
			}

			Camera targetCamera = LORNETIAUtils.FindCameraForLayer(targetTransform.gameObject.layer, activeCameras);
			Camera flyCamera = LORNETIAUtils.FindCameraForLayer(flyObj.layer, activeCameras);
			if (targetCamera != null && flyCamera != null && targetCamera != flyCamera)
			{
				targetPos = targetCamera.WorldToScreenPoint(targetPos);
				targetPos = flyCamera.ScreenToWorldPoint(targetPos);
			}
		}

		return targetPos;
	}

	/// <summary>
	/// Caches the scene cameras for later target conversion if they aren't cached yet.
	/// </summary>
	public void OnStartGame()
	{
		if (activeCameras == null)
		{
			activeCameras = UnityEngine.Object.FindObjectsOfType(typeof(Camera));
		}
	}

	/// <summary>
	/// Waits FlyStartDelay except during the health countdown states, then tweens the particle
	/// along a three-point path toward the target. With an ability tile it relays a second leg from
	/// the portrait to that tile; otherwise it schedules destruction and the fill for when the
	/// particle arrives.
	/// </summary>
	IEnumerator MoveFlyFX(GameObject flyObj, GemMatch gemMatch, GemType matchGemType, Component target, bool effectsOnly, Vector3 startPos, List<GameObject> flyObjects, int fillAmount, int multiplier, MoveTileScript abilityTile, int index, Action<PlayerState, object, Transform> doneCallback = null, object doneCallbackParam = null)
	{
		PlayerState player = Singleton<WPGame>.Instance.CurrentPlayer;
		if (Singleton<WPGame>.Instance.GetCurrentGameState() == GameState.HealthCountdown
			|| Singleton<WPGame>.Instance.GetCurrentGameState() == GameState.HealthCountdown_LootGems)
		{
			// don't wait for fly fx duration for health countdown loot gems
		}
		else
		{
			yield return new WaitForSeconds(FlyStartDelay);
		}

		Vector3 targetPos = CalcTargetPosition(target, flyObj);

		if (flyObj != null)
		{
			// The middle point sits halfway between start and target, but its x moves only 30% of
			// the way toward the midpoint, so the path bows. Start x 0 and target x 10 give a
			// middle x of 1.5.
			Vector3[] path = new Vector3[3];
			path[0] = startPos;
			path[1] = (Vector3.Lerp(startPos, targetPos, 0.5f));
			path[1].x = Mathf.Lerp(path[0].x, path[1].x, 0.3f);
			path[2] = (targetPos);

			iTween.MoveTo(flyObj, iTween.Hash("path", path, "time", FlyTime, "easetype", iTween.EaseType.linear));
		}

		// After the first leg reaches the portrait, a second MoveFlyFX starts from the portrait's
		// position toward the ability tile with no relay tile, so that leg ends with the fill. It
		// waits FlyStartDelay again.
		if (abilityTile != null)
		{
			yield return new WaitForSeconds(FlyTime);
			StartCoroutine(MoveFlyFX(flyObj, gemMatch, matchGemType, abilityTile, effectsOnly, CalcTargetPosition(GetHeroPortrait((int)player.allPlayersIndex), flyObj), flyObjects, fillAmount, multiplier, null, index, doneCallback, doneCallbackParam));
		}
		else
		{
			// A fill applies when a non-pinned player's particle reaches an ability fill tile. For
			// a pinned player it applies when the particle reaches the pinned image, the
			// damage-left text, the breakout damage text, the submission image during submission,
			// or a partner ability icon.
			bool fillAbility = false;
			if (!player.pinned && (target as AbilityFillTileScript) != null)
			{
				fillAbility = true;
			}
			else if (player.pinned && 
						((target == pinnedImage) || (target == pinnedDamageLeft) || (target == pinMeter.breakoutDamageText) ||
						(player.inSubmission && target == submissionImage) ||
						(target as PartnerAbilityIcon) != null))
			{
				fillAbility = true;
			}
			StartCoroutine(DestroyAfterDelayAndFillAbility(FlyTime, flyObj, targetPos, gemMatch, matchGemType, target, effectsOnly, fillAbility, fillAmount, multiplier, index, doneCallback, doneCallbackParam));
		}
	}

	/// <summary>
	/// After the delay it destroys the particle and, if there is something to show, spawns a single
	/// fly-add burst at the target. It then applies the fill to the pin display or the ability,
	/// bumps the loot display for loot icons, and invokes the completion callback.
	/// </summary>
	IEnumerator DestroyAfterDelayAndFillAbility(float delay, GameObject flyObj, Vector3 endPos, GemMatch gemMatch, GemType matchGemType, Component target, bool effectsOnly, bool fillAbility, int fillAmount, int multiplier, int index, Action<PlayerState, object, Transform> doneCallback = null, object doneCallbackParam = null)
	{
		PlayerState player = Singleton<WPGame>.Instance.CurrentPlayer;
		yield return new WaitForSeconds(delay);
		Destroy(flyObj);
		if (fillAmount > 0 || player.pinned || player.inSubmission)
		{
			if (!WPGame.Instance.disableFX)
			{
				// Only the first gem of a group spawns the landing burst, so a five-gem match
				// produces one burst, not five.
				if (index == 0) //only spawn one VFX for matches
				{
					// The gem type's position in the enum is the color index SetVFXColor passes to
					// GetGemFXColor.
					int intMatchGemType = Array.IndexOf(Enum.GetValues(typeof(GemType)), matchGemType);
					if (target != null)
					{
						GameObject vfxObj = ParticleCanvasController.Instance.SpawnVFX(FlyAddPrefab, target.transform);
						vfxObj.transform.position = endPos;
						SetVFXColor(vfxObj, intMatchGemType);
					}
				}
			}
		}
		if (fillAbility)
		{
			// Pinned or in submission: the total accumulates, and the displayed kickout count
			// drops by the fill but not below 0, or 1 when the player can't break the pin. With a
			// display of 3, a fill of 5 and cantBreakPin set, it shows 1. Nothing drops once the
			// display is 0.
			if (Singleton<WPGame>.Instance.CurrentPlayer.pinned || Singleton<WPGame>.Instance.CurrentPlayer.inSubmission)
			{
				pinnedTotalFillAmount += fillAmount;

				// update pinned amount
				// the displayed kickout amount can't drop below 1
				// if the player can't break the pin
				if (displayPinnedGemCount > 0)
				{
					displayPinnedGemCount -= fillAmount;

					int minGemCount = (!player.cantBreakPin) ? 0 : 1;
					if (displayPinnedGemCount < minGemCount)
					{
						displayPinnedGemCount = minGemCount;
					}
					UpdatePinnedIcon();
				}
			}
			else
			{
				// On a normal turn an ability tile goes through FillAbilityMeter, which only
				// animates in effects-only mode. A partner icon fills that teammate's ability
				// directly, unless effects-only, and only if its slot is within the teammate's
				// ability set.
				AbilityFillTileScript abilityTransform = target as AbilityFillTileScript;
				if (abilityTransform != null)
				{
					AbilityState ability = WPGame.Instance.GetAbilityState(abilityTransform.Slot);

					// show effects only OR need to fill the bar for hidden effects
					FillAbilityMeter(ability, fillAmount, effectsOnly, matchGemType);
				}
				else
				{
					PartnerAbilityIcon partnerAbilityIcon = target as PartnerAbilityIcon;
					if (partnerAbilityIcon != null && !effectsOnly)
					{
						PlayerState teammateAbilities = WPGame.Instance.AllPlayers[partnerAbilityIcon.allPlayersIndex];
						if (teammateAbilities != null)
						{
							int startSlot = partnerAbilityIcon.Slot;
							if (startSlot >= 0 && startSlot < teammateAbilities.AbilitySet.Count)
							{
								AbilityState ability = teammateAbilities.AbilitySet[startSlot];
								if (ability != null)
								{
									ability.FillAbilityMeter(fillAmount);
								}
							}
						}
					}
				}
			}
		}

		// A loot icon landing adds the gem's multiplier to the displayed loot count of the current
		// player's team.
		if (target as LootGemIcon != null)
		{
			WPGame.TeamInfo team = WPGame.Instance.Teams[WPGame.Instance.CurrentPlayer.Type.IntValue];
			team.displayedLootGemCount += multiplier;
		}

		if (doneCallback != null)
		{
			doneCallback(player, doneCallbackParam, (target != null) ? target.transform : null);
		}
	}

	/// <summary>
	/// Returns the first cell of the given color whose block is not rainbow and has a counter above
	/// 0, or null if none qualifies.
	/// </summary>
	PZGameGridCell GetMainGemInMatch(GemMatch gemMatch, GemType matchGemType)
	{
		List<int> indices = gemMatch.GetGemIndices(matchGemType);
		foreach (int mainIndex in indices)
		{
			PZGameGridCell mainGridCell = gemMatch.matches[mainIndex];
			if (mainGridCell != null && mainGridCell.block != null && mainGridCell.block.gemType != GemType.Rainbow && mainGridCell.block.Counter > 0)
			{
				return mainGridCell;
			}
		}
		return null;
	}

	/// <summary>
	/// Total fill for every gem of the color in the match. The overload below gives the fill for
	/// one gem index.
	/// </summary>
	int CalcAbilityFillAmount(GemMatch gemMatch, GemType matchGemType)
	{
		return gemMatch.CalcAbilityFillAmount(matchGemType);
	}

	int CalcAbilityFillAmount(int matchIndex, GemMatch gemMatch, GemType matchGemType)
	{
		return gemMatch.CalcAbilityFillAmount(matchIndex, matchGemType);
	}

	/// <summary>
	/// Pinned: returns one target, the first active of pinned image, breakout damage text and
	/// damage-left text. In submission: the submission image, but only when the color matches.
	/// Otherwise it returns every ability tile whose ability uses this color, or this controller
	/// when none does, which SpawnMatchFX treats as "show numbers, no particle". Hidden matching
	/// abilities of non-eliminated teammates go to the out list, and user loot gems also target the
	/// first loot icon.
	/// </summary>
	List<Component> FindFlyTargets(GemType gemType, out List<AbilityState> abilitiesToFillNoFX)
	{
		abilitiesToFillNoFX = new List<AbilityState>();

		PlayerState player = Singleton<WPGame>.Instance.CurrentPlayer;

		List<Component> targets = new List<Component>();

		if ((player.pinned) || (player.inSubmission))
		{
			// check if the current block gem type is in the pinned type range
			bool fillSpecial = false;
			if (player.pinned)
			{
				fillSpecial = true;
			}
			else
			if (player.inSubmission)
			{
				if (PZGameBlock.DoBlockColorsMatch(gemType, player.pinnedGemType))
					fillSpecial = true;
			}

			if (fillSpecial)
			{
				//calculate destination
				if ((player.inSubmission) && (submissionImage != null))
				{
					targets.Add(submissionImage);
				}
				else
				if (player.pinned)
				{
					// foundTarget keeps the priority order so only one pin target is added.
					bool foundTarget = false;
					if ((pinnedImage != null) && pinnedImage.gameObject.activeSelf && (!foundTarget))
					{
						targets.Add(pinnedImage);
						foundTarget = true;
					}
					if ((pinMeter.breakoutDamageText != null) && pinMeter.breakoutDamageText.gameObject.activeSelf && (!foundTarget))
					{
						targets.Add(pinMeter.breakoutDamageText);
						foundTarget = true;
					}
					if ((pinnedDamageLeft != null) && pinnedDamageLeft.gameObject.activeSelf && (!foundTarget))
					{
						targets.Add(pinnedDamageLeft);
						foundTarget = true;
					}
				}
			}
		}
		else
		{
			//calculate destination
			List<AbilityFillTileScript> scripts = GetAbilitiesController((PlayerType)(int)player.Type).TileScripts.FindAll(
													m => m.Ability != null && m.Ability.Item.Form.CType == gemType);
			if (scripts.Count <= 0)
			{
				targets.Add(this);
			}
			else
			{
				for (int ii = 0; ii < scripts.Count; ++ii)
				{
					targets.Add(scripts[ii]);
				}
			}

			// won't be fx for hidden abilities, add the amount directly.
			// do this for teammates
			PlayerState[] players = Singleton<WPGame>.Instance.AllPlayers;
			// Counts down from the last player to index 0. A null players array gives zero passes.
			for( int ii = ( players != null ? players.Length : 0 ); --ii >= 0; )
			{
				PlayerState teammate = players[ii];
				if( teammate != null && teammate.Type == player.Type && teammate != player && !teammate.Eliminated )
				{
					List<AbilityState> itemAbilities = teammate.AbilitySet;
					for( int jj = ( itemAbilities != null ? itemAbilities.Count : 0 ); --jj >= 0; )
					{
						AbilityState itemAbility = itemAbilities[jj];
						if( itemAbility != null && itemAbility.Item != null && itemAbility.Item.Form != null && itemAbility.Item.Form.CType == gemType )
						{
							abilitiesToFillNoFX.Add( itemAbility );
						}
					}
				}
			}

			// Super Gem should fill loot meter too
			if (gemType == GemType.Loot && player.Type == PlayerType.User)
			{
				// The first loot gem icon stands in as the particle destination; SpawnMatchFX
				// swaps in the specific icon per gem.
				LootGemIcon lootGemIcon = MisaFen.Singleton<LootGemCounter>.Instance.lootGemIcons[0];
				if (lootGemIcon != null)
				{
					targets.Add(lootGemIcon);
				}
			}
		}

		return targets;
	}

	/// <summary>
	/// Finds the tile showing this exact ability in its owner's controller. Returns null when no
	/// tile holds it.
	/// </summary>
	public AbilityFillTileScript GetAbilityTile(AbilityState ability)
	{
		HUDCommonAbilitiesController controller = GetAbilitiesController(ability.Owner);
		AbilityFillTileScript tile = controller.TileScripts.Find(m => m.Ability == ability);
		return tile;
	}

	/// <summary>
	/// Scales the fill, applies it unless effects-only or calculation-only, and otherwise predicts
	/// the clamped result. It returns the real change in CostFilled. With scale 1.5 and fill 4 the
	/// amount is 6, truncated to int. If CostFilled is 8 and the clamp caps at 10, a prediction
	/// returns 2. Outside calculation mode the tile shows the ability's actual CostFilled and plays
	/// charge or depleted tweens.
	/// </summary>
	public int FillAbilityMeter(AbilityState ability, float fillAmount, bool effectsOnly, GemType gemType, bool calculationOnly = false)
	{
		if (ability == null)
			return 0;

		fillAmount *= abilityFillAmountScale;

		int costFilledBefore = (int)ability.CostFilled;
		int costFilledAfter;
		if (!effectsOnly && !calculationOnly)
		{
			ability.FillAbilityMeter((int)fillAmount);
			costFilledAfter = (int)ability.CostFilled;
		}
		else
		{
			costFilledAfter = costFilledBefore + (int)fillAmount;
			costFilledAfter = ability.ClampCostFilled(costFilledAfter);
		}

		AbilityFillTileScript abilityFillTileScript = GetAbilityTile(ability);

		if (!calculationOnly && abilityFillTileScript != null)
		{
			abilityFillTileScript.SetTargetValue((int)ability.CostFilled);
		}

		int actualFillAmount = costFilledAfter - costFilledBefore;

		if (!calculationOnly)
		{
			if (fillAmount > 0 && actualFillAmount != 0)
			{
				// The charge tween plays only if the ability was below its link-based cost before
				// this fill.
				if (costFilledBefore < ability.GetLinkBasedCost())
				{
					if (abilityFillTileScript != null && abilityFillTileScript.AbilityChargeTween != null)
					{
						abilityFillTileScript.AbilityChargeTween.Play();
					}
				}

				if (gemColors.ContainsKey(gemType))
				{
					if (abilityFillTileScript != null)
					{
						foreach (Image bar in abilityFillTileScript.AbilityChargeImages)
						{
							if (bar != null)
							{
								bar.color = gemColors[gemType];
							}
						}
					}
				}
			}
			else if (costFilledBefore > (int)ability.CostFilled && abilityFillTileScript != null && abilityFillTileScript.AbilityDepletedTween != null)
			{
				// A drop in CostFilled, as from a negative fill, plays the depleted tween instead.
				abilityFillTileScript.AbilityDepletedTween.Play();
			}
		}

		return actualFillAmount;
	}

	/// <summary>
	/// Applies one color from the shared gem FX palette, chosen by index, as the start color of
	/// every particle system under the object.
	/// </summary>
	void SetVFXColor(GameObject vfxObj, int index)
	{
		if (vfxObj == null)
			return;

		Color color = SharedSpritesHolder.Instance.GetGemFXColor(index);
		ParticleSystem[] pSystems = vfxObj.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem ps in pSystems)
		{
			ParticleSystem.MainModule main = ps.main;
			main.startColor = color;
		}
	}

	/// <summary>
	/// Same as SetVFXColor, but the color comes from gemColors, falling back to white for types not
	/// loaded.
	/// </summary>
	void SetGemColor(GameObject vfxObj, GemType gemType)
	{
		if (vfxObj == null)
			return;

		Color color = Color.white;
		if (gemColors.ContainsKey(gemType))
		{
			color = gemColors[gemType];
		}
		ParticleSystem[] pSystems = vfxObj.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem ps in pSystems)
		{
			ParticleSystem.MainModule main = ps.main;
			main.startColor = color;
		}
	}

	public Color GetGemColor(GemType gemType)
	{
		return gemColors[gemType];
	}

	public void PopulateMoveTiles(PlayerType player)
	{
		HUDCommonAbilitiesController controller = GetAbilitiesController(player);
		controller.Populate(player);
	}

	int mSelectedConsumableSlot;
	public int SelectedConsumableSlot { get { return mSelectedConsumableSlot; } private set { mSelectedConsumableSlot = value; } }

	int mSelectedSlot;
	public int SelectedSlot { get { return mSelectedSlot; } set { mSelectedSlot = value; } }

	public AbilityState SelectedAbility;

	/// <summary>
	/// Acts only on abilities that can be used now. The slot is stored first because
	/// TriggerActiveAbilitySequence reads it when the coroutine ends.
	/// </summary>
	public void PlayerAIUseAbility(int slot)
	{
		AbilityState selectedAbility = WPGame.Instance.GetAbilityState(slot);
		if (selectedAbility != null && selectedAbility.CanBeUsed())
		{
			mSelectedSlot = slot;
			AbilityFillTileScript selectedTile = GetAbilityTile(selectedAbility);
			StartCoroutine(PlayerAIUseAbilityCoroutine(selectedTile));
		}
	}

	/// <summary>
	/// Expands the owner's ability controller. For an opponent it plays the target tween and waits
	/// for it to finish. CPU owners outside AI-vs-AI also pause. It then waits for the tile's use
	/// animation, collapses the controller and starts the ability sequence.
	/// </summary>
	IEnumerator PlayerAIUseAbilityCoroutine(AbilityFillTileScript selectedTile)
	{
		HUDCommonAbilitiesController controller = GetAbilitiesController(selectedTile.Ability.Owner);
		controller.Expand(true, true);

		// This yields a single frame when the expand tween is playing; it does not wait for the
		// tween to end.
		if (controller.IsExpandTweenPlaying())
		{
			yield return null;
		}

		if (selectedTile.Ability.Owner == PlayerType.Opponent)
		{
			HUDEnemyAbilitiesController enemyController = controller as HUDEnemyAbilitiesController;
			enemyController.PlayTargetTween(true, mSelectedSlot);
			while (enemyController.isPlayingShowTargetTween())
			{
				yield return null;
			}
		}

		if (PauseEnemyAbilityUse > 0f && WPGame.Instance.IsCPU((int)selectedTile.Ability.Owner) && !WPGame.Instance.useAIvsAISettings)
		{
			yield return new WaitForSeconds(PauseEnemyAbilityUse);
		}

		// plays the actual button animation
		yield return StartCoroutine(selectedTile.PlayUseAnimation(null, true));

		if (selectedTile.Ability.Owner == PlayerType.Opponent)
		{
			HUDEnemyAbilitiesController enemyController = controller as HUDEnemyAbilitiesController;
			enemyController.PlayTargetTween(false, mSelectedSlot);
		}

		controller.Expand(false, true);

		TriggerActiveAbilitySequence();
	}

	public void TriggerCancel()
	{
	}

	/// <summary>
	/// Slots past the team's consumable list are ignored. If the stack count or the currency amount
	/// is 0 or below, a localized exhausted message names the item. If the data says it is not
	/// useful now, the reason is shown. Otherwise the use goes to the server.
	/// </summary>
	public void UseConsumablePopup(int slot)
	{
		if (slot >= Singleton<WPGame>.Instance.Teams[0].Consumables.Count)
			return;

		mSelectedConsumableSlot = slot;
		WPGame.TeamInfo.ConsumableInfo con = Singleton<WPGame>.Instance.Teams[0].Consumables[SelectedConsumableSlot];
		ConsumableData data = DataManager<ConsumableDataManager, ConsumableData>.Instance.GetData(con.consumableId);
		int resources = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(data.ConsumableCurrency.ID);

		int count = con.count;

		ConsumableData.UsefulReason reason = ConsumableData.UsefulReason.USEFUL;

		if (count <= 0 || resources <= 0)
		{
            string resourceString = LORNETIALocalization.Get("!!CONSUMABLE_EXHAUSTED_TITLE");
            string messString = LORNETIALocalization.Get("!!CONSUMABLE_EXHAUSTED_BODY");
            resourceString = resourceString.Replace("<item_name>", data.ConsumableCurrency.CurrencyName);
            messString = messString.Replace("<item_name>", data.ConsumableCurrency.CurrencyName);
            MisaFen.Singleton<SimplePopupController>.Instance.ShowMessage(resourceString, messString);
			return;
		}

		if (!data.IsUseful(PlayerInfoScript.Instance.StateData, out reason))
		{
			string titleStr = data.GetUselessTitleLocStr();
			string reasonStr = ConsumableData.GetUsefulReasonLocString(reason);

			MisaFen.Singleton<SimplePopupController>.Instance.ShowMessage(titleStr, reasonStr);
			return;
		}

		// currency is found and at least 1 is available lets use it
		UseCurrentComsumable();
	}

	/// <summary>
	/// The response handler is registered for USE_CONSUMABLE before Execute sends the request. The
	/// slot must still be in range at that point.
	/// </summary>
	public void UseCurrentComsumable()
	{
		List<WPGame.TeamInfo.ConsumableInfo> cons = Singleton<WPGame>.Instance.Teams[0].Consumables;
		if (SelectedConsumableSlot >= cons.Count)
			return;

		string consumableID = cons[SelectedConsumableSlot].consumableId;
		TFServerOp op = Multiplayer.Multiplayer.UseConsumable( MisaFen.Singleton<SessionManager>.Instance.theSession, consumableID, null );
		MisaFen.Singleton<ICMultiplayer>.Instance.BlockTillMessage( ICMPMessageType.USE_CONSUMABLE, UseConsumableCallback, op );
		op.Execute();
	}

	/// <summary>
	/// A negative error code consumes nothing. The handler returns true on both paths.
	/// </summary>
	bool UseConsumableCallback( ICMPMessageType messageType )
	{
		ICMessageResponse response = MisaFen.Singleton<ICMultiplayer>.Instance.GetMessageResponse( messageType );
		if( response.errorCode < 0 )
		{
            return true;
		}

		UseConsumableWithServerApproval();

		return true;
	}



	/// <summary>
	/// The local count drops by one only after the server approves. The ability sequence and the
	/// analytics record follow.
	/// </summary>
	void UseConsumableWithServerApproval()
	{
		//adjust the value and tile sliders
		Singleton<WPGame>.Instance.Teams[0].ReduceConsumableCount(SelectedConsumableSlot, 1);

		StartCoroutine(TriggerUseConsumableCo());

		WPAnalyticsManager.Instance.AddBattleConsumableUsed(SelectedConsumableSlot);
	}

	/// <summary>
	/// Shows the banner and waits for the consumable tile animation, then hides the player's turn
	/// HUD and runs the ability. TriggerAbilitySequence skips its own banner for consumables
	/// because it is shown here.
	/// </summary>
	IEnumerator TriggerUseConsumableCo()
	{
		WPGame.TeamInfo.ConsumableInfo con = Singleton<WPGame>.Instance.Teams[0].GetConsumableInfo(mSelectedConsumableSlot);

		PlayAbilityBanner(con.abilityState.Item);
		yield return StartCoroutine(PlayerAbilitiesController.PlayUseConsumableAnimation(mSelectedConsumableSlot));

		ShowPlayersTurnHUD(false);

		AbilityState ability = con.abilityState;
		TriggerAbilitySequence(ability);
	}

	public void TriggerActiveAbilitySequence()
	{
		AbilityState ability = WPGame.Instance.GetAbilityState(mSelectedSlot);
		TriggerAbilitySequence(ability);
	}

	/// <summary>
	/// Notifies the game, shows the banner for non-consumables, and keeps the coroutine handle so a
	/// victory can stop it.
	/// </summary>
	public void TriggerAbilitySequence(AbilityState ability)
	{
		WPGame.Instance.OnStartAbilitySequence(ability);
		if( ability.Item.isConsumable != true )
		{
			PlayAbilityBanner(ability.Item);
		}
		Coroutine abilityCoroutine = StartCoroutine(AbilitySequence(ability));
		abilityCoroutines.Add(abilityCoroutine);
    }

	private void StopAllAbilityCoroutines()
	{
		foreach (Coroutine abilityCoroutine in abilityCoroutines)
		{
			if (abilityCoroutine != null)
				StopCoroutine(abilityCoroutine);
		}
		abilityCoroutines.Clear();

	}

	/// <summary>
	/// Marks the sequence active, records the ability and its owner, and spends non-consumables,
	/// playing their tile use animation. After one frame, an owner who is neither pinned nor in
	/// submission plays the ability's animation with AbilityAnimDoneCallback as the finish
	/// callback. Abilities with no trigger, and submissions, call the callback directly. Pinned or
	/// submitted owners skip the animation entirely.
	/// </summary>
	public IEnumerator AbilitySequence(AbilityState ability)
	{
		inAbilitySequence = true;
		animationAbility = null;
		SelectedAbility = ability;
		AbilityPopupShowingPlayer = WPGame.Instance.Players[(int)ability.Owner];

		if (ability.Item.isConsumable != true)
		{
		ability.Use();
		AbilityFillTileScript abilityFillTileScript = GetAbilityTile(ability);
		if (abilityFillTileScript != null)
		{
			abilityFillTileScript.Use(true);
			}
		}

		yield return null;

		PlayerState player = (ability.Owner != PlayerType.User) ? WPGame.Instance.Players[1] : WPGame.Instance.Players[0];

		if( player != null && !player.pinned && !player.inSubmission )
		{
			if( !string.IsNullOrEmpty( ability.Item.Form.AnimTrigger ) && !ability.IsSubmission() )
			{
				playingAnimation = true;

				WrestlerFightController.Instance.SetAnimSequenceFinishCallback(AbilityAnimDoneCallback);

                WPGame.Instance.currentAbilityState = ability;

				// Finishers raise the pin alert before the animation starts.
				if(ability.IsFinisher())
				{
					WrestlerFightController.Instance.SetPinAlert(true);
				}

				AnimTriggerInfo info = new AnimTriggerInfo(ability);
				TriggerWrestlerAnim(info);

				// A finisher that should eliminate its target marks the elimination as special and
				// shows the banner for the current ability target.
				if (ability.ShouldEliminateTargetWithFinisher())
				{
					WPGame.Instance.IsSpecialElimination = true;
					ShowEliminatedBanner(WPGame.Instance.currentAbilityTarget);
				}

			}
			else
			{
				// consumable abilities have no animation associated with them
				if (ability.Item.isConsumable == true)
				{
					yield return new WaitForSeconds(.20f);
				}

				// Kept so a submission ability's animation can start later from OnStartSubmission.
				animationAbility = ability;
				AbilityAnimDoneCallback();
			}
		}
		else
		{
			AbilityAnimDoneCallback();
		}
	}

	/// <summary>
	/// The banner shows the ability name, the localized "!!LV" text and the ability level. For
	/// consumables it is replaced with the currency name of the selected consumable slot.
	/// </summary>
	public void PlayAbilityBanner(AbilityItem ability)
	{
        BattleMessagesController.Instance.SetPowerMoveText(ability.Form.Name + " " + LORNETIALocalization.Get("!!LV") + ability.AbilityLevel);

		if (ability.isConsumable == true)
		{
			WPGame.TeamInfo.ConsumableInfo con = Singleton<WPGame>.Instance.Teams[0].Consumables[mSelectedConsumableSlot];
			ConsumableData data = DataManager<ConsumableDataManager, ConsumableData>.Instance.GetData(con.consumableId);
			BattleMessagesController.Instance.SetPowerMoveText(data.ConsumableCurrency.CurrencyName);
		}

		BattleMessagesController.Instance.ShowBannerPowerMove();
	}

	/// <summary>
	/// Runs the ability's script with PASSIVE_ENABLED for passives, CONSUMABLE_ACTIVATED for
	/// consumables and ACTIVATED otherwise, then clears the animation and sequence flags. After the
	/// match is over it only hides the banner.
	/// </summary>
	void AbilityAnimDoneCallback()
	{
		BattleMessagesController.Instance.HideBannerPowerMove();

		if (Singleton<WPGame>.Instance.isMatchOver)
			return;

		AbilityState ab = SelectedAbility;
		if (ab != null)
		{
			ScriptTriggerType scriptTrigger = ab.Item.isPassive ? ScriptTriggerType.PASSIVE_ENABLED : ((ab.Item.isConsumable) ? ScriptTriggerType.CONSUMABLE_ACTIVATED : ScriptTriggerType.ACTIVATED);
			ab.CallScriptFunction(scriptTrigger);
		}

		playingAnimation = false;
		inAbilitySequence = false;
	}

	/// <summary>
	/// Finish callback for submission animations; it clears the submission-sequence flag as well as
	/// the animation flag.
	/// </summary>
	void SubmissionAnimDoneCallback()
	{
		playingAnimation = false;
		inSubmissionSequence = false;
	}


	/// <summary>
	/// When the trigger info carries an ability, the prop type becomes FinisherMove whatever was
	/// passed. The prop setup starts as a coroutine on the fight controller, the camera takes the
	/// attacker's variation, and the wrestler animations play.
	/// </summary>
	public void TriggerWrestlerAnim(AnimTriggerInfo info, PropTargetType propType = PropTargetType.None)
	{

		//sets the cam animation variation
		propType = (info.ability == null) ? propType : PropTargetType.FinisherMove; //for now we just map the finisher type to the cam propty

		AbilityData adata = (info.ability == null) ? null : info.ability.Item.Form;
		CharacterPropInfo prop = new CharacterPropInfo(propType, info.player, info.tier, info.var, adata);
		StartCoroutine(WrestlerFightController.Instance.SetupCharacterPropObject(prop));

		WrestlerFightController.Instance.SetAttackerVariationToCamera(info.player.IntValue);
		WrestlerFightController.Instance.PlayWrestlerAnims(info);


    }

	/// <summary>
	/// Triggers the wrestler animation version that doesn't involve a PZGameBlock
	/// </summary>
	/// <param name="triggerName">Trigger name.</param>
	/// <param name="player">Player.</param>
	/// <param name="variation">Variation.</param>
	public void TriggerWrestlerAnim(string triggerName, PlayerType player, float variation = 0, int tier = -1, PropTargetType type = PropTargetType.None)
	{
		// The variation is truncated from float to int.
		AnimTriggerInfo info = new AnimTriggerInfo(player, triggerName, tier, (int)variation);
		TriggerWrestlerAnim(info, type);

    }

	public void TriggerPinnedSequence(PlayerState attacker)
	{
		StartCoroutine(PinnedSequence(attacker));
	}

	/// <summary>
	/// The pinned player is whichever of Players[0] and Players[1] is not the attacker. The pinned
	/// callout plays only when that player's origPinnedCounter is above 0. The defender's turn
	/// tween shows, and after one frame a random Pin variation from 1 to PinVariationCount-1 plays
	/// for the attacker.
	/// </summary>
	public IEnumerator PinnedSequence(PlayerState attacker)
	{
		WPGame game = Singleton<WPGame>.Instance;
		PlayerState pinnedPlayer = (attacker == game.Players[0]) ? game.Players[1] : game.Players[0];

		//if we're not doing a big special then play the normal pin sequnce
		if( pinnedPlayer.origPinnedCounter > 0 )
		{
		BattleMessagesController.Instance.PlayPinned();
		}

		if( attacker.Type == PlayerType.User )
		{
			ShowOpponentTurnTween(null);
		}
		else
		{
			ShowPlayerTurnTween(null);
		}

		yield return null;

		int rnd = UnityEngine.Random.Range(1, WrestlerFightController.Instance.PinVariationCount);
		TriggerWrestlerAnim("Pin", attacker.Type, rnd, -1, PropTargetType.None);
    }

    /// <summary>
    /// Sets the finish callback, resets the camera's pin effect and plays Pin_Break on the other
    /// wrestler. It clears Pin_From_Finisher on both animators, plays the partner-save callout, and
    /// adds a kickout to the breaking side's team and, when logging, to its AI stats.
    /// </summary>
    public void BreakPinned(PlayerType breakingWrestler, EventDelegate.Callback callback)
    {
        WrestlerFightController.Instance.SetAnimSequenceFinishCallback(callback);

		WrestlerFightCamera.Instance.ResetCameraPinEffect();

		TriggerWrestlerAnim("Pin_Break", !breakingWrestler, 0, -1, PropTargetType.None); //it's played on the opposite person as we want to block any of the animations caught in flow in their player

		WrestlerFightController.Instance.Wrestlers[0].animator.SetBool("Pin_From_Finisher", false);
		WrestlerFightController.Instance.Wrestlers[1].animator.SetBool("Pin_From_Finisher", false);

		BattleMessagesController.Instance.PlayPartnerSave();

		WPGame.TeamInfo team = Singleton<WPGame>.Instance.Teams[breakingWrestler.IntValue];
		team.pinnedKickoutCount++;

		if( WPGame.Instance.enableAIvsAILogging )
		{
			WPGame.AIvsAIWrestlerStats stats = Singleton<WPGame>.Instance.GetAIvsAIWrestlerStats(WPGame.Instance.Players[(int)breakingWrestler]);
			if (stats != null)
			{
				stats.pinnedKickoutCount++;
			}
		}
    }

	//----------------------------------
	// LADDER STATE PROCS
	//----------------------------------

	public void TriggerLadderSequence(PlayerState attacker)
	{
		StartCoroutine(LadderSequence(attacker));
	}

	/// <summary>
	/// Same shape as the pin sequence, but the callout always plays and the Pin animation uses
	/// variation 0.
	/// </summary>
	public IEnumerator LadderSequence(PlayerState attacker)
	{
		BattleMessagesController.Instance.PlayPinned();

		if (attacker.Type == PlayerType.User)
		{
			ShowOpponentTurnTween(null);
		}
		else
		{
			ShowPlayerTurnTween(null);
		}
		yield return null;

		TriggerWrestlerAnim("Pin", attacker.Type, 0, -1, PropTargetType.None);

	}

    /// <summary>
    /// Plays Pin_Break on the other wrestler with the callback as the finish callback. Camera and
    /// kickout counts are untouched here.
    /// </summary>
    public void ExitLadderState(PlayerType breakingWrestler, EventDelegate.Callback callback)
    {
        WrestlerFightController.Instance.SetAnimSequenceFinishCallback(callback);

		TriggerWrestlerAnim("Pin_Break", !breakingWrestler, 0, -1, PropTargetType.None); //it's played on the opposite person as we want to block any of the animations caught in flow in their player

        BattleMessagesController.Instance.PlayPartnerSave();

    }

	//----------------------------------
	// SUBMISSION PROCS
	//----------------------------------
	public void TriggerSubmissionSequence(PlayerState attacker)
	{
		StartCoroutine(SubmissionSequence(attacker));
	}

	/// <summary>
	/// The submission-sequence flag is set, and one frame later SubmissionAnimDoneCallback clears
	/// it again; the submission animation itself starts from OnStartSubmission.
	/// </summary>
	public IEnumerator SubmissionSequence(PlayerState attacker)
	{
		inSubmissionSequence = true;
		BattleMessagesController.Instance.ShowSubmission();     //text callout

		if (attacker.Type == PlayerType.User)
		{
			ShowOpponentTurnTween(null);
		}
		else
		{
			ShowPlayerTurnTween(null);
		}

		yield return null;

		SubmissionAnimDoneCallback();
	}

	/// <summary>
	/// Forces Submission_Break on all wrestlers and the camera. Each board submission gem gets the
	/// breaking player's stored replacement modifier, owned by the other side: owner 1 when player
	/// 0 breaks, owner 0 otherwise. It then shows the break callout, turns off that side's warning
	/// light, hides the submission message and counts the break in AI stats.
	/// </summary>
	public void BreakSubmission(PlayerType breakingWrestler, EventDelegate.Callback callback, bool _escaped = true)
	{
		PlayerState player = WPGame.Instance.Players[breakingWrestler.IntValue];
		WrestlerFightController.Instance.SetAnimSequenceFinishCallback(callback);
		WrestlerFightController.Instance.ForceTriggerAllWrestlers("Submission_Break"); //triggers intent of the spine animation
		WrestlerFightCamera.Instance.ForceCameraTrigger("Submission_Break"); //triggers intent of the camera SFX

		List<PZGameBlock> gems = PZGameBoard.Instance.GetModifiedGems(GemModifier.Submission);
		foreach(PZGameBlock gem in gems)
		{
			if (gem != null)
			{
				gem.SetGemModifier(player.submissionReplaceGemModifier, player.submissionReplaceGemModifierParam1, player.submissionReplaceGemModifierParam2, null, ((breakingWrestler.IntValue != 0) ? 0 : 1));
			}
		}

		BattleMessagesController.Instance.ShowSubmissionBreak(_escaped);

		pinMeter.SetWarningLight((player.Type == PlayerType.User), false);				//trigger off the pin warning

		OnBreakSubmission();

		if( WPGame.Instance.enableAIvsAILogging )
		{
			WPGame.AIvsAIWrestlerStats stats = Singleton<WPGame>.Instance.GetAIvsAIWrestlerStats(player);
			if (stats != null)
			{
				stats.submissionBreakCount++;
			}
		}
	}

	/// <summary>
	/// Removes the submission modifiers without any animation and calls the callback at once.
	/// </summary>
	public void BreakSubmission_NewOpponent(PlayerType breakingWrestler, EventDelegate.Callback callback)
	{
		PlayerState player = WPGame.Instance.Players[breakingWrestler.IntValue];

		List<PZGameBlock> gems = PZGameBoard.Instance.GetModifiedGems(GemModifier.Submission);
		foreach (PZGameBlock gem in gems)
		{
			if (gem != null)
			{
				gem.RemoveSubmissionMod(player);
			}
		}

		if (callback != null)
		{
			callback();
		}

	}

	/// <summary>
	/// Forces Submission_Tap on all wrestlers and the camera, and shows the eliminated banner for
	/// the given player.
	/// </summary>
	public void TapSubmission(PlayerState _eliminated, EventDelegate.Callback callback)
	{

		WrestlerFightController.Instance.SetAnimSequenceFinishCallback(callback);
		WrestlerFightController.Instance.ForceTriggerAllWrestlers("Submission_Tap"); //triggers intent of the spine animation
		WrestlerFightCamera.Instance.ForceCameraTrigger("Submission_Tap"); //triggers intent of the camera SFX

		Singleton<BattleHudController>.Instance.ShowEliminatedBanner(_eliminated);
	}

	//combo can be +1 or 0 as -1 is broken on the board before sent over
	public void TriggerCombo(int numCombo, PlayerType attacker, EventDelegate.Callback callback, bool isAbility = false)
	{
		// Before a regular combo, a gem match (not an ability) whose total damage reaches the
		// opponent's HP, when the opponent has no pin notches left, becomes a special elimination.
		// A random finisher that is neither submission nor defensive is preferred, then any other
		// such move. If neither exists, the combo count is pushed to the top tier.
		WPGame game = Singleton<WPGame>.Instance;
		PlayerState curWrestler = game.Players[attacker.IntValue];
		PlayerState opponent = (curWrestler == game.Players[0]) ? game.Players[1] : game.Players[0];

		// Cleared at the start of every combo so only this combo can set it.
		game.IsSpecialElimination = false;

		//fire off a special elimination when the opponent can't be pinned any further and this match takes out the rest of their health
		if ( !isAbility && PinMeter.Instance.GetNotchesLeftToPin(opponent.Type.IntValue) <= 0 && 
			( PZGame.Instance.TotalGemDamage >= opponent.HP) )
		{
			//use a finisher if there is one, otherwise any other regular move
			List< AbilityState > abs = curWrestler.AbilitySet.FindAll( a => ( a != null && a.IsFinisher() && !a.IsSubmission() && !a.IsDefensive() ) ); 
			if(abs.Count == 0 )
			{
				abs = curWrestler.AbilitySet.FindAll( a => ( a != null && !a.IsFinisher() && !a.IsSubmission() && !a.IsDefensive() ) ); 
			}

			if(abs.Count > 0 )
			{
				AbilityState chosenAb = abs[LORNETIARandom.GetRandomIndex( abs.Count )];

				playingAnimation = true;
				WrestlerFightController.Instance.SetAnimSequenceFinishCallback(callback);

				AnimTriggerInfo info = new AnimTriggerInfo(chosenAb);
				game.IsSpecialElimination = true;
				TriggerWrestlerAnim(info);

				ShowEliminatedBanner( opponent );

				return;
			}
			else  //allow generic combos to go through
			{
				// int.MaxValue clamps to the highest tier below.
				numCombo = int.MaxValue; //force it to kickin

			}

		}

		// Per-side list of how many animation variations each combo tier has.
		int[] variations = (attacker == PlayerType.User) ? WrestlerFightController.Instance.ComboVariationCount_P1 : WrestlerFightController.Instance.ComboVariationCount_P2;

		if (numCombo >= 0 && variations != null && variations.Length > 0 )
		{
			WrestlerFightController.Instance.SetAnimSequenceFinishCallback(callback);

			//raise the tier with the combo, capped at the number of variations
			int i = Mathf.Max(1, Mathf.Min(variations.Length, numCombo));
			// The tier is the combo count clamped to between 1 and the number of tiers. A count of
			// 0 gives tier 1, and a count of 7 with 4 tiers gives tier 4.
			WrestlerFightController.Instance.RegisterTierIndex(i);
			int count = variations[i - 1];
			// Entry 3 holds the variation count used for the five-match animation.
			int count_5 = variations[3];

			// Picks a variation from 0 to count-1, or 0 when the tier has none.
			int rnd = (count == 0) ? 0 : UnityEngine.Random.Range(0, count);

			// A five-match uses Combo_T05 whatever the tier.
			if (game.Did5Match())
			{
				int rnd5 = (count_5 > 0) ? UnityEngine.Random.Range(0, count_5) : 0;
				TriggerWrestlerAnim("Combo_T05", attacker, rnd5, -1, PropTargetType.Strike);
			}
			else
			{
				// Tier 2 triggers "Combo_T02", and the tier is also passed along.
				TriggerWrestlerAnim("Combo_T0" + i, attacker, rnd, (i), PropTargetType.Strike); //anim refers to tier 1 with the "1" - see the trigger name "Combo_T0" + 1
			}



		}
		else if (callback != null)
		{
			// A negative combo count, or no variation data, skips the animation and calls back at
			// once.
			callback();
		}

	}

	public void ShowEliminatedBanner(PlayerState _eliminated)
	{
		StartCoroutine(ShowEliminatedBannerCo(_eliminated));
		BattleMessagesController.Instance.HideOpponentTakingTurn(null);
	}

	/// <summary>
	/// Clears the clip-event flag and polls each frame until an animation event sets it, giving up
	/// after a bit over 4 s. It then shows the eliminated callout with greyscale and super slow
	/// motion for 1 s.
	/// </summary>
	IEnumerator ShowEliminatedBannerCo(PlayerState _eliminated)
    {
		float timeElapsed = 0f;
        WrestlerClipEventReceiver.CanPlayEliminateBanner = false;
        while (!WrestlerClipEventReceiver.CanPlayEliminateBanner)
        {
			timeElapsed += Time.deltaTime;
            yield return null;

			if (timeElapsed > 4f)
			{
				yield break;
			}
        }

        BattleMessagesController.Instance.ShowEliminated(_eliminated);

        WrestlerFightCamera.Instance.ApplyGreyScale(true);
		WrestlerFightController.Instance.SuperSlowMo(true);

        yield return new WaitForSeconds(1f);

		WrestlerFightController.Instance.SuperSlowMo(false);
        WrestlerFightCamera.Instance.ApplyGreyScale(false);
    }

	/// <summary>
	/// Finds the player breaking out, checking player 0 first. A submission needs pinnedCounter
	/// above 0 and a pin needs 0 or more, and players with no original pin count are skipped.
	/// refCount is 2 minus pinnedCounter: counter 2 gives 0, 1 gives 1 and 0 gives 2. Counters 2
	/// and 1 trigger the next countdown, and counters below 3 play pinCountSounds[refCount] with a
	/// camera pin effect of 3 minus the counter.
	/// </summary>
	public void UpdateTurnCounterBig()
	{
		WPGame game = WPGame.Instance;

		if (game == null || game.Players == null || game.Players.Length < 2)
			return;

		PlayerState p1 = game.Players[0];
		PlayerState p2 = game.Players[1];

		//check to see if we are breaking anyone out
		PlayerState breakingPlayer = null;
		if (p1.pinned || p1.inSubmission)
		{
			breakingPlayer = p1;
		}
		else if (p2.pinned || p2.inSubmission)
		{
			breakingPlayer = p2;
		}

		if (breakingPlayer != null)
		{
			if (((p1.inSubmission || p2.inSubmission) && breakingPlayer.pinnedCounter > 0) ||		//submission we can also use the breakout that has 0 hp
			((p1.pinned || p2.pinned) && breakingPlayer.pinnedCounter >= 0))
			{
				//the ref should be counting normally and each turn should trigger a notch for the counter
				if((int)breakingPlayer.origPinnedCounter <= 0)
				{
					return;
				}

				int refCount = 3 - breakingPlayer.pinnedCounter - 1;

				if (refCount > -1 && breakingPlayer.pinnedCounter != 0)
				{
					WrestlerFightController.Instance.ForceTriggerAllWrestlers("Pin_NextCountDown");
					WrestlerFightCamera.Instance.ForceCameraTrigger("Pin_NextCountDown");
				}

				if (breakingPlayer.pinnedCounter < 3 && refCount >= 0 && refCount < pinCountSounds.Length)
				{
					if (pinCountSounds[refCount] != null)
					{
						LORNETIASoundPlayer.Instance.PlayOneShot(pinCountSounds[refCount]);

						WrestlerFightController.Instance.ForceTriggerAllWrestlers("Pin_Count_Action_Trigger");

						WrestlerFightCamera.Instance.DoCameraPinEffect(3 - breakingPlayer.pinnedCounter);
					}
				}
			}
        }
    }

	/// <summary>
	/// Marks the pin counter tween finished, which IsPinCounterTweenDone reports.
	/// </summary>
	public void PinCounterScaleTweenDoneCallback(object _p)
	{
		pinCounterTweenDone = true;

		bool hasEliminatedPlayer = false;
		PlayerState p = (PlayerState)_p;
		if (p != null && p.pinnedCounter <= 0)
		{
			if (p.Type.IntValue != 0)
			{
				hasEliminatedPlayer = true;
			}
			else
			{
				hasEliminatedPlayer = Singleton<WPGame>.Instance.isMatchOver;
				if (!hasEliminatedPlayer)
				{
					hasEliminatedPlayer = (p.HP == 0);
				}
			}
		}
	}

	public bool IsPinCounterTweenDone()
	{
		return pinCounterTweenDone;
	}

	/// <summary>
	/// Needs a current player. The submission icon updates first, then the pinned icon; both may
	/// seed displayPinnedGemCount while it is still -1.
	/// </summary>
	public void UpdatePinnedIcon()
	{
		if (Singleton<WPGame>.Instance.CurrentPlayer == null)
			return;

		_UpdateSubmissionIcon();
		_UpdatePinnedIcon();
	}

	/// <summary>
	/// The breaking player is whoever is pinned, unless the game is in ladder state. The icon shows
	/// only on that player's own turn. First activation needs an original pin count and HP above 0,
	/// and then brings up the turn counter, info panel, danger overlay and domination tween. When
	/// it stops showing, stacked damage modifiers are destroyed. The breakout number is seeded
	/// without a pop animation, optionally resynced, and set to 0 when nobody is breaking.
	/// </summary>
	public void _UpdatePinnedIcon()
	{
		WPGame game = WPGame.Instance;

		if (game == null || game.Players == null || game.Players.Length < 2)
			return;

		PlayerState p1 = game.Players[0];
		PlayerState p2 = game.Players[1];

		//check to see if we are breaking anyone out
		PlayerState breakingPlayer = null;
		if (p1.pinned && !game.inLadderState)
		{
			breakingPlayer = p1;
		}
		else if (p2.pinned && !game.inLadderState)
		{
			breakingPlayer = p2;
		}

		bool showPinnedIcon = (breakingPlayer != null && breakingPlayer == WPGame.Instance.CurrentPlayer);
		if (showPinnedIcon)
		{
			//the ref should be counting normally and each turn should trigger a notch for the counter
			if (breakingPlayer.origPinnedCounter <= 0)
			{
				// This early return also skips the sprite and breakout-damage updates below.
				return;
			}
			if (!pinnedIconActive)
			{
				if((int)breakingPlayer.HP <= 0 )
				{
					return;
				}

				pinnedIconActive = true;

				UpdateTurnCounterBig();

				if (pinnedIconInfo != null)
					pinnedIconInfo.SetActive(breakingPlayer.HP > 0); // pinned info in its own quest element. (for both quest and propfight )

				if (dangerOverlay != null)
					dangerOverlay.SetActive(true);

				pinMeter.showDominationTween(breakingPlayer.Type);
			}
			// Player 0 with a defensive ability gets the icon shifted by
			// pinnedIconDefensiveOffset; otherwise it sits at its recorded position.
			if (pinnedIcon != null)
			{
				pinnedIcon.transform.localPosition = origPinnedIconPosition +
														((breakingPlayer == p1 && breakingPlayer.HasDefensiveAbility()) ? pinnedIconDefensiveOffset : Vector3.zero);
			}
		}
		else if (pinnedIconActive)
		{
			pinnedIconActive = false;

			if (dangerOverlay != null)
				dangerOverlay.SetActive(false);

			pinMeter.hideDominationTween();

			DestroyPinnedDamageModifiers();
		}

		if (pinnedImage != null && pinnedImage.gameObject.activeSelf && breakingPlayer != null)
		{
			GemData data = DataManager<GemDataManager, GemData>.Instance.GetDataByGemType(breakingPlayer.pinnedGemType);
			if (data != null)
			{
				Sprite sprite = SharedSpritesHolder.Instance.GetIconGemSprite(data.BlockColor);
				if (sprite != null)
				{
					pinnedImage.sprite = sprite;
				}
			}
		}

		if (breakingPlayer != null)
		{
			bool animatePop = true;
			if (displayPinnedGemCount < 0)
			{
				displayPinnedGemCount = breakingPlayer.pinnedGemCount;
				animatePop = false;
			}
			else if (displayActualKickoutAmount)
			{
                displayPinnedGemCount = Mathf.Max(0, breakingPlayer.pinnedGemCount);   //gonna force non negative because of submission gems
            }
			pinMeter.setBreakoutDamage(displayPinnedGemCount, animatePop);
			// Danger icons show how many counts have passed: 3 minus pinnedCounter.
			pinMeter.updateDangerIcons(3 - breakingPlayer.pinnedCounter);
		}
		else
		{
			pinMeter.setBreakoutDamage(0, false);
		}
	}

	/// <summary>
	/// The sprite shows the single submission gem color on the board. A board with zero or several
	/// colors gets Rainbow: [Red] shows Red, while [Red, Blue] or an empty list shows Rainbow. On
	/// each update the breaking player's pinnedGemCount is rewritten to the number of submission
	/// gems on the board, and the counter shows "X n" using the displayed count.
	/// </summary>
	void _UpdateSubmissionIcon()
	{
		WPGame game = WPGame.Instance;
		if (game == null || game.Players == null || game.Players.Length < 2)
			return;

		PlayerState p1 = game.Players[0];
		PlayerState p2 = game.Players[1];

		//check to see if we are breaking anyone out
		PlayerState breakingPlayer = null;
		if (p1.inSubmission)
		{
			breakingPlayer = p1;
		}
		else if (p2.inSubmission)
		{
			breakingPlayer = p2;
		}

		if (submissionImage != null && breakingPlayer != null)
		{
			List<GemType> submissionGemTypes = PZGameBoard.Instance.GetSubmissionGemTypes();
			GemType submissionGemType = (submissionGemTypes.Count == 1) ? submissionGemTypes[0] : GemType.Rainbow;
			GemData data = DataManager<GemDataManager, GemData>.Instance.GetDataByGemType(submissionGemType);
			if (data != null)
			{
				Sprite sprite = SharedSpritesHolder.Instance.GetIconGemSprite(data.BlockColor);
				if (sprite != null)
				{
					submissionImage.sprite = sprite;
				}
			}
		}

		if (submissionCounter != null && breakingPlayer != null)
		{
			// display initial value until at least one gem match
			breakingPlayer.pinnedGemCount = PZGameBoard.Instance.GetModifiedGemCount(GemModifier.Submission);

			// Seeded only before the first landing, so later updates keep the decremented display
			// value.
			if( displayPinnedGemCount < 0 )
			{
				displayPinnedGemCount = breakingPlayer.pinnedGemCount;
			}
			submissionCounter.text = string.Format( "X {0}", displayPinnedGemCount );
		}
	}

	public bool IsInAbilitySequence()
	{
		return inAbilitySequence;
	}

	public bool IsInSubmissionSequence()
	{
		return inSubmissionSequence;
	}

    /// <summary>
    /// Builds a local reward record for a tutorial match that skips the server. XP from the quest's
    /// difficulty-0 data is granted only with FTUE_V2 on and the data found. The guaranteed drop,
    /// if any, is added locally, and an ArgumentException during that step is ignored. The loot
    /// list is empty, and the record is stored in RewardManager.mQuestRewards.
    /// </summary>
    void TutorialPVERewards( string quest_id )
    {
            QuestData data = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty(quest_id, 0);
        
            RewardManager.QuestRewards questRewards = new RewardManager.QuestRewards();
            RewardManager.mQuestRewards = questRewards;
        
            int startXP = 0;
            List<RewardEntry> startRewards = new List<RewardEntry>();
            WPAnalyticsTransaction transaction = new WPAnalyticsTransaction("rewards", "tutorial", null);
            if (data != null && UIManager.Instance.FTUE_V2)
            {
                startXP = data.XPReward;
                PlayerInfoScript.Instance.SaveData.PlayerData.AddPlayerRankXP(startXP, transaction);
            }
        
            RewardEntry guaranteedRewardEntry = null;
            try
            {
                guaranteedRewardEntry = (PlayerInfoScript.Instance.StateData.CurrentActiveQuest.GuaranteedDrop);
                if (guaranteedRewardEntry != null)
                {
                    PlayerInfoScript.Instance.SaveData.ResourcesData.AddCurrencyToInventoryLocal(guaranteedRewardEntry.GetItemID(), guaranteedRewardEntry.Amount, transaction);
                }
            }
            catch (ArgumentException)
            {
            }
        
            questRewards.GuaranteedRewardEntry = guaranteedRewardEntry;
            questRewards.XP = startXP;
            questRewards.ItemLooted = startRewards;
        
            RewardManager.mQuestRewards = questRewards;
    }

	/// <summary>
	/// Set after the win banner's callback, or on a lost match once the server accepts the
	/// end-match message.
	/// </summary>
	public bool isVictoryBannerDone;
	/// <summary>
	/// Copied from OnMatchOver so the win banner callback knows whether this was a tutorial match
	/// without a server call.
	/// </summary>
	bool shouldSkipServer;

	/// <summary>
	/// Collects match results: opponent health ratios, each user wrestler's damage taken, the game
	/// mode and pin counts. Tutorial matches store rewards locally and open the post-match flow.
	/// Other matches send END_MATCH with the current wrestler listed first; the response handler
	/// shows the loss banner or an error popup and, for fight cards not yet won, asks for PVE
	/// progress.
	/// </summary>
	public void OnMatchOver(bool win)
	{
		string book_id;
		string game_mode = null;
		string quest_id = "Unknown";
		string league_id = "Default";
		book_id = "Default";
		int pinCount = 0;
		int pinnedCount = 0;
		int starCount = RewardManager.GetStarCount(win);
		int destroyedLootGemCount = RewardManager.GetDestroyedLootGemCount();
		int totalUserTalent = PlayerInfoScript.Instance.SaveData.ResourcesData.GetTotalTalentOfWrestlersOnTeam(true);
		int totalOppTalent = PlayerInfoScript.Instance.SaveData.ResourcesData.GetTotalTalentOfWrestlersOnTeam(false);
		int difficulty = PlayerInfoScript.Instance.SaveData.PlayerData.GetGameDifficulty();

		bool shouldSkipServer = false;

		float[] oppHealths = new float[WPGame.Instance.OpponentPlayers.Length];
		string[] oppWrestlerIDs = new string[WPGame.Instance.OpponentPlayers.Length];
		for (int ii = 0; ii < oppHealths.Length; ++ii)
		{
			// HP is truncated to int before the division, so 250 of 1000 gives 0.25.
			oppHealths[ii] = (int)WPGame.Instance.OpponentPlayers[ii].HP / (float)WPGame.Instance.OpponentPlayers[ii].Wrestler.HP;
			oppWrestlerIDs[ii] = WPGame.Instance.OpponentPlayers[ii].Wrestler.Form.ID;
		}

		List<string> userWrestlerIDs = new List<string>();
		List<int> userWrestlerHealths = new List<int>();
		foreach (PlayerState player in WPGame.Instance.UserPlayers)
		{
			WrestlerItem wrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestler(player.Wrestler.Form.ID);
			if (wrestler != null)
			{
				// An eliminated wrestler uses its HP before elimination, and HP at or below 0
				// counts the whole match-start HP as damage. Otherwise regen is added back, the
				// fraction of MaxHP is scaled to the wrestler's HP rounding up, and the result is
				// subtracted from match-start HP. With 400 of 1000 HP, no regen and a start of
				// 1000, damage is 600. An HP_BASE of 800 against HP 1000 scales that to 480. The
				// result is floored at 0 and forced to 0 before the first-time flow is complete.
				int damageTaken = 0;
				int curHP = (int)player.HP;
				if (player.Eliminated)
				{
					curHP = (int)player.HPBeforeElimination;
				}

				if (curHP <= 0)
				{
					damageTaken = (int)player.MatchStartHP;
				}
				else
				{
					int originalHP = curHP + BoostController.Instance.GetHealthRegen();
					int oldDamage = (int)player.MatchStartHP;
					float percentHP = (float)originalHP / (int)player.MaxHP;
					int originalHPBeforeBoost = Mathf.CeilToInt(player.Wrestler.HP * percentHP);
					damageTaken = oldDamage - originalHPBeforeBoost;

					if (player.Wrestler.HP != player.Wrestler.HP_BASE)
					{
						float percentDamageTaken = player.Wrestler.HP_BASE / (float)player.Wrestler.HP;
						damageTaken = (int)(damageTaken * percentDamageTaken);
					}
				}
				if (damageTaken < 0)
					damageTaken = 0;

				if (!TutorialController.Instance.IsFTUEComplete())
				{
					damageTaken = 0;
				}

				userWrestlerIDs.Add(wrestler.Form.ID);
				userWrestlerHealths.Add(damageTaken);
			}
		}

		// PVP is checked first, then faction feud, both with pin counts. Completed-FTUE PVE
		// records the quest, league and book ids. Anything else is treated as a tutorial and skips
		// the server.
		if (PlayerInfoScript.Instance.StateData.IsPVP)
		{
			game_mode = "pvp";
			pinCount = RewardManager.GetPinCount();
			pinnedCount = RewardManager.GetPinnedCount();
		}
		else if (PlayerInfoScript.Instance.StateData.IsFactionFeud)
		{
			game_mode = "ff";

			pinCount = RewardManager.GetPinCount();
			pinnedCount = RewardManager.GetPinnedCount();
		}
		else if (!PlayerInfoScript.Instance.StateData.IsPVP && TutorialController.Instance.IsFTUEComplete())
		{
			QuestData quest = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;
			game_mode = "pve";
			quest_id = quest.ID;

			if (quest.League != null)
			{
				league_id = quest.League.ID;
				if (!string.IsNullOrEmpty(quest.League.BookID))
				{
					book_id = quest.League.BookID;
				}
			}
		}
		else // tutorial case
		{
			shouldSkipServer = true;
		}

		this.shouldSkipServer = shouldSkipServer;

        // The R16 controller handles both outcomes. Otherwise only a win triggers the victory
        // banner here; a loss waits for the server response.
        if (UIManager.Instance.DevR16_Active)
        {
            PostMatchPanelLoader.Instance.GetController<PostMatchController_r16>().Run(win, shouldSkipServer);
        }
        else
        {
            if (win)
            {
                PostMatchPanelLoader.Instance.GetController<PostMatchController>().TriggerVictoryBanner(win, WaitCallingPostMatchWhenSkipServerAfterWin);
            }
        }

        // A tutorial loss outside R16 opens the post-match screen at once, while a win opens it
        // from the banner callback.
        if (shouldSkipServer)
        {
            TutorialPVERewards(PlayerInfoScript.Instance.StateData.CurrentActiveQuest.ID);

            if (UIManager.Instance.DevR16_Active == false && !win)
            {
                PostMatchPanelLoader.Instance.GetController<PostMatchController>().ShowPostMatchScreen(win, null);
            }
        }
        else
        {
            LeagueData curLeague = PlayerInfoScript.Instance.StateData.CurrentActiveQuestLeague;
            league_id = (curLeague == null) ? league_id : curLeague.ID;

            //record our last known attained pve difficulty, independent of loosing or winning
            mPreBattleStarCount = -1;
            // Records the quest's star count at the current difficulty before the result is sent,
            // whether the match was won or lost.
            if (!PlayerInfoScript.Instance.StateData.IsPVP)
            {
                int curDifficulty = PlayerInfoScript.Instance.SaveData.PlayerData.GetGameDifficulty();
                WPPVEProgressionData curPVEData = PlayerInfoScript.Instance.SaveData.PVEProgressionData;
                QuestData curQuestData = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty(quest_id, curDifficulty);
                if (curQuestData != null)
                {
                    curPVEData.GetQuestStarCount(curDifficulty, curQuestData, out mPreBattleStarCount);
                }
            }

            ICWaitIndicator.Instance.ClearColorBG = true;

            // Fight card matches store opponent health. A win records every opponent wrestler as
            // defeated.
            if (WPGame.Instance.fightCardMode)
            {
                FightCardManager.Instance.UpdateOpponentHealth(oppHealths, league_id, quest_id);
              
                if(win)
                {
                    List<WrestlerItem> killedWrestlers = new List<WrestlerItem>();
                    
                    for (int iii = 0; iii < MisaFen.Singleton<WPGame>.Instance.OpponentPlayers.Length; iii++)
                    {
                        PlayerState player = MisaFen.Singleton<WPGame>.Instance.OpponentPlayers[iii];
                        if (player != null)
                        {
                            killedWrestlers.Add(player.Wrestler);
                        }
                    }
                
                    FightCardManager.Instance.RecordPlayerVictory(league_id, quest_id, killedWrestlers);
                }
            }

			int fourMatchCount = (int)Singleton<WPGame>.Instance.Teams[0].fourMatchCount;
			int fiveMatchCount = (int)Singleton<WPGame>.Instance.Teams[0].fiveMatchCount;

			// Moves the active wrestler to the front of both lists together so ids and damage stay
			// aligned: [A, B, C] with B active becomes [B, A, C].
			List<string> userWrestlerIDsSorted = new List<string>(userWrestlerIDs);
			List<int> userWrestlerHealthsSorted = new List<int>(userWrestlerHealths);
			PlayerState mainCharacter = WPGame.Instance.UserPlayers[WPGame.Instance.currentPlayerIndex];
			int mainCharacterIndex = userWrestlerIDs.IndexOf(mainCharacter.Wrestler.Form.ID);
			
			if(mainCharacterIndex >= 0)
			{
				string tempWrestlerID = userWrestlerIDsSorted[mainCharacterIndex];
				int tempWrestlerHealth = userWrestlerHealthsSorted[mainCharacterIndex];
				
				userWrestlerIDsSorted.RemoveAt(mainCharacterIndex);
				userWrestlerHealthsSorted.RemoveAt(mainCharacterIndex);
				
				userWrestlerIDsSorted.Insert(0, tempWrestlerID);
				userWrestlerHealthsSorted.Insert(0, tempWrestlerHealth); 
			}

            // send the end game message to the server
            string battleID = WPAnalyticsManager.Instance.GetStoredBattleID();
			TFServerOp op = Multiplayer.Multiplayer.EndMatch(MisaFen.Singleton<SessionManager>.Instance.theSession, game_mode, book_id, league_id, quest_id, win, destroyedLootGemCount, fourMatchCount, fiveMatchCount, userWrestlerIDsSorted.ToArray(), userWrestlerHealthsSorted.ToArray(), starCount, pinCount, pinnedCount, totalUserTalent, totalOppTalent, difficulty, oppHealths, oppWrestlerIDs, battleID );
			MisaFen.Singleton<ICMultiplayer>.Instance.BlockTillMessage( ICMPMessageType.END_MATCH, delegate(ICMPMessageType messageType)
			{
				ICMessageResponse response = MisaFen.Singleton<ICMultiplayer>.Instance.GetMessageResponse( messageType );
				// A negative error code shows a popup whose handler returns to the main menu.
				if( response.errorCode < 0 )
				{
					MisaFen.Singleton<SimplePopupController>.Instance.ShowMessage("MATCH END ERROR", PVEPrepScreenController.MatchStartError(response.errorCode, book_id, difficulty, league_id, quest_id), MatchEndErrorHandler, "RETURN", SimplePopupController.PopupPriority.ServerError);
				}
				else
				{
					if (!win)
					{
						// from growth and monetization timeline, lose banner must show up together with report
						isVictoryBannerDone = true;

						if (UIManager.Instance.DevR16_Active == false)
                        {
						    PostMatchPanelLoader.Instance.GetController<PostMatchController>().TriggerVictoryBanner(win);
                        }
					}

					if (MisaFen.Singleton<WPGame>.Instance.fightCardMode)
					{ 
						FightCard curFightCard = MisaFen.Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(league_id);
						int totalFightCardQuests = curFightCard.League.Quests.Count;
						// True only when this quest is the last quest in the fight card's league
						// and the match was won.
						bool isWonFightCard = ((quest_id == curFightCard.League.Quests[totalFightCardQuests - 1].ID) && win != false);

						if(!isWonFightCard)
						{
							 TFServerOp pveOp = Multiplayer.Multiplayer.GetPVEProgress( MisaFen.Singleton<SessionManager>.Instance.theSession );
							 MisaFen.Singleton<ICMultiplayer>.Instance.BlockTillMessage( ICMPMessageType.GET_PVE_PROGRESS, null, op );
							 pveOp.Execute();
						}
					}
				}
				return true;
			}, op );
			op.Execute();
        }
    }

    /// <summary>
    /// Sets the return location to the main menu and fades to black before loading the front-end
    /// scene through the active post-match controller.
    /// </summary>
    void MatchEndErrorHandler()
    {
        LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.MainMenu);

        if (UIManager.Instance.DevR16_Active)
        {
            ScreenFadeController.Instance.ShowBlackFade(PostMatchPanelLoader.Instance.GetController<PostMatchController_r16>().LoadFrontEndSceneAfterFade);
        }
        else
        {
            ScreenFadeController.Instance.ShowBlackFade(PostMatchPanelLoader.Instance.GetController<PostMatchController>().LoadFrontEndSceneAfterFade);
        }
    }

    /// <summary>
    /// Win-banner callback. Tutorial matches outside R16 open the post-match screen here, since no
    /// server response will do it.
    /// </summary>
    void WaitCallingPostMatchWhenSkipServerAfterWin()
    {
        isVictoryBannerDone = true;

        if (shouldSkipServer)
        {
            if (UIManager.Instance.DevR16_Active == false)
            {
                PostMatchPanelLoader.Instance.GetController<PostMatchController>().ShowPostMatchScreen(true, null);
            }
        }
    }

    public void ShowDamageText(int damageAmount, int playerIndex)
	{
		ShowDamageOrHealText(damageAmount, playerIndex);
	}

	/// <summary>
	/// Healing is passed on negated, so a heal of 30 becomes -30 for the indicator.
	/// </summary>
	public void ShowHealText(int healAmount, int playerIndex)
	{
		ShowDamageOrHealText(-healAmount, playerIndex);
	}

	public void ShowDamageOrHealText(int amount, int playerIndex)
	{
		ShowDamageIndicator(playerIndex, amount);
	}

	/// <summary>
	/// One queued banner. played marks that it has been shown and is waiting for its tween to
	/// finish before removal.
	/// </summary>
	class BannerQueueItem
	{
		public enum BannerType
		{
			ExtraTurn,
			WildCard,
		}

		public int playerIndex { get; private set; }
		public BannerType bannerType { get; private set; }
		public UITweenController tweenController { get; private set; }
		public int param { get; set; }
		public bool played { get; set; }

		public BannerQueueItem(int playerindex, BannerType bannertype, UITweenController tweencontroller, int prm = 0)
		{
			playerIndex = playerindex;
			bannerType = bannertype;
			tweenController = tweencontroller;
			param = prm;
		}
	}

	/// <summary>
	/// First-in, first-out. Each UpdateBannerQueue call either shows the head or removes it once
	/// its tween has stopped, so banners never overlap.
	/// </summary>
	List<BannerQueueItem> bannerQueue = new List<BannerQueueItem>();

	/// <summary>
	/// Displays the extra turn banner above screen
	/// </summary>
	/// <param name="playerIndex">Player index.</param>
	public void ShowExtraTurnBanner(int playerIndex, int extraTurnCount = 1)
	{
		// Queues the banner and tries to advance the queue at once, so an empty queue shows it
		// this frame.
		bannerQueue.Add(new BannerQueueItem(playerIndex, BannerQueueItem.BannerType.ExtraTurn, BattleMessagesController.Instance.GetExtraTurnTween(), extraTurnCount));
		UpdateBannerQueue();
	}

	/// <summary>
	/// Displays the wild card banner above screen
	/// </summary>
	/// <param name="playerIndex">Player index.</param>
	public void ShowWildCardBanner(int playerIndex)
	{
		bannerQueue.Add(new BannerQueueItem(playerIndex, BannerQueueItem.BannerType.WildCard, BattleMessagesController.Instance.GetWildCardTween()));
		UpdateBannerQueue();
	}

	/// <summary>
	/// Uses the current player to pick the label, not the player index stored in the queue item. A
	/// count of 1 reads "Extra Turn" and 3 reads "3 Extra Turns".
	/// </summary>
	void ShowBanner(BannerQueueItem.BannerType bannerType, int param)
	{
		int playerIndex = (WPGame.Instance.CurrentPlayer == WPGame.Instance.Players[0]) ? 0 : 1;
		switch (bannerType)
		{
			case BannerQueueItem.BannerType.ExtraTurn:
				BattleMessagesController.Instance.PlayExtraTurn();
				if (playerIndex < extraTurnLabels.Length && extraTurnLabels[playerIndex] != null)
				{
					extraTurnLabels[playerIndex].text = ((param == 1) ? string.Empty : param.ToString() + " ") + "Extra Turn" + ((param == 1) ? string.Empty : "s");
				}
				break;

			case BannerQueueItem.BannerType.WildCard:
				BattleMessagesController.Instance.PlayWildCard();
				break;
		}
		
	}

	void UpdateBannerQueue()
	{
		if (bannerQueue.Count > 0)
		{
			// A head item whose tween controller is null is removed on the next call after it is
			// shown.
			if (bannerQueue[0].played)
			{
				if (bannerQueue[0].tweenController == null || !bannerQueue[0].tweenController.AnyTweenPlaying())
				{
					bannerQueue.RemoveAt(0);
				}
			}
			else
			{
				bannerQueue[0].played = true;
				ShowBanner(bannerQueue[0].bannerType, bannerQueue[0].param);
			}
		}

	}

	/// <summary>
	/// A gem with a modifier first spawns that modifier's trigger FX; if any spawn, that replaces
	/// the normal match FX. Otherwise blasts and low-end devices spawn a prefab colored by the gem
	/// type's enum position. Everything else gets VFXManager's boost-level match FX, with the boost
	/// level reset first for destroys other than color matches.
	/// </summary>
	public void InstantiateGemMatchFX(PZGameGridCell gridCell, PZGameBlock.DestroyType destroyType)
	{
		if (gridCell != null && gridCell.block != null)
		{
			int modifierIndex;
			if (gridCell.block.GetGemModifier() != GemModifier.None)
			{
				// The modifier's enum position indexes GemModifierTriggerFXList.
				modifierIndex = Array.IndexOf(Enum.GetValues(typeof(GemModifier)), gridCell.block.GetGemModifier());
				if (!WPGame.Instance.disableFX && GemModifierTriggerFXList != null && GemModifierTriggerFXList.Length > modifierIndex && GemModifierTriggerFXList[modifierIndex] != null)
				{
					PZGameBoard board = PZGameBoard.Instance;

					bool foundVFX = false;
					GemModifierTriggerFXInfo gemModifierTriggerFX = GemModifierTriggerFXList[modifierIndex];
					{
						foreach (GemModifierTriggerFXPrefabInfo gemModifierPrefab in gemModifierTriggerFX.prefabs)
						{
							if (gemModifierPrefab != null && gemModifierPrefab.prefabs != null && gemModifierPrefab.prefabs.Length > 0)
							{
								GameObject prefab = null;
								// One prefab serves every color. Otherwise the gem type's enum
								// position picks the prefab, and out-of-range positions spawn
								// nothing.
								if (gemModifierPrefab.prefabs.Length == 1)
								{
									prefab = gemModifierPrefab.prefabs[0];
								}
								else
								{
									int gemIndex = Array.IndexOf(Enum.GetValues(typeof(GemType)), gridCell.block.gemType);
									if (gemIndex >= 0 && gemIndex < gemModifierPrefab.prefabs.Length)
									{
										prefab = gemModifierPrefab.prefabs[gemIndex];
									}
								}

								if (prefab != null)
								{
									// Prefabs on the board's layer are parented to the board so
									// they render with it. Others go under the particle canvas.
									Transform parent = ParticleCanvasController.Instance.transform;
									if (prefab.layer == board.gameObject.layer)
										parent = board.transform;

									GameObject vfxObj = ParticleCanvasController.Instance.SpawnVFX(prefab, parent);
									if (vfxObj != null)
									{
										foundVFX = true;

										vfxObj.transform.position = gridCell.transform.position;

										switch (gemModifierPrefab.placement)
										{
											case GemModifierTriggerFXPrefabInfo.PlacementType.OnGem:
											default:
												break;

											case GemModifierTriggerFXPrefabInfo.PlacementType.OnRow:
												vfxObj.transform.position = new Vector3(board.transform.position.x, vfxObj.transform.position.y, vfxObj.transform.position.z);
												break;

											case GemModifierTriggerFXPrefabInfo.PlacementType.OnColumn:
												vfxObj.transform.position = new Vector3(vfxObj.transform.position.x, board.transform.position.y, vfxObj.transform.position.z);
												break;

											// Columns decrease while rows increase to find one
											// end, and the reverse finds the other. On an 8x8
											// board, cell (3,2) gives ends (0,5) and (5,0), and
											// the FX sits at their midpoint.
											case GemModifierTriggerFXPrefabInfo.PlacementType.Diagonal1:
												int firstColumn = gridCell.gridColumn;
												int firstRow = gridCell.gridRow;
												while (firstColumn > 0 && firstRow < board.gridHeight - 1)
												{
													firstColumn--;
													firstRow++;
												}
												PZGameGridCell firstGridCell = board.GetGridCell(firstColumn, firstRow);

												int secondColumn = gridCell.gridColumn;
												int secondRow = gridCell.gridRow;
												while (secondColumn < board.gridWidth - 1 && secondRow > 0)
												{
													secondColumn++;
													secondRow--;
												}
												PZGameGridCell secondGridCell = board.GetGridCell(secondColumn, secondRow);

												vfxObj.transform.position =
													firstGridCell.transform.position + (
													(secondGridCell.transform.position - firstGridCell.transform.position)
													* 0.5f);

												break;

											// Both indices decrease to find one end and both
											// increase to find the other. On an 8x8 board, cell
											// (3,2) gives ends (1,0) and (7,6).
											case GemModifierTriggerFXPrefabInfo.PlacementType.Diagonal2:
												int firstColumn2 = gridCell.gridColumn;
												int firstRow2 = gridCell.gridRow;
												while (firstColumn2 > 0 && firstRow2 > 0)
												{
													firstColumn2--;
													firstRow2--;
												}
												PZGameGridCell firstGridCell2 = board.GetGridCell(firstColumn2, firstRow2);

												int secondColumn2 = gridCell.gridColumn;
												int secondRow2 = gridCell.gridRow;
												while (secondColumn2 < board.gridWidth - 1 && secondRow2 < board.gridHeight - 1)
												{
													secondColumn2++;
													secondRow2++;
												}
												PZGameGridCell secondGridCell2 = board.GetGridCell(secondColumn2, secondRow2);

												vfxObj.transform.position =
													firstGridCell2.transform.position + (
													(secondGridCell2.transform.position - firstGridCell2.transform.position)
													* 0.5f);

												break;
										}

										vfxObj.transform.localEulerAngles = gemModifierPrefab.eulerAngles;
									}
								}
							}
						}
					}

					if (foundVFX)
					{
						return;
					}
				}
			}

			// The variable now holds the gem type's enum position, used as the particle color
			// index.
			modifierIndex = Array.IndexOf(Enum.GetValues(typeof(GemType)), gridCell.block.gemType);
			{
                GameObject fxPrefab_Default = GemMatchFXPrefab;


                if (destroyType == PZGameBlock.DestroyType.Blast)
                {
                    fxPrefab_Default = BlastMatchFXPrefab;
                }

                // A missing blast prefab falls back to GemMatchFXPrefab. With FX disabled nothing
                // spawns on this path.
                if (mUseLowVFX || destroyType == PZGameBlock.DestroyType.Blast) //if we are on low end device, use the old VFX instance
                {
                    if (fxPrefab_Default == null)
                        fxPrefab_Default = GemMatchFXPrefab;
                    if (WPGame.Instance.disableFX)
                    {
                        fxPrefab_Default = null;
                    }
                    if (fxPrefab_Default != null)
                    {
                        GameObject vfxObj = ParticleCanvasController.Instance.SpawnVFX(fxPrefab_Default, null);
                        vfxObj.transform.position = gridCell.transform.position;
                        SetVFXColor(vfxObj, modifierIndex);
                    }
                }
                else
                {

                    GameObject vfxObj = null;

                    if( destroyType != PZGameBlock.DestroyType.ColorMatch )
                    {
                        VFXManager.Instance.SetBoostLevel(-1,-1);
                    }
					
					vfxObj = VFXManager.Instance.BoostLevelGemMatch(gridCell.block.gemType);
					vfxObj.transform.position = gridCell.transform.position;
				
                }
            }
		}
	}

	/// <summary>
	/// Counts of 0 or less show nothing. The tween index is the count minus one, clamped, so a
	/// count of 7 with 5 tweens uses index 4. The label is hidden for x1.
	/// </summary>
	public void ShowComboCounter(int playerIdx, int comboCount)
	{
		if (comboCount <= 0)
			return;

		int comboIndex = comboCount - 1;
		if (comboIndex > ComboCounters[playerIdx].tweenControllers.Length - 1)
		{
			comboIndex = ComboCounters[playerIdx].tweenControllers.Length - 1;
		}

		if (ComboCounters[playerIdx].tweenControllers[comboIndex] != null)
		{
			ComboCounters[playerIdx].tweenControllers[comboIndex].Play();
		}

		if (ComboCounters[playerIdx].label != null)
		{
			ComboCounters[playerIdx].label.gameObject.SetActive(comboCount > 1);    //don't show the x1 combo count
			ComboCounters[playerIdx].label.text = "x" + comboCount;
		}

		comboCounterShown[playerIdx] = true;
	}

	/// <summary>
	/// Plays the hide tween only if the counter was shown since the last hide.
	/// </summary>
	public void HideComboCounter(int playerIdx)
	{
		if (comboCounterShown[playerIdx])
		{
			comboCounterShown[playerIdx] = false;

			if (ComboCounters[playerIdx].hideTweenController != null)
			{
				ComboCounters[playerIdx].hideTweenController.Play();
			}
		}
	}

	public void HideComboCounters()
	{
		HideComboCounter(0);
		HideComboCounter(1);
	}

	/// <summary>
	/// The show tween plays only once until HideGemCounter resets the flag, but the label text
	/// updates on every call.
	/// </summary>
	public void ShowGemCounter(int playerIdx, int gemCount)
	{
		if (gemCount <= 0)
			return;

		if (!gemCounterShown[playerIdx])
		{
			int gemIndex = gemCount;
			if (gemIndex > GemCounters[playerIdx].tweenControllers.Length - 1)
			{
				gemIndex = GemCounters[playerIdx].tweenControllers.Length - 1;
			}

			if (GemCounters[playerIdx].tweenControllers[gemIndex] != null)
			{
				GemCounters[playerIdx].tweenControllers[gemIndex].Play();
			}

			gemCounterShown[playerIdx] = true;
		}

		if (GemCounters[playerIdx].label != null)
		{
			GemCounters[playerIdx].label.gameObject.SetActive(gemCount >= 0);
			GemCounters[playerIdx].label.text = gemCount.ToString();
		}
	}

	public void HideGemCounter(int playerIdx)
	{
		if (gemCounterShown[playerIdx])
		{
			gemCounterShown[playerIdx] = false;

			if (GemCounters[playerIdx].hideTweenController != null)
			{
				GemCounters[playerIdx].hideTweenController.Play();
			}
		}
	}

	public void HideGemCounters()
	{
		HideGemCounter(0);
		HideGemCounter(1);
	}

	/// <summary>
	/// Flies a particle from a start point to any transform using the shared MoveFlyFX path, in
	/// effects-only mode with a fill of 0 and no gem match, then calls the completion callback. It
	/// returns false, spawning nothing, when there is no prefab or target, so callers only count
	/// launches that happened.
	/// </summary>
	public bool GenericFlyFX(PlayerState player, Vector3 startPos, Transform target, GemType matchGemType, Action<PlayerState, object, Transform> doneCallback = null, object doneCallbackParam = null, GameObject flyFxPrefab = null)
	{
		if (flyFxPrefab == null)
		{
			flyFxPrefab = FlyFxPrefab;
		}

		if (flyFxPrefab != null && target != null)
		{
			List<GameObject> flyObjects = new List<GameObject>();
			GameObject flyObj = ParticleCanvasController.Instance.SpawnVFX(flyFxPrefab, null);
			flyObj.transform.position = startPos;
			flyObjects.Add(flyObj);
			SetGemColor(flyObj, matchGemType);
			StartCoroutine(MoveFlyFX(flyObj, null, matchGemType, target, true, startPos, flyObjects, 0, 0, null, 0, doneCallback, doneCallbackParam));
			return true;
		}
		return false;
	}


	//----------------------------------
	// ABILITIES
	//----------------------------------
	HUDCommonAbilitiesController GetAbilitiesController(PlayerType player)
	{
		// Every player type other than User maps to the opponent controller. Both are null until
		// PopulateHoloHUD creates them.
		HUDCommonAbilitiesController controller = (player == PlayerType.User) ?
			PlayerAbilitiesController : OppAbilitiesController;

		return controller;
	}

	public void ShowAbilityController(bool show, PlayerType player)
	{
		HUDCommonAbilitiesController controller = GetAbilitiesController(player);
		if (show)
		{
			controller.Show();
		}
		else
		{
			controller.Hide();
		}
	}

	public void ExpandAbilityController(bool expand, PlayerType player, bool animate = true)
	{
		HUDCommonAbilitiesController controller = GetAbilitiesController(player);
		controller.Expand(expand, animate);
	}


	//----------------------------------
	// TEAMS
	//----------------------------------
	public HUDCommonTeamController GetTeamController(PlayerType player)
	{
		// Returns null for a side with one wrestler, since no team controller is created for it.
		HUDCommonTeamController controller = (player == PlayerType.User) ?
			PlayerTeamController : OppTeamController;

		return controller;
	}

	public void ShowTeamController(bool show, PlayerType player)
	{
		HUDCommonTeamController controller = GetTeamController(player);
		if (controller == null)
			return;

		if (show)
		{
			controller.Show();
		}
		else
		{
			controller.Hide(true);
		}
	}

	public void ShowCharacterDecorators(bool show)
	{
		List<HeroPortraitScript> allScripts = new List<HeroPortraitScript>(UserHeroPortraits);
		allScripts.AddRange(OppHeroPortraits);
		foreach (HeroPortraitScript script in allScripts)
		{
			if (script == null)
				continue;

			if (show)
			{
				script.ShowHiddenDecorators();
			}
			else
			{
				script.HideVisibleDecorators();
			}
		}
	}

	/// <summary>
	/// While the user is pinned or in submission only the defensive abilities expand, and showing
	/// stops there. Hiding goes on to collapse the ability controller, hide both team controllers
	/// and decorators, and close the flyouts.
	/// </summary>
	public void ShowPlayersTurnHUD(bool show)
	{
		PlayerState player = WPGame.Instance.Players[0];
		if (player.pinned || player.inSubmission)
		{
			PlayerAbilitiesController.ExpandDefensive(show, true, false);
			if (show) return;
		}

		ExpandAbilityController(show, PlayerType.User);
		ShowTeamController(show, PlayerType.User);
		ShowTeamController(show, PlayerType.Opponent);
		ShowCharacterDecorators(show);

		if (!show)
		{
			HideHoloHUDFlyouts();
		}
	}

	HUDPlayerAbilityHelpScript playerAbilityHelpScript;
	HUDEnemyAbilityFlyoutScript enemyAbilityHelpScript;

	/// <summary>
	/// Drops each reference after hiding it, so the next help click creates a fresh flyout.
	/// </summary>
	public void HideHoloHUDFlyouts()
	{
		PlayerAbilitiesController.CloseFlyouts();
		if (OppTeamController != null)
		{
			OppTeamController.CloseFlyout();
		}

		if( playerAbilityHelpScript != null )
		{
			playerAbilityHelpScript.Hide();
			playerAbilityHelpScript = null;
		}

		if( enemyAbilityHelpScript != null )
		{
			enemyAbilityHelpScript.Hide();
			enemyAbilityHelpScript = null;
		}

		if( CharInfoScript != null )
		{
			CharInfoScript.HideAndDestroy();
			CharInfoScript = null;
		}
	}
	/// <summary>
	/// Ignored once the match is over. Showing help also hides the power-move banner.
	/// </summary>
	public void ShowAbilityHelp(string title, string message, int selectCount, System.Action confirmedCallback, bool selectColumns = false, bool selectRows = false, bool selectArea = false)
	{
        if (WPGame.Instance.isMatchOver)
        {
            return;
        }

		if (abilityHelp != null)
		{
			abilityHelpShown = true;
			abilityHelp.Show( title, message, selectCount, confirmedCallback, selectColumns, selectRows, selectArea );
			BattleMessagesController.Instance.HideBannerPowerMove();
		}
	}

	public void HideAbilityHelp()
	{
		if (abilityHelp != null)
		{
			abilityHelpShown = false;
			abilityHelp.Hide();
		}
	}

	/// <summary>
	/// Hides the opponent's abilities and marks its portrait as deploying, sets the game to Idle,
	/// and calls the callback immediately.
	/// </summary>
	public void StartOpponentSwitch(EventDelegate.Callback hideDoneCallback)
	{
		ActiveEnemyPortrait.ShowDeploying(true);
		OppAbilitiesController.Expand(false, false);
		OppAbilitiesController.Hide();

		WPGame.Instance.SetGameState(GameState.Idle);

		if (hideDoneCallback != null)
		{
			hideDoneCallback();
		}
	}

	public void FinishOpponentSwitch()
	{
		ActiveEnemyPortrait.ShowDeploying(false);
		OppAbilitiesController.Show();
		OppAbilitiesController.Expand(false, false);

	}

	/// <summary>
	/// Orders opponents as the current one, then remaining active ones, then eliminated ones, and
	/// re-initialises portraits in that order. The slot index advances only when a slot holds a
	/// portrait, so an empty slot receives no later players.
	/// </summary>
	public void SetupOpponentPortraits()
	{
		WPGame game = WPGame.Instance;

		PlayerState current = game.OpponentPlayers[game.currentOpponentIndex];
		List<PlayerState> sortedPlayers = new List<PlayerState>
		{
			current
		};
		sortedPlayers.AddRange(game.OpponentPlayers.FindAll(p => (!p.Eliminated && p != current)));
		sortedPlayers.AddRange(game.OpponentPlayers.FindAll(p=>(p.Eliminated && p != current)));

		int opp_player_index = 0;
		foreach (PlayerState p in sortedPlayers)
		{
			HeroPortraitScript script = OppHeroPortraits[opp_player_index];
			if (script != null)
			{
				script.OnCloseSuperstarInfo();
				script.Init((int)p.allPlayersIndex,
								!(opp_player_index == 0),
								HeroPortraitScript.UseType.general);
				script.gameObject.SetActive(true);

				++opp_player_index;
			}
		}

		UpdateOpponentSwitchCounter();
	}

	/// <summary>
	/// Closes every portrait's superstar info. With disablePopup true it also disables further
	/// popups on them.
	/// </summary>
	public void CloseAllSSInfoPopup(bool disablePopup = false)
	{
		List<HeroPortraitScript> allScripts = new List<HeroPortraitScript>();
		allScripts.AddRange(UserHeroPortraits);
		allScripts.AddRange(OppHeroPortraits);
		foreach (HeroPortraitScript script in allScripts)
		{
			if (script != null)
			{
				if (disablePopup)
				{
					script.isSSInfoPopupDisabled = true;
				}

				script.OnCloseSuperstarInfo();
			}
		}

	}

	/// <summary>
	/// A teammate counts as available only when the switch counter is 0 or less and the game
	/// reports one. The over or start tween plays only when availability changes. Partner portraits
	/// that are not eliminated show the cooldown while no teammate is available.
	/// </summary>
	public void UpdateOpponentSwitchCounter()
	{
		WPGame game = WPGame.Instance;
		bool hasAvailableTeammate = game.hasAvailableTeammate(PlayerType.Opponent.IntValue);
		int opponentSwitchCounter = game.opponentSwitchCounter;

		if (OppCDTurnsText != null)
		{
			OppCDTurnsText.text = opponentSwitchCounter.ToString();
		}

		bool teammateAvailable = (opponentSwitchCounter > 0) ? false : hasAvailableTeammate;
		if (opponentPartnerReadyShown != teammateAvailable)
		{
			opponentPartnerReadyShown = teammateAvailable;
			if (teammateAvailable)
			{
				if (OppCDOverTween != null)
				{
					OppCDOverTween.Play();
				}
			}
			else
			{
				if (OppCDStartTween != null)
				{
					OppCDStartTween.Play();
				}
			}
		}

		foreach (HeroPortraitScript script in OppHeroPortraits)
		{
			if (script != null)
			{
				script.ShowCooldown(!teammateAvailable && script.isPartner && !script.isEliminated, opponentSwitchCounter);
			}
		}
	}

	/// <summary>
	/// Like the opponent switch, but also hides the team controller and the character choice prompt
	/// before calling back.
	/// </summary>
	public void StartPlayerSwitch(EventDelegate.Callback hideDoneCallback)
	{
		ActivePlayerPortrait.ShowDeploying(true);
		PlayerTeamController.Hide(true);
		PlayerAbilitiesController.Expand(false, false);
		PlayerAbilitiesController.Hide();

		WPGame.Instance.SetGameState(GameState.Idle);

		Singleton<BattleHudController>.Instance.PlayerTeamController.ShowCharacterChoicePrompt(false);

		if (hideDoneCallback != null)
		{
			hideDoneCallback();
		}
	}

	public void FinishPlayerSwitch()
	{
		TutorialController.Instance.StartTutorialIfPrevStateComplete("Fight3_Tagged1");
		TutorialController.Instance.StartTutorialIfPrevStateComplete("Fight3_Tagged2");
		ActivePlayerPortrait.ShowDeploying(false);
		PlayerTeamController.Show();
		PlayerAbilitiesController.Show();
		PlayerAbilitiesController.Expand(false, false);
	}

	/// <summary>
	/// Same ordering as SetupOpponentPortraits, followed by a team health bar refresh and the user
	/// switch counter.
	/// </summary>
	public void SetupPlayerPortraits()
	{
		WPGame game = WPGame.Instance;

		PlayerState current = game.UserPlayers[game.currentPlayerIndex];
		List<PlayerState> sortedPlayers = new List<PlayerState>
		{
			current
		};
		sortedPlayers.AddRange(game.UserPlayers.FindAll(p => (!p.Eliminated && p != current)));
		sortedPlayers.AddRange(game.UserPlayers.FindAll(p => (p.Eliminated && p != current)));

		int user_player_index = 0;
		foreach (PlayerState p in sortedPlayers)
		{
			HeroPortraitScript script = UserHeroPortraits[user_player_index];
			if (script != null)
			{
				script.OnCloseSuperstarInfo();
				script.Init((int)p.allPlayersIndex,
								!(user_player_index == 0),
								HeroPortraitScript.UseType.general);
				script.gameObject.SetActive(true);
				++user_player_index;
			}
		}
		Singleton<BattleHudController>.Instance.UpdateTeamHealthBar(true);
		UpdatePlayerSwitchCounter();
	}

	/// <summary>
	/// Eliminates the player and refreshes their health display.
	/// </summary>
	public void EliminateCharacter(int playerIndex)
	{
		PlayerState player = WPGame.Instance.Players[playerIndex];
		player.Eliminate();
		UpdateHealthBar(playerIndex);
	}

	/// <summary>
	/// The user version also plays TagReadySound through this object's AudioSource when a teammate
	/// becomes available.
	/// </summary>
	public void UpdatePlayerSwitchCounter()
	{
		WPGame game = WPGame.Instance;
		bool hasAvailableTeammate = WPGame.Instance.hasAvailableTeammate(PlayerType.User.IntValue);
		int playerSwitchCounter = game.playerSwitchCounter;

		if (PlayerCDTurnsText != null)
		{
			PlayerCDTurnsText.text = playerSwitchCounter.ToString();
		}

		bool teammateAvailable = (playerSwitchCounter > 0) ? false : hasAvailableTeammate;
		if (playerPartnerReadyShown != teammateAvailable)
		{
			playerPartnerReadyShown = teammateAvailable;
			if (teammateAvailable)
			{
				if (PlayerCDOverTween != null)
				{
					PlayerCDOverTween.Play();
				}

				GetComponent<AudioSource>().PlayOneShot(TagReadySound);
			}
			else
			{
				if (PlayerCDStartTween != null)
				{
					PlayerCDStartTween.Play();
				}
			}
		}

		foreach (HeroPortraitScript script in UserHeroPortraits)
		{
			if (script != null)
			{
				script.ShowCooldown(!teammateAvailable && script.isPartner && !script.isEliminated, playerSwitchCounter);
			}
		}
	}

	/// <summary>
	/// Negative overrides fall back to the player's HP and MaxHP. In health-bar mode the portrait
	/// is critical when the displayed HP is 0 or less and the player isn't eliminated and the match
	/// isn't over; its broken icon hides while the player is pinned. The critical tweens toggle on
	/// HP reaching or leaving exactly 0, per player index. The user's index also refreshes the team
	/// bar.
	/// </summary>
	public void UpdateHealthBar(int playerIndex, int hpOverride = -1, int maxhpOverride = -1, bool showCritical = true, bool animate = true)
	{
		WPGame game = WPGame.Instance;
		PlayerState player = game.Players[playerIndex];

		int curHPDisplay = (hpOverride < 0) ? (int)player.HP : hpOverride;
		if (WPGame.Instance.IsUsingHealthBars())
		{
			HeroPortraitScript script = GetHeroPortraitFromTeamIndex(playerIndex);

			int maxHP = (maxhpOverride < 0) ? (int)player.MaxHP : maxhpOverride;
			script.SetHealth(curHPDisplay, maxHP, animate);
			bool showBrokenIcon = (player.pinned || player.inSubmission || PinMeter.Instance.IsPlayerPinned(playerIndex));
			script.ShowCritical(
				curHPDisplay <= 0 && !player.Eliminated && !game.isMatchOver,
				!showBrokenIcon);
			script.UpdateEliminationDisplay();
		}

        bool isCritical = (curHPDisplay == 0);
        if (showCritical &&
			playerIndex >= 0 && playerIndex < healthCriticalShown.Length &&
			isCritical != healthCriticalShown[playerIndex])
		{
			healthCriticalShown[playerIndex] = isCritical;
			if (healthCriticalShown[playerIndex])
			{
				if (playerIndex < showHealthCriticalTweens.Length && showHealthCriticalTweens[playerIndex] != null)
				{
					showHealthCriticalTweens[playerIndex].Play();
				}
			}
			else
			{
				if (playerIndex < hideHealthCriticalTweens.Length && hideHealthCriticalTweens[playerIndex] != null)
				{
					hideHealthCriticalTweens[playerIndex].Play();
				}
			}
		}

		if( playerIndex == PlayerType.User.IntValue )
		{
			UpdateTeamHealthBar(animate);
		}
	}

	/// <summary>
	/// Averages the health percentage over the user portraits that exist: 1.0, 0.5 and 0 give 0.5.
	/// </summary>
	public void UpdateTeamHealthBar(bool animate = true)
	{
		float totalTeamHp = 0.0f;
		int count = 0;
		foreach (HeroPortraitScript script in UserHeroPortraits)
		{
			if (script != null)
			{
				totalTeamHp += script.GetHealthPercentage();
				count++;
			}
		}

		float teamHp = (totalTeamHp / count);

		teamHealthBar.SetHealth(teamHp, animate);
	}

	/// <summary>
	/// Greyscale camera for CriticalShowLength seconds.
	/// </summary>
	public IEnumerator ShowCriticalIntro(PlayerType player)
	{
		WrestlerFightCamera.Instance.ApplyGreyScale(true);

		yield return new WaitForSeconds(CriticalShowLength);

		WrestlerFightCamera.Instance.ApplyGreyScale(false);
	}

	//----------------------------------
	// PINNING
	//----------------------------------
	public Image refereeKickoutImage;
	public Sprite refereeKickoutSprite1;
	public Sprite refereeKickoutSprite2;

	public AudioClip[] pinCountSounds;

	/// <summary>
	/// The first sprite shows while the pin counter is above 0, the second once it reaches 0.
	/// </summary>
	public void SetupRefereeKickoutImage(PlayerState player)
	{
		if (refereeKickoutImage != null && player != null)
			refereeKickoutImage.sprite = player.pinnedCounter > 0 ? refereeKickoutSprite1 : refereeKickoutSprite2;
	}

	/// <summary>
	/// Shows the submission message unless the submitted player's HP is at or below 0. If the
	/// deferred ability is a submission, its animation plays with the submission finish callback
	/// and the deferred slot is cleared.
	/// </summary>
	public void OnStartSubmission()
	{
		PlayerState player = WPGame.Instance.Players.Find(p => p.inSubmission);

		if(player == null || player.HP > 0)
		{
			ShowSubmissionMessage(true);			
		}
		
		if (animationAbility != null && animationAbility.IsSubmission())
		{
			playingAnimation = true;
			WrestlerFightController.Instance.SetAnimSequenceFinishCallback(SubmissionAnimDoneCallback);
			AnimTriggerInfo info = new AnimTriggerInfo(animationAbility);
			TriggerWrestlerAnim(info);
			animationAbility = null;
		}
	}

	public void OnBreakSubmission()
	{
		ShowSubmissionMessage(false);
	}

	bool isShowingSubmissionMessage;
	/// <summary>
	/// Guarded by the current state, so repeated calls with the same value play no tween.
	/// </summary>
	public void ShowSubmissionMessage(bool show)
	{
		if (isShowingSubmissionMessage == show)
			return;

		isShowingSubmissionMessage = show;

		if (show)
		{
			if (showSubmissionMessageTween != null)
			{
				showSubmissionMessageTween.Play();
			}
		}
		else
		{
			if (hideSubmissionMessageTween != null)
			{
				hideSubmissionMessageTween.Play();
			}
		}
	}

	/// <summary>
	/// The title comes from the gem's modifier when it is visible to the block's owner, else from
	/// the gem data. The body joins the damage string, the gem description and the modifier's
	/// effect on the current player or the other side, scaled by the placing ability's level
	/// growth. The first show lowers the mixer's music and sfx low-pass cutoffs and plays a sound.
	/// </summary>
	public void ShowGemInfo(PZGameGridCell gc)
	{
		if (gc != null && gc.block != null)
		{
			GemData gemData = null;
			if (gc.block.gemType != GemType.None)
			{
				gemData = DataManager<GemDataManager, GemData>.Instance.GetDataByGemType(gc.block.gemType);
			}
			GemModifierData gemModifierData = gc.block.GetGemModifierData();
			if (gemModifierData != null && GemModifierDataManager.IsGemModifierVisible(gemModifierData.gemModifier, gc.block.ownerPlayerIndex))
			{
				MisaFen.Singleton<AbilityHelp>.Instance.SetGemInfoTitle(LORNETIALocalization.Get(gemModifierData.DisplayName));
			}
			else if (gemData != null)
			{
				MisaFen.Singleton<AbilityHelp>.Instance.SetGemInfoTitle(LORNETIALocalization.Get(gemData.DisplayName));
			}

			PlayerState player = WPGame.Instance.CurrentPlayer;
			string text = string.Empty;
			text += LORNETIALocalization.Get("!!DAMAGE_FOR_GEM_DESC") + gc.block.GetDamageString(player);
			
			string gemDescription = (gemData != null) ? gemData.Description : null;

			// add gem description from STAT_GEMTYPE
			if (!string.IsNullOrEmpty(gemDescription))
			{
				text += "\n\n" + gemDescription;
			}
			
			
			if (gemModifierData != null && GemModifierDataManager.IsGemModifierVisible(gemModifierData.gemModifier, gc.block.ownerPlayerIndex))
			{
				// Effects on self are checked first. Only if the modifier doesn't affect the
				// current player is the other side, index 0 or 1, checked.
				if (gemModifierData.AffectsPlayer(player.Type.IntValue, gc.block.ownerPlayerIndex))
				{
					// add gem description for ability effect on self
					if (!string.IsNullOrEmpty(gemModifierData.Description_AffectsSelf))
					{
						text += "\n\n" + gemModifierData.GetParsedDescription_AffectsSelf(gc.block, (gc.block.gemModifierAbilityState != null && gc.block.gemModifierAbilityState.Item != null) ? gc.block.gemModifierAbilityState.Item.LevelGrowth : 0);
					}
				}
				else if (gemModifierData.AffectsPlayer((player.Type.IntValue != 0) ? 0 : 1, gc.block.ownerPlayerIndex))
				{
					// add gem description for ability effect on opponent
					if (!string.IsNullOrEmpty(gemModifierData.Description_AffectsOpponent))
					{
						text += "\n\n" + gemModifierData.GetParsedDescription_AffectsOpponent(gc.block, (gc.block.gemModifierAbilityState != null && gc.block.gemModifierAbilityState.Item != null) ? gc.block.gemModifierAbilityState.Item.LevelGrowth : 0);
					}
				}
			}
			MisaFen.Singleton<AbilityHelp>.Instance.SetGemInfoDesc(text);

			if (!gemInfoShown)
			{
				gemInfoShown = true;
				masterMixer.SetFloat("musicLPF", 5500);
				masterMixer.SetFloat("sfxLPF", 4500);
				GetComponent<AudioSource>().PlayOneShot(GemInfoShowSound);
				MisaFen.Singleton<AbilityHelp>.Instance.ShowGemInfo(true);
			}

			if (abilityHelp != null)
			{
				abilityHelp.ShowConfirmButton(true, true);
				abilityHelp.ShowClearButton(false);
				abilityHelp.ShowTally(false, 0);
			}
		}
	}

	/// <summary>
	/// Restores the low-pass cutoffs and plays the hide sound, only if the info was shown.
	/// </summary>
	public void HideGemInfo()
	{
		if (gemInfoShown)
		{
			gemInfoShown = false;
			masterMixer.SetFloat("musicLPF", 22000);
			masterMixer.SetFloat("sfxLPF", 16755);
			GetComponent<AudioSource>().PlayOneShot(GemInfoHideSound);
			MisaFen.Singleton<AbilityHelp>.Instance.ShowGemInfo(false);
		}
	}

	/// <summary>
	/// Searches user then opponent portraits for the one bound to this player index, returning null
	/// when none matches.
	/// </summary>
	public HeroPortraitScript GetHeroPortrait(int allPlayersIndex)
	{
		List<HeroPortraitScript> allScripts = new List<HeroPortraitScript>(UserHeroPortraits);
		allScripts.AddRange(OppHeroPortraits);
		foreach (HeroPortraitScript script in allScripts)
		{
			if (script != null && script.allPlayersIndex == allPlayersIndex)
			{
				return script;
			}
		}
		return null;
	}

	/// <summary>
	/// Translates a Players index (0 or 1) into the player's all-players index before the search.
	/// </summary>
	public HeroPortraitScript GetHeroPortraitFromTeamIndex(int teamIndex)
	{
		int playerIndex = (int)Singleton<WPGame>.Instance.Players[teamIndex].allPlayersIndex;
		return GetHeroPortrait(playerIndex);
	}

	public void ShowReshuffleMessage()
	{
		BattleMessagesController.Instance.PlayReshuffle();
	}

	public void EndHidePinnedIconTween()
	{
		if (hidePinnedIconTween != null && hidePinnedIconTween.AnyTweenPlaying())
		{
			hidePinnedIconTween.End();
		}
	}

	//----------------------------------
	// Damage Indicator FX
	//----------------------------------
	void ShowDamageIndicator(int playerIndex, int damage)
	{
		// Creates a new indicator per call and parents it to that player's anchor, keeping its
		// local layout, when the index has a valid anchor. It then sets it up and applies the fast
		// UI shader.
		if (WrestlerDamageIndicatorPrefab != null)
		{
			DamageIndicator indicator = UnityEngine.Object.Instantiate(WrestlerDamageIndicatorPrefab);
			if (indicator != null)
			{
				if (playerIndex >= 0 && playerIndex < WrestlerDamageIndicatorParents.Length && WrestlerDamageIndicatorParents[playerIndex] != null)
				{
					indicator.transform.SetParent(WrestlerDamageIndicatorParents[playerIndex], false);
				}
				indicator.Setup(playerIndex, damage);
				LORNETIAResourceManager.ApplyFastUIShaderToChildren(indicator.gameObject);
			}
		}
	}


	//----------------------------------
	// Other Sound
	//----------------------------------
	public float musicFilter;
	public float sfxFilter;
	public float musicLevel;

	public AudioClip GemInfoShowSound;
	public AudioClip GemInfoHideSound;
	public AudioClip TagReadySound;
	public AudioClip LootFlySound;

	/// <summary>
	/// Exposes the musicLPF and sfxLPF parameters used by the filter setters and the gem info show
	/// and hide.
	/// </summary>
	public AudioMixer masterMixer;

	public void SetMusicFilter(float musicFilter)
	{
		masterMixer.SetFloat("musicLPF", musicFilter);
	}

	public void SetSFXFilter(float sfxFilter)
	{
		masterMixer.SetFloat("sfxLPF", sfxFilter);
	}

	//----------------------------------
	// UI Flow
	//----------------------------------
	private void OnBackButton()
	{
		// Back is ignored during loading, intro, entrance, waiting, defeat, victory and retry
		// states. Every other state opens the pause menu.
		GameState curState = WPGame.Instance.GetCurrentGameState();
		switch (curState)
		{

			case GameState.LoadingData:
			case GameState.LoadingLevel:
			case GameState.WaitForLevelLoad:
			case GameState.Intro:
			case GameState.WrestlerEntrance:
			case GameState.WrestlerEntranceWaiting:
			case GameState.WaitForIntro:
			case GameState.Waiting:
			case GameState.P1Defeated:
			case GameState.P1Defeated_WaitFor3Count:
			case GameState.P2Defeated:
			case GameState.P2Defeated_WaitFor3Count:
			case GameState.P1Victory:
			case GameState.P2Victory:
			case GameState.WaitForRetry:
				break;

			default:
				if (BattlePauseController.HasInstance)
				{
					BattlePauseController.Instance.ShowPauseMenu();
				}
				break;
		}
	}

	public void SetupPortraits()
	{
		SetupPlayerPortraits();
		SetupOpponentPortraits();
	}

	public void OnClickPortrait()
	{
		if (!TutorialController.Instance.IsFTUEComplete())
		{
			return;
		}
	}

	public void OnClickInactiveTeam(int player)
	{
		DeployPopupController.ShowDeployPopup((PlayerType)player, false);
		HideGemInfo();
	}

	/// <summary>
	/// Stores the slot so TriggerActiveAbilitySequence uses it, then forwards the click.
	/// </summary>
	public void OnClickAbility(int slot)
	{
		mSelectedSlot = slot;
		PlayerAbilitiesController.OnClickAbility(slot);
	}

	/// <summary>
	/// Each click instantiates a fresh flyout under the side's spawn target and keeps its script so
	/// HideHoloHUDFlyouts can hide it. The enemy version shows the current opponent.
	/// </summary>
	public void OnClickAbilityHelp(int player)
	{
		string prefab_name = player == (int)PlayerType.User ? HUDPlayerAbilityHelpScript.PREFAB_NAME : HUDEnemyAbilityFlyoutScript.PREFAB_NAME;
		Transform parent = player == (int)PlayerType.User ? PlayerAbilityHelpSpawnTarget : EnemyAbilityHelpSpawnTarget;
		GameObject prefab = UIPrefabs.GetPrefab(prefab_name);
		GameObject go = GameObject.Instantiate(prefab, parent);
		if (player == (int)PlayerType.User)
		{
			HUDPlayerAbilityHelpScript script = go.GetComponent<HUDPlayerAbilityHelpScript>();
			script.Show();
			playerAbilityHelpScript = script;
		}
		else
		{
			HUDEnemyAbilityFlyoutScript script = go.GetComponent<HUDEnemyAbilityFlyoutScript>();
			WPGame game = WPGame.Instance;
			script.Populate(game.OpponentPlayers[game.currentOpponentIndex]);
			script.Show();
			enemyAbilityHelpScript = script;
		}
	}

	public bool IsHealthBarBusy()
	{
		return teamHealthBar.IsBusy();
	}

    /// <summary>
    /// Returns the next free loot icon index, or -1 once the maximum is reached. With a maximum of
    /// 5 and 5 claimed it returns -1. Callers claim the index with
    /// IncrementHealthCountdownLootIconCount.
    /// </summary>
    public int GetNextHealthCountdownLootIconIndex()
    {
        int lootIconMaxCount = WPGame.GetHealthCountdownMaxLootGemCount();
        if (healthCountdownLootIconCount >= lootIconMaxCount)
        {
            return -1;
        }
        return healthCountdownLootIconCount;
    }

    public void IncrementHealthCountdownLootIconCount()
    {
        ++healthCountdownLootIconCount;
    }

	/// <summary>
	/// Flies a particle from the source's centre to the chosen loot icon and stores the attacker on
	/// the icon. A launch that starts raises launchedCount, and the done callback reveals the icon
	/// for that owner.
	/// </summary>
	public void LaunchFXForLootIcon(Transform source, int targetIdx, PlayerState attacker)
	{
		if (source != null && 
			targetIdx >= 0 && targetIdx < healthCountdownLootIcons.Count)
		{
			HealthBarNotchIcon target = healthCountdownLootIcons[targetIdx];
			if (target != null)
			{
				Vector3 sourcePos;
				RectTransform sourceTransform = source as RectTransform;
				LORNETIASoundPlayer.Instance.PlayOneShot(LootFlySound);
				if (sourceTransform != null)
				{
					sourcePos = sourceTransform.TransformPoint(sourceTransform.rect.center);
				}
				else
				{
					sourcePos = source.transform.position;
				}
				target.owner = attacker;
				if (GenericFlyFX(attacker, sourcePos, target.transform, GemType.None, LaunchFXDoneCallback, target, healthCountdownFxPrefab))
				{
					launchedCount++;
				}
			}
		}
	}

	private void LaunchFXDoneCallback(PlayerState player, object param, Transform target)
	{
		launchedCount--;
		HealthBarNotchIcon icon = (HealthBarNotchIcon)param;
		if (icon != null)
		{
			icon.Init(true, false, false, false, icon.owner);
		}

	}

	/// <summary>
	/// Shared by icon launches and board launches. Each started fly adds one and each done callback
	/// removes one.
	/// </summary>
	int launchedCount;
	public bool IsLaunchFXDone()
	{
		return (launchedCount <= 0);
	}

	public void StartSpawnLootGems()
	{
	}

	/// <summary>
	/// While the delay runs it only counts down. After that it moves through claimed icons until
	/// one can fly: it hides the icon, flies from it to a chosen board cell and sets a 0.1 s delay,
	/// so at most one launches per call. Icons with no free cell are passed over. It returns true
	/// while particles are still in flight.
	/// </summary>
	public bool UpdateSpawnLootGems()
	{
		if (healthCountdownDelay > 0.0f)
		{
			healthCountdownDelay -= Time.deltaTime;
			return true;
		}

		while (healthCountdownLootIconIndex < healthCountdownLootIconCount)
		{
			int targetIndex = healthCountdownLootIconIndex;
			++healthCountdownLootIconIndex;

			if (targetIndex < healthCountdownLootIcons.Count)
			{
				HealthBarNotchIcon target = healthCountdownLootIcons[targetIndex];
				if (target != null)
				{
					PlayerState player = target.owner;
					target.Hide();
					PZGameGridCell gridCell = Singleton<WPGame>.Instance.ChooseHealthCountdownLootGem();
					LORNETIASoundPlayer.Instance.PlayOneShot(LootFlySound);
					if (gridCell != null)
					{
						if (GenericFlyFX(player, target.transform.position, gridCell.transform, GemType.None, FlyFXDoneCallback,
								gridCell, healthCountdownFxPrefab))
						{
							launchedCount++;
						}
						healthCountdownDelay = 0.1f;
						break;
					}
				}
			}
		}
		return (launchedCount > 0);
	}

	/// <summary>
	/// A particle landing on a cell turns its gem into a Loot gem and plays match FX with no
	/// destroy type.
	/// </summary>
	private void FlyFXDoneCallback(PlayerState player, object param, Transform target)
	{
		launchedCount--;
		PZGameGridCell gridCell = param as PZGameGridCell;
		if (gridCell != null)
		{
			gridCell.block.ChangeGemType(GemType.Loot);
			InstantiateGemMatchFX(gridCell, PZGameBlock.DestroyType.None);
		}
	}

	/// <summary>
	/// Damage is passed on negated. ShowDamage(cell, 40) shows "40" in red.
	/// </summary>
	public void ShowDamage(PZGameGridCell gridCell, int damage)
	{
		ShowDamageOrHeal(gridCell, -damage);
	}

	public void ShowHeal(PZGameGridCell gridCell, int heal)
	{
		ShowDamageOrHeal(gridCell, heal);
	}

	/// <summary>
	/// Each call creates a new indicator under the cell's parent, named by prefab plus heal or
	/// damage. It shows the absolute value, green for a positive heal and red otherwise.
	/// </summary>
	private void ShowDamageOrHeal(PZGameGridCell gridCell, int damageOrHeal)
	{
		if (gemDamageIndicator == null) return;

		string nameTag = gemDamageIndicator.gameObject.name + "_" + ((damageOrHeal > 0) ? " heal" : "damage");

		GemDamageIndicator gemDamageIndicatorExisting = null;
		if (gemDamageIndicatorExisting == null)
		{
			gemDamageIndicatorExisting = gridCell.transform.parent.InstantiateAsChild(gemDamageIndicator);
			if (gemDamageIndicatorExisting != null)
			{
				gemDamageIndicatorExisting.gameObject.name = nameTag;
				gridCell.AddGemDamageIndicator(gemDamageIndicatorExisting);
			}
		}

		if (gemDamageIndicatorExisting != null)
		{
			gemDamageIndicatorExisting.transform.position = gridCell.transform.position;
			LORNETIATextMeshProUGUI label = gemDamageIndicatorExisting.label;
			if (label != null)
			{
				int damageOrHealAbs = Mathf.Abs(damageOrHeal);
				label.text = damageOrHealAbs.ToString();
				label.color = (damageOrHeal > 0) ? Color.green : Color.red;
			}
		}
	}

	public void StampEffectSequenceForNonBoardTargets(Dictionary<string, object> values, Action<object> callback = null, StampTargetEnum target = StampTargetEnum.Ability, int abilityChargeAmount = 0)
	{
		StartCoroutine(BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(values, callback, target, abilityChargeAmount));
	}

	public void DisableSSInfoPopups(bool disabled)
	{
		List<HeroPortraitScript> allScripts = new List<HeroPortraitScript>();
		allScripts.AddRange(UserHeroPortraits);
		allScripts.AddRange(OppHeroPortraits);
		foreach (HeroPortraitScript script in allScripts)
		{
			if (script != null)
			{
				script.isSSInfoPopupDisabled = disabled;
			}
		}
	}

	/// <summary>
	/// Acts only during the user's turn. It fades out the fight view and queues the consumable
	/// popup.
	/// </summary>
	public void OnClickConsumables()
	{
		if (Singleton<WPGame>.Instance.GetCurrentGameState() != GameState.P1Turn)
		{
			return;
		}

		FadeOutWrestlerFight();

		UIManager.Instance.QueuePush("battle_consumable_use", null);
	}

	public void FadeOutWrestlerFight()
	{
		if (showWrestlerFightFade != null)
		{
			showWrestlerFightFade.Play();
		}
	}

	public void FadeInWrestlerFight()
	{
		if (hideWrestlerFightFade != null)
		{
			hideWrestlerFightFade.Play();
		}
	}

	/// <summary>
	/// Three tile slots, created lazily by PopulateConsumableSlotsOnHud and reused afterwards.
	/// </summary>
	ConsumableTileScript[] mConsumableTiles = new ConsumableTileScript[3];

	/// <summary>
	/// Hidden in PVP and before the first-time flow is complete. Missing tiles are created under
	/// their parents, and every slot is repopulated, with null data for slots beyond the team's
	/// consumable list.
	/// </summary>
	public void PopulateConsumableSlotsOnHud()
	{
		if ( PlayerInfoScript.Instance.StateData.IsPVP || !TutorialController.Instance.IsFTUEComplete())
		{
			consumButton.gameObject.SetActive(false);
			return;
		}

		consumButton.gameObject.SetActive(true);

		// hide tiles of the destroyed consumables
		List<WPGame.TeamInfo.ConsumableInfo> cons = Singleton<WPGame>.Instance.Teams[0].Consumables;
		if (consumEmptyPrompt != null)
        {
			consumEmptyPrompt.SetActive(false);
        }

        for ( int ii = 0; ii < 3; ++ii )
        {
            if (mConsumableTiles [ii] == null)
            {
                GameObject tileObj = consumTileParents [ii].InstantiateAsChild (consumTilePrefab);
                ConsumableTileScript newTileScript = tileObj.GetComponent< ConsumableTileScript > ();
                mConsumableTiles [ii] = newTileScript;
            }

            ConsumableData consumable = null;
            if (ii < cons.Count )
                consumable = DataManager< ConsumableDataManager, ConsumableData >.Instance.GetData (cons [ii].consumableId);

			mConsumableTiles[ii].Populate(consumable, ConsumableTileMode.BattleHud, ii, false);
		}
	}

	/// <summary>
	/// Expects a dictionary whose "val1" entry is an int, shown as "+ n %". The icon comes from the
	/// selected consumable's move card texture, and the object is tracked for
	/// DestroyPinnedDamageModifiers.
	/// </summary>
	public void SpawnPinnedDamageModifier(object param)
	{
		Dictionary<string, object> backDataValues = param as Dictionary<string, object>;
		int quantity = (int)backDataValues["val1"];

		GameObject modifierObject = pinnedDamageModifierParent.InstantiateAsChild(pinnedDamagePrefab);

		LORNETIATextMeshProUGUI[] texts = modifierObject.GetComponentsInChildren<LORNETIATextMeshProUGUI>();
		texts[0].text = "+ " + quantity.ToString() + " %";
		// display the correct icon 
		WPGame.TeamInfo.ConsumableInfo con = Singleton<WPGame>.Instance.Teams[0].GetConsumableInfo(mSelectedConsumableSlot);

		Image modifierIcon = modifierObject.GetComponentInChildren<Image>();
		modifierIcon.sprite = LORNETIAResourceManager.Instance.LoadResource(con.abilityState.Item.Form.MoveCardIconTexture, typeof(Sprite)) as Sprite;

		stackedPinnedDamageObjects.Add(modifierObject);
	}

	public void DestroyPinnedDamageModifiers()
	{
		for (int iii = 0; iii < stackedPinnedDamageObjects.Count; iii++)
		{
			Destroy(stackedPinnedDamageObjects[iii]);
		}

		stackedPinnedDamageObjects.Clear();
	}

	public void OnClickPause()
	{
		MisaFen.Singleton<BattlePauseController>.Instance.ShowPauseMenu();
	}

	public void OnClickInfo_Opponent(int index = 0)
	{
		ShowSSInfo(index, true);
	}

	public void OnClickBoost_Player(int index = 0)
	{
		ShowSSInfo(index, false);
	}

	/// <summary>
	/// Works only in the user's turn or tag-switch choice. Negative slots become 0. The popup is
	/// created once, stretched to its parent, and hides the portrait decorators; clicking the
	/// player already shown does nothing. Otherwise the popup is repopulated for the new player.
	/// </summary>
	public void ShowSSInfo(int startSlot, bool isOpponent)
	{
		GameState curState = WPGame.Instance.GetCurrentGameState();
		switch (curState)
		{
			case GameState.P1Turn:
			case GameState.P1TagSwitchChoice:
				if (startSlot < 0) startSlot = 0;

				PlayerState[] states = isOpponent == false ? WPGame.Instance.UserPlayers : WPGame.Instance.OpponentPlayers;
				PlayerState player = states[startSlot];
				if (CharInfoScript == null)
				{
					GameObject go = CharInfo_Attach.InstantiateAsChild( UIPrefabs.GetPrefab("battle_char_info_popup") );
					CharInfoScript = go.GetComponent<BattleCharInfoPopupController>();

					RectTransform rt = go.GetComponent<RectTransform>();
					rt.anchorMin = Vector2.zero;
					rt.anchorMax = Vector2.one;

					ShowCharacterDecorators(false);
				}
				else
				{
					if (CharInfoScript.player == player)
						return;

					CharInfoScript.TriggerPointerTween(false);
				}

				AbilityPopupShowingPlayer = player;
				CharInfoScript.Populate(player);
				CharInfoScript.Show();
				break;
		}
	}

	/// <summary>
	/// Hides and destroys the popup through its own script.
	/// </summary>
	public void CloseSSInfo(bool isOpp = false)
	{
		if (CharInfoScript != null)
		{
			CharInfoScript.HideAndDestroy();
		}
	}

	public bool IsShowingCharInfo()
	{
		return CharInfoScript != null;
	}

	[Header("SS Info")]
	[SerializeField]
	private GameObject CharInfo_Attach;
	/// <summary>
	/// Set by ShowSSInfo and cleared by HideHoloHUDFlyouts. IsShowingCharInfo reports whether it is
	/// set.
	/// </summary>
	private BattleCharInfoPopupController CharInfoScript;

	[SerializeField]
	private GameObject SSInfo_Player_Attach;
	[SerializeField]
	private GameObject SSInfo_Opp_Attach;

	// For direct projection of UI on characters
	public void UIAttachBonesInit()
	{
		// For both wrestlers, maps every UIAttachBoneType name to the child with that name, which
		// may be null. A missing model leaves its map empty. The first bone found fixes the camera
		// later used for projection.
		for (int PID = 0; PID < 2; ++PID)
		{
			mUIAttachBones[PID] = new Dictionary<UIAttachBoneType, GameObject>();

			WrestlerModel model = WrestlerFightController.Instance.Wrestlers[PID];
			if (model == null)
				continue;

			string[] assignableBonesNames = Enum.GetNames(typeof(UIAttachBoneType));
			for (int jj = 0; jj < assignableBonesNames.Length; ++jj)
			{
				GameObject bone = UnityExtensions.FindInChildren(model.gameObject, assignableBonesNames[jj]);
				UIAttachBoneType boneType = (UIAttachBoneType)Enum.Parse(typeof(UIAttachBoneType), assignableBonesNames[jj]);
				mUIAttachBones[PID].Add(boneType, bone);

				if (mUIAttachObjectCam == null && bone != null)
				{
					mUIAttachObjectCam = MisaFen.LORNETIAUtils.FindCameraForLayer(bone.layer);
				}
			}
		}
	}

	/// <summary>
	/// Looks up the requested bone, falling back to Puppet_Head and then to Vector3.zero. The
	/// bone's world position is carried from its camera to the UI camera through screen space when
	/// the two differ. UIAttachBonesInit must have run first.
	/// </summary>
	public Vector3 GetProjectedUIPos(PlayerType _player, UIAttachBoneType _boneType = UIAttachBoneType.Puppet_Head)
	{
		GameObject bone = null;
		mUIAttachBones[(int)_player].TryGetValue(_boneType, out bone);

		if (bone == null)
		{
			mUIAttachBones[(int)_player].TryGetValue(UIAttachBoneType.Puppet_Head, out bone);
		}

		if( bone == null )
		{
			return Vector3.zero;
		}

		Vector3 WorldPos = bone.transform.position;

		// Convert BS cam to UI cam
		Camera targetCam = WrestlerFightCamera.Instance.UICam;
		if (mUIAttachObjectCam != targetCam)
		{
			WorldPos = mUIAttachObjectCam.WorldToScreenPoint(WorldPos);
			WorldPos = targetCam.ScreenToWorldPoint(WorldPos);  //as far as the UGUI is concerned the CAM on the BattleUI Canvas is technically UI, so we have to convert world space to local space
		}

		return WorldPos;
	}

	Camera mUIAttachObjectCam;
	/// <summary>
	/// One bone map per wrestler index 0 and 1.
	/// </summary>
	Dictionary<UIAttachBoneType, GameObject>[] mUIAttachBones = new Dictionary<UIAttachBoneType, GameObject>[2];
}
