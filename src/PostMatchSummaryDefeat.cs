/*
 * Holds inspector-assigned references for a defeat summary: text labels, faction logo images, a
 * RectTransform, a PostMatchDefeatTip and UITweenController instances, grouped by Header
 * attributes into The Road, VS, Guantlet Bliltz, Faction Feud, Defeat Tips and Tween Controllers
 * sections. The class has no methods, so it only stores references; whatever fills the labels or
 * plays the tweens reads these public fields, which stay null until assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PostMatchSummaryDefeat : MonoBehaviour
{
	#region Properties

	// The Road
	[UnityEngine.Header( "The Road" )]

	[SerializeField]
	public LORNETIATextMeshProUGUI roadDefeatSpeechBubble;

	[SerializeField]
	public LORNETIATextMeshProUGUI healthPackCounter;

	// VS
	[UnityEngine.Header( "VS" )]

	[SerializeField]
	public LORNETIATextMeshProUGUI vsDefeatOppName;

	[SerializeField]
	public LORNETIATextMeshProUGUI vsDefeatNotorietyLoss;

	[SerializeField]
	public LORNETIATextMeshProUGUI vsDefeatNotoriety;

	// Guantlet Bliltz
	[UnityEngine.Header( "Guantlet Bliltz" )]

	[SerializeField]
	public LORNETIATextMeshProUGUI blitzDefeatRewardName;

	/// <summary>
	/// A RectTransform rather than a label, so it marks a place in the layout, not text to fill.
	/// </summary>
	[SerializeField]
	public RectTransform blitzDefeatRewardSpawnPoint;

	// Faction Feud
	[UnityEngine.Header( "Faction Feud" )]

	[SerializeField]
	public LORNETIATextMeshProUGUI feudDefeatWarScoreDelta;

	[SerializeField]
	public LORNETIATextMeshProUGUI feudDefeatWarScore;

	[SerializeField]
	public LORNETIATextMeshProUGUI feudAllyNameDefeat;

	[SerializeField]
	public Image feudAllyFactionLogoDefeat;

	[SerializeField]
	public LORNETIATextMeshProUGUI feudOppNameDefeat;

	[SerializeField]
	public Image feudOppFactionLogoDefeat;

	[SerializeField]
	public LORNETIATextMeshProUGUI feudOppDefeatWarScore;

	// Defeat Tips
	[UnityEngine.Header( "Defeat Tips" )]

	[SerializeField]
	public PostMatchDefeatTip quoteTip;

	// Tween Controllers - Summaries
	[UnityEngine.Header( "Tween Controllers - Summaries" )]

	[SerializeField]
	public UITweenController defeatRoadShowTween;

	[SerializeField]
	public UITweenController defeatVSShowTween;

	[SerializeField]
	public UITweenController defeatBlitzShowTween;

	[SerializeField]
	public UITweenController defeatFeudShowTween;
    /// <summary>
    /// A second Faction Feud show tween beside defeatFeudShowTween; choosing which one to play
    /// falls to the caller.
    /// </summary>
    [SerializeField]
    public UITweenController defeatFeudShowNoWarScoreTween;

    #endregion Properties
}
