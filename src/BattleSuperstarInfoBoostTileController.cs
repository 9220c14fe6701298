/*
 * Fills one boost row in a superstar info panel with an icon loaded on demand, a text, and up to
 * RarityStars.Length rarity stars.
 */
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BattleSuperstarInfoBoostTileController : MonoBehaviour
{
	public TMPro.LORNETIATextMeshProUGUI BoostText;

	public Image BoostIcon;

	public GameObject StarsGridObject;

	public Image[] RarityStars;

	/// <summary>
	/// An empty icon name hides the icon, and a failed load hides it through loadOdlCallback. With
	/// rarity 3 and five stars, the first three show the same sprite and the rest hide. Rarity 0
	/// leaves the stars as they are and hides the grid.
	/// </summary>
	public void Populate(string iconName, string t, int rarity = 0)
	{
		if (string.IsNullOrEmpty(iconName))
		{
			BoostIcon.gameObject.SetActive(false);
		}
		else
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(iconName, BoostIcon, null, loadOdlCallback);
		}
		BoostText.text = t;
		if (rarity > 0)
		{
			for (int i = 0; i < RarityStars.Length; i++)
			{
				RarityStars[i].gameObject.SetActive(i < rarity);
				if (RarityStars[i].gameObject.activeSelf)
				{
					RarityStars[i].sprite = Singleton<SharedSpritesHolder>.Instance.GetRarityStarSprite(0);
				}
			}
		}
		if (StarsGridObject != null)
		{
			StarsGridObject.SetActive(rarity > 0);
		}
	}

	private void loadOdlCallback(string name, Texture _loadedTexture, object obj)
	{
		if (_loadedTexture == null)
		{
			BoostIcon.gameObject.SetActive(false);
		}
	}
}
