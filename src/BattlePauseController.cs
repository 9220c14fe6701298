/*
 * Runs the in-battle pause menu. Its popup frame is created once the frame prefab is available,
 * its music and SFX volume levels persist in PlayerPrefs, and its quit prompts end the match.
 * Showing the menu registers OnClicResume with the back-button manager and starts a real-time
 * timer. Resuming hides the frame, saves changed volumes, reports the paused seconds to analytics
 * and unregisters the back call. popupData holds the open quit prompt, so no second prompt opens
 * until it is cleared.
 */
using System.Collections;
using MisaFen;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class BattlePauseController : Singleton<BattlePauseController>
{
	public PopupFrameController popupFrame;

	public GameObject frameRoot;

	public GameObject contentRoot;

	public GameObject PauseMenu;

	public AudioMixer masterMixer;

	public float SFXVolume;

	public float MusicVolume;

	public Slider mSliderMusic;

	public Slider mSliderSFX;

	private SimplePopupController.PopupData popupData;

	private bool bVolumeUpdated;

	private float pauseStartTime;

	public bool PauseMenuOpen => PauseMenu.activeInHierarchy;

	private void Start()
	{
		PauseMenu.SetActive(true);
		StartCoroutine(DelayCreatingPopupFrame());
		// In asset-bundle builds the mixer comes from the bundle downloader instead of the
		// inspector field.
		if (Application.isPlaying && LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles())
		{
			masterMixer = LORNETIASingleton<WPAssetBundleDownloader>.Instance.masterMixer;
		}
		// The sliders span 0 to 1, the same linear level stored in PlayerPrefs.
		mSliderMusic.minValue = 0f;
		mSliderSFX.minValue = 0f;
		mSliderMusic.maxValue = 1f;
		mSliderSFX.maxValue = 1f;
		// A missing key defaults to full volume. Both setters set bVolumeUpdated, so the first
		// resume writes these levels back even when they are unchanged.
		if (!PlayerPrefs.HasKey("SFX_Volume"))
		{
			SetSfxVolume(1f);
			mSliderSFX.value = 1f;
		}
		else
		{
			float sfxLvl = PlayerPrefs.GetFloat("SFX_Volume");
			SetSfxVolume(sfxLvl);
		}
		if (!PlayerPrefs.HasKey("Music_Volume"))
		{
			SetMusicVolume(1f);
			mSliderMusic.value = 1f;
		}
		else
		{
			float musicLvl = PlayerPrefs.GetFloat("Music_Volume");
			SetMusicVolume(musicLvl);
		}
	}

	/// <summary>
	/// Removing the back call here keeps the manager from holding a callback to a destroyed menu.
	/// HasInstance is checked first.
	/// </summary>
	protected override void OnDestroy()
	{
		if (Singleton<BackButtonManager>.HasInstance)
		{
			Singleton<BackButtonManager>.Instance.RemoveBackCall(OnClicResume);
		}
		base.OnDestroy();
	}

	private IEnumerator DelayCreatingPopupFrame()
	{
		// This polls once per frame until the prefab is loaded. popupFrame stays null until then.
		while ((Object)(object)UIPrefabs.GetPrefab("frontEnd_popupFrame") == null)
		{
			yield return null;
		}
		popupFrame = PopupFrameController.CreatePopupFrame(frameRoot, contentRoot, "!!PAUSE_PAUSED", false, "frontEnd_popupFrame", null, 400f);
		popupFrame.ChangeTitleText("!!PAUSE_PAUSED");
		popupFrame.name = "BattlePause_ppf";
	}

	public void SetSfxVolume(float sfxLvl)
	{
		// The linear level becomes decibels for the mixer's sfxVol parameter, while music goes
		// through the music controller instead.
		float decibels = LORNETIAMusicController.LinearToDecibel(sfxLvl);
		masterMixer.SetFloat("sfxVol", decibels);
		SFXVolume = (mSliderSFX.value = sfxLvl);
		bVolumeUpdated = true;
	}

	public void SetMusicVolume(float musicLvl)
	{
		Singleton<LORNETIAMusicController>.Instance.SetMusicVolume(musicLvl);
		MusicVolume = (mSliderMusic.value = musicLvl);
		bVolumeUpdated = true;
	}

	public void OnClickQuitBattle()
	{
		// An open quit prompt blocks another one.
		if (popupData != null)
		{
			return;
		}
		if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			string title = LORNETIALocalization.Get("!!GIVE_UP_TITLE");
			string body = LORNETIALocalization.Get("!!GIVE_UP_PROMPT2");
			popupData = Singleton<SimplePopupController>.Instance.ShowPrompt(title, body, OnClickStay, OnClickGiveUpPVP, LORNETIALocalization.Get("!!BUTTON_STAY"), LORNETIALocalization.Get("!!BUTTON_GIVE_UP"));
		}
		else
		{
			string title2 = LORNETIALocalization.Get("!!GIVE_UP_TITLE");
			string body2 = LORNETIALocalization.Get("!!GIVE_UP_PROMPT1");
			popupData = Singleton<SimplePopupController>.Instance.ShowPrompt(title2, body2, OnClickStay, OnClickExit, LORNETIALocalization.Get("!!BUTTON_STAY"), LORNETIALocalization.Get("!!BUTTON_GIVE_UP"));
		}
		// The HUD is given the prompt so it can close it if the match ends while the prompt is
		// open.
		Singleton<BattleHudController>.Instance.ClosePopupWhenMatchOver(popupData);
	}

	private void OnClickStay()
	{
		popupData = null;
	}

	public void OnClicResume()
	{
		// Clicks are ignored while the hide tween runs, so a repeated click or back press neither
		// restarts it nor reports the pause twice.
		if (popupFrame.hidePopupTween.AnyTweenPlaying())
		{
			return;
		}
		if (bVolumeUpdated)
		{
			PlayerPrefs.SetFloat("SFX_Volume", SFXVolume);
			PlayerPrefs.SetFloat("Music_Volume", MusicVolume);
			PlayerPrefs.Save();
			bVolumeUpdated = false;
		}
		popupFrame.hidePopupTween.Play();
		StopPauseTimer();
	}

	private void OnClickGiveUpPVP()
	{
		popupData = null;
		popupFrame.hidePopupTween.Play();
		StopPauseTimer();
		// In the give-up path the game state is set to P1Defeated before the user players are
		// eliminated.
		Singleton<WPGame>.Instance.SetGameState(GameState.P1Defeated);
		if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.PVPMain);
		}
		foreach (PlayerState userPlayer in Singleton<WPGame>.Instance.UserPlayers)
		{
			userPlayer.Eliminate();
		}
	}

	public void OnClickExit()
	{
		popupData = null;
		// Exit records a quit outcome with no resurrection, eliminates the user players, then
		// closes the menu through the normal resume path.
		Singleton<WPGame>.Instance.DontResurrect(WPGame.OutcomeTrigger.quit);
		Singleton<WPGame>.Instance.Show3DScene(true);
		foreach (PlayerState userPlayer in Singleton<WPGame>.Instance.UserPlayers)
		{
			userPlayer.Eliminate();
		}
		OnClicResume();
	}

	public bool IsShowing()
	{
		// Without a frame panel the menu reports that it is not showing.
		if ((Object)(object)popupFrame.framePanel == null)
		{
			return false;
		}
		return popupFrame.framePanel.activeInHierarchy;
	}

	public void ShowPauseMenu()
	{
		ResurrectionPopup resurrectionPopup = Singleton<UIManager>.Instance.TryGetScreen<ResurrectionPopup>();
		// The menu does not open while a resurrection popup is open or while the match-over pause
		// lock is set.
		if ((!((Object)(object)resurrectionPopup != null) || !resurrectionPopup.ResurrectionPopupOpen) && !Singleton<WPGame>.Instance.matchOverPauseLock)
		{
			Singleton<BackButtonManager>.Instance.AddBackCall(OnClicResume);
			popupFrame.showPopupTween.Play();
			StartPauseTimer();
		}
	}

	public void HidePauseMenu()
	{
		if (PauseMenuOpen)
		{
			OnClicResume();
			// This also closes whatever simple popup is active, such as a quit prompt.
			if (Singleton<SimplePopupController>.Instance.IsActive)
			{
				Singleton<SimplePopupController>.Instance.OnClickClose();
			}
		}
	}

	public void DestroyPauseMenu()
	{
		// Removing the prompt first keeps it from outliving the destroyed menu.
		if (popupData != null)
		{
			Singleton<SimplePopupController>.Instance.RemovePopup(popupData);
			popupData = null;
		}
		Object.Destroy(this.gameObject);
	}

	public void ClosePauseMenu()
	{
		if (popupData != null)
		{
			Singleton<SimplePopupController>.Instance.RemovePopup(popupData);
			popupData = null;
		}
		if (PauseMenuOpen)
		{
			OnClicResume();
		}
	}

	private void StartPauseTimer()
	{
		// Time.realtimeSinceStartup keeps advancing when timeScale is zero, so pause time is
		// counted in real seconds.
		pauseStartTime = Time.realtimeSinceStartup;
	}

	private void StopPauseTimer()
	{
		// For example, pausing at 100.0 and resuming at 112.5 reports 12.5 seconds. Removing the
		// back call here undoes the AddBackCall in ShowPauseMenu.
		float pausedTime = Time.realtimeSinceStartup - pauseStartTime;
		WPAnalyticsManager.Instance.AddBattlePauseTime(pausedTime);
		if (Singleton<BackButtonManager>.HasInstance)
		{
			Singleton<BackButtonManager>.Instance.RemoveBackCall(OnClicResume);
		}
	}
}
