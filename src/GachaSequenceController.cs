/*
 * Runs the animated gacha reveal, from a box in a 3D room to a card-by-card reveal and then a
 * result screen. The entry path is Show, then TriggerGachaOpen, then a black fade that builds the
 * room and box and enables the box collider. OnTapBox then starts the box-open coroutine, which
 * hands off to the tray reveal coroutine; the skip handler ends the flow through
 * ShowGachaResultScreen and StartGachaEndSequence. Several pieces share per-pull state: the reward
 * list, the derived reveal items, the running currency counters and the small-tray fill index. The
 * reset path clears them before the next pull.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GachaSequenceController : Singleton<GachaSequenceController>
{
	public UITweenController GachaRevealShowTween;
	public UITweenController GachaRevealHideTween;

	public GameObject GachaRoomSpawnPoint;
	public GameObject GachaBoxSpawnPoint;
	public Transform GachaResultTileSpawnPoint;
	
	public BoxCollider GachaBoxCollider;

	public Camera RayCastTargetCam;

	public AudioClip GachaFlyToGridSound;
	public AudioClip GachaBoxOpenSound;
	public AudioClip GachaEntrySound;
	public AudioClip SeqEndSound;
	public AudioClip GachaPull1Sound;
	public AudioClip GachaPull10Sound;
	public AudioClip GachaPull30Sound;
	public AudioClip SeqStartSound;
	public AudioClip SeqLoopSound;
	public AudioClip SeqLoopEndSound;
	public AudioClip GachaBoxShowSound;
	public AudioClip GachaCounterSound;
	public AudioClip GachaRevealSound;
	public AudioClip GachaAmbience;
	public AudioClip GachaReadySound;

	Animator GachaBoxAnimator;

	GameObject GachaFlyCardStartPoint;

	public GameObject GachaBoxOpenVFX;
	public GameObject GachaContainerFlashVFX;
	public GameObject GachaRevealFlashVFX;

	public Transform GachaBoxOpenVFXSpawnPoint;

	public Transform GachaResultTileGrid;
	
	/// <summary>
	/// CardFlySpawnRandom is the radius of the random horizontal offset around the box's fly start
	/// point. CardFlyDestRandom is the forward distance, in camera space, of the point the flying
	/// card ends at.
	/// </summary>
	public float CardFlySpawnRandom = 0.5f;
	public float CardFlyDestRandom = 0.5f;

	/// <summary>
	/// CardFlyDuration1 is the length of the first leg of CardFlyToCam (the rise) and
	/// CardFlyDuration2 the length of the second leg (toward the camera), both in seconds.
	/// </summary>
	public float CardFlyDuration1 = 0.3f;
	public float CardFlyDuration2 = 0.3f;

	public float CardFlyIntervalMin = 0.03f;
	public float CardFlyIntervalMax = 0.1f;

	/// <summary>
	/// Multiplies the flying prefab's own local scale rather than replacing it.
	/// </summary>
	public float FlyingCardScale = 1.4f;
	
	/// <summary>
	/// Height added to the start point for the end of the first, rising leg of the card flight.
	/// </summary>
	public float CardFirstHeight = 1.0f;
	
	public float RunningTileSpeedMax = 0.3f;
	public float RunningTileSpeedMin = 0.1f;

	/// <summary>
	/// Used as a time in seconds: both the iTween duration of a small-tray shift and the wait after
	/// it.
	/// </summary>
	public float TrayTravelSpeed = 1.0f;

	[Header("----New Gacha Tray presentation attributes------")]

	public LORNETIATextMeshProUGUI GachaBoxName;
	public GameObject GachaBoxTitleBarGroup;
	public LORNETIATextMeshProUGUI TapToContinue;

	public UITweenController ShowSmallTrayTween;
	public UITweenController HideSmallTrayTween;

	public UITweenController ShowSmallTrayButtonsTween;
	public UITweenController HideSmallTrayButtonsTween;

	public GameObject RunnintTileParent; 

	public GameObject GachaSmallTrayPanel;
	public GameObject GachaBigTrayPanel;
	
	public GameObject GachaContainerPrefabSmall;
	public GameObject GachaContainerPrefabBig;
	public GameObject GachaContainerPrefabFlying;
	
	public GameObject[] GachaTrayGridSmall;
	public GameObject[] GachaTrayGridBig;

	/// <summary>
	/// The small tray has seven slots, 0 to 6, and slot 3 is where the card being revealed sits.
	/// Slots 0 to 2 start empty, so earlier cards trail to the left.
	/// </summary>
	private int mSmallTrayCenter = 3;
	private int mSmallTrayMax = 7;

	private int mBigTrayCenter = 1;	
	private int mBigTrayMax = 3;

	public GameObject GachaContainerParentSmall;
	public GameObject GachaContainerParentBig;

	public GameObject GachaBigAttachPoint;

	public LORNETIATextMeshProUGUI GachaCount;
	public LORNETIATextMeshProUGUI SkipButtonText;

	public UnityEngine.UI.Image CounterCurrencyIcon;
	public LORNETIATextMeshProUGUI val_CounterCurrencyTotal;

	public UITweenController ShowCounterTween;
	public UITweenController HideCounterTween;
	public UITweenController ChangeCounterTween;
	public UITweenController TickUpCounterTween;
	public UITweenController ShowCounterNowTween;

	[Header("Card Reveal Tweens")]
	public UITweenController ShowCardSinglePullTween;
	public UITweenController ShowCardTrayToCenterTween;
	public UITweenController ShowCardTrayToCornerTween;

	/// <summary>
	/// Reward list for the current pull. JaegerReSort replaces it, and mRevealItems is built from
	/// it in the same order, so index i refers to the same reward in both.
	/// </summary>
	private List<RewardEntry> mRewardEntries = new List<RewardEntry>();
	/// <summary>
	/// One entry per reward, carrying the precomputed animation style, counter values and flags
	/// that the tray loop plays back.
	/// </summary>
	private List<GachaRevealItem> mRevealItems = new List<GachaRevealItem>();

	/// <summary>
	/// Small tray tile scripts. List index and current Slot differ once the tray has rotated, so
	/// code that needs a slot searches by Slot.
	/// </summary>
	public List<GachaContainerTileScript> GachaTraySmallTiles = new List<GachaContainerTileScript>();
	public List<GachaTrayBigContainerScript> GachaTrayBigTiles = new List<GachaTrayBigContainerScript>();

	[Space(10)]
	public bool IsMultipleGacha;
	/// <summary>
	/// Assigned only when a pull has exactly one reward.
	/// </summary>
	public RewardEntry FirstSeenOrSingleRewardEntry;


	public Vector3 GachaContainerEndScale = new Vector3(5.5f, 5.5f, 5.5f);
	public float FlyingXWidth = 0.1f;

	public Vector3 FlyingSpin = new Vector3(0, 720.0f, 0);
	public bool SpinLocal = true;
	public float FlyingTime = 1.5f;

	
	/// <summary>
	/// Only GachaModeEnum.Gacha triggers the blocker, the main-panel raycaster toggle and the tray
	/// reset in the start and end paths.
	/// </summary>
	public GachaModeEnum GachaMode = GachaModeEnum.None;

	/// <summary>
	/// True from Show until StartGachaEndSequence finishes.
	/// </summary>
	public bool GachaSequenceActive { get; private set; }

	/// <summary>
	/// Event data for the current pull; supplies the box prefab path, the box title and the result
	/// screen's gacha name.
	/// </summary>
	private GachaEventStatus mGachaEvent;
	public GachaEventStatus GetCurrentGachaEvent()
	{
		return mGachaEvent;
	}

	public GameObject GachaRoomMesh;
	/// <summary>
	/// Room instance kept between pulls and loaded again only when it is missing or has been
	/// destroyed.
	/// </summary>
	private GameObject mGachaRoomObj;

	[Header("Shard Display Counter")]
	public GameObject ShardDisplayRoot;
	public UnityEngine.UI.Image JaegerPortrait;
	public GameObject PortraitUnderEffect;
	public GameObject DisplayShardAttachRoot;
	public GameObject ShardProgressBar;
	public LORNETIATextMeshProUGUI val_JaegerName;
	public LORNETIATextMeshProUGUI val_ReadyMessage;
	public LORNETIATextMeshProUGUI val_BlueprintMessage;
	public LORNETIATextMeshProUGUI val_ShardFillCounter;	
	public LORNETIATextMeshProUGUI val_CurrentShardCount;
	public GameObject currentShardCountBG;
	public GameObject[] RarityStars;
	public GameObject[] RarityStarsPulse;
	public UnityEngine.UI.Image ShardProgressFill;
	public Color ShardProgressBlueColor;
	public Color ShardProgressYellowColor;
	public GameObject ShardProgressNearReadyGlow;
	/// <summary>
	/// Currency ID to running balance for this pull. It starts at the pre-pull balance and advances
	/// as each reward is processed, so every reveal gets the correct before and after values.
	/// </summary>
	private Dictionary<string, int> currencyCounters;

    public bool IsGachaSpinning = false;

	/// <summary>
	/// Stopped and cleared by the skip handler.
	/// </summary>
	protected IEnumerator mStarCoroutine = null;

	/// <summary>
	/// Index of the next reward to place on the small tray. It advances as tiles are filled and is
	/// reset to 0 by ResetGachaTrays.
	/// </summary>
	private int mLastRewardIdxSmall;
	private int mLastRewardIdxBig;

	public bool PauseFlow = false;

	private string lastKnownWrestlerGroupID = string.Empty;

	public bool IsLastItem = false;

	public GachaContainerTileScript TileInProgress;

	private GameObject mTileObj;

	private GameObject mPersistentFXObj;

	public Transform FlyingContainerParent;

	Vector3 mInputPos;

	[Header("----Camera Fader")]
	public float CameraFadeTime = 1;
	/// <summary>
	/// Faders applied to the other canvases during the sequence, kept so CanvasFadeBackIn can
	/// reverse exactly those.
	/// </summary>
	List<CanvasFader> CanvasFaders = new List<CanvasFader>();

	/// <summary>
	/// Music volume captured when lowering starts; RestoreMusicVolume raises the volume back up to
	/// it.
	/// </summary>
	float mOriginalVolume;
	public float TargetVolume = 0.0f;
	AudioSource mMusicAudioSource;

	/// <summary>
	/// isCounterVisible is true while the currency counter panel is shown. isCounterFading is set
	/// when a linger-close is pending and is checked again after the delay.
	/// </summary>
	bool isCounterVisible = false;
	bool isCounterFading = false;
	/// <summary>
	/// ID of the currency the counter last showed, used to choose between a plain refresh and a
	/// change-currency transition.
	/// </summary>
	string currentCurrencyID;
	/// <summary>
	/// Set by PreloadCurrencyIcon so the next CounterSequence skips loading the icon once;
	/// CounterSequence clears it again.
	/// </summary>
	bool isIconPreloaded;

	/// <summary>
	/// The reveal camera's enabled state doubles as the sequence-active flag, because show() turns
	/// it on and off together with the scene.
	/// </summary>
	public bool IsSequenceActive()
	{
		return RayCastTargetCam.enabled;
	}

	/// <summary>
	/// Sets per-pull state and then starts the scene. The currency counters must be built here,
	/// before the tray sequence runs PrepGachaRevealSequence, which reads and advances them.
	/// </summary>
	public void TriggerGachaOpen(List<RewardEntry> rewards, GachaEventStatus gachaEvent)
	{
		GachaMode = GachaModeEnum.Gacha;
		mRewardEntries = rewards;

		// Only exactly one reward counts as a single pull; an empty list also leaves
		// IsMultipleGacha false but never sets the single entry.
		IsMultipleGacha = mRewardEntries.Count > 1;
		if (mRewardEntries.Count == 1)
		{
			FirstSeenOrSingleRewardEntry = mRewardEntries[0];
		}

		// Counters are built from the unsorted list; order doesn't matter here because they only
		// sum amounts per currency.
		InitCurrencyCounters(mRewardEntries);

		mGachaEvent = gachaEvent;		

		GachaSceneStart();

		// Runs alongside the fade, lowering the music over about two seconds from full volume.
		StartCoroutine(LowerMusicVolume(2.0f));
	}

	/// <summary>
	/// The black fade hides the scene swap; InitGachaBox runs as the fade's callback, once the
	/// screen is covered.
	/// </summary>
	void GachaSceneStart()
	{
		// The callback fires later, so the blocker, panel and sounds below are set up before the
		// room exists.
		Singleton<ScreenFadeController>.Instance.ShowBlackFade(InitGachaBox);

		if(GachaMode == GachaModeEnum.Gacha)
        {
			Singleton<FullscreenBlocker>.Instance.SetActive(true);
			DisableGachaMainPanel(true);
			Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(GachaEntrySound);
		}

		Singleton<LORNETIASoundPlayer>.Instance.PlayLoopSound(GachaAmbience);
	}

	/// <summary>
	/// Builds the room and box behind the black screen, then turns the camera on and fades out.
	/// Only once the fade has finished does UnlockInputBox make the box tappable.
	/// </summary>
	void InitGachaBox()
	{
		PopulateGachaRoom();
		PopulateGachaBox();

		show(true);
		// Input stays locked and the collider disabled until this fade completes, so the box
		// cannot be tapped while the scene is still hidden.
		Singleton<ScreenFadeController>.Instance.HideBlackFade(UnlockInputBox);

		// Dims every other canvas so only the gacha view remains visible.
		CanvasFadeOut();
	}
	
	/// <summary>
	/// Loads the event's box prefab under the box spawn point and keeps its Animator and fly-start
	/// child for later steps. It also resets the title, counter and tap prompt.
	/// </summary>
	void PopulateGachaBox()
	{
		GameObject goPrefab = LORNETIAResourceManager.Instance.LoadResource(mGachaEvent.Event.GachaBoxPrefab) as GameObject;
		GameObject goGachaBox = GachaBoxSpawnPoint.transform.InstantiateAsChild(goPrefab);
		goGachaBox.ChangeLayer(GachaBoxSpawnPoint.layer);

		GachaBoxAnimator = goGachaBox.GetComponent<Animator>();
		// CardFlyToCam launches cards from this child, so the box prefab is expected to provide
		// one under that name.
		GachaFlyCardStartPoint = goGachaBox.FindInChildren("CardFlyStartPoint");

		GachaCount.text = string.Empty;

		GachaBoxName.text = LORNETIALocalization.Get(mGachaEvent.Event.Name);
        if (GachaBoxTitleBarGroup != null)
        {
			GachaBoxTitleBarGroup.SetActive(true);
		}

		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(GachaBoxShowSound);

		TapToContinue.gameObject.SetActive(true);
	}

	/// <summary>
	/// The room is shared across pulls; ResetGachaBoxScene destroys the spawn point's children, and
	/// Unity's overloaded null check then reports the destroyed reference as null, so the next pull
	/// loads a fresh room.
	/// </summary>
	void PopulateGachaRoom()
	{
		if(mGachaRoomObj == null)
        {
			GameObject goPrefab = LORNETIAResourceManager.Instance.LoadResource("Environment/GotchaRoom/GotchaRoom") as GameObject;
			mGachaRoomObj = GachaRoomSpawnPoint.transform.InstantiateAsChild(goPrefab);
			mGachaRoomObj.ChangeLayer(GachaRoomSpawnPoint.layer);
		}
	}

	void UnlockInput()
	{
		InputLock.Unlock();
	}

	/// <summary>
	/// Re-enables the box collider and then releases the input lock, which makes the box the only
	/// tap target.
	/// </summary>
	void UnlockInputBox()
	{
		GachaBoxCollider.enabled = true;

		UnlockInput();
	}

	/// <summary>
	/// Disables the collider and locks input straight away so a second tap can't start the open
	/// sequence twice.
	/// </summary>
	public void OnTapBox()
    {
		GachaBoxCollider.enabled = false;
		InputLock.Lock();

		StartCoroutine(NewGachaOpenBoxSequence());

		TapToContinue.gameObject.SetActive(false);
	}

	/// <summary>
	/// Plays the box-open and room animations, waits for any spin to finish, then spawns VFX and
	/// pull-size sounds before handing control to the tray reveal.
	/// </summary>
	IEnumerator NewGachaOpenBoxSequence()
    {
		// Waits one frame before firing the animator triggers.
		yield return 0;

		// Trigger animation stuff
		GachaBoxAnimator.SetTrigger("GachaBox_Open");

		Animator GachaRoomAnim = mGachaRoomObj.GetComponent<Animator>();
		GachaRoomAnim.SetTrigger("GachaRoom_Activate");

		yield return new WaitForEndOfFrame();

		// Holds the sequence while IsGachaSpinning is set. The flag is public and is not cleared
		// here, so whatever sets it must also clear it.
		while (IsGachaSpinning)
		{
			yield return 0;
		}

		GameObject fxObj = GachaBoxOpenVFXSpawnPoint.InstantiateAsChild(GachaBoxOpenVFX);
		fxObj.ChangeLayer(GachaBoxOpenVFXSpawnPoint.gameObject.layer);
		GachaBoxScript boxScript = GachaBoxAnimator.gameObject.GetComponent<GachaBoxScript>();

        // The box prefab may lack a GachaBoxScript; in that case the extra VFX and the open sound
        // are skipped, but the generic open VFX above still plays.
        if (boxScript != null)
        {
			boxScript.SpawnBoxOpenVFX();
			Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(GachaBoxOpenSound);
		}
		
		yield return new WaitForSeconds(0.5f);

		// The pull sound depends on the count: 1 plays the single sound, exactly 10 the ten sound,
		// and more than 20 the thirty sound; any other count plays none of them.
		if(mRewardEntries.Count == 1)
        {
			Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(GachaPull1Sound);
		}

		if (mRewardEntries.Count == 10)
		{
			Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(GachaPull10Sound);
		}
		if(mRewardEntries.Count > 20)
		{
			Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(GachaPull30Sound);
		}

		GachaBigTrayPanel.SetActive(true);		
		yield return new WaitForSeconds(1.0f);	
		
		// Started by name because OnClickSkipTraySequence stops it with StopCoroutine(string),
		// which only affects coroutines started by name.
		yield return StartCoroutine("NewGachaTrayRevealSequence");
	}

	/// <summary>
	/// Flies a temporary card from the box toward the camera in two iTween legs, then destroys it.
	/// </summary>
	IEnumerator CardFlyToCam(RewardEntry entry)
	{
		Transform spawnPoint = GachaFlyCardStartPoint.transform;
		GameObject cardObj = spawnPoint.InstantiateAsChild(GachaContainerPrefabFlying);
		cardObj.transform.localScale *= FlyingCardScale;

		var controller = cardObj.GetComponent<GachaTrayBigContainerScript>();
		controller.Populate(entry, false, false);

		cardObj.ChangeLayer(spawnPoint.gameObject.layer);
		
		// insideUnitCircle gives a 2D point in a unit disk; its y is mapped onto world z, so the
		// spread lies in the horizontal plane.
		Vector2 r = UnityEngine.Random.insideUnitCircle * CardFlySpawnRandom;
		var un2StartSpread = new Vector3(r.x, 0, r.y);

		Vector3 startPoint = GachaFlyCardStartPoint.transform.position + un2StartSpread;
		cardObj.transform.position = startPoint;

		// Dest Point
		GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);

		// The target is a random point in a unit disk across the camera's x and y, at
		// CardFlyDestRandom in front. For example, (0.3, -0.2, 0.5) lies slightly right of and
		// below centre.
		Vector2 v = UnityEngine.Random.insideUnitCircle * 1.0f; 
		Vector3 xy = new Vector3(v.x, v.y, CardFlyDestRandom);

		// A throwaway cube is parented to the camera and translated in camera space so its world
		// position gives the destination. Only that position is kept.
		Transform cam = RayCastTargetCam.transform;

		go.transform.position = cam.transform.position;

		// in front of camera
		go.transform.SetParent(cam);
		// Translate with the camera as relativeTo moves along the camera's axes, so the offset
		// follows the camera's orientation.
		go.transform.Translate(xy, cam);

		Vector3 destPoint = go.transform.position;

		// Destroy is deferred to the end of the frame, but destPoint has already been copied, so
		// the cube's removal doesn't affect it.
		Destroy(go);

		// Rotation for random turn while flying

		Vector3[] path = new Vector3[2];
		// First leg: from the start point straight up by CardFirstHeight. The second path starts
		// where the first ends.
		path[0] = path[1] = startPoint;
		path[1].y += CardFirstHeight;

		Vector3[] path2 = new Vector3[]
		{
			path[1],
			destPoint,
		};

		// A small random tilt of up to 5 degrees on each axis gives every card a different
		// starting pose.
		Vector3 rotation = new Vector3(UnityEngine.Random.Range(-5.0f, 5.0f), UnityEngine.Random.Range(-5.0f, 5.0f), UnityEngine.Random.Range(-5.0f, 5.0f));

		cardObj.transform.rotation = Quaternion.Euler(rotation);

		// Each leg waits for its own duration so the second MoveTo starts only after the first has
		// finished.
		iTween.MoveTo(cardObj, iTween.Hash("path", path, "time", CardFlyDuration1, "easetype", iTween.EaseType.easeOutCubic));
		yield return new WaitForSeconds(CardFlyDuration1);

		// Second leg moves linearly toward the camera-space point while rotating to a random angle
		// of up to 45 degrees on each axis over the same time.
		iTween.MoveTo(cardObj, iTween.Hash("path", path2, "time", CardFlyDuration2, "easetype", iTween.EaseType.linear));
		Vector3 rotateTo = new Vector3(UnityEngine.Random.Range(-45.0f, 45.0f), UnityEngine.Random.Range(-45.0f, 45.0f), UnityEngine.Random.Range(-45.0f, 45.0f));
		
		iTween.RotateTo(cardObj, rotateTo, CardFlyDuration2);

		yield return new WaitForSeconds(CardFlyDuration2);

		Destroy(cardObj);
	}

	// Re-sort the jaeger box so it goes in order as shown (since it is per wrestler group)
	void JaegerReSort()
    {
		// Entries are bucketed by wrestler group (from the poster, or from the shard currency's
		// group). Any other reward gets a key made from its item ID plus its index, so two
		// identical non-character items never merge.
		var tempList = new List<RewardEntry>();
		var groups = new Dictionary<string, List<RewardEntry>>();

		for (int i = 0; i < mRewardEntries.Count; i++)
		{
			// Sort all the jaegers by group and others by their ID into their own temp dictionary
			string groupID = null;
			if(mRewardEntries[i].ItemRewarded.Poster != null){
				groupID = mRewardEntries[i].ItemRewarded.Poster.WrestlerToRecruit.GroupID;	
			} else if(mRewardEntries[i].ItemRewarded.Currency != null && mRewardEntries[i].ItemRewarded.Currency.CurrencyCategory == CurrencyCategoryEnum.CharacterShard){
				groupID = mRewardEntries[i].ItemRewarded.Currency.CharacterShardGroupId;
			} else {
				// Appending the index keeps the key unique; for instance the same item at index 2
				// and index 5 gives two separate one-entry groups.
				groupID = mRewardEntries[i].GetItemID() + i;
			}
			// An entry whose group key is null or empty is dropped from the rebuilt list.
			if(!string.IsNullOrEmpty(groupID))
			{
				if(groups.ContainsKey(groupID)){
					groups[groupID].Add(mRewardEntries[i]);
				} else {
					groups.Add(groupID, new List<RewardEntry>(){ mRewardEntries[i] });
				}
			}
		}
		// Now run through each group of the temp dictionary and add its entries in that order
		foreach (KeyValuePair<string, List<RewardEntry>> g in groups)
        {
			// Groups are emitted in the dictionary's enumeration order, so entries that share a
			// group end up adjacent and the shard display can stay open across them.
			List<RewardEntry> t = g.Value;
			for (int i = 0; i < t.Count; i++)
			{
				tempList.Add(t[i]);
			}
		}
		// Store the regrouped list
		mRewardEntries = tempList;
	}

	// Create a new list of reveal data objects that we'll use for specialized reveal entries
	void PrepGachaRevealSequence()
    {
		// Walks the grouped rewards and precomputes, for each one, its animation style, the shard
		// counter start and end values, fill percentages, star count and callout flags. The tray
		// loop then only plays these values back.
		mRevealItems = new List<GachaRevealItem>();

		// lastWrestlerID holds the previous character entry's group, so a change of group can be
		// detected. The two CallOut flags stop a second ready callout inside the same group.
		string lastWrestlerID = string.Empty;
		bool ActivationCallOut = false;
		bool PromotionCallOut = false;
		bool previousEntryWasShard = false;
		for (int i = 0; i < mRewardEntries.Count; i++)
        {
			var revealItem = new GachaRevealItem();

			var entry = mRewardEntries[i];

			revealItem.rewardEntry = entry;
			
			// A duplicate blueprint is also a blueprint, so both flags are true for dupes; isItem
			// is true only when none of the character categories apply.
			bool isBlueprint = entry.ItemRewarded.ItemType == InventoryItemType.Poster;
			bool isDuplicateBlueprint = isBlueprint && entry.ItemRewarded.PosterUsage == PosterUsageType.Dupe;
			bool isShard = entry.ItemRewarded.Currency != null && entry.ItemRewarded.Currency.CurrencyCategory == CurrencyCategoryEnum.CharacterShard;
			bool isSkin = entry.ItemRewarded.ItemType == InventoryItemType.Skin;
			bool isItem = !isBlueprint && !isDuplicateBlueprint && !isShard && !isSkin;

			revealItem.isBlueprint = isBlueprint;
			revealItem.isDuplicateBlueprint = isDuplicateBlueprint;
			revealItem.isShard = isShard;
			revealItem.isSkin = isSkin;
			revealItem.isItem = isItem;

			// Blueprints progress in their wrestler's shard currency; other rewards use their own
			// currency, which is null for rewards that are not currency.
			var awardedCurrency = isBlueprint ? entry.ItemRewarded.Poster.WrestlerToRecruit.ShardType : entry.ItemRewarded.Currency;
            revealItem.awardedCurrency = awardedCurrency;

            int awardedValue = 0;
            int startingValue = 0, endingValue = 0;
            float startingFillupPct = 0.0f, endingFillupPct = 0.0f;

			// Only duplicates and shard rewards add to the counter; a new blueprint keeps start
			// equal to end.
			if (isDuplicateBlueprint)
            {
				awardedValue = entry.ItemRewarded.Poster.DupeValue;
            }
			else if (isShard)
			{
                awardedValue = entry.Amount;
            }

			// Running totals make consecutive rewards chain. For example, with a pre-pull balance
			// of 20 and two shard entries of 20 and 10, the first goes 20 to 40 and the second 40
			// to 50.
			if (awardedCurrency != null && currencyCounters.ContainsKey(awardedCurrency.ID))
			{
				startingValue = currencyCounters[awardedCurrency.ID];
				endingValue = startingValue + awardedValue;
				currencyCounters[awardedCurrency.ID] = endingValue;
			}

			if (isBlueprint || isDuplicateBlueprint || isShard)
            {
				// The first time a jaeger ActiviationCallOut or PromotionCallOut is ready, play state change animation
				// Get data related to the progression ladder for the character and if the thresholds are past current
				// value, perform the state change animation instead of the add currency one
				bool isActivated = false;
				int currentLevelValue = 0;
				int nextLevelValue = 0;
				int baseRarity = 1;
				string wrestlerID = null;
				WrestlerData baseWrestlerData = null;
				
				string wrestlerGroupID = string.Empty;
                if (isShard)
                {
                    wrestlerGroupID = entry.ItemRewarded.Currency.CharacterShardGroupId;
                }
				else
				{
					wrestlerGroupID = entry.ItemRewarded.Poster.WrestlerToRecruit.GroupID;
				}


				// Try SSgroup, then try poster wrestler lookup by entry data
				var srk = DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData(wrestlerGroupID, true);
				// Takes the base rarity and base wrestler from the SSGroup data when found;
				// otherwise the poster path below looks the wrestler up through its rarity.
				if(srk != null){
					baseRarity = srk.BaseRarity;
					baseWrestlerData = srk.BaseWrestler;
				}
				// The rarity is raised to at least the poster's rarity before the wrestler ID is
				// looked up at that rarity.
				if(baseWrestlerData == null && entry.ItemRewarded.Poster != null)
				{
					baseRarity = Mathf.Max(baseRarity, entry.ItemRewarded.Poster.Rarity);
					wrestlerGroupID = entry.ItemRewarded.Poster.WrestlerToRecruit.GroupID;
					wrestlerID = WrestlerItem.GetWrestlerIDWithSSGroupRarity(wrestlerGroupID, baseRarity);
					if (!string.IsNullOrEmpty(wrestlerID))
					{
						baseWrestlerData = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(wrestlerID, true);
					}
				}

                int endingCostValue = 0;
                // An unowned wrestler is measured against its unlock cost; an owned one switches
                // to its current form and to that form's promotion cost.
                if (baseWrestlerData != null)
                {

                    // The lookup uses wrestlerGroupID, which for a poster has been reassigned in
                    // the fallback branch above.
                    var wrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestlerBySSGroupID( wrestlerGroupID );
                    if (wrestler == null)
                    {
						currentLevelValue = baseWrestlerData.UnlockShardCost;
                        endingCostValue = currentLevelValue;
                    }
                    else
                    {
                        baseWrestlerData = wrestler.Form;
						nextLevelValue = baseWrestlerData.PromotionShardCost;
                        endingCostValue = nextLevelValue;

                        isActivated = true;
                        wrestlerID = wrestler.Form.ID;
                    }
                }


				// Fill percentages are first computed against the unlock cost and then replaced
				// with ones against the promotion cost when the wrestler is owned. Clamp01 caps
				// the bar at full.
				startingFillupPct = Mathf.Clamp01((float)startingValue / currentLevelValue);
				endingFillupPct = Mathf.Clamp01((float)endingValue / currentLevelValue);
                // Star count is the base rarity for unowned wrestlers and the current form's
                // rarity for owned ones.
                int numStars = baseRarity;
                if (isActivated)
				{
					startingFillupPct = Mathf.Clamp01((float)startingValue / nextLevelValue);
					endingFillupPct = Mathf.Clamp01((float)endingValue / nextLevelValue);
					numStars = baseWrestlerData.Rarity;
				}
                
                // Check to see if we'll use up any Level stars after arriving above current one
                if (isActivated && endingValue > nextLevelValue)
                {
                    // Walks up the rarity ladder while the ending value still covers the
                    // cumulative promotion costs. For example, if nextLevelValue is 30, the ending
                    // value 75 and the next rarity's cost 40, the total becomes 70, which 75
                    // covers, so numStars rises by one; if the following cost is 60, the total of
                    // 130 is too high and the walk stops at 70.
                    bool isBonusValue = true;
                    int largestPromotionValue = nextLevelValue;
                    while (isBonusValue)
                    {
	                    // The ladder stops as soon as no wrestler exists at the next rarity in the
	                    // group.
	                    wrestlerID = WrestlerItem.GetWrestlerIDWithSSGroupRarity(wrestlerGroupID, numStars + 1);
	                    if (string.IsNullOrEmpty(wrestlerID)) {
		                    isBonusValue = false;
	                    }
	                    else
	                    {
		                    var wrestlerData = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(wrestlerID, true);
		                    
		                    // The walk adds the next rarity's cost, and removes it again below if
		                    // the ending value falls short, so largestPromotionValue ends at the
		                    // highest fully covered threshold.
		                    largestPromotionValue += wrestlerData.PromotionShardCost;
	                    
		                    if (endingValue >= largestPromotionValue)
		                    {
			                    numStars++;
		                    }
		                    else
		                    {
			                    largestPromotionValue -= wrestlerData.PromotionShardCost;
			                    isBonusValue = false;
		                    }
	                    }
                    }
                    // Only the displayed total is widened; the fill percentages above were
                    // computed against the first threshold and remain clamped.
                    nextLevelValue = largestPromotionValue;
                    endingCostValue = nextLevelValue;
                }

				string entryWrestlerGroupID = wrestlerGroupID;

				// The checks run in order, so a duplicate blueprint first gets BlueprintToCenter
				// and then DuplicateBlueprintToCorner.
				if(isBlueprint){
					revealItem.animStyle = GachaRevealItem.GacahRevealAnimStyle.BlueprintToCenter;
				}
				if(isDuplicateBlueprint){
					revealItem.animStyle = GachaRevealItem.GacahRevealAnimStyle.DuplicateBlueprintToCorner;
				}
				if(isShard){
					revealItem.animStyle = GachaRevealItem.GacahRevealAnimStyle.ShardToCorner;
				}

				// A new group resets the callouts and, when the group is non-empty, marks the item
				// to open a fresh shard display with a centre animation instead of the corner one.
				if (lastWrestlerID != entryWrestlerGroupID)
				{
					// new tween in from previous one

					if (previousEntryWasShard && !string.IsNullOrEmpty(lastWrestlerID))
					{
						// Hide the current jaeger before adding the new one
						revealItem.hideCurrentJaegerDisplay = true;
					}

					// The callouts are reset so the first threshold crossing inside the new group
					// can show its callout again.
					PromotionCallOut = false;
					ActivationCallOut = false;

					if (!string.IsNullOrEmpty(entryWrestlerGroupID))
					{
						// set new tween to behind shard
						revealItem.showNewJaegerDisplay = true;

						if(isBlueprint || isDuplicateBlueprint){
							revealItem.animStyle = GachaRevealItem.GacahRevealAnimStyle.BlueprintToCenter;
						}
						if (isShard){
							revealItem.animStyle = GachaRevealItem.GacahRevealAnimStyle.ShardToCenter;
						}
					}
				}

				lastWrestlerID = entryWrestlerGroupID;

				// Big value reveals a callout
				bool isNowActiavtable = !isActivated && endingValue >= currentLevelValue && !ActivationCallOut;
				// A callout fires only for the first entry in a group that crosses its threshold;
				// later entries in the same group get canActivate or canPromote without the
				// callout.
				bool isNowPromotable = isActivated && endingValue >= nextLevelValue && !PromotionCallOut;

                // If this is a dup or shard and reaches level, we need to make sure behave like a dup and show the progress bar after filling up
                bool canActivate = !isActivated && (endingValue >= currentLevelValue || isBlueprint);
                // canActivate also holds for any unowned blueprint, so a blueprint is treated as
                // reaching activation even with a counter below the unlock cost.
                bool canPromote = isActivated && endingValue >= nextLevelValue;

				if (isNowActiavtable)
				{
					ActivationCallOut = true;
				}

				if (isNowPromotable)
				{
					PromotionCallOut = true;
				}

                revealItem.isNowActiavtable = isNowActiavtable;
				revealItem.isNowPromotable = isNowPromotable;
				revealItem.canActivate = canActivate;
				revealItem.canPromote = canPromote;

                revealItem.awarddedValue = awardedValue;
				revealItem.startingCounterValue = startingValue;
				revealItem.endingCounterValue = endingValue;
                revealItem.totalCounterValue = endingCostValue;
				revealItem.startingFillPercent = startingFillupPct;
				revealItem.endingFillPercent = endingFillupPct;
				revealItem.numStars = numStars;
				revealItem.isActivated = isActivated;
				revealItem.currentWrestlerData = baseWrestlerData;

				// Marks that a character display is open, so the next entry knows to hide it if
				// its group differs or if it is not a character reward.
				previousEntryWasShard = true;
			}
			else
			{
				// Item
				revealItem.animStyle = GachaRevealItem.GacahRevealAnimStyle.NonCharacterItem;

                // A non-character reward that follows a character entry closes the open shard
                // display first.
                if (previousEntryWasShard)
                {
                    // Hide the current jaeger before adding the new one
                    revealItem.hideCurrentJaegerDisplay = true;
                }

				previousEntryWasShard = false;
			}

            // With one reward, isSinglePull takes priority over animStyle when the reveal tween is
            // chosen.
            if (mRewardEntries.Count == 1)
            {
                revealItem.isSinglePull = true;
            }

			mRevealItems.Add(revealItem);
        }
	}

	/// <summary>
	/// Reorders the rewards, precomputes reveal data, then reveals cards one at a time, driving the
	/// big card, the shard progress display, the currency counter and the rotating small tray. It
	/// ends by advancing the tutorial and restoring the skip button.
	/// </summary>
	IEnumerator NewGachaTrayRevealSequence()
	{
		// Sorting must come before PrepGachaRevealSequence, because the group-change and hide
		// logic assumes entries of a group are adjacent.
		JaegerReSort();
		PrepGachaRevealSequence();

		GameObject goSkipButton = null;
		// hotfix so we dont stuck in FE if reveal FTUE is skip
		if (!TutorialController.Instance.IsFTUEComplete()){
			goSkipButton = SkipButtonText.gameObject.transform.parent.gameObject;
			if(goSkipButton != null){
				goSkipButton.SetActive(false);
			}
		}
		// With one reward the button reads as next; otherwise it offers skip-all until the loop
		// ends.
		SkipButtonText.text = mRewardEntries.Count <= 1 ? LORNETIALocalization.Get("!!BUTTON_NEXT") : LORNETIALocalization.Get("!!BUTTON_SKIP_ALL");

		// Shows 0 of N before the first reveal; the loop below updates it after each card.
		GachaCount.text = "0/" + mRewardEntries.Count.ToString();

		// Fills the small tray before it is tweened in; the small tray is shown only for
		// multi-reward pulls, but its buttons show in every case.
		InitSmallGachaTray();

        if (mRewardEntries.Count > 1)
        {
			ShowSmallTrayTween.Play();
		}
        ShowSmallTrayButtonsTween.Play();
        yield return new WaitForSeconds(0.5f);

		// The big tray parent is activated before InitBigGachaTray spawns the first card into it.
		GachaContainerParentBig.SetActive(true);

		InitBigGachaTray();

		InitShardCounterDisplay();

		// Input is released here so the skip button works while the reveal plays.
		InputLock.Unlock();

		// Sorts different type of reveal sequences by the information in each revealItem

		for(int i = 0; i < mRevealItems.Count; i++)
        {
			// Most waits below follow one pattern: set this flag, play a tween whose callback
			// clears it, then yield frames until it is false.
			bool isTweenPlaying = false;

			// The big card is fetched again on every pass, because PopulateBigContainer replaces
			// it at the end of the previous pass.
			var centerBig = GachaBigAttachPoint.GetComponentInChildren<GachaTrayBigContainerScript>();

			var revealItem = mRevealItems[i];
            // Newness is checked before the item is marked collected.
            bool isNew = !PlayerInfoScript.Instance.SaveData.ResourcesData.IsInventoryItemAlreadyCollected(revealItem.rewardEntry);

            if (isNew)
            {
				PlayerInfoScript.Instance.SaveData.ResourcesData.AddInventoryItemToCollectedList(revealItem.rewardEntry);
			}

			// Waits for the old shard display to hide before the next card animates in.
			if (revealItem.hideCurrentJaegerDisplay)
			{
				isTweenPlaying = true;
				HideShardDisplayTween.PlayWithCallback(() => { isTweenPlaying = false; } );
				while (isTweenPlaying)
				{
					yield return null;
				}
			}

			// Each branch plays a controller-level tween and the matching tween on the card
			// itself; only the controller tween's callback is waited on.
			if (revealItem.isSinglePull)
			{
				isTweenPlaying = true;

				// Special anim that also slides the header and tray off screen
				ShowCardSinglePullTween.PlayWithCallback(() => { isTweenPlaying = false; });

				centerBig.ShowCardSinglePullTween.Play();
            }
            else if(revealItem.animStyle == GachaRevealItem.GacahRevealAnimStyle.BlueprintToCenter || revealItem.animStyle == GachaRevealItem.GacahRevealAnimStyle.ShardToCenter)
			{
				// Big jump upwards in a motion blur to the center

				isTweenPlaying = true;
				ShowCardTrayToCenterTween.PlayWithCallback(() => { isTweenPlaying = false; });
				centerBig.ShowCardTrayToCenterTween.Play();
			}
			else if(revealItem.animStyle == GachaRevealItem.GacahRevealAnimStyle.DuplicateBlueprintToCorner || revealItem.animStyle == GachaRevealItem.GacahRevealAnimStyle.ShardToCorner)
            {
				// Sideways tween in to corner

				isTweenPlaying = true;
				ShowCardTrayToCornerTween.PlayWithCallback(() => { isTweenPlaying = false; });
				centerBig.ShowCardTrayToCornerTween.Play();
			}
			else if (revealItem.animStyle == GachaRevealItem.GacahRevealAnimStyle.NonCharacterItem)
            {
				// generic other item style
				isTweenPlaying = true;
				ShowCardTrayToCenterTween.PlayWithCallback(() => { isTweenPlaying = false; });
				centerBig.ShowCardTrayToCenterTween.Play();
			}

			// Waits for the card's entry tween before its type-specific reveal.
			while (isTweenPlaying)
			{
				yield return null;
			}

			// The card's own reveal coroutine is awaited, so the shard display logic below starts
			// only once the card face is shown.
			if(revealItem.isItem || revealItem.isSkin)
            {
				yield return StartCoroutine(centerBig.ShowCardToItemSequence());

			} else if(revealItem.isBlueprint || revealItem.isDuplicateBlueprint)
            {
				yield return StartCoroutine(centerBig.ShowCardToPosterSequence(revealItem.BlueprintTier, revealItem.isDuplicateBlueprint));

			} else if(revealItem.isShard)
            {
				yield return StartCoroutine(centerBig.ShowCardToShardSequence(revealItem.animStyle == GachaRevealItem.GacahRevealAnimStyle.ShardToCorner));
			}

			// Shard progress bar update - found earlier, filters to only update if new Jaeger is shown, otherwise stays open and updates
			if (revealItem.showNewJaegerDisplay && revealItem.currentWrestlerData != null)
			{
				// Set it up, animate it in
				PrepShardDisplayTween.Play();

				// Waits one frame after the prep tween before the display's contents are swapped.
				yield return null;

				PortraitUnderEffect.SetActive(false);
				// The flag is cleared before the load starts; PortraitLoaded sets it, and the wait
				// below holds until then.
				isPortraitLoaded = false;

				// Preload image
				LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(revealItem.currentWrestlerData.PortraitTextureBig, JaegerPortrait, loadAssetBundleCallback: null,
				loadTextureCallback: PortraitLoaded);

				// Replaces the shard icon with a tile for the current wrestler's shard currency.
				DisplayShardAttachRoot.transform.DestroyAllChildren();
				var item = new InventoryItem(DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(revealItem.currentWrestlerData.ShardType.ID, true));
				var shardItem = ItemTileScript.CreateItemTile(DisplayShardAttachRoot.transform);
				shardItem.Populate(item, ItemNumberOrientation.None);

				val_ShardFillCounter.text = revealItem.startingCounterValue + " / " + revealItem.totalCounterValue;
				ShardProgressBar.transform.SetLocalScaleX(revealItem.startingFillPercent);
				// The glow and yellow fill show when the starting count is within
				// MiscParams.ShardProgAnimThresh of the total.
				bool isAlmostReady = revealItem.startingCounterValue > revealItem.totalCounterValue - MiscParams.ShardProgAnimThresh;

				ShardProgressNearReadyGlow.SetActive(isAlmostReady);
				ShardProgressFill.color = isAlmostReady ? ShardProgressYellowColor : ShardProgressBlueColor;

				// Items that will show a ready callout start with no stars, so the callout's star
				// animation can bring them in.
				if(revealItem.isNowActiavtable || revealItem.isNowPromotable){
					SetRarityStars(0, false, false);
				} else {
					SetRarityStars(revealItem.numStars, revealItem.canPromote, false);
				}

				val_JaegerName.text = revealItem.currentWrestlerData.Name;

				HologramNotReadyTween.Play();

				// The display appears only after the portrait texture has arrived, so it never
				// shows an empty image.
				while (!isPortraitLoaded)
				{
					yield return null;
				}

				PortraitUnderEffect.SetActive(true);

				// For shards and duplicates the card's shard flies from the centre into the
				// display, and the fill-up counter starts after 0.4 seconds; blueprints only show
				// the display.
				if (revealItem.isDuplicateBlueprint || revealItem.isShard)
				{
					isTweenPlaying = true;
					ShowShardDisplayTween.Play();
					Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(GachaRevealSound);
					centerBig.HideShardTween.Play();
					CenterShardToShardDisplayTween.PlayWithCallback(() => { isTweenPlaying = false; });
					ShardCounterFillup(revealItem.awarddedValue, 0.4f);

				}
				else
				{
					isTweenPlaying = true;
					ShowShardDisplayTween.PlayWithCallback(() => { isTweenPlaying = false; });
				}

				while (isTweenPlaying)
				{
					yield return null;
				}
			}
			else if(revealItem.isDuplicateBlueprint || revealItem.isShard)
            {
				// The same group's display is already open, so the shard flies in from the corner
				// and the counter starts sooner, without waiting on a tween.
				Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(GachaRevealSound);

				centerBig.HideShardTween.Play();
				CornerShardToShardDisplayTween.Play();

				ShardCounterFillup(revealItem.awarddedValue, 0.2f);
				// Short fixed wait before the bar animation below starts.
				yield return new WaitForSeconds(0.3f);
			}

			// Animate bar and counter value chaning
			// using compare start and end value instead since
			// the counter may actually move along if it's a jaeger shard

			if (revealItem.isBlueprint && !revealItem.isActivated)
            {
				// only for jaeger
				SetRarityStars(0, false, false);

				// re-use the ready to activate method from promotion, reuse the pulse:				
				revealItem.isNowActiavtable = true;
			}

			// Animates the counter text and bar over 0.5 seconds from the precomputed start values
			// to the end values.
			if (revealItem.isDuplicateBlueprint || revealItem.isShard)
			{
				float pctComplete = 0;
				float timePassed = 0;
				float timeDuration = 0.5f;
            
            
				// pctComplete can go slightly above 1 on the last frame; the exact end values are
				// written after the loop.
				while(pctComplete < 1)
				{
					timePassed += Time.deltaTime;
					pctComplete = timePassed / timeDuration;

					val_ShardFillCounter.text = Mathf.RoundToInt(Mathf.Lerp(revealItem.startingCounterValue, revealItem.endingCounterValue, pctComplete)) + " / " + revealItem.totalCounterValue;

					ShardProgressBar.transform.SetLocalScaleX(Mathf.Lerp(revealItem.startingFillPercent, revealItem.endingFillPercent, pctComplete));
					
	                yield return null;
				}

				val_ShardFillCounter.text = revealItem.endingCounterValue + " / " + revealItem.totalCounterValue;
				ShardProgressBar.transform.SetLocalScaleX(revealItem.endingFillPercent);
			}
			
				
	        // Promotion is checked before activation. The promote callout shows one more star than
	        // numStars, with the last one pulsing.
	        if(revealItem.isNowPromotable){
				ShardProgressNearReadyGlow.SetActive(true);
				ShardProgressFill.color = ShardProgressYellowColor;
				val_ReadyMessage.text = LORNETIALocalization.Get("!!GACHA_READY_TO_PROMOTE");
				
				isTweenPlaying = true;
				ShardDisplayToPromoteTween.PlayWithCallback(() => { isTweenPlaying = false; } );
				HologramReadyTween.Play();

				Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(GachaReadySound);

				while (isTweenPlaying)
				{
					yield return null;
				}

				// The stars are set only after the callout tween has finished.
				SetRarityStars(revealItem.numStars + 1, true, true);
	        }
	        else if (revealItem.isNowActiavtable)
			{
				ShardProgressNearReadyGlow.SetActive(true);
				ShardProgressFill.color = ShardProgressYellowColor;
				val_ReadyMessage.text = LORNETIALocalization.Get("!!GACHA_READY_TO_ACTIVATE");

                isTweenPlaying = true;
                ShardDisplayToActivateTween.PlayWithCallback(() => { isTweenPlaying = false; } );
                HologramReadyTween.Play();

                Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(GachaReadySound);

                while (isTweenPlaying)
                {
                    yield return null;
                }

                // The activate callout shows numStars stars, animated in one by one, with none
                // pulsing.
                SetRarityStars(revealItem.numStars, false, true);
            }
	        

			// A skin that was converted into another item plays its duplicate tween before the
			// small tray updates.
			if(revealItem.isSkin && revealItem.rewardEntry.ConvertedToItem != null)
            {
                centerBig.PlaySkinDuplicateTween();
                yield return new WaitForSeconds(0.3f);
			}

			// The small tray exists only for multi-reward pulls; its tile in the centre slot
			// always holds the reward being revealed.
			if (mRewardEntries.Count > 1)
			{
				// small tray -> reveal top card
				var centerSmall = GachaTraySmallTiles.Find(m => m.Slot == mSmallTrayCenter);
				// The reveal tween plays for 0.2 seconds before the tile's content is shown.
				centerSmall.BeginRevealTween.Play();
				yield return new WaitForSeconds(0.2f);

				centerSmall.RevealContent(true);
			}

			// Converted skins flip the big card, switch the small tile to its currency view and
			// then tick the currency counter up.
			if (revealItem.isSkin && revealItem.rewardEntry.ConvertedToItem != null)
			{
				centerBig.PlaySkinFlipOverTween();
				yield return new WaitForSeconds(0.2f);

                var centerSmall = GachaTraySmallTiles.Find(m => m.Slot == mSmallTrayCenter);
                centerSmall.ShowSkinConvertedToCurrency();
				yield return new WaitForSeconds(0.3f);

                // DisplayCounter advances the running counter for the converted currency at this
                // point, so successive conversions chain.
                DisplayCounter(revealItem.rewardEntry.ConvertedToItem.ItemRewarded.Currency, revealItem.rewardEntry.ConvertedToItem.Amount);

                yield return new WaitForSeconds(1.0f);
			}


			// The count shows i+1, so after the first card it reads 1/N.
			yield return new WaitForSeconds(0.2f);
            // update reward count
            GachaCount.text = (i+1).ToString() + "/" + mRewardEntries.Count.ToString();

			// std trays
			// Move tray down (+1)
			// Update tile slot & content
			// Remove right-most tile
			if (i < mRewardEntries.Count - 1)
			{
                // Rotates the tray one step left: every tile's slot drops by one and slot 0 wraps
                // to slot 6. For example, the tile in slot 4 moves to the centre, slot 3, and the
                // tile that was in slot 0 comes back in slot 6.
                foreach(var tile in GachaTraySmallTiles)
                {
					// Slot 0 wraps to mSmallTrayMax - 1, so the tile that leaves on the left is
					// reused on the right.
					int nextIndex = tile.Slot - 1;
					if (nextIndex == -1)
					{
						nextIndex = mSmallTrayMax - 1;
					}
                    tile.Slot = nextIndex;					
										
					Transform dest = GetDestSmallTray(nextIndex);

					// Inactive tiles are moved without a tween, because iTween on an inactive
					// object would not animate.
					if(nextIndex != mSmallTrayMax - 1)
					{
						// only move if it's not on the last slot
						if(tile.gameObject.activeSelf)
                        {
							iTween.MoveTo(tile.gameObject, iTween.Hash("position", dest.position, "time", TrayTravelSpeed, "easeType", iTween.EaseType.easeOutQuad));
                        } else
                        {
							// Move without tween
							tile.transform.position = dest.position;
						}
						
						// Replaces the two-character slot prefix written by PopulateSmallContainer
						// with the new slot; this relies on slot numbers being a single digit.
						var iName = tile.gameObject.name.Substring(2);
						tile.gameObject.name = nextIndex.ToString()+"_"+iName;
					}
					else
					{
						// slot for padding in option
						tile.gameObject.transform.position = dest.position;
						// The wrapped tile is teleported to the last slot and refilled with the
						// next unplaced reward; once all rewards are placed it is hidden.
						tile.gameObject.SetActive(true);
						// populate small tray index here using only non-null entry
						if ( mRewardEntries.Count > mLastRewardIdxSmall )
						{
							PopulateSmallContainer(mRewardEntries[mLastRewardIdxSmall], nextIndex, tile.gameObject);
							mLastRewardIdxSmall++;
						}
						else
						{
							// Once all rewards are placed, the wrapped tile stays hidden, so the
							// tray empties from the right.
							tile.gameObject.SetActive(false);
						}
					}
				}

				// Update big tray
				PopulateBigContainer(mRevealItems[i + 1].rewardEntry);

				// Waits for the tray tween to finish before the next reveal starts.
				yield return new WaitForSeconds(TrayTravelSpeed);
			}
		}

        // During the tutorial the tutorial state is advanced on the FTUE version flag; for the
        // older flow only, the step is skipped once Backstage3_r6 is complete.
        if (!TutorialController.Instance.IsFTUEComplete())
        {
            if (UIManager.Instance.FTUE_V2)
            {
				TutorialController.Instance.AdvanceToState("Meta1_v2_PosterEarned");
			} else if( !TutorialController.Instance.IsBlockComplete("Backstage3_r6") ){
				TutorialController.Instance.AdvanceToState("Backstage3_QuestGachaRecruited");
			}
		}

        // Restores the skip button that was hidden for the tutorial; it now reads as next and
        // still leads through OnClickSkipTraySequence.
        if (goSkipButton != null)
        {
			goSkipButton.SetActive(true);
		}
		SkipButtonText.text = LORNETIALocalization.Get("!!BUTTON_NEXT");
	}

	// Get bar destination and return position (or make it dynamic using tween to center along NxM grid)
	Transform GetDestSmallTray(int slot)
    {
		// Maps a slot index to its grid anchor; the slot must be within the grid array's bounds.
		var trayPoint = GachaTrayGridSmall[slot];
		return trayPoint.transform;
    }

	Transform GetDestBigTray(int slot)
    {
		var trayPoint = GachaTrayGridBig[slot];
		return trayPoint.transform;
	}

	/// <summary>
	/// Slots 0 to 2 start empty and slots 3 onward take rewards in order, so the first reward sits
	/// in the centre slot. With five rewards, slots 3 to 6 hold rewards 0 to 3 and
	/// mLastRewardIdxSmall ends at 4.
	/// </summary>
	void InitSmallGachaTray()
    {
        // Populate
        if (GachaTraySmallTiles.Count == 0)
        {
            // On the first run the list is filled with nulls, so PopulateSmallContainer creates
            // the tiles and stores them by slot; later pulls reuse the existing tiles.
            for (int i = 0; i < mSmallTrayMax; i++)
            {
				GachaTraySmallTiles.Add(null);
            }		
        }

        // Small tray init
        for (int i = 0; i < mSmallTrayMax; i++)
        {
			// A reused tile may carry a different Slot from the last pull's rotation; it is
			// reassigned to slot i here.
			var tile = GachaTraySmallTiles[i];
            
            GameObject havingObj = tile == null ? null : tile.gameObject;

            // Left-hand slots are always initialised empty and hidden.
            if(i < mSmallTrayCenter)
            {
                // empty
                PopulateSmallContainer(null, i, havingObj);

			} else if( mRewardEntries.Count > mLastRewardIdxSmall )
            {
                // Populate with radmon
                PopulateSmallContainer(mRewardEntries[mLastRewardIdxSmall], i, havingObj);

				mLastRewardIdxSmall++;
			}
            else
            {
				PopulateSmallContainer(null, i, havingObj);
			}
        }
	}

	/// <summary>
	/// Makes the big tray visible again and spawns the first reward's card before the loop starts.
	/// The loop then pre-spawns each next card after the tray shifts.
	/// </summary>
	void InitBigGachaTray()
    {
        // Big tray init
        GachaBigAttachPoint.GetComponent<CanvasGroup>().alpha = 1;

		// pre-show the first card
		PopulateBigContainer(mRevealItems[0].rewardEntry);
	}

	/// <summary>
	/// Clears the shard count text left over from a previous pull.
	/// </summary>
	void InitShardCounterDisplay()
	{
		val_CurrentShardCount.text = string.Empty;
	}

	/// <summary>
	/// Positions, names and populates one small tile. A tile passed in is reused; otherwise a new
	/// one is created and stored in the list at its slot.
	/// </summary>
	void PopulateSmallContainer(RewardEntry entry, int slot, 
		GameObject inheritObj = null)
	{
		var goContainer = inheritObj;
		// Creates a new tile only when none is passed in.
		if (goContainer == null) goContainer = GachaContainerParentSmall.InstantiateAsChild(GachaContainerPrefabSmall);
		goContainer.transform.localEulerAngles = Vector3.zero;
		// The name encodes the slot as a prefix, which the tray rotation later rewrites; empty
		// tiles are named null.
		goContainer.name = entry != null ? slot.ToString() + "_" + entry.ItemRewarded.GetItemID() : "null";

		Vector3 dest = GetDestSmallTray(slot).position ;

		// Set position
		goContainer.transform.position = dest;

		// The tile takes the layer of its grid anchor so the correct camera renders it.
		goContainer.ChangeLayer(GachaTrayGridSmall[slot].gameObject.layer);

		var serviceScript = goContainer.GetComponent<GachaContainerTileScript>();
        // A null entry hides the tile but still gives it its slot and tray mode.
        if(entry != null)
        {
			goContainer.SetActive(true);
			serviceScript.Populate(entry, PosterTileMode.PosterReveal, false);
			serviceScript.SetPosterTileOnClickCallback(null);
		}else
        {
			goContainer.SetActive(false);
        }
		
		serviceScript.Slot = slot;
		serviceScript.TileMode = GachaContainerTileMode.NewGachaTray;
		
		// don't insert back for running tile
		if (inheritObj == null){
			// Reused tiles already have a list entry, so only new ones are stored.
			GachaTraySmallTiles[slot] = serviceScript;
		}
    }

	/// <summary>
	/// Destroys the current big card and spawns a fresh one, so the big tray holds a single card; a
	/// null entry leaves the new card inactive.
	/// </summary>
	void PopulateBigContainer(RewardEntry entry)
    {
        // Let's destroy the last one and spawn a new one
        GachaBigAttachPoint.transform.DestroyAllChildren();

		var goContainer = GachaBigAttachPoint.InstantiateAsChild(GachaContainerPrefabBig);		
		var serviceScript = goContainer.GetComponent<GachaTrayBigContainerScript>();

        if (entry != null)
        {			
			// Populate is called before activation, so the card is filled in before it becomes
			// visible.
			serviceScript.Populate(entry, true, true);
			goContainer.SetActive(true);
		}
        else
        {
			goContainer.SetActive(false);
        }		
	}

	/// <summary>
	/// Turns the camera off and destroys the box, room and result tiles. In gacha mode it also
	/// restores the main panel's raycaster, removes the blocker and resets the trays.
	/// </summary>
	public void ResetGachaBoxScene()
	{
		PauseFlow = false;
		show(false);

		if (GachaBoxSpawnPoint != null)
		{
			GachaBoxSpawnPoint.transform.DestroyAllChildren();
		}

		if (GachaRoomSpawnPoint != null)
		{
			// Destroying the room here makes PopulateGachaRoom load it again on the next pull.
			GachaRoomSpawnPoint.transform.DestroyAllChildren();
		}
		
		if (GachaResultTileSpawnPoint != null)
		{
			GachaResultTileSpawnPoint.DestroyAllChildren();
		}

		if (GachaMode == GachaModeEnum.Gacha)
		{
			DisableGachaMainPanel(false);
		}

		if (GachaMode == GachaModeEnum.Gacha)
		{
			Singleton<FullscreenBlocker>.Instance.SetActive(false);

			ResetGachaTrays();
		}
	}

	/// <summary>
	/// Hides both trays and resets the small-tray index, so InitSmallGachaTray starts from the
	/// first reward next time.
	/// </summary>
	private void ResetGachaTrays()
	{
        GachaBigTrayPanel.SetActive(false);
        GachaContainerParentBig.SetActive(false);

        HideSmallTrayTween.Play();
        HideSmallTrayButtonsTween.Play();

        mLastRewardIdxSmall = 0;
        mLastRewardIdxBig = 0;
	}

	/// <summary>
	/// Stops the reveal at any point, hides the open displays and the big card, and shows the
	/// result screen behind a black fade. The same handler also closes the sequence after the
	/// reveal has finished.
	/// </summary>
	public void OnClickSkipTraySequence()
	{
		// Works only because the reveal coroutine was started by name.
		StopCoroutine("NewGachaTrayRevealSequence");

		if (mStarCoroutine != null)
		{
			StopCoroutine(mStarCoroutine);
		}
		mStarCoroutine = null;

		// The shard display is hidden only if it is currently active in the hierarchy.
		if (ShardDisplayRoot.activeInHierarchy)
			HideShardDisplayTween.Play();

		// Clearing the attach point in the hide callback also removes any card spawned just before
		// the stop.
		HideBigContainerTween.PlayWithCallback(()=>{
			// We might have spawned in a new one too early so let's kill all 
			GachaBigAttachPoint.transform.DestroyAllChildren();
		});

		// ShowGachaResultScreen runs once the screen is black.
		Singleton<ScreenFadeController>.Instance.ShowBlackFade(ShowGachaResultScreen);
	}

	/// <summary>
	/// Turns the gacha main screen's raycaster off while disabled is true, so it ignores taps
	/// during the sequence; nothing happens if that screen is not open.
	/// </summary>
	private void DisableGachaMainPanel(bool disable)
    {
		UIScreen scrn = Singleton<UIManager>.Instance.TryGetScreen<GachaMainController>();

		if (scrn != null)
		{
			scrn.GetComponent<GraphicRaycaster>().enabled = !disable;
		}
	}

    private void ShowGachaResultScreen()
    {
        // The result screen is queued only for multi-reward pulls; a single reward goes straight
        // back.
        if (mRewardEntries.Count > 1)
        {
            var data = new UIScreen.ScreenInfo();
            data.Add("rewards", mRewardEntries);
            data.Add("gachaName", mGachaEvent.Event.Name);
            Singleton<UIManager>.Instance.QueuePush("frontEnd_gacha_result", data);

            // focus tab to gacha
            Singleton<BottomMenuController>.Instance.OverrideCurrentFocusedMenuForTopIcon = true;
        }

        // The other canvases fade back in and, after CameraFadeTime, the ambience loop stops; the
        // end sequence runs in the same frame.
        StartCoroutine(CanvasFadeBackIn());
        StartGachaEndSequence();
    }

    /// <summary>
    /// Public entry point: marks the sequence active, locks input and registers an empty
    /// back-button handler. StartGachaEndSequence later removes the same delegate.
    /// </summary>
    public void Show(List<RewardEntry> entries, int spinCount, GachaEventStatus gachaEvent)
    {
 		GachaSequenceActive = true;
		InputLock.Lock();

        mRewardEntries = entries;        
		// Registering DoNothing makes the back button do nothing while the sequence runs.
		Singleton<BackButtonManager>.Instance.AddBackCall(DoNothing);
		TriggerGachaOpen(mRewardEntries, gachaEvent);
    }

	void DoNothing()
	{
	}

	/// <summary>
	/// Builds a display order: posters by rarity (highest first), then wrestler and poster ID; then
	/// skins, badges and currencies, each with its own key order. GachaManager then arranges the
	/// combined list.
	/// </summary>
	List<RewardEntry> GetSortedList()
	{
		List<RewardEntry> newList = new List<RewardEntry>();

		// Posters sort by descending rarity because b is compared to a.
		List<RewardEntry> posterList = mRewardEntries.FindAll(m => m.ItemRewarded.ItemType == InventoryItemType.Poster);
		posterList.Sort(delegate (RewardEntry a, RewardEntry b)
		{
			// rarity > wrestlerid > poster id
			if (a.ItemRewarded.Poster.Rarity != b.ItemRewarded.Poster.Rarity)
			{
				return b.ItemRewarded.Poster.Rarity.CompareTo(a.ItemRewarded.Poster.Rarity);
			}

			if (a.ItemRewarded.Poster.WrestlerID != b.ItemRewarded.Poster.WrestlerID)
			{
				return a.ItemRewarded.Poster.WrestlerID.CompareTo(b.ItemRewarded.Poster.WrestlerID);
			}

			return a.ItemRewarded.Poster.ID.CompareTo(b.ItemRewarded.Poster.ID);

		});

		// Badges sort by slot shape, then ascending rarity, then ID.
		List<RewardEntry> badgeList = mRewardEntries.FindAll(m => m.ItemRewarded.ItemType == InventoryItemType.Badge);
		badgeList.Sort(delegate (RewardEntry a, RewardEntry b)
		{
			if (a.ItemRewarded.Badge.Form.SlotShape != b.ItemRewarded.Badge.Form.SlotShape)
			{
				return a.ItemRewarded.Badge.Form.SlotShape.CompareTo(b.ItemRewarded.Badge.Form.SlotShape);
			}

			if (a.ItemRewarded.Badge.Form.Rarity != b.ItemRewarded.Badge.Form.Rarity)
			{
				return a.ItemRewarded.Badge.Form.Rarity.CompareTo(b.ItemRewarded.Badge.Form.Rarity);
			}

			return a.ItemRewarded.Badge.Form.ID.CompareTo(b.ItemRewarded.Badge.Form.ID);
		});

		// Currencies sort by category, then ID.
		List<RewardEntry> currencyList = mRewardEntries.FindAll(m => m.ItemRewarded.ItemType == InventoryItemType.Currency);
		currencyList.Sort(delegate (RewardEntry a, RewardEntry b)
		{
			if (a.ItemRewarded.Currency.CurrencyCategory != b.ItemRewarded.Currency.CurrencyCategory)
			{
				return a.ItemRewarded.Currency.CurrencyCategory.CompareTo(b.ItemRewarded.Currency.CurrencyCategory);
			}

			return a.ItemRewarded.Currency.ID.CompareTo(b.ItemRewarded.Currency.ID);
		});

		// Skins sort by descending rarity, then SSGroupID, then ID.
		List<RewardEntry> skinList = mRewardEntries.FindAll(m => m.ItemRewarded.ItemType == InventoryItemType.Skin);
		skinList.Sort(delegate (RewardEntry a, RewardEntry b)
		{
			if (a.ItemRewarded.Skin.SkinVisual.Rarity != b.ItemRewarded.Skin.SkinVisual.Rarity)
			{
				return b.ItemRewarded.Skin.SkinVisual.Rarity.CompareTo(a.ItemRewarded.Skin.SkinVisual.Rarity);
			}

			if (a.ItemRewarded.Skin.SSGroupID != b.ItemRewarded.Skin.SSGroupID)
			{
				return a.ItemRewarded.Skin.SSGroupID.CompareTo(b.ItemRewarded.Skin.SSGroupID);
			}

			return a.ItemRewarded.Skin.ID.CompareTo(b.ItemRewarded.Skin.ID);
		});

		// add items in a specific sorting order
		newList.AddRange(posterList);
		// Only the four types collected above end up in the result; entries of any other item type
		// are not included.
		newList.AddRange(skinList);
		newList.AddRange(badgeList);
		newList.AddRange(currencyList);

		// then arrange the final reward order
		newList = Singleton<GachaManager>.Instance.ArrangeRewardOrder(newList);

		return newList;
	}

	/// <summary>
	/// Resets the scene in gacha mode, lifts the black fade, restores the music and removes the
	/// back-button handler before clearing the active flag.
	/// </summary>
	void StartGachaEndSequence()
	{
        if (GachaMode == GachaModeEnum.Gacha)
        {
			ResetGachaBoxScene();
        }

		Singleton<ScreenFadeController>.Instance.HideBlackFade(null);

		StartCoroutine(RestoreMusicVolume(2.0f));

		// Must remove the same delegate that Show added.
		Singleton<BackButtonManager>.Instance.RemoveBackCall(DoNothing);
		GachaSequenceActive = false;
	}

	// Update is called once per frame
	public void Update()
	{
	}

	/// <summary>
	/// Keeps the reveal camera on except while IsLastItem is set.
	/// </summary>
	public void UpdateGachaSceneCam()
	{
		RayCastTargetCam.enabled = !IsLastItem;
	}

	#region Gacha Entry Show/Close events and Callbacks

	/// <summary>
	/// Runs only when the reveal camera is off, so it cannot start while a gacha sequence is
	/// showing.
	/// </summary>
	public void OpenBackstage()
	{
		// Clears the gacha title, blocks input and shows the scene behind a black fade.
		if (!RayCastTargetCam.enabled)
		{
			GachaBoxName.text = string.Empty;
			if (GachaBoxTitleBarGroup != null)
			{
				GachaBoxTitleBarGroup.SetActive(false);
			}

			Singleton<FullscreenBlocker>.Instance.SetActive(true);

			Singleton<ScreenFadeController>.Instance.ShowBlackFade(OpenBackstageCallback);
		}
	}

	/// <summary>
	/// Shows the scene while the screen is black, then releases input once the fade has lifted.
	/// </summary>
	void OpenBackstageCallback()
	{
		show(true);

		Singleton<ScreenFadeController>.Instance.HideBlackFade(UnlockInput);
	}

	public void CloseBackstage()
	{
        Singleton<ScreenFadeController>.Instance.ShowBlackFade(CloseBackstageCallback);
	}

	/// <summary>
	/// Removes the blocker and hides the scene while the screen is black, then fades back in.
	/// </summary>
	void CloseBackstageCallback()
	{
        Singleton<FullscreenBlocker>.Instance.SetActive(false);

		show(false);
		Singleton<ScreenFadeController>.Instance.HideBlackFade(null);
	}

	#endregion

	/// <summary>
	/// Toggles both the camera component and its GameObject, and blocks toasts while the scene is
	/// shown.
	/// </summary>
	private void show(bool doShow)
	{
		RayCastTargetCam.enabled = doShow;
		RayCastTargetCam.gameObject.SetActive(doShow);

		if(ToastController.HasInstance)
        {
			ToastController.Instance.block = doShow;
		}		
	}

	/// <summary>
	/// Lowers the music by deltaTime/fadespeed per frame until it reaches TargetVolume. With
	/// fadespeed 2, going from 1.0 to 0 takes about two seconds.
	/// </summary>
	public IEnumerator LowerMusicVolume(float fadespeed = 2.0f)
	{
		mMusicAudioSource = Singleton<LORNETIAMusicController>.Instance.GetMusicSource();
		mOriginalVolume = mMusicAudioSource.volume;
		// The volume can step slightly below TargetVolume on the last frame.
		while (mMusicAudioSource.volume > TargetVolume)
		{
			mMusicAudioSource.volume -= Time.deltaTime / fadespeed;
			yield return 0;
		}
	}

	/// <summary>
	/// Smoothly fades volume up to its original state
	/// </summary>
	public IEnumerator RestoreMusicVolume(float fadespeed = 2.0f)
	{
		// Does nothing if LowerMusicVolume never ran, because the source is captured there.
		if (mMusicAudioSource != null)
		{
			while (mMusicAudioSource.volume < mOriginalVolume)
			{
				mMusicAudioSource.volume += Time.deltaTime / fadespeed;
				yield return 0;
			}
		}
	}

	/// <summary>
	/// Starts loading the icon early and sets the flag so the next CounterSequence doesn't load it
	/// again.
	/// </summary>
	void PreloadCurrencyIcon(CurrencyData awardedCurrency)
    {
		isIconPreloaded = true;
		LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(awardedCurrency.IconTexture, CounterCurrencyIcon, loadAssetBundleCallback: null, loadTextureCallback: null);
	}

	/// <summary>
	/// Advances the running counter for this currency, then either shows the counter, switches it
	/// to the new currency or refreshes it. The key must already exist from InitCurrencyCounters.
	/// </summary>
	void DisplayCounter(CurrencyData awardedCurrency, int awardedValue)
	{
		// For example, a counter of 100 with 60 awarded animates 100 to 160 and stores 160 for the
		// next conversion.
		int startingValue = currencyCounters[awardedCurrency.ID];
		int endingValue = startingValue + awardedValue;
		currencyCounters[awardedCurrency.ID] = endingValue;

		// A hidden counter is shown and ticked; a visible one changes currency with a transition,
		// or replays the show-now tween when the currency is the same.
		if (!isCounterVisible)
		{
			isCounterVisible = true;
			isCounterFading = false;
			ShowCounterTween.Play();
			StartCoroutine(CounterSequence(0.2f, awardedCurrency.IconTexture, startingValue, endingValue));
		}
		else if (currentCurrencyID != awardedCurrency.ID)
		{
			// The change tween gets 0.1 seconds before the counter starts ticking.
			StartCoroutine(ChangeCounterSequence(awardedCurrency.IconTexture, startingValue, endingValue));
		}
		else if (currentCurrencyID == awardedCurrency.ID)
		{
			ShowCounterNowTween.Play();
			StartCoroutine(CounterSequence(0.2f, awardedCurrency.IconTexture, startingValue, endingValue));
		}

		// Store for later checks
		currentCurrencyID = awardedCurrency.ID;
	}

	/// <summary>
	/// Plays the swap tween, waits briefly, then starts the tick-up with the new icon along with
	/// the counter sound.
	/// </summary>
	IEnumerator ChangeCounterSequence(string curIconPath, int startingValue, int endingValue)
	{
		ChangeCounterTween.Play();
		yield return new WaitForSeconds(0.1f);
		StartCoroutine(CounterSequence(0.2f, curIconPath, startingValue, endingValue));
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(GachaCounterSound);
	}

	/// <summary>
	/// Sets the start value, waits startDelay, then ticks toward the end value at a rate that spans
	/// the tick-up tween's first tween duration. It finishes by scheduling the counter to close.
	/// </summary>
	IEnumerator CounterSequence(float startDelay, string curIconPath, int startingValue, int endingValue)
	{
		// Loads the icon unless PreloadCurrencyIcon already did; the flag is cleared in both
		// cases.
		if (!isIconPreloaded)
		{
			LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(curIconPath, CounterCurrencyIcon, loadAssetBundleCallback: null, loadTextureCallback: null);
		}
		isIconPreloaded = false;
		val_CounterCurrencyTotal.text = startingValue.ToString();
		yield return new WaitForSeconds(startDelay);

		// play the number update in here
		TickUpCounterTween.Play();

		float displayValue = startingValue * 1f;
        // The rate is the difference over the duration. For example, 100 to 160 with a 0.5-second
        // tween gives 120 per second.
        float speed = ((endingValue * 1f) - (startingValue * 1f)) / TickUpCounterTween.Tweens[0].duration;
        bool isAnimating = true;
		while(isAnimating)
		{
			// The loop ends as soon as the displayed value reaches the end value; if the end value
			// is not above the start, it writes the end value on the first frame.
			if(displayValue >= endingValue)
            {
				isAnimating = false;
				val_CounterCurrencyTotal.text = endingValue.ToString();
			}
			else
            {
				displayValue += Time.deltaTime * speed;
				if(displayValue > endingValue)
                {
					displayValue = endingValue;
                }
				val_CounterCurrencyTotal.text = Mathf.RoundToInt(displayValue).ToString();
			}
			yield return 0;
		}

		// Wait then fade out counter if no new one appears
		StartCoroutine(LingerCloseCounter(0.5f));
	}

	/// <summary>
	/// Sets the fading flag, waits, and hides the counter only if the flag is still set; the hide
	/// callback then marks the counter as not visible.
	/// </summary>
	IEnumerator LingerCloseCounter(float lingerDelay)
	{
		isCounterFading = true;
		yield return new WaitForSeconds(lingerDelay);
		// Setting isCounterFading back to false during the delay cancels this hide.
		if (isCounterFading)
		{
			HideCounterTween.PlayWithCallback(() => { isCounterVisible = false; } );
		}
	}

	/// <summary>
	/// Builds the per-currency starting balances for this pull from the saved balance, minus what
	/// this pull's rewards add. The three cases are: skins converted to currency, duplicate posters
	/// and their shard type, and character shard currency.
	/// </summary>
	void InitCurrencyCounters(List<RewardEntry> rewards)
	{
		currencyCounters = new Dictionary<string, int>();

		foreach(var r in rewards)
        {
			// Entries with a conversion take only this branch, and only skin-to-currency
			// conversions are counted.
			if(r.ConvertedToItem != null)
            {
                // Counters start from the balance before this pull's rewards
                if (r.ItemRewarded.ItemType == InventoryItemType.Skin && r.ConvertedToItem.ItemRewarded.ItemType == InventoryItemType.Currency)
                {
                    var currency = r.ConvertedToItem.ItemRewarded.Currency;
                    if (!currencyCounters.ContainsKey(currency.ID))
                    {
                        currencyCounters.Add(currency.ID,
                            PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(currency.ID));
                    }

                    currencyCounters[currency.ID] -= r.ConvertedToItem.Amount;
                }
            }
            else if (r.ItemRewarded.Poster != null && r.ItemRewarded.PosterUsage == PosterUsageType.Dupe)
            {
                // A duplicate poster counts toward its wrestler's shard currency by its DupeValue.
                var currency = r.ItemRewarded.Poster.WrestlerToRecruit.ShardType;
                if (!currencyCounters.ContainsKey(currency.ID))
                {
                    currencyCounters.Add(currency.ID, PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(currency.ID));
                }

                currencyCounters[currency.ID] -= r.ItemRewarded.Poster.DupeValue;
            }
			else if (r.ItemRewarded.Currency != null && r.ItemRewarded.Currency.CurrencyCategory == CurrencyCategoryEnum.CharacterShard)
			{
				// Shard rewards count toward their own currency by the reward amount. If several
				// entries share a currency, their amounts are all subtracted from the one balance.
				var currency = r.ItemRewarded.Currency;
				if (!currencyCounters.ContainsKey(currency.ID))
				{
					currencyCounters.Add(currency.ID, PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(currency.ID));
				}

				currencyCounters[currency.ID] -= r.Amount;
			}
		}
	}

	// Special thing for jaeger shard game face shows after the gacha
	// Special method for fillup counter thats an icon and turns a rounded mask away to the right
	public UITweenController ShowShardDisplayTween;
	public UITweenController HideShardDisplayTween;

    public UITweenController ShardDisplayToActivateTween;
    public UITweenController ShardDisplayToPromoteTween;

    public UITweenController ShowShardCurrentCountTween;
	public UITweenController ShowShardCurrentToBarTween;

    public UITweenController HologramNotReadyTween;
    public UITweenController HologramReadyTween;

    public UITweenController CornerShardToShardDisplayTween;
    public UITweenController CenterShardToShardDisplayTween;

	public UITweenController FadeOutShardCounterFillUpTween;
	public GameObject ShardCounterRoot;
	public UnityEngine.UI.Image ShardCounterFillUpMask;
	/// <summary>
	/// Handle of the running fill-up, kept so a new fill-up can stop the previous one.
	/// </summary>
	Coroutine shardCounterFillUpCo;
	/// <summary>
	/// Handle of the running star sequence, stopped whenever SetRarityStars is called again.
	/// </summary>
	Coroutine StarRevealCo;
	bool isShardDisplayVisible = false;

	Coroutine shardDisplayCo;
	bool isShardDisplayAnimating = false;
	bool isShardSequenceRunning = false;

	/// <summary>
	/// Set by the portrait load callback; the reveal loop waits on it before showing the shard
	/// display.
	/// </summary>
	bool isPortraitLoaded;

	public UITweenController HideBigContainerTween;
	public UITweenController PrepShardDisplayTween;

	/// <summary>
	/// Stops any fill-up already running, resets the counter view to empty, then starts a new
	/// count-up after StartingDelay.
	/// </summary>
	public void ShardCounterFillup(int shardCount, float StartingDelay)
    {
		// Stopping the old routine avoids two fill-ups writing the same text and mask.
		if(shardCounterFillUpCo != null)
        {
			StopCoroutine(shardCounterFillUpCo);
        }

		ShardCounterRoot.SetActive(true);
		ShardCounterRoot.GetComponent<CanvasGroup>().alpha = 1;
		ShardCounterFillUpMask.fillAmount = 0;
		val_CurrentShardCount.text = string.Empty;
		currentShardCountBG.SetActive(false);

		shardCounterFillUpCo = StartCoroutine(ShardCounterFillUpSequence(shardCount, StartingDelay));
	}

	/// <summary>
	/// After the delay, counts x0 up to xN over 0.3 seconds while the mask fills, shows the
	/// background, waits 0.3 seconds, then fades out.
	/// </summary>
	IEnumerator ShardCounterFillUpSequence(int shardCount, float StartingDelay)
    {
		yield return new WaitForSeconds(StartingDelay);

		float pctComplete = 0;
		float timePassed = 0;
		float timeDuration = 0.3f;

		while (pctComplete < 1)
		{
			timePassed += Time.deltaTime;
			// For example, for 12 shards, about halfway through (0.15 seconds) it reads x6.
			pctComplete = timePassed / timeDuration;

			val_CurrentShardCount.text = "x" + Mathf.RoundToInt(Mathf.Lerp(0, shardCount, pctComplete)).ToString();

			ShardCounterFillUpMask.fillAmount = pctComplete;

			yield return null;
		}

		currentShardCountBG.SetActive(true);
		yield return new WaitForSeconds(0.3f);

		FadeOutShardCounterFillUpTween.Play();
	}

	/// <summary>
	/// Callback for the portrait texture load; only the flag is used and the arguments are ignored.
	/// </summary>
	public void PortraitLoaded(string str, Texture tex, object obj)
	{
		isPortraitLoaded = true;
	}

	private void ShardDisplayAnimComplete()
	{
		isShardDisplayAnimating = false;
	}

    /// <summary>
    /// Sets the stars immediately through WrestlerTileScript, then starts a sequence that redraws
    /// them, optionally one at a time and with the last one pulsing.
    /// </summary>
    void SetRarityStars(int numToShow, bool pulseLast, bool animate)
    {
        // The static call shows the final count at once; the coroutine below then redraws it.
        WrestlerTileScript.SetRarityStars(numToShow, RarityStars);

        if (StarRevealCo != null)
        {
            StopCoroutine(StarRevealCo);
        }

        // Any earlier sequence is stopped first so two sequences cannot toggle the same stars.
        StarRevealCo = StartCoroutine(SetRarityStarSequence(numToShow, pulseLast, animate));
    }

    /// <summary>
    /// Turns all stars and pulses off, then turns on the first numToShow stars with a 0.1-second
    /// wait per star when animating.
    /// </summary>
    IEnumerator SetRarityStarSequence(int numToShow, bool pulseLast, bool animate)
    {
        // Animate this later(each star separately) if desired
        float waitStep = animate ? 0.1f : 0.0f;

        yield return new WaitForSeconds(waitStep);

        // Assumes the pulse array is at least as long as the star array, since the loop below
        // indexes both with the same i.
        for (int i = 0; i < RarityStarsPulse.Length; i++)
        {
            RarityStarsPulse[i].SetActive(false);
        }

        for (int i = 0; i < RarityStars.Length; i++)
        {
            RarityStars[i].SetActive(false);
        }

        // At most one star pulses, replacing the solid star at that index.
        bool pulseSet = false;
        for (int i = 0; i < RarityStars.Length; i++)
		{
			// Turns on for total count
			if (i < numToShow) {
				RarityStars[i].SetActive(true);
				yield return new WaitForSeconds(waitStep);
			}

			// Just turns on for step after counter turns on (count of 2, so 2nd star)
			if (pulseLast && !pulseSet) {
				// The pulse goes on the last shown star, or on the final star if numToShow is 0 or
				// larger than the array. For example, with 5 stars and numToShow 3, star index 2
				// pulses; with numToShow 7, index 4 pulses.
				if (numToShow - 1 == i || i == RarityStars.Length - 1) {
					RarityStars[i].SetActive(false);
					RarityStarsPulse[i].SetActive(true);
					pulseSet = true;
				}
			}
		}

        // Clears the stored handle once the sequence has run to its end.
        StopStarRevealCo();
    }

    void StopStarRevealCo()
    {
        if (StarRevealCo != null)
        {
            StopCoroutine(StarRevealCo);
        }
        StarRevealCo = null;
    }

	/// <summary>
	/// Fades every other canvas in the scene and records its fader. Canvases on this object, under
	/// persistent, particle, gacha or popup parents, or carrying the tutorial controller, are
	/// skipped.
	/// </summary>
	public void CanvasFadeOut()
	{
		CanvasFaders = new List<CanvasFader>();

		// FindObjectsOfType returns only active objects, so canvases that are inactive now are not
		// faded.
		Canvas[] canvasArray = FindObjectsOfType(typeof(Canvas)) as Canvas[];
		foreach (Canvas currCanvas in canvasArray)
		{
			// Ignore this one, or the maincam because it has forced world

			if (currCanvas.gameObject == this.gameObject) continue;
			// Canvases under these components stay visible during the sequence.
			if (currCanvas.gameObject.GetComponentInParent<PersistentObject>() != null) continue;
			if (currCanvas.gameObject.GetComponentInParent<ParticleCanvasController>() != null) continue;
			if (currCanvas.gameObject.GetComponentInParent<GachaSequenceController>() != null) continue;
			if (currCanvas.gameObject.GetComponentInParent<SimplePopupController>() != null) continue;
			if (currCanvas.gameObject.GetComponent<TutorialController>() != null) continue;
						
			// A CanvasFader is added to any canvas that lacks one.
			CanvasFader fader = currCanvas.gameObject.GetComponent<CanvasFader>();
			if (fader == null)
            {
				fader = currCanvas.gameObject.AddComponent<CanvasFader>();
			}
			fader.FadeStart(CameraFadeTime);
			CanvasFaders.Add(fader);
		}
	}

	/// <summary>
	/// Fades the recorded canvases back in, clears the list, and stops the ambience loop after
	/// CameraFadeTime.
	/// </summary>
	IEnumerator CanvasFadeBackIn()
	{
		for (int i = 0; i < CanvasFaders.Count; i++)
		{
			// Canvases destroyed during the sequence compare equal to null and are skipped.
			if (CanvasFaders[i] != null)
			{
                CanvasFaders[i].FadeBackIn(CameraFadeTime);
			}
		}

		// Clearing the list stops a later fade-in from acting on the same canvases again.
		CanvasFaders.Clear();

		// The ambience stops only after the fade-back time has passed.
		yield return new WaitForSeconds(CameraFadeTime);
        Singleton<LORNETIASoundPlayer>.Instance.StopLoopSound(GachaAmbience);
    }
}
