/*
 * Clears all pending Android local notifications on start and whenever the app resumes. On pause
 * it calls ScheduleLocalNotifications, which in this base class only clears them as well.
 */
using UnityEngine;

public class LORNETIALocalNotificationManager<T> : MisaFen.LORNETIASingleton<T> where T : UnityEngine.MonoBehaviour
{
  protected virtual void Start()
  {
    CancelLocalNotifications();
  }

  /// <summary>
  /// Unity passes true when the app goes to the background and false when it returns.
  /// </summary>
  protected virtual void OnApplicationPause(bool paused)
  {
    if (paused)
    {
      ScheduleLocalNotifications();
    }
    else
    {
      CancelLocalNotifications();
    }
  }

  public virtual void ScheduleLocalNotifications()
  {
    CancelLocalNotifications();
  }

  public virtual void CancelLocalNotifications()
  {
    Prime31.EtceteraAndroid.cancelAllNotifications();
  }

  public virtual void ScheduleLocalNotification(int secondsFromNow, string message, string buttonText = null)
  {
    Prime31.EtceteraAndroid.scheduleNotification(secondsFromNow, message, null, null, null, -1);
  }
}
