/*
 * Faction store screen with a prefab name; Setup does nothing.
 */
using UnityEngine;

using TMPro;
using MisaFen;

public class FactionStoreController : UIScreen {

	[Header("Faction Store")]
	public new const string prefabName = "factionStore";
	
	public override void Setup ()
	{
	}
}
