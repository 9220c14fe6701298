/*
 * Drives the fight camera each frame and relays fight events to the camera rig's Animator.
 * LateUpdate first checks a timed suspend. It then picks a target scale from both wrestlers' body
 * groups. Next it either follows the style camera's first target transform, optionally scaled and
 * eased, or sits at a fixed origin looking at a second point, and finally applies any running
 * shake. Other members set parameters on StyleCam.CamAlignNodeAnim or change the viewport rect,
 * field of view and near clip plane. AnimTriggerInfo bundles an animation trigger name with its
 * player and parameter values.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MisaFen;

public class WrestlerFightCamera : MisaFen.Singleton<WrestlerFightCamera> {
	
	/// <summary>
	/// Index 0 is where the camera sits when BackToOrigin applies and index 1 is the point it looks
	/// at, so at least two entries are needed.
	/// </summary>
	public Transform[] FightCamOrigin;
	public Camera FightCam;
	private float defaultFOV;
	public CamAttributes StyleCam;
	public GameObject CameraNode;
	public Camera UICam, UIParticleCam;
	/// <summary>
	/// Checked before BackToOrigin in LateUpdate; when set, the camera copies the position and
	/// rotation of StyleCam.FightCamTargets[0].
	/// </summary>
	public bool FollowAnimation;
	public bool BackToOrigin;
	
	/// <summary>
	/// Cached by UpdateWrestlerSizeParameters and read every frame by AdjustScaleBasedOnSize, so
	/// the size-based scale only reflects wrestlers after that call.
	/// </summary>
	private BodyGroup mP1_Size;
	private BodyGroup mP2_Size;

	public float Camera_Offset_Normal;
	/// <summary>
	/// When true, LateUpdate routes the followed position through UpdateTargetScale; a pin on
	/// either player does the same even when this is false.
	/// </summary>
	public bool Camera_Use_Scale;

	/// <summary>
	/// Last scaled target from UpdateTargetScale; ForceUpdateTargetScale snaps the camera straight
	/// to it.
	/// </summary>
	private Vector3 mTargetPosition;
	private float mScaleSpeed;
	private GameObject mP1Target;

	public float ClipPlaneIdle = 2.1f;
	public float ClipPlaneAction = 0.2f;

	public float Camera_Scale_Large = 1.3f;
	public float Camera_Scale_Normal = 1.0f;
	public float Camera_Scale_Small = 1.0f;

	public float Camera_Offset_Large = 1.3f;
	public float Camera_Offset_Small = -1.0f;

	/// <summary>
	/// Overwritten every LateUpdate by AdjustScaleBasedOnSize.
	/// </summary>
	private float mTargetScale = 1.0f;
	/// <summary>
	/// Distance beyond which UpdateTargetScale jumps to the target instead of easing toward it.
	/// </summary>
	public float TargetScaleThreshold = 3.0f;
	public bool Use_Smooth_Scaling = true;
	public float Camera_Scale_Speed = 2.0f;

	public float PinZoomStep = 0.3f;
	public float PinScaleSpeed = 10.0f;
	/// <summary>
	/// Extra multiplier on the target position; when it is not 1 and the camera has arrived,
	/// ResetCameraPinEffect(false) is called.
	/// </summary>
	private float mPinModifier = 1.0f;

	public GameObject VictoryNode;
	public GameObject LootBonus_VFX;
	private GameObject mLootVFX;

	public float CameraShakeDuration = 0.5f;
	public float CameraShakePower = 0.1f;
	/// <summary>
	/// Scales how fast the shake timer drains: with duration 0.5 and falloff 1 a shake lasts about
	/// half a second, and falloff 2 halves that.
	/// </summary>
	public float CameraShakeFalloff = 1.0f;
	private bool mDoCameraShake;
	private Vector3 mOriginalCameraPos;
	private float mCameraShakeTimer;

	public float CameraSuspendDuration = 0.5f;
	private bool CameraSuspendFlag;
	private float CameraSuspendTimer;
	public float TargetViewportRectH = 1.0f;
	public float TimeToAnimateCamRect = 1.0f;
	/// <summary>
	/// Viewport height and y saved in Start so RestoreBattleCamera can undo ExpandBattleCamera.
	/// </summary>
	private float mViewportRectH, mViewportRectY;

	/// <summary>
	/// Blocks LateUpdate camera work for CameraSuspendDuration seconds from now; calling again
	/// restarts the wait.
	/// </summary>
	public void StartCameraSuspend() {
		CameraSuspendFlag = true;
		CameraSuspendTimer = Time.time;
	}

	/// <summary>
	/// Advances the camera Animator on the given layer by WrestlerFightController's
	/// wrestler_anim_skip_value, measured from the current normalized time.
	/// </summary>
	public void JumpNormalizedTime(int target_layer) {
		CamAttributes _cam = GetCamAttributes();
		AnimatorStateInfo _state = _cam.CamAlignNodeAnim.GetCurrentAnimatorStateInfo(target_layer);
		int _short_hash = _state.shortNameHash;
		float _norm_time = _state.normalizedTime;

		_cam.CamAlignNodeAnim.Play(0, target_layer, _norm_time + MisaFen.Singleton<WrestlerFightController>.Instance.wrestler_anim_skip_value);
	}

	/// <summary>
	/// Returns false while a suspend runs; the first call after the duration clears the flag.
	/// Example: started at 10.0 with duration 0.5, a call at 10.3 returns false and one at 10.6
	/// returns true.
	/// </summary>
	public bool AllowCameraUpdate() {
		if(CameraSuspendFlag) {
			if(Time.time - CameraSuspendTimer > CameraSuspendDuration) {
				CameraSuspendFlag = false;
				return true;
			}
			else {
				return false;
			}
		}
		return true;
	}

	public void DoCameraZoomEffect(float zoom_factor) {
	}

	public void DoCameraPinEffect(int count) {
	}

	public void ResetCameraPinEffect(bool reset_speed = true) {
	}

	/// <summary>
	/// Moves the flip parent to VictoryNode when one is set, recentres CameraNode locally, and
	/// fires the victory camera with type 0.
	/// </summary>
	public void StartVictoryAnimation() {
		CamAttributes _cam = GetCamAttributes();

		if(VictoryNode != null)
			_cam.CamFlipParent.transform.position = VictoryNode.transform.position;
		CameraNode.transform.localPosition = new Vector3(0, 0, 0);
		_cam.CamAlignNodeAnim.SetInteger("Victory_Type", 0);	
		_cam.CamAlignNodeAnim.SetTrigger("Victory_Cam");
	}

	/// <summary>
	/// Turns off smoothing so UpdateTargetScale returns its target directly until StopLootBonus
	/// turns it back on; also turns the background spawn point to -90 degrees yaw.
	/// </summary>
	public void StartLootBonus() {
		Use_Smooth_Scaling = false;
		CamAttributes _cam = GetCamAttributes();
		MisaFen.Singleton<WrestlerFightController>.Instance.BackgroundSpawnPoint.localEulerAngles = new Vector3(0, -90, 0);
		_cam.CamAlignNodeAnim.SetTrigger("LootBonus_Cam");
	}

	public void StopLootBonus() {
		Use_Smooth_Scaling = true;
	}

	/// <summary>
	/// Shows the banner for the eliminated player and fires Pin_Fatality on every wrestler, with
	/// Pin_From_Finisher cleared, and on the camera. Any callback goes to
	/// WrestlerFightController.SetAnimSequenceFinishCallback.
	/// </summary>
	public void PlayPinFatality(PlayerState _eliminated, EventDelegate.Callback callback = null) {
		MisaFen.Singleton<BattleHudController>.Instance.ShowEliminatedBanner(_eliminated);

		foreach(WrestlerModel _wrestler in MisaFen.Singleton<WrestlerFightController>.Instance.Wrestlers) {
			_wrestler.animator.SetTrigger("Pin_Fatality");
			_wrestler.animator.SetBool("Pin_From_Finisher", false);
		}
		StyleCam.CamAlignNodeAnim.SetTrigger("Pin_Fatality");
		if(callback != null) {
			MisaFen.Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(callback);
		}
	}

	/// <summary>
	/// Does nothing during any tutorial. The current local position becomes the rest point, so a
	/// shake started mid-shake rests on the already offset position.
	/// </summary>
	public void DoCameraShake() {		
		if(MisaFen.Singleton<TutorialController>.Instance.IsAnyTutorialActive())
			return;

		mDoCameraShake = true;
		mOriginalCameraPos = FightCam.transform.localPosition;
		mCameraShakeTimer = CameraShakeDuration;
	}

	/// <summary>
	/// Does nothing when the fight camera has no Grayscale component.
	/// </summary>
	public void ApplyGreyScale(bool _enable) {
		Grayscale _gray = FightCam.GetComponent<Grayscale>();
		if (_gray != null) 
			_gray.enabled = _enable;
	}

	/// <summary>
	/// While the timer is positive, each frame puts the camera at a random point within
	/// CameraShakePower of the rest position. When the timer runs out or a tutorial starts, it
	/// snaps back and stops.
	/// </summary>
	public void ProcessCameraShake() {
		if(!mDoCameraShake) return;

		if(MisaFen.Singleton<TutorialController>.Instance.IsAnyTutorialActive()) {
			mCameraShakeTimer = 0.0f;
			FightCam.transform.localPosition = mOriginalCameraPos;
			mDoCameraShake = false;
			return;
		}
		if(mCameraShakeTimer > 0) {
			FightCam.transform.localPosition = mOriginalCameraPos + UnityEngine.Random.insideUnitSphere * CameraShakePower;
			mCameraShakeTimer -= Time.deltaTime * CameraShakeFalloff;
		}
		else {
			mCameraShakeTimer = 0.0f;
			FightCam.transform.localPosition = mOriginalCameraPos;
			mDoCameraShake = false;
		}
	}

	// Use this for initialization
	void Start () {
		// Captures the inspector viewport and field of view so later calls can restore them.
		mViewportRectH = FightCam.rect.height;
		mViewportRectY = FightCam.rect.y;
		mScaleSpeed = Camera_Scale_Speed;
		defaultFOV = FightCam.fieldOfView;
	}

	public void ResetFOV(){
		FightCam.fieldOfView = defaultFOV;
	}

	public void SetClipPlane(bool isIdle){
		FightCam.nearClipPlane = (isIdle) ? ClipPlaneIdle : ClipPlaneAction;
	}

	public CamAttributes GetCamAttributes() {
		return StyleCam;
	}

	public void SetExtraTurn(bool flag) {
		CamAttributes _cam = GetCamAttributes();

		// Writes the bool only when it differs from flag.
		if(_cam.CamAlignNodeAnim.GetBool("ExtraTurn") == !flag)
			_cam.CamAlignNodeAnim.SetBool("ExtraTurn", flag);
	}

	public void SetChargeTrigger() {
		int _player = WPGame.Instance.GetCurrentPlayerIndex();

		CamAttributes _cam = GetCamAttributes();


		_cam.CamAlignNodeAnim.SetTrigger("Charge_Trigger");
		// The current player index is passed as a float blend value.
		_cam.CamAlignNodeAnim.SetFloat("Charge_Type", _player);
	}

	public void RegisterTierIndex(int tier) {

		CamAttributes _cam = GetCamAttributes();
		// Callers pass 1-based tiers and the Animator gets 0-based values: tier 3 sets both
		// parameters to 2.
		_cam.CamAlignNodeAnim.SetFloat("Tier_Index", tier - 1);
		_cam.CamAlignNodeAnim.SetInteger("Tier_ID", tier - 1);
	}

	public void SetPinAlert(bool flag) {
		CamAttributes _cam = GetCamAttributes();
		_cam.CamAlignNodeAnim.SetBool("Pin_Alert", flag);
	}


	public void UpdateWrestlerSizeParameters() {
		BodyGroup _p1_attr = MisaFen.Singleton<WPGame>.Instance.Players[0].Wrestler.Form.Group;
		BodyGroup _p2_attr = MisaFen.Singleton<WPGame>.Instance.Players[1].Wrestler.Form.Group;

		mP1_Size = _p1_attr;
		mP2_Size = _p2_attr;
	}

	public void UpdateTurnID(int turn) {
		CamAttributes _cam = GetCamAttributes();
		_cam.CamAlignNodeAnim.SetInteger("Player_Turn_ID", turn);
	}
	
	public void SetPlayer2Layer(bool flag) {
		CamAttributes _cam = GetCamAttributes();

		if(_cam.CamAlignNodeAnim.GetBool("Lock_Layer"))
			return;
	}

	/// <summary>
	/// Clears any pin effect, then makes the viewport fill the full height from the bottom edge.
	/// </summary>
	public void ExpandBattleCamera() {
		ResetCameraPinEffect();
		Rect _rect = FightCam.rect;
		_rect.height = 1.0f;
		_rect.y = 0.0f;
		FightCam.rect = _rect;
	}

	/// <summary>
	/// Each helper sets one field of the viewport rect and keeps the others.
	/// </summary>
	void TweenCameraHeight(float val) {
		Rect _rect = FightCam.rect;
		_rect.height = val;
		FightCam.rect = _rect;
	}

	void TweenCameraRectY(float val) {
		Rect _rect = FightCam.rect;
		_rect.y = val;
		FightCam.rect = _rect;
	}

	public void RestoreBattleCamera() {
		Rect _rect = FightCam.rect;
		_rect.height = mViewportRectH;
		_rect.y = mViewportRectY;
		FightCam.rect = _rect;
	}

	public void TriggerTagSwitch() {
		CamAttributes _cam = GetCamAttributes();
		_cam.CamAlignNodeAnim.SetTrigger("Tag_Switch");
	}

	public void ForceCameraTrigger(string trigger) {
		CamAttributes _cam = GetCamAttributes();
		_cam.CamAlignNodeAnim.SetTrigger(trigger);
	}

	/// <summary>
	/// A finished match forces the normal scale. Otherwise one Large wrestler is enough for the
	/// large scale, while the small scale needs both to be Small. Large vs Small gives
	/// Camera_Scale_Large, and Small vs Normal gives Camera_Scale_Normal.
	/// </summary>
	void AdjustScaleBasedOnSize() {

		QuestData _quest = MisaFen.Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;

		if(MisaFen.Singleton<WPGame>.Instance.isMatchOver) {
			mTargetScale = Camera_Scale_Normal;
			return;
		}

		if(mP1_Size == BodyGroup.Large || mP2_Size == BodyGroup.Large)
			mTargetScale = Camera_Scale_Large;
		else if(mP1_Size == BodyGroup.Small && mP2_Size == BodyGroup.Small) 
			mTargetScale = Camera_Scale_Small;
		else
			mTargetScale = Camera_Scale_Normal;
	}

	public void ForceUpdateTargetScale() {
		FightCam.transform.position = mTargetPosition;
	}

	/// <summary>
	/// Scales the followed position about the world origin: pos (0,2,-5) with scale 1.3 and
	/// modifier 1 gives (0,2.6,-6.5). Within 0.1 units the camera stays put, beyond
	/// TargetScaleThreshold it jumps, and in between it eases when smoothing is on.
	/// </summary>
	Vector3 UpdateTargetScale(Vector3 pos) {
		mTargetPosition = mTargetScale * pos * mPinModifier;
		float _distance = Vector3.Distance(mTargetPosition, FightCam.transform.position);
		
		if(_distance < 0.1f) {
			if(mPinModifier != 1.0f)
				ResetCameraPinEffect(false);
			return FightCam.transform.position;
		}

		if(_distance > TargetScaleThreshold) {
			return mTargetPosition;
		}
		
		if(Use_Smooth_Scaling){
			// The lerp fraction is Camera_Scale_Speed times frame time, so at speed 2 and 60 fps
			// the camera closes about a thirtieth of the gap per frame.
			Vector3 diff = Vector3.Lerp(FightCam.transform.position, mTargetPosition, Camera_Scale_Speed * Time.deltaTime);
			return diff;
		}

		return mTargetPosition;
	}

	public void UpdatePinState() {
		CamAttributes _cam = GetCamAttributes();

		_cam.CamAlignNodeAnim.SetBool("P1_PinState", MisaFen.Singleton<WPGame>.Instance.Players[0].pinned);
		_cam.CamAlignNodeAnim.SetBool("P2_PinState", MisaFen.Singleton<WPGame>.Instance.Players[1].pinned);
	}

	/// <summary>
	/// Caches wrestler 0's pelvis; later calls keep the cached object unless forced, and a null
	/// first wrestler leaves it unchanged.
	/// </summary>
	public void UpdateP1Target(bool force_update = false) {
		if(MisaFen.Singleton<WrestlerFightController>.Instance.Wrestlers[0] == null)
			return;

		if(mP1Target != null && !force_update)
			return;

		mP1Target = MisaFen.Singleton<WrestlerFightController>.Instance.Wrestlers[0].pelvis;
	}

	/// <summary>
	/// Runs after the Animator updates, so the copied target transform reflects this frame's
	/// animated pose; the shake is applied last, over the new position.
	/// </summary>
	void LateUpdate() {
		if(!AllowCameraUpdate()) 
			return;

		AdjustScaleBasedOnSize();
		
		if(FollowAnimation) {
			Vector3 _pos = StyleCam.FightCamTargets[0].position;
			
			if(Camera_Use_Scale || MisaFen.Singleton<PinMeter>.Instance.IsPlayerPinned(0) || MisaFen.Singleton<PinMeter>.Instance.IsPlayerPinned(1))
				FightCam.transform.position = UpdateTargetScale(_pos);
			else FightCam.transform.position = _pos;

			Quaternion _rot = StyleCam.FightCamTargets[0].rotation;
			FightCam.transform.rotation = _rot;
		}
		else if(BackToOrigin) {
			FightCam.transform.position = FightCamOrigin[0].position;
			FightCam.transform.LookAt(FightCamOrigin[1].transform.position);
		}

		UpdateP1Target();
		ProcessCameraShake();
	}
}

/// <summary>
/// Bundles what is needed to fire an animation trigger: the player, an optional animator, tier and
/// var, and named int and float parameters.
/// </summary>
public class AnimTriggerInfo {
	public MisaFen.PlayerType player;
	public Animator animator;
	public int tier, var;
	public AbilityState ability;

	public string trigger_name;
	public Dictionary<string, int> IntParams = new Dictionary<string, int>();
	public Dictionary<string, float> FloatParams = new Dictionary<string, float>();

	/// <summary>
	/// The trigger name comes from the ability's form, is replaced for passive abilities, and is
	/// replaced again for submissions, which also add Sub_Start_Type 0. The ability index goes in
	/// as both float and int parameters.
	/// </summary>
	public AnimTriggerInfo(AbilityState _state) {
		player = _state.Owner;
		ability = _state;
		trigger_name = ability.Item.Form.AnimTrigger;

		if(ability.Item.Form is PassiveAbilityData)
			trigger_name = "Ability_Passive_Trigger";

		if(ability.IsSubmission()) {
			trigger_name = "Submission_Trigger";
			IntParams.Add("Sub_Start_Type", 0);
		}

		FloatParams.Add("Ability_Index", ability.Index);
		IntParams.Add("Ability_ID", ability.Index);
	}

	/// <summary>
	/// Tier and var default to -1 when not given, and the parameter dictionaries stay empty.
	/// </summary>
	public AnimTriggerInfo(MisaFen.PlayerType _player, string _trigger_name = "", int _tier = -1, int _var = -1) {
		player = _player;
		tier = _tier;
		var = _var;
		trigger_name = _trigger_name;
	}

	/// <summary>
	/// Each parameter object is used through an as-cast, so an object of another dictionary type
	/// leaves that dictionary null.
	/// </summary>
	public AnimTriggerInfo(Animator _animator, MisaFen.PlayerType _player, string _trigger_name = "", object _int_param = null, object _float_param = null) {
		animator = _animator;
		player = _player;
		trigger_name = _trigger_name;
		
		if(_int_param != null) {
			Dictionary<string, int> _param_dict = _int_param as Dictionary<string, int>;
			IntParams = _param_dict;
		}
		
		if(_float_param != null) {
			Dictionary<string, float> _param_dict = _float_param as Dictionary<string, float>;
			FloatParams = _param_dict;
		}
	}
}
