using UnityEngine;

/// <summary>
/// Error reporting for failures the player may notice.
/// </summary>
public static class LORNETIADebug
{
    public static void LogCriticalError(string message)
    {
        Debug.LogError("[CRITICAL] " + message);
    }
}
