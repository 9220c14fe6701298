using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;
using TMPro;

/// <summary>
/// This script populates the Faction Feud Brawl Help Modal with the appropriate text for the current properties in the game.
/// </summary>
public class FactionFeudBrawlHelpScript : PopupContentScreen {
    public LORNETIATextMeshProUGUI ScoreDesc1Text;
    public LORNETIATextMeshProUGUI ScoreAmt1Text;
    public LORNETIATextMeshProUGUI ScoreAmt2Text;
    public LORNETIATextMeshProUGUI ScoreAmt3Text;
    public LORNETIATextMeshProUGUI ScoreAmt4Text;
    public LORNETIATextMeshProUGUI ScoreAmt5Text;
    public LORNETIATextMeshProUGUI ScoreAmt6Text;


    #region mono methods
    public override void Setup()
    {
        base.Setup();
    }
    #endregion

    // Called when the modal is pushed to the foreground, will populate the modal with the needed information
    public override System.Collections.IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        // Fields are filled before the base push routine runs, so the texts are set when the modal
        // appears.
        Populate();
        return base.PushRoutine(info);
    }


    // Populates the modal
    private void Populate()
    {
        // Get the current faction feud and its scoring
        SetTitle("!!FF_BRAWL_INFO_TITLE");
        FactionFeudData data = FactionFeudManager.Instance.curFactionFeud;
        // Every row sharing the current feud's scoring ID is read; rows with an unlisted parameter
        // or value change nothing.
        List<FactionFeudScoringData> Scoring = DataManager<FactionFeudScoringDataManager, FactionFeudScoringData>.Instance.getDataForScoringId(data.scoringID);
        foreach (FactionFeudScoringData scoringData in Scoring)
        {
            // Each 'parameter' in the Scoring table represents a different scoring field, we use a switch with the ParameterId to determine which field in the table the parameter is
            switch (scoringData.Parameter)
            {
                case "FW_Damage":
                    // The damage threshold goes into the localized header, and the points award
                    // goes into its own field.
                    ScoreDesc1Text.text = string.Format(LORNETIALocalization.Get("!!FF_BRAWL_INFO_SCORE_HEADER1"), "" + scoringData.InValue);
                    ScoreAmt1Text.text = "+ " + scoringData.OutValue;
                    break;
                case "FW_DefeatOpponent_StarRating":
                    // Star ratings 1, 2 and 3 map to the second, third and fourth score fields;
                    // other ratings are ignored.
                    switch (scoringData.InValue)
                    {
                        case 1:
                            ScoreAmt2Text.text = "+ " + scoringData.OutValue;
                            break;
                        case 2:
                            ScoreAmt3Text.text = "+ " + scoringData.OutValue;
                            break;
                        case 3:
                            ScoreAmt4Text.text = "+ " + scoringData.OutValue;
                            break;
                    }
                    break;
                case "FW_GemMatchBonus":
                    // Only matches of 4 and 5 gems are shown, in the fifth and sixth fields. If a
                    // value appears twice, the later row overwrites the earlier one.
                    switch (scoringData.InValue)
                    {
                        case 4:
                            ScoreAmt5Text.text = "+ " + scoringData.OutValue;
                            break;
                        case 5:
                            ScoreAmt6Text.text = "+ " + scoringData.OutValue;
                            break;
                    }
                    break;
            }


        }

    }
}
