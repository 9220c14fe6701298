using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using MisaFen;

/// <summary>
/// Base AWS (Amazon Mobile Analytics) service. Events go into the current analytics session,
/// which starts with the service and is paused and resumed with the application. No AWS account
/// is configured here, so events are written to the log and sent nowhere.
/// </summary>
public class KFFAWSAnalyticsManager : LORNETIAAnalyticsService<KFFAWSAnalyticsManager>
{
    /// <summary>Id of the current session; a new one is made at start and after each resume.</summary>
    protected string sessionId;

    protected override void Initialize()
    {
        StartSession();
    }

    protected override void Subscribe()
    {
        LORNETIAAnalyticsManager.Instance.SubscribeEvent("sys.app_open", TrackEvent);
        LORNETIAAnalyticsManager.Instance.SubscribeEvent("sys.connect", TrackEvent);
        LORNETIAAnalyticsManager.Instance.SubscribeEvent("sys.iap", TrackEvent);
    }

    /// <summary>
    /// Called by the engine when the application goes to the background (true) or comes back
    /// (false); the session is paused and resumed with it.
    /// </summary>
    public virtual void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            TrackEvent("_session.pause", new Dictionary<string, object>());
        }
        else
        {
            StartSession();
            TrackEvent("_session.resume", new Dictionary<string, object>());
        }
    }

    void StartSession()
    {
        sessionId = Guid.NewGuid().ToString();
        TrackEvent("_session.start", new Dictionary<string, object>());
    }

    public override void TrackEvent(string name, Dictionary<string, object> parameters)
    {
        StringBuilder line = new StringBuilder();
        line.Append("[AWS analytics] session ").Append(sessionId).Append(": ").Append(name);
        if (parameters != null)
        {
            foreach (KeyValuePair<string, object> pair in parameters)
            {
                line.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
            }
        }
        Debug.Log(line.ToString());
    }
}
