/*
 * Shows one alliance logo tile. Populate subscribes to the tile data's selection event and shows a
 * cached sprite, or clears the image and starts a load. A click only sets the data's isSelected
 * flag, and the event that this raises toggles the selected highlight.
 */
using UnityEngine.UI;
using UnityEngine;

public class FactionLogoTileController : MonoBehaviour
{
	[SerializeField]
	private Image logoImage;
	[SerializeField]
	private GameObject selected;

	private FactionLogoTileData data;

	/// <summary>
	/// Unsubscribes so the data object stops calling into a destroyed tile.
	/// </summary>
	private void OnDestroy()
	{
		if (data != null)
		{
			data.onTileSelected -= onTileSelected;
		}
	}

	public void Populate(FactionLogoTileData data)
	{
		// Unsubscribes from the previous data first, so a reused tile no longer reacts to its old
		// data's events.
		if (this.data != null)
		{
			this.data.onTileSelected -= onTileSelected;
		}
		this.data = data;
		this.data.onTileSelected += onTileSelected;
		
		Sprite cachedSprite = DataManager<AllianceLogoDataManager, AllianceLogoData>.Instance.GetSprite(this.data.logoData);
		if (cachedSprite != null)
		{
			logoImage.overrideSprite = cachedSprite;
		}
		else
		{
			//  Reset the image
			logoImage.overrideSprite = null;
			//  Load the sprite from ODL
			DataManager<AllianceLogoDataManager, AllianceLogoData>.Instance.LoadLogoIconFromODL(this.data.logoData, logoImage);
		}

		//  set the go to active state
		selected.SetActive(data.isSelected);
	}

	/// <summary>
	/// The handler is subscribed to a single data object, and the equality check limits the
	/// highlight change to that object.
	/// </summary>
	private void onTileSelected(FactionLogoTileData tileData)
	{
		if (data == tileData)
		{
			selected.SetActive(tileData.isSelected);
		}
	}

	public void OnClickTile()
	{
		data.isSelected = true;
	}
}
