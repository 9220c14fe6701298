using System;
using System.Collections.Generic;
using MisaFen;
using UnityEngine;
using LeanplumSDK;

/// <summary>
/// Remote string variable registered with Leanplum under its name, with a local default.
/// </summary>
public class LORNETIALeanplumVariable : LORNETIASegmentationVariable
{
    public LeanplumSDK.Var<string> var;

    public LORNETIALeanplumVariable(string name, string defaultValue) : base(name, defaultValue)
    {
        var = LeanplumSDK.Var.Define(name, defaultValue);
    }

    protected override string GetValueFromProvider()
    {
        return var.Value;
    }
}

public class LORNETIALeanplumManager : LORNETIASegmentationProvider
{
    const string AppID = "YOUR_LEANPLUM_APP_ID";
    const string ProductionKey = "YOUR_LEANPLUM_PRODUCTION_KEY";
    const string DevelopmentKey = "YOUR_LEANPLUM_DEVELOPMENT_KEY";
	public const bool Version2 = true;

	const string GCMSenderID = "";
    
    private Action<bool> _passedInStartHandler;
    
    private LORNETIALeanplumVariableCache variableCache
    {
        get { return LORNETIASingleton<LORNETIALeanplumVariableCache>.Instance; }
    }
    
    // Returns all of the variables added through AddVariable - Used when trying to figure out if two segments are the same
    public override Dictionary<string, LORNETIASegmentationVariable> GetAllVariables()
    {
        return variableCache.GetAll();
    }
    
    // Creates a variable for this variable provider. Caller takes ownership of variable returned.
    public override LORNETIASegmentationVariable AddVariable(string varName, string varValue)
    {
        if(!variableCache.Exists(varName))
        {
            LORNETIASegmentationVariable var = new LORNETIALeanplumVariable(varName, varValue);
            variableCache.Add(varName, var);
            return var;
        }
        return variableCache.GetValue(varName);
    }
    
    // Initializes a provider. Is called as soon as a provider is registered.
    // Implementation of this must return true if it requires external calls to Refresh, returning false means that players can only have default values
    public override bool Initialize(Action<bool> startHandler)
    {
        if (string.IsNullOrEmpty(AppID))
        {
            return false;
        }

		// The editor uses the native SDK; every other platform is given the Android binding.
		if (UnityEngine.Application.isEditor)
		{
			LeanplumSDK.LeanplumFactory.SDK = new LeanplumSDK.LeanplumNative();
		}
		else
		{
			LeanplumSDK.LeanplumFactory.SDK = new LeanplumSDK.LeanplumAndroid();
			#pragma warning disable 612, 618
			LeanplumSDK.Leanplum.SetGcmSenderId(string.Empty);
			#pragma warning restore 612, 618
		}

		LeanplumSDK.Leanplum.SetRealtimeUpdatesInDevelopmentModeEnabled(false);

		_passedInStartHandler = startHandler;
		// If the variable cache is already set up, the start handler is consumed so it fires at
		// most once. Otherwise it is handed to the cache, which calls it after its own fetch.
		LeanplumSDK.Leanplum.Started += (bool success) => {
			if (variableCache.Initialized)
			{
				// No longer wish for manager to handle this! No more callbacks required from it!
				if (_passedInStartHandler != null)
				{
					Action<bool> startHandlerCopy = _passedInStartHandler;
					_passedInStartHandler = null;
					startHandlerCopy(success);
				}
			}
			else
			{
				variableCache.SetDeferredStartHandler(_passedInStartHandler);
				variableCache.Fetch();
			}
		};

        return true;
    }
    
    // Start is called after Initialize with the user id and device token to proceed.
    public override void Start(bool isProduction, string userId, string deviceToken, IDictionary<string, object> userAttributes, Action changedHandler, Action contentDownloadedHandler)
    {
        if (!variableCache.Initialized)
        {
            variableCache.Init(isProduction, userId, deviceToken, AppID, ProductionKey, DevelopmentKey);
        }

		#pragma warning disable 612, 618
		SocketUtilsFactory.Utils = new LeanplumSDK.SocketUtils();
		Leanplum.SetAppVersion(UnityEngine.Application.version);
		if (isProduction)
		{
			Leanplum.SetAppIdForProductionMode(AppID, ProductionKey);
		}
		else
		{
			Leanplum.SetAppIdForDevelopmentMode(AppID, DevelopmentKey);
		}
		#pragma warning restore 612, 618

		// Keeps the SDK helper alive across scene loads so that callbacks still arrive.
		UnityEngine.Object.DontDestroyOnLoad(LeanplumUnityHelper.Instance.gameObject);

        // Each Start call adds another handler, so calling Start twice fires the handlers twice.
        Leanplum.VariablesChanged += delegate
        {
            if (changedHandler != null)
            {
                changedHandler();
            }
        };

        Leanplum.VariablesChangedAndNoDownloadsPending += delegate
        {
            if (contentDownloadedHandler != null)
            {
                contentDownloadedHandler();
            }
        };

		#pragma warning disable 612, 618
		Leanplum.SetDeviceId(deviceToken);
		#pragma warning restore 612, 618
        Leanplum.Start(userId, userAttributes);

    }
    
    // Forces all content to be updated
    public override void ForceContentUpdate(Action callback)
    {
		// The local cache refreshes before the SDK update, and the same callback is passed to
		// both.
		variableCache.RefreshVariableCache(callback);
        if (callback != null)
        {
            Leanplum.ForceContentUpdate(callback);
        }
        else
        {
            Leanplum.ForceContentUpdate();
        }
    }
    
    // Sets the user ID
    public override void SetUserId(string userId)
    {
        Leanplum.SetUserId(userId);
    }
    
    public override void SetDeviceId(string deviceId)
    {
		#pragma warning disable 612, 618
		Leanplum.SetDeviceId(deviceId);
		#pragma warning restore 612, 618
    }
    
    // Sets the users attributes
    public override void SetUserAttributes(Dictionary<string, object> atts)
    {
		#pragma warning disable 612, 618
        Leanplum.SetUserAttributes(atts);
		#pragma warning restore 612, 618
    }
   
    // Adds events to the tracking list
    public override void Track(string property, Dictionary<string, object> extras)
    {
		#pragma warning disable 612, 618
        Leanplum.Track(property, extras);
		#pragma warning restore 612, 618
    }
    
    // Adds events to the tracking list
    public override void Track(string property, Dictionary<string, object> extras, double value)
    {
		#pragma warning disable 612, 618
        Leanplum.Track(property, value, extras);
		#pragma warning restore 612, 618
    }
    
    // Adds events to the tracking list
    public override void Track(string property, Dictionary<string, object> extras, double value, string info)
    {
		#pragma warning disable 612, 618
        Leanplum.Track(property, value, info, extras);
		#pragma warning restore 612, 618
    }
    
    // Tracks payment on a provider 
    public override void TrackPayment(double usDollars, string sku)
    {
		#pragma warning disable 612, 618
        Leanplum.Track("Purchase", usDollars, sku);
		#pragma warning restore 612, 618
    }    
}
