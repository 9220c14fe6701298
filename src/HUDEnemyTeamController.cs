/*
 * Enemy team HUD that opens a flyout listing each enemy shown in its portraits and closes it on
 * request. The team button first hides the other holo HUD flyouts, builds the player list from
 * each portrait's allPlayersIndex, and keeps the flyout so CloseFlyout can hide it.
 */
using System.Collections.Generic;
using MisaFen;
using UnityEngine;

public class HUDEnemyTeamController : HUDCommonTeamController
{
	public static string PREFAB_NAME = "battle_hud_enemy_team";
	
	public GameObject enemyCharacterFlyoutPrefab;
	public Transform characterFlyoutParent;

	public UITweenController FadePortraitsTween;
	public UITweenController FadePortraitsBackInTween;

	HUDEnemyCharFlyoutScript characterFlyoutScript;

	public void OnClickTeamButton()
	{
		Singleton<BattleHudController>.Instance.HideHoloHUDFlyouts();

		GameObject flyOut = Instantiate(enemyCharacterFlyoutPrefab, characterFlyoutParent);
		HUDEnemyCharFlyoutScript aiPlayerFlyOut = flyOut.GetComponent<HUDEnemyCharFlyoutScript>();
		List<PlayerState> players = new List<PlayerState>();

		// Players appear in the flyout in the same order as heroPortraits.
		foreach (HeroPortraitScript portrait in heroPortraits)
		{
			players.Add(Singleton<WPGame>.Instance.GetPlayer(portrait.allPlayersIndex));
		}
		
		aiPlayerFlyOut.Populate(players.ToArray());
		// Only the newest flyout is kept; a second click before closing replaces the reference, so
		// CloseFlyout hides only the newer one.
		characterFlyoutScript = aiPlayerFlyOut;
	}

	public void CloseFlyout()
	{
		if (characterFlyoutScript != null)
		{
			characterFlyoutScript.Hide();
			// Clearing the reference makes repeat CloseFlyout calls do nothing.
			characterFlyoutScript = null;
		}
	}
}
