using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fight card's rewards ("frontEnd_fight_card_rewards", ScreenInfo "currentFightCard"): the
/// items of the card's reward tier, a tile each. Opened by the post-match exit of a won card match
/// (ScreenInfo "postMatchController", with the card's "rewards" tiers, the 1-based "tier" and the
/// won quest's item "rewardUnlocked"), it shows the item that match unlocked, and its close goes
/// on with that exit, back to the front end.
/// </summary>
public class FightCardRewardsController : PopupContentScreen
{
    public Transform RewardRoot;

    private PostMatchController mPostMatch;

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        FightCard card = info != null ? info.TryGet<FightCard>("currentFightCard") : null;
        mPostMatch = info != null ? info.TryGet<PostMatchController>("postMatchController") : null;
        List<FightCardRewardsData> tiers = info != null ? info.TryGet<List<FightCardRewardsData>>("rewards") : null;
        FightCardRewardsData tier = card != null ? card.GetRewardTier() : null;
        RewardRoot.DestroyAllChildren();
        if (tiers != null)
        {
            int tierIndex = info.TryGet<int>("tier") - 1;
            int unlocked = info.TryGet<int>("rewardUnlocked");
            if (tierIndex >= 0 && tierIndex < tiers.Count && unlocked < tiers[tierIndex].Items.Length)
            {
                ItemTileScript.CreateItemTile(RewardRoot).Populate(tiers[tierIndex].Items[unlocked].reward);
            }
        }
        else if (tier != null)
        {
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
