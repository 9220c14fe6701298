/*
 * Scroller entry for one gacha event panel; its prefab comes from the event's PanelPrefab, and
 * OnClick passes this entry to any onClick subscribers.
 */
using UnityEngine.Assertions;

public class GachaTileData : MultiViewScrollerData
{
	public delegate void OnClickCallback(GachaTileData cell);
	public event OnClickCallback onClick;

	public GachaEventStatus eventStatus = null;
	public bool isNew = false;

	public void OnClick()
	{
		if (onClick != null)
		{
			onClick(this);
		}
	}

	public override string GetPrefabName()
	{
		return eventStatus.Event.PanelPrefab;
	}

}
