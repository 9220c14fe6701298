/*
 * Builds one battle player's flyout card and runs its open, deploy and close flow. Populate spawns
 * a portrait tile and one ability tile per move slot, then fills the name, title, health and
 * status tab. Show and Hide play optional tweens and share isBusy, so deploy and close clicks are
 * ignored while a tween runs. A click during the user's turn or a forced tag-switch choice asks
 * the game to tag that player in, and the card hides if the game accepts. HideDone notifies the
 * player team controller, then destroys the card.
 */
using UnityEngine;
using MisaFen;
using TMPro;
using UnityEngine.UI;

public class HUDCharacterFlyoutScript : MonoBehaviour
{
	public GameObject characterTilePrefab;
	public GameObject moveTilePrefab;
	public Transform characterTileParent;
	public Transform[] moveTileParents;

	public LORNETIATextMeshProUGUI charNameText;
	public LORNETIATextMeshProUGUI charTaglineText;
	public LORNETIATextMeshProUGUI charHealthText;
	public LORNETIATextMeshProUGUI tabText;

	public UITweenController showFlyoutTween;
	public UITweenController hideFlyoutTween;

	/// <summary>
	/// Set by Show (only when a show tween exists) and by Hide, and cleared only by ShowDone, so
	/// once Hide starts it stays set until the card is destroyed.
	/// </summary>
	bool isBusy = false;

	HeroPortraitScript portrait;

	public void Populate(PlayerState player)
	{
		GameObject charTile = Instantiate(characterTilePrefab);
		charTile.transform.localPosition = Vector3.zero;
		charTile.transform.SetParent(characterTileParent, false);
		charTile.SetActive(true);
		// The portrait is kept because OnClickFlyout later matches its allPlayersIndex against the
		// user players.
		portrait = charTile.GetComponent<HeroPortraitScript>();
		portrait.Init(player.allPlayersIndex, true, HeroPortraitScript.UseType.characterFlyout);
		Button portraitButton = portrait.GetComponentInChildren<Button>();
		if (portraitButton != null)
		{
			// Disabling the inner button stops the portrait from handling clicks on its own inside
			// this card.
			portraitButton.enabled = false;
		}

		int cnt = 0;
		foreach(Transform t in moveTileParents)
		{
			// Slots past AbilitySet.Count yield null; with 4 move parents and 3 abilities, the
			// fourth parent gets no tile and the loop ends.
			AbilityState ability = cnt < player.AbilitySet.Count ? player.AbilitySet[cnt] : null;
			if (ability == null)
				break; // Stop looping, teams may not be the same size

			charTile = Instantiate(moveTilePrefab, t);
			AbilityFillTileScript fillTile = charTile.GetComponent<AbilityFillTileScript>();
			fillTile.Init(ability, cnt, (int)player.Type, false, AbilityFillTileScript.UseType.staticDisplay);
			++cnt;
		}

		// char names
		if (charNameText != null) charNameText.text = player.Wrestler.Form.Name;
		if (charTaglineText != null) charTaglineText.text = player.Wrestler.Form.Title;
		if (charHealthText != null) charHealthText.text = string.Format("{0}/{1}", player.HP, player.MaxHP);
		if (tabText != null)
		{
			// A player who is not eliminated and not the user keeps an empty tab.
			string text = string.Empty;
			if (player.Eliminated)
			{
				text = LORNETIALocalization.Get("!!BATTLE_ELIMINATED");
			}
			else if (player.Type == PlayerType.User)
			{
				int turnCounter = Singleton<WPGame>.Instance.playerSwitchCounter;
				// A counter of zero or less means the player can deploy now; a counter of 2 puts
				// "2" in place of "<turns>" in the wait text.
				if (turnCounter <= 0)
				{
					text = LORNETIALocalization.Get("!!BATTLE_CHARACTER_TAP_TO_DEPLOY");
				}
				else
				{
					text = LORNETIALocalization.Get("!!BATTLE_CHARACTER_WAIT_TO_DEPLOY");
					text = text.Replace("<turns>", turnCounter.ToString());
				}

			}

			tabText.text = text;
		}
	}

	public void Show()
	{
		if (showFlyoutTween != null)
		{
			isBusy = true;
			showFlyoutTween.PlayWithCallback(ShowDone, true);
		}
	}

	void ShowDone()
	{
		isBusy = false;
	}

	public void OnClickFlyout()
	{
		GameState gs = Singleton<WPGame>.Instance.GetCurrentGameState();
		switch (gs)
		{
			case GameState.P1Turn: // fall-through
			case GameState.P1TagSwitchChoice:
				{
					if (isBusy)
						return;

					// find player based on alid we printed on the characters
					int players = System.Array.FindIndex(Singleton<WPGame>.Instance.UserPlayers, p => p.allPlayersIndex == portrait.allPlayersIndex);
					bool forced = gs == GameState.P1TagSwitchChoice;

					// The card closes only when PlayerTagClicked returns true; otherwise it stays
					// open and isBusy is left unchanged.
					bool didFlyout = Singleton<WPGame>.Instance.PlayerTagClicked(players, forced);
					if (didFlyout)
					{
						Hide();
					}
				}
				break;
		}
	}

	public void OnClickClose()
	{
		if (isBusy)
			return;

		Hide();
	}

	public void Hide()
	{
		// isBusy is set before either branch; with no hide tween, HideDone runs at once and the
		// card is destroyed within this call.
		isBusy = true;
		if (hideFlyoutTween != null)
		{
			hideFlyoutTween.PlayWithCallback(HideDone, true);
		}
		else
		{
			HideDone();
		}
	}

	void HideDone()
	{
		Singleton<BattleHudController>.Instance.PlayerTeamController.OnCloseCharacterFlyout();
		Destroy(gameObject);
	}
}
