/*
 * Renders a tile that points the player at a PvE quest, a fight card or a PvP goal, and sends them
 * there when tapped. Each Populate method fills a localized template by replacing its
 * placeholders, colours the background for that mode, and stores what OnClickGo needs. OnClickGo
 * then queues the matching DeepLinkManager jump and starts it. The populate methods do not clear
 * fields set by the others, and OnClickGo checks quest before the PvP fields.
 */
using UnityEngine;
using MisaFen;
using TMPro;
using System;
using UnityEngine.UI;

public class TrainersTokenTileController : MonoBehaviour
{
    [Header("Trainer Token Tile")]
    [SerializeField] LORNETIATextMeshProUGUI description;
    [SerializeField] Color BGColorRoad;
    [SerializeField] Color BGColorLT;
	[SerializeField] Color BGColorFC;
    [SerializeField] Color BGColorPVP;
    [SerializeField] Image BGPlate;

    private QuestData                   quest;
    private PVPMilestoneEntry           pvpMilestone;
    private PVPLeaderboardEntry         pvpLeaderboard;
    private int                         pveDifficulty;
	private int							fcTier;
	/// <summary>
	/// Stays -1 until PopulateFightCard sets it.
	/// </summary>
	private int							fcQuestIndex = -1;
    /// <summary>
    /// The milestone populate sets only pvpFamePoint and the leaderboard populate sets only
    /// pvpLeaderboardID, so the other keeps its default in the PvP jump.
    /// </summary>
    private string                      pvpLeaderboardID = string.Empty;
    private int                         pvpFamePoint = -1;

    /// <summary>
    /// Maps 0, 1 and 2 to the localized normal, hard and hell labels; any other value gives an
    /// empty string.
    /// </summary>
    public string GetDifficultyModeText(int _difficulty)
    {
        switch (_difficulty)
        {
            case 0: return MisaFen.LORNETIALocalization.Get("!!MODE_NORMAL");
            case 1: return MisaFen.LORNETIALocalization.Get("!!MODE_HARD");
            case 2: return MisaFen.LORNETIALocalization.Get("!!MODE_HELL");
        }

        return string.Empty;
    }

	/// <summary>
	/// Fills the road template's book, chapter, level number and level name; the difficulty is kept
	/// for the PvE jump.
	/// </summary>
	public void PopulateTheRoadQuest(QuestData quest, int _difficulty)
    {
        pveDifficulty = _difficulty;
		this.quest    = quest;

		string DescBuffer = LORNETIALocalization.Get("!!TOKEN_REDIRECT_THE_ROAD");

        DescBuffer = DescBuffer.Replace("<bookName>",      LORNETIALocalization.Get(quest.League.BookName));
        DescBuffer = DescBuffer.Replace("<chapterName>",   LORNETIALocalization.Get(quest.League.Name));
        DescBuffer = DescBuffer.Replace("<levelNumber>",   quest.LevelNo);
        DescBuffer = DescBuffer.Replace("<levelName>",     LORNETIALocalization.Get(quest.LevelName));

        description.text = DescBuffer;
        BGPlate.color    = BGColorRoad;
    }

    public void PopulateLTToursQuest(QuestData quest, int _difficulty)
    {
        pveDifficulty = _difficulty;
        this.quest    = quest;
        
        string DescBuffer = LORNETIALocalization.Get("!!TOKEN_REDIRECT_LT_TOURS");

        DescBuffer = DescBuffer.Replace("<bookName>", LORNETIALocalization.Get(quest.League.BookName));
        DescBuffer = DescBuffer.Replace("<chapterName>", LORNETIALocalization.Get(quest.League.Name));
        DescBuffer = DescBuffer.Replace("<levelNumber>", quest.LevelNo);
        DescBuffer = DescBuffer.Replace("<levelName>", LORNETIALocalization.Get(quest.LevelName));
        // The league's remaining time is truncated to int before being formatted.
        DescBuffer = DescBuffer.Replace("<timer>", PlayerInfoScript.BuildSeasonDaysString((int)quest.League.GetTimeLeft()));

        description.text = DescBuffer;
        BGPlate.color = BGColorLT;
    }

	public void PopulateFightCard(LeagueData _league, QuestData quest, int _tier, int _q_index)
	{
		this.quest   = quest;

		string DescBuffer = LORNETIALocalization.Get("!!TOKEN_REDIRECT_FIGHTCARD");

		fcQuestIndex = _q_index;
		// Stored one higher than passed, so tier 0 shows as 1, and that same value goes to the
		// fight card jump.
		fcTier       = _tier + 1;

		DescBuffer = DescBuffer.Replace("<fc_name>",     LORNETIALocalization.Get(_league.Name));
		DescBuffer = DescBuffer.Replace("<tier>",        fcTier.ToString());
		DescBuffer = DescBuffer.Replace("<levelNumber>", quest.LevelNo);

		// When no fight card is found for the league, the timer placeholder is removed rather than
		// filled.
		var fight_card = FightCardManager.Instance.GetFightCardOfLeagueID(quest.League.ID);

		if (fight_card != null)
			DescBuffer = DescBuffer.Replace("<timer>", PlayerInfoScript.BuildSeasonDaysString((int)fight_card.GetTimeRemaining()));
		else
			DescBuffer = DescBuffer.Replace("<timer>", string.Empty);

		description.text = DescBuffer;
		BGPlate.color    = BGColorFC;
	}

    public void PopulatePVP(PVPMilestoneEntry pvpMilestone)
    {
        this.pvpMilestone = pvpMilestone;
        pvpFamePoint = pvpMilestone.FamePointRequired;

        string DescBuffer = LORNETIALocalization.Get("!!TOKEN_REDIRECT_PVP");
        DescBuffer = DescBuffer.Replace("<seasonName>", LORNETIALocalization.Get(ICMultiplayer.lastActiveTournamentEntry.SeasonName));
        // Fame still needed for the milestone: needing 500 with 320 fame shows 180.
        DescBuffer = DescBuffer.Replace("<amount>", (pvpMilestone.FamePointRequired - ICMultiplayer.lastTournamentPlayerData.fame).ToString());
        DescBuffer = DescBuffer.Replace("<timer>", PlayerInfoScript.BuildSeasonDaysString((int)ICMultiplayer.lastActiveTournamentEntry.GetSecondsUntilTournamentEnd()));

        description.text = DescBuffer;
        BGPlate.color = BGColorPVP;
    }

    public void PopulatePVP(PVPLeaderboardEntry leaderboard_entry)
    {
        pvpLeaderboard      = leaderboard_entry;
        pvpLeaderboardID    = leaderboard_entry.LeaderboardID;

        string DescBuffer = LORNETIALocalization.Get("!!TOKEN_REDIRECT_PVP_LEAGUE_REWARD");
        DescBuffer = DescBuffer.Replace("<seasonName>", LORNETIALocalization.Get(ICMultiplayer.lastActiveTournamentEntry.SeasonName));
        DescBuffer = DescBuffer.Replace("<league>", LORNETIALocalization.Get(leaderboard_entry.LeaderboardLeague.LeagueName));
        DescBuffer = DescBuffer.Replace("<timer>", PlayerInfoScript.BuildSeasonDaysString((int)ICMultiplayer.lastActiveTournamentEntry.GetSecondsUntilTournamentEnd()));

        description.text    = DescBuffer;
        BGPlate.color       = BGColorPVP;
    }

    /// <summary>
    /// Fight-card leagues use the fight card reward jump with the stored tier and quest index.
    /// Other quests jump to the PvE league, with an empty league ID if the quest's league is null.
    /// </summary>
    public void OnClickGo()
    {
        if (quest != null)
        {
            if (quest.League.IsFightCard)
            {
                DeepLinkManager.Instance.JumpToFightCardReward(this.quest.League, this.fcTier, this.fcQuestIndex);
            }
            else
            {
                DeepLinkManager.Instance.JumpToPvELeague(this.quest.League == null ? string.Empty : this.quest.League.ID,
                                                         this.quest.ID,
                                                         this.pveDifficulty,
                                                         false);
            }

            DeepLinkManager.Instance.StartDeepLinkJump(true);
        }
        else if (pvpMilestone != null || pvpLeaderboard != null)
        {
            // Milestones and leaderboard entries share one jump, told apart by which of
            // pvpLeaderboardID and pvpFamePoint was set.
            DeepLinkManager.Instance.JumpToPvPTournament(null, pvpLeaderboardID, pvpFamePoint);
            DeepLinkManager.Instance.StartDeepLinkJump(true);
        }
    }

    /// <summary>
    /// Changes the width only when a LayoutElement is on the same object; otherwise nothing
    /// happens.
    /// </summary>
    public void ConfigureMinWidth(float newWidth)
    {
        var layoutElem = GetComponent<UnityEngine.UI.LayoutElement>();

        if (layoutElem != null)
        {
            layoutElem.minWidth = newWidth;
        }
    }

    public void Update() {
    }
}
