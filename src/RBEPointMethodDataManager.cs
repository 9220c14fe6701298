/*
 * Turns each row of the point-method table into an RBEPointMethodData and serves the rows through
 * a manager keyed by PointType. Populate copies the raw fields and resolves Score and
 * ConditionType. Only then does it run ParseCompletionType on both completion types, because that
 * parser reads ConditionType and queries the currency, league and quest managers that the
 * manager's constructor registers as dependencies. The two completion-type display strings are
 * computed once at load and stored, while CompletionConditionDisplay is rebuilt on each read.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using MisaFen;

public class RBEPointMethodData : LoadableData
{
	private string _PointType;

	private string _PointTypeDescription;

	private string _CompletionCondition;

	private int _CompletionCount;

	private string _CompletionType1;

	private string _CompletionType2;

	private int _Score;

	/// <summary>
	/// Public and writable, unlike the other row fields; Populate seeds it from the optional
	/// CompletionProgress column and defaults it to 0.
	/// </summary>
	public int CompletionProgress;




	public string PointType => _PointType;

	public string PointTypeDescription => _PointTypeDescription;

	public string CompletionCondition => _CompletionCondition;

	public int CompletionCount => _CompletionCount;

	public string CompletionType1 => _CompletionType1;

	public string CompletionType2 => _CompletionType2;

	public int Score => _Score;

	/// <summary>
	/// Set by Populate from CompletionCondition; ParseCompletionType branches on it, so it has to
	/// be assigned before that parser runs.
	/// </summary>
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
	/// Conditions other than the five listed give an empty label, and levelSS and levelAbility
	/// share the same !!LEVEL text.
	/// </summary>
	public string CompletionConditionDisplay
	{
		get
		{
			string label = string.Empty;
			switch (CompletionCondition)
			{
			case "levelSS":
				label = LORNETIALocalization.Get("!!LEVEL");
				break;
			case "win":
				label = LORNETIALocalization.Get("!!WIN");
				break;
			case "levelAbility":
				label = LORNETIALocalization.Get("!!LEVEL");
				break;
			case "Talent":
				label = LORNETIALocalization.Get("!!TALENT");
				break;
			case "Rarity":
				label = LORNETIALocalization.Get("!!RARITY");
				break;
			}
			return label;
		}
	}

	/// <summary>
	/// Splits the input on ':' into a key and a value, then maps the pair to display text; only the
	/// first two parts are used, so "a:b:c" reads as key a, value b. Input without ':' leaves the
	/// key empty, so no case below matches. The result is then the input itself, or, for ExpendItem
	/// and ObtainItem conditions, the upper-cased currency name when a currency with that ID
	/// exists.
	/// </summary>
	public string ParseCompletionType(string input)
	{
		string display = string.Empty;
		string[] parts = input.Split(':');
		string key = string.Empty;
		string value = string.Empty;
		if (parts.Length > 1)
		{
			key = parts[0];
			value = parts[1];
		}
		else
		{
			display = input;
			if (ConditionType == MissionType.ExpendItem || ConditionType == MissionType.ObtainItem)
			{
				CurrencyData currency = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(display);
				if (currency != null)
				{
					display = currency.CurrencyName.ToUpper();
				}
			}
		}
		if (key != null)
		{
			string leagueName;
			int managerIndex;
			switch (key)
			{
			// Appends the mode text to the still-empty display, e.g. "difficulty:hard" gives the
			// !!MODE_HARD text; an unlisted mode leaves the result empty.
			case "difficulty":
				if (value == "normal")
				{
					display += LORNETIALocalization.Get("!!MODE_NORMAL");
					break;
				}
				if (value == "hard")
				{
					display += LORNETIALocalization.Get("!!MODE_HARD");
					break;
				}
				if (value == "hell")
				{
					display += LORNETIALocalization.Get("!!MODE_HELL");
				}
				break;
			// The value is checked against two sets in turn: a Color_ value yields the class name,
			// then a Rarity_ value overwrites display with its digit, e.g. "group:Rarity_2" gives
			// "2". A value in neither set leaves display empty.
			case "group":
				if (!(value == "Color_Black"))
				{
					if (value == "Color_Red")
					{
						display = GetSSClassName("Red");
					}
					else if (value == "Color_Yellow")
					{
						display = GetSSClassName("Yellow");
					}
					else if (value == "Color_Purple")
					{
						display = GetSSClassName("Purple");
					}
					else if (value == "Color_Green")
					{
						display = GetSSClassName("Green");
					}
					else if (value == "Color_Blue")
					{
						display = GetSSClassName("Blue");
					}
				}
				else
				{
					display = GetSSClassName("Black");
				}
				if (value == "Rarity_1")
				{
					display = "1";
				}
				else if (value == "Rarity_2")
				{
					display = "2";
				}
				else if (value == "Rarity_3")
				{
					display = "3";
				}
				break;
			case "league":
				display = LORNETIALocalization.Get(DataManager<LeagueDataManager, LeagueData>.Instance.GetLeagueNameByID(value));
				break;
			// Asks the three quest managers in order and records which one first returns a
			// non-empty league name, so the quest number is read from that same manager. If none
			// knows the ID, managerIndex stays -1 and questNumber stays empty, so the text ends in
			// " #" with no number.
			case "quest":
			{
				leagueName = string.Empty;
				string questNumber = string.Empty;
				managerIndex = -1;
				leagueName = DataManager<QuestDataManager, QuestData>.Instance.GetLeagueNameByQuestID(value);
				if (leagueName != string.Empty)
				{
					managerIndex = 0;
				}
				else
				{
					leagueName = DataManager<QuestDataManager_1, QuestData>.Instance.GetLeagueNameByQuestID(value);
					if (leagueName != string.Empty)
					{
						managerIndex = 1;
					}
					else
					{
						leagueName = DataManager<QuestDataManager_2, QuestData>.Instance.GetLeagueNameByQuestID(value);
						if (leagueName != string.Empty)
						{
							managerIndex = 2;
						}
					}
				}
				if (managerIndex != -1)
				{
					switch (managerIndex)
					{
					case 0:
						questNumber = DataManager<QuestDataManager, QuestData>.Instance.GetQuestNumberByQuestID(value);
						break;
					case 1:
						questNumber = DataManager<QuestDataManager_1, QuestData>.Instance.GetQuestNumberByQuestID(value);
						break;
					case 2:
						questNumber = DataManager<QuestDataManager_2, QuestData>.Instance.GetQuestNumberByQuestID(value);
						break;
					}
				}
				display = LORNETIALocalization.Get(leagueName) + " #" + questNumber;
				break;
			}
			// Tier values pass through unchanged as the display text.
			case "tier":
				display = value;
				break;
			}
		}
		return display;
	}

	private string ColorHexTag(Color32 color)
	{
		return "<color=#" + ColorToHex(color) + ">";
	}

	/// <summary>
	/// Writes two uppercase hex digits per channel and drops alpha, e.g. (255, 128, 0) gives
	/// "FF8000", and ColorHexTag then wraps it as "&lt;color=#FF8000&gt;".
	/// </summary>
	private string ColorToHex(Color32 color)
	{
		return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
	}

	/// <summary>
	/// Reads exactly the first six characters as RR, GG and BB, with alpha fixed at 255; a shorter
	/// string makes Substring throw, and non-hex digits make byte.Parse throw.
	/// </summary>
	private Color HexToColor(string hex)
	{
		return new Color32(byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber), byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber), byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber), byte.MaxValue);
	}

	public override void Populate(Dictionary<string, object> dict)
	{
		// ID and PointType come from the same column, which is what lets the group managers look
		// rows up by their PointType.
		ID = TFUtils.LoadString(dict, "PointType", string.Empty);
		_PointType = TFUtils.LoadString(dict, "PointType", string.Empty);
		_PointTypeDescription = TFUtils.LoadLocalizedString(dict, "PointTypeDescription", string.Empty);
		_CompletionCondition = TFUtils.LoadString(dict, "CompletionCondition", string.Empty);
		_CompletionCount = TFUtils.LoadInt(dict, "CompletionCount", 0);
		_CompletionType1 = TFUtils.LoadString(dict, "CompletionType1", string.Empty);
		_CompletionType2 = TFUtils.LoadString(dict, "CompletionType2", string.Empty);
		// BonusPoint is the fallback score and a non-zero Score column replaces it, e.g.
		// BonusPoint 5 with Score 0 gives 5, and with Score 12 gives 12.
		_Score = TFUtils.LoadInt(dict, "BonusPoint", 0);
		int score = TFUtils.LoadInt(dict, "Score", 0);
		if (score != 0)
		{
			_Score = score;
		}
		LinkUri = TFUtils.LoadString(dict, "LinkUri", string.Empty);
		// Any condition string not listed in the switch, including an empty one, keeps this
		// Victory default.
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
		// Must come after the ConditionType switch, since the parser uses ConditionType to resolve
		// item conditions to currency names.
		CompletionTypeDisplay1 = ParseCompletionType(CompletionType1);
		CompletionTypeDisplay2 = ParseCompletionType(CompletionType2);
	}

	/// <summary>
	/// Colors not listed give an empty string.
	/// </summary>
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

	/// <summary>
	/// Purple maps to magenta, and any unlisted color falls back to black.
	/// </summary>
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
public class RBEPointMethodDataManager : DataManager<RBEPointMethodDataManager, RBEPointMethodData>
{
	public RBEPointMethodDataManager()
	{
		// These are the managers that ParseCompletionType queries while rows are being populated.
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
