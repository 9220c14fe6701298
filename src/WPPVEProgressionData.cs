/*
 * Keeps a player's PVE progress as three nested string-keyed dictionary trees and answers unlock,
 * star, completion and sim questions from them. UpdatePVEProgress fills MapNodeStatus and
 * MapNodePersistentStatus from a server dictionary by walking books, difficulties, leagues and
 * quests, and files each one under questline, difficulty index, league ID and quest ID.
 * NewLabelStatus has the same shape, holding UI flags plus an unlock_seq branch of pending unlock
 * notices, and LoadFromDict loads it from save data. Every read and write goes through
 * GetTargetObject, and many lookups pass _add true at the upper levels, so a query can leave empty
 * nodes behind. AddQuestToCompList is the main write after a battle: it raises a quest's star
 * count, then unlocks the next difficulty, the follow-on league and league completion as each
 * questline's rules allow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaFen;
using MiniJSON;
using Multiplayer;
using UnityEngine;

/// <summary>
/// Several methods read Singleton&lt;PlayerInfoScript&gt;.Instance.SaveData.PVEProgressionData
/// instead of this, so they only give consistent answers when called on that saved instance.
/// </summary>
public class WPPVEProgressionData
{
	public WPPVEProgressionData()
	{
	}

	public string LastActiveQuest
	{
		get
		{
			return this._LastActiveQuest;
		}
		set
		{
			this._LastActiveQuest = value;
		}
	}

	public string LastActiveQuestMain
	{
		get
		{
			return this._LastActiveQuestMain;
		}
		set
		{
			this._LastActiveQuestMain = value;
		}
	}

	/// <summary>
	/// Starts as an empty string, while LastActiveQuest and LastActiveQuestMain start as null.
	/// </summary>
	public string WonQuestInLastPVEBattle
	{
		get
		{
			return this._WonQuestInLastPVEBattle;
		}
		set
		{
			this._WonQuestInLastPVEBattle = value;
		}
	}

	public int EarnedFactionXP
	{
		get
		{
			return this._EarnedFactionXP;
		}
		set
		{
			this._EarnedFactionXP = value;
		}
	}

	public bool RatingRequestTrigger
	{
		get
		{
			return this._RatingRequestTrigger;
		}
		set
		{
			this._RatingRequestTrigger = value;
		}
	}

	/// <summary>
	/// Reads the save-data form. AlreadyCollectedItems and TutorialsDone are indexed directly, so a
	/// dictionary lacking either key throws KeyNotFoundException, while a missing LastActiveQuest
	/// falls back to an empty string. The map status trees are not read here;
	/// DeserializePVEProgress fills them.
	/// </summary>
	public void LoadFromDict(Dictionary<string, object> dict)
	{
		this.LastActiveQuest = TFUtils.LoadString(dict, "LastActiveQuest", string.Empty);
		this.DeserializeQuestProgression(dict);
		this.DeserializeAlreadyCollectedItems((object[])dict["AlreadyCollectedItems"]);
		// Completed tutorials are not kept on this object; the array goes straight to the
		// TutorialDataManager singleton.
		DataManager<TutorialDataManager, TutorialState>.Instance.Deserialize((object[])dict["TutorialsDone"]);
	}

	/// <summary>
	/// Replaces rather than merges, because the list is cleared first. Each element is cast to
	/// string, so a non-string element throws InvalidCastException.
	/// </summary>
	private void DeserializeAlreadyCollectedItems(object[] nodeArray)
	{
		this.AlreadyCollectedItems.Clear();
		foreach (object node in nodeArray)
		{
			this.AlreadyCollectedItems.Add((string)node);
		}
	}

	/// <summary>
	/// Clears the given list and refills it from the array, casting each element to string.
	/// </summary>
	private void DeserializeCompletedMapNodes(List<string> _list, object[] nodeArray)
	{
		_list.Clear();
		foreach (object node in nodeArray)
		{
			_list.Add((string)node);
		}
	}

	/// <summary>
	/// Same clear-and-refill as DeserializeCompletedMapNodes, on whichever list is passed in.
	/// </summary>
	private void DeserializeUnlockedAndNeverPlayedMapNodes(List<string> _list, object[] nodeArray)
	{
		_list.Clear();
		foreach (object node in nodeArray)
		{
			_list.Add((string)node);
		}
	}

	/// <summary>
	/// Same clear-and-refill as the two methods above.
	/// </summary>
	private void DeserializeUnlockedMapNodes(List<string> _list, object[] nodeArray)
	{
		_list.Clear();
		foreach (object node in nodeArray)
		{
			_list.Add((string)node);
		}
	}

	/// <summary>
	/// The label tree is taken by reference from the save dictionary, so later edits to
	/// NewLabelStatus also change that dictionary. When the key is absent, the current
	/// NewLabelStatus and everything already in it are kept.
	/// </summary>
	private void DeserializeQuestProgression(Dictionary<string, object> dict)
	{
		// The key carries the same "2.0" text as MapStatusDataVersion, written out inline.
		string key = "QuestNewStatus-2.0";
		if (dict.ContainsKey(key))
		{
			this.NewLabelStatus = (Dictionary<string, object>)dict[key];
		}
		string text = Json.Serialize(this.NewLabelStatus);
	}

	/// <summary>
	/// Compares book_id with the book of the league that owns default-difficulty quest
	/// Q_Book_1_A_001, and returns false if that quest or its league cannot be found.
	/// </summary>
	private bool IsMainBook(string book_id)
	{
		QuestData dataWithDifficulty = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty("Q_Book_1_A_001", (int)QUEST_DIFFICULTY_TYPE.DEFAULT);
		return dataWithDifficulty != null && dataWithDifficulty.League != null && book_id == dataWithDifficulty.League.BookID;
	}

	/// <summary>
	/// Returns the child dictionary under key, creating and attaching an empty one when the key is
	/// absent. If the key holds something other than a dictionary, the as cast yields null and the
	/// stored value is left in place.
	/// </summary>
	private Dictionary<string, object> GetOrAddDictionary(Dictionary<string, object> source_dict, string key)
	{
		Dictionary<string, object> result = null;
		if (source_dict.ContainsKey(key))
		{
			result = (source_dict[key] as Dictionary<string, object>);
		}
		else
		{
			result = new Dictionary<string, object>();
			source_dict.Add(key, result);
		}
		return result;
	}

	/// <summary>
	/// Copies one quest's server fields into its node under league_dict and returns a star value
	/// for counting. It returns -1 for a quest in new_list, otherwise the server's stars; with
	/// opponent_damage but no stars it returns -1 and stores no star, and with neither it returns
	/// 0. ParseLeague counts only values above zero as starred.
	/// </summary>
	private int ParseQuest(string book_id, string difficulty_id, string league_id, string quest_id, List<string> new_list, Dictionary<string, object> quest_dict, Dictionary<string, object> league_dict)
	{
		Dictionary<string, object> quest_node = this.GetOrAddDictionary(league_dict, quest_id);
		int star = 0;
		if (quest_dict.ContainsKey("opponent_damage"))
		{
			quest_node["opponent_damage"] = TFUtils.LoadList<float>(quest_dict, "opponent_damage");
			star = -1;
		}
		if (quest_dict.ContainsKey("winner_ids"))
		{
			quest_node["winner_ids"] = TFUtils.LoadList<string>(quest_dict, "winner_ids");
		}
		if (quest_dict.ContainsKey("played"))
		{
			quest_node["played"] = TFUtils.LoadInt(quest_dict, "played");
		}
		if (quest_dict.ContainsKey("refresh_time"))
		{
			quest_node["refresh_time"] = TFUtils.LoadString(quest_dict, "refresh_time");
		}
		// A quest in the league's new list is stored as -1 (unlocked, no result yet) even when the
		// server also sent stars for it.
		if (new_list != null && new_list.Contains(quest_id))
		{
			star = -1;
			quest_node["star"] = star;
		}
		else if (quest_dict.ContainsKey("stars"))
		{
			star = Convert.ToInt32(quest_dict["stars"]);
			quest_node["star"] = star;
		}
		return star;
	}

	/// <summary>
	/// Merges one league into difficulty_dict and returns true when every quest of that difficulty
	/// has stars. The transaction ID and free-play count go to FightCardManager, not into the tree.
	/// Example: if QuestsWithDifficulty[1] holds 4 quests, 4 starred quests at difficulty "1"
	/// return true and 3 return false.
	/// </summary>
	private bool ParseLeague(string book_id, string difficulty_id, string league_id, Dictionary<string, object> league_dict, Dictionary<string, object> difficulty_dict)
	{
		List<string> new_list = TFUtils.TryLoadList<string>(league_dict, "new");
		Dictionary<string, object> league_node = this.GetOrAddDictionary(difficulty_dict, league_id);
		// Existing values are replaced, so the same league can be merged into one target more
		// than once.
		if (league_dict.ContainsKey("character_ids"))
		{
			league_node["character_ids"] = TFUtils.TryLoadList<string>(league_dict, "character_ids");
		}
		if (league_dict.ContainsKey("total_talent"))
		{
			league_node["total_talent"] = TFUtils.LoadInt(league_dict, "total_talent");
		}
		if (league_dict.ContainsKey("unique_id"))
		{
			string transactionId = TFUtils.LoadString(league_dict, "unique_id");
			Singleton<FightCardManager>.Instance.SetLeagueTransID(league_id, transactionId);
		}
		if (league_dict.ContainsKey("used_free_plays"))
		{
			int freePlays = TFUtils.LoadInt(league_dict, "used_free_plays");
			Singleton<FightCardManager>.Instance.SetLeagueFreePlays(league_id, freePlays);
		}
		if (league_dict.ContainsKey("quests"))
		{
			Dictionary<string, object> quests = league_dict["quests"] as Dictionary<string, object>;
			int starred_count = 0;
			foreach (string quest_id in quests.Keys)
			{
				Dictionary<string, object> quest_dict = quests[quest_id] as Dictionary<string, object>;
				if (this.ParseQuest(book_id, difficulty_id, league_id, quest_id, new_list, quest_dict, league_node) > 0)
				{
					starred_count++;
				}
			}
			LeagueData league = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(league_id, true);
			if (league != null)
			{
				// difficulty_id arrives as "0", "1" or "2" from difficulty_map, so it converts
				// straight to an index into QuestsWithDifficulty.
				int difficulty_index = Convert.ToInt32(difficulty_id);
				if (league.QuestsWithDifficulty != null)
				{
					int count = league.QuestsWithDifficulty[difficulty_index].Count;
					// Starred quests beyond the data's quest count still pass this test.
					if (starred_count >= count)
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Routes each league of one difficulty to a heading node and records completed leagues in that
	/// heading's completed_list. When head_dict is given (any book but "Default"), every league
	/// goes under that book heading; when it is null, each league goes under its own questline name
	/// from GetDictHeadingFromLeague.
	/// </summary>
	private void ParseDifficulty(Dictionary<string, object> base_dict, string book_id, string difficulty_id, Dictionary<string, object> difficulty_dict, Dictionary<string, object> head_dict)
	{
		if (difficulty_dict.ContainsKey("leagues"))
		{
			bool heading_per_league = true;
			Dictionary<string, object> leagues = difficulty_dict["leagues"] as Dictionary<string, object>;
			Dictionary<string, object> difficulty_node = null;
			Dictionary<string, object> completed_list = null;
			if (head_dict != null)
			{
				difficulty_node = this.GetOrAddDictionary(head_dict, difficulty_id);
				completed_list = this.GetOrAddDictionary(difficulty_node, "completed_list");
				heading_per_league = false;
			}
			foreach (string league_id in leagues.Keys)
			{
				if (heading_per_league)
				{
					// head_dict is reassigned for each league here, so after the first pass the
					// flag, not head_dict being null, decides the routing.
					head_dict = this.GetOrAddDictionary(base_dict, this.GetDictHeadingFromLeague(league_id));
					difficulty_node = this.GetOrAddDictionary(head_dict, difficulty_id);
					completed_list = this.GetOrAddDictionary(difficulty_node, "completed_list");
				}
				Dictionary<string, object> league_dict = leagues[league_id] as Dictionary<string, object>;
				if (this.ParseLeague(book_id, difficulty_id, league_id, league_dict, difficulty_node))
				{
					// A league already in completed_list keeps its existing count.
					if (!completed_list.ContainsKey(league_id))
					{
						completed_list.Add(league_id, 1);
					}
				}
			}
		}
	}

	/// <summary>
	/// Uses the league's questline enum name, matching the questline keys that the query methods
	/// build with QuestLine.ToString(); leagues unknown to LeagueDataManager fall back to "Main".
	/// </summary>
	private string GetDictHeadingFromLeague(string league_id)
	{
		LeagueData data = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(league_id, true);
		if (data != null)
		{
			return data.QuestLine.ToString();
		}
		return "Main";
	}

	/// <summary>
	/// Picks one heading for a whole book from the first league found in the first difficulty that
	/// has leagues, in dictionary enumeration order. A book with no leagues is filed under its own
	/// ID.
	/// </summary>
	private string GetDictHeading(string book_id, Dictionary<string, object> book_dict)
	{
		if (book_dict.ContainsKey("difficulties"))
		{
			Dictionary<string, object> difficulties = book_dict["difficulties"] as Dictionary<string, object>;
			foreach (string key in difficulties.Keys)
			{
				Dictionary<string, object> difficulty_dict = difficulties[key] as Dictionary<string, object>;
				if (difficulty_dict.ContainsKey("leagues"))
				{
					Dictionary<string, object> leagues = difficulty_dict["leagues"] as Dictionary<string, object>;
					foreach (string league_id in leagues.Keys)
					{
						// Returns on the first key, so no later league of the book is looked at.
						return this.GetDictHeadingFromLeague(league_id);
					}
				}
			}
		}
		return book_id;
	}

	/// <summary>
	/// Difficulty names are translated through difficulty_map, so a name other than normal, hard or
	/// hell throws KeyNotFoundException.
	/// </summary>
	private void ParseBook(Dictionary<string, object> base_dict, string book_id, List<string> new_books, Dictionary<string, object> book_dict)
	{
		Dictionary<string, object> head_dict = null;
		// The "Default" book gets no shared heading, which makes ParseDifficulty file each of its
		// leagues under its own questline.
		if (book_id != "Default")
		{
			head_dict = this.GetOrAddDictionary(base_dict, this.GetDictHeading(book_id, book_dict));
		}
		if (book_dict.ContainsKey("difficulties"))
		{
			Dictionary<string, object> difficulties = book_dict["difficulties"] as Dictionary<string, object>;
			foreach (string key in difficulties.Keys)
			{
				Dictionary<string, object> difficulty_dict = difficulties[key] as Dictionary<string, object>;
				this.ParseDifficulty(base_dict, book_id, WPPVEProgressionData.difficulty_map[key], difficulty_dict, head_dict);
			}
		}
	}

	/// <summary>
	/// Merges a server dictionary into the status trees without clearing them. Books go into
	/// MapNodeStatus and lte_persistent_data books go into MapNodePersistentStatus, both through
	/// ParseBook. DeserializePVEProgress calls this after clearing, to get a full replace.
	/// </summary>
	public void UpdatePVEProgress(Dictionary<string, object> dict)
	{
		List<string> new_books = TFUtils.TryLoadList<string>(dict, "new");
		if (dict.ContainsKey("books"))
		{
			Dictionary<string, object> books = dict["books"] as Dictionary<string, object>;
			foreach (string book_id in books.Keys)
			{
				Dictionary<string, object> book_dict = books[book_id] as Dictionary<string, object>;
				this.ParseBook(this.MapNodeStatus, book_id, new_books, book_dict);
			}
		}
		if (dict.ContainsKey("lte_persistent_data"))
		{
			Dictionary<string, object> persistent_data = dict["lte_persistent_data"] as Dictionary<string, object>;
			if (persistent_data != null && persistent_data.ContainsKey("books"))
			{
				Dictionary<string, object> persistent_books = persistent_data["books"] as Dictionary<string, object>;
				foreach (string book_id in persistent_books.Keys)
				{
					Dictionary<string, object> book_dict = persistent_books[book_id] as Dictionary<string, object>;
					this.ParseBook(this.MapNodePersistentStatus, book_id, new_books, book_dict);
				}
			}
		}
		if (dict.ContainsKey("last_active_quest"))
		{
			// Only the last entry of the list is kept, and Enumerable.Last throws
			// InvalidOperationException on an empty list.
			this.LastActiveQuest = Enumerable.Last<string>(TFUtils.LoadList<string>(dict, "last_active_quest"));
		}
		if (dict.ContainsKey("last_active_quest_main"))
		{
			// Same last-entry rule as LastActiveQuest, applied to the main-questline value.
			this.LastActiveQuestMain = Enumerable.Last<string>(TFUtils.LoadList<string>(dict, "last_active_quest_main"));
		}
	}

	/// <summary>
	/// Clears both status trees before the update, so the result holds only the incoming payload.
	/// </summary>
	public void DeserializePVEProgress(Dictionary<string, object> dict)
	{
		string text = Json.Serialize(dict);
		this.MapNodeStatus.Clear();
		this.MapNodePersistentStatus.Clear();
		this.UpdatePVEProgress(dict);
		string text2 = Json.Serialize(this.MapNodeStatus);
	}

	/// <summary>
	/// Requests progress from the server for the current session and passes callback through to the
	/// request. The wait tied to GET_PVE_PROGRESS is registered before Execute starts the
	/// operation.
	/// </summary>
	public void RefreshPVEProgress(MessageCallback callback = null)
	{
		TFServerOp serverOp = Multiplayer.Multiplayer.GetPVEProgress(Singleton<SessionManager>.Instance.theSession, callback);
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_PVE_PROGRESS, null, serverOp);
		serverOp.Execute();
	}

	/// <summary>
	/// Adds or overwrites the int under _key. A null _o casts to null and nothing happens; a
	/// non-dictionary _o throws InvalidCastException.
	/// </summary>
	private void SetIntToTargetObject(object _o, string _key, int _value)
	{
		Dictionary<string, object> node = (Dictionary<string, object>)_o;
		if (node != null)
		{
			if (!node.ContainsKey(_key))
			{
				node.Add(_key, _value);
			}
			else
			{
				node[_key] = _value;
			}
		}
	}

	/// <summary>
	/// The single step used to walk every tree: it returns the child under _type, or null. With
	/// _add true a missing child is created as an empty dictionary; with false it stays missing. A
	/// null _o returns null, so a chain of calls carries a missing level down as null without
	/// throwing. Stored values are returned as they are, even when they are not dictionaries.
	/// </summary>
	private object GetTargetObject(object _o, string _type, bool _add)
	{
		object child = null;
		if (_o == null)
		{
			return child;
		}
		Dictionary<string, object> node = (Dictionary<string, object>)_o;
		if (node != null)
		{
			if (!node.ContainsKey(_type))
			{
				if (_add)
				{
					child = new Dictionary<string, object>();
					node.Add(_type, child);
				}
			}
			else
			{
				child = node[_type];
			}
		}
		return child;
	}

	/// <summary>
	/// Looks up the quest at that difficulty first; an unknown ID gives null, and the QuestData
	/// overload then returns at once.
	/// </summary>
	public void AddQuestToCompList(int _difficulty, string _quest, int _starCount = -1)
	{
		this.AddQuestToCompList(_difficulty, DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty(_quest, _difficulty), _starCount);
	}

	/// <summary>
	/// Writes the current server time in Unix seconds under "ts". ClearLimitedTimeLeagueProgress
	/// reads this value to age out leagues.
	/// </summary>
	private void UpdateTimeStamp(Dictionary<string, object> _o)
	{
		if (_o == null)
		{
			return;
		}
		string key = "ts";
		long now = TFUtils.ServerTimeUtc.UnixTimestamp();
		if (!_o.ContainsKey(key))
		{
			_o.Add(key, now);
		}
		else
		{
			_o[key] = now;
		}
	}

	public bool GetQuestStarCount(int _difficulty, QuestData _quest, out int _starCount)
	{
		return this.GetQuestStarCount(this.MapNodeStatus, _difficulty, _quest, out _starCount);
	}

	public bool GetQuestPersistentStarCount(int _difficulty, QuestData _quest, out int _starCount)
	{
		return this.GetQuestStarCount(this.MapNodePersistentStatus, _difficulty, _quest, out _starCount);
	}

	/// <summary>
	/// Fills _starCount from the tree and returns whether a quest node exists. A missing quest,
	/// league or node leaves -1 and returns false; a node without "star" gives 0 and returns true.
	/// The questline and difficulty levels are created if missing, but the league and quest levels
	/// are not.
	/// </summary>
	private bool GetQuestStarCount(Dictionary<string, object> _sourceDict, int _difficulty, QuestData _quest, out int _starCount)
	{
		_starCount = -1;
		if (_quest == null)
		{
			return false;
		}
		if (_quest.League == null)
		{
			return false;
		}
		object questlineNode = this.GetTargetObject(_sourceDict, _quest.League.QuestLine.ToString(), true);
		if (questlineNode == null)
		{
			return false;
		}
		object difficultyNode = this.GetTargetObject(questlineNode, _difficulty.ToString(), true);
		object leagueNode = this.GetTargetObject(difficultyNode, _quest.League.ID, false);
		object questNode = this.GetTargetObject(leagueNode, _quest.ID, false);
		if (questNode == null)
		{
			return false;
		}
		_starCount = this.GetQuestStarCount(questNode);
		return true;
	}

	/// <summary>
	/// Keeps the best result, so a lower value never overwrites a higher one. Example: stored 2 and
	/// new 1 leave 2; stored -1 and new 3 store 3. The unboxing cast needs the stored value to be a
	/// boxed int.
	/// </summary>
	private void UpdateQuestStarCount(Dictionary<string, object> _o, int _starCount)
	{
		if (_o == null)
		{
			return;
		}
		string key = "star";
		if (!_o.ContainsKey(key))
		{
			_o.Add(key, _starCount);
		}
		else if ((int)_o[key] < _starCount)
		{
			_o[key] = _starCount;
		}
	}

	/// <summary>
	/// Each call adds one to the league's count in completed_list, so a missing entry becomes 1 and
	/// an entry of 1 becomes 2. Leagues with QuestLine None are never recorded.
	/// </summary>
	public void AddLeagueToCompList(int _difficulty, LeagueData _league)
	{
		if (_league == null)
		{
			return;
		}
		if (_league.QuestLine == QuestLineEnum.None)
		{
			return;
		}
		object questlineNode = this.GetTargetObject(this.MapNodeStatus, _league.QuestLine.ToString(), true);
		if (questlineNode == null)
		{
			return;
		}
		object difficultyNode = this.GetTargetObject(questlineNode, _difficulty.ToString(), true);
		Dictionary<string, object> completedList = (Dictionary<string, object>)this.GetTargetObject(difficultyNode, "completed_list", true);
		if (completedList == null)
		{
			return;
		}
		if (!completedList.ContainsKey(_league.ID))
		{
			completedList.Add(_league.ID, 1);
		}
		else
		{
			completedList[_league.ID] = (int)completedList[_league.ID] + 1;
		}
	}

	/// <summary>
	/// Only presence in completed_list matters, not the count. The questline and difficulty nodes
	/// are created as a side effect of the lookup.
	/// </summary>
	public bool IsLeagueComplete(int _difficulty, LeagueData _league)
	{
		if (_league == null)
		{
			return false;
		}
		if (_league.QuestLine == QuestLineEnum.None)
		{
			return false;
		}
		object questlineNode = this.GetTargetObject(this.MapNodeStatus, _league.QuestLine.ToString(), true);
		if (questlineNode == null)
		{
			return false;
		}
		object difficultyNode = this.GetTargetObject(questlineNode, _difficulty.ToString(), true);
		Dictionary<string, object> completedList = (Dictionary<string, object>)this.GetTargetObject(difficultyNode, "completed_list", false);
		return completedList != null && completedList.ContainsKey(_league.ID);
	}

	/// <summary>
	/// Difficulties with no quests are skipped, so a league with quests only at difficulty 0 needs
	/// only that difficulty complete. A league with no quests at any difficulty returns true.
	/// </summary>
	public bool IsLeagueCompleteAllDifficulties(LeagueData _league)
	{
		for (int i = 0; i < Enumerable.Count<List<QuestData>>(_league.QuestsWithDifficulty); i++)
		{
			if (_league.QuestsWithDifficulty[i].Count != 0)
			{
				if (!this.IsLeagueComplete(i, _league))
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Post-battle entry point for an active league: it flags a first clear, records the result,
	/// then unlocks the player's NextQuests.
	/// </summary>
	public void ProcessUnlocks(int _diff, QuestData _quest, int _star)
	{
		LeagueData league = _quest.League;
		if (LeagueDataManager.IsLeagueActive(league))
		{
			int starCount = -1;
			// The count is read before AddQuestToCompList raises it, so clearfirsttime is set only
			// when the stored count was missing or -1 before this battle.
			this.GetQuestStarCount(_diff, _quest, out starCount);
			if (starCount < 1)
			{
				this.AddQuestToNewList(_diff, _quest, "clearfirsttime", 1);
			}
			this.AddQuestToCompList(_diff, _quest, _star);
			if (Singleton<PlayerInfoScript>.Instance.StateData.NextQuests != null)
			{
				foreach (QuestData questData in Singleton<PlayerInfoScript>.Instance.StateData.NextQuests)
				{
					// Quests that already have a node keep their stars and flags; only missing
					// ones are seeded with -1 and flagged new.
					if (!this.IsQuestUnlocked(_diff, questData, null))
					{
						this.AddQuestToCompList(_diff, questData, -1);
						this.AddQuestToNewList(_diff, questData, "new", 1);
					}
				}
			}
		}
	}

	/// <summary>
	/// Removes the quest node, dropping its stars and its unlocked state. The league node is
	/// created first if it was missing.
	/// </summary>
	public void Debug_RemoveQuestFromCompList(int _difficulty, QuestData _quest)
	{
		if (_quest == null)
		{
			return;
		}
		if (_quest.League == null)
		{
			return;
		}
		object questlineNode = this.GetTargetObject(this.MapNodeStatus, _quest.League.QuestLine.ToString(), true);
		if (questlineNode == null)
		{
			return;
		}
		object difficultyNode = this.GetTargetObject(questlineNode, _difficulty.ToString(), true);
		Dictionary<string, object> leagueNode = (Dictionary<string, object>)this.GetTargetObject(difficultyNode, _quest.League.ID, true);
		if (leagueNode == null)
		{
			return;
		}
		if (leagueNode.ContainsKey(_quest.ID))
		{
			leagueNode.Remove(_quest.ID);
		}
	}

	/// <summary>
	/// Records one result and applies the unlocks that follow from it; _starCount -1 marks the
	/// quest unlocked without a result. The league's ts is refreshed on every call. With 0 or more
	/// stars, the next difficulty of this league opens once every quest here has stars above zero
	/// and MiscParams allows it. Above 0, the quest's UnlockLeagueID league opens at the same
	/// difficulty and the questline completion rules run.
	/// </summary>
	public void AddQuestToCompList(int _difficulty, QuestData _quest, int _starCount = -1)
	{
		if (_quest == null)
		{
			return;
		}
		if (_quest.League == null)
		{
			return;
		}
		object questlineNode = this.GetTargetObject(this.MapNodeStatus, _quest.League.QuestLine.ToString(), true);
		if (questlineNode == null)
		{
			return;
		}
		object difficultyNode = this.GetTargetObject(questlineNode, _difficulty.ToString(), true);
		object leagueNode = this.GetTargetObject(difficultyNode, _quest.League.ID, true);
		object questNode = this.GetTargetObject(leagueNode, _quest.ID, true);
		this.UpdateTimeStamp((Dictionary<string, object>)leagueNode);
		this.UpdateQuestStarCount((Dictionary<string, object>)questNode, _starCount);
		if (_starCount >= 0)
		{
			int nextDifficulty = _difficulty + 1;
			// Skipped at the highest difficulty and when the next difficulty is already open, so
			// the new flags and unlock notice are raised only once.
			if (nextDifficulty < MiscParams.DifficultyTypeCount && !this.IsLeagueUnlocked(nextDifficulty, _quest.League))
			{
				int questCount;
				int clearedCount;
				float clearRate = this.LeagueQuestClearNodeRate(_difficulty, _quest.League, out questCount, out clearedCount);
				if (clearRate >= 1f && DataManager<MiscParams, DummyData>.Instance.CanLeagueUnlock(nextDifficulty, _quest.League))
				{
					this.AddUnlockedLeague(nextDifficulty, _quest.League);
					this.AddLeagueToNewList(nextDifficulty, _quest.League, "new", 1);
					Singleton<PVEStackCountManager>.Instance.AddUnseenMap(_quest.League.BookID, _quest.League.ID, nextDifficulty);
					// Both branches queue the same unlock_difficulty notice. They differ only in
					// whether the new_difficulty flag is sent for the book ID, through the string
					// overload that resolves IDs via LeagueDataManager, or for the league itself.
					if (!string.IsNullOrEmpty(_quest.League.BookID))
					{
						this.AddLeagueToNewList(nextDifficulty, _quest.League.BookID, "new_difficulty", 1);
						this.SetUnlockFeature("unlock_difficulty", _quest.League.ID, nextDifficulty.ToString());
					}
					else
					{
						this.AddLeagueToNewList(nextDifficulty, _quest.League, "new_difficulty", 1);
						this.SetUnlockFeature("unlock_difficulty", _quest.League.ID, nextDifficulty.ToString());
					}
				}
			}
		}
		if (_starCount > 0)
		{
			if (!string.IsNullOrEmpty(_quest.UnlockLeagueID))
			{
				if (!this.IsLeagueUnlocked(_difficulty, _quest.UnlockLeagueID))
				{
					this.AddUnlockedLeague(_difficulty, _quest.UnlockLeagueID);
					this.AddLeagueToNewList(_difficulty, _quest.UnlockLeagueID, "new", 1);
					Singleton<PVEStackCountManager>.Instance.AddUnseenMap(_quest.League.BookID, _quest.UnlockLeagueID, _difficulty);
					// unlockedLeague is used without a null check, so UnlockLeagueID must name a league
					// known to LeagueDataManager.
					LeagueData unlockedLeague = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(_quest.UnlockLeagueID, true);
					// A book notice is raised only when both leagues have book IDs and those IDs
					// differ; otherwise a league notice names the unlocked league.
					if (unlockedLeague.BookID != _quest.League.BookID && !string.IsNullOrEmpty(unlockedLeague.BookID) && !string.IsNullOrEmpty(_quest.League.BookID))
					{
						this.SetUnlockFeature("unlock_book", unlockedLeague.BookID, "1");
					}
					else
					{
						this.SetUnlockFeature("unlock_league", unlockedLeague.ID, "1");
					}
				}
			}
			int maxStars;
			int earnedStars;
			// Example: if MiscParams.QuestResultStarCount is 3 and the league has 4 quests at this
			// difficulty, maxStars is 12. Then 9 earned stars give a starRate of 0.75, and 3 of 4
			// quests with stars give a clearRate of 0.75.
			float starRate = this.LeagueQuestCompRate(_difficulty, _quest.League, out maxStars, out earnedStars, false);
			int questCount;
			int clearedCount;
			float clearRate = this.LeagueQuestClearNodeRate(_difficulty, _quest.League, out questCount, out clearedCount);
			switch (_quest.League.QuestLine)
			{
			// Main leagues are never added to completed_list by this switch.
			case QuestLineEnum.Main:
				break;
			case QuestLineEnum.Special:
				if (starRate >= 1f)
				{
					this.AddLeagueToCompList(_difficulty, _quest.League);
				}
				break;
			// Daily leagues need only some stars on every quest, not full stars. They raise
			// clear_daily_league once every difficulty that has quests is complete.
			case QuestLineEnum.Daily:
				if (clearRate >= 1f)
				{
					this.AddLeagueToCompList(_difficulty, _quest.League);
					if (this.IsLeagueCompleteAllDifficulties(_quest.League))
					{
						this.SetUnlockFeature("clear_daily_league", _quest.League.ID, "1");
					}
				}
				break;
			case QuestLineEnum.Recurrent:
				if (starRate >= 1f)
				{
					this.AddLeagueToCompList(_difficulty, _quest.League);
				}
				break;
			case QuestLineEnum.Event:
				if (starRate >= 1f)
				{
					this.AddLeagueToCompList(_difficulty, _quest.League);
				}
				break;
			default:
				break;
			}
		}
		// Runs on every call that gets past the null guards, whether or not anything unlocked.
		DataManager<GameAchievementDataDataManager, GameAchievementData>.Instance.CheckLeagueProgressAchievement();
	}

	/// <summary>
	/// Shortcut that looks up the quest and sets its "new" flag to 1.
	/// </summary>
	public void AddQuestToNewList(int _difficulty, string _quest)
	{
		this.AddQuestToNewList(_difficulty, DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty(_quest, _difficulty), "new", 1);
	}

	/// <summary>
	/// Sets a flag on the quest's node in NewLabelStatus and creates the path as needed. An
	/// existing key keeps its value, so a second call with another _value changes nothing.
	/// </summary>
	public void AddQuestToNewList(int _difficulty, QuestData _quest, string _key, int _value)
	{
		if (_quest == null)
		{
			return;
		}
		if (_quest.League == null)
		{
			return;
		}
		object questlineNode = this.GetTargetObject(this.NewLabelStatus, _quest.League.QuestLine.ToString(), true);
		if (questlineNode == null)
		{
			return;
		}
		object difficultyNode = this.GetTargetObject(questlineNode, _difficulty.ToString(), true);
		object leagueNode = this.GetTargetObject(difficultyNode, _quest.League.ID, true);
		Dictionary<string, object> questNode = (Dictionary<string, object>)this.GetTargetObject(leagueNode, _quest.ID, true);
		if (questNode != null && !questNode.ContainsKey(_key))
		{
			questNode.Add(_key, _value);
		}
	}

	/// <summary>
	/// Removes one flag from the quest's label node. The path is created if missing, so a call for
	/// a quest with no node leaves an empty node behind.
	/// </summary>
	public void RemoveQuestFromNewList(int _difficulty, QuestData _quest, string _key)
	{
		if (_quest == null)
		{
			return;
		}
		if (_quest.League == null)
		{
			return;
		}
		object questlineNode = this.GetTargetObject(this.NewLabelStatus, _quest.League.QuestLine.ToString(), true);
		if (questlineNode == null)
		{
			return;
		}
		object difficultyNode = this.GetTargetObject(questlineNode, _difficulty.ToString(), true);
		object leagueNode = this.GetTargetObject(difficultyNode, _quest.League.ID, true);
		Dictionary<string, object> questNode = (Dictionary<string, object>)this.GetTargetObject(leagueNode, _quest.ID, true);
		if (questNode != null && questNode.ContainsKey(_key))
		{
			questNode.Remove(_key);
		}
	}

	public Dictionary<string, object> GetQuestDictInNewList(int _difficulty, QuestData _quest, bool _autoadd = false)
	{
		return this.GetQuestDictIn(this.NewLabelStatus, _difficulty, _quest, _autoadd);
	}

	public Dictionary<string, object> GetQuestDictInStatusList(int _difficulty, QuestData _quest, bool _autoadd = false)
	{
		return this.GetQuestDictIn(this.MapNodeStatus, _difficulty, _quest, _autoadd);
	}

	public Dictionary<string, object> GetQuestPersistentStatusDict(int _difficulty, QuestData _quest, bool _autoadd)
	{
		return this.GetQuestDictIn(this.MapNodePersistentStatus, _difficulty, _quest, _autoadd);
	}

	/// <summary>
	/// Reads from the saved progression singleton, not from this instance. It returns false when
	/// the quest has no status node, leaving _remaining at int.MaxValue. With no "played" entry it
	/// returns the full ReplayLimit, or false if the quest has no limit. Otherwise remaining is
	/// ReplayLimit minus played: limit 5 and played 2 give 3, and played above the limit gives a
	/// negative value.
	/// </summary>
	public bool GetLimitedPlayInfo(int _diff, QuestData _quest, out int _remaining, out string _refreshTimer)
	{
		_remaining = int.MaxValue;
		_refreshTimer = string.Empty;
		WPPVEProgressionData pveprogressionData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
		Dictionary<string, object> questDictInStatusList = pveprogressionData.GetQuestDictInStatusList(_diff, _quest, false);
		if (questDictInStatusList == null)
		{
			return false;
		}
		if (questDictInStatusList.ContainsKey("refresh_time"))
		{
			_refreshTimer = TFUtils.LoadString(questDictInStatusList, "refresh_time");
		}
		if (questDictInStatusList == null || !questDictInStatusList.ContainsKey("played"))
		{
			if (_quest.ReplayLimit > 0)
			{
				_remaining = _quest.ReplayLimit;
				return true;
			}
			return false;
		}
		else
		{
			_remaining = _quest.ReplayLimit - TFUtils.LoadInt(questDictInStatusList, "played");
		}
		return true;
	}

	/// <summary>
	/// Only the questline level is always created; _autoadd decides for the difficulty, league and
	/// quest levels. With _autoadd false, any missing level gives null.
	/// </summary>
	public Dictionary<string, object> GetQuestDictIn(Dictionary<string, object> _dict, int _difficulty, QuestData _quest, bool _autoadd)
	{
		if (_quest == null)
		{
			return null;
		}
		if (_quest.League == null)
		{
			return null;
		}
		object questlineNode = this.GetTargetObject(_dict, _quest.League.QuestLine.ToString(), true);
		if (questlineNode == null)
		{
			return null;
		}
		object difficultyNode = this.GetTargetObject(questlineNode, _difficulty.ToString(), _autoadd);
		object leagueNode = this.GetTargetObject(difficultyNode, _quest.League.ID, _autoadd);
		return (Dictionary<string, object>)this.GetTargetObject(leagueNode, _quest.ID, _autoadd);
	}

	public Dictionary<string, object> GetLeagueDictInNewList(int _difficulty, LeagueData _league, bool _autoadd)
	{
		return this.GetLeagueDict(this.NewLabelStatus, _difficulty, _league, _autoadd);
	}

	public Dictionary<string, object> GetLeagueDictInStatusList(int _difficulty, LeagueData _league, bool _autoadd)
	{
		return this.GetLeagueDict(this.MapNodeStatus, _difficulty, _league, _autoadd);
	}

	/// <summary>
	/// Unlike GetQuestDictIn, _autoadd here also governs the questline level, so a read with false
	/// creates nothing.
	/// </summary>
	public Dictionary<string, object> GetLeagueDict(Dictionary<string, object> _dict, int _difficulty, LeagueData _league, bool _autoadd)
	{
		if (_league == null)
		{
			return null;
		}
		object questlineNode = this.GetTargetObject(_dict, _league.QuestLine.ToString(), _autoadd);
		if (questlineNode == null)
		{
			return null;
		}
		object difficultyNode = this.GetTargetObject(questlineNode, _difficulty.ToString(), _autoadd);
		return (Dictionary<string, object>)this.GetTargetObject(difficultyNode, _league.ID, _autoadd);
	}

	/// <summary>
	/// Drops league nodes from the Daily, Recurrent and Event questlines of MapNodeStatus at every
	/// difficulty when the league is inactive or its ts is more than 518,400 seconds old. The
	/// completed_list entry is never removed, and neither are leagues unknown to LeagueDataManager
	/// or active leagues without a ts.
	/// </summary>
	public void ClearLimitedTimeLeagueProgress()
	{
		List<string> questlines = new List<string>();
		questlines.Add(QuestLineEnum.Daily.ToString());
		questlines.Add(QuestLineEnum.Recurrent.ToString());
		questlines.Add(QuestLineEnum.Event.ToString());
		for (int i = 0; i < MiscParams.DifficultyTypeCount; i++)
		{
			// IDs are collected first and removed only after enumeration ends, because removing
			// from a Dictionary while enumerating it throws InvalidOperationException.
			List<string> staleLeagues = new List<string>();
			foreach (string questline in questlines)
			{
				object questlineNode = this.GetTargetObject(this.MapNodeStatus, questline, false);
				if (questlineNode != null)
				{
					Dictionary<string, object> difficultyNode = (Dictionary<string, object>)this.GetTargetObject(questlineNode, i.ToString(), false);
					if (difficultyNode != null)
					{
						using (Dictionary<string, object>.Enumerator enumerator = difficultyNode.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								KeyValuePair<string, object> keyValuePair = enumerator.Current;
								if (!(keyValuePair.Key == "completed_list"))
								{
									string leagueId = keyValuePair.Key;
									LeagueData league = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(leagueId, true);
									if (league != null)
									{
										if (!league.Active)
										{
											staleLeagues.Add(leagueId);
										}
										else
										{
											Dictionary<string, object> leagueNode = (Dictionary<string, object>)keyValuePair.Value;
											if (leagueNode != null && leagueNode.ContainsKey("ts"))
											{
												ulong serverNow = TFUtils.ServerTimeUtc.UnixTimestamp();
												long now = (long)serverNow;
												long stamp = (long)serverNow;
												// If "ts" cannot be converted to a number, stamp stays
												// equal to now. The age test then fails and the league
												// is kept.
												try
												{
													stamp = Convert.ToInt64(leagueNode["ts"]);
												}
												catch
												{
												}
												// The now > stamp check keeps a stamp from the
												// future from counting as old. For example, now
												// 1,000,000 and ts 400,000 give 600,000 > 518,400,
												// so the league is removed.
												if (now > stamp && now - stamp > 518400L)
												{
													staleLeagues.Add(leagueId);
												}
											}
										}
									}
								}
							}
						}
					}
					foreach (string leagueId in staleLeagues)
					{
						difficultyNode.Remove(leagueId);
					}
					staleLeagues.Clear();
				}
			}
		}
	}

	/// <summary>
	/// Removes every key, completed_list included, from each difficulty node of the limited-time
	/// questlines. The questline and difficulty nodes stay behind as empty dictionaries.
	/// </summary>
	public void Debug_ClearAllLimitedTimeLeagueProgress()
	{
		List<string> questlines = new List<string>();
		questlines.Add(QuestLineEnum.Daily.ToString());
		questlines.Add(QuestLineEnum.Recurrent.ToString());
		questlines.Add(QuestLineEnum.Event.ToString());
		string text = Json.Serialize(this.MapNodeStatus);
		for (int i = 0; i < MiscParams.DifficultyTypeCount; i++)
		{
			List<string> keysToRemove = new List<string>();
			foreach (string questline in questlines)
			{
				object questlineNode = this.GetTargetObject(this.MapNodeStatus, questline, false);
				if (questlineNode != null)
				{
					Dictionary<string, object> difficultyNode = (Dictionary<string, object>)this.GetTargetObject(questlineNode, i.ToString(), false);
					if (difficultyNode != null)
					{
						foreach (KeyValuePair<string, object> keyValuePair in difficultyNode)
						{
							keysToRemove.Add(keyValuePair.Key);
						}
					}
					foreach (string key in keysToRemove)
					{
						difficultyNode.Remove(key);
					}
					keysToRemove.Clear();
				}
			}
		}
		text = Json.Serialize(this.MapNodeStatus);
	}

	/// <summary>
	/// Removes one flag from every quest node of the league in NewLabelStatus. League-level flags
	/// such as new are boxed ints, so the cast throws and the catch skips them.
	/// </summary>
	public void ClearAllFlagInLeague(string _key, int _difficulty, LeagueData _league)
	{
		if (_league == null)
		{
			return;
		}
		Dictionary<string, object> leagueDictInNewList = this.GetLeagueDictInNewList(_difficulty, _league, false);
		if (leagueDictInNewList != null)
		{
			foreach (KeyValuePair<string, object> keyValuePair in leagueDictInNewList)
			{
				Dictionary<string, object> questNode = null;
				try
				{
					questNode = (Dictionary<string, object>)keyValuePair.Value;
				}
				catch
				{
					continue;
				}
				if (questNode != null)
				{
					if (questNode.ContainsKey(_key))
					{
						questNode.Remove(_key);
					}
				}
			}
		}
	}

	/// <summary>
	/// Removes the entries of one unlock type one at a time until GetUnlockFeature finds none, and
	/// returns whether any were removed.
	/// </summary>
	public bool ClearAllUnlockFeatures(string _type)
	{
		string unlockFeature = this.GetUnlockFeature(_type);
		bool result = false;
		while (unlockFeature != null)
		{
			this.RemoveUnlockFeature(_type, unlockFeature);
			unlockFeature = this.GetUnlockFeature(_type);
			result = true;
		}
		return result;
	}

	/// <summary>
	/// The non-short-circuit ordering (call first, then || anyCleared) makes every type get cleared. The
	/// save runs only when something actually changed.
	/// </summary>
	public void ClearAllUnlockFeatures()
	{
		bool anyCleared = false;
		anyCleared = (this.ClearAllUnlockFeatures("unlock_book") || anyCleared);
		anyCleared = (this.ClearAllUnlockFeatures("unlock_league") || anyCleared);
		anyCleared = (this.ClearAllUnlockFeatures("clear_daily_league") || anyCleared);
		anyCleared = (this.ClearAllUnlockFeatures("unlock_difficulty") || anyCleared);
		if (anyCleared)
		{
			Singleton<PlayerInfoScript>.Instance.SaveWP(null);
		}
	}

	/// <summary>
	/// Returns the first key the type's dictionary enumerates, or null when there is none. When
	/// unlock_seq exists, the type dictionary is created empty as a side effect; when unlock_seq is
	/// missing, the null parent means nothing is created.
	/// </summary>
	public string GetUnlockFeature(string _type)
	{
		object unlockSeq = this.GetTargetObject(this.NewLabelStatus, "unlock_seq", false);
		Dictionary<string, object> features = (Dictionary<string, object>)this.GetTargetObject(unlockSeq, _type, true);
		if (features != null)
		{
			foreach (KeyValuePair<string, object> keyValuePair in features)
			{
				if (keyValuePair.Key != null)
				{
					return keyValuePair.Key;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Same lookup as the one-argument overload, but it also returns the stored value, which
	/// SetUnlockFeature writes as a string.
	/// </summary>
	public string GetUnlockFeature(string _type, out object _value)
	{
		_value = null;
		object unlockSeq = this.GetTargetObject(this.NewLabelStatus, "unlock_seq", false);
		Dictionary<string, object> features = (Dictionary<string, object>)this.GetTargetObject(unlockSeq, _type, true);
		if (features != null)
		{
			foreach (KeyValuePair<string, object> keyValuePair in features)
			{
				if (keyValuePair.Key != null)
				{
					_value = keyValuePair.Value;
					return keyValuePair.Key;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Does nothing when unlock_seq is missing or the key is absent.
	/// </summary>
	public void RemoveUnlockFeature(string _type, string _key)
	{
		object unlockSeq = this.GetTargetObject(this.NewLabelStatus, "unlock_seq", false);
		Dictionary<string, object> features = (Dictionary<string, object>)this.GetTargetObject(unlockSeq, _type, true);
		if (features != null && features.ContainsKey(_key))
		{
			features.Remove(_key);
		}
	}

	/// <summary>
	/// Creates unlock_seq and the type dictionary as needed, and removes any earlier entry first,
	/// so each feature appears at most once per type with its latest value.
	/// </summary>
	public void SetUnlockFeature(string _type, string _feature, string _value)
	{
		object unlockSeq = this.GetTargetObject(this.NewLabelStatus, "unlock_seq", true);
		Dictionary<string, object> features = (Dictionary<string, object>)this.GetTargetObject(unlockSeq, _type, true);
		if (features != null)
		{
			if (features.ContainsKey(_feature))
			{
				features.Remove(_feature);
			}
			features.Add(_feature, _value);
		}
	}

	/// <summary>
	/// Counts quests in the league's status node whose star is below zero, which is the -1 left by
	/// an unlock without a result. Entries that are not dictionaries, such as ts, character_ids or
	/// total_talent, fail the cast and are skipped by the catch.
	/// </summary>
	public int CountNeverPlayedQuestInLeague(int _difficulty, LeagueData _league)
	{
		int count = 0;
		if (_league == null)
		{
			return count;
		}
		Dictionary<string, object> leagueDictInStatusList = this.GetLeagueDictInStatusList(_difficulty, _league, false);
		if (leagueDictInStatusList != null)
		{
			foreach (KeyValuePair<string, object> keyValuePair in leagueDictInStatusList)
			{
				Dictionary<string, object> questNode = null;
				try
				{
					questNode = (Dictionary<string, object>)keyValuePair.Value;
				}
				catch
				{
					continue;
				}
				if (questNode != null)
				{
					if (questNode.ContainsKey("star"))
					{
						if (TFUtils.LoadInt(questNode, "star", -1) < 0)
						{
							count++;
						}
					}
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Walks the league chain that starts at the first quest's league and follows each boss's
	/// UnlockLeagueID. At difficulty 0 it stops at the first league whose boss has no stars above
	/// zero, or at the last league in the chain. At other difficulties it walks the whole chain and
	/// returns the last league that is unlocked there, or the starting league if none is; each
	/// league on that path must have a boss quest.
	/// </summary>
	public LeagueData FindFurthestLeague(int _diff = 0)
	{
		QuestData firstQuest = DataManager<QuestDataManager, QuestData>.Instance.GetData("Q_Book_1_A_001", true);
		// While the first-time flow is unfinished and FTUE_V2 is on, the walk starts from the FTUE
		// quest's league instead.
		if (!Singleton<TutorialController>.Instance.IsFTUEComplete() && Singleton<UIManager>.Instance.FTUE_V2)
		{
			firstQuest = DataManager<QuestDataManager, QuestData>.Instance.GetData("Q_FTUE_001", true);
		}
		LeagueData furthestLeague = firstQuest.League;
		bool done = false;
		if (_diff == 0)
		{
			while (!done)
			{
				QuestData boss = furthestLeague.Quests.Find((QuestData m) => m.IsBoss);
				int bossStars = 0;
				// Stars are read from the saved singleton's progression. A missing boss leaves -1
				// here, which also ends the walk.
				Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.GetQuestStarCount(_diff, boss, out bossStars);
				if (bossStars <= 0)
				{
					done = true;
				}
				else
				{
					LeagueData previousLeague = furthestLeague;
					furthestLeague = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(boss.UnlockLeagueID, true);
					if (furthestLeague == null)
					{
						furthestLeague = previousLeague;
						done = true;
					}
				}
			}
		}
		else
		{
			LeagueData lastUnlocked = firstQuest.League;
			LeagueData league = lastUnlocked;
			while (!done)
			{
				QuestData boss = league.Quests.Find((QuestData m) => m.IsBoss);
				if (this.IsLeagueUnlocked(_diff, boss.League.ID))
				{
					lastUnlocked = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(boss.League.ID, true);
				}
				league = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(boss.UnlockLeagueID, true);
				if (league == null)
				{
					furthestLeague = lastUnlocked;
					done = true;
				}
			}
		}
		return furthestLeague;
	}

	/// <summary>
	/// Without a league it works at the default difficulty on the furthest league; with one it uses
	/// the player's game difficulty on that league. It returns the last quest in list order that is
	/// unlocked, has no stars above zero and sits on a main-path map node, or the league's boss
	/// when no quest qualifies.
	/// </summary>
	public QuestData FindFurthestQuest(LeagueData league = null)
	{
		QUEST_DIFFICULTY_TYPE difficulty = (league == null) ? QUEST_DIFFICULTY_TYPE.DEFAULT : (QUEST_DIFFICULTY_TYPE)Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();
		LeagueData leagueData = this.FindFurthestLeague((int)difficulty);
		if (league != null)
		{
			leagueData = league;
		}
		// The entry quest is the one whose ID ends in "01", or else the quest on map node Q1; it
		// can still end up null.
		QuestData entryQuest = leagueData.QuestsWithDifficulty[(int)difficulty].Find((QuestData m) => m.ID.EndsWith("01"));
		if (entryQuest == null)
		{
			MapNodeClass mapNodeClass = null;
			leagueData.MapTemplateData.MapNodesAssignDict.TryGetValue("Q1", out mapNodeClass);
			if (mapNodeClass != null)
			{
				entryQuest = mapNodeClass.Quest;
			}
		}
		// At the default difficulty, the entry quest of an unlocked league is seeded with -1, so
		// the loop below finds at least that quest unlocked.
		if (difficulty == QUEST_DIFFICULTY_TYPE.DEFAULT)
		{
			bool leagueLocked = !Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.IsLeagueUnlocked((int)difficulty, leagueData);
			if (!this.IsQuestUnlocked((int)difficulty, entryQuest, null) && !leagueLocked)
			{
				this.AddQuestToCompList((int)difficulty, entryQuest, -1);
			}
		}
		QuestData result = null;
		using (List<QuestData>.Enumerator enumerator = leagueData.QuestsWithDifficulty[(int)difficulty].GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				QuestData quest = enumerator.Current;
				if (Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.IsQuestUnlocked((int)difficulty, quest, null))
				{
					int stars = 0;
					Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.GetQuestStarCount((int)difficulty, quest, out stars);
					// The loop does not break, so a later qualifying quest replaces an earlier
					// one.
					if (stars <= 0)
					{
						string nodeId = string.Empty;
						foreach (KeyValuePair<string, MapNodeClass> keyValuePair in leagueData.MapTemplateData.MapNodesAssignDict)
						{
							if (keyValuePair.Value.NodeType == MAP_NODE_TYPE.QUEST && keyValuePair.Value.qid == quest.ID)
							{
								nodeId = keyValuePair.Key;
								break;
							}
						}
						if (!string.IsNullOrEmpty(nodeId) && leagueData.MapTemplateData.MapNodesAssignDict[nodeId].PathType == MAP_PATH_TYPE.MAIN_PATH)
						{
							result = quest;
						}
					}
				}
			}
		}
		if (result == null)
		{
			result = leagueData.QuestsWithDifficulty[(int)difficulty].Find((QuestData m) => m.IsBoss);
		}
		return result;
	}

	/// <summary>
	/// Follows the same boss chain to its end and returns the boss of the last league, whatever the
	/// player's progress. Both branches give the same result, and the chain must end or the walk
	/// never stops.
	/// </summary>
	public QuestData FindLastQuest(int _diff = 0)
	{
		QuestData firstQuest = DataManager<QuestDataManager, QuestData>.Instance.GetData("Q_Book_1_A_001", true);
		QuestData lastBoss = firstQuest;
		LeagueData leagueData = firstQuest.League;
		bool done = false;
		if (_diff == 0)
		{
			while (!done)
			{
				QuestData boss = leagueData.Quests.Find((QuestData m) => m.IsBoss);
				lastBoss = boss;
				leagueData = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(boss.UnlockLeagueID, true);
				if (leagueData == null)
				{
					done = true;
				}
			}
		}
		else
		{
			LeagueData bossLeague = firstQuest.League;
			LeagueData league = bossLeague;
			while (!done)
			{
				QuestData boss = league.Quests.Find((QuestData m) => m.IsBoss);
				lastBoss = boss;
				bossLeague = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(boss.League.ID, true);
				league = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(boss.UnlockLeagueID, true);
				if (league == null)
				{
					done = true;
				}
			}
		}
		return lastBoss;
	}

	/// <summary>
	/// Resolves the ID through LeagueDataManager; an ID that is not a league leaves the labels
	/// unchanged.
	/// </summary>
	public void AddLeagueToNewList(int _difficulty, string _league, string _key, int _value)
	{
		this.AddLeagueToNewList(_difficulty, DataManager<LeagueDataManager, LeagueData>.Instance.GetData(_league, true), _key, _value);
	}

	/// <summary>
	/// Sets a flag on the league's node in NewLabelStatus; an existing flag keeps its first value.
	/// </summary>
	public void AddLeagueToNewList(int _difficulty, LeagueData _league, string _key, int _value)
	{
		if (_league == null)
		{
			return;
		}
		object questlineNode = this.GetTargetObject(this.NewLabelStatus, _league.QuestLine.ToString(), true);
		if (questlineNode == null)
		{
			return;
		}
		object difficultyNode = this.GetTargetObject(questlineNode, _difficulty.ToString(), true);
		Dictionary<string, object> leagueNode = (Dictionary<string, object>)this.GetTargetObject(difficultyNode, _league.ID, true);
		if (leagueNode != null && !leagueNode.ContainsKey(_key))
		{
			leagueNode.Add(_key, _value);
		}
	}

	public void RemoveLeagueFromNewList(int _difficulty, LeagueData _league, string _key)
	{
		if (_league == null)
		{
			return;
		}
		object questlineNode = this.GetTargetObject(this.NewLabelStatus, _league.QuestLine.ToString(), true);
		if (questlineNode == null)
		{
			return;
		}
		object difficultyNode = this.GetTargetObject(questlineNode, _difficulty.ToString(), true);
		Dictionary<string, object> leagueNode = (Dictionary<string, object>)this.GetTargetObject(difficultyNode, _league.ID, true);
		if (leagueNode != null && leagueNode.ContainsKey(_key))
		{
			leagueNode.Remove(_key);
		}
	}

	/// <summary>
	/// Takes the questline name and node ID as raw strings, so it can mark IDs that have no
	/// LeagueData.
	/// </summary>
	public void AddLeagueToNewListWithKey(int _difficulty, string _questline, string _id, string _key, int _value)
	{
		object questlineNode = this.GetTargetObject(this.NewLabelStatus, _questline, true);
		if (questlineNode == null)
		{
			return;
		}
		object difficultyNode = this.GetTargetObject(questlineNode, _difficulty.ToString(), true);
		Dictionary<string, object> leagueNode = (Dictionary<string, object>)this.GetTargetObject(difficultyNode, _id, true);
		if (leagueNode != null && !leagueNode.ContainsKey(_key))
		{
			leagueNode.Add(_key, _value);
		}
	}

	/// <summary>
	/// The lookup creates the questline, difficulty and ID nodes when they are missing, so even a
	/// false answer leaves empty nodes behind.
	/// </summary>
	public bool IsKeyExistInNewList(int _difficulty, string _questline, string _id, string _key)
	{
		object questlineNode = this.GetTargetObject(this.NewLabelStatus, _questline, true);
		if (questlineNode == null)
		{
			return false;
		}
		object difficultyNode = this.GetTargetObject(questlineNode, _difficulty.ToString(), true);
		Dictionary<string, object> leagueNode = (Dictionary<string, object>)this.GetTargetObject(difficultyNode, _id, true);
		return leagueNode != null && leagueNode.ContainsKey(_key);
	}

	public void RemoveKeyInNewList(int _difficulty, string _questline, string _id, string _key)
	{
		object questlineNode = this.GetTargetObject(this.NewLabelStatus, _questline, true);
		if (questlineNode == null)
		{
			return;
		}
		object difficultyNode = this.GetTargetObject(questlineNode, _difficulty.ToString(), true);
		Dictionary<string, object> leagueNode = (Dictionary<string, object>)this.GetTargetObject(difficultyNode, _id, true);
		if (leagueNode != null && leagueNode.ContainsKey(_key))
		{
			leagueNode.Remove(_key);
		}
	}

	public object GetQuestPersistentDictObject(int _difficulty, QuestData _quest, LeagueData _league = null)
	{
		return this.GetQuestDictObject(this.MapNodePersistentStatus, _difficulty, _quest, _league);
	}

	public object GetQuestDictObject(int _difficulty, QuestData _quest, LeagueData _league = null)
	{
		return this.GetQuestDictObject(this.MapNodeStatus, _difficulty, _quest, _league);
	}

	/// <summary>
	/// _league overrides the quest's own league, so a quest can be looked up under the league being
	/// examined. The questline and difficulty levels are created, but the league and quest levels
	/// are not, so a missing node yields null.
	/// </summary>
	private object GetQuestDictObject(Dictionary<string, object> _sourceDict, int _difficulty, QuestData _quest, LeagueData _league = null)
	{
		LeagueData leagueData = _league;
		if (_quest == null)
		{
			return null;
		}
		if (leagueData == null)
		{
			leagueData = _quest.League;
		}
		if (leagueData == null)
		{
			return null;
		}
		object questlineNode = this.GetTargetObject(_sourceDict, leagueData.QuestLine.ToString(), true);
		if (questlineNode == null)
		{
			return null;
		}
		object difficultyNode = this.GetTargetObject(questlineNode, _difficulty.ToString(), true);
		object leagueNode = this.GetTargetObject(difficultyNode, leagueData.ID, false);
		return this.GetTargetObject(leagueNode, _quest.ID, false);
	}

	/// <summary>
	/// Returns 0 for a missing node or a node without "star", and the stored value otherwise, which
	/// can be -1. The cast needs a boxed int, as written by ParseQuest and UpdateQuestStarCount.
	/// </summary>
	public int GetQuestStarCount(object _o)
	{
		if (_o == null)
		{
			return 0;
		}
		Dictionary<string, object> questNode = (Dictionary<string, object>)_o;
		if (questNode == null)
		{
			return 0;
		}
		string key = "star";
		if (!questNode.ContainsKey(key))
		{
			return 0;
		}
		return (int)questNode[key];
	}

	/// <summary>
	/// A quest counts as unlocked when its node exists in MapNodeStatus, whatever the node holds.
	/// </summary>
	public bool IsQuestUnlocked(int _difficulty, QuestData _q, LeagueData _league = null)
	{
		LeagueData leagueData = _league;
		if (leagueData == null)
		{
			leagueData = _q.League;
		}
		return this.GetQuestDictObject(_difficulty, _q, leagueData) != null;
	}

	/// <summary>
	/// Unlike the overload above, this one needs the node to hold a star entry.
	/// </summary>
	public bool IsQuestUnlocked(object _o)
	{
		if (_o == null)
		{
			return false;
		}
		Dictionary<string, object> questNode = (Dictionary<string, object>)_o;
		if (questNode == null)
		{
			return false;
		}
		return questNode.ContainsKey("star");
	}

	public bool IsLeagueUnlocked(int _difficulty, string _league)
	{
		return this.IsLeagueUnlocked(_difficulty, DataManager<LeagueDataManager, LeagueData>.Instance.GetData(_league, true));
	}

	/// <summary>
	/// A league counts as unlocked when its node exists under its questline and difficulty in
	/// MapNodeStatus.
	/// </summary>
	public bool IsLeagueUnlocked(int _difficulty, LeagueData _league)
	{
		if (_league == null)
		{
			return false;
		}
		object questlineNode = this.GetTargetObject(this.MapNodeStatus, _league.QuestLine.ToString(), true);
		if (questlineNode == null)
		{
			return false;
		}
		object difficultyNode = this.GetTargetObject(questlineNode, _difficulty.ToString(), true);
		return this.GetTargetObject(difficultyNode, _league.ID, false) != null;
	}

	public void AddUnlockedLeague(int _difficulty, string _league)
	{
		this.AddUnlockedLeague(_difficulty, DataManager<LeagueDataManager, LeagueData>.Instance.GetData(_league, true));
	}

	/// <summary>
	/// Creates the empty league node that marks the league unlocked and keeps any existing
	/// contents. The achievement check runs even when the league was already unlocked.
	/// </summary>
	public void AddUnlockedLeague(int _difficulty, LeagueData _league)
	{
		if (_league == null)
		{
			return;
		}
		object questlineNode = this.GetTargetObject(this.MapNodeStatus, _league.QuestLine.ToString(), true);
		if (questlineNode == null)
		{
			return;
		}
		object difficultyNode = this.GetTargetObject(questlineNode, _difficulty.ToString(), true);
		this.GetTargetObject(difficultyNode, _league.ID, true);
		DataManager<GameAchievementDataDataManager, GameAchievementData>.Instance.CheckLeagueProgressAchievement();
	}

	/// <summary>
	/// Returns a new array copied from the stored list, or null when the league has no node or no
	/// character_ids. The cast expects the List&lt;string&gt; that ParseLeague and
	/// SetFightCardWrestlerList store.
	/// </summary>
	public string[] GetFightCardWrestlerList(int _difficulty, LeagueData _league)
	{
		Dictionary<string, object> leagueDictInStatusList = this.GetLeagueDictInStatusList(_difficulty, _league, false);
		if (leagueDictInStatusList != null && leagueDictInStatusList.ContainsKey("character_ids"))
		{
			return ((List<string>)leagueDictInStatusList["character_ids"]).ToArray();
		}
		return null;
	}

	/// <summary>
	/// Stores the given list itself, not a copy, and a null list removes the entry. Does nothing
	/// when the league has no status node.
	/// </summary>
	public void SetFightCardWrestlerList(int _difficulty, LeagueData _league, List<string> wrestlerIds)
	{
		Dictionary<string, object> leagueDictInStatusList = this.GetLeagueDictInStatusList(_difficulty, _league, false);
		if (leagueDictInStatusList != null)
		{
			if (wrestlerIds != null)
			{
				if (leagueDictInStatusList.ContainsKey("character_ids"))
				{
					leagueDictInStatusList["character_ids"] = wrestlerIds;
				}
				else
				{
					leagueDictInStatusList.Add("character_ids", wrestlerIds);
				}
			}
			else
			{
				leagueDictInStatusList.Remove("character_ids");
			}
		}
	}

	/// <summary>
	/// Returns 0 when the league node or total_talent is missing; the cast expects the int that
	/// ParseLeague stores.
	/// </summary>
	public int GetFightCardLockedTotalTalent(int _difficulty, LeagueData _league)
	{
		Dictionary<string, object> leagueDictInStatusList = this.GetLeagueDictInStatusList(_difficulty, _league, false);
		if (leagueDictInStatusList != null && leagueDictInStatusList.ContainsKey("total_talent"))
		{
			return (int)leagueDictInStatusList["total_talent"];
		}
		return 0;
	}

	/// <summary>
	/// Resets the value to 0 rather than removing the key, and only when the key already exists.
	/// </summary>
	public void ClearFightCardLockedTotalTalent(int _difficulty, LeagueData _league)
	{
		Dictionary<string, object> leagueDictInStatusList = this.GetLeagueDictInStatusList(_difficulty, _league, false);
		if (leagueDictInStatusList != null && leagueDictInStatusList.ContainsKey("total_talent"))
		{
			leagueDictInStatusList["total_talent"] = 0;
		}
	}

	public Dictionary<string, object> GetLeagueStatusObjects(int _difficulty, LeagueData _league)
	{
		if (_league == null)
		{
			return null;
		}
		object questlineNode = this.GetTargetObject(this.MapNodeStatus, _league.QuestLine.ToString(), true);
		if (questlineNode == null)
		{
			return null;
		}
		object difficultyNode = this.GetTargetObject(questlineNode, _difficulty.ToString(), true);
		return (Dictionary<string, object>)this.GetTargetObject(difficultyNode, _league.ID, false);
	}

	/// <summary>
	/// Ratio of earned to possible stars over the league's quests at one difficulty, each quest
	/// worth MiscParams.QuestResultStarCount. Negative star values count as 0. _lifetime reads
	/// MapNodePersistentStatus instead of MapNodeStatus. No quests, or a null QuestsWithDifficulty,
	/// give 0.
	/// </summary>
	public float LeagueQuestCompRate(int _difficulty, LeagueData _league, out int _out_total, out int _out_current, bool _lifetime = false)
	{
		_out_total = 0;
		_out_current = 0;
		if (_league.QuestsWithDifficulty != null)
		{
			foreach (QuestData questData in _league.QuestsWithDifficulty[_difficulty])
			{
				_out_total += MiscParams.QuestResultStarCount;
				object questNode = null;
				if (!_lifetime)
				{
					questNode = this.GetQuestDictObject(_difficulty, questData, _league);
				}
				else
				{
					questNode = this.GetQuestPersistentDictObject(_difficulty, questData, _league);
				}
				int questStarCount = this.GetQuestStarCount(questNode);
				if (questStarCount >= 0)
				{
					_out_current += questStarCount;
				}
			}
		}
		if (_out_total == 0)
		{
			return 0f;
		}
		return _out_current / (float)_out_total;
	}

	/// <summary>
	/// Fraction of the league's quests at one difficulty that have stars above zero; for example, 3
	/// of 5 gives 0.6. Always reads MapNodeStatus.
	/// </summary>
	public float LeagueQuestClearNodeRate(int _difficulty, LeagueData _league, out int _out_total, out int _out_current)
	{
		_out_total = 0;
		_out_current = 0;
		if (_league.QuestsWithDifficulty != null)
		{
			foreach (QuestData questData in _league.QuestsWithDifficulty[_difficulty])
			{
				_out_total++;
				if (this.GetQuestStarCount(this.GetQuestDictObject(_difficulty, questData, _league)) > 0)
				{
					_out_current++;
				}
			}
		}
		if (_out_total == 0)
		{
			return 0f;
		}
		return _out_current / (float)_out_total;
	}

	/// <summary>
	/// Same test as the LeagueData form of IsLeagueUnlocked.
	/// </summary>
	public bool LeagueUnlocked(int _difficulty, LeagueData _league)
	{
		return this.GetLeagueStatusObjects(_difficulty, _league) != null;
	}

	/// <summary>
	/// Checks only the given difficulty, exactly as IsLeagueComplete does.
	/// </summary>
	public bool IsLeagueCompleteAll(LeagueData league, int difficulty = 0)
	{
		return this.IsLeagueComplete(difficulty, league);
	}

	/// <summary>
	/// True when every quest at this difficulty has full stars. Fight card and limited-time leagues
	/// use persistent stars. A league with no quests gives 0 of 0 and returns true.
	/// </summary>
	public bool CanSim(LeagueData league, int difficulty)
	{
		int maxStars;
		int earnedStars;
		bool useLifetime = (league.IsFightCard || league.LimitedTimeLeague) ? true : false;
		this.LeagueQuestCompRate(difficulty, league, out maxStars, out earnedStars, useLifetime);
		return earnedStars == maxStars;
	}

	public bool CanSim(QuestData quest, int difficulty)
	{
		bool isFightCard = false;
		if (quest.League != null && quest.League.IsFightCard)
		{
			isFightCard = true;
		}
		bool isLimitedTime = false;
		if (quest.League != null && quest.League.LimitedTimeLeague)
		{
			isLimitedTime = true;
		}
		int stars;
		if (isFightCard || isLimitedTime)
		{
			this.GetQuestPersistentStarCount(difficulty, quest, out stars);
		}
		else
		{
			this.GetQuestStarCount(difficulty, quest, out stars);
		}
		// A quest without a node keeps -1, which never reaches the star cap.
		return stars >= MiscParams.QuestResultStarCount;
	}

	/// <summary>
	/// Counts the quests at this difficulty that pass the quest form of CanSim.
	/// </summary>
	public int GetSimCount(LeagueData league, int difficulty)
	{
		int simCount = 0;
		if (league.QuestsWithDifficulty != null)
		{
			foreach (QuestData quest in league.QuestsWithDifficulty[difficulty])
			{
				if (this.CanSim(quest, difficulty))
				{
					simCount++;
				}
			}
		}
		return simCount;
	}

	private string _LastActiveQuest;

	private string _LastActiveQuestMain;

	private string _WonQuestInLastPVEBattle = string.Empty;

	private int _EarnedFactionXP;

	private bool _RatingRequestTrigger;

	/// <summary>
	/// Cleared and refilled by DeserializeAlreadyCollectedItems.
	/// </summary>
	public List<string> AlreadyCollectedItems = new List<string>();

	/// <summary>
	/// Layout: questline name, then difficulty index as a string, then league ID, then quest ID.
	/// Difficulty nodes also hold completed_list; league nodes also hold ts, character_ids and
	/// total_talent; quest nodes hold star, played, refresh_time, opponent_damage and winner_ids.
	/// </summary>
	public Dictionary<string, object> MapNodeStatus = new Dictionary<string, object>();

	/// <summary>
	/// Same questline, difficulty, league and quest layout, holding flags such as new,
	/// new_difficulty and clearfirsttime, plus an unlock_seq branch keyed by unlock type.
	/// </summary>
	public Dictionary<string, object> NewLabelStatus = new Dictionary<string, object>();

	/// <summary>
	/// Filled from lte_persistent_data and read by the persistent and lifetime lookups used for
	/// fight card and limited-time leagues.
	/// </summary>
	public Dictionary<string, object> MapNodePersistentStatus = new Dictionary<string, object>();

	public const string MapStatusDataVersion = "2.0";

	public const string NEW_LABEL_KEY = "new";

	public const string STAR_COUNT_KEY = "star";

	public const string NEW_DIFFICULTY_KEY = "new_difficulty";

	public const string SHOW_UNLOCK_SEQ = "unlock_seq";

	public const string CLEAR_FIRSTTIME_KEY = "clearfirsttime";

	public const string COMPLETED_LIST_KEY = "completed_list";

	public const string UNLOCK_DIFFICULTY_KEY = "unlock_difficulty";

	public const string UNLOCK_BOOK_KEY = "unlock_book";

	public const string UNLOCK_LEAGUE_KEY = "unlock_league";

	public const string CLEAR_DAILY_LEAGUE_KEY = "clear_daily_league";

	/// <summary>
	/// Turns the server's difficulty names into the index strings used as difficulty keys in the
	/// trees.
	/// </summary>
	private static readonly Dictionary<string, string> difficulty_map = new Dictionary<string, string>
	{
		{
			"normal",
			"0"
		},
		{
			"hard",
			"1"
		},
		{
			"hell",
			"2"
		}
	};
}
