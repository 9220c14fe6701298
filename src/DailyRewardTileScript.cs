/*
 * Fills one daily reward tile with the day number and the day's reward. For each reward that has
 * an item, it sets the title, switches between the today and default colours and backgrounds, and
 * rebuilds one item tile under mNodeRoot. The item node is cleared for each such reward, so a day
 * with several rewards ends up showing the last one.
 */
using Multiplayer;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

using TMPro;
using MisaFen;

public class DailyRewardTileScript : MonoBehaviour
{
    public UITweenController ShowTween;
    public UITweenController HideTween;

    [SerializeField]
    private LORNETIATextMeshProUGUI mTextDay;

    [SerializeField]
    private LORNETIATextMeshProUGUI mTextTitle;

    [SerializeField]
    private LORNETIATextMeshProUGUI mTextDescription;

    [SerializeField]
    private GameObject mDefaultItem;

    [SerializeField]
    private GameObject mTodayItem;

    [SerializeField]
    private GameObject mKeyItem;

    [SerializeField]
    private GameObject mNodeRoot;

    [SerializeField]
    private GameObject DefaultBG;

    [SerializeField]
    private GameObject HighlightBG;

    [SerializeField]
    private Color DefaultTextColor;

    [SerializeField]
    private Color HighlightTextColor;

    private DailyRewardData mReward = null;
    private bool mEquip = false;

    void Start()
    {

    }

    public bool EquipStatus
    {
        get
        {
            return mEquip;
        }
    }

    public void Populate(DailyRewardData _reward, bool _today)
    {
        mReward = _reward;

        // The shown day is one more than the ID. ID "0" shows "1", and an ID that fails to parse
        // also shows "1", because TryParse writes 0 first.
        int iDayCount = 1;
        int.TryParse(mReward.ID, out iDayCount);
        iDayCount++;

        mTextDay.text = iDayCount.ToString();

        foreach (DailyRewardEntry anEntry in mReward.DailyRewardEntries)
        {
            if (anEntry != null)
            {
                foreach (RewardEntry aReward in anEntry.RewardEntries)
                {
                    // Rewards without an item are skipped. If none have one, the title, colours
                    // and item area keep their prefab state.
                    if (aReward != null && aReward.ItemRewarded != null)
                    {
                        mTextTitle.text = aReward.ItemRewarded.GetItemName();

                        if (_today)
                        {
                            mTextDay.color = HighlightTextColor;
                            mTextTitle.color = HighlightTextColor;
                            DefaultBG.SetActive(false);
                            HighlightBG.SetActive(true);
                        }
                        else
                        {
                            mTextDay.color = DefaultTextColor;
                            mTextTitle.color = DefaultTextColor;
                            DefaultBG.SetActive(true);
                            HighlightBG.SetActive(false);
                        }

                        // Clears the previous item tile so only one stays under the node.
                        mNodeRoot.transform.DestroyAllChildren();

                        ItemTileScript anItemTile = ItemTileScript.CreateItemTile(mNodeRoot.transform);
                        if (anItemTile != null)
                        {
                            anItemTile.Populate(aReward, ItemNumberOrientation.OnRight, -1);
                        }
                    }
                }
            }
        }
    }

}
