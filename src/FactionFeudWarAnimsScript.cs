/*
 * Plays a full-screen faction feud result animation in one of three modes: opponent found, brawl
 * ended, or feud ended. PushRoutine reads the mode and IDs from ScreenInfo, asks
 * FactionFeudManager to refresh the matching data, tints the colorize arrays, then plays
 * ResetTween; that tween's callback hides the roots and starts the AnimSequence coroutine.
 * AnimSequence polls the manager's matchup or leaderboard data, waiting a frame and restarting
 * until it is present, then reveals blocks with timed tweens and fills member tiles. Input stays
 * locked through InputLock while isLocked is set, and Update counts frames to close the screen or
 * restart a stalled sequence. In END_OF_FEUD the first tap runs the rewards sequence.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;

using MisaFen;

public class FactionFeudWarAnimsScript : UIScreen
{
	public const string prefabName = "frontEnd_factionFeud_warAnims";

    /// <summary>
    /// ScreenInfo key for the WarAnimModes value that PushRoutine reads into animMode.
    /// </summary>
    public const string infoWarAnimMode = "warAnimMode";
	/// <summary>
	/// Chooses both the data AnimSequence waits for and the blocks it shows: OPPONENT_FOUND uses
	/// curOpponentMatchup, END_OF_BRAWL uses prevOpponentMatchup and then prevAllianceMatchup, and
	/// END_OF_FEUD uses the feud leaderboard and then AnimSequenceRewards.
	/// </summary>
	public enum WarAnimModes
	{
		OPPONENT_FOUND,
		END_OF_BRAWL,
        END_OF_FEUD,
	}

    /// <summary>
    /// ScreenInfo keys for the brawl and feud IDs. In PushRoutine a non-empty brawl ID takes
    /// precedence over the feud ID when it picks which manager call to make.
    /// </summary>
    public const string infoBrawlID = "brawlID";
    public const string infoFeudID = "feudID";

	/// <summary>
	/// ResetRoots hides every root except TapToContinueRoot, which it leaves active. AnimSequence
	/// and AnimSequenceRewards then switch roots on as each mode reaches that block.
	/// </summary>
	[Header("Roots")]
	public GameObject TopSpacerRoot;
	public GameObject FactionBlockRoot;
	public GameObject MembersBlockRoot;
	public GameObject ScorePlateBlockRoot;
	public GameObject StatBlockRoot;
	public GameObject CongratsRoot;
	public GameObject WinnerBlockRoot;
	public GameObject RewardsBlockRoot;
	public GameObject TapToContinueRoot;

	// CONTENT
	[Header("")]
	public LORNETIATextMeshProUGUI val_Title;
	/// <summary>
	/// One tile is reused across phases: it shows the opponent, then your own faction in
	/// END_OF_BRAWL, or your leaderboard entry in END_OF_FEUD.
	/// </summary>
	public FactionFeudFactionTileScript FactionTile;
	/// <summary>
	/// Kept inactive by StartAnimation. PopulateMemberTiles clones it under memberGrid once per
	/// member and activates each clone.
	/// </summary>
	public FactionFeudMemberLineupTileScript FactionMemberTileTemplate;
	public GameObject line1Root;
	public GameObject line2Root;
	public GameObject memberGrid;
	public LORNETIATextMeshProUGUI val_BrawlPageTimerType;
	public LORNETIATextMeshProUGUI val_BrawlPageTimer;
	public GameObject FactionTileTimerRoot;
	public GameObject FactionTileWarScoreRoot;
	public GameObject FactionTilePowerRoot;
	public LORNETIATextMeshProUGUI val_FactionTileWarScore;
	public LORNETIATextMeshProUGUI val_FactionTilePower;

	public LORNETIATextMeshProUGUI val_TotalWarScore;

	public Image TophyArt;
    public LORNETIATextMeshProUGUI val_TrophyPlace;
    public LORNETIATextMeshProUGUI val_TrophyDesc;
	public GameObject RewardScrollTile;

	/// <summary>
	/// Set while this screen holds InputLock. Every unlock path checks it first, so each Lock is
	/// paired with exactly one Unlock.
	/// </summary>
	private bool isLocked = false;
    /// <summary>
    /// Cleared in StartAnimation. The first tap in END_OF_FEUD starts the rewards sequence;
    /// OnClickTap sets it afterwards.
    /// </summary>
    private bool isTapped = false;

    private string thisBrawlID;
    private string thisFeudID;

	/// <summary>
	/// Handle to the running AnimSequence, so StopAnimation can stop it before a new one starts.
	/// </summary>
	private Coroutine animCo;

    private bool requestedLeaderboardData = false;

    // Stall Checker
    private bool isStallChecking = false;
    /// <summary>
    /// While isStallChecking is set, Update adds one per frame. Once the count passes
    /// StallCheckMax, the sequence restarts.
    /// </summary>
    private int StallCheckTicker = 0;
    private int StallCheckMax = 0;

    /// <summary>
    /// AbortTicker counts data-not-ready restarts of AnimSequence. ErrorTicker counts Update frames
    /// and closes the screen past 200 while isErrorTicking is still true.
    /// </summary>
    private int AbortTicker = 0;
    private int ErrorTicker = 0;
    private bool isErrorTicking = true;
	

	// Feud Colorize
	[Header("Feud Colorize")]
	public GameObject[] ColorizePrimary1;
	/// <summary>
	/// Objects tinted by feudColorizeArray with the matching color of the current or previous feud.
	/// </summary>
	public GameObject[] ColorizePrimary2;
	public GameObject[] ColorizeSecondary1;
	public GameObject[] ColorizeSecondary2;

	// TWEENS
	[Header("Tween Controllers")]
	public UITweenController ResetTween;
	public UITweenController ShowFactionBlockTween;
	public UITweenController ShowFactionTileTween;
	public UITweenController HideFactionTileTween;
	public UITweenController ShowMembersBlockTween;
	public UITweenController HideMembersBlockTween;
	public UITweenController ShowScorePlateBlockTween;
	public UITweenController ShowStatBlockTween;
	public UITweenController HideStatBlockTween;
	public UITweenController ShowCongratsTween;
	public UITweenController ShowWinnerBlockTween;
	public UITweenController ShowRewardsBlockTween;
	public UITweenController ShowTapToContinueTween;
	public UITweenController HideTapToContinueTween;
    /// <summary>
    /// Set from ScreenInfo in PushRoutine, or picked at random by the testWarAnim toggle in Update.
    /// </summary>
    private WarAnimModes animMode;
	/// <summary>
	/// Handle to UpdateTimerCo, so StartTimer can replace a running timer instead of stacking a
	/// second one.
	/// </summary>
	private Coroutine timerCo;

	/// <summary>
	/// Inspector toggle. Update clears it, picks a random mode and replays the animation.
	/// </summary>
	public bool testWarAnim;

	public override void Setup()
	{
	}

	/// <summary>
	/// Mode and IDs are read before the base push. The manager refresh, WP save and colorize then
	/// happen before StartAnimation, so the data requests are under way before AnimSequence starts
	/// polling.
	/// </summary>
	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		animMode = info.TryGet<WarAnimModes>(infoWarAnimMode);
		thisBrawlID = info.TryGet<string>(infoBrawlID);
		thisFeudID = info.TryGet<string>(infoFeudID);

		// The base push runs to completion before PostPush and the data requests.
		yield return base.PushRoutine(info);

		PostPush();

		// Update Brawl Matchmake
		if(!string.IsNullOrEmpty(thisBrawlID))
		{
			if(animMode == WarAnimModes.OPPONENT_FOUND)
			{
				Singleton<FactionFeudManager>.Instance.ShowBrawlMatchMakeAnim(thisBrawlID);
			}
			else if(animMode == WarAnimModes.END_OF_BRAWL)
			{
				Singleton<FactionFeudManager>.Instance.ShowEndBrawlAnim(thisBrawlID);
			}
		}
		// Update Feud Matchmake
		else if(!string.IsNullOrEmpty(thisFeudID) && animMode == WarAnimModes.END_OF_FEUD)
		{
			Singleton<FactionFeudManager>.Instance.ShowFeudEndAnim(thisFeudID);
		}

		// Update Feud LeaderBoard
		if(!string.IsNullOrEmpty(thisFeudID) && animMode == WarAnimModes.END_OF_FEUD)
		{
			Singleton<FactionFeudManager>.Instance.ShowFeudEndAnim(thisFeudID);
		}

		Singleton<PlayerInfoScript>.Instance.SaveWP();

		// Colors are applied before the first reveal, so the tinted objects appear already
		// colored.
		feudColorize();

		StartAnimation();
	}

	/// <summary>
	/// Does not start AnimSequence itself. ResetTween's callback, ResetRoots, does so once the
	/// tween completes.
	/// </summary>
	private void StartAnimation()
	{
        isTapped = false;

        FactionMemberTileTemplate.gameObject.SetActive(false);

		ResetTween.PlayWithCallback(ResetRoots);
	}

	/// <summary>
	/// Skips ResetTween and the root reset, leaving the visible state as it is. The data-wait
	/// retries and the stall checker use this path.
	/// </summary>
	private void ReStartAnimation()
	{
		StopAnimation();

		animCo = StartCoroutine(AnimSequence());
	}

	private void ResetRoots()
	{
		TopSpacerRoot.SetActive(false);
		FactionBlockRoot.SetActive(false);
		MembersBlockRoot.SetActive(false);
		ScorePlateBlockRoot.SetActive(false);
		StatBlockRoot.SetActive(false);
		CongratsRoot.SetActive(false);
		WinnerBlockRoot.SetActive(false);
		RewardsBlockRoot.SetActive(false);
        TapToContinueRoot.SetActive(true);

		// Stops any earlier sequence so that two AnimSequence coroutines never run at once.
		StopAnimation();

		animCo = StartCoroutine(AnimSequence());
	}

	private void StopAnimation()
	{
		if(animCo != null)
		{
			StopCoroutine(animCo);
			animCo = null;
		}
	}

	/// <summary>
	/// First waits until the manager holds valid data for the current mode, then shows the faction
	/// tile and member tiles on fixed delays. In END_OF_BRAWL it swaps from the opponent to your
	/// own faction and totals its war score. Finally it unlocks input and either shows
	/// tap-to-continue or, for END_OF_FEUD, taps automatically.
	/// </summary>
	private IEnumerator AnimSequence()
	{
        if(!isLocked)
        {
            InputLock.Lock();
            isLocked = true;
        }

        // After more than 100 data-not-ready restarts, input is released and the screen is asked
        // to close.
        if(AbortTicker > 100)
        {
            if(isLocked)
            {
                InputLock.Unlock();
                isLocked = false;
            }

            CloseScreen();
        }

        if(animMode == WarAnimModes.OPPONENT_FOUND)
		{
            // Insure Data Valid First
            bool dataReady = false;
            // Opponent data counts as ready only when a matchup exists with a name and at least
            // one member.
            if(Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null && !string.IsNullOrEmpty(Singleton<FactionFeudManager>.Instance.curOpponentMatchup.name) 
                && Singleton<FactionFeudManager>.Instance.curOpponentMatchup.members != null && Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetMemberCount() > 0)
            {
               dataReady = true;
            }

            // Waits one frame, counts the attempt, and starts a fresh AnimSequence, so polling
            // happens once per frame until the data arrives.
            if(!dataReady)
            {
                yield return null;
                AbortTicker++;
                ReStartAnimation();
                yield break;
            }
		}
		if(animMode == WarAnimModes.END_OF_BRAWL)
		{
			// Insure Data Valid First
			bool dataReady = false;
			// Both the previous alliance and previous opponent matchups must exist and have names.
			if(Singleton<FactionFeudManager>.Instance.prevAllianceMatchup != null && Singleton<FactionFeudManager>.Instance.prevOpponentMatchup != null 
                && !string.IsNullOrEmpty(Singleton<FactionFeudManager>.Instance.prevAllianceMatchup.name) && !string.IsNullOrEmpty(Singleton<FactionFeudManager>.Instance.prevOpponentMatchup.name))
            {
               dataReady = true;
            }

            if(!dataReady)
            {
                yield return null;
                AbortTicker++;
                ReStartAnimation();
                yield break;
            }
		}
        // A missing leaderboard means the data has not arrived yet, so the sequence retries. A
        // rank of -1, or a rank beyond the entry count, counts as bad data and closes the screen.
        // For example, with 10 entries, rank 12 closes the screen, while rank 4 passes and later
        // reads entry index 3.
        if(animMode == WarAnimModes.END_OF_FEUD)
		{
			bool dataReady = false;
			bool dataIsBad = false;
			if(Singleton<FactionFeudManager>.Instance.curFactionFeudLeaderBoard != null)
			{
				int myRank = Singleton<FactionFeudManager>.Instance.GetMyFactionRank();
				if(myRank != -1)
				{
					if(Singleton<FactionFeudManager>.Instance.curFactionFeudLeaderBoard.Count >= myRank)
					{
						dataReady = true;
					}
					else
					{
						dataIsBad = true;
					}
				}
				else
				{
					dataIsBad = true;
				}
			}

			if(dataIsBad)
			{
                if(isLocked)
                {
                    InputLock.Unlock();
                    isLocked = false;
                }

                CloseScreen();
                yield break;
			}
			
			if(!dataReady)
			{
				yield return null;
                AbortTicker++;
				ReStartAnimation();
				yield break;
			}
		}

        // Set only in END_OF_FEUD, where there are no member blocks to wait through.
        bool autoTap = false;

        yield return new WaitForSeconds(0.15f);

		if(animMode == WarAnimModes.OPPONENT_FOUND || animMode == WarAnimModes.END_OF_BRAWL)
		{
			// The last PopulateValues argument is false for opponent matchups and true for your
			// own faction further down.
			if(Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null && animMode == WarAnimModes.OPPONENT_FOUND)
			{
				FactionFeudMatchup opponentMatchup = Singleton<FactionFeudManager>.Instance.curOpponentMatchup;
                FactionTile.PopulateValues(opponentMatchup.factionName, opponentMatchup.factionLogo, opponentMatchup.factionLevel, opponentMatchup.factionCount, 
                    opponentMatchup.factionWarScore, 0, opponentMatchup.GetTotalTalent(), false);
			}

			if(animMode == WarAnimModes.END_OF_BRAWL && Singleton<FactionFeudManager>.Instance.prevOpponentMatchup != null)
			{
				FactionFeudMatchup prevOpponentMatchup = Singleton<FactionFeudManager>.Instance.prevOpponentMatchup;
				if(prevOpponentMatchup != null)
				{
					int prevOppMemberCount = prevOpponentMatchup.GetMemberCount();

                    FactionTile.PopulateValues(prevOpponentMatchup.factionName, prevOpponentMatchup.factionLogo, prevOpponentMatchup.factionLevel, 
                    	prevOppMemberCount, prevOpponentMatchup.factionWarScore, 0, prevOpponentMatchup.GetTotalTalent(), false);
				}

			}

			TopSpacerRoot.SetActive(true);
			FactionBlockRoot.SetActive(true);
			MembersBlockRoot.SetActive(true);

			if(animMode == WarAnimModes.OPPONENT_FOUND)
			{
                val_Title.text = LORNETIALocalization.Get("!!FF_OPP_FOUND");
				FactionTileTimerRoot.SetActive(true);
				FactionTileWarScoreRoot.SetActive(false);
				// Starts the once-per-second countdown shown in the tile's timer root.
				StartTimer();
			}
			else
			{
				FactionTileTimerRoot.SetActive(false);
				FactionTileWarScoreRoot.SetActive(true);
				ScorePlateBlockRoot.SetActive(true);
                val_Title.text = LORNETIALocalization.Get("!!FF_BRAWL_ENDED");
			}

		}
        else if(animMode == WarAnimModes.END_OF_FEUD)
        {
            int myRank = Singleton<FactionFeudManager>.Instance.GetMyFactionRank();
            // Ranks are 1-based, so rank 1 reads index 0. The check above guarantees Count >=
            // myRank.
            FactionFeudLeaderboardEntryData factionForTile = Singleton<FactionFeudManager>.Instance.curFactionFeudLeaderBoard[myRank - 1];
            FactionTile.PopulateLeaderboard(factionForTile);

			FactionTileTimerRoot.SetActive(false);
			FactionTileWarScoreRoot.SetActive(true);
            FactionBlockRoot.SetActive(true);
			autoTap = true;

            val_Title.text = LORNETIALocalization.Get("!!FF_FEUD_OVER");
        }

		// Restarts the sequence if Update runs more than 100 frames during this 0.3-second wait.
		// At 60 frames per second the wait takes about 18 frames, so a restart happens only when
		// frames are far shorter than that.
		StartStallChecker(100);
		yield return new WaitForSeconds(0.3f);
		StopStallChecker();

		ShowFactionBlockTween.Play();
        // From here on, Update's 200-frame error close no longer applies.
        isErrorTicking = false;

		if(animMode == WarAnimModes.OPPONENT_FOUND)
		{
			yield return new WaitForSeconds(0.3f);

			ShowMembersBlockTween.Play();
			if(Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null)
			{
				// Run as a separate coroutine so the tiles pop in while this sequence moves on
				// through its own waits.
				StartCoroutine(PopulateMemberTiles(Singleton<FactionFeudManager>.Instance.curOpponentMatchup.members, false));
			}

			yield return new WaitForSeconds(0.5f);
		}
		else if(animMode == WarAnimModes.END_OF_BRAWL)
		{
			yield return new WaitForSeconds(0.3f);

			ShowMembersBlockTween.Play();

			// Populate
			if(Singleton<FactionFeudManager>.Instance.prevOpponentMatchup != null)
			{
				StartCoroutine(PopulateMemberTiles(Singleton<FactionFeudManager>.Instance.prevOpponentMatchup.members, false));
			}

			yield return new WaitForSeconds(0.5f);
		}

		// The opponent stays visible for 5 seconds. The tile and members are then hidden and
		// refilled with your own faction before being shown again.
		if(animMode == WarAnimModes.END_OF_BRAWL)
		{
            yield return new WaitForSeconds(5.0f); 
			HideFactionTileTween.Play();

			yield return new WaitForSeconds(0.3f);
			HideMembersBlockTween.Play();

			yield return new WaitForSeconds(0.3f); 

			// Update My Faction
			if(Singleton<FactionFeudManager>.Instance.prevAllianceMatchup != null)
			{
				FactionFeudMatchup myMatchup = Singleton<FactionFeudManager>.Instance.prevAllianceMatchup;
				if(myMatchup != null)
				{
					int myMemberCount = myMatchup.GetMemberCount();

                    FactionTile.PopulateValues(myMatchup.factionName, myMatchup.factionLogo, myMatchup.factionLevel, 
                    	myMemberCount, myMatchup.factionWarScore, 0, myMatchup.GetTotalTalent(), true);
				}
			}

			ShowFactionTileTween.Play();


			yield return new WaitForSeconds(0.3f);

			// Sums warScore over non-null members of your previous matchup. For example, members
			// scoring 120 and 80 plus one null slot give 200.
			int WarScoreTally = 0;

			if(Singleton<FactionFeudManager>.Instance.prevAllianceMatchup != null)
			{
				StartCoroutine(PopulateMemberTiles(Singleton<FactionFeudManager>.Instance.prevAllianceMatchup.members, true));

				for (int i = 0; i < Singleton<FactionFeudManager>.Instance.prevAllianceMatchup.members.Length; i++)
				{
					if(Singleton<FactionFeudManager>.Instance.prevAllianceMatchup.members[i] != null)
					{
						WarScoreTally += Singleton<FactionFeudManager>.Instance.prevAllianceMatchup.members[i].warScore;
					}
				}
			}

			ShowMembersBlockTween.Play();

			val_TotalWarScore.text = WarScoreTally.ToString();

			yield return new WaitForSeconds(0.3f);
			ShowScorePlateBlockTween.Play();

            yield return new WaitForSeconds(0.5f);
		}

        // Input is released before the tap step, so both the tap button and the auto tap can run.
        if(isLocked)
        {
            InputLock.Unlock();
            isLocked = false;
        }

        if(autoTap)
        {
            // isTapped was cleared in StartAnimation, so this call starts AnimSequenceRewards
            // rather than closing the screen.
            OnClickTap();
        }
        else
        {
            yield return new WaitForSeconds(0.3f);
            
            ShowTapToContinueTween.Play();
        }
		
	}

	/// <summary>
	/// Works out which prize tier your faction's rank falls in for the current feud's leaderboard.
	/// It builds the place title, the boost description and trophy art for that tier, reveals the
	/// congrats, winner and rewards blocks, and fills the reward tile with that tier's season-end
	/// rewards.
	/// </summary>
	private IEnumerator AnimSequenceRewards()
	{

        if(!isLocked)
        {
            InputLock.Lock();
            isLocked = true;
        }

		int myRank = Singleton<FactionFeudManager>.Instance.GetMyFactionRank();

		int myRankPrizeIndex = -1;

        Dictionary<string, string> myTrophy = new Dictionary<string, string>();

        string trophy1Art = string.Empty;
        string trophy2Art = string.Empty;
        string trophy3Art = string.Empty;

		List<FactionFeudLeaderboardData> lbData = DataManager<FactionFeudLeaderboardDataManager, FactionFeudLeaderboardData>.Instance.GetDatabase();
		List<FactionFeudLeaderboardTierData> tiers = new List<FactionFeudLeaderboardTierData>();
        RewardEntry[] rewards = null;

        // Ends as the index of the last leaderboard entry whose ID matches the feud. Per entry,
        // the current feud is checked in preference to the previous one, and the index stays 0
        // when nothing matches.
        int tierIndex = 0;
        for (int i = 0; i < lbData.Count; i++)
        {
            if (Singleton<FactionFeudManager>.Instance.curFactionFeud != null)
            {
                if (lbData[i].ID == Singleton<FactionFeudManager>.Instance.curFactionFeud.leaderboard.ID)
                {
                    tierIndex = i;
                }
            }
            else if (Singleton<FactionFeudManager>.Instance.prevFactionFeud != null)
            {
                if (lbData[i].ID == Singleton<FactionFeudManager>.Instance.prevFactionFeud.leaderboard.ID)
                {
                    tierIndex = i;
                }
            }
        }
            
        myRank = Singleton<FactionFeudManager>.Instance.GetMyFactionRank();
        myRankPrizeIndex = -1;

        // Reads tiers only when tierIndex lies within lbData.
        if(lbData.Count >= tierIndex + 1)
        {
            tiers = lbData[tierIndex].tiers;
            // Find My Rank
            for (int i = 0; i < tiers.Count; i++)
            {
                // Tier i covers ranks from its minimumRank up to, but not including, the next
                // tier's minimumRank. The last tier covers its minimumRank and every rank after it. For example,
                // with minimums 1, 2, 3, 4 and 11, rank 7 falls in tier 3 (ranks 4 to 10).
                var minRange = tiers[i].minimumRank;
                var maxRange = tiers[i].minimumRank;

                if(i != tiers.Count - 1)
                {
                    maxRange = tiers[i + 1].minimumRank;
                }
                else
                {
                    maxRange = int.MaxValue;
                }

                if(myRank >= minRange && myRank < maxRange)
                {
                    myRankPrizeIndex = i;
                }
            }

            // Only the tier matching your rank builds a trophy. Tiers 0 to 2 use the localized
            // first, second and third place titles and also set trophy art; later tiers get a
            // range title instead.
            for (int i = 0; i < tiers.Count; i++)
            {
                if(i == myRankPrizeIndex)
                {
                    Dictionary<string, string> trophy = new Dictionary<string, string>();
                    if(i == 0)
                    {
                        trophy.Add("title", LORNETIALocalization.Get("!!FF_FIRST_PLACE") );

                        FactionFeudTrophyData myTrophyData3 = DataManager<FactionFeudTrophyDataManager, FactionFeudTrophyData>.Instance.GetData(tiers[i].trophyReward, true);
                        trophy1Art = myTrophyData3.trophyArt;
                    }
                    else if(i == 1)
                    {
                        trophy.Add("title", LORNETIALocalization.Get("!!FF_SECOND_PLACE"));

                        FactionFeudTrophyData myTrophyData3 = DataManager<FactionFeudTrophyDataManager, FactionFeudTrophyData>.Instance.GetData(tiers[i].trophyReward, true);
                        trophy2Art = myTrophyData3.trophyArt;
                    }
                    else if(i == 2)
                    {
                        trophy.Add("title", LORNETIALocalization.Get("!!FF_THIRD_PLACE") );

                        FactionFeudTrophyData myTrophyData3 = DataManager<FactionFeudTrophyDataManager, FactionFeudTrophyData>.Instance.GetData(tiers[i].trophyReward, true);
                        trophy3Art = myTrophyData3.trophyArt;
                    }
                    else if(i > 2)
                    {
                        string rank = string.Empty;

                        rank = tiers[i].minimumRank.ToString();
                        if(i < tiers.Count - 1)
                        {
                            // With tier minimums 4 and then 11, this builds "4 - 10" followed by
                            // the localized place text. The last tier instead gets its minimum
                            // followed by "+", such as "11+".
                            rank += " - " + (tiers[i + 1].minimumRank - 1).ToString();
                        }
                        else
                        {
                            rank += "+";
                        }
                        rank += " " + LORNETIALocalization.Get("!!FF_NTH_PLACE");

                        trophy.Add("title", rank );
                    }

                    // Only the top three tiers get an info line. Their boost ID string is split on
                    // commas and semicolons, and each boost name is looked up through
                    // BoostController.
                    if(i < 3)
                    {
                        string boostID = DataManager<FactionFeudTrophyDataManager, FactionFeudTrophyData>.Instance.GetData(tiers[i].trophyReward, true).trophyBoost.ToString();
                        string desc = LORNETIALocalization.Get("!!FF_TROPHY_GIVES_BOOST");

                        if (!string.IsNullOrEmpty(boostID))
                        { 
                            string[] boostIDs = boostID.Split(new string[] {",", ";"}, System.StringSplitOptions.None);

                            for (int boostCount = 0; boostCount < boostIDs.Length; boostCount++)
                            {
                                // Joins the boost names as a list. For three IDs the text reads:
                                // description, newline, first name, comma, second name, " & ",
                                // third name, "!". A single ID gives the newline, its name and
                                // "!".
                                if(boostCount == 0)
                                {
                                    desc += "\n";
                                }
                                else if(boostCount == boostIDs.Length - 1)
                                {
                                    desc += " & ";
                                }
                                else
                                {
                                    desc += ", ";
                                }

                                desc += LORNETIALocalization.Get(Singleton<BoostController>.Instance.GetBoostNameByID(boostIDs[boostCount]));

                                if(boostCount == boostIDs.Length - 1)
                                {
                                    desc += "!";
                                }
                            }
                       }

                        trophy.Add("info", desc);
                    }

                    // Stays null when no tier matched your rank, in which case the reward tile is
                    // given a null array.
                    rewards = tiers[i].seasonEndRewards;
                    myTrophy = trophy;
                }
            }

        }


        // Art is loaded only when your rank equals the matching trophy slot. A rank 3 that falls
        // in a wider tier therefore loads nothing.
        if(TophyArt != null && !string.IsNullOrEmpty(trophy1Art) && myRank == 1)
        {
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(trophy1Art, TophyArt, null, null, false, true, null, 0.5f);
        }

        if(TophyArt != null && !string.IsNullOrEmpty(trophy2Art) && myRank == 2)
        {
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(trophy2Art, TophyArt, null, null, false, true, null, 0.5f);
        }

        if(TophyArt != null && !string.IsNullOrEmpty(trophy3Art) && myRank == 3)
        {
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(trophy3Art, TophyArt, null, null, false, true, null, 0.5f);
        }

		CongratsRoot.SetActive(true);
		ShowCongratsTween.Play();

		// Only ranks 1 to 3 fill and show the winner block. Every rank still reaches the rewards
		// block.
		bool isTopRanked = myRank <= 3;

		if(isTopRanked)
		{
	        if (myTrophy.ContainsKey("title"))
	        {
	            val_TrophyPlace.text = myTrophy["title"];
	        }
	        else
	        {
	            val_TrophyPlace.text = string.Empty;
	        }

	        if(myTrophy.ContainsKey("info"))
	        {
	            val_TrophyDesc.text = myTrophy["info"];
	        }
	        else
	        {
	            val_TrophyDesc.text = string.Empty;
	        }

	        yield return new WaitForSeconds(0.3f);

	        WinnerBlockRoot.SetActive(true);
	        ShowWinnerBlockTween.Play();
	    }

		yield return new WaitForSeconds(0.3f);

		RewardsBlockRoot.SetActive(true);
		ShowRewardsBlockTween.Play();

        RewardScrollTile.SetActive(true);
		StartCoroutine( PopulateRewardScrollTemplate(RewardScrollTile, string.Empty, rewards, true) );

        if(isLocked)
        {
            InputLock.Unlock();
            isLocked = false;
        }

		yield return new WaitForSeconds(0.3f);
		ShowTapToContinueTween.Play();
	}

    // Handles creation of member tiles.
    private IEnumerator PopulateMemberTiles(FactionFeudMember[] members, bool isAlly)
    {
		// In line1Root only active children are destroyed, so inactive children are kept. Every
		// child of line2Root is destroyed.
		foreach (Transform child in line1Root.transform)
        {
            if(child.gameObject.activeSelf)
            {
                Destroy(child.gameObject); 
            }
        } 

        foreach (Transform child in line2Root.transform)
        {
            Destroy(child.gameObject);
        } 

        List<FactionFeudMember> memberList = new List<FactionFeudMember>();

        // Copies into a list so that sorting does not reorder the caller's array.
        for (int i = 0; i < members.Length; i++)
        {
            memberList.Add( members[i] );
        }

        memberList.Sort(CompareWarScore);
        List<FactionFeudMemberLineupTileScript> tileScripts = new List<FactionFeudMemberLineupTileScript>();

        for (int i = 0; i < memberList.Count; i++)
        {
            GameObject newTile = null;
            if (memberGrid != null)
			{
                newTile = memberGrid.InstantiateAsChild(FactionMemberTileTemplate.gameObject);
                newTile.SetActive(true);

                while(newTile.GetComponent<FactionFeudMemberLineupTileScript>() == null)
                {
                    yield return null;
                }

                newTile.GetComponent<FactionFeudMemberLineupTileScript>().Populate(memberList[i], -1, isAlly);
                newTile.GetComponent<FactionFeudMemberLineupTileScript>().ResetHideTween.Play();
                tileScripts.Add( newTile.GetComponent<FactionFeudMemberLineupTileScript>() );
			}
        }

        for (int i = 0; i < tileScripts.Count; i++)
        {
            if(tileScripts[i] != null)
            {
				if(tileScripts[i].ShowPopTween != null)
				{
					tileScripts[i].ShowPopTween.Play();
				}

                if(animMode == WarAnimModes.END_OF_BRAWL)
                {
                    tileScripts[i].ContentSwapLoop();
                }
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Sort comparer for descending war score. A null member, or one with an empty ID, counts as 0.
    /// For example, scores 50 and 80 return 1, which places the 80 first.
    /// </summary>
    public int CompareWarScore(FactionFeudMember a1, FactionFeudMember a2)
    {
        int x = 0;
        int y = 0;

        if (a1 != null && !string.IsNullOrEmpty(a1.ID))
        {
            x = a1.warScore;
        }

        if (a2 != null && !string.IsNullOrEmpty(a2.ID))
        {
            y = a2.warScore;
        }

        if (x > y)
        {
            return -1;
        }
        else if (x < y)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

    // Populates the reward scroll tile once its component is available
    private IEnumerator PopulateRewardScrollTemplate(GameObject tile, string trophyName, RewardEntry[] rewardArray, bool isMyRank = false)
    {
        while(tile.GetComponent<FactionFeudLeaderboardTrophyTileScript>() == null)
        {
            yield return null;
        }

        tile.GetComponent<FactionFeudLeaderboardTrophyTileScript>().Populate(trophyName, rewardArray, isMyRank);
    }

	public override void Back()
	{
		OnClickClose();
	}

	public void OnClickClose()
	{
		CloseScreen();
	}

	/// <summary>
	/// In END_OF_FEUD the first tap runs the rewards sequence, and any later tap closes the screen.
	/// In every other mode a tap closes the screen.
	/// </summary>
	public void OnClickTap()
	{
        if(!isTapped && animMode == WarAnimModes.END_OF_FEUD)
        {
            StartCoroutine(AnimSequenceRewards());
        }
        else
        {
            OnClickClose();
        }

        isTapped = true;
	}

	private void HideCloseComplete()
	{
	}



	#region TIMER
	private void StartTimer()
	{
		StopTimer();

		timerCo = StartCoroutine(UpdateTimerCo());
	}

	private void StopTimer()
	{
		if(timerCo != null)
		{
			StopCoroutine(timerCo);
			timerCo = null;
		}
	}

	/// <summary>
	/// Runs once per second for as long as curFactionFeud exists. Above zero it shows the manager's
	/// formatted time, but only while the text is active in the hierarchy; at zero or below it
	/// shows the days string for 0.
	/// </summary>
	private IEnumerator UpdateTimerCo()
	{
		while(Singleton<FactionFeudManager>.Instance.curFactionFeud != null)
		{
			val_BrawlPageTimerType.text = LORNETIALocalization.Get("!!FF_ATTACK_TIMER");

			double secondsTillBrawlEnd = Singleton<FactionFeudManager>.Instance.warTimeLeftInFeud;

			if(secondsTillBrawlEnd > 0)
			{
				if(val_BrawlPageTimer.gameObject.activeInHierarchy)
				{
					val_BrawlPageTimer.text = Singleton<FactionFeudManager>.Instance.warTimeLeftInFeudInString;
				}
			}
			else
			{
				val_BrawlPageTimer.text = PlayerInfoScript.BuildSeasonDaysString(0);
			}

		    yield return new WaitForSeconds(1.0f);
		}
	}
	#endregion

    /// <summary>
    /// The ticker and limit are reset on both start and stop, so each check begins counting from
    /// zero.
    /// </summary>
    private void StartStallChecker(int MaxTicks)
    {
        isStallChecking = true;

        StallCheckTicker = 0;
        StallCheckMax = MaxTicks;
    }

    private void StopStallChecker()
    {
        isStallChecking = false;

        StallCheckTicker = 0;
        StallCheckMax = 0;
    }

    /// <summary>
    /// ErrorTicker counts every frame from the start. Past 200 frames, while isErrorTicking is
    /// still set, input is unlocked and the screen is closed. At 60 frames per second that takes
    /// about 3.3 seconds.
    /// </summary>
    private void Update()
    {
        ErrorTicker++;

        if(ErrorTicker > 200 && isErrorTicking)
        {
            if(isLocked)
            {
                InputLock.Unlock();
                isLocked = false;
            }

            CloseScreen();
        }

        if(isStallChecking)
        {
            StallCheckTicker++;
            if(StallCheckTicker > StallCheckMax)
            {
                StopStallChecker();
                ReStartAnimation();
            }
        }

		if(testWarAnim)
		{
			testWarAnim = false;

			// Range with integer bounds returns 0 to 3. A 3 picks OPPONENT_FOUND, a 2 picks
			// END_OF_BRAWL, and a 0 or 1 picks END_OF_FEUD.
			int random = UnityEngine.Random.Range(0, 4);
			if(random > 2)
			{
				animMode = WarAnimModes.OPPONENT_FOUND;
			}
			else if(random > 1)
			{
                animMode = WarAnimModes.END_OF_BRAWL;
			}
			else
			{
                animMode = WarAnimModes.END_OF_FEUD;
			}

			IntroTween.Play();
            StartAnimation();
		}
    }


	/// <summary>
	/// The current feud's colors are preferred. The previous feud's colors are used only when no
	/// current feud exists, and with neither present the objects keep their colors.
	/// </summary>
	private void feudColorize()
	{
	    if (Singleton<FactionFeudManager>.Instance.curFactionFeud != null)
	    {
	    	// curFactionFeud has valid data, use for PvP Colorize
	    	feudColorizeArray(ColorizePrimary1, Singleton<FactionFeudManager>.Instance.curFactionFeud.primaryColor1);
	    	feudColorizeArray(ColorizePrimary2, Singleton<FactionFeudManager>.Instance.curFactionFeud.primaryColor2);
	    	feudColorizeArray(ColorizeSecondary1, Singleton<FactionFeudManager>.Instance.curFactionFeud.secondaryColor1);
	    	feudColorizeArray(ColorizeSecondary2, Singleton<FactionFeudManager>.Instance.curFactionFeud.secondaryColor2);
	    }
	    else
	    {
	    	if (Singleton<FactionFeudManager>.Instance.prevFactionFeud != null)
	    	{
		    	// only prevFactionFeud is valid, use for PvP Colorize
		    	feudColorizeArray(ColorizePrimary1, Singleton<FactionFeudManager>.Instance.prevFactionFeud.primaryColor1);
		    	feudColorizeArray(ColorizePrimary2, Singleton<FactionFeudManager>.Instance.prevFactionFeud.primaryColor2);
		    	feudColorizeArray(ColorizeSecondary1, Singleton<FactionFeudManager>.Instance.prevFactionFeud.secondaryColor1);
		    	feudColorizeArray(ColorizeSecondary2, Singleton<FactionFeudManager>.Instance.prevFactionFeud.secondaryColor2);
	    	}
	    }
	}

	/// <summary>
	/// Null entries are skipped. A text component and an image component each receive the color,
	/// and an object that has both gets both tinted.
	/// </summary>
	private void feudColorizeArray(GameObject[] array, Color newColor)
	{
			for (int i = 0; i < array.Length; i++)
			{
				if(array[i] == null) continue;

                if(array[i].GetComponent<LORNETIATextMeshProUGUI>() != null)
                {
					array[i].GetComponent<LORNETIATextMeshProUGUI>().color = newColor;
                }

                if(array[i].GetComponent<Image>() != null)
                {
					array[i].GetComponent<Image>().color = newColor;
                }
			}
	}

}
