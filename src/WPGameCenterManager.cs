/*
 * Extends the Google Play sign-in singleton so the service is available, remembers whether the
 * player uses it, and keeps the server informed of the platform ID. Start keeps one instance alive
 * across scenes and seeds UsingGooglePlay to 1. One frame later it calls Init (which signs in)
 * only while that preference is positive, then launches a 30-second polling loop. Each
 * authentication result rewrites UsingGooglePlay and a successful SignOut sets it to 0, so after a
 * failure or sign-out the next launch does not sign in automatically. ShowAchievementsUI signs in
 * on demand through a one-shot OnLoginResponse handler before opening achievements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using Prime31;
using MisaFen;

#pragma warning disable 108 // Hiding inherited member warnings

public class WPGameCenterManager : LORNETIAGameCenterManager
{
    /// <summary>
    /// Handle of the polling loop; checked so the loop is started at most once per instance.
    /// </summary>
    Coroutine cPlatformSignInCheck;

    public WPGameCenterManager()
    {
    }

    public static new WPGameCenterManager Instance {
        get {
            return LORNETIASingleton<LORNETIAGameCenterManager>.Instance as WPGameCenterManager;
        }
    }

    // Awake is called when the script instance is being loaded.
    public override void Awake()
    {
        base.Awake();
    }
    
    // Use this for initialization
    public override void Start()
    {
        // A duplicate destroys its own GameObject and skips all setup, leaving the existing
        // instance as the only one.
        var gkms = FindObjectsOfType(typeof(WPGameCenterManager));
        if (gkms.Length > 1)
        {
            Destroy(gameObject);
        }
        else
        {
            // make sure we set the default value so we have something to read in the future
            if (!PlayerPrefs.HasKey("UsingGooglePlay")) {
                PlayerPrefs.SetInt("UsingGooglePlay", 1);
            }
            DontDestroyOnLoad(gameObject);
            base.Start();
            // Init is deferred to InitCoroutine, which waits one frame first.
            StartCoroutine(InitCoroutine());
        }
    }
    
    public override void OnEnable()
    {    
        base.OnEnable();
    }
    
    public override void OnDisable()
    {
        base.OnDisable(); 
    }
    
    protected override void UserAuthenticatedCallback(bool success)
    {
        // Success stores 1 and failure 0, saved immediately, before the base notifies listeners.
        if (success) {
            PlayerPrefs.SetInt("UsingGooglePlay", 1);
        }
        else {
            PlayerPrefs.SetInt("UsingGooglePlay", 0);
        }
        PlayerPrefs.Save();
        
        base.UserAuthenticatedCallback(success);
    }
    
    private IEnumerator InitCoroutine()
    {
        yield return null;
        int usingGooglePlay = 1; // default to true if not set
        if (PlayerPrefs.HasKey("UsingGooglePlay")) {
            usingGooglePlay = PlayerPrefs.GetInt("UsingGooglePlay");
        }
        // A value of 0 means the last attempt failed or the player signed out, so no automatic
        // sign-in happens; the polling loop starts either way.
        if (usingGooglePlay > 0) {
            Init();
        }
        if(cPlatformSignInCheck == null) {
            cPlatformSignInCheck = StartCoroutine(CheckPlatformSignIn_Process());
        }
    }
    
    public override bool IsGameCenterAvailable()
    {
        // Returning true lets the base SignIn reach the service on Android.
        return (true);
    }
    
    public override bool SignOut()
    {
        // The preference changes only when the base actually signed out, which happens on Android
        // while signed in.
        if (base.SignOut())
        {
            PlayerPrefs.SetInt("UsingGooglePlay", 0);
            PlayerPrefs.Save();
            return true;
        }
        return false;
    }

    public void ShowAchievementsUI()
    {
        if (IsSignedIn(false) == true) {
            PlayGameServices.showAchievements();
        }
        else {
            // On iPhone no sign-in is attempted; the player only sees the not-logged-in message.
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                ShowNotLoggedInPrompt();
            }
            else {
                // Removing before adding keeps exactly one subscription even after repeated
                // presses, so achievements open once per result.
                this.OnLoginResponse -= this.OnSignInShowAchievements;
                this.OnLoginResponse += this.OnSignInShowAchievements;
                Singleton<ICWaitIndicator>.Instance.Show();
                SignIn();
            }
        }
    }
    
    private void OnSignInShowAchievements(bool success)
    {
        // Unsubscribes itself first so later sign-ins do not reopen achievements. Because a
        // listener was attached, callOnLoginResponse skipped its decline bookkeeping, so a failure
        // here records the decline through ShowNotLoggedInPrompt instead.
        OnLoginResponse -= OnSignInShowAchievements;
        Singleton<ICWaitIndicator>.Instance.Hide();
        if (success) {
            PlayGameServices.showAchievements();
        }
        else {
            ShowNotLoggedInPrompt();
        }
    }
    
    private IEnumerator CheckPlatformSignIn_Process()
    {
        // Waits for the session manager before the first check, then checks every 30 seconds
        // without end.
        while (!Singleton<SessionManager>.Instance.IsReady())
        {
            yield return null;
        }
        
        while(true)
        {
            yield return new WaitForSeconds(30);
            string pid = GetPlatformID();
        
            string device_id = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PlayerName;
            // Reporting happens only when splitting the stored player name on '-' gives one part;
            // e.g. "abc" passes and "a-b" is skipped.
            string[] ids = device_id.Split('-');
            if (ids.Length == 1)
            {
                // Each platform reports only when its stored ID differs from the current one, and
                // it stores the new value only after an OK reply, so a failed report is retried on
                // the next tick. A signed-out player yields an empty pid, which is reported too
                // when the stored ID differs; the other platform's stored ID is sent unchanged.
                if (Application.platform == RuntimePlatform.IPhonePlayer && Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GC_ID != pid)
                {
                    TFServer.JsonResponseHandler reportIDCallback = delegate(Dictionary<string, object> data, HttpStatusCode status) {
                        if (status == HttpStatusCode.OK) {
                            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GC_ID = pid;
                        }
                    };
                    Singleton<SessionManager>.Instance.theSession.Server.ReportPlatformID(device_id, pid, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GPS_ID, reportIDCallback);
                }
                if (Application.platform == RuntimePlatform.Android && Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GPS_ID != pid)
                {
                    TFServer.JsonResponseHandler reportIDCallback = delegate(Dictionary<string, object> data, HttpStatusCode status) {
                        if (status == HttpStatusCode.OK) {
                            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GPS_ID = pid;
                        }
                    };
                    Singleton<SessionManager>.Instance.theSession.Server.ReportPlatformID(device_id, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GC_ID, pid, reportIDCallback);
                }
            }
        }
    }
    
    private void ShowNotLoggedInPrompt()
    {
        string title = LORNETIALocalization.Get("!!ACHIEVEMENTS_NOT_LOGGED_IN_TITLE");
        string message = LORNETIALocalization.Get("!!ACHIEVEMENTS_NOT_LOGGED_IN_BODY");
        // The platform name fills argument 0 in both the title and body strings.
        string platform = LORNETIALocalization.Get(Application.platform == RuntimePlatform.IPhonePlayer ? "!!GAME_CENTER" : "!!GOOGLE_PLAY");
        title = string.Format(title, platform);
        message = string.Format(message, platform);
        Singleton<SimplePopupController>.Instance.ShowMessage(title, message, false);

        // Records a decline so later SignIn calls on Android skip the authenticate prompt.
        if(!PlayerPrefs.HasKey("DeclineGooglePlaySignIn")) {
            PlayerPrefs.SetInt("DeclineGooglePlaySignIn", 1);
        }
        
    }
}
