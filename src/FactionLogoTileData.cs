/*
 * Holds one alliance logo entry and its selection flag. Every assignment to isSelected raises
 * onTileSelected with this instance, even when the value does not change.
 */
using System;

public class FactionLogoTileData : ScrollerDataBase
{
	public AllianceLogoData logoData {
		get;
		private set;
	}

	private FactionEditController parentController;

	private bool m_IsSelected;

	public event Action<FactionLogoTileData> onTileSelected;

	public bool isSelected
	{
		get {
			return m_IsSelected;
		}
		set {
			m_IsSelected = value;
			if (onTileSelected != null)
			{
				onTileSelected(this);
			}
		}
	}

	public FactionLogoTileData (AllianceLogoData logoData, bool isSelected)
	{
		this.logoData = logoData;
		// Goes through the setter, but no handler can be subscribed yet, so no event reaches any
		// tile.
		this.isSelected = isSelected;
	}
}
