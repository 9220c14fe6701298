/*
 * Builds reward tiles from serialized prefabs according to the reward's item type, and loads a
 * reward's artwork into a given Image. Currency and skin tiles get click callbacks set from the
 * gacha-reveal and inventory-popup flags.
 */
using MisaFen;
using UnityEngine;
using UnityEngine.UI;

public class ItemManager : Singleton<ItemManager>
{
	#region prefabs
	[SerializeField]
	private GameObject PosterTilePrefab;
	[SerializeField]
	private GameObject TokenTilePrefab;
	[SerializeField]
	private GameObject CurrencyTilePrefab;
	[SerializeField]
	private GameObject SkinTilePrefab;
	#endregion

	/// <summary>
	/// Returns null when the reward has no item, for badges and for unhandled types, so callers
	/// must handle null.
	/// </summary>
	public GameObject PopulateItemPanel(GameObject _parent, RewardEntry _reward, PosterTileMode _poster_mode, CurrencyTileScript.TileMode _currency_mode = CurrencyTileScript.TileMode.WithAmount, bool isGachaReveal = false, bool showInvPopup = false)
	{
		if (_reward.ItemRewarded == null)
		{
			return null;
		}

		switch (_reward.ItemRewarded.ItemType)
		{
		case InventoryItemType.Badge:
			return null;
		case InventoryItemType.Poster:
		{
			GameObject poster = _parent.InstantiateAsChild(PosterTilePrefab);
			PosterTileScript pts = poster.GetComponent<PosterTileScript>();
			pts.TileMode = _poster_mode;
			pts.Populate(_reward);
			return poster;
		}
		case InventoryItemType.Currency:
		{
			GameObject currency = _parent.InstantiateAsChild(CurrencyTilePrefab);
			CurrencyTileScript cts = currency.GetComponent<CurrencyTileScript>();
			cts.mode = _currency_mode;
			cts.Populate(_reward);
			// A gacha reveal clears the click callback, but showInvPopup is applied after it and
			// wins when both flags are true.
			if(isGachaReveal)
			{
				cts.OnClickCallback = null;
			}

			if(showInvPopup)
			{
				cts.OnClickCallback = cts.OnClickDefault;
			}

			return currency;
		}
		case InventoryItemType.Skin:
		{
			GameObject skin = _parent.InstantiateAsChild(SkinTilePrefab);
			SkinTileScript sts = skin.GetComponent<SkinTileScript>();
			sts.Populate(_reward);
			// The popup is wired unless this is a gacha reveal, and showInvPopup forces it back on
			// even then.
			if(!isGachaReveal)
			{
				sts.OnClickCallback = sts.ShowItemPopup;
			}

			if(showInvPopup)
			{
				sts.OnClickCallback = sts.ShowItemPopup;
			}
			return skin;
		}
		default:
			return null;
		}
	}

	public void LoadItemSpriteToImage(Image image, RewardEntry re, out int _amount)
	{
		// Set before the null-image return, so the out value is valid even when there is nothing
		// to draw.
		_amount = re.Amount;
		if (image == null)
		{
			return;
		}

		Sprite sprite = null;
		string textureName = null;

		if (re.ItemRewarded != null)
		{
			switch (re.ItemRewarded.ItemType)
			{
			case InventoryItemType.Badge:
				break;
			case InventoryItemType.Poster:
				if (re.ItemRewarded.Poster != null)
				{
					textureName = re.ItemRewarded.Poster.PosterTexture;
				}
				break;
			case InventoryItemType.Currency:
				if (re.ItemRewarded.Currency != null)
				{
					// Currency loads its own texture and activates the image; posters go through
					// the on-demand texture path below.
					re.ItemRewarded.Currency.LoadTextureToImage(image);
				}
				image.gameObject.SetActive(true);
				break;
			}
		}

		if (sprite != null)
		{
			image.sprite = sprite;
			image.gameObject.SetActive(true);
			image.enabled  = true;
		}
		// default to odl
		else if (!string.IsNullOrEmpty(textureName))
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(textureName, image);
		}
	}
}
