/*
 * Animator state behaviour for wrestler intro clips. Once a state is 99% played, it freezes the
 * intro (particles and animators) and disables the intro camera for that wrestler. In the front
 * end it uses the recruit scene's intro controller, and otherwise it uses the battle intro
 * loader's controller. In battle it also tells the intro panel that the current animation is done,
 * and it does this once per state entry.
 */
using UnityEngine;
using MisaFen;

public class IntroAnimSmb : StateMachineBehaviour
{
    public bool IsCutScene;
    private bool mIsInBattle = false;
    private bool mAnimCompleted = false;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        
        mIsInBattle = LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.Battle;

        if (!mIsInBattle)
            return;

        mAnimCompleted = false;
      
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        WrestlerIntroController controller = null;

        // Outside the front end, controller stays null, and the code below falls back to the
        // battle intro loader.
        if( LORNETIASingleton<SceneFlowManager>.Instance.InFrontEnd() )
            controller =  Singleton<WrestlerRecruitSceneLoader>.Instance.GetController().gameObject.GetComponentInChildren<WrestlerIntroController>();
        
        // The cutscene branch runs in any scene. Because only the battle branch sets
        // mAnimCompleted, outside battle this branch repeats on every update once the state passes
        // 0.99.
        if (IsCutScene)
        {
            if (stateInfo.normalizedTime >= 0.99 && !mAnimCompleted)
            {
                if( controller == null )
                {
                    Singleton<BattleWrestlerIntroLoader>.Instance.GetController().PauseAll(animator.gameObject);
                    Singleton<BattleWrestlerIntroLoader>.Instance.GetController().DisableCameraAfterIntroAnim(animator);
                }
                else
                {
                    controller.PauseAll(animator.gameObject);
                    controller.DisableCameraAfterIntroAnim(animator);
                }
                
            }
        }

        if (!mIsInBattle)
            return;

        // 0.99 of normalized time is the point treated as the end of the clip.
        if (stateInfo.normalizedTime >= 0.99 && !mAnimCompleted)
        {
            if (Singleton<IntroPanelLoader>.Instance.HasController())
                Singleton<IntroPanelLoader>.Instance.GetController().SetCurrentAnimationDone();

            if ( controller == null )
            {
                Singleton<BattleWrestlerIntroLoader>.Instance.GetController().PauseAll(animator.gameObject);
                Singleton<BattleWrestlerIntroLoader>.Instance.GetController().DisableCameraAfterIntroAnim(animator);
            }else
            {
                controller.PauseAll(animator.gameObject);
                controller.DisableCameraAfterIntroAnim(animator);
            }
                
          
            // Marks the state as done so that later updates in the same entry do not pause or
            // notify again.
            mAnimCompleted = true;

        }

    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!mIsInBattle)
            return;

    }
}
