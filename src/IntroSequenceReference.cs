using UnityEngine;

/// <summary>
/// Holds intro scene settings only. The empty Start and Update do nothing.
/// </summary>
public class IntroSequenceReference : MonoBehaviour
{
    public Color Background_Color;
    public RuntimeAnimatorController Camera_Animator;
    public bool Use_Ramp_Prop = false;
    public bool Use_Ring_Prop = false;
    public bool Use_RingNoAnim_Prop = false;
    public RuntimeAnimatorController Ring_Animator;
    public bool Use_Fireworks = true;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
