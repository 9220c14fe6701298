/*
 * Builds the XP stage of the post-match reveal as a command sequence: fill the labels with the
 * pre-match level, show the bar, animate it from PreMatchRankXP to RankXP with looping sound, play
 * a level-up tween if the level changed, then hide the bar. All steps read shared state from
 * RewardManager.mQuestRewards and the saved player data instead of fields of their own, so those
 * values must be final before the sequence runs. Each animation is paired with a method that
 * writes its end state at once.
 */
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PostMatchXP : PostMatchReveal {
	public AudioClip XPSound;
	public AudioClip XPLightSound;

	[SerializeField]
	private Image xpBar;

	[SerializeField]
	private LORNETIATextMeshProUGUI xpCount;

	[SerializeField]
	private LORNETIATextMeshProUGUI xpGained;

	[SerializeField]
	private LORNETIATextMeshProUGUI level;

	[SerializeField]
	private Sprite xpIcon;

	[SerializeField]
	private Transform xpIconRoot;

	[SerializeField, Space]
	private UITweenController xpBarShow;

	[SerializeField]
	private UITweenController xpBarHide;

	[SerializeField]
	private UITweenController xpBarTicking;

	[SerializeField]
	private UITweenController levelUp;

	[SerializeField, Space]
	private float pauseAfterIntro = 1.0f;

	[SerializeField]
	private float pauseBeforeLevelUp = 1.0f;

	[SerializeField]
	private float pauseBeforeOutro = 1.0f;

	public override PostMatchRevealCommand Create(PostMatchController_r16 controller) {
		var seq = new PostMatchRevealCommand();

		// The whole stage is skipped when the quest reward gives no XP; this gate also keeps the
		// bar speed in AnimateXPBar above zero.
		seq.Add(new Commands.ConditionalCommand(() => RewardManager.mQuestRewards.XP > 0, new Commands.SerialCommand(
			new Commands.ActionCommand(Populate),
			new Commands.UITweenCommand(xpBarShow),
			new Commands.WaitCommand(this.pauseAfterIntro),
			new Commands.ParallelCommand(
				new Commands.UITweenCommand(this.xpBarTicking),
				new Commands.CoroutineCommand(this.AnimateXPBar, this.PopulateXPBar)
			),
			new Commands.ConditionalCommand(this.CheckForLevelUp, new Commands.ParallelCommand(this.pauseBeforeLevelUp,
				new Commands.UITweenCommand(this.levelUp),
				new Commands.CoroutineCommand(this.AnimateLevelUp, this.PopulateLevelUp))),
			new Commands.WaitCommand(this.pauseBeforeOutro),
			new Commands.UITweenCommand(this.xpBarHide)
		)));

		return seq;
	}

	/// <summary>
	/// Looks up level data for PreMatchRankXP, the starting point shared by the intro display and
	/// the level-up check.
	/// </summary>
	private XPLevelData PrevLevelData() {
		int xpEarned = RewardManager.mQuestRewards.XP;
		int prevXP = PlayerInfoScript.Instance.SaveData.PlayerData.PreMatchRankXP;
		XPLevelData prevLevelData = PlayerInfoScript.Instance.SaveData.PlayerData.RankXpLevelDataAt(prevXP);

		return prevLevelData;
	}

	private void Populate() {
		XPLevelData prevLevelData = PrevLevelData();

		// Populate prev level data in UI
		prevLevelData.PopulateUI(false, level, xpCount, null, xpBar);
			
		// Reset increment amount to delta for animation
		xpGained.text = string.Format("+{0}", RewardManager.mQuestRewards.XP);

		if (xpIconRoot != null) {
			ItemTileScript xpTile = ItemTileScript.CreateItemTile(xpIconRoot);
			xpTile.Populate("xp", xpIcon, RewardManager.mQuestRewards.XP, ItemNumberOrientation.Overlapping);
		}
	}

	/// <summary>
	/// A level-up happened when the level at PreMatchRankXP differs from the level of the current
	/// saved XP; e.g. pre-match level 4 and current level 5 runs the level-up branch.
	/// </summary>
	private bool CheckForLevelUp() {
		XPLevelData prevLevelData = PrevLevelData();
		return prevLevelData.mCurrentLevel != PlayerInfoScript.Instance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel;
	}

	private IEnumerator AnimateXPBar() {
		yield return new WaitForSeconds(0.2f);

		Singleton<MisaFen.LORNETIASoundPlayer>.Instance.PlayOneShot(this.XPLightSound);
		Singleton<MisaFen.LORNETIASoundPlayer>.Instance.PlayLoopSound(this.XPSound);

		float duration = 1f;

		int deltaXP = RewardManager.mQuestRewards.XP;
		int currXP = PlayerInfoScript.Instance.SaveData.PlayerData.RankXP;
		int prevXP = PlayerInfoScript.Instance.SaveData.PlayerData.PreMatchRankXP;

		// The bar moves at deltaXP per second, so it fills in about one second: with 50 XP gained,
		// speed is 50, and at 60 frames per second each step adds about 0.83 XP, reaching currXP
		// after roughly 60 frames.
		float speed = deltaXP / duration;

		float animXP = prevXP;
		float animDeltaXP = deltaXP;

		while (animXP < currXP) {
			float step = Time.deltaTime * speed;

			animXP = Mathf.Min(animXP + step, currXP);
			animDeltaXP = Mathf.Max(animDeltaXP - step, 0);

			// Level data is recomputed from the rounded-down running XP each frame, so the level
			// label and bar follow any level boundary the running value crosses.
			XPLevelData animLevelData = PlayerInfoScript.Instance.SaveData.PlayerData.RankXpLevelDataAt(Mathf.FloorToInt(animXP));

			animLevelData.PopulateUI(false, level, xpCount, null, xpBar);

			yield return null;
		}

		Singleton<MisaFen.LORNETIASoundPlayer>.Instance.StopLoopSound(this.XPSound);
	}

	/// <summary>
	/// Paired with AnimateXPBar in the CoroutineCommand; it writes the final RankXP state and stops
	/// the loop sound directly, the same end state the animation reaches.
	/// </summary>
	private void PopulateXPBar() {
		int currXP = PlayerInfoScript.Instance.SaveData.PlayerData.RankXP;
		XPLevelData levelData = PlayerInfoScript.Instance.SaveData.PlayerData.RankXpLevelDataAt(Mathf.FloorToInt(currXP));
		levelData.PopulateUI(false, level, xpCount, null, xpBar);

		Singleton<MisaFen.LORNETIASoundPlayer>.Instance.StopLoopSound(this.XPSound);
	}

	private IEnumerator AnimateLevelUp() {
		// Delay the animation a bit to allow level up animation to start later
		yield return new WaitForSeconds(0.5f);

		level.text = PlayerInfoScript.Instance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel.ToString();
	}

	/// <summary>
	/// Immediate counterpart of AnimateLevelUp, paired with it in the CoroutineCommand.
	/// </summary>
	private void PopulateLevelUp() {
		level.text = PlayerInfoScript.Instance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel.ToString();
	}
}
