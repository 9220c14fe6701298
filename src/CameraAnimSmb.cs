/*
 * Animator state behaviour that sets up the fight camera for a battle animation state and undoes
 * part of that setup when the state ends. On entry it flips the camera for player 2 shots, mirrors
 * that choice into the Player_Type parameter, applies an optional custom field of view, turns
 * smooth scaling off, shows or hides arena objects, and sets size scaling. On exit it resets the
 * field of view, turns smooth scaling back on, and copies the turn ID into Player_ID. The fight
 * controller and fight camera singletons hold all of this shared state, so each state's settings
 * last until the next state changes them. FieldOfViewControl holds the custom field of view flag
 * and value.
 */
using UnityEngine;
using MisaFen;

[System.Serializable]
public class FieldOfViewControl
{
    public bool FOVIsCustom = false;
    public float FOVCustomValue = 0f;
}

public class CameraAnimSmb : StateMachineBehaviour {

    /// <summary>
    /// Only element 0 is read, so the array must contain at least one entry.
    /// </summary>
    public FieldOfViewControl[] FieldOfView = new FieldOfViewControl[1];


    public AnimationType AnimationType;
    public bool UseP2FlipCam = false;
    public bool Use_Smooth_Scale = true;
    public bool EnvironmentOff = false;
    public bool Submission_In_State = false;

    int current_player_id;
    int other_player_id;


    public bool Use_Size_Scale = false;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (UseP2FlipCam)
            Singleton<WrestlerFightController>.Instance.FlipCamera(true, this.AnimationType);
        else
            Singleton<WrestlerFightController>.Instance.FlipCamera(false, this.AnimationType);
     

        // Player_Type is 1 for flipped (player 2) shots and 0 otherwise, matching the FlipCamera
        // call above.
        if (UseP2FlipCam)
            animator.SetInteger("Player_Type", 1);
        else
            animator.SetInteger("Player_Type", 0);

       
        // A custom field of view lasts only for this state, because OnStateExit calls ResetFOV.
        if (FieldOfView[0].FOVIsCustom == true)
        {
            Singleton<WrestlerFightCamera>.Instance.FightCam.fieldOfView = FieldOfView[0].FOVCustomValue;

        }

        // Smooth scaling is turned off only for states that opt out, and OnStateExit turns it back
        // on.
        if (Use_Smooth_Scale == false)
        {

            Singleton<WrestlerFightCamera>.Instance.Use_Smooth_Scaling = false;

        }
        
        
        
        if (Singleton<WrestlerFightController>.Instance.BattleGroundMdl != null)
            Singleton<WrestlerFightController>.Instance.BattleGroundMdl.HideObjectForBattle(EnvironmentOff);

       
        Singleton<WrestlerFightCamera>.Instance.Camera_Use_Scale = Use_Size_Scale;


    }

    /// <summary>
    /// Joins the names of the clips playing on a layer, each followed by a newline; two clips A and
    /// B give "A\nB\n".
    /// </summary>
    private string GetAnimClipName(Animator animator, int layerIndex)
    {
        string animClipName = string.Empty;
        AnimatorClipInfo[] clipInfo = animator.GetCurrentAnimatorClipInfo(layerIndex);
        foreach(AnimatorClipInfo clip in clipInfo)
        {
            animClipName = animClipName + clip.clip.name + "\n";;
        }
        return animClipName;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {

        if (FieldOfView[0].FOVIsCustom == true)
        {

            Singleton<WrestlerFightCamera>.Instance.ResetFOV();

        }

        if (Use_Smooth_Scale == false)
        {

            Singleton<WrestlerFightCamera>.Instance.Use_Smooth_Scaling = true;

        }



        // A zero-weight layer other than the base layer returns here, after the camera resets, so
        // it does not overwrite Player_ID.
        if (animator.GetLayerWeight(layerIndex) == 0f && layerIndex != 0)
        {
            return;
        }


        current_player_id = animator.GetInteger("Player_Turn_ID");
        // A turn ID of 0 maps to 1, and any other value maps to 0.
        other_player_id = (current_player_id == 0) ? 1 : 0;

        // The integer turn ID is stored as a float parameter, so 1 becomes 1.0.
        animator.SetFloat("Player_ID", current_player_id);

    }

    /// <summary>
    /// Turning on activates only the corner building at the current turn ID, while turning off
    /// deactivates every non-null building. Turn IDs must be valid indices into CornerBuildings.
    /// </summary>
    public void TurnOnCornerBuildings(Animator animator, bool onoff)
    {
        int turn_id = animator.GetInteger("Player_Turn_ID");

        if (null != Singleton<WrestlerFightController>.Instance.BattleGroundMdl && Singleton<WrestlerFightController>.Instance.BattleGroundMdl.CornerBuildings != null)
        {
            var buildings = Singleton<WrestlerFightController>.Instance.BattleGroundMdl.CornerBuildings;
            if (buildings.Length > 0)
            {
                if (onoff)
                {
                    if (buildings[turn_id] != null)
                        buildings[turn_id].gameObject.SetActive(onoff);
                }
                else
                {

                    for (int i = 0; i < Singleton<WrestlerFightController>.Instance.BattleGroundMdl.CornerBuildings.Length; i++)
                    {
                        if (buildings[i] == null)
                        {
                            continue;
                        }
                        buildings[i].gameObject.SetActive(onoff);

                    }

                }

            }
        }

    }

}
