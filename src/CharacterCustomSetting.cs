/*
 * Per-character setup component. On Awake it records the model's scale, decides whether swap
 * objects appear (shown only in the front end when a row asks for it), turns swap VFX off, and in
 * the battle scene hides the objects marked IngameOnly. UpdateAnimatorLayer then picks which of
 * animator layers 1 and 2 is active based on the player slot. SwapList and HideList are the
 * inspector rows for those two features.
 */
using UnityEngine;
using MisaFen;
using System.Collections.Generic;

[System.Serializable]
public class SwapList
{

    public GameObject Default;
    public GameObject Swap;
    public string AttachBone;

    public GameObject[] VFX_OBJ;

    public bool showSwapObjInRoster;
}

[System.Serializable]
public class HideList
{

    public GameObject hideObj;
    public HideLocation hideScene;
}




public class CharacterCustomSetting : MonoBehaviour {

    public bool hasLeafNode = false;
    public float VFXColorH_Adjust;


    public SwapList[] swapLists;
    float Character_Type;
    public Vector3 Character_CustomSize;
    public List<HideList> HideList;

    Animator animator;

    WrestlerClipEventReceiver clipReceiver;


    void Awake()
    {
        // Stores the scale the prefab was placed with, before anything else runs.
        Character_CustomSize  = this.transform.localScale;

        animator = GetComponent(typeof(Animator)) as Animator;

        clipReceiver = GetComponent(typeof(WrestlerClipEventReceiver)) as WrestlerClipEventReceiver;


        
        // Swap handling runs only when a WrestlerClipEventReceiver is on the same object.
        if (null != clipReceiver) { 
             if (null != swapLists)
            {
                foreach (SwapList swap in swapLists)
                {
                    if (swap.Swap != null)
                    {
                        if (LORNETIASingleton<SceneFlowManager>.Instance.InFrontEnd() && swap.showSwapObjInRoster)
                            swap.Swap.SetActive(true);
                        else
                            swap.Swap.SetActive(false);
                    }

                    // VFX_OBJ must not be null, because its Length is read without a check.
                    if (swap.VFX_OBJ.Length > 0)
                    {
                        foreach (var vfx in swap.VFX_OBJ)
                        {
                            vfx.SetActive(false);
                        }
                    }
                }
            }
        }

        // HideList must be assigned, because Count is read without a check.
        if (this.HideList.Count > 0)
        {
            if (LORNETIASingleton<SceneFlowManager>.Instance.InBattleScene())
            {
             
                    foreach (var h in this.HideList)
                    {
                        if (h.hideScene == HideLocation.IngameOnly)
                        {
                            if (h.hideObj != null)
                                h.hideObj.SetActive(false);
                        }
                    }
               
            }
        }


    }

    public void UpdateAnimatorLayer(int playerID)
    {

        bool IsWZLeafNode = (GetComponent<LeafNodeAnimPackage>() != null) ? true : false;

        if (null != animator)
        {
            // Leaf-node characters use layer 1 for player 0 and layer 2 for player 1. Any other
            // combination sets both layers to weight 0. For example, playerID 1 with a
            // LeafNodeAnimPackage and hasLeafNode set gives weights (0, 1).
            if (playerID == 0 && (hasLeafNode && IsWZLeafNode == true))
            {
                animator.SetLayerWeight(1, 1);
                animator.SetLayerWeight(2, 0);
            }
            else if (playerID == 1 && (hasLeafNode && IsWZLeafNode == true))
            {
                animator.SetLayerWeight(1, 0);
                animator.SetLayerWeight(2, 1);
            }
            else
            {
                animator.SetLayerWeight(1, 0);
                animator.SetLayerWeight(2, 0);
            }
        }

    }

}
