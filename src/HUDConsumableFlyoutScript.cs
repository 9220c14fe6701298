/*
 * Fills up to three consumable tiles from the saved selection and opens or closes the flyout with
 * tweens. isShown makes repeat Show or Hide calls do nothing, isBusy blocks close clicks while a
 * tween runs, and HideDone tells the owning controller before destroying the flyout.
 */
using System;
using System.Collections.Generic;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HUDConsumableFlyoutScript : MonoBehaviour
{
	public GameObject consumableTilePrefab;
	public Transform[] tileParents;

	public UITweenController showTween;
	public UITweenController hideTween;

	[NonSerialized]
	public HUDPlayerAbilitiesController controller;

	bool isShown = false;
	bool isBusy = false;

	[NonSerialized]
	public HUDConsumableFlyoutTileScript[] mConsumableTiles = new HUDConsumableFlyoutTileScript[3];

	public void Populate()
	{
		List<string> consumables = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedConsumableIDs;

		// The fixed bound of 3 matches the length of mConsumableTiles and needs tileParents to
		// hold at least three entries.
		for (int i = 0; i < 3; ++i)
		{
			// A slot is shown only when the saved list has a non-empty ID at that index; two IDs
			// with the second empty show slot 0 and hide slots 1 and 2.
			bool fillTile = i < consumables.Count && !string.IsNullOrEmpty(consumables[i]);
			tileParents[i].gameObject.SetActive(fillTile);
			if (!fillTile)
				continue;

			HUDConsumableFlyoutTileScript tile = mConsumableTiles[i];
			if (tile == null)
			{
				GameObject newTile = tileParents[i].InstantiateAsChild(consumableTilePrefab);
				newTile.SetActive(true);
				newTile.transform.localPosition = Vector3.zero;
				tile = newTile.GetComponent<HUDConsumableFlyoutTileScript>();

				mConsumableTiles[i] = tile;
			}

			ConsumableData consumable = i >= consumables.Count ? null : ConsumableDataManager.Instance.GetData(consumables[i], true);
			tile.Populate(consumable, i);
		}
	}

	public void OnClickClose()
	{
		if (isBusy)
			return;

		Hide();
	}

	public void Show()
	{
		if (isShown)
			return;

		isShown = true;
		if (showTween != null)
		{
			isBusy = true;
			showTween.PlayWithCallback(ShowDone, true);
		}
	}

	void ShowDone()
	{
		isBusy = false;
	}

	public void Hide()
	{
		if (!isShown)
			return;

		isShown = false;
		isBusy = true;
		if (hideTween != null)
		{
			hideTween.PlayWithCallback(HideDone, true);
		}
	}

	void HideDone()
	{
		if (controller != null)
		{
			controller.OnCloseConsumableFlyout();
		}
		Destroy(gameObject);
	}
}
