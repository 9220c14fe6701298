/*
 * Keeps this shadow object on the ground under the character's Puppet bone and shows ShadowPlane
 * only while the parent's Animator is enabled.
 */
using UnityEngine;

public class ShadowBlobScript : MonoBehaviour
{
    Animator mCharAnim;
	public GameObject ShadowPlane;

    Transform mRootBone;


    // Use this for initialization
    void Start()
    {
        // Both lookups go through the parent; if either is missing, Update does nothing.
        mRootBone = base.transform.parent.Find("Puppet");
        mCharAnim = base.transform.parent.GetComponent<Animator>();
		ShadowPlane.SetActive( false );
    }

    // Update is called once per frame
    void Update()
    {
        if (mRootBone == null || mCharAnim == null)
        {
            return;
        }

        if (ShadowPlane.activeInHierarchy != mCharAnim.enabled)
        {
            ShadowPlane.SetActive(mCharAnim.enabled);
        }
        
        Vector3 pos = mRootBone.transform.position;
        // x and z follow the bone while y is held at 0.
        pos.y = 0.0f;
        base.transform.position = pos;
    }
}
