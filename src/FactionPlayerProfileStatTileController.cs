/*
 * Shows one stat's title and value and keeps its description as tooltip text. Populate sets the
 * labels and shows or hides the icon. OnClickInfo shows the stored text when it is not empty.
 */
using MisaFen;
using UnityEngine;
using UnityEngine.UI;

public class FactionPlayerProfileStatTileController : MonoBehaviour {
	public TMPro.LORNETIATextMeshProUGUI statValue;
	public TMPro.LORNETIATextMeshProUGUI statTitle;
	public Image statIcon;
	[SerializeField] private UIButtonScale scaleButton;

	private string tooltipString;
	[SerializeField] private UIToolTipController.Config toolTipConfig;
	[SerializeField] private GameObject toolTipRoot;

	public void Populate( string title, string value, string _desc, Image icon ) {
		// The scale button stays off unless a description is present, which is checked further
		// down.
		if( scaleButton != null )
		{
			scaleButton.enabled = false;
		}
		if (statValue != null && value != null)
		{
			statValue.text = value;
		}
		if (statTitle != null && title != null)
		{
			statTitle.text = title;
		}

		tooltipString = _desc;
		if(!string.IsNullOrEmpty( _desc ) && scaleButton != null )
		{
			scaleButton.enabled = true;
		}

		if( statIcon != null && icon != null )
		{
			// The field now points at the given Image, and that object is shown. With a null icon,
			// the tile's own icon is hidden.
			statIcon = icon;
			statIcon.transform.gameObject.SetActive( true );
		}
		else if( statIcon != null )
		{
			statIcon.transform.gameObject.SetActive( false );
		}
    }

	public void OnClickInfo()
	{
		// The stored description is already localized text, shown as given.
		if( !string.IsNullOrEmpty( tooltipString ) )
		{
			string msg = tooltipString;
			UIToolTipController.Instance.Show( toolTipRoot, toolTipConfig, msg );
		}
	}


}
