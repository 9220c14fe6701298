using System.Collections;
using MisaFen;
using TMPro;

/// <summary>
/// An opened mail ("frontEnd_mailReveal"): the mail the tile set as MailManager.CurrentMailContext,
/// its subject as the title and its text. Opening it marks the mail read, here and on the server.
/// </summary>
public class MailRevealController : PopupContentScreen
{
    public LORNETIATextMeshProUGUI BodyText;

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        MailData mail = Singleton<MailManager>.Instance.CurrentMailContext;
        if (mail != null)
        {
            SetTitle(mail.Subject);
            if (BodyText != null)
            {
                BodyText.text = LORNETIALocalization.Get(mail.Body);
            }
            if (!mail.IsRead)
            {
                Singleton<MailManager>.Instance.ReadMail(mail);
                Multiplayer.Multiplayer.ReadMail(Singleton<SessionManager>.Instance.theSession, mail.Id, null).Execute();
            }
        }
        return base.PushRoutine(info);
    }
}
