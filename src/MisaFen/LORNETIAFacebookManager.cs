/*
 * Wraps the Facebook SDK for one singleton: it initializes the SDK, logs in, copies the user's
 * profile fields into static fields and loads the profile picture into a local portrait cache.
 * Init calls FB.Init, then InitCallback. If a session already exists, InitCallback fetches the
 * profile before finishing, so waiters keep waiting until GetMyInfoAfterInitCallback runs. Login
 * runs a coroutine that waits for Init, then calls LogInWithReadPermissions. It reports success
 * only after GetMyInfoCallback has filled the profile fields, through facebookinfoonmecallback.
 * Update runs work that other paths only flag: GetMyInfoCallback flags the avatar load, and a
 * Logout from another thread flags the logout.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Threading;
using System.Linq;
using Facebook.Unity;
using JsonFx.Json;
using UnityEngine.Networking;

namespace MisaFen
{
    public class LORNETIAFacebookManager : LORNETIASingleton<LORNETIAFacebookManager>
    {
        public string app_id;
        public string app_secret;

        protected string userID;
        protected string email;

        /// <summary>
        /// Holds one pending login callback. It is invoked at most once and then nulled, so each
        /// login attempt reports a single result.
        /// </summary>
        protected LoginCallback loginCallback;
        /// <summary>
        /// Set true only by a profile fetch without error, and cleared by DoLogout or a failed
        /// login. IsLoggedIn also needs the SDK to agree.
        /// </summary>
        protected bool isLoggedIn;

        // Global info
        protected static int mainThreadId;
        /// <summary>
        /// These profile fields are static and shared by every instance. Each profile response that
        /// comes back as a dictionary overwrites them: missing keys or an error turn them into
        /// empty strings.
        /// </summary>
        protected static string myFacebookUserID;
        protected static string myFacebookEmail;
        protected static string myFacebookName;
        protected static string myFacebookLastName;
        protected static string myFacebookFirstName;
        protected static string myFacebookBirthday;
        protected static string myFacebookGender;
        /// <summary>
        /// Only one profile request callback is kept. A second GetMyInfo before the first reply
        /// replaces it, and both replies then go to the newer callback.
        /// </summary>
        protected static FacebookCallback facebookcallback;

        // For getting app requests
        protected float lastAppRequestUpdateTime;
        /// <summary>
        /// Together with initialized, this forms the init state. While a restored session's profile
        /// is fetched, initialized is false and initializing is true again.
        /// </summary>
        protected bool initializing;
        protected bool initialized;
        protected System.Action initializedCallback;
        protected int loginOrigin;        

        protected System.Action<string, object> getFriendsCallback;

        public class PortraitCacheItem
        {
            public string facebookUserID;
            public Texture portrait;
        }

        /// <summary>
        /// Set by Logout when it is called off the main thread. Update reads it next frame and runs
        /// DoLogout.
        /// </summary>
        protected bool logout;

        /// <summary>
        /// ProfilePictureCallback only appends to this list. GetMyPortrait scans it from the start.
        /// </summary>
        protected List<PortraitCacheItem> portraitCache = new List<PortraitCacheItem>();

        public delegate void FacebookCallback(string error, object obj);
        public delegate void LoadPictureCallback(Texture texture);
        public delegate void LoginCallback(bool success, string err);

        public enum AppRequestActionType
        {
            none,
            send,
            askfor,
            turn
        };

        protected string appRequestActionType;

        public class AppRequestInfo
        {
            public string requestID; // specific to the current user
            public string appName;
            public string appNamespace;
            public string appID;
            public string toID;
            public string toName;
            public string fromID;
            public string fromName;
            public string message;
            public string createdTime;
            public AppRequestActionType actionType;
        }

        public delegate void GetAppRequestsCallback(List<AppRequestInfo> appRequests, object param);

        /// <summary>
        /// Prefixes the SDK user ID, so UserId "123" gives "fb_123". It is null when there is no
        /// current token.
        /// </summary>
        public static string FbIdToken
        {
            get
            {
                if (AccessToken.CurrentAccessToken == null)
                {
                    return null;
                }
                return "fb_" + AccessToken.CurrentAccessToken.UserId;
            }
        }

        public void SetLoginOrigin(int l)
        {
            loginOrigin = l;
        }

        /// <summary>
        /// Awake runs on the main thread, so the ID stored here is the one Logout compares against.
        /// </summary>
        public virtual void Awake()
        {
            base.Awake();
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Only an idle, uninitialized manager starts initialization. Any other call invokes its
        /// callback at once without storing it, even while initialization is still running.
        /// </summary>
        public void Init(System.Action initializedcallback = null)
        {
            if (!initialized && !initializing)
            {
                initializing = true;
                initializedCallback = initializedcallback;
                // If the SDK was already initialized elsewhere, InitCallback runs synchronously
                // inside this call.
                if (!FB.IsInitialized)
                {
                    FB.Init(InitCallback);
                }
                else
                {
                    InitCallback();
                }
            }
            else if (initializedcallback != null)
            {
                initializedcallback();
            }
        }


        /// <summary>
        /// A session restored by the SDK turns the state back to initializing. Anything waiting,
        /// such as LoginCoroutine, then keeps waiting until the profile reply arrives.
        /// </summary>
        private void InitCallback()
        {
            initialized = true;
            initializing = false;

            if (FB.IsLoggedIn)
            {
                this.initialized = false;
                this.initializing = true;
                GetMyInfo(GetMyInfoAfterInitCallback);
            }
            else
            {
                if (initializedCallback != null)
                {
                    initializedCallback();
                }
            }
        }

        /// <summary>
        /// The error is ignored, so initialization counts as finished even when the profile fetch
        /// failed.
        /// </summary>
        public void GetMyInfoAfterInitCallback(string err, object obj)
        {

            this.initialized = true;
            this.initializing = false;

            if (initializedCallback != null)
            {
                initializedCallback();
            }
        }

        // This can return null.
        public virtual string GetURLSchemeSuffix()
        {
            return null;
        }

        // Login to Facebook
        public void Login(int loginorigin, string[] permissions, LoginCallback callback, bool altLogin)
        {
            StartCoroutine(LoginCoroutine(loginorigin, permissions, callback, altLogin));
        }

        /// <summary>
        /// Polls once per frame while initialization runs. The login callback is stored just before
        /// the SDK call and replaces any pending one.
        /// </summary>
        IEnumerator LoginCoroutine(int loginorigin, string[] permissions, LoginCallback callback, bool altLogin)
        {
            loginOrigin = loginorigin;

            if (!initialized && !initializing)
            {
                Init();
            }
            while (initializing)
            {
                yield return null;
            }
            if (initialized)
            {
                loginCallback = callback;
                FB.LogInWithReadPermissions(permissions, FacebookLoginCallback);
            }
        }

        /// <summary>
        /// Clears the pending callback only when it is the same delegate, so another caller's
        /// pending login keeps its callback.
        /// </summary>
        public void RemoveLoginCallback(LoginCallback callback)
        {
            if (this.loginCallback == callback)
            {
                this.loginCallback = null;
            }
        }

        /// <summary>
        /// A successful login is not reported yet. GetMyInfo must first fill the profile fields,
        /// and its reply goes to facebookinfoonmecallback.
        /// </summary>
        private void FacebookLoginCallback(ILoginResult result)
        {
            if (FB.IsLoggedIn)
            {
                GetMyInfo(facebookinfoonmecallback);
            }
            else
            {
                isLoggedIn = false;
                if (loginCallback != null)
                {
                    loginCallback(false, result.Error);
                    loginCallback = null;
                }
            }

        }

        // Logout of Facebook
        public virtual void Logout()
        {
            // FB.LogOut runs only on the main thread. A call from any other thread is deferred to
            // the next Update.
            if ( Thread.CurrentThread.ManagedThreadId == mainThreadId )
            {
                DoLogout();
            }
            else
            {
                logout = true;
            }
        }

        protected virtual void DoLogout()
        {
            FB.LogOut();
            isLoggedIn = false;

        }

        // Gets whether or not the player is logged in or not
        public bool IsLoggedIn()
        {
            return FB.IsLoggedIn && isLoggedIn;
        }

        // Gets the current user's Facebook user ID
        public string GetMyUserID()
        {
            return myFacebookUserID;
        }

        // Get current user email
        public string GetMyEmail()
        {
            return myFacebookEmail;
        }

        // Gets the current user's name
        public string GetMyName()
        {
            return myFacebookName;
        }

        // Gets the current user's last name
        public string GetMyLastName()
        {
            return myFacebookLastName;
        }

        // Gets the current user's first name
        public string GetMyFirstName()
        {
            return myFacebookFirstName;
        }

        // Gets the current user's birthday
        public string GetMyBirthday()
        {
            return myFacebookBirthday;
        }


        // Gets the current user's gender
        public string GetMyGender()
        {
            return myFacebookGender;
        }
     
        // Returns the portrait from the portrait cache. Does not make a WWW call. If it's not in the cache, null is returned.
        public Texture GetMyPortrait()
        {
            // Returns the first match. Because ProfilePictureCallback appends a new entry for each
            // success, that is the oldest texture stored for the current ID.
            foreach (PortraitCacheItem p in portraitCache)
            {
                if (p.facebookUserID == GetMyUserID())
                {
                    return p.portrait;
                }
            }

            return null;
        }

        // Gets the current user's Facebook info
        public void GetMyInfo(FacebookCallback callback)
        {
            // The SDK's reply is routed to GetMyInfoCallback. Birthday is not in the requested
            // field list, so its branch there only fills it if the response carries the key
            // anyway.
            facebookcallback = callback;
            FB.API("me?fields=id,name,email,first_name,last_name,gender", HttpMethod.GET, GetMyInfoCallback);
        }

        private void GetMyInfoCallback(IGraphResult result)
        {
            string error = null;
            object retVal = null;

            // When the SDK reports a transport error, that error is passed on and retVal is null,
            // with no fields updated.
            if (string.IsNullOrEmpty(result.Error))
            {
                // A null dictionary with no transport error becomes the localized invalid-response
                // error.
                IDictionary<string, object> dict = result.ResultDictionary;
                if (dict != null)
                {
                    retVal = dict;

                    // Check to see if there was an error
                    if (dict.ContainsKey("error"))
                    {
                        // The as-cast succeeds only for a Dictionary<string, object>. Any other
                        // shape, or a missing message, ends in the localized unknown-error text.
                        Dictionary<string, object> error_dict = dict["error"] as Dictionary<string, object>;

                        if (error_dict != null)
                        {
                            // Decode the "message" that goes along with the error
                            if (error_dict.ContainsKey("message"))
                            {
                                error = error_dict["message"] as string;
                            }
                        }

                        // Check to see if the error wasn't able to be decoded
                        // and just set it to "some unknown error"
                        if (error == null)
                        {
                            error = LORNETIALocalization.Get("!!FB_UNKNOWN_ERROR");
                        }
                    }

                    // Try to get the ID of the player from the response
                    if (error == null)
                    {
                        if (dict.ContainsKey("id"))
                        {
                            myFacebookUserID = dict["id"].ToString();
                        }
                        else
                        {
                            error = "response did not contain ID";
                        }
                    }

                    // Each field takes its value only when there is no error and the key exists,
                    // and otherwise becomes empty. For a reply of {id:"5", name:"Ann"}, the ID is
                    // "5", the name is "Ann" and the other four fields are empty.
                    if (error == null && dict.ContainsKey("email"))
                    {
                        myFacebookEmail = dict["email"].ToString();
                    }
                    else
                    {
                        myFacebookEmail = string.Empty;
                    }

                    if (error == null && dict.ContainsKey("name"))
                    {
                        myFacebookName = dict["name"].ToString();
                    }
                    else
                    {
                        myFacebookName = string.Empty;
                    }

                    if (error == null && dict.ContainsKey("last_name"))
                    {
                        myFacebookLastName = dict["last_name"].ToString();
                    }
                    else
                    {
                        myFacebookLastName = string.Empty;
                    }

                    if (error == null && dict.ContainsKey("first_name"))
                    {
                        myFacebookFirstName = dict["first_name"].ToString();
                    }
                    else
                    {
                        myFacebookFirstName = string.Empty;
                    }

                    if (error == null && dict.ContainsKey("birthday"))
                    {
                        myFacebookBirthday = dict["birthday"].ToString();
                    }
                    else
                    {
                        myFacebookBirthday = string.Empty;
                    }

                    if (error == null && dict.ContainsKey("gender"))
                    {
                        myFacebookGender = dict["gender"].ToString();
                    }
                    else
                    {
                        myFacebookGender = string.Empty;
                    }


                    // This is set whenever a dictionary came back, even one that carried an error.
                    // Update acts on it next frame, and FB_LoadProfileAvatar checks the SDK login
                    // state itself.
                    loadProfileAvatar = true;
                }
                else
                {
                    error = LORNETIALocalization.Get("!!FB_GET_INVALID_RESPONSE");
                }
            }
            else
            {
                error = result.Error;
            }

            // A failed fetch never clears isLoggedIn, so an earlier successful state survives it.
            if (error == null)
            {
                isLoggedIn = true;
            }

            // The callback runs on every reply. retVal is the raw dictionary whenever one existed,
            // even alongside an error, and null otherwise.
            if (facebookcallback != null)
            {
                facebookcallback(error, retVal);
            }
        }

        /// <summary>
        /// Turns the profile fetch's error into a success flag: a null error means success. It then
        /// clears the callback so it fires only once per login.
        /// </summary>
        public void facebookinfoonmecallback(string err, object obj)
        {
            if (loginCallback != null)
            {
                loginCallback(err == null, err);
                loginCallback = null;
            }
        }


        /// <summary>
        /// Defers the avatar request to Update rather than starting it inside the SDK's callback.
        /// </summary>
        bool loadProfileAvatar = false;
        /// <summary>
        /// Reset to 0 before each avatar load. ProfilePictureCallback counts its retries against
        /// it.
        /// </summary>
        int profilePictureRetries = 0;
        private void FB_LoadProfileAvatar()
        {
            if (!FB.IsLoggedIn) return;

            profilePictureRetries = 0;
            // Requests a 128 by 128 picture of the logged-in user.
            this.LoadPicture(FBUtil.GetPictureURL("me", 128, 128), ProfilePictureCallback);
        }

        /// <summary>
        /// A null texture triggers an immediate retry, at most as many times as the front end's
        /// downloads retry. Every success appends a new cache entry, even if one already exists for
        /// this user.
        /// </summary>
        private void ProfilePictureCallback(Texture texture)
        {
            if (texture == null)
            {
                if (profilePictureRetries++ < KFFWWWManager.MAX_WWW_RETRIES_FRONTEND)
                    this.LoadPicture(FBUtil.GetPictureURL("me", 128, 128), ProfilePictureCallback);
                return;
            }

            PortraitCacheItem p = new PortraitCacheItem();
            p.facebookUserID = this.GetMyUserID();
            p.portrait = texture;
            this.portraitCache.Add(p);
        }

        /// <summary>
        /// Waits for KFFWWWManager's download coroutine, hands the texture to the callback (null
        /// when there is no info), and only then destroys the request.
        /// </summary>
        IEnumerator LoadPictureEnumerator(string url, LoadPictureCallback callback)
        {
            KFFWWWManager.WWWInfo info = KFFWWWManager.Instance.newWWW(url);

            yield return KFFWWWManager.Instance.StartCoroutine(KFFWWWManager.Instance.WaitForWWWCoroutine(info));

            callback((info!=null)?info.texture:null);

            KFFWWWManager.Instance.DestroyWWW(info);

            yield break;
        }

        // Loads the picture from the specified URL.
        public void LoadPicture(string url, LoadPictureCallback callback)
        {
            FB.API(url, HttpMethod.GET, result =>
            {
                if (result.Error != null)
                {
                    FBUtil.LogError(result.Error);
                    return;
                }

                string picturePath = FBUtil.DeserializePictureURLObject(result.ResultDictionary);
                StartCoroutine(LoadPictureEnumerator(picturePath, callback));
            });   
        }

        /// <summary>
        /// Gender is matched without regard to case: "male" gives M, "female" gives F, any other
        /// non-empty text gives O, and null or empty gives U. The birthday is read with
        /// DateTime.Parse under the current culture, and text it cannot parse throws
        /// FormatException. An empty birthday leaves year, month and day at 0; for example,
        /// "03/15/1990" under en-US gives 1990, 3 and 15.
        /// </summary>
        public void TrackFacebookConnect(string firstname, string lastname, string genderStr, string id, string email, string birthdayStr)
        {
            LORNETIAAnalyticsManager.Gender gender = LORNETIAAnalyticsManager.Gender.U;
            if (!string.IsNullOrEmpty(genderStr))
            {
                string genderLower = genderStr.ToLower();

                if (genderLower == "male")
                {
                    gender = LORNETIAAnalyticsManager.Gender.M;
                }
                else if (genderLower == "female")
                {
                    gender = LORNETIAAnalyticsManager.Gender.F;
                }
                else
                {
                    gender = LORNETIAAnalyticsManager.Gender.O;
                }
            }

            int year = 0;
            int month = 0;
            int day = 0;
            if (!string.IsNullOrEmpty(birthdayStr))
            {
                System.DateTime bd = System.DateTime.Parse(birthdayStr);
                year = bd.Year;
                month = bd.Month;
                day = bd.Day;
            }

            LORNETIAAnalyticsManager.Instance.TrackConnect(LORNETIAAnalyticsManager.ConnectionType.Facebook, firstname, lastname, gender, year, month, day, id, email);
        }

        /// <summary>
        /// Needs a current access token, or this throws NullReferenceException.
        /// </summary>
        public string GetAccessToken()
        {
            return AccessToken.CurrentAccessToken.TokenString;
        }

        /// <summary>
        /// Goes through Logout, so the same main-thread deferral applies.
        /// </summary>
        public void Reset()
        {
            Logout();
        }

        // Update is called once per frame
        public void Update()
        {
            if (loadProfileAvatar)
            {
                FB_LoadProfileAvatar();
                loadProfileAvatar = false;
            }

            if (logout)
            {
                logout = false;
                DoLogout();
            }
        }

        // Brings up the app request dialog
        public virtual void ShowAppRequestsDialog(string title, string message, string action_type = null, 
            string object_id = null, string to_id = null, string suggestions = null)
        {
        }

        public void GetAppRequests(GetAppRequestsCallback cb, object param = null)
        {
            if (cb != null)
            {
                cb.Invoke(null, param);
            }
        }

        /// <summary>
        /// Returns null both for a missing key and for a key whose stored value is null.
        /// </summary>
        private object GetValueFromDict(Dictionary<string, object> dict, string key)
        {
            return dict.ContainsKey(key) ? dict[key] : null;            
        }

        public void DeleteAppRequest(string requestID, Action<bool> cb = null)
        {
         
        }

        /// <summary>
        /// Treats the whole input as a query string, with no '?' stripping. "a=1&amp;b=2" gives
        /// {a:"1", b:"2"}, but "x?a=1" gives the key "x?a". A piece without '=' is skipped, "k=v=w"
        /// keeps only "v", and a repeated key keeps its last value. Null or empty input returns
        /// null, not an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> ParseFacebookDialogURL(string url)
        {
            Dictionary<string, string> dict = null;

            if (!string.IsNullOrEmpty(url))
            {
                // The whole string is treated as the query string.
                string[] arr = new string[] { string.Empty, url };

                // Create the dictionary
                dict = new Dictionary<string, string>();

                if (arr != null && arr.Length >= 2)
                {
                    // Split out the parameters
                    arr = arr[1].Split(new char[] { '&' });

                    // Go through all of the parameters and put them in the dictionary
                    foreach (string s in arr)
                    {
                        string[] arr2 = s.Split(new char[] { '=' });
                        if (arr2.Length >= 2)
                        {
                            string key = WWW.UnEscapeURL(arr2[0]);
                            string value = WWW.UnEscapeURL(arr2[1]);
                            dict[key] = value;
                        }
                    }
                }

                // Returns the dictionary
            }

            return dict;
        }
    }
}
