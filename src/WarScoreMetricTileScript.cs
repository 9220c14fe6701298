/*
 * Shows one localized metric label with its score, then counts the number up to a multiplied
 * score. Populate stores both values; Update starts the coroutine once a positive multiplied score
 * exists, and the coroutine plays a tween and marks itself complete.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using MisaFen;

public class WarScoreMetricTileScript : MonoBehaviour
{
	public LORNETIATextMeshProUGUI scoringMetric;
	public LORNETIATextMeshProUGUI val_scoringMetricScore;
	public UITweenController multiplyCompleteTween;
	private int startScore;
	private int endScore;
	private bool isSequenceComplete;

	Coroutine multiplyCo;

	public void Populate (string metricName, int score, int multipliedScore = 0)
	{
		scoringMetric.text = LORNETIALocalization.Get (metricName) + ":";
		val_scoringMetricScore.text = score.ToString ();
		startScore = score;
		// Left at the default 0, Update never starts the animation.
		endScore = multipliedScore;
	}

	public void StartMultiplySequence ()
	{
		multiplyCo = StartCoroutine (MultiplySequence ());
	}

	public IEnumerator MultiplySequence ()
	{
		yield return new WaitForSeconds (1.0f);

		float pct = 0;
		float timePassed = 0;
		float totalTime = 0.5f;

		while (pct < 1) {
			timePassed += Time.deltaTime;
			// Clamping lets the last frame show exactly endScore and ends the loop.
			pct = Mathf.Clamp01 (timePassed / totalTime);

			val_scoringMetricScore.text = Mathf.RoundToInt (Mathf.Lerp (startScore, endScore, pct)).ToString ();
			yield return null;
		}

		multiplyCompleteTween.Play ();
		isSequenceComplete = true;
		yield return null;
	}

	void Update ()
	{
		// Checking multiplyCo stops a new coroutine starting every frame while one runs.
		if (endScore > 0 && multiplyCo == null && !isSequenceComplete) {
			StartMultiplySequence ();
		}
	}
}
