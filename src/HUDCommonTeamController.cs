/*
 * Creates hero portraits for the players after the first, one under each slot parent in order, and
 * hides slots that have no matching player. The team panel's intro and outro tweens are gated by a
 * nullable shown flag, so the first Show or Hide always runs.
 */
using System;
using System.Collections.Generic;
using MisaFen;
using UnityEngine;

public class HUDCommonTeamController : MonoBehaviour {
	[NonSerialized]
	public List<HeroPortraitScript> heroPortraits = new List<HeroPortraitScript>();

	public UITweenController IntroTween;
	public UITweenController OutroTween;

	public GameObject emptyTeamHideObj;
	public GameObject characterTilePrefab;
	public Transform[] characterTileParents;

	private bool? shown;

	public void Populate(PlayerState[] players) {
		if(emptyTeamHideObj != null) {
			// The object is active only when the team has more than one player.
			emptyTeamHideObj.gameObject.SetActive(players.Length > 1);
		}

		// n starts at 1, so players[0] never gets a slot. With 3 players and 4 parents, slots 0
		// and 1 are filled and slots 2 and 3 are hidden.
		int n = 1;
		foreach(Transform tile in characterTileParents) {
			if(n < players.Length) {
				tile.gameObject.SetActive(true);
				var portraitObject = Instantiate(characterTilePrefab, tile);
				portraitObject.transform.localPosition = Vector3.zero;
				portraitObject.SetActive(true);
				var heroCard = portraitObject.GetComponent<HeroPortraitScript>();
				heroPortraits.Add(heroCard);
			}
			else {
				tile.gameObject.SetActive(false);
			}
			n++;
		}
	}

	public void Show() {
		bool newVal = true;
		if(shown != null && shown == newVal)
			return;
		shown = newVal;
		if(IntroTween != null) {
			IntroTween.Play();
		}
	}

	public void Hide(bool animate = true) {
		bool newVal = false;
		if(shown != null && shown == newVal)
			return;
		shown = newVal;
		if(OutroTween != null) {
			OutroTween.Play();
			// With animate false, End jumps the outro straight to its final state.
			if(!animate) {
				OutroTween.End();
			}
		}
	}
}
