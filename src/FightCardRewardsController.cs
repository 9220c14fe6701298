using System.Collections;
using UnityEngine;

/// <summary>
/// A fight card's rewards ("frontEnd_fight_card_rewards", ScreenInfo "currentFightCard"): the
/// items of the card's reward tier, a tile each. Opened by the post-match exit of a won card match
/// (ScreenInfo "postMatchController"), its close goes on with that exit, back to the front end.
/// </summary>
public class FightCardRewardsController : PopupContentScreen
{
    public Transform RewardRoot;

    private PostMatchController mPostMatch;

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        FightCard card = info != null ? info.TryGet<FightCard>("currentFightCard") : null;
        mPostMatch = info != null ? info.TryGet<PostMatchController>("postMatchController") : null;
        FightCardRewardsData tier = card != null ? card.GetRewardTier() : null;
        if (tier != null)
        {
            RewardRoot.DestroyAllChildren();
            foreach (FightCardRewardsData.RewardItem item in tier.Items)
            {
                ItemTileScript.CreateItemTile(RewardRoot).Populate(item.reward);
            }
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
