/*
 * Shows, maxes or hides one notch icon on a health bar through Init, which acts only when its
 * computed state differs from the last one. Showing either asks the battle HUD to launch a
 * loot-icon effect, at most once per instance, or enables the icon and plays a tween with a sound.
 * Each tween raises a counter that its completion callback lowers, so IsBusy reports unfinished
 * tweens.
 */
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HealthBarNotchIcon : MonoBehaviour
{
	public Image iconImage;

	public Image connectorImage;

	public LORNETIATextMeshProUGUI maxText;

	public UITweenController showTween;

	public UITweenController showMaxedTween;

	public AudioClip LootIconSound;

	private int busyCounter;

	/// <summary>
	/// Starts at -1 so the first Init call always runs, whichever state it computes.
	/// </summary>
	private int shown = -1;

	private bool launchedFX;

	public PlayerState owner { get; set; }

	public void Init(bool iconVisible, bool greyIcon, bool maxVisible, bool launchFX, PlayerState _owner = null, bool hideConnector = false)
	{
		owner = _owner;
		// 0 is hidden, 1 is shown and 2 is maxed; only a visible maxed icon gives 2.
		int state = ((iconVisible && maxVisible) ? 2 : (iconVisible ? 1 : 0));
		if (shown != state)
		{
			shown = state;
			switch (shown)
			{
			case 1:
				if (launchFX)
				{
					if (!launchedFX)
					{
						// Set before the HUD is asked for an index, so a negative index still
						// blocks later launches from this icon.
						launchedFX = true;
						int nextHealthCountdownLootIconIndex = Singleton<BattleHudController>.Instance.GetNextHealthCountdownLootIconIndex();
						// A negative index means no effect is launched and the HUD count is not
						// incremented.
						if (nextHealthCountdownLootIconIndex >= 0)
						{
							Singleton<BattleHudController>.Instance.IncrementHealthCountdownLootIconCount();
							Singleton<BattleHudController>.Instance.LaunchFXForLootIcon(this.transform.parent, nextHealthCountdownLootIconIndex, owner);
						}
					}
				}
				else
				{
					if ((Object)(object)iconImage != null)
					{
						iconImage.enabled = true;
					}
					if ((Object)(object)maxText != null)
					{
						maxText.enabled = false;
					}
					if ((Object)(object)showTween != null)
					{
						busyCounter++;
						showTween.PlayWithCallback(TweenDoneCallback, true);
						Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(LootIconSound, false);
					}
				}
				break;
			case 2:
				if (launchFX)
				{
					// With launchFX a maxed state changes nothing visible, yet shown is already 2,
					// so a repeat call with that state does nothing.
					break;
				}
				if ((Object)(object)iconImage != null)
				{
					iconImage.enabled = true;
				}
				if ((Object)(object)maxText != null)
				{
					maxText.enabled = true;
				}
				if ((Object)(object)showMaxedTween != null)
				{
					busyCounter++;
					showMaxedTween.PlayWithCallback(TweenDoneCallback, true);
				}
				break;
			case 0:
				if ((Object)(object)iconImage != null)
				{
					iconImage.enabled = false;
				}
				if ((Object)(object)maxText != null)
				{
					maxText.enabled = false;
				}
				if ((Object)(object)connectorImage != null)
				{
					// The connector is toggled only when hiding, so hideConnector has no effect
					// for states 1 and 2.
					connectorImage.gameObject.SetActive(!hideConnector);
				}
				break;
			}
		}
	}

	private void TweenDoneCallback()
	{
		busyCounter--;
	}

	public bool IsBusy()
	{
		return busyCounter > 0;
	}

	public Transform GetLootGemTransform()
	{
		if (!((Object)(object)iconImage != null))
		{
			return this.transform;
		}
		return iconImage.transform;
	}

	public bool IsVisible()
	{
		// True only for a plainly shown icon; a maxed icon, whose max text is enabled, counts as
		// not visible.
		if ((Object)(object)iconImage != null && iconImage.enabled)
		{
			if ((Object)(object)maxText != null)
			{
				return !maxText.enabled;
			}
			return true;
		}
		return false;
	}

	public void Hide()
	{
		// Passing owner keeps the current owner.
		Init(iconVisible: false, greyIcon: false, maxVisible: false, launchFX: false, owner);
	}

	public void LaunchAddFX()
	{
		this.gameObject.InstantiateAsChild(Singleton<BattleHudController>.Instance.FlyAddPrefab);
	}
}
