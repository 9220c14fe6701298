/*
 * Shows one reward mail in a list: Populate rebuilds up to four reward icons from the mail's
 * custom data, then sets the title, check mark, claim button and unread marker. Claiming sends a
 * claim request for this mail, calls BlockTillMessage for the claim message type, and marks the
 * mail read locally and on the server. On success, a coroutine waits until MailManager.RewardsDict
 * is set again after OnClaimClicked reset it to null, then queues the reward-earned screen.
 * Clicking the tile passes the mail and its parsed notification to MailManager before the reveal
 * screen is pushed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;
using TMPro;
using Multiplayer;

public class MailRewardTileScript : MailBaseTileScript
{
    
    public HorizontalLayoutGroup RewardGrid;
    public LayoutElement PrefabRewardItem;
    public MailRewardTileCell cell;
    /// <summary>
    /// Set in Populate only when the mail has custom data; otherwise it keeps whatever an earlier
    /// Populate call assigned.
    /// </summary>
    WPNotification mNotification;

    public GameObject ClaimButtonGroup;
    public AudioClip clickSound;
    public GameObject RewardGradientCover;

    public MailMainController MailMain
    {
        get
        {
            return UIManager.Instance.TryGetScreen<MailMainController>();
        }
    }
    
    public virtual void Populate(MailRewardTileCell _cell)
    {
        cell = _cell;
        MailData mail = cell.MailData;
        mMailData = mail;

        // Old icons are removed first, so a reused tile never shows the previous mail's rewards.
        // For a mail without custom data the method returns here, leaving the title, check mark
        // and buttons untouched.
        RewardGrid.transform.DestroyAllChildren();
        if (!mail.HasCustomData)
        {
            return;
        }

        mNotification = ICMultiplayer.Instance.CreateNotification(mail.CustomData);

        if (mNotification is WPNotificationGeneralReward)
        {
            int limit = 0;
            WPNotificationGeneralReward MailContext = mNotification as WPNotificationGeneralReward;
            foreach (var aReward in MailContext.rewards)
            {
                // The limit only rises after an icon is built, so a reward that throws
                // ArgumentException doesn't use a slot. With six rewards where the second throws,
                // rewards 1, 3, 4 and 5 are shown.
                if (limit < 4) // cut off limit of rewards
                {
                    try
                    {
                        // Instantiate Grid Cell for rewards 
                        RewardEntry rewardEntry = new RewardEntry(aReward, null, null, -1, false);
                        GameObject newRewardIcon = RewardGrid.transform.InstantiateAsChild(PrefabRewardItem.gameObject);
                        var rs = newRewardIcon.GetComponent<MailRewardRewardItemTileScript>();
                        rs.Populate(rewardEntry);
                        limit++;
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }

            // This uses the raw reward count, not the number of icons built, so four rewards turn
            // the cover on even if one icon failed.
            if (MailContext.rewards.Count > 3)
            {
                RewardGradientCover.SetActive(true);
            }
            else
            {
                RewardGradientCover.SetActive(false);
            }
        }
        else // Not a custom reward mail sent via codebase
        {
            // Mails whose data isn't a general reward are flagged claimed, which hides the claim
            // button below.
            mail.IsClaimed = true;
        }

        TitleText.text = LORNETIALocalization.Get(mail.Subject);
        
        SetCheckMark(cell.Selected);

        if (ClaimButtonGroup != null)
        {
            ClaimButtonGroup.SetActive(!mail.IsClaimed);
        }

        if (UnreadStackObject != null)
        {
            UnreadStackObject.SetActive(!mail.IsRead);
        }
        
    }

    public void OnClaimClicked()
    {
        // Resetting to null makes RewardEarnedOpenSequence wait for a fresh value rather than
        // reuse the previous claim's rewards.
        MailManager.Instance.RewardsDict = null; // reset
        MailManager.Instance.allRewardsDict.Clear();
        

        var MailServerOp = Multiplayer.Multiplayer.ClaimMailRewards(SessionManager.Instance.theSession, new string[] { mMailData.Id }, new MessageCallback(RewardClaimCallback));
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.CLAIM_MAIL_REWARDS, null, MailServerOp);
        MailServerOp.Execute();
                
        MailManager.Instance.ReadMail(mMailData);
        Multiplayer.Multiplayer.ReadMail(SessionManager.Instance.theSession, mMailData.Id, null).Execute();

        if (UnreadStackObject != null)
        {
            UnreadStackObject.SetActive(false);
        }
        
        LORNETIASoundPlayer.Instance.PlayOneShot(clickSound, false);
    }

    void RewardClaimCallback(bool success, Dictionary<string, object> dict)
    {
        // On failure the mail stays unclaimed and no reward screen is queued.
        if (!success) { return; }

        mMailData.IsClaimed = true;
        StartCoroutine(RewardEarnedOpenSequence());
    }

    IEnumerator RewardEarnedOpenSequence()
    {
        
        // Checks once per frame. No code here sets RewardsDict, so the wait ends only when other
        // code fills it.
        while (MailManager.Instance.RewardsDict == null)
        {
            yield return null;
        }

        // The entry is added to the list that OnClaimClicked cleared, so the list holds only this
        // claim's rewards.
        MailManager.Instance.allRewardsDict.Add(MailManager.Instance.RewardsDict);
        MailManager.Instance.AddRewards();
        UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_mailRewardEarned"), null);
    }

    public override void OnClicked()
    {
        MailManager.Instance.CurrentMailContext = mMailData;
        MailManager.Instance.CurrentRewardContext = mNotification;

        UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_mailReveal"), null);
        if (UnreadStackObject != null)
        {
            UnreadStackObject.SetActive(false);
        }
    }

    public void OnCheckMarkClicked()
    {
        cell.Selected= !cell.Selected;
        SetCheckMark(cell.Selected);
        MailMain.UpdateMultiSelectionButtons();
    }

}
