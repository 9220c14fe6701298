/*
 * Frees a sprite once the object it belongs to is destroyed, then removes this component. StoreSP
 * sets the pair, Update polls it each frame, and OnDestroy frees the sprite whenever the component
 * goes.
 */
using UnityEngine;

public class AutoDestroyODL : MonoBehaviour {

    private Sprite Sp;
    private GameObject targetObj;
    bool haveTarget = false;

    public void StoreSP(Sprite sp, GameObject obj)
    {
        // A replaced sprite is destroyed unless the same sprite is passed again.
        if (Sp != null && Sp != sp) Destroy(Sp);
        Sp = sp;
        targetObj = obj;
        // Unity's null check also treats destroyed objects as null.
        haveTarget = (targetObj != null && Sp != null);
        if( !haveTarget)
        {
            ForceClear();
            Destroy(this);
        }
    }

    public void ForceClear()
    {
        if (Sp != null)
        {
            Destroy(Sp);
            Sp = null;
        }
    }

    void Update()
    {
        if (haveTarget)
        {
            if (targetObj == null || Sp == null)
            {
                haveTarget = false;
                ForceClear();
                Destroy(this);
            }
        }
    }

    void OnDestroy()
    {
        ForceClear();
    }
}
