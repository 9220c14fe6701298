/*
 * Awake caches the wrestler's animator, head and pelvis objects, renderers and exclusion
 * component, and spawns a shadow blob child unless the device is low-end. GetIndexStatus depends
 * on that cached animator: it copies Player_Index and Player_ID into public fields and passes the
 * ID on to CharacterCustomSetting.
 */
using UnityEngine;
using MisaFen;

public class WrestlerModel : MonoBehaviour {

    public Animator animator { get; private set; }
    public GameObject head { get; private set; }
    public GameObject pelvis { get; private set; }
    public Renderer[] renderers { get; private set; }
    public float index;
    public int id;
    public float characterType;

    public StrikeExclusionScript exclusion { get; private set; }

    public void Awake()
    {
        animator = GetComponent(typeof(Animator)) as Animator;
        head = gameObject.FindInChildren("Puppet_Head");
        pelvis = gameObject.FindInChildren("Puppet_Pelvis");
        renderers = gameObject.GetComponentsInChildren<Renderer>();
        exclusion = GetComponent(typeof(StrikeExclusionScript)) as StrikeExclusionScript;

        if (!KFFLODManager.IsLowEndDevice())
        {
            gameObject.InstantiateAsChild(Singleton<WrestlerFightController>.Instance.ShadowBlobPrefab);
        }
    }

    public void GetIndexStatus()
    {
        // With no Animator, or a disabled one, index and id keep their previous values and no
        // layer update happens.
        if (animator != null && animator.enabled)
        {
            index = animator.GetFloat("Player_Index");
            id = animator.GetInteger("Player_ID");

            CharacterCustomSetting ccs = GetComponent<CharacterCustomSetting>();
            if (ccs != null)
            {
                ccs.UpdateAnimatorLayer(id);
            }
        }
    }
}
