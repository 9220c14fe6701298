/*
 * Shows an era-and-stable logo in Icon, trying a loaded Sprite resource first and handing Icon to
 * the ODL icon loader when none is found.
 */
using MisaFen;
using UnityEngine;
using UnityEngine.UI;

public class EraAndStableTileScript : MonoBehaviour
{
	public Image Icon;

	// Use this for initialization
	void Start ()
	{
	}
	public void Populate(EraAndStableData data)
	{
		Sprite sprite = (Sprite)LORNETIAResourceManager.Instance.LoadResource(data.LogoTexture, typeof(Sprite));
		Icon.sprite = sprite;
		if (sprite == null)
		{
			DataManager<EraAndStableDataManager, EraAndStableData>.Instance.LoadEraIconFromODL(data, Icon);
		}
	}

	// Update is called once per frame
	void Update () {
		
	}
}
