/*
 * Stages wrestler entrance intros. Each IntroWrestlerUnit is one intro slot with its camera,
 * camera anchor animator, spawn point and spawned objects. Init fills one slot per non-null player
 * index in the game, and InitForRecruit fills the separate recruit slot. Each spawn loads the
 * entrance prefab, can swap in roster animator controllers, and can add an arena prop with VFX,
 * all placed on the spawn point's layer. Light culling masks then decide which layers the shared
 * lights affect. Play methods fire animator triggers, Update moves each slot camera onto its
 * anchor every frame, and PauseAll together with DisableCameraAfterIntroAnim freezes a finished
 * intro. Awake must run first, because it records each camera's default pose.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MisaFen;

[System.Serializable]
public class IntroWrestlerUnit
{
    public Camera Cam;
    public Animator CamAlignNodeAnimator;
    public Transform CamAlignNode;
    public Transform CamTargetAlignNode;
    public Transform WrestlerSpawnPoint;
    public PlayerState Wrestler;
    public PlayerState TagPartner;
    public GameObject WrestlerObj;
    public GameObject TagPartnerObj;
    public GameObject RampObj;
    public GameObject RingObj;
	public GameObject IntroPropObj;
    public Vector3 DefaultCamPos;
    public Quaternion DefaultCamRot;
    public Animator RingAnim;

	/// <summary>
	/// Clears the wrestler reference and its spawned object, and puts the camera back at the pose
	/// recorded by Init. The TagPartner fields are left as they are.
	/// </summary>
	public void Reset()
	{
		Wrestler = null;
		WrestlerObj = null;
		
        Cam.transform.position = DefaultCamPos;
        Cam.transform.rotation = DefaultCamRot;
	}

    /// <summary>
    /// Must run before Reset. Otherwise Reset moves the camera to the default struct values, a zero
    /// position and an all-zero quaternion.
    /// </summary>
    public void Init()
    {
        DefaultCamPos = Cam.transform.position;
        DefaultCamRot = Cam.transform.rotation;
    }
}

public class WrestlerIntroController : MonoBehaviour 
{
	public IntroWrestlerUnit[] IntroWrestlerUnits;
	public IntroWrestlerUnit RecruitWrestlerUnit;
    public bool use_json_data;
	
	public Vector3 SmallScaleSize = new Vector3(0.92f, 0.92f, 0.92f);
    public Vector3 LargeScaleSize = new Vector3(1.08f, 1.08f, 1.08f);
    public Vector3 LargeCameraOffset = new Vector3(0.0f, 0.0f, 0.0f);
    public int TagVariationCount = 1;
    public int last_random_index = -1;

    public Light[] Default_Lights;
    public Light[] Recruit_Lights;

    /// <summary>
    /// These are used as Light.cullingMask values, so each mask lists the layers a light still
    /// affects. p1_p2_both is 0, which makes the light affect no layer, and p1_p2_none covers both
    /// bit 13 and bit 14.
    /// </summary>
    LayerMask p1_only = 1 << 13;
    LayerMask p2_only = 1 << 14;
    LayerMask p1_p2_both = 0;
    LayerMask p1_p2_none = (1 << 13) | (1 << 14);
    LayerMask recruit_only = 1 << 19;

    bool p1_used_lights = false;
    bool p2_used_lights = false;

    public bool FollowAnimation = true;

	// Use this for initialization
	void Awake () 
	{
		// On low-end devices, cameras do not follow the anchor animation in Update.
		if(KFFLODManager.IsLowEndDevice())
		{
			FollowAnimation = false;
		}
		
		foreach(IntroWrestlerUnit unit in IntroWrestlerUnits)
		{
			unit.Init();
		}

        // During a battle intro, the fight camera is turned off. The battle HUD canvas is hidden
        // too, but only on devices that are not low-end.
        if (SceneFlowManager.Instance.InBattleScene())
        {
            Singleton<WrestlerFightCamera>.Instance.FightCam.enabled = false;  //optim: disable fightcam during intro at Wrestle scene
            if(!KFFLODManager.IsLowEndDevice()) 
            Singleton<BattleHudController>.Instance.EnableBattleHudCanvas(false);
        }
        else
        {
             // Outside battle, only the recruit slot records its default camera pose here, in
             // addition to the regular slots above.
             RecruitWrestlerUnit.Init();
        }		
	}

    public void Init()
    {
        // Old spawns are destroyed and cameras reset before new wrestlers are placed.
        ResetWrestlerUnits();

        p1_used_lights = false;
        p2_used_lights = false;

        int playerCount = 0;
        // Player index pIdx uses slot pIdx, so IntroWrestlerUnits must be at least as long as
        // AllPlayers.
        for (int pIdx = 0; pIdx < Singleton<WPGame>.Instance.AllPlayers.Length; pIdx++)
        {
            PlayerState item = Singleton<WPGame>.Instance.AllPlayers[pIdx];
            if (item != null)
            {
                IntroWrestlerUnits[pIdx].Wrestler = item;
                InitIndividualUnit(item.Wrestler, IntroWrestlerUnits[pIdx]);
                playerCount++;
            }
        }

        // The light masks are applied after spawning, using the flags that were cleared above.
        DisableDefaultLights();

        //unload roster assets
        for (int pIdx = 0; pIdx < Singleton<WPGame>.Instance.AllPlayers.Length; pIdx++)
        {
            PlayerState item = Singleton<WPGame>.Instance.AllPlayers[pIdx];
            if (item != null)
            {
                // Runs after every slot has spawned, unloading each skin's ROSTER bundle once the
                // intro objects exist.
                item.Wrestler.EquipedSkinVisual.UnloadODBAssetBundle(ODBPackageType.ROSTER);
            }
        }
    }

    public void DisableRecruitLights(bool hide = false)
    {
        if(Recruit_Lights.Length == 0)
        {
            return;
        }

        LayerMask disable;

        // With both flags false and hide false, the recruit lights affect only bit 19
        // (recruit_only). hide = true always wins and sets the mask to 0.
        if (p1_used_lights || p2_used_lights)
        {
            disable = p1_p2_both;
        }
        else
        {
            disable = recruit_only; // to let know NPC that all players have intro sequence
        }

        if (hide)
        {
            disable = p1_p2_both;
        }

        for (int i = 0; i < Recruit_Lights.Length; i++)
        {
            Recruit_Lights[i].cullingMask = disable;
        }
    }

    public void DisableDefaultLights()
    {
        if(Default_Lights.Length == 0)
        {
            return;
        }

        LayerMask disable;

        // This is a four-way table over the two flags. With both flags false, as Init and
        // InitForRecruit leave them, the default lights get p1_p2_none (bits 13 and 14).
        if(p1_used_lights && p2_used_lights)
        {
            disable = p1_p2_both;
        }
        else if (p1_used_lights && !p2_used_lights)
        {
            disable = p2_only;
        }
        else if (!p1_used_lights && p2_used_lights)
        {
            disable = p1_only;
        }
        else
        {
            disable = p1_p2_none;
        }

        for (int i = 0; i < Default_Lights.Length; i++)
        {
            Default_Lights[i].cullingMask = disable;
        }
    }

    public void InitForRecruit(WrestlerData wrestler)
    {
        p1_used_lights = false;
        p2_used_lights = false;
        ResetWrestlerUnit(RecruitWrestlerUnit);
        if (wrestler != null)
        {
            // The blueprint data is wrapped in a WrestlerItem, built with a second argument of 0,
            // so it can go through the same spawn path as a battle wrestler.
            WrestlerItem parsedData = new WrestlerItem(wrestler, 0);
            InitIndividualUnit(parsedData, RecruitWrestlerUnit, true);
            // The recruit model spawns at scale 1 and stays inactive until
            // PlayWrestlerAnims(string, IntroWrestlerUnit) activates it.
            RecruitWrestlerUnit.WrestlerObj.GetComponent<Animator>().SetFloat("Wrestler_Scale", 1.0f);
            RecruitWrestlerUnit.WrestlerObj.SetActive(false);
            ShowBackgroundObjects(false);
            // Both bundles are unloaded after the objects have been spawned.
            parsedData.EquipedSkinVisual.UnloadODBAssetBundle(ODBPackageType.CHARACTER);
            parsedData.EquipedSkinVisual.UnloadODBAssetBundle(ODBPackageType.ROSTER);
        }
        DisableRecruitLights();
    }


    /// <summary>
    /// Loads the wrestler's entrance prefab and spawns it under the slot's spawn point. With
    /// use_json_data set, it also applies cloned roster animator controllers to the wrestler and
    /// camera anchor, and it spawns the intro prop plus its VFX. If the prefab does not load,
    /// unit.WrestlerObj becomes null.
    /// </summary>
    private void InitIndividualUnit(WrestlerItem wrestler, IntroWrestlerUnit unit, bool isRecruit = false)
    {
        GameObject SpawnedObject = null;

		var introObj = wrestler.EntrancePrefab;

        GameObject introPrefabObj = null;

        bool budget128mbAndroid = LORNETIAResourceManager.Instance.LoadSSFromODB();
        // When LoadSSFromODB is true, the prefab comes from the skin's CHARACTER on-demand bundle.
        // Otherwise it is loaded from the Characters/ resource path.
        if (budget128mbAndroid)
                {
                    //because of 128mb budget, sharedshaders and all charpackage's assetbundle will not be loaded
                    //so shader resolving in entrance prefab will break renderer material's shader reference at runtime
                    //forcing the use of only shared project shaders so that render material shader reference will not break.
                    //no static shader.assetbundle is counted in memory because its standalone compile
					introPrefabObj = LORNETIAResourceManager.Instance.LoadResource(wrestler.EquipedSkinVisual.GetODBPackage(ODBPackageType.CHARACTER),"Characters/" + introObj, AssetBundleType.OnDemandBundle, false) as GameObject;
                } 
                else
                {
                    introPrefabObj = LORNETIAResourceManager.Instance.LoadResource("Characters/" + introObj) as GameObject;
                }

		if(introPrefabObj != null)
		{
			SpawnedObject = unit.WrestlerSpawnPoint.InstantiateAsChild(introPrefabObj);
			LowEndManager.FixShadersInWrestler(SpawnedObject, false);
			// The spawn point's layer is copied onto the model, so the light culling masks decide
			// which lights reach it.
			SpawnedObject.ChangeLayer(unit.WrestlerSpawnPoint.gameObject.layer);
		}
        unit.WrestlerObj = SpawnedObject;

        if (use_json_data)
        {
            if(wrestler.IntroWrestlerAnimator != String.Empty)
            {
                // The shared override controllers are copied, so loading this wrestler's roster
                // package changes only the copies.
                RuntimeAnimatorController animController = Instantiate(Singleton<ODBManager>.Instance.RosterOverrideController);
                RuntimeAnimatorController animControllerCam = Instantiate(Singleton<ODBManager>.Instance.RosterCamOverrideController);

                List<RuntimeAnimatorController> animControllerDummyList = new List<RuntimeAnimatorController>();
                animControllerDummyList.Add(animController);
                animControllerDummyList.Add(animControllerCam);

				ODBPackageInfo introInfo = new ODBPackageInfo(ODBPackageType.ROSTER, wrestler, -1, CharacterType.None, -1);

                Singleton<ODBManager>.Instance.LoadODBPackageFromResource(animControllerDummyList, introInfo);

                // The wrestler animator is replaced only when a model was spawned. The camera
                // anchor animator below is replaced whether or not one was.
                if(animController != null && SpawnedObject != null)
                {
                    Animator introWrestlerAnim = SpawnedObject.GetComponent<Animator>();
                    
                    introWrestlerAnim.runtimeAnimatorController = animController;
                }

                if (animControllerCam != null)
                {
                    unit.CamAlignNodeAnimator.runtimeAnimatorController = animControllerCam;
                }
            }

            if(wrestler.IntroProp != String.Empty)
            {
                GameObject PropSpawnObj = null;

                GameObject propPrefab = (GameObject)LORNETIAResourceManager.Instance.LoadResource("Environment/Arena/" + wrestler.IntroProp);
                
                if(propPrefab != null)
                {
                    PropSpawnObj = unit.WrestlerSpawnPoint.InstantiateAsChild(propPrefab);
                }
                
                unit.IntroPropObj = PropSpawnObj;

                if (unit.IntroPropObj != null)
                {
                    // Only the recruit view loads arena screen textures, and only for screens
                    // whose shared material has no main texture yet.
                    if (isRecruit)
                    {
                        MeshRenderer[] rendList = unit.IntroPropObj.GetComponentsInChildren<MeshRenderer>(true);

                        foreach(MeshRenderer mr in rendList)
                        {
                            if (mr.material.name.Contains("Arena_Screens"))
                            {
                                if (mr.sharedMaterial.mainTexture == null)
                                {
                                    Singleton<SharedSpritesHolder>.Instance.LoadArenaTexture(string.Empty, mr.sharedMaterial);
                                }
                            }
                        }
                    }
                }


                if(unit.IntroPropObj != null && wrestler.IntroFX != String.Empty)
                {
                    // VFX is spawned only when the prop has a child named "VFX".
                    Transform fxRoot = unit.IntroPropObj.transform.Find("VFX");
                    if(fxRoot != null)
                    {
                        GameObject vfxPrefab = (GameObject)LORNETIAResourceManager.Instance.LoadResource("VFX/Intro/" + wrestler.IntroFX);
                        if(vfxPrefab != null)
                        {
                            fxRoot.InstantiateAsChild(vfxPrefab);
                        }
                    }
                }

                if(unit.IntroPropObj != null)
                {
                    // The layer change comes after the VFX has been parented under the prop.
                    unit.IntroPropObj.ChangeLayer(unit.WrestlerSpawnPoint.gameObject.layer);
                }
            }
        }
    }

    /// <summary>
    /// Sets the layer on an object and each of its descendants, and makes any Light among them
    /// affect only that layer; layer 13, for example, gives a mask of 1 &lt;&lt; 13 = 8192.
    /// </summary>
    void SetLightCullingLayerRecursively(GameObject obj, int newLayer)
    {
        if (obj == null)
        {
            return;
        }

        obj.layer = newLayer;
        Light isLight = obj.GetComponent<Light>();
        if (isLight != null)
        {
            isLight.cullingMask = 1 << newLayer;
        }

        foreach (Transform child in obj.transform)
        {
            if (child == null)
            {
                continue;
            }
            SetLightCullingLayerRecursively(child.gameObject, newLayer);
        }
    }

    void CheckForFireworkObject(GameObject obj, bool flag)
    {
        if (obj == null)
        {
            return;
        }

        // Only flag false does anything: it deactivates a direct child named FX_Fireworks.
        if(!flag)
        {
            Transform fw = obj.transform.Find("FX_Fireworks");
            if(fw != null)
            {
                fw.gameObject.SetActive(false);
            }
        }
    }

	public void PlayWrestlerAnims(string triggerName, PlayerState wrestler, int player_index = 0)
	{
        // The slot is matched to the PlayerState assigned by Init. Any other PlayerState returns
        // null, and the next line would then fail.
        IntroWrestlerUnit currentUnit = GetWrestlerUnit(wrestler);
        currentUnit.Cam.enabled = true;
		
		currentUnit.CamAlignNodeAnimator.SetInteger("Player_ID", player_index);

		PlayWrestlerAnims(triggerName, currentUnit);
	}

    public void PlayWrestlerTagAnims(PlayerState[] player_group, int tagteam = 0)
    {
        // The whole group uses the slot of its first member.
        IntroWrestlerUnit currentUnit = GetWrestlerUnit(player_group[0]);
        if (currentUnit == null)
        {
            return;
        }
        
        if(currentUnit.Cam != null)
        {
            currentUnit.Cam.enabled = true;
            // 0 and 1 are forward and reverse
            currentUnit.CamAlignNodeAnimator.SetInteger("Player_ID", tagteam);
        }
        
        // Both the wrestler and the tag partner object must exist, or no tag animation is started.
        if (currentUnit.WrestlerObj == null || currentUnit.TagPartnerObj == null)
        {
            return;
        }

        Animator firstWrestlerAnim = currentUnit.WrestlerObj.GetComponent<Animator>();
        Animator secondWrestlerAnim = currentUnit.TagPartnerObj.GetComponent<Animator>();

        firstWrestlerAnim.SetTrigger("Tag_Intro_A");
        secondWrestlerAnim.SetTrigger("Tag_Intro_B");

        firstWrestlerAnim.SetInteger("TagTeam", tagteam);
        secondWrestlerAnim.SetInteger("TagTeam", tagteam);
        // Random.Range with integers excludes the upper bound, so a TagVariationCount of 1 always
        // gives 0 and 3 gives 0 to 2. Both wrestlers get the same value so their paired clips
        // match.
        int tagtype = UnityEngine.Random.Range(0, TagVariationCount);
        firstWrestlerAnim.SetInteger("Tag_Intro_Var", tagtype);
        secondWrestlerAnim.SetInteger("Tag_Intro_Var", tagtype);
        currentUnit.CamAlignNodeAnimator.SetTrigger("Tag_Intro");
        if(currentUnit.RingAnim != null)
            currentUnit.RingAnim.SetTrigger("Tag_Intro");
    }

    public void PlayWrestlerAnims(string triggerName, IntroWrestlerUnit currentUnit)
	{
        // Activation is needed because the recruit spawn is left inactive.
        currentUnit.WrestlerObj.SetActive(true);
        Animator wrestlerAnim = currentUnit.WrestlerObj.GetComponent<Animator>();
		wrestlerAnim.SetTrigger(triggerName);
    }

	IntroWrestlerUnit GetWrestlerUnit(PlayerState wrestler)
	{
		// Returns the first slot that holds this exact PlayerState reference, or null if none
		// does.
		IntroWrestlerUnit unit = Array.Find(IntroWrestlerUnits, m => m.Wrestler == wrestler);
		
		return unit;
	}

    public void ResetWrestlerUnits()
    {
		foreach(IntroWrestlerUnit unit in IntroWrestlerUnits)
        {
            // Slots without a camera are skipped.
            if (unit.Cam != null)
            {
                ResetWrestlerUnit(unit);
            }
        }

        if (SceneFlowManager.Instance.InFrontEnd())
        {
            // The recruit slot is reset only in the front end.
            ResetWrestlerUnit(RecruitWrestlerUnit);
        }
	}

    public void RemoveIntroCam() {
        foreach (IntroWrestlerUnit unit in IntroWrestlerUnits) {
            // Destroys the parent of each camera anchor animator, removing that whole camera rig.
            Destroy(unit.CamAlignNodeAnimator.transform.parent.gameObject);
        }
    }

	public void ResetWrestlerUnit(IntroWrestlerUnit unit)
	{
		// Destroy takes effect at the end of the frame, so these objects still exist for the rest
		// of this call.
		Destroy(unit.WrestlerObj);
        Destroy(unit.TagPartnerObj);

        unit.Reset();

		// Removes everything still under the spawn point, including the prop and its VFX.
		foreach(Transform child in unit.WrestlerSpawnPoint.transform)
        {
            Destroy(child.gameObject);
        }
	}

	//for recruit menu
    public void EnableIntroCameras(bool enable, bool isRecruit = false) 
	{
		// The recruit path leaves the battle slot cameras alone. The normal path toggles exactly
		// the first two slots.
		int introWrestlerCount = isRecruit ? 0 : 2;
		
		for(int i = 0; i < introWrestlerCount; i++)
		{
			var unit = IntroWrestlerUnits[i];
			unit.Cam.enabled = enable;
		}
		
		if(isRecruit)
		{
			RecruitWrestlerUnit.Cam.enabled = enable;
		}

        FollowAnimation = enable;
	}

    public void RemoveRenderTargetFromIntroCameras()
    {
        for (int i = 0; i < IntroWrestlerUnits.Length; i++)
        {
            var unit = IntroWrestlerUnits[i];
            // With no target texture, each camera renders to the screen.
            unit.Cam.targetTexture = null;
        }
    }

    // Unimplemented function
    public void OnAnimSequenceCompleted()
    {

    }


	void Update()
	{
        // Each slot with a camera is moved to its anchor on every frame. The recruit slot is added
        // only in the front end.
        if (FollowAnimation)
        {
            foreach (IntroWrestlerUnit unit in IntroWrestlerUnits)
            {
                if (unit.Cam != null)
                {
                    AlignCam(unit);
                }
            }

            if (SceneFlowManager.Instance.InFrontEnd())
            {
                AlignCam(RecruitWrestlerUnit);
            }
        }
	}

	void AlignCam(IntroWrestlerUnit unit)
    {
        Vector3 targetPosition = unit.CamAlignNode.position;
        unit.Cam.transform.position = targetPosition;
        Quaternion targetRotation = unit.CamAlignNode.rotation;

        //debug
        Vector3 re_align = targetRotation.eulerAngles;

        //invert rotation
        targetRotation *= Quaternion.Euler(Vector3.up * 180.0f);

        unit.Cam.transform.rotation = targetRotation;
    }
		
	public void PauseAll(GameObject wrestlerModel)
	{
        // The search starts from the model's parent, so the spawn point's prop and VFX are frozen
        // along with the wrestler.
        ParticleSystem[] AllPaticles = wrestlerModel.transform.parent.GetComponentsInChildren<ParticleSystem>();
        foreach(ParticleSystem particle in AllPaticles)
        {
            particle.Pause();
        }
        //additional
        Animator[] introAnim = wrestlerModel.transform.parent.GetComponentsInChildren<Animator>();
        foreach (Animator anim in introAnim)
        {
            // An animator speed of 0 holds the current pose without disabling the animator.
            anim.speed = 0f;
        }
    }
	
	public void EnableCloth(bool enable, GameObject wrestlerModel)
	{
        if (wrestlerModel == null)
        {
            return;
        }
		// Inactive children are included.
		Cloth[] clothes = wrestlerModel.GetComponentsInChildren<Cloth>(true);
		
		foreach(Cloth cloth in clothes)
		{
			cloth.enabled = enable;
		}
	}
	
	public void ShowBackgroundObjects(bool show) 
	{
		// This covers every battle slot and the recruit slot, skipping any object that is not set.
		foreach(IntroWrestlerUnit unit in IntroWrestlerUnits)
		{
			if(unit.RampObj != null)
				unit.RampObj.SetActive(show);
			
			if(unit.RingObj != null)
				unit.RingObj.SetActive(show);
			
			if(unit.IntroPropObj != null)
			   unit.IntroPropObj.SetActive(show);
		}

        if (RecruitWrestlerUnit.RampObj != null)
            RecruitWrestlerUnit.RampObj.SetActive(show);

        if (RecruitWrestlerUnit.RingObj != null)
            RecruitWrestlerUnit.RingObj.SetActive(show);

        if (RecruitWrestlerUnit.IntroPropObj != null)
            RecruitWrestlerUnit.IntroPropObj.SetActive(show);
	}

    public void DisableCameraAfterIntroAnim(Animator anim)
    {
        // Only the battle slots are searched. An animator that is not a slot's WrestlerObj, such
        // as the recruit one, leaves every camera unchanged.
        IntroWrestlerUnit trigger = Array.Find(IntroWrestlerUnits, m => m.WrestlerObj == anim.gameObject);

        if (trigger != null)
        {
            trigger.Cam.enabled = false;
        }
    }
}
