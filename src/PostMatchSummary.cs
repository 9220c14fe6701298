/*
 * Builds the post-match summary screen as a queued reveal sequence. Create looks up a builder by
 * the controller's flow type, which covers road, VS, fight card and faction feud, each as a
 * victory or a defeat. The builder returns a PostMatchRevealCommand made of actions, tweens, waits
 * and coroutines. Victory builders first fill the reward scroller and the superstar blades, then
 * play tweens and try a level-up popup. Defeat builders fill defeat text, then animate health,
 * tints and score counters. The summary prefabs are created inside queued actions, so tweens on
 * them start from coroutines that poll each frame until the prefab script exists.
 */
using UnityEngine;
using UnityEngine.UI;
using Commands;
using System.Collections.Generic;
using MisaFen;
using System.Collections;
using TMPro;
using System;

/// <summary>
/// Overrides Create so that each supported flow type gets its own command sequence. Fields written
/// by populate steps, such as the war scores and the blade lists, are read by later steps in the
/// same sequence.
/// </summary>
public class PostMatchSummary : PostMatchReveal {
	// Additional Roots
	[Header("Additional Roots")]
	[SerializeField] private GameObject VictoryPrefabRoot;
	/// <summary>
	/// Parent transform that CreateSummaryDefeat instantiates the defeat prefab under, once per
	/// component.
	/// </summary>
	[SerializeField] private GameObject DefeatPrefabRoot;
	
	/// <summary>
	/// Stays null until CreateSummaryVictory succeeds; every victory tween coroutine waits on it.
	/// </summary>
	private PostMatchSummaryVictory victoryScript;
	/// <summary>
	/// Stays null until CreateSummaryDefeat succeeds; defeat tween coroutines and the score
	/// animations read it.
	/// </summary>
	private PostMatchSummaryDefeat defeatScript;
	
	// Reward Scroller
	// - Included in victory and defeat prefabs
	[Header("Reward Scroller")]
	[SerializeField] private ScrollRect rewardsScrollRect;
	/// <summary>
	/// Parent of every prize tile; SetDefaultScrollerPositionCo moves its local position to the
	/// start of the auto-scroll.
	/// </summary>
	[SerializeField] private RectTransform rewardsGrid;
	/// <summary>
	/// Cloned once per reward by InstantiateRewardScrollerPrizeTile.
	/// </summary>
	[SerializeField] private GameObject rewardScrollerPrizeTilePrefab;
	/// <summary>
	/// Feeds the auto-scroll duration as (distance / 150) * (scrollSpeed * 2), so the default 0.75
	/// gives 1.5 seconds per 150 units.
	/// </summary>
	[TooltipAttribute("time to reveal a prize offscreen")]
	[SerializeField] private float scrollSpeed = 0.75f;
	/// <summary>
	/// Lower bound on the auto-scroll duration, so short overflows still scroll for at least this
	/// long.
	/// </summary>
	[SerializeField] private float minimumScrollDuration = 2.0f;
	/// <summary>
	/// Shared by the player XP and faction XP tiles when they show their tooltips.
	/// </summary>
	[SerializeField] private UIToolTipController.Config rewardToolTipConfig;
	/// <summary>
	/// Icon for the feud war score tile, which PopulateSingleItem builds from text and not from a
	/// RewardEntry.
	/// </summary>
	[SerializeField] private Sprite warScoreIcon;
	/// <summary>
	/// Icon for the VS notoriety tile, which also carries the OnClickPVPNoteriety click handler.
	/// </summary>
	[SerializeField] private Sprite notorietyIcon;
	[SerializeField] private Sprite playerXpIcon;
	[SerializeField] private Sprite factionXpIcon;
	
	// SuperStars
    // - Included in victory and defeat prefabs
    [Header("SuperStars")]
	[SerializeField] private GameObject superStarOffset;
	[SerializeField] private Image[] superStarPortraits;
	/// <summary>
	/// PopulateTheRoadSuperstars fills these by loadout index with the next quest's wrestlers;
	/// indexes past the array are ignored.
	/// </summary>
	[SerializeField] private Image[] defeatedSuperStarPortraits;
	/// <summary>
	/// Blade grid paired with victoriousBlades; each fill of it destroys its children first.
	/// </summary>
	[SerializeField] private GameObject victoriousBladeGrid;
	/// <summary>
	/// Blade grid paired with defeatedBlades; AnimateHealth with false reads the first blade
	/// created here.
	/// </summary>
	[SerializeField] private GameObject defeatedBladeGrid;
	
	// SuperStars Wounding Module
	[Header("SuperStars Wounding Module")]
	[SerializeField] private Image livingHealthBar;
	[SerializeField] private LORNETIATextMeshProUGUI livingHealthLabel;
	[SerializeField] private Image defeatedHealthBar;
	[SerializeField] private LORNETIATextMeshProUGUI defeatedHealthLabel;
	[SerializeField] private Color superStarDamagedTint;
	[SerializeField] private Color superStarInjuredTint;
	
	// Pauses
	[Header("Pauses")]
	[SerializeField] private float pauseAfterVictorySequencePt1 = 0.5f;
	[SerializeField] private float pauseAfterVictorySequencePt2 = 1.0f;
	[SerializeField] private float pauseAfterDefeatSequencePt1 = 0.5f;
	[SerializeField] private float pauseAfterDefeatSequencePt2 = 1.0f;
	/// <summary>
	/// Waited after AnimateHealth starts; the bar animation itself is given a fixed 0.5 seconds,
	/// not this value.
	/// </summary>
	[SerializeField] private float animateHealthDuration = 0.5f;
	[SerializeField] private float pauseAfterAnimateHealth = 0.5f;
	/// <summary>
	/// Delay handed to the ActionCommand that calls TryShowLevelUpPopup at the end of each victory
	/// sequence.
	/// </summary>
	[SerializeField] private float pauseBeforeLevelUpPopup;
	[SerializeField] private float animateDefeatWrestlerTintDuration = 0.3f;
	
	// Tween Controllers - Top
	[Header("Tween Controllers - Top")]
	[SerializeField] private UITweenController summaryScrollShowTween;
	[SerializeField] private UITweenController summaryScrollHideTween;
	/// <summary>
	/// Played only when the reward content is wider than the viewport, after its position tween has
	/// been configured.
	/// </summary>
	[SerializeField] private UITweenController summaryAutoScrollTween;
	/// <summary>
	/// Its from, to and duration are rewritten on each SetDefaultScrollerPositionCo before the
	/// controller plays it.
	/// </summary>
	[SerializeField] private TweenPosition summaryAutoScrollPositionTween;
	
	// Tween Controllers - SuperStars
	[Header("Tween Controllers - SuperStars")]
	[SerializeField] private UITweenController superstarBackgroundVictoryTween;
	[SerializeField] private UITweenController superstarBackgroundDefeatTween;
	[SerializeField] private UITweenController superstarShowOnLeftTween;
	[SerializeField] private UITweenController superstarShowOnRightTween;
	[SerializeField] private UITweenController superstarDefeatSequencePt1Tween;
	[SerializeField] private UITweenController superstarDefeatSequencePt2Tween;
	[SerializeField] private UITweenController superstarPlayerDefeatSequencePt1Tween;
	[SerializeField] private UITweenController superstarPlayerDefeatSequencePt2Tween;
	[SerializeField] private UITweenController superstarBackgroundPopTween;
	
	// Member Variables
	private List<CharacterBladeScript> victoriousBlades;
	/// <summary>
	/// Blades currently in defeatedBladeGrid; index 0 is the blade whose health bar AnimateHealth
	/// drives.
	/// </summary>
	private List<CharacterBladeScript> defeatedBlades;
	/// <summary>
	/// Notoriety delta stored by PopulateSingleItem so that OnClickPVPNoteriety can build a reward
	/// of that size later.
	/// </summary>
	private int firstTimePVPRewardCount;
	/// <summary>
	/// War score stored by PopulateSingleItem for the feud victory tile.
	/// </summary>
	private int firstTimeWarScoreCount;
	/// <summary>
	/// Written by PopulateFactionFeudDefeat as post minus match war score; AnimateDefeatWarScore
	/// counts up from it.
	/// </summary>
	private int preMatchWarScore;
	/// <summary>
	/// Faction total after the match; it keeps its last value when no alliance or pending matchup
	/// exists.
	/// </summary>
	private int postMatchWarScore;
	
	/// <summary>
	/// Maps a flow Type to the builder for that flow; the keys are set in Awake.
	/// </summary>
	private Dictionary<Type, Func<PostMatchController_r16, PostMatchRevealCommand>> factory = new Dictionary<Type, Func<PostMatchController_r16, PostMatchRevealCommand>>();
	
	/// <summary>
	/// Must run before Create; a flow type not registered here yields an empty command.
	/// </summary>
	private void Awake()
	{
		factory[typeof(PostMatchTheRoadVictoryFLow)] = CreateTheRoadVictorySummary;
		factory[typeof(PostMatchTheRoadDefeatFlow)] = CreateTheRoadDefeatSummary;
		
		factory[typeof(PostMatchVSVictoryFlow)] = CreateVSVictorySummary;
		factory[typeof(PostMatchVSDefeatFlow)] = CreateVSDefeatSummary;
		
		factory[typeof(PostMatchFightCardVictoryFlow)] = CreateFightCardVictorySummary;
		factory[typeof(PostMatchFightCardDefeatFlow)] = CreateFightCardDefeatSummary;
		
		factory[typeof(PostMatchFactionFeudVictoryFlow)] = CreateFactionFeudVictorySummary;
		factory[typeof(PostMatchFactionFeudDefeatFlow)] = CreateFactionFeudDefeatSummary;
		
		// Created once here; PopulateBladeGrid clears these lists but never replaces them.
		victoriousBlades = new List<CharacterBladeScript>();
		defeatedBlades = new List<CharacterBladeScript>();
	}
	
	/// <summary>
	/// Uses TryGetValue, so an unknown flowType returns an empty PostMatchRevealCommand instead of
	/// throwing.
	/// </summary>
	public override PostMatchRevealCommand Create(PostMatchController_r16 controller)
	{
		Func<PostMatchController_r16, PostMatchRevealCommand> value;
		if(factory.TryGetValue(controller.flowType, out value))
			return value(controller);
		return new PostMatchRevealCommand();
	}
	
	// Helper Functions
	QuestData GetNextQuest(QuestData currQuest)
	{
		// Finds the quest after currQuest on its league map. It first takes the first successor of
		// the current battle node that shares its PathType. Failing that, a boss quest jumps to
		// the Q1 quest of the unlocked league. A non-boss walks back through parent nodes to a
		// LocationSelection node and prefers that node's other branch. It returns null when there
		// is no league or nothing is found.
		if(currQuest.League == null)
			return null;
		
		QuestData result = null;
		string currIndex = null;
		MapNodeClass currMapNode = null;
		// Stops at the first battle node whose qid matches, in dictionary enumeration order.
		foreach(KeyValuePair<string, MapNodeClass> each in currQuest.League.MapTemplateData.MapNodesAssignDict)
		{
			if(each.Value.NodeType == MapNodeType.Battle && each.Value.qid == currQuest.ID)
			{
				currIndex = each.Key;
				currMapNode = each.Value;
				break;
			}
		}
		
		if(currMapNode != null)
		{
			MapNodeClass nextNode = null;
			// Tries NextQuestNode1 before NextQuestNode2 and skips empty keys, so with two valid
			// successors the first one wins.
			for(int i = 0; i < 2; i++)
			{
				string newIndex = i == 0 ? currMapNode.NextQuestNode1 : currMapNode.NextQuestNode2;
				if(string.IsNullOrEmpty(newIndex)) continue;
				
				// A successor on a different PathType is not taken, so the result stays on the
				// current path.
				if(currQuest.League.MapTemplateData.MapNodesAssignDict.TryGetValue(newIndex, out nextNode) && currMapNode.PathType == nextNode.PathType)
				{
					result = nextNode.Quest;
					break;
				}
			}
		}
		
		// Reached when the current node is missing or neither successor matched.
		if(result == null)
		{
			// If its a boss quest. Get to the next league first quest.
			if(currQuest.IsBoss == true)
			{
				// UnlockLeagueID names the league that this boss quest opens; a null league leaves
				// the result null.
				LeagueData newLeague = DataManager<LeagueDataManager, LeagueData>.Instance.GetData(currQuest.UnlockLeagueID);
				if(newLeague != null)
				{
					currMapNode = null;
					// The key "Q1" is taken as the entry node of the new league, and its qid is
					// matched against the league's Quests.
					if(newLeague.MapTemplateData.MapNodesAssignDict.TryGetValue("Q1", out currMapNode))
						result = newLeague.Quests.Find(q => q.ID == currMapNode.qid);
				}
			}
			else if(currMapNode.PathType != MapNodePathType.LocationSelection) 
			{
				// looping to get to the location popup
				while(true) { 
					// Each pass finds the parent whose NextQuestNode1 or NextQuestNode2 equals
					// currIndex and moves currIndex up to it. secondNodeIndex remembers the
					// parent's other child.
					currMapNode = null;
					string secondNodeIndex = null;
					foreach(KeyValuePair<string, MapNodeClass> each in currQuest.League.MapTemplateData.MapNodesAssignDict)
					{
						if(each.Value.NextQuestNode1 == currIndex)
						{
							secondNodeIndex = each.Value.NextQuestNode2;
							currIndex = each.Key;
							currMapNode = each.Value;
							break;
						}
						else if(each.Value.NextQuestNode2 == currIndex)
						{
							secondNodeIndex = each.Value.NextQuestNode1;
							currIndex = each.Key;
							currMapNode = each.Value;
							break;
						}
					}
					
					// A node with no parent ends the walk; the result then stays null.
					if(currMapNode != null)
					{
						// Example: a LocationSelection parent P has NextQuestNode1 = A, which we
						// came up from, and NextQuestNode2 = B. The result starts as P's quest and
						// becomes B's quest when B exists in the map.
						if(currMapNode.PathType == MapNodePathType.LocationSelection)
						{
							result = currMapNode.Quest;
							MapNodeClass secondNode = null;
							if(!string.IsNullOrEmpty(secondNodeIndex) && currQuest.League.MapTemplateData.MapNodesAssignDict.TryGetValue(secondNodeIndex, out secondNode) && currMapNode.PathType == MapNodePathType.LocationSelection)
							{
								result = secondNode.Quest;
							} // end if(!string.IsNullOrEmpty(secondNodeIndex) && currQuest.League.MapTemplateData.MapNodesAssignDict.TryGetValue(secondNodeIndex, out secondNode) && currMapNode.PathType == MapNodePathType.LocationSelection)
							break;
						}
					} else break; // end if(currMapNode != null)
				} // end while(true)
			} // end else if(currMapNode.PathType != MapNodePathType.LocationSelection)
		} // end if(result == null)
		
		// May be null; the callers treat null as "no next quest" and skip their next-up display.
		return result;
	} // end QuestData GetNextQuest(QuestData currQuest)
	
	// Populate Superstar Portraits
	private void DeactivateSuperstarPortraits(Image[] portraits)
	{
		// Visibility is toggled on each portrait's grandparent object, not on the Image itself.
		foreach (var portrait in portraits)
		{
			portrait.transform.parent.transform.parent.gameObject.SetActive(false);
		}
	}
	
	private void ActivateAndSetSuperstarPortrait(Image[] portraits, int index, WrestlerItem wrestler, Action callback = null)
	{
		// An index past the array does nothing, and the callback is not invoked in that case.
		// Otherwise the callback fires from the texture load completion, not at once.
		if (index < portraits.Length)
		{
			portraits[index].transform.parent.transform.parent.gameObject.SetActive(true);
			LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(wrestler.PortraitTextureBig, portraits[index], null, delegate(string textureName, UnityEngine.Texture texture, object callbackParam)
			{
				if (callback != null) callback();
			});
		}
	}
	
	// Create Blade and Add to Grid
	private IEnumerator PopulateDefeatSuperstars()
	{
		// User wrestlers go into the defeated grid and opponent wrestlers into the victorious
		// grid, both using the defeat blade prefab with staggered reveals. All of this runs on the
		// first step of the coroutine.
		GetWrestlersAndPopulateBladeGrid(false, false, false);
		GetWrestlersAndPopulateBladeGrid(true, true, false);
		yield break;
	}

	/// <summary>
	/// isOpponent picks OpponentPlayers or UserPlayers from WPGame. Null wrestlers are added too,
	/// so PopulateBladeGrid sees the full team size.
	/// </summary>
	private void GetWrestlersAndPopulateBladeGrid(bool isVictorious, bool isOpponent, bool isWinMatch)
	{
		List<WrestlerItem> wrestlers = new List<WrestlerItem>();
		
		if (isOpponent)
		{
			for (int i = 0; i < Singleton<WPGame>.Instance.OpponentPlayers.Length; i++)
			{
				wrestlers.Add(Singleton<WPGame>.Instance.OpponentPlayers[i].Wrestler);
			}
		}
		else
		{
			for (int i = 0; i < Singleton<WPGame>.Instance.UserPlayers.Length; i++)
			{
				wrestlers.Add(Singleton<WPGame>.Instance.UserPlayers[i].Wrestler);
			}
		}
		
		PopulateBladeGrid(wrestlers, isVictorious, isOpponent, isWinMatch);
	}

	/// <summary>
	/// isVictorious picks the grid and its blade list, and each call clears both first, so the last
	/// call for a grid wins. Null wrestlers are skipped but keep their index, so reveal staggering
	/// still counts them.
	/// </summary>
	private void PopulateBladeGrid(List<WrestlerItem> wrestlers, bool isVictorious, bool isOpponent, bool isWinMatch)
	{
		GameObject bladeArea = isVictorious ? victoriousBladeGrid : defeatedBladeGrid;
		// Old blades are destroyed and the list is cleared, so a second fill replaces the first
		// instead of appending to it.
		bladeArea.transform.DestroyAllChildren();
		List<CharacterBladeScript> blades = isVictorious ? victoriousBlades : defeatedBlades;
		blades.Clear();

		for (int i = 0; i < wrestlers.Count; i++)
		{
			if(wrestlers[i] == null) continue;
            // Wins use the post-match blade prefab; losses use the defeat prefab.
            GameObject newBlade = bladeArea.InstantiateAsChild(UIPrefabs.GetPrefab(isWinMatch ? "frontEnd_characterBlade_postMatch" : "frontEnd_characterBlade_postMatchDefeat"));
			CharacterBladeScript newBladeScript = newBlade.GetComponent<CharacterBladeScript>();
			// Passes the original index i, so a skipped null slot still shifts the later blades'
			// index.
			newBladeScript.Populate(wrestlers[i], isOpponent, i, false, null, false);
			blades.Add(newBladeScript);
			
			bool forceFXReset = true;
			// The same flag is passed for both reset arguments, which forces both effect resets on
			// a fresh blade.
			newBladeScript.RecolorSlices(forceFXReset, forceFXReset);
			// Only blades in the defeated grid show their health root; AnimateHealth later
			// animates that root.
			newBladeScript.HealthRoot.SetActive(!isVictorious);
			
			if(isWinMatch == false)
			{
				// Opponent blades start 0.6 seconds in and user blades 0.3 seconds in, each
				// staggered by 0.3 per index across wrestlers.Count. Only losing-match grids are
				// staggered.
				float playDelay = isOpponent ? 0.6f : 0.3f;				
				newBladeScript.StaggerReveal(playDelay, 0.3f, i, wrestlers.Count);
			}
			
		}
	}
	
	private IEnumerator AnimateHealth(bool isVictoriousBlades, PlayerState playerStateWrestler, bool isInjured = false, bool playCharAnim = false)
	{
        // Example: MaxHP 1200 and HP 300 give 300 / 1200 = 0.25. When isInjured is set, currHp
        // becomes 0 and the bar ends at 0.0. Both values are truncated to int before the ratio.
        int maxHP = (int)playerStateWrestler.MaxHP;
        int currHp = (int)playerStateWrestler.HP;
        if (isInjured) currHp = 0;
        float healthScaler = currHp / (float)maxHP;
        // This reads victoriousBlades/defeatedBlades, which PopulateBladeGrid fills along with the
        // grids, so the list needs at least one entry.
        CharacterBladeScript blade = isVictoriousBlades ? victoriousBlades[0] : defeatedBlades[0];
        // A blade is passed only when playCharAnim is set, so that the bar change can also drive
        // the character's animation.
        blade.healthInfoGroup.AnimateHealthChange(healthScaler, maxHP, currHp, 0.5f, playCharAnim ? blade : null);
		// The work is done before the first yield, so the animation starts as soon as the routine
		// is run; calling the method alone does not run it.
		yield break;
	}
	
	/// <summary>
	/// True when HP truncates to zero or below, or when the wrestler item reports itself injured. A
	/// null Wrestler is judged on HP alone.
	/// </summary>
	private bool isInjured(PlayerState wrestler)
    {
        bool brokeStatus = false;
        if (wrestler.Wrestler != null) brokeStatus = wrestler.Wrestler.IsInjured();
       
        bool isDefeatedInjured = ((int)wrestler.HP <= 0 || brokeStatus) ? true : false;
        return isDefeatedInjured;
    }
	
	private void SetHealth(Image healthBar, LORNETIATextMeshProUGUI healthLabel, PlayerState wrestler, bool showMatchStartHP = false)
	{
	}
	
	/// <summary>
	/// Switches every blade in the chosen list to update its own tint state. All of it is done
	/// before the first step yields.
	/// </summary>
	private IEnumerator AnimateDefeatWrestlerTint(bool useVictoryBlades)
	{
		List<CharacterBladeScript> wrestlers = useVictoryBlades ? victoriousBlades : defeatedBlades;
		foreach (var wrestler in wrestlers)
		{
            bool statusBroke = wrestler.Wrestler.IsInjured();
			wrestler.isAutoUpdateTintState = true;
		}
		yield break;
	}
	
	/// <summary>
	/// An index past UserPlayers counts as not injured; otherwise HP, truncated to int, must be
	/// zero or below.
	/// </summary>
	private bool IsUserWrestlerInjured(int index)
	{
		if(Singleton<WPGame>.Instance.UserPlayers.Length <= index)
			return false;
		else
			return (int)Singleton<WPGame>.Instance.UserPlayers[index].HP <= 0;
	}
	
	// Road of Glory
	private PostMatchRevealCommand CreateTheRoadVictorySummary(PostMatchController_r16 controller)
	{
		// The road victory sequence. Populate everything, then play scroll, victory and background
		// tweens in parallel. The superstar reveal plays only once the tutorial controller reports
		// FTUE complete. The level-up popup is tried last.
		PostMatchRevealCommand result = new PostMatchRevealCommand();
		
    		// populate results
    		result.Add(new ActionCommand(delegate
    		{
    			// Tiles are appended in call order, so the scroller shows the first-time reward,
    			// base rewards, loot boxes, player XP and faction XP, left to right.
    			PopulateSingleItem(controller);
    			PopulateMultiItems(controller);
    			PopulateLootBoxes(controller);
    			PopulatePlayerXP(controller);
    			PopulateFactionXP(controller);
    			PopulateTheRoadSuperstars(controller);
    			// Called after every tile is added so that the deferred width measurement includes
    			// them all.
    			SetDefaultScrollerPosition();
    		}));
		
    		// show shapes and text cutout
    		result.Add(new ParallelCommand(new UITweenCommand(summaryScrollShowTween), new UITweenCommand(controller.victoryReShowTween), new UITweenCommand(superstarBackgroundVictoryTween), new ConditionalCommand(
    			() => MisaFen.Singleton<TutorialController>.Instance.IsFTUEComplete(), new ParallelCommand(new UITweenCommand(0.5f, superstarShowOnLeftTween), new UITweenCommand(0.25f, superstarBackgroundPopTween), new ActionCommand(() => playSummaryRoadShowTween())), null)));
		
		// level up popup
		result.Add(new ActionCommand(pauseBeforeLevelUpPopup, delegate
		{
			TryShowLevelUpPopup();
		}));
		
		return result;
	}

    /// <summary>
    /// Fire-and-forget: the command step finishes at once, while the coroutine plays the tween
    /// whenever the victory prefab appears.
    /// </summary>
    private void playSummaryRoadShowTween()
    {
        StartCoroutine(playSummaryRoadShowTweenCo());
    }

    private IEnumerator playSummaryRoadShowTweenCo()
    {
        // Polls every frame because victoryScript is only set once the populate action has run
        // CreateSummaryVictory.
        while (this.victoryScript == null)
        {
            yield return 0;
        }
        // The extra half second after the prefab exists is added on top of the 0.5-second tween
        // delay on the left-side reveal.
        yield return new WaitForSeconds(0.5f);
        this.victoryScript.summaryRoadShowTween.Play();
    }

    /// <summary>
    /// Idempotent: instantiates the victory prefab only on the first call. If instantiation returns
    /// null, victoryScript stays null and the polling coroutines keep waiting.
    /// </summary>
    private void CreateSummaryVictory()
    {
        if (this.victoryScript == null)
        {
            GameObject newObj = VictoryPrefabRoot.InstantiateAsChild(UIPrefabs.GetPrefab("battle_postmatch_summary_victory"));
            if (newObj != null)
                this.victoryScript = newObj.GetComponent<PostMatchSummaryVictory>();
        }
    }

    /// <summary>
    /// Same lazy, one-time creation as CreateSummaryVictory, for the defeat prefab.
    /// </summary>
    private void CreateSummaryDefeat()
    {
        if (this.defeatScript == null)
        {
            GameObject newObj = DefeatPrefabRoot.InstantiateAsChild(UIPrefabs.GetPrefab("battle_postmatch_summary_defeat"));
            if (newObj != null)
                this.defeatScript = newObj.GetComponent<PostMatchSummaryDefeat>();
        }
    }

    /// <summary>
    /// Hides every name and tagline slot, then fills one slot per non-null loadout of the next
    /// quest. It also fills the next-up portraits and puts those wrestlers in the victorious grid.
    /// </summary>
    private void PopulateTheRoadSuperstars(PostMatchController_r16 controller)
    {
        CreateSummaryVictory();
        // clear pieces
        for (int j = 0; j < victoryScript.roadVictoryNames.Length; j++)
        {
            victoryScript.roadVictoryNames[j].gameObject.SetActive(false);
        }

        for (int i = 0; i < victoryScript.roadVictoryTaglines.Length; i++)
        {
            victoryScript.roadVictoryTaglines[i].gameObject.SetActive(false);
        }

        //Populate blades in victory and defeat grids
        List<WrestlerItem> wrestlers = new List<WrestlerItem>();
        //Add team to blades
        QuestData lastQuest = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;
        QuestData nextQuest = GetNextQuest(lastQuest);
        // With no next quest the slots stay hidden and neither grid is touched.
        if (nextQuest == null)
        {
            //In these cases we just don't increment on race end
            return;
        }
        else
        {
            int nextTeamPower = 0;
            // Null loadouts are skipped but i keeps counting, so portrait and text slots follow
            // the loadout index and not the number of wrestlers shown.
            for (int i = 0; i < nextQuest.SetLoadouts.Count; i++)
            {
                if (nextQuest.SetLoadouts[i] != null)
                {
                    WrestlerItem wrestler = PVEPrepScreenController.BuildOpponentWrestler(nextQuest.SetLoadouts[i]);
                    wrestlers.Add(wrestler);
                    nextTeamPower += wrestler.Talent;

					// superstar portrait
					ActivateAndSetSuperstarPortrait(defeatedSuperStarPortraits, i, wrestler, null);
					
                    // pieces
                    if (i < victoryScript.roadVictoryNames.Length)
                    {
                        victoryScript.roadVictoryNames[i].gameObject.SetActive(true);
                        // Example: two loadouts named A and B show as "A" and "& B".
                        victoryScript.roadVictoryNames[i].text = (i > 0 ? "& " : string.Empty) + wrestler.Form.Name;
                    }

                    if (i < victoryScript.roadVictoryTaglines.Length)
                    {
                        victoryScript.roadVictoryTaglines[i].gameObject.SetActive(true);
                        victoryScript.roadVictoryTaglines[i].text = wrestler.Form.Title;
                        // The tagline colour comes from the first innate card, so every wrestler
                        // shown is expected to have at least one.
                        victoryScript.roadVictoryTaglines[i].color = wrestler.Form.InnateCards[0].GetGemColorForText();
                    }
                    if (i == 0)
                    {
                        SSGroupData group = DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData(wrestler.Form.SSGroup.ID);
                    }
                }
            }
        }
        // Fills the victorious grid with the next opponents, using the post-match prefab and no
        // stagger.
        PopulateBladeGrid(wrestlers, true, true, true);
    }
	
	/// <summary>
	/// The road defeat sequence. Populate blades and the victory quote in parallel, move into the
	/// defeat layout, tint the blades, then run the second defeat tween and its pause.
	/// </summary>
	private PostMatchRevealCommand CreateTheRoadDefeatSummary(PostMatchController_r16 controller)
	{
		PostMatchRevealCommand result = new PostMatchRevealCommand();
		
		// populate text
		result.Add(new ParallelCommand(new CoroutineCommand(PopulateDefeatSuperstars), new ActionCommand(() => PopulateDefeatQuote())));
		
		// show shapes and text cutout
		result.Add(new ParallelCommand(new UITweenCommand(controller.defeatMoveTween), new UITweenCommand(superstarBackgroundDefeatTween), new ActionCommand(() => playShowDefeatTip(0.2f)),
		    new SerialCommand( new UITweenCommand(0.4f, superstarPlayerDefeatSequencePt1Tween), new WaitCommand(pauseAfterDefeatSequencePt1))), true);

		// Uses the victorious blade list, which PopulateDefeatSuperstars filled with opponent
		// wrestlers.
		result.Add(new CoroutineCommand(() => AnimateDefeatWrestlerTint(true)));
		
		result.Add(new UITweenCommand(superstarPlayerDefeatSequencePt2Tween));
		result.Add(new WaitCommand(pauseAfterDefeatSequencePt2), true); // wait for end of frame
		
		return result;
	}

    /// <summary>
    /// Starts the tip coroutine and returns at once, so the parallel step does not wait for the
    /// tip.
    /// </summary>
    private void playShowDefeatTip(float waitTime)
    {
        StartCoroutine(playShowDefeatTipCo(waitTime));
    }

    private IEnumerator playShowDefeatTipCo(float waitTime)
    {
        // The delay runs before the polling, so the tip appears no sooner than waitTime after this
        // step starts.
        yield return new WaitForSeconds(waitTime);
        while (this.defeatScript == null)
        {
            yield return 0;
        }
        this.defeatScript.quoteTip.gameObject.SetActive(true);
        this.defeatScript.quoteTip.ShowTween.Play();
    }
	// VS
	private PostMatchRevealCommand CreateVSVictorySummary(PostMatchController_r16 controller)
	{
		// The VS victory sequence. Populate rewards and both teams' info, show the opponent info,
		// then hide it after the first pause, show next-up info after the second pause, and
		// finally try the level-up popup.
		PostMatchRevealCommand result = new PostMatchRevealCommand();
		
		// popuate text
		result.Add(new ActionCommand(delegate
		{
			PopulateSingleItem(controller);
			PopulateLootBoxes(controller);
			PopulateWinStreakBonus(controller);
			PopulatePlayerXP(controller);
			PopulateFactionXP(controller);
			PopulateVSSuperstars(controller);
			PopulateVSPlayerSuperstars(controller);
			SetDefaultScrollerPosition();
		}));
		
		// sequence one - show shapes and text cutout
		result.Add(new ParallelCommand(new UITweenCommand(summaryScrollShowTween), new UITweenCommand(controller.victoryReShowTween),
			new UITweenCommand(superstarBackgroundVictoryTween), new UITweenCommand(superstarDefeatSequencePt1Tween), new ActionCommand(() => playSummaryVSOppInfoShowTween())));
		
		// Pause after sequences
		result.Add(new WaitCommand(pauseAfterVictorySequencePt1), true);

		// Runs only after the first victory pause, so the opponent info has been visible for at
		// least that long.
		result.Add(new ParallelCommand(new UITweenCommand(superstarDefeatSequencePt2Tween), new ActionCommand(() => playSummaryVSOppInfoHideTween())));
		result.Add(new WaitCommand(pauseAfterVictorySequencePt2), true);

		// Runs after the second victory pause.
		result.Add(new ActionCommand(() => playSummaryVSNextInfoShowTween()));

		result.Add(new ActionCommand(pauseBeforeLevelUpPopup, delegate
		{
			TryShowLevelUpPopup();
		}));
		
		return result;
	}

    private void playSummaryVSOppInfoShowTween()
    {
        StartCoroutine(playSummaryVSOppInfoShowTweenCo());
    }

    /// <summary>
    /// Waits until CreateSummaryVictory has run in the populate action before playing the victory
    /// prefab's opponent-info tween.
    /// </summary>
    private IEnumerator playSummaryVSOppInfoShowTweenCo()
    {
        while (this.victoryScript == null)
        {
            yield return 0;
        }
        this.victoryScript.summaryVSOppInfoShowTween.Play();
    }

    private void playSummaryVSOppInfoHideTween()
    {
        StartCoroutine(playSummaryVSOppInfoHideTweenCo());
    }

    private IEnumerator playSummaryVSOppInfoHideTweenCo()
    {
        while (this.victoryScript == null)
        {
            yield return 0;
        }
        this.victoryScript.summaryVSOppInfoHideTween.Play();
    }

    private void playSummaryVSNextInfoShowTween()
    {
        StartCoroutine(playSummaryVSNextInfoShowTweenCo());
    }

    private IEnumerator playSummaryVSNextInfoShowTweenCo()
    {
        while (this.victoryScript == null)
        {
            yield return 0;
        }
        this.victoryScript.summaryVSNextInfoShowTween.Play();
    }
	
	/// <summary>
	/// Puts the selected PVP opponent's wrestlers into the defeated grid and writes their name and
	/// elo. A null opponent leaves the labels as they were.
	/// </summary>
	private void PopulateVSSuperstars(PostMatchController_r16 controller)
	{
		CreateSummaryVictory();
        // superstars
        WPOpponentData opponent = Singleton<PVPHubController>.Instance.SelectedOpponent;
		PopulateSuperstarPortraitsFromVSOpponents(opponent);
		
        // pieces
        if (opponent != null)
        {
            victoryScript.vsVictorySSOppName.text = opponent.playerName;
            victoryScript.vsVictorySSOppNoteriety.text = opponent.elo.ToString();
        }
	}
	
	/// <summary>
	/// Fills the victory prefab's streak, notoriety and fame labels from the controller and the
	/// last PVP battle reward.
	/// </summary>
	private void PopulateVSPlayerSuperstars(PostMatchController_r16 controller)
	{
		CreateSummaryVictory();
        for (int i = 0; i < Singleton<WPGame>.Instance.UserPlayers.Length; i++)
        {
            GetWrestlersAndPopulateBladeGrid(defeatedBladeGrid, false, true);
        }

        int winStreak = controller.VSWinStreak;
        int maxW = controller.VSMaxWinStreak;
        // Example: a streak of 5 with a maximum of 5 shows the localized "!!MAX" text; a streak of
        // 3 shows "3".
        if (winStreak >= maxW)
            victoryScript.vsVictorySSWinStreak.text = LORNETIALocalization.Get("!!MAX");
        else
            victoryScript.vsVictorySSWinStreak.text = winStreak.ToString();

        // Shows the absolute rankpoint after the battle; the delta goes in the reward tile
        // instead.
        victoryScript.vsVictorySSNoteriety.text = ICMultiplayer.lastPVPBattleReward.rankpoint.ToString();

        victoryScript.vsVictorySSFame.text = controller.pvpReward.famepoint.ToString();
    }
	
	/// <summary>
	/// Builds a WrestlerItem only for entries whose ID resolves to WrestlerData. The grid is
	/// refilled only when the opponent and its wrestlerData array are both non-null.
	/// </summary>
	private void PopulateSuperstarPortraitsFromVSOpponents(WPOpponentData opponent)
	{
        List<WrestlerItem> wrestlers = new List<WrestlerItem>();
        if (opponent != null && opponent.wrestlerData != null)
		{
			for (int i = 0; i < opponent.wrestlerData.Length; i++)
			{
				if (opponent.wrestlerData[i] == null)
					continue;

				WrestlerData wrestler = DataManager<WrestlerDataManager, WrestlerData>.Instance.GetData(opponent.wrestlerData[i].ID);
				if (wrestler != null)
				{
					// Constructed directly from the opponent's entry with 0 and false.
					WrestlerItem newWrestler = new WrestlerItem(opponent.wrestlerData[i], 0, false);
					wrestlers.Add(newWrestler);
				}
            }
			PopulateBladeGrid(wrestlers, false, true, true);
        }
	}
	
	/// <summary>
	/// The VS defeat sequence. Populate, show the defeat layout, tint the blades alongside the
	/// second defeat tween, pause, show the VS defeat panel, then count the notoriety down.
	/// </summary>
	private PostMatchRevealCommand CreateVSDefeatSummary(PostMatchController_r16 controller)
	{
		PostMatchRevealCommand result = new PostMatchRevealCommand();
		
		// populate text
		result.Add(new ParallelCommand(new CoroutineCommand(PopulateDefeatSuperstars), new ActionCommand(() => PopulateVSDefeat(controller))));
		
		// show shapes and text cutout
		result.Add(new ParallelCommand(new UITweenCommand(controller.defeatReShowTween), new UITweenCommand(superstarBackgroundDefeatTween),
			new SerialCommand(new UITweenCommand(0.4f, superstarPlayerDefeatSequencePt1Tween), new WaitCommand(pauseAfterDefeatSequencePt1))), true);
		
		// The tint change and the second defeat tween run together, unlike the road defeat, where
		// they run one after the other.
		result.Add(new ParallelCommand(
			new CoroutineCommand(() => AnimateDefeatWrestlerTint(true)),
			new UITweenCommand(superstarPlayerDefeatSequencePt2Tween)
		));
		
		result.Add(new WaitCommand(pauseAfterDefeatSequencePt2), true);
		
		result.Add(new ActionCommand(() => playDefeatVSShowTween()));
		// Pairs the count-down animation with PopulateDefeatNotoriety, which writes the final
		// rankpoint directly.
		result.Add(new CoroutineCommand(AnimateDefeatNotoriety, PopulateDefeatNotoriety));
		
		return result;
	}

    private void playDefeatVSShowTween()
    {
        StartCoroutine(playDefeatVSShowTweenCo());
    }

    private IEnumerator playDefeatVSShowTweenCo()
    {
        while (this.defeatScript == null)
        {
            yield return 0;
        }
        this.defeatScript.defeatVSShowTween.Play();
    }
	
	/// <summary>
	/// Shows the notoriety from before the loss, worked out as rankpoint minus rankpointdelta, so
	/// the count-down can start from it. It reads the opponent without a null check.
	/// </summary>
	private void PopulateVSDefeat(PostMatchController_r16 controller)
	{
		CreateSummaryDefeat();
        WPOpponentData opponent = Singleton<PVPHubController>.Instance.SelectedOpponent;
        defeatScript.vsDefeatOppName.text = opponent.playerName;
        defeatScript.vsDefeatNotorietyLoss.text = ICMultiplayer.lastPVPBattleReward.rankpointdelta.ToString();
        defeatScript.vsDefeatNotoriety.text = (ICMultiplayer.lastPVPBattleReward.rankpoint - ICMultiplayer.lastPVPBattleReward.rankpointdelta).ToString();
	}
	
	private IEnumerator AnimateDefeatNotoriety()
    {
		// Example: rankpoint 980 with delta -20 starts at 1000 with a speed of -20 per second.
		// That reaches 980 over one second, shown rounded up. A delta of zero or more never enters
		// the loop.
		float animateNotorierty = ICMultiplayer.lastPVPBattleReward.rankpoint - ICMultiplayer.lastPVPBattleReward.rankpointdelta;
        float duration = 1f;
        float speed = ICMultiplayer.lastPVPBattleReward.rankpointdelta / duration;
        while (animateNotorierty > ICMultiplayer.lastPVPBattleReward.rankpoint)
        {
            // Mathf.Max clamps the last frame's step, so the count stops exactly at the final
            // rankpoint.
            animateNotorierty = Mathf.Max(animateNotorierty + (Time.deltaTime * speed), ICMultiplayer.lastPVPBattleReward.rankpoint);
            defeatScript.vsDefeatNotoriety.text = Mathf.Ceil(animateNotorierty).ToString();
            yield return null;
        }
	}
	
	/// <summary>
	/// Calls CreateSummaryDefeat itself, so it can write the final value even if the defeat prefab
	/// was not yet built.
	/// </summary>
	private void PopulateDefeatNotoriety()
	{
		CreateSummaryDefeat();
		defeatScript.vsDefeatNotoriety.text = ICMultiplayer.lastPVPBattleReward.rankpoint.ToString();
	}
	
	// Blitz Mode
	private PostMatchRevealCommand CreateFightCardVictorySummary(PostMatchController_r16 controller)
	{
		// The fight card victory sequence. The next-up superstar reveal is conditioned on
		// GetNextQuest finding a quest, which is checked again when the command runs.
		PostMatchRevealCommand result = new PostMatchRevealCommand();
		
		// popuate results
		result.Add(new ActionCommand(delegate
		{
			PopulateSingleItem(controller);
			PopulateMultiItems(controller);
			PopulateLootBoxes(controller);
			PopulatePlayerXP(controller);
			PopulateFactionXP(controller);
			PopulateFightCardSuperstars(controller);
			SetDefaultScrollerPosition();
		}));
		
		// show shapes and text cutout
		result.Add(new ParallelCommand(new UITweenCommand(summaryScrollShowTween), new UITweenCommand(controller.victoryReShowTween),
		                               new UITweenCommand(superstarBackgroundVictoryTween), new ConditionalCommand(()=>GetNextQuest(PlayerInfoScript.Instance.StateData.CurrentActiveQuest) != null,
		                                new ParallelCommand(new UITweenCommand(superstarShowOnLeftTween), new ActionCommand(()=>playSummaryBlitzShowTween())), null)));
		
		// level up popup
		result.Add(new ActionCommand(pauseBeforeLevelUpPopup, delegate
		{
			TryShowLevelUpPopup();
		}));
		
		return result;
	}

    private void playSummaryBlitzShowTween()
    {
        StartCoroutine(playSummaryBlitzShowTweenCo());
    }

    private IEnumerator playSummaryBlitzShowTweenCo()
    {
        while (this.victoryScript == null)
        {
            yield return 0;
        }
        this.victoryScript.summaryBlitzShowTween.Play();
    }

    private void PopulateFightCardSuperstars(PostMatchController_r16 controller)
	{
		// Shows the first non-null opponent of the next fight-card quest, with its name, tagline,
		// blade, match number and reward tile. Nothing is shown when there is no next quest.
		CreateSummaryVictory();
        QuestData lastQuest = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;
        QuestData nextQuest = GetNextQuest(lastQuest);
        if (nextQuest == null)
        {
            //In these cases we just don't increment on race end
        }
        else
        {
            //Populate blades in victory and defeat grids
            List<WrestlerItem> opponent = null;
            // Looks up the fight card by the next quest's league, not by the quest just played.
            FightCard card = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(nextQuest.League.ID);
            // Opponents is keyed by quest ID; a missing key leaves opponent null.
            if (card != null && card.Opponents != null && card.Opponents.ContainsKey(nextQuest.ID))
            {
                opponent = card.Opponents[nextQuest.ID];
            }
            WrestlerItem wrestler = null;
            // opponent is still null when the card has no entry for the next quest, and the
            // foreach then finds no wrestler.
            foreach (WrestlerItem each in opponent ?? new List<WrestlerItem>())
            {
                if (each != null)
                {
                    wrestler = each;
                    break;
                }
            }

            // Only the first non-null wrestler of the opponent list is shown.
            if (wrestler == null || nextQuest == null) return;

            List<WrestlerItem> wrestlers = new List<WrestlerItem>();
            wrestlers.Add(wrestler);
            victoryScript.blitzVictoryNextUpName.text = wrestler.Form.Name;
            victoryScript.blitzVictoryNextUpTagline.text = wrestler.Form.Title;
            victoryScript.blitzVictoryNextUpTagline.color = wrestler.Form.InnateCards[0].GetGemColorForText();
            PopulateBladeGrid(wrestlers, defeatedBladeGrid, true, true);

            RewardEntry reward = null;
            // The position of the next quest in its league's Quests list also indexes the reward
            // tier's Items.
            for (int i = 0; i < nextQuest.League.Quests.Count; i++)
            {
                if (nextQuest.League.Quests[i].ID == nextQuest.ID)
                {
                    string level = nextQuest.LevelNo;

                    // An empty LevelNo hides the match-number label instead of showing "MATCH"
                    // with no number.
                    if (!string.IsNullOrEmpty(level))
                    {
                        victoryScript.blitzVictoryNextFightNumber.text = string.Format("{0} {1}", LORNETIALocalization.Get("!!MATCH").ToUpper(), level);
                    }
                    else
                    {
                        victoryScript.blitzVictoryNextFightNumber.gameObject.SetActive(false);
                    }

                    // An ArgumentException from RewardEntry leaves the reward null, so no prize
                    // tile is made. Other exceptions are not caught.
                    try
                    {
                        reward = new RewardEntry(card.GetRewardTier().Items[i].stringID);
                    }
                    catch (ArgumentException ex)
                    {
                        //Unknown Item
                    }
                    break;
                }
            }
            if (reward != null)
            {
                // A new tile is created at the spawn point on each call.
                ItemTileScript nextBlitzItemTile = ItemTileScript.CreateItemTile(victoryScript.nextBlitzPrizeSpawnPoint);
                nextBlitzItemTile.Populate(reward, ItemNumberOrientation.Overlapping, -1);
            }
        }
    }
	
	/// <summary>
	/// The fight card defeat sequence. Show the layout and the start HP, animate the defeated
	/// blade's health, wait for the animation and a pause, tint the blades, then run the second
	/// defeat tween and show the blitz defeat panel.
	/// </summary>
	private PostMatchRevealCommand CreateFightCardDefeatSummary(PostMatchController_r16 controller)
	{
		PostMatchRevealCommand result = new PostMatchRevealCommand();
		
		// populate text
		result.Add(new ParallelCommand(new CoroutineCommand(PopulateDefeatSuperstars), new ActionCommand(() => PopulateFightCardDefeat(controller))));
		
		// show shapes and text cutout
		result.Add(new ParallelCommand(new UITweenCommand(controller.defeatMoveTween), new UITweenCommand(superstarBackgroundDefeatTween),
		                               new UITweenCommand(0.4f, superstarPlayerDefeatSequencePt1Tween), new ActionCommand(()=>SetHealth(defeatedHealthBar, defeatedHealthLabel, Singleton<WPGame>.Instance.Players[0], true))), true);
		
		result.Add(new SerialCommand(new WaitCommand(pauseAfterDefeatSequencePt1)));
		// Targets defeatedBlades[0], which PopulateDefeatSuperstars filled with user wrestlers.
		// The bar drops to zero when Players[0] counts as injured.
		result.Add(new CoroutineCommand(()=>AnimateHealth(false, Singleton<WPGame>.Instance.Players[0], isInjured(Singleton<WPGame>.Instance.Players[0]), true)));
		// The two waits add animateHealthDuration and pauseAfterAnimateHealth, because
		// AnimateHealth itself returns at once.
		result.Add(new WaitCommand(animateHealthDuration));
		result.Add(new WaitCommand(pauseAfterAnimateHealth), true);
		
		result.Add(new CoroutineCommand(() => AnimateDefeatWrestlerTint(true)));
		result.Add(new ActionCommand(() => SetHealth(livingHealthBar, livingHealthLabel, Singleton<WPGame>.Instance.Players[1])));
		
		result.Add(new UITweenCommand(superstarPlayerDefeatSequencePt2Tween));
		result.Add(new WaitCommand(pauseAfterDefeatSequencePt2), true); // wait for end of frame
		
		// The tween starts from a coroutine, because the defeat prefab is created in the first
		// parallel step.
		result.Add(new ActionCommand(() => playDefeatBlitzShowTween()));
		
		return result;
	}

    private void playDefeatBlitzShowTween()
    {
        StartCoroutine(playDefeatBlitzShowTweenCo());
    }

    private IEnumerator playDefeatBlitzShowTweenCo()
    {
        while (this.defeatScript == null)
        {
            yield return 0;
        }
        this.defeatScript.defeatBlitzShowTween.Play();
    }
	
	/// <summary>
	/// Shows the reward tied to the quest just lost, at the same index into the fight card's reward
	/// tier that the victory path uses for the next quest.
	/// </summary>
	private void PopulateFightCardDefeat(PostMatchController_r16 controller)
	{
		CreateSummaryDefeat();
        // pieces
        QuestData lastQuest = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;
        FightCard card = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(lastQuest.League.ID);
        RewardEntry reward = null;
        for (int i = 0; i < lastQuest.League.Quests.Count; i++)
        {
            if (lastQuest.League.Quests[i].ID == lastQuest.ID)
            {
                try
                {
                    // The card is looked up by the current quest's league and is used here without
                    // a null check.
                    reward = new RewardEntry(card.GetRewardTier().Items[i].stringID);
                }
                catch (ArgumentException ex)
                {
                    //Unknown Item
                }
                break;
            }
        }
        if (reward != null)
        {
            // Name and tile are filled only when a reward was built; otherwise both keep their
            // prefab defaults.
            defeatScript.blitzDefeatRewardName.text = reward.DisplayName;
            ItemTileScript blitzDefeatItemTile = ItemTileScript.CreateItemTile(defeatScript.blitzDefeatRewardSpawnPoint);
            blitzDefeatItemTile.Populate(reward, ItemNumberOrientation.Below, -1);
        }

        WrestlerItem opponentWrestler = Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler;
        int statHp;
        int bonusHp;
        BoostController.Instance.GetWrestlerHealthWithTrainerBuffR15(opponentWrestler, out statHp, out bonusHp);
    }
	
	// Faction Feud
	
	private PostMatchRevealCommand CreateFactionFeudVictorySummary(PostMatchController_r16 controller)
	{
		// The faction feud victory sequence, built in the same stages as VS victory but with feud
		// opponent and ally info tweens.
		PostMatchRevealCommand result = new PostMatchRevealCommand();
		
		// populate text
		result.Add(new ActionCommand(delegate
		{
			PopulateSingleItem(controller);
			PopulateLootBoxes(controller);
			PopulatePlayerXP(controller);
			PopulateFactionXP(controller);
			PopulateFactionFeudSuperstars(controller);
			SetDefaultScrollerPosition();
		}));
		
		// show shapes and text cutout
		result.Add(new ParallelCommand(new UITweenCommand(summaryScrollShowTween), new UITweenCommand(controller.victoryReShowTween),
			new UITweenCommand(superstarBackgroundVictoryTween), new UITweenCommand(superstarDefeatSequencePt1Tween), new ActionCommand(() => playSummaryFeudOppInfoShowTween())));
		
		// Pause after sequences
		result.Add(new WaitCommand(pauseAfterVictorySequencePt1), true);

		result.Add(new ParallelCommand(new UITweenCommand(superstarDefeatSequencePt2Tween), new ActionCommand(() => playSummaryFeudOppInfoHideTween())));
		result.Add(new WaitCommand(pauseAfterVictorySequencePt2), true);

		result.Add(new ActionCommand(() => playSummaryFeudAllyInfoShowTween()));

		result.Add(new ActionCommand(pauseBeforeLevelUpPopup, delegate
		{
			TryShowLevelUpPopup();
		}));
		
		return result;
	}

    private void playSummaryFeudOppInfoShowTween()
    {
        StartCoroutine(playSummaryFeudOppInfoShowTweenCo());
    }

    private IEnumerator playSummaryFeudOppInfoShowTweenCo()
    {
        while (this.victoryScript == null)
        {
            yield return 0;
        }
        this.victoryScript.summaryFeudOppInfoShowTween.Play();
    }

    private void playSummaryFeudOppInfoHideTween()
    {
        StartCoroutine(playSummaryFeudOppInfoHideTweenCo());
    }

    private IEnumerator playSummaryFeudOppInfoHideTweenCo()
    {
        while (this.victoryScript == null)
        {
            yield return 0;
        }
        this.victoryScript.summaryFeudOppInfoHideTween.Play();
    }

    private void playSummaryFeudAllyInfoShowTween()
    {
        StartCoroutine(playSummaryFeudAllyInfoShowTweenCo());
    }

    private IEnumerator playSummaryFeudAllyInfoShowTweenCo()
    {
        while (this.victoryScript == null)
        {
            yield return 0;
        }
        this.victoryScript.summaryFeudAllyInfoShowTween.Play();
    }

    private void PopulateFactionFeudSuperstars(PostMatchController_r16 controller)
	{
		// Fills the ally and opponent faction names, logos and war scores. It then puts the user's
		// first wrestler in the defeated grid and the opponent's first in the victorious grid.
		CreateSummaryVictory();
        string oppFactionName = string.Empty;
        string oppFactionLogo = string.Empty;
        // Falls back to the previous opponent matchup when there is no current one; with neither,
        // the name and logo stay empty.
        FactionFeudMatchup matchup = Singleton<FactionFeudManager>.Instance.curOpponentMatchup;
        if (matchup == null)
        {
            matchup = Singleton<FactionFeudManager>.Instance.prevOpponentMatchup;
        }
        if (matchup == null)
        {
            oppFactionName = string.Empty;
            oppFactionLogo = string.Empty;
        }
        else
        {
            oppFactionName = matchup.factionName;
            oppFactionLogo = matchup.factionLogo;
        }

        //superstars
        WrestlerItem victorLD = Singleton<WPGame>.Instance.UserPlayers[0].Wrestler;
        WrestlerItem defeatedLD = Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler;

        // pieces
        victoryScript.feudAllyName.text = AllianceManager.Instance.PlayerAlliance.Name;
        // Uses the cached self sprite when there is one; otherwise the logo is loaded into the
        // image by the alliance symbol.
        victoryScript.feudAllyFactionLogo.overrideSprite = DataManager<AllianceLogoDataManager, AllianceLogoData>.Instance.GetSelfSprite();
        if (victoryScript.feudAllyFactionLogo.overrideSprite == null)
        {
            DataManager<AllianceLogoDataManager, AllianceLogoData>.Instance.LoadLogoIconFromODL(AllianceManager.Instance.PlayerAlliance.Symbol, victoryScript.feudAllyFactionLogo);
        }
        
        victoryScript.feudOppName.text = oppFactionName;
        if (!string.IsNullOrEmpty(oppFactionLogo))
        {
            victoryScript.feudOppFactionLogo.overrideSprite = DataManager<AllianceLogoDataManager, AllianceLogoData>.Instance.GetSprite(oppFactionLogo);
        }
        // Also reached when the opponent logo name is empty; the load is then requested with that
        // empty name.
        if (victoryScript.feudOppFactionLogo.overrideSprite == null)
        {
            DataManager<AllianceLogoDataManager, AllianceLogoData>.Instance.LoadLogoIconFromODL(oppFactionLogo, victoryScript.feudOppFactionLogo);
        }

        // Example: an alliance matchup score of 1200 plus a match war score of 35 shows 1235. A
        // pending matchup uses the manager's faction score instead. With neither, the total is
        // just the match score.
        int preMatchWS = 0;
        if (Singleton<FactionFeudManager>.Instance.curAllianceMatchup != null)
        {
            preMatchWS = Singleton<FactionFeudManager>.Instance.curAllianceMatchup.factionWarScore;
        }
        else if (Singleton<FactionFeudManager>.Instance.curPendingMatchup != null)
        {
            preMatchWS = Singleton<FactionFeudManager>.Instance.warScoreFaction;
        }
        preMatchWS += controller.matchWarScore ?? 0;
        
        victoryScript.feudAllyWarScore.text = preMatchWS.ToString();

        // Current opponent first, then the previous one; with neither, the label is cleared.
        if (Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null)
        {
            victoryScript.feudOppWarScore.text = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.factionWarScore.ToString();
        }
        else if (Singleton<FactionFeudManager>.Instance.prevOpponentMatchup != null)
        {
            victoryScript.feudOppWarScore.text = Singleton<FactionFeudManager>.Instance.prevOpponentMatchup.factionWarScore.ToString();
        }
        else
        {
            victoryScript.feudOppWarScore.text = string.Empty;
        }

        // One wrestler per side: the first user player and the first opponent player.
        List<WrestlerItem> victoryBlade = new List<WrestlerItem>();
        victoryBlade.Add(Singleton<WPGame>.Instance.UserPlayers[0].Wrestler);
        List<WrestlerItem> defeatedBlade = new List<WrestlerItem>();
        defeatedBlade.Add(Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler);
		
		PopulateBladeGrid(victoryBlade, defeatedBladeGrid, false, true);
		PopulateBladeGrid(defeatedBlade, victoriousBladeGrid, true, true);
	}
	
	/// <summary>
	/// The faction feud defeat sequence. It matches fight card defeat up to the second defeat
	/// tween, then branches on war score. A positive match war score shows the feud panel and
	/// counts the total up after 1.8 seconds. Otherwise it shows the no-war-score panel and the
	/// faction total.
	/// </summary>
	private PostMatchRevealCommand CreateFactionFeudDefeatSummary(PostMatchController_r16 controller)
	{
		PostMatchRevealCommand result = new PostMatchRevealCommand();
		
		// populate text
		result.Add(new ParallelCommand(new CoroutineCommand(PopulateDefeatSuperstars), new ActionCommand(() => PopulateFactionFeudDefeat(controller))));
		
		// show shapes and text cutout
		result.Add(new ParallelCommand(new UITweenCommand(controller.defeatReShowTween), new UITweenCommand(superstarBackgroundDefeatTween),
		                               new UITweenCommand(0.4f, superstarPlayerDefeatSequencePt1Tween), new ActionCommand(()=>SetHealth(defeatedHealthBar, defeatedHealthLabel, Singleton<WPGame>.Instance.Players[0], true))), true);
		result.Add(new WaitCommand(pauseAfterDefeatSequencePt1));
		result.Add(new CoroutineCommand(()=>AnimateHealth(false, Singleton<WPGame>.Instance.Players[0], isInjured(Singleton<WPGame>.Instance.Players[0]), true)));
		result.Add(new WaitCommand(animateHealthDuration));
		result.Add(new WaitCommand(pauseAfterAnimateHealth), true);
		result.Add(new CoroutineCommand(() => AnimateDefeatWrestlerTint(true)));
		result.Add(new ActionCommand(() => SetHealth(livingHealthBar, livingHealthLabel, Singleton<WPGame>.Instance.Players[1])));
		
		result.Add(new UITweenCommand(superstarPlayerDefeatSequencePt2Tween));
		result.Add(new WaitCommand(pauseAfterDefeatSequencePt2), true); // wait for end of frame
		// The condition is checked when the step runs, and a null matchWarScore counts as zero.
		result.Add(new ConditionalCommand(() => (controller.matchWarScore ?? 0) > 0, new ParallelCommand(new ActionCommand(() => playDefeatFeudShowTween()), new CoroutineCommand(() => AnimateDefeatWarScore(controller, 1.8f), () => PopulateDefeatWarScore(controller))),
		                                  new ParallelCommand(new ActionCommand(() => playDefeatFeudShowNoWarScoreTween()), new ActionCommand(() => PopulateDefeatFactionWarScore()))));
		
		return result;
	}

    private void playDefeatFeudShowTween()
    {
        StartCoroutine(playDefeatFeudShowTweenCo());
    }

    private IEnumerator playDefeatFeudShowTweenCo()
    {
        while (this.defeatScript == null)
        {
            yield return 0;
        }
        this.defeatScript.defeatFeudShowTween.Play();
    }

    private void playDefeatFeudShowNoWarScoreTween()
    {
        StartCoroutine(playDefeatFeudShowNoWarScoreTweenCo());
    }

    private IEnumerator playDefeatFeudShowNoWarScoreTweenCo()
    {
        while (this.defeatScript == null)
        {
            yield return 0;
        }
        this.defeatScript.defeatFeudShowNoWarScoreTween.Play();
    }

    /// <summary>
    /// Fills the defeat feud panel and sets preMatchWarScore and postMatchWarScore for
    /// AnimateDefeatWarScore. It therefore has to run before that coroutine.
    /// </summary>
    private void PopulateFactionFeudDefeat(PostMatchController_r16 controller)
	{
		CreateSummaryDefeat();
        // superstar pieces
        defeatScript.feudAllyNameDefeat.text = AllianceManager.Instance.PlayerAlliance.Name;
        defeatScript.feudAllyFactionLogoDefeat.overrideSprite = DataManager<AllianceLogoDataManager, AllianceLogoData>.Instance.GetSelfSprite();
        if (defeatScript.feudAllyFactionLogoDefeat.overrideSprite == null)
        {
            DataManager<AllianceLogoDataManager, AllianceLogoData>.Instance.LoadLogoIconFromODL(AllianceManager.Instance.PlayerAlliance.Symbol, defeatScript.feudAllyFactionLogoDefeat);
        }
        
        // Only the current opponent matchup is consulted here, unlike the victory path, which also
        // falls back to the previous one.
        FactionFeudMatchup matchup = Singleton<FactionFeudManager>.Instance.curOpponentMatchup;
        string factionName = string.Empty;
        string factionLogo = string.Empty;
        if (matchup != null)
        {
            factionName = matchup.factionName;
            factionLogo = matchup.factionLogo;
        }
        defeatScript.feudOppNameDefeat.text = factionName;
        if (!string.IsNullOrEmpty(factionLogo))
        {
            defeatScript.feudOppFactionLogoDefeat.overrideSprite = DataManager<AllianceLogoDataManager, AllianceLogoData>.Instance.GetSprite(factionLogo);
        }
        if (defeatScript.feudOppFactionLogoDefeat.overrideSprite == null)
        {
            DataManager<AllianceLogoDataManager, AllianceLogoData>.Instance.LoadLogoIconFromODL(factionLogo, defeatScript.feudOppFactionLogoDefeat);
        }
        if (Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null)
        {
            defeatScript.feudOppDefeatWarScore.text = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.factionWarScore.ToString();
        }

        // Example: a post-match total of 500 and a match war score of 40 give a pre-match score of
        // 460, shown with "+40". A null matchWarScore formats as a bare "+".
        if (Singleton<FactionFeudManager>.Instance.curAllianceMatchup != null)
        {
            postMatchWarScore = Singleton<FactionFeudManager>.Instance.curAllianceMatchup.factionWarScore;
        }
        else if (Singleton<FactionFeudManager>.Instance.curPendingMatchup != null)
        {
            postMatchWarScore = Singleton<FactionFeudManager>.Instance.warScoreFaction; 
        }
        preMatchWarScore = postMatchWarScore - (controller.matchWarScore ?? 0);
        defeatScript.feudDefeatWarScore.text = preMatchWarScore.ToString();
        defeatScript.feudDefeatWarScoreDelta.text = string.Format("+{0}", controller.matchWarScore);

        // superstar wounding pieces
        int currHp = (int)Singleton<WPGame>.Instance.OpponentPlayers[0].HP;
        int maxHp = (int)Singleton<WPGame>.Instance.OpponentPlayers[0].MaxHP;
	}
	
	/// <summary>
	/// Waits startingDelay, then counts from the pre-match score to the post-match score at
	/// matchWarScore / 0.5 per second, so the count takes about half a second. Example: 460 to 500
	/// at 80 per second, shown rounded down.
	/// </summary>
	private IEnumerator AnimateDefeatWarScore(PostMatchController_r16 controller, float startingDelay = 0.0f)
	{
        yield return new WaitForSeconds(startingDelay);
        float animateWarScore = preMatchWarScore;
		float duration = 0.5f;
		float speed = (controller.matchWarScore ?? 0) / duration;
		// Stops only once the clamped value reaches postMatchWarScore, and never runs when the
		// pre-match score already equals it.
		while(animateWarScore < postMatchWarScore)
		{
			animateWarScore = Mathf.Min(animateWarScore + (Time.deltaTime * speed), postMatchWarScore);
			defeatScript.feudDefeatWarScore.text = Mathf.Floor(animateWarScore).ToString();
			yield return null;
		}
	}
	
	/// <summary>
	/// Paired with the war score animation; it writes only the match's war score, not the faction
	/// total.
	/// </summary>
	private void PopulateDefeatWarScore(PostMatchController_r16 controller)
	{
		CreateSummaryDefeat();
		defeatScript.feudDefeatWarScore.text = (controller.matchWarScore ?? 0).ToString();
	}
	
	/// <summary>
	/// Uses the current alliance matchup, then the previous one; with neither, the label keeps its
	/// current text.
	/// </summary>
	private void PopulateDefeatFactionWarScore()
	{
        CreateSummaryDefeat();
        if (Singleton<FactionFeudManager>.Instance.curAllianceMatchup != null)
        {
            defeatScript.feudDefeatWarScore.text = Singleton<FactionFeudManager>.Instance.curAllianceMatchup.factionWarScore.ToString();
        }
        else if (Singleton<FactionFeudManager>.Instance.prevAllianceMatchup != null)
        {
            defeatScript.feudDefeatWarScore.text = Singleton<FactionFeudManager>.Instance.prevAllianceMatchup.factionWarScore.ToString();
        }
    }
	
	/// <summary>
	/// Appends a tile to the rewards grid and activates it before returning its tile component.
	/// </summary>
	private PostMatchRewardScrollerTile InstantiateRewardScrollerPrizeTile()
	{
		GameObject newTile = rewardsGrid.InstantiateAsChild(rewardScrollerPrizeTilePrefab);
		newTile.SetActive(true);
		return newTile.GetComponent<PostMatchRewardScrollerTile>();
	}
	
	/// <summary>
	/// Adds at most one leading tile, chosen by flow type. Road and fight card show the first-time
	/// reward. VS shows the notoriety delta with a click handler. Feud shows the match war score.
	/// Other flows add nothing.
	/// </summary>
	private void PopulateSingleItem(PostMatchController_r16 controller)
	{
		if(controller.flowType == typeof(PostMatchTheRoadVictoryFLow))
		{
			RewardEntry roadReward = controller.GetFirstTimeReward();
			if (roadReward != null)
            {
                string itemName = roadReward.DisplayName;
                InstantiateRewardScrollerPrizeTile().Populate(PostMatchRewardScrollerTile.LootCrateType.None, itemName, roadReward, true, false);
            }
		}
		else if(controller.flowType == typeof(PostMatchFightCardVictoryFlow))
		{
			RewardEntry blitzReward = controller.GetFirstTimeReward();
			if (blitzReward != null)
            {
                string itemName = blitzReward.DisplayName;
                InstantiateRewardScrollerPrizeTile().Populate(PostMatchRewardScrollerTile.LootCrateType.None, itemName, blitzReward, true, false);
            }
		}
		else if(controller.flowType == typeof(PostMatchVSVictoryFlow))
		{
			if (controller.pvpReward != null)
            {
                // Stored so that OnClickPVPNoteriety can rebuild the same amount when the tile is
                // clicked.
                firstTimePVPRewardCount = ICMultiplayer.lastPVPBattleReward.rankpointdelta;

                InstantiateRewardScrollerPrizeTile().Populate(PostMatchRewardScrollerTile.LootCrateType.None, LORNETIALocalization.Get("!!PM_SUMMARY_NOTORIETY").ToUpper(), notorietyIcon,
                    string.Format("+{0}", ICMultiplayer.lastPVPBattleReward.rankpointdelta), true, false, OnClickPVPNoteriety, false);
            }
		}
		else if(controller.flowType == typeof(PostMatchFactionFeudVictoryFlow))
		{
			if(controller.matchWarScore != null)
			{
				// Guarded by the null check above, so the cast cannot see a null value.
				firstTimeWarScoreCount = (int)controller.matchWarScore;
				
				InstantiateRewardScrollerPrizeTile().Populate(PostMatchRewardScrollerTile.LootCrateType.None, LORNETIALocalization.Get("!!PM_SUMMARY_WAR_SCORE").ToUpper(), warScoreIcon,
					string.Format("+{0}", controller.matchWarScore), true, false, OnClickWarScore, false);
			}
		}
	}
	
	private void PopulateMultiItems(PostMatchController_r16 controller)
	{
		// Base rewards are shown only for road and fight card victories.
		if(controller.flowType != typeof(PostMatchTheRoadVictoryFLow) && controller.flowType != typeof(PostMatchFightCardVictoryFlow))
			return;
		
		
		List<RewardEntry> baseRewards = RewardManager.mQuestRewards.GetBaseRewardsOnly();
		for(int i = 0; i < baseRewards.Count; i++)
		{
			RewardEntry reward = baseRewards[i];
			string itemName = reward.DisplayName;
			InstantiateRewardScrollerPrizeTile().Populate(PostMatchRewardScrollerTile.LootCrateType.None, itemName, reward, true, false);
		}
	}
	
	/// <summary>
	/// Adds one crate tile per gem-jar threshold reached. Example: thresholds [3, 6, 9] with 7 jars
	/// destroyed and three looted boxes give Basic tiles for indexes 0 and 1, then stop at 9. Index
	/// 2 and above would be Epic.
	/// </summary>
	private void PopulateLootBoxes(PostMatchController_r16 controller)
	{
		List<RewardEntry> lootedBoxes;
		
		// Road and fight card use the quest's loot box rewards; every other flow uses the currency
		// looted.
		if(controller.flowType == typeof(PostMatchTheRoadVictoryFLow) || controller.flowType == typeof(PostMatchFightCardVictoryFlow))
			lootedBoxes = RewardManager.mQuestRewards.GetLootBoxRewardsOnly();
		else
			lootedBoxes = RewardManager.mQuestRewards.CurrencyLooted;
		
		int countOfGemJars = RewardManager.GetDestroyedLootGemCount();
		
		for(int i = 0; i < RewardManager.GetListOfRequiredGemCount().Count; i++)
		{
			// A missing looted entry skips only that threshold, while later thresholds are still
			// checked.
			if(lootedBoxes.Count <= i) continue;
			
			int requiredCount = RewardManager.GetListOfRequiredGemCount()[i];
			
			// Stops at the first threshold not reached, so later thresholds are not examined.
			if(countOfGemJars < requiredCount)
				break;

            PostMatchRewardScrollerTile.LootCrateType lootCrateType = i >= 2 ? PostMatchRewardScrollerTile.LootCrateType.Epic : PostMatchRewardScrollerTile.LootCrateType.Basic;

			RewardEntry lootReward = lootedBoxes[i];
			string rewardName = lootReward.DisplayName;
			InstantiateRewardScrollerPrizeTile().Populate(lootCrateType, rewardName, lootReward, true, true);
		}
	}
	
	/// <summary>
	/// Adds a win-streak bonus tile only for a positive bonus. If the RewardEntry constructor
	/// throws ArgumentException, the tile is still created with a null reward.
	/// </summary>
	private void PopulateWinStreakBonus(PostMatchController_r16 controller)
	{
		if(controller.VSWinStreakBonus > 0)
		{
            RewardEntry vsWinStreakBonus = null;
            try
            {
                vsWinStreakBonus = new RewardEntry("PVPFamePoint", controller.VSWinStreakBonus, 0, -1, PosterUsageType.None, 0);
            }
            catch (ArgumentException ex)
            {
                //Unknown Item
            }
            InstantiateRewardScrollerPrizeTile().Populate(PostMatchRewardScrollerTile.LootCrateType.None, LORNETIALocalization.Get("!!PM_SUMMARY_WIN_STREAK").ToUpper(), vsWinStreakBonus, true, false);
		}
	}
	
	/// <summary>
	/// The player XP tile is shown only for a positive quest XP, and its click shows the XP
	/// tooltip.
	/// </summary>
	private void PopulatePlayerXP(PostMatchController_r16 controller)
	{
		if(RewardManager.mQuestRewards.XP > 0)
        {
            InstantiateRewardScrollerPrizeTile().Populate(PostMatchRewardScrollerTile.LootCrateType.None, LORNETIALocalization.Get("!!PM_SUMMARY_PLAYER_XP").ToUpper(), playerXpIcon,
				string.Format("+{0}", RewardManager.mQuestRewards.XP), true, false, delegate(GameObject e)
            {
                MisaFen.Singleton<UIToolTipController>.Instance.Show(e, rewardToolTipConfig, LORNETIALocalization.Get("!!PM_SUMMARY_TOOLTIP_XP"));
            }, true);
		}
	}
	
	private void PopulateFactionXP(PostMatchController_r16 controller)
	{
		// Faction XP appears only when the player's alliance has a real name and faction XP was
		// earned.
		if(AllianceManager.Instance.PlayerAlliance.hasRealAllianceName() && PlayerInfoScript.Instance.SaveData.PVEProgressionData.EarnedFactionXP > 0)
        {
            InstantiateRewardScrollerPrizeTile().Populate(PostMatchRewardScrollerTile.LootCrateType.None, LORNETIALocalization.Get("!!PM_SUMMARY_FACTION_XP").ToUpper(), factionXpIcon,
				string.Format("+{0}", PlayerInfoScript.Instance.SaveData.PVEProgressionData.EarnedFactionXP), true, false, delegate(GameObject e)
            {
                MisaFen.Singleton<UIToolTipController>.Instance.Show(e, rewardToolTipConfig, LORNETIALocalization.Get("!!PM_SUMMARY_TOOLTIP_FXP"));
            }, true);
		}
	}
	
	/// <summary>
	/// Deferred so that the layout can size the content after the tiles added in the same action.
	/// </summary>
	private void SetDefaultScrollerPosition()
	{
		StartCoroutine(SetDefaultScrollerPositionCo());
	}
	
	private IEnumerator SetDefaultScrollerPositionCo()
	{
		// Waiting for the end of the frame lets the layout update content width before it is
		// measured.
		yield return new WaitForEndOfFrame();
		
		float scrollRectWidth = rewardsScrollRect.GetComponent<RectTransform>().GetWidth();
		float contentWidth = rewardsScrollRect.content.GetComponent<RectTransform>().GetWidth();
		
		// Example: viewport 800 and content 2000 give a scroll from 1000 to -200. totalDiff is
		// |1000| - |-200| = 800, so the duration is (800 / 150) * 1.5 = 8 seconds, above the
		// 2-second floor. Content that fits leaves the position and tween as they were.
		if(contentWidth > scrollRectWidth)
		{
			rewardsGrid.localPosition = new Vector3(contentWidth/2.0f, 0.0f, 0.0f);
			summaryAutoScrollPositionTween.from = new Vector3(contentWidth/2.0f, -100.0f, 0.0f);
			summaryAutoScrollPositionTween.to = new Vector3(scrollRectWidth - contentWidth/2.0f, -100.0f, 0.0f);
			
			float totalDiff = Mathf.Abs(Mathf.Abs(contentWidth/2.0f) - Mathf.Abs(scrollRectWidth - contentWidth/2.0f));
			summaryAutoScrollPositionTween.duration = Mathf.Max((totalDiff/150.0f) * (scrollSpeed * 2.0f), minimumScrollDuration);
			
			summaryAutoScrollTween.Play();
		}
	}
	
	/// <summary>
	/// Skipped while leaving the battle scene. Otherwise, after any XP gain, it compares the level
	/// at the pre-match XP with the current level, then asks the notice manager to show a rankup
	/// notice.
	/// </summary>
	private void TryShowLevelUpPopup()
	{
		if(isLeavingBattleScene) return;
		
		if(RewardManager.mQuestRewards.XP > 0)
		{
			int preMatchPlayerXp = PlayerInfoScript.Instance.SaveData.PlayerData.PreMatchRankXP;
			XPLevelData preMatchPlayerLevelData = PlayerInfoScript.Instance.SaveData.PlayerData.RankXpLevelDataAt(preMatchPlayerXp);
			PlayerInfoScript.Instance.SaveData.PlayerData.CheckForLevelUp(preMatchPlayerLevelData.mCurrentLevel, PlayerInfoScript.Instance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel);
			GameNoticeManager.ShowNoticeIfSameType(typeof(RankupRewardNoticeNode));
		}
	}
	
	/// <summary>
	/// Builds a PVPRankPoint reward from the delta stored when the tile was populated, so it shows
	/// 0 if PopulateSingleItem never stored one.
	/// </summary>
	public void OnClickPVPNoteriety(GameObject go)
	{
		RewardEntry reward;
		string itemID = "PVPRankPoint";
		int itemCount = firstTimePVPRewardCount;
		reward = new RewardEntry(itemID, null, null, itemCount);
		InventoryModalsScript.ShowReward(reward);
	}
	
	public void OnClickWarScore(GameObject go)
	{
	}
    /// <summary>
    /// Shows the quote tip with the victory line of the group of the wrestler in Players[1];
    /// missing group data leaves the prompt text unchanged.
    /// </summary>
    private void PopulateDefeatQuote()
    {
        CreateSummaryDefeat();
        defeatScript.quoteTip.gameObject.SetActive(true);
        SSGroupData data = DataManager<SSGroupDataManager, SSGroupData>.Instance.GetData(Singleton<WPGame>.Instance.Players[1].Wrestler.Form.GroupID);
        if (data != null)
        {
            defeatScript.quoteTip.Val_Prompt.text = data.dialogueVictory;
        }
    }
}
