using TMPro;
using UnityEngine;

/// <summary>
/// The details tab of the superstar hub (stats, XP items, level up). isAnimating is true while its
/// level up presentation or an XP item's use animation plays (the tutorial waits on it).
/// </summary>
public class RosterSuperstarDetailsController : UITabScreen
{
    public const string INFO_WRESTLER = "wrestler";

    public UITweenController LevelUpTween;
    public LORNETIATextMeshProUGUI levelText;

    private WrestlerItem mWrestler;

    public bool isAnimating
    {
        get
        {
            if (LevelUpTween != null && LevelUpTween.AnyTweenPlaying())
            {
                return true;
            }
            foreach (RosterSuperstarXPSpinner spinner in GetComponentsInChildren<RosterSuperstarXPSpinner>())
            {
                if (spinner.OnUseTween != null && spinner.OnUseTween.AnyTweenPlaying())
                {
                    return true;
                }
            }
            return false;
        }
    }

    public override void Populate(UIScreen.ScreenInfo info)
    {
        if (info != null)
        {
            mWrestler = info.TryGet<WrestlerItem>(INFO_WRESTLER);
        }
        if (mWrestler != null && levelText != null)
        {
            levelText.text = mWrestler.Level.ToString();
        }
    }
}
