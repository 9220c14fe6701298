/*
 * Populate binds a cell and its mail, fills in the localized subject and body, and sets the check
 * mark and the unread marker. A tap hands the mail to MailManager and queues the reveal screen.
 * The check mark toggles the cell's selection and asks the mail screen to refresh its multi-select
 * buttons.
 */
using MisaFen;
using TMPro;
using UnityEngine;

/// <summary>
/// A plain message in the mailbox: subject, text, unread marker and multi-select check mark.
/// Tapping opens the mail.
/// </summary>
public class MailMessageTileScript : MailBaseTileScript
{
    public MailMessageTileCell cell;

    public MailMainController MailMain
    {
        get { return UIManager.Instance.TryGetScreen<MailMainController>(); }
    }

    public void Populate(MailMessageTileCell _cell)
    {
        cell = _cell;
        mMailData = _cell != null ? _cell.MailData : null;
        // With no cell or no mail, the texts keep whatever an earlier Populate wrote.
        if (mMailData == null)
        {
            return;
        }
        if (TitleText != null)
        {
            TitleText.text = LORNETIALocalization.Get(mMailData.Subject);
        }
        if (DescText != null)
        {
            DescText.text = LORNETIALocalization.Get(mMailData.Body);
        }
        SetCheckMark(cell.Selected);
        UpdateStack();
    }

    /// <summary>
    /// Shows the unread marker while the mail is unread.
    /// </summary>
    public void UpdateStack()
    {
        if (UnreadStackObject != null && mMailData != null)
        {
            UnreadStackObject.SetActive(!mMailData.IsRead);
        }
    }

    public override void OnClicked()
    {
        if (mMailData == null)
        {
            return;
        }
        // The mail travels through CurrentMailContext, not through ScreenInfo; the push passes
        // null.
        MailManager.Instance.CurrentMailContext = mMailData;
        UIManager.Instance.QueuePush("frontEnd_mailReveal", null);
        if (UnreadStackObject != null)
        {
            // Only the marker is hidden. IsRead is not changed here, so a later UpdateStack shows
            // whatever IsRead then holds.
            UnreadStackObject.SetActive(false);
        }
    }

    public void OnCheckMarkClicked()
    {
        if (cell == null)
        {
            return;
        }
        cell.Selected = !cell.Selected;
        SetCheckMark(cell.Selected);
        if (MailMain != null)
        {
            MailMain.UpdateMultiSelectionButtons();
        }
    }
}
