/*
 * Builds the leaderboard pieces for a faction feud: a prize tile, a holder for one faction's
 * ranking values, and a trophy tile that shows a header, an own-rank flag and a grid of prize
 * tiles. Trophy tile Populate only clears the grid and stores the rewards. Update waits one frame
 * before PopulateTiles creates the new tiles, and each tile is filled by a coroutine once it has
 * its PrizeButtonTileScript.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MisaFen;

public class FactionFeudLeaderboardPrizeTileScript : MonoBehaviour
{
	public Image prizeImage;
	public LORNETIATextMeshProUGUI val_prizeAmt;

	/// <summary>
	/// The count shows only for stacks above one: Amount 3 gives "x3", while 1 or less leaves the
	/// label empty.
	/// </summary>
	public void Populate(RewardEntry rewardEntry)
	{		
		rewardEntry.LoadItemTextureToImage(prizeImage);

		if (rewardEntry.Amount > 1)
		{
			val_prizeAmt.text = "x" + rewardEntry.Amount;
		}
		else
		{
			val_prizeAmt.text = string.Empty;
		}
	}

}

public class FactionFeudLeaderboardTierInfo
{
	public string factionName { get; private set; }
	public int memberCount { get; private set; }
	public int memberCountTotal { get; private set; }
	public int factionRank { get; private set; }
	public int factionLevel { get; private set; }
	public int factionWarScore { get; private set; }
	public string factionImageName { get; private set; }


	public void DebugPopulate(string newName, int newCount, int newTotal, int newRank, int newLevel, int newScore)
	{
		factionName = newName;
		memberCount = newCount;
		memberCountTotal = newTotal;
		factionRank = newRank;
		factionLevel = newLevel;
		factionWarScore = newScore;
	}

	/// <summary>
	/// Sets only the name, to fixed text, and memberCount, to a random 1 to 5 because integer Range
	/// excludes its upper bound.
	/// </summary>
	public void Populate()
	{
		factionName = "FACTION NAME";
		memberCount = UnityEngine.Random.Range(1, 6);
	}
}


public class FactionFeudLeaderboardTrophyTileScript : MonoBehaviour
{
	public GameObject TrophyHeader;
	public LORNETIATextMeshProUGUI val_trophyName;
	public GameObject PrizeTileTemplate;
	public GameObject PrizeGridRoot;
	public GameObject[] Spacers;
	public GameObject MyFactionFlagRoot;

	private int populateWaitTicks = 0;
	private bool isPopulating = false;
	private RewardEntry[] rewardArray;

	public void Populate(string trophyName, RewardEntry[] rewardArray, bool isMyRank = false)
	{
		PrizeTileTemplate = UIPrefabs.GetPrefab("frontEnd_prize_button_tile");

		if (string.IsNullOrEmpty(trophyName))
		{
			if (TrophyHeader != null) { TrophyHeader.SetActive(false); }
		}
		else
		{
			if (val_trophyName != null) { val_trophyName.text = trophyName; }
		}

		if (MyFactionFlagRoot != null)
		{
			if (isMyRank)
			{
				MyFactionFlagRoot.SetActive(true);
			}
			else
			{
				MyFactionFlagRoot.SetActive(false);
			}
		}

		// Spacers are deactivated first so the loop below, which destroys only active children,
		// keeps them.
		Spacers[0].SetActive(false);
		Spacers[1].SetActive(false);

		foreach (Transform tileTrans in PrizeGridRoot.transform)
		{
			if (tileTrans.gameObject.activeSelf)
			{
				GameObject.Destroy(tileTrans.gameObject);
			}
		}

		// Only arms the deferred build, so new tiles are created after Destroy has removed the old
		// ones at the end of the frame.
		populateWaitTicks = 0;
		isPopulating = true;
		this.rewardArray = rewardArray;
	}

	/// <summary>
	/// The first frame after Populate moves the counter from 0 to 1, and the next frame builds the
	/// tiles once and clears the flag.
	/// </summary>
	private void Update()
	{
		if (isPopulating)
		{
			if (populateWaitTicks < 1)
			{
				populateWaitTicks++;
			}
			else
			{
				PopulateTiles();
				isPopulating = false;
			}
		}
	}

	public void PopulateTiles()
	{		
		if (rewardArray != null)
		{
			for (int i = 0; i < rewardArray.Length; i++)
			{
				GameObject newTile = UnityExtensions.InstantiateAsChild(PrizeGridRoot, PrizeTileTemplate);
				newTile.SetActive(true);

				StartCoroutine(PopulatePrizeTile(newTile, rewardArray[i]));
			}
		}

		Spacers[0].SetActive(true);
		Spacers[1].SetActive(true);

		//HACK: Spacers mess with the gridlayout
		Spacers[0].transform.SetSiblingIndex(0);
		// Index childCount - 1 places this spacer after every newly added tile.
		Spacers[1].transform.SetSiblingIndex(Spacers[1].transform.parent.childCount - 1);
	}

	/// <summary>
	/// Checks once per frame until the tile has a PrizeButtonTileScript, then hands it the reward.
	/// </summary>
	private IEnumerator PopulatePrizeTile(GameObject tile, RewardEntry rewardEntry)
	{
		while (tile.GetComponent<PrizeButtonTileScript>() == null)
		{
			yield return 0;
		}

		tile.GetComponent<PrizeButtonTileScript>().Populate(rewardEntry);
	}
}
