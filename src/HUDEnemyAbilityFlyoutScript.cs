/*
 * Lists one player's abilities in a flyout. Populate sets the title and spawns one tile per
 * ability along with that ability's position. Show plays the open tween, and Hide plays the close
 * tween before destroying the flyout, or destroys it at once when no hide tween is set.
 */
using TMPro;
using UnityEngine;

public class HUDEnemyAbilityFlyoutScript : MonoBehaviour
{
	public static string PREFAB_NAME = "battle_enemy_ability_flyout";

	public GameObject abilityFlyoutTilePrefab;
	public Transform flyoutTileGrid;
	public TMPro.LORNETIATextMeshProUGUI flyoutTitleText;
	public UITweenController showTween;
	public UITweenController hideTween;

	public void Populate(PlayerState player)
	{
		if (flyoutTitleText != null)
		{
			// The title is built inline from the character's form name, not through
			// LORNETIALocalization.
			flyoutTitleText.text = $"LOC: {player.Wrestler.Form.Name}'s Abilities";
		}
		int cnt = 0;
		foreach (AbilityState ability in player.AbilitySet)
		{
			GameObject aT = Instantiate(abilityFlyoutTilePrefab, flyoutTileGrid);
			aT.SetActive(true);
			HUDAbilityFlyoutScript abilityTile = aT.GetComponent<HUDAbilityFlyoutScript>();
			// cnt gives each tile its ability's position in AbilitySet.
			abilityTile.Populate(ability, cnt);
			++cnt;
		}
	}

	public void Show()
	{
		if (showTween != null)
		{
			showTween.Play();
		}
	}

	public void OnClickClose()
	{
		Hide();
	}

	public void Hide()
	{
		if (hideTween != null)
		{
			hideTween.PlayWithCallback(HideDone, true);
		}
		else
		{
			HideDone();
		}
	}

	void HideDone()
	{
		Destroy(gameObject);
	}
}
