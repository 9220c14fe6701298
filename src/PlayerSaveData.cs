/*
 * Holds a player's saved state as five sub-records, each created empty by the constructor.
 * LoadFromDict fills each one from its own named section of the given dictionary, while
 * LoadFromDict_New passes the whole dictionary to the player record alone.
 */
using System.Collections.Generic;

[System.Serializable]
public class PlayerSaveData
{
	public const int PLAYERINFO_VERSION = 1;
	public int version;

	public WPPlayerData PlayerData;
	public WPResourceData ResourcesData;
	public WPTournamentData TournamentData;
	public WPMultiplayerData MultiplayerData;
	public WPPVEProgressionData PVEProgressionData;

	/// <summary>
	/// Creating every sub-record here lets both load methods call into them directly.
	/// </summary>
	public PlayerSaveData()
	{
		PlayerData = new WPPlayerData();
		ResourcesData = new WPResourceData();
		TournamentData = new WPTournamentData();
		MultiplayerData = new WPMultiplayerData();
		PVEProgressionData = new WPPVEProgressionData();
	}

	public void LoadFromDict(Dictionary<string, object> dict)
	{
		Dictionary<string, object> loadDict = MisaFen.TFUtils.LoadDict(dict, "PlayerData");
		PlayerData.LoadFromDict(loadDict);

		// The section key is "ResourceData", not the field's name.
		Dictionary<string, object> dict2 = MisaFen.TFUtils.LoadDict(dict, "ResourceData");
		ResourcesData.LoadFromDict(dict2);

		Dictionary<string, object> dict3 = MisaFen.TFUtils.LoadDict(dict, "TournamentData");
		TournamentData.LoadFromDict(dict3);

		Dictionary<string, object> dict4 = MisaFen.TFUtils.LoadDict(dict, "MultiplayerData");
		MultiplayerData.LoadFromDict(dict4);

		Dictionary<string, object> dict5 = MisaFen.TFUtils.LoadDict(dict, "PVEProgressionData");
		PVEProgressionData.LoadFromDict(dict5);
	}

	public void LoadFromDict_New(Dictionary<string, object> dict)
	{
		// The other four records keep their current contents.
		PlayerData.LoadFromDict_New(dict);
	}
}
