/*
 * Keeps a single static response string shared by every instance. SetDebugConsoleResponse stores
 * it, turning null into an empty string.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugRemoteConsoleController : MonoBehaviour
{
	public InputField consoleInput;
	public Text consoleOut;
	public bool factionFeudMode = false;

	/// <summary>
	/// Stays null until SetDebugConsoleResponse first runs.
	/// </summary>
	static string response;

	public static string Response
	{
		get
		{
			return response;
		}
	}

	public static void SetDebugConsoleResponse(string inResponse = null)
	{
		if (inResponse == null)
		{
			inResponse = string.Empty;
		}

		response = inResponse;
	}
	void Awake()
	{
	}
}
