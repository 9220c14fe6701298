using UnityEngine;
using MisaFen;

/// <summary>
/// Scale override for one animation target, with default sizes 8 percent below and above unit
/// scale.
/// </summary>
[System.Serializable]
public class StateScaleSetting
{
    public int anim_target_index;
    public Vector3 SmallModelScale = new Vector3(0.92f, 0.92f, 0.92f);
    public Vector3 LargeModelScale = new Vector3(1.08f, 1.08f, 1.08f);
}

/// <summary>
/// Runs on animator states to reset weapons, props, rotations and model scale, and to report
/// sequence completion.
/// </summary>
public class WrestlerAnimSmb : StateMachineBehaviour
{
    /// <summary>
    /// Completion is reported only from states with this flag, on exit.
    /// </summary>
    public bool IsExitSeqence = false; // wrestler entrance is an exit state of black stage
    private bool mIsInBattle = false;
    public bool UseWiderClipPlane = false;
    public bool IsActionController = false;
    public bool ResetRotations = false;
    public bool UsePrefabSize = false;
    public bool SetTagEvent = false;
    public bool In_Reset = false;
    public bool In_Idle = false;
    public bool ResetScaleAfterState = true;
    Vector3 OriginalModelScale = new Vector3(1f, 1f, 1f);

    public string ScaleSettingParameter = string.Empty;
    public StateScaleSetting[] ScaleSettingList = new StateScaleSetting[1];

	private void Awake() {
        Singleton<WrestlerFightCamera>.Instance.StyleCam.CamAlignNodeAnim.SetTrigger("Idle_Cam");
	}

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Non-base layers with zero weight are skipped so hidden layers do not repeat the resets.
        if (animator.GetLayerWeight(layerIndex) == 0f && layerIndex != 0)
            return;

        // Cached here and reused on exit, so exit only acts when the matching enter saw the battle
        // scene.
        mIsInBattle = LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.Battle;
        if (!mIsInBattle)
            return;

        animator.SetBool("In_Idle", this.In_Idle);
        if (animator.GetBool("WeaponIsOn") == true)
        {
            if (this.In_Reset || this.In_Idle)
            {
                Singleton<WrestlerFightController>.Instance.ResetWeapons();
            }
        }
        // if In_Idle triggers another idle "leaf" state
        if (this.In_Idle == true)
        {
            // An idle state starts a leaf idle; a state that is neither idle nor reset starts a
            // leaf reset.
            animator.SetTrigger("Leaf_Idle");
        }
        else if (In_Reset == false)
        {
            animator.SetTrigger("Leaf_Reset");
        }

        if (this.In_Idle == true || this.In_Reset == true)
        {
            // Reset the prop dictionary as it's not reset after going back to idle animation (leftover props and vfx)
            if (animator.gameObject.GetComponent<WrestlerClipEventReceiver>())
                animator.gameObject.GetComponent<WrestlerClipEventReceiver>().ClearPropDict();
        }
        
        // Read before the interrupt flags are cleared, and used below to keep facing on an extra
        // turn.
        bool onExtraTurn = animator.GetBool("ExtraTurn");
        // Reset Anim Interrupt flags
        animator.SetBool("Anim_Interrupt", false);
        Singleton<WrestlerFightController>.Instance.SetAnimEventInterrupt(false);
        
        int idleTypePosition = animator.GetInteger("Idle_Type_Position");
        // If the character is on EXTRA turn, do not reset rotations!
        if (this.ResetRotations && !onExtraTurn)
        {
            // Positions 0 and 1 are the ring; other positions keep their rotations.
            if (idleTypePosition == 0 || idleTypePosition == 1)  // If Ring
            {
                Singleton<WrestlerFightController>.Instance.ResetWrestlerRotationsOnTurn();
            }
        }

        // Set the model scale
		if (UsePrefabSize) {
            GameObject wrestlerObj = animator.gameObject;
            if (wrestlerObj.GetComponent<CharacterCustomSetting>() ) {

                CharacterCustomSetting customSetting = wrestlerObj.GetComponent<CharacterCustomSetting>();
                Vector3 wrestlerCustomScale = customSetting.Character_CustomSize;

                // The comparison avoids writing the transform when the scale is already correct.
                if (wrestlerObj.transform.localScale != wrestlerCustomScale) {
                    wrestlerObj.transform.localScale = wrestlerCustomScale;
                }
            }
        } else {
            GameObject wrestlerObj = animator.gameObject;
            Vector3 scale = new Vector3(1f, 1f, 1f);
            if (wrestlerObj.transform.localScale != scale) {
                wrestlerObj.transform.localScale = scale;
            }
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {

    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator.GetLayerWeight(layerIndex) == 0f && layerIndex != 0)
            return;

        if (!mIsInBattle)
            return;

        if (In_Idle == true)
        {
            animator.SetTrigger("Leaf_Reset");
        }

        // Only exit-sequence states report completion, and only once per interrupt cycle.
        if (IsExitSeqence == true)
        {
            //Message sent only when the "Anim_Interrupt" isn't set.
            // Explanation : Leaf_Reset transition has lower priority than Pose_Ready to Pose_Reset.
            // When randomly hitting the pillow during a "Ready state", it will transition from "Pose_Ready" to "Pose_Reset" while
            // "Leaf_Reset" hasn't transitionned back to "Leaf" (which can happen when too quickly going back to Lobby idle). 
            // When coming back, thanks to this "Anim_Interrupt" flag we ensure we don't have two "OnAnimSequenceCompleted()" called 
            // in the same time (which would trigger the Move Boost Ready on the Fixed_Idle instead of the previous pose).
            // This Flag is reset upon returning to Fixed_Idle.
            if (!animator.GetBool("Anim_Interrupt"))
            {
                if (mIsInBattle)
                {
                    Singleton<WrestlerFightController>.Instance.OnAnimSequenceCompleted();
                }
                string animClipName = GetAnimClipName(animator, layerIndex);
                if (animClipName.Contains("Jaeger_A_TagSwitch_Exit_A_J"))
                {
                }
            }
        }

        // Trigger tag events if the animation is the second half of a tag animation
        // (Used to trigger AI on the other wrestler to take a tag animation)
        if (SetTagEvent)
        {
            // Set on exit so the other wrestler sees the tag only after this half ends.
            animator.SetBool("TagEvent", true);
        }
    }

    /// <summary>
    /// Joins the names of all clips blended on the layer, each followed by a newline, so callers
    /// should use Contains rather than equality.
    /// </summary>
    string GetAnimClipName(Animator animator, int layerIndex)
    {
        string CurrentClip = string.Empty;
        AnimatorClipInfo[] currentClipInfo = animator.GetCurrentAnimatorClipInfo(layerIndex);
        foreach (AnimatorClipInfo animClipInfo in currentClipInfo)
        {
            CurrentClip += animClipInfo.clip.name + "\n";
        }
        return CurrentClip;
    }

    /// <summary>
    /// Changes the default values on the parameter copies, not the live float values.
    /// </summary>
    private void ResetComboFloats(Animator animator)
    {
        AnimatorControllerParameter[] p = animator.parameters;
        foreach (AnimatorControllerParameter param in p)
        {
            if (param.type == AnimatorControllerParameterType.Float)
                param.defaultFloat = 0.0f;
        }
    }
}
