/*
 * Connects the player's game account to Facebook and disconnects it again. Link logs in with
 * PERMISSIONS and, on success, asks the game server through CheckAuth whether that Facebook
 * identity is already known. A new identity is attached with AuthFacebook, one belonging to
 * another player opens a prompt to load that account or overwrite it, and one matching the current
 * player leads to nothing further. Unlink logs out locally and, when a server session exists, asks
 * the server to disconnect, running the caller's callback when that request returns. Init runs a
 * startup coroutine that waits for the platform ID, logs in, and ends the Facebook session when
 * the server session was not authenticated through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using MisaFen;

#pragma warning disable 108 // Hiding inherited member warnings

public class WPFacebookManager : LORNETIAFacebookManager
{
    /// <summary>
    /// Permissions requested by Link and passed unchanged to the base Login.
    /// </summary>
    readonly string[] PERMISSIONS = { "email", "public_profile", "user_friends"};
    /// <summary>
    /// Holds Unlink's callback across the asynchronous disconnect; a second Unlink before the reply
    /// replaces the first, and the field is cleared after it runs.
    /// </summary>
    System.Action unlinkCallback;
    
    public WPFacebookManager()
    {
    }
    
    public static new WPFacebookManager Instance
    {
            get {
            // Yields null when the registered Facebook singleton is not this subclass, because of
            // the as cast.
            return (MisaFen.LORNETIASingleton<MisaFen.LORNETIAFacebookManager>.Instance as WPFacebookManager);
        }
    }
    
    public override string GetURLSchemeSuffix() {
        return null;
    }
    
    //////////////////////////
    // Link/Unlink Callback //
    //////////////////////////
    
    public void Unlink(System.Action callback)
    {
        // Captured before Logout; this copy, not any later value of the field, is sent with the
        // disconnect request.
        string tmpToken = LORNETIAFacebookManager.FbIdToken;
        this.Logout();
        if (Singleton<SessionManager>.Instance.IsLoggedIn()) {
            this.unlinkCallback = callback;
            Singleton<SessionManager>.Instance.theSession.Auth.DisconnectAuthFacebook(Singleton<SessionManager>.Instance.theSession, tmpToken, new TFServer.JsonResponseHandler(this.DisconnectAuthFacebookCallback));
        }
        else {
            // With no server session there is nothing to disconnect, so the callback runs at once,
            // synchronously.
            callback();
        }
    }
    
    private void DisconnectAuthFacebookCallback(Dictionary<string, object> dict, HttpStatusCode status)
    {
        // Runs whatever the status; the response dictionary and HTTP status are not examined.
        MisaFen.Singleton<MisaFen.MainThread>.Instance.Call(delegate {
            this.unlinkCallback();
            this.unlinkCallback = null;
        });
    }
    
    public void Link()
    {
        this.Login(0, this.PERMISSIONS, new MisaFen.LORNETIAFacebookManager.LoginCallback(this.LoginCallback), false);
    }
    
    private void LoginCallback(bool success, string err)
    {
        // A failed login ends here with no message and no further callback.
        if (success) {
            MisaFen.Singleton<MisaFen.MainThread>.Instance.Call(delegate {
                this.TrackFacebookConnect(this.GetMyFirstName(), this.GetMyLastName(), this.GetMyGender(), this.GetMyUserID(), this.GetMyEmail(), this.GetMyBirthday());
                // Profile fields are tracked first; then the server is asked whether this Facebook
                // token already maps to an account, with the answer going to
                // LoginCheckAuthCallback.
                Singleton<SessionManager>.Instance.theSession.Server.CheckAuth(MisaFen.LORNETIAFacebookManager.FbIdToken, SQServer.LoginType.FACEBOOK, new TFServer.JsonResponseHandler(this.LoginCheckAuthCallback));
            });
        }
    }
    
    public void LoginCheckAuthCallback(Dictionary<string, object> dict, HttpStatusCode status)
    {
        // Replies without a data object, or without is_new inside it, end with no action.
        if (!dict.ContainsKey("data")) {
            return;
        }
        Dictionary<string, object> data = (Dictionary<string, object>)dict["data"];
        if (data.ContainsKey("is_new")) {
            // is_new false means the identity is already bound to an account, and comparing its
            // user_id with the current playerId chooses the branch; e.g. equal ids post an empty
            // action, different ids show the load/override prompt.
            if (!Convert.ToBoolean(data["is_new"])) {
                string userId = (string)data["user_id"];
                if (Singleton<SessionManager>.Instance.theSession.ThePlayer.playerId == userId) {
                    MisaFen.Singleton<MisaFen.MainThread>.Instance.Call(delegate {
                    });
                }
                else {
                    MisaFen.Singleton<MisaFen.MainThread>.Instance.Call(delegate {
                        this.ShowPromptDialog();
                    });
                }
            }
            else {
                MisaFen.Singleton<MisaFen.MainThread>.Instance.Call(delegate {
                    this.AuthFacebook();
                });
            }
        }
    }
    
    private void ShowPromptDialog()
    {
        string title = LORNETIALocalization.Get("!!FB_SETTINGS_LINKED");
        string message = LORNETIALocalization.Get("!!FB_SETTINGS_LINKED_DESC");
        string button1_text = LORNETIALocalization.Get("!!LOAD_DATA");
        string button2_text = LORNETIALocalization.Get("!!OVERRIDE_DATA");
        // Button 1 switches to the linked account and button 2 overwrites it from this device.
        // Logout is passed as the final callback, so that path ends the Facebook session.
        Singleton<SimplePopupController>.Instance.ShowPrompt(
            title,
            message,
			new SimplePopupController.PopupButtonCallback(OnConfirmLoadLinkedAccount),
			new SimplePopupController.PopupButtonCallback(OnConfirmOverrideLinkedAccount),
			button1_text,
			button2_text,
			SimplePopupController.PopupPriority.Normal,
			true,
			new SimplePopupController.PopupButtonCallback(Logout)
        );
    }
    
    private void AuthFacebook()
    {
        // The reply's contents are ignored; only its arrival triggers AuthFacebookCallback on the
        // main thread.
        Singleton<SessionManager>.Instance.theSession.Auth.AuthFacebook(Singleton<SessionManager>.Instance.theSession, MisaFen.LORNETIAFacebookManager.FbIdToken, delegate(Dictionary<string, object> dict, HttpStatusCode status) {
         	MisaFen.Singleton<MisaFen.MainThread>.Instance.Call(new System.Action(this.AuthFacebookCallback));   // Need to wrap callbacks in MainThread.Call() so we don't get "can't call from a non-main thread" errors
        });
    }
    
    private void AuthFacebookCallback()
    {
    }
    
    private void OnConfirmLoadLinkedAccount()
    {
        // Clears device analytics properties, flags an analytics repopulate and generates a new
        // local player name before the session reloads the game.
        WPAnalyticsManager.Instance.ClearDevicePropertiesForUser();
        PlayerInfoScript.SaveAnalyticsRepopulate(true);
        PlayerInfoScript.GenerateNewPlayerName();
        Singleton<SessionManager>.Instance.theSession.ReloadGame();
    }
    
    private void OnConfirmOverrideLinkedAccount()
    {
        // Asks the server to remap the Facebook token onto the current player; the reply's
        // contents are not examined.
        Singleton<SessionManager>.Instance.theSession.Auth.RemapAuthFacebook(Singleton<SessionManager>.Instance.theSession, MisaFen.LORNETIAFacebookManager.FbIdToken, delegate(Dictionary<string, object> dict, HttpStatusCode status) {
            MisaFen.Singleton<MisaFen.MainThread>.Instance.Call(new System.Action(this.RemapAuthFacebookCallback));   // Need to wrap callbacks in MainThread.Call() so we don't get "can't call from a non-main thread" errors
        });
    }
    
    private void RemapAuthFacebookCallback()
    {
    }
    
    public void Init()
    {
        this.Init(new System.Action(this.InitCallback));
    }
    
    private void InitCallback()
    {
        // The startup work is started as a coroutine through MainThread, so its frame-by-frame
        // waits run there.
        MisaFen.Singleton<MisaFen.MainThread>.Instance.CallCoroutine(this.InitCallbackImpl);
    }
    
    private IEnumerator InitCallbackImpl()
    {
        // A player name starting with fb_ is replaced with a freshly generated one before login.
        if (Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PlayerName.StartsWith("fb_")) {
            PlayerInfoScript.GenerateNewPlayerName();
        }
        // Polls once per frame; DoLogin runs only after the platform ID is ready.
        while (!Singleton<PlayerInfoScript>.Instance.IsStartupPlatformIDReady) {
            yield return null;
        }
        Singleton<PlayerInfoScript>.Instance.DoLogin();
        if (this.IsLoggedIn()) {
            // With Facebook logged in, waits for the server session, then logs Facebook out if
            // that session's authMethod is anything other than fb.
            while (!Singleton<SessionManager>.Instance.IsLoggedIn()) {
                yield return null;
            }
            if (Singleton<SessionManager>.Instance.theSession.authMethod != "fb") {
                this.Logout();
            }
        }
    }
}
