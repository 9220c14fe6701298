/*
 * Shows one PVE chapter tile and defines the data types used by the circuit map scroller. Populate
 * must run first: it stores the league, fills the name, recommended power and star progress, and
 * sets the locked and unlocked groups for the selected difficulty, which OnClickTile checks before
 * opening the cylinder map. CircuitTileCell lazily builds a CircuitTileInfo, which computes
 * per-difficulty recommended talent ranges across the league's whole book when that book is known,
 * or for the league alone otherwise.
 */
using JsonFx.Json;
using MisaFen;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PVEChapterTileScript : MonoBehaviour
{
    [Header("PVE Chapter Tile")]
    public LORNETIATextMeshProUGUI chapterNameText;
    public LORNETIATextMeshProUGUI chapterNameText2;
    public LORNETIATextMeshProUGUI recPowerText;
    public LORNETIATextMeshProUGUI progressText;
    public LORNETIATextMeshProUGUI lockedReasonText;

    public GameObject progressGroupObj;
    public GameObject unlockedGroupObj;
    public GameObject lockedGroupObj;

    public GameObject unlockVFXPrefab;
    public Transform unlockVFXTarget;

    public Image BGImage;

    public StackBubbleSpawner stackSpawner;
    public UITweenController introTween;
    public UITweenController outroTween;
    public UITweenController unlockTween;
    public UITweenController unlockHardTween;

    public LeagueData league { private set; get; }
    /// <summary>
    /// Looked up on every access; fails if the tile has no LayoutElement.
    /// </summary>
    public float Height { get { return GetComponent<LayoutElement>().minHeight; } }

    public void OnClickTile()
    {
        // Clicks are ignored while the locked group is active, a state set by Populate; an
        // unpopulated tile uses whatever state the prefab had.
        if(lockedGroupObj.activeSelf)
        {
            return;
        }

        int curDiff = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty;

        ModeSelectPVEController.ProceedToCylinderMap(league, MenuType.PVECylinderMap, curDiff);
    }

    public void FireUnlockVFX()
    {
        ParticleCanvasController.Instance.SpawnVFX(unlockVFXPrefab, unlockVFXTarget);
    }   

    /// <summary>
    /// With no unlock tween assigned, the callback runs at once, so a caller chaining steps on
    /// onFinished still proceeds.
    /// </summary>
    public void PlayUnlockTween(EventDelegate.Callback onFinished = null)
    {
        if (unlockTween != null)
        {
            if (onFinished == null)
            {
                unlockTween.Play();
            }
            else
            {
                unlockTween.PlayWithCallback(onFinished);
            }
        }
        else
        {
            if (onFinished != null)
            {
                onFinished();
            }
        }
    }

    /// <summary>
    /// Same fallback as PlayUnlockTween, using the hard-difficulty tween.
    /// </summary>
    public void PlayUnlockHardTween(EventDelegate.Callback onFinished = null)
    {
        if (unlockHardTween != null)
        {
            if (onFinished == null)
            {
                unlockHardTween.Play();
            }
            else
            {
                unlockHardTween.PlayWithCallback(onFinished);
            }
        }
        else
        {
            if (onFinished != null)
            {
                onFinished();
            }
        }
    }

    public void Populate(LeagueData league, StarProgress progress)
    {
        this.league = league;

        chapterNameText.text = chapterNameText2.text = league.Name;

        MapNodeTemplateData mapData = MapNodeTemplateDataManager.Instance.GetData(league.ID);

        MapNodeClass mapNodeClass;
        // Recommended power comes from the quest on node "Q1" at the player's game difficulty;
        // without that node, recPowerText keeps its previous text.
        if (mapData.MapNodesAssignDict.TryGetValue("Q1", out mapNodeClass)) 
        {
            QuestData firstNormalQuestData = QuestDataManager.Instance.GetDataWithDifficulty(mapNodeClass.qid, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty());
            recPowerText.text = firstNormalQuestData.GetRecommendedTalentScore().ToString();
        }

        progressText.text = string.Format("{0} / {1}", progress.CurrentStars, progress.TotalStars);

        // Unlock state depends on the selected difficulty; the locked reason below is filled in
        // whether or not the league is unlocked.
        unlockedGroupObj.SetActive(Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.IsLeagueUnlocked(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty, league));
        lockedGroupObj.SetActive(!unlockedGroupObj.activeSelf);
        if (Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty > 0)
        {
            if (LORNETIALocalization.Get("!!PVE_CHAPTER_LOCKED_HARD") == "!!PVE_CHAPTER_LOCKED_HARD")   // Using this test to know if a string is missing
            {
                lockedReasonText.text = LORNETIALocalization.Get("!!QUEST_DIFFICULTY_LOCKED");
            }
            else
            {
                lockedReasonText.text = LORNETIALocalization.Get("!!PVE_CHAPTER_LOCKED_HARD");
            }
        }
        else
        {
            if (LORNETIALocalization.Get("!!PVE_CHAPTER_LOCKED_NORMAL") == "!!PVE_CHAPTER_LOCKED_NORMAL")   // Using this test to know if a string is missing
            {
                lockedReasonText.text = LORNETIALocalization.Get("!!LEAGUE_LOCKED");
            }
            else
            {

                // Scans every quest of every league in the database for an UnlockLeagueID equal to
                // this league's ID. The last match wins, and with no match the localized
                // "!!BUTTON_PREVIOUS" text fills <val1>.
                List<LeagueData> leaguesOfBook = LeagueDataManager.Instance.GetDatabase();

                string lockedLeagueName = LORNETIALocalization.Get("!!BUTTON_PREVIOUS");

                for (int j = 0; j < leaguesOfBook.Count; ++j)
                {
                    List<QuestData> listQuests = leaguesOfBook[j].Quests;

                    for (int i = 0; i < listQuests.Count; ++i)
                    {
                        if (listQuests[i].UnlockLeagueID == league.ID)
                        {
                            lockedLeagueName = LORNETIALocalization.Get(leaguesOfBook[j].Name);
                        }
                    }
                }

                lockedReasonText.text = LORNETIALocalization.Get("!!PVE_CHAPTER_LOCKED_NORMAL").Replace("<val1>", lockedLeagueName);
            }
        }
        

        // An unseen league at the selected difficulty shows a "!" badge rather than a count.
        if (Singleton<PVEStackCountManager>.Instance.IsLeaueUnseen(league.BookID, league.ID, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty))
        {
            stackSpawner.gameObject.SetActive(true);
            stackSpawner.SetCountString("!");
        }
        else
        {
            stackSpawner.gameObject.SetActive(false);
        }
    }
}

/// <summary>
/// Earned and available stars, shown by Populate as "current / total"; both start at zero.
/// </summary>
public class StarProgress
{
    public int TotalStars = 0;
    public int CurrentStars = 0;
}

public class CircuitProgressInfo
{
    public bool Unlocked;
    public Dictionary<string, StarProgress> Progress;
    public int BookTotalStars;
    public int BookCurrentStars;
    public int NewQuestStackCount = 0;
    public LeagueData League;
}

// Data passed to the Cirucit Map Scroller
public class CircuitTileCell : ScrollerDataBase
{
    public bool Unlocked;
    public bool Complete;
    public LeagueData League;
    public FightCard FightCard;
    public int TotalNewQuestStackCount;
    public string LeagueNameForUnlock;

    public Dictionary<string, CircuitProgressInfo> ProgressInfo;

    /// <summary>
    /// True only when a league is set and it is flagged as a book.
    /// </summary>
    public bool Book
    {
        get
        {            
            return League != null && League.IsBook;
        }
    }

    public StarProgress Progress = new StarProgress();

    CircuitTileInfo mInfo;

    /// <summary>
    /// Built on first access from the current League and then cached; it stays null while League is
    /// null and is not rebuilt if League later changes.
    /// </summary>
    public CircuitTileInfo info 
    {
        get
        {
            if (mInfo == null && League != null)
                mInfo = new CircuitTileInfo(League);

            return mInfo;
        }
    }
}

public class CircuitTileInfo
{
    public int[] talentMin;
    public int[] talentMax;
    public RewardEntry[] rewards;

    /// <summary>
    /// Both range arrays get one slot per entry in League.QuestsWithDifficulty, or none when that
    /// is null; rewards are the book feature items.
    /// </summary>
    public CircuitTileInfo(LeagueData League)
    {
        List<LeagueData> data = null;
        // When the book is known, each range covers every league in it, not only this one.
        if (!string.IsNullOrEmpty(League.BookID) && LeagueDataManager.BookDict.ContainsKey(League.BookID))
            data = LeagueDataManager.BookDict[League.BookID];

        var DiffCount = League.QuestsWithDifficulty == null ? 0 : League.QuestsWithDifficulty.Length;
        talentMax = new int[DiffCount];
        talentMin = new int[DiffCount];

        for (int i = 0; i < DiffCount; i++)
        {
            this.talentMin[i] = int.MaxValue;
            this.talentMax[i] = int.MinValue;
            if (data != null)
            {
                bool hasQuest = false;
                foreach (LeagueData league in data)
                {
                    int min, max;
                    if (GetRecommendedTalent(league, i, out min, out max))
                    {
                        // Widens the running range; leagues with ranges 100–300 and 250–500 give
                        // talentMin 100 and talentMax 500.
                        talentMin[i] = Mathf.Min(this.talentMin[i], min, max);
                        talentMax[i] = Mathf.Max(talentMax[i], min, max);

                        hasQuest = true;
                    }
                }

                // A difficulty with no quests in any league of the book reports 0 to 0 rather than
                // the int.MaxValue and int.MinValue starting values.
                if (!hasQuest)
                {
                    this.talentMin[i] = this.talentMax[i] = 0;
                }
            }
            else
            {
                // Without a book, the league's own range is used directly; it is also 0 to 0 when
                // there are no quests at that difficulty.
                GetRecommendedTalent(League, i, out talentMin[i], out talentMax[i]);
            }
        }

        this.rewards = League.BookFeatureItems;
    }

    /// <summary>
    /// Returns false with both outputs at 0 when the difficulty's quest list is null or empty;
    /// otherwise gives the lowest and highest recommended talent scores among its quests.
    /// </summary>
    public bool GetRecommendedTalent(LeagueData league, int difficulty, out int minTalent, out int maxTalent)
    {
        if (league.QuestsWithDifficulty[difficulty] == null || league.QuestsWithDifficulty[difficulty].Count == 0)
        {
            minTalent = maxTalent = 0;
            return false;
        }

        minTalent = int.MaxValue;
        maxTalent = int.MinValue;

        foreach (QuestData quest in league.QuestsWithDifficulty[difficulty])
        {
            var recTS = quest.GetRecommendedTalentScore(false);

            maxTalent = Mathf.Max(maxTalent, recTS);
            minTalent = Mathf.Min(minTalent, recTS);
        }

        return true;
    }
}
