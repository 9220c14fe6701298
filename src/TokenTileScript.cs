/*
 * Holds a token tile's view references (icon, frame, stack bubble spawner, not-enough indicator,
 * amount label and consume tween) plus a click callback that receives the tile itself.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TokenTileScript : MonoBehaviour
{
	public delegate void CallbackDelegate(TokenTileScript _p);

	public TokenTileMode TileMode = TokenTileMode.DisplayOnly;

	[SerializeField]
	private UITweenController ConsumeTween;

	public Image TokenIcon;

	public Image BackgroundFrame;

	public StackBubbleSpawner stackSpawner;

	public GameObject NotEnoughGroup;

	public Image NotEnoughImage;

	[SerializeField]
	private LORNETIATextMeshProUGUI Amount;

	public CallbackDelegate OnClickCallback;

	/// <summary>
	/// Any caller can read it, but only this class can set it.
	/// </summary>
	public int stackCount { get; private set; }
}
