/*
 * Base component for a mail tile. It holds the text fields, tweens and unread marker, keeps the
 * shown MailData for subclasses, and fades a check mark in or out.
 */
using UnityEngine;
using TMPro;

public class MailBaseTileScript : MonoBehaviour {
    public UITweenController ShowTween;
    public UITweenController HideTween;
    public LORNETIATextMeshProUGUI SenderName;
    public LORNETIATextMeshProUGUI TitleText;
    public LORNETIATextMeshProUGUI DescText;
    public GameObject UnreadStackObject;

    protected MailData mMailData;
    public MailData MailData { get { return mMailData; } }

    public GameObject CheckMark;
    public FadeVisibility CheckMark_fader;

    public virtual void Populate(MailData data) {
    }

    public void SetCheckMark( bool _tf ) {
        // On the first call the fader is created and its target is set to the opposite of the
        // requested state, so SetVisible then changes from that state.
        if (CheckMark_fader == null) {
            CheckMark_fader = FadeVisibility.InitFader(gameObject, CheckMark, CheckMark_fader);
            CheckMark_fader.SetTargetActive(!_tf);
        }

        CheckMark_fader.SetVisible(_tf);
    }

    public void OnDelete()
    {
    }

    public void OnCheckbox()
    {

    }

    public virtual void OnClicked()
    {
    }
}
