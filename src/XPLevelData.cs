using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Where an XP total stands in a level table: the level reached, the XP needed for it and for the
/// next one, and the progress through the current level. At the level cap the "to pass" and
/// "remaining" values are Int32.MaxValue and the progress is full.
/// </summary>
public class XPLevelData
{
    public int mCurrentXP;
    public int mCurrentLevel;
    public int mMaxLevel;
    public bool mIsAtMaxLevel;
    public int mXPToReachCurrentLevel;
    public int mXPToPassCurrentLevel;
    public int mXPToReachMaxLevel;
    public int mTotalXPInCurrentLevel;
    public int mXPEarnedWithinCurrentLevel;
    public int mRemainingXPToLevelUp;
    public float mPercentThroughCurrentLevel;

    /// <summary>
    /// Shows the level, the XP ("earned / needed" within the level, or the total XP when
    /// showTotalXP is set), the next level and the progress bar; any of them may be null.
    /// </summary>
    public void PopulateUI(bool showTotalXP, LORNETIATextMeshProUGUI levelText, LORNETIATextMeshProUGUI xpText, LORNETIATextMeshProUGUI nextLevelText, Image progressBar)
    {
        if (levelText != null)
        {
            levelText.text = mCurrentLevel.ToString();
        }
        if (xpText != null)
        {
            if (showTotalXP)
            {
                xpText.text = mCurrentXP.ToString();
            }
            else if (mIsAtMaxLevel)
            {
                xpText.text = MisaFen.LORNETIALocalization.Get("!!MAX");
            }
            else
            {
                xpText.text = mXPEarnedWithinCurrentLevel + " / " + mTotalXPInCurrentLevel;
            }
        }
        if (nextLevelText != null)
        {
            nextLevelText.text = mIsAtMaxLevel ? string.Empty : (mCurrentLevel + 1).ToString();
        }
        if (progressBar != null)
        {
            progressBar.fillAmount = mPercentThroughCurrentLevel;
        }
    }
}
