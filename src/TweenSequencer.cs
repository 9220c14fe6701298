using UnityEngine;

/// <summary>
/// Holds a set of tweens; it has no behaviour of its own.
/// </summary>
public class TweenSequencer : MonoBehaviour {

    public UITweenController[] TweenSequence;

    // Use this for initialization
    void Start () {
    
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
