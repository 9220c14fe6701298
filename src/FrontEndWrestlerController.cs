/*
 * Runs the front-end wrestler display. It has six slots, and each slot keeps a WrestlerItem, its
 * spawned model and its Animator in parallel arrays. It also manages the roster background
 * environment and a set of wrestler cameras. SpawnWrestlerModel is the main path: it fades to
 * black, then unloads or reuses the slot's model. It loads skin bundles and the character prefab,
 * instantiates the prefab under the slot's spawn point, applies animator overrides, then switches
 * to the face-side camera and fades back in. IsModelLoadingDone is a shared gate that lets only
 * one spawn load a model at a time, while other calls wait on it. Camera index 1 is the face
 * camera that the gear view, SS hub show/hide and evo animations use; Start records its local pose
 * and preloads UI screen prefabs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using MisaFen;

public class FrontEndWrestlerController : Singleton<FrontEndWrestlerController> {
	
	/// <summary>
	/// Name of the roster background last spawned by LoadRosterEnvironment. It lets a repeated
	/// request for the same name skip reloading.
	/// </summary>
	public string current_roster_bg { get; private set; }
	/// <summary>
	/// Parent under which LoadRosterEnvironment instantiates each background.
	/// </summary>
	[SerializeField] private GameObject environmentSpawn;
	
	public LORNETIASoundPlayer_FrontEnd SoundFrontEnd;

	public Transform GearViewPos;
	public GameObject LockerRoomObj;
	public Transform EvoVFXSpawnNodes;
	public GameObject LightPrefab;
	/// <summary>
	/// Fetched in Start from LightPrefab and left unset when no prefab is assigned.
	/// </summary>
	private Animator lightAnim;
    /// <summary>
    /// ClassColorAssign reads indices 0 to 5 for the six known class names, so the array needs at
    /// least six entries.
    /// </summary>
    public Color[] classColors;
	
	public string currentClass {
		// Reads the class of the wrestler held in slot 0 only.
		get { return mLoadedWrestlers[0].GetClassName(); }
	}

	[SerializeField] private bool rosterCamEnabled;
	public Canvas EvoCanvas;

	/// <summary>
	/// Local pose of wrestlerCams[1], recorded in Start. GearCamSequence moves the camera back to
	/// this pose when the gear view closes.
	/// </summary>
	private Vector3 faceCam_OriginalPosition;
	private Quaternion faceCam_OriginalRotation;

	/// <summary>
	/// Set true by PreloadUIScreens after every listed prefab has been processed.
	/// </summary>
	public bool isPreloadScreensDone = false;

    // Debugging variable
    private string prevSkinVisual;
	public GameObject GetLoadedModel(PlayerType player)
	{
		// Casts the PlayerType to a slot index directly, without the upper-bound check that the
		// int overload has.
		return mLoadedWrestlerModels[(int)player];
	}
	
	public Animator GetWrestlerAnim(int _index)
	{
		return mLoadedWrestlerAnim[_index];
	}

    public GameObject GetLoadedModel(int _index)
    {
        // Slots run from 0 to 5, so an index of 6 or more returns null instead of indexing past
        // the arrays. Negative indices are not checked.
        if (_index >= 6)
        {
            return null;
        }
        return mLoadedWrestlerModels[_index];
    }

    public GameObject EnvironmentSpawn {
		get
		{
			return environmentSpawn;
		} 
		set
		{
			environmentSpawn = value;
		} 		
	}

	public bool EnableLowResSprites
	{
		get { return enable_low_res_sprites;}
		protected set { enable_low_res_sprites = value;}		
	}

	[SerializeField]
	private bool enable_low_res_sprites = true;

	public bool RosterCamEnabled
	{
		get { return rosterCamEnabled; }
		protected set { rosterCamEnabled = value; }
	}
	
	/// <summary>
	/// SwitchWrestlerCam indexes this array by the integer value of WrestlerCamMode. Index 1 is the
	/// face camera that the rest of this class drives.
	/// </summary>
	[SerializeField] private Camera[] wrestlerCams = new Camera[3];
	public Camera[] WrestlerCams { 
		get 
		{ 
			return wrestlerCams;
		} 
		set 
		{
			wrestlerCams = value;
		} 
	}
	
	void Start () {
		// SwitchWrestlerCam turns every camera off, then turns one back on only if None's integer
		// value equals a camera index.
		SwitchWrestlerCam(WrestlerCamMode.None);

		// Light Prefab 
		if(LightPrefab != null)
		{
			lightAnim = LightPrefab.GetComponent<Animator>();
		}

		// Temporary lock in PreLoad Screens
		ICWaitIndicator.Instance.ShowDarkPanelWithoutInputlock();
		StartCoroutine(PreloadUIScreens());

		// Only the transform is read here, so this works even though the camera switch above may
		// have disabled the camera.
		faceCam_OriginalPosition = this.wrestlerCams[1].transform.localPosition;
		faceCam_OriginalRotation = this.wrestlerCams[1].transform.localRotation;
	}

	// Need to load them in advance since they're needed in FrontEnd scene load to animate.
	private IEnumerator PreloadUIScreens()
	{
		// Entries come in pairs: the even index is a warmup marker and the odd index is the prefab
		// name. Every marker here is null, so each prefab is preloaded but never warmed up or
		// removed.
		string[] prefabNames = 
		{
			null,						"frontEnd_roster_default",
			null,						"frontEnd_event",
			null,						"frontEnd_roster_ss",
			null,						"frontEnd_roster_move_default",
			null,						"frontEnd_roster_move_upgrade",
			null,						"frontEnd_event_info",
			null,						"frontEnd_battle",
			null,						"frontEnd_gacha_main",
			null,						"frontEnd_tour_select",
			null,						"frontEnd_cylinder"
		};

		// Steps by two to read one pair per pass. The array length must stay even, or i + 1 runs
		// past the end.
		for(int i = 0; i < prefabNames.Length; i += 2)
		{
			string sWarmup = prefabNames[i];
			string sPrefabName = prefabNames[i + 1];

			// Preload prefab of Roster in advance
			yield return StartCoroutine(UIPrefabs.PreloadPrefab(sPrefabName));

			// Now warmup the screen which will load the prefab and cache the Prefab 
			if (sWarmup != null) {
                // Builds the screen from the cached prefab, then drops the prefab from the
                // UIPrefabs cache.
                UIManager.Instance.WarmupScreen(sPrefabName);
                UIPrefabs.RemovePrefab(sPrefabName);
            }
        }

		isPreloadScreensDone = true;
		ICWaitIndicator.Instance.HideDarkPanelWithoutInputlock();
	}
	
	public void DisplayFrontEndWrestler(bool flag) {
		
		// Checks the array, its length and the face camera before use, so a missing camera is
		// skipped rather than dereferenced.
		if(WrestlerCams != null && WrestlerCams.Length > 1 && WrestlerCams[1] != null)
		{
			WrestlerCams[1].gameObject.SetActive(flag);
		}
	}
	
	public void LoadEraRosterEnvironment(WrestlerItem wrestler) {
		// Uses the wrestler's group background when it has one and it loads; otherwise it falls
		// back to the locker room.
		if(wrestler.Form.SSGroup.RosterBG != null && LoadRosterEnvironment(wrestler.Form.SSGroup.RosterBG)) {
			LockerRoomObj.transform.rotation = new Quaternion(0,0,0,0);
		}else{
			LoadLockerRoom();
		}
	}
	
	public bool LoadRosterEnvironment(string roster_bg_name) {
		// The same name returns true at once, so a repeated call neither destroys nor respawns the
		// background.
		if(current_roster_bg == roster_bg_name) {
			return true;
		}
	
		UnityEngine.Object env_style = LORNETIAResourceManager.Instance.LoadResource("Environment/Roster_BG/"+roster_bg_name);
		// When the resource is missing, the current background and current_roster_bg stay as they
		// are and the method returns false.
		if(env_style == null) {
			return false;
		}
		
		if(LockerRoomObj != null) {
			// Destroys whatever LockerRoomObj currently holds, including an object assigned in the
			// inspector before the first load.
			Destroy(LockerRoomObj);
		}

		LockerRoomObj = EnvironmentSpawn.InstantiateAsChild(env_style) as GameObject;

		// Updated only after a successful spawn, so a failed load keeps the old name.
		current_roster_bg = roster_bg_name;
		
		return true;
	}
	
	public void LoadLockerRoom() {
		// The rotation of 270 degrees around X is applied whenever LoadRosterEnvironment returns
		// true, including the early return when the locker room is already loaded.
		if(LoadRosterEnvironment("LockerRoom")) {
			Quaternion new_lookat = Quaternion.identity;
			new_lookat.eulerAngles = new Vector3(270,0,0);
			LockerRoomObj.transform.localRotation = new_lookat;
		}
	}

	public WrestlerItem GetLoadedWrestlerItem(int _index)
	{
		// Indices at or past the slot count return null; negative indices are not checked.
		if(_index >= mLoadedWrestlers.Length)
		{
			return null;
		}
		
		return mLoadedWrestlers[_index];
	}
	
	/// <summary>
	/// Public access to the IsModelLoadingDone gate. Setting it from outside can release or block
	/// SpawnWrestlerModel calls that are waiting on it.
	/// </summary>
	public bool ModelLoadingDone	{
		get {return IsModelLoadingDone;} 
		set {IsModelLoadingDone = value;}		
	}
	
	/// <summary>
	/// Completion callback for StartLoadResourceCoroutine. It stores the loaded object on the
	/// holder so the coroutine can read it after EnumerateLoadResourceCoroutine ends.
	/// </summary>
	void LoadResourceCallback(object obj, object param)
	{
		LoadResourceCallbackParam param2 = param as LoadResourceCallbackParam;
		param2.loadedResource = obj;
	}

	/// <summary>
	/// Mutable holder passed through the loader. SpawnWrestlerModel reuses one instance for both
	/// the entrance and the plain prefab attempts.
	/// </summary>
	private class LoadResourceCallbackParam
	{
		public object loadedResource;
	}

		/// <summary>
		/// Coroutine that shows a wrestler in slot n. It is normally started by callers and yields
		/// across fades, asset bundle loads and the model gate.
		/// </summary>
		public IEnumerator SpawnWrestlerModel(WrestlerItem wrestler, int n, bool recruit = false, bool prep = false, bool loadLockerRoom = false){

        // Read before the null check, so n must be between 0 and 5 even when wrestler is null.
        Transform tr = SpawnPoints[n];
        EvoSequenceMode mode;
		bool blackFadeDone = false;
		
		// A null wrestler clears the slot immediately, with no fade and no camera change.
		if(wrestler == null)
		{
			UnloadWrestlerModel(n);
			yield break;
		}

        // The mode picks whether the era background loads and whether the new model spawns with
        // its meshes hidden for Activate.
        EvoSequenceController.Instance.ShouldShowPresentation(wrestler.Form.SSGroup.ID, out mode); 
		
		// When the slot already holds this wrestler, the method exits unless the dev skin selector
		// is on and the equipped skin ID differs from prevSkinVisual.
		if(wrestler == mLoadedWrestlers[n])
		{
			if (UIManager.Instance.DevSkin_Active)
			{
				if (wrestler.EquipedSkinVisual.ID == prevSkinVisual)
				{
					yield break; //Exit if skin not changed.
				}
			}
			else
			{
				yield break; //Exit if wrestler not changed.
			}
		}

        // Fades to black over 0.2 seconds and waits for the fade callback, so the model swap
        // happens behind the black plane.
        WrestlerScreenFadeController.Instance.ShowBlackFade(() => { blackFadeDone = true; }, false, 0.2f);

        while (blackFadeDone == false)
        {
            yield return null;
        }

        float startTime = Time.realtimeSinceStartup;

		// A different SS group unloads the slot, and so does a changed skin under the dev
		// selector. Otherwise the existing model is kept and reactivated if hidden, and the slot
		// keeps its previous WrestlerItem reference.
		if(mLoadedWrestlers[n] != null) {
			if(wrestler.Form.SSGroup != mLoadedWrestlers[n].Form.SSGroup) { //Unload if not in the same group
				UnloadWrestlerModel(n);
			} else if (UIManager.Instance.DevSkin_Active) { // Compare skin ID if skin selector is active
				if (wrestler.EquipedSkinVisual.ID != prevSkinVisual) { //Unload if not in the same version.
					UnloadWrestlerModel(n);
				}
			} else if(!mLoadedWrestlerModels[n].activeInHierarchy) { //Reactivate if not active.
				mLoadedWrestlerModels[n].SetActive(true); 
			}
		}
		// Waits for any other spawn that is still loading. The gate is then set false below while
		// this call loads.
		while(IsModelLoadingDone == false)
		{
			yield return null;
		}

		// Only an empty slot loads a model; a reused model goes straight to the camera switch and
		// fade-out.
		if(mLoadedWrestlerModels[n] == null) {
			IsModelLoadingDone = false;
			
			UnityEngine.Object prefab = null;
			
			// loadLockerRoom forces the locker room. Otherwise the era background loads, except in
			// Activate mode, which keeps the current background.
			if(loadLockerRoom)
			{
				LoadLockerRoom();
			}
			else if(mode != EvoSequenceMode.Activate) {
				LoadEraRosterEnvironment(wrestler);  // Load Wrestler's Era's Stage during Preview and Appointment.
			}
            
		    //Load Wrestler Model
			if (UIManager.Instance.DevSkin_Active && wrestler.EquipedSkinVisual == null) {
				wrestler.EquipSkin(string.Empty);
			}
		    yield return (wrestler.EquipedSkinVisual.LoadCharacterAssetBundleAsync());
				
			// A non-default skin under the dev selector also needs its separate texture bundle.
			if (UIManager.Instance.DevSkin_Active && wrestler.IsEquipedSkinVisualDefault() == false)
			{
				yield return (wrestler.EquipedSkinVisual.LoadSSTextureAssetBundleAsync());
			}
		
			// Try loading wrestler on entrance first
			LoadResourceCallbackParam param = new LoadResourceCallbackParam();
			// Loads from ODB bundles when the resource manager reports ODB loading, and with no
			// bundle type otherwise.
			AssetBundleType assetBundleType = LORNETIAResourceManager.Instance.LoadSSFromODB() == true ? AssetBundleType.ODB : AssetBundleType.NONE;
			int loadId = LORNETIAResourceManager.Instance.StartLoadResourceCoroutine("Characters/" + wrestler.EntrancePrefab, null, wrestler.EquipedSkinVisual.GetCharacterAssetBundleName(), LoadResourceCallback, param, retryOnError: true, assetBundleType, cacheAssetBundle: true);
			yield return LORNETIAResourceManager.Instance.EnumerateLoadResourceCoroutine(loadId);

			// if loading Entrance fails, try load wrestler normally.
			object asset = param.loadedResource;
			// The entrance prefab did not load, so the plain prefab is tried with the same holder
			// and bundle settings.
			if(asset == null) 
			{
				loadId = LORNETIAResourceManager.Instance.StartLoadResourceCoroutine("Characters/" + wrestler.Prefab, null, wrestler.EquipedSkinVisual.GetCharacterAssetBundleName(), LoadResourceCallback, param, retryOnError: true, assetBundleType, cacheAssetBundle: true);
				yield return LORNETIAResourceManager.Instance.EnumerateLoadResourceCoroutine(loadId);

				asset = param.loadedResource;
			}
			
			prefab = asset as UnityEngine.Object;
		
			// The character ODB bundle is released once the prefab object has been obtained.
			wrestler.EquipedSkinVisual.UnloadODBAssetBundle(ODBPackageType.CHARACTER);

			yield return null;
			
			// When both prefab loads fail, the gate reopens and the fade lifts. The slot stays
			// empty and the camera is not switched.
			if(prefab == null) {
				IsModelLoadingDone = true;
				WrestlerScreenFadeController.Instance.HideBlackFade(null, false, 0.3f);
				yield break;
			}

			mLoadedWrestlerModels[n] = tr.InstantiateAsChild(prefab as GameObject);
			// Every newly spawned model gets an AutoReleaseMaterial component.
			mLoadedWrestlerModels[n].AddComponent<AutoReleaseMaterial>();

			LowEndManager.FixShadersInWrestler(mLoadedWrestlerModels[n]);
			
			// Puts the whole model hierarchy on the spawn point's layer.
			mLoadedWrestlerModels[n].ChangeLayer(tr.gameObject.layer);
			
			if (mLoadedWrestlerModels[n].GetComponent<CharacterCustomSetting>() != null) {
				// Hides each object that the model's CharacterCustomSetting marks for the Roster
				// scene, skipping null entries.
				List<HideList> hideList = mLoadedWrestlerModels[n].GetComponent<CharacterCustomSetting>().HideList;
				if (hideList.Count != 0) {
					foreach (var item in hideList) {
						if (item.hideScene == HideLocation.Roster) {
							if (item.hideObj != null) {
								item.hideObj.SetActive(false);
							}
						}
					}
				}
			}
			
			// For an Activate presentation the model spawns with every skinned mesh disabled and
			// clip events turned off. This requires a WrestlerClipEventReceiver on the model root.
			if(mode == EvoSequenceMode.Activate) {
				SkinnedMeshRenderer[] _wrestler_meshrenderer = mLoadedWrestlerModels[n].GetComponentsInChildren<SkinnedMeshRenderer>();
				foreach (SkinnedMeshRenderer item in _wrestler_meshrenderer)
				{
					item.enabled = false;	
				}
				mLoadedWrestlerModels[n].GetComponent<WrestlerClipEventReceiver>().disableCE = true;
			}
			
			Animator anim = mLoadedWrestlerModels[n].GetComponent<Animator>();

			RuntimeAnimatorController roster_animator = null;
			// A wrestler with an intro animator name gets its own copy of the shared roster
			// override controller. The ROSTER package fills it asynchronously from ODB or
			// synchronously from resources, through the list the loader expects.
			if (wrestler.IntroWrestlerAnimator != string.Empty)
			{
				roster_animator = Instantiate(ODBManager.Instance.RosterOverrideController);

				// Add a convenient wrapper for loading animation from different location (ODB or Hard Resources).
				List<RuntimeAnimatorController> ctlrs = new List<RuntimeAnimatorController>();
				ctlrs.Add(roster_animator);

				// Load dynamically override animator for player custom clip, or load it synchronously from Hard drive.
				ODBPackageInfo info = new ODBPackageInfo(ODBPackageType.ROSTER, wrestler);
				if (LORNETIAResourceManager.Instance.LoadSSFromODB())
				{
					yield return StartCoroutine (ODBManager.Instance.LoadODBPackageCo(ctlrs, info));
				}
				else
				{
					ODBManager.Instance.LoadODBPackageFromResource (ctlrs, info);

				}
			}

			// Without an intro animator name, the prefab's own controller stays on the Animator.
			if (roster_animator != null)
			{
				anim.runtimeAnimatorController = roster_animator;
			}

			// Slot entries are written only after a successful load, so an earlier failure leaves
			// all three entries null.
			mLoadedWrestlerAnim[n] = anim;
			mLoadedWrestlers[n] = wrestler;
			
			// Adjust wrestler scale model for display.
			anim.SetFloat("Wrestler_Scale", wrestler.Form.SizeScale);

			// Check if turn on animation Offset
			if(anim.gameObject.GetComponent<WrestlerAnimOffset>())
			{
				// The AnimOffset parameter is true only when the model root has a
				// WrestlerAnimOffset component.
				anim.SetBool("AnimOffset", true);
			}
			else
			{
				anim.SetBool("AnimOffset", false);
			}
			
			// Adds mouse spin and applies the form's SizeScale uniformly; for example, a scale of
			// 1.2 gives (1.2, 1.2, 1.2).
			mLoadedWrestlerModels[n].AddComponent<RosterSpinWithMouse>();
			mLoadedWrestlerModels[n].transform.localScale = new Vector3(wrestler.Form.SizeScale, wrestler.Form.SizeScale, wrestler.Form.SizeScale);
		}

		// Reached by both newly loaded and reused models, so either path ends on the face-side
		// camera.
		Singleton<FrontEndWrestlerController>.Instance.SwitchWrestlerCam(WrestlerCamMode.FaceSide);
        WrestlerScreenFadeController.Instance.HideBlackFade(null, false, 0.3f);

        // prevSkinVisual is updated only under the dev selector, and the skin-change checks above
        // compare against it.
        if (UIManager.Instance.DevSkin_Active)
		{
			prevSkinVisual = wrestler.EquipedSkinVisual.ID;
		}
		// Reopens the gate for any spawn that is waiting in its loop.
		IsModelLoadingDone = true;
    }
	
	public void RosterCameraShake()
	{
		Transform cam_tf = this.wrestlerCams[1].transform;
		Vector3 cam_pos = cam_tf.position;
		Vector3 shake_pos = cam_pos + new Vector3(0, 10, 0);
		Vector3.Lerp(cam_pos, shake_pos, 0.5f);
	}
	
	public void HideWrestlerInSSHub()
	{
		// Turns off the face camera and every loaded model's BoxCollider; empty slots and models
		// without a collider are skipped.
		this.RosterCamEnabled = false;
		this.wrestlerCams[1].enabled = false;
		
		for(int i = 0; i < this.mLoadedWrestlerModels.Length; i++)
		{
			GameObject wrestlerModel = mLoadedWrestlerModels[i];
			if(wrestlerModel != null)
			{
				var collider = wrestlerModel.GetComponent<BoxCollider>();
				if(collider != null)
				{
					collider.enabled = false;
				}	
			}
		}	
	}
	
	public void ShowWrestlerInSSHub()
	{
            // The face camera comes back only on devices that are not low-end, while colliders are
            // re-enabled on every device.
            if (!KFFLODManager.IsLowEndDevice())
            {
                this.wrestlerCams[1].enabled = true;
            }
		
		for(int i = 0; i < this.mLoadedWrestlerModels.Length; i++)
		{
			GameObject wrestlerModel = mLoadedWrestlerModels[i];
			if(wrestlerModel != null)
			{
				var collider = wrestlerModel.GetComponent<BoxCollider>();
				if(collider != null)
				{
					collider.enabled = true;
				}	
			}
		}
	}


	public void PlayBattleStartAnimForAll()
	{
		// Fires Roster_Taunt on each slot's animator and skips empty slots.
		foreach(var anim in this.mLoadedWrestlerAnim)
		{
			if(anim != null)
			{
				anim.SetTrigger("Roster_Taunt");
			}
		}
	}
	public void PlayWrestlerAnim(string animName, int n)
	{
		// n is not range-checked; only a null animator in that slot is skipped.
		if(this.mLoadedWrestlerAnim[n] != null)
		{
			this.mLoadedWrestlerAnim[n].SetTrigger(animName);
		}
	}
	
	public void FrontEndLightAnim()
	{
		// Runs only on devices that are not low-end.
		if(!KFFLODManager.IsLowEndDevice())
		{
			lightAnim.SetTrigger("Light_Darken");
		}
	}

	// EvoFuse and EvoCustom: play FrontEndLight VFX Anim.
	public void PlayWrestlerFuseEvoAnim(string animName, int n)
	{
		// On devices that are not low-end, it hides the model's props first. It then fires the
		// same trigger on the wrestler's animator, and on the face camera's and light's animators
		// when they exist, but only if the wrestler's animator exists.
		if(!KFFLODManager.IsLowEndDevice())
		{
			Animator wrestlerAnim = this.mLoadedWrestlerAnim[n];
			Animator cylinderCameraAnim = this.wrestlerCams[1].GetComponent<Animator>();

			GameObject wrestlerModel = this.mLoadedWrestlerModels[n];

			// Hide Wrestler Prop object
			HideUnhideProp(true, n);

			
			if(wrestlerAnim != null)
			{
				wrestlerAnim.SetTrigger(animName);
				if(cylinderCameraAnim != null)
				{
					cylinderCameraAnim.SetTrigger(animName);
				}
				if(lightAnim != null)
				{
					lightAnim.SetTrigger(animName);
				}
			}
		}
	}
	// Reset Wrestler's rotation
	public IEnumerator WrestlerRotationReset(int n)
	{
		if(!KFFLODManager.IsLowEndDevice())
		{
			Transform wrestler = this.mLoadedWrestlerModels[n].transform;			
			float rotY = wrestler.localEulerAngles.y;
			// Eases local Y rotation toward 0 (or toward 360 when above 180) at three times the
			// gap per second. Once within 0.01 of 0 or 360 it snaps to 0 and the loop ends.
			while(Mathf.Abs(rotY) > 0)
			{
				float direction = 0;
				
				// For rotY 90 the gap is -90, so at a deltaTime of 0.02 it moves by -5.4 to 84.6.
				// For rotY 270 the gap is +90, so it climbs toward 360 instead.
				direction = (rotY <= 180 ? (0 - rotY): (360 - rotY)) ;
				
				rotY += direction*Time.deltaTime*3;
				
				if(rotY <0.01f || rotY > 359.99f)
				{
					rotY = 0;
				}

				// Writes stop if the model is destroyed mid-reset, but the loop still runs until
				// rotY reaches 0.
				if(wrestler)
				{
					wrestler.localEulerAngles = new Vector3(0, rotY, 0);
				}
				
				yield return null;
			}
		}
	}

	// Spawn in poster for iPadPrep
	public void TriggerBurning(GameObject vfx_poster, int n)
	{
		// Restarts the poster animator at normal speed, then spawns the VFX_PosterEffect_ prefab
		// for slot n's class under the poster's PosterEffect_Spawn child.
		Animator posterAnim = vfx_poster.GetComponentInChildren<Animator>();
		posterAnim.speed = 1.0f;	

		// Change the color of Effects
        string sNodeName = this.mLoadedWrestlers[n].GetClassName();
        GameObject posterVFXPrefab = LORNETIAResourceManager.Instance.LoadResource("VFX/PowerUp/VFX_PosterEffect_" + sNodeName) as GameObject;
		
		// Find VFX Parent Spawn Node
		GameObject vfx_parentspawn = vfx_poster.FindInChildren("PosterEffect_Spawn");
		vfx_parentspawn.transform.InstantiateAsChild(posterVFXPrefab);
	}
	
    public void FuseEvoVFXLowRes(GameObject vfx_lowEnd, string wrestlerClass)
    {	
        // Runs only on low-end devices. It tints the start colour of every particle system and the
        // tint of every lightning bolt, including inactive children, with the class colour.
        if(KFFLODManager.IsLowEndDevice())
		{
			Color color = new Color();

			//call on class color
			ClassColorAssign(wrestlerClass, out color);

			ParticleSystem[] _particlesystem_lowEnd = vfx_lowEnd.GetComponentsInChildren<ParticleSystem>(true);
			
			foreach(var _ps_le in _particlesystem_lowEnd)
			{
				//lowEndEvo is using the same shader as Activate Evo, therefore need MinMaxGradient
				ParticleSystem.MainModule _main = _ps_le.main;
				_main.startColor = color;
			}

			// For Lightning wrestling
			DigitalRuby.ThunderAndLightning.LightningBoltPrefabScript[] _lightning_lowEnd = vfx_lowEnd.GetComponentsInChildren<DigitalRuby.ThunderAndLightning.LightningBoltPrefabScript>(true);

			foreach(var _lt_le in _lightning_lowEnd)
			{
				_lt_le.LightningTintColor = color;
			}
		}
    }

	public void ClassColorAssign(string wrestlerClassName, out Color classColor)
    {
		classColor = new Color();
		
        // Exact, case-sensitive mapping: Acrobat 0, Powerhouse 1, Showboat 2, Striker 3,
        // Technician 4, Trickster 5.
        if (wrestlerClassName == "Acrobat")
        {
            classColor = classColors[0];
        }
        else if (wrestlerClassName == "Powerhouse")
        {
            classColor = classColors[1];
        }
        else if (wrestlerClassName == "Showboat")
        {
            classColor = classColors[2];
        }
        else if (wrestlerClassName == "Striker")
        {
            classColor = classColors[3];
        }
        else if (wrestlerClassName == "Technician")
        {
            classColor = classColors[4];
        }
        else if (wrestlerClassName == "Trickster")
        {
            classColor = classColors[5];
        }
    }

	// Hide/Unshow Prop on EvoView
	public void HideUnhideProp(bool hide, int n)
	{
		GameObject wrestlerModel = this.mLoadedWrestlerModels[n];
		// Includes inactive children, so props that were hidden earlier can be found and shown
		// again.
		Transform[] _allTransforms = wrestlerModel.GetComponentsInChildren<Transform>(true);

		for( int i = 0; i < _allTransforms.Length; ++i)
        {
            Transform child = _allTransforms[i];
            // Objects with a Joint are never toggled, even when their name contains Prop.
            if ((child.GetComponent<Joint>() == null))
            {
                // contains Prop, and not joint, hide prop.
                if (hide == true && child.name.Contains("Prop"))
                {
                    child.gameObject.SetActive(false); // Hide prop
                }
                else if (hide == false && child.name.Contains("Prop"))
                {
                    child.gameObject.SetActive(true); // Show prop
                }
            }

        }
	}
	public void UnloadWrestlerModel(int n)
	{	
		// Destroy takes effect later in the frame, but the slot entries are cleared at once, so
		// later code sees an empty slot.
		if(mLoadedWrestlerModels[n] != null)
		{
			Destroy(mLoadedWrestlerModels[n]);
		}

		mLoadedWrestlerModels[n] = null;
		mLoadedWrestlers[n] = null;
		mLoadedWrestlerAnim[n] = null;
	}
	
	public void SwitchWrestlerCam(WrestlerCamMode camMode)
	{
		// RosterCamEnabled is true only for FaceSide mode.
		this.RosterCamEnabled =  camMode == WrestlerCamMode.FaceSide;
		
		// Every camera is turned off first, then only the one whose index equals the mode's
		// integer value is turned on. A mode value outside the array leaves all cameras off.
		for(int i = 0; i < WrestlerCams.Length; ++i)
		{
			WrestlerCams[i].enabled = false;
		}
		for(int i = 0; i < WrestlerCams.Length; ++i)
		{
			if(i == (int)camMode)
			{
				WrestlerCams[i].enabled = true;
			}
		}
	}
	
	public void EnableCloth(bool enable, GameObject wrestlerModel = null)
	{
		// Defaults to slot 0's model and does nothing when that slot is empty.
		if(wrestlerModel == null)
		{
			wrestlerModel = mLoadedWrestlerModels[0];
		}
		
		if(wrestlerModel == null)
		{
			return;
		}
		
		// Includes inactive children, so cloth on hidden parts is also switched.
		Cloth[] clothList = wrestlerModel.GetComponentsInChildren<Cloth>(true);
		
		foreach(var c in clothList)
		{
			c.enabled = enable;
		}		
	}

	public void CameraShake(Camera cam, float amount, float time)
	{
		// iTween shakes the camera by the same amount on all three axes for the given number of
		// seconds.
		iTween.ShakePosition(cam.gameObject, iTween.Hash("amount", new Vector3 (amount, amount, amount), "time", time));
	}

	public void ShowGearCam( bool isShow )
	{
		// Stops a running sequence so that two sequences never move the face camera at once.
		if( null != gearCamCo )
		{
			StopCoroutine( gearCamCo );
		}
		gearCamCo = StartCoroutine( GearCamSequence( isShow ) );
	}

	public IEnumerator GearCamSequence( bool isShow )
	{
		// Starts from the camera's current pose, so a sequence interrupted by ShowGearCam
		// continues from where it stopped.
		Vector3 startPos = this.wrestlerCams[1].transform.localPosition;
		Quaternion startRot = this.wrestlerCams[1].transform.localRotation;
		
		Vector3 endPos = faceCam_OriginalPosition;
		Quaternion endRot = faceCam_OriginalRotation;
		// With no GearViewPos, showing also eases back to the original pose. The target position
		// is local, but the rotation comes from GearViewPos's world Euler angles.
		if( isShow && GearViewPos != null )
		{
			endPos = GearViewPos.localPosition;
			endRot = Quaternion.Euler( GearViewPos.eulerAngles );
		}
		
		float timePassed = 0.0f;
		float timeTotal = 0.5f;
		
		while (timePassed < timeTotal)
		{
			timePassed += Time.deltaTime;
			
			float pct = timePassed / timeTotal;
					
			float value;
			float time = timePassed;
			float duration = timeTotal;

			// Quadratic ease-in-out over 0.5 seconds. At 0.125 seconds, time becomes 0.5 and the
			// value is 0.125. At 0.375 seconds, time becomes 1.5, is decremented to 0.5, and the
			// value is 0.875.
			time /= duration * 0.5f;
			if (time < 1f) 
			{
				value = 0.5f * time * time;
			}
			else 
			{
				time--;
				value = -0.5f * (time * (time - 2) - 1);
			}
			
			
			this.wrestlerCams[1].transform.localPosition = Vector3.Lerp( startPos, endPos, value );
			this.wrestlerCams[1].transform.localRotation = Quaternion.Lerp( startRot, endRot, value );
		
			// Yielding 0 waits one frame, the same as yielding null.
			yield return 0;
		}
	}
	
	
	#region private properties
	/// <summary>
	/// Parallel per-slot arrays indexed 0 to 5. Empty entries are null, and UnloadWrestlerModel
	/// clears all three together.
	/// </summary>
	WrestlerItem[] mLoadedWrestlers     = new WrestlerItem[6];
	GameObject[]   mLoadedWrestlerModels= new GameObject[6];
	Animator[]	   mLoadedWrestlerAnim  = new Animator[6];

	/// <summary>
	/// One spawn transform per slot; SpawnWrestlerModel instantiates the slot's model as a child of
	/// it.
	/// </summary>
	[SerializeField] private Transform[] SpawnPoints		= new Transform[6];

	#endregion
	
	#region private functions
	/// <summary>
	/// True when no spawn is loading a model. SpawnWrestlerModel waits until it is true, then holds
	/// it false while loading.
	/// </summary>
	private bool IsModelLoadingDone = true;

	// Gear Camera sequence co
	private Coroutine gearCamCo = null;
	#endregion
}
