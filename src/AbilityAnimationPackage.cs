using UnityEngine;

/// <summary>
/// On-demand package of an ability's animations and sounds. ODBManager loads AbilityClips, or
/// the AbilitySpecificAudios entry whose Character_SS_ID matches the wrestler when there is one.
/// </summary>
public class AbilityAnimationPackage : AnimationPackage
{
    public AudioClip[] AbilityClips = new AudioClip[0];
    public AbilityAudio[] AbilitySpecificAudios = new AbilityAudio[0];
}
