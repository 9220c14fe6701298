using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using MiniJSON;
using LeanplumSDK;
using System.Collections.Generic;
using System.Security.Cryptography;
using MisaFen;

internal class LORNETIALeanplumVariableCache : LORNETIASingleton<LORNETIALeanplumVariableCache>
{
    // Flag to determine if Leanplum is in Production or Development mode
    private bool _isProductionMode = false;
    // The user ID to pass to Leanplum's remote variable API
    private string _userId;
    // The device ID to pass to Leanplum's remote variable API
    private string _deviceId;

    // Cache of the remote variables
    private Dictionary<string, LORNETIASegmentationVariable> _variableCache 
        = new Dictionary<string, LORNETIASegmentationVariable>();
    
    // Default Leanplum app ID
    private string _AppID = "YOUR_LEANPLUM_APP_ID";
    // Default Leanplum production key
    private string _ProductionKey = "YOUR_LEANPLUM_PRODUCTION_KEY";
    // Default Leanplum development key
    private string _DevelopmentKey = "YOUR_LEANPLUM_DEVELOPMENT_KEY";

    // Indicates whether or not the cache has been updated with remote variables
    public bool Initialized { get; private set; }

    // Called by the Unity engine before the first frame update
    private void Start() 
    {
    }

    // Stores the leanplum app id and key values provided by the parent project
    public void Init(bool prodMode, string userId, string deviceId, string AppId, string ProductionKey,
        string DevelopmentKey)
    {
        _isProductionMode = prodMode;
        _userId = userId;
        _deviceId = deviceId;
        _AppID = AppId;
        _ProductionKey = ProductionKey;
        _DevelopmentKey = DevelopmentKey;
    }

    // Asynchronously asks leanplum for remote variables
    public void Fetch()
    {
        StartCoroutine(LPGetVars());
    }

#region defered start
    /// <summary>
    /// Called with the fetch result when loading ends, so it must be set before the fetch
    /// completes.
    /// </summary>
    private Action<bool> _deferredStartHandler;

    public void SetDeferredStartHandler(Action<bool> handler)
    {
        _deferredStartHandler = handler;
    }
#endregion

    public void AddOrReplace(string name, LORNETIASegmentationVariable value)
    {
        _variableCache[name] = value ;
    }
        
    /// <summary>
    /// Keeps an existing entry and returns false instead of replacing it when the name is already
    /// cached.
    /// </summary>
    public bool Add(string name, LORNETIASegmentationVariable value)
    {
        try
        {
            _variableCache.Add(name, value);
        }
        catch (ArgumentException)
        {
            return false;
        }

        return true;
    }

    public bool Exists(string name)
    {
        return _variableCache.ContainsKey(name);
    }

    public LORNETIASegmentationVariable GetValue(string name)
    {
        // Throws KeyNotFoundException for unknown names; check Exists first.
        return _variableCache[name];
    }

    public Dictionary<string, LORNETIASegmentationVariable> GetAll()
    {
        // Returns the live dictionary, so changes by callers alter the cache.
        return _variableCache;
    }

    private IEnumerator LPGetVars()
    {
        string queryString = "{0}://{1}?action={2}&appId={3}&clientKey={4}&apiVersion={5}&userId={6}&deviceId={7}";
        string scheme = "https";
        string endpoint = LeanplumSDK.Constants.API_HOST_NAME + "/" + LeanplumSDK.Constants.API_SERVLET;
        string action = "getVars";
        // Init must run before Fetch, or the placeholder app ID and keys are sent.
        string key = _isProductionMode
            ? _ProductionKey
            : _DevelopmentKey;

        queryString = System.String.Format(queryString, scheme, endpoint, action,
            _AppID, key, "1.0.6",
            _userId, _deviceId);

        // Timeout is in seconds; a timed-out request ends with an error and reports failure.
        var request = new UnityEngine.Networking.UnityWebRequest(queryString)
        {
            timeout = 7,
            downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer()
        };
        yield return request.SendWebRequest();

        var success = false;
        if (request.isDone && !(request.isNetworkError || request.isHttpError))
        {
            try
            {
                var resp = Json.Deserialize(request.downloadHandler.text) as IDictionary<string, object>;
                // Only the last entry of the response list is read. A missing key or unexpected
                // type throws and is caught below as a failure, and variables stored before the
                // throw stay cached.
                var responseObject = (resp["response"] as IList<object>).Last() as IDictionary<string, object>;
                var vars = responseObject["vars"] as IDictionary<string, object>;
                foreach (var pair in vars)
                {
                    try
                    {
                        var name = pair.Key;
                        var value = pair.Value;
                        LORNETIASegmentationVariable lpvar = 
                            new LORNETIALeanplumVariable(name, value.ToString());
                        AddOrReplace(name, lpvar);
                    }
                    catch (ArgumentException)
                    {
                        // In case there are issues with getting vars. We don't want to do anything
                        // because this is the default behavior anyway.
                    }
                }
            
                success = true;
            }
            catch
            {
                // treat any exception as a failure
            }
        }

        // Set even when the request or parsing failed, so it marks that loading ended, not that it
        // succeeded. The handler runs once and is then cleared.
        Initialized = true;
        if (_deferredStartHandler != null)
        {
            _deferredStartHandler(success);
            _deferredStartHandler = null;
        }
    }

    public void RefreshVariableCache(Action callback = null)
    {

    }




}
