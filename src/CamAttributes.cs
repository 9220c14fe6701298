/*
 * Serializable group of fight-camera target transforms, a camera align-node Animator and a flip
 * parent.
 */
using UnityEngine;

[System.Serializable]
public class CamAttributes
{
	public Transform[] FightCamTargets;
	public Animator CamAlignNodeAnim;
	public Transform CamFlipParent;
}
