using UnityEngine;

/// <summary>
/// Singleton that holds the UI camera for front-end screens.
/// </summary>
public class FrontEndCameraController : MisaFen.Singleton<FrontEndCameraController>
{
	public Camera FrontEndUICam;

	//---------------------------
	// Lifecycle:
	//---------------------------

	/// <summary>
	/// Method called after Unity constructs this object.
	/// </summary>
	private void Start()
	{
		// The camera must sit on this object; before Start runs, FrontEndUICam keeps its
		// serialized value.
		this.FrontEndUICam = this.GetComponent<Camera>();
	}

	/// <summary>
	/// Update is called once per frame by the game engine.
	/// </summary>
	private void Update()
	{
	}
}
