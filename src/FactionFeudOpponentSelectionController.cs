/*
 * Drives a popup that lets the player choose a faction feud opponent, either a whole opposing
 * member (a two-card carousel) or a single superstar from a claimed opponent. PushRoutine reads
 * the matchup, starting member ID and display mode from the screen info, then Populate builds the
 * chosen mode's panels from FactionFeudManager's current matchups. In member mode, Next/Prev
 * clicks fill whichever card is hidden and tween it in, and CycleComplete then hides the card that
 * left. Every redraw, including on focus, first checks that the feud state, the player's roster
 * and the opponents left to claim still allow the screen to stay open, and closes it otherwise.
 * Wrestler grids are sorted by talent and resized against widths captured the first time any grid
 * is sized.
 */
using MisaFen;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FactionFeudOpponentSelectionController : PopupContentScreen
{

    // ------------------------------------------------------------------------
    // Const
    public const string prefabName = "frontEnd_factionFeud_opponentSelection";

    // ------------------------------------------------------------------------
    // Prefabs
    public GameObject wrestlerItemPrefab;

    // ------------------------------------------------------------------------
    // Data
    private DisplayMode displayMode;

    //Colorize Header
    [Header("Feud Colorize")]
    public GameObject[] ColorizePrimary1;
    public GameObject[] ColorizePrimary2;
    public GameObject[] ColorizeSecondary1;
    public GameObject[] ColorizeSecondary2;

    // ------------------------------------------------------------------------
    // Screen Info Keys
    public const string infoFactionFeudMatchupData = "data";
    public const string infoMemberID = "memberID";
    public const string infoMode = "mode";

    // ------------------------------------------------------------------------
    // Object Hookups
    public GameObject bgMemberSelection_Root;
    public GameObject bgWrestlerSelection_Root;
    public GameObject modeMemberSelection_Root;
    public GameObject modeWrestlerSelection_Root;
    public RectTransform selectWrestlerTileRoot;

    public LORNETIATextMeshProUGUI title;

    public GameObject closeButton;
    public GameObject nextButton;
    public GameObject prevButton;

    // Player/My lineup Object Hookups
    public LORNETIATextMeshProUGUI player_Name;
    public LORNETIATextMeshProUGUI player_Talent;
    public LORNETIATextMeshProUGUI player_Superstars;
    public GameObject playerWrestlerGrid;

    // Opponent Object Hookups
    public GameObject oppCenter;
    public GameObject oppARoot;
    public GameObject opponentWrestlerGridA;
    public LORNETIATextMeshProUGUI oppA_Name;
    public LORNETIATextMeshProUGUI oppA_Talent;
    public LORNETIATextMeshProUGUI oppA_Superstars;

    public GameObject oppBRoot;
    public GameObject opponentWrestlerGridB;
    public LORNETIATextMeshProUGUI oppB_Name;
    public LORNETIATextMeshProUGUI oppB_Talent;
    public LORNETIATextMeshProUGUI oppB_Superstars;

    //Wrestler Selection
    public GameObject selectWrestlerGrid;

    // Tweens
    [Header("Tweens")]
    public UITweenController A_to_B_NextTween;
    public UITweenController B_to_A_NextTween;
    public UITweenController A_to_B_PrevTween;
    public UITweenController B_to_A_PrevTween;


    // Update local state
    private string curOppCard;
    /// <summary>
    /// Index into mCurMatchup.members of the opponent on show; GetNextPrevAvailableMember uses it
    /// as the starting point when stepping Next or Prev.
    /// </summary>
    private int curOppIndex = 0;
    private FactionFeudMember curOppMember;
    /// <summary>
    /// Member ID from the screen info; when it names a member that can still be claimed, the
    /// carousel opens on that member instead of the first valid one.
    /// </summary>
    private string startingMember;

    /// <summary>
    /// Set from the screen info on push, then reset to FactionFeudManager's current opponent
    /// matchup each time the valid indexes are gathered.
    /// </summary>
    private FactionFeudMatchup mCurMatchup;

    /// <summary>
    /// Feud state saved in Populate; if RedrawFactionFeudData finds a different state, it closes
    /// the screen instead of redrawing.
    /// </summary>
    private FactionFeudManager.State lastKnownState;

    // ------------------------------------------------------------------------
    // Testing Section
    public bool testRepop = false;

    // ------------------------------------------------------------------------
    // Save Size of tiles original
    // OlD Rectransform data
    private float intialWidthPlayerGrid = -1;
    private float intialWidthOppSelGrid = -1;
    private float intialWidthWrestlerSelGrid = -1;

    // ------------------------------------------------------------------------
    // Setup
    public override void Setup()
    {
        base.Setup();
    }

    // ------------------------------------------------------------------------
    // Push/Pop
    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {

        if (info != null)
        {
            // Each value comes from TryGet on its own key; a null info leaves the fields as they
            // were, so displayMode stays at its default, MemberSelection.
            this.mCurMatchup = info.TryGet<FactionFeudMatchup>(infoFactionFeudMatchupData);
            this.startingMember = info.TryGet<string>(infoMemberID);
            this.displayMode = info.TryGet<DisplayMode>(infoMode);

        }

        // Populate
        Populate();

        yield return null;
    }

    public override IEnumerator PopRoutine()
    {
        yield return null;
    }

    public override void PostPush()
    {
        base.PostPush();
    }
    void OnDestroy()
    {

    }

    public override void OnFocus()
    {
        base.OnFocus();

        RedrawFactionFeudData();

    }


    // ------------------------------------------------------------------------
    // Populate
    private void Populate()
    {
        // Taken before any panel is built so that later redraws can detect a change of feud state
        // made while this screen is open.
        lastKnownState = FactionFeudManager.Instance.curState;

        feudColorize();

        //I ran into a problem where when this scree was shown for the wrestler selecyion it would still show the bacground from the previous mode in the frame when it pushed, hence this this.
        if (displayMode == DisplayMode.MemberSelection)
        {
            modeMemberSelection_Root.SetActive(true);
            modeWrestlerSelection_Root.SetActive(false);

            bgMemberSelection_Root.SetActive(true);
            bgWrestlerSelection_Root.SetActive(false);

            SetTitle("!!FF_SELECT_OPP_LINEUP", false, -1f);

            // Close
            closeButton.SetActive(true);

            // Populate your team
            PopulateMyLineup();

            // Populate opponent
            curOppCard = "A";

            //Check and make sure that there is atleast one open team to claim
            if (GetNextPrevAvailableMember(-1, true) != -1)
            {
                PopulateFirstOpponent();
            }
            else
            {
                // With nothing to claim, the redraw closes the screen, because CheckIfOppsToClaim
                // or the state check fails.
                RedrawFactionFeudData();
            }


            UpdateNextPrevButtons();
        }
        else if (displayMode == DisplayMode.WrestlerSelection)
        {
            modeMemberSelection_Root.SetActive(false);
            modeWrestlerSelection_Root.SetActive(true);

            bgMemberSelection_Root.SetActive(false);
            bgWrestlerSelection_Root.SetActive(true);

            SetTitle("!!FF_SELECT_OPP_SUPERSTAR", false, -1f);

            // Close
            closeButton.SetActive(true);

            PopulateSelectionLineup();
        }

    }

    private void PopulateSelectionLineup()
    {
        FactionFeudMember curPlayerMember = null;

        // The loop does not break, so if more than one member has a team claimed by the player's
        // ID, the last one in the array supplies the grid.
        foreach (FactionFeudMember member in FactionFeudManager.Instance.curOpponentMatchup.members)
        {
            

            string playeridTeamClaimed = member.GetClaimedTeamIdByMemberId(PlayerInfoScript.Instance.SaveData.PlayerData.ID);

            if (!string.IsNullOrEmpty(playeridTeamClaimed))
            {
                curPlayerMember = member;

            }

        }

        if (curPlayerMember != null)
        {
            PopulateWrestlerGrid(curPlayerMember.GetWrestlersAsList().ToArray(), selectWrestlerGrid, false);
        }

    }

    private void PopulateMyLineup()
    {
        FactionFeudMember curPlayerMember = null;

        // The last member flagged isPlayer in the alliance matchup is shown; if none is flagged,
        // the left panel keeps whatever text and tiles it had.
        foreach (FactionFeudMember member in FactionFeudManager.Instance.curAllianceMatchup.members)
        {
            if (member.isPlayer)
            {
                curPlayerMember = member;
            }
        }

        if (curPlayerMember != null)
        {
            player_Name.text = curPlayerMember.name;
            player_Talent.text = curPlayerMember.GetTotalTalent().ToString();
            // Shown as uninjured over total, e.g. 7 of 9 superstars healthy gives "7/9".
            player_Superstars.text = curPlayerMember.GetUninjuredWrestlerCount().ToString() + "/" + curPlayerMember.GetTotalWrestlerCount().ToString();
            PopulateWrestlerGrid(curPlayerMember.GetWrestlersAsList().ToArray(), playerWrestlerGrid, false);
        }
    }

    /// <summary>
    /// Clears the grid, sorts the wrestlers by talent from highest to lowest, adds a tile for each
    /// wrestler that is non-null and has a Form, then resizes the grid. Tiles in member mode are
    /// shown only: their button graphic is cleared and the Button is disabled. isOpponent is not
    /// read here.
    /// </summary>
    private void PopulateWrestlerGrid(WrestlerItem[] wrestlers, GameObject tileGrid, bool isOpponent)
    {
        // Kill Off Previous Childs
        foreach (Transform child in tileGrid.transform)
        {
            // Unity's Destroy takes effect at the end of the frame, so old tiles linger briefly
            // while new ones are added beside them.
            Destroy(child.gameObject);
        }

        // Sort
        List<WrestlerItem> newWrestlers = new List<WrestlerItem>();
        // Counts non-null entries only; a wrestler whose Form is null still counts toward the
        // width even though it gets no tile.
        int originalWrestlerLength = 0;
        for (int i = 0; i < wrestlers.Length; i++)
        {
            newWrestlers.Add(wrestlers[i]);
            if (wrestlers[i] != null)
            {
                originalWrestlerLength++;
            }
        }
        // CompareTalent treats a null as talent 0, so nulls sort in with zero-talent wrestlers
        // instead of throwing.
        newWrestlers.Sort(this.CompareTalent);

        int tileLength = 0;
        for (int i = 0; i < newWrestlers.Count; i++)
        {

            if (newWrestlers[i] != null && newWrestlers[i].Form != null)
            {

                GameObject wrestlerItemObj = tileGrid.InstantiateAsChild(wrestlerItemPrefab);

                WrestlerTileScript wrestlerItemScript = wrestlerItemObj.GetComponent<WrestlerTileScript>();
                wrestlerItemScript.TileMode = WrestlerTileMode.FeudOppSelect;
                wrestlerItemScript.Populate(newWrestlers[i], false);
                // The same handler serves both modes; onClickWrestler acts only in
                // WrestlerSelection mode.
                wrestlerItemScript.OnClickCallback = onClickWrestler;
                wrestlerItemScript.SetLockStatus(false);
                tileLength++;
                if (displayMode == DisplayMode.MemberSelection)
                {
                    // Dont show controls to select
                    wrestlerItemObj.GetComponent<Button>().targetGraphic.color = Color.clear;
                    wrestlerItemObj.GetComponent<Button>().enabled = false;
                }
            }

        }

        //Dynamically Adjust the width of the tiles here
        if (tileGrid == playerWrestlerGrid)
        {
            // The player grid is sized with the two-row table and every other grid with the
            // three-row table in adjustTileWidth.
            adjustTileWidth(tileGrid, 2, originalWrestlerLength);
        }
        else
        {
            adjustTileWidth(tileGrid, 3, originalWrestlerLength);
        }
    }

    //Compare two wrestlerItems to see which one is greater
    public int CompareTalent(WrestlerItem a1, WrestlerItem a2)
    {
        int talent0 = 0;
        int talent1 = 0;
        //Check for a null array
        if (a1 != null)
        {
            talent0 = a1.Talent;
        }
        if (a2 != null)
        {
            talent1 = a2.Talent;
        }

        if (talent0 > talent1)
        {
            return -1;
        }
        else if (talent0 < talent1)
        {
            return 1;
        }
        else
        {
            return 0;
        }

    }


    /// <summary>
    /// Returns, in ascending order, the indexes of members that have a non-empty name, can be
    /// claimed, and have at least one uninjured wrestler. As a side effect, it points mCurMatchup
    /// at the manager's current opponent matchup.
    /// </summary>
    private List<int> GetAvailableMemberIndexes()
    {
        List<int> validMemberIndexes = new List<int>();

        mCurMatchup = FactionFeudManager.Instance.curOpponentMatchup;

        // Fill up options
        for (int i = 0; i < mCurMatchup.members.Length; i++)
        {
            if (
                mCurMatchup.members[i] != null &&
                !string.IsNullOrEmpty(mCurMatchup.members[i].name) &&
                mCurMatchup.members[i].CanBeClaimed() &&
                mCurMatchup.members[i].GetUninjuredWrestlerCount() > 0
            )
            {
                validMemberIndexes.Add(i);
            }
        }

        return validMemberIndexes;
    }

    /// <summary>
    /// Applies the same test as GetAvailableMemberIndexes but only counts, and it uses mCurMatchup
    /// without refreshing it, so it sees the matchup from the last refresh or from the screen info.
    /// </summary>
    private int GetNumAvailableMembers()
    {
        int numAvailableMembers = 0;

        // Fill up options
        for (int i = 0; i < mCurMatchup.members.Length; i++)
        {
            if (
                mCurMatchup.members[i] != null &&
                !string.IsNullOrEmpty(mCurMatchup.members[i].name) &&
                mCurMatchup.members[i].CanBeClaimed() &&
                mCurMatchup.members[i].GetUninjuredWrestlerCount() > 0
            )
            {
                numAvailableMembers += 1;
            }
        }

        return numAvailableMembers;
    }

    // Next = true, Prev = false
    private int GetNextPrevAvailableMember(int currentIndex, bool isNext)
    {
        // Get Valid Members
        List<int> validMemberIndexes = GetAvailableMemberIndexes();

        // Return -1 If there's no valid members
        if (validMemberIndexes.Count < 1)
        {
            return -1;
        }

        int returnValue = -1;
        
        // The wrap target for Next; e.g. valid {2,5,7} from 7 wraps to 2.
        int lowestValidIndex = validMemberIndexes[0];
        // The wrap target for Prev; e.g. valid {2,5,7} from 2 wraps to 7.
        int highestValidIndex = validMemberIndexes[validMemberIndexes.Count - 1];
        
        // Next stops at the first valid index above currentIndex. Prev keeps overwriting, so it
        // ends at the last valid index below currentIndex. With valid {2,5,7} and current 5, Next
        // gives 7 and Prev gives 2.
        for (int i = 0; i < validMemberIndexes.Count; i++)
        {
            if (isNext && validMemberIndexes[i] > currentIndex)
            {
                returnValue = validMemberIndexes[i];
                break;
            }
            if (!isNext && validMemberIndexes[i] < currentIndex)
            {
                returnValue = validMemberIndexes[i];
            }
        }

        // If IsNext, max out at first index
        if (isNext && returnValue == -1) { returnValue = lowestValidIndex; }
        // If Is Prev, Min out at last index
        if (!isNext && returnValue == -1) { returnValue = highestValidIndex; }
        
        // This should all be fallback
        return returnValue;
    }

    /// <summary>
    /// Gives the valid index whose member ID equals startingMember, or -1 when that member is
    /// missing or fails the availability test, so a claimed or fully injured starting member falls
    /// back to the first valid one.
    /// </summary>
    private int GetAvailableMemberIndexByID(string memberID)
    {
        // Get Valid Members
        List<int> validMemberIndexes = GetAvailableMemberIndexes();

        // Return -1 If there's no valid members
        if (validMemberIndexes.Count < 1)
        {
            return -1;
        }
        
        int returnValue = -1;
        
        for (int i = 0; i < validMemberIndexes.Count; i++)
        {
            int j = validMemberIndexes[i];

            if (mCurMatchup.members[j].ID == this.startingMember)
            {
                returnValue = j;
            }
        }

        return returnValue;
    }

    // Next = true, Prev = false
    private void CycleOpponent(bool isNext)
    {
        // With only one valid member, this returns the current index, and the check below then
        // leaves the carousel unchanged.
        int nextIndex = GetNextPrevAvailableMember(curOppIndex, isNext);

        if (nextIndex == -1)
        {
            
            RedrawFactionFeudData();
            // Fallback incase there's no valid opp
            return;
        }

        if (nextIndex != curOppIndex)
        {

            // Both cards are enabled so the outgoing and incoming cards stay visible during the
            // tween; CycleComplete hides the outgoing one.
            oppARoot.SetActive(true);
            oppBRoot.SetActive(true);

            curOppMember = mCurMatchup.members[nextIndex];
            curOppIndex = nextIndex;

            // The hidden card is always the one refilled: with A showing, the new opponent is
            // written into B and the A-to-B tween plays, and the reverse when B is showing.
            if (curOppCard == "A")
            {
                curOppCard = "B";
                oppB_Name.text = curOppMember.name;
                oppB_Talent.text = curOppMember.GetTotalTalent().ToString();
                oppB_Superstars.text = curOppMember.GetUninjuredWrestlerCount().ToString() + "/" + curOppMember.GetTotalWrestlerCount().ToString();

                PopulateWrestlerGrid(curOppMember.GetWrestlersAsList().ToArray(), opponentWrestlerGridB, true);

                // Tween to carousel to B-tile
                if (isNext)
                {
                    A_to_B_NextTween.PlayWithCallback(CycleComplete, true);
                }
                else
                {
                    A_to_B_PrevTween.PlayWithCallback(CycleComplete, true);
                }

            }
            else
            {
                curOppCard = "A";
                oppA_Name.text = curOppMember.name;
                oppA_Talent.text = curOppMember.GetTotalTalent().ToString();
                oppA_Superstars.text = curOppMember.GetUninjuredWrestlerCount().ToString() + "/" + curOppMember.GetTotalWrestlerCount().ToString();

                PopulateWrestlerGrid(curOppMember.GetWrestlersAsList().ToArray(), opponentWrestlerGridA, true);

                // Tween to carousel to A-tile
                if (isNext)
                {
                    B_to_A_NextTween.PlayWithCallback(CycleComplete, true);
                }
                else
                {
                    B_to_A_PrevTween.PlayWithCallback(CycleComplete, true);
                }


            }

        }

    }

    private void PopulateFirstOpponent()
    {
        // Precondition: at least one valid member exists. If none did, nextIndex would stay -1 and
        // the members lookup below would throw.
        int nextIndex = 0;

        // Populate from Prev (Should only matter on first load)

        if (string.IsNullOrEmpty(this.startingMember))
        {
            nextIndex = GetNextPrevAvailableMember(-1, true);
        }
        else
        {
            nextIndex = GetAvailableMemberIndexByID(this.startingMember);
            if (nextIndex == -1)
            {
                nextIndex = GetNextPrevAvailableMember(-1, true);
            }
        }

        oppARoot.SetActive(true);
        oppBRoot.SetActive(false);

        curOppMember = mCurMatchup.members[nextIndex];
        curOppIndex = nextIndex;
        curOppCard = "A";

        oppA_Name.text = curOppMember.name;
        oppA_Talent.text = curOppMember.GetTotalTalent().ToString();
        oppA_Superstars.text = curOppMember.GetUninjuredWrestlerCount().ToString() + "/" + curOppMember.GetTotalWrestlerCount().ToString();

        PopulateWrestlerGrid(curOppMember.GetWrestlersAsList().ToArray(), opponentWrestlerGridA, true);

        // Snaps card A to the centre anchor, because earlier tweens may have left it off-centre;
        // card B stays hidden until the first cycle.
        oppARoot.transform.localPosition = oppCenter.transform.localPosition;
    }

    /// <summary>
    /// Tween callback: hides whichever card is not curOppCard, leaving only the card that just slid
    /// in.
    /// </summary>
    private void CycleComplete()
    {

        if (curOppCard == "A")
        {
            oppBRoot.SetActive(false);
        }
        else
        {
            oppARoot.SetActive(false);
        }
    }



    // ------------------------------------------------------------------------
    // On Click
    public void OnClickBack()
    {
        CloseScreen();
    }

    public void onClickNext()
    {
        CycleOpponent(true);
    }

    public void onClickSelect()
    {
        
    }

    public void onClickPrev()
    {
        CycleOpponent(false);
    }

    public void onClickWrestler(WrestlerTileScript tile)
    {
        if (displayMode == DisplayMode.WrestlerSelection)
        {
            if (!tile.Wrestler.isDefeatedFF())
            {
                // Only wrestlers not defeated in the feud can be picked; the choice is written to
                // both the first opponent slot and the single opponent field before the popup
                // closes.
                PlayerInfoScript.Instance.StateData.OpponentWrestlers[0] = tile.Wrestler;
                PlayerInfoScript.Instance.StateData.OpponentWrestler = tile.Wrestler;
                CloseScreen();
            }
            
        }
    }

    public enum DisplayMode
    {
        MemberSelection,
        WrestlerSelection
    };

    /// <summary>
    /// Runs the same redraw as OnFocus, so a claim check can be triggered without leaving the
    /// screen.
    /// </summary>
    public void DebugTestCurOppClaimed()
    {
        RedrawFactionFeudData();
    }

    /// <summary>
    /// Closes the screen if the feud state changed since Populate, if the player's roster is
    /// defeated, or if the manager reports no opponent left to claim. Otherwise it refreshes the
    /// shown opponent and updates the Next/Prev buttons.
    /// </summary>
    public void RedrawFactionFeudData()
    {
        if (FactionFeudManager.Instance.curState != lastKnownState)
        {
            this.OnClickBack();

            return;
        }
        
        bool playerIsDefeated = FactionFeudManager.Instance.curPlayerRoster.IsDefeated();
        bool oppToClaim = FactionFeudManager.Instance.CheckIfOppsToClaim();

        if (playerIsDefeated || !oppToClaim)
        {
            this.OnClickBack();

            return;
        }
        
        if (curOppMember != null && mCurMatchup != null)
        {
            foreach (FactionFeudMember member in mCurMatchup.members)
            {
                
                // The member is looked up again by ID in the manager's current opponent matchup,
                // so claim status comes from live data rather than the cached member. The check
                // repeats once per member in mCurMatchup, so each opponent the carousel moves to
                // is also rechecked.
                this.curOppMember = FactionFeudManager.Instance.curOpponentMatchup.GetMemberByID(this.curOppMember.ID);
                if (this.curOppMember == null)
                {
                    break;
                }
                // If Member Claimed
                if (this.curOppMember != null && !this.curOppMember.CanBeClaimed())
                {
                    // The warning is skipped while a simple popup is already open, so several
                    // claimed opponents in a row produce only one message.
                    if (!SimplePopupController.Instance.IsActive)
                    {
                        SimplePopupController.Instance.ShowMessage(LORNETIALocalization.Get("!!FF_ERROR_OPP_CLAIMED"), LORNETIALocalization.Get("!!FF_ERROR_OPP_CLAIMED_DESC"));
                    }

                    // Advances to the next valid opponent. When no valid opponent is left,
                    // CycleOpponent calls this redraw again, and it then closes the screen through
                    // the checks at the top.
                    this.onClickNext();
                }
            }
        }
        UpdateNextPrevButtons();
    }

    private void UpdateNextPrevButtons()
    {
        // With fewer than two valid members there is nothing to step to, so both arrows are
        // hidden.
        if (GetNumAvailableMembers() < 2)
        {
            prevButton.SetActive(false);
            nextButton.SetActive(false);
        }
        else
        {
            prevButton.SetActive(true);
            nextButton.SetActive(true);
        }
    }

    void Update()
    {
        // Inspector test switch: cleared first so it fires once, then it appends a marker to every
        // opponent name and redraws to exercise the refresh path.
        if (testRepop)
        {
            testRepop = false;

            foreach (FactionFeudMember member in FactionFeudManager.Instance.curOpponentMatchup.members)
            {
                member.name += " updated!";
            }

            RedrawFactionFeudData();
        }
    }

    // Colorize Objects based on factionFeud Theme
    private void feudColorize()
    {

        // With no current feud, the colourised objects keep the colours they already have.
        if (FactionFeudManager.Instance.curFactionFeud != null)
        {
            this.feudColorizeArray(this.ColorizePrimary1, FactionFeudManager.Instance.curFactionFeud.primaryColor1);
            this.feudColorizeArray(this.ColorizePrimary2, FactionFeudManager.Instance.curFactionFeud.primaryColor2);
            this.feudColorizeArray(this.ColorizeSecondary1, FactionFeudManager.Instance.curFactionFeud.secondaryColor1);
            this.feudColorizeArray(this.ColorizeSecondary2, FactionFeudManager.Instance.curFactionFeud.secondaryColor2);
        }

    }

    /// <summary>
    /// An object that has both a text component and an Image gets the colour on both; one with
    /// neither is left unchanged.
    /// </summary>
    private void feudColorizeArray(GameObject[] array, Color newColor)
    {
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i] == null)
            {
                continue;
            }
            if (array[i].GetComponent<LORNETIATextMeshProUGUI>() != null)
            {
                array[i].GetComponent<LORNETIATextMeshProUGUI>().color = newColor;
            }

            if (array[i].GetComponent<Image>() != null)
            {
                array[i].GetComponent<Image>().color = newColor;
            }
        }
    }

    private void adjustTileWidth(GameObject wrestlerGrid, int maxNumRows, int numTiles)
    {
        //start the intial size of the left grid bcause that part is always visible
        if (intialWidthPlayerGrid == -1)
        {
            intialWidthPlayerGrid = playerWrestlerGrid.GetComponent<RectTransform>().GetWidth();
        }

        //start the intial size of the left grid bcause that part is always visible
        if (intialWidthOppSelGrid == -1)
        {
            intialWidthOppSelGrid = opponentWrestlerGridA.GetComponent<RectTransform>().GetWidth();
        }
        if (intialWidthWrestlerSelGrid == -1)
        {
            intialWidthWrestlerSelGrid = selectWrestlerGrid.GetComponent<RectTransform>().GetWidth();
        }

        RectTransform wrestlerGridRect = wrestlerGrid.GetComponent<RectTransform>();

        // Stays 0 for a grid that matches none of the known grids, which would set that grid's
        // width to zero.
        float intialWidthSize = 0;

        if (wrestlerGrid == playerWrestlerGrid)
        {
            intialWidthSize = intialWidthPlayerGrid;
        }
        if (wrestlerGrid == opponentWrestlerGridA || wrestlerGrid == opponentWrestlerGridB)
        {
            intialWidthSize = intialWidthOppSelGrid;
        }
        if (wrestlerGrid == selectWrestlerGrid)
        {
            intialWidthSize = intialWidthWrestlerSelGrid;
        }

        if (wrestlerGridRect != null)
        {
            //Max is 2 rows (6 wrestlers per row)
            if (maxNumRows == 2)
            {

                // Chooses a fraction of the stored width by tile count: 11 or more use full width,
                // 9–10 use 0.833, 7–8 use 0.666, 5–6 use 0.5, and 4 or fewer use 0.333. For
                // example, 7 tiles on a 600-wide grid give about 400.
                if (numTiles > 10)
                {
                    wrestlerGridRect.SetWidth(intialWidthSize);
                }
                else if (numTiles > 8)
                {
                    wrestlerGridRect.SetWidth(intialWidthSize * 0.833f);
                }
                else if (numTiles > 6)
                {
                    wrestlerGridRect.SetWidth(intialWidthSize * 0.666f);
                }
                else if (numTiles > 4)
                {
                    wrestlerGridRect.SetWidth(intialWidthSize * 0.5f);
                }
                else if (numTiles > 2)
                {
                    wrestlerGridRect.SetWidth(intialWidthSize * 0.333f);
                }
                else
                {
                    wrestlerGridRect.SetWidth(intialWidthSize * 0.333f);
                }

            }
            //Max is 3 rows (9 wrestlers per row)
            else if (maxNumRows == 3)
            {
                // Chooses a fraction of the stored width by tile count: 10 or more use full width,
                // 5–9 use 0.75, and 4 or fewer use half. For example, 5 tiles on a 800-wide grid
                // give 600.
                if (numTiles > 9)
                {
                    wrestlerGridRect.SetWidth(intialWidthSize * 1f);
                }
                else if (numTiles > 4)
                {
                    wrestlerGridRect.SetWidth(intialWidthSize * 0.75f);
                }
                else if (numTiles > 2)
                {
                    wrestlerGridRect.SetWidth(intialWidthSize * 0.5f);
                }
                else
                {
                    wrestlerGridRect.SetWidth(intialWidthSize * 0.5f);
                }
            }

        }
    }



}
