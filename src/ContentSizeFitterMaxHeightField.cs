using UnityEngine;

/// <summary>
/// Holds the limit for ContentSizeFitterMaxHeight on this object, which reads it every frame.
/// </summary>
public class ContentSizeFitterMaxHeightField : MonoBehaviour {

	[Tooltip("The Maximum Height this rect should be before wrapping.  -1 for off.")]
	public float maxHeight = -1;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
