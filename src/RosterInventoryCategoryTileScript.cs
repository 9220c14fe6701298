/*
 * When tapped, shows the configured tooltip with the Desc text, anchored to this tile.
 */
using MisaFen;
using UnityEngine;
using UnityEngine.UI;

public class RosterInventoryCategoryTileScript : MonoBehaviour
{
	[SerializeField]
	private UIToolTipController.Config statToolTipConfig;

	public Image icon;

	public string Desc;

	public string tooltipID;

	public void OnTap()
	{
		Singleton<UIToolTipController>.Instance.Show(base.gameObject, statToolTipConfig, Desc);
	}
}
