using UnityEngine;

/// <summary>
/// This is not an AnimationPackage, so Init never flattens these clips.
/// </summary>
public class IdleAnimationPackage : MonoBehaviour
{
	public AnimationClip Stand_A;
	public AnimationClip Stand_B;
	public AnimationClip Corner_A;
	public AnimationClip Corner_B;
	public AnimationClip Ground_A;
	public AnimationClip Ground_B;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
