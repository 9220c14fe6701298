/*
 * Handles clicks on team portraits during the player's turn or a forced tag-switch choice, and
 * tells single clicks from double clicks. Some single clicks start a coroutine that waits
 * DOUBLE_CLICK_TIME and then shows that character's info. A second click on the same portrait
 * inside that window cancels the wait and tries to tag the character in at once. If the tag is
 * rejected, the info panel is shown instead. clickIndex and coDoubleClick carry the pending click
 * from one call to the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

public class HUDPlayerTeamController : HUDCommonTeamController 
{
	public static string PREFAB_NAME = "battle_hud_player_team";

	public GameObject characterFlyoutPrefab;
	public GameObject chooseCharacterPrompt;

	private int clickIndex = -1;
	/// <summary>
	/// Non-null only while a first click is still inside its double-click window.
	/// </summary>
	private IEnumerator coDoubleClick;
	private const float DOUBLE_CLICK_TIME = 0.25f;


	////////////////////////////////////////////////////////////////////////////
	// Custom code
	////////////////////////////////////////////////////////////////////////////
	
	public void OnCloseCharacterFlyout()
	{
		return;
	}

	public void ShowCharacterChoicePrompt(bool show = true)
	{
		if (show)
		{
			Show();
		}

		if (chooseCharacterPrompt != null)
		{
			chooseCharacterPrompt.SetActive(show);
		}

		return;
	}

	public void OnClickCharacter(int allPlayersIndex)
	{
		GameState gameState = WPGame.Instance.GetCurrentGameState();
		switch (gameState)
		{	
			case GameState.P1Turn:
			case GameState.P1TagSwitchChoice:
				HeroPortraitScript clickPortrait = this.heroPortraits.Find(p => p.allPlayersIndex == allPlayersIndex);
				if (clickPortrait == null)
				{
					return;
				}

				bool isDoubleClick = false;
				if (this.coDoubleClick != null)
				{
					StopCoroutine(this.coDoubleClick);
					this.coDoubleClick = null;
					// A click on a different portrait still cancels the earlier pending info
					// display, then is handled as a fresh click.
					isDoubleClick = (this.clickIndex == allPlayersIndex);
				}

				// Only these clicks wait for a possible second click. For example, with
				// playerSwitchCounter at 1, a partner click opens the info panel immediately.
				if (!isDoubleClick && 
					clickPortrait.isPartner && 
					!clickPortrait.isEliminated && 
					WPGame.Instance.playerSwitchCounter <= 0 && 
					!BattleHudController.Instance.IsShowingCharInfo())
				{
					this.clickIndex = allPlayersIndex;
					this.coDoubleClick = OnClickCharacterWait(allPlayersIndex);
					StartCoroutine(this.coDoubleClick);
				}
				else
				{
					OnClickCharacterProcess(allPlayersIndex, isDoubleClick);
				}
				break;			
		}

		return;
	}

	private IEnumerator OnClickCharacterWait(int allPlayersIndex)
	{
		yield return new WaitForSeconds(DOUBLE_CLICK_TIME);
		// Cleared before processing so the next click is not counted as a double click.
		this.coDoubleClick = null;

		OnClickCharacterProcess(allPlayersIndex, false);

		yield break;
	}

	private void OnClickCharacterProcess(int allPlayersIndex, bool deployImmediately)
	{
		// playerId is a position in UserPlayers, or -1 when no entry matches.
		int playerId = Array.FindIndex(WPGame.Instance.UserPlayers, p => p.allPlayersIndex == allPlayersIndex);
		if (deployImmediately)
		{
			bool isForcedSwitch = WPGame.Instance.GetCurrentGameState() == GameState.P1TagSwitchChoice;
			bool isValid = WPGame.Instance.PlayerTagClicked(playerId, isForcedSwitch);
			if (isValid)
			{
				return;
			}
		}

		BattleHudController.Instance.ShowSSInfo(playerId, false);

		return;
	}
}
