/*
 * Wraps Google Play Games sign-in on Android behind a singleton that reports each attempt's
 * outcome through OnLoginResponse. SignIn sets the in-progress flag and then either answers at
 * once (already signed in, service unavailable, or previously declined) or calls authenticate.
 * When it calls authenticate, the result arrives later through the GPGManager events hooked in
 * OnEnable and goes through UserAuthenticatedCallback to callOnLoginResponse. That single exit
 * clears the flag, so IsSigningIn is true only between SignIn and its response. A failure with no
 * listener stores the DeclineGooglePlaySignIn key, and after that SignIn stops prompting.
 */
using System;
using UnityEngine;
using Prime31;
using MisaFen;

#pragma warning disable 108 // Hiding inherited member warnings

public class LORNETIAGameCenterManager : LORNETIASingleton<LORNETIAGameCenterManager>
{
    /// <summary>
    /// True from SignIn until callOnLoginResponse runs; exposed read-only through IsSigningIn.
    /// </summary>
    bool _PlatformSigningIn;
    
    public LORNETIAGameCenterManager()
    {
    }
    
    public bool IsSigningIn
    {
            get {
            return this._PlatformSigningIn;
        }
    }
    
    public event System.Action<bool> OnLoginResponse;

    /// <summary>
    /// Single exit for every sign-in result: it clears the in-progress flag, then raises
    /// OnLoginResponse. Only when nobody is subscribed is a failure remembered as a decline, so
    /// later SignIn calls skip authenticate; with a listener attached, the decline key is left
    /// alone.
    /// </summary>
    private void callOnLoginResponse(bool success)
    {
        this._PlatformSigningIn = false;
        if ((object)this.OnLoginResponse != null) {
            this.OnLoginResponse(success);
        }
        else {
            if (!success && !PlayerPrefs.HasKey("DeclineGooglePlaySignIn")) {
                PlayerPrefs.SetInt("DeclineGooglePlaySignIn", 1);
            }
        }
    }
    
    // Awake is called when the script instance is being loaded.
    public virtual void Awake()
    {
    }
    
    // Use this for initialization
    public virtual void Start()
    {
        PlayGameServices.enableDebugLog(true);
    }
    
    public void Init()
    {
        this.SignIn();
    }
    
    public void SignIn()
    {
        this._PlatformSigningIn = true;
        // For an instance of this base class IsGameCenterAvailable returns false, so every call
        // lands on the failure branch; subclasses override it to reach the service.
        if ((Application.platform == RuntimePlatform.Android) && (this.IsGameCenterAvailable() == true)) {
            if (PlayGameServices.isSignedIn() == true) {
                this.callOnLoginResponse(true);
            }
            else {
                // A stored decline suppresses the prompt. authenticate does not answer here: its
                // result comes back through AuthenticationSucceeded or AuthenticationFailed, and
                // the flag stays set until then.
                if (!PlayerPrefs.HasKey("DeclineGooglePlaySignIn")) {
                    PlayGameServices.authenticate();
                }
                else {
                    this.callOnLoginResponse(false);
                }
            }
        }
        else {
            this.callOnLoginResponse(false);
        }
    }

    // Prime31 Callbacks
    private void AuthenticationSucceeded(string param)
    {
        this.UserAuthenticatedCallback(true);
    }
    
    private void AuthenticationFailed(string param)
    {
        this.UserAuthenticatedCallback(false);
    }
    
    /// <summary>
    /// Virtual hook between the service events and callOnLoginResponse, letting subclasses act on
    /// the result before listeners hear it.
    /// </summary>
    protected virtual void UserAuthenticatedCallback(bool success)
    {
        this.callOnLoginResponse(success);
    }
    
    public virtual bool SignOut()
    {
        RuntimePlatform currPlatform = Application.platform;
        switch (currPlatform) {
            case RuntimePlatform.Android: {
                // Signs out only on Android while signed in; every other case returns false so
                // callers know nothing changed.
                if (this.IsSignedIn(false) == true) {
                    PlayGameServices.signOut();
                    return true;
                }
                break;
            }
        }
        return (false);
    }
    
    public virtual void OnEnable()
    {
        // Handlers are attached only while the component is enabled; OnDisable removes the same
        // method pairs, so a disabled manager stops receiving results.
        GPGManager.authenticationSucceededEvent += new System.Action<string>(this.AuthenticationSucceeded);
        GPGManager.authenticationFailedEvent += new System.Action<string>(this.AuthenticationFailed);
    }
    
    public virtual void OnDisable()
    {
        GPGManager.authenticationSucceededEvent -= new System.Action<string>(this.AuthenticationSucceeded);
        GPGManager.authenticationFailedEvent -= new System.Action<string>(this.AuthenticationFailed);
    }
    
    public virtual bool IsGameCenterAvailable()
    {
        return (false);
    }
    
    public bool IsSignedIn(bool checkJailBreak = false)
    {
        return PlayGameServices.isSignedIn();
    }
    
    public string GetPlatformID()
    {
        // Signed-out players yield an empty string rather than null.
        if (this.IsSignedIn(false) == true) {
            GPGPlayerInfo playerInfo = PlayGameServices.getLocalPlayerInfo();
            return playerInfo.playerId;
        }
        return string.Empty;
    }
    
    public string GetAlias()
    {
        if (this.IsSignedIn(false) == true) {
            GPGPlayerInfo playerInfo = PlayGameServices.getLocalPlayerInfo();
            return playerInfo.name;
        }
        return string.Empty;
    }
}
