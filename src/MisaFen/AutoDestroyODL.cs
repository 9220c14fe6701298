/*
 * Ties a sprite's lifetime to a target GameObject. Once StoreSP arms the component, Update checks
 * every frame and destroys the sprite and this component when the target or sprite is gone.
 * Destroying the component also destroys the sprite.
 */
using UnityEngine;
using UnityEngine.UI;


namespace MisaFen
{
    public class AutoDestroyODL : MonoBehaviour
    {
        Sprite    Sp;
        GameObject targetObj;
        bool      haveTarget;

        public void StoreSP(Sprite sp, GameObject obj)
        {
            // A different sprite replaces the old one, which is destroyed; passing the same sprite
            // again keeps it alive.
            if (Sp != null && Sp != sp)
            {
                GameObject.Destroy(Sp);
            }

            Sp        = sp;
            targetObj = obj;

            haveTarget = (targetObj != null && Sp != null);

            // With a null target or sprite, the component frees any sprite it holds and removes
            // itself at once instead of waiting for Update.
            if (!haveTarget)
            {
                ForceClear();
                GameObject.Destroy(this);
            }
        }

        public void ForceClear()
        {
            if (Sp != null)
            {
                GameObject.Destroy(Sp);
                Sp = null;
            }
        }

        void Update()
        {
            if (haveTarget)
            {
                // Unity's overloaded == reports destroyed objects as null, so this catches a
                // target or sprite destroyed elsewhere.
                if (targetObj == null || Sp == null)
                {
                    haveTarget = false;
                    ForceClear();
                    GameObject.Destroy(this);
                }
            }
        }

        void OnDestroy()
        {
            ForceClear();
        }
    }
}
