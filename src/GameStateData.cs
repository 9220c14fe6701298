/*
 * Holds the serializable setup of the current match: the active quest and its league, the player
 * and opponent wrestler arrays, mode flags, tutorial state and failed-quest tracking, with
 * GetMatchMode reducing the three mode flags to one MatchMode.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GameStateData
{
	public string SampleName;

	public QuestData _CurrentActiveQuest;

	public LeagueData _CurrentActiveQuestLeague;

	/// <summary>
	/// Sized to five slots at construction, as is OpponentWrestlers.
	/// </summary>
	public WrestlerItem[] PlayerWrestlers = new WrestlerItem[5];

	public WrestlerItem[] OpponentWrestlers = new WrestlerItem[5];

	public WrestlerItem OpponentWrestler;

	public List<QuestData> NextQuests = new List<QuestData>();

	public bool IsPVP;

	public bool IsFightCard;

	public bool IsFactionFeud;

	public WPBattleLogEntry RevengeEntry;

	public WPOpponentData PVPOpponent;

	public bool ClearedFirstTime;

	public QuestBonusType ActiveQuestBonus;

	public TutorialState ActiveTutorialState;

	public TutorialDataManager.TutorialBlock currentTutorialBlock;

	public string PreviouslyFailedQuestID;

	public int FailedQuestCount;

	public QuestData CurrentActiveQuest => _CurrentActiveQuest;

	public LeagueData CurrentActiveQuestLeague => _CurrentActiveQuestLeague;

	/// <summary>
	/// Sets quest and league together, so the read-only CurrentActiveQuest and
	/// CurrentActiveQuestLeague properties change as a pair.
	/// </summary>
	public void SetActiveQuest(QuestData quest, LeagueData league)
	{
		_CurrentActiveQuestLeague = league;
		_CurrentActiveQuest = quest;
	}

	/// <summary>
	/// Flags are checked in a fixed order, so PVP wins over FC and FC over FF; for example,
	/// IsFightCard and IsFactionFeud both true gives FC, and PVE comes back only when all three are
	/// false.
	/// </summary>
	public MatchMode GetMatchMode()
	{
		if (IsPVP)
		{
			return MatchMode.PVP;
		}
		if (IsFightCard)
		{
			return MatchMode.FC;
		}
		if (IsFactionFeud)
		{
			return MatchMode.FF;
		}
		return MatchMode.PVE;
	}
}
