/*
 * Toggles an XP node between in-use and idle by switching its effect object and recoloring all
 * listed images.
 */
using UnityEngine;
using UnityEngine.UI;

public class RosterSuperstarXPNode : MonoBehaviour
{
	public GameObject activeFX;
	public Transform spinnerAttachNode;
	public Image[] imagesToActivate;
	public Color activeImageColor;
	public Color inactiveImageColor;

	private bool _isInUse;

	public bool isInUse
	{
		get{ return _isInUse; }
		set
		{
			_isInUse = value;

			activeFX.SetActive( _isInUse );

			var color = !_isInUse ? inactiveImageColor : activeImageColor;
			foreach ( var image in imagesToActivate )
			{
				image.color = color;
			}
		}
	}
}
