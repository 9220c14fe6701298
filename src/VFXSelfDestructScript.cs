using UnityEngine;

/// <summary>
/// Basic effect self destruct script. Destroys itself after its given seconds (default is 1.3f)
/// plus cleanmaterials.
/// </summary>
public class VFXSelfDestructScript : MonoBehaviour {

	public float DestroyTime = 1.3f;

	// Use this for initialization
	void Start () {

		// The timer starts at Start, so it counts from the first enabled frame, not from
		// instantiation.
		Destroy(gameObject, DestroyTime);
		
	}

	/// <summary>
	/// Only this object's own Renderer is cleaned. Children keep their materials.
	/// </summary>
	void OnDestroy () 
	{
		// Find any materials any components in the GameObject the script is attached to., might not be needed anymore
		Renderer rend = GetComponent<Renderer>();
		if (rend != null)
	 	{
	 		if (rend.materials != null)
			{
				foreach( Material mat in rend.materials )
	  			{
					GameObject.DestroyImmediate( mat );
	 			}
			}
		}


	}
}
