/*
 * Plays an optional show tween to display the help panel; closing plays an optional hide tween
 * whose callback destroys the panel's GameObject, or destroys it at once when no hide tween is
 * assigned.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class HUDPlayerAbilityHelpScript : MonoBehaviour 
{
	public static string PREFAB_NAME = "battle_player_ability_help";

	public UITweenController showTween;
	public UITweenController hideTween;
	
	
	////////////////////////////////////////////////////////////////////////////
	// Custom code
	////////////////////////////////////////////////////////////////////////////
	
	public void Show()
	{
		if (showTween != null)
		{
			showTween.Play();
		}

		return;
	}
		
	public void OnClickClose()
	{
		Hide();
	
		return;
	}

	public void Hide()
	{
		if (hideTween != null)
		{
			// Destruction is handed to the tween as its callback instead of being done here.
			hideTween.PlayWithCallback(HideDone, true);
		}
		else
		{
			HideDone();
		}

		return;
	}

	private void HideDone()
	{
		// Remove self from the scene
		Destroy( this.gameObject );

		return;
	}
}
