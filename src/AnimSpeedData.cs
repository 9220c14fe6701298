/*
 * Animator state behaviour that, in the battle scene only, writes a float speed parameter taken
 * from a table keyed by an integer control parameter, then restores the earlier speed when the
 * state exits. AnimSpeedItem is one table row. The speed is written at most once per state entry.
 * Outside battle, every callback returns before touching the animator.
 */
using UnityEngine;
using System;
using MisaFen;

[Serializable]
public class AnimSpeedItem
{
    public int control_index;
    public float speed =1f;
}


public class AnimSpeedSmb : StateMachineBehaviour {

    private bool mIsInBattle = false;
    private float mOriginalSpeed;
    public string SpeedParameter=String.Empty;
    public string ControlParameter=String.Empty;
    public int TargetLayer = 0;
    public AnimSpeedItem[] ControlSpeedList = new AnimSpeedItem[1] ;
    private bool mAlterSpeed = false;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        mIsInBattle = LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.Battle;
        if (!mIsInBattle)
            return;

        // Speed changes are attempted only when both parameter names are filled in.
        if (SpeedParameter != String.Empty && ControlParameter != String.Empty)
        {
            mAlterSpeed = true;
        }
        else
        {
            mAlterSpeed = false;
        }

        // The value is captured on entry so that OnStateExit can put it back after the table value
        // has been applied.
        mOriginalSpeed = animator.GetFloat(SpeedParameter);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!mIsInBattle)
            return;


        if (mAlterSpeed && animator.GetLayerWeight(TargetLayer) == 100)
        {
            for (int i = 0; i < ControlSpeedList.Length; i++)
            {
                // The first row whose control_index equals the current control value wins. If no
                // row matches, the speed parameter is left as it was.
                if (ControlSpeedList[i].control_index == animator.GetInteger(ControlParameter))
                {
                    animator.SetFloat(SpeedParameter, ControlSpeedList[i].speed);
                    break;
                }
            }

            // Cleared after one attempt, matched or not, so later updates in the same state leave
            // the speed alone.
            mAlterSpeed = false;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!mIsInBattle)
            return;

        // With no speed parameter there is nothing to restore.
        if (SpeedParameter == String.Empty)
            return;
        animator.SetFloat(SpeedParameter, mOriginalSpeed);
    }
}
