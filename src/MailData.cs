using System;
using System.Collections.Generic;
using MisaFen;

/// <summary>
/// One mail of a mailbox. Reward mails carry their notification in CustomData ("notify_id",
/// "tourney", "fame_idx", ...), read by ICMultiplayer.CreateNotification.
/// Server form: { "id", "subject", "body", "ts" (Unix seconds), "read", "claimed", "has_reward",
/// "custom_data": { ... } }.
/// </summary>
public class MailData
{
    public MailData(Mailbox inMailbox, Dictionary<string, object> dict)
    {
        Mailbox = inMailbox;
        Id = dict.LoadString("id", string.Empty);
        Subject = dict.LoadNullableString("subject");
        Body = dict.LoadNullableString("body");
        Date = dict.LoadLong("ts", 0);
        IsRead = dict.LoadBool("read", false);
        IsClaimed = dict.LoadBool("claimed", false);
        HasReward = dict.LoadBool("has_reward", false);
        CustomData = dict.TryLoadDict("custom_data") ?? new Dictionary<string, object>();
    }

    public Mailbox Mailbox { get; private set; }
    public string Id { get; private set; }
    public string Subject { get; set; }
    public string Body { get; set; }

    /// <summary>
    /// When the mail was sent, Unix seconds.
    /// </summary>
    public long Date { get; private set; }

    public bool IsRead { get; set; }
    public bool IsClaimed { get; set; }
    public bool HasReward { get; private set; }
    public Dictionary<string, object> CustomData { get; private set; }

    public bool HasCustomData
    {
        get { return CustomData != null && CustomData.Count > 0; }
    }
}
