using System;
using System.Collections.Generic;
using MisaFen;
using TMPro;
using UnityEngine;

/// <summary>
/// One fame milestone award on the PVP hub: the fame needed and the rewards; an award earned but not
/// yet claimed (its reward mail) shows a claim button that claims the mail's rewards on the server
/// and shows them. The hub plays ShiftPositionTween to slide the awards after a claim.
/// </summary>
public class FameAwardCellScript : MonoBehaviour
{
    public LORNETIATextMeshProUGUI famePointText;
    public Transform rewardRoot;
    public GameObject claimGroup;
    public GameObject firstCellDecoration;
    public GameObject lastCellDecoration;
    public UITweenController ShiftPositionTween;
    public UITweenController ClaimTween;

    /// <summary>
    /// Run when the award is tapped.
    /// </summary>
    public event Action onClickAwards;

    public PVPMilestoneEntry Entry { get; private set; }

    private MailData mClaimMail;
    private Vector3 mStartPosition;
    private bool mPositionSaved;

    public int FamePointRequired
    {
        get { return Entry != null ? Entry.FamePointRequired : 0; }
    }

    public void Populate(PVPMilestoneEntry entry, bool isFirst, bool isLast, bool showRewards, MailData claimMail)
    {
        Entry = entry;
        mClaimMail = claimMail;
        if (!mPositionSaved)
        {
            mStartPosition = transform.localPosition;
            mPositionSaved = true;
        }
        if (famePointText != null)
        {
            famePointText.text = entry != null ? entry.FamePointRequired.ToString() : string.Empty;
        }
        if (firstCellDecoration != null)
        {
            firstCellDecoration.SetActive(isFirst);
        }
        if (lastCellDecoration != null)
        {
            lastCellDecoration.SetActive(isLast);
        }
        if (rewardRoot != null)
        {
            rewardRoot.DestroyAllChildren();
            if (showRewards && entry != null)
            {
                foreach (RewardEntry reward in entry.RewardEntries)
                {
                    ItemTileScript.CreateItemTile(rewardRoot).Populate(reward, ItemNumberOrientation.Overlapping);
                }
            }
        }
        if (claimGroup != null)
        {
            claimGroup.SetActive(claimMail != null && !claimMail.IsClaimed);
        }
    }

    /// <summary>
    /// Puts the cell back where it was before the shift tween.
    /// </summary>
    public void ResetState()
    {
        if (ShiftPositionTween != null)
        {
            ShiftPositionTween.StopAndReset();
        }
        if (mPositionSaved)
        {
            transform.localPosition = mStartPosition;
        }
    }

    public void OnClickAward()
    {
        if (onClickAwards != null)
        {
            onClickAwards();
        }
    }

    /// <summary>
    /// Claims the award's reward mail; the rewards are shown once the server has sent them.
    /// </summary>
    public void OnClickClaim()
    {
        if (mClaimMail == null || mClaimMail.IsClaimed)
        {
            return;
        }
        TFServerOp op = Multiplayer.Multiplayer.ClaimMailRewards(Singleton<SessionManager>.Instance.theSession, new string[] { mClaimMail.Id }, RewardClaimCallback);
        Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.CLAIM_MAIL_REWARDS, null, op);
        op.Execute();
        Singleton<MailManager>.Instance.ReadMail(mClaimMail);
        Multiplayer.Multiplayer.ReadMail(Singleton<SessionManager>.Instance.theSession, mClaimMail.Id, null).Execute();
    }

    private void RewardClaimCallback(bool success, Dictionary<string, object> dict)
    {
        if (!success)
        {
            return;
        }
        mClaimMail.IsClaimed = true;
        if (claimGroup != null)
        {
            claimGroup.SetActive(false);
        }
        if (ClaimTween != null)
        {
            ClaimTween.Play();
        }
        Singleton<MailManager>.Instance.AddRewards();
        Singleton<UIManager>.Instance.QueuePush("frontEnd_mailRewardEarned", null);
    }
}
