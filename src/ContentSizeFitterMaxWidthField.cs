using UnityEngine;

/// <summary>
/// Holds the limit for ContentSizeFitterMaxWidth on this object, which reads it every frame.
/// </summary>
public class ContentSizeFitterMaxWidthField : MonoBehaviour {

	[Tooltip("The Maximum Width this rect should be before wrapping.  -1 for off.")]
	public float maxWidth = -1;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
