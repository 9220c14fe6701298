/*
 * Runs the settings popup. Start loads the saved SFX and music levels into the mixer, the sliders
 * and the fields. A dirty flag lets PlayerPrefs be written only when a level changed, and the save
 * happens on hide: PopRoutine, CloseScreen and OnClickBack all go through MenuHideFunc. While its
 * root is active and the session is ready, Update polls Facebook and Google Play sign-in state and
 * refreshes the matching buttons. Several buttons hide the More menu through PlayHideTween and
 * queue another front-end screen once that hide finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using MisaFen;
using TMPro;

public class MoreMenuController : PopupContentScreen
{

    /// <summary>
    /// Start replaces this with the downloader's mixer when asset bundles are in use, so the
    /// serialized reference applies only otherwise.
    /// </summary>
    public AudioMixer masterMixer;
    /// <summary>
    /// Linear levels in 0..1 kept in step with the sliders; SaveVolumeSettings writes these fields,
    /// not the slider values.
    /// </summary>
    public float SFXVolume;
    public float MusicVolume;

    public LORNETIATextMeshProUGUI UserId;
    public LORNETIATextMeshProUGUI UserName;

    public Button facebookLoginButton;
    public Button facebookLogoutButton;
    public Button googlePlayLoginButton;
    public Button switchLanguageButton;
    public Button powerOptionButton;

    public GameObject helpNotificationCountBadge;
    public LORNETIATextMeshProUGUI helpNotificationCountBadgeLabel;

    /// <summary>
    /// Shown only while at least one entry of the player's DisableWarnings array is true;
    /// OnEnableWarningsClick hides it again.
    /// </summary>
    public GameObject showWarningButtonObj;

    /// <summary>
    /// When assigned and inactive in the hierarchy, Update returns at once, so nothing is polled
    /// while the menu is hidden.
    /// </summary>
    public GameObject root;

    [SerializeField]
    private LORNETIATextMeshProUGUI mVersionNo;

    [SerializeField]
    private Slider mSliderMusic;
    [SerializeField]
    private Slider mSliderSFX;

    [SerializeField]
    private LORNETIATextMeshProUGUI mGP_Button;

    /// <summary>
    /// Dirty flag set by either volume setter and cleared on each show and after each save; it
    /// gates the PlayerPrefs write.
    /// </summary>
    private bool bVolumeUpdated = false;

    /// <summary>
    /// Uninitialized never equals a polled status, so the first Update that gets past the early
    /// returns always refreshes the Facebook buttons.
    /// </summary>
    private FacebookLoginStatus facebookLoginStatus = FacebookLoginStatus.Uninitialized;
    /// <summary>
    /// Makes Update copy the ID and name into the labels once, on the first frame the session is
    /// ready.
    /// </summary>
    private bool mNameSet = false;

    public override void Setup()
    {
        base.Setup();
    }

    /// <summary>
    /// MenuShowFunc runs before the base push, so the badge, the warning button and the user labels
    /// are current when the popup appears.
    /// </summary>
    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        MenuShowFunc();
        SetTitle("!!SETTINGS_TITLE");

        return base.PushRoutine(info);
    }
    
    /// <summary>
    /// Pending volume changes are saved before handing off to the base pop.
    /// </summary>
    public override IEnumerator PopRoutine()
    {
        MenuHideFunc();
        return base.PopRoutine();
    }

    /// <summary>
    /// Realtime of the last help-count refresh; -1 means none yet and forces the next
    /// UpdateHelpNotificationCount to record a refresh.
    /// </summary>
    private float lastHelpNotificationCountUpdate = -1;

    private string PRIVACY_URL = "http://www.studio.example/privacypolicy/";
    private string TOS_URL = "http://www.studio.example/terms-of-use/";
    /// <summary>
    /// Slider bounds are set before any value is assigned, so the levels pushed through the setters
    /// land in 0..1.
    /// </summary>
    void Start ()
    {
        if (Application.isPlaying && LORNETIAResourceManager.Instance.IsUsingAssetBundles())
        {
            masterMixer = WPAssetBundleDownloader.Instance.masterMixer;
        }

        string versionNumber = LORNETIAAndroidPlugin.GetManifestVersionName();
        string versionCode = LORNETIAAndroidPlugin.GetManifestVersionCode().ToString();

        UpdateGooglePlayButton();

        //Helpshift setting on Start instead of Awake, so that player info is read properly
        Helpshift.HelpshiftSdk helpshift = Helpshift.HelpshiftSdk.getInstance();

        helpshift.install("YOUR_HELPSHIFT_API_KEY", "YOUR_HELPSHIFT_DOMAIN", "YOUR_HELPSHIFT_APP_ID");

        mSliderMusic.minValue = 0.0f;
        mSliderSFX.minValue = 0.0f;
        mSliderMusic.maxValue = 1.0f;
        mSliderSFX.maxValue = 1.0f;

        mVersionNo.text = versionCode + "." + versionNumber;

        // A missing key means no level was ever saved, so full volume (1) is applied; the setter
        // also marks it dirty, so it is written on the next hide.
        if (!PlayerPrefs.HasKey("SFX_Volume"))
        {
            SetSfxVolume(1.0f);
            mSliderSFX.value = 1f;
        }
        else
        {
            float value = PlayerPrefs.GetFloat("SFX_Volume");
            this.SetSfxVolume(value);
        }

        if (!PlayerPrefs.HasKey("Music_Volume"))
        {
            SetMusicVolume(1.0f);
            mSliderMusic.value = 1f;
        }
        else
        {
            float value = PlayerPrefs.GetFloat("Music_Volume");
            this.SetMusicVolume(value);
        }

        //Toggle New Option Button(Language and Power Up)
        switchLanguageButton.gameObject.SetActive(UIManager.Instance.NewOptions);
        powerOptionButton.gameObject.SetActive(UIManager.Instance.NewOptions);
    }
    
    /// <summary>
    /// Hides the Google Play button when the service is unavailable; otherwise its label switches
    /// between sign-in and sign-out text by the current state. It runs from Start and from every
    /// Update pass that gets past the early returns.
    /// </summary>
    private void UpdateGooglePlayButton()
    {
        bool gpAvailable = WPGameCenterManager.Instance.IsGameCenterAvailable();
        bool signedIn = WPGameCenterManager.Instance.IsSignedIn(false);

        googlePlayLoginButton.gameObject.SetActive(gpAvailable);
        if (gpAvailable)
        {
            if (signedIn)
                mGP_Button.text = LORNETIALocalization.Get("!!GOOGLE_PLAY_SIGNOUT");
            else
                mGP_Button.text = LORNETIALocalization.Get("!!GOOGLE_PLAY");
        }
    }

    /// <summary>
    /// The level goes through LinearToDecibel before being written to the mixer's sfxVol parameter,
    /// while the field and slider keep the linear value.
    /// </summary>
    public void SetSfxVolume(float sfxLvl)
    {
        float db = (LORNETIAMusicController.LinearToDecibel(sfxLvl));
        this.masterMixer.SetFloat("sfxVol", db);
        this.mSliderSFX.value = this.SFXVolume = sfxLvl;
        bVolumeUpdated = true;
    }

    /// <summary>
    /// Unlike SFX, the music level is applied through the music controller instead of the mixer
    /// directly.
    /// </summary>
    public void SetMusicVolume(float musicLvl)
    {
        LORNETIAMusicController.Instance.SetMusicVolume(musicLvl);
        this.MusicVolume = musicLvl;
        this.mSliderMusic.value = musicLvl;
        bVolumeUpdated = true;
    }

	/// <summary>
	/// Only saves the volumes; it does not close the screen.
	/// </summary>
	public void OnClickBack()
    {
       this.MenuHideFunc();
    }

    /// <summary>
    /// Saves before the base close. Any later save finds the dirty flag already cleared and writes
    /// nothing.
    /// </summary>
    public override void CloseScreen()
    {
        this.MenuHideFunc();
        base.CloseScreen();
    }

    /// <summary>
    /// Clears the dirty flag, so a save on hide reflects only setter calls made after this point.
    /// </summary>
    public void MenuShowFunc()
    {
        bVolumeUpdated = false;

        // Resetting to -1 makes the following UpdateHelpNotificationCount refresh immediately
        // instead of waiting out the 60-second interval; the badge is zeroed just before.
        lastHelpNotificationCountUpdate = -1;

        SetHelpNotificationCount(0);
        UpdateHelpNotificationCount();

        showWarningButtonObj.SetActive(false);
        // A single disabled warning is enough to show the re-enable button; the loop stops at the
        // first true entry.
        foreach (bool disabled in PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings)
        {
            if (disabled)
            {
                showWarningButtonObj.SetActive(true);
                break;
            }
        }

        UpdateUserInfo();
    }

    public void MenuHideFunc()
    {
        SaveVolumeSettings();
    }

    /// <summary>
    /// Writes both levels together and flushes with PlayerPrefs.Save only when something changed,
    /// then clears the flag so repeat calls do nothing.
    /// </summary>
    private void SaveVolumeSettings()
    {
        if (bVolumeUpdated == true)
        {
            bVolumeUpdated = false;
            PlayerPrefs.SetFloat("SFX_Volume", SFXVolume);
            PlayerPrefs.SetFloat("Music_Volume", MusicVolume);
            PlayerPrefs.Save();
        }
    }

    private void UpdateUserInfo()
    {

        UserId.text = PlayerInfoScript.Instance.SaveData.PlayerData.ID;
        UserName.text = PlayerInfoScript.Instance.SaveData.PlayerData.Name;
    }

    /// <summary>
    /// Nothing below runs while the root is hidden or the session is not ready, so the labels,
    /// Facebook buttons and Google Play button keep their last state until both conditions hold.
    /// </summary>
    void Update()
    {
        if (root != null && !root.activeInHierarchy) return;

        if (!SessionManager.Instance.IsReady())
            return;

        if (!mNameSet)
        {
            UserId.text = PlayerInfoScript.Instance.SaveData.PlayerData.ID;
            UserName.text = PlayerInfoScript.Instance.SaveData.PlayerData.Name;
            mNameSet = true;
        }

        // Check if the Facebook login button needs to disable/re-enable
        FacebookLoginStatus status = (WPFacebookManager.Instance.IsLoggedIn() ?
            FacebookLoginStatus.LoggedIn : FacebookLoginStatus.NotLoggedIn);

        // Buttons change only when the polled state differs from the cached one; for example,
        // after a logout the next frame sees NotLoggedIn and swaps the buttons once.
        if (facebookLoginStatus != status)
        {
            facebookLoginStatus = status;
            UpdateFacebookLoginButton();
        }

        // Check for notifications of untread help notifications.
        UpdateHelpNotificationCount();

        UpdateGooglePlayButton();
    }

    // Update the login/logout button based on the current Facebook access token.
    private void UpdateFacebookLoginButton()
    {
        if (facebookLoginButton != null) facebookLoginButton.gameObject.SetActive(facebookLoginStatus == FacebookLoginStatus.NotLoggedIn);
        if (facebookLogoutButton != null) facebookLogoutButton.gameObject.SetActive(facebookLoginStatus == FacebookLoginStatus.LoggedIn);

        // Both buttons take their interactable state from MiscParams.AllowFacebookConnect,
        // whichever one is shown.
        facebookLoginButton.interactable = facebookLogoutButton.interactable = MiscParams.AllowFacebookConnect;

    }

    /// <summary>
    /// Every click clears the saved decline preference, whichever way the toggle goes. The button
    /// label is refreshed on a later Update, not here.
    /// </summary>
    public void OnGPLoginClicked()
    {
        PlayerPrefs.DeleteKey("DeclineGooglePlaySignIn");
        if (!WPGameCenterManager.Instance.IsSignedIn(false))
        {
            LORNETIAGameCenterManager.Instance.SignIn();
        }
        else
        {
            LORNETIAGameCenterManager.Instance.SignOut();
        }
    }

    public void OnFacebookLoginButtonClicked()
    {
        WPFacebookManager.Instance.Link();
    }

    public void OnBlockedUsersClicked()
    {
        PlayHideTween(() =>
        {
            var info = new UIScreen.ScreenInfo();
            info.Add("MenuType", MenuType.Blocked_Users);
            UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_blocked_user"), info);
        });
    }

    private void FacebookLoginPopupCallback(int result)
    {
    }

    /// <summary>
    /// Returns when not logged in. Otherwise it shows a yes/no prompt whose yes calls
    /// OnLogoutConfirmed; no cancel callback is passed.
    /// </summary>
    public void OnFacebookLogoutButtonClicked()
    {
        if (!WPFacebookManager.Instance.IsLoggedIn()) return;

        string title = LORNETIALocalization.Get("!!FB_SETTINGS_LOGOUT");
        string message = LORNETIALocalization.Get("!!FB_SETTINGS_LOGOUT_DESC");

        string okButtonText = LORNETIALocalization.Get("!!YES");
        string cancelButtonText = LORNETIALocalization.Get("!!NO");

        SimplePopupController.Instance.ShowPrompt(title, message, OnLogoutConfirmed, null, okButtonText, cancelButtonText);
    }

    private void OnLogoutConfirmed()
    {
        // Login is checked again because the state can change while the prompt is open. The
        // save-data flag is cleared and saved only inside Unlink's callback.
        if (WPFacebookManager.Instance.IsLoggedIn())
        {
            WPFacebookManager.Instance.Unlink(() =>
            {
                PlayerInfoScript.Instance.SaveData.PlayerData.UsingFacebook = false;
                PlayerInfoScript.Instance.SaveWP();
            });
        }

        // Rely on the update loop to notice that access token has been revoked.
    }

    /// <summary>
    /// Runs onFinish after the More menu base finishes hiding, or at once when no base is found, so
    /// the queued push happens in both cases.
    /// </summary>
    private void PlayHideTween(EventDelegate.Callback onFinish)
    {
        var menuBase = BottomMenuController.Instance.GetMenuBase(MenuType.More);
        if (menuBase != null)
        {
            menuBase.HideWithCallback(onFinish);
        }
        else
        {
            onFinish();
        }
    }

    /// <summary>
    /// Ignored while any tutorial state is active. A negative DailyRewardNotificationProgress also
    /// skips the push, while 0 or more opens the daily reward screen.
    /// </summary>
    public void OnClickDailyReward()
    {
        if (PlayerInfoScript.Instance.StateData.ActiveTutorialState != null)
        {
            return;
        }

        int notificationCount = PlayerInfoScript.Instance.SaveData.PlayerData.DailyRewardNotificationProgress;
        if (notificationCount >= 0)
        {
            PlayHideTween(() =>
            {
                UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_daily_reward"));
            });
        }        
    }

    public void OnCreditsButtonClicked()
    {
        PlayHideTween(() =>
        {
            UIManager.Instance.QueuePush("frontEnd_credits");
        });
    }

    public void OnPowerOptionButtonClicked()
    {
        PlayHideTween(() =>
        {
            UIManager.Instance.QueuePush("frontEnd_powerOptions");
        });
    }

    public void OnLanguageButtonClicked()
    {
        PlayHideTween(() =>
        {
            UIManager.Instance.QueuePush("frontEnd_switchLanguage");
        });
    }

    public void OnHelpButtonClicked()
    {
        // Does nothing in the editor. Outside it, the FAQ view receives the player ID, the name
        // and the segmentation labels as custom metadata nested under hs-custom-metadata.
        if (Application.isEditor) return;

        Helpshift.HelpshiftSdk helpshift = Helpshift.HelpshiftSdk.getInstance();
        string userId = PlayerInfoScript.Instance.SaveData.PlayerData.ID;
        string userName = PlayerInfoScript.Instance.SaveData.PlayerData.Name;

        Dictionary<string, object> metadata = new Dictionary<string, object>();
        metadata.Add("UserID", userId);
        metadata.Add("UserName", userName);
        metadata.Add("hs-tags", GameSegmentationManager.Instance.CSLabels);

        Dictionary<string, object> config = new Dictionary<string, object>();
        config.Add("hs-custom-metadata", metadata);

        helpshift.showFAQs(config);
    }

    public void OnHelpNotificationCountReceived(int count)
    {
        SetHelpNotificationCount(count);
    }

    /// <summary>
    /// The badge shows only for a positive count; for 0 or a negative count it is hidden and the
    /// label keeps its old text. Either object may be unassigned.
    /// </summary>
    private void SetHelpNotificationCount(int count)
    {
        if (helpNotificationCountBadge != null)
        {
            bool displayCount = (count > 0);
            helpNotificationCountBadge.SetActive(displayCount);

            if (displayCount && helpNotificationCountBadgeLabel != null)
            {
                helpNotificationCountBadgeLabel.text = count.ToString();
            }
        }
    }

    /// <summary>
    /// Only records the refresh time, on the first call after a reset (-1) or once at least 60
    /// realtime seconds have passed. For example, with the last refresh at 100 s, a call at 159.9 s
    /// does nothing and a call at 160 s records 160.
    /// </summary>
    private void UpdateHelpNotificationCount()
    {
        bool doUpdateCount = lastHelpNotificationCountUpdate < 0 || (Time.realtimeSinceStartup - lastHelpNotificationCountUpdate >= 60);

        if (doUpdateCount)
        {
            lastHelpNotificationCountUpdate = Time.realtimeSinceStartup;
        }
    }

    public void OnAchievementButtonClicked()
    {
        WPGameCenterManager.Instance.ShowAchievementsUI();
    }

    public void OnPrivacyPolicyClick()
    {
        // The link opens only for a non-empty string.
        if (PRIVACY_URL != string.Empty)
        {
            Application.OpenURL(PRIVACY_URL);
        }
    }

    public void OnTOSClick()
    {
        if (TOS_URL != string.Empty)
        {
            Application.OpenURL(TOS_URL);
        }
    }

    /// <summary>
    /// Sets every DisableWarnings entry to false, shows a confirmation message, and hides the
    /// button that MenuShowFunc showed for any true entry.
    /// </summary>
    public void OnEnableWarningsClick()
    {
        for (int i = 0; i < PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings.Length; i++)
        {
            PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings[i] = false;
        }

        SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!SHOW_WARNINGS_TITLE"), LORNETIALocalization.Get("!!SHOW_WARNINGS_MESSAGE"));

        showWarningButtonObj.SetActive(false);
    }

    public void OnClickNotifications()
    {
        UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_notifications"));
    }

    /// <summary>
    /// Uninitialized is used only as the starting cache value, so the first poll registers as a
    /// change.
    /// </summary>
    private enum FacebookLoginStatus
    {
        Uninitialized = -1,
        NotLoggedIn = 0,
        LoggedIn = 1
    };
}
