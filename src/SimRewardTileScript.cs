/*
 * Scene references for a reward tile: an attach node, a reveal tween and a highlight.
 */
using UnityEngine;
using MisaFen;
using TMPro;

public class SimRewardTileScript : MonoBehaviour{

    public Transform rewardAttachNode;
    public UITweenController revealTween;
    public GameObject findItemHighlight;

}
