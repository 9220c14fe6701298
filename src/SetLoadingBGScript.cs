/*
 * Loads a named resource as a texture into this object's RawImage on start.
 */
using UnityEngine;
using UnityEngine.UI;
using MisaFen;
public class SetLoadingBGScript : MonoBehaviour {
	public string backgroundTextureResourceName;

	RawImage background;

	// Use this for initialization
	void Start () {
		background = GetComponent<RawImage>();

		if(background != null)
		{
			background.texture = LORNETIAResourceManager.Instance.LoadResource(backgroundTextureResourceName) as Texture;
		}
	}

}
