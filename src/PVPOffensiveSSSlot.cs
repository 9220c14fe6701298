/*
 * Shows or hides a slot's black fade overlay, first moving the fade to sit in sibling order just
 * ahead of the neighbouring wrestler tile.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVPOffensiveSSSlot : MonoBehaviour
{
	public static int SelectedSlot;

	public int Slot;

	public Image BlackFadeGroup;

	public GameObject WrestlerTileObj;

	public void ShowBlackFade(bool show)
	{
		WrestlerTileScript wrestlerTileScript = transform.parent.GetComponentInChildren<WrestlerTileScript>();
		int siblingIndex = wrestlerTileScript.transform.GetSiblingIndex();
		// Targeting the index one below the tile places the fade before the tile among its
		// siblings, and Unity UI draws later siblings on top, so the tile renders over the fade.
		BlackFadeGroup.transform.SetSiblingIndex(siblingIndex - 1);
		BlackFadeGroup.gameObject.SetActive(show);
	}
}
