/*
 * Bundles a tutorial scene object with its prefab name and its Animator, offset, animation and
 * mirror components. The components are fetched once at construction, so callers reach them
 * without repeated lookups.
 */
using UnityEngine;

public class TutorialActor
{
    public GameObject obj = null;
    public string name;
    public Animator animator;
    public WrestlerAnimOffset offset_script;
    public TutorialActorAnimScript anim_script;
    public SimpleMirrorAnimation mirror_script;

    public TutorialActor(GameObject game_object, string prefab_name)
    {
        obj = game_object;
        name = prefab_name;
        // A null object leaves all four component fields null instead of throwing.
        animator = obj == null ? null : obj.GetComponent(typeof(Animator)) as Animator;
        offset_script = obj == null ? null : obj.GetComponent(typeof(WrestlerAnimOffset)) as WrestlerAnimOffset;
        anim_script = obj == null ? null : obj.GetComponent(typeof(TutorialActorAnimScript)) as TutorialActorAnimScript;
        mirror_script = obj == null ? null : obj.GetComponent(typeof(SimpleMirrorAnimation)) as SimpleMirrorAnimation;
    }
}
