/*
 * Holds inspector-assigned references for a victory summary: labels, label arrays, faction logo
 * images, a RectTransform and UITweenController instances, grouped by Header attributes into The
 * Road, VS, Guantlet Bliltz, Faction Feud and Tween Controllers sections. With no methods, the
 * class only stores references; any code that fills the labels or plays the tweens goes through
 * these public fields.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PostMatchSummaryVictory : MonoBehaviour
{
	#region Properties

	// The Road
	[UnityEngine.Header( "The Road" )]

	[SerializeField]
	public LORNETIATextMeshProUGUI roadVictorySpeechBubble;

	/// <summary>
	/// An array, unlike the single labels elsewhere, so The Road section can show several names; it
	/// and roadVictoryTaglines are separate arrays, and nothing here keeps their lengths equal.
	/// </summary>
	[SerializeField]
	public LORNETIATextMeshProUGUI[] roadVictoryNames;

	[SerializeField]
	public LORNETIATextMeshProUGUI[] roadVictoryTaglines;

	// VS
	[UnityEngine.Header( "VS" )]

	[SerializeField]
	public LORNETIATextMeshProUGUI vsVictorySSOppName;

	[SerializeField]
	public LORNETIATextMeshProUGUI vsVictorySSOppNoteriety;

	[SerializeField]
	public LORNETIATextMeshProUGUI vsVictorySSWinStreak;

	[SerializeField]
	public LORNETIATextMeshProUGUI vsVictorySSNoteriety;

	[SerializeField]
	public LORNETIATextMeshProUGUI vsVictorySSFame;

	// Guantlet Bliltz
	[UnityEngine.Header( "Guantlet Bliltz" )]

	[SerializeField]
	public LORNETIATextMeshProUGUI blitzVictoryNextUpName;

	[SerializeField]
	public LORNETIATextMeshProUGUI blitzVictoryNextUpTagline;

	[SerializeField]
	public LORNETIATextMeshProUGUI blitzVictoryNextFightNumber;

	[SerializeField]
	public RectTransform nextBlitzPrizeSpawnPoint;

	// Faction Feud
	[UnityEngine.Header( "Faction Feud" )]

	[SerializeField]
	public LORNETIATextMeshProUGUI feudOppName;

	[SerializeField]
	public Image feudOppFactionLogo;

	[SerializeField]
	public LORNETIATextMeshProUGUI feudOppWarScore;

	[SerializeField]
	public LORNETIATextMeshProUGUI feudAllyName;

	[SerializeField]
	public Image feudAllyFactionLogo;

	[SerializeField]
	public LORNETIATextMeshProUGUI feudAllyWarScore;

	// Tween Controllers - Summaries
	[UnityEngine.Header( "Tween Controllers - Summaries" )]

	[SerializeField]
	public UITweenController summaryRoadShowTween;

	[SerializeField]
	public UITweenController summaryVSOppInfoShowTween;

	/// <summary>
	/// Only the VS and Faction Feud opponent-info groups have a hide tween next to their show
	/// tween; the other show tweens have no hide counterpart in this class.
	/// </summary>
	[SerializeField]
	public UITweenController summaryVSOppInfoHideTween;

	[SerializeField]
	public UITweenController summaryVSNextInfoShowTween;

	[SerializeField]
	public UITweenController summaryBlitzShowTween;

	[SerializeField]
	public UITweenController summaryFeudOppInfoShowTween;

	[SerializeField]
	public UITweenController summaryFeudOppInfoHideTween;

	[SerializeField]
	public UITweenController summaryFeudAllyInfoShowTween;

	#endregion Properties
}
