/*
 * Loads quest opponent loadouts from three difficulty tables into QuestLoadoutData records.
 * ParseRows reads each row's short keys into locals and starts a new loadout unless the row's
 * LoadoutID is "^". It then appends that row's entry, gear level and trainer to the current
 * loadout, so continuation rows must follow the row they extend. PostLoad files each manager's
 * database into the static DataDict of QuestLoadoutDataManagerBase<QuestLoadoutDataManager>, keyed
 * by how many entries it already holds. GetDataWithDifficulty looks loadouts up by difficulty key
 * and ID in its own type's DataDict, and Unload clears that dictionary.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MisaFen;

public class QuestLoadoutData : LoadableData
{
	private string _WrestlerID;
	private int _WrestlerLevel;
	private string _SkinID;
	private int _SkinBoostCount;
	private int _WrestlerGearLevel = 1;
	public string WrestlerID => _WrestlerID;
	public int WrestlerLevel => _WrestlerLevel;
	public int AILevel { get; private set; }
	public string SkinID => _SkinID;
	/// <summary>
	/// Returns the stored count only while the UI manager's DevSkin_Active flag is set, and 0
	/// otherwise.
	/// </summary>
	public int SkinBoostCount
	{
		get
		{
			if (Singleton<UIManager>.Instance.DevSkin_Active)
			{
				return _SkinBoostCount;
			}
			return 0;
		}
	}

	// Gear level for both Wrestler and Trainer
	public int WrestlerGearLevel
	{
		// Stored values below 1, such as 0 from data, read back as 1; the setter stores any value
		// unchanged.
		get => _WrestlerGearLevel < 1 ? 1 : _WrestlerGearLevel;
		set => _WrestlerGearLevel = value;
	}

	public string SkinVisualID
	{
		get
		{
			// The visual ID is returned only when the flag is set, a skin ID exists and the skin
			// manager finds it; every other case gives the empty string.
			if (Singleton<UIManager>.Instance.DevSkin_Active && !string.IsNullOrEmpty(_SkinID))
			{
				SkinData data = DataManager<SkinDataManager, SkinData>.Instance.GetData(_SkinID, true);
				if (data != null)
				{
					return data.SkinVisualID;
				}
			}
			return string.Empty;
		}
	}

	private List<QuestLoadoutEntry> _Entries = new List<QuestLoadoutEntry>();
	private List<float> _AIStatsFactors = new List<float>();
	private List<Trainer> _Trainers = new List<Trainer>();

	public List<QuestLoadoutEntry> Entries => _Entries;
	public List<float> AIStatsFactors => _AIStatsFactors;
	public List<Trainer> Trainers => _Trainers;
	/// <summary>
	/// The factor list reference is kept as passed and replaces the initial empty list; ParseRows
	/// passes a fresh copy for each loadout.
	/// </summary>
	public QuestLoadoutData(string loadoutID, string wrestlerId, int wrestlerLevel, string skinId, int numSkinsForBoost, int aiLevel, List<float> aiStatsFactors)
	{
		base.ID = loadoutID;
		_WrestlerID = wrestlerId;
		_WrestlerLevel = wrestlerLevel;
		AILevel = aiLevel;
		_AIStatsFactors = aiStatsFactors;
		_SkinID = skinId;
		_SkinBoostCount = numSkinsForBoost;
	}

	/// <summary>
	/// Left empty because ParseRows builds loadouts through the constructor instead of per-row
	/// Populate.
	/// </summary>
	public override void Populate(Dictionary<string, object> dict)
	{
	}

	public void AddEntry(QuestLoadoutEntry entry)
	{
		_Entries.Add(entry);
	}

	public QuestLoadoutEntry GetRandomEntry()
	{
		return null;
	}
}
public abstract class QuestLoadoutDataManagerBase<T> : DataManager<T, QuestLoadoutData> where T : DataManager<T, QuestLoadoutData>
{
	public QuestLoadoutDataManagerBase()
	{
		AddDependency(DataManager<AILevelDataManager, AILevelData>.Instance);
	}

	/// <summary>
	/// Being a static field of a generic class, there is one DataDict for each closed type T, not
	/// one shared across all three managers.
	/// </summary>
	public static Dictionary<string, Dictionary<string, QuestLoadoutData>> DataDict = new Dictionary<string, Dictionary<string, QuestLoadoutData>>();
	public int DifficultyType;

	/// <summary>
	/// Throws ArgumentException when the difficulty key or the ID is missing; difficulty 2 is
	/// looked up as the key "2".
	/// </summary>
	public QuestLoadoutData GetDataWithDifficulty(string _id, int _difficulty)
	{
		Dictionary<string, QuestLoadoutData> loadouts = null;
		string key = _difficulty.ToString();
		if (!DataDict.TryGetValue(key, out loadouts))
		{
			throw new System.ArgumentException();
		}
		if (!loadouts.TryGetValue(_id, out _))
		{
			throw new System.ArgumentException();
		}
		if (loadouts.ContainsKey(_id))
		{
			return loadouts[_id];
		}
		return null;
	}

	protected override void ParseRows(List<object> jlist)
	{
		QuestLoadoutData questLoadoutData = null;
		foreach (object jo in jlist)
		{
			Dictionary<string, object> row = (Dictionary<string, object>)jo;
			string loadoutID = string.Empty;
			string wrestlerID = string.Empty;
			string t1_Entry = string.Empty;
			int int_WrestlerLevel = 1;
			int int_AILevel = 0;
			string trainerCell = string.Empty;
			int trainerGearLevel = 1;
			string skinID = string.Empty;
			int skinCount = 0;
			// All seven factors start at 1, so a missing b-column keeps 1, while a present but
			// unparsable value becomes 0 through GetFloatValue.
			float[] aiStatsFactors = new float[7]
			{
				1f,
				1f,
				1f,
				1f,
				1f,
				1f,
				1f
			};
			foreach (KeyValuePair<string, object> item in row)
			{
				switch (item.Key)
				{
				case "LoadoutID":
					// Values are cast to string, so a non-string JSON value throws
					// InvalidCastException.
					loadoutID = (string)item.Value;
					break;
				case "a0":
					wrestlerID = (string)item.Value;
					break;
				case "a1":
					int_WrestlerLevel = GetIntValue((string)item.Value);
					break;
				case "b0":
					aiStatsFactors[0] = GetFloatValue((string)item.Value);
					break;
				case "b1":
					aiStatsFactors[1] = GetFloatValue((string)item.Value);
					break;
				case "b2":
					aiStatsFactors[2] = GetFloatValue((string)item.Value);
					break;
				case "b3":
					aiStatsFactors[3] = GetFloatValue((string)item.Value);
					break;
				case "b4":
					aiStatsFactors[4] = GetFloatValue((string)item.Value);
					break;
				case "b5":
					aiStatsFactors[5] = GetFloatValue((string)item.Value);
					break;
				case "b6":
					aiStatsFactors[6] = GetFloatValue((string)item.Value);
					break;
				case "a2":
					int_AILevel = GetIntValue((string)item.Value);
					break;
				case "a3":
					t1_Entry = (string)item.Value;
					break;
				case "c1":
					trainerCell = (string)item.Value;
					break;
				case "c2":
					trainerGearLevel = GetIntValue((string)item.Value);
					break;
				case "d0":
					skinID = (string)item.Value;
					break;
				case "d1":
					skinCount = GetIntValue((string)item.Value);
					break;
				}
			}
			// Rows "L1", "^", "^", "L2" give two loadouts, with three entries for L1. A first row
			// of "^" has no loadout to extend, so it creates a loadout whose ID is "^".
			if (questLoadoutData == null || loadoutID != "^")
			{
				questLoadoutData = new QuestLoadoutData(loadoutID, wrestlerID, int_WrestlerLevel, skinID, skinCount, int_AILevel, new List<float>(aiStatsFactors));
				AddToDatabase(questLoadoutData, row);
			}
			// An empty a3 still adds a null entry, so each row of a loadout adds exactly one entry
			// in row order.
			if (t1_Entry == string.Empty)
			{
				questLoadoutData.AddEntry(null);
			}
			else
			{
				questLoadoutData.AddEntry(new QuestLoadoutEntry(questLoadoutData, row));
			}
			// The gear level keeps the largest c2 across a loadout's rows; for rows with 2, 5 and
			// 3 it ends at 5.
			if (trainerGearLevel > questLoadoutData.WrestlerGearLevel)
			{
				questLoadoutData.WrestlerGearLevel = trainerGearLevel;
			}
			// Only a cell of the form "name:level", such as "Coach:4", adds a trainer; other
			// shapes are skipped, and a non-numeric level makes int.Parse throw.
			string[] trainerParts = trainerCell.Split(':');
			if (trainerParts.Length == 2)
			{
				string name = trainerParts[0];
				int level = int.Parse(trainerParts[1]);
				questLoadoutData.Trainers.Add(new Trainer(name, level, false, false));
			}
		}
	}

	public int GetIntValue(string str)
	{
		// Unparsable text gives 0, so a bad a1 yields level 0 instead of the default 1.
		int result = 0;
		int.TryParse(str, out result);
		return result;
	}

	public float GetFloatValue(string str)
	{
		float result = 0f;
		// Uses the invariant culture, so "1.5" parses the same whatever the device's culture is.
		float.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result);
		return result;
	}

	protected override void PostLoad()
	{
		// The key is the count before adding, so the first manager to finish loading is filed
		// under "0", the next under "1", and so on; adding a key that already exists throws.
		int count = QuestLoadoutDataManagerBase<QuestLoadoutDataManager>.DataDict.Count;
		QuestLoadoutDataManagerBase<QuestLoadoutDataManager>.DataDict.Add(count.ToString(), base.Database);
	}

	public override void Unload()
	{
		base.Unload();
		// Clears this type's DataDict after the base unload.
		DataDict.Clear();
	}
}

public class QuestLoadoutDataManager : QuestLoadoutDataManagerBase<QuestLoadoutDataManager>
{
	public QuestLoadoutDataManager()
	{
		// Each subclass fixes its difficulty number and the table file it loads.
		base.DifficultyType = 0;
	}

	protected override string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_QuestLoadouts.json");
	}
}

public class QuestLoadoutDataManager_1 : QuestLoadoutDataManagerBase<QuestLoadoutDataManager_1>
{
	public QuestLoadoutDataManager_1()
	{
		base.DifficultyType = 1;
	}

	protected override string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_QuestLoadouts_1.json");
	}
}

public class QuestLoadoutDataManager_2 : QuestLoadoutDataManagerBase<QuestLoadoutDataManager_2>
{
	public QuestLoadoutDataManager_2()
	{
		base.DifficultyType = 2;
	}

	protected override string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_QuestLoadouts_2.json");
	}
}
