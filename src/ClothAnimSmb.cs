/*
 * Animator state behaviour that briefly suspends cloth simulation when a state begins. On entry it
 * disables every Cloth under the animator's object and freezes rotation on rigidbodies whose name
 * contains "Joint". After delay seconds, or on exit if that time has not passed, it restores both.
 * If the ClothSmbFlag parameter is true on entry, the behaviour skips the suspension once and
 * clears the flag.
 */
using UnityEngine;

public class ClothAnimSmb : StateMachineBehaviour
{
    public float delay = 1f;

    GameObject mObj;

    float mStartTimer;

    bool mActivate;

    Rigidbody mJointObj;

    public void ActivateClothObject(Transform parent, bool flag)
    {
        Cloth[] mClothObjs = parent.GetComponentsInChildren<Cloth>(true);

        for (int i = 0; i < mClothObjs.Length; i++)
        {
            // Pending transform motion is cleared first, so the cloth does not react to movement
            // that built up while it was off.
            mClothObjs[i].ClearTransformMotion();
            mClothObjs[i].enabled = flag;
        }
    }

    public void ActivateJointObject(Transform parent, bool flag)
    {
        // Inactive children are included, and only rigidbodies with "Joint" in their name are
        // changed.
        Rigidbody[] mJointObj = parent.GetComponentsInChildren<Rigidbody>(true);

        for (int i = 0; i < mJointObj.Length; i++)
        {
            if(mJointObj[i].name.Contains("Joint"))
                mJointObj[i].freezeRotation = flag;
        }
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        mObj = animator.gameObject;

        if (!animator.GetBool("ClothSmbFlag"))
        {
            ActivateClothObject(mObj.transform, false);
            ActivateJointObject(mObj.transform, true);

            mStartTimer = Time.time;
            mActivate = true;
        }

        else
        {
            // The flag is consumed here, so the next entry into the state suspends the cloth as
            // usual.
            animator.SetBool("ClothSmbFlag", false);
        }

    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // With delay = 1, a state entered at time 10.0 restores the cloth on the first update
        // after time 11.0.
        if (mActivate && (Time.time - mStartTimer) > delay)
        {
            ActivateClothObject(mObj.transform, true);
            ActivateJointObject(mObj.transform, false);
            mActivate = false;
        }


    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Covers a state that ends before the delay runs out, so the cloth is never left disabled.
        if (mActivate)
        {
            ActivateClothObject(mObj.transform, true);
            ActivateJointObject(mObj.transform, false);
            mActivate = false;
        }
        


    }

}
