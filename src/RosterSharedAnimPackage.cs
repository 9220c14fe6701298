/*
 * Holds inspector-assigned animation clip lists for menu idle, menu intro and tag intro poses,
 * plus a string-keyed clip dictionary that starts empty; Start does nothing.
 */
using System.Collections.Generic;
using UnityEngine;



public class RosterSharedAnimPackage : MonoBehaviour
{

	[Header("Menu_Idle")]
	public List<AnimationClip> MenuIdles = new List<AnimationClip>();
	[Header("Menu_Intro")]     
    public List<AnimationClip> MenuIntros = new List<AnimationClip>();    
    [Header("Intro_Tag")]     
    public List<AnimationClip> IntroTag = new List<AnimationClip>();    

	public Dictionary<string, AnimationClip> RosterDict = new Dictionary<string, AnimationClip>();

	void Start()
	{

	}
}
