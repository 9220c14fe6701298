using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using MisaFen;

/// <summary>
/// One point-earning method loaded from a data table row; its ID is the PointType, so each
/// PointType should appear once in the table.
/// </summary>
public class RBEPointMethodData : LoadableData
{
	private string _PointType;

	private string _PointTypeDescription;

	private string _CompletionCondition;

	private int _CompletionCount;

	private string _CompletionType1;

	private string _CompletionType2;

	private int _Score;

	public int CompletionProgress;




	public string PointType => _PointType;

	public string PointTypeDescription => _PointTypeDescription;

	public string CompletionCondition => _CompletionCondition;

	public int CompletionCount => _CompletionCount;

	public string CompletionType1 => _CompletionType1;

	public string CompletionType2 => _CompletionType2;

	public int Score => _Score;

	public MissionType ConditionType
	{
		get;
		private set;
	}

	public string CompletionTypeDisplay1
	{
		get;
		private set;
	}

	public string CompletionTypeDisplay2
	{
		get;
		private set;
	}

	public string LinkUri
	{
		get;
		private set;
	}

	/// <summary>
	/// Conditions not listed here give an empty label, not the raw condition key.
	/// </summary>
	public string CompletionConditionDisplay
	{
		get
		{
			string empty = string.Empty;
			switch (CompletionCondition)
			{
			case "levelSS":
				empty = LORNETIALocalization.Get("!!LEVEL");
				break;
			case "win":
				empty = LORNETIALocalization.Get("!!WIN");
				break;
			case "levelAbility":
				empty = LORNETIALocalization.Get("!!LEVEL");
				break;
			case "Talent":
				empty = LORNETIALocalization.Get("!!TALENT");
				break;
			case "Rarity":
				empty = LORNETIALocalization.Get("!!RARITY");
				break;
			}
			return empty;
		}
	}

	/// <summary>
	/// Turns a "key:value" completion type into display text. Plain input with no colon is shown as
	/// is, except that item conditions map a currency ID to its upper-cased name.
	/// </summary>
	public string ParseCompletionType(string input)
	{
		string empty = string.Empty;
		string[] array = input.Split(':');
		string empty2 = string.Empty;
		string empty3 = string.Empty;
		// Only the first two colon-separated parts are read; any further parts are dropped.
		if (array.Length > 1)
		{
			empty2 = array[0];
			empty3 = array[1];
		}
		else
		{
			empty = input;
			if (ConditionType == MissionType.ExpendItem || ConditionType == MissionType.ObtainItem)
			{
				CurrencyData data = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(empty);
				if (data != null)
				{
					empty = data.CurrencyName.ToUpper();
				}
			}
		}
		if (empty2 != null)
		{
			string leagueNameByQuestID2;
			int num;
			bool flag;
			switch (empty2)
			{
			case "difficulty":
				if (empty3 == "normal")
				{
					empty += LORNETIALocalization.Get("!!MODE_NORMAL");
					break;
				}
				if (empty3 == "hard")
				{
					empty += LORNETIALocalization.Get("!!MODE_HARD");
					break;
				}
				if (empty3 == "hell")
				{
					empty += LORNETIALocalization.Get("!!MODE_HELL");
				}
				break;
			// Colour and rarity values are checked one after the other. Any value that matches
			// neither check keeps the empty text.
			case "group":
				if (!(empty3 == "Color_Black"))
				{
					if (empty3 == "Color_Red")
					{
						empty = GetSSClassName("Red");
					}
					else if (empty3 == "Color_Yellow")
					{
						empty = GetSSClassName("Yellow");
					}
					else if (empty3 == "Color_Purple")
					{
						empty = GetSSClassName("Purple");
					}
					else if (empty3 == "Color_Green")
					{
						empty = GetSSClassName("Green");
					}
					else if (empty3 == "Color_Blue")
					{
						empty = GetSSClassName("Blue");
					}
				}
				else
				{
					empty = GetSSClassName("Black");
				}
				// Rarity values become the bare digit, e.g. "group:Rarity_2" gives "2".
				if (empty3 == "Rarity_1")
				{
					empty = "1";
				}
				else if (empty3 == "Rarity_2")
				{
					empty = "2";
				}
				else if (empty3 == "Rarity_3")
				{
					empty = "3";
				}
				break;
			case "league":
				empty = LORNETIALocalization.Get(DataManager<LeagueDataManager, LeagueData>.Instance.GetLeagueNameByID(empty3));
				break;
			// The quest ID is looked up in each quest manager in turn, and the first that returns
			// a league name wins. The quest number comes from that same manager.
			case "quest":
			{
				leagueNameByQuestID2 = string.Empty;
				string questNumber = string.Empty;
				num = -1;
				flag = false;
				leagueNameByQuestID2 = DataManager<QuestDataManager, QuestData>.Instance.GetLeagueNameByQuestID(empty3);
				flag = leagueNameByQuestID2 != string.Empty;
				if (flag)
				{
					num = 0;
				}
				else
				{
					leagueNameByQuestID2 = DataManager<QuestDataManager_1, QuestData>.Instance.GetLeagueNameByQuestID(empty3);
					if (leagueNameByQuestID2 != string.Empty)
					{
						num = 1;
					}
					else
					{
						leagueNameByQuestID2 = DataManager<QuestDataManager_2, QuestData>.Instance.GetLeagueNameByQuestID(empty3);
						if (leagueNameByQuestID2 != string.Empty)
						{
							num = 2;
						}
					}
				}
				// If no manager knows the quest, the text is the lookup of an empty key followed
				// by " #" and an empty number.
				if (num != -1)
				{
					switch (num)
					{
					case 0:
						questNumber = DataManager<QuestDataManager, QuestData>.Instance.GetQuestNumberByQuestID(empty3);
						break;
					case 1:
						questNumber = DataManager<QuestDataManager_1, QuestData>.Instance.GetQuestNumberByQuestID(empty3);
						break;
					case 2:
						questNumber = DataManager<QuestDataManager_2, QuestData>.Instance.GetQuestNumberByQuestID(empty3);
						break;
					}
				}
				empty = LORNETIALocalization.Get(leagueNameByQuestID2) + " #" + questNumber;
				break;
			}
			case "tier":
				empty = empty3;
				break;
			}
		}
		return empty;
	}

	private string ColorHexTag(Color32 color)
	{
		string text = ColorToHex(color);
		return "<color=#" + text + ">";
	}

	private string ColorToHex(Color32 color)
	{
		return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
	}

	private Color HexToColor(string hex)
	{
		return new Color32(byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber), byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber), byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber), byte.MaxValue);
	}

	/// <summary>
	/// The order here matters. ConditionType must be set before ParseCompletionType runs, because
	/// that method reads it for item lookups.
	/// </summary>
	public override void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "PointType", string.Empty);
		_PointType = TFUtils.LoadString(dict, "PointType", string.Empty);
		_PointTypeDescription = TFUtils.LoadLocalizedString(dict, "PointTypeDescription", string.Empty);
		_CompletionCondition = TFUtils.LoadString(dict, "CompletionCondition", string.Empty);
		_CompletionCount = TFUtils.LoadInt(dict, "CompletionCount", 0);
		_CompletionType1 = TFUtils.LoadString(dict, "CompletionType1", string.Empty);
		_CompletionType2 = TFUtils.LoadString(dict, "CompletionType2", string.Empty);
		// BonusPoint is the fallback score. A non-zero Score column replaces it, e.g. BonusPoint 5
		// with Score 20 gives 20, and Score 0 keeps 5.
		_Score = TFUtils.LoadInt(dict, "BonusPoint", 0);
		int num = TFUtils.LoadInt(dict, "Score", 0);
		if (num != 0)
		{
			_Score = num;
		}
		LinkUri = TFUtils.LoadString(dict, "LinkUri", string.Empty);
		// Unknown or empty conditions default to Victory.
		ConditionType = MissionType.Victory;
		switch (CompletionCondition)
		{
		case "win":
			ConditionType = MissionType.Victory;
			break;
		case "levelSS":
			ConditionType = MissionType.SS_Levelup;
			break;
		case "gacha":
			ConditionType = MissionType.Loot;
			break;
		case "item":
			ConditionType = MissionType.UseItem;
			break;
		case "evo":
			ConditionType = MissionType.Enhance;
			break;
		case "ability":
			ConditionType = MissionType.Moves_Levelup;
			break;
		case "poster":
			ConditionType = MissionType.Posters;
			break;
		case "levelAbility":
			ConditionType = MissionType.Moves;
			break;
		case "factionJoin":
			ConditionType = MissionType.FactionJoin;
			break;
		case "factionBeg":
			ConditionType = MissionType.FactionBeg;
			break;
		case "factionHelp":
			ConditionType = MissionType.FactionHelp;
			break;
		case "Talent":
			ConditionType = MissionType.Talent;
			break;
		case "Rarity":
			ConditionType = MissionType.Rarity;
			break;
		case "expendItem":
			ConditionType = MissionType.ExpendItem;
			break;
		case "obtainItem":
			ConditionType = MissionType.ObtainItem;
			break;
		}
		CompletionProgress = TFUtils.LoadInt(dict, "CompletionProgress", 0);
		CompletionTypeDisplay1 = ParseCompletionType(CompletionType1);
		CompletionTypeDisplay2 = ParseCompletionType(CompletionType2);
	}

	public string GetSSClassName(string color)
	{
		switch (color)
		{
		case "Black":
			return LORNETIALocalization.Get("!!CLASS_BLACK");
		case "Red":
			return LORNETIALocalization.Get("!!CLASS_RED");
		case "Blue":
			return LORNETIALocalization.Get("!!CLASS_BLUE");
		case "Green":
			return LORNETIALocalization.Get("!!CLASS_GREEN");
		case "Yellow":
			return LORNETIALocalization.Get("!!CLASS_YELLOW");
		case "Purple":
			return LORNETIALocalization.Get("!!CLASS_PURPLE");
		default:
			return string.Empty;
		}
	}

	public Color GetRGB(string color)
	{
		switch (color)
		{
		case "Black":
			return Color.black;
		case "Red":
			return Color.red;
		case "Blue":
			return Color.blue;
		case "Green":
			return Color.green;
		case "Yellow":
			return Color.yellow;
		case "Purple":
			return Color.magenta;
		default:
			return Color.black;
		}
	}
}
/// <summary>
/// Declares the managers whose data ParseCompletionType reads, so that they are registered as
/// dependencies of this one.
/// </summary>
public class RBEPointMethodDataManager : DataManager<RBEPointMethodDataManager, RBEPointMethodData>
{
	public RBEPointMethodDataManager()
	{
		AddDependency(DataManager<CurrencyDataManager, CurrencyData>.Instance);
		AddDependency(DataManager<LeagueDataManager, LeagueData>.Instance);
		AddDependency(DataManager<QuestDataManager, QuestData>.Instance);
		AddDependency(DataManager<QuestDataManager_1, QuestData>.Instance);
		AddDependency(DataManager<QuestDataManager_2, QuestData>.Instance);
	}

	protected override string BuildFilePath()
	{
		return Path.Combine("Blueprints", "db_RBEPointMethods.json");
	}
}
