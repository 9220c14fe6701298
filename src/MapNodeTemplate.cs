/*
 * Loads map node layout data for the map screen. A template row gives a background theme, the name
 * of a node JSON file, and up to 30 quest IDs stored in MapNodeClass entries. Each MapNodeClass
 * reads its grid position, node kind, path kind and links to next nodes from one dictionary of the
 * node JSON. It looks up its quest only if its qid was already set, as
 * MapNodeTemplateData.Populate does.
 */
using System;
using System.Collections.Generic;

using MisaFen;
using UnityEngine;
using UnityEngine.UI;

public class MapNodeClass
{
	/// <summary>
	/// Node kind, parsed by name from the "nt" column; Battle and QUEST are other names for Quest.
	/// </summary>
	public enum MapNodeType
	{
		Quest,
		Corner,
		Building8x8,
		Building8x4,
		Battle = Quest,
		QUEST = Quest,
	}

	/// <summary>
	/// Path kind, parsed by name from the "pt" column; the value indexes MapThemeData's path colour
	/// lists. MAIN_PATH is another name for A.
	/// </summary>
	public enum MapPathType
	{
		A,
		LocationSelection,
		MAIN_PATH = A,
	}

	public CylinderMapNodeType NodeType;

	public string NodeIndex; //a unique identifier of the node

	public int Col;
	public int Row;

	public string NextNode1;
	public string NextNode2;

	public string NextQuestNode1;
	public string NextQuestNode2;

	public MapPathType PathType;
	public bool IsBoss;

	public string qid;
	public QuestData Quest;

	public MapProgression ProgressionStatus;


	public void LoadMapCoordFromDict(Dictionary<string, object> dict)
	{
		NodeIndex = TFUtils.LoadString(dict, "nid", string.Empty);
		// Enum.Parse throws if the "nt" value is not a member name of CylinderMapNodeType.
		NodeType = (CylinderMapNodeType) Enum.Parse(typeof(CylinderMapNodeType), TFUtils.LoadString(dict, "nt"));
		// Missing "c" or "r" columns leave -1, which lies outside any real grid cell.
		Col = TFUtils.LoadInt(dict, "c", -1);
		Row = TFUtils.LoadInt(dict, "r", -1);
		NextNode1 = TFUtils.LoadString(dict, "n1", string.Empty);
		NextNode2 = TFUtils.LoadString(dict, "n2", string.Empty);
		NextQuestNode1 = TFUtils.LoadString(dict, "nq1", string.Empty);
		NextQuestNode2 = TFUtils.LoadString(dict, "nq2", string.Empty);

		// Enum.Parse throws if "pt" is not a member name. An alias such as MAIN_PATH parses to the
		// same value as A.
		PathType = (MapPathType) Enum.Parse(typeof(MapPathType), TFUtils.LoadString(dict, "pt"));
		IsBoss = TFUtils.LoadBool(dict, "b", false);

		// qid is not read from dict. It must be set before this call, or Quest stays as it was.
		if (!String.IsNullOrEmpty(qid))
		{
			// The quest is chosen for the player's current game difficulty, so the same qid can
			// resolve to different data.
			Quest = QuestDataManager.Instance.GetDataWithDifficulty(qid, PlayerInfoScript.Instance.SaveData.PlayerData.GetGameDifficulty());
		}
	}
}

public class MapNodeTemplateData : LoadableData
{
	private string _MapNodeJson;
	private string _BGTheme;

	// key: "Q0" - "Q29", value: qid
	private Dictionary<string, MapNodeClass> _MapNodeAssignDict = new Dictionary<string, MapNodeClass>();

	public string MapNodeJson
	{ get { return _MapNodeJson; } }
	public string BGTheme
	{ get { return _BGTheme; } }
	public Dictionary<string, MapNodeClass> MapNodesAssignDict
	{ get { return _MapNodeAssignDict; } }


	public override void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "MapNodeTemplateID", string.Empty);
		_MapNodeJson = TFUtils.LoadString(dict, "MapNodeJson", string.Empty);
		_BGTheme = TFUtils.LoadString(dict, "BGTheme", string.Empty);

		// Builds keys "Q0" to "Q29"; for example, i = 7 reads the column "Q7".
		for (int i = 0; i < 30; i++)
		{
			string key = "Q" + i;
			string qid = TFUtils.LoadString(dict, key, string.Empty);
			
			if (qid != string.Empty)
			{
				MapNodeClass item = new MapNodeClass();	
				item.qid = qid;

				_MapNodeAssignDict.Add(key, item);
			}
		}
	}
}

public class MapNodeTemplateDataManager : DataManager<MapNodeTemplateDataManager,MapNodeTemplateData>
{
	protected override string BuildFilePath()
	{
	    return System.IO.Path.Combine("Blueprints", "db_MapNodeTemplates.json");
	}

	/// <summary>
	/// Reads a node list from the blueprints zip by its file name without extension. For example,
	/// "Forest" reads Blueprints/Forest.json. The result is whatever GetJsonAssetFromZip returns.
	/// </summary>
	public static List <object> GetMapNodeTemplateFromBlueprintsZip(string sMapNodeJSONFilename)
	{
		string sMapNodeJSONFilepathInZip = System.IO.Path.Combine("Blueprints", sMapNodeJSONFilename + ".json");
		List <object> mapNodeObjectsList = SessionManager.Instance.GetJsonAssetFromZip<List <object> >(sMapNodeJSONFilepathInZip);

		return mapNodeObjectsList;
	}
}
