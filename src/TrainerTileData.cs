/*
 * Holds the scroller entry for one wrestler in the trainer list: the trainee it trains, a cached
 * buff list, and a display state worked out by UpdateStateAndBuffList.
 */
using UnityEngine;
using MisaFen;

public class TrainerTileData : ScrollerDataBase
{
    public WrestlerItem wrestler;
    public WrestlerItem target_ss;
    public TrainerData.TrainerState state = TrainerData.TrainerState.NoBuff;
    public float fEffectiveness = 1.0f;
    public bool bPreview = false;
    public string LootID = null;

    public System.Collections.Generic.List<BuffData> list = null;

    public TrainerTileData(WrestlerItem data)
    {
        wrestler = data;
    }

    public event System.Action<TrainerTileData> onClick;
    public void OnClick()
    {
        if (HasOnClick())
        {
            onClick(this);
        }
    }
    public bool HasOnClick()
    {
        return onClick != null;
    }

    /// <summary>
    /// The user buff list is fetched only while list is null and reused afterwards, so set it to
    /// null to refresh. Preview entries become NotAvailable. Otherwise a trainee makes the entry
    /// InTrain, or Set when that trainee's form ID matches _cw. No trainee and no buffs gives
    /// NoBuff, and anything else is Available.
    /// </summary>
    public void UpdateStateAndBuffList(WrestlerItem _cw)
    {
        state = TrainerData.TrainerState.NoBuff;

        if (list == null)
        {
            list = DataManager<TrainerDataManager, TrainerData>.Instance.GetActiveBuffAsTrainer(wrestler);    // update list
            list = DataManager<TrainerDataManager, TrainerData>.Instance.GetFilteredBuff(list, TrainerData.TrainerType.User);
        }

        if (!bPreview)
        {
            state = TrainerData.TrainerState.Available;

            if (target_ss != null)
            {
                state = TrainerData.TrainerState.InTrain;
            }
            else if (list.Count <= 0)
            {
                state = TrainerData.TrainerState.NoBuff;
            }

            if (state == TrainerData.TrainerState.InTrain && _cw != null && target_ss != null && target_ss.Form.ID == _cw.Form.ID)
            {
                state = TrainerData.TrainerState.Set;
            }
        }
        else
        {
            state = TrainerData.TrainerState.NotAvailable;
        }
    }
}
