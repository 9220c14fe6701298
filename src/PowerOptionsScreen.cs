/*
 * A popup screen for two power options, a lower frame rate and a forced low-end quality mode, each
 * stored as a 0/1 int in PlayerPrefs. PushRoutine loads the saved values into the toggles.
 * OnClickOK applies the frame rate at once, then compares the saved low-end flag with its toggle.
 * Switching low-end on or off asks for confirmation and, if accepted, saves the flag, sets
 * KFFLODManager.forceLowEndDevice and reloads the game; with no change the screen simply closes.
 */
using System.Collections;
using MisaFen;
using UnityEngine;
using UnityEngine.UI;

public class PowerOptionsScreen : PopupContentScreen
{
  [SerializeField]
  [Header("Power Option")]
  private Toggle TglForceLowFPS;
  [SerializeField]
  private Toggle TglForceLowrez;

  public const int LOW_FPS = 30;
  public const int HIGH_FPS = 60;

  public bool isForceLowFPS
  {
    // A missing key reads as 0, so both options start off.
    get { return PlayerPrefs.GetInt("forceLowFPS") == 1; }
    set { PlayerPrefs.SetInt("forceLowFPS", !value ? 0 : 1); }
  }

  public bool isForceLowEndDevice
  {
    get { return PlayerPrefs.GetInt("forceLowEndDevice") == 1; }
    set { PlayerPrefs.SetInt("forceLowEndDevice", !value ? 0 : 1); }
  }

  public override void Setup()
  {
  }

  public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
  {
    SetTitle("!!POWER_SETTINGS", false, -1f);
    TglForceLowFPS.isOn = this.isForceLowFPS;
    TglForceLowrez.isOn = this.isForceLowEndDevice;
    yield return base.PushRoutine(info);
  }

  public void OnClickOK()
  {
    if (this.TglForceLowFPS.isOn == true)
    {
      Application.targetFrameRate = LOW_FPS;
      this.isForceLowFPS = true;
    }
    else
    {
      Application.targetFrameRate = HIGH_FPS;
      this.isForceLowFPS = false;
    }

    // This is read before anything is saved, so the branches can tell an off-to-on or on-to-off
    // switch from no change.
    bool previous = this.isForceLowEndDevice;

    if (previous == false && TglForceLowrez.isOn == true)
    {
      string title = LORNETIALocalization.Get("!!POWER_RELOAD_GAME");
      string prompt = LORNETIALocalization.Get("!!POWER_QUALITY_LOW_PROMPT");

      Singleton<SimplePopupController>.Instance.ShowPrompt(title, prompt, ApplyForceLowCallback, OnClickClose, SimplePopupController.PopupPriority.Normal);
    }
    else if (previous == true && TglForceLowrez.isOn == false)
    {
      // On a device already detected as low-end, the saved flag stays on and ResetForceLow flips
      // the toggle back before closing, with no reload.
      if (KFFLODManager.IsDeviceLowEnd() == true)
      {
        string title = LORNETIALocalization.Get("!!POWER_NO_EFFECT");
        string body = LORNETIALocalization.Get("!!POWER_NO_EFFECT_PROMPT");

        Singleton<SimplePopupController>.Instance.ShowMessage(title, body, ResetForceLow, SimplePopupController.PopupPriority.Normal, false);
      }
      else
      {
        string title = LORNETIALocalization.Get("!!POWER_RELOAD_GAME");
        string prompt = LORNETIALocalization.Get("!!POWER_QUALITY_HI_PROMPT");

        Singleton<SimplePopupController>.Instance.ShowPrompt(title, prompt, RestoreFromForceLowCallback, OnClickClose, SimplePopupController.PopupPriority.Normal);
      }
    }
    else
    {
      this.CloseScreen();
    }
  }

  private void ResetForceLow()
  {
    TglForceLowrez.isOn = false;

    this.CloseScreen();
  }

    public void ApplyForceLowCallback()
  {
    // The flag is saved and KFFLODManager is set before ReloadGame is called.
    this.isForceLowEndDevice = true;

    KFFLODManager.forceLowEndDevice = true;

    Singleton<SessionManager>.Instance.theSession.ReloadGame();

    this.CloseScreen();
  }

  public void RestoreFromForceLowCallback()
  {
    this.isForceLowEndDevice = false;

    KFFLODManager.forceLowEndDevice = false;
    Singleton<SessionManager>.Instance.theSession.ReloadGame();

    this.CloseScreen();
  }

  public void OnClickClose()
  {
    this.CloseScreen();
  }

}
