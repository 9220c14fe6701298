/*
 * Plays a one-time presentation when a roster wrestler is promoted to a higher rarity or
 * activated, and remembers across sessions which wrestler groups still owe that presentation. The
 * queue methods keep group IDs in a list for activations and a dictionary of saved pre-promotion
 * wrestler state for promotions. Both are written to PlayerPrefs after each change and reloaded in
 * Start. StartEvoEnhanceSequence captures the new and previous wrestler, builds flying shard
 * tokens for promotions, and runs the EvoEnhanceSequence coroutine, which ends by showing the
 * tap-to-continue prompt. OnClickAdvance then stops that coroutine and runs FinishEvoSequence,
 * which tears everything down and invokes the caller's callback. The counters mFlyingCount and
 * mEnergyShotCount are shared between the coroutine and the tween callbacks, and the coroutine
 * waits on them to know when to move on.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using System.Text;

public class EvoSequenceController : Singleton<EvoSequenceController> {
	/// <summary>
	/// Mode of the sequence in progress. It is set by StartEvoEnhanceSequence and put back to None
	/// near the end of FinishEvoSequence.
	/// </summary>
	private EvoSequenceMode mCurrentEvoMode = EvoSequenceMode.Promote;
	public EvoSequenceMode CurrentEvoMode { get { return mCurrentEvoMode; } }

	/// <summary>
	/// Set at the start of EvoEnhanceSequence. It is cleared when that coroutine reaches its end,
	/// when the player advances, or by CleanupAfterSequence. IsEvoActive reports it.
	/// </summary>
	public bool mEvoSequenceActive = false;
	/// <summary>
	/// Raised when the sequence starts and cleared only by OnClickAdvance.
	/// </summary>
	public bool mWaitingForAdvance = false;
 
	[Header("----EvoSequenceVFX")]
    public AudioClip ActivateEnhanceSound;
	public GameObject EvoVFX_Flash;
	public GameObject EvoVFX_Elec;
	public GameObject EvoVFX_Circle;
 
	/// <summary>
	/// Roster hub screen, looked up lazily by Init. It supplies the shard tile that promotion
	/// tokens copy, and it is quick-hidden and restored around the sequence.
	/// </summary>
	RosterSuperstarHubController mHubCtr = null;

	[Header("----Rarity Stars")]
	public GameObject RarityStarPrefab;
	public Transform RarityStarRoot;

	[Header("----Low Res Stuff")]
	public Image SSPortrait2D;
	public GameObject SSPortrait2DObj;
	public UITweenController FadeIn2DSSTween;
	public GameObject LoresMainFXPrefab;

	/// <summary>
	/// Handle of the running EvoEnhanceSequence, kept so StopEvoEnhanceSequence can stop it.
	/// </summary>
	Coroutine EvoEnhanceCo;

	[Header("----Flying Tokens")]
	public GameObject TopLayerParent;
	public GameObject FlyingTokenParent;
	public GameObject FlyingTokenPrefab;
	public GameObject FlyStartVFXPrefab;
	public GameObject FlyEndVFXPrefab;
	public GameObject FlyStartTarget;
	public GameObject PosterBurnTarget;

	public float TimeTillPeakSequence;
	public float TimeTillPeakSeqFuse;

	public iTween.EaseType FlyCurveEase;
	public iTween.EaseType FlyInCurveEase;
	public iTween.EaseType StarFlyInCurveEase;
	public iTween.EaseType RemoveUpgradesCurveEase;

	public GridLayoutGroup SlotParent;
	public GameObject SlotPlaceholder;

	[Header("----Stamp/Banner")]
	public UITweenController PlayBannerTween;
	public UITweenController HideBannerTween;
	public LORNETIATextMeshProUGUI BannerText;
	public UITweenController PlayStampTween;
	public UITweenController BurstAfterStampTween;
	public UITweenController HideStampTween;
	public UITweenController StarGridEnterTween;
	public UITweenController GrowStarGridTween;
	public GameObject UnlockFeaturePrefab;
	public AudioClip StartEnhanceSound;
	public AudioClip BannerSound;

	List<GameObject> mFusingStars = new List<GameObject>();
	/// <summary>
	/// Star tiles currently parented under RarityStarRoot. PopulateStars destroys and rebuilds
	/// them.
	/// </summary>
	List<RarityStarTileScript> mStarObjects = new List<RarityStarTileScript>();

	/// <summary>
	/// Scale that non-promote tokens tween to in FlyTokenIn on devices that are not low-end.
	/// </summary>
	public float PosterMeshTargetSize = 900f;

	/// <summary>
	/// A group already queued is not added twice, but the prefs are rewritten in either case.
	/// </summary>
	public void QueueActivatePresentation(string ssgroup){
		if (!newActivates.Contains(ssgroup)){ 
			newActivates.Add(ssgroup);
		}
		SaveToPlayerPrefs();
	}

	/// <summary>
	/// Removing a group that is not queued changes nothing, but the prefs are still rewritten.
	/// </summary>
	void RemoveActivate(string ssgroup){
		newActivates.Remove(ssgroup);
		SaveToPlayerPrefs();
	}
	
	/// <summary>
	/// Static so the stored key can be cleared even when no instance exists. The in-memory list is
	/// cleared only when an instance is alive.
	/// </summary>
	public static void RemoveAllActivates()
	{
		if(Singleton<EvoSequenceController>.HasInstance)
			Singleton<EvoSequenceController>.Instance.newActivates.Clear();
		PlayerPrefs.DeleteKey(NEW_ACTIVATES_KEY);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Snapshots the wrestler before promotion, keyed by its GroupID. A second promotion of the
	/// same group replaces the earlier snapshot, so one entry per group is kept.
	/// </summary>
	public void QueuePromotePresentation(WrestlerItem prevWrestler){
		Dictionary<string, object> wrestlerDict = new Dictionary<string, object>();
		prevWrestler.SaveToDict(wrestlerDict);

		string ssgroup = prevWrestler.Form.GroupID;

		if (newPromotes.ContainsKey(ssgroup)) {
			newPromotes[ssgroup] = wrestlerDict;
		} else {
			newPromotes.Add (ssgroup, wrestlerDict);
		}

		SaveToPlayerPrefs ();
	}

	public void RemovePromote(string ssgroup){
		newPromotes.Remove (ssgroup);
		SaveToPlayerPrefs ();
	}

	/// <summary>
	/// Activation wins over promotion when a group is queued for both. With neither, the method
	/// returns false and mode None.
	/// </summary>
	public bool ShouldShowPresentation(string ssgroup, out EvoSequenceMode mode){
		bool show = false; 
		mode = EvoSequenceMode.None;

		if (newActivates.Contains (ssgroup)){
			mode = EvoSequenceMode.Activate;
			show = true;
		}else if (newPromotes.ContainsKey (ssgroup)){
			mode = EvoSequenceMode.Promote;
			show = true;
		}

		return show;
	}

	/// <summary>
	/// Rebuilds a WrestlerItem from the stored dictionary. It returns false and a null wrestler
	/// when the group has no pending promotion.
	/// </summary>
	public bool TryGetPrevWrestler(string ssgroup, out WrestlerItem wrestler){
		Dictionary<string,object> wrestlerDict;
		if (newPromotes.TryGetValue(ssgroup, out wrestlerDict)){
			wrestler = new WrestlerItem(wrestlerDict, false);
			return true;
		}

		wrestler = null;
		return false;
	}

	const string NEW_ACTIVATES_KEY = "lornetia_new_activates";
	const string NEW_PROMOTES_KEY = "lornetia_new_promotes";
	/// <summary>
	/// Group IDs are stored comma-joined. An ID must not itself contain a comma, or it comes back
	/// as two entries on reload.
	/// </summary>
	const char SEPARATOR = ',';
	List<string> newActivates = new List<string>();
	/// <summary>
	/// Maps each group ID to the dictionary that WrestlerItem.SaveToDict produced. It round-trips
	/// through JSON.
	/// </summary>
	Dictionary<string, Dictionary<string, object>> newPromotes = new Dictionary<string, Dictionary<string, object>>();

	/// <summary>
	/// The prefab references are swapped for their fixed versions before anything instantiates
	/// them. The pending presentations are then loaded.
	/// </summary>
	void Start(){
		FlyEndVFXPrefab = LORNETIAPrefabManager.Instance.FixPrefab(FlyEndVFXPrefab) as GameObject;
		FlyStartVFXPrefab = LORNETIAPrefabManager.Instance.FixPrefab(FlyStartVFXPrefab) as GameObject;
		HitPulseFXPrefab = LORNETIAPrefabManager.Instance.FixPrefab(HitPulseFXPrefab) as GameObject;
		StarburstFXPrefab = LORNETIAPrefabManager.Instance.FixPrefab(StarburstFXPrefab) as GameObject;
		FlyingTokenPrefab = LORNETIAPrefabManager.Instance.FixPrefab(FlyingTokenPrefab) as GameObject;
		LoadFromPlayerPrefs();
	}

	/// <summary>
	/// A missing or empty key leaves the defaults in place. For example, the stored text "a,b"
	/// becomes the list ["a","b"]. Promotions are merged into the existing dictionary by key,
	/// overwriting any entry with the same key.
	/// </summary>
	void LoadFromPlayerPrefs(){
		var text = PlayerPrefs.GetString(NEW_ACTIVATES_KEY);
		if (!string.IsNullOrEmpty(text)){
			newActivates = new List<string> (text.Split (SEPARATOR));
		}

		text = PlayerPrefs.GetString(NEW_PROMOTES_KEY);
		if (!string.IsNullOrEmpty(text)){
			// The JSON root is expected to be an object whose values are themselves objects. Any
			// other shape fails at these casts.
			foreach (KeyValuePair<string, object> promote in (Dictionary<string, object>)MiniJSON.Json.Deserialize (text)){
				newPromotes[promote.Key] = (Dictionary<string, object>)promote.Value;
			}
		}
	}
	/// <summary>
	/// Both keys are written on every save, whichever collection changed. An empty activation list
	/// is written as an empty string, which LoadFromPlayerPrefs treats as nothing stored.
	/// </summary>
	void SaveToPlayerPrefs(){
		PlayerPrefs.SetString (NEW_ACTIVATES_KEY, string.Join (SEPARATOR.ToString (), newActivates.ToArray ()));
		PlayerPrefs.SetString (NEW_PROMOTES_KEY, MiniJSON.Json.Serialize(newPromotes));
		PlayerPrefs.Save ();
	}

	/// <summary>
	/// Resolves the hub only once. Later calls keep the first screen found.
	/// </summary>
	void Init()
	{
		if (mHubCtr == null) {
			mHubCtr = Singleton<UIManager>.Instance.TryGetScreen<RosterSuperstarHubController>();
		}
	}

	/// <summary>
	/// Builds an inactive token copy. It is populated from tr and the sprite, parented under
	/// FlyingTokenParent and moved to that parent's layer so it renders with it. Its scale is reset
	/// to one unless useLocalScale copies tr's scale.
	/// </summary>
	public EvoSequenceTokenTileScript GetDuplicatedObj(Transform tr, bool useLocalScale, Sprite sp){
		GameObject newObj = Instantiate(FlyingTokenPrefab);
		EvoSequenceTokenTileScript tileScript = newObj.GetComponent<EvoSequenceTokenTileScript>();
		
		tileScript.Populate(tr, sp);
		
		newObj.gameObject.transform.SetParent(FlyingTokenParent.transform);
		newObj.gameObject.ChangeLayer(FlyingTokenParent.layer);
		if (!useLocalScale) {
			newObj.gameObject.transform.localScale = Vector3.one;
		} else {
			newObj.gameObject.transform.localScale = tr.localScale;
		}
		
		newObj.gameObject.SetActive(false);
		
		return tileScript;
	}
 
	/// <summary>
	/// Parallel lists: the same index in both refers to the same token.
	/// </summary>
	List<GameObject> mTokenImages = new List<GameObject>(); 
	List<EvoSequenceTokenTileScript> mTokenScripts = new List<EvoSequenceTokenTileScript>();

	WrestlerItem mPrevWrestler;
	WrestlerItem mNewWrestler;
 
	/// <summary>
	/// Invoked at the end of FinishEvoSequence. It is replaced on every start.
	/// </summary>
	System.Action callback = null;

	/// <summary>
	/// Builds the token set for a promotion and starts EvoEnhanceSequence. A null wrestler falls
	/// back to the player's current wrestler.
	/// </summary>
	public void StartEvoEnhanceSequence(WrestlerItem wrestler, EvoSequenceMode evoSequenceMode = EvoSequenceMode.Promote, System.Action callback = null) {
		InputLock.Lock();
		mCurrentEvoMode = evoSequenceMode;
		this.callback = callback;

		if (wrestler != null) {
			mNewWrestler = wrestler;
		} else {
			mNewWrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler ();
		}

		if (mCurrentEvoMode == EvoSequenceMode.Promote) {
			// The previous form is the same group one rarity lower. For example, a new rarity of 4
			// builds the group's rarity-3 wrestler.
			mPrevWrestler = new WrestlerItem (mNewWrestler.GetWrestlerIDWithSSGroupRarity (mNewWrestler.Form.Rarity - 1));
		} else {
			// For Activate the previous and new wrestler are the same object, so both star rows
			// show the same rarity.
			mPrevWrestler = mNewWrestler;
		}

		// The pending activation is dropped as soon as playback starts, so it stays removed even
		// if the sequence is stopped midway.
		if (evoSequenceMode == EvoSequenceMode.Activate){
			RemoveActivate(mNewWrestler.Form.GroupID);
		}
		
		LockBottomMenu ();
		Init ();

		mTokenImages.Clear ();
		mFusingStars.Clear ();

		LORNETIASoundPlayer.Instance.PlayOneShot (StartEnhanceSound);
		
		// Low-end devices show a 2D portrait instead of the 3D model, so the large portrait is
		// loaded here.
		if (KFFLODManager.IsLowEndDevice ()) {
			LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage (mNewWrestler.Form.PortraitTextureBig, SSPortrait2D);
		}

		if (mCurrentEvoMode == EvoSequenceMode.Promote) {
			ItemTileScript shard = mHubCtr.GetShardItemTile ();
			Sprite spriteShard = shard.itemImage.sprite;

			float powerLevelDuration = 1.7f;
			int count = 15;
			// create multiple instances of tokens.
			for (int i = 0; i < count; i++) {
				// Token 0 starts on the real shard tile and flies first. The other tokens are
				// placed at the poster target and stay hidden until the burst loop reveals them
				// one by one.
				Transform t = null;
				if (i == 0) {
					t = shard.transform;
				} else {
					t = PosterBurnTarget.transform;
				}
				EvoSequenceTokenTileScript tileScript = GetDuplicatedObj (t, false, spriteShard);

				mTokenImages.Add (tileScript.gameObject);
				mTokenScripts.Add (tileScript);
				if (i == 0) {
					tileScript.gameObject.SetActive(true);
					// Spreads the 15 bursts across 1.7 seconds. For example, with an
					// EnergyShotDuration of 0.3 the interval is (1.7 - 0.3) / 14 = 0.1 seconds.
					BurstInterval = (powerLevelDuration - tileScript.EnergyShotDuration) / (count - 1);
				} else {
					tileScript.gameObject.SetActive (false);
				}
				// Token animators start disabled. TriggerFlyAnimator turns one on only after that
				// token's fly-out tween completes.
				tileScript.tokenAnimator.enabled = false;

			}

			// The real shard tile is hidden while its copy flies. EvoEnhanceSequence shows it
			// again before the bursts.
			mHubCtr.GetShardItemTile ().gameObject.SetActive (false);
		}

		EvoEnhanceCo = StartCoroutine (EvoEnhanceSequence ());

		Singleton<FrontEndWrestlerController>.Instance.SwitchWrestlerCam(WrestlerCamMode.FaceSide);

		// StartCoroutine runs EvoEnhanceSequence up to its first yield immediately, so that
		// coroutine's own Lock call has already run before this Unlock.
		InputLock.Unlock();
	}

	/// <summary>
	/// StopAllCoroutines also ends the fades, bursts, star staggering and music fades that this
	/// component started, not only the main sequence.
	/// </summary>
	public void StopEvoEnhanceSequence() {
		if (EvoEnhanceCo != null) {
			StopCoroutine (EvoEnhanceCo);
		}

		EvoEnhanceCo = null;
		StopAllCoroutines ();
	}

	public void HideBottomMenu() {
		if (Singleton<BottomMenuController>.Instance.CheckMenuStatus () == BottomMenuController.BottomMenuStatus.ShowExpanded) {
			Singleton<BottomMenuController>.Instance.HideBottomMenuButtons ();
		}
	}

	/// <summary>
	/// DoNothing is registered as the back-button handler for the duration of the sequence.
	/// UnlockBottomMenu removes the same delegate.
	/// </summary>
	public void LockBottomMenu() {
		HideBottomMenu ();
		Singleton<BackButtonManager>.Instance.AddBackCall(DoNothing);
		Singleton<BottomMenuController>.Instance.LockExpandButton(true);
	}

	public void UnlockBottomMenu() {
		Singleton<BackButtonManager>.Instance.RemoveBackCall(DoNothing);
		Singleton<BottomMenuController>.Instance.LockExpandButton(false);
	}

	void DoNothing() {
	}

	public bool IsEvoActive() {
		return mEvoSequenceActive;
	}

	/// <summary>
	/// Expects a Canvas on this GameObject.
	/// </summary>
	public void EnableCanvas(bool enable) {
		Canvas canvas = this.gameObject.GetComponent<Canvas> ();
		canvas.enabled = enable;
	}

	[Header("----Camera Fader")]
	public float CameraFadeTime = 1f;

	/// <summary>
	/// Holds the faders started by CanvasFadeOut, so CanvasFadeBackIn reverses exactly those
	/// canvases.
	/// </summary>
	List<CanvasFader> CanvasFaders = new List<CanvasFader>();

	/// <summary>
	/// Fades every canvas in the scene except this one, those under a PersistentObject or
	/// ParticleCanvasController, and tutorial canvases. A CanvasFader is added to any canvas that
	/// lacks one.
	/// </summary>
	public IEnumerator CanvasFadeOut() {
		InputLock.Lock ();

		// The hub is quick-hidden before any canvas starts fading.
		if (mHubCtr != null) {
			yield return StartCoroutine (mHubCtr.QuickHideHub (true));	
		}

		if(KFFLODManager.IsLowEndDevice()){
			FadeIn2DSSTween.Play();
		}

		// A new list is built on each call, so faders from an earlier fade-out are no longer
		// tracked.
		CanvasFaders = new List<CanvasFader> ();

		Canvas[] canvases = FindObjectsOfType (typeof(Canvas)) as Canvas[];

		foreach (Canvas c in canvases) {
			if (c.gameObject == this.gameObject) {
				continue;
			}

			if (c.gameObject.GetComponentInParent<PersistentObject>() != null) {
				continue;
			}

			if (c.gameObject.GetComponentInParent<ParticleCanvasController>() != null) {
				continue;
			}

			if (c.gameObject.GetComponent<TutorialController>() != null) {
				continue;
			}

			CanvasFader cf = c.gameObject.GetComponent<CanvasFader>();
			if (cf == null) {
				cf = c.gameObject.AddComponent<CanvasFader>();
			}

			cf.FadeStart(CameraFadeTime);
			CanvasFaders.Add(cf);
		}

		InputLock.Unlock ();
	}

 
    /// <summary>
    /// Used by the debug toggles in Update to alternate between fading out and fading back in.
    /// </summary>
    bool currentlyFaded = false;

	/// <summary>
	/// With fadeBlack true, the tint goes from white to a blue-gray and saturation from 1 to 0;
	/// false reverses both. For example, halfway through a 1-second fade the rate is 0.5, giving
	/// the midpoint color. The final frame can push rate past 1, but Color.Lerp and Mathf.Lerp
	/// clamp at the target.
	/// </summary>
	IEnumerator FadeColorLockerRoom (bool fadeBlack, float fadeTime, bool startDark = false) {
		if (!fadeBlack) {
			Singleton<FrontEndWrestlerController>.Instance.LockerRoomObj.SetActive (true);
		}

		if (Singleton<FrontEndWrestlerController>.Instance.LockerRoomObj != null) {
			Color rosterGray = new Color (30f/255f, 70f/255f, 132f/255f, 1);
			Renderer rnd = Singleton<FrontEndWrestlerController>.Instance.LockerRoomObj.GetComponent<Renderer> ();
			// Falls back to the first child renderer when the locker room root has none.
			if (rnd == null) {
				rnd = Singleton<FrontEndWrestlerController>.Instance.LockerRoomObj.GetComponentInChildren<Renderer> ();
			}

			Color colorFrom = !fadeBlack ? rosterGray : Color.white;
			Color colorTo = !fadeBlack ? Color.white : rosterGray;

			// startDark replaces the start color with black and applies it before the first loop
			// frame.
			if (startDark) {
				colorFrom = Color.black;
				rnd.material.SetColor ("_TintColor", colorFrom);
			}

			float time = 0;
			float rate = 0;

			float satFrom = !fadeBlack ? 0 : 1;
			float satTo = !fadeBlack ? 1 : 0;

			Singleton<FrontEndWrestlerController>.Instance.LockerRoomObj.SetActive (true);

			while (rate < 1) {
				time += Time.deltaTime;
				rate = time / fadeTime;

				Color col = Color.Lerp (colorFrom, colorTo, rate);
				float sat = Mathf.Lerp (satFrom, satTo, rate);

				rnd.material.SetColor ("_TintColor", col);
				rnd.material.SetFloat ("_Saturation", sat);

				yield return null;
			}
		}
	}

	/// <summary>
	/// Raised during teardown so OnClickAdvance ignores taps while FinishEvoSequence runs.
	/// </summary>
	bool isFinishingEvoSequence;
	public IEnumerator EvoEnhanceSequence() {
		InputLock.Lock ();

		GameObject wrestler = Singleton<FrontEndWrestlerController>.Instance.GetLoadedModel (0);

		StartCoroutine(Singleton<WrestlerRecruitSceneLoader>.Instance.GetController().LowerMusicVolume(2.0f));
		
		mEvoSequenceActive = true;
		mWaitingForAdvance = true;

		// mFlyingCount goes up in FlyShard and FlyTokenOut and down in DestroyFlyFx.
		// mEnergyShotCount goes up in GlowStars. The waits below rely on both starting at zero.
		mFlyingCount = 0;
		mEnergyShotCount = 0;

		int cellCount = 0;

		int cellSize = Mathf.Min((int)(580f / cellCount), SlotSizeMax);
		Vector2 size = new Vector2 (cellSize, cellSize);
		SlotParent.cellSize = size;
		// With cellCount 0 no placeholder slots are created here.
		for (int i = 0; i < cellCount; i++) {
			GameObject go = SlotParent.gameObject.InstantiateAsChild (SlotPlaceholder);
			mSlotObjects.Add (go);
		}

		yield return null;

		if (!KFFLODManager.IsLowEndDevice ()) {
			// Activation starts the locker room from black rather than from white.
			bool darkerMenu = mCurrentEvoMode == EvoSequenceMode.Activate ? true: false;
			StartCoroutine (FadeColorLockerRoom (true, 1.0f, darkerMenu));
		}

		// we should do this always even if player doesnt have any GEMs so it always starts with same stance
		if (mCurrentEvoMode != EvoSequenceMode.None) {
			StartCoroutine (Singleton<FrontEndWrestlerController>.Instance.WrestlerRotationReset (0));
		}

		yield return new WaitForSeconds (0.25f);

		EnableCanvas (true);

		// Only promotions have tokens to fly, so only they launch the shard.
		if (mCurrentEvoMode == EvoSequenceMode.Promote) {
			StartCoroutine (FlyShard ());
		}
		// Not awaited; the canvas fade runs alongside the wrestler effect.
		StartCoroutine (CanvasFadeOut ());

		if (!KFFLODManager.IsLowEndDevice ()) {
			if (mCurrentEvoMode == EvoSequenceMode.Activate) {
				// Clip events are switched off for activation. FinishEvoSequence switches them
				// back on.
				wrestler.GetComponent<WrestlerClipEventReceiver> ().disableCE = true;
			}
			// High-end devices play the 3D hologram reveal; low-end devices play the 2D effect.
			// Both are awaited.
			yield return StartCoroutine (NewActivateSequence (0));
		} else {
			yield return StartCoroutine (LowResActivateSequence ());
		}

		// Overwrites the inspector value on every run. This also shortens FlyTokenIn tweens.
		FlyInDuration = 0.1f;
		yield return new WaitForSeconds (FlyInDuration);

		yield return new WaitForSeconds (StarPopDelay);

		StarGridEnterTween.ResetToBeginning ();
		// Shows the previous rarity's star row with its ambient animation before the energy
		// arrives.
		PopulateStars (mPrevWrestler, true);
		StarGridEnterTween.Play ();

		// Released when DestroyFlyFx has balanced every launch. In Activate mode nothing is
		// launched, so it passes at once.
		while (mFlyingCount > 0) {
			yield return null;
		}

		// Music!
		PlayEvoMusic ();

		mHubCtr.GetShardItemTile().gameObject.SetActive(true);

		// Token i bursts while token i+1 is moved to the poster target and shown, then the loop
		// waits BurstInterval. With 15 tokens this gives 15 bursts and 15 waits. The loop is
		// skipped when there are no tokens.
		for (int i = 0; i < mTokenScripts.Count; i++) {
			var tokenScript = mTokenScripts[i];
			StartCoroutine(tokenScript.SpawnBurst(i));

			if (i + 1 < mTokenScripts.Count) {
				tokenScript = mTokenScripts [i + 1];
				tokenScript.transform.position = PosterBurnTarget.transform.position;
				tokenScript.gameObject.SetActive(true);
			}

			yield return new WaitForSeconds (BurstInterval);
		}

		// Waits until GlowStars has counted one arrival per token. With no tokens it passes
		// immediately.
		while (mEnergyShotCount < mTokenImages.Count) {
			yield return null;
		}

		float delayTillHit = 0.2f;
		yield return new WaitForSeconds (delayTillHit);

		if (!KFFLODManager.IsLowEndDevice ()) {
			StartCoroutine (FadeColorLockerRoom (false, 1.5f));
		}

		// Rebuilds the star row at the new rarity and reveals it star by star.
		yield return StartCoroutine (StaggerRarityStar ());

		yield return new WaitForSeconds (0.5f);

		InputLock.Unlock ();

		// The sequence now waits for the player. OnClickAdvance starts the teardown.
		EnableSkip (true);

		mEvoSequenceActive = false;
	}
 
	/// <summary>
	/// High-end devices trigger the wrestler's "Enhance" or "Evo" animation by mode. Low-end
	/// devices spawn the low-res effect at the portrait and pass it the previous wrestler's class
	/// name.
	/// </summary>
	void TriggerSSAnim(){
		if (!KFFLODManager.IsLowEndDevice()) {
			if (mCurrentEvoMode == EvoSequenceMode.Promote) {
				Singleton<FrontEndWrestlerController>.Instance.PlayWrestlerFuseEvoAnim ("Enhance", 0);
			} else if (mCurrentEvoMode == EvoSequenceMode.Activate) {
				Singleton<FrontEndWrestlerController>.Instance.PlayWrestlerFuseEvoAnim ("Evo", 0);
			}
		} else {
			if (LoresMainFXPrefab != null) {
				GameObject fxObj = TopLayerParent.gameObject.InstantiateAsChild (LoresMainFXPrefab);
				fxObj.transform.position = SSPortrait2DObj.transform.position;
				Singleton<FrontEndWrestlerController>.Instance.FuseEvoVFXLowRes (fxObj, mPrevWrestler.GetClassName ());
			}
		}
	}

	/// <summary>
	/// Flies token 0 from the shard tile to the poster target. iTween calls DestroyFlyFx on this
	/// object by name with the start effect as its argument, which also balances this increment, so
	/// the method name must stay in step with the string.
	/// </summary>
	IEnumerator FlyShard() {
		mFlyingCount++;

		GameObject im = mTokenImages [0];
		im.SetActive (true);

		GameObject fxObj = im.InstantiateAsChild (FlyStartVFXPrefab);
		fxObj.ChangeLayer (im.layer);
		mTokenScripts [0].FlyTokenFxObj = fxObj;
		if (mCurrentEvoMode == EvoSequenceMode.Promote) {
			mTokenScripts [0].tokenAnimator.enabled = false;
		}

		Vector3 dest = PosterBurnTarget.transform.position;

		var path = GetFlyPath (im, im.transform.position, dest);

		Hashtable hash = new Hashtable ();
		hash.Add ("path", path);
		hash.Add ("time", FlyOutDuration);
		hash.Add ("easeType", FlyCurveEase);
		hash.Add ("oncomplete", "DestroyFlyFx");
		hash.Add ("oncompleteparams", fxObj.gameObject);
		hash.Add ("oncompletetarget", this.gameObject);
		iTween.MoveTo (im.gameObject, hash);

		// The trailing wait does not delay EvoEnhanceSequence, which starts this coroutine without
		// yielding on it.
		yield return new WaitForSeconds (FlyInterval);
	}
 
	/// <summary>
	/// Launches tokens from last to first, FlyInterval apart, toward FlyStartTarget. Each
	/// completion calls TriggerFlyAnimator with the token's index, which chains to DisableAnimator
	/// and then FlyTokenIn.
	/// </summary>
	IEnumerator FlyTokenOut() {
		for (int i = mTokenImages.Count - 1; i >= 0; i--) {
			mFlyingCount++;
			GameObject im = mTokenImages [i];
			im.SetActive (true);
			GameObject fxObj = im.InstantiateAsChild (FlyStartVFXPrefab);
			fxObj.ChangeLayer (im.layer);
			mTokenScripts [i].FlyTokenFxObj = fxObj;
			if (mCurrentEvoMode == EvoSequenceMode.Promote) {
				mTokenScripts [i].tokenAnimator.enabled = false;
			}

			Vector3 dest = FlyStartTarget.transform.position;

			Vector3[] path = GetFlyPath (im, im.transform.position, dest);

			Hashtable hash = new Hashtable ();
			hash.Add ("path", path);
			hash.Add ("time", FlyOutDuration);
			hash.Add ("easeType", FlyCurveEase);
			hash.Add ("oncomplete", "TriggerFlyAnimator");
			hash.Add ("oncompleteparams", i);
			hash.Add ("oncompletetarget", this.gameObject);
			iTween.MoveTo (im.gameObject, hash);

			yield return new WaitForSeconds (FlyInterval);
		}
	}

	/// <summary>
	/// In promotions the token flies to its slot and scales by GetTargetSlotScale, which needs at
	/// least index + 1 slot objects. Otherwise it flies to the poster target at the target size.
	/// </summary>
	void FlyTokenIn(int index) {
		GameObject im = mTokenImages [index];
		im.SetActive (true);

		Vector3 dest = mCurrentEvoMode == EvoSequenceMode.Promote ? mSlotObjects [index].transform.position : PosterBurnTarget.transform.position;

		var path = GetFlyPath (im, im.transform.position, dest);

		float targetSize = KFFLODManager.IsLowEndDevice () ? PosterBurnTarget.transform.localScale.x : PosterMeshTargetSize;
		float size = mCurrentEvoMode != EvoSequenceMode.Promote ? targetSize : GetTargetSlotScale(index);
		Vector3 dest_scale = new Vector3(size, size, 1);

		Hashtable hash = new Hashtable ();
		hash.Add ("path", path);
		hash.Add ("time", FlyInDuration);
		hash.Add ("easeType", FlyInCurveEase);

		// Only promotions hook DestroyFlyFx here. That is what decrements mFlyingCount for tokens
		// launched by FlyTokenOut.
		if (mCurrentEvoMode == EvoSequenceMode.Promote) {
			GameObject fxObj = mTokenScripts [index].FlyTokenFxObj;
			hash.Add ("oncomplete", "DestroyFlyFx");
			hash.Add ("oncompleteparams", fxObj.gameObject);
			hash.Add ("oncompletetarget", this.gameObject);
		}

		// A separate scale tween runs together with the move, with the same time and ease.
		Hashtable hash2 = new Hashtable ();
		hash2.Add ("time", FlyInDuration);
		hash2.Add ("scale", dest_scale);
		hash2.Add ("easeType", FlyInCurveEase);

		iTween.MoveTo (im, hash);
		iTween.ScaleTo (im, hash2);
	}

	/// <summary>
	/// Caps slot cell size. For example, 3 cells give 580 / 3 = 193, which is capped to 120, while
	/// 6 cells give 96.
	/// </summary>
	public int SlotSizeMax = 120;
	List<GameObject> mSlotObjects = new List<GameObject>();

	public float TimeTillPeakActivateAnim = 1;
	public float TimeTillPeakPromoteAnim = 1;

	public float SSAnimDelay = 1;

	public float FlyOutDuration = 2;
	public float FlyInDuration = 1;
	public float StarFlyInDuration = 0.75f;
	public float MoveStarDuration = 0.5f;
	public float FlyInterval = 0.5f;
	/// <summary>
	/// Offsets added to the midpoint of every fly path, bending it into an arc.
	/// </summary>
	public float FlyDistanceAmplitudeX;
	public float FlyDistanceAmplitudeY = 10;
	public float StarPopDelay = 0.3f;

	[Header("----Shooting Energy")]
    public float BurstInterval = 0.3f;
	public float RemoveUpgradesDuration = 0.15f;

	int mFlyingCount = 0;

	/// <summary>
	/// Scale tables for an even or odd number of slots. The token count is centered inside
	/// whichever table matches its parity.
	/// </summary>
	public float[] EvenSlotScales;
	public float[] OddSlotScales;

	/// <summary>
	/// Picks the table by the parity of the token count and centers the count in it. For example,
	/// 15 tokens with a 17-entry odd table gives an offset of 1, so index 0 reads entry 1. The
	/// subtraction is divided as integers before rounding, so the table must be at least as long as
	/// the token count.
	/// </summary>
	float GetTargetSlotScale(int index) {
		float scale = 1;

		int slotCount = mTokenImages.Count;

		if (slotCount % 2 == 0) {
			int offsetMax = Mathf.RoundToInt((EvenSlotScales.Length - slotCount) / 2);
			scale = EvenSlotScales [index + offsetMax];
		} else {
			int offsetMax = Mathf.RoundToInt((OddSlotScales.Length - slotCount) / 2);
			scale = OddSlotScales [index + offsetMax];
		}

		return scale;
	}
 
	/// <summary>
	/// iTween oncomplete target for FlyTokenOut, looked up by name. It loops the token animation
	/// before the fly-in.
	/// </summary>
	void TriggerFlyAnimator(int index) {
		Animator tokenAnimator = mTokenScripts [index].tokenAnimator;
		tokenAnimator.enabled = true;
		tokenAnimator.Play("Loop");

		StartCoroutine (DisableAnimator (index));
	}

	/// <summary>
	/// Waits one length of the clip now playing on layer 0, then stops the animator and flies the
	/// token in. An animator with no clip on that layer has no entry at index 0.
	/// </summary>
	IEnumerator DisableAnimator(int index) {
		Animator an = mTokenScripts [index].tokenAnimator;

		AnimatorClipInfo[] info = an.GetCurrentAnimatorClipInfo (0);
		yield return new WaitForSeconds (info [0].clip.length);

		an.enabled = false;
		FlyTokenIn (index);
	}

	/// Callback
	void DestroyFlyFx(GameObject fxObj) {
		Destroy (fxObj, 0.5f);
		mFlyingCount--;
	}

	/// <summary>
	/// Energy aims at the star with the same index only when the star count equals the token count.
	/// For example, 15 tokens and 5 stars aim at the root.
	/// </summary>
	public Transform GetStarTargetForEnergy(int index) {
		int currentStarCount = RarityStarRoot.transform.childCount;
		int requiredStarCount = mTokenImages.Count;

		Transform target = RarityStarRoot.transform;

		if (currentStarCount == requiredStarCount) {
			target = RarityStarRoot.GetChild (index);
		}

		return target;
	}

	int mEnergyShotCount = 0;
	/// <summary>
	/// The first arrival starts every star's glow and grows the grid. Every call, including the
	/// first, counts one arrival toward the wait in EvoEnhanceSequence.
	/// </summary>
	public void GlowStars(){
		if (mEnergyShotCount == 0) {
			foreach (var star in mStarObjects) {
				StartCoroutine(StaggerStarGlow(star));
			}
			GrowStarGridTween.Play ();
		}
		mEnergyShotCount++;
	}

	IEnumerator StaggerStarGlow(RarityStarTileScript s){
		// A random 0 to 0.2 second delay per star, so the glows do not fire in unison.
		float delay = UnityEngine.Random.Range (0.0f, 0.2f);
		yield return new WaitForSeconds (delay);
		s.AmbientTween.StopAndReset ();
		s.GlowTween.Play ();
	}
 
	/// <summary>
	/// Searches inactive children too, but only turns off graphics that are both active in the
	/// hierarchy and enabled.
	/// </summary>
	void HideGraphic(GameObject obj) {
		MaskableGraphic[] graphics = obj.GetComponentsInChildren<MaskableGraphic> (true);

		foreach (MaskableGraphic graphic in graphics) {
			if (graphic.gameObject.activeInHierarchy && graphic.enabled) {
				graphic.enabled = false;
			}
		}
	}
 
	/// <summary>
	/// Builds min(rarity, RARITY_STAR_UI_COUNT) tiles and deactivates each one. When rarity exceeds
	/// the UI count, the first (rarity - count) tiles get the second big star sprite. For example,
	/// a count of 5 and rarity 7 gives 5 tiles, the first 2 with that sprite.
	/// </summary>
	void PopulateStars(WrestlerItem wrestler, bool ambientAnim = false) {
		for (int i = 0; i < mStarObjects.Count; i ++) {
			RarityStarTileScript star = mStarObjects[i];
			Destroy (star.gameObject);
		}
		mStarObjects.Clear ();

		int rarity = wrestler.Form.Rarity;

		for (int i = 0; i < rarity && i < MiscParams.RARITY_STAR_UI_COUNT; i ++) {
			GameObject starGo = RarityStarRoot.gameObject.InstantiateAsChild (RarityStarPrefab);
			RarityStarTileScript star = starGo.GetComponent<RarityStarTileScript> ();
			if (star != null) {
				mStarObjects.Add (star);

				if (rarity > MiscParams.RARITY_STAR_UI_COUNT && i < rarity - MiscParams.RARITY_STAR_UI_COUNT) {
					star.EvoStar.sprite = Singleton<SharedSpritesHolder>.Instance.RarityStarSpriteBig [1];
				}

				if (ambientAnim) {
					star.AmbientTween.Play ();
				}
			}

			starGo.SetActive (false);
		}

		// The finished tiles are handed to WrestlerTileScript.SetRarityStars for their rarity
		// display.
		RarityStarTileScript[] stars = mStarObjects.ToArray();
		WrestlerTileScript.SetRarityStars (wrestler, stars);
	}

	public AudioClip RarityStarSound;

	/// <summary>
	/// Rebuilds the row for the new wrestler and reveals one star every 0.2 seconds, each with its
	/// evolve tween, a burst effect and a sound. The sound player's pitch is reset after the last
	/// star.
	/// </summary>
	public IEnumerator StaggerRarityStar () {
		int rarity = mNewWrestler.Form.Rarity;

		PopulateStars (mNewWrestler);

		for (int i = 0; i < mStarObjects.Count; i ++) {
			Transform tr = mStarObjects [i].transform;

			if (tr != null) {
				if (i < rarity) {
					RarityStarTileScript script = tr.GetComponent<RarityStarTileScript> ();
					script.EvolveTween.Play ();

					GameObject starPulse = tr.gameObject.InstantiateAsChild (StarburstFXPrefab);
					// Only the burst's root object is moved to the UI layer; its children keep
					// their layers.
					starPulse.layer = LayerMask.NameToLayer ("UI");

					tr.gameObject.SetActive (true);

					LORNETIASoundPlayer.Instance.PlayOneShot (RarityStarSound, true);
				} else {
					tr.gameObject.SetActive (false);
				}
			}

			yield return new WaitForSeconds (0.2f);
		}
		LORNETIASoundPlayer.Instance.ResetRandomPitch();
	}
	public GameObject[] GemShatterFXPrefabs;
	public GameObject HitPulseFXPrefab;
	public GameObject StarburstFXPrefab;

	GameObject mBurningPoster;
 
	/// <summary>
	/// Counts unlock entries per icon sprite. For example, three entries sharing icon A give A a
	/// count of 3. A NewTrainerSkill entry sets its icon's count to its BadgeCount instead. Tiles
	/// appear 0.3 seconds apart, hold for a second, then drop 800 units one by one.
	/// </summary>
	public IEnumerator ShowUnlockedFeatures() {
		DestroySlotObjects ();

		var unlockFeatureList = RosterSuperstarEnhancePopupController.GetSSEnhanceInfoAtNextRarity (mPrevWrestler);
		
		Dictionary<Sprite, int> dict = new Dictionary<Sprite, int> ();
		
		foreach (var each in unlockFeatureList) {
			if (dict.ContainsKey (each.IconSprite)) {
				dict [each.IconSprite] = dict [each.IconSprite] + 1;
			} else {
				dict [each.IconSprite] = 1;
			}

			if (each.Type == EnhanceInfo.InfoType.NewTrainerSkill) {
				dict [each.IconSprite] = each.BadgeCount;
			}
		}

		int cellCount = dict.Keys.Count;

		int cellSize = Mathf.Min((int)(580f / cellCount), SlotSizeMax);
		Vector2 size = new Vector2 (cellSize, cellSize);
		SlotParent.cellSize = size;
		// create slots
		foreach (var each in dict) {
			GameObject go = SlotParent.gameObject.InstantiateAsChild (UnlockFeaturePrefab);
			UnlockFeatureTileController unlock = go.GetComponent<UnlockFeatureTileController> ();
			if (unlock != null) {
				unlock.Populate (each.Key, each.Value, null);
			}
			mSlotObjects.Add (go);
			unlock.ShowForEvo ();
			yield return new WaitForSeconds (0.3f);
		}

		yield return new WaitForSeconds (1.0f);

		foreach (GameObject go in mSlotObjects) {
			Vector3 pos = go.transform.position;
			Vector3 dest = new Vector3 (pos.x, go.transform.position.y - 800, go.transform.position.z); 
			Hashtable hash = new Hashtable ();
			hash.Add ("position", dest);
			hash.Add ("time", RemoveUpgradesDuration);
			hash.Add ("easeType", RemoveUpgradesCurveEase);
			iTween.MoveTo (go, hash);
			yield return new WaitForSeconds (0.25f);
		}
	}

	/// <summary>
	/// Destroys every slot object and empties the list, so the next layout starts with no slots.
	/// </summary>
	void DestroySlotObjects() {
		for (int i = 0; i < mSlotObjects.Count; i++) {
			GameObject go = mSlotObjects [i];
			Destroy (go.gameObject);
		}
		mSlotObjects.Clear ();
	}

	public UITweenController ShowTapToContinueTween;
	public UITweenController HideTapToContinueTween;
 
	public GameObject AdvanceButton;

	void EnableSkip(bool enable) {
		if (enable) {
			ShowTapToContinueTween.Play ();
		} else {
			HideTapToContinueTween.Play ();
		}
	}

	bool isFadingCanvasBackIn;
	AudioSource audioSource;
	AudioClip mBGMClip;
 
	/// <summary>
	/// Teardown order: tokens go first, the stars fade and are awaited, the canvases fade back in,
	/// the animator returns to Idle, the menu is unlocked and the music is restored. The callback
	/// runs last, and both the finishing flag and the input lock are released after it.
	/// </summary>
	IEnumerator FinishEvoSequence() {
		InputLock.Lock ();
		isFinishingEvoSequence = true;
		// The token objects are destroyed here, but their lists are only cleared further down.
		foreach (GameObject go in mTokenImages) {
			Destroy (go.gameObject);
		}

		yield return StartCoroutine (FadeStars ());

		// Not awaited, so the hub reappears while the rest of the teardown continues.
		StartCoroutine (CanvasFadeBackIn ());
		
		if(!KFFLODManager.IsLowEndDevice()){
			Singleton<FrontEndWrestlerController>.Instance.GetWrestlerAnim(0).SetTrigger("Idle");
		}

		Animator anim = Singleton<FrontEndWrestlerController>.Instance.GetWrestlerAnim(0);
		if (anim != null) {
			// Turns back on the clip events that EvoEnhanceSequence switched off for activation.
			anim.gameObject.GetComponent<WrestlerClipEventReceiver> ().disableCE = false;
			anim.SetTrigger ("Idle");
		}
		UnlockBottomMenu ();

		mBurningPoster = null;

		mTokenImages.Clear ();
		mTokenScripts.Clear ();
		mStarObjects.Clear ();
		DestroySlotObjects ();

		EnableCanvas (false);

		StartCoroutine(Singleton<WrestlerRecruitSceneLoader>.Instance.GetController().RestoreMusicVolume(1.0f));
		StartCoroutine(FadeOutRecruitBGM (mBGMClip, 1.0f));

		mCurrentEvoMode = EvoSequenceMode.None;

		UnlockBottomMenu();

		if (callback != null) {
			callback.Invoke ();
		}

		isFinishingEvoSequence = false;

		InputLock.Unlock ();
	}

	/// <summary>
	/// Starts each star's fade 0.15 seconds apart and waits only on the last star's tween before
	/// destroying them all. With no stars, the wait passes at once.
	/// </summary>
	IEnumerator FadeStars() {
		RarityStarTileScript lastStar = null;

		for (int i = 0; i < mStarObjects.Count; i ++) {
			RarityStarTileScript star = mStarObjects[i].GetComponent<RarityStarTileScript> ();
			star.FadeOutTween.Play ();

			yield return new WaitForSeconds (0.15f);

			if (i == mStarObjects.Count - 1) {
				lastStar = star;
			}
		}

		while (lastStar != null && lastStar.FadeOutTween.AnyTweenPlaying ()) {
			yield return null;
		}

		for (int i = 0; i < mStarObjects.Count; i ++) {
			RarityStarTileScript star = mStarObjects[i];
			Destroy (star.gameObject);
		}
	}

	public void CleanupAfterSequence() {
		mEvoSequenceActive = false;
	}
 
	void RunThroughMaterial(Material mat, string matProperty, float target, float duration) {
		StartCoroutine (AnimateMaterialProperty (mat, matProperty, target, duration));
	}

	/// <summary>
	/// Each frame it writes the normalized time itself to the property, rising from near 0 to just
	/// past 1. For example, with a 1-second duration and a 0.05-second final frame, 0.98 becomes
	/// 1.03 and the loop exits.
	/// </summary>
	public IEnumerator AnimateMaterialProperty (Material mat, string matProperty, float target, float duration) {
		float normalizedTime = 0.0f;
		while (normalizedTime <= 1.0f) {
			normalizedTime += Time.deltaTime / duration;
			mat.SetFloat (matProperty, normalizedTime);
			yield return null;
		}
	}
 
	/// <summary>
	/// Appends each named child that is found. Names with no match are skipped without error.
	/// </summary>
	void FindBoneAddtoList(GameObject wrestler, string[] boneNames, List<Transform> boneList){
		foreach (string boneName in boneNames) {
			GameObject go = null;
			go = wrestler.FindInChildren (boneName);
			if (go != null) {
				boneList.Add (go.transform);
			}
		}
	}
 
	/// <summary>
	/// Freezes the model, swaps its renderers to a hologram shader and fades them in, then spawns
	/// circle effects at the spawn nodes. It then resumes the animation with "Enhance", flashes a
	/// flat color, and restores the toon shader.
	/// </summary>
	public IEnumerator NewActivateSequence(int n){
		yield return new WaitForSeconds(1.0f);

		Color originalColor = new Color (1, 1, 1, 1);

		GameObject wrestler = Singleton<FrontEndWrestlerController>.Instance.GetLoadedModel (n);

		SkinnedMeshRenderer[] allrends = null;

        if (wrestler != null) {
			wrestler.SetActive(true);
			allrends = wrestler.GetComponentsInChildren<SkinnedMeshRenderer>();
		}
        
		Animator anim = Singleton<FrontEndWrestlerController>.Instance.GetWrestlerAnim(n);
		if (anim != null) {
			// Speed 0 holds the model on its reset pose until the circles are done.
			anim.SetTrigger("Reset");
			anim.speed = 0;
		}

		if (allrends != null) {
			foreach (SkinnedMeshRenderer r in allrends) {
				// originalColor ends up holding the _Color of the last renderer that passes this
				// test.
				if (!r.name.Contains ("Swap") || !r.name.Contains ("WPN")) {
					originalColor = r.sharedMaterial.GetColor("_Color");
				}
			}
		}

		// Empty objects stand in when the model or a prefab is missing, so the SetActive and
		// Destroy calls below still have a target.
		GameObject vfx_flash = new GameObject();
		GameObject vfx_elec = new GameObject();

		if (wrestler != null) {
			if (EvoVFX_Flash != null) {
				vfx_flash = wrestler.InstantiateAsChild (EvoVFX_Flash);
			}
			if (EvoVFX_Elec != null) {
				vfx_elec = wrestler.InstantiateAsChild (EvoVFX_Elec);
			}
		}
      
		vfx_flash.SetActive(false);
		vfx_elec.SetActive(false);

		if (ActivateEnhanceSound != null) {
			LORNETIASoundPlayer.Instance.PlayOneShot (ActivateEnhanceSound);
		}
        
		if (allrends != null) {
			foreach (SkinnedMeshRenderer s in allrends) {
				s.enabled = true;

				// Reading .material gives each renderer its own material instance, so the shader
				// swap does not touch the shared asset.
				s.material.shader = Shader.Find ("LORNETIA/Hologram Effect");

				s.material.SetFloat ("_Alpha", 0);
				s.material.SetFloat ("_MoveLine", 0);

				RunThroughMaterial (s.material, "_Alpha", 1, 0.7f);
			}
      
			yield return new WaitForSeconds(0.5f);
     
			foreach (SkinnedMeshRenderer s in allrends) {
				RunThroughMaterial (s.material, "_MoveLine", 1, 1);
			}
		}

		yield return new WaitForSeconds(0.7f);

		if (Singleton<FrontEndWrestlerController>.Instance.EvoVFXSpawnNodes != null) {
			// GetComponentsInChildren includes the node root itself first, which is why index 0 is
			// skipped.
			Transform[] allNodes = Singleton<FrontEndWrestlerController>.Instance.EvoVFXSpawnNodes.GetComponentsInChildren<Transform> ();
			for (int i = 0; i < allNodes.Length; i++) {
				if (i == 0){
					continue;
				}
				
				GameObject vfx_circle = null;
				Transform node = allNodes[i];
					
				if (EvoVFX_Circle != null && node != null) {
					vfx_circle = wrestler.InstantiateAsChild (EvoVFX_Circle);
					vfx_circle.transform.position = node.position;

					yield return new WaitForSeconds (0.2f);
				}
			}
		}

		if (anim != null) {
			anim.speed = 1;
			yield return new WaitForSeconds(0.2f);
			anim.SetTrigger("Enhance");
		}

		if (allrends != null) {
			foreach (SkinnedMeshRenderer s in allrends) {
				// Every renderer gets the same flat blue color for the flash.
				s.material.shader = Shader.Find ("Unlit/Color");
				Color i_colornow = new Color(123 / 255.0f, 164 / 255.0f, 212 / 255.0f);
				s.material.SetColor("_Color", i_colornow);
			}
      
			vfx_flash.SetActive(true);

			yield return new WaitForSeconds(0.1f);
        
			vfx_elec.SetActive(true);

			foreach (SkinnedMeshRenderer s in allrends) {
				s.material.shader = Shader.Find ("Toony Colors Pro 2/Mobile Specular Outline");
				if (originalColor.r > 0.9f) {
					// Because .material was read above, sharedMaterial here is that per-renderer
					// instance. A reddish original is restored; otherwise the color is white.
					s.sharedMaterial.SetColor ("_Color", originalColor);
				} else {
					s.sharedMaterial.SetColor ("_Color", Color.white);
				}
			}
		}

		yield return new WaitForSeconds(1.2f);

		Destroy(vfx_elec);
		Destroy(vfx_flash);

		yield return null;
	}


	/// <summary>
	/// Low-end variant: plays the sound, spawns the electric effect on the locker room object,
	/// restarts it once, and destroys it after a second.
	/// </summary>
	public IEnumerator LowResActivateSequence() {
		if (ActivateEnhanceSound != null) {
			LORNETIASoundPlayer.Instance.PlayOneShot (ActivateEnhanceSound);
		}

		yield return new WaitForSeconds (1.0f);

		GameObject vfx_elec = null;

		if (EvoVFX_Elec != null) {
			vfx_elec = Singleton<FrontEndWrestlerController>.Instance.LockerRoomObj.InstantiateAsChild (EvoVFX_Elec);
		}
		// The effect and all its children are zeroed so they sit on the locker room object's
		// origin.
		vfx_elec.transform.localPosition = Vector3.zero;

		var childobjs = vfx_elec.GetComponentsInChildren<Transform> ();
		foreach (Transform child in childobjs) {
			child.localPosition = Vector3.zero;
		}

		yield return new WaitForSeconds (0.5f);

		vfx_elec.SetActive (false);
		vfx_elec.SetActive (true);

		yield return new WaitForSeconds (1.0f);

		Destroy(vfx_elec);
	}

	/// <summary>
	/// Returns a three-point path: the token's current position, the start-to-destination midpoint
	/// shifted by the amplitudes, and the destination. For example, a start at (0,0,0), a
	/// destination at (100,0,0), an X amplitude of 0 and a Y amplitude of 10 give a midpoint of
	/// (50,10,0).
	/// </summary>
	Vector3[] GetFlyPath(GameObject token, Vector3 start, Vector3 dest) {
		Vector3 destination = dest;
		Vector3 origin = start;
		
		Vector3[] tempPath = new Vector3[3];
		tempPath[0] = token.transform.position;
		tempPath[1] = Vector3.Lerp(origin, destination, 0.5f);
		tempPath[1] = new Vector3(tempPath[1].x + FlyDistanceAmplitudeX, tempPath[1].y + FlyDistanceAmplitudeY, tempPath[1].z);
		tempPath[2] = destination;
		
		return tempPath;
	}

	IEnumerator CanvasFadeBackIn() {
		InputLock.Lock ();

		isFadingCanvasBackIn = true;

		for (int i = 0; i < CanvasFaders.Count; i++) {
			if (CanvasFaders [i] != null) {
				CanvasFaders [i].FadeBackIn (CameraFadeTime);
			}
		}
		// Cleared after starting, so a later fade-back-in has nothing to reverse until the next
		// fade-out.
		CanvasFaders.Clear ();

		// Waits out the whole canvas fade before the hub is restored and the 3D model visibility
		// is rechecked.
		yield return new WaitForSeconds (CameraFadeTime);

		if (mHubCtr != null) {
			yield return StartCoroutine (mHubCtr.QuickHideHub (false));
		}

		RosterSuperstarHubController scr = Singleton<UIManager>.Instance.TryGetScreen<RosterSuperstarHubController>();
		if (scr != null) {
			scr.Handle3DModelVisibility();
		}

		if(KFFLODManager.IsLowEndDevice()){
			SSPortrait2DObj.gameObject.SetActive(false);
		}

		isFadingCanvasBackIn = false;

		InputLock.Unlock ();
	}
 
	/// <summary>
	/// With no clip assigned yet, it loads one asynchronously and plays it in the callback.
	/// Otherwise it replays the existing clip at full volume, undoing the earlier fade-out.
	/// </summary>
	void PlayEvoMusic()
	{
		audioSource = GetComponent<AudioSource>();
		if (audioSource.clip == null) {
			LORNETIAMusicController.Instance.LoadRecruitMusicClip (0, LoadRecruitMusicClipCallback, audioSource);
		} else {
			audioSource.volume = 1;
			audioSource.Play ();
		}
	}

	/// <summary>
	/// Volume drops by fadespeed per second. For example, a speed of 1 from full volume stops
	/// playback after about one second.
	/// </summary>
	public IEnumerator FadeOutRecruitBGM(AudioClip clip, float fadespeed) {
		while (audioSource != null && audioSource.volume > 0) {
			audioSource.volume -= Time.deltaTime * fadespeed;
			yield return null;
		}
		if (audioSource != null) {
			audioSource.Stop();
		}
	}

	void LoadRecruitMusicClipCallback(object loadedResource, object _params) {
		AudioSource audioSource = _params as AudioSource;
		AudioClip clip = loadedResource as AudioClip;
		if (clip != null) {
			mBGMClip = clip;
			audioSource.clip = mBGMClip;
			audioSource.Play();
		}
	}

	/// <summary>
	/// Both flags are cleared before the guard, so a tap during teardown still marks the sequence
	/// inactive but does not restart finishing. Analytics are sent only once the tutorial is
	/// complete, with an event chosen by mode.
	/// </summary>
	public void OnClickAdvance() {
		InputLock.Lock ();

		mEvoSequenceActive = false;
		mWaitingForAdvance = false;

		if (isFinishingEvoSequence || isFadingCanvasBackIn) {
			InputLock.Unlock ();
			return;
		}
		EnableSkip (false);

		StopEvoEnhanceSequence ();

		if (Singleton<TutorialController>.Instance.IsFTUEComplete()) {
			Dictionary<string, object> dict = new Dictionary<string, object>();

			if (mNewWrestler != null) {
				dict["param.ssid"] = mNewWrestler.Form.ID;
				dict["param.ssgid"] = mNewWrestler.Form.GroupID;

				var eraData = mNewWrestler.GetEraData();
				// Era is optional; it is added only when the wrestler has era data.
				if (eraData != null)
					dict["param.era"] = eraData.ID;
				dict["param.class"] = mNewWrestler.GetMainGemType().ToString();
				dict["param.tier_rarity"] = mNewWrestler.Form.Rarity;
			}

			if (mCurrentEvoMode == EvoSequenceMode.Activate) {
				WPAnalyticsManager.Instance.TrackLeanPlumMarketingEvent("trigger.interstitial_recruit", dict);
			} else if (mCurrentEvoMode == EvoSequenceMode.Promote) {
				WPAnalyticsManager.Instance.TrackLeanPlumMarketingEvent("trigger.interstitial_promote", dict);
			}
		}

		StartCoroutine (FinishEvoSequence ());

		InputLock.Unlock ();
	}
 
	public bool TriggerPromoteSequence = false;
	public bool TestPlaySound = false;

	public bool TriggerFadeOut = false;
	public bool TriggerFadeBackIn = false;
 
	[Header("----Debug Triggers")]
	public EvoSequenceMode DebugMode = EvoSequenceMode.Promote;

	/// <summary>
	/// Debug hooks: the End key or the inspector toggle starts a sequence, and the fade toggles
	/// alternate through currentlyFaded.
	/// </summary>
	void Update() {
		if (TestPlaySound) {
			TestPlaySound = false;
		}


		if (Input.GetKeyDown (KeyCode.End) || TriggerPromoteSequence) {
			DebugTriggerSequence ();
			TriggerPromoteSequence = false;
		}
 
		if (!currentlyFaded && TriggerFadeOut) {
			StartCoroutine (CanvasFadeOut ());
			currentlyFaded = true;
			TriggerFadeOut = false;
		}

		if (currentlyFaded && TriggerFadeBackIn) {
			StartCoroutine (CanvasFadeBackIn ());
			currentlyFaded = false;
			TriggerFadeBackIn = false;
		}
	}

	private void DebugTriggerSequence() {
		Init ();

		StartCoroutine(DebugTriggerSequenceCo());
	}

	/// <summary>
	/// LevelUp does nothing. Promote requires a rarity above 1 so that a previous rarity exists.
	/// </summary>
	IEnumerator DebugTriggerSequenceCo(){
		switch (DebugMode) {
			case EvoSequenceMode.LevelUp:
				break;
			case EvoSequenceMode.Promote:
				WrestlerItem wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();

				if(wrestler != null && wrestler.Form.Rarity > 1){
					StartEvoEnhanceSequence(wrestler); 
				}
			break;
			
			case EvoSequenceMode.Activate:
				WrestlerItem activateWrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
				
				if(activateWrestler != null){
					StartEvoEnhanceSequence(activateWrestler, EvoSequenceMode.Activate);
				}
			break;
		}

		yield return null;
		
	}
}
