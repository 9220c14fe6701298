/*
 * Base for post-match reveal components that build their reveal command from the controller.
 */
using UnityEngine;


public abstract class PostMatchReveal : MonoBehaviour
{
    public bool isLeavingBattleScene;

    public abstract PostMatchRevealCommand Create(PostMatchController_r16 controller);
}
