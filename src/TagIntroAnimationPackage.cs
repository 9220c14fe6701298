using UnityEngine;



/// <summary>
/// Tag-team intro clips for both characters plus two camera clips, one of them kept separately for
/// P2.
/// </summary>
public class TagIntroAnimationPackage : MonoBehaviour
{
	public AnimationClip TagIntro_A; 
	public AnimationClip TagIntro_B;
	public AnimationClip TagIntro_Cam;
	public AnimationClip TagIntro_Cam_P2;
	
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
