/*
 * Records the screen geometry for a battle input notification. On Start it measures the
 * notification's rect in screen pixels, then stores the screen size and an anchor point in public
 * fields for other code to read.
 */
using MisaFen;
using UnityEngine;

public class BattleInputNotification : Singleton<BattleInputNotification>
{
	public bool IsActive;

	public Vector2 centerPoint;

	public Vector2 inputPoint;

	public Vector2 screenDimensions;

	public Vector2 windowDimensions;

	public GameObject NotificationObject;

	private RectTransform NotificationRect;

	private Canvas NotificationCanvas;

	public UITweenController NotificationTween;

	private void Start()
	{
		if (NotificationObject != null)
		{
			NotificationRect = NotificationObject.GetComponent<RectTransform>();
			NotificationCanvas = this.gameObject.GetComponent<Canvas>();
			// Multiplying by the canvas scale factor turns the rect's canvas units into screen
			// pixels.
			windowDimensions = new Vector2(NotificationRect.GetWidth() * NotificationCanvas.scaleFactor, NotificationRect.GetHeight() * NotificationCanvas.scaleFactor);
		}
		// Screen.width / 2 is integer division, so a 1920x1080 screen gives a center point of
		// (960, 648).
		centerPoint = new Vector2(Screen.width / 2, Screen.height * 0.6f);
		screenDimensions = new Vector2(Screen.width, Screen.height);
	}
}
