/*
 * Keeps one tile per ability in a player's ability set. Tiles already instantiated are reused
 * across Populate calls, and tiles beyond the ability count are destroyed. The controller forwards
 * expand and collapse requests to the tiles and plays the tray's intro and outro tweens. The shown
 * flag stops Show or Hide from replaying a tween for a state the tray is already in.
 */
using UnityEngine;
using MisaFen;
using TMPro;
using System;
using System.Collections.Generic;

public class HUDCommonAbilitiesController : MonoBehaviour {
	[NonSerialized]
	public List<AbilityFillTileScript> TileScripts = new List<AbilityFillTileScript>();

	public UITweenController IntroTween;
	public UITweenController OutroTween;

	public Transform abilityTileGrid;
	public GameObject abilityTilePrefab;

	public GameObject abilityFlyoutPrefab;

	private PlayerType player;
	private bool shown;

	/// <summary>
	/// Null means unknown, so the first Expand after Populate always applies. Populate resets it
	/// for that reason.
	/// </summary>
	protected bool? expanded = null;

	public virtual void Populate(PlayerType player) {
		expanded = null;
		this.player = player;
		var abilities = Singleton<WPGame>.Instance.Players[player.IntValue].AbilitySet;
		for(int i = 0; i < abilities.Count; i++) {
			AbilityFillTileScript t;
			// A tile is instantiated only when there are more abilities than tiles. Existing tiles
			// are re-initialized with the new ability.
			if(i >= TileScripts.Count) {
				var abilityObj = abilityTileGrid.transform.InstantiateAsChild(abilityTilePrefab);
				t = abilityObj.GetComponent<AbilityFillTileScript>();
				TileScripts.Add(t);
			}
			else {
				t = TileScripts[i];
			}

			t.Init(abilities[i], i, player.IntValue, player == PlayerType.User, AbilityFillTileScript.UseType.abilityTray);
		}

		//Remove leftover scripts that exist but are past the list of current abilities
		for(int i = TileScripts.Count - 1; i >= abilities.Count; i--) {
			var t = TileScripts[i];
			if(t != null) {
				Destroy(t.gameObject);
			}
			TileScripts.RemoveAt(i);
		}
	}

	public virtual void Expand(bool doExpand, bool animate = true) {
		//Don't do anything if we're already doing what we're supposed to do
		if(expanded != null && expanded == doExpand)
			return;
		expanded = doExpand;
		foreach(var t in TileScripts) {
			t.ExpandTile(doExpand, animate);
		}
	}

	public virtual void ExpandDefensive(bool doExpand = false, bool animate = true, bool forceCollapse = false) {
		foreach(var t in TileScripts) {
			if(t.Ability.IsDefensive()) {
				// Among defensive tiles, expanding affects only usable abilities. Collapsing
				// affects abilities that can no longer be used, or every defensive tile when
				// forceCollapse is set. Non-defensive tiles are never touched.
				if((doExpand && t.Ability.CanBeUsed()) ||
				   (!doExpand && (forceCollapse || !t.Ability.CanBeUsed()))) {
					t.ExpandAndShift(doExpand, animate);
				}
			}
		}
	}

	public virtual bool IsExpandTweenPlaying() {
		return TileScripts.Exists(t => t.IsExpandTweenPlaying());
	}

	public void Show() {
		// Calling Show twice plays the intro only once. Hide plays the outro only after a Show.
		if(shown)
			return;
		shown = true;

		if(IntroTween != null) {
			IntroTween.Play();
		}
	}

	public bool IsShowTweenPlaying() {
		return IntroTween != null && IntroTween.AnyTweenPlaying();
	}

	public void Hide() {
		if(!shown)
			return;
		shown = false;
		if(OutroTween != null) {
			OutroTween.Play();
		}
	}
}
