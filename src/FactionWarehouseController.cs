/*
 * A faction warehouse UI screen whose setup does nothing.
 */
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class FactionWarehouseController : UIScreen
{


	[Header("Faction Warehouse")]
	public const string prefabName = "";

	public override void Setup()
	{
	}
}
