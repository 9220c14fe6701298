/*
 * Raises OnClickEvent with itself as the argument when OnClicked runs, but only if a listener is
 * subscribed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MisaFen;
using LORNETIALoc = MisaFen.LORNETIALocalization;

public class ModeSelectPVETile : MonoBehaviour {
	public event System.Action<ModeSelectPVETile> OnClickEvent;

	protected void OnClicked() {
		if ((this.OnClickEvent != null)) {
			this.OnClickEvent(this);
		}
	}
}
