/*
 * Base behaviour for chat message tiles on the faction screen. Populate stores the data and lets
 * the subclass fill the view. Tiles whose data is not new snap their show tween to its end. New
 * tiles wait in Update until the faction home screen reports no message tile tween playing, then
 * clear the flag and play the show tween. Subclasses supply PopulateImpl and UpdateImpl, which
 * Update runs every frame.
 */
using System.Collections.Generic;
using MisaFen;
using UnityEngine;

public abstract class FactionMessageTileControllerBase : MonoBehaviour
{
	public FactionMessageTileData data
	{
		get; private set;
	}

	[Header("Faction Message Tile")]
	[SerializeField]
	private UITweenController removeTween;

	[SerializeField]
	private UITweenController showTween;

	private FactionHomeController factionHomeCtrl;

	public virtual void Populate(FactionMessageTileData data)
	{
		this.data = data;
		PopulateImpl();

		// Old messages skip the show animation, and Update is called directly so UpdateImpl runs
		// now rather than on the next frame.
		if (!data.isNew)
		{
			if (showTween != null)
			{
				showTween.ForceEnd();
			}
			Update();
		}
		else
		{
			// New messages only end any remove tween here; the show tween is started later by
			// Update.
			if (removeTween != null)
			{
				removeTween.ForceEnd();
			}
		}
	}

	protected void Update()
	{
		if (data == null)
			return;

		UpdateImpl();

		if (data.isNew)
		{
			// The screen lookup is cached once found, and a null result is looked up again on
			// later frames.
			if (factionHomeCtrl == null)
			{
				factionHomeCtrl = UIManager.Instance.GetScreen<FactionHomeController>();
			}

			// Clearing isNew before playing means the show tween starts once, and only when the
			// home screen reports no message tile tween playing.
			if (factionHomeCtrl != null && !factionHomeCtrl.AnyMessageTileTweenPlaying())
			{
				data.isNew = false;
				PlayShowTween();
			}
		}
	}

	public void OnClickSystemMessage()
	{
		AllianceUserData member = AllianceManager.Instance.GetAllianceUserData(data.UDID);
		// Only senders still found in the alliance get the View popup; otherwise the click does
		// nothing.
		if (member != null)
		{
			var buttons = new List<SimplePopupController.NewButtonContext>();
			buttons.Add(CreateViewButtonContext());
			SimplePopupController.Instance.ShowNewContext(GetButtonPosition(), buttons.ToArray());
		}
	}

	/// <summary>
	/// Puts the popup 2.1 world units above the tile, at the x of the first touch or the mouse,
	/// clamped to the range -4 to 4, so a press at world x 6 gives x 4.
	/// </summary>
	protected Vector3 GetButtonPosition()
	{
		Vector3 position = gameObject.transform.position;
		position.y += 0.6f;

		// Move the popup up a bit.
		position.y += 1.5f;

		// Set the popup's x offset based on the player's last click/touch position.
		if (Input.touchCount > 0)
		{
			Camera cam = Camera.main;
			Touch touch = Input.GetTouch(0);
			Vector3 worldPosition = cam.ScreenToWorldPoint(touch.position);
			position.x = worldPosition.x;
		}
		else
		{
			position.x = Camera.main.ScreenToWorldPoint(Input.mousePosition).x;
		}

		// Clamp the popup's position within the bounds of the faction screen.
		if (position.x < -4f)
		{
			position.x = -4f;
		}
		else if (position.x > 4f)
		{
			position.x = 4f;
		}

		return position;
	}

	protected SimplePopupController.NewButtonContext CreateViewButtonContext()
	{
		var viewButtonContext = new SimplePopupController.NewButtonContext();
		viewButtonContext.Title = LORNETIALocalization.Get("!!BUTTON_VIEW");
		viewButtonContext.OnClickCallback = OnPlayerProfileClicked;
		viewButtonContext.BtnColor = SimplePopupController.NewButtonContext.ButtonColor.Green;
		return viewButtonContext;
	}

	private void OnPlayerProfileClicked()
	{
		// The profile opens only when the alliance has a real name, and the last argument is true
		// for request-type messages.
		if (AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())
			FactionPlayerProfileController.OpenPlayerProfile(data.UDID, AllianceManager.Instance.PlayerAlliance, data.type == ChatEntryInfo.EType.Request);
	}

	public void PlayShowTween()
	{
		if (showTween != null) {
			showTween.Play ();
		}
	}

	public void PlayRemoveTween(EventDelegate.Callback onFinished)
	{
		// With no remove tween the callback runs at once, so callers get onFinished even without
		// an animation.
		if (removeTween != null) {
			removeTween.PlayWithCallback (onFinished);
		} else {
			onFinished();
		}
	}

	public bool AnyTweenPlaying()
	{
		return (showTween != null && showTween.AnyTweenPlaying()) || (removeTween != null && removeTween.AnyTweenPlaying());
	}

	protected abstract void PopulateImpl();

	protected abstract void UpdateImpl();
}
