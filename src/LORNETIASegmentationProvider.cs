using System;
using System.Collections.Generic;

/// <summary>
/// A segmentation service (such as Leanplum) behind LORNETIASegmentationManager: it starts with
/// the user and device ids, serves remote variables and receives tracked events and user
/// attributes.
/// </summary>
public abstract class LORNETIASegmentationProvider
{
    /// <summary>
    /// Called as soon as the provider is registered. startHandler receives the start result once
    /// the provider has started. Returns false when the provider cannot start, so players only get
    /// default values.
    /// </summary>
    public abstract bool Initialize(Action<bool> startHandler);

    /// <summary>
    /// Called after Initialize with the user id and device token. changedHandler runs whenever
    /// variables change, contentDownloadedHandler when they changed and no download is pending.
    /// </summary>
    public abstract void Start(bool isProduction, string userId, string deviceToken, IDictionary<string, object> userAttributes, Action changedHandler, Action contentDownloadedHandler);

    public abstract void SetUserId(string userId);

    public abstract void SetDeviceId(string deviceId);

    public abstract void SetUserAttributes(Dictionary<string, object> atts);

    public abstract void Track(string property, Dictionary<string, object> extras);

    public abstract void Track(string property, Dictionary<string, object> extras, double value);

    public abstract void Track(string property, Dictionary<string, object> extras, double value, string info);

    public abstract void TrackPayment(double usDollars, string sku);

    /// <summary>
    /// Registers a variable with its default value, or returns the one already registered.
    /// </summary>
    public abstract LORNETIASegmentationVariable AddVariable(string varName, string varValue);

    /// <summary>
    /// Every variable registered through AddVariable or fetched from the service, by name.
    /// </summary>
    public abstract Dictionary<string, LORNETIASegmentationVariable> GetAllVariables();

    /// <summary>
    /// Asks the service for fresh variables; callback runs when the update is done.
    /// </summary>
    public abstract void ForceContentUpdate(Action callback);
}
