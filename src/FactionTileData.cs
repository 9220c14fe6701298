/*
 * Scroller entry holding one AllianceData; OnClick raises onClick with itself and does nothing
 * when no handler is attached.
 */
using EnhancedUI.EnhancedScroller;
using System;
using UnityEngine;

public class FactionTileData : ScrollerDataBase
{
    public AllianceData allianceData;

    public FactionTileData(AllianceData data)
    {
        allianceData = data;
    }

	public event Action<FactionTileData> onClick;

	public void OnClick()
	{
		if (HasOnClick())
		{
			onClick(this);
		}
	}
	public bool HasOnClick()
	{
		return onClick != null;
	}
}
