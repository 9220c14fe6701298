using System.Collections.Generic;

/// <summary>
/// The mails of one category ("Inbox", "PVP", "FACTIONFEUD") as last fetched.
/// </summary>
public class Mailbox
{
    public Mailbox(string inCategory)
    {
        Category = inCategory;
        List = new List<MailData>();
    }

    public string Category { get; private set; }

    public List<MailData> List { get; private set; }

    /// <summary>
    /// Replaces the mails with the given ones (e.g. only those a screen could read).
    /// </summary>
    public void OverrideList(List<MailData> mails)
    {
        List = mails;
    }
}
