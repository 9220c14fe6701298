/*
 * Shows or hides one serialized root object through SetActive, and does nothing when no root is
 * assigned.
 */
using UnityEngine;
using MisaFen;

public class FullscreenBlocker : Singleton<FullscreenBlocker>
{

    [SerializeField]
    GameObject mRoot;

    public void SetActive(bool _tf)
    {
        if (mRoot != null)
        {
            mRoot.SetActive(_tf);
        }
    }
}
