using System;
using System.Collections.Generic;
using MisaFen;

/// <summary>
/// The player's mailboxes by category, their fetches, and the rewards of the last claim.
/// Replies come as ICMP messages (handled in ICMultiplayer): GET_MAIL carries one mailbox
/// { "category", "mails": [ ... ] }, NEW_MAIL the category that has new mail, and
/// CLAIM_MAIL_REWARDS the rewards of the claimed mails { itemId: amount }.
/// </summary>
public class MailManager : Singleton<MailManager>
{
    private readonly Dictionary<string, Mailbox> mMailboxes = new Dictionary<string, Mailbox>();
    private readonly HashSet<string> mFetching = new HashSet<string>();

    /// <summary>
    /// A fetch of the mailbox has finished (also after a failure).
    /// </summary>
    public event Action<Mailbox> OnFetchComplete;

    /// <summary>
    /// New contents of the mailbox have arrived.
    /// </summary>
    public event Action<Mailbox> OnReceiveMail;

    /// <summary>
    /// The server told of new mail in the mailbox.
    /// </summary>
    public event Action<Mailbox> OnNotifyNewMail;

    /// <summary>
    /// Rewards of the last claim (item id to amount); null until the claim's reply is in.
    /// </summary>
    public Dictionary<string, object> RewardsDict;

    /// <summary>
    /// Rewards of every claim of one claiming run, for the reward screen.
    /// </summary>
    public List<Dictionary<string, object>> allRewardsDict = new List<Dictionary<string, object>>();

    public MailData CurrentMailContext { get; set; }
    public WPNotification CurrentRewardContext { get; set; }

    /// <summary>
    /// The mailbox of the category, empty until fetched.
    /// </summary>
    public Mailbox GetMailBox(string category)
    {
        Mailbox box;
        if (!mMailboxes.TryGetValue(category, out box))
        {
            box = new Mailbox(category);
            mMailboxes[category] = box;
        }
        return box;
    }

    /// <summary>
    /// The fetch of a mailbox, for the caller to execute.
    /// </summary>
    public TFServerOp FetchMailbox(string category, MessageCallback callback)
    {
        mFetching.Add(category);
        return Multiplayer.Multiplayer.GetMail(Singleton<SessionManager>.Instance.theSession, category, (success, dict) =>
        {
            mFetching.Remove(category);
            if (OnFetchComplete != null)
            {
                OnFetchComplete(GetMailBox(category));
            }
            if (callback != null)
            {
                callback(success, dict);
            }
        });
    }

    /// <summary>
    /// Fetches the mailbox now; false when no fetch was started (no mailbox, no session yet, or
    /// a fetch of it is already running), so the caller uses the contents it has.
    /// </summary>
    public bool FetchMailboxNow(Mailbox box, MessageCallback callback = null)
    {
        if (box == null || !Singleton<SessionManager>.Instance.IsReady() || mFetching.Contains(box.Category))
        {
            return false;
        }
        FetchMailbox(box.Category, callback).Execute();
        return true;
    }

    /// <summary>
    /// Takes a GET_MAIL reply: the mailbox's mails are replaced by the ones sent (a mail already held
    /// stays the same object: the mail screen's tiles read and mark it).
    /// </summary>
    public void ProcessMailbox(Dictionary<string, object> data)
    {
        Mailbox box = GetMailBox(data.LoadString("category", string.Empty));
        List<MailData> mails = new List<MailData>();
        List<object> rawMails = data.TryLoadList<object>("mails");
        if (rawMails != null)
        {
            foreach (object raw in rawMails)
            {
                Dictionary<string, object> mail = raw as Dictionary<string, object>;
                if (mail != null)
                {
                    MailData held = box.List.Find(m => m.Id == mail.LoadString("id", string.Empty));
                    mails.Add(held ?? new MailData(box, mail));
                }
            }
        }
        box.OverrideList(mails);
        SetStackCounts();
        if (OnReceiveMail != null)
        {
            OnReceiveMail(box);
        }
    }

    public void NotifyNewMail(string category)
    {
        if (OnNotifyNewMail != null)
        {
            OnNotifyNewMail(GetMailBox(category));
        }
    }

    public void ReadMail(MailData mail)
    {
        mail.IsRead = true;
        SetStackCounts();
    }

    /// <summary>
    /// Removes the mail from its mailbox here; the caller tells the server.
    /// </summary>
    public void DeleteMail(MailData mail)
    {
        if (mail.Mailbox != null)
        {
            mail.Mailbox.List.Remove(mail);
        }
        SetStackCounts();
    }

    /// <summary>
    /// The mail badges (the main menu's mail button, the mail screen's tabs): unread mails and
    /// unread reward mails.
    /// </summary>
    private void SetStackCounts()
    {
        Singleton<StackCountManager>.Instance.Set(StackCountType.Stack_MailMessages, GetUnreadMailCount());
        Singleton<StackCountManager>.Instance.Set(StackCountType.Stack_MailRewards, GetUnreadRewardCount());
    }

    /// <summary>
    /// Credits the rewards of the last claim (RewardsDict) to the player's inventory.
    /// </summary>
    public void AddRewards()
    {
        if (RewardsDict == null)
        {
            return;
        }
        WPAnalyticsTransaction transaction = new WPAnalyticsTransaction("rewards", "add");
        foreach (KeyValuePair<string, object> reward in RewardsDict)
        {
            RewardEntry entry = new RewardEntry(reward.Key, Convert.ToInt32(reward.Value));
            if (entry.ItemRewarded != null)
            {
                Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.AddRewardInventoryItemLocal(entry, transaction);
            }
        }
    }

    /// <summary>
    /// Unclaimed fame milestone mails of the current tournament (leaderboard rewards left out).
    /// </summary>
    public int GetUnclaimedFameRewards()
    {
        PVPTournamentEntry tournament = ICMultiplayer.lastActiveTournamentEntry;
        if (tournament == null)
        {
            return 0;
        }
        int count = 0;
        foreach (MailData mail in GetMailBox("PVP").List)
        {
            bool current = mail.CustomData.ContainsKey("tourney") && Convert.ToString(mail.CustomData["tourney"]) == tournament.TournamentID;
            bool leaderboardReward = mail.CustomData.LoadString("notify_id", string.Empty) == "LeaderboardReward";
            if (current && !mail.IsClaimed && !leaderboardReward)
            {
                count++;
            }
        }
        return count;
    }

    public int GetUnreadMailCount()
    {
        return GetMailBox("Inbox").List.FindAll(m => !m.IsRead).Count;
    }

    /// <summary>
    /// Unread mails of the reward mailboxes.
    /// </summary>
    public int GetUnreadRewardCount()
    {
        return GetMailBox("PVP").List.FindAll(m => !m.IsRead).Count + GetMailBox("FACTIONFEUD").List.FindAll(m => !m.IsRead).Count;
    }
}
