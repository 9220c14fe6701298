/*
 * Animator state behaviour that sets GachaSequenceController's IsGachaSpinning true when its state
 * is entered and false when the state exits.
 */
using UnityEngine;
using MisaFen;
/// <summary>
/// Unity AnimationStatemachine behaviour script to turn
/// </summary>
public class GachaBoxSmb : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        GachaSequenceController.Instance.IsGachaSpinning = true;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        GachaSequenceController.Instance.IsGachaSpinning = false;
    }


} // GachaBoxSmb
