/*
 * Drives a single-use flyout that shows one ability's name, description and charge status. Show
 * plays the panel tween and then the reticule tween, and Hide plays them in reverse order. Each
 * step starts the next one from its tween callback. isBusy is set when either sequence starts and
 * is cleared only when Show finishes, so clicks are ignored while the panel animates. After Hide
 * completes, the controller is notified and the flyout object is destroyed. While the reticule is
 * active, Update moves it to the opponent's projected head position every frame.
 */
using System;
using UnityEngine;
using MisaFen;
using TMPro;

public class HUDAbilityFlyoutScript : MonoBehaviour {

	public GameObject abilityTilePrefab;
	public GameObject reticule;

	public Transform abilityTileParent;

	public LORNETIATextMeshProUGUI abilityNameText;
	public LORNETIATextMeshProUGUI abilityDescText;
	public LORNETIATextMeshProUGUI tabText;

	public UITweenController showTween;
	public UITweenController hideTween;

	public UITweenController showReticuleTween;
	public UITweenController hideReticuleTween;

	public UITweenController showReticulePos1;
	public UITweenController showReticulePos2;
	public UITweenController showReticulePos3;
	public UITweenController hideReticulePos1;
	public UITweenController hideReticulePos2;
	public UITweenController hideReticulePos3;

	public AudioClip AbilityShowSound = null;
	public AudioClip AbilityHideSound = null;

	[NonSerialized]
	public HUDPlayerAbilitiesController controller;

	/// <summary>
	/// Set true at the start of Show and Hide, and cleared only by ShowDone or by the tutorial
	/// override in OnClickFlyout. After Hide it stays true until the object is destroyed.
	/// </summary>
	private bool isBusy;
	private int slot = -1;

	public void Populate(AbilityState ability, int slot) {
		if(abilityNameText != null) {
			abilityNameText.text = ability.Item.Form.Name;
		}
		if(abilityDescText != null) {
			string desc = ability.Item.GetParsedDescription();

			// Defensive abilities get a localized warning placed in front of the parsed
			// description.
			if(ability.IsDefensive()) {
				desc = LORNETIALocalization.Get("!!KICKOUT_ABILITY_WARNING") + " " + desc;
			}

			abilityDescText.text = desc;
		}
		if(tabText != null) {
			string status = String.Empty;
			if(ability.CanBeUsed()) {
				status = LORNETIALocalization.Get("!!TAP_TO_ACTIVATE");
			}
			else {
				// The charging string carries placeholders. For example, "<filled>/<total>" with
				// CostFilled 2 and a link-based cost of 5 becomes "2/5".
				status = LORNETIALocalization.Get("!!BATTLE_ABILITY_CHARGING");
				status = status.Replace("<filled>", ability.CostFilled.ToString());
				status = status.Replace("<total>", ability.GetLinkBasedCost().ToString());
			}
			tabText.text = status;
		}
	}

	public void OnClickFlyout() {
		// While any tutorial is active, isBusy is cleared so a click goes through even in the
		// middle of an animation.
		if(Singleton<TutorialController>.HasInstance && Singleton<TutorialController>.Instance.IsAnyTutorialActive()) {
			this.isBusy = false;
		}
		if(this.isBusy)
			return;

		if(controller != null) {
			controller.OnClickAbilityFlyout();
		}
	}

	public void OnClickClose() {
		if(isBusy)
			return;

		// The hide sound is played here because Hide itself plays none.
		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(AbilityHideSound, false);
		this.Hide();

	}

	public void Show() {
		isBusy = true;

		if(showTween != null) {
			showTween.PlayWithCallback(Show2);
		}
		else {
			Show2();
		}

		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(AbilityShowSound, false);
	}

	private void Show2() {
		if(showReticuleTween != null) {
			showReticuleTween.PlayWithCallback(ShowDone);
		}
		else {
			ShowDone();
		}
	}

	private void ShowDone() {
		isBusy = false;
	}

	/// <summary>
	/// Play followed by ForceEnd snaps both hide tweens to their end state. No callbacks run, so
	/// the controller is not notified and the object is not destroyed.
	/// </summary>
	public void ResetToHidden() {
		if(hideReticuleTween != null) {
			hideReticuleTween.Play();
			hideReticuleTween.ForceEnd();
		}
		if(hideTween != null) {
			hideTween.Play();
			hideTween.ForceEnd();
		}
	}

	public void Hide() {
		isBusy = true;

		if(hideReticuleTween != null) {
			hideReticuleTween.PlayWithCallback(Hide2);
		}
		else {
			Hide2();
		}
	}

	private void Hide2() {
		if(hideTween != null) {
			hideTween.PlayWithCallback(HideDone);
		}
		else {
			HideDone();
		}
	}

	private void HideDone() {
		if(controller != null) {
			controller.OnCloseAbilityFlyout();
		}

		// Once hidden, the flyout is gone, so showing it again needs a new instance.
		Destroy(gameObject);
	}

	void Update() {
		if(reticule != null && reticule.activeSelf) {
			// The reticule's screen position is recomputed every frame so it keeps tracking the
			// opponent's puppet head.
			reticule.transform.position = Singleton<BattleHudController>.Instance.GetProjectedUIPos(PlayerType.Opponent, UIAttachBoneType.Puppet_Head);
		}
	}
}
