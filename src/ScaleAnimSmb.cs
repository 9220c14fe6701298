/*
 * Sets a uniform scale on the animated object from the animator's Wrestler_Scale float when the
 * state is entered, optionally only in the FrontEnd scene, and restores the earlier scale on exit.
 */
using UnityEngine;
using MisaFen;

public class ScaleAnimSmb : StateMachineBehaviour
{
    public bool UseXMLData      = true;
    public bool ResetScaleAfterState = true;
    public bool RestrictToFrontEnd = true;
    
    Vector3 OriginalModelScale = new Vector3(1.0f, 1.0f, 1.0f);

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Saved before the scene check, so exit restores this value even when the scale was never
        // changed.
        OriginalModelScale = animator.gameObject.transform.localScale;

        bool isFrontEnd = (SceneFlowManager.Instance.GetCurrentScene() == SceneFlowManager.Scene.FrontEnd);

        if (RestrictToFrontEnd && !isFrontEnd)
        {
            return;
        }

        if (UseXMLData)
        {
            // The single float is used for x, y and z alike.
            float ScaleFromXML = animator.GetFloat("Wrestler_Scale");
            animator.gameObject.transform.localScale = new Vector3(ScaleFromXML, ScaleFromXML, ScaleFromXML);
        }
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (ResetScaleAfterState)
        {
            animator.gameObject.transform.localScale = OriginalModelScale;
        }
    }
}
