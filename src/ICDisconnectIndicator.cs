/*
 * Shows one server-error popup at a time through SimplePopupController, with isShowing blocking
 * repeat prompts. An unauthorized status diverts Show to a reload-or-quit prompt. Other statuses
 * get a retry prompt, and its button clears the flag and runs the caller's callback. While the
 * flag is set, Update strips tutorial objects from the popup controller every frame.
 */
using MisaFen;

public class ICDisconnectIndicator : Singleton<ICDisconnectIndicator>
{
	private bool isShowing;

	/// <summary>
	/// Clears a stale flag when the popup controller is gone or inactive, so a popup closed some
	/// other way, such as through Hide, does not block later Show calls.
	/// </summary>
	public bool IsShowing()
	{
		if (this.isShowing && (!Singleton<SimplePopupController>.HasInstance || !Singleton<SimplePopupController>.Instance.IsActive))
		{
			this.isShowing = false;
		}
		return this.isShowing;
	}

	public static bool CanBeShown()
	{
		return Singleton<ICDisconnectIndicator>.HasInstance && Singleton<SimplePopupController>.HasInstance;
	}

	public void Show(TFServerOp inRetryServerOp, SimplePopupController.PopupButtonCallback retryCallBack)
	{
		if (this.isShowing)
		{
			return;
		}
		// A 401 status goes to the session prompt without the multi-device wording.
		if (inRetryServerOp.Status() == System.Net.HttpStatusCode.Unauthorized)
		{
			this.ShowUnauthorized(false);
			return;
		}
		LORNETIAHttpHealthMonitor.Disable();
		string title = LORNETIALocalization.Get("!!SERVER_ERROR");
		string message = string.Format(LORNETIALocalization.Get("!!SERVER_RESPONSE"), inRetryServerOp.Status().ToString() + "\n" + inRetryServerOp.Response());
		// A timeout replaces the status-and-body text with a connection warning.
		if (inRetryServerOp.Status() == System.Net.HttpStatusCode.RequestTimeout)
		{
			title = LORNETIALocalization.Get("!!WARNING_CONNECTIONERROR");
			message = LORNETIALocalization.Get("!!SERVER_RESPONSE_REQUEST_TIMEOUT");
		}
		this.isShowing = true;
		WPAnalyticsManager.Instance.TrackErrorNotification("server_disconnected", string.Empty, "server_disconnected", string.Empty);
		Singleton<SimplePopupController>.Instance.ShowServerErrorMessage(title, message, inRetryServerOp.Response(), delegate()
		{
			// The flag is cleared before retryCallBack runs, so a retry that fails again can show
			// a new popup.
			this.isShowing = false;
			retryCallBack();
		}, LORNETIALocalization.Get("!!BUTTON_RETRY"));
	}

	public void ShowUnauthorized(bool multipleDevices)
	{
		if (this.isShowing)
		{
			return;
		}
		this.isShowing = true;
		string title;
		string message;
		if (multipleDevices)
		{
			title = LORNETIALocalization.Get("!!MULTI_DEVICE_TITLE");
			message = LORNETIALocalization.Get("!!MULTI_DEVICE_TEXT");
		}
		else
		{
			title = LORNETIALocalization.Get("!!SERVER_ERROR");
			message = LORNETIALocalization.Get("!!SESSION_UNAUTHORIZED_ERROR");
		}
		Singleton<SimplePopupController>.Instance.ShowPrompt(title, message, new SimplePopupController.PopupButtonCallback(this.OnPressReload), new SimplePopupController.PopupButtonCallback(this.OnPressQuit), LORNETIALocalization.Get("!!BUTTON_OK"), LORNETIALocalization.Get("!!BUTTON_QUIT"), SimplePopupController.PopupPriority.Normal, false, null);
	}

	/// <summary>
	/// Both prompt buttons disable the health monitor and clear the flag before reloading the
	/// session or quitting.
	/// </summary>
	private void OnPressReload()
	{
		LORNETIAHttpHealthMonitor.Disable();
		this.isShowing = false;
		Singleton<SessionManager>.Instance.theSession.ReloadGame();
	}

	private void OnPressQuit()
	{
		LORNETIAHttpHealthMonitor.Disable();
		this.isShowing = false;
		UnityEngine.Application.Quit();
	}

	public void Update()
	{
		if (this.isShowing && Singleton<SimplePopupController>.HasInstance)
		{
			Singleton<SimplePopupController>.Instance.RemoveTutorialObjects();
		}
	}

	/// <summary>
	/// Closes the popup without touching isShowing; IsShowing resets the flag once the controller
	/// reports inactive.
	/// </summary>
	public void Hide()
	{
		Singleton<SimplePopupController>.Instance.OnClickClose();
	}
}
