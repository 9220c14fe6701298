using System;
using System.Collections.Generic;
using MisaFen;

/// <summary>
/// What the analytics hub needs from a service that subscribes to properties.
/// </summary>
public interface ILORNETIAAnalyticsService
{
    void SetProperty(string name, object value);
    object GetProperty(string name, Type type);
    void ClearProperty(string name, Type type);
}

/// <summary>
/// Base of an analytics service (one singleton per service). When the service is created it
/// initialises its SDK, then subscribes its events and properties with the analytics hub.
/// </summary>
public abstract class LORNETIAAnalyticsService<T> : Singleton<T>, ILORNETIAAnalyticsService where T : LORNETIAAnalyticsService<T>
{
    protected override void Awake()
    {
        base.Awake();
        Initialize();
        Subscribe();
    }

    /// <summary>
    /// Sets up the service's SDK; runs before Subscribe.
    /// </summary>
    protected virtual void Initialize()
    {
    }

    /// <summary>
    /// Subscribes the service's events and properties with the analytics hub.
    /// </summary>
    protected virtual void Subscribe()
    {
    }

    /// <summary>
    /// Stores a subscribed property in the service; a service that keeps no properties ignores it.
    /// </summary>
    public virtual void SetProperty(string name, object value)
    {
    }

    /// <summary>
    /// Reads a property back from the service; null when the service keeps none.
    /// </summary>
    public virtual object GetProperty(string name, Type type)
    {
        return null;
    }

    public virtual void ClearProperty(string name, Type type)
    {
    }

    /// <summary>
    /// Sends one event with its parameters to the service.
    /// </summary>
    public abstract void TrackEvent(string name, Dictionary<string, object> parameters);
}
