using System.Collections.Generic;
using MisaFen;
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
        // The spinners take the XP currencies in table order.
        RosterSuperstarXPSpinner[] spinners = GetComponentsInChildren<RosterSuperstarXPSpinner>();
        List<JaegerXPCurrencyValues> values = JaegerXPCurrencyValuesDataManager.Instance.GetDatabase();
        for (int i = 0; i < spinners.Length && i < values.Count; i++)
        {
            spinners[i].Populate(values[i].Currency);
        }
    }

    /// <summary>
    /// Spends the XP items chosen in the spinners on the wrestler, when they reach its next level.
    /// </summary>
    public void OnClickLevelUp()
    {
        Dictionary<string, int> xpItems = new Dictionary<string, int>();
        foreach (RosterSuperstarXPSpinner spinner in GetComponentsInChildren<RosterSuperstarXPSpinner>())
        {
            if (spinner.usedAmount > 0)
            {
                xpItems[spinner.currency.ID] = spinner.usedAmount;
            }
        }
        LevelUpWrestler(mWrestler, xpItems);
    }

    /// <summary>
    /// Sends the level up (XP currency id to amount) when the items are worth at least the XP to
    /// the wrestler's next level and the rank cap allows it; the reply updates the wrestler.
    /// </summary>
    public void LevelUpWrestler(WrestlerItem wrestler, Dictionary<string, int> xpItems)
    {
        int xp = 0;
        foreach (KeyValuePair<string, int> item in xpItems)
        {
            xp += JaegerXPCurrencyValuesDataManager.Instance.CalcXPValue(item.Key, item.Value);
        }
        if (!wrestler.CanLevelup() || xp < JaegerLevelDataManager.Instance.CalcLevelUpXPCost((int)wrestler.Xp, wrestler.Level + 1))
        {
            return;
        }
        TFServerOp op = Multiplayer.Multiplayer.LevelUpWrestler(SessionManager.Instance.theSession, wrestler.Form.ID, xpItems, LevelUpCallback);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.LEVEL_UP_WRESTLER, delegate (ICMPMessageType messageType)
        {
            return true;
        }, op);
        op.Execute();
    }

    /// <summary>
    /// A good reply shows the new level and plays the level up presentation.
    /// </summary>
    private void LevelUpCallback(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            if (mWrestler != null && levelText != null)
            {
                levelText.text = mWrestler.Level.ToString();
            }
            foreach (RosterSuperstarXPSpinner spinner in GetComponentsInChildren<RosterSuperstarXPSpinner>())
            {
                spinner.RefreshOwnedAmount();
            }
            if (LevelUpTween != null)
            {
                LevelUpTween.Play();
            }
        }
    }
}
