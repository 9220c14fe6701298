/*
 * Drives a boost button's visuals: the icon shows only once a sprite or Populate call gives it
 * content, and one private selected flag switches the highlight and popup pointer together. Each
 * Image field is optional and checked before use.
 */
using UnityEngine;
using MisaFen;
using UnityEngine.UI;

public class BoostsButtonScript : MonoBehaviour
{
	public Image BoostIcon;

	public Image SelectedStateGraphic;

	public Image PopupPointerGraphic;

	private bool mIsSelected;

	/// <summary>
	/// Sets the default state -- deselected and an empty button
	/// </summary>
	public void SetDefault()
	{
		SetEmpty();

		// Set directly rather than through SetSelected, so the graphics are forced to match even
		// when the flag was already false.
		mIsSelected = false;
		ApplySelected();
	}

	public void SetEmpty()
	{
		if (BoostIcon)
			BoostIcon.gameObject.SetActive(false);
	}

	public void Populate()
	{
		if(BoostIcon)
			BoostIcon.gameObject.SetActive(true);
	}

	public void PopulateLink(LinkBonusItem linkInfo)
	{
		Sprite linkLogo = (Sprite)LORNETIAResourceManager.Instance.LoadResource(linkInfo.link_logo, typeof(Sprite));

		PopulateIcon(linkLogo);
	}

	public void PopulateIcon(Sprite spr)
	{
		if (BoostIcon)
		{
			if (spr)
			{
				BoostIcon.gameObject.SetActive(true);

				BoostIcon.sprite = spr;
			}
			else
			{
				// A missing sprite hides the icon instead of leaving the previous one visible.
				BoostIcon.gameObject.SetActive(false);
			}
		}
	}

	public void SetSelected(bool aSelected)
	{
		// Skips redundant work when the state is unchanged.
		if (mIsSelected != aSelected)
		{
			mIsSelected = aSelected;
			ApplySelected();
		}
	}

	void ApplySelected()
	{
		if (SelectedStateGraphic)
			SelectedStateGraphic.gameObject.SetActive(mIsSelected);

		if (PopupPointerGraphic)
			PopupPointerGraphic.gameObject.SetActive(mIsSelected);
	}

}
