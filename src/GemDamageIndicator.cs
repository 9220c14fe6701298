/*
 * Keeps a text label and an outline, finds the label among child objects when none is assigned,
 * and sets its font size from VFXManager.
 */
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GemDamageIndicator : MonoBehaviour
{
	public LORNETIATextMeshProUGUI label;

	public Outline outline;

	private void Start()
	{
		// Runs the lookup only in play mode and only when no label was assigned.
		if (Application.isPlaying && label == null)
		{
			label = (LORNETIATextMeshProUGUI)base.gameObject.GetComponentInChildren(typeof(LORNETIATextMeshProUGUI));
		}
	}

	public void SetTextBoostLevel()
	{
		// The label must already be set, either assigned or found in Start, before this is called.
		label.fontSize = VFXManager.Instance.GetBoostLevelFontSize();
	}
}
