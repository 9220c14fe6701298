/*
 * A UI tile for one milestone on a reward ladder: it shows the points needed, previews of each
 * reward item, and overlays for the current, next, claimable and claimed states. One Populate
 * overload handles fame milestones tied to a mail message; the other handles RBE event milestones
 * tied to the player's event score. Each overload fills the reward previews and then calls its
 * refresh method, which works out the state flags, sets the groups and title, and sets a flag so
 * Update snaps the claim tween on the next frame. OnClaimClick sends the claim through the mail
 * server op or the RBE user. The callbacks play the claim tween and raise onClaimed; the mail
 * callback also credits the rewards and re-fetches tournaments.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using TMPro;

public class PVPMilestoneRewardTileScript : MonoBehaviour
{
	public LORNETIATextMeshProUGUI FamePoint;
	public LORNETIATextMeshProUGUI AwardTitle;

	public Color NextTitleColor;
	public Color OtherTitleColor;

	public GameObject MainBG;
	public GameObject MainBGTint;
	public GameObject HighlightedBG;

	public GameObject FameIcon;
	public GameObject RBEIcon;

	public PVPMilestoneEntry MilestoneEntry;

	public RBEEventData rbeMilestone;
	public RBEMilestoneEntry rbeMilestoneEntry;

	public GameObject CurrentGroup; // "YOU ARE HERE"

	public GameObject ClaimGroup; // "Claim your reward!"
	public GameObject MilestoneGroup; // "At X, you earned..."
	public GameObject[] ClaimedGroup; // "You've earned this reward!"

	public GameObject RewardSpawnRoot;

	public GameObject PosterTilePrefab;
	public GameObject TokenTilePrefab;
	public GameObject BadgeTilePrefab;
	public GameObject CurrencyTilePrefab;
	public GameObject AwardTilePrefab;

	public UITweenController ClaimTween;

	// callback 
	public event Action<PVPMilestoneRewardTileScript> onClaimed;

	protected bool mIsFocused;
	protected bool mIsNext;
	/// <summary>
	/// Starts true and is overwritten by the fame Populate; RefreshOverlayRBE recomputes it from
	/// the next claimable milestone, replacing any value set through SetAllowClaim.
	/// </summary>
	private bool mAllowClaim = true;
	protected int mIndex;
	public int index { get { return mIndex; } }
	protected MailData mMailData;
	public MailData mailData { get { return mMailData; } }

	void Awake()
	{
		if (AwardTilePrefab)
		{
			// Its presence later selects the pooled branch in the fame Populate, though pooled
			// tiles are instantiated from the "all_item_tile" prefab.
			AwardTilePrefab = LORNETIAPrefabManager.Instance.FixPrefab(AwardTilePrefab, false) as GameObject;
		}
	}
	
	/// <summary>
	/// Pool of preview tiles shared by both Populate overloads; it grows but never shrinks, and
	/// extra slots are hidden instead of destroyed.
	/// </summary>
	ItemTileScript[] mAwardTokens;
	Color mLeagueColor;

	bool mIsClaimed;

	bool mClaimAnimating;
	/// <summary>
	/// Set by both refresh methods and consumed once by Update on the next frame, so the tween is
	/// snapped after the tile's state has been applied.
	/// </summary>
	bool resetClaimTween;
	
	void Update()
	{
		if (resetClaimTween)
		{
			resetClaimTween = false;
			// While the claim animation plays, neither branch runs, so the tween finishes;
			// otherwise it jumps to its end when claimed or back to its start when not.
			if (mIsClaimed && !mClaimAnimating)
			{
				ClaimTween.ForceEnd();
			}
			else if (!mIsClaimed && !mClaimAnimating)
			{
				ClaimTween.ResetToBeginning();
			}
		}
	}
		
	public void Populate(PVPMilestoneEntry milestoneEntry, MailData mailData, Color leagueColor, int index, bool isFocus, bool isNext, bool allowClaim)
	{
		MilestoneEntry = milestoneEntry;
		mMailData = mailData;
		mAllowClaim = allowClaim;

		mIndex = index;

		FamePoint.text = MilestoneEntry.FamePointRequired.ToString();
		FameIcon.SetActive(true);
		RBEIcon.SetActive(false);

		if (AwardTilePrefab)
		{
			if (mAwardTokens == null)
			{
				// Example: three rewards make an array of 3; a later call with five resizes it to
				// 5, and slots 3 and 4 are null, so they get new tiles; a later call with two
				// hides slots 2 to 4.
				mAwardTokens = new ItemTileScript[MilestoneEntry.RewardEntries.Count];
			}
			else if (mAwardTokens.Length < MilestoneEntry.RewardEntries.Count)
			{
				Array.Resize(ref mAwardTokens, MilestoneEntry.RewardEntries.Count);
			}

			for (int i = 0; i < MilestoneEntry.RewardEntries.Count; ++i)
			{
				if (mAwardTokens[i] == null)
				{
					GameObject tileObj = RewardSpawnRoot.gameObject.InstantiateAsChild(UIPrefabs.GetPrefab("all_item_tile"));
					// Each new tile goes to the first sibling slot, so later-created tiles sit
					// before earlier ones in the hierarchy.
					tileObj.transform.SetSiblingIndex(0);
					mAwardTokens[i] = tileObj.GetComponent<ItemTileScript>();
				}
				else
				{
					mAwardTokens[i].gameObject.SetActive(true);
				}

				mAwardTokens[i].Populate(
					milestoneEntry.RewardEntries[i],
					ItemNumberOrientation.Overlapping,
					-1,
					null,
					null,
					false); // PLEASE NOTE: These previews do NOT allow for viewing details on click.
			}

			for (int i = MilestoneEntry.RewardEntries.Count; i < mAwardTokens.Length; ++i)
			{
				if (mAwardTokens[i])
				{
					mAwardTokens[i].gameObject.SetActive(false);
				}
			}
		}
		else
		{
			// Clean up any existing tiles.
			RewardSpawnRoot.transform.DestroyAllChildren();

			// Instantiate a new tile for each reward entry.
			foreach (RewardEntry entry in MilestoneEntry.RewardEntries)
			{
				// Without the pool, every call destroys and rebuilds all previews; since each tile
				// is moved to index 0, they end up in reverse entry order.
				GameObject tileObj = RewardSpawnRoot.gameObject.InstantiateAsChild(UIPrefabs.GetPrefab("all_item_tile"));
				tileObj.transform.SetSiblingIndex(0);

				ItemTileScript itemTile = tileObj.GetComponent<ItemTileScript>();
				if (itemTile)
				{
					itemTile.Populate(
						entry,
						ItemNumberOrientation.Overlapping,
						-1,
						null,
						null,
						false); // PLEASE NOTE: These previews do NOT allow for viewing details on click.
				}
			}
		}
        
        // Tints every other row: indices 0, 2, 4 get the tint and 1, 3, 5 do not.
        MainBGTint.SetActive(index % 2 == 0);

		RefreshOverlay(isFocus, isNext);
	}

	public void Populate(RBEEventData eventData, RBERewardTileCell cell,RBESegmentEntry seg, Color leagueColor, int index, bool isFocus)
	{
		// A null MilestoneEntry marks the tile as RBE, which steers OnClaimClick into its RBE
		// branch.
		MilestoneEntry = null;

		rbeMilestone = eventData;
		mLeagueColor = leagueColor;

		mIndex = index;
		// The cast throws InvalidCastException if the cell's BoardEntry is not an
		// RBEMilestoneEntry.
		rbeMilestoneEntry = (RBEMilestoneEntry)cell.BoardEntry;

		FamePoint.text = rbeMilestoneEntry.MilestonePoint.ToString();
		FameIcon.SetActive(false);
		RBEIcon.SetActive(true);


		if (mAwardTokens == null)
		{
			mAwardTokens = new ItemTileScript[rbeMilestoneEntry.RewardEntries.Count];
		}
		else if (mAwardTokens.Length < rbeMilestoneEntry.RewardEntries.Count)
		{
			Array.Resize(ref mAwardTokens, rbeMilestoneEntry.RewardEntries.Count);
		}

		for (int i = 0; i < rbeMilestoneEntry.RewardEntries.Count; ++i)
		{
			if (mAwardTokens[i] == null)
			{
				GameObject tileObj = RewardSpawnRoot.gameObject.InstantiateAsChild(UIPrefabs.GetPrefab("all_item_tile"));
				tileObj.transform.SetSiblingIndex(0);
				mAwardTokens[i] = tileObj.GetComponent<ItemTileScript>();
			}
			else
			{
				mAwardTokens[i].gameObject.SetActive(true);
			}

			// Guards against a tile object that has no ItemTileScript component.
			if (mAwardTokens[i])
			{
				mAwardTokens[i].Populate(
					rbeMilestoneEntry.RewardEntries[i],
					ItemNumberOrientation.Overlapping,
					-1,
					null,
					null,
					false); // PLEASE NOTE: These previews do NOT allow for viewing details on click.
			}
		}

		for (int i = rbeMilestoneEntry.RewardEntries.Count; i < mAwardTokens.Length; ++i)
		{
			if (mAwardTokens[i])
			{
				mAwardTokens[i].gameObject.SetActive(false);
			}
		}


		MainBGTint.SetActive(index % 2 == 0);
		RefreshOverlayRBE(isFocus, seg);
	}

	public void SetAllowClaim(bool allowClaim)
	{
		mAllowClaim = allowClaim;
	}

	public void RefreshOverlay(bool isFocus, bool isNext)
	{
		// Are we currently focused or have we the next reward?
		mIsFocused = isFocus;
		mIsNext = isNext;

		// Do we have points to claim this (and haven't claimed it)?
		mIsClaimed =
			(mMailData == null || mMailData.IsClaimed) && // the message doesn't exist or has been claimed
					!(MilestoneEntry.FamePointRequired > ICMultiplayer.lastTournamentPlayerData.fame); // and you don't have enough points to collect it

		// Claimed means the mail is absent or claimed and the player's fame has reached the
		// requirement. Example: no mail, fame 120, requirement 100 gives true; unclaimed mail
		// gives false whatever the fame. MilestoneEntry must be set.
		if (CurrentGroup) { CurrentGroup.SetActive(mIsFocused); }
		foreach (GameObject go in ClaimedGroup)
			if(go != null)
				go.SetActive(mIsClaimed);

		// The claim button only appears when claiming is allowed and an unclaimed mail exists for
		// this milestone.
		if (ClaimGroup) { ClaimGroup.SetActive(mAllowClaim && mMailData != null && !mMailData.IsClaimed); }

		// The title hides when the tile is claimed or the claim button is showing; this reads
		// ClaimGroup, so it must be assigned.
		if (AwardTitle) { AwardTitle.gameObject.SetActive(!mIsClaimed && !ClaimGroup.activeSelf); }

		// Resets both backgrounds before the focus branch, so a tile that loses focus drops the
		// highlighted background.
		MainBG.SetActive(true);
		HighlightedBG.SetActive(false);

		if (AwardTitle)
		{
			if (mIsFocused)
			{
				AwardTitle.text = LORNETIALocalization.Get("!!PVP_CURRENT_AWARD");
				AwardTitle.color = Color.white;

				MainBG.SetActive(false);
				HighlightedBG.SetActive(true);
			}
			else if (mIsNext)
			{
				AwardTitle.text = LORNETIALocalization.Get("!!PVP_NEXT_AWARD");
				AwardTitle.color = NextTitleColor;
			}
			else
			{
				// The index is zero-based, so index 2 shows the award label followed by " 3".
				AwardTitle.text = LORNETIALocalization.Get("!!PVP_AWARD") + " " + (mIndex + 1).ToString();
				AwardTitle.color = OtherTitleColor;
			}
		}

		resetClaimTween = true;
	}

	public void RefreshOverlayRBE(bool isFocus, RBESegmentEntry seg)
	{
		// Are we currently focused or have we the next reward?
		mIsFocused = isFocus;

		// Do we have points to claim this (and haven't claimed it)?
		RBEUser user = Singleton<RBEManager>.Instance.GetRBEUser(rbeMilestone.ID);
		int score =0;
		if (user != null) 
		{
			score = user.Score;
		}
		// The target is the first unclaimed milestone the user has reached; failing that, it is
		// the segment's next milestone above the current score.
		RBEMilestoneEntry nextClaimable = user == null? null : user.GetNextClaimable();
		RBEMilestoneEntry targetMilestone = nextClaimable != null?nextClaimable: seg.MilestoneReward.GetNextMilestoneEntry(score);

		mAllowClaim = false;
		// Claim is allowed only on the tile whose point value matches the next claimable
		// milestone.
		if (nextClaimable != null && nextClaimable.MilestonePoint == rbeMilestoneEntry.MilestonePoint) {
			mAllowClaim = true;
		}
		// Example: with a target of 500, a tile at 300 is claimed, a tile at 500 that is claimable
		// is not, and a tile at 700 is not. With no target, every non-claimable tile counts as
		// claimed.
		mIsClaimed = ((targetMilestone == null || rbeMilestoneEntry.MilestonePoint < targetMilestone.MilestonePoint) && !mAllowClaim);

		if (targetMilestone != null && rbeMilestoneEntry != null) {
			// Next is matched by milestone index, unlike the claim check, which compares point
			// values.
			mIsNext = (rbeMilestoneEntry.MilestoneIndex == targetMilestone.MilestoneIndex);
		} else {
			mIsNext = false;
		}

		if (CurrentGroup) { CurrentGroup.SetActive(mIsFocused); }
		foreach (GameObject go in ClaimedGroup)
			if(go != null)
				go.SetActive(mIsClaimed);


		if (ClaimGroup) { ClaimGroup.SetActive(mAllowClaim); }

		if (AwardTitle) { AwardTitle.gameObject.SetActive(!mIsClaimed && !ClaimGroup.activeSelf); }

		if (AwardTitle)
		{
			if (mIsFocused)
			{
				AwardTitle.text = LORNETIALocalization.Get("!!PVP_CURRENT_AWARD");
				// The focused title uses the league color here, where the fame path uses white.
				AwardTitle.color = mLeagueColor;
			}
			else if (mIsNext)
			{
				AwardTitle.text = LORNETIALocalization.Get("!!PVP_NEXT_AWARD");
				AwardTitle.color = NextTitleColor;
			}
			else
			{
				AwardTitle.text = LORNETIALocalization.Get("!!PVP_AWARD") + " " + (mIndex + 1).ToString();
				AwardTitle.color = OtherTitleColor;
			}
		}

		resetClaimTween = true;
	}

	public void OnClaimClick()
	{
		// Mail path: the UI waits on the CLAIM_MAIL_REWARDS message for this op before it runs,
		// and the mail is marked read both locally and on the server at once, without waiting for
		// the claim result.
		if (MilestoneEntry != null && mMailData != null) {
			TFServerOp op = Multiplayer.Multiplayer.ClaimMailRewards(Singleton<SessionManager>.Instance.theSession,
				new string[] { mMailData.Id },
				RewardClaimCallback);

			Singleton<ICMultiplayer>.Instance.BlockTillMessage (ICMPMessageType.CLAIM_MAIL_REWARDS, null, op);
			op.Execute ();

			Singleton<MailManager>.Instance.ReadMail (mMailData);
			Multiplayer.Multiplayer.ReadMail (Singleton<SessionManager>.Instance.theSession, mMailData.Id, null).Execute ();
		} else if(rbeMilestone != null && rbeMilestoneEntry != null){
			// Assumes the manager returns a user for this event, since the result is used without
			// a check.
			RBEUser user = Singleton<RBEManager>.Instance.GetRBEUser (rbeMilestone.ID);
			user.OnClickClaim (AfterClaimCallbackRBE);
		}
	}

	void AfterClaimCallbackRBE(bool success, Dictionary<string, object> dict){
		//while claiming rewards, we just empty rewardsdict.
		Singleton<RBEManager>.Instance.SaveRBEProgressionToPlayerPref(string.Empty);
		if (onClaimed != null)
		{
			onClaimed (this);
		}

		// Runs whatever the success flag says, unlike the mail callback, which returns early on
		// failure.
		if (ClaimTween != null)
		{
			mClaimAnimating = true;
			ClaimTween.PlayWithCallback(new EventDelegate.Callback(DoneClaimAnimation), true);
		}
	}

	void DoneClaimAnimation()
	{
		// Clearing this lets the next pending resetClaimTween in Update snap the tween to match
		// the state.
		mClaimAnimating = false;
	}

	void RewardClaimCallback(bool success, Dictionary<string, object> dict)
	{
		// On failure nothing changes: the mail stays unclaimed and no tween or event fires.
		if (!success) { return; }

		// Set before RefreshOverlay, so the refresh hides the claim button and can show the
		// claimed group once fame suffices.
		mMailData.IsClaimed = true;

		if (ClaimTween != null)
		{
			mClaimAnimating = true;
			ClaimTween.PlayWithCallback(new EventDelegate.Callback(DoneClaimAnimation), true);
		}

		// Reflect on the update.
		RefreshOverlay(mIsFocused, mIsNext); // For now, we're not supporting un-focusing "claim", and we don't need to update the "is next" part.

		if (onClaimed != null)
		{
			onClaimed(this);
		}

		// Credit us whatever we're due.
		Singleton<MailManager>.Instance.AddRewards();

		// Then lose all references to the rewards we just got.
		Singleton<MailManager>.Instance.RewardsDict = null;

		// Re-fetches tournaments with an empty callback, blocking the UI until the GET_TOURNAMENTS
		// message arrives.
		OnCollectComplete();
	}

	public void OnCollectComplete()
	{
		TFServerOp op = Multiplayer.Multiplayer.GetTournaments(Singleton<SessionManager>.Instance.theSession, 
			delegate(bool success, Dictionary<string, object> dict){});

		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_TOURNAMENTS, null, op);
		op.Execute ();
	}

	/// <summary>
	/// Polls once per frame until the mail manager has a rewards dictionary, then credits the
	/// rewards and queues the reward-earned screen.
	/// </summary>
	IEnumerator RewardEarnedOpenSequence()
	{
		// Wait until we have rewards.

		while (Singleton<MailManager>.Instance.RewardsDict == null)
		{
			yield return null;
		}

		// Credit us whatever we're due.
		Singleton<MailManager>.Instance.AddRewards();

		// SHOW THAT SCREEN
		Singleton<UIManager>.Instance.QueuePush("frontEnd_mailRewardEarned", null);
	}
}
