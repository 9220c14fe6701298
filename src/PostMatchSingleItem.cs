/*
 * Builds the single-item step of the post-match reveal: a command that fills in one reward (a
 * first-time item, a notoriety change or a war score), tweens it on screen, holds it and tweens it
 * off. Awake fills a factory keyed by the controller's flow type, and Create looks that type up,
 * so Create relies on Awake having run. Flow types without an entry get an empty
 * PostMatchRevealCommand. Each reveal pairs a populate call, used as the condition, with its show,
 * wait and hide commands; the populate call returns false when there is nothing to show. With a
 * multiplier, the war-score path also adds rows per scored metric and counts the shown number up
 * to the final score.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Commands;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PostMatchSingleItem : PostMatchReveal {
    [SerializeField]
    private UITweenController singleItemShowTween;

    [SerializeField]
    private UITweenController singleItemHideTween;

    [SerializeField]
    private UITweenController warScoreListShowTween;

    [SerializeField]
    private UITweenController warScoreListHideTween;

    [SerializeField]
    private UITweenController warScoreMultiplierShowTween;

    [SerializeField]
    private AnimationCurve warScoreMutliplierCurve;

    [SerializeField]
    private Color warScoreMutlipliedColor;

    [SerializeField]
    private Transform rewardRoot;

    [SerializeField]
    private LORNETIATextMeshProUGUI rewardBannerTitle;

    [SerializeField]
    private LORNETIATextMeshProUGUI singleItemTitle;

    [SerializeField]
    private LORNETIATextMeshProUGUI warscoreMultiplierText;

    [SerializeField]
    private Sprite warScoreIcon;

    [SerializeField]
    private Sprite notorietyIcon;

    [SerializeField]
    private GameObject warScoreMetricLayoutGroup;

    [SerializeField]
    private GameObject warScoreMetricTileTemplate;

    /// <summary>
    /// Seconds the item is held between the show and hide tweens; the war-score reveal holds it
    /// longer.
    /// </summary>
    [SerializeField]
    private float itemOnScreenDuration = 1f;

    /// <summary>
    /// Maps a post-match flow type to the method that builds its reveal; entries are only added in
    /// Awake.
    /// </summary>
    private Dictionary<Type, Func<PostMatchController_r16, PostMatchRevealCommand>> factory = new Dictionary<Type, Func<PostMatchController_r16, PostMatchRevealCommand>>();

    public override PostMatchRevealCommand Create(PostMatchController_r16 controller) {
        Func<PostMatchController_r16, PostMatchRevealCommand> createReveal;
        // flowType is a Type compared by equality against the keys set in Awake, so a subclass of
        // a registered flow finds no entry and gets the empty command.
        if (factory.TryGetValue(controller.flowType, out createReveal)) {
            return createReveal(controller);
        }
        return new PostMatchRevealCommand();
    }

    private void Awake() {
        // The Road and Fight Card victories share the first-time reward reveal. The Fight Card
        // case is told apart later by comparing flowType, which only changes the banner text.
        factory[typeof(PostMatchTheRoadVictoryFLow)] = CreateFirstTimeRewardReveal;
        factory[typeof(PostMatchVSVictoryFlow)] = CreateNotorietyReveal;
        factory[typeof(PostMatchVSDefeatFlow)] = CreateNotorietyDefeatReveal;
        factory[typeof(PostMatchFightCardVictoryFlow)] = CreateFirstTimeRewardReveal;
        // Faction feud victory and defeat both use the war-score reveal.
        factory[typeof(PostMatchFactionFeudVictoryFlow)] = CreateWarScoreReveal;
        factory[typeof(PostMatchFactionFeudDefeatFlow)] = CreateWarScoreReveal;
    }

    private SerialCommand CreateRevealCommon(PostMatchController_r16 controller) {
        // Runs in order: the show tween, a hold of itemOnScreenDuration, then the hide tween.
        return new SerialCommand(new UITweenCommand(singleItemShowTween), new WaitCommand(itemOnScreenDuration), new UITweenCommand(singleItemHideTween));
    }

    private PostMatchRevealCommand CreateFirstTimeRewardReveal(PostMatchController_r16 controller) {
        PostMatchRevealCommand postMatchRevealCommand = new PostMatchRevealCommand();
        // The lambda defers PopulateSingleItem until the command runs, so the first-time reward is
        // read from the controller at reveal time rather than when the command is built.
        postMatchRevealCommand.Add(new ConditionalCommand(() => PopulateSingleItem(controller.GetFirstTimeReward(), controller.flowType == typeof(PostMatchFightCardVictoryFlow)), CreateRevealCommon(controller)));
        return postMatchRevealCommand;
    }

    private PostMatchRevealCommand CreateNotorietyReveal(PostMatchController_r16 controller) {
        PostMatchRevealCommand postMatchRevealCommand = new PostMatchRevealCommand();
        // Passes true so the banner uses the notoriety-gained text. The defeat variant below
        // passes false and builds the same show, hold and hide sequence inline.
        postMatchRevealCommand.Add(new ConditionalCommand(() => PopulateNotoriety(true, controller.pvpReward), CreateRevealCommon(controller)));
        return postMatchRevealCommand;
    }

    private PostMatchRevealCommand CreateNotorietyDefeatReveal(PostMatchController_r16 controller) {
        PostMatchRevealCommand postMatchRevealCommand = new PostMatchRevealCommand();
        postMatchRevealCommand.Add(new ConditionalCommand(() => PopulateNotoriety(false, controller.pvpReward), new SerialCommand(new UITweenCommand(singleItemShowTween), new WaitCommand(itemOnScreenDuration), new UITweenCommand(singleItemHideTween))));
        return postMatchRevealCommand;
    }

    private PostMatchRevealCommand CreateWarScoreReveal(PostMatchController_r16 controller) {
        PostMatchRevealCommand postMatchRevealCommand = new PostMatchRevealCommand();
        // Set through PopulateWarScore's out parameter when the condition lambda runs.
        bool isWarScoreMultiplied = false;
        // The item and the metric list are shown together and hidden together, as parallel pairs,
        // with the hold between them.
        postMatchRevealCommand.Add(new ConditionalCommand(() => PopulateWarScore(controller.matchWarScore, controller.scoreBreakdown, out isWarScoreMultiplied), new SerialCommand(new ParallelCommand(new UITweenCommand(singleItemShowTween), new UITweenCommand(warScoreListShowTween)), new WaitCommand(isWarScoreMultiplied ? (itemOnScreenDuration + 4f) : (itemOnScreenDuration + 2f)), new ParallelCommand(new UITweenCommand(warScoreListHideTween), new UITweenCommand(singleItemHideTween)))));
        return postMatchRevealCommand;
    }

    /// <summary>
    /// Returns false for a null reward, so nothing is shown. Otherwise it sets the item name and
    /// the banner and spawns an item tile under rewardRoot with its count below it.
    /// </summary>
    private bool PopulateSingleItem(RewardEntry reward, bool isFightCard = false) {
        if (reward == null) {
            return false;
        }
        this.singleItemTitle.text = reward.ItemRewarded.GetItemName();
        if (isFightCard)
        {
            this.rewardBannerTitle.text = LORNETIALocalization.Get("!!FC_REWARD").ToUpper();
        }
        else
        {
            this.rewardBannerTitle.text = LORNETIALocalization.Get("!!PM_SINGLE_ITEM_FIRST_TIME").ToUpper();
        }
        ItemTileScript.CreateItemTile(rewardRoot.transform).Populate(reward, ItemNumberOrientation.Below);
        return true;
    }

    private bool PopulateNotoriety(bool isVictory, WPBattleReward pvpReward) {
        if (pvpReward == null) {
            return false;
        }
        // The shown value is read from ICMultiplayer.lastPVPBattleReward.rankpointdelta; pvpReward
        // is only checked for null.
        int rankDelta = ICMultiplayer.lastPVPBattleReward.rankpointdelta;
        // A zero rank change shows nothing. Negative changes are passed to the tile unchanged.
        if (rankDelta == 0) {
            return false;
        }
        singleItemTitle.text = string.Empty;
        rewardBannerTitle.text = LORNETIALocalization.Get(isVictory ? "!!PM_SINGLE_ITEM_NOTORIETY" : "!!PM_SINGLE_ITEM_NOTORIETY_LOST").ToUpper();
        ItemTileScript.CreateItemTile(rewardRoot).Populate("noteriety", notorietyIcon, rankDelta, ItemNumberOrientation.Overlapping);
        return true;
    }

    /// <summary>
    /// When there is no war score, it returns false and sets isWarScoreMultiplied to false.
    /// Otherwise it adds a row for each scoring entry of the current feud that has a positive
    /// score, then shows the total on the item tile.
    /// </summary>
    private bool PopulateWarScore(int? warScore, Dictionary<string, object> warScoreBreakdown, out bool isWarScoreMultiplied) {
        if (!warScore.HasValue) {
            isWarScoreMultiplied = false;
            return false;
        }
        singleItemTitle.text = string.Empty;
        rewardBannerTitle.text = LORNETIALocalization.Get("!!PM_SINGLE_ITEM_WAR_SCORE").ToUpper();
        FactionFeudData curFactionFeud = FactionFeudManager.Instance.curFactionFeud;
        // The scoring entries for the current feud's scoringID decide which breakdown keys are
        // read and the order in which rows appear.
        List<FactionFeudScoringData> dataForScoringId = DataManager<FactionFeudScoringDataManager, FactionFeudScoringData>.Instance.getDataForScoringId(curFactionFeud.scoringID);
        // Shared across the loop. Each handled entry overwrites it with a positive
        // score_multiplier, so the last positive value read wins; 0 means no multiplier.
        int multiplier = 0;
        foreach (FactionFeudScoringData item in dataForScoringId) {
            int outValue = item.OutValue;
            int score = 0;
            string text = string.Empty;
            // A Parameter value not listed here leaves score at 0 and adds no row.
            switch (item.Parameter) {
                case "FW_Damage":
                    if (warScoreBreakdown.ContainsKey("damage_score")) {
                        int damageScore = TFUtils.LoadInt(warScoreBreakdown, "damage_score");
                        int scoreMultiplier = TFUtils.LoadInt(warScoreBreakdown, "score_multiplier");
                        if (damageScore > 0) {
                            score = damageScore;
                        }
                        if (scoreMultiplier > 0) {
                            multiplier = scoreMultiplier;
                        }
                    }
                    // The header text is filled in with the entry's InValue.
                    text = string.Format(LORNETIALocalization.Get("!!FF_BRAWL_INFO_SCORE_HEADER1"), item.InValue.ToString());
                    break;
                case "FW_DefeatOpponent":
                    if (warScoreBreakdown.ContainsKey("ss_defeat_score")) {
                        int defeatScore = TFUtils.LoadInt(warScoreBreakdown, "ss_defeat_score");
                        int scoreMultiplier = TFUtils.LoadInt(warScoreBreakdown, "score_multiplier");
                        if (defeatScore > 0) {
                            score = defeatScore;
                        }
                        if (scoreMultiplier > 0) {
                            multiplier = scoreMultiplier;
                        }
                    }
                    text = LORNETIALocalization.Get("!!FF_BRAWL_INFO_SCORE_HEADER7");
                    break;
                case "FW_GemMatchBonus":
                    // Only InValue 4 and 5 are handled; any other value adds no row because score
                    // stays 0.
                    switch (item.InValue) {
                        case 4:
                            if (warScoreBreakdown.ContainsKey("match_4_score")) {
                                int match4Score = TFUtils.LoadInt(warScoreBreakdown, "match_4_score");
                                int scoreMultiplier = TFUtils.LoadInt(warScoreBreakdown, "score_multiplier");
                                if (match4Score > 0) {
                                    score = match4Score;
                                }
                                if (scoreMultiplier > 0) {
                                    multiplier = scoreMultiplier;
                                }
                            }
                            text = LORNETIALocalization.Get("!!FF_BRAWL_INFO_SCORE_HEADER5");
                            break;
                        case 5:
                            if (warScoreBreakdown.ContainsKey("match_5_score")) {
                                int match5Score = TFUtils.LoadInt(warScoreBreakdown, "match_5_score");
                                int scoreMultiplier = TFUtils.LoadInt(warScoreBreakdown, "score_multiplier");
                                if (match5Score > 0) {
                                    score = match5Score;
                                }
                                if (scoreMultiplier > 0) {
                                    multiplier = scoreMultiplier;
                                }
                            }
                            text = LORNETIALocalization.Get("!!FF_BRAWL_INFO_SCORE_HEADER6");
                            break;
                    }
                    break;
            }
            // Each row shows the base score and the score times the multiplier. For example,
            // damage_score 120 with score_multiplier 2 gives 120 and 240.
            if (score > 0) {
                GameObject row = warScoreMetricLayoutGroup.transform.InstantiateAsChild(warScoreMetricTileTemplate);
                row.SetActive(true);
                row.GetComponent<WarScoreMetricTileScript>().Populate(text, score, score * multiplier);
            }
        }
        ItemTileScript itemTileScript = ItemTileScript.CreateItemTile(rewardRoot);
        if (multiplier > 0) {
            warscoreMultiplierText.text = LORNETIALocalization.Get("!!FF_POSTMATCH_WARSCORE_MULTIPLIER").Replace("<val1>", multiplier.ToString());
            warScoreMultiplierShowTween.Play();
            // Integer division gives the pre-multiplier value the tile shows first. For example,
            // 250 with multiplier 2 starts at 125, and 251 also starts at 125.
            int startScore = warScore.Value / multiplier;
            itemTileScript.Populate("warscore", warScoreIcon, startScore, ItemNumberOrientation.Overlapping);
            // The coroutine counts the tile's number up from startScore to the full warScore.
            StartCoroutine(MultiplyWarScoreItemText(startScore, warScore.Value));
            isWarScoreMultiplied = true;
        } else {
            itemTileScript.Populate("warscore", warScoreIcon, warScore.Value, ItemNumberOrientation.Overlapping);
            isWarScoreMultiplied = false;
        }
        return true;
    }

    /// <summary>
    /// After a 2 second delay, animates the first ItemTileScript under rewardRoot over one second.
    /// The number reaches endScore at 0.8 s because its factor is pct * 1.25, while the color and
    /// scale run the full second. For example, going from 100 to 200 shows 150 at 0.4 s. If no tile
    /// is found, nothing is animated.
    /// </summary>
    private IEnumerator MultiplyWarScoreItemText(int startScore, int endScore) {
        yield return new WaitForSeconds(2f);
        ItemTileScript script = rewardRoot.GetComponentInChildren<ItemTileScript>();
        if (script != null) {
            float pct = 0f;
            float timePassed = 0f;
            float totalTime = 1f;
            // The loop ends once timePassed reaches totalTime and pct clamps to 1, so the last
            // frame draws endScore, the full multiplied color and a scale of 1.2.
            while (pct < 1f) {
                timePassed += Time.deltaTime;
                pct = Mathf.Clamp01(timePassed / totalTime);
                script.numAmountText.text = Mathf.RoundToInt(Mathf.Lerp(startScore, endScore, Mathf.Clamp01(pct * 1.25f))).ToString();
                script.numAmountText.color = Color.Lerp(Color.white, warScoreMutlipliedColor, pct);
                script.numAmountText.transform.localScale = Vector3.Lerp(Vector3.one, new Vector3(1.2f, 1.2f, 1f), pct);
                yield return null;
            }
        }
        yield return null;
    }
}
