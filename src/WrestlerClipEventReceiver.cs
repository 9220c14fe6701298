/*
 * Turns animation clip events on a wrestler into side effects. It shows and hides child objects
 * and props, swaps weapon models per skin, spawns VFX on named bones, plays sounds, and sets
 * Animator triggers and bools, some of which can be mirrored to the style camera's align-node
 * Animator. Most AnimationEvent handlers unpack intParameter, stringParameter or floatParameter
 * and forward to an overload that does the work, with FindChildObject as the shared bone lookup.
 * The damage counters carry over between damage events of one clip and reset after its last one.
 * mAnim is cached in Start, so handlers that use it depend on Start having run.
 */
using UnityEngine;
using System.Collections.Generic;
using MisaFen;

public class WrestlerClipEventReceiver : MonoBehaviour
{
    /// <summary>
    /// Keyed by the string parameter of TriggerProp and RemoveProp events; this class only reads,
    /// deactivates, destroys and clears entries and never adds any.
    /// </summary>
    public Dictionary<string, GameObject> BattlePropsDict = new Dictionary<string, GameObject>();
    /// <summary>
    /// When true in the front end, WeaponOn returns before changing any weapon object.
    /// </summary>
    public bool disableCE = false;
    private Animator mAnim;
    /// <summary>
    /// Compared with 0 and 1 to pick the hit sound, and truncated to int as the hit VFX index in
    /// PlayDamageVFX.
    /// </summary>
    public float Character_Type { get; set;}
    /// <summary>
    /// When true, TriggerProp restarts an already active prop without firing its Trigger_N.
    /// </summary>
    public bool isSubmission { get; set; }
    /// <summary>
    /// Static, so shared by every receiver; set true on the last damage event of a clip and never
    /// cleared in this class.
    /// </summary>
    public static bool CanPlayEliminateBanner = false;
    /// <summary>
    /// Skin ID that weapon events search for their excluded fragments; Contains is called on it, so
    /// it must be set before any weapon event carries a string parameter.
    /// </summary>
    public string Character_SS_ID { get; set; }
    /// <summary>
    /// Number of PlayDamageVFX events on the current clip, recounted on every such event.
    /// </summary>
    private int mTotal = 0;
    /// <summary>
    /// Damage events already handled in the current sequence; goes back to 0 after the last one.
    /// </summary>
    private int mDoneCount = 0;
    /// <summary>
    /// Damage summed over the sequence and subtracted from the opponent's HP for the health bar
    /// display.
    /// </summary>
    private int mCumulated = 0;
    /// <summary>
    /// Per-hit percentage, recomputed on each damage event as 100 divided by one more than the
    /// event count.
    /// </summary>
    private int mDamageRatio = 50;

    private void Start()
    {
        // Cached once here, so every handler that uses mAnim depends on Start having run.
        mAnim = gameObject.GetComponent<Animator>();
    }

    // Destroy all props that are in our battle dictionnary
    public void ClearPropDict()
    {
        if (BattlePropsDict != null)
        {
            
            // Unity defers Destroy to the end of the frame, so the objects linger briefly while
            // the dictionary is emptied at once.
            foreach (KeyValuePair<string, GameObject> entry in BattlePropsDict) {
                Destroy(entry.Value);
            }
            BattlePropsDict.Clear();
        }
    }

    public void FatalAnimEnd()
    {
        // Reports sequence completion to the fight controller, the same call WrestlerAnimSmb makes
        // when an exit sequence state ends.
        Singleton<WrestlerFightController>.Instance.OnAnimSequenceCompleted();
    }

    public void SetAbilityProp(bool active)
    {
        // The search includes inactive children, so a hidden prop can be shown again; if the child
        // is missing, nothing happens.
        Transform propChild = FindChildObject(mAnim.gameObject.transform, "Ability_Prop");
        if(propChild == null)
        {
            return ;
        }

        propChild.gameObject.SetActive(active);
    }

    public void HideUnhideOBJ(AnimationEvent animationEvent)
    {
        // intParameter is the visibility flag and stringParameter the exact child name.
        HideUnhideOBJ(animationEvent.intParameter, animationEvent.stringParameter);
    }

    /// <summary>
    /// A visibility of 0 hides the named child and any other value shows it; the search includes inactive
    /// children, and the result is always null.
    /// </summary>
    public GameObject HideUnhideOBJ(int visibility, string filterName)
    {
        // visible: false = hide, true = unhide
        Transform propChild = FindChildObject(transform, filterName);

        bool visible;

        if(visibility == 0) 
            visible = false;
        else
            visible = true;

        // A missing child is ignored.
        if(propChild)
            propChild.gameObject.SetActive(visible);

        return null;
    }

    /// <summary>
    /// Restarts or activates the prop named by stringParameter; intParameter both decides the
    /// parent reset and numbers the Trigger_N fired on a restart.
    /// </summary>
    public void TriggerProp(AnimationEvent animationEvent)
    {
        //  1 -> Trigger_1; 2 -> Trigger_2 ...
        bool resetParent = animationEvent.intParameter == 1; // Second action is always to parent the object. If parameter is 1, it means we need to reset the parent first.

        GameObject propChild = null;
        // A missing key leaves propChild null, so the event does nothing.
        BattlePropsDict.TryGetValue(animationEvent.stringParameter, out propChild);

        if ( propChild != null)
        {
            if( resetParent )
            {
                // Remove the parent (because we dont want to copy anim from what might have been copied on a level prop clone)
                propChild.transform.SetParent(null);
                // Reset previously modified rotations (so scale is properly applied if there is one using animation) 
                propChild.transform.localRotation = new Quaternion(0,0,0,0);
            }

            // An inactive prop is only activated: its Animator starts from its default state and
            // no Trigger_N is set.
            if(!propChild.activeInHierarchy)
            {
                // Reactivate the prop.
                propChild.SetActive(true);
            }
            else
            {
                // Restart the anim.
                propChild.SetActive(false);
                propChild.SetActive(true);

                // Now, this is tricky. Setting the object to false then true will reset the animation.
                // Therefore, we can skip resetting the trigger. The below restarts the animation if needed.
                if (!isSubmission)
                {
                    // The trigger name comes from the same intParameter, e.g. 2 gives Trigger_2; a
                    // value of 1 both detaches the prop above and fires Trigger_1.
                    int triggerId = animationEvent.intParameter;
                    if (propChild.GetComponentInChildren<Animator>())
                        propChild.GetComponentInChildren<Animator>().SetTrigger("Trigger_" + triggerId);
                }
            }
        }
    }

    /// <summary>
    /// Deactivates rather than destroys, so the entry stays in the dictionary for a later
    /// TriggerProp.
    /// </summary>
    public void RemoveProp(AnimationEvent animationEvent)
    {
        GameObject propChild = null;
        BattlePropsDict.TryGetValue(animationEvent.stringParameter, out propChild);

        if(propChild != null)
        {
            propChild.SetActive(false);
        }
    }

    /// <summary>
    /// Supplies the weapon entry for an index; callers pass in a fresh SwapList that is replaced
    /// only when the index is in range.
    /// </summary>
    public void SetWeaponSwapList(int weapon_index, out SwapList list)
    {
        list = new SwapList();
        // Requires a CharacterCustomSetting on this same object.
        SwapList[] swapLists = gameObject.GetComponent<CharacterCustomSetting>().swapLists;
        // An index below the array length yields the configured entry, which may itself be null;
        // otherwise the fresh SwapList created above is kept.
        if (swapLists.Length > weapon_index)
        {
            list = swapLists[weapon_index];
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// Swaps the default weapon model for its swap model, unless this skin is excluded by
    /// stringParameter.
    /// </summary>
    public void WeaponOn(AnimationEvent animationEvent)
    {
        int weapon_index = animationEvent.intParameter;
        bool allowedOnSkin = true;
        // If there is a string parameter, it is a a list of skins that the weapon shouldn't appear on.
        if (animationEvent.stringParameter != string.Empty)
        {
            string inputParam = animationEvent.stringParameter;
            char[] splitter = { ':' };
            // e.g. "A01:B02" excludes any skin whose ID contains A01 or B02, so an ID of Skin_B02
            // keeps allowedOnSkin false.
            string[] entries = inputParam.Split(splitter);
            foreach(var entry in entries){
                if(Character_SS_ID.Contains(entry)){
                    allowedOnSkin = false;
                }
            }
        }
        if(allowedOnSkin)
        { 
            SwapList list = new SwapList();
            SetWeaponSwapList(weapon_index, out list);

            if (list != null)
            {
                if(list.Default != null)
                {
                    // In battle, WeaponIsOn is raised, which WrestlerAnimSmb reads to reset
                    // weapons in idle or reset states. In the front end with disableCE the method
                    // returns here, so Swap is left untouched too.
                    if (LORNETIASingleton<SceneFlowManager>.Instance.InBattleScene())
                    {
                        mAnim.SetBool("WeaponIsOn", true);
                    }
                    else if (LORNETIASingleton<SceneFlowManager>.Instance.InFrontEnd() && disableCE)
                    {
                        return;
                    }
                    // Default is hidden and, below, Swap is shown, so the swap model takes the
                    // default's place.
                    list.Default.SetActive(false);
                } 

                if(list.Swap != null)
                {
                    if (LORNETIASingleton<SceneFlowManager>.Instance.InBattleScene())
                    {
                        mAnim.SetBool("WeaponIsOn", true);
                    }
                    else if (LORNETIASingleton<SceneFlowManager>.Instance.InFrontEnd() && disableCE)
                    {
                        return;
                    }
                    list.Swap.SetActive(true);
                }
            }
            else
            {
                return;
            }
        }
    }

    /// <summary>
    /// Reverses WeaponOn with the same skin filter, but ignores scene and disableCE and leaves the
    /// WeaponIsOn Animator bool as it is.
    /// </summary>
    public void WeaponOff(AnimationEvent animationEvent)
    {
        int weapon_index = animationEvent.intParameter;

        bool allowedOnSkin = true;
        if (animationEvent.stringParameter != string.Empty)
        {
            string inputParam = animationEvent.stringParameter;
            char[] splitter = { ':' };
            string[] entries = inputParam.Split(splitter);
            foreach (var entry in entries)
            {
                if (Character_SS_ID.Contains(entry))
                {
                    allowedOnSkin = false;
                }
            }
        }

        if (allowedOnSkin)
        {
            SwapList list = new SwapList();
            SetWeaponSwapList(weapon_index, out list);

            if (list != null)
            {
                if(list.Default != null)
                {
                    list.Default.SetActive(true);
                }

                if(list.Swap != null)
                {
                    list.Swap.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Same skin filter as WeaponOn; then every non-null object in the entry's VFX_OBJ array is
    /// activated.
    /// </summary>
    public void WeaponVFXOn(AnimationEvent animationEvent)
    {
        int weapon_index = animationEvent.intParameter;
        bool allowedOnSkin = true;
        if (animationEvent.stringParameter != string.Empty)
        {
            string inputParam = animationEvent.stringParameter;
            char[] splitter = { ':' };
            string[] entries = inputParam.Split(splitter);
            foreach (var entry in entries)
            {
                if (Character_SS_ID.Contains(entry))
                {
                    allowedOnSkin = false;
                }
            }
        }

        if (allowedOnSkin)
        {
            SwapList list = new SwapList();
            SetWeaponSwapList(weapon_index, out list);

            if (list.VFX_OBJ != null)
            {
                foreach (GameObject vfx in list.VFX_OBJ)
                {
                    if (vfx != null)
                    {
                        vfx.SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same skin filter as WeaponOn; then every non-null object in the entry's VFX_OBJ array is
    /// deactivated.
    /// </summary>
    public void WeaponVFXOff(AnimationEvent animationEvent)
    {
        int weapon_index = animationEvent.intParameter;

        bool allowedOnSkin = true;
        if (animationEvent.stringParameter != string.Empty)
        {
            string inputParam = animationEvent.stringParameter;
            char[] splitter = { ':' };
            string[] entries = inputParam.Split(splitter);
            foreach (var entry in entries)
            {
                if (Character_SS_ID.Contains(entry))
                {
                    allowedOnSkin = false;
                }
            }
        }

        if (allowedOnSkin)
        {
            SwapList list = new SwapList();
            SetWeaponSwapList(weapon_index, out list);

            if (list.VFX_OBJ != null)
            {
                foreach (GameObject vfx in list.VFX_OBJ)
                {
                    if (vfx != null)
                    {
                        vfx.SetActive(false);
                    }
                }
            }
        }
    }

    public void PlayIndexedLeaf(AnimationEvent animationEvent)
    {
        int leafIndex = animationEvent.intParameter;
        // e.g. intParameter 2 fires Leaf_Trigger_2.
        mAnim.SetTrigger("Leaf_Trigger_" + leafIndex);
    }

    public void PlayLeaf(AnimationEvent animationEvent)
    {
        string leafState = animationEvent.stringParameter;
        // e.g. stringParameter Reset fires Leaf_Reset, a trigger WrestlerAnimSmb also sets.
        mAnim.SetTrigger("Leaf_" + leafState);
    }

    public void PlayIndexedVFX(AnimationEvent animationEvent)
    {
        // stringParameter is the bone name and intParameter the VFX index.
        PlayIndexedVFX(animationEvent.stringParameter, animationEvent.intParameter);
    }

    public GameObject PlayIndexedVFX(string bone_name, int index)
    {
       Transform bone_attach = FindChildObject(transform, bone_name);
       
        // if the bone is not there, put on the root bone
        if(bone_attach == null)
        {
            bone_attach = transform;
        }

        // Spawned at the bone's world pose, then parented with identity local rotation so it
        // follows the bone's movement and facing.
        GameObject vfx = Singleton<VFXManager>.Instance.PlayVFX(index, bone_attach.position, bone_attach.rotation);
        
        if (vfx != null)
        {
            vfx.transform.parent = bone_attach;
            vfx.transform.localRotation = Quaternion.identity;
            return vfx;
        }
        return null;
    }

	public void PlaySharedVFX(AnimationEvent animEvent)
	{
		// stringParameter carries both the shared VFX name and the bone, separated by a colon.
		PlaySharedVFX(animEvent.stringParameter, animEvent.intParameter);
	}

    // The AnimEvent parameter input string is comprised of the SharedVFX index and the bone name separated with a colon
	public GameObject PlaySharedVFX(string input_string, int index)
	{
        char[] splitter = { ':' };
        // e.g. "Spark:Hand_R" plays the shared effect named Spark on Hand_R; "Spark" alone
        // searches for an empty child name and falls back to the root if nothing matches.
        string[] vals = input_string.Split(splitter);

        // First is the VFX index
        string sharedVfxName = vals[0];

        // Second is the bone location
        string filterName = vals.Length < 2 ? string.Empty : vals[1];
        Transform bone_attach = FindChildObject(transform, filterName);

		// if the bone is not there, put on the root bone
		if(bone_attach == null)
		{
			bone_attach = transform;
		}

		// The bone is handed to the manager and is also used for parenting below.
		GameObject vfx = Singleton<VFXManager>.Instance.PlaySharedVFX(sharedVfxName, bone_attach);
		if (vfx != null)
		{
			vfx.transform.parent = bone_attach;
			vfx.transform.localRotation = Quaternion.identity;

			return vfx;
		}

		return null;
	}

    /// <summary>
    /// Counts events on the clip that fired this event whose function name matches. PlayDamageVFX
    /// passes its own name, so the result is the number of hits in that clip.
    /// </summary>
    public int GetDamageEventsCount(AnimationEvent animationEvent, string _eventName)
    {
        int counterCurrent = 0;
        // Find out how man events are on the current clip for this event, so we can do percentages...
        foreach (AnimationEvent ev in animationEvent.animatorClipInfo.clip.events)
        {
            if (ev.functionName == _eventName)
            {
                counterCurrent++;
            }
        }
        return counterCurrent;
    }

    public void PlayDamageVFX(AnimationEvent animationEvent)
    {
        // The first event of a sequence clears damage left over from the previous one.
        if (mDoneCount == 0)
            mCumulated = 0;

        mTotal = GetDamageEventsCount(animationEvent, "PlayDamageVFX");

        // e.g. 3 events: 100/4 = 25, so hits deal 25, 25, then 50 on the last, totalling 100. With
        // 2 events: 33 and 66. With 1 event: the only hit gets 50 times 2 = 100.
        mDamageRatio = 100 / (mTotal + 1);
        int _damPercent = (mDoneCount + 1 == mTotal) ? mDamageRatio * 2 : mDamageRatio;

        PlayDamageVFX(animationEvent.stringParameter, _damPercent);

        mDoneCount++;

        if (mDoneCount == mTotal)
        {
            // Final hit of a combo. We can play the eliminate banner IF needed.
            CanPlayEliminateBanner = true;
            // Starts a new sequence for the next clip; mCumulated is cleared on that next first
            // event, not here.
            mDoneCount = 0;
        }
    }

    public GameObject PlayDamageVFX(string bone_name, int damage_percent)
    {
        // Like the other VFX helpers, a missing bone falls back to this wrestler's root transform.
        Transform bone_attach = FindChildObject(transform, bone_name);

        // if the bone is not there, put on the root bone
        if (bone_attach == null)
        {
            bone_attach = transform;
        }

        // make sure damage percent is above 0
        damage_percent = damage_percent == 0 ? 100 : damage_percent;

        int incrementalDamage = 0;
        // if it is a special, we need to bypass the animation and apply manually
        if (Singleton<WPGame>.Instance.usingAbility == true && Singleton<BattleHudController>.Instance.IsInAbilitySequence())
        {
            // During an ability sequence, damage comes from the ability item, is adjusted by the
            // boost controller for the current player, then scaled, e.g. 200 at 25 percent gives
            // 50.
            AbilityState abilityState = Singleton<WPGame>.Instance.currentAbilityState;
            if (abilityState != null)
            {
                int damage = abilityState.Item.CalcDamage(abilityState.Item.Form.triggerScriptData);
                damage = Singleton<BoostController>.Instance.ApplyMoveDamage(Singleton<WPGame>.Instance.CurrentPlayer, damage, abilityState.Item.Form.CType, abilityState.Item.Type, abilityState.Item.Form.triggerScriptData.SecondlyEffect);

                incrementalDamage = damage * damage_percent / 100;
            }
        }
        else
        {
            // Otherwise WPGame computes this hit's damage from the percentage.
            incrementalDamage = AttackAnimationEvent(damage_percent);
        }

        // Health is not changed here; the bar below shows the opponent's HP minus all damage shown
        // so far this sequence, clamped at 0.
        mCumulated += incrementalDamage;

        Singleton<BattleMessagesController>.Instance.SpawnDamageLabel(bone_attach.gameObject, incrementalDamage);

        // The player state is indexed by the inverted current player type.
        PlayerState opponentState = Singleton<WPGame>.Instance.Players[(int)!Singleton<WPGame>.Instance.CurrentPlayer.Type];
        int _hp = Mathf.Max(0, (int)opponentState.HP - mCumulated);
        Singleton<BattleHudController>.Instance.UpdateHealthBar(opponentState.Type.IntValue, _hp);

        // Type 1 uses generic sound 23; type 0 and any other value use 17.
        if (Character_Type == 0)
        {
            PlayGenSound(17, 0f);
        }
        else if (Character_Type == 1)
        {
            PlayGenSound(23, 0f);
        }
        else
        {
            PlayGenSound(17, 0f);
        }

        // The hit VFX index is the character type truncated to int.
        GameObject vfx = Singleton<VFXManager>.Instance.PlayVFX((int)Character_Type, bone_attach.position, bone_attach.rotation);
        
        if (vfx != null)
        {
            vfx.transform.parent = bone_attach;
            vfx.transform.localRotation = Quaternion.identity;
            return vfx;
        }
        return null;
    }

    public void PlayAbilitySound(AnimationEvent animationEvent)
    {
        // Only while an ability is in use; intParameter picks which sound of the ability's package
        // plays.
        if (Singleton<WPGame>.Instance.usingAbility == true)
        {
            AbilityState _ab = Singleton<WPGame>.Instance.currentAbilityState;
            PlayAbilitySoundFromPackage(_ab, animationEvent.intParameter);
        }
    }

    public void PlayNamedVFX(AnimationEvent animationEvent)
    {
        // stringParameter holds "bone:vfxName" and intParameter is the low-end skip flag.
        PlayNamedVFX(animationEvent.stringParameter, animationEvent.intParameter);
    }

    // first value is bone. second is VFX index
    public GameObject PlayNamedVFX(string input_string, int lowEndFlag)
    {
        bool lowEnd;
        char[] splitter = { ':' };
        string[] vals = input_string.Split(splitter);

        // The second part is read directly, so the input must contain a colon, e.g. "Null:Dust".
        string target = vals[0];
        string vfxIndex = vals[1];

        // Only a flag of 1 skips the effect, and only on low-end devices; any other flag plays it
        // everywhere.
        if (lowEndFlag == 1 && MisaFen.KFFLODManager.IsLowEndDevice())
        {
            lowEnd = true;
        }
        else
        {
            lowEnd = false;
        }

        if (!lowEnd)
        {
            if (target == "Null")
            {
                // "Null:" will put the effect to the root bone location
                GameObject vfx = Singleton<VFXManager>.Instance.PlayVFX(vfxIndex, transform.position, Quaternion.identity);

                // Every transform of the effect gets the wrestler's layer, so layer-based
                // rendering and culling treat it like the wrestler.
                Transform[] vfx_childs = vfx != null ? vfx.GetComponentsInChildren<Transform>() : new Transform[0];
                foreach (Transform child in vfx_childs)
                {
                    child.gameObject.layer = gameObject.layer;
                }

                if (vfx != null)
                {
                    vfx.transform.parent = transform;
                    // Setting the world rotation to the parent's equals identity local rotation,
                    // matching the bone branch below.
                    vfx.transform.rotation = transform.rotation;
                    return vfx;
                }
            }
            else
            {
                // Some effects have no matching bone, so only play when the bone is found
                Transform propbone = FindChildObject(transform, target);

                // There is no root fallback here: a missing bone plays nothing and returns null.
                if (propbone)
                {
                    GameObject vfx = Singleton<VFXManager>.Instance.PlayVFX(vfxIndex, propbone.position, propbone.rotation);

                    Transform[] vfx_childs = vfx != null ? vfx.GetComponentsInChildren<Transform>() : new Transform[0];
                    foreach (Transform child in vfx_childs)
                    {
                        child.gameObject.layer = gameObject.layer;
                    }

                    if (vfx != null)
                    {
                        vfx.transform.parent = propbone;
                        vfx.transform.localRotation = Quaternion.identity;
                        return vfx;
                    }
                }
            }
        }
        return null;
    }

    public void PlayVFXonSkin(AnimationEvent animationEvent)
    {
        PlayVFXonSkin(animationEvent.stringParameter, animationEvent.intParameter);
    }

    public GameObject PlayVFXonSkin(string bone_name, int index)
    {
        // The first skinned mesh under this wrestler; particle systems shaped by a skinned mesh
        // are pointed at it.
        SkinnedMeshRenderer skinMesh = GetComponentInChildren<SkinnedMeshRenderer>();
        Transform bone_attach = FindChildObject(transform, bone_name);
        // A missing bone plays nothing and returns null.
        if (bone_attach)
        {
            GameObject vfx = Singleton<VFXManager>.Instance.PlayVFX(index, bone_attach.position, bone_attach.rotation);
            if (vfx != null)
            {
                vfx.transform.parent = bone_attach;
                vfx.transform.localRotation = Quaternion.identity;

                // Replace particle system shape with Skinned Mesh target to populate mesh
                ParticleSystem[] ptcls = vfx.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem ptcl in ptcls)
                {
                    // The shape module is a struct wrapper, but setting its property writes
                    // through to the particle system, so no reassignment is needed.
                    var psShape = ptcl.shape;
                    if (psShape.shapeType == ParticleSystemShapeType.SkinnedMeshRenderer)
                    {
                        psShape.skinnedMeshRenderer = skinMesh;
                    }
                }

                return vfx;
            }
        }
        return null;
    }

    public void PlayAbilitySoundFromPackage(AbilityState _ab, int _nth)
    {
        Singleton<LORNETIASoundPlayer>.Instance.PlayAbilitySoundFromPackage(_ab, _nth);
    }

    public void PlayIndexedGenericSound(AnimationEvent animationEvent)
    {
        // floatParameter is passed on as the pitch adjustment.
        PlayGenSound(animationEvent.intParameter, animationEvent.floatParameter);
    }

    public void PlayGenSound(int index, float pitchAdjust = 0f)
    {
        Singleton<LORNETIASoundPlayer>.Instance.PlayIndexedGenericSound(index, pitchAdjust);
    }

    public void PlayFrontEndSound(int index)
    {
        // Plays only in the front end while the roster camera is enabled. index must be within
        // FrontEndSoundList, and a null clip is skipped.
        if(LORNETIASingleton<SceneFlowManager>.Instance.InFrontEnd() && Singleton<FrontEndWrestlerController>.Instance.RosterCamEnabled)
        {
            LORNETIASoundPlayer_FrontEnd playerSoundFE = Singleton<FrontEndWrestlerController>.Instance.SoundFrontEnd;
            AudioClip soundToPlay = null;
            if (playerSoundFE != null)
            {
                if (playerSoundFE.FrontEndSoundList != null)
                {
                    soundToPlay = playerSoundFE.FrontEndSoundList[index];
                }
                if (soundToPlay != null)
                {
                    Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(soundToPlay, false);
                }
            }
        }
    }

    public void PlayRandomImpact()
    {
        Singleton<LORNETIASoundPlayer>.Instance.PlayRandomImpactSound();
    }
    
    public int AttackAnimationEvent(float damagePercentage)
    {
        // WPGame computes the damage for this hit; PlayDamageVFX adds and displays the returned
        // value.
        return Singleton<WPGame>.Instance.OnAttackAnimationEvent(this, damagePercentage);
    }

    public void TriggerFacialAnimation(string trigger)
    {
        // Enum.IsDefined with a string matches member names exactly, so unknown, differently cased
        // or numeric strings are ignored.
        if (System.Enum.IsDefined(typeof(FacialAnimTrigger), trigger))
        {
            FacialAnimTrigger facialTrigger = (FacialAnimTrigger)System.Enum.Parse(typeof(FacialAnimTrigger), trigger);

            // The trigger plus the member's numeric value as FacialAnim_ID let the Animator choose
            // the facial clip.
            mAnim.SetTrigger("FacialAnim_Trigger");
            mAnim.SetInteger("FacialAnim_ID", (int)facialTrigger);
        }
    }

    public void FireNamedTrigger(AnimationEvent animationEvent)
    {
        // Any nonzero intParameter also sends the same trigger name to the style camera's
        // align-node Animator.
        mAnim.SetTrigger(animationEvent.stringParameter);

        // Flag to trigger cam animTriggers. Cross selection animation are triggering on camera animation as well
        if (animationEvent.intParameter != 0)
        {
            Singleton<WrestlerFightCamera>.Instance.StyleCam.CamAlignNodeAnim.SetTrigger(animationEvent.stringParameter);
        }
    }

    public void SetNamedBoolean(AnimationEvent animationEvent)
    {
        bool value = false;
        // Any nonzero intParameter gives true; a nonzero floatParameter mirrors the bool to the
        // style camera's align-node Animator.
        if(animationEvent.intParameter != 0)
        {
            value = true;
        }

        mAnim.SetBool(animationEvent.stringParameter, value);

        if (animationEvent.floatParameter != 0)
        {
            Singleton<WrestlerFightCamera>.Instance.StyleCam.CamAlignNodeAnim.SetBool(animationEvent.stringParameter, value);
        }
    }
	
	/// <summary>
	/// Shared child lookup for every bone and prop search in this class; returns null when nothing
	/// matches.
	/// </summary>
	public Transform FindChildObject(Transform parent, string name, bool contains = false)
	{
		// The search includes inactive objects and the parent itself, and the first match in the
		// returned order wins.
		Transform[] trs = parent.GetComponentsInChildren<Transform>(true);
		
		for(int i=0; i<trs.Length; ++i)
		{
			// e.g. "Hand" in contains mode matches "Hand_R", while exact mode needs a child named
			// exactly "Hand".
			if(contains == true)
			{
				if(trs[i].name.Contains(name) == true){
					return trs[i];
				}
			}
			else
			{
				if(trs[i].name == name){
					return trs[i];
				}
			}
		}
		
		return null;		
	}

    private void Update()
    {
    }
}
