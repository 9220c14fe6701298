using System;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;

/// <summary>
/// Holds the segmentation provider (Leanplum) and its remote variables. It registers and starts
/// the provider when created, reports when the provider has started and when variables are loaded
/// or changed, and forwards user attributes and tracked events to it. Variables not served by the
/// provider keep their defaults.
/// </summary>
public class LORNETIASegmentationManager : LORNETIASingleton<LORNETIASegmentationManager>
{
    /// <summary>PlayerPrefs key of the id this install gives the provider as user and device id.</summary>
    const string DEVICE_ID_KEY = "LORNETIASegmentationManager_DeviceId";

    /// <summary>Raised with the provider's start result.</summary>
    public event Action<bool> OnProviderStarted;
    /// <summary>Raised when variables have loaded after the start, and on every later change.</summary>
    public event Action OnVariablesLoaded;

    LORNETIASegmentationProvider provider;
    string userId;

    /// <summary>
    /// True once the provider has started (whatever the result) or reported variables; until then
    /// every variable reads as its default.
    /// </summary>
    public bool AreVariablesLoaded { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        RegisterProvider(new LORNETIALeanplumManager());
    }

    void RegisterProvider(LORNETIASegmentationProvider newProvider)
    {
        provider = newProvider;
        if (!provider.Initialize(ProviderStarted))
        {
            // Without a provider only defaults exist, and those are loaded already.
            Debug.LogWarning("LORNETIASegmentationManager: segmentation provider could not be initialized; variables keep their defaults.");
            AreVariablesLoaded = true;
            return;
        }

        // The id is made once per install and kept, as the provider identifies the device by it.
        string deviceId = PlayerPrefs.GetString(DEVICE_ID_KEY, string.Empty);
        if (string.IsNullOrEmpty(deviceId))
        {
            deviceId = Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString(DEVICE_ID_KEY, deviceId);
            PlayerPrefs.Save();
        }
        userId = deviceId;

        bool isProduction = !Application.isEditor;
        provider.Start(isProduction, userId, deviceId, null, VariablesChanged, null);
    }

    void ProviderStarted(bool success)
    {
        AreVariablesLoaded = true;
        if (OnProviderStarted != null)
        {
            OnProviderStarted(success);
        }
        if (OnVariablesLoaded != null)
        {
            OnVariablesLoaded();
        }
    }

    void VariablesChanged()
    {
        // Changes reported before the start result are picked up by ProviderStarted.
        if (!AreVariablesLoaded)
        {
            return;
        }
        if (OnVariablesLoaded != null)
        {
            OnVariablesLoaded();
        }
    }

    /// <summary>
    /// True once the provider has been given a user id.
    /// </summary>
    public bool IsUserIdReady()
    {
        return !string.IsNullOrEmpty(userId);
    }

    /// <summary>
    /// Registers a variable with its default value; a variable already registered is kept.
    /// </summary>
    public LORNETIASegmentationVariable AddVariable(string name, string defaultValue)
    {
        return provider.AddVariable(name, defaultValue);
    }

    public bool HasVariable(string name)
    {
        return provider.GetAllVariables().ContainsKey(name);
    }

    /// <summary>
    /// Current value of a registered variable, or null when no variable has that name.
    /// </summary>
    public string GetVariableValue(string name)
    {
        LORNETIASegmentationVariable variable;
        if (provider.GetAllVariables().TryGetValue(name, out variable))
        {
            return variable.GetValue();
        }
        return null;
    }

    public Dictionary<string, LORNETIASegmentationVariable> GetAllVariables()
    {
        return provider.GetAllVariables();
    }

    /// <summary>
    /// Asks the provider for fresh variables; callback runs when they are in.
    /// </summary>
    public void ForceContentUpdate(Action callback)
    {
        provider.ForceContentUpdate(callback);
    }

    public void SetUserAttributes(Dictionary<string, object> attributes)
    {
        provider.SetUserAttributes(attributes);
    }

    public void Track(string eventName, Dictionary<string, object> parameters)
    {
        provider.Track(eventName, parameters);
    }

    public void Track(string eventName, Dictionary<string, object> parameters, double value)
    {
        provider.Track(eventName, parameters, value);
    }

    public void TrackPayment(double usDollars, string sku)
    {
        provider.TrackPayment(usDollars, sku);
    }
}
