using System.Collections;
using MisaFen;
using TMPro;

/// <summary>
/// A fight card's results ("frontEnd_fight_card_results", pushed by FightCardManager when the card
/// ends, and "frontEnd_fight_card_lose_match", by the post-match exit of a lost card match; ScreenInfo
/// "currentFightCard"): the card's name and the matches won on it. Opened from the post-match
/// (ScreenInfo "postMatchController"), its close goes on with that exit, back to the front end.
/// </summary>
public class FightCardResultsController : PopupContentScreen
{
    public LORNETIATextMeshProUGUI MatchesWon;

    private PostMatchController mPostMatch;

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        FightCard card = info != null ? info.TryGet<FightCard>("currentFightCard") : null;
        mPostMatch = info != null ? info.TryGet<PostMatchController>("postMatchController") : null;
        if (card != null)
        {
            SetTitle(LORNETIALocalization.Get(card.League.Name).ToUpper());
            MatchesWon.text = LORNETIALocalization.Get("!!FC_MATCHES_WON") + ": " + card.GetNextUnlockedQuestIndex();
        }
        return base.PushRoutine(info);
    }

    public override void CloseScreen()
    {
        base.CloseScreen();
        if (mPostMatch != null)
        {
            PostMatchController postMatch = mPostMatch;
            mPostMatch = null;
            postMatch.OnClickExitFightCard();
        }
    }
}
