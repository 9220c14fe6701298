/*
 * A UI screen subclass whose Setup override does no work.
 */
using UnityEngine;

public class FactionItemPopupController : UIScreen
{
	[Header("Faction Item Popup")]
	public const string prefabName = "";

	public override void Setup()
	{
	}
}
