/*
 * Keeps global alliance flags and a placeholder name for having no alliance.
 */
using LORNETIA;
using MisaFen;

public static class WLGlobals  
{
	public const string NO_ALLIANCE_NAME = "No-Alliance";
	public static bool CREATING_ALLIANCE = false;
	public static bool JOINING_ALLIANCE = false;

	/// <summary>
	/// ResetData runs before the class is first used.
	/// </summary>
	static WLGlobals(){ResetData();}
	public static void ResetData(){
	}
}
