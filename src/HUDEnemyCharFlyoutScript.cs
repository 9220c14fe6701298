/*
 * Shows one character card per given player in a grid and plays the open tween straight away. Hide
 * plays the close tween, then destroys the flyout, and isBusy makes further close clicks do
 * nothing once hiding starts.
 */
using UnityEngine;

public class HUDEnemyCharFlyoutScript : MonoBehaviour
{
	public GameObject characterFlyoutTile;
	public Transform flyoutTileGrid;

	public UITweenController showTween;
	public UITweenController hideTween;

	bool isBusy = false;

	public void Populate(PlayerState[] players)
	{
		foreach (PlayerState player in players)
		{
			GameObject charFlyoutTile = Instantiate(characterFlyoutTile, flyoutTileGrid);
			charFlyoutTile.SetActive(true);
			HUDCharacterFlyoutScript flyOutScript = charFlyoutTile.GetComponent<HUDCharacterFlyoutScript>();
			flyOutScript.Populate(player);
		}

		if (showTween != null)
		{
			showTween.Play();
		}
	}

	public void OnClickClose()
	{
		if (isBusy)
			return;

		Hide();
	}

	public void Hide()
	{
		// isBusy is never cleared, because the flyout is destroyed when hiding ends.
		isBusy = true;
		if (hideTween != null)
		{
			hideTween.PlayWithCallback(HideDone, true);
		}
		else
		{
			HideDone();
		}
	}

	void HideDone()
	{
		Destroy(gameObject);
	}
}
