using UnityEngine;

public class VFX_ParticleCleanup : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{

	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

	/// <summary>
	/// Destroys this object's material instances with it, so they do not stay in memory after the
	/// object is gone.
	/// </summary>
	void OnDestroy()
	{
		// Find any materials any components in the GameObject the script is attached to., might not be needed anymore
		Renderer rend = GetComponent<Renderer>();
		if (rend != null)
	 	{
	 		if (rend.materials != null)
			{
				foreach(Material mat in rend.materials)
	  			{
					GameObject.DestroyImmediate(mat);
	 			}
			}
		}


	}
}
