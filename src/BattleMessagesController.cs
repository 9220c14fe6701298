/*
 * Plays battle banners and damage feedback through tween controllers assigned in the inspector.
 * Extra turn, reshuffle, submission break, wild card and partner save all reuse one general
 * banner: each looks up a localized string and passes it to ShowGeneralBanner with show and hide
 * both set, so the combined show-and-hide tween plays. A private flag makes the
 * opponent-taking-turn banner alternate between showing and hiding, and the new-opponent banner
 * can chain into showing it. Damage feedback projects a wrestler's bone position onto the particle
 * canvas, spawns a number label there, then plays a sound and a VFX.
 */
using MisaFen;
using TMPro;
using UnityEngine;

public class BattleMessagesController : Singleton<BattleMessagesController>
{
	public UITweenController BannerPowerMoveShow;

	public UITweenController BannerPowerMoveHide;

	public UITweenController SpecialPlayerSwitch;

	public UITweenController ExtraTurn;

	public UITweenController Reshuffle;

	public UITweenController SubmissionShow;

	public UITweenController SpecialNewOpp;

	public UITweenController SubmissionBreak;

	public UITweenController WildCard;

	public UITweenController OppTakingTurnShow;

	public UITweenController OppTakingTurnHide;

	public UITweenController Pinned;

	public UITweenController PartnerSave;

	public UITweenController Eliminated;

	public UITweenController GeneralBannerShow;

	public UITweenController GeneralBannerHide;

	public UITweenController GeneralBannerShowAndHide;

	public TMPro.LORNETIATextMeshProUGUI PowerMoveText;

	public TMPro.LORNETIATextMeshProUGUI NewGuyText;

	public TMPro.LORNETIATextMeshProUGUI EliminatedText;

	public TMPro.LORNETIATextMeshProUGUI SubmissionBreakText;

	public TMPro.LORNETIATextMeshProUGUI GeneralMessageText;

	public GameObject OppTurnBanner;

	private bool isShowingOpponentTakingTurn;

	/// <summary>
	/// A null message leaves the previous text in place. Show and hide together pick the combined
	/// tween, and with both false nothing plays.
	/// </summary>
	public void ShowGeneralBanner(bool show, bool hide, string message = null)
	{
		if (GeneralMessageText != null && message != null)
		{
			GeneralMessageText.text = message;
		}
		if (show && hide)
		{
			GeneralBannerShowAndHide.Play();
		}
		else if (show)
		{
			GeneralBannerShow.Play();
		}
		else if (hide)
		{
			GeneralBannerHide.Play();
		}
	}

	public void ShowBannerPowerMove(bool hide = false)
	{
		if (BannerPowerMoveShow != null)
		{
			if (hide)
			{
				// With hide set, the hide tween starts only when the show tween finishes, through
				// its callback.
				BannerPowerMoveShow.PlayWithCallback(HideBannerPowerMove);
			}
			else
			{
				BannerPowerMoveShow.Play();
			}
		}
	}

	public void HideBannerPowerMove()
	{
		if (BannerPowerMoveHide != null)
		{
			BannerPowerMoveHide.Play();
		}
	}

	public void PlayPlayerSwitch()
	{
		if (SpecialPlayerSwitch != null)
		{
			SpecialPlayerSwitch.Play();
		}
	}

	public void PlayExtraTurn()
	{
		string message = LORNETIALocalization.Get("!!BATTLEMESSAGE_EXTRATURN");
		ShowGeneralBanner(true, true, message);
	}

	/// <summary>
	/// Returns the same combined banner tween that PlayExtraTurn plays, so a caller can wait on it.
	/// The result is null when it is unassigned.
	/// </summary>
	public UITweenController GetExtraTurnTween()
	{
		if (GeneralBannerShowAndHide != null)
		{
			return GeneralBannerShowAndHide;
		}
		return null;
	}

	public void PlayReshuffle()
	{
		string message = LORNETIALocalization.Get("!!BATTLEMESSAGE_RESHUFFLE");
		ShowGeneralBanner(true, true, message);
	}

	public void ShowSubmission()
	{
		if (SubmissionShow != null)
		{
			SubmissionShow.Play();
		}
	}

	public void ShowNewOpponent(PlayerState player = null)
	{
		// A null player leaves the text unchanged but still reaches the chained branch below.
		if (player != null && NewGuyText != null)
		{
			string arg = ((player.Type != PlayerType.User) ? "!!BATTLEMESSAGE_NEWOPPONENT" : "!!BATTLEMESSAGE_NEWPLAYER");
			NewGuyText.text = LORNETIALocalization.Get(arg);
		}
		if (SpecialNewOpp != null)
		{
			// Only a User player gets a plain play. For any other player, or for null,
			// NewOpponentCallback shows the opponent-taking-turn banner when this tween ends.
			if (player != null && player.Type == PlayerType.User)
			{
				SpecialNewOpp.Play();
			}
			else
			{
				SpecialNewOpp.PlayWithCallback(NewOpponentCallback);
			}
		}
	}

	public void ShowSubmissionBreak(bool _escaped = true)
	{
		string message = string.Empty;
		// _escaped true selects the escape message and false selects the survive message.
		message = ((!_escaped) ? LORNETIALocalization.Get("!!BATTLEMESSAGE_SUBMISSIONSURVIVE") : LORNETIALocalization.Get("!!BATTLEMESSAGE_SUBMISSIONESCAPE"));
		ShowGeneralBanner(true, true, message);
	}

	public void ShowEliminated(PlayerState _eliminated = null)
	{
		if (_eliminated != null && EliminatedText != null)
		{
			EliminatedText.text = LORNETIALocalization.Get("!!BATTLE_ELIMINATED");
		}
		// Unity's bool conversion of an Object is false when it is null or destroyed.
		if ((bool)Eliminated)
		{
			Eliminated.Play();
		}
	}

	public void PlayWildCard()
	{
		string message = LORNETIALocalization.Get("!!BATTLEMESSAGE_WILDCARD");
		ShowGeneralBanner(true, true, message);
	}

	public UITweenController GetWildCardTween()
	{
		if (GeneralBannerShowAndHide != null)
		{
			return GeneralBannerShowAndHide;
		}
		return null;
	}

	private void NewOpponentCallback()
	{
		ShowOpponentTakingTurn();
	}

	/// <summary>
	/// The flag is set before playing, so a second call while showing does not replay the banner.
	/// When the tween does not play, because the banner is already showing or no tween is assigned,
	/// the callback runs at once so a waiting caller still continues. The flag stays set even
	/// without a tween, so a later hide clears it.
	/// </summary>
	public void ShowOpponentTakingTurn(EventDelegate.Callback callback = null)
	{
		if (!isShowingOpponentTakingTurn)
		{
			isShowingOpponentTakingTurn = true;
			if (OppTakingTurnShow != null)
			{
				OppTakingTurnShow.PlayWithCallback(callback);
				return;
			}
		}
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// This mirrors ShowOpponentTakingTurn: it acts only while the flag is set, and otherwise
	/// invokes the callback directly.
	/// </summary>
	public void HideOpponentTakingTurn(EventDelegate.Callback callback = null)
	{
		if (isShowingOpponentTakingTurn)
		{
			isShowingOpponentTakingTurn = false;
			if (OppTakingTurnHide != null)
			{
				OppTakingTurnHide.PlayWithCallback(callback);
				return;
			}
		}
		if (callback != null)
		{
			callback();
		}
	}

	public void PlayPinned()
	{
		if (Pinned != null)
		{
			Pinned.Play();
		}
	}

	public void PlayPartnerSave()
	{
		string message = LORNETIALocalization.Get("!!BATTLEMESSAGE_KICKOUT");
		ShowGeneralBanner(true, true, message);
	}

	public void SetPowerMoveText(string moveText)
	{
		if (PowerMoveText != null)
		{
			PowerMoveText.text = moveText;
		}
	}

	public void ShowOpponentTurnBanner(bool show)
	{
		if (OppTurnBanner != null)
		{
			OppTurnBanner.SetActive(show);
		}
	}

	public void PlayDamageVFXSpecial(PlayerState _target, int _damageShow)
	{
		// The method skips a null target, zero damage, or a target whose HP is zero or less.
		if (_target != null && _damageShow != 0 && _target.HP > 0)
		{
			// Wrestlers is indexed by the target's type value. The effect anchors on the child
			// named Puppet_Spine2 and falls back to the model's root transform.
			WrestlerModel wrestlerModel = Singleton<WrestlerFightController>.Instance.Wrestlers[_target.Type.IntValue];
			GameObject spineBone = wrestlerModel.gameObject.FindInChildren("Puppet_Spine2");
			Transform vfxTransform = ((spineBone == null) ? null : spineBone.transform);
			if (vfxTransform == null)
			{
				vfxTransform = wrestlerModel.transform;
			}
			SpawnDamageLabel(vfxTransform.gameObject, _damageShow);
			// Type value 0 plays generic sound 17, and any other value plays 23.
			if (_target.Type.IntValue == 0)
			{
				PlayIndexedGenericSound(17);
			}
			else
			{
				PlayIndexedGenericSound(23);
			}
			Singleton<VFXManager>.Instance.PlayVFX((int)_target.Type, vfxTransform.position, vfxTransform.rotation);
		}
	}

	public void SpawnDamageLabel(GameObject obj, int damage_value)
	{
		Vector3 labelPosition = obj.transform.position;
		Camera sourceCamera = LORNETIAUtils.FindCameraForLayer(obj.layer);
		Camera canvasCamera = LORNETIAUtils.FindCameraForLayer(Singleton<ParticleCanvasController>.Instance.gameObject.layer);
		// The object's layer and the particle canvas's layer can be drawn by different cameras. In
		// that case the position passes through screen space into the canvas camera's world space.
		if (sourceCamera != canvasCamera)
		{
			labelPosition = sourceCamera.WorldToScreenPoint(labelPosition);
			labelPosition = canvasCamera.ScreenToWorldPoint(labelPosition);
		}
		// The clamp works in canvas world space. For example, a projected point at (300, 50) ends
		// up at (120, 100).
		labelPosition.y = Mathf.Clamp(labelPosition.y, 100f, 200f);
		labelPosition.x = Mathf.Clamp(labelPosition.x, -120f, 120f);
		Transform spawnPoint = Singleton<ParticleCanvasController>.Instance.VFXSpawnPoint;
		GameObject labelPrefab = Singleton<VFXManager>.Instance.GetBoostLevelDamageLabel();
		GameObject label = spawnPoint.transform.InstantiateAsChild(labelPrefab);
		label.transform.position = labelPosition;
		TMPro.LORNETIATextMeshProUGUI damageText = label.GetComponentInChildren<TMPro.LORNETIATextMeshProUGUI>();
		if (damageText != null)
		{
			damageText.text = damage_value.ToString();
			// The text is always set, but it is shown only for positive damage.
			damageText.gameObject.SetActive(damage_value > 0);
		}
	}

	public void PlayIndexedGenericSound(int index)
	{
		Singleton<LORNETIASoundPlayer>.Instance.PlayIndexedGenericSound(index);
	}
}
