/*
 * Loads leaderboard reward tables from a JSON blueprint and drives the UI that shows them.
 * PVPLeaderboardRewardDataManager parses rows into PVPLeaderboardRewardData records, each holding
 * PVPLeaderboardEntry items whose reward strings become RewardEntry objects through the record's
 * CreateRewardEntry. Each entry resolves its league while it is being built, so leaderboard data
 * must load first, and the manager declares that dependency. PVPLeaderboardRewardPanelLoader
 * creates the reward controller prefab when first asked for it and destroys it once the hide tween
 * ends. The tile scripts fill league, reward, player-rank and league-summary widgets, comparing
 * league IDs against ICMultiplayer.lastTournamentPlayerData.
 */
using MisaFen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One league's row in a reward table: the league ID, the league data found from it, and up to four
/// rewards read from the columns LeaderboardReward1 through LeaderboardReward4.
/// </summary>
public class PVPLeaderboardEntry
{
	private string _LeaderboardID;
	private PVPLeaderboardData _LeaderboardLeague;
    private List<RewardEntry> _RewardEntries = new List<RewardEntry>();
	public PVPLeaderboardEntry( PVPLeaderboardRewardData parent, Dictionary<string, object> dict)
	{
		_LeaderboardID = TFUtils.LoadString(dict, "LeaderboardID", string.Empty);
		// The league is looked up once, here, so the leaderboard manager must already be loaded;
		// PVPLeaderboardRewardDataManager adds that manager as a dependency.
		_LeaderboardLeague = DataManager<PVPLeaderboardDataManager, PVPLeaderboardData>.Instance.GetData(_LeaderboardID, false);
        // i runs from 1 to 4. A missing or empty column yields string.Empty and is skipped, so
        // gaps between reward columns are allowed.
        for (int i = 1; i < 5; ++i)
        {
            string rewardString = TFUtils.LoadString(dict, "LeaderboardReward" + i.ToString(), string.Empty);
            if (rewardString != string.Empty)
            {
                AddRewardEntry(parent, rewardString);
            }
        }
    }

    public string LeaderboardID
    {
        get { return _LeaderboardID; }
    }

    public PVPLeaderboardData LeaderboardLeague
    {
        get { return _LeaderboardLeague; }
    }

    public List<RewardEntry> RewardEntries
    {
        get { return _RewardEntries; }
    }


    /// <summary>
    /// Parses "id:count". For example, "gold:250" gives id "gold" and count 250, while "gold" alone
    /// keeps the default count of 1. If the count part fails to parse, TryParse sets count to 0,
    /// not 1. Parts after the second colon are ignored, and a null result from CreateRewardEntry is
    /// dropped.
    /// </summary>
    private void AddRewardEntry(LoadableData parent, string str)
	{
		string[] split = str.Split(new char[] { ':' });
		int count = 1;
		if (split.Length > 1)
			int.TryParse(split[1], out count);
        RewardEntry re = parent.CreateRewardEntry(split[0], count);
        if (re != null)
			_RewardEntries.Add(re);
	}
}
/// <summary>
/// A named reward table: an ID plus its ordered list of league entries. Populate does nothing here;
/// the entries arrive through AddLeaderboardEntry, called from the manager's ParseRows.
/// </summary>
public class PVPLeaderboardRewardData : LoadableData
{
    List<PVPLeaderboardEntry> _Entries = new List<PVPLeaderboardEntry>();

	public PVPLeaderboardRewardData(string milestoneID)
	{
		this.ID = milestoneID;
	}

    public List<PVPLeaderboardEntry> LeaderboardEntries
    {
        get { return _Entries; }
    }

    public override void Populate(Dictionary<string, object> dict)
	{
	}

	/// <summary>
	/// Entries keep the order in which they were added, so list position follows row order in the
	/// blueprint. PVPLeagueTileScript.Populate derives the displayed league number from this
	/// position.
	/// </summary>
	public void AddLeaderboardEntry(PVPLeaderboardEntry entry)
	{
		_Entries.Add(entry);
	}
}
public class PVPLeaderboardRewardDataManager : DataManager<PVPLeaderboardRewardDataManager, PVPLeaderboardRewardData>
{
    public PVPLeaderboardRewardDataManager() : base()
    {
        AddDependency(DataManager<PVPLeaderboardDataManager, PVPLeaderboardData>.Instance);
    }

    protected override string BuildFilePath()
    {
        return Path.Combine("Blueprints", "db_PVPLeaderboardReward.json");
    }

    /// <summary>
    /// Rows are grouped into tables by continuation. A row whose LeaderboardRewardID is "^" adds
    /// its entry to the previous table; any other ID starts a new table, registered through
    /// AddToDatabase with that row's dict. For example, rows A, ^, ^, B give table A with three
    /// entries and table B with one. A "^" on the first row has no table to join, so it starts a
    /// table whose ID is "^". Every row, including the first row of a table, also becomes an entry.
    /// </summary>
    protected override void ParseRows(List<object> jlist)
    {
        PVPLeaderboardRewardData theMilestoneData = null;
        foreach (object o in jlist)
        {
            var dict = (Dictionary<string, object>)o;
            string id = TFUtils.LoadString(dict, "LeaderboardRewardID", string.Empty);
            if (theMilestoneData == null || (id != "^"))
            {
                theMilestoneData = new PVPLeaderboardRewardData(id);
                AddToDatabase(theMilestoneData, dict);
            }
            PVPLeaderboardEntry milestone = new PVPLeaderboardEntry(theMilestoneData, dict);
            theMilestoneData.AddLeaderboardEntry(milestone);
        }
    }
}
/// <summary>
/// Holds at most one instance of the reward controller prefab at a time. GetController creates it
/// on first use, and DestroyController releases it.
/// </summary>
public class PVPLeaderboardRewardPanelLoader : Singleton<PVPLeaderboardRewardPanelLoader>
{
    public Camera UICameraFromScene;
    PVPLeaderboardRewardController theController;


    public string prefabName;


    UITweenController mHideTween;



    /// <summary>
    /// On the first call, loads prefabName through the resource manager and instantiates it as a
    /// child of this object; later calls return the cached controller. If UICameraFromScene is set
    /// and the prefab root has a Canvas, that canvas is given the camera as its worldCamera.
    /// </summary>
    public PVPLeaderboardRewardController GetController()
    {
        if (null == theController)
        {
            GameObject resource = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(prefabName) as GameObject;
            GameObject instance = gameObject.InstantiateAsChild(resource);

            if (UICameraFromScene != null)
            {
                Canvas canvas = instance.GetComponent<Canvas>();
                if (canvas != null)
                {
                    canvas.worldCamera = UICameraFromScene;
                }
            }
            theController = instance.GetComponent<PVPLeaderboardRewardController>();
        }
        return theController;
    }

    public bool HasController()
    {
        return theController != null;
    }

    /// <summary>
    /// Needs a live controller, because theController.gameObject is used directly. Clearing the
    /// field lets the next GetController build a fresh instance.
    /// </summary>
    public void DestroyController()
    {
        Destroy(theController.gameObject);
        theController = null;
    }

    public void MenuHideFunc()
    {
        StartCoroutine(WaitForHideTweenCo());
    }

    /// <summary>
    /// Waits for the end of the frame, then checks every 0.1 seconds while a hide tween is playing,
    /// and finally destroys the controller. When mHideTween is null the loop is skipped, so
    /// destruction happens right after that first frame end.
    /// </summary>
    IEnumerator WaitForHideTweenCo()
    {
        yield return new WaitForEndOfFrame();
        while (mHideTween != null && mHideTween.AnyTweenPlaying())
        {
            yield return new WaitForSeconds(0.1f);
        }
        DestroyController();
    }
}
/// <summary>
/// One row of the reward table UI: league name, icon, backgrounds, rank range and a grid of reward
/// tiles, plus a marker for the player's current league.
/// </summary>
public class PVPLeaderboardRewardTileScript : MonoBehaviour
{
    public PVPLeaderboardEntry LeaderboardEntry;
    public LORNETIATextMeshProUGUI LeagueName;
    public Image LeagueIcon;
    public Image[] LeagueBackgrounds;
    public LORNETIATextMeshProUGUI LeagueRankRange;

    public LORNETIATextMeshProUGUI ItemDescription;

    public GameObject CurrentGroup;

    public GridLayoutGroup TileGrid;

    public GameObject PosterTilePrefab;
    public GameObject TokenTilePrefab;
    public GameObject BadgeTilePrefab;
    public GameObject CurrencyTilePrefab;

    public void Populate(PVPLeaderboardEntry reward)
    {
        LeaderboardEntry = reward;

        PVPLeaderboardData data = LeaderboardEntry.LeaderboardLeague;

        LeagueName.text = LORNETIALocalization.Get(data.LeagueName);

        LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(data.IconTexture, LeagueIcon, null, null, false, true, null, 0.5f);

        for (int i = 0; i < LeagueBackgrounds.Length; ++i)
        {
            LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(data.GemTexture, LeagueBackgrounds[i], null, null, false, true, null, 0.5f);
        }

        // A RankPointRangeEnd of 0 leaves the upper bound blank. With start 3000 and end 0 the
        // text is "3000 - "; with end 4000 it is "3000 - 4000".
        string rangeMax = data.RankPointRangeEnd != 0 ? data.RankPointRangeEnd.ToString() : string.Empty;
        LeagueRankRange.text = data.RankPointRangeStart.ToString() + " - " + rangeMax;

        // Old reward tiles are cleared before new ones are added, so populating the same tile
        // again does not stack duplicates.
        TileGrid.transform.DestroyAllChildren();

        foreach (var entry in LeaderboardEntry.RewardEntries)
        {
            Singleton<ItemManager>.Instance.PopulateItemPanel(TileGrid.gameObject, entry, PosterTileMode.PostMatch, CurrencyTileScript.TileMode.WithAmount);
        }

        RefreshOverlay();
    }

    /// <summary>
    /// Shows CurrentGroup only on the row whose league ID equals the player's last tournament
    /// league. Call this again whenever that league changes.
    /// </summary>
    public void RefreshOverlay()
    {
        CurrentGroup.SetActive(LeaderboardEntry.LeaderboardID == ICMultiplayer.lastTournamentPlayerData.leagueID);
    }
}
/// <summary>
/// One player row in a leaderboard list, showing rank, name, alliance and points, with separate
/// visuals for the local player.
/// </summary>
public class PVPLeaderboardTileScript : MonoBehaviour
{
    public WPLeaderboardEntry Entry;
    private bool mIsMyself;

    public LeaderboardTileMode TileMode;

    public GameObject MySelfGroup;
    public GameObject NotSelfGroup;

    public GameObject RankUpObject;
    public GameObject RankDownObject;
    public GameObject RankEvenObject;

    public LORNETIATextMeshProUGUI RankUpText;
    public LORNETIATextMeshProUGUI RankDownText;

    public LORNETIATextMeshProUGUI UserRank;
    public LORNETIATextMeshProUGUI UserName;
    public LORNETIATextMeshProUGUI UserRankPoint;
    public LORNETIATextMeshProUGUI UserAlliance;
    public Image TileBGImage;

    public Image PointIconFameScore;
    public Image PointIconFeudScore;

    /// <summary>
    /// Each text widget and rank-change marker is checked before use, and all three rank-change
    /// markers are hidden. MySelfGroup and NotSelfGroup, and both point icons in FameScores or the
    /// two Feud modes, are used without checks, so they must be assigned. Other modes leave the
    /// point icons untouched.
    /// </summary>
    public void Populate(WPLeaderboardEntry entry, bool myself)
    {
        Entry = entry;
        mIsMyself = myself;

        if (UserRank)
        {
            UserRank.text = Entry.rank.ToString();
        }
        if (UserName)
        {
            UserName.text = string.IsNullOrEmpty(Entry.playername) ? string.Empty : Entry.playername.ToUpper();

        }
        if (UserAlliance)
        {
            UserAlliance.text = string.IsNullOrEmpty(Entry.alliancename) ? string.Empty : Entry.alliancename;
        }
        if (UserAlliance)
        {
            UserAlliance.gameObject.SetActive(!string.IsNullOrEmpty(Entry.alliancename));
        }
        if (UserRankPoint)
        {
            UserRankPoint.text = Entry.rankpoint.ToString();
        }

        if (RankEvenObject)
        {
            RankEvenObject.SetActive(false);
        }

        if (RankUpObject)
        {
            RankUpObject.SetActive(false);
        }

        if (RankDownObject)
        {
            RankDownObject.SetActive(false);
        }

        RefreshOverlay();

        if(this.TileMode == LeaderboardTileMode.FameScores)
        {
            PointIconFameScore.gameObject.SetActive(true);
            PointIconFeudScore.gameObject.SetActive(false);
        }

        else if (this.TileMode == LeaderboardTileMode.FeudFaction || this.TileMode == LeaderboardTileMode.FeudMember)
        {
            PointIconFameScore.gameObject.SetActive(false);
            PointIconFeudScore.gameObject.SetActive(true);
        }
    }

    public void RefreshOverlay()
    {
        MySelfGroup.SetActive(mIsMyself);
        NotSelfGroup.SetActive(!mIsMyself);

        if (TileBGImage)
        {
            // The background shows only on even ranks, which gives alternating row shading: rank 2
            // shows it and rank 3 hides it.
            TileBGImage.gameObject.SetActive((Entry.rank % 2) == 0);
        }
    }

    public void OnClick()
    {
        PlayerContextualMenu.Show(gameObject, Entry.playerId, Entry.allianceId);
    }
}
/// <summary>
/// The summary tile for the player's league: name, number, point range, colour tint and reward
/// preview slots, with enter and exit tweens for sliding between leagues.
/// </summary>
public class PVPLeagueTileScript : MonoBehaviour
{
    public Image LeagueIcon;
    public LORNETIATextMeshProUGUI LeagueName;
    public LORNETIATextMeshProUGUI LeagueNumber;
    public LORNETIATextMeshProUGUI FameRange;
    public Image LeagueNameBG;
    public Image[] ColorTintList;
    public GameObject LeaderboardButton;
    public GameObject LeagueUpFXPrefab;
    public GameObject LeagueDownFXPrefab;
    public GameObject LeagueFXAttachNode;
    public Button PrizesButton;

    public UITweenController EnterFromLeftTween;
    public UITweenController EnterFromRightTween;
    public UITweenController ExitLeftTween;
    public UITweenController ExitRightTween;

    #region Leaderboard Rewards Stuff
    [Header("Leaderboard Rewards Stuff")]
    public GameObject[] AwardParents;
    public GameObject AwardPrefab;
    public GameObject YouObject;

    public AudioClip clickSound;
    #endregion

    private ItemTileScript[] mAwardInstances;

    Color mLeagueColor;

    private bool mIsShown = true;

    // Use this for initialization

    #region Leaderboard Rewards Stuff
    void Awake()
    {
        // FixPrefab replaces the inspector reference to the prefab. mAwardInstances is sized to
        // match AwardParents so that PopulateRewards can index both arrays in step.
        if (AwardPrefab)
        {
            AwardPrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(AwardPrefab, false) as GameObject;
        }
        mAwardInstances = new ItemTileScript[AwardParents.Length];
    }

    #endregion
    public void OnClickLeaderboard()
    {
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound);

        // Acts only when a PVPHubController exists. It sets the hub panel's hideOnFocusLost flag,
        // when that panel is found, before asking the hub to open the leaderboard.
        if (Singleton<PVPHubController>.HasInstance)
        {
            PVPHubPanel hubPanel = Singleton<UIManager>.Instance.TryGetScreen<PVPHubPanel>();
            if (hubPanel)
            { 
                hubPanel.hideOnFocusLost = true;
            }
            PVPHubController.Instance.OnClickLeaderboard();
        }
    }
    public void OnClickPrizes()
    {
        PVPHubController.Instance.OnClickLeaderboardReward();
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound);
    }
    // Update the league prizes button to any state
    public void PrizesButtonSetEnabled(bool isEnabled)
    {
        if (PrizesButton != null)
            PrizesButton.enabled = isEnabled;
    }

    public void LeaderboardButtonSetVisible(bool visible)
    {
        if (LeaderboardButton)
        {
            LeaderboardButton.SetActive(visible);
        }
    }

    public void Populate(PVPLeaderboardData userLeagueData)
    {
        if (LeagueNumber)
        {
            // counter stays 1 when no entry matches the player's league; on a match it takes the
            // one-based position, so the first table entry shows as league 1.
            int counter = 1;
            int number = 0;
            // The number comes from the player's position in the active tournament's reward table,
            // not from userLeagueData. For example, entries X, Y and Z with the player in Z give
            // counter 3.
            foreach (PVPLeaderboardEntry val in PVPHubController.Instance.ActiveTournament.LeaderboardReward.LeaderboardEntries)
            {
                if (val.LeaderboardID == ICMultiplayer.lastTournamentPlayerData.leagueID)
                {
                    counter = number + 1;
                }
                ++number;
            }
            LeagueNumber.text = LORNETIALocalization.Get("!!LEAGUE") + " " + counter;
        }

        if (LeagueName)
        {
            LeagueName.text = LORNETIALocalization.Get(userLeagueData.LeagueName);
        }
        if (LeagueIcon)
        {
            LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(userLeagueData.IconTexture, LeagueIcon);
        }

        if (LeagueNameBG)
        {
            LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(userLeagueData.GemTexture, LeagueNameBG);
        }

        if (FameRange)
        {
            // An end above 0 gives a closed range such as "1000 - 2000"; otherwise the text shows
            // an open top, such as "1000+".
            if(userLeagueData.RankPointRangeEnd > 0)
                FameRange.text = userLeagueData.RankPointRangeStart.ToString() + " - " + userLeagueData.RankPointRangeEnd.ToString();
            else
                FameRange.text = userLeagueData.RankPointRangeStart.ToString() + "+";
        }

        // The gem colour is kept in mLeagueColor so that PopulateRewards can apply the same tint
        // later.
        mLeagueColor = userLeagueData.GemColor;

        if (ColorTintList != null)
        {
            for(int i=0; i < ColorTintList.Length; i++)
            {
                if (ColorTintList[i])
                {
                    ColorTintList[i].color = mLeagueColor;
                }
            }
            
        }
    }

    /// <summary>
    /// Fills at most AwardParents.Length slots. Extra rewards are not shown, and unused slots are
    /// hidden. For example, 5 rewards and 3 parents show rewards 0 to 2, while 2 rewards and 3
    /// parents show two and hide slot 2. Tiles are created once per slot and reused on later calls.
    /// AwardPrefab must be set to get past the check below, but each tile is built from the
    /// UIPrefabs "all_item_tile" prefab.
    /// </summary>
    public void PopulateRewards(List<RewardEntry> RewardEntries)
    {
        if (ColorTintList != null)
        {
            for (int i = 0; i < ColorTintList.Length; i++)
            {
                if (ColorTintList[i])
                {
                    ColorTintList[i].color = mLeagueColor;
                }
            }
        }

        if (!AwardPrefab) return;

        int count = Mathf.Min(RewardEntries.Count, AwardParents.Length);
        for (int i = 0; i < count; i++)
        {
            if (AwardParents[i])
            {
                AwardParents[i].SetActive(true);

                if (!mAwardInstances[i])
                {
                    GameObject instance = AwardParents[i].InstantiateAsChild(UIPrefabs.GetPrefab("all_item_tile"));
                    mAwardInstances[i] = instance.GetComponent<ItemTileScript>();
                }

                if (mAwardInstances[i])
                {
                    mAwardInstances[i].Populate(RewardEntries[i], ItemNumberOrientation.Overlapping);
                }
            }
        }
        for (int i = count; i < AwardParents.Length; i++)
        {
            if (AwardParents[i])
            {
                AwardParents[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Rewinds only one enter tween, the left one if it is set and otherwise the right one, and
    /// marks the tile hidden so that the next Show plays.
    /// </summary>
    public void ResetToHidden()
    {
        if (EnterFromLeftTween)
            EnterFromLeftTween.ResetToBeginning();
        else if (EnterFromRightTween)
            EnterFromRightTween.ResetToBeginning();
        mIsShown = false;
    }

    /// <summary>
    /// mIsShown starts as true, so Show does nothing until Hide or ResetToHidden has run. Show and
    /// Hide each act only when the state changes, so repeated calls do not replay tweens; left
    /// picks the direction.
    /// </summary>
    public void Show(bool left)
    {
        if (!mIsShown)
        {
            mIsShown = true;
            
            if (left)
            {
                if (EnterFromLeftTween != null)
                    EnterFromLeftTween.Play();
            }
            else
            {
                if (EnterFromRightTween != null)
                    EnterFromRightTween.Play();
            }
        }
    }

    public void Hide(bool left)
    {
        if (mIsShown)
        {
            mIsShown = false;
            
            if (left)
            {
                if (ExitLeftTween != null)
                    ExitLeftTween.Play();
            }
            else
            {
                if (ExitRightTween != null)
                    ExitRightTween.Play();
            }
        }
    }


    public void TriggerLeagueUpFX()
	{
	}

	public void TriggerLeagueDownFX()
	{
	}
}
/// <summary>
/// Data for one scroller cell in the milestone reward list: its index, the milestone entry and the
/// reward mail data.
/// </summary>
public class PVPMilestoneRewardTileCell : ScrollerDataBase
{
    public int index;
    public PVPMilestoneEntry Entry;
    public MailData RewardMailData;
}
