/*
 * Popup for the RPS wheel. On push it loads the wheel texture on demand from the "rpsWheel" path,
 * if the image is assigned, and sets the title. Back closes the screen outside battle; in battle
 * it plays the outro tween instead and does nothing when there is no tween.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MisaFen;
using UnityEngine.UI;

public class RPSPopupController : PopupContentScreen
{
    [Header("PVP Hub Panel")]
    public Image WheelSprite;

    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        if(WheelSprite != null)
        {
            string path = DataManager<ODLMiscDataManager, ODLMiscData>.Instance.GetODLPath("rpsWheel");
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(path, WheelSprite, null, null, false, true, null, 0.5f);
        }

        SetTitle("!!RPS_TITLE");

        return base.PushRoutine(info);
    }

    public override IEnumerator PopRoutine()
    {
        return base.PopRoutine();
    }

    /// <summary>
    /// On the battle path CloseScreen is never called; only the outro tween plays, with a callback.
    /// </summary>
    public void OnClickBack()
    {
        if (SceneFlowManager.Instance.InBattleScene())
        {
            if (OutroTween != null)
            {
                OutroTween.PlayWithCallback(new EventDelegate.Callback(BattleSceneOutroTweenCallback), true);
            }
        }
        else
        {
            CloseScreen();
        }
       
    }

    private void BattleSceneOutroTweenCallback()
    {
    }
}
