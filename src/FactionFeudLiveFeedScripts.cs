/*
 * Plays a looping feed of battle results. AddToLiveFeed appends an entry to a private list and, on
 * its first call, starts LiveFeedCo. That single coroutine then shows the entries in order and
 * wraps back to the first, and since entries stay in the list the feed keeps replaying them. Each
 * showing resets the tile, loads both portraits and names, plays the show tween, runs a victory or
 * defeat ticker sequence, then hides the tile.
 */
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FactionFeudLiveFeedTileScript : MonoBehaviour
{
	public Image AllyPortraitImg;
	public Image OppPortraitImg;
	public LORNETIATextMeshProUGUI val_AllyName;
	public LORNETIATextMeshProUGUI val_OppName;
	public LORNETIATextMeshProUGUI val_WarScorePlus;

	[Header("Ticker Box Roots")]
	public GameObject TickerVictoryRoot;
	public GameObject TickerDefeatRoot;
	public GameObject TickerScoreRoot;

	[Header("Tweens")]
	public UITweenController ResetTween;
	public UITweenController ShowTween;
	public UITweenController HideTween;
	public UITweenController AllyDefeatedTween;
	public UITweenController OppDefeatedTween;
	public UITweenController TickerShowTween;
	public UITweenController TickerHideTween;

	private Coroutine liveFeedCo;

	private List<LiveFeedData> LiveFeedDataList = new List<LiveFeedData>();
	/// <summary>
	/// Starts at -1 so the first pass of LiveFeedCo advances it to 0.
	/// </summary>
	private int curLiveFeedIndex = -1;

	// Start is called before the first frame update
	void Start()
    {
		ResetTween.Play();
	}

    // Update is called once per frame
    void Update()
    {
        
    }

	public void AddToLiveFeed(string allyName, string oppName, string allyPortraitPath, string oppPortraitPath, bool isAllyWinner, int warScorePlus)
	{
		LiveFeedData newLiveFeedData = new LiveFeedData();

		newLiveFeedData.allyName = allyName;
		newLiveFeedData.oppName = oppName;

		newLiveFeedData.allyPortraitPath = allyPortraitPath;
		newLiveFeedData.oppPortraitPath = oppPortraitPath;

		newLiveFeedData.isAllyWinner = isAllyWinner;
		newLiveFeedData.warScorePlus = warScorePlus;

		LiveFeedDataList.Add(newLiveFeedData);

		// liveFeedCo is never cleared in this class, so later calls only append, and the running
		// coroutine picks up the new entries.
		if (liveFeedCo == null)
		{
			liveFeedCo = StartCoroutine(LiveFeedCo());
		}
	}

	private IEnumerator LiveFeedCo()
	{
		while (true)
		{
			// With 3 entries the index runs 0, 1, 2, then 2 + 1 is not below 3, so it wraps to 0;
			// entries added mid-cycle are reached before the wrap.
			if (curLiveFeedIndex + 1 < LiveFeedDataList.Count)
			{
				curLiveFeedIndex++;
			}
			else
			{
				curLiveFeedIndex = 0;
			}

			if (LiveFeedDataList.Count > 0)
			{
				ResetTween.Play();
				yield return new WaitForSeconds(0.1f);

				LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(LiveFeedDataList[curLiveFeedIndex].allyPortraitPath, AllyPortraitImg);
				LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(LiveFeedDataList[curLiveFeedIndex].oppPortraitPath, OppPortraitImg);

				val_AllyName.text = LiveFeedDataList[curLiveFeedIndex].allyName;
				val_OppName.text = LiveFeedDataList[curLiveFeedIndex].oppName;
				val_WarScorePlus.text = LiveFeedDataList[curLiveFeedIndex].warScorePlus.ToString();

				// Both portraits are set to plain white before each showing.
				AllyPortraitImg.color = Color.white;
				OppPortraitImg.color = Color.white;

				ShowTween.Play();
				yield return new WaitForSeconds(2.0f);

				TickerVictoryRoot.SetActive(false);
				TickerDefeatRoot.SetActive(false);
				TickerScoreRoot.SetActive(false);

				// On an ally win the opponent's defeat tween plays, then the victory ticker and
				// the score ticker each stay up for 2 s. Either branch takes 10.5 s per entry: 0.1
				// + 2 + 1 + 2 + 2 + 2 + 1 + 0.4 here, 0.1 + 2 + 1 + 6 + 1 + 0.4 below.
				if (LiveFeedDataList[curLiveFeedIndex].isAllyWinner)
				{
					OppDefeatedTween.Play();
					TickerVictoryRoot.SetActive(true);
					yield return new WaitForSeconds(1.0f);

					TickerShowTween.Play();
					yield return new WaitForSeconds(2.0f);

					TickerHideTween.Play();
					yield return new WaitForSeconds(2.0f);
					TickerVictoryRoot.SetActive(false);
					TickerScoreRoot.SetActive(true);

					TickerShowTween.Play();
					yield return new WaitForSeconds(2.0f);
					TickerHideTween.Play();
				}
				else
				{

					// On an ally loss the defeat ticker stays up for 6 s, and no score ticker is
					// shown.
					AllyDefeatedTween.Play();
					TickerDefeatRoot.SetActive(true);
					yield return new WaitForSeconds(1.0f);

					TickerShowTween.Play();
					yield return new WaitForSeconds(6.0f);

					TickerHideTween.Play();
				}
				yield return new WaitForSeconds(1.0f);

				HideTween.Play();
				yield return new WaitForSeconds(0.4f);
			}
			else
			{
				break;
			}
		}
	}
}

/// <summary>
/// Holds one queued result for the feed as plain fields filled by AddToLiveFeed.
/// </summary>
public class LiveFeedData : MonoBehaviour
{
	public string allyName;
	public string oppName;
	public string allyPortraitPath;
	public string oppPortraitPath;
	public bool isAllyWinner;
	public int warScorePlus;
}
