/*
 * Holds the inspector preferences and scene references for a developer console: HUD display of
 * recent lines, which log types and stack traces show, scroll and drag sensitivity, and history
 * and scroll state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

public class ICUIDeveloperConsole : MonoBehaviour
{
    private const int HISTORY_MAX_LINES = 9999;

	[Header("Preferences")]
	public bool showOnHud;

	public int hudMaxLines = 1;

	public float hudDuration = 5f;

	public bool showLogs;

	public bool showWarnings = true;

	public bool showStackTraces = true;

	public float scrollSensitivity = 3f;

	public float dragSensitivity = 1f;

	[Header("Setup")]
	public GameObject consoleObject;

	public Text consoleLabel;

	public GameObject moreTextNotifer;

	public InputField consoleInput;

	private List<string> history;

	private bool isOpen;

	private bool registeredTouch;

	private bool userScrolled;

	private int curPosition;

	private int maxViewableLines;

	private bool m_OpenOnException;

	/// <summary>
	/// Static and nullable, so it is null until set and is shared by every console instance.
	/// </summary>
	public static LogType? additionalOpenLogType;
}
