/*
 * A tile in the grab bag modal shows one pool group: it picks the large or small image, fills it
 * from a sprite or an on-demand texture, writes a quantity line and optionally fits the image to
 * the sprite's aspect ratio. PopulateODL fills a missing title and detail from the group's mystery
 * data, then hands off to Populate, which stores the title and detail that the description
 * builders and the click handler read later. A resize requested while the object is inactive is
 * held in a flag and started from OnEnable or Start. A click opens a loot view for currency items
 * and a generic popup for anything else.
 */
using MisaFen;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GrabBagModalTileScript : MonoBehaviour
{
	public Image ItemImage;
	public Image ItemImageSmall;
	public LORNETIATextMeshProUGUI DescriptionText;

	public System.Action onClick;
	public AudioClip clickSound;

	public InventoryItem iItem;

	/// <summary>
	/// Set by Populate before the description builders run; the title is passed to localization as
	/// a key, and both strings feed the generic popup on click.
	/// </summary>
	private string mItemInfoTitle;
	private string mItemInfoDetail;
	/// <summary>
	/// Captured in Awake, before any resize changes sizeDelta, so DoAutoResize always fits the
	/// sprite inside the layout's original box.
	/// </summary>
	private Vector2 mItemImageOrigSize;
	private Vector2 mItemImageSmallOrigSize;

	/// <summary>
	/// Coroutines cannot start on an inactive GameObject, so Populate sets this flag instead;
	/// OnEnable or Start clears it before starting the resize, which keeps it from running twice.
	/// </summary>
	private bool mActivateAutoResize;

	//member
	private Button mButton;
	/// <summary>
	/// Cached on first use; Unity's bool conversion of a destroyed component is false, which also
	/// triggers a fresh lookup.
	/// </summary>
	private Button button
	{
		get
		{
			if (!mButton)
			{
				mButton = GetComponent<Button>();
			}

			return mButton;
		}
	}

	/// <summary>
	/// The large image is checked first; null when neither image is active, which cannot happen
	/// once ToggleImage has run.
	/// </summary>
	public Image ActiveImage
	{
		get
		{

			if (ItemImage.gameObject.activeSelf) return ItemImage;
			if (ItemImageSmall.gameObject.activeSelf) return ItemImageSmall;

			return null;
		}
	}

	/// <summary>
	/// Uses the same order as ActiveImage, so the size returned always belongs to the image being
	/// resized.
	/// </summary>
	public Vector2 ActiveImageOrigSize
	{
		get
		{
			if (ItemImage.gameObject.activeSelf) return mItemImageOrigSize;
			if (ItemImageSmall.gameObject.activeSelf) return mItemImageSmallOrigSize;

			return Vector2.zero;
		}
	}

	/// <summary>
	/// After this call exactly one of the two images is active.
	/// </summary>
	void ToggleImage(bool useSmallImage)
	{
		if (useSmallImage)
		{
			ItemImage.gameObject.SetActive(false);
			ItemImageSmall.gameObject.SetActive(true);
		}
		else
		{
			ItemImage.gameObject.SetActive(true);
			ItemImageSmall.gameObject.SetActive(false);
		}
	}

	void Awake()
	{
		mItemImageOrigSize = new Vector2(ItemImage.rectTransform.rect.width, ItemImage.rectTransform.rect.height);
		mItemImageSmallOrigSize = new Vector2(ItemImageSmall.rectTransform.rect.width, ItemImageSmall.rectTransform.rect.height);
	}

	/// <summary>
	/// Handles a tile that was populated with autoResize while inactive and is enabled later.
	/// </summary>
	void OnEnable()
	{
		if (mActivateAutoResize)
		{
			mActivateAutoResize = false;
			StartCoroutine(DoAutoResize());
		}
	}

	/// <summary>
	/// Same deferred-resize check as OnEnable, for the case where the flag is still set when Start
	/// runs.
	/// </summary>
	void Start()
	{
		if (mActivateAutoResize)
		{
			mActivateAutoResize = false;
			StartCoroutine(DoAutoResize());
		}
		// mModal is static, so each tile's Start overwrites the one reference that all tiles
		// share.
		mModal = Singleton<UIManager>.Instance.TryGetScreen<GrabBagModalScript>();
	}

	public void PopulateODL(GrabBagInfo.PoolGroup data, Sprite itemSprite, string itemInfoTitle, string itemInfoDetail, bool useSmallImage, bool autoResize, string onDemandLoosePath = null)
	{
		// Toggled first so ActiveImage resolves to the right image before the mystery texture is
		// loaded into it; Populate toggles again with the same flag, so it stays the target.
		ToggleImage(useSmallImage);

		if (data.MysteryData != null)
		{
			if (string.IsNullOrEmpty(onDemandLoosePath))
			{
				LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(data.MysteryData.TextureName, ActiveImage);
			}
			// A non-empty caller value wins; the mystery data only fills an empty title or detail.
			itemInfoTitle     =  (!string.IsNullOrEmpty(itemInfoTitle))  ?  itemInfoTitle   :  data.MysteryData.Title;
			itemInfoDetail    =  (!string.IsNullOrEmpty(itemInfoDetail)) ?  itemInfoDetail  :  data.MysteryData.Description;
		}

		Populate(data, itemSprite, itemInfoTitle, itemInfoDetail, useSmallImage, autoResize, onDemandLoosePath);
	}

	public void Populate(GrabBagInfo.PoolGroup data, Sprite itemSprite, string itemInfoTitle, string itemInfoDetail, bool useSmallImage, bool autoResize, string onDemandLoosePath = null)
	{
		ToggleImage(useSmallImage);

		// Clearing overrideSprite when no sprite is given lets the Image fall back to its own
		// sprite.
		if (itemSprite)
		{
			ActiveImage.overrideSprite = itemSprite;
		}
		else
		{
			ActiveImage.overrideSprite = null;
		}

		// An explicit on-demand path wins over itemSprite; the override is cleared so itemSprite
		// cannot cover the image's own sprite.
		if (string.IsNullOrEmpty(onDemandLoosePath) == false)
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(onDemandLoosePath, ActiveImage);
			ActiveImage.overrideSprite = null;
		}

		// Stored before the description builders run, because they read mItemInfoTitle.
		mItemInfoTitle = itemInfoTitle;
		mItemInfoDetail = itemInfoDetail;

		if (DescriptionText)
		{
			string totalDescText = string.Empty;
			// A range is written only when the values differ: values 2 and 5 give the multiple
			// form, while 3 and 3 give the single form "3".
			if (data.items.Count > 1)
			{
                int minVal = 0;
                int maxVal = 0;
                GetMinMaxValuesFromPoolGroup(data, out minVal, out maxVal);

                if(minVal != maxVal)
                {
                    totalDescText = PopulateDescriptionMultiple(data);
                }
                else
                {
                    totalDescText = PopulateDescriptionSingle(data);
                } 
			}
			else if (data.items.Count == 1)
			{
				totalDescText = PopulateDescriptionSingle(data);
			}
            
            // The first item's inventory decides on click whether the loot view or the generic
            // popup opens; with no items, iItem keeps its earlier value.
            if (data.items.Count > 0)
            {
                iItem = data.items[ 0 ].inventory;
            }

			DescriptionText.text = totalDescText;
			// When the detail is empty, the generated quantity text becomes the popup detail.
			if(string.IsNullOrEmpty(mItemInfoDetail))
			{
				mItemInfoDetail = DescriptionText.text;
			}
		}

		if (autoResize)
		{
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(DoAutoResize());
			}
			else
			{
				mActivateAutoResize = true;
			}
		}
	}

    /// <summary>
    /// minVal starts at -1 as an "unset" marker, so the first item always sets it, while maxVal
    /// starts at 0. For values {4, 1, 7} this gives min 1 and max 7; an empty list gives min -1 and
    /// max 0.
    /// </summary>
    public void GetMinMaxValuesFromPoolGroup( GrabBagInfo.PoolGroup data , out int minVal , out int maxVal )
    {
        minVal = -1;
        maxVal = 0;
        for ( int i = 0 ; i < data.items.Count ; i++ )
        {
            if(data.items[ i ].val < minVal || minVal == -1)
            {
                minVal = data.items[ i ].val;      
            }
            if ( data.items[ i ].val > maxVal )
            {
                maxVal = data.items[ i ].val;
            }
        }
    }

	/// <summary>
	/// Does nothing when no Button is attached.
	/// </summary>
	public void SetClickable(bool aSet)
	{
		Button btn = button;
		if (btn) btn.interactable = aSet;
	}

	/// <summary>
	/// Reads only items[0], so the caller must ensure there is at least one item.
	/// </summary>
	private string PopulateDescriptionSingle(GrabBagInfo.PoolGroup data)
	{
		string totalDescText = string.Empty;
		GrabBagInfo.PoolItemData item = data.items[0];

		// Populate the text...
		switch (data.type)
		{
			case GrabBagInfo.PoolItemType.PosterWrestler:
			case GrabBagInfo.PoolItemType.PosterWrestlerAcrobat:
			case GrabBagInfo.PoolItemType.PosterWrestlerPowerhouse:
			case GrabBagInfo.PoolItemType.PosterWrestlerShowboat:
			case GrabBagInfo.PoolItemType.PosterWrestlerStriker:
			case GrabBagInfo.PoolItemType.PosterWrestlerTechnician:
			case GrabBagInfo.PoolItemType.PosterWrestlerTrickster:
				//{{#}} Wrestler Posters
				totalDescText = item.val.ToString();
				break;
			case GrabBagInfo.PoolItemType.Token:
				// "1 Tier 3 Token" (where Tier 3 is the name of the grab bag)
				if (!string.IsNullOrEmpty(mItemInfoTitle))
				{
					// A value of zero or less is shown as "1": val 0 gives "1 " followed by the
					// localized title.
					totalDescText = ((item.val > 0) ? item.val.ToString() : "1") + " " + LORNETIALocalization.Get(mItemInfoTitle);
				}
				else
				{
					totalDescText = "";
				}
				break;
			// No text...
			case GrabBagInfo.PoolItemType.Skin: totalDescText = string.Empty; break;
			default:
			
				if (!string.IsNullOrEmpty(mItemInfoTitle))
				{
					totalDescText = ((item.val > 0) ? item.val.ToString() : "1") + " " + LORNETIALocalization.Get(mItemInfoTitle);
				}
				else
				{
                    // With no title, only the count is written, again using "1" for values of zero
                    // or less.
                    totalDescText = ((item.val <= 0) ? "1" : item.val.ToString());
                }
				break;
		}

		return totalDescText;
	}

	private string PopulateDescriptionMultiple(GrabBagInfo.PoolGroup data)
	{
		int min = 0;
		int max = 0;

		GrabBagInfo.PoolItemData item = data.items[0];

		// Recomputes min and max here, so the caller's values are not needed.
		GetMinMaxValuesFromPoolGroup(data , out min , out max);

		string totalDescText = string.Empty;
		// Populate the text...
		switch (data.type)
		{
			case GrabBagInfo.PoolItemType.PosterWrestler:
			case GrabBagInfo.PoolItemType.PosterWrestlerAcrobat:
			case GrabBagInfo.PoolItemType.PosterWrestlerPowerhouse:
			case GrabBagInfo.PoolItemType.PosterWrestlerShowboat:
			case GrabBagInfo.PoolItemType.PosterWrestlerStriker:
			case GrabBagInfo.PoolItemType.PosterWrestlerTechnician:
			case GrabBagInfo.PoolItemType.PosterWrestlerTrickster:
				//{{#}} Wrestler Posters
				totalDescText = string.Format(LORNETIALocalization.Get("!!GRAB_BAG_POOL_ITEM_GENERIC"), min, max);
                break;
			
			case GrabBagInfo.PoolItemType.Token:
				// "0 - 5 Tier 3 Tokens" (where Tier 3 is the name of the grab bag)
				if (!string.IsNullOrEmpty(mItemInfoTitle))
				{
					totalDescText = string.Format(LORNETIALocalization.Get("!!GRAB_BAG_POOL_ITEM_GENERIC"), min, max) + " " + LORNETIALocalization.Get(mItemInfoTitle);
				}
				else
				{
					// With no title, each bound is prefixed with the localized "!!RARITY" string
					// before formatting.
					totalDescText = string.Format(LORNETIALocalization.Get("!!GRAB_BAG_POOL_ITEM_GENERIC"), LORNETIALocalization.Get("!!RARITY")+" "+ min, LORNETIALocalization.Get("!!RARITY") +" "+ max);
				}
				break;
			// No text...
			case GrabBagInfo.PoolItemType.Skin: totalDescText = string.Empty; break;
			default:
				totalDescText = string.Format(LORNETIALocalization.Get("!!GRAB_BAG_POOL_ITEM_GENERIC"), min, max);
				if (!string.IsNullOrEmpty(mItemInfoTitle))
				{
					totalDescText += " "+LORNETIALocalization.Get(mItemInfoTitle);
				}
				break;
		}

		return totalDescText;
	}

	public static GrabBagModalScript mModal;
	/// <summary>
	/// onClick and a popup run only when an image is active; the click sound plays either way.
	/// </summary>
	public void OnClickTile()
	{
		if (ActiveImage)
		{
			if (onClick != null)
			{
				onClick();
			}
            // Currency inventory opens the loot view for one unit; anything else opens the generic
            // popup with the stored title and detail.
            if(iItem != null && iItem.Currency != null)
            {
                InventoryModalsScript.ShowLoot(iItem.Currency, 1 , false , false , null);
            }
            else
            {
                // Passes overrideSprite when set, otherwise sprite, matching what the Image
                // actually draws.
                InventoryModalsScript.ShowGeneric((ActiveImage.overrideSprite == null) ? ActiveImage.sprite : ActiveImage.overrideSprite,
                    mItemInfoTitle,
                    mItemInfoDetail);
            }
		}

		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound);
	}

	/// <summary>
	/// Waits one frame at a time until a sprite exists, for example after an on-demand load, then
	/// fits it into the original box without distortion. With a 100x100 box, a 200x100 sprite gives
	/// 100x50 and a 100x200 sprite gives 50x100.
	/// </summary>
	IEnumerator DoAutoResize()
	{
        
        while (ActiveImage.overrideSprite == null && ActiveImage.sprite == null)
        {
            yield return null;
        }
        
		Sprite shownSprite = (ActiveImage.overrideSprite != null) ? ActiveImage.overrideSprite : ActiveImage.sprite;
		Vector2 iconOrigSize = ActiveImageOrigSize;

        if (shownSprite.bounds.size.x > shownSprite.bounds.size.y)
        {
            ActiveImage.rectTransform.sizeDelta = new Vector2(iconOrigSize.x, (iconOrigSize.x * shownSprite.bounds.size.y / shownSprite.bounds.size.x));
        }
        else
        {
            // Guards against a zero height; the wide branch cannot divide by zero because x > y >=
            // 0 there.
            if (shownSprite.bounds.size.y > 0)
            {
                ActiveImage.rectTransform.sizeDelta = new Vector2((iconOrigSize.y * shownSprite.bounds.size.x / shownSprite.bounds.size.y), iconOrigSize.y);
            }
        }
    }
}
