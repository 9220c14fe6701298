using System;
using System.Collections.Generic;
using System.Linq;
using MisaFen;
using MiniJSON;
using Multiplayer;
using UnityEngine;

/// <summary>
/// Holds one player's campaign progress as nested string-keyed dictionaries. MapNodeStatus and
/// MapNodePersistentStatus are laid out as questline, then difficulty index, then league ID, then
/// quest ID, then the quest's fields ("star", "played" and so on). A difficulty node also holds a
/// "completed_list" of league IDs, and a league node may hold "ts", "character_ids" and
/// "total_talent". NewLabelStatus follows the same path for badge flags and also keeps an
/// "unlock_seq" branch of pending unlock notices.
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
	/// The "AlreadyCollectedItems" and "TutorialsDone" keys are read with the indexer, so a
	/// dictionary missing either one throws KeyNotFoundException. Any fields assigned before that
	/// point stay assigned.
	/// </summary>
	public void LoadFromDict(Dictionary<string, object> dict)
	{
		this.LastActiveQuest = TFUtils.LoadString(dict, "LastActiveQuest", string.Empty);
		this.DeserializeQuestProgression(dict);
		this.DeserializeAlreadyCollectedItems((object[])dict["AlreadyCollectedItems"]);
		DataManager<TutorialDataManager, TutorialState>.Instance.Deserialize((object[])dict["TutorialsDone"]);
	}

	/// <summary>
	/// Replaces the whole list with the incoming items. A non-string element makes the cast throw
	/// partway through, which leaves the list partly filled.
	/// </summary>
	private void DeserializeAlreadyCollectedItems(object[] nodeArray)
	{
		this.AlreadyCollectedItems.Clear();
		foreach (object obj in nodeArray)
		{
			string item = (string)obj;
			this.AlreadyCollectedItems.Add(item);
		}
	}

	private void DeserializeCompletedMapNodes(List<string> _list, object[] nodeArray)
	{
		_list.Clear();
		foreach (object obj in nodeArray)
		{
			string item = (string)obj;
			_list.Add(item);
		}
	}

	private void DeserializeUnlockedAndNeverPlayedMapNodes(List<string> _list, object[] nodeArray)
	{
		_list.Clear();
		foreach (object obj in nodeArray)
		{
			string item = (string)obj;
			_list.Add(item);
		}
	}

	private void DeserializeUnlockedMapNodes(List<string> _list, object[] nodeArray)
	{
		_list.Clear();
		foreach (object obj in nodeArray)
		{
			string item = (string)obj;
			_list.Add(item);
		}
	}

	private void DeserializeQuestProgression(Dictionary<string, object> dict)
	{
		// The versioned key keeps badge data saved under a different layout from being loaded. If
		// the key is absent, the current NewLabelStatus is kept rather than cleared.
		string key = "QuestNewStatus-2.0";
		if (dict.ContainsKey(key))
		{
			this.NewLabelStatus = (Dictionary<string, object>)dict[key];
		}
		string text = Json.Serialize(this.NewLabelStatus);
	}

	/// <summary>
	/// Treats the book that holds quest "Q_Book_1_A_001" at default difficulty as the main book.
	/// Returns false when that quest or its league cannot be found.
	/// </summary>
	private bool IsMainBook(string book_id)
	{
		QuestData dataWithDifficulty = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty("Q_Book_1_A_001", (int)QUEST_DIFFICULTY_TYPE.DEFAULT);
		return dataWithDifficulty != null && dataWithDifficulty.League != null && book_id == dataWithDifficulty.League.BookID;
	}

	/// <summary>
	/// Returns the child dictionary stored under key, creating and attaching it if the key is
	/// absent. If the key exists but holds something other than a dictionary, this returns null.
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
	/// Copies one server quest entry into league_dict[quest_id] and returns its star value. The
	/// result is -1 when the quest is in the league's "new" list or has "opponent_damage" without
	/// "stars". -1 marks a quest as unlocked but not yet cleared, and it does not count toward
	/// ParseLeague's completion test.
	/// </summary>
	private int ParseQuest(string book_id, string difficulty_id, string league_id, string quest_id, List<string> new_list, Dictionary<string, object> quest_dict, Dictionary<string, object> league_dict)
	{
		Dictionary<string, object> orAddDictionary = this.GetOrAddDictionary(league_dict, quest_id);
		int num = 0;
		if (quest_dict.ContainsKey("opponent_damage"))
		{
			List<float> value = TFUtils.LoadList<float>(quest_dict, "opponent_damage");
			orAddDictionary["opponent_damage"] = value;
			num = -1;
		}
		if (quest_dict.ContainsKey("winner_ids"))
		{
			List<string> value2 = TFUtils.LoadList<string>(quest_dict, "winner_ids");
			orAddDictionary["winner_ids"] = value2;
		}
		if (quest_dict.ContainsKey("played"))
		{
			int value3 = TFUtils.LoadInt(quest_dict, "played");
			orAddDictionary["played"] = value3;
		}
		if (quest_dict.ContainsKey("refresh_time"))
		{
			string value4 = TFUtils.LoadString(quest_dict, "refresh_time");
			orAddDictionary["refresh_time"] = value4;
		}
		// The "new" list takes priority over any "stars" the server sent, so a quest listed as new
		// is always stored with star -1.
		if (new_list != null && new_list.Contains(quest_id))
		{
			num = -1;
			orAddDictionary["star"] = num;
		}
		else if (quest_dict.ContainsKey("stars"))
		{
			num = Convert.ToInt32(quest_dict["stars"]);
			orAddDictionary["star"] = num;
		}
		return num;
	}

	/// <summary>
	/// Merges one league into difficulty_dict. Returns true only when every quest defined for this
	/// difficulty has more than zero stars. For example, with 5 quests defined and 5 starred it
	/// returns true; with 4 of 5 starred it returns false.
	/// </summary>
	private bool ParseLeague(string book_id, string difficulty_id, string league_id, Dictionary<string, object> league_dict, Dictionary<string, object> difficulty_dict)
	{
		List<string> new_list = TFUtils.TryLoadList<string>(league_dict, "new");
		Dictionary<string, object> orAddDictionary = this.GetOrAddDictionary(difficulty_dict, league_id);
		// Existing values are replaced, so the same league can be merged into one target more
		// than once.
		if (league_dict.ContainsKey("character_ids"))
		{
			List<string> value = TFUtils.TryLoadList<string>(league_dict, "character_ids");
			orAddDictionary["character_ids"] = value;
		}
		if (league_dict.ContainsKey("total_talent"))
		{
			int value2 = TFUtils.LoadInt(league_dict, "total_talent");
			orAddDictionary["total_talent"] = value2;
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
			Dictionary<string, object> dictionary = league_dict["quests"] as Dictionary<string, object>;
			int num = 0;
			foreach (string text in dictionary.Keys)
			{
				Dictionary<string, object> dictionary2 = dictionary[text] as Dictionary<string, object>;
				int num2 = this.ParseQuest(book_id, difficulty_id, league_id, text, new_list, dictionary2, orAddDictionary);
				if (num2 > 0)
				{
					num++;
				}
			}
			LeagueData data = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(league_id, true);
			if (data != null)
			{
				// difficulty_id here is the mapped index ("0", "1" or "2") from difficulty_map,
				// not the server's name for the difficulty.
				int num3 = Convert.ToInt32(difficulty_id);
				if (data.QuestsWithDifficulty != null)
				{
					int count = data.QuestsWithDifficulty[num3].Count;
					if (num >= count)
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// When head_dict is null (only for the "Default" book), each league is filed under its own
	/// questline heading. Otherwise every league goes under the single heading the book was given.
	/// </summary>
	private void ParseDifficulty(Dictionary<string, object> base_dict, string book_id, string difficulty_id, Dictionary<string, object> difficulty_dict, Dictionary<string, object> head_dict)
	{
		if (difficulty_dict.ContainsKey("leagues"))
		{
			bool flag = true;
			Dictionary<string, object> dictionary = difficulty_dict["leagues"] as Dictionary<string, object>;
			Dictionary<string, object> dictionary2 = null;
			Dictionary<string, object> dictionary3 = null;
			if (head_dict != null)
			{
				dictionary2 = this.GetOrAddDictionary(head_dict, difficulty_id);
				dictionary3 = this.GetOrAddDictionary(dictionary2, "completed_list");
				flag = false;
			}
			foreach (string text in dictionary.Keys)
			{
				if (flag)
				{
					string dictHeadingFromLeague = this.GetDictHeadingFromLeague(text);
					head_dict = this.GetOrAddDictionary(base_dict, dictHeadingFromLeague);
					dictionary2 = this.GetOrAddDictionary(head_dict, difficulty_id);
					dictionary3 = this.GetOrAddDictionary(dictionary2, "completed_list");
				}
				Dictionary<string, object> league_dict = dictionary[text] as Dictionary<string, object>;
				bool flag2 = this.ParseLeague(book_id, difficulty_id, text, league_dict, dictionary2);
				if (flag2)
				{
					// A league already in completed_list keeps its existing count.
					if (!dictionary3.ContainsKey(text))
					{
						dictionary3.Add(text, 1);
					}
				}
			}
		}
	}

	/// <summary>
	/// Uses the league's questline name as the top-level key. Leagues unknown to LeagueDataManager
	/// fall back to "Main".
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
	/// The heading comes only from the first league of the first difficulty that has leagues. A
	/// book is therefore assumed to hold a single questline. With no leagues at all, the book ID
	/// itself becomes the heading.
	/// </summary>
	private string GetDictHeading(string book_id, Dictionary<string, object> book_dict)
	{
		if (book_dict.ContainsKey("difficulties"))
		{
			Dictionary<string, object> dictionary = book_dict["difficulties"] as Dictionary<string, object>;
			foreach (string key in dictionary.Keys)
			{
				Dictionary<string, object> dictionary2 = dictionary[key] as Dictionary<string, object>;
				if (dictionary2.ContainsKey("leagues"))
				{
					Dictionary<string, object> dictionary3 = dictionary2["leagues"] as Dictionary<string, object>;
					foreach (string league_id in dictionary3.Keys)
					{
						return this.GetDictHeadingFromLeague(league_id);
					}
				}
			}
		}
		return book_id;
	}

	/// <summary>
	/// The "Default" book gets no shared heading, so ParseDifficulty resolves one per league.
	/// </summary>
	private void ParseBook(Dictionary<string, object> base_dict, string book_id, List<string> new_books, Dictionary<string, object> book_dict)
	{
		Dictionary<string, object> dictionary = null;
		if (book_id != "Default")
		{
			string dictHeading = this.GetDictHeading(book_id, book_dict);
			dictionary = this.GetOrAddDictionary(base_dict, dictHeading);
		}
		if (book_dict.ContainsKey("difficulties"))
		{
			Dictionary<string, object> dictionary2 = book_dict["difficulties"] as Dictionary<string, object>;
			foreach (string key in dictionary2.Keys)
			{
				Dictionary<string, object> dictionary3 = dictionary2[key] as Dictionary<string, object>;
				// Server difficulty names must be one of the difficulty_map keys. Any other name
				// throws KeyNotFoundException.
				this.ParseDifficulty(base_dict, book_id, WPPVEProgressionData.difficulty_map[key], dictionary3, dictionary);
			}
		}
	}

	/// <summary>
	/// Merges server progress into the existing state without clearing it first. Use
	/// DeserializePVEProgress for a full replace. Lifetime data from "lte_persistent_data" goes to
	/// MapNodePersistentStatus; everything else goes to MapNodeStatus.
	/// </summary>
	public void UpdatePVEProgress(Dictionary<string, object> dict)
	{
		List<string> new_books = TFUtils.TryLoadList<string>(dict, "new");
		if (dict.ContainsKey("books"))
		{
			Dictionary<string, object> dictionary = dict["books"] as Dictionary<string, object>;
			foreach (string book_id in dictionary.Keys)
			{
				Dictionary<string, object> book_dict = dictionary[book_id] as Dictionary<string, object>;
				this.ParseBook(this.MapNodeStatus, book_id, new_books, book_dict);
			}
		}
		if (dict.ContainsKey("lte_persistent_data"))
		{
			Dictionary<string, object> dictionary2 = dict["lte_persistent_data"] as Dictionary<string, object>;
			if (dictionary2 != null && dictionary2.ContainsKey("books"))
			{
				Dictionary<string, object> dictionary3 = dictionary2["books"] as Dictionary<string, object>;
				foreach (string book_id2 in dictionary3.Keys)
				{
					Dictionary<string, object> book_dict2 = dictionary3[book_id2] as Dictionary<string, object>;
					this.ParseBook(this.MapNodePersistentStatus, book_id2, new_books, book_dict2);
				}
			}
		}
		if (dict.ContainsKey("last_active_quest"))
		{
			List<string> list = TFUtils.LoadList<string>(dict, "last_active_quest");
			// Only the last entry of the server list is kept. An empty list makes Enumerable.Last
			// throw InvalidOperationException.
			this.LastActiveQuest = Enumerable.Last<string>(list);
		}
		if (dict.ContainsKey("last_active_quest_main"))
		{
			List<string> list2 = TFUtils.LoadList<string>(dict, "last_active_quest_main");
			this.LastActiveQuestMain = Enumerable.Last<string>(list2);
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
	/// Registers the blocking wait for GET_PVE_PROGRESS before executing the operation, so the
	/// reply cannot arrive before the wait is in place.
	/// </summary>
	public void RefreshPVEProgress(MessageCallback callback = null)
	{
		TFServerOp pveprogress = Multiplayer.Multiplayer.GetPVEProgress(Singleton<SessionManager>.Instance.theSession, callback);
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_PVE_PROGRESS, null, pveprogress);
		pveprogress.Execute();
	}

	private void SetIntToTargetObject(object _o, string _key, int _value)
	{
		Dictionary<string, object> dictionary = (Dictionary<string, object>)_o;
		if (dictionary != null)
		{
			if (!dictionary.ContainsKey(_key))
			{
				dictionary.Add(_key, _value);
			}
			else
			{
				dictionary[_key] = _value;
			}
		}
	}

	/// <summary>
	/// Returns _o[_type], creating an empty dictionary there when _add is true and the key is
	/// missing. Lookups that pass true therefore grow the tree with empty nodes. A null _o yields
	/// null, so null passes safely down a chain of these calls.
	/// </summary>
	private object GetTargetObject(object _o, string _type, bool _add)
	{
		object obj = null;
		if (_o == null)
		{
			return obj;
		}
		// A non-dictionary _o makes this cast throw InvalidCastException; the null check below
		// only catches null.
		Dictionary<string, object> dictionary = (Dictionary<string, object>)_o;
		if (dictionary != null)
		{
			if (!dictionary.ContainsKey(_type))
			{
				if (_add)
				{
					obj = new Dictionary<string, object>();
					dictionary.Add(_type, obj);
				}
			}
			else
			{
				obj = dictionary[_type];
			}
		}
		return obj;
	}

	public void AddQuestToCompList(int _difficulty, string _quest, int _starCount = -1)
	{
		QuestData dataWithDifficulty = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty(_quest, _difficulty);
		this.AddQuestToCompList(_difficulty, dataWithDifficulty, _starCount);
	}

	/// <summary>
	/// Stamps the league node with the current server time in Unix seconds.
	/// ClearLimitedTimeLeagueProgress reads this stamp to age out limited-time leagues.
	/// </summary>
	private void UpdateTimeStamp(Dictionary<string, object> _o)
	{
		if (_o == null)
		{
			return;
		}
		string key = "ts";
		long num = TFUtils.ServerTimeUtc.UnixTimestamp();
		if (!_o.ContainsKey(key))
		{
			_o.Add(key, num);
		}
		else
		{
			_o[key] = num;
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
	/// Returns false and _starCount -1 when the quest is not present for this difficulty. A present
	/// quest with no "star" field reports 0. The questline and difficulty levels are created if
	/// missing; the league and quest levels are not.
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
		object targetObject = this.GetTargetObject(_sourceDict, _quest.League.QuestLine.ToString(), true);
		if (targetObject == null)
		{
			return false;
		}
		object targetObject2 = this.GetTargetObject(targetObject, _difficulty.ToString(), true);
		object targetObject3 = this.GetTargetObject(targetObject2, _quest.League.ID, false);
		object targetObject4 = this.GetTargetObject(targetObject3, _quest.ID, false);
		if (targetObject4 == null)
		{
			return false;
		}
		_starCount = this.GetQuestStarCount(targetObject4);
		return true;
	}

	/// <summary>
	/// Keeps the best result. A lower or -1 value never overwrites an existing star count, so
	/// re-adding an unlocked quest with -1 cannot erase earned stars. The existing value must be a
	/// boxed int, or the cast throws.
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
	/// Each call adds one to the league's completed_list counter. For example, three clears give a
	/// value of 3. IsLeagueComplete only checks that the key exists.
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
		object targetObject = this.GetTargetObject(this.MapNodeStatus, _league.QuestLine.ToString(), true);
		if (targetObject == null)
		{
			return;
		}
		object targetObject2 = this.GetTargetObject(targetObject, _difficulty.ToString(), true);
		object targetObject3 = this.GetTargetObject(targetObject2, "completed_list", true);
		Dictionary<string, object> dictionary = (Dictionary<string, object>)targetObject3;
		if (dictionary == null)
		{
			return;
		}
		if (!dictionary.ContainsKey(_league.ID))
		{
			dictionary.Add(_league.ID, 1);
		}
		else
		{
			int num = (int)dictionary[_league.ID] + 1;
			dictionary[_league.ID] = num;
		}
	}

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
		object targetObject = this.GetTargetObject(this.MapNodeStatus, _league.QuestLine.ToString(), true);
		if (targetObject == null)
		{
			return false;
		}
		object targetObject2 = this.GetTargetObject(targetObject, _difficulty.ToString(), true);
		object targetObject3 = this.GetTargetObject(targetObject2, "completed_list", false);
		Dictionary<string, object> dictionary = (Dictionary<string, object>)targetObject3;
		return dictionary != null && dictionary.ContainsKey(_league.ID);
	}

	/// <summary>
	/// Difficulties with no quests defined are skipped. A league with quests only at difficulty 0
	/// counts as complete once difficulty 0 is complete.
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
	/// Does nothing for leagues that are not active. The star lookup has to come before
	/// AddQuestToCompList, because that call raises the stored star and the "clearfirsttime" badge
	/// would then never be set.
	/// </summary>
	public void ProcessUnlocks(int _diff, QuestData _quest, int _star)
	{
		LeagueData league = _quest.League;
		if (LeagueDataManager.IsLeagueActive(league))
		{
			int num = -1;
			this.GetQuestStarCount(_diff, _quest, out num);
			if (num < 1)
			{
				this.AddQuestToNewList(_diff, _quest, "clearfirsttime", 1);
			}
			this.AddQuestToCompList(_diff, _quest, _star);
			if (Singleton<PlayerInfoScript>.Instance.StateData.NextQuests != null)
			{
				foreach (QuestData questData in Singleton<PlayerInfoScript>.Instance.StateData.NextQuests)
				{
					// Only quests without an entry yet are added, with star -1, so quests the
					// player already played keep their stars and do not get a "new" badge again.
					if (!this.IsQuestUnlocked(_diff, questData, null))
					{
						this.AddQuestToCompList(_diff, questData, -1);
						this.AddQuestToNewList(_diff, questData, "new", 1);
					}
				}
			}
		}
	}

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
		object targetObject = this.GetTargetObject(this.MapNodeStatus, _quest.League.QuestLine.ToString(), true);
		if (targetObject == null)
		{
			return;
		}
		object targetObject2 = this.GetTargetObject(targetObject, _difficulty.ToString(), true);
		object targetObject3 = this.GetTargetObject(targetObject2, _quest.League.ID, true);
		Dictionary<string, object> dictionary = (Dictionary<string, object>)targetObject3;
		if (dictionary == null)
		{
			return;
		}
		if (dictionary.ContainsKey(_quest.ID))
		{
			dictionary.Remove(_quest.ID);
		}
	}

	/// <summary>
	/// Records a result for _quest. Pass -1 to only unlock the quest. A value of 0 or more can also
	/// unlock the next difficulty of the league. A value above 0 can also unlock the quest's
	/// UnlockLeagueID and mark the league complete.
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
		object targetObject = this.GetTargetObject(this.MapNodeStatus, _quest.League.QuestLine.ToString(), true);
		if (targetObject == null)
		{
			return;
		}
		object targetObject2 = this.GetTargetObject(targetObject, _difficulty.ToString(), true);
		object targetObject3 = this.GetTargetObject(targetObject2, _quest.League.ID, true);
		object targetObject4 = this.GetTargetObject(targetObject3, _quest.ID, true);
		// The timestamp sits on the league node, so any quest activity keeps the whole league from
		// being cleared as stale.
		this.UpdateTimeStamp((Dictionary<string, object>)targetObject3);
		this.UpdateQuestStarCount((Dictionary<string, object>)targetObject4, _starCount);
		if (_starCount >= 0)
		{
			// The next difficulty opens only when every quest of the current difficulty has more
			// than zero stars. For example, 4 of 4 gives a rate of 1.0 and unlocks; 3 of 4 gives
			// 0.75 and does not. The config check in CanLeagueUnlock must also allow it.
			int num = _difficulty + 1;
			if (num < MiscParams.DifficultyTypeCount && !this.IsLeagueUnlocked(num, _quest.League))
			{
				int num2;
				int num3;
				float num4 = this.LeagueQuestClearNodeRate(_difficulty, _quest.League, out num2, out num3);
				if (num4 >= 1f && DataManager<MiscParams, DummyData>.Instance.CanLeagueUnlock(num, _quest.League))
				{
					this.AddUnlockedLeague(num, _quest.League);
					this.AddLeagueToNewList(num, _quest.League, "new", 1);
					Singleton<PVEStackCountManager>.Instance.AddUnseenMap(_quest.League.BookID, _quest.League.ID, num);
					// Leagues inside a book put the "new_difficulty" badge on the book ID; leagues
					// without a book put it on the league itself.
					if (!string.IsNullOrEmpty(_quest.League.BookID))
					{
						this.AddLeagueToNewList(num, _quest.League.BookID, "new_difficulty", 1);
						this.SetUnlockFeature("unlock_difficulty", _quest.League.ID, num.ToString());
					}
					else
					{
						this.AddLeagueToNewList(num, _quest.League, "new_difficulty", 1);
						this.SetUnlockFeature("unlock_difficulty", _quest.League.ID, num.ToString());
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
					// data is used without a null check, so UnlockLeagueID must name a league
					// known to LeagueDataManager.
					LeagueData data = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(_quest.UnlockLeagueID, true);
					// A notice of type "unlock_book" is queued only when the unlocked league
					// belongs to a different, non-empty book. Otherwise the notice is of type
					// "unlock_league".
					if (data.BookID != _quest.League.BookID && !string.IsNullOrEmpty(data.BookID) && !string.IsNullOrEmpty(_quest.League.BookID))
					{
						this.SetUnlockFeature("unlock_book", data.BookID, "1");
					}
					else
					{
						this.SetUnlockFeature("unlock_league", data.ID, "1");
					}
				}
			}
			int num5;
			int num6;
			float num7 = this.LeagueQuestCompRate(_difficulty, _quest.League, out num5, out num6, false);
			int num8;
			int num9;
			float num10 = this.LeagueQuestClearNodeRate(_difficulty, _quest.League, out num8, out num9);
			// Main leagues are never added to completed_list here. Daily leagues complete when
			// every quest is cleared. Special, Recurrent and Event leagues need every star. For
			// example, 4 quests at 3 stars each means 12 of 12.
			switch (_quest.League.QuestLine)
			{
			case QuestLineEnum.Main:
				break;
			case QuestLineEnum.Special:
				if (num7 >= 1f)
				{
					this.AddLeagueToCompList(_difficulty, _quest.League);
				}
				break;
			case QuestLineEnum.Daily:
				if (num10 >= 1f)
				{
					this.AddLeagueToCompList(_difficulty, _quest.League);
					if (this.IsLeagueCompleteAllDifficulties(_quest.League))
					{
						this.SetUnlockFeature("clear_daily_league", _quest.League.ID, "1");
					}
				}
				break;
			case QuestLineEnum.Recurrent:
				if (num7 >= 1f)
				{
					this.AddLeagueToCompList(_difficulty, _quest.League);
				}
				break;
			case QuestLineEnum.Event:
				if (num7 >= 1f)
				{
					this.AddLeagueToCompList(_difficulty, _quest.League);
				}
				break;
			default:
				break;
			}
		}
		DataManager<GameAchievementDataDataManager, GameAchievementData>.Instance.CheckLeagueProgressAchievement();
	}

	public void AddQuestToNewList(int _difficulty, string _quest)
	{
		QuestData dataWithDifficulty = DataManager<QuestDataManager, QuestData>.Instance.GetDataWithDifficulty(_quest, _difficulty);
		this.AddQuestToNewList(_difficulty, dataWithDifficulty, "new", 1);
	}

	/// <summary>
	/// Never overwrites an existing flag, so the first value set for _key is kept until
	/// RemoveQuestFromNewList clears it.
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
		object targetObject = this.GetTargetObject(this.NewLabelStatus, _quest.League.QuestLine.ToString(), true);
		if (targetObject == null)
		{
			return;
		}
		object targetObject2 = this.GetTargetObject(targetObject, _difficulty.ToString(), true);
		object targetObject3 = this.GetTargetObject(targetObject2, _quest.League.ID, true);
		object targetObject4 = this.GetTargetObject(targetObject3, _quest.ID, true);
		Dictionary<string, object> dictionary = (Dictionary<string, object>)targetObject4;
		if (dictionary != null && !dictionary.ContainsKey(_key))
		{
			dictionary.Add(_key, _value);
		}
	}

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
		object targetObject = this.GetTargetObject(this.NewLabelStatus, _quest.League.QuestLine.ToString(), true);
		if (targetObject == null)
		{
			return;
		}
		object targetObject2 = this.GetTargetObject(targetObject, _difficulty.ToString(), true);
		object targetObject3 = this.GetTargetObject(targetObject2, _quest.League.ID, true);
		object targetObject4 = this.GetTargetObject(targetObject3, _quest.ID, true);
		Dictionary<string, object> dictionary = (Dictionary<string, object>)targetObject4;
		if (dictionary != null && dictionary.ContainsKey(_key))
		{
			dictionary.Remove(_key);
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
	/// _remaining of int.MaxValue with a false result means no limit applies. Without "played", the
	/// full ReplayLimit is reported when it is above zero. With "played", the result is ReplayLimit
	/// minus played, which can be zero or negative.
	/// </summary>
	public bool GetLimitedPlayInfo(int _diff, QuestData _quest, out int _remaining, out string _refreshTimer)
	{
		_remaining = int.MaxValue;
		_refreshTimer = string.Empty;
		// Reads from the save data's instance rather than from this object. The two give the same
		// answer only when this object is that instance.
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
			int num = TFUtils.LoadInt(questDictInStatusList, "played");
			_remaining = _quest.ReplayLimit - num;
		}
		return true;
	}

	/// <summary>
	/// With _autoadd false, a missing difficulty, league or quest yields null without changing the
	/// tree. The questline level is still created either way.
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
		object targetObject = this.GetTargetObject(_dict, _quest.League.QuestLine.ToString(), true);
		if (targetObject == null)
		{
			return null;
		}
		object targetObject2 = this.GetTargetObject(targetObject, _difficulty.ToString(), _autoadd);
		object targetObject3 = this.GetTargetObject(targetObject2, _quest.League.ID, _autoadd);
		object targetObject4 = this.GetTargetObject(targetObject3, _quest.ID, _autoadd);
		return (Dictionary<string, object>)targetObject4;
	}

	public Dictionary<string, object> GetLeagueDictInNewList(int _difficulty, LeagueData _league, bool _autoadd)
	{
		return this.GetLeagueDict(this.NewLabelStatus, _difficulty, _league, _autoadd);
	}

	public Dictionary<string, object> GetLeagueDictInStatusList(int _difficulty, LeagueData _league, bool _autoadd)
	{
		return this.GetLeagueDict(this.MapNodeStatus, _difficulty, _league, _autoadd);
	}

	public Dictionary<string, object> GetLeagueDict(Dictionary<string, object> _dict, int _difficulty, LeagueData _league, bool _autoadd)
	{
		if (_league == null)
		{
			return null;
		}
		object targetObject = this.GetTargetObject(_dict, _league.QuestLine.ToString(), _autoadd);
		if (targetObject == null)
		{
			return null;
		}
		object targetObject2 = this.GetTargetObject(targetObject, _difficulty.ToString(), _autoadd);
		object targetObject3 = this.GetTargetObject(targetObject2, _league.ID, _autoadd);
		return (Dictionary<string, object>)targetObject3;
	}

	/// <summary>
	/// Drops limited-time league progress (Daily, Recurrent, Event) in three cases: the league is
	/// unknown, the league is inactive, or its "ts" stamp is more than 518400 seconds (6 days) old.
	/// Keys are collected first and removed after the enumeration ends, because changing a
	/// Dictionary while enumerating it throws.
	/// </summary>
	public void ClearLimitedTimeLeagueProgress()
	{
		List<string> list = new List<string>();
		list.Add(QuestLineEnum.Daily.ToString());
		list.Add(QuestLineEnum.Recurrent.ToString());
		list.Add(QuestLineEnum.Event.ToString());
		for (int i = 0; i < MiscParams.DifficultyTypeCount; i++)
		{
			List<string> list2 = new List<string>();
			foreach (string text in list)
			{
				object targetObject = this.GetTargetObject(this.MapNodeStatus, text, false);
				if (targetObject != null)
				{
					object targetObject2 = this.GetTargetObject(targetObject, i.ToString(), false);
					Dictionary<string, object> dictionary = (Dictionary<string, object>)targetObject2;
					if (dictionary != null)
					{
						using (Dictionary<string, object>.Enumerator enumerator2 = dictionary.GetEnumerator())
						{
							while (enumerator2.MoveNext())
							{
								KeyValuePair<string, object> keyValuePair = enumerator2.Current;
								// "completed_list" sits alongside the league nodes but is not a
								// league, so it is skipped.
								if (!(keyValuePair.Key == "completed_list"))
								{
									string key = keyValuePair.Key;
									LeagueData data = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(key, true);
									// Leagues that LeagueDataManager no longer knows are kept.
									if (data != null)
									{
										if (!data.Active)
										{
											list2.Add(key);
										}
										else
										{
											Dictionary<string, object> dictionary2 = (Dictionary<string, object>)keyValuePair.Value;
											if (dictionary2 != null && dictionary2.ContainsKey("ts"))
											{
												ulong num = TFUtils.ServerTimeUtc.UnixTimestamp();
												long num2 = (long)num;
												long num3 = (long)num;
												// If "ts" cannot be converted to a number, num3 stays
												// equal to now. The age test then fails and the league
												// is kept.
												try
												{
													num3 = Convert.ToInt64(dictionary2["ts"]);
												}
												catch
												{
												}
												// The num2 > num3 check keeps a stamp from the
												// future from counting as old. For example, now
												// 1,000,000 and ts 400,000 give 600,000 > 518,400,
												// so the league is removed.
												if (num2 > num3 && num2 - num3 > 518400L)
												{
													list2.Add(key);
												}
											}
										}
									}
								}
							}
						}
					}
					foreach (string key2 in list2)
					{
						dictionary.Remove(key2);
					}
					list2.Clear();
				}
			}
		}
	}

	/// <summary>
	/// Removes every key under the limited-time questlines for each difficulty, including
	/// "completed_list".
	/// </summary>
	public void Debug_ClearAllLimitedTimeLeagueProgress()
	{
		List<string> list = new List<string>();
		list.Add(QuestLineEnum.Daily.ToString());
		list.Add(QuestLineEnum.Recurrent.ToString());
		list.Add(QuestLineEnum.Event.ToString());
		string text = Json.Serialize(this.MapNodeStatus);
		for (int i = 0; i < MiscParams.DifficultyTypeCount; i++)
		{
			List<string> list2 = new List<string>();
			foreach (string text2 in list)
			{
				object targetObject = this.GetTargetObject(this.MapNodeStatus, text2, false);
				if (targetObject != null)
				{
					object targetObject2 = this.GetTargetObject(targetObject, i.ToString(), false);
					Dictionary<string, object> dictionary = (Dictionary<string, object>)targetObject2;
					if (dictionary != null)
					{
						foreach (KeyValuePair<string, object> keyValuePair in dictionary)
						{
							list2.Add(keyValuePair.Key);
						}
					}
					foreach (string key in list2)
					{
						dictionary.Remove(key);
					}
					list2.Clear();
				}
			}
		}
		text = Json.Serialize(this.MapNodeStatus);
	}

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
				// Entries whose value is not a dictionary are skipped through the failed cast
				// instead of aborting the loop.
				Dictionary<string, object> dictionary = null;
				try
				{
					dictionary = (Dictionary<string, object>)keyValuePair.Value;
				}
				catch
				{
					continue;
				}
				if (dictionary != null)
				{
					if (dictionary.ContainsKey(_key))
					{
						dictionary.Remove(_key);
					}
				}
			}
		}
	}

	/// <summary>
	/// Removes the notices of one type one at a time until GetUnlockFeature finds none. Returns
	/// true if anything was removed.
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
	/// The non-short-circuit ordering (call first, then || flag) makes every type get cleared. The
	/// save runs only when something actually changed.
	/// </summary>
	public void ClearAllUnlockFeatures()
	{
		bool flag = false;
		flag = (this.ClearAllUnlockFeatures("unlock_book") || flag);
		flag = (this.ClearAllUnlockFeatures("unlock_league") || flag);
		flag = (this.ClearAllUnlockFeatures("clear_daily_league") || flag);
		flag = (this.ClearAllUnlockFeatures("unlock_difficulty") || flag);
		if (flag)
		{
			Singleton<PlayerInfoScript>.Instance.SaveWP(null);
		}
	}

	/// <summary>
	/// Returns the key of an arbitrary pending notice of this type, or null. Dictionary enumeration
	/// order is not guaranteed, so notices may come out in any order. When "unlock_seq" does not
	/// exist yet, nothing is created.
	/// </summary>
	public string GetUnlockFeature(string _type)
	{
		object targetObject = this.GetTargetObject(this.NewLabelStatus, "unlock_seq", false);
		object targetObject2 = this.GetTargetObject(targetObject, _type, true);
		Dictionary<string, object> dictionary = (Dictionary<string, object>)targetObject2;
		if (dictionary != null)
		{
			foreach (KeyValuePair<string, object> keyValuePair in dictionary)
			{
				if (keyValuePair.Key != null)
				{
					return keyValuePair.Key;
				}
			}
		}
		return null;
	}

	public string GetUnlockFeature(string _type, out object _value)
	{
		_value = null;
		object targetObject = this.GetTargetObject(this.NewLabelStatus, "unlock_seq", false);
		object targetObject2 = this.GetTargetObject(targetObject, _type, true);
		Dictionary<string, object> dictionary = (Dictionary<string, object>)targetObject2;
		if (dictionary != null)
		{
			foreach (KeyValuePair<string, object> keyValuePair in dictionary)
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

	public void RemoveUnlockFeature(string _type, string _key)
	{
		object targetObject = this.GetTargetObject(this.NewLabelStatus, "unlock_seq", false);
		object targetObject2 = this.GetTargetObject(targetObject, _type, true);
		Dictionary<string, object> dictionary = (Dictionary<string, object>)targetObject2;
		if (dictionary != null && dictionary.ContainsKey(_key))
		{
			dictionary.Remove(_key);
		}
	}

	/// <summary>
	/// Removing before adding replaces an existing feature's value without the duplicate-key
	/// exception that Add would raise.
	/// </summary>
	public void SetUnlockFeature(string _type, string _feature, string _value)
	{
		object targetObject = this.GetTargetObject(this.NewLabelStatus, "unlock_seq", true);
		object targetObject2 = this.GetTargetObject(targetObject, _type, true);
		Dictionary<string, object> dictionary = (Dictionary<string, object>)targetObject2;
		if (dictionary != null)
		{
			if (dictionary.ContainsKey(_feature))
			{
				dictionary.Remove(_feature);
			}
			dictionary.Add(_feature, _value);
		}
	}

	/// <summary>
	/// Counts quests present in the league with a star below zero, meaning unlocked but never
	/// cleared. Quests with no "star" key are not counted.
	/// </summary>
	public int CountNeverPlayedQuestInLeague(int _difficulty, LeagueData _league)
	{
		int num = 0;
		if (_league == null)
		{
			return num;
		}
		Dictionary<string, object> leagueDictInStatusList = this.GetLeagueDictInStatusList(_difficulty, _league, false);
		if (leagueDictInStatusList != null)
		{
			foreach (KeyValuePair<string, object> keyValuePair in leagueDictInStatusList)
			{
				Dictionary<string, object> dictionary = null;
				try
				{
					dictionary = (Dictionary<string, object>)keyValuePair.Value;
				}
				catch
				{
					continue;
				}
				if (dictionary != null)
				{
					if (dictionary.ContainsKey("star"))
					{
						int num2 = TFUtils.LoadInt(dictionary, "star", -1);
						if (num2 < 0)
						{
							num++;
						}
					}
				}
			}
		}
		return num;
	}

	/// <summary>
	/// At difficulty 0, follows each league's boss UnlockLeagueID from the first main-book quest
	/// (or the FTUE quest during the new tutorial). It stops at the first league whose boss has no
	/// stars. At higher difficulties, it walks the whole chain and returns the last league unlocked
	/// at that difficulty. Every league in the chain needs a boss quest, or the later dereferences
	/// throw.
	/// </summary>
	public LeagueData FindFurthestLeague(int _diff = 0)
	{
		QuestData data = DataManager<QuestDataManager, QuestData>.Instance.GetData("Q_Book_1_A_001", true);
		if (!Singleton<TutorialController>.Instance.IsFTUEComplete() && Singleton<UIManager>.Instance.FTUE_V2)
		{
			data = DataManager<QuestDataManager, QuestData>.Instance.GetData("Q_FTUE_001", true);
		}
		LeagueData data2 = data.League;
		bool flag = false;
		if (_diff == 0)
		{
			while (!flag)
			{
				List<QuestData> quests = data2.Quests;
				QuestData questData = quests.Find((QuestData m) => m.IsBoss);
				int num = 0;
				Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.GetQuestStarCount(_diff, questData, out num);
				if (num <= 0)
				{
					flag = true;
				}
				else
				{
					LeagueData data3 = data2;
					// Stops at the last known league when the boss unlocks nothing that
					// LeagueDataManager knows.
					data2 = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(questData.UnlockLeagueID, true);
					if (data2 == null)
					{
						data2 = data3;
						flag = true;
					}
				}
			}
		}
		else
		{
			LeagueData leagueData = data.League;
			LeagueData league = leagueData;
			while (!flag)
			{
				List<QuestData> quests2 = league.Quests;
				QuestData questData2 = quests2.Find((QuestData m) => m.IsBoss);
				if (this.IsLeagueUnlocked(_diff, questData2.League.ID))
				{
					leagueData = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(questData2.League.ID, true);
				}
				league = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(questData2.UnlockLeagueID, true);
				if (league == null)
				{
					data2 = leagueData;
					flag = true;
				}
			}
		}
		return data2;
	}

	/// <summary>
	/// Without a league, the default difficulty and the furthest default league are used. With a
	/// league, the player's current difficulty and the given league are used.
	/// </summary>
	public QuestData FindFurthestQuest(LeagueData league = null)
	{
		QUEST_DIFFICULTY_TYPE quest_DIFFICULTY_TYPE = (league == null) ? QUEST_DIFFICULTY_TYPE.DEFAULT : (QUEST_DIFFICULTY_TYPE)Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();
		LeagueData leagueData = this.FindFurthestLeague((int)quest_DIFFICULTY_TYPE);
		if (league != null)
		{
			leagueData = league;
		}
		List<QuestData> questsWithDifficulty = leagueData.QuestsWithDifficulty[(int)quest_DIFFICULTY_TYPE];
		// The entry quest is the one whose ID ends in "01", with the map node "Q1" as a fallback.
		// At default difficulty it is unlocked here when the league itself is already unlocked.
		QuestData questData = questsWithDifficulty.Find((QuestData m) => m.ID.EndsWith("01"));
		if (questData == null)
		{
			MapNodeClass mapNodeClass = null;
			leagueData.MapTemplateData.MapNodesAssignDict.TryGetValue("Q1", out mapNodeClass);
			if (mapNodeClass != null)
			{
				questData = mapNodeClass.Quest;
			}
		}
		if (quest_DIFFICULTY_TYPE == QUEST_DIFFICULTY_TYPE.DEFAULT)
		{
			bool flag = !Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.IsLeagueUnlocked((int)quest_DIFFICULTY_TYPE, leagueData);
			if (!this.IsQuestUnlocked((int)quest_DIFFICULTY_TYPE, questData, null) && !flag)
			{
				this.AddQuestToCompList((int)quest_DIFFICULTY_TYPE, questData, -1);
			}
		}
		QuestData result = null;
		using (List<QuestData>.Enumerator enumerator = leagueData.QuestsWithDifficulty[(int)quest_DIFFICULTY_TYPE].GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				QuestData questData2 = enumerator.Current;
				bool flag2 = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.IsQuestUnlocked((int)quest_DIFFICULTY_TYPE, questData2, null);
				if (flag2)
				{
					int num = 0;
					Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.GetQuestStarCount((int)quest_DIFFICULTY_TYPE, questData2, out num);
					if (num <= 0)
					{
						string text = string.Empty;
						foreach (KeyValuePair<string, MapNodeClass> keyValuePair in leagueData.MapTemplateData.MapNodesAssignDict)
						{
							if (keyValuePair.Value.NodeType == MAP_NODE_TYPE.QUEST && keyValuePair.Value.qid == questData2.ID)
							{
								text = keyValuePair.Key;
								break;
							}
						}
						// result is overwritten on each match, so it ends up as the last quest in
						// list order that is unlocked, has no stars and sits on the main path.
						if (!string.IsNullOrEmpty(text) && leagueData.MapTemplateData.MapNodesAssignDict[text].PathType == MAP_PATH_TYPE.MAIN_PATH)
						{
							result = questData2;
						}
					}
				}
			}
		}
		// When every main-path quest is cleared or locked, the boss is the target.
		if (result == null)
		{
			List<QuestData> questsWithDifficulty2 = leagueData.QuestsWithDifficulty[(int)quest_DIFFICULTY_TYPE];
			result = questsWithDifficulty2.Find((QuestData m) => m.IsBoss);
		}
		return result;
	}

	/// <summary>
	/// Follows the boss UnlockLeagueID chain to its end and returns the final boss, ignoring
	/// progress. The _diff branches give the same result.
	/// </summary>
	public QuestData FindLastQuest(int _diff = 0)
	{
		QuestData data = DataManager<QuestDataManager, QuestData>.Instance.GetData("Q_Book_1_A_001", true);
		QuestData questData = data;
		LeagueData leagueData = data.League;
		bool flag = false;
		if (_diff == 0)
		{
			while (!flag)
			{
				List<QuestData> quests = leagueData.Quests;
				QuestData questData2 = quests.Find((QuestData m) => m.IsBoss);
				questData = questData2;
				leagueData = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(questData2.UnlockLeagueID, true);
				if (leagueData == null)
				{
					flag = true;
				}
			}
		}
		else
		{
			LeagueData leagueData2 = data.League;
			LeagueData league = leagueData2;
			while (!flag)
			{
				List<QuestData> quests2 = league.Quests;
				QuestData questData3 = quests2.Find((QuestData m) => m.IsBoss);
				questData = questData3;
				leagueData2 = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(questData3.League.ID, true);
				league = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(questData3.UnlockLeagueID, true);
				if (league == null)
				{
					flag = true;
				}
			}
		}
		return questData;
	}

	public void AddLeagueToNewList(int _difficulty, string _league, string _key, int _value)
	{
		LeagueData data = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(_league, true);
		this.AddLeagueToNewList(_difficulty, data, _key, _value);
	}

	public void AddLeagueToNewList(int _difficulty, LeagueData _league, string _key, int _value)
	{
		if (_league == null)
		{
			return;
		}
		object targetObject = this.GetTargetObject(this.NewLabelStatus, _league.QuestLine.ToString(), true);
		if (targetObject == null)
		{
			return;
		}
		object targetObject2 = this.GetTargetObject(targetObject, _difficulty.ToString(), true);
		object targetObject3 = this.GetTargetObject(targetObject2, _league.ID, true);
		Dictionary<string, object> dictionary = (Dictionary<string, object>)targetObject3;
		if (dictionary != null && !dictionary.ContainsKey(_key))
		{
			dictionary.Add(_key, _value);
		}
	}

	public void RemoveLeagueFromNewList(int _difficulty, LeagueData _league, string _key)
	{
		if (_league == null)
		{
			return;
		}
		object targetObject = this.GetTargetObject(this.NewLabelStatus, _league.QuestLine.ToString(), true);
		if (targetObject == null)
		{
			return;
		}
		object targetObject2 = this.GetTargetObject(targetObject, _difficulty.ToString(), true);
		object targetObject3 = this.GetTargetObject(targetObject2, _league.ID, true);
		Dictionary<string, object> dictionary = (Dictionary<string, object>)targetObject3;
		if (dictionary != null && dictionary.ContainsKey(_key))
		{
			dictionary.Remove(_key);
		}
	}

	public void AddLeagueToNewListWithKey(int _difficulty, string _questline, string _id, string _key, int _value)
	{
		object targetObject = this.GetTargetObject(this.NewLabelStatus, _questline, true);
		if (targetObject == null)
		{
			return;
		}
		object targetObject2 = this.GetTargetObject(targetObject, _difficulty.ToString(), true);
		object targetObject3 = this.GetTargetObject(targetObject2, _id, true);
		Dictionary<string, object> dictionary = (Dictionary<string, object>)targetObject3;
		if (dictionary != null && !dictionary.ContainsKey(_key))
		{
			dictionary.Add(_key, _value);
		}
	}

	public bool IsKeyExistInNewList(int _difficulty, string _questline, string _id, string _key)
	{
		object targetObject = this.GetTargetObject(this.NewLabelStatus, _questline, true);
		if (targetObject == null)
		{
			return false;
		}
		object targetObject2 = this.GetTargetObject(targetObject, _difficulty.ToString(), true);
		object targetObject3 = this.GetTargetObject(targetObject2, _id, true);
		Dictionary<string, object> dictionary = (Dictionary<string, object>)targetObject3;
		return dictionary != null && dictionary.ContainsKey(_key);
	}

	public void RemoveKeyInNewList(int _difficulty, string _questline, string _id, string _key)
	{
		object targetObject = this.GetTargetObject(this.NewLabelStatus, _questline, true);
		if (targetObject == null)
		{
			return;
		}
		object targetObject2 = this.GetTargetObject(targetObject, _difficulty.ToString(), true);
		object targetObject3 = this.GetTargetObject(targetObject2, _id, true);
		Dictionary<string, object> dictionary = (Dictionary<string, object>)targetObject3;
		if (dictionary != null && dictionary.ContainsKey(_key))
		{
			dictionary.Remove(_key);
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
		object targetObject = this.GetTargetObject(_sourceDict, leagueData.QuestLine.ToString(), true);
		if (targetObject == null)
		{
			return null;
		}
		object targetObject2 = this.GetTargetObject(targetObject, _difficulty.ToString(), true);
		object targetObject3 = this.GetTargetObject(targetObject2, leagueData.ID, false);
		object targetObject4 = this.GetTargetObject(targetObject3, _quest.ID, false);
		return targetObject4;
	}

	/// <summary>
	/// Returns 0 for a missing quest or a missing "star" key, but -1 for a quest that is unlocked
	/// and unplayed. The stored value must be a boxed int, or the cast throws.
	/// </summary>
	public int GetQuestStarCount(object _o)
	{
		if (_o == null)
		{
			return 0;
		}
		Dictionary<string, object> dictionary = (Dictionary<string, object>)_o;
		if (dictionary == null)
		{
			return 0;
		}
		string key = "star";
		if (!dictionary.ContainsKey(key))
		{
			return 0;
		}
		return (int)dictionary[key];
	}

	/// <summary>
	/// A quest counts as unlocked when its node exists under the league, whatever its star value.
	/// </summary>
	public bool IsQuestUnlocked(int _difficulty, QuestData _q, LeagueData _league = null)
	{
		LeagueData leagueData = _league;
		if (leagueData == null)
		{
			leagueData = _q.League;
		}
		object questDictObject = this.GetQuestDictObject(_difficulty, _q, leagueData);
		return questDictObject != null;
	}

	/// <summary>
	/// This overload requires a "star" key. A node that holds only server fields such as "played"
	/// counts as locked here, while the overload above counts it as unlocked.
	/// </summary>
	public bool IsQuestUnlocked(object _o)
	{
		if (_o == null)
		{
			return false;
		}
		Dictionary<string, object> dictionary = (Dictionary<string, object>)_o;
		if (dictionary == null)
		{
			return false;
		}
		string key = "star";
		return dictionary.ContainsKey(key);
	}

	public bool IsLeagueUnlocked(int _difficulty, string _league)
	{
		LeagueData data = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(_league, true);
		return this.IsLeagueUnlocked(_difficulty, data);
	}

	/// <summary>
	/// A league is unlocked at a difficulty once its node exists there. No quest entries are
	/// needed.
	/// </summary>
	public bool IsLeagueUnlocked(int _difficulty, LeagueData _league)
	{
		if (_league == null)
		{
			return false;
		}
		object targetObject = this.GetTargetObject(this.MapNodeStatus, _league.QuestLine.ToString(), true);
		if (targetObject == null)
		{
			return false;
		}
		object targetObject2 = this.GetTargetObject(targetObject, _difficulty.ToString(), true);
		return this.GetTargetObject(targetObject2, _league.ID, false) != null;
	}

	public void AddUnlockedLeague(int _difficulty, string _league)
	{
		LeagueData data = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(_league, true);
		this.AddUnlockedLeague(_difficulty, data);
	}

	public void AddUnlockedLeague(int _difficulty, LeagueData _league)
	{
		if (_league == null)
		{
			return;
		}
		object targetObject = this.GetTargetObject(this.MapNodeStatus, _league.QuestLine.ToString(), true);
		if (targetObject == null)
		{
			return;
		}
		object targetObject2 = this.GetTargetObject(targetObject, _difficulty.ToString(), true);
		// Creating the node is the unlock. The result is discarded on purpose.
		this.GetTargetObject(targetObject2, _league.ID, true);
		DataManager<GameAchievementDataDataManager, GameAchievementData>.Instance.CheckLeagueProgressAchievement();
	}

	public string[] GetFightCardWrestlerList(int _difficulty, LeagueData _league)
	{
		Dictionary<string, object> leagueDictInStatusList = this.GetLeagueDictInStatusList(_difficulty, _league, false);
		if (leagueDictInStatusList != null && leagueDictInStatusList.ContainsKey("character_ids"))
		{
			// The cast throws unless the value is a List<string>. Both ParseLeague and
			// SetFightCardWrestlerList store that type.
			List<string> list = (List<string>)leagueDictInStatusList["character_ids"];
			return list.ToArray();
		}
		return null;
	}

	public void SetFightCardWrestlerList(int _difficulty, LeagueData _league, List<string> wrestlerIds)
	{
		// Does nothing when the league has no status node. Passing null removes the stored list.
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

	public int GetFightCardLockedTotalTalent(int _difficulty, LeagueData _league)
	{
		Dictionary<string, object> leagueDictInStatusList = this.GetLeagueDictInStatusList(_difficulty, _league, false);
		if (leagueDictInStatusList != null && leagueDictInStatusList.ContainsKey("total_talent"))
		{
			return (int)leagueDictInStatusList["total_talent"];
		}
		return 0;
	}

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
		object targetObject = this.GetTargetObject(this.MapNodeStatus, _league.QuestLine.ToString(), true);
		if (targetObject == null)
		{
			return null;
		}
		object targetObject2 = this.GetTargetObject(targetObject, _difficulty.ToString(), true);
		object targetObject5 = this.GetTargetObject(targetObject2, _league.ID, false);
		return (Dictionary<string, object>)targetObject5;
	}

	/// <summary>
	/// The result is earned stars divided by maximum stars, with each quest worth
	/// MiscParams.QuestResultStarCount. Values of -1 are left out of the sum. For example, 4 quests
	/// at 3 stars give a total of 12; 9 earned gives 0.75. With no quests, the result is 0 rather
	/// than a division by zero. QuestsWithDifficulty must have an entry for _difficulty.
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
				object obj = null;
				if (!_lifetime)
				{
					obj = this.GetQuestDictObject(_difficulty, questData, _league);
				}
				else
				{
					obj = this.GetQuestPersistentDictObject(_difficulty, questData, _league);
				}
				int questStarCount = this.GetQuestStarCount(obj);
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
	/// The result is quests with at least one star divided by all quests at this difficulty. For
	/// example, 3 of 4 gives 0.75. With no quests, the result is 0.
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
				object questDictObject = this.GetQuestDictObject(_difficulty, questData, _league);
				if (this.GetQuestStarCount(questDictObject) > 0)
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

	public bool LeagueUnlocked(int _difficulty, LeagueData _league)
	{
		Dictionary<string, object> leagueStatusObjects = this.GetLeagueStatusObjects(_difficulty, _league);
		return leagueStatusObjects != null;
	}

	public bool IsLeagueCompleteAll(LeagueData league, int difficulty = 0)
	{
		return this.IsLeagueComplete(difficulty, league);
	}

	/// <summary>
	/// Fight-card and limited-time leagues are judged on lifetime (persistent) stars. All other
	/// leagues are judged on current stars. Simulation requires every star. A league with no quests
	/// gives 0 == 0 and returns true.
	/// </summary>
	public bool CanSim(LeagueData league, int difficulty)
	{
		int num;
		int num2;
		bool flag = (league.IsFightCard || league.LimitedTimeLeague) ? true : false;
		this.LeagueQuestCompRate(difficulty, league, out num, out num2, flag);
		return num2 == num;
	}

	public bool CanSim(QuestData quest, int difficulty)
	{
		bool flag = false;
		if (quest.League != null && quest.League.IsFightCard)
		{
			flag = true;
		}
		bool flag2 = false;
		if (quest.League != null && quest.League.LimitedTimeLeague)
		{
			flag2 = true;
		}
		int num;
		if (flag || flag2)
		{
			this.GetQuestPersistentStarCount(difficulty, quest, out num);
		}
		else
		{
			this.GetQuestStarCount(difficulty, quest, out num);
		}
		// A missing quest reports -1, so it never qualifies.
		return num >= MiscParams.QuestResultStarCount;
	}

	public int GetSimCount(LeagueData league, int difficulty)
	{
		int num = 0;
		if (league.QuestsWithDifficulty != null)
		{
			foreach (QuestData quest in league.QuestsWithDifficulty[difficulty])
			{
				if (this.CanSim(quest, difficulty))
				{
					num++;
				}
			}
		}
		return num;
	}

	private string _LastActiveQuest;

	private string _LastActiveQuestMain;

	private string _WonQuestInLastPVEBattle = string.Empty;

	private int _EarnedFactionXP;

	private bool _RatingRequestTrigger;

	public List<string> AlreadyCollectedItems = new List<string>();

	public Dictionary<string, object> MapNodeStatus = new Dictionary<string, object>();

	public Dictionary<string, object> NewLabelStatus = new Dictionary<string, object>();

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
	/// Maps server difficulty names to the index strings used as keys in the status trees.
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
