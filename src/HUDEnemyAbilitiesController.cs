/*
 * Enemy ability HUD that plays per-ability target highlight tweens and reports whether any show
 * tween is still running.
 */
using System.Linq;
using UnityEngine;

public class HUDEnemyAbilitiesController : HUDCommonAbilitiesController
{
	public static string PREFAB_NAME = "battle_hud_enemy_abilities";
	
	public UITweenController[] showTargetTweens;
	public UITweenController[] hideTargetTweens;

	public void PlayTargetTween(bool show, int abilityIndex)
	{
		// Swap ally ability to their correct visible tween index (in prefab)
		abilityIndex = TileScripts.Count - 1 - abilityIndex;
		UITweenController[] tweens = !show ? hideTargetTweens : showTargetTweens;
		// An index past the array, or a null entry, plays nothing.
		UITweenController t = abilityIndex >= tweens.Length ? null : tweens[abilityIndex];
		if (t != null)
		{
			t.Play();
		}
	}

	public bool isPlayingShowTargetTween()
	{
		return showTargetTweens.Any(t => t != null && t.AnyTweenPlaying());
	}
}
