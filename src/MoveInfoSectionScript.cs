/*
 * Shows a move tile section's name in its text label.
 */
using MisaFen;
using TMPro;
using UnityEngine;

public class MoveInfoSectionScript : MonoBehaviour
{
	[SerializeField]
	private LORNETIATextMeshProUGUI sectionName;

	public void Populate(MoveTileSection data)
	{
		sectionName.text = data.sectionName;
	}
}
