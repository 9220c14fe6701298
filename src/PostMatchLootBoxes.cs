/*
 * Builds the loot-box reveal as a reveal command. It fills the title and box labels, shows the
 * boxes, opens each earned box in turn, marks the first unearned one as stuck, then plays an
 * ending chosen by flow type. A VS victory steps up the win streak and fame, a faction-feud
 * victory counts up the health regained, and any other flow waits and hides. Each animated
 * coroutine is passed together with a method that writes the same final text at once. Until the
 * tutorial is complete the reveal is an empty command.
 */
using System.Collections;
using MisaFen;
using Commands;
using TMPro;
using UnityEngine;


public class PostMatchLootBoxes : PostMatchReveal
{
    [SerializeField] private UITweenController  lootBoxesShowTween;
    [SerializeField] private UITweenController  lootBoxesHideTween;
    [SerializeField] private LootBox[]          LootBoxes;
    [SerializeField] private LORNETIATextMeshProUGUI lootBoxesTitle;

    [Header("Fame")]
    [SerializeField] private LORNETIATextMeshProUGUI winStreakCount;
    [SerializeField] private LORNETIATextMeshProUGUI winStreakBonus;
    [SerializeField] private LORNETIATextMeshProUGUI famePointsTotal;
    [SerializeField] private UITweenController  fameShowTween;
    [SerializeField] private UITweenController  fameHideTween;
    [SerializeField] private LORNETIATextMeshProUGUI healthRegained;
    [SerializeField] private UITweenController healthRegenShowTween;
    [SerializeField] private UITweenController healthRegenHideTween;

    [Header("Health bonus")]
    [SerializeField] private float healthRegainedDuration = 0.5f;

    [Header("Pauses")]
    [SerializeField] private float pauseAfterIntro          = 1f;
    [SerializeField] private float pauseBetweenLootBoxOpen  = 1f;
    [SerializeField] private float pauseBeforeOutro         = 1f;

    private void Start()
    {
        // Blanks the health text so nothing shows until the faction-feud branch writes it.
        healthRegained.text = string.Empty;
    }


    public override PostMatchRevealCommand Create(PostMatchController_r16 controller)
    {
        var command = new PostMatchRevealCommand();

        // An empty command lets the flow pass straight through this reveal.
        if (!Singleton<TutorialController>.Instance.IsFTUEComplete())
            return command;

        // Title and rewards are filled inside a lambda, so they read the reward state when the
        // command runs rather than when it is built.
        command.Add(new ActionCommand(() =>
        {
            PopulateTitle(controller);
            PopulateLootboxRewards(controller);
        }));
        command.Add(new UITweenCommand(lootBoxesShowTween));
        // True marks a skip point, so a skip that starts in the intro stops after this pause.
        command.Add(new WaitCommand(pauseAfterIntro), true);

        for (var index = 0; index < LootBoxes.Length; index++)
        {
            var lootBox = LootBoxes[index];

            // A per-iteration copy is captured because a for-loop variable is shared by all
            // lambdas, which would otherwise all see the final index.
            var index1 = index;
            // Checked when each box's turn comes. Boxes below the loot count open and pause, the
            // box at exactly the loot count plays its stuck tween, and later ones do nothing.
            // Example: a loot count of 2 with three boxes opens boxes 0 and 1 and sticks box 2.
            command.Add(new ConditionalCommand(
                () => index1 < RewardManager.GetLootCount(),
                new SerialCommand(
                    new UITweenCommand(lootBox.openTween),
                    new WaitCommand(pauseBetweenLootBoxOpen)),
                new ConditionalCommand(
                    () => index1 == RewardManager.GetLootCount(),
                    new UITweenCommand(lootBox.stuckTween),
                    new WaitCommand(0))
            ), true);
        }

        // Type equality matches only the exact flow class, not a subclass.
        if (controller.flowType == typeof(PostMatchVSVictoryFlow))
        {
            // Shows the earlier streak first, so the coroutine can then step it to the current
            // value.
            command.Add(new ActionCommand(() => PopulatePrevFame(controller)));
            command.Add(
                new ParallelCommand(
                    new UITweenCommand(fameShowTween),
                    new CoroutineCommand(
                        () => AnimateFameEarned(controller),
                        () => PopulateFameEarned(controller))
                ));

            command.Add(new WaitCommand(pauseBeforeOutro), true);
            command.Add(new ParallelCommand(
                new UITweenCommand(fameHideTween),
                new UITweenCommand(lootBoxesHideTween)), true);

        }
        else if (controller.flowType == typeof(PostMatchFactionFeudVictoryFlow))
        {
            command.Add(new UITweenCommand(healthRegenShowTween));
            // AnimateHealth counts the bonus up, and PopulateHealth writes the final value
            // directly.
            command.Add(new CoroutineCommand(() => AnimateHealth(controller), () => PopulateHealth(controller)));
            command.Add(new WaitCommand(pauseBeforeOutro), true);
            command.Add(new ParallelCommand(
                new UITweenCommand(healthRegenHideTween),
                new UITweenCommand(lootBoxesHideTween)), true);
        }
        else
        {
            // With no skip points here, a skip that reaches these steps carries on to the end of
            // the reveal.
            command.Add(new WaitCommand(pauseBeforeOutro));
            command.Add(new UITweenCommand(lootBoxesHideTween));
        }
        return command;
    }

    /// <summary>
    /// The title depends only on flow type: fame for a VS victory, health bonus for a faction-feud
    /// victory, and loot boxes for any other flow.
    /// </summary>
    private void PopulateTitle(PostMatchController_r16 controller)
    {
        if (controller.flowType == typeof(PostMatchVSVictoryFlow))
        {
            lootBoxesTitle.text = LORNETIALocalization.Get("!!PM_FAME");
            return;
        }
        if (controller.flowType == typeof(PostMatchFactionFeudVictoryFlow))
        {
            lootBoxesTitle.text = LORNETIALocalization.Get("!!PM_HEALTH_BONUS");
            return;
        }

        lootBoxesTitle.text = LORNETIALocalization.Get("!!PM_LOOT_BOXES");

    }

    /// <summary>
    /// Picks the reward list by flow type, then labels boxes up to the shorter of the box array and
    /// the required-gem list.
    /// </summary>
    private void PopulateLootboxRewards(PostMatchController_r16 controller)
    {
        var rewards = new System.Collections.Generic.List<RewardEntry>();
        if (controller.flowType == typeof(PostMatchTheRoadVictoryFLow) ||
            controller.flowType == typeof(PostMatchFightCardVictoryFlow))
        {
            rewards = RewardManager.mQuestRewards.GetLootBoxRewardsOnly();
        }
        else if( controller.flowType == typeof (PostMatchFactionFeudVictoryFlow))
        {
            rewards = new System.Collections.Generic.List<RewardEntry>();
            // Faction-feud rewards are three fixed health packs of one each, one per box.
            for (var index = 0; index < 3; index++)
            {
                rewards.Add(new RewardEntry("HealthPack", 1));
            }
        }
        else
        {
            rewards = RewardManager.mQuestRewards.CurrencyLooted;
        }

        // Required counts act as rising thresholds: box i counts as earned once the destroyed-gem
        // total reaches entry i.
        var gemCount = RewardManager.GetDestroyedLootGemCount();
        for (var index = 0; index < RewardManager.GetListOfRequiredGemCount().Count; index++)
        {
            if (LootBoxes.Length <= index)
                break;

            var lootBox = LootBoxes[index];
            
            var requiredCount = RewardManager.GetListOfRequiredGemCount()[index];
            var requiredCount1 = requiredCount;
            if (requiredCount <= gemCount)
            {
                lootBox.label.text = LORNETIALocalization.Get("!!PM_EARNED");
                
                // An earned box with no reward at its index gets the earned label but no tile.
                if (index < rewards.Count)
                {
                    var itemTileScript = ItemTileScript.CreateItemTile(lootBox.rewardSpawnPoints.transform);
                    itemTileScript.Populate(rewards[index], ItemNumberOrientation.Overlapping);

                    // The reward group is made fully transparent right after its tile is created.
                    lootBox.rewardSpawnPoints.GetComponent<CanvasGroup>().alpha = 0;
                }
            }
            else
            {
                // An unearned box shows progress within its own band, meaning gems past the
                // previous threshold over the band width. Example: thresholds 5, 12 and 20 with 8
                // gems give box 1 "3 / 7" and box 2 "0 / 8", where Max clamps the negative 8 - 12
                // to 0.
                lootBox.label.text = string.Format(
                    "{0} / {1}",
                    Mathf.Max(gemCount - (index != 0 ? RewardManager.GetListOfRequiredGemCount()[index - 1] : 0), 0),
                    (requiredCount1 - (index != 0 ? RewardManager.GetListOfRequiredGemCount()[index - 1] : 0)));
            }
        }
    }

    private void PopulatePrevFame(PostMatchController_r16 controller)
    {
        int preWinStreak = controller.pvpReward.winstreak;

        // The stored streak is lowered by one, but not below zero, to show the value before this
        // match's step.
        if( preWinStreak > 0 )
        {
            preWinStreak--;
        }

        // At or above the configured maximum, the streak shows the localized max label instead of
        // a number.
        int cmax = DataManager<PVPConfigDataManager, DummyData>.Instance.maxWinStreak;
        winStreakCount.text = preWinStreak >= cmax ? LORNETIALocalization.Get("!!PVP_WIN_STREAK_ALT") + ": " + LORNETIALocalization.Get("!!MAX") : LORNETIALocalization.Get("!!PVP_WIN_STREAK_ALT") + ": " + preWinStreak.ToString();
        winStreakBonus.text = string.Empty;
        famePointsTotal.text = string.Empty;
    }


    /// <summary>
    /// Shows the streak, then the bonus, then counts the fame total up over about one second, with
    /// fixed waits between the steps.
    /// </summary>
    private IEnumerator AnimateFameEarned(PostMatchController_r16 controller)
    {
        int winstreak = controller.VSWinStreak;
        int maxwinstreak = controller.VSMaxWinStreak;
        int winbonus = controller.VSWinStreakBonus;
        int famesubtotal = controller.pvpReward.famepointdelta;

        int famesubtotalShown = 0;

        float duration = 1.0f;
        // Speed is in fame per second. Each frame's step is rounded up, so every frame adds at
        // least one until the total is reached. Example: 120 fame at 60 fps gives ceil(2) = 2 per
        // frame, about one second in all. With zero or negative fame the loop never runs and the
        // total text stays as it was.
        float speed = famesubtotal / duration;

        yield return new WaitForSeconds(0.5f);

        winStreakCount.text = winstreak >= maxwinstreak ? LORNETIALocalization.Get("!!PVP_WIN_STREAK_ALT")+": "+LORNETIALocalization.Get("!!MAX") : LORNETIALocalization.Get("!!PVP_WIN_STREAK_ALT") + ": " + winstreak.ToString();

        yield return new WaitForSeconds(0.25f);

        // A non-victory shows a zero bonus whatever bonus the controller holds.
        winStreakBonus.text = !controller.isVictory ? "0" : winbonus.ToString();
        
        yield return new WaitForSeconds(0.5f);

        while (famesubtotalShown < famesubtotal)
        {
            int step = Mathf.CeilToInt(Time.deltaTime * speed);

            famesubtotalShown = Mathf.Min(famesubtotalShown + step, famesubtotal);

            famePointsTotal.text = famesubtotalShown.ToString();

            yield return null;
        }
        
        yield return new WaitForSeconds(0.5f);
    }


    /// <summary>
    /// Writes the same final texts the coroutine ends on, with no waits.
    /// </summary>
    private void PopulateFameEarned(PostMatchController_r16 controller)
    {
        int winstreak = controller.VSWinStreak;
        int maxwinstreak = controller.VSMaxWinStreak;
        int winbonus = controller.VSWinStreakBonus;
        int famesubtotal = controller.pvpReward.famepointdelta;

        winStreakCount.text = winstreak >= maxwinstreak ? LORNETIALocalization.Get("!!PVP_WIN_STREAK_ALT") + ": " + LORNETIALocalization.Get("!!MAX") : LORNETIALocalization.Get("!!PVP_WIN_STREAK_ALT") + ": " + winstreak.ToString();
        winStreakBonus.text = !controller.isVictory ? "0" : winbonus.ToString();
        famePointsTotal.text = famesubtotal.ToString();
    }

    private IEnumerator AnimateHealth(PostMatchController_r16 controller)
    {
        var totalLootHealBonus = GetTotalHootHealBonus();

        if (totalLootHealBonus > 0)
        {
            // A float accumulator is floored only for display, so small per-frame gains still add
            // up. Example: a bonus of 30 over 0.5 s is 60 per second, about 1 per frame at 60 fps.
            var speed = totalLootHealBonus / healthRegainedDuration;
            float health = 0.0f;

            while (health < totalLootHealBonus)
            {
                health = Mathf.Min(health + Time.deltaTime * speed, totalLootHealBonus);

                healthRegained.text = string.Format("+{0}%", Mathf.Floor(health));

                yield return null;
            }
        }
        else
        {
            // With no bonus it still waits the full duration, so the reveal takes the same time
            // either way.
            healthRegained.text = "+0%";

            yield return new WaitForSeconds(healthRegainedDuration);
        }
    }

    private void PopulateHealth(PostMatchController_r16 controller)
    {
        var totalLootHealBonus = GetTotalHootHealBonus();

        if (totalLootHealBonus > 0)
            healthRegained.text = string.Format("+{0}%", totalLootHealBonus);
        else
            healthRegained.text = "+0%";
    }


    /// <summary>
    /// Sums the heal-bonus table's entries for the first loot-count boxes, and returns 0 when the
    /// loot count is zero.
    /// </summary>
    int GetTotalHootHealBonus()
    {
        var numLoot = RewardManager.GetLootCount();
        int result = 0;

        for( int i = 0; i < numLoot; i++ )
        {
            result += MiscParams.LootBoxHealBonus[i];
        }
        return result;
    }


    /// <summary>
    /// Serializable so each box's tweens, label and reward anchor can be set in the inspector as
    /// array entries.
    /// </summary>
    [System.Serializable]
    public class LootBox
    {
        public UITweenController openTween;
        public UITweenController stuckTween;
        public LORNETIATextMeshProUGUI label;
        public RectTransform rewardSpawnPoints;
    }
}
